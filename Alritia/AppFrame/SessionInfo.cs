/*
 * Keeps the logged-in user's state in one shared uploadInfo instance and builds the upload header
 * and request query strings that carry that user to the server. It also reads the table-relation
 * config used when importing data packages. loginstate.setLogin writes the user name, right fields
 * and their values into the shared instance, so the builders send the right user only after a
 * login has been set. vallidat makes a new four-digit verification code on each construction and
 * keeps it in one static field that all readers share.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 当前登录用户的会话信息，以及上传文件时随文件一起发送的文件头
    /// </summary>
    public class uploadInfo
    {
        public static string delflag = "delflag";//删除标记字段
        public static string strge = AlritiaGlobal.SplitChar.ToString();//下载附带数据的分隔符
        public static string cuserid = "";
        /// <summary>
        /// Computed once, when the class is first used, from whatever AppFramework.AppPath holds at
        /// that moment. WindowProcess.MainRun sets AppPath, so first touching uploadInfo before
        /// MainRun leaves this path built from the earlier value.
        /// </summary>
        public static string tablepath = AppFramework.AppPath + "\\Data\\config\\table.xml";//表关系配置
        public static string tablexml = "config/table.xml";//数据包中的建表语句
        public static string errorlog = "Data\\errorlog.txt";
        public static string usertablename = "ehaipf_user";
        public static string pwdfield = "pwd";

        /// <summary>
        /// The one shared instance returned by instance(). loginstate.setLogin writes into it, and
        /// the header and query builders always take Username from it, even when called on another
        /// uploadInfo object.
        /// </summary>
        private static uploadInfo session = new uploadInfo();
        public static uploadInfo instance() { return session; }

        public string Username = "";
        public string Eright = "";//权限字段名，逗号分隔
        /// <summary>
        /// Replaced as a whole by setLogin, which swaps a null argument for an empty table, so it
        /// is not null after a login.
        /// </summary>
        public Hashtable Hseright = new Hashtable();//字段名→值
        public string Adminclass = "";

        public string Cfilename = "";
        public string Sfilename = "";
        /// <summary>
        /// Streampos and Streamlen are written as plain decimal numbers at the end of the upload
        /// header.
        /// </summary>
        public long Streampos;
        public long Streamlen;

        /// <summary>
        /// 文件头：用户、客户端文件名、服务端文件名、起始位置、长度，以 SplitChar 分隔
        /// </summary>
        public byte[] getByteByuInfo(uploadInfo ufo)
        {
            // The user comes from the shared session, not from ufo. Only the leaf name of
            // Cfilename is sent. Example: user "a b", Cfilename "C:\x\f.db", Sfilename "s", pos 0,
            // len 100 gives a+b, f.db, s, 0 and 100 joined by the separator, then encoded as UTF-8
            // bytes.
            string sp = AlritiaGlobal.SplitChar.ToString();
            return Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(session.Username) + sp + HttpUtility.UrlEncode(Path.GetFileName(ufo.Cfilename)) + sp
                + HttpUtility.UrlEncode(ufo.Sfilename) + sp + ufo.Streampos + sp + ufo.Streamlen);
        }

        //按目录请求用户数据包
        public string getZipUserInfoByDir(string dir)
        {
            // Both values are URL-encoded; for example, dir "d 1" becomes dir=d+1 after the
            // session user's uid.
            return "uid=" + HttpUtility.UrlEncode(session.Username) + "&dir=" + HttpUtility.UrlEncode(dir);
        }

        //按索引请求用户数据
        public string getUserInfoByIndex(string index)
        {
            return "uid=" + HttpUtility.UrlEncode(session.Username) + "&index=" + HttpUtility.UrlEncode(index);
        }

        /// <summary>
        /// 读表关系配置：//{dir}/table[@name] 的 tables 属性为要导入的表，cstable 为附件目录，
        /// attach 为附件字段，relation 子节点为 父表→(子表→字段列表)
        /// </summary>
        public static string[] gettable(string path, string dir, string table, out Hashtable relations, out string csTable, out Hashtable attachments)
        {
            // All out values are set first, so every return path leaves them initialized, empty
            // when no config applies.
            relations = new Hashtable();
            attachments = new Hashtable();
            csTable = "";
            // With no config file, or with no matching node below, only the requested table is
            // imported.
            if (!File.Exists(path))
            {
                return new string[] { table };
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement node = (XmlElement)doc.SelectSingleNode("//" + dir + "/table[@name='" + table + "']");
            if (node == null)
            {
                return new string[] { table };
            }
            csTable = node.GetAttribute("cstable");
            // Empty parts are dropped, so a missing attach attribute (GetAttribute gives "")
            // yields no attachments. Each field name is both key and value.
            foreach (string f in node.GetAttribute("attach").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                attachments[f] = f;
            }
            // Relations are grouped by parent. Each relation element adds child → fields to its
            // parent's table, and a later element with the same parent and child overwrites the
            // earlier field list.
            foreach (XmlElement r in node.SelectNodes("relation"))
            {
                if (!relations.Contains(r.GetAttribute("parent")))
                {
                    relations[r.GetAttribute("parent")] = new Hashtable();
                }
                ((Hashtable)relations[r.GetAttribute("parent")])[r.GetAttribute("child")] = r.GetAttribute("fields");
            }
            string tables = node.GetAttribute("tables");
            // An empty tables attribute falls back to the requested table. Otherwise the list is
            // split on commas without trimming, so "a,b" gives a and b, while "a, b" keeps the
            // leading space on " b".
            return tables == "" ? new string[] { table } : tables.Split(',');
        }
    }

    /// <summary>
    /// 登录状态
    /// </summary>
    public static class loginstate
    {
        public static string UserTable = "";
        public static string UserField = "";
        public static string PwdField = "";
        public static string LoginType = "";

        /// <summary>
        /// 设置登录用户：fields 为权限字段名（逗号分隔），values 为字段名→值
        /// </summary>
        public static void setLogin(string user, string pwd, string fields, Hashtable values, string isadmin, string type)
        {
            // Writes into the shared uploadInfo, so later headers and queries carry this user.
            // LoginType is the only login value kept on loginstate itself.
            uploadInfo.instance().Username = user;
            uploadInfo.instance().Eright = fields ?? "";
            uploadInfo.instance().Hseright = values ?? new Hashtable();
            uploadInfo.instance().Adminclass = isadmin;
            LoginType = type;
        }

        public static void setUserTableConfig(string table, string userfield, string pwdfield)
        {
            UserTable = table;
            UserField = userfield;
            PwdField = pwdfield;
        }
    }

    /// <summary>
    /// 验证码：每次创建生成新的验证码
    /// </summary>
    public class vallidat
    {
        /// <summary>
        /// Static, so each new vallidat overwrites the code that every reader sees.
        /// </summary>
        public static string valationNo;
        private static Random random = new Random();

        public vallidat()
        {
            // Random is not thread-safe, so Next runs under a lock. The range 1000 to 9999 always
            // gives four digits.
            lock (random)
            {
                valationNo = random.Next(1000, 10000).ToString();
            }
        }

        /// <summary>
        /// path is not read. This overload only runs the default constructor to make a new code.
        /// </summary>
        public vallidat(string path) : this()
        {
        }
    }
}
