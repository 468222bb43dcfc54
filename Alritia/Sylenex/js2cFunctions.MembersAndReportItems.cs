/*
 * Builds script text, delimited records and HTML rows for a browser page from XML documents cached
 * by name in DomDataBase.instance().domDB. Each public method first loads any document whose cache
 * entry is null, then selects FO and ME elements by ID with XPath. It joins their attribute values
 * or child inner XML with the Sp separator strings, or formats them as JavaScript array literals.
 * _getDetails and _getDetailsArray are the shared field extractors: GetMembers uses the first, and
 * GetItemDetails and GetItemsFromClass use the second. The report methods read the ReportConfig
 * entry for a report ID. GetMembers and GetReportSelectItem also change the cached documents in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;


namespace Alritia.Sylenex
{
    /// <summary>
    /// 全局js方法--客户端被调方法
    /// </summary>
    public static partial class js2cFunctions
    {
        #region 初始化
        /// <summary>
        /// 获取默认配置信息
        /// </summary>
        /// <returns></returns>
        public static string initGlobal()
        {
            // The product name is lower-cased so the comparisons below ignore case; it decides
            // which product-specific blocks enter the script.
            string appName = System.Windows.Forms.Application.ProductName.ToLower();
            StringBuilder sb = new StringBuilder();
            if (appName == "ekangpn")
            {//是否为膳食系统同步初始化
                // The same GetNutritionName("2") result is written into two settings. Each later
                // fragment starts with ";", so every chunk becomes its own statement; a doubled
                // ";;" is just an empty statement in JavaScript.
                sb.Append("Global.objSetting.shiwucaipuelements = " + GetNutritionName("2") + ";Global.objSetting.caiyaoshipuelements = " + GetNutritionName("2"));
                sb.Append(";Global.objSetting.arrNuStander = " + GetNutritionStr() + ";");
            }
            if (appName == "ekangph")
            {//是否启动六分法
                // The MedicalStandard document is loaded on first use, so the FK lookup below can
                // assume the cache entry exists.
                if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                {
                    ReloadXml("MedicalStandard", 0);
                }
                // Only the presence of an issix attribute on the first FK element matters, not its
                // value. isSixpj is set to true here but never reset to false, so once set it
                // stays set across later calls.
                XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK");
                if (node.Attributes["issix"] != null)
                {
                    isSixpj = true;
                }
                // The flag is written as 1 or 0 so the script receives a number literal.
                int isPjl = isSixpj ? 1 : 0;
                sb.Append(";Global.isSixpj = " + isPjl);
            }
            sb.Append(";" + GetStandards("1"));//参考标准名称
            sb.Append(";Global.Ours.arrOur = " + RegistrationInfo.getstrOurs());//关于
            sb.Append(";Global.Config.arrUpgradeUrl = " + RegistrationInfo.getstrConfig());//升级列表
            sb.Append(";" + getSoundstr());//声音
            sb.Append(";" + getstrSkin());//皮肤
            sb.Append(";" + getstrTip());//提示
            sb.Append(";Global.arrClass = " + GetClass("2"));//单位
            sb.Append(";Global.arrClassFull = " + GetClass("3"));//单位_全
            // The allergen fragment is appended with no ";" in front, unlike the fragments above.
            sb.Append(getALLERGYLOCATION());//加载过敏原

            // Row counts are set for every product except sylenex.
            if (appName != "sylenex")
            {
                // Also appended with no leading ";".
                sb.Append(initRowNums());//行数
            }

            // The exit-backup value is wrapped in single quotes, so the script receives it as a
            // string literal.
            sb.Append(";Global.BackupOfExit='" + LoadBackupOfExit() + "'");//退出方式

            sb.Append(";" + getstrSHB());//受试者

            // Called for its side effect only; nothing it returns becomes part of the script.
            GetEnergyGene();

            return sb.ToString();

        }

        #endregion

        /// <summary>
        /// 取xml节点属性
        /// </summary>
        /// <param name="seldom">节点</param>
        /// <param name="childNodes">子节点</param>
        /// <param name="subAttr">属性</param>
        /// <returns></returns>
        public static string _getDetails(XmlNode seldom, string childNodes, string subAttrs)
        {
            // Builds one record for a node: first the attribute values named in subAttrs, then the
            // inner XML of the children named in childNodes. Each field is followed by Sp.s4, and
            // the final separator is trimmed. Passing the literal string "null" for either list
            // skips that part.
            StringBuilder sb = new StringBuilder();
            //取属性值
            if (subAttrs != "null")
            {
                // Entries 0 and 1 of the split list are never read as fields. Entry 1 serves only
                // as the parent attribute name for a "PNode" entry.
                string[] arrsubAttrs = subAttrs.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                for (int i = 2; i < arrsubAttrs.Length; i++)//属性中是否有符号/,比如收缩压/舒张压
                {
                    if (arrsubAttrs[i] == "PNode")
                    {
                        // A "PNode" entry reads the attribute named by entry 1 from the parent
                        // node, so that parent must carry it. A node with no parent yields an
                        // empty field.
                        sb.Append((seldom.ParentNode != null ? seldom.ParentNode.Attributes[arrsubAttrs[1]].Value : string.Empty) + Sp.s4);
                    }
                    else
                        if (arrsubAttrs[i] == "BDAY" && i == arrsubAttrs.Length - 1)
                        {
                            // "BDAY" becomes an age through Function.GetAge only when it is the
                            // last entry. Elsewhere in the list it is read as a raw attribute. For
                            // example, the list x,y,NA,BDAY gives the NA value, Sp.s4, then the
                            // age.
                            sb.Append((seldom.Attributes[arrsubAttrs[i]] != null ? (Function.GetAge(seldom.Attributes[arrsubAttrs[i]].Value)) : string.Empty) + Sp.s4);//是不出生日期，如果是加转为周岁
                        }
                        else
                        {
                            // A missing attribute gives an empty field, so the field positions
                            // stay aligned with the requested list.
                            sb.Append((seldom.Attributes[arrsubAttrs[i]] != null ? seldom.Attributes[arrsubAttrs[i]].Value : string.Empty) + Sp.s4);
                        }
                }
            }

            // childNodes may be a real null or the literal "null"; either one skips the child
            // lookup.
            if (childNodes != null && childNodes != "null")
            {
                string[] arrchildNodes = childNodes.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                //如果childNodes不为空，则进行二次选择
                string xpath = "";
                // The first entry may hold a path prefix before Sp.s5. For example, A, Sp.s5, B
                // gives the xpath "A/" and the first name B, and every later name is then looked
                // up under A/ as well.
                if (arrchildNodes[0].IndexOf(Sp.s5) > -1)
                {
                    string[] arrChild = arrchildNodes[0].Split(new string[] { Sp.s5 }, StringSplitOptions.None);
                    xpath = arrChild[0] + "/";
                    arrchildNodes[0] = arrChild[1];
                }
                for (int i = 0; i < arrchildNodes.Length; i++)
                {
                    // Any other entry that still contains Sp.s5 is skipped and adds no field, so
                    // it does not keep a position.
                    if (arrchildNodes[i].IndexOf(Sp.s5) > -1)
                    {
                        continue;
                    }
                    // The XPath is relative to seldom, so only descendants of this node are
                    // searched.
                    XmlNode seldomChild = seldom.SelectSingleNode(xpath + arrchildNodes[i]);

                    if (seldomChild == null)
                    {
                        sb.Append(string.Empty + Sp.s4);
                        continue;
                    }
                    else
                    {
                        // InnerXml keeps any markup inside the child as text in the field.
                        sb.Append(seldomChild.InnerXml + Sp.s4);
                    }
                }

            }
            if (sb.Length != 0)
            {
                // Removes the separator after the last field. If no field was produced, the empty
                // string is returned.
                sb.Remove(sb.Length - Sp.s4.Length, Sp.s4.Length);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 取xml节点属性（数组）
        /// </summary>
        /// <param name="seldom">节点</param>
        /// <param name="childNodes">子节点</param>
        /// <param name="subAttr">属性</param>
        /// <returns></returns>
        public static string[] _getDetailsArray(string DomName, XmlNode seldom, string childNodes, string subAttrs)
        {
            // Returns a fixed-layout array. Slot 0 is "1" when the node name differs from
            // AppSystem.LastTagName[DomName] and "0" otherwise. Slot 1 is the ID, slot 2 is empty
            // and slot 3 is the name. The attribute and child fields follow from slot 4.
            int aLength = 0;
            string[] arrsubAttrs = new string[0], arrchildNodes = new string[0];

            if (subAttrs != "null")
            {
                arrsubAttrs = subAttrs.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            }
            if (childNodes != null && childNodes != "null")
            {
                arrchildNodes = childNodes.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            }

            // For example, 4 attribute entries and 2 child names give aLength 6 and an array of 8.
            // Attribute entries 2 and 3 go to slots 4 and 5, and children 0 and 1 go to slots 6
            // and 7 (i+2+4).
            aLength = arrsubAttrs.Length + arrchildNodes.Length;

            string[] arrReturn;

            // Crowd nodes get one more slot at the end. Last-level nodes hold their GetCrowdClass
            // result there, and file-level nodes hold an empty string.
            if (DomName == "crowd" && seldom.Name == (string)AppSystem.LastTagName["crowd"])
            {
                aLength++;
                arrReturn = new string[aLength + 2];
                arrReturn[arrReturn.Length - 1] = GetCrowdClass(seldom.Attributes[(string)AppSystem.IDLabel[DomName]].Value);

            }
            else if (DomName == "crowd" && seldom.Name == (string)AppSystem.FileTagName["crowd"])
            {
                aLength++;
                arrReturn = new string[aLength + 2];
                arrReturn[arrReturn.Length - 1] = "";

            }
            else
            {
                arrReturn = new string[aLength + 2];
            }


            arrReturn[0] = (seldom.Name != (string)AppSystem.LastTagName[DomName]) ? "1" : "0";
            // The node must carry the ID and name attributes mapped for this DOM in
            // AppSystem.IDLabel and AppSystem.NameLabel.
            arrReturn[1] = seldom.Attributes[(string)AppSystem.IDLabel[DomName]].Value;
            arrReturn[2] = "";
            arrReturn[3] = seldom.Attributes[(string)AppSystem.NameLabel[DomName]].Value;

            if (arrsubAttrs.Length > 0)
            {
                // The loop starts at 2, so i+2 starts at 4 and never overwrites the four fixed
                // slots.
                for (int i = 2; i < arrsubAttrs.Length; i++)//属性中是否有符号/,比如收缩压/舒张压
                {
                    if (arrsubAttrs[i] == "PNode")
                    {
                        arrReturn[i + 2] = (seldom.ParentNode != null ? seldom.ParentNode.Attributes[arrsubAttrs[1]].Value : string.Empty);
                    }
                    else
                        if (arrsubAttrs[i] == "BDAY" && i == arrsubAttrs.Length - 1)
                        {
                            arrReturn[i + 2] = (seldom.Attributes[arrsubAttrs[i]] != null ? (Function.GetAge(seldom.Attributes[arrsubAttrs[i]].Value)) : string.Empty);//是不出生日期，如果是加转为周岁

                        }
                        else
                        {
                            arrReturn[i + 2] = (seldom.Attributes[arrsubAttrs[i]] != null ? seldom.Attributes[arrsubAttrs[i]].Value : string.Empty);
                        }
                }
            }

            // The child values are placed after all attribute entries, including the two unread
            // ones, which keeps the offset equal to the split length.
            int aLengthTemp = arrsubAttrs.Length;



            if (arrchildNodes.Length > 0)
            {
                //如果childNodes不为空，则进行二次选择
                string xpath = "";
                // The prefix rule is the same as in _getDetails. A skipped entry here leaves its
                // slot null rather than empty.
                if (arrchildNodes[0].IndexOf(Sp.s5) > -1)
                {
                    string[] arrChild = arrchildNodes[0].Split(new string[] { Sp.s5 }, StringSplitOptions.None);
                    xpath = arrChild[0] + "/";
                    arrchildNodes[0] = arrChild[1];
                }
                for (int i = 0; i < arrchildNodes.Length; i++)
                {
                    if (arrchildNodes[i].IndexOf(Sp.s5) > -1)//如果带分隔符，跳过
                    {
                        continue;
                    }
                    XmlNode seldomChild = seldom.SelectSingleNode(xpath + arrchildNodes[i]);

                    if (seldomChild == null)
                    {
                        arrReturn[i + 2 + aLengthTemp] = "";
                        continue;
                    }
                    else
                    {
                        //增加未婚未育判断
                        if (DomName == "crowd" && seldomChild.Name == "AG")
                        {
                            string date = seldomChild.InnerXml;

                            // A crowd AG value that is exactly 10 characters and a valid date is
                            // shown as an age. Any other text is kept as it is.
                            if (date.Length == 10 && (Function.IsDate(date)))
                            {
                                arrReturn[i + 2 + aLengthTemp] = Function.GetAge(date);
                            }
                            else
                            {
                                arrReturn[i + 2 + aLengthTemp] = date;
                            }
                            continue;
                        }

                        arrReturn[i + 2 + aLengthTemp] = seldomChild.InnerXml;
                    }

                }

            }

            return arrReturn;
        }

        /// <summary>
        /// 取响应节点下指定节点的数据（无new界面）
        /// </summary>
        /// <param name="DomName">DOM名</param>
        /// <param name="peID">响应节点id</param>
        /// <param name="subTag">指定节点名</param>
        /// <param name="childNodes">子节点属性</param>
        /// <param name="subAttr">属性</param>
        /// <param name="hasButton">是够有button</param>
        /// <returns></returns>
        public static string GetMembers(string DomName, string peID, string subTag, string childNodes, string subAttr, string hasButton)
        {

            // A missing DOM is loaded through GetRootDomID with null arguments rather than
            // LoadXmlDom.
            if ((XmlNode)DomDataBase.instance().domDB[DomName] == null)
            {
                GetRootDomID(DomName, null, null, null, null, null);
            }
            StringBuilder sb = new StringBuilder();
            // This selects the subTag element under the FO whose ID equals peID; the children of
            // that element are the member references.
            string xPath = "//FO[@ID='" + peID + "']/" + subTag;
            XmlNode seldom = ((XmlNode)DomDataBase.instance().domDB[DomName]).SelectSingleNode(xPath);//选择节点
            if (seldom == null)
            {
                //如果节点为空返回空
                return string.Empty;
            }

            // Convert.ToBoolean accepts "true" or "false" in any case and gives false for null;
            // any other text throws FormatException.
            bool hasButtonBool = Convert.ToBoolean(hasButton);

            XmlNodeList seldomChild = seldom.ChildNodes;//子节点

            // subAttr must not be null, because it is split without a check.
            string[] arrsubAttrs = subAttr.Split(new string[] { Sp.s3 }, StringSplitOptions.None);//节点属性

            for (int j = 0; j < seldomChild.Count; j++)
            {
                // Every child must have an ID of at least two characters. Its first two characters
                // pass to GetIDFromPrefix, whose element 0 names the DOM that holds the referenced
                // item.
                string para = seldomChild[j].Attributes["ID"].Value;
                string[] paraArray = GetIDFromPrefix(para.Substring(0, 2));


                if ((XmlDocument)DomDataBase.instance().domDB[paraArray[0]] == null)
                {
                    LoadXmlDom(paraArray[0]);
                }

                XmlNode parent = ((XmlDocument)DomDataBase.instance().domDB[paraArray[0]]).SelectSingleNode("//FO[@ID='" + para + "']");
                if (parent != null)
                {
                    if (hasButtonBool == true)
                    {//有nwe按钮
                        // With a button, an extra empty field after the ID keeps one column free
                        // for it.
                        sb.Append("0" + Sp.s4 + parent.Attributes["ID"].Value + Sp.s4 + Sp.s4 + parent.Attributes["NA"].Value + Sp.s4);
                    }
                    else
                    {
                        sb.Append("0" + Sp.s4 + parent.Attributes["ID"].Value + Sp.s4 + parent.Attributes["NA"].Value + Sp.s4);
                    }

                    for (int i = 2; i < arrsubAttrs.Length; i++)//属性中是否有符号/,比如收缩压/舒张压
                    {
                        // A missing attribute is left out rather than written as empty, unlike in
                        // _getDetails, so records can differ in width.
                        if (seldomChild[j].Attributes[arrsubAttrs[i]] != null)
                        {
                            sb.Append(seldomChild[j].Attributes[arrsubAttrs[i]].Value + Sp.s4);
                        }

                    }

                    string details = _getDetails(seldomChild[j], childNodes, "null");
                    // When there are no details, the separator after the last field is removed, so
                    // the record ends cleanly before Sp.s5.
                    if (sb.Length != 0 && details.Length == 0)
                    {
                        sb.Remove(sb.Length - Sp.s4.Length, Sp.s4.Length);
                    }

                    sb.Append(details + Sp.s5);


                }
                else
                {
                    //如果节点非法，则删除
                    seldomChild[j].ParentNode.RemoveChild(seldomChild[j]);
                    // RemoveChild drops the reference from the cached document, and the live
                    // ChildNodes list shifts down. The decrement makes the loop visit the same
                    // index again. For example, removing index 2 of 5 moves the old index 3 into
                    // slot 2.
                    j--;
                }

            }
            if (sb.Length != 0)
            {
                // Removes the separator after the last record.
                sb.Remove(sb.Length - Sp.s5.Length, Sp.s5.Length);
            }

            return sb.ToString();

        }

        /// <summary>
        /// 取dom节点属性
        /// </summary>
        /// <param name="DomName">dom名</param>
        /// <param name="addID">id</param>
        /// <param name="level">等级</param>
        /// <param name="childNodes">子节点</param>
        /// <param name="subAttrs">属性</param>
        /// <returns></returns>
        public static string GetItemDetails(string DomName, string addID, string level, string childNodes, string subAttrs)
        {
            //取某节点属性值
            if (DomName == "MedicalHis")
            {
                // The MedicalHis document is adjusted through alterMedicalHis before any read.
                alterMedicalHis();
            }

            if ((XmlNode)DomDataBase.instance().domDB[DomName] == null)
            {
                LoadXmlDom(DomName);
            }
            // SelectDom finds the node from the ID and the level; a miss returns an empty string.
            XmlNode seldom = SelectDom(DomName, addID, level);//选择节点
            if (seldom == null)
            {
                //如果节点为空返回空
                return string.Empty;
            }
            string[] arrReturn = _getDetailsArray(DomName, seldom, childNodes, subAttrs);

            // The fixed-layout array becomes one Sp.s4-joined record, and null slots are passed to
            // Function.Join as they are.
            return Function.Join(arrReturn, Sp.s4);
        }

        /// <summary>
        /// 获取响应节点下的子节点列表（new界面表格）
        /// </summary>
        /// <param name="DomName">Dom名</param>
        /// <param name="peID"></param>
        /// <param name="childNodes"></param>
        /// <param name="subAttr"></param>
        /// <param name="hasImport"></param>
        /// <param name="ReadOnly"></param>
        /// <returns></returns>
        public static string GetItemsFromClass(string DomName, string addID, string level, string childNodes, string subAttrs, string hasImport, string ReadOnly, string rowType)
        {
            // The result is used without a null check, so addID and level must resolve to a node.
            XmlNode seldom = SelectDom(DomName, addID, level);//选择节点

            StringBuilder sb = new StringBuilder();

            StringBuilder htmlcode = new StringBuilder("<tbody>");

            // For crowd, the extra crowd-class slot stays in the data text but is kept out of the
            // HTML cells.
            int isCrowd = 0;
            if (DomName == "crowd")//如果为群组1编辑人数
            {
                isCrowd = 1;
            }
            // All rows and cells share the same cid, "divgrid" plus the frame number, which ties
            // them to one grid container.
            string cuid = GetFrameNO();
            string cidbtn = "<td class='sgridtd' ><img src='../image/grid/select.gif' alt='导入' cid='divgrid" + cuid + "' onclick='gridOutTdImportClick(this);' style='cursor:hand;' /></td>";
            // ReadOnly "1" leaves out the double-click editor on the name cell.
            string strReadOnly = ReadOnly == "1" ? "" : "ondblclick='setLableToInput(this);'";

            string[] arrRowTypes = null;
            // rowType "0" means no column filter. Otherwise it is a comma list with one flag per
            // data column, starting at array slot 4.
            if (rowType != "0")
            {
                arrRowTypes = rowType.Split(',');
            }

            for (int i = 0; i < seldom.ChildNodes.Count; i++)
            {
                string[] arrReturn = _getDetailsArray(DomName, seldom.ChildNodes[i], childNodes, subAttrs);

                // There are four row variants. hasImport "1" on an FO row adds an import button
                // before the view button, and on other rows it adds a blank cell instead.
                // hasImport "2" on an FO row adds a delete button. Every other case shows only the
                // view button. Row styles alternate: i=0 gets sgridline and i=1 gets
                // sgridlinespace.
                if (hasImport == "1" && seldom.ChildNodes[i].Name == "FO")
                {
                    //显示导入返回界面上
                    htmlcode.Append("<tr No='" + i + "' did='" + arrReturn[1] + "' trsign='" + arrReturn[0] + "'" + " cid='divgrid" + cuid + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td>" + cidbtn + "<td class='sgridtd' ><img src='../image/grid/view.gif' alt=查看 cid='divgrid" + cuid + "' onclick=gridOutTdDetailClick(this); style=cursor:hand; /> ");
                }
                else if (hasImport == "1")
                {
                    htmlcode.Append("<tr No='" + i + "' did='" + arrReturn[1] + "' trsign='" + arrReturn[0] + "'" + " cid='divgrid" + cuid + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td>" + "<td class='sgridtd' >&nbsp;</td>" + "<td class='sgridtd' ><img src='../image/grid/view.gif' alt=查看 cid='divgrid" + cuid + "' onclick=gridOutTdDetailClick(this); style=cursor:hand; /> ");
                }
                else if (hasImport == "2" && seldom.ChildNodes[i].Name == "FO")
                {
                    htmlcode.Append("<tr No='" + i + "' did='" + arrReturn[1] + "' trsign='" + arrReturn[0] + "'" + " cid='divgrid" + cuid + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td><td class='sgridtd' ><img src='../image/grid/delete.gif' alt=删除 cid='divgrid" + cuid + "' onclick=delrow(this); style=cursor:hand; /> ");

                }
                else
                {//不显示导入

                    htmlcode.Append("<tr No='" + i + "' did='" + arrReturn[1] + "' trsign='" + arrReturn[0] + "'" + " cid='divgrid" + cuid + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "' ><td class='sgridnotd'><label class='sgridno'>" + (i + 1) + "</label></td><td class='sgridtd' ><img src='../image/grid/view.gif' alt=查看 cid='divgrid" + cuid + "' onclick=gridOutTdDetailClick(this); style=cursor:hand; /> ");
                }

                // The name cell always comes from slot 3.
                htmlcode.Append("</td><td class='sgridtd' cid='divgrid" + cuid + "' " + strReadOnly + "><label class='sgridlabel'>" + arrReturn[3] + "</label></td>");//显示名称

                // The data text gets the whole array, including any crowd slot, as one record
                // ended by Sp.s5.
                sb.Append(Function.Join(arrReturn, Sp.s4) + Sp.s5);

                // For example, a crowd array of length 9 shows slots 4 to 7 and never slot 8.
                for (int a = 4, aMax = arrReturn.Length - isCrowd; a < aMax; a++)
                {
                    if (arrRowTypes != null && seldom.ChildNodes[i].Name == "FO")
                    {
                        // On FO rows, only columns flagged "1" are emitted, and the rest are left
                        // out entirely. arrRowTypes needs an entry for every data column. Other
                        // rows show all columns.
                        if (arrRowTypes[a - 4] == "1")
                        {
                            htmlcode.Append("<td class='sgridtd' cid='divgrid" + cuid + "' ondblclick='setLableToInput(this);'><label class='sgridlabel'>" + arrReturn[a] + "</label></td>");
                        }
                    }
                    else
                    {
                        htmlcode.Append("<td class='sgridtd' cid='divgrid" + cuid + "'><label class='sgridlabel'>" + arrReturn[a] + "</label></td>");
                    }
                }

                htmlcode.Append("</tr>");

            }
            if (sb.Length != 0)
            {
                sb.Remove(sb.Length - Sp.s5.Length, Sp.s5.Length);
            }
            htmlcode.Append("</tbody>");

            // The data records and the tbody HTML are returned as one string joined by Sp.s6.
            return sb.ToString() + Sp.s6 + htmlcode.ToString();
        }


        /// <summary>
        /// Lists the children of the ReportConfig FO whose ID is ReportName as ID, Sp.s3, NA pairs
        /// joined by Sp.s1. That FO must exist, because seldom is used without a check.
        /// </summary>
        public static string GetReportItem(string ReportName, string hascompare)
        {
            if (DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                LoadXmlDom("ReportConfig");
            }

            XmlNode seldom = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//KI/FO[@ID='" + ReportName + "']");

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < seldom.ChildNodes.Count; i++)
            {
                // && binds tighter than ||. So hascompare "1" lists every child, and "0" lists
                // only children without a COMPARE attribute. Any other value lists none and
                // returns an empty string.
                if (seldom.ChildNodes[i].Attributes["COMPARE"] == null && hascompare == "0" || hascompare == "1")
                {
                    sb.Append(seldom.ChildNodes[i].Attributes["ID"].Value + Sp.s3 + seldom.ChildNodes[i].Attributes["NA"].Value + Sp.s1);

                }

            }
            if (sb.Length > 0)
            {

                return sb.Remove(sb.Length - Sp.s1.Length, Sp.s1.Length).ToString();

            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Returns a JavaScript array literal of [ID, NA, TEXT, PARENT] entries for the report's
        /// ReportConfig children.
        /// </summary>
        public static string GetReportSelectItem(string ReportName)
        {
            if (ReportName == "MedicalReport")
            {
                // For MedicalReport, both tables are adjusted before the configuration is read.
                altertableMedicalRecordBTT();
                alterMedicalHis();
            }

            if (DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                LoadXmlDom("ReportConfig");
            }

            XmlNode seldom = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//KI/FO[@ID='" + ReportName + "']");

            StringBuilder sb = new StringBuilder("[");
            try
            {
                for (int i = 0; i < seldom.ChildNodes.Count; i++)
                {
                    // The renames write into the cached ReportConfig document itself, so every
                    // later reader sees the new NA and TEXT values.
                    if (seldom.ChildNodes[i].Attributes["NA"].Value == "营养不良")
                    {
                        seldom.ChildNodes[i].Attributes["NA"].Value = "营养状况";
                    }
                    if (seldom.ChildNodes[i].Attributes["TEXT"].Value == "营养<br />不良")
                    {
                        seldom.ChildNodes[i].Attributes["TEXT"].Value = "营养<br />状况";
                    }
                    // The 五分法评价 entry is not output where it stands. Instead, a fixed entry with
                    // ID WFAT is added right after 肥胖分度.
                    if (seldom.ChildNodes[i].Attributes["NA"].Value != "五分法评价")
                    {
                        sb.Append("['" + seldom.ChildNodes[i].Attributes["ID"].Value + "','" + seldom.ChildNodes[i].Attributes["NA"].Value + "','" + seldom.ChildNodes[i].Attributes["TEXT"].Value + "','" + seldom.ChildNodes[i].Attributes["PARENT"].Value + "'],");
                    }
                    if (seldom.ChildNodes[i].Attributes["NA"].Value == "肥胖分度")
                    {
                        sb.Append("['WFAT','五分法评价','五分法评价','体格发育测评情况'],");
                    }
                }
            }
            catch (Exception) { }


            // A length above 1 means at least one entry follows "["; the trailing comma is
            // replaced with "]".
            if (sb.Length > 1)
            {
                return sb.Remove(sb.Length - 1, 1).Append("]").ToString();

            }
            else
            {
                return "[]";
            }
        }


        /// <summary>
        /// Returns the record ID and NA followed by every child ID, all joined by Sp.s3.
        /// </summary>
        public static string GetReportDetails(string strReportName, string strSelid)
        {
            if ((XmlNode)DomDataBase.instance().domDB[strReportName] == null)
            {
                LoadXmlDom(strReportName);
            }
            XmlNode seldom;
            // "0" picks the first FO anywhere in the document, and "-1" returns an empty string at
            // once. Any other value is matched as an FO ID.
            if (strSelid == "0")
            {
                seldom = ((XmlDocument)DomDataBase.instance().domDB[strReportName]).SelectSingleNode("//FO");
            }
            else
            {
                if (strSelid == "-1")
                {
                    return "";
                }
                else
                {
                    seldom = ((XmlDocument)DomDataBase.instance().domDB[strReportName]).SelectSingleNode("//FO[@ID='" + strSelid + "']");
                }
            }
            if (seldom == null)
            {
                return "";
            }

            // The selected node must carry ID and NA, and so must each of its children.
            StringBuilder sb = new StringBuilder(seldom.Attributes["ID"].Value + Sp.s3 + seldom.Attributes["NA"].Value + Sp.s3);

            for (int i = 0; i < seldom.ChildNodes.Count; i++)
            {
                sb.Append(seldom.ChildNodes[i].Attributes["ID"].Value + Sp.s3);
            }
            if (sb.Length > 0)
            {

                return sb.Remove(sb.Length - Sp.s3.Length, Sp.s3.Length).ToString();

            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获取宽度
        /// </summary>
        /// <param name="strReportName"></param>
        /// <param name="strSelid"></param>
        /// <param name="isRecord"></param>
        /// <param name="isCompare"></param>
        /// <returns></returns>
        public static string GetHeadWidth(string strReportName, string strSelid, string isRecord, string isCompare, string standardArray, string hasCar)
        {
            // An empty standardArray turns off the extra standard columns. The split still runs,
            // but its result is then unused.
            bool standard = standardArray == string.Empty ? false : true;
            string[] arrStandard = standardArray.Split(new string[] { Sp.s3 }, StringSplitOptions.None);

            if ((XmlNode)DomDataBase.instance().domDB[strReportName] == null)
            {
                LoadXmlDom(strReportName);
            }
            if ((XmlNode)DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                LoadXmlDom("ReportConfig");
            }

            XmlNode seldom;
            // "-1" reads the ReportConfig template FO, whose ID is the report name plus "1". Any
            // other value reads the record FO of that ID from the report's own document.
            if (strSelid != "-1")
            {
                seldom = ((XmlDocument)DomDataBase.instance().domDB[strReportName]).SelectSingleNode("//FO[@ID='" + strSelid + "']");
            }
            else
            {
                seldom = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='" + strReportName + "1']");
            }
            if (seldom == null)
            {
                return "[]";
            }

            StringBuilder sb = new StringBuilder("[");

            // Each header entry ends with this code, "2" for record items and "1" otherwise.
            string intRecord = isRecord == "true" ? "2" : "1";//intR=2是检查项目，1是测量项目
            string iscon = isCompare == "true" ? "1" : "0";//返回是否打印3个参平标准

            try
            {
                for (int i = 0; i < seldom.ChildNodes.Count; i++)
                {

                    // A child with children is a group. Each of its items emits a four-element
                    // entry whose last element is the group NA, while ungrouped items emit three
                    // elements.
                    if (seldom.ChildNodes[i].HasChildNodes == true)
                    {
                        // When hasCar is "1", the 龋齿 group is replaced by two fixed 140px columns.
                        if (seldom.ChildNodes[i].Attributes["NA"].Value == "龋齿" && hasCar == "1")
                        {

                            sb.Append("['140px;','牙齿','2'],['140px;','该孩子最后一次<br />检查牙齿','2'],");
                        }
                        else
                        {

                            for (int a = 0; a < seldom.ChildNodes[i].ChildNodes.Count; a++)
                            {
                                // Without compare, only items carrying INDEX get a column. With
                                // compare, every item does, and its width comes from its WIDTH
                                // attribute.
                                if (seldom.ChildNodes[i].ChildNodes[a].Attributes["INDEX"] != null || iscon != "0")
                                {

                                    string length = seldom.ChildNodes[i].ChildNodes[a].Attributes["NA"].Value;
                                    // Without compare, the width is GetStringLength(name)*8 px.
                                    // For example, a 6-character name gives 90 > 60, so the
                                    // computed width stays, while a 3-character name gives 45 ≤
                                    // 60, so 80px is used.
                                    string theWidth = iscon == "0" ? (Function.GetStringLength(length) * 8) + "px" : seldom.ChildNodes[i].ChildNodes[a].Attributes["WIDTH"].Value;
                                    if (iscon == "0")
                                    {
                                        theWidth = length.Length * 15 <= 60 ? "80px" : theWidth;
                                    }

                                    sb.Append("['" + theWidth + ";','" + length + "','" + intRecord + "','" + seldom.ChildNodes[i].Attributes["NA"].Value + "'],");

                                    if (strSelid != "-1")
                                    {
                                        // Only direct ME children of the template FO are searched.
                                        // When that ME has ST and standards were passed, one
                                        // column per standard name follows the item, using the
                                        // same width.
                                        XmlNode ReportConfigNode = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='" + strReportName + "1']" + "/ME[@ID='" + seldom.ChildNodes[i].ChildNodes[a].Attributes["ID"].Value + "']");
                                        if (ReportConfigNode != null)//检查在测量节点上是否已经修改，如果修改则读取修改后的节点
                                        {
                                            if (ReportConfigNode.Attributes["ST"] != null)
                                            {
                                                if (standard == true)
                                                {
                                                    for (int r = 0; r < arrStandard.Length; r++)
                                                    {
                                                        sb.Append("['" + theWidth + ";','" + arrStandard[r] + "','" + intRecord + "','" + seldom.ChildNodes[i].Attributes["NA"].Value + "'],");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        if (seldom.ChildNodes[i].Attributes["INDEX"] != null || iscon != "0")
                        {
                            string length = seldom.ChildNodes[i].Attributes["NA"].Value;
                            string theWidth = iscon == "0" ? (Function.GetStringLength(length) * 8) + "px" : seldom.ChildNodes[i].Attributes["WIDTH"].Value;
                            if (iscon == "0")
                            {
                                theWidth = length.Length * 15 <= 60 ? "80px" : theWidth;
                            }
                            sb.Append("['" + theWidth + ";','" + length + "','" + intRecord + "'],");

                            if (strSelid != "-1")
                            {
                                XmlNode ReportConfigNode = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='" + strReportName + "1']" + "/ME[@ID='" + seldom.ChildNodes[i].Attributes["ID"].Value + "']");
                                if (ReportConfigNode != null)//检查在测量节点上是否已经修改，如果修改则读取修改后的节点
                                {
                                    if (ReportConfigNode.Attributes["ST"] != null)
                                    {
                                        if (standard == true)
                                        {
                                            for (int r = 0; r < arrStandard.Length; r++)
                                            {
                                                sb.Append("['" + theWidth + ";','" + arrStandard[r] + "','" + intRecord + "'],");
                                            }
                                        }
                                    }
                                }
                            }

                        }


                    }

                }
            }
            catch (Exception) { }


            if (sb.Length > 1)
            {
                return sb.Remove(sb.Length - 1, 1).Append("]").ToString();

            }
            else
            {
                return "[]";
            }
        }

        /// <summary>
        /// 获取头部的数据(统计)
        /// </summary>
        /// <param name="strReportName">记录名称</param>
        /// <param name="strSelid">记录数据名称</param>
        /// <returns></returns>
        public static string GetHeadAll(string domName, string selId)
        {
            // Returns a JavaScript array with one [name, [1,2,3, indexes...]] entry for the
            // template, then one for each FO in the domName document.
            if (DomDataBase.instance().domDB[domName] == null)
            {
                LoadXmlDom(domName);
            }
            if (DomDataBase.instance().domDB["ReportConfig"] == null)
            {
                LoadXmlDom("ReportConfig");
            }
            XmlNodeList record = ((XmlDocument)DomDataBase.instance().domDB[domName]).SelectNodes("//FO");
            // The template FO must exist, because its NA is read below without a check.
            XmlNode ReportConfigHead = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='" + domName + "1']");
            //保存最终返回的JSON字符串
            StringBuilder sb = new StringBuilder("[");
            //判断是否是老版的数据
            //前体征调整过字段排列
            bool isOldVersion = false;
            XmlNode recNode;
            string day;
            // With a selection, the record is looked up in the cached domName+"His" document. That
            // document is not loaded here, so it must already be in domDB.
            if (selId != string.Empty)
            {
                //先获取选择节点
                recNode = ((XmlDocument)DomDataBase.instance().domDB[domName + "His"]).SelectSingleNode("//FO[@ID='" + selId + "']");
                if (recNode != null)
                {
                    day = recNode.Attributes["DAY"].Value;
                    // DAY must begin with a four-digit year. A year below the threshold marks an
                    // old record, which keeps template items flagged OLD.
                    if (Int32.Parse(day.Substring(0, 4)) < 2009)
                    {
                        isOldVersion = true;
                    }
                }
            }
            // OLD filters only top-level ME items; nested ME/ME items with INDEX are always
            // included.
            XmlNodeList confHead = ReportConfigHead.SelectNodes("ME[@INDEX " + (!isOldVersion ? "and not(@OLD)" : string.Empty) + "]|ME/ME[@INDEX]");
            //个人数据empty{"NA:基本情况,Index:[1,2,3,4,...]"},
            StringBuilder empty = new StringBuilder("['" + ReportConfigHead.Attributes["NA"].Value + "',[1,2,3,");
            for (int i = 0; i < confHead.Count; i++)
            {
                if (confHead[i].Attributes["INDEX"] != null)
                {
                    empty.Append(confHead[i].Attributes["INDEX"].Value + ",");
                }
            }

            // The fixed "1,2,3," prefix ensures there is a comma to trim. With no indexes, the
            // result is [1,2,3].
            sb.Append(empty.Remove(empty.Length - 1, 1).Append("]],"));

            for (int m = 0; m < record.Count; m++)//对检查进行循环
            {
                //NAME,Index
                //[{"NAME:基本情况,Index:[1,2,3,4,...]"},{"NAME:身体测量-体重身高,Index:[1,2,3,4,...]"},...]
                sb.Append("['" + record[m].Attributes["NA"].Value + "',[1,2,3,");
                XmlNodeList recAttr = record[m].SelectNodes("ME");
                //根据配置ReportConfig的描述，获取对应Index
                for (int i = 0; i < recAttr.Count; i++)
                {
                    // Items with COMPARE add no index, and a group adds the index of each of its
                    // child items.
                    if (recAttr[i].Attributes["COMPARE"] == null)
                    {
                        if (recAttr[i].HasChildNodes)
                        {
                            XmlNodeList addAttrs = recAttr[i].SelectNodes("ME");
                            for (int j = 0; j < addAttrs.Count; j++)
                            {
                                // Every record ME must have a template ME with INDEX under the
                                // same path, or reading its attribute throws.
                                sb.Append(ReportConfigHead.SelectSingleNode("ME/ME[@ID='" + addAttrs[j].Attributes["ID"].Value + "']").Attributes["INDEX"].Value + ",");
                            }
                        }
                        else
                        {
                            sb.Append(ReportConfigHead.SelectSingleNode("ME[@ID='" + recAttr[i].Attributes["ID"].Value + "']").Attributes["INDEX"].Value + ",");
                        }
                    }
                }
                // The same comma trim ends each record's list.
                sb.Remove(sb.Length - 1, 1).Append("]],");
            }

            // The trailing comma after the last entry is removed. The template entry always
            // exists, so there is always one to remove.
            return sb.Remove(sb.Length - 1, 1).Append("]").ToString();
        }
    }
}
