/*
 * Builds an immunisation-plan grid and saves the edits made to it. getPIHeadAndContent reads the
 * members of a class and keeps those whose age falls in a range. For each selected vaccine code it
 * decides a per-person cell state: a recorded status or date, already done, due, not yet due, or
 * waiting after a previous dose. It writes a JSON array of row values and matching HTML table rows
 * side by side. savePlanImmunity takes the edited grid back as delimited text and updates, inserts
 * or deletes CurBacterin rows per person and code. The escaping helpers prepare text for SQL
 * literals, HTML and single-quoted JavaScript, and setPIDataandHtml starts one row in both formats
 * for a caller to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 接种计划中与div相关的方法
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 全部转换成C#的逻辑
        /// </summary>
        /// <param name="isHead"></param>
        /// <param name="tid"></param>
        /// <param name="strday"></param>
        /// <param name="strImm"></param>
        /// <param name="curBcCode"></param>
        /// <param name="strchkBcs"></param>
        /// <param name="strselAge"></param>
        /// <param name="strselAge2"></param>
        /// <returns></returns>
        public static string getPIHeadAndContent(string isHead, string issgrid, string tid, string strday, string strImm, string curBcCode, string strchkBcs, string strselAge, string strselAge2)
        {
            // Called first; the loop below reads vaccine details by code from hsBcInfo. The result
            // is the JSON array, the HTML tbody and the code list, joined by Sp.s1. An empty
            // string means the header step was requested and produced nothing.
            sethsBcCodeInfo();
            StringBuilder head = new StringBuilder();
            string[] arrImm = strImm.Split(new string[] { Sp.s1 }, StringSplitOptions.None);//这里0是记录接种的ID，1是日期
            StringBuilder strBcCode = new StringBuilder();
            // With isHead "1", getPIHead fills head and the code list, and an empty return aborts
            // the whole call. Otherwise both stay empty and the code list falls back to curBcCode
            // below.
            if (isHead == "1" && getPIHead(arrImm, false, out head, out strBcCode, strchkBcs) == "")
            {
                return "";
            }

            if (strBcCode.ToString().Trim() == "")
            {
                strBcCode.Append(curBcCode);
            }

            StringBuilder strHTML = new StringBuilder("<tbody>");
            // Each returned record is later split on Sp.s4 and read by index: 1 is the id, 3 the
            // name, 4 and 5 are shown as columns, 5 also serves as the birth date, and 7 is the
            // end date for the immunisation age.
            string strData = GetMemberbyClass(tid, "ID" + Sp.s3 + "NA" + Sp.s3 + "SEX" + Sp.s3 + "BDAY" + Sp.s3 + "BDAY" + Sp.s3 + "JDAY", "");

            string[] arrData = strData.Split(new string[] { Sp.s5 }, StringSplitOptions.None);
            // An empty code list yields no vaccine columns, rather than one column with an empty
            // code.
            string[] arrBcCode = strBcCode.Length <= 0 ? new string[0] : strBcCode.ToString().Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            Hashtable hsData = new Hashtable();
            // sbJson is the same builder as head, so rows are appended after whatever getPIHead
            // wrote.
            StringBuilder sbJson = head;
            sbJson.Append("[");
            string s = GetFrameNO();
            // f1 tags every row and state cell; tid becomes part of it only when issgrid is "-1".
            string f1 = "divgrid" + (issgrid == "-1" ? tid : "") + s;
            // These attributes are shared by every date input: a ten-character limit, change and
            // blur handlers, and a double-click calendar.
            string txtEvent = " maxlength='10' onchange='inputChangeData(this);' onblur='inputChangeData(this);' func='inputChangeData' calendar='calendar'  format='1' ondblclick='window.calendar.showCalendar();event.cancelBubble =true;return;' ";
            // rowno counts only rows that pass the age filter and drives the shown number and the
            // striping. The element ids use i, the index in arrData, instead.
            int rowno = 0;
            for (int i = 0; i < arrData.Length; i++)
            {
                if (arrData[i] == "") continue;
                hsData.Clear();
                string[] ddd = arrData[i].Split(new string[] { Sp.s4 }, StringSplitOptions.None);
                string dBirth = Function.GetAgeFromDate(ddd[5], strday);//应该接种日期--生日时间
                string dImmTime = Function.GetAgeFromDate(ddd[5], ddd[7]);//做了免疫接种时间
                dImmTime = dImmTime == "" ? "3" : dImmTime;//3代表未接种
                // Both bounds are inclusive and are compared as numbers.
                double dAgeNum, dAgeLow, dAgeHigh;
                // A record is skipped when its age or either bound fails to parse. Example: with
                // bounds 1 and 3, an age of "2.5" is shown and "3.1" is not.
                if (double.TryParse(dBirth, out dAgeNum) && double.TryParse(strselAge, out dAgeLow) && double.TryParse(strselAge2, out dAgeHigh) && dAgeLow <= dAgeNum && dAgeHigh >= dAgeNum)
                {
                    string htmlId = HtmlText(ddd[1]);
                    string htmlName = HtmlText(ddd[3]);
                    // Each shown person opens a JSON array of five fixed values, each ending in a
                    // comma. One value follows for every vaccine column that is not banded.
                    sbJson.Append("["); //JSON对象--开始
                    sbJson.Append("'" + JsText(ddd[1]) + "','" + JsText(ddd[3]) + "','" + JsText(ddd[4]) + "','" + JsText(dBirth) + "','" + JsText(ddd[5]) + "',");
                    // did carries the encoded id, and the class alternates between the two stripe
                    // styles on rowno.
                    strHTML.Append("<tr No='" + rowno + "' style='height:25px;' did='" + htmlId + "' cid='" + f1 + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (rowno % 2 == 0 ? "sgridline" : "sgridlinespace") + "' >");
                    strHTML.Append("<td class='sgridnotd' ondblclick='evaluationPerson(this)'><label class='sgridno'>" + (rowno + 1).ToString() + "</label></td>");
                    strHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + htmlName + "</label></td>");
                    strHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(ddd[4]) + "</label></td>");
                    strHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(dBirth) + "</label></td>");
                    strHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(ddd[5]) + "</label></td>");

                    rowno++;
                    // hsData maps a vaccine code to this person's stored value, which the branches
                    // below read either as a status code or as a date.
                    hsData = getHsbTime(ddd[1]);//取出某人的接种id和日期

                    // rowData is set by due or waiting follow-up columns and cleared by most other
                    // branches. It is left alone when a follow-up's previous dose has no record,
                    // so that branch can see what earlier columns decided.
                    string rowData = "";
                    string rowDatas = "";
                    // isYeBg is set by the already-immunised branch and read only when a follow-up
                    // lacks a previous-dose record, where it colours the input. Every other shown
                    // cell clears it.
                    bool isYeBg = false;//是否用琥珀色表示TD--应该接种
                    int srate = 0;
                    // Falls back to strday when the birth field is not a date, so the date
                    // arithmetic below has a value.
                    DateTime dDob = Function.IsDate(ddd[5]) ? Convert.ToDateTime(ddd[5]) : Convert.ToDateTime(strday); // 出生时间
                                                                                                                        //循环每个被选中的疫苗Tid
                    for (int j = 0; j < arrBcCode.Length; j++)
                    {
                        // A code is banded when it does not occur anywhere in strchkBcs, as a
                        // substring test. Banded columns still pass through the decisions but
                        // write no cell and no JSON value, so the HTML and JSON column counts stay
                        // equal.
                        bool isbanded = !(strchkBcs.IndexOf(arrBcCode[j]) >= 0);
                        BacterinChildInfo bic = (BacterinChildInfo)hsBcInfo[arrBcCode[j]];//疫苗信息
                        string bicName = bic == null ? "" : HtmlText(bic.BName + bic.Name);
                        // This runs for every column, banded or not. rowDatas is passed back in,
                        // so each call sees the previous column's result. The final text lands in
                        // the autovalue attribute of due inputs.
                        rowDatas = getautoData(dBirth, dDob, hsData, bic, arrBcCode, j, rowDatas, ref srate);
                        //如果已经有了接种记录
                        if (hsData.ContainsKey(arrBcCode[j]))
                        {
                            rowData = "";
                            if (!isbanded)
                            {
                                string vdName = hsData[arrBcCode[j]].ToString().Trim();
                                // The stored value chooses the message and the display. Empty or
                                // "0" means not vaccinated, "2" vaccinated, "3" not yet, and "4"
                                // next time. Any other value is shown as the date the dose was
                                // given.
                                string alertInfo = vdName == "" || vdName == "0" ? "对“" + ddd[3] + "”的“" + bic.BName + bic.Name + "”进行了不接种设置" : vdName == "2" ? "对“" + ddd[3] + "”的“" + bic.BName + bic.Name + "”已经进行了接种" : vdName == "3" ? "对“" + ddd[3] + "”的“" + bic.BName + bic.Name + "”进行了未接种设置" : vdName == "4" ? "对“" + ddd[3] + "”的“" + bic.BName + bic.Name + "”进行了下次接种设置" : "“" + ddd[3] + "”在" + vdName + "已经对“" + bic.BName + bic.Name + "”接过种";
                                string showDate = vdName == "" || vdName == "0" ? "不接种" : vdName == "2" ? "已经接种" : vdName == "3" ? "未接种" : vdName == "4" ? "下次接种" : vdName;
                                //接种记录
                                strHTML.Append("<td class='sgridtd' id='tdDay" + htmlId + j.ToString() + i + s + "' oldv='" + HtmlText(vdName == "0" ? "" : vdName == "2" ? "已经接种" : vdName == "3" ? "未接种" : vdName == "4" ? "下次接种" : vdName) + "' state='1' cid='" + f1 + "'>");
                                // Status "4" gets the highlighted blue style.
                                strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' title='" + HtmlText(alertInfo) + "' style='width: 80px;" + (vdName == "4" ? "background-color: #336699;color:White;" : "") + "' type='text' value='" + HtmlText(showDate) + "' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' /></td>");
                                sbJson.Append("'" + JsText(showDate) + "',");
                            }
                        }//如果年龄超出某个年龄-已经过了这个疫苗年龄限制
                        else if (isimmjzed == "1" && bic.Age <= double.Parse(dImmTime))
                        {
                            rowData = "";
                            isYeBg = true;
                            if (!isbanded)
                            {
                                strHTML.Append("<td class='sgridtd'>");
                                strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' style='width: 80px;' type='text' value='已经接种' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' /></td>");
                                sbJson.Append("'已经接种',");
                            }
                        }
                        else if (double.Parse(dBirth) >= bic.Age) //已经超过接种年龄
                        {
                            //其他接种
                            if (bic.DayNum > 0 && j > 0 && arrBcCode[j - 1].Substring(0, 6) == arrBcCode[j].Substring(0, 6))
                            {
                                //如果上一疫苗有接种
                                if (hsData.ContainsKey(arrBcCode[j - 1]))
                                {
                                    //上一疫苗接种类型是“未接种”或“已经接种”或“尚未接种”或“下次接种”
                                    if (hsData[arrBcCode[j - 1]].ToString().Trim() == "" || hsData[arrBcCode[j - 1]].ToString().Trim() == "0" || hsData[arrBcCode[j - 1]].ToString().Trim() == "2" || hsData[arrBcCode[j - 1]].ToString().Trim() == "3" || hsData[arrBcCode[j - 1]].ToString().Trim() == "4")
                                    {
                                        rowData = arrBcCode[j];
                                        if (!isbanded)
                                        {
                                            strHTML.Append("<td class='sgridtd' id='tdDay" + htmlId + j.ToString() + i + s + "' oldv='' state='1' cid='" + f1 + "'>");
                                            strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' autovalue='" + HtmlText(rowDatas) + "'  style='width: 80px;background-color: #336699;color:White;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' title='“" + htmlName + "”本次需要对“" + bicName + "”接种，双击鼠标可以改变接种日期，删除日期表示不接种。' /></td>");
                                            sbJson.Append("'应该接种',");
                                            isYeBg = false;
                                        }
                                    }
                                    else
                                    {
                                        // Example: with DayNum 28 and a difference of 10, the cell
                                        // becomes 不该接种 and its tooltip says 18 more days. A
                                        // difference of 28 or more makes the dose due.
                                        int dayJG = Function.DateDiff(Convert.ToDateTime(strday), Convert.ToDateTime(hsData[arrBcCode[j - 1]]));
                                        if (dayJG >= bic.DayNum)
                                        {
                                            rowData = "";
                                            if (!isbanded)
                                            {
                                                strHTML.Append("<td class='sgridtd'>");
                                                strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' autovalue='" + HtmlText(rowDatas) + "'  style='width: 80px;background-color: #336699;color:White;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "'  title='“" + htmlName + "”本次需要对“" + bicName + "”接种，双击鼠标可以改变接种日期，删除日期表示不接种。' /></td>");
                                                sbJson.Append("'应该接种',");
                                                isYeBg = false;
                                            }
                                        }
                                        else
                                        {
                                            // The previous code is kept, so the next column
                                            // without its own previous record shows as not due.
                                            rowData = arrBcCode[j - 1];
                                            if (!isbanded)
                                            {
                                                strHTML.Append("<td class='sgridtd'>");
                                                strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' style='width: 80px;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "'  title='“" + htmlName + "”需要等待" + (bic.DayNum - dayJG) + "天才能对“" + bicName + "”接种。' /></td>");
                                                sbJson.Append("'不该接种',");
                                                isYeBg = false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (!isbanded)
                                    {
                                        if (rowData != "")
                                        {
                                            strHTML.Append("<td class='sgridtd'>");
                                            strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' style='width: 80px;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' title='“" + htmlName + "”对应列“" + bicName + "”' /></td>");
                                            sbJson.Append("'不该接种',");
                                            isYeBg = false;
                                        }
                                        else
                                        {
                                            // difd passes the required interval to the page.
                                            // state='0' marks this cell, unlike the state='1' on
                                            // recorded and due follow-up cells.
                                            strHTML.Append("<td class='sgridtd'  id='tdDay" + htmlId + j.ToString() + i + s + "' oldv='" + HtmlText(strday) + "' difd='" + bic.DayNum + "' state='0' cid='" + f1 + "'>");
                                            strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' autovalue='" + HtmlText(rowDatas) + "' style='width: 80px;" + (isYeBg ? "background-color: #336699;color:White;" : "") + "' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' title='“" + htmlName + "”应该在" + bic.Age + "岁时对“" + bicName + "”接种，但由于上一针还未接种，因此需要补完上一针后等待" + bic.DayNum + "天再接种。' /></td>");
                                            sbJson.Append("'应该接种',");
                                            isYeBg = false;
                                        }
                                    }
                                }
                            }
                            else //首针接种
                            {
                                rowData = "";
                                if (!isbanded)
                                {
                                    strHTML.Append("<td class='sgridtd'>");
                                    // ttys is the day difference between birth and strday.
                                    // Example: with DayNum 60, a 40-day-old child is not due and
                                    // the suggested date is birth plus 60 days. From day 60 on,
                                    // the dose is due.
                                    int ttys = Function.DateDiff(Convert.ToDateTime(strday), dDob);
                                    if (bic.DayNum > 0 && ttys < bic.DayNum)
                                    {
                                        DateTime dt = dDob;
                                        DateTime t_date = dt.AddDays(bic.DayNum);
                                        string recj = t_date.ToString("yyyy-MM-dd");
                                        strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "'  title='“" + htmlName + "”下次对“" + bicName + "”接种日期应该在" + recj + "左右。' style='width: 80px;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' /></td>");
                                        sbJson.Append("'不该接种',");
                                    }
                                    else
                                    {
                                        strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' autovalue='" + HtmlText(rowDatas) + "' style='width: 80px;background-color: #336699;color:White;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "'  title='“" + htmlName + "”本次需要对“" + bicName + "”接种，双击鼠标可以改变接种日期，删除日期表示不接种。' /></td>");
                                        sbJson.Append("'应该接种',");
                                    }
                                    isYeBg = false;
                                }
                            }


                        }
                        else //还没有达到接种年龄
                        {
                            rowData = "";
                            if (!isbanded)
                            {
                                DateTime t_date;
                                // Turns the vaccine age into a suggested date. The whole part adds
                                // years, and the two digits after the point (from F2 formatting)
                                // add that many months. Example: 1.06 gives birth plus one year
                                // and six months, and 2 has no point so it adds two years.
                                if (bic.Age.ToString().IndexOf('.') >= 0)
                                {
                                    string[] arrs = bic.Age.ToString("F2").Split('.');
                                    string month = arrs[1];
                                    t_date = dDob.AddYears(int.Parse(arrs[0]));
                                    if (int.Parse(month) != 0)
                                    {
                                        t_date = t_date.AddMonths(int.Parse(month));
                                    }
                                }
                                else
                                {
                                    t_date = dDob.AddYears(int.Parse(bic.Age.ToString()));
                                }
                                strHTML.Append("<td class='sgridtd'>");
                                strHTML.Append("<input id='txtDay" + htmlId + j.ToString() + i + s + "' title='“" + htmlName + "”下次对“" + bicName + "”接种日期应该在" + t_date.ToString("yyyy-MM-dd") + "左右。'  style='width: 80px;' type='text' value='' " + txtEvent + " dst='txtDay" + htmlId + j.ToString() + i + s + "' /></td>");
                                sbJson.Append("'不该接种',");
                                isYeBg = false;
                            }
                        }
                    }

                    // Drops the comma after this person's last value. That comma is present even
                    // with no vaccine columns, because every fixed value ends in one.
                    sbJson.Remove(sbJson.Length - 1, 1);
                    sbJson.Append("],"); //JSON对象--结束
                }
            }
            // Drops the comma after the last person. With no rows, sbJson ends in "[" and is
            // closed as an empty array.
            if (sbJson.ToString().EndsWith(","))
            {
                sbJson.Remove(sbJson.Length - 1, 1);
            }
            sbJson.Append("]");
            strHTML.Append("</tbody>");
            return sbJson.ToString() + Sp.s1 + strHTML.ToString() + Sp.s1 + strBcCode.ToString();
        }
        /// <summary>
        /// 存储计划免疫
        /// </summary>
        /// <param name="str"></param>
        /// <param name="curBcCode"></param>
        /// <returns></returns>
        public static string savePlanImmunity(string str, string curBcCode, string strClass)
        {
            // Groups are separated by Sp.s6, and each is an Sp.s3 list whose first item is a class
            // id. Records of 5 plus the code count follow: the first item is the person id and the
            // last items are the cells, in curBcCode order. Returns "1" when no statement reported
            // an error; otherwise it returns each failing SQL with its message.
            string[] arrBcs = curBcCode.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[] arrClass = strClass.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            string[] arrImm = str.Split(new string[] { Sp.s6 }, StringSplitOptions.None);
            int numbcs = arrBcs.Length;
            string strsql = "";
            string desp = "";
            string errMsg = "";
            string bctp = "";
            for (int i = 0; i < arrImm.Length; i++)
            {
                string[] arrImmYg = arrImm[i].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                int imlen = arrImmYg.Length;
                //如果有免疫记录是年，有基本信息
                if (imlen >= 3)
                {
                    string curClass = arrImmYg[0];
                    string Class = "";
                    //循环类别
                    for (int k = 0; k < arrClass.Length; k++)
                    {
                        if (arrClass[k] == curClass)
                        {
                            Class = arrClass[k - 1];
                            break;

                        }
                    }
                    //循环类别的免疫记录，从1开始是排除掉对应的注射疫苗类别
                    for (int j = 1; j < imlen; j = j + 5 + numbcs)
                    {
                        for (int h = 0; h < numbcs; h++)
                        {
                            //批次编码
                            string myBcCode = arrBcs[h];
                            string dtday = arrImmYg[j + 5 + h].Trim();
                            // The grid's placeholder texts 应该接种 and 不该接种 are not written, and
                            // neither are blank cells.
                            if (dtday != "应该接种" && dtday != "不该接种" && dtday.Trim() != "")
                            {
                                //bctp:疫苗接种状态(已经接种，巳经改成不接种，已经改成已经接种，已经改成尚未接种，已经改成下次接种)
                                bctp = dtday == "不接种" ? "0" : dtday == "已经接种" ? "2" : dtday == "未接种" ? "3" : dtday == "下次接种" ? "4" : "1";//1表示应该接种
                                // Status words store NULL in BTime, while a date is stored as a
                                // quoted literal.
                                dtday = dtday == "不接种" || dtday == "已经接种" || dtday == "未接种" || dtday == "下次接种" ? "Null" : "'" + SqlEscape(dtday) + "'";
                                strsql = "update CurBacterin set CID='" + SqlEscape(curClass) + "',CName='" + SqlEscape(Class) + "',BTime=" + dtday + ",state=" + bctp + " where PID='" + SqlEscape(arrImmYg[j]) + "' and BcCode='" + SqlEscape(myBcCode) + "';";
                                // The update runs first. When it affects no row, the same values
                                // are inserted, so a missing row is created.
                                int res = AccessSQL.ExecuteNonQuery(strsql, out desp);

                                if (desp != "")
                                {
                                    errMsg += strsql + " 错误：" + desp + "。";
                                }
                                if (res < 1)
                                {
                                    strsql = "insert into CurBacterin(PID,BcCode,CID,CName,BTime,state) values('" + SqlEscape(arrImmYg[j]) + "','" + SqlEscape(myBcCode) + "','" + SqlEscape(curClass) + "','" + SqlEscape(Class) + "'," + dtday + "," + bctp + ");";
                                    AccessSQL.ExecuteNonQuery(strsql, out desp);
                                    if (desp != "")
                                    {
                                        errMsg += strsql + " 错误：" + desp + "。";
                                    }
                                }
                            }
                            // After the write block, dtday is "Null" or quoted text, so this test
                            // matches only cells that were blank and removes any stored row.
                            if (dtday == "")
                            {
                                strsql = "delete from CurBacterin where PID='" + SqlEscape(arrImmYg[j]) + "' and BcCode='" + SqlEscape(myBcCode) + "';";
                                AccessSQL.ExecuteNonQuery(strsql, out desp);
                            }
                        }
                    }
                }
            }
            return errMsg != "" ? errMsg : "1";
        }

        static string SqlEscape(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes
            // empty.
            return value == null ? "" : value.Replace("'", "''");
        }

        private static string HtmlText(string value)
        {
            // HTML-encodes the value for text and attribute positions; null becomes empty.
            return value == null ? "" : WebUtility.HtmlEncode(value);
        }

        private static string JsText(string value)
        {
            if (value == null) return "";
            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again. Quotes, CR and LF are escaped for a single-quoted string, and
            // < becomes \x3c so the text cannot form a closing script tag.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3c");
        }


        #region 从Js2_Action.js中转换过来的

        /// <summary>
        /// Starts one row in both formats. sbDetail opens a JSON array holding the id, an empty
        /// value, fields 3 and 4, curAge and field 5, ending on a comma. sbHTML opens a tr with the
        /// number, a delete icon and four label cells. Neither is closed here, so the caller must
        /// append the remaining values, the closing bracket and &lt;/tr&gt;.
        /// </summary>
        public static void setPIDataandHtml(string[] arrMe, int j, string curAge, string cid, out StringBuilder sbDetail, out StringBuilder sbHTML)
        {
            sbDetail = new StringBuilder();
            sbHTML = new StringBuilder();
            sbDetail.Append("[");
            sbDetail.Append("'" + JsText(arrMe[1]) + "','','" + JsText(arrMe[3]) + "','" + JsText(arrMe[4]) + "','" + JsText(curAge) + "','" + JsText(arrMe[5]) + "',");
            // j drives the striping and the shown number, which is j plus one.
            sbHTML.Append("<tr No='" + j + "' style='height:22px;' did='" + HtmlText(arrMe[1]) + "' cid='" + HtmlText(cid) + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (j % 2 == 0 ? "sgridline" : "sgridlinespace") + "' >");
            sbHTML.Append("<td class='sgridnotd' ondblclick='evaluationPerson(this)'><label class='sgridno'>" + (j + 1).ToString() + "</label></td>");
            sbHTML.Append("<td class='sgridtd' ><img src='../image/grid/delete.gif' alt='删除' cid='" + HtmlText(cid) + "' onclick='delrow(this)' style='cursor:hand;' /> </td>");
            sbHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(arrMe[3]) + "</label></td>");
            sbHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(arrMe[4]) + "</label></td>");
            sbHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(curAge) + "</label></td>");
            sbHTML.Append("<td class='sgridtd'><label class='sgridlabel'>" + HtmlText(arrMe[5]) + "</label></td>");
        }
        #endregion


    }
}
