/*
 * Builds a zip of child health records in one of three modes chosen by `no`. Mode "1" turns
 * MedicalRecord check-up rows into child-check and dental XML. Mode "2" turns PhysicalRecord
 * fitness-test rows into monitor XML. Any other value writes only the child archive. Row XML goes
 * through createfyeqxml into subfolders of Data\temp\fyeq\<org id>_<timestamp>\child, then
 * createfydaxml adds the archive, Zip.ZipFile packs the temp folder and the user picks where the
 * zip is copied. The returned code tells the caller what happened: "1" saved, "" cancelled, "0"
 * copy failed, "2" archive failed, "3" or "4" check or dental step failed, "5" fitness step
 * failed.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Drawing.Imaging;
using System.Net.Mail;
using System.Security;
using Microsoft.Win32;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        //导出预约数据
        public static string exportfyeqDialog(string no, string strCaoZuoJGid, string strCaoZuoJG, string strMedicalid, string strPhysicalid,string strdeftjdoctor)
        {
            // rs carries the result code back to the caller and stays empty until a branch or the
            // save step sets it.
            string rs = "";
            // The operator organisation id becomes the prefix of both the zip name and the
            // per-export folder under fyeq.
            string rndStr = strCaoZuoJGid;
            string code = "_";
            // The file and folder name is the org id, an underscore, then the time as
            // yyyyMMddHHmmss, where HH is the 24-hour clock hour.
            string str = rndStr + code + DateTime.Now.ToString("yyyyMMddHHmmss");
            // The dialog is set up here but only shown after the zip has been built, so the slow
            // XML work runs before the user is asked anything.
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // Every value of no produces the same name, the timestamped string plus ".zip"; with
            // org id "A1" that is "A1_" followed by fourteen digits and ".zip".
            string str2 = no == "1" ? (str + ".zip") : (no == "2" ? (str + ".zip") : (str + ".zip"));
            saveFileDialog1.FileName = str2;
            saveFileDialog1.Filter = "Zip (*.zip)|*.zip";
            // The title is picked by mode: "1" health-check data, "2" fitness-test data, anything
            // else child archive data.
            saveFileDialog1.Title = no == "1" ? "导出体检数据" : (no == "2" ? "导出体质测试数据" : "导出儿童档案数据");
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.AddExtension = true;
            // Despite its name, targetDirectory is the path of the zip file itself, placed beside
            // the source folder rather than inside it, so it is not part of what gets packed.
            string targetDirectory = System.Windows.Forms.Application.StartupPath + "\\Data\\temp\\fyeq.zip";
            string sourceDirectory = System.Windows.Forms.Application.StartupPath + "\\Data\\temp\\fyeq";
            // A recursive delete clears any earlier export's folder first, so the zip holds only
            // files written by this call.
            if (Directory.Exists(sourceDirectory))
            {
                Directory.Delete(sourceDirectory, true);
            }
            string xmlpatch = "";
            // The Class XML document is loaded into the DomDataBase cache only when the cache has
            // no entry for it yet.
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }

            // All three modes write beneath this child folder, each table in its own subfolder
            // such as childCheck, chPreventcavities, pfMonitor or childArchive.
            xmlpatch = System.Windows.Forms.Application.StartupPath + "\\Data\\temp\\fyeq\\" + str + "\\child";
            // Mode "1": health-check export, two XML documents per qualifying MedicalRecord row.
            if (no == "1")
            {
                // field and field1 are the subfolder names for the check table and the dental
                // table respectively.
                string field = "childCheck";
                string field1 = "chPreventcavities";
                // reg_date carries the export day in yyyy-MM-dd, not the day of the check, which
                // comes from rDay.
                string systemTime = DateTime.Now.ToString("yyyy-MM-dd");
                string tiSB = "pid,BNAME,PNAME,SEX,BDAY,AGE,rDay,bid,HEIGHT,WEIGHT,AGEHE,AGEWE,HEWE,HEST,CHL,LEYE,REYE,LUNG,HEART,LIVER,SPLEEN,LIS,HEMATIN,CAR1,CAR2,CAR3,CAR,REHEMATIN,FAT,MALNU,RICKETS,TW,BTT,WFAT";
                // Single quotes in the medical id are doubled so the SQL literal stays closed, and
                // a null id becomes an empty string. Rows with zero height or weight are excluded,
                // so the BMI division below never has a zero divisor.
                string subStr = "select " + tiSB + " from MedicalRecord where Medicalid='" + (strMedicalid ?? "").Replace("'", "''") + "' and HEIGHT<>0 and WEIGHT<>0";
                OleDbDataReader reader = null;
                string OleDbMsg = "";
                try
                {
                    // If the query yields a null reader the loop body never runs and the method
                    // moves straight on to the archive step.
                    reader = AccessSQL.ExecuteReader(subStr, out OleDbMsg);
                    // Each row is one child's check; both XML fragments are built and written
                    // before the next row is read.
                    while (reader != null && reader.Read())
                    {
                        string mResultString = "";//文档结果集
                        string mResultStringchd = "";//文档结果集
                        // AGE is text of the form years.months, e.g. "3.5", split into age_year
                        // and age_month further down.
                        string occAge = reader["AGE"].ToString();
                        // The grade text maps top to bottom onto codes: 上→1, 中上→2, 中→3, 中下→4, 下→5,
                        // and any other text, including empty, gives an empty code. The two lines
                        // after apply the same mapping to AGEHE and HEWE.
                        string AGEWEValue = reader["AGEWE"].ToString() == "上" ? "1" : (reader["AGEWE"].ToString() == "中上" ? "2" : (reader["AGEWE"].ToString() == "中" ? "3" : (reader["AGEWE"].ToString() == "中下" ? "4" : (reader["AGEWE"].ToString() == "下" ? "5" : ""))));
                        string AGEHEValue = reader["AGEHE"].ToString() == "上" ? "1" : (reader["AGEHE"].ToString() == "中上" ? "2" : (reader["AGEHE"].ToString() == "中" ? "3" : (reader["AGEHE"].ToString() == "中下" ? "4" : (reader["AGEHE"].ToString() == "下" ? "5" : ""))));
                        string HEWEValue = reader["HEWE"].ToString() == "上" ? "1" : (reader["HEWE"].ToString() == "中上" ? "2" : (reader["HEWE"].ToString() == "中" ? "3" : (reader["HEWE"].ToString() == "中下" ? "4" : (reader["HEWE"].ToString() == "下" ? "5" : ""))));

                        // double.Parse throws on non-numeric text; the outer catch then turns that
                        // into result "3".
                        double height = double.Parse(reader["HEIGHT"].ToString());
                        double weight = double.Parse(reader["WEIGHT"].ToString());

                        //身体肥胖度(WHO相对体重=实测体重/平均体重*100%(适用于小于6岁的儿童和青少年))
                        if (DomDataBase.instance().domDB["MedicalStandard"] == null)
                        {
                            // The MedicalStandard reference document is loaded into the cache only
                            // once, on the first row that finds it missing.
                            ReloadXml("MedicalStandard", 0);
                        }
                        // HEST "1" selects the lying-length reference rows (LIE); any other value
                        // selects standing height (STAND).
                        string hestStyle = reader["HEST"].ToString() == "1" ? "LIE" : "STAND";//身长测试类型
                        XmlDocument SexDom = (XmlDocument)DomDataBase.instance().domDB["MedicalStandard"];
                        // The XPath finds the reference row for this sex whose ID equals the
                        // height numerically and whose STYLE matches. A height with no exact row,
                        // e.g. 105.3 when only whole and half centimetres exist, gives null and
                        // leaves obesity_value empty.
                        XmlNode nHE = SexDom.SelectSingleNode("//FK/HEST/SEX[@ID='" + reader["SEX"].ToString() + "']/HE[@ID=" + height + " and @STYLE='" + hestStyle + "']");
                        string sd = "";
                        string body_obesity = "";
                        if (nHE != null)
                        {
                            // The SD attribute of the matched row serves as the reference weight
                            // in the relative-weight formula below.
                            sd = nHE.Attributes["SD"].Value;
                            double dob_sd = Function.DoubleParse(sd);
                            // Only a positive reference weight is used, which avoids a division by
                            // zero; otherwise body_obesity stays empty.
                            if (dob_sd > 0)
                            {
                                // Example: weight 22 and reference 20 give (22 / 20 − 1) × 100 =
                                // "10.00%"; a lighter child gives a negative percentage.
                                body_obesity = (((weight / dob_sd) - 1) * 100).ToString("F2") + "%";//WHO体重=（实测体重/平均体重-1）×100%
                            }
                        }
                        // Weight in kg over height in metres squared, scaled by 1000. Example: 20
                        // kg at 110 cm gives 20 / 1.21 × 1000 ≈ 16528.9, written as 16529 after
                        // rounding.
                        double bmi = weight / ((height / 100) * (height / 100)) * 1000;
                        string malnutrition_status = "";
                        string malnutrition_degree = "";
                        string mALNUValue = reader["MALNU"].ToString();
                        // Any non-empty MALNU other than 正常 marks malnutrition. An unrecognised
                        // label still sets status "1" but leaves the degree empty.
                        if (mALNUValue != "" && mALNUValue != "正常")
                        {
                            malnutrition_status = "1";
                            malnutrition_degree = mALNUValue == "低体重" ? "1" : (mALNUValue == "消瘦" ? "2" : (mALNUValue == "发育迟缓" ? "3" : (mALNUValue == "严重慢性营养不良" ? "4" : "")));
                        }
                        else
                        {
                            malnutrition_status = "";
                            malnutrition_degree = "";
                        }
                        string detail_type = "";
                        string check_age_type = "";

                        // For "3.5" the year part is 3 and the month part 5. An AGE with no dot
                        // makes the [1] index throw, and the catch returns "3".
                        int age_year = System.Convert.ToInt32(occAge.Split('.')[0]);
                        int age_month = System.Convert.ToInt32(occAge.Split('.')[1]);
                        int month_count = Function.getAgeMonth(reader["AGE"].ToString());
                        // The three branches split by age in years. detail_type is "1" under one
                        // year, "2" for one and two years, "3" from three years on, and
                        // check_age_type picks the visit slot within that band.
                        if (age_year < 1)
                        {
                            // Under one year: months 2–3→"1", 5–6→"2", 8–9→"3", 11–12→"4"; any
                            // other month, e.g. "0.7", falls to "5".
                            check_age_type = (age_month >= 2 && age_month <= 3) ? "1" : ((age_month >= 5 && age_month <= 6) ? "2" : ((age_month >= 8 && age_month <= 9) ? "3" : ((age_month >= 11 && age_month <= 12) ? "4" : "5")));
                            detail_type = "1";
                        }
                        else if (age_year < 3)
                        {
                            // One to two years: 1 year over 6 months→"6", 2 years up to 6
                            // months→"7", 2 years 7–9 months→"8", 2 years 11 months or more→"9";
                            // others, e.g. "1.4", give "5".
                            check_age_type = (age_year == 1 && age_month > 6) ? "6" : ((age_year == 2 && age_month <= 6) ? "7" : ((age_year == 2 && age_month > 6 && age_month < 10) ? "8" : ((age_year == 2 && age_month > 10) ? "9" : "5")));
                            detail_type = "2";
                        }
                        else
                        {
                            // From three years: year 3, 4, 5 or 6 with any months give "11" to
                            // "14" in turn. A whole-year age like "4.0", or seven years and older,
                            // gives "5".
                            check_age_type = (age_year == 3 && age_month > 0) ? "11" : ((age_year == 4 && age_month > 0) ? "12" : ((age_year == 5 && age_month > 0) ? "13" : ((age_year == 6 && age_month > 0) ? "14" : "5")));
                            detail_type = "3";
                        }
                        string anemia = "";
                        string anemia_degree = "";
                        string rEHEMATINValue = reader["REHEMATIN"].ToString();
                        // Tonsil grade: （-）→1, I→2, II→3, III→4, and any other value also 1.
                        string tonsil = reader["BTT"].ToString() == "（-）" ? "1" : (reader["BTT"].ToString() == "I" ? "2" : (reader["BTT"].ToString() == "II" ? "3" : (reader["BTT"].ToString() == "III" ? "4" : "1")));
                        // CHL "1" maps to 2 and every other value to 1.
                        string trachoma = reader["CHL"].ToString() == "1" ? "2" : "1";
                        // An empty LIS gives 99 and any other value 1. The result is written into
                        // hear_screen_status, while the ear_appearance_status element stays empty.
                        string ear_appearance_status = reader["LIS"].ToString() == "" ? "99" : "1";
                        // Anemia is flagged when REHEMATIN is non-empty and not （-）. The degree
                        // maps 轻度/中度/重度 to 1/2/3 and other text to empty.
                        if (rEHEMATINValue != "（-）" && rEHEMATINValue != "")
                        {
                            anemia = "1";
                            anemia_degree = rEHEMATINValue == "轻度" ? "1" : (rEHEMATINValue == "中度" ? "2" : (rEHEMATINValue == "重度" ? "3" : ""));
                        }
                        else
                        {
                            anemia = "";
                            anemia_degree = "";
                        }
                        string obesity_status = "";
                        string obesity_degree = "";
                        string obesity_distinguish = "";
                        // The query selects FAT while this reads "fat". OleDbDataReader resolves
                        // column names case-insensitively when no exact-case match exists, so the
                        // lookup still finds the column.
                        string fatValue = reader["fat"].ToString();
                        string WFATValue = reader["WFAT"].ToString();
                        // Any non-empty FAT other than 正常 marks obesity. The degree maps 超重→1,
                        // 轻度→2, 中度→3, 重度→4.
                        if (fatValue != "正常" && fatValue != "")
                        {
                            obesity_status = "1";
                            obesity_degree = fatValue == "超重" ? "1" : (fatValue == "轻度" ? "2" : (fatValue == "中度" ? "3" : (fatValue == "重度" ? "4" : "")));
                        }
                        else
                        {
                            obesity_status = "";
                            obesity_degree = "";
                        }
                        // WFAT separates overweight (超重→1) from obese (肥胖→2); any other non-normal
                        // text leaves the field empty.
                        if (WFATValue != "" && WFATValue != "正常")
                        {
                            obesity_distinguish = WFATValue == "超重" ? "1" : (WFATValue == "肥胖" ? "2" : "");
                        }
                        else
                        {
                            obesity_distinguish = "";
                        }
                        string assessment_health = "";
                        // assessment_health is "1" only when none of anemia, malnutrition or
                        // obesity was flagged, and empty otherwise.
                        if (anemia != "1" && malnutrition_status != "1" && obesity_status != "1")
                        {
                            assessment_health = "1";
                        }
                        //龋齿
                        string toohuion = "";
                        string caesValue = reader["CAR"].ToString();
                        // Without a CAR string all twenty tooth elements are still emitted, but
                        // empty, so the dental record keeps the same element set.
                        if (caesValue == "")
                        {
                            toohuion = "<tooth_lu1></tooth_lu1>" +
                            "<tooth_lu2></tooth_lu2>" +
                            "<tooth_lu3></tooth_lu3>" +
                            "<tooth_lu4></tooth_lu4>" +
                            "<tooth_lu5></tooth_lu5>" +
                            "<tooth_ld1></tooth_ld1>" +
                            "<tooth_ld2></tooth_ld2>" +
                            "<tooth_ld3></tooth_ld3>" +
                            "<tooth_ld4></tooth_ld4>" +
                            "<tooth_ld5></tooth_ld5>" +
                            "<tooth_ru1></tooth_ru1>" +
                             "<tooth_ru2></tooth_ru2>" +
                             "<tooth_ru3></tooth_ru3>" +
                             "<tooth_ru4></tooth_ru4>" +
                             "<tooth_ru5></tooth_ru5>" +
                             "<tooth_rd1></tooth_rd1>" +
                             "<tooth_rd2></tooth_rd2>" +
                             "<tooth_rd3></tooth_rd3>" +
                             "<tooth_rd4></tooth_rd4>" +
                             "<tooth_rd5></tooth_rd5>";
                        }
                        else
                        {
                            // CAR holds one character per tooth. Positions 0–4 are upper-left
                            // teeth 5 down to 1, 5–9 upper-right 1 to 5, 10–14 lower-left 5 down
                            // to 1, and 15 on lower-right from 1. Each character maps '0'→2, '2'
                            // or '3'→4, anything else→3. For example, "01" starts with tooth_lu5 =
                            // 2 and tooth_lu4 = 3.
                            for (int j = 0; j < caesValue.Length; j++)
                            {
                                if (j < 5)
                                {
                                    toohuion = toohuion + "<tooth_lu" + (5 - j) + ">" + (caesValue[j] == '0' ? '2' : ((caesValue[j] == '2' || caesValue[j] == '3') ? '4' : '3')) + "</tooth_lu" + (5 - j) + ">";
                                }
                                else if (j < 10)
                                {
                                    toohuion = toohuion + "<tooth_ru" + (j - 4) + ">" + (caesValue[j] == '0' ? '2' : ((caesValue[j] == '2' || caesValue[j] == '3') ? '4' : '3')) + "</tooth_ru" + (j - 4) + ">";
                                }
                                else if (j < 15)
                                {
                                    toohuion = toohuion + "<tooth_ld" + (15 - j) + ">" + (caesValue[j] == '0' ? '2' : ((caesValue[j] == '2' || caesValue[j] == '3') ? '4' : '3')) + "</tooth_ld" + (15 - j) + ">";
                                }
                                else
                                {
                                    toohuion = toohuion + "<tooth_rd" + (j - 14) + ">" + (caesValue[j] == '0' ? '2' : ((caesValue[j] == '2' || caesValue[j] == '3') ? '4' : '3')) + "</tooth_rd" + (j - 14) + ">";
                                }
                            }
                        }

                        //查体表数据
                        mResultString = "<ChCheckDetails>" +
                        "<local_uid>" + reader["pid"].ToString() + strCaoZuoJGid + strMedicalid + "</local_uid>" +
                        "<local_child_id>" + reader["pid"].ToString() + "</local_child_id>" +
                        "<check_type>2</check_type>" +
                        "<detail_type>" + detail_type + "</detail_type>" +
                        "<manage_type>1</manage_type>" +
                        "<reg_date>" + systemTime + "</reg_date>" +
                        "<name>" + SecurityElement.Escape(reader["pname"].ToString()) + "</name>" +
                        "<gender>" + (reader["SEX"].ToString() == "" ? "0" : (reader["SEX"].ToString() == "男" ? "1" : "2")) + "</gender>" +
                        "<gender_name>" + reader["SEX"].ToString() + "</gender_name>" +
                        "<birthday>" + reader["BDAY"].ToString() + "</birthday>" +
                        "<check_date>" + reader["rDay"].ToString() + "</check_date>" +
                        "<age_year>" + age_year + "</age_year>" +
                        "<age_month>" + age_month + "</age_month>" +
                        "<month_count>" + month_count + "</month_count>" +//0至6岁的月龄
                        "<check_age_type>" + check_age_type + "</check_age_type>" +
                        "<cost_type>1</cost_type>" +
                        "<screen_result></screen_result>" +
                        "<hearing_rescreening_status></hearing_rescreening_status>" +
                        "<weight>" + weight * 1000 + "</weight>" +
                        "<weight_value>" + weight + "</weight_value>" +
                        "<height_value>" + height + "</height_value>" +
                        "<weight_age_type>" + AGEWEValue + "</weight_age_type>" +
                        "<height>" + height * 1000 + "</height>" +
                        "<height_age_type>" + AGEHEValue + "</height_age_type>" +
                        "<weight_height_type>" + HEWEValue + "</weight_height_type>" +
                        "<obesity_value>" + body_obesity + "</obesity_value>" +
                        "<head_circum>" + reader["TW"].ToString() + "</head_circum>" +
                        "<bmi>" + Math.Round(bmi, 0).ToString() + "</bmi>" +
                        "<complexion></complexion>" +
                        "<tonsil>" + tonsil + "</tonsil>" +
                        "<trachoma>" + trachoma + "</trachoma>" +
                        "<visionLeft>" + (reader["LEYE"].ToString().Length == 1 ? Convert.ToString(reader["LEYE"].ToString()) + ".0" : Convert.ToString(reader["LEYE"])) + "</visionLeft>" +
                        "<visionRight>" + (reader["REYE"].ToString().Length == 1 ? Convert.ToString(reader["REYE"].ToString()) + ".0" : Convert.ToString(reader["REYE"])) + "</visionRight>" +
                        "<skin_status>1</skin_status>" +
                        "<skin></skin>" +
                        "<bregma_status></bregma_status>" +
                        "<bregma_length></bregma_length>" +
                        "<bregma_width></bregma_width>" +
                        "<heart_status>" + (reader["HEART"].ToString() == "（+）" ? "2" : "1") + "</heart_status>" +
                        "<heart_unusual_factor></heart_unusual_factor>" +
                        "<eye_appearance_status></eye_appearance_status>" +
                        "<eye_appearance></eye_appearance>" +
                        "<lungs_status>" + (reader["LUNG"].ToString() == "（+）" ? "2" : "1") + "</lungs_status>" +
                        "<lung></lung>" +
                        "<ear_appearance_status></ear_appearance_status>" +
                        "<ear_appearance></ear_appearance>" +
                        "<abdomen_status>1</abdomen_status>" +
                        "<abdomen></abdomen>" +
                        "<genitalia_anus_status></genitalia_anus_status>" +
                        "<liver_status>" + (reader["LIVER"].ToString() == "（+）" ? "2" : "1") + "</liver_status>" +
                        "<liver_status_other></liver_status_other>" +
                        "<spleen_status>" + (reader["SPLEEN"].ToString() == "（+）" ? "2" : "1") + "</spleen_status>" +
                        "<spleen_status_other></spleen_status_other>" +
                        "<genitalia_anus></genitalia_anus>" +
                        "<navel_status></navel_status>" +
                        "<navel></navel>" +
                        "<limbs_status>1</limbs_status>" +
                        "<limbs></limbs>" +
                        "<gait_status>1</gait_status>" +
                        "<gait></gait>" +
                        "<hear_screen_status>" + ear_appearance_status + "</hear_screen_status>" +
                        "<screening_method></screening_method>" +
                        "<oae></oae>" +
                        "<hearing_status_left></hearing_status_left>" +
                        "<hearing_status_right></hearing_status_right>" +
                        "<breast_feeding></breast_feeding>" +
                        "<mouth_status>1</mouth_status>" +
                        "<mouth></mouth>" +
                        "<tooth_number>20</tooth_number>" +
                        "<caries_number>" + reader["CAR1"].ToString() + "</caries_number>" +
                        "<correction_caries_number>" + reader["CAR2"].ToString() + "</correction_caries_number>" +
                        "<rickets_symptoms></rickets_symptoms>" +
                        "<rickets_signs></rickets_signs>" +
                        "<hemoglobin_value>" + reader["HEMATIN"].ToString() + "</hemoglobin_value>" +
                        "<hemoglobin_type>2</hemoglobin_type>" +
                        "<oxygen_saturation_status></oxygen_saturation_status>" +
                        "<oxygen_saturation_hand></oxygen_saturation_hand>" +
                        "<oxygen_saturation_foot></oxygen_saturation_foot>" +
                        "<physical_other></physical_other>" +
                        "<outdoor_activities></outdoor_activities>" +
                        "<vitaminD_number></vitaminD_number>" +
                        "<taking_iron></taking_iron>" +
                        "<growth_status></growth_status>" +
                        "<appetite></appetite>" +
                        "<disease_status>1</disease_status>" +
                        "<pneumonia_number></pneumonia_number>" +
                        "<diarrhea></diarrhea>" +
                        "<trauma_number></trauma_number>" +
                        "<disease_status_other></disease_status_other>" +
                        "<assessment_health>" + assessment_health + "</assessment_health>" +
                        "<anemia>" + anemia + "</anemia>" +
                        "<anemia_degree>" + anemia_degree + "</anemia_degree>" +
                        "<rickets_status></rickets_status>" +
                        "<rickets_degree></rickets_degree>" +
                        "<active_period></active_period>" +
                        "<malnutrition_status>" + malnutrition_status + "</malnutrition_status>" +
                        "<malnutrition_degree>" + malnutrition_degree + "</malnutrition_degree>" +
                        "<obesity_status>" + obesity_status + "</obesity_status>" +
                        "<obesity_degree>" + obesity_degree + "</obesity_degree>" +
                        "<obesity_distinguish>" + obesity_distinguish + "</obesity_distinguish>" +
                        "<assessment_other_content></assessment_other_content>" +
                        "<heart_screening_result></heart_screening_result>" +
                        "<heart_suspicious_note_type_name></heart_suspicious_note_type_name>" +
                        "<hip_screening_result></hip_screening_result>" +
                        "<hip_joint_suspicious_note_type_name></hip_joint_suspicious_note_type_name>" +
                        "<proposal_referral></proposal_referral>" +
                        "<referral_to></referral_to>" +
                        "<referral_reason></referral_reason>" +
                        "<guidance>1,2,3,4,5,6,7</guidance>" +
                        "<guidance_content></guidance_content>" +
                        "<next_check_date></next_check_date>" +
                        "<check_doctor>" + SecurityElement.Escape(strdeftjdoctor) + "</check_doctor>" +
                        "<check_org_id>" + strCaoZuoJGid + "</check_org_id>" +
                        "<check_org>" + SecurityElement.Escape(strCaoZuoJG) + "</check_org>" +
                        "<operator_org>" + SecurityElement.Escape(strCaoZuoJG) + "</operator_org>" +
                        "<operator_org_id>" + strCaoZuoJGid + "</operator_org_id>" +
                        "<check_entry_person></check_entry_person>" +
                        "</ChCheckDetails>";

                        //口腔专科
                        mResultStringchd = "<ChPreventcavities>" + //口腔专科 
                            "<local_uid>" + reader["pid"].ToString() + strCaoZuoJGid + strMedicalid + "</local_uid>" +
                            "<local_child_id>" + reader["pid"].ToString() + "</local_child_id>" +
                            "<child_name>" + SecurityElement.Escape(reader["pname"].ToString()) + "</child_name>" +
                            "<gender>" + (reader["SEX"].ToString() == "" ? "0" : (reader["SEX"].ToString() == "男" ? "1" : "2")) + "</gender>" +
                            "<birthday>" + reader["BDAY"].ToString() + "</birthday>" +
                            "<check_date>" + reader["rDay"].ToString() + "</check_date>" +
                            "<tooth_number>20</tooth_number>" +
                            "<caries_number>" + reader["CAR1"].ToString() + "</caries_number>" +
                            "<correction_caries_number>" + reader["CAR2"].ToString() + "</correction_caries_number>" +
                            "<examination_types></examination_types>" +
                            "<control_methods></control_methods>" +
                            "<op_doctor>" + SecurityElement.Escape(strdeftjdoctor) + "</op_doctor>" +
                            "<operator_org>" + SecurityElement.Escape(strCaoZuoJG) + "</operator_org>" +
                            "<operator_org_id>" + strCaoZuoJGid + "</operator_org_id>" +
                            "<date_created></date_created>" +
                            "<date_operated></date_operated >" +
                            toohuion +
                        "</ChPreventcavities>";

                        // Before this write the check XML is built from the row. local_uid joins
                        // pid, org id and medical id with no separator. Weight and height are
                        // written both raw and times 1000, and a one-character vision value such
                        // as "5" gets ".0" appended. A "0" from createfyeqxml stops the export
                        // with "3" before any zip is made, leaving the partial temp folder in
                        // place.
                        string childCheckResult = createfyeqxml(xmlpatch + "\\" + field, mResultString, reader["pid"].ToString());//儿童查体表
                        if (childCheckResult == "0")
                        {
                            rs = "3";
                            return rs;
                        }
                        // The dental fragment shares the same local_uid as the check record; a
                        // failed write returns "4" and stops the remaining rows.
                        string chPreventcavitiesResult = createfyeqxml(xmlpatch + "\\" + field1, mResultStringchd, reader["pid"].ToString());//口腔专科
                        if (chPreventcavitiesResult == "0")
                        {
                            rs = "4";
                            return rs;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading or building rows, including parse and index
                    // errors, yields "3"; the finally block still runs first.
                    rs = "3";
                    return rs;
                }
                finally
                {
                    // This closes the reader whether the loop finished, returned early on a failed
                    // write, or threw.
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
                // The child archive is written once, after every row; a "2" from createfydaxml is
                // passed straight back and nothing is zipped.
                string createfyeqChildArch = createfydaxml(xmlpatch + "\\childArchive", strCaoZuoJG, strCaoZuoJGid);
                if (createfyeqChildArch == "2")
                {
                    return "2";
                }
            }
            else if (no == "2")
            {
                // Mode "2": fitness-test export. LEVEL is wrapped in square brackets so the Access
                // SQL parser treats it as a column name.
                string bdatatypesql = "pid,BNAME,PNAME,SEX,BDAY,AGE,rDay,bid,HEIGHT,WEIGHT,SHEAGE,SHEWE,RUN,SRUN,JUMP,SJUMP,SOFTBALL,SSOFTBALL,DJUMP,SDJUMP,ANTE,SANTE,BALANCEBEAM,SBALANCEBEAM,SCORE,[LEVEL]";
                // The physical id gets the same quote doubling and null handling as the medical id
                // in mode "1", and rows without height or weight are again excluded.
                string subStr = "select " + bdatatypesql + " from PhysicalRecord where Physicalid='" + (strPhysicalid ?? "").Replace("'", "''") + "'  and HEIGHT<>0 and WEIGHT<>0";

                OleDbDataReader reader = null;
                string OleDbMsg = "";
                try
                {
                    reader = AccessSQL.ExecuteReader(subStr, out OleDbMsg);
                    while (reader != null && reader.Read())
                    {
                        string mResultString = "";//文档结果集
                        // Age here is recomputed from birthday and test date rather than read from
                        // the AGE column. The result uses the same years.months form, split on the
                        // dot just below.
                        string check_age = Function.GetAgeFromDate(reader["BDAY"].ToString(), reader["rDay"].ToString());
                        string agefyeqyear = check_age.Split('.')[0];
                        // int.Parse throws if the month part is missing or not numeric, and the
                        // catch then returns "5".
                        int agefyeqmonth = int.Parse(check_age.Split('.')[1]);
                        string score = reader["SCORE"].ToString();//总分
                        // 优秀级→优, 良好级→良, 及格级→合格; any other LEVEL, including empty, becomes 不合格.
                        string integratedJudgment = reader["LEVEL"].ToString() == "优秀级" ? "优" : (reader["LEVEL"].ToString() == "良好级" ? "良" : (reader["LEVEL"].ToString() == "及格级" ? "合格" : "不合格"));//级别1

                        string[] levels = null;
                        string[] evaluates = null;
                        if (DomDataBase.instance().domDB["PhysicalStandard"] == null)
                        {
                            // PhysicalStandard is cached on first use, the same way
                            // MedicalStandard is in mode "1".
                            ReloadXml("PhysicalStandard", 0);
                        }
                        XmlDocument SexDom = (XmlDocument)DomDataBase.instance().domDB["PhysicalStandard"];
                        // The raw HEIGHT text is spliced into the XPath, so the node is found only
                        // for an exact numeric match within the child's sex.
                        XmlNode nHE = SexDom.SelectSingleNode("//FK/HEST/SEX[@ID='" + reader["SEX"].ToString() + "']/HE[@ID=" + reader["HEIGHT"].ToString() + "]");
                        levels = GetLevels(nHE);
                        evaluates = GetEvaluates(((XmlDocument)DomDataBase.instance().domDB["PhysicalStandard"]).SelectSingleNode("//FK/HEST"));
                        // Weight is graded by SetEvaluation2 against the limits taken from that
                        // height row and the labels read from the HEST node.
                        string weight_for_age = SetEvaluation2(reader["WEIGHT"].ToString(), levels, evaluates);

                        //檢測表數據
                         mResultString = "<PFMonitor>" +
                        "<local_child_id>" + reader["pid"].ToString() + "</local_child_id>" +//原始卡号
                        "<local_uid>" + reader["pid"].ToString() + strCaoZuoJGid + strPhysicalid + "</local_uid>" +
                        "<name>" + SecurityElement.Escape(reader["PNAME"].ToString()) + "</name>" +//姓名
                        "<gender>" + (reader["SEX"].ToString() == "" ? "0" : (reader["SEX"].ToString() == "男" ? "1" : "2")) + "</gender>" +//性别
                        "<birthday>" + reader["BDAY"].ToString() + "</birthday>" +//生日
                        "<date_monitor>" + reader["rDay"].ToString() + "</date_monitor>" +//监测日期
                        "<age_year>" + agefyeqyear + "</age_year>" +//年龄
                        "<age_month>" + agefyeqmonth + "</age_month>" +//年龄月
                        "<height>" + reader["HEIGHT"].ToString() + "</height>" +//身高
                        "<height_for_age>" + reader["SHEAGE"].ToString() + "</height_for_age>" +//身高年龄评价结果
                        "<height_ehr></height_ehr>" +//同期参考身高百分位，仅开户专属者允许上传至省管理平台
                        "<weight>" + reader["WEIGHT"].ToString() + "</weight>" +//体重
                        "<weight_for_age>" + weight_for_age + "</weight_for_age>" +//体重年龄评价结果
                        "<weight_ehr></weight_ehr>" +//同期参考体重百分位，仅开户专属者允许上传至省管理平台
                        "<shuttle_run>" + reader["RUN"].ToString() + "</shuttle_run>" +//50米*8往返跑成绩
                        "<shuttle_run_score>" + reader["SRUN"].ToString() + "</shuttle_run_score>" +//分数
                        "<standin_jump>" + reader["JUMP"].ToString() + "</standin_jump>" +//立定跳远
                        "<standin_jump_score>" + reader["SJUMP"].ToString() + "</standin_jump_score>" +//分数
                        "<throwing_tennis>" + reader["SOFTBALL"].ToString() + "</throwing_tennis>" +//掷垒球成绩
                        "<throwing_tennis_score>" + reader["SSOFTBALL"].ToString() + "</throwing_tennis_score>" +//分数
                        "<feet_dance>" + reader["DJUMP"].ToString() + "</feet_dance>" +//双脚跳
                        "<feet_dance_score>" + reader["SDJUMP"].ToString() + "</feet_dance_score>" +//分数
                        "<sit_reach>" + reader["ANTE"].ToString() + "</sit_reach>" +//坐位体前屈
                        "<sit_reach_score>" + reader["SANTE"].ToString() + "</sit_reach_score>" +//分数
                        "<walk_balance_beam>" + reader["BALANCEBEAM"].ToString() + "</walk_balance_beam>" +//走平衡木
                        "<walk_balance_beam_score>" + reader["SBALANCEBEAM"].ToString() + "</walk_balance_beam_score>" +//分数
                        "<overall_score>" + score + "</overall_score>" +//总分
                        "<overall_level>" + integratedJudgment + "</overall_level>" +//级别
                        "<operator_org_id>" + strCaoZuoJGid + "</operator_org_id>" +
                        "<operator_org>" + SecurityElement.Escape(strCaoZuoJG) + "</operator_org>" +
                        "<check_org_id>" + strCaoZuoJGid + "</check_org_id>" +
                        "<check_org>" + SecurityElement.Escape(strCaoZuoJG) + "</check_org>" +
                        "<org_id>" + strCaoZuoJGid + "</org_id>" +
                        "<class_name>" + SecurityElement.Escape(reader["BNAME"].ToString()) + "</class_name>" +
                        "</PFMonitor>";

                        // One pfMonitor file is written per row, keyed by pid; a "0" result stops
                        // the export with code "5".
                        string resultPFMonitor = createfyeqxml(xmlpatch + "\\pfMonitor", mResultString, reader["pid"].ToString());//监测表

                        if (resultPFMonitor == "0")
                        {
                            rs = "5";
                            return rs;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception in the fitness loop, such as a malformed height in the XPath
                    // or an age parse failure, returns "5".
                    rs = "5";
                    return rs;
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
                // As in mode "1", the archive follows the rows and its failure code "2" ends the
                // call before zipping.
                string createfyeqChildArch = createfydaxml(xmlpatch + "\\childArchive", strCaoZuoJG, strCaoZuoJGid);
                if (createfyeqChildArch == "2")
                {
                    return "2";
                }
            }
            else
            {
                // For any other mode value only the child archive is produced, with no per-row
                // tables.
                string createfyeqChildArch = createfydaxml(xmlpatch + "\\childArchive", strCaoZuoJG, strCaoZuoJGid);
                if (createfyeqChildArch == "2")
                {
                    return "2";
                }
            }
            // The whole fyeq folder, holding this export's timestamped subfolder, is packed into
            // the zip at targetDirectory.
            Zip.ZipFile(sourceDirectory, targetDirectory);
            // The modal dialog blocks until the user chooses a path or cancels.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Overwrite is on, so an existing file at the chosen path is replaced. The
                    // temporary zip is deleted only after the copy succeeds.
                    File.Copy(targetDirectory, saveFileDialog1.FileName, true);
                    if (File.Exists(targetDirectory))
                    {
                        File.Delete(targetDirectory);
                    }
                    rs = "1";
                    return rs;
                }
                catch (Exception)
                {
                    // A failed copy or delete sets "0" and falls through to the final return.
                    rs = "0";
                }
            }
            else
            {
                // A cancelled dialog returns an empty string and leaves the built zip where it is.
                return rs = "";
            }

            // This line is reached only after the copy step threw, so it returns "0".
            return rs;
        }
    }
}
