/*
 * Builds a JSON-style object string of duty_member counts by sex for one year. For each of twelve
 * entries from GetDateArray, it checks whether any rows exist for that attendance id. It then adds
 * the male and female counts for each one-year age band from 0 to 6 into arrl. Each sum is divided
 * by the number of months that had rows and rounded up. The results are written under keys from
 * SHBFormat.streb_bjryqk_2008, followed by blank keys and the common footer pairs.
 */
using System;
using System.Text;
using System.Data.OleDb;
using Alritia.AppFrame;

using static Alritia.Sylenex.js2cFunctions;
namespace Alritia.Sylenex
{
    public static partial class AlritiaOldEkang
    {
        /// <summary>
        /// 报告3
        /// </summary>
        /// <param name="niandu"></param>
        /// <returns></returns>
        public static string SHBBaojianrenyuan(string niandu)
        {
            StringBuilder sb = new StringBuilder();
            // One row per age band, holding male, female and total slots; only rows 0 to 6 are
            // filled and read.
            int[][] arrl = new int[8][] { new int[3], new int[3], new int[3], new int[3], new int[3], new int[3], new int[3], new int[3] };
            // Counts the months with at least one duty_member row; this is the divisor for the
            // averages.
            int attendanceTimesNum = 0;
            OleDbDataReader OleReader = null;
            string errmsg;
            try
            {
                // Only the first 12 entries are used, and each becomes an attid made of 'at' plus
                // the entry.
                string[] arrDates = GetDateArray(niandu + "-08");

                for (int i = 0; i < 12; i++)
                {
                    string sqlStr = "select count(1) from duty_member where attid = 'at" + arrDates[i] + "'";
                    int iCount = int.Parse(AccessSQL.ExecuteScalar(sqlStr, out errmsg).ToString());
                    if (iCount != 0)
                        attendanceTimesNum++;//当月有出勤
                    for (int j = 0; j < 7; j++)
                    {
                        // Access treats a true comparison as -1, so abs(sum(...)) gives the male
                        // and female row counts for band j. For example, j = 2 covers ages from 2
                        // up to but not including 3.
                        sqlStr = "select abs(sum(sex = '男')), abs(sum(sex = '女')) from duty_member where attid = 'at" + arrDates[i] + "'";
                        if (j != 7)
                            sqlStr += " and age>=" + j + " and age<" + (j + 1);
                        OleReader = AccessSQL.ExecuteReader(sqlStr, out errmsg);
                        if (OleReader != null)
                        {
                            if (OleReader.Read())
                            {
                                // A band with no rows returns empty sums, and one with no matches
                                // returns zeros; either is skipped. The reader is closed first
                                // because continue bypasses the Close below.
                                if (OleReader[0].ToString() == "0" && OleReader[1].ToString() == "0" || OleReader[0].ToString() == string.Empty && OleReader[1].ToString() == string.Empty)
                                {
                                    OleReader.Close();
                                    continue;
                                }
                                arrl[j][0] += int.Parse(OleReader[0].ToString());
                                arrl[j][1] += int.Parse(OleReader[1].ToString());
                            }
                            OleReader.Close();
                        }
                    }
                }
            }
            finally
            {
                if (OleReader != null && !OleReader.IsClosed)
                {
                    OleReader.Close();
                    OleReader = null;
                }
            }
            //assign
            for (int i = 0; i <= 6; i++)
            {
                if (attendanceTimesNum > 0)
                {
                    // This is the ceiling of the monthly mean: for example, 25 male rows over 3
                    // months with attendance gives 8.33, written as 9. When no month had
                    // attendance, the sums stay unchanged.
                    arrl[i][0] = int.Parse(Math.Ceiling((double.Parse(arrl[i][0].ToString()) / attendanceTimesNum)).ToString());//mo
                    arrl[i][1] = int.Parse(Math.Ceiling((double.Parse(arrl[i][1].ToString()) / attendanceTimesNum)).ToString());//fe
                    arrl[i][2] = arrl[i][0] + arrl[i][1];
                }
                // Row 0 of the key table names the male value and row 1 the female value for band
                // i; the total in slot 2 is not written.
                sb.Append("\"" + SHBFormat.streb_bjryqk_2008[0, i] + "\":\"" + arrl[i][0] + "\",");
                sb.Append("\"" + SHBFormat.streb_bjryqk_2008[1, i] + "\":\"" + arrl[i][1] + "\",");
            }
            for (int i = 0; i < SHBFormat.streb_bjryqk_20081.Length; i++)
            {
                sb.Append("\"" + SHBFormat.streb_bjryqk_20081[i] + "\":\"\",");
            }
            sb.Append("\"dwfzr\":\"\",");
            sb.Append("\"tbr\":\"" + CSRuleEx.TrueName + "\",");
            sb.Append("\"bcrq\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",");
            sb.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
            sb.Append("\"yyyymm\":\"" + niandu + "\"}");
            return "{" + sb.ToString();
        }
    }
}
