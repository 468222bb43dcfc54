/*
 * Checks vaccination planning, the Excel export and import, and the register column settings. Each
 * test empties and refills the Access vaccine tables (Bacterin, ZhenCi, BacterinChild,
 * CurBacterin) and rewrites the Class document. Calls go through the window's PassRuleParams.
 * Results are read back both from the scripts the calls send and from CurBacterin directly.
 */
using System.Linq;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Shares the "program" collection, so these tests run against the same single window as the
    /// other test classes and never in parallel with them.
    /// </summary>
    [Collection("program")]
    public class ImmunisationTests
    {
        private readonly ProgramFixture program;
        public ImmunisationTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void PlannedVaccinationsAreSavedAndShownPerChild()
        {
            // One vaccine YiGan with two doses. YiGanM1 is due at birth (Age 0, DayNum 0). YiGanM2
            // is due at Age 0.01, with DayNum 28.
            TestData.Access("delete from Bacterin", "delete from ZhenCi", "delete from BacterinChild", "delete from CurBacterin",
                "insert into Bacterin(BCode, BName, sort) values('YiGan', '乙肝', 1)",
                "insert into ZhenCi(ID, Name) values(1, '第1针')", "insert into ZhenCi(ID, Name) values(2, '第2针')",
                "insert into BacterinChild(BcCode, BCode, Zhenci, Age, DayNum) values('YiGanM1', 'YiGan', 1, 0, 0)",
                "insert into BacterinChild(BcCode, BCode, Zhenci, Age, DayNum) values('YiGanM2', 'YiGan', 2, 0.01, 28)");
            // c1 was born in 2022 and c2 in 2025. c2 has no CurBacterin rows, so the grid must
            // work out its doses from the BacterinChild rules alone.
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' JDAY='2025-09-01' NO='1' /><FO ID='c2' NA='Ann' SEX='女' BDAY='2025-10-01' JDAY='2026-01-05' NO='2' /></KI>";
            // The dose codes, joined with Sp.s2 in the same order as the row's dose cells.
            string codes = "YiGanM1" + Sp.s2 + "YiGanM2";
            // The row carries class, child, name, sex, age, birth date, then one cell per dose: a
            // date for YiGanM1 and the word 已经接种 for YiGanM2.
            string row = string.Join(Sp.s3, "Ub1", "c1", "Tom", "男", "4.00", "2022-03-10", "2022-03-11", "已经接种");
            // The last argument passes the class name and ID; the call returns "1" when the row is
            // saved.
            Assert.Equal("1", ProgramFixture.PassRuleParams("savePlanImmunity$#$" + row + "@#@" + codes + "@#@Suns" + Sp.s3 + "Ub1").Single());
            // A date cell is stored as BTime for that dose.
            Assert.Equal("2022-03-11", TestData.AccessValue("select Format(BTime, 'yyyy-mm-dd') from CurBacterin where PID = 'c1' and BcCode = 'YiGanM1'"));
            // A dose given without a date is stored with state 2, unlike the dated dose.
            Assert.Equal("2", TestData.AccessValue("select state from CurBacterin where PID = 'c1' and BcCode = 'YiGanM2'"));
            Assert.Equal("Suns", TestData.AccessValue("select CName from CurBacterin where PID = 'c1' and BcCode = 'YiGanM2'"));

            // Each dose column is headed by the vaccine name, the dose name and the code in
            // brackets. The codes are repeated after #.
            Assert.Equal("班级@编号@姓名@档案号@性别@出生日期@民族@入学日期@入托类型@乙肝第1针[YiGanM1]@乙肝第2针[YiGanM2]#YiGanM1@YiGanM2", ProgramFixture.PassRuleParams("ImmHead").Single());
            ProgramFixture.PassRuleParams("GetRootDomID$#$Class@#@FK@#@KI@#@FO@#@ID@#@NA"); // the class tree is loaded
            // The arguments request class Ub1 on 2026-03-10, with the same code list as both the
            // shown and the full set.
            string grid = ProgramFixture.PassRuleParams("getPIHeadAndContent$#$0@#@-1@#@Ub1@#@2026-03-10@#@@#@" + codes + "@#@" + codes + "@#@0@#@9").Single();
            string[] parts = grid.Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
            // Ages are years.months on the reference date: c1 has 4 years 0 months (4.00) and c2
            // has 0 years 5 months (0.05). c2's doses, with no saved rows, show 应该接种.
            Assert.Equal("[['c1','Tom','男','4.00','2022-03-10','2022-03-11','已经接种'],['c2','Ann','女','0.05','2025-10-01','应该接种','应该接种']]", parts[0]);
            Assert.Equal(codes, parts[2]);
            // due dates: the first dose at birth, the second at its age (one month) once 28 days have passed
            Assert.Contains("id='txtDayc201' autovalue='2025-10-01'", parts[1]);
            // c2's second dose is due one month after birth, 2025-10-01 → 2025-11-01. By
            // 2026-03-10 more than 28 days have passed, so the field is filled.
            Assert.Contains("id='txtDayc211' autovalue='2025-11-01'", parts[1]);
            // the child's history shows each dose's own state, whatever the order of the set head
            string history = ProgramFixture.PassRuleParams("GetPersonImmHtml$#$c1@#@YiGanM2" + Sp.s3 + "YiGanM1").Single();
            Assert.Contains(">第1针</td><td style='width:105px' value='2022-03-11'", history);
            Assert.Contains(">第2针</td><td style='width:105px' value='已经接种'", history);

            // Tom leaves: his vaccinations belong to no class any more
            ProgramFixture.PassRuleParams("ResetMemberClass$#$2@#@0@#@c1@#@0");
            // After the reset no CurBacterin row of c1 keeps a class name; the rows themselves are
            // not deleted by the assertion's query.
            Assert.Equal("0", TestData.AccessValue("select count(*) from CurBacterin where PID = 'c1' and CName <> ''"));
        }

        [Fact]
        public void VaccinationsAreExportedToTheTemplateAndImported()
        {
            TestData.Access("delete from Bacterin", "delete from ZhenCi", "delete from BacterinChild", "delete from CurBacterin",
                "insert into Bacterin(BCode, BName, sort) values('YiGan', '乙肝', 1)", "insert into ZhenCi(ID, Name) values(1, '第1针')", "insert into ZhenCi(ID, Name) values(2, '第2针')",
                "insert into BacterinChild(BcCode, BCode, Zhenci, Age, DayNum) values('YiGanM1', 'YiGan', 1, 0, 0)", "insert into BacterinChild(BcCode, BCode, Zhenci, Age, DayNum) values('YiGanM2', 'YiGan', 2, 0.01, 28)",
                "insert into CurBacterin(PID, BcCode, CID, CName, BTime, state) values('c1', 'YiGanM1', 'Ub1', 'Suns', '2022-05-21', 1), ('c1', 'YiGanM2', 'Ub1', 'Suns', null, 0)");
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' JDAY='2025-09-01' NO='1' NATION='汉族' JT='日托' /></KI>";
            // the export fills a copy of the shipped template
            string xls = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-immunity.xls");
            System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "班级成员模板.xls"), xls, true);
            ProgramFixture.CloseNextDialog(); // the saved sheet is shown in the desktop's viewer
            Assert.Equal("1", ProgramFixture.PassRuleParams("setImmunityExcel$#$" + xls).Single());
            // The sheet is read back as a DataTable and compared on its first eleven cells.
            object[] row = Alritia.Sylenex.ExcelUtility.GetDataTableFromXls(xls, "Sheet1").Rows[0].ItemArray;
            // The dated dose comes back as 2022/5/21, in the reader's date format. The state-0
            // dose is written as 不接种.
            Assert.Equal(new[] { "Suns", "c1", "Tom", "1", "男", "2022-03-10", "汉族", "2025-09-01", "日托", "2022/5/21", "不接种" }, row.Take(11).Select(c => c.ToString().Trim()));
            // a sheet imported: a date is a vaccination on that day
            TestData.Access("delete from CurBacterin");
            string csv = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-immunity.csv");
            // The CSV header marks dose codes with round brackets, unlike the square brackets of
            // ImmHead. The data row repeats the exported values.
            System.IO.File.WriteAllLines(csv, new[] { "班级,编号,姓名,档案号,性别,出生日期,民族,入学日期,入托类型,乙肝第1针(YiGanM1),乙肝第2针(YiGanM2)", "Suns,c1,Tom,1,男,2022-03-10,汉族,2025-09-01,日托,2022-05-21,不接种" });
            // The call's argument is "1", then Sp.s1, then the file path. The reply starts with
            // "1" and Sp.s1.
            Assert.StartsWith("1" + Sp.s1, ProgramFixture.PassRuleParams("ImportImmunity$#$1" + Sp.s1 + csv).Single());
            // A date cell is imported as a vaccination on that day with state 1.
            Assert.Equal("2022-05-21 1", TestData.AccessValue("select Format(BTime, 'yyyy-mm-dd') || ' ' || state from CurBacterin where PID = 'c1' and BcCode = 'YiGanM1'"));
            // The 不接种 cell is imported as state 0.
            Assert.Equal("0", TestData.AccessValue("select state from CurBacterin where PID = 'c1' and BcCode = 'YiGanM2'"));
        }

        [Fact]
        public void RegisterColumnsAreListedAndEachSavedVaccineKept()
        {
            // The column tree lists each vaccine with its doses as items. KaJie, with its one dose
            // KaJieM1, comes first and YiGan follows.
            Assert.StartsWith("[{id : 'KaJie',text:'卡介苗',items:[{pid : 'KaJie',id:'KaJieM1',text:'卡介苗1'}]},{id : 'YiGan'", ProgramFixture.PassRuleParams("initImmConfig").Single());
            // the page sends text, vaccine and dose of every column; the last three are changed
            var imms = DomDataBase.instance().GetDom("System").SelectNodes("//IMMHEAD/ITEM/IMMS/IMM").Cast<System.Xml.XmlElement>().ToList();
            // Every IMM element is sent as text, vaccine and dose. The last three are given
            // vaccine JiaGan and the dose codes JiaGan plus their list index.
            string config = string.Join(Sp.s3, imms.Select((m, i) => string.Join(Sp.s3, m.InnerText, i < imms.Count - 3 ? m.GetAttribute("PID") : "JiaGan", i < imms.Count - 3 ? m.GetAttribute("ID") : "JiaGan" + i)));
            Assert.Equal("1", ProgramFixture.PassRuleParams("saveImmConfig$#$" + config).Single());
            // The elements were read before the save and now carry the new IDs. The save therefore
            // changes those same System document nodes, not copies of them.
            Assert.Equal(new[] { "JiaGan" + (imms.Count - 3), "JiaGan" + (imms.Count - 2), "JiaGan" + (imms.Count - 1) }, imms.Skip(imms.Count - 3).Select(m => m.GetAttribute("ID")));
        }
    }
}
