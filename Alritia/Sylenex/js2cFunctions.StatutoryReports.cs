/*
 * Turns the yearly rows of the ReportHtml table into report data for screens and for sending out.
 * Upload and export read the rows for one year (parnum), convert each tablebody with dataToXml and
 * save it as an XML file under the temp shbdata folder, then package that folder. Upload sends the
 * package through FileThread when the backup service is connected. Export adds two small text
 * files, zips everything and lets the user save the zip. The other methods save, find, delete and
 * list ReportHtml rows, build starting JSON per report type, fetch and read a check.xml file, and
 * build aligned HTML columns of food names and weights; the screen methods call
 * altertableReportHtml before touching the newer columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Json;
using System.IO.Compression;
using System.Net.Sockets;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Net.Mail;
using System.Management;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 子食物名称和重量
        /// </summary>
        /// <param name="xnlSubfood"></param>
        /// <param name="datefontsize"></param>
        /// <returns></returns>
        public static string[] GetSubFood(XmlNodeList xnlSubfood, string datefontsize)
        {
            // Builds two HTML strings, names and weights, that line up div by div, so row n of one
            // column always matches row n of the other. Every node must carry an ID of at least
            // two characters, because the first two characters are passed to GetIDFromPrefix. When
            // the second element of its result is "1", the node itself gives one row: its NA and
            // its raw C text. Otherwise a node with a C attribute gives one row per MB child.
            // Nodes that match neither case add nothing.
            StringBuilder sbName = new StringBuilder();
            StringBuilder sbWeight = new StringBuilder();
            // Both columns use the same 18px row height, so the name and weight divs stay level
            // even though they use different fonts.
            string nameHeight = "18px";
            string marginTop = " margin-top:1px;";
            string weightHeight = "18px";
            string weightFont = "font-size:13pt;";
            for (int m = 0; m < xnlSubfood.Count; m++)
            {
                string foodid = xnlSubfood[m].Attributes["ID"].Value;
                string[] prefix = GetIDFromPrefix(foodid.Substring(0, 2));
                if (prefix[1] == "1")
                {
                    string name = xnlSubfood[m].Attributes["NA"].Value;
                    // Names longer than 8 characters are cut to their first 8, so a 10-character
                    // name shows only 8 and does not stretch the nowrap column.
                    sbName.Append("<div style='" + marginTop + "border:solid 0px black;height:" + nameHeight + ";" + datefontsize +
                        ";width:100%;white-space:nowrap;'>" + (name.Length > 8 ? name.Substring(0, 8) : name) + "</div>" + Sp.s5);
                    sbWeight.Append("<div style='" + marginTop + "border:solid 0px black;height:" + weightHeight + ";" + weightFont +
                        ";;width:100%;white-space:nowrap;'>" + xnlSubfood[m].Attributes["C"].Value + "</div>" + Sp.s5);
                }
                else if (xnlSubfood[m].Attributes["C"] != null)
                {
                    Function.DoubleParse(xnlSubfood[m].Attributes["C"].Value);
                    XmlNodeList mbList = xnlSubfood[m].SelectNodes("MB");
                    for (int k = 0; k < mbList.Count; k++)
                    {
                        // Only the last MB of a node gets the 1px top margin; the rows above it
                        // get none. This matches the margin that a single-row node always gets.
                        string style = k == mbList.Count - 1 ? marginTop : "";
                        GetFoodorDish(mbList[k].Attributes["ID"].Value);
                        string name = mbList[k].Attributes["NA"].Value;
                        sbName.Append("<div style='" + style + "border:solid 0px black;height:" + nameHeight + ";" + datefontsize +
                            ";width:100%;white-space:nowrap;'>" + (name.Length > 8 ? name.Substring(0, 8) : name) + "</div>" + Sp.s5);
                        // WE must parse as a number, and it is shown with two decimals, so "12.5"
                        // becomes "12.50". Unlike the single-row case, which prints C exactly as
                        // stored.
                        double weight = double.Parse(mbList[k].Attributes["WE"].Value);
                        sbWeight.Append("<div style='" + style + "border:solid 0px black;height:" + weightHeight + ";" + weightFont +
                            ";width:100%;white-space:nowrap;'>" + weight.ToString("F2") + "</div>" + Sp.s5);
                    }
                }
            }
            return new string[] { sbName.ToString(), sbWeight.ToString() };
        }

        /// <summary>
        /// 上报
        /// </summary>
        /// <param name="stryear"></param>
        /// <returns></returns>
        public static String UploadSHBReport(string stryear)
        {
            // Without a product number nothing is read or written and "-3" is returned. The number
            // is also sent with the package.
            if (reg.ProductNo == "")
            {
                return "-3";
            }
            // parnum holds the year. A year that is not numeric becomes "parnum= NULL", which
            // matches no rows under SQL comparison rules, so no files are written.
            string swhere = " parnum=" + SqlNumberOrNull(stryear);
            string errmsg = "";
            string sql = "select [tableid],tablebody,printtype,id from ReportHtml where " + swhere;
            IDataReader dr = null;
            XmlDocument xmlDoc = null;
            // The folder and package paths are built by plain string joining. So shbdata and
            // shbdata.db sit directly after whatever temp holds, which therefore needs its own
            // closing separator.
            string filepath = DomDataBase.instance().temp;
            string muldir = "shbdata";
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out errmsg);
                if (dr != null)
                {
                    // The shbdata folder is only cleared and refilled when the backup service
                    // answers. Otherwise "-1" comes back and the disk is left as it was.
                    if (myBackupService.isBackConnect())
                    {
                        // Each upload starts from an empty folder and no package, so only this
                        // year's tables are sent.
                        if (Directory.Exists(filepath + muldir))
                        {
                            Directory.Delete(filepath + muldir, true);
                        }
                        // File.Delete does not throw when the file is absent, so a first run with
                        // no older package passes here.
                        File.Delete(filepath + muldir + ".db");
                        if (!Directory.Exists(filepath + muldir))
                        {
                            Directory.CreateDirectory(filepath + muldir);
                        }
                        string sqlstr = "";
                        while (dr.Read())
                        {
                            string strxml = dr[1].ToString();
                            // Each tablebody is converted by dataToXml with its tableid and "1",
                            // then loaded as XML. Malformed output makes LoadXml throw, which ends
                            // in "0".
                            strxml = dataToXml(dr[0].ToString(), strxml, "1");
                            xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(strxml);
                            // The file name is tableid followed by printtype, so table eb_jtetbj
                            // with printtype 2 is saved as eb_jtetbj2.xml.
                            Alritia.WebFramework.XmlHelper.SaveXml(filepath + muldir + @"\" + dr[0].ToString() + dr[2].ToString() + ".xml", xmlDoc, false);
                            // The shstate updates are only collected here. They run after the
                            // upload returns a non-empty answer, so rows are marked 2 only when
                            // their package was sent.
                            sqlstr += " update ReportHtml set shstate=2 where id=" + dr[3].ToString() + ";";
                        }
                        dr.Close();
                        string packagePath = filepath + muldir + ".db";
                        // With no rows the folder stays empty and is not zipped, so the package
                        // check below returns "-2".
                        if ((Directory.Exists(filepath + muldir) && Directory.GetFiles(filepath + muldir).Length > 0))
                            Zip.ZipFile(filepath + muldir, packagePath);
                        if (!File.Exists(packagePath))
                        {
                            return "-2";//导出文件出错
                        }
                        // The unit settings are checked in turn and the first empty one decides
                        // the code: 2 for dljgmc, 3 for regioncode, then 4 for address, mobile or
                        // lrr. dljgmc falls back to GetSchoolName when the attribute or config
                        // node is missing. The other settings fall back to empty. These checks run
                        // after packaging, so the package is left on disk when one fails.
                        XmlNode configNode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports/Config");
                        string dljgmc = (configNode != null && configNode.Attributes["dljgmc"] != null) ?
                            configNode.Attributes["dljgmc"].Value : GetSchoolName();
                        if (dljgmc == "")
                        {
                            return "2";//单位未填写，问题不上报
                        }
                        string regioncode = (configNode != null && configNode.Attributes["regioncode"] != null) ?
                            configNode.Attributes["regioncode"].Value : "";
                        if (regioncode == "")
                        {
                            return "3";//请在系统管理，运行设置里，填写单位所属地区的代码，再上报数据
                        }
                        string address = (configNode != null && configNode.Attributes["address"] != null) ?
                            configNode.Attributes["address"].Value : "";
                        if (address == "")
                        {
                            return "4";//地址，手机、联系人未维护
                        }
                        string mobile = (configNode != null && configNode.Attributes["mobile"] != null) ?
                            configNode.Attributes["mobile"].Value : "";
                        if (mobile == "")
                        {
                            return "4";//地址，手机、联系人未维护
                        }
                        string lrr = (configNode != null && configNode.Attributes["lrr"] != null) ?
                           configNode.Attributes["lrr"].Value : "";
                        if (lrr == "")
                        {
                            return "4";//地址，手机、联系人未维护
                        }
                        FileInfo fi = new FileInfo(packagePath);
                        int startPos = 0;
                        // The whole package is described from offset 0 to its full length.
                        int fileLen = (int)fi.Length;
                        string FullName = fi.FullName;
                        string ProductNo = reg.ProductNo;
                        string year = stryear;
                        string county = regioncode;
                        string unit = dljgmc;
                        // The contact details travel as one string: lrr, address and mobile joined
                        // with Sp.s1.
                        string Map = lrr + Sp.s1 + address + Sp.s1 + mobile;
                        FileThread myft = new FileThread(startPos, fileLen, FullName, ProductNo, year, county, unit, Map);
                        string str = myft.UploadSHBZJReportFile();
                        // An empty answer means nothing was accepted, so the collected shstate
                        // updates are skipped.
                        if (str == "")
                        {
                            return "-4";//数据平台中,没找到
                        }
                        if (sqlstr != "")
                        {

                            // The batch is split on ';', so each collected update becomes one
                            // statement.
                            string[] sqlarr = sqlstr.Split(';');
                            AccessSQL.ExecuteNonQuery(sqlarr, out errmsg);
                            // SaveAllToZip runs only after the shstate updates have been applied.
                            DomDataBase.instance().SaveAllToZip(0);
                        }
                    }
                    else
                    {
                        return "-1";//数据备份平台未连接
                    }
                }
            }
            catch (Exception fe)
            {
                // Any exception from the query, file work, XML loading or upload ends here. The
                // finally block still closes the reader.
                return "0";//上报数据过程中,出现错误
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            // "1" is also returned when ExecuteReader gives back null, because then every step
            // above is skipped.
            return "1";
        }

        /// <summary>
        /// 导出上报数据
        /// </summary>
        /// <param name="stryear"></param>
        /// <returns></returns>
        public static string ExportSHBReport(string stryear)
        {
            // Export applies the same product-number rule as upload, but it needs no backup
            // connection and changes no shstate. The query therefore leaves out the id column.
            if (reg.ProductNo == "")
            {
                return "-3";
            }
            string swhere = " parnum=" + SqlNumberOrNull(stryear);
            string errmsg = "";
            string sql = "select [tableid],tablebody,printtype from ReportHtml where " + swhere;
            IDataReader dr = null;
            XmlDocument xmlDoc = null;
            string filepath = DomDataBase.instance().temp;
            // The same shbdata folder is used by upload, so one run's files replace the other's.
            string muldir = "shbdata";
            // shbdata is emptied first, and the timestamped subfolder (format yyyyMMddHHmmss)
            // holds this export's XML files.
            string nowtoday = DateTime.Now.ToString("yyyyMMddHHmmss");
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out errmsg);
                if (dr != null)
                {
                    // Deleting shbdata also removes older timestamp folders, packages and the
                    // yey.txt and link.txt files, so the zip holds only this run.
                    if (Directory.Exists(filepath + muldir))
                    {
                        Directory.Delete(filepath + muldir, true);
                    }
                    if (!Directory.Exists(filepath + muldir + @"\" + nowtoday))
                    {
                        Directory.CreateDirectory(filepath + muldir + @"\" + nowtoday);
                    }
                    while (dr.Read())
                    {
                        string strxml = dr[1].ToString();
                        strxml = dataToXml(dr[0].ToString(), strxml, "1");
                        xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(strxml);
                        Alritia.WebFramework.XmlHelper.SaveXml(filepath + muldir + @"\" + nowtoday + @"\" + dr[0].ToString() + dr[2].ToString() + ".xml", xmlDoc, false);
                    }
                    dr.Close();
                    // The package is placed in shbdata next to its timestamp folder and named
                    // after the same stamp, not inside the folder it packs.
                    string packagePath = filepath + muldir + @"\" + nowtoday + ".db";
                    if ((Directory.Exists(filepath + muldir + @"\" + nowtoday) && Directory.GetFiles(filepath + muldir + @"\" + nowtoday).Length > 0))
                        Zip.ZipFile(filepath + muldir + @"\" + nowtoday, packagePath);
                    if (!File.Exists(packagePath))
                    {
                        return "-2";//导出文件出错
                    }
                    // Same order of checks and same codes as upload; here they run before any text
                    // file is written.
                    XmlNode configNode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports/Config");
                    string dljgmc = (configNode != null && configNode.Attributes["dljgmc"] != null) ?
                        configNode.Attributes["dljgmc"].Value : GetSchoolName();
                    if (dljgmc == "")
                    {
                        return "2";//单位未填写，问题不上报
                    }
                    string regioncode = (configNode != null && configNode.Attributes["regioncode"] != null) ?
                        configNode.Attributes["regioncode"].Value : "";
                    if (regioncode == "")
                    {
                        return "3";//请在系统管理，运行设置里，填写单位所属地区的代码，再上报数据
                    }
                    string address = (configNode != null && configNode.Attributes["address"] != null) ?
                        configNode.Attributes["address"].Value : "";
                    if (address == "")
                    {
                        return "4";//地址，手机、联系人未维护
                    }
                    string mobile = (configNode != null && configNode.Attributes["mobile"] != null) ?
                        configNode.Attributes["mobile"].Value : "";
                    if (mobile == "")
                    {
                        return "4";//地址，手机、联系人未维护
                    }
                    string lrr = (configNode != null && configNode.Attributes["lrr"] != null) ?
                        configNode.Attributes["lrr"].Value : "";
                    if (lrr == "")
                    {
                        return "4";//地址，手机、联系人未维护
                    }
                    string yeyPath = filepath + muldir + @"\yey.txt";
                    // yey.txt holds the year, region code and dljgmc_ProductNo joined with Sp.s1.
                    // GetCheckFileInfo builds its path on the server from the same three values.
                    File.WriteAllText(yeyPath, stryear + Sp.s1 + regioncode + Sp.s1 + dljgmc + "_" + reg.ProductNo, Encoding.UTF8);
                    string linkPath = filepath + muldir + @"\link.txt";
                    // link.txt holds lrr, address and mobile joined with Sp.s3, where upload joins
                    // them with Sp.s1.
                    File.WriteAllText(linkPath, lrr + Sp.s3 + address + Sp.s3 + mobile, Encoding.UTF8);
                    // The XML folder is removed once its .db package exists, so the zip below
                    // takes this run's package instead of its loose XML.
                    if (Directory.Exists(filepath + muldir + @"\" + nowtoday))
                    {
                        Directory.Delete(filepath + muldir + @"\" + nowtoday, true);
                    }
                    // shbdata.zip is written beside the shbdata folder and not inside it, so the
                    // zip does not include itself. It ends up holding the timestamp package,
                    // yey.txt and link.txt.
                    string packagePath1 = filepath + muldir + ".zip";
                    Zip.ZipFile(filepath + muldir, packagePath1);
                    // A WinForms dialog is created here, so the method must run on a thread that
                    // can show forms. Its default file name is the temp zip path.
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.FileName = packagePath1;
                    saveFileDialog1.Filter = "Zip (*.rar)|*.zip";
                    saveFileDialog1.Title = "导出上报数据";
                    saveFileDialog1.RestoreDirectory = true;
                    saveFileDialog1.AddExtension = true;
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen file is overwritten if it exists. Cancelling skips the copy
                        // but the method still returns "1".
                        File.Copy(packagePath1, saveFileDialog1.FileName, true);
                    }
                }
            }
            catch (Exception fe)
            {
                return "0";//上报数据过程中,出现错误
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return "1";

        }

        /// <summary>
        /// 是否存在统计报表
        /// </summary>
        /// <param name="tableid"></param>
        /// <param name="niandu"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static String IsExistStatisticsSHBReports(string tableid, string niandu, string location)
        {
            // Looks up the id of an existing row for this table and year. It returns the id as
            // text, or "0" when none is found.
            string swhere = " tableid='" + SqlText(tableid) + "' and parnum=" + SqlNumberOrNull(niandu);
            if (tableid == "eb_jtetbj")
            {
                // Only eb_jtetbj keeps separate rows per location. Location "1" maps to printtype
                // 2, "2" maps to 3, and anything else maps to 1. StatisticsSHBReportsById reads
                // these values back as 本市, 外地 and 全园.
                swhere += " and printtype='" + (location == "1" ? "2" : (location == "2" ? "3" : "1")) + "'";
            }
            else
            {
                swhere += " and printtype='1'";
            }
            string errmsg = "";
            string sql = "select id from ReportHtml where " + swhere;
            // ExecuteScalar gives the id of the first matching row, so when several rows match,
            // only one id comes back.
            object idret = AccessSQL.ExecuteScalar(sql, out errmsg);
            if (idret == null || idret.ToString() == "")
            {
                return "0";
            }
            return idret.ToString();
        }

        /// <summary>
        /// 删除统计报表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static String DeleteStatisticsSHBReports(string id)
        {
            // A non-numeric id becomes "id= NULL", which deletes nothing. The text returned is
            // whatever ExecuteNonQuery reports, as a string.
            string swhere = " id=" + SqlNumberOrNull(id);
            string errmsg = "";
            string sql = "delete from ReportHtml where " + swhere;
            return AccessSQL.ExecuteNonQuery(sql, out errmsg).ToString();
        }

        /// <summary>
        /// 通过id统计报表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static String StatisticsSHBReportsById(string id)
        {
            // Rebuilds the saved JSON of one row with extra fields and escapes it for embedding.
            // It returns "" when the id matches no row. Unlike the other entry points it has no
            // catch, so errors reach the caller after the reader is closed.
            string swhere = " id=" + SqlNumberOrNull(id);
            string errmsg = "";
            string sql = "select tablebody,printtype,tableid,parnum from ReportHtml where " + swhere;
            IDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            StringBuilder sbqtydata = new StringBuilder();
            string niandu;
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out errmsg);
                niandu = "";
                if (dr != null && dr.Read())
                {
                    // tablebody is taken to be JSON object text. Its closing brace is removed so
                    // more fields can be added, and a comma is added before them.
                    sbqtydata.Append(dr[0].ToString().TrimEnd('}') + ",");
                    if (dr[1].ToString() != "1")
                    {
                        // printtype 2 gives 本市 and any other value except 1 gives 外地. printtype 1
                        // adds hjfl00 only for eb_jtetbj, where it is 全园.
                        sbqtydata.Append("\"hjfl00\":\"" + (dr[1].ToString() == "2" ? "本市" : "外地") + "\",");
                    }
                    else if (dr[2].ToString() == "eb_jtetbj")
                    {
                        sbqtydata.Append("\"hjfl00\":\"全园\",");
                    }
                    niandu = dr["parnum"].ToString();
                }
                else
                {
                    return "";
                }
                // The unit name here always comes from GetSchoolName, not from the dljgmc setting
                // that upload and export check.
                sbqtydata.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                sbqtydata.Append("\"yyyymm\":\"" + niandu + "\"}");
                // Every double quote is escaped, so {"a":"1" turns into {\"a\":\"1\", and the
                // result can sit inside a double-quoted string.
                sb.Append(sbqtydata.ToString().Replace("\"", "\\\""));
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 得到校验数据文件
        /// </summary>
        /// <returns></returns>
        public static string GetCheckFileInfo(string stryear)
        {
            // Returns a code, then Sp.s1, then the array from getCheckinfo, except that the early
            // returns -3, -1 and -2 carry no array. "-1" therefore means a missing dljgmc when it
            // stands alone, and no connection when an array follows it.
            if (reg.ProductNo == "")
            {
                return "-3";
            }
            try
            {
                if (myBackupService.isBackConnect())
                {
                    #region 单位和地区代码
                    XmlNode configNode = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Reports/Config");
                    string dljgmc = (configNode != null && configNode.Attributes["dljgmc"] != null) ?
                        configNode.Attributes["dljgmc"].Value : GetSchoolName();
                    if (dljgmc == "")
                    {
                        return "-1";//单位未填写，问校验数据不上报
                    }
                    string regioncode = (configNode != null && configNode.Attributes["regioncode"] != null) ?
                        configNode.Attributes["regioncode"].Value : "";
                    if (regioncode == "")
                    {
                        return "-2";//请在系统管理，运行设置里，填写单位所属地区的代码，再上报数据
                    }
                    #endregion
                    string SWNO = dljgmc + "_" + reg.ProductNo;
                    // The server path is year\regioncode\dljgmc_ProductNo, the same three parts
                    // that export writes to yey.txt.
                    string MapStr = stryear + "\\" + regioncode + "\\" + SWNO;
                    byte[] fileBytes = myBackupService.SHBDownCheckData("\\check.xml", MapStr);
                    if (fileBytes != null && fileBytes.Length > 0)
                    {
                        string path = AppFramework.AppPath + "\\Data\\" + stryear;
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        // FileMode.Create truncates any older check.xml for that year, so the new
                        // download replaces it.
                        FileStream mf = new FileStream(path + "\\check.xml", FileMode.Create);
                        mf.Write(fileBytes, 0, fileBytes.Length);
                        mf.Close();
                        return "1" + Sp.s1 + getCheckinfo(stryear);
                    }
                    // When nothing is downloaded, "2" is returned along with whatever check.xml
                    // was saved earlier for that year, or "[]" if there is none.
                    return "2" + Sp.s1 + getCheckinfo(stryear);
                }
                else
                {
                    return "-1" + Sp.s1 + getCheckinfo(stryear);//数据备份平台未连接
                }
            }
            catch (Exception exp)
            {
                // The array is rebuilt here as well. If reading check.xml is what failed, that
                // exception leaves the method.
                return "0" + Sp.s1 + getCheckinfo(stryear);//上报数据过程中,出现错误
            }
        }

        /// <summary>
        /// Reads check.xml for the year into a JavaScript-style array of rows. A missing file gives
        /// "[]". The file must contain a States element, since its last child is read without a
        /// null check.
        /// </summary>
        private static string getCheckinfo(string year)
        {
            string path = AppFramework.AppPath + "\\Data\\" + year;
            StringBuilder sb = new StringBuilder();
            if (File.Exists(path + "\\check.xml"))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc = HandleXml.LoadXml(path + "\\check.xml");
                XmlNode statesn = xmldoc.SelectSingleNode("//States").LastChild;
                if (statesn != null)
                {
                    XmlNodeList list = statesn.SelectNodes("State");
                    foreach (XmlNode n in list)
                    {
                        // Each State becomes [id, state, time, yj]. time is '' when absent and yj
                        // is '' whenever state is "1". So a passed item with no time gives
                        // ['x','1','',''], while any other state needs a yj attribute.
                        sb.Append("['" + n.Attributes["id"].Value + "','" + n.Attributes["state"].Value + "','" + (n.Attributes["time"] == null ? "" : n.Attributes["time"].Value) + "','" + (n.Attributes["state"].Value == "1" ? "" : n.Attributes["yj"].Value) + "'],");
                    }
                }
            }
            // The trailing comma of the last item is trimmed before the brackets are added.
            return "[" + sb.ToString().TrimEnd(',') + "]";
        }

        /// <summary>
        /// 得到上报数据
        /// </summary>
        /// <param name="year"></param>
        /// <param name="isdata"></param>
        /// <returns></returns>
        public static String InitSHBReportPage(string year, string isdata)
        {
            // The column check runs first, because the query below names recordid, toothtype and
            // shstate, which older tables may lack.
            altertableReportHtml();
            string swhere = " parnum=" + SqlNumberOrNull(year);
            string errmsg = "";
            string sql = "";
            sql = "select id,[tableid],tablename,printtype,parnum,recordid,toothtype,shstate from ReportHtml where " + swhere;

            IDataReader dr = null;
            // The frame number ties every row and button to this grid through the shared cid
            // value.
            string frameno = GetFrameNO();
            string strgridid = "divgrid" + frameno;
            StringBuilder sbqtydata = new StringBuilder();
            StringBuilder sbgrid = new StringBuilder("<tbody>");

            string statestr = "";
            try
            {
                dr = AccessSQL.ExecuteReader(sql, out errmsg);
                if (dr != null)
                {
                    int i = 0;
                    while (dr.Read())
                    {
                        // Each row becomes an 11-item array: id, parnum, tablename, shstate, three
                        // empty slots, tableid, printtype, recordid and toothtype. The page relies
                        // on this order.
                        sbqtydata.Append("['" + dr[0].ToString() + "',");
                        sbqtydata.Append("'" + dr[4].ToString() + "',");
                        sbqtydata.Append("'" + dr[2].ToString() + "',");
                        sbqtydata.Append("'" + dr[7].ToString() + "','','','',");
                        sbqtydata.Append("'" + dr[1].ToString() + "',");
                        sbqtydata.Append("'" + dr[3].ToString() + "',");
                        sbqtydata.Append("'" + dr[5].ToString() + "',");
                        sbqtydata.Append("'" + dr[6].ToString() + "'],");
                        // A non-empty isdata gives only the data array. The grid stays an empty
                        // tbody and statestr stays "", because both are built only inside this
                        // branch.
                        if (isdata == "")
                        {
                            // No is zero-based while the visible number is i+1. Row 0 gets
                            // sgridline, row 1 gets sgridlinespace, and so on.
                            sbgrid.Append("<tr No='" + i + "' did='" + dr[0].ToString() + "' style='height:25px;' " +
                                " onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' " +
                                " cid='" + strgridid + "' class='" + (i % 2 == 0 ? "sgridline" : "sgridlinespace") + "'>");
                            sbgrid.Append("<td class='sgridnotd'><label class='sgridno'>" + (i + 1).ToString() + "</label></td>");
                            sbgrid.Append("<td class='sgridtd'><label class='sgridlabel'>" + dr[4].ToString() + "</label></td>");
                            sbgrid.Append("<td class='sgridtd'><label class='sgridlabel'>" + dr[2].ToString() + "</label></td>");
                            // shstate 1 shows 已导入系统 and 2 shows 已上报上级; UploadSHBReport is the code
                            // shown here that sets 2.
                            sbgrid.Append("<td class='sgridtd'><label class='sgridlabel'>" + (dr[7].ToString() == "1" ? "已导入系统" : (dr[7].ToString() == "2" ? "已上报上级" : "")) + "</label></td>");
                            sbgrid.Append("<td class='sgridtd' cid='" + strgridid + "'><input type='button' onclick='SHBBJEvent(this)' value='编辑' class='button' /></td>");
                            sbgrid.Append("<td class='sgridtd' cid='" + strgridid + "'><input type='button' onclick='SHBCXDJEvent(this)' value='重新登记' class='button' /></td>");
                            sbgrid.Append("<td class='sgridtd' cid='" + strgridid + "'><input type='button' onclick='delrowSHBEvent(this)' cid='" + strgridid + "' value='删除' class='button' /></td></tr>");
                            sbgrid.Append("</tr>");
                            // statestr becomes "2" as soon as any listed row has shstate 2, and it
                            // keeps that value.
                            if (statestr == "" && dr[7].ToString() == "2")
                            {
                                statestr = dr[7].ToString();
                            }
                        }
                        i++;
                    }
                    if (sbqtydata.Length > 0)
                    {
                        // Removes the comma after the last row, so the data array is well formed.
                        // An empty result stays "[]".
                        sbqtydata.Remove(sbqtydata.Length - 1, 1);
                    }
                }
                sbgrid.Append("</tbody>");
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            // The three parts, data array, tbody HTML and state flag, are joined with Sp.s1, and
            // callers split on it.
            return "[" + sbqtydata.ToString() + "]" + Sp.s1 + sbgrid.ToString() + Sp.s1 + statestr;
        }

        /// <summary>
        /// Adds columns missing from older ReportHtml tables. A column is judged missing when
        /// selecting it reports any error. An empty table still passes the probe, because only an
        /// error counts and not the data.
        /// </summary>
        private static void altertableReportHtml()
        {
            string errmsg = "";
            string sql = "select recordid from ReportHtml where id=1 ";
            AccessSQL.ExecuteScalar(sql, out errmsg);
            if (errmsg != "")
            {
                // A failed recordid probe adds both recordid and toothtype, so the two columns are
                // expected to appear together.
                sql = "alter table ReportHtml add column recordid varchar(50);";
                AccessSQL.ExecuteNonQuery(sql, out errmsg);
                sql = "alter table ReportHtml add column toothtype integer;";
                AccessSQL.ExecuteNonQuery(sql, out errmsg);
            }
            sql = "select shstate from ReportHtml where id=1";
            AccessSQL.ExecuteScalar(sql, out errmsg);
            if (errmsg != "")
            {
                sql = "alter table ReportHtml add column shstate integer;";
                AccessSQL.ExecuteNonQuery(sql, out errmsg);
            }
        }

        /// <summary>
        /// 保存统计报表
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="tableid"></param>
        /// <param name="tname"></param>
        /// <param name="str"></param>
        /// <param name="niandu"></param>
        /// <param name="printtype"></param>
        /// <param name="toothtype"></param>
        /// <param name="shbid"></param>
        /// <param name="strdate"></param>
        /// <returns></returns>
        public static String SaveStatisticsSHBReports(string recordid, string tableid, string tname, string str,
            string niandu, string printtype, string toothtype, string shbid, string strdate)
        {
            // An empty shbid inserts a new row; any other value updates that id. shstate is
            // written by neither, so editing a row keeps its upload mark.
            altertableReportHtml();
            string errmsg = "";
            string sql = "";
            if (shbid == "")
            {
                sql = "insert into ReportHtml([tableid],tablename,tablebody,printtype,parnum,recordid,toothtype) values('" + SqlText(tableid) + "','" +
                    SqlText(tname) + "','" + SqlText(str) + "','" + SqlText(printtype) + "'," + SqlNumberOrNull(niandu) + ",'" + SqlText(recordid) + "'," + SqlNumberOrNull(toothtype) + ")";
            }
            else
            {
                sql = "update ReportHtml set [tableid]='" + SqlText(tableid) + "',tablename='" + SqlText(tname) + "',tablebody='" + SqlText(str) + "',printtype='" +
                    SqlText(printtype) + "',parnum=" + SqlNumberOrNull(niandu) + ",recordid='" + SqlText(recordid) + "',toothtype=" + SqlNumberOrNull(toothtype) + " where id=" + SqlNumberOrNull(shbid);
            }
            AccessSQL.ExecuteNonQuery(sql, out errmsg);
            // For a new row, the largest id is read back as its id.
            sql = "select id from ReportHtml order by id desc";
            string strid = "";
            // Return values: a successful insert gives the new id, and a failed insert gives "0"
            // without SaveAllToZip. A successful update gives "" after SaveAllToZip. A failed
            // update, or a failed id lookup, gives "0" after SaveAllToZip.
            if (errmsg == "" && shbid == "")
            {
                object objid = AccessSQL.ExecuteScalar(sql, out errmsg);
                if (objid != null && objid.ToString() != "")
                {
                    strid = objid.ToString();
                }
            }
            else if (shbid == "")
            {
                return "0";
            }
            DomDataBase.instance().SaveAllToZip(0);
            if (errmsg == "")
            {
                return strid;
            }
            return "0";
        }

        /// <summary>
        /// Gives the school name from GetSchoolName. Upload and export use the dljgmc setting
        /// instead, when it is set.
        /// </summary>
        public static String getdljgmc()
        {
            return GetSchoolName();
        }
        /// <summary>
        /// 转换成json报表数据
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="tableid"></param>
        /// <param name="niandu"></param>
        /// <param name="location"></param>
        /// <param name="toothtype"></param>
        /// <param name="strdate"></param>
        /// <returns></returns>
        public static String StatisticsSHBReports(string recordid, string tableid, string niandu, string location, string toothtype, string strdate)
        {
            StringBuilder empty = new StringBuilder();
            StringBuilder sbqtydata = new StringBuilder();
            // Each of the four XML stores is loaded only if it is not already in domDB, so
            // repeated calls reuse what is loaded.
            if ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            if ((XmlDocument)DomDataBase.instance().domDB["PhysicalHis"] == null)
            {
                LoadXmlDom("PhysicalHis");
            }
            if ((XmlDocument)DomDataBase.instance().domDB["SubmitReport"] == null)
            {
                LoadXmlDom("SubmitReport");
            }
            if ((XmlDocument)DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            // The case-sensitive prefix "Mh" picks MedicalHis, and anything else picks
            // PhysicalHis. recordid must not be null.
            string xmldb = recordid.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
            XmlNode fonode = ((XmlDocument)DomDataBase.instance().domDB[xmldb]).SelectSingleNode("//FO[@ID='" + recordid + "']");
            // A missing FO record gives an empty birthday. Its Split('-') then passes a single
            // empty part to GetTimeSpan.
            string birthday = fonode == null ? "" : fonode.Attributes["DAY"].Value;
            switch (tableid)
            {
                #region eb_jtetbj
                case "eb_jtetbj":
                    empty.Append(HealthSHBReport0to6(recordid, GetLastRecord(GetTimeSpan("1", "1", birthday.Split('-')), xmldb), niandu, location,toothtype,"1",strdate));
                    break;
                #endregion
                #region eb_rytjqk
                case "eb_rytjqk":
                    // Blank templates list each non-empty field name with an empty value, then add
                    // dljgmc and yyyymm. Fields {a, ""} give
                    // {\"a\":\"\",\"dljgmc\":\"…\",\"yyyymm\":\"<niandu>\"}, escaped like
                    // StatisticsSHBReportsById output.
                    for (int i = 0; i < SHBFormat.streb_rytjqk.Length; i++)
                    {
                        if (SHBFormat.streb_rytjqk[i] != "")
                        {
                            sbqtydata.Append("\"" + SHBFormat.streb_rytjqk[i] + "\":\"\",");
                        }
                    }
                    sbqtydata.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
                    sbqtydata.Append("\"yyyymm\":\"" + niandu + "\"}");
                    empty.Append("{" + sbqtydata.ToString().Replace("\"", "\\\""));
                    break;
                #endregion
                #region eb_bjryqk_2008
                case "eb_bjryqk_2008":
                    empty.Append(SHBBaojianrenyuan(niandu));
                    break;
                #endregion
                #region eb_ysetjb_2008
                case "eb_ysetjb_2008":
                    for (int i = 0; i < SHBFormat.streb_ysetjb_2008.GetLength(0); i++)
                    {
                        // The inner loop always reads exactly 7 columns, so these tables need at
                        // least 7 columns per row, and any later columns are never read.
                        for (int j = 0; j < 7; j++)
                        {
                            if (SHBFormat.streb_ysetjb_2008[i, j] != "")
                            {
                                sbqtydata.Append("\"" + SHBFormat.streb_ysetjb_2008[i, j] + "\":\"\",");
                            }
                        }
                    }
                    sbqtydata.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
                    sbqtydata.Append("\"yyyymm\":\"" + niandu + "\"}");
                    empty.Append("{" + sbqtydata.ToString().Replace("\"", "\\\""));
                    break;
                #endregion
                #region eb_ettzjcnb_2009
                case "eb_ettzjcnb_2009":
                    empty.Append(PhysicalSHBReport3to6(recordid, niandu));
                    break;
                #endregion
                #region eb_etshsg_2009
                case "eb_etshsg_2009":
                    for (int i = 0; i < SHBFormat.streb_etshsg_2009.GetLength(0); i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (SHBFormat.streb_etshsg_2009[i, j] != "")
                            {
                                sbqtydata.Append("\"" + SHBFormat.streb_etshsg_2009[i, j] + "\":\"\",");
                            }
                        }
                    }
                    sbqtydata.Append("\"dljgmc\":\"" + getdljgmc() + "\",");
                    sbqtydata.Append("\"yyyymm\":\"" + niandu + "\"}");
                    empty.Append("{" + sbqtydata.ToString().Replace("\"", "\\\""));
                    break;
                #endregion
                #region eb_jtettjfb
                case "eb_jtettjfb":
                    empty.Append(SHBAccessory0to62(recordid, GetLastRecord(GetTimeSpan("1", "1", birthday.Split('-')), xmldb), niandu,location));
                    break;
                #endregion
                // An unknown tableid returns an empty string.
                default:
                    break;
            }
            return empty.ToString();
        }


        /// <summary>
        /// Passes the value through unchanged when it parses as an invariant-culture number;
        /// null, empty or any other text becomes the SQL keyword NULL. For example, "2023"
        /// stays "2023" and "" or "20x" becomes NULL.
        /// </summary>
        private static string SqlNumberOrNull(string value)
        {
            double number;
            // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
            // spaces, but no thousands separator. So "1e3" and " 12 " pass through exactly as
            // written, while "1,000" becomes NULL.
            if (!string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return value;
            }
            return "NULL";
        }
    }
}
