/*
 * Builds HTML report fragments from XML documents held in the shared DomDataBase cache and from
 * SQL queries run through AccessSQL. NightDutyPrint reads per-period SATD totals from the
 * NAttendance document and per-class attendance figures from NDuty_Class, optionally placing last
 * year's columns before the current ones, and ends with a grand-total block. HealthReport joins
 * the output of CreateDevelop, CreatePhysicals and AttendReport into one Sp.s2-separated string
 * whose filled sections depend on GetFrameNO. MedicalGatherForClass counts MedicalRecord rows per
 * class for one examination and renders them under a totals row. Each method loads an XML document
 * into the cache only when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Xml;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {

        /// <summary>
        /// 夜间出勤统计表
        /// </summary>
        /// <param name="no"></param>
        /// <param name="title"></param>
        /// <param name="y"></param>
        /// <param name="m"></param>
        /// <param name="isContrast"></param>
        /// <param name="isprint"></param>
        /// <returns></returns>
        public static string NightDutyPrint(string no, string title, string y, string m, string isContrast,string isprint)
        {
            // The NAttendance document is loaded once and then reused from the cache by every
            // lookup in the loop below.
            string nameStr = "NAttendance";
            if (DomDataBase.instance().domDB[nameStr] == null)
            {
                LoadXmlDom(nameStr);
            }
            StringBuilder _html = new StringBuilder();
            _html.Append("<table style='width:100%' border=0><tr><td style='font-size:16pt;font-weight:bold:' align='center'>" + title + "</td></tr><tr><td><table style='width:100%' border=1 cellpadding=3 cellspacing=0><tr><td align='center'>月</td><td rowspan=2>&nbsp;</td>");
            StringBuilder ndweek=new StringBuilder("<tr><td align='center'>天</td>");
            // Only the segments before the final one are treated as periods, so m is expected to
            // end with Sp.s2; the final index of days is later used as the total column.
            string[] days = m.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            int temp = 0, sumYear=0;
            // yearNo is the previous year, used for the comparison columns; y must parse as an
            // integer or this throws before any HTML is returned.
            string yearNo = (int.Parse(y) - 1).ToString();
            StringBuilder nextTime = new StringBuilder();
            StringBuilder preTime = new StringBuilder();
            StringBuilder weeks_now = new StringBuilder();
            StringBuilder days_now = new StringBuilder();
            StringBuilder t = new StringBuilder();
            // Each pass adds one period column to the header, one SATD cell per year to the first
            // body rows, and the quoted IDs that feed the SQL IN list.
            for (int i = 0; i < days.Length - 1; i++)
            {
               
                // Pads single-digit values to two characters, so "3" becomes "03" and the ID for
                // year 2020 reads Nt202003.
                string elId = int.Parse(days[i]) >= 10 ? days[i] : "0" + days[i] ;
                t.Append("'Nt" + y + elId + "',");
                // With comparison on, each period gets a previous-year ID, header cell and SATD
                // cell as well, and sumYear totals the previous year's values.
                if (isContrast == "1")
                {
                    t.Append("'Nt" + (int.Parse(y) - 1) + elId + "',");
                    nextTime.Append("<td  align='center'>去年" + days[i] + "</td>");
                    XmlNode _data = ((XmlDocument)DomDataBase.instance().domDB[nameStr]).SelectSingleNode("//FO[@ID='Nt" + yearNo + elId + "']");
                    if (_data == null)
                    {
                        preTime.Append("<td>&nbsp;</td>");
                    }
                    else
                    {
                        preTime.Append("<td>" + _data.Attributes["SATD"].Value + "</td>");
                        sumYear += int.Parse(_data.Attributes["SATD"].Value);
                    }
                }
                days_now.Append("<td  align='center'>" + days[i] + "</td>");
                XmlNode _dataNow = ((XmlDocument)DomDataBase.instance().domDB[nameStr]).SelectSingleNode("//FO[@ID='Nt" + y + elId + "']");
                if (_dataNow == null)
                {
                    weeks_now.Append("<td>&nbsp;</td>");
                }
                else
                {
                    weeks_now.Append("<td>" + _dataNow.Attributes["SATD"].Value + "</td>");
                    temp += int.Parse(_dataNow.Attributes["SATD"].Value);
                }
            }

            // Drops the trailing comma so t is a valid IN list; m must hold at least one period
            // before its final segment, because Remove on an empty builder throws.
            t.Remove(t.Length - 1, 1);
            days_now.Append("<td  align='center'>总合计</td>");
            weeks_now.Append("<td><label id='lbSumdays' style='width:100%'>" + temp + "</label></td>");
            if (isContrast == "1")
            {
                nextTime.Append("<td align='center'>去年总合计</td>");
                preTime.Append("<td><label id='lbSumdays1' style='width:100%'>" + sumYear + "</label></td>");

            }
            // Header order is previous-year columns, current-year columns, then three fixed
            // columns spanning two rows, and every body row below follows the same order.
            _html.Append(nextTime.ToString() + days_now.ToString() + "<td rowspan=2 style='width:70px' align='center'>半年一次未住幼儿人数</td><td rowspan=2 style='width:60px' align='center'>未住人数</td><td rowspan=2  style='width:70px' align='center'>刨除未住人合计</td></tr>");
            // The second header row starts with the "天" label and carries the SATD values,
            // previous year first, each group closed by its total cell.
            _html.Append(ndweek.ToString()+preTime.ToString()+weeks_now.ToString()+ "</tr>");
            



            if(DomDataBase.instance().domDB["Class"]==null){
                LoadXmlDom("Class");
            }
            // Each KI node is one class; its NA attribute gives the label and its ID attribute is
            // matched against CLASSID.
            XmlNodeList _classes=((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI");
            string[] SField ={ "SATN","AATN","ATTR" };
            string[] SValue={ "应出勤","实出勤","百分比" };
            // The second dimension has one slot per entry of days, so the final slot holds the
            // grand total of each class's row totals.
            double[,] allsumC = new double[3, days.Length];//[0] [1] [2] 与 SField 对应
            double[,] sumC = new double[3, days.Length];//[0] [1] [2] 与 SField 对应
            try
            {
                
                string strMessage = "";
                // ItemArray is later indexed by the metric number, so the first three selected
                // columns must stay in the same order as SField.
                string sql = "select SATN, AATN, ATTR,ATTID,CLASSID from NDuty_Class where ATTID IN(" + t.ToString() + ")";
                DataTable myDT = AccessSQL.GetTable(sql, out strMessage);
                // Each class produces three rows, one per metric, and its name cell spans all
                // three.
                for (int i = 0; i < _classes.Count; i++)
                {
                    _html.Append("<tr><td rowspan=3 style='white-space:nowrap; ' align='center'>" + _classes[i].Attributes["NA"].Value + "</td>");
                    double[] sumTemp =new double[]{0,0};
                    double[] allsumTemp = new double[] {0,0};
                    for (int j = 0; j < SField.Length; j++)
                    {
                        double sumR = 0;
                        double allsumR = 0;
                        //一个班级 当前月
                        var sb = new StringBuilder();
                        //一个班级 去年月
                        var allsb = new StringBuilder();
                        // The first metric row does not open a new tr because the class-name cell
                        // above already opened it.
                        _html.Append(j == 0 ? "<td align='center'>" + SValue[j] + "</td>" : "<tr><td align='center'>" + SValue[j] + "</td>");
                        for (int k = 0; k < days.Length; k++) //日  //月数组，循环给出日期
                        {
                            var elId = "";
                            // For the final column elId stays empty and no lookup is made; that
                            // column shows the row total instead.
                            if (k != days.Length - 1)
                            {
                                elId = int.Parse(days[k]) >= 10 ? days[k] : "0" + days[k];
                            }

                            if (isContrast == "1")
                            {
                                if (k != days.Length - 1)
                                {
                                    // Only the first matching row is used, so a duplicate ATTID
                                    // and CLASSID pair contributes a single value.
                                    var dr = myDT.Select("ATTID='Nt" + yearNo + elId + "' and CLASSID='" + _classes[i].Attributes["ID"].Value + "'");
                                    if (dr.Length > 0)
                                    {
                                        string upValue = "";
                                        upValue = dr[0].ItemArray[j].ToString();
                                        if (upValue == "")
                                        {
                                            allsb.Append("<td>&nbsp;</td>");
                                        }
                                        else
                                        {
                                            double v = double.Parse(upValue);
                                            allsumC[j, k] += v;
                                            allsumR += v;
                                            // Only SATN and AATN are summed into the temp pair,
                                            // because the row percentage is rebuilt from them
                                            // rather than from the daily ATTR values.
                                            if (j < 2)
                                            {
                                                allsumTemp[j] += v;
                                            }
                                            allsb.Append("<td>" + upValue + "</td>");
                                        }
                                    }
                                    else
                                    {
                                        allsb.Append("<td>&nbsp;</td>");
                                    }
                                }
                                else
                                {
                                    if (j == 2)
                                    {
                                        // Row percentage is actual over expected: 39 attended out
                                        // of 42 expected gives 92.86; with no expected total the
                                        // cell is blank.
                                        allsb.Append("<td>" + (allsumTemp[0] == 0 ? "&nbsp;" : (allsumTemp[1] / allsumTemp[0] * 100).ToString("F2")) + "</td>");
                                    }
                                    else
                                    {
                                        // Adding the row total into the final slot of allsumC
                                        // makes the grand-total block show the sum of all classes'
                                        // previous-year totals.
                                        allsumC[j, k] += allsumR;
                                        allsb.Append("<td>" + allsumR.ToString("F0") + "</td>");
                                    }
                                }
                            }

                            // The current-year cells repeat the previous-year logic against sumC,
                            // sumR and sumTemp, so both halves of a row always have the same
                            // width.
                            if (k != days.Length - 1)
                            {
                                var dr = myDT.Select("ATTID='Nt" + y + elId + "' and CLASSID='" + _classes[i].Attributes["ID"].Value + "'");
                                if (dr.Length > 0)
                                {
                                    string upValue="";
                                    upValue = dr[0].ItemArray[j].ToString();
                                    if (upValue == "")
                                    {
                                        sb.Append("<td>&nbsp;</td>");
                                    }
                                    else
                                    {
                                        double v = double.Parse(upValue);
                                        sumC[j, k] += v;
                                        sumR += v;
                                        if (j < 2)
                                        {
                                            sumTemp[j] += v;
                                        }
                                        sb.Append("<td>" + upValue + "</td>");
                                    }
                                }
                                else
                                {
                                    sb.Append("<td>&nbsp;</td>");
                                }
                            }
                            else
                            {
                                if (j == 2 )
                                {
                                    sb.Append("<td>" + (sumTemp[0] == 0?"&nbsp;": (sumTemp[1]/sumTemp[0] * 100).ToString("F2")) + "</td>");
                                }
                                else
                                {
                                    // Row totals accumulate into the last slot of sumC, which the
                                    // grand-total block prints as the overall current-year total.
                                    sumC[j, k] += sumR;
                                    sb.Append("<td>" + sumR.ToString("F0") + "</td>");
                                }
                            }
                        }
                        // Previous-year cells come first to match the header, then the
                        // current-year cells.
                        _html.Append(allsb.ToString()+sb.ToString());
                        // Two cells spanning three rows fill the first two fixed columns; the
                        // print version leaves them empty, otherwise the first holds an input
                        // whose blur calls NDChangeEvent.
                        if (j == 0)
                        {
                            if (isprint == "1")
                            {
                                _html.Append("<td rowspan=3></td><td rowspan=3></td>");
                            }
                            else
                            {
                                _html.Append("<td rowspan=3><input type='text' onblur='NDChangeEvent(this)' class='input1' value='' style='width:100%' /></td><td rowspan=3>&nbsp;</td>");
                            }
                        }
                        // Every metric row ends with its own cell for the third fixed column.
                        _html.Append("<td>&nbsp;</td></tr>");
                    }
                }
            }
            catch (Exception)
            {


            }

            // The grand-total block runs even when the class loop stopped on an exception,
            // printing whatever had been accumulated by then.
            _html.Append("<tr><td rowspan=3 align='center'>合计</td>");
             for (int j = 0; j < SField.Length; j++)
             {
                 if (j != 0)
                 {
                     _html.Append("<tr>");
                 }
                 _html.Append("<td align='center'>" + SValue[j] + "</td>");
                 if(isContrast=="1"){
                     for (int k = 0; k < days.Length; k++) //日  //月数组，循环给出日期
                     {
                         if (j == 2)
                         {
                             // Percentages are recomputed from the summed actual and expected
                             // counts rather than from summed ATTR values; a zero expected sum
                             // prints 0.00.
                             double sumr = allsumC[0, k] == 0 ? 0 : allsumC[1, k] / allsumC[0, k] * 100;                        
                             _html.Append("<td>" + sumr.ToString("F2") + "</td>");
                         }
                         else
                         {
                             _html.Append("<td>" + allsumC[j, k].ToString("F0") + "</td>");
                         }
                     }
                 }
                        // The current-year totals follow the previous-year ones so the columns
                        // line up with the header.
                        for (int k = 0; k < days.Length; k++) //日  //月数组，循环给出日期
                        {
                            if (j == 2)
                            {
                                double sumr = sumC[0, k] == 0 ? 0 : sumC[1, k] / sumC[0, k] * 100;
                                
                                _html.Append("<td>" + sumr.ToString("F2") + "</td>");
                            }
                            else
                            {
                                _html.Append("<td>" + sumC[j, k].ToString("F0") + "</td>");
                            }
                        }
                        // Matches the two three-row cells of the class blocks; the third fixed
                        // column gets its own cell on each row.
                        if (j == 0)
                        {
                            _html.Append("<td rowspan=3>&nbsp;</td><td rowspan=3>&nbsp;</td>");
                        }
                        _html.Append("<td>&nbsp;</td></tr>");
            }
             // Closes the inner table, its cell and row, and the outer table opened by the title
             // row.
             _html.Append("</table></td></tr></table>");
             return _html.ToString();


        }

        /// <summary>
        /// 生成健康报告表
        /// </summary>
        /// <param name="strDate">日期</param>
        /// <param name="strMedicalid">本次体检ID</param>
        /// <param name="strPhysicalid">体格检查计划ID</param>
        /// <param name="lastMedicalid">上次体检计划ID</param>
        /// <param name="type">生长发育评价（1：身高对体重，2：年龄对身高，3：年龄对体重）</param>
        /// <param name="toothtype">口腔发育评价（1：新生牙数，2：乳牙数，3恒牙数）</param>
        /// <param name="rownum">体格检查行数</param>
        /// <returns></returns>
        public static string HealthReport(string strDate, string strMedicalid, string strPhysicalid, string lastMedicalid,string type,string toothtype,string rownum)
        {
            StringBuilder html = new StringBuilder();
                    
            StringBuilder DateHistory = new StringBuilder();
            string year = strDate;
            // Only the first '-'-separated segment of strDate is passed on as the period; year is
            // not used further.
            string months=strDate.Split('-')[0];
            // The Class, MedicalStandard and PhysicalStandard documents are filled into the cache
            // before either section builder runs.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            if (DomDataBase.instance().domDB["PhysicalStandard"] == null)
            {
                ReloadXml("PhysicalStandard", 0);
            }
            // The frame number decides which sections are filled; the others keep their places as
            // empty separators.
            string formName = GetFrameNO();
            StringBuilder _htmlDevelop = new StringBuilder();
            StringBuilder _htmlPhysicals = new StringBuilder();
            // Frame 5_13 skips the development section and emits five bare separators in its
            // place.
            if (formName != "5_13")//发育评价
            {
                _htmlDevelop.Append(CreateDevelop(strMedicalid, lastMedicalid, months, type,toothtype));
            }
            else
            {//目标幼儿专用报表不需要该部分
                _htmlDevelop.Append(Sp.s2 + Sp.s2 + Sp.s2 + Sp.s2 + Sp.s2);
            }
            // Frame 5_12 likewise replaces the physical-examination section with five separators.
            if (formName != "5_12")//体格检查
            {
                _htmlPhysicals.Append(CreatePhysicals(strPhysicalid, months, rownum));

            }
            else
            {//目标幼儿专用报表不需要该部分
                _htmlPhysicals.Append(Sp.s2 + Sp.s2 + Sp.s2 + Sp.s2 + Sp.s2);
            }

            //出勤表
            if (formName == "3_3")
            {
                // Only frame 3_3 includes the attendance table, built for strDate with a
                // twelve-character flag string of ones.
                DateHistory.Append(AttendReport(strDate, "0", "111111111111"));
                // The attendance table sits between two leading separators and one trailing
                // separator, so the other sections keep the same positions.
                html.Append(Sp.s2 + Sp.s2+DateHistory.ToString()+Sp.s2);
            }
            else
            {
                
                // Without attendance the same three separators are written, keeping the number of
                // leading segments equal across frames.
                html.Append(Sp.s2 + Sp.s2 + Sp.s2);
            }
            // A single separator divides the development section from the physical section.
            html.Append(_htmlDevelop.ToString() + Sp.s2);
            html.Append(_htmlPhysicals.ToString());
            return html.ToString();

        }


        /// <summary>
        /// 生成各班身高、体重检查完成统计表 
        /// </summary>
        /// <param name="strMedicalid"></param>
        /// <returns></returns>
        public static string MedicalGatherForClass(string strMedicalid,string title)
        {
            StringBuilder html = new StringBuilder();
            // The header defines 24 columns: class, expected, examined, rate, nine evaluation
            // grades, five malnutrition counts, then six growth columns; hejiArr index k maps to
            // column k.
            html.Append("<div style='width:100%;text-align:center;'><div><div style='width:96%;" + ReportHeadFontStyle + "'>" + title + "</div><div style='text-align:left;width:96%;font-size:12pt;'>&nbsp;&nbsp;托幼园所：" + js2cFunctions.GetSchoolName() + "</div></div><p><table id='tabh12' class='sgridreporttable' cellspacing=0 cellpadding =5 style='width:96%;'><thead><tr><th rowspan=3>班级</th><th rowspan=3>应检<br>人数</th><th rowspan=3>实检<br>人数</th><th rowspan=3>体检<br>率%</th><th colspan=9>身高体重评价</th><th colspan=5>营养不良患儿例数</th><th rowspan=3>营养<br>正常率</th><th rowspan=3>增长<br>人数</th><th rowspan=3>增长<br>率%</th><th rowspan=3>可比<br>人数</th><th rowspan=3>年合格<br>增长</th><th rowspan=3>合格<br>增长率%</th></tr>");
            html.Append("<tr><th colspan=3>年龄别体重</th><th colspan=3>年龄别身高</th><th colspan=3>身高别体重</th><th rowspan=2>低<br>体重</th><th rowspan=2>发育<br>迟缓</th><th rowspan=2>消瘦</th><th rowspan=2>严重<br>营养<br>不良</th><th rowspan=2>肥胖</th></tr>");
            html.Append("<tr><th>下</th><th>中</th><th>上</th><th>下</th><th>中</th><th>上</th><th>下</th><th>中</th><th>上</th></tr></thead>");
            string st_end = "</tbody></table></p></div>";
            // Doubling single quotes keeps the ID inside the SQL string literal; null becomes an
            // empty ID.
            string safeMedicalid = (strMedicalid ?? "").Replace("'", "''");
            // A true comparison counts as -1 in Access SQL, so abs(sum(condition)) gives the
            // number of rows meeting it; the last unnamed column counts children whose FAT is
            // neither normal nor overweight.
            string sql = "SELECT b.bid,b.bname,count(1) as yingjian ,abs(sum(height>0)) as shijian,abs(sum(height>0 and AGEWE='下')) as AGEWEXIA,abs(sum(height>0 and AGEWE='中')) as AGEWEZHONG,abs(sum(height>0 and AGEWE='上')) as AGEWESHANG,abs(sum(height>0 and AGEHE='下')) as AGEHEXIA,abs(sum(height>0 and AGEHE='中')) as AGEHEZHONG,abs(sum(height>0 and AGEHE='上')) as AGEHESHANG,abs(sum(height>0 and HEWE='下')) as HEWEXIA,abs(sum(height>0 and HEWE='中')) as HEWEZHONG,abs(sum(height>0 and HEWE='上')) as HEWESHANG,abs(sum(height>0 and MALNU='低体重')) as MALNU1,abs(sum(height>0 and MALNU='发育迟缓')) as MALNU2,abs(sum(height>0 and MALNU='消瘦')) as MALNU3,abs(sum(height>0 and MALNU='严重营养不良')) as MALNU4,abs(sum(height>0 and FAT<>'正常' and FAT<>'超重' and FAT is not null))  from MedicalRecord b where b.MedicalId ='" + safeMedicalid + "' group by b.bname,b.bid";
            int j = 1;
            string strMessage = "";
            // Indexes 2 to 24 hold the column totals; 0 and 1 stay unused.
            double[] hejiArr = new double[25];
            OleDbDataReader myReader = null;
            // One builder per distinct class plus slot 0, which is reserved for the totals row so
            // it prints first in the body.
            StringBuilder[] myrTH = new StringBuilder[int.Parse(AccessSQL.ExecuteScalar("select count(1) from (select distinct bid, bname from MedicalRecord where MedicalId='" + safeMedicalid + "')", out strMessage).ToString()) + 1];
            try
            {
                // Any exception inside the read loop is swallowed, leaving unfilled slots, and the
                // totals row is still built from what was read.
                myReader = AccessSQL.ExecuteReader(sql, out strMessage);
                while (myReader != null && myReader.Read())
                {
                    string[] myStringArray = new string[myReader.FieldCount];
                    for (int i = 0; i < myReader.FieldCount; i++)
                    {
                        // Empty values become "0" so later double.Parse calls do not fail on
                        // nulls.
                        if (myReader[i].ToString() == string.Empty)
                        {
                            myStringArray[i] = "0";
                        }
                        else
                        {
                            myStringArray[i] = myReader[i].ToString();
                        }
                    }
                    // Field 1 is the class name; field 0 (bid) is used only to filter the
                    // per-class queries below.
                    myrTH[j] = new StringBuilder("<tr><td>" + myStringArray[1].ToString() + "</td>");
                   
                    double shijianNum = double.Parse(myStringArray[3].ToString());//实检人数

                    // nums trails i by one after field 3 because the examination-rate column is
                    // inserted there, so fields 4 to 17 land in hejiArr 5 to 18.
                    int nums = 2;
                    for (int i = 2; i < 18; i++)
                    {
                      double thdouble = 0;
                      thdouble = double.Parse(myStringArray[i].ToString());
                        hejiArr[nums] +=thdouble;
                        myrTH[j].Append("<td>" + (thdouble == 0 ? "&nbsp;" : myStringArray[i].ToString()) + "</td>");
                        if(i==3){
                            nums++;
                            if (myStringArray[2].ToString() != "0")
                            {
                             // Examination rate is examined over expected: 18 of 20 gives 90.00,
                             // printed as "90" once ".00" is stripped.
                             thdouble=shijianNum/double.Parse(myStringArray[2].ToString())*100;
                             hejiArr[nums] += thdouble;
                            myrTH[j].Append("<td>"+ (shijianNum/double.Parse(myStringArray[2].ToString())*100).ToString("F2").Replace(".00","")+"</td>");
                            }
                            else
                            {
                                myrTH[j].Append("<td>&nbsp;</td>");
                            }
                        }
                        nums++;
                    }



                    // Three extra counts per class: qualified growth, growth in both weight and
                    // height, and children with both growth values present.
                    int INfine = int.Parse(((object)AccessSQL.ExecuteScalar("select count(1) from MedicalRecord where MedicalId='" + safeMedicalid + "' and bid='" + myReader[0].ToString().Replace("'", "''") + "' and INHEWE = '合格'", out strMessage)).ToString());
                    double upTijianNum = double.Parse(((object)AccessSQL.ExecuteScalar("select count(1) from MedicalRecord where MedicalId='" + safeMedicalid + "' and bid='" + myReader[0].ToString().Replace("'", "''") + "' and INWEIGHT>0 AND INHEIGHT>0", out strMessage)).ToString());
                    //可比人数：身高、体重都有增长值（与上次同期相比）的人数
                    double comparableNum = double.Parse(((object)AccessSQL.ExecuteScalar("select count(1) from MedicalRecord where MedicalId='" + safeMedicalid + "' and bid='" + myReader[0].ToString().Replace("'", "''") + "' and INWEIGHT is not null AND INHEIGHT is not null", out strMessage)).ToString());
                    if (shijianNum == 0)
                    {
                        myrTH[j].Append("<td>&nbsp;</td>");
                    }
                    else
                    {
                        // Nutrition normal rate subtracts the four malnutrition counts and the
                        // obesity count from the examined children: 20 examined with 2 flagged
                        // gives 90.
                        double yueDuTemp = (shijianNum - (double.Parse(myStringArray[13].ToString()) + double.Parse(myStringArray[14].ToString()) + double.Parse(myStringArray[15].ToString()) + double.Parse(myStringArray[16].ToString()) + double.Parse(myStringArray[17].ToString()))) / shijianNum * 100;
                        myrTH[j].Append("<td>" + (yueDuTemp == 0 ? "&nbsp;" : yueDuTemp.ToString("F2").Replace(".00", "")) + "</td>");
                        hejiArr[19] += yueDuTemp;
                    }
                    // Growth count goes to column 20 and always shows as a whole number or a
                    // blank.
                    hejiArr[20] += upTijianNum;
                    myrTH[j].Append("<td>" + (upTijianNum == 0 ? "&nbsp;" : upTijianNum.ToString("F0")) + "</td>");//增长人数
                    
                    
                    if (comparableNum == 0)
                    {
                        myrTH[j].Append("<td>&nbsp;</td>");
                    }
                    else
                    {
                        // Growth rate divides children with growth in both measures by comparable
                        // children: 15 of 20 gives 75.
                        double XZ = upTijianNum / comparableNum * 100;
                        hejiArr[21] += XZ;
                       myrTH[j].Append("<td>" + (XZ == 0 ? "&nbsp;" : XZ.ToString("F2").Replace(".00", "")) + "</td>");
                    }//增长率
                    hejiArr[22] += comparableNum;
                    myrTH[j].Append("<td>" + (comparableNum == 0 ? "&nbsp;" : comparableNum.ToString("F0")) + "</td>");//可比人数

                    

                    hejiArr[23] += INfine;
                    myrTH[j].Append("<td>" + (INfine == 0 ? "&nbsp;" : INfine.ToString()) + "</td>");
                    // Qualified growth rate uses the same comparable count, blank when it is zero;
                    // INfine is an int, but dividing by a double keeps the fraction.
                    if (comparableNum == 0)
                    {
                        myrTH[j].Append("<td>&nbsp;</td>");
                    }
                    else
                    {
                        double LEVW = INfine / comparableNum * 100;
                        myrTH[j].Append("<td>" + (LEVW == 0 ? "&nbsp;" : LEVW.ToString("F2").Replace(".00", "")) + "</td>");
                        hejiArr[24] += LEVW;
                    }
                    myrTH[j].Append("</tr>");
                    j++;
                }
               
            }
            catch (Exception)
            {
            }
            finally
            {
                // The reader is closed whether or not the loop failed, before the totals are
                // rendered.
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                    myReader = null;
                }
            }



            // The four rate columns are recomputed from the summed counts, replacing the per-class
            // rates added in the loop; a zero denominator yields 0.
            hejiArr[4] = hejiArr[2] == 0 ? 0 : (hejiArr[3] / hejiArr[2])*100;
            hejiArr[19] = hejiArr[3] == 0 ? 0 : ((hejiArr[3] - (hejiArr[13] + hejiArr[14] + hejiArr[15] + hejiArr[16] + hejiArr[17])))/hejiArr[3]*100;
            hejiArr[21] = hejiArr[22] == 0 ? 0 : hejiArr[20] / hejiArr[22] * 100;
            hejiArr[24] = hejiArr[22] == 0 ? 0 : hejiArr[23] / hejiArr[22] * 100;

            // Slot 0 becomes the totals row and also opens the tbody that st_end closes.
            myrTH[0] = new StringBuilder("<tbody><tr><td>合&nbsp计</td>");
            for (int k = 2; k < hejiArr.Length; k++)
            { 
                // Rate columns always print, with ".00" stripped, so a zero rate shows "0", while
                // count columns show a blank for zero.
                if(k==4||k==19||k==21||k==24){
                    myrTH[0].Append("<td>" + hejiArr[k].ToString("F2").Replace(".00", "") + "</td>");
                    continue;
                }
                myrTH[0].Append("<td>" + (hejiArr[k] == 0 ? "&nbsp;" : hejiArr[k].ToString("F0")) + "</td>");
            }
            myrTH[0].Append("</tr>");



            // Slot 0 is written first, so the totals row appears above the class rows.
            for (int i = 0; i < myrTH.Length; i++)
            {
                html.Append(myrTH[i]);
            }
            html.Append(st_end);
            return html.ToString();
        }


        
    }
}
