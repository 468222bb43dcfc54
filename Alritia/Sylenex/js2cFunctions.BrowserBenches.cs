/*
 * Exposes browser-bench operations to page script. Each call finds a named MyWebBrowser through
 * AppFramework, reaches nested frames by a '>'-separated name path, and then runs script there or
 * reads and replaces XML elements by id. Every completed load of an initialised bench injects the
 * scripts from DictUrlEvent whose URL pattern matches. The report import chains these helpers:
 * ImportSHBData reads a stored ReportHtml row, turns it into ReportData XML, checks it against the
 * page's format and data documents, and then either writes it into the page or caches it in
 * hsshbdoc for ConfirmImportShBData. The remaining methods pass tree, activation, upgrade, backup
 * and server settings on to AppSystem and DomDataBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using mshtml;
using Alritia.Sylenex.Windows;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 封装内部方法给js调用
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// The event fires for the top document and for frames, and e.Url identifies which document
        /// finished. The matching window is searched among the direct child frames only; if none
        /// matches, the top window is used. Error display is switched off first, then every
        /// DictUrlEvent value whose key pattern matches the URL is run as JavaScript. Any failure
        /// outside the per-script try ends the handler silently.
        /// </summary>
        private static void WebBrowserBench_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {//为报表增加或取消指定事件
            try
            {
                HtmlWindow frame = ((WebBrowser)sender).Document.Window;
                string aUrl = e.Url.AbsoluteUri;
                // Example: the top page is a.htm and frame "main" finished loading b.htm. The URLs
                // differ, so the frames are scanned for b.htm.
                if (aUrl != frame.Url.AbsoluteUri)
                {
                    // Only one level of frames is searched, so a document finishing in a deeper
                    // frame falls back to the top window.
                    for (int i = 0; i < frame.Frames.Count; i++)
                    {
                        if (aUrl == frame.Frames[i].Url.AbsoluteUri)
                        {
                            frame = frame.Frames[i];
                            break;
                        }
                    }
                }

                IHTMLWindow2 DomWindow = (IHTMLWindow2)frame.DomWindow;
                // A handler on window.onerror that returns true stops the browser from reporting
                // script errors, so failures in the page or in the scripts injected below raise no
                // dialogs.
                DomWindow.execScript(@"window.onerror=function(){return true;};", @"Javascript"); //去掉js报错显示

                Regex reg;
                //增加或取消指定事件                   
                foreach (KeyValuePair<string, string> item in DictUrlEvent)
                {
                    reg = new Regex(item.Key);

                    if (reg.IsMatch(aUrl))
                    {
                        // The inner try lets the remaining entries run when one injected script
                        // throws.
                        try
                        {
                            DomWindow.execScript(item.Value, "Javascript");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 抑制报表当中报错
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void scriptWindow_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // The message box appears for each error; setting Handled to true then stops the
            // browser's own script-error dialog.
            MessageBox.Show("Suppressed error!");
            //抑制报错警告控制
            e.Handled = true;
        }

        /// <summary>
        /// All arguments come from script as strings. isdock is docked only for "1".
        /// Convert.ToInt32 throws on non-numeric margin text, which escapes to the caller because
        /// there is no try here. The resize is applied before the load handler is attached. The
        /// handler is attached on every call, so calling twice for one bench runs it twice per
        /// load.
        /// </summary>
        public static void InitBench(string bname, string isdock, string top, string right, string bottom, string left)
        {//为浏览器设置边距
            AppFramework aFrame = AppFramework.instance();
            MyWebBrowser aMwb = aFrame.GetBench(bname);
            if (aMwb != null)
            {
                aMwb.IsDock = (isdock == "1" ? true : false);
                aMwb.BM.MarginTop = Convert.ToInt32(top);
                aMwb.BM.MarginRight = Convert.ToInt32(right);
                aMwb.BM.MarginBottom = Convert.ToInt32(bottom);
                aMwb.BM.MarginLeft = Convert.ToInt32(left);
                aFrame.WebBrowser_Resize(aMwb);
                //增加或取消指定事件
                aMwb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowserBench_DocumentCompleted);
                //增加模版转换载入
                if (SHBFormat.DictSHBFormat.Count == 0)
                {
                    SHBFormat.init();
                }
            }
        }

        /// <summary>
        /// Returns "1" when the bench is visible after the toggle, and "0" when it is hidden or no
        /// bench has that name.
        /// </summary>
        public static string ToggleBench(string bname)
        {//切换浏览器窗口显示/隐藏
            MyWebBrowser aMwb = AppFramework.instance().GetBench(bname);
            if (aMwb != null)
            {
                aMwb.Visible = !aMwb.Visible;
            }
            return (aMwb == null || !aMwb.Visible ? "0" : "1");
        }

        /// <summary>
        /// Linear scan of the direct child frames, comparing Name exactly and with case
        /// sensitivity.
        /// </summary>
        private static bool iframesContainName(HtmlWindowCollection hwc, string name)
        {
            for (int i = 0; i < hwc.Count; i++)
            {
                if (hwc[i].Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the application folder with the relative path, and GetFullPath resolves any ".."
        /// segments. The result is returned only if it still lies inside the application folder;
        /// otherwise, or when GetFullPath throws on bad characters, the result is null. Example:
        /// "data\a.xml" gives the full path, "..\a.xml" gives null. An empty or null relPath
        /// resolves to the folder itself.
        /// </summary>
        private static string getAppFilePath(string relPath)
        {
            try
            {
                string basePath = Path.GetFullPath(AppFramework.AppPath + Path.DirectorySeparatorChar);
                string fullPath = Path.GetFullPath(AppFramework.AppPath + Path.DirectorySeparatorChar + relPath);
                // basePath keeps its trailing separator, so with base "C:\App\" a sibling path
                // such as "C:\App2\x" fails the prefix test.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// iframename is a frame path. For example, "main &gt; sub" goes from the bench's top
        /// window to its frame "main", then to that frame's child "sub", trimming each segment.
        /// Returns null as soon as a segment is not a direct child. Callers treat an empty name as
        /// the top window before they call this.
        /// </summary>
        private static HtmlWindow getHtmlWindow(MyWebBrowser mwb, string iframename)
        {
            HtmlWindow retHW = mwb.Document.Window;
            string[] sList = iframename.Trim().Split('>');
            for (int i = 0; i < sList.Length; i++)
            {
                // The name is checked before indexing, so a missing segment yields null instead of
                // continuing down the path.
                if (iframesContainName(retHW.Frames, sList[i].Trim()))
                {
                    retHW = retHW.Frames[sList[i].Trim()];
                }
                else
                {
                    retHW = null;
                    break;
                }
            }
            return retHW;
        }

        /// <summary>
        /// An empty frame name returns the bench's own URL; otherwise the frame path decides which
        /// URL is returned. An unknown bench, a missing frame or any exception (such as a window
        /// with no URL yet) gives an empty string.
        /// </summary>
        public static string GetNavUrl(string bname, string iframename)
        {
            try
            {
                AppFramework aFrame = AppFramework.instance();
                MyWebBrowser aMwb = aFrame.GetBench(bname);
                if (aMwb != null)
                {
                    if (iframename.Trim() == string.Empty)
                    {
                        return aMwb.Url.AbsoluteUri;
                    }
                    HtmlWindow hw = getHtmlWindow(aMwb, iframename);
                    if (hw != null)
                    {
                        return hw.Url.AbsoluteUri;
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// An empty frame name navigates the whole bench; otherwise only the resolved frame
        /// navigates. An unknown bench, a missing frame or an error does nothing.
        /// </summary>
        public static void SetNavUrl(string bname, string iframename, string url)
        {
            try
            {
                AppFramework aFrame = AppFramework.instance();
                MyWebBrowser aMwb = aFrame.GetBench(bname);
                if (aMwb != null)
                {
                    if (iframename.Trim() == string.Empty)
                    {
                        aMwb.Navigate(url);
                        return;
                    }
                    HtmlWindow hw = getHtmlWindow(aMwb, iframename);
                    if (hw != null)
                    {
                        hw.Navigate(url);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 执行脚本
        /// </summary>
        /// <param name="bname">浏览器的名称</param>
        /// <param name="iframename">框架的名称</param>
        /// <param name="language">language为执行的语言[如：vbscript或javascript等]</param>
        /// <param name="script">执行script脚本，可以为空字符串</param>
        /// <param name="fscript">执行文件名fscript的内容，可以为一个资源文件，可以为空字符串</param>
        public static void ExecScript(string bname, string iframename, string language, string script, string fscript)
        {
            // File content comes first and the inline script is appended after it with no
            // separator, so the file must end where a new statement can begin. Nothing runs when
            // both are empty. Every failure, including in the script itself, is swallowed.
            try
            {
                AppFramework aFrame = AppFramework.instance();
                MyWebBrowser aMwb = aFrame.GetBench(bname);
                if (aMwb != null)
                {
                    StringBuilder sbScript = new StringBuilder();
                    if (fscript.Trim() != string.Empty)
                    {
                        // fscript resolves inside the application folder. If it is not found
                        // there, or it points outside the folder, the same name is passed to
                        // getrescontent instead.
                        string retFileName = getAppFilePath(fscript);
                        if (retFileName != null && File.Exists(retFileName))
                        {
                            sbScript.Append(File.ReadAllText(retFileName, Encoding.UTF8));
                        }
                        else
                        {
                            sbScript.Append(getrescontent(fscript));
                        }
                    }
                    if (script.Trim() != string.Empty)
                    {
                        sbScript.Append(script.Trim());
                    }
                    if (sbScript.Length > 0)
                    {
                        IHTMLWindow2 DomWindow = null;
                        if (iframename.Trim() == string.Empty)
                        {
                            DomWindow = (IHTMLWindow2)aMwb.Document.Window.DomWindow;
                        }
                        else
                        {
                            HtmlWindow hw = getHtmlWindow(aMwb, iframename);
                            if (hw != null)
                            {
                                // The frame document's own window is taken, so the script runs in
                                // the frame's scope and not in the top page.
                                DomWindow = (IHTMLWindow2)hw.Document.Window.DomWindow;
                            }
                        }

                        if (DomWindow != null)
                        {
                            // language is passed through unchanged. ImportSHBData uses "vbscript"
                            // to call a page routine by name.
                            DomWindow.execScript(sbScript.ToString(), language);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts strre into window.ResultString of the target window, which page script can then
        /// read. The text goes through FatScriptText because it is placed inside a double-quoted
        /// literal. There is no try here, so exceptions reach the caller, unlike in ExecScript.
        /// </summary>
        public static void frameexecScriptBywb(string bname, string iframename, string strre)
        {
            AppFramework aFrame = AppFramework.instance();
            MyWebBrowser aMwb = aFrame.GetBench(bname);
            if (aMwb == null)
            {
                return;
            }
            IHTMLWindow2 DomWindow = null;
            if (iframename.Trim() == string.Empty)
            {
                DomWindow = (IHTMLWindow2)aMwb.Document.Window.DomWindow;
            }
            else
            {
                HtmlWindow hw = getHtmlWindow(aMwb, iframename);
                if (hw != null)
                {
                    DomWindow = (IHTMLWindow2)hw.Document.Window.DomWindow;
                }
            }
            if (DomWindow != null)
            {
                DomWindow.execScript("window.ResultString=\"" + FatScriptText(strre) + "\"", "Javascript");
            }
        }

        /// <summary>
        /// Reads the XML that the element with this id points to through its src attribute. Without
        /// outfile, returns the XML on one line; with outfile, writes it under the application
        /// folder and returns an empty string. An empty string is also returned for a blank id, a
        /// missing element or any failure.
        /// </summary>
        public static string GetXML(string bname, string iframename, string id, string outfile)
        {
            if (id.Trim() == string.Empty)
            {
                return string.Empty;
            }
            string retStr = string.Empty;
            try
            {
                AppFramework aFrame = AppFramework.instance();
                MyWebBrowser aMwb = aFrame.GetBench(bname);
                if (aMwb != null)
                {
                    HtmlWindow hw = null;
                    if (iframename.Trim() == string.Empty)
                    {
                        hw = aMwb.Document.Window;
                    }
                    else
                    {
                        hw = getHtmlWindow(aMwb, iframename);
                    }

                    if (hw != null)
                    {
                        HtmlElement he = hw.Document.GetElementById(id);
                        if (he == null)
                        {
                            return retStr;
                        }

                        string xmlSrc = he.GetAttribute("src");
                        // When the element has no src, the src remembered from an earlier call is
                        // reused. Ids containing "format" use strshbformatsrc, and the others use
                        // strshbsrc. The early return tests only strshbsrc, even for format ids.
                        if (string.IsNullOrEmpty(xmlSrc))
                        {
                            if (string.IsNullOrEmpty(strshbsrc))
                            {
                                return retStr;
                            }
                            if (id.IndexOf("format") >= 0)
                            {
                                xmlSrc = strshbformatsrc;
                            }
                            else
                            {
                                xmlSrc = strshbsrc;
                            }
                        }
                        else
                        {
                            // A non-empty src is remembered for later calls, whose elements may no
                            // longer carry it.
                            if (id.IndexOf("format") >= 0)
                            {
                                strshbformatsrc = xmlSrc;
                            }
                            else
                            {
                                strshbsrc = xmlSrc;
                            }
                        }
                        Uri aUri = aMwb.Url;

                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.Load(xmlSrc.IndexOf("://") > 0 ? xmlSrc : aUri.Scheme + "://" + aUri.Authority + xmlSrc);
                        if (outfile.Trim() != string.Empty)
                        {
                            // Forward slashes from script are turned into the platform separator
                            // before the path is resolved inside the application folder.
                            outfile = outfile.Replace('/', Path.DirectorySeparatorChar);
                            string retFileName = getAppFilePath(outfile);
                            if (retFileName == null)
                            {
                                return string.Empty;
                            }
                            // The file is written as UTF-8, so any GBK or GB2312 encoding
                            // declaration is rewritten to utf-8 to match the bytes.
                            File.WriteAllText(retFileName, xmldoc.OuterXml.Replace("encoding=\"GBK\"", "encoding=\"utf-8\"").Replace("encoding=\"GB2312\"", "encoding=\"utf-8\""), Encoding.UTF8);
                        }
                        else
                        {
                            //解决部分环境下excel报表转换界面错误问题
                            retStr = xmldoc.OuterXml.Replace("\r", " ").Replace("\n", " ");
                        }
                    }
                }
                return retStr;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Replaces the element with this id by a new xml element with the same id, appended at the
        /// end of the body. The content comes from infile when it exists inside the application
        /// folder, otherwise from strxml, and is empty when neither gives any. The return value is
        /// an empty string in every path. A missing element leaves the page unchanged.
        /// </summary>
        public static string SetXML(string bname, string iframename, string id, string infile, string strxml)
        {
            if (id.Trim() == string.Empty)
            {
                return string.Empty;
            }
            string retStr = string.Empty;
            try
            {
                AppFramework aFrame = AppFramework.instance();
                MyWebBrowser aMwb = aFrame.GetBench(bname);
                if (aMwb != null)
                {
                    HtmlWindow hw = null;
                    if (iframename.Trim() == string.Empty)
                    {
                        hw = aMwb.Document.Window;
                    }
                    else
                    {
                        hw = getHtmlWindow(aMwb, iframename);
                    }

                    if (hw != null)
                    {
                        HtmlDocument hd = hw.Document;
                        HtmlElement he = hd.GetElementById(id);
                        if (he == null)
                        {
                            return retStr;
                        }

                        IHTMLDOMNode ihdn = he.DomElement as IHTMLDOMNode;
                        // The old element is removed before the new content is read, so a failure
                        // after this point leaves the page without it.
                        ihdn.parentNode.removeChild(ihdn);

                        // ImportSHBData passes an empty infile, which resolves to the application
                        // folder itself. File.Exists is false for a folder, so strxml is used.
                        string retFileName = getAppFilePath(infile);
                        StringBuilder xmlSrc = new StringBuilder();
                        if (retFileName != null && File.Exists(retFileName))
                        {
                            xmlSrc.Append(File.ReadAllText(retFileName, Encoding.UTF8));
                        }
                        else if (!string.IsNullOrEmpty(strxml))
                        {
                            xmlSrc.Append(strxml);
                        }

                        HtmlElement xhe = hd.CreateElement("xml");
                        xhe.Id = id;
                        hd.Body.AppendChild(xhe);
                        xhe.InnerHtml = xmlSrc.ToString();
                    }
                }
                return retStr;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 导入上报数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filetype">0-excel、1-xml</param>
        /// <returns></returns>
        public static string ImportSHBData(string key,string filetype,string hj)
        {
            // Result codes: "1" means no stored row, "2" means the format differs from the
            // template, a JSON-like diff means the XML data differs and the merged document was
            // cached, "4" means success, and "0" means writing back failed. Other exceptions, such
            // as bad XML, reach the caller. Rows are selected by the current year.
            string strSearchYear = DateTime.Now.Year.ToString();
            XmlDocument xdataDoc = null;
            // Single quotes in key are doubled inside the SQL literal. Example: key a'b gives "
            // tableid='a''b' and parnum=" followed by the year.
            string wContion = " tableid='" + (key ?? "").Replace("'", "''") + "' and parnum=" + strSearchYear;
            if (key == "eb_jtetbj")
            {//上报主表为“eb部分”
                // For this key an empty hj is read from the hjfl00 attribute of the page's report
                // data. It defaults to "0" when the attribute, the node or the load is missing.
                // The loaded document is kept as xdataDoc.
                if (hj == "")
                {
                    try
                    {
                        string strDomData = GetXML("external", "main", "reportdatadoc", "");
                        xdataDoc = new XmlDocument();
                        xdataDoc.LoadXml(strDomData);
                        XmlNode xhjfl00ele = xdataDoc.SelectSingleNode("//ReportData/MainData");
                        if (xhjfl00ele != null)
                        {//户籍非流动人口
                            hj = xhjfl00ele.Attributes["hjfl00"] == null ? "0" : xhjfl00ele.Attributes["hjfl00"].Value;
                        }
                        else
                        {
                            hj = "0";
                        }
                    }
                    catch (Exception)
                    {
                        hj = "0";
                    }
                }
                // hj "0" selects printtype '2', and any other value selects '3'. Every other key
                // uses '1'.
                wContion += " and printtype='" + (hj == "0" ? 2 : 3) + "'";
            }
            else
            {
                wContion += " and printtype='1'";
            }
            XmlDocument xmlData = null;
            string strData = "", strErr = "";
            string strSql = "select tablebody from ReportHtml where " + wContion;
            // The where clause is kept so that updateYeyRecords, possibly called later through
            // ConfirmImportShBData, marks the same row.
            strshbwhere = wContion;
            object obj = AccessSQL.ExecuteScalar(strSql, out strErr);
            if (obj == null || obj.ToString() == "")
            {
                return "1";//没有数据
            }
            strData = obj.ToString();

            // The page's current format document comes from element "reportformatdoc" in frame
            // "main" of bench "external".
            string strdoc = GetXML("external", "main", "reportformatdoc", "");
            XmlDocument xcurdoc = new XmlDocument();
            xcurdoc.LoadXml(strdoc);

            XmlDocument xformatdoc = null;
            //模版文件与当前表格式对比
            string strformat = SHBFormat.DictSHBFormat[key];
            // An empty template for the key skips the format check.
            if (!string.IsNullOrEmpty(strformat))
            {
                xformatdoc = new XmlDocument();
                xformatdoc.LoadXml(strformat);
                string strformatdiff = formatDiff(xcurdoc, xformatdoc);
                if (strformatdiff == "1")
                {
                    return "2";//和当前表个数或名称不一致
                }
            }
            // xdataDoc is already set only on the hj lookup path. Otherwise filetype "0" takes the
            // stored data from SHBFormat.DictSHBData and any other value takes the page's current
            // report data.
            if (xdataDoc == null)
            {
                string dataDoc = filetype == "0" ? SHBFormat.DictSHBData[key] : GetXML("external", "main", "reportdatadoc", "");
                xdataDoc = new XmlDocument();
                xdataDoc.LoadXml(dataDoc);
            }
            // strData cannot be empty here because of the earlier check, so xmlData is always
            // built.
            if (strData != "")
            {//非空数据项
                strData = dataToXml(key, strData, "");
                xmlData = new XmlDocument();
                xmlData.LoadXml(strData);
            }
            // With XML input, any difference is returned instead of applied. The merged document
            // replaces any earlier cache entry for the key and waits for ConfirmImportShBData.
            // Double quotes are backslash-escaped so the result can sit inside a script string.
            if (filetype == "1" && strData != "")
            {//xml文件需要差异性对比
                string strdatadiff = dataDiff(xdataDoc, xmlData, hj);
                if (strdatadiff != "")
                {
                    xdataDoc.SelectSingleNode("//ReportData").InnerXml = xmlData.SelectSingleNode("//ReportData").InnerXml;
                    if (!hsshbdoc.ContainsKey(key))
                    {
                        hsshbdoc.Add(key, xdataDoc);
                    }
                    else
                    {
                        hsshbdoc[key] = xdataDoc;
                    }
                    return strdatadiff.Replace("\"", "\\\"");
                }
            }
            // Only the inner XML of ReportData is replaced, so the page document keeps its own
            // ReportData element and attributes.
            xdataDoc.SelectSingleNode("//ReportData").InnerXml = xmlData.SelectSingleNode("//ReportData").InnerXml;

            try
            {
                // The order matters: the data element is replaced first, the page routine
                // loadThisReportData then reads it, and finally the row is marked and the
                // databases are saved.
                SetXML("external", "main", "reportdatadoc", "", xdataDoc.OuterXml);
                ExecScript("external", "main", "vbscript", "loadThisReportData", "");
                updateYeyRecords();
                return "4";//导入成功
            }
            catch (Exception)
            {
                return "0";
            }
        }

        /// <summary>
        /// Applies the document that ImportSHBData cached for this key. Returns "" on success, "1"
        /// when nothing is cached and "0" on an exception. The cache entry is not removed, so a
        /// confirm can be repeated.
        /// </summary>
        public static string ConfirmImportShBData(string key)
        {
            try
            {
                if (hsshbdoc.ContainsKey(key))
                {
                    SetXML("external", "main", "reportdatadoc", "", ((XmlDocument)hsshbdoc[key]).OuterXml);
                    ExecScript("external", "main", "vbscript", "loadThisReportData", "");
                    updateYeyRecords();
                }
                else
                {
                    return "1";//保存的对比数据丢失
                }
            }
            catch (Exception)
            {
                return "0";
            }
            return "";
        }

        /// <summary>
        /// 更新数据表字段
        /// </summary>
        public static void updateYeyRecords()
        {
            // Marks shstate=1 on the rows matched by the where clause last built in ImportSHBData,
            // so it relies on that method having run first. The SQL error text in retStr is not
            // checked before SaveAllToZip.
            string retStr = "";
            string strSql = " update ReportHtml set shstate=1 where " + strshbwhere + ";";
            AccessSQL.ExecuteNonQuery(strSql, out retStr);
            DomDataBase.instance().SaveAllToZip(0);
        }

        /// <summary>
        /// Turns a flat object text such as {"x1":"5","x2":"7"} into &lt;ReportData
        /// ReportCode="key"&gt;&lt;MainData  x1="5" x2="7"
        /// ...&gt;&lt;/MainData&gt;&lt;/ReportData&gt;. Quotes are stripped from names, while each
        /// value is copied as written, quotes included. There is no escaping, so a comma splits a
        /// value into another pair, text after a second colon in a value is dropped, and a piece
        /// with no colon throws.
        /// </summary>
        private static string dataToXml(string key, string strdata, string isup)
        {
            if (string.IsNullOrEmpty(strdata))
            {
                return "";
            }
            string[] setParm = strdata.TrimStart('{').TrimEnd('}').Split(',');
            StringBuilder sbXmlStr = new StringBuilder("<ReportData ReportCode=\"" + key + "\"><MainData ");
            for (int i = 0; i < setParm.Length; i++)
            {
                if (!string.IsNullOrEmpty(setParm[i]))
                {
                    string[] sp = setParm[i].Split(':');
                    string spName = sp[0].Replace("\\\"", "").Replace("\"", "");
                    sbXmlStr.Append(" " + spName + "=" + sp[1] + "");
                }
            }
            // The System DOM is loaded on demand because the organisation and user attributes
            // below come from its Reports/Config node.
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNode xELE = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports/Config");
            if (xELE != null)
            {
                // isup "1" leaves out dljgnm, jgnm00, lrr000 and both date stamps, keeping only
                // the two name attributes. ImportSHBData passes "", so all are added. A Config
                // node that lacks one of these attributes throws.
                if (isup != "1")
                {
                    sbXmlStr.Append(" dljgnm=\"" + xELE.Attributes["jgnm"].Value + "\"");
                    sbXmlStr.Append(" jgnm00=\"" + xELE.Attributes["jgnm"].Value + "\"");
                    sbXmlStr.Append(" lrr000=\"" + xELE.Attributes["lrr"].Value + "\"");
                }
                sbXmlStr.Append(" jgmc00=\"" + xELE.Attributes["dljgmc"].Value + "\"");
                sbXmlStr.Append(" dljgmc=\"" + xELE.Attributes["dljgmc"].Value + "\"");
            }
            if (isup != "1")
            {
                // yyyymm is the current year and month as six digits, and lrrq00 is the current
                // date as eight digits.
                sbXmlStr.Append(" yyyymm=\"" + DateTime.Now.ToString("yyyyMM") + "\"");
                sbXmlStr.Append(" lrrq00=\"" + DateTime.Now.ToString("yyyyMMdd") + "\"");
            }
            return sbXmlStr.ToString() + "></MainData></ReportData>";
        }

        /// <summary>
        /// Here xcurdoc is the page's data and xdatadoc the imported data. Each imported MainData
        /// attribute that the page also has, and that is not listed in exceptstr, is written out as
        /// a name/value pair. Differing values are wrapped in a red anchor whose title shows the
        /// page's value. A string is returned only when at least one value differs; otherwise the
        /// result is "".
        /// </summary>
        private static string dataDiff(XmlDocument xcurdoc, XmlDocument xdatadoc, string hj)
        {
            if (xcurdoc == null || xdatadoc == null)
            {
                return "";
            }
            StringBuilder datadiff = new StringBuilder();
            bool dataHasDiff = false;
            XmlNode xcd = xcurdoc.SelectSingleNode("//ReportData/MainData");
            XmlNode xdd = xdatadoc.SelectSingleNode("//ReportData/MainData");
            // Each name is looked up with @ on both sides, so only whole names match; "@lrr@"
            // would not match lrr000.
            string exceptstr = "@dljgnm@guid00@jgmc00@jgnm00@lrr000@lrrq00@sbbz00@lsh000@yyyymm@";
            for (int j = 0; j < xdd.Attributes.Count; j++)
            {
                string fldName = xdd.Attributes[j].Name;
                if (exceptstr.IndexOf("@" + fldName + "@") < 0 && xcd.Attributes[fldName] != null)
                {
                    string fldValue = xdd.Attributes[fldName].Value;
                    string fldCurValue = xcd.Attributes[fldName].Value;
                    if (fldValue != fldCurValue)
                    {
                        int t;
                        // When both values are integers, the title also shows imported minus page.
                        // Example: imported "12" and page "10" show page value 10, a difference of
                        // 2, and text 12.
                        if (int.TryParse(fldValue, out t) && int.TryParse(fldCurValue, out t))
                        {
                            datadiff.Append("\"" + fldName + "\":\"<a style='color:red' title='上报系统数据为："
                                + fldCurValue + "，相差：" + (int.Parse(fldValue) - int.Parse(fldCurValue)) + "'>"
                                + fldValue + "<\\/a>\"");
                        }
                        else
                        {
                            // The closing tag is written as <\/a> so the text can sit inside a
                            // script string without ending a script block.
                            datadiff.Append("\"" + fldName + "\":\"<a style='color:red' title='上报系统数据为："
                                + fldCurValue + "'>"
                                + fldValue + "<\\/a>\"");
                        }
                        dataHasDiff = true;
                    }
                    else
                    {
                        datadiff.Append("\"" + fldName + "\":\"" + xdd.Attributes[fldName].Value + "\"");
                    }
                    datadiff.Append(",");
                }
            }
            if (dataHasDiff)
            {
                if (hj != "")
                {//非流动人口对比增加户籍上报
                    // hj "0" and "1" map to the two labels; any other non-empty hj adds an empty
                    // hjfl00.
                    datadiff.Append("\"hjfl00\":\"" + (hj == "0" ? "本市" : hj == "1" ? "外地" : "") + "\",");
                }
                // This yyyymm holds only the four-digit year, unlike the year-month used in
                // dataToXml.
                datadiff.Append("\"yyyymm\":\"" + DateTime.Now.Year + "\"");
                return "{" + datadiff.ToString().TrimEnd(',') + "}";
            }
            return "";
        }

        /// <summary>
        /// Returns "1" on a mismatch and "" otherwise. ReportFile attributes are compared by
        /// position: each attribute of the current format must have the same value at the same
        /// index in the template, names are not compared, and extra template attributes are
        /// ignored.
        /// </summary>
        private static string formatDiff(XmlDocument xcurdoc, XmlDocument xformatdoc)
        {
            if (xcurdoc == null || xformatdoc == null)
            {
                return "";
            }
            XmlNode xcd = xcurdoc.SelectSingleNode("//ReportFile");
            XmlNode xdd = xformatdoc.SelectSingleNode("//ReportFile");
            for (int i = 0; i < xcd.Attributes.Count; i++)
            {
                if (i >= xdd.Attributes.Count || xdd.Attributes[i] == null
                    || xdd.Attributes[i].Value != xcd.Attributes[i].Value)
                {
                    return "1";
                }
            }
            XmlNodeList xcd1 = xcd.SelectNodes("MainDataItems/DataItem");
            XmlNodeList xdd1 = xdd.SelectNodes("MainDataItems/DataItem");
            if (xcd1 == null || xdd1 == null)
            {
                return "";
            }
            // Each current DataItem needs a template DataItem with the same Name whose attributes
            // match by position. Template items with no current counterpart are ignored. Example:
            // current items A and B against template A, B and C still match.
            foreach (XmlNode x in xcd1)
            {
                XmlNode x1 = xdd.SelectSingleNode("MainDataItems/DataItem[@Name='" + x.Attributes["Name"].Value + "']");
                if (x1 == null)
                {
                    return "1";
                }
                for (int j = 0; j < x.Attributes.Count; j++)
                {
                    if (x1.Attributes[j] == null
                        || x1.Attributes[j].Value != x.Attributes[j].Value)
                    {
                        return "1";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 替代函数
        /// </summary>
        /// <param name="str"></param>
        /// <param name="arrStr"></param>
        public static void funcAgent(string str, params string[] arrStr)
        {
            // Dispatches a name from script to one of three tree helpers and passes the whole
            // argument array on. Unknown names do nothing.
            switch (str)
            {
                case "createSubTree":
                    createSubTree(arrStr);
                    break;

                case "BuildTreeNode":
                    BuildTreeNode(arrStr);
                    break;

                case "DeleteNode":
                    DeleteNode(arrStr);
                    break;
            }
        }

        /// <summary>
        /// Expected order of info: dom name, parent ID, level number, the lastTagIsNull flag, idstr
        /// and namestr. The parent is found at the level path from getLevelString, and one script
        /// is then built that fills dom.nodeattribute and calls the page's BuildTreeNode for each
        /// child. All of it runs in a single execScript call.
        /// </summary>
        public static void createSubTree(string[] info)
        {
            string dom = info[0];
            string PId = info[1];
            string TagNameNo = info[2];
            bool lastTagIsNull = Convert.ToBoolean(info[3]);
            string idstr = info[4];
            string namestr = info[5];

            XmlDocument xmldoc = (XmlDocument)DomDataBase.instance().domDB[dom];
            XmlNode nowParentNode;
            nowParentNode = xmldoc.SelectSingleNode("/" + getLevelString(Convert.ToInt32(TagNameNo), dom)[0] + "[@ID ='" + PId + "']");

            string jsString = "";
            // tmp has one slot per child, enough even when every name is distinct.
            string[] tmp = new string[nowParentNode.ChildNodes.Count];
            int arrCount = 0;
            // Children are visited from last to first, but each piece is put in front of the
            // script, so the script keeps document order.
            for (int i = nowParentNode.ChildNodes.Count - 1; i > -1; i--)
            {
                string sb = "";
                sb = sb + dom + ".nodeattribute=[]; ";
                string strID = nowParentNode.ChildNodes[i].Attributes["ID"].Value;
                string[] arrNodeattribute = GetDomAttrByNode(dom, nowParentNode.ChildNodes[i]);
                // For last-level tags the first attribute is replaced by the namestr attribute,
                // and children whose value was already seen are skipped. Because the scan runs
                // backward, the last occurrence in the document is the one kept.
                if (lastTagIsNull && arrNodeattribute[1] == (string)AppSystem.LastTagName[dom])
                {
                    arrNodeattribute[0] = nowParentNode.ChildNodes[i].Attributes[namestr].Value;
                    //去重复
                    bool flag = false;
                    for (int k = 0; k < arrCount; k++)
                    {
                        if (arrNodeattribute[0] == tmp[k])
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        continue;
                    }
                    tmp[arrCount] = arrNodeattribute[0];
                    arrCount = arrCount + 1;
                }
                for (int j = 0; j < arrNodeattribute.Length; j++)
                {
                    // Each value goes through FatScriptText before it is placed inside single
                    // quotes.
                    sb = sb + dom + ".nodeattribute[" + j + "]='" + FatScriptText(arrNodeattribute[j]) + "'; ";
                }
                sb = sb + "BuildTreeNode('" + dom + "','" + PId + "','" + strID + "',''); ";
                jsString = sb + jsString;
            }
            if (jsString != "")
            {
                AppFramework.jc.htmlWin.execScript(jsString, "Javascript");
            }
        }
        /// <summary>
        /// Expected order: dom, root ID, node ID, the ID passed to GetDomAttribute, and idstr,
        /// which becomes the fourth argument of the page's BuildTreeNode.
        /// </summary>
        public static void BuildTreeNode(string[] IDlist)
        {
            string dom = IDlist[0];
            string rootID = IDlist[1];
            string thisNodeID = IDlist[2];
            string thispdrID = IDlist[3];
            string idstr = IDlist[4];
            string jsString = dom + ".nodeattribute=[]; ";
            string[] nodeattribute = GetDomAttribute(dom, thisNodeID, thispdrID);
            for (int i = 0; i < nodeattribute.Length; i++)
            {
                jsString = jsString + dom + ".nodeattribute[" + i + "]='" + nodeattribute[i] + "'; ";
            }
            jsString = jsString + "BuildTreeNode('" + dom + "','" + rootID + "','" + thisNodeID + "','" + idstr + "'); ";
            AppFramework.jc.htmlWin.execScript(jsString, "Javascript");
        }

        /// <summary>
        /// Takes the node held in AppSystem.DelNode for this dom, imports it at the end of the
        /// AppSystem.temp document and drops the held entry. The page then builds it under rootID.
        /// A second call for the same dom has no held node left.
        /// </summary>
        public static void DeleteNode(string[] IDlist)
        {
            string dom = IDlist[0];
            string rootID = IDlist[1];
            string thisNodeID = IDlist[2];
            XmlNode newxn = ((XmlDocument)AppSystem.temp[dom]).ImportNode((XmlNode)AppSystem.DelNode[dom], true);
            ((XmlDocument)AppSystem.temp[dom]).DocumentElement.AppendChild(newxn);
            AppSystem.DelNode.Remove(dom);
            string ID = newxn.Attributes["ID"].Value;
            string[] nodeattribute = GetDomAttrByNode(dom, newxn);
            string jsString = dom + ".nodeattribute=[]; ";
            for (int i = 0; i < nodeattribute.Length; i++)
            {
                jsString = jsString + dom + ".nodeattribute[" + i + "]='" + nodeattribute[i] + "'; ";
            }
            jsString = jsString + "BuildTreeNode('" + dom + "','" + rootID + "','" + ID + "',''); ";
            AppFramework.jc.htmlWin.execScript(jsString, "Javascript");
        }

        public static string setActivateInfo(string str)
        {
            // While ishandlelog is set, an empty string is returned and AppSystem is not called.
            if (ishandlelog)
            {
                return "";
            }
            else
            {
                return AppSystem.setActivateInfo(str);
            }
        }

        public static string confirmActivate(string str)
        {
            // This and the next few methods pass script calls straight to AppSystem and return its
            // strings.
            return AppSystem.confirmActivate(str);
        }

        public static string getPNoAndRNo()
        {
            return AppSystem.getPNoAndRNo();
        }

        public static string getRNo(string str)
        {
            return AppSystem.getRNo(str);
        }

        #region "在线更新"
        /// <summary>
        /// 在线更新：关闭程序，加载自动更新程序。
        /// </summary>
        /// <returns></returns>
        public static string onlineUpgrade(string issave)
        {
            // The order matters. First config is saved to tempfolder\config.txt as UTF-8 bytes,
            // then the page HTML is deleted, and the databases are either discarded (issave "2")
            // or saved. After the context menu closes, the updater starts only once the data file
            // is gone or the wait runs out. Returns "0" if any step throws.
            try
            {
                //初始化在线更新文件，备份config数据
                string config = reg.getstrConfig();
                string filestr = AppFramework.AppPath + "\\" + tempfolder + "\\config.txt";
                if (System.IO.File.Exists(filestr))
                {
                    System.IO.File.Delete(filestr);
                }

                if (!System.IO.Directory.Exists(AppFramework.AppPath + "\\" + tempfolder))
                {
                    System.IO.Directory.CreateDirectory(AppFramework.AppPath + "\\" + tempfolder);
                }

                using (System.IO.FileStream fs = System.IO.File.Create(filestr))
                {
                    byte[] info = new System.Text.UTF8Encoding(true).GetBytes(config);
                    fs.Write(info, 0, info.Length);
                }

                /// 关闭数据库
                /// 先删除html
                DomDataBase.instance().delHtml();
                if (issave == "2")
                {
                    DomDataBase.instance().NotSave();
                }
                else
                {
                    DomDataBase.instance().SaveAllAndExit();
                }

                AppFramework.instance().contextMenu.Close();

                //判断ZIP文件是否写入完成
                DateTime fileWaitTime = DateTime.Now;
                // Polls once a second. Example: if DomDataBase.xmlPath still exists after 120000
                // ms, the loop stops waiting and the update goes ahead anyway.
                while (System.IO.File.Exists(DomDataBase.xmlPath))
                {
                    //最大等待时间为2分钟
                    if (Function.DateTickDiff(fileWaitTime, DateTime.Now) > (1000 * 60 * 2))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }

                // After the updater starts, the application's processes are killed and the
                // application exits, so "1" may never reach the page.
                System.Diagnostics.Process.Start(appUpdatename);
                WindowProcess.killSylenexProcess();
                Application.Exit();
            }
            catch
            {
                return "0";
            }
            return "1";
        }
        #endregion

        public static string ReportBug(string str)
        {
            return AppSystem.ReportBug(str);

        }

        public static string DeleteBackupOfExit(string RetainMonth)
        {
            // The minus sign is prepended as text, so "3" becomes -3 months. An already negative
            // value such as "-2" gives "--2", and int.Parse throws.
            DateTime month_delete = DateTime.Now.AddMonths(int.Parse("-" + RetainMonth));
            string path = Application.StartupPath + "\\History";
            // A missing History folder throws here, outside the per-folder try.
            string[] dir = Directory.GetDirectories(path);
            string time = month_delete.ToString("yyyy-MM-dd");
            for (int i = 0; i < dir.Length; i++)
            {
                try
                {
                    string short_time = Path.GetFileName(dir[i]);
                    // Folder names are compared as strings with the yyyy-MM-dd cutoff. Names in
                    // that same format sort by date, so older folders are deleted with their
                    // contents. The first failure returns "0" and leaves the rest unchecked.
                    if (short_time.CompareTo(time) < 0)
                    {
                        Directory.Delete(dir[i], true);
                    }
                }
                catch (Exception)
                {
                    string msg = "0";
                    return msg;
                }
            }
            return "1";
        }

        /// <summary>
        /// Stores type in the BackupOfExit node, creating it under Systems when it is missing.
        /// Backup on exit is enabled only for "1". The System DOM is saved and a label is returned
        /// for display.
        /// </summary>
        public static string OpenBackupOfExit(string type)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNode xele = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//BackupOfExit");
            if (xele == null)
            {
                xele = CreateNewNode("System", "BackupOfExit", null, null);
                ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems").AppendChild(xele);
            }
            xele.InnerText = type;
            AppSystem.backupOnExit = (type == "1") ? true : false;
            DomDataBase.instance().Save("System");
            return (type == "1") ? "开启" : "关闭";
        }

        public static string LoadBackupOfExit()
        {
            // Unlike OpenBackupOfExit, this does not load the System DOM first. A missing node is
            // created with "1", so backup on exit starts enabled.
            XmlNode xele = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//BackupOfExit");
            if (xele == null)
            {
                xele = CreateNewNode("System", "BackupOfExit", null, null);
                ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems").AppendChild(xele);
                xele.InnerText = "1";
                DomDataBase.instance().Save("System");
                AppSystem.backupOnExit = true;
                return "开启";
            }
            AppSystem.backupOnExit = (xele.InnerText == "1") ? true : false;
            return (xele.InnerText == "1") ? "开启" : "关闭";
        }

        /// <summary>
        /// These methods forward to AppSystem and return its strings unchanged.
        /// </summary>
        public static string getWebServer()
        {
            return AppSystem.getWebServer();
        }

        public static string setWebServer(string str)
        {
            return AppSystem.setWebServer(str);
        }

        public static string testUpgradeWeb(string str)
        {
            return AppSystem.testUpgradeWeb(str);
        }

        public static string setUpgradeServer(string str)
        {
            return AppSystem.setUpgradeServer(str);
        }

        public static string getSchool()
        {
            return AppSystem.getSchool();
        }

        public static void ClearPeopleXml()
        {
        }
        /// <summary>
        /// Both overloads pass the reload straight to AppSystem; the longer one also passes the tag
        /// and label names.
        /// </summary>
        public static void ReloadXml(string DomName, int type)
        {
            AppSystem.ReloadXml(DomName, type);
        }
        public static void ReloadXml(string DomName, int type, string firstTagName, string fileTagName, string lastTagName, string idlabel, string namelabel)
        {
            AppSystem.ReloadXml(DomName, type, firstTagName, fileTagName, lastTagName, idlabel, namelabel);
        }
        /// <summary>
        /// Both overloads forward to AppSystem with a string or an XmlNode value.
        /// </summary>
        public static void AddHashtable(Hashtable hs, string name, string value)
        {
            AppSystem.AddHashtable(hs, name, value);
        }

        public static void AddHashtable(Hashtable hs, string name, XmlNode value)
        {
            AppSystem.AddHashtable(hs, name, value);
        }
    }
}
