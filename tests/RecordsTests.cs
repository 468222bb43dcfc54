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
        public RecordsTests(ProgramFixture program) { this.program = program; }

        private static XmlDocument Dom(string name) { return DomDataBase.instance().GetDom(name); }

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
            ProgramFixture.PassRuleParams("ResetMemberClass$#$1@#@0@#@c1@#@Ub2");
            Assert.Equal("Ub2", Dom("Class").SelectSingleNode("//FO[@ID='c1']").ParentNode.Attributes["ID"].Value);
            XmlElement move = (XmlElement)Dom("Redeploy").SelectSingleNode("//FO[@ID='c1']/RE");
            Assert.Equal(new[] { "Ub1", "Suns", "Ub2", "Moons", "1", "Updefault" }, new[] { "CLID", "CLNAME", "NCLID", "NCLNAME", "OPT", "CRID" }.Select(move.GetAttribute));

            // whole classes swap their children
            Assert.Equal("1", ProgramFixture.PassRuleParams("MassChangeClasses$#$Ub1" + Sp.s3 + "Ub2@#@Ub2" + Sp.s3 + "Ub1").Single());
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
        public void PersonSearchListsMatchesAndShowsTheOnlyMatchWithItsCheckUps()
        {
            const string details = " NATION='汉族' JDAY='2025-09-01' JT='日托' CHA='0' ADD='' HT='' EMAIL='' FA='' FAO='' FAT='' MO='' MOO='' MOT='' OCONTACT='' OTEL='' HR='' DISEASE='' ALLERGY='' LOCATION='本市'";
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom Lee' SEX='男' BDAY='2022-03-10'" + details + " /><FO ID='c2' NA='Tim Lee' SEX='男' BDAY='2021-05-02'" + details + " /></KI>";
            Dom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhSpring' NA='Spring check' DAY='2026-03-02' />";
            string error;
            Alritia.Sylenex.AccessSQL.ExecuteNonQuery("delete from MedicalRecord where pid in ('c1', 'c2')", out error);
            Alritia.Sylenex.AccessSQL.ExecuteNonQuery("insert into MedicalRecord(Medicalid, pid, pname, age, HEIGHT, WEIGHT, AGEHE) values('MhSpring', 'c1', 'Tom Lee', 4, 105.5, 21, '中')", out error);
            Assert.Equal("", error);

            string[] both = ProgramFixture.PassRuleParams("searchPerson$#$0@#@Lee@#@男@#@@#@@#@不选择@#@不选择@#@不选择@#@@#@@#@-1").Single().Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
            Assert.Equal("1", both[0]);
            Assert.StartsWith("[['c1','Suns','Tom Lee','男','", both[1]);
            Assert.Contains("['c2','Suns','Tim Lee','男','", both[1]);

            string tom = ProgramFixture.PassRuleParams("searchPerson$#$0@#@Tom@#@-1@#@@#@20221231@#@不选择@#@不选择@#@汉族@#@@#@@#@-1").Single();
            Assert.Contains("儿童历年信息总汇表", tom);
            Assert.Contains("体检信息(Tom Lee)", tom);
            Assert.Contains("105.5", tom);
            Assert.Empty(ProgramFixture.PassRuleParams("searchPerson$#$0@#@Tom@#@女@#@@#@@#@不选择@#@不选择@#@不选择@#@@#@@#@-1"));
        }
    }
}
