// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
using COSystemLib.Ado;

namespace COSystemLib
{
    /// <summary>
    /// 业务类的基类
    /// </summary>
    public class BusinessBase
    {
        protected DataSource DataSource = new DataSource();

        public BusinessBase()
        {
        }

        public BusinessBase(string tableName)
        {
        }
    }
}
