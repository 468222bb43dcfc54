/*
 * Produces a JSON-style object string that summarises one test batch of physicalrecord rows in
 * four one-year age bands, covering ages 3 to 6. For each band it runs one Access aggregate query
 * and maps the result columns to keys from SHBFormat.streb_ettzjcnb_2009. Footer pairs for the
 * filler's name, today's date, the school name and the supplied year follow. The closing brace
 * comes with the last pair, and the opening brace is prefixed at the end. Any exception turns the
 * whole result into the JSON empty string literal.
 */
#region using
using System;
using System.Text;
using System.Data.OleDb;
using Alritia.AppFrame;
#endregion
using static Alritia.Sylenex.js2cFunctions;
namespace Alritia.Sylenex
{
    /// <summary>
    /// 营养管理老接口
    /// </summary>
    public static partial class AlritiaOldEkang
    {
        /// <summary>
        /// 生成体测报告333345 2009新版
        /// </summary>
        /// <param name="thisPhysicalid">体测id</param>
        /// <returns></returns>
        public static string PhysicalSHBReport3to6(string thisPhysicalid, string year)
        {
            // Single quotes are doubled so the id stays inside the quoted SQL literal, and a null
            // id becomes an empty one.
            string safePhysicalid = (thisPhysicalid ?? "").Replace("'", "''");
            // {0} is filled twice with the same age filter. The first column counts every row in
            // the band, while the other columns count only rows whose level is one of the four
            // listed. In Access SQL a true comparison is -1, so abs(sum(cond)) gives the number of
            // rows that match cond.
            string strsql = "select (select count(pid) from physicalrecord where physicalid='" + safePhysicalid + "' {0}), " +
                            "(abs(sum([SHEWE]='消瘦'))+abs(sum([SHEWE]='偏下'))+abs(sum([SHEWE]='5分'))+abs(sum([SHEWE]='偏上'))+abs(sum([SHEWE]='肥胖'))), " +
                            "abs(sum([level]='优秀级')), abs(sum([level]='良好级')), abs(sum([level]='及格级')), " +
                            "abs(sum([SHEWE]='消瘦')), abs(sum([SHEWE]='偏下')),abs(sum([SHEWE]='5分')),abs(sum([SHEWE]='偏上')),abs(sum([SHEWE]='肥胖'))," +
                            "   abs(sum([SHEAGE]=5)), abs(sum([SHEAGE]=4)), abs(sum([SHEAGE]=3)), abs(sum([SHEAGE]=2)), " +
                            " abs(sum([SRUN]=5)), abs(sum([SRUN]=4)), abs(sum([SRUN]=3)), abs(sum([SRUN]=2)), " +
                            " abs(sum([SJUMP]=5)), abs(sum([SJUMP]=4)), abs(sum([SJUMP]=3)), abs(sum([SJUMP]=2)), " +
                            " abs(sum([SSOFTBALL]=5)), abs(sum([SSOFTBALL]=4)), abs(sum([SSOFTBALL]=3)), abs(sum([SSOFTBALL]=2)), " +
                            " abs(sum([SDJUMP]=5)), abs(sum([SDJUMP]=4)), abs(sum([SDJUMP]=3)), abs(sum([SDJUMP]=2)), " +
                            " abs(sum([SANTE]=5)), abs(sum([SANTE]=4)), abs(sum([SANTE]=3)), abs(sum([SANTE]=2)), " +
                            " abs(sum([SBALANCEBEAM]=5)), abs(sum([SBALANCEBEAM]=4)), abs(sum([SBALANCEBEAM]=3)), abs(sum([SBALANCEBEAM]=2)) " +
                            " from physicalrecord where physicalid='" + safePhysicalid + "' {0} and [level] in ('优秀级','良好级','及格级','不及格')";
            OleDbDataReader reader = null;
            string errmsg, result;
            StringBuilder sb = new StringBuilder();
            try
            {
                for (int i = 1; i < 5; i++)
                {
                    // i runs from 1 to 4, which gives the filters age >= 3 and age < 4 up to age
                    // >= 6 and age < 7. i - 1 picks this band's column of the key table.
                    reader = AccessSQL.ExecuteReader(string.Format(strsql, " and age >= " + (i + 2) + " and age < " + (i + 3)), out errmsg);
                    if (reader != null && reader.Read())
                    {
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            // A sum over no rows comes back empty and is written as "0", the same
                            // as a real zero.
                            string sb5 = reader[j].ToString().Length == 0 || reader[j].ToString() == "0" ? "0" : reader[j].ToString();
                            // Columns whose key is empty for this band are left out.
                            if (SHBFormat.streb_ettzjcnb_2009[j, i - 1] != "")
                                sb.Append("\"" + SHBFormat.streb_ettzjcnb_2009[j, i - 1] + "\":\"" + sb5 + "\",");
                        }
                    }
                    // The reader is closed inside the loop so that each band opens its own; the
                    // finally block only handles a reader left open by an exception.
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
                sb.Append("\"ylys00\":\"\",");
                sb.Append("\"dwfzr\":\"\",");
                sb.Append("\"tbr\":\"" + CSRuleEx.TrueName + "\",");
                sb.Append("\"bcrq\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",");
                sb.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                sb.Append("\"yyyymm\":\"" + year + "\"}");
                result = "{" + sb.ToString();
            }
            catch (Exception) { result = "\"\""; }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return result;
        }
    }
}
