/*
 * Builds HTML fragments and Excel files for children's vaccination records, and imports such
 * records back into the database. Person data come from the cached "Class" XML document, where FO
 * nodes are people. Vaccine definitions come from the Bacterin, BacterinChild and ZhenCi tables,
 * and each person's records come from CurBacterin. There, state "1" means BTime holds a date,
 * while other states are status codes shown as text. getPIPersonDetail calls
 * setsearchHtmlinfoByPid once per person and shares the vaccine list through mPIArray, which it
 * clears first so the list is built once per print run. The export path copies a template workbook
 * and fills it through setImmunityExcel; ImportImmunity reads such a sheet back, and these methods
 * report their outcome as short status strings.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using System.Data.OleDb;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        //SQL字符串中的单引号转义
        private static string SqlLiteral(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, e.g. a'b
            // becomes a''b; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }


        //根据人的身份编号，取得计划免疫的详情html
        public static string setsearchHtmlinfoByPid(string pid, string strImm, string strday, string strdtme,string jDayAge)
        {
            //生成后台组织机构免疫html备用
            ArrayList arrayBCHtml = new ArrayList();

            // With an empty strImm, hsBcInfo is cleared and the full list is rebuilt on every
            // call. Otherwise the list built for strImm is cached in mPIArray on first use and
            // reused while mPIArray holds items, so a different strImm has no effect until
            // mPIArray is cleared, as getPIPersonDetail does.
            if (strImm == "") {
                hsBcInfo.Clear();
                arrayBCHtml = sethsBcCodeInfo();
            }
            else if (mPIArray.Count < 1) {
                arrayBCHtml = sethsBcCodeInfo(strImm, "");
                mPIArray = arrayBCHtml;
            }
            else {
                arrayBCHtml = mPIArray;
            }
            //疫苗接种信息数据
            Hashtable hsbTime = getHsbTime(pid);
            StringBuilder sHtml = new StringBuilder("<table style='width: 100%;' border='0' cellpadding='1'><tr>");
            //疫苗名称循环---开始
            int index = 0;
            // i counts the rows of the current vaccine group and becomes the rowspan of its name
            // cell; index counts all rows seen so far and decides which column a group lands in.
            int i = 0;
            StringBuilder pNameTable = new StringBuilder();
            StringBuilder pNameTable1 = new StringBuilder();
            StringBuilder pNameTable2 = new StringBuilder();
            string pName = "";
            int s = arrayBCHtml.Count;
            // t is the split point for two columns: half the rows rounded up, plus 3. For example,
            // 20 rows give 10 + 3 = 13 and 7 rows give 4 + 3 = 7; the int.Parse of the text only
            // turns the ceiling into an int.
            int t = int.Parse(Math.Ceiling(Convert.ToDouble(s) / 2).ToString()) + 3;
            // Groups are runs of consecutive entries with equal BName, so a vaccine whose doses
            // are not adjacent in the list would show up as several groups.
            for (int a = 0; a < s; a++)
            {

                BacterinChildInfo bc = (BacterinChildInfo)arrayBCHtml[a];

                string bName = bc.BName;
                string name = bc.Name;
                // When BName changes, the finished group is written as a first row with a name
                // cell spanning i rows, followed by the buffered dose rows. A group goes to the
                // right column once more than t rows have been seen; since index only grows, every
                // later group also lands on the right.
                if (pName != "" && bName != pName)
                {
                    if (index > t)
                    {
                        pNameTable2.Append("<tr><td rowspan='" + i + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                        pNameTable2.Append(pNameTable.ToString());
                    }
                    else
                    {
                        pNameTable1.Append("<tr><td rowspan='" + i + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                        pNameTable1.Append(pNameTable.ToString());
                    }

                    // A new buffer and a zero count start the next group; the current entry
                    // becomes its first row.
                    pNameTable = new StringBuilder();
                    i = 0;
                }
                // The first dose row of a group gets no <tr> here, because its <tr> is written
                // together with the rowspan cell when the group is flushed.
                if (i > 0)
                {
                    pNameTable.Append("<tr>");
                }
                pNameTable.Append("<td style='width:120px;white-space: nowrap;'>" + name + "</td>");


                // When the isimmjzed flag is "1", a dose whose Age is at most jDayAge and that has
                // no record is shown as already vaccinated. jDayAge must parse as a double, or
                // this line throws.
                if (isimmjzed == "1" && bc.Age <= double.Parse(jDayAge) && !hsbTime.ContainsKey(bc.BcCode))
                {
                    pNameTable.Append("<td style='width:100px'>已经接种</td>");
                }
                else if (hsbTime[bc.BcCode] == null)
                {
                    // No record here, since a Hashtable returns null for a missing key. A due date
                    // is computed only when strday is given, so getPIPersonDetail, which passes
                    // "", leaves these cells empty.
                    string pname = strday == "" ? "" : getautoDataByBcCode(strday, strdtme, hsbTime, bc.BcCode, bc.BCode);
                    pname = pname != "" ? "<input style='border:0px;font-weight: bold;margin-left:10px;' type='text' value='" + pname + "(应种日期)' />" : "";
                    pNameTable.Append("<td style='width:100px'>" + pname + "</td>");
                }
                else if (hsbTime[bc.BcCode].ToString() == "" || hsbTime[bc.BcCode].ToString() == "0" || hsbTime[bc.BcCode].ToString() == "2" || hsbTime[bc.BcCode].ToString() == "3" || hsbTime[bc.BcCode].ToString() == "4")
                {
                    // Status codes become text: "2" already, "3" not, "4" next time, and "" or "0"
                    // not to be; each is followed by 接种.
                    pNameTable.Append("<td style='width:100px'>" + (hsbTime[bc.BcCode].ToString() == "2" ? "已经" : hsbTime[bc.BcCode].ToString() == "3" ? "未" : hsbTime[bc.BcCode].ToString() == "4" ? "下次" : "不") + "接种</td>");
                }
                else
                {
                    // Any other value is taken as a date; text that Convert.ToDateTime cannot
                    // parse throws out of the method.
                    pNameTable.Append("<td style='width:100px'>" + Convert.ToDateTime(hsbTime[bc.BcCode].ToString()).ToString("yyyy-MM-dd") + "</td>");
                }
                // Every dose row is closed here, while its opening <tr> comes either from the
                // check above or from the group flush.
                pNameTable.Append("</tr>");

                pName = bName;
                i++; //操作疫苗数

                index++;
            }
            // After the loop the last group is still buffered and is flushed here. index now
            // equals s, so two columns are used only when s > t: 8 rows (t = 7) split, while 7
            // rows (t = 7) do not.
            if (index > t)
            {
                pNameTable2.Append("<tr><td rowspan='" + i + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                pNameTable2.Append(pNameTable.ToString());
                sHtml.Append("<td valign='top'><table class='tableDraw2' style='width: 100%;margin-top:0px;' cellpadding='3'  valign='top'>");
                sHtml.Append(pNameTable1.ToString());
                sHtml.Append("</table></td>");
                // The second column's cell is left open; the shared "</td></tr>" after the if/else
                // closes whichever cell is open in either branch.
                sHtml.Append("<td valign='top'><table class='tableDraw2' style='width: 100%;margin-top:0px;' cellpadding='3'  valign='top'>");
                sHtml.Append(pNameTable2.ToString());
                sHtml.Append("</table>");
            }
            else
            {
                pNameTable1.Append("<tr><td rowspan='" + i + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                pNameTable1.Append(pNameTable.ToString());
                sHtml.Append("<td><table class='tableDraw2' style='width: 100%;' cellpadding='3'>");
                sHtml.Append(pNameTable1.ToString());
                sHtml.Append("</table>");
            }
            
            sHtml.Append("</td></tr>");
            sHtml.Append("</table>");
            return sHtml.ToString();
        }
        
        //取得人员列表详细的打印
        public static string getPIPersonDetail(string classid, string strday, string selMev,string strImm)
        {
            // Clearing the cache makes the first setsearchHtmlinfoByPid call of this run rebuild
            // the vaccine list for strImm; later persons reuse that list.
            mPIArray.Clear();
            // The Class XML is loaded into the DomDataBase cache only when it is not there yet.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            StringBuilder sb = new StringBuilder();
            //根据班级得到人员列表
            string xpHead;
            // "-1" means no filter. classid "-1" selects every FO in the document and ignores
            // selMev; otherwise the FO nodes under the KI with that ID are selected, narrowed to
            // one ID when selMev is not "-1".
            if (classid != "-1")
            {
                if (selMev != "-1")
                {
                    xpHead = "//KI[@ID='" + classid + "']//FO[@ID='" + selMev + "']";
                }
                else
                {
                    xpHead = "//KI[@ID='" + classid + "']//FO";
                }
            }
            else
            {
                xpHead = "//FO";
            }

            XmlNodeList xnl = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes(xpHead);
            for (int i = 0; i < xnl.Count; i++)
            {
                string a_pid = xnl[i].Attributes["ID"].Value;
                // The printed age is computed from the birth date against strday, the date shown
                // in the header.
                string a_rYear = Function.GetAgeFromDate(xnl[i].Attributes["BDAY"].Value, strday);                
                // Each person gets an own table, and every table except the last forces a page
                // break after it, so each person prints on a separate page.
                sb.Append("<table id='tabPIP" + i + "' style='width:100%; text-align:center;margin-top:20px;" + (xnl.Count - 1 == i ? "" : "page-break-after:always;") + "' cellpadding='5' cellspacing='0' border='0'>");
                sb.Append("<tr style='height:25px;'><td style='font-size:16pt; font-weight:bold;'>(" + xnl[i].Attributes["NA"].Value + ")疫苗接种明细表</td></tr>");
                sb.Append("<tr><td style='padding-left:10px;padding-right:10px;' align='right'><label style='font-size:12pt;'>日期：" + strday + "</label></td></tr>");
                sb.Append("<tr><td>");
                //儿童基本资料
                sb.Append("<table  style='width:100%;text-align:center;' class='tableDraw2' cellpadding='9' cellspacing='0' border='0'>");
                sb.Append("<tr><td style='white-space:nowrap;'>班级</td>");
                sb.Append("<td style='white-space:nowrap;'>姓名</td>");
                sb.Append("<td style='white-space:nowrap;'>性别</td>");
                sb.Append("<td style='white-space:nowrap;'>年龄</td>");
                sb.Append("<td style='white-space:nowrap;'>民族</td>");
                sb.Append("<td style='white-space:nowrap;'>过敏史</td>");
                sb.Append("<td style='white-space:nowrap;'>疾病史</td></tr><tr>");
                // The class name is read from the FO node's parent node.
                sb.Append("<td style='white-space:nowrap;'>" + xnl[i].ParentNode.Attributes["NA"].Value + "</td>");
                sb.Append("<td style='white-space:nowrap;'>" + xnl[i].Attributes["NA"].Value + "</td>");
                sb.Append("<td style='white-space:nowrap;'>" + xnl[i].Attributes["SEX"].Value + "</td>");
                sb.Append("<td style='white-space:nowrap;'>" + a_rYear + "</td>");
                sb.Append("<td style='white-space:nowrap;'>" + xnl[i].Attributes["NATION"].Value + "</td>");
                // Missing or empty optional attributes print as &nbsp;, so the cell is not empty.
                sb.Append("<td style='white-space:nowrap;'>" + (xnl[i].Attributes["ALLERGY"] != null && xnl[i].Attributes["ALLERGY"].Value != "" ? xnl[i].Attributes["ALLERGY"].Value : "&nbsp;") + "</td>");
                sb.Append("<td style='white-space:nowrap;'>" + (xnl[i].Attributes["DISEASE"] != null && xnl[i].Attributes["DISEASE"].Value != "" ? xnl[i].Attributes["DISEASE"].Value : "&nbsp;") + "</td>");
                sb.Append("</tr></table>");

                sb.Append("</td></tr>");
                //疫苗详细列表
                sb.Append("<tr><td style='padding-top:5px;'>");
                // The age at the JDAY date feeds the already-vaccinated check in
                // setsearchHtmlinfoByPid; when it comes back empty, "3" is used instead.
                string strJday = Function.GetAgeFromDate(xnl[i].Attributes["BDAY"].Value, xnl[i].Attributes["JDAY"].Value);
                strJday = (strJday == "") ? "3" : strJday;
                // strday is passed as "", so no due dates are computed, and BDAY is passed as
                // strdtme.
                sb.Append(setsearchHtmlinfoByPid(a_pid, strImm, "", xnl[i].Attributes["BDAY"].Value,strJday));
                
                sb.Append("</td></tr>");
                sb.Append("</table>");

            }
            return sb.ToString();
        }
        //班级人员指定计划免疫部分表单信息
        public static string gethtmlBcCodeInfo()
        {
            // Every id and name below carries the GetFrameNO value as a suffix.
            string frameno = GetFrameNO();
            StringBuilder mTable = new StringBuilder();
            mTable.Append("<table style='width:100%; text-align:left;border-left: silver 1px solid;' cellpadding='3' cellspacing='0' border='0'><tr>");

            // The right join keeps BacterinChild rows that have no matching Bacterin; their BName
            // and BCode read as empty text. Ordering by sort and then BcCode keeps each vaccine's
            // doses together.
            string sql = "select a.BName as BName,a.BCode as BCode,b.BcCode as BcCode,c.Name as Name from (Bacterin a right join BacterinChild b on a.BCode=b.BCode) left join ZhenCi c on c.ID=b.Zhenci order by a.sort,b.BcCode";
            string msg = "";
            IDataReader dr = null;
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out msg);
                // If the query reports an error in msg, no rows are read and only an empty row is
                // returned.
                if (msg == "")
                {
                    BacterinChildInfo bcinfo = null;
                    string bcodeCache = "";
                    // z counts doses in the current vaccine row, zc numbers the vaccine checkboxes
                    // and z1 numbers every dose checkbox, so each element gets a distinct id.
                    int z = 0;
                    int z1 = 0;
                    int zc = 0;
                    while (dr != null && dr.Read())
                    {
                        bcinfo = new BacterinChildInfo();
                        bcinfo.BName = dr["BName"].ToString();
                        bcinfo.BCode = dr["BCode"].ToString();
                        bcinfo.BcCode = dr["BcCode"].ToString();
                        bcinfo.Name = dr["Name"].ToString();
                        // A new BCode closes the previous dose cell and row and starts a new row.
                        if (bcodeCache != "" && bcodeCache != bcinfo.BCode)
                        {
                            mTable.Append("</td></tr><tr>");
                            z = 0;
                        }
                        if (z == 0)
                        {
                            // At the start of each row the vaccine checkbox is written. Its name,
                            // ChkImmunity plus BCode plus frameno, is what each dose checkbox
                            // passes to chkpibcEvent, which links the doses to their vaccine.
                            mTable.Append("<td align='right' tag='ChkImmunity" + bcinfo.BCode + frameno + "' style='white-space: nowrap;border-right: silver 1px solid;border-bottom: silver 1px solid;'>");
                            mTable.Append("<input id='ChkImmunity" + zc + frameno + "' name='ChkImmunity" + bcinfo.BCode + frameno + "' onclick='chkpiEvent(this)' type='checkbox' value='" + bcinfo.BCode + "' /><label for='ChkImmunity" + zc + frameno + "'>" + bcinfo.BName + "</label></td><td style='white-space: nowrap;border-bottom: silver 1px solid;'>");
                            zc++;
                        }


                        // Dose checkboxes of one vaccine share the name ChkBc plus BCode plus
                        // frameno and carry their BcCode as the value.
                        mTable.Append("<input id='ChkBcImmunity" + z1 + frameno + "' name='ChkBc" + bcinfo.BCode + frameno + "' onclick=chkpibcEvent(this,'ChkImmunity" + bcinfo.BCode + frameno + "') type='checkbox' value='" + bcinfo.BcCode + "' /><label for='ChkBcImmunity" + z1 + frameno + "'>" + bcinfo.Name + "</label>");

                        bcodeCache = bcinfo.BCode;
                        z++;
                        z1++;
                    }
                    dr.Close();
                    mTable.Append("</td>");
                }
                mTable.Append("</tr></table>");
            }
            finally
            {
                // The reader is closed here if it is still open, including when Read or the string
                // building throws.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            return mTable.ToString();
        }
        //得到个人免疫史的内容（高度定制）@日程表对比系统设置
        public static string GetPersonImmHtml(string pid,string head)
        {
            // Expects the Class document to be in the cache already, and returns an empty string
            // when no FO has this pid.
            XmlNode person = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + pid + "']");
            if (person == null)
            {
                return string.Empty;
            }

            string age = Function.GetAge(person.Attributes["BDAY"].Value);
            StringBuilder mTable = new StringBuilder("<table class='tableDraw' style='width: 100%;' cellpadding='5'><tr><td>班级</td><td>" + person.ParentNode.Attributes["NA"].Value + "</td><td>姓名</td><td>" + person.Attributes["NA"].Value + "</td><td>性别</td><td>" + person.Attributes["SEX"].Value + "</td></tr><tr><td>年龄</td><td>" + age + "</td><td>入托日期</td><td>" + person.Attributes["JDAY"].Value + "</td><td>过敏史</td><td>" + (person.Attributes["ALLERGY"] != null ? person.Attributes["ALLERGY"].Value : "") + "</td></tr><tr>");
            //根据系统设置加载疫苗免疫表
            string[] strHead = head.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            // head lists the BcCodes to show, separated by Sp.s3. Split never returns an empty
            // array for a non-null string, so there is at least one entry, and an empty head
            // yields in('').
            int hlen = strHead.Length;
            StringBuilder sInStr = new StringBuilder(" in(");
            // Builds text such as " in('a','b'," with each code quoted through SqlLiteral; the
            // Remove below drops the trailing comma and the ")" closes the list.
            for (int t = 0; t < hlen; t++)
            {
                sInStr.Append("'" + SqlLiteral(strHead[t]) + "',");
            }
            sInStr.Remove(sInStr.Length - 1, 1).Append(")");
            string sql = "select BTime, BcCode,state from CurBacterin where pid = '" + SqlLiteral(pid) + "' and BcCode" + sInStr.ToString();
            //加入指定已经接种的信息
            Dictionary<string, string> dicMsgInfo = new Dictionary<string, string>();
            OleDbDataReader dr = null;
            string msg = "";
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out msg);
                while (dr != null && dr.Read())
                {
                    // For each BcCode, a state other than "1" is stored as the status code, while
                    // state "1" stores BTime instead. A second row with the same BcCode makes Add
                    // throw; the finally block still closes the reader.
                    dicMsgInfo.Add(dr[1].ToString(), dr[2].ToString() != "1" ? dr[2].ToString() : dr[0].ToString());
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            // The inner joins drop doses that lack a Bacterin or ZhenCi row, so z can end up below
            // hlen.
            sql = "select BName,Name,BacterinChild.BcCode from BacterinChild, Bacterin, ZhenCi where BacterinChild.BCode = Bacterin.BCode and BacterinChild.Zhenci = ZhenCi.ID and BacterinChild.BcCode" + sInStr.ToString() + "  order by sort,BacterinChild.BcCode";

            int z = 0;
            int z1 = 0;
            StringBuilder pNameTable = new StringBuilder();
            StringBuilder pNameTable1 = new StringBuilder();
            StringBuilder pNameTable2 = new StringBuilder();
            string pName = "";
            // With more than 20 codes the split point is half rounded up, plus 3 (30 codes give
            // 18); otherwise it is 12, so a list splits only when more than 12 rows come back.
            int t1 = hlen > 20 ? int.Parse(Math.Ceiling(Convert.ToDouble(hlen) / 2).ToString()) + 3 : 12;
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out msg);
                while (dr != null && dr.Read())
                {
                    string bName = dr[0].ToString();
                    string name = dr[1].ToString();
                    string bcCode = dr[2].ToString();
                    if (pName != "" && bName != pName)
                    {
                        if (z > t1)
                        {
                            pNameTable2.Append("<tr><td rowspan='" + z1 + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                            pNameTable2.Append(pNameTable.ToString());
                        }
                        else
                        {
                            pNameTable1.Append("<tr><td rowspan='" + z1 + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                            pNameTable1.Append(pNameTable.ToString());
                        }
                        pNameTable = new StringBuilder();
                        z1 = 0;
                    }
                    if (z1 > 0)
                    {
                        pNameTable.Append("<tr>");
                    }
                    pNameTable.Append("<td style='width:100px;white-space: nowrap;'>" + name + "</td>");
                    // Cells carry the status or date only in a value attribute and an id of
                    // tdselDate plus z, with no visible text. A missing record and state "4" both
                    // give an empty value, and "" or "0" give 不接种.
                    if (dicMsgInfo.Count == 0 || !dicMsgInfo.ContainsKey(bcCode))
                    {
                        pNameTable.Append("<td style='width:105px' value='' id='tdselDate" + z + "'></td>");
                    }
                    else if (dicMsgInfo[bcCode].ToString() == "" || dicMsgInfo[bcCode].ToString() == "0")
                    {
                        pNameTable.Append("<td style='width:105px' value='不接种' id='tdselDate" + z + "'></td>");
                    }
                    else if (dicMsgInfo[bcCode].ToString() == "2")
                    {
                        pNameTable.Append("<td style='width:105px' value='已经接种' id='tdselDate" + z + "'></td>");
                    }
                    else if (dicMsgInfo[bcCode].ToString() == "3")//未接种
                    {
                        pNameTable.Append("<td style='width:105px' value='未接种' id='tdselDate" + z + "'></td>");
                    }
                    else if (dicMsgInfo[bcCode].ToString() == "4")
                    {
                        pNameTable.Append("<td style='width:105px' value='' id='tdselDate" + z + "'></td>");
                    }
                    else
                    {
                        // Any other stored value is a BTime and is parsed as a date; text that
                        // cannot be parsed throws.
                        pNameTable.Append("<td style='width:105px' value='" + Convert.ToDateTime(dicMsgInfo[bcCode].ToString()).ToString("yyyy-MM-dd") + "' id='tdselDate" + z + "'></td>");
                    }
                    pNameTable.Append("</tr>");

                    pName = bName;
                    z1++; //操作疫苗数                
                    z++;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            // This flushes the still-buffered last group as in setsearchHtmlinfoByPid; colspan 3
            // plus 3, or 6, matches the six cells of the person rows above.
            if (z > t1)
            {
                pNameTable2.Append("<tr><td rowspan='" + z1 + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                pNameTable2.Append(pNameTable.ToString());
                mTable.Append("<td colspan='3'  valign='top' style='padding-top:5px;'><table class='tableDraw' style='width: 98%;margin-top:0px;' cellpadding='3'  valign='top'>");
                mTable.Append(pNameTable1.ToString());
                mTable.Append("</table></td>");
                mTable.Append("<td colspan='3'  valign='top' style='padding-top:5px;'><table class='tableDraw' style='width: 98%;margin-top:0px;' cellpadding='3'  valign='top'>");
                mTable.Append(pNameTable2.ToString());
                mTable.Append("</table>");
            }
            else
            {
                pNameTable1.Append("<tr><td rowspan='" + z1 + "' style='width:100px;white-space: nowrap;'>" + pName + "</td>");
                pNameTable1.Append(pNameTable.ToString());
                mTable.Append("<td colspan='6'><table class='tableDraw' style='width: 100%;' cellpadding='3'>");
                mTable.Append(pNameTable1.ToString());
                mTable.Append("</table>");
            }
            
            // Closes whichever column cell and row were left open in mTable.
            mTable.Append("</td></tr>");
            mTable.Append("</table>");
            return mTable.ToString();
        }
        
        /////////////////////////////////////////////以下为计划免疫信息导出代码/////////////////////////////////////

        //导出计划免疫- 导入/导出Excel文件对话框
        public static string exportImmunityDialog()
        {
            // Returns "1" on success, setImmunityExcel's own code when that method fails, "0" when
            // copying or writing throws, and "4" when the dialog is cancelled.
            SaveFileDialog openFile = new SaveFileDialog();
            string filename = "计划免疫信息.xls";
            openFile.FileName = filename;
            openFile.Filter = "Excel (*.xls)|*.xls";
            openFile.Title = "导出计划免疫信息";
            openFile.RestoreDirectory = true;
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The template is copied over the chosen file, with overwrite set to true, and
                    // then filled in place, so the output starts from the template's layout.
                    string template = System.Windows.Forms.Application.StartupPath + "\\Data\\班级成员模板.xls";
                    System.IO.File.Copy(template, openFile.FileName, true);

                    //生成内容
                    string res = setImmunityExcel(openFile.FileName);
                    if (res != "1")
                    {
                        return res;
                    }
                    return "1";
                }
                catch (Exception)
                {
                    return "0";
                }
            }
            else
            {
                return "4";
            }
        }
        //导出计划免疫导出Excel专用
        public static string setImmunityExcel(string path)
        {
            //生成内容
            ExportExcel excelpart = new ExportExcel();
            OleDbDataReader dr = null;
            try
            {
                // ImmHead's text holds two '@'-separated lists joined by '#': the headers written
                // to row 1, and the BcCodes, which setImmunityExcel uses in the same order for the
                // vaccine cells.
                string[] allHeadStr = ImmHead().Split('#');
                string[] head = allHeadStr[0].Split('@');
                string[] allHead = allHeadStr[1].Split('@');
                Hashtable beanChild = new Hashtable();
                // beanChild holds every BcCode with an empty value; a repeated code makes Add
                // throw, and the export then returns "0".
                for (int i = 0; i < allHead.Length; i++)
                {
                    beanChild.Add(allHead[i], string.Empty);
                }

                excelpart.openExcel(path, false);
                excelpart.CreateCell(1, 1, head);

                System.Xml.XmlNodeList xnlPerson;//计划免疫对象
                if (DomDataBase.instance().domDB["Class"] == null)
                {
                    LoadXmlDom("Class");
                }
                xnlPerson = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO");
                // The attributes listed here are written for each person into row i + 2 from
                // column 1, since row 1 holds the headers. Vaccine cells start at column 2 +
                // bcCell.Length, which is 10.
                string[] bcCell = new string[] { "ID", "NA", "NO", "SEX", "BDAY", "NATION", "JDAY", "JT" };
                for (int i = 0; i < xnlPerson.Count; i++)
                {
                    string[] tationInfo = new string[allHead.Length];
                    excelpart.CreateCell(i + 2, 1, xnlPerson[i], bcCell);
                    //疫苗接种信息
                    string sqltation = "select btime,bccode,state from curbacterin where pid='" + SqlLiteral(xnlPerson[i].Attributes["ID"].Value) + "'";
                    string msgtation;
                    dr = AccessSQL.ExecuteReader(sqltation, out msgtation);
                    // Each person starts from a copy of the empty map, so values from the previous
                    // person do not carry over.
                    Hashtable beanHtationInfo = (Hashtable)beanChild.Clone();
                    while (dr.Read())
                    {
                        // Only codes that appear in the header are kept. State "0" becomes 不接种,
                        // "2" becomes 已经接种, and any other state writes btime as text; Remove
                        // followed by Add replaces the value.
                        if (beanHtationInfo[dr[1].ToString()] != null)
                        {
                            beanHtationInfo.Remove(dr[1].ToString());
                            beanHtationInfo.Add(dr[1].ToString(), dr[2].ToString() == "0" ? "不接种" : dr[2].ToString() == "2" ? "已经接种" : dr[0].ToString());
                        }
                    }
                    dr.Close();

                    for (int i2 = 0; i2 < allHead.Length; i2++)
                    {
                        if (beanHtationInfo[allHead[i2]] != null)
                        {
                            // Stripping "0:00:00" removes a midnight time part from the btime
                            // text, leaving the date.
                            tationInfo[i2] = beanHtationInfo[allHead[i2]].ToString().Replace("0:00:00", string.Empty);
                        }
                        else
                        {
                            tationInfo[i2] = string.Empty;
                        }
                    }
                    excelpart.CreateCell(i + 2, 2 + bcCell.Length, tationInfo);
                }
                // With no persons the workbook is not saved and "3" is returned.
                if (xnlPerson.Count > 0)
                {
                    excelpart.SaveBook();
                    // After saving, the same file is opened again with true as the second
                    // argument.
                    excelpart.openExcel(path, true);
                    return "1";
                }
                else
                {
                    return "3";
                }
            }
            catch (Exception)
            {
                // On any failure the Excel object is cleared and "0" is returned. The finally
                // block closes a reader left open by a throw inside the loop.
                excelpart.clearExcel();
                return "0";
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
        }

        //导入计划免疫
        public static string ImportImmunity(string str)
        {
            // str holds fields separated by Sp.s1, and sd[1] is the file path; a path that does
            // not exist returns "-1". The split and this check run before the try block.
            string[] sd = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            if (!File.Exists(sd[1]))
            {
                return "-1";
            }
            DataTable dt = null;
            StringBuilder sb = new StringBuilder("<div style='width:500px;height:270px;overflow:auto;'><ul style='margin-left:100px'>");
            OleDbConnection mConn = new OleDbConnection(AccessSQL.GetConnection());
            try
            {
                // Paths ending in "csv" are read as CSV and anything else as a workbook, using the
                // first sheet with the last character of its name removed. "2" means the data
                // could not be read.
                if (sd[1].EndsWith("csv"))
                {
                    dt = ExcelUtility.GetDataTableFromCsv(sd[1]);
                    if (dt == null)
                    {
                        return "2";
                    }
                }
                else
                {
                    string[] strSheets = ExcelUtility.GetXlsSheets(sd[1]);
                    if (strSheets == null)
                    {
                        return "2";
                    }
                    dt = ExcelUtility.GetDataTableFromXls(sd[1], strSheets[0].Substring(0, strSheets[0].Length - 1));
                    if (dt == null)
                    {
                        return "2";
                    }
                }
               
                if (DomDataBase.instance().domDB["Class"] == null)
                {
                    LoadXmlDom("Class");
                }
                // Because the XPath used with nodeclass starts with "//", the search covers the
                // whole document, not only the nodes under FK.
                XmlNode nodeclass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FK");
                OleDbCommand cmd = mConn.CreateCommand();
                mConn.Open();
                // vbcCode[j] is the BcCode for data column j + 9; an empty entry ends the vaccine
                // columns for every row.
                string[] vbcCode = getCNameFromXls(dt, 9);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string error = "";
                    DataRow dr = dt.Rows[i];
                    // Column 2 holds the name and column 5 the birth date. The date is turned into
                    // yyyy-MM-dd text before it is compared with BDAY in the XPath below.
                    string mName = dr.ItemArray[2].ToString();
                    string mBDay = dr.ItemArray[5].ToString();
                    mBDay = Function.GetDateByStr(mBDay.Replace("0:00:00", string.Empty)).ToString("yyyy-MM-dd");


                    // Rows missing a name or birth date get an error line and are skipped; rows
                    // whose person is not found add no line at all.
                    if (mName == string.Empty || dr.ItemArray[5].ToString() == string.Empty)
                    {
                        error += "成员名或出生日期不能为空&nbsp;&nbsp;";
                        sb.Append("<li style='color:black'>序号：" + (i + 1).ToString() + "&nbsp;&nbsp;" + error + "</li>");
                        continue;
                    }
                    XmlNode person = nodeclass.SelectSingleNode("//FO[@NA=" + XPathLiteral(mName) + " and @BDAY='" + mBDay + "']");
                    if (person != null)
                    {
                        string personId = SqlLiteral(person.Attributes["ID"].Value);
                        string classId = SqlLiteral(person.ParentNode.Attributes["ID"].Value);
                        string className = SqlLiteral(person.ParentNode.Attributes["NA"].Value);
                        for (int j = 0; j < vbcCode.Length; j++)
                        {
                            string bccode = vbcCode[j];
                            if (vbcCode[j] == string.Empty)
                            {
                                break;
                            }
                            string bclztime = dr.ItemArray[j + 9].ToString();
                            string sqlBccode = SqlLiteral(bccode);
                            bool exist = false; //是否为修改疫苗接种信息
                            // exist decides between update and insert for this pid and BcCode
                            // pair.
                            cmd.CommandText = "select count(1) from curbacterin where pid = '" + personId + "' and bccode = '" + sqlBccode + "'";
                            object obj = cmd.ExecuteScalar();
                            exist = obj != null && int.Parse(obj.ToString()) > 0 ? true : false;

                            // An empty cell resets an existing record to a null btime with state
                            // 0, and creates nothing when no record exists.
                            if (bclztime == string.Empty)
                            {
                                if (exist)
                                {
                                    cmd.CommandText = "update curbacterin set btime = null,state=0 where pid = '" + personId + "' and bccode = '" + sqlBccode + "'";
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (!DateTime.TryParse(bclztime, out DateTime temp))
                            {
                                // Text that is not a date is accepted only as 不接种 (state 0) or
                                // 已经接种 (state 2). Any other text adds an error for this code and
                                // moves on to the next column without writing.
                                string zdicdata = "0";


                                if (bclztime == "不接种")
                                {
                                    zdicdata = "0";
                                }
                                else if (bclztime == "已经接种")
                                {
                                    zdicdata = "2";
                                }
                                else
                                {
                                    error += bclztime == string.Empty ? "" : System.Net.WebUtility.HtmlEncode(bccode) + "的日期格式不正确&nbsp;&nbsp;";
                                    continue;
                                }
                                if (exist)
                                {
                                    cmd.CommandText = "update curbacterin set btime =null,state=" + zdicdata + " where pid = '" + personId + "' and bccode = '" + sqlBccode + "'";
                                }
                                else
                                {
                                    cmd.CommandText = "insert into curbacterin(pid,bccode,cid,cname,btime,state) values('" + personId + "','" + sqlBccode + "','" + classId + "','" + className + "',null," + zdicdata + ")";
                                }
                                cmd.ExecuteNonQuery();
                                
                            }
                            else
                            {
                                // A date is stored as yyyy-MM-dd. An update sets state 1, while
                                // the insert sets no state, so that column takes the table's
                                // default.
                                string bcltime = Function.GetDateByStr(bclztime.Replace("0:00:00", string.Empty)).ToString("yyyy-MM-dd");
                                if (exist)
                                {
                                    cmd.CommandText = "update curbacterin set btime = '" + bcltime + "',state=1 where pid = '" + personId + "' and bccode = '" + sqlBccode + "'";
                                }
                                else
                                {
                                    cmd.CommandText = "insert into curbacterin(pid,bccode,cid,cname,btime) values('" + personId + "','" + sqlBccode + "','" + classId + "','" + className + "','" + bcltime + "')";
                                }
                                cmd.ExecuteNonQuery();
                                
                            }
                        }

                        // The list item shows the row number and name, followed by any per-column
                        // errors collected for the row.
                        sb.Append("<li style='color:black'>序号：" + (i + 1).ToString() + "&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode(dt.Rows[i].ItemArray[2].ToString()) + "&nbsp;&nbsp;" + error + "</li>");
                    }
                }
                mConn.Close();
                sb.Append("</ul></div><div style='width:500px;height:30px;text-align:center'><input id='btupgrade3' onclick='parent.infoDialog.finishLoad()' type='button' class='button'  value='确定' /></div>");
                // Success returns "1", then Sp.s1, then the HTML report whose button calls
                // parent.infoDialog.finishLoad().
                return "1" + Sp.s1 + sb.ToString();
            }
            catch (Exception)
            {
                return "0";
            }
            finally
            {
                // The connection is also closed here, which covers the early "2" returns and any
                // exception.
                if (mConn != null)
                {
                    mConn.Close();
                }
            }
        }
    }
}
