/*
 * Holds short string constants used as attribute names, element names, attribute values and table
 * tags in the XML data and the generated HTML, plus one integer statistics kind. The element names
 * match paths queried elsewhere, such as //DAY/ME/F and //KI/FO.
 */
namespace Alritia.Sylenex
{
    //XML 属性名
    public static class Attr
    {
        public const string ID = "ID";
        public const string NA = "NA";
        public const string SD = "SD";
        public const string ED = "ED";
        public const string IS = "IS";
        public const string CNO = "CNO";
        public const string C = "C";
        public const string S = "S";
    }

    //XML 节点名
    public static class Nd
    {
        public const string FO = "FO";
        public const string DAY = "DAY";
        public const string F = "F";
        public const string ME = "ME";
        public const string FK = "FK";
        public const string KI = "KI";
        public const string RE = "RE";
        public const string HEST = "HEST";
        public const string SEX = "SEX";
    }

    //属性值
    public static class Vl
    {
        public const string s0 = "0";
        public const string s1 = "1";
        public const string s2 = "2";
    }

    //表格标签
    public static class Ht
    {
        /// <summary>
        /// These are the same tags that ListRows writes literally.
        /// </summary>
        public const string tbody = "<tbody>";
        public const string tbodyE = "</tbody>";
    }

    //统计类型
    public static class Kd
    {
        public const int k2 = 2;
    }
}
