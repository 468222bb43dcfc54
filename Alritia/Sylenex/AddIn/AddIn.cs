/*
 * Enum codes grouped under Medical and Physical; the explicit values fix each member's integer,
 * starting at 1.
 */
namespace Alritia.Sylenex.AddIn
{
    public static class Medical
    {
        //体检类型
        public enum MedicalType { JiuYueYiQi = 1, YimianTijian = 2, ErmoYimian = 3 }

        //视力筛查结果
        public enum LisType { 有效筛查 = 1 }
    }

    public static class Physical
    {
        //体能测试类型
        public enum PhysicalType { QiuCheng = 1, JSWY = 2, JSSM = 3 }
    }
}
