/*
 * Supplies the data behind the medical and physical record screens. It turns XML standard nodes
 * into threshold and label arrays for grading a value, lists the classes of a record year from a
 * cached XML history or from the record table, builds a delimited report string for one class, and
 * writes records into an Excel copy of a template. A record id starting with "Mh" selects the
 * medical tables and documents; any other id selects the physical ones. XML documents are cached
 * by name in DomDataBase.instance().domDB and loaded on demand before they are queried.
 * MedicalReport and setMedicalPhysicalExcel both fill LAHEIGHT and LAWEIGHT from a previous record
 * id found through GetTimeSpan and GetLastRecord.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Data.Odbc;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {

        private static string ToXPathLiteral(string value)
        {
            // A null value becomes the empty literal ''.
            value = value ?? "";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Accepts a name only if it is non-empty and contains none of [ ] . ! `, so it can sit
        /// between the square brackets of a[...] without ending or splitting the column reference.
        /// For example, HEIGHT passes and a.b fails.
        /// </summary>
        private static bool IsBracketColumnName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(new char[] { '[', ']', '.', '!', '`' }) < 0;
        }
        /// <summary>
        /// Grades a value against a threshold list: arrValue[i] is paired with label
        /// arrEvaluate[i], and arrEvaluate needs at least as many entries as arrValue. The
        /// direction of the list decides whether the first threshold at or above the value wins, or
        /// the first one at or below it. Threshold parsing uses double.Parse, so a non-empty,
        /// non-numeric threshold throws.
        /// </summary>
        public static string SetEvaluation2(string value, string[] arrValue, string[] arrEvaluate)
        {
            // Returns an empty grade, not null, when either array is missing or the value is
            // empty.
            if (arrValue == null || value == "" || arrEvaluate == null)
            {
                return "";
            }
            else
            {
                double intValue = Function.DoubleParse(value);

                // The direction is read from the first threshold and the last one. When
                // arrValue[0] is empty, arrValue[1] stands in as the first threshold, so lists
                // with a blank leading slot still work.
                if (double.Parse(arrValue[0] == ""? arrValue[1]:arrValue[0]) < double.Parse(arrValue[arrValue.Length - 1]))
                {//...{2,3}...{正常}
                    // Ascending example: thresholds {"2","3"} with labels {"a","b","c"}. A value
                    // of 2 gives "a", 2.5 gives "b", and 4 passes both thresholds and falls
                    // through to "c".
                    for (int i = 0; i < arrValue.Length; i++)
                    {
                        // Empty thresholds are skipped rather than removed, so the index i still
                        // pairs each threshold with its own label.
                        if (arrValue[i] != "" && intValue <= double.Parse(arrValue[i]))
                        {
                            return arrEvaluate[i];
                        }
                    }
                    return arrEvaluate[arrEvaluate.Length - 1];
                }
                else if (arrValue.Length == 1 ||double.Parse(arrValue[0] == "" ? arrValue[1] : arrValue[0]) > double.Parse(arrValue[arrValue.Length - 1]))
                {//..{3,2}...{过低,正常}
                    // Descending example: thresholds {"3","2"} with labels {"a","b","c"}. A value
                    // of 3.5 gives "a", 2.5 gives "b", and 1 falls through to "c".
                    for (int i = 0; i < arrValue.Length; i++)
                    {
                        if (arrValue[i] != "" && intValue >= double.Parse(arrValue[i]))
                        {
                            return arrEvaluate[i];
                        }
                    }
                    return arrEvaluate[arrEvaluate.Length - 1];
                }
                else
                {
                    // Reached when the first and last thresholds are equal and the list has more
                    // than one entry.
                    return "";
                }
            }
        }

        /// <summary>
        /// Collects the attributes EVA0 to EVA5 that exist on the node, in index order, and returns
        /// them as an array. Missing attributes are dropped, so a position in the result does not
        /// tell which EVAn it came from.
        /// </summary>
        public static string[] GetEvaluates(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }

            const int numEvaluate = 6;
            string strEvaluate = "";

            for (int i = 0; i < numEvaluate; i++)
            {
                if (xnSelNode.Attributes["EVA" + i.ToString()] != null)
                {
                    strEvaluate += xnSelNode.Attributes["EVA" + i.ToString()].Value + ",";
                }
            }

            // With no EVA attributes at all, the empty string splits into one empty element. A
            // value that contains a comma splits into several elements.
            return strEvaluate.TrimEnd(new char[] { ',' }).Split(',');
        }


        /// <summary>
        /// Does the same as GetEvaluates for the attributes LEV0 to LEV5. Missing ones are dropped,
        /// so the result can be shorter than six.
        /// </summary>
        public static string[] GetLevels(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }

            const int numLevel = 6;
            string strEvaluate = "";

            for (int i = 0; i < numLevel; i++)
            {
                if (xnSelNode.Attributes["LEV" + i.ToString()] != null)
                {
                    strEvaluate += xnSelNode.Attributes["LEV" + i.ToString()].Value + ",";
                }
            }

            return strEvaluate.TrimEnd(new char[] { ',' }).Split(',');
        }

        /// <summary>
        /// Builds labels in a fixed order from named attributes: EVA1, EVA0, a middle part, EVA,
        /// EVA3. Every attribute named here must exist on the node, because .Value is read straight
        /// from the indexer.
        /// </summary>
        public static string[] GetarrEvaluate(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }

            string strEvaluate = "";
            // When isSixpj is set, the middle part is the two literal labels 中- and 中+, which
            // gives six labels. Otherwise the middle part is EVA2, which gives five.
            if (isSixpj)
            {
                strEvaluate = xnSelNode.Attributes["EVA1"].Value + "," + xnSelNode.Attributes["EVA0"].Value +
                    ",中-,中+,"+
                    xnSelNode.Attributes["EVA"].Value + "," + xnSelNode.Attributes["EVA3"].Value;
            }
            else
            {
                strEvaluate = xnSelNode.Attributes["EVA1"].Value + "," + xnSelNode.Attributes["EVA0"].Value +
                    "," + xnSelNode.Attributes["EVA2"].Value + "," +
                    xnSelNode.Attributes["EVA"].Value + "," + xnSelNode.Attributes["EVA3"].Value;
            }
           

            return strEvaluate.Split(',');
        }

        /// <summary>
        /// Builds thresholds in a fixed order from LEV1, LEV0, LEV, LEV2, LEV4. When isSixpj is
        /// set, SD is inserted after LEV0, giving six values instead of five. The count then
        /// matches GetarrEvaluate for the same flag. Every attribute used must exist on the node.
        /// </summary>
        public static string[] GetarrLevel(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }
            string strEvaluate = "";
            if (isSixpj)
            {
                strEvaluate = xnSelNode.Attributes["LEV1"].Value + "," + xnSelNode.Attributes["LEV0"].Value +
                    "," + xnSelNode.Attributes["SD"].Value + "," + xnSelNode.Attributes["LEV"].Value + "," +
                    xnSelNode.Attributes["LEV2"].Value + "," + xnSelNode.Attributes["LEV4"].Value;
            }
            else
            {
                strEvaluate = xnSelNode.Attributes["LEV1"].Value + "," + xnSelNode.Attributes["LEV0"].Value +
                    "," + xnSelNode.Attributes["LEV"].Value + "," +
                    xnSelNode.Attributes["LEV2"].Value + "," + xnSelNode.Attributes["LEV4"].Value;
            }


            return strEvaluate.Split(',');
        }

        /// <summary>
        /// Unlike GetLevels, this keeps positions: a missing LEVn leaves an empty slot, and
        /// SetEvaluation2 skips empty slots without shifting labels. For example, LEV0=10 and
        /// LEV2=20 with the rest missing build "10,,20,,,," and return {"10","","20"}.
        /// </summary>
        public static string[] GetPhyAGESTLevels(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }

            const int numLevel = 6;
            string strEvaluate = "";


            for (int i = 0; i < numLevel; i++)
            {
                if (xnSelNode.Attributes["LEV" + i.ToString()] == null)
                {
                    strEvaluate += ",";
                }
                else
                {
                    strEvaluate += xnSelNode.Attributes["LEV" + i.ToString()].Value + ",";
                }
            }

            // TrimEnd removes all trailing commas, so missing or empty values at the end are
            // dropped rather than kept as empty slots.
            return strEvaluate.TrimEnd(new char[] { ',' }).Split(',');
        }

        /// <summary>
        /// Returns the six labels EVA0 to EVA5, putting the literal "1" in place of any missing
        /// attribute, so the positions stay aligned with GetPhyAGESTLevels. The result has six
        /// entries when every present value is non-empty and contains no comma.
        /// </summary>
        public static string[] GetPhyAGESTvaluates(XmlNode xnSelNode)
        {
            if (xnSelNode == null)
            {
                return null;
            }

            const int numEvaluate = 6;
            string strEvaluate = "";

            for (int i = 0; i < numEvaluate; i++)
            {
                if (xnSelNode.Attributes["EVA" + i.ToString()] == null)
                {
                    strEvaluate += "1,";
                }
                else
                {
                    strEvaluate += xnSelNode.Attributes["EVA" + i.ToString()].Value + ",";
                }
            }

            return strEvaluate.TrimEnd(',').Split(',');
        }

        /// <summary>
        /// Lists the classes of a record year as {id, name} pairs. If the cached history document
        /// has CLASS children under the FO element with this id, those are returned in document
        /// order. Otherwise the classes are read from the record table, with duplicates removed,
        /// and ordered by the first character of the name.
        /// </summary>
        public static string[][] GetRecordClasses(string thisYearid, int showUnknown)
        {
            string recordtbl = thisYearid.StartsWith("Mh") ? "MedicalRecord" : "PhysicalRecord";
            string tablename = thisYearid.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
            // Loads the history document into the cache only when it is not there yet; later calls
            // reuse it.
            if (DomDataBase.instance().domDB[tablename] == null)
            {
                LoadXmlDom(tablename);
            }

            // A non-empty XML result is returned as is, with no Ubunknown filtering and no
            // grouping.
            XmlNodeList xnodelist = ((XmlDocument)DomDataBase.instance().domDB[tablename]).SelectNodes("//FO[@ID=" + ToXPathLiteral(thisYearid) + "]/CLASS");
            if (xnodelist.Count != 0)
            {
                string[][] xmlClasslist = new string[xnodelist.Count][];
                for (int i = 0; i < xnodelist.Count; i++)
                {
                    xmlClasslist[i] = new string[2];
                    xmlClasslist[i][1] = xnodelist[i].Attributes["NA"].Value;
                    xmlClasslist[i][0] = xnodelist[i].Attributes["ID"].Value;
                }

                return xmlClasslist;
            }
            
			
            // Six buckets fix the output order: names starting with 婴, then any other name
            // (including an empty one), then 小, 中, 大 and 托. Within a bucket, rows keep the order
            // the reader returns them.
            ArrayList[] arrClass = new ArrayList[6] { new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList() };
            // Keys are the name and the id joined by Sp.s1, so one class appears once even when
            // the reader returns it on many rows. Each value is the class name.
            Dictionary<string, string> cNames = new Dictionary<string, string>();
            OleDbDataReader reader = null;
            try
            {
                // Reader column 0 holds the class id and column 1 holds the class name.
                reader = GetClassFromMP(recordtbl, thisYearid);
                
                while (reader.Read())
                {
                    string classTemp = reader[1].ToString() + Sp.s1 + reader[0].ToString(); //bname+sp+bid
                    //classTemp为用于排序的字符串，cNames以此为KEY，以班级原名称为值

                    if (cNames.ContainsKey(classTemp)) continue; //包含此班级，则跳过此循环
                    // With showUnknown equal to 0, rows whose class id is Ubunknown are left out.
                    // Any other value keeps them.
                    if(showUnknown == 0 && reader[0].ToString() == "Ubunknown")continue;//不显示bname为未知的班级,跳过此循环

                    cNames.Add(classTemp, reader[1].ToString());

                    string headName = "";
                    // An empty name leaves headName empty, which sends the class to the default
                    // bucket.
                    if (reader[1].ToString() != "") headName = reader[1].ToString().Substring(0, 1);
                    switch (headName)
                    {
                        case "婴":
                            arrClass[0].Add(classTemp);
                            break;
                        case "小":
                            arrClass[2].Add(classTemp);
                            break;
                        case "中":
                            arrClass[3].Add(classTemp);
                            break;
                        case "大":
                            arrClass[4].Add(classTemp);
                            break;
                        case "托":
                            arrClass[5].Add(classTemp);
                            break;
                        default:
                            arrClass[1].Add(classTemp);
                            break;
                    }
                }
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            } 
            
            //classlist=[['婴幼班','02'],['大班','03'],[],[],[],[]]
            string[][] classlist = new string[cNames.Count][];
            int n = 0;
            // Every key added to cNames goes into exactly one bucket, so n ends at cNames.Count
            // and fills the array. For example, rows (02, 大班) and (03, 小班) give
            // {{"03","小班"},{"02","大班"}}, because the 小 bucket comes before the 大 bucket.
            for (int i = 0; i < 6; i++)
            {
                foreach (string strEle in arrClass[i])
                {
                    classlist[n] = new string[2];
                    // Splitting the key on Sp.s1 puts the id at index 1, because the key was built
                    // as the name, then Sp.s1, then the id.
                    string[] strclassTemp = strEle.ToString().Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                    classlist[n][0] = strclassTemp[1];//bid
                    classlist[n][1] = cNames[strEle].ToString();//bname
                    n++;
                }
            }

            return classlist;
        }

        /// <summary>
        /// Turns the class list into a script-style array literal such as [['大班','02']]; for no
        /// classes it returns []. showUnknown must be an integer string, because int.Parse throws
        /// on anything else.
        /// </summary>
        public static string GetClassArray(string thisYearid, string showUnknown)
        {
            StringBuilder classArray = new StringBuilder("[");
            string[][] rClasses = GetRecordClasses(thisYearid, int.Parse(showUnknown));
            for (int i = 0; i < rClasses.Length; i++)
            {
                // Ubunknown is left out here even when showUnknown asked GetRecordClasses to keep
                // it, and even for classes that came from the XML.
                if (rClasses[i][0] == "Ubunknown") continue;
                classArray.Append("['" + rClasses[i][1] + "','" + rClasses[i][0] + "'],");
            }

            // Nothing is removed when no class was appended, so an empty list yields "[]".
            if (classArray.Length > 1)
            {
                // Drops the trailing comma before the closing bracket.
                classArray.Remove(classArray.Length - 1, 1);
            }
            classArray.Append("]");

            return classArray.ToString();
        }

        /// <summary>
        /// Deletes every row of the medical or physical record table whose year id column equals
        /// recordid. Nothing is returned, and the error text from ExecuteNonQuery is not read.
        /// </summary>
        public static void DelRecord(string recordid)
        {
            string strTable = recordid.StartsWith("Mh") ? "medicalrecord" : "physicalrecord";
            string strWhere = recordid.StartsWith("Mh") ? "medicalid" : "physicalid";
            string strError;
            // Single quotes are doubled so the id stays inside its SQL string literal.
            string sql = "delete from " + strTable + " where " + strWhere + " = '" + recordid.Replace("'", "''") + "'";
            AccessSQL.ExecuteNonQuery(sql, out strError);
        }

        /// <summary>
        /// For each class of a medical year, reads its records and runs MedicalEvaluate on each row
        /// against the previous record id. It returns "" when the year is not in MedicalHis and "1"
        /// once all classes are processed.
        /// </summary>
        public static string SaveMedicalClass(string thisYearid, string[] arrClass, string[] arrAttributes)
        {
            // The Class, MedicalStandard and MedicalHis documents are made available before use.
            // MedicalStandard is loaded through ReloadXml, not LoadXmlDom.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }

            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }

            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }

            XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(thisYearid) + "]");
            if (xnTemp == null)
            {
                return "";
            }

            // DAY must start with a numeric year followed by '-', because the year part is parsed
            // with int.Parse. The split parts are then passed to GetTimeSpan to find the previous
            // record id.
            string lastRecordday = xnTemp.Attributes["DAY"].Value;

            string[] arrDate = lastRecordday.Split(new char[] { '-' });

            string lastYear = (int.Parse(arrDate[0]) - 1).ToString();
            
            string[] arrTSBegin = GetTimeSpan("1", "1", arrDate);
            
            string lastRecordid = GetLastRecord(arrTSBegin, "MedicalHis");

            OleDbDataReader reader = null;
            try
            {
                for (int i = 0; i < arrClass.Length; i++)
                {
                    // The Ubunknown class is never processed.
                    if (arrClass[i] == "Ubunknown") continue;

                    reader = SelectMedicalPhysical("MedicalRecord", thisYearid, arrClass[i], arrAttributes);
                    while (reader != null && reader.Read())
                    {
                        // A fresh 29-slot array is created for each row and passed by ref to
                        // MedicalEvaluate.
                        string[] arrItem = new string[29];
                        double ctempValue;
                        string ctemp = double.TryParse(reader[4].ToString(), out ctempValue) ? ctempValue.ToString("F2") : "";
                        string hbtemp = reader[5].ToString();
                        MedicalEvaluate(ref arrItem, reader, lastRecordid);
                    }
                    // Each class's reader is closed before the next one is opened. The finally
                    // block closes the last reader if an exception stops the loop.
                    if (reader != null) reader.Close();
                }
            }           
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return "1";
        }

        /// <summary>
        /// Returns an ORDER BY list in which every column is prefixed with tablename. "1" orders by
        /// the number only; "0" and any other value also order by whether sex is 男, then by
        /// birthday and age.
        /// </summary>
        public static string GetOrderString(string ordertype, string tablename)
        {
            string orderby;
            switch (ordertype)
            {
                case "0":
                    orderby = " {0}[no] asc,{0}sex='男' asc,{0}bday asc ,{0}age desc";
                    break;
                case "1":
                    orderby = "{0}[NO] asc";
                    break;
                default:
                    orderby = " {0}[no] asc,{0}sex='男' asc,{0}bday asc ,{0}age desc";
                    break;
            }

            // For example, ("1", "a.") returns "a.[NO] asc" and ("0", "a.") returns " a.[no]
            // asc,a.sex='男' asc,a.bday asc ,a.age desc".
            return string.Format(orderby, tablename);
        }

        /// <summary>
        /// Adds to the select list, in place, any of the AGE, SEX, HEIGHT, WEIGHT and AGEWE columns
        /// it does not already contain. MedicalReport reads these by name for FAT, WFAT and MALNU.
        /// The same builder is returned.
        /// </summary>
        public static StringBuilder GetXSlString(StringBuilder strSql)
        {

            string[] arrSqlAttribute = new string[] { "a.[AGE]", "a.[SEX]", "a.[HEIGHT]", "a.[WEIGHT]", "a.[AGEWE]" };

            foreach (string strSqlEle in arrSqlAttribute)
            {
                // The check is a case-sensitive substring search on the text built so far.
                if (strSql.ToString().IndexOf(strSqlEle) < 0)
                {
                    // The trailing comma is left in place for the caller, which appends " pid from
                    // ..." next.
                    strSql.Append(strSqlEle + ",");
                }
            }

            return strSql;
        }

        /// <summary>
        /// Builds the report for one medical class as a string: the class list, then Sp.s2, then a
        /// block holding the date and class name, the column template, and rows whose cells are
        /// joined by Sp.s4 and whose rows are joined by Sp.s6. It returns "" when the year is
        /// unknown, a column name is rejected, or any exception occurs.
        /// </summary>
        public static string MedicalReport(string thisYearid, string classid, string className, string Attributes, string SelectAttribute, string orderType)
        {
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            
            string[] arrAttributesAll = Attributes.Split(new string[] { Sp.s3 }, StringSplitOptions.None);//所有属性
            string[] arrSelectAttribute = SelectAttribute.Split(new string[] { Sp.s3 }, StringSplitOptions.None);//选择属性

            // The column template starts with a 100px ordinal column, and each selected attribute
            // adds an 80px column.
            StringBuilder modelColumn = new StringBuilder("[['100px;','序号'],");//模板列集合
            XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(thisYearid) + "]");
            if (xnTemp == null)
            {
                return "";
            }
            string lastRecordday = xnTemp.Attributes["DAY"].Value;
            string[] arrDate = lastRecordday.Split(new char[] { '-' });
            string lastYear = (int.Parse(arrDate[0]) - 1).ToString();
            string[] arrTSBegin = GetTimeSpan("1", "1", arrDate);            
            string lastRecordid = GetLastRecord(arrTSBegin, "MedicalHis");

            // The report block starts with the check date taken from DAY, followed by Sp.s1.
            StringBuilder stutable = new StringBuilder("体检日期：" + lastRecordday + Sp.s1);

            //rClasses=[[id,name]]
            StringBuilder sClassArray = new StringBuilder("[");
            // A classid of "-1" means no class was chosen: every class except Ubunknown is listed,
            // and the first one becomes the reported class. For any other classid, the class list
            // stays "[]".
            if(classid == "-1")
            {
                string[][] rClasses = GetRecordClasses(thisYearid, 0);
                for (int i = 0; i < rClasses.Length; i++)
                {
                    if (rClasses[i][0] == "Ubunknown") continue;
                    // After the first match, classid is no longer "-1", so only the first listed
                    // class is chosen.
                    if (classid == "-1")
                    {
                        classid = rClasses[i][0];
                        className = rClasses[i][1];
                    }
                    sClassArray.Append("['" + rClasses[i][1] + "','" + rClasses[i][0] + "'],");
                }
            }
            if (sClassArray.Length > 1)
            {
                sClassArray.Remove(sClassArray.Length - 1, 1);
            }
            sClassArray.Append("]");

            stutable.Append(" 班级：" + className);
            StringBuilder sqlQuery = new StringBuilder("select ");
            string[] arrcolumns = new string[arrSelectAttribute.Length];//select的字段集合
            for (int i = 0; i < arrSelectAttribute.Length; i++)
            {
                // Each selected attribute holds a column name, a caption, and a third part that
                // may be empty. All three parts must be present, because index 2 is read below.
                string[] arrASTmp = arrSelectAttribute[i].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
             
                
                // A literal 0 keeps a slot in the select list, so reader column j still matches
                // attribute j. The real value comes later from the previous record.
                if (arrASTmp[0] == "LAHEIGHT" || arrASTmp[0] == "LAWEIGHT")
                {
                    sqlQuery.Append("0,");
                }
                else
                {
                    // A name that fails the check ends the whole report with "" before any SQL is
                    // run.
                    if (!IsBracketColumnName(arrASTmp[0]))
                    {
                        return "";
                    }
                    sqlQuery.Append("a.[" + arrASTmp[0] + "],");
                }
                
                arrcolumns[i] = arrASTmp[0];
                // When the third part is non-empty, it is added to the template entry after the
                // caption.
                modelColumn.Append("['80px','" + arrASTmp[1] + "'" + (arrASTmp[2].Length >0? ",'"+ arrASTmp[2]+"'":"") + "],");
                
            }
            
            modelColumn.Remove(modelColumn.Length - 1, 1).Append("]");

            // The rows are preceded by two ME markers and the column template, each set off by
            // Sp.s1.
            StringBuilder tbody = new StringBuilder(Sp.s1 + "ME" + Sp.s1 + "ME" + Sp.s1 + modelColumn + Sp.s1);

            // The added columns come after the selected ones, so positions 0 to n-1 of the reader
            // stay the selected attributes and the added columns can still be read by name.
            GetXSlString(sqlQuery);
            // The year id and the class id are quoted with their single quotes doubled.
            sqlQuery.Append(" pid from medicalrecord a where a.medicalid='" + (thisYearid ?? "").Replace("'", "''")
                + "' and a.bid = '" + (classid ?? "").Replace("'", "''")
                + "' order by " + GetOrderString(orderType, "a."));

            OleDbDataReader reader = null;
            string strError;
            int i1 = 0;     //学生序号
            // "&nbsp;" is the value shown for cells that have no previous value.
            string inforTemp = "&nbsp;";
            try
            {
                reader = AccessSQL.ExecuteReader(sqlQuery.ToString(), out strError);
                while (reader != null && reader.Read())
                {
                    // Each row starts with a 1-based ordinal.
                    tbody.Append((i1 + 1).ToString() + Sp.s4);
                    for (int j = 0; j < arrSelectAttribute.Length; j++)
                    {                        
                        if (arrcolumns[j] == "LAHEIGHT" || arrcolumns[j] == "LAWEIGHT")
                        {
                            if (lastRecordid.Length > 0)
                            {
                                // Substring(2) drops the LA prefix, so LAHEIGHT reads HEIGHT from
                                // the previous record of the same pid.
                                object objTemp = AccessSQL.ExecuteScalar("select " + arrcolumns[j].Substring(2, arrcolumns[j].Length - 2)
                                    + " from medicalrecord where medicalid = '" + lastRecordid.Replace("'", "''")
                                    + "' and pid='" + reader["pid"].ToString().Replace("'", "''") + "'", out strError);
                                if (objTemp != null && objTemp.ToString().Length > 0)
                                {
                                    inforTemp = objTemp.ToString();
                                }
                                else
                                {
                                    inforTemp = "&nbsp;";
                                }
                            }
                            else
                            {
                                inforTemp = "&nbsp;";
                            }
                        }
                        else if (arrcolumns[j] == "LEYE" || arrcolumns[j] == "REYE")
                        {
                            // A left or right eye value of "1" is shown as "1.0".
                            inforTemp = reader[reader.GetName(j)].ToString();
                            if (inforTemp == "1")
                            {
                                inforTemp = "1.0";
                            }
                        }
                        else if (arrcolumns[j] == "TW")
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                            if (inforTemp != "")
                            {
                                // A whole number gets ".0", so "36" shows as "36.0"; "36.5" is
                                // left as it is.
                                inforTemp = inforTemp.IndexOf(".") > 0 ? inforTemp : inforTemp + ".0";
                            }
                        }
                        else if (arrcolumns[j] == "FAT")
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                            // An empty FAT value is shown as 正常 once both height and weight are
                            // recorded.
                            if (inforTemp == "" && reader["HEIGHT"].ToString() != "" && reader["WEIGHT"].ToString() != "")
                            {
                                inforTemp = "正常";
                            }
                        }
                        else if (arrcolumns[j] == "WFAT")
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                            if (inforTemp == "")
                            {
                                string[] waTemp = GetFatnessEvaluate(reader["AGE"].ToString(), reader["WEIGHT"].ToString(), reader["HEIGHT"].ToString(), reader["SEX"].ToString(), "", "1");
                                // An empty WFAT value is computed by GetFatnessEvaluate. Its
                                // element 1 is used if non-empty, cut at the first '(' when the
                                // bracket is not at position 0, so "X(Y)" gives "X". Otherwise
                                // element 5 is used.
                                inforTemp = waTemp[1] == "" ? waTemp[5] : (waTemp[1].IndexOf('(') <= 0 ? waTemp[1] : waTemp[1].Split(new char[] { '(' })[0]);
                            }
                        }
                        else if (arrcolumns[j] == "REHEMATIN")
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                            if (inforTemp == "（-）")
                            {
                                inforTemp = "正常";
                            }
                        }
                        else if (arrcolumns[j] == "MALNU")
                        {//营养不良可与低体重连用
                            string strTemp = reader[reader.GetName(j)].ToString();
                            // Traced cases: with AGEWE 下, a value of 低体重 stays 低体重, and any other
                            // value v becomes 低、v. With any other AGEWE, the value is shown
                            // unchanged.
                            inforTemp = (reader["AGEWE"].ToString() == "下" ? (strTemp != "低体重" ? "低、" : "低体重") : "")
                                + (strTemp != "低体重" ? strTemp : (reader["AGEWE"].ToString() == "下" ? "" : strTemp));///在年龄下的的低体重才可以与营养不良连用
                        }
                        else if (arrcolumns[j] == "RICKETS")
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                            
                        }
                        else
                        {
                            inforTemp = reader[reader.GetName(j)].ToString();
                        }

                        // Every cell value is passed through GetMedicalValueFromNum with its
                        // column name before it is added.
                        tbody.Append(GetMedicalValueFromNum(arrcolumns[j], inforTemp) + Sp.s4);
                    }
                    // The last Sp.s4 of a row is replaced with the row separator Sp.s6.
                    tbody.Remove(tbody.Length - Sp.s4.Length, Sp.s4.Length).Append(Sp.s6);
                    i1++;
                }
                if (i1 > 0)
                {
                    // The trailing Sp.s6 is removed only when at least one row was written.
                    tbody.Remove(tbody.Length - Sp.s6.Length, Sp.s6.Length);
                }
                stutable.Append(tbody + Sp.s1);
                stutable.Remove(stutable.Length - Sp.s1.Length, Sp.s1.Length);

                // The class list and the report block are joined by Sp.s2.
                return sClassArray.ToString() + Sp.s2 + stutable.ToString();
            }
            catch (System.Exception)
            {
                return "";
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }

        /// <summary>
        /// Fills a copy of the Excel template under Data, then asks where to save it. It returns
        /// setMedicalPhysicalExcel's code when that is not "1", "1" after the file is saved and
        /// opened, "0" if copying or opening fails, and "4" if the dialog is cancelled.
        /// </summary>
        public static string ExportMedicalPhysicalReport(string thisYearid,string attribute, string attributesAll)
        {
            SaveFileDialog saveDlg = new SaveFileDialog();
            string excelName = thisYearid.StartsWith("Mh")? "体检记录.xls": "体质测试记录.xls";
            saveDlg.FileName = excelName;
            saveDlg.Filter = "Excel (*.xls)|*.xls";
            saveDlg.Title = "导出体检记录";
            saveDlg.RestoreDirectory = true;
            saveDlg.AddExtension = true;
            string fileName = "";
            // The template must exist, because File.Copy here is outside any try block.
            string lastRecordPath = Application.StartupPath + "\\Data\\体检记录模板.xls";
            fileName = Application.StartupPath + "\\Data\\" + excelName;
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Copy(lastRecordPath, fileName, true);

            // pid and bname are put in front of the attributes. setMedicalPhysicalExcel needs pid
            // for reader["pid"], and its loop skips the first entry of arrAttributesAll, so pid
            // gets no Excel column. bname gets the caption 班级.
            string[] arrAttribute = (@"pid" + Sp.s3 + @"bname" + Sp.s3 + attribute).Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            string[] arrAttributesAll = (@"pid" + Sp.s2 + Sp.s3 + @"bname" + Sp.s2 + "班级" + Sp.s3 + attributesAll).Split(new string[] { Sp.s3 }, StringSplitOptions.None);

            string isSuccess = setMedicalPhysicalExcel(fileName, thisYearid, arrAttribute, arrAttributesAll);

            if (isSuccess != "1")
            {
                return isSuccess;
            }

            // The dialog is shown only after the workbook is filled. If the user cancels, the
            // filled copy stays under Data.
            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // After the copy, the working file under Data is deleted and the saved file is
                    // opened with openExcel(..., true).
                    File.Copy(fileName, saveDlg.FileName, true);
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    ExportExcel excelreport = new ExportExcel();
                    excelreport.openExcel(saveDlg.FileName, true);
                    return "1";
                }
                catch (Exception)
                {
                    return "0";
                }
            }

            return "4";
            
        }

        /// <summary>
        /// Writes every record of a year into the workbook at path: headers in row 1, one record
        /// per row from row 2. It returns "1" on success, "" when the year is not in the history
        /// document, and "0" after any exception, having first called clearExcel.
        /// </summary>
        public static string setMedicalPhysicalExcel(string path, string thisYearid, string[] arrAttributes, string[] arrAttributesAll)
        {
            ExportExcel excelreport = new ExportExcel();
            OleDbDataReader reader = null;
            try
            {
                string recordtbl = thisYearid.StartsWith("Mh") ? "MedicalRecord" : "physicalrecord";

                string tablename = thisYearid.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
                // The history document is expected to be in the cache already; this method does
                // not load it.
                XmlNode xnTemp = ((XmlDocument)DomDataBase.instance().domDB[tablename]).SelectSingleNode("//FO[@ID=" + ToXPathLiteral(thisYearid) + "]");
                if (xnTemp == null)
                {
                    return "";
                }
                string lastRecordid = "";
                // Previous values for LAHEIGHT and LAWEIGHT are looked up only for medical years;
                // physical years leave those cells empty.
                if (recordtbl == "MedicalRecord")
                {
                    string lastRecordday = xnTemp.Attributes["DAY"].Value;

                    string[] arrDate = lastRecordday.Split(new char[] { '-' });

                    string[] arrTSBegin = GetTimeSpan("1", "1", arrDate);

                    lastRecordid = GetLastRecord(arrTSBegin, "MedicalHis");
                }

                // Records are sorted by class first, then in the same order as GetOrderString type
                // "0".
                reader = SelectMedicalPhysical(recordtbl, thisYearid, arrAttributes, "bid asc,[no] asc, sex='男' asc,bday asc ,age desc");
                
                
                string inforTemp = "";
                int i = 0;

                if (reader != null)
                {
                    excelreport.openExcel(path, false);
                }
                string[] arrHeader = new string[arrAttributes.Length];
                while (reader.Read())
                {
                    
                    // One slot for each attribute except pid. Every entry of arrAttributesAll
                    // after pid that is not skipped below takes a slot, so their number must not
                    // exceed this length or the write throws.
                    string[] arrTemp = new string[arrAttributes.Length - 1];
                    int i1 = 0;
                    for (int i2 = 1; i2 < arrAttributesAll.Length; i2++)
                    {
                        string[] arrEle = arrAttributesAll[i2].Split(new string[] { Sp.s2 }, StringSplitOptions.None);
                        string attrEle = arrEle[0];
                        if (attrEle == "LAHEIGHT" || attrEle == "LAWEIGHT")
                        {
                            if (lastRecordid.Length > 0)
                            {
                                object objTemp = AccessSQL.ExecuteScalar("select " + attrEle.Substring(2, attrEle.Length - 2)
                                    + " from medicalrecord where medicalid = '" + lastRecordid.Replace("'", "''")
                                    + "' and pid='" + reader["pid"].ToString().Replace("'", "''") + "'", out string err);
                                if (objTemp != null && objTemp.ToString().Length > 0)
                                {
                                    inforTemp = objTemp.ToString();
                                }
                                else
                                {
                                    inforTemp = "";
                                }
                            }
                            else
                            {
                                inforTemp = "";
                            }                           
                        }
                        else
                        {
                            // Attributes starting with SHEWE_ or CAR are skipped without taking a
                            // slot.
                            if (attrEle.StartsWith("SHEWE_") || attrEle.StartsWith("CAR"))
                            {
                                continue;
                            }
                            inforTemp = reader[attrEle].ToString();
                        }
                        inforTemp = GetMedicalValueFromNum(attrEle, inforTemp);
                        // The "&nbsp;" placeholder becomes an empty cell in Excel.
                        arrTemp[i1] = inforTemp == "&nbsp;" ? "" : inforTemp;
                        if (i == 0)
                        {
                            // Only the first record builds the headers. Each header is the
                            // caption, preceded by the third part when present and not one of the
                            // two excluded group names, with any "<br />" removed.
                            arrHeader[i1] = ((arrEle.Length > 2 && arrEle[2] != "体格发育测评情况" && arrEle[2] != "身高标准体重" ? arrEle[2] : "") + arrEle[1]).Replace("<br />", "");
                        }
                        i1++;

                    }
                    if (i == 0)
                    {
                        // Headers are written once, so with no records, row 1 keeps the template's
                        // content.
                        excelreport.CreateCell(1, 1, arrHeader);
                    }
                    excelreport.CreateCell(i + 2, 1, arrTemp);
                    i++;
                }
                // SaveBook runs even when no records were read.
                excelreport.SaveBook();

                return "1";
            }
            catch (Exception)
            {
                excelreport.clearExcel();
                return "0";
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }

    }
}
