/*
 * Builds HTML fragments that report nutrient content for a weekly menu held as an XML document
 * under the "tempPantry1" key of DomDataBase. BuildDish shows one dish against its meal and day
 * and breaks it down by ingredient. BuildNutritions compares a meal's or a whole day's intake with
 * standards, shows each meal's share of the day's energy and, for a single meal, lists conflicting
 * food pairs from the "FoodConquer" document, which is loaded on first use. Both walk the nutrient
 * list in WeekPantry.xnNutrition and total each nutrient with an XPath sum over the ingredient
 * elements at FO/DAY/ME/F/MB. Each CAL row gets a following kilojoule row scaled by KAL2KJ;
 * GetIntakeStyle and JsStringContent are helpers for building rows.
 */
using System;
using System.Xml;
using System.Collections;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Alritia.Sylenex;

using Microsoft.Office.Interop.Excel;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 构造菜品详细
        /// </summary>
        /// <param name="d">天</param>
        /// <param name="meal">餐次</param>
        /// <param name="dishid">菜品代码</param>
        /// <returns></returns>
        public static string BuildDish(string d, string meal, string dishid)
        {
            // d is a 1-based day number counted from WeekPantry.strSD, so day 3 becomes the start
            // date plus two days, written as yyyy-MM-dd to match the DAY ID attribute. These
            // parses run before the try, so a malformed start date or day number throws to the
            // caller instead of yielding an empty string.
            DateTime dt = DateTime.Parse(WeekPantry.strSD);
            DateTime dtD = dt.AddDays(int.Parse(d) - 1);
            d = dtD.ToString("yyyy-MM-dd");
            // A dish is an F element under ME (meal) under DAY; if no dish matches the three IDs,
            // no markup is produced at all.
            XmlNode xnDish = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).SelectSingleNode("//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(meal) + "]/F[@ID=" + XPathLiteral(dishid) + "]");
            if (xnDish == null) return string.Empty;

            //字符串变长写到html中可能会显示不完，特将中间1个换到2行。
            string strStyle = "width:80px";
            // Any exception from here on, for example a missing NA, C or WE attribute or an
            // ingredient without a nutrient element, makes the whole result an empty string.
            try
            {
                string strDishName = WebUtility.HtmlEncode(xnDish.Attributes["NA"].Value);
                XmlNodeList xnlNutrition = WeekPantry.xnNutrition.ChildNodes;
                XmlNodeList xnlFood = xnDish.SelectNodes("MB");
                // Sizes the ingredient table at 80px for each ingredient plus two extra columns
                // plus 20px; with 3 ingredients it is (3+2)*80+20 = 420px.
                int iTableWidth = (xnlFood.Count + 2) * 80 + 20;
                // The first table has one row per nutrient with columns for the dish, the meal
                // total, the dish's share of the meal, the day total and the meal's share of the
                // day.
                StringBuilder strRet = new StringBuilder("<div style='width:600px;overflow:auto;height:460px;text-align:left'>" +
                    "<table border='0' cellpadding='2' cellspacing='0' class='helptab' style='width:500px;'>" +
                    "<tr><td style='width:100px;'>&nbsp;</td><td style='" + strStyle + "'>" + strDishName + "</td><td style='" + strStyle + "'>本餐含量</td>" +
                    "<td style='" + strStyle + "'>菜肴占<br />本餐(%)</td><td style='" + strStyle + "'>全天含量</td><td style='" + strStyle + "'>本餐占<br />全天(%)</td></tr>");
                StringBuilder strFoodInfo = new StringBuilder("<table border='0' cellpadding='2' cellspacing='0' class='helptab' style='width:" +
                    iTableWidth + "px;'><tr><td style='width:100px;'>&nbsp;</td><td style='" + strStyle + "'>" + strDishName + "</td>");
                // The weight row starts with the dish's C attribute and then gets one WE cell per
                // ingredient in the loop below, in the same order as the name header cells.
                StringBuilder strWeight = new StringBuilder("<tr><td>用量(克)</td><td style='text-align:right;'>" + WebUtility.HtmlEncode(xnDish.Attributes["C"].Value) + "</td>");
                for (int i = 0; i < xnlFood.Count; i++)
                {
                    strFoodInfo.Append("<td style='" + strStyle + ";white-space:nowrap;'>" + WebUtility.HtmlEncode(xnlFood[i].Attributes["NA"].Value) + "</td>");
                    strWeight.Append("<td style='text-align:right;'>" + WebUtility.HtmlEncode(xnlFood[i].Attributes["WE"].Value) + "</td>");
                }
                // Closes the header row of the ingredient table and then appends the completed
                // weight row under it.
                strFoodInfo.Append("</tr>" + strWeight.ToString() + "</tr>");

                // Each child of the nutrient list is matched by its element name against
                // same-named elements inside every MB ingredient.
                for (int i = 0; i < xnlNutrition.Count; i++)
                {
                    strRet.Append("<tr><td>" + WebUtility.HtmlEncode(xnlNutrition[i].Attributes["NA"].Value) + "(" + WebUtility.HtmlEncode(xnlNutrition[i].Attributes["U1"].Value) + ")</td>");
                    // The three sums narrow from this dish, to every dish in the same meal, to
                    // every meal of the day.
                    double dDishNutrition = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(meal) + "]/F[@ID=" + XPathLiteral(dishid) + "]/MB/" + xnlNutrition[i].Name + ")");
                    double dMealNutrition = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(meal) + "]/F/MB/" + xnlNutrition[i].Name + ")");
                    // A zero divisor is replaced by 1 so the share shows 0 instead of NaN or
                    // infinity; a dish with 120 inside a meal total of 400 shows 30.0.
                    double MealPercent = dDishNutrition / (dMealNutrition == 0 ? 1 : dMealNutrition) * 100;
                    double dDayNutrition = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME/F/MB/" + xnlNutrition[i].Name + ")");
                    double DayPercent = dMealNutrition / (dDayNutrition == 0 ? 1 : dDayNutrition) * 100;
                    strRet.Append("<td style='text-align:right;" + strStyle + "'>" + dDishNutrition.ToString("F3") + "</td>" +
                        "<td style='text-align:right;'>" + dMealNutrition.ToString("F3") + "</td>" +
                        "<td style='text-align:right;'>" + MealPercent.ToString("F1") + "</td>" +
                        "<td style='text-align:right;'>" + dDayNutrition.ToString("F3") + "</td>" +
                        "<td style='text-align:right;'>" + DayPercent.ToString("F1") + "</td></tr>");
                    //修改 添加了“能量（千焦）”
                    if (xnlNutrition[i].Name == "CAL")
                    {
                        // The kilojoule row reuses the kilocalorie percentages, since scaling both
                        // sides of a ratio by KAL2KJ leaves it unchanged.
                        strRet.Append("<tr><td>能量(千焦)</td><td style='text-align:right;" + strStyle + "'>" + (dDishNutrition * KAL2KJ).ToString("F3") + "</td>" +
                            "<td style='text-align:right;'>" + (dMealNutrition * KAL2KJ).ToString("F3") + "</td>" +
                            "<td style='text-align:right;'>" + MealPercent.ToString("F1") + "</td>" +
                            "<td style='text-align:right;'>" + (dDayNutrition * KAL2KJ).ToString("F3") + "</td>" +
                            "<td style='text-align:right;'>" + DayPercent.ToString("F1") + "</td></tr>");
                    }

                    // Starts this nutrient's row in the ingredient table with the dish total; the
                    // per-ingredient cells follow in the inner loop.
                    strFoodInfo.Append("<tr><td>" + WebUtility.HtmlEncode(xnlNutrition[i].Attributes["NA"].Value) + "(" + WebUtility.HtmlEncode(xnlNutrition[i].Attributes["U1"].Value) + ")</td>" +
                        "<td style='text-align:right;'>" + dDishNutrition.ToString("F3") + "</td>");
                    //修改 添加了“能量（千焦）”
                    StringBuilder strNutrition_T = new StringBuilder("<tr><td>能量(千焦)</td><td style='text-align:right;'>" + (dDishNutrition * KAL2KJ).ToString("F3") + "</td>");
                    // The kilojoule row is started for every nutrient but only filled and appended
                    // when the nutrient is CAL.
                    for (int j = 0; j < xnlFood.Count; j++)
                    {
                        // Ingredient values are shown as their stored text, not reformatted; an
                        // ingredient missing this element throws and falls into the catch.
                        strFoodInfo.Append("<td style='text-align:right;'>" + WebUtility.HtmlEncode(xnlFood[j].SelectSingleNode(xnlNutrition[i].Name).InnerText) + "</td>");
                        //修改 添加了“能量（千焦）”
                        if (xnlNutrition[i].Name == "CAL")
                        {
                            // Only the CAL value is parsed as a number, because it has to be
                            // multiplied; a non-numeric CAL text also ends in the catch.
                            strNutrition_T.Append("<td style='text-align:right;'>" + (double.Parse(xnlFood[j].SelectSingleNode(xnlNutrition[i].Name).InnerText) * KAL2KJ).ToString("F3") + "</td>");
                        }
                    }
                    strFoodInfo.Append("</tr>");
                    if (xnlNutrition[i].Name == "CAL")
                    {
                        strFoodInfo.Append(strNutrition_T.ToString() + "</tr>");
                    }
                }
                // The two tables are placed one after the other inside the scrolling div.
                strRet.Append("</table><br />" + strFoodInfo.ToString() + "</table></div>");

                return strRet.ToString();
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 营养摄入量颜色区域
        /// </summary>
        /// <param name="dStandard"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public static string GetIntakeStyle(double dStandard, double rate)
        {
            // A zero standard wins over any rate, which also covers the infinite or NaN rate from
            // dividing by zero. Otherwise above 120 gives "tdExcessive", below 80 gives "tdLack",
            // and 80 to 120 inclusive gives no class, so 125 is excessive and 100 is unstyled.
            string strStyle = "";
            if (dStandard == 0)//营养素标准不存在,审核不过
            {
                strStyle = "";
            }
            else if (rate > 120.00)//过量
            {
                strStyle = "tdExcessive";
            }
            else if (rate < 80.00)//缺乏
            {
                strStyle = "tdLack";
            }

            return strStyle;
        }

        /// <summary>
        /// 营养摄入量
        /// </summary>
        /// <param name="d"></param>
        /// <param name="meal">‘’ everyday  or xx meal</param>
        /// <returns></returns>
        public static string BuildNutritions(string d, string meal, string strmeals)
        {
            // Unlike BuildDish, d is used here directly as the DAY ID, and an empty meal means the
            // whole day.
            XmlNodeList xnlChilds = WeekPantry.xnNutrition.ChildNodes;
            double[] dB = new double[xnlChilds.Count];
            string strWhere = "";
            string[] strMeals;
            // Meal names and WeekPantry.arrMealsStruct are indexed by meal ID minus one, so meal
            // "3" reads slot 2.
            string[] strMealStandard = GetStandardMeal("1");
            // With a meal given, every sum is limited to that ME element; otherwise it covers all
            // meals of the day and the energy table lists meal IDs 1 to 6.
            if (meal.Length > 0)
            {
                strWhere = "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(meal) + "]/F/MB/";
                strMeals = new string[] { meal };
            }
            else
            {
                strWhere = "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME/F/MB/";
                strMeals = new string[] { "1", "2", "3", "4", "5", "6" };
            }

            StringBuilder strRet = new StringBuilder("<div>营养素摄入量表<br />" +
                "<table border='0' cellpadding='2' cellspacing='0' class='helptab' style='width:350px'>" +
                "<tr><td style='width:25%'>&nbsp;</td><td style='width:25%'>实际</td><td style='width:25%'>标准</td><td style='width:25%'>比率（%）</td></tr>");

            //餐次热量比
            double[] dMealsRate = GetMealsRate(WeekPantry.xnPantry);

            string strStyle = "";

            //计算多日标准营养素
            double dTempCrowdBodyLevel = strmeals != "" ? getCBBL(strmeals, (WeekPantry.strCrowdId == "") ? "Updefault" : WeekPantry.strCrowdId) : 1;

            StringBuilder strUserTemp = new StringBuilder();

            //获取检审效果设置
            string strTestUserTempAssert = GetSoftType();

            // The standards JSON is parsed once before the loop and is only read when the review
            // setting is "1".
            string strNutritionStand = getNutrition();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            object[] objStand = (object[])serializer.DeserializeObject(strNutritionStand);

            for (int i = 0; i < xnlChilds.Count; i++)
            {
                // dB keeps one total per nutrient in list order, which the FAT branch depends on
                // to read an earlier entry.
                dB[i] = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], strWhere + xnlChilds[i].Name + ")");
                string strStandard = xnlChilds[i].SelectSingleNode("STANDARD").InnerText;
                // For a single meal, the daily standard is scaled by that meal's share of the
                // day's energy; a standard of 2000 with a rate of 0.3 becomes "600.00".
                if (strStandard.Length > 0 && meal.Length > 0)
                {
                    string[] strRM = WeekPantry.arrMealsStruct[int.Parse(strMeals[0]) - 1].Split('～');
                    strStandard = (dMealsRate[int.Parse(strMeals[0]) - 1] * double.Parse(strStandard)).ToString("F2");
                }

                // The crowd factor is applied after the meal scaling, and each step rounds the
                // text to two decimals.
                if (strmeals != "" && strStandard.Length > 0)
                {
                    strStandard = (dTempCrowdBodyLevel * double.Parse(strStandard)).ToString("F2");
                }

                // A nutrient without a standard shows only its actual amount, with blank standard
                // and ratio cells and no colour class.
                if (strStandard.Length == 0)
                {
                    strRet.Append("<tr><td><label style='cursor:hand' ondblclick=parent.parent.parent.SortTree('" + JsStringContent(xnlChilds[i].Name) + "','" + JsStringContent(d) + "','" + JsStringContent(meal) + "');" +
                        "parent.myHelp.clearAll(); >" + WebUtility.HtmlEncode(xnlChilds[i].Attributes["NA"].Value) + "(" + WebUtility.HtmlEncode(xnlChilds[i].Attributes["U1"].Value) + ")</label></td><td>" + dB[i].ToString("F2") +
                        "</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                    //修改 添加了“能量（千焦）”
                    if (xnlChilds[i].Name == "CAL")
                    {
                        strRet.Append("<tr><td><label style='cursor:hand' ondblclick=parent.parent.parent.SortTree('" + JsStringContent(xnlChilds[i].Name) + "','" + JsStringContent(d) + "','" + JsStringContent(meal) + "');" +
    "parent.myHelp.clearAll(); >能量(千焦)</label></td><td>" + (dB[i] * KAL2KJ).ToString("F2") +
    "</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                    }
                    continue;
                }
                else
                {
                    // FAT replaces its gram total with a percentage of the total held two slots
                    // earlier in the nutrient list, so FAT must be at least third in the list. The
                    // actual column then shows this percentage rather than grams, and a zero
                    // divisor is treated as 1.
                    if (xnlChilds[i].Name == "FAT")
                    {
                        //修改 g脂肪产生的能量转换k脂肪产生的能量 1g=9kcal
                        dB[i] = dB[i] * FAT2KAL / (dB[i - 2] == 0 ? 1 : dB[i - 2]) * 100;
                    }
                    double dStandard = double.Parse(strStandard);
                    // The rate is actual over standard in percent; 45 against a standard of 60
                    // gives 75, which GetIntakeStyle marks as lacking.
                    double rate = dB[i] / dStandard * 100;

                    strStyle = GetIntakeStyle(dStandard, rate);

                    //检审效果
                    if (strTestUserTempAssert == "1")
                    {
                        // Review text from getNutritionStand is collected per nutrient and shown
                        // below the table and legend.
                        strUserTemp.Append(getNutritionStand(xnlChilds[i].Name, rate.ToString("F2"), objStand));
                    }

                    // Values placed in the unquoted ondblclick handler go through JsStringContent,
                    // so spaces, quotes and angle brackets are written as escapes and cannot end
                    // the JavaScript string or the attribute.
                    strRet.Append("<tr class='" + strStyle + "'><td><label style='cursor:hand' ondblclick=parent.parent.parent.SortTree('" + JsStringContent(xnlChilds[i].Name) + "','" + JsStringContent(d) + "','" + JsStringContent(meal) + "');" +
                        "parent.myHelp.clearAll(); >" + WebUtility.HtmlEncode(xnlChilds[i].Attributes["NA"].Value) + "(" + WebUtility.HtmlEncode(xnlChilds[i].Attributes["U1"].Value) + ")</label></td>" +
                        "<td class='" + strStyle + "'>" + dB[i].ToString("F2") + "</td><td>" + dStandard.ToString("F2") + "</td><td>" + (dStandard == 0 ? "&nbsp;" : rate.ToString("F2")) +
                        "</td></tr>");
                    //修改 添加了“能量（千焦）”
                    if (xnlChilds[i].Name == "CAL")
                    {
                        strRet.Append("<tr class='" + strStyle + "'><td><label style='cursor:hand' ondblclick=parent.parent.parent.SortTree('" + JsStringContent(xnlChilds[i].Name) + "','" + JsStringContent(d) + "','" + JsStringContent(meal) + "');" +
"parent.myHelp.clearAll(); >能量(千焦)</label></td><td class='" + strStyle + "'>" + (dB[i] * KAL2KJ).ToString("F2") + "</td><td>" + (dStandard * KAL2KJ).ToString("F2") + "</td><td>" + (dStandard == 0 ? "&nbsp;" : rate.ToString("F2")) +
"</td></tr>");
                    }
                }
            }
            // After the intake table and legend, a second table lists each meal's energy in
            // kilocalories and kilojoules.
            strRet.Append("</table><br />" + WeekPantry.legend + "<div style='text-align:left;'>" + strUserTemp.ToString() + "</div>" +
                "<br />各餐热量及占全天热量的百分比<br />" +
                "<table border='0' cellpadding='2' cellspacing='0' class='helptab' style='width:300px'>" +
                "<tr><td style='width:20%'>&nbsp;</td><td style='width:20%'>单位</td><td style='width:40%' colspan = 2>实际</td><td style='width:20%'>标准%</td></tr>");

            // This is always the whole day's energy, even when a single meal is selected, so each
            // meal's percentage is measured against the full day.
            double dKcals = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME/F/MB/CAL)");

            //计算全天标准热量
            double dCalStandard = 1;
            double dmeal1 = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID='1']/F/MB/CAL)");
            if (dmeal1 == 0)
            {
                dCalStandard -= 0.27;
            }
            double dmeal3 = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID='3']/F/MB/CAL)");
            if (dmeal3 == 0)
            {
                dCalStandard -= 0.35;
            }
            double dmeal5 = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID='5']/F/MB/CAL)");
            if (dmeal5 == 0)
            {
                dCalStandard -= 0.25;
            }

            double dKcalsall = 0.0;
            for (int i = 0; i < strMeals.Length; i++)
            {
                double dk = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], "sum(//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(strMeals[i]) + "]/F/MB/CAL)");
                // A meal's percentage is its energy over the day's, scaled by dCalStandard; 600 of
                // 1500 with a factor of 0.75 shows 30.00, and a day with no energy shows a blank
                // cell.
                strRet.Append("<tr><td rowspan = 2>" + WebUtility.HtmlEncode(strMealStandard[int.Parse(strMeals[i]) - 1]) + "</td><td>千卡</td><td>" + dk.ToString("F2") + "</td><td rowspan = 2>" +
                    (dKcals == 0 ? "&nbsp;" : (dk / dKcals * dCalStandard * 100).ToString("F2")) + "</td>");
                // When several meals are listed, a meal named 早餐 gets a standard cell spanning
                // four rows, covering its own two rows and the two of the next meal. A meal named
                // 加餐 gets no standard cell. Any other meal, or a single selected meal, gets a cell
                // spanning its own two rows.
                if (strMeals.Length > 1)
                {
                    if (strMealStandard[int.Parse(strMeals[i]) - 1] == "早餐")
                    {
                        strRet.Append("<td rowspan = 4>" + WebUtility.HtmlEncode(WeekPantry.arrMealsStruct[int.Parse(strMeals[i]) - 1]) + "</td></tr>");
                    }
                    else if (strMealStandard[int.Parse(strMeals[i]) - 1] == "加餐")
                    {
                        strRet.Append("</tr>");
                    }
                    else
                    {
                        strRet.Append("<td rowspan = 2>" + WebUtility.HtmlEncode(WeekPantry.arrMealsStruct[int.Parse(strMeals[i]) - 1]) + "</td></tr>");
                    }
                }
                else
                {
                    strRet.Append("<td rowspan = 2>" + WebUtility.HtmlEncode(WeekPantry.arrMealsStruct[int.Parse(strMeals[i]) - 1]) + "</td></tr>");
                }
                // Each meal takes two rows, kilocalories then kilojoules; the rowspan cells above
                // cover the second row.
                strRet.Append("<tr><td>千焦</td><td>" + (dk * KAL2KJ).ToString("F2") + "</td></tr>");

                dKcalsall += dk;
            }
            // dKcalsall adds up only the meals in strMeals, so with one meal selected the 全天 row
            // equals that meal's energy.
            strRet.Append("<tr><td rowspan = 2>全天</td><td>千卡</td><td>" + dKcalsall.ToString("F2") + "</td><td rowspan = 2>&nbsp;</td></tr>");
            strRet.Append("<tr><td>千焦</td><td style='text-align:left;'>" + (dKcalsall * KAL2KJ).ToString("F2") + "</tr>");
            strRet.Append("</table>");
            StringBuilder strDiffFoodInfo = new StringBuilder("<br />相克食物分析<br />" +
                "<table border='0' cellpadding='2' cellspacing='0' class='helptab' style='width:380px'>" +
                "<tr><td style='width:10%'>相克食物1</td><td style='width:10%'>相克食物2</td><td>相克原因</td></tr>");
            // The conflicting food table is built only for a single meal.
            if (meal.Length > 0)
            {
                XmlNode xmnPartry = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).SelectSingleNode("//FO/DAY[@ID=" + XPathLiteral(d) + "]/ME[@ID=" + XPathLiteral(meal) + "]");
                // The keys are copied into an array so the pairs can be walked by index; the names
                // compared are the table's values, not its keys.
                Hashtable ht = GetDiffFoodCount(xmnPartry, "F/MB", "RN");
                string[] strCounts = new string[ht.Count];
                int ii = 0;
                foreach (DictionaryEntry dictItem in ht)
                {
                    strCounts[ii] = (string)dictItem.Key;
                    ii++;
                }

                // Each unordered pair is checked once (i < j), so 4 distinct entries give 6
                // lookups.
                for (int i = 0; i < ht.Count - 1; i++)
                {
                    string str1 = (string)ht[strCounts[i]];
                    for (int j = i + 1; j < ht.Count; j++)
                    {
                        string str2 = (string)ht[strCounts[j]];
                        // The FoodConquer document is loaded only the first time it is needed and
                        // then reused from DomDataBase.
                        if (DomDataBase.instance().domDB["FoodConquer"] == null)
                        {
                            LoadXmlDom("FoodConquer");
                        }
                        // A rule matches when its NA1 and NA2 are substrings of the two names in
                        // either order, so the arbitrary Hashtable order does not change which
                        // pairs are found.
                        XmlNode xnDiff = ((XmlNode)DomDataBase.instance().domDB["FoodConquer"]).SelectSingleNode("//FO[contains(" + XPathLiteral(str1) + ",@NA1) and contains(" + XPathLiteral(str2) + ",@NA2)]|" +
                            "//FO[contains(" + XPathLiteral(str2) + ",@NA1) and contains(" + XPathLiteral(str1) + ",@NA2)]");
                        if (xnDiff != null)
                        {
                            strDiffFoodInfo.Append("<tr><td>" + WebUtility.HtmlEncode(xnDiff.Attributes["NA1"].Value) + "</td><td>" + WebUtility.HtmlEncode(xnDiff.Attributes["NA2"].Value) + "</td><td>" + WebUtility.HtmlEncode(xnDiff.Attributes["RE"].Value) + "</td></tr>");
                        }
                    }
                }//end for

                strRet.Append(strDiffFoodInfo.ToString());

            }
            strRet.Append("</div>");

            return strRet.ToString();
        }


        private static string JsStringContent(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }
    }
}
