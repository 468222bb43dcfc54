/*
 * Builds two printable health-check reports as HTML strings from the medicalrecord rows of one
 * report id. For the age-group statistics, HealthCheckStatisticSql produces one UNION query with a
 * row per age band plus a '合计' total row. Its result, read through an OleDbDataReader, is turned
 * into table rows by HealthCheckStatisticsRows, which sit between HealthCheckStatisticsTitle, the
 * 17-column HealthCheckStatisticsHeader and HealthCheckStatisticsFooter. For the per-class
 * summary, HealthCheckSumReport loads the class list and all detail rows itself, then writes for
 * each class a title, a 19-column header, one row per child, a totals row and a footer. The column
 * counts of each header and its row builders must stay in step.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using System.Net;

namespace Alritia.Sylenex
{
    /// <summary>
    /// JS2CSharp函数
    /// 主要用户桌面系统BS版转数据接口
    /// 不要在其他业务场景中引用这些代码
    /// </summary>
    public static partial class js2cFunctions
    {



        #region 健康检查统计

        /// <summary>
        /// 1-7岁儿童健康检查统计
        /// </summary>
        /// <param name="reportid"></param>
        /// <returns></returns>
        public static string HealthCheckStatisticSql(string reportid)
        {
            StringBuilder sql = new StringBuilder();
            // The id is escaped here for the band rows only; tatalSql is handed the raw reportid
            // because it applies EscapeSqlText itself.
            string safeReportid = EscapeSqlText(reportid);
            //初始年龄值，最后一个比较特殊
            string[] pAge = { "1岁~" ,  "2岁~" ,  "3岁~" ,  "4岁~" ,  "5岁~" ,  "6-7岁" };
            // The loop runs once per entry of pAge, six times, and builds labels and filters from
            // i. Band i covers ages from i+1 up to but not including i+2; for i = 2 the label is
            // '3～' and the filter is age >= 3 and age < 4.
            for (int i = 0, j = pAge.Length; i < j; i++)
            {
                // The last band (i = 5) differs only in its label '6～7' and in not ending with '
                // union '; its filter is still age >= 6 and < 7. The union that joins it to the
                // total row comes from the start of tatalSql's text.
                if (i == j - 1)
                {
                    sql.Append(" SELECT '" + (i + 1) + "～7' AS age, ");
                    // yingcha and shicha are separate subqueries over medicalrecord with the same
                    // id and age band; shicha only counts records where both height and weight are
                    // present.
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "'  and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as yingcha, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and c.height is not null and c.weight is not null  and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + ") as shicha, ");
                    // jianchalv refers to the yingcha and shicha aliases of the same SELECT. With
                    // 18 of 20 checked it yields format(90, '0.0') = '90.0'; a band with no
                    // records gives an empty string, so no division by zero is evaluated.
                    sql.Append(" iif(yingcha<=0, '', format(shicha/yingcha*100, '0.0')) as jianchalv, ");
                    // In Access SQL a true comparison evaluates to -1, so sum over a condition
                    // gives minus the number of matching rows and abs turns it into a count; three
                    // '下' rows sum to -3 and show as 3. Comparisons on NULL are skipped by sum.
                    sql.Append(" abs(sum(a.AGEWE='下')) as 低体重, ");
                    sql.Append(" abs(sum(a.MALNU='发育迟缓')) as 生长迟缓, ");
                    sql.Append(" abs(sum(a.MALNU='消瘦')) as 消瘦, ");
                    sql.Append(" abs(sum(a.MALNU='肥胖')) as 肥胖, ");
                    // 贫血实测 counts rows with any hemoglobin grade; the next two columns split those
                    // by grade, with 中度 and 重度 added together.
                    sql.Append(" abs(sum(a.REHEMATIN is not null)) as 贫血实测, ");
                    sql.Append(" abs(sum(a.REHEMATIN='轻度')) as 轻度贫血, ");
                    sql.Append(" abs(sum(a.REHEMATIN='中度')+sum(a.REHEMATIN='重度')) as 中重贫血, ");
                    // The checked counts for vision, hearing and caries are subqueries with their
                    // own presence tests (REEYE, lis, CAR1 >= 0), while the abnormal counts beside
                    // them come from the aggregated outer rows and, for hearing, from a different
                    // column, LISCHECK.
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and REEYE is not null and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as 视力实查, ");
                    sql.Append(" abs(sum(a.REEYE='低常'))as 视力不良, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and lis is not null and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + ") as 听力实查, ");
                    sql.Append(" abs(sum(a.LISCHECK=2)) as 听力异常, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and c.CAR1 >= 0 and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as 龋齿实查, ");
                    sql.Append(" abs(sum(a.CAR1 > 0)) as 龋齿人数 ");
                    sql.Append(" FROM medicalrecord a ");
                    // The outer WHERE limits the aggregated rows to the same id and age band the
                    // subqueries use.
                    sql.Append(" WHERE (((a.Medicalid)='" + safeReportid + "') AND ((a.AGE)>=" + (i + 1) + " And (a.AGE)<" + (i + 2) + "))");
                }
                else
                {
                    // Same 17 columns, in the same order, as the last band;
                    // HealthCheckStatisticsRows reads them by position and the header labels them
                    // in this order.
                    sql.Append("SELECT '" + (i + 1) + "～' AS age, ");
                    sql.Append("(select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "'  and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as yingcha, ");
                    sql.Append("(select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and c.height is not null and c.weight is not null  and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + ") as shicha, ");
                    sql.Append(" iif(yingcha<=0, '', format(shicha/yingcha*100, '0.0')) as jianchalv, ");
                    sql.Append(" abs(sum(a.AGEWE='下')) as 低体重, ");
                    sql.Append(" abs(sum(a.MALNU='发育迟缓')) as 生长迟缓, ");
                    sql.Append(" abs(sum(a.MALNU='消瘦')) as 消瘦, ");
                    sql.Append(" abs(sum(a.MALNU='肥胖')) as 肥胖, ");
                    sql.Append(" abs(sum(a.REHEMATIN is not null)) as 贫血实测, ");
                    sql.Append(" abs(sum(a.REHEMATIN='轻度')) as 轻度贫血, ");
                    sql.Append(" abs(sum(a.REHEMATIN='中度')+sum(a.REHEMATIN='重度')) as 中重贫血, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and REEYE is not null and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as 视力实查, ");
                    sql.Append(" abs(sum(a.REEYE='低常'))as 视力不良, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and lis is not null and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + ") as 听力实查, ");
                    sql.Append(" abs(sum(a.LISCHECK=2)) as 听力异常, ");
                    sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + safeReportid + "' and c.CAR1 >= 0 and c.age >= " + (i + 1) + " and c.age < " + (i + 2) + " ) as 龋齿实查, ");
                    sql.Append(" abs(sum(a.CAR1 > 0)) as 龋齿人数 ");
                    sql.Append(" FROM medicalrecord a ");
                    sql.Append(" WHERE (((a.Medicalid)='" + safeReportid + "') AND ((a.AGE)>=" + (i + 1) + " And (a.AGE)<" + (i + 2) + "))");
                    // Each band except the last ends with ' union ' so the pieces concatenate into
                    // one statement; UNION rather than UNION ALL drops identical rows.
                    sql.Append(" union ");
                }
            }
            //合计行
            sql.Append(tatalSql(reportid));
            return sql.ToString();
        }

        /// <summary>
        /// 1-7岁健康检查统计，合计
        /// </summary>
        /// <returns></returns>
        public static string tatalSql(string reportid)
        {
            // Produces the '合计' row; its text starts with ' union ', so it is only valid when
            // appended after a preceding SELECT, as HealthCheckStatisticSql does.
            StringBuilder sql = new StringBuilder();
            reportid = EscapeSqlText(reportid);
            sql.Append(" union ");
            sql.Append("SELECT '合计' AS age, ");
            // In the total row the yingcha, shicha and checked counts have no age filter and cover
            // every record of the id, whereas the flag sums are taken over rows with AGE > 0 only,
            // per the WHERE below.
            sql.Append("(select count(pid) from medicalrecord c where c.medicalid = '" + reportid + "' ) as yingcha, ");
            sql.Append("(select count(pid) from medicalrecord c where c.medicalid = '" + reportid + "' and c.height is not null and c.weight is not null ) as shicha, ");
            sql.Append(" iif(yingcha<=0, '', format(shicha/yingcha*100, '0.0')) as jianchalv, ");
            sql.Append(" abs(sum(a.AGEWE='下')) as 低体重, ");
            sql.Append(" abs(sum(a.MALNU='发育迟缓')) as 生长迟缓, ");
            sql.Append(" abs(sum(a.MALNU='消瘦')) as 消瘦, ");
            sql.Append(" abs(sum(a.MALNU='肥胖')) as 肥胖, ");
            sql.Append(" abs(sum(a.REHEMATIN is not null)) as 贫血实测, ");
            sql.Append(" abs(sum(a.REHEMATIN='轻度')) as 轻度贫血, ");
            sql.Append(" abs(sum(a.REHEMATIN='中度')+sum(a.REHEMATIN='重度')) as 中重贫血, ");
            sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + reportid + "' and REEYE is not null ) as 视力实查, ");
            sql.Append(" abs(sum(a.REEYE='低常'))as 视力不良, ");
            sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + reportid + "' and lis is not null ) as 听力实查, ");
            sql.Append(" abs(sum(a.LISCHECK=2)) as 听力异常, ");
            sql.Append(" (select count(pid) from medicalrecord c where c.medicalid = '" + reportid + "' and c.CAR1 >= 0 ) as 龋齿实查, ");
            sql.Append(" abs(sum(a.CAR1 > 0)) as 龋齿人数 ");
            sql.Append(" FROM medicalrecord a ");
            sql.Append(" WHERE (a.Medicalid)='" + reportid + "' and (a.AGE)>0 ");
            return sql.ToString();
        }



        /// <summary>
        /// 1-7岁健康检查统计:链接部分
        /// </summary>
        /// <param name="regionName">区县名</param>
        /// <param name="schoolname">学校名</param>
        /// <param name="startdate">起始日期</param>
        /// <param name="enddate">截至日期</param>
        /// <returns>所有表头</returns>
        public static string HealthCheckStatisticsTitle(string regionName, string schoolname, string startdate, string enddate)
        {
            // Starts with a forced page break so the table begins on a new printed page; all four
            // caller-supplied values are HTML-encoded before insertion.
            StringBuilder titleText = new StringBuilder();
            //分页
            titleText.Append("<p style='page-break-before: always;'>&nbsp;</p>");
            //大标题
            titleText.Append("<div style='width: 92%; font: normal normal bold 20pt 宋体;'>");
            titleText.Append("<span style=' font-size: 20pt;'>表2-2</span> <span style=' font-size: 20pt;'>" + WebUtility.HtmlEncode(regionName) + " 托幼机构儿童健康检查统计分析表</span>");
            titleText.Append("<div style='float: left; font-size: 12pt; margin: 10 0 5 10;'>");
            titleText.Append("托幼园所：<label style='text-decoration: underline;font-size: 12pt;'>" + WebUtility.HtmlEncode(schoolname)	+ "</label></div>");
            titleText.Append("<div style='float: right; font-size: 12pt; margin: 10 0 5 10;'>体检日期：" + WebUtility.HtmlEncode(startdate) + " 至 " + WebUtility.HtmlEncode(enddate) + "</div></div>");
            return titleText.ToString();
        }

        /// <summary>
        /// 1-7岁健康检查统计:链接部分
        /// </summary>
        /// <returns>所有表头</returns>
        public static string HealthCheckStatisticsHeader()
        {
            // Two header rows spanning 17 columns: four columns spanning both rows, then groups of
            // 4, 3, 2, 2 and 2 whose sub-headings form the second row. This order matches the
            // SELECT column order of HealthCheckStatisticSql.
            StringBuilder headerText = new StringBuilder();
            headerText.Append("<thead><tr><th style='width: 60px;' rowspan='2'>年龄组</th>");
            headerText.Append("<th rowspan='2'> 在测人数</th>");
            headerText.Append("<th rowspan='2'>体检人数</th>");
            headerText.Append("<th rowspan='2'>体检率（%）</th>");
            headerText.Append("<th colspan='4'>体格评价（人数</th>");
            headerText.Append("<th colspan='3'>血红蛋白</th>");
            headerText.Append("<th colspan='2'>视力</th>");
            headerText.Append("<th colspan='2'>听力</th>");
            headerText.Append("<th colspan='2'>龋齿</th>");
            headerText.Append("</tr><tr>");
            headerText.Append("<th>低体重</th>");
            headerText.Append("<th>生长迟缓</th>");
            headerText.Append("<th>消瘦</th>");
            headerText.Append("<th>肥胖</th>");
            headerText.Append("<th>检测人数</th>");
            headerText.Append("<th> 轻度贫血人数</th>");
            headerText.Append("<th>中重度贫血人数 </th>");
            headerText.Append("<th>检测人数</th>");
            headerText.Append("<th> 视力不良人数</th>");
            headerText.Append("<th>检测人数</th>");
            headerText.Append("<th>听力异常人数</th>");
            headerText.Append("<th> 检测人数</th>");
            headerText.Append("<th> 患龋齿人数</th>");
            headerText.Append("</tr></thead>");
            return headerText.ToString();
        }



        /// <summary>
        /// 7岁健康检查统计:行部分
        /// </summary>
        /// <param name="dr"></param>
        /// <returns>所有行</returns>
        public static string HealthCheckStatisticsRows(OleDbDataReader dr)
        {
            //边框
            string borderText = "border-left: 1px solid Black; border-top: 1px solid Black;";
            //行高
            string rowHeight = "height:36px;";
            StringBuilder rowsText = new StringBuilder();
            rowsText.Append(" <tbody>");
            // i counts the rows already emitted, so i + 1 is the age expected next; when a row's
            // starting age is larger, blank rows are inserted for the skipped ages. A null reader
            // yields an empty tbody.
            int i = 0;
            while (dr != null && dr.Read())
            {
                //得到当前行的第一个字段累加值
                int ii = 0;
                //dr[0]是字符串，如‘1～’
                string countNowText = dr[0].ToString();
                // The number before '～' is the band's starting age: '1～' gives 1 and '6～7' gives
                // 6. For '合计' the parse fails and ii stays 0, so gap is negative and no filler
                // rows are added.
                int.TryParse(countNowText.Split('～')[0].ToString(), out ii);
                //只有实际值的个数和累加值相同时才直接添加行
                // 不同时：要使用for循环填充空行
                int gap = ii - (i + 1);
                if (gap > 0)
                {
                    List<string> txtList = new List<string>();
                    for (int k = 0; k < gap; k++)
                    {
                        txtList.Add((i + 1) + "～");
                        i = (i + 1);
                    }
                    rowsText.Append(AddHealthCheckStatisticsEmptyRows(gap, txtList));
                }
                rowsText.Append("<tr>");
                // Reads exactly 17 fields by position, matching the query and header. A NULL or
                // empty value shows as 0 and any other value is HTML-encoded; only the first cell
                // is left-aligned and only the 17th gets a right border to close the table edge.
                for (int j = 0; j < 17; j++)
                {
                    //第一行左对齐，最后一行右填充一个边框
                    if (j == 0)
                    {
                        rowsText.Append("<td style='" + rowHeight + "text-align: left;" + borderText + "'>" + (dr[j] == System.DBNull.Value || dr[j].ToString() == "" ? "0" : WebUtility.HtmlEncode(dr[j].ToString())) + "</td>");
                    }
                    else if (j == 16)
                    {
                        rowsText.Append("<td style='" + rowHeight + "text-align: right; border-right: 1px solid Black;" + borderText + "'>" + (dr[j] == System.DBNull.Value || dr[j].ToString() == "" ? "0" : WebUtility.HtmlEncode(dr[j].ToString())) + "</td>");
                    }
                    else
                    {
                        rowsText.Append("<td style='" + rowHeight + "text-align: right;" + borderText + "'>" + (dr[j] == System.DBNull.Value || dr[j].ToString() == "" ? "0" : WebUtility.HtmlEncode(dr[j].ToString())) + "</td>");
                    }
                }
                i = (i + 1);
                rowsText.Append("</tr>");
            }
            rowsText.Append("</tbody>");
            return rowsText.ToString();
        }

        /// <summary>
        /// 行之间有缺失的行，用空行填充,入口参数：缺失的行数, 区间值集合
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="list"></param>
        /// <returns>填充行</returns>
        public static string AddHealthCheckStatisticsEmptyRows(int rows, List<string> list)
        {
            // list must hold at least rows labels: label k becomes the first cell of the k-th
            // blank row, and an index past the end of the list throws ArgumentOutOfRangeException.
            StringBuilder res = new StringBuilder();
            for (int k = 0; k < rows; k++)
            {
                res.Append("<tr>");
                res.Append(HealthCheckStatisticsEmptyRows(list[k]));
                res.Append("</tr>");
            }
            return res.ToString();
        }

        /// <summary>
        /// 生成一个空行
        /// </summary>
        /// <param name="ageText"></param>
        /// <returns></returns>
        public static string HealthCheckStatisticsEmptyRows(string ageText)
        {
            //边框
            string borderText = "border-left: 1px solid Black; border-top: 1px solid Black;";
            //行高
            string rowHeight = "height:36px;";
            // Returns only the 17 cells, without tr tags, which AddHealthCheckStatisticsEmptyRows
            // adds; the age label is inserted as given and every other cell shows 0.
            StringBuilder rowsText = new StringBuilder();
            for (int k = 0; k < 17; k++)
            {
                if (k == 0)
                {
                    rowsText.Append("<td style='" + rowHeight + "text-align: left;" + borderText + "'>" + ageText + "</td>");
                }
                else
                {
                    rowsText.Append("<td style='" + rowHeight + "text-align: right;" + borderText + "'>0</td>");
                }
            }

            return rowsText.ToString();
        }

        /// <summary>
        /// 1-7岁健康检查统计：尾部文本 - 备注
        /// </summary>
        /// <returns></returns>
        public static string HealthCheckStatisticsFooter()
        {
            // Fixed note text giving the formulas for examination rate and prevalence; it takes no
            // data.
            StringBuilder footerText = new StringBuilder();
            footerText.Append("<div style='text-align:left;margin-left:10px;'>"); //备注文本字体整体靠左
            footerText.Append("<p ><span > 备注：&nbsp;1.体检率=（体检人数/在册人数）×100%；</span></p>");
            footerText.Append("<p ><span >&nbsp;&nbsp;&nbsp;&nbsp;2.某病患病率=（某病患病人数/检查人数）×100%。</span></p>");
            footerText.Append("</div>");
            return footerText.ToString();
        }


        #endregion

        #region 汇总表

        /// <summary>
        /// 汇总表整体框架
        /// </summary>
        /// <param name="reportid"></param>
        /// <returns></returns>
        public static string HealthCheckSumReport(string reportid)
        {
            // Any exception inside the try, including a null map from getClassByReport, discards
            // everything built so far and makes the method return an empty string.
            StringBuilder innerHTML = new StringBuilder();
            try
            {
                string schoolname = string.Empty;
                string bname = string.Empty;
                string ycrs = string.Empty;
                string scrs = string.Empty;
                string anemiaPeople = string.Empty;
                string nutritionPeople = string.Empty;
                string cariesPeople = string.Empty;
                string fatPeople = string.Empty;
                // comment is never assigned, so every footer receives an empty string for it.
                string comment = string.Empty;
                string errMessage;
                //map<classId, className>
                schoolname = GetSchoolName();
                Hashtable classMap = getClassByReport(reportid);
                // Keys are copied into an ArrayList and sorted so classes print in key order;
                // enumerating the Hashtable directly would give no defined order.
                ArrayList classMapKeys = new ArrayList(classMap.Keys);
                classMapKeys.Sort();
                // All records of the report are loaded once into dt and then filtered per class in
                // memory with DataTable.Select.
                string sql = HealthCheckSumSql(reportid);
                DataTable dt = AccessSQL.GetTable(sql, out errMessage);
                //对应当前班级中所有记录的DataRow数据
                foreach (string key in classMapKeys)
                {
                    // The foreach casts each key to string, so a non-string bid throws and ends in
                    // the catch. arrdr's length is the expected count; the checked count only
                    // includes rows with nonzero weight and height.
                    DataRow[] arrdr = dt.Select(" bid='" + key + "' ");
                    int ycc = arrdr.Length;
                    ycrs = ycc.ToString();
                    int scc = dt.Select(" bid='" + key + "' and  weight<>0 and height<>0 ").Length;
                    scrs = scc.ToString();

                    bname = classMap[key].ToString();
                    // Per class the output is title, then a table of header, child rows and totals
                    // row, then footer; each title begins with a page break, so each class starts
                    // on its own page.
                    innerHTML.Append(HealthCheckSumTitle(schoolname, bname, ycrs, scrs));
                    innerHTML.Append("<table border='0' cellpadding='3' cellspacing='0' style='clear: both;    margin: 0px auto; border: 1px solid Black;font-size: 11pt; font-family: 宋体; width: 97%;'>");
                    innerHTML.Append(HealthCheckSumHeader());
                    innerHTML.Append(HealthCheckSumRows(arrdr));
                    innerHTML.Append(HealthCheckSumTotalRows(dt, key));
                    innerHTML.Append("</table>");
                    //prevalence
                    int dtnum = dt.Select(" bid='" + key + "' and( REHEMATIN='轻度' or REHEMATIN='中度' or REHEMATIN='重度') ").Length;
                    anemiaPeople = dtnum.ToString();
                    int pnum = dt.Select(" bid='" + key + "' and( MALNU<>'正常' and MALNU <>'' and MALNU is not null) ").Length;
                    nutritionPeople = pnum.ToString();
                    int pnum2 = dt.Select(" bid='" + key + "' and CAR1 > 0 ").Length;
                    cariesPeople = pnum2.ToString();
                    //肥胖
                    int pnum3 = dt.Select(" bid='" + key + "' and HEWE='上' ").Length;
                    fatPeople = pnum3.ToString();
                    //预留字段
                    innerHTML.Append(HealthCheckSumFooter(bname, anemiaPeople, nutritionPeople, cariesPeople, fatPeople, comment));
                }
            }
            catch (Exception)
            {
                return "";
            }

            return innerHTML.ToString();
        }

        /// <summary>
        /// 根据体检编号查询各个班级
        /// </summary>
        /// <param name="reportid"></param>
        /// <returns></returns>
        public static Hashtable getClassByReport(string reportid)
        {
            // Maps each bid to its bname from the grouped rows; if one bid appears with several
            // names, the later row overwrites the earlier. A null reader gives an empty map, a
            // thrown exception gives null, and the reader is closed in finally in every case.
            Hashtable classIdName = new Hashtable();
            OleDbDataReader dr = null;
            string sql = " select bid,bname from medicalrecord where medicalid='" + EscapeSqlText(reportid) + "' group by bid,bname";
            string errMessage = "";
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out errMessage);
                while (dr != null && dr.Read())
                {
                    classIdName[dr[0]] = dr[1];
                }
                return classIdName;
            }
            catch (Exception)
            {
                return null;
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

        /// <summary>
        /// 汇总表头部文本
        /// </summary>
        /// <param name="schoolName"></param>
        /// <param name="className"></param>
        /// <param name="ycrs">应查人数</param>
        /// <param name="scrs">实查人数</param>
        /// <returns></returns>
        public static string HealthCheckSumTitle(string schoolName, string className, string ycrs, string scrs)
        {
            // Each class title starts with a page break; school, class and the two counts are
            // HTML-encoded, and a fixed legend of numbered conditions follows the heading.
            StringBuilder titleText = new StringBuilder();
            titleText.Append("<p style='page-break-before: always;'> &nbsp;</p>");
            titleText.Append("<div style='width: 97%; font: normal normal bold 20pt 宋体;'>");
            titleText.Append("<span style='margin: 10px; font-size: 20pt;'>表2—5</span> <span style=' font-size: 20pt;'>托幼机构儿童健康检查汇总表</span>");
            titleText.Append("<div style='float: left; font-size: 12pt; margin: 10 0 5 10;'> 托幼园所：<label style=' font-size:12pt;'>" + WebUtility.HtmlEncode(schoolName) + "</label> </div>");
            titleText.Append("<div style='float: left; font-size: 12pt; margin: 10 50 5 10;'> 班级：<label style=' font-size:12pt;'>" + WebUtility.HtmlEncode(className) + "</label></div>");
            titleText.Append("<div style='float: left; font-size: 12pt; margin: 10 50 5 10;'>应查人数：<label style='font-size:12pt;'>" + WebUtility.HtmlEncode(ycrs) + "</label></div>");
            titleText.Append("<div style='float: left; font-size: 12pt; margin: 10 0 5 10;'> 实查人数：<label style='font-size:12pt;'>" + WebUtility.HtmlEncode(scrs) + "</label></div>");
            titleText.Append("</div>");
            titleText.Append("<div style='width: 97%; font: normal normal  10pt 宋体; text-align:left; margin-top:5px;'> 备注：①贫血 ②营养不良 ③龋齿 ④肥胖 ⑤心脏杂音 ⑥扁桃体肥大 ⑦鸡胸及肋缘外翻 ⑧沙眼及结膜炎 ⑨其它</div>");
            return titleText.ToString();
        }

        /// <summary>
        /// 汇总表头部分
        /// </summary>
        /// <returns>表头</returns>
        public static string HealthCheckSumHeader()
        {
            // Two header rows covering 19 columns: six single columns, six weight grades, six
            // height grades and a remark column. The grade sub-columns run 下, 中下, 中-, 中+, 中上, 上,
            // the order HealthCheckSumAddColMark writes its cells in.
            StringBuilder result = new StringBuilder();
            result.Append(" <thead><tr>");
            result.Append("<th style='border-left: 1px solid Black;' rowspan='2'>姓名</th>");
            result.Append("<th rowspan='2' style='border-left: 1px solid Black;'>性别</th>");
            result.Append("<th rowspan='2' style='border-left: 1px solid Black;'>年龄</th>");
            result.Append("<th rowspan='2'style='border-left: 1px solid Black;'>体重(kg)</th>");
            result.Append("<th rowspan='2'style='border-left: 1px solid Black;'>身高(cm)</th>");
            result.Append("<th rowspan='2'style='border-left: 1px solid Black;'>血色素</th>");
            result.Append("<th colspan='6' style='border-left: 1px solid Black;'>体重评价</th>");
            result.Append("<th colspan='6' style='border-left: 1px solid Black;'>身高评价</th>");
            result.Append("<th rowspan='2' style='border-left: 1px solid Black;'>备注</th>");
            result.Append("</tr>");
            result.Append("<tr>");
            result.Append(" <th style='border-left: 1px solid Black;  border-top: 1px solid Black;'>下</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'>中下</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'><span>中</span> <span  style=' font-family:宋体; font-weight:bold;  vertical-align:super; '>－</span></th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'><span>中</span> <span  style=' font-family:宋体; font-weight:bold;  vertical-align:super; '>+</span></th>");
            result.Append(" <th style='border-left: 1px solid Black; border-top: 1px solid Black;'>中上</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'>上</th>");
            result.Append("<th style='border-left: 1px solid Black;  border-top: 1px solid Black;'>下</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'>中下</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'><span>中</span> <span  style=' font-family:宋体; font-weight:bold;  vertical-align:super; '>－</span></th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'><span>中</span> <span  style=' font-family:宋体; font-weight:bold;  vertical-align:super; '>+</span></th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'>中上</th>");
            result.Append("<th style='border-left: 1px solid Black; border-top: 1px solid Black;'>上</th>");
            result.Append("</tr></thead>");
            return result.ToString();
        }

        /// <summary>
        /// 汇总表数据行
        /// </summary>
        /// <param name="arrdr"></param>
        public static string HealthCheckSumRows(DataRow[] arrdr)
        {
            //边框
            string borderText = "border-left: 1px solid Black; border-top: 1px solid Black;";
            DataRow dr = null;
            StringBuilder res = new StringBuilder();
            res.Append(" <tbody>");
            for (int j = 0; j < arrdr.Length; j++)
            {
                dr = arrdr[j];
                res.Append("<tr>");
                // Nine fields per row produce 19 cells: fields 6 and 7 each expand into six grade
                // cells through HealthCheckSumAddColMark, and the other seven give one cell each,
                // with NULL or empty shown as a nonbreaking space.
                for (int i = 0; i < 9; i++)
                {
                    if (i == 6 || i == 7)
                    {
                        // A NULL grade becomes an empty string, which matches no grade, so all six
                        // cells stay blank.
                        res.Append(HealthCheckSumAddColMark(dr[i] == System.DBNull.Value ? "" : dr[i].ToString()));

                    }
                    else if (i == 0)
                    {
                        res.Append("<td style='text-align: left;" + borderText + "'>" + (dr[i] == System.DBNull.Value || dr[i].ToString() == "" ? "&nbsp;" : WebUtility.HtmlEncode(dr[i].ToString())) + "</td>");
                    }
                    else if (i == 16)
                    {
                        res.Append("<td style='text-align: right; border-right: 1px solid Black;" + borderText + "'>" + (dr[i] == System.DBNull.Value || dr[i].ToString() == "" ? "&nbsp;" : WebUtility.HtmlEncode(dr[i].ToString())) + "</td>");
                    }
                    else
                    {
                        res.Append("<td style='text-align: right;" + borderText + "'>" + (dr[i] == System.DBNull.Value || dr[i].ToString() == "" ? "&nbsp;" : WebUtility.HtmlEncode(dr[i].ToString())) + "</td>");
                    }
                }
                res.Append("</tr>");
            }
            res.Append(" </tbody>");
            return res.ToString();
        }

        /// <summary>
        /// 汇总表尾数据行:汇总部分
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="classid"></param>
        /// <returns></returns>
        public static string HealthCheckSumTotalRows(DataTable dt, string classid)
        {
            // Counts, for one class, how many rows carry each weight grade (agewe, keys prefixed
            // 'w') and each height grade (agehe, prefixed 'h'), stored as strings; a class with
            // two agewe '中+' rows gives totalMap["w中+"] = "2". The grade spellings match those
            // HealthCheckSumAddColMark compares against.
            Hashtable totalMap = new Hashtable();
            totalMap["w下"] = dt.Select(" bid='" + classid + "' and agewe='下'").Length.ToString();
            totalMap["w中下"] = dt.Select(" bid='" + classid + "' and agewe='中下'").Length.ToString();
            totalMap["w中-"] = dt.Select(" bid='" + classid + "' and agewe='中-'").Length.ToString();
            totalMap["w中+"] = dt.Select(" bid='" + classid + "' and agewe='中+'").Length.ToString();
            totalMap["w中上"] = dt.Select(" bid='" + classid + "' and agewe='中上'").Length.ToString();
            totalMap["w上"] = dt.Select(" bid='" + classid + "' and agewe='上'").Length.ToString();

            totalMap["h下"] = dt.Select(" bid='" + classid + "' and agehe='下'").Length.ToString();
            totalMap["h中下"] = dt.Select(" bid='" + classid + "' and agehe='中下'").Length.ToString();
            totalMap["h中-"] = dt.Select(" bid='" + classid + "' and agehe='中-'").Length.ToString();
            totalMap["h中+"] = dt.Select(" bid='" + classid + "' and agehe='中+'").Length.ToString();
            totalMap["h中上"] = dt.Select(" bid='" + classid + "' and agehe='中上'").Length.ToString();
            totalMap["h上"] = dt.Select(" bid='" + classid + "' and agehe='上'").Length.ToString();


            //边框
            string borderText = "border-left: 1px solid Black; border-top: 1px solid Black;";
            StringBuilder resHTML = new StringBuilder();

            resHTML.Append("<tr>");
            // Follows the nine-field layout of HealthCheckSumRows so the totals line up under the
            // header: field 0 holds the label 汇总, fields 6 and 7 are built by
            // HealthCheckSumAddTotalColMark from the 'w' and 'h' entries, and the rest are blank.
            for (int i = 0; i < 9; i++)
            {
                if (i == 6)
                {
                    resHTML.Append(HealthCheckSumAddTotalColMark(totalMap, "w"));
                }
                else if (i == 7)
                {
                    resHTML.Append(HealthCheckSumAddTotalColMark(totalMap, "h"));
                }
                else if (i == 0)
                {
                    resHTML.Append("<td style='text-align: left;" + borderText + "'>汇总</td>");
                }
                else if (i == 16)
                {
                    resHTML.Append("<td style='text-align: right; border-right: 1px solid Black;" + borderText + "'>&nbsp;</td>");
                }
                else
                {
                    resHTML.Append("<td style='text-align: right;" + borderText + "'>&nbsp;</td>");
                }
            }
            resHTML.Append("</tr>");
            return resHTML.ToString();
        }



        /// <summary>
        /// 根据评价值添加体重评价和身高评价的符号 ‘√’
        /// </summary>
        /// <param name="value">评价值</param>
        /// <returns></returns>
        public static string HealthCheckSumAddColMark(string value)
        {

            // Emits six cells in header order with a check mark in the one whose grade equals
            // value exactly; a value matching none leaves all six blank. For example, '中上' marks
            // only the fifth cell.
            StringBuilder resHTML = new StringBuilder();
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "下") ? "&nbsp;" : "√") + "</td>");
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "中下") ? "&nbsp;" : "√") + "</td>");
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "中-") ? "&nbsp;" : "√") + "</td>");
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "中+") ? "&nbsp;" : "√") + "</td>");
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "中上") ? "&nbsp;" : "√") + "</td>");
            resHTML.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" + ((value != "上") ? "&nbsp;" : "√") + "</td>");
            return resHTML.ToString();
        }


        #endregion
    }
}
