/*
 * Keeps a roster of overweight and obese children in the FatRecord XML document, with one PE per
 * child under the FO node named by FatManageNodeId and one RE per measurement day. CheckFatness
 * writes to it when an exam or a child's record is saved, using GetFatnessEvaluate, which loads
 * the MedicalStandard table on first use. The other methods read the roster: they build XPath
 * filters, pick one record's evaluation, return the starting measurements or list records in a
 * date range. CreateFatHead builds table headers whose columns must line up with the rows that
 * callers build. All documents are shared through DomDataBase.instance().domDB.
 */
using System;
using System.Text;
using System.Xml;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 肥胖管理：FatRecord 的管理名单（FO[@ID=FrManage]/PE，每次测量一个 RE：DAY WE HE FAT WFAT）
    /// </summary>
    public static partial class js2cFunctions
    {
        //管理类型的 RE 条件："" 或 "0" 为全部，其余为逗号分隔的评价
        public static string GetManageType(string ManageType)
        {
            // An empty value or "0" means no filter, so the method returns a predicate that is
            // always true and callers can insert it unchanged.
            if (string.IsNullOrEmpty(ManageType) || ManageType == "0")
            {
                return "1=1";
            }
            StringBuilder sb = new StringBuilder();
            foreach (string t in ManageType.Split(','))
            {
                // Each comma-separated evaluation becomes a contains() test on @FAT, and the tests
                // are joined with "or", so a record matches if any one of them appears in its FAT.
                sb.Append((sb.Length > 0 ? " or " : "") + "contains(@FAT," + FatXPathLiteral(t) + ")");
            }
            return sb.ToString();
        }

        //管理对象：0 全部，1 在管，2 已结案
        public static bool isAvailblePersonType(XmlNode person, int personType)
        {
            // A missing CLOSE attribute counts as open; only the value "1" counts as closed.
            bool closed = person.Attributes["CLOSE"] != null && person.Attributes["CLOSE"].Value == "1";
            // A personType outside 0–2 matches no one.
            return personType == 0 || (personType == 1 && !closed) || (personType == 2 && closed);
        }

        /// <summary>
        /// 时段内（dateFilter 为 RE 的条件片段）的评价：第一年表取最早一次，其余取最近一次；
        /// 没有记录或与所选评价不符时为 "-1"
        /// </summary>
        public static string isAvailblePersonType2(string strID, XmlNode person, string strcurpj, string dateFilter, bool firstYear)
        {
            // dateFilter is appended right after the FAT test, so it must begin with its own
            // connective such as " and ". Records with an empty or missing FAT are excluded.
            XmlNodeList list = person.SelectNodes("RE[@FAT!='' " + dateFilter + "]");
            if (list.Count == 0)
            {
                return "-1";
            }
            // Picks the first or the last matching RE in document order; CheckFatness appends new
            // days at the end.
            string fat = list[firstYear ? 0 : list.Count - 1].Attributes["FAT"].Value;
            // This is a substring match, and an empty selection accepts any evaluation.
            return string.IsNullOrEmpty(strcurpj) || fat.IndexOf(strcurpj) >= 0 ? fat : "-1";
        }

        //最近一次的身高别体重评价，与所选不符时为 "-1"
        public static string getLastfat(string strID, XmlNode person, string sex, string strcurwpj)
        {
            XmlNodeList list = person.SelectNodes("RE");
            // A missing WFAT gives "", which passes only when no evaluation is selected; otherwise
            // the result is "-1".
            string wfat = list.Count == 0 || list[list.Count - 1].Attributes["WFAT"] == null ? "" : list[list.Count - 1].Attributes["WFAT"].Value;
            return string.IsNullOrEmpty(strcurwpj) || wfat.IndexOf(strcurwpj) >= 0 ? wfat : "-1";
        }

        /// <summary>
        /// 开始管理时的数据：管理日期那次（没有就是第一次）测量的 体重、身高、肥胖分度、营养评价
        /// </summary>
        public static string[] GetStartDatas(XmlNode person, string manageDate)
        {
            // Falls back to the first RE when manageDate is null or no RE has that DAY.
            XmlNode re = manageDate == null ? null : person.SelectSingleNode("RE[@DAY=" + FatXPathLiteral(manageDate) + "]");
            if (re == null)
            {
                re = person.SelectSingleNode("RE");
            }
            if (re == null)
            {
                return new string[] { "", "", "", "" };
            }
            string sex = person.Attributes["SEX"] == null ? "" : person.Attributes["SEX"].Value;
            // Without BDAY the age is "", and GetFatnessEvaluate then returns all empty strings.
            string age = person.Attributes["BDAY"] == null ? "" : Function.GetAgeFromDate(person.Attributes["BDAY"].Value, re.Attributes["DAY"].Value);
            string[] e = GetFatnessEvaluate(age, re.Attributes["WE"].Value, re.Attributes["HE"].Value, sex, "");
            // The fourth value is the malnutrition result, or the five-way category when that is
            // empty.
            return new string[] { re.Attributes["WE"].Value, re.Attributes["HE"].Value, e[0], e[1] == "" ? e[5] : e[1] };
        }

        //入管时的数据，同 GetStartDatas
        public static string[] getAvFat(string strID, XmlNode person, string bday, string sex)
        {
            return GetStartDatas(person, person.Attributes["ManageDate"] == null ? null : person.Attributes["ManageDate"].Value);
        }

        /// <summary>
        /// 肥胖评价：[0] 肥胖分度（含超标百分比）[1] 营养不良 [2] 年龄别身高 [3] 年龄别体重
        /// [4] 身高别体重 [5] 五分法（超重/肥胖/正常）；type 为 "1" 时 [0] 与 [1] 互换。
        /// 卧位或立位身高按年龄（HestAge）定，与 hest 一致
        /// </summary>
        public static string[] GetFatnessEvaluate(string age, string weight, string height, string sex, string hest)
        {
            // Uses type "", so [0] and [1] are not swapped.
            return GetFatnessEvaluate(age, weight, height, sex, hest, "");
        }

        public static string[] GetFatnessEvaluate(string age, string weight, string height, string sex, string hest, string type)
        {
            string[] r = new string[] { "", "", "", "", "", "" };
            // Missing input yields six empty strings rather than an exception.
            if (string.IsNullOrEmpty(age) || string.IsNullOrEmpty(weight) || string.IsNullOrEmpty(height))
            {
                return r;
            }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            // Height is rounded to one decimal to match the standard's keys, e.g. "98.26" becomes
            // "98.3".
            string he = Function.DoubleParse(height).ToString("F1");
            // Age is truncated, not rounded: 3.47 gives "3.4".
            string ageId = (Math.Floor(Function.DoubleParse(age) * 10) / 10).ToString();
            try
            {
                // The evaluator's fields are reordered: its fields 3, 5, 0, 1, 2 and 4 become
                // [0]..[5]. Any exception, including too few fields, leaves r empty.
                string[] e = EvaluateMedicalWhenJoin(ageId, sex, he, weight).Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                r = new string[] { e[3], e[5], e[0], e[1], e[2], e[4] };
            }
            catch (Exception)
            {
            }
            if (type == "1")
            {
                string t = r[0];
                r[0] = r[1];
                r[1] = t;
            }
            return r;
        }

        //体重超出身高标准体重的百分比
        public static string getFatBili(string sex, string weight, string height, string hest)
        {
            if (weight == "" || height == "")
            {
                return "";
            }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            // Looks up the standard weight (SD) by sex and by height at one decimal. STYLE is
            // STAND when hest is "2" and LIE for anything else.
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("//FK/HEST/SEX[@ID=" + FatXPathLiteral(sex) + "]/HE[@ID=" + Function.DoubleParse(height).ToString("F1") + " and @STYLE='" + (hest == "2" ? "STAND" : "LIE") + "']");
            // A missing row or a zero SD returns "" instead of dividing by zero.
            if (node == null || Function.DoubleParse(node.Attributes["SD"].Value) == 0)
            {
                return "";
            }
            // Example: weight 24 and SD 20 give (24/20 − 1) × 100 = "20.00".
            return ((Function.DoubleParse(weight) / Function.DoubleParse(node.Attributes["SD"].Value) - 1) * 100).ToString("F2");
        }

        /// <summary>
        /// 管理表的表头，与各调用者的行一致：recordNode 为空时是 GetFatGridDetailinfo 的表（type 1 首年表、
        /// 其余为跟踪表），否则是 GetFatDetailinfo 的表（type 0 管理名单、1 首年表、其余为季度复查表）
        /// </summary>
        public static string CreateFatHead(string BeginTime, string EndTime, XmlNode recordNode, string type, string recordDay)
        {
            // The index, class, name and sex columns always come first.
            StringBuilder sb = new StringBuilder("<thead><tr><th>序号</th><th>班级</th><th>姓名</th><th>性别</th>");
            string start = "<th>入管体重</th><th>入管身高</th><th>肥胖分度</th><th>营养评价</th>";
            string[] months = new string[0];
            if (!string.IsNullOrEmpty(BeginTime) && !string.IsNullOrEmpty(EndTime))
            {
                DateTime first = DateTime.Parse(BeginTime), last = DateTime.Parse(EndTime);
                // Inclusive month count: begin in month 9 and end in month 2 of the next year
                // gives 12 + 2 − 9 + 1 = 6 columns. An EndTime in an earlier month makes the size
                // negative and throws.
                months = new string[(last.Year - first.Year) * 12 + last.Month - first.Month + 1];
                for (int i = 0; i < months.Length; i++) months[i] = first.AddMonths(i).ToString("yyyy-MM");
            }
            if (recordNode == null && type == "1")
            {
                sb.Append(start + "<th>评价</th>");
                // The first-year grid has a fixed eight groups of measurements.
                for (int i = 1; i <= 8; i++) sb.Append("<th>第" + i + "次体重</th><th>第" + i + "次身高</th><th>第" + i + "次评价</th>");
            }
            else if (recordNode == null)
            {
                sb.Append("<th>入管体重</th><th>入管身高</th><th>入管评价</th><th>结案日期</th><th>结案体重</th><th>体重增减</th><th>结案身高</th><th>身高增减</th><th>结案评价</th>");
                // The tracking grid has a fixed five groups.
                for (int i = 1; i <= 5; i++) sb.Append("<th>第" + i + "次体重</th><th>第" + i + "次身高</th><th>第" + i + "次肥胖分度</th>");
            }
            else if (type == "0")
            {
                sb.Append("<th>出生日期</th><th>管理日期</th>");
                foreach (string month in months)
                {
                    // recordDay must be non-null here. The month it falls in gets no columns.
                    if (!recordDay.StartsWith(month)) sb.Append("<th>" + month + "体重</th><th>" + month + "身高</th>");
                }
                sb.Append(start + "<th>管理卡</th>");
            }
            else if (type == "1")
            {
                sb.Append(start);
                foreach (string month in months) sb.Append("<th>" + month + "日期</th><th>" + month + "体重</th><th>" + month + "身高</th><th>" + month + "评价</th>");
            }
            else
            {
                sb.Append("<th>入管体重</th><th>入管身高</th><th>入管评价</th><th>末次体重</th><th>体重增长</th><th>末次身高</th><th>身高增长</th><th>末次评价</th>");
                // Only recordDay sets these columns; the quarterly months come from GetTestDates.
                foreach (string test in GetTestDates(recordDay, BeginTime, EndTime)) sb.Append("<th>" + test + "体重</th><th>" + test + "身高</th><th>" + test + "评价</th>");
            }
            return sb.Append("</tr></thead>").ToString();
        }

        //每季一次的复查月份（管理开始后 3、6、9、12 个月）
        public static string[] GetTestDates(string recordDay, string BeginTime, string EndTime)
        {
            // recordDay must parse as a date. For example, a day in month 1 gives months 4, 7 and
            // 10, plus month 1 of the next year.
            DateTime start = DateTime.Parse(recordDay);
            return new string[] { start.AddMonths(3).ToString("yyyy-MM"), start.AddMonths(6).ToString("yyyy-MM"), start.AddMonths(9).ToString("yyyy-MM"), start.AddMonths(12).ToString("yyyy-MM") };
        }

        //时段内的测量：日期 s3 体重 s3 身高 s3 评价，以 s2 分隔
        public static string loadFatDatas(string strID, string BeginTime, string EndTime)
        {
            // Expects FatRecord to be loaded already; it is not loaded on demand here.
            XmlNode person = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[@ID=" + FatXPathLiteral(FatManageNodeId) + "]/PE[@ID=" + FatXPathLiteral(strID) + "]");
            StringBuilder sb = new StringBuilder(strID);
            if (person != null)
            {
                // XPath 1.0 turns both sides of >= and <= into numbers, so the dates are compared
                // as digit strings without hyphens, inclusive at both ends. Both sides need the
                // same digit layout.
                foreach (XmlNode re in person.SelectNodes("RE[translate(@DAY,'-','')>=" + FatXPathLiteral(BeginTime.Replace("-", "")) + " and translate(@DAY,'-','')<=" + FatXPathLiteral(EndTime.Replace("-", "")) + "]"))
                {
                    // The output starts with strID, and each record follows an s2 separator.
                    sb.Append(Sp.s2 + re.Attributes["DAY"].Value + Sp.s3 + re.Attributes["WE"].Value + Sp.s3 + re.Attributes["HE"].Value + Sp.s3 + re.Attributes["FAT"].Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 保存体检时：超重或肥胖的儿童记入管理名单，已在名单中的记下这次测量。
        /// values：学号、姓名、班级名、身高、体重、年龄、性别、出生日期
        /// </summary>
        public static void CheckFatness(string pid, string medicalid, XmlNode manageNode, string classId, string[] values, string date, string hest)
        {
            // values[3] is height and values[4] is weight; without both, nothing is recorded.
            if (manageNode == null || values[3] == "" || values[4] == "")
            {
                return;
            }
            string age = Function.GetAgeFromDate(values[7], date);
            // hest is normalized to "1", "2" or "".
            string[] e = GetFatnessEvaluate(age, values[4], values[3], values[6], hest == "1" ? "1" : hest == "2" ? "2" : "");
            XmlNode person = manageNode.SelectSingleNode("PE[@ID=" + FatXPathLiteral(pid) + "]");
            if (person == null)
            {
                // Only children rated 超重 or 肥胖 are added. Children already on the roster get every
                // measurement recorded, whatever its result.
                if (e[5] != "超重" && e[5] != "肥胖")
                {
                    return;
                }
                person = CreateNewNode("FatRecord", "PE", pid, values[1]);
                SetAttribute(person, "CID", classId);
                SetAttribute(person, "CNAME", values[2]);
                SetAttribute(person, "SEX", values[6]);
                SetAttribute(person, "BDAY", values[7]);
                SetAttribute(person, "MT", e[5]);
                SetAttribute(person, "ManageDate", date);
                SetAttribute(person, "CLOSE", "0");
                manageNode.AppendChild(person);
            }
            // There is one RE per date, so saving again on the same day overwrites that record.
            XmlNode re = person.SelectSingleNode("RE[@DAY=" + FatXPathLiteral(date) + "]");
            if (re == null)
            {
                re = person.OwnerDocument.CreateElement("RE");
                person.AppendChild(re);
            }
            SetAttribute(re, "DAY", date);
            SetAttribute(re, "WE", values[4]);
            SetAttribute(re, "HE", values[3]);
            //肥胖分度不带百分比（读取者另加 getFatBili）；人员节点记下最近一次的评价
            SetAttribute(re, "FAT", e[0] == "" ? e[5] : e[0].Split('(')[0]);
            SetAttribute(re, "WFAT", e[4]);
            SetAttribute(re, "MID", medicalid);
            // The person node mirrors the evaluations of the measurement saved last.
            SetAttribute(person, "FAT", re.Attributes["FAT"].Value);
            SetAttribute(person, "WFAT", e[4]);
        }

        //保存儿童资料时记下身高体重（管理名单中）
        public static void CheckFatnessBySavePerson(string pid, string date, string height, string weight, string sbp, string sbd)
        {
            if (DomDataBase.instance().domDB["FatRecord"] == null)
            {
                // Loads FatRecord on demand, because the lookup below needs it.
                LoadXmlDom("FatRecord");
            }
            // The child is an FO in the Class document, and its parent node supplies the class ID
            // and name.
            XmlNode child = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID=" + FatXPathLiteral(pid) + "]");
            XmlNode manageNode = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[@ID=" + FatXPathLiteral(FatManageNodeId) + "]");
            if (child == null || manageNode == null)
            {
                return;
            }
            // The age slot is left empty because CheckFatness works out age from the birth date in
            // values[7].
            CheckFatness(pid, "", manageNode, child.ParentNode.Attributes["ID"].Value,
                new string[] { pid, child.Attributes["NA"].Value, child.ParentNode.Attributes["NA"].Value, height, weight, "", child.Attributes["SEX"].Value, child.Attributes["BDAY"].Value },
                date, "");
            // Saves even when CheckFatness returned without changes.
            DomDataBase.instance().Save("FatRecord");
        }
    }
}
