/*
 * Tests that seed MedicalRecord rows in the Access database through TestData.Access, sometimes set
 * the MedicalHis document's FK node to name the checks involved, and then send one rule call
 * through ProgramFixture.PassRuleParams. The call is the rule name, then $#$, then its arguments
 * joined by @#@. Each test then asserts either on the scripts that call returns or on rows read
 * back with TestData.AccessValue. Being in the xUnit collection "program", these tests are not run
 * in parallel with other tests of that collection.
 */
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Sylenex jobs on the Access database (SylenexData.db in the user archive), through the Jet
    /// replacement.
    /// </summary>
    [Collection("program")]
    public class AccessDataTests
    {
        private readonly ProgramFixture program;
        public AccessDataTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void ClassListOfACheckComesFromItsRecords()
        {
            // The rows of this check are deleted first so rows left by an earlier run, with the
            // same Medicalid, do not add to the class list.
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhRead'");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p1', 'Ann', 'Ub1', 'Sunflowers')");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p2', 'Bob', 'Ub1', 'Sunflowers')");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p3', 'Cid', 'Ub2', 'Roses')");
            XmlDocument his = DomDataBase.instance().GetDom("MedicalHis");
            // The check is also entered in the MedicalHis document, so it is known there as well
            // as in the table.
            his.SelectSingleNode("//FK").InnerXml = "<FO ID='MhRead' NA='Spring check' DAY='2026-03-02' />";

            string[] scripts = ProgramFixture.PassRuleParams("GetClassArray$#$MhRead@#@0");

            // One script is expected: p1 and p2 share Ub1, so Sunflowers appears once. Classes
            // come in the order the rows were inserted, each given as name then id.
            Assert.Equal(new[] { "[['Sunflowers','Ub1'],['Roses','Ub2']]" }, scripts);
        }

        [Fact]
        public void CariesChartIsTakenOverFromTheLastAutumnCheckUp()
        {
            // Two checks, an autumn one on 2025-10-10 and a spring one on 2026-03-02, so the
            // spring check has an earlier autumn check to take values from.
            DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhAutumn' NA='Autumn check' DAY='2025-10-10' /><FO ID='MhSpring' NA='Spring check' DAY='2026-03-02' />";
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhAutumn', 'MhSpring')",
                "insert into MedicalRecord(Medicalid, pid, car) values('MhAutumn', 'p1', '01100000000000000000'), ('MhAutumn', 'p2', '00000000000000000001')",
                "insert into MedicalRecord(Medicalid, pid, car) values('MhSpring', 'p1', null), ('MhSpring', 'p2', '10000000000000000000')");

            ProgramFixture.PassRuleParams("SyncClassCAR$#$MhSpring");

            // p1's car was null in the spring check, so it gets the autumn value
            // "01100000000000000000".
            Assert.Equal("01100000000000000000", TestData.AccessValue("select car from MedicalRecord where Medicalid = 'MhSpring' and pid = 'p1'"));
            // p2 already had a spring value, so it keeps "10000000000000000000" rather than
            // autumn's "00000000000000000001".
            Assert.Equal("10000000000000000000", TestData.AccessValue("select car from MedicalRecord where Medicalid = 'MhSpring' and pid = 'p2'"));
        }

        [Fact]
        public void RemovingMembersFromACheckDeletesTheirRecordsOnly()
        {
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhDel', 'MhOther')");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p1', 'Ann')");
            // The doubled quote is SQL escaping, so p2 is stored with the name O'Neil and a name
            // containing a quote is among the rows to delete.
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p2', 'O''Neil')");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p3', 'Cid')");
            TestData.Access("insert into MedicalRecord(Medicalid, pid, pname) values('MhOther', 'p1', 'Ann')");

            // The members p1 and p2 of check MhDel are passed as one argument, joined by Sp.s3.
            ProgramFixture.PassRuleParams("delMedicalPhysicalMember$#$5_2@#@MhDel@#@p1" + Sp.s3 + "p2");

            Assert.Equal("p3", TestData.AccessValue("select pid from MedicalRecord where Medicalid = 'MhDel'"));
            Assert.Equal("1", TestData.AccessValue("select count(1) from MedicalRecord where Medicalid = 'MhDel'"));
            // MhOther still has its p1 row although p1 was removed from MhDel, so the delete is
            // limited to the named check.
            Assert.Equal("1", TestData.AccessValue("select count(1) from MedicalRecord where Medicalid = 'MhOther'"));
        }
    }
}
