/*
 * Reads and writes settings in the cached "System" XML document and restores backups from the
 * History folder. Most methods first load a document into DomDataBase.instance().domDB when its
 * entry is null. They then query it with XPath and either build JavaScript assignment strings for
 * the page, or change attributes and save the document. Backup listing and restore work on dated
 * subfolders of History; a restore either unzips only Class.xml and reloads it, or passes the
 * whole archive to DomDataBase.Restore. exportbjcyDialog uses the Wxpt settings to send a class
 * and person payload through AneSMS.SendMsg, and zips that payload locally when the send returns
 * "-1" or "-2".
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Management;
using System.IO.Ports;
using ET;
using Alritia.WebFramework;

namespace Alritia.Sylenex
{ 
    public static partial class js2cFunctions
    {
        #region 数据管理
        /// <summary>
        /// 获取备份列表
        /// </summary>
        /// <param name="begin">开始日期</param>
        /// <param name="end">结束日期</param>
        /// <returns></returns>
        public static string GetBackupList(string begin, string end)
        {
            // Each subfolder name is compared with begin and end using string CompareTo, which is
            // culture-sensitive string order. The range therefore only works when the folder names
            // and the bounds share a format that sorts as text.
            string[] datelist = Directory.GetDirectories(Application.StartupPath + @"\History");
            StringBuilder sb = new StringBuilder(500);
            // The folders are walked in reverse of the order GetDirectories returns them.
            for (int i = datelist.Length - 1; i > -1; i--)
            {
                string date = Path.GetFileName(datelist[i]);
                // Both bounds are inclusive, so a folder whose name equals begin or end is listed.
                if ((date.CompareTo(begin) >= 0) && (date.CompareTo(end) <= 0))
                {
                    string[] filelist = Directory.GetFiles(datelist[i], "*.db");
                    foreach (string filenum in filelist)
                    {
                        // Each entry is the file name without extension, its creation time and the
                        // folder name, joined by Sp.s2. Entries are separated by Sp.s3.
                        sb.Append(Path.GetFileNameWithoutExtension(filenum) + Sp.s2 + File.GetCreationTime(filenum) + Sp.s2 + date + Sp.s3);
                    }
                }
            }

            if (sb.Length > 0)
            {
                // Drops the Sp.s3 left after the last entry. When nothing matched, the result is
                // an empty string.
                sb.Remove(sb.Length - Sp.s3.Length, Sp.s3.Length);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 还原历史数据
        /// </summary>
        /// <param name="selectfile">选择的数据</param>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public static string RestoreHistoryData(string selectfile, string type)
        {
            // selectfile is joined under History with ".db" added, so it names a dated subfolder
            // and a file without its extension.
            string dbpath = Application.StartupPath + @"\History\" + selectfile + ".db";
            // BackUpHistory runs before the checks below, so it also runs when the requested file
            // is missing or lies outside History.
            AppSystem.BackUpHistory();
            // IsInsideFolder resolves ".." segments first, so a selectfile that climbs out of
            // History falls through and returns "0".
            if (IsInsideFolder(Application.StartupPath + @"\History", dbpath) && File.Exists(dbpath))
            {
                // Type "1" restores only Class.xml from the archive. Any other type passes the
                // whole archive to DomDataBase.Restore and returns its result unchanged.
                if (type == "1")
                {
                    string tempPath = DomDataBase.instance().temp + "\\backclass";
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    // The archive is extracted into temp\backclass, which is reused if it already
                    // exists. Only its Class.xml is copied over the one in file2.
                    Zip.UnzipFiles(dbpath, tempPath, true);
                    File.Copy(tempPath + @"\Class.xml", DomDataBase.file2 + @"\Class.xml", true);
                    // file2 is re-zipped to zip2Path so the archive holds the copied Class.xml.
                    // The cached Class document is then dropped and reloaded, so later reads see
                    // the restored roster.
                    Zip.ZipFile(DomDataBase.file2, DomDataBase.instance().zip2Path);
                    DomDataBase.instance().DeleteDom("Class");
                    ReloadXml("Class", 1);
                    return "1";
                }
                else
                {
                    string r = DomDataBase.instance().Restore(dbpath, true);
                    return r;
                }
            }
            return "0";
        }

        private static bool IsInsideFolder(string basePath, string path)
        {
            try
            {
                // Trailing separators are trimmed and exactly one is added back. For example, base
                // C:\App\History gives the root "C:\App\History\", so a sibling folder
                // C:\App\History2 does not match. A path such as C:\App\History\..\x.db resolves
                // to C:\App\x.db and also fails.
                string root = Path.GetFullPath(basePath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // GetFullPath throws on malformed paths; such a path is treated as outside the
                // folder.
                return false;
            }
        }

        public static string GetSoftType()
        {
            Properties.Settings Settings = new Properties.Settings();
            return Settings.SoftType.Trim();
        }
        #endregion

        #region 数据上报
        /// <summary>
        /// 获取声音列表
        /// </summary>
        /// <returns></returns>
        public static string getSoundstr()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            // Only the first Sounds element is read. Its IS attribute becomes isSound.
            XmlNodeList xml = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//Sounds");  //是否启用声音
            StringBuilder str = new StringBuilder("Global.objbgSound.isSound='" + xml[0].Attributes["IS"].Value + "';Global.objbgSound.arrSound=[");
            string isdef = "";
            // "//sound" is an absolute path even when called on xml[0], so it selects sound
            // elements anywhere in the document.
            xml = xml[0].SelectNodes("//sound");
            for (int i = 0; i < xml.Count; i++)
            {
                // ID "0" is labelled 默认声音 and every other ID is labelled 声音 followed by the ID.
                // The sound path comes from InnerXml and is placed inside single-quoted literals
                // as it is.
                str.Append("['" + (xml[i].Attributes["ID"].Value == "0" ? "默认声音" : "声音" + xml[i].Attributes["ID"].Value) + "','" + xml[i].InnerXml + "'],");
                // If several sounds carry DEF="1", the last one sets Global.objbgSound.sound.
                if (xml[i].Attributes["DEF"].Value == "1")
                {
                    isdef = "Global.objbgSound.sound='" + xml[i].InnerXml + "';";
                }
            }
            if (xml.Count != 0)
            {
                // The trailing comma is swapped for the 其他... entry with value -1, so the array
                // always ends with that entry, even when there are no sounds.
                str.Remove(str.Length - 1, 1).Append(",['其他...','-1']];");
            }
            else
            {
                str.Append("['其他...','-1']];");
            }
            // isdef stays empty when no sound has DEF="1".
            return str.Append(isdef).ToString();
        }

        /// <summary>
        /// 修改声音配置
        /// </summary>
        /// <param name="str">声音地址</param>
        /// <returns></returns>
        public static string changeSound(string str)
        {
            string result = "";
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            // This method sets IS only to "0". Any value other than "0" picks an existing sound or
            // uploads a new one.
            if (str != "0")//未选择
            {
                // The current default is cleared first. Each failure path below sets it back to
                // DEF="1", so the previous default is kept.
                XmlNode xmlcz = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Sounds/sound[@DEF='1']");
                SetAttribute(xmlcz, "DEF", "0");
                // Without Sp.s4, str is the stored path of an existing sound, matched by its text.
                // XPathLiteral quotes the value for the XPath.
                if (str.IndexOf(Sp.s4) < 0)//自定义时也会出现,传进的值!="0"
                {
                    XmlNode xmlnew = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Sounds/sound[text()=" + XPathLiteral(str) + "]");
                    SetAttribute(xmlnew, "DEF", "1");
                    result = "修改成功！";
                }
                else
                {
                    // With Sp.s4, s[0] is the target path relative to Html and s[1] is the source
                    // file to copy there.
                    string[] s = str.Split(new string[] { Sp.s4 }, StringSplitOptions.None);
                    string dPath = AppFramework.AppPath + "\\Html\\" + s[0];
                    if (!IsInsideFolder(AppFramework.AppPath + "\\Html", dPath))
                    {
                        SetAttribute(xmlcz, "DEF", "1");
                        result = "文件上传失败！";
                    }
                    else
                    {
                        result = FileCopy(s[1], dPath);
                        // FileCopy returns exactly "文件上传成功！" on success. Any other message
                        // restores the old default and returns before System is saved.
                        if (result != "文件上传成功！")
                        {
                            SetAttribute(xmlcz, "DEF", "1");
                            return result;
                        }
                        XmlNode xmlpa = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Sounds");
                        // The new sound's ID is the child count of Sounds before the append; for
                        // example, three existing sounds give ID "3".
                        XmlNode xmlaa = CreateNewNode("System", "sound", xmlpa.ChildNodes.Count.ToString(), null);
                        xmlpa.AppendChild(xmlaa);
                        SetAttribute(xmlaa, "DEF", "1");

                        try
                        {
                            // Backslashes become forward slashes in the stored path. An exception
                            // here is ignored, and the result keeps the success text from
                            // FileCopy.
                            xmlaa.InnerText = s[0].Replace("\\", "/");
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            else
            {                //关闭
                XmlNode xmlcz = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Sounds");
                SetAttribute(xmlcz, "IS", "0");
                result = "修改成功！";
            }
            // Reached on every path except the early return after a failed copy.
            DomDataBase.instance().Save("System");
            return result;
        }

        /// <summary>
        /// 文件复制
        /// </summary>
        /// <param name="sPath">源文件地址</param>
        /// <param name="dPath">目标文件地址</param>
        /// <returns></returns>
        public static string FileCopy(string sPath, string dPath)
        {
            // Returns "选择的文件不存在！" when the source is missing. Otherwise it overwrites dPath and
            // reports success or failure as text.
            System.IO.FileInfo f = new System.IO.FileInfo(sPath);
            if (!f.Exists)
            {
                return "选择的文件不存在！";
            }
            try
            {
                System.IO.File.Copy(sPath, dPath, true);
                return "文件上传成功！";
            }
            catch (Exception)
            {
                return "文件上传失败！";
            }
        }

        /// <summary>
        /// 获取数据上报登录信息
        /// </summary>
        /// <returns></returns>
        public static string getstrSHB()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            // When Config is missing, "" is returned and Global.objsblogin is not defined at all.
            XmlNode xml = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports/Config");
            if (xml == null)
            {
                return "";
            }

            StringBuilder Logininfo = new StringBuilder("Global.objsblogin={");
            for (int i = 0; i < xml.Attributes.Count; i++)
            {
                string key = xml.Attributes[i].Name;
                // Every Config attribute is copied as is into a single-quoted object literal.
                Logininfo.Append("'" + key + "':'" + xml.Attributes[i].Value + "',");
            }

            //客户端新增加地区字典，需加入兼容老版本（无regionid及regionname属性）
            if (xml.Attributes["regioncode"] == null)
            {
                Logininfo.Append("'regioncode':'','regionname':'',");
            }
            if (xml.Attributes["deffyjgid"] == null)
            {
                // These blocks add default keys only for attributes that Config lacks, so existing
                // values are never overwritten.
                Logininfo.Append("'deffyjgid':'','deffyjgname':'',");
            }
            if (xml.Attributes["deftjdoctor"] == null)
            {
                Logininfo.Append("'deftjdoctor':'',");
            }
            if (xml.Attributes["address"] == null)
            {
                Logininfo.Append("'address':'','mobile':'',");
            }
            if (xml.Attributes["vpnurl"] == null)
            {
                Logininfo.Append("'vpnurl':'https://203.0.113.10','vpnusername':'','vpnpwd':'','loginurl':'http://203.0.113.20/mchs/web/login.jsp','loginusername':'','loginpwd':'','homeurl':'http://203.0.113.20/mchs/web/home/jsp/home.jsp','defaulturl':'3',");
            }
            if (xml.Attributes["timeout"] == null)
            {
                // timeout defaults to '10' when Config has no timeout attribute.
                Logininfo.Append("'timeout':'10',");
            }
            if (xml.Attributes.Count != 0)
            {
                Logininfo.Remove(Logininfo.Length - 1, 1);
            }
            Logininfo.Append("};");

            XmlNodeList ReportsList = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//Reports/Datas/Data");
            StringBuilder ReportsConfig = new StringBuilder("Global.objsbconfig={");
            for (int i = 0; i < ReportsList.Count; i++)
            {
                // The key is id and type concatenated; for example, id "5" and type "a" give '5a',
                // mapped to [name, url].
                ReportsConfig.Append("'" + ReportsList[i].Attributes["id"].Value + ReportsList[i].Attributes["type"].Value + "':");
                ReportsConfig.Append("['" + ReportsList[i].Attributes["name"].Value + "','" + ReportsList[i].Attributes["url"].Value + "'],");
            }
            if (ReportsList.Count != 0)
            {
                ReportsConfig.Remove(ReportsConfig.Length - 1, 1);
            }
            ReportsConfig.Append("};");
            return Logininfo.ToString()+ ReportsConfig.ToString();

        }

        /// <summary>
        /// 保存数据上报系统设置
        /// </summary>
        /// <param name="str">要保存的字符串</param>
        /// <returns></returns>
        public static string SaveSHBReportsSystem(string str)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }

            // str is raw inner XML for Reports and replaces all of its existing content. When
            // Reports is absent, str is wrapped in a Reports element and added under Systems.
            XmlNode reports = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports");
            if (reports == null)
            {
                string Newstr = "<Reports>" + str + "</Reports>";
                XmlNode temp3 = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems");
                xml.CreateNodeFrag(temp3, Newstr, false);
            }
            else
            {
                reports.InnerXml = str;
            }
            DomDataBase.instance().Save("System");
            // After saving System, SaveAllToZip(0) is also called, which changeWxptURL does not
            // do.
            DomDataBase.instance().SaveAllToZip(0);
            return "1";

        }

        /// <summary>
        /// 上报系统
        /// </summary>
        /// <param name="str">上报信息</param> 
        /// <returns></returns>
        public static string changeWxptURL(string str)
        {
            string[] temp;
            // str must hold url, name and password joined by Sp.s1, in that order; with fewer
            // parts the indexing below throws.
            temp = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }

            XmlNode wxpt = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/Wxpt");
            if (wxpt == null)
            {
                // The new element is built as markup text, so each value is escaped. An existing
                // element is updated through SetAttribute instead.
                string Newstr = "<Wxpt Wxptname=\"" + System.Security.SecurityElement.Escape(temp[1]) + "\" Wxptpwd=\"" + System.Security.SecurityElement.Escape(temp[2]) + "\" Wxpturl=\"" + System.Security.SecurityElement.Escape(temp[0]) + "\"></Wxpt>";
                XmlNode temp3 = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems");
                xml.CreateNodeFrag(temp3, Newstr, false);
            }
            else
            {
                SetAttribute(wxpt, "Wxpturl", temp[0]);
                SetAttribute(wxpt, "Wxptname", temp[1]);
                SetAttribute(wxpt, "Wxptpwd", temp[2]);
            }
            DomDataBase.instance().Save("System");
            return "1";

        }

        /// <summary>
        /// 上报系统获取服务器信息
        /// </summary>
        /// <returns></returns>
        public static string getWxptServer()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }

            XmlNode xml = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/Wxpt");
            string ss = "";
            if (xml == null)
            {
                ss = "";
            }
            else
            {
                // Returns url, name and password joined by Sp.s1, the same order changeWxptURL
                // reads, or "" when there is no Wxpt element.
                ss = xml.Attributes["Wxpturl"].Value + Sp.s1 + xml.Attributes["Wxptname"].Value + Sp.s1 + xml.Attributes["Wxptpwd"].Value;
            }
            return ss;
        }

        /// <summary>
        /// 导出保健小孩数据
        /// </summary>
        /// <returns></returns>
        public static string exportbjcyDialog()
        {
            // The payload is a record/Class element holding UserInfo, wx_class and wx_student
            // sections.
            StringBuilder str = new StringBuilder("<record><Class>");
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNode xml = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/Wxpt");
            string strResult = "";
            if (xml == null)
            {
                // Returns before the Class document is read when no Wxpt settings exist.
                return "请先在系统设置中设置上报信息";
            }
            str.Append("<UserInfo><item username=\"" + System.Security.SecurityElement.Escape(xml.Attributes["Wxptname"].Value) + "\" pwd=\"" + System.Security.SecurityElement.Escape(xml.Attributes["Wxptpwd"].Value) + "\" ></item></UserInfo>");
            //上报服务器地址
            string url = "http://" + xml.Attributes["Wxpturl"].Value;
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            // Selects KI nodes under FK that satisfy the GetExcePath("0") predicate. Each KI
            // becomes one wx_class item, and each of its children becomes one wx_student item.
            XmlNodeList allList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FK/KI[" + GetExcePath("0") + "]");
            StringBuilder removeclass = new StringBuilder();
            StringBuilder remove = new StringBuilder();
            StringBuilder checkmoble = new StringBuilder();

            removeclass.Append("<wx_class>");
            remove.Append("<wx_student>");

            for (int i = 0; i < allList.Count; i++)
            {
                removeclass.Append("<item classno=\"" + allList[i].Attributes["ID"].Value + "\" ");
                removeclass.Append("classname=\"" + System.Security.SecurityElement.Escape(allList[i].Attributes["NA"].Value) + "\" ></item>");
                // Every child node of a class is read as a person. SEX and BDAY are read without a
                // null check.
                foreach (XmlNode c in allList[i])
                {  //获取当前小孩，遍历上传
                    string Father = c.Attributes["FAT"] == null ? "" : c.Attributes["FAT"].Value.Trim();//判断是否存在，兼容旧系统，不存在则赋值空字符串
                    string Mother = c.Attributes["MOT"] == null ? "" : c.Attributes["MOT"].Value.Trim();
                    string Other = c.Attributes["OTEL"] == null ? "" : c.Attributes["OTEL"].Value.Trim();
                    //判断填写的号码长度是否在6到14位之间
                    if ((Father != "" && (Father.Length < 6 || Father.Length > 14)) || (Mother != "" && (Mother.Length < 6 || Mother.Length > 14)) || (Other != "" && (Other.Length < 6 || Other.Length > 14)))
                    {
                        // The person's name is collected here, but their record is still added
                        // below. The send is blocked later if any name was collected.
                        checkmoble.Append(c.Attributes["NA"].Value.Trim() + ",");
                    }

                    remove.Append("<item babyno=\"" + c.Attributes["ID"].Value.Trim() + "\" ");
                    remove.Append("stuname=\"" + System.Security.SecurityElement.Escape(c.Attributes["NA"].Value.Trim()) + "\" ");
                    remove.Append("classno=\"" + allList[i].Attributes["ID"].Value + "\" ");
                    remove.Append("classname=\"" + System.Security.SecurityElement.Escape(allList[i].Attributes["NA"].Value) + "\" ");
                    remove.Append("sex=\"" + c.Attributes["SEX"].Value + "\" ");
                    remove.Append("birthday=\"" + c.Attributes["BDAY"].Value + "\" ");
                    remove.Append("address=\"" + (c.Attributes["ADD"] == null ? "" : System.Security.SecurityElement.Escape(c.Attributes["ADD"].Value.Trim())) + "\" ");
                    remove.Append("fname=\"" + (c.Attributes["FA"] == null ? "" : System.Security.SecurityElement.Escape(c.Attributes["FA"].Value.Trim())) + "\" ");
                    remove.Append("fmobile=\"" + Father + "\" ");
                    remove.Append("mname=\"" + (c.Attributes["MO"] == null ? "" : System.Security.SecurityElement.Escape(c.Attributes["MO"].Value.Trim())) + "\" ");
                    remove.Append("mmobile=\"" + Mother + "\" ");
                    remove.Append("othername=\"" + (c.Attributes["OCONTACT"] == null ? "" : System.Security.SecurityElement.Escape(c.Attributes["OCONTACT"].Value.Trim())) + "\" ");
                    remove.Append("othermobile=\"" + Other + "\" ></item>");
                }
            }
            // The payload is sent only when at least one class matched and every phone number
            // passed the length check. Otherwise the error message lists the collected names.
            if (allList.Count != 0 && checkmoble.ToString() == "")
            {
                removeclass.Append("</wx_class>");
                remove.Append("</wx_student>");
                str.Append(removeclass + "" + remove + "</Class></record>");
                Alritia.Sylenex.Properties.Settings Settings = new Alritia.Sylenex.Properties.Settings();
                string key = Settings.smskey;
                string iv = Settings.smsiv;
                // The AES-style key and IV come from application settings and are passed to
                // SendMsg together with the payload and url.
                string kk = Alritia.WebFramework.AneSMS.SendMsg("sbData", "", str.ToString(), url, key, iv);
                // For "-1" or "-2", any old wxpt.zip and wxpt folder are removed first.
                // createfyeqxml then writes the payload as Class.xml, the folder is zipped to
                // wxpt.zip and deleted, and "0" is returned.
                if (kk == "-1" || kk == "-2")
                {
                    string filename = Application.StartupPath + @"\Data\temp\wxpt.zip";
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }
                    string wjjname = Application.StartupPath + @"\Data\temp\wxpt";
                    if (System.IO.Directory.Exists(wjjname))
                    {
                        System.IO.Directory.Delete(wjjname, true);
                    }
                    createfyeqxml(wjjname, str.ToString(), "Class");
                    Zip.ZipFile(wjjname, filename);
                    System.IO.Directory.Delete(wjjname, true);
                    strResult = "0";//上传失败
                }
                else if (kk == "1")
                {//返回 1 表示成功
                    strResult = "上传成功";
                }
                else
                {
                    // Any response other than "-1", "-2" or "1" is reported as a wrong user name
                    // or password.
                    strResult = "用户名或密码错误";
                }

            }
            else
            {
                // Drops the trailing comma after the last collected name.
                if (checkmoble.Length > 1)
                {
                    checkmoble.Remove(checkmoble.Length - 1, 1);
                }
                strResult = "以下学员父亲或母亲或其他手机号错误：" + checkmoble.ToString();
            }

            return strResult;
        }

        #endregion

    }
}
