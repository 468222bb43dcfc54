/*
 * Appends log records as one-line JSON objects to text files under ProjectPath, and serves them
 * back as JSON text for a log viewer. writeLog filters by the islog setting and the record type,
 * then writes to sitelog/yyyyMM/user/, or outside a web request to sitelog/yyyyMM/ through
 * writeCSLog, rolling to a numbered file once a day's file passes 3 MB. WriteMsgLog writes
 * unfiltered, unrolled records to log/yyyyMM/user/yyyy-MM-dd.log. getlogfiles lists matching files
 * and reads the first through readlog, dellog deletes one file, and getcuruserNewLog returns
 * today's files for the session user. A blank line follows each record, and readlog turns it into
 * a comma between array elements.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Windows.Forms;//for console application
namespace Alritia.WebFramework
{
    public static class Ehailog
    {
        /// <summary>
        /// Inside a web request this is the application base folder. Otherwise it is the Windows
        /// Forms startup path with any \VmDotNet\v2.0.50727 segment (either slash, any case) cut
        /// out, plus a trailing backslash. It is evaluated once, at the class's first use, so the
        /// choice depends on whether that first use happens during a request.
        /// </summary>
        public static string ProjectPath = HttpContext.Current != null ? AppDomain.CurrentDomain.BaseDirectory : Regex.Replace(Application.StartupPath, @"\\VmDotNet\\v2\.0\.50727|\/VmDotNet\/v2\.0\.50727", "", RegexOptions.IgnoreCase) + "\\";
        private static String sitelogPath = @"/sitelog/";
        /// <summary>
        /// Read once at type initialization. A missing key leaves null, and Convert.ToInt32(null)
        /// is 0, so iswrite then lets every type through. Any other value that is not a number
        /// makes Convert.ToInt32 throw out of writeLog.
        /// </summary>
        private static string islog = ConfigurationManager.AppSettings["islog"];
        private static int maxfsize = 3145728;//文件最大大小3M,3*1024*1024
        /// <summary>
        /// Bit 16 adds "Entry" records, and a value with none of the bits 2 to 16 set (mask 30)
        /// passes every type. Example: islog "6" writes an "ExRule" record (6 &amp; 4) but not an
        /// "else" record, since 6 &amp; 8 and 6 &amp; 16 are 0 and 6 &amp; 30 is 6.
        /// </summary>
        private static Boolean iswrite(string ty)
        {
            //islog=1表示all
            //islog=2：表示只记录异常
            //islog=4：表示只记录规则日志
            //islog=8：表示只记录else日志

            if (islog == "1")
            {
                return true;
            }
            if ((Convert.ToInt32(islog) & 2) != 0)
            {
                if (ty == "Error" || ty == "Exception" || ty == "非法请求")
                {
                    return true;
                }
            }
            if ((Convert.ToInt32(islog) & 4) != 0)
            {
                if (ty == "1" || ty == "ExRule")
                {
                    return true;
                }
            }
            if ((Convert.ToInt32(islog) & 8) != 0)
            {
                if (ty == "else")
                {
                    return true;
                }
            }
            if ((Convert.ToInt32(islog) & 16) != 0)
            {
                if (ty == "Entry")//记录进入系统的log
                {
                    return true;
                }
            }
            // Reached only when no enabled category matched; with no category bit set at all (for
            // example islog "32"), every type passes.
            return (Convert.ToInt32(islog) & 30) == 0;
        }

        public static void writeLog(string rule, string msg, string ty)
        {
            //one file strmaxsize:3M/3145728,3M+
            //userid log file
            //if console application ,start another method
            if (islog == "0")
            {
                return;
            }
            if (!iswrite(ty))
            {
                return;
            }

            // Trailing backslashes are trimmed because a final backslash would escape the closing
            // quote of the msg value in the record.
            msg = msg.TrimEnd('\\');
            //console application handle
            if (HttpContext.Current == null)
            {
                writeCSLog(rule, msg, ty);
                return;
            }
            //asp.net handle
            string agent = HttpContext.Current.Request.UserAgent;
            string userip = HttpContext.Current.Request.UserHostAddress;
            string url = htmlencode(HttpContext.Current.Request.Url.ToString());
            string referrer = HttpContext.Current.Request.UrlReferrer == null ? "" : htmlencode(HttpContext.Current.Request.UrlReferrer.ToString());
            // Without a session or username the user part is empty, so the record goes straight
            // into the month folder.
            string seluser = (HttpContext.Current.Session == null || HttpContext.Current.Session["username"] == null) ? "" : HttpContext.Current.Session["username"].ToString();
            DateTime dt = System.DateTime.Now;
            string path = ProjectPath + sitelogPath + dt.ToString("yyyyMM") + "\\" + seluser;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The file has no extension: its name is the day plus the type, such as
            // yyyy-MM-dd_Error, which getlogfiles later matches with *_type and cuts to its first
            // 10 characters.
            string fname = dt.ToString("yyyy-MM-dd_") + ty;
            // htmlencode only swaps double quotes for single ones, so msg, url and referrer cannot
            // end their JSON strings early; the agent is escaped with JavaScriptStringEncode
            // instead.
            string logtext = "{\"rule\":\"" + rule + "\",\"msg\":\"" + htmlencode(msg) + "\",\"user\":\"" + seluser + "\",\"ip\":\"" + userip +
                "\",\"url\":\"" + url + "\",\"referrer\":\"" + referrer + "\",\"agent\":\"" + HttpUtility.JavaScriptStringEncode(agent) + "\",\"date\":\"" + dt.ToString("yyyy-MM-dd HH:mm:ss:ffff") + "\"}";
            try
            {

                FileInfo f = new FileInfo(path + "/" + fname);
                int i = 1;
                // Starts from the plain name and tries (1), (2) and so on until a name is missing
                // or at most 3 MB. Example: the plain file at 3.5 MB and (1) at 1 MB send the
                // record to (1). The size is checked before appending, so a file can pass 3 MB by
                // one record.
                while (f.Exists && f.Length > maxfsize)
                {
                    fname = dt.ToString("yyyy-MM-dd_") + ty + "(" + i.ToString() + ")";
                    f = new FileInfo(path + "/" + fname);
                    i++;
                }
                // The trailing blank line is the separator readlog turns into a comma; any I/O
                // failure is swallowed and the record is lost.
                File.AppendAllText(path + "/" + fname, logtext + "\r\n\r\n", UTF8Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Unlike writeLog, this ignores islog, does nothing outside a web request, keeps one
        /// yyyy-MM-dd.log per day under log/ without size rolling, URL-encodes result, and writes
        /// strlog and the agent unchanged.
        /// </summary>
        public static void WriteMsgLog(string rule, string msg, string result, string strlog)
        {
            msg = msg.TrimEnd('\\');
            if (HttpContext.Current == null)
            {
                return;
            }
            string agent = HttpContext.Current.Request.UserAgent;
            string userip = HttpContext.Current.Request.UserHostAddress;
            string url = htmlencode(HttpContext.Current.Request.Url.ToString());
            string referrer = HttpContext.Current.Request.UrlReferrer == null ? "" : htmlencode(HttpContext.Current.Request.UrlReferrer.ToString());
            string seluser = (HttpContext.Current.Session == null || HttpContext.Current.Session["username"] == null) ? "" : HttpContext.Current.Session["username"].ToString();
            DateTime dt = System.DateTime.Now;
            string path = ProjectPath + @"/log/" + dt.ToString("yyyyMM") + "\\" + seluser;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fname = dt.ToString("yyyy-MM-dd") + ".log";
            string logtext = "{\"rule\":\"" + rule + "\",\"msg\":\"" + htmlencode(msg) + "\",\"result\":\"" + HttpUtility.UrlEncode(result) + "\",\"log\":\"" + strlog + "\",\"user\":\"" + seluser + "\",\"ip\":\"" + userip +
                "\",\"url\":\"" + url + "\",\"referrer\":\"" + referrer + "\",\"agent\":\"" + agent + "\",\"date\":\"" + dt.ToString("yyyy-MM-dd HH:mm:ss:ffff") + "\"}";
            try
            {
                File.AppendAllText(path + "/" + fname, logtext + "\r\n\r\n", UTF8Encoding.UTF8);
            }
            catch { }
        }

        //CS 日志
        private static void writeCSLog(string rule, string msg, string ty)
        {
            DateTime dt = System.DateTime.Now;
            // Rebuilds the startup-path base as ProjectPath does, but without the trailing
            // backslash, since sitelogPath begins with a slash; there is no user level, so files
            // sit in the month folder.
            string path = Regex.Replace(Application.StartupPath, @"\\VmDotNet\\v2\.0\.50727|\/VmDotNet\/v2\.0\.50727", "", RegexOptions.IgnoreCase) + sitelogPath + dt.ToString("yyyyMM");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fname = dt.ToString("yyyy-MM-dd_") + ty;
            string logtext = "{\"rule\":\"" + rule + "\",\"msg\":\"" + htmlencode(msg) + "\",\"date\":\"" + dt.ToString("yyyy-MM-dd HH:mm:ss:ffff") + "\"}";
            try
            {

                FileInfo f = new FileInfo(path + "/" + fname);
                int i = 1;
                // Same rolling by size as in writeLog.
                while (f.Exists && f.Length > maxfsize)
                {
                    fname = dt.ToString("yyyy-MM-dd_") + ty + "(" + i.ToString() + ")";
                    f = new FileInfo(path + "/" + fname);
                    i++;
                }
                File.AppendAllText(path + "/" + fname, logtext + "\r\n\r\n", UTF8Encoding.UTF8);
            }
            catch { }
        }

        private static string htmlencode(string str)
        {
            // Only replaces double quotes with single quotes; a null str throws
            // NullReferenceException.
            return str.Replace("\"", "'");
        }

        /// <summary>
        /// p[2] is the log kind ("log" for WriteMsgLog files, otherwise a record type such as
        /// Error), p[3] a substring of user folder names, and p[4] and p[5] optional from and to
        /// dates; empty filters match all. Returns [[entries],records of the first listed file], or
        /// [[],[]] when anything throws, such as a bad date or a missing root folder.
        /// </summary>
        public static string getlogfiles(string[] p)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // For a record type, only names ending in _type match; for "log" every file in the
                // folder matches.
                string suffix = p[2] == "log" ? "" : "_" + p[2];
                string suser = p[3];
                String fromDate = p[4];
                string toDate = p[5];

                // "log" has no trailing slash, so the relative paths getfiles builds for it start
                // with a slash and append directly in readlog and dellog.
                string path = ProjectPath + (p[2] == "log" ? "log" : sitelogPath);
                string year1 = "", mon1 = "", year2 = "", mon2 = "", firstfile = "", w = "";
                if (fromDate.Trim() != "")
                {
                    DateTime dt1 = Convert.ToDateTime(fromDate);
                    year1 = dt1.ToString("yyyyMM");
                    mon1 = dt1.ToString("yyyy-MM-dd");
                }
                if (toDate.Trim() != "")
                {
                    DateTime dt2 = Convert.ToDateTime(toDate);
                    year2 = dt2.ToString("yyyyMM");
                    mon2 = dt2.ToString("yyyy-MM-dd");
                }
                string[] months = Directory.GetDirectories(path);
                foreach (string s in months)
                {
                    // The last six characters of the folder path are its yyyyMM name, which sorts
                    // as a string in date order; a from-date skips every month folder named before
                    // its own yyyyMM.
                    string ss = s.Substring(s.Length - 6);
                    if (year1 != "" && year1.CompareTo(ss) > 0) continue;
                    if (year2 != "" && year2.CompareTo(ss) < 0) continue;

                    // An empty suser gives the pattern "**", which matches every user folder.
                    string[] users = Directory.GetDirectories(s, "*" + suser + "*");
                    foreach (string u in users)
                    {
                        string[] arru1 = u.Replace("\\", "/").Split('/');
                        //当前用户以及所有的匹配日志                   
                        string[] files = Directory.GetFiles(u, "*" + suffix);
                        // The last path segment, the user folder name, is appended to each entry's
                        // label.
                        sb.Append(getfiles(files, mon1, mon2, arru1[arru1.Length - 1], out w, p));
                        if (firstfile == "") firstfile = w;
                    }

                    //第一次加载
                    if (suser == "")
                    {
                        //用户目录下没有目录结构：Administrator\2012-09-22_Log
                        string[] files = Directory.GetFiles(s, "*" + suffix);
                        // Files written with no session user sit directly in the month folder and
                        // are listed only when no user filter is set.
                        sb.Append(getfiles(files, mon1, mon2, "", out w, p));
                        if (firstfile == "") firstfile = w;
                    }
                }
                // readlog gets the first listed file's relative path, and a non-empty fourth
                // element selects the log folder. If nothing was listed, the empty path resolves
                // to the folder itself, which fails isInFolder and gives [].
                return "[[" + sb.ToString().TrimEnd(',') + "]," + readlog(new[] { "", "", firstfile, p[2] == "log" ? "log" : "" }) + "]";
            }
            catch { }
            return "[[],[]]";
        }

        private static string getfiles(string[] arrfiles, string file1, string file2, string seluser, out string firstfile, string[] p)
        {
            string projectpath = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            firstfile = "";
            int c = 0;
            foreach (string f in arrfiles)
            {
                // Backslashes become slashes and doubled slashes collapse, so the base can be cut
                // from the file path as plain text. A file counts as a sitelog file when /sitelog/
                // appears in its path.
                projectpath = (ProjectPath + (f.IndexOf(sitelogPath) > 0 ? sitelogPath : "log")).Replace("\\", "/").Replace("//", "/");
                // The first 10 characters are the yyyy-MM-dd date, compared as strings against the
                // bounds, which orders dates correctly. A shorter name throws, and getlogfiles
                // turns that into [[],[]].
                string file = Path.GetFileNameWithoutExtension(f).Substring(0, 10);
                if (file1 != "" && file1.CompareTo(file) > 0) continue;
                if (file2 != "" && file2.CompareTo(file) < 0) continue;
                // Example: .../sitelog/yyyyMM/user/yyyy-MM-dd_Error becomes
                // yyyyMM/user/yyyy-MM-dd_Error, which readlog and dellog join back onto the same
                // folder.
                string path = f.Replace("\\", "/").Replace("//", "/").Replace(projectpath, "");
                if (c == 0)
                {
                    firstfile = path;
                }
                // Each entry is ["date_user","relative path"] followed by a comma, which
                // getlogfiles trims from the end.
                sb.Append("[\"" + file + (seluser != "" ? "_" + seluser : "") + "\",\"" + path + "\"]");
                sb.Append(",");
                c++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// p[2] is a path relative to the chosen folder, and a non-empty p[3] selects log instead
        /// of sitelog. The result is the JSON string "success" or "error"; File.Delete does not
        /// throw for a missing file, so a missing file also reports success.
        /// </summary>
        public static string dellog(string[] p)
        {
            string path = ProjectPath + (p.Length > 3 && !string.IsNullOrEmpty(p[3]) ? "log" : sitelogPath);
            try
            {
                string delpath = path + p[2];
                // isInFolder resolves ".." segments first, so a relative path that climbs out of
                // the folder is refused.
                if (!isInFolder(path, delpath))
                {
                    return "\"error\"";
                }
                File.Delete(delpath);
                return "\"success\"";
            }
            catch
            {
                return "\"error\"";
            }
        }

        public static string readlog(string[] p)
        {
            string path = ProjectPath + (p.Length > 3 && !string.IsNullOrEmpty(p[3]) ? "log" : sitelogPath);
            // With p[4] equal to "1", p[2] is an absolute path, which must lie under either log
            // folder.
            bool isFullPath = p.Length > 4 && p[4] == "1";
            string filepath = isFullPath ? p[2] : path + p[2];
            bool inLogFolder = isFullPath
                ? (isInFolder(ProjectPath + "log", filepath) || isInFolder(ProjectPath + sitelogPath, filepath))
                : isInFolder(path, filepath);
            if (!inLogFolder || !File.Exists(filepath))
            {
                return "[]";
            }
            string[] lines = File.ReadAllLines(filepath, System.Text.Encoding.UTF8);
            StringBuilder sb = new StringBuilder("[");
            // Non-blank lines are appended and each run of blank lines adds a single comma.
            // Example: "{a}", "", "", "{b}", "" builds "[{a},{b}," and ends as "[{a},{b}]" after
            // the trailing comma is trimmed.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim() != "")
                {
                    sb.Append(lines[i]);
                }
                else
                {
                    if (sb[sb.Length - 1].ToString() != ",")
                        sb.Append(",");
                }
            }
            string r = sb.ToString().TrimEnd(',');
            return r == "" ? "[]" : r + "]";
        }
        /// <summary>
        /// The root gets exactly one trailing separator, so a sibling folder such as log2 does not
        /// pass as inside log. The comparison ignores case, and any path error counts as outside.
        /// </summary>
        internal static bool isInFolder(string folder, string file)
        {
            try
            {
                string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(file);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public static string getcuruserNewLog()
        {
            // Must run during a web request, as HttpContext.Current is dereferenced without a null
            // check.
            string seluser = (HttpContext.Current.Session == null || HttpContext.Current.Session["username"] == null) ? "" : HttpContext.Current.Session["username"].ToString();
            DateTime dt = System.DateTime.Now;
            string path = ProjectPath + sitelogPath + dt.ToString("yyyyMM") + "\\" + seluser;
            if (!Directory.Exists(path))
            {
                return "\"error\"";
            }
            string prefix = dt.ToString("yyyy-MM-dd_");
            String[] files = Directory.GetFiles(path, prefix + "*");
            StringBuilder sb = new StringBuilder();
            foreach (string filepath in files)
            {
                string fname = Path.GetFileName(filepath);
                // readlog expects a path relative to sitelog, so the month and user are put back
                // in front of the name.
                string[] p = new[] { "", "", dt.ToString("yyyyMM") + "\\" + seluser + "\\" + fname };
                string strlog = readlog(p);
                // Keys drop the day prefix, leaving the type, such as Error, or Error(1) for a
                // rolled file. The result is a JSON object of arrays, or the string "error" when
                // today's folder is missing.
                sb.Append("\"" + fname.Replace(prefix, "") + "\":");
                sb.Append(strlog);
                sb.Append(",");
            }
            return "{" + sb.ToString().TrimEnd(',') + "}";
        }
    }
}
