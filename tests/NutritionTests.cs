using System.Linq;
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Nutrient settings, the food and dish library, menus and their nutrition analysis.
    /// </summary>
    [Collection("program")]
    public class NutritionTests
    {
        private readonly ProgramFixture program;
        public NutritionTests(ProgramFixture program) { this.program = program; }

        private static string Call(string call) { return ProgramFixture.PassRuleParams(call).Single(); }

        [Fact]
        public void NutrientsShownAndTheirStandardsAreSaved()
        {
            Assert.Equal("1", Call("saveNutrition$#$VC" + Sp.s4 + "0" + Sp.s6 + "CAL" + Sp.s4 + "1"));
            string list = Call("GetNutritionStr");
            Assert.Contains("['维生素C','VC','毫克(mg)','','0']", list);
            Assert.Contains("['热量','CAL','千卡(kcal)','','1']", list);
            Assert.DoesNotContain("VC", Alritia.Sylenex.js2cFunctions.WeekPantry.arrNutritions);
            Assert.Equal("0", Call("saveNutrition$#$XX" + Sp.s4 + "1"));

            Assert.Equal("1", Call("BtnSaveNutrition$#$CAL" + Sp.s1 + "85" + Sp.s2 + "ZN" + Sp.s1 + "65"));
            string standards = Call("getNutrition");
            Assert.StartsWith("[['CAL','热量',85,", standards);
            Assert.Contains("['PRO','蛋白质',80,", standards);
            Assert.Contains("['ZN','锌',65,", standards);
            Assert.Equal("'CAL','PRO'", string.Join(",", Call("GetNutritionName$#$2").Trim('[', ']').Split(',').Take(2)));
            Call("saveNutrition$#$VC" + Sp.s4 + "1");
        }

        [Fact]
        public void MealCountsAreSavedAndTotalled()
        {
            DomDataBase.instance().GetDom("NumberOfMeal").SelectSingleNode("//FK").InnerXml = "<FO ID='Nm202603' NA='' NUM='' />";
            string rows = string.Join(Sp.s2, string.Join(Sp.s3, "Ub1", "Suns", "20", "22", "0"), string.Join(Sp.s3, "TOTAL", "合计", "20", "22", "1"));
            Assert.Equal("1", Call("SaveNumberOfMeal$#$" + string.Join(Sp.s1, "Nm202603", "March", "15", rows)));
            Assert.Equal(string.Join(Sp.s1, "Nm202603", "March", "15", "", string.Join(Sp.s3, "Ub1", "Suns", "20", "22", "0") + Sp.s2 + string.Join(Sp.s3, "TOTAL", "合计", "20", "22", "1")), Call("GetNumberOfMeal$#$Nm202603"));
            string print = Call("PrintNumberOfMeal$#$Nm202603");
            Assert.Contains("<tr><td>总人次数</td><td colspan='3' style='text-align:center;'>43</td></tr><tr><td>总人日数</td><td colspan='3' style='text-align:center;'>15</td></tr>", print);
            Assert.Equal("0", Call("SaveNumberOfMeal$#$" + string.Join(Sp.s1, "Nm209901", "x", "1", rows)));
        }

        [Fact]
        public void FoodNamesAreIndexedByTheirPinyinInitial()
        {
            Assert.Equal(new[] { "Z", "P", "D", "a" }, new[] { "张", "苹", "豆", "a" }.Select(c => Call("GetSpellHead$#$" + c)));
        }
    }
}
