/*
 * Holds process-wide login state and a set of routines for a desktop application that keeps its
 * data in a local SQLite database file (Data\sbdata.db). The routines start a helper executable,
 * store user details and the server address, back up and restore the database file, and import
 * food records from XML unpacked under Data/temp/zip1 and zip2. They also build nested JSON-style
 * menu arrays from pantry XML, write and reverse stock-receipt records, and apply tracked schema
 * upgrades and data migrations. The static fields and the Hscglx cache are shared by every call.
 * GetFoodData must have unpacked the archives before the XML readers here can find their files.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Alritia.WebFramework;
using System.Windows.Forms;
using Alritia.AppFrame;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Configuration;

namespace Alritia.AppFrame 
{
	/// <summary>
	/// Every member is static, so the fields below are shared by all callers and threads for the
	/// life of the process, and nothing here locks them. Most public methods that take string[] p
	/// read their own arguments from index 3 upward. They return short status codes as text, some
	/// wrapped in double quotes so the caller receives a JSON string literal.
	/// </summary>
	public static  class CSRuleEx
	{
		/// <summary>
		/// Filled by setLogininfo from the first ehaipf_user row that has both a username and a
		/// pwd, or by SetUserinfo. While it is empty, SetUserinfo inserts a new user row instead of
		/// updating one.
		/// </summary>
		public static string UserID = "";
		public static string UserName = "";
		public static string Pwd = "";
		public static string SchoolName = "";
        /// <summary>
        /// These fields and Pwd keep the raw, unescaped text last read from ehaipf_user or passed
        /// to SetUserinfo.
        /// </summary>
        public static string TrueName = "";
        /// <summary>
        /// BaseDirectory normally ends in a directory separator, which is why paths such as AppPath
        /// + "Data\\sbdata.db" resolve inside the application folder without an added backslash.
        /// </summary>
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;
		/// <summary>
		/// Read once when the type is first used. It is null when the SbServer key is absent from
		/// appSettings. SaveServerUrlChild assigns it directly because ConfigurationManager keeps
		/// the settings it loaded at start.
		/// </summary>
		public static string ServerData=System.Configuration.ConfigurationManager.AppSettings["SbServer"];//服务器地址，
        /// <summary>
        /// Together with Strdatatype and Strspath, this is passed unchanged as the connection
        /// arguments of every four-argument AlritiaSQL created in this class, so changing one of
        /// them redirects all of those queries.
        /// </summary>
        public static string Strdataprovider = "DataProvider";
        public static string Strdatatype = "4";
        public static string Strspath = "";
        /// <summary>
        /// Cache mapping each cg_zslx zsmc text to its cglx text. getCglx fills it and never clears
        /// it, and it only adds keys that are missing, so the first value seen for a name stays.
        /// getFoodSql reads it through the indexer, where a missing key concatenates as empty text.
        /// insertSysFood calls ToString on the value, so a missing key throws there.
        /// </summary>
        public static Hashtable Hscglx = new Hashtable();
		/// <summary>
		/// Returns null when the file does not exist. GetFoodData and getSession use the result
		/// without a check, so a missing file shows up in those methods as a
		/// NullReferenceException.
		/// </summary>
		public static XmlDocument loadXml( string temppath)
		{
			if (System.IO.File.Exists(temppath))
			{
				XmlDocument newdom = XmlHelper.LoadXml(temppath);
				return newdom;
			}
			return null;
		}
		/// <summary>
		/// The process check runs on the calling thread. The launch runs on a background thread so
		/// that the caller is not held up by the three-second wait in startEkang. Being a
		/// background thread, it does not keep the application alive if the main thread exits
		/// first.
		/// </summary>
		public static void StartEkangPro()
		{
			if (!isExistedEkang())
			{
               Thread thread = null;
               thread = new Thread(new ThreadStart(startEkang));
               thread.IsBackground = true;
               thread.Start();
			}
		}
		
		/// <summary>
		/// Runs on the thread started by StartEkangPro. A failed launch is written to the log and
		/// is not reported back to any caller.
		/// </summary>
		private static void startEkang()
		{
            // The running-process check happened before this delay. If another copy starts within
            // these three seconds, a second instance is still launched.
            Thread.Sleep(3000);
			string exeName = AppPath + "\\ekang.exe";
			// Makes the path use only backslashes, so a base directory containing forward slashes
			// still produces a Windows path for Process.Start.
			exeName = exeName.Replace("/", "\\");
			try
			{
				Process.Start( exeName );
			}
			catch (Exception ex)
			{
				Ehailog.writeLog("StartEkangPro", exeName + " " + ex.Message, "Exception");
			}
		}

		/// <summary>
		/// Scans every running process and returns true only for one named exactly ekang whose main
		/// module is ekang.exe in this application's own startup folder. A copy running from any
		/// other folder does not count.
		/// </summary>
		private static bool isExistedEkang()
		{
			Process[] ps = System.Diagnostics.Process.GetProcesses();
			// Lower-cased so that the comparisons below ignore case. Excluding the application's
			// own product name keeps the current process from matching if its name also contains
			// ekang.
			string PNAME = System.Windows.Forms.Application.ProductName.ToLower();
			string PPath= Application.StartupPath.ToLower()+"\\";
			PPath = PPath.Replace("/", "\\");
			string mFN;
			foreach (Process p in ps)
			{
				try
				{
				// A cheap substring filter on the process name comes first. The exact name and
				// full path are checked only for candidates, because reading MainModule is the
				// costly part of the scan.
				if (p.ProcessName.ToLower().IndexOf("ekang") >= 0 && PNAME != p.ProcessName.ToLower())
				{
					// MainModule throws InvalidOperationException for a process that exited during
					// the scan, and the catch below skips it. Other exception types, such as the
					// Win32Exception raised for a process the caller cannot inspect, are not
					// caught here and leave the method.
					mFN = p.MainModule.FileName.ToLower().Replace("/","\\");
					if (p.ProcessName.ToLower() == "ekang" && mFN == PPath + "ekang.exe")
					{
						return true;
					}
				}
				}
				catch (InvalidOperationException)//扫描中已结束的进程
				{
				}
			}

			return false;
		}

        /// <summary>
        /// Walks ehaipf_user in the order the reader returns rows, copying each row into the static
        /// fields until one has a non-empty username and pwd. That row is then passed to loginstate
        /// and the loop stops. If no row qualifies, the fields keep the last row's values and no
        /// login is set. If the table is empty, the fields stay as they were.
        /// </summary>
        public static void setLogininfo()
        {
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            alritiaSQL.Sql = "select id,username,pwd,company,truename from ehaipf_user;";
            IDataReader reader = null;
            try
            {
                reader = alritiaSQL.ExecuteReader();
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        UserID = reader["id"].ToString().Trim();
                        UserName = reader["username"].ToString().Trim();
                        Pwd = reader["pwd"].ToString().Trim();
                        SchoolName = reader["company"].ToString().Trim();
                        TrueName = reader["truename"].ToString().Trim();
                        // A row with a blank username or pwd is still copied into the fields, but
                        // it does not end the search.
                        if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Pwd))
                        {
                            loginstate.setLogin(UserName, Pwd, "", null, "1", "1");
                            // Tells loginstate which table and columns hold the credentials.
                            // SetUserinfo does not make this call.
                            loginstate.setUserTableConfig("ehaipf_user", "username", "pwd");
                            break;
                        }
                    }
                    // Closing here covers the normal path. The finally block closes the reader
                    // only when an exception left it open.
                    reader.Close();
                }
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// 保存服务器地址
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string SaveServerUrl(string[] p)
        {
            
            // p[3] carries the URL. The result of SaveServerUrlChild, "1" or "-1", is wrapped in
            // double quotes so the caller receives a JSON string.
            return "\""+SaveServerUrlChild(p[3])+"\"";
        }

        /// <summary>
        /// 保存服务器地址
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string SaveServerUrlChild(string url)
        {
            // Null or empty input returns "-1" and leaves both ServerData and the config file
            // untouched.
            if (!string.IsNullOrEmpty(url))
            {                
                // The file name follows the .NET convention of naming the configuration file after
                // the executable, for example AppName.exe.config in AppFramework.AppPath.
                string configPath = AppFramework.AppPath + "\\" + AppFramework.AppName + ".exe.config";
                // Updating the field first makes the new address visible to later calls in this
                // process without reloading configuration.
                ServerData = url;
                xml.setConfigKeyValue(configPath, "SbServer", url);
                return "1";
            }
            return "-1";
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal, for
            // example it's becomes it''s. Null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 转换SQL中的整数值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlInt(string value)
        {
            // Passes only text that parses as a 64-bit integer and returns it in canonical form.
            // With the default integer style, " 42 " gives "42" and "+7" gives "7". Input such as
            // "4.5" or "" throws FormatException, null throws ArgumentNullException, and a value
            // outside the long range throws OverflowException.
            return long.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 设置用户信息
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string SetUserinfo(string[] p)
        {
            // The arguments are p[3] username, p[4] pwd, p[5] server URL, p[6] company and p[7]
            // truename. A server URL is optional, but when one is given it must answer an HTTP
            // request with status text OK before anything is saved. Otherwise "\"0\"" comes back
            // and the user row is not touched.
            if (!string.IsNullOrEmpty(p[5]))
            {
                if (CheckUrlIsExists(p[5]) != "1")
                {
                    return "\"0\"";
                }
                if (SaveServerUrlChild(p[5]) != "1")
                {
                    return "\"-1\"";
                }
            }
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            // An empty UserID means no user row has been loaded or created in this process, so a
            // row is inserted and its new id becomes UserID. Later calls then update that same
            // row.
            if (string.IsNullOrEmpty(UserID))
            {
                alritiaSQL.Sql = "insert into ehaipf_user(username,pwd,company,truename) values('" + SqlText(p[3]) + "','" + SqlText(p[4]) + "','" + SqlText(p[6]) + "','" + SqlText(p[7]) + "');";
                UserID = alritiaSQL.ExecuteInsertScalar("ehaipf_user").ToString();
            }
            else
            {
                // UserID is placed in the statement unquoted, so it holds the numeric id text
                // produced by the database, either read in setLogininfo or returned by
                // ExecuteInsertScalar.
                alritiaSQL.Sql = "update ehaipf_user set username='" + SqlText(p[3]) + "',pwd='" + SqlText(p[4]) + "',company='" + SqlText(p[6]) + "',truename='" + SqlText(p[7]) + "'  where id=" + UserID;
                alritiaSQL.ExecuteNonQuery();
            }
            // The static fields take the raw arguments. SqlText escaping is only applied inside
            // the SQL text.
            UserName = p[3];
            Pwd = p[4];
            SchoolName = p[6];
            TrueName = p[7];
            // The in-memory login is refreshed even though nothing here checks whether the insert
            // or update succeeded.
            loginstate.setLogin(p[3], p[4], "", null, "1", "1");
            return "\"1\"";
        }

        /// <summary>
        /// 验证数据服务器
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string CheckUrlIsExists(string url)
        {
            HttpWebResponse res = null;
            HttpWebRequest req = null;
            try
            {
                // WebRequest.Create throws UriFormatException for a malformed address and
                // NotSupportedException for an unknown scheme. Neither is a WebException, so both
                // propagate to the caller instead of producing "0".
                req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 10*1000;
                res = (HttpWebResponse)req.GetResponse();
                // StatusDescription is the reason phrase the server sent. A 200 response whose
                // phrase is not "ok" in any letter case still yields "0". Error statuses never get
                // this far, because GetResponse raises WebException for them.
                if (res.StatusDescription.ToString().ToLower() == "ok")
                {
                    return "1";
                }
            }
            catch (WebException)
            {
                // Covers timeouts after the ten seconds set above, DNS and connection failures,
                // and HTTP error statuses. The finally block still runs before this value is
                // returned.
                return "0";
            }
            finally
            {
                // Releases the response so its connection goes back to the pool. The request and
                // response variables are then cleared.
                if (res != null)
                {
                    res.Close();
                }
                res = null;
                req = null;
            }
            return "0";
        }
        /// <summary>
        /// 备份当月数据库
        /// </summary>
        /// <returns>备份成功</returns>
        public static string backSqliteData()
        {
            string month, filename, result;
            // Backups are grouped in a folder named by the year and month digits (yyyyMM). Each
            // file is named by the full timestamp down to the second, so two calls within the same
            // second target the same file and the second copy overwrites the first.
            month = DateTime.Now.ToString("yyyyMM");
            filename = DateTime.Now.ToString("yyyyMMddHHmmss");
            filename = AppPath + "\\Data\\backup\\" + month + "\\" + filename + ".db";
            // The directory is created outside the try block, so a failure here throws to the
            // caller instead of being logged and returned.
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            try
            {
                // Copies the live database file as it stands. Any writes in progress during the
                // copy are not coordinated with this call.
                File.Copy(AppPath + "Data\\sbdata.db", filename, true);
                result = "1";
            }
            catch (Exception e)
            {
                Ehailog.writeLog("backSqliteData", AppPath + "Data\\sbdata.db到" + filename + "." + e.ToString(), "Exception");
                // On failure the caller gets the URL-encoded exception text instead of "1". Unlike
                // most methods here, this value is not wrapped in quotes.
                result = HttpUtility.UrlEncode(e.ToString());
            }
            return result;
        }
        /// <summary>
        /// 删除备份文件
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string DelBackFile(string[] p)
        {
            string[] filenames;
            int i;
            string temppath;
            try
            {
                // p[3] is a comma-separated list of paths relative to AppPath, for example two
                // backup file names separated by a comma. Each entry is deleted as a file, or as a
                // whole directory tree when it names a folder. Entries that exist as neither are
                // skipped.
                filenames = p[3].Split(',');
                for (i = 0; i < filenames.Length; i++)
                {
                    temppath = AppPath + filenames[i];
                    if (File.Exists(temppath))
                    {
                        File.Delete(temppath);
                    }
                    else if (Directory.Exists(temppath))
                    {
                        // The second argument true removes the folder's contents along with the
                        // folder.
                        Directory.Delete(temppath, true);
                    }
                }

                Ehailog.writeLog("DelBackFile", p[3], "ExRule");
                return "\"1\"";
            }
            catch (Exception e)
            {
                // The log title comes from p[2]. Deletions done before the failing entry are not
                // undone, so a partial batch can remain deleted.
                Ehailog.writeLog(p[2], e.ToString(), "Exception");
                return "\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }

        /// <summary>
        /// 开始还原数据
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string RestoreData(string[] p)
        {
            // p[3] is a path relative to AppPath naming a backup to restore over the live
            // Data\sbdata.db. A null or empty value returns the same quoted message as a wrong
            // file type.
            if (!string.IsNullOrEmpty(p[3]))
            {
                try
                {
                    // Only checks that ".db" occurs somewhere in the text, not that the path ends
                    // with it, so a name such as x.db.bak also passes.
                    if (p[3].IndexOf(".db") < 0)
                    {
                        return "\"请选择正确格式的数据\"";
                    }  
                    // Overwrites the live database in place. A copy failure returns the
                    // URL-encoded exception text in quotes.
                    File.Copy(AppPath + p[3], AppPath + "Data\\sbdata.db", true);
                }
                catch (Exception e)
                {
                    return "\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
                }
                return "\"1\"";
            }
            return "\"请选择正确格式的数据\"";
        }
        /// <summary>
        /// 获取食物数据
        /// </summary>
        public static void GetFoodData()
        {
            //食物详细信息的压缩文件路径
            string foodfilezip = System.Configuration.ConfigurationManager.AppSettings["oldekanguser"];
            //食物信息的压缩文件路径
            string foodfile = System.Configuration.ConfigurationManager.AppSettings["oldekangsystem"];
            // Both appSettings entries name archive files relative to AppFramework.AppPath. If
            // either entry is missing or empty, the import does nothing.
            if (string.IsNullOrEmpty(foodfilezip) || string.IsNullOrEmpty(foodfile))
            {
                return;
            }
            string tempath = AppFramework.AppPath + "/Data/temp/";
            //没有解压的文件
            if (!System.IO.Directory.Exists(tempath + "zip2"))
            {
                //先删除zip1的空文件
                if (System.IO.Directory.Exists(tempath + "zip1"))
                {
                    // The existence of zip2 marks that unpacking has already happened, so archives
                    // are unpacked only on the first run or after zip2 is deleted. zip1 is cleared
                    // so that both folders are recreated empty together.
                    System.IO.Directory.Delete(tempath + "zip1", true);
                }
                //再创建文件
                System.IO.Directory.CreateDirectory(tempath + "zip1");
                // Both folders are created even if an archive file is missing, so a missing
                // archive leaves an empty folder. Because zip2 then exists, the archives are not
                // unpacked again on later runs.
                System.IO.Directory.CreateDirectory(tempath + "zip2");

                if (System.IO.File.Exists(AppFramework.AppPath + "/" + foodfilezip))
                {                    
                    // The archive named by oldekanguser goes into zip2 and the one named by
                    // oldekangsystem goes into zip1. Their contents feed ek_food and ek_usefood
                    // respectively below.
                    Zip.UnzipFiles(AppFramework.AppPath + "/" + foodfilezip, tempath + "zip2", true);
                }
                if (System.IO.File.Exists(AppFramework.AppPath + "/" + foodfile))
                {
                    Zip.UnzipFiles(AppFramework.AppPath + "/" + foodfile, tempath + "zip1", true); 
                }
            }
            XmlDocument newdom = new XmlDocument();
            // The new XmlDocument is replaced at once. If shiwucaipu.xml is missing, loadXml
            // returns null and the next line throws to the caller, since this method has no try
            // block.
            newdom = loadXml(AppPath + "Data\\temp\\zip2\\shiwucaipu.xml");
            //先保存食物
            XmlNodeList list = newdom.SelectNodes("//CF/FK/KI");
            // Groups matched by //CF/FK/KI are handed to getFoodSql. That method only builds
            // statements; Executesql then runs them against ek_food.
            Executesql(getFoodSql(list, "ek_food"), "食物表", "food");
            //再保存系统食物
            if (System.IO.File.Exists(tempath + "zip1\\shiwu.xml"))
            {
                newdom = loadXml(tempath + "zip1\\shiwu.xml");
                list = newdom.SelectNodes("//CF/FK/KI");
                Executesql(getFoodSql(list, "ek_usefood"), "系统食物表", "food");
            }
        }

        /// <summary>
        /// 执行sql插入数据
        /// </summary>
        /// <param name="strsql"></param>
        /// <param name="title"></param>
        public static void Executesql(StringBuilder strsql, string title, string fileName)
        {
            // strsql holds statements separated by the character φ rather than by semicolons. Each
            // piece is passed to RunSqlTransaction as a separate array entry. An empty builder is
            // logged as a successful import without opening the database.
            if (strsql.ToString() != "")
            {
                AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
                Ehailog.writeLog(title, strsql.ToString().Replace("φ", ";"), "sql");
                #region 执行数据插入
                string newstrsql = strsql.ToString();
                // The trailing separator is trimmed before splitting so that no empty statement is
                // produced. For example, "insert …φupdate …φ" becomes two entries.
                string[] newsql = newstrsql.TrimEnd('φ').Split('φ');
                try
                {
                    // Errors appear either as a non-empty Error property or as an exception. Both
                    // are only logged with the full statement text, and the caller is not told
                    // that the import failed.
                    DataBase.RunSqlTransaction(newsql, "", "");
                    if (DataBase.Error != "")
                    {
                        Ehailog.writeLog(title, strsql.ToString().Replace("φ", ";"), "Exception");
                    }
                    else
                    {
                        Ehailog.writeLog(title, title + "导入成功\n", "ExRule");
                    }
                }
                catch
                {
                    Ehailog.writeLog(title, strsql.ToString().Replace("φ", ";"), "Exception");
                }
                #endregion
            }
            else
            {
                Ehailog.writeLog(title, title + "导入成功\n", "ExRule");
            }
        }
        /// <summary>
        /// 获取学校名称
        /// </summary>
        /// <returns></returns>
        public static string getSession()
        {
            XmlDocument newdom = new XmlDocument();
            // Reads the first Name element found anywhere in zip2\School.xml and returns its text
            // inside double quotes. A missing file or a missing Name element makes this method
            // throw a NullReferenceException.
            newdom = loadXml(AppPath + "Data\\temp\\zip2\\School.xml");
            XmlNode session = newdom.SelectSingleNode("//Name");
            return "\""+session.InnerText+"\"";
        }
        /// <summary>
        /// 获取食物数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public static StringBuilder getFoodSql(XmlNodeList list, string tablename)
        {
            StringBuilder sql = new StringBuilder();
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            // tsort counts down from the number of KI groups. Each new group row in ek_food takes
            // the current value and lowers it by one, so with 3 new groups the first gets 3, the
            // next 2 and the last 1.
            int tsort = list.Count;
            Dictionary<string, string> S_foodnums = new Dictionary<string, string>();
            // Loads Hscglx before the loop, because the inserts below look up each food's cglx by
            // its CY kind name.
            getCglx();
            foreach (XmlNode node in list)
            { 
                //存储父节点
                string id =node.Attributes["ID"].Value;
                string fatherName =node.Attributes["NA"].Value;
                // Asks whether the group's ID already exists as a foodnum. Only ek_food stores
                // group rows, and its insert happens only when this lookup finds nothing.
                DataBase.Sql = "select foodnum from " + tablename + " where foodnum='" + id + "'";
                object o_foodnum = DataBase.ExecuteScalar();
                // A null scalar is treated as no existing row. Groups already present are not
                // updated.
                if (o_foodnum == null && tablename == "ek_food")
                {
                    // Group rows use treetype 1 and upid 0, and they carry no nutrient values. The
                    // statement ends with the φ separator that Executesql splits on.
                    sql.Append("insert into " + tablename + " (foodnum,foodname,treetype,tsort,upid) values('" + id + "','" + fatherName + "',1," + tsort + ",0)φ");
                    tsort = tsort - 1;
                }
                // The XPath begins with //, so it is evaluated from the document root rather than
                // from this node. It collects FO elements at any depth under every KI whose ID
                // equals this one.
                XmlNodeList chidlist = node.SelectNodes("//KI[@ID='" + id + "']//FO");
                //存储子节点
                int tsort1 = chidlist.Count;
                // tsort1 starts at the number of children and rises by one per child handled. With
                // 4 children, new child rows in ek_food get tsort values 4, 5, 6 and 7 in document
                // order.
                foreach (XmlNode chindnode in chidlist)
                {
                    id = chindnode.Attributes["ID"].Value;
                    fatherName = chindnode.Attributes["NA"].Value;
                    //判断当前保存的食物校正表中已存在，如已存在，不存储到食物表中。
                    if (!S_foodnums.ContainsKey(id))
                    {
                        // A food seen under more than one group is handled only for the first
                        // group, because its ID goes into S_foodnums after processing. That
                        // group's ID becomes its upid.
                        string upid = node.Attributes["ID"].Value;
                        string truename = chindnode.Attributes["RN"].Value;
                        string usage = EncodeSP(chindnode.Attributes["AV"].Value.Trim());
                        // Empty PR, EP and WA values become the bare word null, which lands
                        // unquoted in the SQL as NULL. INWE may be absent, and then weight
                        // defaults to 5. Every other attribute read here must exist, or .Value
                        // throws NullReferenceException.
                        string price = !string.IsNullOrEmpty(chindnode.Attributes["PR"].Value) ? chindnode.Attributes["PR"].Value : "null";
                        string eprice = !string.IsNullOrEmpty(chindnode.Attributes["EP"].Value) ? chindnode.Attributes["EP"].Value : "null";
                        string kindname = chindnode.Attributes["CY"].Value;
                        string picture = chindnode.Attributes["IMG"].Value;
                        string weigth = "5";
                        if (chindnode.Attributes["INWE"] != null)
                        {
                            weigth = !string.IsNullOrEmpty(chindnode.Attributes["INWE"].Value) ? chindnode.Attributes["INWE"].Value : "5";
                        }
                        string water = !string.IsNullOrEmpty(chindnode.Attributes["WA"].Value) ? chindnode.Attributes["WA"].Value : "null";
                        // All existing rows for this foodnum are compared with the XML. A change
                        // in name or kind marks an update, and so does a price change when the XML
                        // gives a price.
                        DataBase.Sql = "select foodname,kindname,price from " + tablename + "  where foodnum='" + id + "'";
                        IDataReader dataReader = DataBase.ExecuteReader();
                        if (dataReader != null)
                        {
                            bool isnull = true;
                            bool isupdate = false;
                            while (dataReader.Read())
                            {
                                isnull = false;
                                if (fatherName != dataReader["foodname"].ToString())
                                {
                                    isupdate = true;
                                }
                                else if (kindname != dataReader["kindname"].ToString())
                                {
                                    isupdate = true;
                                }
                                else if (price != "null" && price != dataReader["price"].ToString())
                                {
                                    isupdate = true;
                                }
                            }
                            // isnull stays true only when the reader returned no rows, which means
                            // the food is new and gets an insert instead of an update.
                            if (isnull)
                            {
                                if (tablename == "ek_food")
                                {
                                    sql.Append("insert into " + tablename + " (tsort,treetype,foodnum,foodname,upid,truename,usage,price,foodpart,kindname,picture,weigth,water,cglx,cal,pro,fat,ch,df,va,va2,vb1,vb2,vb3,vc,ve,caro,ca,p,k,na2,mg,fe,zn,se,cu,mn,i) ");
                                    // After cglx, GetNutrivalue appends 24 comma-prefixed values,
                                    // matching the 24 columns cal through i in the column list.
                                    // EP's value goes into the foodpart column. Child rows are
                                    // stored with treetype 0 and with upid set to their group's
                                    // ID.
                                    sql.Append(" values(" + tsort1 + ",0,'" + id + "','" + fatherName + "','" + upid + "','" + truename + "','" + usage + "'," + price + "," + eprice + ",'" + kindname + "','" + picture + "'," + weigth + "," + water + "," + Hscglx[kindname] + GetNutrivalue(chindnode) + ")φ");
                                }
                                else
                                {
                                    sql.Append("insert into " + tablename + " (foodnum,foodname,truename,usage,price,foodpart,kindname,picture,weigth,water,cglx,cal,pro,fat,ch,df,va,va2,vb1,vb2,vb3,vc,ve,caro,ca,p,k,na2,mg,fe,zn,se,cu,mn,i) ");
                                    // ek_usefood rows have no tsort, treetype or upid columns.
                                    // Otherwise the same values are written as for ek_food.
                                    sql.Append(" values('" + id + "','" + fatherName + "','" + truename + "','" + usage + "'," + price + "," + eprice + ",'" + kindname + "','" + picture + "'," + weigth + "," + water + "," + Hscglx[kindname] + GetNutrivalue(chindnode) + ")φ");
                                }
                            }
                            else if (isupdate)
                            {
                                // Only foodname, kindname, price and upid are refreshed. When PR
                                // is empty, price is written as null even though the comparison
                                // above ignored price in that case.
                                sql.Append("update " + tablename + "  set foodname='" + fatherName + "',kindname='" + kindname + "',price=" + price + ",upid='" + upid + "' where foodnum='" + id + "'φ");
                            }
                            // These steps sit inside the reader check. If ExecuteReader returned
                            // null, the ID is not recorded, and a later occurrence of the same
                            // food is tried again.
                            tsort1 = tsort1 + 1;
                            S_foodnums.Add(id, fatherName);
                            dataReader.Close();
                        }
                    }

                }
            }
            return sql;
        }
        /// <summary>
        /// 获取种数类型
        /// </summary>
        public static void getCglx()
        {
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            // cglx is stored as text, exactly as the reader returns it, and is later concatenated
            // unquoted into insert statements.
            DataBase.Sql = "select zsmc,cglx from cg_zslx;";
            IDataReader reader = DataBase.ExecuteReader();
            if (reader != null)
            {
                while (reader.Read())
                {
                    // Duplicate zsmc names keep the first cglx read, and names already cached from
                    // an earlier call are not refreshed.
                    if (!Hscglx.ContainsKey(reader["zsmc"].ToString()))
                    {
                        Hscglx.Add(reader["zsmc"].ToString(), reader["cglx"].ToString());
                    }
                }
                reader.Close();
            }
        }
        /// <summary>
        /// 编码食物的说明
        /// </summary>
        /// <param name="oldv"></param>
        /// <returns></returns>
        public  static string EncodeSP(string oldv)
        {
            // Turns carriage return, line feed and tab into their percent-encoded forms so that
            // the usage text stays on one line inside SQL and logs. For example, "a\r\nb" becomes
            // "a%0D%0Ab".
            return oldv.Replace("\r", "%0D").Replace("\n", "%0A").Replace("\t", "%09");
        }

        /// <summary>
        /// 获取营养成分
        /// </summary>
        /// <param name="xs"></param>
        /// <returns></returns>
        public static string GetNutrivalue(XmlNode xs)
        {
            string s = "";
            // Reads exactly the first 24 child nodes of the FO element in document order, each
            // becoming one comma-prefixed value. A node with fewer than 24 children makes Item
            // return null and the method throw.
            for (int i = 0; i < 24; i++)
            {
                s += ",";
                string ss = xs.ChildNodes.Item(i).InnerText.Trim();
                // Empty text becomes the SQL word null, and the exact text "8.3.20" is replaced by
                // "83.20". For example, children "12", "" and "3.1" give ",12,null,3.1" for the
                // first three.
                s += !string.IsNullOrEmpty(ss) ? ss=="8.3.20"?"83.20":ss : "null";
            }
            return s;
        }

        public static XmlDocument loadXml(string domname, bool issystem)
        {
            string temppath = AppPath + "/Data/temp/";
            // issystem picks zip1 and false picks zip2, and ".xml" is appended. For example,
            // ("shiwu", true) reads Data/temp/zip1/shiwu.xml and ("Updefault", false) reads
            // Data/temp/zip2/Updefault.xml. The result is null when the file is absent.
            string fileName = temppath + (issystem ? "zip1/" : "zip2/") + domname + ".xml";
            if (System.IO.File.Exists(fileName))
            {
                XmlDocument newdom = XmlHelper.LoadXml(fileName);
                return newdom;
            }
            return null;
        }
        /// <summary>
        /// 根据菜谱日期获取菜谱
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string IniteSp(string[] p)
        {
            // p[6] is a start date. When it holds a comma-separated list, the work is handed to
            // IniteMonthSp, which handles several dates in one call.
            if (p[6].IndexOf(',') >= 0)
            {
                return IniteMonthSp(p);
            }
            // The result is a JSON-style nested array: [[day,[[meal ID,[[dish name,dish
            // code,[[ingredient ID,name,weight],...]],...]],...]],...]. Values are inserted
            // between quotes as they are, without escaping.
            string sreturn = "[";
            string startdate = p[6], enddate = p[6];
            enddate = enddate.Split('-')[0] + enddate.Split('-')[1];
            StringBuilder error = new StringBuilder();
            List<string> lst = new List<string>();
            XmlDocument xml = null;
            // DataBase1 uses the "AccessData" connection settings and reads only the Pantry table.
            // DataBase uses this class's default connection for the food lookups and inserts.
            AlritiaSQL DataBase1 = new AlritiaSQL("", "AccessData", "0", "");
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            List<string> list = new List<string>();
            string ulist = ",";
            try
            {
                xml = loadXml("Updefault", false);
                // The FO element is matched by exact text equality between SD and p[6], so the
                // date must be written the same way as in Updefault.xml. When no FO matches, the
                // result is the unquoted text 0.
                XmlNode food = xml.SelectSingleNode("//FO[@SD='" + p[6] + "']");
                if (food == null)
                {
                    return "0";
                }
                string fo_isnum = food.Attributes["IS"].Value;
                string fo_sd = food.Attributes["SD"].Value;
                string fo_ed = food.Attributes["ED"].Value;
                string fo_id = food.Attributes["ID"].Value;
                string fo_cn = food.Attributes["CNO"].Value;
                string fo_start = fo_sd.Split('-')[0] + fo_sd.Split('-')[1];
                string fo_end = fo_ed.Split('-')[0] + fo_ed.Split('-')[1];
                // An FO whose IS attribute is "0" has no pantry of its own. Its ID is replaced by
                // the ID of the FO with the same CNO and IS "1", and if that FO is missing, 0 is
                // returned.
                if (fo_isnum == "0")
                {
                    XmlNode fo1 = xml.SelectSingleNode("//FO[@CNO='" + fo_cn + "' and @IS='1']");
                    if (fo1 == null)
                    {
                        return "0";
                    }
                    fo_id = fo1.Attributes["ID"].Value;
                }
                // Fetches the pantry XML stored for the resolved ID. An empty or missing value
                // returns 0, just as a missing FO does.
                DataBase1.Sql = "select XML from Pantry where PANTRYID='" + fo_id + "';";
                Ehailog.writeLog("Pantry", DataBase1.Sql, "ExRule");
                object o_XML = DataBase1.ExecuteScalar();
                if (DataBase1.Error != "")
                {
                    error.Append("\""+HttpUtility.UrlEncode(DataBase1.Error)+"\",");
                    Ehailog.writeLog("Pantry", DataBase1.Error, "error");
                    return "0";
                }
                if (o_XML == null || o_XML.ToString() == "")
                {
                    return "0";
                }
                // When p[7] is "3", the call only confirms that pantry data exists and returns 1
                // without building the menu or touching the food tables.
                if (p[7] == "3")
                {
                    return "1";
                }
                xml= XmlHelper.LoadStringXml(o_XML.ToString());
                XmlNodeList daylists = xml.SelectNodes("//DAY");  
				// i marks the first DAY element. That day is labelled with p[6], and each later
				// DAY advances the label by one day, so DAY elements are taken as consecutive
				// days. Three DAYs give the start date, the start plus one and the start plus two.
				int i=1;
                #region 取天的菜谱
                foreach (XmlNode day in daylists)
                {
                    string meid = "", fid = "", fname = "", mfname = "", mfid = "", mfwe = "";
					// DateTime.Parse uses the current culture, and the new label is always written
					// back as yyyy-MM-dd.
					if(i!=1){						
						DateTime dt=DateTime.Parse(startdate);
						DateTime newdt=dt.AddDays(1);
						startdate=newdt.ToString("yyyy-MM-dd");
					}
                    // Only direct ME children are read, then F under each ME and MB under each F,
                    // so the output nesting follows that element structure.
                    XmlNodeList meItem = day.SelectNodes("ME");
                    if (meItem != null)
                    {
                        string sre1 = "";
                        foreach (XmlNode menode in meItem)
                        {
                            meid = menode.Attributes["ID"].Value;
                            string sre2 = "";
                            XmlNodeList fooditem = menode.SelectNodes("F");
                            if (fooditem != null)
                            {
                                foreach (XmlNode foodnode in fooditem)
                                {
                                    fname = foodnode.Attributes["NA"].Value;
                                    fid = foodnode.Attributes["C"].Value;
                                    string sre3 = "";
                                    XmlNodeList mfooditem = foodnode.SelectNodes("MB");
                                    if (mfooditem != null)
                                    {
                                        foreach (XmlNode mfoodnode in mfooditem)
                                        {
                                            mfid = mfoodnode.Attributes["ID"].Value;
                                            mfname = mfoodnode.Attributes["NA"].Value;
                                            mfwe = mfoodnode.Attributes["WE"].Value;
                                            // Each MB ingredient becomes a three-item array of its
                                            // ID, name and WE weight. The trailing comma is
                                            // trimmed when the dish entry is closed.
                                            sre3 += "[\"" + mfid + "\",\"" + mfname + "\",\"" + mfwe + "\"],";
                                            // ulist is kept with a comma at both ends, for example
                                            // ",12,345,". Searching for ",id," then only matches
                                            // whole IDs, so ",34," is not found inside ",345,".
                                            // Each ingredient ID is listed once however often it
                                            // appears.
                                            if (ulist.IndexOf("," + mfid + ",") < 0)
                                            {
                                                ulist = ulist + mfid + ",";
                                            }
                                        }
                                        sre2 += "[\"" + fname + "\",\"" + fid + "\",[" + sre3.TrimEnd(',') + "]],";
                                    }
                                }
                                sre1 += "[\"" + meid + "\",[" + sre2.TrimEnd(',') + "]],";
                            }
                        }
                        // One entry per day is appended with a trailing comma. The final return
                        // trims the last comma and closes the outer bracket.
                        sreturn += "[\"" + startdate + "\",[" + sre1.TrimEnd(',') + "]],";
						i=i+1;
                    }
					

                }
                #endregion
                //查询数据库中的食物，对于没有的食物查找
				 DataBase.Sql="select foodnum from cg_foodview where foodnum in('"+string.Join("','",ulist.Trim(',').Split(','))+"')";
				// The IN list is built from every collected ingredient ID. When none were
				// collected, the list is the single value '' and matches nothing.
				IDataReader read=DataBase.ExecuteReader();
				if(read!=null){
					while(read.Read()){
                        string foodnum = read[0].ToString();
                        // Removes each ID the view already knows. For example, ",12,34," with 12
                        // found becomes ",34,". Whatever remains are foods absent from
                        // cg_foodview.
                        if (ulist.IndexOf("," + foodnum + ",") >= 0)
                        {
                            ulist = ulist.Replace("," + foodnum + ",", ",");
                        }
						
					}
					read.Close();
				}
				// Missing foods are copied into ek_usefood from zip1/shiwu.xml. getCglx runs first
				// because insertSysFood needs Hscglx filled. IDs not found in shiwu.xml return an
				// empty statement and are skipped.
				if(ulist.Trim(',')!=""){
					getCglx();
					foreach(string s in ulist.Trim(',').Split(',')){
						string s1=insertSysFood(s);
						if(s1!=""){
							lst.Add(s1);
						}
					}
				}
				// The inserts run in one RunSqlTransaction call after all statements are built. A
				// failure is only logged below and does not change the menu result.
				if(lst.Count>0){
                       DataBase.RunSqlTransaction(lst.ToArray(), null, null);
                       Ehailog.writeLog("系统食物", lst.ToString(), "sql");
				}
				if(DataBase.Error!=""){
					Ehailog.writeLog("IniteSp", DataBase.Error, "Exception");
				}
            }
            catch (Exception ex)
            {
                Ehailog.writeLog("IniteSp", ex.ToString(), "Exception");
                return "-1";
            }
            // Returns the collected URL-encoded error messages as an array instead of the menu
            // when any were recorded.
            if (error.Length > 0)
            {
                return "[" + error.ToString().TrimEnd(',') + "]";
            }
            // Removes the comma after the last day and closes the array. With no days, the result
            // is "[]".
            return sreturn.TrimEnd(',') + "]";
        }
        /// <summary>
        /// 根据时间段获取月菜谱
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string IniteMonthSp(string[] p)
        {
            string sreturn = "[";
            string datelist = p[6];
            // Each entry of p[6] is looked up on its own. Dates with no FO, no pantry ID or no
            // pantry XML are skipped with continue instead of ending the call, so the result holds
            // the days of every date that resolved.
            string[] dates = datelist.Split(',');
            StringBuilder error = new StringBuilder();
            //定义List存储查询语句集合
            List<string> lst = new List<string>();
            XmlDocument xml = null;
            AlritiaSQL DataBase1 = new AlritiaSQL("", "AccessData", "0", "");
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            List<string> list = new List<string>();
            string ulist = ",";
            try
            {	
   
                #region 获取菜谱
                xml = loadXml("Updefault", false);
				// All requested dates are processed before the single database pass below, so
				// ulist gathers ingredient IDs across every pantry first.
				foreach(string mm in dates){				
                XmlNode food = xml.SelectSingleNode("//FO[@SD='" + mm + "']");
                if (food == null)
                {
					continue;
                }
                string fo_isnum = food.Attributes["IS"].Value;
                string fo_sd = food.Attributes["SD"].Value;
                string fo_ed = food.Attributes["ED"].Value;
                string fo_id = food.Attributes["ID"].Value;
                string fo_cn = food.Attributes["CNO"].Value;
                string fo_start = fo_sd.Split('-')[0] + fo_sd.Split('-')[1];
                string fo_end = fo_ed.Split('-')[0] + fo_ed.Split('-')[1];
                if (fo_isnum == "0")
                {
                    XmlNode fo1 = xml.SelectSingleNode("//FO[@CNO='" + fo_cn + "' and @IS='1']");
                    if (fo1 == null)
                    {
						continue;
                    }
                    fo_id = fo1.Attributes["ID"].Value;
                }
                DataBase1.Sql = "select XML from Pantry where PANTRYID='" + fo_id + "';";
                Ehailog.writeLog("Pantry", DataBase1.Sql, "ExRule");
                object o_XML = DataBase1.ExecuteScalar();
                if (DataBase1.Error != "")
                {
                    // A pantry query error is recorded and that date is skipped. Any recorded
                    // error makes the method return the error array instead of the menu.
                    error.Append("\"" + HttpUtility.UrlEncode(DataBase1.Error) + "\",");
                    Ehailog.writeLog("Pantry", DataBase1.Error, "error");
					continue;
                }
                if (o_XML == null || o_XML.ToString() == "")
                {
					continue;
                }
                // In check-only mode, the first date whose pantry XML exists returns 1 at once,
                // and later dates are not examined.
                if (p[7] == "3")
                {
                    return "1";
                }
                // A separate document is used so that xml keeps holding Updefault.xml for the
                // lookups of the remaining dates.
                XmlDocument pantryXml = XmlHelper.LoadStringXml(o_XML.ToString());
                XmlNodeList daylists = pantryXml.SelectNodes("//DAY");
                
                #region 取天的菜谱
				// i restarts for each pantry. Here days are labelled from the FO's own SD
				// attribute rather than from the requested date, advancing by one day per later
				// DAY element.
				int i=1;
                foreach (XmlNode day in daylists)
                {
                    string meid = "", fid = "", fname = "", mfname = "", mfid = "", mfwe = "";
					if(i!=1){						
						DateTime dt=DateTime.Parse(fo_sd);
						DateTime newdt=dt.AddDays(1);
						fo_sd=newdt.ToString("yyyy-MM-dd");
					}
                    XmlNodeList meItem = day.SelectNodes("ME");
                    if (meItem != null)
                    {
                        string sre1 = "";
                        foreach (XmlNode menode in meItem)
                        {
                            meid = menode.Attributes["ID"].Value;
                            string sre2 = "";
                            XmlNodeList fooditem = menode.SelectNodes("F");
                            if (fooditem != null)
                            {
                                foreach (XmlNode foodnode in fooditem)
                                {
                                    fname = foodnode.Attributes["NA"].Value;
                                    fid = foodnode.Attributes["C"].Value;
                                    string sre3 = "";
                                    XmlNodeList mfooditem = foodnode.SelectNodes("MB");
                                    if (mfooditem != null)
                                    {
                                        foreach (XmlNode mfoodnode in mfooditem)
                                        {
                                            mfid = mfoodnode.Attributes["ID"].Value;
                                            mfname = mfoodnode.Attributes["NA"].Value;
                                            mfwe = mfoodnode.Attributes["WE"].Value;
                                            sre3 += "[\"" + mfid + "\",\"" + mfname + "\",\"" + mfwe + "\"],";
                                            if (ulist.IndexOf("," + mfid + ",") < 0)
                                            {
                                                ulist = ulist + mfid + ",";
                                            }
                                        }
                                        sre2 += "[\"" + fname + "\",\"" + fid + "\",[" + sre3.TrimEnd(',') + "]],";
                                    }
                                }
                                sre1 += "[\"" + meid + "\",[" + sre2.TrimEnd(',') + "]],";
                            }
                        }
                        sreturn += "[\"" + fo_sd + "\",[" + sre1.TrimEnd(',') + "]],";
						i=i+1;
                    }
					

                }
                #endregion
            }
			#endregion
                //查询数据库中的食物，对于没有的食物查找
				DataBase.Sql="select foodnum from cg_foodview where foodnum in('"+string.Join("','",ulist.Trim(',').Split(','))+"')";
				// Runs once after every date has been read. The filtering and the ek_usefood
				// inserts below follow the same steps as in IniteSp.
				IDataReader read=DataBase.ExecuteReader();
				if(read!=null){
					while(read.Read()){
                        string foodnum = read[0].ToString();
                        if (ulist.IndexOf("," + foodnum + ",") >= 0)
                        {
                            ulist = ulist.Replace("," + foodnum + ",", ",");
                        }						
					}
					read.Close();
				}
				if(ulist.Trim(',')!=""){
					getCglx();
					foreach(string s in ulist.Trim(',').Split(',')){
						string s1=insertSysFood(s);
						if(s1!=""){
							lst.Add(s1);
						}
					}
				}
				if(lst.Count>0){
					DataBase.RunSqlTransaction(lst.ToArray(), null, null);
                       Ehailog.writeLog("系统食物", lst.ToString(), "sql");
				}
				if(DataBase.Error!=""){
					Ehailog.writeLog("IniteMonthSp", DataBase.Error, "Exception");
				}

            }
            catch (Exception ex)
            {
                Ehailog.writeLog("IniteMonthSp", ex.ToString(), "Exception");
                return "-1";
            }
            if (error.Length > 0)
            {
                return "[" + error.ToString().TrimEnd(',') + "]";
            }
            return sreturn.TrimEnd(',') + "]";
        }
        /// <summary>
        /// 根据日期范围获取菜谱
        /// </summary>
        /// <param name="connkey">连接池</param>
        /// <param name="datatype">类型</param>
        /// <param name="spath">错误</param>
        /// <param name="strmonday">选择的周次菜谱</param>
        /// <param name="startdate">周一日期</param>
        /// <param name="enddate">周日日期</param>
        /// <param name="type">操作类型</param>
        /// <returns></returns>
        public static string IniteSpbydatetodate(string connkey, string datatype, string spath,string strmonday,string startdate,string enddate,string type)
        {
            // strmonday holds one or more start dates separated by '|'. Days from each pantry are
            // kept only if their label falls between startdate and enddate inclusive. The connkey,
            // datatype, spath and type arguments are not read by this method.
            string sreturn = "[";
            string[] dates = strmonday.Split('|');
            StringBuilder error = new StringBuilder();
            List<string> lst = new List<string>();
            XmlDocument xml = null;
            AlritiaSQL DataBase1 = new AlritiaSQL("", "AccessData", "0", "");
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            List<string> list = new List<string>();
            string ulist = ",";
            try
            {
                // Unlike IniteMonthSp, any date that cannot be resolved ends the whole call. A
                // missing FO returns "\"0\"", while a missing IS "1" partner returns the unquoted
                // 0.
                xml = loadXml("Updefault", false);
                for (int l = 0; l < dates.Length; l++)
                {
                XmlNode food = xml.SelectSingleNode("//FO[@SD='" + dates[l] + "']");
                if (food == null)
                {
                    return "\"0\"";
                }
                string fo_isnum = food.Attributes["IS"].Value;
                string fo_sd = food.Attributes["SD"].Value;
                string fo_ed = food.Attributes["ED"].Value;
                string fo_id = food.Attributes["ID"].Value;
                string fo_cn = food.Attributes["CNO"].Value;
                string fo_start = fo_sd.Split('-')[0] + fo_sd.Split('-')[1];
                string fo_end = fo_ed.Split('-')[0] + fo_ed.Split('-')[1];
                if (fo_isnum == "0")
                {
                    XmlNode fo1 = xml.SelectSingleNode("//FO[@CNO='" + fo_cn + "' and @IS='1']");
                    if (fo1 == null)
                    {
                        return "0";
                    }
                    fo_id = fo1.Attributes["ID"].Value;
                }
                DataBase1.Sql = "select XML from Pantry where PANTRYID='" + fo_id + "';";
                Ehailog.writeLog("Pantry", DataBase1.Sql, "ExRule");
                object o_XML = DataBase1.ExecuteScalar();
                if (DataBase1.Error != "")
                {
                    error.Append("\"" + HttpUtility.UrlEncode(DataBase1.Error) + "\",");
                    Ehailog.writeLog("Pantry", DataBase1.Error, "error");
                    // The pantry error is recorded in error, but the method returns "\"0\"" here,
                    // so that text is not part of the result.
                    return "\"0\"";
                }
                if (o_XML == null || o_XML.ToString() == "")
                {
                    return "\"0\"";
                }
                XmlDocument pantryXml = XmlHelper.LoadStringXml(o_XML.ToString());
                XmlNodeList daylists = pantryXml.SelectNodes("//DAY");                
                #region 取天的菜谱
                int i = 1;
                foreach (XmlNode day in daylists)
                {
                    string meid = "", fid = "", fname = "", mfname = "", mfid = "", mfwe = "";
                    if (i != 1)
                    {
                        DateTime dt = DateTime.Parse(fo_sd);
                        DateTime newdt = dt.AddDays(1);
                        fo_sd = newdt.ToString("yyyy-MM-dd");
                    }
                    // i is raised before the range test, so days outside the range still advance
                    // the label. The fourth DAY is labelled with SD plus three days whether or not
                    // earlier days were kept.
                    i = i + 1;
                    // Labels and bounds are yyyy-MM-dd text of the same length, so text order
                    // matches date order. A day after enddate or before startdate is dropped. Both
                    // bounds must use that same format.
                    if (string.Compare(fo_sd, enddate) > 0 || string.Compare(fo_sd, startdate) < 0)
                    { 
                        continue; 
                    }
                    XmlNodeList meItem = day.SelectNodes("ME");
                    if (meItem != null)
                    {
                        string sre1 = "";
                        foreach (XmlNode menode in meItem)
                        {
                            meid = menode.Attributes["ID"].Value;
                            string sre2 = "";
                            XmlNodeList fooditem = menode.SelectNodes("F");
                            if (fooditem != null)
                            {
                                foreach (XmlNode foodnode in fooditem)
                                {
                                    fname = foodnode.Attributes["NA"].Value;
                                    fid = foodnode.Attributes["C"].Value;
                                    string sre3 = "";
                                    XmlNodeList mfooditem = foodnode.SelectNodes("MB");
                                    if (mfooditem != null)
                                    {
                                        foreach (XmlNode mfoodnode in mfooditem)
                                        {
                                            mfid = mfoodnode.Attributes["ID"].Value;
                                            mfname = mfoodnode.Attributes["NA"].Value;
                                            mfwe = mfoodnode.Attributes["WE"].Value;
                                            sre3 += "[\"" + mfid + "\",\"" + mfname + "\",\"" + mfwe + "\"],";
                                            if (ulist.IndexOf("," + mfid + ",") < 0)
                                            {
                                                ulist = ulist + mfid + ",";
                                            }
                                        }
                                        sre2 += "[\"" + fname + "\",\"" + fid + "\",[" + sre3.TrimEnd(',') + "]],";
                                    }
                                }
                                sre1 += "[\"" + meid + "\",[" + sre2.TrimEnd(',') + "]],";
                            }
                        }
                        sreturn += "[\"" + fo_sd + "\",[" + sre1.TrimEnd(',') + "]],";
                    }


                }
                #endregion
                //查询数据库中的食物，对于没有的食物查找
                DataBase.Sql = "select foodnum from cg_foodview where foodnum in('" + string.Join("','", ulist.Trim(',').Split(',')) + "')";
                // The lookup and inserts run once per start date inside the loop, and ulist
                // carries over between dates. IDs inserted for an earlier date are found again on
                // the next pass and removed if the view lists them.
                IDataReader read = DataBase.ExecuteReader();
                if (read != null)
                {
                    while (read.Read())
                    {
                        string foodnum = read[0].ToString();
                        if (ulist.IndexOf("," + foodnum + ",") >= 0)
                        {
                            ulist = ulist.Replace("," + foodnum + ",", ",");
                        }

                    }
                    read.Close();
                }
                if (ulist.Trim(',') != "")
                {
                    getCglx();
                    foreach (string s in ulist.Trim(',').Split(','))
                    {
                        string s1 = insertSysFood(s);
                        if (s1 != "")
                        {
                            lst.Add(s1);
                        }
                    }
                }
                if (lst.Count > 0)
                {
					DataBase.RunSqlTransaction(lst.ToArray(), null, null);
                       Ehailog.writeLog("系统食物", lst.ToString(), "sql");
                }
                if (DataBase.Error != "")
                {
                    Ehailog.writeLog("IniteSp", DataBase.Error, "Exception");
                }
                }

            }
            catch (Exception ex)
            {
                Ehailog.writeLog("IniteSp", ex.ToString(), "Exception");
                return "-1";
            }
            if (error.Length > 0)
            {
                return "[" + error.ToString().TrimEnd(',') + "]";
            }
            return sreturn.TrimEnd(',') + "]";
        }
        /// <summary>
        /// 插入系统食物
        /// </summary>
        /// <param name="foodnum"></param>
        /// <returns></returns>
        public static string insertSysFood(string foodnum)
        {
            // Returns one complete insert statement for ek_usefood, ending with a semicolon, or an
            // empty string when foodnum is not in zip1/shiwu.xml. Callers collect these strings
            // and run them together.
            string sreturn = "";
            AlritiaSQL DataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            // The XML file is reloaded for every food number. A missing file makes loadXml return
            // null, and the next line then throws.
            XmlDocument xml = loadXml("shiwu", true);
            XmlNode fo = xml.SelectSingleNode("//FO[@ID='"+foodnum+"']");
            if (fo != null)
            {
                foodnum = fo.Attributes["ID"].Value;
                string foodname = fo.Attributes["NA"].Value;
                // Removes the literal text "(均值)" wherever it appears in the name before storing
                // it.
                foodname = foodname.Replace("(均值)", "");
                string truename = fo.Attributes["RN"].Value;
                string usage1 = EncodeSP(fo.Attributes["AV"].Value.Trim());
                // The handling of attributes follows getFoodSql: empty PR, EP and WA become SQL
                // null, INWE defaults to 5, and EP goes into the foodpart column.
                string price = !string.IsNullOrEmpty(fo.Attributes["PR"].Value) ? fo.Attributes["PR"].Value : "null";
                string eprice = !string.IsNullOrEmpty(fo.Attributes["EP"].Value) ? fo.Attributes["EP"].Value : "null";
                string kindname = fo.Attributes["CY"].Value;
                string picture = fo.Attributes["IMG"].Value;
                string weigth = "5";
                if (fo.Attributes["INWE"] != null)
                {
                    weigth = !string.IsNullOrEmpty(fo.Attributes["INWE"].Value) ? fo.Attributes["INWE"].Value : "5";
                }
                string water = !string.IsNullOrEmpty(fo.Attributes["WA"].Value) ? fo.Attributes["WA"].Value : "null";
                // Requires Hscglx to contain the food's CY kind. A kind that is not cached makes
                // ToString throw a NullReferenceException, which is why callers run getCglx first.
                string cglx = Hscglx[kindname].ToString();                
                // The column list and value order match getFoodSql's ek_usefood insert, including
                // the 24 nutrient values from GetNutrivalue.
                sreturn = "insert into ek_usefood(foodnum,foodname,truename,usage,price,foodpart,kindname,picture,weigth,water,cglx,cal,pro,fat,ch,df,va,va2,vb1,vb2,vb3,vc,ve,caro,ca,p,k,na2,mg,fe,zn,se,cu,mn,i)" +
                        " values('" + foodnum + "','" + foodname + "','" + truename + "','" + usage1 + "'," + price + "," + eprice + ",'" + kindname + "','" + picture + "'," + weigth + "," + water + "," + cglx + GetNutrivalue(fo) + ");";
            }
            return sreturn;
        }
        /// <summary>
        /// 验收入库
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string YsRk(string[] p)
        {
            IDataReader reader = null;
            StringBuilder strerr = new StringBuilder();
            AlritiaSQL DataBase = new AlritiaSQL();
            //创建数组列表
            ArrayList data = new ArrayList();
            //定义总金额
            float hjje = 0;
            //定义货物代码，默认是0
            string guid;
            //定义List存储查询语句集合
            List<string> list = new List<string>();
            // flag becomes true when at least one row has iscknow "1". Only then is a cg_lydzb
            // header created to hold the direct-use detail rows.
            bool flag = false;
            try
            {
                //1.查询货物代码
                if (p[8] != null && p[8].ToString() != "")
                {
                    // p[8] is the id of the cg_rkdzb row. An empty value gives 0, which becomes
                    // the rkdzid and rkdzbid written to every row below. SqlInt makes non-integer
                    // ids throw, and the catch turns that into an error result.
                    guid = SqlInt(p[8]);
                }
                else
                {
                    guid = "0";
                }
                // The remaining arguments are p[6] ysdzbid, p[15] cgjhzbid and p[16] peopletype,
                // checked as integers. p[7] and p[9] through p[14] are text and ids written into
                // the headers and detail rows.
                string ysdzbid = SqlInt(p[6]);
                string cgjhzbid = SqlInt(p[15]);
                string peopletype = SqlInt(p[16]);
                // The column order of this select defines the indexes used on arr below: 0 id, 1
                // foodnum, 2 foodname, 3 splbid, 4 cgdj, 5 shsl, 6 gysid, 7 gysmc, 8 yfkje, 9
                // lxfs, 10 scrq, 11 scph, 12 bzqx, 13 bctj, 14 unit, 15 conversion, 16 yscount, 17
                // cgdid, 18 iscknow, 19 stucount, 20 teaccount, 21 zdylbmc.
                DataBase.Sql = "select id,foodnum,foodname,splbid,cgdj,shsl,gysid,gysmc,yfkje,lxfs,strftime('%Y-%m-%d',scrq) as scrq,scph,strftime('%Y-%m-%d',bzqx) as bzqx,bctj,unit,conversion,yscount,cgdid,iscknow,stucount,teaccount,zdylbmc from cg_ysinfo where ysdzbid=" + ysdzbid;
                Ehailog.writeLog("YsRk",DataBase.Sql , "ExRule");
                reader = DataBase.ExecuteReader();
                if (DataBase.Error != "")
                {
                    Ehailog.writeLog("YsRk", DataBase.Error, "error");
                    #region 输出错误信息
                    strerr.Append("\"" + HttpUtility.UrlEncode(DataBase.Error) + "\",");
                    #endregion
                }
                //2.根据数据查询的验收单中的食物
                //定义数据取出的条数
                int k = 0;
                // k counts rows with iscknow "1" and l counts all rows. When they are equal, zt
                // becomes 1, which includes the case of no rows at all, since 0 equals 0.
                int l = 0;
                if (reader != null)
                {
                    while (reader.Read())
                    { 
                        if (reader["iscknow"].ToString() == "1")
                        {
                            //累计本次验收单的总金额（验收的是需要记入库存的食物金额，不需要记入库存的食物不需要记入总金额）
                            float yfkje = float.Parse(reader["yfkje"].ToString());
                            // In this first pass, hjje totals yfkje only for iscknow rows, and
                            // that total is stored as the cg_lydzb amount.
                            hjje += yfkje;
                            flag = true;
                            k++;
                        }
                        l++;
                        ArrayList clist = new ArrayList();
                        // Every column is copied as text, so null database values become empty
                        // strings, which the later checks test for.
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            clist.Add(reader[j].ToString());
                        }
                        data.Add(clist);
                    }
                    reader.Close();
                }
                int zt = 0;
                //判断是否已经全部拒收
                if (k == l)
                {
                    zt = 1;
                }
                //获取分餐入库次数
                DataBase.Sql = "select cgswzl,ysswzl from cg_cgjhzb where id=" + cgjhzbid;
                // cgswzl and ysswzl are read from cg_cgjhzb. If several rows came back, the last
                // row's values would be kept.
                reader = DataBase.ExecuteReader();
                int cgswzl = 0;
                int ysswzl = 0;
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        cgswzl = int.Parse(reader["cgswzl"].ToString());
                        ysswzl = int.Parse(reader["ysswzl"].ToString());
                    }
                    reader.Close();
                }
                string lydid = "";
                string reason = "";
                #region 先保存领用单
                // The header insert runs at once, outside the final batch, because its new id,
                // lydid, is needed in the cg_lydmxb statements built in the loop.
                if (flag)
                {
                    string shrid = SqlInt(p[12]);
                    string keeperid = SqlInt(p[14]);
                    DataBase.Sql = "insert into cg_lydzb(ckid,ckdate,cklx,hjje,shr,shrid,keeper,keeperid,recipient,recipientid,peopletype) values('" + SqlText(p[9]) + "','" + SqlText(p[10]) + "',4,"
                            + hjje + ",'" + SqlText(p[11]) + "'," + shrid + ",'" + SqlText(p[13]) + "'," + keeperid + ",'" + SqlText(p[13]) + "'," + keeperid + "," + peopletype + ")";                    
                    // SqlText escapes only the free-text arguments. The id arguments were already
                    // checked by SqlInt.
                    int idx = DataBase.ExecuteInsertScalar("cg_lydzb");
                    lydid = idx.ToString();
                }
                #endregion

                // hjje is reused for the second pass. There it totals yfkje over every row and
                // ends up as the cg_rkdzb amount.
                hjje = 0;
                #region 保存入库，库存，领用明细
                for (int i = 0; i < data.Count; i++)
                {
                    ysswzl = ysswzl + 1;
                    ArrayList arr = (ArrayList)data[i];
                    //1.1 定义入库，库存等需要的参数
                    //1.1.1 当前验收食物的总金额
                    float je = float.Parse(arr[8].ToString());
                    //2.2 累积当前入库单的总金额
                    hjje = hjje + je;
                    //1.1.2 禁止有生产日期的时候，食物的保质期不能为null
                    string productdate = arr[10].ToString() != string.Empty ? "'" + arr[10].ToString() + "'" : "Null";
                    // Empty dates and category names become the bare word Null, and empty
                    // conversion, count and iscknow become 0. Non-empty text values are quoted
                    // here so that the statements below can insert them unquoted.
                    string bzqx = arr[12].ToString() != string.Empty ? "'" + arr[12].ToString() + "'" : "Null";
                    string conversion = arr[15].ToString() != string.Empty ? arr[15].ToString() : "0";
                    string count = arr[16].ToString() != string.Empty ? arr[16].ToString() : "0";
                    string iscknow = arr[18].ToString() != string.Empty ? arr[18].ToString() : "0";
                    string rest = arr[5].ToString();
                    string zdylbmc = arr[21].ToString() != string.Empty ? "'" + arr[21].ToString() + "'" : "Null";
                    //1.2 执行入库、库存信息语句
                    DataBase.Sql = "select id from cg_rkdmx where ysdmcid=" + arr[0].ToString()+";";
                    Ehailog.writeLog("YsRk",DataBase.Sql , "ExRule");
                    // A cg_rkdmx row already linked to this cg_ysinfo id through ysdmcid is
                    // updated instead of duplicated, so running this again for the same receipt
                    // rewrites the existing detail rows.
                    object rkid = DataBase.ExecuteScalar();
                    if (DataBase.Error != "")
                    {
                        Ehailog.writeLog("YsRk", DataBase.Error, "error");
                        strerr.Append(DataBase.Error + ",");
                    }
                    if (rkid != null && rkid.ToString() != "")
                    {//相同食物同一次验收单保存
                        list.Add("update cg_rkdmx set price="+arr[4].ToString()+",rksl="+arr[5].ToString()+",zje="+je+",productdate="+productdate+",scph='"+arr[11]+"',bzqx="+bzqx+",bctj='"+arr[13]+"',unit='"+arr[14]+"',conversion="+conversion+",rkcount="+count+",iscknow="+iscknow+",stucount="+arr[19]+",teaccount="+arr[20]+",zdylbmc="+zdylbmc+" where id="+rkid+";");
                    }
                    else
                    {//不同食物入库或相同食物不同验收单保存
                        list.Add("insert into cg_rkdmx (ysdmcid,rkdzid,foodnum,foodname,splbid,price,rksl,zje,gysid,gysmc,lxfs,productdate,scph,bzqx,bctj,unit,conversion,rkcount,iscknow,stucount,teaccount,zdylbmc) values(" + arr[0].ToString() + "," + guid + ",'" + arr[1].ToString() + "','" + arr[2].ToString() + "'," +
                        arr[3].ToString() + "," + arr[4].ToString() + "," + arr[5].ToString() + "," + je + "," + arr[6].ToString() + ",'" + arr[7].ToString() + "','" + arr[9].ToString() + "'," +
                        productdate + ",'" + arr[11].ToString() + "'," + bzqx + ",'" + arr[13].ToString() + "','" + arr[14].ToString() + "'," + conversion + "," + count + "," + iscknow + ","+arr[19].ToString()+","+arr[20].ToString()+","+zdylbmc+");");
                    }

                    // Items marked iscknow go straight to use. They get a cg_lydmxb row, and their
                    // rest, count and amount are zeroed so that the stock statements below record
                    // them without adding quantity or value.
                    if (iscknow == "1")
                    {
                        //保存领用弹出记录中的食物信息
                        reason = "[[" + guid + "," + arr[4].ToString() + "," + arr[5].ToString() + ",\"" + arr[10].ToString() + "\",\"" + arr[11].ToString() + "\",0";
                        reason += "," + conversion + ",\"" + arr[14].ToString() + "\"," + arr[5].ToString() + ",\"" + p[7] + "\"";
                        reason += "]]";
                        // xslysl is shsl minus teaccount, lslysl is teaccount, and lysl is shsl.
                        // For example, shsl 10 and teaccount 4 give 6, 4 and 10.
                        list.Add("insert into cg_lydmxb(foodnum,foodname,splbid,ckdid,unit,xslysl,lslysl,lysl,total,scph,zdylbmc) values('" + arr[1].ToString() + "','" + arr[2].ToString() + "'," +
                            arr[3].ToString() + "," + lydid + ",'" + arr[14].ToString() + "'," + (float.Parse(arr[5].ToString()) - float.Parse(arr[20].ToString())) + "," + arr[20].ToString() + "," + arr[5].ToString() + "," + je + ",'" + SqlText(reason) + "'," + zdylbmc + ");");
                        //直接领用的食物不累计库存数量和金额
                        rest = count = "0";
                        je = 0;
                    }

                    #region 先保存库存表
                    // Stock rows in cg_kcb are keyed by foodnum together with peopletype, so the
                    // same food under another peopletype gets its own stock row.
                    DataBase.Sql = "select id from cg_kcb where foodnum='" + arr[1].ToString() + "'  and peopletype=" + peopletype + ";";
                    Ehailog.writeLog("YsRk", DataBase.Sql, "ExRule");
                    object kcbid = DataBase.ExecuteScalar();
                    if (DataBase.Error != "")
                    {
                        Ehailog.writeLog("YsRk", DataBase.Error, "error");
                        strerr.Append(DataBase.Error + ",");
                    }
                    // For an existing stock row, the detail row for this receipt (kcid plus
                    // rkdzbid) is updated or inserted. The stock quantity and amount are then
                    // raised by this item's rest and je.
                    if (kcbid != null && kcbid.ToString() != "")
                    {
                        DataBase.Sql = "select id from cg_kcmx where kcid=" + kcbid + " and rkdzbid=" + guid;
                        Ehailog.writeLog("YsRk",DataBase.Sql , "ExRule");                            
                        object kcmx = DataBase.ExecuteScalar();
                        if (DataBase.Error != "")
                        {
                            Ehailog.writeLog("YsRk", DataBase.Error, "error");
                            strerr.Append(DataBase.Error + ",");
                        }
                        if (kcmx != null && kcmx.ToString() != "")
                        {
                            // delflag is reset to 0, so a detail row previously flagged by YsCh
                            // becomes active again when the receipt is processed once more. isysch
                            // takes the row's iscknow value.
                            list.Add("update cg_kcmx set delflag=0,price=" + arr[4].ToString() + ",kcje=" + je + ",productdate=" + productdate + ",scph='" + arr[11].ToString() + "',bctj='" + arr[13].ToString() +
                               "',bzqx=" + bzqx + ",rest=" + rest + ",unit='" + arr[14].ToString() + "',conversion=" + conversion + ",count=" + count + ",isysch="+arr[18].ToString()+" where id=" + kcmx + ";");
                        }
                        else
                        {
                            list.Add("insert into cg_kcmx(rkdzbid,rkdbh,kcid,price,kcje,productdate,scph,bctj,bzqx,rest,unit,conversion,count,ysdmxid,peopletype,isysch) values(" + guid + ",'" + SqlText(p[7]) + "'," + kcbid + "," + arr[4].ToString() + "," + je + "," + productdate + ",'" + arr[11].ToString() + "','" + arr[13].ToString() + "'," + bzqx + "," + rest + ",'" + arr[14].ToString() + "',"
                                + conversion + "," + count + "," + arr[0].ToString() + "," + peopletype + "," + arr[18].ToString()+");");
                        }

                        // quantity and kczje are increased rather than replaced. Processing the
                        // same receipt twice therefore adds its amounts twice.
                        list.Add("update cg_kcb set quantity=quantity+" + rest + ", kczje=kczje+" + je + ",zdylbmc="+zdylbmc+" where id=" + kcbid + " and peopletype=" + peopletype + ";");
                    }
                    else
                    {
                        // A new cg_kcb row is inserted immediately with zero quantity and amount,
                        // because its id is needed in the detail insert and the increment that
                        // follow in the batch.
                        DataBase.Sql = "insert into cg_kcb (foodnum,foodname,splbid,quantity,kczje,peopletype,zdylbmc) values('" + arr[1].ToString() + "','" + arr[2].ToString() + "'," + arr[3].ToString() + ",0,0," + peopletype + "," + zdylbmc + "); ";
                        int kcbidx = DataBase.ExecuteInsertScalar("cg_kcb");
                        if (DataBase.Error != "")
                        {
                            Ehailog.writeLog("YsRk", DataBase.Error, "error");
                            strerr.Append(DataBase.Error + ",");
                        }
                        list.Add("insert into cg_kcmx (rkdzbid,rkdbh,kcid,price,kcje,productdate,scph,bctj,bzqx,rest,unit,conversion,count,ysdmxid,isysch) values(" + guid + ",'" + SqlText(p[7]) + "'," + kcbidx + "," + arr[4].ToString() + "," + je + "," + productdate + ",'" + arr[11].ToString() + "','" + arr[13].ToString() + "'," + bzqx + "," + rest + ",'" + arr[14].ToString() + "',"
                            + conversion + "," + count + "," + arr[0].ToString() + ","+arr[18].ToString()+");");
                        // Starting from zero, this increment leaves the new stock row holding
                        // exactly this item's rest and je.
                        list.Add("update cg_kcb set quantity=quantity+" + rest + ",kczje=kczje+" + je + " where id=" + kcbidx + " and peopletype=" + peopletype + ";");
                    }
                    #endregion
                }
                #endregion
                #region 保存入库单的状态，和食物验收状态
                // The receipt and its lines are marked complete and the cg_rkdzb total and state
                // are set. These updates run in the same batch as the detail statements.
                list.Add("update cg_ysinfo set isyswc=1 where ysdzbid=" + ysdzbid + ";");
                list.Add("update cg_ysdzinfo set isyswc=1 where id=" + ysdzbid + ";");
                list.Add("update cg_rkdzb set hjje=" + hjje + ",isch=0,ckstate="+zt+" where id=" + guid + ";");
                #endregion
                // Everything except the cg_lydzb and cg_kcb inserts made earlier goes in this one
                // RunSqlTransaction call.
                DataBase.RunSqlTransaction(list.ToArray(), null, null);
                if (DataBase.Error != "")
                {
                    Ehailog.writeLog("YsRk", DataBase.Error, "error");
                    #region 输出错误信息
                    strerr.Append("\"" + HttpUtility.UrlEncode(DataBase.Error) + "\",");
                    #endregion
                }
                // Each statement in the batch is logged one by one after execution, whatever the
                // outcome.
                for (int m = 0; m < list.Count; m++)
                {
                    Ehailog.writeLog("YsRk", list[m].ToString(), "ExRule");
                }
                // Errors from any step come back together as {"error":"..."} with URL-encoded
                // text. "1" is returned only when no step recorded an error.
                if (strerr.Length > 0)
                {
                    Ehailog.writeLog("YsRk", strerr.ToString().Trim(','), "error");
                    return "{\"error\":\"" + HttpUtility.UrlEncode(strerr.ToString().Trim(',')) + "\"}";
                }
                return "1";
            }
            catch (Exception e)
            {
                Ehailog.writeLog("YsRk", e.ToString(), "Exception");
                return "{\"error\":\"" + HttpUtility.UrlEncode(e.ToString().Trim(',')) + "\"}";
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// 验收红冲
        /// 1.将自动关闭所有相关的数据表
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string YsCh(string[] p)
        {
            IDataReader reader = null;
            StringBuilder strerr = new StringBuilder();
            // Unlike YsRk, the connection arguments come from the call: p[4] provider, p[5] type
            // and p[3] path. p[6] is the ysdzbid being reversed.
            AlritiaSQL dataBase = new AlritiaSQL("", p[4], p[5], p[3]);
            try
            {
                #region 先检查下验收冲红的食物是否已经正在盘点
                string ysdzbid = SqlInt(p[6]);
                // Refuses the reversal if any stock row for a food on this receipt has a state
                // other than 1. The message is returned URL-encoded in an error object.
                dataBase.Sql = "select count(1) from cg_kcb as k left join cg_ysinfo as y on y.foodnum = k.foodnum  where y.ysdzbid = " + ysdzbid + " and k.state <>1 ";
                Ehailog.writeLog("YsCh",dataBase.Sql , "ExRule");
                object goodscount = dataBase.ExecuteScalar();
                if (dataBase.Error != "")
                {
                    Ehailog.writeLog("YsCh", dataBase.Error, "error");
                    strerr.Append(dataBase.Error + ",");
                }
                if (goodscount != null && goodscount.ToString() != "")
                {
                    int count = Convert.ToInt32(goodscount);
                    if (count > 0)
                    {
                        return "{\"error\":\"" + HttpUtility.UrlEncode("该单中部分食物正在盘点，不能冲红！") + "\"}";
                    }
                }
                #endregion
                List<string> list = new List<string>();
                // Only a live cg_rkdzb row (delflag 0) linked to this receipt can be reversed.
                // When none exists, "-2" is returned.
                dataBase.Sql = "select id from cg_rkdzb where delflag=0 and ysdid=" + ysdzbid;
                Ehailog.writeLog("YsCh",dataBase.Sql , "ExRule");                
                object idx = dataBase.ExecuteScalar();
                if (dataBase.Error != "")
                {
                    Ehailog.writeLog("YsCh", dataBase.Error, "error");
                    strerr.Append(dataBase.Error + ",");
                }
                if (idx != null && idx.ToString() != "")
                {
                    #region 按照数量来判断，如果不等就不处理
                    // Compares the number of live cg_rkdmx lines with the number of live cg_kcmx
                    // rows that have isysch 0. YsRk sets isysch from each line's iscknow, so the
                    // counts match only when every line has such a stock row.
                    dataBase.Sql = "select count(id) from cg_rkdmx where delflag=0 and rkdzid=" + idx;
                    Ehailog.writeLog("YsCh",dataBase.Sql , "ExRule");                    
                    object rkcount = dataBase.ExecuteScalar();
                    if (dataBase.Error != "")
                    {
                        Ehailog.writeLog("YsCh", dataBase.Error, "error");
                        strerr.Append(dataBase.Error + ",");
                    }
                    dataBase.Sql = "select count(id) from cg_kcmx where delflag=0 and isysch=0 and rkdzbid=" + idx;
                    Ehailog.writeLog("YsCh",dataBase.Sql , "ExRule");                    
                    object kccount = dataBase.ExecuteScalar();
                    if (dataBase.Error != "")
                    {
                        Ehailog.writeLog("YsCh", dataBase.Error, "error");
                        strerr.Append(dataBase.Error + ",");
                    }
                    // The scalars are compared as boxed objects, so both must come back as the
                    // same type and value. Counts 3 and 3 continue, while 3 and 2 return "-1".
                    if (kccount.Equals(rkcount))
                    {
                        // Sums rest and kcje per stock row so that each cg_kcb row gets one
                        // subtraction. Direct-use items were stored with rest and kcje of 0, so
                        // they subtract nothing.
                        dataBase.Sql = "select kcid,sum(rest) as rest,sum(kcje) as kcje from cg_kcmx where delflag=0 and isysch=0 and rkdzbid=" + idx + " group by kcid ";
                        Ehailog.writeLog("YsCh",dataBase.Sql , "ExRule");                        
                        reader = dataBase.ExecuteReader();
                        if (dataBase.Error != "")
                        {
                            Ehailog.writeLog("YsCh", dataBase.Error, "error");
                            strerr.Append(dataBase.Error + ",");
                        }
                        int m = 0;
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                m++;
                                list.Add("update cg_kcb set quantity=(quantity-" + reader["rest"].ToString() + "),kczje=(kczje-" + reader["kcje"].ToString() + ") where id=" + reader["kcid"].ToString() + ";");
                            }
                            reader.Close();
                        }
                        //执行红冲动作，将入库单，入库单明细，还有关联的库存，库存明细关闭
                        list.Add("update cg_kcmx set delflag=1 where rkdzbid=" + idx + ";");
                        // Together with the detail updates, this flags the receipt header, its
                        // lines and its stock details as reversed and reopens the receipt for
                        // another run of YsRk.
                        list.Add("update cg_rkdzb set isch=1 where id=" + idx + ";");
                        list.Add("update cg_rkdmx set delflag=1 where rkdzid=" + idx + ";");
                        list.Add("update cg_ysdzinfo set isyswc=0,isch=1 where id=" + ysdzbid + ";");
                        list.Add("update cg_ysinfo set isyswc=0 where ysdzbid=" + ysdzbid + ";");
                    }
                    else { 
                        return "-1"; 
                    }
                    #endregion                    
                }
                else { 
                    return "-2"; 
                }
                // Every path that reaches this point assigned reader in the equal-count branch.
                // The other branches have already returned.
                reader.Close();
                // The stock subtractions and status flags run together in one call. A failure here
                // is logged and returned as an error object.
                dataBase.RunSqlTransaction(list.ToArray(), null, null);
                if (dataBase.Error != "")
                {
                    Ehailog.writeLog("YsCh", dataBase.Error, "error");
                    strerr.Append("\"" + HttpUtility.UrlEncode(dataBase.Error) + "\",");
                }
                for (int j = 0; j < list.Count; j++)
                {
                    Ehailog.writeLog("YsCh",list[j].ToString() , "ExRule");                    
                }
                if (strerr.Length > 0)
                {
                    return "{\"error\":\"" + HttpUtility.UrlEncode(strerr.ToString().Trim(',')) + "\"}";
                }
                return "1";
            }
            catch (Exception e)
            {
                Ehailog.writeLog("YsCh", e.ToString(), "Exception");
                return "{\"error\":\"" + HttpUtility.UrlEncode(e.ToString().Trim(',')) + "\"}";
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
            }
        }
        #region 关于升级数据库
        /// <summary>
        /// 升级数据库
        /// </summary>
        public static void updateDatabase()
        {
            // Applies schema changes in two stages: a one-off rebuild detected by probing for a
            // column, then numbered steps recorded in ehaipf_updatedatabaselog so each step runs
            // at most once. Any exception is only logged.
            AlritiaSQL dataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            List<string> list = new List<string>();
            IDataReader reader = null;
            Hashtable hstable = new Hashtable();
            try
            {
                //1.判断有没有keeperusr字段，如果有就删除掉这个字段。原因是这个字段在当前版本中不再使用，只用到了keeperid
                dataBase.Sql = "select keeperusr from cg_kcpdhz;";
                // The probe succeeds only while the cg_kcpdhz table still has the keeperusr
                // column. Error stays empty in that case, and the rebuild below runs.
                dataBase.ExecuteScalar();
                if (dataBase.Error == "")
                {
                    // SQLite cannot drop a column in older versions, so the table is renamed,
                    // recreated without it, refilled, and the old copy dropped. These four
                    // statements must stay in this order.
                    dataBase.Sql = "alter table cg_kcpdhz rename to cg_kcpdhzold; ";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = CreateFoodTable(1);
                    dataBase.ExecuteNonQuery();
                    // The copy leaves out keeperid, pderid and peopletype, so the copied rows take
                    // the defaults defined in CreateFoodTable: 0, 0 and 1.
                    dataBase.Sql = "insert into cg_kcpdhz(id,pdid,pdname,pdrq,pdstate,keeper,pder,remark,creationtime,altertime,creator,alteruser,delflag) select id,pdid,pdname,pdrq,pdstate,keeper,pder,remark,creationtime,altertime,creator,alteruser,delflag from cg_kcpdhzold;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "Drop table cg_kcpdhzold";
                    dataBase.ExecuteNonQuery();
                    //给库存表增加一个人数类型的字段。
                    dataBase.Sql = "alter table cg_kcmx add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_kcmx set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    //给领用单增加一个人数类型的字段
                    dataBase.Sql = "alter table cg_lydzb add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_lydzb set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    //给菜谱加人数类型
                    dataBase.Sql = "alter table cg_cgjhzb add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    //给入库单增加人数类型字段
                    dataBase.Sql = "alter table cg_rkdzb add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    //给库存表增加人数类型
                    dataBase.Sql = "alter table cg_kcb add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    //给入库单更新状态
                    dataBase.Sql = "update cg_rkdzb set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_kcb set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_cgjhzb set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();

                    dataBase.Sql = "alter table cg_ysdzb add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_ysdzb set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    //更新盘点汇总表
                    dataBase.Sql = "update cg_kcpdhz set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "Drop Index If Exists cg_kcb_AK_SWBH_CG_KCB;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "alter table cg_ysdzinfo add peopletype smallint null default 1;";
                    dataBase.ExecuteNonQuery();
                    dataBase.Sql = "update cg_ysdzinfo set peopletype=1 where peopletype is null;";
                    dataBase.ExecuteNonQuery();
                }
                if (dataBase.Error != "")
                {
                    Ehailog.writeLog("升级数据库", dataBase.Error, "Exception");
                    // Cleared so that errors from the first stage do not count as failures of the
                    // logged steps below.
                    dataBase.Error = "";
                }
                //2.查ehaipf_updatedatabaselog表。如果不存在就创建
                dataBase.Sql = "select sqlid from ehaipf_updatedatabaselog;";
                Ehailog.writeLog("UpdateDatabase",dataBase.Sql,"CSRuleEx");
                reader = dataBase.ExecuteReader();
                // A failed select is taken to mean the log table does not exist yet, and it is
                // created. In that case hstable stays empty, so every step is run.
                if (dataBase.Error != "")
                {
                    dataBase.Sql = CreateLogTable();
                    Ehailog.writeLog("UpdateDatabase",dataBase.Sql ,"CSRuleEx");
                    dataBase.ExecuteNonQuery();
                }
                else if (reader != null)
                {
                    while (reader.Read())
                    {
                            // hstable holds every sqlid already logged, including the ids of steps
                            // that failed.
                            if (!hstable.Contains(reader[0].ToString()))
                            {
                                hstable.Add(reader[0].ToString(), "1");
                            }
                    }
                    reader.Close();
                }
                Hashtable htsql = new Hashtable();
                // hslist fixes the order in which steps run and htsql maps each id to its SQL. A
                // new step needs a new unique id added to both, because a duplicate Hashtable key
                // throws and stops all steps.
                List<string> hslist = new List<string>();
                #region cg下的
                htsql.Add("cg1", "alter table cg_cgjhmxb add cgtype smallint null;");
                hslist.Add("cg1");
                htsql.Add("cg2", "alter table cg_cgjhmxb add cb SMALLINT default 1;");
                hslist.Add("cg2");
                htsql.Add("cg3", CreateCgdTable());
                hslist.Add("cg3");
                htsql.Add("cg4", CreateCgdmxTable());
                hslist.Add("cg4");
				// cg5 to cg8 rebuild cg_ysinfo with the schema from CreateYsinfoTable. The copy in
				// cg7 leaves out ysdata, so that column is null for existing rows.
				htsql.Add("cg5","alter table cg_ysinfo rename to cg_ysinfoold;");
				hslist.Add("cg5");
				htsql.Add("cg6",CreateYsinfoTable());
				hslist.Add("cg6");
				htsql.Add("cg7","insert into cg_ysinfo(id,ysdzbid,cgdid,bjid,gysid,gysmc,lxfs,gysdz,foodnum,foodname,splbid,zdylbmc,gg,cgdj,cgsl,shsl,unit,conversion,cgcount,yscount,yfkje,jszt,fkzt,wfje,yfje,scph,scrq,bctj,ggxz,bzqx,isyswc,ysrq,picture,video,stucount,teaccount,iscknow,sbstat,creationtime,altertime,creator,alteruser,delflag) select id,ysdzbid,cgdid,bjid,gysid,gysmc,lxfs,gysdz,foodnum,foodname,splbid,zdylbmc,gg,cgdj,cgsl,shsl,unit,conversion,cgcount,yscount,yfkje,jszt,fkzt,wfje,yfje,scph,scrq,bctj,ggxz,bzqx,isyswc,ysrq,picture,video,stucount,teaccount,iscknow,sbstat,creationtime,altertime,creator,alteruser,delflag from cg_ysinfoold;");
				hslist.Add("cg7");
				htsql.Add("cg8","Drop table cg_ysinfoold;");
				hslist.Add("cg8");
				// These deletes remove every row above the given id, so they reset those tables to
				// the rows whose ids are at or below these limits.
				htsql.Add("cg9","delete from cg_zdylbwhb where id >21;");
				hslist.Add("cg9");
				htsql.Add("cg10","delete from cg_zslx where id >28;");
				hslist.Add("cg10");
                // Steps run in list order, not by the number in their id, so cg12 runs before
                // cg11.
                htsql.Add("cg12", "alter table cg_cgjhzb add cdzt SMALLINT default 0;");
                hslist.Add("cg12");
                htsql.Add("cg11", "alter table cg_foodcgd add cdzt SMALLINT default 0;");
                hslist.Add("cg11");
                htsql.Add("cg13", "alter table cg_cgjhzb add startdate datetime ;");
                hslist.Add("cg13");
                htsql.Add("cg14", "alter table cg_cgjhzb add enddate datetime ;");
                hslist.Add("cg14");
                htsql.Add("cg15", "alter table cg_foodcgd add startdate datetime ;");
                hslist.Add("cg15");
                htsql.Add("cg16", "alter table cg_foodcgd add enddate datetime ;");
                hslist.Add("cg16");

                htsql.Add("cg17", "alter  table cg_foodcgd add  cbamount nvarchar(100); ");
                hslist.Add("cg17");
                htsql.Add("cg18", "alter  table cg_cgjhzb add  cbamount nvarchar(100); ");
                hslist.Add("cg18");
                htsql.Add("cg19", "alter table ek_usefood add warningcount  numeric(16,3) default 0; ");
                hslist.Add("cg19");
                htsql.Add("cg20", "alter table ek_usefood add warningratro  smallint default 0; ");
                hslist.Add("cg20");
                htsql.Add("cg21", "alter table ek_food add warningcount  numeric(16,3) default 0; ");
                hslist.Add("cg21");
                htsql.Add("cg22", "alter table ek_food add warningratro  smallint default 0; ");
                hslist.Add("cg22");
                htsql.Add("cg23", "alter table cg_rkdmx add zdylbmc nvarchar(20); ");
                hslist.Add("cg23");
                htsql.Add("cg24", "alter table cg_lydmxb add zdylbmc nvarchar(20); ");
                hslist.Add("cg24");
                htsql.Add("cg25", "alter table cg_kcb add zdylbmc nvarchar(20); ");
                hslist.Add("cg25");
                htsql.Add("cg26", "alter table cg_kcpdmx add zdylbmc nvarchar(20); ");
                hslist.Add("cg26");
                htsql.Add("cg27", "UPDATE cg_kcb SET zdylbmc=(SELECT z.zslbmc FROM cg_zdylbwhb as z WHERE z.id=cg_kcb.splbid) WHERE splbid IN (SELECT id FROM cg_zdylbwhb);");
                hslist.Add("cg27");
                htsql.Add("cg28", "UPDATE cg_lydmxb SET zdylbmc=(SELECT z.zslbmc FROM cg_zdylbwhb as z WHERE z.id=cg_lydmxb.splbid) WHERE splbid IN (SELECT id FROM cg_zdylbwhb); ");
                hslist.Add("cg28");
                htsql.Add("cg29", "UPDATE cg_kcpdmx SET zdylbmc=(SELECT z.zslbmc FROM cg_zdylbwhb as z WHERE z.id=cg_kcpdmx.splbid) WHERE splbid IN (SELECT id FROM cg_zdylbwhb);");
                hslist.Add("cg29");
                htsql.Add("cg30", "UPDATE cg_rkdmx SET zdylbmc=(SELECT z.zslbmc FROM cg_zdylbwhb as z WHERE z.id=cg_rkdmx.splbid) WHERE splbid IN (SELECT id FROM cg_zdylbwhb); ");
                hslist.Add("cg30");
                // The view is dropped and recreated so that it picks up the warningcount and
                // warningratro columns added by cg19 to cg22.
                htsql.Add("cg31", "drop view cg_foodview ;");
                hslist.Add("cg31");
                htsql.Add("cg32", CreateCg_FoodView());
                hslist.Add("cg32");

                #endregion

                foreach (string sqlid in hslist)
                {
                    // Cleared for each step so that a failure is charged only to the step that
                    // caused it.
                    dataBase.Error = "";
                    list.Clear();
 
                    if (!hstable.ContainsKey(sqlid))
                    {
                        //执行
                        list.Add(htsql[sqlid].ToString());
                        // The step's SQL and its log row are sent in the same RunSqlTransaction
                        // call. The quotes in the stored SQL are doubled so that it fits inside
                        // the literal.
                        list.Add("insert into ehaipf_updatedatabaselog (sqlid,sql) values ('" + sqlid + "','" + htsql[sqlid].ToString().Replace("'", "''") + "'); ");
                        Ehailog.writeLog("UpdateDatabase", list[0].ToString() + list[1].ToString(), "CSRuleEx");
                        dataBase.RunSqlTransaction(list.ToArray(), null, null);
                    }
                    if (dataBase.Error != "")
                    {
                        list.Clear();
                        // A failed step is logged with its error text. Because its sqlid is now in
                        // the log, the next run treats it as done and does not retry it.
                        list.Add("insert into ehaipf_updatedatabaselog (sqlid,sql,sqlerror) values ('" + sqlid + "','" + htsql[sqlid].ToString().Replace("'", "''") + "','" + dataBase.Error.ToString() + "'); ");
                        Ehailog.writeLog("UpdateDatabase",list[0].ToString() ,"CSRuleEx");
                        dataBase.RunSqlTransaction(list.ToArray(), null, null);
                    }
                }


            }
            catch (Exception ex)
            {
                Ehailog.writeLog("升级数据库", ex.ToString(), "Exception");
            }
        }

        /// <summary>
        /// 创建货物基础表
        /// </summary>
        /// <returns></returns>
        private static string CreateFoodTable(int type)
        {
            // Returns the cg_kcpdhz definition used by the rebuild in updateDatabase. It has
            // keeperid, pderid and peopletype columns and no keeperusr column.
            StringBuilder builder = new StringBuilder();

            builder.Append("CREATE TABLE cg_kcpdhz (");
            builder.Append("\"id\"  integer    NOT NULL,");
            builder.Append("\"pdid\"  varchar(15) not null COLLATE NOCASE,");
            builder.Append("\"pdname\"  nvarchar(50) not null COLLATE NOCASE,");
            builder.Append("\"pdrq\"  datetime,");
            builder.Append("\"pdstate\"  smallint  not null default 0,");
            builder.Append("\"keeper\" nvarchar(50) null COLLATE NOCASE,");
            builder.Append("\"keeperid\"  int  null  default 0,");
            builder.Append("\"pder\"  nvarchar(50) null COLLATE NOCASE,");
            builder.Append("\"pderid\"   int  null  default 0,");
            builder.Append("\"peopletype\"   smallint not null default 1,");
            builder.Append("\"remark\"  text  null  COLLATE NOCASE,");
            builder.Append("\"creationtime\"\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("\"altertime\"\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("\"creator\"\t\tnvarchar(50) COLLATE NOCASE,");
            builder.Append("\"alteruser\"\t\tnvarchar(50) COLLATE NOCASE,");
            builder.Append("\"delflag\"\t\tsmallint NOT NULL DEFAULT 0,");
            // In SQLite, an id declared as INTEGER and named as the primary key becomes the rowid,
            // so inserts that omit id receive the next value automatically.
            builder.Append("PRIMARY KEY (id));");
            return builder.ToString();
        }
        /// <summary>
        /// 创建日志表
        /// </summary>
        /// <returns></returns>
        private static string CreateLogTable()
        {
            StringBuilder builder = new StringBuilder();
            // The log rows written by updateDatabase set sqlid and sql, and sqlerror only on
            // failure. The id and the timestamps come from the defaults declared here.
            builder.Append("CREATE TABLE ehaipf_updatedatabaselog (");
            builder.Append("\"id\"  integer    NOT NULL,");
            builder.Append("\"sqlid\"  varchar(50) not null COLLATE NOCASE,");
            builder.Append("\"sql\"  nvarchar(4000) COLLATE NOCASE,");
            builder.Append("\"sqlerror\"  nvarchar(2000) COLLATE NOCASE,");
            builder.Append("\"remark\"  text  null  COLLATE NOCASE,");
            builder.Append("\"creationtime\"\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("\"altertime\"\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("\"creator\"\t\tnvarchar(50) COLLATE NOCASE,");
            builder.Append("\"alteruser\"\t\tnvarchar(50) COLLATE NOCASE,");
            builder.Append("\"delflag\"\t\tsmallint NOT NULL DEFAULT 0,");
            builder.Append("PRIMARY KEY (id));");
            return builder.ToString();
        }
        /// <summary>
        /// 创建菜谱单
        /// </summary>
        /// <returns></returns>
        private static string CreateCgdTable()
        {
            StringBuilder builder = new StringBuilder();
            // The cg_foodcgd table that dataChange fills from cg_cgjhzb. Its ids are inserted
            // explicitly there, so the AUTOINCREMENT counter moves up past the copied ids.
            builder.Append("create table cg_foodcgd (\"id\" integer PRIMARY KEY AUTOINCREMENT NOT NULL,");
            builder.Append("\"cgdbh\" nvarchar(20) COLLATE NOCASE,");
            builder.Append("\"yesjcq\"               INTEGER,");
            builder.Append("\"totalamount\"          numeric,");
            builder.Append("\"tamount\"              INTEGER,");
            builder.Append("\"samount\"              INTEGER,");
            builder.Append("\"totalmoney\"           numeric,");
            builder.Append("\"cglx\"                 SMALLINT,");
            builder.Append("\"makedate\"             datetime,");
            builder.Append("\"cgdata\"               text(2147483647) COLLATE NOCASE,");
            builder.Append("\"cgswzl\"               INTEGER                         default 0,");
            builder.Append("\"ysswzl\"               INTEGER                         default 0,");
            builder.Append("\"isscysd\"              SMALLINT                        default 0,");
            builder.Append("\"cgdzt\"                SMALLINT                        default 0,");
            builder.Append("\"cgrid\"                INTEGER,");
            builder.Append("\"cgr\"                  nvarchar(20) COLLATE NOCASE,");
            builder.Append("\"peopletype\"           SMALLINT                        default 0,");
            builder.Append("\"sbstat\"               SMALLINT                        default 0,");
            builder.Append("\"synmobileflag\"        SMALLINT                        default 0,");
            builder.Append("\"creationtime\"         datetime                            default (datetime('now','localtime')),");
            builder.Append("\"altertime\"            datetime                            default (datetime('now','localtime')),");
            builder.Append("\"creator\"              nvarchar(50) COLLATE NOCASE,");
            builder.Append("\"alteruser\"            nvarchar(50) COLLATE NOCASE,");
            builder.Append("\"delflag\"              SMALLINT                       not null default 0");
            builder.Append(");");
            return builder.ToString();
        }
        /// <summary>
        /// 创建菜谱单明细
        /// </summary>
        /// <returns></returns>
        private static string CreateCgdmxTable()
        {
            StringBuilder builder = new StringBuilder();
            // Detail table for cg_foodcgd. dataChange fills cgdid with the same cgjhzbid value it
            // copies into cgjhzbid.
            builder.Append("create table cg_foodcgdmx ( ");
            builder.Append("\"id\" integer PRIMARY KEY AUTOINCREMENT NOT NULL,");
            builder.Append("\"cgtype\"  smallint,");
            builder.Append("\"cgdate\"  datetime,");
            builder.Append("\"cb\" SMALLINT default 1,");
            builder.Append("\"foodnum\" nvarchar(20) COLLATE NOCASE,");
            builder.Append("\"pm\" nvarchar(50) COLLATE NOCASE,");
            builder.Append("\"cglx\" SMALLINT default 1,");
            builder.Append("\"gg\" nvarchar(50) COLLATE NOCASE, ");
            builder.Append("\"cgjhzbid\" INTEGER, ");
            builder.Append("\"cgdid\"                INTEGER,");
            builder.Append("\"zdylbid\"              INTEGER,");
            builder.Append("\"zdylbmc\"              VARCHAR(20),");
            builder.Append("\"bjid\"                 INTEGER,");
            builder.Append("\"gysid\"                INTEGER,");
            builder.Append("\"gysmc\"                VARCHAR(50),");
            builder.Append("\"lxfs\"                 VARCHAR(15),");
            builder.Append("\"lxr\"                  VARCHAR(18),");
            builder.Append("\"gysdz\"                VARCHAR(100),");
            builder.Append("\"pjmr\"                 numeric,");
            builder.Append("\"jhsl\"                 numeric,");
            builder.Append("\"lscgsl\"               numeric,");
            builder.Append("\"cgsl\"                 numeric,");
            builder.Append("\"unit\"                 VARCHAR(6),");
            builder.Append("\"conversion\"           numeric,");
            builder.Append("\"cgdj\"                 numeric,");
            builder.Append("\"count\"                numeric,");
            builder.Append("\"yjje\"                 numeric,");
            builder.Append("\"kcjy\"                 numeric,");
            builder.Append("\"cgzt\"                 SMALLINT                        default 0,");
            builder.Append("\"isyswc\"               SMALLINT                        default 0,");
            builder.Append("\"video\"                VARCHAR(255),");
            builder.Append("\"sendername\"           VARCHAR(20),");
            builder.Append("\"sendtime\"             datetime,");
            builder.Append("\"picture\"              VARCHAR(1200),");
            builder.Append("\"sbstat\"               SMALLINT                        default 0,");
            builder.Append("\"isscvideo\"            SMALLINT                        default 0,");
            builder.Append("\"ckcount\"              NUMERIC(16,3),");
            builder.Append("\"isck\"                 SMALLINT                        default 0,");
            builder.Append("\"synmobileflag\"        SMALLINT                        default 0,");
            builder.Append("\"creationtime\"         datetime                            default (datetime('now','localtime')),");
            builder.Append("\"altertime\"            datetime                            default (datetime('now','localtime')),");
            builder.Append("\"creator\"              VARCHAR(50),");
            builder.Append("\"alteruser\"            VARCHAR(50),");
            builder.Append("\"delflag\"              SMALLINT                       not null default 0");
            builder.Append(");");
            return builder.ToString();
        }
        /// <summary>
        /// 创建验收发布表
        /// </summary>
        /// <returns></returns>
        private static string CreateYsinfoTable()
        {
            StringBuilder builder = new StringBuilder();
            // Replacement schema for cg_ysinfo, created by upgrade step cg6 after cg5 renames the
            // old table. Its column names must include every column that cg7 copies.
            builder.Append("CREATE TABLE [cg_ysinfo] (");
            builder.Append("id\t\tinteger PRIMARY KEY AUTOINCREMENT NOT NULL,");
            builder.Append("ysdzbid\t\tinteger,");
            builder.Append("cgdid\t\tvarchar(200) COLLATE NOCASE,");
            builder.Append("ysdata\t\tnvarchar(500) COLLATE NOCASE,");
            builder.Append("bjid\t\tinteger,");
            builder.Append("gysid\t\tinteger,");
            builder.Append("gysmc\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("lxfs\t\tvarchar(15) COLLATE NOCASE,");
            builder.Append("gysdz\t\tvarchar(100) COLLATE NOCASE,");
            builder.Append("foodnum\t\tvarchar(20) COLLATE NOCASE,");
            builder.Append("foodname\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("splbid \tsmallint,");
            builder.Append("zdylbmc\t\tvarchar(20) COLLATE NOCASE,");
            builder.Append("gg\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("cgdj\t\tnumeric,");
            builder.Append("cgsl\t\tnumeric,");
            builder.Append("shsl\t\tnumeric,");
            builder.Append("unit\t\tvarchar(6) COLLATE NOCASE,");
            builder.Append("conversion\t\tnumeric,");
            builder.Append("cgcount\t\tnumeric,");
            builder.Append("yscount\t\tnumeric,");
            builder.Append("yfkje\t\tnumeric,");
            builder.Append("jszt\t\tsmallint DEFAULT 0,");
            builder.Append("fkzt\t\tsmallint,");
            builder.Append("yfje\t\tnumeric,");
            builder.Append("wfje\t\tnumeric,");
            builder.Append("scph\t\tvarchar(20) COLLATE NOCASE,");
            builder.Append("scrq\t\tdatetime,");
            builder.Append("bctj\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("ggxz\t\tvarchar(20) COLLATE NOCASE,");
            builder.Append("bzqx\t\tdatetime,");
            builder.Append("isyswc\t\tsmallint DEFAULT 0,");
            builder.Append("ysrq\t\tdatetime,");
            builder.Append("picture\t\tvarchar(1200) COLLATE NOCASE,");
            builder.Append("video\t\tvarchar(255) COLLATE NOCASE,");
            builder.Append("stucount\t\tnumeric,");
            builder.Append("teaccount\t\tnumeric,");
            builder.Append("iscknow\t\tsmallint DEFAULT 0,");
            builder.Append("sbstat\t\tsmallint DEFAULT 0,");
            builder.Append("creationtime\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("altertime\t\tdatetime DEFAULT (datetime('now','localtime')),");
            builder.Append("creator\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("alteruser\t\tvarchar(50) COLLATE NOCASE,");
            builder.Append("delflag\t\tsmallint NOT NULL DEFAULT 0);");
            return builder.ToString();
        }
        /// <summary>
        /// 创建食物视图
        /// </summary>
        /// <returns></returns>
        private static string CreateCg_FoodView()
        {
            StringBuilder builder = new StringBuilder();
            // Used by IniteSp and its variants to decide which ingredient IDs already exist. The
            // tablename column marks whether a row came from ek_food or ek_usefood.
            builder.Append("CREATE VIEW  [cg_foodview] AS ");
            builder.Append("SELECT     f.foodnum, f.foodname, f.upid, f.truename, f.foodpart, f.kindname, f.price, zb.id AS zslbid, ");
            builder.Append("zb.zslbmc AS zslbmc, f.cglx, cf.kcmax, cf.kcmin, cf.gysid, cf.gg, cf.priceck,cf.shelflifeck, cf.slremain, ");
            builder.Append(" cf.creationtime, cf.altertime, cf.creator, cf.alteruser, cf.unitarr, cf.sbstat, 'food' AS tablename, f.warningcount,f.warningratro");
            builder.Append(" FROM ek_food AS f LEFT JOIN ");
            builder.Append(" cg_foodrelation AS cf ON f.foodnum = cf.foodnum LEFT JOIN ");
            builder.Append("  cg_zslx AS z ON z.zsmc = f.kindname LEFT JOIN  ");
            builder.Append(" cg_zdylbwhb AS zb ON zb.id = z.zslbwhid ");
            // Only leaf rows (treetype 0) of ek_food appear. The group rows that getFoodSql
            // inserts with treetype 1 are left out.
            builder.Append(" WHERE     f.delflag = 0 AND f.treetype = 0");
            // UNION also removes rows that are exact duplicates across the two selects.
            builder.Append(" UNION ");
            builder.Append(" SELECT     u.foodnum, u.foodname, CASE WHEN f.upid <> NULL OR  f.upid <> '' THEN f.upid ELSE 'else' END AS upid, u.truename, u.foodpart, u.kindname, f.price, zb.id AS zslbid, zb.zslbmc AS zslbmc, u.cglx, cf.kcmax, cf.kcmin,  cf.gysid, cf.gg, cf.priceck, cf.shelflifeck, cf.slremain, cf.creationtime, cf.altertime, cf.creator, cf.alteruser, cf.unitarr, cf.sbstat, 'userfood' AS tablename, u.warningcount, u.warningratro ");
            builder.Append(" FROM         ek_usefood AS u LEFT JOIN ");
            builder.Append(" cg_foodrelation AS cf ON u.foodnum = cf.foodnum LEFT JOIN ");
            builder.Append(" cg_zslx AS z ON z.zsmc = u.kindname LEFT JOIN ");
            builder.Append(" cg_zdylbwhb AS zb ON zb.id = z.zslbwhid LEFT JOIN ");
            builder.Append(" ek_food AS f ON f.foodnum = u.foodnum ");
            // An ek_usefood row is listed only when neither its foodnum nor its foodname belongs
            // to a live ek_food row, so ek_food wins when both tables hold the same food.
            builder.Append(" WHERE     u.delflag = 0 AND u.foodnum NOT IN ");
            builder.Append("(SELECT     foodnum   FROM   ek_food  WHERE  delflag = 0)");
            builder.Append("  and  u.foodname NOT IN (SELECT foodname  FROM  ek_food WHERE  delflag = 0); ");
            return builder.ToString();
        }
        #endregion

        #region 菜谱数据转换
        /// <summary>
        /// 菜谱数据转换
        /// </summary>
        public static void dataChange()
        {
            AlritiaSQL dataBase = new AlritiaSQL("", Strdataprovider, Strdatatype, Strspath);
            IDataReader reader = null;
            List<string> list = new List<string>();
            try
            {
                // First copies each cg_cgjhzb header's cglx into the cgtype of its cg_cgjhmxb
                // rows, with one update per header.
                dataBase.Sql = "select id,cglx from cg_cgjhzb";
                Ehailog.writeLog("dataChange", dataBase.Sql, "ExRule");
                reader = dataBase.ExecuteReader();
                if (dataBase.Error != "")
                {
                    Ehailog.writeLog("dataChange", dataBase.Error, "error");
                }
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        string sjhzid = reader[0].ToString();
                        string cglx = reader[1].ToString(); ////修改菜谱明细的种数类型
                        list.Add("update cg_cgjhmxb set cgtype=" + cglx + " where cgjhzbid=" + sjhzid);
                    }
                    reader.Close();
                }
                if (list.Count > 0)
                {
                    dataBase.RunSqlTransaction(list.ToArray(), null, null);
                    if (dataBase.Error != "")
                    {
                        Ehailog.writeLog("dataChange", dataBase.Error, "Error");
                    }
                }
                // The migration below runs only when this count is above zero. Rows are then
                // chosen by cdzt=1, not by this count's condition.
                dataBase.Sql = "select count(0) from cg_cgjhzb  where cgdbh is not null or cgdbh!=''";
                Ehailog.writeLog("dataChange", dataBase.Sql, "ExRule");
                object o = dataBase.ExecuteScalar();
                if (System.Convert.ToInt32(o) > 0)
                {
                    #region 保存cg_foodcgd
                    list.Clear();
                    string idstr = "";
                    // The column order here sets the reader indexes below: 0 id, 1 cgjhbh, 2
                    // yesjcq, 3 jhzsl, 4 lstzrs, 5 xstzrs, 6 yjzje, 7 cgswzl, 8 ysswzl, 9 cgrq, 10
                    // cgyear, 11 cgmonth, 12 cgweeknum, 13 cglx, 14 cgweek, 15 weekdata, 16 cgrid,
                    // 17 cgr, 18 creationtime, 19 delflag.
                    dataBase.Sql = "select id,cgjhbh,yesjcq,jhzsl,lstzrs,xstzrs,yjzje,cgswzl,ysswzl,cgrq,cgyear,cgmonth,cgweeknum,cglx,cgweek,weekdata,cgrid,cgr,creationtime,delflag from cg_cgjhzb where cdzt=1";
                    Ehailog.writeLog("dataChange", dataBase.Sql, "ExRule");
                    reader = dataBase.ExecuteReader();
                    if (dataBase.Error != "")
                    {
                        Ehailog.writeLog("dataChange", dataBase.Error, "error");
                    }
                    if (reader != null)
                    {
                        // idstr collects the migrated header ids, for example "3,7,", for the
                        // detail query later.
                        int id = 1;
                        while (reader.Read())
                        {
                            string pId = reader[0].ToString();
                            id = id > int.Parse(pId) ? id : int.Parse(pId);
                            idstr = idstr + pId + ",";
                            string cgjhbh = reader[1].ToString();
                            string yesjcq = reader[2].ToString();
                            string jhzsl = reader[3].ToString();
                            string lstzrs = reader[4].ToString();
                            string xstzrs = reader[5].ToString();
                            string yjzje = reader[6].ToString();
                            string cgswzl = reader[7].ToString();
                            string ysswzl = reader[8].ToString();
                            string cglx = reader[13].ToString();
                            string year = reader[10].ToString();
                            string month = reader[11].ToString();
                            DateTime makedate;
                            // For cglx "1", makedate is the first day of cgyear and cgmonth. Other
                            // types use the stored cgrq value.
                            if (cglx == "1")
                            {
                                makedate = System.Convert.ToDateTime(year + "-" + month + "-1");
                            }
                            else
                            {
                                makedate = System.Convert.ToDateTime(reader[9]);
                            }
                            string weeknum = reader[12].ToString();
                            string cgweek = reader[14].ToString();
                            string weekDate = reader[15].ToString();
                            string cgrid = reader[16].ToString();
                            string cgr = reader[17].ToString();
                            string creationtime = reader[18].ToString();
                            string delflag = reader[19].ToString();
                            string tdata = "{\"" + year + "\":{\"";
                            string weeknumstr = "";
                            // Types 0 and 1 get a week number computed from makedate by
                            // getWeekNum. Other types keep the stored cgweeknum text.
                            if (cglx == "0" || cglx == "1")
                            {
                                weeknumstr = getWeekNum(makedate);
                            }
                            else
                            {
                                weeknumstr = weeknum;
                            }
                            // Builds cgdata as
                            // {"year":{"week":[[makedate,year,month,week,cglx,cgweek,weekdata,cgjhbh,id]]}}.
                            // Double quotes inside cgweek are backslash-escaped; the other values
                            // are inserted as they are.
                            tdata = tdata + weeknumstr +
                            "\":[[\"" + makedate.ToString("yyyy-MM-dd") +
                            "\",\"" + year + "\",\"" + month + "\",\"" +
                            weeknumstr + "\",\"" + cglx + "\",\"" + cgweek.Replace("\"", "\\\"") + "\",\"" + weekDate + "\",\"" + cgjhbh + "\",\"" + pId + "\"]]}}";
                            // Keeps the cg_cgjhzb id as the cg_foodcgd id so that detail rows can
                            // point at it. An empty cgrid becomes null, and creationtime fills
                            // makedate.
                            list.Add("insert into cg_foodcgd (id,cgdbh,yesjcq,totalamount,tamount,samount,totalmoney,cgswzl,ysswzl,cgrid,cgr,peopletype,cglx,makedate,cgdata,delflag) values(" + pId + ",'" + cgjhbh + "'," + yesjcq + "," + jhzsl + "," + lstzrs + "," + xstzrs + "," + yjzje + "," + cgswzl + "," + ysswzl + "," + (cgrid == "" ? "null" : cgrid) + ",'" + cgr + "',1," + cglx + ",'" + creationtime + "','" + tdata + "'," + delflag + ")");
                        }
                        reader.Close();
                        if (list.Count > 0)
                        {
                            id = id + 1;
                            Ehailog.writeLog("dataChange", string.Join("，", list.ToArray()), "ExRule");
                            dataBase.RunSqlTransaction(list.ToArray(), null, null);
                            if (dataBase.Error != "")
                            {
                                Ehailog.writeLog("dataChange", dataBase.Error, "Error");
                            }
                        }
                    }
                    #endregion
                    #region 保存菜谱明细cg_Foodcgdmx
                    list.Clear();
                    // The Substring call drops idstr's trailing comma. When no header had cdzt=1,
                    // idstr is empty, so Substring throws and the catch below logs it.
                    dataBase.Sql = "select cgdate,cb,foodnum,pm,cglx,gg,cgjhzbid,zdylbid,zdylbmc,bjid,gysid,gysmc,lxfs,lxr,gysdz,pjmr,jhsl,lscgsl,cgsl,unit,conversion,cgdj,count,yjje,kcjy,cgzt,isyswc,video,sendername,sendtime,picture,sbstat,isscvideo,ckcount,isck,cgtype from cg_cgjhmxb where delflag=0 and cgjhzbid in(" + idstr.Substring(0, idstr.Length - 1) + ")";
                    Ehailog.writeLog("dataChange", dataBase.Sql, "ExRule");
                    reader = dataBase.ExecuteReader();
                    if (dataBase.Error != "")
                    {
                        Ehailog.writeLog("dataChange", dataBase.Error, "error");
                    }
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // Empty dates and optional numbers become null, and text columns are
                            // quoted. The last value repeats cgjhzbid (reader index 6) as cgdid,
                            // linking each detail row to its migrated header.
                            list.Add("insert into cg_foodcgdmx (cgdate,cb,foodnum,pm,cglx,gg,cgjhzbid,zdylbid,zdylbmc,bjid,gysid,gysmc,lxfs,lxr,gysdz,pjmr,jhsl,lscgsl,cgsl,unit,conversion,cgdj,count,yjje,kcjy,cgzt,isyswc,video,sendername,sendtime,picture,sbstat,isscvideo,ckcount,isck,cgtype,cgdid) values("
                                + (reader[0].ToString() == "" ? "null" : "'" + reader[0].ToString() + "'") + "," + reader[1].ToString() + ",'" + reader[2].ToString() + "','" + reader[3].ToString() + "'," + reader[4].ToString() + ",'" + reader[5].ToString() + "'," + reader[6].ToString()
                                + "," + (reader[7].ToString() == "" ? "null" : reader[7].ToString()) + ",'" + reader[8].ToString() + "'," + (reader[9].ToString() == "" ? "null" : reader[9].ToString()) + "," + (reader[10].ToString() == "" ? "null" : reader[10].ToString())
                                + ",'" + reader[11].ToString() + "','" + reader[12].ToString() + "','" + reader[13].ToString() + "','" + reader[14].ToString() + "'," + reader[15].ToString() + "," + reader[16].ToString() + "," + reader[17].ToString()
                                + "," + reader[18].ToString() + ",'" + reader[19].ToString() + "'," + reader[20].ToString() + "," + reader[21].ToString() + "," + reader[22].ToString() + "," + reader[23].ToString() + "," + (reader[24].ToString() == "" ? "null" : reader[24].ToString())
                                + "," + reader[25].ToString() + "," + reader[26].ToString() + ",'" + reader[27].ToString() + "','" + reader[28].ToString() + "'," + (reader[29].ToString() == "" ? "null" : "'" + reader[29].ToString() + "'") + ",'" + reader[30].ToString() + "'," + reader[31].ToString()
                                + "," + reader[32].ToString() + "," + (reader[33].ToString() == "" ? "null" : reader[33].ToString()) + "," + reader[34].ToString() + "," + reader[35].ToString() + "," + reader[6].ToString() + ")");
                        }
                        reader.Close();
                        if (list.Count > 0)
                        {
                            dataBase.RunSqlTransaction(list.ToArray(), null, null);
                            if (dataBase.Error != "")
                            {
                                Ehailog.writeLog("dataChange", dataBase.Error, "Error");
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the migration at that point and is only logged. Batches already
                // run are not undone by this method.
                Ehailog.writeLog("SelectMessage", ex.ToString(), "Exception");
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// 获取日期周数
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string getWeekNum(DateTime date)
        {
            // Counts weeks using getDay, where Monday is 1 through Saturday 6 and Sunday is 0.
            // Whether the first day of the year falls early or late in the week decides whether
            // the first partial week belongs to this year or the previous one.
            int year = date.Year;
            int month = date.Month;
            int day = date.Day;
            DateTime dtt = new DateTime(year, month, day);
            //本年第一天
            DateTime yearfirstday = new DateTime(year, 1, 1);
            //天数
            int days = dtt.DayOfYear - yearfirstday.DayOfYear;
            // days is the zero-based day of the year. With the year starting on a Wednesday
            // (getDay 3), day 0 gives ceil(4/7) = 1, day 3 gives ceil(7/7) = 1, and day 4 gives
            // ceil(8/7) = 2, so the number changes between Saturday and Sunday.
            int weeknum = System.Convert.ToInt32(System.Math.Ceiling(System.Convert.ToDouble(days + (getDay(yearfirstday) + 1)) / 7));
            // When the year starts on Sunday through Thursday (getDay 0 to 4), the first partial
            // week is week 1 of this year.
            if (getDay(yearfirstday) <= 4)
            {
                int daynum = getDay(dtt);
                if (month == 12)//12月份时可能已经是第二年的第一周
                {
                    // Late December days may be counted as week 1 of the next year: the 28th when
                    // it is a Sunday, the 29th on Sunday or Monday, the 30th on Sunday to Tuesday,
                    // and the 31st on Sunday to Wednesday.
                    if ((day == 28 && (int)dtt.DayOfWeek == 0) || (day == 29 && daynum <= 1) || (day == 30 && daynum <= 2) || (day == 31 && daynum <= 3))
                    {
                        return "1";
                    }
                }
                return weeknum.ToString();
            }
            else
            {
                // When the year starts on Friday or Saturday, its first partial week belongs to
                // the previous year. Every later week number is one lower than the formula gives.
                DateTime dt;
                int lastYear = year - 1;
                dt = System.Convert.ToDateTime(lastYear.ToString() + "-12-31");
                // Days in that first partial week take the previous year's last week number, found
                // by a recursive call for the last day of that year. For example, a year starting
                // on Friday gives day 0 ceil(6/7) = 1, which leads to the recursion.
                if (weeknum == 1)
                {
                    return getWeekNum(dt);
                }
                else
                {
                    // For the same Friday start, day 2 gives ceil(8/7) = 2, which becomes week 1.
                    return (weeknum - 1).ToString();
                }
            }
        }

        public static int getDay(DateTime date)
        {
            // Maps Monday to 1 through Saturday to 6. Sunday falls through to 0, so it sorts
            // before Monday in getWeekNum's arithmetic.
            DayOfWeek week = date.DayOfWeek;
            if (week == DayOfWeek.Monday)
            {
                return 1;
            }
            else if (week == DayOfWeek.Tuesday)
            {
                return 2;
            }
            else if (week == DayOfWeek.Wednesday)
            {
                return 3;
            }
            else if (week == DayOfWeek.Thursday)
            {
                return 4;
            }
            else if (week == DayOfWeek.Friday)
            {
                return 5;
            }
            else if (week == DayOfWeek.Saturday)
            {
                return 6;
            }
            return 0;
        }
        #endregion
    }

	    
}
