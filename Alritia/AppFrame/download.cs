/*
 * Downloads a file from the application server over HTTP into a local path, raising start,
 * per-block and completion events, then unpacks the result and merges its rows into a database.
 * requestDownload stores FileName, Rfindex and Mdata, and the unpack and import methods read those
 * fields afterwards, so it must run first on the same instance. setUnzipFileAndSql picks one of
 * two merge routes: an XML package applied through the default AlritiaSQL connection
 * (setUnzipFileAndSql2 with insertChild), or a SQLite file applied to the connection built from
 * the cs-prefixed properties (setDataSqliteinfo with insertChildSqlite). Both routes match rows by
 * key columns and insert or update them inside one transaction. When a newly generated identity
 * differs from the downloaded key, both routes rewrite the foreign keys in related data that has
 * not yet been merged.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Data;
using Alritia.WebFramework;

using System.Xml;

namespace Alritia.AppFrame
{
	/// <summary>
	/// download 的摘要说明。
	/// </summary>
	public class download
	{
		/// <summary>
		/// Only refreshes the shared server address; the connection-related properties stay unset
		/// until assigned.
		/// </summary>
		public download()
		{
			// strUrl is static, so each construction overwrites the base address for every
			// instance; requestDownload does nothing while it is null or empty.
			strUrl=AppFramework.AppServer;

		}

		//带连接参数的
		public download(string spath,string constring,string datatype,string csspath,string csconstring,string csdatatype)
		{
			// Of these six values, only Csconnkey and Csspath are read inside this class, where
			// they build the AlritiaSQL connection for the SQLite routes.
			strUrl=AppFramework.AppServer;
			this.Spath=spath;
			this.Connkey=constring;
			this.Datatype=datatype;
			this.Csspath=csspath;
			this.Csconnkey=csconstring;
			this.Csdatatype=csdatatype;
		}

		#region 属性1
		/// <summary>
		/// requestDownload sets this to "-3" when the transfer throws, but it never clears it, so a
		/// value from an earlier failed download stays on a reused instance.
		/// </summary>
		private string sererror;
		/// <summary>
		///服务器错误
		/// </summary>
		public string SerError
		{
			get{return sererror;}
			set{sererror=value;}
		}

        /// <summary>
        /// Holds the path of the last file requestDownload opened. The unzip and import methods
        /// take their input file from it and name their temporary folder after it.
        /// </summary>
        private string fileName;
        /// <summary>
        ///文件名称
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Recorded per download; each DownloadFileBlock event carries the same value so handlers
        /// can tell which transfer is reporting.
        /// </summary>
        private string rfindex;
        /// <summary>
        ///索引
        /// </summary>
        public string Rfindex
        {
            get { return rfindex; }
            set { rfindex = value; }
        }

        /// <summary>
        /// Holds the form data of the last request. When setUnzipFile gets an empty folder name, it
        /// splits this value on uploadInfo.strge and uses field index 6.
        /// </summary>
        private string mdata;
        /// <summary>
        ///参数
        /// </summary>
        public string Mdata
        {
            get { return mdata; }
            set { mdata = value; }
        }

        /// <summary>
        /// Starts true and is only ever set to false, when the server answers with the
        /// two-character body "-1"; nothing here sets it back to true.
        /// </summary>
        private bool isAuthor = true;
        /// <summary>
        /// 用户是否授权
        /// </summary>
        public bool IsAuthor
        {
            get { return isAuthor; }
            set { isAuthor = value; }
        }
        private static string strUrl;

        private string spath;

        /// <summary>
        /// 文件保存路径
        /// </summary>
        public string Spath
        {
            get { return spath; }
            set { spath = value; }
        }

        private string connkey;

        /// <summary>
        /// 业务数据连接节点
        /// </summary>
        public string Connkey
        {
            get { return connkey; }
            set { connkey = value; }
        }

        private string datatype;

        /// <summary>
        /// 业务数据库类型
        /// </summary>
        public string Datatype
        {
            get { return datatype; }
            set { datatype = value; }
        }


        private string csspath;

        /// <summary>
        /// 中心文件保存路径
        /// </summary>
        public string Csspath
        {
            get { return csspath; }
            set { csspath = value; }
        }

        private string csconnkey;

        /// <summary>
        /// 中心业务数据连接节点
        /// </summary>
        public string Csconnkey
        {
            get { return csconnkey; }
            set { csconnkey = value; }
        }

        private string csdatatype;

        /// <summary>
        /// 中心业务数据库类型
        /// </summary>
        public string Csdatatype
        {
            get { return csdatatype; }
            set { csdatatype = value; }
        }

        #endregion

        #region 事件1
        /// <summary>
		///开始处理下载数据文件的回调事件 
		/// </summary>
		private handleDataFileStartEventHandler handleDataFileStartHandler;
		/// <summary>
		/// Each event accessor locks on the instance, so concurrent subscribe and unsubscribe calls
		/// do not lose changes to the delegate field; raising the event reads the field without the
		/// lock.
		/// </summary>
		public event handleDataFileStartEventHandler handleDataFileStart
		{
			add
			{
				lock (this)
				{
					this.handleDataFileStartHandler+= value;
				}
			}
			remove
			{
				lock (this)
				{
					this.handleDataFileStartHandler-=value;
				}
			}
		}

		/// <summary>
		///开始下载文件的回调事件 
		/// </summary>
		private DownloadFileStartEventHandler downloadFileStartHandler;
		/// <summary>
		/// Raised once per successful response, after the headers arrive, with the content length
		/// as an int (-1 when the server sends no length), including for short status replies.
		/// </summary>
		public event DownloadFileStartEventHandler DownloadFileStart
		{
			add
			{
				lock (this)
				{
					this.downloadFileStartHandler+= value;
				}
			}
			remove
			{
				lock (this)
				{
					this.downloadFileStartHandler-=value;
				}
			}
		}

		/// <summary>
		/// 下载文件中的回调事件
		/// </summary>
		private DownloadFileEventHandler downloadFileBlockHandler;
		/// <summary>
		/// Raised after every block is written, with the total length, the bytes written so far,
		/// the block's timing value and the caller's rfindex.
		/// </summary>
		public event DownloadFileEventHandler DownloadFileBlock
		{
			add
			{
				lock (this)
				{
					this.downloadFileBlockHandler+= value;
				}
			}
			remove
			{
				lock (this)
				{
					this.downloadFileBlockHandler-= value;
				}
			}
		}


		/// <summary>
		/// 下载文件完成的回调事件
		/// </summary>
		private EventHandler downloadFileCompleteHandler;
		/// <summary>
		/// Raised from the finally block of requestDownload, so it fires after success, after a
		/// caught failure and after a short status reply alike; only the early return for a missing
		/// server address skips it.
		/// </summary>
		public event EventHandler DownloadFileComplete
		{
			add
			{
				lock (this)
				{
					this.downloadFileCompleteHandler+= value;
				}
			}
			remove
			{
				lock (this)
				{
					this.downloadFileCompleteHandler-=value;
				}
			}
		}
#endregion

		/// <summary>
		/// 下载文件
		/// </summary>
		/// <param name="url">服务器文件地址</param>
		/// <param name="strFile">存储路径, 包含扩展名</param>
        /// <param name="rfindex">关系索引</param>
        /// <param name="data">传递参数</param>
        public void requestDownload(string url, string strFile,string rfindex,string data)
        {
            // Returns before the file system is touched, so no event fires and FileName keeps its
            // previous value.
            if (strUrl == null || strUrl == "")
            {
                return;
            }
           

            // The target is created, or truncated, before the request is made, so a failed request
            // still leaves an empty file at strFile. An exception from opening it is not caught
            // and reaches the caller.
            System.IO.FileStream myFile = new System.IO.FileStream(strFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            HttpWebRequest Req = null;
            HttpWebResponse Resp = null;
            // These three fields are set before any network work because the later unzip and
            // import methods read them.
            FileName = strFile;
            Rfindex = rfindex;
            Mdata = data;
             
            try
            {
                // url is joined to the shared base address with one slash: base S and url p give
                // S/p.
                Req = (HttpWebRequest)WebRequest.Create(strUrl + "/" + url);
                // Sends the cookies held in js2cFunctions.cookie with the download request.
                Req.CookieContainer = js2cFunctions.cookie;

                // A non-empty data string turns the request into a form POST; with an empty string
                // the request stays a GET.
                if (data != "")
                {
                    Req.Method = "POST";
                    Req.ContentType = "application/x-www-form-urlencoded";
                    //把用户传过来的数据转成“UTF-8”的字节流

                    byte[] bytes = Encoding.UTF8.GetBytes(data);
                    // ContentLength must be the UTF-8 byte count, not the character count; for
                    // example, three Chinese characters take 9 bytes.
                    Req.ContentLength = bytes.Length;
                    Stream myReqStream = Req.GetRequestStream();
                    myReqStream.Write(bytes, 0, bytes.Length);
                    myReqStream.Close();
                    myReqStream.Dispose();

                }
                Req.AllowAutoRedirect = true;

                // GetResponse throws for an error status, and that exception ends in the catch
                // below with SerError "-3".
                Resp = (HttpWebResponse)Req.GetResponse();
                Stream myStream = Resp.GetResponseStream();
                // HttpWebResponse reports -1 when no Content-Length header is present, which the
                // checks below treat as "unknown, read until the end".
                int myContentLength = (int)Resp.ContentLength;

                //进度条信息

                if (myContentLength >= 0 && myContentLength < 3)
                {
                    // A body of 0 to 2 bytes is read as a status text rather than saved, and "-1"
                    // marks the user as not authorised. Because the copy loop only runs for
                    // lengths above 2 or -1, such a body leaves the file empty.
                    StreamReader sr = new StreamReader(myStream, Encoding.UTF8);
                    string strreturn = sr.ReadToEnd();
                    if (strreturn == "-1")
                    {
                        IsAuthor = false;
                    }
                }

                if (downloadFileStartHandler != null)
                {
                    downloadFileStartHandler(new DownloadFileStartEventArgs(myContentLength));
                }

                long lStartPos = 0;

                // Read may return fewer bytes than the 4 KB buffer holds, so only myReadLength
                // bytes are written on each pass.
                byte[] myData = new byte[4 * 1024];
                int myReadLength = 0;

                //循环不停的写数据，写每次写一部分，写到所建的文件里。一直到服务器发来的数据小于或等于零时就结束此次下载，最后关闭文件流和服务器的连接流。

                while (myContentLength > 2 || myContentLength < 0)
                {
                    // For a known length the loop still stops on Read returning 0, not on reaching
                    // the length. For -1 that zero read is the only way out.
                    DateTime dtdateStart = DateTime.Now;//定义开始读取的时间
                    myReadLength = myStream.Read(myData, 0, myData.Length);
                    if (myReadLength == 0)
                    {
                        break;
                    }

                    myFile.Write(myData, 0, myReadLength);
                    // This is the running total: a 10000-byte body read as 4096, 4096 and 1808
                    // reports 4096, 8192 and 10000.
                    lStartPos += myReadLength;
                    DateTime dtdateEnd = DateTime.Now;//定义结束读取的时间
                    // The difference is divided by 1000 with integer division, so a read shorter
                    // than 1000 units reports 0.
                    int timeSpent = Alritia.Sylenex.Function.DateTickDiff(dtdateStart, dtdateEnd) / 1000;//通过datediff方法获取时间间隔，ms为单位

                    if (downloadFileBlockHandler != null)
                    {
                        // The long running total is narrowed to int for the event arguments.
                        downloadFileBlockHandler(new DownloadFileEventArgs(myContentLength, (int)lStartPos, timeSpent, rfindex));
                    }
                }
                myStream.Close();
            }
            catch (Exception ex)
            {
                // Failures after the file is opened are logged and flagged as "-3" instead of
                // being thrown, so callers learn of them only through SerError.
                Ehailog.writeLog("requestDownload", ex.ToString(), "Exception");
                SerError = "-3";
            }
            finally
            {
                // The file is closed on every path so the unzip step can open it afterwards.
                myFile.Close();
                if (Req != null)
                {
                    Req = null;
                }

                if (Resp != null)
                {
                    // Closing the response releases the underlying connection even when the body
                    // was not fully read.
                    Resp.Close();
                }

                //下载文件完成事件
                if (downloadFileCompleteHandler!=null)
                {
                    downloadFileCompleteHandler(this, EventArgs.Empty);
                }                

            }
        }

      
        #region 解壓縮1
        /// <summary>
        /// 解壓縮成文件夾
        /// </summary>
        /// <param name="dir">解壓的目標文件夾名或路徑</param>
        public void setUnzipFile(string dir,string filename)
        {
            // With an empty dir, the folder name comes from field 6 of Mdata split on
            // uploadInfo.strge, so Mdata needs at least seven fields or the index throws.
            if (dir == "")
            {
                string[] mdatas = Mdata.Split(new string[] { uploadInfo.strge }, StringSplitOptions.None);
                dir=mdatas[6];
            }
            // The target always lies below AppPath/HTML; for example, dir "news" gives AppPath +
            // "/HTML/news", created when missing.
            string destpath = AppFramework.AppPath + "/HTML/" + dir;
            if (!Directory.Exists(destpath))
            {
                Directory.CreateDirectory(destpath);
            }
            
            // An empty filename unpacks the last downloaded FileName.
            Zip.UnzipFiles(filename == "" ? FileName : filename, destpath, true);
        }
        #endregion

        /// <summary>
        /// 解壓數據文件，并導入數據庫中
        /// </summary>
        /// <returns>返回解压状态</returns>
        public string setUnzipFileAndSql()
        {
            // A non-empty databscs setting selects the SQLite route and a missing or empty one the
            // XML route. Both return "1" on success and "-1" on failure.
            string databscs = System.Configuration.ConfigurationManager.AppSettings["databscs"];
            if (string.IsNullOrEmpty(databscs))
            {
                return setUnzipFileAndSql2();
            }
            return setDataSqliteinfo();
        }

		//导入数据
		public string setUnzipFileAndSql2()
		{
			// The unpack folder sits beside the download, named after it with ".db" removed. For
			// example, C:\down\orders.db gives C:\down//orders. This method does not delete the
			// folder.
			string tmppath = Path.GetDirectoryName(FileName)+"//"+Path.GetFileName(FileName).Replace(".db","");
			if(!Directory.Exists(tmppath))
			{
				Directory.CreateDirectory(tmppath);
			}
			Hashtable ht=new Hashtable();

			// csdownisEncode decides every XML read in this method: empty means xml.ReadXml and
			// any other value means HandleXml.LoadXml. The same choice decides how rewritten files
			// are saved.
			string csdownisEncode = System.Configuration.ConfigurationManager.AppSettings["csdownisEncode"];

			AlritiaSQL myes=new AlritiaSQL();
			try
			{
				// AccessSQL.backUpData is called before the package is unpacked and before the
				// transaction starts.
				AccessSQL.backUpData();
				Zip.UnzipFiles(FileName, tmppath, true);

				// A table.xml in the package's config folder overwrites uploadInfo.tablepath, so
				// the gettable call below reads the package's table descriptions when one is
				// shipped.
				if (System.IO.File.Exists(tmppath + "//config//table.xml"))
				{
					System.IO.File.Copy(tmppath + "//config//table.xml",uploadInfo.tablepath, true);
				}

				// Every statement from here to CommitTransaction runs on myes's transaction
				// command, and the catch rolls all of it back.
				myes.InitTransaction();

                //先创建业务表
                if (System.IO.File.Exists(tmppath + "/" + uploadInfo.tablexml))
                {
                    System.Xml.XmlDocument xdc;

                    // The table script is read with the same plain-or-encoded choice as the data
                    // files.
                    if (string.IsNullOrEmpty(csdownisEncode))
                    {
                        xdc = xml.ReadXml(tmppath + "/" + uploadInfo.tablexml, "tables");
                    }
                    else
                    {
                        xdc = HandleXml.LoadXml(tmppath + "/" + uploadInfo.tablexml);
                    }
                    // Each table element holds SQL statements separated by ';'. Blank pieces are
                    // skipped, and the statements run in order before any data is merged, so the
                    // tables exist when rows arrive.
                    System.Xml.XmlNodeList tabsxnl = xdc.SelectNodes("//tables/table");
                    for (int tb = 0; tb < tabsxnl.Count; tb++)
                    {
                        string xsql = tabsxnl[tb].InnerText;
                        string[] xssql = xsql.Split(';');
                        foreach (string tabsql in xssql)
                        {
                            if (tabsql.Trim() == "") { continue; }
                            myes.TranCommand.CommandText = tabsql;
                            myes.TranCommand.ExecuteNonQuery();
                            // When myes.Error is non-empty after a statement, its text is appended
                            // to the error log under AppPath and the loop continues with the next
                            // statement.
                            if (myes.Error != "")
                            {
                                System.IO.File.AppendAllText(AppFramework.AppPath + "\\" + uploadInfo.errorlog, myes.Error + "\r\n");
                            }
                        } 

                    
                    }

                }
				

				 // The first .txt file's name without extension names the main table. A package
				 // without any .txt file throws at the index and ends in the catch with "-1".
				 string[] filenames = Directory.GetFiles(tmppath,"*.txt");
				 string tablename=Path.GetFileNameWithoutExtension(filenames[0]);
				 

				 string csTable="";
				 System.Collections.Hashtable htrelation=new Hashtable();

                 //获取表的信息
                 string[] tables = uploadInfo.gettable(uploadInfo.tablepath, "down", tablename, out htrelation, out csTable, out ht);

                 //有附件时解压附件
                 if (ht.Count > 0)
                 {
                     // When gettable fills ht, every zip in the package is unpacked into
                     // AppPath/HTML; otherwise a non-empty csTable sends each zip through
                     // setUnzipFile into AppPath/HTML/csTable.
                     string destpath = AppFramework.AppPath + "/HTML";

                     string[] zipfilenames = Directory.GetFiles(tmppath, "*.zip");
                     foreach (string zipfile in zipfilenames)
                     {
                         Zip.UnzipFiles(zipfile, destpath, true);
                     }
                 }
                 else if (csTable != "")
                 {
                     string[] zipfilenames = Directory.GetFiles(tmppath, "*.zip");
                     foreach (string zipfile in zipfilenames)
                     {
                         setUnzipFile(csTable, zipfile);
                     }
                 }

                 // Handlers receive the main table name, the unpack folder and the table list
                 // before any row is merged.
                 if (handleDataFileStartHandler != null)
                 {
                     handleDataFileStartHandler(new HandleDataFileStartEventArgs(tablename, tmppath, tables));
                 }

				 // Tables are merged in the order gettable returns. A key rewrite recorded for one
				 // table reaches only related tables whose XML is read later in this loop.
				 foreach (string tname in tables)
				 {					
                     string dfilename = tmppath + "\\" + tname + ".xml";

                     System.Xml.XmlDocument data;
                     if (string.IsNullOrEmpty(csdownisEncode))
                     {
                         // Each table's rows come from <table name>.xml in the unpack folder; a
                         // missing file throws and rolls everything back.
                         data = xml.ReadXml(dfilename, "datas");
                     }
                     else
                     {
                         data = HandleXml.LoadXml(dfilename);
                     }
					
					//数据节点
					System.Xml.XmlNode dfxn =data.SelectSingleNode("//datas");

					//主键
					if (dfxn.Attributes["key"] != null)
					{
						// A datas element without a key attribute skips the whole table. The key
						// is a comma-separated list of column names, each read as a child element
						// of every res row.
						string key = dfxn.Attributes["key"].Value.Trim();
						string[] keys = key.Split(',');
						//字段类型
						Hashtable field = new Hashtable();
						// getFieldType maps column names to type names such as int32, autoint32,
						// datetime or boolean; a table with no known columns is skipped.
						field = AccessSQL.getFieldType(tname);
						if (field.Count == 0)
						{
							continue;
						}
						string where = "";
						ArrayList arroldnew = new ArrayList();

						//插入变量
						string insertsql = "insert into " + tname + "(";

                        string updatesql = "update " + tname + " set ";
						//所有的节点
						System.Xml.XmlNodeList ress = dfxn.SelectNodes("//res");
						// myrelation is taken from the first entry the relation table yields for
						// this table, and only when that entry's value splits on ';' into more
						// than one part. Part 0 later names the child column in cascade deletes,
						// and part 2 names the parent column whose value is matched.
						string[] myrelation = new string[0];
						if (htrelation.Contains(tname))
						{
							Hashtable myht = htrelation[tname] as Hashtable;//获取值
							foreach (System.Collections.DictionaryEntry d in myht)
							{
								string myfield = d.Value.ToString();//获取主键中需要传递的值
								if (myfield.IndexOf(';') < 0)//没有大于0的
								{
									break;
								}
								string[] myfields = myfield.Split(';');

								if (myfields.Length <= 1)//小于1时跳出
								{
									break;
								}
								myrelation = myfields;
								break;
							}
						}

						
						// The "//res" query is absolute, so it returns every res element in the
						// document, not only those below dfxn.
						for (int i = 0; i < ress.Count; i++)//每个节点
						{
							System.Xml.XmlNode res = ress[i];

							where = "";
							// Keys are joined with "and". For example, keys "id,code" with id
							// autoint32 = 5 and code text O'K give " id=5 and code='O''K'";
							// numeric types are unquoted and text is quoted with apostrophes
							// doubled.
							for(int j=0;j<keys.Length;j++)
							{
								string tmpkey = keys[j];
								if (tmpkey.Trim() == "")
								{

									continue;
								}
								System.Xml.XmlNode keyresnode = res.SelectSingleNode(tmpkey);
								where += (j > 0 ? " and " : " ") + tmpkey ;   
								// field is indexed by the exact key name, so a key that
								// getFieldType does not list yields null and this line throws.
								string myType = field[tmpkey].ToString().ToLower();
								switch (myType)
								{
									case "autoint32":
										where +="=" + keyresnode.InnerText.Trim();
										break;
									case "int32":
										where +="=" + keyresnode.InnerText.Trim();
										break;
									case "datetime":
										// curdatatype "0" wraps the value in CDate and the others
										// compare against a quoted literal. Every ".0" substring
										// is removed, which drops a trailing ".0" fraction from
										// the text.
										if(myes.curdatatype == "0")
										{
											where +="=CDate('" + keyresnode.InnerText.Trim().Replace(".0","") + "')";
										}
										else
										{
											where +="='" + keyresnode.InnerText.Trim().Replace(".0","") + "'";
										}
										
										
										break;
                                    case "boolean":
                                        // "true" or "1", in any case, matches any non-zero value,
                                        // and every other text matches zero.
                                        string tmpbool=keyresnode.InnerText.Trim().ToLower();
                                        where += tmpbool == "true" || tmpbool == "1" ? "<>0" : "=0";
                                        break;
									default:
										where +="='" + keyresnode.InnerText.Trim().Replace("'", "''") + "'";
										break;
								}
							}
							//检查是否有这条记录

							myes.TranCommand.CommandText = "select count(*) from " +tname+ " where " + where;
							// A null or "0" count sends the row to insert; any other count sends
							// it to update.
							Object cntobject =myes.TranCommand.ExecuteScalar();
                            int tmpkeyvalue = 0;
							if (cntobject == null || cntobject.ToString() == "0")
							{

								// A row whose delflag child reads "true" in any case is not
								// inserted; a missing child or any other value inserts it.
								System.Xml.XmlNode delflag = res.SelectSingleNode(uploadInfo.delflag);//判断是否删除节点

                                if (delflag == null || !(delflag.InnerText.ToLower() == "true"))
                                {
                                    // tmpkeyvalue is still 0 here, so insertChild takes the key
                                    // from the row itself when the table has relations.
                                    arroldnew = insertChild(myes, res, field, htrelation, arroldnew, tname, tmpkeyvalue, insertsql);
                                }
							
							}
							else
							{

								System.Xml.XmlNode delflag = res.SelectSingleNode(uploadInfo.delflag);//判断是否删除节点

								//更新要加进入主键的值

								int tmpkeyvalue2 = 0;
								Object tmpindexvalue=null;
								string mykeyvalue = "";
                                string myvalue = "";
								// The SET list covers every child that getFieldType knows. The
								// autoint32 column is left out of SET and instead compared with
								// the stored row.
								for (int j = 0; j < res.ChildNodes.Count; j++)//更新字段
								{
                                    if (field.Contains(res.ChildNodes[j].Name))
                                    {
                                        string tmpfield = res.ChildNodes[j].Name;
                                        // curdatatype "0" needs bracketed column names, and other
                                        // types use bare names.
                                        string tmpoper = myes.curdatatype == "0" ? "[" + tmpfield + "]" : tmpfield;
                                        if (field[tmpfield].ToString().ToLower() == "autoint32")
                                        {

                                            // The file's key is compared with the stored row's key
                                            // found through where. If both are positive and
                                            // differ, the pair "file,local" is kept for remapping;
                                            // for example, file 12 and local 40 give "12,40".
                                            tmpkeyvalue2 = System.Convert.ToInt32(res.ChildNodes[j].InnerText.Trim());
                                            mykeyvalue = tmpfield;
                                            //获取每张表下的原主键的值
                                            if (where != "")
                                            {
                                                myes.TranCommand.CommandText = "select " + mykeyvalue + " from " + tname + " where " + where;
                                                tmpindexvalue = myes.TranCommand.ExecuteScalar();
                                                if (tmpindexvalue != null)
                                                {
                                                    tmpkeyvalue = System.Convert.ToInt32(tmpindexvalue);
                                                    if (tmpkeyvalue2 > 0 && tmpkeyvalue > 0 && tmpkeyvalue != tmpkeyvalue2)
                                                    {//三者都满足时才记录

                                                        arroldnew.Add(tmpkeyvalue2.ToString() + "," + tmpkeyvalue);

                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (field[tmpfield].ToString().ToLower() == "boolean")
                                            {
                                                string mybool = res.ChildNodes[j].InnerText.Trim();
                                                myvalue += tmpoper + "=" + (mybool.ToLower() == "true" || mybool == "1" ? "1" : "0");
                                            }
                                            else if (field[tmpfield].ToString().ToLower() == "datetime")
                                            {
                                                //判断时间类型是否为空
                                                string tmpvalue = res.ChildNodes[j].InnerText.Trim();
                                                // An empty date is skipped so the column keeps its
                                                // current value instead of receiving an empty
                                                // literal.
                                                if (tmpvalue == "")
                                                {
                                                    continue;
                                                }
                                                myvalue += tmpoper + "='" + tmpvalue.Replace(".0", "") + "'";
                                            }
                                            else if (field[tmpfield].ToString().ToLower() == "int32")
                                            {
                                                
                                                //判断类型是否为空

                                                string tmpvalue = res.ChildNodes[j].InnerText.Trim();
                                                // An empty int32 is skipped for the same reason,
                                                // because an empty unquoted value would leave "col="
                                                // in the statement.
                                                if (tmpvalue == "")
                                                {
                                                    continue;
                                                }
                                                myvalue += tmpoper + "=" + tmpvalue ;
                                            }
                                            else
                                            {
                                                // The password column of the user table is never
                                                // overwritten by an update.
                                                if (tname == uploadInfo.usertablename && tmpfield == uploadInfo.pwdfield)
                                                {
                                                    continue;
                                                }
                                                myvalue += tmpoper + "='" + res.ChildNodes[j].InnerText.Replace("'", "''") + "'";
                                            }
                                            // The comma depends on the child's position, not on
                                            // how many columns were added, so the statement is
                                            // trimmed with TrimEnd(',') before it runs.
                                            if (j < res.ChildNodes.Count - 1)
                                            {
                                                myvalue += ",";
                                            }

                                        }

                                    }


								}

								// With a relation entry, the parent value is read from column part
								// 2, reusing the autoint32 lookup when it is the same column. For
								// each related table whose entry has a non-empty second part, rows
								// whose part-0 column equals that value are deleted, and second
								// part "2" quotes the value.
								if (myrelation.Length > 0)
								{
									if (mykeyvalue.ToLower() != myrelation[2].ToLower())
									{

										//获取非自动的主键值
										myes.TranCommand.CommandText = "select " + myrelation[2] + " from " + tname + " where " + where;
										tmpindexvalue = myes.TranCommand.ExecuteScalar();
									}
									Hashtable mydeltables = htrelation[tname] as Hashtable;
									foreach (System.Collections.DictionaryEntry dtable in mydeltables)
									{


										if (tmpindexvalue != null)
										{


											string myValue = dtable.Value.ToString();
											string[] myValues = myValue.Split(';');
											if (!string.IsNullOrEmpty(myValues[1]))//需要联动删除时...
											{
												string strvalue = tmpindexvalue.ToString();
												if (myValues[1] == "2")//字符串时
												{
													strvalue = "'" + strvalue + "'";
												}
												myes.TranCommand.CommandText = "delete from " + dtable.Key.ToString() + " where " + myrelation[0] + "=" + strvalue + ";";
												myes.TranCommand.ExecuteNonQuery();
											}

										}
									}
								}

								// More than one match is possible because where covers only the
								// listed keys, and such matches are reconciled through the delflag
								// column.
								int mycounts = int.Parse(cntobject.ToString());
								

								// This branch needs several matches, a delflag child and a
								// non-empty where. "false" updates the rows with delflag 0,
								// deletes the flagged rows and inserts when nothing was updated.
								// Any other value deletes flagged rows first, then updates the
								// rest and inserts when nothing was updated.
								if (mycounts > 1 && delflag != null && where != "")
								{
									if (delflag.InnerText.ToLower() == "false")
									{//仅当数据文件的删除标记为假时才更新

                                        myes.TranCommand.CommandText = updatesql + myvalue.TrimEnd(',') + " where " + where + " and delflag=0;";

										int icount = myes.TranCommand.ExecuteNonQuery();

										myes.TranCommand.CommandText = "delete from " + tname + " where " + where + " and delflag<>0;";
										myes.TranCommand.ExecuteNonQuery();
										if (icount < 1)
										{
											//没有更新成功时插入
											arroldnew = insertChild(myes, res, field, htrelation, arroldnew, tname, tmpkeyvalue, insertsql);
										}
									}
									else
									{
										//先删除，再添加
										myes.TranCommand.CommandText = "delete from " + tname + " where " + where + " and delflag<>0;";
										myes.TranCommand.ExecuteNonQuery();

                                        myes.TranCommand.CommandText = updatesql + myvalue.TrimEnd(',') + " where " + where;
										int icount = myes.TranCommand.ExecuteNonQuery();
										if (icount < 1)
										{
											//没有更新成功时插入
											arroldnew = insertChild(myes, res, field, htrelation, arroldnew, tname, tmpkeyvalue, insertsql);
										}
									}
								}
								else
								{
                                    // A single match, or a row without a delflag child, gets a
                                    // plain update of every matching row.
                                    myes.TranCommand.CommandText = updatesql + myvalue.TrimEnd(',') + " where " + where;
									myes.TranCommand.ExecuteNonQuery();
								}
							}
						}

						//完后了，要改字段对应的值
						if(htrelation.Contains(tname) && arroldnew.Count>0)
						{
							// For each related table whose XML is in the package, the column named
							// before the first ';' of its entry is rewritten from each recorded
							// file key to the local key, before that table is merged.
							Hashtable mytables = htrelation[tname] as Hashtable;
							foreach (System.Collections.DictionaryEntry d in mytables)
							{
                               
                                if (System.IO.File.Exists(tmppath + "//" + d.Key.ToString() + ".xml"))
                                {
                                    XmlDocument xmln;
                                    if (string.IsNullOrEmpty(csdownisEncode))
                                    {
                                        xmln= xml.ReadXml(tmppath + "//" + d.Key.ToString() + ".xml", "datas");
                                    }
                                    else
                                    {
                                        xmln = HandleXml.LoadXml(tmppath + "//" + d.Key.ToString() + ".xml");
                                    }


                                    string myValue = d.Value.ToString();
                                    if (myValue.IndexOf(';') >= 0)
                                    {
                                        myValue = myValue.Split(';')[0];
                                    }
                                    Hashtable myhash = new Hashtable();//对应的字段
                                    // All matching nodes are collected for every pair before any
                                    // text changes, so pairs do not chain. With "3,7" and "7,9",
                                    // nodes holding 3 become 7 and nodes holding 7 become 9, and
                                    // no node goes from 3 to 9.
                                    for (int k = 0; k < arroldnew.Count; k++)
                                    {
                                        string[] myData = arroldnew[k].ToString().Split(',');

                                        string whernodes = "//res[" + myValue + "[text()='" + myData[0] + "']]";
                                        System.Xml.XmlNodeList Reses = xmln.SelectNodes(whernodes);
                                        ArrayList arres = new ArrayList();
                                        foreach (System.Xml.XmlNode xn in Reses)
                                        {
                                            arres.Add(xn);
                                        }
                                        // A repeated pair string is collected only once.
                                        if (!myhash.ContainsKey(arroldnew[k].ToString()))
                                        {
                                            myhash.Add(arroldnew[k].ToString(), arres);
                                        }


                                    }
                                    foreach (System.Collections.DictionaryEntry entry in myhash)
                                    {
                                        string allValues = entry.Key.ToString();
                                        string[] values = allValues.Split(',');
                                        ArrayList curValues = (ArrayList)entry.Value;


                                        foreach (System.Xml.XmlNode xn in curValues)
                                        {
                                            xn.SelectSingleNode(myValue).InnerText = values[1];
                                        }
                                    }

                                    // The file is written back in the same form it was read, so
                                    // the later read in the table loop sees the new keys.
                                    if (string.IsNullOrEmpty(csdownisEncode))
                                    {
                                        xmln.Save(tmppath + "//" + d.Key.ToString() + ".xml");
                                    }
                                    else
                                    {
                                        //数据节点
                                        HandleXml.HandleDeXml(tmppath + "//" + d.Key.ToString() + ".xml", xmln.InnerXml);
                                    }
                                    
                                }
								
							}
						}

					}
				}
			
				

				// CommitTransaction returns "1" on success, and any other string makes this method
				// return "-1".
				string commitres=myes.CommitTransaction();
				if(commitres != "1")
				{
					return "-1" ;
				}


			}
			catch(Exception er)
			{

                Ehailog.writeLog(er.StackTrace, er.ToString(), "Exception");

				// The transaction is rolled back and the full exception text is shown in a modal
				// message box before "-1" is returned.
				myes.TranTrans.Rollback() ;
				MessageBox.Show(er.ToString());
				return "-1";
			}
			finally
			{
				// The transaction connection is closed on every path, including both early
				// returns.
				if(myes.TranConnection.State!=System.Data.ConnectionState.Closed)
				{
					myes.TranConnection.Close();
				}


			}

			return "1";
			
		}

       

		/// <summary>
		/// Builds and runs an INSERT for one res element from the children that hskeytype knows.
		/// autoint32 columns are left out so the database assigns them. keyvalue becomes the file's
		/// key when hstable lists the table, and a differing new identity is appended to arroldnew
		/// as "file,new". The same list is returned.
		/// </summary>
		private ArrayList insertChild(AlritiaSQL es,System.Xml.XmlNode xn, System.Collections.Hashtable hskeytype,System.Collections.Hashtable hstable,ArrayList arroldnew,string tablename,int keyvalue,string insertsql)
		{
			string askfield="";
			string avaluesfield=" values(";	
			bool isauto=false;


			// For example, children id (autoint32) 12, name A and flag (boolean) true with
			// curdatatype "0" give insert into T([name],[flag]) values('A',1).
			for(int m=0;m<xn.ChildNodes.Count;m++)
			{
				if(hskeytype.Contains(xn.ChildNodes[m].Name ))
				{
					if(hskeytype[xn.ChildNodes[m].Name].ToString().ToLower()=="autoint32")
					{
						if(hstable.Contains(tablename))
						{
							keyvalue=System.Convert.ToInt32(xn.ChildNodes[m].InnerText.Trim());
						}
						isauto=true;
					}
					else
					{
						if(hskeytype[xn.ChildNodes[m].Name].ToString().ToLower()=="boolean")
						{
                            string tmpbool=xn.ChildNodes[m].InnerText.Trim();
                            avaluesfield += tmpbool.ToLower() == "true" || tmpbool == "1" ? "1" : "0" ;
						}
						else if(hskeytype[xn.ChildNodes[m].Name].ToString().ToLower()=="datetime")
						{
							string mydatetime=xn.ChildNodes[m].InnerText.Trim();
							// Empty datetime and int32 children are skipped before their column
							// name is added, so the column and value lists stay aligned.
							if(mydatetime=="")
							{
								continue;
							}
							avaluesfield+="'" + mydatetime.Replace(".0","") +"'";
						}
						else if(hskeytype[xn.ChildNodes[m].Name].ToString().ToLower()=="int32")
						{
							string myint=xn.ChildNodes[m].InnerText.Trim();
							if(myint=="")
							{
								continue;
							}
							avaluesfield+= myint;
						}
						else
						{
							// Text is quoted with apostrophes doubled and then trimmed, so leading
							// and trailing spaces are dropped.
							avaluesfield+="'" + xn.ChildNodes[m].InnerText.Replace("'","''").Trim()+ "'";
						}



						askfield+= (es.curdatatype=="0"?"[":"") +xn.ChildNodes[m].Name +(es.curdatatype=="0"?"]":"");

				

						// The separators follow the child index, so a skipped last child leaves a
						// trailing comma that TrimEnd removes below.
						if(m<xn.ChildNodes.Count-1)
						{
							askfield+= ",";
							avaluesfield+=",";
						}
					}
				}
			}
			string sql=insertsql +askfield.TrimEnd(',') + ")" + avaluesfield.TrimEnd(',') + ")";


			// The identity is read back only when an autoint32 column was present. curdatatype "1"
			// appends @@IDENTITY, "3" the sequence S_<table>.currval, "4" last_insert_rowid() and
			// "5" lastval(). Trim(';') leaves exactly one semicolon between the two statements.
			if(isauto)
			{
				if(es.curdatatype=="1")
				{
					sql=sql.Trim(';')+ ";select @@IDENTITY AS LastOrderId;";
				}
				else if(es.curdatatype=="3")
				{
					sql=sql.Trim(';')+ ";select S_"+tablename+".currval from dual;";
				}
				else if(es.curdatatype=="4")
				{
					sql=sql.Trim(';')+ ";select last_insert_rowid() AS LastOrderId;";
				}
				else if(es.curdatatype=="5")
				{
					sql=sql.Trim(';') + ";select lastval();";
				}

				Ehailog.writeLog("UpData",sql,"1");

				es.TranCommand.CommandText=sql;
				int kvalue=0 ;
				// For "0" and "2", the insert and the identity query run as two commands on the
				// same transaction command. Any other type runs the combined text through
				// ExecuteScalar, and a null result converts to 0, so no pair is recorded.
				if(es.curdatatype=="0" || es.curdatatype=="2" )
				{
					es.TranCommand.CommandText=sql;
					es.TranCommand.ExecuteNonQuery();
					es.TranCommand.CommandText="select @@IDENTITY AS LastOrderId;";
					kvalue=System.Convert.ToInt32(es.TranCommand.ExecuteScalar());
				}
				else
				{
					kvalue=System.Convert.ToInt32(es.TranCommand.ExecuteScalar());
				}
				// A pair is kept only when both keys are positive and differ. For example, file
				// key 12 inserted as 57 adds "12,57".
				if(kvalue>0 && keyvalue>0 && keyvalue!=kvalue)
				{
					arroldnew.Add(keyvalue + "," + kvalue);
				}

			}
			else
			{
				
				// Without an auto column, the statement is only logged and executed, and arroldnew
				// comes back unchanged.
				Ehailog.writeLog("UpData",sql,"1");
				es.TranCommand.CommandText=sql;
			   
				es.TranCommand.ExecuteNonQuery();

			}
			return arroldnew;
		}


    	#region 数据转存



        #region 创建SQLQLite的连接函数
        /// <summary>
        /// Builds the connection string for a downloaded SQLite file. The same settings are applied
        /// to every file opened this way.
        /// </summary>
        private string CreateSQLiteConnectionString(string sqlitePath)
        {

            //数据库读取库密码(sqlite)
            string sqlitedbpd = System.Configuration.ConfigurationManager.AppSettings["sqlitedbpd"];
            // A present sqlitedbpd setting is Base64 text that is decoded to a UTF-8 password;
            // when it is empty, no password is set.
            string mypwd = string.IsNullOrEmpty(sqlitedbpd) ? null : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(sqlitedbpd));

            System.Data.SQLite.SQLiteConnectionStringBuilder sb = new System.Data.SQLite.SQLiteConnectionStringBuilder();
            
            sb.DataSource = sqlitePath;
            if (mypwd!=null)
            {
                sb.Password = mypwd;
            }
            // The page size is fixed at 4096 and text is stored as UTF-16.
            sb.PageSize = 4096;
            sb.UseUTF16Encoding = true;

            string csnstr = sb.ConnectionString;
            return csnstr;
        }
        #endregion 

        /// <summary>
        /// 根据字段名称获取相应的值，用于直接读取sqlite数据
        /// </summary>
        private string GetReaderValueByName(IDataReader reader, string name,int intdr,bool isdate,string datatype)
        {


            // Scans the first intdr columns for a case-insensitive name match and returns "" when
            // none matches, so a missing column reads as an empty value rather than throwing.
            for (int i = 0; i < intdr; i++)
            {
                if (reader.GetName(i).ToLower() == name.ToLower())
                {
                    // For dates with datatype "4", the raw text is returned. Otherwise
                    // GetValue().ToString() is used, and GetString is the fallback when the
                    // provider cannot convert the stored value.
                    if (isdate && datatype == "4") //'如果文本，则强制转换为字符串
                    {
                        return reader.GetString(i);
                    }
                    try
                    {
                        return reader.GetValue(i).ToString();
                    }
                    catch
                    {
                        return reader.GetString(i);
                    } 
                }
            }
            return "";
        }

        /// <summary>
        /// 业务库导出实现 
        /// </summary>
        /// <returns>导出状态</returns>
        public string setUnZipDataSqliteinfo()
        {
           
            // The unpack folder is the lower-cased file name with ".db" and ".zip" removed; for
            // example, Data.DB.ZIP gives a folder named data beside it. The folder is deleted in
            // finally whatever the outcome.
            string tmppath = Path.GetDirectoryName(FileName) + "//" + Path.GetFileName(FileName).ToLower().Replace(".db", "").Replace(".zip", "");
            string unzipfile = FileName;

            // This method reports failures as "-2", unlike the "-1" of the other import methods.
            if (System.IO.File.Exists(unzipfile)==false)
            {
                return "-2";
            }
            if (!Directory.Exists(tmppath))
            {
                Directory.CreateDirectory(tmppath);
            }
            
            System.Collections.Hashtable htrelation = new Hashtable();

            try
            {
            //数据库类型的处理
            //服务器数据库类型(中心)
            string datatype = System.Configuration.ConfigurationManager.AppSettings["datatype"];
            // The connection is built from Csconnkey and Csspath plus the datatype setting.
            AlritiaSQL myes = new AlritiaSQL("", Csconnkey, datatype, Csspath);

            string sqlitefile = "";
            
            // A zip is unpacked and its first non-empty .db file is used; any other file is taken
            // as the database itself. In that case the file lies outside tmppath, so the cleanup
            // does not remove it.
            if(Zip.isZipfile(unzipfile))
            {
                Zip.UnzipFiles(unzipfile, tmppath, true);


                string[] filenames = Directory.GetFiles(tmppath, "*.db");
                foreach (string file in filenames)//判断是否存在数据文件
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                    if (fileInfo.Length > 0)
                    {
                        sqlitefile = file;
                        break;
                    }
                }

            }
            else
            {
                sqlitefile = unzipfile;
            }

            if (string.IsNullOrEmpty(sqlitefile))
            {
                Ehailog.writeLog(unzipfile,"文件不包括数据文件","error");
                return "-2";
            }
            
            string tablename = "1";
            string csTable = "";
            Hashtable ht = new Hashtable();
            

            // Of gettable's results, this method reads only ht, which decides whether attachments
            // are unpacked into AppPath/HTML.
            string[] tables =uploadInfo.gettable(uploadInfo.tablepath, "down", tablename, out htrelation, out csTable, out ht);

            if(ht.Count > 0 && Directory.Exists(tmppath))
            {
                string destpath=AppFramework.AppPath+"/HTML";

                string[] zipfilenames = Directory.GetFiles(tmppath, "*.zip");
                foreach(string zipfile in zipfilenames)
                {
                        Zip.UnzipFiles(zipfile, destpath, true);
                }
                ht.Clear();
            }

            // GetConnection runs before DataFile is read. The downloaded file then overwrites that
            // file wholesale instead of being merged row by row.
            myes.GetConnection();
            System.IO.File.Copy(sqlitefile,myes.DataFile,true);//覆盖服务器原文件

            }
            catch (Exception ex)
            {
                // Any failure, including a copy over a locked file, is logged and reported as
                // "-2".
                Ehailog.writeLog("setUnZipDataSqliteinfo", ex.ToString(), "Exception");
                return "-2";
            }
            finally
            {
                // Runs on every return path, including the early "-2" for a package without a data
                // file.
                if (Directory.Exists(tmppath))
                {
                    Directory.Delete(tmppath, true);
                }
            }

            return "1";
		}


        /// <summary>
        /// 下载数据的压缩文件，并上传到服务器
        /// </summary>
        /// <returns>返回上传状态</returns>
        public string setDataSqliteinfo()
        {
            // Uses the same folder rule as setUnZipDataSqliteinfo, but this method leaves the
            // folder in place.
            string tmppath = Path.GetDirectoryName(FileName) + "//" + Path.GetFileName(FileName).ToLower().Replace(".db", "").Replace(".zip", "");
            string unzipfile = FileName;
            
            if (System.IO.File.Exists(unzipfile) == false)
            {
                return "-1";
            }

            //如果数据解压文件夹不存在则创建   
            if (!Directory.Exists(tmppath))
            {
                Directory.CreateDirectory(tmppath);
            }

            Hashtable htrelation = new Hashtable();
            
            //数据库类型的处理
            //服务器数据库类型(中心)
            string datatype = System.Configuration.ConfigurationManager.AppSettings["datatype"];
            // myes is created outside the try so the catch and finally can roll back and close it.
            AlritiaSQL myes = new AlritiaSQL("", Csconnkey, datatype, Csspath);
            System.Data.SQLite.SQLiteConnection cnSqlite=null;
            try
            {

                string sqlitefile = "";
                
                // The data-file selection matches setUnZipDataSqliteinfo: the first non-empty .db
                // from a zip, or the file itself.
                if (Zip.isZipfile(unzipfile))
                {
                    Zip.UnzipFiles(unzipfile, tmppath, true);


                    string[] filenames = Directory.GetFiles(tmppath, "*.db");
                    foreach (string file in filenames)//判断是否存在数据文件
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (fileInfo.Length > 0)
                        {
                            sqlitefile = file;
                            break;
                        }
                    }

                }
                else
                {
                    sqlitefile = unzipfile;
                }

                if (string.IsNullOrEmpty(sqlitefile))
                {
                    Ehailog.writeLog(unzipfile, "文件不包括数据文件", "error");
                    return "-1";
                }

                
                string tablename = "1";
                string csTable = "";
                Hashtable ht = new Hashtable();
                // htsure maps a lower-cased table name to a column that is treated as
                // auto-increment even when getFieldType reports int32 or int64. It starts empty
                // here.
                Hashtable htsure = new Hashtable();
                string[] tables = uploadInfo.gettable(uploadInfo.tablepath, "down", tablename, out htrelation, out csTable, out ht);

                if (handleDataFileStartHandler != null)
                {
                    // Handlers receive "1" as the table name, the SQLite file path and the table
                    // list before any table is processed.
                    handleDataFileStartHandler(new HandleDataFileStartEventArgs(tablename, sqlitefile, tables));
                }

                 cnSqlite = new System.Data.SQLite.SQLiteConnection(CreateSQLiteConnectionString(sqlitefile));//finally 中关闭（using 释放后读 State 会抛出）
                {

                    // The transaction is opened before the SQLite file, and both stay open across
                    // all tables. Every write below joins the transaction except the relation
                    // updates sent to the SQLite file.
                    myes.InitTransaction();



                    cnSqlite.Open();

                    //领过来的数据文件
                    foreach (string tname in tables)
                    {
                        //每次要查表信息

                        myes.TranCommand.CommandText = "select keyfield,timefieldname,ehaipf_downtime from ehaipf_ctable where tablename='" + tname + "'";
                        // Each table needs a row in ehaipf_ctable that gives its key columns, its
                        // time column and its last download time; a table without one is skipped.
                        // The reader is closed in both branches before the shared command runs
                        // anything else.
                        IDataReader dr = myes.TranCommand.ExecuteReader();

                     
                        string tabkey = "";
                        IDataReader rdSqlite = null;
                        string _strLastTime = ""; 
                         string _strTimeFieldName = "";

                        

                          if (dr != null && dr.Read())
                          {
                              tabkey = (dr["keyfield"].ToString());
                              _strTimeFieldName = dr["timefieldname"].ToString();
                              // A NULL download time gives an empty string, which reads the whole
                              // table below.
                              _strLastTime = dr.IsDBNull(2) ? "" : dr.GetString(2);


                              dr.Close();
                          }
                          else
                          {
                              if (dr != null) { dr.Close(); }
                              continue;
                          }

                        
                        // Attachments are unpacked into AppPath/HTML the first time a table
                        // reaches this point, and clearing ht keeps later tables from unpacking
                        // them again.
                        if (ht.Count > 0 && Directory.Exists(tmppath))
                        {
                         string destpath=AppFramework.AppPath+"/HTML";
                         string[] zipfilenames = Directory.GetFiles(tmppath, "*.zip");
                         foreach(string zipfile in zipfilenames)
                         {

                             Zip.UnzipFiles(zipfile, destpath, true);
                         }
                        ht.Clear();
                        }
                         

                         
                        string[] keys = tabkey.Split(',');

                        //字段类型
                        Hashtable field = new Hashtable();

                        // Column types come from getFieldType on this connection, and every lookup
                        // below uses lower-cased names.
                        field = myes.getFieldType(tname);

                        if (field.Count == 0) { continue; }

                        ArrayList arroldnew = new ArrayList();

                        //插入变量
                        string insertsql = "insert into " + tname + "(";

                        string updatesql = "update " + tname + " set ";
                        // scriptsql collects INSERT and UPDATE text for tables without a relation
                        // entry and runs it as one batch after all rows are read. Tables with
                        // relations run each statement at once, because the new identities are
                        // needed.
                        StringBuilder scriptsql = new StringBuilder();

                        string[] myrelation = new string[0];
                        if (htrelation.Contains(tname))
                        {
                            Hashtable myht = htrelation[tname] as Hashtable;//获取值
                            foreach (System.Collections.DictionaryEntry d in myht)
                            {
                                string myfield = d.Value.ToString();//获取主键中需要传递的值
                                if (myfield.IndexOf(';') < 0)//没有大于0的
                                {
                                    break;
                                }
                                string[] myfields = myfield.Split(';');

                                if (myfields.Length <= 1)//小于1时跳出
                                {
                                    break;
                                }
                                myrelation = myfields;
                                break;
                            }
                        }
                        // When a last download time exists, only rows whose time column is at or
                        // after midnight of that day are read. For example, a stored time of 15:42
                        // becomes ">= that day 00:00:00", so that whole day is read again and
                        // matched by key.
                        string selsql="select * from "+tname;

                         //如果此处有时间条件的判断
                        string myszsql = !string.IsNullOrEmpty(_strLastTime) ? " where " + _strTimeFieldName + ">='" + Convert.ToDateTime(_strLastTime).ToString("yyyy-MM-dd 00:00:00") + "'" : "";


                        IDbCommand cmd1 = new System.Data.SQLite.SQLiteCommand(selsql+myszsql, cnSqlite);

                        rdSqlite = cmd1.ExecuteReader();

                        // A null reader counts as zero columns, and its loop is skipped.
                        int intdr = rdSqlite == null ? 0 : rdSqlite.FieldCount;

                        while (rdSqlite != null && rdSqlite.Read())
                        {
                            
                            string where = "";
                            for (int i = 0; i < keys.Length; i++)
                            {
                                string tmpkey = keys[i];
                                if (tmpkey.Trim() == "")
                                {

                                    continue;
                                }

                                where += (i > 0 ? " and " : " ") + tmpkey;

                                // Keys are looked up lower-cased. Datetime keys are read as raw
                                // text through GetReaderValueByName, and other keys by name
                                // through the reader indexer.
                                string myType = field[tmpkey.ToLower()].ToString().ToLower(); 
                                string myvalue = myType == "datetime" ?  GetReaderValueByName(rdSqlite, tmpkey, intdr,true,"4") : rdSqlite[tmpkey].ToString();
                                // An int32 or int64 key that htsure names for this table is
                                // handled like autoint32.
                                if (myType == "int32" || myType == "int64")
                                {
                                    if (htsure.ContainsKey(tname.ToLower()) && htsure[tname.ToLower()].ToString() == tmpkey.ToLower())
                                    {
                                        myType = "autoint32";
                                    }
                                }

                                // An unpromoted int64 key has no case of its own, so it falls to
                                // the default branch and is compared as quoted text.
                                switch (myType)
                                {
                                    case "autoint32":
                                        where += "=" + myvalue;
                                        break;
                                    case "autoint64":
                                        where += "=" + myvalue;
                                        break;
                                    case "int32":
                                        where += "=" + myvalue;
                                        break;
                                    case "int16":
                                        where += "=" + myvalue;
                                        break;
                                    case "datetime":
                                        // datatype "3" parses the text with to_date in the format
                                        // yyyy-mm-dd hh24:mi:ss, "0" wraps it in CDate, and every
                                        // other type compares against a quoted literal.
                                        if (datatype == "3")
                                        {
                                            where += "=to_date('" + myvalue + "','yyyy-mm-dd hh24:mi:ss')";
                                        }
                                        else if (datatype == "0") { where += "=CDate('" + myvalue + "')"; }
                                        else
                                        {
                                            where += "='" + myvalue + "'"; 
                                        }
                                        break;
                                    case "boolean":
                                        myvalue = myvalue.ToLower();
                                        where += myvalue == "true" || myvalue == "1" ? "<>0" : "=0";
                                        break;
                                    default:
                                        // Under datatype "3", an empty text key becomes a null
                                        // test; for example, code "" gives " code is null ".
                                        if (datatype == "3")
                                        {
                                            if (myvalue == "")
                                            {
                                                where += " is null ";
                                            }
                                            else
                                            {
                                                where += "='" + myvalue.Replace("'", "''") + "'";
                                            }
                                        }
                                        else
                                        {
                                            where += "='" + myvalue.Replace("'", "''") + "'";
                                        }
                                        break;
                                }
                            }

                            //检查是否有这条记录

                            myes.TranCommand.CommandText = "select count(*) from " + tname + (where == "" ? "" : " where " + where);
                            // An empty where counts the whole table, and that count is then
                            // ignored by the check below.
                            Object cntobject =  myes.TranCommand.ExecuteScalar();
                            int tmpkeyvalue = 0;
                            // Without a delflag column every row counts as "0"; the value "1"
                            // stops an insert.
                            string delflag = field.Contains(uploadInfo.delflag) ? rdSqlite[uploadInfo.delflag].ToString() : "0";
                            // An empty where, meaning no usable keys, always leads to insert.
                            // insertChildSqlite then builds its own match from every inserted
                            // column and skips rows that already exist.
                            if (cntobject == null || cntobject.ToString() == "0" || where == "")
                            {

                                if (delflag != "1")//判断是否删除节点
                                {

                                    // Without a relation entry, the returned list holds only the
                                    // INSERT text, which moves into scriptsql. An empty list means
                                    // the duplicate check found the row.
                                    arroldnew = insertChildSqlite(myes, rdSqlite, intdr, field, htrelation, arroldnew, tname, tmpkeyvalue, where, insertsql, datatype,htsure,myrelation.Length);//scriptsql为myrelation.Length=0时才使用
                                    if (myrelation.Length == 0 && arroldnew.Count > 0)//如果为空
                                    {
                                        scriptsql.Append(arroldnew[0]);
                                        arroldnew.Clear();
                                    }

                                }

                            }
                            else
                            {

                                //更新要加进入主键的值

                                int tmpkeyvalue2 = 0;
                                Object tmpindexvalue=null;
                                string mykeyvalue = "";
                                string myvalue = "";
                                // Unlike the XML route, the SET list uses bare column names for
                                // every database type.
                                for (int j = 0; j < intdr; j++)//更新字段
                                {
                                    string tmpfield = rdSqlite.GetName(j).ToLower();
                                    if (field.Contains(tmpfield))
                                    {
                                        string tmpthtype = field[tmpfield].ToString().ToLower();
                                        if (tmpthtype == "int32" || tmpthtype == "int64")//主键自增的判断
                                        {
                                            if (htsure.ContainsKey(tname.ToLower()) && htsure[tname.ToLower()].ToString() == tmpfield)
                                            {
                                                tmpthtype = "autoint32";
                                            }

                                        }
                                        if (tmpthtype == "autoint32" || tmpthtype == "autoint64")
                                        {

                                            // The auto key is parsed from its text form. The
                                            // stored key is looked up only when there is a
                                            // relation entry, because only then are keys remapped.
                                            tmpkeyvalue2 = System.Convert.ToInt32(rdSqlite.GetValue(j).ToString());
                                            mykeyvalue = tmpfield;
                                            //获取每张表下的原主键的值
                                            if (where != "" && myrelation.Length > 0)//如果有联动逻辑才判断
                                            {
                                                myes.TranCommand.CommandText =  "select " + mykeyvalue + " from " + tname + " where " + where;
                                                tmpindexvalue = myes.TranCommand.ExecuteScalar();
                                                if (tmpindexvalue != null)
                                                {
                                                    tmpkeyvalue = System.Convert.ToInt32(tmpindexvalue);

                                                    if (tmpkeyvalue2 > 0 && tmpkeyvalue > 0 && tmpkeyvalue != tmpkeyvalue2)
                                                    {//三者都满足时才记录

                                                        arroldnew.Add(tmpkeyvalue2.ToString() + "," + tmpkeyvalue);

                                                    }


                                                }
                                            }

                                        }
                                        else
                                        {
                                            string myreadvalue = "";
                                            try
                                            {
                                                myreadvalue = rdSqlite.GetValue(j).ToString();

                                            }
                                            catch
                                            {
                                                myreadvalue = rdSqlite.GetString(j);
                                            }


                                            if (tmpthtype == "datetime")
                                            {
                                                if (myreadvalue == "") { continue; }
                                                // The column named by Rule.straltertime is always
                                                // set to the current local time. Other dates are
                                                // parsed and rewritten as yyyy-MM-dd HH:mm:ss.
                                                string mytimevalue = tmpfield == Rule.straltertime ? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : System.Convert.ToDateTime(myreadvalue).ToString("yyyy-MM-dd HH:mm:ss");
                                                if (datatype == "3")
                                                {
                                                    myvalue += tmpfield + "=to_date('" + mytimevalue + "','yyyy-mm-dd hh24:mi:ss')";
                                                    
                                                }
                                                else
                                                { 
                                                    myvalue += tmpfield + "='" + mytimevalue + "'"; 
                                                }

                                            }
                                            else if (tmpthtype == "int32")
                                            {
                                                // Empty int32 and boolean values are skipped so the
                                                // column keeps its current value.
                                                if (myreadvalue == "") { continue; }
                                                myvalue += tmpfield + "=" + myreadvalue;
                                            }
                                            else if (tmpthtype == "boolean")
                                            {
                                                if (myreadvalue == "") { continue; }
                                                //数据库字段是不能为空的如mysql数据库
                                                myvalue += tmpfield + "=" + (myreadvalue.ToLower() == "true" || myreadvalue.ToLower() == "1" ? "1" : "0");

                                            }
                                            else
                                            {
                                                // Text is quoted with apostrophes doubled and then
                                                // trimmed.
                                                myvalue += tmpfield + "='" + myreadvalue.Replace("'", "''").Trim() + "'";


                                            }
                                            
                                            // As in the XML route, the comma follows the column
                                            // index, and the trailing comma is removed with
                                            // TrimEnd when the statement is built.
                                            if (j < intdr - 1)
                                            {
                                                myvalue += ",";
                                            }

                                        }

                                    }


                                }

                                // The cascade delete works as in setUnzipFileAndSql2: the parent
                                // value from part 2 deletes rows in each related table whose
                                // second part is non-empty.
                                if (myrelation.Length > 0)
                                {

                                    if (mykeyvalue.ToLower() != myrelation[2].ToLower())
                                    {
                                        //获取非自动的主键值
                                        myes.TranCommand.CommandText= "select " + myrelation[2] + " from " + tname + " where " + where;
                                        tmpindexvalue = myes.TranCommand.ExecuteScalar();
                                    }

                                    Hashtable mydeltables = htrelation[tname] as Hashtable;
                                    foreach (System.Collections.DictionaryEntry dtable in mydeltables)
                                    {


                                        if (tmpindexvalue != null)
                                        {


                                            string myValue = dtable.Value.ToString();
                                            string[] myValues = myValue.Split(';');
                                            if (!string.IsNullOrEmpty(myValues[1]))//需要联动删除时...
                                            {
                                                string strvalue = tmpindexvalue.ToString();
                                                if (myValues[1] == "2")//字符串时
                                                {
                                                    strvalue = "'" + strvalue + "'";
                                                }
                                                myes.TranCommand.CommandText = "delete from " + dtable.Key.ToString() + " where " + myrelation[0] + "=" + strvalue + ";";
                                                myes.TranCommand.ExecuteNonQuery();
                                            }

                                        }
                                    }
                                }

                                // With several matches and a delflag column, "0" updates unflagged
                                // rows, deletes flagged ones and inserts when nothing was updated.
                                // Any other value deletes flagged rows, then updates and inserts
                                // when nothing was updated. A single match is updated at once with
                                // a relation entry and queued in scriptsql without one.
                                int mycounts = int.Parse(cntobject.ToString());
                                if (mycounts > 1 && field.Contains(uploadInfo.delflag) && where != "")
                                {
                                    //判断是否删除节点
                                    if (delflag=="0")
                                    {

                                        myes.TranCommand.CommandText= updatesql + myvalue.TrimEnd(',') + " where " + where + " and delflag=0;";

                                        int icount = myes.TranCommand.ExecuteNonQuery();

                                        myes.TranCommand.CommandText="delete from " + tname + " where " + where + " and delflag<>0;";
                                        myes.TranCommand.ExecuteNonQuery();
                                        if (icount < 1)
                                        {                                           
                                            // where is non-empty here, so insertChildSqlite skips
                                            // its duplicate check and, without a relation entry,
                                            // always returns the INSERT text as element 0.
                                            arroldnew = insertChildSqlite(myes, rdSqlite, intdr, field, htrelation, arroldnew, tname, tmpkeyvalue, where, insertsql, datatype,htsure,myrelation.Length);//scriptsql为myrelation.Length=0才行
                                            if (myrelation.Length == 0)
                                            {
                                                scriptsql.Append(arroldnew[0]);
                                                arroldnew.Clear();
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        //先删除，再添加
                                        myes.TranCommand.CommandText="delete from " + tname + " where " + where + " and delflag<>0;";
                                        myes.TranCommand.ExecuteNonQuery();

                                        myes.TranCommand.CommandText= updatesql + myvalue.TrimEnd(',') + " where " + where;
                                        int icount = myes.TranCommand.ExecuteNonQuery();
                                        if (icount < 1)
                                        {
                                            //没有更新成功时插入                                            
                                            arroldnew = insertChildSqlite(myes, rdSqlite, intdr, field, htrelation, arroldnew, tname, tmpkeyvalue, where, insertsql, datatype,htsure,myrelation.Length);
                                            if (myrelation.Length == 0)
                                            {
                                                scriptsql.Append(arroldnew[0]);
                                                arroldnew.Clear();
                                            }
                                        }
                                    }
                                }
                                else if (myrelation.Length > 0)
                                {
                                    myes.TranCommand.CommandText= updatesql + myvalue.TrimEnd(',') + " where " + where;
                                    myes.TranCommand.ExecuteNonQuery();
                                }
                                else
                                {
                                    scriptsql.Append(updatesql + myvalue.TrimEnd(',') + " where " + where + ";");
                                }
                            }
                        }
                        // The reader is closed before the relation queries below open new readers
                        // on the same SQLite connection.
                        if (rdSqlite!=null && rdSqlite.IsClosed==false)
                        {
                            rdSqlite.Close();
                        }


                        // For relation tables, each recorded "file,central" pair rewrites the
                        // foreign key in the downloaded SQLite file, not in the central database.
                        // Related tables pick up the new keys only if they come later in tables.
                        if (htrelation.Contains(tname) && arroldnew.Count > 0 && myrelation.Length > 0)//关系型表
                        {
                            Hashtable mytables = htrelation[tname] as Hashtable;
                            StringBuilder updaterelvalue = new StringBuilder();
                            foreach (System.Collections.DictionaryEntry d in mytables)
                            {

                                string reltable = d.Key.ToString();
                                string myValue = d.Value.ToString();
                                string[] myValues = new string[0];
                                if (myValue.IndexOf(';') >= 0)
                                {
                                    myValues = myValue.Split(';');
                                    myValue = myValues[0];
                                }
                                for (int k = 0; k < arroldnew.Count; k++)
                                {
                                    string[] myData = arroldnew[k].ToString().Split(',');
                                    // For example, entry "pid;1;id;rid" with pair "3,7" selects
                                    // rid from the related table where pid=3. An empty part 3
                                    // selects the column id instead.
                                    string whernodes = "select " + (string.IsNullOrEmpty(myValues[3]) ? "id" : myValues[3]) + " from " + reltable + " where " + myValue + "=" + myData[0];

                                    //执行查询
                                    IDbCommand mycmd = new System.Data.SQLite.SQLiteCommand(whernodes, cnSqlite);
                                    IDataReader mdr = mycmd.ExecuteReader();
                                    if (mdr != null)
                                    {
                                      
                                        string Redesnames = "";
                                        while (mdr.Read())
                                        {
                                            Redesnames += mdr[0].ToString() + ",";

                                        }
                                        mdr.Close();

                                        Redesnames = Redesnames.TrimEnd(',');
                                        // All UPDATE texts are built before any of them runs, and
                                        // they select rows by id rather than by key. With pairs
                                        // 3,7 and 7,9, a row moved from 3 to 7 is therefore not
                                        // moved again to 9.
                                        updaterelvalue.Append("update " + reltable + " set " + myValue + "=" + myData[1] + " where " + (string.IsNullOrEmpty(myValues[3]) ? "id" : myValues[3]) + " in(" + Redesnames + ");");

                                    }
                                    


                                }
                                


                            }
                            // The updates run as one batch on the SQLite connection, outside the
                            // central transaction.
                            IDbCommand myupcmd = new System.Data.SQLite.SQLiteCommand(updaterelvalue.ToString(), cnSqlite);
                            myupcmd.ExecuteNonQuery();
                        }
                        else if (scriptsql.Length > 0)
                        {
                            // Queued statements run as one command text inside the transaction;
                            // each statement ends with ';'.
                            myes.TranCommand.CommandText=scriptsql.ToString();
                            myes.TranCommand.ExecuteNonQuery();
                        }


                        // The download time is stored inside the same transaction, so it persists
                        // only when the whole import commits. The next run then reads from
                        // midnight of this day.
                        myes.TranCommand.CommandText="update ehaipf_ctable set ehaipf_downtime='" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where tablename='" + tname + "'";
                        myes.TranCommand.ExecuteNonQuery();

                    }
                   

                }

                // Only "1" from CommitTransaction counts as success.
                string res = myes.CommitTransaction();
                if (res != "1")
                {
                    return "-1";
                }

            }
            catch (Exception er)
            {

                Ehailog.writeLog(er.StackTrace, er.ToString(), "Exception");
                // Unlike the XML route, a failure is rolled back and returned as "-1" without
                // showing a message box.
                myes.TranTrans.Rollback();
                return "-1";
            }
            finally
            {
                // Both connections are closed on every path, including the early "-1" returns
                // inside the try.
                if (myes.TranConnection.State != System.Data.ConnectionState.Closed)
                {
                    myes.TranConnection.Close();
                }
                if (cnSqlite != null && cnSqlite.State != System.Data.ConnectionState.Closed)
                {
                    cnSqlite.Close();
                }

            }

            return "1";

        }

        /// <summary>
        /// Builds an INSERT for the current SQLite row from columns that hskeytype knows. With
        /// intchild above zero and an auto column, it runs the insert and records "file,new" as
        /// insertChild does. Otherwise it runs nothing and leaves the INSERT text plus ";" as the
        /// list's only element.
        /// </summary>
        private ArrayList insertChildSqlite(AlritiaSQL es, System.Data.IDataReader drfrom, int intdr, System.Collections.Hashtable hskeytype, System.Collections.Hashtable hstable, ArrayList arroldnew, string tablename, int keyvalue,string keysql, string insertsql, string datatype,System.Collections.Hashtable hstableauto,int intchild)
        {
            // An empty keysql means the caller had no usable keys, so this method builds a match
            // of its own below.
            bool createkeysql = keysql == "" ? true : false;

            string askfield = "";
            string avaluesfield = " values(";
            bool isauto = false;


            for (int m = 0; m < intdr; m++)
            {
                string tmpfield = drfrom.GetName(m).ToLower();
                if (!hskeytype.Contains(tmpfield))
                {
                    continue;
                }
                string mytype = hskeytype[tmpfield].ToString().ToLower();
                // isauto is set only through this hstableauto promotion. A column already typed
                // autoint32 or autoint64 is still left out of the insert, but it does not trigger
                // identity read-back.
                if (mytype == "int32" || mytype == "int64")//主键自增的判断
                {
                    if (hstableauto.ContainsKey(tablename.ToLower()))
                    {
                        if(hstableauto[tablename.ToLower()].ToString() ==tmpfield )
                        {
                            mytype = "autoint32";
                            isauto = true;
                        }
                        
                    }

                }
                string tmpvalue = "";
                try
                {
                     tmpvalue = drfrom.GetValue(m).ToString();

                }
                catch
                {
                    tmpvalue = drfrom.GetString(m);
                }
                if (mytype == "autoint32" || mytype =="autoint64")
                {
                    if(hstable.Contains(tablename))
                    {
                        // The file's key is kept as keyvalue only when hstable lists the table,
                        // because the key is needed only for remapping there.
                        keyvalue=System.Convert.ToInt32(tmpvalue);
                    }
                }
                else
                {
                    if (mytype == "datetime")
                    {
                        //判断时间类型是否为空或正确格式
                        if (tmpvalue == "")
                        {
                            continue;
                        }
                        // As in updates, the Rule.straltertime column is stamped with the current
                        // time, and other dates are reformatted.
                        string mydtvalue = tmpfield == Rule.straltertime ? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : System.Convert.ToDateTime(tmpvalue).ToString("yyyy-MM-dd HH:mm:ss");
                        if (datatype == "3")
                        {
                            avaluesfield += "to_date('" + mydtvalue + "','yyyy-mm-dd hh24:mi:ss')";
                            
                        }
                        else
                            { avaluesfield +="'" + mydtvalue +"'" ; } 
                    }
                    else if (mytype == "int32" || mytype == "int16")
                    {
                        
                        //判断类型是否为空                       
                            if (tmpvalue == "")
                            {
                                continue;
                            }
                            avaluesfield += tmpvalue;
                        
                    }
                    else if (mytype == "boolean")
                    {
                        //判断类型是否为空
                        if (tmpvalue == "")
                        {
                            continue;
                        }
                        avaluesfield += tmpvalue.ToLower() == "true" || tmpvalue.ToLower() == "1" ? "1" : "0";
                    }
                    else 
                    {

                        // Text is escaped but, unlike in updates, not trimmed.
                        avaluesfield = avaluesfield + "'" + tmpvalue.Replace("'", "''") + "'";
                        
                    }


                    // Column names are bare for datatype "3" and "1" and bracketed for all others.
                    if (datatype == "3" || datatype == "1")
                    {
                        askfield += tmpfield;
                    }
                    else
                    {
                        askfield = askfield + "[" + tmpfield + "]";
                    }

                    if (createkeysql)
                    {
                        // Every inserted column joins the match, not only key columns; for
                        // example, name A and qty 5 give " name='A' and qty=5". Dates use the
                        // unformatted text, booleans the raw text, and int16 falls to the quoted
                        // default.
                        keysql = keysql + (keysql != "" ? " and " : " ") + tmpfield + "=";
                        switch (mytype)
                        {
                            case "autoint32":
                                break;
                            case "int32":
                                keysql += tmpvalue;
                                break;
                            case "datetime":
                                if (datatype == "3")
                                {
                                    keysql = keysql + "to_date('" + tmpvalue + "','yyyy-mm-dd hh24:mi:ss')";
                                }
                                else if(datatype == "0")
                                { keysql = keysql + "CDate('" + tmpvalue + "')"; }
                                else { keysql = keysql + "'" + tmpvalue + "'"; }
                                break;
                            case "boolean":
                                keysql += tmpvalue;
                                break;
                            default:
                                if (datatype == "3")
                                {

                                    if (tmpvalue == "")
                                    {
                                        // Under datatype "3", an empty value replaces the trailing
                                        // "=" with a null test; for example, " code=" becomes "
                                        // code is null ".
                                        keysql = keysql.Substring(0, keysql.Length - 1) + " is null ";
                                    }
                                    else
                                    {
                                        keysql = keysql + "'" + tmpvalue.Replace("'", "''") + "'";
 
                                    }
                                }
                                else
                                { keysql = keysql + "'" + tmpvalue.Replace("'", "''") + "'"; }
                                break;
                        }
                    }


                    // The separator follows the column index, so trailing commas from skipped last
                    // columns are trimmed when the statement is built.
                    if (m < intdr - 1)
                    {
                        askfield += ",";
                        avaluesfield += ",";
                    }
                }
            }


            if (createkeysql)
            {
                es.TranCommand.CommandText="select count(*) from " + tablename + " where " + keysql;
                Object cntobject =  es.TranCommand.ExecuteScalar();
                // An existing matching row skips the insert, and the list is returned as passed.
                if (cntobject != null && int.Parse(cntobject.ToString()) > 0)
                {
                    return arroldnew;
                }
            }


            string sql = insertsql + askfield.TrimEnd(',') + ")" + avaluesfield.TrimEnd(',') + ")";
            // The identity is read back only for a caller with a relation entry (intchild above
            // zero) and an auto column found through hstableauto. The per-type query matches the
            // one in insertChild.
            if(intchild>0 && isauto==true)
            {
                if (es.curdatatype == "1")
                {
                    sql = sql.Trim(';') + ";select @@IDENTITY AS LastOrderId;";
                }
                else if (es.curdatatype == "3")
                {
                    sql = sql.Trim(';') + ";select S_" + tablename + ".currval from dual;";
                }
                else if (es.curdatatype == "4")
                {
                    sql = sql.Trim(';') + ";select last_insert_rowid() AS LastOrderId;";
                }
                else if (es.curdatatype == "5")
                {
                    sql = sql.Trim(';') + ";select lastval();";
                }

                Ehailog.writeLog("UpData", sql, "1");

                es.TranCommand.CommandText= sql;

                int kvalue = 0;
                if (es.curdatatype == "0" || es.curdatatype == "2")
                {
                    es.TranCommand.CommandText= sql;
                    es.TranCommand.ExecuteNonQuery();
                    es.TranCommand.CommandText="select @@IDENTITY AS LastOrderId;";
                    kvalue = System.Convert.ToInt32(es.TranCommand.ExecuteScalar());
                }
                else
                {
                    kvalue = System.Convert.ToInt32(es.TranCommand.ExecuteScalar());
                }
                if (kvalue > 0 && keyvalue > 0 && keyvalue != kvalue)
                {
                    arroldnew.Add(keyvalue + "," + kvalue);
                }
            }
            else
            {
                //非关系型父表时,先清空再放入插入语句
                arroldnew.Clear();
                // Any earlier contents of the list are dropped here, and the caller takes element
                // 0 into its batch.
                arroldnew.Add(sql+";");
                
            }
           


            // The returned list is the same object that was passed in, so the caller's
            // reassignment only confirms the in-place changes.
            return arroldnew;
        }

     

        #endregion

    }
}
