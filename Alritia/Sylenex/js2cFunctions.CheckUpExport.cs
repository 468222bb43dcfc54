/*
 * Builds one XML export from a checkup batch (MedicalRecord rows) and/or a physical-test batch
 * (PhysicalRecord rows), then hands it to AneSMS.SendMsg together with the credentials and URL
 * held on the System DOM's Wxpt node. Each section runs only when its batch id is neither "" nor
 * "-1". Checkup rows are compared with the same person's row in the batch returned by getLastMid,
 * and looked up in the ek_ahwstandard and ek_hwstandard tables. Physical-test rows have their text
 * grades mapped to codes, with ek_hwscore as a fallback. A "-1" or "-2" reply makes the method
 * write the sections to a temp folder, zip it and return "0". Any exception while a section is
 * being built returns the failure text, and nothing is sent.
 */
using System;
using System.Text;
using Alritia.WebFramework;
using System.Windows.Forms;
using System.Xml;
using System.Data.OleDb;
using System.IO;
using System.Web;
using Alritia.Sylenex.Properties;

namespace Alritia.Sylenex
{
    /// <summary>
    /// Object Script的回调方法类
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 导出网校传输,医检体检一体化
        /// </summary>
        public static string exporttjtcDialog(string strtjid, string strtcid)
        {
            // The <record> root opened here is closed at the end, after the UserInfo block and
            // both optional sections have been appended in that order.
            StringBuilder strData = new StringBuilder("<record>");
            // The Wxpt node supplies the Wxptname, Wxptpwd and Wxpturl attributes. When the node
            // is absent, the method returns the setup message before touching the database.
            XmlNode xn = ((XmlNode)DomDataBase.instance().domDB["System"]).SelectSingleNode("//Systems/Wxpt");

            string strUrl = "";
            if (xn == null)
            {
                return "请先在系统设置中设置上报信息";
            }
            // Both values are escaped because they sit inside double-quoted attribute values. This
            // line is outside every try block, so a missing attribute throws to the caller instead
            // of producing the failure text.
            strData.Append("<UserInfo><item username=\"" + System.Security.SecurityElement.Escape(xn.Attributes["Wxptname"].Value) + "\" pwd=\"" + System.Security.SecurityElement.Escape(xn.Attributes["Wxptpwd"].Value) + "\" ></item></UserInfo>");
            strUrl = "http://" + xn.Attributes["Wxpturl"].Value;
            string strReturn = "";
            // MedicalHis is loaded on demand, because the FO lookup and getLastMid in the checkup
            // loop both read this document.
            if ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"] == null)
            {
                LoadXmlDom("MedicalHis");
            }
            // dr is shared by both sections: the checkup loop reads through it first, then the
            // physical-test section reassigns it to its own query.
            OleDbDataReader dr = null;
            // An empty strTJData later means no medicalrecord file is written in the fallback
            // path.
            StringBuilder strTJData = new StringBuilder();
            // Both "" and "-1" mean no checkup batch was chosen, and the whole checkup block is
            // skipped.
            if (strtjid != "" && strtjid != "-1")
            {

             // Both calls run before the first MedicalRecord query and outside the try. An
             // exception they raise therefore reaches the caller rather than becoming the failure
             // text.
             altertableMedicalRecordBTT();

                alterMedicalHis();
                strTJData.Append("<medicalrecord><wx_bodycheck>");
                // Only rows whose HEIGHT and WEIGHT are both non-zero are exported. The id passes
                // through SqlText before being placed in quotes.
                string strSQLTJData = "select * from MedicalRecord where Medicalid='" + SqlText(strtjid) + "' and HEIGHT<>0 and WEIGHT<>0";
                // drlast and drShwe are declared outside the try so the finally block can close
                // whichever reader an exception left open.
                OleDbDataReader drlast = null;
                OleDbDataReader drShwe = null;
                string strMsg = "";
                try
                {
                    dr = AccessSQL.ExecuteReader(strSQLTJData, out strMsg);
                    // The FO element whose ID equals the batch id provides the title (NA) and date
                    // (DAY). If there is no such element, the attribute reads throw and the catch
                    // returns the failure text.
                    XmlNode xnthisMedical = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + strtjid + "']");
                    string strtitle = xnthisMedical.Attributes["NA"].Value;
                    string strday = xnthisMedical.Attributes["DAY"].Value;
                    // The default is JiuYueYiQi, and the DAY month decides any override. A DAY of
                    // 2023-03-15 falls between Jan 1 and Jul 31, giving YimianTijian; 2023-11-02
                    // gives ErmoYimian; 2023-09-10 keeps JiuYueYiQi.
                    int intMdicaltype = (int)Alritia.Sylenex.AddIn.Medical.MedicalType.JiuYueYiQi;
                    DateTime dttest = Convert.ToDateTime(strday);
                    if ((dttest <= Convert.ToDateTime(dttest.Year + "-07-31")) && (dttest >= Convert.ToDateTime(dttest.Year + "-01-01")))
                    {
                        intMdicaltype = (int)Alritia.Sylenex.AddIn.Medical.MedicalType.YimianTijian;
                    }
                    else if ((dttest <= Convert.ToDateTime(dttest.Year + "-12-31")) && (dttest >= Convert.ToDateTime(dttest.Year + "-10-01")))
                    {
                        intMdicaltype = (int)Alritia.Sylenex.AddIn.Medical.MedicalType.ErmoYimian;
                    }
                    // Each row produces one <item> inside wx_bodycheck. If no rows match, the
                    // summary element is still written after the loop.
                    while (dr != null && dr.Read())
                    {
                        string strMedicalid = dr["Medicalid"].ToString();
                        string strpid = dr["pid"].ToString();
                        string strpname = dr["pname"].ToString();
                        string strsex = dr["sex"].ToString();
                        string strbday = dr["bday"].ToString();
                        if (strbday != "")
                        {
                            // A non-empty birthday is normalised to yyyy-MM-dd; an empty one stays
                            // empty in the output.
                            strbday = Convert.ToDateTime(strbday).ToString("yyyy-MM-dd");
                        }
                        // Age is kept as a double because it is compared against fractional
                        // bounds, such as 4 ≤ age < 5, during the eye grading.
                        double intage = Convert.ToDouble(dr["age"]);
                        // A stored hest value wins. Otherwise it is derived from age: 3 or under
                        // gives 1, and anything above gives 2, so age 3.5 gives 2. This value also
                        // filters the ek_hwstandard lookup below.
                        int intHest = 0;
                        if (dr["hest"].ToString() != "")
                        {
                            intHest = Convert.ToInt32(dr["hest"]);
                        }
                        else
                        {
                            if (intage <= 3)
                            {
                                intHest = 1;
                            }
                            else
                            {
                                intHest = 2;
                            }
                        }
                        string strbid = dr["bid"].ToString();
                        string strbname = dr["bname"].ToString();
                        // Height and weight default to the literal text "null". This text is
                        // emitted as-is in the attributes, and every later numeric check tests
                        // against it before parsing.
                        string strheight = "null";
                        if (!string.IsNullOrEmpty(dr["height"].ToString()))
                        {
                            strheight = dr["height"].ToString();
                        }
                        string strweight = "null";
                        if (!string.IsNullOrEmpty(dr["weight"].ToString()))
                        {
                            strweight = dr["weight"].ToString();
                        }
                        // strcar stays empty unless the car column holds text; every per-position
                        // calculation below requires exactly 20 characters.
                        string strcar = "";
                        int intcarchecked = 0;
                        // getLastMid is called with the same batch id on every iteration, so the
                        // previous batch id is the same for all rows. The query that follows
                        // selects this person's row within that batch.
                        string strlastMedicalid = getLastMid(strtjid, (XmlDocument)DomDataBase.instance().domDB["MedicalHis"]);
                        strSQLTJData = "select * from MedicalRecord where Medicalid='" + SqlText(strlastMedicalid) + "' and pid='" + SqlText(dr["pid"].ToString()) + "'";

                        // drlast is reopened for each row and closed at the end of the iteration,
                        // so only one previous-record reader is open at a time.
                        drlast = AccessSQL.ExecuteReader(strSQLTJData, out strMsg);
                        bool boolhaslast = false;
                        if (!string.IsNullOrEmpty(dr["car"].ToString()))
                        {
                            // The car text is right-padded with '0' up to 20 characters; for
                            // example, "1201" becomes "12010000000000000000". Text longer than 20
                            // characters is left unchanged, and it then fails every Length == 20
                            // test.
                            strcar = dr["car"].ToString();
                            for (; strcar.Length < 20; strcar = strcar + '0') ;
                        }
                        int intNewNumber = 0;
                        int intOldNumber = 0;
                        int intcomparecha = 0;
                        if (!string.IsNullOrEmpty(dr["car1"].ToString()))
                        {
                            // checked becomes 1 only when car1 is 0 or more and both height and
                            // weight are present and positive. The "null" checks come first, so
                            // double.Parse never receives "null".
                            intNewNumber = Convert.ToInt32(dr["car1"]);
                            if (intNewNumber >= 0 && strheight != "null" && strweight != "null" && double.Parse(strheight) > 0 && double.Parse(strweight) > 0)
                            {
                                intcarchecked = 1;
                            }
                        }
                        if (!string.IsNullOrEmpty(dr["car2"].ToString()))
                        {
                            intOldNumber = Convert.ToInt32(dr["car2"]);
                        }
                        // cartdic is -1 when the row is not checked. Otherwise it is 1 when car2
                        // is positive, and 0 when car2 is zero or negative.
                        int intNewOldDirection = -1;
                        if (intcarchecked == 1)
                        {
                            if (intOldNumber > 0)
                            {
                                intNewOldDirection = 1;
                            }
                            else
                            {
                                intNewOldDirection = 0;
                            }
                        }
                        string stritem1compare = "0";
                        string stritem2compare = "0";
                        string stritemnew1compare = "0";
                        string stritemnew2compare = "0";
                        string stritemold2compare = "0";
                        int intnewnumberindex = 0;
                        int intoldnumberindex = 0;
                        int intchecknumberindex = 0;
                        // Only zero-based positions 4, 5, 14 and 15 are counted: a '1' or '2'
                        // there adds to the new count, and only a '2' adds to the old count. For
                        // "00001200000000200000", positions 4, 5 and 14 hold '1', '2' and '2',
                        // giving new=3 and old=2.
                        if (strcar.Length == 20)
                        {
                            for (int i = 0; i < 20; i++)
                            {
                                string strbinary = strcar.Substring(i, 1);
                                if (i == 4 || i == 5 || i == 14 || i == 15)
                                {
                                    if (strbinary == "1" || strbinary == "2")
                                    {
                                        intnewnumberindex++;
                                    }
                                    if (strbinary == "2")
                                    {
                                        intoldnumberindex++;
                                    }
                                }
                            }
                            // Each difference is floored at zero. Continuing the example with
                            // car1=5 and car2=1, carcom1my is 5-3=2, and carcom2my is "0" because
                            // 1 < 2.
                            stritemnew1compare = (intNewNumber < intnewnumberindex) ? "0" : (intNewNumber - intnewnumberindex).ToString();
                            stritemnew2compare = (intOldNumber < intoldnumberindex) ? "0" : (intOldNumber - intoldnumberindex).ToString();
                        }
                        // boolhaslast records whether drlast is positioned on a row. Later reads
                        // of drlast fields are guarded by this flag.
                        if (drlast != null && drlast.Read())
                        {
                            boolhaslast = true;
                            string strlastcar = "";
                            if (!string.IsNullOrEmpty(drlast["car"].ToString()))
                            {
                                strlastcar = drlast["car"].ToString();
                                for (; strlastcar.Length < 20; strlastcar = strlastcar + '0') ;
                            }
                            // The previous height and weight are kept as raw text. They are only
                            // parsed after the empty-string checks in the condition below.
                            string strlastheight = drlast["height"].ToString();
                            string strlastweight = drlast["weight"].ToString();
                            if (strlastcar.Length == 20 && strcar.Length == 20)
                            {
                                // When both car strings have 20 characters, carcom1 and carcom1my
                                // are set to "1", replacing the count-based carcom1my value. The
                                // "2" pair is set to "1" only when both current and previous
                                // heights and weights are positive.
                                stritem1compare = "1";
                                stritemnew1compare = "1";
                                if (strheight != "null" && strweight != "null" && !string.IsNullOrEmpty(strlastheight) && !string.IsNullOrEmpty(strlastweight) && double.Parse(strlastheight) > 0 && double.Parse(strlastweight) > 0 && double.Parse(strheight) > 0 && double.Parse(strweight) > 0)
                                {
                                    stritem2compare = "1";
                                    stritemnew2compare = "1";
                                }
                                // intcomparecha counts positions that were '0' last time and are
                                // non-'0' now; intchecknumberindex counts the same change at
                                // positions 4, 5, 14 and 15 only. For a previous value of all
                                // zeros and a current "10001000000000000000", these give 2 and 1,
                                // so car3my is "1".
                                for (int i = 0; i < 20; i++)
                                {
                                    string strlastbinary = strlastcar.Substring(i, 1);
                                    string strbinary = strcar.Substring(i, 1);
                                    if (strlastbinary == "0" && strbinary != "0")
                                    {
                                        intcomparecha++;
                                    }
                                    if (i == 4 || i == 5 || i == 14 || i == 15)
                                    {
                                        if (strlastbinary == "0" && strbinary != "0")
                                        {
                                            intchecknumberindex++;
                                        }
                                    }
                                }
                                stritemold2compare = (intcomparecha < intchecknumberindex) ? "0" : (intcomparecha - intchecknumberindex).ToString();
                            }
                        }
                        // strrday holds the eye-check date and is emitted as eyecheckdate without
                        // reformatting. It is blanked unless both eye values are present and
                        // positive.
                        string strrday = dr["rday"].ToString();
                        string strleye = "";
                        string strreye = "";
                        string strleyedivision = "";
                        string strreyedivision = "";
                        if (!string.IsNullOrEmpty(dr["leye"].ToString()))
                        {
                            strleye = dr["leye"].ToString();
                            // A bare "1" is rewritten as "1.0", so whole-number acuity is sent
                            // with one decimal place.
                            if (strleye == "1") strleye = "1.0";
                        }
                        if (!string.IsNullOrEmpty(dr["reye"].ToString()))
                        {
                            strreye = dr["reye"].ToString();
                            if (strreye == "1") strreye = "1.0";
                        }
                        // The empty checks come first so that double.Parse only sees non-empty eye
                        // values.
                        if ((strleye == "") || (strreye == "") || (double.Parse(strleye) <= 0) || (double.Parse(strreye) <= 0))
                        {
                            strrday = "";
                        }
                        // Children aged 4 to under 5 are graded against 0.7, and those aged 5 or
                        // over against 0.9. Anyone under 4 gets no grade. At age 4.5, 0.6 gives
                        // 低常; at age 6, 0.8 gives 低常 and 0.9 gives 正常.
                        if (intage >= 4 && intage < 5)
                        {
                            if (strleye != "" && double.Parse(strleye) > 0)
                            {
                                if (Convert.ToDouble(strleye) < (double)0.7)
                                {
                                    strleyedivision = "低常";
                                }
                                else
                                {
                                    strleyedivision = "正常";
                                }
                            }
                            if (strreye != "" && double.Parse(strreye) > 0)
                            {
                                if (Convert.ToDouble(strreye) < (double)0.7)
                                {
                                    strreyedivision = "低常";
                                }
                                else
                                {
                                    strreyedivision = "正常";
                                }
                            }
                        }
                        else if (intage >= 5)
                        {
                            if (strleye != "" && double.Parse(strleye) > 0)
                            {
                                if (Convert.ToDouble(strleye) < (double)0.9)
                                {
                                    strleyedivision = "低常";
                                }
                                else
                                {
                                    strleyedivision = "正常";
                                }
                            }
                            if (strreye != "" && double.Parse(strreye) > 0)
                            {
                                if (Convert.ToDouble(strreye) < (double)0.9)
                                {
                                    strreyedivision = "低常";
                                }
                                else
                                {
                                    strreyedivision = "正常";
                                }
                            }
                        }
                        // islow is "1" only when reeye is exactly 低常. Any other non-empty text
                        // gives "0", and an empty column gives "".
                        string strreeyeislow = "";
                        if (!string.IsNullOrEmpty(dr["reeye"].ToString()))
                        {
                            if (dr["reeye"].ToString() == "低常")
                            {
                                strreeyeislow = "1";
                            }
                            else
                            {
                                strreeyeislow = "0";
                            }
                        }
                        int intishospital = 0;
                        string streyecheck = "";
                        int isheyelow = 0;
                        // An eyecheck of 0 or -1 is sent as "-1", leaving ishospital 0. Any other
                        // value sets ishospital to 1 and is echoed; ishlow becomes 1 unless that
                        // value is 1. An empty column leaves eyecheck "" with both flags 0.
                        if (!string.IsNullOrEmpty(dr["eyecheck"].ToString()))
                        {
                            int inteyecheck = Convert.ToInt32(dr["eyecheck"]);
                            if (inteyecheck == 0 || inteyecheck == -1)
                            {
                                streyecheck = "-1";
                            }
                            else
                            {
                                intishospital = 1;
                                streyecheck = inteyecheck.ToString();
                                if (inteyecheck != 1)
                                {
                                    isheyelow = 1;
                                }
                            }
                        }
                        // Both an empty column and 0 become -1, so the export never carries a zero
                        // for eyecorrect.
                        int inteyecorrect = -1;
                        if (!string.IsNullOrEmpty(dr["eyecorrect"].ToString()))
                        {
                            inteyecorrect = Convert.ToInt32(dr["eyecorrect"]);
                            if (inteyecorrect == 0)
                            {
                                inteyecorrect = -1;
                            }
                        }
                        int intleftchl = -1;
                        int intrightchl = -1;
                        // The single chl value is written to both the left and right attributes.
                        if (!string.IsNullOrEmpty(dr["chl"].ToString()))
                        {
                            intleftchl = Convert.ToInt32(dr["chl"]);
                            intrightchl = Convert.ToInt32(dr["chl"]);
                        }
                        int intchlcorrect = -1;
                        if (!string.IsNullOrEmpty(dr["chlcorrect"].ToString()))
                        {
                            intchlcorrect = Convert.ToInt32(dr["chlcorrect"]);
                            if (intchlcorrect == 0)
                            {
                                intchlcorrect = -1;
                            }
                        }
                        // With an empty lis, llis and rlis default to 1 and ischeck stays 0. A
                        // positive level is copied to both sides and sets ischeck; zero or a
                        // negative value sets both sides to -1.
                        int intischeck = 0;
                        int intleftlis = 1;
                        int intrightlis = 1;
                        if (!string.IsNullOrEmpty(dr["lis"].ToString()))
                        {
                            int intlislevel = Convert.ToInt32(dr["lis"]);
                            if (intlislevel > 0)
                            {
                                intischeck = 1;
                                intleftlis = intlislevel;
                                intrightlis = intlislevel;
                            }
                            else
                            {
                                intleftlis = -1;
                                intrightlis = -1;
                            }
                        }
                        // islisten and the hllis and hrlis levels are set only by a positive
                        // LISCHECK; otherwise the levels stay -1.
                        int intislisten = 0;
                        int intlislevelleft = -1;
                        int intlislevelright = -1;
                        if (!string.IsNullOrEmpty(dr["LISCHECK"].ToString()))
                        {
                            int intlislevel = Convert.ToInt32(dr["LISCHECK"]);
                            if (intlislevel > 0)
                            {
                                intislisten = 1;
                                intlislevelleft = intlislevel;
                                intlislevelright = intlislevel;
                            }
                        }
                        // liscorrect is exported only when positive; zero, negative or empty all
                        // give -1.
                        int intcorrectlislevel = -1;
                        if (!string.IsNullOrEmpty(dr["liscorrect"].ToString()))
                        {
                            int intcorrectlislevel1 = Convert.ToInt32(dr["liscorrect"]);
                            if (intcorrectlislevel1 > 0)
                            {
                                intcorrectlislevel = intcorrectlislevel1;
                            }
                        }
                        string strnewlis = "0";
                        // newlis and oldlis both require llis and hllis to equal the LisType.有效筛查
                        // value. They then differ only in whether the previous record's lis text
                        // is "1" or "2". boolhaslast is tested first, because drlast holds no
                        // current row otherwise.
                        if (intleftlis == (int)(Alritia.Sylenex.AddIn.Medical.LisType.有效筛查) && intlislevelleft == (int)(Alritia.Sylenex.AddIn.Medical.LisType.有效筛查))
                        {
                            if (boolhaslast && drlast["lis"].ToString() == "1")
                            {
                                strnewlis = "1";
                            }
                        }
                        string strdellis = "0";
                        if (intleftlis == (int)(Alritia.Sylenex.AddIn.Medical.LisType.有效筛查) && intlislevelleft == (int)(Alritia.Sylenex.AddIn.Medical.LisType.有效筛查))
                        {
                            if (boolhaslast && drlast["lis"].ToString() == "2")
                            {
                                strdellis = "1";
                            }
                        }

                        // Hematin defaults to the text "null", like height and weight, while its
                        // division and rickets default to "".
                        string strhematin = "null";
                        if (!string.IsNullOrEmpty(dr["hematin"].ToString()))
                        {
                            strhematin = dr["hematin"].ToString();
                        }
                        string strredivision = "";
                        if (!string.IsNullOrEmpty(dr["REHEMATIN"].ToString()))
                        {
                            strredivision = dr["REHEMATIN"].ToString();
                            // The full-width "（-）" marker is translated to 正常, both here and for
                            // rickets below. Other texts pass through unchanged.
                            if (strredivision == "（-）")
                            {
                                strredivision = "正常";
                            }
                        }
                        string strrickets = "";
                        if (!string.IsNullOrEmpty(dr["rickets"].ToString()))
                        {
                            strrickets = dr["rickets"].ToString();
                            if (strrickets == "（-）")
                            {
                                strrickets = "正常";
                            }
                        }

                        // Trimmed text is kept for inheight and inweight, because the hwcop test
                        // later parses them as doubles.
                        string strinheight = "null";
                        if (!string.IsNullOrEmpty(dr["inheight"].ToString()))
                        {
                            strinheight = dr["inheight"].ToString().Trim();
                        }
                        string strinweight = "null";
                        if (!string.IsNullOrEmpty(dr["inweight"].ToString()))
                        {
                            strinweight = dr["inweight"].ToString().Trim();
                        }
                        // inhewe becomes 1 for 合格, 0 for any other non-empty text, and -1 when the
                        // column is empty. inhwcom below accepts only 0 or 1.
                        int strinhewe = -1;
                        if (!string.IsNullOrEmpty(dr["inhewe"].ToString()))
                        {
                            string strinhewedi = dr["inhewe"].ToString().Trim();
                            if (strinhewedi == "合格")
                            {
                                strinhewe = 1;
                            }
                            else
                            {
                                strinhewe = 0;
                            }
                        }
                        string strwfat = "";
                        if (!string.IsNullOrEmpty(dr["wfat"].ToString()))
                        {
                            strwfat = dr["wfat"].ToString().Trim();
                        }
                        string stragehe = "";
                        if (!string.IsNullOrEmpty(dr["agehe"].ToString()))
                        {
                            stragehe = dr["agehe"].ToString().Trim();
                        }
                        string stragewe = "";
                        if (!string.IsNullOrEmpty(dr["agewe"].ToString()))
                        {
                            stragewe = dr["agewe"].ToString().Trim();
                        }
                        string strhewe = "";
                        if (!string.IsNullOrEmpty(dr["hewe"].ToString()))
                        {
                            strhewe = dr["hewe"].ToString().Trim();
                        }
                        string strfat = "";
                        if (!string.IsNullOrEmpty(dr["fat"].ToString()))
                        {
                            strfat = dr["fat"].ToString().Trim();
                        }
                        string strmalnu = "";
                        if (!string.IsNullOrEmpty(dr["malnu"].ToString()))
                        {
                            strmalnu = dr["malnu"].ToString().Trim();
                        }
                        // inhwcom is "1" only when all of the following hold: the current height
                        // and weight exist; a previous row has height and weight; neither hewe is
                        // "上"; the current inhewe is 0 or 1; and the previous inhewe is 合格 or 不合格.
                        string strinhwcom = "0";
                        if (strheight != "null" && strweight != "null")
                        {
                            if ((boolhaslast) && !string.IsNullOrEmpty(drlast["height"].ToString()) && !string.IsNullOrEmpty(drlast["weight"].ToString()) && strhewe != "上" && drlast["hewe"].ToString() != "上")
                            {
                                if (strinhewe == 1 || strinhewe == 0)
                                {
                                    if (drlast["inhewe"].ToString() == "合格" || drlast["inhewe"].ToString() == "不合格")
                                    {
                                        strinhwcom = "1";
                                    }
                                }
                            }
                        }
                        // hwcop applies the same current, previous and hewe tests as inhwcom. It
                        // then requires positive inheight and inweight instead of an inhewe grade.
                        string strhwcop = "0";
                        if (strheight != "null" && strweight != "null")
                        {
                            if ((boolhaslast) && !string.IsNullOrEmpty(drlast["height"].ToString()) && !string.IsNullOrEmpty(drlast["weight"].ToString()) && strhewe != "上" && drlast["hewe"].ToString() != "上" && strinheight != "null" && double.Parse(strinheight) > 0 && strinweight != "null" && double.Parse(strinweight) > 0)
                            {
                                strhwcop = "1";
                            }
                        }
                        string strtw = "null";
                        if (!string.IsNullOrEmpty(dr["tw"].ToString()))
                        {
                            strtw = dr["tw"].ToString().Trim();
                        }
                        string strtwpj = "";
                        if (!string.IsNullOrEmpty(dr["twpj"].ToString()))
                        {
                            strtwpj = dr["twpj"].ToString().Trim();
                        }
                        // BMI is weight divided by the square of height in metres; the *1000 and
                        // /1000 leave the value unchanged. It is then rounded to 3 places, so 20
                        // kg at 110 cm gives 20 / 1.21 = 16.5289…, which becomes 16.529. When
                        // either value is "null" or "0.0", BMI stays 0.
                        float intbmi = 0;
                        if (strweight != "null" && strheight != "null"
                            && strweight != "0.0" && strheight != "0.0")
                        {
                            intbmi = (float.Parse(strweight) / (float.Parse(strheight) / (float)100 * (float.Parse(strheight) / (float)100)) * (float)1000) / (float)1000;
                        }
                        double dl = Math.Round(intbmi, 3);
                        string strbmi = dl.ToString();
                        string strliver = "";
                        if (!string.IsNullOrEmpty(dr["liver"].ToString()))
                        {
                            strliver = dr["liver"].ToString().Trim();
                        }
                        string strspleen = "";
                        if (!string.IsNullOrEmpty(dr["spleen"].ToString()))
                        {
                            strspleen = dr["spleen"].ToString().Trim();
                        }
                        string strheart = "";
                        if (!string.IsNullOrEmpty(dr["heart"].ToString()))
                        {
                            strheart = dr["heart"].ToString().Trim();
                        }
                        string strlung = "";
                        if (!string.IsNullOrEmpty(dr["lung"].ToString()))
                        {
                            strlung = dr["lung"].ToString().Trim();
                        }
                        string strsubfat = "null";
                        double idouble = 0.0;
                        // subfat is exported only when its untrimmed text parses as a double;
                        // otherwise the text "null" is sent.
                        if (!string.IsNullOrEmpty(dr["subfat"].ToString()) && double.TryParse(dr["subfat"].ToString(), out idouble))
                        {
                            strsubfat = dr["subfat"].ToString().Trim();
                        }
                        // The rday column is read again here, and the date is formatted as
                        // yyyy-MM-dd for the rday attribute. The eye-check date above may have
                        // been blanked and is not reformatted.
                        string strhday = "";
                        if (!string.IsNullOrEmpty(dr["rday"].ToString()))
                        {
                            strhday = dr["rday"].ToString().Trim();
                        }
                        strhday = (strhday == "") ? "" : Convert.ToDateTime(strhday).ToString("yyyy-MM-dd");
                        string strfilenumber = "";
                        if (!string.IsNullOrEmpty(dr["no"].ToString()))
                        {
                            strfilenumber = dr["no"].ToString().Trim();
                        }
                        string strlocation = "";
                        if (!string.IsNullOrEmpty(dr["location"].ToString()))
                        {
                            strlocation = dr["location"].ToString().Trim();
                        }
                        string strahstandard = "";
                        string strawstandard = "";
                        string strwhstandard = "";
                        // Age and sex select one normal row; its bounds become "ahle1-ahle2" and
                        // "awle1-awle2". When no row is found, both standards are empty. The
                        // reader is closed right after reading so that drShwe can be reopened for
                        // the next lookup.
                        drShwe = AccessSQL.ExecuteReader("select ahle1,ahle2,awle1,awle2 from ek_ahwstandard where age=" + intage + " and sex='" + SqlText(strsex) + "' and normal=1", out strMsg);
                        if (drShwe != null && drShwe.Read())
                        {
                            strahstandard = drShwe["ahle1"].ToString() + "-" + drShwe["ahle2"].ToString();
                            strawstandard = drShwe["awle1"].ToString() + "-" + drShwe["awle2"].ToString();
                            drShwe.Close();
                        }
                        // This covers the case where Read returned false, leaving the reader open.
                        if (drShwe != null && !drShwe.IsClosed)
                        {
                            drShwe.Close();
                        }
                        // Height and hest are placed into the SQL unquoted. When no row matches,
                        // whstandard stays empty and comfat falls back to "19.0".
                        drShwe = AccessSQL.ExecuteReader("select hwle1,hwlesd,whle2 from ek_hwstandard where height=" + strheight + " and sex='" + SqlText(strsex) + "' and normal=1 and hest=" + intHest, out strMsg);
                        string comfat = "19.0";
                        if (drShwe != null && drShwe.Read())
                        {
                            strwhstandard = drShwe["hwle1"].ToString() + "-" + drShwe["whle2"].ToString();
                            comfat = drShwe["hwlesd"].ToString();
                            drShwe.Close();
                        }
                        else { comfat = "19.0"; }

                      

                        // The attribute names are fixed by the receiver, so spellings such as
                        // calssesname and wufat must stay as they are. Free-text fields such as
                        // names, file number and location pass through SecurityElement.Escape;
                        // eyeage repeats the age value.
                        strTJData.Append("<item recordsid=\"" + strMedicalid + "\"  stunum=\"" + strpid + "\" stuname=\"" + System.Security.SecurityElement.Escape(strpname) +
                                    "\" sex=\"" + strsex + "\" birthday=\"" + strbday + "\" hest=\"" + intHest + "\" age=\"" + intage + "\" classesid=\"" + strbid +
                                    "\" calssesname=\"" + System.Security.SecurityElement.Escape(strbname) + "\" height=\"" + strheight +
                                    "\" weight=\"" + strweight + "\" car=\"" + strcar + "\" checked=\"" + intcarchecked +
                                    "\" car1=\"" + intNewNumber + "\" car2=\"" + intOldNumber +
                                    "\" car3=\"" + intcomparecha + "\" cartdic=\"" + intNewOldDirection + "\" car3my=\"" + stritemold2compare +
                                    "\" eyecheckdate=\"" + strrday + "\" eyeage=\"" + intage + "\" leye=\"" + strleye + "\" lrank=\"" + strleyedivision +
                                    "\" reye=\"" + strreye + "\" rrank=\"" + strreyedivision + "\" islow=\"" + strreeyeislow + "\" ishospital=\"" + intishospital +
                                    "\" eyecheck=\"" + streyecheck + "\" ishlow=\"" + isheyelow + "\" eyecorrect=\"" + inteyecorrect + "\" islchl=\"" + intleftchl +
                                    "\" isrchl=\"" + intrightchl + "\" chlcorrect=\"" + intchlcorrect + "\" ischeck=\"" + intischeck +
                                    "\" llis=\"" + intleftlis + "\" rlis=\"" + intrightlis + "\" islisten=\"" + intislisten +
                                    "\" hllis=\"" + intlislevelleft + "\" hrlis=\"" + intlislevelright + "\" liscorrect=\"" + intcorrectlislevel +
                                    "\" hematin=\"" + strhematin + "\" hematindivision=\"" + strredivision + "\" rickets=\"" + strrickets + "\" inheight=\"" + strinheight +
                                    "\" inweight=\"" + strinweight + "\" inhewe=\"" + strinhewe + "\" agehe=\"" + stragehe + "\" agewe=\"" + stragewe + "\" hewe=\"" + strhewe +
                                    "\" fat=\"" + strfat + "\" malnu=\"" + strmalnu + "\" rday=\"" + strhday + "\" liver=\"" + strliver + "\" spleen=\"" + strspleen +
                                    "\" heart=\"" + strheart + "\" lung=\"" + strlung + "\" subfat=\"" + strsubfat + "\" filenumber=\"" + System.Security.SecurityElement.Escape(strfilenumber) +
                                    "\" location=\"" + System.Security.SecurityElement.Escape(strlocation) + "\" ahstandard=\"" + strahstandard + "\" awstandard=\"" + strawstandard + "\" whstandard=\"" + strwhstandard +
                                    "\" carcom1=\"" + stritem1compare + "\" carcom2=\"" + stritem2compare + "\" carcom1my=\"" + stritemnew1compare + "\" carcom2my=\"" + stritemnew2compare +
                                    "\" newlis=\"" + strnewlis + "\" oldlis=\"" + strdellis + "\" inhwcom=\"" + strinhwcom + "\" hwcop=\"" + strhwcop +
                                    "\" mdicaltype=\"" + intMdicaltype + "\" comfat=\"" + comfat + "\" bmi=\"" + strbmi + "\" tw=\"" + strtw + "\" twpj=\"" + strtwpj + "\" wufat=\"" + strwfat + "\"></item>");
                        // The per-row readers are closed at the end of each iteration. The finally
                        // block closes them only when an exception cuts an iteration short.
                        if (drlast != null && !drlast.IsClosed)
                        {
                            drlast.Close();
                        }
                        if (drShwe != null && !drShwe.IsClosed)
                        {
                            drShwe.Close();
                        }

                    }
                    // One summary item describes the batch: title, DAY as both checktime and
                    // eyetime, the season type and the batch id. It is appended even when the loop
                    // produced no items.
                    strTJData.Append("</wx_bodycheck><wx_bodychecks><item typename=\"" + System.Security.SecurityElement.Escape(strtitle) + "\" checktime=\"" + strday + "\" mdicaltype=\"" + intMdicaltype + "\" eyetime=\"" + strday + "\" recordsid=\"" + strtjid + "\" ></item></wx_bodychecks></medicalrecord>");

                }
                catch (System.Exception)
                {
                    // Any exception during the checkup section abandons the export: the partial
                    // XML is discarded and nothing is sent.
                    return "上传失败！";
                }
                finally
                {
                    // dr is set to null after closing. The physical-test section assigns it again
                    // before reading.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                        dr = null;
                    }
                    if (drlast != null && !drlast.IsClosed)
                    {
                        drlast.Close();
                    }
                    if (drShwe != null && !drShwe.IsClosed)
                    {
                        drShwe.Close();
                    }

                }
            }
            #region 体测入库
            // An empty strTCData later means no phsicalcord file is written in the fallback path.
            StringBuilder strTCData = new StringBuilder();
            // The physical-test section uses the same "" and "-1" rule and runs independently of
            // the checkup section.
            if (strtcid != "" && strtcid != "-1")
            {
                strTCData.Append("<phsicalcord><wx_bodytest>");
                OleDbDataReader drShwe = null;
                // The same non-zero HEIGHT and WEIGHT filter applies to physical-test rows.
                string strSQLTTCheck = "select * from PhysicalRecord where Physicalid='" + SqlText(strtcid) + "'  and HEIGHT<>0 and WEIGHT<>0";
                string strMsg = "";
                try
                {
                    // The PhysicalHis document is read without the on-demand load used for
                    // MedicalHis. A missing document or FO node makes this throw, which the catch
                    // turns into the failure text.
                    XmlNode xnthisPhysical = ((XmlDocument)DomDataBase.instance().domDB["PhysicalHis"]).SelectSingleNode("//FO[@ID='" + strtcid + "']");
                    string strtitle = xnthisPhysical.Attributes["NA"].Value;
                    string strday = xnthisPhysical.Attributes["DAY"].Value;
                    // The date bands are the same as for checkups: Jan to Jul gives JSWY, Oct to
                    // Dec gives JSSM, and any other month keeps QiuCheng. The two ifs cover
                    // separate ranges, so at most one applies.
                    int intphysicalType = (int)Alritia.Sylenex.AddIn.Physical.PhysicalType.QiuCheng;
                    DateTime dttest = Convert.ToDateTime(strday);
                    if ((dttest <= Convert.ToDateTime(dttest.Year + "-07-31")) && (dttest >= Convert.ToDateTime(dttest.Year + "-01-01")))
                    {
                        intphysicalType = (int)Alritia.Sylenex.AddIn.Physical.PhysicalType.JSWY;
                    }
                    if ((dttest <= Convert.ToDateTime(dttest.Year + "-12-31")) && (dttest >= Convert.ToDateTime(dttest.Year + "-10-01")))
                    {
                        intphysicalType = (int)Alritia.Sylenex.AddIn.Physical.PhysicalType.JSSM;
                    }
                    dr = AccessSQL.ExecuteReader(strSQLTTCheck, out strMsg);
                    while (dr != null && dr.Read())
                    {
                        string strMedicalid = dr["Physicalid"].ToString();
                        string strpid = dr["pid"].ToString();
                        string strpname = dr["pname"].ToString().Trim();
                        string strsex = dr["sex"].ToString().Trim();
                        string strbday = dr["bday"].ToString();
                        double intage = Convert.ToDouble(dr["age"]);
                        string strbid = dr["bid"].ToString();
                        string strbname = dr["bname"].ToString();
                        // strtype becomes the isfinish attribute. It is decided first by whether
                        // all nine measures are present, then possibly overridden by the level
                        // text.
                        string strtype = "0";
                        // Unlike the checkup section, missing physical measures default to ""
                        // rather than the text "null".
                        string strheight = "";
                        if (!string.IsNullOrEmpty(dr["height"].ToString()))
                        {
                            strheight = dr["height"].ToString().Trim();
                        }
                        string strweight = "";
                        if (!string.IsNullOrEmpty(dr["weight"].ToString()))
                        {
                            strweight = dr["weight"].ToString().Trim();
                        }
                        string strrun = "";
                        if (!string.IsNullOrEmpty(dr["run"].ToString()))
                        {
                            strrun = dr["run"].ToString().Trim();
                        }
                        string strsh = "";
                        if (!string.IsNullOrEmpty(dr["sh"].ToString()))
                        {
                            strsh = dr["sh"].ToString().Trim();
                        }
                        string strjump = "";
                        if (!string.IsNullOrEmpty(dr["jump"].ToString()))
                        {
                            strjump = dr["jump"].ToString().Trim();
                        }
                        string strsoftball = "";
                        if (!string.IsNullOrEmpty(dr["softball"].ToString()))
                        {
                            strsoftball = dr["softball"].ToString().Trim();
                        }
                        string strdjump = "";
                        if (!string.IsNullOrEmpty(dr["djump"].ToString()))
                        {
                            strdjump = dr["djump"].ToString().Trim();
                        }
                        string strbalancebeam = "";
                        if (!string.IsNullOrEmpty(dr["balancebeam"].ToString()))
                        {
                            strbalancebeam = dr["balancebeam"].ToString().Trim();
                        }
                        string strcirclejump = "";
                        if (!string.IsNullOrEmpty(dr["circlejump"].ToString()))
                        {
                            strcirclejump = dr["circlejump"].ToString().Trim();
                        }

                        string strremark = "";
                        if (!string.IsNullOrEmpty(dr["rem"].ToString()))
                        {
                            strremark = dr["rem"].ToString().Trim();
                        }
                        // A stored shewe text is mapped to a score code: 消瘦 gives -1, 偏下 gives -3,
                        // 5分 gives 5, 偏上 gives +3, and any other non-empty text gives +1.
                        string strhwscore = "";
                        if (!string.IsNullOrEmpty(dr["shewe"].ToString()))
                        {
                            strhwscore = dr["shewe"].ToString().Trim();
                            if (strhwscore == "消瘦")
                            {
                                strhwscore = "-1";
                            }
                            else if (strhwscore == "偏下")
                            {
                                strhwscore = "-3";
                            }
                            else if (strhwscore == "5分")
                            {
                                strhwscore = "5";
                            }
                            else if (strhwscore == "偏上")
                            {
                                strhwscore = "+3";
                            }
                            else
                            {
                                strhwscore = "+1";
                            }
                        }
                        else  if (strweight != "null" && strheight != "null")
                        {
                            // The fallback selects the normal ek_hwscore rows for this sex whose
                            // height1 to height2 band contains the measured height.
                            string strSqll = "select height1,height2,lev1,lev2,score from ek_hwscore where  height1<=" + strheight + " and height2>=" + strheight + " and sex='" + SqlText(strsex) + "' and normal=1";
                            drShwe = AccessSQL.ExecuteReader(strSqll, out strMsg);
                            if (drShwe != null)
                            {
                                // Each row's position i decides which score it can assign: row 0
                                // gives +1, row 1 gives +3, row 2 gives 5 and row 3 gives -3, each
                                // when the weight is at least lev1. Row 4 gives -1 without a test,
                                // and assignments from later rows replace earlier ones.
                                int i = 0;
                                while (drShwe.Read())
                                {
                                    string strLevel = drShwe["lev1"].ToString();
                                    if (i == 0 && double.Parse(strweight) >= double.Parse(strLevel))
                                    {
                                        strhwscore = "+1";
                                    }
                                    else if (i == 1 && double.Parse(strweight) >= double.Parse(strLevel))
                                    {
                                        strhwscore = "+3";
                                    }
                                    else if (i == 2 && double.Parse(strweight) >= double.Parse(strLevel))
                                    {
                                        strhwscore = "5";
                                    }
                                    else if (i == 3 && double.Parse(strweight) >= double.Parse(strLevel))
                                    {
                                        strhwscore = "-3";
                                    }
                                    else if (i == 4)
                                    {
                                        strhwscore = "-1";
                                    }
                                    i++;
                                }
                                drShwe.Close();
                            }
                        }
                        // The per-event score columns are copied untrimmed, unlike the raw
                        // measures above.
                        string strsrun = "";
                        if (!string.IsNullOrEmpty(dr["srun"].ToString()))
                        {
                            strsrun = dr["srun"].ToString();
                        }
                        string strssh = "";
                        if (!string.IsNullOrEmpty(dr["ssh"].ToString()))
                        {
                            strssh = dr["ssh"].ToString();
                        }
                        string strsjump = "";
                        if (!string.IsNullOrEmpty(dr["sjump"].ToString()))
                        {
                            strsjump = dr["sjump"].ToString();
                        }
                        string strssoftball = "";
                        if (!string.IsNullOrEmpty(dr["ssoftball"].ToString()))
                        {
                            strssoftball = dr["ssoftball"].ToString();
                        }
                        string strsdjump = "";
                        if (!string.IsNullOrEmpty(dr["sdjump"].ToString()))
                        {
                            strsdjump = dr["sdjump"].ToString();
                        }
                        string strsbalancebeam = "";
                        if (!string.IsNullOrEmpty(dr["sbalancebeam"].ToString()))
                        {
                            strsbalancebeam = dr["sbalancebeam"].ToString();
                        }
                        string strscirclejump = "";
                        if (!string.IsNullOrEmpty(dr["scirclejump"].ToString()))
                        {
                            strscirclejump = dr["scirclejump"].ToString();
                        }
                        // isfinish is "1" only when height, weight and all seven event results are
                        // present.
                        if (strheight == "" || strweight == "" || strrun == "" || strsh == "" || strjump == "" || strsoftball == "" || strdjump == "" || strbalancebeam == "" || strcirclejump == "")
                        {
                            strtype = "0";
                        }
                        else
                        {
                            strtype = "1";
                        }
                        // A non-empty level overrides that result: 未测完 gives isfinish "0", and any
                        // other level gives "1".
                        string strlevel = "";
                        if (!string.IsNullOrEmpty(dr["level"].ToString()))
                        {
                            strlevel = dr["level"].ToString().Trim();
                            if (strlevel != "未测完")
                            {
                                strtype = "1";
                            }
                            else
                            {
                                strtype = "0";
                            }
                            // Level text is converted to a code: 优秀级 gives 1, 良好级 gives 2, 及格级
                            // gives 3, and anything else, including 未测完, gives 4. An empty column
                            // stays "".
                            if (strlevel == "优秀级")
                            {
                                strlevel = "1";
                            }
                            else if (strlevel == "良好级")
                            {
                                strlevel = "2";
                            }
                            else if (strlevel == "及格级")
                            {
                                strlevel = "3";
                            }
                            else
                            {
                                strlevel = "4";
                            }
                        }
                        string strscore = "";
                        if (!string.IsNullOrEmpty(dr["score"].ToString()))
                        {
                            strscore = dr["score"].ToString().Trim();
                        }
                        string strrday = "";
                        if (!string.IsNullOrEmpty(dr["rday"].ToString()))
                        {
                            strrday = dr["rday"].ToString().Trim();
                        }
                        // A non-empty record date is normalised to yyyy-MM-dd; an empty one stays
                        // empty.
                        strrday = (strrday == "") ? "" : Convert.ToDateTime(strrday).ToString("yyyy-MM-dd");
                        string strante = "";
                        if (!string.IsNullOrEmpty(dr["ante"].ToString()))
                        {
                            strante = dr["ante"].ToString().Trim();
                        }
                        string strsante = "";
                        if (!string.IsNullOrEmpty(dr["sante"].ToString()))
                        {
                            strsante = dr["sante"].ToString().Trim();
                        }

                        string strfilenumber = "";
                        if (!string.IsNullOrEmpty(dr["no"].ToString()))
                        {
                            strfilenumber = dr["no"].ToString().Trim();
                        }

                        // The sheage column is exported under the attribute name sheight.
                        string strsheight = "";
                        if (!string.IsNullOrEmpty(dr["sheage"].ToString()))
                        {
                            strsheight = dr["sheage"].ToString().Trim();
                        }

                        string strlocation = "";
                        if (!string.IsNullOrEmpty(dr["location"].ToString()))
                        {
                            strlocation = dr["location"].ToString().Trim();
                        }

                        string strcomfat = "";
                        if (!string.IsNullOrEmpty(dr["comfat"].ToString()))
                        {
                            strcomfat = dr["comfat"].ToString().Trim();
                        }

                        // Names, remark, file number and location go through
                        // SecurityElement.Escape. The season code is sent as mdicaltype, the same
                        // attribute name the checkup section uses.
                        strTCData.Append("<item mainid=\"" + strMedicalid + "\"  stunum=\"" + strpid + "\" stuname=\"" + System.Security.SecurityElement.Escape(strpname) +
                                    "\" sex=\"" + strsex + "\" birthday=\"" + strbday + "\" stuage=\"" + intage + "\"  classesid=\"" + strbid +
                                    "\" classesname=\"" + System.Security.SecurityElement.Escape(strbname) + "\" height=\"" + strheight +
                                    "\" weight=\"" + strweight + "\" run=\"" + strrun + "\" sh=\"" + strsh +
                                    "\" jump=\"" + strjump + "\" softball=\"" + strsoftball + "\" djump=\"" + strdjump +
                                    "\" balancebeam=\"" + strbalancebeam + "\" circlejump=\"" + strcirclejump + "\" remark=\"" + System.Security.SecurityElement.Escape(strremark) +
                                    "\" hwscore=\"" + strhwscore + "\" srun=\"" + strsrun + "\" ssh=\"" + strssh + "\" sjump=\"" + strsjump +
                                    "\" ssoftball=\"" + strssoftball + "\" sdjump=\"" + strsdjump + "\" sbalancebeam=\"" + strsbalancebeam +
                                    "\" scirclejump=\"" + strscirclejump + "\" levels=\"" + strlevel + "\" score=\"" + strscore +
                                    "\" rday=\"" + strrday + "\" ante=\"" + strante + "\" sante=\"" + strsante + "\" filenumber=\"" + System.Security.SecurityElement.Escape(strfilenumber) +
                                    "\" sheight=\"" + strsheight + "\" location=\"" + System.Security.SecurityElement.Escape(strlocation) + "\" comfat=\"" + strcomfat + "\" mdicaltype=\"" + intphysicalType +
                                    "\" isfinish=\"" + strtype + "\"></item>");
                        // drShwe is opened only in the ek_hwscore fallback, so this close applies
                        // only to rows that took that path.
                        if (drShwe != null && !drShwe.IsClosed)
                        {
                            drShwe.Close();
                        }
                    }
                    // The batch summary item carries the title, DAY as checktime, the season type
                    // and the batch id, and is appended even when no rows matched.
                    strTCData.Append("</wx_bodytest><wx_bodytests><item typename=\"" + System.Security.SecurityElement.Escape(strtitle) + "\" checktime=\"" + strday + "\" mdicaltype=\"" + intphysicalType + "\" recordsid=\"" + strtcid + "\" ></item></wx_bodytests></phsicalcord>");

                }
                catch (System.Exception)
                {
                    // An exception in this section also discards all output, including a checkup
                    // section already built successfully.
                    return "上传失败！";
                }
                finally
                {
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                    }
                    if (drShwe != null && !drShwe.IsClosed)
                    {
                        drShwe.Close();
                    }
                }
            }
            #endregion
            // If both sections were skipped, the record contains only the UserInfo element, and it
            // is still sent.
            strData.Append(strTJData.ToString() + strTCData + "</" + "record>");
            // The smskey and smsiv values come from a new Settings instance and are passed to
            // SendMsg with the payload.
            Alritia.Sylenex.Properties.Settings s = new Alritia.Sylenex.Properties.Settings();
            string smskey = s.smskey;
            string smsiv = s.smsiv;

            // The reply decides the result: "-1" or "-2" triggers the local archive, "1" means
            // success, and anything else is reported as a username or password error.
            string strDataReturn = AneSMS.SendMsg("sbData", "", strData.ToString(), strUrl, smskey, smsiv);
            if (strDataReturn == "-1" || strDataReturn == "-2")
            {
                // The previous wxpt.zip and wxpt folder are removed first, so the new archive
                // holds only this export.
                string strfilePath = Application.StartupPath + "\\Data\\temp\\wxpt.zip";
                if (File.Exists(strfilePath))
                {
                    File.Delete(strfilePath);
                }
                string strfolderPath = Application.StartupPath + "\\Data\\temp\\wxpt";
                if (Directory.Exists(strfolderPath))
                {
                    Directory.Delete(strfolderPath, true);
                }
                // Each non-empty section is written under its own root name. The UserInfo
                // credentials are not part of either section, so they are not written to these
                // files.
                if (strTJData.ToString() != "")
                {
                    createfyeqxml(strfolderPath, strTJData.ToString(), "medicalrecord");
                }
                if (strTCData.ToString() != "")
                {
                    createfyeqxml(strfolderPath, strTCData.ToString(), "phsicalcord");
                }
                // The folder is passed to Zip.ZipFile with the wxpt.zip path and then deleted, so
                // only the archive remains. The caller receives "0".
                Zip.ZipFile(strfolderPath, strfilePath);
                Directory.Delete(strfolderPath, true);
                strReturn = "0";
            }
            else if (strDataReturn == "1")
            {
                strReturn = "上传成功";

            }
            else
            {
                // Any reply other than "-1", "-2" or "1" falls through to this message.
                strReturn = "用户名或密码错误";
            }
            return strReturn;
        }

    }
}
