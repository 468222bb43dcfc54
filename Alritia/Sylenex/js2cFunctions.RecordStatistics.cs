/*
 * Builds age-group statistics tables and the data behind the medical or physical record grid. Each
 * `StatisticsbyAge` overload runs `count(1)` queries over `OleDb` for each age band and fills a
 * caller-supplied jagged array. Row i holds band i, and the final row holds a total.
 * `GetMedicalPhysicalInfo` reads one examination's rows, then emits a bracketed row array and an
 * HTML `<tbody>` joined by `Sp.s1`. `GetRecordByYear` lists the history entries of a year from the
 * cached XML documents and reports the ID with the greatest `DAY`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using excel = Microsoft.Office.Interop.Excel;
using System.Xml;
using System.Data.OleDb;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        //按年龄分组统计人数，最后一行为合计
        public static void StatisticsbyAge(string DomName, string strMedicalid,string[] arrGrouptdata, ref int[][] arrData, string[] arrStatisticsPath, int length, string ActCondition)
        {
            // The connection is opened inside the try and always closed in the finally, so a
            // failed query or parse still releases it while the exception propagates to the
            // caller.
            OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection());
            // Offset of the first statistic-path column. For example, length 5 with 3 paths gives
            // 2, so paths 0..2 land in columns 2..4; columns 0 and 1 are the plain and conditioned
            // head counts.
            int arrLength = length - arrStatisticsPath.Length;
            // A null condition defaults to a height filter; the text is appended directly after
            // other predicates, so any supplied condition must also begin with " and ".
            if (ActCondition == null) { ActCondition = " and [HEIGHT] >=0 "; }
            // Doubling single quotes keeps the id inside its quoted SQL literal; a null id
            // concatenates as empty, giving ='' in the queries.
            if (strMedicalid != null) { strMedicalid = strMedicalid.Replace("'", "''"); }
            StringBuilder sbSelect = new StringBuilder("Select count(1) from " + DomName);
            // Physical records are keyed by Physicalid, every other table by Medicalid.
            string whereConditinStr = (DomName == "PhysicalRecord" ? "Physicalid" : "Medicalid");
            try
            {
                conn.Open();
                OleDbCommand command = conn.CreateCommand();
                for (int i = 0; i < arrGrouptdata.Length; i++)
                {
                    // Each row is allocated fresh at the full width, so skipped path columns and
                    // any columns between 1 and arrLength stay 0.
                    arrData[i] = new int[length];
                    //每行数据最后不统计元素数值
                    if (i != arrGrouptdata.Length - 1)
                    {
                        //统计人数
                        command.CommandText = "select count(1) from " + DomName+" where "+ whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] + " and age<" + arrGrouptdata[i + 1];
                        // Column 0 is the half-open band g[i] <= age < g[i+1]. Boundaries {3,4,5}
                        // give bands [3,4), [4,5) and the open-ended age>=5 in the last row.
                        arrData[i][0] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] +
                            " and age<" + arrGrouptdata[i + 1] + ActCondition;
                        // Column 1 counts the same band restricted by ActCondition.
                        arrData[i][1] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = sbSelect.ToString() + " where age>=" + arrGrouptdata[i] + " and age<" + arrGrouptdata[i + 1];
                        //统计有效数
                        for (int j = 0; j < arrStatisticsPath.Length; j++)
                        {
                            // An empty path string leaves its column at 0 instead of querying.
                            if (arrStatisticsPath[j] != "")
                            {
                                command.CommandText = sbSelect.ToString() + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" +
                                    arrGrouptdata[i] + " and age<" + arrGrouptdata[i + 1] + arrStatisticsPath[j] + ActCondition;
                                // Each path predicate is combined with the band and ActCondition
                                // and stored at its offset column.
                                arrData[i][j + arrLength] = int.Parse(command.ExecuteScalar().ToString());
                            }
                        }
                    }
                    else
                    {
                        //统计人数
                        command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i];
                        // The last boundary has no upper limit, so this row counts everyone at or
                        // above it.
                        arrData[i][0] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = "select count(1) from " + DomName  + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] + ActCondition;
                        arrData[i][1] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = sbSelect.ToString() + " where age>=" + arrGrouptdata[i] ;
                        //统计有效数
                        for (int j = 0; j < arrStatisticsPath.Length; j++)
                        {
                            if (arrStatisticsPath[j] != "")
                            {
                                command.CommandText = sbSelect.ToString() + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + 
                                    arrGrouptdata[i] + arrStatisticsPath[j] + ActCondition;
                                arrData[i][j + arrLength] = int.Parse(command.ExecuteScalar().ToString());
                            }
                        }
                    }
                }
                // 统计不同年级合并
                int arrEnd = arrData.Length - 1;
                // The total row is the last element of arrData, so the caller must allocate one
                // more row than there are boundaries or it overwrites the last band.
                arrData[arrEnd] = new int[length];
                // Totals are recounted from the lowest boundary upward rather than summed, which
                // matches the band sum because the bands are contiguous and the last is
                // open-ended.
                command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[0];
                arrData[arrEnd][0] = int.Parse(command.ExecuteScalar().ToString());
                command.CommandText = "select count(1) from " + DomName + " where " +  whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[0] + ActCondition;
                arrData[arrEnd][1] = int.Parse(command.ExecuteScalar().ToString());
                //统计有效数
                for (int j = 0; j < arrStatisticsPath.Length; j++)
                {
                    if (arrStatisticsPath[j] != "")
                    {
                        // Path totals use the same lowest-boundary range plus the path predicate
                        // and ActCondition.
                        command.CommandText = sbSelect.ToString() + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[0] + arrStatisticsPath[j] + ActCondition;
                        arrData[arrEnd][j + arrLength] = int.Parse(command.ExecuteScalar().ToString());
                    }
                }
            }
            finally
            {
                // Runs whether or not a query or parse threw.
                if (conn != null) { conn.Close(); }
            }
        }

        /// <summary>
        /// 按年龄分组统计人数，最后一行为各组合计
        /// </summary>
        /// <param name="arrGrouptdata">年龄分组数据</param>
        /// <param name="arrStatisticsPath">统计路径集合</param>
        public static void StatisticsbyAge(string DomName, string strMedicalid, string[] arrGrouptdata, ref double[][] arrData, string[] arrStatisticsPath, int length, string ActCondition)
        {
            // Same column layout as the integer overload: counts in 0 and 1, statistic paths
            // starting at length minus the path count.
            int arrLength = length - arrStatisticsPath.Length;
            if (ActCondition == null) { ActCondition = " and [HEIGHT] >=0 "; }
            if (strMedicalid != null) { strMedicalid = strMedicalid.Replace("'", "''"); }
            string whereConditinStr = (DomName == "PhysicalRecord" ? "Physicalid" : "Medicalid");
            StringBuilder sbSelect = new StringBuilder("Select count(1) from " + DomName);
            OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection());
            try
            {
                conn.Open();
                OleDbCommand command = conn.CreateCommand();
                for (int i = 0; i < arrGrouptdata.Length; i++)
                {
                    // Rows are rebuilt at full width, so unqueried columns read 0 and contribute
                    // nothing to the total below.
                    arrData[i] = new double[length];
                    //每行数据最后不统计元素数值
                    if (i != arrGrouptdata.Length - 1)
                    {
                        //统计人数
                        command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i]  +
                            " and age<" + arrGrouptdata[i + 1];
                        // Head counts are parsed as integers and widened to double; only the path
                        // columns are parsed as double.
                        arrData[i][0] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = "select count(1) from " + DomName  + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] +
                            " and age<" + arrGrouptdata[i + 1] + ActCondition;
                        arrData[i][1] = int.Parse(command.ExecuteScalar().ToString());
                        //统计有效数
                        for (int j = 0; j < arrStatisticsPath.Length; j++)
                        {
                            if (arrStatisticsPath[j] != "")
                            {
                                command.CommandText = sbSelect.ToString() + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] +
                                   " and age<" + arrGrouptdata[i + 1] + arrStatisticsPath[j] + ActCondition;
                                // Parsed as double so a path whose scalar is not a whole count can
                                // still be stored.
                                arrData[i][j + arrLength] = double.Parse(command.ExecuteScalar().ToString());
                            }
                        }
                    }
                    else
                    {
                        //统计人数
                        command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i];
                        // The final boundary row is open-ended: age greater than or equal to the
                        // last boundary.
                        arrData[i][0] = int.Parse(command.ExecuteScalar().ToString());
                        command.CommandText = "select count(1) from " + DomName + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] + ActCondition;
                        arrData[i][1] = int.Parse(command.ExecuteScalar().ToString());
                        //统计有效数
                        for (int j = 0; j < arrStatisticsPath.Length; j++)
                        {
                            if (arrStatisticsPath[j] != "")
                            {
                                command.CommandText = sbSelect.ToString() + " where " + whereConditinStr + "='" + strMedicalid + "' and age>=" + arrGrouptdata[i] +
                                    arrStatisticsPath[j] + ActCondition;
                                arrData[i][j + arrLength] = double.Parse(command.ExecuteScalar().ToString());
                            }
                        }
                    }
                }
                // 统计不同年级合计值
                arrData[arrData.Length - 1] = new double[length];
                // Column-wise sum over every row except the last. Bands counting 10, 12 and 8 give
                // a total of 30 in that column.
                for (int i = 0; i < length; i++)
                {
                    for (int j = 0; j < arrData.Length - 1; j++)
                    {
                        arrData[arrData.Length - 1][i] += arrData[j][i];
                    }
                }
            }
            finally
            {
                // Closes the connection even when a query or parse fails.
                if (conn != null) { conn.Close(); }
            }
        }

        //读取体检及汇总数据
        public static string GetMedicalPhysicalInfo(string strReportName, string strSelid, string strClassid, string strAttribute, string strHisDay, string CurrentOrder,string isrday)
        {
            // Only medical reports add the extra columns and read the vision setting before
            // loading.
            if (strReportName == "Medical")
            {
                altertableMedicalRecordBTT();//自动添加手背高拉字段

                alterMedicalHis();//自动新增报表查询的距离
                //读取视力不良六年齐的设置
                if (DomDataBase.instance().domDB["MedicalStandard"] == null) { ReloadXml("MedicalStandard", 0); }
                XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK");
                // The flag is only ever switched on here, so once a loaded standard has the
                // attribute it stays set for later calls.
                if (xn.Attributes["issix"]!=null)
                {
                    isSixpj = true;
                }
            }
            // Both branches yield the report name plus "His", which is the history document
            // holding examination dates.
            string strSpecieHis = strReportName == "Medical" ? strReportName + "His" : strReportName + "His";
            // From here on the name refers to the record table rather than the report.
            strReportName = strReportName + "Record";
            // History and class documents are loaded lazily into the shared cache before XPath
            // lookups.
            if (DomDataBase.instance().domDB[strSpecieHis] == null) { LoadXmlDom(strSpecieHis); }
            if (DomDataBase.instance().domDB["Class"] == null) { LoadXmlDom("Class"); }

            //获取记录体检时间--获取最近的记录的时间--前后半年取值
            XmlNode xnodeHis = ((XmlDocument)DomDataBase.instance().domDB[strSpecieHis]).SelectSingleNode("//FO[@ID='" + strSelid + "']");
            // Falls back to the current date when the selected examination has no history node.
            DateTime strRecordDay = DateTime.Now;
            if (xnodeHis != null) { strRecordDay = Convert.ToDateTime(xnodeHis.Attributes["DAY"].Value); }
            int recordMonth = strRecordDay.Month;

            //获取对比标准时间--上学期与上上学期
            string[] strDate = new string[2];
            // Months 1 to 7 take the first half of the previous year as the comparison window;
            // later months take its second half. A record in March of year Y gives Y-1 0130 to Y-1
            // 0730.
            if (recordMonth >= 1 && recordMonth <= 7)
            {
                strDate[1] = (strRecordDay.Year - 1) + "0730";
                strDate[0] = (strRecordDay.Year - 1) + "0130";
            }
            else
            {
                strDate[1] = (strRecordDay.Year - 1) + "1231";
                strDate[0] = (strRecordDay.Year - 1) + "0801";
            }

            //获取上次记录体检时间
            string strLastDay = GetLastRecord(strDate, strSpecieHis);


            //获取查询结果
            string strAttributeCom = "pid" + Sp.s3 + "pname" + Sp.s3 + "BDAY" + Sp.s3 + "age" + Sp.s3 + "sex" + Sp.s3 + strAttribute;
            string[] arrAttribute = strAttributeCom.Split(new string[] { Sp.s3 }, StringSplitOptions.None);

            OleDbDataReader odr = null;
            StringBuilder sbList = new StringBuilder("[");
            StringBuilder sbBody = new StringBuilder("<tbody>");
            string strFrameNO = GetFrameNO();
            // The grid id ties every generated row and input back to this class and frame through
            // their cid attribute.
            string tdID = "divgrid" + strClassid + strFrameNO;
            //记录行号
            int NO = 0;
            try
            {
                // Order values 0 and 1 read by class through SelectMedicalPhysical; 2 reads by
                // grade using the class XML; any other value leaves the reader null and yields an
                // empty result.
                switch (CurrentOrder)
                {
                    //按班级读取时，为多件班
                    case "0":
                    case "1":
                         odr =SelectMedicalPhysical(strReportName, strSelid, strClassid, arrAttribute, GetOrderString(CurrentOrder, ""));
                        break;
                     //按年级读取时
                    case "2":
                        string strWhereCondition = strReportName == "MedicalRecord" ? "Medicalid" : "Physicalid";
                        // A null attribute string selects every column; otherwise the combined
                        // attribute list fixes the column order the loop below depends on.
                        string strSelItem = strAttribute == null ? " * " : Function.Join(arrAttribute, ",");
                        StringBuilder sbSelectList = new StringBuilder("select " + strSelItem + " from " + strReportName + " where " + strWhereCondition + "='" + (strSelid ?? "").Replace("'", "''") + "' and pid in (");
                        //获取学生ID集合
                        XmlNodeList xnlClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[@ID='" + strClassid + "' " + GetExcePath("0", 1) + "]/FO");
                        // Each pupil ID is quoted and escaped, then the trailing comma is replaced
                        // by the closing parenthesis.
                        foreach (XmlNode xn in xnlClass)
                        {
                            sbSelectList.Append("'" + xn.Attributes["ID"].Value.Replace("'", "''") + "',");
                        }
                        sbSelectList.Remove(sbSelectList.Length - 1, 1).Append(") ORDER BY  [no] asc, sex='男' asc,bday asc ,age desc");
                        odr = AccessSQL.ExecuteReader(sbSelectList.ToString(),out String msg);
                        break;
                    default:
                        break;
                }
                // Each row is written to both outputs at once, so list entry n and table row n
                // describe the same pupil.
                while (odr!=null && odr.Read())
                {
                    // Column 3 is age; when isrday is "1" it is recomputed from the birthday
                    // relative to the history day instead.
                    string strBday = odr[3].ToString();
                    if (isrday=="1")
                    {
                        strBday = Function.GetAgeFromDate(odr[2].ToString(), strHisDay);
                    }
                    string strPid = odr[0].ToString();
                    // The list row opens with id, name, sex and age; attribute values are appended
                    // after it.
                    sbList.Append("['" + odr[0].ToString() + "','" + odr[1].ToString() + "','" + odr[4].ToString() + "','" + strBday + "',");
                    // Row class alternates by row number to stripe the grid, and No, bday and did
                    // carry the row index, birthday and pupil id for the client script.
                    sbBody.Append("<tr No='" + NO + "' bday='" + odr[2].ToString() + "'  did='" + odr[0].ToString() + "' onclick='rowClick(this);'" + 
                        " cid='" + tdID + "' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (NO % 2 == 0 ? "sgridline" : "sgridlinespace") + "'>");
                    //添加序号
                    sbBody.Append("<td class='sgridnotd' ondblclick='evaluationPerson(this)'><label class='sgridno'>" + (NO + 1) + "</label></td>");
                    //姓名/性别/生日/年龄
                    sbBody.Append("<td class='sgridtd'><label class='sgridlabel'>" + odr[1].ToString() + "</label></td>"
                       + "<td class='sgridtd'><label class='sgridlabel'>" + odr[4].ToString() + "</label></td>"
                       + "<td class='sgridtd'><label class='sgridlabel'>" + strBday + "</label></td>");
                    //判断试力情况，读取不同表单
                    for (int i = 5; i < arrAttribute.Length; i++)
                    {
                        
                        // Column i of the reader matches arrAttribute[i] because the select list
                        // was built from the same array.
                        string strCol = odr[i].ToString();
                        //将视力得分转换为文本字符串
                        if (arrAttribute[i] == "EYECHECK" || arrAttribute[i] == "EYECORRECT" || arrAttribute[i] == "CHL" || arrAttribute[i] == "CHLCORRECT" ||
                            arrAttribute[i] == "LIS" || arrAttribute[i] == "LISCHECK" || arrAttribute[i] == "LISCORRECT")
                        {
                            // The list keeps the stored code while the table shows the mapped
                            // text.
                            sbList.Append("'" + odr[i] + "',");
                            if (arrAttribute[i] == "EYECHECK")
                            {
                                // Codes outside the listed set display as empty text.
                                strCol = strCol == "1" ? "正常" : strCol == "2" ? "低常" : strCol == "3" ? "弱视" : strCol == "4" ? "散近" : strCol == "5" ? "斜远" : strCol == "6" ? "斜近" : strCol == "7" ? "斜散" :
                                    strCol == "8" ? "斜散远" : strCol == "9" ? "斜散近" : strCol == "10" ? "弱散远" : strCol == "11" ? "弱散近" : strCol == "12" ? "弱斜" : strCol == "13" ? "弱斜远" : strCol == "14" ? "弱斜近" :
                                    strCol == "15" ? "弱斜散近" : strCol == "16" ? "弱斜散远" : strCol == "17" ? "散远" : strCol == "18" ? "远视" : strCol == "19" ? "近视" : strCol == "20" ? "弱远" : strCol == "21" ? "散光" : string.Empty;

                            }
                            else if (arrAttribute[i] == "EYECORRECT") { strCol = strCol == "1" ? "矫治" : strCol == "2" ? "未矫治" : string.Empty; }
                            else if (arrAttribute[i] == "CHL") { strCol = strCol == string.Empty ? strCol : strCol == "1" ? "沙眼" : "（-）"; }
                            else if (arrAttribute[i] == "CHLCORRECT") { strCol = strCol == "1" ? "矫治" : strCol == "2" ? "未矫治" : string.Empty; }
                            else if (arrAttribute[i] == "LIS") { strCol = strCol == string.Empty ? strCol : strCol == "2" ? "未通过" : "通过"; }
                            else if (arrAttribute[i] == "LISCHECK") { strCol = strCol == "1" ? "正常" : strCol == "2" ? "有障碍" : string.Empty; }
                            else if (arrAttribute[i] == "LISCORRECT") { strCol = strCol == "1" ? "矫治" : strCol == "2" ? "未矫治" : string.Empty; }
                            sbBody.Append("<td class='sgridtd'><input class='sgridinput' onfocusin='setinputToSelect(this);' onclick='setinputToSelect(this);' cid='" + tdID + "' type='text' value='" + strCol + "' /></td>");
                        }
                        //佝偻病
                        else if (arrAttribute[i] == "RICKETS") {
                            sbList.Append("'" + strCol + "',");
                            strCol = GetMedicalValueFromNum("RICKETS", strCol);
                            // From age 3 upward the rickets cell is read-only; younger pupils get
                            // an editable selector.
                            if (Convert.ToDouble(strBday) >= 3)
                            {
                                sbBody.Append("<td class='sgridtd'><input cid='" + tdID + "' class='sgridinput' readOnly='true' type='text' value='" + strCol + "' /></td>");
                            }
                            else
                            {
                                sbBody.Append("<td class='sgridtd'><input class='sgridinput' onfocusin='setinputToSelect(this);' onclick='setinputToSelect(this);' cid='" + tdID + "' type='text' value='" + strCol + "' /></td>");
                            }
                        }
                        else if (arrAttribute[i] == "HEST")
                        {
                            // An empty value defaults by age: "2" when age is at least HestAge,
                            // otherwise "1". The code goes to the list and the text to the table.
                            strCol = strCol.Trim() == "" ? Convert.ToDouble(strBday) >= HestAge ? "2" : "1" : strCol;
                            sbList.Append("'" + strCol + "',");
                            strCol = strCol == "2" ? "立位" : "卧位";
                            sbBody.Append("<td class='sgridtd'><input class='sgridinput' onfocusin='setinputToSelect(this);' onclick='setinputToSelect(this);' cid='" + tdID + "' type='text' value='" + strCol + "' /></td>");
                        }
                        //免费体检开始日期
                        else if (arrAttribute[i] == "rDay")
                        {
                            // The previous attribute is used as the fallback, so rDay must
                            // directly follow a date column in the attribute list.
                            if (strCol == string.Empty && Function.IsDate(odr[i - 1].ToString()))
                            {
                                strCol = odr[i - 1].ToString();
                            }
                            // When isrday is "1", the history day overrides any stored or borrowed
                            // date.
                            if (isrday == "1")
                            {
                                strCol = strHisDay;
                            }
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><input id='txtDay" + strPid + NO + strFrameNO + "' onchange='checkIsDate(this); inputChangeData(this);' onblur='checkIsDate(this); inputChangeData(this);' func='inputChangeData' " +
                              " style='width: 80px;background-color: #336699;color:White;' format='1' type='text' value='" + strCol + "' calendar='calendar' dst='txtDay" + strPid + NO + strFrameNO + "' /></td>");
                        }
                        //血脂值
                        else if (arrAttribute[i] == "CAR")
                        {
                            // An empty value is filled from the earlier record found above, unless
                            // there was none.
                            strCol = strCol == "" ? strLastDay == "" ? "" : SelectMedicalValue(strLastDay, strPid, "CAR") : strCol;
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><label class='sgridlabel'>" + strCol + "</label></td>");
                        }
                        
                        //体温
                        else if (arrAttribute[i] == "TW")
                        {
                            //修改小数点 
                            strCol = strCol == "" ? "" : strCol.IndexOf(".") > 0 ? strCol : strCol + ".0";
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><input cid='" + tdID + "' class='sgridinput' onblur='inputChangeData(this);' type='text' value='" + strCol + "' /></td>");
                        }
                        //体温评价
                        else if (arrAttribute[i] == "TWPJ")
                        {
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><label class='sgridlabel'>" + strCol + "</label></td>");
                        }
                        else if (arrAttribute[i] == "CAR1"|| arrAttribute[i] == "CAR2"|| arrAttribute[i] == "CAR3")
                        {
                            sbList.Append("'" + strCol + "',");
                            // Double-clicking the cell passes the row number to viewCAR.
                            sbBody.Append("<td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' ondblclick='viewCAR(" + NO + ")' cid='" + tdID + "' type='text' value='" + strCol + "' contenteditable='false'/></td>");
                        }
                        else if ((arrAttribute[i] == "LIVER" || arrAttribute[i] == "SPLEEN" || arrAttribute[i] == "HEART" || arrAttribute[i] == "LUNG"))
                        {
                            // Half-width "(-)" is normalised to the full-width form used by the
                            // selector.
                            strCol = strCol == "(-)" ? "（-）" : strCol;
                            sbList.Append("'" + strCol + "',");
                            //单选改多选功能
                            sbBody.Append("<td class='sgridtd'><input class='sgridinput' onfocusin='setinputToSelect(this);' onclick='setinputToSelect(this);' cid='" + tdID + "' type='text' value='" + strCol + "' /></td>");
                        }
                        else if (arrAttribute[i] == "BTT")
                        {
                            strCol = strCol == "(-)" ? "（-）" : strCol;
                            sbList.Append("'" + strCol + "',");
                            //单选改多选功能
                            sbBody.Append("<td class='sgridtd'><input class='sgridinput' onfocusin='setinputToSelect(this);' onclick='setinputToSelect(this);' cid='" + tdID + "' type='text' value='" + strCol + "' /></td>");
                        }
                        else if (arrAttribute[i] == "LEYE" || arrAttribute[i] == "REYE")
                        {
                            // All three age branches apply the same rule: a stored "1" becomes
                            // "1.0", and other values pass through. The age text must parse as a
                            // number.
                            if (double.Parse(strBday) >= 5)
                            {
                                strCol = odr[i].ToString() == "1" ? "1.0" : odr[i].ToString();
                            }
                            else if (double.Parse(strBday) < 5 && double.Parse(strBday) >= 4)
                            {
                                strCol = odr[i].ToString() == "1" ? "1.0" : odr[i].ToString();
                            }
                            else { strCol = odr[i].ToString() == "1" ? "1.0" : odr[i].ToString(); }
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><input cid='" + tdID + "' class='sgridinput' onblur='inputChangeData(this);' type='text' value='" + strCol + "' /></td>");
                        }
                        else if (arrAttribute[i] == "HEMATIN")
                        {
                            // A trailing ".0" is dropped from both outputs: "120.0" becomes "120".
                            sbList.Append("'" + (strCol.EndsWith(".0") ? strCol.Substring(0, strCol.Length - 2) : strCol) + "',");
                            sbBody.Append("<td class='sgridtd'><input cid='" + tdID + "' class='sgridinput' onblur='inputChangeData(this);' type='text' value='" + (strCol.EndsWith(".0") ? strCol.Substring(0, strCol.Length - 2) : strCol) + "' /></td>");
                        }
                        else
                        {
                            sbList.Append("'" + strCol + "',");
                            sbBody.Append("<td class='sgridtd'><input cid='" + tdID + "' class='sgridinput' onblur='inputChangeData(this);' type='text' value='" + strCol + "' /></td>");
                        }
                    }
                    // Replaces the row's trailing comma with the closing bracket and a separator
                    // for the next row.
                    sbList.Remove(sbList.Length - 1, 1).Append("],");
                    sbBody.Append(   "</tr>");
                    NO++;
                }
            }
            finally
            {
                // Closes the reader whether or not building a row threw.
                if (odr != null && !odr.IsClosed) { odr.Close(); odr = null; }
            }

            //结束数据拼接
            sbBody.Append("</tbody>");
            // With no rows the list holds only "[", so an empty array is returned with the table
            // body.
            if (sbList.Length <= 1) { return "[]" + Sp.s1 + sbBody.ToString(); }
            // Drops the last row separator and closes the array before joining it to the table
            // with Sp.s1.
            return sbList.Remove(sbList.Length - 1, 1).Append("]" + Sp.s1 + sbBody.ToString()).ToString();
        }

        /*
     * 获取XML记录日期列表、
     * 传入参数
     * @DomName     文档模型名称
     * @strYear     记录年份
     * @strCondition 查询条件
     */
        public static string GetRecordByYear(string DomName, string strYear, string strCondition)
        {
            // The document is loaded into the shared cache on first request.
            if (DomDataBase.instance().domDB[DomName] == null) { LoadXmlDom(DomName); }
            strCondition = strCondition == null ? "" : strCondition;
            XmlDocument _Dom = (XmlDocument)DomDataBase.instance().domDB[DomName];
            // The condition is inserted inside the predicate after the year test, so it must start
            // with an operator such as " and ".
            XmlNodeList xnl = _Dom.SelectNodes("//FO[contains(@DAY,'" + strYear + "') " + strCondition + "]");
            StringBuilder sbHtml = new StringBuilder("[");
            string strMaxID = "";
            string strMaxDate = "";
            // A placeholder entry with value -1 always heads the list, with its label chosen by
            // document type.
            sbHtml.Append(DomName == "PhysicalHis" ? "['选择体质测试记录','-1']," : "['选择体检记录','-1'],");
            for (int i = 0; i < xnl.Count; i++)
            {
                sbHtml.Append("['"+xnl[i].Attributes["NA"].Value+"','"+xnl[i].Attributes["ID"].Value+"'],");
                // The newest entry is tracked by string comparison of DAY, which picks the latest
                // only when DAY values sort as text in date order.
                if (strMaxDate == "" || xnl[i].Attributes["DAY"].Value.CompareTo(strMaxDate) >0)
                {
                    strMaxID = xnl[i].Attributes["ID"].Value;
                    strMaxDate = xnl[i].Attributes["DAY"].Value;
                }
            }
            // Strips the final comma and appends the ID of the newest entry, which is empty when
            // nothing matched.
            if (sbHtml.Length > 1) { return sbHtml.Remove(sbHtml.Length-1,1).Append("]").ToString() + Sp.s1 + strMaxID; }
            return sbHtml.Append("]").ToString() + Sp.s1;
        }
    }
}
