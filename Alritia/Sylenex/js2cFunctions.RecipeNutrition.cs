/*
 * Builds one HTML nutrition report from a week's pantry node for a given crowd. The week is copied
 * into its own document, and each food item is refilled from its food or dish definition. XPath
 * sums over that copy then feed five sections: average intake per food category, nutrient intake
 * against reference values, energy from fat and protein, protein sources, and the per-meal energy
 * structure for each day. A grade is raised as checks fall short and is returned through pj, while
 * nutrient remarks are appended to strAppraise. Shared XML documents come from the DomDataBase
 * cache and are loaded when their key is absent.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Text;
using System.Collections;
using Alritia.Util;
using Excel = Microsoft.Office.Interop.Excel;
using Alritia.Sylenex;
using System.Data.SQLite;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 处理客户端向服务端发起请求的业务逻辑
    /// </summary>
    public static partial class js2cFunctions
    {
           /// <summary>
           /// Returns the five report sections concatenated in order. pj always receives one of the
           /// three grade texts. strAppraise is appended to, never cleared, so anything the caller
           /// already put there stays in front of the new remarks.
           /// </summary>
           public static string BuildRecipeNutritions(XmlNode weekPantry2, string strCrowdId, string date, string strMeals, ref StringBuilder strAppraise, ref string pj)
           {
               XmlDocument doc = new XmlDocument();
               // ImportNode makes a deep copy owned by a fresh document, so rewriting item
               // contents below leaves the caller's node untouched. Because the copy is the
               // document root, absolute paths such as //FO and //FO/DAY see only this week.
               XmlNode node = doc.ImportNode(weekPantry2, true);
               doc.AppendChild(node);
               string crowdId = strCrowdId;
               string id = node.Attributes["ID"].Value;
               // Every food item of the week, across all days, meals and dishes; the refill loop
               // below works on this list.
               XmlNodeList foodNodeList = node.SelectNodes("DAY/ME/F/MB");
               if (DomDataBase.instance().domDB["crowd"] == null)
               {
                   LoadXmlDom("crowd");
               }
               if (DomDataBase.instance().domDB["Category"] == null)
               {
                   LoadXmlDom("Category");
               }
               // The crowd document must contain an FO with this ID; crowdNode is dereferenced
               // later for its ID and its MEBL child without a null check.
               XmlNode crowdNode = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(strCrowdId) + "]");
               // iMealsNum starts as the CI attribute and loses one for every child of the week
               // node that has no children. It ends up as the number of non-empty days. For
               // example, CI=5 with one empty day gives 4. Section one, the protein sources and
               // the energy-structure average divide by this value.
               int iMealsNum = int.Parse(node.Attributes["CI"].Value);
               int iCountNum = node.ChildNodes.Count;
               for (int d = 0; d < iCountNum; d++)
               {
                   if (!node.ChildNodes[d].HasChildNodes)
                   {
                       iMealsNum--;
                   }
               }
               for (int m = 0; m < foodNodeList.Count; m++)
               {
                   // Items whose ID GetFoodorDish cannot resolve keep their original content and
                   // category.
                   string foodId = foodNodeList[m].Attributes["ID"].Value;
                   XmlNode foodFromClient = GetFoodorDish(foodId);
                   if (foodFromClient != null)
                   {
                       // InnerXml replaces only the item's children and keeps its own attributes,
                       // such as ID and WE. The later sums over MB/CAL, MB/PRO and the other
                       // nutrient children therefore read the looked-up definition. CY is then
                       // copied over so the category filters below match the definition's
                       // category.
                       foodNodeList[m].InnerXml = foodFromClient.InnerXml;
                       SetAttribute(foodNodeList[m], "CY", foodFromClient.Attributes["CY"].Value);
                       CaculateNutrition(foodNodeList[m], foodFromClient, 1);
                   }
               }             
               // The date is attribute-encoded because it is placed inside an input's value
               // attribute.
               StringBuilder result = new StringBuilder("<div style='margin-left:5px;margin-top:20px;text-align:left;'><p style='page-break-before:always;'>" +
                     "<div style='text-align:right;width:100%;'><input type='text' style='text-align:right;width:40%;border:0px 0px 0px 0px;' value='&nbsp;&nbsp;&nbsp;&nbsp;" +
                     HttpUtility.HtmlAttributeEncode(date) + "' /></div>" +
               "<div style='text-align:left;font-size:14pt;'>一.平均每人进食量：<br />" +
               "<table cellpadding='3' class='sgridreporttable' style='width: 95%;'><thead><tr>" +
               "<th style='width:110px;'>食物<br />类别</th>");
               // Header cells go into result and quantity cells into bottomResult in the same
               // loop, so the two rows stay column-aligned.
               StringBuilder bottomResult = new StringBuilder("<tr>" +
               "<td >数量<br />（克）</td>");
               // Records the names already emitted, so an empty or repeated entry in the name list
               // never produces a second column.
               Hashtable htCaculated = new Hashtable();
               // Names carry <br /> only for display. It is stripped before the names are used as
               // FX keys in the Category document.
               String[] RecipeNutritionDivideNames = new string[] { "细粮", "杂粮", "糕点", "干豆类", "豆制品", "蔬菜<br />总量", "绿橙菜", "水果", "乳类", "鲜奶<br />酸奶", "豆浆<br />豆奶", "蛋类", "肉类", "肝", "鱼", "糖", "食油", "调味品", "菌藻类", "干果" };
               foreach (string strName in RecipeNutritionDivideNames)
               {
                   if (strName != "" && htCaculated[strName] == null)
                   {
                       double iWeight = 0;
                       // For category-based columns the predicate is built as "[ " followed by "
                       // @CY='x' or" for each Category match. The trailing "or" is then cut off
                       // and "]" is added. For example, matches A and B give "[  @CY='A' or
                       // @CY='B' ]".
                       string xpath = "[ ";
                       htCaculated.Add(strName, 0);
                       result.Append("<th style='width:65px;height:20px;'>" + strName + "</th>");
                       // Two columns use fixed predicates instead of a Category lookup.
                       if (strName == "豆浆<br />豆奶")
                       {
                           // Soy drinks are matched by name (containing 豆浆, 豆奶 or 豆汁, but not 粉)
                           // and must also sit in the 豆制品 or 干豆类 category.
                           xpath = "[(contains(@NA, '豆浆') or contains(@NA, '豆奶') or contains(@NA, '豆汁')) and not(contains(@NA, '粉')) and (@CY='豆制品' or @CY='干豆类')]";
                       }
                       else if (strName == "绿橙菜")
                       {
                           // Picks vegetable items whose CARO value times 100, divided by the item
                           // weight WE, exceeds 1000.
                           xpath = "[CARO[text()]*100 div @WE>1000 and @CY='蔬菜类']";
                       }
                       else
                       {
                           XmlNodeList chooseResults;
                           if (strName == "鲜奶<br />酸奶")
                           {
                               // This column looks up the category group 鲜奶 rather than the
                               // stripped column name.
                               chooseResults = ((XmlDocument)DomDataBase.instance().domDB["Category"]).SelectNodes("//FO[@FX='鲜奶']");
                           }
                           else
                           {
                               chooseResults = ((XmlDocument)DomDataBase.instance().domDB["Category"]).SelectNodes("//FO[@FX='" + strName.Replace("<br />", String.Empty) + "']");
                           }
                           for (int i = 0; i < chooseResults.Count; i++)
                           {
                               xpath = xpath + " @CY='" + chooseResults[i].Attributes["CY"].Value + "' or";
                           }
                           // With no Category match, xpath is still "[ ". Cutting two characters
                           // leaves "", and appending gives "]", which has length 1. The length
                           // test below then writes an empty cell instead of querying.
                           xpath = xpath.Substring(0, xpath.Length - 2) + "]";
                       }
                       if (xpath.Length > 2)
                       {
                           // Wraps the predicate into a sum of WE over the matching items of this
                           // week.
                           xpath = ("sum(//FO[@ID=" + XPathLiteral(id) + "]/DAY/ME/F/MB" + xpath + "/@WE)");
                           // Average grams per non-empty day for this category.
                           iWeight = Function.Sum(doc, xpath) / iMealsNum;
                           
                           // NaN is the only double that fails both comparisons, so this branch
                           // turns a NaN result, such as 0 divided by 0, into 0 before it is
                           // formatted.
                           if (iWeight > 0 || iWeight <= 0)
                           {
                           }
                           else
                           {
                               iWeight = 0;
                           }
                           bottomResult.Append("<td style='height:20px;'>" + iWeight.ToString("F2") + "</td>");
                       }
                       else
                       {
                           bottomResult.Append("<td>&nbsp;</td>");
                       }
                   }
               }
               result.Append("</tr></thead>" + bottomResult.ToString() + "</tr></table></div>");
               // Each cached document is loaded only when its key is missing from DomDataBase.
               // crowdId and strCrowdId hold the same value.
               if (DomDataBase.instance().domDB[crowdId] == null)
               {
                   LoadXmlDom(crowdId);
               }
               if (DomDataBase.instance().domDB["Category"] == null)
               {
                   LoadXmlDom("Category");
               }
               if (DomDataBase.instance().domDB[strCrowdId] == null)
               {
                   LoadXmlDom(strCrowdId);
               }
               if (DomDataBase.instance().domDB["Nutrition"] == null)
               {
                   LoadXmlDom("Nutrition");
               }
               if (DomDataBase.instance().domDB["NumberOfMeal"] == null)
               {
                   LoadXmlDom("NumberOfMeal");
               }
               // The order of these codes fixes the index used by iUsedMax, noArray and the
               // section three and four formulas: 0 is CAL, 1 is PRO and 2 is FAT.
               string[] NutritionBodys = new string[] { "CAL", "PRO", "FAT", "VA2", "VA", "CARO", "VB1", "VB2", "VC", "CA", "ZN", "FE" };
               // Reference intakes, indexed in parallel with NutritionBodys; they are compared
               // against the averages below.
               double[] iUsedMax = GetIntake(strCrowdId, node.Attributes["SD"].Value, NutritionBodys, true, strMeals);
               XmlNode crowdXmlData = CreateDRIs("2", "1:1");
               StringBuilder result10 = new StringBuilder("<br /><br /><div style='text-align:left;font-size:14pt;margin-top:20px;'>二.营养素摄入量：（要求日托儿童每人每日各种营养素摄入量占DRIs（平均参考摄入量）的75%以上，混合托占80%以上，全托占90%以上）<br />" +
               "<table class='sgridreporttable' style='width:95%' cellpadding='3'><thead><tr><th rowspan=2 style='width:140px'>&nbsp;</th><th colspan=2 >热量</th>");
               double[] drisArray = new double[12];
               StringBuilder crowdjson = new StringBuilder("");

               double[] noArray = new double[12];
               // Each nutrient gets a two-row header cell named by its NA attribute. CAL is
               // skipped because the fixed 热量 header already spans its kcal and kJ columns.
               for (int k = 0; k < NutritionBodys.Length; k++)
               {
                   string key = crowdXmlData.SelectSingleNode(NutritionBodys[k]).Attributes["NA"].Value;
                   string value = GetStandardLevel(crowdXmlData.SelectSingleNode(NutritionBodys[k]));
                   drisArray[k] = Function.DoubleParse(value == "" ? "0" : value);
                   if (k != 0)
                       result10.Append("<th style='width:65px' rowspan=2>" + key + "</th>");
               }

               result10.Append("</tr><tr><th style='width:75px'>（千卡）</th><th style='width:75px'>（千焦）</th></tr></thead>");
               StringBuilder td1 = new StringBuilder("<tr>" +
               "<td>平均每人每日</td>");
               StringBuilder td2 = new StringBuilder("<tr><td>平均参考摄入量</td>");
               StringBuilder td3 = new StringBuilder("<tr><td>比较%</td>");
               // Unlike iMealsNum, this is the raw CI count, including empty days. It divides the
               // nutrient totals below and bounds the weekday columns in section five.
               int iMealsCount = int.Parse(node.Attributes["CI"].Value);
               string json = getNutrition();
               JavaScriptSerializer jsr = new JavaScriptSerializer();
               // The deserialized nutrition data is passed unchanged to getNutritionStand for
               // every nutrient that gets a remark.
               object[] data = (object[])jsr.Deserialize<object>(json);
               int iPanty = 0;
               for (int i = 0; i < NutritionBodys.Length; i++)
               {
                   string xpath = "sum(//FO[@ID=" + XPathLiteral(id) + "]/DAY/ME/F/MB/" + NutritionBodys[i] + ")";
                   double dNutritionTotalWeight = Function.Sum(doc, xpath);
                   dNutritionTotalWeight = dNutritionTotalWeight / iMealsCount;
                   noArray[i] = dNutritionTotalWeight;

                   // Fat shows only its intake. It has no reference value, no percentage and no
                   // appended remark.
                   if (NutritionBodys[i] == "FAT")
                   {
                       td1.Append("<td>" + dNutritionTotalWeight.ToString("F3") + "</td>");
                       td2.Append("<td></td>");
                       td3.Append("<td></td>");
                   }
                   else
                   {
                       // The percentage is intake divided by reference times 100, to one decimal.
                       // For example, 1200 against 1500 gives "80.0". When the reference is 0 the
                       // text is empty.
                       String result1 = iUsedMax[i] == 0 ? "" : (dNutritionTotalWeight / iUsedMax[i] * 100).ToString("F1");
                       td1.Append("<td>" + dNutritionTotalWeight.ToString("F3") + "</td>");
                       td2.Append("<td>" + iUsedMax[i].ToString("F3") + "</td>");
                       td3.Append("<td>" + result1 + "</td>");
                       // Only calories get an extra kJ column, converted with KAL2KJ. Only
                       // calories set the starting grade: 80 up to under 100 percent gives 1, 100
                       // or more gives 2, and anything else, including an empty percentage, gives
                       // 3.
                       if (i == 0)
                       {
                           td1.Append("<td>" + (dNutritionTotalWeight * KAL2KJ).ToString("F3") + "</td>");
                           td2.Append("<td>" + (iUsedMax[i] * KAL2KJ).ToString("F3") + "</td>");
                           td3.Append("<td>" + result1 + "</td>");

                           if (result1 != "" && Convert.ToDouble(result1) >= 80 && Convert.ToDouble(result1) < 100)
                           {
                               iPanty = 1;
                           }
                           else if (result1 != "" && Convert.ToDouble(result1) >= 100)
                           {
                               iPanty = 2;
                           }
                           else
                           {
                               iPanty = 3;
                           }
                       }
                       // Adds one remark for each nutrient except fat, based on its percentage
                       // text, which may be empty.
                       strAppraise.Append(getNutritionStand(NutritionBodys[i], result1, data));
                   }
               }
               td1.Append("</tr>");
               td2.Append("</tr>");
               td3.Append("</tr>");
               crowdjson.Append(td1.ToString() + td2.ToString() + td3.ToString() + "</table></div>");
               result10.Append(crowdjson.ToString());
               StringBuilder result2 = new StringBuilder("<br /><br /><div style='width:85%;text-align:left;margin-top:20px;'>" +
               "<div style='float:left;width:45%;font-size:14pt;'>三. 热量来源分布<table style='float:left;width:100%' class='sgridreporttable' cellpadding='3'><thead><tr>" +
               "<th rowspan=2 colspan=2>&nbsp;</th><th colspan=2>脂肪</th><th colspan=2>蛋白质</th></tr><tr><th>要求</th><th>现状</th><th>要求</th><th>现状</th></tr></thead>");
               // Average daily fat and protein grams converted to kcal with FAT2KAL and PRO2KAL.
               // The next row converts them again to kJ.
               result2.Append("<tr><td rowspan=2>摄入量</td><td>（千卡）</td><td>&nbsp;</td><td>" + (noArray[2] * FAT2KAL).ToString("F3") + "</td><td>&nbsp;</td><td>" + (noArray[1] * PRO2KAL).ToString("F3") + "</td></tr>");
               result2.Append("<tr><td>（千焦）</td><td>&nbsp;</td><td>" + (noArray[2] * FAT2KAL * KAL2KJ).ToString("F3") + "</td><td>&nbsp;</td><td>" + (noArray[1] * PRO2KAL * KAL2KJ).ToString("F3") + "</td></tr>");
               int iScopeTemp = 0;
               // With zero total calories the share cells stay blank and the grade is not changed
               // by this section.
               if (noArray[0] != 0)
               {
                   result2.Append("<tr><td colspan=2>占总热量%</td><td>30～35</td><td>" + (noArray[2] * FAT2KAL / noArray[0] * 100).ToString("F1") + "</td><td>12～15</td><td>" + (noArray[1] * PRO2KAL / noArray[0] * 100).ToString("F1") + "</td></tr>");
                   string result3 = (noArray[2] * FAT2KAL / noArray[0] * 100).ToString("F1");
                   string result4 = (noArray[1] * PRO2KAL / noArray[0] * 100).ToString("F1");
                   // The cells display 30～35 and 12～15, but grading uses wider bands. Fat from 20
                   // to 35 percent gives 1, over 35 up to 40 gives 2, otherwise 3. Protein from 12
                   // to 16.5 gives 1, over 16.5 up to 20 gives 2, otherwise 3. Values are compared
                   // after rounding to one decimal, so 35.04 becomes 35.0 and still grades 1.
                   if (Convert.ToDouble(result3) >= 20 && Convert.ToDouble(result3) <= 35)
                   {
                       iScopeTemp = 1;
                   }
                   else if (Convert.ToDouble(result3) > 35 && Convert.ToDouble(result3) <= 40)
                   {
                       iScopeTemp = 2;
                   }
                   else
                   {
                       iScopeTemp = 3;
                   }
                   // The grade only ever rises, so the final grade is the worst result of all
                   // checks.
                   if (iScopeTemp > iPanty)
                   {
                       iPanty = iScopeTemp;
                   }
                   if (Convert.ToDouble(result4) >= 12 && Convert.ToDouble(result4) <= 16.5)
                   {
                       iScopeTemp = 1;
                   }
                   else if (Convert.ToDouble(result4) > 16.5 && Convert.ToDouble(result4) <= 20)
                   {
                       iScopeTemp = 2;
                   }
                   else
                   {
                       iScopeTemp = 3;
                   }
                   if (iScopeTemp > iPanty)
                   {
                       iPanty = iScopeTemp;
                   }
               }
               else
               {
                   result2.Append("<tr><td colspan=2>占总热量%</td><td>30～35</td><td>&nbsp;</td><td>12～15</td><td>&nbsp;</td></tr>");
               }
               result2.Append("</table></div>");
               StringBuilder result30 = new StringBuilder("<div style='float:right;width:45%;font-size:14pt;'>四. 蛋白质来源分布<br />" +
               "<table class='sgridreporttable' cellpadding='3' style='width:100%'><thead><tr><th rowspan=2 >&nbsp;</th>" +
               "<th colspan=3>优质蛋白质</th></tr><tr><th>要求</th><th>动物性食物</th><th>豆类</th></tr>");
               StringBuilder result3Temp = new StringBuilder("<tr><td>摄入量（克）</td><td>-</td>");

               double vA = 0; // 动物性食物
               double vB = 0; // 豆类
               // Animal-source items are selected by a fixed list of CY categories. Their protein
               // is summed if they have a PRO child.
               XmlNodeList nodes = node.SelectNodes("DAY/ME/F/MB[@CY='奶类及其制品' or @CY='蛋类' or @CY='畜禽肉类' or @CY='鱼虾类' or @CY='鱼类' or @CY='虾蟹类' or @CY='软体动物' or @CY='奶类制品' or @CY='鲜奶' or @CY='猪肉类' or @CY='牛羊肉类' or @CY='鸡鸭肉类' or @CY='肉制品']");
               for (int i = 0; i < nodes.Count; i++)
               {
                   if (nodes[i].SelectSingleNode("PRO") != null)
                   {
                       double iTemp = Function.DoubleParse(nodes[i].SelectSingleNode("PRO").InnerText);
                       vA += iTemp;
                   }
               }
               // Bean items are selected from the same copied week through an absolute path.
               XmlNodeList nodes1 = doc.SelectNodes("//FO[@ID=" + XPathLiteral(id) + "]/DAY/ME/F/MB[@CY='干豆类' or @CY='豆制品']");
               // A bean item with no PRO child is skipped, as in the animal loop above.
               try
               {

                   for (int i = 0; i < nodes1.Count; i++)
                   {
                       if (nodes1[i].SelectSingleNode("PRO") == null)
                       {
                           continue;
                       }
                       double iTemp = Function.DoubleParse(nodes1[i].SelectSingleNode("PRO").InnerText);
                       vB += iTemp;
                   }
               }
               catch (Exception)
               {

               }

               // Protein sources are averaged over non-empty days, while the total protein in
               // noArray[1] was averaged over CI.
               vA = vA / iMealsNum;
               vB = vB / iMealsNum;
               if (noArray[1] != 0)
               {
                   result3Temp.Append("<td>" + vA.ToString("F3") + "</td><td>" + vB.ToString("F3") + "</td></tr>" +
                               "<tr><td >占蛋白质总量%</td><td>≥50%</td><td>" + (vA / noArray[1] * 100).ToString("F1") + "</td><td>" + (vB / noArray[1] * 100).ToString("F1") + "</td></tr>");
                   // The grade uses the sum of the two rounded shares. For example, 40.0 plus 8.0
                   // is 48, which lies between 45 and 50 and gives grade 2. A sum of 50 or more
                   // gives 1, and 45 or less gives 3.
                   double dResult = Convert.ToDouble((vA / noArray[1] * 100).ToString("F1")) + Convert.ToDouble((vB / noArray[1] * 100).ToString("F1"));
                   if (dResult >= 50)
                   {
                       iScopeTemp = 1;
                   }
                   else if (dResult > 45)
                   {
                       iScopeTemp = 2;
                   }
                   else
                   {
                       iScopeTemp = 3;
                   }
                   if (iScopeTemp > iPanty)
                   {
                       iPanty = iScopeTemp;
                   }
               }
               else
               {
                   result3Temp.Append("<td>" + vA.ToString("F3") + "</td><td>" + vB.ToString("F3") + "</td></tr>" +
                               "<tr><td >占蛋白质总量%</td><td>≥50%</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
               }
               result30.Append(result3Temp.ToString() + "</table></div></div>");
               // Grade 1 becomes 甲 and 2 becomes 乙. Any other value, including 3, becomes 丙.
               switch (iPanty)
               {
                   case 1:
                       pj = "甲";
                       break;
                   case 2:
                       pj = "乙";
                       break;
                   default:
                       pj = "丙";
                       break;
               }

               string startDate = node.Attributes["SD"].Value;
               ComplexHead2(iMealsNum);
               string[] weekDays = new string[] { "星期一", "星期二", "星期三", "星期四", "星期五", "星期六", "星期日" };
               StringBuilder result5 = new StringBuilder("<div style='text-align:left;font-size:14pt;margin-top:30px;'><span style='text-align:left;font-size:14pt;'>五. 配餐能量结构表</span><br />" +
               "<table border='0' cellpadding='5' cellspacing='0'class='sgridreporttable' style='width:85%'><thead><tr><th  >&nbsp;</th><th  >标准</th><th >平 均</th>");
               // weekDays has seven entries, so CI must not exceed 7.
               for (int w = 0; w < iMealsCount; w++)
               {
                   result5.Append("<th >" + weekDays[w] + "</th>");
               }
               result5.Append("</tr></thead>");
               // Meal names are indexed by meal ID minus 1. result5_standard below follows the
               // same order for IDs 1 to 6.
               string[] RecipeNutritionNames = GetStandardMeal("1");
               string[] RecipeNutritionMeals = new string[] { "1", "2", "3", "4", "5", "6" };
               if (DomDataBase.instance().domDB["crowd"] == null)
               {
                   LoadXmlDom(strCrowdId);
               }
               CreateStanardDom(2, crowdNode.Attributes["ID"].Value, startDate);
               XmlNodeList nutritionNodes = ((XmlDocument)DomDataBase.instance().domDB["Nutrition"]).SelectNodes("//Nutrition[@IS='1']");
               XmlNode nuritionFood = node.OwnerDocument.CreateElement("Nutritions");
               XmlNodeList Temp_Nutrition = nuritionFood.ChildNodes;
               int iTempCount = Temp_Nutrition.Count;
               // Returns one rate per meal position. These rates are added up per day when the
               // crowd defines MEBL.
               double[] iResult5 = GetMealsRate(node);
               string[] result5_standard = new string[] { "25～30", "5～10", "30～40", "5～10", "20～30", "5～10" };
               double dCheckNutritonTotal = 0; double[] dCheckNutritionTemp = new double[iMealsCount];
               string result50 = crowdNode.SelectSingleNode("MEBL") != null ? crowdNode.SelectSingleNode("MEBL").InnerText : "";
               // Computes a coverage factor for each non-empty day. The loop relies on the i-th
               // child of the week being the DAY with ID i+1. Empty days keep 0 and add nothing to
               // the total.
               for (int i = 0; i < iMealsCount; i++)
               {
                   if (!node.ChildNodes[i].HasChildNodes)
                   {
                       continue;
                   }
                   // With MEBL set, a day's factor is the sum of the rates of the meals that have
                   // any calories on that day.
                   if (result50 != "")
                   {     
                       dCheckNutritionTemp[i] = 0;
                       for (int ma = 0; ma < RecipeNutritionMeals.Length; ma++)
                       {
                           string xpath = "sum(//FO/DAY[@ID='" + (i + 1).ToString() + "']/ME[@ID='" +
                           RecipeNutritionMeals[ma] + "']/F/MB/CAL)";
                           double resultManage = Function.Sum(doc, xpath);
                           if (resultManage > 0)
                           {
                               dCheckNutritionTemp[i] = dCheckNutritionTemp[i] + iResult5[ma];
                           }
                       }
                   }
                   else
                   {
                       // Without MEBL, the factor starts at 1 and loses 0.27, 0.35 or 0.25 when
                       // meal 1, 3 or 5 has no calories. For example, a day without meal 5 gets
                       // 0.75.
                       string totalCal = "sum(//FO/DAY[@ID='" + (i + 1).ToString() + "']/ME[@ID='1']/F/MB/CAL)";
                       double dResult5_1 = Function.Sum(doc, totalCal);
                       dCheckNutritionTemp[i] = 1;
                       if (dResult5_1 == 0)
                       {
                           dCheckNutritionTemp[i] =dCheckNutritionTemp[i] - 0.27;
                       }                          
                       string totalCal1 = "sum(//FO/DAY[@ID='" + (i + 1).ToString() + "']/ME[@ID='3']/F/MB/CAL)";
                       double result5_2 = Function.Sum(doc, totalCal1);
                       if (result5_2 == 0)
                       {
                           dCheckNutritionTemp[i] =dCheckNutritionTemp[i] - 0.35;
                       }
                       string totalCal2 = "sum(//FO/DAY[@ID='" + (i + 1).ToString() + "']/ME[@ID='5']/F/MB/CAL)";
                       double result5_3 = Function.Sum(doc, totalCal2);
                       if (result5_3 == 0)
                       {
                           dCheckNutritionTemp[i] =dCheckNutritionTemp[i] - 0.25;
                       }
                   }
                   dCheckNutritonTotal += dCheckNutritionTemp[i];
               }
               // Average coverage over non-empty days; it scales the average column.
               double result5_all = dCheckNutritonTotal / iMealsNum;
               double[] result5MealCal = new double[iMealsCount];
               for (int i = 0; i < RecipeNutritionMeals.Length; i++)
               {
                   double result5MealCalTemp = 0;

                   result5.Append("<tr>");
                   StringBuilder result5_rri = new StringBuilder();
                   // Total calories of the whole week. The average column is this meal's week
                   // calories over this total, times 100, times the average coverage.
                   double xpath_cal = Function.Sum(node.OwnerDocument, "sum(//FO/DAY/ME/F/MB/CAL)");
                   for (int j1 = 0; j1 < iMealsCount; j1++)
                   {
                       if (!node.ChildNodes[j1].HasChildNodes)
                       {
                           result5_rri.Append("<td>&nbsp;</td>");
                       }
                       else
                       {
                           string xpath = "sum(//FO/DAY[@ID='" + (j1 + 1).ToString() + "']/ME/F/MB/CAL)";
                           double dMealTotal = Function.Sum(doc, xpath);
                           string xpath1 = "sum(//FO/DAY[@ID='" + (j1 + 1).ToString() + "']/ME[@ID='" +RecipeNutritionMeals[i] + "']/F/MB/CAL)";
                           double resultShow = Function.Sum(doc, xpath1);
                           // Each cell shows the meal's kcal and its share of the day's kcal
                           // scaled by that day's factor. For example, 300 of 1200 with a factor
                           // of 0.75 gives 18.75.
                           result5_rri.Append("<td style='text-align:left;'><div style='width:55%;text-align:right;float:left;'>" + resultShow.ToString("F2") + "&nbsp;/&nbsp;</div><div style='width:35%;text-align:left;float:left'>" +
                               (dMealTotal == 0 ? "&nbsp;" : (resultShow / dMealTotal * dCheckNutritionTemp[j1] * 100).ToString("F2")) + "</td>");
                           result5MealCalTemp += resultShow;
                           // The day total is the same in every meal row. Empty days keep 0, so
                           // the two total rows print 0.00 for them.
                           result5MealCal[j1] = dMealTotal;
                       }
                   }
                   result5.Append("<td>" + RecipeNutritionNames[int.Parse(RecipeNutritionMeals[i]) - 1] + "（%）</td>");
                   // Breakfast's standard cell spans two rows. A 加餐 row therefore writes no
                   // standard cell, leaving that column to the spanning cell above it.
                   if (RecipeNutritionNames[int.Parse(RecipeNutritionMeals[i]) - 1] == "早餐")
                   {
                       result5.Append("<td rowspan = 2>" + result5_standard[int.Parse(RecipeNutritionMeals[i]) - 1] + "</td>");
                   }
                   else if (RecipeNutritionNames[int.Parse(RecipeNutritionMeals[i]) - 1] == "加餐")
                   {
                       result5.Append(" ");
                   }
                   else
                   {
                       result5.Append("<td>" + result5_standard[int.Parse(RecipeNutritionMeals[i]) - 1] + "</td>");
                   }
                   result5.Append("<td>" + ((xpath_cal == 0) ? "&nbsp;" : (((result5MealCalTemp / xpath_cal) * 100) * result5_all).ToString("F2")) + "</td>" + result5_rri.ToString() + "</tr>");
               }
               result5.Append("<tr><td>全天(千卡)</td><td>&nbsp;</td><td>&nbsp;</td>");
               for (int i = 0; i < iMealsCount; i++)
               {
                   result5.Append("<td>" + result5MealCal[i].ToString("F2") + "</td>");
               }
               result5.Append("</tr><tr><td>全天(千焦)</td><td>&nbsp;</td><td>&nbsp;</td>");
               for (int i1 = 0; i1 < iMealsCount; i1++)
               {
                   result5.Append("<td>" + (result5MealCal[i1] * KAL2KJ).ToString("F2") + "</td>");
               }
               result5.Append("</tr></table></div></p></div>");

               // The sections are joined in report order: food quantities, nutrient intake, energy
               // sources, protein sources, then the meal energy structure.
               return result.ToString() + result10.ToString() + result2.ToString() + result30.ToString() + result5.ToString();
           }

    }
}
