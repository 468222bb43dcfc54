/*
 * Checks the health-check report rules. Each test writes MedicalRecord or PhysicalRecord rows
 * through TestData.Access, deleting rows of the same check id first, and sets the MedicalHis,
 * Class or other documents it needs. It then runs a rule through ProgramFixture.PassRuleParams and
 * reads table rows back with TestData.Row, where "&nbsp;" is an empty cell, usually a count of
 * zero. TwoCheckUps is the shared seed for the age, class and statutory reports: a current check,
 * MhAge, and an earlier one, MhAge0, for the growth comparisons.
 */
using System.Linq;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Health-check statistics from MedicalRecord.
    /// </summary>
    [Collection("program")]
    public class ReportTests
    {
        private readonly ProgramFixture program;
        /// <summary>
        /// xunit passes the shared collection fixture in through this constructor.
        /// </summary>
        public ReportTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// This is the insert prefix for the class summary seed. It names the height, the three
        /// grades, malnutrition, obesity and the three gain columns.
        /// </summary>
        private const string Columns = "insert into MedicalRecord(Medicalid, pid, bid, bname, HEIGHT, AGEWE, AGEHE, HEWE, MALNU, FAT, INWEIGHT, INHEIGHT, INHEWE) values";

        [Fact]
        public void CheckIsSummedPerClassWithGrowthAgainstTheComparableChildren()
        {
            // Seeds five records for MhGather: p1 to p3 in Suns, where p3 has every measure null,
            // p4 in Moons, and p5 under the unassigned class 未分班.
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhGather'",
                Columns + "('MhGather', 'p1', 'Ub1', 'Suns', 105, '中', '中', '中', null, '正常', 1.2, 3.1, '合格')",
                Columns + "('MhGather', 'p2', 'Ub1', 'Suns', 100, '下', '中', '下', '低体重', null, -0.2, 2.0, '不合格')",
                Columns + "('MhGather', 'p3', 'Ub1', 'Suns', null, null, null, null, null, null, null, null, null)",
                Columns + "('MhGather', 'p4', 'Ub2', 'Moons', 110, '上', '上', '上', null, '肥胖', null, null, null)",
                Columns + "('MhGather', 'p5', 'Ubunknown', '未分班', 98, '中', '中', '中', null, '正常', 0.5, 1.0, '合格')");
            string html = ProgramFixture.PassRuleParams("MedicalGatherForClass$#$MhGather@#@Gather").Single();
            // Suns has 3 records, of which 2 have a height, and 2 / 3 = 66.67. Only p1 and p2 have
            // a growth judgement, and one of them is 合格, so that rate is 1 / 2 = 50.
            Assert.Equal(new[] { "Suns", "3", "2", "66.67", "1", "1", "&nbsp;", "&nbsp;", "2", "&nbsp;", "1", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "50", "1", "50", "2", "1", "50" }, TestData.Row(html, "Suns"));
            Assert.Equal(new[] { "Moons", "1", "1", "100", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;" }, TestData.Row(html, "Moons"));
            // Records of the unassigned class still get a row of their own.
            Assert.NotNull(TestData.Row(html, "未分班"));
            // The total counts all five records: 4 have a height, and 4 / 5 = 80.
            Assert.Equal(new[] { "合&nbsp计", "5", "4", "80", "1", "2", "1", "&nbsp;", "3", "1", "1", "2", "1", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1", "50", "2", "66.67", "3", "2", "66.67" }, TestData.Row(html, "合&nbsp计"));
        }

        [Fact]
        public void PersonalReportShowsTheChildsCheckUp()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhP1' NA='Spring check' DAY='2026-03-02' />";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhP1'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, age, rday, HEIGHT, WEIGHT, AGEHE, AGEWE, HEWE, HEMATIN, REHEMATIN, CAR1, FAT, MALNU) "
                + "values('MhP1', 'p1', 'Tom', 'Ub1', 'Suns', '男', '2022-03-10', 3.11, '2026-03-02', 105, 21, '中', '中上', '上', 118, '正常', 2, '轻度', null)");
            // The arguments are the day, the check id, two "-1" values, the child id and "1".
            string html = ProgramFixture.PassRuleParams("PersonEvaluationReport$#$2026-03-02@#@MhP1@#@-1@#@-1@#@p1@#@1").Single();
            Assert.Contains("<td colspan='2' style='border-bottom: solid 2px black;'>姓名：Tom</td>", html);
            // The check day is printed with DateTime.ToString in the current culture, so the
            // expected cell is built the same way.
            Assert.Equal(new[] { "年龄：", "3.11", "体检日期：", new System.DateTime(2026, 3, 2).ToString(), "身高(cm)：", "105", "体重(kg)：", "21" }, TestData.Row(html, "年龄："));
            // BMI is weight over height squared
            Assert.Equal(new[] { "年龄别身高：", "中", "年龄别体重：", "中上", "身高别体重：", "上", "BMI：", "19.048" }, TestData.Row(html, "年龄别身高："));
            // The REHEMATIN value 正常 appears as the anaemia judgement in the evaluation line.
            Assert.Contains("体检评价：</td><td colspan='7' style='text-align:left;'> 贫血：正常</td>", html);
            // no fitness test chosen: its part is hidden
            Assert.Contains("<tr style='display:none;'><td colspan='8' style='text-align:left;font-weight: bold; '>体质测试评价</td>", html);
        }

        [Fact]
        public void CariesAreListedPerChild()
        {
            // The check lists class Ub1 under it, so the caries report covers that class.
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhCar' NA='Spring check' DAY='2026-03-02'><CLASS ID='Ub1' NA='Suns' /></FO>";
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhCar', 'MhCar0')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, CAR1, CAR2, CAR3, CAR) values('MhCar', 'p1', 'Tom', 'Ub1', 'Suns', '男', '2022-03-10', 3, 1, 2, '01100000000000000000')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, CAR1, CAR2, CAR3, CAR) values('MhCar', 'p2', 'Ann', 'Ub1', 'Suns', '女', '2021-12-01', 0, 0, 0, '00000000000000000000')");
            string html = ProgramFixture.PassRuleParams("CreateQuchifenxi$#$MhCar").Single();
            // boys first (Jet sorts a true comparison first), each with the caries, treated and new counts
            Assert.Equal(new[] { "1", "Tom", "男" }, TestData.Row(html, "Tom").Take(3));
            // Skip(6) passes over the first six cells. What remains are CAR1, CAR2 and CAR3 from
            // Tom's record, in that order: 3, 1, 2.
            Assert.Equal(new[] { "3", "1", "2" }, TestData.Row(html, "Tom").Skip(6));
            // Ann sorts after Tom and gets running number 2.
            Assert.Equal("2", TestData.Row(html, "Ann")[0]);
            // Both records count as examined: 2 / 2.
            Assert.Contains("体检率：2/2= 100.00%", html);
            // Only Tom has caries, 1 of 2, which is 50.00%. The second pair is 1 of 1, which is
            // 100.00%.
            Assert.Contains("1人 &nbsp;&nbsp; 1/2=50.00% &nbsp;&nbsp; 1人 &nbsp;&nbsp; 1/1=100.00%", html);
            // no class chosen, against last year's teeth: a child without a new caries count has none
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhCar0' NA='Last check' DAY='2025-05-10' /><FO ID='MhCar' NA='Spring check' DAY='2026-03-02' />";
            // Clears Tom's CAR3 and adds an MhCar0 record, listed earlier in MedicalHis, as the
            // previous teeth.
            TestData.Access("update MedicalRecord set CAR3 = null where Medicalid = 'MhCar' and pid = 'p1'", "insert into MedicalRecord(Medicalid, pid, bid, CAR) values('MhCar0', 'p1', 'Ub1', '01000000000000000000')");
            // With no class chosen, Tom's new-caries count is null, so the report gives 0 of 1.
            Assert.Contains("0人  &nbsp;&nbsp; 0/1=0.00%", ProgramFixture.PassRuleParams("CreateQuchifenxi$#$MhCar").Single());
        }

        [Fact]
        public void LowVisionChildrenAreListedAndGetReferralSlips()
        {
            // Sets the school name that the referral slips print.
            Alritia.AppFrame.DomDataBase.instance().GetDom("School").SelectSingleNode("//Name").InnerText = "Sunny";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhEye'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, LEYE, REYE, REEYE) values('MhEye', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, '4.7', '1', '低常')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, LEYE, REYE, REEYE) values('MhEye', 'p2', 'Ann', 'Ub1', 'Suns', '女', 4.5, '5.0', '5.0', '正常')");
            // The third argument is the where clause of the list. Each match comes back as
            // [class_name, id], and only Tom's REEYE is 低常.
            Assert.Equal("[['Suns_Tom','p1']]", ProgramFixture.PassRuleParams("GetEyeList$#$eye@#@MhEye@#@Medicalid='MhEye' and REEYE='低常'").Single());
            // The slips are built from the check's records with "-1" as the second argument. Only
            // Tom gets a slip.
            string slips = ProgramFixture.PassRuleParams("CreateEyeBill$#$MhEye@#@-1").Single();
            // Tom's name appears three times in his slip.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(slips, ">Tom<").Count);
            Assert.DoesNotContain("Ann", slips);
            // a right eye read as 1 is written 1.0; the referral goes from the school
            Assert.Contains("text-align: center;'>1.0</div>", slips);
            Assert.Contains("text-align: center;'>4.7</div>", slips);
            Assert.Contains(">Sunny<", slips);
        }

        [Fact]
        public void BodyAnalysisCountsBoysAndGirlsPerGrade()
        {
            // The check lists class Ub1, and all three children belong to it.
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhBody' NA='Spring check' DAY='2026-03-02'><CLASS ID='Ub1' NA='Suns' /></FO>";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhBody'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, 105, 17, '正常', '中', '中', '中')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p2', 'Ann', 'Ub1', 'Suns', '女', 4.5, 104, 19, '超重', '中上', '中上', '上')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p3', 'Kim', 'Ub1', 'Suns', '女', 3.2, 99, 15, '正常', '中', '中', '中')");
            // The report groups the children by age band and then by sex and grade.
            string html = ProgramFixture.PassRuleParams("TizhifenxiReport$#$MhBody").Single();
            // per age band: normal boys, normal girls, overweight boys, overweight girls …; the class spans its bands
            Assert.Equal(new[] { "Suns", "3", "3-4岁", "&nbsp;", "1", "&nbsp;", "&nbsp;" }, TestData.Row(html, "3-4岁").Take(7));
            // The 4-5 band holds Tom, a normal boy, and Ann, an overweight girl.
            Assert.Equal(new[] { "4-5岁", "1", "&nbsp;", "&nbsp;", "1" }, TestData.Row(html, "4-5岁").Take(5));
            // No child is 5 or older, so that band gets no row at all.
            Assert.Null(TestData.Row(html, "5-6岁"));
        }

        //两次体检：Tom（3 岁，Suns）与 Ann（5 岁），上次的记录供可比人数与增长
        private static void TwoCheckUps()
        {
            // Lists only MhAge, so the rules that look for the last check by date find nothing
            // else.
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAge' NA='Spring check' DAY='2026-03-02' />";
            // Three children are enrolled in Suns, but Kim has no check-up record. This is why the
            // enrolled counts below run higher than the examined ones.
            Alritia.AppFrame.DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='p1' NA='Tom' SEX='男' BDAY='2022-03-10' JDAY='2025-09-01' JT='全托' />"
                + "<FO ID='p2' NA='Ann' SEX='女' BDAY='2021-01-02' JDAY='2025-09-01' JT='日托' /><FO ID='p3' NA='Kim' SEX='女' BDAY='2022-06-02' JDAY='2025-09-01' JT='日托' /></KI>";
            const string columns = "insert into MedicalRecord(Medicalid, pid, bid, bname, pname, sex, age, HEIGHT, WEIGHT, AGEWE, AGEHE, HEWE, MALNU, INHEIGHT, INWEIGHT, INHEWE, RICKETS, REHEMATIN, CAR1, CAR2, CAR3) values";
            // MhAge0 gives the previous measures. Tom grew from 100 to 105 cm and from 15 to 17
            // kg, and Ann from 106 to 110 cm and from 16 to 18 kg.
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhAge', 'MhAge0')",
                columns + "('MhAge', 'p1', 'Ub1', 'Suns', 'Tom', '男', 3.11, 105, 17, '中', '上', '中', '正常', 5.2, 1.2, '合格', '可疑', '轻度', 2, 1, 0)",
                columns + "('MhAge', 'p2', 'Ub1', 'Suns', 'Ann', '女', 5.02, 110, 18, '下', '中', '下', '营养不良', 3, null, '合格', null, null, 0, 0, 0)",
                "insert into MedicalRecord(Medicalid, pid, age, HEIGHT, WEIGHT, HEWE) values('MhAge0', 'p1', 3.05, 100, 15, '中'), ('MhAge0', 'p2', 4.05, 106, 16, '中')");
        }

        [Fact]
        public void CheckUpIsCountedPerYearOfAgeWithTheEnrolledChildren()
        {
            TwoCheckUps();
            // The arguments are the current check, then the previous one.
            string html = ProgramFixture.PassRuleParams("MedicalGatherForAge$#$MhAge@#@MhAge0").Single();
            // enrolled (from the classes), examined, then records, gains known, measured and the grades 上/中/下
            Assert.Equal(new[] { "3 ～", "2", "1", "1", "1", "1", "&nbsp;", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;" }, TestData.Row(html, "3 ～"));
            // In total, 3 children are enrolled and 2 are examined, Tom and Ann.
            Assert.Equal(new[] { "合计", "3", "2", "2", "1", "2", "&nbsp;", "1", "1", "1", "1", "&nbsp;", "&nbsp;", "1", "1", "&nbsp;", "1" }, TestData.Row(html, "合计"));
            // rickets, anaemia and caries; one child comparable with the last check-up
            Assert.Equal(new[] { "3 ～", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "1", "2", "1", "1", "1", "&nbsp;" }, TestData.Row(html.Substring(html.IndexOf("佝偻病")), "3 ～"));
        }

        [Fact]
        public void ClassListShowsEachChildAndTheRatesOfTheClass()
        {
            TwoCheckUps();
            // The report lists class Ub1 for check MhAge.
            string html = ProgramFixture.PassRuleParams("ShengaotizhongfenxiReport$#$MhAge@#@Ub1").Single();
            // Tom's height gain of 5.2 sits beside 5.0 and is judged 合格. His weight gain of 1.2
            // sits beside 1.6 and is judged 不合格.
            Assert.Equal(new[] { "<label>1</label>", "Tom", "男", "&nbsp;", "&nbsp;", "3.11", "105", "&nbsp;", "上", "17", "&nbsp;", "中", "&nbsp;", "中", "&nbsp;", "5.2", "5.0", "合格", "1.2", "1.6", "不合格", "合格" }, TestData.Row(html, "Tom"));
            // Ann's grades share one cell, joined by 、.
            Assert.Equal("低、营养不良", TestData.Row(html, "Ann")[14]);
            // the growth rates divide by the children with a gain judged, named later in the query
            Assert.Contains("体检率：2 / 2 = 1.00", html);
            // The four rates are 1 / 2, 2 / 2, 1 / 2 and 0 / 2, all over the two records that have
            // a gain judged.
            Assert.Contains("1 / 2 = 0.50<br />2 / 2 = 1.00<br />1 / 2 = 0.50<br/>0 / 2 = 0.00", html);
        }

        [Fact]
        public void DevelopmentIsCountedPerAgeGroupWithTheGrowthSinceTheLastCheckUp()
        {
            TwoCheckUps();
            // The arguments are the current check, the previous check, the year and two flags.
            string html = ProgramFixture.PassRuleParams("CreateDevelop$#$MhAge@#@MhAge0@#@2026@#@1@#@0").Single();
            // In the 3 band, Tom is both due and examined, so the rate is 100.0.
            Assert.Equal(new[] { "3岁~", "1", "1", "100.0", "0", "0", "1", "0", "0", "1", "0", "0", "0", "0", "0", "0", "1", "0", "0", "&nbsp;" }, TestData.Row(html, "3岁~"));
            Assert.Equal(new[] { "合计", "2", "2", "100.0", "0", "0", "1", "0", "1", "1", "0", "1", "0", "0", "0", "0", "1", "0", "1", "&nbsp;" }, TestData.Row(html, "合计"));
            // growth: comparable, grown, rate, grown 5 cm and 1.6 kg, rate
            string growth = html.Substring(html.IndexOf("表三"));
            // One child is comparable and has grown, 100.0. None grew by the full amount, 0.0.
            Assert.Equal(new[] { "合计", "1", "1", "100.0", "0", "0.0", "&nbsp;" }, TestData.Row(growth, "合计"));
        }

        [Fact]
        public void CombinedTablesCompareEachClassWithTheSameHalfYearBefore()
        {
            TwoCheckUps();
            // the last check-up is the latest of the same half-year one year before, its last day included
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAgeX' NA='Autumn' DAY='2025-09-10' />"
                + "<FO ID='MhAge0' NA='Summer' DAY='2025-07-31' /><FO ID='MhAge' NA='Spring check' DAY='2026-03-02'><CLASS ID='Ub1' NA='Suns' /></FO>";
            // Only the current check is passed, and the rule finds the previous one from the
            // MedicalHis dates set above.
            string html = ProgramFixture.PassRuleParams("CreateCombineMedical$#$MhAge").Single();
            // measured, the three five-grade blocks, then comparable, grown and grown enough
            Assert.Equal(new[] { "Suns", "2", "&nbsp;", "&nbsp;", "1", "&nbsp;", "1", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "1", "1", "1", "&nbsp;" }, TestData.Row(html, "Suns").Take(20));
            // The school-wide row is read from the part after "report2", so a similar row earlier
            // in the page does not match.
            Assert.Equal(new[] { "统计全园", "0", "1", "0", "1", "0", "0", "2", "1", "0", "0", "1", "2", "1" }, TestData.Row(html.Substring(html.IndexOf("report2")), "统计全园").Take(14));
        }

        [Fact]
        public void HealthReportJoinsDevelopmentAndFitnessScores()
        {
            TwoCheckUps();
            // Tom has a level and two scores. Ann's row has no results, so she is due but
            // untested.
            TestData.Access("delete from PhysicalRecord where Physicalid = 'PhAge'",
                "insert into PhysicalRecord(Physicalid, pid, bid, bname, age, [level], SSOFTBALL, SDJUMP) values('PhAge', 'p1', 'Ub1', 'Suns', 3.11, '良好级', 4, 5), ('PhAge', 'p2', 'Ub1', 'Suns', 5.02, null, null, null)");
            // The reply holds several tables separated by Sp.s2. Each assertion picks the table by
            // a heading it contains.
            string[] parts = ProgramFixture.PassRuleParams("HealthReport$#$2026-03@#@MhAge@#@PhAge@#@MhAge0@#@1@#@0@#@12").Single().Split(new[] { Alritia.AppFrame.Sp.s2 }, System.StringSplitOptions.None);
            // The development table counts both children as due and examined: 100.0.
            Assert.Equal(new[] { "合计", "2", "2", "100.0" }, TestData.Row(parts.First(p => p.Contains("表二")), "合计").Take(4));
            // fitness: due, tested, then the children per score of each test (softball 4, double jump 5)
            Assert.Equal(new[] { "合计", "2", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1" }, TestData.Row(parts.First(p => p.Contains("网球掷远")), "合计").Take(9));
        }

        [Fact]
        public void HealthCheckIsAnalysedPerAgeAndSummedPerClass()
        {
            TwoCheckUps();
            // The report counts each age band for check MhAge, from the records and the roster.
            string html = ProgramFixture.PassRuleParams("HealthCheckStatisticsReport$#$MhAge").Single();
            // due, examined, rate, low weight … anaemia tested and mild, …, caries tested and with caries
            Assert.Equal(new[] { "3&#65374;", "1", "1", "100.0", "0", "0", "0", "0", "1", "1", "0", "0", "0", "0", "0", "1", "1" }, TestData.Row(html, "3&#65374;"));
            // Ann's band: 1 due and 1 examined, with one low-weight child.
            Assert.Equal(new[] { "5&#65374;", "1", "1", "100.0", "1" }, TestData.Row(html, "5&#65374;").Take(5));

            // The summary lists each child for the same check.
            string sum = ProgramFixture.PassRuleParams("HealthCheckSumReport$#$MhAge").Single();
            // The sex and the other text cells are written as numeric HTML entities, and the
            // numbers as they are stored.
            Assert.Equal(new[] { "Tom", "&#30007;", "3.11", "17", "105" }, TestData.Row(sum, "Tom").Take(5));
            // Tom's 轻度 REHEMATIN counts as anaemia and Ann's MALNU as malnutrition. Tom's CAR1 of
            // 2 counts him for caries, and nobody is obese.
            Assert.Contains("①贫血 1 人， ②营养不良 1  人，  ③龋齿 1  人， ④肥胖 0  人", sum);
        }

        [Fact]
        public void ReportLayoutsListTheirItemsAndColumnWidths()
        {
            string s1 = Alritia.AppFrame.Sp.s1, s3 = Alritia.AppFrame.Sp.s3;
            // Items come as code, Sp.s3, label, separated by Sp.s1. HEIGHT comes first, then
            // WEIGHT.
            Assert.StartsWith("HEIGHT" + s3 + "身高" + s1 + "WEIGHT" + s3 + "体重" + s1, ProgramFixture.PassRuleParams("GetReportItem$#$Medical1@#@0").Single());
            // the personal report: 五分法评价 follows 肥胖分度, malnutrition is called 营养状况
            Assert.StartsWith("[['HEIGHT','身高','身高','体格发育测评情况'],['WEIGHT','体重','体重','体格发育测评情况'],['FAT','肥胖分度','肥胖分度','体格发育测评情况'],['WFAT','五分法评价','五分法评价','体格发育测评情况'],['MALNU','营养状况','营养<br />状况','体格发育测评情况']",
                ProgramFixture.PassRuleParams("GetReportSelectItem$#$MedicalReport").Single());
            // widths by the length of the heading; the caries group as two columns
            string widths = ProgramFixture.PassRuleParams("GetHeadWidth$#$Medical@#@-1@#@false@#@false@#@@#@1").Single();
            Assert.StartsWith("[['80px;','身高','1'],['80px;','体重','1'],['80px;','年龄别身高','1']", widths);
            Assert.Contains("['140px;','牙齿','2'],['140px;','该孩子最后一次<br />检查牙齿','2'],['80px;','左眼视力','1']", widths);
            Assert.Contains("['80px;','扁桃体','1','内科']", widths);

            // a report style saved with its items; each item's column on the check-up form
            Alritia.AppFrame.DomDataBase.instance().GetDom("Medical").SelectSingleNode("//FK").InnerXml = "<FO ID='MyStyle' NA='Growth' />";
            // Saves style MyStyle, named Growth, with the items HEIGHT and CARS. The rule answers
            // "1".
            Assert.Equal("1", ProgramFixture.PassRuleParams("SaveReport$#$Medical@#@" + string.Join(s3, "MyStyle", "Growth", "HEIGHT", "CARS")).Single());
            // Reading the style back gives the same joined id, name and items that were saved.
            Assert.Equal(string.Join(s3, "MyStyle", "Growth", "HEIGHT", "CARS"), ProgramFixture.PassRuleParams("GetReportDetails$#$Medical@#@0").Single());
            // Lists the built-in 体检表 first, then the Growth style just saved, each with its form
            // column numbers.
            Assert.Equal("[['体检表',[1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,23,24,25,26,27,28,29]],['Growth',[1,2,3,4,13,14,15]]]", ProgramFixture.PassRuleParams("GetHeadAll$#$Medical@#@").Single());
        }

        [Fact]
        public void CustomPrintCountsEachClassByTheChosenStatistics()
        {
            TwoCheckUps();
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAge0' NA='Last spring' DAY='2025-03-05' /><FO ID='MhAge' NA='Spring check' DAY='2026-03-02' />";
            // Gives the previous records the same class name, so the rule can match them to Suns.
            TestData.Access("update MedicalRecord set bname = 'Suns' where Medicalid = 'MhAge0'");
            string s1 = Alritia.AppFrame.Sp.s1, s3 = Alritia.AppFrame.Sp.s3;
            // Summary items come as code, Sp.s3, label, with RS first and FATNUM next.
            Assert.StartsWith("RS" + s3 + "体检人数" + s1 + "FATNUM" + s3 + "肥胖人数", ProgramFixture.PassRuleParams("GetPrintSummary$#$体检统计").Single());
            // Each head is written as its own code twice, joined by Sp.s3. The heads are joined by
            // Sp.s1.
            string heads = string.Join(s1, new[] { "m_class", "m_RS", "m_LOWNUM", "m_LOWRATE", "m_HEIGHTSUM", "m_COMPARENUM", "m_INCREASENUM", "m_INHEWENUM", "m_RS_1" }.Select(h => h + s3 + h));
            // The arguments are the heads, the check, two flags, and a half-year filter.
            string html = ProgramFixture.PassRuleParams("CustomPrint$#$" + heads + "@#@MhAge@#@1@#@1@#@Spring").Single();
            // the last column counts the check-up a year before
            Assert.Equal(new[] { "Suns", "2", "1", "50.00", "215.00", "1", "1", "2", "2" }, TestData.Row(html, "Suns"));
        }

        [Fact]
        public void CariesChartsMarkEachTooth()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhTooth' NA='Spring check' DAY='2026-03-02' />";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhTooth'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, CAR) values('MhTooth', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, '0120000000000034')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, CAR) values('MhTooth', 'p2', 'Ann', 'Ub1', 'Suns', '女', 4.5, '00000000000000000000')");
            // the detail list: caries, treated, extracted and missing teeth, in two rows of ten
            string list = ProgramFixture.PassRuleParams("CreateQuchimxfenxi$#$MhTooth").Single();
            // Only Tom has a CAR string with marks, and Ann's all-zero string keeps her off the
            // list.
            Assert.Equal(new[] { "1", "Suns", "Tom", "男" }, TestData.Row(list, "Tom").Take(4));
            Assert.DoesNotContain("Ann", list);
            // Each of the four markers occurs once, in this order.
            Assert.Equal(new[] { ">龋<", ">矫<", ">拔<", ">缺<" }, System.Text.RegularExpressions.Regex.Matches(list, ">[龋矫拔缺]<").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value));
            // the chart of one child: 1 a milk tooth (Roman numeral), 2 a permanent tooth (digit)
            string chart = ProgramFixture.PassRuleParams("CreateCarHtml$#$MhTooth@#@p1").Single();
            // Tom's chart shows one cell for each marked tooth.
            Assert.Equal(new[] { "Ⅳ", "3" }, System.Text.RegularExpressions.Regex.Matches(chart, "'>([^<]+)</td>").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ChildrenToRecheckAreListedAndGetANoticeForTheirParents()
        {
            TwoCheckUps();
            // The where part is shared by the list and the parents' notice, so both select the
            // same children.
            string where = "@#@MhAge@#@Medicalid='MhAge' and MALNU<>'正常'@#@";
            string list = ProgramFixture.PassRuleParams("CreateCheckReport$#$MALNUList" + where).Single();
            // Ann's row shows her age, height, weight and the 营养不良 judgement. Tom's MALNU is 正常,
            // so the where clause leaves him out.
            Assert.Equal(new[] { "1", "Suns", "Ann", "女", "5.02", "110", "18", "营养不良" }, TestData.Row(list, "Ann"));
            Assert.Null(TestData.Row(list, "Tom"));
            string notice = ProgramFixture.PassRuleParams("CreateCheckReport$#$MALNUMail" + where).Single();
            // The notice addresses Ann's parents by class and name, and quotes her 110 cm, 18 kg
            // and judgement.
            Assert.Contains("Suns Ann小朋友家长：</p><p>您的孩子在本次体检中身高110cm，体重18kg，评价为营养不良", notice);
            // the specific list of the check-up: children with poor sight, under the check-up's date
            TestData.Access("update MedicalRecord set REEYE = '低常', LEYE = '4.7', REYE = '4.9' where Medicalid = 'MhAge' and pid = 'p1'");
            // The specific list takes its heading date from the check's DAY in MedicalHis.
            string eyes = ProgramFixture.PassRuleParams("CreateSpecificListReport$#$EyeList@#@MhAge").Single();
            Assert.Contains("体检日期：2026-03-02", eyes);
            // Tom's row ends with the left and right eye values just set.
            Assert.Equal(new[] { "1", "Suns", "Tom", "男", "3.11", "4.7", "4.9" }, TestData.Row(eyes, "Tom"));
            Assert.Null(TestData.Row(eyes, "Ann"));
        }

        [Fact]
        public void StatutoryAppendixCountsEachAgeBandAndItsUploadWaitsForRegistration()
        {
            TwoCheckUps();
            // Lists MhAge0 as the earlier spring, so the report can compare Tom and Ann with that
            // check.
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAge0' NA='Last spring' DAY='2025-03-05' /><FO ID='MhAge' NA='Spring check' DAY='2026-03-02' />";
            // The reply is JSON with escaped quotes. The Replace turns \" into ", so plain
            // key-value strings can be searched for.
            string json = ProgramFixture.PassRuleParams("StatisticsReports$#$MhAge@#@@#@1@#@Accessory0to62@#@2026-03-02@#@1@#@0@#@0@#@0@#@2026-03-02").Single().Replace("\\\"", "\"");
            // Tom (3): examined, weight-for-age 中, height-for-age 上, weight-for-height 中, comparable with last spring and grown
            foreach (string key in new[] { "dtjets3", "nldmz3", "sggms3", "sgdmz3", "tgzzkbs3", "tgzzrs3", "dtjets5", "nldmx5", "sggmz5", "sgdmx5", "yyblrs5" })
                Assert.Contains("\"" + key + "\":\"1\"", json);
            // Ann's weight-for-age is 下, so her 中 count stays at 0.
            Assert.Contains("\"nldmz5\":\"0\"", json);
            // The malnutrition list gives Ann's name, sex, age, height with its grade, weight with
            // its grade, and weight-for-height.
            Assert.Contains("\"yybl\":[[\"Ann\",\"女\",\"5.02\",\"110,中\",\"18,下\",\"下\"]]", json);
            // the check-up card of local children: enrolled this school year (Tom and Kim were 3 when they came), examined, mild anaemia, caries; rickets only up to 3
            foreach (System.Xml.XmlElement child in Alritia.AppFrame.DomDataBase.instance().GetDom("Class").SelectNodes("//FO")) child.SetAttribute("LOCATION", "本片");
            // Builds the card for year 2026. The fourth argument, "1" here and "2" below, selects
            // which children are counted.
            string card = ProgramFixture.PassRuleParams("StatisticsSHBReports$#$MhAge@#@eb_jtetbj@#@2026@#@1@#@0@#@").Single().Replace("\\\"", "\"");
            foreach (string figure in new[] { "\"ryets03\":\"2\"", "\"ryets04\":\"1\"", "\"glrs003\":\"1\"", "\"glrs005\":\"1\"", "\"pxqd003\":\"1\"", "\"qcrs003\":\"1\"", "\"qcrs005\":\"0\"", "\"glbscs2\":\"0\"", "\"hjfl00\":\"本市\"}" })
                Assert.Contains(figure, card);
            // Rickets is counted only for the youngest bands, so the key for band 3 never appears.
            Assert.DoesNotContain("glbscs3", card);
            // local children only, or out-of-town ones only (Ann came at 4, Tom and Kim at 3)
            ((System.Xml.XmlElement)Alritia.AppFrame.DomDataBase.instance().GetDom("Class").SelectSingleNode("//FO[@ID='p2']")).SetAttribute("LOCATION", "外埠");
            // Ann is now out-of-town. Option 1 still counts the two local children who came at 3,
            // but no longer Ann.
            card = ProgramFixture.PassRuleParams("StatisticsSHBReports$#$MhAge@#@eb_jtetbj@#@2026@#@1@#@0@#@").Single().Replace("\\\"", "\"");
            Assert.Contains("\"ryets03\":\"2\"", card);
            Assert.Contains("\"ryets04\":\"0\"", card);
            // Option 2 counts only Ann, who came at 4.
            card = ProgramFixture.PassRuleParams("StatisticsSHBReports$#$MhAge@#@eb_jtetbj@#@2026@#@2@#@0@#@").Single().Replace("\\\"", "\"");
            Assert.Contains("\"ryets03\":\"0\"", card);
            Assert.Contains("\"ryets04\":\"1\"", card);
            // importing into a report that has no saved table this year: nothing to import
            Assert.Equal("1", ProgramFixture.PassRuleParams("ImportSHBData$#$eb_jtetbj@#@1@#@").Single());
            // a table that is not a tooth report is saved without a tooth type
            Assert.Matches("^[1-9][0-9]*$", ProgramFixture.PassRuleParams("SaveStatisticsSHBReports$#$MhAge@#@eb_card@#@Card@#@<table></table>@#@2026@#@1@#@@#@@#@2026-03-02").Single());
            // sending the reports needs a registered product
            Assert.Equal("-1", ProgramFixture.PassRuleParams("reportData$#$2026@#@nurse@#@pw").Single());
            Assert.Equal("-1", ProgramFixture.PassRuleParams("exportData$#$nurse@#@2026").Single());
            // saving the figures of the year signs them with the registered product number
            Assert.ThrowsAny<System.Exception>(() => ProgramFixture.PassRuleParams("SaveSubmitReport$#$2026" + Alritia.AppFrame.Sp.s1 + "shanghai" + Alritia.AppFrame.Sp.s4 + "a" + Alritia.AppFrame.Sp.s4 + "b"));
            // Each of these rules answers "-3" in this set-up.
            foreach (string send in new[] { "UploadSHBReport", "ExportSHBReport", "GetCheckFileInfo" })
                Assert.Equal("-3", ProgramFixture.PassRuleParams(send + "$#$2026").Single());

            // the reporting settings reach the page, with defaults for the ones not kept
            Assert.Equal("1", ProgramFixture.PassRuleParams("SaveSHBReportsSystem$#$<Config dljgmc=\"Sunny\" timeout=\"20\" /><Datas><Data id=\"a\" type=\"1\" name=\"Kids\" url=\"u\" /></Datas>").Single());
            string settings = ProgramFixture.PassRuleParams("getstrSHB").Single();
            // Only dljgmc and timeout were given, and the other keys come back with empty values.
            Assert.StartsWith("Global.objsblogin={'dljgmc':'Sunny','timeout':'20','regioncode':'','regionname':'',", settings);
            // The Data element with id a and type 1 becomes the key a1, holding its name and url.
            Assert.EndsWith("};Global.objsbconfig={'a1':['Kids','u']};", settings);
        }

        [Fact]
        public void StatutoryFitnessReportCountsLevelsAndScoresPerAgeBand()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAge' NA='Spring check' DAY='2026-03-02' />";
            // p1, aged 3.5, is excellent and has scores. p2, aged 4.2, has no results, so he is
            // only on the roll.
            TestData.Access("delete from PhysicalRecord where Physicalid = 'PhShb'",
                "insert into PhysicalRecord(Physicalid, pid, age, [level], SHEWE, SSOFTBALL) values('PhShb', 'p1', 3.5, '优秀级', '5分', 4), ('PhShb', 'p2', 4.2, null, null, null)");
            // Passes PhShb and "tizhi", so the fitness figures are counted from PhysicalRecord.
            string json = ProgramFixture.PassRuleParams("StatisticsReports$#$MhAge@#@PhShb@#@2@#@tizhi@#@2026-03-02@#@1@#@0@#@0@#@0@#@2026-03-02").Single().Replace("\\\"", "\"");
            // 3-year-olds: on the roll, tested, excellent, weight-for-height 5 points, softball 4 points; untested children only on the roll
            foreach (string key in new[] { "zyets03", "jcrs003", "jczpyl3", "sgtzz53", "wqzy4f3", "zyets04" })
                Assert.Contains("\"" + key + "\":\"1\"", json);
            // The 4-year-old is on the roll but untested, so the tested count for band 4 is 0.
            Assert.Contains("\"jcrs004\":\"0\"", json);
        }

        [Fact]
        public void YearReportsFillTheirTemplatesPerAgeBand()
        {
            TwoCheckUps();
            // A fitness check listed under its own day in PhysicalHis.
            Alritia.AppFrame.DomDataBase.instance().GetDom("PhysicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='PhYear' NA='Fitness' DAY='2026-04-02' />";
            TestData.Access("delete from PhysicalRecord where Physicalid = 'PhYear'",
                "insert into PhysicalRecord(Physicalid, pid, age, [level], SHEWE, SSOFTBALL) values('PhYear', 'p1', 3.5, '优秀级', '5分', 4), ('PhYear', 'p2', 4.2, null, null, null)");
            // the shipped templates, a row per age band: check-ups (records, measured, without a gain judged, measured, grades …)
            string checkUps = ProgramFixture.PassRuleParams("S_Report1$#$MhAge@#@MhAge0@#@2026").Single();
            Assert.Contains("<td>2026年度</td>", checkUps);
            // The 3-year row counts Tom: records, measured, without a gain judged, then the next
            // counts.
            Assert.Contains("<tr><td>3岁</td><td>1</td><td>1</td><td>0</td><td>1</td><td></td><td>1</td>", checkUps);
            // teeth (examined, with caries, caries …), then per sex the children of the classes: all, 全托, 日托, 混托
            string teeth = ProgramFixture.PassRuleParams("S_Report2$#$MhAge@#@MhAge0@#@2026").Single();
            // Tom is examined and has caries, with the caries count 2 from CAR1.
            Assert.Contains("<tr><td>3岁</td><td>1</td><td>1</td><td>2</td>", teeth);
            // The last group counts the roster's three children, then Tom as 全托 and Ann and Kim as
            // 日托.
            Assert.Contains("<td>3</td><td>1</td><td>2</td><td>0</td></tr>", teeth);
            // fitness (on the roll, tested, weight-for-height grades …)
            string fitness = ProgramFixture.PassRuleParams("S_Report3$#$PhYear").Single();
            // The 3-year row: p1 on the roll and tested, with the weight-for-height grade counted
            // in its column.
            Assert.Contains("<tr><td>3岁</td><td>1</td><td>1</td><td>&nbsp;</td><td>&nbsp;</td><td>1</td>", fitness);
            // p2 is on the roll at 4 but was not tested.
            Assert.Contains("<tr><td>4岁</td><td>1</td><td>&nbsp;</td>", fitness);
            // the level columns count the children at each level: excellent, good, pass
            Assert.Contains("<td>1</td><td>&nbsp;</td><td>&nbsp;</td></tr><tr><td>4岁</td>", fitness);
        }

        [Fact]
        public void ReportTemplatesAreFilledFromTheSavedFiguresOrTheMonthlyStaffing()
        {
            // The saved figures for 2026: report shanghai with PARNUM 2 and the values a and b.
            Alritia.AppFrame.DomDataBase.instance().GetDom("SubmitReport").SelectSingleNode("//FK").InnerXml = "<KI ID='2026'><FO ID='shanghai' PARNUM='2'><CE>a</CE><CE>b</CE></FO></KI>";
            // Each template row stores the HTML body, the print type and the number of
            // placeholders.
            const string template = "insert into ReportHtml(tableid, tablename, tablebody, printtype, parnum) values";
            // Deleting Duty_Member rows for 2026 first means only the staffing rows inserted below
            // are averaged.
            TestData.Access("delete from ReportHtml where tableid in ('shanghai', 'baojianyuan')", "delete from Duty_Member where ATTID like 'at2026%'",
                template + "('shanghai', '上海', '<table>niandu {0}-{1}</table>', 'A4', 2)",
                template + "('baojianyuan', '保健员', '<table>{26}|{27}|{28}|{31}|{38}</table>', 'A4', 41)",
                // two months staffed: three boys of 3 and a girl of 4 in all
                "insert into Duty_Member(ATTID, pid, sex, age) values('at202607', 'p1', '男', 3.5), ('at202607', 'p2', '男', 3.5), ('at202606', 'p1', '男', 3.5), ('at202606', 'p3', '女', 4.2)");
            // The body is filled from the saved figures: "niandu" becomes the year, {0} becomes a
            // and {1} becomes b.
            Assert.Equal("<table onkeyup='Changed(this, -3)' >2026 a-b</table>", ProgramFixture.PassRuleParams("GetReportHtml$#$shanghai@#@2026@#@").Single());
            // monthly averages by age and sex, in whole children
            Assert.Equal("<table onkeyup='Changed(this, 0)' >1|1|0|0|1</table>", ProgramFixture.PassRuleParams("GetReportHtml$#$baojianyuan@#@2026@#@2026-07").Single());
            // the statutory staffing report of the year to August: the same averages, rounded up
            string json = ProgramFixture.PassRuleParams("StatisticsSHBReports$#$MhNone@#@eb_bjryqk_2008@#@2026@#@1@#@0@#@").Single().Replace("\\\"", "\"");
            foreach (string figure in new[] { "\"stetn03\":\"2\"", "\"stetf04\":\"1\"", "\"stetf03\":\"0\"", "\"bjryzs\":\"\"", "\"yyyymm\":\"2026\"}" })
                Assert.Contains(figure, json);
        }
    }
}
