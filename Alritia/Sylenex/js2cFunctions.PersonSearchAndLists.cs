/*
 * Builds person lists and printable health reports for a web page from cached XML documents and
 * Access tables. XML documents are loaded into DomDataBase.instance().domDB the first time they
 * are needed. The search methods return "1", then a JavaScript-style array literal, then an HTML
 * tbody, with Sp.s1 between the parts. wbPersonSave writes edited attributes back into the cached
 * "Class" document and saves it. The report builders choose MedicalRecord or PhysicalRecord by
 * whether reportid starts with "Mh", run one query, and close the reader in a finally block.
 */
using System;
using System.Text;
using System.Xml;
using System.Data.OleDb;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        public static string wbShBsearchPerson(string strclassv, string strMemberv, string name)
        {
            // The document is loaded only on first use. Later calls reuse the cached instance,
            // including any edits wbPersonSave has made to it.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            string xpath = "//KI[" + (strclassv == "-1" ? "1=1" : "@ID='" + strclassv + "'") +
                                                            "]/FO[" + (strMemberv == "-1" ? (name == "" ? "1=1" : "contains(@NA,'" + name + "') ") : " @ID='" + strMemberv + "'") +
                                                            "]";
            XmlNodeList nodeList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes(xpath);
            if (nodeList == null || nodeList.Count == 0)
            {
                return "";
            }
            // The frame number goes into every cid and input id, so ids such as txtMO + ID + num
            // stay unique when several frames show the same person.
            string num = GetFrameNO();
            StringBuilder sb = new StringBuilder("<tbody>");
            StringBuilder sbTmp = new StringBuilder("[");
            // These are the attributes shared by each birthday input: a 10-character limit, change
            // tracking through inputChangeData, and a calendar popup that stops the click from
            // bubbling.
            string str16=" maxlength='10' onchange='inputChangeData(this);' onblur='inputChangeData(this);' func='inputChangeData' calendar='calendar'  format='1' onclick='window.calendar.showCalendar();event.cancelBubble =true;return;' ";
            for (int j = 0; j < nodeList.Count; j++)
            {
                // BID is the parent KI's NA attribute, so the grid shows the class name, not its
                // id. NA, SEX and BDAY are read without a null check, so an FO node that lacks one
                // of them throws a NullReferenceException.
                string ID = nodeList[j].Attributes["ID"].Value;
                string BID = nodeList[j].ParentNode.Attributes["NA"].Value;
                // No is zero-based and the visible number is j + 1. Rows alternate between the
                // sgridline and sgridlinespace classes by parity, so row 0 uses sgridline.
                sb.Append("<tr No='" + j + "' did='" + ID + "' style='height:25px;'  cid='divClassgrid" + num + "' class='" + (j % 2 == 0 ? "sgridline" : "sgridlinespace") + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)'>");
                sb.Append(@"<td class='sgridnotd'><label class='sgridno'>" + (j + 1) + "</label></td>");
                // MO, MBDAY and MID are optional and become "" when absent. These three values
                // fill the editable inputs below.
                string strMO = nodeList[j].Attributes["MO"] != null ? nodeList[j].Attributes["MO"].Value : "";
                string strMBDAY = nodeList[j].Attributes["MBDAY"] != null ? nodeList[j].Attributes["MBDAY"].Value : "";
                string strMID = nodeList[j].Attributes["MID"] != null ? nodeList[j].Attributes["MID"].Value : "";
                sb.Append("<td class='sgridtd' cid='divClassgrid" + num + "'><label class='sgridlabel'>" + BID + "</label></td>" + "<td class='sgridtd' cid='divClassgrid" + num + "'><label class='sgridlabel'>" + nodeList[j].Attributes["NA"].Value + "</label></td>"
                    + "<td class='sgridtd'><label class='sgridlabel'>" + nodeList[j].Attributes["SEX"].Value + "</label></td>" + "<td class='sgridtd'  cid='divClassgrid" + num + "'><label class='sgridlabel'>" + nodeList[j].Attributes["BDAY"].Value + "</label></td>" +
                    "<td class='sgridtd' cid='divClassgrid" + num + "'><input id='txtMO" + ID + num + "''"
                    + " style='width: 100%; ' " + @"  onchange='inputChangeData(this);' onblur='inputChangeData(this);' type='text' value='" + strMO + "'  /></td>" +
                    "<td class='sgridtd' cid='divClassgrid" + num + "'><input " + @"id='txtDay" + ID + num + "''" + " style='width: 100%; ' " + @" title='单击显示日期' type='text' value='" + strMBDAY + "' " + @str16 + @" dst='txtDay" + ID + num + "' /></td>" +
                    "<td class='sgridtd' cid='divClassgrid" + num + "'><input id='txtMID" + ID + num + "''"
                        + @" maxlength='18' style='width: 100%; ' onchange='inputChangeData(this);' onblur='inputChangeData(this);' type='text' value='" + strMID + "'  /></td>");

                // Each entry holds eight values in this order: ID, class name, name, sex,
                // birthday, MO, MBDAY, MID. The client reads them by position.
                sbTmp.Append(@"['" + ID + @"','" + BID + @"','" + nodeList[j].Attributes["NA"].Value + @"','" + nodeList[j].Attributes["SEX"].Value + @"','" + nodeList[j].Attributes["BDAY"].Value + @"','" + strMO + "','" + strMBDAY + "','" + strMID + "']");
                // A comma goes only between entries. Three rows therefore give
                // [[...],[...],[...]], and a single row gives [[...]].
                if (j != nodeList.Count - 1)
                {
                    sbTmp.Append(",");
                }
            }
            sb.Append("</tbody>");
            sbTmp.Append("]");
            return "1" + Sp.s1 + sbTmp.ToString() + Sp.s1 + sb.ToString();
        }

        /// <summary>
        /// Each argument is a list split by its own separator (Sp.s1 to Sp.s4). The i-th item of
        /// every list belongs to the i-th person id. The loop count comes from the id list, so a
        /// shorter value list throws an IndexOutOfRangeException.
        /// </summary>
        public static string wbPersonSave(string strStuID, string strMname, string strMBday, string strMid)
        {
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            string[] strAryStuID = strStuID.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string[] strAryMname = strMname.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[] strAryMBday = strMBday.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            string[] strAryMid = strMid.Split(new string[] { Sp.s4 }, StringSplitOptions.None);
            int count = strAryStuID.Length;
            for (int i = 0; i < count; i++)
            {
                // The person is found by the FO ID anywhere in the document, whatever class it is
                // under.
                XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + strAryStuID[i] + "']");
                SetAttribute(node, "MO", strAryMname[i]);
                SetAttribute(node, "MBDAY", strAryMBday[i]);
                SetAttribute(node, "MID", strAryMid[i]);
            }
            // The document is saved once, after all the attributes are set. "1" is returned
            // whenever the loop and the save finish without an exception.
            DomDataBase.instance().SaveOne("Class");
            return "1";
        }

        /// <summary>
        /// Lists the results of one examination round. When ty is "1" the rows come from
        /// MedicalRecord, otherwise from PhysicalRecord. mephid selects the round. strclassv,
        /// strMemberv and name filter as in wbShBsearchPerson, and strState filters on wbid. The
        /// result has the same "1" + Sp.s1 + array + Sp.s1 + tbody layout.
        /// </summary>
        public static string wbsearchtjtzPerson(string ty, string strclassv, string strMemberv, string name, string mephid, string strState)
        {

            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            // Redeploy is searched for card numbers when a person is no longer in Class.
            // MedicalStandard supplies the weight-for-height standard used when ty is "1".
            if (DomDataBase.instance().domDB["Redeploy"] == null)
            {
                LoadXmlDom("Redeploy");
            }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }

            string sql = "";
            string tablefiled = "";
            /*修改 体检记录表 体质测评表 增加 电子病历号 电子牙病历号 wbid wbtoothid 属性列*/
            altertableMedicalRecordPhysicalRecord(ty);

            // Each "-1" or "" value adds nothing to the filter. For example, strclassv "3",
            // strMemberv "-1", name "" and strState "0" give " and BID='3' and wbid is null". A
            // strState other than "-1" or "0" requires wbid to be present.
            string where = (strclassv == "-1" ? "" : " and BID='" + EscapeSqlLiteral(strclassv) + "'")
                            + (strMemberv == "-1" ? "" : " and pid='" + EscapeSqlLiteral(strMemberv) + "'")
                            + (name == "" ? "" : " and pname like '%" + EscapeSqlLiteral(name) + "%'")
                            + (strState == "-1" ? "" : strState == "0" ? " and wbid is null" : "  and wbid is not null");
            if (ty == "1")
            {
                //'体检记录表
                tablefiled = "pid,BNAME,PNAME,SEX,BDAY,AGE,rDay,wbid,HEIGHT,WEIGHT,AGEHE,AGEWE,HEWE,HEST,0,CHL,LEYE,REYE,LUNG,HEART,LIS,HEMATIN,CAR1,CAR2,CAR3,car,wbtoothid,REHEMATIN,FAT,MALNU,RICKETS";
                
                // Only rows with both height and weight recorded are listed. The column order
                // matters: the loop below reads by position, and for ty "1" positions 13 (HEST)
                // and 14 (the literal 0) are replaced with computed values.
                sql = "select " + tablefiled + " from MedicalRecord where Medicalid='" + EscapeSqlLiteral(mephid) + "' and HEIGHT<>0 and WEIGHT<>0 " + where;
            }
            else
            {
                //'体质测试表
                tablefiled = "pid,BNAME,PNAME,SEX,BDAY,AGE,rDay,wbid,HEIGHT,WEIGHT,SHEAGE,SHEWE,RUN,SRUN,JUMP,SJUMP,SOFTBALL,SSOFTBALL,DJUMP,SDJUMP,ANTE,SANTE,BALANCEBEAM,SBALANCEBEAM,SCORE,[LEVEL]";
                // The physical-test column list has no computed positions. Every column from index
                // 8 on is copied as read.
                sql = "select " + tablefiled + " from PhysicalRecord where Physicalid='" + EscapeSqlLiteral(mephid) + "'  and HEIGHT<>0 and WEIGHT<>0 " + where;
            }
            OleDbDataReader reader = null;
            string num;
            string strRes = "";
            string frameNo = GetFrameNO();
            StringBuilder sb = new StringBuilder("<tbody>");
            StringBuilder sbtmp = new StringBuilder("[");
            try
            {
                reader = AccessSQL.ExecuteReader(sql, out num);
                int i = 0;
                while (reader != null && reader.Read())
                {
                    string ID = reader["pid"].ToString();

                    // DANGNO and TXM come from the person's FO node in Class, or from Redeploy if
                    // Class has none. If neither has the node, both stay "".
                    XmlNode tmpNode = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + ID + "']");
                    string DANGNO = "";
                    string TXM = "";

                    if (tmpNode != null)
                    {
                        DANGNO = tmpNode.Attributes["DANGNO"] != null ? tmpNode.Attributes["DANGNO"].Value : "";
                        TXM = tmpNode.Attributes["TXM"] != null ? tmpNode.Attributes["TXM"].Value : "";
                    }
                    else
                    {
                        tmpNode = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectSingleNode("//FO[@ID='" + ID + "']");
                        if (tmpNode != null)
                        {
                            DANGNO = tmpNode.Attributes["DANGNO"] != null ? tmpNode.Attributes["DANGNO"].Value : "";
                            TXM = tmpNode.Attributes["TXM"] != null ? tmpNode.Attributes["TXM"].Value : "";
                        }

                    }

                    sb.Append("<tr No='" + i + "' did='" + ID + "' style='height:25px;'  cid='divClassgrid" + frameNo + "' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)'>");
                    sb.Append(@"<td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td>");

                    string BNAME = reader["BNAME"].ToString();
                    string SEX = reader["SEX"].ToString();
                    string HEIGHT = reader["HEIGHT"].ToString();//身高
                    string WEIGHT = reader["WEIGHT"].ToString();//体重
                    // The grid shows eight data columns. The double-click handlers on name,
                    // birthday, exam date, card number and wbid make those cells editable on the
                    // client.
                    sb.Append(@"<td class='sgridtd'><label class='sgridlabel'>" + BNAME + "</label></td>"
                         + "<td class='sgridtd' cid='divClassgrid" + frameNo + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + reader["PNAME"].ToString() + "</label></td>"
                       + "<td class='sgridtd'><label class='sgridlabel'>" + SEX + "</label></td>"
                       + "<td class='sgridtd' cid='divClassgrid" + frameNo + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + reader["BDAY"].ToString() + "</label></td>"
                       + "<td class='sgridtd'><label class='sgridlabel'>" + reader["AGE"].ToString() + "</label></td>"
                       + "<td class='sgridtd' cid='divClassgrid" + frameNo + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + reader["rDay"].ToString() + "</label></td>"
                       + "<td class='sgridtd' cid='divClassgrid" + frameNo + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + DANGNO + "</label></td>"
                       + "<td class='sgridtd' cid='divClassgrid" + frameNo + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + reader["wbid"].ToString() + "</label></td>"
                       + "</tr>");
                    // The first eight array values match the grid. The extra columns from index 8
                    // on, and then TXM, follow them.
                    sbtmp.Append(@"['" + ID + "','" + BNAME
                                                //姓名
                                                + "','" + reader["PNAME"].ToString()
                                                //性别
                                                + "','" + SEX
                                                //出生日期
                                                + "','" + reader["BDAY"].ToString()
                                                //年龄
                                                + "','" + reader["AGE"].ToString()
                                                //[查体日期](化验日期)
                                                + "','" + reader["rDay"].ToString()
                                                //卡号
                                                + "','" + DANGNO
                                                //电子病历号
                                                + "','" + reader["wbid"].ToString()
                                                + "'");

                    // j holds FieldCount, and k starts at 8 because indexes 0 to 7 were written
                    // above. Each entry therefore ends up with FieldCount + 1 values, counting
                    // TXM.
                    for (int j = reader.FieldCount, k = 8; k < j; k++)
                    {
                        if (ty == "1")
                        {
                            if (k == 13 || k == 14)
                            {
                                if (k == 13)
                                {
                                    string Style = reader["HEST"].ToString();
                                    // The standard is looked up by sex, by height and by measuring
                                    // style: HEST "2" means STAND and anything else means LIE. The
                                    // height goes into the XPath unquoted, so it must match @ID as
                                    // a number.
                                    XmlNode tmpNode1 = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + SEX + "']/HE[@ID=" + HEIGHT + " and @STYLE='" + (Style == "2" ? "STAND" : "LIE") + "']");
                                    if (tmpNode1 != null)
                                    {
                                        // This is the percentage by which the weight differs from
                                        // the standard weight SD, rounded to a whole number. For
                                        // example, a weight of 18 with SD 15 gives (18 − 15) / 15
                                        // × 100 = 20 and is written as '20%'.
                                        sbtmp.Append(",'" + (((double.Parse(WEIGHT) - double.Parse(tmpNode1.Attributes["SD"].Value)) / double.Parse(tmpNode1.Attributes["SD"].Value) * 100).ToString("F0") + "%'"));
                                        continue;
                                    }
                                    else
                                    {
                                        // When no standard matches, the value is written as '0',
                                        // without a percent sign.
                                        sbtmp.Append(",'0'");
                                    }
                                    continue;
                                }
                                else if (k == 14)
                                {
                                    // Position 14 holds weight / (height in metres)² × 1000,
                                    // rounded. For example, 20 kg and 110 cm give 20 / 1.21 × 1000
                                    // ≈ 16528.9, written as '16529'.
                                    sbtmp.Append(",'" + (double.Parse(WEIGHT) / (double.Parse(HEIGHT) / 100 * (double.Parse(HEIGHT) / 100)) * 1000).ToString("F0") + "'");
                                    continue;
                                }
                            }
                        }
                        sbtmp.Append(",'" + reader[k].ToString() + "'");
                    }

                    sbtmp.Append(",'"+TXM+"'");
                    // Each entry ends with a comma. The last trailing comma is removed when the
                    // result is assembled.
                    sbtmp.Append("],");
                    i++;
                }
                //'个人数据
                sb.Append("</tbody>");

                // TrimEnd removes the trailing comma. With no rows, sbtmp is just "[" and the
                // array becomes "[]".
                strRes = "1" + Sp.s1 + (sbtmp.ToString().TrimEnd(Convert.ToChar(","))) + "]" + Sp.s1 + sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception still produces a "1" result. It holds whatever was appended before
                // the exception, including any part of the row that was being built.
                sb.Append("</tbody>");

                strRes = "1" + Sp.s1 + (sbtmp.ToString().TrimEnd(Convert.ToChar(","))) + "]" + Sp.s1 + sb.ToString();
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return strRes;
        }

        /// <summary>
        /// Probes for the extra columns with a query that matches no rows. A non-empty num is
        /// treated as a failed probe, and the columns are then added. For ty "1" both wbid and
        /// wbtoothid are added together. Otherwise only wbid is added to PhysicalRecord.
        /// </summary>
        private static void altertableMedicalRecordPhysicalRecord(string ty)
        {
            string num = "";
            string sql = "";
            if (ty == "1")
            {
                sql = "select wbid,wbtoothid from MedicalRecord where 2=1 ";
                AccessSQL.ExecuteScalar(sql, out num);
                if (num != "")
                {
                    sql = "alter table MedicalRecord add column wbid integer;";
                    AccessSQL.ExecuteNonQuery(sql, out num);

                    sql = "alter table MedicalRecord add column wbtoothid integer;";
                    AccessSQL.ExecuteNonQuery(sql, out num);
                }
            }
            else
            {
                sql = "select wbid from PhysicalRecord where 2=1 ";
                AccessSQL.ExecuteScalar(sql, out num);
                if (num != "")
                {
                    sql = "alter table PhysicalRecord add column wbid integer;";
                    AccessSQL.ExecuteNonQuery(sql, out num);
                }
            }
        }

        public static string GetEyeList(string type, string reportid, string selection)
        {
            // selection is inserted into the SQL as given, so it must be a complete WHERE
            // condition.
            string tableName = reportid.StartsWith("Mh") ? "MedicalRecord" : "PhysicalRecord";
            string selString = "select pid,pname,bname from " + tableName + " where " + selection;

            StringBuilder rList = new StringBuilder();
            StringBuilder sbTmp = new StringBuilder();
            string num = string.Empty;
            OleDbDataReader reader = null;
            try
            {
                reader = AccessSQL.ExecuteReader(selString, out num);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // Each row becomes ['class_name','pid'] with a leading comma. For example,
                        // two rows give ,['A_x','1'],['B_y','2'] before trimming.
                        sbTmp.Append(",['" + reader["bname"].ToString() + "_" + reader["pname"].ToString() + "','" + reader["pid"].ToString() + "']");
                    }
                }
                // TrimStart drops the leading comma, so two rows give [['A_x','1'],['B_y','2']]
                // and no rows give [].
                rList.Append("[" + sbTmp.ToString().TrimStart(Convert.ToChar(",")) + "]");
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return rList.ToString();
        }

        //往来单 复查表 阳性症状 转诊
        public static string CreateCheckReport(string type, string reportid, string selection, string info)
        {
            string tableName = reportid.StartsWith("Mh") ? "MedicalRecord" : "PhysicalRecord";
            string selString = "select * from " + tableName + " where " + selection;

            // The report class name is "Alritia.Sylenex." + type + "Checking". MALNUList and
            // MALNUMail map to FatList and FatMail, so MALNUList gives
            // Alritia.Sylenex.FatListChecking.
            string assemblyName = "Alritia.Sylenex." + (type == "MALNUList" ? "FatList" : type == "MALNUMail" ? "FatMail" : type) + "Checking";
            TestChecking report;
            if (info.Length > 0)
            {
                // The parts of info, split by Sp.s3, become the constructor's arguments one by
                // one. Three parts need a constructor that takes three strings.
                report = (TestChecking)System.Reflection.Assembly.Load("Sylenex").CreateInstance(assemblyName, false, System.Reflection.BindingFlags.Default, null, info.Split(new string[] { Sp.s3 }, StringSplitOptions.None), null, new object[0]);
            }
            else
            {
                // Assembly.CreateInstance returns null when no type has this name, and then
                // setting ctype below throws.
                report = (TestChecking)System.Reflection.Assembly.Load("Sylenex").CreateInstance(assemblyName);
            }
            // ctype is set before ShowReport, which receives the open reader. The reader is closed
            // only after ShowReport returns.
            report.ctype = type;
            StringBuilder resHtml = new StringBuilder();

            string num;
            OleDbDataReader reader = null;
            try
            {
                reader = AccessSQL.ExecuteReader(selString, out num);
                resHtml.Append(report.ShowReport(reader));
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return resHtml.ToString();
        }

        /// <summary>
        /// Builds a list report for one round. The round's DAY comes from the FO node in MedicalHis
        /// or PhysicalHis whose ID is reportid. That date is passed to the report constructor. An
        /// empty string is returned when the round is not found.
        /// </summary>
        public static string CreateSpecificListReport(string type, string reportid)
        {
            string tbeyeName = reportid.StartsWith("Mh") ? "MedicalRecord" : "PhysicalRecord";
            string tbhisName = reportid.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
            if (DomDataBase.instance().domDB[tbhisName] == null)
            {
                LoadXmlDom(tbhisName);
            }
            XmlNode hisNode = ((XmlDocument)DomDataBase.instance().domDB[tbhisName]).SelectSingleNode("//FO[@ID='" + reportid + "']");
            if (hisNode == null)
            {
                return string.Empty;
            }

            string reportDate = hisNode.Attributes["DAY"].Value;
            string assemblyName = "Alritia.Sylenex." + type;
            SpecificList report = (SpecificList)System.Reflection.Assembly.Load("Sylenex").CreateInstance(assemblyName, false, System.Reflection.BindingFlags.Default, null, new object[] { reportDate }, null, new object[0]);

            // The report's own condition goes in parentheses so that any OR inside it stays
            // grouped under the round filter. In Access a true comparison is -1, so sex='男'
            // ascending puts boys before girls within each class, then birthday ascending and age
            // descending.
            string selString = "select * from " + tbeyeName + " where " + (tbeyeName == "MedicalRecord" ? "Medicalid" : "Physicalid") + "='" + EscapeSqlLiteral(reportid)
                + "' and (" + report.GetSqlString() + ") order by [no], bname, bid, sex='男' asc,bday asc ,age desc";

            string num;
            OleDbDataReader reader = null;
            StringBuilder resHtml = new StringBuilder();
            try
            {
                reader = AccessSQL.ExecuteReader(selString, out num);

                resHtml.Append(report.ShowReport(reader));
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return resHtml.ToString();
        }



        /// <summary>
        /// The template holds three side-by-side panels: a stub, a referral and a hospital feedback
        /// form. The placeholders are {0} name, {1} class, {2} sex, {3} age, {4} right eye, {5}
        /// left eye and {6} school name. Only the first two panels show the eye results and school.
        /// The template is passed to string.Format, so any literal brace added to it must be
        /// doubled.
        /// </summary>
        public static string CreateEyeBill(string reportid, string pid)
        {
            StringBuilder resHtml = new StringBuilder("<table style='width: 100%; font-size: 11pt;' cellspacing='0'><tbody><tr>"
                + @"    <td style='width: 33%; padding: 5px 5px 1px 5px; border: solid 1px black; border-right: solid 0px black;'><table style='width: 100%; height: 100%; vertical-align: top;'><tr>"
                + @"    <td><div style='font-size: 12pt; font-weight: bold; margin-bottom: 5px;'>存根</div><div style='float: left;'>姓名&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{0}</div><div style='float: left;'>班级&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{1}</div><div style='float: left;'>性别&nbsp;</div><div style='border-bottom: solid 1px black; width: 8%; float: left; text-align: center;'>{2}</div><div style='float: left;'>年龄&nbsp;</div><div style='border-bottom: solid 1px black; width: 12%; float: left; text-align: center;'>{3}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div>视力检查结果</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>右眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left; text-align: center;'>{4}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>左眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left; text-align: center;'>{5}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊单位&nbsp;</div><div style='border-bottom: solid 1px black; width: 75%; float: left;'>{6}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊医生&nbsp;</div><input type='text' style='border:none;border-bottom: solid 1px black; width: 75%; float: left;' />"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊日期&nbsp;</div><input type='text' style='border:none;border-bottom: solid 1px black; width: 75%; float: left;' />"
                + @"    </td></tr></table><br /><br /><br /><br /><br /><br />"
                + @"    </td>"
                + @"    <td style='width: 33%; padding: 5px 5px 1px 5px; border: solid 1px black; border-right: solid 0px black;'><table style='width: 100%; height: 100%; vertical-align: top;'><tr>"
                + @"    <td><div style='font-size: 12pt; font-weight: bold; margin-bottom: 5px;'>转诊单</div><div style='float: left;'>姓名&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{0}</div><div style='float: left;'>班级&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{1}</div><div style='float: left;'>性别&nbsp;</div><div style='border-bottom: solid 1px black; width: 8%; float: left; text-align: center;'>{2}</div><div style='float: left;'>年龄&nbsp;</div><div style='border-bottom: solid 1px black; width: 12%; float: left; text-align: center;'>{3}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div>视力检查结果</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>右眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left; text-align: center;'>{4}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>左眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left; text-align: center;'>{5}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊单位&nbsp;</div><div style='border-bottom: solid 1px black; width: 75%; float: left;'>{6}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊医生&nbsp;</div><input type='text' style='border:none;border-bottom: solid 1px black; width: 75%; float: left;' />"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>转诊日期&nbsp;</div><input type='text' style='border:none;border-bottom: solid 1px black; width: 75%; float: left;' />"
                + @"    </td></tr></table><br /><br /><br /><br /><br /><br />"
                + @"    </td>"
                + @"    <td style='width: 33%; padding: 5px 5px 1px 5px; border: solid 1px black;'><table style='width: 100%; height: 100%; vertical-align: top;'><tr>"
                + @"    <td><div style='font-size: 12pt; font-weight: bold; margin-bottom: 5px;'>医院检查反馈单</div><div style='float: left;'>姓名&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{0}</div><div style='float: left;'>班级&nbsp;</div><div style='border-bottom: solid 1px black; width: 18%; float: left; text-align: center;'>{1}</div><div style='float: left;'>性别&nbsp;</div><div style='border-bottom: solid 1px black; width: 8%; float: left; text-align: center;'>{2}</div><div style='float: left;'>年龄&nbsp;</div><div style='border-bottom: solid 1px black; width: 12%; float: left; text-align: center;'>{3}</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div>复查结果</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>右眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left;'></div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>左眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left;'></div>"
                + @"    </td></tr><tr>"
                + @"    <td><div>屈光检查结果</div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>右眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left;'></div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left; margin-left: 27px;'>左眼&nbsp;</div><div style='border-bottom: solid 1px black; width: 30%; float: left;'></div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>诊断&nbsp;</div><div style='border-bottom: solid 1px black; width: 75%; float: left;'></div>"
                + @"    </td></tr><tr>"
                + @"    <td><div style='float: left;'>处理意见&nbsp;</div><div style='border-bottom: solid 1px black; width: 75%; float: left;'>&nbsp;</div>"
                + @"    </td></tr><tr>"
                + @"    <td><p style='float: right; text-align: right; margin-right: 20px; line-height: 13pt;'>医院<br />医生<br />年&nbsp;&nbsp;月&nbsp;&nbsp;日</p>"
                + @"    </td></tr></table>"
                + @"    </td></tr></tbody>"
                + @"    </table>");

            // Only records with reeye '低常' in this round are selected. A pid of "-1" includes
            // every such person. The column order fixes reader[0] to reader[5] used below.
            string selectString = "select pname,bname, sex, age, reye, leye from medicalrecord where reeye='低常' and medicalid='"
                                  + EscapeSqlLiteral(reportid) + "'" + (pid == "-1" ? "" : " and pid='" + EscapeSqlLiteral(pid) + "'");
            string num;
            OleDbDataReader reader = null;
            int num2 = 0;

            StringBuilder sb = new StringBuilder("<div><p style='font-size:0pt;'>&nbsp;</p>");
            string schoolName = GetSchoolName();

            try
            {
                reader = AccessSQL.ExecuteReader(selectString, out num);
                while (reader != null && reader.Read())
                {
                    // Two bills go on each page. Before the third, fifth and later bills a new div
                    // opens with a page break.
                    if (num2 % 2 == 0 && num2 != 0)
                    {
                        sb.Append("<div><p style='page-break-before:always; font-size:0pt;'>&nbsp;</p>");
                    }

                    // A stored acuity of "1" is shown as "1.0". Other values are shown as read.
                    sb.Append(string.Format(resHtml.ToString(),
                        reader[0].ToString(), reader[1].ToString(), reader[2].ToString(), reader[3].ToString(),
                        reader[4].ToString() == "1" ? "1.0" : reader[4].ToString(),
                        reader[5].ToString() == "1" ? "1.0" : reader[5].ToString(), schoolName));

                    // After the second bill of a page the div is closed. After the first, blank
                    // lines separate it from the next bill.
                    if (num2 % 2 != 0)
                    {
                        sb.Append("</div>");
                    }
                    else
                    {
                        sb.Append("<br /><br /><br />");
                    }
                    num2++;
                }
            }
            catch (Exception ex)
            {
                // Any exception returns an empty string, not a partial page.
                return string.Empty;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Assembles the statistics page from the title, header, rows and footer helpers. The
        /// address is empty and both dates are blank year-month-day fields that are filled in by
        /// hand.
        /// </summary>
        public static string HealthCheckStatisticsReport(string reportid)
        {

            StringBuilder sb = new StringBuilder("<div><p style='font-size:0pt;'>&nbsp;</p>");

            string address = "";

            string schoolName = GetSchoolName();

            string makeUpTime = "&nbsp;年&nbsp;月&nbsp;日";

            string fillTime = "&nbsp;年&nbsp;月&nbsp;日";

            sb.Append(HealthCheckStatisticsTitle(address, schoolName, makeUpTime, fillTime));
            sb.Append("<table border='0' cellpadding='3' cellspacing='0' style='clear: both;"
                       + "    margin: 0px auto; border: 1px solid Black;font-size: 11pt; font-family: 宋体; width: 97%;'>");
            sb.Append(HealthCheckStatisticsHeader());

            string sqlString = string.Empty;

            sqlString = HealthCheckStatisticSql(reportid);

            string num;
            OleDbDataReader reader = null;

            try
            {
                reader = AccessSQL.ExecuteReader(sqlString, out num);

                // The rows helper reads the whole result before the reader is closed in finally.
                sb.Append(HealthCheckStatisticsRows(reader));
            }
            catch (Exception ex)
            {
                // An exception returns "", so the title and header already built are dropped.
                return "";
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            // The table is closed only after the rows are written, and the footer follows outside
            // it.
            sb.Append("</table>");

            sb.Append(HealthCheckStatisticsFooter());

            return sb.ToString();
        }

    }
}
