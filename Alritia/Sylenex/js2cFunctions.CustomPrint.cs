/*
 * Builds the HTML and SQL behind several health-check reports, reading XML documents held in
 * DomDataBase and loading most of them on first use. CustomPrint does most of the work. It splits
 * a header spec into column keys and labels, and asks GetRecordArray for the earlier records to
 * compare, which uses GetTimeSpan and GetLastRecord. For each class and column it then fills a
 * cell from the column's ME definition in ReportConfig, using GetCellValue or one of the
 * paired-exam counters. RangeStatistics turns a value range into an XPath filter for
 * GetStatisticsHtml. The list builders pair ID and NA with Sp.s3 and separate entries with Sp.s1.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Web;


namespace Alritia.Sylenex
{
#region    健康检查扩管
    public static partial class js2cFunctions 
    {

        /// <summary>
        /// 创建健康检查表结构
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string HealthCheckSumAddTotalColMark(Hashtable ht, string type)
        {
            // Emits six right-aligned cells for one grading prefix, ordered from 下 up to 上,
            // reading keys such as type + "中下" from ht. A missing key prints 0, so a grade that
            // nobody reached still fills its cell and the row always gets six cells.
            StringBuilder content = new StringBuilder();

            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "下"] == null ? "0" : ht[type + "下"]) + "</td>");

            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "中下"] == null ? "0" : ht[type + "中下"]) + "</td>");

            // 中- comes before 中+ to keep the low-to-high order of the row.
            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "中-"] == null ? "0" : ht[type + "中-"]) + "</td>");

            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "中+"] == null ? "0" : ht[type + "中+"]) + "</td>");

            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "中上"] == null ? "0" : ht[type + "中上"]) + "</td>");

            content.Append("<td style='text-align: right;border-left: 1px solid Black; border-top: 1px solid Black;'>" +
                (ht[type + "上"] == null ? "0" : ht[type + "上"]) + "</td>");

            return content.ToString();
        }


        /// <summary>
        /// 获取健康检查的SQL语句
        /// </summary>
        /// <param name="reportid"></param>
        /// <returns></returns>
        public static string HealthCheckSumSql(string reportid)
        {
            // Selects fourteen columns from every medicalrecord row of one exam, in the order
            // listed here.
            string sql = string.Empty;
            sql = " select pname,sex,age,weight,height,hematin,agewe,agehe,rem,bid,";
            sql += " REHEMATIN ,MALNU ,CAR1 ,HEWE ";
            // The exam id goes through SqlQuote so that an embedded quote stays inside the SQL
            // literal.
            sql += " from medicalrecord where medicalid='" + SqlQuote(reportid) + "'";
            return sql;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlQuote(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal. A null
            // value stays null, and string concatenation then treats it as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 班小判计

        public static string HealthCheckSumFooter(string className, string pxrs, string yyblrs, string qcrs, string fprs, string xzzyrs)
        {
            StringBuilder content = new StringBuilder();

            // One summary line for a class: the name in bold 12pt, then five counts in a fixed
            // order (anaemia, malnutrition, caries, obesity, heart murmur). The counts are
            // inserted exactly as the caller formats them.
            content.Append(" <div style='width: 97%;text-align:left; marign-top:5px;marign-left:10px; font: normal normal bold 12pt 宋体;'>");
            content.Append("   <label style='font-size: 12pt;'>" + className + "</lable>");
            content.Append(" 班汇总：①贫血 " + pxrs + " 人， ②营养不良 " + yyblrs + "  人，  ③龋齿 " + qcrs + "  人， ④肥胖 "
                + fprs + "  人， ⑤心脏杂音 " + xzzyrs + "  人</div>");
            return content.ToString();
        }

        #endregion

        #region 扩展自定义打印功能
        /// <summary>
        /// 查询出打印样式字符串
        /// </summary>
        /// <param name="reportname"></param>
        /// <returns></returns>
        public static string GetPrintSummary(string reportname)
        {
            //检查数据初始化
            if (DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                // ReportConfig is loaded only the first time. Later calls reuse the document held
                // in DomDataBase.
                LoadXmlDom("ReportConfig");
            }

            // Matches the ME children of every FO whose NA equals reportname, under any KI
            // element.
            XmlNodeList xnlPrintSummaryList = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectNodes("//KI/FO[@NA='" + reportname + "']/ME");

            StringBuilder retstr = new StringBuilder();

            foreach (XmlNode xnPrintSummary in xnlPrintSummaryList)
            {
                // Each entry becomes ID, Sp.s3, NA, then Sp.s1. Two matches give id1 s3 name1 s1
                // id2 s3 name2 once the trailing separator is trimmed.
                retstr.Append(xnPrintSummary.Attributes["ID"].Value + Sp.s3 +
                             xnPrintSummary.Attributes["NA"].Value + Sp.s1);
            }

            if (retstr.Length > 0)
            {
                // Drops the Sp.s1 added after the last entry. With no matches the builder is empty
                // and an empty string is returned.
                retstr.Remove(retstr.Length - Sp.s1.Length, Sp.s1.Length);
            }
            return retstr.ToString();
        }

        /// <summary>
        /// 获取记录格式
        /// </summary>
        /// <returns></returns>
        public static string GetMedicalRecords()
        {
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }

            // Lists every FO in MedicalHis in document order, in the same ID/NA separator format
            // as GetPrintSummary.
            XmlNodeList xnlNames = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"])
                                  .SelectNodes("//FO");

            StringBuilder retstr = new StringBuilder();

            foreach (XmlNode xnPrintSummary in xnlNames)
            {
                retstr.Append(xnPrintSummary.Attributes["ID"].Value + Sp.s3 +
                             xnPrintSummary.Attributes["NA"].Value + Sp.s1);
            }
            if (retstr.Length > 0)
            {
                retstr.Remove(retstr.Length - Sp.s1.Length, Sp.s1.Length);
            }
            return retstr.ToString();
        }


        public static string CustomPrint(string Heads, string RecordId, string no, string circle, string title)
        {
            // Heads is a Sp.s1-separated list of key Sp.s3 label pairs. Each key is later split on
            // '_'. Its second part is an ME id in ReportConfig, and an optional third part is an
            // index into RecordArray.
            string[] Headers = Heads.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            // Each entry of RecordClasses becomes one table row. Its second element is the class
            // name, used both in a class cell and as bname in every count query.
            string[][] RecordClasses = GetRecordClasses(RecordId, 0);
            // RecordArray[0] is this record and entries 1..no are earlier records picked by
            // circle. An entry is empty when no record falls in its window.
            string[] RecordArray = GetRecordArray(RecordId, no, circle);
            string[][] Header = new string[Headers.Length][];
            // Ids starting with Mh are medical exams. Any other id is treated as a physical exam,
            // which also selects the record table, the history document and the ReportConfig FO
            // below.
            string domName = RecordId.StartsWith("Mh") ? "tabMedical" : "tabPhysical";
            StringBuilder sb = new StringBuilder(title +
                                      "</div><div style='width:100%;text-align:left;'>&nbsp;&nbsp;托幼园所："
                                      + GetSchoolName() + "</div><table id='" + domName +
                                      "' class='sgridreporttable' style='width:98%' cellspacing=0 cellpadding=5><thead><tr>");


            Dictionary<string, string> cellValueDic = new Dictionary<string, string>();

            for (int j = 0; j < Header.Length; j++)
            {
                Header[j] = new string[2];
                // A pair without Sp.s3 makes header[1] throw here, before the try block, so the
                // caller gets the exception.
                string[] header = Headers[j].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                Header[j][0] = header[0];
                Header[j][1] = header[1];
                sb.Append("<th>" + header[1] + "</th>");
            }
            sb.Append("</tr></thead>");

            if (DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                LoadXmlDom("ReportConfig");
            }
            //----------计算表格中的实际值

            string domNameOne = "";
            string domNameMe = "";
            string domNameFo = "";

            if (RecordId.StartsWith("Mh"))
            {
                domNameOne = "MedicalRecord";
                domNameMe = "MedicalHis";
                domNameFo = "MEDICAL";
            }
            else
            {
                domNameOne = "PhysicalRecord";
                domNameMe = "PhysicalHis";
                domNameFo = "PHYSICAL";
            }

            if (DomDataBase.instance().domDB[domNameMe] == null)
            {
                LoadXmlDom(domNameMe);
            }

            XmlNode xnRecord = ((XmlDocument)DomDataBase.instance().domDB[domNameMe])
                                .SelectSingleNode("//FO[@ID='" + RecordId + "']");

            // This DAY lookup also runs outside the try, so an unknown RecordId throws to the
            // caller instead of returning a message string.
            string thedate = xnRecord.Attributes["DAY"].Value;

            try
            {

                for (int i = 0; i < RecordClasses.Length; i++)
                {
                    sb.Append("<tr>");
                    // The cache is reset for each class, so values never carry over between rows.
                    // Within a row, a value computed once is reused by later columns and by ratio
                    // columns.
                    cellValueDic = new Dictionary<string, string>();

                    for (int j = 0; j < Header.Length; j++)
                    {
                        // For a key like p_X_2, fieldArry[1] is X and fieldArry[2] is 2. A key
                        // with no '_' makes fieldArry[1] throw, and the exception message is
                        // returned.
                        string[] fieldArry = Header[j][0].Split('_');

                        // The key undefined prints a blank cell without any lookup.
                        if (Header[j][0] != "undefined")
                        {
                            // A class column prints the class name and skips the ReportConfig
                            // lookup.
                            if (fieldArry[1].ToLower() == "class")
                            {
                                sb.Append("<td style='white-space:nowrap'>" + RecordClasses[i][1] + "</td>");
                                continue;
                            }

                            // Reads the column definition under the FO for MEDICAL or PHYSICAL. An
                            // ME id missing from ReportConfig leaves xnRow null. The attribute
                            // reads below then throw, and the exception message is returned in
                            // place of the table.
                            XmlNode xnRow = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"])
                                            .SelectSingleNode("CF/FK/KI/FO[@ID='" + domNameFo + "']/ME[@ID='" + fieldArry[1] + "']");

                            string recordid = "";
                            string numdate = "";

                            // Without a third key part the column uses this record. With one, such
                            // as 2, it uses RecordArray[2], and numdate keeps the cache keys
                            // apart, for example X and X2.
                            if (fieldArry.Length < 3)
                            {
                                recordid = RecordArray[0];
                            }
                            else
                            {
                                recordid = RecordArray[int.Parse(fieldArry[2])];
                                numdate = fieldArry[2];
                            }
                            #region 计算
                            // An empty id means no earlier record was found for that window, so
                            // the cell stays blank.
                            if (recordid.Length == 0)
                            {
                                sb.Append("<td>&nbsp;</td>");
                            }
                            else if (cellValueDic.ContainsKey(fieldArry[1] + numdate))
                            {
                                sb.Append("<td>" + cellValueDic[fieldArry[1] + numdate].ToString() + "</td>");
                            }
                            else if (xnRow.Attributes["FUNC"] != null)
                            {
                                // FUNC 2 sums the GS expression over the class's rows in this
                                // record and prints the total with two decimals. An empty result
                                // prints as a blank cell.
                                if (xnRow.Attributes["FUNC"].Value == "2")
                                {
                                    string medicalid = domNameOne == "MedicalRecord" ? "Medicalid" : "Physicalid";

                                    string es;
                                    string cellValue = AccessSQL.ExecuteScalar("select sum(" + xnRow.Attributes["GS"].Value +
                                                                               ") from " + domNameOne + " where " +
                                                                               medicalid +
                                                                               "='" + SqlQuote(recordid) + "' and bname='" +
                                                                               SqlQuote(RecordClasses[i][1]) + "'",out es).ToString();

                                    string cellvalue = cellValue.Length == 0 ? "&nbsp;" : double.Parse(cellValue.ToString()).
                                                       ToString("F2");
                                    cellValueDic.Add(fieldArry[1] + numdate, cellvalue);
                                    sb.Append("<td>" + cellvalue + "</td>");
                                }
                                else
                                {
                                    // Any other FUNC value is read as A/B: two ME ids whose counts
                                    // give A / B * 100. For A = 3 and B = 12 the cell shows 25.00.
                                    string[] field_funcArray = xnRow.Attributes["FUNC"].Value.Split('/');
                                    double cellValue1 = 0;
                                    double cellValue2 = 0;

                                    // An operand already computed in this row is taken from the
                                    // cache. Otherwise GetCellValue counts it, and that operand is
                                    // not cached.
                                    if (!cellValueDic.ContainsKey(field_funcArray[0] + numdate))
                                    {
                                        XmlNode xnRow1 = ((XmlDocument)
                                                DomDataBase.instance().domDB["ReportConfig"])
                                                 .SelectSingleNode("CF/FK/KI/FO[@ID='" + domNameFo + "']/ME[@ID='" + field_funcArray[0] + "']");

                                        cellValue1 = GetCellValue(domNameOne, recordid,
                                                                  RecordClasses[i][1], xnRow1);
                                    }
                                    else
                                    {
                                        cellValue1 = double.Parse(cellValueDic[field_funcArray[0] + numdate].ToString());
                                    }

                                    if (!cellValueDic.ContainsKey(field_funcArray[1] + numdate))
                                    {
                                        XmlNode xnRow1 = ((XmlDocument)
                                                 DomDataBase.instance().domDB["ReportConfig"])
                                                    .SelectSingleNode("CF/FK/KI/FO[@ID='" + domNameFo + "']/ME[@ID='" + field_funcArray[1] + "']");

                                        cellValue2 = GetCellValue(domNameOne, recordid,
                                                                RecordClasses[i][1], xnRow1);
                                    }
                                    else
                                    {
                                        cellValue2 = double.Parse(cellValueDic[field_funcArray[1] + numdate].ToString());
                                    }

                                    string cellValue = "";
                                    // When B is 0 the cell is blank and an empty string is cached
                                    // under this column's key.
                                    if (cellValue2 != 0)
                                    {
                                        cellValue = (cellValue1 / cellValue2 * 100).ToString("F2");
                                    }
                                    cellValueDic.Add(fieldArry[1] + numdate, cellValue);

                                    sb.Append("<td>" + (cellValue.Length == 0 ? "&nbsp;" : cellValue) + "</td>");
                                }
                            }
                            else if (xnRow.Attributes["ID"].Value == "COMPARENUM")
                            {
                                // The three paired counters use thedate, the DAY of the main
                                // record, even when recordid is an earlier record chosen by the
                                // key's third part.
                                int value = GetCOMPARENUM(recordid, RecordClasses[i][1], thedate);
                                cellValueDic.Add(fieldArry[1] + numdate, value.ToString());
                                sb.Append("<td>" + value.ToString() + "</td>");
                            }
                            else if (xnRow.Attributes["ID"].Value == "INCREASENUM")
                            {
                                int value = GetINCREASENUM(recordid, RecordClasses[i][1], thedate);
                                cellValueDic.Add(fieldArry[1] + numdate, value.ToString());
                                sb.Append("<td>" + value.ToString() + "</td>");
                            }
                            else if (xnRow.Attributes["ID"].Value == "INHEWENUM")
                            {
                                int value = GetINHEWENUM(recordid, RecordClasses[i][1], thedate, xnRow);
                                cellValueDic.Add(fieldArry[1] + numdate, value.ToString());
                                sb.Append("<td>" + value.ToString() + "</td>");
                            }
                            else
                            {
                                // Any other ME counts the class's rows that match its optional GS
                                // condition.
                                int value = GetCellValue(domNameOne, recordid, RecordClasses[i][1], xnRow);
                                cellValueDic.Add(fieldArry[1] + numdate, value.ToString());
                                sb.Append("<td>" + value.ToString() + "</td>");
                            }

                            #endregion

                        }
                        else
                        {
                            sb.Append("<td style='white-space:nowrap'>&nbsp;</td>");
                        }
                    }
                    sb.Append("</tr>");
                }
            }
            catch (Exception ex)
            {
                // On any failure the caller gets the exception message as plain text instead of a
                // table.
                string msg = ex.Message;
                return msg;     
            }
            sb.Append("</table></div>");
            return sb.ToString();
        }

        public static int GetCellValue(string TableName, string recordid, string classname, XmlNode xnRow)
        {
            // The id column follows the table name: MedicalRecord uses Medicalid and any other
            // table uses Physicalid.
            string medicalid = TableName == "MedicalRecord" ? "Medicalid" : "Physicalid";
            string de;

            // GS is appended as raw SQL after "and", so it must be a complete condition on
            // TableName's columns. Without GS, every row of the class in this record is counted.
            int cellvalue =  int.Parse(AccessSQL.ExecuteScalar("select count(1) from " +
                                                                TableName + " where " +
                                                                medicalid +
                                                                "='" + SqlQuote(recordid) + "' and bname='" + SqlQuote(classname) + "' " +
                                                                (xnRow.Attributes["GS"] == null ? ""
                                                                    : " and " + xnRow.Attributes["GS"].Value),out de).ToString());

            return cellvalue;
        }
        /// <summary>
        /// 大于对比检查日期体重身高为空及身高与上次相等的不算
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="classname"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int GetCOMPARENUM(string recordid, string classname, string date)
        {
            string mm;

            // The previous exam is whatever GetLastDateByDate returns for the given date.
            string LastDateMedical = GetLastDateByDate(date);
            // Counts children present in both exams (joined by pid) and in the named class in the
            // current exam, whose height and weight increments are not negative and whose HEWE
            // grade was not 上 in either exam.
            int result = int.Parse(AccessSQL.ExecuteScalar("select count(1) from medicalrecord a, "
                                                          + "medicalrecord b where a.medicalid='" + SqlQuote(recordid)
                                                          + "' and b.medicalid='" + SqlQuote(LastDateMedical) + "' and"
                                                          + " a.pid = b.pid and a.bname='" + SqlQuote(classname) + "' "
                                                          + "and a.inweight >= 0 and a.inheight >= 0 and a.HEWE <> '上' and b.HEWE <> '上'",out mm).ToString());

            return result;

        }

        /// <summary>
        /// 体重大于且身高大于对比检查日期
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="classname"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int GetINCREASENUM(string recordid, string classname, string date)
        {
            string ll;
            string LastDateMedical = GetLastDateByDate(date);

            // Same join as GetCOMPARENUM, but both increments must be strictly positive. A child
            // with no height change is comparable but is not counted here.
            int result = int.Parse(AccessSQL.ExecuteScalar("select count(1) from medicalrecord a, "
                                                          + "medicalrecord b where a.medicalid='" + SqlQuote(recordid)
                                                          + "' and b.medicalid='" + SqlQuote(LastDateMedical) + "' "
                                                          + "and a.pid = b.pid and a.bname='" + SqlQuote(classname) + "'"
                                                          + " and a.inweight > 0 and a.inheight > 0 and a.HEWE <> '上' and b.HEWE <> '上'",out ll).ToString());




            return result;


        }

        /// <summary>
        /// 上次有身高对比检查日期
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="classname"></param>
        /// <param name="date"></param>
        /// <param name="xnRow"></param>
        /// <returns></returns>
        public static int GetINHEWENUM(string recordid, string classname, string date, XmlNode xnRow)
        {
            string hh;
            string LastDateMedical = GetLastDateByDate(date);

            // Same pairing and HEWE rule. The extra condition comes from the column's GS
            // attribute, and without one this equals the count of paired children outside 上.
            int result = int.Parse(AccessSQL.ExecuteScalar("select count(1) from medicalrecord a, "
                                                          + "medicalrecord b where a.medicalid='" + SqlQuote(recordid)
                                                          + "' and b.medicalid='" + SqlQuote(LastDateMedical) + "' and a.pid = b.pid "
                                                          + "and a.bname='" + SqlQuote(classname) + "' "
                                                          + " and a.HEWE <> '上' and b.HEWE <> '上'"
                                                          + (xnRow.Attributes["GS"] == null ? ""
                                                                    : " and " + xnRow.Attributes["GS"].Value)
                                                          ,out hh).
                                                          ToString());


            return result;
        }

        public static string LoadPrintStyle(string DomName, string selId)
        {
            // Unlike the other lookups here, this one does not load the document first, so DomName
            // must already be in DomDataBase. A missing FO or HTML attribute returns an empty
            // string.
            XmlNode xnFormat = ((XmlDocument)DomDataBase.instance().domDB[DomName])
                               .SelectSingleNode("//FO[@ID='" + selId + "']");
            if (xnFormat == null || xnFormat.Attributes["HTML"] == null)
            {
                return "";
            }
            return xnFormat.Attributes["HTML"].Value;
        }


        /// <summary>
        /// 取时间段
        /// </summary>
        /// <param name="circle">定期1;轮训2</param>
        /// <param name="distance">距离</param>
        /// <param name="date">日期数组YYYYMMDD</param>
        /// <returns></returns>
        public static string[] GetTimeSpan(string circle, string distance, string[] date)
        {
            string[] ret = new string[2];
            if (circle == "1")//1为定期,2为轮训
            {
                // Periodic mode steps back whole years in the same half. For year Y, month 3 and
                // distance 1, both bounds start from Y-1, giving (Y-1)0101..(Y-1)0731.
                ret[0] = ret[1] = (int.Parse(date[0]) - int.Parse(distance)).ToString();

                // Months 1 to 7, including 7, count as the first half. Months 8 to 12 get
                // 0801..1231.
                if (int.Parse(date[1]) >= 1 && int.Parse(date[1]) <= 7)//判定日期是否为上学期
                {
                    ret[0] += "0101";
                    ret[1] += "0731";
                }
                else
                {
                    ret[0] += "0801";
                    ret[1] += "1231";
                }

            }
            else
            {
                // Rotation mode steps back half-years. Integer division gives the whole years and
                // mod records whether a half-year is left over. For distance 3: YEAR = year - 1
                // and mod = 1.
                int YEAR = int.Parse(date[0]) - int.Parse(distance) / 2;
                int mod = int.Parse(distance) % 2;

                // An even distance from the first half stays in the first half. For month 3 and
                // distance 2 the window is (Y-1)0101..(Y-1)0731.
                if (int.Parse(date[1]) >= 1 && int.Parse(date[1]) <= 7 && mod == 0)
                {
                    ret[0] = ret[1] = (YEAR).ToString();
                    ret[0] += "0101";
                    ret[1] += "0731";

                }
                else if (int.Parse(date[1]) >= 7 && int.Parse(date[1]) <= 12 && mod == 1)//体检月是在下学期，前推N年为上年上学期期
                {

                    // An odd distance from the second half lands in the first half of the same
                    // YEAR. Month 7 with an odd distance takes this branch, because it is tested
                    // before the next one.
                    ret[0] = ret[1] = (YEAR).ToString();
                    ret[0] += "0101";
                    ret[1] += "0731";

                }
                else if (int.Parse(date[1]) >= 1 && int.Parse(date[1]) <= 7 && mod == 1)
                {
                    // An odd distance from the first half lands in the second half of the year
                    // before. For month 3 and distance 1, YEAR becomes Y-1 and the window is
                    // (Y-1)0801..(Y-1)1231.
                    YEAR--;
                    ret[0] = ret[1] = (YEAR).ToString();
                    ret[0] += "0801";
                    ret[1] += "1231";

                }
                else
                {
                    //上年下半年
                    ret[0] = ret[1] = (YEAR).ToString();
                    // The remaining case is an even distance from months 8 to 12. For month 9 and
                    // distance 2 the window is (Y-1)0801..(Y-1)1231.
                    ret[0] += "0801";
                    ret[1] += "1231";
                }

            }

            return ret;
        }

        /// <summary>
        /// 取最后一条记录
        /// </summary>
        /// <param name="TimeSpan"></param>
        /// <param name="DomName"></param>
        /// <returns></returns>
        public static string GetLastRecord(string[] TimeSpan, string DomName)
        {
            string retId = "";
            string retDate = "";
            if (DomDataBase.instance().domDB[DomName] == null)
            {
                LoadXmlDom(DomName);
            }
            XmlDocument xmlDoc = (XmlDocument)DomDataBase.instance().domDB[DomName];
            // The bounds are inserted unquoted, so DAY with its dashes removed is compared as a
            // number against both ends of the window.
            XmlNodeList xnl = xmlDoc.SelectNodes("//FO[translate(@DAY,'-','')<= "
                                                 + TimeSpan[1]
                                                 + " and translate(@DAY,'-','')>=" + TimeSpan[0] + "]");
            for (int i = 0; i < xnl.Count; i++)
            {
                string day = xnl[i].Attributes["DAY"].Value;
                // Keeps the FO with the greatest DAY text. Among equal DAYs the first one stays,
                // and no match returns an empty string.
                if (retDate == "" || day.CompareTo(retDate) > 0)
                {
                    retId = xnl[i].Attributes["ID"].Value;
                    retDate = day;
                }
            }

            return retId;
        }

        /// <summary>
        /// 区间统计
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="att"></param>
        /// <param name="attname"></param>
        /// <param name="blankcount"></param>
        /// <param name="strday"></param>
        /// <returns></returns>
        public static string RangeStatistics(string value1, string value2, string att, string attname, string blankcount, string strday)
        {

            string FrameNO = GetFrameNO();
            string wherestr = "";
            // Removes the frame number from att, leaving the attribute name that the filters below
            // use.
            att = att.Replace(FrameNO, string.Empty);

            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            if (DomDataBase.instance().domDB["Redeploy"] == null)
            {
                LoadXmlDom("Redeploy");
            }
            // Every att other than AGE takes this branch, ID included. It compares the attribute
            // and the bounds with their dashes removed, as text.
            if (att != "AGE" || att == "ID")
            {
                if (value1 != String.Empty)
                {
                    wherestr += "translate(@"
                                + att + ",'-','')>='"
                                + value1.Replace("-", "") + "' and ";
                }
                if (value2 != String.Empty)
                {
                    wherestr += "translate(@" + att + ",'-','')<='" + value2.Replace("-", "") + "'";
                }
                else
                {
                    // With no upper bound, deleting "and" removes the connector left after the
                    // lower-bound test.
                    wherestr = wherestr.Replace("and", "");
                }
            }
            else if (att == "AGE")
            {
                if (value1 != String.Empty)
                {
                    // Ages become birthday bounds relative to strday. A minimum age gives the
                    // latest allowed birthday and a maximum age the earliest, so the comparisons
                    // run in reverse.
                    wherestr += "translate(@BDAY,'-','')<='" + Function.GetBirthday(value1, strday) + "' and ";
                }
                if (value2 != String.Empty)
                {
                    wherestr += "translate(@BDAY,'-','')>='" + Function.GetBirthday(value2, strday) + "'";
                }
                else
                {
                    wherestr = wherestr.Replace("and", "");
                }
            }

            if (wherestr.Length == 0)
            {
                // An empty filter selects every FO under the KI chosen by GetExcePath, even when
                // att is ID.
                wherestr = "//KI[" + GetExcePath("0", 0) + "]/FO";
            }
            else if (att != "ID")
            {
                wherestr = "//KI[" + GetExcePath("0", 0) + "]/FO[" + wherestr + "]";
            }
            else
            {
                // ID filters RE nodes whose OPT is 1 or 2. The statistics then read the Redeploy
                // document instead of Class.
                wherestr = "//RE[" + wherestr + " and  (@OPT='2' or @OPT='1')]";
            }


            StatisticsConfig Config = new StatisticsConfig(att == "ID" ? "Redeploy" : "Class",
                                                            att,
                                                            attname,
                                                            blankcount,
                                                            wherestr);
            string returnstr = GetStatisticsHtml(Config);
            return returnstr;
        }

        /// <summary>
        /// 取回对应记录号
        /// </summary>
        /// <param name="RecordId"></param>
        /// <param name="no"></param>
        /// <param name="circle"></param>
        /// <returns></returns>
        public static string[] GetRecordArray(string RecordId, string no, string circle)
        {
            // The array has no + 1 slots: [0] is RecordId itself and [i] is the latest record i
            // windows back. With no = 0 it holds only the record itself.
            string[] retValue = new string[int.Parse(no) + 1];
            string DomName = RecordId.Substring(0, 2) == "Mh" ? "MedicalHis" : "PhysicalHis";
            if (DomDataBase.instance().domDB[DomName] == null)
            {
                LoadXmlDom(DomName);
            }
            XmlNode xnRecord = ((XmlDocument)DomDataBase.instance().domDB[DomName])
                                .SelectSingleNode("//FO[@ID='" + RecordId + "']");
            string day = xnRecord.Attributes["DAY"].Value;
            // date[0] is the year and date[1] the month, which is the order GetTimeSpan reads.
            string[] date = day.Split('-');
            retValue[0] = RecordId;
            for (int count = int.Parse(no), i = 1; i <= count; i++)
            {
                string[] timeSpan = GetTimeSpan(circle, i.ToString(), date);
                retValue[i] = GetLastRecord(timeSpan, DomName);
            }
            return retValue;
        }



        /// <summary>
        /// 主要得到选取的多个记录，从传进的记录开始算，返回的是存储了记录ID和名称的列表
        /// </summary>
        /// <param name="selMedicalYearid">选择的体检年id</param>
        /// <param name="count">要选择记录的个数</param>
        /// <returns></returns>
        public static List<Recorder> ReadMedicalid(string selMedicalYearid, string count)
        {
            var theArray = new List<Recorder>();

            // count limits only the earlier exams, so the list holds up to count + 1 entries,
            // starting with the selected one.
            int i = int.Parse(count);
            // MedicalHis is not loaded here and must already be in DomDataBase. An unknown id
            // leaves xn null and throws at the next line.
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"])
                         .SelectSingleNode("//FO[@ID='" + selMedicalYearid + "']");

            theArray.Add(new Recorder(selMedicalYearid, xn.Attributes["NA"].Value));
            string day = xn.Attributes["DAY"].Value;

            //以选择体检记录的日期开始选取记录
            System.Xml.XPath.XPathNodeIterator xpi = Function.GetOrderData("MedicalHis",
                        "//FO[translate(@DAY,'-','')<" + day.Replace("-", "") + "]",
                        "translate(@DAY,'-','')", System.Xml.XPath.XmlSortOrder.Descending,
                        System.Xml.XPath.XmlDataType.Number);

            // Earlier exams come newest first, sorted numerically on their date digits. Each one
            // is copied into a temporary SEL element so that its ID and NA can be read.
            while (xpi.MoveNext() && i > 0)
            {
                var node = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).CreateElement("SEL");
                node.InnerXml = xpi.Current.OuterXml;
                theArray.Add(new Recorder(node.FirstChild.Attributes["ID"].Value, node.FirstChild.Attributes["NA"].Value));

                i--;
            }

            return theArray;
        }

        public static int SearchMedicalCount()
        {
            // Counts every FO in MedicalHis. The document must already be loaded, because nothing
            // here loads it.
            XmlNodeList xnl = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"])
                              .SelectNodes("//FO");
            return xnl.Count;
        }

        #endregion



    }
    #endregion
}
