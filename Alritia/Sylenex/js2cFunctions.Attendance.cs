/*
 * Builds HTML fragments for attendance reports: a two-row marker grid, an annual month-by-month
 * attendance table, a per-class monthly table broken down by age, and a configurable
 * class-by-month comparison table. Period records are first checked in XML documents held in
 * DomDataBase.instance().domDB, which is filled on demand by LoadXmlDom. Figures are then read
 * with OleDb queries on the Duty_Class and Duty_Member tables, or their N-prefixed counterparts.
 * Each method returns a markup string. AttendReport and CustomAttendancePrint turn exceptions into
 * a red table row, while AttendancePrint returns an empty string on any failure.
 */
namespace Alritia.Sylenex{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;

    public static partial class js2cFunctions {

        ///<summary>生成层次化文本</summary>
        ///<returns>生成的文字信息</returns>
        public static string CreateCarHtml(string car, string recordid, string pid){
            // The two label arrays mirror each other: indices 0–4 count down from five to one and
            // indices 5–9 count back up. Using i % 10 gives both rows of ten cells the same
            // labels.
            string[] line1 = new string[] { "Ⅴ", "Ⅳ", "Ⅲ", "Ⅱ", "Ⅰ", "Ⅰ", "Ⅱ", "Ⅲ", "Ⅳ", "Ⅴ" }
            , line2 = new string[] { "5", "4", "3", "2", "1", "1", "2", "3", "4", "5" }; 
            // Each cell is 10% wide, so ten cells fill one row of this fixed-height table.
            System.Text.StringBuilder 结果 = new System.Text.StringBuilder("<table cellpadding=0 cellspacing=0 style='width:100%;height:45px;' border = 0 ><tr>");
            // The filler glyph is drawn in white, so blank cells stay the same size as labelled
            // ones.
            string 补白 = "<span style='color : white;'>Ⅴ</span>";
            string item;
            // Positions 0–9 form the top row and positions 10–19 form the bottom row.
            for(int i = 0; i < 20; i++){
                // With an empty car string, every cell is labelled when recordid or pid is null;
                // when both are set, every cell is blank.
                if(car.Length == 0)
                    item = (recordid == null || pid == null) ? line1[i % 10] : 补白;
                else{
                    // Positions past the end of car count as "0" and come out blank. For example,
                    // car "12" gives cell 0 = "Ⅴ", cell 1 = "4", and leaves the other eighteen
                    // cells blank.
                    item = car.Length > i ? car.Substring(i, 1) : "0";
                    // The character "1" picks the Roman label, "2" picks the digit label, and any
                    // other character gives the blank filler.
                    switch(item){
                        case "1":
                            item = line1[i % 10];
                            break;
                        case "2":
                            item = line2[i % 10];
                            break;
                        default:
                            item = 补白;
                            break;
                    }
                }

                // Starts the second row just before position 10.
                if(i == 10) 结果.Append("</tr><tr>");
                // The black right border after positions 4 and 14 splits each row into two halves
                // of five. The black bottom border on the top row separates the two rows.
                结果.Append("<td style='width:10%;border:1px dotted white;" + (i == 4 || i == 14 ? "border-right:1px dotted black;" : string.Empty) + (i < 10 ? "border-bottom:1px dotted black;" : string.Empty) + "'>" + item + "</td>");
            }
            结果.Append("</tr></table>");
            return 结果.ToString();
        }

        ///<summary>出勤统计表</summary>
        ///<param name="strDate">日期</param>
        ///<param name="isbreakpages">分割打印</param>
        ///<param name="MonthList">月份</param>
        ///<returns>生成的文字信息</returns>
        public static string AttendReport(string strDate, string isbreakpages, string MonthList) {
            // The year shown in the header is taken from the first four characters of strDate
            // before the dashes are stripped. An isbreakpages value of "1" adds a page break
            // before the report.
            System.Text.StringBuilder str_result = new System.Text.StringBuilder("<div style='width:100%;text-align:center'>"
                +(isbreakpages == "1" ? "<p style='page-break-before:always;'>&nbsp;</p>" : "")
                +"<div style='width:92%;" + ReportHeadFontStyle + "'>表一. 出 勤 统 计 表"
                +"<div style='width:100%; margin-top : 10px; margin-bottom:10px;'>"
                + "<div style='width:50%;text-align:left;font-size:12pt;float:left;'>&nbsp;&nbsp;托幼园所：" + js2cFunctions.GetSchoolName() + "</div>"
                + "<div style='width:40%;text-align:right;font-size:12pt;float:right;'>年度：" + strDate.Substring(0, 4) + "</div>"
                + "</div>"
                +"</div>"
                + "<table class='sgridreporttable' cellspacing=0 cellpadding = 3 style='width:92%;height:100%;'>");
            // After the dashes are removed, the whole of strDate goes into the period keys, and
            // for early months it is also converted to an integer to get the previous year.
            strDate = strDate.Replace("-", "");
            str_result.Append("<thead><tr><th rowspan=2>月份</th><th rowspan=2>在册<br />人数</th><th rowspan=2>应出勤<br />天数</th><th rowspan=2>应出勤<br />人次数</th><th rowspan=2>实际出勤<br />人次数</th>" +
                    "<th rowspan=2>出勤率<br />（%）</th><th colspan=7>缺勤分析</th></tr>" +
                "<tr><th>病假<br />人次</th><th>病假<br />比率</th><th>事假<br />人次</th><th>事假<br />比率</th>" +
                "<th>其他<br />人次</th><th>其他<br />比率</th><th>缺勤<br />合计</th></tr></thead>");
            // Loads the Attendance document into the shared cache the first time it is needed.
            // Every month below is checked against its FO nodes.
            if (DomDataBase.instance().domDB["Attendance"] == null)
                LoadXmlDom("Attendance");

            string str_error = "";
            string str_sql = "";
            // Set once any month has an FO node. The 合计 row is written only when this is true.
            bool is_first = false;
            string[] monthes = new string[] { "一月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "十一月", "十二月", "合计" };
            // Running totals, by index: 0 enrolled (later averaged), 1 expected days, 2 expected
            // attendances, 3 actual attendances, 4 sick leave, 5 personal leave, 6 other, 7 total
            // absences.
            double[] curr_totalAll = new double[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            int m_curr = 0;
            System.Data.OleDb.OleDbDataReader m_oledbreader = null;
            try {
                // Iterations 1–16 are report months and iteration 17 is the 合计 row. MonthList is
                // read at positions 0–15, so it needs at least 16 characters. A "0" at a position
                // skips that month.
                for (int month_inc_1 = 1, m_count = 18; month_inc_1 < m_count; month_inc_1++) {
                    if (month_inc_1 < m_count - 1 && MonthList.Substring(month_inc_1 - 1, 1) == "0")
                        continue;

                    // Iterations 1–4 map to inc 8–11, which are September to December of the
                    // previous year. Iterations 5–16 map to inc 0–11, which are January to
                    // December of strDate. For example, iteration 1 gives "九月" with key "At" +
                    // (year − 1) + "09".
                    int inc = month_inc_1 < 5 ? month_inc_1 + 7 : month_inc_1 - 5;
                    string monthsString = monthes[inc];
                    string attrid;
                    // Pads the month number to two digits: inc 8 gives "09", inc 11 gives "12".
                    attrid = "At" + ((month_inc_1 < 5 ? (Convert.ToInt32(strDate) - 1).ToString() : strDate)) + (inc + 1 < 10 ? "0" + (inc + 1).ToString() : (inc + 1).ToString());
                    // Reads the institution-wide row, whose CLASSID is the period key plus
                    // "TOTAL". Each leave ratio is computed against SATN, and the last column adds
                    // the three absence counts together.
                    str_sql = "select ATTID,TON,SATD,SATN,AATN,ATTR,BJ as B,BJ/SATN*100,SJ as S,SJ/SATN*100,QT as Q,QT/SATN*100,B+S+Q as 缺勤合计 from Duty_Class where CLASSID = '" + attrid.Replace("'", "''") + "TOTAL'";

                    // The final iteration writes the summary row instead of querying.
                    if (month_inc_1 == m_count - 1)
                    {
                        monthsString = "合计";
                        if (is_first == false) continue;
                        // Enrolled count is averaged over the months that produced a row; every
                        // other count is summed. The rates are recomputed from the sums and left
                        // empty when expected attendances total zero. For example, actual 900 +
                        // 950 over expected 1000 + 1000 gives 92.50.
                        str_result.Append("<tr><td style='height:35px;white-space:nowrap;text-align:left;'>"
                            + monthsString + "</td><td style='text-align:right;'>"
                            + (curr_totalAll[0] / m_curr).ToString("F0")  +
                        "</td><td style='text-align:right;'>" + curr_totalAll[1].ToString("F0") + "</td><td style='text-align:right;'>"
                        + curr_totalAll[2].ToString("F0") + "</td><td style='text-align:right;'>" + curr_totalAll[3].ToString("F0") + "</td><td style='text-align:right;'>" + (curr_totalAll[2] == 0 ? "" : (curr_totalAll[3] / curr_totalAll[2] * 100).ToString("F2"))
                        + "</td><td style='text-align:right;'>" + curr_totalAll[4].ToString("F0") + "</td><td style='text-align:right;'>"
                        + (curr_totalAll[2] == 0 ? string.Empty : (curr_totalAll[4] / curr_totalAll[2] * 100).ToString("F2")) + "</td><td style='text-align:right;'>"
                        + curr_totalAll[5].ToString("F0") + "</td><td style='text-align:right;'>" + (curr_totalAll[2] == 0 ? string.Empty : (curr_totalAll[5] / curr_totalAll[2] * 100).ToString("F2"))
                        + "</td><td style='text-align:right;'>" + curr_totalAll[6].ToString("F0") + "</td><td style='text-align:right;'>" + (curr_totalAll[2] == 0 ? string.Empty : (curr_totalAll[6] / curr_totalAll[2] * 100).ToString("F2"))
                        + "</td><td style='text-align:right;'>" + curr_totalAll[7].ToString("F0") + "</td></tr>");
                        break;
                    }

                    // A month gets a table row only if the Attendance document has an FO node with
                    // its key; months without a node are left out entirely.
                    XmlNode xd = ((XmlDocument)DomDataBase.instance().domDB["Attendance"]).SelectSingleNode("//FO[@ID='" + attrid + "']");
                    if (xd != null) {
                        is_first = true;
                        m_oledbreader = AccessSQL.ExecuteReader(str_sql, out str_error);
                        // If the query returns no reader, the month still gets a row, with twelve
                        // empty cells, so the columns stay aligned.
                        if (m_oledbreader == null)
                        {
                            str_result.Append("<tr><td style='white-space:nowrap;text-align:left;'>" + monthsString + "</td>" +
                                                "<td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td>" +
                                                "<td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td>" +
                        "<td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                        }

                        // Only the first result row is used. Rate columns 5, 7, 9 and 11 are
                        // reformatted to two decimals when not empty; count columns are printed
                        // unchanged.
                        if (m_oledbreader != null && m_oledbreader.Read()) {
                            str_result.Append("<tr><td style='height:35px;white-space:nowrap;text-align:left;'>" + monthsString +
                            "</td><td style='text-align:right;'>" + m_oledbreader[1].ToString() + "</td><td style='text-align:right;'>" + m_oledbreader[2].ToString() +
                        "</td><td style='text-align:right;'>" + m_oledbreader[3].ToString() + "</td><td style='text-align:right;'>" + m_oledbreader[4].ToString() + "</td>" +
                        "<td style='text-align:right;'>" + (m_oledbreader[5].ToString() == "" ? "" : double.Parse(m_oledbreader[5].ToString()).ToString("F2")) + "</td><td style='text-align:right;'>" + m_oledbreader[6].ToString()
                        + "</td><td style='text-align:right;'>" + (m_oledbreader[7].ToString() == "" ? "" : double.Parse(m_oledbreader[7].ToString()).ToString("F2")) + "</td><td style='text-align:right;'>" + m_oledbreader[8].ToString()
                        + "</td><td style='text-align:right;'>" + (m_oledbreader[9].ToString() == "" ? "" : double.Parse(m_oledbreader[9].ToString()).ToString("F2")) + "</td><td style='text-align:right;'>" + m_oledbreader[10].ToString()
                         + "</td><td style='text-align:right;'>" + (m_oledbreader[11].ToString() == "" ? "" : double.Parse(m_oledbreader[11].ToString()).ToString("F2")) + "</td><td style='text-align:right;'>" + m_oledbreader[12].ToString() + "</td></tr>");

                            // These parses need numeric text. An empty value throws, and the catch
                            // below ends the loop with an error row in place of the remaining
                            // months.
                            curr_totalAll[0] += Double.Parse(m_oledbreader[1].ToString());
                            curr_totalAll[1] += Double.Parse(m_oledbreader[2].ToString());
                            curr_totalAll[2] += Double.Parse(m_oledbreader[3].ToString());
                            curr_totalAll[3] += Double.Parse(m_oledbreader[4].ToString());
                            curr_totalAll[4] += Double.Parse(m_oledbreader[6].ToString());
                            curr_totalAll[5] += Double.Parse(m_oledbreader[8].ToString());
                            curr_totalAll[6] += Double.Parse(m_oledbreader[10].ToString());
                            curr_totalAll[7] += Double.Parse(m_oledbreader[12].ToString());
                            // Counts the months actually added; this is the divisor for the
                            // average enrolled count.
                            m_curr++;
                        }
                        // The reader is closed after each month so the next month's query starts
                        // with a fresh one.
                        if (m_oledbreader != null && !m_oledbreader.IsClosed) {
                            m_oledbreader.Close();
                            m_oledbreader = null;
                        }
                    }
                }
            } catch (Exception ex) {
                // The message is HTML-encoded into one row spanning all 13 columns. The table is
                // still closed and the footnote still appended afterwards.
                str_result.Append("<tr><td colspan=13 style='text-align:left;color:red;'>" + HttpUtility.HtmlEncode(ex.Message) + "</td></tr>");
            } finally {
                // Closes a reader left open when an exception interrupted a month.
                if (m_oledbreader != null && !m_oledbreader.IsClosed) {
                    m_oledbreader.Close();
                    m_oledbreader = null;
                }
            }
            // The footnote lays out the yearly and monthly rate formulas as fraction-style text
            // using spaced spans.
            str_result.Append("</table>"
                + "<div style='width:92%;font-size:10pt; text-align:left;margin-top:10px;zoom:1.2'>说明：1、凡有寒暑假的园所，全年出勤率的统计不包括1-2月和7-8月。"
                + "<br /><span style='margin-left:160px;'>全年实际出勤人次数</span><span style='margin-left:270px;'>当月实际出勤人次数</span>"
                + "<br /><span style='margin-left:40px;'>2、年出勤率=---------------------------------------×%</span><span style='margin-left:50px;'>3、月出勤率=--------------------------------×%</span>"
                + "<br /><span style='margin-left:120px;'>全年实际出勤人次数（各月应出勤人次数之和）</span><span style='margin-left:140px;'>当月在册人数×当月应出勤天数</span></div></div>");

            return str_result.ToString();
        }

        ///<summary>出勤统计表</summary>
        ///<param name="AID">机构NO</param>
        ///<param name="type">机构类型</param>
        ///<param name="isExce">是否执行</param>
        ///<returns>生成的文字信息</returns>
        public static string AttendancePrint(string AID, string type,string isExce) {
            // Stays empty when the period node is missing or any exception occurs.
            string result;
            try
            {
                // A type of "1" selects the Attendance document and the Duty_Member and Duty_Class
                // tables. Any other value selects the N-prefixed names.
                string preStr = type == "1" ? "Attendance" : "NAttendance";
                string preStrSql = type == "1" ? "Duty_Member" : "NDuty_Member";
                string preStrSql1 =  type == "1" ? "Duty_Class" : "NDuty_Class";
                if (DomDataBase.instance().domDB[preStr] == null)
                    LoadXmlDom(preStr);

                // AID must match the ID of an FO node; otherwise the method returns an empty
                // string.
                XmlNode node = ((XmlDocument)DomDataBase.instance().domDB[preStr]).SelectSingleNode("//FO[@ID='" + AID + "']");
                if (DomDataBase.instance().domDB[ "Class" ] == null)
                    LoadXmlDom( "Class" );
                if (node == null) {
                    result = "";
                } else {
                    // Called before the query is built; its return value is not used here.
                    GetClasses(isExce, "");
                    string err = "";
                    string sql = "";
                    int sum = 0;
                    StringBuilder RET = new StringBuilder();
                    // AID characters 2–5 give the year and 6–7 the month, so "At202405" shows
                    // "2024年05月". AID needs at least eight characters.
                    string y = AID.Substring(2, 4);
                    string m = AID.Substring(6, 2);
                    string safeAID = AID.Replace("'", "''");
                    // The node's SATD attribute is shown as actual attendance days. If the
                    // attribute is missing, the access throws and the method returns an empty
                    // string.
                    RET.Append("<div style='text-align:center'><div style='text-align:left;width:100%'>"
                        + "<div style='font-size:16pt;font-weight:bolder;text-align:center'>儿童基本情况与出勤情况统计表</div><br />"
                        + "<div style='float:left;width:100px;margin-left:20px'>" + y + "年" + m + "月</div>"
                        + "<div style='float:right;width:130px;margin-right:20px'>实际出勤天数：" + node.Attributes["SATD"].Value + "</div></div>");
                    RET.Append("<table id='tabAttendance' class='sgridreporttablebig' style='width:100%;' cellpadding=5>"
                        + "<thead><tr><th rowspan=2>序号</th><th rowspan=2>班级</th><th rowspan=2>总人数</th><th colspan=6>年龄分组</th><th rowspan=2>应出勤<br />人次数</th>"
                        + "<th colspan=6>缺勤人次数</th><th rowspan=2>实出勤<br />人次数</th><th rowspan=2>出勤率</th></tr>"
                        + "<tr><th>1岁</th><th>2岁</th><th>3岁</th><th>4岁</th><th>5岁</th><th>6岁</th><th>病假人次</th><th>病假率</th><th>事假人次</th><th>事假率</th><th>其它人次</th><th>比率</th></tr></thead>");
                    // Three SELECTs are joined with union all. The first gives ordinary class
                    // rows, excluding the GIRL and TOTAL aggregate class ids. The second gives the
                    // GIRL row, whose age counts cover only members with sex '女' across the whole
                    // period. The third gives the TOTAL row, counting every member. The age
                    // buckets are [1,2) through [5,6) plus 6 and over, so members younger than one
                    // are counted in no bucket. Result columns: 1 name, 2 class id, 3 TON, 5–10
                    // age counts, 11 satn, 12–17 leave counts and ratios, 18 aatn, 19 attr.
                    sql = " SELECT attid,classname,classid,TON,CNO,(select count(1) from "
                    + preStrSql + " where age<2 and age>=1 and classid = c.classid and attid=c.attid) as a,(select count(1) from "
                    + preStrSql + " where age<3 and age>=2 and classid = c.classid and attid=c.attid) as b,(select count(1) from "
                    + preStrSql + " where age<4 and age>=3 and classid = c.classid and attid=c.attid) as c,(select count(1) from "
                    + preStrSql + " where age<5 and age>=4 and classid = c.classid and attid=c.attid) as d,(select count(1) from "
                    + preStrSql + " where age<6 and age>=5 and classid = c.classid and attid=c.attid) as e,(select count(1) from "
                    + preStrSql + " where age>=6 and classid = c.classid and attid=c.attid) as f,"
                    + "satn,bj,bj/satn*100,sj,sj/satn*100,qt,qt/satn*100,aatn,attr from " + preStrSql1 + " c where attid='" + safeAID + "' and classid<>c.attid+'GIRL' and classid<>c.attid+'TOTAL' and ton>0 order by CNO union all"
                    + " SELECT attid,classname,classid, TON,CNO,(select count(1) from "
                    + preStrSql + " where age<2 and age>=1 and attid=c.attid and sex='女') as a,(select count(1) from "
                    + preStrSql + " where age<3 and age>=2 and attid=c.attid and sex='女') as b,(select count(1) from "
                    + preStrSql + " where age<4 and age>=3 and attid=c.attid and sex='女') as c,(select count(1) from "
                    + preStrSql + " where age<5 and age>=4 and attid=c.attid and sex='女') as d,(select count(1) from "
                    + preStrSql + " where age<6 and age>=5 and attid=c.attid and sex='女') as e,(select count(1) from "
                    + preStrSql + " where age>=6 and attid=c.attid and sex='女') as f,"
                    + "satn,bj,bj/satn*100,sj,sj/satn*100,qt,qt/satn*100,aatn,attr from " + preStrSql1 + " c where attid='" + safeAID
                    + "'and classid =c.attid+'girl' and ton>0"
                    + " order by CNO"
                    + " union all"
                    + " SELECT attid,classname,classid, TON,cno,(select count(1) from "
                    + preStrSql + " where age<2 and age>=1 and attid=c.attid) as a,(select count(1) from "
                    + preStrSql + " where age<3 and age>=2 and attid=c.attid) as b,(select count(1) from "
                    + preStrSql + " where age<4 and age>=3 and attid=c.attid) as c,(select count(1) from "
                    + preStrSql + " where age<5 and age>=4 and attid=c.attid) as d,(select count(1) from "
                    + preStrSql + " where age<6 and age>=5 and attid=c.attid) as e,(select count(1) from "
                    + preStrSql + " where age>=6 and attid=c.attid) as f,"
                    + "satn,bj,bj/satn*100,sj,sj/satn*100,qt,qt/satn*100,aatn,attr from " + preStrSql1 + " c where attid='" + safeAID
                     + "'and classid =c.attid+'total' and ton>0"
                    + " order by CNO";
                    OleDbDataReader dr = null;
                    sum = 0;
                    // The GIRL and TOTAL rows are buffered separately, so they print after all
                    // class rows whatever order the union returns.
                    StringBuilder strBoyT = new StringBuilder();
                    StringBuilder strGirlT = new StringBuilder();
                    StringBuilder strGirlOrBoy = new StringBuilder();
                    try {
                        dr = AccessSQL.ExecuteReader(sql, out err);
                        while (dr != null && dr.Read()) {
                            strGirlOrBoy = new StringBuilder();
                            // Rows with zero satn are skipped and do not advance sum, so the
                            // serial numbers stay continuous.
                            if (double.Parse(dr["satn"].ToString()) != 0) {

                                // Rows are routed by the upper-case class-id suffix; the suffix
                                // check is case-sensitive.
                                if (dr[2].ToString().EndsWith("GIRL")) {
                                    strGirlOrBoy = strGirlT;
                                }
                                else if (dr[2].ToString().EndsWith("TOTAL")) {
                                    strGirlOrBoy = strBoyT;
                                }
                                else {
                                    strGirlOrBoy = RET;
                                }
                                // The GIRL and TOTAL rows also take serial numbers, in the order
                                // they are read.
                                strGirlOrBoy.Append("<tr><td>" + (sum + 1).ToString() + "</td><td style='white-space:nowrap;text-align:left; '>" + dr[1].ToString() + "</td>" + "<td style='text-align:right;'>" + dr[3].ToString() + "</td>");
                                for (int i = 5; i < 12; i++) {
                                    // Columns 5–11 cover the six age counts plus satn; zeros are
                                    // shown as blank cells.
                                    strGirlOrBoy.Append("<td style='text-align:right;'>" + (dr[i].ToString() == "0" ? "&nbsp;" : dr[i].ToString()) + "</td>");
                                }

                                // Ratios are shown with two decimals. The attendance rate also
                                // drops a trailing ".00", so 95.00 shows as "95" while 95.50 stays
                                // as it is.
                                strGirlOrBoy.Append("<td style='text-align:right;'>" + dr[12].ToString() + "</td>"
                                 + "<td style='text-align:right;'>" + double.Parse(dr[13].ToString()).ToString("F2") + "</td>"
                                + "<td style='text-align:right;'>" + dr[14].ToString() + "</td>"
                                 + "<td style='text-align:right;'>" + double.Parse(dr[15].ToString()).ToString("F2") + "</td>"
                                + "<td style='text-align:right;'>" + dr[16].ToString() + "</td>"
                                 + "<td style='text-align:right;'>" + double.Parse(dr[17].ToString()).ToString("F2") + "</td>"
                                + "<td style='text-align:right;'>" + dr[18].ToString() + "</td>"
                                 + "<td style='text-align:right;'>" + double.Parse(dr[19].ToString()).ToString("F2").Replace(".00", "") + "</td></tr>");

                                sum++;
                            }

                        }

                    } finally {
                        // The reader is closed even when reading throws; the outer catch then
                        // returns an empty string.
                        if (dr != null && !dr.IsClosed) {
                            dr.Close();
                            dr = null;
                        }
                    }
                    // The girl row and then the total row follow the class rows.
                    RET.Append(strGirlT.ToString() + strBoyT.ToString()
                    + "</table></div>");
                    result = "<div>" + RET.ToString() + "</div>";
                }
            }
            catch (Exception e) { result = ""; }
            return result;
        }
        /// <summary>
        /// 出勤统计表
        /// </summary>
        /// <param name="no">第0,1</param>
        /// <param name="title">标题</param>
        /// <param name="y">年份</param>
        /// <param name="m">月份列表</param>
        /// <param name="strPrint">打印项</param>
        /// <param name="isContrast">1比较</param>
        public static string CustomAttendancePrint(string no,string title,string y,string m,string strPrint,string isContrast,string isprint) {
        // A no value of "1" selects the Attendance document; any other value selects NAttendance.
        string preStr =  no == "1" ? "Attendance" : "NAttendance";
        if (DomDataBase.instance().domDB[preStr] == null)
            LoadXmlDom(preStr);
        // An outer table holds the title, and the inner bordered table holds the report grid.
        StringBuilder RET = new StringBuilder("<table style='width:100%;text-align:center' ><tr><td style='font-size:16pt;font-weight:bold:' align='center'>" + title + "</td></tr><tr><td><table border=1 style='width:100%;text-align:center;'  cellspacing=0 cellpadding=5 >");
            try{
                // Print items 1–5 map to num_colname, whose order matches the first five columns
                // of the query below. Items 6–9 are label-only columns.
                string[] num_name = {"在册人数","应出勤天数","应出勤人次数","实出勤人次数","实出勤率(%)","每月每班老师","本学期本班老师人数","本学期每位老师带班人数","每月每位老师带班人数"};
                string[] num_colname = {"TON","SATD","SATN","AATN","ATTR"};
                // Both lists are split on Sp.s2, and every loop below stops at Length-1, so the
                // last element is ignored. For example, "1", s2, "5", s2 splits into ["1","5",""]
                // and uses items 1 and 5.
                string[] num = strPrint.Split(new string[] { Sp.s2 }, StringSplitOptions.None); 
                string[] month = m.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
                RET.Append("<tr><td rowspan=2 align='center' style='height:15px'>班级</td>");
                StringBuilder strBodyFirst = new StringBuilder("<tr>");
                StringBuilder atrSql = new StringBuilder(); 
                for(int i=0;i<month.Length-1;i++){
                    // Pads months to two digits, so "3" becomes "03".
                    month[i] = int.Parse(month[i])>=10?month[i]:"0"+month[i];
                }
                for(int i=0;i<month.Length-1;i++){
                    // Builds the IN list of period keys "At" + year + month; in contrast mode each
                    // month also gets a previous-year key. The trailing comma is removed
                    // afterwards, so an empty month list makes Remove throw, and the catch reports
                    // it.
                    atrSql.Append("'At" + (y ?? string.Empty).Replace("'", "''") + month[i] + "',");
                    if (isContrast == "1") {
                        atrSql.Append("'At" + (int.Parse(y)-1).ToString() + month[i] + "',");
                    }
                }
                atrSql.Remove(atrSql.Length-1,1);
                for(int j=0;j<num.Length-1;j++){
                    // Print items are 1-based; an item outside 1–9 throws on num_name, and the
                    // catch reports it.
                    int numJ =int.Parse(num[j])-1;
                    if (numJ >= 0 && numJ <5)
                    {
                        StringBuilder strBodyContrast = new StringBuilder();
                        // Each data item adds one sub-header cell per month, plus a second set
                        // when contrast is on.
                        for (int i = 0; i < month.Length-1; i++) {
                            strBodyFirst.Append("<td>" + month[i] + "</td>");
                            if (isContrast == "1") {
                                strBodyContrast.Append("<td>" + month[i] + "</td>"); 
                            }
                        }
                        
                    
                        // The rate item spans only the month columns and adds a separate average
                        // column that spans both header rows. Other items span month.Length
                        // columns: the months plus one 合计 column.
                        if (numJ == 4)
                        {   RET.Append("<td align='center' colspan="+(month.Length-1)+">" + num_name[numJ] + "</td>");
                            RET.Append("<td rowspan=2 align='center'>平均出勤率(%)</td>");
                            if (isContrast == "1") {
                                RET.Append("<td align='center' colspan="+(month.Length-1)+">去年" + num_name[numJ] + "</td>");
                                RET.Append("<td rowspan=2 align='center'>去年平均出勤率(%)</td>");
                            }
                        }
                        else
                        {
                            RET.Append("<td align='center' colspan=" + (month.Length) + ">" + num_name[numJ] + "</td>");
                            strBodyFirst.Append("<td align='center'>合计</td>");
                            if (isContrast == "1") {
                                RET.Append("<td align='center' colspan=" + (month.Length) + ">去年" + num_name[numJ] + "</td>");
                                strBodyContrast.Append("<td align='center'>合计</td>");
                            }
                        }
                        // The contrast sub-headers follow the current-year ones, matching the pass
                        // order used in the body.
                        strBodyFirst.Append(strBodyContrast.ToString());
                    }
                    else {

                            // Label-only items take a single cell spanning both header rows.
                            RET.Append("<td align='center' rowspan=2>" + num_name[numJ] + "</td>");
                        
                    }
                }
                strBodyFirst.Append("</tr>");
                RET.Append("</tr>" + strBodyFirst.ToString());
                if (DomDataBase.instance().domDB[ "Class" ] == null)
                    LoadXmlDom( "Class" );
                // One body row is written for each KI node in the Class document, using its NA and
                // ID attributes.
                XmlNodeList dn = ((XmlDocument)DomDataBase.instance().domDB[ "Class" ]).SelectNodes( "//KI" );


                // Sets the number of passes per item: one pass for the given year, or two when
                // contrast is on, with the previous year second.
                int attrContrast = 1;
                string[] attrContrastYear = null;
                if (isContrast == "1") {
                    attrContrast = 2;
                    attrContrastYear = new string[]{y,(int.Parse(y)-1).ToString()}; 
                }else{
                    attrContrastYear = new string[]{y}; 
                }
                string err = "";
                // All periods are fetched in one query and then filtered in memory for each class
                // and month.
                string sql = "select TON,SATD, SATN, AATN, ATTR,ATTID,CLASSID from duty_Class where ATTID IN(" + atrSql.ToString() + ")";
                DataTable dt = AccessSQL.GetTable( sql, out err );
                for ( int i = 0; i < dn.Count; i++ ) {
                    RET.Append("<tr><td align='center' style='white-space:nowrap; ' >" + dn[i].Attributes["NA"].Value + "</td>");
                    for ( int j = 0; j < num.Length -1; j++ ) {
                        int numJ = int.Parse(num[j]) - 1;
                        if(numJ>=0 && numJ<5){
                            for ( int m1 = 0; m1 < attrContrast; m1++ ) {
                                double tmpring = 0;
                                for(int monthIndex=0;monthIndex<month.Length-1;monthIndex++){
                                        string mString = month[monthIndex];
                                        string attr = "At" + attrContrastYear[m1] + mString;
                                        string classid = dn[i].Attributes["ID"].Value;
                                        DataRow[] dr = dt.Select( "ATTID='" + attr + "' and CLASSID='" + classid + "'" );
                                        string rting = "";
                                        if (dr.Length >0){
                                            // ItemArray[numJ] works because the SELECT lists TON,
                                            // SATD, SATN, AATN and ATTR in num_colname order.
                                            rting = dr[0].ItemArray[numJ].ToString();
                                            if(rting!=""){
                                                tmpring += double.Parse(rting);
                                                RET.Append("<td>" + rting + "</td>");
                                            }else{
                                                RET.Append("<td>&nbsp;</td>");
                                            }
                                        }else{
                                            RET.Append("<td>&nbsp;</td>");
                                        }
                                }
                                // The rate average divides by every selected month, blank months
                                // included. For example, 90 and 96 plus one blank month give 186 /
                                // 3 = 62.00. Other items are summed with no decimals.
                                if(num_colname[numJ] == "ATTR"){
                                    RET.Append( "<td>" + (tmpring / (month.Length -1)).ToString("F2") + "</td>");
                                }else{
                                    RET.Append( "<td>" + tmpring.ToString("F0") + "</td>");
                                }
                            }
                        }
                        else {
                                // Label-only items give an empty cell when printing, or a text
                                // input otherwise.
                                if(isprint=="1")RET.Append("<td></td>");
                                else {
                                    RET.Append("<td><input type='text' class='input1' value='' style='width:100%' /></td>");
                                }
                        }
                    }

                    RET.Append("</tr>");
                }
            }catch(Exception e){
                // The encoded message is appended as one red row, and the table is still closed
                // below.
                RET.Append("<tr><td style='text-align:left;color:red;'>" + HttpUtility.HtmlEncode(e.Message) + "</td></tr>");
            }
                RET.Append("</table>");
        return RET.ToString();
    }

    }
}
