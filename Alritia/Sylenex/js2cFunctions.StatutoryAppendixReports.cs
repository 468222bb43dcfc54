/*
 * Builds the data for three statistical report forms. Each method runs Access SQL aggregate
 * queries through AccessSQL and pairs each result column with a key taken from an SHBFormat lookup
 * table. The pairs are collected in a StringBuilder, followed by the dljgmc value from getdljgmc
 * and the report period under yyyymm. The method then adds a leading brace and backslash-escapes
 * every double quote, so the caller gets an escaped JSON-style object string. Most counts use
 * abs(sum(condition)), because Access evaluates a true comparison as -1. Any exception returns an
 * empty string, and finally blocks close whatever readers are still open.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using mshtml;
using Microsoft.Win32;
using System.Drawing.Imaging;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 上海市班级保健情况统计报表 汇总表2008.6

        /// <summary>
        /// Returns one escaped object with three parts. The first is per-age-band counts for ages 0
        /// to 6 from medicalrecord. The second is left-eye and right-eye value distributions for
        /// 3-year-olds, by sex. The third is a yybl array listing the records whose MALNU is set
        /// and not '正常'.
        /// </summary>
        public static string SHBAccessory0to62(string thisMedicalid, string lastMedicalid, string year, string location)
        {
            StringBuilder myValue = new StringBuilder();
            StringBuilder jione = new StringBuilder();
            StringBuilder resb_jlyyqk_2006 = new StringBuilder();

            // Doubles single quotes so an id cannot end the quoted SQL literal early. A null id
            // becomes an empty string.
            thisMedicalid = (thisMedicalid ?? "").Replace("'", "''");
            lastMedicalid = (lastMedicalid ?? "").Replace("'", "''");

            string laiyuan = "";
            string lybiao1 = "";
            string lybiao2 = "";
            // Chooses the location filter. "0" adds no filter. "1" allows three values or null,
            // and "3" allows two values or null. Any other value, including null, keeps only the
            // remaining three values and does not match null. There are three versions because the
            // queries use alias a, alias c, or no alias.
            if (location == "0")
            {
                laiyuan = "";
                lybiao1 = "";
                lybiao2 = "";
            }
            else if (location == "1")
            {
                laiyuan = " and (a.[location] in ('本片','本区外片','本市外区') or a.[location] is null)";
                lybiao1 = " and (c.[location] in ('本片','本区外片','本市外区') or c.[location] is null)";
                lybiao2 = " and ([location] in ('本片','本区外片','本市外区') or [location] is null)";
            }
            else if (location == "3")
            {
                laiyuan = " and (a.[location] in ('本片','本区外片') or a.[location] is null)";
                lybiao1 = " and (c.[location] in ('本片','本区外片') or c.[location] is null)";
                lybiao2 = " and ([location] in ('本片','本区外片') or [location] is null)";
            }
            else
            {
                laiyuan = " and a.[location] in ('外埠','外籍','港澳台')";
                lybiao1 = " and c.[location] in ('外埠','外籍','港澳台')";
                lybiao2 = " and [location] in ('外埠','外籍','港澳台')";
            }
            int i, j;
            string sql, error;
            OleDbDataReader dataReader = null;
            OleDbDataReader dataReader1 = null, dataReader2 = null;
            string sice;
            // Placeholder {0} filters the outer alias a and {1} filters the subqueries' alias c.
            // The first column counts this period's records with positive height and weight. Next
            // come five-grade counts for AGEWE, AGEHE and HEWE. Three subqueries then join this
            // period to the last period on pid, where HEWE is not '上' in either period, and count
            // rows whose INHEIGHT/INWEIGHT are non-null, are positive, and reach at least 5 and
            // 1.6. Column positions must match the rows of streb_jtettjfb1.
            sice = "select (select count(c.pid) from medicalrecord c where c.medicalid = '" + thisMedicalid + "' and c.height > 0 and c.weight > 0 " + lybiao1 + "  {1})," +
                    "abs(sum(a.AGEWE = '上')),abs(sum(a.AGEWE = '中上')),abs(sum(a.AGEWE = '中')),abs(sum(a.AGEWE = '中下')),abs(sum(a.AGEWE = '下'))," +
                    " abs(sum(a.AGEHE = '上')),abs(sum(a.AGEHE = '中上')),abs(sum(a.AGEHE = '中')),abs(sum(a.AGEHE = '中下')),abs(sum(a.AGEHE = '下'))," +
                    " abs(sum(a.HEWE = '上')),abs(sum(a.HEWE = '中上')),abs(sum(a.HEWE = '中')),abs(sum(a.HEWE = '中下')),abs(sum(a.HEWE = '下'))," +
                    "(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastMedicalid + "' and c.INHEIGHT is not null and c.INWEIGHT is not null and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid " + lybiao1 + " {1})," +
                    "(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastMedicalid + "' and c.INHEIGHT>0 and c.INWEIGHT>0 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid " + lybiao1 + " {1})," +
                    "(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisMedicalid + "' and b.medicalid='" + lastMedicalid + "' and c.INHEIGHT>=5 and c.INWEIGHT>=1.6 and c.HEWE <> '上' and b.HEWE <> '上' and c.pid = b.pid " + lybiao1 + " {1})," +
                    "abs(sum(a.HEWE = '中上')), abs(sum(a.HEWE = '上')), abs(sum(a.HEWE = '上')),"

                    + " abs(sum(a.MALNU <> '正常' and a.MALNU is not null)), abs(sum(a.MALNU = '严重慢性营养不良')), abs(sum(a.CHL = 1))"

                    + " from MedicalRecord a where a.medicalid='" + thisMedicalid + "' {0} and a.weight > 0 and a.height > 0  " + laiyuan;

            try
            {

                // Each pass covers a one-year band. For example, i=2 gives age >= 2 and age < 3.
                // The same band goes into both placeholders, so the subqueries and the outer
                // aggregate count the same children.
                for (i = 0; i < 7; i++)
                {
                    if (i == 7)
                    {
                        sql = string.Format(sice, "", "");
                    }
                    else
                    {
                        sql = string.Format(sice, " and a.age >= " + i.ToString() + " and a.age < " + (i + 1).ToString(), " and c.age >= " + i.ToString() + " and c.age < " + (i + 1).ToString());
                    }
                    dataReader = AccessSQL.ExecuteReader(sql, out error);
                    // The reader is null when the query fails. Column j takes its key from
                    // streb_jtettjfb1[j, i], and columns with an empty key are skipped. An empty
                    // value, such as a sum over no rows, is written as "0". Every pair ends with a
                    // comma, which the later keys follow.
                    if (dataReader != null && dataReader.Read())
                    {
                        for (j = 0; j < dataReader.FieldCount; j++)
                        {
                            if (SHBFormat.streb_jtettjfb1[j, i] != "")
                            {
                                jione.Append("\"" + SHBFormat.streb_jtettjfb1[j, i] + "\":\"" + (dataReader[j].ToString() == "" ? "0" : dataReader[j].ToString()) + "\",");
                            }
                        }
                    }
                    // Closes each reader before the next band's query, so dataReader holds at most
                    // one open reader.
                    if (dataReader != null && !dataReader.IsClosed)
                    {
                        dataReader.Close();
                        dataReader = null;
                    }
                }
                // Counts left and right eye values in half-open ranges for age 3 to 4, giving 14
                // columns. For example, 0.25 falls in the 0.25–0.3 range, and anything from 1.0 up
                // goes in the last range.
                string byl = "select abs(sum(leye>=0.1 and leye<0.2)),abs(sum(leye>=0.2 and leye<0.25))," +
                            "abs(sum(leye>=0.25 and leye<0.3)),abs(sum(leye>=0.3 and leye<0.5))," +
                            "abs(sum(leye>=0.5 and leye<0.7)),abs(sum(leye>=0.7 and leye<1.0))," +
                            "abs(sum(leye>=1.0)),abs(sum(reye>=0.1 and reye<0.2))," +
                            "abs(sum(reye>=0.2 and reye<0.25)),abs(sum(reye>=0.25 and reye<0.3))," +
                            "abs(sum(reye>=0.3 and reye<0.5)),abs(sum(reye>=0.5 and reye<0.7))," +
                            "abs(sum(reye>=0.7 and reye<1.0)),abs(sum(reye>=1.0)) from medicalrecord" +
                            " where medicalid='" + thisMedicalid + "' and age >= 3 and age < 4 and height >0 and weight > 0 " + lybiao2;
                // The sex filter for pass i is appended to byl, and the results are keyed by
                // column i of streb_jtettjfb2.
                string[] bylSex = { " and sex='男'", " and sex='女'", string.Empty };
                // This reader is opened once, before the sex loop, and read in two places. Its
                // columns are pname, sex, age, height, agehe, weight, agewe, hewe.
                dataReader2 = AccessSQL.ExecuteReader("select pname, sex, age, height, agehe, weight, agewe, hewe from medicalrecord where medicalid='" + thisMedicalid + "' and (MALNU is not null and MALNU <> '正常') " + lybiao2, out error);
                for (i = 0; i < 2; i++)
                {
                    dataReader1 = AccessSQL.ExecuteReader(byl + bylSex[i], out error);
                    if (dataReader1 != null && dataReader1.Read())
                    {
                        for (j = 0; j < dataReader1.FieldCount; j++)
                        {
                            string blone = (dataReader1[j].ToString().Length == 0 ? "0" : dataReader1[j].ToString());
                            if (SHBFormat.streb_jtettjfb2[j, i] != "")
                            {
                                jione.Append("\"" + SHBFormat.streb_jtettjfb2[j, i] + "\":\"" + blone + "\",");
                            }
                        }
                        dataReader1.Close();
                        // Each sex pass takes one row from dataReader2, but only when the vision
                        // query returned a row. The while loop below continues from the next
                        // unread row, so each record appears in yybl once.
                        if (dataReader2 != null && dataReader2.Read())
                        {
                            resb_jlyyqk_2006.Append("[");
                            for (j = 0; j < dataReader2.FieldCount; j++)
                            {
                                string ctwo;
                                // Height is joined with agehe, and weight with agewe, and the
                                // index skips the paired column. Eight columns become six strings,
                                // for example
                                // ["pname","sex","age","height,agehe","weight,agewe","hewe"].
                                if (j == 3 || j == 5)
                                {
                                    ctwo = dataReader2[j].ToString() + "," + dataReader2[j + 1].ToString();
                                    j++;
                                }
                                else
                                {
                                    ctwo = dataReader2[j].ToString();
                                }
                                resb_jlyyqk_2006.Append("\"" + ctwo + "\"");
                                // The check uses j after the pair skip. This puts a comma after
                                // every element except the last.
                                if (j < dataReader2.FieldCount - 1)
                                {
                                    resb_jlyyqk_2006.Append(",");
                                }
                            }
                            resb_jlyyqk_2006.Append("],");
                        }
                    }
                    if (dataReader1 != null && !dataReader1.IsClosed)
                    {
                        dataReader1.Close();
                        dataReader1 = null;
                    }
                }
                // Writes the remaining rows in the same six-element format.
                while (dataReader2 != null && dataReader2.Read())
                {
                    resb_jlyyqk_2006.Append("[");
                    for (j = 0; j < dataReader2.FieldCount; j++)
                    {
                        string rtwo = j == 3 || j == 5 ? dataReader2[j].ToString() + "," + dataReader2[j + 1].ToString() : dataReader2[j].ToString();
                        resb_jlyyqk_2006.Append("\"" + rtwo + "\"");
                        j += (j == 3 || j == 5 ? 1 : 0);
                        resb_jlyyqk_2006.Append(j < dataReader2.FieldCount - 1 ? "," : "");
                    }
                    resb_jlyyqk_2006.Append("],");
                }
            }
            catch (Exception)
            {
                // Any failure discards everything built so far.
                return "";
            }
            finally
            {
                // Closes readers left open when an exception stopped the loops early.
                if (dataReader1 != null && !dataReader1.IsClosed)
                {
                    dataReader1.Close();
                    dataReader1 = null;
                }
                if (dataReader != null && !dataReader.IsClosed)
                {
                    dataReader.Close();
                    dataReader = null;
                }
                if (dataReader2 != null && !dataReader2.IsClosed)
                {
                    dataReader2.Close();
                    dataReader2 = null;
                }
            }

            // Adds the per-band and vision pairs, then the yybl array with its trailing comma
            // trimmed, then dljgmc and the period, which closes the brace.
            myValue.Append(jione.ToString());
            myValue.Append("\"yybl\":[");
            myValue.Append(resb_jlyyqk_2006.ToString().TrimEnd(',') + "],");
            myValue.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
            myValue.Append("\"yyyymm\":\"" + year + "\"}");
            // Adds the opening brace and escapes every quote, giving text such as
            // {\"key\":\"0\",...}.
            return "{" + myValue.ToString().Replace("\"", "\\\"");
        }
        #endregion
        #region 上海市班级保健情况统计报表 汇总表2008.3

        /// <summary>
        /// Averages duty_member counts by sex and one-year age band over twelve attendance periods
        /// of the given year.
        /// </summary>
        public static string SHBBaojianrenyuan(string niandu)
        {

            StringBuilder myValue = new StringBuilder();
            // Eight rows of [male, female, total]. The loops fill rows 0 to 6.
            int[][] rsone = new int[8][] { new int[3], new int[3], new int[3], new int[3], new int[3], new int[3], new int[3], new int[3] };
            int r = 0;
            OleDbDataReader dataReader = null;
            try
            {
                // GetDateArray receives the year with "-08" appended, and entries 0 to 11 are
                // used. Each entry, prefixed with 'at', is matched against attid.
                string[] attid = GetDateArray(niandu + "-08");
                for (int i = 0; i < 12; i++)
                {
                    string sql = "select count(1) from duty_member where attid = 'at" + attid[i] + "'";
                    string error;
                    // r counts the periods that have at least one member and becomes the divisor
                    // for the averages. A result that does not parse as an int throws and returns
                    // "".
                    int rst = int.Parse(AccessSQL.ExecuteScalar(sql, out error).ToString());
                    if (rst != 0) { r++; }
                    for (int j = 0; j < 7; j++)
                    {
                        // Each band j adds age >= j and age < j+1 to the per-sex counts.
                        sql = "select abs(sum(sex = '男')), abs(sum(sex = '女')) from duty_member where attid = 'at" + attid[i] + "'";
                        if (j != 7)
                        {
                            sql = sql + " and age>=" + j + " and age<" + (j + 1);
                        }
                        dataReader = AccessSQL.ExecuteReader(sql, out error);
                        if (dataReader != null)
                        {
                            if (dataReader.Read())
                            {
                                // Skips the band when both counts are zero or both are empty. The
                                // reader is closed before continue so it is not left open.
                                if (dataReader[0].ToString() == "0" && dataReader[1].ToString() == "0" || dataReader[0].ToString() == string.Empty && dataReader[1].ToString() == string.Empty)
                                {
                                    dataReader.Close();
                                    continue;
                                }
                                rsone[j][0] += int.Parse(dataReader[0].ToString());
                                rsone[j][1] += int.Parse(dataReader[1].ToString());
                            }
                            dataReader.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed)
                {
                    dataReader.Close();
                    dataReader = null;
                }
            }

            // Rounds each average up. For example, 25 males over r = 12 periods gives 25/12 ≈
            // 2.08, which becomes 3. When r is 0 the totals stay 0. The combined total is
            // computed, but only the male and female values are written.
            for (int g = 0; g < 7; g++)
            {
                if (r > 0)
                {
                    rsone[g][0] = int.Parse((Math.Ceiling(double.Parse(rsone[g][0].ToString()) / r)).ToString());
                    rsone[g][1] = int.Parse((Math.Ceiling(double.Parse(rsone[g][1].ToString()) / r)).ToString());
                    rsone[g][2] = rsone[g][0] + rsone[g][1];
                }
                // Row 0 of streb_bjryqk_2008 holds the male keys and row 1 the female keys,
                // indexed by band g.
                myValue.Append("\"" + SHBFormat.streb_bjryqk_2008[0, g] + "\":\"" + rsone[g][0] + "\",");
                myValue.Append("\"" + SHBFormat.streb_bjryqk_2008[1, g] + "\":\"" + rsone[g][1] + "\",");
            }
            // Every key in streb_bjryqk_20081 is written with an empty value.
            for (int t = 0; t < SHBFormat.streb_bjryqk_20081.Length; t++)
            {
                myValue.Append("\"" + SHBFormat.streb_bjryqk_20081[t] + "\":\"\",");
            }
            myValue.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
            myValue.Append("\"yyyymm\":\"" + niandu + "\"}");
            return "{" + myValue.ToString().Replace("\"", "\\\"");
        }


        #endregion

        /// <summary>
        /// 体检统计表
        /// </summary>
        /// <param name="thisPhysicalid">统计的体检期id</param>
        /// <param name="year">统计期</param>
        /// <returns></returns>
        public static string PhysicalSHBReport3to6(string thisPhysicalid, string year)
        {
            // Doubles single quotes so the id stays inside its SQL literal. A null id becomes an
            // empty string.
            thisPhysicalid = (thisPhysicalid ?? "").Replace("'", "''");
            // The first column counts every record in the band whatever its level. The second
            // column adds up the five SHEWE categories. Then come counts for the three passing
            // levels, each SHEWE category, and the scores 5, 4, 3 and 2 for each of seven test
            // items. Apart from the first column, the outer query keeps only the four listed level
            // values.
            string sice = "select " +
                    "(select count(pid) from physicalrecord where physicalid='" + thisPhysicalid + "' {0})," +
                    " (abs(sum([SHEWE]='消瘦'))+abs(sum([SHEWE]='偏下'))+abs(sum([SHEWE]='5分'))+abs(sum([SHEWE]='偏上'))+abs(sum([SHEWE]='肥胖')))," +
                    " abs(sum([level]='优秀级')), abs(sum([level]='良好级')), abs(sum([level]='及格级'))," +
                    " abs(sum([SHEWE]='消瘦')), abs(sum([SHEWE]='偏下')),abs(sum([SHEWE]='5分')),abs(sum([SHEWE]='偏上')),abs(sum([SHEWE]='肥胖')),  " +

                    " abs(sum([SHEAGE]=5)), abs(sum([SHEAGE]=4)), abs(sum([SHEAGE]=3)), abs(sum([SHEAGE]=2)), " +
                    " abs(sum([SRUN]=5)), abs(sum([SRUN]=4)), abs(sum([SRUN]=3)), abs(sum([SRUN]=2)), " +
                    " abs(sum([SJUMP]=5)), abs(sum([SJUMP]=4)), abs(sum([SJUMP]=3)), abs(sum([SJUMP]=2)), " +
                    " abs(sum([SSOFTBALL]=5)), abs(sum([SSOFTBALL]=4)), abs(sum([SSOFTBALL]=3)), abs(sum([SSOFTBALL]=2)), " +
                    " abs(sum([SDJUMP]=5)), abs(sum([SDJUMP]=4)), abs(sum([SDJUMP]=3)), abs(sum([SDJUMP]=2)), " +
                    " abs(sum([SANTE]=5)), abs(sum([SANTE]=4)), abs(sum([SANTE]=3)), abs(sum([SANTE]=2)), " +
                    " abs(sum([SBALANCEBEAM]=5)), abs(sum([SBALANCEBEAM]=4)), abs(sum([SBALANCEBEAM]=3)), abs(sum([SBALANCEBEAM]=2)) " +
                " from physicalrecord where physicalid='" + thisPhysicalid + "' {0} and [level] in ('优秀级','良好级','及格级','不及格')";
            string error;
            OleDbDataReader dataReader = null;
            StringBuilder myValue = new StringBuilder();

            try
            {
                // Bands run from age 3 up to age 7. For example, i=1 gives age >= 3 and age < 4,
                // and its keys come from column 0 of streb_ettzjcnb_2009.
                for (int i = 1; i < 5; i++)
                {
                    dataReader = AccessSQL.ExecuteReader(string.Format(sice, " and age >= " + (i + 2).ToString() + " and age < " + (i + 3).ToString()), out error);
                    if (dataReader != null && dataReader.Read())
                    {
                        for (int j = 0; j < dataReader.FieldCount; j++)
                        {

                            //防止sql语句查询时，统计列没值，导致null赋值
                            string blone = (dataReader[j].ToString().Length == 0 || dataReader[j].ToString() == "0"
                                                ? "0"
                                                : dataReader[j].ToString());
                            // Columns with an empty key are not written.
                            if (SHBFormat.streb_ettzjcnb_2009[j, i - 1] != "")
                            {
                                myValue.Append("\"" + SHBFormat.streb_ettzjcnb_2009[j, i - 1] + "\":\"" + blone + "\",");
                            }
                        }
                    }
                    if (dataReader != null && !dataReader.IsClosed)
                    {
                        dataReader.Close();
                        dataReader = null;
                    }
                }
                myValue.Append("\"ylys00\":\"\",");//预留字段
                myValue.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
                myValue.Append("\"yyyymm\":\"" + year + "\"}");
                // Returns from inside try, and the finally block still closes the reader.
                return "{" + myValue.ToString().Replace("\"", "\\\"");
            }
            catch (Exception)
            {
                // Any failure returns an empty string instead of a partial object.
                return "";
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed)
                {
                    dataReader.Close();
                    dataReader = null;
                }
            }
        }
    }
}
