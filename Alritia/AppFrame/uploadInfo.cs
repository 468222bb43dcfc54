/*
 * Uploads local files over HTTP on a worker thread and reports status strings shaped like JSON
 * through BeginInvoke on the AppFramework it is given. Run starts requestMethodFiles, which sends
 * each '|'-separated path in data through UploadFile and collects the names the server returns.
 * Unless dtype is "1", those names then go to upDataClass.serverExecuteSql and to the static
 * handleDataFileStart event, whose result can replace the final status. Each post carries the
 * text, rfindex, a finished flag and dtype. With SendChunked set to "1", getserverInfo polls a
 * progress address while the body is being received.
 */
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Text;
using System;
using System.Net;
using Alritia.WebFramework;
using System.Configuration;

namespace Alritia.AppFrame
{
    public class requestUpload
    {
        string url;
        string data;
        string rfindex;
        string dtype;
        AppFramework pf;
        DeUploadShow ds;
        public string index;
        string spath;
        string constring;
        string datatype;
        /// <summary>
        /// Static, so handlers added through any instance run for every upload; adding and removing
        /// lock on the type.
        /// </summary>
        private static handleUpDataFileStartEventHandler dataFileStartHandler;
        public static event handleUpDataFileStartEventHandler handleDataFileStart
        {
            add
            {
                lock (typeof(requestUpload))
                {
                    dataFileStartHandler = (handleUpDataFileStartEventHandler)System.Delegate.Combine(dataFileStartHandler, value);
                }
            }
            remove
            {
                lock (typeof(requestUpload))
                {
                    dataFileStartHandler = (handleUpDataFileStartEventHandler)System.Delegate.Remove(dataFileStartHandler, value);
                }
            }
        }

        /// <summary>
        /// Static and overwritten by every constructor with AppFramework.AppServer, so all
        /// instances post to the value set last.
        /// </summary>
        private static string strUrl;

        public requestUpload(AppFramework appform, DeUploadShow degrade, string Url, string Data, string Rfindex, string Dtype, string Spath, string Constring, string Datatype)
        {
            pf = appform;
            ds = degrade;
            url = Url;
            data = Data;
            rfindex = Rfindex;
            dtype = Dtype;
            strUrl = AppFramework.AppServer;
            spath = Spath;
            constring = Constring;
            datatype = Datatype;
        }
        #region 线程方法
        public void Run()
        {
            System.Threading.Thread.Sleep(1);
            // Nothing happens unless pf.InvokeRequired is true; otherwise Run returns without
            // uploading or posting.
            if (pf.InvokeRequired)
            {
                requestMethodFiles();
            }
            return;
        }
        /// <summary>
        /// 调用web服务文件方法
        /// </summary>
        private void requestMethodFiles()
        {
            // Attaches AppFramework's handleDataUpFileEnd when no handler is attached yet; dtype
            // "1" never raises the event.
            if (dtype != "1" && dataFileStartHandler == null)
            {
                handleDataFileStart += new handleUpDataFileStartEventHandler(AppFramework.instance().handleDataUpFileEnd);
            }

            string ret = "";
            StringBuilder sb = new StringBuilder();
            string paths = "";
            try
            {
                string[] darr = data.Split('|');
                foreach (string s in darr)
                {
                    if (s == "")
                        continue;
                    string str = "";
                    str = UploadFile(s);
                    // A reply with '|' after its first character counts as success. The part
                    // before it is the server's name for the file, and the part after it is the
                    // path; only the last file's path is kept. For example, replies "x1|p1" and
                    // "x2|p2" give fileName "x1|x2" and filePath "p2".
                    if (str.IndexOf("|") > 0)//上传成功
                    {
                        string[] strarr = str.Split('|');
                        sb.Append(strarr[0] + "|");
                        paths = strarr[1];
                    }
                    else//失败
                    {
                        // Any other reply ends the batch: the error is posted as finished and the
                        // remaining files are not sent. An empty reply, which UploadFile returns
                        // when the status is not OK, is reported as unlogin.
                        if (str == "-2")
                        {
                            // 页面提示异常 取消进度条显示
                            ret = "{\"status\":\"-2\"}";
                        }
                        else
                        {
                            // Doubling backslashes keeps a Windows path valid inside the quoted
                            // value.
                            ret = "{\"status\":\"unlogin\",\"fileName\":\"" + s.Replace("\\", "\\\\") + "\"}";
                        }
                        pf.BeginInvoke(ds, new object[] { ret, rfindex, true, dtype });
                        return;
                    }
                }
                // Removes the trailing '|' separator; the dtype "1" branch below uses the names as
                // they are after this.
                if (sb.Length > 0)
                    ret = "{\"status\":\"Complete\",\"fileName\":\"" + sb.Remove(sb.Length - 1, 1).ToString() + "\",\"filePath\":\"" + paths + "\"}";
                else
                    ret = "";
            }
            catch (Exception ex)
            {
                Alritia.WebFramework.Ehailog.writeLog("requestMethodFiles", ex.ToString(), "Exception");
                // Reached when opening, sending or reading fails, such as for a missing file.
                ret = "{\"status\":\"Error\",\"fileName\":\"" + data.Replace("\\", "\\\\") + "\"}";
            }
            if (dtype == "1")//导入只执行基础数据导入事件，常规导入执行后续的业务代码
            {
                if (sb.Length > 0)
                    ret = "{\"status\":\"success\",\"fileName\":\"" + sb.ToString() + "\",\"filePath\":\"" + paths + "\"}";
                else
                    ret = "";
                pf.BeginInvoke(ds, new object[] { ret, rfindex, true, dtype });
            }
            else //excel导入数据库使用
            {
                // Posted with finished false while the SQL step runs; the final post follows
                // below.
                pf.BeginInvoke(ds, new object[] { ret, rfindex, false, dtype });
                #region 业务功能执行SQL语句
                // Receives the joined names with no trailing separator, because sb was shortened
                // above.
                ret = upDataClass.serverExecuteSql(sb.ToString(), dtype, spath, constring, datatype);
                if (ret == "-1" || ret == "-2" || ret == "-3" || ret.IndexOf("error") >= 0)
                {
                    // -2 and -3 are passed on as bsstatus; -1 or any result containing "error"
                    // reports the raw data string instead.
                    if (ret == "-2" || ret == "-3")
                        ret = "{\"status\":\"Error\",\"bsstatus\":\"" + ret + "\"}";
                    else
                        ret = "{\"status\":\"Error\",\"fileName\":\"" + data.Replace("\\", "\\\\") + "\"}";
                }
                else
                {
                    string hret = "";
                    if (dataFileStartHandler != null)
                        hret = dataFileStartHandler(new HandleUpDataFileStartEventArgs(index, data, new string[] { ret, dtype, rfindex, }));
                    if (hret != "")
                        ret = hret;
                }

                pf.BeginInvoke(ds, new object[] { ret, rfindex, true, dtype });
                #endregion
            }
        }

        private string UploadFile(string strFileName)
        {
            string sc = ConfigurationManager.AppSettings["SendChunked"];
            HttpWebRequest request;
            int len = 100;
            int iTotal = 0;

            //获取待传文件基本信息
            uploadInfo ufo = new uploadInfo();
            ufo.Cfilename = strFileName;
            ufo.Sfilename = "";
            string ret = "";
            FileStream fileStream = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);


            try
            {
                fileStream.Position = iTotal;
                int nLen = 0;
                long nTotalBytes = fileStream.Length;
                ufo.Streampos = iTotal;
                ufo.Streamlen = nTotalBytes;

                // The header built by uploadInfo is written before the file bytes, and its length
                // travels as blen.
                byte[] ByteuInfo = ufo.getByteByuInfo(ufo);
                len = ByteuInfo.Length;
                request = (HttpWebRequest)WebRequest.Create(strUrl + "/" + url + "&blen=" + len);
                if (sc == "1")
                {
                    // The same js2cFunctions.cookie container is used by getserverInfo, so
                    // progress polls carry the upload's cookies.
                    request.CookieContainer = js2cFunctions.cookie;
                }
                request.KeepAlive = true;
                request.SendChunked = sc == "1" ? true : false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                // ContentLength is the header length plus the whole file length.
                request.ContentLength = nTotalBytes + len;

                Stream stream = request.GetRequestStream();

                stream.Write(ByteuInfo, 0, ByteuInfo.Length);

                byte[] byteArray;

                do
                {
                    byteArray = new byte[65536];
                    int nBytesToRead = 65536;
                    // Caps the last read at the remaining bytes, so a 150,000-byte file goes as
                    // 65,536, 65,536 and 18,928 bytes. An empty file makes one pass with 0 bytes.
                    // Convert.ToInt32 throws for a file larger than the int range.
                    if (nLen + 65536 > nTotalBytes)
                    {
                        nBytesToRead = Convert.ToInt32(nTotalBytes) - nLen;
                    }

                    nBytesToRead = fileStream.Read(byteArray, 0, nBytesToRead);
                    stream.Write(byteArray, 0, nBytesToRead);
                    nLen = nLen + nBytesToRead;
                } while (nLen < nTotalBytes);
                fileStream.Close();
                stream.Close();
                stream.Dispose();
                if (sc == "1")
                {
                    // Progress is polled after the body is written and before GetResponse, so the
                    // response is read only after polling stops.
                    getserverInfo(nTotalBytes, strFileName, 0, 1);
                }
            }
            finally
            {
                if (fileStream != null) fileStream.Dispose();
            }


            HttpWebResponse webResp = (HttpWebResponse)request.GetResponse();
            string strStatus = webResp.StatusDescription;
            // Only a status description of OK, in any case, yields the body; otherwise "" is
            // returned, which requestMethodFiles treats as failure.
            if (strStatus.ToLower() == "ok")
            {
                Stream streamResponse = webResp.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamResponse, Encoding.UTF8);
                ret = streamReader.ReadToEnd();
                Alritia.WebFramework.Ehailog.writeLog("UploadFile", ret, "1");
                streamReader.Close();
                streamResponse.Close();
            }
            webResp.Close();

            request.Abort();
            //释放request
            request = null;
            //强制释放垃圾内存
            GC.Collect();

            return ret;
        }

        private void getserverInfo(long nTotalBytes, string strFileName, int dt0, int cpos)
        {
            System.Threading.Thread.Sleep(1);
            DateTime dt1 = DateTime.Now;
            HttpWebRequest request;
            HttpWebResponse webResp;
            string thiurl = url;
            // Replaces the first character of url with 'p', so "uFile.ashx?id=1" becomes
            // "pFile.ashx?id=1".
            string aurl = "p" + thiurl.Remove(0, 1);

            request = (HttpWebRequest)WebRequest.Create(strUrl + "/" + aurl);

            request.CookieContainer = js2cFunctions.cookie;

            webResp = (HttpWebResponse)request.GetResponse();
            string strStatus = webResp.StatusDescription;
            string ret = "";
            string cPos = cpos.ToString();
            if (strStatus.ToLower() == "ok")
            {
                Stream streamResponse = webResp.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamResponse, Encoding.UTF8);

                ret = streamReader.ReadToEnd();
                string[] retarr;
                // The fourth '|'-separated field is the byte count received so far; a reply
                // without '|' ends polling without a post.
                if (ret.IndexOf("|") > 0)
                {
                    retarr = ret.Split('|');
                    cPos = retarr[3];
                }
                else
                {
                    streamReader.Close();
                    streamResponse.Close();
                    return;
                }
                streamReader.Close();
                streamResponse.Close();
                int dt = 0;
                // On a first poll, the elapsed value is DateTickDiff between request start and
                // now, with 0 replaced by 100.
                if (dt0 == 0)
                {
                    DateTime dt2 = DateTime.Now;
                    dt = Alritia.Sylenex.Function.DateTickDiff(dt1, dt2);
                    dt = dt == 0 ? 100 : dt;
                }
                else
                {
                    dt = dt0;
                }
                // G2 keeps two significant digits, so 1234 is shown as "1.2E+03".
                ret = "{\"status\":\"ReceivingData\",\"readTotalSize\":\"" + cPos + "\",\"uploadTotalSize\":\"" + nTotalBytes.ToString() + "\",\"elapsedTimeText\":\"" + dt.ToString("G2") + "\",\"fileName\":\"\",\"filePath\":\"\" }";

                pf.BeginInvoke(ds, new object[] { ret, rfindex, false, dtype });
                System.Threading.Thread.Sleep(100);
            }
            if (request != null)
            {
                request = null;
            }
            if (webResp != null)
            {
                webResp.Close();
            }
            // Polls again as a nested call while the reported count differs from the file length.
            // When the status is not OK, cPos stays at cpos ("1") and polling continues.
            if (dt0 == 0)
            {
                if (cPos != nTotalBytes.ToString())
                {
                    getserverInfo(nTotalBytes, strFileName, 0, 1);
                }
            }
        }
        #endregion
    }

    //返回信息的参数
    public class HandleUpDataFileStartEventArgs : EventArgs
    {

        private string index;
        private string path;
        private string[] inarr;

        /// <summary>
        /// requestMethodFiles fills these with its public index field, the raw data string, and
        /// {SQL result, dtype, rfindex}.
        /// </summary>
        public HandleUpDataFileStartEventArgs(string index, string path, string[] inarrp)
        {
            this.index = index;
            this.path = path;
            this.inarr = inarrp;
        }
        public string Index
        {
            get { return index; }
        }
        public string DPath
        {
            get { return path; }
        }
        public string[] Inarrp
        {
            get { return inarr; }
        }
    }
}
