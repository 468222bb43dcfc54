/*
 * Builds an HTML recipe table that lists per-person ingredient amounts from a stored recipe
 * record, and writes a given XML string to a file. RecipeReport copies the matching FO record into
 * a private XmlDocument and fills it through GetPantryNodeXml. It lays out a column group for each
 * DAY and a row for each selected meal, and for reportType "1" it adds daily category totals. It
 * then passes the DAY/ME/F nodes to AddFoodtoDom, which caches each food's standard record, scales
 * the nutrient children through CaculateNutrition and tags nodes with CreateAttribute.
 * BuildRecipeNutritions reads the same document only after that enrichment, and GetSchoolInfo
 * supplies the title text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Alritia.AppFrame;
using Alritia.Sylenex;

using static Alritia.Sylenex.js2cFunctions;
namespace Alritia.Sylenex
{
    /// <summary>
    /// 存放老版本导出食谱使用到的一些方法
    /// </summary>
    public static partial class AlritiaOldEkang
    {
        /// <summary>
        /// 生成带量食谱
        /// </summary>
        /// <param name="reportType">编制类型 1单素材食谱；0多素材食谱</param>
        /// <param name="strID">档口的编号</param>
        /// <param name="CNO">食谱的编号</param>
        /// <param name="strStartDay">开始日期</param>
        /// <param name="isExport">是否是导出食谱</param>
        /// <returns></returns>
        public static string RecipeReport(string reportType, string strID, string CNO, string strStartDay, string isExport, string notPrintNutrition)
        {
            // The record is looked up first by its start date in SD, and only records whose IS is
            // "1" are considered.
            XmlNode xn = CSRuleEx.loadXml(strID).SelectSingleNode("//FO[@SD='" + strStartDay + "' and @IS='1']");
            string notalist = "";
            //如果没有按开始日期去找到  再按食谱的规范编号去找 
            if (xn == null)
            {
                // Falls back to the CNO code with the same IS filter; if neither lookup matches,
                // the caller gets an empty string and no report.
                xn = CSRuleEx.loadXml(strID).SelectSingleNode("//FO[@CNO='" + CNO + "' and @IS='1']");
                if (xn == null)
                    return "";
            }

            string sMonday, sRecipeDate;
            XmlDocument xdoc;
            XmlNode selNode;
            int[] iSelMeal;

            string sDay = strStartDay;

            //计算食谱的结束时间
            DateTime dte = DateTime.Parse(strStartDay);
            // CI is treated as the number of days, so the end date is the start plus CI minus one.
            // A CI of 7 gives an end date six days after the start.
            dte = dte.AddDays((int.Parse(xn.Attributes["CI"].Value) - 1));
            sMonday = dte.ToString("yyyy-MM-dd");
            // The range text is used in the first header row and passed to BuildRecipeNutritions.
            sRecipeDate = strStartDay + " ～ " + sMonday + "&nbsp;&nbsp;";

            xdoc = new XmlDocument();
            // The FO element is imported without children, so only its attributes are copied. The
            // content comes from GetPantryNodeXml, and xdoc becomes the document that every later
            // XPath sum and AddFoodtoDom works on.
            selNode = xdoc.ImportNode(xn, false);
            xdoc.AppendChild(selNode);

            selNode.InnerXml = GetPantryNodeXml(xn.Attributes["ID"].Value, strID);
            // iSelMeal is read by meal position 0 to 5, which matches ME IDs 1 to 6; a non-zero
            // entry means that meal gets a row.
            iSelMeal = SelectDistinctMeal(selNode);
            sDay = strStartDay;

            // When there are no days there is nothing to lay out, and this early return also keeps
            // the per-day width division below from dividing by zero.
            XmlNodeList selDate = selNode.SelectNodes("//DAY");
            if (selDate.Count == 0)
            {
                return "";
            }

            StringBuilder sbHead = new StringBuilder();
            StringBuilder sbRecipeNutrition = new StringBuilder();
            StringBuilder sbAllowance = new StringBuilder("[['100px','&nbsp;'],");
            StringBuilder sbLstFood = new StringBuilder();
            StringBuilder sbEndReport = new StringBuilder("<tr>");//最后那一行


            XmlNodeList selEatTime = CSRuleEx.loadXml("Category").SelectNodes("FK/KI[@ID='shiwu']/FO");
            // Labels follow ME ID order, so index j is meal ID j+1; even indexes are main meals
            // and odd indexes are snacks.
            string[] A_sEatTime = new string[] { "早<br/>餐", "加餐", "午<br/>餐", "午点", "晚<br/>餐", "晚点" }; //餐类
            StringBuilder[] sbFood = new StringBuilder[] { new StringBuilder(), new StringBuilder(), new StringBuilder(), new StringBuilder(), new StringBuilder(), new StringBuilder() };

            string[] A_sWeekDay = new string[] { "星期一", "星期二", "星期三", "星期四", "星期五", "星期六", "星期日" };//星期

            // iWidth is the 30 px label column that is subtracted from the usable length before
            // the per-day width is computed.
            int iWidth = 30;//单元格默认厚度  用来计算用料的长度用到
            int iWidthMax = 0;//设定报表的用料所占厚度(修改此数可以调整用料长度)
            // iBdj and iWcj are the height weights of a main meal and of a snack; together they
            // share 80% of the table height.
            const int iBdj = 5; //早点厚度
            const int iWcj = 1; //晚点厚度
            const int page_width = 96;//每个像素的长度



            //自定义导出食谱尺寸
            string[] customize = new string[] { "21", "29.7" };
            // page_width is 96 px per inch, so dividing by 2.54 gives px per cm and dividing by
            // 25.4 gives px per mm.
            int iMyRepHeight = Convert.ToInt32(page_width / 2.54 * 21 - 10 * (page_width / 25.4));

            int iMyLstHeight = 0;
            if (customize.Length > 0)
            {
                // 21 cm is 793.70 px; minus 20 mm (75.59 px) this floors to 718. The 29.7 cm below
                // gives 1046, and that becomes iMyLstHeight.
                iMyRepHeight =
                    Convert.ToInt32(Math.Floor(page_width / 2.54 * Convert.ToDouble(customize[0]) - 20 * (page_width / 25.4)));
                iMyLstHeight =
                    Convert.ToInt32(Math.Floor(page_width / 2.54 * Convert.ToDouble(customize[1]) - 20 * (page_width / 25.4)));
            }

            bool isAutoHeight = true;
            // The height is fixed at 980 whatever was computed; because isAutoHeight is true, the
            // final tables use "auto" anyway.
            iMyRepHeight = 980;

            string sHeadFont = "font-size:12pt", sJcjlFont = "font-size:12pt";


            int iSeri = 0, tmpSeri;
            for (int i = 0; i < selDate.Count; i++)
            {
                tmpSeri = selDate[i].SelectNodes("ME/F").Count;
                if (tmpSeri > iSeri)
                {
                    iSeri = tmpSeri;
                }
                int tmpWidth = 0;
                // Gives each day a height weight: every main meal present adds 5 and every snack
                // adds 1, and the heaviest day sets iWidthMax. A day with all six meals scores
                // 5+1+5+1+5+1 = 18.
                for (int j = 0; j < 6; j++)
                {
                    XmlNode nodeCaichi = selDate[i].SelectSingleNode("ME[@ID='" + (j + 1) + "']");
                    if (nodeCaichi != null)
                    {
                        if (j % 2 == 0)
                        {
                            tmpWidth += iBdj;

                        }
                        else
                        {
                            tmpWidth += iWcj;
                        }
                    }

                }

                if (tmpWidth > iWidthMax)
                {
                    iWidthMax = tmpWidth;
                }
            }
            // Splits 80% by weight. With a maximum of 18, one unit is 4.44, so main-meal rows get
            // 22.2% and snack rows 4.4%; F0 prints these as 22% and 4%.
            double iBdjWidth = 80d / iWidthMax;
            double[] iEatWidth = new double[] { iBdjWidth * iBdj, iBdjWidth * iWcj, iBdjWidth * iBdj, iBdjWidth * iWcj, iBdjWidth * iBdj, iBdjWidth * iWcj };

            // The usable length minus the label column and 1 px per day is shared evenly with
            // integer truncation. Seven days give (1046 - 30 - 7) / 7 = 144 px.
            int eveWidth = (iMyLstHeight - iWidth - selDate.Count) / selDate.Count;



            string iBaoLeft = eveWidth + "px;";
            // These are fixed fractions of the day width for the ingredient-name cell, the amount
            // cell and the footer "食谱" cell; at 144 px they are 53, 27 and 62 px.
            string iCur20left = (0.37 * eveWidth).ToString("F0") + "px;" + "overflow: hidden;";
            string cur20left = (0.19 * eveWidth).ToString("F0") + "px;" + "overflow: hidden;";
            string sec15left = (0.43 * eveWidth).ToString("F0") + "px;" + "overflow: hidden;";
            string sRemberstr = "";
            try
            {
                int Fontsize = 18;
                // The colspan covers the label column plus three cells per day, which is 3n+1;
                // seven days give 22.
                sbHead.Append("<tr><td colspan='" + (selDate.Count + (selDate.Count * 2 + 1)) + "' style='border-bottom:solid 1px black; border-left:none;border-right:none;border-top:none;text-align:right;'>" + sRecipeDate + "</td></tr>");

                sbHead.Append("<tr><td rowspan='2' style='width:30px;border:solid 1px black;border-left:solid 2px black;'>&nbsp;</td>");


                for (int i = 0; i < selDate.Count; i++)
                {
                    // The weekday label comes from position i and not from the date, so the first
                    // column is always 星期一. An eighth DAY would raise IndexOutOfRangeException,
                    // which the catch below shows in a message box.
                    string sWeekDate = A_sWeekDay[i];
                    sbHead.Append("<td id='tdrecipeH" + (i) + "' colspan='3' style='width:" + iBaoLeft + "text-align:center;border:solid 1px black;border-bottom:solid 0px black;" + (i == (selDate.Count - 1) ? "border-right:solid 3px black;" : "") + sHeadFont + "; font-weight:bold;'>" + sWeekDate + "</td>");
                    sbEndReport.Append("<td style='" + sHeadFont + ";border:solid 1px black;width:" + sec15left + "'>食谱</td><td colspan='2' style='" + sHeadFont + ";border:solid 1px black;border-left:solid 0px black;" + (i == (selDate.Count - 1) ? "border-right:solid 3px black;" : "") + "'>带量/人(克)</td>");


                    sDay = Function.GetDateByStr(sDay).AddDays(1).ToString("yyyy-MM-dd");
                    int foodnoderecipeCount = 0;
                    for (int j = 0; j < iSelMeal.Length; j++)
                    {
                        // DAY and ME are matched by their ID attributes (i+1 and j+1). DAY IDs
                        // therefore have to run 1..n in document order for the columns to line up
                        // with the weekday headers.
                        XmlNode nodeCaichi = selNode.SelectSingleNode("//DAY[@ID='" + (i + 1) + "']/ME[@ID='" + (j + 1) + "']");
                        // Each meal row is opened only once, while the first day is laid out;
                        // later days append their cells to the same row builder.
                        if (i == 0 && iSelMeal[j] != 0)
                        {
                            switch (j)
                            {
                                // In the reportType "0" layout, snack labels do not wrap and are
                                // not recorded in sRemberstr. In every other layout they fall
                                // through to default like main meals.
                                case 1:
                                case 3:
                                case 5:
                                    if (reportType == "0")
                                    {
                                        // Inside this branch reportType is "0", so the height test
                                        // is false and a height percentage is always written.
                                        sbFood[j].Append(@"<tr><td style='text-align:center;white-space:nowrap;border:solid 1px black;border-left:solid 2px black;" + sHeadFont + "; font-weight:bold;" + (reportType == "1" && isExport != "1" ? "" : "height:" + iEatWidth[j].ToString("F0") + "%;") + "'>" + A_sEatTime[j] + "</td>");
                                        break;
                                    }
                                    goto default;

                                default:
                                    // The height percentage is left out only for a reportType "1"
                                    // report that is not being exported.
                                    sbFood[j].Append(@"<tr><td style='text-align:center;vertical-align:middle;border:solid 1px black;border-left:solid 2px black;" + sHeadFont + "; font-weight:bold;" + (reportType == "1" && isExport != "1" ? "" : "height:" + iEatWidth[j].ToString("F0") + "%;") + "'>" + A_sEatTime[j] + "</td>");
                                    // Collects meal names without line breaks, each followed by
                                    // "@" (for example 早餐@午餐@), for BuildRecipeNutritions.
                                    sRemberstr += A_sEatTime[j].Replace("<br/>", "") + "@";
                                    break;
                            }

                        }
                        // A selected meal that is missing on this day still gets blank cells, so
                        // the cells of later days stay under the right headers.
                        if (nodeCaichi == null && iSelMeal[j] > 0)
                        {
                            sbFood[j].Append(
                                "<td style='border:solid 1px black;vertical-align:top;'" +
                                (reportType == "0" && isExport == "1" ? "colspan='2'" : "") + ">&nbsp;</td>");
                            sbFood[j].Append("<td style='width:" + iCur20left + ";border:solid 1px black;border-right:none;text-align:left;vertical-align:top;'>&nbsp;</td><td style='width:" + cur20left + ";border:solid 1px black;border-left:none;text-align:left;vertical-align:top;'>&nbsp;</td>");
                        }
                        else if (nodeCaichi != null)
                        {
                            XmlNodeList nodeFoodnode = nodeCaichi.SelectNodes("F");
                            // The dish-name cell is left open here; dish names are appended and
                            // the cell is closed only after GetSubFood succeeds, or in the catch.
                            sbFood[j].Append("<td style='width:" + iBaoLeft + "border:solid 1px black;text-align:" + (reportType == "1" ? "left;vertical-align:top;" : "center;vertical-align:middle;padding:0 0 0 0;") + "" + (reportType == "0" && i == selDate.Count - 1 ? "border-right:solid 2px black;'" : "'") + (reportType == "0" && isExport == "1" ? "colspan='2'" : "") + ">");

                            int count = nodeFoodnode.Count;
                            foodnoderecipeCount += count;//用来计算每天的食谱个数

                            for (int k = 0; k < count; k++)
                            {
                                if (nodeFoodnode[k].Attributes["NA"] != null)
                                {
                                    int tmpcount = nodeFoodnode[k].ChildNodes.Count;
                                    // An F with several children gets 18 px per child plus 1, so
                                    // three children give 55 px; one child or none gets no fixed
                                    // height.
                                    string height = tmpcount <= 1 ? "" : "height:" + (Fontsize * tmpcount + 1) + "px;";
                                    sbFood[j].Append("<div style='border:solid 0px black;" + height + "" + (reportType == "1" ? "margin-bottom:0px; " : "font-weight:bolder;font-family: 黑体;margin-top:3px;margin-bottom:0px;white-space:nowrap;") + "width:100%;" + sHeadFont + "'>" + nodeFoodnode[k].Attributes["NA"].Value + "</div>");

                                }
                            }
                            if (count == 0) { sbFood[j].Append("&nbsp;"); }


                            try
                            {
                                // GetSubFood returns two strings split by Sp.s5 into name pieces
                                // and right-aligned amount pieces. These are paired by position,
                                // so rightvalue needs at least as many segments as leftvalue or
                                // the catch takes over.
                                string[] colvalue = GetSubFood(nodeFoodnode, sJcjlFont);
                                string[] leftvalue = colvalue[0].Split(new string[] { Alritia.AppFrame.Sp.s5 }, StringSplitOptions.None);
                                string[] rightvalue = colvalue[1].Split(new string[] { Alritia.AppFrame.Sp.s5 }, StringSplitOptions.None);
                                StringBuilder leftSb = new StringBuilder("<td style='width:" + iCur20left + "vertical-align:top;text-align:left;border:solid 1px black;border-left:solid 0px black;border-right:solid 0px black;" + sHeadFont + "'><div style='overflow:hidden;'>");
                                StringBuilder rightSb = new StringBuilder("<td style='width:" + cur20left + "vertical-align:top;text-align:right;border:solid 1px black;border-left:none;" + (i == (selDate.Count - 1) ? "border-right:solid 3px black;" : "") + "" + sHeadFont + "'><div style='overflow:hidden;'>");
                                // An empty first segment is taken to mean no ingredients, and both
                                // columns get a blank.
                                if (leftvalue[0] == string.Empty)
                                {
                                    leftSb.Append("&nbsp;");
                                    rightSb.Append("&nbsp;");
                                }
                                else
                                {
                                    for (int k = 0; k < leftvalue.Length; k++)
                                    {
                                        leftSb.Append(leftvalue[k]);
                                        rightSb.Append(rightvalue[k]);
                                    }

                                }

                                // The "</td>" is appended only after both columns are built, so an
                                // exception in the loops leaves the name cell open for the catch
                                // to close.
                                sbFood[j].Append("</td>");


                                leftSb.Append("</div></td>");
                                rightSb.Append("</div></td>");
                                sbFood[j].Append(leftSb.ToString() + rightSb.ToString());
                            }
                            catch (Exception)
                            {
                                // Produces the same three-cell shape as the success path, but with
                                // blank ingredient and amount cells.
                                sbFood[j].Append("</td><td style='width:" + iCur20left + "vertical-align:top;text-align:left;border:solid 1px black;border-left:solid 0px black;border-right:solid 0px black;" + sHeadFont + "'>&nbsp;</td><td style='width:" + cur20left + "vertical-align:top;text-align:right;border:solid 1px black;border-left:none;" + (i == (selDate.Count - 1) ? "border-right:solid 3px black;" : "") + sHeadFont + "'>&nbsp;</td>");
                            }

                            // Only the last day closes the meal row, because every day appends to
                            // the same row builder.
                            if (i == selDate.Count - 1)
                            {
                                sbFood[j].Append("</tr>");

                            }

                        }

                    }
                    #region 计算每天的营养值


                    // Daily category totals are built only for reportType "1".
                    if (reportType == "1")
                    {
                        //计算当天的营养素
                        string[] TmpPrint = new string[] { "谷类及糕点", "奶类", "豆类及豆制品", "蛋类", "蔬菜类", "糖类", "水果类", "肝类", "肉类及肉制品", "鱼虾类", "油脂类", "菌藻类", "鲜奶酸奶", "豆浆豆奶" };
                        // There are 14 categories and they are printed two per row below, so the
                        // list length has to stay even.
                        double[] colvalue = new double[TmpPrint.Length];

                        for (int index = 0; index < TmpPrint.Length; index++)
                        {
                            XmlNodeList nodelist = CSRuleEx.loadXml("Category").SelectNodes("FK/KI[@ID='shiwu']/FO[@SP='" + TmpPrint[index] + "']");
                            if (nodelist.Count > 0)
                            {

                                // colhash removes duplicate CY values, so a CY listed under
                                // several Category entries of the same group is summed only once.
                                Hashtable colhash = new Hashtable();
                                for (int j = 0; j < nodelist.Count; j++)
                                {
                                    if (colhash[nodelist[j].Attributes["CY"].Value] == null)
                                    {
                                        colhash.Add(nodelist[j].Attributes["CY"].Value, nodelist[j].Attributes["CY"].Value);
                                        if (TmpPrint[index] == "豆类及豆制品")
                                        {
                                            // Liquid soy drinks are left out of the bean group;
                                            // these are names containing 豆浆, 豆奶 or 豆汁 but not 粉.
                                            // They are counted under 豆浆豆奶 instead.
                                            colvalue[index] += Function.Sum(xdoc, "sum(//FO/DAY[@ID='" + selDate[i].Attributes["ID"].Value + @"']/ME/F/MB[not((contains(@NA, '豆浆') or contains(@NA, '豆奶') or contains(@NA, '豆汁')) and not(contains(@NA, '粉'))) and @CY='" + nodelist[j].Attributes["CY"].Value + @"']/@WE)");
                                        }
                                        else if (TmpPrint[index] == "奶类")
                                        {
                                            // Liquid milks named 鲜奶, 酸奶, 牛乳, 牛奶, 人乳 or 学生奶 are
                                            // left out of 奶类 unless they are powders, and are
                                            // counted under 鲜奶酸奶.
                                            colvalue[index] += Function.Sum(xdoc, "sum(//FO/DAY[@ID='" + selDate[i].Attributes["ID"].Value + @"']/ME/F/MB[not((contains(@NA, '鲜奶') or contains(@NA, '酸奶') or contains(@NA, '牛乳') or contains(@NA, '牛奶') or contains(@NA, '人乳') or contains(@NA, '学生奶')) and not(contains(@NA, '粉'))) and @CY='" + nodelist[j].Attributes["CY"].Value + @"']/@WE)");
                                        }
                                        else
                                        {
                                            // Sums WE over every MB of this day whose CY matches
                                            // the category entry.
                                            colvalue[index] += Function.Sum(xdoc, "sum(//FO/DAY[@ID='" + selDate[i].Attributes["ID"].Value + @"']/ME/F/MB[@CY='" + nodelist[j].Attributes["CY"].Value + @"']/@WE)");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A name with no Category entries is computed only for these two
                                // groups, by name and fixed CY values; any other such group stays
                                // 0.
                                if (TmpPrint[index] == "豆浆豆奶")
                                {
                                    colvalue[index] += Function.Sum(xdoc, "sum(//FO/DAY[@ID='" + selDate[i].Attributes["ID"].Value + @"']/ME/F/MB[(contains(@NA, '豆浆') or contains(@NA, '豆奶') or contains(@NA, '豆汁')) and not(contains(@NA, '粉')) and (@CY='豆制品' or @CY='干豆类')]/@WE)");
                                }
                                else if (TmpPrint[index] == "鲜奶酸奶")
                                {
                                    colvalue[index] += Function.Sum(xdoc, "sum(//FO/DAY[@ID='" + selDate[i].Attributes["ID"].Value + @"']/ME/F/MB[(contains(@NA, '鲜奶') or contains(@NA, '酸奶') or contains(@NA, '牛乳') or contains(@NA, '牛奶') or contains(@NA, '人乳') or contains(@NA, '学生奶')) and (@CY='奶类制品' or @CY='奶类及其制品' or @CY='鲜奶')]/@WE)");
                                }
                            }
                        }
                        // The first day opens the totals row with its label cell; later days add
                        // one cell each.
                        if (i == 0)
                        {
                            sbRecipeNutrition.Append(@"<tr id='trDayCount'><td style='text-align:center;vertical-align:middle;width:5px;height:120px;border:solid 1px black;border-left:solid 2px black;" + sHeadFont + "; font-weight:bold;'>日人均总带量</td>");
                        }
                        sbRecipeNutrition.Append("<td style='text-align:left;border:solid 1px black;" + (i == (selDate.Count - 1) ? "border-right:solid 3px black;" : "") + "" + sHeadFont + ";' colspan='3'><table style='width:100%' cellpadding='1' cellspacing='0'>");
                        // Writes two categories per inner row, giving seven rows for the 14 names;
                        // 奶类 is displayed as 奶制品.
                        for (int index = 0; index < colvalue.Length; index += 2)
                        {
                            sbRecipeNutrition.Append("<tr><td style='width:35%;white-space:nowrap'><div style='text-align:left;'>" + (TmpPrint[index] == "奶类" ? "奶制品" : TmpPrint[index]) + "&nbsp;</div></td><td style='width:15%;white-space:nowrap'><div style='text-align:right;'>&nbsp;" + colvalue[index].ToString("F2") + "&nbsp;</div></td><td style='width:30%;white-space:nowrap'><div style='text-align:left;'>" + (TmpPrint[index + 1] == "奶类" ? "奶制品" : TmpPrint[index + 1]) + "</div></td><td><div style='text-align:right;white-space:nowrap'>&nbsp;" + colvalue[index + 1].ToString("F2") + "</div></td></tr>");
                        }
                        sbRecipeNutrition.Append("</table></td>");
                    }
                    #endregion




                }

                // Enriches selNode in place: each MB gets scaled nutrient children plus RN and CY
                // before BuildRecipeNutritions reads the document. The daily totals above ran
                // earlier, so they used the CY and WE values from GetPantryNodeXml.
                AddFoodtoDom(selNode.SelectNodes("DAY/ME/F"));



                //营养素的报表


                notalist = notPrintNutrition == "1" ? string.Empty : "<div style='font-size:14pt;margin-left:20px;'>"
+ BuildRecipeNutritions(selNode, strID, sRecipeDate, sRemberstr)
+ "<br /><div style='width:50%; text-align:left;font-size:14pt;float:left;'>&nbsp;六、存在问题和改进意见</div></div>";




                // Closes the weekday row, appends the "食谱" and "带量/人(克)" row, and closes that row
                // as well.
                sbHead.Append("</tr>" + sbEndReport.ToString());
                sbRecipeNutrition.Append("</tr>");
                sbHead.Append("</tr>");
                // Meal rows are merged in fixed order from breakfast to the evening snack,
                // whatever order the days were written in.
                for (int i = 1; i < sbFood.Length; i++)
                {
                    sbFood[0].Append(sbFood[i]);
                }
            }
            catch (Exception ex)
            {
                // An error is only shown; the method still returns whatever HTML was built up to
                // that point.
                MessageBox.Show(ex.ToString());
            }


            // The outer table drops width:100% for a reportType "1" report with more than five
            // days, and the title is the school text followed by 带量食谱.
            StringBuilder httbulider1 = new StringBuilder("<table style='height : " + (isAutoHeight ? "auto" : iMyRepHeight + "px") + @";text-align: center;" + (reportType == "1" && selDate.Count > 5 ? "" : "width:100%;") + "' border='0' ><tr><td><div style='" + ReportHeadFontStyle + @"width:100%;text-align:center;border:0px 0px 0px 0px;' >" + GetSchoolInfo() + @"带量食谱 </div></td></tr><tr style='height:" + (isAutoHeight ? "auto" : (iMyRepHeight * 0.95).ToString("F0") + "px") + @";'><td style='width:100%;vertical-align:top;height: 100%'>");
            // The inner table stretches to full width only for a reportType "0" report that is not
            // being exported.
            httbulider1.Append((@"<table id='tabrecipeReport' cellpadding='3' cellspacing='0' style='text-align: center;border-bottom:solid 1px black;" + (reportType == "1" || isExport == "1" ? "" : "width:100%;") + "height:" + (isAutoHeight ? "auto" : (iMyRepHeight * 0.95).ToString("F0") + "px") + @";' >" + sbHead.ToString() + sbFood[0].ToString() + sbRecipeNutrition.ToString() + "</table></td></tr></table>" + notalist + ""));

            return httbulider1.ToString();

        }

        /// <summary>
        /// 生成365自定义份额表的xml
        /// </summary>
        /// <param name="strfolder"></param>
        /// <param name="strcjxml"></param>
        /// <param name="xmlname"></param>
        /// <returns></returns>
        public static string createfyeqxml(string strfolder, string strcjxml, string xmlname)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the string is
            // parsed.
            xmlDoc.XmlResolver = null;
            StringBuilder sbxml = new StringBuilder();
            // The declaration is prepended, so strcjxml must not carry one of its own; a second
            // declaration or malformed content makes LoadXml throw before any folder or file is
            // created.
            sbxml.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sbxml.Append(strcjxml);
            xmlDoc.LoadXml(sbxml.ToString());
            string path = strfolder;
            // CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            XmlWriterSettings xs = new XmlWriterSettings();
            xs.Indent = true;
            // The file is named xmlname plus ".xml" inside strfolder and replaces any existing
            // file; success returns "1" and failures throw.
            using (XmlWriter writer = XmlWriter.Create(path + "\\" + xmlname + ".xml", xs))
            {
                xmlDoc.Save(writer);
            }
            return "1";
        }

        /// <summary>
        /// 获取学校名称
        /// </summary>
        /// <returns></returns>
        public static string GetSchoolInfo()
        {

            // Both nodes have to exist, because a missing one makes the InnerText access throw.
            // The result is the name followed by the city with no separator.
            XmlNode nodeName = Alritia.AppFrame.CSRuleEx.loadXml("School", false).SelectSingleNode("//Name");
            XmlNode nodeCity = Alritia.AppFrame.CSRuleEx.loadXml("School", false).SelectSingleNode("//City");
            return nodeName.InnerText + nodeCity.InnerText;
        }


        /// <summary>
        /// 给食谱中的菜肴加入食物
        /// </summary>
        /// <param name="selDoms"></param>
        public static XmlNodeList AddFoodtoDom(XmlNodeList selDoms)
        {
            // dic caches one cloned standard record per food ID for this call only, so an ID used
            // many times is looked up once.
            Dictionary<string, FoodObject> dic = new Dictionary<string, FoodObject>();
            string nofoodlist = ""; //没有找到食物的食品数组
            try
            {


                for (int i = 0; i < selDoms.Count; i++)
                {
                    try
                    {
                        string Aid = selDoms[i].Attributes["ID"].Value;
                        // The first two ID characters are mapped by GetIDFromPrefix to a source
                        // name ([0]) and a type code ([1], where "1" means a plain food). An ID
                        // shorter than two characters throws, and the per-item catch logs it.
                        string fPre = Aid.Substring(0, 2);
                        string[] reault = GetIDFromPrefix(fPre);
                        if (reault[1] == "1")//食物
                        {


                            // For a plain food only the first MB child is scaled; if there is
                            // none, CaculateNutrition throws and the item is logged.
                            XmlNode xnMF = selDoms[i].SelectSingleNode("MB"); //食谱=>食物
                            if (!dic.ContainsKey(Aid))
                            {
                                //食品 只是为 了找食品的分量
                                XmlNode xnStandard = CSRuleEx.loadXml(reault[0], Aid.Substring(0, 1) == "S" ? true : false).SelectSingleNode("//FO[@ID='" + Aid + "']");
                                if (xnStandard == null)
                                {
                                    nofoodlist += "" + reault[0] + "中不存在“" + selDoms[i].Attributes["NA"].Value + "”(" + Aid + ")的食物;";
                                    // Skipping here also skips the FTY and LOCK attributes for
                                    // this F.
                                    continue;
                                }
                                FoodObject foodObj = new FoodObject();
                                // The deep copy is reused for every later occurrence of the same
                                // ID in this call.
                                foodObj.FoodNode = xnStandard.CloneNode(true);

                                dic.Add(Aid, foodObj);

                            }
                            //计算未知营养素的值
                            CaculateNutrition(xnMF, dic[Aid].FoodNode, 1);

                            //增加属性 RN, CY
                            CreateAttribute(xnMF, "RN", dic[Aid].FoodNode.Attributes["RN"].Value);
                            // A standard record without RN or CY throws here, and the catch below
                            // logs the whole F as failed.
                            CreateAttribute(xnMF, "CY", dic[Aid].FoodNode.Attributes["CY"].Value);
                        }
                        else //菜肴
                        {
                            // For a dish, each MB ingredient is looked up by its own ID prefix,
                            // not by the dish's prefix.
                            XmlNodeList xnlCYFoodsCaichi = selDoms[i].SelectNodes("MB"); //菜谱=>菜肴=>食物，食品

                            // j holds the ingredient count, which is read once before the loop.
                            for (int j = xnlCYFoodsCaichi.Count, k = 0; k < j; k++)
                            {
                                string BaoId = xnlCYFoodsCaichi[k].Attributes["ID"].Value;

                                if (!dic.ContainsKey(BaoId))
                                {
                                    string[] BaoAid = GetIDFromPrefix(BaoId.Substring(0, 2));
                                    XmlNode xnStandard = CSRuleEx.loadXml(BaoAid[0], (BaoId.Substring(0, 1) == "S" ? true : false)).SelectSingleNode("//FO[@ID='" + BaoId + "']");
                                    if (xnStandard != null)
                                    {
                                        FoodObject foodObj = new FoodObject();
                                        foodObj.FoodNode = xnStandard.CloneNode(true);

                                        dic.Add(BaoId, foodObj);
                                    }
                                    else
                                    {
                                        nofoodlist += "菜肴“" + selDoms[i].Attributes["NA"].Value + "”对应的食物“" + xnlCYFoodsCaichi[k].Attributes["NA"].Value + "”(" + BaoId + ")在" + BaoAid[0] + "中不存在；";
                                        // Only this ingredient is skipped; the remaining
                                        // ingredients are still scaled and the dish still gets FTY
                                        // and LOCK.
                                        continue;
                                    }
                                }

                                CaculateNutrition(xnlCYFoodsCaichi[k], dic[BaoId].FoodNode, 1);
                                CreateAttribute(xnlCYFoodsCaichi[k], "RN", dic[BaoId].FoodNode.Attributes["RN"].Value);
                                CreateAttribute(xnlCYFoodsCaichi[k], "CY", dic[BaoId].FoodNode.Attributes["CY"].Value);
                            }
                        }


                        // FTY stores the type code from the prefix and LOCK is reset to "0". Both
                        // are set after the scaling, even if some ingredients were missing.
                        CreateAttribute(selDoms[i], "FTY", reault[1]);
                        CreateAttribute(selDoms[i], "LOCK", "0");
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded with the F's 1-based position, and the loop
                        // moves on to the next F.
                        nofoodlist += "第" + (i + 1) + "个菜肴处理失败：" + ex.Message + ";";
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (!string.IsNullOrEmpty(nofoodlist))
                {
                    // All missing foods and failures are written as a single log entry under
                    // "unfood".
                    Function.writeLog("AddFoodtoDom", nofoodlist, "unfood");
                }
                dic = null;
            }

            return selDoms;
        }

        /// <summary>
        /// 创建节点属性
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="attributeName">属性名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static XmlAttribute CreateAttribute(XmlNode node, string attributeName, string value)
        {
            try
            {
                // The attribute is created in the node's own document. SetNamedItem replaces an
                // attribute of the same name, so repeated calls overwrite RN, CY, FTY or LOCK; any
                // exception returns null.
                XmlDocument doc = node.OwnerDocument;
                XmlAttribute attr = null;
                attr = doc.CreateAttribute(attributeName);
                attr.Value = value;
                node.Attributes.SetNamedItem(attr);
                return attr;
            }
            catch (Exception ex) { string str = ex.Message; return null; }
        }


        /// <summary>
        /// 计算未知营养素
        /// </summary>
        /// <param name="xnSelNode"></param>
        /// <param name="xnStandard"></param>
        /// <param name="isaddEP"></param>
        /// <returns></returns>
        public static void CaculateNutrition(XmlNode xnSelNode, XmlNode xnStandard, int isaddEP)
        {
            XmlNodeList xnlStandard = xnStandard.ChildNodes;
            int l = xnlStandard.Count;

            // The selected node must carry WE; its absence throws here.
            double dChooseWeight = Function.DoubleParse(xnSelNode.Attributes["WE"].Value);

            // Standard values are taken as per 100 units when the record has no WE.
            double dStandardWeight = xnStandard.Attributes["WE"] == null ? 100 : Function.DoubleParse(xnStandard.Attributes["WE"].Value);

            double d = 0;
            // Only when isaddEP is 1 is the edible-portion percentage EP applied.
            if (isaddEP == 1)
            {
                // When the cached record has no EP, the source record is loaded again; a missing or
                // empty EP there counts as 100%.
                if (xnStandard.Attributes["EP"] == null || xnStandard.Attributes["EP"].Value.Length == 0)
                {
                    string r = xnStandard.Attributes["ID"].Value;
                    string p = r.Substring(0, 2);
                    string[] resarr = GetIDFromPrefix(p);
                    XmlNode xsection = CSRuleEx.loadXml(resarr[0], r.Substring(0, 1) == "S" ? true : false).SelectSingleNode("//FO[@ID='" + r + "']");
                    if (xsection == null)
                    { return; }
                    double dpro = double.Parse(xsection.Attributes["EP"] == null || xsection.Attributes["EP"].Value.Length == 0 ? "100" : xsection.Attributes["EP"].Value);
                    // A chosen 50 with EP 80 and a standard WE of 100 gives d = 50 × 80 / 100 /
                    // 100 = 0.4.
                    d = dChooseWeight * dpro / 100 / dStandardWeight;
                }
                else
                {
                    d = dChooseWeight * double.Parse(xnStandard.Attributes["EP"].Value) / 100 / dStandardWeight;
                }
            }
            else
            {
                // Without EP, 50 against a standard WE of 100 gives d = 0.5.
                d = dChooseWeight / dStandardWeight;
            }

            XmlDocument xnDocument = xnSelNode.OwnerDocument;


            //清空当前节点的所有子节点

            xnSelNode.InnerXml = "";

            for (int i = 0; i < l; i++)
            {
                string t = xnlStandard[i].InnerText;
                // An empty standard value counts as 0.
                double dStanValue = t == "" ? 0 : Function.DoubleParse(t);

                // Each standard child is imported deeply into this document, and its text is
                // replaced by the scaled value with four decimals; 20 × 0.4 gives "8.0000".
                XmlNode nChooseNode = xnDocument.ImportNode(xnlStandard[i], true);
                nChooseNode.InnerText = (dStanValue * d).ToString("F4");
                xnSelNode.AppendChild(nChooseNode);
            }
        }
    }
}
