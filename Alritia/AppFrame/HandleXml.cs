/*
 * Reads and writes XML files kept either as plain XML or as Base64 of UTF-8 bytes shifted by one.
 * LoadXml tries plain XML first and falls back to the decoded form. Either way a static flag is
 * set, and SaveXml then writes in the form of the file most recently loaded by any caller.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Configuration;

namespace Alritia.AppFrame
{
    public class HandleXml
    {
        /// <summary>
        /// Any setting other than "0", including a missing one, starts this as true; every
        /// successful load overwrites it.
        /// </summary>
        private static bool isEncrypte = ConfigurationManager.AppSettings["isEncrypte"] == "0" ? false : true;

        public static XmlDocument LoadXml(string XmlPath)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            xDoc.XmlResolver = null;
            try
            {
                xDoc.Load(XmlPath);
                isEncrypte = false;
                return xDoc;
            }
            catch
            {
                // If the decoded form also fails, an empty document comes back and the flag keeps
                // its previous value.
                xDoc = LoadDeXml(XmlPath);
            }
            return xDoc;
        }

        private static XmlDocument LoadDeXml(string XmlPath)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string text = File.ReadAllText(XmlPath, Encoding.UTF8);
            try
            {
                byte[] b64 = Convert.FromBase64String(text);
                for (int i = 0; i < b64.Length; i++)
                {
                    // Reverses the save shift: a stored 0x3D at an even index becomes 0x3C ('<').
                    // A 0 at an even index gives -1, so Convert.ToByte throws and the empty
                    // document is returned.
                    int j = i % 2 == 0 ? int.Parse(b64[i].ToString()) - 1 : int.Parse(b64[i].ToString()) + 1;
                     b64[i] = (Convert.ToByte(j));
                }
          
                string s = Encoding.UTF8.GetString(b64);
                xDoc.LoadXml(s);
                isEncrypte = true;
            }
            catch
            {
            }
            return xDoc;
        }

        /// <summary>
        /// Returns "" or the exception message from HandleDeXml; a plain Save throws instead.
        /// </summary>
        public static string SaveXml(string XmlPath, XmlDocument xmlDoc)
        {
            if (isEncrypte)
            {
              return  HandleDeXml(XmlPath, xmlDoc.InnerXml);
            }
            xmlDoc.Save(XmlPath);
            return "";
        }

        public static string HandleDeXml(string XmlPath, string strxml)
        {
            byte[] aa = Encoding.UTF8.GetBytes(strxml);
            try
            {
                for (int i = 0; i < aa.Length; i++)
                {
                    // A 255 at an even index gives 256, so Convert.ToByte throws; the message is
                    // returned and the file is not written.
                    int j = i % 2 == 0 ? int.Parse(aa[i].ToString()) + 1 : int.Parse(aa[i].ToString()) - 1;
                    aa[i] = (Convert.ToByte(j));
                }
                string s = Convert.ToBase64String(aa);
                File.WriteAllText(XmlPath, s, Encoding.UTF8);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }
    
        /// <summary>
        /// Stores a document as text for a database field in the form HandleDeXml writes (and
        /// XmlHelper.LoadStringXml reads): Rule.destring's shifted UTF-8 bytes in Base64. The key is not used.
        /// </summary>
        public static string Encrypt(XmlDocument xmlDoc, string key)
        {
            return Rule.destring(xmlDoc.OuterXml);
        }

        /// <summary>
        /// A document read from plain XML has nothing stored in Base64 in it.
        /// </summary>
        public static void Decrypt(XmlDocument xmlDoc)
        {
        }

        /// <summary>
        /// Reads back what Encrypt stored.
        /// </summary>
        public static XmlDocument Decrypt(XmlDocument xmlDoc, string text)
        {
            XmlDocument xDoc = xmlDoc ?? new XmlDocument();
            xDoc.LoadXml(Rule.enstring(text));
            return xDoc;
        }
    }
}
