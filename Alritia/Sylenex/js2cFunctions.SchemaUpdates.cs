/*
 * Builds a JavaScript snippet of lookup arrays from the cached "System" XML document, and upgrades
 * both the MedicalRecord database table and the Medical, MedicalHis and ReportConfig XML
 * configurations in place. Each XML document is taken from DomDataBase.instance().domDB, loaded
 * with LoadXmlDom on first use, edited in memory and written back with Save. Most upgrade steps
 * first probe for a column or element and change things only when it is missing, so they can run
 * again without repeating the change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Timers;
using Microsoft.Office.Interop.Excel;


namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Emits three assignments, Global.arrGms, Global.arrHk and Global.arrNATION, from the
        /// children of the first Gms, Hk and NATION nodes. Each child becomes a pair whose value
        /// and label are both its inner text. For example, Gms children "A" and "B" give
        /// ";Global.arrGms=[['A','A'],['B','B']];".
        /// </summary>
        public static string getALLERGYLOCATION()
        {
            if (DomDataBase.instance().domDB["System"] == null) LoadXmlDom("System");
           
            StringBuilder strb = new StringBuilder();
            XmlNode eleGms = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Gms");
            strb.Append(";Global.arrGms=[");
            for (int i = 0; i < eleGms.ChildNodes.Count; i++)
            {
                strb.Append("['" + eleGms.ChildNodes[i].InnerText + "','" + eleGms.ChildNodes[i].InnerText + "'],");
            }
            // Drops the trailing comma after the last pair. With no children nothing was appended,
            // so the result stays "[]".
            if (eleGms.ChildNodes.Count > 0) strb.Remove(strb.Length - 1, 1);
            strb.Append("];");
            strb.Append("Global.arrHk=[");
            XmlNode eleHk = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Hk");
            for (int i = 0; i < eleHk.ChildNodes.Count; i++)
            {
                strb.Append("['" + eleHk.ChildNodes[i].InnerText + "','" + eleHk.ChildNodes[i].InnerText + "'],");
            }
            if (eleHk.ChildNodes.Count > 0) strb.Remove(strb.Length - 1, 1);
            strb.Append("];");
            strb.Append("Global.arrNATION=[");
            XmlNode eleNATION = ((XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//NATION");
            for (int i = 0; i < eleNATION.ChildNodes.Count; i++)
            {
                strb.Append("['" + eleNATION.ChildNodes[i].InnerText + "','" + eleNATION.ChildNodes[i].InnerText + "'],");
            }
            if (eleNATION.ChildNodes.Count > 0) strb.Remove(strb.Length - 1, 1);
            strb.Append("];");
            return strb.ToString();
        }
        /// <summary>
        /// 更新健康查体数据库
        /// </summary>
        private static void altertableMedicalRecordBTT()
        {
            // Selecting a column with "where 1=2" returns no rows but fails when the column does
            // not exist. A non-empty strMessage is therefore the cue to add that column.
            string strMessage = "";
            string strSql = "select BTT from MedicalRecord where 1=2 ";
            // strMessage is an out parameter, so each call overwrites the previous message before
            // it is tested.
            AccessSQL.ExecuteScalar(strSql, out strMessage);
            if (strMessage != "")
            {
                strSql = "alter table MedicalRecord add column BTT varchar(10);";
                AccessSQL.ExecuteNonQuery(strSql, out strMessage);
            }

            strSql = "select TW from MedicalRecord where 1=2 ";
            AccessSQL.ExecuteScalar(strSql, out strMessage);
            if (strMessage != "")
            {
                // Only TW is probed, but TWPJ is added in the same statement. The two columns are
                // expected to exist together or not at all.
                strSql = "alter table MedicalRecord add column TW varchar(50),TWPJ varchar(50);";
                AccessSQL.ExecuteNonQuery(strSql, out strMessage);
            }
            strSql = "select WFAT from MedicalRecord where 1=2 ";
            AccessSQL.ExecuteScalar(strSql, out strMessage);
            if (strMessage != "")
            {
                strSql = "alter table MedicalRecord add column WFAT varchar(10);";
                AccessSQL.ExecuteNonQuery(strSql, out strMessage);
            }
        }
        /// <summary>
        /// 修改配置，使之符合新的行数
        /// </summary>
        private static void alterMedicalHis()
        {
            // Any exception ends the upgrade silently. Documents saved by earlier steps keep their
            // changes.
            try
            {
                if (DomDataBase.instance().domDB["Medical"] == null) LoadXmlDom("Medical");
                if (DomDataBase.instance().domDB["MedicalHis"] == null) LoadXmlDom("MedicalHis");
                if (DomDataBase.instance().domDB["ReportConfig"] == null) LoadXmlDom("ReportConfig");

                // A TW element under an FO in Medical marks the head-circumference layout as
                // already applied. Its absence triggers the renumbering below.
                XmlNode ele29 = ((XmlDocument)DomDataBase.instance().domDB["Medical"]).SelectSingleNode("//FO/ME[@ID='TW']");
                if (ele29 == null)
                {
                    XmlNodeList nlFOMedicalHis = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectNodes("//FO");
                    bool b1 = false;
                    // The loop stops at the first FO whose JB already holds "ω29", leaving any
                    // later FO unchanged.
                    foreach (XmlNode ele in nlFOMedicalHis)
                    {
                        string jbMedicalHis = ele.Attributes["JB"] != null ? ele.Attributes["JB"].Value : "";
                        if (jbMedicalHis != "" && jbMedicalHis.IndexOf("ω29") >= 0) break;
                        // After the break above, this branch runs only when "ω29" is absent.
                        if (jbMedicalHis != "" && jbMedicalHis.IndexOf("ω29") <= 0)
                        {
                            // Tokens are shifted from the highest down so that a newly produced
                            // token is not shifted again. For example, "ω24ω27" becomes "ω24ω29"
                            // and then "ω26ω29".
                            ele.Attributes["JB"].Value = jbMedicalHis.Replace("ω27", "ω29").Replace("ω26", "ω28")
                                .Replace("ω25", "ω27").Replace("ω24", "ω26");
                            b1 = true;
                        }
                    }
                    if (b1) DomDataBase.instance().Save("MedicalHis");
                    b1 = false;
                    // Every rDay column in Medical moves to INDEX 29, and the loop stops at the
                    // first one that already has it.
                    XmlNodeList nlINDEX29 = ((XmlDocument)DomDataBase.instance().domDB["Medical"]).SelectNodes("//FO/ME[@ID='rDay']");
                    int intIndex29 = 0;
                    if (nlINDEX29 != null)
                    {
                        foreach (XmlNode ele in nlINDEX29)
                        {
                            if (ele.Attributes["INDEX"].Value == "29") break;
                            ele.Attributes["INDEX"].Value = "29";
                            b1 = true;
                            // The counter limits the new TW element (INDEX 25) to a single
                            // insertion, placed right after the first rDay that was renumbered.
                            if (intIndex29 == 0)
                            {
                                string strXml = "<ME ID=\"TW\" NA=\"头围\" WIDTH=\"60px\" INDEX=\"25\"></ME>";
                                XmlDocumentFragment docFrag = ele.ParentNode.OwnerDocument.CreateDocumentFragment();
                                docFrag.InnerXml = strXml;
                                ele.ParentNode.InsertAfter(docFrag, ele);
                                intIndex29++;
                            }
                        }
                    }
                    // Every REM column gets INDEX 28 whether or not its value changes, so b1 is
                    // set whenever any REM exists.
                    XmlNodeList nlREM28 = ((XmlDocument)DomDataBase.instance().domDB["Medical"]).SelectNodes("//FO/ME[@ID='REM']");
                    if (nlREM28 != null)
                    {
                        foreach (XmlNode ele in nlREM28)
                        {
                            ele.Attributes["INDEX"].Value = "28";
                            b1 = true;
                        }
                    }
                    // Medical is saved only if an rDay or REM was touched.
                    if (b1) DomDataBase.instance().Save("Medical");
                }

                // This pass runs on every call. It removes "ω24" and reinserts it right after
                // "ω23", so "ω23ω25ω24" becomes "ω23ω24ω25". Running it again gives the same
                // string.
                XmlNodeList nlMedicalHis = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectNodes("//FO");
                bool b = false;
                foreach (XmlNode ele in nlMedicalHis)
                {
                    string jbMedicalHis = ele.Attributes["JB"] != null ? ele.Attributes["JB"].Value : "";
                    if (jbMedicalHis != "" && jbMedicalHis.IndexOf("ω23") >= 0)
                    {
                        ele.Attributes["JB"].Value = jbMedicalHis.Replace("ω24", "").Replace("ω23", "ω23ω24");
                        b = true;
                    }
                }
                if (b) DomDataBase.instance().Save("MedicalHis");
                // Without a TW element in the Medical1 form, the steps below fix the column order.
                // TW is placed at 25, then HEST 26, RICKETS 27, REM 28 and rDay 29. Each step is
                // skipped if its anchor element is missing.
                XmlNode eleTW = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME[@ID='TW']");
                if (eleTW == null)
                {
                    XmlNode eleRday = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME[@ID='rDay']");
                    if (eleRday != null)
                        eleRday.Attributes["INDEX"].Value = "29";
                    XmlNode eleHEST = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME[@ID='HEST']");
                    if (eleHEST != null)
                    {
                        eleHEST.Attributes["INDEX"].Value = "26";
                        string strXml = "<ME ID=\"TW\" NA=\"头围\" WIDTH=\"60px\" INDEX=\"25\"></ME>";
                        XmlDocumentFragment docFrag = eleHEST.ParentNode.OwnerDocument.CreateDocumentFragment();
                        docFrag.InnerXml = strXml;
                        // TW goes before HEST, matching its lower INDEX.
                        eleHEST.ParentNode.InsertBefore(docFrag, eleHEST);
                    }
                    XmlNode eleRICKETS = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME[@ID='RICKETS']");
                    if (eleRICKETS != null)
                        eleRICKETS.Attributes["INDEX"].Value = "27";
                    XmlNode eleREM = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME[@ID='REM']");
                    if (eleREM != null)
                        eleREM.Attributes["INDEX"].Value = "28";
                    // The MedicalReport form uses PARENT and TEXT instead of INDEX. Both TW and
                    // TWPJ are inserted from one fragment, in that order, just before rDay.
                    XmlNode eleMedicalReportTW = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='MedicalReport']/ME[@ID='TW']");
                    if (eleMedicalReportTW == null)
                    {
                        XmlNode eleRday2 = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='MedicalReport']/ME[@ID='rDay']");
                        if (eleRday2 != null)
                        {
                            string strXml = "<ME ID=\"TW\" NA=\"头围\" WIDTH=\"60px\" PARENT=\"头围\"  TEXT=\"头围\"></ME><ME ID=\"TWPJ\" NA=\"头围评价\" WIDTH=\"60px\" PARENT=\"头围\"  TEXT=\"头围评价\"></ME>";
                            XmlDocumentFragment docFrag = eleRday2.ParentNode.OwnerDocument.CreateDocumentFragment();
                            docFrag.InnerXml = strXml;
                            eleRday2.ParentNode.InsertBefore(docFrag, eleRday2);
                        }
                    }
                    // ReportConfig is saved here even when none of the anchors were found.
                    DomDataBase.instance().Save("ReportConfig");
                }
                // BTT sits one level deeper, as a child of an ME inside Medical1. Its absence
                // drives both the Medical1 and the MedicalReport insertions.
                XmlNode eleBTT = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME/ME[@ID='BTT']");
                if (eleBTT == null)
                {
                    XmlNode eleSUBFAT = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='Medical1']/ME/ME[@ID='SUBFAT']");
                    if (eleSUBFAT != null)
                    {
                        string strXml = "<ME ID=\"BTT\" NA=\"扁桃体\" WIDTH=\"60px\" INDEX=\"23\"></ME>";
                        XmlDocumentFragment docFrag = eleSUBFAT.ParentNode.OwnerDocument.CreateDocumentFragment();
                        docFrag.InnerXml = strXml;
                        // SUBFAT moves to INDEX 24 so that the new BTT at 23 precedes it.
                        eleSUBFAT.Attributes["INDEX"].Value = "24";
                        eleSUBFAT.ParentNode.InsertBefore(docFrag, eleSUBFAT);
                    }
                    // The MedicalReport copy of BTT has no INDEX. It is placed before SUBFAT and
                    // grouped by its PARENT value.
                    XmlNode eleSUBFAT2 = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='MedicalReport']/ME/ME[@ID='SUBFAT']");
                    if (eleSUBFAT2 != null)
                    {
                        string strXml = "<ME ID=\"BTT\" NA=\"扁桃体\" WIDTH=\"60px\" PARENT=\"内科\"  TEXT=\"扁桃体\"></ME>";
                        XmlDocumentFragment docFrag = eleSUBFAT2.ParentNode.OwnerDocument.CreateDocumentFragment();
                        docFrag.InnerXml = strXml;
                        eleSUBFAT2.ParentNode.InsertBefore(docFrag, eleSUBFAT2);
                    }
                    DomDataBase.instance().Save("ReportConfig");
                }
                // WFAT is added to MedicalReport just before rDay, and only when no WFAT element
                // is present there yet.
                XmlNode eleWFAT = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='MedicalReport']/ME[@ID='WFAT']");
                if (eleWFAT == null)
                {
                    XmlNode eleRday3 = ((XmlDocument)DomDataBase.instance().domDB["ReportConfig"]).SelectSingleNode("//FO[@ID='MedicalReport']/ME[@ID='rDay']");
                    if (eleRday3 != null)
                    {
                        string strXml = "<ME ID=\"WFAT\" NA=\"五分法评价\" WIDTH=\"60px\" PARENT=\"体格发育测评情况\"  TEXT=\"五分法评价\"></ME>";
                        XmlDocumentFragment docFrag = eleRday3.ParentNode.OwnerDocument.CreateDocumentFragment();
                        docFrag.InnerXml = strXml;
                        eleRday3.ParentNode.InsertBefore(docFrag, eleRday3);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
