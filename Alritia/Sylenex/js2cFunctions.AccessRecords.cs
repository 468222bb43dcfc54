/*
 * Reads and writes the Access tables behind meal plans and health records, and manages the
 * in-memory scheme documents. Most SQL is built as text: string values pass through SqlText and
 * are quoted, and numbers pass through SqlNumber. Queries go to AccessSQL, whose message
 * out-parameter is mostly ignored, and readers from the Select methods are handed back to the
 * caller. Scheme editing runs in order: tempScheme is filled by AddtempScheme or by
 * BuildSchemeNode with isAdd "true", then edited by UpdateSchemeHead. SaveTempDom then stores the
 * days in the Scheme table, puts the header back into the Scheme document and drops tempScheme.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Globalization;
namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Text that parses as an invariant-culture number goes into SQL bare and trimmed; anything
        /// else is quoted as text. " 12.5 " gives 12.5, while "1,200" gives '1,200' because the
        /// Float style accepts no group separators.
        /// </summary>
        private static string SqlNumber(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return value.Trim();
            return "'" + SqlText(value) + "'";
        }
        public static int DelPantryXml(string crowdid,string startdate)
        {
            string outstr = "";
            // LIKE with the given prefix removes every pantry row of the crowd whose id starts
            // with it.
            string sql = "delete from pantry where cid='"+SqlText(crowdid)+
                "' and pantryid like '"+SqlText(startdate)+"%'";
            int iret = AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }
        public static int InsertPantryXml(string crowdid,string pantryid, string xml)
        {
            // Replaces rows by the first ten characters of pantryid. A shorter id throws
            // ArgumentOutOfRangeException before anything is deleted.
            DelPantryXml(crowdid, pantryid.Substring(0, 10));
            string outstr = "";
            // When ishandlewritelog is false, the XML is encrypted before storing and the log
            // receives the encrypted form. When it is true, the XML is stored as given and nothing
            // is logged.
            if (ishandlewritelog == false) xml = EncrypXml(xml);
            string sql = "insert into pantry(CID, PANTRYID, XML) values('" 
                + SqlText(crowdid) + "','" + SqlText(pantryid) + "','" + SqlText(xml) + "')";
            if (ishandlewritelog == false)
            {
                Function.writeLog("InsertPantryXml", "1:" + crowdid + "\t2:" + pantryid + "\t3:" + xml + "\t", "sylenex");
            }
                
            int iret= AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }
        public static int DelSchemeXml(string SchemeId)
        {
            string outstr = "";
            string sql = "delete from Scheme where SchemeId = '" + SqlText(SchemeId) + "'";
            int iret = AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }
        /// <returns>是否删除成功</returns>
        public static int DelAllSchemeXml()
        {
            string outstr = "";
            string sql = "delete from Scheme";
            int iret = AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }

        public static int InsertSchemeXml(string SchemeId, string xml)
        {
            // Deleting first keeps one row per SchemeId. Unlike pantry data, scheme XML is always
            // encrypted.
            DelSchemeXml(SchemeId);
            string outstr="";
            xml = EncrypXml(xml);
            string sql = "insert into Scheme( SchemeId, XML) values('"
                + SqlText(SchemeId) + "','" + SqlText(xml) + "')";
            int iret = AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }  

        public static int UpdateSchemeXml(string SchemeId, string xml) 
        {
            string outstr = "";
            xml = EncrypXml(xml);
            // Only updates an existing row; an unknown SchemeId matches nothing and no row is
            // added.
            string sql = "update Scheme set SchemeId = '"+ SqlText(SchemeId)+ "', XML='"+SqlText(xml)+"'"
                + " where SchemeId = '" + SqlText(SchemeId) + "'";
            int iret = AccessSQL.ExecuteNonQuery(sql, out outstr);
            return iret;
        }

        public static OleDbDataReader SelectMedicalPhysical(string tablename, string recordid, string bid, string[] MedicalAttributes)
        {
            // Only the exact name MedicalRecord selects Medicalid; any other table is filtered on
            // Physicalid.
            string str = tablename == "MedicalRecord" ? "Medicalid" : "Physicalid";
            string outstr = "";
            // Access evaluates sex='男' as -1 when true and 0 when false. Ascending order therefore
            // puts those rows first within each [no].
            string sql = "select " + (MedicalAttributes == null ? " * " : Function.Join(MedicalAttributes, ",")) + " from " + tablename
                + " where " + str + "='" + SqlText(recordid) + "' and bid='" + SqlText(bid) + "' ORDER BY [no] asc, sex='男' asc,bday asc ,age desc";
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }
        public static OleDbDataReader SelectMedicalPhysical(string tablename, string recordid, string bid, string[] MedicalAttributes,string order)
        {
            string str = tablename == "MedicalRecord" ? "Medicalid" : "Physicalid";
            string outstr = "";
            // The order text is used verbatim. An empty value leaves ORDER BY with nothing after
            // it.
            string sql = "select " + (MedicalAttributes == null ? " * " : Function.Join(MedicalAttributes, ",")) + " from " + tablename
                + " where " + str + "='" + SqlText(recordid) + "' and bid='" + SqlText(bid) +"' ORDER BY "+order;
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }
        public static OleDbDataReader SelectMedicalPhysical(string tablename, string recordid, string[] MedicalAttributes, string order)
        {
            // This overload compares the table name case-insensitively and brackets each requested
            // column. It falls back to the default ordering when order is null or empty.
            string str = tablename.ToLower() == "medicalrecord" ? "Medicalid" : "Physicalid";
            string outstr = "";
            string attr = MedicalAttributes == null ? " * " : "[" + Function.Join(MedicalAttributes, "],[") + "]";
            if (order == null || order.Length == 0)
                    order = "[no] asc, sex='男' asc,bday asc ,age desc";
            string sql = "select " + attr + " from "
                + tablename + " where " + str + "='" + SqlText(recordid) +"' ORDER BY "+order;
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }

        public static OleDbDataReader GetClassFromMP(string tablename, string recordid)
        {
            string str = tablename == "MedicalRecord" ? "Medicalid" : "Physicalid";
            string outstr = "";
            // Returns one bid, bname row per record, not a distinct list of classes.
            string sql = "select bid,bname from " + tablename + " where " + str + "='" + SqlText(recordid) + "'";
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }

        public static bool HasNO(string tablename)
        {
            bool bhasno = true;
            try
            {
                string outstr;
                // Probes for the [no] column by selecting it. Any text in outstr, or any
                // exception, counts as the column being absent.
                AccessSQL.ExecuteNonQuery("select [no] from "+tablename, out outstr );
                if (outstr.Length > 0) bhasno = false;
               
            }
            catch (System.Exception )
            {
                bhasno = false;
            }
            return bhasno;
        }
        /// <summary>
        /// 插入医学健康数据
        /// </summary>
        /// <param name="com">OleDbCommand</param>
        /// <param name="tablename ">医学健康数据的TableName :MedicalRecord OR PhysicalRecord </param>
        /// <param name="attribute"> 字段名数组</param>
        /// <param name="values"> 对应字段名数组的值</param>
        public static void InsertMedicalPhysical(ref OleDbCommand com, string tablename, string[] Attributes, string[] values, bool hasNO)
        {
            StringBuilder sql = new StringBuilder("insert into " + tablename + "(");
            StringBuilder valueslist = new StringBuilder("values(");
            // Parameters are cleared because all values are written into the statement text. The
            // caller must already have set com's connection, and any transaction.
            com.Parameters.Clear();
            for (int i = 0; i < Attributes.Length; i++)
            {
                // With hasNO false, the no column, matched in any letter case, is left out of both
                // the column list and the value list.
                if ((hasNO  == false )
                    &&( Attributes[i].ToLower()=="no" ))
                    continue;

                sql.Append("[" + Attributes[i] + "],");
                // Attributes and values are matched by index. A null or empty value becomes NULL,
                // listed text columns are quoted, and everything else goes through SqlNumber. For
                // {Medicalid, HEIGHT, REM} with {M1, 101.5, ""}, this gives insert into
                // T([Medicalid],[HEIGHT],[REM])values('M1',101.5,NULL).
                if (values[i] == null || values[i].Length == 0)
                {
                    valueslist.Append("NULL,");
                }
                else if (Attributes[i] == "Medicalid" || Attributes[i] == "pid"
                    || Attributes[i] == "pname" || Attributes[i] == "bday"
                    || Attributes[i] == "sex" || Attributes[i] == "bid"
                    || Attributes[i] == "bname" || Attributes[i] == "LIVER"
                    || Attributes[i] == "SPLEEN" || Attributes[i] == "HEART"
                    || Attributes[i] == "LUNG" || Attributes[i] == "BTT"
                     || Attributes[i] == "SUBFAT" || Attributes[i] == "RICKETS"
                     || Attributes[i] == "REM" || Attributes[i] == "rDay"
                     || Attributes[i] == "CAR" || Attributes[i] == "NO" ||
                     Attributes[i] == "LOCATION" || Attributes[i] == "TWPJ"
                     || Attributes[i] == "Physicalid"
                    )
                {
                    valueslist.Append("'" + SqlText(values[i]) + "',");
                }
                else
                {
                    valueslist.Append(SqlNumber(values[i]) + ",");
                }
            }

            // Drops the trailing comma left on each list before closing it.
            string sqlexecute = sql.Remove(sql.Length - 1, 1) + ")" + valueslist.Remove(valueslist.Length - 1, 1) + ")";
            com.CommandText = sqlexecute.ToString();
            try
            {
                com.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                // Failures are written to the log and not rethrown, so callers get no sign that
                // the row was not stored.
                Function.writeLog("InsertMedicalPhysical", sqlexecute.ToString() + "\r\n" + e.ToString(), "Exception");
            }
        }
        /// <summary>
        /// <para>更新医学健康数据</para>
        /// <para> the 1st  and the 2st  attribute should be Medicalid if the tablename="MedicalRecord",</para>
        /// <para>otherwise the 1st  and the 2st  attribute should be Physicalid </para>
        /// <para>and the 2st  attribute should be pid</para>
        /// </summary>
        /// <param name="com">OleDbCommand</param>
        /// <param name="tablename ">医学健康数据的TableName :MedicalRecord OR PhysicalRecord </param>
        /// <param name="attribute"> 字段名数组</param>
        /// <param name="values"> 对应字段名数组的值</param>
        public static void UpdateMedicalPhysical(ref OleDbCommand com, string tablename, string[] Attributes, string[] values, bool hasNO)
        {
            StringBuilder sql = new StringBuilder("update " + tablename + " set ");
            com.Parameters.Clear();
            // Indexes 0 and 1 name the key columns used in the where clause and are never set.
            for (int i = 2; i < Attributes.Length; i++)//前面两个一定是MedicalID 和pid 更新字段从第二个开始
            {
                if ((hasNO == false) && (Attributes[i].ToLower() == "no"))
                    continue;

                // A null value leaves the column unchanged, while an empty string or the text NULL
                // sets it to NULL. The caller's values array is changed in place to hold "NULL".
                if (values[i] == null) continue;
                if (values[i].Length == 0 || values[i] == "NULL")
                {
                    values[i] = "NULL";
                    sql.Append(" [" + Attributes[i] + "] = " + values[i] + ",");
                }
                else if (Attributes[i] == "Medicalid" || Attributes[i] == "pid"
                     || Attributes[i] == "pname" || Attributes[i] == "bday"
                     || Attributes[i] == "sex" || Attributes[i] == "bid"
                     || Attributes[i] == "bname" || Attributes[i] == "LIVER"
                     || Attributes[i] == "SPLEEN" || Attributes[i] == "HEART"
                     || Attributes[i] == "LUNG"
                     || Attributes[i] == "SUBFAT" || Attributes[i] == "RICKETS"
                     || Attributes[i] == "REM" || Attributes[i] == "rDay"
                     || Attributes[i] == "CAR" || Attributes[i] == "NO" 
                     ||Attributes[i]=="LOCATION" || Attributes[i] == "TWPJ"
                     || Attributes[i] == "Physicalid" || Attributes[i] =="BTT"
                    )
                {
                    sql.Append(" [" + Attributes[i] + "]= '" + SqlText(values[i]) + "',");
                }
                else
                {
                    sql.Append(" [" + Attributes[i] + "]= " + SqlNumber(values[i]) + ",");
                }
            }
            sql.Remove(sql.Length - 1, 1);
            // Key values are quoted as text, and key column names are used without brackets.
            sql.Append(" where " + Attributes[0] + "='" + SqlText(values[0]) + "' and " + Attributes[1] + "= '" + SqlText(values[1]) + "'");
            com.CommandText = sql.ToString();
            try
            {
                com.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                Function.writeLog("InsertMedicalPhysical", sql.ToString() + "\r\n" + e.ToString(), "Exception");
            }
        }
        /// <summary>
        /// <para>判断 在PhysicalRecord 或者 MedicalRecord 中pid是否存在</para> 
        /// </summary>
        /// <param name="com">OleDbCommand</param>
        /// <param name="tablename ">医学健康数据的TableName :MedicalRecord OR PhysicalRecord </param>
        /// <param name="pid  ">pid =map.get("PCOMMUNITY").toString()+map.get("FAILYNO").toString() </param>
        public static int SelectMedicalPhysical(ref OleDbCommand com, string tablename, string Recordid, string pid)
        {
            com.Parameters.Clear();
            string idtype = tablename == "MedicalRecord" ? "Medicalid" : "Physicalid";
            com.CommandText = "select count(1) from "+ tablename+ " where "+ idtype+"='"+SqlText(Recordid)+ "' and  pid='"+SqlText(pid)+"'";
            // count(1) gives the number of rows for this record and person; no result counts as 0.
            object count=com.ExecuteScalar();
            if (count == null) return 0;
            return int.Parse(count.ToString());
        }

        /// <summary>
        /// 根据RecordID 查询得到OleDbDataReader
        /// </summary>
        /// <param name="recordid">Recordid</param>
        /// <returns>OleDbDataReader</returns>
        public static OleDbDataReader SelectMedicalPerson(string recordid,string pid,string pname)
        {
            string outstr = "";
            // An empty or null pname adds no name condition.
            string sql = "select * from MedicalRecord where Medicalid='"+SqlText(recordid)+"' and pid='"+SqlText(pid)+"' "
                +(string.IsNullOrEmpty(pname) ? "" : " and pname='"+ SqlText(pname)+"'" );
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }
        /// <summary>
        /// 根据PhysicalID 查询得到OleDbDataReader
        /// </summary>
        /// <param name="recordid">Physicalid</param>
        /// <returns>OleDbDataReader</returns>
        public static OleDbDataReader SelectPhysicalPerson(string recordid, string pid)
        {
            string outstr = "";
            string sql = "select * from PhysicalRecord where Physicalid='" + SqlText(recordid) + "' and pid='" + SqlText(pid) + "'";
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }
        /// <summary>
        /// 根据recordId和pid删除一个人的Medicalrecord数据
        /// </summary>
        /// <param name="recordid">Recordid</param>
        /// <param name="pid">pid</param>
        public static void DeleteMedicalPerson(string recordid, string pid)
        {
            string outstr = "";
            string sql = "delete  from MedicalRecord where Medicalid='" + SqlText(recordid) + "' and pid='" + SqlText(pid) + "'";
            AccessSQL.ExecuteNonQuery(sql, out outstr);
        }
        /// <summary>
        /// 根据recordId和pid删除一个人的Physical数据
        /// </summary>
        /// <param name="recordid">Recordid</param>
        /// <param name="pid">pid</param>
        public static void DeletePhysicalPerson(string recordid, string pid)
        {
            string outstr = "";
            string sql = "delete  from PhysicalRecord where Physicalid='" + SqlText(recordid) + "' and pid='" + SqlText(pid) + "'";
            AccessSQL.ExecuteNonQuery(sql, out outstr);

        }
        /// <summary>
        /// 根据recordId 和 pid得到
        /// </summary>
        /// <param name="recordid">Recordid</param>
        /// <param name="pid">pid</param>
        /// <param name="attribute">需要返回的列名称</param>
        /// <returns> 每行返回只有一个值的数据</returns>
        public static string SelectMedicalValue(string recordid, string pid, string attribute)
        {
            string outstr = "";
            string sql = "select "+attribute 
                + " from MedicalRecord where Medicalid='" + SqlText(recordid) + "' and pid='" + SqlText(pid) + "'";
            
            // Returns the first column of the first matching row as text, or "" when there is
            // none.
            object targetvalue = AccessSQL.ExecuteScalar( sql, out outstr);
            if (targetvalue == null) return "";
            return targetvalue.ToString();

        }
        public static string SelectLatestCar(string pid)
        {
            string outstr = "";
            // Sorts newest rday first, so the scalar is the car value from the person's latest
            // record.
            string sql = "select car from MedicalRecord where pid='" + SqlText(pid)+ "' order by rday desc";
            object targetvalue = AccessSQL.ExecuteScalar(sql, out outstr);
            if (targetvalue == null) return "";
            return targetvalue.ToString();

        }

              
        public static string SelectMedicalValue(string pid, string attribute)
        {
            string outstr = "";
            // With no record id and no ordering, any of the person's rows may supply the value.
            string sql = "select " + attribute
                + " from MedicalRecord where pid='" + SqlText(pid) + "'";
            object targetvalue = AccessSQL.ExecuteScalar(sql, out outstr);
            if (targetvalue == null) return "";
            return targetvalue.ToString();

        }

        /// <summary>
        /// 根据recordId 和 pid得到
        /// </summary>
        /// <param name="recordid">Physicalid</param>
        /// <param name="pid">pid</param>
        /// <param name="attribute">需要返回的列名称</param>
        /// <returns> 每行返回只有一个值的数据</returns>
        public static string SelectPhysicalValue(string recordid, string pid, string attribute)
        {
            string outstr = "";
            string sql = "select " + attribute
                + " from PhysicalRecord where Physicalid='" + SqlText(recordid) + "' and pid='" + SqlText(pid) + "'";

            object targetvalue = AccessSQL.ExecuteScalar(sql, out outstr);
            if (targetvalue == null) return "";
            return targetvalue.ToString();
        }
        public static string SelectPhysicalValue( string pid, string attribute)
        {
            string outstr = "";
            string sql = "select " + attribute
                + " from PhysicalRecord where pid='" + SqlText(pid) + "'";

            object targetvalue = AccessSQL.ExecuteScalar(sql, out outstr);
            if (targetvalue == null) return "";
            return targetvalue.ToString();
        }
        public static OleDbDataReader SelectMPbyPerson(string TableName, string pid, string field, string order)
        {
            string outstr = "";
            // field and order are inserted verbatim, so they must be valid Access column and
            // ordering text.
            string sql = "select " + field + " from " + TableName + " where pid='" + SqlText(pid) + "' order by " + order;
            OleDbDataReader dr = AccessSQL.ExecuteReader(sql, out outstr);
            return dr;
        }

        #region AddtempScheme
        public static void AddtempScheme(string oldDomName, string newDomName,string selID)
        {
            XmlNode selNode;
            // Sets up newDomName, imports the selected scheme header, and fills its days from the
            // stored scheme XML before appending it.
            CreateNewDom(oldDomName,newDomName);
            selNode = ((XmlDocument)DomDataBase.instance().domDB[newDomName]).ImportNode(SelectDom(oldDomName,selID,""),true);
            selNode.InnerXml = GetSchemeNodeXml(selNode.Attributes["ID"].Value);
            ((XmlDocument)DomDataBase.instance().domDB[newDomName]).DocumentElement.AppendChild(selNode);
            // A path starting with // searches the whole document the node now belongs to, not
            // just the imported scheme.
            XmlNodeList nodeFoList = selNode.SelectNodes("//DAY/ME/F");
           if(nodeFoList!=null)
           {
               nodeFoList = AddFoodtoDom(nodeFoList);
           }
           SetFoodIndex(newDomName, "1");
           CreateStanardDom(1, "Updefault", System.DateTime.Now.ToString("yyyy-MM-dd"));
           // After the foods are added and indexed, the standards are rebuilt for today's date and
           // the sums are recomputed over the new document.
           DrawingDeal.UpdateSumDom((XmlDocument)DomDataBase.instance().domDB[newDomName], 1,"0",null,true);  
        }
        #endregion
        #region UpdateSchemeHead
        public static void UpdateSchemeHead(string updateinfo,string attrs)
        {
            // updateinfo holds the FO ID at index 0, followed by values. attrs gives the attribute
            // name for each index. Index 0 is skipped, so the ID is never rewritten.
            string[] strInfo = updateinfo.Split(new string[] { Sp.s4 }, StringSplitOptions.None);
            XmlNode currentNode = ((XmlDocument)DomDataBase.instance().domDB["tempScheme"]).SelectSingleNode("//FO[@ID='" + strInfo[0] + "']");
            if (currentNode != null)
            {
                // The value at index 3 is compared with the node's current CI before the loop
                // overwrites attributes. When they differ, the days are rebuilt to that count.
                bool Iscreatefood = strInfo[3] == currentNode.Attributes["CI"].Value ? false : true;
                string[] strInfoSpec = attrs.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                for (int i = 1; i < strInfo.Length; i++)
                {
                    SetAttribute(currentNode,strInfoSpec[i], strInfo[i]);
                }
                if (Iscreatefood)
                {
                    BuildSchemeNode("tempScheme", strInfo[0], strInfo[3], "false");
                }
            }
            // Sums are recomputed even when no FO with that ID exists.
            DrawingDeal.UpdateSumDom((XmlDocument)DomDataBase.instance().domDB["tempScheme"], 1, "0", null, true);
        }
        #endregion
        #region SaveTempDom
        public static string SaveTempDom(string selID)
        {
            string AftID = selID;//该方案的ID
            // The edited copy is found by ID in tempScheme. When it is missing, nothing is written
            // to the table.
            XmlNode nodeCopyTemp = ((XmlDocument)DomDataBase.instance().domDB["tempScheme"]).SelectSingleNode("//FO[@ID='" + selID + "']");
            if (nodeCopyTemp != null)
            {
                XmlNode nodeTemp;
                //保存
                nodeTemp = nodeCopyTemp.CloneNode(true);
                // The selected ID must exist in Scheme, or reading its NA throws.
                XmlNode nodeScheme = ((XmlDocument)DomDataBase.instance().domDB["Scheme"]).SelectSingleNode("//FO[@ID='" + selID + "']");
                string oldName = nodeScheme.Attributes["NA"].Value;
                XmlNode nodeS = ((XmlDocument)DomDataBase.instance().domDB["Scheme"]).SelectSingleNode("//FO[@NA='" + oldName + "' and @ID!='" + selID + "']");//同名方案
                // When another scheme has the same name, the selected entry is removed and the
                // content is saved under the other scheme's ID. That ID is also the one returned.
                if (nodeS != null)
                {
                    nodeScheme.ParentNode.RemoveChild(nodeScheme);
                    nodeScheme = nodeS;
                    AftID = nodeScheme.Attributes["ID"].Value;
                }
                //食物节点替换
                XmlNodeList foodNodeList = nodeTemp.SelectNodes("//DAY/ME/F");
                for (int k = 0; k < foodNodeList.Count; k++)
                {
                    // Each food node is rebuilt through CreateNewNode, carrying over ID, NA, C and
                    // its children, and then swapped into place.
                    XmlNode newFoodNode = CreateNewNode("tempScheme", "F",foodNodeList[k].Attributes["ID"].Value, foodNodeList[k].Attributes["NA"].Value);
                    SetAttribute(newFoodNode, "C", foodNodeList[k].Attributes["C"].Value);
                    newFoodNode.InnerXml = foodNodeList[k].InnerXml;
                    foodNodeList[k].ParentNode.ReplaceChild(newFoodNode, foodNodeList[k]);
                }
              
                string schemexml = nodeTemp.InnerXml;
                // The days go to the Scheme table through InsertSchemeXml, and the node kept in
                // the Scheme document holds only its attributes. GetSchemeNodeXml reads the days
                // back when a scheme is opened.
                nodeTemp.InnerXml = "";
                nodeTemp.Attributes["ID"].Value = AftID;
                InsertSchemeXml(nodeTemp.Attributes["ID"].Value, schemexml);
                nodeScheme.ParentNode.ReplaceChild(nodeScheme.ParentNode.OwnerDocument.ImportNode(nodeTemp, true), nodeScheme);

                // Dropping tempScheme ends the edit. Save("Scheme") runs whether or not the temp
                // node was found.
                DomDataBase.instance().domDB.Remove("tempScheme");
            }
            DomDataBase.instance().Save("Scheme");
            return AftID;
        }
        #endregion

        public static void BuildSchemeNode(string DomName, string selID, string daycount, string isAdd)
        {
            XmlNode nodeT = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@ID='" + selID + "']");
            // In tempScheme, the node itself is rebuilt. Elsewhere, a shallow clone holding only
            // the attributes is filled, so the source document stays unchanged.
            XmlNode nodeCopy = DomName == "tempScheme" ? nodeT : nodeT.CloneNode(false);
            nodeCopy.InnerXml = GetSchemeNodeXml(nodeCopy.Attributes["ID"].Value);
            // Days 1 to daycount are kept when stored and created empty when missing; stored days
            // beyond the count are dropped. With daycount 5 and stored days 1 to 7, days 6 and 7
            // are lost. With stored days 1 to 3, days 4 and 5 are new.
            XmlNode[] nodeDayList = new XmlNode[Convert.ToInt32(daycount)];
            for (int i = 0; i < Convert.ToInt32(daycount); i++)
            {
                XmlNode nodeD = nodeCopy.SelectSingleNode("DAY[@ID='" + (i + 1) + "']");
                if (nodeD != null)
                {
                    // Cloned here because clearing InnerXml below would remove the originals.
                    nodeDayList[i] = nodeD.CloneNode(true);
                }
                else
                {
                    // New days get IDs counting from 1, matching the DAY[@ID] lookup above.
                    nodeDayList[i] = CreateNewNode(DomName, "DAY", Convert.ToString(i + 1), null);
                }
            }
            nodeCopy.InnerXml = "";
            for (int m = 0; m < nodeDayList.Length; m++)
            {
                nodeCopy.AppendChild(nodeDayList[m]);
            }
            if (isAdd == "true")//添加保存操作
            {
                // For an add, CreateNewDom is called with Scheme and tempScheme, and a copy of the
                // rebuilt node is appended to tempScheme's root.
                CreateNewDom("Scheme", "tempScheme");
                ((XmlDocument)DomDataBase.instance().domDB["tempScheme"]).DocumentElement.AppendChild(
                    ((XmlDocument)DomDataBase.instance().domDB["tempScheme"]).ImportNode(nodeCopy.CloneNode(true), true));
            }
        }


    }
}
