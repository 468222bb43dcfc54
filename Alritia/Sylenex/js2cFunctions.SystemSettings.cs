/*
 * Reads and writes application settings kept in cached XML documents, and returns most of them as
 * JavaScript assignment strings or as fields joined by Sp separators for a browser-hosted front
 * end. Nearly every method uses the same pattern: if the "System", "Tip" or "School" entry in
 * DomDataBase.instance().domDB is null, it calls LoadXmlDom or GetRootDomID first, then queries
 * that entry with XPath and calls Save after changing it. Other methods handle files and external
 * services: exporting zip packages, writing print-font CSS, reading paper sizes, and uploading
 * data to a remote server. The Access-backed pantry and scheme helpers store XML payloads
 * encrypted and decrypt them when read.
 */
using Alritia.WebFramework;
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Web.Script.Serialization;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 导出文件
        /// <summary>
        /// With no equal to "1", shows a save dialog and copies the temporary wxpt.zip to the
        /// chosen path, overwriting any file there, then deletes the temporary copy and returns
        /// "1". A failed copy returns "0". Cancelling the dialog returns "" and leaves the
        /// temporary zip in place. Any other value of no just deletes the temporary zip and returns
        /// "".
        /// </summary>
        public static string downZipdata(string no)
        {
            string filePath = Application.StartupPath + "\\Data\\temp\\wxpt.zip";
            if (no == "1")
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                string filename = "wxpt.zip";
                saveFile.FileName = filename;
                saveFile.Filter = "Zip (*.zip)|*.zip";
                saveFile.Title = "上报到微信平台数据";
                saveFile.RestoreDirectory = true;
                saveFile.AddExtension = true;
                if (saveFile.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        File.Copy(filePath, saveFile.FileName, true);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        return "1";
                    }
                    catch (Exception ex)
                    {
                        return "0";
                    }
                }
            }
            else if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            return "";
        }
        #endregion

        #region Pantry记录
        /// <summary>
        /// Finds the FO node with the latest DAY inside a half-year window of the previous year and
        /// returns its ID, or "" if none falls inside. An FO node with ID curmid must exist, or
        /// reading its DAY throws. Example: a DAY in March gives the window 0130 to 0730 of the
        /// year before; a DAY in October gives 0801 to 1231 of the year before. Both bounds are
        /// exclusive.
        /// </summary>
        public static string getLastMid(string curmid, XmlDocument xdoc)
        {
            XmlNode Fonode = xdoc.SelectSingleNode("//FO[@ID='" + curmid + "']");
            DateTime fonow = Convert.ToDateTime(Fonode.Attributes["DAY"].Value);
            int fom1 = fonow.Month;
            string[] fodays = new string[2];
            if (1 <= fom1 && fom1 <= 7)
            {
                fodays[1] = fonow.Year - 1 + "0730";
                fodays[0] = fonow.Year - 1 + "0130";
            }
            else
            {
                fodays[1] = fonow.Year - 1 + "1231";
                fodays[0] = fonow.Year - 1 + "0801";
            }
            string foid = "", fodate = "";
            // translate removes the dashes from DAY so XPath can compare it as a number against
            // the yyyyMMdd bounds.
            XmlNodeList fonowlist = xdoc.SelectNodes("//FO[translate(@DAY,'-','')< " + fodays[1] + " and translate(@DAY,'-','')>" + fodays[0] + "]");
            for (int k = 0; k < fonowlist.Count; k++)
            {
                string fodt = fonowlist[k].Attributes["DAY"].Value;

                // Keeps the greatest DAY string found so far. The first node is always taken
                // because fodate starts empty.
                if (fodate == "" || fodt.CompareTo(fodate) > 0)
                {
                    foid = fonowlist[k].Attributes["ID"].Value;
                    fodate = fodt;
                }
            }
            return foid;
        }
        #endregion

        #region 皮肤
        /// <summary>
        /// Builds "Global.Skins.arrSkin=[...];" with one ['NA','IMG'+Sp.s4+'CSS'] entry per Skin,
        /// then appends the assignments of the default skin's image path and CSS. Every Skin needs
        /// NA, IMG, CSS and DEF attributes. If several have DEF="1", the last one wins. If none
        /// does, no default assignments are appended.
        /// </summary>
        public static string getstrSkin()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNodeList skinList = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//Skins/Skin");
            StringBuilder strSkin = new StringBuilder("Global.Skins.arrSkin=[");
            string defSkin = "";
            for (int i = 0; i < skinList.Count; i++)
            {
                strSkin.Append("['" + skinList[i].Attributes["NA"].Value + "','" + skinList[i].Attributes["IMG"].Value + Sp.s4 + skinList[i].Attributes["CSS"].Value + "'],");
                if (skinList[i].Attributes["DEF"].Value == "1")
                {
                    defSkin = "Global.imgPath='" + skinList[i].Attributes["IMG"].Value + "';Global.CSS = '" + skinList[i].Attributes["CSS"].Value + "';";
                }
            }
            // Removes the trailing comma left by the loop. The Count check keeps an empty list as
            // "[]".
            if (skinList.Count > 0)
                strSkin.Remove(strSkin.Length - 1, 1);
            strSkin.Append("];");
            return strSkin.Append(defSkin).ToString();
        }
        #endregion

        #region 修改皮肤
        /// <summary>
        /// Clears DEF on the current default skin, then sets DEF="1" on the skin whose NA equals
        /// str. Save runs even after a failure, so a change made before an exception is still
        /// written.
        /// </summary>
        public static string changeSkin(string str)
        {
            string returnstr = "";
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            try
            {
                XmlNode oldSkin = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Skins/Skin[@DEF='1']");
                SetAttribute(oldSkin, "DEF", "0");
                XmlNode newSkin = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/Skins/Skin[@NA='" + str + "']");
                SetAttribute(newSkin, "DEF", "1");
                returnstr = "修改成功！";
            }
            catch (Exception ex)
            {
                returnstr = "修改失败！";
            }
            DomDataBase.instance().Save("System");
            return returnstr;
        }
        #endregion

        #region 语音配置
        /// <summary>
        /// Returns JavaScript setting Global.Tip.isLater from the Tips root's IS,
        /// Global.Tip.isMonth from the Tip whose ID is the current month number (1–12), and
        /// Global.Tip.arrTip from the T attributes of that month's child Tip nodes. Unlike
        /// getstrSkin, the result ends with "]" and no semicolon. A missing month node throws.
        /// </summary>
        public static string getstrTip()
        {
            if (DomDataBase.instance().domDB["Tip"] == null)
            {
                LoadXmlDom("Tip");
            }
            StringBuilder strTip = new StringBuilder();
            XmlNodeList tipList = ((XmlNode)DomDataBase.instance().domDB["Tip"]).SelectNodes("//Tips");
            strTip.Append("Global.Tip.isLater='" + tipList[0].Attributes["IS"].Value + "';");
            XmlNode tipMonth = tipList[0].SelectSingleNode("//Tips/Tip[@ID='" + DateTime.Now.Month + "']");
            strTip.Append("Global.Tip.isMonth='" + tipMonth.Attributes["IS"].Value + "';" +
                "Global.Tip.arrTip=[");
            // The path starts with //, so it is evaluated from the document root, not relative to
            // tipList[0].
            tipList = tipList[0].SelectNodes("//Tips/Tip[@ID='" + DateTime.Now.Month + "']/Tip");
            for (int i = 0; i < tipList.Count; i++)
            {
                strTip.Append("'" + tipList[i].Attributes["T"].Value + "',");
            }
            if (tipList.Count > 0)
                strTip.Remove(strTip.Length - 1, 1);
            strTip.Append("]");
            return strTip.ToString();
        }
        #endregion

        #region 修改语音配置
        /// <summary>
        /// str holds two values separated by Sp.s4: the current month's IS, then the root Tips IS.
        /// With fewer than two parts, the index error is caught and the failure message is
        /// returned. The month value may already have been set by then, and Save still runs.
        /// </summary>
        public static string changeTip(string str)
        {
            string returnstr = "";
            if (DomDataBase.instance().domDB["Tip"] == null)
            {
                LoadXmlDom("Tip");
            }
            string[] arr = str.Split(new string[] { Sp.s4 }, StringSplitOptions.None);
            try
            {
                XmlNode tipMonth = ((XmlNode)DomDataBase.instance().domDB["Tip"]).SelectSingleNode("Tips/Tip[@ID='" + DateTime.Now.Month + "']");
                SetAttribute(tipMonth, "IS", arr[0]);
                XmlNode tipLater = ((XmlNode)DomDataBase.instance().domDB["Tip"]).SelectSingleNode("Tips");
                SetAttribute(tipLater, "IS", arr[1]);
                returnstr = "修改成功！";
            }
            catch
            {
                returnstr = "修改失败！";
            }
            DomDataBase.instance().Save("Tip");
            return returnstr;
        }
        #endregion

        #region 显示方式
        /// <summary>
        /// Returns the text of the first Systems/SortNum element. It throws if that element is
        /// absent.
        /// </summary>
        public static string getSortNum()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNodeList sysList = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//Systems/SortNum");
            return sysList[0].InnerText;
        }
        #endregion

        #region 修改显示方式
        /// <summary>
        /// Overwrites the first SortNum element's text and saves. The element must already exist.
        /// </summary>
        public static void setSortNum(string str)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNodeList sysList = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//Systems/SortNum");
            sysList[0].InnerText = str;
            DomDataBase.instance().Save("System");
        }
        #endregion

        #region 获取份数
        /// <summary>
        /// Returns "0" when no PrintAT element exists, so callers always get a value.
        /// </summary>
        public static string getPrintAT()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode prinetAT = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/PrintAT");
            if (prinetAT == null)
                return "0";
            return prinetAT.InnerText;
        }
        #endregion
        #region 设置份数
        /// <summary>
        /// Creates PrintAT under Systems on first use, then stores str and saves.
        /// </summary>
        public static void setPrintAT(string str)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode prinetAT = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/PrintAT");
            if (prinetAT == null)
            {
                prinetAT = xml.CreateNode(((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems"), "PrintAT", false);
            }
            prinetAT.InnerText = str;
            DomDataBase.instance().Save("System");
        }
        #endregion

        #region 打印行数
        /// <summary>
        /// Returns ";Global.printRowNum={'PID':'rNum',...}", mapping each RowNum's PID to its row
        /// count. The leading semicolon lets the text be appended after another statement. Any
        /// exception, such as a missing attribute, yields "".
        /// </summary>
        public static string initRowNums()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            try
            {
                XmlNodeList sysList = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectNodes("//RowNums/RowNum");
                if (sysList == null)
                    return "";
                StringBuilder strNum = new StringBuilder(";Global.printRowNum={");
                for (int i = 0; i < sysList.Count; i++)
                {
                    strNum.Append("'" + sysList[i].Attributes["PID"].Value + "':'" + sysList[i].Attributes["rNum"].Value + "',");
                }
                if (sysList.Count > 0)
                    strNum.Remove(strNum.Length - 1, 1);
                strNum.Append("}");
                return strNum.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Stores a row count for one print id. It creates Systems/RowNums if missing, and creates
        /// a RowNum when no node has that PID. Returns "1" after saving, or "0" on an exception, in
        /// which case nothing is saved.
        /// </summary>
        public static string changeRowNum(string pid, string rNum)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            try
            {
                XmlNode rowNums = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems/RowNums");
                if (rowNums == null)
                {
                    rowNums = xml.CreateNode(((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("Systems"), "RowNums", false);
                }
                // The leading // searches from the document root, so a matching RowNum anywhere in
                // the document is updated.
                XmlNode rowNum = rowNums.SelectSingleNode("//RowNum[@PID='" + pid + "']");
                if (rowNum != null)
                {
                    SetAttribute(rowNum, "rNum", rNum);
                }
                else
                {
                    rowNum = xml.CreateNode(rowNums, "RowNum", false);
                    SetAttribute(rowNum, "PID", pid);
                    SetAttribute(rowNum, "rNum", rNum);
                }
            }
            catch (Exception ex)
            {
                return "0";
            }
            DomDataBase.instance().Save("System");
            return "1";
        }
        #endregion

        #region 注册增强打印控制
        /// <summary>
        /// Starts regsvr32 with /s, which suppresses its dialogs, to register the print control DLL
        /// in the application folder. Process.Start returns without waiting for registration to
        /// finish.
        /// </summary>
        public static void regPrintDll()
        {
            Process.Start("regsvr32", " /s \"" + AppFramework.AppPath + "\\WebIEPrintControl.dll\"");
        }
        #endregion

        #region 设置打印字体大小及字体
        /// <summary>
        /// Picks one CSS font declaration from fsize and applies it to seven groups of report and
        /// table selectors. Example: fsize "12" with fontname "Arial" gives "font: 12pt Arial
        /// !important;", written to font12Arial.css. Size "1" only makes text bolder, and 14 and 16
        /// are also bold. Any other size uses the default 10pt 宋体 declaration, without !important.
        /// </summary>
        public static void changeFont(string fsize, string fontname)
        {
            string fs = "";
            switch (fsize)
            {
                case "1":
                    fs = "font: bolder !important;";
                    break;
                case "10":
                    fs = "font: 10pt " + fontname + " !important;";
                    break;
                case "12":
                    fs = "font: 12pt " + fontname + " !important;";
                    break;
                case "14":
                    fs = "font: bolder 14pt " + fontname + " !important;";
                    break;
                case "16":
                    fs = "font: bolder 16pt " + fontname + " !important;";
                    break;
                default:
                    fs = "font: 10pt 宋体;";
                    break;
            }
            string s1 = ".tbody{" + fs + "} ";
            string s2 = ".thead{" + fs + "} ";
            string s3 = ".reportTH td{" + fs + "} " +
                ".reportTF td{" + fs + "} " +
                ".reportTB td{" + fs + "}";
            string s4 = ".tableDraw td{" + fs + "} " +
                ".tableDraw2 td{" + fs + "} " +
                ".tableDraw3 td{" + fs + "}";
            string s5 = ".sgridreporttable td label{" + fs + "} " +
                ".sgridreporttablebig td label{" + fs + "}";
            string s6 = ".sgridreporttable td{" + fs + "} " +
                ".sgridreporttablebig td{" + fs + "}";
            string s7 = ".sgridreporttable th{" + fs + "} " +
                ".sgridreporttablebig th{" + fs + "}";
            string s = s1 + s2 + s3 + s4 + s5 + s6 + s7;
            if (!Directory.Exists(AppFramework.AppPath + "/HTML/CSS/"))
            {
                Directory.CreateDirectory(AppFramework.AppPath + "/HTML/CSS/");
            }
            // fsize "0" skips the built rules and writes an empty font.css. Every other size
            // writes its own file named from the size and font name.
            if (fsize != "0")
            {
                string filename = "font" + fsize + fontname;
                string cssDir = Path.GetFullPath(AppFramework.AppPath + "/HTML/CSS/").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string cssFile = Path.GetFullPath(AppFramework.AppPath + "/HTML/CSS/" + filename + ".css");
                // Returns without writing when the resolved file path would land outside the CSS
                // folder, for example when fontname contains a path separator or "..".
                if (!string.Equals(Path.GetDirectoryName(cssFile), cssDir, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                File.WriteAllText(cssFile, s, Encoding.UTF8);
            }
            else
            {
                File.WriteAllText(AppFramework.AppPath + "/HTML/CSS/font.css", "", Encoding.UTF8);
            }
        }
        #endregion

        #region 小提示
        /// <summary>
        /// Returns the Systems/HelpTip text. The element must exist, or the method throws.
        /// </summary>
        public static string getHelpTip()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode helpTip = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/HelpTip");
            return helpTip.InnerText;
        }
        public static void setHelpTip(string no)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode helpTip = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/HelpTip");
            helpTip.InnerText = no;
            DomDataBase.instance().Save("System");
        }
        #endregion

        #region 学校信息
        /// <summary>
        /// Splits str on Sp.s1 and writes the parts, in order, into the child nodes of Yous, so the
        /// order of the fields decides which child each one fills. More parts than children throws,
        /// and the method returns "0" without saving. Returns "1" on success.
        /// </summary>
        public static string saveSchool(string str)
        {
            try
            {
                if (DomDataBase.instance().domDB["School"] == null)
                {
                    GetRootDomID("School", null, null, null, null, null);
                }
                string[] arr = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                XmlNode you = ((XmlNode)DomDataBase.instance().domDB["School"]).SelectSingleNode("//Yous");
                for (int i = 0; i < arr.Length; i++)
                {
                    you.ChildNodes[i].InnerText = arr[i];
                }
                DomDataBase.instance().Save("School");
            }
            catch
            {
                return "0";
            }
            return "1";
        }
        #endregion

        #region 获取纸张
        /// <summary>
        /// Returns two literals joined by Sp.s1: an array of [name,value] pairs and an object
        /// mapping each value to [height,width]. Papers with a missing or blank name are skipped.
        /// With no papers the result is "[]", Sp.s1 and "{}". If paper.xml is absent, the result is
        /// "".
        /// </summary>
        public static string getPapers()
        {
            String PaperXml = AppFramework.AppPath + "/paper.xml";
            if (!File.Exists(PaperXml))
                return "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(AppFramework.AppPath + "/paper.xml");
            XmlNodeList nodeList = xmlDoc.SelectNodes("//paper");
            StringBuilder papers = new StringBuilder("[");
            StringBuilder paperstwo = new StringBuilder("{");
            foreach (XmlNode node in nodeList)
            {
                if (node.Attributes["name"] == null || node.Attributes["name"].Value.Trim() == "")
                    continue;
                papers.Append("['" + node.Attributes["name"].Value + "','" + node.Attributes["value"].Value + "']");
                papers.Append(",");
                paperstwo.Append("'" + node.Attributes["value"].Value + "':");
                paperstwo.Append("[" + node.Attributes["height"].Value + "," + node.Attributes["width"].Value + "]");
                paperstwo.Append(",");
            }
            return papers.ToString().TrimEnd(',') + "]" + Sp.s1 + paperstwo.ToString().TrimEnd(',') + "}";
        }
        #endregion

        #region 获取单个纸张
        /// <summary>
        /// Returns {height, width} for the paper whose value attribute matches. It returns an empty
        /// array when paper.xml or the paper is missing.
        /// </summary>
        public static string[] getarrPapers(string paper)
        {
            String PaperXml = AppFramework.AppPath + "/paper.xml";
            if (!File.Exists(PaperXml))
                return new string[0];
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(AppFramework.AppPath + "/paper.xml");
            XmlNode node = xmlDoc.SelectSingleNode("//paper[@value='" + paper + "']");
            if (node == null)
            {
                return new string[0];
            }
            string[] arr = new string[2];
            arr[0] = node.Attributes["height"].Value;
            arr[1] = node.Attributes["width"].Value;
            return arr;
        }
        #endregion

        #region 登录
        /// <summary>
        /// Creates the "login" folder under DomDataBase's temp path. getLogininfo treats the
        /// folder's existence as the logged-in flag.
        /// </summary>
        public static void logining()
        {
            string logpath = DomDataBase.instance().temp + "login";
            if (!Directory.Exists(logpath))
            {
                Directory.CreateDirectory(logpath);
            }
        }
        /// <summary>
        /// Always returns five fields joined by Sp.s1: a found flag, the logged-in flag, user name,
        /// password and answer. The flag is "1" only when a logins/login node exists. Otherwise the
        /// last three fields are empty.
        /// </summary>
        public static string getLogininfo()
        {
            string userName = "";
            string pwd = "";
            string answer = "";
            string islogining = "0";
            string logpath = DomDataBase.instance().temp + "login";
            if (Directory.Exists(logpath))
            {
                islogining = "1";
            }
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode logins = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/logins");
            if (logins == null)
            {
                return "0" + Sp.s1 + islogining + Sp.s1 + userName + Sp.s1 + pwd + Sp.s1 + answer;
            }
            XmlNode login = logins.SelectSingleNode("login");
            if (login != null)
            {
                userName = login.Attributes["username"].Value.Trim();
                pwd = login.Attributes["pwd"].Value.Trim();
                answer = login.Attributes["answer"].Value.Trim();
                return "1" + Sp.s1 + islogining + Sp.s1 + userName + Sp.s1 + pwd + Sp.s1 + answer;
            }
            return "0" + Sp.s1 + islogining + Sp.s1 + userName + Sp.s1 + pwd + Sp.s1 + answer;
        }
        /// <summary>
        /// str holds user name, password and answer separated by Sp.s1. An empty user name removes
        /// any stored login node, and creates nothing if no logins element exists yet. A non-empty
        /// name replaces the stored login. SecurityElement.Escape turns quotes, ampersands and
        /// angle brackets into entities so the values stay valid inside the built attributes.
        /// </summary>
        public static void setLogininfo(string str)
        {
            string[] values = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode logins = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/logins");
            if (logins == null)
            {
                if (values[0] != "")
                {
                    string logincontent = "<logins><login username=\"" + SecurityElement.Escape(values[0]) + "\" pwd=\"" + SecurityElement.Escape(values[1]) + "\" answer=\"" + SecurityElement.Escape(values[2]) + "\"></login></logins>";
                    XmlNode tempsys = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems");
                    xml.CreateNodeFrag(tempsys, logincontent, false);
                }
                else
                {
                    return;
                }
            }
            else
            {
                XmlNode login = logins.SelectSingleNode("login");
                if (login != null)
                {
                    logins.RemoveChild(login);
                }
                if (values[0] != "")
                {
                    string logincontent = "<login username=\"" + SecurityElement.Escape(values[0]) + "\" pwd=\"" + SecurityElement.Escape(values[1]) + "\" answer=\"" + SecurityElement.Escape(values[2]) + "\"></login>";
                    xml.CreateNodeFrag(logins, logincontent, true);
                }
            }
            DomDataBase.instance().Save("System");
        }
        #endregion

        #region 设置预防接种
        /// <summary>
        /// Returns the ImmunitySet text, or "0" when the element is missing.
        /// </summary>
        public static string getImmunitySet()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode logins = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/ImmunitySet");
            if (logins != null)
            {
                return logins.InnerText;
            }
            return "0";
        }
        /// <summary>
        /// Creates or updates ImmunitySet and copies the same value into js2cFunctions.isimmjzed,
        /// so the static field matches the saved setting.
        /// </summary>
        public static string setImmunitySet(string no)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                GetRootDomID("System", null, null, null, null, null);
            }
            XmlNode logins = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/ImmunitySet");
            if (logins == null)
            {
                string logincontent = "<ImmunitySet>" + no + "</ImmunitySet>";
                XmlNode tempsys = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems");
                xml.CreateNodeFrag(tempsys, logincontent, false);
            }
            else
            {
                logins.InnerText = no;
            }
            js2cFunctions.isimmjzed = no;
            DomDataBase.instance().Save("System");
            return "1";
        }
        #endregion



        #region 随机抽查
        /// <summary>
        /// Stores the server URL, name and password as attributes of Systems/yeypt. When creating
        /// the element it escapes the values for XML. When updating it sets them through
        /// SetAttribute. Always returns "1".
        /// </summary>
        public static string setYeyUrl(string url, string name, string pwd)
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNode urlnode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/yeypt");
            if (urlnode == null)
            {
                string logincontent = "<yeypt url=\"" + SecurityElement.Escape(url) + "\" name=\"" + SecurityElement.Escape(name) + "\" pwd=\"" + SecurityElement.Escape(pwd) + "\"></yeypt>";
                XmlNode tempsys = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems");
                xml.CreateNodeFrag(tempsys, logincontent, false);
            }
            else
            {
                SetAttribute(urlnode, "url", url);
                SetAttribute(urlnode, "name", name);
                SetAttribute(urlnode, "pwd", pwd);
            }
            DomDataBase.instance().Save("System");
            return "1";
        }
        /// <summary>
        /// Returns url, name and pwd joined by Sp.s1, or "" when no yeypt node exists.
        /// </summary>
        public static string getYeyServer()
        {
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            XmlNode urlnode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/yeypt");
            string url = "";
            if (urlnode != null)
            {
                url = urlnode.Attributes["url"].Value + Sp.s1 + urlnode.Attributes["name"].Value + Sp.s1 + urlnode.Attributes["pwd"].Value;
            }
            return url;
        }
        /// <summary>
        /// Packs the database and any of the listed XML files found in Data\temp\zip2 into a
        /// timestamped zip. It sends the zip's bytes as Base64 to the yeypt URL through
        /// AneSMS.SendMsg with the configured key and IV, and returns the server's reply. The
        /// System entry is read without loading it first, and a missing entry or yeypt node ends in
        /// the catch, which returns "-1".
        /// </summary>
        public static string exportDataToNew()
        {
            string[] xmllist = {"Attendance","caiyaoshipu","Class","crowd","FatRecord","MedicalHis","NumberOfMeal","Pantryplan","PhysicalHis",
								   "Redeploy","shiwucaipu","Updefault","UpdefaultAfter","FoodConquer","shiwu","caiyao","Scheme","Scheme1","Scheme2","tempPantry1","System"};
            string converttemp = Application.StartupPath + "\\Data\\temp\\zip2";
            string ziptemp = Application.StartupPath + "\\Data\\ziptemp";
            try
            {
                XmlNode urlnode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/yeypt");
                string url = urlnode.Attributes["url"].Value;
                // Recreates ziptemp empty so files left over from an earlier export are not zipped
                // again.
                if (Directory.Exists(ziptemp))
                    Directory.Delete(ziptemp, true);
                Directory.CreateDirectory(ziptemp);
                if (File.Exists(converttemp + "/SylenexData.db"))
                    File.Copy(converttemp + "/SylenexData.db", ziptemp + "/SylenexData.db", true);
                for (int i = 0; i < xmllist.Length; i++)
                {
                    if (File.Exists(converttemp + "/" + xmllist[i] + ".xml"))
                        File.Copy(converttemp + "/" + xmllist[i] + ".xml", ziptemp + "/" + xmllist[i] + ".xml", true);
                }
                // The timestamp goes down to ten-thousandths of a second, which gives each export
                // its own zip name.
                string zippath = Application.StartupPath + "/Data/" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".zip";
                Zip.ZipFile(ziptemp, zippath);
                Alritia.Sylenex.Properties.Settings settings = new Alritia.Sylenex.Properties.Settings();
                string smskey = settings.smskey;
                string smsiv = settings.smsiv;
                FileStream fs = new FileStream(zippath, FileMode.Open, FileAccess.Read);
                BinaryReader binaryreader = new BinaryReader(fs);
                byte[] bye = binaryreader.ReadBytes((int)fs.Length);
                fs.Close();
                string content;
                try
                {
                    content = Alritia.WebFramework.AneSMS.SendMsg("dataToNew", "", Convert.ToBase64String(bye), url, smskey, smsiv);
                }
                finally
                {
                    File.Delete(zippath);
                    Directory.Delete(ziptemp, true);
                }
                return content;
            }
            catch
            {
                return "-1";
            }
        }
        #endregion



        #region Func: Xml报文加密 解密
        /// <summary>
        /// Wraps the fragment in a TEMP root element so the input can hold several top-level nodes,
        /// then encrypts the whole document.
        /// </summary>
        public static string EncrypXml(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlNode t = xmlDocument.CreateElement("TEMP");
            xmlDocument.AppendChild(t);
            t.InnerXml = xml;
            return HandleXml.Encrypt(xmlDocument, "");
        }
        /// <summary>
        /// First tries to parse the input as XML and decrypt it in place. If parsing or decryption
        /// throws, the raw string goes to the other HandleXml.Decrypt overload. Returns the inner
        /// XML of the TEMP root that EncrypXml adds, or "" when no TEMP root is present.
        /// </summary>
        public static string DecryptXml(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(xml);
                HandleXml.Decrypt(xmlDocument);
            }
            catch
            {
                xmlDocument = HandleXml.Decrypt(null, xml);
            }
            XmlNode t = xmlDocument.SelectSingleNode("TEMP");
            if (t == null)
            {
                return "";
            }
            return t.InnerXml;
        }
        /// <summary>
        /// Calls DelPantryXml for this crowd at every StartDates entry before calling
        /// InsertPantryXml once with the new XML.
        /// </summary>
        public static void SavePantryXml(string crowdid, string pantryid, string xml)
        {
            for (int i = 0; i < StartDates.Length; i++)
            {
                string cc = StartDates[i] + "@" + EndDates[i];
                DelPantryXml(crowdid, StartDates[i]);
            }
            InsertPantryXml(crowdid, pantryid, xml);
        }
        /// <summary>
        /// 插入菜谱单
        /// </summary>
        /// <param name="schemeid"></param>
        /// <param name="xml"></param>
        public static void SaveSchemeXml(string schemeid, string xml)
        {
            // Deleting first means the insert that follows does not add a second row alongside an
            // existing one for the same schemeid.
            DelSchemeXml(schemeid);
            InsertSchemeXml(schemeid, xml);
        }
        /// <summary>
        /// Looks for an exact pantryid and cid match first. Single quotes are doubled so the values
        /// stay inside the SQL string literals. If nothing matches, it takes a row whose pantryid
        /// starts with the first ten characters of pantryid followed by '@'. pantryid needs at
        /// least ten characters for that step. Returns the decrypted XML, or "" when neither query
        /// finds a row.
        /// </summary>
        public static string GetPantryNodeXml(string pantryid, string crowid)
        {
            string query = "select XML from pantry where pantryid='" + (pantryid ?? "").Replace("'", "''") + "' and cid = '" + (crowid ?? "").Replace("'", "''") + "'";
            string __error;
            object obj = AccessSQL.ExecuteScalar(query, out __error);
            if (obj == null)
            {
                query = "select XML from pantry where pantryid like '" + pantryid.Substring(0, 10).Replace("'", "''") + "@%' and cid = '" + (crowid ?? "").Replace("'", "''") + "'";
                obj = AccessSQL.ExecuteScalar(query, out __error);
                if (obj == null)
                {
                    return "";
                }
            }
            return DecryptXml(obj.ToString());
        }
        /// <summary>
        /// Returns the decrypted XML stored for schemeid, or "" when there is no such row.
        /// </summary>
        public static String GetSchemeNodeXml(string schemeid)
        {
            var query = "select XML from Scheme where schemeid='" + (schemeid ?? "").Replace("'", "''") + "' ";
            string __error;
            object obj = AccessSQL.ExecuteScalar(query, out __error);
            if (obj == null)
            {
                return "";
            }
            String schemeXml = DecryptXml(obj.ToString());
            return schemeXml;
        }
        /// <summary>
        /// Returns the number of Scheme rows with this schemeid, or 0 when the query returns
        /// nothing.
        /// </summary>
        public static int GetCountBySchemeid(string schemeid)
        {
            var query = "select count(*) as c from Scheme where schemeid='" + (schemeid ?? "").Replace("'", "''") + "' ";
            string __error;
            object obj = AccessSQL.ExecuteScalar(query, out __error);
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }
        /// <summary>
        /// Returns schemeid unchanged if it is unused. Otherwise it adds one to the last three
        /// digits and checks again, recursing until it finds a free id. Example: an id ending in
        /// 007 becomes one ending in 008. A suffix of 999 becomes 1000, which makes the id one
        /// character longer.
        /// </summary>
        public static string GetNewSchemeidBySchemeid(string schemeid)
        {
            var query = "select count(*) as c from Scheme where schemeid='" + (schemeid ?? "").Replace("'", "''") + "' ";
            string __error;
            object obj = AccessSQL.ExecuteScalar(query, out __error);
            if (obj == null)
            {
                return schemeid;
            }
            if (Convert.ToInt32(obj) == 0)
            {
                return schemeid;
            }
            //1380060103200702 +001->1380060103200703
            var c = (int.Parse(schemeid.Substring(schemeid.Length - 3, 3)) + 1).ToString("000");
            return GetNewSchemeidBySchemeid(schemeid.Substring(0, schemeid.Length - 3) + c);
        }
        /// <summary>
        /// Returns the reader from AccessSQL.ExecuteReader without reading any rows, so the caller
        /// walks the Schemeid and XML columns itself.
        /// </summary>
        public static OleDbDataReader GetAllScheme()
        {
            var query = "select Schemeid,XML from Scheme";
            string __error;
            OleDbDataReader data = AccessSQL.ExecuteReader(query, out __error);
            return data;
        }
        #endregion
    }
}
