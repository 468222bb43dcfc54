/*
 * Builds query results for pages from XML documents cached in DomDataBase: a menu for a crowd over
 * a date range with per-food nutrient tables, a growth evaluation for children found by name, and
 * child searches over the Class and Redeploy stores, one of which puts returning children back
 * into Class. Each method loads the documents it needs by name when they are not yet in the cache.
 * SearchPantry fills the scratch document tempPantry2 day by day and then calls GetPantryByDate,
 * which reads one day back from it, so GetPantryByDate needs a SearchPantry call covering that
 * date first. BackToSchool and searchPerson build the same XPath filter from their search fields,
 * one on Redeploy and one on Class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 查询食谱
        /// </summary>
        /// <param name="CrowdId">人群ID</param>
        /// <param name="strFrom">开始日期</param>
        /// <param name="strTo">结束日期</param>
        /// <param name="strAge">年龄</param>
        /// <param name="intCount">人数</param>
        /// <param name="strBoyGirl">性别状况</param>
        /// <param name="strAttributes">营养素属性列表</param>
        /// <returns>返回食谱列表FoodsList及相关内容</returns>
        public static string SearchPantry(string CrowdId, string strFrom, string strTo, string strAge, string intCount, string strBoyGirl, string strAttributes)
        {
            //载入食谱数据
            if (DomDataBase.instance().domDB[CrowdId] == null)
            {
                LoadXmlDom(CrowdId);
            }

            // GetPantryByDate later reads days only from tempPantry2, the name set up here; the
            // CUR/FO/DAY structure below is built inside it.
            CreateNewDom(CrowdId, "tempPantry2");
            int count = 0;
            // An empty end date means one day, and strTo takes strFrom so the FO's SD and ED
            // match. Otherwise the count is inclusive: if DateDiff gives 6, seven DAY nodes are
            // built.
            if (strTo == "")
            {
                count = 1;
                strTo = strFrom;
            }
            else
            {
                count = Function.DateDiff(Function.GetDateByStr(strFrom), Function.GetDateByStr(strTo)) + 1;
            }

            // strTempFrom is the day cursor moved forward once per loop pass.
            string strTempFrom = strFrom == "" ? strTo : strFrom;
            //初始化CUR/FO结构
            XmlNode xnBD = CreateNewNode("tempPantry2", "CUR", null, null);
            // The FO ID is the start and end dates joined by Sp.at.
            XmlNode xnFO = CreateNewNode("tempPantry2", Nd.FO, strFrom + Sp.at + strTo, null);
            SetAttribute(xnFO, Attr.SD, strFrom);
            SetAttribute(xnFO, Attr.ED, strTo);
            xnBD.AppendChild(xnFO);
            ((XmlDocument)DomDataBase.instance().domDB["tempPantry2"]).DocumentElement.AppendChild(xnBD);
            // Hyphen-free copy of the cursor, used in the XPath range test, where eight-digit
            // dates compare as numbers.
            string strNumberTempFrom = strTempFrom.Replace(Sp.line, "");

            // xnPantryTemp caches the template period last loaded and pantryDate holds that
            // period's SD and ED. With the cache null and both dates "0", the first day always
            // goes to the lookup branch.
            XmlNode xnPantryTemp = null;//记录上一天食谱模板
            string[] pantryDate = new string[2] { "0", "0" };
            for (int i = 0; i < count; i++)
            {
                //创建临时食谱DAY节点
                XmlNode xnDayTemp = CreateNewNode("tempPantry2", Nd.DAY, strTempFrom, null);

                //从食谱模板取出DAY节点
                if (xnPantryTemp != null && pantryDate[0].CompareTo(strTempFrom) <= 0 && pantryDate[1].CompareTo(strTempFrom) >= 0)
                {
                    // While the cursor stays inside the cached period, the day's position in it is
                    // computed from the period start by GetNumberDay and that DAY is copied from
                    // the cache, with no new GetPantryNodeXml call. The string comparisons rely on
                    // SD, ED and the cursor sharing one fixed-width date format.
                    string strNO = GetNumberDay(strTempFrom, pantryDate[0]);
                    XmlNode xnFrom = xnPantryTemp.SelectSingleNode("DAY[@ID='" + strNO + "']");
                    // If the template has no DAY with that number, the empty DAY created above is
                    // kept.
                    if (xnFrom != null)
                    {
                        xnDayTemp = ((XmlDocument)DomDataBase.instance().domDB["tempPantry2"]).ImportNode(xnFrom, true);
                    }
                }
                else
                {
                    // Finds the FO under CF/FK whose SD to ED span contains the day; hyphens are
                    // removed from both sides so the test is numeric.
                    XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[CrowdId]).SelectSingleNode("CF/FK/FO[translate(@SD,'-','')<='" + strNumberTempFrom + "' and translate(@ED,'-','')>='" + strNumberTempFrom + "']");
                    if (xnTemp != null)
                    {
                        // The cache range comes from the period found, even when the days
                        // themselves are taken from another FO below.
                        pantryDate[0] = xnTemp.Attributes[Attr.SD].Value;
                        pantryDate[1] = xnTemp.Attributes[Attr.ED].Value;
                        //如果不是模板/红模板，找模板/红模板
                        if (xnTemp.Attributes[Attr.IS].Value != Vl.s1)
                        {
                            // A period whose IS is not Vl.s1 takes its days from the FO with the
                            // same CNO and IS='1'. The day number is still counted from the found
                            // period's SD.
                            xnTemp = ((XmlDocument)DomDataBase.instance().domDB[CrowdId]).SelectSingleNode("CF/FK/FO[@CNO='" + xnTemp.Attributes[Attr.CNO].Value + "' and @IS='1']");
                        }
                        // The shallow clone keeps the template FO's attributes, and its DAY
                        // children are filled from GetPantryNodeXml using the template's ID.
                        xnPantryTemp = xnTemp.CloneNode(false);
                        xnPantryTemp.InnerXml = GetPantryNodeXml(xnPantryTemp.Attributes[Attr.ID].Value, CrowdId);
                        string strNO = GetNumberDay(strTempFrom, pantryDate[0]);
                        XmlNode xnFrom = xnPantryTemp.SelectSingleNode("DAY[@ID='" + strNO + "']");
                        if (xnFrom != null)
                        {
                            xnDayTemp = ((XmlDocument)DomDataBase.instance().domDB["tempPantry2"]).ImportNode(xnFrom, true);
                        }
                    }
                }

                // The day's foods are passed to AddFoodtoDom before the DAY is attached to the FO.
                AddFoodtoDom(xnDayTemp.SelectNodes("//" + Nd.F));
                //设置临时食谱ID属性
                SetAttribute(xnDayTemp, Attr.ID, strTempFrom);
                xnFO.AppendChild(xnDayTemp);
                // Moves the cursor to the next date and refreshes its hyphen-free copy for the
                // next lookup.
                strTempFrom = Function.GetNextDate(strTempFrom);//日期往后偏移
                strNumberTempFrom = strTempFrom.Replace(Sp.line, "");
            }//天循环

            //查询人群数据
            if (DomDataBase.instance().domDB["crowd"] == null)
            {
                // The crowd document supplies the FO whose ID matches CrowdId, used to pick the
                // statistics standard.
                LoadXmlDom("crowd");
            }

            //查询用户数据
            XmlNode userNode = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).DocumentElement.SelectSingleNode("//" + Nd.FO + "[@ID='" + CrowdId + "']");

            //获取查询统计标准
            CreateStanardDom(Kd.k2, userNode.Attributes["ID"].Value, strFrom);

            //计算sumDom
            DrawingDeal.UpdateSumDom((XmlDocument)DomDataBase.instance().domDB["tempPantry2"], Kd.k2, Vl.s0, null, true);

            // Only the first day's table is returned; the other days stay in tempPantry2 for later
            // GetPantryByDate calls.
            return GetPantryByDate(strFrom, intCount, strAttributes);
        }
        /// <summary>
        /// 按日期读取食谱
        /// </summary>
        /// <param name="date">日期</param>
        /// <param name="crowdCount">人数</param>
        /// <param name="strAttributes">营养素属性列表</param>
        /// <returns>返回数据串及表格内容</returns>
        public static string GetPantryByDate(string date, string crowdCount, string strAttributes)
        {
            // date must equal a DAY ID written by SearchPantry; otherwise this is null and the
            // next SelectNodes call throws.
            XmlNode xnTempDATA = ((XmlDocument)DomDataBase.instance().domDB["tempPantry2"]).SelectSingleNode("//" + Nd.DAY + "[@ID='" + date + "']");
            StringBuilder sbSB = new StringBuilder(Ht.tbody);
            StringBuilder sbTempData = new StringBuilder();
            // The grid ID joins the date with the frame number and is written into each row's cid.
            string strgridid = "divgrid" + date + GetFrameNO();
            XmlNodeList xnList = xnTempDATA.SelectNodes(Nd.ME);
            // Each name split on Sp.s3 is used as an element name under MB in the sum XPath.
            string[] strAttrCNAs = strAttributes.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            // crowdCount must be an integer string; int.Parse throws otherwise.
            int iCrowdCount = int.Parse(crowdCount);
            // i numbers rows continuously across all meals, not per meal.
            int i = 0;
            for (int iME = 0; iME < xnList.Count; iME++)
            {
                //设置餐段ID
                string strTypeID = xnList[iME].Attributes[Attr.ID].Value;

                XmlNodeList xnFoodList = xnList[iME].SelectNodes(Nd.F);
                for (int m = 0; m < xnFoodList.Count; m++)
                {
                    // Each data row starts with name, amount C and C scaled by count/500: C of 100
                    // with 25 people gives 100 × 25 / 500 = 5.00.
                    sbTempData.Append("['" + xnFoodList[m].Attributes[Attr.NA].Value + "','" +
                                      xnFoodList[m].Attributes[Attr.C].Value + "','" +
                        (Function.DoubleParse(xnFoodList[m].Attributes[Attr.C].Value) * iCrowdCount / 500d).ToString("F2") + "',");
                    // Rows carry the food ID in did and the meal ID in trtype, and take a CSS
                    // class per meal.
                    sbSB.Append("<tr No='" + i + "' did='" + xnFoodList[m].Attributes[Attr.ID].Value + "' trtype='" + strTypeID + "'" +
                                " onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' cid='" + strgridid + "' class='sgridline" + strTypeID + "'>");
                    sbSB.Append("<td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td>");
                    sbSB.Append("<td class='sgridtd' style='width:150px'><label class='sgridlabel' style='width:150px'>" + xnFoodList[m].Attributes[Attr.NA].Value + "</label></td>" +
                                "<td class='sgridtd'><label class='sgridlabel'>" + xnFoodList[m].Attributes[Attr.C].Value + "</label></td>" +
                                "<td class='sgridtd'><label class='sgridlabel'>" + (Function.DoubleParse(xnFoodList[m].Attributes[Attr.C].Value) * iCrowdCount / 500d).ToString("F2") + "</label></td>");

                    string attrFoodId = xnFoodList[m].Attributes[Attr.ID].Value;
                    for (int j = 0; j < strAttrCNAs.Length; j++)
                    {
                        // Sums MB/<attribute> over every F with this ID in this meal, so when one
                        // food appears twice in a meal, both rows show the combined total. Values
                        // are formatted to four decimals.
                        string nutritionValue = Function.Sum((XmlDocument)DomDataBase.instance().domDB["tempPantry2"], "sum(//" + Nd.DAY + "[@" + Attr.ID + "='" + date + "']/" + Nd.ME + "[@" + Attr.ID + "='" + strTypeID + "']/" + Nd.F + "[@" + Attr.ID + "='" + attrFoodId + "']/MB/" + strAttrCNAs[j] + ")").ToString("F4");
                        sbTempData.Append("'" + nutritionValue + "',");
                        sbSB.Append("<td class='sgridtd'><label class='sgridlabel'>" + nutritionValue + "</label></td>");
                    }
                    // Swaps the row's trailing comma for "]," to close the row.
                    sbTempData.Remove(sbTempData.Length - 1, 1).Append("],");
                    sbSB.Append("</tr>");
                    i++;//序号增加
                }//食谱序列SQ循环
            }//餐段ME循环
            sbSB.Append(Ht.tbodyE);
            // With no foods the data part is an empty array.
            if (sbTempData.Length == 0)
            {
                return "[]" + Sp.s1 + sbSB.ToString();
            }
            // The result is the JS array, Sp.s1, then the tbody HTML; the last row's trailing
            // comma is removed first.
            return "[" + sbTempData.Remove(sbTempData.Length - 1, 1).ToString() + "]" + Sp.s1 + sbSB.ToString();
        }


        #region 查询 胖瘦菜
        /// <summary>
        /// 查询 肥胖幼儿的评价信息
        /// </summary>
        /// <param name="strName">幼儿姓名</param>
        /// <param name="strHeight">身高</param>
        /// <param name="strWeight">体重</param>
        /// <param name="Date">计算年龄的日期</param>
        public static string SearchFatness(string strName, string strHeight, string strWeight, string Date)
        {
            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");

            // Matches the name exactly against every FO in Class; children sharing a name each get
            // their own block in the table.
            XmlNodeList foNode = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//" + Nd.FO + "[@" + Attr.NA + "=" + ToXPathLiteralNotNull(strName) + "]");    //查找幼儿

            StringBuilder sbHtml = new StringBuilder();
            sbHtml.Append("<table style='width:90%;text-align:center' border='0' cellpadding='3' cellspacing='3' class='pantrylist-tab'><tbody>");
            // MedicalStandard is loaded through ReloadXml rather than LoadXmlDom.
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                ReloadXml("MedicalStandard", 0);

            if (foNode.Count != 0)
            {
                for (int i = 0; i < foNode.Count; i++)
                {
                    // Age is computed at Date, not today, and must parse as a double further down.
                    string strAge = Function.GetAgeFromDate(foNode[i].Attributes["BDAY"].Value, Date);//获取当前幼儿的年龄
                    sbHtml.Append("<tr><td style='width: 20%; '>姓名：</td><td class='pantrylist-td2' style='width: 30%'>" + foNode[i].Attributes["NA"].Value + "</td>");
                    sbHtml.Append("<td class='pantrylist-td1' style='width: 20%; '>班级：</td><td style='width: 30%'>" + foNode[i].ParentNode.Attributes["NA"].Value + "</td></tr>");
                    string sex = foNode[i].Attributes["SEX"].Value;//获取当前幼儿性别
                    sbHtml.Append("<tr><td style='width: 20%; '>性别：</td><td style='width: 30%' class='pantrylist-td2' >" + sex + "</td>");
                    sbHtml.Append("<td class='pantrylist-td1' style='width: 20%; '>年龄：</td><td style='width: 30%'>" + strAge + "</td></tr>");
                    sbHtml.Append("<tr><td style='width: 20%; '>身高：</td><td style='width: 30%' class='pantrylist-td2' >" + strHeight + "</td>");
                    sbHtml.Append("<td class='pantrylist-td1' style='width: 20%; '>体重：</td><td style='width: 30%'>" + strWeight + "</td></tr>");
                    // The evaluation mode passed on is Vl.s2 from HestAge upward and Vl.s1 below
                    // it.
                    string[] mark = GetFatnessEvaluate(strAge, strWeight, strHeight, sex, double.Parse(strAge) >= HestAge ? Vl.s2 : Vl.s1);//获取评价结果
                    // The height key is formatted to two decimals and the last digit dropped.
                    // 102.37 becomes "102.37" then "102.3", but rounding happens first, so 102.999
                    // becomes "103.00" then "103.0".
                    string heigth = double.Parse(strHeight).ToString("F2");
                    heigth = heigth.Remove(heigth.Length - 1); ;

                    // The key is inserted unquoted, so XPath compares it as a number with the HE
                    // ID in the STAND rows for the child's sex.
                    XmlNode nodeEvaluat = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//" + Nd.FK + "/" + Nd.HEST + "/" + Nd.SEX + "[@" + Attr.ID + "='" + foNode[i].Attributes["SEX"].Value + "']/HE[@" + Attr.ID + "=" + heigth + " and @STYLE='STAND']");
                    //获取评价结果
                    if (nodeEvaluat == null)//判断身高是否是国标规定值
                    {
                        // A height with no STAND row leaves the standard weight cell empty.
                        sbHtml.Append("<tr><td  style='width: 20%; '>标准体重：</td><td class='pantrylist-td2' style='width: 30%'></td>");
                    }
                    else
                    {
                        sbHtml.Append("<tr><td  style='width: 20%; '>标准体重：</td><td class='pantrylist-td2' style='width: 30%'>" + nodeEvaluat.Attributes["SD"].Value + "</td>");
                    }

                    sbHtml.Append("<td class='pantrylist-td1' style='width: 20%; '>肥胖分度：</td>");
                    sbHtml.Append("<td style='width: 30%'>" + (mark[0] == "" ? Sp.KongGe : mark[0]) + "</td></tr>");

                    // The five-grade text comes from mark[4]: any non-empty value shows 正常, except
                    // "中上" shows 超重 and "上" shows 肥胖; an empty mark leaves it blank.
                    string fiveMark = "";
                    if (mark[4] != "")
                        fiveMark = "正常";
                    if (mark[4] == "中上")
                        fiveMark = "超重";
                    else if (mark[4] == "上")
                        fiveMark = "肥胖";

                    sbHtml.Append("<tr><td>五分法评价：</td><td class='pantrylist-td2'>" + fiveMark + "</td>");
                    sbHtml.Append("<td class='pantrylist-td1'>营养不良：</td><td>" + (mark[1] == "" ? Sp.KongGe : mark[1]) + "</td></tr>");

                    sbHtml.Append("<tr><td>年龄别身高：</td><td class='pantrylist-td2'>" + (mark[2] == "" ? Sp.KongGe : mark[2]) + "</td>");
                    sbHtml.Append("<td class='pantrylist-td1'>年龄别体重：</td><td>" + (mark[3] == "" ? Sp.KongGe : mark[3]) + "</td></tr>");
                    sbHtml.Append("<tr><td>身高别体重：</td><td class='pantrylist-td2'>" + (mark[4] == "" ? Sp.KongGe : mark[4]) + "</td></tr>");
                    sbHtml.Append("<tr><td><br /></td></tr>");
                }
            }
            else
            {
                // Shown when no child in Class has that name.
                sbHtml.Append("<tr><td><label >对不起，没有你要查询的信息</label></td></tr>");
            }
            sbHtml.Append("</tbody></table>");
            return sbHtml.ToString();
        }
        #endregion

        #region 统计菜分析
        /// <summary>
        /// 幼儿返校，重新加入班级
        /// </summary>
        /// <param name="name">查询姓名</param>
        /// <param name="sex">查询性别</param>
        /// <param name="datefrom">查询出生日期开始日期</param>
        /// <param name="dateto">查询出生日期结束日期</param>
        /// <param name="selGM">查询过敏史</param>
        /// <param name="selHK">查询户口</param>
        /// <param name="selNATION">查询民族</param>
        /// <param name="yearfrom">查询入园时间开始时间</param>
        /// <param name="yearto">查询入园时间结束时间</param>
        /// <param name="jt">查询JT属性</param>
        /// <returns>无符合的幼儿返回"0"，否则返回"1"</returns>
        public static string BackToSchool(string name, string sex, string datefrom, string dateto, string selGM, string selHK, string selNATION, string yearfrom, string yearto, string jt)
        {

            // Each empty field, sex or jt of "-1", or "不选择" leaves out its condition. Dates lose
            // their hyphens on both sides, so "2019-05-01" is compared as 20190501. Nation matches
            // both the given value and the value with every 族 removed.
            string strWhere = "//" + Nd.FO + "[" + (name == "" ? "1=1" : "contains(@" + Attr.NA + "," + ToXPathLiteralNotNull(name) + ") ") + //过滤条件
                              (dateto == "" ? "" : " and translate(@BDAY,'-','')<=" + ToXPathLiteralNotNull(dateto.Replace("-", ""))) +
                              (datefrom == "" ? "" : " and translate(@BDAY,'-','')>=" + ToXPathLiteralNotNull(datefrom.Replace("-", ""))) +
                              (sex == "-1" ? "" : " and @SEX=" + ToXPathLiteralNotNull(sex)) +
                              (selGM == "不选择" ? "" : " and @ALLERGY=" + ToXPathLiteralNotNull(selGM)) +//选择过敏史
                              (selHK == "不选择" ? "" : " and @LOCATION=" + ToXPathLiteralNotNull(selHK)) +//选择户口
                              (selNATION == "不选择" ? "" : " and (@NATION=" + ToXPathLiteralNotNull(selNATION) + " or @NATION=" + ToXPathLiteralNotNull(selNATION.Replace("族", "")) + ")") +
                              (yearto == "" ? "" : " and translate(@JDAY,'-','')<=" + ToXPathLiteralNotNull(yearto.Replace("-", ""))) +
                              (yearfrom == "" ? "" : " and translate(@JDAY,'-','')>=" + ToXPathLiteralNotNull(yearfrom.Replace("-", ""))) +
                              (jt == "-1" ? "" : " and @JT=" + ToXPathLiteralNotNull(jt)) +
                              "]";
            if (DomDataBase.instance().domDB["Redeploy"] == null)
                LoadXmlDom("Redeploy");

            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");

            // The search runs on Redeploy, the store of children's transfer records.
            XmlNodeList foListNode = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectNodes(strWhere); //查找幼儿
            // "0" signals no match.
            if (foListNode == null || foListNode.Count == 0)
                return "0";
            for (int j = 0; j < foListNode.Count; j++)
            {
                /*取最后一个子节点作为当前幼儿最近的班级记录*/
                XmlNode foNode = foListNode[j].LastChild;
                // The record's last child must carry CLID; it names the class the child was last
                // in.
                string classNO = foNode.Attributes["CLID"].Value; //获取当前幼儿班级
                XmlNode classFONode = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//" + Nd.KI + "[@" + Attr.ID + "='" + classNO + "']"); //查找幼儿当前班级节点

                //记录返回的日期
                XmlNode CRnode = CreateNewNode("Redeploy", Nd.RE, DateTime.Now.ToString("yyyy-MM-dd"), null);
                // The RE node is dated today and tagged with the default crowd IDs before the
                // child is checked against Class.
                SetAttribute(CRnode, "CRID", "Updefault");
                SetAttribute(CRnode, "CRNAME", "默认人群");
                // Only children whose ID is not already in Class are added; for the others the RE
                // node is never attached.
                if (((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//" + Nd.FO + "[@" + Attr.ID + "='" + foListNode[j].Attributes["ID"].Value + "']") == null)//存档中没有该幼儿的数据
                {
                    if (classFONode != null) //假如存档中有该幼儿班级的数据
                    {
                        // A shallow import copies the child's attributes without its RE history
                        // and places the child in its last class.
                        classFONode.AppendChild(((XmlDocument)DomDataBase.instance().domDB["Class"]).ImportNode(foListNode[j], false)); //添加当前幼儿节点
                        //记录日志
                        SetAttribute(CRnode, "NCLID", foNode.Attributes["CLID"].Value);
                        SetAttribute(CRnode, "NCLNAME", foNode.Attributes["CLNAME"].Value);
                        SetAttribute(CRnode, "CLID", foNode.Attributes["CLID"].Value);
                        SetAttribute(CRnode, "CLNAME", foNode.Attributes["CLNAME"].Value);
                    }
                    else
                    {
                        ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//" + Nd.FK).AppendChild(((XmlDocument)DomDataBase.instance().domDB["Class"]).ImportNode(foListNode[j], false)); //添加当前幼儿节点
                        //记录日志
                        SetAttribute(CRnode, "NCLID", "");
                        // When that class no longer exists, the child goes straight under FK and
                        // the log gets blank class fields.
                        SetAttribute(CRnode, "NCLNAME", "");
                        SetAttribute(CRnode, "CLID", "");
                        SetAttribute(CRnode, "CLNAME", "");
                    }
                    // OPT 3 marks this log entry as a return to school.
                    SetAttribute(CRnode, "OPT", "3");
                    foListNode[j].AppendChild(CRnode);
                    // setImmunityRedeploy is called with "1" for each child added back.
                    setImmunityRedeploy(foListNode[j].Attributes["ID"].Value, "1");
                }
            }
            // This method saves only Class; the RE nodes added to Redeploy are not saved here. "1"
            // is returned whenever the search matched, even if every match was already in Class.
            DomDataBase.instance().Save("Class");
            return "1";
        }
        /// <summary>
        /// 人员信息查询 班级管理——>班级成员记录页面搜索
        /// </summary>
        /// <param name="isPrint">是否打印，"0"为表格显示</param>
        /// <param name="name">查询姓名</param>
        /// <param name="sex">查询性别</param>
        /// <param name="datefrom">查询出生日期开始日期</param>
        /// <param name="dateto">查询出生日期结束日期</param>
        /// <param name="selGM">查询过敏史</param>
        /// <param name="selHK">查询户口</param>
        /// <param name="selNATION">查询民族</param>
        /// <param name="yearfrom">查询入园时间开始时间</param>
        /// <param name="yearto">查询入园时间结束时间</param>
        /// <param name="jt">查询JT属性</param>
        /// <returns></returns>
        public static string searchPerson(string isPrint, string name, string sex, string datefrom, string dateto, string selGM, string selHK, string selNATION, string yearfrom, string yearto, string jt)
        {
            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");

            // Same filter as in BackToSchool, here run on Class first.
            string strWhere = "//" + Nd.FO + "[" + (name == "" ? "1=1" : "contains(@" + Attr.NA + "," + ToXPathLiteralNotNull(name) + ") ") + //过滤条件
                              (dateto == "" ? "" : " and translate(@BDAY,'-','')<=" + ToXPathLiteralNotNull(dateto.Replace("-", ""))) +
                              (datefrom == "" ? "" : " and translate(@BDAY,'-','')>=" + ToXPathLiteralNotNull(datefrom.Replace("-", ""))) +
                              (sex == "-1" ? "" : " and @SEX=" + ToXPathLiteralNotNull(sex)) +
                              (selGM == "不选择" ? "" : " and @ALLERGY=" + ToXPathLiteralNotNull(selGM)) +//选择过敏史
                              (selHK == "不选择" ? "" : " and @LOCATION=" + ToXPathLiteralNotNull(selHK)) +//选择户口
                              (selNATION == "不选择" ? "" : " and (@NATION=" + ToXPathLiteralNotNull(selNATION) + " or @NATION=" + ToXPathLiteralNotNull(selNATION.Replace("族", "")) + ")") +
                              (yearto == "" ? "" : " and translate(@JDAY,'-','')<=" + ToXPathLiteralNotNull(yearto.Replace("-", ""))) +
                              (yearfrom == "" ? "" : " and translate(@JDAY,'-','')>=" + ToXPathLiteralNotNull(yearfrom.Replace("-", ""))) +
                              (jt == "-1" ? "" : " and @JT=" + ToXPathLiteralNotNull(jt)) +
                              "]";

            XmlNodeList foListNode = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes(strWhere); //查找幼儿
            // Class has no match, so the same filter is tried on Redeploy.
            if (foListNode == null || foListNode.Count == 0)
            {
                if (DomDataBase.instance().domDB["Redeploy"] == null)
                    LoadXmlDom("Redeploy");

                foListNode = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectNodes(strWhere); //查找幼儿
                if (foListNode == null || foListNode.Count == 0)
                {
                    // An empty string means neither store matched.
                    return "";
                }
            }
            if (foListNode.Count == 1)//查询结果为1
            {
                // A single match returns that person's detail HTML instead of a list.
                return getPersonHtml(foListNode[0].Attributes["ID"].Value);
            }
            else
            {
                // isPrint "0" returns the interactive grid; any other value returns a printable
                // table.
                if (isPrint == "0")
                {
                    string strgridid = GetFrameNO();
                    StringBuilder sbHtml = new StringBuilder(Ht.tbody);
                    StringBuilder strb = new StringBuilder("[");
                    for (int j = 0; j < foListNode.Count; j++)
                    {
                        string strId = foListNode[j].Attributes["ID"].Value;
                        // Rows alternate between two CSS classes by index parity.
                        sbHtml.Append("<tr No='" + j + "' did='" + strId + "' style='height:22px;'  cid='divClassgrid" + strgridid + "' class='" + (j % 2 == 0 ? "sgridline" : "sgridlinespace") + "' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)'>");
                        sbHtml.Append("<td class='sgridnotd'><label class='sgridno'>" + (j + 1) + "</label></td>");
                        // ALLERGY and the parent's NA are optional and become empty; NA, SEX, BDAY
                        // and NATION must be present.
                        string allergy = foListNode[j].Attributes["ALLERGY"] != null ? foListNode[j].Attributes["ALLERGY"].Value : "" ; 
                        string className = foListNode[j].ParentNode.Attributes["NA"] != null ? foListNode[j].ParentNode.Attributes["NA"].Value : "" ;
                        sbHtml.Append("<td><img src='../image/grid/view.gif' alt='查看' cid='divClassgrid" + strgridid + "' onclick='setPersonDetail(this);' style='cursor:hand;' /></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + className + "</label></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + foListNode[j].Attributes["NA"].Value + "</label></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + foListNode[j].Attributes["SEX"].Value + "</label></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + Function.GetAge(foListNode[j].Attributes["BDAY"].Value) + "</label></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + allergy + "</label></td>" +
                                  "<td class='sgridtd'><label class='sgridlabel'>" + foListNode[j].Attributes["NATION"].Value + "</label></td></tr>");

                      
                        // The JS row holds the same values as the grid, with the person ID first.
                        strb.Append("['"+ strId + "','"
                               + className +"','"
                               + foListNode[j].Attributes["NA"].Value +"','"
                               + foListNode[j].Attributes["SEX"].Value +"','"
                               + Function.GetAge(foListNode[j].Attributes["BDAY"].Value) +"','"
                               + allergy +"','"
                               + foListNode[j].Attributes["NATION"].Value + "']");

                        // Commas go only between rows, so the array never ends with one.
                        if(j != foListNode.Count - 1)
                            strb.Append(",");
                    }

                    sbHtml.Append(Ht.tbodyE);
                    strb.Append("]");

                    // The grid result is "1", the JS array and the tbody HTML, joined by Sp.s1.
                    return "1" + Sp.s1 + strb.ToString() + Sp.s1 + sbHtml.ToString();
                }
                else
                {
                    // The printable list has a title and header row and carries no IDs or event
                    // handlers.
                    StringBuilder sb = new StringBuilder("<div style='text-align: center;font-size:14pt;font-weight:bold;margin-bottom:20px'>班级成员记录列表</div>" +
                                                         "<table id='tabSearchClassPerson' class='sgridreporttable'>");
                    sb.Append("<thead><tr>" +
                              "<th style='width:35px;'>序号</th>" +
                              "<th style='width:80px;'>班级</th>" +
                              "<th style='width:80px;'>姓名</th>" +
                              "<th style='width:80px;'>性别</th>" +
                              "<th style='width:80px;'>年龄</th>" +
                              "<th style='width:100px;'>过敏史</th>" +
                              "<th style='width:100px;'>民族</th></tr></thead><tbody>");

                    for (int j = 0; j < foListNode.Count; j++)
                    {
                        sb.Append("<tr>");
                        sb.Append("<td>" + (j + 1) + "</td>"); //序号

                        string allergy = foListNode[j].Attributes["ALLERGY"] != null ? foListNode[j].Attributes["ALLERGY"].Value : "";
                        string className = foListNode[j].ParentNode.Attributes["NA"] != null ? foListNode[j].ParentNode.Attributes["NA"].Value : "";
                        sb.Append("<td>" + className + "</td>" +//班级
                                   "<td>" + foListNode[j].Attributes["NA"].Value + "</td>" +
                                   "<td>" + foListNode[j].Attributes["SEX"].Value + "</td>" +
                                   "<td>" + Function.GetAge(foListNode[j].Attributes["BDAY"].Value) + "</td>" +
                                   "<td>" + allergy + "</td>" +//过敏史
                                   "<td>" + foListNode[j].Attributes["NATION"].Value + "</td></tr>");
                    }

                    sb.Append("</tbody></table>");

                    return sb.ToString();
                }
            }
            
        }
        #endregion
    }
}
