/*
 * Checks the program's growth, anaemia and obesity grading by sending page calls through the
 * shared window and comparing the one script each call sends back. The first two tests grade a
 * child's measurements and a haemoglobin value from the numbers in the call alone. The obesity
 * tests write the Class and FatRecord documents in DomDataBase first. The list calls then read
 * those documents, so each of those tests depends on the children and records it has just written.
 */
using System.Linq;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Growth, anaemia and obesity grading against the MedicalStandard document.
    /// </summary>
    [Collection("program")]
    public class GrowthTests
    {
        /// <summary>
        /// The shared fixture's constructor waits until the window is shown, so every call below
        /// reaches a running program.
        /// </summary>
        private readonly ProgramFixture program;
        public GrowthTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Single() throws unless the call sent back exactly one script, so a call that sends none
        /// or several fails here rather than in an assertion.
        /// </summary>
        private static string Call(string call) { return ProgramFixture.PassRuleParams(call).Single(); }

        [Fact]
        public void ChildIsGradedByAgeHeightAndWeight()
        {
            // The call passes age 4, sex 男, height 105 and weight 21 after the call name. The six
            // expected grades are joined with Sp.s3. The obesity grade's percentage follows from
            // the standard weight of 16.6 shown by SearchFatness: (21 − 16.6) / 16.6 = 26.506…,
            // rounded to 26.51.
            Assert.Equal(string.Join(Sp.s3, "中", "中上", "上", "轻度(26.51)", "肥胖", ""), Call("EvaluateMedicalWhenJoin$#$4@#@男@#@105@#@21"));
            // the limits belong to the lower grade; no weight-for-height row: no obesity grading
            Assert.Equal(string.Join(Sp.s3, "下", "下", "", "", "", ""), Call("EvaluateMedicalWhenJoin$#$4@#@女@#@94.7@#@12.9"));
            // 94.8 cm and 13 kg are each one step above the previous row's limits and move up to
            // 中下, so 94.7 and 12.9 are the highest values still graded 下.
            Assert.Equal(string.Join(Sp.s3, "中下", "中下", "", "", "", ""), Call("EvaluateMedicalWhenJoin$#$4@#@女@#@94.8@#@13"));
            // At the same age and height, 17 kg grades 中 throughout and 正常 for both obesity
            // fields.
            Assert.Equal(string.Join(Sp.s3, "中", "中", "中", "正常", "正常", ""), Call("EvaluateMedicalWhenJoin$#$4@#@男@#@105@#@17"));
            // 13 kg lowers the weight grades to 下 and fills the sixth field with 消瘦, which is
            // empty for heavier children.
            Assert.Equal(string.Join(Sp.s3, "中", "下", "下", "正常", "正常", "消瘦"), Call("EvaluateMedicalWhenJoin$#$4@#@男@#@105@#@13"));
        }

        /// <summary>
        /// A limit belongs to the worse grade: 110 is graded 轻度 while 110.5 is already 正常.
        /// </summary>
        [Fact]
        public void HaemoglobinIsGradedByItsLimits()
        {
            Assert.Equal("轻度", Call("EvaluateHematin$#$110"));
            Assert.Equal("正常", Call("EvaluateHematin$#$110.5"));
            // 55 falls far enough below the limits to reach 重度.
            Assert.Equal("重度", Call("EvaluateHematin$#$55"));
        }

        [Fact]
        public void ObesityListShowsOpenCasesOfTheChosenGrade()
        {
            // c1 and c2 are put into class Ub1. The FatRecord entries below refer to them by ID
            // and leave their own name fields empty, so the names in the list must come from this
            // Class document.
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' /><FO ID='c2' NA='Ann' SEX='女' BDAY='2022-01-02' /></KI>";
            // c2's case is closed (CLOSE='1') and c1's is open. c1's last record (轻度, 上) replaced
            // an earlier 超重 record.
            DomDataBase.instance().GetDom("FatRecord").SelectSingleNode("//FK").InnerXml = "<FO ID='FrManage' DAY='2026-01-10'>"
                + "<PE ID='c2' NA='' SEX='' BDAY='' CNAME='' CID='' MT='肥胖' CLOSE='1'><RE DAY='2026-03-10' WE='21' HE='105' FAT='轻度' WFAT='上' /></PE>"
                + "<PE ID='c1' NA='' SEX='' BDAY='' CNAME='' CID='' MT='肥胖'><RE DAY='2026-01-10' WE='20' HE='104' FAT='超重' WFAT='中上' /><RE DAY='2026-03-10' WE='21' HE='105' FAT='轻度' WFAT='上' /></PE></FO>";
            // The fifth argument 0 selects open cases. The result is split on Sp.s1 into the row
            // array first and the HTML table second.
            string[] open = Call("GetFatGridDetailinfo$#$@#@@#@@#@轻度@#@0@#@0@#@@#@").Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
            // c1's row starts with its ID, the class name and the child's name and sex taken from
            // Class.
            Assert.StartsWith("[['c1','Suns','Tom','男','", open[0]);
            // The last record's grades close the row, followed by three empty fields.
            Assert.EndsWith("','肥胖','轻度','上','','','']]", open[0]);
            // The HTML table holds exactly one row, matching the single open case in the array.
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(open[1], "<tr ").Count);
            // the closed case, and the earlier grade that no longer holds
            Assert.Contains("'Ann'", Call("GetFatGridDetailinfo$#$@#@@#@@#@轻度@#@1@#@0@#@@#@"));
            // No open case has 超重 as its current grade, so the array is empty even though c1 once
            // had that grade.
            Assert.StartsWith("[]", Call("GetFatGridDetailinfo$#$@#@@#@@#@超重@#@0@#@0@#@@#@"));

            // the tables' heads have a column for each cell of their rows; the grade carries one percentage
            foreach (string table in new[] { "GetFatGridDetailinfo$#$@#@2026-01-01@#@2026-12-31@#@@#@0@#@1@#@@#@", "GetFatGridDetailinfo$#$@#@2026-01-01@#@2026-12-31@#@@#@0@#@2@#@@#@",
                "GetFatDetailinfo$#$2026-01-01@#@2026-04-30@#@0@#@0@#@FrManage@#@1", "GetFatDetailinfo$#$2026-01-01@#@2026-04-30@#@0@#@1@#@FrManage@#@1", "GetFatDetailinfo$#$2026-01-01@#@2026-04-30@#@0@#@2@#@FrManage@#@1" })
            {
                // Each variant returns a <thead> part and a <tbody> part. Only the first body row
                // is compared.
                string[] parts = Call(table).Split(new[] { Sp.s1 }, System.StringSplitOptions.None);
                string head = parts.Single(p => p.StartsWith("<thead>")), row = System.Text.RegularExpressions.Regex.Match(parts.Single(p => p.Contains("<tbody>")), "<tr .*?</tr>").Value;
                // A row with more or fewer cells than the head has columns fails here, whichever
                // table variant produced it.
                Assert.Equal(System.Text.RegularExpressions.Regex.Matches(head, "<th>").Count, System.Text.RegularExpressions.Regex.Matches(row, "<td").Count);
            }
            // List type 5 shows the obesity grade with its percentage, the same 26.51 as in the
            // first test.
            Assert.Contains(">轻度(26.51)<", Call("GetFatGridDetailinfo$#$@#@2026-01-01@#@2026-12-31@#@@#@0@#@5@#@@#@"));
            // the management card opens the listed row's child, the closed case being left out
            Assert.Contains("setPrintCard(0)", Call("GetFatDetailinfo$#$2026-01-01@#@2026-04-30@#@0@#@0@#@FrManage@#@1"));
            // a child left out by the last weight-for-height grade takes no row number
            DomDataBase.instance().GetDom("FatRecord").SelectSingleNode("//PE[@ID='c2']/RE").Attributes["WFAT"].Value = "中";
            // Both list types, filtered by weight-for-height 上, must give c1 row number 0 now that
            // c2 is graded 中.
            foreach (string type in new[] { "1", "2" })
                Assert.Contains("<tr No='0' did='c1'", Call("GetFatGridDetailinfo$#$@#@2026-01-01@#@2026-12-31@#@@#@@#@" + type + "@#@@#@上"));
        }

        /// <summary>
        /// Looks up the child by name in the Class document and grades the given height and weight
        /// on the given day. A name with no match gets the "no information" message instead of a
        /// grading.
        /// </summary>
        [Fact]
        public void ObesitySearchGradesTheNamedChild()
        {
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='c1' NA='Tom' SEX='男' BDAY='2022-03-10' /></KI>";
            string html = Call("SearchFatness$#$Tom@#@105@#@21@#@2026-03-10");
            // TestData.Row returns the label and value cells of the table row that starts with the
            // given label.
            Assert.Equal(new[] { "标准体重：", "16.6", "肥胖分度：", "轻度(26.51)" }, TestData.Row(html, "标准体重："));
            // The malnutrition cell is &nbsp;, as no undernutrition grade applies at 21 kg.
            Assert.Equal(new[] { "五分法评价：", "肥胖", "营养不良：", "&nbsp;" }, TestData.Row(html, "五分法评价："));
            Assert.Equal(new[] { "身高别体重：", "上" }, TestData.Row(html, "身高别体重："));
            Assert.Contains("对不起，没有你要查询的信息", Call("SearchFatness$#$Nobody@#@105@#@21@#@2026-03-10"));
        }
    }
}
