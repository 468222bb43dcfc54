/*
 * Checks the yearly attendance report and the monthly attendance print against one seeded month.
 * March replaces all Duty_Class and Duty_Member rows with data for At202603 and enters that id in
 * the Attendance document. The test then compares single table rows, picked out by a label through
 * TestData.Row, with the expected cells.
 */
using System.Linq;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Attendance and night-duty reports from Duty_Class / Duty_Member and the Attendance documents.
    /// </summary>
    [Collection("program")]
    public class AttendanceTests
    {
        private readonly ProgramFixture program;
        public AttendanceTests(ProgramFixture program) { this.program = program; }

        private static void March()
        {
            DomDataBase.instance().GetDom("Attendance").SelectSingleNode("//FK").InnerXml = "<FO ID='At202603' SATD='21' />";
            // These deletes have no where clause, so every earlier row is removed and only this
            // month's rows enter the counts; the rows with CNO 98 and 99 carry the girls and total
            // figures.
            TestData.Access("delete from Duty_Class", "delete from Duty_Member",
                "insert into Duty_Class(ATTID, CLASSID, CLASSNAME, CNO, TON, SATD, SATN, AATN, ATTR, BJ, SJ, QT) values('At202603', 'Ub1', 'Suns', 1, 2, 21, 42, 39, 92.86, 1, 1, 1)",
                "insert into Duty_Class(ATTID, CLASSID, CLASSNAME, CNO, TON, SATD, SATN, AATN, ATTR, BJ, SJ, QT) values('At202603', 'At202603GIRL', 'Girls', 98, 1, 21, 21, 20, 95.24, 1, 0, 0)",
                "insert into Duty_Class(ATTID, CLASSID, CLASSNAME, CNO, TON, SATD, SATN, AATN, ATTR, BJ, SJ, QT) values('At202603', 'At202603TOTAL', 'All', 99, 2, 21, 42, 39, 92.86, 1, 1, 1)",
                "insert into Duty_Member(ATTID, CLASSID, pid, pname, sex, age) values('At202603', 'Ub1', 'p1', 'Amy', '女', 4.2)",
                "insert into Duty_Member(ATTID, CLASSID, pid, pname, sex, age) values('At202603', 'Ub1', 'p2', 'Bob', '男', 3.5)");
        }

        [Fact]
        public void MonthlyAttendanceIsCountedPerClassAndYear()
        {
            March();
            string year = ProgramFixture.PassRuleParams("AttendReport$#$2026@#@0@#@1111111111111111").Single();
            // The 2.38 cells are each count of 1 out of 42 expected attendances (1 / 42 = 2.38 %),
            // and the last cell 3 is 1 + 1 + 1.
            Assert.Equal(new[] { "三月", "2", "21", "42", "39", "92.86", "1", "2.38", "1", "2.38", "1", "2.38", "3" }, TestData.Row(year, "三月"));
            Assert.Equal(new[] { "合计", "2", "21", "42", "39", "92.86", "1", "2.38", "1", "2.38", "1", "2.38", "3" }, TestData.Row(year, "合计"));

            string month = ProgramFixture.PassRuleParams("AttendancePrint$#$At202603@#@1@#@0").Single();
            Assert.Equal(new[] { "1", "Suns", "2", "&nbsp;", "&nbsp;", "1", "1", "&nbsp;", "&nbsp;", "42", "1", "2.38", "1", "2.38", "1", "2.38", "39", "92.86" }, TestData.Row(month, "Suns"));
            // For Girls the share is taken of its own 21, so 1 / 21 gives 4.76 and the zero counts
            // give 0.00.
            Assert.Equal(new[] { "2", "Girls", "1", "&nbsp;", "&nbsp;", "&nbsp;", "1", "&nbsp;", "&nbsp;", "21", "1", "4.76", "0", "0.00", "0", "0.00", "20", "95.24" }, TestData.Row(month, "Girls"));
            // With no Attendance entry At202604, the print returns no script at all.
            Assert.Empty(ProgramFixture.PassRuleParams("AttendancePrint$#$At202604@#@1@#@0"));
        }
    }
}
