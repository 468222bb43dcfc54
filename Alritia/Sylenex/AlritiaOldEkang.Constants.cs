/*
 * Shared constants for the nutrition code: energy conversion factors, six meal-share ratios kept
 * as strings, a CSS font rule for report headings, and the FoodObject record. The fields are
 * public static and not readonly, so a change made anywhere applies to the whole process.
 */
namespace Alritia.Sylenex
{
    /// <summary>
    /// 营养管理老接口
    /// </summary>
    public static partial class AlritiaOldEkang
    {
        #region 物理浓度常量
        /// <summary>卡路里-千焦耳 </summary>
        public static double KcalToKj = 4.184;
        /// <summary>蛋白-热卡 </summary>
        public static double ProteinToKcal = 4;
        /// <summary>脂肪-热卡</summary>
        public static double FatToKcal = 9;

        /// <summary>早中晚三餐饭菜占总热量的比例 </summary>
        public static string[] arrMealBzs = new string[] { "0.25", "0.05", "0.35", "0.05", "0.2", "0.05" };

        /// <summary>
        /// 尺寸为20，字体为宋体
        /// </summary>
        public static string ReportHeadFontStyle = "font:normal normal bold 20pt 宋体;";

        #endregion

        /// <summary>
        /// FoodObject is a struct, so assigning it copies the fields, but the copy's FoodNode still
        /// refers to the same XmlNode. Weight, price and edible rate are held as strings, so
        /// callers must parse them.
        /// </summary>
        public struct FoodObject
        {
            /// <summary>食物名称 </summary>
            public string Name;
            /// <summary>食物编码</summary>
            public string ID;
            /// <summary>克重(食物) </summary>
            public string Weight;
            /// <summary>餐膳(餐别、菜品类别)</summary>
            public string CY;
            /// <summary>价格</summary>
            public string Price;
            /// <summary>可食率</summary>
            public string EP;
            /// <summary>食物映射到表格时对应的xml节点</summary>
            public System.Xml.XmlNode FoodNode;
        }
    }
}
