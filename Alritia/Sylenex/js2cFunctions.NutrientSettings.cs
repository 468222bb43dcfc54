/*
 * Turns an XML document kept under the key "Nutrition" in DomDataBase's domDB table into array
 * literal text with quoted strings, and writes selection flags and "standard" values back to it.
 * It also builds per-crowd food usage plans. GetNutritionStr and saveNutrition both reset
 * WeekPantry.arrNutritions to the N2 codes whose IS flag is "1". getNutrition's entries have the
 * layout that getNutritionStand searches for its advice text. SetPantryManageDom collects dish
 * items from a crowd's plan periods through SetFoodsList and scales their weights by crowd size.
 * It merges them into the "<crowd>After" document as FO nodes keyed by date, using GetSpellHead
 * for each food's CODE, and returns array text plus HTML table rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Alritia.Sylenex;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Builds one entry per Type with its Nutrition rows as ['N1','N2','U1(U2)',text,'IS'].
        /// Example: one Type "A" holding one Nutrition with N1="x", N2="y", U1="g", U2="u", text
        /// "t" and IS="1" gives "[['A',[['x','y','g(u)','t','1']]]]". Values are inserted unescaped
        /// between single quotes.
        /// </summary>
        public static string GetNutritionStr()
        {
            // Loads the document on first use; the casts below assume the key is filled
            // afterwards.
            if (DomDataBase.instance().domDB["Nutrition"] == null)
                js2cFunctions.GetRootDomID("Nutrition", null, null, null, null, null);
            XmlNodeList xnlType = ((XmlNode)DomDataBase.instance().domDB["Nutrition"]).SelectNodes("//Nutritions/Type");
            StringBuilder xmlTags = new StringBuilder("[");
            StringBuilder foodType = new StringBuilder();
            for (int i = 0; i < xnlType.Count; i++)
            {
                // Relative path, so only this Type's own Nutrition children are taken.
                XmlNodeList xnlNutrition = xnlType[i].SelectNodes("Nutrition");
                xmlTags.Append("['" + xnlType[i].Attributes["Name"].Value + "',[");

                for (int j = 0; j < xnlNutrition.Count; j++)
                {
                    xmlTags.Append("['" + xnlNutrition[j].Attributes["N1"].Value + "','" + xnlNutrition[j].Attributes["N2"].Value + "','"
                        + xnlNutrition[j].Attributes["U1"].Value + "(" + xnlNutrition[j].Attributes["U2"].Value + ")" + "','"
                        + xnlNutrition[j].InnerText + "','" + xnlNutrition[j].Attributes["IS"].Value + "'],");
                    if (xnlNutrition[j].Attributes["IS"].Value == "1") foodType.Append(xnlNutrition[j].Attributes["N2"].Value + ",");
                }
                // Drops the trailing comma only when a row was written, so an empty Type becomes
                // ['Name',[]].
                if (xnlNutrition.Count > 0) xmlTags.Remove(xmlTags.Length - 1, 1);
                xmlTags.Append("]],");
            }
            // With no Type nodes the builder holds just "[", which is removed, so the result is
            // "]".
            xmlTags.Remove(xmlTags.Length - 1, 1).Append("]");
            // When nothing is flagged, arrNutritions keeps its previous value instead of being
            // emptied.
            if (foodType.Length > 0)
                WeekPantry.arrNutritions = foodType.ToString().Trim(',').Split(',');
            return xmlTags.ToString();
        }
        /// <summary>
        /// Input records are separated by Sp.s6, and each record's fields by Sp.s4: an N2 code,
        /// then the new IS value. Returns "1" after saving, or "0" if anything throws, such as an
        /// unknown code (null node) or a record without a second field. Flags set before a failure
        /// stay in the in-memory document, but Save is not reached.
        /// </summary>
        public static string saveNutrition(string str)
        {
            try
            {
                if (DomDataBase.instance().domDB["Nutrition"] == null)
                    js2cFunctions.GetRootDomID("Nutrition", null, null, null, null, null);
                string[] arANutrition = str.Split(new string[] { Sp.s6 }, System.StringSplitOptions.None);
                StringBuilder foodType = new StringBuilder();
                for (int i = 0; i < arANutrition.Length; i++)
                {
                    string[] arItem = arANutrition[i].Split(new string[] { Sp.s4 }, System.StringSplitOptions.None);
                    // The "//" path searches the whole document, so the first Nutrition with that
                    // N2 under any Type is updated.
                    XmlNode xnNode = ((XmlNode)DomDataBase.instance().domDB["Nutrition"]).SelectSingleNode("//Nutritions/Type/Nutrition[@N2='" + arItem[0] + "']");
                    xnNode.Attributes["IS"].Value = arItem[1];
                    if (xnNode.Attributes["IS"].Value == "1") foodType.Append(xnNode.Attributes["N2"].Value + ",");
                }
                // arrNutritions is rebuilt only from records in this call that were set to "1",
                // not from every flagged node in the document.
                if (foodType.Length > 0)
                    WeekPantry.arrNutritions = foodType.ToString().Trim(',').Split(',');
                DomDataBase.instance().Save("Nutrition");
            }
            catch
            {
                return "0";
            }
            return "1";
        }
        /// <summary>
        /// With type "1", returns every N2 code joined by Sp.s4. Any other value returns them as a
        /// bracketed list of quoted strings, e.g. codes A and B give "['A','B']", and no codes give
        /// "[]".
        /// </summary>
        public static string GetNutritionName(string type)
        {
            if (DomDataBase.instance().domDB["Nutrition"] == null)
                js2cFunctions.GetRootDomID("Nutrition", null, null, null, null, null);
            XmlNodeList xnlNutrition = ((XmlNode)DomDataBase.instance().domDB["Nutrition"]).SelectNodes("//Nutritions/Type/Nutrition");
            StringBuilder nutritionList = new StringBuilder();
            if (type == "1")
            {
                for (int i = 0; i < xnlNutrition.Count; i++)
                {
                    nutritionList.Append(xnlNutrition[i].Attributes["N2"].Value + Sp.s4);
                }
                // Removes the trailing separator by its own length, so multi-character separators
                // are stripped whole.
                if (nutritionList.Length != 0) nutritionList.Remove(nutritionList.Length - Sp.s4.Length, Sp.s4.Length);
                return nutritionList.ToString();
            }
            for (int i = 0; i < xnlNutrition.Count; i++)
            {
                nutritionList.Append("'" + xnlNutrition[i].Attributes["N2"].Value + "',");
            }
            if (nutritionList.Length != 0) nutritionList.Remove(nutritionList.Length - 1, 1);
            return "[" + nutritionList.ToString() + "]";
        }
        /// <summary>
        /// The three arrays are parallel by index: code, default standard and food advice text.
        /// Each entry is ['code','N1',standard,'foods'], with the standard unquoted as a number. It
        /// comes from the node's "standard" attribute, written by BtnSaveNutrition, or from
        /// arStand. Example: a CAL node without that attribute yields ['CAL','&lt;its
        /// N1&gt;',80,'…'].
        /// </summary>
        public static string getNutrition()
        {
            if (DomDataBase.instance().domDB["Nutrition"] == null)
                js2cFunctions.GetRootDomID("Nutrition", null, null, null, null, null);
            string[] arNutritionName = { "CAL", "PRO", "VA2", "VB1", "VB2", "VC", "CA", "FE", "ZN" };
            string[] arStand = { "80", "80", "80", "80", "80", "80", "75", "80", "70" };
            string[] arFoodName = { "米、面、花生油、五花肉、糖等食品", "豆制品、鱼、虾、鸡蛋、瘦肉、花生米等食品", "肝类食物，如鸡肝、鸭肝等食品", "小麦胚粉、葵花籽仁、玉米片等食品",
                                     "元菇、血红菇、蘑菇等食品", "新鲜蔬菜水果等食品", "豆制品、奶类、虾皮、芝麻酱等食品", "猪肝、鸡肝、瘦肉、猪血、海带、紫菜、芝麻酱等食品", "动物内脏、核桃、瓜子等食品" };
            StringBuilder xmlTags = new StringBuilder("[");
            XmlDocument xNutrition = new XmlDocument();
            xNutrition = (XmlDocument)DomDataBase.instance().domDB["Nutrition"];
            for (int i = 0; i < arNutritionName.Length; i++)
            {
                // No null check here, so every code in arNutritionName must exist as an N2 or the
                // next line throws, and nothing catches it.
                XmlNode xnNutrition = xNutrition.SelectSingleNode("//Nutritions/Type/Nutrition[@N2='" + arNutritionName[i] + "']");
                 xmlTags.Append("['" + arNutritionName[i] + "','" + xnNutrition.Attributes["N1"].Value + "'," + ((xnNutrition.Attributes["standard"] != null) ? xnNutrition.Attributes["standard"].Value : arStand[i]) + ",'" + arFoodName[i] + "'],");
            }
            xmlTags.Remove(xmlTags.Length - 1, 1).Append("]");
            return xmlTags.ToString();
        }
        /// <summary>
        /// Records are separated by Sp.s2, and fields by Sp.s1: an N2 code, then its standard. The
        /// value replaces an existing "standard" attribute or is added as a new one. Returns "1"
        /// after saving and "0" on any exception, for example an unknown code.
        /// </summary>
        public static string BtnSaveNutrition(string strNutri)
        {
            try
            {
                if (DomDataBase.instance().domDB["Nutrition"] == null)
                    js2cFunctions.GetRootDomID("Nutrition", null, null, null, null, null);

                foreach (string strItem in strNutri.Split(new string[] { Sp.s2 }, System.StringSplitOptions.None))
                {

                    string[] items = strItem.Split(new string[] { Sp.s1 }, System.StringSplitOptions.None);

                    XmlNode xnNode = ((XmlNode)DomDataBase.instance().domDB["Nutrition"]).SelectSingleNode("//Nutritions/Type/Nutrition[@N2='" + items[0] + "']");
                    if (xnNode.Attributes["standard"] != null)
                    {
                        xnNode.Attributes["standard"].Value = items[1];
                    }
                    else
                    {
                        xml.CreateNodeAttribute(xnNode, "standard", items[1]);
                    }
                }
                DomDataBase.instance().Save("Nutrition");
            }
            catch
            {
                return "0";
            }
            return "1";
        }
        public static string getNutritionStand(string name, string value, object[] objs)
        {
            for (int i = 0; i < objs.Length; i++)
            {
                object[] jsMin = (object[])objs[i];
                if (name == jsMin[0].ToString())
                {
                    double minValue = Convert.ToDouble(value);
                    if (minValue < Convert.ToDouble(jsMin[2].ToString()))
                    {
                        return "<p style='margin-left:15px;'>" + jsMin[1].ToString() + "偏低（" + jsMin[2].ToString() + "%）,建议增加" + jsMin[3].ToString() + "</p>";
                    }
                    else if (minValue > 120 && minValue <= 145)
                    {
                        return "<p style='margin-left:15px;'>" + jsMin[1].ToString() + "偏高，建议减少" + jsMin[3].ToString() + "</p>";
                    }
                    else if (minValue > 145)
                    {
                        return "<p style='margin-left:15px;'>" + jsMin[1].ToString() + "太高了，建议减少" + jsMin[3].ToString() + "</p>";
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Returns a letter A to Z depending on where the first two bytes of the text fall among
        /// ascending bounds of the GB2312 code page.
        /// </summary>
        public static string GetSpellHead(string Charactor)
        {
            System.String str = Charactor;
            System.Byte[] bytes = System.Text.Encoding.GetEncoding("GB2312").GetBytes(str);
            // A text that encodes to fewer than two bytes, such as an empty string or a single
            // ASCII character, is returned unchanged.
            if (bytes.Length > 1)
            {
                int byte1 = bytes[0] & 0x00ff;
                int byte2 = bytes[1] & 0x00ff;
                // Combines the first two bytes big-endian, so the result lies between 0 and 65535.
                int intCode = byte1 * 256 + byte2;
                int[] aPYCode = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119,
                                48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698,
                                52698, 52698, 52980, 53689, 54481 };
                // Index i covers the half-open range from aPYCode[i] up to the next bound, and the
                // last range ends at 55290. Where two neighbouring bounds are equal, that range is
                // empty and its letter is never returned. Codes outside all ranges fall through to
                // "*".
                for (int i = 0; i < 26; i++)
                {
                    int pos2 = 55290;
                    if (i != 25) pos2 = aPYCode[i + 1];
                    if (aPYCode[i] <= intCode && intCode < pos2)
                        return ((char)('A' + i)).ToString();
                }
                return "*";
            }
            else
            {
                return Charactor;
            }

        }
        /// <summary>
        /// 删除本月生成的所用数据包括人群的菜谱本月计划
        /// </summary>
        public static void DeletePantryManage(string crowdId, string strY, string strM)
        {
            // The plan data for a crowd lives in a separate document keyed by the crowd ID plus
            // "After".
            string afterID = crowdId + "After";
            if (DomDataBase.instance().domDB[afterID] == null)
                LoadXmlDom(afterID);
            // Year and month are joined as given, so they must match the stored FO ID text
            // exactly.
            string strDate = strY + "-" + strM;
            XmlNodeList xnlF = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectNodes("//F/FO[@ID='" + strDate + "']");
            // Walks from the end so that removing a node does not shift the positions of nodes
            // still to be visited.
            for (int i = xnlF.Count - 1; i > -1; i--)
            {
                xnlF[i].ParentNode.RemoveChild(xnlF[i]);
            }
            DomDataBase.instance().Save(afterID);
        }
        /// <summary>
        /// Month-only form: the empty week number selects the monthly plan path.
        /// </summary>
        public static string SetPantryManageDom(string crowdId, string strdate, string SetType)
        {
            return js2cFunctions.SetPantryManageDom(crowdId, strdate, SetType, "");
        }
        /// <summary>
        /// Returns null when no monthly plan exists for this crowd and date. Otherwise it returns
        /// array text, then Sp.s1, then a tbody of rows. A week number other than empty or "-1"
        /// switches to week mode. In that mode, strdate gains a "-week" suffix and the headcount
        /// comes from the default crowd FO's QU child. In month mode the count is the Num attribute
        /// of the Pantryplan FO with ID "Pp"+strdate and this crowd's CID.
        /// </summary>
        public static string SetPantryManageDom(string crowdId, string strdate, string SetType, string weekNo)
        {
            string afterID = crowdId + "After";
            if (DomDataBase.instance().domDB[afterID] == null)
                LoadXmlDom(afterID);
            if (DomDataBase.instance().domDB[crowdId] == null)
                js2cFunctions.LoadXmlDom(crowdId);
            if (DomDataBase.instance().domDB["crowd"] == null)
                js2cFunctions.LoadXmlDom("crowd");
            if (DomDataBase.instance().domDB["Pantryplan"] == null)
                js2cFunctions.LoadXmlDom("Pantryplan");
            int intCrowdNum = 0;
            if (!String.IsNullOrEmpty(weekNo) && weekNo != "-1")
            {
                strdate = strdate + "-" + weekNo;
                // Falls back to the FO with ID 'Updefault' when no crowd is marked DEF='1'; if
                // neither exists, the next line throws outside any catch.
                XmlNode xnlCrowd = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@DEF='1']");
                if (xnlCrowd == null)
                {
                    xnlCrowd = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID='Updefault']");
                }

                XmlNode xnlQuneNum = xnlCrowd.SelectSingleNode("QU");
                intCrowdNum = int.Parse(xnlQuneNum.InnerXml);
            }
            else
            {
                XmlNode xnlCrowd = ((XmlDocument)DomDataBase.instance().domDB["Pantryplan"]).SelectSingleNode("//FO[@ID='Pp" + strdate + "' and @CID='" + crowdId + "']");
                if (xnlCrowd == null)//判断当月是否有人群月计划
                    return null;
                else
                {
                    intCrowdNum = int.Parse(xnlCrowd.Attributes["Num"].Value);
                }
            }
            string[] arDate = strdate.Split('-');
            // Previous month from the first two date fields, which stay year and month even in
            // week mode. Month 1 of year Y gives "(Y-1)-12", and month 5 gives "Y-04" through the
            // "00" format.
            string lastMonth = int.Parse(arDate[1]) == 1 ? (int.Parse(arDate[0]) - 1) + "-12" : arDate[0] + "-" + (int.Parse(arDate[1]) - 1).ToString("00");
            StringBuilder htmlPM = new StringBuilder("<tbody>");
            StringBuilder xmlPM = new StringBuilder();
            Dictionary<string, FoodObject> hsFoods = new Dictionary<string, FoodObject>();
            Dictionary<string, string> hsCacheFoods = new Dictionary<string, string>();

            // A detached staging element: food nodes are built here first, then merged into the
            // document.
            XmlNode xnTF = ((XmlDocument)DomDataBase.instance().domDB[afterID]).CreateElement("TF");

            // strMonth drops the dashes; in week mode it is rebuilt from year and month only, so
            // the week suffix does not enter the XPath comparison.
            string strMonth = strdate.Replace("-", "");
            #region 设置
            if (!String.IsNullOrEmpty(weekNo) && weekNo != "-1")
            {
                string[] arStrDate = strdate.Split('-');
                strMonth = arStrDate[0] + arStrDate[1];
            }
            // Holds the second dash-separated field, which is the month.
            string strDay = strdate.Split('-')[1];
            XmlNodeList temp = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectNodes("//FO[@ID='" + strdate + "']");
            // Any exception inside is caught and ignored. The result is then built from whatever
            // the two builders hold at that point, and the save is skipped.
            try
            {
                #region 分析培育空间的年月计划表
                //1选择某个月的计划 2选择某一周的计划
                XmlNodeList xnlRoot = null;
                if (!String.IsNullOrEmpty(weekNo) && weekNo != "-1")
                {
                    // Selects plan periods whose SD or ED, with dashes removed, begins with
                    // strMonth, so periods starting or ending in that month both match. Week mode
                    // also requires NO to equal the week number.
                    xnlRoot = ((XmlDocument)DomDataBase.instance().domDB[crowdId]).SelectNodes("//FO[(substring(translate(@SD,'-',''),1,6)='" + strMonth + "' or substring(translate(@ED,'-',''),1,6)='" + strMonth + "') and @NO='" + weekNo + "']");
                }
                else
                {
                    xnlRoot = ((XmlDocument)DomDataBase.instance().domDB[crowdId]).SelectNodes("//FO[substring(translate(@SD,'-',''),1,6)='" + strMonth + "' or substring(translate(@ED,'-',''),1,6)='" + strMonth + "']");
                }
                for (int o = 0; o < xnlRoot.Count; o++)
                {
                    string strStartDate = xnlRoot[o].Attributes["SD"].Value;
                    string strEndDate = xnlRoot[o].Attributes["ED"].Value;
                    string strSmonth = strStartDate.Split('-')[1];
                    string strEmonth = strEndDate.Split('-')[1];
                    XmlNode xnMonth = null;
                    // Periods not flagged IS='1' take their content from the flagged FO sharing
                    // the same CNO. Only a shallow clone is made; its children are then filled
                    // from GetPantryNodeXml.
                    if (xnlRoot[o].Attributes["IS"].Value == "1")
                        xnMonth = xnlRoot[o].CloneNode(false);
                    else
                        xnMonth = ((XmlDocument)DomDataBase.instance().domDB[crowdId]).SelectSingleNode("//FO[@CNO='" + xnlRoot[o].Attributes["CNO"].Value + "' and @IS='1']").CloneNode(false);

                    xnMonth.InnerXml = GetPantryNodeXml(xnMonth.Attributes["ID"].Value, crowdId);
                    XmlNodeList wDayPantry = null;
                    // A period inside one month contributes every day's MB items. If it ends in
                    // the requested month, only DAY IDs above the DateDiff from its start to the
                    // 1st of that month are kept. Otherwise it starts in the requested month, and
                    // only DAY IDs below DateDiff to the 1st of its end month plus one are kept.
                    if (strSmonth == strEmonth)
                        wDayPantry = xnMonth.SelectNodes("DAY/ME/F/MB");
                    else if (strEmonth == strDay)
                    {

                        int intDayDiff = Function.DateDiff(DateTime.Parse(strStartDate), DateTime.Parse((arDate[0] + "-" + arDate[1] + "-01")));
                        wDayPantry = xnMonth.SelectNodes("DAY[@ID>'" + intDayDiff + "']/ME/F/MB");
                    }
                    else
                    {
                        string[] arEndDate = strEndDate.Split('-');
                        string strME = arEndDate[0] + "-" + arEndDate[1] + "-01";
                        int intDayDiff = Function.DateDiff(DateTime.Parse(strStartDate), DateTime.Parse(strME)) + 1;
                        wDayPantry = xnMonth.SelectNodes("DAY[@ID<'" + intDayDiff + "']/ME/F/MB");
                    }
                    for (int j = 0; j < wDayPantry.Count; j++)
                    {
                        // Accumulates each item's weight into hsFoods, merged by food ID and by
                        // name.
                        SetFoodsList(wDayPantry[j], hsFoods, hsCacheFoods);
                    }
                }
                #endregion

                //从每日菜谱再次简化月计划
                foreach (FoodObject foodobject in hsFoods.Values)
                {
                    // Scales the summed weight by headcount and divides by 500, with two decimals.
                    // Example: weight "250" with 40 people gives 250 × 40 / 500 = "20.00".
                    string strWeight = (Function.DoubleParse(foodobject.Weight) * Convert.ToInt32(intCrowdNum) / 500d).ToString("F2");

                    string foodCode = "";
                    string strName = foodobject.Name;
                    // An empty name is looked up on an existing F node in the After document; if
                    // none is found, both name and CODE stay empty.
                    if (strName == "")
                    {
                        XmlNode xnlFood = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + foodobject.ID + "']");
                        if (xnlFood != null)
                        {
                            strName = xnlFood.Attributes["NA"].Value;
                            foodCode = js2cFunctions.GetSpellHead(strName.Substring(0, 1));
                        }
                    }
                    else
                    {
                        foodCode = js2cFunctions.GetSpellHead(foodobject.Name.Substring(0, 1));
                    }
                    XmlNode xnF = js2cFunctions.CreateNewNode(afterID, "F", foodobject.ID, strName);
                    XmlNode xnFO = null;

                    xnFO = js2cFunctions.CreateNewNode(afterID, "FO", strdate, null);

                    SetAttribute(xnF, "CY", foodobject.CY);
                    SetAttribute(xnF, "CODE", foodCode);
                    // Starts each FO with the planned amount and price. ACTUAL, ADDIN, ADDUP, OP
                    // and TO start blank and are only used when the date has no FO yet.
                    SetAttribute(xnFO, "PLAN", strWeight);
                    SetAttribute(xnFO, "ACTUAL", "");
                    SetAttribute(xnFO, "ADDIN", string.Empty);
                    SetAttribute(xnFO, "ADDUP", string.Empty);
                    SetAttribute(xnFO, "OP", string.Empty);
                    SetAttribute(xnFO, "PR", foodobject.Price);
                    SetAttribute(xnFO, "TO", string.Empty);

                    xnF.AppendChild(xnFO);
                    xnTF.AppendChild(xnF);
                }

                #region 分析本月是否已经形成计划 保存本月的月计划
                // Merging keeps earlier entries: an existing FO for this date gets only PLAN and
                // its parent's CY updated, so ACTUAL, ADDUP, OP and other values entered earlier
                // survive.
                XmlNodeList xnlChild = xnTF.ChildNodes;
                foreach (XmlNode xn in xnlChild)
                {

                    XmlNode xnNowDate = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + xn.Attributes["ID"].Value + "']/FO[@ID='" + strdate + "']");
                    if (xnNowDate == null)
                    {
                        //新增加
                        XmlNode xnF = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + xn.Attributes["ID"].Value + "']");
                        // A food unknown to the document is imported whole, together with its new
                        // FO, under the FK node. A known food only receives a shallow copy of the
                        // FO, which carries its attributes.
                        if (xnF == null)
                        {
                            xnF = ((XmlDocument)DomDataBase.instance().domDB[afterID]).ImportNode(xn, true);
                            ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//FK").AppendChild(xnF);
                        }
                        else
                        {
                            xnF.AppendChild(((XmlDocument)DomDataBase.instance().domDB[afterID]).ImportNode(xn.ChildNodes[0], false));
                        }

                        // Carries last month's OP over to the new FO when a previous-month entry
                        // exists.
                        XmlNode xnLast = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + xn.Attributes["ID"].Value + "']/FO[@ID='" + lastMonth + "']");
                        if (xnLast != null)
                            SetAttribute(xnF.SelectSingleNode("FO[@ID='" + strdate + "']"), "OP", xnLast.Attributes["OP"].Value);
                    }
                    else
                    {
                        //计划用量
                        SetAttribute(xnNowDate, "PLAN", xn.ChildNodes[0].Attributes["PLAN"].Value);
                        SetAttribute(xnNowDate.ParentNode, "CY", xn.Attributes["CY"].Value);
                    }

                }

                #endregion
                // Row counter passed to PantryManageHTML, increasing across all categories.
                int intFoodCount = 0;

                // Fixes the order of categories in the output. Foods whose CY is not one of these
                // strings, the last being empty, are never listed.
                string[] arFoodCate = new string[]{
                    "谷类(细粮)","谷类(杂粮)","糕点","干豆类","豆制品",
                    "蔬菜类","咸菜类","菌藻类","水果","干果类","果制品","饮料",
                    "鲜奶","奶类制品",
                    "蛋类","猪肉类","牛羊肉类","鸡鸭肉类","肝类","肉制品","鱼类","虾蟹类","软体动物",
                    "糖类","油脂类","调味品","淀粉类",""};
                for (int k = 0; k < arFoodCate.Length; k++)
                {
                    // Asks for this category's foods that have an FO for strdate, with @NA
                    // ascending as the sort arguments.
                    XPathNodeIterator xnlSel = Function.GetOrderData(afterID, "//F[@CY='" + arFoodCate[k] + "' and FO[@ID='" + strdate + "']]", "@NA", XmlSortOrder.Ascending, XmlDataType.Text);
                    while (xnlSel.MoveNext())
                    {
                        XmlNode SelDish = ((XmlDocument)DomDataBase.instance().domDB[afterID]).CreateElement("SEL");
                        // Wraps the iterator's current node as XML so its ID can be read. The live
                        // node is then found again in the document by ID and CY.
                        SelDish.InnerXml = xnlSel.Current.OuterXml;
                        XmlNode xnNowDate = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + SelDish.ChildNodes[0].Attributes["ID"].Value + "' and @CY='" + arFoodCate[k] + "']/FO[@ID='" + strdate + "']");

                        XmlNode xnLastInput = ((XmlDocument)DomDataBase.instance().domDB[afterID]).SelectSingleNode("//F[@ID='" + xnNowDate.ParentNode.Attributes["ID"].Value + "']/FO[@ID='" + lastMonth + "']");
                        string strOP = "";
                        if (xnLastInput != null)
                        {
                            strOP = xnLastInput.Attributes["OP"].Value;
                        }





                        //价格
                        if (xnNowDate.Attributes["PR"] == null)
                        {
                            // FO nodes created by earlier runs may lack PR; the price is taken
                            // from this run's hsFoods. A food missing there throws
                            // KeyNotFoundException, which ends the listing through the outer
                            // catch.
                            FoodObject foodObj = hsFoods[xnNowDate.ParentNode.Attributes["ID"].Value];
                            SetAttribute(xnNowDate, "PR", foodObj.Price);
                        }
                        //差异
                        string strED = xnNowDate.Attributes["ADDUP"].Value == "" ? "" : double.Parse(xnNowDate.Attributes["ADDUP"].Value).ToString("F2").Replace(".00", "");
                        //总价
                        double strTP = double.Parse(xnNowDate.Attributes["ACTUAL"].Value == string.Empty ? "0" : xnNowDate.Attributes["ACTUAL"].Value)
                                            * double.Parse(xnNowDate.Attributes["PR"].Value == string.Empty ? "0" : xnNowDate.Attributes["PR"].Value);

                        // strED formats ADDUP to two decimals and removes ".00", so "3" becomes
                        // "3" and "2.5" becomes "2.50". strTP is ACTUAL × PR with blanks counted
                        // as 0, e.g. 2 × 3.5 → "7.00". Both outputs carry the same fields in the
                        // same order. The array row additionally has an empty third field, giving
                        // 13 fields against these 12.
                        string[] values = new string[]{
                            xnNowDate.ParentNode.Attributes["CY"].Value,
                            xnNowDate.ParentNode.Attributes["ID"].Value,
                            xnNowDate.ParentNode.Attributes["NA"].Value,
                            xnNowDate.Attributes["PLAN"].Value,
                            xnNowDate.Attributes["ACTUAL"].Value,
                            string.Empty,
                            strED,
                            xnNowDate.Attributes["OP"].Value,
                            strOP,
                            xnNowDate.Attributes["PR"].Value,
                            strTP.ToString("F2"),
                            xnNowDate.ParentNode.Attributes["CODE"].Value
                        };
                        xmlPM.Append("['" + xnNowDate.ParentNode.Attributes["CY"].Value + "','"
                                + xnNowDate.ParentNode.Attributes["ID"].Value + "','','"
                                + xnNowDate.ParentNode.Attributes["NA"].Value + "','"
                                + xnNowDate.Attributes["PLAN"].Value + "','"
                                + xnNowDate.Attributes["ACTUAL"].Value + "','"
                                + string.Empty + "','"
                                + strED + "','"
                                + xnNowDate.Attributes["OP"].Value + "','"
                                + strOP + "','"
                                + xnNowDate.Attributes["PR"].Value + "','"
                                + strTP.ToString("F2") + "','"
                                + xnNowDate.ParentNode.Attributes["CODE"].Value + "'],");

                        htmlPM.Append(PantryManageHTML(values, intFoodCount));

                        intFoodCount++;
                    }
                }
                // Removes the last comma and closes the inner list; the opening "[" is added on
                // return.
                if (xmlPM.Length > 0)
                    xmlPM.Remove(xmlPM.Length - 1, 1).Append("]");
                // Only SetType "1" writes the After document to storage; otherwise the merged
                // changes remain in memory.
                if (SetType == "1")
                    DomDataBase.instance().Save(afterID);

            }
            catch (Exception)
            {

            }
            #endregion
            // An empty result still keeps the two-part form: "[]", Sp.s1, then an empty tbody.
            if (xmlPM.Length == 0)
            {
                return "[]" + Sp.s1 + "<tbody></tbody>";
            }
            else
                return "[" + xmlPM.ToString() + Sp.s1 + htmlPM.ToString() + "</tbody>";
        }
        /// <summary>
        /// hsCacheFoods maps each food ID seen to its name. When a new ID shares a name with an
        /// earlier one, its weight is added to the earlier ID's entry rather than getting its own.
        /// Example: ID a with WE 100, then ID b with the same name and WE 50, gives
        /// hsFoods[a].Weight "150.00" and no entry for b. IDs that GetFoodorDish cannot resolve are
        /// ignored.
        /// </summary>
        public static void SetFoodsList(XmlNode xnSelDish, Dictionary<string, FoodObject> hsFoods, Dictionary<string, string> hsCacheFoods)
        {
            string strId = xnSelDish.Attributes["ID"].Value;

            string strCY = strId.Substring(0, 2);
            double weight = Function.DoubleParse(xnSelDish.Attributes["WE"].Value);
            if (!hsCacheFoods.ContainsKey(strId))
            {
                //通过菜ID号查找菜的名称
                XmlNode xn = GetFoodorDish(strId);
                if (xn != null)
                {
                    string name = xn.Attributes["NA"].Value;
                    string strKey;
                    // Because b is never added to hsCacheFoods, each later item with ID b repeats
                    // this name search.
                    if (hsCacheFoods.ContainsValue(name))
                    {
                        foreach (string key in hsCacheFoods.Keys)
                        {
                            if (hsCacheFoods[key].ToString() == name)
                            {
                                strKey = key;
                                FoodObject foodobject = hsFoods[strKey];
                                double w = Function.DoubleParse(foodobject.Weight) + weight;
                                foodobject.Weight = w.ToString("F2");
                                // Writes the updated object back under the same key.
                                hsFoods.Remove(strKey);
                                hsFoods.Add(strKey, foodobject);
                            }
                        }
                    }
                    else
                    {

                        FoodObject foodobject = new FoodObject();
                        // The first weight uses the default ToString; later sums are written with
                        // two decimals.
                        foodobject.Weight = weight.ToString();
                        foodobject.ID = strId;
                        foodobject.Name = name;
                        foodobject.CY = xn.Attributes["CY"].Value;
                        // An empty price becomes "0", so later numeric parsing of PR does not see
                        // a blank.
                        foodobject.Price = (xn.Attributes["PR"].Value.Length == 0 ? "0" : xn.Attributes["PR"].Value);
                        foodobject.EP = xn.Attributes["EP"].Value;
                        foodobject.FoodNode = xn.CloneNode(true);
                        hsFoods.Add(strId, foodobject);
                        hsCacheFoods.Add(strId, name);
                    }
                }
            }
            else
            {
                // A repeated ID adds its weight to the existing entry; this relies on the ID being
                // present in hsFoods whenever it is in hsCacheFoods.
                FoodObject foodobject = hsFoods[strId];
                foodobject.Weight = (Function.DoubleParse(foodobject.Weight) + weight).ToString("F2");
                hsFoods.Remove(strId);
                hsFoods.Add(strId, foodobject);
            }
        }
    }
}
