/*
 * Builds an HTML annual report of a childcare centre's group physical examination for one exam,
 * split into age bands from 0 to 6. Enrolment and examined counts come from the cached "Class" XML
 * document. Growth, malnutrition, rickets, anemia and caries figures come from per-age aggregate
 * queries on MedicalRecord, run through AccessSQL. Each table is kept in separate builders for
 * header, per-age rows and totals row, and these are joined only at the end, so each totals row
 * can be finished after the last age band is read. The second exam id is used only to count
 * children who also appear in that earlier exam.
 */
using System;
using System.Web;
using System.Xml;
using System.Data.OleDb;
using System.Text;

namespace Alritia.Sylenex
{
    /// <summary>
    /// JS2CFunctions Class
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 全省检测 集体儿童综合体流行病条理收集
        /// </summary>
        /// <param name="strMedicalid">体检ID</param>
        /// <param name="lastMedicalid"></param>
        /// <returns></returns>
        public static string MedicalGatherForAge(string strMedicalid, string lastMedicalid)
        {
            // Receives the finished markup once both tables are complete.
            StringBuilder strTemp = new StringBuilder();

            // XML documents are cached in DomDataBase and loaded only on first use.
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
                LoadXmlDom("MedicalHis");
            // The exam node's DAY attribute, a dash-separated date, drives both the age
            // calculation and the enrolment cut-off below.
            XmlNode nodeMedical = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + strMedicalid + "']");
            string strYear = nodeMedical.Attributes["DAY"].Value.Substring(0, 4);
            // This is the full exam date without dashes: DAY 2023-05-10 gives strYear 2023 and
            // strMonth 20230510.
            string strMonth = nodeMedical.Attributes["DAY"].Value.Replace("-", "");

            //表1头
            StringBuilder strBuilder1 = new StringBuilder("<div style='width:100%;text-align:center;'><p style='page-break-before:always;'>&nbsp;</p><div style='width:96%;" + js2cFunctions.ReportHeadFontStyle + "'>表一 0～6岁集体儿童大体检年报表（1）</div><div style='float:left;font-size:12pt;margin-left:30px;'>托幼园所：" + GetSchoolName() + "</div><div style='float:right;margin-right:30px;font-size:12pt;'>年度：" + DateTime.Now.Year + "</div>");
            strBuilder1.Append("<br /><br /><table class='sgridreporttable' style='width:96%;height:100%;' cellspacing=0 cellpadding=6><thead><tr><th rowspan=2>年龄</th><th colspan=2>入园情况</th><th rowspan=2>在册<br />儿童数</th><th rowspan=2>合格<br />管理人数</th><th rowspan=2>体检<br />儿童数</th><th colspan=3>年龄别体重</th><th colspan=3>年龄别身高</th><th colspan=3>身高别体重</th><th rowspan=2>严重营养<br />不良人数</th><th rowspan=2>营养不良<br />人数</th></tr>");
            strBuilder1.Append("<tr><th>入园儿童数</th><th>体检儿童数</th><th>上</th><th>中</th><th>下</th><th>上</th><th>中</th><th>下</th><th>上</th><th>中</th><th>下</th></tr></thead>");

            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            // Keeps children whose join date, dashes stripped, is before 1 September of the exam
            // year and before the exam day. With the example above, a child who joined 2023-06-01
            // (20230601) is dropped by the second test.
            XmlNodeList fos_c = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[translate(@JDAY,'-','')<" + strYear + "0901 and translate(@JDAY,'-','')<" + strMonth + "]");

            string[] strAgeName = new string[] { "0 ～", "1 ～", "2 ～", "3 ～", "4 ～", "5 ～", "6 ～" };
            // There are seven labels but eight boundaries: band i covers ages from strAge[i] up
            // to, but not including, strAge[i+1]. The last band therefore spans 6 up to 8.
            string[] strAge = new string[] { "0", "1", "2", "3", "4", "5", "6", "8" };
            // Rows 0–6 hold per-age counts and row 7 the totals. Column 0 is enrolled, column 1 is
            // examined, and columns 2–15 take the 14 fields of the first query.
            int[][] iCount = new int[][] { new int[16], new int[16], new int[16], new int[16], new int[16], new int[16], new int[16], new int[16] };
            int iAge;
            foreach (XmlNode fo_e in fos_c)
            {
                string strAgeStr = Function.GetAgeFromDate(fo_e.Attributes["BDAY"].Value, nodeMedical.Attributes["DAY"].Value);
                // Only the first character of the age text is read as the year of age.
                iAge = int.Parse(strAgeStr.Substring(0, 1));
                // An age of 7 is folded into the 6 row so it matches the last band.
                if (iAge == 7)
                    iAge = 6;
                // A child counts as examined when a height value exists for this exam.
                string aTemp = SelectMedicalValue(strMedicalid, fo_e.Attributes["ID"].Value, "HEIGHT");

                iCount[iAge][0]++;
                iCount[7][0]++;

                if (aTemp != string.Empty)
                {
                    iCount[iAge][1]++;
                    iCount[7][1]++;
                }
            }

            // Single quotes are doubled because the ids are concatenated into SQL string literals
            // below.
            string strMedicalidSql = strMedicalid == null ? null : strMedicalid.Replace("'", "''");
            string lastMedicalidSql = lastMedicalid == null ? null : lastMedicalid.Replace("'", "''");

            StringBuilder strBuilder2 = new StringBuilder("<tbody>");
            StringBuilder strBuilder3;
            StringBuilder strBuilder4;
            StringBuilder strBuilder5;
            string strSql = "";
            {
                //取得体检统计 入园情况
                string strBaseSql = "SELECT count(1) as yingjian ,abs(sum(INWEIGHT is not null)) as kebi,abs(sum(height>0)) as shijian,abs(sum(height>0 and AGEWE='上')) as AGEWEXIA,abs(sum(height>0 and AGEWE='中')) as AGEWEZHONG,abs(sum(height>0 and AGEWE='下')) as AGEWESHANG,abs(sum(height>0 and AGEHE='上')) as AGEHEXIA,abs(sum(height>0 and AGEHE='中')) as AGEHEZHONG,abs(sum(height>0 and AGEHE='下')) as AGEHESHANG,abs(sum(height>0 and HEWE='上')) as HEWEXIA,abs(sum(height>0 and HEWE='中')) as HEWEZHONG,abs(sum(height>0 and HEWE='下')) as HEWESHANG,abs(sum(height>0 and MALNU='严重营养不良')) as MALNU1,abs(sum(height>0 and MALNU<>'正常' and MALNU<>'NULL')) as MALNU2 from MedicalRecord b where b.MedicalId ='" + strMedicalidSql + "'";
                // Running totals for the 15 columns of the second query; they feed the totals row
                // of table two.
                int[] iClassMedicalValue = new int[15];
                // The two XML-based totals are already complete here; the SQL totals are appended
                // during the last age band.
                strBuilder3 = new StringBuilder("<tr><td>合计</td><td>" + iCount[7][0] + "</td><td>" + iCount[7][1] + "</td>");
                strBuilder4 = new StringBuilder("<tr><td>合计</td>");
                strBuilder5 = new StringBuilder("<tbody>");

                OleDbDataReader aDataReader = null;
                OleDbDataReader rDataReader = null;

                try
                {
                    // Runs seven times, once per age label, and each pass runs both queries
                    // restricted to that band.
                    for (int i = 0; i < strAge.Length - 1; i++)
                    {

                        strBuilder2.Append("<tr><td>" + strAgeName[i] + "</td><td>" + iCount[i][0] + "</td><td>" + iCount[i][1] + "</td>");

                        // Each abs(sum(condition)) counts matching rows, because a true comparison
                        // sums as -1 in Access SQL. The aggregate query yields one row per band.
                        aDataReader = AccessSQL.ExecuteReader(strBaseSql + " and age>=" + strAge[i] + " and age<" + strAge[i + 1], out strSql);
                        while (aDataReader != null && aDataReader.Read())
                        {
                            for (int j = 0; j < aDataReader.FieldCount; j++)
                            {
                                // A null aggregate prints as a blank cell and adds nothing to the
                                // totals; a zero value also prints blank.
                                if (aDataReader[j].ToString() == string.Empty)
                                    strBuilder2.Append("<td>&nbsp;</td>");
                                else
                                {
                                    int itemp = int.Parse(aDataReader[j].ToString());
                                    // Field j of the first query goes to total column j+2, after
                                    // the two XML-based columns.
                                    iCount[7][j + 2] += itemp;
                                    strBuilder2.Append("<td>" + (itemp == 0 ? "&nbsp;" : itemp.ToString()) + "</td>");
                                }
                                // Totals are written only in the last band (i == 6), when every
                                // age's values have been summed.
                                if (i == 6)
                                    strBuilder3.Append("<td>" + (iCount[7][j + 2] == 0 ? "&nbsp;" : iCount[7][j + 2].ToString()) + "</td>");
                            }
                        }
                        aDataReader.Close();

                        strBuilder2.Append("</tr>");

                        strBuilder5.Append("<tr><td>" + strAgeName[i] + "</td>");
                        // Fifteen columns in table two's order: five rickets grades, three anemia
                        // levels, children with all three caries fields, then counts and tooth
                        // sums for CAR1 and CAR2. After those come this band's children also
                        // found, by pid, in the last exam, and the CAR3>0 count.
                        rDataReader = AccessSQL.ExecuteReader("select abs(sum(RICKETS='可疑')),abs(sum(RICKETS='Ⅰ')),abs(sum(RICKETS='Ⅱ')),abs(sum(RICKETS='Ⅲ')),abs(sum(RICKETS='恢复期')),abs(sum(REHEMATIN='轻度')),abs(sum(REHEMATIN='中度')),abs(sum(REHEMATIN='重度')),abs(sum(CAR1 is not null AND CAR2 is not null AND CAR3 is not null)),abs(sum(CAR1>0)),sum(CAR1),abs(sum(CAR2>0)),sum(CAR2),(select count(1) from MedicalRecord b,MedicalRecord a where b.MedicalId='" + lastMedicalidSql + "' and a.MedicalId='" + strMedicalidSql + "' and a.pid=b.pid  and a.age>=" + strAge[i] + " and a.age<" + strAge[i + 1] + "),abs(sum(CAR3>0)) from MedicalRecord  where MedicalId='" + strMedicalidSql + "'" + " and age>=" + strAge[i] + " and age<" + strAge[i + 1], out strSql);
                        while (rDataReader != null && rDataReader.Read())
                        {
                            for (int j = 0; j < rDataReader.FieldCount; j++)
                            {
                                if (rDataReader[j].ToString() == string.Empty)
                                    strBuilder5.Append("<td>&nbsp;</td>");
                                else
                                {
                                    int itemp = int.Parse(rDataReader[j].ToString());
                                    iClassMedicalValue[j] += itemp;
                                    strBuilder5.Append("<td>" + (itemp == 0 ? "&nbsp;" : itemp.ToString()) + "</td>");
                                }
                                if (i == 6)
                                    strBuilder4.Append("<td>" + (iClassMedicalValue[j] == 0 ? "&nbsp;" : iClassMedicalValue[j].ToString()) + "</td>");
                            }
                        }
                        strBuilder5.Append("</tr>");
                        rDataReader.Close();
                    }
                    // These closing tags end each table, so the totals builders must follow their
                    // row builders when joined.
                    strBuilder3.Append("</tr></tbody></table>");
                    strBuilder4.Append("</tr></tbody></table>");

                    //表2头
                    StringBuilder strBuilder6 = new StringBuilder("<br /><table class='sgridreporttable' cellspacing=0 cellpadding=6 style='width:96%;height:100%'><thead><tr><th rowspan=2>年龄</th><th colspan=5>佝偻病</th><th colspan=3>贫血患病情况</th><th colspan=7>患龋情况</th></tr>");
                    strBuilder6.Append("<tr><th>可疑</th><th>Ⅰ°</th><th>Ⅱ°</th><th>Ⅲ°</th><th>恢复期</th><th>轻度</th><th>中度</th><th>重度</th><th>检查人数</th><th>患龋人数</th><th>患龋颗数</th><th>矫治人数</th><th>矫治颗数</th><th>可比人数</th><th>新生龋人数</th></thead>");
                    // The order matters: table one's head, rows and totals, then table two's head,
                    // rows and totals, then the div opened in strBuilder1 is closed.
                    strTemp.Append(strBuilder1.ToString() + strBuilder2 + strBuilder3 + strBuilder6 + strBuilder5 + strBuilder4 + "</div>");
                }
                finally
                {
                    // These blocks act only when an exception left a reader open; readers already
                    // closed in the loop are skipped by the IsClosed check.
                    if (aDataReader != null && !aDataReader.IsClosed)
                    {
                        aDataReader.Close();
                        aDataReader = null;
                    }

                    if (rDataReader != null && !rDataReader.IsClosed)
                    {
                        rDataReader.Close();
                        rDataReader = null;
                    }
                }
            }

            // Returns both tables inside the centred div, preceded by a forced page break.
            return strTemp.ToString();
        }
    }
}
