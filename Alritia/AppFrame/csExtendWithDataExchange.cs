/*
 * Dispatches string-array requests to data and report routines and returns their result as a
 * JSON-style string. Both entry points read the action name from p[2] and, where needed, its
 * arguments from p[3] onward. Most actions forward p or its items to CSRuleEx or AlritiaOldEkang,
 * while HandleUpdata copies, unzips and imports an uploaded package itself. When no case matches,
 * the quoted text "success" is returned unchanged.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.IO;
using Alritia.WebFramework;
using Alritia.Sylenex;

namespace Alritia.AppFrame
{
    public static class csExtend
    {
        /// <summary>
        /// Only action "1" does anything, running the loginback script through Program; every path
        /// returns the quoted success text, so callers cannot tell which branch ran.
        /// </summary>
        public static String ruleExtend(string[] p)
        {
            string strOut = "\"success\"";

            string method = p[2];
            switch (method)
            {
                case "1":
                    Program.frameExecScript("loginback('aa')");
                    break;

                default:
                    break;

            }
            return strOut;
        }

        public static string ruleExtendreqContent(string[] p, Hashtable reqContent)
        {
            // Default reply for unmatched actions; each case overwrites it with its callee's
            // output.
            string strOut = "\"success\"";
            string method = p[2];

            switch (method)
            {
                case "SaveServerUrl":
                    strOut = CSRuleEx.SaveServerUrl(p);
                    break;

                case "GetUserinfo":

                    // Same lazy load as in reShow: stored login info is read only when UserID is
                    // still empty.
                    if (CSRuleEx.UserID == "")
                    {
                        CSRuleEx.setLogininfo();
                    }
                    // Builds a JSON array of eight strings in fixed order: user name, password,
                    // school name, true name, Gletnum, Gzrynum, server URL, then "3" when isSixpj
                    // is true or "2" otherwise, e.g. ["u","p","s","t","1","2","url","2"].
                    strOut = "[\"" + CSRuleEx.UserName + "\",\"" + CSRuleEx.Pwd + "\",\"" + AlritiaOldEkang.GetSchoolName()
                        + "\",\"" + CSRuleEx.TrueName + "\",\"" + CSRuleEx.Gletnum + "\",\"" + CSRuleEx.Gzrynum + "\",\""
                        + CSRuleEx.ServerUrl + "\",\"" + (CSRuleEx.isSixpj ? "3" : "2") + "\"]";
                    break;

                case "SetUserinfo":
                    strOut = CSRuleEx.SetUserinfo(p);
                    break;

                case "AutoRequest":
                    // Takes two arguments from p[3] and p[4]; the third AutoRequest argument is
                    // always empty here, as in the timer tick.
                    strOut = CSRuleEx.AutoRequest(p[3], p[4], "");
                    break;

                case "GetClasss":
                    strOut = CSRuleEx.GetClasss(p);
                    break;

                case "GetClassMemberCount":
                    strOut = CSRuleEx.GetClassMemberCount(p);
                    break;

                case "GetMemberByClassID":
                    strOut = CSRuleEx.GetMemberByClassID(p);
                    break;

                case "GetSHBReports":
                    // The AlritiaOldEkang report calls index p directly, so p must hold every
                    // position they read, up to p[8] for GetWsbjgxtj, or an
                    // IndexOutOfRangeException is thrown.
                    strOut = AlritiaOldEkang.GetSHBReports(p[3], p[4], p[5], p[6], p[7]);
                    break;

                case "GetWsbjgxtj":
                    strOut = AlritiaOldEkang.GetWsbjgxtj(p[3], p[4], p[5], p[6], p[7], p[8]);
                    break;

                case "GetWsbjqttj":
                    strOut = AlritiaOldEkang.GetWsbjqttj(p[3], p[4], p[5]);
                    break;

                case "Getyytj":
                    strOut = AlritiaOldEkang.Getyytj(p[3], p[4], p[5]);
                    break;

                case "GetRecordByYear":
                    strOut = AlritiaOldEkang.GetRecordByYear(p[3], p[4], p[5]);
                    break;

                case "GetMainMedicalId":
                    strOut = AlritiaOldEkang.GetMainMedicalId(p[3]);
                    break;

                case "Valetjbdjb":
                    strOut = AlritiaOldEkang.Valetjbdjb(p[3], p[4]);
                    break;

                case "Valetcrbdjb":
                    strOut = AlritiaOldEkang.Valetcrbdjb(p[3], p[4]);
                    break;

                case "HandleUpdata":
                    // p[3] is the full path to the uploaded package; a missing file yields the
                    // quoted "-1".
                    string filename = p[3];
                    if (System.IO.File.Exists(filename))
                    {
                        // The import folder is named by the current time down to milliseconds (a
                        // 17-digit yyyyMMddHHmmssfff stamp), giving each import its own folder
                        // under userfiles/import.
                        string _zippath = WebFramework.Ehailog.ProjectPath + "/userfiles/import/" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        if (System.IO.Directory.Exists(_zippath))
                        {
                            // If a folder with the same stamp already exists it is removed first,
                            // so extraction starts from an empty directory.
                            System.IO.Directory.Delete(_zippath, true);
                        }
                        System.IO.Directory.CreateDirectory(_zippath);

                        // The copy always gets a .zip extension whatever the source extension was,
                        // e.g. pkg.dat becomes <folder>\pkg.zip, and that copy is what gets
                        // unzipped into the same folder.
                        string _zipfilename = _zippath + "\\" + System.IO.Path.GetFileNameWithoutExtension(filename) + ".zip";
                        System.IO.File.Copy(filename, _zipfilename, true);
                        Zip.UnzipFiles(_zipfilename, _zippath, true);//解压文件

                        // The package must contain data.xml at its root; if LoadXml returns null
                        // the reply is the quoted "-1".
                        XmlDocument xdoc = HandleXml.LoadXml(_zippath + "\\data.xml");
                        if (xdoc == null)
                        {
                            strOut = "\"-1\"";
                        }
                        else
                        {
                            StringBuilder sberr = new StringBuilder();
                            // HandleImXmlData is called with false and two empty strings, and its
                            // return value becomes the reply.
                            strOut = CSRuleEx.HandleImXmlData(xdoc, false, ref sberr, "", "");
                        }
                    }
                    else
                    {
                        strOut = "\"-1\"";
                    }
                    break;

                case "GetErtjbqkdjb":
                    // The action name differs from the routine it calls: GetErtjbqkdjb is served
                    // by GetMemberByJDAY.
                    strOut = CSRuleEx.GetMemberByJDAY(p);
                    break;

                case "GetEveMonStuCount":
                    strOut = CSRuleEx.GetEveMonStuCount(p);
                    break;

                case "GetAllStuCount":
                    strOut = CSRuleEx.GetAllStuCount(p);
                    break;

                case "SetXmlData":
                    strOut = CSRuleEx.SetXmlData(p);
                    break;
                case "GetETBJTjb":
                    strOut = CSRuleEx.GetETBJTjb(p);
                    break;
                case "GetETBJTjb2":
                    strOut = CSRuleEx.GetETBJTjb2(p);
                    break;
                case "GetTGCLPJTJB":
                    strOut = CSRuleEx.GetTGCLPJTJB(p);
                    break;
                case "Gettgclkbrs":
                    strOut = CSRuleEx.Gettgclkbrs(p);
                    break;
                case "Getetwgbjqktj":
                    strOut = CSRuleEx.Getetwgbjqktj(p);
                    break;
                case "Getettjjcqktj":
                    strOut = CSRuleEx.Getettjjcqktj(p);
                    break;
                case "Getettjfypj":
                    strOut = CSRuleEx.Getettjfypj(p);
                    break;
                case "Gettyjgettjqknbb":
                    strOut = CSRuleEx.Gettyjgettjqknbb(p);
                    break;
                case "Getsytjxshmc":
                    strOut = CSRuleEx.Getsytjxshmc(p);
                    break;
                case "Getjcj111":
                    strOut = CSRuleEx.Getjcj111(p);
                    break;
                case "Getjcj211":
                    strOut = CSRuleEx.Getjcj211(p);
                    break;
                case "Getjcj311":
                    strOut = CSRuleEx.Getjcj311(p);
                    break;
                case "GetCrowd":
                    // GetCrowd and GetXMLclass take no arguments from p.
                    strOut = CSRuleEx.GetCrowd();
                    break;
                case "GetPantryHead":
                    strOut = AlritiaOldEkang.GetPantryHead(p);
                    break;

                case "exportRecipe":
                    strOut = CSRuleEx.exportRecipe(p[3], p[4], p[5]);
                    break;

                case "downZipdata":
                    strOut = CSRuleEx.downZipdata(p[3]);
                    break;

                case "Getstudents":
                    strOut = CSRuleEx.Getstudents(p[3], p[4], p[5]);
                    break;

                case "GetXMLclass":
                    strOut = CSRuleEx.GetXMLclass();
                    break;

                case "Intoclass":
                    strOut = CSRuleEx.Intoclass(p[3], p[4], p[5]);
                    break;
            }
            return strOut;
        }
    }
}
