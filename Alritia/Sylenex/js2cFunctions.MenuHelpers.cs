/*
 * Builds and maintains menu XML documents held in the shared DomDataBase domDB hashtable, loading
 * each one through LoadXmlDom the first time its key is missing. The work covers empty documents
 * framed on a source document, per-crowd nutrient standards kept in xdDrawing, meal energy shares,
 * day and meal nodes, menu group numbers, and cleanup of history entries. InitWeekPantry fills the
 * WeekPantry static fields from "tempPantry1" and then calls DrawingDeal.UpdateSumDom. That method
 * rebuilds per-day nutrient totals in the static SumDom and compares them with the standard held
 * in xdDrawing at the given index.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 食谱：临时文档、餐次、周期与食谱组
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 以文档 srcDom 的根和第一层 FK 为框架建一个空的文档 newDom（已有的被替换）
        /// </summary>
        public static void CreateNewDom(string srcDom, string newDom)
        {
            // The source document is loaded only when its key is missing from domDB, so a document
            // already in memory, edited or not, is used as it stands.
            if (DomDataBase.instance().domDB[srcDom] == null)
            {
                LoadXmlDom(srcDom);
            }
            XmlDocument src = (XmlDocument)DomDataBase.instance().domDB[srcDom];
            XmlDocument doc = new XmlDocument();
            // ImportNode with deep set to false copies the root element and its attributes but
            // none of its children, so the new document keeps only the root's name and attributes.
            XmlNode root = doc.AppendChild(doc.ImportNode(src.DocumentElement, false));
            // Only the first FK directly under the root is copied, and also shallowly; a source
            // with no FK gives a document holding just the root.
            XmlNode fk = src.DocumentElement.SelectSingleNode("FK");
            if (fk != null)
            {
                root.AppendChild(doc.ImportNode(fk, false));
            }
            AddHashtable(DomDataBase.instance().domDB, newDom, doc);
        }

        /// <summary>
        /// 建人群在某日的营养素标准（CreateDirsNode），存为第 type 个统计标准
        /// </summary>
        public static void CreateStanardDom(int type, string crowdId, string date)
        {
            // The crowd, Standard and Class documents are loaded before CreateDirsNode is called.
            if (DomDataBase.instance().domDB["crowd"] == null)
            {
                LoadXmlDom("crowd");
            }
            if (DomDataBase.instance().domDB["Standard"] == null)
            {
                LoadXmlDom("Standard");
            }
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            XmlDocument doc = new XmlDocument();
            // The node is imported deeply because a node from another document cannot be appended
            // directly.
            doc.AppendChild(doc.ImportNode(CreateDirsNode(crowdId, date), true));
            // This overwrites whatever standard was stored at index type; UpdateSumDom later reads
            // xdDrawing[type] for its RATE values.
            xdDrawing[type] = doc;
        }

        /// <summary>
        /// 六个餐次（早、早点、午、午点、晚、晚点）占全天能量的比例：人群的 MEBL（逗号分隔的六个百分数）
        /// 或默认比例
        /// </summary>
        public static double[] GetMealsRate(XmlNode node)
        {
            // Defaults are taken from WeekPantry.arrMealBzs as plain fractions and parsed with
            // double.Parse, which throws on text that is not a number.
            double[] rates = new double[WeekPantry.arrMealBzs.Length];
            for (int i = 0; i < rates.Length; i++)
            {
                rates[i] = double.Parse(WeekPantry.arrMealBzs[i]);
            }
            // The node's own MEBL is tried first; the current crowd's MEBL is used only when that
            // is absent and the crowd document is already loaded.
            XmlNode mebl = node == null ? null : node.SelectSingleNode("MEBL");
            if (mebl == null && !string.IsNullOrEmpty(WeekPantry.strCrowdId) && DomDataBase.instance().domDB["crowd"] != null)
            {
                mebl = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(WeekPantry.strCrowdId) + "]/MEBL");
            }
            if (mebl != null)
            {
                string[] parts = mebl.InnerText.Split(',');
                // MEBL values are percentages, so "30,10,40,0,20,0" gives 0.3, 0.1, 0.4, 0, 0.2,
                // 0. Surplus parts are ignored, and with fewer parts the later slots keep their
                // defaults.
                for (int i = 0; i < parts.Length && i < rates.Length; i++)
                {
                    rates[i] = Function.DoubleParse(parts[i]) / 100d;
                }
            }
            return rates;
        }

        /// <summary>
        /// 餐次系数：所设餐次（按位置逗号分隔，空或 0 为不开）所占能量比例之和
        /// </summary>
        public static double getCBBL(string strMeals, string strCrowdId)
        {
            // When the crowd document is not loaded, crowd is null and GetMealsRate falls back to
            // its defaults.
            XmlNode crowd = DomDataBase.instance().domDB["crowd"] == null ? null : ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(strCrowdId) + "]");
            double[] rates = GetMealsRate(crowd);
            string[] meals = strMeals.Split(',');
            double sum = 0;
            for (int i = 0; i < meals.Length && i < rates.Length; i++)
            {
                // Meals are matched by position; with rates 0.3, 0.1, 0.4 and strMeals "1,,3",
                // slots one and three count and the sum is 0.7.
                if (meals[i].Trim() != "" && meals[i].Trim() != "0")
                {
                    sum += rates[i];
                }
            }
            // Returns 1 instead of 0 when no meal is set or every selected rate is zero.
            return sum == 0 ? 1 : sum;
        }

        //一餐中用到的不同食物：原料名 → 原料名
        public static Hashtable GetDiffFoodCount(XmlNode xnMeal, string path, string attribute)
        {
            Hashtable ht = new Hashtable();
            if (xnMeal != null)
            {
                foreach (XmlNode n in xnMeal.SelectNodes(path))
                {
                    if (n.Attributes[attribute] != null && n.Attributes[attribute].Value != "")
                    {
                        // The value is used as both key and value, so repeats collapse and Count
                        // gives the number of distinct non-empty values.
                        ht[n.Attributes[attribute].Value] = n.Attributes[attribute].Value;
                    }
                }
            }
            return ht;
        }

        //配餐表的表头：每天一列
        public static string ComplexHead2(int days)
        {
            StringBuilder sb = new StringBuilder("<tr><th>&nbsp;</th>");
            // The column count is capped at the length of weekname; the first header cell is left
            // blank.
            for (int i = 0; i < days && i < weekname.Length; i++)
            {
                sb.Append("<th>" + weekname[i] + "</th>");
            }
            return sb.Append("</tr>").ToString();
        }

        //营养素标准值
        public static string GetStandardLevel(XmlNode xnNutrition)
        {
            // The value comes from GetNutritionValue and is formatted with the current culture's
            // ToString.
            return xnNutrition == null ? "" : GetNutritionValue(xnNutrition).ToString();
        }

        //某天的某餐，没有就按餐次顺序建一个
        public static XmlNode GetMealNode(string DomName, string date, string mealId)
        {
            // The day must already exist; otherwise day is null and the next line throws.
            XmlNode day = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO/DAY[@ID=" + XPathLiteral(date) + "]");
            XmlNode meal = day.SelectSingleNode("ME[@ID=" + XPathLiteral(mealId) + "]");
            if (meal == null)
            {
                meal = CreateNewNode(DomName, "ME", mealId, null);
                XmlNode after = null;
                // After the loop, after is the last ME in document order whose numeric ID is below
                // mealId.
                foreach (XmlNode m in day.SelectNodes("ME"))
                {
                    if (Function.IntParse(m.Attributes["ID"].Value) < Function.IntParse(mealId))
                    {
                        after = m;
                    }
                }
                // With meals 1, 3 and 5, a new meal 4 goes after 3. When no smaller ID exists,
                // after is null and InsertAfter puts the meal first.
                day.InsertAfter(meal, after);
            }
            return meal;
        }

        /// <summary>
        /// 把食谱的天数调为周期天数：多的去掉，少的补上模板天（没有模板时复制最后一天的餐次，不带食物）
        /// </summary>
        public static void ModifyDays(ref XmlNode xnPantry, int days, XmlNode xnDayTemplate)
        {
            // Count reads the whole list, so list.Count keeps the original day count after
            // removals; removal runs from the end.
            XmlNodeList list = xnPantry.SelectNodes("DAY");
            for (int i = list.Count - 1; i >= days; i--)
            {
                xnPantry.RemoveChild(list[i]);
            }
            XmlNode template = xnDayTemplate;
            // Without a template, the last day kept is cloned and its foods (ME/F) are removed, so
            // new days copy its meals but not its food.
            if (template == null && list.Count > 0)
            {
                template = list[Math.Min(list.Count, days) - 1].CloneNode(true);
                foreach (XmlNode f in template.SelectNodes("ME/F"))
                {
                    f.ParentNode.RemoveChild(f);
                }
            }
            // Starting at the original count means nothing is appended when the menu only shrank.
            for (int i = list.Count; i < days && template != null; i++)
            {
                // Each pass imports a fresh copy, so one template can serve many days and may come
                // from another document.
                XmlNode day = xnPantry.OwnerDocument.ImportNode(template, true);
                // New days get IDs from their position: with five days and days set to 7, days 6
                // and 7 are appended.
                SetAttribute(day, "ID", (i + 1).ToString());
                xnPantry.AppendChild(day);
            }
        }

        /// <summary>
        /// 主食谱（IS=1）的组成员中，开始日期不在 startDates 里的另成一组：第一个成为主食谱，
        /// 取得原主食谱的天并存入食谱库
        /// </summary>
        public static void ModifyAssociate(XmlNode xnPrimary, string[] startDates)
        {
            string cno = xnPrimary.Attributes["CNO"] == null ? "" : xnPrimary.Attributes["CNO"].Value;
            // The crowd id is the domDB key under which this menu's document is stored.
            string crowdId = xnPrimary.OwnerDocument == null ? "" : CrowdIdOf(xnPrimary.OwnerDocument);
            XmlNode first = null;
            // Members are the non-primary (IS='0') menus that share the primary's group number;
            // each must carry an SD attribute.
            foreach (XmlNode member in xnPrimary.OwnerDocument.SelectNodes("//FO[@CNO=" + XPathLiteral(cno) + " and @IS='0']"))
            {
                if (startDates != null && Array.IndexOf(startDates, member.Attributes["SD"].Value) >= 0)
                {
                    continue;
                }
                // The first member kept becomes the new primary and gets a group number built from
                // its own start date and NO.
                if (first == null)
                {
                    first = member;
                    SetAttribute(first, "IS", "1");
                    SetAttribute(first, "CNO", GetCNO(first.Attributes["SD"].Value, first.Attributes["NO"] == null ? "" : first.Attributes["NO"].Value));
                    // The old primary's stored menu XML is saved again under the new primary's ID,
                    // after the entry at the new primary's start date is deleted.
                    string xml = GetPantryNodeXml(xnPrimary.Attributes["ID"].Value, crowdId);
                    DelPantryXml(crowdId, first.Attributes["SD"].Value);
                    InsertPantryXml(crowdId, first.Attributes["ID"].Value, xml);
                }
                else
                {
                    // Later members join the new group by copying the new primary's CNO.
                    SetAttribute(member, "CNO", first.Attributes["CNO"].Value);
                }
            }
        }

        //食谱文档对应的人群：domDB 中的键
        private static string CrowdIdOf(XmlDocument doc)
        {
            // Entries are matched by reference, and the first matching key is returned; keys must
            // be strings for the cast to work.
            foreach (DictionaryEntry e in DomDataBase.instance().domDB)
            {
                if (e.Value == doc)
                {
                    return (string)e.Key;
                }
            }
            return "";
        }

        //日期在以 startDate 开始的食谱中是第几天（从 1 起）
        public static string GetNumberDay(string date, string startDate)
        {
            // The start date itself gives "1" and a date three days later gives "4"; earlier dates
            // give zero or negative numbers.
            return (Function.GetDateByStr(date).Subtract(Function.GetDateByStr(startDate)).Days + 1).ToString();
        }

        //各餐次（1～6）在食谱中出现的天数
        public static int[] SelectDistinctMeal(XmlNode xnPantry)
        {
            int[] meals = new int[6];
            foreach (XmlNode me in xnPantry.SelectNodes("DAY/ME"))
            {
                // Every ME with a given ID is counted, so a day holding two ME with the same ID
                // adds two, and IDs outside 1 to 6 are ignored.
                int id = Function.IntParse(me.Attributes["ID"].Value);
                if (id >= 1 && id <= meals.Length)
                {
                    meals[id - 1]++;
                }
            }
            return meals;
        }

        //食谱组号：开始日期与周次
        public static string GetCNO(string startDate, string weekNo)
        {
            // Hyphens are stripped from the date and the week number is appended, so "yyyy-MM-dd"
            // with week "2" gives "yyyyMMdd2".
            return startDate.Replace("-", "") + weekNo;
        }

        /// <summary>
        /// 周食谱：取 tempPantry1 中的食谱、人群标准与摄入量，再算合计
        /// </summary>
        public static void InitWeekPantry()
        {
            // tempPantry1 must already be in domDB and contain an FO with an SD attribute.
            XmlDocument doc = (XmlDocument)DomDataBase.instance().domDB["tempPantry1"];
            WeekPantry.xnPantry = doc.SelectSingleNode("//FO");
            WeekPantry.strSD = WeekPantry.xnPantry.Attributes["SD"].Value;
            WeekPantry.iDaycount = WeekPantry.xnPantry.SelectNodes("DAY").Count;
            // WeekPantry.strCrowdId must be set before this call, because it selects the crowd
            // standard.
            WeekPantry.xnNutrition = CreateDirsNode(WeekPantry.strCrowdId, WeekPantry.strSD);
            //营养分析读各营养素的名称、单位（Nutrition 文档）与标准值（STANDARD，没有为空）
            if (DomDataBase.instance().domDB["Nutrition"] == null)
            {
                LoadXmlDom("Nutrition");
            }
            foreach (XmlNode n in WeekPantry.xnNutrition.ChildNodes)
            {
                // Nodes are matched to Nutrition entries by element name against N2; a name with
                // no entry makes def null and throws.
                XmlNode def = ((XmlDocument)DomDataBase.instance().domDB["Nutrition"]).SelectSingleNode("//Nutrition[@N2=" + XPathLiteral(n.Name) + "]");
                SetAttribute(n, "NA", def.Attributes["N1"].Value);
                SetAttribute(n, "U1", def.Attributes["U1"].Value);
                double standard = GetNutritionValue(n);
                // A zero standard is written as an empty STANDARD element.
                n.AppendChild(n.OwnerDocument.CreateElement("STANDARD")).InnerText = standard == 0 ? "" : standard.ToString();
            }
            WeekPantry.refIntake = GetIntake(WeekPantry.strCrowdId, WeekPantry.strSD, WeekPantry.arrNutritions, false, "");
            // Totals are rebuilt for all days against standard index 0, with every meal counted.
            DrawingDeal.UpdateSumDom(doc, 0, "0", null, true);
        }

        /// <summary>
        /// 删除食谱后，删去 PantryHistory 中各月在该人群食堂安排（DomName + "After"）里的记录
        /// </summary>
        public static void DeletePantryHistory(string DomName, string date)
        {
            string afterName = DomName + "After";
            if (DomDataBase.instance().domDB[afterName] == null)
            {
                // When the document is neither in memory nor on disk, there is nothing to delete
                // and nothing is saved.
                if (!System.IO.File.Exists(DomDataBase.file2 + afterName + ".xml"))
                {
                    return;
                }
                LoadXmlDom(afterName);
            }
            XmlDocument after = (XmlDocument)DomDataBase.instance().domDB[afterName];
            // Keys of PantryHistory are read as strings; for each one, every FO whose ID starts
            // with that key followed by date is removed.
            foreach (string month in PantryHistory.Keys)
            {
                foreach (XmlNode fo in after.SelectNodes("//FO[starts-with(@ID, " + XPathLiteral(month + date) + ")]"))
                {
                    fo.ParentNode.RemoveChild(fo);
                }
            }
            // The document is saved even when no FO was removed.
            DomDataBase.instance().Save(afterName);
        }
    }

    /// <summary>
    /// 食谱营养素合计
    /// </summary>
    public static class DrawingDeal
    {
        //各天的合计（SUMS/SUM[@DAY]）；食谱的天节点下只有餐次
        public static XmlDocument SumDom = new XmlDocument();

        /// <summary>
        /// 给食谱的每天（isAll 为假时只算 curdate 那天）在 SumDom 中写合计节点 SUM：各营养素的量，
        /// 以及与第 type 个统计标准的比率（%，RATE 属性）。isExc 为 "1" 时不计加餐（偶数餐次）
        /// </summary>
        public static void UpdateSumDom(XmlDocument doc, int type, string isExc, string curdate, bool isAll)
        {
            if (doc == null)
            {
                return;
            }
            // A full run, or the first run, resets SumDom; otherwise only the SUM of each
            // processed day is replaced.
            if (isAll || SumDom.DocumentElement == null)
            {
                SumDom.LoadXml("<SUMS />");
            }
            // The standard may be null; in that case no RATE attributes are written.
            XmlDocument standard = js2cFunctions.xdDrawing[type];
            foreach (XmlNode day in doc.SelectNodes("//FO/DAY"))
            {
                // When isAll is false but curdate is null, every day is processed without
                // resetting SumDom.
                if (!isAll && curdate != null && day.Attributes["ID"].Value != curdate)
                {
                    continue;
                }
                XmlNode old = SumDom.DocumentElement.SelectSingleNode("SUM[@DAY='" + day.Attributes["ID"].Value + "']");
                if (old != null)
                {
                    SumDom.DocumentElement.RemoveChild(old);
                }
                XmlElement sum = SumDom.CreateElement("SUM");
                sum.SetAttribute("DAY", day.Attributes["ID"].Value);
                foreach (string name in js2cFunctions.WeekPantry.arrNutritions)
                {
                    double value = 0;
                    foreach (XmlNode meal in day.SelectNodes("ME"))
                    {
                        // With isExc "1", meals with even IDs (2, 4, 6) are left out of the total.
                        if (isExc == "1" && Function.IntParse(meal.Attributes["ID"].Value) % 2 == 0)
                        {
                            continue;
                        }
                        // Each nutrient sums the F/MB child of that name across the foods of every
                        // counted meal.
                        value += Function.Sum(meal, "sum(F/MB/" + name + ")");
                    }
                    XmlElement n = SumDom.CreateElement(name);
                    n.InnerText = value.ToString("F2");
                    XmlNode st = standard == null ? null : standard.DocumentElement.SelectSingleNode(name);
                    double stValue = st == null ? 0 : js2cFunctions.GetNutritionValue(st);
                    if (stValue > 0)
                    {
                        // The rate is a whole-number percentage: a total of 1800 against a
                        // standard of 2000 gives "90". A standard of zero or less writes no RATE.
                        n.SetAttribute("RATE", (value / stValue * 100).ToString("F0"));
                    }
                    sum.AppendChild(n);
                }
                SumDom.DocumentElement.AppendChild(sum);
            }
        }
    }
}
