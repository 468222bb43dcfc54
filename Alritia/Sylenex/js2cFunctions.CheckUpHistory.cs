/*
 * Handles the health-check and physical-test history records. Each record lives in two places: as
 * FO nodes in XML documents cached in DomDataBase.instance().domDB, and as rows in OleDb tables
 * reached through AccessSQL. The code picks a year's main record, rebuilds report layouts from
 * ReportConfig, writes indicator values into the record tables, keeps each record's CLASS child
 * list in step, renames classes, deletes member rows, finds a record of the other kind near a
 * given date and copies CAR values forward. The XML documents are loaded lazily, and most methods
 * return strings built with Sp separators or "1"/"0" flags. Callers reset CLASS children first
 * with InitHisClass or CreateHisClass, and SetSelectClass then marks the classes that were
 * actually saved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Collections;
using System.Xml;
using System.Data.OleDb;

namespace Alritia.Sylenex
{
    //C#类
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 获取体检档案信息
        /// </summary>
        /// <param name="strYear"></param>
        /// <returns></returns>
        public static string GetMainMedicalId(string strYear)
        {
            // The MedicalHis document is loaded on first use; every later lookup here reads the
            // cached instance.
            if (DomDataBase.instance().domDB["MedicalHis"] == null)
                LoadXmlDom("MedicalHis");
            // July 30 of the requested year is the cutoff date. The main record must fall strictly
            // before it.
            string strExamDate = strYear + "-07-30";
            string strID = "";
            string minDate = "";
            XmlDocument objXmldoc = (XmlDocument)(DomDataBase.instance().domDB["MedicalHis"]);
            // XPath translate strips the dashes so the dates compare as numbers. For example,
            // 2020-06-15 becomes 20200615 and is tested against 20200730.
            XmlNodeList objXmlnodelist = objXmldoc.SelectNodes("//FO[contains(@DAY,'" + strYear + "') and translate(@DAY,'-','')< translate('" + strExamDate + "','-','')]");
            // When no record of that year falls before the cutoff, the whole answer is delegated
            // to GetRecordByYear.
            if (objXmlnodelist.Count == 0)
                return GetRecordByYear("MedicalHis", strYear, "");

            StringBuilder sbHis = new StringBuilder("[");

            // Re-queries every record whose DAY contains the year, including those after the
            // cutoff. All of them are listed, but only earlier ones can become the main ID.
            objXmlnodelist = objXmldoc.SelectNodes("//FO[contains(@DAY,'" + strYear + "')]");
            for (int i = 0; i < objXmlnodelist.Count; i++)
            {
                String sDay = objXmlnodelist[i].Attributes["DAY"].Value;
                sbHis.Append("['" + objXmlnodelist[i].Attributes["NA"].Value + "','" + objXmlnodelist[i].Attributes["ID"].Value + "'],");
                // DAY strings are compared as text, which orders correctly only for zero-padded
                // yyyy-MM-dd values.
                if (minDate == "" || sDay.CompareTo(strExamDate) < 0)
                {
                    if (objXmlnodelist.Count == 0 && sDay.CompareTo(minDate) > 0)
                    {
                        strID = objXmlnodelist[i].Attributes["ID"].Value;
                        minDate = sDay;
                    }
                    else
                    {
                        // Keeps the latest DAY still before the cutoff. With records dated
                        // 2020-03-01, 2020-06-15 and 2020-09-01, strID ends as the ID of the 06-15
                        // record and the 09-01 record is only listed.
                        if (sDay.CompareTo(minDate) > 0 && sDay.CompareTo(strExamDate) < 0)
                        {
                            strID = objXmlnodelist[i].Attributes["ID"].Value;
                            minDate = sDay;
                        }
                    }
                }
            }
            // Drops the trailing comma and returns the ['NA','ID'] list, then Sp.s1, then the
            // chosen ID.
            if (sbHis.Length > 1)
                return sbHis.Remove(sbHis.Length - 1, 1).Append("]").ToString() + Sp.s1 + strID;
            else
                return sbHis.Append("]").ToString() + Sp.s1;
        }

        /// <summary>
        /// 获取当前档案保存的报告分类
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetRecordClass(string id)
        {
            bool type = id.StartsWith("Mh");//体检报告还是体质报告

            Hashtable htClass = new Hashtable();
            StringBuilder sbSQL = new StringBuilder("");

            // Each entry from GetRecordClasses holds the class ID at index 0 and the name at index
            // 1. The output reverses this into ['name','id'] pairs.
            string[][] classes = GetRecordClasses(id, 0);

            for (int i = 0; i < classes.Length; i++)
            {
                sbSQL.Append("['" + classes[i][1] + "','" + classes[i][0] + "'],");
            }
            // An empty class list yields "[]". Otherwise the trailing comma is removed before
            // wrapping in brackets.
            if (classes.Length == 0)
                return "[]";
            else
                sbSQL.Remove(sbSQL.Length - 1, 1);
            return "[" + sbSQL.ToString() + "]";
        }

        /// <summary>
        /// 保存报告单
        /// </summary>
        /// <param name="strReportName"></param>
        /// <param name="strSave"></param>
        /// <returns></returns>
        public static string SaveReport(string strReportName, string strSave)
        {
            string s = "0";
            // strSave is split on Sp.s3. Index 0 is the report ID, index 1 its name, and every
            // later entry is the ID of an ME node in ReportConfig to copy in.
            string[] strSaveInfos = strSave.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            // The report document named by strReportName must already be in domDB, because this
            // method does not load it. An unknown report ID returns "0" before anything changes.
            XmlNode reportNode = ((XmlDocument)DomDataBase.instance().domDB[strReportName]).SelectSingleNode("//FO[@ID='" + strSaveInfos[0] + "']");
            if (reportNode == null) return "0";
            // The old children are kept so that any exception inside the try can put the report
            // back as it was.
            string oldInnerXml = reportNode.InnerXml;
            try
            {
                //清空报告单的所有菜单节点
                reportNode.InnerXml = "";

                //为报告样式节点生成相应的子节点
                int localIndex = 4;
                // INDEX numbering starts at 4 and runs on across all copied nodes. Entries 0 and 1
                // are the ID and name, so copying starts at entry 2.
                for (int i = 2; i < strSaveInfos.Length; i++)
                {
                    //读取相应节点
                    if (DomDataBase.instance().domDB["ReportConfig"] == null) LoadXmlDom("ReportConfig");
                    // ReportConfig is loaded lazily inside the loop. A missing ME ID makes the
                    // import below throw, which triggers the restore.
                    XmlNode configNode = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//ME[@ID='" + strSaveInfos[i] + "']");
                    // ImportNode makes a deep copy owned by the report document, so the
                    // ReportConfig source stays untouched and the copy can be appended here.
                    XmlNode node = ((XmlDocument)DomDataBase.instance().domDB[strReportName]).ImportNode(configNode, true);
                    if (node.HasChildNodes)
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            // Children with a COMPARE attribute get no INDEX and do not advance
                            // the counter. For example, three children with the second marked
                            // COMPARE are numbered 4 and 5, and a following childless node gets 6.
                            if (node.ChildNodes[j].Attributes["COMPARE"] == null)
                            {
                                SetAttribute(node.ChildNodes[j], "INDEX", localIndex.ToString());
                                localIndex++;
                            }
                        }
                    }
                    else
                    {
                        // A node with no children is itself the indexed item, under the same
                        // COMPARE rule.
                        if (node.Attributes["COMPARE"] == null)
                        {
                            SetAttribute(node, "INDEX", localIndex.ToString());
                            localIndex++;
                        }
                    }
                    reportNode.AppendChild(node);
                }

                // ID and NA are rewritten after the rebuild, then the document is saved. Only a
                // successful save returns "1".
                SetAttribute(reportNode, "ID", strSaveInfos[0]);
                SetAttribute(reportNode, "NA", strSaveInfos[1]);

                //保存指标
                DomDataBase.instance().Save(strReportName);
                s = "1";
            }
            catch (Exception ex)
            {
                // Puts back the previous children and reports "0". Attributes already rewritten
                // are not reverted here.
                reportNode.InnerXml = oldInnerXml;
                s = "0";
            }
            return s;
        }

        /// <summary>
        /// 删除体检指标
        /// </summary>
        /// <param name="fNo">体检还是体质</param>
        /// <param name="Recordid">记录ID</param>
        /// <param name="strMembers">成员名单，分隔符分隔</param>
        public static void delMedicalPhysicalMember(string fNo, string Recordid, String strMembers)
        {
            String strResult = "";
            // Escaping runs before the separator is replaced, so the quotes added around each
            // member are not doubled. For example, a + Sp.s3 + b becomes 'a','b'.
            String newstrMembers = "'" + EscapeSqlLiteral(strMembers).Replace(Sp.s3, "','") + "'";
            // fNo "5_2" targets MedicalRecord keyed by Medicalid, and any other value targets
            // PhysicalRecord keyed by Physicalid. The result text from ExecuteNonQuery is not
            // passed back.
            AccessSQL.ExecuteNonQuery("delete  from " + (fNo == "5_2" ? "MedicalRecord" : "PhysicalRecord") + " where " + (fNo == "5_2" ? "Medicalid" : "Physicalid") + "='" + EscapeSqlLiteral(Recordid) + "' and pid in(" + newstrMembers + ")", out strResult);
        }

        /// <summary>
        /// 创建报告分类不重复的节点
        /// </summary>
        /// <param name="xnHis"></param>
        /// <param name="arrClasses"></param>
        public static void CreateHisClass(XmlNode xnHis, string[][] arrClasses)
        {
            // Adds CLASS children only for IDs not already present, so repeated calls or duplicate
            // IDs in arrClasses create no extra nodes. New nodes start with SELECT "false".
            for (int i = 0; i < arrClasses.Length; i++)
            {
                // Each row of arrClasses is read as [ID, name].
                if (xnHis.SelectSingleNode("CLASS[@ID='" + arrClasses[i][0] + "']") == null)
                {
                    XmlNode xn = xnHis.OwnerDocument.CreateElement("CLASS");
                    SetAttribute(xn, "ID", arrClasses[i][0]);
                    SetAttribute(xn, "NA", arrClasses[i][1]);
                    SetAttribute(xn, "SELECT", "false");
                    xnHis.AppendChild(xn);
                }
            }
        }

        /// <summary>
        /// Turns every KI child into an equivalent CLASS node and sets SELECT "false" on all other
        /// children, so no class stays selected before a save marks the current ones.
        /// </summary>
        public static void InitHisClass(XmlNode xnHis)
        {
            XmlNodeList xl = xnHis.ChildNodes;
            for (int i = 0; i < xl.Count; i++)
            {
                if (xl[i].Name == "KI")
                {
                    XmlNode xn = xnHis.OwnerDocument.CreateElement("CLASS");
                    SetAttribute(xn, "ID", xl[i].Attributes["ID"].Value);
                    SetAttribute(xn, "NA", xl[i].Attributes["NA"].Value);
                    SetAttribute(xn, "SELECT", "false");
                    // ReplaceChild keeps the new node at the same position, so the child count and
                    // the index loop stay aligned while the list is changed.
                    xnHis.ReplaceChild(xn, xl[i]);
                }
                else
                {
                    SetAttribute(xl[i], "SELECT", "false");
                }
            }
        }

        /// <summary>
        /// Marks a class as checked under a history node. It creates the CLASS node if needed,
        /// first from a KI child of the same node and then from the global Class document. An ID
        /// found nowhere is ignored.
        /// </summary>
        public static void SetSelectClass(XmlNode xnHis, string classid)
        {
            XmlNode xn = xnHis.SelectSingleNode("CLASS[@ID='" + classid + "']");
            if (xn == null)
            {
                xn = xnHis.SelectSingleNode("KI[@ID='" + classid + "']");
                if (xn == null)
                {
                    // The Class document must already be loaded, because this lookup does not load
                    // it. SaveMedicalPhysicalInfo ensures that before calling.
                    xn = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + classid + "']");
                    if (xn == null)
                        return;
                }
                XmlNode xnClass = xnHis.OwnerDocument.CreateElement("CLASS");
                SetAttribute(xnClass, "ID", xn.Attributes["ID"].Value);
                SetAttribute(xnClass, "NA", xn.Attributes["NA"].Value);
                SetAttribute(xnClass, "SELECT", "checked");
                // A KI found under xnHis is replaced in place. One taken from the Class document
                // belongs to another document, so the new CLASS is appended instead.
                if (xn.OwnerDocument.Equals(xnHis.OwnerDocument))
                    xnHis.ReplaceChild(xnClass, xn);
                else
                    xnHis.AppendChild(xnClass);
            }
            else
            {
                SetAttribute(xn, "SELECT", "checked");
            }
        }
        /// <summary>
        /// 保存体检指标值
        /// </summary>
        /// <param name="MedicalHis">体检类型，"MedicalHis":体检指标，"PhysicalHis":体制指标</param>
        /// <param name="MedicalRecord"></param>
        /// <param name="strSave">保存信息，由三段组成，第一段为基本信息，第二段为字段名称，第三段为指标名称和值</param>
        /// <param name="Attributes">字段名称</param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public static string SaveMedicalPhysicalInfo(string MedicalHis, string MedicalRecord, string strSave, string Attributes, string isNew)
        {
            // Double quotes are removed from the whole payload before any splitting.
            strSave = strSave.Replace("\"", "");
            string temp = strSave;
            // The code reads these Sp.s1 segments: 0 record ID, 1 name, 2 date (yyyy-MM-dd), 3 the
            // class data, and 4 an optional JB value.
            string[] strSaves = temp.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            // Column list: ID column, pid, pname, bday, age, sex, bid, bname, then every
            // Sp.s3-separated name in Attributes, then NO and LOCATION. Its length is therefore 10
            // plus the number of custom columns, and every value array below must follow this
            // order.
            string[] strAttributes = (MedicalRecord == "MedicalRecord" ? ("Medicalid" + Sp.s3 + "pid" + Sp.s3 + "pname" + Sp.s3 + "bday" + Sp.s3 + "age"
                    + Sp.s3 + "sex" + Sp.s3 + "bid" + Sp.s3 + "bname" + Sp.s3 + Attributes + Sp.s3 + "NO" + Sp.s3 + "LOCATION") :
                    ("Physicalid" + Sp.s3 + "pid" + Sp.s3 + "pname" + Sp.s3 + "bday" + Sp.s3 + "age"
                    + Sp.s3 + "sex" + Sp.s3 + "bid" + Sp.s3 + "bname" + Sp.s3 + Attributes + Sp.s3 + "NO" + Sp.s3 + "LOCATION")).Split(new string[] { Sp.s3 }, StringSplitOptions.None);

            //首先以第一个数据的体检号生成体检记录
            XmlNode MedicalNode = ((XmlDocument)DomDataBase.instance().domDB[MedicalHis]).SelectSingleNode("//FO[@ID='" + strSaves[0] + "']");
            if (MedicalNode == null) return "0";
            SetAttribute(MedicalNode, "NA", strSaves[1]);
            SetAttribute(MedicalNode, "DAY", strSaves[2]);
            // The record's name and date are written to the in-memory node before the try. A later
            // failure returns "0" without reverting them.
            DateTime physicalDate = Convert.ToDateTime(strSaves[2]);
            bool MedicalPhysical = false;//是否是体检，false：是
            int nMonth = physicalDate.Month;
            // A record dated January through July sets MedicalPhysical to true. For example,
            // 2021-03-15 gives true and 2021-09-01 gives false.
            if (nMonth >= 1 && nMonth <= 7)
            {
                MedicalPhysical = true;
            }
            if (strSaves.Length > 4 && !string.IsNullOrEmpty(strSaves[4]))
                SetAttribute(MedicalNode, "JB", strSaves[4]);
            string physicaldate = strSaves[2];
            XmlNode classNode = null;
            XmlNode classNode2 = null;
            OleDbConnection selectCommand2conn = new OleDbConnection(AccessSQL.GetConnection());
            OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection());
            try
            {
                // Only health-check saves touch the FatRecord document. They keep a yearly FO
                // named "Fr" plus the year, and one hidden FO under FatManageNodeId.
                if (MedicalHis == "MedicalHis")
                {
                    if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                        ReloadXml("MedicalStandard", 0);
                    if (DomDataBase.instance().domDB["FatRecord"] == null)
                        LoadXmlDom("FatRecord");
                    if (DomDataBase.instance().domDB["Class"] == null)
                        LoadXmlDom("Class");
                    string Y = strSaves[2].Split('-')[0];
                    String sFatRecordNodeId = "Fr" + Y;
                    // The year node is matched with contains, so any FO whose ID includes, for
                    // example, Fr2021 is reused. A new node is created under FK only when none
                    // matches.
                    classNode = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[contains(@ID, '" + sFatRecordNodeId + "')]");
                    if (classNode == null)
                    {
                        classNode = CreateNewNode("FatRecord", "FO", sFatRecordNodeId, Y + "监测记录");
                        ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FK").AppendChild(classNode);
                    }
                    // Substring(5,2) reads the month from a yyyy-MM-dd date. The year node's DAY
                    // is set when it has none, or when this record's month is before September;
                    // for example, "2021-03-15" gives 3 and updates it.
                    if (classNode.Attributes["DAY"] == null || int.Parse(MedicalNode.Attributes["DAY"].Value.Substring(5, 2)) < 9)
                    {
                        SetAttribute(classNode, "DAY", MedicalNode.Attributes["DAY"].Value);
                    }
                    // The hidden FatManageNodeId node always takes the date of the latest save.
                    classNode2 = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FO[@ID='" + FatManageNodeId + "']");
                    if (classNode2 == null)
                    {
                        classNode2 = CreateNewNode("FatRecord", "FO", FatManageNodeId, " ");
                        ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//FK").AppendChild(classNode2);
                        SetAttribute(classNode2, "HIDE", "1");
                    }
                    SetAttribute(classNode2, "DAY", strSaves[2]);
                }
                // The HasNO result is passed unchanged to every insert below.
                bool newRecord = HasNO(MedicalRecord);
                //DOM保存体检报告大类
                if (isNew == "1")
                {
                    // For a new record, every KI in the Class document becomes a CLASS child of
                    // the record.
                    if (DomDataBase.instance().domDB["Class"] == null) LoadXmlDom("Class");
                    XmlNodeList objXmlnodelist = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI");
                    String[][] sClassInfos = new String[objXmlnodelist.Count][];
                    for (int i = 0; i < objXmlnodelist.Count; i++)
                    {
                        sClassInfos[i] = new string[2];
                        sClassInfos[i][0] = objXmlnodelist[i].Attributes["ID"].Value; ;
                        sClassInfos[i][1] = objXmlnodelist[i].Attributes["NA"].Value;
                    }
                    CreateHisClass(MedicalNode, sClassInfos);
                }
                else
                {
                    // An existing record without children gets its classes from GetRecordClasses.
                    // One that has children has them reset to unselected.
                    if (MedicalNode.ChildNodes.Count == 0)
                    {
                        String[][] sClasses = GetRecordClasses(strSaves[0], 0);
                        CreateHisClass(MedicalNode, sClasses);
                    }
                    else
                    {
                        InitHisClass(MedicalNode);
                    }
                }

                // Segment 3 is split on Sp.s6 into one chunk per class. Each chunk is split on
                // Sp.s2 into rows, and each row on Sp.s3 into fields.
                string[] allResult = strSaves[3].Split(new string[] { Sp.s6 }, StringSplitOptions.None);
                if (DomDataBase.instance().domDB["Class"] == null) LoadXmlDom("Class");

                String lastRecordId = GetLastDateByDate(strSaves[2]);


                // One open connection is shared by every select, insert and update in the loop
                // through the same command object.
                conn.Open();
                OleDbCommand command = conn.CreateCommand();//执行语句

                StringBuilder sbClassId = new StringBuilder();
                //每个大类信息
                for (int i = 0; i < allResult.Length; i++)
                {
                    string strClassSave = allResult[i];
                    string[] strAlls = strClassSave.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
                    // The first row must start with the class ID followed by Sp.s3. Without that
                    // separator, Substring throws and the whole save returns "0".
                    string strClassId = strAlls[0].Substring(0, strAlls[0].IndexOf(Sp.s3));

                    XmlNode classNodeAll = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + strClassId + "']");

                    // A chunk holding only the class ID (plus its separator) and no rows asks for
                    // default rows for every FO indicator of that class. An unknown class is
                    // skipped without being marked selected.
                    if (strAlls[0].Length <= strClassId.Length + 1 && strAlls.Length == 1)//仅数据中仅有标志元素，创建相应报告子菜单
                    {
                        if (classNodeAll == null) continue;
                        //1、先创建所有标准的指标
                        XmlNodeList objXmlnodelist = classNodeAll.SelectNodes("FO");
                        for (int intI = 0; intI < objXmlnodelist.Count; intI++)
                        {
                            String sResultID = objXmlnodelist[intI].Attributes["ID"].Value;
                            string resultName = objXmlnodelist[intI].Attributes["NA"].Value;
                            string resultStandard = objXmlnodelist[intI].Attributes["BDAY"].Value;

                            //2月29日生日处理
                            string[] arrDay = resultStandard.Split('-');
                            // Birthdays of Feb 29 and Apr 31 are moved to the 28th and 30th, and
                            // the corrected value is written back into the in-memory Class node.
                            if (arrDay[1] == "02" || arrDay[1] == "2")
                            {
                                if (arrDay[2] == "29")
                                {
                                    resultStandard = arrDay[0] + "-" + arrDay[1] + "-28";
                                    objXmlnodelist[intI].Attributes["BDAY"].Value = resultStandard;
                                }
                            }
                            if (arrDay[1] == "04" || arrDay[1] == "4")
                            {
                                if (arrDay[2] == "31")
                                {
                                    resultStandard = arrDay[0] + "-" + arrDay[1] + "-30";
                                    objXmlnodelist[intI].Attributes["BDAY"].Value = resultStandard;
                                }
                            }

                            // The age is computed from the birthday at the record date. An empty
                            // result skips the indicator.
                            string strDate = Function.GetAgeFromDate(resultStandard, strSaves[2]);
                            if (strDate == "") continue;

                            string no = objXmlnodelist[intI].Attributes["NO"].Value;
                            string location = objXmlnodelist[intI].Attributes["LOCATION"].Value;
                            String minHEST = "";
                            String maxHEST = "";
                            // HEST defaults apply only to January–July records: 0.8 for ages from
                            // 4 up to but not including 5, and 1.0 for 5 and over. For example,
                            // age 4.5 on a March record gives 0.8, and the same age on an October
                            // record leaves both values empty.
                            if (double.Parse(strDate) >= 4.0 && double.Parse(strDate) < 5 && MedicalPhysical != false)
                            {
                                minHEST = "0.8";
                                maxHEST = "0.8";
                            }
                            else if (double.Parse(strDate) >= 5 && MedicalPhysical != false)
                            {
                                minHEST = "1.0";
                                maxHEST = "1.0";
                            }
                            else
                            {
                                minHEST = "";
                                maxHEST = "";
                            }
                            // Physical records skip anyone under 3.
                            if (MedicalRecord == "PhysicalRecord" && double.Parse(strDate) < 3) continue;//3岁以下不列为体质测试

                            string sex = objXmlnodelist[intI].Attributes["SEX"].Value;
                            //先创建所有体检记录
                            if (SelectMedicalPhysical(ref command, MedicalRecord, strSaves[0], sResultID) == 0 && isNew == "1")//该指标不存在
                            {
                                // Default rows are inserted only when SelectMedicalPhysical finds
                                // none for this record and indicator, and only when isNew is "1".
                                if (MedicalRecord == "MedicalRecord")
                                {
                                    // When SelectLatestCar returns an empty value, a fixed zero
                                    // string is stored for the CAR column.
                                    string car = SelectLatestCar(sResultID);
                                    //期望值
                                    InsertMedicalPhysical(ref command, MedicalRecord, strAttributes,
                                        new string[]{
                                             strSaves[0],            /* 0:体检编号*/
                                             sResultID,               /* 1:指标编号*/
                                             resultName,             /* 2:指标名称*/
                                             resultStandard,              /* 3:生日*/
                                             strDate,                                  /* 4:年龄*/
                                             sex,                                 /* 5:性别*/
                                             strClassId,                /* 6:分类编号*/
                                             classNodeAll.Attributes["NA"].Value,  /* 7:分类名称*/
                                             "",                     /* 8:数值1*/
                                             "",       //9:排序号
                                             minHEST,                /* 10:Hest */
                                             maxHEST,                /*11: Hest  */
                                             "",                /* 12:数值1其它信息，如（-）  */
                                             "" ,               /* 13:数值2其它信息，如（-） */
                                             MedicalPhysical?"0":"",               /* 14:数值3 */
                                             "",               /* 15:数值3其它信息，如（-）*/
                                              MedicalPhysical?"1":"",               /* 16:数值4 */
                                             "",               /* 17:数值4其它信息，如（-）*/
                                             "",               /* 18:数值5信息，如（-）*/
                                             "",               /* 19:数值5*/
                                             "0",               /* 20:数值6*/
                                            "0",               /*21:创建人*/
                                            "0",               /* 22:操作*/
                                            MedicalPhysical?"（-）":"",               /* 23:A信息，如（-）*/
                                            MedicalPhysical?"（-）":"",               /*24:B信息，如（-）*/
                                            MedicalPhysical?"（-）":"",               /*25:C信息，如（-）*/
                                            MedicalPhysical?"（-）":"",               /*26:D信息，如（-）*/
                                            MedicalPhysical?"（-）":"",               /*27:E信息，如（-）*/
                                            "",               /*28:预留信息，如（-）*/
                                            "",              /* 29:预留数值*/
                                             System.Convert.ToDouble(strDate)>=HestAge?"2":"1",               /* 30:脂肪是否偏低1，不低，2=偏低*/
                                            "",               /* 31:有无其它空字段 自动写入KeyNote中*/
                                              "",               /* 32:单位*/
                                            physicaldate,        /* 33:创建日期*/
                                             "",//  34报告备注    SubjectName
                                            car==""?"00000000000000000000":car,//  35最新car    SubjectName
                                            no,
                                            location

                                         },newRecord);
                                }
                                else
                                {
                                    // Physical default rows carry only identity, class and date
                                    // fields, with the date placed in slot 19.
                                    InsertMedicalPhysical(ref command, MedicalRecord, strAttributes,
                                        new string[]{
                                             strSaves[0],            /* 0:记录编号*/
                                             sResultID,               /* 1:指标编号*/
                                             resultName,             /* 2:指标名称*/
                                             resultStandard,              /* 3:生日*/
                                             strDate,                                  /* 4:岁数*/
                                             sex,                                 /* 5:性别*/
                                             strClassId,                /* 6:分类编号*/
                                             classNodeAll.Attributes["NA"].Value,  /* 7:分类名称*/
                                             "",                     /* 8:数值1*/
                                             "",       //9:数值1为类型的排序位置
                                             "",                /* 10:最低Hest，KeyNote*/
                                             "",                /* 11:最高Hest，KeyNote*/
                                             "",                /* 12:数值1其它信息，如（-）*/
                                             "" ,               /* 13:数值2其它信息，如（-）*/
                                             "",               /* 14:数值3*/
                                             "",               /* 15:数值3其它信息，如（-）*/
                                              "",               /* 16:数值4 */
                                             "",               /* 17:数值4其它信息，如（-）*/
                                             "",               /* 18:数值5信息，如（-）*/
                                             physicaldate,               /* 19:创建日期*/
                                            "",               /* 20:其它无固定格式数值，KeyNote自动添加*/
                                            no               /* 21:显示顺序*/

                                         },newRecord);
                                }

                            }
                        }
                    }
                    else
                    {
                        // Each class with submitted rows is collected for the SaveMedicalClass or
                        // SavePhysicalClass call after the loop.
                        sbClassId.Append(strClassId + ",");
                        //先保存所有保存项，再获取所有标准指标用于检查数据有效性
                        for (int j = 0; j < strAlls.Length; j++)
                        {

                            try
                            {
                                String sHest = "2";
                                //报告文本内容
                                string[] strTexts = strAlls[j].Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                                // For non-physical rows with empty fields 17 and 18, the last
                                // field (index 32 in a 33-field row, otherwise index 31) is
                                // cleared before copying.
                                if (MedicalRecord != "PhysicalRecord" && strTexts[17] == "" && strTexts[18] == "")
                                {
                                    if (strTexts.Length == 33)
                                    {
                                        strTexts[32] = "";
                                    }
                                    else
                                    {
                                        strTexts[31] = "";
                                    }
                                }
                                int textIndex;
                                // The first row begins with the class ID, so its indicator ID sits
                                // at index 1. Later rows start at index 0.
                                if (j == 0)//如果第一行是组名
                                    textIndex = 1;
                                else
                                    textIndex = 0;
                                // A row without an indicator ID is skipped.
                                if (strTexts[textIndex] == "") continue;
                                string[] result = new string[strAttributes.Length];

                                // Birthday, NO and LOCATION come from the class configuration when
                                // the indicator is listed there. Otherwise those slots stay null.
                                if (classNodeAll != null)
                                {
                                    XmlNode node = classNodeAll.SelectSingleNode("FO[@ID='" + strTexts[textIndex] + "']");
                                    if (node != null)
                                    {
                                        result[3] = node.Attributes["BDAY"].Value;
                                        result[strAttributes.Length - 2] = node.Attributes["NO"].Value;
                                        result[strAttributes.Length - 1] = node.Attributes["LOCATION"].Value;
                                    }
                                }
                                result[0] = strSaves[0];
                                result[1] = strTexts[textIndex];
                                result[2] = strTexts[textIndex + 1];
                                // Age is read from offset 3 and sex from offset 2, so the
                                // submitted row carries sex before age.
                                result[4] = strTexts[textIndex + 3];
                                result[5] = strTexts[textIndex + 2];
                                result[6] = strClassId;
                                // A class name kept on the record's CLASS node, for example one
                                // renamed through SubmitRecordClassName, takes priority over the
                                // configuration name.
                                XmlNode hisClassNode = MedicalNode.SelectSingleNode("CLASS[@ID='" + strClassId + "']");
                                if (hisClassNode != null)
                                    result[7] = hisClassNode.Attributes["NA"].Value;
                                else
                                    result[7] = classNodeAll != null ? classNodeAll.Attributes["NA"].Value : null;
                                // Copies exactly the custom columns, which are all slots from 8 up
                                // to the last two. Any column named HEST also sets the value
                                // passed to CheckFatness, which otherwise is "2".
                                for (int intNo = 0; intNo < strAttributes.Length - 10; intNo++)
                                {
                                    try
                                    {
                                        result[8 + intNo] = strTexts[textIndex + intNo + 4];
                                        if (strAttributes[8 + intNo] == "HEST")
                                            sHest = result[8 + intNo];
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }
                                //不管原来是否有记录，只要从哪家读计算并更新到当前体检号下和
                                if (SelectMedicalPhysical(ref command, MedicalRecord, strSaves[0], strTexts[textIndex]) == 0)
                                    InsertMedicalPhysical(ref command, MedicalRecord, strAttributes, result, newRecord);
                                else
                                    UpdateMedicalPhysical(ref command, MedicalRecord, strAttributes, result, false);
                                // An existing row for this record and indicator is updated,
                                // otherwise a new one is inserted. Health-check rows are also
                                // passed to CheckFatness with the hidden FatRecord node.
                                if (MedicalRecord == "MedicalRecord")
                                {
                                    CheckFatness(result[1], strSaves[0], classNode2, strClassId, new string[] { strTexts[textIndex], strTexts[textIndex + 1],
                                            result[7],result[8],result[9],result[4],result[5],result[3]},
                                            physicaldate, sHest);
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    // Each processed class is marked as checked under the record, after its rows
                    // are written. Per-row exceptions are swallowed, so a bad row does not stop
                    // the rest.
                    SetSelectClass(MedicalNode, strClassId);
                }
                // Closing here and again in finally is harmless, because closing an already closed
                // OleDbConnection does nothing.
                conn.Close();

                if (sbClassId.Length > 0)
                    sbClassId.Remove(sbClassId.Length - 1, 1);


                // FatRecord is saved only for health-check saves. The collected class IDs go to
                // the class-table routine that matches the record kind.
                if (MedicalHis == "MedicalHis")
                {
                    DomDataBase.instance().Save("FatRecord");
                    if (sbClassId.Length > 0)
                        SaveMedicalClass(strSaves[0], sbClassId.ToString().Split(new char[] { ',' }), strAttributes);
                }
                else
                {
                    if (sbClassId.Length > 0)
                        SavePhysicalClass(strSaves[0], sbClassId.ToString().Split(new char[] { ',' }), strAttributes);
                }
                // The history document is saved last, so the CLASS selection changes made above
                // are persisted together with the record attributes.
                DomDataBase.instance().Save(MedicalHis);
                return "1";
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handler is logged and reported as "0".
                Function.writeLog("SaveMedicalPhysicalInfo", ex.ToString(), "Exception");
                return "0";
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

        }

        public static string SelectSourceData(String historyid)
        {
            if (DomDataBase.instance().domDB["MedicalHis"] == null) LoadXmlDom("MedicalHis");
            if (DomDataBase.instance().domDB["PhysicalHis"] == null) LoadXmlDom("PhysicalHis");
            String mp = "";
            String pm = "";
            String mname = "";
            // An ID not starting with "Mh" is looked up in PhysicalHis and matched against
            // MedicalHis, and the reverse for "Mh" IDs. mname names the kind being searched for.
            if (!historyid.StartsWith("Mh"))
            {
                mp = "MedicalHis";
                pm = "PhysicalHis";
                mname = "体检";
            }
            else
            {
                mp = "PhysicalHis";
                pm = "MedicalHis";
                mname = "体质测试";
            }

            // The given record must exist in its document, because a missing node makes the DAY
            // read throw.
            XmlNode xnMedical = ((XmlDocument)DomDataBase.instance().domDB[pm]).SelectSingleNode("//FO[@ID='" + historyid + "']");
            String strExamDate = xnMedical.Attributes["DAY"].Value;
            String yearStr = strExamDate.Split('-')[0];
            // The search window reaches 60 days on each side of the record date, computed by
            // Function.AddDays.
            String sFiveMonthBefore = Function.AddDays(strExamDate, -60);
            String sFiveMonthAfter = Function.AddDays(strExamDate, 60);
            // Dates are compared as dash-free numbers, for example 2021-05-10 as 20210510.
            // SelectSingleNode returns the first FO in document order inside the window, not
            // necessarily the closest one.
            var xnOldMedical = ((XmlDocument)DomDataBase.instance().domDB[mp]).SelectSingleNode("//FO[translate(@DAY,'-','')>=" + sFiveMonthBefore.Replace("-", "") + " and translate(@DAY,'-','')<=" + sFiveMonthAfter.Replace("-", "") + "]");
            if (xnOldMedical == null)
                return "没有该时间段的" + mname + "记录！";

            string historicalData = xnOldMedical.Attributes["DAY"].Value;
            // When Function.DateDiff reports more than 30 days, a warning is added. The found
            // record's ID follows Sp.s4 so the caller can split it off.
            int nDays = Function.DateDiff(DateTime.Parse(strExamDate), DateTime.Parse(historicalData));
            return "最近的" + mname + "记录时间为：" + historicalData + "," + (nDays > 30 ? "比当前记录时间早30天，导入该数据可能会造成数据的不精确，" : "") + "是否确定导入？" + Sp.s4 +
                xnOldMedical.Attributes["ID"].Value;
        }

        #region 保存报告分类名称

        public static string SubmitRecordClassName(string recordid, string classid, string classname)
        {
            // "Mh" IDs map to MedicalHis and the Medicalrecord table; all others map to the
            // Physical equivalents. The history document must already be loaded.
            string tablename = recordid.StartsWith("Mh") ? "Medical" : "Physical";
            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB[tablename + "His"]).SelectSingleNode("//FO[@ID = '" + recordid + "']");
            // The XML name is changed only if the class exists under the record. The table update
            // below runs either way.
            XmlNode xnClass = xn.SelectSingleNode("CLASS[@ID='" + classid + "']");
            if (xnClass != null)
            {
                xnClass.Attributes["NA"].Value = classname;
            }
            DomDataBase.instance().Save(tablename + "His");
            // Returns whatever result text ExecuteNonQuery produced for the bname update.
            string strResult;
            //语句加到队列中
            AccessSQL.ExecuteNonQuery("update " + tablename + "record set bname='" + EscapeSqlLiteral(classname) + "' where " + tablename + "id='" + EscapeSqlLiteral(recordid) + "' and bid='" + EscapeSqlLiteral(classid) + "'", out strResult);
            return strResult;
        }
        #endregion

        /// <summary>
        /// Copies CAR values from an earlier health-check record into this record's rows that have
        /// no CAR yet, matching rows by pid.
        /// </summary>
        public static void SyncClassCAR(string recordid)//立即同步当前类别的最新CAR
        {
            String objHis = "MedicalHis";
            if (DomDataBase.instance().domDB[objHis] == null) LoadXmlDom(objHis);
            if (DomDataBase.instance().domDB["Class"] == null) LoadXmlDom("Class");

            var xn = ((XmlDocument)DomDataBase.instance().domDB[objHis]).SelectSingleNode("//FO[@ID = '" + recordid + "']");
            // An unknown record ID falls back to today's date for choosing the period.
            DateTime exam = DateTime.Now;
            if (xn != null)
                exam = Convert.ToDateTime(xn.Attributes["DAY"].Value);

            int month = exam.Month;
            string[] date = new string[2];
            // A January–July date looks up the previous year's 0901–1231 range; for example,
            // 2021-03-10 gives 20200901 and 20201231.
            if (month >= 1 && month <= 7)
            {
                date = new string[] { (exam.Year - 1).ToString() + "0901", (exam.Year - 1).ToString() + "1231" };
            }
            else
            {
                // Any later month uses the same year's 0230 and 0730 strings; for example,
                // 2021-10-05 gives 20210230 and 20210730.
                date = new string[] { exam.Year.ToString() + "0230", exam.Year.ToString() + "0730" };
            }

            string lastRecordid = GetLastRecord(date, objHis);
            // Only rows whose car is null are filled, so CAR values already stored are never
            // overwritten.
            string strSQL = "update   MedicalRecord b,(select car,pid from MedicalRecord where  Medicalid='"
                + EscapeSqlLiteral(lastRecordid) + "') c set b.car= c.car where b.pid=c.pid and b.Medicalid='" + EscapeSqlLiteral(recordid) + "' and b.car is null";
            string strResult = "";
            AccessSQL.ExecuteNonQuery(strSQL, out strResult);
            if (strResult != "")
                Function.writeLog("SyncClassCAR", strResult, "Exception");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; for
            // example, a'b becomes a''b. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
