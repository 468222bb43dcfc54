/*
 * Builds JSON-like text of yearly statistics, where year Y means the school year from September 1
 * of Y-1 to August 31 of Y. GetJBtjb and GetCRBtjb loop over a range of years and query
 * eb_diseases and eb_indiseases grouped by disease, packing each group as an underscore-joined
 * string. GetCRBtjb also averages monthly Duty_Class totals into a headcount and adds a rate per
 * hundred. Valetjbdjb and Valetcrbdjb return one quoted count for a single year and name.
 * Geteb_etshsg_2009 and Geteb_ysetjb_2008 fill the key tables in SHBFormat with counts by type and
 * whole age, and LocationXPath returns an XPath filter on @LOCATION.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Alritia.WebFramework;
using Alritia.AppFrame;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 旧版三级系统 传染病等工作相关统计算法
    /// </summary>
    public static partial class AlritiaOldEkang
    {
        #region 获取历年疾病类型、病种的发病数的统计数
        /// <summary>
        /// 获取历年疾病类型、病种的发病数的统计数
        /// </summary>
        /// <param name="stryear1"></param>
        /// <param name="stryear2"></param>
        /// <returns></returns>
        public static string GetJBtjb(string stryear1, string stryear2)
        {
            // int.Parse throws on non-numeric years, and nothing here catches it.
            int num1 = int.Parse(stryear1);
            int num2 = int.Parse(stryear2);
            // An inverted range gives an empty array instead of an error.
            if (num1 > num2)
            {
                return "[]";
            }
            StringBuilder sb = new StringBuilder("[");
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            IDataReader idatareader = null;
            try
            {
                // The range is inclusive, so years 2008 to 2009 produce two objects.
                for (int i = num1; i < num2 + 1; i++)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append( "{\"year\":\"" + i + "\",");
                    // For i = 2009 the window is 2008-09-01 to 2009-08-31 23:59:59.
                    alritiaSQL.Sql = "select disflname,disname,count(1) from eb_diseases where delflag=0 and " +
                    "diatime>='" + (i - 1) + "-09-01' and  diatime<='" + i +
                        "-08-31 23:59:59' group by disflname,disname";
                    // The reader is closed and nulled after each year, so the finally block only
                    // acts on one left open by an exception.
                    idatareader = alritiaSQL.ExecuteReader();
                    stringBuilder.Append("\"jb\":[");
                    if (idatareader != null)
                    {
                        for (int k = 0; idatareader.Read(); k++)
                        {
                            // Each group becomes "class_name_count". Valetjbdjb later splits such
                            // a value on '_', so an underscore inside a name shifts the fields.
                            stringBuilder.Append("\"" + idatareader[0].ToString() + "_" + idatareader[1].ToString() + "_" + idatareader[2].ToString() + "\",");
                        }
                        idatareader.Close();
                        idatareader = null;
                    }
                    // For a year with no rows the text ends in "[", so TrimEnd leaves it and the
                    // year becomes {"year":"2009","jb":[]}.
                    sb.Append(stringBuilder.ToString().TrimEnd(',') + "]},");
                }
            }
            finally
            {
                if (idatareader != null && !idatareader.IsClosed)
                {
                    idatareader.Close();
                    idatareader = null;
                }
            }


            // Removes the comma after the last year's object before closing the array.
            return sb.ToString().TrimEnd(',') + "]";
        }

        /// <summary>
        /// 获取历年疾病类型、病种的发病数的统计数
        /// </summary>
        /// <param name="stryear"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string Valetjbdjb(string stryear, string name)
        {
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            // name must contain at least one '_', or the [1] index on the next line throws. Quotes
            // are doubled to stay inside the SQL literal.
            string disflname = name.Split('_')[0].Replace("'", "''");
            string disname = name.Split('_')[1].Replace("'", "''");
            alritiaSQL.Sql = "select count(1) from eb_diseases where delflag=0 and diatime>='" + (int.Parse(stryear) - 1) + "-09-01' and  diatime<='" + stryear + "-08-31 23:59:59' and disflname='" + disflname + "' and disname='" + disname + "' group by disflname,disname";
            object obj = alritiaSQL.ExecuteScalar();
            // When the query gives no value, or empty text, the count is reported as "0".
            if (obj != null && obj.ToString() != "")
            {
                return "\"" + obj.ToString() + "\"";
            }
            return "\"0\"";
        }

        #endregion

        #region 历年疾病类型、病种的发病数的统计数
        /// <summary>
        /// 历年疾病类型、病种的发病数的统计数
        /// </summary>
        /// <param name="stryear1"></param>
        /// <param name="stryear2"></param>
        /// <returns></returns>
        public static string GetCRBtjb(string stryear1, string stryear2)
        {
            int num1 = int.Parse(stryear1);
            int num2 = int.Parse(stryear2);
            if (num1 > num2)
            {
                return "[]";
            }
            StringBuilder sb = new StringBuilder("[");

            AlritiaSQL alritiaSQL = new AlritiaSQL();
            IDataReader idatareader = null;
            IDataReader idatareader2 = null;
            try
            {
                for (int i = num1; i < num2 + 1; i++)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append("{\"year\":\"" + i + "\",");
                    // k runs 1 to 12 over the school-year months. num5 is the zero-based calendar
                    // month: k = 1..4 gives 8..11 and k = 5..12 gives 0..7.
                    int m = 13;
                    int num3 = 0;
                    int num4 = 0;
                    for (int k = 1; k < m; k++)
                    {
                        int num5 = k < 5 ? k + 7 : k - 5;
                        // Months with num5 of 0, 1, 7 and 8 (January, February, August, September)
                        // are left out of the headcount average.
                        if (num5 != 1 && num5 != 0 && num5 != 7 && num5 != 8)
                        {
                            // For i = 2009 and k = 2, num5 is 9 and the class ID is "At200810".
                            // Months after the turn of the year use year i itself.
                            string classid = "At" + (k >= 5 ? i.ToString() : (i - 1).ToString()) + ((num5 + 1) >= 10 ? (num5 + 1).ToString() : ("0" + (num5 + 1).ToString()));
                            string classsql = "select TON from Duty_Class where CLASSID = '" + classid + "TOTAL'";
                            string error = "";
                            idatareader2 = AccessSQL.ExecuteReader(classsql, out error);
                            if (idatareader2 != null && idatareader2.Read())
                            {
                                // num4 sums the TON totals and num3 counts the months that had a
                                // total row. An empty TON makes int.Parse throw.
                                num4 += int.Parse(idatareader2[0].ToString());
                                num3++;
                            }
                            if (idatareader2 != null && !idatareader2.IsClosed)
                            {
                                idatareader2.Close();
                                idatareader2 = null;
                            }
                        }
                    }
                    int num6 = 0;
                    if (num3 == 0)
                    {
                        // With no monthly totals, the headcount is the number of FO nodes in the
                        // Class document.
                        num6 = CSRuleEx.loadXml("Class", false).SelectNodes("//FO").Count;
                    }
                    else
                    {
                        // num4 / num3 is integer division, so the average is already truncated.
                        // For example, 250 over 3 months gives 83.
                        double num7 = Math.Floor((double)(num4 / num3));
                        num6 = int.Parse(num7.ToString());
                    }
                    stringBuilder.Append("\"zcrs\":\"" + num6 + "\",");
                    // This query uses fabtime from eb_indiseases, not diatime, for the same
                    // school-year window.
                    alritiaSQL.Sql = "select diseasename,count(1) from eb_indiseases where delflag=0 and fabtime>='" + (i - 1) + "-09-01' and  fabtime<='" + i + "-08-31 23:59:59' group by diseasename ";
                    idatareader = alritiaSQL.ExecuteReader();
                    stringBuilder.Append("\"crb\":[");
                    if (idatareader != null)
                    {
                        for (int n = 0; idatareader.Read(); n++)
                        {
                            double num7 = double.Parse(idatareader[1].ToString());

                            // Rate is count × 100 / headcount with two decimals, and ".00" is
                            // removed. For example, 5 of 83 gives "6.02" and 83 of 83 gives "100".
                            // With a headcount of 0 the rate is "0".
                            stringBuilder.Append("\"" + idatareader[0].ToString() + "_" + idatareader[1].ToString() + "_" + (num6 == 0 ? "0" : (num7 * 100.00 / num6).ToString("F2").Replace(".00","")) + "\",");
                        }
                        idatareader.Close();
                        idatareader = null;
                    }
                    sb.Append(stringBuilder.ToString().TrimEnd(',') + "]},");
                }
            }
            finally
            {
                if (idatareader != null && !idatareader.IsClosed)
                {
                    idatareader.Close();
                    idatareader = null;
                }
                if (idatareader2 != null && !idatareader2.IsClosed)
                {
                    idatareader2.Close();
                    idatareader2 = null;
                }
            }
            return sb.ToString().TrimEnd(',') + "]";
        }

        /// <summary>
        ///  历年疾病类型、病种的发病数的统计数
        /// </summary>
        /// <param name="stryear"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string Valetcrbdjb(string stryear, string name)
        {
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            // A null name turns into empty text in the SQL, so it only matches rows whose
            // diseasename is empty.
            alritiaSQL.Sql = "select count(1) from eb_indiseases where delflag=0 and fabtime>='" + (int.Parse(stryear) - 1) + "-09-01' and  fabtime<='" + stryear + "-08-31 23:59:59' and diseasename='" + (name == null ? null : name.Replace("'", "''")) + "' group by diseasename ";
            object obj = alritiaSQL.ExecuteScalar();
            if (obj != null && obj.ToString() != "")
            {
                return "\"" + obj.ToString() + "\"";
            }
            return "\"0\"";
        }

        #endregion

        #region 复制原来算法，用于统计传染病报告事项统计表
        /// <summary>
        /// 获取专门用于填充儿童伤害事故统计表的中间数组
        /// </summary>
        /// <param name="stryear"></param>
        /// <returns></returns>
        public static string Geteb_etshsg_2009(string stryear)
        {
            StringBuilder sb = new StringBuilder();
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            IDataReader idatareader = null;
            // One dictionary holds the counts from both queries below, keyed by type text followed
            // by whole age, e.g. "X" aged 3 gives "X3".
            Dictionary<string, string> data = new Dictionary<string, string>();

            try
            {
                // floor(age) groups each record by its whole year of age.
                alritiaSQL.Sql = "select hurttype,floor(age),count(1) from eb_childhurt where delflag=0 and " +
                "hurtdatetime>='" + (int.Parse(stryear) - 1) + "-09-01' and  hurtdatetime<='" + stryear +
                "-08-31 23:59:59' group by hurttype,floor(age)";
                idatareader = alritiaSQL.ExecuteReader();
                if (idatareader != null)
                {
                    while (idatareader.Read())
                    {
                        string age = idatareader[1].ToString();
                        string hurttype = idatareader[0].ToString();
                        if (hurttype != "")
                        {
                            // Rows with an empty type are skipped. If a key repeats, Add throws
                            // and the empty catch ends the method with whatever pairs were written
                            // so far.
                            data.Add(hurttype + age, idatareader[2].ToString());
                        }
                    }
                    idatareader.Close();

                    // Rows 0 to 12 of the key table, each with 7 columns, belong to this first
                    // query. Empty cells are skipped, and keys with no count get an empty value.
                    for (int i = 0; i < 13; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            string k = SHBFormat.streb_etshsg_2009[i, j];
                            if (k != "")
                            {
                                sb.Append("\"" + k + "\":\"" + (data.ContainsKey(k) ? data[k] : "") + "\",");

                            }
                        }
                    }
                }
                else
                {
                    // With no reader the same keys are still written with empty values, so the
                    // form keeps every field.
                    for (int i = 0; i < 13; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (SHBFormat.streb_etshsg_2009[i, j] != "")
                            {
                                sb.Append("\"" + SHBFormat.streb_etshsg_2009[i, j] + "\":\"\",");
                            }
                        }
                    }
                }

                // The second table fills rows 13 to 19 of the same key table.
                alritiaSQL.Sql = "select ywsgtype,floor(age),count(1) from eb_childhurt1 where delflag=0 and " +
                "hurtdatetime>='" + (int.Parse(stryear) - 1) + "-09-01' and  hurtdatetime<='" + stryear +
                "-08-31 23:59:59' group by ywsgtype,floor(age)";
                idatareader = alritiaSQL.ExecuteReader();
                if (idatareader != null)
                {
                    while (idatareader.Read())
                    {
                        string age = idatareader[1].ToString();
                        string ywsgtype = idatareader[0].ToString();
                        if (ywsgtype != "")
                        {
                            // These keys go into the same dictionary, so a key that also came from
                            // the first query makes Add throw.
                            data.Add(ywsgtype + age, idatareader[2].ToString());
                        }
                    }
                    idatareader.Close();

                    for (int i = 13; i < 20; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            string k = SHBFormat.streb_etshsg_2009[i, j];
                            if (k != "")
                            {
                                sb.Append("\"" + k + "\":\"" + (data.ContainsKey(k) ? data[k] : "") + "\",");

                            }
                        }
                    }
                }
                else
                {
                    for (int i = 13; i < 20; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (SHBFormat.streb_etshsg_2009[i, j] != "")
                            {
                                sb.Append("\"" + SHBFormat.streb_etshsg_2009[i, j] + "\":\"\",");
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                if (idatareader != null && !idatareader.IsClosed)
                {
                    idatareader.Close();
                    idatareader = null;
                }
            }


            // The result is a run of "key":"value" pairs, each ending in a comma, with no
            // enclosing braces.
            return sb.ToString();
        }

        /// <summary>
        /// 获取专门用于填充表2：传染病疾病统计日（旬）报表的中间数组
        /// </summary>
        /// <param name="stryear"></param>
        /// <returns></returns>
        public static string Geteb_ysetjb_2008(string stryear)
        {
            StringBuilder sb = new StringBuilder();
            AlritiaSQL alritiaSQL = new AlritiaSQL();
            IDataReader idatareader = null;
            Dictionary<string, string> data = new Dictionary<string, string>();


            try
            {
                // Counts are split by disease, isbaof flag and whole age.
                alritiaSQL.Sql = "select diseasename,floor(age),count(1),isbaof from eb_indiseases where delflag=0 and " +
                "fabtime>='" + (int.Parse(stryear) - 1) + "-09-01' and  fabtime<='" + stryear +
                "-08-31 23:59:59' group by diseasename,isbaof,floor(age)";
                idatareader = alritiaSQL.ExecuteReader();
                if (idatareader != null)
                {
                    while (idatareader.Read())
                    {
                        string age = idatareader[1].ToString();
                        string diseasename = idatareader[0].ToString();
                        string isbaof = idatareader[3].ToString();

                        string key = "";

                        // Known names map to six-character prefixes, and any age other than 0 is
                        // appended. For example, 痢疾 at age 3 gives "ljfb003". Names not listed
                        // leave key empty and are dropped.
                        switch (diseasename)
                        {
                            case "病毒性肝炎":
                                key = "gyfb00" + (age == "0" ? "" : age); break;
                            case "痢疾":
                                key = "ljfb00" + (age == "0" ? "" : age); break;
                            case "猩红热":
                                key = "xhrfb0" + (age == "0" ? "" : age); break;
                            case "麻疹":
                                key = "mzfb00" + (age == "0" ? "" : age); break;
                            case "其它":
                                key = "qtfb00" + (age == "0" ? "" : age); break;
                            case "流行性腮腺炎":
                                key = "syfb00" + (age == "0" ? "" : age); break;
                            case "急性出血性结膜炎":
                                key = "jmyfb0" + (age == "0" ? "" : age); break;
                            case "手足口病":
                                key = "szkfb0" + (age == "0" ? "" : age); break;
                            case "水痘":
                                key = "sdfb00" + (age == "0" ? "" : age); break;
                        }

                        if (key != "")
                        {
                            if (isbaof == "1")
                            {
                                // Rows with isbaof "1" swap "fb" for "bf" and add "_age", e.g.
                                // "ljbf003_3". A repeated key makes Add throw, and with no catch
                                // here the exception leaves the method after finally runs.
                                data.Add(key.Replace("fb", "bf") + "_" + age, idatareader[2].ToString());
                            }
                            else
                            {
                                string fbkey = key + "_" + age;
                                // All other isbaof values for the same disease and age are summed
                                // into one "fb" key.
                                data[fbkey] = ((data.ContainsKey(fbkey) ? int.Parse(data[fbkey]) : 0) + int.Parse(idatareader[2].ToString())).ToString();
                            }
                        }
                    }
                    idatareader.Close();

                    // Each row of the key table has 7 columns, one per age from 0 to 6.
                    for (int i = 0; i < SHBFormat.streb_ysetjb_2008.GetLength(0); i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            string k = SHBFormat.streb_ysetjb_2008[i, j];
                            if (k != "")
                            {
                                // The column index j is the age suffix of the lookup, so a cell
                                // only finds counts whose whole age equals its column.
                                sb.Append("\"" + k + "\":\"" + (data.ContainsKey(k + "_" + j) ? data[k + "_" + j] : "") + "\",");
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < SHBFormat.streb_ysetjb_2008.GetLength(0); i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (SHBFormat.streb_ysetjb_2008[i, j] != "")
                            {
                                sb.Append("\"" + SHBFormat.streb_ysetjb_2008[i, j] + "\":\"\",");
                            }
                        }
                    }
                }

            }
            finally
            {
                if (idatareader != null && !idatareader.IsClosed)
                {
                    idatareader.Close();
                    idatareader = null;
                }
            }

            return sb.ToString();
        }

        #region  地区统计筛选代码 for 机关

        /// <summary>
        /// 获取专门用于筛选数据表中地域的xPath语句
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static string LocationXPath(string location)
        {
            string locationXPath;
            // "1" means no filter. "2" and "3" select fixed value sets, and any other value, null
            // included, falls to the last branch.
            if (location == "1")
            {
                locationXPath = "";
            }
            else if (location == "2")//2市中心区
            {
                // Each fragment starts with " and", so it must be appended inside an existing
                // XPath predicate.
                locationXPath = " and (@LOCATION = '本片' or @LOCATION = '本区外片' or @LOCATION = '本市外区' or  @LOCATION = '')";
            }
            else if (location == "3")
            {
                locationXPath = " and (@LOCATION = '外埠' or @LOCATION = '外籍' or @LOCATION = '港澳台' or @LOCATION = '农村户口')";
            }
            else//本片
            {
                locationXPath = " and (@LOCATION = '本片' or @LOCATION = '本区外片' or  @LOCATION = '')";
            }
            return locationXPath;
        }
        #endregion

        #endregion
    }
}
