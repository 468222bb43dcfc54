using System.Xml;
using Alritia.AppFrame;
using Xunit;
using AccessSQL = Alritia.Sylenex.AccessSQL;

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

        private static void Execute(string sql)
        {
            string error;
            AccessSQL.ExecuteNonQuery(sql, out error);
            Assert.True(error == "", error);
        }

        private static string Scalar(string sql)
        {
            string error;
            return AccessSQL.ExecuteScalar(sql, out error).ToString();
        }

        [Fact]
        public void ClassListOfACheckComesFromItsRecords()
        {
            Execute("delete from MedicalRecord where Medicalid = 'MhRead'");
            Execute("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p1', 'Ann', 'Ub1', 'Sunflowers')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p2', 'Bob', 'Ub1', 'Sunflowers')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname, bid, bname) values('MhRead', 'p3', 'Cid', 'Ub2', 'Roses')");
            XmlDocument his = DomDataBase.instance().GetDom("MedicalHis");
            his.SelectSingleNode("//FK").InnerXml = "<FO ID='MhRead' NA='Spring check' DAY='2026-03-02' />";

            string[] scripts = ProgramFixture.PassRuleParams("GetClassArray$#$MhRead@#@0");

            Assert.Equal(new[] { "[['Sunflowers','Ub1'],['Roses','Ub2']]" }, scripts);
        }

        [Fact]
        public void RemovingMembersFromACheckDeletesTheirRecordsOnly()
        {
            Execute("delete from MedicalRecord where Medicalid in ('MhDel', 'MhOther')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p1', 'Ann')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p2', 'O''Neil')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname) values('MhDel', 'p3', 'Cid')");
            Execute("insert into MedicalRecord(Medicalid, pid, pname) values('MhOther', 'p1', 'Ann')");

            ProgramFixture.PassRuleParams("delMedicalPhysicalMember$#$5_2@#@MhDel@#@p1" + Sp.s3 + "p2");

            Assert.Equal("p3", Scalar("select pid from MedicalRecord where Medicalid = 'MhDel'"));
            Assert.Equal("1", Scalar("select count(1) from MedicalRecord where Medicalid = 'MhDel'"));
            Assert.Equal("1", Scalar("select count(1) from MedicalRecord where Medicalid = 'MhOther'"));
        }
    }
}
