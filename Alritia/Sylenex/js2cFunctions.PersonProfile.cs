/*
 * Builds two HTML outputs for a child-records UI from cached XML documents held in
 * DomDataBase.instance().domDB and from OleDb readers. getPersonHtml finds a child in the "Class"
 * document, or else in "Redeploy". It then builds a printable report with these sections: basic
 * and family data, class-change history, medical check tables and physical test tables, each dated
 * through the "MedicalHis" and "PhysicalHis" documents, and an immunization section taken from
 * setsearchHtmlinfoByPid. wbsearchPerson turns its filter arguments into one XPath query over the
 * "Class" document and returns a JavaScript array literal plus matching table rows. Every document
 * is loaded with LoadXmlDom on first use, before it is queried. Results are a status digit, Sp.s1
 * and the payload, or an empty string when nothing is found.
 */
using System;
using System.Web;
using System.Text;
using System.Xml;
using System.Data.OleDb;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using System.Net.Sockets;




namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region personinfo





        /// <summary>
        /// 获得个人的HomHtml
        /// </summary>
        public static string getPersonHtml(string id)
        {
            // Load the class document on first use; querying a missing entry would throw when
            // SelectSingleNode is called on the null cast at 33.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            // Matches an FO element at any depth whose ID attribute equals id; if several match,
            // the first in document order is used.
            XmlNode member = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(id) + "]");
            // isOld stays true only when the child was found in the class document; it decides the
            // class cell at 55 and where the history comes from at 69.
            bool isOld = true; //判断是否被转走过;
            // Redeploy is loaded even when the child was found in Class, because the history
            // lookup at 71 reads it.
            if (DomDataBase.instance().domDB["Redeploy"] == null)
            {
                LoadXmlDom("Redeploy");
            }
            if (member == null)
            {
                // Fallback for a child who is no longer under a class node: the Redeploy entry
                // itself becomes the member record.
                member = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(id) + "]");
                isOld = false;
                if (member == null)
                {
                    // Unknown id in both documents gives an empty string with no status prefix.
                    return "";
                }
            }
            StringBuilder info = new StringBuilder();
            info.Append("<table style='width:100%;font-size:12pt'><tr><td><div style='width:100%;text-align:center;font-size:18pt'>儿童历年信息总汇表</div><br /></td></tr><tr><td style='text-align:center;font-size:15pt;font-weight:bold;'>");
            // A parsed year of 1 is treated at 56 and 57 as an unreadable date, and the raw
            // attribute text is shown instead of the long date.
            DateTime bdate = Function.GetDateByStr(member.Attributes["BDAY"].Value);
            DateTime jdate = Function.GetDateByStr(member.Attributes["JDAY"].Value);
            // Encoded once here and reused in the section titles at 113, 206 and 279.
            string name = HttpUtility.HtmlEncode(member.Attributes["NA"].Value);
            info.Append("基本信息<br />");
            info.Append("</td></tr><tr><td>");
            // The class name comes from the parent node only for a child found in Class; a
            // Redeploy parent is not a class, so the cell is left empty.
            info.Append("<table class='tableDraw2' style='width:100%' cellpadding=9 ><tr><td style='width:10%; white-space:nowrap; text-align:right;'>姓名</td><td style=' white-space:nowrap;width:20%;'>" + name + "</td><td style='width:10%; white-space:nowrap; text-align:right;'>班级</td><td style=' white-space:nowrap;width:20%;'>" + (isOld ? HttpUtility.HtmlEncode(member.ParentNode.Attributes["NA"].Value) : "") + "</td><td style='width:10%;white-space:nowrap; text-align:right;'>性别</td><td style=' white-space:nowrap;width:20%;'>" + HttpUtility.HtmlEncode(member.Attributes["SEX"].Value) + "</td></tr>");
            info.Append("<tr><td style=' white-space:nowrap; text-align:right;'>出生日期</td><td>" + (bdate.Year == 1 ? HttpUtility.HtmlEncode(member.Attributes["BDAY"].Value) : bdate.ToLongDateString()) + "</td><td style=' white-space:nowrap; text-align:right;'>年龄</td><td>" + HttpUtility.HtmlEncode(Function.GetAge(member.Attributes["BDAY"].Value)) + "</td><td style=' white-space:nowrap; text-align:right;'>民族</td><td>" + HttpUtility.HtmlEncode(member.Attributes["NATION"].Value) + "</td></tr>");
            // Any JT value other than 全托, including an empty one, is shown as 日托.
            info.Append("<tr><td style=' white-space:nowrap; text-align:right;'>入托日期</td><td>" + (jdate.Year == 1 ? HttpUtility.HtmlEncode(member.Attributes["JDAY"].Value) : jdate.ToLongDateString()) + "</td><td style=' white-space:nowrap; text-align:right;'>入托类型</td><td>" + (member.Attributes["JT"].Value != "全托" ? "日托" : "全托") + "</td><td style=' white-space:nowrap; text-align:right;'>收费金额</td><td>" + HttpUtility.HtmlEncode(member.Attributes["CHA"].Value) + "</td></tr>");
            // ALLERGY, DISEASE, LOCATION, OCONTACT and OTEL are optional and get defaults;
            // attributes read without a null check must exist, or the access throws outside the
            // try block and no HTML is returned.
            info.Append("<tr><td style=' white-space:nowrap; text-align:right;'>过敏史</td><td>" + (member.Attributes["ALLERGY"] != null ? HttpUtility.HtmlEncode(member.Attributes["ALLERGY"].Value) : "无") + "</td><td style=' white-space:nowrap; text-align:right;'>疾病史</td><td>" + (member.Attributes["DISEASE"] != null ? HttpUtility.HtmlEncode(member.Attributes["DISEASE"].Value) : "") + "</td><td style=' white-space:nowrap; text-align:right;'>户口所在地</td><td>" + (member.Attributes["LOCATION"] != null ? HttpUtility.HtmlEncode(member.Attributes["LOCATION"].Value) : "&nbsp;") + "</td></tr></table>");
            info.Append("</td></tr><tr><td>");
            info.Append("<br /><table class='tableDraw2' style='width:100%;margin-top: 0px;' cellpadding=9 ><tr><td style='width:10%; white-space:nowrap; text-align:right;'>家庭地址</td><td colspan=5>" + HttpUtility.HtmlEncode(member.Attributes["ADD"].Value) + "</td></tr>");
            info.Append("<tr><td style=' white-space:nowrap; text-align:right;'>家庭电话</td><td>" + HttpUtility.HtmlEncode(member.Attributes["HT"].Value) + "</td><td style='white-space:nowrap; text-align:right;'>EMail</td><td colspan=3>" + HttpUtility.HtmlEncode(member.Attributes["EMAIL"].Value) + "</td></tr>");
            info.Append("<tr><td style=' white-space:nowrap; text-align:right;'>父亲姓名</td><td style='width:13%'>" + HttpUtility.HtmlEncode(member.Attributes["FA"].Value) + "</td><td style='white-space:nowrap; text-align:right;'>父亲电话</td><td style='width:13%'>" + HttpUtility.HtmlEncode(member.Attributes["FAT"].Value) + "</td><td style='white-space:nowrap; text-align:right;'>父亲单位</td><td style='width:38%'>" + HttpUtility.HtmlEncode(member.Attributes["FAO"].Value) + "</td></tr>");
            info.Append("<tr><td style='white-space:nowrap; text-align:right;'>母亲姓名</td><td>" + HttpUtility.HtmlEncode(member.Attributes["MO"].Value) + "</td><td style='white-space:nowrap; text-align:right;'>母亲电话</td><td>" + HttpUtility.HtmlEncode(member.Attributes["MOT"].Value) + "</td><td style='white-space:nowrap; text-align:right;'>母亲单位</td><td>" + HttpUtility.HtmlEncode(member.Attributes["MOO"].Value) + "</td></tr>");
            info.Append("<tr><td style='white-space:nowrap; text-align:right;'>其他联系人</td><td>" + (member.Attributes["OCONTACT"] != null ? HttpUtility.HtmlEncode(member.Attributes["OCONTACT"].Value) : "") + "</td><td style='white-space:nowrap; text-align:right;'>其他人手机</td><td  colspan=3>" + (member.Attributes["OTEL"] != null ? HttpUtility.HtmlEncode(member.Attributes["OTEL"].Value) : "") + "</td></tr>");
            info.Append("<tr><td style='white-space:nowrap; text-align:right;'>户籍管理</td><td colspan=5>" + HttpUtility.HtmlEncode(member.Attributes["HR"].Value) + "</td></tr></table>");
            info.Append("</td></tr><tr><td style='text-align:center;font-size:15pt;font-weight:bold;'>");
            info.Append("<br />班级成员变动</td></tr><tr><td><table class='tableDraw2' style='width:100%' cellpadding=7 ><tr><td style='width:15%'>日期</td><td style='width:35%'>变动信息</td><td style='width:15%'>日期</td><td style='width:35%'>变动信息</td></tr>");
            // The history node is the Redeploy entry for the same id, or null when a current child
            // has never been moved.
            XmlNode hisRecord = null;
            if (isOld)
            {
                hisRecord = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(id) + "]");
            }
            else
            {
                // For a child found only in Redeploy, its own child nodes are the change records.
                hisRecord = member;
            }
            if (hisRecord != null)
            {
                // Two change records share one table row: an even index opens the row and an odd
                // index closes it, so with 3 records i=0 and i=1 fill the first row and i=2 starts
                // a second row with one pair of cells.
                for (int i = 0; i < hisRecord.ChildNodes.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        info.Append("<tr>");
                    }
                    // OPT "0" is a move from CLNAME to NCLNAME, "3" a return, "1" a graduation,
                    // and any other value a departure; each record's ID attribute fills the date
                    // column.
                    string opt = hisRecord.ChildNodes[i].Attributes["OPT"].Value;
                    if (opt == "0")
                    {
                        string clName = HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["CLNAME"].Value);
                        string newclName = HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["NCLNAME"].Value);
                        info.Append("<td>" + HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["ID"].Value) + "</td><td>从" + clName + "转到" + newclName + "</td>");
                    }
                    else if (opt == "3")
                    {
                        string nclName = HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["CLNAME"].Value);
                        // A return record with an empty CLNAME leaves out the phrase about which
                        // class the child continues in.
                        info.Append("<td>" + HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["ID"].Value) + "</td><td>返校" + (nclName == "" ? "" : ",在" + nclName + "继续就读") + "</td>");
                    }
                    else
                    {
                        string clName = HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["CLNAME"].Value);
                        // Only OPT "1" prints 毕业; any other value that reaches this branch prints
                        // 离校.
                        info.Append("<td>" + HttpUtility.HtmlEncode(hisRecord.ChildNodes[i].Attributes["ID"].Value) + "</td><td>从" + clName + (opt == "1" ? "毕业" : "离校") + "</td>");
                    }
                    if (i % 2 == 1)
                    {
                        info.Append("</tr>");
                    }
                }
            }
            // The page-break paragraph starts the medical section on a new printed page, and a
            // fresh outer table is opened for it.
            info.Append("</table><p style='width:100%;page-break-before:always;'>&nbsp;</p></td></tr></table><table style='width:100%'>");
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            info.Append("<tr><td style='text-align:center;font-size:15pt;font-weight:bold;'>体检信息(" + name + ")</td></tr><tr><td>");
            OleDbDataReader myreaderMP = null;
            StringBuilder myresultMP = new StringBuilder();
            StringBuilder myresultMPre = new StringBuilder();
            // Reader fields are read by position: 0–10 fill the first medical table, 11–23 the
            // second, and 24 (Medicalid) only links a record to its MedicalHis date, so inserting
            // a column here shifts both tables.
            string[] sqlMParry = new string[]{
                "AGE","HEIGHT","INHEIGHT","WEIGHT","INWEIGHT","INHEWE","AGEHE","AGEWE","HEWE","FAT","MALNU",
                "RICKETS","HEMATIN","REHEMATIN","CAR1","CAR2","CAR3","LEYE","REYE","REEYE","EYECHECK","LIS","LISCHECK","CHL","Medicalid"
            };
            // Counts records that had a MedicalHis match; at 6 or more, both medical tables use
            // cellpadding 5 instead of 9.
            int ii = 0; //用来记录是否有记录
            StringBuilder rule = new StringBuilder();
            StringBuilder rule1 = new StringBuilder();
            try
            {
                //读取所用体检记录
                myreaderMP = SelectMPbyPerson("MedicalRecord", id, Function.Join(sqlMParry, ","), " medicalid");
                // This sub-header row is appended first, and head1 is inserted in front of it at
                // 189, so the grouped header row ends up above it.
                myresultMPre.Append("<tr><td>检查结果</td><td>血色素值</td><td>诊断结果</td><td>检出颗数</td><td>矫治颗数</td><td>新龋颗数</td><td>左眼视力</td><td>右眼视力</td><td>园内检查</td><td>医院确诊</td><td>筛查结果</td><td>医院确诊</td></tr>");
                #region 读体检记录
                while (myreaderMP.Read())
                {
                    //从体检历史中找出更多的信息
                    XmlNode hisnode = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(myreaderMP[24].ToString()) + "]");
                    if (hisnode != null)
                    {
                        DateTime xinday = Function.GetDateByStr(hisnode.Attributes["DAY"].Value);

                        string xinday1 = xinday.ToLongDateString();

                        myresultMP.Append("<tr><td style='width:120px; white-space:nowrap;'>" + xinday1 + "</td>");
                        // The second table gets the date and AGE (field 0) written out here,
                        // because its loop starts at field 11.
                        myresultMPre.Append("<tr><td style='width:120px; white-space:nowrap;'>" + xinday1 + "</td><td>" + HttpUtility.HtmlEncode(myreaderMP[0].ToString()) + "</td>");
                        // Fields 0–10 (AGE through MALNU) line up with the eleven columns after
                        // the date in head; empty values become &nbsp; so the cell is still drawn.
                        for (int i = 0; i < 11; i++)
                        {
                            if (myreaderMP[i].ToString() == "")
                            {
                                myresultMP.Append("<td>&nbsp;</td>");
                            }
                            else
                            {
                                myresultMP.Append("<td>" + HttpUtility.HtmlEncode(myreaderMP[i].ToString()) + "</td>");
                            }
                        }
                        // Stops at Length-1 = 24, so Medicalid is never printed.
                        for (int i = 11; i < sqlMParry.Length - 1; i++)
                        {
                            if (myreaderMP[i].ToString() == "")
                            {
                                myresultMPre.Append("<td>&nbsp;</td>");
                            }
                            else
                            {
                                string showTemp = myreaderMP[i].ToString();

                                //对转化后的结果单独处理
                                if (sqlMParry[i] == "EYECHECK")
                                {
                                    // Coded fields show text for the codes listed; any other
                                    // non-empty code is shown as an empty cell.
                                    showTemp = showTemp == "1" ? "正常" : showTemp == "2" ? "低常" : showTemp == "3" ? "弱视" : "";
                                }
                                else if (sqlMParry[i] == "LIS")
                                {
                                    showTemp = showTemp == "1" ? "通过" : showTemp == "2" ? "未通过" : "";
                                }
                                else if (sqlMParry[i] == "LISCHECK")
                                {
                                    showTemp = showTemp == "1" ? "正常" : showTemp == "2" ? "有障碍" : "";
                                }
                                else if (sqlMParry[i] == "CHL")
                                {
                                    showTemp = showTemp == "1" ? "沙眼" : showTemp == "2" ? "矫治" : "";
                                }
                                myresultMPre.Append("<td>" + HttpUtility.HtmlEncode(showTemp) + "</td>");
                            }
                        }
                        ii++;
                    }
                }
                // Headers are built after the loop because the padding depends on the record
                // count: 5 records keep cellpadding 9, and 6 switch to 5.
                string head = (ii >= 6 ? "<table class='tableDraw2' style='width:100%' cellpadding=5" : "<table class='tableDraw2' style='width:100%' cellpadding=9") + " ><tr><td style='width:100px; white-space:nowrap;'>体检日期</td><td style='width:50px; white-space:nowrap;'>年龄</td><td>身高数值</td><td>身高增长</td><td>体重数值</td><td>体重增长</td><td>身高体重增长</td><td>年龄别身高</td><td>年龄别体重</td><td>身高别体重</td><td>肥胖分度</td><td>营养不良</td></tr>";
                string head1 = (ii >= 6 ? "<table class='tableDraw2' style='width:100%' cellpadding=5" : "<table class='tableDraw2' style='width:100%' cellpadding=9") + " ><tr><td rowspan = 2 style='width:100px; white-space:nowrap;'>体检日期</td><td rowspan = 2 style='width:50px; white-space:nowrap;'>年龄</td><td>佝偻病</td><td colspan=2>贫血</td><td colspan=3>龋齿</td><td colspan=4>视力</td><td colspan=2>听力</td><td rowspan=2>沙眼</td></tr>";
                myresultMP.Insert(0, head);
                myresultMPre.Insert(0, head1);
                #endregion
                // The reader is closed before the variable is reused for physical test records at
                // 219.
                if (myreaderMP != null && !myreaderMP.IsClosed)
                {
                    myreaderMP.Close();
                    myreaderMP = null;
                }
                myresultMP.Append("</table>");
                myresultMPre.Append("</table>");
                info.Append(myresultMP.ToString() + "<br /><br />" + myresultMPre.ToString());
                // Another page break puts the physical test section on its own page.
                info.Append("</td></tr></table><p style='width:100%;page-break-before:always;'>&nbsp;</p><table style='width:100%'>");
                //体质

                if (DomDataBase.instance().domDB["PhysicalHis"] == null)
                {
                    LoadXmlDom("PhysicalHis");
                }
                info.Append("<tr><td style='text-align:center;font-size:15pt;font-weight:bold;'>体质测试信息(" + name + ")</td></tr><tr><td>");
                //这里装的都是标题
                rule.Append("<table class='tableDraw2' style='width:100%' cellpadding=9 ><tr><td rowspan = 2 style='width:100px; white-space:nowrap;text-align:center;'>测试日期</td><td rowspan = 2 style='width:50px; white-space:nowrap;'>年龄</td><td rowspan = 2>总评分数</td><td rowspan = 2>测试评级</td><td rowspan = 2>身高cm</td><td rowspan = 2>体重kg</td><td rowspan = 2>身高标准体重</td>");
                rule.Append("<td colspan=2>10M*2往返跑</td><td colspan=2>速度/心率</td></tr>");
                rule.Append("<tr><td>秒数</td><td>评分</td><td>次数</td><td>评分</td></tr>");

                rule1.Append("<table class='tableDraw2' style='width:100%' cellpadding=9 ><tr><td rowspan = 2 style='width:100px; white-space:nowrap;text-align:center;'>测试日期</td><td rowspan = 2 style='width:50px; white-space:nowrap;'>年龄</td><td colspan=2>立定跳远</td><td colspan=2>网球掷远</td><td colspan=2>双脚持续跳跃</td><td colspan=2>走平衡木</td><td colspan=2>圆周单脚持续跳跃</td></tr>");
                rule1.Append("<tr><td>厘米</td><td>评分</td><td>米数</td><td>评分</td><td>秒数</td><td>评分</td><td>秒数</td><td>评分</td><td>米数</td><td>评分</td></tr>");

                // Same positional scheme: fields 0–9 fill the first table, 10–19 the second, and
                // 20 (Physicalid) links to PhysicalHis. LEVEL is written in brackets so the SQL
                // text quotes it as an identifier.
                string[] sql = new string[]{
                "AGE","SCORE","[LEVEL]","HEIGHT","WEIGHT","SHEWE","RUN","SRUN","SH","SSH","JUMP","SJUMP","SOFTBALL","SSOFTBALL","DJUMP","SDJUMP","BALANCEBEAM","SBALANCEBEAM","CIRCLEJUMP","SCIRCLEJUMP","Physicalid"
                };
                //读取所用体质测试记录
                myreaderMP = SelectMPbyPerson("PhysicalRecord", id, Function.Join(sql, ","), " physicalid");
                while (myreaderMP.Read())
                {
                    //从体质测试历史中找出更多的信息
                    string physicaid = myreaderMP[20].ToString();
                    XmlNode hisnode = ((XmlDocument)DomDataBase.instance().domDB["PhysicalHis"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(physicaid) + "]");
                    // Physical records without a PhysicalHis entry are left out of both tables.
                    if (hisnode != null)
                    {
                        DateTime xinday = Function.GetDateByStr(hisnode.Attributes["DAY"].Value);

                        string xinday1 = xinday.ToLongDateString();
                        rule.Append("<tr><td style='width:120px;white-space:nowrap;'>" + xinday1 + "</td>");
                        // The second table repeats the date and AGE (field 0), since its loop
                        // starts at 10.
                        rule1.Append("<tr><td style='width:120px;white-space:nowrap;'>" + xinday1 + "</td><td>" + HttpUtility.HtmlEncode(myreaderMP[0].ToString()) + "</td>");
                        // Fields 0–9 match the first table's ten columns: age, total score,
                        // rating, height, weight, standard weight, then the seconds, score, count
                        // and score pairs.
                        for (int i = 0; i < 10; i++)
                        {
                            if (myreaderMP[i].ToString() == "")
                            {
                                rule.Append("<td>&nbsp;</td>");
                            }
                            else
                            {
                                rule.Append("<td>" + HttpUtility.HtmlEncode(myreaderMP[i].ToString()) + "</td>");
                            }
                        }
                        // Fields 10–19 fill five value/score pairs; Length-1 = 20 excludes
                        // Physicalid.
                        for (int i = 10; i < sql.Length - 1; i++)
                        {
                            if (myreaderMP[i].ToString() == "")
                            {
                                rule1.Append("<td>&nbsp;</td>");
                            }
                            else
                            {
                                rule1.Append("<td>" + HttpUtility.HtmlEncode(myreaderMP[i].ToString()) + "</td>");
                            }
                        }
                    }
                }
                // The success path closes the reader here and nulls it, so the finally block has
                // nothing left to close.
                if (myreaderMP != null && !myreaderMP.IsClosed)
                {
                    myreaderMP.Close();
                    myreaderMP = null;
                }
                rule.Append("</table>");
                rule1.Append("</table>");
                info.Append(rule.ToString() + "<br /><br />" + rule1.ToString());
            }
            catch (Exception e)
            {
                // Any failure while reading either record set returns only the exception message,
                // without the status prefix, and discards the HTML built so far.
                string str = e.Message;
                return str;
            }
            finally
            {
                // Closes a reader left open when an exception interrupted reading.
                if (myreaderMP != null && !myreaderMP.IsClosed)
                {
                    myreaderMP.Close();
                    myreaderMP = null;
                }
            }
            info.Append("</td></tr></table><p style='width:100%;page-break-before:always;'>&nbsp;</p><table style='width:100%'>");
            info.Append("<tr><td style='text-align:center;font-size:15pt;font-weight:bold;'>计划免疫信息(" + name + ")</td></tr><tr><td>");
            // The age string is derived from BDAY and JDAY; when it comes back empty, "3" is used,
            // and it is passed as the last argument of the immunization query with three empty
            // filters.
            string heatname = Function.GetAgeFromDate(member.Attributes["BDAY"].Value, member.Attributes["JDAY"].Value);
            heatname = heatname == "" ? "3" : heatname;
            info.Append(setsearchHtmlinfoByPid(id, "", "", "", heatname));
            info.Append("</td></tr></table></p>");
            // "2" marks a full report; the caller splits on Sp.s1.
            return "2" + Sp.s1 + info.ToString();
        }




        /// <summary>
        /// 微笔查询获得班级
        /// </summary>
        public static string wbsearchPerson(string strclassv, string strMemberv, string name, string datefrom, string dateto, string yearfrom, string yearto, string strState)
        {

            //读取班级列表
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                // Loads the class document on first use, as in getPersonHtml.
                LoadXmlDom("Class");
            }
            // Filters: class "-1" matches every KI, otherwise one KI by ID. Member "-1" filters by
            // name substring (no filter when name is empty), otherwise by exact FO ID, and name is
            // ignored. "1=1" is an always-true predicate so later " and " clauses can follow.
            // Dates drop their dashes and compare numerically, bounds included: "2015-03-01"
            // becomes 20150301. dateto and datefrom bound BDAY; yearto and yearfrom bound JDAY.
            // State "-1" adds no filter; "0" needs neither TXM nor DANGNO; "1" needs a non-empty
            // TXM; "2" needs a non-empty TXM and no DANGNO; any other value needs both non-empty.
            string sql = "//KI[" + (strclassv == "-1" ? "1=1" : "@ID=" + XPathLiteral(strclassv)) + "]/FO[" + (strMemberv == "-1" ? (name == "" ? "1=1" : "contains(@NA," + XPathLiteral(name) + ") ") : " @ID=" + XPathLiteral(strMemberv)) + (dateto == "" ? "" : " and translate(@BDAY,'-','')<=number(" + XPathLiteral(dateto.Replace("-", "")) + ")") + (datefrom == "" ? "" : " and translate(@BDAY,'-','')>=number(" + XPathLiteral(datefrom.Replace("-", "")) + ")") + (strState == "-1" ? "" : (strState == "0" ? " and (not(@TXM) and not(@DANGNO)) " : (strState == "1" ? " and ((@TXM) and @TXM!='') " : (strState == "2" ? " and ((@TXM) and @TXM!='' and not(@DANGNO))" : " and (@TXM and @TXM!='' and @DANGNO  and @DANGNO!='')")))) + (yearto == "" ? "" : " and translate(@JDAY,'-','')<=number(" + XPathLiteral(yearto.Replace("-", "")) + ")") + (yearfrom == "" ? "" : " and translate(@JDAY,'-','')>=number(" + XPathLiteral(yearfrom.Replace("-", "")) + ")") + "]";
            XmlNodeList myrecord = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes(sql);

            // SelectNodes gives an empty list when nothing matches, so the Count test is what
            // usually returns the empty string here.
            if (myrecord == null || myrecord.Count == 0)
            {
                return "";
            }
            // The frame number is written into every cid attribute so the client handlers target
            // this grid's container.
            string framNo = GetFrameNO();
            StringBuilder htmlRows = new StringBuilder("<tbody>");
            StringBuilder jRows = new StringBuilder("[");
            // Each matched FO adds one HTML row and one JS entry in the same order, so a row's No
            // attribute is the zero-based index of its entry in the JS array, while the visible
            // number is i+1.
            for (int i = 0; i < myrecord.Count; i++)
            {
                // Holds the FO node's ID, which goes into the row's did attribute and is the first
                // field of the JS entry.
                string strClassID = myrecord[i].Attributes["ID"].Value;
                htmlRows.Append("<tr No='" + i + "' did='" + HttpUtility.HtmlEncode(strClassID) + "' style='height:25px;'  cid='divClassgrid" + framNo + "' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)'>");

                htmlRows.Append(@"<td class='sgridnotd'><label class='sgridno'>" + (i + 1) + @"</label></td>");

                // The class name and TXM, DANGNO and JDAY default to empty; NA, SEX, BDAY, NATION
                // and LOCATION are read directly and must be present on every matched node.
                string classname = myrecord[i].ParentNode.Attributes["NA"] != null ? myrecord[i].ParentNode.Attributes["NA"].Value : "";
                string strtxm = myrecord[i].Attributes["TXM"] != null ? myrecord[i].Attributes["TXM"].Value : "";
                string strdangno = myrecord[i].Attributes["DANGNO"] != null ? myrecord[i].Attributes["DANGNO"].Value : "";
                string strjday = myrecord[i].Attributes["JDAY"] != null ? myrecord[i].Attributes["JDAY"].Value : "";
                // Class name, sex and nation cells have no ondblclick handler, so only the
                // remaining cells call setLableToInput.
                htmlRows.Append(@"<td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(classname) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(myrecord[i].Attributes["NA"].Value) + "</label></td>"
                         + @"<td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(myrecord[i].Attributes["SEX"].Value) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(myrecord[i].Attributes["BDAY"].Value) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(Function.GetAge(myrecord[i].Attributes["BDAY"].Value)) + "</label></td>"
                         + @"<td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(myrecord[i].Attributes["NATION"].Value) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(strjday) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(strtxm) + "</label></td>"
                         + @"<td class='sgridtd' ondblclick='setLableToInput(this);' cid='divClassgrid" + framNo + "'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(strdangno) + "</label></td></tr>");

                // Each entry is eleven single-quoted strings: id, class name, name, sex, birthday,
                // age, nation, join day, TXM, DANGNO and LOCATION. JavaScriptStringEncode escapes
                // quotes inside them, and LOCATION appears only here, not in the HTML.
                jRows.Append("['" + HttpUtility.JavaScriptStringEncode(strClassID) + "','" + HttpUtility.JavaScriptStringEncode(classname) + "','" + HttpUtility.JavaScriptStringEncode(myrecord[i].Attributes["NA"].Value) + "','"
                        + HttpUtility.JavaScriptStringEncode(myrecord[i].Attributes["SEX"].Value) + "','" + HttpUtility.JavaScriptStringEncode(myrecord[i].Attributes["BDAY"].Value) + "','"
                        + HttpUtility.JavaScriptStringEncode(Function.GetAge(myrecord[i].Attributes["BDAY"].Value)) + "','" + HttpUtility.JavaScriptStringEncode(myrecord[i].Attributes["NATION"].Value) + "','"
                        + HttpUtility.JavaScriptStringEncode(strjday) + "','" + HttpUtility.JavaScriptStringEncode(strtxm) + "','" + HttpUtility.JavaScriptStringEncode(strdangno) + "','" + HttpUtility.JavaScriptStringEncode(myrecord[i].Attributes["LOCATION"].Value) + "']");

                // A comma is added between entries but not after the last one, so the array
                // literal has no trailing comma.
                if (i != (myrecord.Count - 1))
                {
                    jRows.Append(",");
                }
            }
            htmlRows.Append("</tbody>");
            jRows.Append("]");
            // "1" marks a search result: the JS array and the tbody rows follow, each after an
            // Sp.s1 separator.
            return "1" + Sp.s1 + jRows.ToString() + Sp.s1 + htmlRows.ToString();
        }








        #endregion
    }
}
