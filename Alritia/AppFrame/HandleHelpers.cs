/*
 * Static helpers that create an empty rule configuration, read text files, compare FileInfo
 * objects for sorting, back up the database file, and keep mail accounts in Data\Email.xml. Every
 * AlritiaEmail method loads the file afresh, so no mail state is held between calls. Changes are
 * saved at once. Results are JSON fragments in which most text values are URL-encoded.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Alritia.WebFramework;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 规则配置文件 Replace.config 与文本文件的读取
    /// </summary>
    public static class ReplaceFW
    {
        //创建空的规则配置：注册信息与规则列表
        public static void CreateReplaceXml(string path)
        {
            // The parent folder is created first so that Save does not fail on a new path.
            Directory.CreateDirectory(Path.GetDirectoryName(path.Replace("\\", "/")));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Root><Register activeCode=\"\" regTime=\"\" endTime=\"\" /><Rules /></Root>");
            doc.Save(path);
        }

        public static string readFile(string path)
        {
            // A missing file yields "" instead of an exception.
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }
    }

    public static class FoldHandle
    {
        public static DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }
    }

    public static class Welcome
    {
        public static string AppPath { get { return AppFramework.AppPath; } }
    }

    #region 文件排序
    /// <summary>
    /// These comparers sort FileInfo objects with Array.Sort or ArrayList.Sort. Each Desc variant
    /// swaps x and y, so the newest, last-named or largest file comes first.
    /// </summary>
    public class FIleLastTimeDescComparer : IComparer
    {
        public int Compare(object x, object y) { return ((FileInfo)y).LastWriteTime.CompareTo(((FileInfo)x).LastWriteTime); }
    }
    public class FIleLastTimeAscComparer : IComparer
    {
        public int Compare(object x, object y) { return ((FileInfo)x).LastWriteTime.CompareTo(((FileInfo)y).LastWriteTime); }
    }
    public class FIleNameDescComparer : IComparer
    {
        /// <summary>
        /// Compares ordinally and ignores case, so names differing only in case count as equal and
        /// their order is not fixed.
        /// </summary>
        public int Compare(object x, object y) { return string.Compare(((FileInfo)y).Name, ((FileInfo)x).Name, StringComparison.OrdinalIgnoreCase); }
    }
    public class FIleNameAscComparer : IComparer
    {
        public int Compare(object x, object y) { return string.Compare(((FileInfo)x).Name, ((FileInfo)y).Name, StringComparison.OrdinalIgnoreCase); }
    }
    public class FIleSizeAscComparer : IComparer
    {
        public int Compare(object x, object y) { return Length((FileInfo)x).CompareTo(Length((FileInfo)y)); }
        /// <summary>
        /// A file that no longer exists counts as size 0, because FileInfo.Length would throw for
        /// it.
        /// </summary>
        internal static long Length(FileInfo f) { return f.Exists ? f.Length : 0; }
    }
    public class FIleSizeDescComparer : IComparer
    {
        public int Compare(object x, object y) { return FIleSizeAscComparer.Length((FileInfo)y).CompareTo(FIleSizeAscComparer.Length((FileInfo)x)); }
    }
    #endregion

    /// <summary>
    /// AppFrame 的数据库辅助：当前数据库类型、Access 文件名与表字段类型
    /// </summary>
    public static class AccessSQL
    {
        /// <summary>
        /// Read once when the type is initialised; it is null if appSettings has no "datatype" key.
        /// </summary>
        public static string datatype = System.Configuration.ConfigurationManager.AppSettings["datatype"];
        /// <summary>
        /// backUpData does nothing until this names an existing file.
        /// </summary>
        public static string dbfilename = "";

        //导入数据前备份当前的数据库文件
        public static void backUpData()
        {
            if (File.Exists(dbfilename))
            {
                // The copy gets a yyyyMMddHHmmss suffix. Two backups within the same second
                // overwrite each other, because overwrite is true.
                File.Copy(dbfilename, dbfilename + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak", true);
            }
        }

        public static Hashtable getFieldType(string table)
        {
            return new AlritiaSQL().getFieldType(table);
        }
    }

    /// <summary>
    /// 邮件帐户（Data\Email.xml）与发送
    /// </summary>
    public static class AlritiaEmail
    {
        private static string FilePath { get { return AppFramework.AppPath + "\\Data\\Email.xml"; } }

        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            // A missing file is treated as an empty Emails root, so lists come back empty and
            // getEmails adds to that root.
            if (File.Exists(FilePath)) doc.Load(FilePath); else doc.LoadXml("<Emails />");
            return doc;
        }

        //用第一个帐户发送
        public static string SendMail(string body, string subject, string to)
        {
            // Takes the first Email element in document order.
            XmlElement a = (XmlElement)Load().SelectSingleNode("//Email");
            if (a == null)
            {
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode("no account") + "\"";
            }
            // The array is positional: body, subject, smtp, user, pwd, to, name, port and ssl go
            // in slots 2 to 10.
            return Rule.Email(new string[] { "", "Emails", body, subject, a.GetAttribute("smtp"), a.GetAttribute("user"), a.GetAttribute("pwd"), to, a.GetAttribute("name"), a.GetAttribute("port"), a.GetAttribute("ssl") });
        }

        public static string ListEmail()
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlElement a in Load().SelectNodes("//Email"))
            {
                // Each account becomes [user, smtp, port, name, ssl]. The password is left out,
                // and port and ssl are not encoded. With no accounts, the result is "[]".
                sb.Append((sb.Length > 0 ? "," : "") + "[\"" + HttpUtility.UrlEncode(a.GetAttribute("user")) + "\",\"" + HttpUtility.UrlEncode(a.GetAttribute("smtp")) + "\",\"" + a.GetAttribute("port") + "\",\"" + HttpUtility.UrlEncode(a.GetAttribute("name")) + "\",\"" + a.GetAttribute("ssl") + "\"]");
            }
            return "[" + sb + "]";
        }

        //保存或更新：p[3] 地址 p[4] 密码 p[5] smtp p[6] 端口 p[7] 名称 p[8] ssl
        public static string getEmails(string[] p)
        {
            XmlDocument doc = Load();
            // The lookup matches on user equal to p[3], so saving the same address updates that
            // account instead of adding a second one.
            XmlElement a = (XmlElement)doc.SelectSingleNode("//Email[@user=" + XPathText(p[3]) + "]");
            if (a == null)
            {
                a = doc.CreateElement("Email");
                doc.DocumentElement.AppendChild(a);
            }
            string[] names = { "user", "pwd", "smtp", "port", "name", "ssl" };
            // Maps p[3..8] onto the attribute names. A shorter p stops early and leaves the
            // remaining attributes as they were.
            for (int i = 0; i < names.Length && i + 3 < p.Length; i++)
            {
                a.SetAttribute(names[i], p[i + 3]);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath.Replace("\\", "/")));
            doc.Save(FilePath);
            return "\"success\"";
        }

        public static string delEmail(string[] p)
        {
            XmlDocument doc = Load();
            XmlNode a = doc.SelectSingleNode("//Email[@user=" + XPathText(p[3]) + "]");
            if (a != null)
            {
                a.ParentNode.RemoveChild(a);
                // The file is saved only when an account was removed. An unknown address still
                // reports success.
                doc.Save(FilePath);
            }
            return "\"success\"";
        }

        public static string testSaveEmail(string[] p)
        {
            // Same as getEmails, so this also saves the account.
            return getEmails(p);
        }

        private static string XPathText(string s)
        {
            // Wraps the value in single quotes unless it contains one, then in double quotes. For
            // example, abc becomes 'abc'.
            return s.IndexOf('\'') < 0 ? "'" + s + "'" : "\"" + s + "\"";
        }
    }
}
