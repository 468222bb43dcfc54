using System.Linq;
using Xunit;
using AccessSQL = Alritia.Sylenex.AccessSQL;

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

        private static void Execute(params string[] sql)
        {
            foreach (string s in sql)
            {
                string error;
                AccessSQL.ExecuteNonQuery(s, out error);
                Assert.True(error == "", error);
            }
        }

        private const string Columns = "insert into MedicalRecord(Medicalid, pid, bid, bname, HEIGHT, AGEWE, AGEHE, HEWE, MALNU, FAT, INWEIGHT, INHEIGHT, INHEWE) values";

        [Fact]
        public void CheckIsSummedPerClassWithGrowthAgainstTheComparableChildren()
        {
            Execute("delete from MedicalRecord where Medicalid = 'MhGather'",
                Columns + "('MhGather', 'p1', 'Ub1', 'Suns', 105, '中', '中', '中', null, '正常', 1.2, 3.1, '合格')",
                Columns + "('MhGather', 'p2', 'Ub1', 'Suns', 100, '下', '中', '下', '低体重', null, -0.2, 2.0, '不合格')",
                Columns + "('MhGather', 'p3', 'Ub1', 'Suns', null, null, null, null, null, null, null, null, null)",
                Columns + "('MhGather', 'p4', 'Ub2', 'Moons', 110, '上', '上', '上', null, '肥胖', null, null, null)",
                Columns + "('MhGather', 'p5', 'Ubunknown', '未分班', 98, '中', '中', '中', null, '正常', 0.5, 1.0, '合格')");
            string html = ProgramFixture.PassRuleParams("MedicalGatherForClass$#$MhGather@#@Gather").Single();
            Assert.Equal(new[] { "Suns", "3", "2", "66.67", "1", "1", "&nbsp;", "&nbsp;", "2", "&nbsp;", "1", "1", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "50", "1", "50", "2", "1", "50" }, AttendanceTests.Row(html, "Suns"));
            Assert.Equal(new[] { "Moons", "1", "1", "100", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;", "&nbsp;" }, AttendanceTests.Row(html, "Moons"));
            Assert.NotNull(AttendanceTests.Row(html, "未分班"));
            Assert.Equal(new[] { "合&nbsp计", "5", "4", "80", "1", "2", "1", "&nbsp;", "3", "1", "1", "2", "1", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1", "50", "2", "66.67", "3", "2", "66.67" }, AttendanceTests.Row(html, "合&nbsp计"));
        }
    }
}
