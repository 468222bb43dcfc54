/*
 * Sends GET or form POST requests and returns the response body as text, or "-1" on any failure.
 * Relative paths are joined to the server base with one slash, and every public method ends in
 * send, which gives each request the shared js2cFunctions cookie container and the Ping.GTimeOut
 * timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Alritia.WebFramework;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 向服务器发 HTTP 请求，失败返回 "-1"
    /// </summary>
    public class requestClass
    {
        private string serverUrl;

        public requestClass() : this(AppFramework.AppServer) { }

        public requestClass(string server)
        {
            // A null or empty server falls back to AppFramework.AppServer; otherwise trailing
            // slashes are removed, so "srv/app/" becomes "srv/app".
            serverUrl = string.IsNullOrEmpty(server) ? AppFramework.AppServer : server.TrimEnd('/');
        }

        //GET 请求服务器上的地址
        public string requestMethod(string url)
        {
            // Leading dots and slashes are trimmed, so "../a.aspx" and "/a.aspx" both become
            // serverUrl + "/a.aspx".
            return requestMethodByUrl(serverUrl + "/" + url.TrimStart('.', '/'));
        }

        //POST 请求服务器上的地址
        public string requestMethod(string url, string data, string rfindex)
        {
            return requestMethodPost(url, data);
        }

        public string requestMethodPost(string url, string data)
        {
            // A url starting with "http", including "https", passes through unchanged.
            return send(url.StartsWith("http") ? url : serverUrl + "/" + url.TrimStart('.', '/'), data);
        }

        //GET 请求完整地址
        public string requestMethodByUrl(string url)
        {
            return send(url, null);
        }

        private string send(string url, string data)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.CookieContainer = js2cFunctions.cookie;
                req.Timeout = Ping.GTimeOut;
                // Non-null data turns the request into a form POST sized by its UTF-8 byte count;
                // null data leaves it a GET.
                if (data != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(data);
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = bytes.Length;
                    using (Stream s = req.GetRequestStream())
                    {
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Ehailog.writeLog("requestClass", url + " " + ex.Message, "Exception");
                // GetResponse also throws on error statuses, so those become "-1" too, and a
                // caller cannot tell this from a body of "-1".
                return "-1";
            }
        }
    }

    /// <summary>
    /// 连接检测
    /// </summary>
    public static class Ping
    {
        /// <summary>
        /// Timeout in milliseconds; because it is static, a change applies to every later request.
        /// </summary>
        public static int GTimeOut = 5000;

        public static string isConnect(string url)
        {
            return js2cFunctions.CheckUrlIsExists(url);
        }
    }
}
