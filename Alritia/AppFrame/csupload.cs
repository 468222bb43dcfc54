/*
 * Copies files the client picked from local disk into a server folder under the application's HTML
 * directory, then reports the result to the embedded browser page through a script callback.
 * csfilehandle parses the request's query string and uses its Modal value to resolve the target
 * folder and the naming and clash rules. Modal is either a built-in ALL mode or a Method entry in
 * an UploadMethods XML file, and {name} placeholders in that folder are filled from the current
 * user's info. The rules live in static fields that getlocationProvider sets and savefilename and
 * existhandle read, so resolving must run before saving. Those fields also keep their values from
 * one call to the next.
 */
using System.Collections;
using System.Xml;
using System.IO;
using System;
using System.Windows.Forms;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Text;

namespace Alritia.AppFrame
{
    public static class csupload
    {

        private static string FileType = "";//客户端允许上传的文件类型
        private static string Unzippath = "";//文件处理后的文件解压到xml配置目录，默认在上传目录
        private static string FileNameMethod = "";//如何抽取客户端上传的文件名：本地，GUID，时间，自定义
        private static string ExistingAction = "";//如果服务器端存在同名文件如何处理：Overwrite重写，Exception异常,Rename重命名，
        ///如果版本控制为1：需要strVersion配置真实的版本
        private static string strVersion = "";//方法的版本
        /// <summary>
        /// Folder relative to the HTML directory, with a trailing separator, sent back to the page
        /// as filePath. It is empty when no XML configuration file was found outside ALL mode.
        /// </summary>
        private static string UploadPath = "";//未来在servicepath配置
        private static readonly Random rd = new Random();//时间命名使用的随机数

        /// <summary>
        /// csupload上传服务器端处理方法
        /// </summary>
        /// <param name="url">请求链的解析</param>
        /// <param name="data">文件列表|  分割</param>
        public static string csfilehandle(string url, string data, string rfindex)
        {
            // The query must contain a Modal key; otherwise the Hashtable yields null and the
            // ToString call throws.
            Hashtable hastable = getHsreqContent(url);
            //服务器端的存储路径：注意后面的“/”
            string objpath = getlocationProvider(hastable["Modal"].ToString());
            return savefilename(data, objpath, rfindex);
        }

        /// <summary> 上传文件的名称
        /// 处理文件名称，如果重命名就给他赋值新的GUID名,如果是文件夹，那么purepath是""
        /// </summary>
        /// <param name="data"></param>
        /// <param name="objpath"></param>
        /// <param name="rfindex"></param>
        private static string savefilename(string data, string objpath, string rfindex)
        {
            string purefilename = "";
            // Each '|'-separated entry is a full local path copied on its own, and the saved names
            // are collected in sb in the same order.
            string[] allFilePaths = data.Split('|');
            StringBuilder sb = new StringBuilder();
            string err1 = "";
            foreach (string itempath in allFilePaths)
            {
                switch (FileNameMethod)
                {
                    case "Client":
                        // Keeps the client's own file name, extension included.
                        purefilename = Path.GetFileName(itempath);
                        break;
                    case "Guid":
                        Guid guid = System.Guid.NewGuid();
                        // The "n" format gives 32 hex digits with no hyphens, followed by the
                        // original extension (dot included).
                        purefilename = guid.ToString("n") + Path.GetExtension(itempath);
                        break;
                    case "Time":
                        DateTime date = DateTime.Now;
                        string format = "yyyyMMddHHmmssfff";
                        // A 17-digit timestamp to the millisecond, then a random number from 1000
                        // to 9998 (Next excludes its upper bound), then the extension.
                        purefilename = date.ToString(format) + rd.Next(1000, 9999).ToString() + Path.GetExtension(itempath);
                        break;
                    case "Custom":
                        purefilename = Path.GetFileName(itempath);
                        break;
                    default:
                        break;
                }
                //文件已经存在时的处理方式
                string existfile = existhandle(objpath, purefilename);
                if (existfile == "")
                {
                    err1 = "{responseText:'{\"status\":\"Error\",\"fileName\":\"" + existfile + "\",\"alertlog\":\"文件已经存在！\"}'}";
                }
                sb.Append(existfile);
                sb.Append("|");
                if (!Directory.Exists(objpath))
                {
                    Directory.CreateDirectory(objpath);
                }
                if (existfile != "")
                {
                    // Copy runs with overwrite on, so under the Overwrite rule an existing file of
                    // the same name is replaced.
                    System.IO.File.Copy(itempath, Path.Combine(objpath, existfile), true);
                }
            }
            //文件上传结束将路径返回到客户端，保存路径以|结尾
            if (err1 == "")
            {
                // Example: saved names a.txt and b[0].txt give fileName "a.txt|b[0].txt" once the
                // trailing '|' is trimmed.
                err1 = "{responseText:'{\"status\":\"Complete\",\"fileName\":\"" + escapeForScript(sb.ToString().TrimEnd('|')) + "\",\"filePath\":\"" + UploadPath + "\"}'}";
            }
            string reResult = "(" + err1 + ")";
            // Calls the page's pending request function stored at index rfindex with the
            // parenthesised result object.
            string callbackfunc = "Global.RequestFunction[" + rfindex + "]" + reResult;
            AppFramework.jc.htmlWin.execScript(callbackfunc, "Javascript");
            //处理内存对空间的消耗，及时释放
            string destroyfunc = "disposeRequestFunction(" + rfindex + ")";
            // Runs only after the callback, so the page releases that request function once it has
            // been used.
            AppFramework.jc.htmlWin.execScript(destroyfunc, "Javascript");
            // Always returns an empty string; the outcome reaches the page only through the two
            // scripts above.
            return "";
        }

        /// <summary>
        /// 文件名放入单引号内的JSON字符串时的转义
        /// </summary>
        private static string escapeForScript(string s)
        {
            // The name is escaped once for a JSON string and again for the single-quoted script
            // string. Example: a\b becomes a\\b, then a\\\\b.
            string json = s.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return json.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 当文件已经存在时，选择处理方式
        /// </summary>
        /// <param name="path">目标路径</param>
        /// <param name="filename">文件名</param>
        private static string existhandle(string path, string filename)
        {
            //Overwrite//覆盖 Rename重命名Exception
            if (ExistingAction != null)
            {
                // Overwrite and unknown values keep the name as given. Only Exception and Rename
                // look at whether the file already exists.
                switch (ExistingAction)
                {
                    case "Overwrite":
                        break;
                    case "Exception":
                        if (File.Exists(path + "\\" + filename))
                        {
                            // An empty name tells savefilename to skip the copy and report an
                            // Error.
                            filename = "";
                        }
                        break;
                    case "Rename":
                        if (File.Exists(path + "\\" + filename))
                        {
                            //获取扩展名
                            int pos = filename.LastIndexOf('.');
                            string myextension = Path.GetExtension(path + "\\" + filename);
                            if (pos >= 0)
                            {
                                //获取没有扩展名的名称
                                string noextensionname = filename.Substring(0, pos);
                                int n = 0;
                                // Example: if report.pdf exists, report[0].pdf is tried first,
                                // then report[1].pdf and so on until a free name is found.
                                filename = noextensionname + "[" + n.ToString() + "]" + myextension;
                                while (File.Exists(Path.Combine(Path.GetDirectoryName(path), filename)))
                                {
                                    n += 1;
                                    filename = noextensionname + "[" + n.ToString() + "]" + myextension;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return filename;
        }

        /// <summary>
        /// 通过文件传输配置生成文件存储文件和临时解压缩文件--ref返回文件处理后的目录
        /// </summary>
        /// <param name="strModal"></param>
        /// <returns></returns>
        private static string getlocationProvider(string strModal)
        {
            string pagepath = AppFramework.AppPath + "/HTML/";
            string configFilePath = ConfigurationManager.AppSettings["UploadXmlPath"];
            string tmpfolderpath = "";
            bool isxml = false;
            FileType = "";
            strVersion = "";
            // Any Modal containing ALL selects this mode: the XML is not read, names are kept from
            // the client, and existing files are overwritten.
            if (strModal.IndexOf("ALL") >= 0)
            {
                // Example: "ALL@docs" gives "docs\" and plain "ALL" gives "\". Only the text
                // between the first and second '@' is used.
                tmpfolderpath = strModal.IndexOf("ALL@") < 0 ? "" : strModal.Split('@')[1];
                tmpfolderpath = tmpfolderpath.EndsWith("/") || tmpfolderpath.EndsWith("\\") ? tmpfolderpath : tmpfolderpath + "\\";
                UploadPath = tmpfolderpath;
                FileNameMethod = "Client";//如何抽取客户端上传的文件名：本地，GUID，时间，自定义
                ExistingAction = "Overwrite";
            }
            else
            {
                // Looks first in the application's Data folder, then under HTML at the configured
                // UploadXmlPath setting, or at the plugin default when that setting is empty.
                string filepath1 = File.Exists(AppFramework.AppPath + "/Data/UploadMethods.xml") ? AppFramework.AppPath + "/Data/UploadMethods.xml" : pagepath + (String.IsNullOrEmpty(configFilePath) ? "plugins/upload/data/UploadMethods.xml" : configFilePath);
                //运用file配置了上传的文件路径和处理规则
                if (File.Exists(filepath1))
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(filepath1);
                    isxml = true;
                    if (strModal != "")
                    {
                        // The Modal text is inserted straight into the XPath. A matching Method
                        // must have Path, FileType, UnzipPath, versionControl, name and exist
                        // children, or the InnerText access throws.
                        XmlNode node = xdoc.SelectSingleNode("//Method[@Modal='" + strModal + "']");
                        if (node != null)
                        {
                            tmpfolderpath = node.SelectSingleNode("Path").InnerText;
                            FileType = node.SelectSingleNode("FileType").InnerText;//客户端允许上传文件类型
                            Unzippath = pagepath + node.SelectSingleNode("UnzipPath").InnerText;//文件处理后的文件解压到xml配置目录，默认不处理
                            // Ensures the folder ends with a separator so later joins form a valid
                            // folder path.
                            if (Unzippath[Unzippath.Length - 1] != Path.DirectorySeparatorChar)
                            {
                                Unzippath += Path.DirectorySeparatorChar;
                            }
                            //版本控制
                            string iscontrol = node.SelectSingleNode("versionControl").InnerText;
                            if (iscontrol == "1")
                            {
                                strVersion = node.SelectSingleNode("version").InnerText;//方法的版本
                                if (tmpfolderpath[tmpfolderpath.Length - 1] != Path.DirectorySeparatorChar)
                                {
                                    tmpfolderpath += Path.DirectorySeparatorChar;
                                }
                            }
                            FileNameMethod = node.SelectSingleNode("name").InnerText;//如何抽取客户端上传的文件名：本地，GUID，时间，自定义
                            ExistingAction = node.SelectSingleNode("exist").InnerText;//如果服务器端存在同名文件如何处理：Overwrite重写，Exception异常,Rename重命名，
                            // With version control on, the version becomes a subfolder. Example:
                            // Path up\ with version 2 gives up\2\.
                            tmpfolderpath += strVersion == "" ? "" : strVersion + Path.DirectorySeparatorChar;
                        }
                    }
                    else
                    {
                        // An empty Modal reads only the Path of the Other method, so the naming
                        // and clash rules stay as an earlier call left them.
                        XmlNode node1 = xdoc.SelectSingleNode("//Method[@Modal='Other']");
                        if (node1 != null)
                        {
                            tmpfolderpath = node1.SelectSingleNode("Path").InnerText;
                        }
                    }
                }

                // Placeholders are filled first. GetDirectoryName then drops everything after the
                // last separator, so "up/{username}/" for user bob becomes "up/bob/", while
                // "up/files" without a trailing separator becomes "up/".
                tmpfolderpath = Path.GetDirectoryName(GetStringBySessionParams(tmpfolderpath)).Replace(@"\", @"/") + @"/";
                UploadPath = isxml ? tmpfolderpath : "";
            }
            return pagepath + tmpfolderpath;
        }


        /// <summary>
        /// 替换模式用户的变量
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string replaceBySession(Match m)
        {
            // The username placeholder matches in any letter case; other names must match a key in
            // Hseright exactly, and unknown names become empty.
            if (m.Groups[1].Value.ToLower() == "username")
            {
                return uploadInfo.instance().Username;
            }
            else if (uploadInfo.instance().Hseright.Contains(m.Groups[1].Value))
            {
                return uploadInfo.instance().Hseright[m.Groups[1].Value].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 通过返回替换模式信息的字符串
        /// </summary>
        /// <param name="ps"></param>
        /// <returns></returns>
        private static string GetStringBySessionParams(string ps)
        {
            // Matches identifiers in braces such as {username} or {dept_1}. The name itself is
            // captured in group 1.
            Regex sessionRx = new Regex(@"\{([_a-zA-Z]+[_a-zA-Z0-9]*)\}");
            if (!sessionRx.IsMatch(ps))
            {
                return ps;
            }
            else
            {
                return sessionRx.Replace(ps, new MatchEvaluator(replaceBySession));
            }
        }

        /// <summary>
        /// 获取http请求信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static Hashtable getHsreqContent(string url)
        {
            // Keeps the text after the first '?', or the whole string when there is none, since
            // IndexOf then returns -1.
            url = url.Substring(url.IndexOf('?') + 1, url.Length - url.IndexOf('?') - 1);
            string[] hsreqSplit = url.Split('&');
            Hashtable requesttable = new Hashtable();
            for (int i = 0; i < hsreqSplit.Length; i++)
            {
                string[] tmps = hsreqSplit[i].Split('=');
                // Values are not URL-decoded, and only the text up to a second '=' is kept. A pair
                // with no '=' makes tmps[1] throw, and a repeated key makes Add throw. Example:
                // "x?Modal=ALL@up&a=1" gives Modal "ALL@up" and a "1".
                requesttable.Add(tmps[0], tmps[1]);
            }
            return requesttable;
        }
    }
}
