/*
 * Turns the in-memory "Class" roster held in DomDataBase.instance().domDB into other forms and
 * back: one child-archive XML file per FO person node, an Excel roster filled from a template, and
 * a roster rebuilt from a csv or xls sheet. Imports parse each row into KI class and FO person
 * nodes, generating IDs where needed, and only swap the rebuilt FK root into the shared document
 * after every row has been handled, then save the "Class" and "crowd" documents. The export paths
 * for pantry data, list data and backups each write files under a temporary folder, zip them into
 * a .db file and hand that file to exportDialog, which copies it to the place the user picks.
 * Results go back to the caller as short status strings rather than exceptions in most paths.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Web.Script.Serialization;
using System.Data.SQLite;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 导入档案和二期
        /// <summary>
        /// Reads every FO node of the loaded "Class" document, builds one ChildArchive string per
        /// node and hands it to createfyeqxml, which writes strfolder\&lt;ID&gt;.xml. ID, NA, NO,
        /// SEX, NATION and BDAY are read without a null check, so a node missing any of them throws
        /// out of this method; the other attributes fall back to an empty string. It returns "1"
        /// once the loop finishes, or "2" as soon as a write reports "0", leaving files already
        /// written in place.
        /// </summary>
        private static string createfydaxml(string strfolder, string strCaoZuoJG, string strCaoZuoJGid)
        {
            XmlNodeList NodeList = ((XmlNode)(DomDataBase.instance().domDB[("Class")])).SelectNodes("//FO");
            foreach (XmlNode Node in NodeList)
            {
                string strcjxml = "";
                // The ID attribute becomes both local_uid in the archive and the file name passed
                // to createfyeqxml.
                string strNA = Node.Attributes["ID"].Value.Trim();
                string strXM = Node.Attributes["NA"].Value.Trim();
                string strSENGFZ = Node.Attributes["NO"].Value.Trim();
                string strXB = Node.Attributes["SEX"].Value.Trim();
                string strMZ = Node.Attributes["NATION"].Value.Trim();
                string strCSRQ = Node.Attributes["BDAY"].Value.Trim();
                string strJDRQ = Node.Attributes["JDAY"] == null ? "" : Node.Attributes["JDAY"].Value.Trim();
                string strRTXS = "";
                if (Node.Attributes["JT"] != null)
                    strRTXS = Node.Attributes["JT"].Value.Trim();
                string strDZYX = "";
                if (Node.Attributes["EMAIL"] != null)
                    strDZYX = Node.Attributes["EMAIL"].Value.Trim();
                string strJTZZ = Node.Attributes["ADD"] == null ? "" : Node.Attributes["ADD"].Value.Trim();
                string strJTDH = "";
                if (Node.Attributes["HT"] != null)
                    strJTDH = Node.Attributes["HT"].Value.Trim();
                string strMQGZ = Node.Attributes["FA"] == null ? "" : Node.Attributes["FA"].Value.Trim();
                string strMQGZDW = "";
                if (Node.Attributes["FAO"] != null)
                    strMQGZDW = Node.Attributes["FAO"].Value.Trim();
                string strMQDH = Node.Attributes["FAT"] == null ? "" : Node.Attributes["FAT"].Value.Trim();
                string strMQXM = Node.Attributes["MO"] == null ? "" : Node.Attributes["MO"].Value.Trim();
                string strMQGZDW1 = "";
                if (Node.Attributes["MOO"] != null)
                    strMQGZDW1 = Node.Attributes["MOO"].Value.Trim();
                string strMQCSRQ = Node.Attributes["MBDAY"] == null ? "" : Node.Attributes["MBDAY"].Value.Trim();
                string strMQSFZ = Node.Attributes["MID"] == null ? "" : Node.Attributes["MID"].Value.Trim();
                string strMQYDH = Node.Attributes["MOT"] == null ? "" : Node.Attributes["MOT"].Value.Trim();
                string strHKXXDZ = Node.Attributes["HR"] == null ? "" : Node.Attributes["HR"].Value.Trim();//户口所在地
                string strHKXX = Node.Attributes["LOCATION"] == null ? "" : Node.Attributes["LOCATION"].Value.Trim();
                string strHKXX1 = null;
                string strHKLX = null;
                // LOCATION sets both the location code and census_type: "本片" gives 1/1, "本区外片"
                // 2/1, "本市外区" 3/1, and "外埠", "外籍" or "港澳台" give 4/2. Any other value, including a
                // missing attribute, leaves both empty.
                if (strHKXX == "本片")
                {
                    strHKXX1 = "1";
                    strHKLX = "1";
                }
                else if (strHKXX == "本区外片")
                {
                    strHKXX1 = "2";
                    strHKLX = "1";
                }
                else if (strHKXX == "本市外区")
                {
                    strHKXX1 = "3";
                    strHKLX = "1";
                }
                else if (strHKXX == "外埠" || strHKXX == "外籍" || strHKXX == "港澳台")
                {
                    strHKXX1 = "4";
                    strHKLX = "2";
                }
                else
                {
                    strHKXX1 = "";
                    strHKLX = "";
                }
                // Only a missing ALLERGY attribute becomes "无"; an attribute that is present but
                // blank stays empty.
                string strSWS = Node.Attributes["ALLERGY"] == null ? "无" : Node.Attributes["ALLERGY"].Value.Trim();
                string strJzs = Node.Attributes["DISEASE"] == null ? "" : Node.Attributes["DISEASE"].Value.Trim();
                // Text values are escaped for the markup. Gender is 0 when empty, 1 for 男 and 2
                // for anything else. FA fills father_name and FAT fills father_contact_phone.
                strcjxml = "<ChildArchive><local_uid>" + strNA + "</local_uid><create_module>9999</create_module><name>"
                    + System.Security.SecurityElement.Escape(strXM) + "</name><gender>" + (strXB == "" ? "0" : strXB == "男" ? "1" : "2") + "</gender><gender_text>" + strXB
                    + "</gender_text><reg_date>" + strJDRQ + "</reg_date><birthday>" + strCSRQ
                    + "</birthday><birth_card_id></birth_card_id><manage_type>1</manage_type><location>"
                    + strHKXX1 + "</location><cert_no></cert_no><mother_name>" + System.Security.SecurityElement.Escape(strMQXM)
                    + "</mother_name><mother_birthday>" + strMQCSRQ + "</mother_birthday><mother_cert_no>"
                    + strMQSFZ
                    + "</mother_cert_no><mother_occupation></mother_occupation><mother_occupation_text></mother_occupation_text><mother_degree_education></mother_degree_education><mother_degree_education_text></mother_degree_education_text><mother_contact_phone>"
                    + strMQYDH + "</mother_contact_phone><father_name>" + System.Security.SecurityElement.Escape(strMQGZ) + "</father_name>"
                    + "<father_birthday></father_birthday><father_occupation></father_occupation><father_occupation_text></father_occupation_text><father_degree_education></father_degree_education><father_degree_education_text></father_degree_education_text><father_contact_phone>"
                    + strMQDH + "</father_contact_phone><reg_province></reg_province><reg_city></reg_city><reg_detail></reg_detail><reg_address>"
                    + System.Security.SecurityElement.Escape(strHKXXDZ) + "</reg_address><persent_province></persent_province><persent_city></persent_city><persent_detail></persent_detail>"
                    + "<persent_address>" + System.Security.SecurityElement.Escape(strJTZZ) + "</persent_address><own_org_name></own_org_name><own_org></own_org><manage_org_id>"
                    + strCaoZuoJGid + "</manage_org_id><manage_org>" + System.Security.SecurityElement.Escape(strCaoZuoJG) + "</manage_org><contact_person></contact_person><contact_person_name></contact_person_name><contact_person_phone></contact_person_phone><baby_amount></baby_amount>"
                    + "<delivery_num></delivery_num><date_out_hospital></date_out_hospital><partner_persent_org_id></partner_persent_org_id><midwifery_org_name></midwifery_org_name><pregnancy_status></pregnancy_status>"
                    + "<pregnancy_disease></pregnancy_disease><pregnancy_disease_other></pregnancy_disease_other><birth_gestational_weeks></birth_gestational_weeks><cerebral_bleeding_status></cerebral_bleeding_status>"
                    + "<birth_trauma_status></birth_trauma_status><birth_num></birth_num><congenital_malformation_status></congenital_malformation_status><congenital_malformation></congenital_malformation>"
                    + "<delivery_mode></delivery_mode><suffocation_status></suffocation_status><one_screening_number></one_screening_number><five_screening_number></five_screening_number>"
                    + "<ten_screening_number></ten_screening_number><allergic_history>" + System.Security.SecurityElement.Escape(strSWS) + "</allergic_history><child_disease>" + System.Security.SecurityElement.Escape(strJzs)
                    + "</child_disease><hearing_screening></hearing_screening><through_screening_number></through_screening_number><notthrough_screening_number></notthrough_screening_number>"
                    + "<phenylketonuria_status></phenylketonuria_status><deafness_genes_status></deafness_genes_status><genetic_disease_status></genetic_disease_status><genetic_disease></genetic_disease>"
                    + "<birth_height></birth_height><birth_weight></birth_weight><census_type>" + strHKLX + "</census_type><other_place></other_place><local_delivery_status></local_delivery_status><non_local_delivery_name></non_local_delivery_name>"
                    + "<operator_org_id>" + strCaoZuoJGid + "</operator_org_id><operator_org>" + System.Security.SecurityElement.Escape(strCaoZuoJG) + "</operator_org>"
                    + "<hearing_screening_status></hearing_screening_status><is_school_pe>99</is_school_pe><is_frail>99</is_frail><is_dead>99</is_dead><anemia_status>99</anemia_status><rickets_status>99</rickets_status>"
                    + "<malnutrition_status>99</malnutrition_status><obesity_status>99</obesity_status><natural_heart_status>1</natural_heart_status><natural_hip_status>1</natural_hip_status><hv_final_result></hv_final_result>"
                    + "<hv_need_flag>99</hv_need_flag><hv_begin_flag>99</hv_begin_flag><bady_visit_status>99</bady_visit_status><high_Risk_Status>99</high_Risk_Status><disability_Status>99</disability_Status>"
                    + "</ChildArchive>";
                string strret;
                // The archive for this node is written before the next node is read, so one call
                // produces one file per FO node in document order.
                strret = createfyeqxml(strfolder, strcjxml, strNA);
                if (strret == "0")
                {
                    return "2";
                }
            }
            return "1";
        }
        /// <summary>
        /// Prepends a UTF-8 declaration to the archive markup, parses it, makes sure the target
        /// folder exists and saves the document there, indented, as xmlname.xml. It returns "1"
        /// after the save; parse or IO errors surface as exceptions to the caller.
        /// </summary>
        private static string createfyeqxml(string strfolder, string strcjxml, string xmlname)
        {
            #region 上报二期
            XmlDocument xDoc = new XmlDocument();

            StringBuilder sbXML = new StringBuilder();
            sbXML.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sbXML.Append(strcjxml);

            // LoadXml throws for markup that is not well-formed, and it runs before the folder is
            // created or any file is written.
            xDoc.LoadXml(sbXML.ToString());
            string folder = strfolder;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            //保存
            XmlWriterSettings settings = new XmlWriterSettings();  //设置文件保存格式

            settings.Indent = true;  //是否换行
            // XmlWriter.Create on a path replaces an existing file of the same name, so a second
            // run for the same ID overwrites that person's archive.
            using (XmlWriter writer = XmlWriter.Create(folder + "\\" + xmlname + ".xml", settings))
            {
                xDoc.Save(writer);
            }
            return "1";

            #endregion
        }
        #endregion

        #region 导出班级
        /// <summary>
        /// An empty isD exports the blank template; any other value exports the current roster. For
        /// a roster export the template is copied to Data\班级成员.xls and filled by setClassExcel
        /// before the dialog is shown, so a fill result other than "1" ("0" or "3") is returned
        /// without a dialog. Returns "1" on success, "0" when copying or opening fails, "2" when
        /// the template file is absent and "4" when the dialog is cancelled.
        /// </summary>
        public static string exportExcelDialog(string isD)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string excelname = isD == "" ? "班级成员模板.xls" : "班级成员.xls";
            dlg.FileName = excelname;
            dlg.Filter = "Excel (*.xls)|*.xls";
            dlg.Title = isD == "" ? "导出班级成员模板" : "导出班级成员";
            dlg.RestoreDirectory = true;
            dlg.AddExtension = true;
            string targetFile = "";
            string srcFile = Application.StartupPath + "\\Data\\班级成员模板.xls";

            // The working copy is rebuilt from the template on every roster export, so rows from
            // an earlier export never remain in it.
            if (isD != "")
            {
                targetFile = Application.StartupPath + "\\Data\\班级成员.xls";
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                File.Copy(srcFile, targetFile, true);
                string retstr = setClassExcel(targetFile);
                if (retstr != "1")
                {
                    return retstr;
                }
            }

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (isD != "")   //导出数据
                {
                    try
                    {
                        // The filled working copy is copied to the chosen path and then deleted,
                        // and the copy at the chosen path is the one opened through ExportExcel.
                        File.Copy(targetFile, dlg.FileName, true);
                        if (File.Exists(targetFile))
                        {
                            File.Delete(targetFile);
                        }
                        ExportExcel excel = new ExportExcel();
                        excel.openExcel(dlg.FileName, true);
                        return "1";
                    }
                    catch (Exception ex)
                    {
                        return "0";
                    }
                }
                else
                {
                    // A template export copies the file from Data as it is, with no rows added.
                    if (File.Exists(srcFile))
                    {
                        try
                        {
                            File.Copy(srcFile, dlg.FileName, true);
                            ExportExcel excel = new ExportExcel();
                            excel.openExcel(dlg.FileName, true);
                            return "1";
                        }
                        catch (Exception ex)
                        {
                            Function.writeLog("导出班级模板", ex.ToString(), "Exception");
                            return "0";
                        }
                    }
                    else
                    {
                        return "2";
                    }
                }
            }
            else
            {
                return "4";
            }
        }
        /// <summary>
        /// Loads the "Class" document if it is not yet in memory, then writes each FO node through
        /// ExportExcel.CreateCell at row index i + 2, column index 1, taking its attribute values
        /// in the order of arrAttributes. The workbook is opened and saved only when there is at
        /// least one FO node. Returns "1" after saving, "3" for a roster with no FO nodes, and "0"
        /// after logging and calling clearExcel when anything throws.
        /// </summary>
        public static string setClassExcel(string path)
        {
            ExportExcel export = new ExportExcel();

            try
            {
                if (DomDataBase.instance().domDB[("Class")] == null)
                {
                    LoadXmlDom("Class");
                }
                XmlNodeList NodeList = ((XmlDocument)(DomDataBase.instance().domDB[("Class")])).SelectNodes("//FO");
                // This order, with AGE after BDAY, matches the column list importExcel uses when a
                // sheet has a "年龄" column.
                string[] arrAttributes = new string[]{"ID", "NA", "NO", "SEX", "BDAY", "AGE", "NATION", "JDAY", "JT", "ADD", "HT", 
                    "FA", "FAO", "FAT", "MO", "MOO", "MOT", "HR", "CHA", "EMAIL", "ALLERGY", "LOCATION", "DISEASE", 
                "OCONTACT", "OTEL", "OTITLE", "HKLX", "AREA", "MDate", "Height", "Weight", "Hematin"};

                if (NodeList.Count > 0)
                {
                    export.openExcel(path, false);
                }
                for (int i = 0; i < NodeList.Count; i++)
                {
                    export.CreateCell(i + 2, 1, NodeList[i], arrAttributes);
                }
                if (NodeList.Count > 0)
                {
                    export.SaveBook();
                    return "1";
                }
                else
                {
                    return "3";
                }
            }
            catch (Exception ex)
            {
                Function.writeLog("导出班级成员", ex.ToString(), "Exception");
                export.clearExcel();
                return "0";
            }
        }
        #endregion

        #region 导入班级
        /// <summary>
        /// str carries two parts split on Sp.s1: the replace or append flag and the path of the
        /// file to import. Rows are read into a DataTable, persons are rebuilt into a copy of the
        /// FK root, and the copy replaces the original only after every row has been handled.
        /// Returns "-1" for a missing file, "2" when the file cannot be read, "0" when anything
        /// throws, and otherwise "1", Sp.s1 and an HTML report with one list item per handled row.
        /// </summary>
        public static string importExcel(string str)
        {
            string[] strParams = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);//b[0]替换与追加标志，1：替换，其他：追加

            // This check and the split above are outside the try block, so a str without a second
            // part throws to the caller instead of returning a status.
            if (!File.Exists(strParams[1]))
            {
                return "-1";
            }
            DataTable dt = null;
            StringBuilder sb = new StringBuilder("<div style='width:500px;height:270px;overflow:auto;'><ul style='margin-left:100px'>");
            try
            {
                #region Open excel file
                // The csv test is a case-sensitive suffix match on the path, so a name ending in
                // "CSV" goes down the xls branch.
                if (strParams[1].EndsWith("csv"))
                {
                    dt = ExcelUtility.GetDataTableFromCsv(strParams[1]);  //获取csv的数据

                    if (dt == null)
                    {
                        return "2";
                    }
                }
                else
                {
                    string[] sheets = ExcelUtility.GetXlsSheets(strParams[1]);   //获取xls的工作表

                    // Only the first sheet name is used, and its last character is removed before
                    // it is passed to GetDataTableFromXls; an empty array throws at sheets[0] and
                    // ends in the catch.
                    if (sheets == null)
                    {
                        return "2";
                    }
                    //获取xls的某个工作表的数据
                    dt = ExcelUtility.GetDataTableFromXls(strParams[1], sheets[0].Substring(0, sheets[0].Length - 1));

                    if (dt == null)
                    {
                        return "2";
                    }
                }
                if (DomDataBase.instance().domDB[("Class")] == null)
                {
                    LoadXmlDom("Class");
                }
                // The FK node is the root that holds the KI class nodes. In replace mode the copy
                // is shallow and starts with no classes; in append mode it is deep and keeps every
                // existing class and person, so rows add to it.
                XmlNode domTotal = ((XmlDocument)(DomDataBase.instance().domDB[("Class")])).SelectSingleNode("//FK");
                XmlNode newDomTotal = domTotal.CloneNode(strParams[0] == "1" ? false : true);
                hsClassPersonId.Clear();

                // Column 0 of each row is the class name, so cell k + 1 feeds attributes[k]. When
                // any column caption is "年龄", AGE is inserted after BDAY; CreateClassPerson skips
                // AGE, which makes the age cell take up a position without being stored.
                string[] attributes = new string[]{"ID", "NA", "NO", "SEX", "BDAY", "NATION", "JDAY", "JT", "ADD", "HT", "FA", "FAO", "FAT", "MO", "MOO", "MOT" ,
                "HR", "CHA", "EMAIL", "ALLERGY", "LOCATION", "DISEASE", "OCONTACT", "OTEL", "OTITLE", "HKLX", "AREA", "MDate", "Height", "Weight", "Hematin"};
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Columns[i].Caption.Trim() == "年龄")
                    {
                        attributes = new string[]{"ID", "NA", "NO", "SEX", "BDAY", "AGE", "NATION", "JDAY", "JT", "ADD", "HT", "FA", "FAO", "FAT", "MO", "MOO", "MOT",
                "HR", "CHA", "EMAIL", "ALLERGY", "LOCATION", "DISEASE",
                "OCONTACT", "OTEL", "OTITLE", "HKLX", "AREA", "MDate", "Height", "Weight", "Hematin"};
                        break;
                    }
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A blank first cell puts the person in the class named "未分班".
                    string cid = dt.Rows[i].ItemArray[0].ToString();
                    if (cid == "")
                    {
                        cid = "未分班";
                    }
                    XmlNode srcClass = domTotal.SelectSingleNode("//KI[@NA='" + cid + "']");
                    XmlNode toClass = null;

                    toClass = newDomTotal.SelectSingleNode("//KI[@NA='" + cid + "']");

                    // A class found in neither tree is created and appended. In replace mode a
                    // class that exists in the original gets a shallow copy keeping its attributes
                    // and ID, made the first time a row names it. In append mode the deep copy
                    // already holds the class, so toClass is found.
                    if (srcClass == null && toClass == null)
                    {
                        toClass = CreateClass(cid, newDomTotal);
                        newDomTotal.AppendChild(toClass);
                    }
                    else if (strParams[0] == "1" && toClass == null)
                    {
                        toClass = srcClass.CloneNode(false);
                        newDomTotal.AppendChild(toClass);
                    }
                    string text = "";
                    // Rows whose first four cells are all empty are skipped without a report line.
                    if (dt.Rows[i].ItemArray[0].ToString() == string.Empty && dt.Rows[i].ItemArray[1].ToString() == string.Empty
                        && dt.Rows[i].ItemArray[2].ToString() == string.Empty && dt.Rows[i].ItemArray[3].ToString() == string.Empty)
                    {
                        continue;
                    }
                    // text is filled by CreateClassPerson with the success message or the reason
                    // the row was rejected.
                    XmlNode xnClass = CreateClassPerson(srcClass, toClass, dt.Rows[i].ItemArray, attributes, ref text);   //每条记录创建一个XmlNode

                    if (xnClass != null)
                    {
                        // The node is appended only when toClass has no FO with the same ID.
                        // Report lines are numbered i + 1 from the DataTable and HTML-encoded;
                        // black marks an accepted row, red a rejected one.
                        if (toClass.SelectSingleNode("FO[@ID='" + xnClass.Attributes["ID"].Value + "']") == null)
                        {
                            toClass.AppendChild(xnClass);
                        }
                        sb.Append("<li style='color:black'>序号：" + (i + 1).ToString() + "&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode(dt.Rows[i].ItemArray[1].ToString()) + "&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode(text) + "</li>");
                    }
                    else
                    {
                        sb.Append("<li style='color:red'>序号：" + (i + 1).ToString() + "&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode(dt.Rows[i].ItemArray[1].ToString()) + "&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode(text) + "</li>");
                    }
                }
                sb.Append("</ul></div><div style='width:500px;height:30px;text-align:center'><input id='btupgrade3' onclick='parent.infoDialog.finishLoad()' type='button' class='button'  value='确定' /></div>");
                // Nothing in the shared document changes before this swap, so an exception while
                // reading rows leaves the roster as it was. The swap is followed by saving
                // "Class", refreshing crowd information, saving "crowd" and calling SaveOne for
                // "Class".
                domTotal.ParentNode.ReplaceChild(newDomTotal, domTotal);
                DomDataBase.instance().Save("Class");
                UpdateCrowdInfo();
                DomDataBase.instance().Save("crowd");
                DomDataBase.instance().SaveOne("Class");
                return "1" + Sp.s1 + sb.ToString();
                #endregion
            }
            catch (Exception ex)
            {
                return "0";
            }

        }
        /// <summary>
        /// For each column from beginIndex on, takes the text between the first '(' and the last
        /// character of the column name, so "身高(cm)" (length 6, '(' at 2) gives Substring(3, 2) =
        /// "cm". Names without '(' give an empty string. Exceptions are swallowed and the array is
        /// returned as filled so far.
        /// </summary>
        public static string[] getCNameFromXls(DataTable dt, int beginIndex)
        {
            string[] columnsname1 = new string[dt.Columns.Count - beginIndex];
            try
            {
                for (int i = beginIndex; i < dt.Columns.Count; i++)
                {
                    string onecolumnname = dt.Columns[i].ColumnName;
                    if (onecolumnname.IndexOf('(') >= 0)
                    {
                        columnsname1[i - 9] = onecolumnname.Substring(onecolumnname.IndexOf('(') + 1, onecolumnname.Length - onecolumnname.IndexOf('(') - 2);
                    }
                    else
                    {
                        columnsname1[i - 9] = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return columnsname1;
        }
        public static XmlNode CreateClass(string Name, XmlNode roster)//创建一个新班级
        {
            string strxmlid = System.DateTime.Now.Ticks.ToString();

            // The ID is "Ub", then the last eight digits of the current ticks, then the number of
            // KI nodes in the roster being built, which counts the classes this import has already
            // added. For example, ticks ending 12345678 with 3 classes give "Ub123456783".
            string newid = "Ub" + strxmlid.Substring(strxmlid.Length - 8, 8) + roster.SelectNodes("KI").Count.ToString();
            // The KI node is only built here; the caller appends it to the roster.
            XmlNode tmpPerNode = CreateNewNode("Class", "KI", newid, Name);
            return tmpPerNode;
        }

        /// <summary>
        /// Builds or updates one FO node from a row in which arrData[1] is the ID, arrData[2] the
        /// name and arrData[k + 1] the value for attributes[k]. It returns the node, or null with
        /// text set to the reason. A fresh node is made only when the ID is found in neither the
        /// source nor the target class; otherwise a deep copy of the source-class person is
        /// updated.
        /// </summary>
        public static XmlNode CreateClassPerson(XmlNode xnSrcClass, XmlNode xnClass, object[] arrData, string[] attributes, ref string text)
        {
            Random rd = new Random();
            // The pattern needs a year from 1900 to 2099, a month from 1 to 12 and a day from 1 to
            // 31, joined by '-', ',' or '/'. It is not anchored, so it accepts text that contains
            // such a date anywhere; DateTime.Parse must then read the whole value, or it throws
            // into the catch.
            Regex reg = new Regex(@"(((19)|(20))[0-9][0-9])[-,/](1[0-2]|0?[1-9])[-,/](3[0,1]|[1,2][0-9]|0?[1-9])");
            XmlNode xnSrc = (xnSrcClass == null || arrData[1].ToString().Length == 0) ? null : xnSrcClass.SelectSingleNode("FO[@ID='" + arrData[1].ToString() + "']");
            XmlNode xn = xnClass.SelectSingleNode("FO[@ID='" + arrData[1].ToString() + "']");
            bool bnew = false;//表示是否新建，如果新建则要生成唯一Id
            string strCSRQ = "", strHeight = "", strWeight = "", strBPSBP = "", strBPSBD = "";
            try
            {
                // A new node gets the row's ID and name through CreateNewNode, and bnew marks that
                // an ID may have to be generated for it below.
                if (xn == null && xnSrc == null)
                {
                    xn = CreateNewNode("Class", "FO", arrData[1].ToString(), arrData[2].ToString());
                    bnew = true;
                }
                else
                    xn = xnSrc.CloneNode(true);

                for (int k = 0; k < attributes.Length; k++)   //设置相应属性值
                {
                    if (attributes[k] != "AGE")
                    {
                        // A row with fewer cells than the column list is rejected as a whole.
                        if (k + 1 >= arrData.Length)
                        {
                            text = "数据格式不正确";
                            return null;
                        }
                        string val = arrData[k + 1].ToString().Trim();
                        // The birthday is required and rewritten to yyyy-MM-dd, so "2019/3/5" is
                        // stored as "2019-03-05".
                        if (attributes[k] == "BDAY")
                        {
                            if (val.Length == 0)
                            {
                                text = "出生日期不能为空";
                                return null;
                            }
                            else if (!reg.IsMatch(val))
                            {
                                text = "出生日期格式不正确";
                                return null;
                            }
                            DateTime dtBday = DateTime.Parse(val);
                            SetAttribute(xn, attributes[k], dtBday.ToString("yyyy-MM-dd"));
                        }
                        else if (attributes[k] == "JDAY")
                        {
                            // A non-empty JDAY that fails the pattern is not written, so a copied
                            // node keeps its previous value.
                            if (val.Length > 0)
                            {
                                if (reg.IsMatch(val))
                                {
                                    DateTime dtBday = DateTime.Parse(val);
                                    SetAttribute(xn, attributes[k], dtBday.ToString("yyyy-MM-dd"));
                                }
                            }
                            else
                            {
                                SetAttribute(xn, attributes[k], "");
                            }
                        }
                        else if (attributes[k] == "JT")
                        {
                            // A blank JT value is stored as "日托".
                            if (val == "")
                            {
                                SetAttribute(xn, attributes[k], "日托");
                            }
                            else
                            {
                                SetAttribute(xn, attributes[k], val);
                            }
                        }
                        else if (attributes[k] == "SEX" || attributes[k] == "NA")
                        {
                            if (val.Length == 0)
                            {
                                text = attributes[k] == "NA" ? "姓名不能为空" : "性别不能为空";
                                return null;
                            }
                            SetAttribute(xn, attributes[k], val);
                        }
                        else if (attributes[k] == "MDate")
                        {
                            // A blank MDate leaves the loop, so Height, Weight and Hematin, which
                            // come after it, are not set, and the later height and weight check
                            // does not run.
                            if (val.Length <= 0)
                            {
                                break;
                            }
                            if (reg.IsMatch(val))
                            {
                                DateTime dt = DateTime.Parse(val);
                                strCSRQ = dt.ToString("yyyy-MM-dd");
                                SetAttribute(xn, attributes[k], strCSRQ);
                            }
                        }
                        else if (attributes[k] == "Height")
                        {
                            SetAttribute(xn, attributes[k], val);
                            strHeight = val;
                        }
                        else if (attributes[k] == "Weight")
                        {
                            SetAttribute(xn, attributes[k], val);
                            strWeight = val;
                        }
                        else
                        {
                            SetAttribute(xn, attributes[k], val);
                        }
                    }
                }
                string guid = xn.Attributes["ID"].Value;
                // arrData[5] is the BDAY cell in both column lists, and its digits seed the
                // generated ID: "2019-3-5" gives "20190305".
                string str = DateTime.Parse(arrData[5].ToString()).ToString("yyyy-MM-dd");
                string newid = str.Replace("-", "");
                // An ID is generated only for a new node or a blank ID, and only when the current
                // ID does not start with "Ub". Generation repeats until no FO anywhere in the
                // document has that ID.
                if (bnew || guid.Length == 0)
                {
                    if (!xn.Attributes["ID"].Value.StartsWith("Ub") || xn.Attributes["ID"].Value.Length == 0)
                    {
                        guid = CreatePersonId(newid, rd);
                        while (xnClass.SelectSingleNode("//FO[@ID='" + guid + "']") != null)
                        {
                            guid = CreatePersonId(newid, rd);
                        }
                        SetAttribute(xn, "ID", guid);
                        // NO is replaced by the new ID without "Ub" when it is blank or when more
                        // than one person in the source class already shares that NO.
                        string diagnos = xn.Attributes["NO"].Value.Trim();
                        if (diagnos.Length == 0 || (xnSrcClass != null && xnSrcClass.SelectNodes("FO[@NO='" + diagnos + "']").Count > 1))
                        {
                            SetAttribute(xn, "NO", guid.Replace("Ub", ""));
                        }
                    }
                    text = xn.Attributes["ID"].Value + "," + xn.Attributes["NA"].Value + "导入成功";
                }
                else
                {
                    text = "导入成功";
                }
                // Any person still without a NO gets the ID with "Ub" removed, for example
                // "Ub20190305543211234" gives "20190305543211234".
                if (xn.Attributes["NO"].Value.Length == 0)
                {
                    SetAttribute(xn, "NO", xn.Attributes["ID"].Value.Replace("Ub", ""));
                }
                // strBPSBP and strBPSBD are not changed in this method, so the check receives them
                // as empty strings.
                if (strCSRQ != "" && strHeight != "" && strWeight != "")//判断身高体重表是否有数据，此如是否有修改数据，如果没有需要修改（body.xml、newdaan.xml）
                {
                    CheckFatnessBySavePerson(guid, strCSRQ, strHeight, strWeight, strBPSBP, strBPSBD);
                }
            }
            catch (Exception ex)
            {
                text = "数据格式不正确";
                return null;
            }
            return xn;
        }
        /// <summary>
        /// Joins "Ub", the date string, the last five digits of the current ticks and a random
        /// number from 1000 to 9998 (the upper bound of Next is exclusive). "20190305" with ticks
        /// ending 54321 and 1234 gives "Ub20190305543211234", 19 characters; only results longer
        /// than 30 characters are cut to 30.
        /// </summary>
        public static string CreatePersonId(string datestring, Random rd)
        {
            string strxmlid = System.DateTime.Now.Ticks.ToString();
            string fatnessId = "Ub" + datestring + strxmlid.Substring(strxmlid.Length - 5, 5) + rd.Next(1000, 9999).ToString();
            if (fatnessId.Length > 30)
            {
                fatnessId = fatnessId.Substring(0, 30);
            }
            return fatnessId;
        }
        #endregion
        #region 导出备餐
        /// <summary>
        /// Collects the F nodes of the cid + "After" document that contain an FO whose ID equals
        /// date, and copies them into a fresh "AfterPantry" document whose FK root carries the
        /// class name and date. The document is saved into a folder, the folder is zipped to
        /// AfterPantry.db in the temp path, and that file goes through exportDialog.
        /// </summary>
        public static string ExportAfterPantry(string cid, string cname, string date)
        {
            XmlNodeList nds = ((XmlDocument)DomDataBase.instance().domDB[cid + "After"]).SelectNodes("//F[FO[@ID = '" + date + "']]");

            CreateNewDom(cid, "AfterPantry");
            XmlDocument doc = (XmlDocument)DomDataBase.instance().domDB["AfterPantry"];
            XmlNode domTotal = doc.SelectSingleNode("//FK");
            SetAttribute(domTotal, "NA", cname);
            SetAttribute(domTotal, "DATE", date);
            foreach (XmlNode nd in nds)
            {
                // Both imports are shallow, so each copied F keeps its attributes but holds only
                // the matching FO element, without the FO's own children.
                XmlNode nd1 = doc.ImportNode(nd, false);
                nd1.AppendChild(doc.ImportNode(nd.SelectSingleNode("FO[@ID='" + date + "']"), false));
                domTotal.AppendChild(nd1);
            }

            string strxmlpath = DomDataBase.file2 + "AfterPantry\\AfterPantry.xml";
            string fromPath = DomDataBase.file2 + "AfterPantry";
            string zipPath = DomDataBase.instance().temp + "AfterPantry.db";
            // This removes a previous AfterPantry.db under file2; the new archive is written under
            // the temp path instead.
            if (File.Exists(DomDataBase.file2 + "AfterPantry.db"))
            {
                File.Delete(DomDataBase.file2 + "AfterPantry.db");
            }
            if (!Directory.Exists(fromPath))
            {
                Directory.CreateDirectory(fromPath);
            }
            Alritia.WebFramework.XmlHelper.SaveXml(strxmlpath, doc, false);

            Zip.ZipFile(fromPath, zipPath);  //创建压缩包，压缩文件夹

            // The folder is removed once zipped, and the zip in the temp path remains as the
            // source for the dialog.
            Directory.Delete(fromPath, true);
            return exportDialog(zipPath);
        }
        #endregion

        public static string exportDate(string str)
        {
            // "true" exports through ExportSMS; any other value must parse as an int for BackUp,
            // or int.Parse throws to the caller. Both return a file name looked up under
            // backUpPath.
            string filename = str == "true" ? ExportSMS() : BackUp(false, int.Parse(str));
            return exportDialog(DomDataBase.backUpPath + filename);
        }
        /// <summary>
        /// str holds FO IDs split on Sp.s1. Each node is copied with its parent from the DomName
        /// document into an XML file in a temporary search folder, the folder is zipped to User.db
        /// and that file goes through exportDialog. Any exception, including an ID with no matching
        /// node, returns "0".
        /// </summary>
        public static string exportListData(string str, string DomName)
        {
            try
            {
                string[] strs = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                Alritia.Sylenex.Properties.Settings settings = new Alritia.Sylenex.Properties.Settings();
                string folder = Helper.appPathStr() + settings.PathTemp + "\\search\\";
                if (Directory.Exists(folder))
                {
                    // Clearing the folder first means the zip holds only the file written by this
                    // call.
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
                // "caiyao" and "shiwu" are stored under the file names "caiyaoshipu" and
                // "shiwucaipu"; other names are used as they are.
                string DataXml = folder + (DomName == "caiyao" ? "caiyaoshipu" : DomName == "shiwu" ? "shiwucaipu" : DomName) + ".xml";
                XmlDocument natural = xml.ReadXml(DataXml, "CF");
                if (DomDataBase.instance().domDB[DomName] == null)
                {
                    LoadXmlDom(DomName);
                }
                for (int i = 0; i < strs.Length; i++)
                {
                    XmlNode srcnode = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FO[@ID='" + strs[i] + "']");
                    string domid = srcnode.ParentNode.Attributes["ID"].Value;
                    XmlNode newnode = natural.SelectSingleNode("//" + srcnode.ParentNode.Name + "[@ID='" + domid + "']");
                    // When the parent element is already in the export document the node is added
                    // under it; otherwise the node is copied together with its parent.
                    if (newnode != null)
                    {
                        xml.CreateNodeFrag(newnode, srcnode.OuterXml, false);
                    }
                    else
                    {
                        xml.cloneOneNodeAndParent(natural, srcnode);
                    }
                    // For "scheme", compared case-insensitively, the copied node's content is
                    // replaced with the markup from GetSchemeNodeXml for that ID.
                    if (DomName.ToLower() == "scheme")
                    {
                        XmlNode tarnode=natural.SelectSingleNode("//FO[@ID='" + strs[i] + "']");
                        if (tarnode != null)
                        {
                            tarnode.InnerXml = GetSchemeNodeXml(strs[i]);
                        }
                    }
                }
                Alritia.WebFramework.XmlHelper.SaveXml(DataXml, natural, false);
                string zipPath = Helper.appPathStr() + settings.PathTemp + "\\User.db";
                Zip.ZipFile(folder, zipPath);
                return exportDialog(zipPath);
            }
            catch
            {
                return "0";
            }
        }
        /// <summary>
        /// Asks the user for a destination and copies filename into it. Returns "0" when the dialog
        /// is cancelled or the copy fails, and "1" otherwise, including when OpenFile gives no
        /// stream.
        /// </summary>
        public static string exportDialog(string filename)
        {
            Stream stream, fs;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = Path.GetFileName(filename);
            dlg.Filter = "数据库文件 (*.db)|*.db";
            dlg.Title = "导出用户数据";
            dlg.RestoreDirectory = true;
            dlg.AddExtension = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // OpenFile creates the chosen file, or truncates it if it already exists, before
                // any bytes are copied.
                if ((stream = dlg.OpenFile()) != null)//已存在，可导出
                {
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        long size = fs.Length;  //获取文件大小
                        // The buffer is at most 10000 bytes: a 25000-byte file is copied as 10000,
                        // 10000 and 5000 bytes, and an empty file skips the loop.
                        int semiKSize = size > 10000 ? 10000 : (int)size;
                        byte[] buffer = new byte[semiKSize];   //写缓冲区  
                        while (size > 0)
                        {
                            int bytesRead = fs.Read(buffer, 0, semiKSize);
                            stream.Write(buffer, 0, bytesRead);
                            stream.Flush();
                            buffer = new byte[semiKSize];
                            size -= bytesRead;
                        }
                        buffer = null;
                    }
                    catch
                    {
                        // On a copy failure the source file is deleted; the partly written
                        // destination is left as it is.
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                        return "0";
                    }
                    finally
                    {
                        // Both streams are closed on success and on failure.
                        stream.Close();
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
            else
            {
                return "0";
            }
            return "1";
        }
    }
}
