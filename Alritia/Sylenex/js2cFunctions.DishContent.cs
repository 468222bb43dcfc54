/*
 * Scales food and dish nutrient data held as XML and turns meal-plan documents into bracketed
 * array strings of quoted fields. Every lookup goes through the shared
 * DomDataBase.instance().domDB table, which holds food databases keyed by the first element of
 * GetIDFromPrefix and plan documents keyed by names such as "tempPantry1". UpdateTempDom edits a
 * plan document by adding, rescaling, moving, replacing or deleting dishes. Added or rescaled
 * dishes go through UpdateDishContent, which in turn calls CaculateNutrition for each ingredient.
 * After any edit, DrawingDeal.UpdateSumDom is called on the changed plan.
 */
namespace Alritia.Sylenex
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    public static partial class js2cFunctions
    {
        /// <summary>
        /// Only "ug" and "mg" get their own text; "g" and any unrecognised code both return the
        /// same text. The match ignores case, and a null unit throws at ToLower.
        /// </summary>
        public static string GetUnit(string unit)
        {
            string str;
            switch (unit.ToLower())
            {
                case "g":
                    str = "克";
                    break;

                case "ug":
                    str = "微克";
                    break;

                case "mg":
                    str = "毫克";
                    break;

                default:
                    str = "克";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Rebuilds the nutrient children of xnSelNode as copies of xnStandard's children, each
        /// multiplied by one factor. The factor is the selected WE divided by the standard WE,
        /// further multiplied by EP/100 when isaddEP is 1.
        /// </summary>
        public static void CaculateNutrition(XmlNode xnSelNode, XmlNode xnStandard, int isaddEP)
        {
            double num8;
            XmlNodeList childNodes = xnStandard.ChildNodes;
            int count = childNodes.Count;
            double num = Function.DoubleParse(xnSelNode.Attributes["WE"].Value);
            // A standard node without WE is treated as giving its values for a weight of 100.
            double num2 = (xnStandard.Attributes["WE"] == null) ? 100.0 : Function.DoubleParse(xnStandard.Attributes["WE"].Value);
            double num3 = 0.0;
            if (isaddEP == 1)
            {
                // When the standard node has no usable EP of its own, EP is read from the matching
                // FO entry in the food database named by the ID's two-character prefix.
                if ((xnStandard.Attributes["EP"] == null) || (xnStandard.Attributes["EP"].Value.Length == 0))
                {
                    string value = xnStandard.Attributes["ID"].Value;
                    string mark = value.Substring(0, 2);
                    string[] strArray = GetIDFromPrefix(mark);
                    if (DomDataBase.instance().domDB[strArray[0]] == null)
                    {
                        // The database is loaded on first use, so the SelectSingleNode on the next
                        // line has a document to search.
                        LoadXmlDom(strArray[0]);
                    }
                    XmlNode node2 = ((XmlDocument)DomDataBase.instance().domDB[strArray[0]]).SelectSingleNode("//FO[@ID='" + value + "']");
                    if (node2 == null)
                    {
                        // If no FO with this ID exists, the method returns before clearing
                        // anything, so xnSelNode keeps its old children.
                        return;
                    }
                    // An empty EP on the database entry counts as 100, which makes the EP step a
                    // no-op.
                    num8 = double.Parse((node2.Attributes["EP"].Value.Length == 0) ? "100" : node2.Attributes["EP"].Value);
                    // For example, selected WE 150, standard WE 100 and EP 80 give 150*80/100/100
                    // = 1.2, so a nutrient of 10 becomes "12.0000".
                    num3 = ((num * num8) / 100.0) / num2;
                }
                else
                {
                    num3 = ((num * double.Parse(xnStandard.Attributes["EP"].Value)) / 100.0) / num2;
                }
            }
            else
            {
                // Without EP the factor is a plain weight ratio: 150 against 100 gives 1.5.
                num3 = num / num2;
            }
            XmlDocument document = xnSelNode.OwnerDocument;
            // childNodes is the live child list of xnStandard, so xnSelNode must be a different
            // node. UpdateDishContent meets this by passing a clone.
            xnSelNode.InnerXml = "";
            for (int i = 0; i < count; i++)
            {
                string s = childNodes[i].InnerText;
                // An empty nutrient text counts as 0 and is written back as "0.0000".
                double num2w = (s == "") ? 0.0 : Function.DoubleParse(s);
                XmlNode newChild = document.ImportNode(childNodes[i], true);
                newChild.InnerText = (num2w * num3).ToString("F4");
                xnSelNode.AppendChild(newChild);
            }
        }

        /// <summary>
        /// Rescales every direct MB child of a dish from its current total C to dNewWeight. Each
        /// ingredient weight and all of its nutrient values move by the same ratio. When a source
        /// dish is given, the RN attribute is also copied from it.
        /// </summary>
        public static void UpdateDishContent(XmlNode xnDish, double dNewWeight, XmlNode xnSrcDish)
        {
            double num = (xnDish.Attributes["C"] == null) ? 1.0 : Function.DoubleParse(xnDish.Attributes["C"].Value);
            // With C 2 and a new weight of 3 the ratio is 1.5, so an ingredient with WE 40 becomes
            // "60.00". A dish without C is treated as having C 1.
            double num2 = dNewWeight / num;
            XmlNodeList list = xnDish.SelectNodes("MB");
            // Any exception ends the loop silently. Ingredients already processed keep their new
            // values, and C is still set on the dish at the end.
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // The clone receives the new WE first. CaculateNutrition then reads the
                    // untouched original's WE and values, so its factor equals the ratio whenever
                    // the original has WE.
                    XmlNode node = list[i].CloneNode(true);
                    double num4 = (list[i].Attributes["WE"] == null) ? 1.0 : Function.DoubleParse(list[i].Attributes["WE"].Value);
                    double num5 = num4 * num2;
                    SetAttribute(node, "WE", num5.ToString("F2"));
                    CaculateNutrition(node, list[i], 0);
                    // Only the inner nutrient XML is copied back, so the original MB node keeps
                    // its identity and its place in the dish.
                    list[i].InnerXml = node.InnerXml;
                    SetAttribute(list[i], "WE", num5.ToString("F2"));
                    if (xnSrcDish != null)
                    {
                        if (xnDish.Attributes["FTY"].Value == "2")
                        {
                            // For FTY "2", the RN for ingredient i comes from the i-th child of
                            // the source's MS element. This relies on both lists being in the same
                            // order.
                            SetAttribute(list[i], "RN", xnSrcDish.SelectSingleNode("MS").ChildNodes[i].Attributes["RN"].Value);
                        }
                        else
                        {
                            SetAttribute(list[i], "RN", xnSrcDish.Attributes["RN"].Value);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // C is written in F2 form, so the next rescale starts from the rounded value.
            SetAttribute(xnDish, "C", dNewWeight.ToString("F2"));
        }

        /// <summary>
        /// Sums nutrient values over all children of a dish. With names, each result slot k is the
        /// sum of the element named arrNutritions[k] under each child; a missing element adds
        /// nothing.
        /// </summary>
        public static double[] GetDishContent(XmlNode xnDish, string[] arrNutritions)
        {
            double[] numArray;
            if (arrNutritions != null)
            {
                // Each slot starts at 0.0, so a name that never matches yields 0.
                numArray = new double[arrNutritions.Length];
                XmlNodeList childNodes = xnDish.ChildNodes;
                for (int j = 0; j < childNodes.Count; j++)
                {
                    for (int k = 0; k < arrNutritions.Length; k++)
                    {
                        XmlNode node = childNodes[j].SelectSingleNode(arrNutritions[k]);
                        if (node != null)
                        {
                            numArray[k] += (node.InnerText == "") ? 0.0 : Function.DoubleParse(node.InnerText);
                        }
                    }
                }
            }
            else
            {
                // Without names the sum is by position. The result is as long as the child with
                // the most children: children holding [1,2] and [3] give [4,2].
                XmlNodeList list2 = xnDish.ChildNodes;
                int size = 0;
                for (int i = 0; i < list2.Count; i++)
                {
                    size = Math.Max(size, list2[i].ChildNodes.Count);
                }
                numArray = new double[size];
                for (int i = 0; i < list2.Count; i++)
                {
                    XmlNodeList list3 = list2[i].ChildNodes;
                    for (int j = 0; j < list3.Count; j++)
                    {
                        numArray[j] += (list3[j].InnerText == "") ? 0.0 : Function.DoubleParse(list3[j].InnerText);
                    }
                }
            }
            return numArray;
        }

        /// <summary>
        /// Builds a nested array string from the plan in "tempPantry1": six meals, each holding CI
        /// days, each holding dishes, each holding [ID, name, weight] ingredients. strInfo is not
        /// read.
        /// </summary>
        public static string GetWeekFood(string strInfo)
        {
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).SelectSingleNode("//FO");
            string str = node.Attributes["CI"].Value;
            // CI is the number of days to walk; an empty CI gives 0 days.
            int num = (str == "") ? 0 : int.Parse(str);
            StringBuilder builder = new StringBuilder("[");
            // Meal IDs 1 to 6 are visited, so exactly six meal entries are written.
            for (int i = 1; i < 7; i++)
            {
                // The date is reset to SD for every meal, so each meal walks the same run of days.
                string str2 = node.Attributes["SD"].Value;
                // A meal ID that appears on no day is written as a single empty array instead of a
                // per-day list.
                int num3 = node.SelectNodes("DAY/ME[@ID='" + i.ToString() + "']").Count;
                if (num3 == 0)
                {
                    builder.Append("[],");
                }
                else
                {
                    builder.Append("[");
                    for (int j = 1; j <= num; j++)
                    {
                        XmlNode node2;
                        // A day with no DAY element, or with no such meal on that day, still gets
                        // an empty array, so positions stay aligned to days.
                        if ((node2 = node.SelectSingleNode("DAY[@ID='" + str2 + "']/ME[@ID='" + i.ToString() + "']")) == null)
                        {
                            builder.Append("[],");
                        }
                        else
                        {
                            XmlNodeList list2 = node2.SelectNodes("F");
                            int num5 = list2.Count;
                            if (num5 == 0)
                            {
                                builder.Append("[");
                            }
                            else
                            {
                                builder.Append("[");
                                for (int k = 0; k < num5; k++)
                                {
                                    XmlNodeList list3 = list2[k].SelectNodes("MB");
                                    int num7 = list3.Count;
                                    // Dishes with no MB ingredients are left out entirely.
                                    if (num7 != 0)
                                    {
                                        string str3 = list2[k].Attributes["C"].Value;
                                        // Weights stored in F2 form lose a trailing ".00", so
                                        // "150.00" is shown as "150".
                                        if (str3.EndsWith(".00"))
                                        {
                                            str3 = str3.Replace(".00", "");
                                        }
                                        builder.Append(string.Concat(new object[] { "['", list2[k].Attributes["ID"].Value, "','", list2[k].Attributes["NA"].Value, "','", str3, "',[" }));
                                        for (int m = 0; m < num7; m++)
                                        {
                                            string str4 = list3[m].Attributes["WE"].Value;
                                            if (str4.EndsWith(".00"))
                                            {
                                                str4 = str4.Replace(".00", "");
                                            }
                                            builder.Append(string.Concat(new object[] { "['", list3[m].Attributes["ID"].Value, "','", list3[m].Attributes["NA"].Value, "','", str4, "']," }));
                                        }
                                        // Replaces the comma after the last ingredient with the
                                        // closing brackets of the ingredient list and the dish.
                                        builder.Remove(builder.Length - 1, 1).Append("]],");
                                    }
                                }
                                // Removes the comma after the last written dish. If no dish was
                                // written, the last character is the opening bracket and is kept.
                                if (builder[builder.Length - 1] == ',')
                                {
                                    builder.Remove(builder.Length - 1, 1);
                                }
                            }
                            builder.Append("],");
                        }
                        // The date moves forward once per day slot, whether or not that day had
                        // data.
                        str2 = Function.GetNextDate(str2);
                    }
                    builder.Remove(builder.Length - 1, 1).Append("],");
                }
            }
            // The comma after the sixth meal entry is replaced by the closing bracket.
            builder.Remove(builder.Length - 1, 1).Append("]");
            return builder.ToString();
        }

        /// <summary>
        /// Returns one record for the node that SelectDom finds, with fields separated by Sp.s4.
        /// The fields are the prefix type, the ID, the name, the base weight, an optional quantity,
        /// the chosen attributes, and the chosen nutrient values scaled to the base weight.
        /// </summary>
        public static string GetPantryDetails(string DomName, string addID, string level, string foodattr, string foodelement, string type, string pnumber, string pantrymode)
        {
            double num5;
            XmlNode seldom = SelectDom(DomName, addID, level);
            StringBuilder builder = new StringBuilder();
            // The base weight is INWE, or 5 when INWE is absent or empty.
            double num = 5.0;
            if (seldom.Attributes["INWE"] != null)
            {
                num = (seldom.Attributes["INWE"].Value.Length == 0) ? 5.0 : Convert.ToDouble(seldom.Attributes["INWE"].Value);
            }
            if (type == "1")
            {
                // A null pnumber counts as 1.
                if (pnumber == null)
                {
                    pnumber = "1";
                }
                if (pantrymode == "1")
                {
                    // The quantity field is base weight times pnumber over 500 in F2 form: weight
                    // 5 and pnumber 2 give "0.02".
                    builder.Append(string.Concat(new object[] { GetIDFromPrefix(addID.Substring(0, 2))[1], Sp.s4, addID, Sp.s4, seldom.Attributes["NA"].Value, Sp.s4, num, Sp.s4, ((num * Convert.ToInt32(pnumber)) / 500.0).ToString("F2"), Sp.s4 }));
                }
                else
                {
                    // With type "1" and any other pantrymode, the bracketed form from
                    // GetFoodDetails is returned instead, and no attributes or nutrients are
                    // added.
                    return GetFoodDetails(seldom, DomName);
                }
            }
            else
            {
                string[] strArray = GetIDFromPrefix(addID.Substring(0, 2));
                builder.Append(string.Concat(new object[] { strArray[1], Sp.s4, addID, Sp.s4, seldom.Attributes["NA"].Value, Sp.s4, num, Sp.s4 }));
            }
            string[] strArray2 = foodattr.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            // The first two names in foodattr are skipped.
            for (int i = 2; i < strArray2.Length; i++)
            {
                if ((strArray2[i] == "EP") && (seldom.Attributes[strArray2[i]] == null))
                {
                    // A missing EP is written as 100 and a missing CY as an empty field. Any other
                    // missing attribute throws.
                    builder.Append(100 + Sp.s4);
                }
                else if ((strArray2[i] == "CY") && (seldom.Attributes[strArray2[i]] == null))
                {
                    builder.Append(Sp.s4);
                }
                else
                {
                    builder.Append(seldom.Attributes[strArray2[i]].Value + Sp.s4);
                }
            }
            string[] strArray3 = foodelement.Split(new string[] { Sp.s3 }, StringSplitOptions.None);

            for (int j = 0; j < strArray3.Length; j++)
            {
                XmlNode node = seldom.SelectSingleNode(strArray3[j]);
                num5 = 100.0;
                // Nutrient values are divided by INWE, or by 100 here when INWE is absent, then
                // multiplied by the base weight. Without INWE, 20 becomes 20/100*5 = "1.0000";
                // when INWE is set, the two cancel and the value is unchanged.
                if ((seldom.Attributes["INWE"] != null) && (seldom.Attributes["INWE"].Value.Length > 0))
                {
                    num5 = Convert.ToDouble(seldom.Attributes["INWE"].Value);
                }
                // An empty nutrient element is written as "0", not in F4 form.
                builder.Append((node.InnerXml.Length == 0) ? "0" : ((((Convert.ToDouble(node.InnerXml) / num5) * num)).ToString("F4")));
                builder.Append(Sp.s4);
            }
            if (builder.Length > 0)
            {
                // Removes the separator after the last field. The builder is never empty by this
                // point.
                builder.Remove(builder.Length - Sp.s4.Length, Sp.s4.Length);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns a food or dish as a bracketed string: ID, name, weight, then a list of [ID,
        /// name, weight] ingredients. A null node gives "[]".
        /// </summary>
        public static string GetFoodDetails(XmlNode seldom, string DomName)
        {
            string str5;
            string str6;
            double num8;
            if (seldom == null)
            {
                return "[]";
            }
            StringBuilder builder = new StringBuilder();
            string str = seldom.Attributes["ID"].Value;
            string[] strArray = GetIDFromPrefix(str.Substring(0, 2));
            // When the prefix type is "1", the item is a single food: it lists itself as its only
            // ingredient, using INWE or a default of 5 as the weight.
            if (strArray[1] == "1")
            {
                num8 = 5.0;
                if (seldom.Attributes["INWE"] != null)
                {
                    num8 = (seldom.Attributes["INWE"].Value == "") ? 5.0 : Convert.ToDouble(seldom.Attributes["INWE"].Value);
                }
                // This and the next line together close the inner list, and the final append
                // closes the outer one.
                builder.Append(string.Concat(new object[] { "['", str, "','", seldom.Attributes["NA"].Value, "','", num8, "',[" }));
                builder.Append(string.Concat(new object[] { "['", str, "','", seldom.Attributes["NA"].Value, "','", num8, "']]" }));
            }
            else
            {
                // Dishes take their ingredients from MS/MB. str5 is the weight shown and str6
                // keeps the dish's own WE as the divisor for scaling.
                XmlNodeList list = seldom.SelectNodes("MS/MB");
                int num9 = 0;
                str5 = seldom.Attributes["WE"].Value;
                str6 = seldom.Attributes["WE"].Value;
                if (DomName.ToLower() == "caiyao")
                {
                    // This applies to the caiyao database with reg.BuildNumber below 9. A dish over 200 is
                    // shown as 150, and every ingredient is scaled by 150 over the dish weight. WE
                    // 300 and an 80 ingredient give 40.0.
                    if ((int.Parse(reg.BuildNumber) < 9) && (double.Parse(str5) > 200.0))
                    {
                        num9 = 150;
                        str5 = "150";
                    }
                }
                builder.Append(string.Concat(new object[] { "['", str, "','", seldom.Attributes["NA"].Value, "','", str5, "',[" }));
                for (int i = 0; i < list.Count; i++)
                {
                    string s = list[i].Attributes["WE"].Value;
                    // num9 is set only by the caiyao branch above; otherwise each ingredient's WE
                    // is written unchanged.
                    if (num9 > 0)
                    {
                        num8 = Convert.ToDouble(Convert.ToDouble(s) * (Convert.ToDouble(str5) / Convert.ToDouble(str6)));
                        s = num8.ToString("F1");
                    }
                    builder.Append(string.Concat(new object[] { "['", list[i].Attributes["ID"].Value, "','", list[i].Attributes["NA"].Value, "','", s, "']," }));
                }
                // The trailing comma is removed only when at least one ingredient was written, so
                // an empty dish gives an empty list.
                if (list.Count > 0)
                {
                    builder.Remove(builder.Length - 1, 1);
                }
                builder.Append("]");
            }
            builder.Append("]");
            return builder.ToString();
        }

        /// <summary>
        /// Adds up the WE of every MS/MB ingredient. A dish without ingredients is reported as 100,
        /// not 0.
        /// </summary>
        public static double GetDishWeight(XmlNode Dish)
        {
            double num = 0.0;
            XmlNodeList list = Dish.SelectNodes("MS/MB");
            if (list.Count == 0)
            {
                return 100.0;
            }
            for (int i = 0; i < list.Count; i++)
            {
                num += Convert.ToDouble(list[i].Attributes["WE"].Value);
            }
            return num;
        }

        /// <summary>
        /// Applies edits to a plan document chosen by imgstate ("1" to "4"), then refreshes the
        /// sums of that plan. str holds records split by Sp.s2, each with fields split by Sp.s3.
        /// Field 0 is the meal ID, 2 the food ID, 3 LOCK, 4 index, 5 is passed to CreateNewNode,
        /// and 6 is the new weight.
        /// </summary>
        public static void UpdateTempDom(string curdate, string imgstate, string strhead, string str, string state, string isExc, string FoodAttr)
        {
            string nodename = "";
            switch (imgstate)
            {
                case "1":
                    nodename = "tempPantry1";
                    break;

                case "2":
                    nodename = "tempScheme";
                    break;

                case "3":
                    nodename = "tempPantry2";
                    break;

                case "4":
                    nodename = "tempPantry3";
                    break;
            }
            // A missing plan document is created from "Scheme" before any record is applied.
            if (DomDataBase.instance().domDB[nodename] == null)
            {
                CreateNewDom("Scheme", nodename);
            }
            string[] strArray = str.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[][] strArray2 = new string[strArray.Length][];
            for (int j = 0; j < strArray.Length; j++)
            {
                strArray2[j] = strArray[j].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            }
            // State "1" rescales existing dishes. A dish is matched on curdate in any meal by both
            // ID and index, resized to field 6, and has its LOCK and index set again.
            if (state == "1")
            {
                for (int k = 0; k < strArray2.Length; k++)
                {
                    XmlNode newChild;
                    XmlNode node4 = ((XmlDocument)DomDataBase.instance().domDB[nodename]).SelectSingleNode("//FO/DAY[@ID='" + curdate + "']/ME/F[@ID='" + strArray2[k][2] + "' and @index='" + strArray2[k][4] + "']");
                    if (node4 != null)
                    {
                        double num2 = Function.DoubleParse(node4.Attributes["C"].Value);
                        UpdateDishContent(node4, Function.DoubleParse(strArray2[k][6]), null);
                        SetAttribute(node4, "LOCK", strArray2[k][3]);
                        SetAttribute(node4, "index", strArray2[k][4]);
                    }
                    // When the matched dish sits in a different meal from field 0, appending it to
                    // that meal's node moves it, because the DOM takes it out of its old parent.
                    if ((node4 != null) && (node4.ParentNode.Attributes["ID"].Value != strArray2[k][0]))
                    {
                        newChild = GetMealNode(nodename, curdate, strArray2[k][0]);
                        newChild.AppendChild(node4);
                    }
                }
            }
            else if (state == "2")
            {
                // State "2" adds new dishes. A dish is appended only when the food ID exists in
                // its database, and the node made by CreateNewNode is otherwise unused.
                for (int m = 0; m < strArray2.Length; m++)
                {
                    XmlNode node8 = GetMealNode(nodename, curdate, strArray2[m][0]);
                    string[] strArray3 = GetIDFromPrefix(strArray2[m][2].Substring(0, 2));
                    XmlNode node6 = CreateNewNode(nodename, "F", strArray2[m][2], strArray2[m][5]);
                    XmlNode node7 = ((XmlDocument)DomDataBase.instance().domDB[strArray3[0]]).SelectSingleNode("//FO[@ID='" + strArray2[m][2] + "']");
                    if (node7 != null)
                    {
                        if (node7.Attributes["WE"] != null)
                        {
                            Function.DoubleParse((node7.Attributes["WE"].Value == "") ? "0" : node7.Attributes["WE"].Value);
                        }
                        // The new dish is imported into the plan document so that it can be
                        // appended there. It then gets FTY from the prefix and is rescaled with
                        // the database entry as its RN source.
                        node6 = ((XmlDocument)DomDataBase.instance().domDB[nodename]).ImportNode(InitDishContent(node7), true);
                        SetAttribute(node6, "FTY", strArray3[1]);
                        SetAttribute(node6, "LOCK", strArray2[m][3]);
                        SetAttribute(node6, "index", strArray2[m][4]);
                        UpdateDishContent(node6, Function.DoubleParse(strArray2[m][6]), node7);
                        node8.AppendChild(node6);
                    }
                }
            }
            else if (state == "3")
            {
                // State "3" replaces one dish, found by the index in the first record only. Each
                // record replaces the node placed by the record before it, so with several records
                // only the last one stays in the plan.
                XmlNode node9 = ((XmlDocument)DomDataBase.instance().domDB[nodename]).SelectSingleNode("//FO/DAY[@ID='" + curdate + "']//F[@index='" + strArray2[0][4] + "']");
                for (int n = 0; n < strArray2.Length; n++)
                {
                    string[] strArray4 = GetIDFromPrefix(strArray2[n][2].Substring(0, 2));
                    XmlNode node10 = ((XmlDocument)DomDataBase.instance().domDB[strArray4[0]]).SelectSingleNode("//FO[@ID='" + strArray2[n][2] + "']");
                    if (node10.Attributes["WE"] != null)
                    {
                        Function.DoubleParse((node10.Attributes["WE"].Value == "") ? "0" : node10.Attributes["WE"].Value);
                    }
                    XmlNode oldDish = node9;
                    node9 = ((XmlDocument)DomDataBase.instance().domDB[nodename]).ImportNode(InitDishContent(node10), true);
                    SetAttribute(node9, "LOCK", strArray2[n][3]);
                    SetAttribute(node9, "index", strArray2[n][4]);
                    SetAttribute(node9, "FTY", strArray4[1]);
                    UpdateDishContent(node9, Function.DoubleParse(strArray2[n][6]), node10);
                    // When no dish matched the index, no record is inserted.
                    if ((oldDish != null) && (oldDish.ParentNode != null))
                    {
                        oldDish.ParentNode.ReplaceChild(node9, oldDish);
                    }
                }
            }
            else if (state == "4")
            {
                // State "4" deletes each dish matched by meal, ID and index on curdate; a record
                // that matches nothing is skipped.
                for (int num5 = 0; num5 < strArray2.Length; num5++)
                {
                    XmlNode node11 = ((XmlDocument)DomDataBase.instance().domDB[nodename]).SelectSingleNode("//FO/DAY[@ID='" + curdate + "']/ME[@ID='" + strArray2[num5][0] + "']/F[@ID='" + strArray2[num5][2] + "'and @index='" + strArray2[num5][4] + "']");
                    if (node11 != null)
                    {
                        node11.ParentNode.RemoveChild(node11);
                    }
                }
            }
            else if (state == "5")
            {
                // State "5" removes the whole meal named in the first record.
                XmlNode oldChild = ((XmlDocument)DomDataBase.instance().domDB[nodename]).SelectSingleNode("//FO/DAY[@ID='" + curdate + "']/ME[@ID='" + strArray2[0][0] + "']");
                if (oldChild != null)
                {
                    oldChild.ParentNode.RemoveChild(oldChild);
                }
                else
                {
                    oldChild = GetMealNode(nodename, curdate, strArray2[0][0]);
                }
            }
            // The sum index is imgstate minus 1, so plans "1" to "4" map to 0 to 3.
            DrawingDeal.UpdateSumDom((XmlDocument)DomDataBase.instance().domDB[nodename], int.Parse(imgstate) - 1, isExc, curdate, false);
        }
    }
}
