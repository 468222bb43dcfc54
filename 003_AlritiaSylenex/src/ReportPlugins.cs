using System.Data.OleDb;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 往来单、复查表等检查报表：按类型名（Alritia.Sylenex.类型Checking）创建，显示所选的记录
    /// </summary>
    public abstract class TestChecking
    {
        public string ctype;

        public abstract string ShowReport(OleDbDataReader reader);
    }

    /// <summary>
    /// 专项名单：按类型名（Alritia.Sylenex.类型）以体检日期创建，给出筛选条件并显示记录
    /// </summary>
    public abstract class SpecificList
    {
        protected string reportDate;

        protected SpecificList(string date)
        {
            reportDate = date;
        }

        public abstract string GetSqlString();

        public abstract string ShowReport(OleDbDataReader reader);
    }
}
