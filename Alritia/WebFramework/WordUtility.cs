/*
 * Converts Word documents under the application base directory to HTML, and saves posted HTML back
 * as a .doc file. Each call answers with a JSON-like array string. OfficeToHtml reuses an existing
 * .html file beside the document unless p[3] is "1". Otherwise it deletes the old HTML output and
 * calls wpsToHtmlChild or wordToHtmlChild, depending on codeboolisOfficeInstalled, whose answer is
 * cached in ASP.NET Application state under "isWord". SaveHtmlToWord writes the document with
 * DocIO and deletes the stale HTML output, so the next OfficeToHtml call converts it again.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;

namespace Alritia.WebFramework
{
    public static partial class WordUtility
    {

        /// <summary>
        /// p[2] is a path relative to the base directory, and p[3] forces a new conversion when it
        /// is "1". The first array element is "0" for a cached result, "1" for a fresh conversion
        /// and "-1" when the source file does not exist.
        /// </summary>
        public static string OfficeToHtml(string[] p)
        {
            string physicalPath = System.AppDomain.CurrentDomain.BaseDirectory;
            StringBuilder errors = new StringBuilder();
            string html = "";
            // ".docx" must be replaced before ".doc": "a/b.docx" becomes "a/b.html", while the
            // reverse order would give "a/b.htmlx".
            string savefilehtml = physicalPath + p[2].Replace(".docx", ".html").Replace(".doc", ".html");
            if (File.Exists(savefilehtml))
            {
                if (p[3] != "1")
                {
                    html = getHtmlContent(savefilehtml);
                    // The cached answer carries the HTML file's creation time, its path with
                    // forward slashes, and the URL-encoded content from getHtmlContent.
                    return "[\"0\",\"" + File.GetCreationTime(savefilehtml).ToString("yyyy-MM-dd HH:mm:ss") + "\",\"" + p[2].Replace(".docx", ".html").Replace(".doc", ".html").Replace("\\", "/") + "\",\"" + html + "\"]";
                }
                // On regeneration, the old HTML file and its companion folders are removed before
                // the conversion writes new ones.
                File.Delete(savefilehtml);
                if (Directory.Exists(savefilehtml.Replace(".html", ".files"))) Directory.Delete(savefilehtml.Replace(".html", ".files"), true);
                if (Directory.Exists(savefilehtml.Replace(".html", "_images"))) Directory.Delete(savefilehtml.Replace(".html", "_images"), true);
                if (Directory.Exists(savefilehtml.Replace(".html", "_styles.css"))) Directory.Delete(savefilehtml.Replace(".html", "_styles.css"), true);
            }
            string savefile = physicalPath + p[2];
            if (!File.Exists(savefile))
            {
                return "[\"-1\",\"\"]";
            }
            object docPath = savefile;
            // Both helpers fill html and append any failure text to errors through ref parameters,
            // so the checks below see their results.
            if (!codeboolisOfficeInstalled())
            {
                wpsToHtmlChild(docPath, savefilehtml, ref errors, ref html);
            }
            else
            {
                wordToHtmlChild(docPath, savefilehtml, ref errors, ref html);
            }
            if (errors.Length > 0)
            {
                Ehailog.writeLog("Word", errors.ToString(), "Exception");
                // The error text is URL-encoded so that quotes in the message can sit between the
                // string's quotes.
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(errors.ToString()) + "\"";
            }
            return "[\"1\",\"" + p[2].Replace("\\", "/").Replace(".docx", ".html").Replace(".doc", ".html") + "\",\"" + html + "\"]";
        }

        /// <summary>
        /// Returns 1 when a Word COM application object can be constructed and 0 when construction
        /// throws; the object created is not kept.
        /// </summary>
        private static int ExistsRegedit()
        {
            int i = 0;
            try
            {
                new Word.ApplicationClass();
                i = 1;
            }
            catch
            {
                i = 0;
            }
            return i;
        }
        /// <summary>
        /// 是否安装Office Word应用程序
        /// </summary>
        /// <returns></returns>
        private static bool codeboolisOfficeInstalled()
        {
            try
            {
                // Detection runs once per application. "1" means Word is treated as present, "2"
                // means it is not, and later calls only read the cached value.
                if (HttpContext.Current.Application["isWord"] != null)
                {
                    return HttpContext.Current.Application["isWord"].ToString() == "1";
                }
                Type officeAppType = Type.GetTypeFromProgID("Word.Application");
                // Word counts as installed when the "Word.Application" ProgID resolves to a type
                // whose full name contains "Word"; otherwise ExistsRegedit is consulted.
                if (officeAppType != null && officeAppType.FullName.IndexOf("Word") >= 0)
                {
                    HttpContext.Current.Application["isWord"] = "1";
                    return true;
                }
                else
                {
                    if (ExistsRegedit() == 0)
                    {
                        HttpContext.Current.Application["isWord"] = "1";
                        return true;
                    }
                    HttpContext.Current.Application["isWord"] = "2";
                    return false;
                }
            }
            catch
            {
                // Any exception during detection caches "1" and reports Word as installed.
                HttpContext.Current.Application["isWord"] = "1";
                return true;
            }
        }

        /// <summary>
        /// 读取Html文件转成文本
        /// </summary>
        /// <param name="savefile"></param>
        /// <returns></returns>
        private static string getHtmlContent(string savefile)
        {
            // Reads the file with the system default code page, HTML-decodes it, URL-encodes it,
            // and turns "+" into "%20". For example, "a &amp; b" becomes "a & b", then "a+%26+b",
            // then "a%20%26%20b".
            string strhtml = File.ReadAllText(savefile, System.Text.Encoding.Default);
            strhtml = Regex.Replace(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(strhtml)), @"\+", "%20");
            return strhtml;
        }

        /// <summary>
        /// 保存html内容为Word
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string SaveHtmlToWord(string[] p)
        {
            // p[1] is the log category used on failure. p[2] is the target path relative to the
            // base directory; when it is empty, a timestamped name under userfiles/word/files is
            // used. p[3] is the URL-encoded HTML.
            string html;
            try
            {
                String physicalPath = System.AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "/");
                string savefile = string.IsNullOrEmpty(p[2]) ? "userfiles/word/files/" + System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".doc" : p[2];
                if (!Directory.Exists(Path.GetDirectoryName(physicalPath + savefile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(physicalPath + savefile));
                }
                Syncfusion.DocIO.DLS.HTMLExport htmlexport = new Syncfusion.DocIO.DLS.HTMLExport();

                String ss = "";
                Syncfusion.DocIO.DLS.WordDocument doc = new Syncfusion.DocIO.DLS.WordDocument();

                // Closes <br> tags, and image tags whose source ends in .jpeg, .jpg, .gif or .png,
                // so the markup can be parsed as XHTML.
                string txtHtml = HttpUtility.UrlDecode(p[3]).Replace("<br>", "<br />").Replace("&nbsp; </span>", "&nbsp;</span>").Replace(".jpeg\">", ".jpeg\"/>").Replace(".jpg\">", ".jpg\"/>").Replace(".gif\">", ".gif\"/>").Replace(".png\">", ".png\"/>");
                // Each run of "../" becomes the base directory path, so "../../img/a.png" turns
                // into the base directory followed by "img/a.png", pointing images at files on
                // disk.
                txtHtml = Regex.Replace(txtHtml, @"(\.\.\/)+", physicalPath, RegexOptions.Multiline);

                Syncfusion.DocIO.DLS.IWSection section = doc.AddSection();
                // Validation runs under transitional rules, and the same level is set on the
                // document before the XHTML is inserted.
                section.Body.IsValidXHTML(txtHtml, Syncfusion.DocIO.DLS.XHTMLValidationType.Transitional, out ss);
                doc.XHTMLValidateOption = Syncfusion.DocIO.DLS.XHTMLValidationType.Transitional;
                section.Body.InsertXHTML(txtHtml);
                // Always saves in the binary .doc format, even when the path ends in .docx.
                doc.Save(physicalPath + savefile, Syncfusion.DocIO.FormatType.Doc);
                string savefilehtml = physicalPath + savefile.Replace(".docx", ".html").Replace(".doc", ".html");
                // Deleting the HTML rendition makes the next OfficeToHtml call convert the newly
                // saved document instead of serving the old copy.
                File.Delete(savefilehtml);
                if (Directory.Exists(savefilehtml.Replace(".html", ".files"))) Directory.Delete(savefilehtml.Replace(".html", ".files"), true);
                if (Directory.Exists(savefilehtml.Replace(".html", "_images"))) Directory.Delete(savefilehtml.Replace(".html", "_images"), true);
                if (Directory.Exists(savefilehtml.Replace(".html", "_styles.css"))) Directory.Delete(savefilehtml.Replace(".html", "_styles.css"), true);
                html = "[\"1\",\"" + savefile.Replace("\\", "/") + "\"]";
            }
            catch (Exception ex)
            {
                Ehailog.writeLog(p[1], ex.ToString(), "Exception");
                // On failure, the reply is an object holding only the URL-encoded message, not the
                // array form.
                html = "{\"error\":\"" + HttpUtility.UrlEncode(ex.Message) + "\"}";
            }
            return html;
        }
    }
}
