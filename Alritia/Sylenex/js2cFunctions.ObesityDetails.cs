/*
 * Builds a per-person obesity management grid from the FatRecord XML store. It returns three parts
 * joined by Sp.s1: an array literal of row data, the HTML table body, and header HTML from
 * CreateFatHead. GetFatDetailinfo loads the needed documents on demand and copies class, sex and
 * birthday data from the Class document onto matching PE records. It then groups deep clones of
 * those records under KI nodes of a TEMP node, ordered as the Class document lists them. Persons
 * with tests on or after the chosen record's day are then written, by the type argument, as
 * monthly inputs, read-only start values, data only, or per-test evaluations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using Microsoft.Office.Interop.Excel;
using System.Collections;




namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// A result is returned even when row building fails, because the try below swallows any
        /// exception; the array and body then hold whatever rows were finished. Errors before the
        /// try, such as a RecordId with no FO node or a non-numeric ManagePersonType, still reach
        /// the caller.
        /// </summary>
        public static string GetFatDetailinfo(string BeginTime, string EndTime, string ManageType, string type, string RecordId,string ManagePersonType)
        {
            // Each store is loaded only when DomDataBase has no entry for it yet, so later calls
            // reuse the cached documents.
            if (DomDataBase.instance().domDB["FatRecord"] == null)
                LoadXmlDom("FatRecord");
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
                LoadXmlDom("MedicalHis");
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                ReloadXml("MedicalStandard", 0);
            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            // The predicate from GetManageType is placed inside the RE filter below and joined
            // with and, so it must be valid XPath in that position.
            string manageFilter = GetManageType(ManageType);
            StringBuilder jsonBuilder = new StringBuilder();
            StringBuilder htmlBuilder = new StringBuilder("<tbody>");
            // Dashes are removed on both sides, and XPath 1.0 compares the resulting digit strings
            // as numbers, so a DAY in yyyy-MM-dd form matches when it lies between BeginTime and
            // EndTime inclusive. A PE qualifies when any one of its RE children passes both the
            // date range and the manage filter.
            string dateFilter = "RE[translate(@DAY,'-','')>=" + FatXPathLiteral(BeginTime.Replace("-", string.Empty)) + " and translate(@DAY,'-','')<=" + FatXPathLiteral(EndTime.Replace("-", string.Empty)) + " and (" + manageFilter + ")]";
            XmlNode tempNode = CreateNewNode("FatRecord", "TEMP", null, null);
            foreach (XmlNode fatNode in ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectNodes("//FO/PE[" + dateFilter + "]"))
            {
                // Class FO nodes are matched on the person ID; the parent of the match supplies
                // the class name and ID that are copied.
                XmlNode classNode = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + fatNode.Attributes["ID"].Value + "']");
                if (classNode != null)
                {
                    // These attributes are overwritten on the stored record itself, so the cached
                    // FatRecord document keeps the refreshed values. Each attribute must already
                    // exist, because its Value is set directly.
                    fatNode.Attributes["CNAME"].Value = classNode.ParentNode.Attributes["NA"].Value;
                    fatNode.Attributes["CID"].Value = classNode.ParentNode.Attributes["ID"].Value;
                    fatNode.Attributes["SEX"].Value = classNode.Attributes["SEX"].Value;
                    fatNode.Attributes["BDAY"].Value = classNode.Attributes["BDAY"].Value;
                }
                // Grouping uses CID, which is the refreshed value when a Class match was found and
                // otherwise the value already stored on the record.
                XmlNode kindNode = tempNode.SelectSingleNode("KI[@ID='" + fatNode.Attributes["CID"].Value + "']");
                if (kindNode == null)
                {
                    kindNode = CreateNewNode("FatRecord", "KI", fatNode.Attributes["CID"].Value, fatNode.Attributes["CNAME"].Value);
                    tempNode.AppendChild(kindNode);
                }
                // A deep clone is appended because AppendChild would move the original node out of
                // the FatRecord document.
                kindNode.AppendChild(fatNode.CloneNode(true));
            }
            // RecordId must match an FO node. Its DAY sets the lower bound for person selection
            // and the month that the type 0 grid leaves out.
            XmlNode recordNode = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[@ID = " + FatXPathLiteral(RecordId) + "]");
            // The record day is inserted without quotes, so after its dashes are removed it is a
            // numeric literal compared against each RE day.
            string recordFilter = "RE[translate(@DAY,'-','') >= " + recordNode.Attributes["DAY"].Value.Replace("-", "") + "]";
            XmlNodeList kindList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]");
            // Each KI group is moved to the end in Class order, which leaves the groups sorted as
            // the Class document lists them. Groups absent from that list stay in front.
            foreach (XmlNode classKind in kindList)
            {
                XmlNode tempKind = tempNode.SelectSingleNode("KI[@ID='" + classKind.Attributes["ID"].Value + "']");
                if (tempKind != null)
                    tempNode.InsertAfter(tempKind, tempNode.LastChild);
            }
            // A path starting with // is evaluated from the root of tempNode's tree, not from
            // tempNode itself.
            XmlNodeList personList = tempNode.SelectNodes("//PE[" + recordFilter + "]");

            string recordDay = recordNode.Attributes["DAY"].Value;
            string ManageMonth = recordDay.Substring(0, 7);
            DateTime monthDate = DateTime.Parse(BeginTime);
            string monthstring = GetDateTimeString(monthDate).Substring(0, 7);
            string datetimestring = GetDateTimeString(DateTime.Parse(EndTime));
            IList<string> monthlist = new List<string>();
            // Collects each month from BeginTime's month up to, and then including, EndTime's
            // month; March to May yields three entries. The loop stops only when it reaches
            // EndTime's month, so BeginTime must not fall in a later month than EndTime.
            for (; monthstring != datetimestring.Substring(0, 7); monthstring = GetDateTimeString(monthDate).Substring(0, 7))
            {
                monthlist.Add(monthstring);
                monthDate = monthDate.AddMonths(1);
            }
            monthlist.Add(datetimestring.Substring(0, 7));
            int personCount = personList.Count;
            int monthCount = monthlist.Count;
            string FrameNO = GetFrameNO();
            string headHtml = CreateFatHead(BeginTime, EndTime, recordNode, type, recordDay);
            string dateInputAttrs = " maxlength='10' onchange='inputChangeData(this);' onblur='inputChangeData(this);' func='inputChangeData' calendar='calendar'  format='1' ondblclick='window.calendar.showCalendar();event.cancelBubble =true;return;' ";
            // Parsed before the try, so a non-numeric value throws to the caller.
            int personType = int.Parse(ManagePersonType);
            int No;
            try
            {
                // Type 0 builds the editable monthly grid. No counts only the rows that pass
                // isAvailblePersonType and drives the row numbers and print calls. The stripe
                // class follows index, which runs over all persons.
                if (type == "0")
                {
                    No = 0;
                    for (int index = 0; index < personCount; ++index)
                    {
                        // rowSign joins STATE and CLOSE, each defaulting to 0. Any 1 in it, such
                        // as 1_0 or 0_1, gives the row its highlight colors.
                        string rowSign = (personList[index].Attributes["STATE"] != null ? personList[index].Attributes["STATE"].Value : "0") + "_" + (personList[index].Attributes["CLOSE"] != null ? personList[index].Attributes["CLOSE"].Value : "0");
                        if (isAvailblePersonType(personList[index], personType))
                        {
                            string personId = personList[index].Attributes["ID"].Value;
                            string className = personList[index].Attributes["CNAME"].Value;
                            // Each person becomes a bracketed array of single-quoted values. Class
                            // and person names go through FatScriptText so that quotes inside them
                            // are escaped.
                            jsonBuilder.Append("['" + rowSign + "','" + personId + "','" + FatScriptText(className) + "','" + FatScriptText(personList[index].Attributes["NA"].Value) + "','" + personList[index].Attributes["SEX"].Value + "','" + personList[index].Attributes["BDAY"].Value + "','" + (personList[index].Attributes["ManageDate"] == null ? recordDay : personList[index].Attributes["ManageDate"].Value) + "',");
                            string cellStyle = " style='" + (rowSign.IndexOf("1") >= 0 ? "background-color:#7da43e;color:#ffffff;font-weight:bolder;" : "") + "' ";
                            // The row attributes No and did carry the visible row number and the
                            // person ID. The number cell's double-click passes No to
                            // setPrintCardtime, and the 管理卡 link below passes it to setPrintCard.
                            htmlBuilder.Append("<tr trsign='" + rowSign + "'  No='" + No.ToString() + "' did='" + personId + "' cid='divgrid" + FrameNO + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (index % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd' ondblclick = 'setPrintCardtime(" + No.ToString() + ",false)' style='" + (rowSign.IndexOf("1") >= 0 ? "background-color:#7da43e;" : "") + "'><label class='sgridno'>" + (No + 1).ToString() + "</label></td>");
                            htmlBuilder.Append(string.Concat(new string[7]
                            {
                "<td class='sgridtd' cid='divgrid",
                FrameNO,
                " '",
                cellStyle,
                "><label class='sgridlabel'>",
                FatHtmlText(className),
                "</label></td>"
                            }) + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + FatHtmlText(personList[index].Attributes["NA"].Value) + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + personList[index].Attributes["SEX"].Value + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + personList[index].Attributes["BDAY"].Value + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' id='tdDay" + personId + FrameNO + "' cid='divgrid" + FrameNO + "'>");
                            htmlBuilder.Append("<input id='txtDay" + personId + FrameNO + "' cid='divgrid" + FrameNO + "' style='width: 80px;' type='text' value='" + (personList[index].Attributes["ManageDate"] == null ? recordDay : personList[index].Attributes["ManageDate"].Value) + "' " + dateInputAttrs + " dst='txtDay" + personId + FrameNO + "' /></td>");
                            // ManageDate is passed to GetStartDatas when present, otherwise null.
                            // Its four returned values fill the start columns at the end of the
                            // row.
                            string[] startDatas = GetStartDatas(personList[index], personList[index].Attributes["ManageDate"] == null ? null : personList[index].Attributes["ManageDate"].Value);
                            for (int monthIndex = 0; monthIndex < monthCount; ++monthIndex)
                            {
                                // For each month only the first RE whose DAY contains the month
                                // text is used.
                                XmlNode monthRecord = personList[index].SelectSingleNode("RE[contains(@DAY, '" + monthlist[monthIndex] + "')]");
                                // The record day's month gets no columns, so each row has two
                                // input cells for every other month in the list.
                                if (!(ManageMonth == monthlist[monthIndex]))
                                {
                                    if (monthRecord == null)
                                    {
                                        jsonBuilder.Append("'','',");
                                        htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><input class='sgridinput' cid='divgrid" + FrameNO + "' onblur='inputChangeData(this);' type='text' value='' /></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><input class='sgridinput' cid='divgrid" + FrameNO + "' onblur='inputChangeData(this);' type='text' value='' /></td>");
                                    }
                                    else
                                    {
                                        jsonBuilder.Append("'" + monthRecord.Attributes["WE"].Value + "','" + monthRecord.Attributes["HE"].Value + "',");
                                        htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><input class='sgridinput' cid='divgrid" + FrameNO + "' onblur='inputChangeData(this);' type='text' value='" + monthRecord.Attributes["WE"].Value + "' /></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><input class='sgridinput' cid='divgrid" + FrameNO + "' onblur='inputChangeData(this);' type='text' value='" + monthRecord.Attributes["HE"].Value + "' /></td>");
                                    }
                                }
                            }
                            // The empty value closes the row array. The comma after it is removed
                            // once, after all rows are written.
                            jsonBuilder.Append("'" + startDatas[0] + "','" + startDatas[1] + "','" + startDatas[2] + "','" + startDatas[3] + "',''],");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + startDatas[0] + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + startDatas[1] + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + startDatas[2] + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label class='sgridlabel'>" + startDatas[3] + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'" + cellStyle + "><label style='cursor:hand;' onclick='setPrintCard(" + No.ToString() + ")'>管理卡</label></td></tr>");
                            ++No;
                        }
                    }
                }
                else if (type == "1")
                {
                    // Type 1 shows the start values read-only, and its monthly part is blank cells
                    // only. Row numbers come from index over all persons, so numbers of
                    // filtered-out persons are skipped.
                    for (int index = 0; index < personCount; ++index)
                    {
                        if (isAvailblePersonType(personList[index], personType))
                        {
                            string personId = personList[index].Attributes["ID"].Value;
                            string className = personList[index].Attributes["CNAME"].Value;
                            string[] startDatas = GetStartDatas(personList[index], personList[index].Attributes["ManageDate"] == null ? null : personList[index].Attributes["ManageDate"].Value);
                            htmlBuilder.Append("<tr No='" + index.ToString() + "' did='" + personId + "' cid='divgrid" + FrameNO + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (index % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (index + 1).ToString() + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + FatHtmlText(className) + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + FatHtmlText(personList[index].Attributes["NA"].Value) + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + personList[index].Attributes["SEX"].Value + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[0] + "</label></td><td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[1] + "</label></td><td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[2] + "</label></td><td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[3] + "</label></td>");
                            jsonBuilder.Append("['" + personId + "','" + FatScriptText(className) + "','" + FatScriptText(personList[index].Attributes["NA"].Value) + "','" + personList[index].Attributes["SEX"].Value + "',");
                            jsonBuilder.Append("'" + startDatas[0] + "','" + startDatas[1] + "','" + startDatas[2] + "','" + startDatas[3] + "','','','','','','','','','','','','','','','',''],");
                            // Four blank cells per month, the record month included, unlike type
                            // 0, which leaves that month out.
                            for (int cellIndex = 0; cellIndex < monthlist.Count * 4; ++cellIndex)
                                htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>&nbsp;</label></td>");
                            htmlBuilder.Append("</tr>");
                        }
                    }
                }
                else if (type == "3")
                {
                    // Type 3 produces row data only, and htmlBuilder keeps just the tbody tags.
                    for (int index = 0; index < personCount; ++index)
                    {
                        if (isAvailblePersonType(personList[index], personType))
                        {
                            string personId = personList[index].Attributes["ID"].Value;
                            string[] startDatas = GetStartDatas(personList[index], personList[index].Attributes["ManageDate"] == null ? null : personList[index].Attributes["ManageDate"].Value);
                            string className = personList[index].Attributes["CNAME"].Value;
                            jsonBuilder.Append("['" + personId + "','" + FatScriptText(className) + "','" + FatScriptText(personList[index].Attributes["NA"].Value) + "','" + personList[index].Attributes["SEX"].Value + "','" + personList[index].Attributes["BDAY"].Value + "',");
                            jsonBuilder.Append("'" + startDatas[0] + "','" + startDatas[1] + "','" + startDatas[2] + "','" + startDatas[3] + "',''],");
                        }
                    }
                }
                else
                {
                    // Any other type compares periodic tests. The dates from GetTestDates give the
                    // test columns, three per test.
                    string[] testDates = GetTestDates(recordDay, BeginTime, EndTime);
                    for (int index = 0; index < personCount; ++index)
                    {
                        if (isAvailblePersonType(personList[index], personType))
                        {
                            string closeFlag = personList[index].Attributes["CLOSE"] != null ? personList[index].Attributes["CLOSE"].Value : "0";
                            string personId = personList[index].Attributes["ID"].Value;
                            // The class name is read from the NA attribute of the parent KI node
                            // created during grouping, not from CNAME.
                            string className = personList[index].ParentNode.Attributes["NA"].Value;
                            string[] startDatas = GetStartDatas(personList[index], personList[index].Attributes["ManageDate"] == null ? null : personList[index].Attributes["ManageDate"].Value);
                            jsonBuilder.Append("['" + personId + "','" + FatScriptText(className) + "','" + FatScriptText(personList[index].Attributes["NA"].Value) + "','" + personList[index].Attributes["SEX"].Value + "','" + personList[index].Attributes["BDAY"].Value + "',");
                            // The third start column shows startDatas[2] unless it is empty or 正常,
                            // in which case startDatas[3] is shown instead.
                            jsonBuilder.Append("'" + startDatas[0] + "','" + startDatas[1] + "','" + (startDatas[2] == "正常" || startDatas[2].Length == 0 ? startDatas[3] : startDatas[2]) + "',");
                            htmlBuilder.Append("<tr No='" + index.ToString() + "' did='" + personId + "' cid='divgrid" + FrameNO + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (index % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (index + 1).ToString() + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + FatHtmlText(className) + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + FatHtmlText(personList[index].Attributes["NA"].Value) + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + personList[index].Attributes["SEX"].Value + "</label></td>");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[0] + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + startDatas[1] + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + (startDatas[2] == "正常" || startDatas[2].Length == 0 ? startDatas[3] : startDatas[2]) + "</label></td>");
                            string sex = personList[index].Attributes["SEX"].Value;
                            StringBuilder testJson = new StringBuilder();
                            StringBuilder testHtml = new StringBuilder();
                            // With exactly four child nodes, tests map to columns by position.
                            // Otherwise only a test date containing a dash is looked up by day,
                            // and other entries give blank columns.
                            bool fixedTests = personList[index].ChildNodes.Count == 4;
                            string lastAge = "";
                            string lastWeight = "";
                            string lastHeight = "";
                            for (int testIndex = 0; testIndex < testDates.Length; ++testIndex)
                            {
                                XmlNode testRecord = null;
                                if (fixedTests)
                                    testRecord = personList[index].ChildNodes[testIndex];
                                else if (testDates[testIndex].Contains("-"))
                                    testRecord = personList[index].SelectSingleNode("RE[contains(@DAY, '" + testDates[testIndex] + "')]");
                                // A missing record, or one with an empty weight or height, gives
                                // three empty cells and leaves the last values unchanged.
                                if (testRecord == null || testRecord.Attributes["WE"].Value.Length == 0 || testRecord.Attributes["HE"].Value.Length == 0)
                                {
                                    testJson.Append("'','','',");
                                    testHtml.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>&nbsp;</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>&nbsp;</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>&nbsp;</label></td>");
                                }
                                else
                                {
                                    string testDay = testRecord.Attributes["DAY"].Value;
                                    string ageFromDate = Function.GetAgeFromDate(personList[index].Attributes["BDAY"].Value, testDay);
                                    string weight = testRecord.Attributes["WE"].Value;
                                    string height = testRecord.Attributes["HE"].Value;
                                    string[] fatnessEvaluate = GetFatnessEvaluate(ageFromDate, weight, height, sex, "2");
                                    // The shown evaluation is element 1 from GetFatnessEvaluate,
                                    // falling back to element 0 when element 1 is empty.
                                    testJson.Append("'" + weight + "','" + height + "','" + (fatnessEvaluate[1] == "" ? fatnessEvaluate[0] : fatnessEvaluate[1]) + "',");
                                    testHtml.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + weight + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + height + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + (fatnessEvaluate[1] == "" ? fatnessEvaluate[0] : fatnessEvaluate[1]) + "</label></td>");
                                    // With CLOSE at 1, every complete test overwrites the last
                                    // values, so the latest complete one wins. Otherwise only the
                                    // fourth test is taken, and the last columns stay blank when
                                    // that test is incomplete.
                                    if (closeFlag == "1" || testIndex == 3)
                                    {
                                        string lastDay = testRecord.Attributes["DAY"].Value;
                                        lastAge=Function.GetAgeFromDate(personList[index].Attributes["BDAY"].Value, lastDay);
                                        lastWeight = testRecord.Attributes["WE"].Value;
                                        lastHeight = testRecord.Attributes["HE"].Value;
                                    }
                                }
                            }
                            // Drops the comma after the final test. This needs at least one test
                            // date: with none, testJson is empty, Remove throws, and the catch
                            // ends the whole build.
                            testJson.Remove(testJson.Length - 1, 1);
                            string[] lastEvaluate = GetFatnessEvaluate(lastAge, lastWeight, lastHeight, sex, "2");
                            // A gain is the last value minus the start value, with two decimals; a
                            // last weight of 25.5 and a start of 23.0 give 2.50. If either value
                            // is missing, the gain is blank.
                            string weightGain = !(lastWeight.Length == 0 || startDatas[0].Length == 0) ? (Function.DoubleParse(lastWeight) - Function.DoubleParse(startDatas[0])).ToString("F2") : "";
                            string heightGain = !(lastHeight.Length == 0 || startDatas[1].Length == 0) ? (Function.DoubleParse(lastHeight) - Function.DoubleParse(startDatas[1])).ToString("F2") : "";
                            string lastResult = lastEvaluate[1] == "" ? lastEvaluate[0] : lastEvaluate[1];
                            // The row data places the last values and gains before the per-test
                            // values, the same order as the cells of the HTML row.
                            jsonBuilder.Append("'" + lastWeight + "','" + weightGain + "','" + lastHeight + "','" + heightGain + "','" + lastResult + "',");
                            htmlBuilder.Append("<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + lastWeight + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + weightGain + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + lastHeight + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + heightGain + "</label></td>" + "<td class='sgridtd' cid='divgrid" + FrameNO + "'><label class='sgridlabel'>" + lastResult + "</label></td>");
                            jsonBuilder.Append(testJson.ToString() + "],");
                            htmlBuilder.Append(testHtml.ToString() + "</tr>");
                        }
                    }
                }
                // Removes the comma after the last row array. When no row was written this step is
                // skipped, which yields an empty array.
                if (jsonBuilder.Length > 0)
                    jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
                htmlBuilder.Append("</tbody>");
            }
            #region catch
            catch (Exception)
            {
            }
            #endregion
            // If the try was cut short, the body may lack its closing tbody tag.
            return "[" + jsonBuilder.ToString() + "]" + Sp.s1 + htmlBuilder.ToString() + Sp.s1 + headHtml;
        }

        /// <summary>
        /// Builds an XPath 1.0 string literal. It uses single quotes when the value has no
        /// apostrophe, double quotes when it has no double quote, and otherwise a concat split at
        /// each apostrophe. For a'b"c it returns concat('a',"'",'b"c'). Null becomes an empty
        /// literal.
        /// </summary>
        private static string FatXPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Encodes text as HTML element content; used here for class and person names shown in
        /// labels.
        /// </summary>
        private static string FatHtmlText(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Escapes text so it can sit inside the single-quoted values of the row arrays.
        /// </summary>
        private static string FatScriptText(string value)
        {
            return System.Web.HttpUtility.JavaScriptStringEncode(value);
        }

    }
}
