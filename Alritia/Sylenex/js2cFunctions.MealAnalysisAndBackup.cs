/*
 * Ranks foods and dishes by a nutrient, loads energy factors and age-based intake standards,
 * reports one meal's energy for a day, and runs backup, export, upload, restore and reset of user
 * data. All methods share DomDataBase.instance().domDB, a table of XML documents keyed by name,
 * and most load an entry on first use with LoadXmlDom or GetRootDomID before reading it.
 * backUpDate calls BackUp, which copies the data folder, removes unwanted files and zips the
 * result into a .db file; backUpDate then moves that file to a chosen folder and records it, or
 * uploads it. restoreDate reads a local .db file or downloads one through revert, then passes it
 * to DomDataBase.Restore. The string results are status codes: "1" success, "2" failure, "3"
 * backup service not connected or threw, and "4" when reg.isReg is false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Windows.Forms;
using System.Data;
using Alritia.Sylenex;
using System.Data.SQLite;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        //创建营养素的排行树
        public static void CreateSortTree(string Nutrition, string day, string meal)
        {
            #region 创建排行表

            // The two arrays are parallel: index i pairs a document key with the label of its
            // ranking branch, so both need the same length and order.
            string[] strDomDB = { "caiyaoshipu", "shiwucaipu", "caiyao", "shiwu", "tempPantry1" };   //已定义的Dom
            string[] strSortDom = { "我的菜肴", "我的食物", "系统菜肴", "系统食物", "当前食物" };

            XmlDocument xmlSortTreeDoc;  //新建排行对象
            // SortTree is built once, with a CF root and an FK "营养素排行" child. Later calls only
            // empty FK, so every call rebuilds all branches from scratch.
            if (DomDataBase.instance().domDB["SortTree"] == null)
            {
                xmlSortTreeDoc = new XmlDocument();  //创建树
                AddHashtable(DomDataBase.instance().domDB, "SortTree", xmlSortTreeDoc);
                XmlNode firstSortremNode = CreateNewNode("SortTree", "CF", null, null);
                xmlSortTreeDoc.AppendChild(firstSortremNode);
                XmlNode secondSortremNode = CreateNewNode("SortTree", "FK", "StSortTree", "营养素排行");
                firstSortremNode.AppendChild(secondSortremNode);
            }
            else
            {
                ((XmlDocument)DomDataBase.instance().domDB["SortTree"]).SelectSingleNode("//FK").InnerXml = "";//清空排行树 
            }
            XmlNode FKNode = ((XmlDocument)DomDataBase.instance().domDB["SortTree"]).SelectSingleNode("//FK");


            for (int i = 0; i < strDomDB.Length; i++)
            {
                // Each source gets its own KI branch whose ID is "St" plus the document key, for
                // example "Stshiwu".
                XmlNode thirdSorttremNode = CreateNewNode("SortTree", "KI", "St" + strDomDB[i], strSortDom[i]);
                FKNode.AppendChild(thirdSorttremNode);
                if (DomDataBase.instance().domDB[strDomDB[i]] == null)
                {
                    LoadXmlDom(strDomDB[i]);
                }
                string strSort;
                if ("tempPantry1" == strDomDB[i])                       //转化tampPantry1路径
                {

                    // tempPantry1 is ranked by its MB entries. An empty day or meal drops that
                    // predicate, so day "2" with meal "" gives "//FO/DAY[@ID='2']/ME/F/MB" and
                    // covers every meal of day 2.
                    strSort = "//FO/DAY" + (day == "" ? "" : "[@ID='" + day + "']") + "/ME" + (meal == "" ? "" : "[@ID='" + meal + "']") + "/F/MB";

                }
                else
                {
                    strSort = "//FO";
                }
                XPathNodeIterator arrCaiyao;
                if ("tempPantry1" == strDomDB[i])
                {


                    // Only foods placed under a meal are selected, so foods never added to any
                    // meal do not enter the ranking.
                    XmlNodeList arrFood = ((XmlNode)DomDataBase.instance().domDB[strDomDB[i]]).SelectNodes(strSort);  //食物排行时去掉所有餐都未添加的食物 

                    if (DomDataBase.instance().domDB["tempsortfood"] == null)
                    {
                        // The scratch document tempsortfood is made on first use with CreateNewDom
                        // and the shiwucaipu key, and its FK is emptied again after the loop.
                        CreateNewDom(strDomDB[1], "tempsortfood");
                    }
                    XmlNode tempsortfood = ((XmlDocument)DomDataBase.instance().domDB["tempsortfood"]).SelectSingleNode("//FK");
                    foreach (XmlNode node in arrFood)
                    {
                        // Working on a deep copy means the COMPARE attribute is never written into
                        // tempPantry1 itself.
                        XmlNode MBnode = node.CloneNode(true);
                        if (MBnode.SelectSingleNode(Nutrition) != null)
                        {
                            // COMPARE is the nutrient amount per 100 units of the WE weight, so
                            // items compare fairly whatever their portion size: 12 of the nutrient
                            // in a 200 portion gives 12*100/200 = 6. Items without that nutrient
                            // element get no COMPARE.
                            SetAttribute(MBnode, "COMPARE", (Double.Parse(MBnode.SelectSingleNode(Nutrition).InnerText) * 100 / Double.Parse(MBnode.Attributes["WE"].Value)).ToString());
                        }
                        // Appending through InnerXml re-parses FK's whole content on each pass;
                        // the copies then sit together under FK for the sort below.
                        tempsortfood.InnerXml += MBnode.OuterXml;
                    }
                    // Menu items are sorted by the computed COMPARE value. Every other source is
                    // sorted by the nutrient element itself, both numeric and descending.
                    arrCaiyao = (XPathNodeIterator)Function.GetOrderData("tempsortfood", "//MB", "@COMPARE", XmlSortOrder.Descending, XmlDataType.Number);
                }
                else
                {
                    arrCaiyao = (XPathNodeIterator)Function.GetOrderData(strDomDB[i], strSort, Nutrition, XmlSortOrder.Descending, XmlDataType.Number);
                }

                int nCount = 0;                   //排行数量
                // Each branch keeps at most 30 entries.
                XmlNode[] arrNode = new XmlNode[30];
                StringBuilder html = new StringBuilder();
                string strRep = "";
                while (arrCaiyao.MoveNext())
                {

                    // nCount counts only appended entries, so the loop stops after 30 distinct
                    // items.
                    if (nCount == 30)
                    {
                        break;
                    }

                    // A SEL element serves only as a parse container that turns the iterator's
                    // OuterXml back into a node. For menu items the text is changed from MB to FO,
                    // so every branch holds FO children.
                    arrNode[nCount] = ((XmlDocument)DomDataBase.instance().domDB[strDomDB[i]]).CreateElement("SEL");
                    arrNode[nCount].InnerXml = ("tempPantry1" == strDomDB[i] ? arrCaiyao.Current.OuterXml.Replace("MB", "FO") : arrCaiyao.Current.OuterXml);
                    // An entry whose ID matches the one just appended is skipped. nCount does not
                    // advance, so the skipped entry does not use one of the 30 slots and its array
                    // slot is reused.
                    if (strRep == arrNode[nCount].FirstChild.Attributes["ID"].Value)
                    {
                        continue;
                    }
                    strRep = arrNode[nCount].FirstChild.Attributes["ID"].Value;

                    // ImportNode is required because the parsed node belongs to the source
                    // document, not to SortTree.
                    thirdSorttremNode.AppendChild(((XmlDocument)DomDataBase.instance().domDB["SortTree"]).ImportNode(arrNode[nCount].FirstChild, true));
                    nCount = nCount + 1;


                }
            }
            ((XmlDocument)DomDataBase.instance().domDB["tempsortfood"]).SelectSingleNode("//FK").InnerXml = "";
            #endregion
        }

        //获取能量公式(诺-调用
        public static void GetEnergyGene()
        {
            // Standard is loaded on first use; the three factors below are read from it.
            if (DomDataBase.instance().domDB["Standard"] == null)
            {
                LoadXmlDom("Standard");
            }
            // SelectSingleNode("Energy") on the document matches only a root element named Energy.
            // Each of its KJ, PRO and FAT attributes falls back on its own to a default.
            XmlNode NodeGene = ((XmlDocument)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("Energy");
            double data;
            string[] arrBase = new string[3] { "KJ", "PRO", "FAT" };
            // When the node, the attribute or a parsable number is missing, KAL2KJ uses 4.184, the
            // kJ per kcal factor.
            if (NodeGene == null || NodeGene.Attributes[arrBase[0]] == null || !double.TryParse(NodeGene.Attributes[arrBase[0]].Value, out data))
            {
                KAL2KJ = 4.184;
            }
            else
            {
                KAL2KJ = data;
            }
            // Same fallback rule for PRO2KAL, with a default of 4.
            if (NodeGene == null || NodeGene.Attributes[arrBase[1]] == null || !double.TryParse(NodeGene.Attributes[arrBase[1]].Value, out data))
            {
                PRO2KAL = 4;
            }
            else
            {
                PRO2KAL = data;
            }
            // Same fallback rule for FAT2KAL, with a default of 9.
            if (NodeGene == null || NodeGene.Attributes[arrBase[2]] == null || !double.TryParse(NodeGene.Attributes[arrBase[2]].Value, out data))
            {
                FAT2KAL = 9;
            }
            else
            {
                FAT2KAL = data;
            }
        }
        //创建中餐标准(dri's
        public static XmlNode CreateDRIs(string Age, string Ratio)
        {
            if (DomDataBase.instance().domDB["Standard"] == null)
            {
                LoadXmlDom("Standard");

            }
            string strAge = Age;
            // Splitting on '.' truncates rather than rounds, so "6.9" looks up age group 6.
            string[] strA = strAge.Split('.');         //去小数点
            string intAge = strA[0];                   //除去小数点的年龄
            // The ID is compared unquoted, so the XPath compares numerically.
            XmlNode ND = ((XmlDocument)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("STS/ST/INTAKE/AG[@ID=" + intAge + "]");
            if (ND == null)
            {
                // An age with no matching group falls back to group 2.
                ND = ((XmlDocument)DomDataBase.instance().domDB["Standard"]).SelectSingleNode("STS/ST/INTAKE/AG[@ID=" + 2 + "]");
            }
            // With only one SEX entry, or with no ratio, the first SEX's NUTRITIONS is returned.
            // The clone lets callers edit the result without changing Standard.
            if (ND.SelectNodes("SEX").Count == 1 || Ratio == null)         //年均标准
            {
                return ND.SelectSingleNode("SEX/LA/NUTRITIONS").CloneNode(true);
            }
            else                                           //使用标准分离比
            {
                // Both clones are used, so the stored standard stays unchanged when the blended
                // values are written into ND1.
                XmlNode ND1 = ND.SelectSingleNode("SEX[@ID='男']/LA/NUTRITIONS").CloneNode(true);        //男子营养
                XmlNode ND2 = ND.SelectSingleNode("SEX[@ID='女']/LA/NUTRITIONS").CloneNode(true);        //女子营养
                // Ratio has the form "male:female". Each value becomes a weighted average: 2400
                // and 2000 with "3:2" give (2400*3 + 2000*2)/5 = 2240.00.
                string[] strS = Ratio.Split(':');
                int intCount = (int.Parse(strS[0])) + (int.Parse(strS[1]));
                // Children are paired by position, so both SEX entries need the same child order.
                for (int i = 0; i < ND1.ChildNodes.Count; i++)
                {
                    XmlNode ND7 = ND1.ChildNodes[i];
                    XmlNode ND8 = ND2.ChildNodes[i];
                    for (int j = 0; j < ND8.ChildNodes.Count; j++)
                    {
                        // Empty male values stay empty and are not blended.
                        if (ND7.ChildNodes[j].InnerText != "")
                        {
                            ND7.ChildNodes[j].InnerText = (((Function.DoubleParse(ND7.ChildNodes[j].InnerText)) * int.Parse(strS[0]) + (Function.DoubleParse(ND8.ChildNodes[j].InnerText)) * int.Parse(strS[1])) / intCount).ToString("F2");
                        }
                    }
                }
                // The male clone now holds the blended values.
                return ND1;
            }
        }
        /// <summary>
        /// 构建营养摘要
        /// </summary>
        /// <returns>营养摘要</returns>
        public static string BuildNutritionsByDay(string d, string meal)
        {

            XmlNodeList arrNutri = WeekPantry.xnNutrition.ChildNodes;            //获取营养素节点列表 
            int nSumCount = arrNutri.Count;

            //搜索出套餐分割的数据：早餐@午餐:400@晚餐
            string[] arrMealJiang = GetStandardMeal("1");

            string[] arrMeals = new string[] { meal };//餐的集合
            StringBuilder strNutritions = new StringBuilder();
            GetMealsRate(WeekPantry.xnPantry);
            double nSumEnergy = 0;   //该天的三餐能量和(KAL)  
            #region 计算总共的比例

            // The day's total kcal is the sum of every MB/CAL across all meals of day d in
            // tempPantry1.
            nSumEnergy = Function.Sum(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), "sum(//FO/DAY[@ID='" + d + "']/ME/F/MB/CAL)");
            // fSumP starts at 1 and loses a fixed share for each of meals 1, 3 and 5 that has no
            // energy: 0.27, 0.35 and 0.25.
            double fSumP = 1;              //总共的比例

            double nBreakfastCount = Function.Sum(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), "sum(//FO/DAY[@ID='" + d + "']/ME[@ID='1']/F/MB/CAL)");

            if (nBreakfastCount == 0)                                   //早餐无食物
            {
                // Example: with breakfast empty, fSumP is 0.73, so a 600 kcal meal in a 1200 kcal
                // day shows 600/1200*0.73*100 = 36.50.
                fSumP = fSumP - 0.27;
            }
            double nZhongCount = Function.Sum(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), "sum(//FO/DAY[@ID='" + d + "']/ME[@ID='3']/F/MB/CAL)");

            if (nZhongCount == 0)
            {
                fSumP = fSumP - 0.35;
            }
            double nAfternoonCount = Function.Sum(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), "sum(//FO/DAY[@ID='" + d + "']/ME[@ID='5']/F/MB/CAL)");
            if (nAfternoonCount == 0)
            {
                fSumP = fSumP - 0.25;
            }
            #endregion
            // arrMeals holds only the requested meal, so this loop appends a single record.
            for (int k = 0; k < arrMeals.Length; k++)
            {


                // The meal ID string selects the name, for example "3" picks index 2.
                strNutritions.Append(arrMealJiang[Int32.Parse(arrMeals[k]) - 1] + ",");//添加餐名

                double nMealCount = Function.Sum(((XmlDocument)DomDataBase.instance().domDB["tempPantry1"]), "sum(//FO/DAY[@ID='" + d + "']/ME[@ID='" + arrMeals[k] + "']/F/MB/CAL)");
                // Output is name, kcal, kJ, percent of day, then the meal structure. The percent
                // is "&nbsp;" when the day total is zero, which avoids dividing by zero. For
                // example, 600 kcal becomes 2510.40 kJ with the default factor of 4.184.
                strNutritions.Append(nMealCount.ToString("F2") + "," + (nMealCount * KAL2KJ).ToString("F2") + "," + ((nSumEnergy == 0) ? "&nbsp;" : ((nMealCount / nSumEnergy * fSumP * 100).ToString("F2")))
                    + "," + WeekPantry.arrMealsStruct[Int32.Parse(arrMeals[k]) - 1]);      //添加能量和总和

            }
            // The result is one comma-separated line: name, kcal, kJ, percent and meal structure.
            return strNutritions.ToString();
        }

        ///<summary>

        ///获得应用程序路径
        ///<param name="isback">非空为备份页调用</param>
        ///<returns>当前程序路径</returns></summary>
        public static string getAppPath(string isback)
        {

            // "1" gives the backup folder stored in Backups/@Path, or AppPath\BackUp when that is
            // empty. Any other value gives the program folder.
            if (isback == "1")
            {
                if (DomDataBase.instance().domDB["Backup"] == null)
                {
                    GetRootDomID("Backup", null, null, null, null, null);

                }
                XmlNode ND = ((XmlNode)DomDataBase.instance().domDB["Backup"]).SelectSingleNode("Backups");
                string strPath = ND.Attributes["Path"].Value;
                strPath = (strPath == "") ? AppFramework.AppPath + "\\BackUp" : strPath;
                // Backslashes become forward slashes, so "C:\App\BackUp" returns "C:/App/BackUp".
                return strPath.Replace("\\", "/");
            }
            else
            {
                return AppFramework.AppPath.Replace("\\", "/");

            }
        }

        ///<summary>
        /// 删除本地导出时生成的SchemeImport.xml文件
        /// </summary>
        public static void ClearFiles()
        {
            // BackUp calls this first, so the file is gone before the data folder is copied into
            // an archive.
            string fileName = DomDataBase.file2 + "schemeimport.xml";
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
        ///<summary>

        ///备份和导出数据
        ///<param name="no">非空为备份页调用</param>
        ///<param name="path">路径</param>
        ///</summary>
        public static string backUpDate(string no, string path)
        {
            string strFileName = "";
            try
            {
                //删除其它不必要的文件
                delElseFile();
                //创建新目录，把文件拷贝过来
                strFileName = BackUp(true,0);//默认先备份
                // "1" keeps the archive in a local folder. Any other value uploads it.
                if (no == "1")
                {
                    //转移到自定义备份文件夹
                    path = path == "" ? AppFramework.AppPath + "\\BackUp" : path;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // File.Move throws if a file of that name already exists in the target, and
                    // the outer catch then returns "2".
                    File.Move(DomDataBase.backUpPath + strFileName, path + "\\" + strFileName);
                    if (DomDataBase.instance().domDB["Backup"] == null)
                    {
                        GetRootDomID("Backup", null, null, null, null, null);

                    }
                    //修改backup.xml文件
                    XmlNode ND = ((XmlNode)DomDataBase.instance().domDB["Backup"]).SelectSingleNode("Backups");
                    // The chosen folder is stored as Backups/@Path, which getAppPath("1") later
                    // returns as the default.
                    ND.Attributes["Path"].Value = path;
                    // Each backup adds a record with its time, its file name without extension,
                    // and its folder with forward slashes. readRestoreDate filters and lists these
                    // records.
                    XmlElement ele = xml.CreateNode(ND, "Backup", null);
                    SetAttribute(ele, "Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                    SetAttribute(ele, "File", strFileName.Split('.')[0]);
                    SetAttribute(ele, "Path", path.Replace("\\", "/"));
                    DomDataBase.instance().Save("Backup");
                }
                else//导出
                {
                    //连接bs，出错返回
                    if (!reg.isReg)
                    {
                        // Upload requires registration, and the archive stays in backUpPath.
                        return "4";
                    }
                    try
                    {
                        // When isBackConnect returns false, nothing is uploaded and the method
                        // returns "3".
                        if (myBackupService.isBackConnect())
                        {
                            // "1" when the file existed and was handed to the uploader, "2" when
                            // it was not found.
                            if (singleThreadUploadFile(DomDataBase.backUpPath + strFileName,reg.ProductNo))
                            { return "1"; }
                            else
                            { return "2"; }
                        }
                        return "3";

                    }
                    catch
                    {
                        return "3";
                    }
                }
            }
            catch
            {
                // Any exception during deletion, backup, move or record update returns "2".
                return "2";
            }
            return "1";
        }
        public static bool singleThreadUploadFile(string fileName,string SN)
        {
            // The result reflects only whether the file exists; FileThread is built with 0, the
            // file length, the full path and the serial number.
            FileInfo f = new FileInfo(fileName);
            if (f.Exists)
            {
                FileThread file = new FileThread(0, (int)f.Length, f.FullName,SN);
                file.UploadFile(null);
                return true;
            }
            return false;
        }
        /// <summary>
        /// isBack true makes a timestamped full backup that includes the SQLite file. false makes
        /// an export in a folder named "User", where intexport is a bitmask of registry value
        /// attributes (1, 2, 4) choosing which documents go in.
        /// </summary>
        public static string BackUp(bool isBack,int intexport)
        {
            string filename = "";
            string fileexport = "export";
            ClearFiles();
            try
            {
                //查找目录
                if (Directory.Exists(DomDataBase.backUpPath))
                {
                    // Both the copy and the later deletes and moves work under backUpPath +
                    // filename.
                    filename = isBack ? DateTime.Now.ToString("yyyyMMddHHmmss") : "User";
                    Directory.CreateDirectory(DomDataBase.backUpPath + filename);
                    DomDataBase.instance().CopyDir(DomDataBase.file2, DomDataBase.backUpPath + filename, true);
                }
                XmlDocument xml = new XmlDocument();
                // The registry at xmlPath lists one element per document, with name and optional
                // is and value attributes.
                xml.Load(DomDataBase.xmlPath);
                XmlElement ele = xml.DocumentElement;
                XmlNodeList nodelist = ele.ChildNodes;
                //先循环把多余空白节点去掉，
                for (int i = 0; i < nodelist.Count; i++)
                {

                    // Documents marked is="0" are removed from the copy in both modes.
                    if (nodelist[i].Attributes.GetNamedItem("is") != null && nodelist[i].Attributes.GetNamedItem("is").Value == "0")
                    {
                        File.Delete(DomDataBase.backUpPath + filename + "\\" + nodelist[i].Attributes.GetNamedItem("name").Value + ".xml");
                    }
                    // An export also drops every document that has no value attribute, because
                    // only those with a value can be chosen by the bitmask.
                    if (!isBack && nodelist[i].Attributes.GetNamedItem("value") == null)
                    {
                        File.Delete(DomDataBase.backUpPath + filename + "\\" + nodelist[i].Attributes.GetNamedItem("name").Value + ".xml");
                    }
                }
                if (!isBack)//导出
                {
                    // The export folder is recreated empty, so files from an earlier export are
                    // not zipped again.
                    if (Directory.Exists(DomDataBase.backUpPath + fileexport))
                    {
                        Directory.Delete(DomDataBase.backUpPath + fileexport, true);
                    }
                    Directory.CreateDirectory(DomDataBase.backUpPath + fileexport);
                    //导出无论是哪个问题都要加入，只能这样写判断
                    for (int i = 1; i < 5; i++)
                    {
                        int readno = 1;
                        if (i == 4) { readno = 8; } else if (i == 3) { readno = 4; } else { readno = i; }

                        if (readno == 8)
                        {
                            XmlDocument xml2 = new XmlDocument();
                            if (DomDataBase.instance().domDB["Scheme"] == null)
                            {
                                LoadXmlDom("Scheme");
                            }
                            // The scheme is copied into a new document, so replacing each FO's
                            // content with GetSchemeNodeXml leaves the in-memory Scheme unchanged.
                            xml2.InnerXml = ((XmlDocument)DomDataBase.instance().domDB["Scheme"]).InnerXml;
                            XmlNodeList nodes = xml2.SelectNodes("//FO");
                            foreach (XmlNode node in nodes)
                            {
                                node.InnerXml = GetSchemeNodeXml(node.Attributes["ID"].Value);
                            }
                            Alritia.WebFramework.XmlHelper.SaveXml(DomDataBase.backUpPath + fileexport + "\\SchemeImport.xml", xml2, false);

                        }

                        else
                        {
                            if ((readno & intexport) != 0)
                            {
                                // The chosen document is moved, not copied, from the working
                                // folder into the export folder.
                                XmlNode nd = ele.SelectSingleNode("//Doms/Dom[@value='" + readno + "']");
                                File.Move(DomDataBase.backUpPath + filename + "\\" + nd.Attributes["name"].Value + ".xml", DomDataBase.backUpPath + fileexport + "\\" + nd.Attributes["name"].Value + ".xml");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed copy, move or load fails the backup or export, so no partial archive
                // is zipped and returned as done.
                throw;
            }
            // A full backup also includes Data\sbdata.db when present, overwriting any copy of
            // that name.
            if (isBack)//备份
            {

                String strPath = AppFramework.AppPath + "\\Data\\sbdata.db";
                if (File.Exists(strPath))
                {
                    File.Copy(strPath, DomDataBase.backUpPath + filename + "\\" + "sbdata.db", true);

                }
                // The working folder is zipped into a .db archive beside it.
                Zip.ZipFile(DomDataBase.backUpPath + filename, DomDataBase.backUpPath + filename + ".db");
            }
            else
            {
                // An export zips the export folder instead, into "User.db".
                Zip.ZipFile(DomDataBase.backUpPath + fileexport, DomDataBase.backUpPath + filename + ".db");
            }
            // The working folder is removed, leaving the .db archive and, for an export, the
            // export folder.
            Directory.Delete(DomDataBase.backUpPath + filename, true);
            return filename + ".db";
        }
        public static string readRestoreDate(string str)
        {
            // str holds start date, end date and source flag, separated by Sp.s1. A flag of "1"
            // lists local records and any other value asks the server.
            string[] arrByd = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);//分割时间和文件名,"-"
            string strImg = arrByd[2];
            StringBuilder sb = new StringBuilder();
            string firstDate, secondDate;
            try
            {
                //连接bs，出错返回
                if (!reg.isReg)
                {
                    return "4";
                }
                // Dashes are removed so the dates match the yyyyMMdd form compared in the filter
                // below.
                firstDate = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[0].Replace("-", "");
                secondDate = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[1].Replace("-", "");

                if (strImg == "1")
                {
                    if (DomDataBase.instance().domDB["Backup"] == null)
                    {
                        GetRootDomID("Backup", null, null, null, null, null);

                    }
                    XmlNode nd = (XmlNode)DomDataBase.instance().domDB["Backup"];
                    // Time is stored as "yyyy-MM-dd HH:mm"; with dashes removed, its first 8
                    // characters are yyyyMMdd. XPath 1.0 turns both sides of <= and >= into
                    // numbers, so the range check is numeric and includes both ends.
                    XmlNodeList nds = nd.SelectNodes("//Backups/Backup[substring(translate(@Time,'-',''),1,8)<='" + secondDate + "' and substring(translate(@Time,'-',''),1,8)>='" + firstDate + "']");
                    for (int i = 0; i < nds.Count; i++)
                    {
                        // Each record is File, Time and Path joined by Sp.s3, and records are
                        // joined by Sp.s2.
                        sb.Append(nds[i].Attributes["File"].Value + Sp.s3 + nds[i].Attributes["Time"].Value + Sp.s3 + nds[i].Attributes["Path"].Value + Sp.s2);
                    }
                    // Only the trailing separator is removed, and an empty result is left
                    // unchanged.
                    if (sb.Length >= Sp.s2.Length)
                    {
                        sb.Remove(sb.Length - Sp.s2.Length, Sp.s2.Length);
                    }

                }
                else
                {
                    //连接服务器获得文件名称
                    try
                    {
                        if (myBackupService.isBackConnect())
                        {
                            string info;

                            // The server receives start date, end date and the product number
                            // joined by Sp.s1. A non-empty info means the server reported an
                            // error.
                            sb.Append(myBackupService.getBackUpPoints(str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[0] + Sp.s1 + str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[1] + Sp.s1 + reg.ProductNo, out info));
                            if (info != "")
                            {
                                return "2";
                            }
                        }
                    }
                    catch
                    {
                        return "3";
                    }



                }
            }
            catch
            {
                return "2";
            }
            // Success is "1", then φ, then the list. When the server is not connected, the list is
            // empty but the result is still "1φ".
            return ("1"+"φ"+sb.ToString());
        }
        ///<summary>

        ///恢复选项

        ///</summary>
        public static string restoreDate(string no, string v1, string v2)
        {
            try
            {
                if (!reg.isReg)
                {
                    return "4";
                }
                // For local restore, v1 is either a full path containing ".db" or a bare name that
                // is joined with folder v2, so "abc" with folder "D:\bk" gives "D:\bk\abc.db".
                string fileNam = v1 + ".db";
                //本地恢复包括导入
                if (no == "1" || no == "3")
                {
                    fileNam = v1.LastIndexOf(".db") > 0 ? v1 : Path.Combine(v2, fileNam);
                    // Restore returns "0" on failure, which maps to "2". Codes "1" and "3" take
                    // this same local path.
                    string str = DomDataBase.instance().Restore(fileNam, true);
                    if (str == "0")
                    {
                        return "2";
                    }
                }
                else
                {
                    try
                    {
                        if (myBackupService.isBackConnect())
                        {
                            // For server restore, v2 is passed as the serial number. The archive
                            // is downloaded into backUpPath, restored, and the downloaded copy
                            // deleted, whatever the restore result.
                            if (revert(v2, fileNam, DomDataBase.backUpPath))
                            {
                                string str = DomDataBase.instance().Restore(DomDataBase.backUpPath + fileNam, true);
                                System.IO.File.Delete(DomDataBase.backUpPath + fileNam);
                                return str == "0" ? "2" : "1";

                            }
                            else
                            {
                                return "2";
                            }

                        }
                        // "3" when the service is not connected.
                        return "3";
                    }
                    catch
                    {
                        return "3";
                    }
                }
            }
            catch
            {
                return "2";
            }
            return "1";

        }

        private static bool revert(string SN, string fileName, string path)
        {
            // A null download returns false. Otherwise FileMode.Create replaces any file of the
            // same name with the bytes received.
            byte[] res = myBackupService.getBackupFile(SN, fileName);
            if (res != null)
            {
                FileStream fs = new FileStream(path + "\\" + fileName, FileMode.Create);
                fs.Write(res, 0, res.Length);
                fs.Close();
                return true;

            }
            return false;
        }
         
        /// <summary>
        /// 初始化系统
        /// </summary>
        /// <returns></returns>
        public static string systemRestore()
        {
            try
            {
                // The registry is reloaded from disk before the documents are reset.
                DomDataBase.instance().LoadXml("DomDB", DomDataBase.xmlPath);
                XmlDocument xml = DomDataBase.instance().GetDom("DomDB");
                XmlNodeList doms = xml.SelectNodes("//Dom[@place = 'user' and not(@is)]");
                // Only these documents are reset. Each is loaded first if it is not yet in memory.
                string[] arrDom = new string[] {
                    "shiwucaipu" , "caiyaoshipu" , "Scheme", "crowd", "MedicalHis", "MedicalXml","PhysicalHis", "PhysicalXml", "NumberOfMeal","Attendance", "NAttendance", "Class" , "Pantryplan" ,"HealthXml" ,"RecipeXml" ,"Redeploy" ,"FatRecord","Nutrition"
                };
                foreach (string s in arrDom)
                {
                    if (DomDataBase.instance().domDB[s] == null)
                    {
                        LoadXmlDom(s);
                    }
                    if (s == "crowd")
                    {
                        XmlNodeList nodes = ((XmlNode)DomDataBase.instance().domDB[s]).SelectNodes("//FO");
                        // Looping backward keeps the remaining indexes valid while group nodes are
                        // removed.
                        for (int i = nodes.Count - 1; i > -1; i--)
                        {
                            string path1 = DomDataBase.instance().temp + @"zip2\" + nodes[i].Attributes["ID"].Value + ".xml";
                            string path2 = DomDataBase.instance().temp + @"zip2\" + nodes[i].Attributes["ID"].Value + "After.xml";
                            // The group "所有成员" is kept with default settings, and its two
                            // per-group documents have FK emptied, are saved and reloaded. Every
                            // other group is removed.
                            if (nodes[i].Attributes["TYPE"].Value == "所有成员")
                            {
                                nodes[i].SelectSingleNode("AG").InnerXml = "0";
                                nodes[i].SelectSingleNode("QU").InnerXml = "0";
                                nodes[i].SelectSingleNode("PR").InnerXml = "1:1";
                                nodes[i].SelectSingleNode("LS").InnerXml = "否";
                                nodes[i].SelectSingleNode("CH").InnerXml = "";
                                nodes[i].SelectSingleNode("ME").InnerXml = "早餐@午餐@晚餐";
                                string[] str = { nodes[i].Attributes["ID"].Value, nodes[i].Attributes["ID"].Value + "After" };//新旧菜肴(假状态)
                                for (int k = 0; k < 2; k++)
                                {
                                    if ( DomDataBase.instance().domDB[str[k]] == null)
                                    {
                                        LoadXmlDom(str[k]);
                                    }
                                    XmlNode nd = ((XmlNode)DomDataBase.instance().domDB[str[k]]).SelectSingleNode("//FK");
                                    nd.InnerXml = "";
                                    DomDataBase.instance().Save(str[k]);
                                    LoadXmlDom(str[k]);
                                }
                            }
                            else
                            {
                                // Deleting the removed group's two files in temp zip2 is best
                                // effort, so a failure here does not stop the reset.
                                nodes[i].ParentNode.RemoveChild(nodes[i]);
                                try
                                {
                                    System.IO.File.Delete(path1);
                                    System.IO.File.Delete(path2);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else if (s == "Nutrition")
                    {
                        //营养素显示操作
                        XmlNodeList arrList = ((XmlNode)DomDataBase.instance().domDB[s]).SelectNodes("//Nutrition");
                        for (int i = 0; i < arrList.Count; i++)
                        {
                            // All nutrients are hidden first, then the 12 listed are shown again.
                            // A listed N2 that is missing makes node null, and the method returns
                            // "2".
                            arrList[i].Attributes["IS"].Value = "0";
                        }
                        string[] arr = new string[] { "CAL", "PRO", "FAT", "VA", "VA2", "VB1", "VB2", "VC", "CARO", "CA", "FE", "ZN" };
                        for (int i = 0; i < arr.Length; i++)
                        {
                            XmlNode node = ((XmlNode)DomDataBase.instance().domDB[s]).SelectSingleNode("//Nutrition[@N2='" + arr[i] + "']");
                            node.Attributes["IS"].Value = "1";
                            DomDataBase.instance().Save(s);
                            LoadXmlDom(s);
                        }
                    }
                    else
                    {
                        // Every other listed document has its FK emptied, saved and reloaded. One
                        // without FK is left unchanged.
                        XmlNode nd = ((XmlNode)DomDataBase.instance().domDB[s]).SelectSingleNode("//FK");
                        if (nd != null)
                        {
                            nd.InnerXml = "";
                            DomDataBase.instance().Save(s);
                            LoadXmlDom(s);
                        }
                    }
                }
                //学校
                if (DomDataBase.instance().domDB["School"] == null)
                {
                    LoadXmlDom("School");
                }
                // Only the school's Name and City text is cleared, and only where those elements
                // exist.
                XmlNode NDschool1 = ((XmlNode)DomDataBase.instance().domDB["School"]).SelectSingleNode("//Name");
                if (NDschool1 != null)
                {
                    NDschool1.InnerText = "";
                }
                XmlNode NDschool2 = ((XmlNode)DomDataBase.instance().domDB["School"]).SelectSingleNode("//City");
                if (NDschool2 != null)
                {
                    NDschool2.InnerText = "";
                }
                DomDataBase.instance().Save("School");
                // RestoreToBegin runs last, after every listed document and School have been
                // saved.
                DomDataBase.instance().RestoreToBegin();
            }
            catch (Exception)
            {
                // Any exception returns "2", and documents saved before the failure stay reset.
                return "2";
            }
            return "1";
        }
        /// <summary>
        /// 初始化系统
        /// </summary>
        /// <returns></returns>
        public static string cgsystemRestore()
        {
            // The SQLite file is under the startup folder's Data directory, the same file BackUp
            // adds to full backups.
            string dataFile = Application.StartupPath + "\\Data\\sbdata.db";
            string connStr = CreateSQLiteConnectionString(dataFile);
            SQLiteConnection sqlite = null;

            try
            {
                sqlite = new SQLiteConnection(connStr);//下面的 Close 关闭它（using 释放后读 State 会抛出）
                {
                    sqlite.Open();//打开数据库 

                    // Each cg_ table is emptied and its sqlite_sequence counter is set to 0, so
                    // AUTOINCREMENT ids start again at 1. All statements run in one call with no
                    // explicit transaction, so a failure partway leaves the earlier tables already
                    // emptied.
                    string sql = "delete from cg_bjinfo;update sqlite_sequence set seq=0 where name='cg_bjinfo';delete from cg_gysinfo;update sqlite_sequence set seq=0 where name='cg_gysinfo';delete from cg_gyslb;update sqlite_sequence set seq=0 where name='cg_gyslb';delete from cg_linker;update sqlite_sequence set seq=0 where name='cg_linker';delete from cg_cgjhmxb;update sqlite_sequence set seq=0 where name='cg_cgjhmxb';delete from cg_cgjhzb;update sqlite_sequence set seq=0 where name='cg_cgjhzb';delete from cg_foodcgd;update sqlite_sequence set seq=0 where name='cg_foodcgd';delete from cg_foodcgdmx;update sqlite_sequence set seq=0 where name='cg_foodcgdmx';delete from cg_kcb;update sqlite_sequence set seq=0 where name='cg_kcb';delete from cg_kcmx;update sqlite_sequence set seq=0 where name='cg_kcmx';delete from cg_kcpdhz;update sqlite_sequence set seq=0 where name='cg_kcpdhz';delete from cg_kcpdmx;update sqlite_sequence set seq=0 where name='cg_kcpdmx';delete from cg_lydmxb;update sqlite_sequence set seq=0 where name='cg_lydmxb';delete from cg_lydzb;update sqlite_sequence set seq=0 where name='cg_lydzb';delete from cg_rkdmx;update sqlite_sequence set seq=0 where name='cg_rkdmx';delete from cg_rkdzb;update sqlite_sequence set seq=0 where name='cg_rkdzb';delete from cg_yfzd;update sqlite_sequence set seq=0 where name='cg_yfzd';delete from cg_yfzdmcb;update sqlite_sequence set seq=0 where name='cg_yfzdmcb';delete from cg_yfzdzb;update sqlite_sequence set seq=0 where name='cg_yfzdzb';delete from cg_ysdzinfo;update sqlite_sequence set seq=0 where name='cg_ysdzinfo';delete from cg_ysinfo;update sqlite_sequence set seq=0 where name='cg_ysinfo';delete from cg_foodrelation;update sqlite_sequence set seq=0 where name='cg_foodrelation';";

                    SQLiteCommand cmd = new SQLiteCommand(sql, sqlite);
                    cmd.ExecuteNonQuery();
                }
                if (sqlite.State != ConnectionState.Closed)
                {
                    sqlite.Close();
                }
            }
            catch (Exception)
            {
                // Any failure to open the database or run a statement returns "2".
                return "2";
            }
            finally
            {
                // The finally block closes a connection that an exception left open.
                if (sqlite != null && sqlite.State != ConnectionState.Closed)
                {
                    sqlite.Close();
                }
            }
            return "1";
        }
    }
}
