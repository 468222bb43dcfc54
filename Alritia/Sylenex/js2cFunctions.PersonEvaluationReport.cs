/*
 * Builds one HTML string for script callers: a printable report of health checkup and physical
 * fitness test results, with one bordered table per record row. PersonEvaluationReport takes the
 * medical or the fitness record set by id, where "-1" marks the one not in use. It builds one SQL
 * query for a single person or one per class, then reads each row through AccessSQL into table
 * rows. For each medical row it runs a second query for the same person's fitness record. Codes
 * become display text, blank items are dropped or padded, and a per-page count decides page
 * breaks. SqlText escapes values for those queries, and GetLastDateByDate looks up an earlier
 * checkup date in the MedicalHis XML store.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Security.Cryptography;



namespace Alritia.Sylenex
{
   /// <summary>
    /// 该文档内函数用于在脚本中调用
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 根据选中生成个人体检体质报表
        /// </summary>
        /// <param name="strDate"></param>
        /// <param name="strMedicalid"></param>
        /// <param name="strPhysicalid"></param>
        /// <param name="selClass"></param>
        /// <param name="selMev"></param>
        /// <param name="strpagenum"></param>
        /// <returns></returns>
        public static string PersonEvaluationReport(string strDate, string strMedicalid, string strPhysicalid, string selClass, string selMev, string strpagenum)
        {
            // Written before every pagenum-th report after the first, so each printed page holds
            // pagenum reports.
            string pagebreakstr = "<p style='page-break-before:always;'>&nbsp;</p>";
            string classTestCSS = "";
            // An id of "-1" means no fitness test was chosen. The fitness rows of a medical report
            // are then still written but hidden with display:none.
            if (strPhysicalid == "-1")
            {
                classTestCSS = "style='display:none;'";
            }
            string medicalCss = "";
            // The same rule applies to the medical rows when no medical checkup id is given.
            if (strMedicalid == "-1")
                medicalCss = "style='display:none;'";
            // The 1px line goes under the medical footnote row and the 2px line under each
            // report's heading row.
            string beforeLineCss = "border-bottom: solid 1px black;";
            string behindLineCss = "border-bottom: solid 2px black;";
            //表格头
            StringBuilder headStr = new StringBuilder(
                "<div><div style='text-align:center;font-size:20px'>个人体检体质测试结果</div><div><table cellpadding='3' cellspacing='0' style='width: 100%;text-align:center;font-size:11pt;border: solid 2px black;' border=0>"
            );
            // Each caption array matches its item array by index. Adding or moving a column means
            // changing both arrays and the fixed offsets used below: dr[6] is height, dr[8] is
            // weight, and the loops use j + 4 and k + 4.
            string[] medicalItems = new string[36] { "BNAME", "PNAME", "SEX", "BDAY", "AGE", "rDay", "HEIGHT", "INHEIGHT", "WEIGHT", "INWEIGHT", "INHEWE", "AGEHE", "AGEWE", "HEWE", "TW", "TWPJ", "HEMATIN", "LEYE", "REYE", "CAR1", "CAR2", "CAR3", "LIS", "CHL", "LIVER", "SPLEEN", "HEART", "LUNG", "RICKETS", "SUBFAT", "PID", "FAT", "REEYE", "REHEMATIN", "MALNU", "WFAT" };
            string[] medicalCaption = new string[36] { "姓名", "班级", "性别", "出生日期", "年龄", "体检日期", "身高(cm)", "身高增长", "体重(kg)", "体重增长", "身高体重增长", "年龄别身高", "年龄别体重", "身高别体重", "头围", "头围评价", "血色素(g/l)", "左眼视力", "右眼视力", "龋齿颗数", "矫治颗数", "新龋颗数", "听力筛查", "沙眼", "肝", "脾", "心脏", "肺", "佝偻病", "SUBFAT", "PID", "FAT", "REEYE", "REHEMATIN", "MALNU", "WFAT" };
            // Indices 4 to 19, AGE through SBALANCEBEAM, form the fitness grid. SHEWE, SCORE and
            // LEVEL at the end are printed separately, which is why the fitness loops stop at
            // FieldCount - 7.
            string[] physicalItems = new string[23] { "BNAME", "PNAME", "SEX", "BDAY", "AGE", "HEIGHT", "RUN", "JUMP", "rDay", "SHEAGE", "SRUN", "SJUMP", "SOFTBALL", "DJUMP", "ANTE", "BALANCEBEAM", "SSOFTBALL", "SDJUMP", "SANTE", "SBALANCEBEAM", "SHEWE", "SCORE", "[LEVEL]" };
            string[] physicalCaption = new string[23] { "姓名", "班级", "性别", "出生日期", "年龄", "身高(cm)", "10米折返跑(秒)", "立定跳远(cm)", "测试日期", "身高/年龄评分", "评分", "评分", "网球掷远(m)", "双脚持续跳跃(s)", "坐位体前屈(cm)", "走平衡木(s)", "评分", "评分", "评分", "评分", "SHEWE", "SCORE", "[LEVEL]" };

            string medicalItemStr = Function.Join(medicalItems, ",");
            string physicalItemStr = Function.Join(physicalItems, ",");
            StringBuilder reStr = new StringBuilder();
            // Parallel arrays: the score column at each index of checkItems is shown under the
            // ability label at the same index of checkName.
            string[] checkName = { "快速奔跑能力", "双脚弹跳能力", "手臂投掷能力", "腿部协调能力", "身体柔韧性", "身体平衡能力" };
            string[] checkItems = { "SRUN", "SJUMP", "SSOFTBALL", "SDJUMP", "SANTE", "SBALANCEBEAM" };
            string day = "";
            string day1 = "";
            int month = 0;//当前月,用于做春季体检
            // The medical node's DAY is read when it exists, otherwise the fitness node's, so at
            // least one of the two ids must match an FO element or the else branch throws.
            XmlNode medicalNode = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + strMedicalid + "']");
            XmlNode physicalNode = ((XmlDocument)DomDataBase.instance().domDB["PhysicalHis"]).SelectSingleNode("//FO[@ID='" + strPhysicalid + "']");
            if (medicalNode != null)
            {
                // month comes from characters 5 and 6 of DAY; characters "09" there give 9. A DAY
                // shorter than 7 characters, or non-numeric there, throws. A month of 9 or more
                // hides several items and the footnote below.
                day = medicalNode.Attributes["DAY"].Value;
                month = int.Parse(day.Substring(5, 2));
            }
            else
            {
                day1 = physicalNode.Attributes["DAY"].Value;
                int.Parse(day1.Substring(5, 2));
            }

            // Starts with one slot for the single-person case and is replaced by one slot per
            // class below.
            string[] SQLArr = new string[1];
            //如果只有人员ID,则按人员的ID获得人员班级信息，做查询
            if (selMev != "-1")
            {
                //医疗的
                if (strMedicalid != "-1")
                {
                    // A medical id takes precedence even when a fitness id is also set; the
                    // fitness part is then fetched per person inside the read loop.
                    SQLArr[0] = "select " + medicalItemStr + " from MedicalRecord where Medicalid='" + SqlText(strMedicalid) + "' and pid='" + SqlText(selMev) + "'";
                }
                else//体质
                {
                    SQLArr[0] = "select " + physicalItemStr + " from PhysicalRecord where Physicalid='" + SqlText(strPhysicalid) + "' and pid='" + SqlText(selMev) + "'";
                }
            }
            else//按班级
            {
                string[][] classes;
                // A chosen class gives a one-row table. Otherwise GetRecordClasses lists the
                // classes for whichever id is in use, and only the first element of each row is
                // used as the BID value.
                if (selClass != "-1")
                {
                    classes = new string[1][];
                    classes[0] = new string[1];
                    classes[0][0] = selClass;
                }
                else
                {
                    //得到班级列表
                    classes = GetRecordClasses(strMedicalid == "-1" ? strPhysicalid : strMedicalid, 0);
                }
                SQLArr = new string[classes.Length];
                //根据班级列表生成SQL语句
                for (int i = 0; i < classes.Length; i++)
                {
                    if (strMedicalid != "-1")
                    {
                        // Within a class, rows sort by [no], then by whether sex is 男, then by
                        // birth date ascending and age descending.
                        SQLArr[i] = "select " + medicalItemStr + " from MedicalRecord where Medicalid='" + SqlText(strMedicalid) + "' and BID='" + SqlText(classes[i][0]) + "' ORDER BY [no] asc, sex='男' asc,bday asc ,age desc";
                    }
                    else
                    {
                        SQLArr[i] = "select " + physicalItemStr + " from PhysicalRecord where Physicalid='" + SqlText(strPhysicalid) + "' and BID='" + SqlText(classes[i][0]) + "' ORDER BY [no] asc, sex='男' asc,bday asc ,age desc";
                    }
                }
            }
            int reCount = 0;
            // pagenum must parse as an integer; anything else throws here before any query runs.
            int pagenum = int.Parse(strpagenum);
            OleDbDataReader dr = null;
            OleDbDataReader dr2 = null;
            // Any exception in this block stops the report and is passed on to the caller once
            // the readers are closed.
            try
            {
                for (int i = 0; i < SQLArr.Length; i++)
                {
                    string errStr = "";
                    // If ExecuteReader returns null, the while loop is skipped and that query adds
                    // no reports.
                    dr = AccessSQL.ExecuteReader(SQLArr[i], out errStr);
                    
                    
                    while (dr != null && dr.Read())
                    {
                        // pagenum is the number of reports per page. With pagenum 2, a page break
                        // comes before reports 2, 4 and so on, and the other reports after the
                        // first are separated by blank lines. A pagenum of 0 throws on the first
                        // row.
                        reStr.Append((reCount % pagenum == 0 && reCount > 0 ? pagebreakstr : reCount == 0 ? string.Empty : "<br /><br /><br /><br /><br /><br />") + headStr.ToString());
                        // The first four columns of either query fill the heading row, in the same
                        // order in both queries.
                        reStr.Append("<tr><td colspan='2' style='" + behindLineCss + "'>班级：" + dr[0].ToString() + "</td><td colspan='2' style='" + behindLineCss + "'>姓名：" + dr[1].ToString() + "</td><td colspan='2' style='" + behindLineCss + "'>性别：" + dr[2].ToString() + "</td><td colspan='2' style='" + behindLineCss + "'>出生日期：" + dr[3].ToString() + "</td></tr>");
                        #region 医疗体检报表
                        // Medical mode writes the medical grid and an evaluation line, then the
                        // same person's fitness results from a second query.
                        if (strMedicalid != "-1")
                        {
                            reStr.Append("<tr " + medicalCss + "><td colspan='8' style='text-align:left;font-weight: bold; '>体检测评</td>");
                            int pos = 0;
                            string height = "";
                            string weight = "";
                            // Columns from index 4 are laid out four label/value pairs per row.
                            // pos counts cells actually written, not columns read. The loop leaves
                            // by the break at SUBFAT, so later columns are used only by name in
                            // the evaluation line.
                            for (int j = 0; j < dr.FieldCount - 9; j++)
                            {
                                height = dr[6].ToString();
                                weight = dr[8].ToString();
                                // Whenever pos is a multiple of 4, the current row is closed and a
                                // new one opened. The first time, this closes the 体检测评 title row.
                                if (pos % 4 == 0)
                                {
                                    reStr.Append("</tr><tr " + medicalCss + ">");
                                }
                                // BMI is forced into the eighth cell. At pos 7 it writes BMI,
                                // advances pos and decrements j, so the same column is read again
                                // on the next pass. For example, 110 cm and 19 kg give 19 / (1.1 ×
                                // 1.1), about 15.702 after rounding to three places. A blank
                                // height or weight gives 0, and a non-numeric one throws.
                                if (pos == 7)
                                {
                                    float fheight = height == "" ? 0 : float.Parse(height);
                                    float fweight = weight == "" ? 0 : float.Parse(weight);
                                    float bmi = 0;
                                    if ((fheight != 0) && (fweight != 0))
                                    {
                                        bmi = fweight / ((fheight / 100) * (fheight / 100)) * 1000 / 1000;
                                    }
                                    reStr.Append("<td style='text-align:right'>BMI：</td><td style='text-align:left'>" + Math.Round(bmi, 3) + "</td>");
                                    pos++;
                                    j--;
                                    continue;
                                }
                                // SUBFAT is the first column past the grid, so meeting it ends
                                // this person's medical grid.
                                if (medicalItems[j + 4] == "SUBFAT")
                                {
                                    reStr.Append("</tr " + medicalCss + ">");
                                    break;
                                }
                                string val = dr[j + 4].ToString();
                                // Each branch maps stored codes to display text. A result of
                                // &nbsp; or an empty string removes the item from the grid below.
                                if (medicalItems[j + 4] == "EYECHECK")
                                {
                                    val = val == "1" ? "正常" : (val == "2" ? "低常" : (val == "3" ? "弱视" : ""));
                                }
                                else if (medicalItems[j + 4] == "EYECORRECT")
                                {
                                    val = val == "1" ? "矫治" : (val == "2" ? "未矫治" : "");
                                }
                                else if (medicalItems[j + 4] == "CHL")
                                {
                                    // From month 9 on, only a 沙眼 code of 1 is shown. Earlier
                                    // months show (-) for any other recorded value; a blank value
                                    // is dropped in both cases.
                                    if (month >= 9)
                                    {
                                        val = val.Length == 0 ? "&nbsp;" : (val == "1" ? "沙眼" : "&nbsp;");
                                    }
                                    else
                                    {
                                        val = val.Length == 0 ? "&nbsp;" : (val == "1" ? "沙眼" : "（-）");
                                    }
                                }
                                else if (medicalItems[j + 4] == "CHLCORRECT")
                                {
                                    val = val == "1" ? "矫治" : (val == "2" ? "未矫治" : "");
                                }
                                else if (medicalItems[j + 4] == "LIS")
                                {
                                    // Hearing screening is dropped from month 9 on. Otherwise code
                                    // 2 shows 未通过, any other non-empty value shows 通过, and a blank
                                    // value is dropped.
                                    if (month >= 9)
                                    {
                                        val = "&nbsp;";
                                    }
                                    else
                                    {
                                        val = val.Length == 0 ? "&nbsp;" : (val == "2" ? "未通过" : "通过");
                                    }
                                }
                                else if (medicalItems[j + 4] == "LISCHECK")
                                {
                                    if (month >= 9)
                                    {
                                        val = "&nbsp;";
                                    }
                                    else
                                    {
                                        val = val == "1" ? "正常" : (val == "2" ? "有障碍" : "");
                                    }
                                }
                                else if (medicalItems[j + 4] == "LISCORRECT")
                                {
                                    val = val == "1" ? "矫治" : (val == "2" ? "未矫治" : "");
                                }
                                else if (medicalItems[j + 4] == "LEYE" || medicalItems[j + 4] == "REYE")
                                {
                                    // A stored "1" is shown as 1.0; other readings pass through as
                                    // stored.
                                    val = dr[j + 4].ToString().Length == 0 ? "&nbsp;" : (dr[j + 4].ToString() == "1" ? "1.0" : dr[j + 4].ToString());
                                }
                                else if (medicalItems[j + 4] == "HEART" || medicalItems[j + 4] == "SPLEEN" || medicalItems[j + 4] == "LIVER")
                                {
                                    // Heart, spleen and liver are dropped from month 9 on, and
                                    // lung is treated the same way below. Before that, a blank
                                    // lung shows (-), while blank heart, spleen or liver values
                                    // are dropped.
                                    if (month >= 9)
                                    {
                                        val = "&nbsp;";
                                    }
                                    else
                                    {
                                        val = val.Trim().Length == 0 ? "&nbsp;" : val;
                                    }

                                }
                                else if (medicalItems[j + 4] == "LUNG")
                                {
                                    if (month >= 9)
                                    {
                                        val = "&nbsp;";
                                    }
                                    else
                                    {
                                        val = val.Trim().Length == 0 ? "（-）" : val;
                                    }
                                }
                                else if (medicalItems[j + 4] == "TW")
                                {
                                    // A value with no dot after its first character gets ".0", so
                                    // 48 shows as 48.0 and 48.5 is unchanged.
                                    val = val == "" ? "&nbsp;" : (val.IndexOf(".") > 0 ? val : val + ".0");
                                }
                                else
                                {
                                    val = val.Trim().Length == 0 ? "&nbsp;" : val;
                                }
                                // Values that are empty or set to &nbsp; add no cell at all, so
                                // blanked items drop out of the grid instead of leaving a gap. pos
                                // advances only here and at BMI.
                                if (val != "&nbsp;" && val != "")
                                {
                                    reStr.Append("<td style='text-align:right'>" + medicalCaption[j + 4] + "：</td><td style='text-align:left'>" + val + "</td>");
                                    pos++;
                                }
                            }
                            // The evaluation joins only abnormal findings: WFAT unless 正常, REEYE
                            // and REHEMATIN unless (-), INHEWE when 不合格, and MALNU unless 正常.
                            // Blank values add nothing. The leading space means the text is never
                            // empty, so the check below trims it first.
                            string reason = " " + (dr["WFAT"].ToString() != "正常" && dr["WFAT"].ToString().Length != 0
                                        ? "五分法：" + dr["WFAT"].ToString() + "&nbsp;&nbsp;&nbsp;" : string.Empty)
                                        + (dr["REEYE"].ToString() != "（-）" && dr["REEYE"].ToString().Length != 0
                                        ? "视力：" + dr["REEYE"].ToString() + "&nbsp;&nbsp;&nbsp;" : string.Empty)
                                        + (dr["REHEMATIN"].ToString() != "（-）" && dr["REHEMATIN"].ToString().Length != 0
                                        ? "贫血：" + dr["REHEMATIN"].ToString() : "")
                                        + (dr["INHEWE"].ToString().Trim() == "不合格" ? "&nbsp;&nbsp;身高体重增长：不合格" : "") + (dr["MALNU"].ToString().Trim() != "" && dr["MALNU"].ToString().Trim() != "正常" ? "&nbsp;&nbsp;营养状况：" + dr["MALNU"].ToString() : "");
                            if (reason.Trim().Length == 0)
                            {
                                reason = "生长情况：健康";
                            }
                            reStr.Append("<tr " + medicalCss + "><td style='text-align:right;font-weight: bold;'>体检评价：</td><td colspan='7' style='text-align:left;'>" + reason + "</td></tr>");
                            // The footnote with the vision and haemoglobin thresholds is shown
                            // only when month is below 9.
                            if (month < 9)
                            {
                                reStr.Append("<tr " + medicalCss + "><td colspan='8' style='text-align:right;" + beforeLineCss + "'>视力：4岁~≤0.6为低常,5岁~≤0.8为低常；血色素：<110为轻度,<90为中度,<60为重度</td></tr>");
                            }
                            //体质上添加
                            SQLArr[i] = "select " + physicalItemStr + " from PhysicalRecord where Physicalid='" + SqlText(strPhysicalid) + "' and pid='" + SqlText(dr["PID"].ToString()) + "'";
                            // Runs the fitness query just built for the PID column of the current
                            // medical row. If no fitness row comes back, only the section title
                            // row is written.
                            dr2 = AccessSQL.ExecuteReader(SQLArr[i], out errStr);
                            reStr.Append("<tr " + classTestCSS + "><td colspan='8' style='text-align:left;font-weight: bold; '>体质测试评价</td>");
                            if (dr2 != null && dr2.Read())
                            {
                                // Same 16-cell grid as in fitness-only mode: columns 4 to 19, four
                                // label/value pairs per row.
                                for (int k = 0; k < dr2.FieldCount - 7; k++)
                                {
                                    if (k % 4 == 0)
                                    {
                                        reStr.Append("</tr><tr " + classTestCSS + ">");
                                    }
                                    reStr.Append("<td style='text-align:right'>" + physicalCaption[k + 4] + "：</td><td style='text-align:left'>" + (dr2[k + 4].ToString().Length == 0 ? "&nbsp;" : dr2[k + 4].ToString()) + "</td>");
                                }
                                reStr.Append("</tr><tr " + classTestCSS + "><td colspan='8' style='text-align:left;font-weight: bold; '>测试评语</td></tr><tr " + classTestCSS + "><td style='text-align:right'>身高标准体重：</td><td style='text-align:left'>" + dr2["SHEWE"].ToString() + "</td>");
                                // Scores 1 to 5 map to 弱 through 强, and any other value, blank
                                // included, shows &nbsp;. The break at k == 3 puts SHEWE and the
                                // first three abilities on one row and the last three on the next.
                                for (int k = 0; k < 6; k++)
                                {
                                    string valueStr = "&nbsp;";
                                    switch (dr2[checkItems[k]].ToString())
                                    {
                                        case "1":
                                            valueStr = "弱";
                                            break;
                                        case "2":
                                            valueStr = "较弱";
                                            break;
                                        case "3":
                                            valueStr = "一般";
                                            break;
                                        case "4":
                                            valueStr = "较强";
                                            break;
                                        case "5":
                                            valueStr = "强";
                                            break;
                                    }
                                    if (k == 3)
                                    {
                                        reStr.Append("</tr><tr " + classTestCSS + ">");
                                    }
                                    reStr.Append("<td style='text-align:right'>" + checkName[k] + "</td><td style='text-align:left'>" + valueStr + "</td>");
                                }
                                reStr.Append("</tr><tr><td colspan='2' style='text-align:left;font-weight: bold;height:25px; '>本年总分：" + dr2["SCORE"].ToString() + "(" + dr2["LEVEL"].ToString() + ")</td><td colspan='6' style='text-align:right'>总分31分以上为优秀； 28-31分为良好； 20-27分为及格； 20分以下为不及格。</td></tr>");
                            }
                            // Closing dr2 after each person keeps at most one inner reader open
                            // beside dr. Setting it to null stops the finally block from closing
                            // it a second time.
                            if (dr2 != null && !dr2.IsClosed)
                            {
                                dr2.Close();
                                dr2 = null;
                            }
                        }
                        #endregion
                        else//体质
                        {
                            // Fitness-only mode builds the same grid and comments directly from
                            // the outer reader's row.
                            reStr.Append("<tr " + classTestCSS + "><td colspan='8' style='text-align:left;font-weight: bold; '>体质测试评价</td>");
                            for (int k = 0; k < dr.FieldCount - 7; k++)
                            {
                                if (k % 4 == 0)
                                {
                                    reStr.Append("</tr><tr " + classTestCSS + ">");
                                }
                                reStr.Append("<td style='text-align:right'>" + physicalCaption[k + 4] + "：</td><td style='text-align:left'>" + (dr[k + 4].ToString().Length == 0 ? "&nbsp;" : dr[k + 4].ToString()) + "</td>");
                            }
                            reStr.Append("</tr><tr " + classTestCSS + "><td colspan='8' style='text-align:left;font-weight: bold; '>测试评语</td></tr><tr " + classTestCSS + "><td style='text-align:right'>身高标准体重：</td><td style='text-align:left'>" + dr["SHEWE"].ToString() + "</td>");
                            for (int k = 0; k < 6; k++)
                            {
                                //只是测试项变成了评分
                                string valueStr = "&nbsp;";
                                switch (dr[checkItems[k]].ToString())
                                {
                                    case "1":
                                        valueStr = "弱";
                                        break;
                                    case "2":
                                        valueStr = "较弱";
                                        break;
                                    case "3":
                                        valueStr = "一般";
                                        break;
                                    case "4":
                                        valueStr = "较强";
                                        break;
                                    case "5":
                                        valueStr = "强";
                                        break;
                                }
                                if (k == 3)
                                {
                                    reStr.Append("</tr><tr " + classTestCSS + ">");
                                }
                                reStr.Append("<td style='text-align:right'>" + checkName[k] + "：</td><td style='text-align:left'>" + valueStr + "</td>");
                            }
                            // The last row shows SCORE with LEVEL in brackets, next to the legend
                            // for the score bands.
                            reStr.Append("</tr><tr><td colspan='2' style='text-align:left;font-weight: bold; '>本年总分：" + dr["SCORE"].ToString() + "(" + dr["LEVEL"].ToString() + ")</td><td colspan='6' style='text-align:right'>总分31分以上为优秀； 28-31分为良好； 20-27分为及格； 20分以下为不及格。</td></tr>");
                        }
                        // Closes the table and both divs opened by headStr, which ends one report.
                        // reCount then decides the separator before the next one.
                        reStr.Append("</table></div></div>");
                        reCount++;
                    }
                    // Each query's reader is closed before the next class is queried.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                        dr = null;
                    }
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
                if (dr2 != null && !dr2.IsClosed)
                {
                    dr2.Close();
                    dr2 = null;
                }
            }
            return reStr.ToString();
        }

        /// <summary>
        /// Doubles single quotes, so a'b becomes a''b inside the quoted SQL literals built above. A
        /// null value is returned as null, which string concatenation treats as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        
        /// <summary>
        /// 通过选择的日期，自动找到最后的上次体检日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetLastDateByDate(string date)
        {
            // Loads MedicalHis into the DomDataBase cache if it is not there yet.
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            
            // date is split on '-', and the parts go to GetTimeSpan with the two "1" arguments.
            // GetLastRecord then searches MedicalHis with that span, and its string is returned
            // unchanged.
            string[] selectedDate = date.Split('-');
            string[] tTimeSpan = GetTimeSpan("1","1", selectedDate);
            string dateStr = GetLastRecord(tTimeSpan, "MedicalHis");
            return dateStr;
        }
    }

   
}
