/*
 * Converts coded physical-exam fields into display text, and grades child height, weight,
 * hemoglobin and vision against thresholds read from the cached "MedicalStandard" XML document.
 * GetMedicalValueFromNum maps one stored code per field type. EvaluateMedicalWhenJoin and
 * EvaluateHematin grade raw values on demand: they take label arrays and threshold arrays from XML
 * nodes and hand both to SetEvaluation2. MedicalEvaluate does the same grading for one record from
 * a data reader, fills a fixed-index output array, and writes the derived grades back to
 * MedicalRecord through one UPDATE statement. The XML document lives in
 * DomDataBase.instance().domDB, and only the two Evaluate... methods reload it when it is missing.
 * MedicalEvaluate reads it directly before any reload happens, so it needs an earlier load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.OleDb;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ET;
using Alritia.Sylenex;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 转化专用函数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetMedicalValueFromNum(string type, string value)
        {
            // strValue starts as null, so a case whose if-chain has no final else (EYECHECK beyond
            // "21", the CORRECT types beyond "1"/"2", unknown RICKETS values) returns null rather
            // than an empty string.
            string strValue = null;
            // Each case handles one field type; a type that matches no case falls to default and
            // the value is returned unchanged.
            switch (type)
            {
                // For LIS, an empty value gives "&nbsp;" so an HTML cell still renders, "2" gives
                // 未通过, and any other non-empty value, "1" included, gives （-）. Reading
                // value.Length means value must not be null here.
                case "LIS":
                    if (value.Length == 0)
                        strValue = "&nbsp;";
                    else if (value == "1")
                        strValue = "（-）";
                    else if (value == "2")
                        strValue = "未通过";
                    else
                        strValue = "（-）";
                    break;

                // Unlike LIS, only "1" and "2" are mapped, and anything else, including empty,
                // becomes an empty string rather than "&nbsp;".
                case "LISCHECK":
                    if (value == "1")
                        strValue = "正常";
                    else if (value == "2")
                        strValue = "有障碍";
                    else
                        strValue = string.Empty;
                    break;
                // An empty value gives "&nbsp;", "1" gives 沙眼, and every other non-empty value
                // gives （-）.
                case "CHL":
                    if (value.Length == 0)
                        strValue = "&nbsp;";
                    else if (value == "1")
                        strValue = "沙眼";
                    else
                        strValue = "（-）";
                    break;
                // Codes "1" to "21" are compared as exact strings, so a value such as "01" or " 1"
                // matches none of them and the result stays null.
                case "EYECHECK":
                    if (value == "1")
                        strValue = "正常";
                    else if (value == "2")
                        strValue = "低常";
                    else if (value == "3")
                        strValue = "弱视";
                    else if (value == "4")
                        strValue = "散近";
                    else if (value == "5")
                        strValue = "斜远";
                    else if (value == "6")
                        strValue = "斜近";
                    else if (value == "7")
                        strValue = "斜散";
                    else if (value == "8")
                        strValue = "斜散远";
                    else if (value == "9")
                        strValue = "斜散近";
                    else if (value == "10")
                        strValue = "弱散远";
                    else if (value == "11")
                        strValue = "弱散近";
                    else if (value == "12")
                        strValue = "弱斜";
                    else if (value == "13")
                        strValue = "弱斜远";
                    else if (value == "14")
                        strValue = "弱斜近";
                    else if (value == "15")
                        strValue = "弱斜散近";
                    else if (value == "16")
                        strValue = "弱斜散远";
                    else if (value == "17")
                        strValue = "散远";
                    else if (value == "18")
                        strValue = "远视";
                    else if (value == "19")
                        strValue = "近视";
                    else if (value == "20")
                        strValue = "弱远";
                    else if (value == "21")
                        strValue = "散光";
                    break;
                // The three correction types share one mapping: "1" gives 矫治, "2" gives 未矫治, and
                // anything else leaves null.
                case "EYECORRECT":
                case "LISCORRECT":
                case "CHLCORRECT":
                    if (value == "1")
                        strValue = "矫治";
                    else if (value == "2")
                        strValue = "未矫治";
                    break;
                // The first three comparisons use the Unicode Roman numeral characters Ⅰ, Ⅱ and Ⅲ,
                // not Latin letters. Ⅱ and Ⅲ both map to 活动期, while 恢复期 and 无 pass through as
                // themselves.
                case "RICKETS":
                    if (value == "Ⅰ")
                        strValue = "早期";
                    else if (value == "Ⅱ")
                        strValue = "活动期";
                    else if (value == "Ⅲ")
                        strValue = "活动期";
                    else if (value == "恢复期")
                        strValue = "恢复期";
                    else if (value == "无")
                        strValue = "无";
                    break;
                // The value itself is passed as the content to the three-argument CreateCarHtml,
                // with empty strings for the record id and person id.
                case "CAR":
                    strValue = CreateCarHtml(value, "", "");
                    break;
                // A value without a dot after its first character gets ".0" appended, e.g. "36"
                // becomes "36.0", while "36.5" is returned unchanged.
                case "TW":
                    if (value == "")
                        strValue = "";
                    else if (value.IndexOf(".") > 0)
                        strValue = value;
                    else
                        strValue = value + ".0";

                    break;
                // A blank or whitespace-only value gives （-）; otherwise the original, untrimmed
                // value is returned.
                case "LUNG":
                    if (value.Trim() == string.Empty)
                        strValue = "（-）";
                    else
                        strValue = value;
                    break;
                // Only a value that is exactly "1" after trimming becomes "1.0"; any other value
                // such as "5" passes through. MedicalEvaluate instead appends ".0" to every value
                // without a dot.
                case "LEYE":
                case "REYE":
                    if (value.Trim() == "1")
                        strValue = "1.0";
                    else
                        strValue = value;
                    break;
                default:
                    strValue = value;
                    break;
            }
            return strValue;
        }
        /// <summary>
        /// 实时评价体重身高
        /// </summary>
        /// <param name="strAge"></param>
        /// <param name="strSex"></param>
        /// <param name="height"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        public static string EvaluateMedicalWhenJoin(string strAge, string strSex, string height, string weight)
        {
            // The standard document is loaded into the shared cache only when absent; every later
            // access casts the cached object to XmlDocument.
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                ReloadXml("MedicalStandard",0);
            string[] arrEvaluate = null;
            string[] arrLevel = null;
            // The three grades are height-for-age, weight-for-age and weight-for-height, in that
            // order.
            string strEvaluate = "", strEvaluate2 = "", strEvaluate3 = "";

            // The STAND/LIE choice selects which weight-for-height table under HEST is used.
            // strAge must parse as a double, or double.Parse throws FormatException.
            string strHestFigure = double.Parse(strAge) >= HestAge ? "STAND" : "LIE";
            // The AGEST node decides how the label and threshold lists are read. When it has an
            // EVA0 attribute, GetarrEvaluate/GetarrLevel are used; otherwise
            // GetEvaluates/GetLevels. Both branches make the same three lookups.
            XmlNode nodeEvaluate = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST");
            if (nodeEvaluate.Attributes["EVA0"] != null)
            {
                arrEvaluate = GetarrEvaluate(nodeEvaluate);
                // The XPath is built by concatenation: the sex ID is quoted and compared as text,
                // while the age is unquoted and compared as a number. For example, sex "1" and age
                // "3.5" give //FK/AGEST/SEX[@ID='1']/AGE[@ID=3.5]/HE, so the age must equal an AGE
                // ID numerically.
                arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/HE"));
                strEvaluate = SetEvaluation2(height, arrLevel, arrEvaluate);
                arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/WE"));
                strEvaluate2 = SetEvaluation2(weight, arrLevel, arrEvaluate);
                // The weight-for-height table is selected by height as a numeric ID plus the
                // STAND/LIE style, and the weight, not the height, is graded against it.
                arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID=" + height + " and @STYLE='" + strHestFigure + "']"));
                strEvaluate3 = SetEvaluation2(weight, arrLevel, arrEvaluate);
            }
            else
            {
                arrEvaluate = GetEvaluates(nodeEvaluate);
                arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/HE"));
                strEvaluate = SetEvaluation2(height, arrLevel, arrEvaluate);
                arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/WE"));
                strEvaluate2 = SetEvaluation2(weight, arrLevel, arrEvaluate);
                arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID=" + height + " and @STYLE='" + strHestFigure + "']"));
                strEvaluate3 = SetEvaluation2(weight, arrLevel, arrEvaluate);
            }

            // The FATNESS node supplies both the labels and the threshold factors; arrLevel is
            // reused for the factors.
            string[] arrEvaluate2 = GetEvaluates(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/FATNESS"));
            arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/FATNESS"));
            // This is the same height row used for weight-for-height. When no row matches the
            // height exactly it is null, and the fat grade, thinness and fat level all stay empty.
            XmlNode nodeFat = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID=" + height
                        + " and @STYLE='" + strHestFigure + "']");
            string strSD = string.Empty, strSubFat = string.Empty, strThinness = string.Empty, strFatLevel = string.Empty;
            if (nodeFat != null)
            {
                // 低体重 is set first from weight-for-age and is then overwritten when height-for-age
                // or weight-for-height is 下. For example, all three grades 下 give 严重慢性营养不良, and
                // only weight-for-age 下 leaves 低体重.
                if (strEvaluate2 == "下")
                    strFatLevel = "低体重";
                if (strEvaluate == "下" || strEvaluate3 == "下")
                {
                    if (strEvaluate == "下" && strEvaluate3 == "下")
                        strFatLevel = "严重慢性营养不良";
                    else if (strEvaluate == "下")
                        strFatLevel = "发育迟缓";
                    else if (strEvaluate3 == "下")
                        strFatLevel = "消瘦";
                }
                // Thinness depends on weight-for-height alone: 中上 gives 超重, 上 gives 肥胖, and
                // anything else, empty included, gives 正常.
                if (strEvaluate3 == "中上")
                    strThinness = "超重";
                else if (strEvaluate3 == "上")
                    strThinness = "肥胖";
                else
                    strThinness = "正常";
                // The FATNESS thresholds are factors scaled by this row's SD attribute. For
                // example, an SD of "15" and a factor of "1.1" give a threshold of "16.50".
                strSD = nodeFat.Attributes["SD"].Value;
                double dSD = Function.DoubleParse(strSD);
                for (int m = 0; m < arrLevel.Length; m++)
                {
                    // Each scaled threshold is turned back into a two-decimal string because
                    // SetEvaluation2 takes string thresholds.
                    arrLevel[m] = (Function.DoubleParse(arrLevel[m]) * dSD).ToString("F2");
                }
                strSubFat = SetEvaluation2(weight, arrLevel, arrEvaluate2);
                // A grade that is neither 正常 nor empty gets the percentage deviation from SD
                // appended. For example, weight 18 and SD 15 give (18/15-1)*100 = 20.00, so the
                // result is the label followed by "(20.00)".
                if (strSubFat != "正常" && strSubFat!=string.Empty)
                    strSubFat += "(" + ((double.Parse(weight) / double.Parse(strSD)-1)*100).ToString("F2") + ")";
            }
            // The six results are joined with Sp.s3 in a fixed order: height-for-age,
            // weight-for-age, weight-for-height, fat grade, thinness, fat level. Any of them may
            // be empty, so positions stay stable.
            return strEvaluate + Sp.s3 + strEvaluate2 + Sp.s3 + strEvaluate3 + Sp.s3 + strSubFat + Sp.s3 + strThinness
                + Sp.s3 + strFatLevel;
        }
        /// <summary>
        /// 实时评价血红蛋白
        /// </summary>
        /// <param name="hematin"></param>
        /// <returns></returns>
        public static string EvaluateHematin(string hematin)
        {
            // As in EvaluateMedicalWhenJoin, the standard document is loaded only when it is not
            // yet cached.
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                ReloadXml("MedicalStandard",0);
            // The labels and thresholds both come from the single HEMATIN node, and SetEvaluation2
            // places the value among them.
            string[] EvaluateColumns = GetEvaluates(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEMATIN"));
            string[] arrayLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEMATIN"));
            return SetEvaluation2(hematin, arrayLevel, EvaluateColumns);
        }
        /// <summary>
        /// 体格检查专用评价
        /// </summary>
        /// <param name="arrRecord">输出数组</param>
        /// <param name="datas">输入datareader</param>
        /// <param name="lastYearid">去年体检id</param>
        public static void MedicalEvaluate(ref string[] arrRecord, OleDbDataReader datas, string lastYearid)
        {
            // arrRecord must hold at least 29 slots. Index 0 is height, 1 height gain, 2 weight, 3
            // weight gain, 4 growth result, 5–7 the three growth grades, 8 fat grade, 9
            // malnutrition, 10 rickets, 11–12 hemoglobin and its grade, 13–15 CAR fields, 16–19
            // vision, 20–22 hearing/eye checks, 23–27 organ and fat findings, and 28 a
            // placeholder. This connection is used only for the final UPDATE.
            OleDbConnection cn = new OleDbConnection(AccessSQL.GetConnection());
            OleDbDataReader oreader = null;
            try
            {
                cn.Open();
                OleDbCommand cm = cn.CreateCommand();
                // Last year's record is looked up by lastYearid, PID and name. Read() tells
                // whether one exists, and the reader stays open because its HEWE column is read
                // again in the growth check.
                oreader = SelectMedicalPerson(lastYearid, datas["PID"].ToString(), datas["PNAME"].ToString());
                bool IsHaveLastYear = oreader.Read();
                // Each SET fragment ends in ", ", so the last two characters are removed before
                // the WHERE clause is added.
                StringBuilder sbComand = new StringBuilder("update MedicalRecord set ");

                //身高体重
                string strAge = datas["AGE"].ToString();
                // A blank HEST is derived from age against HestAge; otherwise "2" means STAND and
                // any other stored value LIE. The choice is written back as 2 or 1.
                string strHestFigure = string.Empty;
                if (datas["HEST"].ToString().Length == 0)
                    strHestFigure = double.Parse(strAge) >= HestAge ? "STAND" : "LIE";
                else
                    strHestFigure = datas["HEST"].ToString() == "2" ? "STAND" : "LIE";
                sbComand.Append("[HEST] = " + (strHestFigure == "STAND" ? "2" : "1") + ", ");
                //身高
                arrRecord[0] = datas["HEIGHT"].ToString().Length == 0 ? "0" : datas["HEIGHT"].ToString();
                //性别
                string strSex = datas["SEX"].ToString();
                // Last year's values stay empty when there is no previous record, or when the
                // stored value is blank or zero, and an empty value suppresses the gain
                // calculation.
                string lastHeight = string.Empty, lastWeight = string.Empty;

                //正确的取出去年的身高体重
                if (IsHaveLastYear)
                {
                    // A stored zero is treated as "not measured" rather than as a real height;
                    // double.Parse throws if the column holds non-numeric text.
                    if (oreader["HEIGHT"].ToString().Length != 0 && double.Parse(oreader["HEIGHT"].ToString()) != 0)
                    {
                        lastHeight = oreader["HEIGHT"].ToString();
                    }
                    if (oreader["WEIGHT"].ToString().Length != 0 && double.Parse(oreader["WEIGHT"].ToString()) != 0)
                    {
                        lastWeight = oreader["WEIGHT"].ToString();
                    }
                }

                // The height gain is this year minus last year to one decimal, e.g. 105.3 − 98.0
                // gives "7.3". It is empty when the current height is 0 (blank input was turned
                // into "0") or last year's height is missing.
                if (double.Parse(arrRecord[0]) == 0 || lastHeight.Length==0)
                    arrRecord[1] = string.Empty;
                else
                    arrRecord[1] = IsHaveLastYear ? (Function.DoubleParse(arrRecord[0]) - Function.DoubleParse(lastHeight)).ToString("F1") : string.Empty;
                // Gains are written unquoted as numbers, and an empty gain is written as null.
                if (arrRecord[1].Length != 0)
                    sbComand.Append("[INHEIGHT] = " + arrRecord[1] + ", ");
                else
                    sbComand.Append("[INHEIGHT] = null, ");
                //体重

                arrRecord[2] = datas["WEIGHT"].ToString().Length == 0 ? "0" : datas["WEIGHT"].ToString();

                // The weight gain uses two decimals, e.g. 17.25 − 15.5 gives "1.75".
                if (double.Parse(arrRecord[2]) == 0 || lastWeight.Length==0)
                    arrRecord[3] = string.Empty;
                else
                    arrRecord[3] = IsHaveLastYear ? (Function.DoubleParse(arrRecord[2]) - Function.DoubleParse(lastWeight)).ToString("F2") : string.Empty;

                if (arrRecord[3].Length != 0)
                    sbComand.Append("[INWEIGHT] = " + arrRecord[3] + ", ");
                else
                    sbComand.Append("[INWEIGHT] = null, ");
                string[] arrEvaluate = null;
                string[] arrLevel = null;
                // The standard document is read straight from the cache here, so it must already
                // be loaded; EvaluateHematin's reload check runs only later.
                XmlNode nodeAgeService = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST");
                if (nodeAgeService.Attributes["EVA0"] != null)
                {
                    arrEvaluate = GetarrEvaluate(nodeAgeService);

                    arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/HE"));
                    // A height of 0 means not measured, so the grade is blank and AGEHE is set to
                    // null instead of being graded.
                    if (double.Parse(arrRecord[0]) == 0)
                    {
                        arrRecord[5] = string.Empty;
                        sbComand.Append("[AGEHE] = null, ");
                    }
                    else
                    {
                        arrRecord[5] = SetEvaluation2(arrRecord[0], arrLevel, arrEvaluate);
                        sbComand.Append("[AGEHE] = '" + arrRecord[5] + "', ");
                    }

                    arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/WE"));
                    if (double.Parse(arrRecord[2]) == 0)
                    {
                        arrRecord[6] = string.Empty;
                        sbComand.Append("[AGEWE] = null, ");
                    }
                    else
                    {
                        arrRecord[6] = SetEvaluation2(arrRecord[2], arrLevel, arrEvaluate);
                        sbComand.Append("[AGEWE] = '" + arrRecord[6] + "', ");
                    }

                    // The raw height string is used as the numeric row ID, so a weight-for-height
                    // grade exists only when a HEST row has exactly this height.
                    arrLevel = GetarrLevel(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID="
                        + arrRecord[0] + " and @STYLE='" + strHestFigure + "']"));
                    // Weight-for-height needs both measurements; if either is 0, HEWE is set to
                    // null.
                    if (double.Parse(arrRecord[0]) == 0 || double.Parse(arrRecord[2]) == 0)
                    {
                        arrRecord[7] = string.Empty;
                        sbComand.Append("[HEWE] = null, ");
                    }
                    else
                    {
                        arrRecord[7] = SetEvaluation2(arrRecord[2], arrLevel, arrEvaluate);
                        sbComand.Append("[HEWE] = '" + arrRecord[7] + "', ");
                    }
                }
                else
                {
                    // This branch repeats the three gradings above, but reads the lists with
                    // GetEvaluates/GetLevels because AGEST has no EVA0 attribute.
                    arrEvaluate = GetEvaluates(nodeAgeService);

                    arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/HE"));
                    if (double.Parse(arrRecord[0]) == 0)
                    {
                        arrRecord[5] = string.Empty;
                        sbComand.Append("[AGEHE] = null, ");
                    }
                    else
                    {
                        arrRecord[5] = SetEvaluation2(arrRecord[0], arrLevel, arrEvaluate);
                        sbComand.Append("[AGEHE] = '" + arrRecord[5] + "', ");
                    }

                    arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/AGEST/SEX[@ID='" + strSex + "']/AGE[@ID=" + strAge + "]/WE"));
                    if (double.Parse(arrRecord[2]) == 0)
                    {
                        arrRecord[6] = string.Empty;
                        sbComand.Append("[AGEWE] = null, ");}
                    else
                    {
                        arrRecord[6] = SetEvaluation2(arrRecord[2], arrLevel, arrEvaluate);
                        sbComand.Append("[AGEWE] = '" + arrRecord[6] + "', ");
                    }

                    arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID="
                        + arrRecord[0] + " and @STYLE='" + strHestFigure + "']"));
                    if (double.Parse(arrRecord[0]) == 0 || double.Parse(arrRecord[2]) == 0)
                    {
                        arrRecord[7] = string.Empty;
                        sbComand.Append("[HEWE] = null, ");
                    }
                    else
                    {
                        arrRecord[7] = SetEvaluation2(arrRecord[2], arrLevel, arrEvaluate);
                        sbComand.Append("[HEWE] = '" + arrRecord[7] + "', ");
                    }
                }
                // The fat grade uses the FATNESS factors scaled by the matching height row's SD,
                // as in EvaluateMedicalWhenJoin.
                string[] arrEvaluate2 = GetEvaluates(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/FATNESS"));
                arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/FATNESS"));
                XmlNode nodeFat = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID='" + strSex + "']/HE[@ID=" + arrRecord[0]
                        + " and @STYLE='" + strHestFigure + "']");
                string strSD = "";
                // arrRecord[8] is reset so it stays empty when no height row matches; in that case
                // neither FAT nor WFAT appears in the UPDATE at all.
                arrRecord[8] = string.Empty;
                if (nodeFat != null)
                {
                    if (double.Parse(arrRecord[2]) == 0)
                    {
                        arrRecord[8] = string.Empty;
                        sbComand.Append("[FAT] = null, ");
                    }
                    else
                    {
                        strSD = nodeFat.Attributes["SD"].Value;
                        double dSD = Function.DoubleParse(strSD);
                        for (int m = 0; m < arrLevel.Length; m++)
                        {
                            arrLevel[m] = (Function.DoubleParse(arrLevel[m]) * dSD).ToString("F2");
                        }
                        arrRecord[8] = SetEvaluation2(arrRecord[2], arrLevel, arrEvaluate2);
                        sbComand.Append("[FAT] = '" + arrRecord[8] + "', ");
                        // WFAT checks weight-for-height first (上 gives 肥胖, 中上 gives 超重). Otherwise
                        // it uses the malnutrition label with the same precedence as
                        // EvaluateMedicalWhenJoin, and falls back to 正常.
                        string strThinNess = "";
                        if (arrRecord[7] == "上")
                            strThinNess = "肥胖";
                        else if (arrRecord[7] == "中上")
                            strThinNess = "超重";
                        else
                        {
                            string strFatLevel = "";
                            // When all three growth grades are empty, no malnutrition label is
                            // derived and WFAT becomes 正常.
                            if (!(arrRecord[5].Length == 0 && arrRecord[6].Length == 0 && arrRecord[7].Length == 0))
                            {
                                if (arrRecord[6] == "下")
                                    strFatLevel = "低体重";
                                if (arrRecord[5] == "下" || arrRecord[7] == "下")
                                {
                                    if (arrRecord[5] == "下" && arrRecord[7] == "下")
                                        strFatLevel = "严重慢性营养不良";
                                    else if (arrRecord[5] == "下")
                                        strFatLevel = "发育迟缓";
                                    else if (arrRecord[7] == "下")
                                        strFatLevel = "消瘦";
                                }
                            }
                            if (strFatLevel == "")
                                strThinNess = "正常";
                            else
                                strThinNess = strFatLevel;
                        }
                        sbComand.Append("[WFAT] = '" + strThinNess + "', ");
                    }
                }
                // COMFAT takes the LEV2 attribute of the matching height row, or 0 when no row
                // matches.
                sbComand.Append("[COMFAT] = " + (nodeFat == null ? "0" : nodeFat.Attributes["LEV2"].Value) + ", ");
                // MALNU defaults to 正常. When both measurements are present but all three grades
                // are empty, arrRecord[9] stays 正常 and no MALNU fragment is appended.
                arrRecord[9] = "正常";
                if (double.Parse(arrRecord[0]) == 0 || double.Parse(arrRecord[2]) == 0)
                {
                    arrRecord[9] = string.Empty;
                    sbComand.Append("[MALNU] = null, ");
                }
                else
                {
                    if (!(arrRecord[5].Length == 0 && arrRecord[6].Length == 0 && arrRecord[7].Length == 0))
                    {
                        if (arrRecord[6] == "下")
                            arrRecord[9] = "低体重";
                        if (arrRecord[5] == "下" || arrRecord[7] == "下")
                        {
                            if (arrRecord[5] == "下" && arrRecord[7] == "下")
                                arrRecord[9] = "严重慢性营养不良";
                            else if (arrRecord[5] == "下")
                                arrRecord[9] = "发育迟缓";
                            else if (arrRecord[7] == "下")
                                arrRecord[9] = "消瘦";
                        }
                        sbComand.Append("[MALNU] = '" + arrRecord[9] + "', ");
                    }
                }
                // The growth result needs both a height gain and a weight gain; either being empty
                // leaves it blank.
                if (arrRecord[1].Length == 0 || arrRecord[3].Length == 0)
                    arrRecord[4] = "";
                else
                {
                    XmlNode nodeGrowthSpeed = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/GROWTH");
                    // The result stays blank when this year's weight-for-height is 上 or empty, or
                    // when last year's stored HEWE is 上. oreader must still be open here, which is
                    // why it is closed only near the end.
                    if (!IsHaveLastYear)
                        arrRecord[4] = ""; else if (arrRecord[7] == "上" || arrRecord[7].Length == 0 || oreader["HEWE"].ToString() == "上")
                        arrRecord[4] = "";
                    else
                    {
                        // 合格 requires both gains to meet or exceed the GROWTH node's HE and WE
                        // attributes. For example, thresholds 5 and 1.5 with gains 7.3 and 1.75
                        // give 合格, while gains 7.3 and 1.2 give 不合格.
                        if (Function.DoubleParse(arrRecord[1]) >= Function.DoubleParse(nodeGrowthSpeed.Attributes["HE"].Value)
                            && Function.DoubleParse(arrRecord[3]) >= Function.DoubleParse(nodeGrowthSpeed.Attributes["WE"].Value))
                            arrRecord[4] = "合格";
                        else
                            arrRecord[4] = "不合格";
                    }
                }
                if (arrRecord[4].Length > 0)
                    sbComand.Append("[INHEWE] = '" + arrRecord[4] + "', ");
                else
                    sbComand.Append("[INHEWE] = null, ");
                // ".0" is stripped from the hemoglobin text, e.g. "110.0" becomes "110".
                arrRecord[11] = datas["HEMATIN"].ToString().Replace(".0", string.Empty);
                // Hemoglobin is graded only when the value is non-empty and not "0". Otherwise
                // arrRecord[12] is left as the caller passed it and REHEMATIN is set to NULL.
                if (arrRecord[11].Length > 0 && arrRecord[11] != "0")
                {
                    arrRecord[12] = EvaluateHematin(arrRecord[11]);
                    sbComand.Append("[REHEMATIN] = '" + arrRecord[12] + "', ");
                }
                else
                    sbComand.Append("[REHEMATIN] = NULL, ");

                //视力

                arrRecord[16] = datas["LEYE"].ToString() == "0" || datas["LEYE"].ToString().Length == 0 ? "" : datas["LEYE"].ToString().IndexOf('.')<0 ? datas["LEYE"].ToString() + ".0" : datas["LEYE"].ToString();
                // A blank or "0" reading becomes empty, and a reading without a dot gets ".0",
                // e.g. "5" becomes "5.0" while "4.8" is unchanged; the line above does the same
                // for the left eye.
                arrRecord[17] = datas["REYE"].ToString() == "0" || datas["REYE"].ToString().Length == 0 ? "" : datas["REYE"].ToString().IndexOf('.')<0 ? datas["REYE"].ToString() + ".0" : datas["REYE"].ToString();

                // Vision is graded only when both eyes have a reading.
                if (arrRecord[16].Length == 0 || arrRecord[17].Length == 0 || (arrRecord[16] == "0" && arrRecord[17] == "0"))
                {
                    arrRecord[18] = "";
                    sbComand.Append("[REEYE] = null, ");
                }
                else
                {
                    arrEvaluate2 = GetEvaluates(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/EYESIGHT"));
                    // Thresholds are chosen by whole years, since the age is cut at the dot, e.g.
                    // "4.5" selects AGE[@ID=4].
                    arrLevel = GetLevels(((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/EYESIGHT/AGE[@ID=" + strAge.Split('.')[0] + "]"));
                    // Children under 3 get no vision grade. From age 3 the result is （-） only when
                    // both eyes grade （-）, and otherwise 低常.
                    if (Function.DoubleParse(strAge) >= 3)
                    {
                        if (SetEvaluation2(arrRecord[16], arrLevel, arrEvaluate2) == "（-）"
                            && SetEvaluation2(arrRecord[17], arrLevel, arrEvaluate2) == "（-）")
                            arrRecord[18] = "（-）";
                        else
                            arrRecord[18] = "低常";
                        sbComand.Append("[REEYE] = '" + arrRecord[18] + "', ");
                    }
                    else
                    {
                        arrRecord[18] = string.Empty;
                        sbComand.Append("[REEYE] = null, ");
                    }
                }
                // Only codes "1" to "3" are mapped here, unlike the 21 codes in
                // GetMedicalValueFromNum; any other code becomes empty.
                arrRecord[19] = datas["EYECHECK"].ToString();
                arrRecord[19] = arrRecord[19] == "1" ? "正常" :
                                arrRecord[19] == "2" ? "低常" :
                                arrRecord[19] == "3" ? "弱视" :
                                string.Empty;
                //其他
                arrRecord[10] = datas["RICKETS"].ToString();
                // The CAR fields are copied as stored, with no conversion.
                arrRecord[13] = datas["CAR1"].ToString();
                arrRecord[14] = datas["CAR2"].ToString();
                arrRecord[15] = datas["CAR3"].ToString();
                // LIS, LISCHECK and CHL use the same mappings as the matching cases in
                // GetMedicalValueFromNum.
                arrRecord[20] = datas["LIS"].ToString();
                arrRecord[20] = arrRecord[20] == string.Empty ? "&nbsp;" :
                                arrRecord[20] == "1" ? "（-）" :
                                arrRecord[20] == "2" ? "未通过" : "（-）";
                arrRecord[21] = datas["LISCHECK"].ToString();
                arrRecord[21] = arrRecord[21] == "1" ? "正常" :
                                arrRecord[21] == "2" ? "有障碍" :
                                string.Empty;
                arrRecord[22] = datas["CHL"].ToString();
                arrRecord[22] = arrRecord[22] == string.Empty ? "&nbsp;" :
                                arrRecord[22] == "1" ? "沙眼" : "（-）";
                // Blank liver, spleen, heart and lung findings are shown as （-）.
                arrRecord[23] = datas["LIVER"].ToString().Length == 0 ? "（-）" : datas["LIVER"].ToString();
                arrRecord[24] = datas["SPLEEN"].ToString().Length == 0 ? "（-）" : datas["SPLEEN"].ToString();
                arrRecord[25] = datas["HEART"].ToString().Length == 0 ? "（-）" : datas["HEART"].ToString();
                arrRecord[26] = datas["LUNG"].ToString().Length == 0 ? "（-）" : datas["LUNG"].ToString();
                // Blank subcutaneous-fat text, and slot 28 below, become "&nbsp;" so table cells
                // still render.
                arrRecord[27] = datas["SUBFAT"].ToString().Length == 0 ? "&nbsp;" : datas["SUBFAT"].ToString();
                arrRecord[28] = "&nbsp;";

                // The last-year reader is closed only after its last use in the growth check.
                oreader.Close();
                // The "0" markers for missing height and weight go back to blank for display. This
                // must come after every double.Parse of slots 0 and 2, which would throw on an
                // empty string.
                if (arrRecord[0] == "0") arrRecord[0] = "";
                if (arrRecord[2] == "0") arrRecord[2] = "";
                // A record whose Medicalid is "temp" gets the output array filled but nothing
                // written to the database.
                if (datas["Medicalid"].ToString() != "temp")
                {
                    // OleDb parameters are positional "?" markers, so they must be added in the
                    // same order as the WHERE clause: Medicalid, then pid.
                    cm.CommandText = sbComand.Remove(sbComand.Length - 2, 2).Append(" where Medicalid=? and pid=?").ToString();
                    cm.Parameters.AddWithValue("@Medicalid", datas["Medicalid"].ToString());
                    cm.Parameters.AddWithValue("@pid", datas["PID"].ToString());
                    cm.ExecuteNonQuery();
                }
                // The finally block closes the connection again, which covers exceptions such as a
                // FormatException from double.Parse.
                cn.Close();
            }
            finally
            {
                // Both the connection and the last-year reader are closed even when an exception
                // stops the method partway through.
                if (cn != null) cn.Close();
                if (oreader != null) oreader.Close();
            }
        }

        /// <summary>
        /// Fetches the stored "car" value for this record and person, then renders it through the
        /// three-argument overload.
        /// </summary>
        public static string CreateCarHtml(string recordid,string pid)
        {
            string Value = "";
            // When either id is null no lookup is made, and an empty value is rendered.
            if (recordid != null && pid != null)
            {
                Value = SelectMedicalValue(recordid, pid, "car");
            }
            // Unlike the CAR case in GetMedicalValueFromNum, the real record id and person id are
            // passed on to the renderer.
            return CreateCarHtml(Value, recordid, pid);
        }
    }
}
