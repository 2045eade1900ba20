// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
// 命令交给 SQL Server 的替身 (stubs/SqlServer) 执行。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SqlServer;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 数据访问
    /// </summary>
    public class DataSource
    {
        /// <summary>
        /// 执行 sql，dt 得到最后一个结果集
        /// </summary>
        public void Query(string sql, ParameterList pl, DataTable dt)
        {
            Fill(Server.Execute(sql, Values(pl)), dt);
        }

        /// <summary>
        /// 分页查询：tables 为 from 部分，condition 以 " and ..." 开头，dt 得到第 pageIndex 页及 TotalCount
        /// </summary>
        public void Query_Page(string tables, string fields, string order, string condition, int pageSize, int pageIndex, int orderType, out DataTable dt)
        {
            // orderType 1: 按 order 所写的顺序
            string sql = "select * from (select ROW_NUMBER() OVER(Order By " + order + ") RowNum," + fields + ",COUNT(1) OVER() AS TotalCount \n"
                + " from " + tables + " where 1=1 " + condition + ") M \n"
                + " where RowNum BETWEEN " + ((pageIndex - 1) * pageSize + 1) + " AND " + pageIndex * pageSize + " order by RowNum";
            dt = new DataTable();
            Query(sql, null, dt);
        }

        public void RunProc(string procName, ParameterList pl, DataTable dt)
        {
            Fill(Server.RunProc(procName, Values(pl)), dt);
        }

        public void RunProc(string procName, ParameterList pl, DataSet ds)
        {
            foreach (DataTable table in Server.RunProc(procName, Values(pl)))
            {
                table.TableName = "Table" + (ds.Tables.Count == 0 ? "" : ds.Tables.Count.ToString());
                ds.Tables.Add(table);
            }
        }

        private static Dictionary<string, object> Values(ParameterList pl)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (pl != null)
            {
                foreach (SqlParameter p in pl)
                {
                    // 与 SqlClient 一样，整数类型的参数把字符串值转成整数
                    values[p.ParameterName] = p.SqlDbType == SqlDbType.BigInt && p.Value is string ? Convert.ToInt64(p.Value) : p.Value;
                }
            }
            return values;
        }

        private static void Fill(List<DataTable> results, DataTable dt)
        {
            if (results.Count > 0)
            {
                dt.Merge(results[results.Count - 1]);
            }
        }
    }
}
