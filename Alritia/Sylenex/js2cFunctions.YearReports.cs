/*
 * Builds the yearly statistics report pages as HTML, and saves, resets, uploads or exports the
 * figures entered in them. HTML templates with numbered format slots come from the Access
 * reporthtml table. The values come either from per-year entries saved in the SubmitReport XML
 * document or from aggregate queries over medical, physical and duty records, and string.Format
 * merges the two. SaveSubmitReport writes the year/report/value tree that GetReportArrayDatas
 * reads back, and ResetDatas deletes parts of it. reportData stores a server-supplied path in
 * AppSystem.reportPath, which reportData2 then hands to the report service, so reportData must
 * succeed first.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Security;
using System.Xml;
using System.IO;
using System.Data.OleDb;
using Microsoft.Win32;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 打印报表
        /// </summary>
        public static string StatisticsReports(string medicalid, string physicalid, string type, string tableid, string date, string location, string is5, string toothtype, string newtype, string strdate)
        {
            StringBuilder sb = new StringBuilder();
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
                LoadXmlDom("MedicalHis");
            if (DomDataBase.instance().domDB["SubmitReport"] == null)
                LoadXmlDom("SubmitReport");
            // The medical record must exist: an unknown medicalid leaves xn null, and reading its
            // DAY attribute then throws.
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + medicalid + "']");
            string day = xn.Attributes["DAY"].Value;
            // The year is the text before the first hyphen of DAY; for example, "2011-09-01" gives
            // "2011".
            string niandu = day.Split('-')[0];
            // Type "1" picks one of three medical report builders by tableid, and an unmatched
            // tableid returns an empty string. Any other type builds the physical report from
            // physicalid instead.
            if (type == "1")
            {
                // The record's date parts feed GetTimeSpan, and the resulting span selects a
                // second MedicalHis record that is passed to the builders as medicalid2.
                string[] timeSpan = GetTimeSpan("1", "1", day.Split('-'));
                string medicalid2 = GetLastRecord(timeSpan, "MedicalHis");
                if (tableid == "0to6tijian")
                    sb.Append(HealthSHBReport0to6(medicalid, medicalid2, niandu, location, toothtype, newtype, strdate));
                else if (tableid == "Accessory0to62")
                    sb.Append(SHBAccessory0to62(medicalid, medicalid2, niandu, location));
                else if (tableid == "Baojianrenyuan")
                    sb.Append(SHBBaojianrenyuan(niandu));
            }
            else
            {
                sb.Append(PhysicalSHBReport3to6(physicalid, niandu));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the values saved for one report and year from the SubmitReport document, which
        /// must already be in domDB because this method does not load it. It returns null when the
        /// node is missing, has no children, or lacks a PARNUM value. Otherwise the array has
        /// PARNUM entries filled from the child nodes' InnerText, and missing children give empty
        /// strings: PARNUM 5 with 3 CE children yields three values and two empties. A non-numeric
        /// PARNUM makes int.Parse throw.
        /// </summary>
        public static string[] GetReportArrayDatas(string year, string tableid)
        {
            XmlDocument xmlDom = (XmlDocument)DomDataBase.instance().domDB["SubmitReport"];
            XmlNode xn;
            if ((xn = xmlDom.SelectSingleNode("//KI[@ID='" + year + "']/FO[@ID='" + tableid + "']")) == null
                || xn.ChildNodes.Count == 0
                || xn.Attributes["PARNUM"] == null
                || xn.Attributes["PARNUM"].Value == string.Empty)
                return null;
            string[] reportArr = new string[int.Parse(xn.Attributes["PARNUM"].Value)];
            for (int i = 0; i < reportArr.Length; i++)
            {
                reportArr[i] = xn.ChildNodes[i] == null ? string.Empty : xn.ChildNodes[i].InnerText;
            }
            return reportArr;
        }

        public static string GetReportInfos(string type)
        {
            // Type "1" selects A4 reports and any other value selects A3. Rows come back in id
            // order.
            string strReportInfos = "select [tableid],[tablename] from reporthtml where [printtype]='" + (type == "1" ? "A4" : "A3") + "' order by [id]";
            StringBuilder sb = new StringBuilder("[");
            string strError = string.Empty;
            OleDbDataReader reader = null;
            try
            {
                reader = AccessSQL.ExecuteReader(strReportInfos, out strError);
                while (reader != null && reader.Read())
                {
                    // Each row becomes a [name, lowercased tableid] pair; for example, two rows
                    // give "[['Name1','t1'],['Name2','t2']]".
                    sb.Append("['" + reader[1].ToString() + "','" + reader[0].ToString().ToLower() + "'],");
                }
            }
            finally
            {
                // The finally block closes the reader even when Read throws.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            // The trailing comma is removed only when at least one pair was appended, so no rows
            // yields "[]".
            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the HTML for one report, with its numbered slots filled. The template and its
        /// slot count (parnum) come from reporthtml. Saved SubmitReport values for the year are
        /// used when their count matches parnum. Otherwise "baojianyuan" is computed from duty
        /// records and every other report is filled with empty strings. A missing template row
        /// yields an empty string.
        /// </summary>
        public static string GetReportHtml(string reportid, string niandu, string date)
        {
            reportid = reportid.ToLower();
            string tablebody = string.Empty;
            string strReportHtml = "select tablebody,parnum from reporthtml where tableid='" + EscapeSqlText(reportid) + "' ";
            string strError = ""; ;
            OleDbDataReader reader = null;
            try
            {

                reader = AccessSQL.ExecuteReader(strReportHtml, out strError);
                if (reader != null && reader.Read())
                {
                    tablebody = reader[0].ToString();
                    // These three templates are returned unfilled because S_Report1–3 fill them
                    // from their own queries. The id is lowercased first, so "Tijian1" matches.
                    if (reportid == "tijian1" || reportid == "tijian2" || reportid == "tizhi")
                        return tablebody;
                    string[] reportDatas = GetReportArrayDatas(niandu, reportid);
                    // The literal word "niandu" in the template is replaced with the year before
                    // formatting.
                    tablebody = tablebody.Replace("niandu", niandu);
                    // A saved array whose length differs from parnum is discarded rather than
                    // padded or cut.
                    if (reportDatas == null || reportDatas.Length != int.Parse(reader[1].ToString()))
                    {
                        reportDatas = new string[int.Parse(reader[1].ToString())];
                        if (reportid == "baojianyuan")
                            GetBaojianyuanData(ref reportDatas, date, niandu);
                        else
                        {
                            for (int i = 0; i < reportDatas.Length; i++)
                            {
                                reportDatas[i] = string.Empty;
                            }
                        }
                        // string.Format needs every slot index in the template to be below parnum
                        // and any literal braces to be doubled, or it throws FormatException. Null
                        // array elements format as empty text.
                        tablebody = string.Format(tablebody, reportDatas);
                    }
                    else
                        tablebody = string.Format(tablebody, reportDatas);
                    // An onkeyup handler is inserted into every "<table" tag, with -3 for the
                    // shanghai and chuanranbing reports and 0 for the rest.
                    if (reportid == "shanghai" || reportid == "chuanranbing")
                        return tablebody.Replace("<table", "<table onkeyup='Changed(this, -3)' ");
                    else
                        return tablebody.Replace("<table", "<table onkeyup='Changed(this, 0)' ");

                }
                else
                    return string.Empty;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }

        /// <summary>
        /// Fills the duty-staff slots of datas from duty_member, averaged over the twelve months
        /// that end at date. Each month counts men and women in one-year age bands from 0 to 6, and
        /// totals are divided by the number of months that have any members. datas must have at
        /// least 41 elements, and slots 3–19 are left as given.
        /// </summary>
        public static void GetBaojianyuanData(ref string[] datas, string date, string niandu)
        {
            if (((XmlDocument)DomDataBase.instance().domDB["Class"]) == null)
                LoadXmlDom("Class");
            // count[j][0] holds men and count[j][1] women. j 0–6 is the age band [j, j+1), and j 7
            // has no age filter.
            int[][] count = new int[8][] { new int[2], new int[2], new int[2], new int[2], new int[2], new int[2], new int[2], new int[2] };
            // Without a date, the window ends at July of niandu: "2011-07" covers 201107 back to
            // 201008.
            if (date == null)
                date = niandu + "-07";
            int temp = 0;//temp是月份表里有几行的一个变量
            string strError1 = string.Empty;

            OleDbDataReader reader = null;
            try
            {
                string[] monthArray = GetDateArray(date);
                for (int i = 0; i < 12; i++)
                {
                    string swhere = "select count(1) from duty_member where attid = 'at" + EscapeSqlText(monthArray[i]) + "'";
                    int memberCount;
                    string strError0;
                    // temp counts only months whose attid has at least one member row; a month
                    // with none adds nothing to any count.
                    if ((memberCount = int.Parse(AccessSQL.ExecuteScalar(swhere, out strError0).ToString())) != 0)
                        temp++;
                    for (int j = 0; j < 8; j++)
                    {
                        // In Access SQL a true comparison is -1, so Abs(Sum(sex = '男')) counts
                        // matching rows.
                        swhere = "select abs(sum(sex = '男')), abs(sum(sex = '女')) from duty_member where attid = 'at" + EscapeSqlText(monthArray[i]);
                        if (j != 7)
                            swhere = swhere + "' and age>=" + j + " and age<" + (j + 1);
                        else
                            swhere = swhere + "'";
                        reader = AccessSQL.ExecuteReader(swhere, out strError1);
                        if (reader != null)
                        {
                            if (reader.Read())
                            {
                                // A band with no rows gives empty sums and one with no matches
                                // gives zeros; both are skipped. The reader is closed here because
                                // continue bypasses the Close below.
                                if (reader[0].ToString() == "0" && reader[1].ToString() == "0" || reader[0].ToString() == string.Empty && reader[1].ToString() == string.Empty)
                                {
                                    reader.Close();
                                    continue;
                                }
                                //在边计算边累加每个月的数值
                                count[j][0] += int.Parse(reader[0].ToString());
                                count[j][1] += int.Parse(reader[1].ToString());
                            }
                            reader.Close();
                        }
                    }
                }
                // A minimum divisor of 1 keeps an empty year from dividing by zero; all counts are
                // zero then anyway.
                if (temp == 0)
                    temp = 1;
                // Averages use integer division and truncate: 10 men over 3 months gives 3.
                datas[1] = (count[0][0] / temp).ToString();
                datas[2] = (count[0][1] / temp).ToString();
                // Totals add already-truncated averages, so 10 men and 11 women over 3 months give
                // 3 + 3 = 6, not 21 / 3 = 7.
                datas[0] = (int.Parse(datas[1]) + int.Parse(datas[2])).ToString();
                int[] sum = new int[2] { count[0][0] / temp, count[0][1] / temp };

                // Ages 1–6 fill triples of total, men and women starting at slot 20: i 0 writes
                // 20–22 and i 5 writes 35–37. sum keeps accumulating from the age-0 band.
                for (int i = 0; i < 6; i++)
                {
                    datas[21 + i * 3] = (count[i + 1][0] / temp).ToString();
                    datas[22 + i * 3] = (count[i + 1][1] / temp).ToString();
                    datas[20 + i * 3] = (count[i + 1][0] / temp + count[i + 1][1] / temp).ToString();
                    sum[0] = sum[0] + count[i + 1][0] / temp;
                    sum[1] = sum[1] + count[i + 1][1] / temp;
                }
                // Slots 38–40 hold the men, women and overall totals of bands 0–6.
                datas[39] = sum[0].ToString();
                datas[40] = sum[1].ToString();
                datas[38] = (sum[0] + sum[1]).ToString();
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }

        /// <summary>
        /// Returns twelve year-month keys, counting back one month at a time and rolling the year
        /// over. For example, "2011-03" gives 201103, 201102, 201101, 201012 … 201004. The first
        /// key is endDate with its hyphens removed exactly as given, so it matches the zero-padded
        /// pattern only when the input month has two digits.
        /// </summary>
        public static string[] GetDateArray(string endDate)
        {
            string[] dateArray = endDate.Split('-');
            string[] array = new string[12];
            array[0] = endDate.Replace("-", "");
            int month = int.Parse(dateArray[1]);
            int year = int.Parse(dateArray[0]);
            for (int i = 1; i < 12; i++)
            {
                month--;
                if (month <= 0)
                {
                    month = 12;
                    year--;
                }
                array[i] = year.ToString() + (month > 9 ? month.ToString() : "0" + month.ToString());//比如201103
            }
            return array;
        }

        /// <summary>
        /// Fills the 263 slots of the Tijian1 template from aggregate queries over one medical
        /// examination, split into eight age groups.
        /// </summary>
        public static string S_Report1(string medicalid, string lastmedicalid, string niandu)
        {
            string html = GetReportHtml("Tijian1", niandu, null);
            // Seven age bands plus an empty filter that covers all ages; the filter text is
            // appended after the WHERE clause.
            string[] ages = new string[8] { " and cu.age>=0 and cu.age<1 ", " and cu.age>=1 and cu.age<2 "," and cu.age>=2 and cu.age<3 "," and cu.age>=3 and cu.age<4 "," and cu.age>=4 and cu.age<5 "," and cu.age>=5 and cu.age<6 "," and cu.age>=6 ",string.Empty };
            // The query returns 35 columns. Column 0 counts children with height and weight.
            // Columns 1–32 are category counts, where Abs(Sum(...)) counts rows because true is
            // -1. The second-to-last column counts every row of the medicalid. The last column
            // counts rows without inhewe.
            string temps = "SELECT Abs(Sum(cu.height>0 And cu.weight>0)) AS 表达式1, Abs(Sum(cu.agewe='上')) AS 表达式2, Abs(Sum(cu.agewe='中')) AS 表达式3, Abs(Sum(cu.agewe='下')) AS 表达式4, Abs(Sum(cu.agehe='上')) AS 表达式5, Abs(Sum(cu.agehe='中')) AS 表达式6, Abs(Sum(cu.agehe='下')) AS 表达式7, Abs(Sum(cu.hewe='上')) AS 表达式8, Abs(Sum(cu.hewe='中')) AS 表达式9, Abs(Sum(cu.hewe='下')) AS 表达式10, Abs(Sum(cu.fat='超重')) AS 表达式11, Abs(Sum(cu.fat='轻度')) AS qf, Abs(Sum(cu.fat='中度')) AS zf1, Abs(Sum(cu.fat='重度')) AS zf2, (qf+zf1+zf2) AS 表达式12, Abs(Sum(cu.MALNU='低体重')) AS 表达式13, Abs(Sum(cu.MALNU='生长发育迟缓')) AS 表达式14, Abs(Sum(cu.RICKETS='可疑')) AS 表达式15, Abs(Sum(cu.RICKETS='Ⅰ')) AS 表达式16, Abs(Sum(cu.RICKETS='Ⅱ')) AS 表达式17, Abs(Sum(cu.RICKETS='恢复期')) AS 表达式18, Abs(Sum(cu.hematin Is Not Null)) AS 表达式19, Abs(Sum(cu.REHEMATIN='轻度')) AS 表达式20, Abs(Sum(cu.REHEMATIN='中度')) AS 表达式21, Abs(Sum(cu.REHEMATIN='重度')) AS 表达式22, Abs(Sum(cu.inhewe Is Not Null)) AS 表达式23, Abs(Sum(cu.inweight>0 And cu.inheight>0)) AS 表达式24, Abs(Sum(cu.inhewe='合格')) AS 表达式25, Abs(Sum(cu.LEYE Is Not Null Or cu.REYE Is Not Null)) AS 表达式26, Abs(Sum(cu.CHL=1)) AS 表达式27, Abs(Sum(cu.REEYE='低常')) AS 表达式28, Abs(Sum(cu.EYECHECK=3  or (cu.EYECHECK>=10 and cu.EYECHECK<=16) or cu.EYECHECK=20)) AS 表达式29, Abs(Sum(cu.EYECORRECT=1)) AS 表达式30, ";
            temps+= " Abs(Sum(cu.medicalid='" + EscapeSqlText(medicalid) + "')) AS 表达式31, Abs(Sum(cu.inhewe Is Null))";
            temps += " FROM medicalrecord AS cu WHERE (((cu.Medicalid)='" + EscapeSqlText(medicalid) + "'))";

            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            string[] datas = new string[263];
            int n = 0;
            int m = 160;
            OleDbDataReader reader = null;
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    string strError = string.Empty;
                    reader = AccessSQL.ExecuteReader(temps + ages[i], out strError);
                    if (reader != null && reader.Read())
                    {
                        // Each age group owns a 20-slot block starting at 20 × i. Its first four
                        // slots take the row total, the measured count (written twice) and the
                        // missing-inhewe count, and these keep a literal "0".
                        datas[4 * 5 * i] = reader[reader.FieldCount - 2].ToString();
                        datas[4 * 5 * i + 1] = datas[4 * 5 * i + 3] = reader[0].ToString();//计数
                        datas[4 * 5 * i + 2] = reader[reader.FieldCount - 1].ToString();
                        // Columns 1–16 fill the remaining 16 slots of the block, so the eight
                        // blocks cover 0–159. Zero counts become blank.
                        n = 4 * 5 * i + 4; //身高体重标准化
                        for (int j = 1; j < 17; j++)
                        {
                            datas[n] = reader[j].ToString() == "0" ? string.Empty : reader[j].ToString();
                            n++;
                        }
                        // Columns 17–32 go to a shared cursor starting at 160. Groups 0–2 skip
                        // columns 29 and up, groups 3–6 skip 17–20, and the all-ages group keeps
                        // all 16. That gives 3 × 12 + 4 × 12 + 16 = 100 values in slots 160–259.
                        for (int j = 17; j < reader.FieldCount - 2; j++)
                        {
                            if ((i > 2) && (i < 7) && (j >= 17) && (j < 21))
                                continue;
                            if ((j >= 29)&& (j <reader.FieldCount) && (i >= 0) && (i < 3))
                                continue;

                            datas[m] = reader[j].ToString() == "0" ? string.Empty : reader[j].ToString();
                            m++;
                        }
                    }
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                    // The last three slots hold the school name, the year and an empty value.
                    datas[260]=GetSchoolName(); 
                    datas[261] = niandu;
                    datas[262] = string.Empty;
                }
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            // Slots that received no value are null and format as empty text.
            return string.Format(html, datas);
        }

        /// <summary>
        /// Fills the 187 slots of the Tijian2 template. The first part compares each child's
        /// current examination with the previous one, and the second counts eye results by sex.
        /// </summary>
        public static string S_Report2(string medicalid, string lastmedicalid, string niandu)
        {
            string html = GetReportHtml("Tijian2", null, null);
            string[] ages = new string[8] { " and cur.age>=0 and cur.age<1 ", " and cur.age>=1 and cur.age<2 ", " and cur.age>=2 and cur.age<3 ", " and cur.age>=3 and cur.age<4 ", " and cur.age>=4 and cur.age<5 ", " and cur.age>=5 and cur.age<6 ", " and cur.age>=6 ",string.Empty };
            // The self-join pairs rows of the two examinations by pid, so only children present in
            // both are counted. Some of the 16 columns repeat earlier ones.
            string temps = "select abs(sum(cur.car1 is not null and cur.car2 is not null)),abs(sum(cur.car1>0)),abs(sum(cur.car1)),abs(sum(cur.car2>0)),abs(sum(cur.car2)),abs(sum(la.car1 is not null)),abs(sum(cur.car3)),abs(sum(cur.car1 is not null and cur.car2 is not null)),abs(sum(cur.car1>0)),abs(sum(cur.car1)),abs(sum(cur.car2>0)),abs(sum(cur.car2)),abs(sum(la.car1 is not null)),abs(sum(cur.car3)),abs(sum(cur.lis is not null)),abs(sum(cur.lis=-1)) from medicalrecord cur,medicalrecord la where cur.medicalid='" + EscapeSqlText(medicalid) + "' and la.medicalid='" + EscapeSqlText(lastmedicalid) + "' and cur.pid = la.pid";
            string temps2 = "select abs(sum(leye>=0.1 and leye<0.2)),abs(sum(leye>=0.2 and leye<0.25)),abs(sum(leye>=0.25 and leye<0.3)),abs(sum(leye>=0.3 and leye<0.5)),abs(sum(leye>=0.5 and leye<0.7)),abs(sum(leye>=0.7 and leye<1.0)),abs(sum(leye>=1.0)),abs(sum(reye>=0.1 and reye<0.2)),abs(sum(reye>=0.2 and reye<0.25)),abs(sum(reye>=0.25 and reye<0.3)),abs(sum(reye>=0.3 and reye<0.5)),abs(sum(reye>=0.5 and reye<0.7)),abs(sum(reye>=0.7 and reye<1.0)),abs(sum(reye>=1.0)) from medicalrecord where medicalid='" + EscapeSqlText(medicalid) + "'";
            string[] sexs = new string[3] { " and sex='男'", " and sex='女'", "" };
            string[] sexs1 = new string[3] { "@SEX='男'", "@SEX='女' ", " (@SEX='男' or @SEX='女') " };
            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            string[] datas = new string[187];
            int n = 0;
            string strError = string.Empty;
            OleDbDataReader reader = null;
            try
            {
                // Eight age groups × 16 columns fill slots 0–127, with zeros shown blank.
                for (int i = 0; i < 8; i++)
                {
                    reader = AccessSQL.ExecuteReader(temps + ages[i], out strError);
                    if (reader != null && reader.Read())
                    {
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            datas[n] = reader[j].ToString() == "0" ? string.Empty : reader[j].ToString();
                            n++;
                        }
                    }
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                    // Slots 182–186 are fixed school and year cells, placed after the 182
                    // query-filled slots.
                    datas[182] = datas[185] = GetSchoolName();
                    datas[183] = datas[186] = niandu;
                    datas[184] = string.Empty;
                }
                // Men, women and both sexes each add 14 vision-band counts and 4 enrolment counts,
                // which is 18 slots per pass and 128–181 in total.
                for (int i = 0; i < 3; i++)
                {
                    reader = AccessSQL.ExecuteReader(temps2 + sexs[i], out strError);
                    if (reader != null && reader.Read())
                    {
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            datas[n] = reader[j].ToString() == "0" ? string.Empty : reader[j].ToString();
                            n++;
                        }
                        // These counts come from the whole Class document and are not filtered by
                        // medicalid or age. The third filter counts only nodes whose SEX is one of
                        // the two values.
                        int total = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[" + sexs1[i] + "]").Count;
                        int sb1 = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[" + sexs1[i] + " and @JT='全托']").Count;
                        int sb2 = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[" + sexs1[i] + " and @JT='日托']").Count;
                        int sb3 = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[" + sexs1[i] + " and @JT='混托']").Count;
                        datas[n] = total.ToString();
                        n++;
                        datas[n] = sb1.ToString();
                        n++;
                        datas[n] = sb2.ToString();
                        n++;
                        datas[n] = sb3.ToString();
                        n++;
                    }
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return string.Format(html, datas);
        }

        /// <summary>
        /// Fills the 162 slots of the Tizhi template with physical fitness results for one
        /// physicalid, split into age groups.
        /// </summary>
        public static string S_Report3(string physicalid)
        {
            if (DomDataBase.instance().domDB["PhysicalHis"] == null)
                LoadXmlDom("PhysicalHis");
            string html = GetReportHtml("Tizhi", null, null);
            // An unknown physicalid leaves xn null, and reading DAY then throws. The year is the
            // text before the first hyphen.
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["PhysicalHis"]).SelectSingleNode("//FO[@ID='" + physicalid + "']");
            string day = xn.Attributes["DAY"].Value;
            string niandu = day.Split('-')[0];
            string[] ages = new string[5] { " and age>=3 and age<4 ", " and age>=4 and age<5 ", " and age>=5 and age<6 ", " and age>=6 ", string.Empty };
            string[] items = new string[7] { "SRUN", "SSH", "SJUMP", "SSOFTBALL", "SDJUMP", "SBALANCEBEAM", "SCIRCLEJUMP" };
            // The query returns 31 columns: the row count, the number of rows with a tested level,
            // and five shewe categories. Then come scores 5, 4 and 3 for each of the seven items,
            // and finally three level counts.
            string temps = "Select count(1),abs(sum([level]<>'未测' and [level] Is Not Null)),abs(sum(shewe='消瘦')),abs(sum(shewe='偏下')),abs(sum(shewe='5分')),abs(sum(shewe='偏上')),abs(sum(shewe='肥胖')),";
            for (int i = 0; i < 7; i++)
            {
                temps += ("abs(sum(" + items[i] + "=5)),abs(sum(" + items[i] + "=4)),abs(sum(" + items[i] + "=3)),");
            }
            temps += "abs(sum([level]='优秀级')),abs(sum([level]='良好级')),abs(sum([level]='及格级')) from physicalrecord where physicalid='" + EscapeSqlText(physicalid) + "' ";
            html = html.Replace("niandu", niandu);
            string strError = string.Empty;
            string[] datas = new string[162];
            int n = 0;
            OleDbDataReader reader=null;
            try
            {
                // Ages 3, 4, 5, 6 and up, plus all ages, give 5 × 31 values in slots 0–154. A zero
                // is written as a non-breaking space entity instead of a digit.
                for (int i = 0; i < 5; i++)
                {
                    reader = AccessSQL.ExecuteReader(temps + ages[i], out strError);
                    while (reader != null && reader.Read())
                    {
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            datas[n] = reader[j].ToString() == "0" ? "&nbsp;" : reader[j].ToString();
                            n++;
                        }
                    }
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                    // Slot 155 holds the school name and 156 the year, and 157–161 stay empty.
                    datas[155] = GetSchoolName();
                    datas[156] = niandu;
                    datas[157] = datas[158] = datas[159] = datas[160] = datas[161] = string.Empty;
                }
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return string.Format(html, datas);
        }

        public static string SaveSubmitReport(string str)
        {
            if (DomDataBase.instance().domDB["SubmitReport"] == null)
                LoadXmlDom("SubmitReport");
            // The first Sp.s1 segment is the year key. Each later segment is a report id followed
            // by its values, separated by Sp.s4. For example, "2011", then "tijian1" with "a" and
            // "b", is stored as KI 2011 / FO tijian1 with PARNUM 2 and two CE children.
            string[] reports = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string key = reports[0];
            XmlNode xnRoot = ((XmlDocument)DomDataBase.instance().domDB["SubmitReport"]).SelectSingleNode("//KI[@ID='" + key + "']");
            if (xnRoot == null)
            {
                // A new year node is appended under the document's FK element.
                xnRoot = CreateNewNode("SubmitReport", "KI", key, null);
                ((XmlDocument)DomDataBase.instance().domDB["SubmitReport"]).SelectSingleNode("//FK").AppendChild(xnRoot);
            }
            SetAttribute(xnRoot, "SNA", GetSchoolName());
            // The Reg document must already be loaded, because it is read here without a load
            // check.
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["Reg"]).SelectSingleNode("//Reg");
            SetAttribute(xnRoot, "SID", xn.Attributes["PNo"].Value);

            for (int i = 1; i < reports.Length; i++)//第一个为key,不用处理
            {
                string[] reporttemp = reports[i].Split(new string[] { Sp.s4 }, StringSplitOptions.None);
                // Only segments with at least two values are stored, so a report carrying a single
                // value is skipped.
                if (reporttemp.Length > 2)//reporttemp[0]=reportid，而reporttemp[1]才是真正的数据
                {
                    XmlNode xn2 = xnRoot.SelectSingleNode("FO[@ID='" + reporttemp[0] + "']");
                    if (xn2 == null)//新增
                    {
                        xn2 = CreateNewNode("SubmitReport", "FO", reporttemp[0], null);
                        xnRoot.AppendChild(xn2);
                    }
                    else                //修改
                    {
                        // Clearing the children of an existing report node stops leftover CE nodes
                        // from a longer earlier list from surviving; its attributes stay.
                        xn2.InnerXml = string.Empty;//清理干净
                    }
                    SetAttribute(xn2, "PARNUM", (reporttemp.Length - 1).ToString());
                    //reporttemp[0]不是真正的数据，所以从[1]开始往后算是真正的数据
                    for (int j = 1; j < reporttemp.Length; j++)
                    {
                        XmlNode xn3 = CreateNewNode("SubmitReport", "CE", null, null);
                        // The value is parsed as XML markup, so invalid markup throws.
                        // GetReportArrayDatas reads it back as InnerText, which drops any tags.
                        xn3.InnerXml = reporttemp[j];
                        xn2.AppendChild(xn3);
                    }
                }
            }
            // The document is saved once, after every segment has been applied.
            DomDataBase.instance().Save("SubmitReport");
            return "1";
        }

        /// <summary>
        /// Deletes the saved tijian1, tijian2 and tizhi entries for one year and leaves other
        /// reports in place. It returns "0" when the year is absent or any step throws, and "1"
        /// after saving.
        /// </summary>
        public static string ResetDatas(string year)
        {
            if (DomDataBase.instance().domDB["SubmitReport"] == null)
                LoadXmlDom("SubmitReport");
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["SubmitReport"]).SelectSingleNode("//KI[@ID='" + year + "']");
            string[] reports = new string[3] { "tijian1", "tijian2", "tizhi" };
            if (xn == null)
                return "0";
            try
            {
                for (int i = 0; i < reports.Length; i++)
                {
                    XmlNode xn2 = xn.SelectSingleNode("FO[@ID='" + reports[i] + "']");
                    if (xn2 != null)
                        xn2.ParentNode.RemoveChild(xn2);
                }
                DomDataBase.instance().Save("SubmitReport");
                return "1";
            }
            catch (Exception)
            {
                return "0";
            }
        }

        /// <summary>
        /// 数据上报
        /// </summary>
        public static string reportData(string Year, string UserName, string Pwd)
        {
            // Upload requires a registered product; otherwise it returns "-1".
            if (reg.ProductNo == "" || reg.ProductNo == null || !reg.isReg)
            {
                return "-1";
            }
            string reportResult = "";

            try
            {
                // A failed connection probe clears reportPath and returns a message instead of
                // throwing.
                AppFramework.myReportService.isRConnect();
            }
            catch
            {
                AppSystem.reportPath = "";
                return "不能连接远程服务器，请确定您是否联网，并在“系统设置”里正确设置上报服务器！";
            }

            try
            {
                string datacheck = string.Empty;

                // User name, password and year travel as one string joined by Sp.s1.
                datacheck = AppFramework.myReportService.checkReportFile(UserName + Sp.s1 + Pwd + Sp.s1 + Year);

                // The reply is treated as a path only when Sp.s1 appears after its first
                // character. Any other reply is returned to the caller unchanged, and reportPath
                // is cleared.
                if (datacheck.IndexOf(Sp.s1) > 0)
                {
                    AppSystem.reportPath = datacheck;
                }
                else
                {
                    AppSystem.reportPath = "";
                    return datacheck;
                }
            }
            catch
            {
                AppSystem.reportPath = "";
                return "不能连接远程服务器，请确定您是否联网！";

            }

            // A non-empty reportResult from ReportData is returned as is, and an empty file path
            // gives "0".
            string filepath = ReportData(UserName, Year,out reportResult);
            if (reportResult != "") return reportResult;

            if (filepath == "") return "0";
            FileInfo fileInfo = new FileInfo(filepath);
            if (fileInfo.Exists == true)
            {
                // The upload starts at offset 0 and covers the whole file length. "1" is returned
                // once UploadReportFile comes back.
                FileThread ft = new FileThread(0, (int)fileInfo.Length, fileInfo.FullName, reg.ProductNo);
                ft.UploadReportFile();
                return "1";
            }
            else return "数据上报失败！";
        }

        /// <summary>
        /// 处理上报
        /// </summary>
        public static string reportData2(string userName)
        {
            try
            {
                // This uses the reportPath stored by a successful reportData; any exception is
                // reported as "0".
                return AppFramework.myReportService.dataToSql(AppSystem.reportPath);
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public static string exportData(String UserName, String Year)
        {
            // Unlike reportData, export checks only that a product number exists, not whether it
            // is registered. The export dialog's result is returned.
            if (reg.ProductNo == "" || reg.ProductNo == null)
            {
                return "-1";
            }
            string reportResult = "";
            string ostring = ReportData(UserName, Year, out reportResult);
            if (reportResult != "") return reportResult;
            if (ostring == "") return "0";
            return exportDialog(ostring);
        }


    }


}
