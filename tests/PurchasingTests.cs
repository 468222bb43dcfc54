/*
 * Checks the purchasing jobs of CSRuleEx against the sbdata SQLite tables and the Access pantry
 * table. Most tests call a job directly or through ExRule, which passes arguments the way the rule
 * extension receives them. Each test clears and fills only the tables it reads, then checks single
 * values with SbdataValue. Menu files under Data/temp/zip1 and zip2 are written before the jobs
 * that read them. The shipped shiwu.xml is put back in a finally block.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Alritia.AppFrame;
using Alritia.WebFramework;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// 004's purchasing jobs (CSRuleEx) on Data/sbdata.db and the AccessData Pantry database.
    /// </summary>
    [Collection("program")]
    public class PurchasingTests
    {
        private readonly ProgramFixture program;
        public PurchasingTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Prepends an empty entry and "ExRule" to the arguments and passes a new, empty Hashtable,
        /// so the job name is always the first argument given here.
        /// </summary>
        private static string ExRule(params string[] args)
        {
            return RuleExtendProcess.instance().ruleExtendreqContent(new[] { "", "ExRule" }.Concat(args).ToArray(), new Hashtable());
        }

        [Fact]
        public void ShowSignsInTheStoredUser()
        {
            // Exactly one stored user, so the sign-in has only one row to read.
            TestData.Sbdata("delete from ehaipf_user", "insert into ehaipf_user(username, pwd, company, truename) values('kim', 'secret', 'Sunny', 'Kim Lee')");
            // UserID is cleared first so that the values checked below can only come from the show
            // handler just run.
            CSRuleEx.UserID = "";
            // OnShow runs on the window thread, as it does when the window is shown.
            ProgramFixture.OnWindow(() => { ShowProcess.instance().OnShow(); return 0; });
            Assert.Equal("kim", CSRuleEx.UserName);
            Assert.Equal("Sunny", CSRuleEx.SchoolName);
            // The upload settings take the same user name.
            Assert.Equal("kim", uploadInfo.instance().Username);
        }

        [Fact]
        public void RecipesOfOneWeekAndOfSeveralWeeksForThePage()
        {
            // Updefault.xml ties each week ID to its start and end dates. Day 1 of the first week
            // is 2026-03-02 and day 2 is 2026-03-03.
            File.WriteAllText(CSRuleEx.AppPath + "Data/temp/zip2/Updefault.xml",
                "<CF><FK><FO ID='2026-03-02@2026-03-03' SD='2026-03-02' ED='2026-03-03' IS='1' CNO='c1' /><FO ID='2026-03-09@2026-03-09' SD='2026-03-09' ED='2026-03-09' IS='1' CNO='c2' /></FK></CF>");
            TestData.Access("delete from pantry");
            string[][] weeks = {
                new[] { "2026-03-02@2026-03-03", "<FO><DAY ID='1'><ME ID='1'><F NA='Rice' C='100'><MB ID='f1' NA='rice' WE='50' /></F></ME></DAY><DAY ID='2'><ME ID='3'><F NA='Soup' C='80'><MB ID='f2' NA='egg' WE='20' /></F></ME></DAY></FO>" },
                new[] { "2026-03-09@2026-03-09", "<FO><DAY ID='1'><ME ID='1'><F NA='Noodles' C='90'><MB ID='f1' NA='rice' WE='40' /></F></ME></DAY></FO>" } };
            // the default crowd's week menus as the menu planning stores them in the user Access database
            foreach (string[] w in weeks) Alritia.Sylenex.js2cFunctions.InsertPantryXml("Updefault", w[0], w[1]);

            string week = ExRule("initrecope", "", "", "", "2026-03-02", "0");
            // Day IDs are turned into dates from the week's SD. Each meal lists its dishes with
            // their C value and the foods with their weights.
            Assert.Equal("[[\"2026-03-02\",[[\"1\",[[\"Rice\",\"100\",[[\"f1\",\"rice\",\"50\"]]]]]]],[\"2026-03-03\",[[\"3\",[[\"Soup\",\"80\",[[\"f2\",\"egg\",\"20\"]]]]]]]]", week);

            // Several weeks are passed comma-separated, and the menus of both come back.
            string twoWeeks = ExRule("initrecope", "", "", "", "2026-03-02,2026-03-09", "0");
            Assert.Contains("\"Rice\"", twoWeeks);
            Assert.Contains("\"Noodles\"", twoWeeks);

            // The day range of two weeks keeps only the days from 2026-03-03 to 2026-03-09.
            string range = ExRule("initreciptbyd2d", "DataProvider", "4", "", "2026-03-02|2026-03-09", "2026-03-03", "2026-03-09", "0");
            Assert.DoesNotContain("\"Rice\"", range);
            Assert.Contains("\"Soup\"", range);
            Assert.Contains("\"Noodles\"", range);
        }

        [Fact]
        public void StockInFromAnAcceptanceAndItsReversal()
        {
            // The acceptance 7 has two lines, f1 (10 at 2.5, total 25) and f2 (4 at 1, total 4),
            // and belongs to the stock-in note 5.
            TestData.Sbdata("delete from cg_kcb", "delete from cg_kcmx", "delete from cg_rkdmx", "delete from cg_ysinfo", "delete from cg_rkdzb", "delete from cg_ysdzinfo", "delete from cg_cgjhzb",
                "insert into cg_cgjhzb(id, cgswzl, ysswzl) values(1, 2, 0)",
                "insert into cg_ysdzinfo(id, isyswc) values(7, 0)",
                "insert into cg_rkdzb(id, rkdbh, ysdid) values(5, 'RK001', 7)",
                "insert into cg_ysinfo(ysdzbid, foodnum, foodname, splbid, cgdj, shsl, gysid, gysmc, yfkje, lxfs, unit, conversion, yscount, iscknow, stucount, teaccount) values(7, 'f1', 'rice', 1, 2.5, 10, 3, 'Farm', 25, '555', 'kg', 1, 10, 0, 0, 0)",
                "insert into cg_ysinfo(ysdzbid, foodnum, foodname, splbid, cgdj, shsl, gysid, gysmc, yfkje, lxfs, unit, conversion, yscount, iscknow, stucount, teaccount) values(7, 'f2', 'egg', 2, 1, 4, 3, 'Farm', 4, '555', 'kg', 1, 4, 0, 0, 0)");

            // YsRk stocks in acceptance 7 under note RK001 and returns "1".
            Assert.Equal("1", ExRule("YsRk", "", "", "", "7", "RK001", "5", "", "", "", "0", "", "0", "1", "1"));
            Assert.Equal("10", TestData.SbdataValue("select quantity from cg_kcb where foodnum = 'f1'"));
            Assert.Equal("4", TestData.SbdataValue("select quantity from cg_kcb where foodnum = 'f2'"));
            Assert.Equal("2", TestData.SbdataValue("select count(1) from cg_rkdmx where rkdzid = 5 and delflag = 0"));
            // The note's total is the sum of the lines' totals: 25 + 4 = 29.
            Assert.Equal("29", TestData.SbdataValue("select hjje from cg_rkdzb where id = 5"));
            // The acceptance is marked finished.
            Assert.Equal("1", TestData.SbdataValue("select isyswc from cg_ysdzinfo where id = 7"));

            // YsCh reverses acceptance 7.
            Assert.Equal("1", ExRule("YsCh", "", "DataProvider", "4", "7"));
            // The stock falls back by the accepted quantity, 10 − 10 = 0.
            Assert.Equal("0", TestData.SbdataValue("select quantity from cg_kcb where foodnum = 'f1'"));
            // The note's lines are flagged deleted rather than counted.
            Assert.Equal("0", TestData.SbdataValue("select count(1) from cg_rkdmx where rkdzid = 5 and delflag = 0"));
            Assert.Equal("1", TestData.SbdataValue("select isch from cg_rkdzb where id = 5"));
            // The acceptance line is no longer marked finished, and the note is marked reversed
            // (isch 1).
            Assert.Equal("0", TestData.SbdataValue("select isyswc from cg_ysinfo where foodnum = 'f1'"));
        }

        [Fact]
        public void FoodsOfTheUserFoodDocumentAreImported()
        {
            StringBuilder nutrients = new StringBuilder();
            // Twenty-four nutrient values, 1 to 24, in element order. The cal check below expects
            // the first of them.
            for (int i = 0; i < 24; i++) nutrients.Append("<N>" + (i + 1) + "</N>");
            // two kinds of the program's category list, whose purchase types ship in cg_zslx
            File.WriteAllText(CSRuleEx.AppPath + "Data/temp/zip2/shiwucaipu.xml",
                "<CF><FK><KI ID='k1' NA='Grains'><FO ID='u1' NA='Millet' RN='millet' AV='' PR='3' EP='' CY='谷类(杂粮)' IMG='' WA='10'>" + nutrients + "</FO>"
                + "<FO ID='u2' NA='Kale' RN='kale' AV='' PR='' EP='' CY='蔬菜类' IMG='' WA='90'>" + nutrients + "</FO></KI></FK></CF>");
            // the system foods go to ek_usefood
            string system = CSRuleEx.AppPath + "Data/temp/zip1/shiwu.xml", shipped = File.ReadAllText(system);
            File.WriteAllText(system, "<CF><FK><KI ID='Ks1' NA='Eggs'><FO ID='Ss9' NA='Egg' RN='egg' AV='' PR='' EP='' CY='蛋类' IMG='' WA='75'>" + nutrients + "</FO></KI></FK></CF>");
            TestData.Sbdata("delete from ek_food", "delete from ek_usefood");
            try
            {
                CSRuleEx.GetFoodData();
            }
            finally
            {
                // Restores the shipped food list even when the import throws.
                File.WriteAllText(system, shipped);
            }

            // A category of the user food file is stored as a tree row with treetype 1.
            Assert.Equal("Grains", TestData.SbdataValue("select foodname from ek_food where foodnum = 'k1' and treetype = 1"));
            // Both foods are stored under their category with the kind from CY and purchase type
            // 1.
            Assert.Equal("Millet 谷类(杂粮) 1,Kale 蔬菜类 1", TestData.SbdataValue("select group_concat(f) from (select foodname || ' ' || kindname || ' ' || cglx as f from ek_food where upid = 'k1' order by foodnum)"));
            // cal takes the first nutrient value, 1.
            Assert.Equal("1", TestData.SbdataValue("select cal from ek_food where foodnum = 'u1'"));
            // The system food goes to ek_usefood with purchase type 1.
            Assert.Equal("Egg 1", TestData.SbdataValue("select foodname || ' ' || cglx from ek_usefood where foodnum = 'Ss9'"));
        }

        [Fact]
        public void PlansAreConvertedToPurchaseOrdersWithTheirLines()
        {
            // Plan 7 has plan number JH1 and one line: 12 kg of rice, count 3, price 5, total 60.
            TestData.Sbdata("delete from cg_cgjhzb", "delete from cg_cgjhmxb", "delete from cg_foodcgd", "delete from cg_foodcgdmx",
                "insert into cg_cgjhzb(id, cgjhbh, cgdbh, yesjcq, jhzsl, lstzrs, xstzrs, yjzje, cgrq, cgyear, cgmonth, cgweeknum, cglx, cgweek, weekdata, cdzt) "
                + "values(7, 'JH1', 'CG1', 5, 12, 30, 2, 60, '2026-03-02', 2026, 3, 10, 2, 1, '03-02', 1)",
                "insert into cg_cgjhmxb(cgjhzbid, cgdate, foodnum, pm, cglx, gg, pjmr, jhsl, lscgsl, cgsl, unit, conversion, cgdj, count, yjje) "
                + "values(7, '2026-03-02', 'f1', 'rice', 2, 'bag', 1, 12, 0, 12, 'kg', 1, 5, 3, 60)");

            // dataChange turns plans into purchase orders.
            CSRuleEx.dataChange();

            // The order keeps the plan's ID 7 and takes JH1 as its number rather than the plan's
            // CG1.
            Assert.Equal("JH1", TestData.SbdataValue("select cgdbh from cg_foodcgd where id = 7"));
            // The line keeps the name, quantity 12 and count 3.
            Assert.Equal("rice 12 3", TestData.SbdataValue("select pm || ' ' || cgsl || ' ' || count from cg_foodcgdmx where cgdid = 7"));
        }

        [Fact]
        public void PurchasingDataIsEmptiedByTheReset()
        {
            // One row in each table, so the count below shows that the reset emptied both.
            TestData.Sbdata("insert into cg_kcb(foodnum, foodname) values('f9', 'salt')", "insert into cg_linker default values");
            Assert.Equal("1", ProgramFixture.PassRuleParams("cgsystemRestore").Single());
            Assert.Equal("0", TestData.SbdataValue("select (select count(*) from cg_kcb) + (select count(*) from cg_linker)"));
        }

        [Fact]
        public void MigrationStepsAreLoggedAndTheCategoryStepKeepsStockRows()
        {
            // The log holds 32 distinct migration steps before this test.
            Assert.Equal("32", TestData.SbdataValue("select count(distinct sqlid) from ehaipf_updatedatabaselog"));
            TestData.Sbdata("delete from cg_kcb", "delete from cg_zdylbwhb",
                "insert into cg_zdylbwhb(id, zslbmc) values(1, 'Cereal')",
                "insert into cg_kcb(foodnum, foodname, splbid, quantity, kczje) values('f1', 'rice', 1, 10, 25)",
                "delete from ehaipf_updatedatabaselog where sqlid = 'cg27'");

            CSRuleEx.updateDatabase();

            // The category name is filled in from cg_zdylbwhb through splbid 1.
            Assert.Equal("Cereal", TestData.SbdataValue("select zdylbmc from cg_kcb where foodnum = 'f1'"));
            Assert.Equal("rice", TestData.SbdataValue("select foodname from cg_kcb where foodnum = 'f1'"));
            // The step keeps the existing stock row's name and quantity.
            Assert.Equal("10", TestData.SbdataValue("select quantity from cg_kcb where foodnum = 'f1'"));
        }
    }
}
