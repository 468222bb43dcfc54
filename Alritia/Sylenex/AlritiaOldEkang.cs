/*
 * Builds one statistics report as a JSON-like string of key/value pairs for an examination id,
 * with tableid choosing the report. For each age band the chosen branch fills an Access SQL
 * template, reads one row through AccessSQL.ExecuteReader and appends one pair per column. Each
 * key comes from a SHBFormat lookup indexed by column and band, and cells whose key is empty are
 * skipped. Some branches join the current id with lastMedicalid by pid to compare two rounds. The
 * school name and niandu are appended last and the text is wrapped in braces, and if an exception
 * escapes, the result is a quoted empty string.
 */
using System;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using static Alritia.Sylenex.js2cFunctions;
namespace Alritia.Sylenex
{
    public static partial class AlritiaOldEkang
    {
        /// <summary>
        /// tableid picks the report, and type "0" limits the queries to records with positive
        /// height and weight. toothtype "0" sends the dental queries to tempmedical. An unknown
        /// tableid still returns the two closing fields, dljgmc and yyyymm.
        /// </summary>
        public static string CreateDevelop(string tableid, string strMedicalid, string lastMedicalid, string niandu, string type, string toothtype)
        {
            // The unescaped ids are kept for CreateTempMedicalTable, which gets them as passed in,
            // while the escaped copies below go into the SQL literals.
            string rawMedicalid = strMedicalid;
            string rawLastMedicalid = lastMedicalid;
            // Doubling single quotes keeps an id such as O'1 inside its quoted SQL literal as
            // O''1. A null id stays null and adds nothing when concatenated, so the query then
            // compares against ''.
            strMedicalid = strMedicalid == null ? null : strMedicalid.Replace("'", "''");
            lastMedicalid = lastMedicalid == null ? null : lastMedicalid.Replace("'", "''");
            // The connection is opened before the try block, so a failure to open goes to the
            // caller instead of producing the empty result. Once it is open, the outer finally
            // closes it.
            OleDbConnection ol = new OleDbConnection(AccessSQL.GetConnection());
            ol.Open();
            ol.CreateCommand();
            // Any exception that escapes the inner try, for example from GetSchoolName or
            // CreateTempMedicalTable, is swallowed, and the method falls through to the final
            // return.
            try
            {
                OleDbDataReader reader = null;
                string strResult;
                string sqlcmd;
                string message;
                // The three filters differ only by table alias: a is the outer record, c is used
                // in the subqueries and b is the previous round in joins. They are empty unless
                // type is "0".
                string strHeight = type == "0" ? " and a.height>0 and a.weight>0 " : string.Empty;
                string strHeight2 = type == "0" ? " and c.height>0 and c.weight>0 " : string.Empty;
                string strHeight3 = type == "0" ? " and b.height>0 and b.weight>0 " : string.Empty;
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // Each branch follows the same pattern: a template whose {0} gets the age
                    // filter for alias c and whose {1} gets it for alias a, one query per band,
                    // and a fallback that writes empty values for every mapped key when no row
                    // comes back.
                    switch (tableid)
                    {
                        case "eb_tgfytjb":
                            string[] tgfynl = { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁~" };
                            // Number of columns the query returns, used by the empty fallback. It
                            // matches the SELECT list, which has 19 columns here and 22 when
                            // isSixpj adds the three '中-' counts.
                            int tgyfynum = 19;
                            // yingcha counts all records in the band and shicha counts those with
                            // height and weight present. The third column is their percentage,
                            // blank when yingcha is below 1, so 45 of 50 gives "90.0".
                            sqlcmd = "select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' {0}) as yingcha, (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' and c.height is not null and c.weight is not null {0}) as shicha, iif(yingcha<1, '', format(shicha/yingcha*100, '0.0')),";
                            if (js2cFunctions.isSixpj)
                            {
                                // In Access a true comparison is -1, so abs(sum(condition)) counts
                                // matching rows. This list counts five grades for each of AGEWE,
                                // AGEHE and HEWE with '中+' as the middle grade, then has a ''
                                // spacer at column 18 and the three '中-' counts at columns 19 to
                                // 21.
                                sqlcmd += "abs(sum(a.AGEWE='上')),abs(sum(a.AGEWE='中上')),abs(sum(a.AGEWE='中+')),abs(sum(a.AGEWE='中下')),abs(sum(a.AGEWE='下')),abs(sum(a.AGEHE='上')),abs(sum(a.AGEHE='中上')),abs(sum(a.AGEHE='中+')),abs(sum(a.AGEHE='中下')),abs(sum(a.AGEHE='下')),abs(sum(a.HEWE='上')),abs(sum(a.HEWE='中上')),abs(sum(a.HEWE='中+')),abs(sum(a.HEWE='中下')),abs(sum(a.HEWE='下')),'',abs(sum(a.AGEWE='中-')),abs(sum(a.AGEHE='中-')),abs(sum(a.HEWE='中-'))";
                                tgyfynum = 22;
                            }
                            else
                            {
                                // The same fifteen grade counts with '中' as the middle grade,
                                // ending with the '' spacer at column 18.
                                sqlcmd += "abs(sum(a.AGEWE='上')), abs(sum(a.AGEWE='中上')), abs(sum(a.AGEWE='中')), abs(sum(a.AGEWE='中下')), abs(sum(a.AGEWE='下')), abs(sum(a.AGEHE='上')), abs(sum(a.AGEHE='中上')), abs(sum(a.AGEHE='中')), abs(sum(a.AGEHE='中下')), abs(sum(a.AGEHE='下')), abs(sum(a.HEWE='上')), abs(sum(a.HEWE='中上')), abs(sum(a.HEWE='中')), abs(sum(a.HEWE='中下')), abs(sum(a.HEWE='下')), '' ";
                            }
                            sqlcmd += " from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} ";
                            try
                            {
                                // Band i covers ages from i up to but not including i+1, so the
                                // seventh band, i=6, selects ages 6 to under 7.
                                for (int i = 0; i < tgfynl.Length; i++)
                                {
                                    // For i=2 the two arguments are " and c.age >= 2 and c.age <
                                    // 3" and " and a.age >= 2 and a.age < 3".
                                    strResult = string.Format(sqlcmd, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                                    // The reader is reused for every band and closed at the end of
                                    // each pass. The finally below closes it only if an exception
                                    // left it open.
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string strReader = "";
                                            // A zero or empty count is written as "0", except
                                            // column 18, the '' spacer, which stays blank.
                                            if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                            {
                                                if (j != 18)
                                                    strReader = "0";
                                            }
                                            else
                                            {
                                                strReader = reader[j].ToString();
                                            }
                                            // SHBFormat.streb_tgfytjb is indexed [column, band],
                                            // and an empty key means nothing is appended for that
                                            // cell. Each pair ends with a comma, and the closing
                                            // fields at the end depend on that.
                                            if (SHBFormat.streb_tgfytjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_tgfytjb[j, i] + "\":\"" + strReader + "\",");
                                        }
                                    }
                                    else
                                        for (int j = 0; j < tgyfynum; j++)
                                        {
                                            // With no row, each mapped key of the band still gets
                                            // an empty value, so the band's keys are still present
                                            // in the output.
                                            if (SHBFormat.streb_tgfytjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_tgfytjb[j, i] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                // Reached after an exception in the loop, which the empty catch
                                // above swallows. Pairs already appended stay in place, and the
                                // remaining bands are skipped.
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            break;
                        case "eb_yybljbtjb":
                            string[] yyblfpnl = { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁" };
                            // Seventeen counts: RICKETS records and grades with Ⅱ and Ⅲ summed
                            // into one column, REHEMATIN by severity, MALNU with its subtypes plus
                            // AGEWE '下', and FAT '超重', HEWE '上' and other FAT values that are
                            // neither '超重' nor '正常'. Only {1} is used, and strHeight comes after
                            // it.
                            sqlcmd = "select abs(sum(a.RICKETS is not null and a.RICKETS<>'-1')),abs(sum(a.RICKETS='Ⅰ')),abs(sum(a.RICKETS='Ⅱ'))+abs(sum(a.RICKETS='Ⅲ')),abs(sum(a.RICKETS='恢复期')), abs(sum(a.REHEMATIN is not null)), abs(sum(a.REHEMATIN='轻度')), abs(sum(a.REHEMATIN='中度')), abs(sum(a.REHEMATIN='重度')), abs(sum(a.MALNU is not null)), abs(sum(a.AGEWE='下')), abs(sum(a.MALNU='消瘦')), abs(sum(a.MALNU='发育迟缓')),abs(sum(a.MALNU='严重慢性营养不良')),abs(sum(a.MALNU is not NULL and a.MALNU<>'正常')), abs(sum(a.FAT='超重')),abs(sum(a.HEWE='上')), abs(sum(a.FAT<>'超重' and a.FAT<>'正常' and a.FAT is not NULL and a.FAT<>'')) from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} " + strHeight;
                            try
                            {
                                // Seven bands, ages 0 to under 7 in one-year steps.
                                for (int i = 0; i < yyblfpnl.Length; i++)
                                {
                                    strResult = string.Format(sqlcmd, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string strReader = "";
                                            // The first four columns, the RICKETS counts, are
                                            // written only for bands 0 to 2, that is ages under 3.
                                            // For bands 3 to 6 they are left out, not blanked,
                                            // though the no-row fallback below still writes them
                                            // empty.
                                            if (!(i > 2 && i < 7 && j < 4))
                                            {
                                                if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                                    strReader = "0";
                                                else
                                                    strReader = reader[j].ToString();
                                                // Zero is written as "0" in every column here
                                                // because this query has no spacer column.
                                                if (SHBFormat.streb_yyblfptjb[j, i] != "")
                                                    sb.Append("\"" + SHBFormat.streb_yyblfptjb[j, i] + "\":\"" + strReader + "\",");
                                            }
                                        }
                                    }
                                    else
                                        for (int j = 0; j < 17; j++)
                                        {
                                            if (SHBFormat.streb_yyblfptjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_yyblfptjb[j, i] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }

                                // One row of thirteen percentages, each numerator times 100
                                // divided by its denominator. RICKETS and the first REHEMATIN rate
                                // use ages above 0 and below 3, the second REHEMATIN rate ages 3
                                // to under 7, and the first MALNU rate ages above 0 and below 5.
                                // The others cover the whole id. top 1 over medicalrecord makes
                                // the scalar subqueries return one row, and none when the id has
                                // no matching records.
                                strResult = "select top 1 (select abs(sum(a.RICKETS='Ⅰ' or a.RICKETS='Ⅱ' or a.RICKETS='Ⅲ' or a.RICKETS='恢复期'))*100/abs(sum(a.RICKETS is not null and a.RICKETS<>'-1')) from medicalrecord a where a.medicalid='" + strMedicalid + "' and a.age>0 and a.age<3 " + strHeight + "),(select abs(sum(a.REHEMATIN='轻度' or a.REHEMATIN='中度' or a.REHEMATIN='重度'))*100/abs(sum(a.REHEMATIN is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' and a.age>0 and a.age<3 " + strHeight + "),(select abs(sum(a.REHEMATIN='轻度' or a.REHEMATIN='中度' or a.REHEMATIN='重度'))*100/abs(sum(a.REHEMATIN is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' and a.age>=3 and a.age<7 " + strHeight + "),(select abs(sum(a.REHEMATIN='轻度' or a.REHEMATIN='中度' or a.REHEMATIN='重度'))*100/abs(sum(a.REHEMATIN is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.MALNU is not NULL and a.MALNU<>'正常'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' and a.age>0 and a.age<5  " + strHeight + "),(select abs(sum(a.MALNU is not NULL and a.MALNU<>'正常'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.AGEWE='下'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.MALNU='消瘦'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.MALNU='发育迟缓'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.MALNU='严重慢性营养不良'))*100/abs(sum(a.MALNU is not null)) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.FAT='超重'))*100/abs(sum(a.FAT is not NULL and a.FAT<>'')) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.HEWE='上'))*100/abs(sum(a.FAT is not NULL and a.FAT<>'')) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + "),(select abs(sum(a.FAT<>'超重' and a.FAT<>'正常' and a.FAT is not NULL and a.FAT<>''))*100/abs(sum(a.FAT is not NULL and a.FAT<>'')) from  medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + ") from medicalrecord a where a.medicalid='" + strMedicalid + "'  " + strHeight;
                                reader = AccessSQL.ExecuteReader(strResult, out message);
                                if (reader != null && reader.Read())
                                {
                                    for (int j = 0; j < reader.FieldCount; j++)
                                    {
                                        string num1 = reader[j].ToString();
                                        // streb_yyblfptjb1 is one-dimensional and indexed by
                                        // column only, because this summary has no bands.
                                        if (SHBFormat.streb_yyblfptjb1[j] != "")
                                        {
                                            // An empty value becomes 0 before parsing. Formatting
                                            // with two decimals and removing ".00" turns 12.5 into
                                            // "12.50" and 25 into "25", so whole numbers lose
                                            // their decimals.
                                            num1 = num1 == "" ? "0" : num1;
                                            //同一数字在不同终端拼接方式不一样，
                                            //用double4行储存，拼接可能显示1.2997997265822123E-2数据库写入数据则为0.012997997265822123
                                            num1 = (double.Parse(num1)).ToString("F2").Replace(".00", "");
                                            sb.Append("\"" + SHBFormat.streb_yyblfptjb1[j] + "\":\"" + num1 + "\",");
                                        }
                                    }
                                }
                                else
                                    for (int j = 0; j < SHBFormat.streb_yyblfptjb1.Length; j++)
                                    {
                                        // This fallback walks the whole key array instead of a
                                        // fixed column count.
                                        if (SHBFormat.streb_yyblfptjb1[j] != "")
                                            sb.Append("\"" + SHBFormat.streb_yyblfptjb1[j] + "\":\"\",");
                                    }
                                if (reader != null)
                                {
                                    reader.Close();
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            break;
                        case "eb_sgtzzztjb":
                            string[] sgtznl = { "0岁~", "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁" };
                            // Pairs each child's current record with the record of the same pid in
                            // lastMedicalid. Both must have positive height and weight and a HEWE
                            // value other than '上'. kebi counts the pairs, zengzhang those with
                            // positive INHEIGHT and INWEIGHT, and hege those with INHEIGHT at
                            // least 5 and INWEIGHT at least 1.6. The percentages are blank when
                            // kebi is below 1, so 30 of 40 gives "75.0", and with no {0} here the
                            // first format argument is ignored.
                            sqlcmd = "select abs(sum(a.INHEIGHT is not null and a.INWEIGHT is not null)) as kebi,abs(sum(a.INHEIGHT>0 and a.INWEIGHT>0)) as zengzhang,iif(kebi<1, '', format(zengzhang/kebi*100, '0.0')),abs(sum(a.INHEIGHT>=5 and a.INWEIGHT>=1.6)) as hege,iif(kebi<1, '', format(hege/kebi*100, '0.0')),'&nbsp;' from medicalrecord a, medicalrecord b where a.medicalid='" + strMedicalid + "' and b.medicalid = '" + lastMedicalid + "' and a.pid = b.pid {1} and a.weight > 0 and a.height > 0 and b.weight > 0 and b.height > 0 and a.HEWE is not null and b.HEWE is not null and a.HEWE<>'上' and b.HEWE<>'上'";
                            try
                            {
                                for (int i = 0; i < sgtznl.Length; i++)
                                {
                                    strResult = string.Format(sqlcmd, " and c.age >= " + i + " and c.age < " + (i + 1), " and a.age >= " + i + " and a.age < " + (i + 1));
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string num1 = "";
                                            if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                            {
                                                // Column 5 is the literal '&nbsp;' spacer, so it
                                                // stays blank rather than 0.
                                                if (j != 5)
                                                    num1 = "0";
                                            }
                                            else
                                            {
                                                num1 = reader[j].ToString();
                                            }
                                            if (SHBFormat.streb_sgtztjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_sgtztjb[j, i] + "\":\"" + num1 + "\",");
                                        }
                                    }
                                    else
                                        for (int j = 0; j < 6; j++)
                                        {
                                            // Six columns in the fallback, matching the SELECT
                                            // list above.
                                            if (SHBFormat.streb_sgtztjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_sgtztjb[j, i] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            break;
                        case "eb_wgtjb":
                            string[] wgtjb = { "2岁~", "3岁~", "4岁~", "5岁~", "6-7岁" };
                            // The tooth queries read MedicalRecord unless toothtype is "0", when
                            // they read tempmedical. The joined previous round, b, always comes
                            // from medicalrecord.
                            string table = "MedicalRecord";
                            string strWhere = "";
                            if (toothtype == "0")
                            {
                                // This has to run before the queries so tempmedical holds the
                                // rows, and it gets the raw, unescaped ids.
                                CreateTempMedicalTable(rawMedicalid, rawLastMedicalid, toothtype);
                                table = "tempmedical";
                            }
                            // Thirteen columns: the band total, shicha with CAR1 at least 0, pcar1
                            // and ncar1 from CAR1, pcar3 and kebi from the join with lastMedicalid
                            // where both car fields are non-empty, pcar2 and ncar2 from CAR2, then
                            // five ratios at columns 8 to 12. For example, shicha 24, pcar1 6 and
                            // ncar1 18 give "25.0" and "0.75". The last two ratios are blank only
                            // when pcar1 is not positive.
                            sqlcmd = "select (select count(pid) from " + table + " c where c.medicalid = '" + strMedicalid + "' {0}),(select count(pid) from " + table + " c where c.medicalid = '" + strMedicalid + "' " + strHeight2 + " and c.CAR1 >= 0 {0}) as shicha, abs(sum(a.CAR1 > 0)) as pcar1, sum(a.CAR1) as ncar1,(select count(c.pid) from " + table + " c, medicalrecord b where c.medicalid = '" + strMedicalid + "' and b.medicalid='" + lastMedicalid + "' and c.CAR3 > 0 and b.car<>'' and c.car<>'' and c.pid = b.pid " + strWhere + strHeight2 + " " + strHeight3 + " {0}) as pcar3, (select count(c.pid) from " + table + " c, medicalrecord b where c.medicalid = '" + strMedicalid + "' and b.medicalid='" + lastMedicalid + "' and b.car<>'' and c.car<>'' and c.pid = b.pid " + strWhere + strHeight2 + " " + strHeight3 + " {0}) as kebi, abs(sum(a.CAR2 > 0)) as pcar2, sum(a.CAR2) as ncar2, iif(shicha <= 0, '', format(pcar1/shicha*100, '0.0')), iif(shicha <= 0, '', format(ncar1/shicha, '0.00')), iif(kebi <= 0, '', format(pcar3/kebi*100, '0.0')), iif(pcar1 <= 0, '', format(pcar2/pcar1*100, '0.0')), iif(pcar1 <= 0, '', format(ncar2/ncar1*100, '0.0')) from " + table + " a where a.medicalid='" + strMedicalid + "' {1} " + strHeight;
                            try
                            {
                                for (int i = 0; i < wgtjb.Length; i++)
                                {
                                    // Dental bands start at age 2: i=0 selects ages 2 to under 3
                                    // and i=4 ages 6 to under 7.
                                    strResult = string.Format(sqlcmd, " and c.age >= " + (i + 2) + " and c.age < " + (i + 3), " and a.age >= " + (i + 2) + " and a.age < " + (i + 3));
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string strReader = "";
                                            if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                            {
                                                // The ratio columns 8 to 12 show "0.0" when zero or
                                                // blank, which keeps their one-decimal form. The
                                                // counts show "0".
                                                if (j == 8 || j == 9 || j == 10 || j == 11 || j == 12)
                                                    strReader = "0.0";
                                                else
                                                    strReader = "0";
                                            }
                                            else
                                            {
                                                strReader = reader[j].ToString();
                                            }
                                            if (SHBFormat.streb_wgtjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb[j, i] + "\":\"" + strReader + "\",");
                                        }
                                    }
                                    else
                                        for (int j = 0; j < 13; j++)
                                        {
                                            if (SHBFormat.streb_wgtjb[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb[j, i] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            // Runs after the dental loop whatever toothtype was given and empties
                            // tempmedical. Its message is not checked.
                            AccessSQL.ExecuteNonQuery("delete from tempmedical", out message);
                            string[] wgtjb1 = { "3岁~", "4岁~", "5岁~", "6-7岁" };
                            // zongdichang counts each child with low eyesight once across
                            // screening and follow-up. A 低常 screening with EYECHECK=1 is
                            // counted once by the OR. ruoshi is the amblyopia subset of
                            // the check codes 3, 10 to 16, and 20, and the next column counts
                            // other abnormal results beyond it.
                            sqlcmd = "select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' {0}),(select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' " + strHeight2 + " and REEYE is not null {0}) as shicha,abs(sum(a.REEYE='低常')) as yuandichang, abs(sum(a.EYECHECK>=1)) as jiuzhen,  abs(sum(a.EYECHECK=3 or (a.EYECHECK>=10 and a.EYECHECK<=16) or a.EYECHECK=20)) as ruoshi, abs(sum(a.EYECHECK>1))-ruoshi, abs(sum((a.EYECHECK>1 and (a.REEYE='(-)' or a.reeye is null))  or (a.REEYE='低常' and (a.EYECHECK=1 or a.eyecheck is null)) or (a.EYECHECK>1  and a.REEYE='低常'))) as zongdichang, iif(shicha <= 0, '', format(zongdichang/shicha*100, '0.0')), abs(sum(a.EYECORRECT=1)) as jiaozhi, iif(zongdichang < 1, '', format(jiaozhi/zongdichang*100, '0.0')), abs(sum(a.CHL=1)), abs(sum(a.CHLCORRECT=1)) from medicalrecord a where a.medicalid='" + strMedicalid + "' {1} " + strHeight;
                            try
                            {
                                // wgtjb1 has four labels but the loop starts at 1, so it runs
                                // three times: i=1 selects ages 4 to under 5 and i=3 ages 6 to
                                // under 7. The key table is read at band index i-1, which runs 0
                                // to 2.
                                for (int i = 1; i < wgtjb1.Length; i++)
                                {
                                    strResult = string.Format(sqlcmd, " and c.age >= " + (i + 3) + " and c.age < " + (i + 4), " and a.age >= " + (i + 3) + " and a.age < " + (i + 4));
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string strReader = "";
                                            if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                            {
                                                // The visit and outcome counts (columns 3 to 6) and
                                                // the correction counts (8 and 11) show blank when
                                                // zero. The other columns show 0.
                                                if ((j >= 3 && j < 7) || j == 8 || j == 11)
                                                    strReader = "";
                                                else
                                                    strReader = "0";
                                            }
                                            else
                                            {
                                                strReader = reader[j].ToString();
                                            }
                                            if (SHBFormat.streb_wgtjb1[j, i - 1] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb1[j, i - 1] + "\":\"" + strReader + "\",");
                                        }
                                    }
                                    else
                                        for (int j = 0; j < 12; j++)
                                        {
                                            // Twelve columns, matching the vision SELECT list.
                                            if (SHBFormat.streb_wgtjb1[j, i - 1] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb1[j, i - 1] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            string[] wgtjb2 = { "1岁~", "2岁~", "3岁~", "4岁~", "5岁~", "6岁~" };
                            // Seven columns: the band total, shicha with a LIS value, LIS = 2 in
                            // this round, children with LIS = 2 in both this round and
                            // lastMedicalid, then LISCHECK at least 1, LISCHECK = 2 and LISCORRECT
                            // = 1. Here strHeight comes before {1}.
                            sqlcmd = "select (select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' {0}),(select count(pid) from medicalrecord c where c.medicalid = '" + strMedicalid + "' " + strHeight2 + " and lis is not null {0}) as shicha,abs(sum(a.lis = 2)), (select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + strMedicalid + "' and b.medicalid='" + lastMedicalid + "' and c.LIS = 2 and b.LIS = 2 and c.pid = b.pid {0}), abs(sum(a.LISCHECK>=1)), abs(sum(a.LISCHECK=2)), abs(sum(a.LISCORRECT=1)) from medicalrecord a where a.medicalid='" + strMedicalid + "' " + strHeight + " {1}";
                            try
                            {
                                for (int i = 0; i < wgtjb2.Length; i++)
                                {
                                    // Hearing bands start at age 1: i=0 selects ages 1 to under 2
                                    // and i=5 ages 6 to under 7.
                                    strResult = string.Format(sqlcmd, " and c.age >= " + (i + 1) + " and c.age < " + (i + 2), " and a.age >= " + (i + 1) + " and a.age < " + (i + 2));
                                    reader = AccessSQL.ExecuteReader(strResult, out message);
                                    if (reader != null && reader.Read())
                                    {
                                        for (int j = 0; j < reader.FieldCount; j++)
                                        {
                                            string strReader = "";
                                            // In this report every zero or empty value is written
                                            // blank, unlike the other reports.
                                            if (reader[j].ToString() == "0" || reader[j].ToString().Length == 0)
                                            {
                                                strReader = "";
                                            }
                                            else
                                            {
                                                strReader = reader[j].ToString();
                                            }
                                            if (SHBFormat.streb_wgtjb2[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb2[j, i] + "\":\"" + strReader + "\",");
                                        }
                                    }
                                    else
                                        for (int j = 0; j < 7; j++)
                                        {
                                            if (SHBFormat.streb_wgtjb2[j, i] != "")
                                                sb.Append("\"" + SHBFormat.streb_wgtjb2[j, i] + "\":\"\",");
                                        }
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                if (reader != null && !reader.IsClosed)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                            break;
                    }
                    // Reached for every tableid, including unknown ones. These two fields close
                    // the object, and they take up the trailing comma left by the last pair.
                    sb.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                    sb.Append("\"yyyymm\":\"" + niandu + "\"}"); //增加年月日期字段
                    // The opening brace is added here, so sb never holds it.
                    strResult = "{" + sb.ToString();
                    return strResult;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Closes the connection opened at the top, both on the normal return and after a
                // swallowed exception.
                if (ol != null)
                {
                    ol.Close();
                }
            }
            // Reached only when the inner try threw, and callers then get a quoted empty string
            // instead of an object.
            return "\"\"";
        }
    }
}
