/*
 * Routes report requests, chosen by a table id string, to builders that return text, mostly quoted
 * object literals. GetSHBReports loads an XML rule document picked by the record id prefix and
 * reads the matching FO node's DAY range. For two tables it turns that range into a time span and
 * a last record before delegating. Other branches build a flat object of fixed keys plus filer
 * name, today's date, school name and period, then escape its quotes so it can sit inside a string
 * literal. Unknown table ids produce an empty string.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using Alritia.AppFrame;

namespace Alritia.Sylenex
{
    public static partial class AlritiaOldSylenex
    {
        /// <summary>
        /// Passes every argument unchanged to CreateDevelop and returns its result.
        /// </summary>
        public static string GetWsbjgxtj(string tableid, string strMedicalid, string lastMedicalid, string niandu, string type, string toothtype)
        {
            return CreateDevelop(tableid, strMedicalid, lastMedicalid, niandu, type, toothtype);
        }


        public static string GetWsbjqttj(string tableid, string stryear1, string stryear2)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            // A table id matching no case leaves the builder empty, so the method returns an empty
            // string; the "eb_cqtjb" branch uses only the first year.
            switch (tableid)
            {
                case "eb_etjbtjb":
                    sb.Append(GetJBtjb(stryear1, stryear2));
                    break;
                case "eb_crbfbtjb":
                    sb.Append(GetCRBtjb(stryear1, stryear2));
                    break;
                case "eb_cqtjb":
                    sb.Append(GetCQTj(stryear1));
                    break;
            }
            return sb.ToString();
        }

        public static string Getyytj(string tableid, string stryear, string strjd)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            // Only strjd reaches the nutrition analysis; the yearly table takes the year alone.
            switch (tableid)
            {
                case "eb_etyyzktjb":
                    sb.Append(DrawNutritionAna(stryear, strjd));
                    break;
                case "eb_yynbb":
                    sb.Append(Getyynbb(stryear));
                    break;
            }
            return sb.ToString();
        }

        public static string GetSHBReports(string tableid, string recordid, string niandu, string location, string toothtype)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            System.Text.StringBuilder sb2 = new StringBuilder();

            // Ids starting with "Mh" read the medical-history rule document; all others read the
            // physical-history one.
            string tableType = recordid.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
            var v2 = CSRuleEx.loadXml(tableType,false);
            // Returns the two characters "" (an empty quoted literal), unlike the plain empty
            // string returned for an unmatched table id.
            if (null == v2)
            {
                return "\"\"";
            }
            var v3 = v2.SelectSingleNode("//FO[@ID=" + ToRecordIdXPathLiteral(recordid) + "]");
            // With no matching FO node, records stays empty, and splitting it later gives a single
            // empty element.
            string records = null == v3 ? "" : v3.Attributes["DAY"].Value;
            switch (tableid)
            {
                case "eb_jtetbj":
                    {
                        // The DAY value is split on '-' and passed with "1", "1" to GetTimeSpan;
                        // the resulting span and the same XML document pick the record handed to
                        // the 0–6 report.
                        string[] v4 = GetTimeSpan("1", "1", records.Split('-'));
                        string v5 = GetLastRecord(v4, v2);
                        sb.Append(HealthSHBReport0to6(recordid, v5, niandu, location, toothtype, "1"));
                    } break;
                case "eb_rytjqk":
                    {
                        // Each non-empty field name becomes a key with an empty value; blank
                        // entries are skipped so no empty key is emitted.
                        for (int i = 0; i < SHBFormat.streb_rytjqk.Length; i++)
                        {
                            if (SHBFormat.streb_rytjqk[i] != "")
                            {
                                sb2.Append("\"" + SHBFormat.streb_rytjqk[i] + "\":\"\",");
                            }
                        }
                        sb2.Append("\"dwfzr\":\"\",");
                        sb2.Append("\"tbr\":\"" + CSRuleEx.TrueName + "\",");
                        sb2.Append("\"bcrq\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",");
                        sb2.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                        sb2.Append("\"yyyymm\":\"" + niandu + "\"}");
                        // The closing brace was appended above; only the inner quotes need
                        // escaping, so the opening brace is added afterwards. For example,
                        // "tbr":"x" becomes \"tbr\":\"x\".
                        sb.Append("{" + sb2.ToString().Replace("\"", "\\\""));
                    } break;
                case "eb_bjryqk_2008":
                    sb.Append(SHBBaojianrenyuan(niandu));
                    break;
                case "eb_ysetjb_2008":
                    // Builder output is followed directly by the shared trailing fields, so it
                    // continues the same object before escaping.
                    sb2.Append(Geteb_ysetjb_2008(niandu));
                    sb2.Append("\"dwfzr\":\"\",");
                    sb2.Append("\"tbr\":\"" + CSRuleEx.TrueName + "\",");
                    sb2.Append("\"bcrq\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",");
                    sb2.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                    sb2.Append("\"yyyymm\":\"" + niandu + "\"}");
                    sb.Append("{" + sb2.ToString().Replace("\"", "\\\""));
                    break;
                case "eb_ettzjcnb_2009":
                    sb.Append(PhysicalSHBReport3to6(recordid, niandu));
                    break;
                case "eb_etshsg_2009":
                    sb2.Append(Geteb_etshsg_2009(niandu));
                    sb2.Append("\"dwfzr\":\"\",");
                    sb2.Append("\"tbr\":\"" + CSRuleEx.TrueName + "\",");
                    sb2.Append("\"bcrq\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",");
                    sb2.Append("\"dljgmc\":\"" + GetSchoolName() + "\",");
                    sb2.Append("\"yyyymm\":\"" + niandu + "\"}");
                    sb.Append("{" + sb2.ToString().Replace("\"", "\\\""));
                    break;
                case "eb_jtettjfb":
                    {
                        string[] v4 = GetTimeSpan("1", "1", records.Split('-'));
                        string v5 = GetLastRecord(v4, v2);
                        sb.Append(SHBAccessory0to62(recordid, v5, niandu, location));
                    } break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Picks XPath quoting that needs no escapes. Single quotes are used when the value has no
        /// apostrophe, double quotes when it has no double quote, else concat. For example, ab'c"d
        /// becomes concat('ab',"'",'c"d').
        /// </summary>
        private static string ToRecordIdXPathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

    }
}
