/*
 * Reads and writes canteen data kept in cached XML documents. For the per-crowd "After" document
 * it builds the HTML rows of a food purchase grid, writes edited grid rows back, and returns one
 * food's data together with last month's closing value. For the "NumberOfMeal" document it reads,
 * saves and prints meal counts per class. Records travel as strings split by the Sp separators:
 * Sp.s1 between top-level parts, Sp.s2 between rows and Sp.s3 between fields. The read methods
 * call LoadXmlDom when DomDataBase has no cached copy, but the save methods cast the cached entry
 * directly, so the document must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.Net.Sockets;
using System.Drawing.Printing;
using System.Web.Security;
using System.Security.Cryptography;
using System.Security.Authentication;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 食堂安排管理
        /// <summary>
        /// 食堂安排管理    获取菜谱、食品的数据格式
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string PantryManageHTML(string[] datas, int index)
        {
            // One cid value is built per row and stamped on the row, the delete image and every
            // editable cell.
            StringBuilder sbTR = new StringBuilder();
            string instrname = "divPM" + GetFrameNO();
            string imgdelete = "../image/grid/delete.gif";
            // datas needs at least 12 entries (indexes 0 to 11), or indexing throws; [0] becomes
            // trsign, [1] becomes did, and each value is HTML-encoded before it goes into markup
            // or an attribute.
            sbTR.Append("<tr No='" + index + "' did='" + HttpUtility.HtmlEncode(datas[1]) + "' trsign='" + HttpUtility.HtmlEncode(datas[0]) + "'");


            // Rows alternate styles by index: 0 and 2 get sgridline, 1 and 3 get sgridlinespace.
            sbTR.Append("  onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' cid='" + instrname + "' class='" + (index % 2 == 0 ? "sgridline" : "sgridlinespace") + "'>");

                // The visible row number is one-based: index 0 shows 1.
                sbTR.Append("<td class='sgridnotd'><label class='sgridno'>" + (index + 1) + "</label></td>");
                sbTR.Append("<td class='sgridtd'><img src='" + imgdelete + "' alt='删除' onclick='delrow(this);' cid='" + instrname + "' style='cursor:hand;' /></td><td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(datas[2]) + "</label></td>");//*****删除
                sbTR.Append("<td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(datas[3]) + "</label></td><td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' onkeydown='gotoKeyDown(true)' cid='" + instrname + "' type='text' value='" + HttpUtility.HtmlEncode(datas[4]) + "' maxlength='8' /></td>");//计划(斤)
                // The increase input starts empty; datas[5], the last purchase amount, appears
                // only in its tooltip.
                sbTR.Append("<td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' onkeydown='gotoKeyDown(true)' cid='" + instrname + "' type='text' title='上次购物量是：" + HttpUtility.HtmlEncode(datas[5]) + "' maxlength='8' /></td>");//增加量
                // The running total datas[6] is shown as a label, and the cell carries a
                // double-click handler and a tooltip for editing it.
                sbTR.Append("<td class='sgridtd' ondblclick='setLableToInput(this);' cid='" + instrname + "' title='双击可修改购物累计'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(datas[6]) + "</label></td>");
                sbTR.Append("<td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' onkeydown='gotoKeyDown(true)' cid='" + instrname + "' type='text' value='" + HttpUtility.HtmlEncode(datas[7]) + "' maxlength='8' /></td>");//实际(斤)
                sbTR.Append("<td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' onkeydown='gotoKeyDown(true)' cid='" + instrname + "' type='text' value='" + HttpUtility.HtmlEncode(datas[8]) + "' maxlength='8' /></td>");//本次购臵（斤）
                sbTR.Append("<td class='sgridtd'><input class='sgridinput' onblur='inputChangeData(this);' onkeydown='gotoKeyDown(true)' cid='" + instrname + "' type='text' value='" + HttpUtility.HtmlEncode(datas[9]) + "' maxlength='8' /></td>");//本月月底结算（斤）
                sbTR.Append("<td class='sgridtd'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(datas[10]) + "</label></td>");//本月月末库存
                // datas[11] sits in a hidden cell, so it travels with the row without being shown.
                sbTR.Append("<td class='sgridtd' style='display:none'><label class='sgridlabel'>" + HttpUtility.HtmlEncode(datas[11]) + "</label></td>");//食谱Id:PR
                sbTR.Append("</tr>");
            
            return sbTR.ToString();
        }

        #endregion

        #region 食堂安排管理      保存
        /// <summary>
        /// 食堂安排管理    返回：0：失败,1：成功
        /// </summary>
        /// <param name="crowdId"></param>
        /// <param name="SaveString"></param>
        /// <param name="strdel"></param>
        /// <returns></returns>
        public static string SavePantryManageDom(string crowdId, string SaveString, string strdel)
        {
            // The document key is crowdId plus "After", the same key GetPantryManageFood reads.
            string strXmlDocName = crowdId + @"After";
            // Part 0 is the year-month in "yyyy-MM" form, which the previous-month arithmetic
            // below relies on; part 1 holds the rows. These splits and the lookup below run
            // outside the try, so malformed input throws instead of returning "0".
            string[] array1 = SaveString.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string strYM = array1[0];
            string[] strData = array1[1].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            XmlNode nodDocElement = ((XmlDocument)DomDataBase.instance().domDB[strXmlDocName]).SelectSingleNode("//FK");

            try
            {
                // Slot k takes row field k+4: PLAN←4, ACTUAL←5, ADDIN←6, ADDUP←7, OP←8, PR←10; the
                // unnamed slot 5 marks field 9, which goes to the previous month instead.
                string[] strstra = {"PLAN", "ACTUAL","ADDIN", "ADDUP","OP","", "PR" };// 食谱Id:PR
                //删除
                string[] strdeletes = strdel.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                // Each deleted food ID loses only its FO node for this month; the F node and its
                // other months remain.
                for (int j = 0; j < strdeletes.Length; j++)
                {
                    if (strdeletes[j].Trim() != "")
                    {
                        // ToXPathLiteral turns each ID and month into an XPath literal before it
                        // goes into the query.
                        XmlNode xdn = nodDocElement.SelectSingleNode("F[@ID=" + ToXPathLiteral(strdeletes[j].Trim()) + "]/FO[@ID=" + ToXPathLiteral(strYM) + "]");
                        if (xdn != null)
                        {
                            xdn.ParentNode.RemoveChild(xdn);
                        }
                    }
                }
                for (int i = 0; i < strData.Length; i++)
                {
                    //CY 分类   ID食品ID  placecookie 星期  NA   PLAN1 ACTUAL1 RETURN1  CURRENT1 MONBALANCE1 STORAGE1
                    string[] arrSavedatas = strData[i].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                    // A row with an empty category field is skipped, such as an empty string left
                    // after a trailing separator.
                    if (arrSavedatas[0] != "")
                    {
                        // The food's F node is found by field 1, or created from fields 1 and 3
                        // with CY from field 0 and CODE from field 12, so each row needs at least
                        // 13 fields.
                        XmlNode xdn = nodDocElement.SelectSingleNode("F[@ID=" + ToXPathLiteral(arrSavedatas[1]) + "]");
                        if (xdn == null)
                        {
                            xdn = CreateNewNode(strXmlDocName, "F", arrSavedatas[1], arrSavedatas[3]);
                            SetAttribute(xdn, "CY", arrSavedatas[0]);
                            SetAttribute(xdn, "CODE", arrSavedatas[12]);
                            nodDocElement.AppendChild(xdn);
                        }
                        // Each month's figures live in a FO child keyed by year-month, created the
                        // first time that month is saved.
                        XmlNode xdFO = xdn.SelectSingleNode("FO[@ID=" + ToXPathLiteral(strYM) + "]");
                        if (xdFO == null)
                        {
                            xdFO = CreateNewNode(strXmlDocName, "FO", strYM, null);
                            xdn.AppendChild(xdFO);
                        }
                        for (int k = 0; k < strstra.Length; k++)
                        {
                            // Field 9 is the closing balance for the previous month, so it is
                            // written to that month's FO, not the current one.
                            if (k == 5)
                            {
                                //获取上个月的本月月底结算（斤）
                                if (arrSavedatas[k + 4] != "")
                                {
                                    string[] array2 = strYM.Split('-');
                                    // January wraps to December of the prior year: "2015-01" gives
                                    // "2014-12", while "2015-03" gives "2015-02".
                                    string frontym = int.Parse(array2[1]) == 1 ? (int.Parse(array2[0]) - 1) + "-12" : array2[0] + "-" + (int.Parse(array2[1]) - 1).ToString("00");
                                    XmlNode xdfrontFO = xdn.SelectSingleNode("FO[@ID=" + ToXPathLiteral(frontym) + "]");
                                    // If that month already exists, only its OP changes.
                                    if (xdfrontFO != null)
                                    {
                                        SetAttribute(xdfrontFO, "OP", arrSavedatas[k + 4]);
                                    }
                                    else
                                    {
                                        xdfrontFO = CreateNewNode(strXmlDocName, "FO", frontym, null);
                                        xdn.AppendChild(xdfrontFO);
                                        // A new previous-month FO gets PLAN, ACTUAL, ADDIN and
                                        // ADDUP set to empty. At l = 4 it gets OP, then l jumps to
                                        // 6 so PR is set to empty, and the unnamed slot and a
                                        // blank OP are never written.
                                        for (int l = 0; l < strstra.Length; l++)
                                        {
                                            if (l == 4)
                                            {
                                                SetAttribute(xdfrontFO, "OP", arrSavedatas[k + 4]);
                                                l = l + 2;
                                            }
                                            SetAttribute(xdfrontFO, strstra[l], "");
                                        }
                                    }
                                }
                                // Stepping k to 6 means the next line writes PR from field 10, and
                                // the unnamed slot never becomes an attribute name.
                                k++;

                            }
                           
                            SetAttribute(xdFO, strstra[k], arrSavedatas[k + 4]);
                        }
                    }
                }
                // The document is saved only after every row is applied. If an exception occurs
                // first, "0" is returned and any nodes already changed in the cached document stay
                // changed.
                DomDataBase.instance().Save(strXmlDocName);
                return "1";
            }
            catch (Exception)
            {
                return "0";
            }
        }
        #endregion

        #region 食堂管理       加载页面返回Json格式  增加cid属性到tr
        /// <summary>
        /// 食堂安排，获取返回食谱及食品json格式 如: [{"id":"21006362","text":"大虾仁,斤","iconCls":"icon-pf-food"},{"id":"21006363","text":"甘蓝片,斤","iconCls":"icon-pf-food"}]
        /// </summary>
        /// <param name="strSelid"></param>
        /// <returns></returns>
        public static string GetPantryManageFood(string strSelid, string type, string crowdId, string strym)
        {
            // The result fields line up with the row fields SavePantryManageDom reads: 0 category,
            // 1 ID, 3 name, 4 plan flag, 9 previous closing balance, 10 PR, and 12 the value saved
            // as CODE.
            XmlNode xdn = GetFoodorDish(strSelid);
            string strName = "['" + xdn.Attributes["CY"].Value + "','" + xdn.Attributes["ID"].Value + "','','" + xdn.Attributes["NA"].Value;
            //获取上月结存量（斤）
            string nowym = strym;
            string[] array2 = nowym.Split('-');
            // Same previous-month rule as the save: a "2015-01" input looks up "2014-12".
            string frontym = int.Parse(array2[1]) == 1 ? (int.Parse(array2[0]) - 1) + "-12" : array2[0] + "-" + (int.Parse(array2[1]) - 1).ToString("00");
            string strLastthisYMMonBalance = frontym;
            string strXmlDocName = crowdId + @"After";
            if (DomDataBase.instance().domDB[strXmlDocName] == null)
            {
                LoadXmlDom(strXmlDocName);
            }
            XmlNode xdstatistic = ((XmlDocument)DomDataBase.instance().domDB[strXmlDocName]).SelectSingleNode("//F[@ID=" + ToXPathLiteral(strSelid) + "]/FO[@ID=" + ToXPathLiteral(strLastthisYMMonBalance) + "]");
            // When the food has no FO for the previous month, the balance field is empty.
            string strThisMonthBalance = xdstatistic == null ? "" : xdstatistic.Attributes["OP"].Value;//获取上个月本月月底结算（斤）
            string prID = xdn.Attributes["PR"].Value;
            // Type "1" puts '1' in the plan field, and any other type leaves it empty. The last
            // field is GetSpellHead of the name's first character.
            if (type == "1")
                return strName + "','1','','','','','" + strThisMonthBalance + "','" + prID + "','','" + GetSpellHead(xdn.Attributes["NA"].Value.Substring(0, 1)) + "']";
            else
                return strName + "','','','','','','" + strThisMonthBalance + "','" + prID + "','','" + GetSpellHead(xdn.Attributes["NA"].Value.Substring(0, 1)) + "']";
        }
        #endregion

        #region 食堂管理     食谱设置     加载
        /// <summary>
        /// 食堂管理      食谱设置    绑定所有就餐班级及人数（包括合计）
        /// </summary>
        /// <param name="strSelid"></param>
        /// <returns></returns>
        public static string GetNumberOfMeal(string strSelid)
        {
            string strXmlDocName = "NumberOfMeal";
            if (DomDataBase.instance().domDB[strXmlDocName] == null)
            {
                LoadXmlDom(strXmlDocName);
            }
            // "-1" means nothing is selected, so it returns empty after the document has been
            // loaded.
            if (strSelid == "-1")
            {
                return "";
            }
            XmlNode xdn = ((XmlDocument)DomDataBase.instance().domDB[strXmlDocName]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(strSelid) + "]");
            if (xdn == null)
            {
                return "";
            }            
            // The result starts with the FO's ID, NA and NUM, each followed by Sp.s1.
            StringBuilder sbHead = new StringBuilder(xdn.Attributes["ID"].Value + Sp.s1 + xdn.Attributes["NA"].Value + Sp.s1 + xdn.Attributes["NUM"].Value + Sp.s1);
            // When the first DAY has a WEEK attribute, only the TOTAL day is returned, as five
            // s3-joined fields. This branch needs at least one child node.
            if (xdn.ChildNodes[0].Attributes["WEEK"] != null)
            {
                XmlNode xdtotal = xdn.SelectSingleNode(".//DAY[@ID='TOTAL']");
                sbHead.Append(xdtotal.Attributes["ID"].Value + Sp.s3 + xdtotal.Attributes["NA"].Value + Sp.s3 + xdtotal.Attributes["ME1"].Value + Sp.s3 + xdtotal.Attributes["ME2"].Value + Sp.s3 + xdtotal.Attributes["ME3"].Value + Sp.s1);
                return sbHead.ToString();
            }
            // The extra s1 leaves part 3 empty, so the daily rows land in part 4 after splitting
            // on s1.
            sbHead.Append(Sp.s1);
            for (int i = 0; i < xdn.ChildNodes.Count; i++)
            {
                // Each child yields ID, NA, ME1, ME2 and ME3 joined by s3, and each row ends with
                // s2.
                sbHead.Append(xdn.ChildNodes[i].Attributes["ID"].Value + Sp.s3 + xdn.ChildNodes[i].Attributes["NA"].Value + Sp.s3 + xdn.ChildNodes[i].Attributes["ME1"].Value + Sp.s3 + xdn.ChildNodes[i].Attributes["ME2"].Value + Sp.s3 + xdn.ChildNodes[i].Attributes["ME3"].Value + Sp.s2);
            }
            // Removes the separator after the last row.
            return sbHead.Length > 0 ? sbHead.Remove(sbHead.Length - Sp.s2.Length, Sp.s2.Length).ToString() : "";            
        }
        #endregion

        #region 食堂管理     食谱设置     保存
        /// <summary>
        /// 食堂管理      食谱设置    保存返回  0：失败，1：成功
        /// </summary>
        /// <param name="strSave"></param>
        /// <returns></returns>
        public static string SaveNumberOfMeal(string strSave)
        {
            // 格式  1006372~Ç幼儿园2014-11月报~Ç279~Ç月报统计幼儿园1006373~ÇA~Ä3~Ä26~Ä37~Ä55~ଉ1006374~ÇB~Ä2~Ä43~Ä43~Ä86~ଉ1006375~ÇC~Ä12~Ä33~Ä38~Ä83~ଉ1006376~ÇD~Ä2~Ä50~Ä50~Ä100~ଉ1006377~ÇE~Ä0~Ä0~Ä0~Ä0~ଉ1006378~ÇF~Ä0~Ä0~Ä0~Ä0~ଉ1006379~ÇG~Ä0~Ä0~Ä0~Ä0~ଉ1006380~ÇH~Ä0~Ä0~Ä0~Ä0~ଉ1006381~ÇI~Ä0~Ä0~Ä0~Ä0~ଉ1006382~Z幼儿园TOTAL(合计)~Ä19~Ä195~Ä218~Ä4~Ä41.4~Ä432

            string[] Strdataarrays = strSave.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            // Unlike the read methods, this one does not load the document, so the "NumberOfMeal"
            // entry must already be cached. Part 0 selects the FO, and an unknown ID returns "0".
            XmlNode xdn = ((XmlDocument)DomDataBase.instance().domDB["NumberOfMeal"]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(Strdataarrays[0]) + "]");
            if (xdn == null)
            {
                return "0";
            }
            // NA and NUM are set before the try, so they stay changed in the cached document even
            // if a later row fails.
            SetAttribute(xdn, "NA", Strdataarrays[1]);
            SetAttribute(xdn, "NUM", Strdataarrays[2]);
            // Part 3 holds s2-separated rows whose s3 fields are ID, name, ME1, ME2 and ME3.
            string[] strArray = Strdataarrays[3].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            try
            {
                for (int i = 0; i < strArray.Length; i++)
                {
                    string[] strArray2 = strArray[i].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                    XmlNode xdDAY = xdn.SelectSingleNode("DAY[@ID=" + ToXPathLiteral(strArray2[0]) + "]");
                    if (xdDAY == null)
                    {
                        // A new DAY takes its ID and name from the row; an existing DAY keeps its
                        // old name, and only its three meal counts are updated.
                        xdDAY = CreateNewNode("NumberOfMeal", "DAY", strArray2[0], strArray2[1]);
                        xdn.AppendChild(xdDAY);
                    }
                    SetAttribute(xdDAY, "ME1", strArray2[2]);
                    SetAttribute(xdDAY, "ME2", strArray2[3]);
                    SetAttribute(xdDAY, "ME3", strArray2[4]);
                }
                // The document is saved once, after all rows are applied.
                DomDataBase.instance().Save("NumberOfMeal");
                return "1";
            }
            catch (Exception)
            {
                return "0";
            }
        }
        #endregion

        #region 食堂管理   食谱设置     打印
        /// <summary>
        /// 食堂管理     食谱设置     打印
        /// </summary>
        /// <param name="strSelid"></param>
        /// <returns></returns>
        public static string PrintNumberOfMeal(string strSelid)
        {
            string strXmlDocName = "NumberOfMeal";
            // Stays 0 unless a row named 合计 is found below.
            int TolAll = 0;
            if (DomDataBase.instance().domDB[strXmlDocName] == null)
            {
                LoadXmlDom(strXmlDocName);
            }
            XmlNode xdn = null;
            if (strSelid == "-1")
            {
                return string.Empty;
            }
            else
            {
                xdn = ((XmlDocument)DomDataBase.instance().domDB[strXmlDocName]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(strSelid) + "]");
                if (xdn == null)
                {
                    return string.Empty;
                }
            }
            // The fragment opens with a thead and ends with closing table and div tags, but opens
            // neither itself.
            StringBuilder sbResult = new StringBuilder("<thead><tr><th>班级</th><th>早餐</th><th>午餐</th><th>晚餐</th></tr></thead>");
            for (int i = 0; i < xdn.ChildNodes.Count; i++)
            {
                // Every child becomes a row, including the total row, with each value
                // HTML-encoded.
                sbResult.Append("<tr><td>" + HttpUtility.HtmlEncode(xdn.ChildNodes[i].Attributes["NA"].Value) + "</td><td>" + HttpUtility.HtmlEncode(xdn.ChildNodes[i].Attributes["ME1"].Value) + "</td><td>" + HttpUtility.HtmlEncode(xdn.ChildNodes[i].Attributes["ME2"].Value) + "</td><td>" + HttpUtility.HtmlEncode(xdn.ChildNodes[i].Attributes["ME3"].Value) + "</td></tr>");
                if (xdn.ChildNodes[i].Attributes["NA"].Value == "合计")
                {
                    // The total row's meals are summed, for example 120 + 150 + 90 = 360. If
                    // several rows are named 合计, the last one wins.
                    TolAll = int.Parse(xdn.ChildNodes[i].Attributes["ME1"].Value) + int.Parse(xdn.ChildNodes[i].Attributes["ME2"].Value) + int.Parse(xdn.ChildNodes[i].Attributes["ME3"].Value);
                }
            }
            // NUM wins when present. Otherwise the total is divided by 3 as a decimal and rounded
            // up: 360 gives 120, and 361 gives 121.
            string TPeople = xdn.Attributes["NUM"] == null ? Math.Ceiling(TolAll / 3m).ToString() : xdn.Attributes["NUM"].Value;
            sbResult.Append("<tr><td>总人次数</td><td colspan='3' style='text-align:center;'>" + TolAll + "</td></tr>");
            sbResult.Append("<tr><td>总人日数</td><td colspan='3' style='text-align:center;'>" + HttpUtility.HtmlEncode(TPeople) + "</td></tr>");
            sbResult.Append("</table></div>");
            return sbResult.ToString();
        }
        #endregion
    }
}
