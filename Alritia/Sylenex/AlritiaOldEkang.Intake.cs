/*
 * Computes nutrition targets for a meal-planning application and builds strings for printing and
 * reports. Settings come from XML documents loaded by name through CSRuleEx.loadXml, and stored
 * rows come through AccessSQL. GetIntake asks CreateDirsNode for a nutrient node averaged over
 * members by age bracket and sex. It then uses GetNutritionValue to pick one figure per nutrient
 * from that node, scaled by a meal-share factor from getCBBL when requested. calculateStandard
 * splits a day's intake across six meal slots and lets configured ratios override its computed
 * shares. GetSubFood, GetPantryNodeXml and GetCQTj produce HTML columns, stored plan XML and a
 * JSON-style attendance summary.
 */
using System;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using Alritia.AppFrame;
using Alritia.WebFramework;

using static Alritia.Sylenex.js2cFunctions;
namespace Alritia.Sylenex
{
    public static partial class AlritiaOldEkang
    {

        /// <summary>  
        ///  计算三餐两点的标准  
        /// </summary>  
        /// <param name="arg">餐次，多个用@分割</param>  
        ///  /// <returns>     
        /// double型数组，返回六餐标准值，下标0～5分别表示早餐、早点、中餐、中加、晚餐、晚点       
        /// </returns>  
        public static double[] calculateStandard(String[] arg)
        {
            // Slots run breakfast, morning snack, lunch, afternoon snack, dinner, evening snack,
            // and breakfastDefault below uses the same slot order.
            double[] arrayStandard = new double[6];

            //默认值
            String[] breakfastDefault = { "0.25", "0.05", "0.35", "0.05", "0.2", "0.05" };
            for (int j = 0; j < arrayStandard.Length; j++)
            {
                arrayStandard[j] = 0;
            }

            //记录最后计算结果
            double lastStandard = 0;

            // Each snack takes this share. A snack between two meals takes half of it from each
            // neighbouring meal, while the evening snack takes all of it from dinner.
            lastStandard = 0.1;

            //点心标志
            bool[] markSnack = new bool[3];

            //遍历组织关系
            for (int i = 0; i < arg.Length; i++)
            {
                // A main meal adds its base share only while its guard flag is false. Breakfast
                // checks the flag set by code "2", lunch the flag set by "4", and dinner the flag
                // set by the last branch.
                if (arg[i] == "1" && markSnack[0] == false)
                {
                    arrayStandard[0] = arrayStandard[0] + 0.3;
                }
                else if (arg[i] == "3" && markSnack[1] == false) //中餐
                {
                    arrayStandard[2] = arrayStandard[2] + 0.4;
                }
                else if (arg[i] == "5" && markSnack[2] == false) //晚餐
                {
                    arrayStandard[4] = arrayStandard[4] + 0.3;
                }
                else if (arg[i] == "2")
                {
                    // Example: arg {"1","2","3"} leaves slot 0 at 0.3-0.05=0.25, slot 1 at 0.1 and
                    // slot 2 at -0.05+0.4=0.35, because the additions and subtractions do not
                    // depend on order.
                    arrayStandard[0] = arrayStandard[0] - lastStandard / 2;
                    arrayStandard[1] = lastStandard;
                    arrayStandard[2] = arrayStandard[2] - lastStandard / 2;
                    markSnack[0] = true;
                }
                else if (arg[i] == "4")
                {
                    arrayStandard[2] = arrayStandard[2] - lastStandard / 2;
                    arrayStandard[3] = lastStandard;
                    arrayStandard[4] = arrayStandard[4] - lastStandard / 2;
                    markSnack[1] = true;
                }
                else  //晚点
                {
                    // Any value not matched above, including codes outside 1–5, ends up here and
                    // takes the full 0.1 from dinner.
                    arrayStandard[4] = arrayStandard[4] - lastStandard;
                    arrayStandard[5] = lastStandard;//默认值0.1
                    markSnack[2] = true;
                }
            }

            //从系统设置中读入默认餐次配比值
            XmlNode xnCrowd = CSRuleEx.loadXml("crowd", false).SelectSingleNode("//FO[@ID='Updefault']");
            String balancedMeals = xnCrowd.SelectSingleNode("ME").InnerText;
            string[] arrField = balancedMeals.Split('@');

            // With no MEBL node or empty MEBL text, every listed slot takes the breakfastDefault
            // value at its own index, so 午餐 gets 0.35.
            String balancedRatio = xnCrowd.SelectSingleNode("MEBL") != null ? xnCrowd.SelectSingleNode("MEBL").InnerText : "";
            string[] arrValue = balancedRatio.Split('@');
            //遍历键值对 
            for (int i = 0; i < arrField.Length; i++)
            {
                // The meal name decides the slot, not its position in ME. Slot 1 is filled by 加餐
                // and slot 2 by 午餐.
                if (arrField[i] == "早餐")
                {
                    arrayStandard[0] = double.Parse(balancedRatio == "" ? breakfastDefault[0] : arrValue[i]);
                }
                else if (arrField[i] == "加餐")
                {
                    arrayStandard[1] = double.Parse(balancedRatio == "" ? breakfastDefault[1] : arrValue[i]);
                }
                else if (arrField[i] == "午餐")
                {
                    arrayStandard[2] = double.Parse(balancedRatio == "" ? breakfastDefault[2] : arrValue[i]);
                }
                else if (arrField[i] == "午点")
                {
                    arrayStandard[3] = double.Parse(balancedRatio == "" ? breakfastDefault[3] : arrValue[i]);
                }
                else if (arrField[i] == "晚餐")
                {
                    arrayStandard[4] = double.Parse(balancedRatio == "" ? breakfastDefault[4] : arrValue[i]);
                }
                else if (arrField[i] == "晚点")
                {
                    arrayStandard[5] = double.Parse(balancedRatio == "" ? breakfastDefault[5] : arrValue[i]);
                }
            }

            return arrayStandard;
        }

        /// <summary>  
        ///  计算个人目标摄入量  
        /// </summary>  
        ///  /// <param name="strCrowdId">就餐人员身份ID</param>  
        ///  /// <param name="SDate">计算年龄所用的日期</param>
        ///  /// <param name="arrNutritions">查询的营养素数组，为空时使用默认营养素</param>
        ///  /// <param name="iscrowd">是否按餐次份额计算</param>
        ///  /// <param name="strMeals">餐次，为空时取就餐人员的设置</param>
        ///  /// <returns>     
        /// double型数组，依次为所查询营养素的目标摄入量；默认为热量、蛋白质、Vitamin A、Vitamin A、胡萝卜素、Vitamin B1 、Vitamin B2 、Vitamin C、钙、锌、铁。   
        /// </returns>
        public static double[] GetIntake(string strCrowdId, string SDate, string[] arrNutritions, bool iscrowd, string strMeals)
        {
            // Each code is looked up as a child element name in the averaged node, except "CAL2",
            // which is handled separately below.
            String[] getNutrition =
                arrNutritions == null
                ? new String[] { "CAL", "PRO", "VA2", "VA", "CARO", "VB1", "VB2", "VC", "CA", "ZN", "FE" }//兼容以前的旧算法
                : arrNutritions;

            XmlNode xnCrowd = CSRuleEx.loadXml("crowd", false).SelectSingleNode("//FO[@ID='" + strCrowdId + "']");
            String age = xnCrowd.SelectSingleNode("AG").InnerText;

            //就餐份额取就餐成员的餐次设置
            double percent = 1;
            // percent stays 1 unless iscrowd is true. In that case the caller's strMeals is used
            // whenever it is not the empty string, and the crowd's stored ME otherwise.
            if (iscrowd)
            {
                // "ME" is read relative to xnCrowd, so it is the selected crowd's own meal
                // setting.
                String meals = xnCrowd.SelectSingleNode("ME").InnerText;
                percent = getCBBL(strMeals != "" ? strMeals : meals, strCrowdId);
            }

            //把高龄老人实岁数转换成80岁以上
            if (age.IndexOf('-') > -1)
            {
                age = Function.GetAgeFromDate(age, SDate).Split('.')[0];
            }
            //取得大类小类标准作为区间求该限定区间的平均值标准
            XmlNode xn = CreateDirsNode(strCrowdId, SDate);
            double[] arrResult = new double[getNutrition.Length];
            for (int i = 0; i < getNutrition.Length; i++)
            {
                if (getNutrition[i] == "CAL2")
                {
                    // CAL2 has no node of its own: it reuses the CAL value multiplied by KAL2KJ as
                    // well as percent. Example: CAL 1800 with percent 0.3 gives 540 times KAL2KJ.
                    arrResult[i] = GetNutritionValue(xn.SelectSingleNode("CAL")) * KAL2KJ * percent; //单位换算
                }
                else
                {
                    arrResult[i] = GetNutritionValue(xn.SelectSingleNode(getNutrition[i])) * percent;
                }
            }
            // Results are in request order, and a nutrient with no usable standard contributes 0.
            return arrResult;
        }

        /// <summary>  
        ///  根据唯一父营养素值计算总和营养素值  
        /// </summary>  
        ///  /// <param name="xnNutrition">唯一的父营养素节点。</param>
        ///  /// <returns>     
        /// double型，取第一个有效标准的营养素值，无有效值时返回0。   
        /// </returns>
        public static double GetNutritionValue(XmlNode xnNutrition)
        {
            //判断脂肪是否为空
            String[] arrLabel = xnNutrition.Name == "FAT"
              ? new String[] { "RNI_U", "AI", "EAR", "UL" }
              : new String[] { "RNI_L", "RNI_U", "AI", "EAR", "UL" };//把两个标准都考虑进去
            // Labels are tried in order and the first usable value wins; FAT never consults RNI_L.
            // Example: an empty RNI_L followed by an RNI_U of "65" returns 65.
            foreach (String s in arrLabel)
            {
                String value = xnNutrition.SelectSingleNode(s).InnerText;

                double result;

                // Empty text, the literal "0" and unparsable text all fall through to the next
                // label, so a stored zero is treated like a missing value.
                if (value.Length != 0 && value != "0" && double.TryParse(value, out result))

                    return result;

            }
            return 0;
        }

        /// <summary>  
        ///  创建年间和单位标准点  
        /// </summary>  
        ///  /// <param name="strCrowdId">就餐人员身份的ID</param>
        ///   /// <param name="SDate">虚拟日期</param>
        ///  /// <returns>
        /// XmlNode<用到基础标准、年龄>   
        ///  1.先获取所有该身份下就餐人员信息节点集合，并且将每个就餐人员的年龄记入标准数组；
        ///  2.对接触的标准进行区间平衡平均
        /// </returns>
        public static XmlNode CreateDirsNode(String strCrowdId, String SDate)
        {
            XmlNode xn = CSRuleEx.loadXml("crowd", false).SelectSingleNode("//FO[@ID='" + strCrowdId + "']");
            string Age = xn.SelectSingleNode("AG").InnerText;

            //把高龄老人实岁数转换成80岁以上
            if (Age.IndexOf('-') > -1)
            {
                Age = Function.GetAgeFromDate(Age, SDate).Split('.')[0];
            }

            //默认身份取全体就餐人员，否则取该身份下的就餐人员
            XmlNodeList xnl = null;

            // "Updefault" takes every member under the selected KI; any other id keeps only the
            // members whose CID attribute equals it.
            if (strCrowdId == "Updefault")
            {
                xnl = CSRuleEx.loadXml("Class", false).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO");
            }
            else
            {
                xnl = CSRuleEx.loadXml("Class", false).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO[@CID='" + strCrowdId + "']");
            }

            // A deep copy of the age-group 2 male standard gives the output its shape, so filling
            // it in leaves the loaded Standard document untouched. When nothing is averaged, it is
            // returned with those template values unchanged.
            XmlNode xnOne = CSRuleEx.loadXml("Standard", true).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=2]/SEX[@ID='男']/LA/NUTRITIONS").CloneNode(true);//创建一个范例Node
            // sum has one row per nutrient child of the template and one column per grandchild
            // (each standard label), matched by index.
            double[][] sum = new double[xnOne.ChildNodes.Count][];

            //标准年龄最大程度的分类
            int[][] ages = Function.GetAgeArray(xnl, SDate);
            //ages[1]=男, ages[2]=女

            int Unjoin = 0;

            //平均求和开始,取得各年龄区间内的身体参考标准
            for (int i = 0; i < ages[1].Length - 1; i++)
            {
                //当区间内存在年龄时计算
                if (ages[1][i] != 0 || ages[2][i] != 0)
                {
                    //取得相同年龄阶段的对应 AG下相应的SEX
                    XmlNode xnMan = CSRuleEx.loadXml("Standard", true).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=" + i.ToString() + "]/SEX[@ID='男']/LA/NUTRITIONS");
                    XmlNode xnWomen = CSRuleEx.loadXml("Standard", true).SelectSingleNode("/STS/ST/INTAKE/AG[@ID=" + i.ToString() + "]/SEX[@ID='女']/LA/NUTRITIONS");
                    //判断其存在性(为了后面更改标准起见以防出错)
                    if (xnMan == null || xnWomen == null)
                    {
                        // Members in a bracket with no male or female standard are added to
                        // Unjoin, so the divisor below leaves them out.
                        Unjoin += ages[1][i] + ages[2][i];
                        continue;
                    }

                    //现在开始分类求和
                    for (int j = 0; j < xnMan.ChildNodes.Count; j++)
                    {
                        // A row is allocated on the first contributing bracket. Later brackets
                        // index into it assuming the same child counts and order in both sexes'
                        // nodes.
                        if (sum[j] == null)
                        {
                            sum[j] = new double[xnMan.ChildNodes[j].ChildNodes.Count];
                        }

                        for (int k = 0; k < xnMan.ChildNodes[j].ChildNodes.Count; k++)
                        {
                            String val1 = xnMan.ChildNodes[j].ChildNodes[k].InnerText;
                            String val2 = xnWomen.ChildNodes[j].ChildNodes[k].InnerText;

                            // Each value is weighted by the number of members of that sex in the
                            // bracket, and empty text counts as 0. Example: 3 men at 60 and 1
                            // woman at 50 add 230.
                            sum[j][k] += double.Parse(val1.Length == 0 ? "0" : val1) * ages[1][i] + double.Parse(val2.Length == 0 ? "0" : val2) * ages[2][i];
                        }
                    }
                }
            }
            //平均求和结束 

            if (sum.Length > 0 && sum[0] != null)
            {
                //求平均值赋给创建的一般标准用
                for (int i = 0; i < xnOne.ChildNodes.Count; i++)
                {
                    for (int j = 0; j < xnOne.ChildNodes[i].ChildNodes.Count; j++)
                    {
                        // The divisor is the member count minus the excluded members, so the
                        // example above with 4 members gives 57.50. Zero averages are written as
                        // empty text, which GetNutritionValue then skips.
                        double s = sum[i][j] / (xnl.Count - Unjoin);
                        xnOne.ChildNodes[i].ChildNodes[j].InnerText = s == 0 ? "" : s.ToString("F2");
                    }
                }
            }
            return xnOne;
        }


        /// <summary>  
        ///  获取组合食品的子节点的信息  
        /// </summary>  
        ///  /// <param name="xnlSubfood">组合食品的子节点集合</param>  
        ///  /// <param name="datefontsize">食物名称的字体样式</param>  
        ///  /// <returns>
        /// 返回字符串数组，食物名称和用量的打印内容   
        /// </returns>
        public static string[] GetSubFood(XmlNodeList xnlSubfood, string datefontsize)
        {
            // Names and dosages go into two parallel HTML columns. Each row appends one div to
            // both builders, each followed by Sp.s5, so the rows stay aligned.
            StringBuilder strFooddName = new StringBuilder();
            StringBuilder strDosage = new StringBuilder();
            //stlBody...lodop打印
            string stlBody0 = "18px";
            string mt0 = " margin-top:1px;";
            string stlBody1 = "18px";
            //打印字体大小
            string ftsize = "font-size:13pt;";
            for (int i = 0; i < xnlSubfood.Count; i++)
            {
                string strSubId = xnlSubfood[i].Attributes["ID"].Value;
                // Only the first two characters of the ID are used to classify the entry.
                string[] SubClassArr = GetIDFromPrefix(strSubId.Substring(0, 2));
                //如果 subarr[1]为1证明是食品,如果为11或者12证明是菜或主食
                if (SubClassArr[1] == "1")
                {
                    // A plain food's name is cut to its first 8 characters, and its dosage is the
                    // C attribute text as stored.
                    strFooddName.Append("<div style='" + mt0 + "border:solid 0px black;height:" + stlBody0 + ";" + datefontsize + ";width:100%;white-space:nowrap;'>" + (xnlSubfood[i].Attributes["NA"].Value.Length > 8 ? xnlSubfood[i].Attributes["NA"].Value.Substring(0, 8) : xnlSubfood[i].Attributes["NA"].Value) + "</div>" + Sp.s5);
                    strDosage.Append("<div style='" + mt0 + "border:solid 0px black;height:" + stlBody1 + ";" + ftsize + ";width:100%;white-space:nowrap;'>" + xnlSubfood[i].Attributes["C"].Value + "</div>" + Sp.s5);
                }
                else
                {
                    // Composite entries without a C attribute add no rows to either column.
                    if (xnlSubfood[i].Attributes["C"] != null)//如果粗数不为空
                    {
                        double weight = Function.DoubleParse(xnlSubfood[i].Attributes["C"].Value);
                        //获取下一级节点，判断是主食还是菜 MB节点
                        XmlNodeList xnl = xnlSubfood[i].SelectNodes("MB");
                        for (int j = 0; j < xnl.Count; j++)
                        {
                            // Only the last MB child of a composite entry gets the top margin.
                            string MT = j == xnl.Count - 1 ? mt0 : "";
                            GetFoodorDish(xnl[j].Attributes["ID"].Value);
                            strFooddName.Append("<div style='" + MT + "border:solid 0px black;height:" + stlBody0 + ";" + datefontsize + ";width:100%;white-space:nowrap;'>" + (xnl[j].Attributes["NA"].Value.Length > 8 ? xnl[j].Attributes["NA"].Value.Substring(0, 8) : xnl[j].Attributes["NA"].Value) + "</div>" + Sp.s5);
                            double w = double.Parse(xnl[j].Attributes["WE"].Value);
                            // For composite entries, the dosage comes from each MB child's WE
                            // attribute and is shown with two decimals.
                            strDosage.Append("<div style='" + MT + "border:solid 0px black;height:" + stlBody1 + ";" + ftsize + ";width:100%;white-space:nowrap;'>" + w.ToString("F2") + "</div>" + Sp.s5);
                        }
                    }
                }
            }
            // Index 0 holds the name column and index 1 the dosage column.
            string[] arrResult = { strFooddName.ToString(), strDosage.ToString() };
            return arrResult;
        }


        /// <summary>  
        ///  获取配餐节点的XML内容  
        /// </summary>  
        ///  /// <param name="pantryid">配餐ID</param>  
        ///  /// <param name="crowid">就餐人员身份的ID</param>  
        ///  /// <returns>
        /// 返回字符串，TEMP节点的内部XML，找不到时返回空字符串   
        /// </returns>
        public static string GetPantryNodeXml(string pantryid, string crowid)
        {
            // Single quotes are doubled in both values so they stay inside the SQL string
            // literals, and null inputs become empty strings.
            String strSQL = "select XML from pantry where pantryid='" + (pantryid ?? "").Replace("'", "''") + "' and cid = '" + (crowid ?? "").Replace("'", "''") + "'";
            String strErr = "";

            object xmlstr = AccessSQL.ExecuteScalar(strSQL, out strErr);
            if (xmlstr == null)
            {
                // The fallback matches any pantry whose ID starts with the same first 10
                // characters followed by "@". IDs shorter than 10 characters, or null, have no
                // fallback.
                if (pantryid == null || pantryid.Length < 10)
                {
                    return "";
                }
                strSQL = "select XML from pantry where pantryid like '" + pantryid.Substring(0, 10).Replace("'", "''") + "@%' and cid = '" + (crowid ?? "").Replace("'", "''") + "'";
                xmlstr = AccessSQL.ExecuteScalar(strSQL, out strErr);
                if (xmlstr == null)
                {
                    return "";
                }
            }

            // Only the inner XML of the root TEMP element is returned, without the TEMP tag
            // itself.
            XmlNode xnTemp = Alritia.WebFramework.XmlHelper.LoadStringXml(xmlstr.ToString()).SelectSingleNode("TEMP");

            return xnTemp.InnerXml;
        }

        /// <summary>  
        ///  获取一段时间的出勤统计数据  
        /// </summary>  
        ///  /// <param name="stryear">输出内容的年份</param>  
        ///  
        /// <returns>
        /// 返回的字符串，出勤统计数据   
        /// </returns>
        public static string GetCQTj(string stryear)
        {
            StringBuilder strJson = new StringBuilder();
            XmlDocument xmlDocClass = CSRuleEx.loadXml("Attendance", false);

            string strErr = "";
            string strSQL = "";
            //绑定的月份以9月为开始
            string[] monthstr = { "一月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "十一月", "十二月", "合计" };

            OleDbDataReader dr = null;
            try
            {
                // j runs 1 to 12 and maps to months so the output spans September of the previous
                // year to August of stryear: j 1–4 give id 8–11, and j 5–12 give id 0–7.
                for (int i = 13, j = 1; j < i; j++)
                {
                    int id = j < 5 ? j + 7 : j - 5;
                    string strColumnName = monthstr[id];
                    // The class id is "At", then the year (stryear minus one when j is below 5),
                    // then the two-digit month id+1. With year Y, j=1 gives "At" + (Y-1) + "09"
                    // and j=5 gives "At" + Y + "01"; the query appends "TOTAL".
                    string strClassId = "At" + (j < 5 ? (Convert.ToInt32(stryear) - 1).ToString() : stryear) + (id + 1 >= 10 ? (id + 1).ToString() : "0" + (id + 1));
                    strSQL = "select ATTID,TON,SATD,SATN,AATN,ATTR,BJ,SJ,QT from Duty_Class where CLASSID = '" + strClassId.Replace("'", "''") + "TOTAL'";
                    dr = AccessSQL.ExecuteReader(strSQL, out strErr);
                    if (dr != null && dr.Read())
                    {
                        // Column 0 (ATTID) is skipped. The eight remaining columns map to rows 0–7
                        // of SHBFormat.streb_cqtjb, j-1 selects the month column, and an empty key
                        // drops the field.
                        for (int ii = 1; ii < dr.FieldCount; ii++)
                        {
                            string sstrJson = "";
                            if (ii == 5)
                            {
                                // ATTR (column 5) is shown with two decimals with ".00" removed,
                                // so 96 becomes "96" and 95.5 becomes "95.50".
                                sstrJson = dr[ii].ToString() == "" ? "" : double.Parse(dr[ii].ToString()).ToString("F2").Replace(".00", "");
                            }
                            else
                            {
                                sstrJson = dr[ii].ToString();
                            }
                            if (SHBFormat.streb_cqtjb[ii - 1, j - 1] != "")
                            {
                                strJson.Append("\"" + SHBFormat.streb_cqtjb[ii - 1, j - 1] + "\":\"" + sstrJson + "\",");
                            }
                        }
                    }
                    else
                    {
                        // Without a summary row, the same eight keys are emitted with empty
                        // values, so every month still contributes its keys.
                        for (int ii = 0; ii < 8; ii++)
                        {
                            if (SHBFormat.streb_cqtjb[ii, j - 1] != "")
                            {
                                strJson.Append("\"" + SHBFormat.streb_cqtjb[ii, j - 1] + "\":\"\",");
                            }
                        }
                    }
                    // The reader is closed each month so only one is open at a time; the finally
                    // block closes one left open by an exception.
                    if (dr != null && !dr.IsClosed) { dr.Close(); dr = null; }
                }
            }
            catch (Exception) { }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); dr = null; }
            }
            // If an exception stops the loop, it is swallowed, and the fields gathered so far are
            // still finished off by these trailing fields.
            strJson.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
            strJson.Append("\"yyyymm\":\"" + (Convert.ToInt32(stryear) - 1).ToString() + "年 9 月 至 " + stryear + " 年 8 月\"}");

            // The opening brace is added last. Every field appended earlier ends with a comma, and
            // the yyyymm field closes the object.
            return "{" + strJson.ToString();
        }


    }
}
