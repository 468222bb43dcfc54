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
        public ReportTests(ProgramFixture program) { this.program = program; }

        private const string Columns = "insert into MedicalRecord(Medicalid, pid, bid, bname, HEIGHT, AGEWE, AGEHE, HEWE, MALNU, FAT, INWEIGHT, INHEIGHT, INHEWE) values";

        [Fact]
        public void CheckIsSummedPerClassWithGrowthAgainstTheComparableChildren()
        {
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhGather'",
                Columns + "('MhGather', 'p1', 'Ub1', 'Suns', 105, '中', '中', '中', null, '正常', 1.2, 3.1, '合格')",
                Columns + "('MhGather', 'p2', 'Ub1', 'Suns', 100, '下', '中', '下', '低体重', null, -0.2, 2.0, '不合格')",
                Columns + "('MhGather', 'p3', 'Ub1', 'Suns', null, null, null, null, null, null, null, null, null)",
                Columns + "('MhGather', 'p4', 'Ub2', 'Moons', 110, '上', '上', '上', null, '肥胖', null, null, null)",
                Columns + "('MhGather', 'p5', 'Ubunknown', '未分班', 98, '中', '中', '中', null, '正常', 0.5, 1.0, '合格')");
            string html = ProgramFixture.PassRuleParams("MedicalGatherForClass$#$MhGather@#@Gather").Single();
            Assert.Equal(new[] { "Suns", "3", "2", "66.67", "1", "1", "&nbsp;", "&nbsp;", "2", "&nbsp;", "1", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "50", "1", "50", "2", "1", "50" }, TestData.Row(html, "Suns"));
            Assert.Equal(new[] { "Moons", "1", "1", "100", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;" }, TestData.Row(html, "Moons"));
            Assert.NotNull(TestData.Row(html, "未分班"));
            Assert.Equal(new[] { "合&nbsp计", "5", "4", "80", "1", "2", "1", "&nbsp;", "3", "1", "1", "2", "1", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1", "50", "2", "66.67", "3", "2", "66.67" }, TestData.Row(html, "合&nbsp计"));
        }

        [Fact]
        public void PersonalReportShowsTheChildsCheckUp()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhP1' NA='Spring check' DAY='2026-03-02' />";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhP1'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, age, rday, HEIGHT, WEIGHT, AGEHE, AGEWE, HEWE, HEMATIN, REHEMATIN, CAR1, FAT, MALNU) "
                + "values('MhP1', 'p1', 'Tom', 'Ub1', 'Suns', '男', '2022-03-10', 3.11, '2026-03-02', 105, 21, '中', '中上', '上', 118, '正常', 2, '轻度肥胖(26.51)', null)");
            string html = ProgramFixture.PassRuleParams("PersonEvaluationReport$#$2026-03-02@#@MhP1@#@-1@#@-1@#@p1@#@1").Single();
            Assert.Contains("<td colspan='2' style='border-bottom: solid 2px black;'>姓名：Tom</td>", html);
            Assert.Equal(new[] { "年龄：", "3.11", "体检日期：", new System.DateTime(2026, 3, 2).ToString(), "身高(cm)：", "105", "体重(kg)：", "21" }, TestData.Row(html, "年龄："));
            // BMI is weight over height squared
            Assert.Equal(new[] { "年龄别身高：", "中", "年龄别体重：", "中上", "身高别体重：", "上", "BMI：", "19.048" }, TestData.Row(html, "年龄别身高："));
            Assert.Contains("体检评价：</td><td colspan='7' style='text-align:left;'> 贫血：正常</td>", html);
            // no fitness test chosen: its part is hidden
            Assert.Contains("<tr style='display:none;'><td colspan='8' style='text-align:left;font-weight: bold; '>体质测试评价</td>", html);
        }

        [Fact]
        public void CariesAreListedPerChild()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhCar' NA='Spring check' DAY='2026-03-02'><CLASS ID='Ub1' NA='Suns' /></FO>";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhCar'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, CAR1, CAR2, CAR3, CAR) values('MhCar', 'p1', 'Tom', 'Ub1', 'Suns', '男', '2022-03-10', 3, 1, 2, '01100000000000000000')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, CAR1, CAR2, CAR3, CAR) values('MhCar', 'p2', 'Ann', 'Ub1', 'Suns', '女', '2021-12-01', 0, 0, 0, '00000000000000000000')");
            string html = ProgramFixture.PassRuleParams("CreateQuchifenxi$#$MhCar").Single();
            // boys first (Jet sorts a true comparison first), each with the caries, treated and new counts
            Assert.Equal(new[] { "1", "Tom", "男" }, TestData.Row(html, "Tom").Take(3));
            Assert.Equal(new[] { "3", "1", "2" }, TestData.Row(html, "Tom").Skip(6));
            Assert.Equal("2", TestData.Row(html, "Ann")[0]);
            Assert.Contains("体检率：2/2= 100.00%", html);
            Assert.Contains("1人 &nbsp;&nbsp; 1/2=50.00% &nbsp;&nbsp; 1人 &nbsp;&nbsp; 1/1=100.00%", html);
        }

        [Fact]
        public void LowVisionChildrenAreListedAndGetReferralSlips()
        {
            Alritia.AppFrame.DomDataBase.instance().GetDom("School").SelectSingleNode("//Name").InnerText = "Sunny";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhEye'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, LEYE, REYE, REEYE) values('MhEye', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, '4.7', '1', '低常')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, LEYE, REYE, REEYE) values('MhEye', 'p2', 'Ann', 'Ub1', 'Suns', '女', 4.5, '5.0', '5.0', '正常')");
            Assert.Equal("[['Suns_Tom','p1']]", ProgramFixture.PassRuleParams("GetEyeList$#$eye@#@MhEye@#@Medicalid='MhEye' and REEYE='低常'").Single());
            string slips = ProgramFixture.PassRuleParams("CreateEyeBill$#$MhEye@#@-1").Single();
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
            Alritia.AppFrame.DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhBody' NA='Spring check' DAY='2026-03-02'><CLASS ID='Ub1' NA='Suns' /></FO>";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhBody'",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, 105, 17, '正常', '中', '中', '中')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p2', 'Ann', 'Ub1', 'Suns', '女', 4.5, 104, 19, '超重', '中上', '中上', '上')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, HEIGHT, WEIGHT, FAT, AGEHE, AGEWE, HEWE) values('MhBody', 'p3', 'Kim', 'Ub1', 'Suns', '女', 3.2, 99, 15, '正常', '中', '中', '中')");
            string html = ProgramFixture.PassRuleParams("TizhifenxiReport$#$MhBody").Single();
            // per age band: normal boys, normal girls, overweight boys, overweight girls …; the class spans its bands
            Assert.Equal(new[] { "Suns", "3", "3-4岁", "&nbsp;", "1", "&nbsp;", "&nbsp;" }, TestData.Row(html, "3-4岁").Take(7));
            Assert.Equal(new[] { "4-5岁", "1", "&nbsp;", "&nbsp;", "1" }, TestData.Row(html, "4-5岁").Take(5));
            Assert.Null(TestData.Row(html, "5-6岁"));
        }
    }
}
