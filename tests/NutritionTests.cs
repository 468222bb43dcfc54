/*
 * Checks nutrient settings, the food library export, meal counts, food lookup and the week menu
 * with its analysis. Tests write the shiwu, crowd, Class and other documents directly, then drive
 * the program through PassRuleParams. Several tests restore what they change (the VC flag, the
 * crowd MARK attribute, the conflict list), because the documents are shared by all tests in the
 * collection. The week menu test builds on its own steps in order: creating the week, adding a
 * food, reading sums, saving, planning purchases, then swapping a dish.
 */
using System.Linq;
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Nutrient settings, the food and dish library, menus and their nutrition analysis.
    /// </summary>
    [Collection("program")]
    public class NutritionTests
    {
        private readonly ProgramFixture program;
        public NutritionTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Single() fails unless the call sent back exactly one script.
        /// </summary>
        private static string Call(string call) { return ProgramFixture.PassRuleParams(call).Single(); }

        [Fact]
        public void NutrientsShownAndTheirStandardsAreSaved()
        {
            // Nutrient entries are code and flag pairs. VC is set to 0 and CAL to 1.
            Assert.Equal("1", Call("saveNutrition$#$VC" + Sp.s4 + "0" + Sp.s6 + "CAL" + Sp.s4 + "1"));
            string list = Call("GetNutritionStr");
            // The list's last field is the flag just saved, 0 for VC.
            Assert.Contains("['维生素C','VC','毫克(mg)','','0']", list);
            Assert.Contains("['热量','CAL','千卡(kcal)','','1']", list);
            // A nutrient with flag 0 is left out of WeekPantry.arrNutritions, which the menu
            // analysis reads.
            Assert.DoesNotContain("VC", Alritia.Sylenex.js2cFunctions.WeekPantry.arrNutritions);
            // An unknown code such as XX makes the save return "0".
            Assert.Equal("0", Call("saveNutrition$#$XX" + Sp.s4 + "1"));

            // Standards are saved as code and value pairs: CAL 85 and ZN 65.
            Assert.Equal("1", Call("BtnSaveNutrition$#$CAL" + Sp.s1 + "85" + Sp.s2 + "ZN" + Sp.s1 + "65"));
            string standards = Call("getNutrition");
            Assert.StartsWith("[['CAL','热量',85,", standards);
            // PRO was not sent and keeps its value of 80.
            Assert.Contains("['PRO','蛋白质',80,", standards);
            Assert.Contains("['ZN','锌',65,", standards);
            // Only the first two entries of GetNutritionName's list are compared, CAL then PRO.
            Assert.Equal("'CAL','PRO'", string.Join(",", Call("GetNutritionName$#$2").Trim('[', ']').Split(',').Take(2)));
            // Turns VC back on, since later tests and the week analysis read the same setting.
            Call("saveNutrition$#$VC" + Sp.s4 + "1");
        }

        [Fact]
        public void FoodDishAndCrowdLibrariesAreExportedWithTheSchemes()
        {
            ProgramFixture.CloseNextDialog(); // the user cancels the save dialog; the pack stays in the backup folder
            // With the save dialog cancelled the call returns "0", but the pack it built is still
            // at backUpPath/User.db.
            Assert.Equal("0", Call("exportDate$#$7"));
            string unpacked = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-export");
            // The folder is emptied first so that the file list below shows only this export's
            // files.
            if (System.IO.Directory.Exists(unpacked)) System.IO.Directory.Delete(unpacked, true);
            Zip.UnzipFiles(DomDataBase.backUpPath + "User.db", unpacked, true);
            // Export 7 packs four files, compared by ordinal name order.
            Assert.Equal(new[] { "SchemeImport.xml", "caiyaoshipu.xml", "crowd.xml", "shiwucaipu.xml" }, System.IO.Directory.GetFiles(unpacked).Select(System.IO.Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));

            // the next export holds only the crowds, as they are now
            XmlElement crowds = (XmlElement)DomDataBase.instance().GetDom("crowd").SelectSingleNode("//FK");
            // A marker attribute, saved to the crowd file, shows whether the next export reads the
            // crowds as currently stored.
            crowds.SetAttribute("MARK", "changed");
            DomDataBase.instance().Save("crowd");
            try
            {
                ProgramFixture.CloseNextDialog();
                Call("exportDate$#$4");
            }
            finally
            {
                crowds.RemoveAttribute("MARK");
                DomDataBase.instance().Save("crowd");
            }
            System.IO.Directory.Delete(unpacked, true);
            Zip.UnzipFiles(DomDataBase.backUpPath + "User.db", unpacked, true);
            // Export 4 packs only the scheme and crowd files.
            Assert.Equal(new[] { "SchemeImport.xml", "crowd.xml" }, System.IO.Directory.GetFiles(unpacked).Select(System.IO.Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
            Assert.Contains("MARK=\"changed\"", System.IO.File.ReadAllText(System.IO.Path.Combine(unpacked, "crowd.xml")));
        }

        [Fact]
        public void MealCountsAreSavedAndTotalled()
        {
            // A single empty record Nm202603 is what the save below updates.
            DomDataBase.instance().GetDom("NumberOfMeal").SelectSingleNode("//FK").InnerXml = "<FO ID='Nm202603' NA='' NUM='' />";
            // Two rows of class, name, two counts and a flag: one for class Ub1 and a TOTAL row
            // flagged 1.
            string rows = string.Join(Sp.s2, string.Join(Sp.s3, "Ub1", "Suns", "20", "22", "0"), string.Join(Sp.s3, "TOTAL", "合计", "20", "22", "1"));
            // The head fields are record ID, name and 15, followed by the rows. A known ID returns
            // "1".
            Assert.Equal("1", Call("SaveNumberOfMeal$#$" + string.Join(Sp.s1, "Nm202603", "March", "15", rows)));
            // Reading back gives the same fields with an empty fourth field before the rows.
            Assert.Equal(string.Join(Sp.s1, "Nm202603", "March", "15", "", string.Join(Sp.s3, "Ub1", "Suns", "20", "22", "0") + Sp.s2 + string.Join(Sp.s3, "TOTAL", "合计", "20", "22", "1")), Call("GetNumberOfMeal$#$Nm202603"));
            string print = Call("PrintNumberOfMeal$#$Nm202603");
            // 43 is the TOTAL row's 20 + 22 + 1, and 15 is the head's third field.
            Assert.Contains("<tr><td>总人次数</td><td colspan='3' style='text-align:center;'>43</td></tr><tr><td>总人日数</td><td colspan='3' style='text-align:center;'>15</td></tr>", print);
            // An ID with no record returns "0", and nothing is saved.
            Assert.Equal("0", Call("SaveNumberOfMeal$#$" + string.Join(Sp.s1, "Nm209901", "x", "1", rows)));
        }

        [Fact]
        public void FoodNamesAreIndexedByTheirPinyinInitial()
        {
            // Each character maps to its pinyin initial in capitals, while a Latin letter comes
            // back unchanged as "a".
            Assert.Equal(new[] { "Z", "P", "D", "a" }, new[] { "张", "苹", "豆", "a" }.Select(c => Call("GetSpellHead$#$" + c)));
        }

        [Fact]
        public void FoodDetailsAreScaledToThePortionWeight()
        {
            ProgramFixture.PassRuleParams("GetRootDomID$#$shiwu@#@FK@#@KI@#@FO@#@ID@#@NA"); // the food tree is loaded
            // 大米 has EP 100 and values per 100 g. 面条 has its own portion weight INWE 50 and an
            // empty PRO.
            DomDataBase.instance().GetDom("shiwu").SelectSingleNode("//FK").InnerXml = "<KI ID='Sk1' NA='谷类'>"
                + "<FO ID='Ss001' NA='大米' EP='100'><CAL>346</CAL><PRO>7.4</PRO></FO>"
                + "<FO ID='Ss002' NA='面条' INWE='50'><CAL>142</CAL><PRO></PRO></FO></KI>";
            string attrs = string.Join(Sp.s3, "ID", "NA", "EP"), elements = string.Join(Sp.s3, "CAL", "PRO");
            // With no INWE, the portion is 5 g: CAL 346 × 5 / 100 = 17.3 and PRO 7.4 × 5 / 100 =
            // 0.37, written with four decimals.
            Assert.Equal(string.Join(Sp.s4, "1", "Ss001", "大米", "5", "100", "17.3000", "0.3700"), Call("GetPantryDetails$#$shiwu@#@Ss001@#@@#@" + attrs + "@#@" + elements + "@#@0@#@@#@"));
            // a food weighed by its own portion (INWE) keeps its values; a missing EP counts as 100
            Assert.Equal(string.Join(Sp.s4, "1", "Ss002", "面条", "50", "100", "142.0000", "0"), Call("GetPantryDetails$#$shiwu@#@Ss002@#@@#@" + attrs + "@#@" + elements + "@#@0@#@@#@"));
        }

        [Fact]
        public void WeekMenuIsPlannedAndItsMealsAnalysed()
        {
            ProgramFixture.PassRuleParams("GetRootDomID$#$shiwu@#@FK@#@KI@#@FO@#@ID@#@NA");
            // One food, 大米, with CAL 346 and PRO 7.4 per 100 g. Its category CY and PR 3 appear
            // again in the purchase list.
            DomDataBase.instance().GetDom("shiwu").SelectSingleNode("//FK").InnerXml = "<KI ID='Sk1' NA='谷类'><FO ID='Ss001' NA='大米' EP='100' WE='100' CY='谷类(细粮)' PR='3'><CAL>346</CAL><PRO>7.4</PRO></FO></KI>";
            // Crowd Cr1 is for age 3 and has three meals. Both children below belong to it through
            // CID.
            DomDataBase.instance().GetDom("crowd").SelectSingleNode("//FK").InnerXml = "<FO ID='Cr1' NA='全园' TYPE='所有成员'><AG>3</AG><QU>0</QU><PR>1:1</PR><LS>否</LS><CH></CH><ME>早餐@午餐@晚餐</ME></FO>";
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' CID='Cr1' /><FO ID='c2' NA='Ann' SEX='女' BDAY='2022-05-01' CID='Cr1' /></KI>";
            // Cr1's file is reset to an empty FK before Cr1 and tempPantry1 are dropped from
            // DomDataBase. The week therefore starts from these contents.
            System.IO.File.WriteAllText(DomDataBase.file2 + "Cr1.xml", "<CF><FK ID='Cr1' /></CF>");
            DomDataBase.instance().DeleteDom("Cr1");
            DomDataBase.instance().DeleteDom("tempPantry1");
            // The head holds crowd, a flag, the week's first and last dates, and two further
            // fields.
            string head = string.Join(Sp.s1, "Cr1", "0", "2026-03-02", "2026-03-08", "1", "7");
            // The menus are given as 早餐,,午餐,,晚餐.
            ProgramFixture.PassRuleParams("CreatePantryDom$#$" + head + "@#@0@#@早餐,,午餐,,晚餐");
            XmlDocument week = DomDataBase.instance().GetDom("tempPantry1");
            Assert.Equal(7, week.SelectNodes("//FO/DAY").Count);
            // The meal IDs 1, 3 and 5 match the one-based positions of the names in the comma
            // list, the empty entries taking 2 and 4.
            Assert.Equal(new[] { "1", "3", "5" }, week.SelectNodes("//FO/DAY[@ID='2026-03-02']/ME/@ID").Cast<XmlNode>().Select(n => n.Value));

            // Adds 150 g of 大米 to meal 3 on 2026-03-03.
            ProgramFixture.PassRuleParams("UpdateTempDom$#$2026-03-03@#@1@#@@#@" + string.Join(Sp.s3, "3", "", "Ss001", "0", "1", "大米", "150") + "@#@2@#@0@#@");
            XmlNode tuesday = week.SelectSingleNode("//FO/DAY[@ID='2026-03-03']");
            // The food's CAL is scaled to the portion: 346 × 150 / 100 = 519.
            Assert.Equal("519.0000", tuesday.SelectSingleNode("ME[@ID='3']/F[@ID='Ss001']/MB/CAL").InnerText);
            // the day's sums and their share of the crowd's standard (1200 kcal, 30 g protein for three-year-olds)
            XmlNode sum = Alritia.Sylenex.DrawingDeal.SumDom.SelectSingleNode("//SUM[@DAY='2026-03-03']");
            // RATE is the share of the standard as a whole percentage: 519 / 1200 = 43.25, written
            // as 43.
            Assert.Equal(new[] { "519.00", "43" }, new[] { sum.SelectSingleNode("CAL").InnerText, sum.SelectSingleNode("CAL/@RATE").Value });
            // Protein works the same way: 7.4 × 1.5 = 11.10 g, and 11.1 / 30 = 37 %.
            Assert.Equal(new[] { "11.10", "37" }, new[] { sum.SelectSingleNode("PRO").InnerText, sum.SelectSingleNode("PRO/@RATE").Value });
            // the day's foods, meal by meal
            Assert.Equal(string.Join(Sp.s4, "3", "1", "Ss001", "大米", "150.00", "519.00") + Sp.s5, Call("GetDayFood$#$tempPantry1@#@2026-03-03@#@CAL@#@0"));
            // There is one outer entry per meal slot. Only the slots of the three created meals
            // hold seven day lists, and Tuesday in meal 3 holds the food.
            Assert.Equal("[[[],[],[],[],[],[],[]],[],[[],[['Ss001','大米','150',[['Ss001','大米','150']]]],[],[],[],[],[]],[],[[],[],[],[],[],[],[]],[]]", Call("GetWeekFood$#$"));
            // lunch holds all of the day's energy; without breakfast and supper the day counts 48 %
            Assert.Equal("午餐,519.00,2171.50,48.00,30～40", Call("BuildNutritionsByDay$#$2026-03-03@#@3"));
            // the day's intake against the crowd's standard (energy: 519 of 1200 kcal)
            Assert.Contains("<td class='tdLack'>519.00</td><td>1200.00</td><td>43.25</td>", Call("BuildNutritions$#$2026-03-03@#@@#@"));
            // lunch's foods ranked by energy, beside the system's dishes and foods
            ProgramFixture.PassRuleParams("CreateSortTree$#$CAL@#@2026-03-03@#@3");
            // The ranking compares the food's value per 100 g (346), not the 519 of the portion.
            Assert.Equal("346", DomDataBase.instance().GetDom("SortTree").SelectSingleNode("//KI[@ID='SttempPantry1']/FO[@ID='Ss001']/@COMPARE").Value);

            // the menu is stored in the pantry table and reads back
            ProgramFixture.PassRuleParams("SavePantryXml$#$Cr1@#@2026-03-02@2026-03-08@#@" + tuesday.OuterXml);
            // GetPantryNodeXml is run on the window thread and must return the saved day's XML
            // unchanged.
            Assert.Equal(tuesday.OuterXml, ProgramFixture.OnWindow(() => Alritia.Sylenex.js2cFunctions.GetPantryNodeXml("2026-03-02@2026-03-08", "Cr1")));

            // the canteen's purchase list for the month: the menu's foods for the planned number of children (in jin)
            DomDataBase.instance().GetDom("Pantryplan").SelectSingleNode("//FK").InnerXml = "<FO ID='Pp2026-03' CID='Cr1' Num='20' />";
            System.IO.File.WriteAllText(DomDataBase.file2 + "Cr1After.xml", "<CF><FK ID='Cr1After' /></CF>");
            DomDataBase.instance().DeleteDom("Cr1After");
            // 150 g for 20 children is 3000 g, which is 6.00 jin at 500 g to the jin.
            Assert.StartsWith("[['谷类(细粮)','Ss001','','大米','6.00',", Call("SetPantryManageDom$#$Cr1@#@2026-03@#@0"));
            XmlElement plan = (XmlElement)DomDataBase.instance().GetDom("Cr1After").SelectSingleNode("//F[@ID='Ss001']");
            // The plan element records the code D, the planned 6.00 and the food's PR 3 under the
            // month.
            Assert.Equal(new[] { "D", "6.00", "3" }, new[] { plan.GetAttribute("CODE"), ((XmlElement)plan.SelectSingleNode("FO[@ID='2026-03']")).GetAttribute("PLAN"), ((XmlElement)plan.SelectSingleNode("FO[@ID='2026-03']")).GetAttribute("PR") });

            // a meal's raw foods are checked against the food-conflict list
            XmlNode conflicts = DomDataBase.instance().GetDom("FoodConquer").SelectSingleNode("//FK");
            // One conflict pair, rice and greens, with its reason.
            conflicts.InnerXml = "<FO NA1='rice' NA2='greens' RE='reason' />";
            XmlElement rice = (XmlElement)tuesday.SelectSingleNode("ME[@ID='3']/F/MB");
            rice.SetAttribute("RN", "rice");
            ((XmlElement)rice.ParentNode.AppendChild(rice.Clone())).SetAttribute("RN", "greens");
            Assert.EndsWith("<tr><td>rice</td><td>greens</td><td>reason</td></tr></div>", Call("BuildNutritions$#$2026-03-03@#@3@#@"));
            // The conflict list is emptied again so that later calls find no pair.
            conflicts.InnerXml = "";

            // a dish of the day is swapped in place for another food of the library
            DomDataBase.instance().GetDom("shiwu").SelectSingleNode("//KI").InnerXml += "<FO ID='Ss003' NA='小米' EP='100' WE='100' CY='谷类(细粮)' PR='3'><CAL>358</CAL></FO>";
            // The same call with 3 in the seventh argument replaces the meal's food instead of
            // adding one.
            ProgramFixture.PassRuleParams("UpdateTempDom$#$2026-03-03@#@1@#@@#@" + string.Join(Sp.s3, "3", "", "Ss003", "0", "1", "小米", "100") + "@#@3@#@0@#@");
            // After the swap meal 3 holds only the new food, Ss003.
            Assert.Equal(new[] { "Ss003" }, tuesday.SelectNodes("ME[@ID='3']/F/@ID").Cast<XmlNode>().Select(n => n.Value));
        }
    }
}
