/*
 * Posts messages to a remote .asmx endpoint and returns the response body as a string. Each
 * SendMsg overload builds a relative path from a type and a query string, stores the server base
 * address in the shared static strUrl, and can encrypt the body with Encrypter. It then hands off
 * to requestMethodpostUrl, which joins strUrl and the path. strUrl and the cookie container are
 * shared by every caller, and strUrlLock keeps each SendMsg call's server choice together with its
 * request. Results are the body text, "-2" when no server is set, or "-1" on failure.
 */
using System;
using System.Runtime;
using System.Configuration;
using System.Net;
using System.IO;
using System.Data;
using System.Text;
using System.Web;

namespace Alritia.WebFramework
{
    public static class AneSMS
    {
        /// <summary>
        /// Resolves the server on each call, using SMSServer when it is present and Server
        /// otherwise. This overwrites whatever an earlier call left in strUrl.
        /// </summary>
        public static string SendMsg(string type, string queryString, string postdata)
        {
            // Example: type "a" with "b=1" gives "s.asmx?type=a&b=1", "&b=1" gives the same, and
            // "" gives just "s.asmx?type=a". queryString must not be null, since only the empty
            // string is checked before StartsWith.
            string url = "s.asmx?type=" + type + (queryString == "" ? "" : queryString.StartsWith("&") ? queryString : "&" + queryString);
            string key = ConfigurationManager.AppSettings["smskey"];
            string iv = ConfigurationManager.AppSettings["smsiv"];
            // strUrl is set and the request is sent under one lock, so another thread cannot
            // change the server between the two steps.
            lock (strUrlLock)
            {
                strUrl = System.Configuration.ConfigurationManager.AppSettings["SMSServer"] == null ? System.Configuration.ConfigurationManager.AppSettings["Server"] : System.Configuration.ConfigurationManager.AppSettings["SMSServer"];                
                // Encryption happens only when both settings are non-empty; otherwise postdata
                // goes out as given. The Base64 ciphertext is URL-encoded because '+', '/' and '='
                // would otherwise be changed when the form-urlencoded body is read.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(iv))
                {
                    Encrypter encrypter = new Encrypter(key, iv);
                    postdata = HttpUtility.UrlEncode(encrypter.EncryptString(postdata));
                }
                string strOutput = requestMethodpostUrl(url, postdata);
                return strOutput;
            }

        }
        /// <summary>
        /// Targets t.asmx rather than s.asmx and takes the server from strurl. A null or empty
        /// strurl keeps the server left by the previous call or by the static initializer, and does
        /// not reread the SMSServer setting.
        /// </summary>
        public static string SendMsg(string type, string queryString, string postdata, string strurl)
        {
            string url = "t.asmx?type=" + type + (queryString == "" ? "" : queryString.StartsWith("&") ? queryString : "&" + queryString);
            string key = ConfigurationManager.AppSettings["smskey"];
            string iv = ConfigurationManager.AppSettings["smsiv"];
            lock (strUrlLock)
            {
                if (!string.IsNullOrEmpty(strurl))
                {
                    strUrl = strurl;
                }
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(iv))
                {
                    Encrypter encrypter = new Encrypter(key, iv);
                    postdata = HttpUtility.UrlEncode(encrypter.EncryptString(postdata));
                }
                string strOutput = requestMethodpostUrl(url, postdata);
                return strOutput;
            }
        }
        /// <summary>
        /// Works like the four-argument overload, but the key and IV come from the caller instead
        /// of appSettings. If either one is missing, the body is sent unencrypted.
        /// </summary>
        public static string SendMsg(string type, string queryString, string postdata, string strurl, string strKey, string strIv)
        {
            string url = "t.asmx?type=" + type + (queryString == "" ? "" : queryString.StartsWith("&") ? queryString : "&" + queryString);
            lock (strUrlLock)
            {
                if (!string.IsNullOrEmpty(strurl))
                {
                    strUrl = strurl;
                }
                if (!string.IsNullOrEmpty(strKey) && !string.IsNullOrEmpty(strIv))
                {
                    Encrypter encrypter = new Encrypter(strKey, strIv);
                    postdata = HttpUtility.UrlEncode(encrypter.EncryptString(postdata));
                }
                string strOutput = requestMethodpostUrl(url, postdata);
                return strOutput;
            }
        }
        /// <summary>
        /// Base address shared by all calls. It starts as the Server setting and is overwritten by
        /// SendMsg, and both request methods read it to build strUrl + "/" + url.
        /// </summary>
        private static string strUrl = System.Configuration.ConfigurationManager.AppSettings["Server"];
        private static readonly object strUrlLock = new object();
        /// <summary>
        /// 声明cookie
        /// </summary>
        public static CookieContainer cookie = new CookieContainer();

        /// <summary>
        /// WEB请求，Get方式
        /// </summary>
        /// <param name="url">WEB地址</param>
        /// <returns></returns>
        public static string requestMethod(string url)
        {
            #region
            // An unset server returns "-2" without any network call, which is distinct from the
            // "-1" returned for request failures.
            if (strUrl == null || strUrl == "")
            {
                return "-2";
            }
            string output = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                // 新建连接
                request = (HttpWebRequest)WebRequest.Create(strUrl + "/" + url);
                request.KeepAlive = true;
                request.Method = "GET";
                // Uses the shared static container, so cookies set by earlier responses are sent
                // here and any new ones are kept for later calls.
                request.CookieContainer = cookie;
                // Get返回
                response = (HttpWebResponse)request.GetResponse();
                string s = response.StatusDescription;
                // Only a status description equal to "ok", in any letter case, yields the body;
                // anything else returns "-1". Error statuses normally make GetResponse throw a
                // WebException, which the catch handles.
                if (s.ToLower() == "ok")
                {
                    // 读取返回byte流
                    Stream answer = response.GetResponseStream();
                    StreamReader recivedStream = new StreamReader(answer, Encoding.UTF8);
                    output = recivedStream.ReadToEnd();
                    recivedStream.Close();
                    answer.Close();
                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception)
            {
                // Any exception, including network errors and HTTP error statuses, becomes "-1",
                // and its details are not kept.
                return "-1";
            }
            finally
            {
                if (request != null)
                {
                    request = null;
                }
                if (response != null)
                {
                    // Closing the response frees its connection even when the body was never read.
                    response.Close();
                }
            }
            return output;
            #endregion
        }
        /// <summary>
        /// WEB请求，Post方式
        /// </summary>
        /// <param name="url">WEB地址</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static string requestMethodpostUrl(string url, string data)
        {
            #region
            if (strUrl == null || strUrl == "")
            {
                return "-2";
            }
            string output = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                // 新建连接
                request = (HttpWebRequest)WebRequest.Create(strUrl + "/" + url);
                request.CookieContainer = cookie;
                request.Method = "POST";//POST     
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the character count, because it must
                // match the number of bytes written to the request stream below.
                byte[] postData = Encoding.UTF8.GetBytes(data);
                request.ContentLength = postData.Length;
                Stream newStream = request.GetRequestStream();
                try
                {
                    // Post
                    newStream.Write(postData, 0, postData.Length);
                }
                finally
                {
                    newStream.Close();
                    newStream.Dispose();
                }
                // 返回
                response = (HttpWebResponse)request.GetResponse();
                string s = response.StatusDescription;
                // Unlike requestMethod, a status description other than "ok" falls through here
                // and returns an empty string rather than "-1".
                if (s.ToLower() == "ok")
                {
                    Stream answer = response.GetResponseStream();
                    StreamReader recivedStream = new StreamReader(answer, Encoding.UTF8);
                    output = recivedStream.ReadToEnd();
                    recivedStream.Close();
                    answer.Close();
                }
            }
            catch (Exception)
            {
                return "-1";
            }
            finally
            {
                if (request != null)
                {
                    request = null;
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return output;
            #endregion
        }
    }
}
