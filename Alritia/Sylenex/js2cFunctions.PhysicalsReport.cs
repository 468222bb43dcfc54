/*
 * Builds one HTML string with six tables of children's fitness-test results for a single test
 * batch, all read from the physicalrecord table through AccessSQL.ExecuteReader. Each table gets
 * its own StringBuilder and follows the same steps. A header block comes first. Then, for each
 * group, a SQL template's {0}/{1} placeholders get that group's filter, one result row is read,
 * and each field becomes a cell. A final 合计 row runs the same template with empty filters. The
 * class tables come from GetRecordClasses and repeat their header every rowNum rows, while the age
 * tables use eight fixed bands and have no page breaks. The sections are then joined in order with
 * Sp.s2 between them.
 */
namespace Alritia.Sylenex
{
    using System;
    using System.Data.OleDb;
    using System.Text;

    /// <summary>
    /// 体格检测报表
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Returns the whole report HTML. strPhysicalid selects the records and niandu is only
        /// printed in the headings. rownum sets how many rows a class table puts on one page. Among
        /// the six query loops, only the first passes a failure on to the caller; the later loops
        /// discard exceptions, which can leave those tables cut short.
        /// </summary>
        public static string CreatePhysicals(string strPhysicalid, string niandu, string rownum)
        {
            OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection());
            conn.Open();

            // The first section starts with a page break and a -30px top margin unless this
            // returns "5_13"; every later section always starts with a page break.
            string sjd = GetFrameNO();
            OleDbCommand cmd1 = conn.CreateCommand();
            // One reader variable is shared by all six loops. Each loop closes it after every row,
            // and each finally closes it again if an exception left it open.
            OleDbDataReader dr = null;
            string errmsg;

            // An empty string means 12 rows per page. A null or non-numeric value makes int.Parse
            // throw before anything is built. "0" makes the first loop's i % rowNum throw
            // DivideByZeroException at i = 0, which that loop's catch rethrows.
            int rowNum = rownum == "" ? 12 : int.Parse(rownum);

            // Single quotes are doubled so the id can sit inside the '...' literals of the SQL
            // templates. A null id stays null and concatenates as an empty string.
            string physicalId = strPhysicalid == null ? null : strPhysicalid.Replace("'", "''");

            // Each entry is read as [0] = the class id matched against the bid column and [1] =
            // the name shown in the first cell. This call receives the unescaped id.
            string[][] RecordClasses = GetRecordClasses(strPhysicalid, 0);

            // ClassName has one extra slot for the total row. BigClassID has no such slot, because
            // the total row never reads an id. An empty class list still produces the single 合计
            // row.
            string[] ClassName = new string[RecordClasses.Length + 1];
            string[] BigClassID = new string[RecordClasses.Length];

            for (int nn = 0; nn < RecordClasses.Length; nn++)
            {
                ClassName[nn] = RecordClasses[nn][1];
                BigClassID[nn] = RecordClasses[nn][0];
            }

            // Sets the height of each data row; the first header cell spans both header rows, so
            // it gets twice this (72px).
            int height = 36;

            string rowSty = "height:" + height + "px;";

            StringBuilder sb = new StringBuilder();

            // Page heading with the title, the school name from GetSchoolName and the year text.
            // The outer div stays open until the table is closed.
            StringBuilder s1 = new StringBuilder("<div style='width:100%;text-align:center;'>" + (sjd != "5_13" ? "<p style='page-break-before:always;'>&nbsp;</p>" : string.Empty) + "<div style='width:92%;" + ReportHeadFontStyle + (sjd != "5_13" ? "margin-top:-30px" : string.Empty) + "'><br /><br />儿童体质测评分统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            // The layout is 3 leading columns plus 4 tests × 5 score bands = 23 columns. This
            // matches each row's name cell plus the 22 fields returned by sql.
            s1.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='6' >" +
               "<thead>" +
               "<tr>" +
               "<th rowspan='2' style='height:" + (height * 2) + "px;'>班级</th>" +
               "<th rowspan='2' >应测<br />人数</th>" +
               "<th rowspan='2' >实测<br />人数</th>" +

               "<th colspan='5'>网球掷远</th>" +
               "<th colspan='5'>双脚持续跳</th>" +
               "<th colspan='5'>坐位体前屈</th>" +
               "<th colspan='5'>走平衡木</th>" +
               "</tr>" +
               "<tr>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "</tr>" +
               "</thead>");

            sb.Append(s1.ToString());

            // Filled after the loop above because that loop only covers the RecordClasses slots.
            ClassName[ClassName.Length - 1] = "合计";

            // {0} goes into both count subqueries (alias c) and {1} into the outer where (alias
            // a), so the same group filter reaches all three. The fields are: all records of the
            // batch, records with one of the four levels, then 20 band counts. abs(sum(cond))
            // counts matching rows because Access evaluates a true comparison to -1, so three rows
            // with SSOFTBALL=5 sum to -3 and abs gives 3.
            string sql = "select (select count(pid) from physicalrecord c where c.physicalid = '" + physicalId + "' {0}),(select count(pid) from physicalrecord c where c.physicalid = '" + physicalId + "' and c.[level] in ('优秀级', '良好级','及格级','不及格') {0}) as shicha,abs(sum(a.SSOFTBALL=5)), abs(sum(a.SSOFTBALL=4)), abs(sum(a.SSOFTBALL=3)), abs(sum(a.SSOFTBALL=2)), abs(sum(a.SSOFTBALL=1)),abs(sum(a.SDJUMP=5)), abs(sum(a.SDJUMP=4)), abs(sum(a.SDJUMP=3)), abs(sum(a.SDJUMP=2)), abs(sum(a.SDJUMP=1)),abs(sum(a.SANTE=5)), abs(sum(a.SANTE=4)), abs(sum(a.SANTE=3)), abs(sum(a.SANTE=2)), abs(sum(a.SANTE=1)),abs(sum(a.SBALANCEBEAM=5)), abs(sum(a.SBALANCEBEAM=4)), abs(sum(a.SBALANCEBEAM=3)), abs(sum(a.SBALANCEBEAM=2)), abs(sum(a.SBALANCEBEAM=1)) from physicalrecord a where a.physicalid='" + physicalId + "' and a.[level] in ('优秀级', '良好级','及格级','不及格') {1} ";

            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    // Starts a new page before every rowNum-th row; i != 0 keeps a break off the
                    // first row. With rowNum 12 and 15 classes (16 rows with the total), rows 0–11
                    // land on page one and rows 12–15 on page two under a repeated header.
                    if (i % rowNum == 0 && i != 0)
                    {
                        // Closes the current table and wrapper, then opens a new page with the
                        // same heading and column header as the first page, but always with a page
                        // break.
                        sb.Append("</table></div>" +
                            "<div style='width:100%;text-align:center;'>" +
                            "<p style='page-break-before:always;'>&nbsp;</p>" +
                            "<div style='width:92%;" + ReportHeadFontStyle + "margin-top:-30px;'><br /><br />儿童体质测评分统计表<br /><br /><div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>" +
                            "<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='6' >" +
                              "<thead>" +
                                 "<tr>" +
                                      "<th rowspan='2' style='height:" + (height * 2) + "px;'>班级</th>" +
                                      "<th rowspan='2' >应测<br />人数</th>" +
                                      "<th rowspan='2' >实测<br />人数</th>" +

                                      "<th colspan='5'>网球掷远</th>" +
                                      "<th colspan='5'>双脚持续跳</th>" +
                                      "<th colspan='5'>坐位体前屈</th>" +
                                      "<th colspan='5'>走平衡木</th>" +
                                 "</tr>" +
                                 "<tr>" +
                                      "<th style='white-space:nowrap;'>5分</th>" +
                                      "<th style='white-space:nowrap;'>4分</th>" +
                                      "<th style='white-space:nowrap;'>3分</th>" +
                                      "<th style='white-space:nowrap;'>2分</th>" +
                                      "<th style='white-space:nowrap;'>1分</th>" +
                                      "<th style='white-space:nowrap;'>5分</th>" +
                                      "<th style='white-space:nowrap;'>4分</th>" +
                                      "<th style='white-space:nowrap;'>3分</th>" +
                                      "<th style='white-space:nowrap;'>2分</th>" +
                                      "<th style='white-space:nowrap;'>1分</th>" +
                                      "<th style='white-space:nowrap;'>5分</th>" +
                                      "<th style='white-space:nowrap;'>4分</th>" +
                                      "<th style='white-space:nowrap;'>3分</th>" +
                                      "<th style='white-space:nowrap;'>2分</th>" +
                                      "<th style='white-space:nowrap;'>1分</th>" +
                                      "<th style='white-space:nowrap;'>5分</th>" +
                                      "<th style='white-space:nowrap;'>4分</th>" +
                                      "<th style='white-space:nowrap;'>3分</th>" +
                                      "<th style='white-space:nowrap;'>2分</th>" +
                                      "<th style='white-space:nowrap;'>1分</th>" +
                                 "</tr>" +
                              "</thead>");

                    }

                    // The name cell is written before the query runs, so a row whose query returns
                    // nothing still shows the name, just with no data cells.
                    sb.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");

                    // Class rows filter by bid on both aliases. The last index is the 合计 row,
                    // which passes empty filters and so totals the whole batch.
                    if (i != ClassName.Length - 1)
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, " and c.bid='" + BigClassID[i] + "'", " and a.bid='" + BigClassID[i] + "'"), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, "", ""), out errmsg);
                    }

                    // Only a null reader that comes with an error message aborts the report. A
                    // null reader without a message leaves the row with just its name cell.
                    if (dr == null && !string.IsNullOrEmpty(errmsg))
                    {
                        throw new InvalidOperationException(errmsg);
                    }

                    // Only the first result row is read, which is enough here because an aggregate
                    // query without GROUP BY returns a single row.
                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            // Nulls read as an empty string. Both nulls and zeros become &nbsp; so
                            // the cell is blank but keeps its borders.
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb.Append("<td>&nbsp;</td>");
                            else
                                sb.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    sb.Append("</tr>");
                    // Each reader is closed before the next row's query replaces it in dr.
                    if (dr != null) { dr.Close(); }
                }
            }
            catch (Exception)
            {
                // The connection is closed before the exception is rethrown with its original
                // stack.
                conn.Close();
                throw;
            }
            finally
            {
                // An exception ends the whole report and is passed on to the caller. This closes
                // a reader left open mid-row.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            // Closes the last page's table and wrapper div.
            sb.Append("</table></div>");


            StringBuilder sb2 = new StringBuilder();
            // The second section always starts on a new page. s1 is reused as the header repeated
            // on each later page of this table.
            s1 = new StringBuilder("<div style='width:100%;text-align:center;'>" +
               "<p style='page-break-before:always;'>&nbsp;</p>" +
                         "<div style='width:92%;" + ReportHeadFontStyle + "margin-top:-30px;'><br /><br />儿童体质测评分统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            // The first test's band columns run -1, -3, 5, +3, +1, in the same order as the five
            // SHEWE text values compared in sql2, so each count lands under its label.
            s1.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='6' >" +
               "<thead>" +
               "<tr>" +
               "<th rowspan='2' style='height:" + (height * 2) + "px;'>班级</th>" +
               "<th rowspan='2' >应测<br />人数</th>" +
               "<th rowspan='2' >实测<br />人数</th>" +

               "<th colspan='5'>身高标准体重</th>" +
               "<th colspan='5'>身高/年龄</th>" +
               "<th colspan='5'>10米×2往返跑</th>" +
               "<th colspan='5'>立定跳远</th>" +
               "</tr>" +
               "<tr>" +
               "<th style='white-space:nowrap;'>-1分</th>" +
               "<th style='white-space:nowrap;'>-3分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>+3分</th>" +
               "<th style='white-space:nowrap;'>+1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "</tr>" +
               "</thead>");
            sb2.Append(s1);

            // Same shape and placeholders as sql, giving 22 fields. SHEWE is compared with text
            // categories, while SHEAGE, SRUN and SJUMP are compared with numeric scores 5 down to
            // 1.
            string sql2 = "select (select count(pid) from physicalrecord c where c.physicalid = '" + physicalId + "' {0}),(select count(pid) from physicalrecord c where c.physicalid = '" + physicalId + "' and c.[level] in ('优秀级', '良好级','及格级','不及格') {0}) as shicha,abs(sum(a.SHEWE='消瘦')), abs(sum(a.SHEWE='偏下')), abs(sum(a.SHEWE='5分')), abs(sum(a.SHEWE='偏上')), abs(sum(a.SHEWE='肥胖')),abs(sum(a.SHEAGE=5)), abs(sum(a.SHEAGE=4)), abs(sum(a.SHEAGE=3)), abs(sum(a.SHEAGE=2)), abs(sum(a.SHEAGE=1)),abs(sum(a.SRUN=5)), abs(sum(a.SRUN=4)), abs(sum(a.SRUN=3)), abs(sum(a.SRUN=2)), abs(sum(a.SRUN=1)),abs(sum(a.SJUMP=5)), abs(sum(a.SJUMP=4)), abs(sum(a.SJUMP=3)), abs(sum(a.SJUMP=2)), abs(sum(a.SJUMP=1)) from physicalrecord a where a.physicalid='" + physicalId + "' and a.[level] in ('优秀级', '良好级','及格级','不及格') {1} ";

            // Unlike the first loop, this loop ignores errmsg and its catch discards any
            // exception. A failure leaves the rows built so far, and the method carries on with
            // the closing tags.
            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    if (i % rowNum == 0 && i != 0)
                    {
                        // Each page break closes the table, adds the footnote, then appends the s1
                        // header again.
                        sb2.Append("</table><p style='float:left;margin-left : 50px; font-size:12pt;'>注：-1分为消瘦，-3分为偏下，+3分为偏上，+1分为肥胖。</p></div>" + s1);
                    }
                    // Same row construction as the first table, including blanking empty and zero
                    // cells.
                    sb2.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");

                    if (i != ClassName.Length - 1)
                    {
                        // Class rows filter on bid exactly as in the first table; the last index
                        // builds the unfiltered total row.
                        dr = AccessSQL.ExecuteReader(String.Format(sql2, " and c.bid='" + BigClassID[i] + "'", " and a.bid='" + BigClassID[i] + "'"), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql2, "", ""), out errmsg);
                    }

                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb2.Append("<td>&nbsp;</td>");
                            else
                                sb2.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    sb2.Append("</tr>");
                    // Closed here so the next iteration's query can reuse dr.
                    if (dr != null) { dr.Close(); }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }

            // The last page gets the same footnote as the pages that were broken off earlier.
            sb2.Append("</table><br /><p style='float:left;margin-left : 50px; font-size:12pt;'>注：-1分为消瘦，-3分为偏下，+3分为偏上，+1分为肥胖。</p></div>");

            #region "按年龄分组"

            StringBuilder sb3 = new StringBuilder();
            // Age-group heading: 90% wide and with no negative top margin, unlike the class
            // sections.
            StringBuilder s2 = new StringBuilder("<div style='width:100%;text-align:center;'>" +
               "<p style='page-break-before:always;'>&nbsp;</p>" +
                         "<div style='width:90%;" + ReportHeadFontStyle + "'><br />儿童体质测评分统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            s2.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='6' >" +
              "<thead>" +
              "<tr>" +
              "<th rowspan='2' >年龄组</th>" +
              "<th rowspan='2' >应测<br />人数</th>" +
              "<th rowspan='2' >实测<br />人数</th>" +

              "<th colspan='5'>网球掷远</th>" +
              "<th colspan='5'>双脚持续跳</th>" +
              "<th colspan='5'>坐位体前屈</th>" +
              "<th colspan='5'>走平衡木</th>" +
              "</tr>" +
              "<tr>" +
              "<th style='white-space:nowrap;'>5分</th>" +
              "<th style='white-space:nowrap;'>4分</th>" +
              "<th style='white-space:nowrap;'>3分</th>" +
              "<th style='white-space:nowrap;'>2分</th>" +
              "<th style='white-space:nowrap;'>1分</th>" +
              "<th style='white-space:nowrap;'>5分</th>" +
              "<th style='white-space:nowrap;'>4分</th>" +
              "<th style='white-space:nowrap;'>3分</th>" +
              "<th style='white-space:nowrap;'>2分</th>" +
              "<th style='white-space:nowrap;'>1分</th>" +
              "<th style='white-space:nowrap;'>5分</th>" +
              "<th style='white-space:nowrap;'>4分</th>" +
              "<th style='white-space:nowrap;'>3分</th>" +
              "<th style='white-space:nowrap;'>2分</th>" +
              "<th style='white-space:nowrap;'>1分</th>" +
              "<th style='white-space:nowrap;'>5分</th>" +
              "<th style='white-space:nowrap;'>4分</th>" +
              "<th style='white-space:nowrap;'>3分</th>" +
              "<th style='white-space:nowrap;'>2分</th>" +
              "<th style='white-space:nowrap;'>1分</th>" +
              "</tr>" +
              "</thead>");

            sb3.Append(s2);

            // The class arrays are replaced by fixed age bands; the last label is the total row.
            ClassName = new string[] { "3岁~", "3.5岁~", "4岁~", "4.5岁~", "5岁~", "5.5岁~", "6岁~", "合计" };
            // Row i covers BigClassID[i] ≤ age < BigClassID[i+1]. For example, row 1 "3.5岁~" uses
            // 3.06 ≤ age < 4, and row 6 "6岁~" uses 6 ≤ age < 7. "7" serves only as that upper
            // bound, since the total row takes no filter. Records outside 3 ≤ age < 7 show up only
            // in the total.
            BigClassID = new string[] { "3", "3.06", "4", "4.06", "5", "5.06", "6", "7" };

            // The age tables have 8 rows and no page breaks. This one reuses sql, so its columns
            // match the first table. Exceptions are discarded as in the second loop.
            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    sb3.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");

                    if (i != ClassName.Length - 1)
                    {
                        // The bounds go into the SQL as unquoted numbers, so the age column is
                        // compared numerically.
                        dr = AccessSQL.ExecuteReader(String.Format(sql, " and c.age >= " + BigClassID[i] + " and c.age < " + BigClassID[i + 1], " and a.age >= " + BigClassID[i] + " and a.age < " + BigClassID[i + 1]), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, "", ""), out errmsg);
                    }
                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb3.Append("<td>&nbsp;</td>");
                            else
                                sb3.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    sb3.Append("</tr>");
                    if (dr != null) { dr.Close(); }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            // Closes the single-page age table.
            sb3.Append("</table></div>");


            StringBuilder sb4 = new StringBuilder();
            // Fourth section: the same age bands, with sql2's columns and footnote.
            s2 = new StringBuilder("<div style='width:100%;text-align:center;'>" +
               "<p style='page-break-before:always;'>&nbsp;</p>" +
                         "<div style='width:90%;" + ReportHeadFontStyle + "'><br />儿童体质测评分统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            s2.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='6' >" +
               "<thead>" +
               "<tr>" +
               "<th rowspan='2' style='height:" + (height * 2) + "px;'>年龄组</th>" +
               "<th rowspan='2' >应测<br />人数</th>" +
               "<th rowspan='2' >实测<br />人数</th>" +

               "<th colspan='5'>身高标准体重</th>" +
               "<th colspan='5'>身高/年龄</th>" +
               "<th colspan='5'>10米×2往返跑</th>" +
               "<th colspan='5'>立定跳远</th>" +
               "</tr>" +
               "<tr>" +
               "<th style='white-space:nowrap;'>-1分</th>" +
               "<th style='white-space:nowrap;'>-3分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>+3分</th>" +
               "<th style='white-space:nowrap;'>+1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "<th style='white-space:nowrap;'>5分</th>" +
               "<th style='white-space:nowrap;'>4分</th>" +
               "<th style='white-space:nowrap;'>3分</th>" +
               "<th style='white-space:nowrap;'>2分</th>" +
               "<th style='white-space:nowrap;'>1分</th>" +
               "</tr>" +
               "</thead>");
            sb4.Append(s2);

            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    sb4.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");

                    if (i != ClassName.Length - 1)
                    {
                        // Same band filter as the third table, applied to sql2.
                        dr = AccessSQL.ExecuteReader(String.Format(sql2, " and c.age >= " + BigClassID[i] + " and c.age < " + BigClassID[i + 1], " and a.age >= " + BigClassID[i] + " and a.age < " + BigClassID[i + 1]), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql2, "", ""), out errmsg);
                    }
                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb4.Append("<td>&nbsp;</td>");
                            else
                                sb4.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    sb4.Append("</tr>");
                    if (dr != null) { dr.Close(); }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }

            // The footnote follows the table because this section has only one page.
            sb4.Append("</table><br /><p style='float:left;margin-left : 50px; font-size:12pt;'>注：-1分为消瘦，-3分为偏下，+3分为偏上，+1分为肥胖。</p></div>");

            #endregion

            StringBuilder sb5 = new StringBuilder();
            // Fifth section: a per-class summary of test counts and levels, with its own header s4
            // that is repeated on each page.
            StringBuilder s4 = new StringBuilder("<div style='width:100%;text-align:center;'>" +
               "<p style='page-break-before:always;'>&nbsp;</p>" +
                         "<div style='width:92%;" + ReportHeadFontStyle + "margin-top:-30px;'><br /><br />儿童体质测评统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            // The layout is 14 columns: name, expected count, measured total/boys/girls, test
            // rate, and four levels × (count, percent). This matches the name cell plus the 13
            // fields of the new sql.
            s4.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='10' >" +
             "<thead>" +
                "<tr>" +
                    "<th rowspan='3' style='height:" + (height * 2) + "px'>班级</th>" +
                    "<th rowspan='3' >应测<br />人数</th>" +
                    "<th colspan='3' style='white-space:nowrap;'>实测人数</th>" +
                    "<th rowspan='3'>测试率(%)</th>" +
                    "<th colspan='8'>体&nbsp;质&nbsp;测&nbsp;试&nbsp;评&nbsp;级&nbsp;情&nbsp;况</th>" +
                "</tr>" +
                "<tr>" +
                    "<th rowspan='2'>合计</th>" +
                    "<th colspan='2'>其中：</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>优秀级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>良好级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>及格级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>不及格级</th>" +
                "</tr>" +
                "<tr>" +
                    "<th style='white-space:nowrap;'>男童</th>" +
                    "<th style='white-space:nowrap;'>女童</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                "</tr>" +
             "</thead>");

            #region 均按照每行12个分页

            // The class arrays are rebuilt because the age tables overwrote them. Here BigClassID
            // gets len+1 slots, and the last one stays null, since the total row never reads it.
            int len = RecordClasses.Length;
            ClassName = new string[len + 1];
            BigClassID = new string[len + 1];

            for (int nn = 0; nn < len; nn++)
            {
                ClassName[nn] = RecordClasses[nn][1];
                BigClassID[nn] = RecordClasses[nn][0];
            }
            ClassName[ClassName.Length - 1] = "合计";

            sb5.Append(s4);
            // {1} appears inside the sums as well as in the outer where, so the measured and sex
            // counts are filtered by class both ways. The rate is shicha/yingcha: 38 measured of
            // 40 expected gives format(95, '0.0') = "95.0". Ten 优秀级 of 38 gives "26.3". When the
            // divisor is below 1, iif yields '' and the cell is blank. A zero ratio prints "0.0"
            // rather than being blanked, because only a literal "0" is.
            sql = "select (select count(pid) from physicalrecord c where c.physicalid = '" + physicalId + "' {0}) as yingcha,abs(sum(a.[level] in ('优秀级', '良好级','及格级','不及格') {1})) as shicha,abs(sum(a.[level] in ('优秀级', '良好级','及格级','不及格') and a.[sex] = '男' {1})),abs(sum(a.[level] in ('优秀级', '良好级','及格级','不及格') and a.[sex] = '女' {1})),iif(yingcha<1, '', format(shicha/yingcha*100, '0.0')),abs(sum(a.[LEVEL]='优秀级')) as youxiu, iif(shicha<1, '', format(youxiu/shicha*100, '0.0')),abs(sum(a.[LEVEL]='良好级')) as lianghao, iif(shicha<1, '', format(lianghao/shicha*100, '0.0')),abs(sum(a.[LEVEL]='及格级')) as jige, iif(shicha<1, '', format(jige/shicha*100, '0.0')),abs(sum(a.[LEVEL]='不及格')) as bujige, iif(shicha<1, '', format(bujige/shicha*100, '0.0'))  from physicalrecord a where a.physicalid='" + physicalId + "' and a.[level] in ('优秀级', '良好级','及格级','不及格') {1} ";

            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    // Pagination works as in the first table, repeating s4 on each new page.
                    if (i % rowNum == 0 && i != 0)
                    {
                        sb5.Append("</table></div>" + s4.ToString());
                    }

                    sb5.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");

                    if (i != ClassName.Length - 1)
                    {
                        // Filters by class id; the last index builds the unfiltered total row.
                        dr = AccessSQL.ExecuteReader(String.Format(sql, " and c.bid='" + BigClassID[i] + "'", " and a.bid='" + BigClassID[i] + "'"), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, "", ""), out errmsg);
                    }

                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb5.Append("<td>&nbsp;</td>");
                            else
                                sb5.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    sb5.Append("</tr>");
                    if (dr != null) { dr.Close(); }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            // Closes the last page of the summary table.
            sb5.Append("</table></div>");


            #endregion

            #region 按8个年龄组 分页

            StringBuilder sb6 = new StringBuilder();
            // Sixth section: the level summary again, grouped by the same age bands.
            StringBuilder s5 = new StringBuilder("<div style='width:100%;text-align:center;'>" +
              "<p style='page-break-before:always;'>&nbsp;</p>" +
                        "<div style='width:92%;" + ReportHeadFontStyle + "'><br />儿童体质测评统计表<div style='float:left;font-size:12pt;margin:10 0 5 0;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;font-size:12pt;margin:10 0 5 0;'>年度：" + niandu + "</div></div>");
            s5.Append("<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='12' >" +
             "<thead>" +
                "<tr>" +
                    "<th rowspan='3' style='height:" + (height * 2) + "px'>年龄组</th>" +
                    "<th rowspan='3' >应测<br />人数</th>" +
                    "<th colspan='3' style='white-space:nowrap;'>实测<br />人数</th>" +
                    "<th rowspan='3'>测试率(%)</th>" +
                    "<th colspan='8'>体&nbsp;质&nbsp;测&nbsp;试&nbsp;评&nbsp;级&nbsp;情&nbsp;况</th>" +
                "</tr>" +
                "<tr>" +
                    "<th rowspan='2'>合计</th>" +
                    "<th colspan='2'>其中：</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>优秀级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>良好级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>及格级</th>" +
                    "<th style='white-space:nowrap;' colspan='2'>不及格级</th>" +
                "</tr>" +
                "<tr>" +
                    "<th style='white-space:nowrap;'>男童</th>" +
                    "<th style='white-space:nowrap;'>女童</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                    "<th style='white-space:nowrap;'>人数</th>" +
                    "<th style='white-space:nowrap;'>比率%</th>" +
                "</tr>" +
             "</thead>");

            // The same labels and bounds as the third and fourth tables; row i covers
            // BigClassID[i] ≤ age < BigClassID[i+1].
            ClassName = new string[] { "3岁~", "3.5岁~", "4岁~", "4.5岁~", "5岁~", "5.5岁~", "6岁~", "合计" };
            BigClassID = new string[] { "3", "3.06", "4", "4.06", "5", "5.06", "6", "7" };

            double[][] sortArrBig = new double[BigClassID.Length][];

            string[] whereadd = new string[] { "", "", "", " and LEVEL='优秀级'", "", " and LEVEL='良好级'", "", " and LEVEL='及格级'", "", " and LEVEL='不及格'", "" };

            //按年龄分组统计指标优良不及格值//
            StatisticsbyAge("PhysicalRecord", strPhysicalid, BigClassID, ref sortArrBig, whereadd, 13, " and [LEVEL] in ('优秀级','良好级','及格级','不及格')");
            sb6.Append(s5.ToString());
            // Reuses the summary sql with age filters. The loop has no page breaks and discards
            // exceptions like the others after the first.
            try
            {
                for (int i = 0; i < ClassName.Length; i++)
                {
                    sb6.Append("<tr><td style='" + rowSty + "white-space:nowrap;text-align:left;'>" + ClassName[i] + "</td>");
                    if (i != ClassName.Length - 1)
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, " and c.age >= " + BigClassID[i] + " and c.age < " + BigClassID[i + 1], " and a.age >= " + BigClassID[i] + " and a.age < " + BigClassID[i + 1]), out errmsg);
                    }
                    else
                    {
                        dr = AccessSQL.ExecuteReader(String.Format(sql, "", ""), out errmsg);
                    }

                    if (dr != null && dr.Read())
                    {
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            if (dr[j].ToString().Length == 0 || dr[j].ToString() == "0")
                                sb6.Append("<td>&nbsp;</td>");
                            else
                                sb6.Append("<td style='text-align:right;'>" + dr[j].ToString() + "</td>");
                        }
                    }
                    // Here the reader is closed before the row end tag, which does not change the
                    // output.
                    if (dr != null) { dr.Close(); }
                    sb6.Append("</tr>");
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
            sb6.Append("</table></div>");

            #endregion

            // sb already holds the first table. The other five follow in section order with Sp.s2
            // between each pair.
            sb.Append(sb2.ToString() + Sp.s2 + sb3.ToString() + Sp.s2 + sb4.ToString() + Sp.s2 + sb5.ToString() + Sp.s2 + sb6.ToString());

            // Only the success path and the first loop's catch close the connection opened at the
            // start.
            conn.Close();
            return sb.ToString();
        }
    }
}
