/*
 * Handles requests from the page in one entry point. Entry takes a url-style query, or data that
 * replaces it, sends upload-style urls to csupload, checks an optional "rv" permission expression
 * against the logged-in user's rights, and runs the activation and trial gate. It then expands
 * each message in "msgs" into rule text from the shared config XML and fills session and
 * positional placeholders. RuleHandler runs the result according to its command name. Activation
 * state lives in static fields and in the Register node of Xmldoc, which is saved back when
 * activation changes; results come back as a JSON-like array of id/ct objects.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;
using System.Net;

using System.Collections.Generic;

using JaldeRexWorkCA;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Alritia.WebFramework;
using Excel=Microsoft.Office.Interop.Excel;
using System.Management;
namespace Alritia.AppFrame
{
    /// <summary>
    /// 类型描述
    /// </summary>
    public static class BSEntry
    {
        #region 成员变量
        /// <summary>
        /// 默认汉语
        /// </summary>
        private static string language = "zh";
        /// <summary> 
        /// 注册使用试用期时间
        /// </summary>
        private static int intTestLength = 3;
        /// <summary>
        /// 是否能使用试用期
        /// </summary>
        private static bool isTest = false;
        /// <summary>
        /// 是否已经注册
        /// </summary>
        private static bool isRegist = false;
        /// <summary>
        /// 是否已经激活
        /// </summary>
        private static bool isActive = false;
        /// <summary>
        /// 机器码
        /// </summary>
        private static string regcode = "";
        /// <summary>
        /// 试用结束时间
        /// </summary>
        private static string endtime = "";
        /// <summary>
        /// 公用Xml文档对象
        /// </summary>
        private static XmlDocument Xmldoc = HandleXml.LoadXml(Rule.cfgFilePath);

        #endregion

        #region 基础函数  
        /// <summary>
        /// 获取机器码
        /// </summary>
        public static string regCode
        {
            // Computed once from the app name and cached; an empty result counts as not yet
            // computed and is fetched again on the next read.
            get
            {
                if (regcode == "")
                {
                    regcode = JaldeRexWorkCA.getEncode.gR(AppFramework.AppName);
                }
                return regcode;
            }
        }
        /// <summary>
        /// 从获得激活码中截取机器码
        /// </summary>
        /// <param name="aC"></param>
        /// <returns></returns>
        private static string getCode(string aC)
        {
            try
            {
                if (aC != "" && aC != null)
                {
                    // The machine part is the first 33 characters; a shorter code throws and the
                    // catch returns "".
                    return aC.Substring(0, 33);
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// 从激活码中获取要添加天数
        /// </summary>
        /// <param name="aC"></param>
        /// <returns></returns>
        private static double getDay(string aC)
        {
            try
            {
                string s = "";
                if (aC != "" && aC != null)
                {
                    // Everything after the first 33 characters encodes the day count.
                    s = aC.Substring(33);
                }
                // Letters A to J map to digits 0 to 9, and other characters are skipped. For
                // example, suffix "BCA" gives "120" and so 120 days. A suffix with no such letters
                // gives "", double.Parse throws, and the result is 0.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("A", "0"); dic.Add("B", "1"); dic.Add("C", "2"); dic.Add("D", "3");
                dic.Add("E", "4"); dic.Add("F", "5"); dic.Add("G", "6"); dic.Add("H", "7");
                dic.Add("I", "8"); dic.Add("J", "9");
                string str = "";
                for (int i = 0; i < s.Length; i++)
                {
                    string e = s.Substring(i, 1);
                    if (dic.ContainsKey(e))
                    {
                        str += dic[e];
                    }
                }
                return double.Parse(str);
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// 获取激活到期时间
        /// </summary>
        public static string endTime
        {
            get
            {
                // Cached in endtime; clearing that field to null or "" makes the next read go back
                // to the Register node.
                if (string.IsNullOrEmpty(endtime))
                {
                    XmlNode nodeReg = Xmldoc.SelectSingleNode("//Root/Register");
                    endtime = nodeReg != null ? nodeReg.Attributes["endTime"].Value : "";
                    DateTime datereg = File.GetLastWriteTime(AppFramework.AppPath + "\\JaldeRex.dll");
                    // When there is no stored end time, no node, or the dll was written today, and
                    // trial use is on, the end becomes the dll's write time plus intTestLength
                    // months.
                    if (endtime == "" || nodeReg == null || datereg.ToString("yyyyMMdd") == DateTime.Now.ToString("yyyyMMdd"))
                    {
                        if (isTest)
                        {
                            endtime = datereg.AddMonths(intTestLength).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                }
                return endtime;
            }
        }

        /// <summary>
        /// 获取激活码
        /// </summary>
        public static string ACode
        {
            get
            {
                // Read once from the Register node into the form's shared ActiveCode and reused
                // until that is cleared.
                if (string.IsNullOrEmpty(AppFramework.ActiveCode))
                {
                    XmlNode nodeReg = Xmldoc.SelectSingleNode("//Root/Register");
                    AppFramework.ActiveCode = nodeReg != null ? nodeReg.Attributes["activeCode"].Value : "";
                }
                return AppFramework.ActiveCode;
            }
        }
        /// <summary>
        /// 试用期过时的使用方案
        /// </summary>
        public static void RegOverTime()
        {
            // Clears the stored code and end time in the document and in memory, then writes the
            // document back to the config file.
            XmlElement nodeReg = (XmlElement)Xmldoc.SelectSingleNode("//Root/Register");
            nodeReg.SetAttribute("activeCode", "");
            nodeReg.SetAttribute("endTime", "");
            AppFramework.ActiveCode = "";
            isActive = false;
            HandleXml.SaveXml(Rule.cfgFilePath, Xmldoc);
        }
        #endregion

        #region 总入口程序
        /// <summary>
        /// 后台处理所有请求入口程序
        /// </summary>
        /// <param name="url">http://localhost/Default.aspx?key=value&key2=value2</param>
        public static string Entry(string url,string data,string rfindex,bool ishandle)
        {
            //处理C#上传的文件 若文件上传则直接返回以下面代码不再处理
            string pattern = "^[./]*[abcdpxszf][.]as[pc]x[?]";
            // Matches optional leading dots or slashes, one letter from the set, then .aspx or
            // .ascx and "?". For example, "./s.aspx?id=1" goes to csupload, but "Default.aspx?…"
            // does not, because the name must be one letter.
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            if (r.IsMatch(url))
            {
                return csupload.csfilehandle(url,data,rfindex);
            }
            // Non-empty data replaces the url entirely, so parameters are then read from data.
            if (data != "")
            {
                url = data;
            }
            //获取url参数
            Hashtable reqContent = getHsreqContent(url);
            string msg="";
            
            //是否可以执行命令
            if (reqContent["rv"] != null && reqContent["rv"].ToString() != String.Empty)
            {
                // Decoded twice, stripped of the <@ and @> markers, then rule ids in <~ ~> are
                // expanded; a null from AnanlyseMsg means an unknown id and the request is
                // refused.
                msg = System.Web.HttpUtility.UrlDecode(reqContent["rv"].ToString());
                msg = System.Web.HttpUtility.UrlDecode(msg);
                msg = Regex.Replace(msg, @"<@|@>", "", RegexOptions.Multiline);
                msg = AnanlyseMsg(msg);
                if (msg == null)
                {
                    return "\"没有权限执行此操作！\"";
                }
                // The expanded rule is expected as three comma-separated parts: right name,
                // operator, required value. Any other count leaves ise false and is refused.
                string[] strXinxi = msg.Split(',');
                bool ise = false;
                // A user with no rights string is refused outright.
                if (uploadInfo.instance().Eright == "")
                {
                    ise = false;
                }
                else if (strXinxi.Length == 3)//验证是否有权限
                {
                    // The right is looked up by the first part; the values -1, -2 and -3 grant
                    // access whatever the operator.
                    string verright = System.Web.HttpUtility.UrlDecode(uploadInfo.instance().Hseright[strXinxi[0]].ToString());
                    if (verright == "-1" || verright == "-2" || verright == "-3")
                    {
                        ise = true;
                    }
                    else if (strXinxi[1] == "&")
                    {
                        // Bitwise test, e.g. required 4 against right 6 gives 4&6=4 and is
                        // allowed, while required 1 gives 0 and is refused; int.Parse throws on
                        // non-numeric text.
                        if ((int.Parse(strXinxi[2]) & int.Parse(verright)) == 0)
                        {
                            ise = false;
                        }
                        else
                        {
                            ise = true;
                        }
                    }
                    else if (strXinxi[1].ToLower() == "in")
                    {
                        // List membership with commas around both sides, e.g. right "2,5,9" allows
                        // 5 but not 15, because ",15," is not found in ",2,5,9,".
                        if (("," + verright + ",").IndexOf("," + strXinxi[2] + ",") < 0)
                        {
                            ise = false;
                        }
                        else
                        {
                            ise = true;
                        }
                    }
                    else
                    {
                        // Any other operator names a key inside a key:number list, matched
                        // case-insensitively. For example, right "a:3,b:8" with operator b and
                        // value 8 finds ",b:8,", gives 8&8, and is allowed. No match leaves ise
                        // false.
                        Match m = Regex.Match("," + verright + ",", "," + strXinxi[1] + ":\\d+,", RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            string to = m.Value.Split(':')[1].TrimEnd(',');
                            if ((int.Parse(strXinxi[2]) & int.Parse(to)) == 0)
                            {
                                ise = false;
                            }
                            else
                            {
                                ise = true;
                            }
                        }
                    }
                }
                if (!ise)
                {
                    return "\"没有权限执行此操作！\"";
                }
            }
            //处理激活码功能
            string result = string.Empty;
            string rmeg = string.Empty;
            // Creates a default config file when none exists on disk.
            if (!File.Exists(Rule.cfgFilePath))
            {
                ReplaceFW.CreateReplaceXml(Rule.cfgFilePath);
            }
            // The gate runs only when registration or trial use is on; the last write time of
            // JaldeRex.dll is the start of every period checked below.
            if (isRegist || isTest)//判断是否激活试用期
            {
                DateTime datereg = File.GetLastWriteTime(AppFramework.AppPath + "\\JaldeRex.dll");
                // Once active, the code is not re-validated until something resets isActive.
                if (!isActive)
                {
                    XmlNode nodeReg = Xmldoc.SelectSingleNode("//Root/Register");
                    string activeCode = nodeReg != null ? nodeReg.Attributes["activeCode"].Value : "";
                    // With no code in the request or the config, an expired period is only logged
                    // and the request goes on.
                    if (reqContent["RegesterCode"] == null && activeCode == "")
                    {
                        if ((isTest && datereg.AddMonths(intTestLength) < DateTime.Now) || (isRegist && datereg.AddMonths(2) < DateTime.Now))
                        {
                            Ehailog.writeLog("过期", datereg.ToString(), "else");

                        }
                    }
                    else if (!getActC.iA(regCode, getCode(activeCode)))
                    {
                        string thisac = reqContent["RegesterCode"].ToString();
                        if (!getActC.iA(regCode, getCode(thisac)))
                        {
                            return "\"2:" + regCode + "\"";
                        }
                        else
                        {

                            // regTime is written only at the first activation; later codes add
                            // their days to that original time. For example, 30 days counts from
                            // the first regTime, not from now.
                            string strregTime = nodeReg != null ? nodeReg.Attributes["regTime"].Value : "";
                            XmlElement nodeRegEle = (XmlElement)Xmldoc.SelectSingleNode("//Root/Register");

                            nodeRegEle.SetAttribute("activeCode", thisac);
                            DateTime nowtime = DateTime.Now;
                            string strendtime = "";
                            double intday = getDay(thisac);
                            if (strregTime == "")
                            {
                                nodeRegEle.SetAttribute("regTime", nowtime.ToString());
                                strendtime = nowtime.AddDays(intday).ToString();
                            }
                            else
                            {
                                DateTime regtime = DateTime.Parse(strregTime);
                                strendtime = regtime.AddDays(intday).ToString();
                            }
                            nodeRegEle.SetAttribute("endTime", strendtime);
                            // SaveXml returns error text; any text means the activation is not
                            // kept and "2:" is returned.
                            string strerr = HandleXml.SaveXml(Rule.cfgFilePath, Xmldoc);
                            if (strerr != "")
                            {
                                return "\"2:" + regCode + "\"";
                            }
                            AppFramework.ActiveCode = thisac;
                            isActive = true;
                            // Clearing the cache makes endTime re-read the new end time from the
                            // document.
                            endtime = null;
                        }
                    }
                    else
                    {
                        // A valid stored code is adopted without touching the file.
                        AppFramework.ActiveCode = activeCode;
                        isActive = true;
                    }
                }
                // Reading endTime may itself compute a trial end from the dll time.
                if (endTime == "")
                {
                    // Trial-only installs just log an expired trial here; other cases refuse once
                    // two months have passed since the dll time.
                    if (isTest && !isRegist)
                    {
                        if (datereg.AddMonths(intTestLength) < DateTime.Now)
                        {
                            Ehailog.writeLog("过期", datereg.ToString(), "else");
                        }
                    }
                    else
                    {
                        if (datereg.AddMonths(2) < DateTime.Now)
                        {
                            endtime = null;
                            return "\"3:" + regCode + "\"";
                        }
                    }
                }
                else
                {
                    bool exebl = false;
                    if (isTest && !isRegist && datereg.AddMonths(intTestLength) < DateTime.Now)
                    {
                        Ehailog.writeLog("isTest过期", datereg.ToString(), "else");
                        exebl = true;
                    }
                    // DateTime.Parse throws on an unparseable end time; once the end has passed,
                    // or a trial-only install has expired, the code and end time are wiped and
                    // saved and "3:" is returned.
                    if (DateTime.Compare(DateTime.Now, DateTime.Parse(endTime)) > 0 || exebl)
                    {
                        isActive = false;
                        XmlElement nodeRegEle = (XmlElement)Xmldoc.SelectSingleNode("//Root/Register");
                        nodeRegEle.SetAttribute("activeCode", "");
                        nodeRegEle.SetAttribute("endTime", "");
                        string strerr = HandleXml.SaveXml(Rule.cfgFilePath, Xmldoc);
                        if (strerr != "")
                        {
                            return "\"2:" + regCode + "\"";
                        }
                        endtime = null;
                        return "\"3:" + regCode + "\"";
                    }
                }
                // A request that still carries RegesterCode after the gate stops here with "4:"
                // and only sets the in-memory code.
                if (reqContent["RegesterCode"] != null)
                {
                    AppFramework.ActiveCode = reqContent["RegesterCode"].ToString();
                    return "\"4:" + regCode + "\"";
                }
            }
            //取出当前语言类型
            if (reqContent["lang"] != null && reqContent["lang"].ToString() != string.Empty)
            {
                // Stored in a static field, so the language persists for later requests until
                // another lang arrives.
                language = reqContent["lang"].ToString();
            }

            string reqMsg = string.Empty;

            if (reqContent["msgs"] != null)
            {
                // msgs is URL-decoded once here.
                reqMsg = System.Web.HttpUtility.UrlDecode(reqContent["msgs"].ToString());
            }
            //信息栏
            if (reqMsg != string.Empty)
            {
                char sp = AlritiaGlobal.SplitChar;
                char msp = AlritiaGlobal.MsgSplitChar;
                // Template copy with text inside <@ … @> removed but the markers kept; it drives
                // the checks below and the parameter splitting in msgPmChar.
                string strmsgtemp = Regex.Replace(reqMsg, @"(?<=<@)(.*?)(?=@>)", "", RegexOptions.Multiline);
                string appValue = ConfigurationManager.AppSettings["ismsgval"];
                // With ismsgval set to 1, any message that splits into more than three parts on
                // SplitChar is rejected, e.g. a three-part message passes and a four-part one
                // returns "非法请求！".
                if (!string.IsNullOrEmpty(appValue) && appValue == "1")
                {
                    int strext = 3;
                    string[] appmsg = strmsgtemp.Split(msp);
                    foreach (string amsg in appmsg)
                    {
                        if (amsg == string.Empty) continue;
                        string[] splitChar = amsg.Split(sp);
                        if (splitChar.Length > strext)
                        {
                            Ehailog.writeLog("Entry", "消息中存在特殊符" + sp, "非法请求");
                            return "\"非法请求！\"";
                        }
                    }
                }
                //从信息栏中取出命令
                string reqV = Regex.Replace(reqMsg, "<@", "", RegexOptions.Multiline);
                reqV = Regex.Replace(reqV, "@>", "", RegexOptions.Multiline);
                string[] reqs = reqV.Split(msp);
                result = "[";
                foreach (string temque in reqs)
                {
                    if (temque == string.Empty) continue;
                    string despVal = AnanlyseMsg(temque);
                    // Without ishandle, only the first non-empty message is expanded and returned
                    // as text, or as an error object; no rule is run.
                    if (!ishandle)
                    {
                        if (despVal == null)
                        {
                            // The id is the first field with any <~ ~> markers stripped.
                            return "[{\"id\":\"" + temque.Split(sp)[0].Replace("<~", "").Replace("~>", "") + "\",\"error\":\"非法消息！\"}]";
                        }
                        else
                        {
                            return despVal;
                        }
                    }
                    if (despVal != null)
                    {
                        try
                        {
                            // Session placeholders are filled; an exception is swallowed and the
                            // text is left as it was.
                            despVal = GetStringBySessionParams(despVal);
                        }
                        catch
                        {
                        }
                    }
                    if (despVal == null)
                    {
                        result += "{\"id\":\"" + temque.Split(sp)[0].Replace("<~", "").Replace("~>", "") + "\",\"error\":\"非法消息！\"},";
                    }
                    else
                    {
                        // When the template contains SplitInChar, the expanded text and the
                        // template are split in step and each piece gets its own parameters, so
                        // both must have matching piece counts.
                        if (strmsgtemp.IndexOf(AlritiaGlobal.SplitInChar) >= 0)
                        {
                            string hqs = "";
                            string[] reqis = despVal.Split(AlritiaGlobal.SplitInChar);
                            string[] msgis = strmsgtemp.Split(AlritiaGlobal.SplitInChar);
                            for (int i = 0; i < reqis.Length; i++)
                            {
                                hqs += msgPmChar(reqis[i], msgis[i], 1) + AlritiaGlobal.SplitInChar;
                            }
                            despVal = hqs.TrimEnd(AlritiaGlobal.SplitInChar);
                        }
                        else
                        {
                            despVal = msgPmChar(despVal, strmsgtemp, 0);
                        }

                        // An empty rule response adds no item to the array.
                        rmeg = RuleHandler(despVal, reqContent);
                        if (rmeg != string.Empty) result += "{\"id\":\"" + despVal.Split(sp)[0] + "\",\"ct\":" + rmeg + "},";
                    }
                }
                // Removes the trailing comma, or the opening bracket when nothing was added, so an
                // empty batch comes back as "]" through the final return.
                result = result.Remove(result.Length - 1);
                result += "]";
                if (result != "]") return result;
            }
            return result;
        }
        /// <summary>
        /// 对字符串中特殊符号处理
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="strmsgtemp"></param>
        /// <param name="istrans">0为直接替换，1为向后添加</param>
        /// <returns></returns>
        private static string msgPmChar(string r1, string strmsgtemp, int istrans)
        {
            // With no parameter values, fgs stays empty and the text is returned without
            // formatting.
            string[] fgs = new string[] { };
            string reqis = r1;
            if (strmsgtemp.IndexOf(AlritiaGlobal.PmSplitChar) >= 0)
            {
                // The first PmSplitChar part is the rule text; the remaining parts are positional
                // values.
                string[] msgvals = r1.Split(AlritiaGlobal.PmSplitChar);
                reqis = msgvals[0];
                string[] restr = reqis.Split(AlritiaGlobal.SplitChar);
                if (msgvals.Length > 1)
                {
                    string valres1 = "";
                    for (int i = 1; i < msgvals.Length; i++)
                    {
                        // For DBSelect rules, with the command in field 1 or 2, each value is cut
                        // at its first SplitChar.
                        if (restr[2] == "DBSelect" || restr[1] == "DBSelect")
                        {
                            valres1 += msgvals[i].IndexOf(AlritiaGlobal.SplitChar) < 0 ? msgvals[i] : msgvals[i].Split(AlritiaGlobal.SplitChar)[0];
                        }
                        else
                        {
                            valres1 += msgvals[i];
                        }
                        if (i < msgvals.Length - 1)
                        {
                            valres1 += AlritiaGlobal.PmSplitChar;
                        }
                    }
                    if (!string.IsNullOrEmpty(valres1)) fgs = valres1.Split(AlritiaGlobal.PmSplitChar);
                    else if (restr[2] == "DBSelect" || restr[1] == "DBSelect")
                    {
                        if (msgvals.Length > 1)
                        {
                            fgs = valres1.Split(AlritiaGlobal.PmSplitChar);
                            valres1 += AlritiaGlobal.PmSplitChar;
                        }
                    }
                    // If the rule has more #n# placeholders than values, "0" values are added up
                    // to the index of the last placeholder. For example, #0#, #1# and #2# with
                    // value a give the values a, 0 and 0.
                    MatchCollection de = Regex.Matches(reqis, @"\#([\d]+)\#", RegexOptions.IgnoreCase);
                    if (de != null && de.Count > 0 && de.Count > fgs.Length)
                    {
                        int allength = int.Parse(de[de.Count - 1].ToString().Trim('#'));
                        for (int i = fgs.Length; i <= allength; i++)
                        {
                            if (!string.IsNullOrEmpty(valres1))
                            {
                                valres1 += AlritiaGlobal.PmSplitChar;
                            }
                            valres1 += "0";
                        }
                        if (!string.IsNullOrEmpty(valres1)) fgs = valres1.Split(AlritiaGlobal.PmSplitChar);
                    }
                }

            }
            if (fgs.Length > 0)
            {
                // #n# becomes {n} for string.Format, so any other brace in the rule text would be
                // read as a format item.
                string repl = GetStringByFormat(reqis);
                reqis = string.Format(repl, fgs);
            }
            return reqis;
        }
        public static bool isCsHandle(string strrule)
        {
            // Returns true when strrule occurs anywhere in the @-joined list.
            string isHandle = "Login@DBInsert@Insert@DBDelete@InsertSelect@LoginOut@";
            if (isHandle.IndexOf(strrule) < 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rule分析程序
        /// </summary>
        private static string RuleHandler(string strRequest, Hashtable reqContent)
        {
            char sp = AlritiaGlobal.SplitChar;
            string[] requestInfo = strRequest.Split(sp);
            if (requestInfo.Length < 1)
            {
                return "";
            }
            // A numeric second field is dropped and the rest shift left, e.g. fields
            // id,5,DBSelect,x become id,DBSelect,x.
            if (Regex.IsMatch(requestInfo[1], @"^\d+$"))
            {
                StringBuilder str = new StringBuilder(requestInfo[0]);
                for (int i = 2; i < requestInfo.Length; i++)
                {
                    str.Append(sp + requestInfo[i]);
                }
                requestInfo = str.ToString().Split(sp);
            }
            // Every command is logged except the log readers and AHash; for Login, field 7 is
            // removed from the logged text first.
            if (requestInfo[1] != "RLog" && requestInfo[1] != "GLogList" && requestInfo[1] != "AHash")
            {
                if (requestInfo[1] == "Login")
                {
                    strRequest = strRequest.Replace(requestInfo[7], "");
                }
                Ehailog.writeLog(requestInfo[1], strRequest, "Entry");
            }

            string returnResponse = "";
            // The command name picks the handler; unknown names return "".
            switch (requestInfo[1])
            {
                case "Login": returnResponse = Rule.LoginRule(requestInfo, true, reqContent); break;

                case "DBSelect": returnResponse = Rule.SelectRule(requestInfo, language, null, false, reqContent); break;

                case "DBSelectGrid": returnResponse = Rule.SelectRuleGrid(requestInfo, language, reqContent); break;
                case "MenuSelect": returnResponse = Rule.MenuSelectRule(requestInfo, language); break;

                case "Date": returnResponse = Rule.DateRule(requestInfo, language); break;

                case "Excel": returnResponse = Rule.ExcelToAccess(requestInfo,reqContent); break;

                case "Html": returnResponse = Rule.GetHtml(requestInfo); break;

                case "UrlToHtml": returnResponse = Rule.UrlToHtml(requestInfo); break;

                case "DBInsert": returnResponse = Rule.InsertOrUpdateRule(requestInfo, false, null, false, reqContent); break;

                case "DBInsertVal":
                    // The *Val variants run only when the given field matches the stored
                    // validation value; otherwise a URL-encoded error fragment is returned.
                    if (requestInfo.Length > 7 && isVal(requestInfo[7]))
                    {
                        returnResponse = Rule.InsertOrUpdateRule(requestInfo, false, null, false, reqContent);
                    }
                    else returnResponse = "\"\",\"error\":\"" + System.Web.HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                    break;

                case "DBInsertReId": returnResponse = Rule.InsertOrUpdateRule(requestInfo, true, null, false, reqContent); break;
                case "DBInsertReIdVal":
                    if (requestInfo.Length > 7 && isVal(requestInfo[7]))
                    {
                        returnResponse = Rule.InsertOrUpdateRule(requestInfo, true, null, false, reqContent);
                    }
                    else returnResponse = "\"\",\"error\":\"" + System.Web.HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                    break;
                case "DBInsertKey": returnResponse = Rule.InsertKeyRule(requestInfo, reqContent); break;

                case "Update": returnResponse = Rule.UpdateRule(requestInfo, null, false, reqContent); break;
                case "UpdateVal":
                    if (requestInfo.Length > 5 && isVal(requestInfo[5]))
                    {
                        returnResponse = Rule.UpdateRule(requestInfo, null, false, reqContent);
                    }
                    else returnResponse = "\"\",\"error\":\"" + System.Web.HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                    break;

                case "Zip": returnResponse = Rule.Compress(requestInfo); break;

                case "Dir": returnResponse = Rule.Dir(requestInfo); break;

                case "Recover": returnResponse = Rule.Recover(requestInfo); break;

                case "DeleteDirFile": returnResponse = Rule.Delete(requestInfo); break;

                // Appends the current time and this host's first address as two quoted values to
                // field 4 before inserting.
                case "Insert": requestInfo[4] += "," + "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'" + ",'" + Dns.GetHostAddresses(Dns.GetHostName())[0] + "'"; returnResponse = Rule.InsertOrUpdateRule(requestInfo, false, null, false, reqContent); break;

                case "Sp": returnResponse = Rule.StoreProcedure(requestInfo, reqContent); break;

                case "IP": returnResponse = "{\"ip\":\"" + Dns.GetHostAddresses(Dns.GetHostName())[0] + "\"}"; break;

                case "DBDelete": returnResponse = Rule.DeleteRule(requestInfo, null, false, reqContent); break;

                case "ExcelRead": returnResponse = Rule.ExcelRead(requestInfo); break;

                case "InsertSelect": returnResponse = Rule.InsertSelect(requestInfo, null, false, reqContent); break;

                case "SqlToExcel": returnResponse = Rule.SqlToExcel(requestInfo, reqContent); break;

                case "Email": returnResponse = Rule.Email(requestInfo); break;
                case "Emails": returnResponse = Rule.Emails(requestInfo); break;
                case "GEmail": returnResponse = Rule.getEmail(requestInfo); break;
                case "Session": returnResponse = Rule.Session(requestInfo); break;

                case "LoginOut": returnResponse = Rule.LoginOut(requestInfo); break;

                case "PHash": returnResponse = Rule.getPwd(requestInfo); break;
                case "AHash": returnResponse = Rule.alterPwd(requestInfo, reqContent); break;
                case "ExRule": returnResponse = Rule.ruleExtend(requestInfo, reqContent); break;

                case "RLog": returnResponse = Ehailog.readlog(requestInfo); break;
                case "GLogList": returnResponse = Ehailog.getlogfiles(requestInfo); break;
                case "DLog": returnResponse = Ehailog.dellog(requestInfo); break;
                case "ExeSql": returnResponse = Rule.executeSql(requestInfo); break;
                case "TreeRule": returnResponse = TreeHandle.TreeHandleEntry(requestInfo, reqContent); break;
                case "Trans": returnResponse = Rule.TransCommit(requestInfo, strRequest, language, reqContent); break;
                case "GetNo": returnResponse = Rule.GetNo(requestInfo, strRequest, reqContent); break;
                case "CsLogin": returnResponse = Rule.GetUserInfo(requestInfo); break;//登录
                default: break;
            }
            return returnResponse;
        }
        private static bool isVal(string v)
        {
            // Fails on an empty value, a missing stored value, or any mismatch after trimming.
            if (v.Trim() == "" || vallidat.valationNo == null || v.Trim() != vallidat.valationNo)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 前台消息解析程序
        /// </summary>
        private static string AnanlyseMsg(string msg)
        {
            string result = "";
            // Each <~id~> is replaced by decoded rule content from the config, e.g. "<~r1~>" plus
            // further fields becomes r1's content plus the same fields; one unknown id makes the
            // whole message null.
            string pattern = @"(?<=<~)(.*?)(?=~>)";
            if (!Regex.IsMatch(msg, pattern))
            {
                return null;
            }

            if (msg.StartsWith("<~~>")) msg = msg.Substring(4);
            MatchCollection newmatch = Regex.Matches(msg, pattern);

            foreach (Match item in newmatch)
            {
                result = System.Web.HttpUtility.UrlDecode(GetStringFromConfigXml(item.ToString()));
                // HttpUtility.UrlDecode returns null for null input, so an unknown id reaches this
                // check.
                if (result == null) return null;
                msg = msg.Replace("<~" + item.ToString() + "~>", result);
            }
            return msg;
        }
        /// <summary>
        /// 从Rule.xml文件中获取Sql
        /// </summary>
        /// <param name="id">Rule.xml文件中rule标签的id</param>
        /// <returns></returns>
        private static string GetStringFromConfigXml(string id)
        {
            // The id is placed inside a single-quoted XPath literal, so any id containing an
            // apostrophe is rejected.
            if (id.IndexOf('\'') >= 0) return null;
            XmlNode rule = Xmldoc.SelectSingleNode("//Rules/Rule[@id='" + id + "']");
            if (rule == null)
            {
                id = id.Replace("\u0011", "").Replace("\u0012", "");
                rule = Xmldoc.SelectSingleNode("//Rules/Rule[@id='" + id + "']");
            }

            if (rule == null) return null;
            // Literal plus signs become %2b so the caller's UrlDecode keeps them instead of
            // turning them into spaces.
            return System.Text.RegularExpressions.Regex.Replace(rule.Attributes["content"].Value, @"\+", "%2b");
        }
        /// <summary>
        /// 查找替换从配置文件中获得
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string replaceBySession(Match m)
        {
            // {username} matches case-insensitively; other names are looked up in the user's
            // rights first, so a right named IP, DATE or TIME overrides the built-in value, and
            // unknown names become "".
            if (m.Groups[1].Value.ToLower() == "username")
            {
                return uploadInfo.instance().Username;
            }
            else if (uploadInfo.instance().Hseright.Contains(m.Groups[1].Value))
            {
                return uploadInfo.instance().Hseright[m.Groups[1].Value].ToString();
            }
            else if (m.Groups[1].Value == "IP")
            {
                return Dns.GetHostAddresses(Dns.GetHostName())[0].ToString();
            }
            else if (m.Groups[1].Value == "DATE")
            {
                DateTime dt = DateTime.Now;
                return dt.ToString("yyyy-MM-dd");
            }
            else if (m.Groups[1].Value == "TIME")
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                return "";
            }
        }

        #region 函数
        /// <summary>
        /// 使用Session中的参数替换String中的相关位置
        /// </summary>
        /// <param name="content">要替换的String</param>
        /// <returns>替换后的String</returns>
        private static string GetStringBySessionParams(string ps)
        {
            // Only identifiers that start with a letter or underscore match, so numeric {0}-style
            // format items pass through untouched.
            Regex r = new Regex(@"\{([_a-zA-Z]+[_a-zA-Z0-9]*)\}", RegexOptions.None);
            if (!r.IsMatch(ps))
            {
                return ps;
            }
            string strs = r.Replace(ps, new MatchEvaluator(replaceBySession));
            return strs;
        }
        /// <summary>
        /// 使用Format格式替换
        /// </summary>
        /// <param name="content">要替换的String</param>
        /// <returns>替换后的String</returns>
        public static string GetStringByFormat(string ps)
        {
            // "#2#" becomes "{2}", ready for string.Format in msgPmChar.
            Regex r = new Regex(@"\#([\d]+)\#", RegexOptions.None);
            if (!r.IsMatch(ps))
            {
                return ps;
            }
            string strs = r.Replace(ps, new MatchEvaluator(replaceByFormat));
            return strs;
        }
        /// <summary>
        /// Format转换替换
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string replaceByFormat(Match m)
        {
            return "{" + m.Groups[1].Value + "}";
        }
        #endregion
        /// <summary>
        /// 解析url参数
        /// </summary>
        /// <returns></returns>
        public static Hashtable getHsreqContent(string url)
        {
            // "Default.aspx?" is removed anywhere, case-insensitively, and the rest is split on &
            // and =. Pairs without = are skipped, text after a second = is dropped, a repeated key
            // makes Hashtable.Add throw, and values stay URL-encoded for callers to decode.
            Regex r = new Regex(@"Default\.aspx\?", RegexOptions.IgnoreCase);
            url = r.Replace(url, "");
            string[] arrtemp = url.Split('&');
            Hashtable hsk = new Hashtable();
            for (int i = 0; i < arrtemp.Length; i++)
            {
                string[] arr = arrtemp[i].Split('=');
                if (arr.Length > 1)
                {
                    hsk.Add(arr[0], arr[1]);
                }
            }
            return hsk;
        }
        #endregion
    }
}
