/*
 * Builds a two-table HTML report of combined health-check statistics for one exam round. The round
 * is found by id in the MedicalHis XML store. Each of its CLASS nodes is then counted in
 * MedicalRecord with one aggregate SQL statement. The returned columns are split: the first nsixpj
 * cells go to table one (growth, nutrition, hearing, trachoma) and the other 17 go to table two
 * (rickets, anaemia, caries, vision). The previous round's id is spliced in as well, so some
 * subqueries can pair the same pid across both rounds. Class rows are also kept in a dictionary
 * and summed into a final whole-school row. The isSixpj flag swaps the header and the SQL
 * together, and it must stay in step with nsixpj.
 */
using System;
using System.Xml;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Net.NetworkInformation;



namespace Alritia.Sylenex
{
      public static partial class js2cFunctions
    {
        //创建联合统计表
        public static string CreateCombineMedical(string thisMedicalid)
        {
            // The FO node whose ID matches supplies the DAY attribute and the CLASS children used
            // below. If no node matches, the round is unknown and the result is an empty string.
            XmlNode nodemedicalid = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + thisMedicalid + "']");
            if (nodemedicalid == null)
                return "";
            // This is the id of the round before this one. The growth, new-caries and
            // comparable-caries subqueries join c and b rows by pid across the two rounds, so
            // those columns count only children found in both rounds.
            string lastmedicalid = GetLastDateByDate(nodemedicalid.Attributes["DAY"].Value);
            // Single quotes are doubled because both ids are spliced into SQL string literals. A
            // null id becomes an empty string.
            thisMedicalid = (thisMedicalid ?? "").Replace("'", "''");
            lastmedicalid = (lastmedicalid ?? "").Replace("'", "''");
            string phaseyear;//阶段标题
            string schoolname = GetSchoolName();
            string thismonth = nodemedicalid.Attributes["DAY"].Value;
            // The year in the title is the DAY text before the first hyphen. If DAY has no hyphen,
            // the whole value is used.
            phaseyear = thismonth.Split('-')[0];
            // Table one has 27 data cells after the class name: 1 examined count, 5 grades for
            // each of three measures, 3 growth counts, 4 obesity levels, malnutrition, 2 hearing
            // counts and trachoma. {0} is the school, {1} the year and {2} the body rows.
            string template = "<div style='width: 100%; font-size: 11pt;'><p style='margin-top:-30px;'>&nbsp;</p><div style='font-size: 16pt; font-weight: bold; text-align: center;'>{0}大体检综合统计表 一<div style='margin-bottom:10px;'><br />{1}年</div></div><table id='report1' cellpadding='4' cellspacing='0' class='sgridreporttable' style='width: 100%'><thead><tr><th rowspan='2'>班级</th><th rowspan='2'>大体<br />检儿<br />童数</th><th colspan='5'>年龄别体重</th><th colspan='5'>年龄别身高</th><th colspan='5'>身高别体重</th><th colspan='3'>体格增长情况</th><th colspan='4'>肥胖儿童管理</th><th rowspan='2'>营养<br />不良<br />人数</th><th colspan='2'>听力</th><th rowspan='2'>沙眼</th>" +
                                                            "    </tr>" +
                                                            "    <tr><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th><th>可比<br />人数</th><th>增长<br />人数</th><th>合格增<br />长人数</th><th>超<br />重</th><th>轻<br />肥</th><th>中<br />肥</th><th>重<br />肥</th><th>筛查<br />人数</th><th>听力<br />未通过</th>" +
                                                            "    </tr></thead><tbody>{2}</tbody></table></div>";
        // Table two has 17 data cells: 2 rickets, 4 anaemia, 7 caries and 4 vision. Its
        // page-break-before style starts it on a new printed page.
        string template2 = "<div style='width: 100%; font-size: 11pt;'><p style='margin-top:-30px;page-break-before:always;'>&nbsp;</p><div style='font-size: 16pt; font-weight: bold; text-align: center;'>{0}大体检综合统计表 二<div style='margin-bottom:10px;'><br />{1}年</div></div><table id='report2' cellpadding='4' cellspacing='0' class='sgridreporttable' style='width: 100%'><thead><tr><th colspan='1' rowspan='3'>班级</th><th colspan='2'>佝&nbsp; &nbsp; 偻&nbsp; &nbsp; 病</th><th colspan='4'>贫&nbsp; &nbsp; &nbsp; 血</th><th colspan='7'>龋&nbsp; &nbsp; &nbsp; 齿</th><th colspan='4'>视&nbsp; &nbsp; &nbsp;力</th></tr><tr><th rowspan='2'>实查<br />人数</th><th rowspan='2'>患病<br />人数</th><th rowspan='2'>实查<br />人数</th><th colspan='3'>患病人数</th><th rowspan='2'>实查<br />人数</th><th rowspan='2'>患龋<br />人数</th><th rowspan='2'>新龋<br />人数</th><th rowspan='2'>可比<br />人数</th><th rowspan='2'>矫治<br />人数</th><th rowspan='2'>患龋<br />颗数</th><th rowspan='2'>矫治<br />颗数</th><th rowspan='2'>实查<br />人数</th><th rowspan='2'>低常<br />人数</th><th rowspan='2'>弱视<br />人数</th><th rowspan='2'>矫治<br />人数</th></tr><tr><th>轻度</th><th>中度</th><th>重度</th></tr></thead><tbody>{2}</tbody></table></div>";
                StringBuilder sb = new StringBuilder();
                StringBuilder sb2 = new StringBuilder();
                // The select list must follow the header order: 27 columns for table one, then 17
                // for table two. {0} adds the class filter to the outer alias a and {1} adds it to
                // each subquery alias c. The text has no other braces, so string.Format fills only
                // these two. abs(sum(test)) counts the rows where the test holds, and gives a
                // positive count whether the engine scores true as 1 or -1.
                string sql = "select (select count(c.pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0  {1}),abs(sum(a.AGEWE = '上')),abs(sum(a.AGEWE = '中上')),abs(sum(a.AGEWE = '中')),abs(sum(a.AGEWE = '中下')),abs(sum(a.AGEWE = '下')), abs(sum(a.AGEHE = '上')),abs(sum(a.AGEHE = '中上')),abs(sum(a.AGEHE = '中')),abs(sum(a.AGEHE = '中下')),abs(sum(a.AGEHE = '下')), abs(sum(a.HEWE = '上')),abs(sum(a.HEWE = '中上')),abs(sum(a.HEWE = '中')),abs(sum(a.HEWE = '中下')),abs(sum(a.HEWE = '下')),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>=0 and c.INWEIGHT>=0 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>0 and c.INWEIGHT>0 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>=5 and c.INWEIGHT>=1.6 and c.WEIGHT<c.COMFAT and b.WEIGHT<b.COMFAT and c.pid = b.pid {1}),abs(sum(a.FAT = '超重')), abs(sum(a.FAT = '轻度')), abs(sum(a.FAT = '中度')), abs(sum(a.FAT = '重度')),abs(sum(a.MALNU <> '正常' AND a.MALNU IS NOT NULL)), abs(sum(a.LIS is not null)), abs(sum(a.LIS = 2)), abs(sum(a.CHL = 1)),(select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.RICKETS is not null and c.RICKETS<>'-1' and c.age >= 0 and c.age < 3 {1}), abs(sum(a.RICKETS is not null and a.RICKETS<>'-1' and a.RICKETS<>'无')),(select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.HEMATIN > 0 {1}), abs(sum(a.REHEMATIN = '轻度')), abs(sum(a.REHEMATIN = '中度')), abs(sum(a.REHEMATIN = '重度')), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.CAR1 >= 0 {1}), abs(sum(a.CAR1 > 0)),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.pid = b.pid and c.CAR3 > 0 and b.car<>'' and c.car<>'' and c.height > 0 and c.weight > 0 and b.height>0 and b.weight>0 {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.pid = b.pid and b.car<>'' and c.car<>'' and c.height > 0 and c.weight > 0 and b.height>0 and b.weight>0 {1}), abs(sum(a.CAR2 > 0)), sum(a.CAR1), sum(a.CAR2), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.REEYE is not null {1}), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.REEYE = '低常' {1}), abs(sum(a.EYECHECK = 3  or (a.EYECHECK>=10 and a.EYECHECK<=16) or a.EYECHECK=20 )), abs(sum(a.EYECORRECT = 1))  from MedicalRecord a where a.medicalid='" + thisMedicalid + "' {0} and a.weight > 0 and a.height > 0 ";
                if (isSixpj)
                {
                
                    // The six-level grading adds a + and a - middle level to each of the three
                    // graded measures. That is three more header cells, so table one has 30 data
                    // cells.
                    template = "<div style='width: 100%; font-size: 11pt;'><p style='margin-top:-30px;'>&nbsp;</p><div style='font-size: 16pt; font-weight: bold; text-align: center;'>{0}大体检综合统计表 一<div style='margin-bottom:10px;'><br />{1}年</div></div><table id='report1' cellpadding='4' cellspacing='0' class='sgridreporttable' style='width: 100%'><thead><tr><th rowspan='2'>班级</th><th rowspan='2'>大体<br />检儿<br />童数</th><th colspan='6'>年龄别体重</th><th colspan='6'>年龄别身高</th><th colspan='6'>身高别体重</th><th colspan='3'>体格增长情况</th><th colspan='4'>肥胖儿童管理</th><th rowspan='2'>营养<br />不良<br />人数</th><th colspan='2'>听力</th><th rowspan='2'>沙眼</th>" +
                                                            "    </tr>" +
                                                            "    <tr><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th><th>可比<br />人数</th><th>增长<br />人数</th><th>合格增<br />长人数</th><th>超<br />重</th><th>轻<br />肥</th><th>中<br />肥</th><th>重<br />肥</th><th>筛查<br />人数</th><th>听力<br />未通过</th>" +
                                                            "    </tr></thead><tbody>{2}</tbody></table></div>";
                    
                    // This query matches the one above except for the two extra levels per
                    // measure, so table one's part grows to 30 columns. The 17 columns for table
                    // two keep their order.
                    sql = "select (select count(c.pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0  {1}),abs(sum(a.AGEWE = '上')),abs(sum(a.AGEWE = '中上')),abs(sum(a.AGEWE = '中+')),abs(sum(a.AGEWE = '中-')),abs(sum(a.AGEWE = '中下')),abs(sum(a.AGEWE = '下')), abs(sum(a.AGEHE = '上')),abs(sum(a.AGEHE = '中上')),abs(sum(a.AGEHE = '中+')),abs(sum(a.AGEHE = '中-')),abs(sum(a.AGEHE = '中下')),abs(sum(a.AGEHE = '下')), abs(sum(a.HEWE = '上')),abs(sum(a.HEWE = '中上')),abs(sum(a.HEWE = '中+')),abs(sum(a.HEWE = '中-')),abs(sum(a.HEWE = '中下')),abs(sum(a.HEWE = '下')),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>=0 and c.INWEIGHT>=0 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>0 and c.INWEIGHT>0 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.INHEIGHT>=5 and c.INWEIGHT>=1.6 and c.WEIGHT<c.COMFAT and b.WEIGHT<b.COMFAT and c.pid = b.pid {1}),abs(sum(a.FAT = '超重')), abs(sum(a.FAT = '轻度')), abs(sum(a.FAT = '中度')), abs(sum(a.FAT = '重度')),abs(sum(a.MALNU <> '正常' AND a.MALNU IS NOT NULL)), abs(sum(a.LIS is not null)), abs(sum(a.LIS = 2)), abs(sum(a.CHL = 1)),(select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.RICKETS is not null and c.RICKETS<>'-1' and c.age >= 0 and c.age < 3 {1}), abs(sum(a.RICKETS is not null and a.RICKETS<>'-1' and a.RICKETS<>'无')),(select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.HEMATIN > 0 {1}), abs(sum(a.REHEMATIN = '轻度')), abs(sum(a.REHEMATIN = '中度')), abs(sum(a.REHEMATIN = '重度')), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.CAR1 >= 0 {1}), abs(sum(a.CAR1 > 0)),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.pid = b.pid and c.CAR3 > 0 and b.car<>'' and c.car<>'' and c.height > 0 and c.weight > 0 and b.height>0 and b.weight>0 {1}),(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastmedicalid + "' and c.pid = b.pid and b.car<>'' and c.car<>'' and c.height > 0 and c.weight > 0 and b.height>0 and b.weight>0 {1}), abs(sum(a.CAR2 > 0)), sum(a.CAR1), sum(a.CAR2), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.REEYE is not null {1}), (select count(pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 and c.REEYE = '低常' {1}), abs(sum(a.EYECHECK = 3  or (a.EYECHECK>=10 and a.EYECHECK<=16) or a.EYECHECK=20 )), abs(sum(a.EYECORRECT = 1))  from MedicalRecord a where a.medicalid='" + thisMedicalid + "' {0} and a.weight > 0 and a.height > 0 ";
                    
                }
            // Each CLASS child gives one row in both tables. The rows appear in document order.
            XmlNodeList list = nodemedicalid.SelectNodes("CLASS");
            string message;
            OleDbDataReader dr = null;
            // Any exception stops the build and an empty string is returned, as for an unknown
            // exam id.
            try
            {
                //根据班级循环
                int nsixpj = 27;
                // nsixpj is the split point. Reader columns 0 to nsixpj-1 go to table one and the
                // rest go to table two. It must equal the column count of whichever query is in
                // use.
                if (isSixpj)
                {
                    nsixpj = 30;
                }
                // Each value is the class's raw reader text. Index 0 holds the class name and
                // indexes 1 to FieldCount hold the columns.
                Dictionary<string, string[]> dictsum= new System.Collections.Generic.Dictionary<string,string[]>();
                foreach(XmlNode node in list)
                {
                    var classid = node.Attributes["ID"].Value;
                    // For a class id K1, {0} becomes " and a.bid='K1'" and {1} becomes " and
                    // c.bid='K1'". Every count is then limited to that class.
                    dr = AccessSQL.ExecuteReader(string.Format(sql, " and a.bid='" + classid.Replace("'", "''") + "'", " and c.bid='" + classid.Replace("'", "''") + "'"), out message);
                    // The row is opened before the read. If the reader is null or has no row, the
                    // row holds only the class name.
                    sb.Append("<tr style='height:16px;'><td>" + node.Attributes["NA"].Value + "</td>");
                    sb2.Append("<tr style='height:16px;'><td>" + node.Attributes["NA"].Value + "</td>");
                    if (dr != null && dr.Read())
                    {
                        // There is one slot more than the column count, for the name. With the
                        // 27-column split the reader has 44 columns, so sumrow has 45 slots.
                        string[] sumrow = new string[dr.FieldCount + 1];
                        sumrow[0] = node.Attributes["NA"].Value;
                        // Totals are keyed by class name. A name seen for the first time is added.
                        // A later class with the same name is still printed and is stored under a
                        // unique key, so it also counts in the school row.
                        if (!dictsum.ContainsKey(sumrow[0]))//不包含的情况
                        {
                            for (int n = 0; n < dr.FieldCount; n++)
                            {
                                sumrow[n + 1] = dr[n].ToString();
                                // A null aggregate, which reads as empty text, and a zero both
                                // print as a blank cell. sumrow keeps the raw text for the totals.
                                var conttent = (dr[n].ToString().Length == 0 || dr[n].ToString() == "0") ? "&nbsp;" : dr[n].ToString();
                                if (n < nsixpj)
                                    sb.Append("<td>" + conttent + "</td>");
                                else
                                    sb2.Append("<td>" + conttent + "</td>");
                            }

                            dictsum.Add(sumrow[0], sumrow);
                        }
                        else//包含的情况
                        {
                            for (int n = 0; n < dr.FieldCount; n++)
                            {
                                // This fills the same values and cells as the branch above. Only
                                // the dictionary key differs.
                                sumrow[n + 1] = dr[n].ToString();
                                var conttent = (dr[n].ToString().Length == 0 || dr[n].ToString() == "0") ? "&nbsp;" : dr[n].ToString();
                                if (n < nsixpj)
                                    sb.Append("<td>" + conttent + "</td>");
                                else
                                    sb2.Append("<td>" + conttent + "</td>");
                            }
                            dictsum.Add(Guid.NewGuid().ToString(), sumrow);
                        }
                    }
                    // The reader is closed on every pass because dr is reused for the next class.
                    // The finally block closes one that an exception left open.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                        dr = null;
                    }

                    sb.Append("</tr>");
                    sb2.Append("</tr>");
                }
                sb.Append("<tr><td>统计全园</td>");
                sb2.Append("<tr><td>统计全园</td>");
                // This array is indexed like sumrow, so sum[n] totals reader column n-1 over all
                // classes.
                int[] sum = new int[nsixpj + 19];
                foreach (KeyValuePair<string, string[]> kv in dictsum)
                {
                    string[] srows = kv.Value;
                    // srows.Length - 17 equals nsixpj + 1, so this loop covers indexes 1 to nsixpj
                    // (table one). The next loop covers nsixpj+1 to nsixpj+17 (table two). Empty
                    // text adds nothing. Any other text that is not an integer makes int.Parse
                    // throw, and then the whole report is returned as an empty string.
                    for (int n = 1; n < srows.Length - 17; n++)
                    {
                        if (srows[n] == "")
                            sum[n]+= 0;
                        else
                            sum[n] += int.Parse(srows[n]);
                    }
                    for (int n = nsixpj + 1; n < srows.Length; n++)
                    {
                        if (srows[n] == "")
                            sum[n] += 0;
                        else
                            sum[n] += int.Parse(srows[n]);
                    }
                }
                // sum.Length - 18 equals nsixpj + 1. With nsixpj = 27 this prints sums 1 to 27.
                // Unlike the class rows, the totals row prints zero as 0 and not as a blank.
                for (int n = 1; n < sum.Length - 18; n++)
                {
                    sb.Append("<td>" + sum[n] + "</td>");
                }
                // This prints indexes nsixpj+1 to nsixpj+17, which are the 17 cells under table
                // two's header.
                for (int n = nsixpj + 1; n < sum.Length - 1; n++)
                {
                    sb2.Append("<td>" + sum[n] + "</td>");
                }
                sb.Append("</tr>");
                sb2.Append("</tr>");
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                // This closes a reader still open after an exception thrown between ExecuteReader
                // and the close at the end of each pass.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }

            // Both templates are filled with the same school name and year and joined into one
            // HTML string. Table one comes first.
            return string.Format(template, schoolname, phaseyear, sb.ToString()) + string.Format(template2, schoolname, phaseyear, sb2.ToString());
          }
     
    }
}
