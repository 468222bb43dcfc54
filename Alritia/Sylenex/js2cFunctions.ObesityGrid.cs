/*
 * Builds the screening and management grids for a script-hosted page from the cached FatRecord and
 * Class XML documents. People are selected by record date range, manage type, name and CLOSE
 * state, copied into KI groups ordered like the Class document, and rendered according to the type
 * argument. Every type except 4 returns three parts joined by Sp.s1: a bracketed list of quoted
 * value rows, an HTML body (a full table for type 5), and a header from CreateFatHead. Type 4
 * returns loadFatDatas output joined by Sp.s4. ToXPathLiteralNotNull quotes the name, date and
 * CLOSE filters before they enter XPath.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data.SQLite;
using Frameworksms;
using System.Web.Script.Serialization;
using Excel = Microsoft.Office.Interop.Excel;

namespace Alritia.Sylenex{
	// 类名：js2cFunctions
	// 功能描述: JS调用的C#静态方法集
	public static partial class js2cFunctions {

        //体质BMI数据生成
        public static string GetFatGridDetailinfo(string strName,string BeginTime,string EndTime, string strcurpj, string selja, string type, string ManageType,string strcurwpj)
        {
            // Loads each needed document into the shared DomDataBase cache only when it is
            // missing, so the later casts of domDB entries to XmlDocument find data.
            // MedicalStandard goes through ReloadXml instead of LoadXmlDom.
            if (DomDataBase.instance().domDB["FatRecord"] == null) LoadXmlDom("FatRecord");
            if (DomDataBase.instance().domDB["MedicalHis"] == null) LoadXmlDom("MedicalHis");
            if (DomDataBase.instance().domDB["MedicalStandard"] == null) ReloadXml("MedicalStandard");
            if (DomDataBase.instance().domDB["Class"] == null) LoadXmlDom("Class");

            StringBuilder sbv = new StringBuilder();
            StringBuilder sbv1 = new StringBuilder("<tbody>");
            // Types 1, 2 and 5 need a start date, and types 2 and 5 later parse BeginTime as a
            // date. An empty value returns an empty string before any query runs.
            if (type == "2" || type == "1" || type=="5")
            {
                if (string.IsNullOrEmpty(BeginTime)) return "";
            }
             
            // Dashes are stripped on both sides, so a stored DAY of 2023-03-15 becomes 20230315.
            // XPath 1.0 relational operators compare numbers, so BeginTime 2023-01-01 keeps that
            // record because 20230315 >= 20230101. An empty bound adds no condition.
            string strBeginTime = string.IsNullOrEmpty(BeginTime) ? "" : " and translate(@DAY,'-','')>=" + ToXPathLiteralNotNull(BeginTime.Replace("-", string.Empty));
            strBeginTime += string.IsNullOrEmpty(EndTime) ? "" : " and translate(@DAY,'-','')<=" + ToXPathLiteralNotNull(EndTime.Replace("-",string.Empty));
            // Predicate for a usable record: WE, HE and FAT all non-empty and DAY inside the
            // range. It is reused below as the per-person record path for types 2 and 5.
            string strXp = "RE[@WE!= '' and @HE!= '' and @FAT!= '' " + strBeginTime + "]";
            string strWhere = "";
            // Only the four listed manage types become an MT equality test. An empty ManageType
            // uses @ID, which only requires an ID attribute, so the later " and ..." clauses have
            // a left operand.
            if (ManageType == "肥胖" || ManageType == "超重" || ManageType == "正常" || ManageType == "营养不良")
            {
            
                 strWhere ="(@MT='" + ManageType + "')";
                
            }               
            else if (ManageType == "")
            {               
                strWhere ="@ID";         
            }

            // The name filter is a substring match on NA.
            strWhere += string.IsNullOrEmpty(strName) ? "" : " and contains(@NA," + ToXPathLiteralNotNull(strName) + ") ";       
            // A selja of "0" also matches people with no CLOSE attribute, treating a missing
            // attribute like "0". Any other non-empty value must equal CLOSE exactly.
            strWhere += string.IsNullOrEmpty(selja) ? "" : selja == "0" ?" and (@CLOSE='0' or not(@CLOSE))":" and @CLOSE=" + ToXPathLiteralNotNull(selja) + " ";        
            // Scratch container. Matched people are cloned into KI group nodes under it, so the
            // cached records keep their places.
            XmlNode xmlnClass = CreateNewNode("FatRecord", "TEMP", null, null);

            XmlDocument xmldFat = (XmlDocument)DomDataBase.instance().domDB["FatRecord"];
            // The final query is //FO/PE[strWhere and RE[...]], so a person is kept only if at
            // least one record passes the date and completeness test. For example, an empty
            // ManageType with selja "0" gives @ID and (@CLOSE='0' or not(@CLOSE)) and RE[...].
            XmlNodeList xmlnLR = xmldFat.SelectNodes("//FO/PE[" + strWhere + (" and " + strXp + "]"));

            foreach (XmlNode xmlnPsn in xmlnLR)
            {
                // Refreshes the class name and ID from the parent of the person's FO entry in
                // Class, and sex, birthday and name from the entry itself. The writes change the
                // cached FatRecord node. Each of these attributes must already exist on PE, or the
                // assignment throws.
                XmlNode xmlnInClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + xmlnPsn.Attributes["ID"].Value + "']");
                if (xmlnInClass != null)
                {
                    xmlnPsn.Attributes["CNAME"].Value = xmlnInClass.ParentNode.Attributes["NA"].Value;
                    xmlnPsn.Attributes["CID"].Value = xmlnInClass.ParentNode.Attributes["ID"].Value;
                    xmlnPsn.Attributes["SEX"].Value = xmlnInClass.Attributes["SEX"].Value;
                    xmlnPsn.Attributes["BDAY"].Value = xmlnInClass.Attributes["BDAY"].Value;
                    xmlnPsn.Attributes["NA"].Value = xmlnInClass.Attributes["NA"].Value;
                }
                else
                {
                    // People missing from Class are dropped unless a name filter is set. When one
                    // is set they stay, with the CNAME and CID already stored on the record.
                    if (strName == "") continue;
                }


               // One KI group per CID, created on first sight. A deep clone is appended, so
               // grouping never moves the cached node.
               XmlNode xmlnC = xmlnClass.SelectSingleNode("KI[@ID='" + xmlnPsn.Attributes["CID"].Value + "']");
                if (xmlnC == null)
                {
                    xmlnC = CreateNewNode("FatRecord", "KI", xmlnPsn.Attributes["CID"].Value, xmlnPsn.Attributes["CNAME"].Value);
                    xmlnClass.AppendChild(xmlnC);
                }
                xmlnC.AppendChild(xmlnPsn.CloneNode(true));

            }

            // Reorders groups to follow Class. InsertAfter on an existing child moves it, so each
            // matching KI is shifted to the end in the order selected. Groups with no matching KI
            // stay in front in first-seen order: groups B, A, X with Class order A, B become X, A,
            // B.
            XmlNodeList xmlnClassList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0") + "]");
            foreach (XmlNode xmlnK in xmlnClassList)
            {

                XmlNode xmlnS = xmlnClass.SelectSingleNode("KI[@ID='" + xmlnK.Attributes["ID"].Value + "']");
                if (xmlnS != null)
                {
                    xmlnClass.InsertAfter(xmlnS, xmlnClass.LastChild);
                }
            }


            // People with at least one RE child. This list order drives row numbering in every
            // branch.
            XmlNodeList xmlnLN = xmlnClass.SelectNodes("//PE[RE]");
            string strbswj = "";
            int iCount = xmlnLN.Count;
            // strXH ties each row and cell to its grid through the cid value "divgrid" + strXH.
            string strXH = GetFrameNO();
            // Any exception while rendering is passed to Function.writeLog, and the whole result
            // becomes an empty string.
            try
            {
            // Type 0 is the management list: one row per kept person, with three action buttons.
            if (type == "0")
            {
                int iRow = 0;
                for (int i = 0; i < iCount; i++)
                {

                    string strID = xmlnLN[i].Attributes["ID"].Value;
                    // Both checks return "-1" to drop a person; otherwise their results are shown
                    // as columns. Here isAvailblePersonType2 gets false as its last argument.
                    string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, false);
                    if (strWmd == "-1") continue;
                    string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                    if (strLatestFat == "-1") continue;
                    // A missing CLOSE counts as "0". Any value containing "1" colours the row and
                    // its number cell and sets the "已结案" title.
                    string strClose = xmlnLN[i].Attributes["CLOSE"] != null ? xmlnLN[i].Attributes["CLOSE"].Value : "0";

                    string strCName = xmlnLN[i].Attributes["CNAME"].Value;
                    string strBday = Function.GetAge(xmlnLN[i].Attributes["BDAY"].Value);
                    string strMT = xmlnLN[i].Attributes["MT"] == null?"":xmlnLN[i].Attributes["MT"].Value;
                   
                    // Data row with 11 values: ID, class, name, sex, age, MT, strWmd, latest fat,
                    // and three empty strings for the button columns.
                    sbv.Append("['" + strID + "','" + strCName + "','" + xmlnLN[i].Attributes["NA"].Value + "','" + xmlnLN[i].Attributes["SEX"].Value + "','" + strBday + "','" + strMT + "','" + strWmd + "','" + strLatestFat + "','','','']");
                    sbv.Append(",");

                   string strBGColor = " style='" + (strClose.IndexOf("1")>=0?"background-color:#7da43e;color:#ffffff;font-weight:bolder;":"") +"' ";
                    // iRow counts only emitted rows, so the No attribute and the visible number
                    // stay consecutive when people are skipped. The stripe class uses i instead.
                    sbv1.Append("<tr trsign='"+strClose+"'  No='" + iRow + "' did='" + strID + "' cid='divgrid" + strXH + "' onclick='rowClick(this);' title='" +(strClose.IndexOf("1")>=0? "已结案":"")+ "' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd' ondblclick='GLKEvent(this)' style='" + (strClose.IndexOf("1")>=0?"background-color:#7da43e;":"") +"'><label class='sgridno'>" + (iRow + 1) + "</label></td>");
                   sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + " '" + strBGColor + "><label class='sgridlabel'>" + SecurityElement.Escape(strCName) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'"+ strBGColor + "><label class='sgridlabel'>" + SecurityElement.Escape(xmlnLN[i].Attributes["NA"].Value) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'" + strBGColor + "><label class='sgridlabel'>" + SecurityElement.Escape(xmlnLN[i].Attributes["SEX"].Value) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'" + strBGColor + "><label class='sgridlabel'>" + strBday + "</label></td>");
                   sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'"+ strBGColor + "><label class='sgridlabel'>" + strMT + "</label></td>");
                   sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'"+ strBGColor + "><label class='sgridlabel'>" + strWmd + "</label></td>");
                   sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'"+ strBGColor + "><label class='sgridlabel'>" + strLatestFat + "</label></td>");
                    // The buttons call GLEvent, GLKEvent and delrowFatEvent with the clicked
                    // element. A double-click on the number cell also calls GLKEvent.
                    sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'" + strBGColor + "><input type='button' onclick='GLEvent(this)' value='管理' class='button' /></td>");
                    sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'" + strBGColor + "><input type='button' onclick='GLKEvent(this)' value='管理卡' class='button' /></td>");
                    sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'" + strBGColor + "><input type='button' onclick='delrowFatEvent(this)' cid='divgrid" + strXH + "' value='删除' class='button' /></td></tr>");
                    iRow++;
                }
            }
            else if (type == "4")
            {
                // Type 4 returns early with only the loadFatDatas output of each kept person,
                // joined by Sp.s4. The trailing Sp.s4 is cut, and neither the bracket part nor the
                // HTML part is built.
                for (int i = 0; i < iCount; i++)
                {
                    string strID = xmlnLN[i].Attributes["ID"].Value;
                    string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, false);
                    if (strWmd == "-1") continue;
                    string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                    if (strLatestFat == "-1") continue;
                    sbv.Append(loadFatDatas(strID, BeginTime, EndTime));
                    sbv.Append(Sp.s4);
                }
                if (sbv.Length > 0) sbv.Remove(sbv.Length - Sp.s4.Length, Sp.s4.Length);
                return sbv.ToString();
            }
            else if (type == "1")
            {
                // Type 1 takes its header from CreateFatHead, then writes per person the four
                // getAvFat values, strWmd and 24 blank cells.
                strbswj = CreateFatHead(BeginTime, EndTime, null, type, "");             
                int iRow = 0;
                for (int i = 0; i < iCount; i++)
                {

                    string strID = xmlnLN[i].Attributes["ID"].Value;
                    // Only this branch passes true to isAvailblePersonType2.
                    string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, true);
                    if (strWmd == "-1") continue;
                    string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                    if (strLatestFat == "-1") continue;
                    string strCName = xmlnLN[i].Attributes["CNAME"].Value;
                    
                    string[] lastyear1 =  getAvFat(strID, xmlnLN[i], xmlnLN[i].Attributes["BDAY"].Value, xmlnLN[i].Attributes["SEX"].Value);
                
                    sbv1.Append("<tr No='" + iRow + "' did='" + strID + "' cid='divgrid" + strXH + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (iRow + 1) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(strCName) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(xmlnLN[i].Attributes["NA"].Value) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(xmlnLN[i].Attributes["SEX"].Value) + "</label></td>");
                    sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[0] + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[1] + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[2] + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[3] + "</label></td>");
                    sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strWmd + "</label></td>");

                    sbv.Append("['" + strID + "','" + strCName + "','" + xmlnLN[i].Attributes["NA"].Value + "','" + xmlnLN[i].Attributes["SEX"].Value + "',");
                    sbv.Append("'" + lastyear1[0] + "','" + lastyear1[1] + "','" + lastyear1[2] + "','" + lastyear1[3] + "','" + strWmd + "','','','','','','','','','','','','','','','','','','','','','','','',''],");

                    for (int j = 0; j < 24; j++)
                        sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>&nbsp;</label></td>");

                    sbv1.Append("</tr>");
                    iRow++;
                }
            }
            else if (type == "3")
            {
                
                // Type 3 fills only the data list: identity, raw BDAY, four getAvFat values and a
                // trailing empty string. The tbody stays empty.
                for (int i = 0; i < iCount; i++)
                {

                    string strID = xmlnLN[i].Attributes["ID"].Value;
                    string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, false);
                    if (strWmd == "-1") continue;
                    string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                    if (strLatestFat == "-1") continue;
                    string[] lastyear1 = getAvFat(strID, xmlnLN[i], xmlnLN[i].Attributes["BDAY"].Value, xmlnLN[i].Attributes["SEX"].Value);
                    string strCName = xmlnLN[i].Attributes["CNAME"].Value;
                    sbv.Append("['" + strID + "','" + strCName + "','" + xmlnLN[i].Attributes["NA"].Value + "','" + xmlnLN[i].Attributes["SEX"].Value + "','" + xmlnLN[i].Attributes["BDAY"].Value + "',");
                    sbv.Append("'" + lastyear1[0] + "','" + lastyear1[1] + "','" + lastyear1[2] + "','" + lastyear1[3] + "',");
                    sbv.Append("''],");
                }
            }
            else
            {
                if (type == "2")
                {
                    // Type 2 is the follow-up report. Each row holds identity, three getAvFat
                    // columns, six closure columns, then five follow-up groups of three values
                    // each (29 values in the data row).
                    strbswj = CreateFatHead(BeginTime, EndTime, null, type, "");
                    int iRow = 0;
                    for (int i = 0; i < iCount; i++)
                    {

                        string strID = xmlnLN[i].Attributes["ID"].Value;
                        string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, false);
                        if (strWmd == "-1") continue;
                        string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                        if (strLatestFat == "-1") continue;

                        string strClose = xmlnLN[i].Attributes["CLOSE"] != null ? xmlnLN[i].Attributes["CLOSE"].Value : "0";

                        // The class name comes from the parent KI group node built above, not from
                        // the record's CNAME.
                        string strCName = xmlnLN[i].ParentNode.Attributes["NA"].Value;
                        string strSex = xmlnLN[i].Attributes["SEX"].Value;
                        string strBday = xmlnLN[i].Attributes["BDAY"].Value;
                        string[] lastyear1 = getAvFat(strID, xmlnLN[i], strBday, strSex);
                        sbv.Append("['" + strID + "','" + strCName + "','" + xmlnLN[i].Attributes["NA"].Value + "','" + strSex + "','" + strBday + "',");
                        // The third value is lastyear1[2] unless that is "正常" or empty; then
                        // lastyear1[3] is shown instead. The HTML cell below repeats this choice.
                        sbv.Append("'" + lastyear1[0] + "','" + lastyear1[1] + "','" + (lastyear1[2]=="正常" || lastyear1[2].Length==0?lastyear1[3]: lastyear1[2]) + "',");

                        sbv1.Append("<tr No='" + iRow + "' did='" + strID + "' cid='divgrid" + strXH + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (iRow + 1) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(strCName) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(xmlnLN[i].Attributes["NA"].Value) + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + SecurityElement.Escape(strSex) + "</label></td>");
                        sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[0] + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + lastyear1[1] + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + (lastyear1[2] == "正常" || lastyear1[2].Length==0 ? lastyear1[3] : lastyear1[2]) + "</label></td>");
                        
                        StringBuilder sbv2 = new StringBuilder();
                        StringBuilder sbv3 = new StringBuilder();
                        // Same record predicate as the main query, now scoped to one person and
                        // sorted by DAY as text. This matches date order when every DAY uses the
                        // same zero-padded layout.
                        string strXp1 = "//PE[@ID='" + strID + "']/" + strXp;
                        XPathNodeIterator xpatItem = Function.GetOrderData("FatRecord", strXp1, "@DAY", XmlSortOrder.Ascending, XmlDataType.Text);
                        // strLastDay is the date that last closed a follow-up, starting at
                        // BeginTime. iCurMax is one more than the number of groups emitted.
                        string strLastDay = BeginTime;
                        int iCurMax = 1;
                        string strLWE = "";
                        string strLHE = "";
                        string strLFAT = "";
                        while (xpatItem.MoveNext())
                        {
                            XmlNode xmlnTemp;
                            // Each iterator node is copied into a fresh SEL element, so its
                            // attributes can be read through XmlNode.
                            xmlnTemp = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).CreateElement("SEL");
                            xmlnTemp.InnerXml = xpatItem.Current.OuterXml;

                            string strLastCheckDay1 = xmlnTemp.ChildNodes[0].Attributes["DAY"].Value;
                            string strAge1= Function.GetAgeFromDate(strBday, strLastCheckDay1);
                            string strbili = "";
                            // A record more than two months after strLastDay closes a follow-up.
                            // The held values of the latest earlier record are emitted, or this
                            // record's own values when none are held, and this record's date
                            // becomes strLastDay. Records within two months only replace the held
                            // values. Example: with BeginTime 2023-01-01 and records 2023-02-10
                            // and 2023-04-05, February is held; April is past 2023-03-01, so
                            // February's values are emitted and April becomes the anchor.
                            if (Convert.ToDateTime(strLastDay).AddMonths(2) < Convert.ToDateTime(strLastCheckDay1))
                            {
                                if (string.IsNullOrEmpty(strLWE))
                                {
                                    strLWE = xmlnTemp.ChildNodes[0].Attributes["WE"].Value;
                                    strLHE = xmlnTemp.ChildNodes[0].Attributes["HE"].Value;
                                    strLFAT = xmlnTemp.ChildNodes[0].Attributes["FAT"].Value;
                                }
                                // The ratio uses the age at this record's date, rounded by
                                // Convert.ToInt32. An age at or above HestAge passes "2", a
                                // younger one passes "1".
                                strbili = getFatBili(strSex, strLWE, strLHE, Convert.ToInt32(Convert.ToDouble(strAge1)) >= HestAge ? "2" : "1");
                                   
                                sbv3.Append("'" + strLWE + "','" + strLHE + "','" + strLFAT + (strbili != "" ? "(" + strbili + ")" : "" ) + "',");

                                sbv2.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strLWE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>"+ strLHE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strLFAT + "</label></td>");

                                
                                strLastDay = strLastCheckDay1;
                                iCurMax++;
                                
                                // At most four groups are emitted: iCurMax starts at 1 and the
                                // loop stops at 5. Values still held when the records run out are
                                // not written.
                                if (iCurMax == 5) break;
                                strLWE = "";

                            }
                            else
                            {
                                strLWE = xmlnTemp.ChildNodes[0].Attributes["WE"].Value;
                                strLHE = xmlnTemp.ChildNodes[0].Attributes["HE"].Value;
                                strLFAT = xmlnTemp.ChildNodes[0].Attributes["FAT"].Value;
                            }
                        }
                        // Pads to five groups in total. After k emitted groups iCurMax is k + 1,
                        // so 5 - k blank groups follow. There is always at least one, so sbv3
                        // always ends with a comma for the next step to remove.
                        while (iCurMax < 6)
                        {
                            sbv3.Append("'','','',");
                            sbv2.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>&nbsp;</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>&nbsp;</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>&nbsp;</label></td>");
                            iCurMax++;
                        }
                        sbv3.Remove(sbv3.Length - 1, 1);

                        string strZYCloseDate = "";
                        string strZYCloseWE = "";
                        string strZYCloseHE = "";
                        string strYJDate = "";
                        string strClosebiliWE ="";
                        string strClosebiliHE ="";
                        // Closure details are filled only when CLOSE is exactly "1", unlike the
                        // substring test used in type 0.
                        if (strClose == "1")
                        {
                            strZYCloseDate = xmlnLN[i].Attributes["JDATE"] != null ? xmlnLN[i].Attributes["JDATE"].Value : "";
                            strZYCloseWE = xmlnLN[i].Attributes["CLOSEWE"] != null ? xmlnLN[i].Attributes["CLOSEWE"].Value : "";
                            strZYCloseHE = xmlnLN[i].Attributes["CLOSEHE"] != null ? xmlnLN[i].Attributes["CLOSEHE"].Value : "";
                            strYJDate = xmlnLN[i].Attributes["JPJ"] != null ? xmlnLN[i].Attributes["JPJ"].Value : "";
                            // Change from the first getAvFat value, to two decimals: CLOSEWE 21.5
                            // against 20.25 gives "1.25". The result is empty when either side is
                            // empty.
                            strClosebiliWE = strZYCloseWE.Length == 0 || lastyear1[0].Length == 0 ? "" : (Function.DoubleParse(strZYCloseWE)- Function.DoubleParse(lastyear1[0])).ToString("F2");
                            strClosebiliHE = strZYCloseHE.Length == 0 || lastyear1[1].Length == 0 ? "" : (Function.DoubleParse(strZYCloseHE) - Function.DoubleParse(lastyear1[1])).ToString("F2");
                        }
                        sbv.Append("'" + strZYCloseDate + "','" + strZYCloseWE + "','" + strClosebiliWE + "','" + strZYCloseHE + "','" + strClosebiliHE + "','" + strYJDate + "',");
                        sbv1.Append("<td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strZYCloseDate + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strZYCloseWE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strClosebiliWE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strZYCloseHE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strClosebiliHE + "</label></td><td class='sgridtd' cid='divgrid" + strXH + "'><label class='sgridlabel'>" + strYJDate + "</label></td>");

                        // In both outputs, the closure values come before the follow-up groups.
                        sbv.Append(sbv3.ToString()).Append("],");
                        sbv1.Append(sbv2.ToString() + "</tr>");
                        iRow++;
                    }
                }
                else if (type == "5")
                {
                    // Type 5 is a twelve-month tracking table with its own thead. BeginTime must
                    // parse as a date and contain dashes, since its year and month are split out
                    // below.
                    DateTime lastDateTime = DateTime.Parse(BeginTime);                 
                    // EDate is EndTime up to its last dash, so 2023-06-15 gives 2023-06. Month
                    // headers stop once it is reached.
                    string EDate= string.IsNullOrEmpty(EndTime)==true?"": EndTime.Substring(0,EndTime.LastIndexOf('-'));                                       
                    StringBuilder sbv5 = new StringBuilder();
                    sbv5.Append("<div style='text-align:center'><div style='width:100%;'><input type = 'text' style='border : none; font:normal normal bold 20pt 宋体 ;width:100%; text-align : center;' value = '"+ BeginTime.Substring(0,BeginTime.IndexOf('-')) + "年" + GetSchoolName() + "超重、肥胖儿跟踪调查表' />");                   
                    sbv5.Append("<table id='tabfatTracks' class='sgridreporttable' style='width:100%;height:100%' cellpadding=3 ><thead><tr><th rowspan=2 style='width:60px;'>班级</th><th rowspan=2 style='width:60px;'>姓名</th><th rowspan=2>性别</th><th rowspan=2>年龄</th>");
                    StringBuilder sb2 = new StringBuilder("<tr>");
                    // Up to 12 month headers from BeginTime's month, each spanning three
                    // sub-columns. With BeginTime 2023-01-01 and EndTime 2023-03-20 the headers
                    // run from 2023.1 to 2023.3.
                    for (int i = 0; i < 12; i++)
                    {
                        DateTime lastDateTimeTemp = lastDateTime.AddMonths(i);

                        sbv5.Append("<th colspan = 3>"+ lastDateTimeTemp.Year + "."+ lastDateTimeTemp.Month+ "</th>");
                       sb2.Append("<th style='width:80px;'>评价</th><th>体重</th><th>身高</th>");
                        if (!string.IsNullOrEmpty(EDate) && lastDateTimeTemp.ToString("yyyy-MM") == EDate)
                            break;
                        
                    }                   
                    sbv5.Append("</tr>"+sb2.ToString()+"</tr></thead>");
                    // The builder is replaced so the table header comes before the tbody; the
                    // initial "<tbody>" is discarded.
                    sbv1 = new StringBuilder();
                    sbv1.Append(sbv5.ToString() + "<tbody>");
                    for (int i = 0; i < iCount; i++)
                    {
                        string strID = xmlnLN[i].Attributes["ID"].Value;
                        string strWmd = isAvailblePersonType2(strID, xmlnLN[i], strcurpj, strBeginTime, false);
                        if (strWmd == "-1") continue;
                        string strLatestFat = getLastfat(strID, xmlnLN[i], xmlnLN[i].Attributes["SEX"].Value,strcurwpj);
                       if (strLatestFat == "-1") continue;
                        string strCName = xmlnLN[i].ParentNode.Attributes["NA"].Value;
                        string strSex = xmlnLN[i].Attributes["SEX"].Value;
                        string strBday = xmlnLN[i].Attributes["BDAY"].Value;
                        // Type 5 uses the current age from the birthday, both for the age column
                        // and for every getFatBili call. Type 2 uses the age at each record
                        // instead.
                        string strAge1 = Function.GetAge(strBday);
                        sbv1.Append("<tr><td style = 'white-space:nowarp;'>" + SecurityElement.Escape(strCName) + "</td><td style = 'white-space:nowarp;'>" + SecurityElement.Escape(xmlnLN[i].Attributes["NA"].Value) + "</td><td>" + SecurityElement.Escape(strSex) + "</td><td>" + strAge1 + "</td>");
                        
                        string strXp5 = "//PE[@ID='" + strID + "']/" + strXp;
                        XPathNodeIterator xpatItem = Function.GetOrderData("FatRecord", strXp5, "@DAY", XmlSortOrder.Ascending, XmlDataType.Text);
                        // One slot per month from BeginTime. Empty slots later become three blank
                        // cells, so each row always has 12 groups.
                        string[] arrlastfat = new string[12] { "","","","","","","","","","","",""};
                       
                        string strLWE = "";
                        string strLHE = "";
                        string strLFAT = "";
                        // Month index is year*12+month. BeginTime 2023-01-01 gives 24277 and a
                        // record on 2023-03-10 gives 24279, so that record lands in slot 2. strXp
                        // already keeps only days from BeginTime on, so the offset is not
                        // negative.
                        int iscnum = Convert.ToInt32(BeginTime.Split('-')[0]) * 12 + Convert.ToInt32(BeginTime.Split('-')[1]);
                        while (xpatItem.MoveNext())
                        {
                            XmlNode xmlnTemp;
                            xmlnTemp = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).CreateElement("SEL");
                            xmlnTemp.InnerXml = xpatItem.Current.OuterXml;

                            string strLastCheckDay1 = xmlnTemp.ChildNodes[0].Attributes["DAY"].Value;
                            strLWE = xmlnTemp.ChildNodes[0].Attributes["WE"].Value;
                            strLHE = xmlnTemp.ChildNodes[0].Attributes["HE"].Value;
                            strLFAT = xmlnTemp.ChildNodes[0].Attributes["FAT"].Value;
                            string strbili = getFatBili(strSex, strLWE, strLHE, Convert.ToInt32(Convert.ToDouble(strAge1)) >= HestAge ? "2" : "1");

                            int iytemp = Convert.ToDateTime(strLastCheckDay1).Year * 12+ Convert.ToDateTime(strLastCheckDay1).Month;
                            int widthcol = iytemp-iscnum;
                            if (widthcol < 12)
                            {
                                string strtimes = Convert.ToDateTime(BeginTime).AddMonths(widthcol).ToString("yyyy-MM");
                                // Re-checks the slot's month. Records arrive in ascending DAY
                                // order, so a later record in the same month overwrites the
                                // earlier one.
                                if (strtimes == Convert.ToDateTime(strLastCheckDay1).ToString("yyyy-MM"))
                                {
                                    arrlastfat[widthcol] = "<td style = 'white-space:nowarp; '>" + strLFAT + (strbili != "" ? "(" + strbili + ")" : "") + "</td><td>" + strLWE + "</td><td>" + strLHE + "</td>";
                                }
                            }                          
                        }
                        for (int k = 0; k < arrlastfat.Length; k++)
                        {
                            if (string.IsNullOrEmpty(arrlastfat[k]))
                            {
                                arrlastfat[k] = "<td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td>";

                            }
                            sbv1.Append(arrlastfat[k]);
                        }
                        sbv1.Append("</tr>");
                    }
                }
                
            }
                // Drops the trailing comma after the last data row; every branch that reaches here
                // ends each row with one.
                if (sbv.Length > 0) sbv.Remove(sbv.Length - 1, 1);
                sbv1.Append("</tbody>");
                // Only type 5 opened a table and its wrapping div, so only it closes them.
                if (type == "5")
                    sbv1.Append("</table></div>");
            }
            catch (Exception e)
            {
                Function.writeLog("GetFatGridDetailinfo", e.ToString(), "Exception");
                return "";
            }

      // The result is the bracketed data rows, Sp.s1, the HTML body, Sp.s1, then the CreateFatHead
      // header, which is empty for types 0, 3 and 5.
      return "[" + sbv.ToString() + "]" + Sp.s1 + sbv1.ToString() + Sp.s1+strbswj;

        }

        /// <summary>
        /// Wraps a value as an XPath 1.0 string literal, which has no escape syntax. It uses single
        /// quotes when the value has none, double quotes when it has no double quote, and otherwise
        /// a concat of pieces, so a'b"c becomes concat('a',"'",'b"c'). A null value throws at
        /// IndexOf.
        /// </summary>
        private static string ToXPathLiteralNotNull(string value)
        {
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
