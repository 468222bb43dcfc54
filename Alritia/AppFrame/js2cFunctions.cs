/*
 * Static entry points that the page script calls in the desktop host: window control, config
 * reads, help, connectivity checks, request forwarding, data upload, download and export, and exit
 * or upgrade. Much of the behavior depends on app settings: iszipdb, read once into isxipdb,
 * decides how exit and upgrade treat the database. isuddataing decides whether ehaiajax answers
 * locally through BSEntry, forwards to the server, or does both. isConnect is the shared
 * connectivity test that ehaiajax, downfile and upData use before going to the network. Downloads
 * and uploads use download and requestUpload objects, whose handlers on the shared AppFramework
 * report back to the page by rfindex.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Data;
using System.IO;
using System.Configuration;
using System.Web;
using Alritia.Util;
using System.Text.RegularExpressions;
using System.Collections;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 提供给js脚本调用的接口函数
    /// </summary>
     public static class js2cFunctions
    {
        public static string formName;
        //退出系统
        public static void systemExit(string issave)
        {
            // With isxipdb "0" the app exits at once without touching the database. Otherwise
            // issave chooses the path: "0" discards, "1" saves and waits one second before
            // exiting, and "2" or "3" are handed to AppSystem.systemExit. Any other value does
            // nothing.
            if (isxipdb == "0")
            {
               AppFramework.instance().Visible = false;
                AppFramework.instance().contextMenu.Close();
                Application.Exit();
                return;
            }
           if (issave == "0")
           {
               DomDataBase.instance().NotSave();
               AppFramework.instance().contextMenu.Close();
               Application.Exit();
           }
           if (issave == "1")
           {
               DomDataBase.instance().SaveAllAndExit();
               AppFramework.instance().contextMenu.Close();
               System.Threading.Thread.Sleep(1000);
               Application.Exit();
           }
           if (issave == "2" || issave == "3")
           {
               //不保存或保存并备份历史数据后退出
               Alritia.Sylenex.AppSystem.systemExit(issave);
           }
        }

        //鼠标移动事件
        public static void mouseMove()
        {
            AppFramework.instance().mouseMove();
        }

        //鼠标按下事件
        public static void mouseDown(string str)
        {
            // str must contain the Sp.s4 separator. The first and second parts are passed on, and
            // with no separator, index 1 throws.
            AppFramework.instance().mouseDown(str.Split(new string[] { Sp.s4 }, StringSplitOptions.None)[0], str.Split(new string[] { Sp.s4 }, StringSplitOptions.None)[1]);
        }

        //鼠标滑起事件
        public static void mouseUp()
        {
            AppFramework.instance().mouseUp();
        }

        //放大窗口
        public static void maxForm()
        {
            AppFramework.instance().maxForm();
        }

        //缩写窗口
        public static void mixForm()
        {
            AppFramework.instance().mixForm();
        }

        //显示web组件
        public static void showWeb()
        {
            AppFramework.instance().reShow();
            AppFramework.instance().fwBottom.Visible = true;
        }

        /// <summary>
        /// 获取系统名称
        /// </summary>
        /// <returns></returns>
        public static string getSoftName()
        {
            return Configxml.getSoftName();
        }


        public static string getAppname()
        {
            return AppFramework.AppName;
        }

        //获取系统版本号
        public static string getVerNo()
        {
          return Application.ProductVersion;
        }
        //获取系统皮肤
        public static string getSkininfo()
        {
            return Configxml.getSkininfo();
        }
        //设置系统皮肤
        public static void setSkininfo(string ty)
        {
            Configxml.setSkininfo(ty);
        }

        //获取系统当前路径
        public static string getApppath()
        {
          // Backslashes become forward slashes and a trailing slash is added, so script can append
          // relative paths directly.
          return AppFramework.AppPath.Replace("\\","/") + "/";
        }       
       /// <summary>
       /// 调用help文档
       /// </summary>
       /// <param name="file"></param>
        public static void showhelp(string file)
        {
            // The help path is resolved inside the app folder after every "../" is removed, so
            // "a/../../x.chm" becomes "a/x.chm". A path that still resolves outside the folder is
            // dropped without any message.
            string basePath = Path.GetFullPath(getApppath());
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            file = Path.GetFullPath(basePath + file.Replace("../", ""));
            if (!file.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // Any extension containing "chm" opens in the help viewer; any other file is started
            // through the shell's default handler.
            if (Path.GetExtension(file).IndexOf("chm") >= 0)
            {
                Help.ShowHelp(AppFramework.instance(),file );
            }
            else
            {
                Process.Start(file);
            }
        }
        //获取当前省级首页
        /// <summary>
        /// 获得省级首页的地址
        /// </summary>
        /// <returns></returns>
        public static string getIndexHtml()
        {
            // The local index page is prefixed with "../". The HttpIndex address replaces it only
            // when it is set, is not about:blank, and CheckUrlIsExists reports it reachable.
            string htmlfile = "../" + Configxml.getHTMLsByID("Index").Replace("\\",@"/");
            string httpindexhtml = Configxml.getHTMLsByID("HttpIndex").Replace("\\",@"/");
            if (httpindexhtml != "about:blank" && httpindexhtml != "")
            {
                //判断网址是否可用
                string isIndex = CheckUrlIsExists(httpindexhtml);
                if (isIndex == "1")
                {
                    htmlfile = httpindexhtml;
                }
            }
            return htmlfile;
        }
        //检测服务器是否可用
        public static string CheckUrlIsExists(string url)
        {
            HttpWebResponse my = null;

            HttpWebRequest httpWebRequest = null;

            try
            {
                // The timeout comes from Ping.GTimeOut. A malformed URL makes WebRequest.Create
                // throw an exception that this method does not catch.
                httpWebRequest = (System.Net.HttpWebRequest)WebRequest.Create(url);httpWebRequest.Timeout = Ping.GTimeOut;
                //获得响应

                my = (HttpWebResponse)httpWebRequest.GetResponse();
                // Only a status description of "ok" in any case counts as reachable. Error
                // statuses throw from GetResponse and land in the catch below.
                if (my.StatusDescription.ToString().ToLower() == "ok")
                {
                    return "1";
                }
            }
            catch (WebException wex)
            {
             // A TLS trust failure shows the server answered, so it counts as reachable. Every
             // other WebException gives "0".
             if (wex.Status.ToString() == "TrustFailure")//对可信任的失败请求异常，意思要访问的服务器抛出信任失败。
                  {
                      return "1";
                  }  
                return "0";
            }
            finally
            {
                if (my != null)
                {
                    my.Close();
                }
                my = null;
                httpWebRequest = null;
            }
            return "0";
        }

        /// <summary>
        /// 连接判断
        /// </summary>
        public static string isConnect()
        {
            // isPingConnect "0" turns the check off and always reports connected; a missing
            // setting does not.
            if (ConfigurationManager.AppSettings["isPingConnect"] == "0")
            {
                return "1";
            }
            string urlstr ="";
            //从配置文件中读出服务器路径
            urlstr = AppFramework.AppServer;
            // With no server configured, the app is reported offline without any request.
            if (urlstr.Trim() == "")
            {
                return "0";
            }
            urlstr = urlstr.ToLower();
            urlstr = urlstr.TrimEnd('/');
            if (urlstr.Replace("http://", "").Replace("https://","").IndexOf("localhost") == 0)
            {
                return "1";
            }
            return CheckUrlIsExists(urlstr);
        }

        /// <summary>
        /// 获取服务器路径
        /// </summary>
        /// <returns></returns>
        public static string getserverAddress()
        {
            return AppFramework.AppServer;
        }
        public static string getMaxFullScreen()
        {
            // Returns the raw setting, which is null when the key is absent.
            return System.Configuration.ConfigurationManager.AppSettings["MaxFullScreen"];
        }
        public static string getisxipdb()
        {
            return isxipdb;
        }

        /// <summary>
        /// 系统升级
        /// </summary>
        /// <param name="isload">判断是否请求服务器获取升级文件，1：请求</param>
        public static string confirmupgrade(string isload)
        {

            string fname;
            string pagestr;
            // With isload "1", asks the server for the upgrade file. An empty or "-1" reply is
            // returned to the script and stops the upgrade. Otherwise the URL-decoded reply is
            // split on SplitChar and its third field becomes upgradeserverfile; a reply with fewer
            // than three fields throws.
            if (isload == "1")
            {
                string type = ConfigurationManager.AppSettings["upgradeserverpath"];
                fname = "g.asmx?uid=" + uploadInfo.cuserid + "&vn=" + Application.ProductVersion + "&type=" + (String.IsNullOrEmpty(type) ? "" : type);
                requestClass hc1 = new requestClass();
                //请求服务器升级网页
                pagestr = hc1.requestMethod(fname);
                if (pagestr != "" && pagestr != "-1")
                {
                    pagestr = HttpUtility.UrlDecode(pagestr);
                    string[] tmps1 = pagestr.Split(AlritiaGlobal.SplitChar);
                    //赋值服务器上新版的exe文件
                    AppFramework.upgradeserverfile = tmps1[2];
                }
                else
                {
                    return pagestr;
                }
            }
            // With a packed database, the data is saved before the updater starts.
            if (isxipdb == "1")
            {
                //保存和重写数据库
                DomDataBase.instance().SaveAllAndExit();
            }
            string upgradeexe = ConfigurationManager.AppSettings["upgradeexe"];
            AppFramework.instance().contextMenu.Close();
            // Starts the upgradeexe program with the server address plus the upgrade file name.
            // When isload is not "1", whatever upgradeserverfile already holds is used.
            Process.Start(AppFramework.AppPath + "/" + upgradeexe, getserverAddress() + "/" + AppFramework.upgradeserverfile);
            Thread.Sleep(1000);
            Application.Exit();
            return "1";
        }
        /// <summary>
        /// Read once when the class is initialized, and then shared by systemExit, confirmupgrade
        /// and getisxipdb.
        /// </summary>
        public static string isxipdb = System.Configuration.ConfigurationManager.AppSettings["iszipdb"];

        #region 客户端和服务端的交互模块

        //Ajax以同步方式将来自服务端的信息返回到page网页内存
        public static string ehaiajax(string arrfrm, string url, string data, string rfindex)
        {
            // With isuddataing "-1" and no connection, BSEntry answers locally without writing
            // (false). A reply starting with "[" or with an empty first field is returned as is.
            // Otherwise the first field is used as an id in a JSON message asking the user to
            // connect.
            string isuddataing = ConfigurationManager.AppSettings["isuddataing"];
            string isCon = js2cFunctions.isConnect();
            if (isuddataing == "-1" && isCon == "0")
            {
                char SplitChar = AlritiaGlobal.SplitChar;
                string resultStr = BSEntry.Entry(url, data, rfindex, false);
                string uuid = resultStr.StartsWith("[") ? "" : resultStr.Split(SplitChar)[0];
                if (uuid == "")
                {
                    return resultStr;
                }
                else
                {
                    return "[{\"id\":\"" + uuid + "\",\"ct\":\" 请先联网后重试！\"}]";
                }
            }
            //客户端服务器，获取服务端地址。
            string casreqtype = ConfigurationManager.AppSettings["ANEREQTYPE"];
            // When ANEREQTYPE is unset, checkversion runs first, and any non-empty message it
            // returns ends the request.
            if (String.IsNullOrEmpty(casreqtype))
            {
                //授权
                string iscc = checkversion();
                if (iscc != "")
                {
                    return iscc;
                }
            }
            // The request parameters are parsed from data. They are parsed from url instead when
            // data is empty, or when data has no "?" but url does.
            Hashtable requesttable = BSEntry.getHsreqContent(data != "" ? ((data.IndexOf("?") < 0 && url.IndexOf("?") >= 0) ? url : data) : url);
            string rurl = requesttable["serverurl"] == null ? "" : requesttable["serverurl"].ToString().Trim();
            // With no serverurl parameter and either isuddataing "0" or no connection, BSEntry
            // handles the request locally with writing on. Otherwise it falls through, and
            // requestClass is built with an empty base address.
            if (rurl == "")
            {
                if (isuddataing == "0" || isCon == "0")
                {
                    return BSEntry.Entry(url, data, rfindex, true);
                }
            }
            requestClass hc1 = new requestClass(HttpUtility.UrlDecode(rurl));
            // cs=1 is appended unless already present, so "a.aspx" becomes "a.aspx?cs=1" and
            // "a.aspx?x=1" becomes "a.aspx?x=1&cs=1".
            url = url.IndexOf("cs=1") >= 0 ? url : (url.IndexOf("?") >= 0 ? (url + "&cs=1") : (url + "?cs=1"));
            string resultstr = "";
            // An empty data string means GET; otherwise the data is POSTed with rfindex.
            if (data == "")
            {
                //GET请求服务器
                resultstr = hc1.requestMethod(url);
            }
            else
            {
                //POST请求服务器
                resultstr = hc1.requestMethod(url, data, rfindex);
            }
            // Matches URLs made of optional dots and slashes, one letter from the set, then .aspx
            // or .ascx and a "?", such as "../x.aspx?a=1". Matching requests skip the local sync
            // below.
            string pat = @"^[./]*[abcdpxszf][.]as[pc]x[?]";
            Regex r = new Regex(pat, RegexOptions.IgnoreCase);
            if (!r.IsMatch(url) && isuddataing == "1")
            {
                // With isuddataing "1", a "-1" reply is taken as a lost connection: the frame is
                // told, and BSEntry answers locally with writing on.
                if (resultstr == "-1")
                {
                    AppFramework.instance().checkConnect("0");
                    return BSEntry.Entry(url, data, rfindex, true);
                }
                // BSEntry first runs without writing to learn the handler name in the second
                // field. If isCsHandle accepts that name, Login goes to Rule.LoginRule, and any
                // other handler reruns BSEntry with writing on. The server reply is returned in
                // every case.
                string resultStr = BSEntry.Entry(url, data, rfindex, false);
                char SplitChar = AlritiaGlobal.SplitChar;
                string[] resattr = resultStr.Split(SplitChar);
                if (resattr.Length < 2)
                {
                    return resultstr;
                }
                if (BSEntry.isCsHandle(resattr[1]))
                {
                    if (resattr[1] == "Login")
                    {
                        if (data != "")
                        {
                            url = data;
                        }
                        Rule.LoginRule(resattr, false, requesttable);
                    }
                    else
                    {
                        BSEntry.Entry(url, data, rfindex, true);
                    }
                }
            }
            // isuddataing "-1" reaches this point only when online. A Login reply with neither
            // "wrong" nor "error" in it is stored through Rule.SetLoginInfo.
            if (isuddataing == "-1")
            {
                string resultStr = BSEntry.Entry(url, data, rfindex, false);
                char SplitChar = AlritiaGlobal.SplitChar;
                string[] resattr = resultStr.Split(SplitChar);
                if (resattr.Length > 1 && resattr[1] == "Login")
                {
                    if (resultstr.IndexOf("wrong") < 0 && resultstr.IndexOf("error") < 0)
                    {
                        Rule.SetLoginInfo(resattr, resultstr);
                    }
                }
            }
            return resultstr;
        }

        //下载文件。
        public static void downfile(string url, string rfindex, string isSaveAs)
        {
            downfile(url, rfindex, isSaveAs, "");
        }


        //下载文件，isSaveAs 是否让用户另书存文件  3--第三方plug文件
        public static void downfile(string url, string rfindex, string isSaveAs,string cfile)
        {

            // filename stays cfile unless the verification-code case below replaces it with a path
            // under Html.
            download dl = new download();
            string strpath = AppFramework.AppPath;
            string filename = cfile;
            string isdataing = ConfigurationManager.AppSettings["isuddataing"];

            //将对验证码的请求直接在客户端处理，不向服务端请求。
            if (isdataing == "-1" && url.IndexOf("validateno") >= 0)
            {
                dl.Rfindex = rfindex;
                AppFramework.instance().obj_DownloadFileBlock(dl, null);
                return;
            }

            string isCon = js2cFunctions.isConnect();
            // For plug-in downloads of a code image (either spelling of the name), the target
            // moves under Html. Offline, or with isuddataing "0", a new local code is made through
            // vallidat and the request completes at once.
            if (isSaveAs == "3")
            {
                if (url.IndexOf("vallidatno") >= 0 || url.IndexOf("validateno") >= 0)
                {
                    strpath += "\\Html\\";
                    url = url.Replace("../", "");
                    filename = strpath + url;//验证码的存储位置
                    //网络不存在或者是本次登录记录
                    if (isdataing == "0" || isCon == "0")
                    {
                        //处理验证码
                        new vallidat("");
                        dl.Rfindex = rfindex;
                        AppFramework.instance().obj_DownloadFileBlock(dl, null);
                        return;
                    }
                }
            }
            //如果路径不存在则创建他
            if (!Directory.Exists(strpath))
            {
                Directory.CreateDirectory(strpath);
            }
            // Only a connected state starts the download, and its completion goes to
            // obj_DownloadFileBlock.
            if (isCon == "1")
            {
                dl.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadFileBlock);
                dl.requestDownload(url, filename, rfindex, "");
            }
            else
            {
                ///网络不存在
                //如果下载第三方的插件，且包含了验证码图片
                if (isSaveAs == "3")
                {
                    //且是验证码图片，那么直接返回空白到客户端去
                    if (url.IndexOf("vallidatno") >= 0 || url.IndexOf("validateno") >= 0)
                    {
                        //处理验证码
                        new vallidat("");
                        dl.Rfindex = rfindex;
                        AppFramework.instance().obj_DownloadFileBlock(dl, null);
                    }
                }
            }
        }


        /// <summary>
        /// 设置System.Net.CookieContainer
        /// </summary>
        /// <param name="cc">要设置的System.Net.CookieContainer</param>
        /// <param name="URL">Cookie所在的url，将按URL设置Cookie作用域</param>
        public static void SetCC(CookieContainer cc, string URL)

        {
            // Reads the cookies cc holds for URL, joins them as name=value pairs with ';' (cookies
            // a=1 and b=2 give "a=1;b=2"), then splits that text and writes each value back onto
            // the cookie with the same name.
            CookieCollection cookie = cc.GetCookies(new Uri(URL));
            string cookiestring = "";
            for (int i = 0; i < cookie.Count; i++)
            {
                if (cookiestring == "")
                {
                    cookiestring += cookie[i].Name + "=" + cookie[i].Value;
                }
                else
                {
                    cookiestring += ";" + cookie[i].Name + "=" + cookie[i].Value;
                }
            }
            string[] stringCookie = cookiestring.Split(';');
            // With no cookies the inner loop never runs, so the single empty part from Split is
            // never parsed.
            for (int i = 0; i < stringCookie.Length; i++)
            {
                for (int j = 0; j < cookie.Count; j++)
                {
                    if (cookie[j].Name == stringCookie[i].Substring(0, stringCookie[i].IndexOf("=")))
                        cookie[j].Value = stringCookie[i].Substring(stringCookie[i].IndexOf("=") + 1);
                }
            }

        }

        //下载数据库文件
        public static void downZipData(string dir, string rfindex)
        {
            downZipData(dir, rfindex, "", "", "");
        }

        //指定服务器的路径和连接字符
        public static void downZipData(string dir, string rfindex, string spath, string constring, string datatype)
        {
            // Each call downloads into a fresh downtemp folder named by a GUID in 32 hex digits
            // without dashes, saved as data.zip. Completion goes to obj_DownloadZipFileComplete,
            // and uid and dir are sent as extra form data.
            download download = new download();
            download.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadZipFileComplete);
            Guid guid = System.Guid.NewGuid();
            string strfilepath = AppFramework.AppPath + "\\downtemp\\" + guid.ToString("n");
            if (!Directory.Exists(strfilepath))
            {
                Directory.CreateDirectory(strfilepath);
            }
            uploadInfo uploadObj = new uploadInfo();
            download.requestDownload("z.aspx?Modal=ALL&cs=1&spath=" + spath + "&constring=" + constring + "&datatype=" + datatype, strfilepath + "\\data.zip", rfindex, uploadObj.getZipUserInfoByDir(dir));
        }

        //更新数据库
        public static void upData(string index, string rfindex, string upfile, string where, string dtype1, string spath, string constring, string datatype, string csspath, string csconstring, string csdatatype)
        {
            // When offline, the page gets a noconnect status through UploadShow and nothing is
            // sent.
            if (isConnect() == "0")
            {
                AppFramework.instance().UploadShow("{\"status\":\"noconnect\"}", rfindex, true, "2");
                return;
            }
            string upLoadFile = "";
            // When upfile is not an existing file, setUpSql builds the upload file from index and
            // where. A result of "" reports Error, and "0" reports Empty.
            if (!File.Exists(upfile))
            {
                upLoadFile = upDataClass.setUpSql(index, false, where, csconstring, csspath);
                if (upLoadFile == "")
                {
                    AppFramework.instance().UploadShow("{\"status\":\"Error\"}", rfindex, true, "2");
                    return;
                }
                else if (upLoadFile == "0")
                {
                    AppFramework.instance().UploadShow("{\"status\":\"Empty\"}", rfindex, true, "2");
                    return;
                }
            }
            else
            {
                upLoadFile = upfile;
                // An existing file is used as given. With ismd5file "1", a CompareEncodeZipFile
                // result of 0 reports Md5Error and stops the upload.
                if (ConfigurationManager.AppSettings["ismd5file"] == "1")
                {
                    MD5Verify md5 = new MD5Verify();
                    int iis = md5.CompareEncodeZipFile(upLoadFile);
                    if (iis == 0)
                    {
                        AppFramework.instance().UploadShow("{\"status\":\"Md5Error\"}", rfindex, true, "2");
                        return;
                    }
                }
            }
            // Upload type is dtype1 when set, else upfile itself when it is one character long,
            // else "2". For example, upfile "1", which is not a file, gives type "1".
            string dtype = String.IsNullOrEmpty(dtype1) ? (upfile.Length == 1 ? upfile : "2") : dtype1; //pc 默认上传
            Guid guid = System.Guid.NewGuid();
            string uploadpath = "c.aspx?Modal=A&cs=1&uploadId=" + guid.ToString("n") + "&spath=" + spath + "&constring=" + constring + "&datatype=" + datatype + "";
            requestUpload ru = new requestUpload(AppFramework.instance(), new DeUploadShow(AppFramework.instance().UploadShow), uploadpath, upLoadFile, rfindex, dtype, spath, constring, datatype);
            ru.index = index;
            // The upload runs on a background thread, so it does not keep the process alive, and
            // it reports through the UploadShow delegate.
            Thread uploadThread = new Thread(new ThreadStart(ru.Run));
            uploadThread.IsBackground = true;
            //以非界面线程运行
            uploadThread.Start();
        }

        //更新数据库
        public static void upData(string index, string rfindex, string upfile)
        {
            // The short overloads pass "" for every omitted argument.
            upData(index, rfindex, upfile, "", "", "", "", "", "", "", "");
        }
        public static void upData(string index, string rfindex, string upfile, string where, string dtype1)
        {
            upData(index, rfindex, upfile, where, dtype1, "", "", "", "", "", "");
        }
        public static void upData(string index, string rfindex, string upfile, string where)
        {
            upData(index, rfindex, upfile, where, "", "", "", "", "", "", "");
        }

        //下载数据库
        public static void downData(string surl, string rfindex)
        {
            downData(surl, rfindex, "","","","","","","");
        }

        public static void downData(string surl, string rfindex, string onlydown)
        {
            downData(surl, rfindex, onlydown, "", "", "", "", "", "");
        }

        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="surl">下载数据的url</param>
        /// <param name="rfindex">rfindex请求方法id</param>
        /// <param name="onlydown">是否下载后进行数据导入动作</param>
        /// <param name="spath">服务端数据库启动目录</param>
        /// <param name="constring">服务端连接字符串</param>
        /// <param name="datatype">服务端数据库类型</param>
        /// <param name="csspath">客户端数据库启动目录</param>
        /// <param name="csconstring">客户端连接字符串</param>
        /// <param name="csdatatype">客户端数据库类型</param>
        public static void downData(string surl, string rfindex, string onlydown, string spath, string constring, string datatype, string csspath, string csconstring, string csdatatype)
        {
            // onlydown chooses the handler and target. "2" (export handler) and "1" (block
            // handler) save a .db named by a timestamp to ten-thousandths of a second under the
            // user's ServerDownData folder. "3" saves a timestamped .zip directly in
            // ServerDownData. Any other value saves data.db in a new GUID folder under downtemp.
            download download = new download(spath, constring, datatype, csspath,csconstring,csdatatype);
            string strfilepath = "";
            string dbfile = "";
            if (onlydown == "2")
            {
                download.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadFileBlockExport);
                strfilepath = AppFramework.AppPath + "\\Data\\ServerDownData\\" + uploadInfo.instance().Username;
                dbfile = System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".db";
            }
            else if (onlydown == "1")
            {
                download.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadFileBlock);
                strfilepath = AppFramework.AppPath + @"/Data/ServerDownData/" + uploadInfo.instance().Username;
                dbfile = System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".db";
            }
            else if (onlydown == "3")
            {
                download.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadFileBlock3);
                strfilepath = AppFramework.AppPath + @"/Data/ServerDownData";
                dbfile = System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".zip";
            }
            else
            {
                download.DownloadFileComplete += new EventHandler(AppFramework.instance().obj_DownloadFileComplete);
                Guid guid = System.Guid.NewGuid();
                strfilepath = AppFramework.AppPath + "\\downtemp\\" + guid.ToString("n");
                dbfile = "data.db";
            }
            if (!Directory.Exists(strfilepath))
            {
                Directory.CreateDirectory(strfilepath);
            }
            uploadInfo uploadObj = new uploadInfo();
            // The session user and surl are sent as uid and index form fields.
            download.requestDownload("x.aspx?Modal=ALL&cs=1&spath=" + spath + "&constring=" + constring + "&datatype=" + datatype, strfilepath + "\\" + dbfile, rfindex, uploadObj.getUserInfoByIndex(surl));
        }

        //导出数据
        public static string exportData(string index, string swhere, string connkey, string spath)
        {
            // setUpSql returns "" on failure and "0" when there is nothing to export; these map to
            // "-1" and "0". Otherwise the built file is copied, overwriting, to the place the user
            // picks, and "1" is returned even if the dialog is cancelled.
            string upLoadFile = upDataClass.setUpSql(index, true, swhere, connkey, spath);
            if (upLoadFile == "")
            {
                return "-1";
            }
            else if (upLoadFile == "0")
            {
                return "0";
            }
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.FileName = Path.GetFileName(upLoadFile);
            saveFileDialog1.Filter = "数据库文件 (*.db)|*.db";
            saveFileDialog1.Title = "导出用户数据";
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.AddExtension = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                System.IO.File.Copy(upLoadFile, saveFileDialog1.FileName, true);
            }
            return "1";
        }

        //导入数据
        public static void importData(string filename, string rfindex)
        {
            importThread importobj = new importThread(AppFramework.instance(), new DeFrameImport(AppFramework.instance().ImportEvent), filename, rfindex);
            importobj.importData();
        }

        //获取数据库的下载列表
        public static string getHisExportData(string index, string jsfunc)
        {
            int hisRowNum = 15;
            string file = AppFramework.AppPath + "\\Data\\updata\\" + index + "\\";
            if (!Directory.Exists(file))
            {
                return "";
            }
            else
            {
                string[] filenames = Directory.GetFiles(file, "*.db");
                string str = "";
                if (filenames.Length > 0)
                {
                    Array.Reverse(filenames);
                    int i = 0;
                    foreach (string fs in filenames)
                    {
                        if (i < hisRowNum)
                        {
                            str += fs.Replace(@"\", "/") + "|";
                            i++;
                        }
                    }
                }
                return str;
            }
        }
        //导出文件
        public static string exportFile(string filename)
        {
            // A name with ':' after its first character is treated as absolute; any other name is
            // taken relative to AppPath.
            filename = filename.IndexOf(":") > 0 ? filename : AppFramework.AppPath + "/" + filename;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.FileName = Path.GetFileName(filename);
            // A name containing ".zip" gets a zip-only filter; other names can be saved as db, zip
            // or xls. "1" is returned even when the dialog is cancelled.
            saveFileDialog1.Filter = filename.IndexOf(".zip") >= 0 ? "数据文件 (*.zip)|*.zip" : "数据库文件 (*.db)|*.db|数据文件 (*.zip)|*.zip|Excel (*.xls)|*.xls";
            saveFileDialog1.Title = "导出文件";
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.AddExtension = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                System.IO.File.Copy(filename, saveFileDialog1.FileName, true);
            }
            return "1";
        }

        //以POST方式请求服务器
        public static string RequestServer(string url, string data)
        {
            requestClass hc1 = new requestClass();
            return hc1.requestMethodPost(url, data);
        }
        #endregion

        #region 导出模块

        //导出excel
        public static void exportExcelByHtml(string name)
        {
            // Any exception from pasting, the dialog, saving or opening the file is shown in a
            // message box instead of reaching the script.
            try
            {
                ExportExcel ex1 = new ExportExcel();
                ex1.pasteHtml();
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                string defaultname = name + ".xls";
                saveFileDialog1.FileName = defaultname;
                saveFileDialog1.Filter = "Excel (*.xls)|*.xls";
                saveFileDialog1.Title = "导出" + name;
                saveFileDialog1.RestoreDirectory = true;
                saveFileDialog1.AddExtension = true;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    ex1.saveExcelAs(saveFileDialog1.FileName);
                    //打开excel
                    ex1.openExcel(saveFileDialog1.FileName, true);
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }

        }
        public static string appiframe = null;
        public static string appehaiimg = null;
        public static string checkversion()
        {
            // When the check host is unreachable, no message is returned.
            if (Ping.isConnect("http://my.appvendor.example") == "0")
            {
                return "";
            }
            //由于连接时的开销很大，所以导致程序运行变慢，所以做了该判断
            if (appiframe == null)
            {
                string exename = Application.ExecutablePath;
                string[] processname = exename.Split('\\');
                string rereq = "http://my.appvendor.example/ehaiself.aspx?s=2&p=" + processname[processname.Length - 1] + Configxml.getSoftName();
                requestClass code = new requestClass();
                rereq = code.requestMethodByUrl(rereq);
                appehaiimg = rereq == "-1" ? "" : rereq;
                appiframe = "1";
            }
            // A non-empty cached reply shorter than five characters returns the quoted message,
            // which ehaiajax passes back to the page. Any other reply returns "".
            if (appehaiimg != "" && appehaiimg.Length < 5)
            {
                return "\"1:系统检测到本系统为非正版！如果想继续使用请联系我们。示例软件科技有限公司 www.appvendor.example\"";
            }
            else
            {
                return "";
            }
        }
        #endregion

        public static CookieContainer cookie = new CookieContainer();
    }
}
