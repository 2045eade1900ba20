// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 存储过程的参数列表
    /// </summary>
    public class ParameterList : List<SqlParameter>
    {
        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            Add(new SqlParameter(name, type, size) { Value = value });
        }

        public void clareParameters()
        {
            Clear();
        }
    }
}
