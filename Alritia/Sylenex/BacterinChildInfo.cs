/*
 * Holds one vaccine dose record for a child as plain public fields, with no behavior.
 */
namespace Alritia.Sylenex
{
    /// <summary>
    /// 儿童的一针疫苗：疫苗名称与编码、针次编码、儿童姓名、接种月龄与间隔天数
    /// </summary>
    public class BacterinChildInfo
    {
        public string BName;
        public string BCode;
        public string BcCode;
        public string Name;
        public double Age;
        public int DayNum;
    }
}
