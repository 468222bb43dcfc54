/*
 * Builds two HTML caries reports for one examination, named by reportid. Each report reads the
 * exam's FO node from the cached MedicalHis XML and reads student rows from the medicalrecord
 * table through OleDb. CreateQuchifenxi groups students by class and renders one page-broken table
 * per class, with a footer of counts and percentages. The classes are the CLASS children of the FO
 * node or, when there are none, the distinct bid/bname pairs found in the table; the method also
 * returns a bracketed list of class ids. CreateQuchimxfenxi renders one flat table of students
 * whose tooth findings appear as a two-row grid of twenty cells. Both methods load MedicalHis when
 * it is absent, and both return an exception's message instead of HTML when a step inside their
 * try block fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using Alritia.Sylenex;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Concurrent;
using System.Drawing.Printing;
using System.Web.Security;
using System.Net.Mail;
using System.Data.OleDb;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Result layout: text like ['A','B'] listing each rendered class id, then the value of
        /// Sp.s3, then the HTML pages; if the try block fails, only the exception message is
        /// returned.
        /// </summary>
        public static string CreateQuchifenxi(string reportid)
        {
            GetFrameNO();
            #region domload
            // The MedicalHis document is loaded only when DomDataBase does not yet hold it, then
            // read from that shared instance by both methods.
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            #endregion
            // reportid must match an FO element with that ID and a DAY attribute; this lookup sits
            // before the try, so a missing node is not turned into a returned message.
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + reportid.ToString() + "']");
            XmlNodeList classnodes = node.SelectNodes("CLASS");
            string medicaday = node.Attributes["DAY"].Value;
            StringBuilder sbfixarr = new StringBuilder();
            StringBuilder sbTable = new StringBuilder();
            // {0} is the only brace pair in this header template, so string.Format later drops the
            // class id in as the table id; the same template is reused for every class.
            StringBuilder sb = new StringBuilder("<table class='sgridreporttable' style='width:100%;' cellpadding=0 id='{0}' >");
            string width = "style='width:" + 10 + "%;'";
            sb.Append(@"<thead><tr><th style='width:5%;white-space:nowrap;'>序号</th><th " + width + @">姓名</th><th " + width + @">性别</th><th " + width + @">出生日期</th><th " + width + @">体检日期</th><th " + width + @">体检日年龄</th><th " + width + @">检出颗数</th><th " + width + @">矫治颗数</th><th " + width + @">新龋颗数</th></tr></thead>");
            // Columns land in res by position: 0 pid, 1 bid, 2 pname, 3 sex, 4 bday, 5 to 7 CAR1
            // to CAR3, and 8 car. Every index used below depends on this select order.
            string sql = "select pid,bid,pname,sex,bday,CAR1,CAR2,CAR3,car from medicalrecord where medicalid='" + reportid.ToString().Replace("'", "''") + "' ORDER BY SEX='男' ASC,BDAY ASC";
            System.Data.OleDb.OleDbConnection connect = new System.Data.OleDb.OleDbConnection(AccessSQL.GetConnection());
            System.Data.OleDb.OleDbCommand command = connect.CreateCommand();
            System.Data.OleDb.OleDbDataReader odr = null;
            System.Data.OleDb.OleDbDataReader odrfix = null;
            System.Data.OleDb.OleDbDataReader odrcari = null;
            string strmsg = "";
            // Keyed by pid, so a student appearing twice in the exam makes Add throw, and the
            // catch returns that message.
            Dictionary<string, string[]> currentdata = new Dictionary<string, string[]>();
            // A DAY value that is not a date falls back to the current date, which then picks the
            // window below.
            DateTime dt = Function.IsDate(medicaday) ? DateTime.Parse(medicaday) : DateTime.Now;
            int month = dt.Month;
            string[] fixedrecotable; string strlastrecoid = "";

            // For an exam day of 2023-05-10 the month is 5, so the window is {"20220230",
            // "20220730"}. For months 1 and 8 to 12 it is the previous year's {"0901", "1231"}
            // pair.
            if (month >= 2 && month <= 7)//根据体检月份判断上次体检记录的时间
            {
                fixedrecotable = new string[] { (dt.Year - 1).ToString() + "0230", (dt.Year - 1).ToString() + "0730" };
                string.Concat((dt.Year - 1).ToString(), "0901");
                string.Concat((dt.Year - 1).ToString(), "1231");
            }
            else
            {
                fixedrecotable = new string[] { (dt.Year - 1).ToString() + "0901", (dt.Year - 1).ToString() + "1231" };
                string.Concat(dt.Year.ToString(), "0230");
                string.Concat(dt.Year.ToString(), "0730");
            }
            // The returned id is used as a medicalid to fetch each student's car from the earlier
            // exam. An empty result selects the branches that leave the new-caries figures at
            // zero.
            strlastrecoid = GetLastRecord(fixedrecotable, "MedicalHis");
            try
            {


                connect.Open();
                command.CommandText = sql;
                // CloseConnection makes closing odr also close connect, which is why the no-class
                // branch opens it again.
                odr = command.ExecuteReader(CommandBehavior.CloseConnection);
                while (odr != null && odr.Read())
                {
                    string[] res = new string[odr.FieldCount];
                    for (int i = 0; i < odr.FieldCount; i++)
                        res[i] = odr[i].ToString();
                    currentdata.Add(res[0], res);
                }
                odr.Close();
                // A non-empty CLASS list restricts the report to those classes; otherwise every
                // class present in the exam rows is reported.
                if (classnodes.Count != 0)
                {
                    for (int m = 0; m < classnodes.Count; m++)
                    {
                        int sumtotal = 0;
                        int sum = 0, sumincidencerate = 0, sumfilled = 0, caritems = 0, haveallrate = 0;
                        string classcode = classnodes[m].Attributes["ID"].Value;
                        #region
                        odrfix = AccessSQL.ExecuteReader("select count(*) from medicalrecord where bid='" + classcode.Replace("'", "''") + "' and medicalid='" + reportid.Replace("'", "''") + "'", out strmsg);
                        if (odrfix != null && odrfix.Read())
                        {
                            int classcount = int.Parse(odrfix[0].ToString());
                        }
                        if (odrfix != null && !odrfix.IsClosed)
                        {
                            odrfix.Close();
                            odrfix = null;
                        }
                        #endregion
                        string classname = classnodes[m].Attributes["NA"].Value;
                        sbfixarr.Append("'" + classcode + "',");
                        int index = 1;
                        // Every class page except the last carries page-break-after, so each class
                        // prints on its own page.
                        sbTable.Append("<div style='text-align:center;" + (m != (classnodes.Count - 1) ? "page-break-after:always" : "") + "'><div style='width:100%;font:normal normal bold 20pt 宋体;'>龋齿统计分析表<br /><br /><div style='float:left;font-size:12pt;'>班级:" + classname + "</div></div>");
                        sbTable.Append(string.Format(sb.ToString(), classcode));
                        // All exam rows are scanned once per class and kept only when bid equals
                        // the class code, so index restarts at 1 on each page.
                        foreach (KeyValuePair<string, string[]> kp in currentdata)
                        {
                            string[] resofone = kp.Value;
                            if (resofone[1] == classcode)
                            {
                                sumtotal++;
                                string[] resultrecord = currentdata[kp.Key];
                                // The age column comes from Function.GetAgeFromDate, using the
                                // birth date and the exam day, not the stored age.
                                sbTable.Append("<tr><td>" + (index++) + "</td><td>" + resofone[2] + "</td><td>" + resofone[3] + "</td><td>" + resofone[4] + "</td><td>" + medicaday + "</td><td>" + Function.GetAgeFromDate(resofone[4], medicaday) + "</td>");
                                #region 如果牙位数据是否健齿的统计
                                // With an earlier exam found, each student's previous car value is
                                // queried one row at a time inside this loop.
                                if (strlastrecoid != "")
                                {
                                    odrcari = AccessSQL.ExecuteReader("select car from medicalrecord where pid='" + resultrecord[0].Replace("'", "''") + "' and medicalid='" + strlastrecoid.Replace("'", "''") + "'", out strmsg);
                                    // With nine columns, n runs 5, 6 and 7, writing CAR1 to CAR3
                                    // as the last three cells; car at index 8 is never shown.
                                    for (int n = 5; n < resultrecord.Length - 1; n++)
                                    {

                                        sbTable.Append("<td>" + resultrecord[n] + "</td>");
                                        // This test does not depend on n, so a student with any
                                        // CAR value adds 3 to caritems across the three passes.
                                        // The footer divides by 3 to get examined students: 12
                                        // such students give 36, and 36/3 = 12.
                                        if (resultrecord[5] != "" || resultrecord[6] != "" || resultrecord[7] != "")
                                        {
                                            caritems++;
                                        }
                                        if (n == 5)
                                        {
                                            // sum counts students with CAR1 above zero. A
                                            // non-numeric CAR1 makes int.Parse throw, and the
                                            // whole report becomes the exception message.
                                            if (resultrecord[5] != "" && int.Parse(resultrecord[5]) > 0)
                                            {
                                                sum++;
                                            }
                                        }
                                        else if (n == 6)
                                        {
                                            // sumincidencerate counts students with CAR2 above
                                            // zero, the numerator of the treated rate.
                                            if (resultrecord[6] != "" && int.Parse(resultrecord[6]) > 0)
                                            {
                                                sumincidencerate++;
                                            }
                                        }
                                        
                                    }
                                    // Only the first row from the earlier exam is read.
                                    // haveallrate counts students with a car value in both exams,
                                    // and sumfilled counts those among them whose CAR3 is neither
                                    // empty nor "0".
                                    if (odrcari != null && odrcari.Read())
                                    {
                                        if (odrcari[0].ToString() != "" && resultrecord[8] != "")
                                        {
                                            haveallrate++;
                                            if (resultrecord[7] != "0" && resultrecord[7] != "" && resultrecord[8] != "")
                                            {
                                                sumfilled++;
                                            }
                                        }
                                    }
                                    // Each per-student reader is closed before the next student,
                                    // so only one is open at a time.
                                    if (odrcari != null && !odrcari.IsClosed)
                                    {
                                        odrcari.Close();
                                        odrcari = null;
                                    }
                                }
                                else
                                {
                                    // Same cell output and counting as above, without the query
                                    // against the earlier exam.
                                    for (int n = 5; n < resultrecord.Length - 1; n++)
                                    {
                                        sbTable.Append("<td>" + resultrecord[n] + "</td>");
                                        if (resultrecord[5] != "" || resultrecord[6] != "" || resultrecord[7] != "")
                                        {
                                            caritems++;
                                        }
                                        if (n == 5)
                                        {
                                            if (resultrecord[5] != "" && int.Parse(resultrecord[5]) > 0)
                                            {
                                                sum++;
                                            }
                                        }
                                        else if (n == 6)
                                        {
                                            if (resultrecord[6] != "" && int.Parse(resultrecord[6]) > 0)
                                            {
                                                sumincidencerate++;
                                            }
                                        }
                                       


                                    }
                                    // Without an earlier exam there is no new-caries base, so both
                                    // counts stay zero and the footer shows 0/0=0.00%.
                                    sumfilled = 0;
                                    haveallrate = 0;
                                }
                                #endregion

                                sbTable.Append("</tr>");

                            }
                        }
                        // Caries rate is caries students over examined students: sum 3 and
                        // caritems 36 give 3 / 12 × 100 = 25.00.
                        double sumrate = Convert.ToDouble(sum) / Convert.ToDouble(caritems / 3) * 100;//患龋率
                        // Treated rate is CAR2 students over caries students: 2 of 3 gives 66.67.
                        double sumincidencerate1 = Convert.ToDouble(sumincidencerate)/Convert.ToDouble(sum) * 100;//矫治 率
                        // New-caries rate is sumfilled over students with car values in both
                        // exams.
                        double sumfilledrate1 = Convert.ToDouble(sumfilled) / Convert.ToDouble(haveallrate) * 100;//新龋率
                        // Examined rate is students with CAR values over all students listed: 12
                        // of 15 gives 80.00.
                        double sumrate1 = Convert.ToDouble(caritems / 3) / Convert.ToDouble(sumtotal) * 100;

                        // Double division by zero yields NaN or Infinity instead of throwing, so
                        // each rate whose denominator is zero is forced to 0 here before
                        // formatting.
                        if(caritems==0)
                        {
                            sumrate = 0;sumfilledrate1 = 0;
                        }
                        if(sum==0)
                        {
                            sumincidencerate1 = 0;
                        }
                        if(sumtotal==0)
                        {
                            sumrate1 = 0;
                        }
                        if(haveallrate==0)
                        {
                            sumfilledrate1 = 0;
                        }
                        // The three footer rows span all nine columns and print each rate as
                        // numerator/denominator=percent with two decimals.
                        sbTable.Append(@"<tfoot><tr><td colspan='9' style='text-align:align;'>体检率：" + (caritems / 3) + @"/" + sumtotal + "= " + sumrate1.ToString("0.00") + "%</td></tr>");
                        sbTable.Append(@"<tr><td colspan='9' style='text-align:align;'>患龋人数 &nbsp;&nbsp;患龋率 &nbsp;&nbsp; 矫治人数 &nbsp;&nbsp;&nbsp;&nbsp; 矫治率 &nbsp;&nbsp;&nbsp;&nbsp;新龋人数&nbsp;&nbsp; &nbsp;&nbsp;新龋率</td></tr>");
                        sbTable.Append(@"<tr><td colspan='9' style='text-align:align;'>" + sum + @"人 &nbsp;&nbsp; " + sum + @"/" + caritems / 3 + @"=" + sumrate.ToString("0.00") + @"% &nbsp;&nbsp; " + sumincidencerate + @"人 &nbsp;&nbsp; " + sumincidencerate + @"/" + sum + @"=" + sumincidencerate1.ToString("0.00") + @"% &nbsp;&nbsp; " + sumfilled + @"人  &nbsp;&nbsp; " + sumfilled + @"/" + haveallrate + @"=" + sumfilledrate1.ToString("0.00") + @"%</td></tr></tfoot>");
                        sbTable.Append(@"</table></div><br /><br />");
                    }
                    // Drops the trailing comma and wraps the list: "'A1','A2'," becomes
                    // "['A1','A2']".
                    sbfixarr.Remove(sbfixarr.Length - 1, 1).Append("]").Insert(0, "[");
                }
                else//用户没选班级用这个算法
                {
                    // The connection must be reopened because closing the reader at the top also
                    // closed it.
                    connect.Open();
                    // Groups this exam's rows by bid and bname to find every class that has
                    // records.
                    string strsql = @"SELECT bid,bname from  (select * from medicalrecord where medicalid='" + reportid.Replace("'", "''") + "') group by bid,bname";
                    command.CommandText = strsql;
                    odr = command.ExecuteReader(CommandBehavior.CloseConnection);
                    odr.Close();
                    Dictionary<string, string[]> classtotal = new Dictionary<string, string[]>();
                    // Classes are collected into classtotal keyed by bid, so res[1] below is the
                    // bname shown as the class name.
                    odr = AccessSQL.ExecuteReader(strsql, out strmsg);
                    while (odr != null && odr.Read())
                    {
                        string[] res = new string[odr.FieldCount];
                        for (int i = 0; i < odr.FieldCount; i++)
                            res[i] = odr[i].ToString();
                        classtotal.Add(res[0], res);
                    }
                    odr.Close();
                    // c2 counts pages so that only the final class, where c2 equals the class
                    // count, omits the page break.
                    int c2 = 0;
                    foreach (KeyValuePair<string, string[]> kp in classtotal)
                    {
                        int sumtotal = 0, sum = 0, sumincidencerate = 0, sumfilled = 0, caritems = 0, haveallrate = 0;
                        c2++;
                        int index = 1;
                        string classcode = kp.Key;
                        string[] res = kp.Value;
                        sbfixarr.Append("'" + classcode + "',");
                        sbTable.Append("<div style='text-align:center;" + (c2 != classtotal.Values.Count ? "page-break-after:always" : "") + "'><div style='width:100%;font:normal normal bold 20pt 宋体;'>龋齿统计分析表<br /><br /><div style='float:left;font-size:12pt;'>班级:" + res[1] + "</div></div>");
                        sbTable.Append(string.Format(sb.ToString(), classcode));
                        foreach (KeyValuePair<string, string[]> kp2 in currentdata)
                        {
                            string[] resofone = kp2.Value;
                            if (resofone[1] == classcode)
                            {
                                sumtotal++;
                                string[] resultrecord = currentdata[kp2.Key];

                                sbTable.Append("<tr><td>" + (index++) + "</td><td>" + resofone[2] + "</td><td>" + resofone[3] + "</td><td>" + resofone[4] + "</td><td>" + medicaday + "</td><td>" + Function.GetAgeFromDate(resofone[4], medicaday) + "</td>");

                                #region 如果牙位数据是否健齿的统计
                                if (strlastrecoid != "")
                                {
                                    // The earlier car value comes from the record with the same
                                    // pid under the earlier exam id.
                                    odrcari = AccessSQL.ExecuteReader("select car from medicalrecord where pid='" + resultrecord[0].Replace("'", "''") + "' and medicalid='" + strlastrecoid.Replace("'", "''") + "'", out strmsg);
                                    for (int n = 5; n < resultrecord.Length - 1; n++)
                                    {

                                        sbTable.Append("<td>" + resultrecord[n] + "</td>");
                                        if (resultrecord[5] != "" || resultrecord[6] != "" || resultrecord[7] != "")
                                        {
                                            caritems++;
                                        }
                                        if (n == 5)
                                        {
                                            if (resultrecord[5] != "" && int.Parse(resultrecord[5]) > 0)
                                            {
                                                sum++;
                                            }
                                        }
                                        else if (n == 6)
                                        {
                                            if (resultrecord[6] != "" && int.Parse(resultrecord[6]) > 0)
                                            {
                                                sumincidencerate++;
                                            }
                                        }
                                       
                                    }
                                    // Same counting as the class-node branch: haveallrate counts
                                    // students with car in both exams, and sumfilled counts those
                                    // with a non-zero, non-empty CAR3.
                                    if (odrcari != null && odrcari.Read())
                                    {
                                        if (odrcari[0].ToString() != "" && resultrecord[8] != "")
                                        {
                                            haveallrate++;
                                            if (resultrecord[7] != "0" && resultrecord[7] != "")
                                            {
                                                sumfilled++;
                                            }
                                        }
                                    }
                                    if (odrcari != null && !odrcari.IsClosed)
                                    {
                                        odrcari.Close();
                                        odrcari = null;
                                    }
                                }
                                else
                                {
                                    for (int n = 5; n < resultrecord.Length - 1; n++)
                                    {
                                       

                                        sbTable.Append("<td>" + resultrecord[n] + "</td>");
                                        if (resultrecord[5] != "" || resultrecord[6] != "" || resultrecord[7] != "")
                                        {
                                            caritems++;
                                        }
                                        if (n == 5)
                                        {
                                            if (resultrecord[5] != "" && int.Parse(resultrecord[5]) > 0)
                                            {
                                                sum++;
                                            }
                                        }
                                        else if (n == 6)
                                        {
                                            if (resultrecord[6] != "" && int.Parse(resultrecord[6]) > 0)
                                            {
                                                sumincidencerate++;
                                            }
                                        }
                                    }
                                    // No earlier exam, so the new-caries footer again reads
                                    // 0/0=0.00%.
                                    sumfilled = 0;
                                    haveallrate = 0;
                                }
                                #endregion

                                sbTable.Append("</tr>");

                            }
                        }
                        // Same rate formulas and zero guards as the class-node branch.
                        double sumrate = Convert.ToDouble(sum) / Convert.ToDouble(caritems / 3) * 100;//患龋率
                        double sumincidencerate1 = Convert.ToDouble(sumincidencerate) /Convert.ToDouble(sum) * 100;//矫治 率
                        double sumfilledrate1 = Convert.ToDouble(sumfilled) /Convert.ToDouble(haveallrate) * 100;//新龋率
                        double sumrate1 = Convert.ToDouble(caritems / 3) / Convert.ToDouble(sumtotal) * 100;

                        if (caritems == 0)
                        {
                            sumrate = 0; sumfilledrate1 = 0;
                        }
                        if (sum == 0)
                        {
                            sumincidencerate1 = 0;
                        }
                        if (sumtotal == 0)
                        {
                            sumrate1 = 0;
                        }
                        if (haveallrate == 0)
                        {
                            sumfilledrate1 = 0;
                        }
                        sbTable.Append(@"<tfoot><tr><td colspan='9' style='text-align:align;'>体检率：" + (caritems / 3) + @"/" + sumtotal + "= " + sumrate1.ToString("0.00") + "%</td></tr>");
                        sbTable.Append(@"<tr><td colspan='9' style='text-align:align;'>患龋人数 &nbsp;&nbsp;患龋率 &nbsp;&nbsp; 矫治人数 &nbsp;&nbsp; 矫治率 &nbsp;&nbsp;新龋人数 &nbsp;&nbsp;新龋率</td></tr>");
                        sbTable.Append(@"<tr><td colspan='9' style='text-align:align;'>" + sum + @"人 &nbsp;&nbsp; " + sum + @"/" + caritems / 3 + @"=" + sumrate.ToString("0.00") + @"% &nbsp;&nbsp; " + sumincidencerate + @"人 &nbsp;&nbsp; " + sumincidencerate + @"/" + sum + @"=" + sumincidencerate1.ToString("0.00") + @"% &nbsp;&nbsp; " + sumfilled + @"人  &nbsp;&nbsp; " + sumfilled + @"/" + haveallrate + @"=" + sumfilledrate1.ToString("0.00") + @"%</td></tr></tfoot>");
                        sbTable.Append(@"</table></div><br />");
                    }
                    // If no class rows exist, sbfixarr is empty, so Remove throws and the catch
                    // returns that exception's message.
                    sbfixarr.Remove(sbfixarr.Length - 1, 1).Append("]").Insert(0, "[");
                }
            }
            catch (Exception e)
            {
                // Any failure replaces the whole result with the message text, without the Sp.s3
                // separator.
                return e.Message;
            }
            finally
            {
                // Any reader still open, including after an exception, is closed here.
                if (odr != null && !odr.IsClosed)
                {
                    odr.Close();
                    odr = null;
                }
                if (odrfix != null && !odrfix.IsClosed)
                {
                    odrfix.Close();
                    odrfix = null;
                }
                if (odrcari != null && !odrcari.IsClosed)
                {
                    odrcari.Close();
                    odrcari = null;
                }
            }

            // The id list and the HTML are joined by the value of Sp.s3.
            return sbfixarr.ToString() + Sp.s3 + sbTable.ToString();

        }

        /// <summary>
        /// Returns one HTML table with a row per student whose car string marks a tooth, ordered by
        /// class, sex and birth date, using the FO node's DAY as the exam date.
        /// </summary>
        public static string CreateQuchimxfenxi(string reportid)
        {
            GetFrameNO();
            #region domload
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            #endregion
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + reportid.ToString() + "']");
            string medicaday = node.Attributes["DAY"].Value;
            StringBuilder classdata = new StringBuilder();
            string width = "style='width:" + 12 + "%;'";
            // The SQL drops empty car values and the twenty-zero value, which marks no findings.
            string sql = "select pid,pname,BNAME,sex,bday,AGE,car from medicalrecord where medicalid='" + reportid.ToString().Replace("'", "''") + "' and car<>'' and car<>'00000000000000000000' ORDER BY bid asc,SEX='男' ASC,BDAY ASC";
            System.Data.OleDb.OleDbDataReader odr = null;
            string strmsg = "";
            try
            {
                odr = AccessSQL.ExecuteReader(sql, out strmsg);
                classdata.Append("<div style='text-align:center;'><div style='width:100%;font:normal normal bold 20pt 宋体;'>龋齿明细表</div></div>");
                classdata.Append(@"<table id='tabqc' class='sgridreporttable' style='width: 100%;' cellpadding='5'><thead><tr><th style='width:5%;white-space:nowrap;'>序号</th><th " + width + @">班级</th><th " + width + @">姓名</th><th " + width + @">性别</th><th " + width + @">出生日期</th><th " + width + @">体检日期</th><th " + width + @">体检日年龄</th><th " + width + @">牙示</th></tr></thead>");
                int index = 1;
                // Digits 0 to 4 in car index this array. Digit 0 renders a white glyph, so the
                // cell has content but no visible mark, and a digit above 4 throws, leaving the
                // exception message as the result.
                string[] cari = new string[] { "<span style='color : white;'>Ⅴ</span>", "龋", "矫", "拔", "缺" };
                while (odr != null && odr.Read())
                {
                    // rowstart records where this row begins, so a row found to hold no findings
                    // can be cut back out.
                    int rowstart = classdata.Length;
                    classdata.Append("<tr><td>" + (index++) + "</td><td>" + odr["BNAME"].ToString() + "</td><td>" + odr["pname"].ToString() + "</td><td>" + odr["sex"].ToString() + "</td><td>" + odr["bday"].ToString() + "</td><td>" + medicaday + "</td><td>" + odr["AGE"].ToString() + "</td>");

                    StringBuilder sbresult = new StringBuilder("<table cellpadding=0 cellspacing=0 style='width:100%;height:45px;' border = 0 ><tr>");
                    string result = odr["car"].ToString();
                    // Shorter strings are padded with zeros to twenty. For example, "1" becomes
                    // "1" followed by nineteen zeros, while a padded value of all zeros means no
                    // marked tooth.
                    if (result.Length < 20)
                    {
                        for (int i = result.Length; i < 20; i++)
                            result += "0";
                        if (result == "00000000000000000000")
                        {
                            // Truncating to rowstart removes the already appended cells, and
                            // index-- keeps the numbering continuous.
                            classdata.Length = rowstart;
                            index--;
                            continue;
                        }
                    }
                    // Only the first twenty characters are read, so anything longer is ignored.
                    for (int i = 0; i < 20; i++)
                    {
                        // Each character must be a digit; any other character makes int.Parse
                        // throw.
                        int istrlength = int.Parse(result.Substring(i, 1));
                        // Cells 0 to 9 form the upper row and 10 to 19 the lower row of the grid.
                        if (i == 10)
                            sbresult.Append("</tr><tr>");
                        // A right border after cells 4 and 14 splits each row into halves of five,
                        // and a bottom border on the upper row separates the two rows.
                        sbresult.Append(@"<td style='width:10%;border:1px dotted white;" + (i == 4 || i == 14 ? "border-right:1px dotted black;" : string.Empty) + (i < 10 ? "border-bottom:1px dotted black;" : string.Empty) + @"'>" + cari[istrlength] + "</td>");
                    }
                    sbresult.Append("</tr></table>");
                    classdata.Append(@"<td>" + sbresult.ToString() + "</td></tr>");
                }
                // The reader is closed on the normal path; the finally block covers exits through
                // the catch.
                odr.Close();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                if (odr != null && !odr.IsClosed)
                {
                    odr.Close();
                    odr = null;
                }
            }
            // Returns the heading and table; the table markup has no closing tag.
            return classdata.ToString();
        }
    }
}
