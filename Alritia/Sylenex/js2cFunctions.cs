/*
 * Looks up food, dish and class nodes in XML documents kept in the DomDataBase cache, loading each
 * document the first time it is needed. It builds the XPath filters for those lookups, quoting IDs
 * with XPathLiteral. It also builds a yearly report of children aged 0 to 6. The report counts
 * children from the Class and Redeploy documents, runs one Access SQL query per age row over
 * medical records, and writes each row's values as "key":"value" pairs through BuildSHB0to6TD. The
 * report's pairs share one StringBuilder and three count arrays that the per-row calls read and
 * write.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using Alritia.Sylenex;

namespace Alritia.Sylenex
{
    /// <summary>
    /// local function, update every project
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 千卡换算成千焦
        /// </summary>
        public static double KAL2KJ = 4.184;
        /// <summary>
        /// 蛋白质 1克蛋白质相当于 4.1kcal的热能（1千卡=4.184千焦耳，1克蛋白质相当于17.1千焦耳的热能）
        /// </summary>
        public static double PRO2KAL = 4.1;
        /// <summary>
        /// 脂肪 1克脂肪相当于 9.3kcal 的热能（1千卡=4.184千焦耳 ，1克脂肪相当于38.9千焦耳的热能）
        /// </summary>
        public static double FAT2KAL = 9.3;
        static XmlNode HisPantryPlan;
        static XmlNode HisPantryManage;

        /// <summary>
        /// Maps a two-letter ID prefix to a document name and a type code, returned as { domName,
        /// type }. When SoftType is "1", the Ss/Us prefixes share one document and the Sc/Uc/Tc
        /// prefixes share another. Otherwise Ss and Sc each get their own document.
        /// </summary>
        public static string[] GetIDFromPrefix(string prefix)
        {
            string SoftType = GetSoftType();
            string domName = "";
            string type = "";
            if (SoftType == "1")
            {
                switch (prefix)
                {
                    case "Ss":
                    case "Us":
                        domName = "shiwucaipu";
                        type = "1";
                        break;
                    case "Sc":
                    case "Uc":
                        domName = "caiyaoshipu";
                        type = "2";
                        break;
                    case "Tc":
                        domName = "caiyaoshipu";
                        type = "2";
                        break;
                }
            }
            else
            {
                switch (prefix)
                {
                    case "Ss":
                        domName = "shiwu";
                        type = "1";
                        break;
                    case "Sc":
                        domName = "caiyao";
                        type = "2";
                        break;
                    case "Us":
                        domName = "shiwucaipu";
                        type = "1";
                        break;
                    case "Uc":
                        domName = "caiyaoshipu";
                        type = "2";
                        break;
                    case "Tc":
                        domName = "caiyaoshipu";
                        type = "2";
                        break;
                }

            }
            // A prefix that matches no case returns two empty strings.
            return new string[] { domName, type };
        }
        /// <summary>
        /// Finds the FO node whose ID equals strID. The document is chosen from the first two
        /// characters of strID, so an ID such as "Ss123" is searched in the document
        /// GetIDFromPrefix returns for "Ss". IDs of two characters or fewer return null, and a null
        /// strID throws on Length.
        /// </summary>
        public static XmlNode GetFoodorDish(string strID)
        {
            if (strID.Length > 2)
            {
                string prefix = strID.Substring(0, 2);
                string DomName = GetIDFromPrefix(prefix)[0];

                // Loads the document on first use. If it is still absent after LoadXmlDom, the
                // method returns null instead of querying.
                if (DomDataBase.instance().domDB[DomName] == null)
                {
                    LoadXmlDom(DomName);
                    if (DomDataBase.instance().domDB[DomName] == null)
                    {
                        return null;
                    }
                }
                // The ID goes through XPathLiteral, so quotes inside it cannot end the attribute
                // literal.
                XmlNode Node = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@ID=" + XPathLiteral(strID) + "]");
                return Node;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same lookup as the overload above, but the caller names the document directly, so no
        /// prefix mapping takes place.
        /// </summary>
        public static XmlNode GetFoodorDish(string DomName,string strID)
        {
            if (strID.Length > 2)
            {
                if (DomDataBase.instance().domDB[DomName] == null)
                {
                    LoadXmlDom(DomName);
                    if (DomDataBase.instance().domDB[DomName] == null)
                    {
                        return null;
                    }
                }
                XmlNode Node = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@ID=" + XPathLiteral(strID) + "]");
                return Node;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the KI node with the given ID from the "Class" document, loading that document
        /// first if the cache lacks it. After loading there is no second null check, unlike
        /// GetFoodorDish.
        /// </summary>
        public static XmlNode GetClassById(string classId)
        {
            {
                if ((XmlDocument)DomDataBase.instance().domDB["Class"] == null)
                {
                    LoadXmlDom("Class");
                }
                XmlNode Node = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID=" + XPathLiteral(classId) + "]");
                return Node;
            }
        }
        /// <summary>
        /// Selects KI nodes that have an NA attribute, optionally filtered by EXCE and by extra
        /// predicate text. xmlPath is pasted raw inside the brackets, so it must be a predicate
        /// continuation such as " and ...". It must not be null, because its Length is read.
        /// </summary>
        public static XmlNodeList GetClasses(string isExce, string xmlPath)
        {
            string exce = isExce == null ? string.Empty : GetExcePath(isExce,1);
            if ((XmlDocument)DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            // Example: isExce "1" with an empty xmlPath gives "//KI[@NA  and  @EXCE = '1']". A
            // null isExce leaves only "//KI[@NA ]".
            XmlNodeList Node = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[@NA " + exce + (xmlPath.Length == 0 ? string.Empty : xmlPath) + "]");
            return Node;
        }
        /// <summary>
        /// Builds an EXCE predicate fragment. hasAnd 1 prefixes " and ", and any other value adds
        /// nothing. "1" matches EXCE='1', and any other isExce, null included, matches nodes with
        /// no EXCE or with EXCE='0'.
        /// </summary>
        public static string GetExcePath(string isExce, int hasAnd)
        {
                return (hasAnd == 1 ? " and " : string.Empty) + (isExce == "1" ? " @EXCE = '1'" : " (not(@EXCE) or @EXCE = '0')");
            
        }
        /// <summary>
        /// Turns a string into an XPath 1.0 literal, which has no escape character. Without a
        /// single quote it is wrapped in single quotes. Without a double quote it is wrapped in
        /// double quotes. With both kinds it is split into a concat(): a'b"c becomes
        /// concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        /// <summary>
        //0到6岁人群卡表
        //thisMedicalID 检查时间点 lastMedicalID 检查上次时间点（一致）
        //year filter strdate
        //location :"1":本市 "2":外地 0:全部 
        /// </summary>
        public static string HealthSHBReport0to6(string thisMedicalid, string lastMedicalid, string year, string location, string toothtype, string newtype, string strdate)
        {
            {
                // Builds the 0 to 6 report as escaped JSON text, or "" on any exception. It makes
                // sure the Class and Redeploy documents are loaded before the XPath counts use
                // them.
                if ((XmlDocument)DomDataBase.instance().domDB["Class"] == null)
                {
                    LoadXmlDom("Class");
                }
                if ((XmlDocument)DomDataBase.instance().domDB["Redeploy"] == null)
                {
                    LoadXmlDom("Redeploy");
                }
                // Converts this method's location code to LocationXPath's code. For example, "2"
                // falls through to "3", and "0" becomes "1".
                string locationStr = AlritiaOldEkang.LocationXPath(location == "0" ? "1" : location == "1" ? "2" : location == "3" ? "4" : "3");//LocationXPath 的代码：1全部 2本市 3外地 其他本片
                string locationStrC, locationStrR;
                // Matching SQL location filters: locationStrC applies to alias a and locationStrR
                // to alias c. "0" adds no filter, "1" and "3" each accept a fixed set of values or
                // an empty or null location, and every other code accepts only its own fixed set.
                if (location == "0")
                {
                    locationStrC = "";
                    locationStrR = "";
                }
                else if (location == "1")
                {
                    locationStrC = " and (a.[location] in ('本片','本区外片','本市外区') or a.[location] is null or a.[location]='')";
                    locationStrR = " and (c.[location] in ('本片','本区外片','本市外区') or c.[location] is null or c.[location]='')";
                }
                else if (location == "3")
                {
                    locationStrC = " and (a.[location] in ('本片','本区外片') or a.[location] is null or a.[location]='')";
                    locationStrR = " and (c.[location] in ('本片','本区外片') or c.[location] is null or c.[location]='')";
                }
                else
                {
                    locationStrC = " and a.[location] in ('外埠','外籍','港澳台')";
                    locationStrR = " and c.[location] in ('外埠','外籍','港澳台')";
                }
                string beginDate;
                // The report year runs from September to August. For example, year "2023" gives
                // beginDate "2022-09-01" and end "2023-08-31". The incoming strdate is
                // overwritten, and a non-numeric year throws in int.Parse.
                beginDate = (int.Parse(year) - 1).ToString() + "-09-01";
                strdate = year.ToString() + "-08-31";
                XmlDocument classDom = (XmlDocument)DomDataBase.instance().domDB["Class"];
                // Dates are compared with the dashes removed, so JDAY "2022-09-15" is tested as
                // 20220915 against 20220901 and 20230831. Only FO nodes under KI classes that pass
                // GetExcePath("0") are counted.
                XmlNodeList ClassList = classDom.SelectNodes("//KI[ " + GetExcePath("0", 0) + "]/FO[translate(@JDAY,'-','')>=" + beginDate.Replace("-", "") +
                                                              " and  translate(@JDAY,'-','') <="
                                                              + strdate.Replace("-", "") + " " + locationStr + "]");
                XmlDocument redeployDom = (XmlDocument)DomDataBase.instance().domDB["Redeploy"];
                // Redeploy FO nodes qualify only if they have an RE child with OPT 1 or 2 and fall
                // in the same date window and location.
                XmlNodeList RedeployList = redeployDom.SelectNodes("//FO[RE[(@OPT='2' or @OPT='1')] and translate(@JDAY,'-','')>=" + beginDate.Replace("-", "") +
                                                              " and  translate(@JDAY,'-','') <="
                                                              + strdate.Replace("-", "") + " " + locationStr + "]");
                // Slot 0 of each array holds a total, and slots 1 to 7 hold the age rows 0, 1, …,
                // 5 and 6-or-older. These arrays are later passed to BuildSHB0to6TD as totalJoin
                // and totalJoinCheck.
                int[] nums30d1 = new int[8];
                int[] nums30d930 = new int[8];
                // The slot 0 total for nums30d930 counts in-window nodes that either have a
                // non-empty MDate or have Zhuanyuan set to the fixed value.
                nums30d930[0] = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[ " + GetExcePath("0",0) + "]/FO[(translate(@JDAY,'-','')>='" + beginDate.Replace("-", "") +
                             "' and  translate(@JDAY,'-','') <='"
                             + strdate.Replace("-", "") + "' and (@MDate and @MDate!='') " + locationStr + " ) or (translate(@JDAY,'-','')>='" + beginDate.Replace("-", "") +
                             "' and  translate(@JDAY,'-','') <='"
                             + strdate.Replace("-", "") + "' " + locationStr + " and @Zhuanyuan = '是')]").Count;
                nums30d1[0] = ClassList.Count;
                DateTime beginDateTime;
                DateTime endDateTime;
                beginDateTime = Convert.ToDateTime(beginDate);
                endDateTime = Convert.ToDateTime(strdate);
                Dictionary<string, string> nameDic = new Dictionary<string, string>();
                for (int a = 0; a < ClassList.Count; a++)
                {
                    // Records every counted class ID so the Redeploy pass below can skip children
                    // already counted.
                    if (!nameDic.ContainsKey(ClassList[a].Attributes["ID"].Value))
                    {
                        nameDic.Add(ClassList[a].Attributes["ID"].Value, ClassList[a].Attributes["NA"].Value);
                    }
                    // Age is measured at MDate when MDate is set and Zhuanyuan is not the fixed
                    // value; otherwise it is measured at JDAY.
                    string strDate = ClassList[a].Attributes["MDate"]!=null && ClassList[a].Attributes["MDate"].Value.Trim() != "" && (ClassList[a].Attributes["Zhuanyuan"]==null ||  ClassList[a].Attributes["Zhuanyuan"].Value !="是") ? ClassList[a].Attributes["MDate"].Value.Trim() : ClassList[a].Attributes["JDAY"].Value;
                    string ageStr = Function.GetAgeFromDate(ClassList[a].Attributes["BDAY"].Value, strDate);
                    string ageStr1 = ageStr.Split('.')[0];
                    int agetemp;
                    if (int.TryParse(ageStr1, out agetemp))
                    {
                        if (agetemp > 6)
                        {
                            agetemp = 6;
                        }
                        // Only the integer part of the age string is used, capped at 6, then
                        // shifted by one. Age "3.5" lands in slot 4, and age "8" lands in slot 7.
                        // Unparsable ages are not bucketed, but slot 0 was already set from
                        // ClassList.Count.
                        nums30d1[agetemp + 1]++;
                        nums30d930[agetemp + 1]++;
                    }
                }
                for (int d = 0; d < RedeployList.Count; d++)
                {
                    // A redeployed child is added only if its ID appears neither in this year's
                    // class list nor anywhere in the Class document. This prevents counting the
                    // same child twice.
                    if (!nameDic.ContainsKey(RedeployList[d].Attributes["ID"].Value) && ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID=" + XPathLiteral(RedeployList[d].Attributes["ID"].Value) + "]") == null)
                    {
                        string strDate = RedeployList[d].Attributes["MDate"] !=null &&  RedeployList[d].Attributes["MDate"].Value.Trim() != "" && (RedeployList[d].Attributes["Zhuanyuan"]==null || RedeployList[d].Attributes["Zhuanyuan"].Value != "是") ? RedeployList[d].Attributes["MDate"].Value.Trim() : RedeployList[d].Attributes["JDAY"].Value;
                        string ageStr = Function.GetAgeFromDate(RedeployList[d].Attributes["BDAY"].Value, strDate);
                        string ageStr1 = ageStr.Split('.')[0];
                        int agetemp;
                        if (int.TryParse(ageStr1, out agetemp))
                        {
                            if (agetemp > 6)
                            {
                                agetemp = 6;
                            }
                            nums30d1[agetemp + 1]++;
                            // Redeploy records raise the slot 0 total of nums30d1 here, but the
                            // slot 0 total of nums30d930 is not raised.
                            nums30d1[0]++;
                            nums30d930[agetemp + 1]++;
                        }
                    }
                }
                StringBuilder strContent1 = new StringBuilder();
                string temptable = "MedicalRecord";
                // When toothtype is "1", the CAR (tooth) subqueries read from tempmedical, which
                // CreateTempMedicalTable prepares. Other subqueries still read medicalrecord.
                if (toothtype == "1")
                {
                    CreateTempMedicalTable(thisMedicalid, lastMedicalid, toothtype);
                    temptable = "tempmedical";
                }

                // Single quotes are doubled because the IDs are pasted into SQL string literals.
                string thisId = thisMedicalid == null ? null : thisMedicalid.Replace("'", "''");
                string lastId = lastMedicalid == null ? null : lastMedicalid.Replace("'", "''");
                // Placeholders: {0}, {2} and {3} take the age and location filter for alias c, and
                // {1} takes it for alias a. newtype "1" emits two fewer constant columns, which
                // shifts every later column left by 2 and matches the 33 versus 35 columns in
                // BuildSHB0to6TD. abs(sum(cond)) counts matching rows, because Access stores true
                // as -1.
                string sqlTpl = "select (select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 {0}), "
                                + (newtype == "1" ? "0," : "0, 0, 0,")
                                + " 0, 0, (select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' {0}), "
                                + " abs(sum(a.AGEWE='下')), abs(sum(a.MALNU='发育迟缓')), abs(sum(a.MALNU='消瘦')), abs(sum(a.HEWE = '中上')), abs(sum(a.HEWE = '上'))," +
                                                "(select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 and c.LIS is not null {0})," +
                                                "(select count(c.pid) from medicalrecord c left join (select * from medicalrecord b where b.medicalid='" + lastId + "') b on c.pid = b.pid where c.medicalid = '" + thisId + "' and c.LIS = 2 and (b.LIS <> 2 or b.LIS is null) {0})," +
                                                "(select count(c.pid) from medicalrecord c, medicalrecord b where c.medicalid = '" + thisId + "' and b.medicalid='" + lastId + "' and c.LIS = 2 and b.LIS = 2 and c.pid = b.pid {0})," +
                                                "(select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.RICKETS is not null and c.RICKETS<>'-1' and c.height > 0 and c.weight > 0 {2} ), abs(sum(a.RICKETS = 'Ⅰ')), abs(sum(a.RICKETS = 'Ⅱ'))+abs(sum(a.RICKETS = 'Ⅲ')), abs(sum(a.RICKETS = 'Ⅲ')), abs(sum(a.RICKETS = '恢复期')), " + 
                                                "(select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 and c.HEMATIN > 0 {0}), abs(sum(a.REHEMATIN = '轻度')), abs(sum(a.REHEMATIN = '中度')), abs(sum(a.REHEMATIN = '重度')), "
                                                + "(select count(pid) from " + temptable + " c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 and c.CAR1 >= 0 {0})," +
                                                "(select abs(sum(a.CAR1 > 0)) from " + temptable + " a where a.medicalid='" + thisId + "' {1} and a.weight > 0 and a.height > 0)," +
                                                "(select count(c.pid) from " + temptable + " c, medicalrecord b where c.medicalid = '" + thisId + "' and b.medicalid='" + lastId + "' and c.pid = b.pid and c.height > 0 and c.weight > 0 and b.height > 0 and b.weight > 0 and c.CAR3 > 0 and b.car<>'' and c.car<>'' {0}), " +
                                                "(select count(c.pid) from " + temptable + " c, medicalrecord b where c.medicalid = '" + thisId + "' and b.medicalid='" + lastId + "' and c.pid = b.pid and c.height > 0 and c.weight > 0 and b.height > 0 and b.weight > 0 and b.car<>'' and c.car<>'' {0}), " +
                                                " (select abs(sum(a.CAR2 > 0))  from " + temptable + " a where a.medicalid='" + thisId + "' {1} and a.weight > 0 and a.height > 0), (select sum(a.CAR1)  from " + temptable + " a where a.medicalid='" + thisId + "' {1} and a.weight > 0 and a.height > 0), (select sum(a.CAR2) from " + temptable + " a where a.medicalid='" + thisId + "' {1} and a.weight > 0 and a.height > 0)," +
                                                "(select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 and c.REEYE is not null {3}), " +
                                                "(select count(pid) from medicalrecord c where c.medicalid = '" + thisId + "' and c.height > 0 and c.weight > 0 and  ((c.EYECHECK<>1 and c.EYECHECK<>-1) or (c.EYECHECK is null and c.REEYE='低常')) {3}), abs(sum(a.EYECHECK = 3  or (a.EYECHECK>=10 and a.EYECHECK<=16) or a.EYECHECK=20)), abs(sum(a.EYECORRECT = 1)) "
                                                + " from MedicalRecord a where a.medicalid='" + thisId + "' {1} and a.weight > 0 and a.height > 0 ";
                string errInfo;
                OleDbDataReader dr = null;
                int[] totalJoin = new int[8];
                try
                {
                    // One query per age row, i = 1 to 7. Row i covers ages from i-1 up to but not
                    // including i, so i = 3 gives age >= 2 and age < 3.
                    for (int i = 1; i < 8; i++)
                    {
                        string sql;
                        // The last row has no upper bound, so it collects every age of 6 or more.
                        if (i == 7)
                        {
                            sql = string.Format(sqlTpl, new object[]
                            {
                                " and c.age >= " + (i - 1) + locationStrR
								," and a.age >= " + (i - 1) + locationStrC
								," and c.age >= " + (i - 1) + locationStrR
								," and c.age >= " + (i - 1) + locationStrR
                            });
                        }
                        else
                        {
                            sql = string.Format(
                            sqlTpl, new string[]
                            {
                                " and c.age >= "+(i - 1)+" and c.age < " + i + locationStrR
								," and a.age >= "+(i - 1)+" and a.age < " + i + locationStrC
								," and c.age >= "+(i - 1)+" and c.age < " + i + locationStrR
								," and c.age >= "+(i - 1)+" and c.age < " + i + locationStrR
                            });
                        }
                        // Always 0 here, so the column that adds d930 in BuildSHB0to6TD keeps the
                        // query's value.
                        int d9301d = 0;
                        dr = AccessSQL.ExecuteReader(sql, out errInfo);
                        // A null reader is turned into an exception, so the catch below returns
                        // "".
                        if (dr == null)
                        {
                            throw new Exception(errInfo);
                        }
                        if (dr != null && dr.Read())
                        {
                            // The positional arguments map nums30d1 to totalJoin, nums30d930 to
                            // totalJoinCheck, and the local totalJoin to nums. BuildSHB0to6TD
                            // writes each row's minimum into that local array.
                            BuildSHB0to6TD(strContent1, dr, i, year, nums30d1, nums30d930, totalJoin, newtype,d9301d);
                        }
                        // The reader is closed each iteration before the next query opens a new
                        // one.
                        if (dr != null && !dr.IsClosed)
                        {
                            dr.Close();
                            dr = null;
                        }
                    }
                    // Three fixed keys follow the row pairs. The last pair closes the object with
                    // "}", and the opening "{" is added on return.
                    strContent1.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
                    strContent1.Append("\"yyyymm\":\"" + year + "\",");
                    strContent1.Append("\"hjfl00\":\"" + (location == "1" ? "本市" : (location == "2" ? "外地" : "全园"))+ "\"}");
                    // Every double quote is escaped as \", so the result can sit inside another
                    // quoted string. The leading "{" is added after escaping.
                    return "{" + strContent1.ToString().Replace("\"", "\\\"");
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad year, a parse error or a SQL error, produces an
                    // empty string.
                    return "";
                }
                finally
                {
                    // Closes a reader left open when an exception interrupts the loop.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                        dr = null;
                    }
                }
            }
        }
        /// <summary>
        /// Appends one report row to strContent1 as "key":"value", pairs, one per query column. A
        /// column is skipped when SHBFormat.streb_jtetbj gives no key for that column and row.
        /// rowindex runs from 1 to 7 and also indexes the three count arrays.
        /// </summary>
        public static void BuildSHB0to6TD(StringBuilder strContent1, OleDbDataReader dr, int rowindex, string year, int[] totalJoin, int[] totalJoinCheck, int[] nums, string newtype,int d930)
        {
            // newtype "1" has two fewer constant columns in the query, hence 33 columns instead of
            // 35.
            int col = newtype == "1"?33 : 35;
            for (int i = 0; i <col; i++)
            {
                string num = "0";
                // These column ranges are written as "-" for the given rows: older rows (rowindex
                // 4 and up) and younger rows (1 to 4). Row 4 falls in both ranges.
                if ((newtype == "1" && ((rowindex>=4 && (i>= 13 && i<= 17)) || (rowindex <= 4 && rowindex>0 && (i >= 29 && i <= 32))))
                    || (newtype != "1" && ((rowindex >= 4 && (i >= 15 && i <= 19)) || (rowindex <= 4 && rowindex > 0 && (i >= 31 && i <= 34)))))
                {
                    num = "-";
                }
                else if ((newtype == "1" && i == 1) || (newtype != "1" && (i == 1 || i==2)))
                {
                    // ex shifts the source columns left by 2 for newtype "1", to match the shorter
                    // query.
                    int ex = newtype == "1"?-2:0;
                    int xttemp;
                    // A "-" value is read as 0. Any other non-numeric text, including an empty
                    // string, makes int.Parse throw, and HealthSHBReport0to6 then returns "".
                    int leftint = int.Parse(dr[12 + ex].ToString() == "-"?"0":dr[12 + ex].ToString());
                    int rightint = int.Parse(dr[20 + ex].ToString() == "-"?"0":dr[20 + ex].ToString());
                    if (rowindex >= 1)
                    {
                        int[] arrayint = new int[] { };
                        if (rowindex == 3 || rowindex == 4 || rowindex == 2 || rowindex == 1)
                        {
                            arrayint = new int[] { leftint, rightint };
                        }
                        else
                        {
                            arrayint = new int[] { leftint, rightint};
                        }
                        // Bubble sort on the two values, so arrayint[0] is their minimum. For
                        // example, left 10 and right 7 give 7.
                        for (int b = 0; b < arrayint.Length - 1; b++)
                        {
                            for (int j = 0; j < arrayint.Length - 1 - b; j++)
                            {
                                if (arrayint[j] > arrayint[j + 1])
                                {
                                    xttemp = arrayint[j];
                                    arrayint[j] = arrayint[j + 1];
                                    arrayint[j + 1] = xttemp;
                                }
                            }
                        }
                        num = arrayint[0].ToString();
                        // The minimum is also stored per row in nums, the caller's local totalJoin
                        // array.
                        nums[rowindex] = arrayint[0];
                    }
                    else
                    {
                        num = dr[i].ToString();
                    }
                }
                else if ((newtype == "1" && i == 2) || (newtype != "1" && i == 4))
                {
                    // Columns 2 and 3 (4 and 5 when newtype is not "1") come from the count arrays
                    // filled by the XPath passes, not from the query.
                    num = totalJoin[rowindex].ToString();
                }
                else if ((newtype == "1" && i == 3) || (newtype != "1" && i == 5))
                {
                    num = totalJoinCheck[rowindex].ToString();
                }
                else
                {
                    num = (dr[i].ToString().Length == 0 || dr[i].ToString() =="0") ? "0" : dr[i].ToString();
                }
                // Adds d930 to this column. The column lies outside every "-" range, so num is
                // numeric here.
                if ((newtype == "1" && i == 4) || (newtype != "1" && i == 6))
                {
                    num=(int.Parse(num)+d930).ToString();
                }
                // The key comes from a table indexed by column and zero-based row; columns whose
                // key is empty are left out of the output.
                if (SHBFormat.streb_jtetbj[i, rowindex-1] != "")
                {
                    strContent1.Append("\"" + SHBFormat.streb_jtetbj[i, rowindex-1] + "\":\"" + num + "\",");
                }
            }
        }
    }
}
