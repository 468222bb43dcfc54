/*
 * Checks the child roster rules by running them through ProgramFixture.PassRuleParams with a
 * "rule$#$arguments" string, whose arguments are separated by "@#@". It then reads the results
 * back from the XML documents in DomDataBase and from the MedicalRecord and PhysicalRecord tables.
 * Each test first overwrites the FK node of every document it reads, so its assertions rest only
 * on the rows it wrote. Tests in the "program" collection share one ProgramFixture, and xunit runs
 * tests of one collection one after another, so the shared documents and tables are never written
 * by two tests at once.
 */
using System.Linq;
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Classes and the child roster (Class, Redeploy, crowd documents).
    /// </summary>
    [Collection("program")]
    public class RecordsTests
    {
        private readonly ProgramFixture program;
        /// <summary>
        /// xunit passes the shared collection fixture in through this constructor. The test methods
        /// reach the program through ProgramFixture's static members.
        /// </summary>
        public RecordsTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Each call asks the DomDataBase singleton for the named document. The tests write into
        /// what it returns and then expect the rules they call to see those writes.
        /// </summary>
        private static XmlDocument Dom(string name) { return DomDataBase.instance().GetDom(name); }

        /// <summary>
        /// Builds a fixed roster of two classes: Ub1 "Suns" holds c1 Tom and c2 Ann, and Ub2
        /// "Moons" holds c3 Kim. It also empties the Redeploy log, so each move assertion below
        /// finds only the entries this test made.
        /// </summary>
        private static void Roster()
        {
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' /><FO ID='c2' NA='Ann' SEX='女' BDAY='2021-05-02' /></KI>"
                + "<KI ID='Ub2' NA='Moons'><FO ID='c3' NA='Kim' SEX='女' BDAY='2020-07-20' /></KI>";
            Dom("Redeploy").SelectSingleNode("//FK").InnerXml = "";
        }

        [Fact]
        public void ChildrenMoveBetweenClassesWithALogOfEachMove()
        {
            Roster();
            // The arguments are "1", "0", the child id c1 and the target class Ub2. The leading
            // "1" comes back as the OPT attribute of the log entry checked next.
            ProgramFixture.PassRuleParams("ResetMemberClass$#$1@#@0@#@c1@#@Ub2");
            Assert.Equal("Ub2", Dom("Class").SelectSingleNode("//FO[@ID='c1']").ParentNode.Attributes["ID"].Value);
            // A move is logged as an RE element under an FO carrying the child's id in the
            // Redeploy document.
            XmlElement move = (XmlElement)Dom("Redeploy").SelectSingleNode("//FO[@ID='c1']/RE");
            // Select(move.GetAttribute) reads the named attributes in order. The entry holds the
            // old class id and name, the new class id and name, the option, and a CRID expected as
            // Updefault.
            Assert.Equal(new[] { "Ub1", "Suns", "Ub2", "Moons", "1", "Updefault" }, new[] { "CLID", "CLNAME", "NCLID", "NCLNAME", "OPT", "CRID" }.Select(move.GetAttribute));

            // whole classes swap their children
            Assert.Equal("1", ProgramFixture.PassRuleParams("MassChangeClasses$#$Ub1" + Sp.s3 + "Ub2@#@Ub2" + Sp.s3 + "Ub1").Single());
            // The ids are sorted because the test does not depend on the order of children inside
            // a class.
            Assert.Equal(new[] { "c1", "c3" }, Dom("Class").SelectNodes("//KI[@ID='Ub1']/FO/@ID").Cast<XmlNode>().Select(n => n.Value).OrderBy(v => v));
            Assert.Equal(new[] { "c2" }, Dom("Class").SelectNodes("//KI[@ID='Ub2']/FO/@ID").Cast<XmlNode>().Select(n => n.Value));

            // children leaving: the class is emptied and each departure logged
            ProgramFixture.PassRuleParams("ResetMemberClass$#$4@#@1@#@Ub2@#@0");
            Assert.Null(Dom("Class").SelectSingleNode("//FO[@ID='c2']"));
            Assert.Equal("4", ((XmlElement)Dom("Redeploy").SelectSingleNode("//FO[@ID='c2']/RE")).GetAttribute("OPT"));

            // a move to a class that does not exist is undone
            Assert.Equal("0", ProgramFixture.PassRuleParams("MassChangeClasses$#$Ub1@#@Ub9").Single());
            Assert.Equal(2, Dom("Class").SelectNodes("//KI[@ID='Ub1']/FO").Count);
        }

        [Fact]
        public void RangeStatisticsListsTheChildrenInTheRangeOfTheFramesAttribute()
        {
            Roster();
            // The arguments are the range bounds, the attribute name with the suffix the rule
            // strips ("BDAY3_1"), the column heading, "1", and a reference date. Of the three
            // children, only Ann's birthday falls inside the range.
            string html = ProgramFixture.PassRuleParams("RangeStatistics,3_1$#$2021-01-01@#@2021-12-31@#@BDAY3_1@#@出生日期@#@1@#@2026-03-10").Single();
            // TestData.Row returns the cells of the row that contains the given text. Ann's row is
            // the running number, the class name, her name and the attribute's value.
            Assert.Equal(new[] { "1", "Suns", "Ann", "2021-05-02" }, TestData.Row(html, "Ann"));
            // Tom's birthday lies outside the range, so no row holds his name and Row gives null.
            Assert.Null(TestData.Row(html, "Tom"));
            Assert.Contains("合计：1", html);
        }

        [Fact]
        public void PersonSearchListsMatchesAndShowsTheOnlyMatchWithItsCheckUps()
        {
            // These are the other attributes of a child record, given the same values for both
            // children. Only the name, sex and birthday set the two children apart.
            const string details = " NATION='汉族' JDAY='2025-09-01' JT='日托' CHA='0' ADD='' HT='' EMAIL='' FA='' FAO='' FAT='' MO='' MOO='' MOT='' OCONTACT='' OTEL='' HR='' DISEASE='' ALLERGY='' LOCATION='本市'";
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom Lee' SEX='男' BDAY='2022-03-10'" + details + " /><FO ID='c2' NA='Tim Lee' SEX='男' BDAY='2021-05-02'" + details + " /></KI>";
            Dom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhSpring' NA='Spring check' DAY='2026-03-02' />";
            string error;
            // Earlier runs may have left records for c1 and c2. Deleting them first means the
            // details page later shows exactly the one check-up inserted next.
            Alritia.Sylenex.AccessSQL.ExecuteNonQuery("delete from MedicalRecord where pid in ('c1', 'c2')", out error);
            // Inserts one check-up for Tom only, under MhSpring. MedicalHis lists that check-up
            // under the same ID, with its name and day.
            Alritia.Sylenex.AccessSQL.ExecuteNonQuery("insert into MedicalRecord(Medicalid, pid, pname, age, HEIGHT, WEIGHT, AGEHE) values('MhSpring', 'c1', 'Tom Lee', 4, 105.5, 21, '中')", out error);
            Assert.Equal("", error);

            // The positional arguments include a name fragment, a sex, and "不选择" for fields left
            // unselected. "Lee" matches both boys, so the reply is "1", then Sp.s1, then an array
            // of one row per match.
            string[] both = ProgramFixture.PassRuleParams("searchPerson$#$0@#@Lee@#@男@#@@#@@#@不选择@#@不选择@#@不选择@#@@#@@#@-1").Single().Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
            Assert.Equal("1", both[0]);
            Assert.StartsWith("[['c1','Suns','Tom Lee','男','", both[1]);
            Assert.Contains("['c2','Suns','Tim Lee','男','", both[1]);

            // Narrowing by the name "Tom", an upper bound on the birthday and the nation leaves
            // one match. The reply is then his details page instead of a list, and it includes the
            // 105.5 height from the inserted record.
            string tom = ProgramFixture.PassRuleParams("searchPerson$#$0@#@Tom@#@-1@#@@#@20221231@#@不选择@#@不选择@#@汉族@#@@#@@#@-1").Single();
            Assert.Contains("儿童历年信息总汇表", tom);
            Assert.Contains("体检信息(Tom Lee)", tom);
            Assert.Contains("105.5", tom);
            // Searching for Tom with sex 女 matches nobody, and the rule returns an empty sequence,
            // not an empty page.
            Assert.Empty(ProgramFixture.PassRuleParams("searchPerson$#$0@#@Tom@#@女@#@@#@@#@不选择@#@不选择@#@不选择@#@@#@@#@-1"));
        }

        [Fact]
        public void RosterIsImportedFromASheetAndExportedBackToOne()
        {
            Roster();
            // These are the heading cells of the import sheet. The rows below fill cells in this
            // order: class, number, name, running number, sex, birth date, nation, entry date,
            // care type and so on.
            string[] head = { "班级", "编号", "姓名", "序号", "性别", "出生日期", "民族", "入托日期", "入托类型", "住址", "电话", "父亲", "父亲单位", "父亲电话", "母亲", "母亲单位", "母亲电话",
                "户籍", "收费", "邮件", "过敏史", "户口", "疾病", "联系人", "联系电话", "称谓", "户口类型", "地区", "体检日期", "身高", "体重", "血红蛋白" };
            // Pads each row with empty cells up to head.Length, so every line of the CSV has as
            // many columns as the heading.
            string Row(params string[] cells) { return string.Join(",", cells.Concat(Enumerable.Repeat("", head.Length - cells.Length))); }
            string csv = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-roster.csv");
            // Amy is a valid row. Ben writes his birth date with slashes and gives a care type.
            // Row 3 has a month and day that cannot exist, and row 4 has a day its month does not
            // have. The test expects these two bad rows to get different error messages.
            System.IO.File.WriteAllLines(csv, new[] { string.Join(",", head),
                Row("Suns", "", "Amy", "1", "女", "2022-04-01", "汉族", "2025-09-01"),
                Row("Stars", "", "Ben", "2", "男", "2021/06/15", "汉族", "", "全托"),
                Row("Stars", "", "Bad", "3", "男", "2021-13-45"), Row("Stars", "", "Feb", "4", "男", "2021-02-30") });

            // The rule takes "1", then Sp.s1, then the file path. It answers "1", then Sp.s1, then
            // an HTML list with one item per row: red items for rejected rows and success messages
            // for imported ones.
            string[] result = ProgramFixture.PassRuleParams("importExcel$#$1" + Sp.s1 + csv).Single().Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
            Assert.Equal("1", result[0]);
            Assert.Contains("<li style='color:red'>序号：3&nbsp;&nbsp;&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode("出生日期格式不正确") + "</li>", result[1]);
            Assert.Contains("<li style='color:red'>序号：4&nbsp;&nbsp;&nbsp;&nbsp;" + System.Net.WebUtility.HtmlEncode("数据格式不正确") + "</li>", result[1]);
            // Stars is not a class in Roster, so finding Ben under a KI named Stars shows that the
            // import created the class.
            XmlElement ben = (XmlElement)Dom("Class").SelectSingleNode("//KI[@NA='Stars']/FO[@NA='Ben']");
            // a numbered child of a new class
            Assert.Contains(System.Net.WebUtility.HtmlEncode(ben.GetAttribute("ID") + ",Ben导入成功"), result[1]);
            // Ben's slashed birth date is stored in the dashed form, and his care type is kept as
            // given.
            Assert.Equal(new[] { "2021-06-15", "全托" }, new[] { ben.GetAttribute("BDAY"), ben.GetAttribute("JT") });
            // Amy's row leaves the care type empty, and she is stored with 日托.
            Assert.Equal("日托", ((XmlElement)Dom("Class").SelectSingleNode("//KI[@NA='Suns']/FO[@NA='Amy']")).GetAttribute("JT"));
            // After the import, Tom from Roster is gone, so the imported rows replace the roster
            // instead of being added to it.
            Assert.Null(Dom("Class").SelectSingleNode("//FO[@NA='Tom']"));

            // export into a sheet with the template's head row, and read it back in
            string xls = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-roster.xls");
            // Builds a workbook through Excel interop whose first row is the heading row.
            // setClassExcel then writes the roster into that file.
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            var book = excel.Workbooks.Add(null);
            for (int c = 0; c < head.Length; c++) ((Microsoft.Office.Interop.Excel.Worksheet)book.ActiveSheet).Cells[1, c + 1] = head[c];
            book.SaveAs(xls);
            ProgramFixture.CloseNextDialog(); // the saved sheet is shown in the desktop's viewer
            Assert.Equal("1", ProgramFixture.PassRuleParams("setClassExcel$#$" + xls).Single());
            // Empties the roster so that the re-import alone fills it back.
            Dom("Class").SelectSingleNode("//FK").InnerXml = "";
            Assert.StartsWith("1" + Sp.s1, ProgramFixture.PassRuleParams("importExcel$#$1" + Sp.s1 + xls).Single());
            // Ben comes back with the same ID the first import gave him. The exported sheet
            // therefore carries the ID, and the import reuses it.
            Assert.Equal(ben.GetAttribute("ID"), ((XmlElement)Dom("Class").SelectSingleNode("//KI[@NA='Stars']/FO[@NA='Ben']")).GetAttribute("ID"));
            // Only Amy and Ben are in the roster. The two rejected rows never entered it, so they
            // are not exported either.
            Assert.Equal(2, Dom("Class").SelectNodes("//FO").Count);
        }

        [Fact]
        public void CheckUpOfTwoClassesIsSavedAndGraded()
        {
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' NO='1' LOCATION='本片' /></KI>"
                + "<KI ID='Ub2' NA='Moons'><FO ID='c2' NA='Ann' SEX='女' BDAY='2022-02-01' NO='2' LOCATION='本片' /></KI>";
            // MhLast is an earlier check-up. MhSave starts with an empty name and day, which the
            // save fills in.
            Dom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhLast' NA='Last spring' DAY='2025-03-01' /><FO ID='MhSave' NA='' DAY='' />";
            // The fat management list starts empty, so whatever is in it afterwards comes from
            // this save.
            Dom("FatRecord").SelectSingleNode("//FK").InnerXml = "";
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhSave', 'MhLast')");
            // a check-up row: the child, then the measures, up to the 33 fields the page sends
            string Row(params string[] cells) { return string.Join(Sp.s3, cells.Concat(Enumerable.Repeat("", 33 - cells.Length))); }
            // One row per class, joined by Sp.s6. Tom and Ann differ only in sex and weight: 21
            // against 17 kg at the same age and height.
            string classes = Row("Ub1", "c1", "Tom", "男", "4", "105", "21") + Sp.s6 + Row("Ub2", "c2", "Ann", "女", "4", "105", "17");
            // The save argument is the check id, its name, its day and the class rows, joined by
            // Sp.s1.
            string save = string.Join(Sp.s1, "MhSave", "Spring check", "2026-04-02", classes);
            // These names label the measure cells that follow the child's own cells, in order. In
            // Tom's row, the cells after the age, 105 and 21, are HEIGHT and WEIGHT.
            string columns = string.Join(Sp.s3, "HEIGHT", "WEIGHT", "HEST", "HEMATIN", "CAR1", "CAR2", "CAR3", "CHL", "EYECHECK", "HEART", "LEYE", "REYE", "LIS", "LISCHECK", "LIVER", "LUNG", "RICKETS", "SPLEEN", "SUBFAT");
            // The arguments are the history document, the record table, the save string, the
            // column names and "0". The rule answers "1" when the save succeeds.
            Assert.Equal("1", ProgramFixture.PassRuleParams("SaveMedicalPhysicalInfo$#$MedicalHis@#@MedicalRecord@#@" + save + "@#@" + columns + "@#@0").Single());
            // The grades are worked out while saving. At 105 cm and 21 kg, Tom gets 中, 中上 and 上
            // for the three grades and 轻度 for obesity.
            Assert.Equal("中|中上|上|轻度", TestData.AccessValue("select AGEHE || '|' || AGEWE || '|' || HEWE || '|' || FAT from MedicalRecord where Medicalid = 'MhSave' and pid = 'c1'"));
            // Ann's row carried only the class id Ub2, and her record gets the class name Moons as
            // bname.
            Assert.Equal("Moons", TestData.AccessValue("select bname from MedicalRecord where Medicalid = 'MhSave' and pid = 'c2'"));
            // At 17 kg, Ann's grades are all 中 and her obesity grade is 正常.
            Assert.Equal("中|中|中|正常", TestData.AccessValue("select AGEHE || '|' || AGEWE || '|' || HEWE || '|' || FAT from MedicalRecord where Medicalid = 'MhSave' and pid = 'c2'"));
            // Tom is obese: he is put on the management list with this check's grade
            XmlNode manage = Dom("FatRecord").SelectSingleNode("//FO[@ID='FrManage']");
            Assert.Equal("轻度", ((XmlElement)manage.SelectSingleNode("PE[@ID='c1']")).GetAttribute("FAT"));

            // last spring Tom had another number and a card under it: he gets the number back and the cards are merged
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname, bday, sex) values('MhLast', 'c0', 'Tom', '2022-03-10', '男')");
            manage.InnerXml += "<PE ID='c0' NA='Tom' SEX='男' BDAY='2022-03-10' CNAME='Suns' CID='Ub1' MT='超重' FAT='超重' WFAT='中上'><RE DAY='2025-03-01' WE='18' HE='100' FAT='超重' WFAT='中上' /></PE>";
            // Tom's new record (c1) and the earlier MhLast record (c0) share his name, birthday
            // and sex. SyncClassPID gives him back c0 across the roster, the check's records and
            // the management list.
            ProgramFixture.PassRuleParams("SyncClassPID$#$MhSave");
            Assert.Equal("c0", ((XmlElement)Dom("Class").SelectSingleNode("//FO[@NA='Tom']")).GetAttribute("ID"));
            Assert.Equal("c0", TestData.AccessValue("select pid from MedicalRecord where Medicalid = 'MhSave' and pname = 'Tom'"));
            // The c1 card is removed from the list, not kept next to the merged one.
            Assert.Null(manage.SelectSingleNode("PE[@ID='c1']"));
            XmlElement merged = (XmlElement)manage.SelectSingleNode("PE[@ID='c0']");
            // The merged card takes this check's grades, 轻度 and 上. It holds two RE entries: the
            // one from last spring and the one from this check.
            Assert.Equal(new[] { "轻度", "上", "2" }, new[] { merged.GetAttribute("FAT"), merged.GetAttribute("WFAT"), merged.SelectNodes("RE").Count.ToString() });
        }

        [Fact]
        public void FitnessResultsAreSavedAsRecordsOfTheCheck()
        {
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' NO='1' LOCATION='本市' /><FO ID='c2' NA='Ann' SEX='女' BDAY='2021-12-01' NO='2' LOCATION='外埠' /></KI>";
            // The fitness check starts with an empty name and day. After the save they are read
            // back as "Spring fitness" and its day.
            Dom("PhysicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='PhSpring' NA='' DAY='' />";
            string error;
            Alritia.Sylenex.AccessSQL.ExecuteNonQuery("delete from PhysicalRecord where Physicalid = 'PhSpring'", out error);
            // Rows are joined by Sp.s2. The first row leads with the class id Ub1, while the
            // second starts with the child id c2.
            string rows = string.Join(Sp.s2,
                string.Join(Sp.s3, "Ub1", "c1", "Tom", "男", "4.05", "105", "17", "9.5"),
                string.Join(Sp.s3, "c2", "Ann", "女", "4.10", "103", "16", "10.1"));
            string save = string.Join(Sp.s1, "PhSpring", "Spring fitness", "2026-04-02", rows);
            // Three columns, HEIGHT, WEIGHT and RUN, label the cells after the age. For Tom these
            // are 105, 17 and 9.5.
            Assert.Equal("1", ProgramFixture.PassRuleParams("SaveMedicalPhysicalInfo$#$PhysicalHis@#@PhysicalRecord@#@" + save + "@#@HEIGHT" + Sp.s3 + "WEIGHT" + Sp.s3 + "RUN@#@0").Single());

            XmlElement check = (XmlElement)Dom("PhysicalHis").SelectSingleNode("//FO[@ID='PhSpring']");
            Assert.Equal(new[] { "Spring fitness", "2026-04-02" }, new[] { check.GetAttribute("NA"), check.GetAttribute("DAY") });
            Assert.Equal("Suns", TestData.AccessValue("select bname from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c1'"));
            // Tom's 9.5 lands in the RUN column named in the save.
            Assert.Equal("9.5", TestData.AccessValue("select RUN from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c1'"));
            // The age cell "4.10" reads back as 4.1, so it is stored as a number, not as the text
            // that was sent.
            Assert.Equal("4.1", TestData.AccessValue("select age from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c2'"));
            // LOCATION is not among the cells of the row. Ann's 外埠 comes from her roster entry.
            Assert.Equal("外埠", TestData.AccessValue("select LOCATION from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c2'"));

            // the check follows the roster: Ann left, Lia joined before the check, Max after it
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' NO='1' LOCATION='本市' JDAY='2025-09-01' />"
                + "<FO ID='c4' NA='Lia' SEX='女' BDAY='2022-01-20' NO='3' LOCATION='本市' JDAY='2026-01-05' /><FO ID='c5' NA='Max' SEX='男' BDAY='2022-02-02' NO='4' LOCATION='本市' JDAY='2026-05-01' /></KI>";
            // SyncClass compares the check's records with the current roster. Ann is no longer on
            // it, Lia's join day is before the check's day, and Max's is after.
            ProgramFixture.PassRuleParams("SyncClass$#$PhSpring");
            Assert.Equal("c1,c4", TestData.AccessValue("select pid from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c1'") + "," + TestData.AccessValue("select pid from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c4'"));
            // Two records remain: Tom's and Lia's. Ann's record is dropped and Max gets none.
            Assert.Equal("2", TestData.AccessValue("select count(1) from PhysicalRecord where Physicalid = 'PhSpring'"));
            // Tom's existing record keeps the RUN result saved earlier.
            Assert.Equal("9.5", TestData.AccessValue("select RUN from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c1'"));
            // Lia's new record takes her class name from the roster.
            Assert.Equal("Suns", TestData.AccessValue("select bname from PhysicalRecord where Physicalid = 'PhSpring' and pid = 'c4'"));
            // The check itself also gets a CLASS child for Ub1.
            Assert.NotNull(check.SelectSingleNode("CLASS[@ID='Ub1' and @NA='Suns']"));
        }

    }
}
