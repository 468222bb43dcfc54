/*
 * Reads and writes registry values: the applied screen DPI, the Internet Explorer page-setup
 * header, footer and margins, a serial number split across five values, and the SchoolCity and
 * SchoolName values, which readSchool copies into the static fields. Each method catches its own
 * exceptions and either returns a fallback or does nothing, so callers never see registry errors.
 */
using System;
using Microsoft.Win32;

namespace Alritia.Sylenex
{
    //动态设置ie打印页的边距

    /// <summary>
    /// ie打印参数注册表操作
    /// </summary>
   public static class windowReg
  {
       public static string SchoolCity = "";
       public static string SchoolName = "";
       public static string getDpi()
       {
           string subkey = @"Control Panel\Desktop\WindowMetrics";

           try
           {
               using (RegistryKey root = Registry.CurrentUser.OpenSubKey(subkey))
               {
                   // A missing key or value throws when it is dereferenced, so any failure gives
                   // the fallback "96".
                   return root.GetValue("AppliedDPI").ToString();
               }

           }

           catch (Exception sz)
           {
               return "96";

           }
       }

      /// <summary>
      /// 设置ie打印参数
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <param name="top"></param>
      /// <param name="bottom"></param>
      public static void reSetIEPrint(string left, string right, string top, string bottom)
      {
          string subkey = @"Software\Microsoft\Internet Explorer\PageSetup";

          bool writeable = true;

          try
          {
              // The key is opened for writing and created when it is absent. The header and footer
              // are blanked, and the four margins are written as the strings given.
              RegistryKey root = Registry.CurrentUser.OpenSubKey(subkey, writeable);

              if(root == null)
              {
                  root = Registry.CurrentUser.CreateSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
              }
            

              if (root != null)
             {
                  root.SetValue("header", "");
                  root.SetValue("footer", "");
                  root.SetValue("margin_left", left);
                  root.SetValue("margin_right", right);
                  root.SetValue("margin_top", top);
                  root.SetValue("margin_bottom", bottom);
                  // Close is skipped if a SetValue call throws, and that exception is swallowed.
                  root.Close();
              }
          }

          catch (Exception sz)
          {
            
          }
      }


      public static string getPrintSet()
      {
          string subkey = @"Software\Microsoft\Internet Explorer\PageSetup";
           string rtn = "";
          try
          {
              RegistryKey root = Registry.CurrentUser.OpenSubKey(subkey, false);
             if (root != null)
                {
                // Returns left, right, top and bottom joined by Sp.s1, or "" when the key
                // cannot be opened.
                rtn += root.GetValue("margin_left") + Sp.s1;
                 rtn += root.GetValue("margin_right") + Sp.s1;
                rtn += root.GetValue("margin_top") + Sp.s1;
                 rtn += root.GetValue("margin_bottom");
                    root.Close();
                     
              }

          }

          catch
          {
              

          }
          return rtn;

      }

      // 读取机器码相关
       /// <summary>
       /// 读取注册表中机器码信息
       /// </summary>
       /// <returns></returns>
       public static string readAndSetSn()
       {
           string  subkey = @"Software\SyleNex\Food";
           RegistryKey root;
           try
           {
               // The key is opened with write access because the values are deleted after reading.
               // Without write rights to HKEY_LOCAL_MACHINE this throws, and "" is returned.
               root = Registry.LocalMachine.OpenSubKey(subkey, true);
               if(root!= null &&root.GetValue("SN1")!= null)
               {
                   string sn1 = root.GetValue("SN1").ToString();
                   string sn = "";
                   if (sn1 != "")
                   {
                       // A missing value among SN2 to SN5 adds nothing to the text. Example: five
                       // 5-character parts give 25 characters and are returned, while a
                       // 24-character result returns "".
                       sn = sn1 + root.GetValue("SN2") + root.GetValue("SN3") + root.GetValue("SN4") + root.GetValue("SN5");
                   }
                   // All five values are deleted before the length is checked, so the serial can
                   // be read only once. If any of SN2 to SN5 is missing, DeleteValue throws and
                   // the result is "".
                   root.DeleteValue("SN1");
                    root.DeleteValue("SN2");
                    root.DeleteValue("SN3");
                    root.DeleteValue("SN4");
                    root.DeleteValue("SN5");
                  if (sn.Length == 25)
                  {
                       return sn;
                   }
               }
           }
           catch
           {
               return "";
           }
           return "";
       }

       /// <summary>
       /// 读取机构的信息
       /// </summary>
       public static void readSchool()
       {
           string subkey = @"Software\SyleNex\Food";
           try
           {
               using (RegistryKey root = Registry.LocalMachine.OpenSubKey(subkey, false))
               {
                   // SchoolName is read only when SchoolCity exists. If SchoolName is missing,
                   // SchoolCity has already been set by the time the exception is swallowed.
                   if (root != null && root.GetValue("SchoolCity") != null)
                   {
                      windowReg.SchoolCity = root.GetValue("SchoolCity").ToString();
                      windowReg.SchoolName = root.GetValue("SchoolName").ToString();
                   }
               }
           }
           catch
           {
              
           }
       }

  }
}
