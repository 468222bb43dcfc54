/*
 * Reads and rewrites week-menu XML documents that the DomDataBase singleton keeps in its domDB
 * table, keyed by name and loaded on demand through LoadXmlDom. AdvanceSave applies a batch of
 * delete, copy and move commands to FO nodes and saves once at the end. CreatePantryDom builds the
 * working "tempPantry1" document from a header string and links FO nodes into a group through
 * their CNO and IS attributes. It then numbers foods with SetFoodIndex and hands off to
 * InitWeekPantry or DrawingDeal.UpdateSumDom. AddFoodtoDom and InitDishContent fill in nutrition
 * values from source documents chosen by an ID's first two characters, while GetIntake,
 * CreateDirsNode and GetNutritionValue derive reference intakes from the "crowd", "Class" and
 * "Standard" documents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.Data.SQLite;
namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 每周食谱保存
        /// <summary>
        /// 每周食谱保存
        /// </summary>
        /// <param name="str">保存数据</param>
        public static void AdvanceSave(string str)
        {
            // The input is split on Sp.s1: element 0 names the document and elements 1 through
            // Length-2 are commands. The last element is never processed, so callers end the
            // string with a trailing separator; for example "doc", "cmd", "" gives exactly one
            // command.
            string[] strarr = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string DomName = strarr[0];
            // The document is loaded only when domDB has no entry for it, so every edit below
            // lands on the cached copy that Save writes at the end.
            if (DomDataBase.instance().domDB[DomName] == null)
            {
                LoadXmlDom(DomName);
            }
            string sql = "";
            string errsql = "";
            for (int i = 1; i < strarr.Length - 1; i++)
            {
                // Each command splits on Sp.s2 into an action code and a payload, and the payload
                // splits on Sp.s3 into one or two values that are matched against the SD attribute
                // of FO nodes.
                string[] arr = strarr[i].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
                string[] arr1 = arr[1].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                // Code "0" deletes the FO whose SD equals the first payload value. When that FO
                // has IS "1", ModifyAssociate is called with a null list before the node is
                // removed.
                if (arr[0] == "0")//删除
                {
                    XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@SD='" + arr1[0] + "']");
                    if (xnTemp.Attributes["IS"].Value == "1")
                    {
                        ModifyAssociate(xnTemp, null);
                    }
                    // The SD is read from the node while it is still attached, before RemoveChild
                    // detaches it.
                    DelPantryXml(DomName, xnTemp.Attributes["SD"].Value);
                    xnTemp.ParentNode.RemoveChild(xnTemp);
                    // PantryHistory is emptied and given a single month key, so the
                    // DeletePantryHistory call that follows receives only the month of the deleted
                    // entry.
                    PantryHistory.Clear();
                    // Dropping the last three characters turns a "yyyy-MM-dd" value into
                    // "yyyy-MM", which is used as both key and value.
                    string yyyyMM = arr1[0].Substring(0, arr1[0].Length - 3);
                    PantryHistory.Add(yyyyMM, yyyyMM);
                    DeletePantryHistory(DomName, "");
                }
                else if (arr[0] == "1")//复制
                {
                    // Code "1" copies. The first payload value selects the source FO and the
                    // second is the start value for the copy, which may already belong to another
                    // FO.
                    XmlNode xnSrcTemp = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@SD='" + arr1[0] + "']");
                    XmlNode xnToTemp = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@SD='" + arr1[1] + "']");
                    // CloneSchemeNode builds the copy with a shallow clone, so it carries the
                    // source's attributes but none of its DAY children.
                    XmlNode xnclonTemp = CloneSchemeNode(xnSrcTemp, arr1[1]);
                    // An FO that already has the target SD is replaced in place. Otherwise the
                    // copy is appended next to the source under the same parent.
                    if (xnToTemp != null)
                    {
                        xnToTemp.ParentNode.ReplaceChild(xnclonTemp, xnToTemp);
                    }
                    else
                    {
                        xnSrcTemp.ParentNode.AppendChild(xnclonTemp);
                    }
                }
                else if (arr[0] == "2")//修改
                {
                    // Code "2" moves an entry: the FO found by its old SD receives the new SD, an
                    // ED recomputed from its CI, and a matching new ID.
                    XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@SD='" + arr1[0] + "']");
                    SetAttribute(xnTemp, "SD", arr1[1]);
                    // ED is SD plus CI days in "yyyy-MM-dd" form; a CI of "7" puts ED seven
                    // calendar days after the new SD.
                    string endDate = DateTime.Parse(arr1[1]).AddDays(Function.DoubleParse(xnTemp.Attributes["CI"].Value)).ToString("yyyy-MM-dd");
                    SetAttribute(xnTemp, "ED", endDate);
                    // The pantry row is renamed to "SD@ED" before the ID attribute changes. The
                    // WHERE clause reads the old ID, so the update would miss the row if it ran
                    // after the attribute change. Single quotes in every literal are doubled.
                    sql = "update pantry set pantryid='" + (arr1[1] + "@" + endDate).Replace("'", "''") + "' where pantryid='" + xnTemp.Attributes["ID"].Value.Replace("'", "''") + "' and cid='" + DomName.Replace("'", "''") + "'";
                    AccessSQL.ExecuteNonQuery(sql, out errsql);
                    SetAttribute(xnTemp, "ID", arr1[1] + "@" + endDate);
                }
            }
            // All commands change the in-memory document first, and the document is saved a single
            // time after the loop.
            DomDataBase.instance().Save(DomName);
        }

        /// <summary>
        /// 复制食谱节点
        /// </summary>
        /// <param name="srcNode">被复制的食谱节点</param>
        /// <param name="strBeginday">新食谱节点开始日期</param>
        /// <returns>XmlNode</returns>
        public static XmlNode CloneSchemeNode(XmlNode srcNode, string strBeginday)
        {
            // CloneNode(false) copies the element and its attributes but no child nodes.
            XmlNode cloneNode = srcNode.CloneNode(false);
            SetAttribute(cloneNode, "SD", strBeginday);
            // ED is the new start plus the source's CI days, so the copy covers the same number of
            // days as the source.
            string endDate =
                    DateTime.Parse(strBeginday).AddDays(Function.DoubleParse(srcNode.Attributes["CI"].Value)).ToString(
                        "yyyy-MM-dd");
            SetAttribute(cloneNode, "ED", endDate);
            // IS is forced to "0", so a copy never becomes the group's main entry, even when the
            // source was one.
            SetAttribute(cloneNode, "IS", "0");
            // ID is rebuilt as "start@end" to match the new SD and ED.
            SetAttribute(cloneNode, "ID", strBeginday + "@" + endDate);
            return cloneNode;
        }
        #endregion
        #region 食谱信息设置
        /// <summary>
        /// 检查是否已创建食谱
        /// </summary>
        /// <returns>“1”表示创建，“0”表示没有</returns>
        public static string CheckPantryState()
        {
            // Returns "1" only when neither "tempPantry1" nor "tempScheme" exists in domDB. If
            // either one exists, the result is "0".
            if (DomDataBase.instance().domDB["tempPantry1"] == null && DomDataBase.instance().domDB["tempScheme"] == null)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }
        /// <summary>
        /// 创建食谱Dom
        /// </summary>
        /// <param name="strhead">由食堂ID、食谱ID、开始日期、结束日期、结束的周号、食谱类型组成</param>
        /// <param name="PantryType">食谱类型</param>
        /// <param name="strmeal">餐次设置</param>
        public static void CreatePantryDom(string strhead, string PantryType, string strmeal)
        {
            // Header fields split on Sp.s1: [0] holds IDs (the first is the pantry document name),
            // [1] is the sync flag, [2] and [3] hold start and end values, [4] holds numbers and
            // [5] is the day count. Fields [0], [2], [3] and [4] are split on Sp.s2 and matched by
            // index.
            string[] Headarr = strhead.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string[] PantryIDarr = Headarr[0].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[] startdatearr = Headarr[2].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[] enddatearr = Headarr[3].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            string[] Numarr = Headarr[4].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            CreateStanardDom(0, PantryIDarr[0], startdatearr[0]);//创建数据查询dom
            // The start and end lists are kept in the static StartDates and EndDates for use
            // outside this method.
            StartDates = startdatearr;
            EndDates = enddatearr;
            // xnClone holds the group's main FO once one is chosen. Later iterations copy CNO and
            // CI from it, so index 0 must set it before any later slot reads it.
            XmlNode xnClone = null;
            if (DomDataBase.instance().domDB[PantryIDarr[0]] == null)
            {
                LoadXmlDom(PantryIDarr[0]);
            }
            // "tempPantry1" is created here because the main entry is imported into it further
            // down.
            CreateNewDom(PantryIDarr[0], "tempPantry1");
            #region 食谱伦次同步
            // Header field [1] equal to "1" selects the branch that reuses FO nodes already in the
            // pantry document.
            if (Headarr[1] == "1")//食谱伦次同步
            {
                for (int i = 0; i < startdatearr.Length; i++)
                {
                    // Each start value is matched against SD to find an FO already stored for that
                    // slot.
                    XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[PantryIDarr[0]]).SelectSingleNode("//FO[@SD='" + startdatearr[i] + "']");
                    if (xnTemp == null)
                    {
                        // A missing slot becomes a shallow copy of the main FO with this slot's
                        // ID, SD, ED, NO, IS "0" and CI. ModifyDays receives a deep copy of the
                        // main FO's first DAY as its template. The copy is appended beside the
                        // main FO.
                        xnTemp = xnClone.CloneNode(false);
                        SetAttribute(xnTemp, "ID", startdatearr[i] + "@" + enddatearr[i]);
                        SetAttribute(xnTemp, "SD", startdatearr[i]);
                        SetAttribute(xnTemp, "ED", enddatearr[i]);
                        SetAttribute(xnTemp, "NO", Numarr[i]);
                        SetAttribute(xnTemp, "IS", "0");
                        SetAttribute(xnTemp, "CI", Headarr[5]);
                        ModifyDays(ref xnTemp, int.Parse(Headarr[5]), xnClone.SelectSingleNode("DAY").CloneNode(true));
                        xnClone.ParentNode.AppendChild(xnTemp);
                    }
                    else if (xnTemp.Attributes["IS"].Value == "1")//周食谱
                    {
                        // An existing IS "1" FO has its content reloaded by ID through
                        // GetPantryNodeXml, and ModifyAssociate is given the new start list.
                        xnTemp.InnerXml = GetPantryNodeXml(xnTemp.Attributes["ID"].Value, PantryIDarr[0]);
                        ModifyAssociate(xnTemp, startdatearr);
                        // At index 0 this FO becomes the main entry. Its days are fitted to the
                        // day count, it is imported into tempPantry1, its DAY IDs are switched to
                        // dates with ChangeDateMode type 1, and its foods receive nutrition
                        // through AddFoodtoDom.
                        if (i == 0)
                        {
                            ModifyDays(ref xnTemp, int.Parse(Headarr[5]), null);
                            XmlNode xnPantry1Add = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).ImportNode(xnTemp, true);
                            ChangeDateMode(ref xnPantry1Add, 1);
                            XmlNodeList xnlFoods = xnPantry1Add.SelectNodes("//F");
                            AddFoodtoDom(xnlFoods);
                            ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).DocumentElement.AppendChild(xnPantry1Add);
                            xnClone = xnTemp;
                        }
                        else
                        {
                            // A former main FO at a later index is emptied, demoted to IS "0", and
                            // joined to the current main FO's group through CNO and CI.
                            xnTemp.InnerXml = "";
                            SetAttribute(xnTemp, "CNO", xnClone.Attributes["CNO"].Value);
                            SetAttribute(xnTemp, "IS", "0");
                            SetAttribute(xnTemp, "CI", xnClone.Attributes["CI"].Value);
                        }
                    }
                    else//成组食谱的主食谱
                    {
                        if (i == 0)//成组食谱的第一张食谱
                        {
                            // An existing non-main FO at index 0 is promoted. When its old group
                            // still has an IS "1" FO, that FO's stored content is loaded into it
                            // first.
                            XmlNode xnCompNode = ((XmlDocument)DomDataBase.instance().domDB[PantryIDarr[0]]).SelectSingleNode("//FO[@CNO='" + xnTemp.Attributes["CNO"].Value + "' and @IS='1']");
                            if (xnCompNode != null)
                            {
                                xnTemp.InnerXml = GetPantryNodeXml(xnCompNode.Attributes["ID"].Value, PantryIDarr[0]);
                            }
                            ModifyDays(ref xnTemp, int.Parse(Headarr[5]), null);
                            // The promoted FO receives a new CNO built by GetCNO from the first
                            // start value and first number, and IS "1".
                            SetAttribute(xnTemp, "CNO", GetCNO((startdatearr[0]), Numarr[0]));
                            SetAttribute(xnTemp, "IS", "1");
                            xnClone = xnTemp;
                            XmlNode xnPantry1Add = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).ImportNode(xnTemp, true);
                            ChangeDateMode(ref xnPantry1Add, 1);
                            XmlNodeList xnlFoods = xnPantry1Add.SelectNodes("//F");
                            AddFoodtoDom(xnlFoods);
                            ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).DocumentElement.AppendChild(xnPantry1Add);
                        }
                        else//成组食谱子食谱
                        {
                            // Later existing non-main FOs only take over the main FO's CNO and CI.
                            // Their content is left as it is.
                            SetAttribute(xnTemp, "CNO", xnClone.Attributes["CNO"].Value);
                            SetAttribute(xnTemp, "CI", xnClone.Attributes["CI"].Value);
                        }
                    }
                }
            }
            #endregion
            #region 非食谱伦次同步
            else
            {
                // Without sync, any FO already stored for a slot is emptied or demoted, and only
                // new FOs receive content.
                for (int i = 0; i < startdatearr.Length; i++)
                {
                    XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[PantryIDarr[0]]).SelectSingleNode("//FO[@SD='" + startdatearr[i] + "']");
                    if (xnTemp == null)
                    {
                        // A new FO is created with ID "start@end" and receives its SD, ED, NO and
                        // CI.
                        xnTemp = CreateNewNode(PantryIDarr[0], "FO", startdatearr[i] + "@" + enddatearr[i], null);
                        SetAttribute(xnTemp, "SD", startdatearr[i]);
                        SetAttribute(xnTemp, "ED", enddatearr[i]);
                        SetAttribute(xnTemp, "NO", Numarr[i]);
                        SetAttribute(xnTemp, "CI", Headarr[5]);
                        // The new FO at index 0 becomes the main entry: IS "1" and a new CNO. It
                        // is appended under the first FK node and an imported copy goes into
                        // tempPantry1.
                        if (i == 0)//主食谱
                        {
                            SetAttribute(xnTemp, "IS", "1");
                            SetAttribute(xnTemp, "CNO", GetCNO((startdatearr[0]), Numarr[0]));
                            xnClone = xnTemp;
                            ((XmlDocument)DomDataBase.instance().domDB[PantryIDarr[0]]).SelectSingleNode("//FK").AppendChild(xnTemp);
                            XmlNode xnPantry1Add = ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).ImportNode(xnTemp, true);
                            ((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]).DocumentElement.AppendChild(xnPantry1Add);
                            string strTempStartdate = startdatearr[i];
                            // A DAY template receives one ME for each non-empty entry in strmeal,
                            // and the ME ID is the 1-based position. For example, "a,,c" yields ME
                            // 1 and ME 3.
                            XmlNode xnMealTemp = CreateNewNode(PantryIDarr[0], "DAY", null, null);
                            string[] strMeals = strmeal.Split(',');
                            for (int j = 0; j < strMeals.Length; j++)
                            {
                                if (strMeals[j] != "")
                                {
                                    XmlNode xnMeal = CreateNewNode(PantryIDarr[0], "ME", (j + 1).ToString(), null);
                                    xnMealTemp.AppendChild(xnMeal);
                                }
                            }
                            // The imported copy receives one DAY per unit of the day count. Each
                            // DAY is given the template's ME children, and its ID starts at the
                            // first start value and advances with GetNextDate; a count of "3"
                            // gives three consecutive dates. The FO in the pantry document stays
                            // without DAY children.
                            for (int j = 0; j < int.Parse(Headarr[5]); j++)
                            {
                                XmlNode xnDay = CreateNewNode("tempPantry1", "DAY", strTempStartdate, null);
                                xnDay.InnerXml = xnMealTemp.InnerXml;
                                xnPantry1Add.AppendChild(xnDay);
                                strTempStartdate = Function.GetNextDate(strTempStartdate);
                            }
                        }
                        else//成组食谱的非主食谱
                        {
                            // Later new FOs become non-main group members carrying the main FO's
                            // CNO.
                            SetAttribute(xnTemp, "IS", "0");
                            SetAttribute(xnTemp, "CNO", xnClone.Attributes["CNO"].Value);
                            ((XmlDocument)DomDataBase.instance().domDB[PantryIDarr[0]]).SelectSingleNode("//FK").AppendChild(xnTemp);
                        }
                    }
                    else
                    {
                        // An existing FO found here that was a main entry is passed to
                        // ModifyAssociate and emptied. Every existing FO in this branch is set to
                        // IS "0" and joined to the main FO's CNO.
                        if (xnTemp.Attributes["IS"].Value == "1")//周食谱
                        {
                            ModifyAssociate(xnTemp, startdatearr);
                            (xnTemp).InnerXml = "";
                        }
                        SetAttribute(xnTemp, "IS", "0");
                        SetAttribute(xnTemp, "CNO", xnClone.Attributes["CNO"].Value);
                    }
                }
            }
            #endregion
            // Food numbering and the removal of F nodes without MB run on tempPantry1 after either
            // branch has finished.
            SetFoodIndex("tempPantry1", PantryType);
            // PantryType "0" stores the crowd ID in WeekPantry.strCrowdId and then calls
            // InitWeekPantry. Any other type rebuilds the sum document through
            // DrawingDeal.UpdateSumDom.
            if (PantryType == "0")
            {
                WeekPantry.strCrowdId = PantryIDarr[0];
                InitWeekPantry();
            }
            else
                DrawingDeal.UpdateSumDom(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), 0, "0", null, true);
        }
        /// <summary>
        /// 重组天节点下的餐别节点
        /// </summary>
        /// <param name="xnPantry"></param>
        /// <param name="Meals"></param>
        public static void UpdateMeals(ref XmlNode xnPantry, string Meals)
        {
            // Meals is split on commas, and position i corresponds to ME ID i+1 under every DAY.
            string[] strMeals = Meals.Split(',');
            XmlNodeList nodeList = xnPantry.SelectNodes("DAY");
            for (int i = 0; i < strMeals.Length; i++)
            {
                XmlNodeList xnMealList = xnPantry.SelectNodes("DAY/ME[@ID='" + (i + 1).ToString() + "']");
                // An ME that exists while its entry is empty is removed from every DAY. An ME that
                // is absent while its entry is non-empty is added to every DAY. When both exist or
                // both are absent, nothing changes. With "a,,c" and days holding ME 1 and 2, ME 2
                // is removed and ME 3 is added.
                if ((xnMealList.Count != 0 || strMeals[i] != ""))
                {
                    if (xnMealList.Count == 0 || strMeals[i] == "")
                    {
                        if (xnMealList.Count != 0 && strMeals[i] == "")
                        {
                            for (int j = 0; j < xnMealList.Count; j++)
                            {
                                xnMealList[j].ParentNode.RemoveChild(xnMealList[j]);
                            }
                        }
                        else
                        {
                            // The new ME is built once, and a deep copy goes to each DAY so that
                            // no node is shared between parents.
                            XmlNode xnMeal = CreateNewNode("tempPantry1", "ME", (i + 1).ToString(), null);
                            for (int j = 0; j < nodeList.Count; j++)
                            {
                                nodeList[j].AppendChild(xnMeal.CloneNode(true));
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 食谱建议量controler:食谱建议量弹窗取消
        /// </summary>
        /// <param name="isExs"></param>
        /// <param name="curdate"></param>
        public static void UpdatePantryDrawing(string isExs, string curdate)
        {
            // isExs is parsed as a Boolean ("true" or "false", case-insensitive) and passed as "1"
            // or "0" to UpdateSumDom for tempPantry1.
            DrawingDeal.UpdateSumDom((XmlDocument)DomDataBase.instance().domDB["tempPantry1"], 0, Convert.ToBoolean(isExs) ? "1" : "0", null, false);
        }
        #endregion
        #region 食谱Dom初始化
        /// <summary>
        /// Numbers F nodes that have an MB child, then deletes every F that lacks one. For a
        /// PantryType other than "0", numbering runs across a whole DAY; for "0" it restarts in
        /// each ME. A DAY whose first ME has two foods and second ME has one gets 0,1,2 in the
        /// first mode and 0,1,0 in the second.
        /// </summary>
        public static void SetFoodIndex(string DomName, string PantryType)
        {
            XmlNodeList xnList = null;
            if (PantryType != "0")
            {
                XmlNodeList xnDayList = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectNodes("//FO/DAY");
                for (int i = 0; i < xnDayList.Count; i++)
                {
                    XmlNodeList xnFList = xnDayList[i].SelectNodes("ME/F[MB]");
                    for (int j = 0; j < xnFList.Count; j++)
                    {
                        SetAttribute(xnFList[j], "index", j.ToString());
                    }
                }
            }
            else
            {
                XmlNodeList xnMeList = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectNodes("//FO/DAY/ME");
                for (int i = 0; i < xnMeList.Count; i++)
                {
                    XmlNodeList xnFList = xnMeList[i].SelectNodes("F[MB]");
                    for (int j = 0; j < xnFList.Count; j++)
                    {
                        SetAttribute(xnFList[j], "index", j.ToString());
                    }
                }
            }
            xnList = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectNodes("//FO/DAY/ME/F[not(MB)]");
            // Removal runs from the last node back to the first, so each index still refers to the
            // node that was selected for it.
            for (int i = xnList.Count - 1; i > -1; i--)
            {
                xnList[i].ParentNode.RemoveChild(xnList[i]);
            }
        }
        /// <summary>
        /// Type 0 turns each DAY ID from a date into a 1-based day offset from the FO's SD, so a
        /// DAY equal to SD becomes "1". Any other type overwrites each DAY ID with SD plus the
        /// DAY's position, whatever its old value was.
        /// </summary>
        public static void ChangeDateMode(ref XmlNode xnTempNode, int type)
        {
            XmlNodeList nodelist = xnTempNode.SelectNodes("DAY");
            string Sdate = xnTempNode.Attributes["SD"].Value;
            for (int i = 0; i < nodelist.Count; i++)
            {
                if (type == 0)
                {//将日期转成数字
                    int day = Function.DateDiff(Function.GetDateByStr(Sdate), Function.GetDateByStr(nodelist[i].Attributes["ID"].Value)) + 1;
                    SetAttribute(nodelist[i], "ID", day.ToString());

                }
                else//将数字转成日期
                {
                    SetAttribute(nodelist[i], "ID", DateTime.Parse(Sdate).AddDays(i).ToString("yyyy-MM-dd"));
                }
            }
        }
        /// <summary>
        /// 根据标准食谱ID获取标准餐别
        /// </summary>
        /// <param name="staID">标准食谱ID</param>
        /// <returns>string 数组</returns>
        public static string[] GetStandardMeal(string staID)//根据标准食谱ID获取标准餐别
        {
            // Loads the "Standard" document when it is missing, then returns the NA attribute of
            // every child of MEG under the ST whose ID equals staID. Because staID is placed
            // unquoted in the XPath, the ID is compared as a number.
            if (DomDataBase.instance().domDB["Standard"] == null)
            {
                LoadXmlDom("Standard");
            }
            XmlNode xnMeal = ((XmlNode)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("/STS/ST[@ID=" + staID + "]/MEG");
            string[] arrMeal = new string[xnMeal.ChildNodes.Count];
            for (int i = 0; i < xnMeal.ChildNodes.Count; i++)
            {
                arrMeal[i] = xnMeal.ChildNodes[i].Attributes["NA"].Value;
            }
            return arrMeal;
        }
        #endregion
        #region 菜肴选择创建
        /// <summary>
        /// 食谱查询头部
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetPantrySeachHead(string type)
        {
            StringBuilder sbResult = new StringBuilder();
            // Builds a bracketed column list. Type "2" drops the trailing '2' from the intake
            // column, and type "1" adds a group-intake column.
            sbResult.Append("['200px','食物/菜肴']," +
                            "['100px','个体摄入量(克)'"+(type=="2"?"":",'2'")+"]," + (type == "1" ? "['100px','群体摄入量(斤)','2']," : ""));
            if (DomDataBase.instance().domDB["Nutrition"] == null)
            {
                LoadXmlDom("Nutrition");
            }
            XmlNodeList xnl = ((XmlDocument)DomDataBase.instance().domDB["Nutrition"]).SelectNodes("//Nutrition");
            // Four more columns come from the first four Nutrition nodes, so the document must
            // hold at least four of them. Column width is the label length times 20; a
            // six-character label gives "120px;".
            for (int i = 0; i < 4; i++)
            {
                string nutrition = xnl[i].Attributes["N1"].Value + "(" + xnl[i].Attributes["U1"].Value + ")";
                sbResult.Append("['" + (nutrition.Length * 20) + "px;','" + nutrition + "'],");
            }
            if (sbResult.Length == 0)
                return "[]";
            else
                return "[" + sbResult.Remove(sbResult.Length - 1, 1) + "]";
        }
        /// <summary>
        /// 在食谱查询中根据【菜肴食物选择】窗体中选择的到的菜肴或食物形成查询结果。
        /// </summary>
        /// <param name="selDoms">菜肴或食物节点</param>
        public static XmlNodeList AddFoodtoDom(XmlNodeList selDoms)
        {
            // SrcNodes caches a deep copy of each source FO by ID, so an ID that repeats in the
            // batch is looked up only once.
            Dictionary<string, FoodObject> SrcNodes = new Dictionary<string, FoodObject>();
            LoadXmlDom("shiwu");
            LoadXmlDom("caiyaoshipu");
            LoadXmlDom("caiyao");
            LoadXmlDom("shiwucaipu");

            string strErrorNotice = "";
            try
            {
                for (int i = 0; i < selDoms.Count; i++)
                {
                    string strId = selDoms[i].Attributes["ID"].Value;
                    // The first two ID characters go to GetIDFromPrefix, which gives [0] the
                    // source document name and [1] the food type, where "1" marks menu nodes.
                    string strIDPrefix = strId.Substring(0, 2);
                    string[] strDomInfo = GetIDFromPrefix(strIDPrefix);//根据ID获取所在Dom
                    if (DomDataBase.instance().domDB[strDomInfo[0]] == null)
                    {
                        GetRootDomID(strDomInfo[0]);
                    }
                    #region 食物/菜肴添加节点到Dom树中，计算相应节点营养值
                    // For type "1", the F's single MB child takes its nutrition from the FO that
                    // has the F's own ID. For other types, each MB child is looked up by its own
                    // ID prefix.
                    if (strDomInfo[1] == "1")//菜单结点
                    {
                        XmlNode xnTempDoms = selDoms[i].SelectSingleNode("MB");
                        if (SrcNodes.ContainsKey(strId) == false)
                        {
                            XmlNode xnNode = ((XmlDocument)DomDataBase.instance().domDB[strDomInfo[0]]).SelectSingleNode("//FO[@ID='" + strId + "']");
                            if (xnNode == null)
                            {
                                // A missing source is recorded in the notice and the whole F is
                                // skipped, so it receives no FTY or LOCK.
                                strErrorNotice += strDomInfo[0] + "中不存在“" + selDoms[i].Attributes["NA"].Value + "”(" + strId + ")的食物;";
                                continue;
                            }
                            FoodObject d = default(FoodObject);
                            d.FoodNode = xnNode.CloneNode(true);
                            SrcNodes.Add(strId, d);
                        }
                        CaculateNutrition(xnTempDoms, SrcNodes[strId].FoodNode);
                        // RN and CY are copied from the source FO onto the MB after
                        // CaculateNutrition runs.
                        SetAttribute(xnTempDoms, "RN", SrcNodes[strId].FoodNode.Attributes["RN"].Value);//ResearchNodes
                        SetAttribute(xnTempDoms, "CY", SrcNodes[strId].FoodNode.Attributes["CY"].Value);//Culn

                    }
                    else//食物或菜肴的食物
                    {
                        XmlNodeList xnlMBs = selDoms[i].SelectNodes("MB");
                        int count = xnlMBs.Count;
                        for (int j = 0; j < count; j++)
                        {
                            string id = xnlMBs[j].Attributes["ID"].Value;
                            if (SrcNodes.ContainsKey(id) == false)
                            {
                                string[] arrdominfo = GetIDFromPrefix(id.Substring(0, 2));
                                XmlNode xnNode = ((XmlDocument)DomDataBase.instance().domDB[arrdominfo[0]]).SelectSingleNode("//FO[@ID='" + id + "']");
                                if (xnNode != null)
                                {
                                    FoodObject d = default(FoodObject);
                                    d.FoodNode = xnNode.CloneNode(true);
                                    SrcNodes.Add(id, d);
                                }
                                else
                                {
                                    strErrorNotice += "菜肴“" + selDoms[i].Attributes["NA"].Value + "”对应的食物“" + xnlMBs[j].Attributes["NA"].Value + "”(" + id + ")在" + arrdominfo[0] + "中不存在；";
                                    // A missing source here skips only that MB; the enclosing F
                                    // still receives FTY and LOCK.
                                    continue;
                                }
                            }
                            CaculateNutrition(xnlMBs[j], SrcNodes[id].FoodNode);
                            SetAttribute(xnlMBs[j], "RN", SrcNodes[id].FoodNode.Attributes["RN"].Value);//ResearchNodes
                            SetAttribute(xnlMBs[j], "CY", SrcNodes[id].FoodNode.Attributes["CY"].Value);
                        }
                    }
                    #endregion
                    // FTY records the type that the prefix produced, and LOCK is reset to "0" on
                    // every F that was processed.
                    SetAttribute(selDoms[i], "FTY", strDomInfo[1]);//FoodType
                    SetAttribute(selDoms[i], "LOCK", "0");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The finally block also runs when the loop stops on an exception, so the notices
                // gathered up to that point are still logged under "unfood".
                if (strErrorNotice != "")
                {
                    Function.writeLog("AddFoodtoDom", strErrorNotice, "unfood");
                }
                SrcNodes = null;
            }
            // The list that was passed in is returned, with its nodes changed in place.
            return selDoms;
        }
        /// <summary>
        /// 选择的到的菜肴或食物初始化为食谱查询树中的节点。
        /// </summary>
        /// <param name="xnDish">菜肴或食物节点</param>
        /// <returns>XmlNode</returns>
        public static XmlNode InitDishContent(XmlNode xnDish)
        {
            string id = xnDish.Attributes["ID"].Value;
            string strIDPrefix = id.Substring(0, 2);
            string[] strDomInfo = GetIDFromPrefix(strIDPrefix);//根据ID获取所在Dom
            if (DomDataBase.instance().domDB[strDomInfo[0]] == null)
            {
                GetRootDomID(strDomInfo[0]);
            }
            XmlNode xnRoot = CreateNewNode(strDomInfo[0], "F", id, xnDish.Attributes["NA"].Value);
            // C takes the dish's WE, or "100" when the dish has no WE attribute.
            SetAttribute(xnRoot, "C", xnDish.Attributes["WE"] == null ? "100" : xnDish.Attributes["WE"].Value);
            // Type "1" produces one MB that carries the dish's inner XML, weight C, and nutrition
            // from the FO with the same ID. Other types produce one MB per MS/MB child, each with
            // its own WE and nutrition looked up through its own prefix.
            if (strDomInfo[1] == "1")//菜单结点
            {
                XmlNode newnode = ((XmlDocument)DomDataBase.instance().domDB[strDomInfo[0]]).SelectSingleNode("//FO[@ID='" + id + "']");
                XmlNode xnMB = CreateNewNode(strDomInfo[0], "MB", id, xnDish.Attributes["NA"].Value);
                SetAttribute(xnMB, "WE", xnRoot.Attributes["C"].Value);//FoodWeight
                xnMB.InnerXml = xnDish.InnerXml;
                CaculateNutrition(xnMB, newnode);
                xnRoot.AppendChild(xnMB);
            }
            else//食物或菜肴的食物
            {
                XmlNodeList xnlMBs = xnDish.SelectNodes("MS/MB");
                int count = xnlMBs.Count;
                for (int i = 0; i < count; i++)
                {
                    string mbid = xnlMBs[i].Attributes["ID"].Value;
                    string[] arrdominfo = GetIDFromPrefix(mbid.Substring(0, 2));
                    XmlNode newnode = ((XmlDocument)DomDataBase.instance().domDB[arrdominfo[0]]).SelectSingleNode("//FO[@ID='" + mbid + "']");
                    XmlNode xnNewMB = CreateNewNode(strDomInfo[0], "MB", xnlMBs[i].Attributes["ID"].Value, xnlMBs[i].Attributes["NA"].Value);
                    SetAttribute(xnNewMB, "WE", xnlMBs[i].Attributes["WE"].Value);//FoodWeight
                    CaculateNutrition(xnNewMB, newnode);
                    xnRoot.AppendChild(xnNewMB);
                }
            }
            SetAttribute(xnRoot, "FTY", strDomInfo[1]);//FoodType
            SetAttribute(xnRoot, "LOCK", "0");
            return xnRoot;
        }
        #endregion
        #region 摄入量相关函数
        public static string GetDayFood(string DomName, string no, string foodattr, string isExc)
        {

            // The first DAY anywhere in the document whose ID equals no is used; an empty string
            // is returned when there is none.
            XmlNode xnTemp = ((XmlNode)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//DAY[@ID='" + no + "']");
            if (xnTemp == null)
            {
                return "";
            }
            string sResult = "";



            // foodattr is split on Sp.s3 into the attribute names that GetDishContent reads for
            // each food.
            string[] foodattrs = foodattr.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            string[] idattrs = { "FTY", "ID", "NA", "C" };
            int attrlength = idattrs.Length;
            XmlNodeList nodelist = xnTemp.ChildNodes;
            // Each child of a DAY child yields one record: the parent's ID, then FTY, ID, NA and C
            // (empty when absent), then GetDishContent's values joined by Sp.s4 in "F2" format,
            // ended by Sp.s5. A meal "1" holding two foods yields two records, each beginning with
            // "1".
            for (int i = 0, n = nodelist.Count; i < n; i++)
            {
                XmlNodeList xel = nodelist[i].ChildNodes;
                for (int j = 0, m = xel.Count; j < m; j++)
                {
                    XmlNode xnTempChild = xel[j];
                    string strtempstring = "";

                    //当前餐次号-0
                    sResult = sResult + nodelist[i].Attributes["ID"].Value + Sp.s4;
                    for (int k = 0; k < attrlength; k++)
                    {
                        strtempstring = "";
                        if (xnTempChild.Attributes[idattrs[k]] != null)
                            strtempstring = xnTempChild.Attributes[idattrs[k]].Value;
                        sResult = sResult + strtempstring + Sp.s4;
                    }

                    sResult += Function.Join(GetDishContent(xnTempChild, foodattrs), Sp.s4, "F2");
                    sResult += Sp.s5;
                }

            }
            return sResult;
        }
        /// <summary>
        /// 根据营养素节点获取其所在节点的数值。
        /// </summary>
        /// <param name="xnNutrition">营养素节点</param>
        /// <returns>double</returns>
        public static double GetNutritionValue(XmlNode xnNutrition)
        {
            string[] arryAttribute;
            // FAT skips RNI_L. Each listed child must exist, because its InnerText is read without
            // a null check.
            if (xnNutrition.Name == "FAT")
                arryAttribute = new string[] { "RNI_U", "AI", "EAR", "UL" };
            else
                arryAttribute = new string[] { "RNI_L", "RNI_U", "AI", "EAR", "UL" };
            foreach (string strAttribute in arryAttribute)
            {
                string strValue = xnNutrition.SelectSingleNode(strAttribute).InnerText;
                double value;
                // The first value that is non-empty, not "0" and parses as a double is returned.
                // If RNI_L is empty and RNI_U is "65", the result is 65; when no value qualifies,
                // the result is 0.
                if (strValue.Length != 0 && strValue != "0" && double.TryParse(strValue, out value))
                {
                    return value;
                }
            }
            return 0;
        }
        /// <summary>
        /// 根据人群获取参考摄入量
        /// </summary>
        /// <param name="strCrowdId">人群ID</param>
        /// <param name="SDate">查询日期</param>
        /// <param name="arrNutritions">营养素Id;参考摄入量</param>
        /// <param name="iscrowd">是否存在域"是否群体"</param>
        /// <returns></returns>
        public static double[] GetIntake(string strCrowdId, string SDate, string[] arrNutritions, bool iscrowd, string strMeals)
        {

            // A null arrNutritions falls back to the eleven codes listed here, and the result
            // array has one value per code in the same order.
            string[] arrNut = arrNutritions ?? new string[] { "CAL", "PRO", "VA2", "VA", "CARO", "VB1", "VB2", "VC", "CA", "ZN", "FE" };
            XmlNode xnCrowd=((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID='" + strCrowdId + "']");  
            string strAge = xnCrowd.SelectSingleNode("AG").InnerText;
            // The multiplier stays 1 unless iscrowd is true; in that case getCBBL supplies it and
            // it scales every value returned.
            double pindex = 1;
            //餐次系数
            if (iscrowd)
            {
                // This reads the first ME found under this crowd. A non-empty strMeals takes
                // precedence over it.
                string strMealsb = xnCrowd.SelectSingleNode(".//ME").InnerText;
                pindex = getCBBL(strMeals != "" ? strMeals : strMealsb, strCrowdId);
            }
            // 如果是有月和日的年龄，则读取整数值求摄入量
            if (strAge.IndexOf('-') > -1)
            {
                strAge = Function.GetAgeFromDate(strAge, SDate).Split('.')[0];
            }
            // CreateDirsNode returns the crowd's averaged NUTRITIONS node, which is read below by
            // nutrient name.
            XmlNode intakeNode = CreateDirsNode(strCrowdId, SDate);
            double[] intakeValues = new double[arrNut.Length];
            #region 取各个营养素摄入量值
            for (int i = 0; i < arrNut.Length; i++)
            {
                if (arrNut[i] == "CAL2")
                {
                    // CAL2 is derived from the CAL value times KAL2KJ times the multiplier. With
                    // CAL 2000 and a multiplier of 0.5, the CAL entry alone would be 1000.
                    intakeValues[i] = GetNutritionValue(intakeNode.SelectSingleNode("CAL")) * KAL2KJ * pindex;
                }
                else
                {
                    intakeValues[i] = GetNutritionValue(intakeNode.SelectSingleNode(arrNut[i])) * pindex;
                }

            }
            #endregion
            return intakeValues;

        }
        /// <summary>
        /// 根据年龄和性别和生理状态的节点
        /// </summary>
        /// <param name="strCrowdId">人群ID</param>
        /// <param name="SDate">查询日期</param>
        /// <returns>XmlNode</returns>
        public static XmlNode CreateDirsNode(string strCrowdId, string SDate)
        {
            XmlNode xnCrowd = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID='" + strCrowdId + "']");
            string strAge = xnCrowd.SelectSingleNode("AG").InnerText; 
            // 如果是有月和日的年龄，则读取整数值求摄入量
            if (strAge.IndexOf('-') > -1)
            {
                strAge = Function.GetAgeFromDate(strAge, SDate).Split('.')[0];
            }
            XmlNodeList xnExcList;
            #region 取人群查询计划
            // The crowd ID "Updefault" takes every FO under the matched KI nodes; any other ID
            // keeps only the FO whose CID equals it.
            if (strCrowdId == "Updefault")//宿营餐
            {
                xnExcList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO");
            }
            else//宿舍餐
            {
                xnExcList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO[@CID='" + strCrowdId + "']");
            }
            #endregion
            #region 创建平均节点
            //创建平均节点
            XmlNode xnAvgNode = ((XmlNode)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=2]/SEX[@ID='男']/LA/NUTRITIONS").CloneNode(true);
            double[][] sumvalue = new double[xnAvgNode.ChildNodes.Count][];
            #endregion
            #region 计算平均值
            // For age group i, ageValue[1][i] and ageValue[2][i] weight the male and female
            // standards. The loop stops before the last index of ageValue[1].
            int[][] ageValue = Function.GetAgeArray(xnExcList, SDate);
            int ageLimit = 0;
            for (int i = 0; i < ageValue[1].Length - 1; i++)
            {
                if (ageValue[1][i] != 0 || ageValue[2][i] != 0)
                {
                    XmlNode xnMaleStandard = ((XmlNode)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=" + i.ToString() + "]/SEX[@ID='男']/LA/NUTRITIONS");
                    XmlNode xnFeMaleStandard = ((XmlNode)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=" + i.ToString() + "]/SEX[@ID='女']/LA/NUTRITIONS");
                    // An age group that lacks either standard is skipped and its people are counted in ageLimit.
                    if (xnMaleStandard == null || xnFeMaleStandard == null)
                    {
                        ageLimit += ageValue[1][i] + ageValue[2][i];
                        continue;
                    }
                    for (int j = 0; j < xnMaleStandard.ChildNodes.Count; j++)
                    {
                        // Each nutrient row is allocated the first time an age group reaches it,
                        // and sized from the male standard's children.
                        if (sumvalue[j] == null) sumvalue[j] = new double[xnMaleStandard.ChildNodes[j].ChildNodes.Count];
                        for (int k = 0; k < xnMaleStandard.ChildNodes[j].ChildNodes.Count; k++)
                        {
                            string male = xnMaleStandard.ChildNodes[j].ChildNodes[k].InnerText;
                            string female = xnFeMaleStandard.ChildNodes[j].ChildNodes[k].InnerText;
                            // An empty text counts as 0. A male value of 60 with weight 3 plus a
                            // female value of 55 with weight 2 adds 290.
                            sumvalue[j][k] += double.Parse(male.Length == 0 ? "0" : male) * ageValue[1][i] + double.Parse(female.Length == 0 ? "0" : female) * ageValue[2][i];
                        }
                    }
                }
            }
            // Averages are written only after the first row has received data.
            if (sumvalue.Length > 0 && sumvalue[0] != null)
            {
                for (int i = 0; i < xnAvgNode.ChildNodes.Count; i++)
                {
                    for (int j = 0; j < xnAvgNode.ChildNodes[i].ChildNodes.Count; j++)
                    {
                        // The divisor is the number of selected FO nodes minus those counted in
                        // ageLimit; 290 over 5 gives "58.00", and a zero average is written as
                        // empty text.
                        double tempvalue = sumvalue[i][j] / (xnExcList.Count - ageLimit);
                        xnAvgNode.ChildNodes[i].ChildNodes[j].InnerText = tempvalue == 0 ? "" : tempvalue.ToString("F2");
                    }
                }
            }
            #endregion
            return xnAvgNode;//返回平均节点
        }
  
        /// <summary>
        /// 获取系统格式时间字符串
        /// </summary>
        /// <param name="dt">时间</param>
        /// <returns>系统格式时间字符串： yyyy-MM-dd</returns>
        public static string GetDateTimeString(System.DateTime dt)
        {
            // Formats with the fixed "yyyy-MM-dd" pattern.
            return dt.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 功能：(健康质量包)根据膳食脂肪酸计算记录编号取得计算周期
        /// </summary>
        /// <param name="RecordId">记录编号</param>
        /// <returns></returns>
        public static string GetFatRecordTimespan(string RecordId)
        {
            // Looks up the FO by ID in "FatRecord" and returns "" when there is no match or its
            // DAY attribute does not parse as a date.
            XmlNode record = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[@ID='" + RecordId + "']");
            if (record == null)
                return string.Empty;
            string datefrom = record.Attributes["DAY"].Value;
            DateTime fat;
            if (DateTime.TryParse(datefrom, out fat))
            {
                // The end is one year later minus one month, so a DAY in month M gives the same
                // day in month M-1 of the following year. The result is the two values joined by
                // Sp.s1.
                string dateend = fat.AddYears(1).AddMonths(-1).ToString("yyyy-MM-dd");
                return datefrom + Sp.s1 + dateend;
            }
            return string.Empty;
        }

        #endregion
    }
}
