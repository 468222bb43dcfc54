/*
 * Builds the annual child health statistics report for one examination batch (strMedicalid),
 * comparing it with an earlier batch (lastMedicalid) where growth, caries and LIS figures need
 * both. CreateDevelop runs many aggregate Access queries against MedicalRecord, one per age group.
 * It turns the results into two HTML tables (physical development, and height and weight growth)
 * and three delimited data blocks tagged "WS4φWS4φ", "WS5φWS5φ" and "WS7φWS7φ". The five parts are
 * joined with Sp.s2 in that order. Reader queries go through AccessSQL.ExecuteReader, while single
 * counts use a local OleDbConnection that is closed in the finally block. Any exception outside
 * the per-table loops makes the method return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Web;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>完成卡片率和两品一器</summary>
        /// <param name="strMedicalid">批次号</param>
        /// <param name="niandu">年度</param>
        /// <param name="type">标准：0 六品两器</param>
        /// <param name="toothtype">齿龄模式：0、父子模式；1、个人 </param>
        /// <returns></returns>
        public static string CreateDevelop(string strMedicalid, string lastMedicalid, string niandu, string type, string toothtype)
        {
            // Single quotes are doubled because both batch ids are spliced into SQL string
            // literals throughout the method; a null id stays null and is concatenated as empty
            // text.
            strMedicalid = strMedicalid == null ? null : strMedicalid.Replace("'", "''");
            lastMedicalid = lastMedicalid == null ? null : lastMedicalid.Replace("'", "''");
            // This connection serves only the ExecuteScalar counts made through comm; every
            // per-age-group reader query goes through AccessSQL instead, and the finally block
            // closes this connection.
            OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection());
            conn.Open();
            OleDbCommand comm = conn.CreateCommand();
            // One reader variable is shared by all five query loops; each loop's finally block
            // closes it and sets it back to null, so the next loop starts clean.
            OleDbDataReader reader = null;
            string tmpsql = "";
            string errMessage;
            try
            {
                StringBuilder strResult;
                // When type is "0", only records with positive height and weight are counted.
                // There are three copies of the filter because the queries alias MedicalRecord as
                // a (outer rows), c (subqueries) and b (the earlier batch).
                string timingsql1 = type == "0" ? " and a.height>0 and a.weight>0 " : String.Empty;
                string timingsql2 = type == "0" ? " and c.height>0 and c.weight>0 " : String.Empty;
                string timingsql3 = type == "0" ? " and b.height>0 and b.weight>0 " : String.Empty;
                
                // Index of the trailing remark column in the development query result; it prints
                // blank instead of "0". The query returns 3 leading columns plus 15 grade counts,
                // so the remark sits at 18.
                int column = 18;
                 
                // The six-grade layout splits the middle grade into 中+ and 中-. That gives 3 + 18
                // grade columns, which moves the remark column to index 21.
                if (isSixpj)
                {
                    column = 21;
                    // A page break is placed before the table unless GetFrameNO() returns "5_12".
                    strResult = new StringBuilder(@"<div style='width:100%;text-align:center;'>" + (GetFrameNO() != "5_12" ? "<p style='page-break-before:always;'>&nbsp;</p>" : string.Empty) + "<div style='width:92%;" + ReportHeadFontStyle + @"'>" +
                        @"表二. 体&nbsp;格&nbsp;发&nbsp;育&nbsp;统&nbsp;计&nbsp;表" +
                                @"<div style='float:left;font-size:12pt;margin:10 0 5 10;'>托幼园所：" + GetSchoolName() +
                                    @"</div>" +
                                    @"<div style='float:right;font-size:12pt;margin:10 0 5 10;'>年度：" + niandu +
                                    @"</div>" +
                            @"</div>" +
                        "<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='12' ><thead><tr><th style='width:60px;' rowspan='2' >年龄组</th><th rowspan='2' >应查人数</th><th rowspan='2' >实查人数</th><th rowspan='2' >检查率（%）</th><th colspan='6'>年龄别体重（W/A）</th><th colspan='6'>年龄别身高（H/A）</th><th colspan='6'>身高别体重（W/H）</th><th rowspan='2' >备注</th></tr>" +
                        @"<tr><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中+</th><th>中-</th><th>中下</th><th>下</th></tr></thead><tbody>");
                    // {0} receives the age filter for the c subqueries (expected and measured
                    // counts) and {1} the filter for the outer a rows. In Access a true comparison
                    // sums as -1, so abs(sum(cond)) counts matching rows. The iif leaves the rate
                    // blank when no child is expected, which avoids dividing by zero.
                    tmpsql = @"select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' {0}) as yingcha, (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' and c.height is not null and c.weight is not null {0}) as shicha, iif(yingcha<1, '', format(shicha/yingcha*100, '0.0'))," +
                                    "abs(sum(a.AGEWE='上')), abs(sum(a.AGEWE='中上')), abs(sum(a.AGEWE='中+')), abs(sum(a.AGEWE='中-')), abs(sum(a.AGEWE='中下')), abs(sum(a.AGEWE='下')), abs(sum(a.AGEHE='上')), abs(sum(a.AGEHE='中上')), abs(sum(a.AGEHE='中+')), abs(sum(a.AGEHE='中-')), abs(sum(a.AGEHE='中下')), abs(sum(a.AGEHE='下')), abs(sum(a.HEWE='上')), abs(sum(a.HEWE='中上')), abs(sum(a.HEWE='中+')), abs(sum(a.HEWE='中-')), abs(sum(a.HEWE='中下')), abs(sum(a.HEWE='下')), ''  from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} ";
                } else
                {
                    // Five-grade layout with the same header and structure as the six-grade one,
                    // but with a single 中 column in each of the three indicator groups.
                    strResult = new StringBuilder(@"<div style='width:100%;text-align:center;'>" + (GetFrameNO() != "5_12" ? "<p style='page-break-before:always;'>&nbsp;</p>" : string.Empty) + "<div style='width:92%;" + ReportHeadFontStyle + @"'>" +
                        @"表二. 体&nbsp;格&nbsp;发&nbsp;育&nbsp;统&nbsp;计&nbsp;表" +
                                @"<div style='float:left;font-size:12pt;margin:10 0 5 10;'>托幼园所：" + GetSchoolName() +
                                    @"</div>" +
                                    @"<div style='float:right;font-size:12pt;margin:10 0 5 10;'>年度：" + niandu +
                                    @"</div>" +
                            @"</div>" +
                        "<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='12' ><thead><tr><th style='width:60px;' rowspan='2' >年龄组</th><th rowspan='2' >应查人数</th><th rowspan='2' >实查人数</th><th rowspan='2' >检查率（%）</th><th colspan='5'>年龄别体重（W/A）</th><th colspan='5'>年龄别身高（H/A）</th><th colspan='5'>身高别体重（W/H）</th><th rowspan='2' >备注</th></tr>" +
                        @"<tr><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th><th>上</th><th>中上</th><th>中</th><th>中下</th><th>下</th></tr></thead><tbody>");

                    // Same query shape as the six-grade one, with 15 grade counts, so the remark
                    // column is at index 18.
                    tmpsql = @"select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' {0}) as yingcha, (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' and c.height is not null and c.weight is not null {0}) as shicha, iif(yingcha<1, '', format(shicha/yingcha*100, '0.0'))," +
                                    "abs(sum(a.AGEWE='上')), abs(sum(a.AGEWE='中上')), abs(sum(a.AGEWE='中')), abs(sum(a.AGEWE='中下')), abs(sum(a.AGEWE='下')), abs(sum(a.AGEHE='上')), abs(sum(a.AGEHE='中上')), abs(sum(a.AGEHE='中')), abs(sum(a.AGEHE='中下')), abs(sum(a.AGEHE='下')), abs(sum(a.HEWE='上')), abs(sum(a.HEWE='中上')), abs(sum(a.HEWE='中')), abs(sum(a.HEWE='中下')), abs(sum(a.HEWE='下')), ''  from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} ";
                }
                // Entries 0 to 6 map to age ranges [i, i+1); the last entry, 合计, is run without
                // any age filter.
                string[] ageArray = new string[] { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁~", "合计" };
                try
                {
                    for (int i = 0; i < ageArray.Length; ++i)
                    {
                        strResult.Append(@"<tr>" + "<td style='text-align:left;'>" + ageArray[i] + "</td>");
                        string newsql = "";
                        // For example, i = 2 gives " and c.age >= 2 and c.age < 3" for the
                        // subqueries and the same range on a for the outer aggregate.
                        if (i != ageArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                        else newsql = string.Format(tmpsql, "", "");
                        // errMessage is not read. When the reader is null or returns no row, that
                        // age group keeps only the label cell appended above.
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                // Zero or empty values (for example a blank rate from the iif)
                                // print as "0", except the remark column, which prints a
                                // non-breaking space.
                                if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0) { if (j != column) strResult.Append("<td style='text-align:right;'>0</td>"); else strResult.Append("<td>&nbsp;</td>"); }
                                else
                                    strResult.Append("<td style='text-align:right;'>" + reader[j].ToString() + "</td>");
                            }
                            strResult.Append(@"</tr>");
                        }
                        if (reader != null) reader.Close();
                    }
                }
                catch (Exception)
                {
                }
                finally { if (reader != null) { if(!reader.IsClosed)reader.Close(); reader = null; } }
                // Closes the development table and appends the footer with its note and signature
                // lines.
                strResult.Append("</tbody></table><div style='font-size:10pt; text-align:left;zoom:1.2;margin-top:40px;width:92%;'><br/><br/>说明：填报每年6-8体检结果<br/><br/><div style='float:left'>制表人（签章）：</div><div style='float:right'>年&nbsp;&nbsp;&nbsp;&nbsp;月&nbsp;&nbsp;&nbsp;&nbsp;日</div></div></div>");

                // Age labels for the growth table; the same positional age ranges apply, with 合计
                // unfiltered.
                string[] iAgeArray = new string[] { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁", "合计" };
                // strResult1 holds only the growth table's title and header. tooth_result starts
                // as a copy of it, and all rows are appended to that copy.
                StringBuilder strResult1 = new StringBuilder(@"<div style='width:100%;text-align:center;'><p style='page-break-before:always;'>&nbsp;</p><div style='width:92%;" + ReportHeadFontStyle + @"margin-top:-30px;'>" +
                   @"表三. 身高（身长）体重增长统计表" +
                           @"<div style='float:left;font-size:12pt;margin:10 0 5 10;'>托幼园所：" + GetSchoolName() +
                               @"</div>" +
                               @"<div style='float:right;font-size:12pt;margin:10 0 5 10;'>年度：" + niandu +
                               @"</div>" +
                       @"</div>");
                strResult1.Append(@"<table class='sgridreporttable' style='width:92%;height:100%;zoom:1.2;' cellspacing='0' cellpadding='12' ><thead><tr><th style='width:12%'>年龄组</th><th style='width:12%'>可比人数</th><th style='width:13%'>身高、体重均<br />增长的人数</th><th style='width:12%'>增长率%</th><th style='width:17%'>身高增长5cm,<br />体重增长1.6kg人数</th><th style='width:12%'>增长合格率%</th><th>备注</th></tr></thead><tbody>");
                StringBuilder tooth_result = new StringBuilder(strResult1.ToString());

                // Joins each child in the current batch (a) to the same pid in the earlier batch
                // (b). Both records need positive height and weight and a non-null HEWE other than
                // 上. kebi counts pairs with growth values present, zengzhang counts pairs where
                // both grew, and hege counts height +5 and weight +1.6 or more. Example: kebi 20
                // and zengzhang 18 give 90.0.
                tmpsql = "select abs(sum(a.INHEIGHT is not null and a.INWEIGHT is not null)) as kebi,abs(sum(a.INHEIGHT>0 and a.INWEIGHT>0)) as zengzhang,iif(kebi<1, '', format(zengzhang/kebi*100, '0.0')),abs(sum(a.INHEIGHT>=5 and a.INWEIGHT>=1.6)) as hege,iif(kebi<1, '', format(hege/kebi*100, '0.0')),'&nbsp;' from medicalrecord a, medicalrecord b where a.medicalid='" + strMedicalid + @"' and b.medicalid = '" + lastMedicalid + @"' and a.pid = b.pid {1} and a.weight > 0 and a.height > 0 and b.weight > 0 and b.height > 0 and a.HEWE is not null and b.HEWE is not null and a.HEWE<>'上' and b.HEWE<>'上'";

                try
                {
                    for (int i = 0; i < iAgeArray.Length; ++i)
                    {
                        tooth_result.Append(@"<tr>" + "<td style='text-align:left;'>" + iAgeArray[i] + "</td>");
                        string newsql = "";
                        // This template has only a {1} slot, so only the a.age range affects the
                        // result; the c filter passed as {0} is discarded by string.Format.
                        if (i != iAgeArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                        else newsql = string.Format(tmpsql, "", "");
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                // Column 5 is the '&nbsp;' remark column and prints blank.
                                if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0) { if (j != 5) tooth_result.Append("<td style='text-align:right;'>0</td>"); else tooth_result.Append("<td>&nbsp;</td>"); }
                                else
                                    tooth_result.Append("<td style='text-align:right;'>" + reader[j].ToString() + "</td>");
                            }
                            tooth_result.Append(@"</tr>");
                        }
                        if (reader != null) reader.Close();
                    }
                }
                catch (Exception)
                {
                }
                finally { if (reader != null) { if (!reader.IsClosed) reader.Close(); reader = null; } }
                // Footer explaining comparable counts and the two rate formulas as text fractions,
                // followed by the signature line.
                tooth_result.Append("</tbody></table><div style='font-size:10pt; text-align:left;zoom:1.2;width:92%;'><br />说明：分析每年6～8月体检结果<br />统计指标：1、可比人数：有两年同期对比测量数值的人数。应剔除W/H≥M+2SD的人数。<br /><br /><span style='margin-left:145px;'>增长人数</span><span style='margin-left:200px;'>体重身高均增长合格人数</span><br /><span style='margin-left:65px;'>2、增长率%=---------×100%</span> <span style='margin-left:50px;'>3、增长合格率%=-------------------------------×100%</span><br /><span style='margin-left:145px;'>可比人数</span><span style='margin-left:230px;'>可比人数</span><br /><br />制表人（签章）：<span style='margin-left:500px;'>年&nbsp;&nbsp;月&nbsp;&nbsp;日</span></div>");

                // Delimited block rather than HTML. Each row is an age label followed by 17 query
                // fields, fields are separated by Sp.s4 and rows by Sp.s6, and the two HEWE totals
                // follow with Sp.s5.
                StringBuilder strResult2 = new StringBuilder("WS4φWS4φ");
                string[] bAgeArray = new string[] { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁", "合计" };
                // Columns are the rickets counts (examined, grade Ⅰ, grades Ⅱ and Ⅲ combined,
                // recovery), then anemia counts by severity, then malnutrition and
                // weight-for-height counts, ending with HEWE 上, 中上 and 上 again.
                tmpsql = "select abs(sum(a.RICKETS is not null and a.RICKETS<>'-1')),abs(sum(a.RICKETS='Ⅰ')),abs(sum(a.RICKETS='Ⅱ'))+abs(sum(a.RICKETS='Ⅲ')),abs(sum(a.RICKETS='恢复期')), abs(sum(a.REHEMATIN is not null)), abs(sum(a.REHEMATIN='轻度')), abs(sum(a.REHEMATIN='中度')), abs(sum(a.REHEMATIN='重度')), abs(sum(a.MALNU is not null)), abs(sum(a.AGEWE='下')), abs(sum(a.MALNU='消瘦')), abs(sum(a.MALNU='发育迟缓')),abs(sum(a.MALNU='严重慢性营养不良')),abs(sum(a.MALNU is not NULL and a.MALNU<>'正常')), abs(sum(a.HEWE='上')),abs(sum(a.HEWE='中上')),abs(sum(a.HEWE='上'))" +
                "from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} " + timingsql1;
                try
                {
                    for (int i = 0; i < bAgeArray.Length; ++i)
                    {
                        string newsql = "";
                        if (i != bAgeArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                        else newsql = string.Format(tmpsql, "", "");
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            // The row label is written only once a result row has been read, so
                            // groups with no reader result leave no trace in this block.
                            strResult2.Append(bAgeArray[i] + Sp.s4);
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                // For rows 4, 5 and 6 (4岁~, 5岁~, 6-7岁) the first four fields, the
                                // rickets columns, are written empty whatever the query returned.
                                if (i > 3 && i < 7 && j < 4)
                                    strResult2.Append("" + Sp.s4);
                                else if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                    strResult2.Append("0" + Sp.s4);
                                else
                                    strResult2.Append(reader[j].ToString() + Sp.s4);
                            }
                            // The trailing field separator is swapped for the row separator, so
                            // each row ends with exactly one Sp.s6.
                            strResult2.Remove(strResult2.Length - Sp.s4.Length, Sp.s4.Length).Append(Sp.s6);
                        }
                        if (reader != null) reader.Close();
                    }
                }
                catch (Exception)
                {
                }
                finally { if (reader != null) { if (!reader.IsClosed) reader.Close(); reader = null; } }
                // These two counts cover the whole batch with no age filter, and they use the comm
                // connection rather than AccessSQL.
                comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.HEWE='中上'" + timingsql1;
                int abcount = int.Parse(comm.ExecuteScalar().ToString());
                comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.HEWE='上'" + timingsql1;
                int abccount = int.Parse(comm.ExecuteScalar().ToString());
                // The final row separator is dropped before the totals are appended. This relies
                // on the loop having appended at least one row, since Remove takes the last
                // Sp.s6.Length characters whatever they are.
                strResult2.Remove(strResult2.Length - Sp.s6.Length, Sp.s6.Length).Append(Sp.s5 + abcount.ToString() + Sp.s5 + abccount.ToString());

                // Caries, vision and LIS data share this block. Each section's rows are separated
                // by Sp.s6, and the caries and vision sections are each closed with Sp.s1.
                StringBuilder strResult3 = new StringBuilder("WS5φWS5φ");
                string[] cAgeArray = new string[] { "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁", "合计" };

                // medicaltable2 stays empty, so it adds nothing to the subqueries below.
                string medicaltable1 = "MedicalRecord", medicaltable2 = "";
                if (toothtype == "1")
                { //个人齿龄模式
                    // In mode "1", CreateTempMedicalTable fills tempmedical, and the caries
                    // queries read from it instead of MedicalRecord. tempmedical is emptied after
                    // this section whatever the mode.
                    CreateTempMedicalTable(strMedicalid, lastMedicalid, toothtype);
                    medicaltable1 = "tempmedical";
                }
                // The field order is fixed by position. 0 expected, 1 examined (CAR1 >= 0), 2
                // children with caries, 3 total caries, 4 children with CAR3 > 0 among those with
                // caries values in both batches, 5 that comparable count, 6 and 7 the CAR2 counts,
                // then the rates 8 to 12. Example: shicha 40, pcar1 10 and ncar1 25 give 25.0 and
                // 0.63.
                tmpsql = "select (select count(pid) from " + medicaltable1 + @" c where c.medicalid = '" + strMedicalid + @"' {0}),(select count(pid) from " + medicaltable1 + @" c where c.medicalid = '" + strMedicalid + @"' " + timingsql2 + @" and c.CAR1 >= 0 {0}) as shicha, " +
                "abs(sum(a.CAR1 > 0)) as pcar1, sum(a.CAR1) as ncar1" +
                ",(select count(c.pid) from " + medicaltable1 + " c, medicalrecord b where c.medicalid = '" + strMedicalid + @"' and b.medicalid='" + lastMedicalid + @"' and c.CAR3 > 0 and b.car<>'' and c.car<>'' and c.pid = b.pid " + medicaltable2 + timingsql2 + " " + timingsql3 + " {0}) as pcar3" +
                ", (select count(c.pid) from " + medicaltable1 + " c, medicalrecord b where c.medicalid = '" + strMedicalid + @"' and b.medicalid='" + lastMedicalid + @"' and b.car<>'' and c.car<>'' and c.pid = b.pid " + medicaltable2 + timingsql2 + " " + timingsql3 + " {0}) as kebi, " +
                "abs(sum(a.CAR2 > 0)) as pcar2, sum(a.CAR2) as ncar2" +
                ", iif(shicha <= 0, '', format(pcar1/shicha*100, '0.0')), iif(shicha <= 0, '', format(ncar1/shicha, '0.00')), iif(kebi <= 0, '', format(pcar3/kebi*100, '0.0')), iif(pcar1 <= 0, '', format(pcar2/pcar1*100, '0.0')), iif(pcar1 <= 0, '', format(ncar2/ncar1*100, '0.0'))" + " from " + medicaltable1 + " a where a.medicalid='" + strMedicalid + "' {1} " + timingsql1;
                try
                {
                    for (int i = 0; i < cAgeArray.Length; ++i)
                    {
                        string newsql = "";
                        // Caries rows start at age 2, so i = 0 covers [2, 3) and i = 4 covers [6,
                        // 7). The 合计 row uses [2, 7) rather than no filter.
                        if (i != cAgeArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + (i + 2) + " and c.age < " + (i + 3), " and a.age >= " + (i + 2) + " and a.age < " + (i + 3));
                        else newsql = string.Format(tmpsql, " and c.age>=" + 2 + " and c.age<" + 7 + " ", " and a.age>=" + 2 + " and a.age<" + 7 + "");
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            strResult3.Append(cAgeArray[i] + Sp.s4);
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                {
                                    // Fields 8 to 12 are rates, so a zero or blank rate is written
                                    // as "0.0"; counts are written as "0".
                                    if (j == 8 || j == 9 || j == 10 || j == 11 || j == 12)
                                        strResult3.Append("0.0" + Sp.s4);
                                    else
                                        strResult3.Append("0" + Sp.s4);
                                }
                                else
                                    strResult3.Append(reader[j].ToString() + Sp.s4);
                            }
                            strResult3.Remove(strResult3.Length - Sp.s4.Length, Sp.s4.Length).Append(Sp.s6);
                        }
                        if (reader != null) reader.Close();
                    }
                }
                catch (Exception)
                {
                }
                finally { if (reader != null) { if (!reader.IsClosed) reader.Close(); reader = null; } }
                // The last row separator is replaced by Sp.s1, which marks the end of the caries
                // section.
                strResult3.Remove(strResult3.Length - Sp.s6.Length, Sp.s6.Length);
                strResult3.Append(Sp.s1);
                // tempmedical is emptied even when toothtype was not "1"; the MedicalRecord name
                // is then restored for the vision queries.
                AccessSQL.ExecuteNonQuery(@"delete from tempmedical", out errMessage);
                medicaltable1 = "medicalrecord";
                string[] dAgeArray = new string[] { "3岁~", "4岁~", "5岁~", "6-7岁", "合计" };
                // Vision fields by position: 0 expected, 1 examined (REEYE present), 2 initial 低常,
                // 3 referred, 4 amblyopia (EYECHECK 3, 10–16 or 20), 5 other EYECHECK > 1, 6 total
                // abnormal, 7 abnormal rate, 8 corrected, 9 correction rate, 10 and 11 CHL counts.
                // Access lets the later expressions reuse the ruoshi and zongdichang aliases.
                tmpsql = @"select (select count(pid) from " + medicaltable1 + " c where c.medicalid = '" + strMedicalid + @"' {0})," +
                    "(select count(pid) from " + medicaltable1 + " c where c.medicalid = '" + strMedicalid + @"' " + timingsql2 + " and REEYE is not null {0}) as shicha," +
                    "abs(sum(a.REEYE='低常')) as yuandichang, abs(sum(a.EYECHECK>=1)) as jiuzhen, " +
                    " abs(sum(a.EYECHECK=3 or (a.EYECHECK>=10 and a.EYECHECK<=16) or a.EYECHECK=20)) as ruoshi, " +
                    "abs(sum(a.EYECHECK>1))-ruoshi, abs(sum((a.EYECHECK>1 and (a.REEYE='(-)' or a.reeye is null))  or (a.REEYE='低常' and (a.EYECHECK in (1,-1) or a.eyecheck is null)) or (a.EYECHECK>1  and a.REEYE='低常'))-sum(a.reeye='低常' and a.eyecheck=1)) as zongdichang, iif(shicha <= 0, '', format(zongdichang/shicha*100, '0.0')), " +
                    "abs(sum(a.EYECORRECT=1)) as jiaozhi, iif(zongdichang < 1, '', format(jiaozhi/zongdichang*100, '0.0'))" +
                    ", abs(sum(a.CHL=1)), abs(sum(a.CHLCORRECT=1))" +
                    " from " + medicaltable1 + " a where a.medicalid='" + strMedicalid + "' {1} " + timingsql1;
                try
                {
                    // The loop starts at 1, so the 3岁~ entry is never queried. i = 1 covers [4,
                    // 5), i = 3 covers [6, 7), and the 合计 row uses [4, 7).
                    for (int i = 1; i < dAgeArray.Length; ++i)
                    {
                        string newsql = "";
                        if (i != dAgeArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + (i + 3) + " and c.age < " + (i + 4), " and a.age >= " + (i + 3) + " and a.age < " + (i + 4));
                        else newsql = string.Format(tmpsql, " and c.age>=" + 4 + " and c.age<" + 7 + " ", " and a.age>=" + 4 + " and a.age<" + 7 + "");
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            strResult3.Append(dAgeArray[i] + Sp.s4);
                            // A zero or blank value in fields 3 to 6, 9 or 10 is written as a
                            // non-breaking space; other zero fields are written as "0".
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                if (i == 0)
                                    strResult3.Append("-" + Sp.s4);
                                else if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                    if (j >= 3 && j < 7 || j == 9 || j == 10)
                                        strResult3.Append("&nbsp;" + Sp.s4);
                                    else
                                        strResult3.Append("0" + Sp.s4);
                                else
                                    strResult3.Append(reader[j].ToString() + Sp.s4);
                            }
                            strResult3.Remove(strResult3.Length - Sp.s4.Length, Sp.s4.Length).Append(Sp.s6);
                        }
                        if (reader != null) reader.Close();
                    }
                }
                catch (Exception)
                {
                }
                finally { if (reader != null) { if (!reader.IsClosed) reader.Close(); reader = null; } }
                // The vision section is closed the same way as the caries section, with Sp.s1
                // replacing the last row separator.
                strResult3.Remove(strResult3.Length - Sp.s6.Length, Sp.s6.Length);
                strResult3.Append(Sp.s1);

                string[] eAgeArray = new string[] { "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6岁~", "合计" };
                // LIS fields: expected, examined (lis present), LIS = 2 now, LIS = 2 in both
                // batches for the same pid, then three follow-up counts. The template appends
                // timingsql1 before the {1} age filter.
                tmpsql = @"select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' {0})," +
                    "(select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + @"' " + timingsql2 + " and lis is not null {0}) as shicha," +
                    "abs(sum(a.lis = 2)), (select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + strMedicalid + @"' and b.medicalid='" + lastMedicalid + @"' and c.LIS = 2 and b.LIS = 2 and c.pid = b.pid {0}), abs(sum(a.LISCHECK>=1)), abs(sum(a.LISCHECK=2)), abs(sum(a.LISCORRECT=1))" +
                    " from medicalrecord a where a.medicalid='" + strMedicalid + @"' " + timingsql1 + " {1}";
                try
                {
                    for (int i = 0; i < eAgeArray.Length; ++i)
                    {
                        string newsql = "";
                        // i = 0 covers ages [1, 2) and i = 5 covers [6, 7); the 合计 row covers [1,
                        // 7).
                        if (i != eAgeArray.Length - 1) newsql = string.Format(tmpsql, " and c.age >= " + (i + 1) + " and c.age < " + (i + 2), " and a.age >= " + (i + 1) + " and a.age < " + (i + 2));
                        else newsql = string.Format(tmpsql, " and c.age>=" + 1 + " and c.age<" + 7 + " ", " and a.age>=" + 1 + " and a.age<" + 7 + "");
                        reader = AccessSQL.ExecuteReader(newsql, out errMessage);
                        if (reader != null && reader.Read())
                        {
                            strResult3.Append(eAgeArray[i] + Sp.s4);
                            for (int j = 0; j < reader.FieldCount; ++j)
                            {
                                // A zero or blank value in fields after index 3 is written as a
                                // non-breaking space, and the continue skips the generic handling
                                // below.
                                if (j > 3)
                                {
                                    if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                    {
                                        strResult3.Append("&nbsp;" + Sp.s4);
                                        continue;
                                    }
                                }
                                // In fields 0 to 3 only an empty value becomes "0"; a literal "0"
                                // already prints as itself through the else branch.
                                if (reader[j].ToString().Length == 0)
                                    strResult3.Append("0" + Sp.s4);
                                else
                                    strResult3.Append(reader[j].ToString() + Sp.s4);
                            }
                            strResult3.Remove(strResult3.Length - Sp.s4.Length, Sp.s4.Length).Append(Sp.s6);
                        }
                        if (reader != null) reader.Close();
                    }
                    // This removal sits inside the try, so it is skipped when a query throws; the
                    // catch block appends six field separators instead.
                    strResult3.Remove(strResult3.Length - Sp.s6.Length, Sp.s6.Length);
                }
                catch (Exception)
                {
                    strResult3.Append(Sp.s4 + Sp.s4 + Sp.s4 + Sp.s4 + Sp.s4 + Sp.s4);
                }
                finally { if (reader != null) { if (!reader.IsClosed) reader.Close(); reader = null; } }

                // Flat list of values, each followed by Sp.s6, in groups of count, denominator and
                // percentage. There are 6 values for ages 0–3, 3 for ages 3–7 and 19 for the whole
                // batch.
                StringBuilder strResult4 = new StringBuilder("WS7φWS7φ");
                comm.CommandText = "select count(1) from MedicalRecord a where Medicalid='" + strMedicalid + "' and a.age>=0 and a.age<3 " + timingsql1;
                int a0_3 = int.Parse(comm.ExecuteScalar().ToString());
                // An empty 0–3 group writes six zeros. This keeps the positions fixed and avoids
                // dividing by zero.
                if (a0_3 == 0)
                {
                    strResult4.Append("0" + Sp.s6 + "0" + Sp.s6 + "0" + Sp.s6 + "0" + Sp.s6 + "0" + Sp.s6 + "0" + Sp.s6);
                }
                else
                {
                    // Rickets counts only non-null values other than 无; the anemia count below
                    // treats （-） as normal.
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.age>=0 and a.age<3 and a.RICKETS is not null and a.rickets<>'无'" + timingsql1;
                    int a0_3rickets = int.Parse(comm.ExecuteScalar().ToString());
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.age>=0 and a.age<3 and a.REHEMATIN is not null and a.REHEMATIN<>'（-）'" + timingsql1;
                    int a0_3rema = int.Parse(comm.ExecuteScalar().ToString());
                    // Each percentage is the count passed through Function.DoubleParse, multiplied
                    // by 100, divided by the group total and formatted with two decimals. For
                    // example, 3 of 40 children computes 3 × 100 / 40.
                    strResult4.Append(a0_3rickets.ToString() + Sp.s6 + a0_3.ToString() + Sp.s6 + (Function.DoubleParse(a0_3rickets.ToString()) * 100 / a0_3).ToString("F2") + Sp.s6 +
                        a0_3rema.ToString() + Sp.s6 + a0_3.ToString() + Sp.s6 + (Function.DoubleParse(a0_3rema.ToString()) * 100 / a0_3).ToString("F2") + Sp.s6);
                }

                comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.age>=3 and a.age<7"+timingsql1;
                int a3_7 = int.Parse(comm.ExecuteScalar().ToString());
                if (a3_7 == 0)
                {
                    // An empty 3–7 group writes three zeros, matching the three values written
                    // when it has records.
                    strResult4.Append("0" + Sp.s6 + "0" + Sp.s6 + "0" + Sp.s6);
                }
                else
                {
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.age>=3 and a.age<7 and a.REHEMATIN<>'（-）' and a.REHEMATIN is not null"+timingsql1;
                    int a3_7rema = int.Parse(comm.ExecuteScalar().ToString());
                    strResult4.Append(a3_7rema.ToString() + Sp.s6 + a3_7.ToString() + Sp.s6 + (Function.DoubleParse(a3_7rema.ToString()) * 100 / a3_7).ToString("F2") + Sp.s6);
                }
                // The whole-batch total is the denominator for most of the remaining percentages.
                comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' " + timingsql1;
                int aall = int.Parse(comm.ExecuteScalar().ToString());
                if (aall == 0)
                {
                    // 19 zeros match the 19 values written in the else branch: 3 for anemia, 3 for
                    // under-5 malnutrition, 3 for all malnutrition, 4 malnutrition rates, then 3
                    // and 3 for the two fat counts. No trailing separator is added, matching the
                    // last value written there.
                    strResult4.Append(string.Join(Sp.s6, Enumerable.Repeat("0", 19).ToArray()));
                }
                else
                {
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.REHEMATIN <> '（-）' and a.REHEMATIN is not null" + timingsql1;
                    int arema = int.Parse(comm.ExecuteScalar().ToString());

                    strResult4.Append(arema.ToString() + Sp.s6 + aall.ToString() + Sp.s6 + (Function.DoubleParse(arema.ToString()) * 100 / aall).ToString("F2") + Sp.s6);

                    // Malnutrition under age 5 uses its own denominator, ball. ball can be 0 even
                    // when aall is not, so that percentage is guarded and written as "0".
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.MALNU <> '正常' and a.AGE>=0 and a.AGE<5 and a.MALNU is not null" + timingsql1;
                    int balancagenot = int.Parse(comm.ExecuteScalar().ToString());
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.AGE>=0 and a.AGE<5 " + timingsql1;
                    int ball = int.Parse(comm.ExecuteScalar().ToString());

                    strResult4.Append(balancagenot.ToString() + Sp.s6 + ball.ToString() + Sp.s6 + (ball == 0 ? "0" : (Function.DoubleParse(balancagenot.ToString()) * 100 / ball).ToString("F2")) + Sp.s6);

                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.MALNU <> '正常' and a.MALNU is not null" + timingsql1;
                    int balanceall = int.Parse(comm.ExecuteScalar().ToString());
                    strResult4.Append(balanceall.ToString() + Sp.s6 + aall.ToString() + Sp.s6 + (Function.DoubleParse(balanceall.ToString()) * 100 / aall).ToString("F2") + Sp.s6);


                    // These four counts share aall as their denominator and are written as
                    // percentages only, without their counts.
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.AGEWE='下'" + timingsql1;
                    int malnu1 = int.Parse(comm.ExecuteScalar().ToString());
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.MALNU = '消瘦'" + timingsql1;
                    int malnu2 = int.Parse(comm.ExecuteScalar().ToString());
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.MALNU = '发育迟缓'" + timingsql1;
                    int malnu3 = int.Parse(comm.ExecuteScalar().ToString());
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.MALNU = '严重慢性营养不良'" + timingsql1;
                    int malnu4 = int.Parse(comm.ExecuteScalar().ToString());

                    strResult4.Append((Function.DoubleParse(malnu1.ToString()) * 100 / aall).ToString("F2") + Sp.s6);
                    strResult4.Append((Function.DoubleParse(malnu2.ToString()) * 100 / aall).ToString("F2") + Sp.s6);
                    strResult4.Append((Function.DoubleParse(malnu3.ToString()) * 100 / aall).ToString("F2") + Sp.s6);
                    strResult4.Append((Function.DoubleParse(malnu4.ToString()) * 100 / aall).ToString("F2") + Sp.s6);

                    // fat counts HEWE 上 records that have COMFAT and WEIGHT values. fat1 counts
                    // FAT values other than 超重 and 正常.
                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.HEWE = '上' AND a.COMFAT is not null AND a.WEIGHT is not null" + timingsql1;
                    int fat = int.Parse(comm.ExecuteScalar().ToString());

                    comm.CommandText = "select count(1) from MedicalRecord a where a.Medicalid='" + strMedicalid + "' and a.FAT<>'超重' and a.FAT<>'正常' and a.FAT is not null" + timingsql1;
                    int fat1 = int.Parse(comm.ExecuteScalar().ToString());

                    strResult4.Append(fat.ToString() + Sp.s6 + aall.ToString() + Sp.s6 + (Function.DoubleParse(fat.ToString()) * 100 / aall).ToString("F2") + Sp.s6);
                    // The last value has no trailing separator, so the block ends directly after
                    // the final percentage.
                    strResult4.Append(fat1.ToString() + Sp.s6 + aall.ToString() + Sp.s6 + (Function.DoubleParse(fat1.ToString()) * 100 / aall).ToString("F2"));
                }

                // The part order is fixed: development table, growth table, WS4 block, WS5 block,
                // WS7 block, joined with Sp.s2.
                return strResult.ToString() + Sp.s2 + tooth_result.ToString() + Sp.s2 + strResult2.ToString() + Sp.s2 + strResult3.ToString() + Sp.s2 + strResult4.ToString();
            
            }
            catch (Exception)
            {
                // Errors from the scalar counts, for example int.Parse on a result or a failed
                // query, land here and discard the whole report. Errors inside the per-table loops
                // are caught locally instead.
                return "";
            }
            finally
            {
                // The finally block closes only the local connection; the readers from AccessSQL
                // are closed in each loop's own finally block.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
    }
}
