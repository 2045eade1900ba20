// SQL Server 的替身 (stand-in for SQL Server, which can't be had here, and no package runs T-SQL).
// 每个进程一个内存中的 SQLite 数据库 (Mono.Data.Sqlite)，建库时载入程序目录下的 ReportManager.sql；
// 每条 T-SQL 命令逐句按 T-SQL 的意思执行：变量、WHILE、#临时表、表变量、存储过程，
// 句子本身由 TSql 改写成 SQLite 的写法，结果行都由 SQLite 计算。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Server
    {
        private class Statement
        {
            public string Kind;
            public List<Token> Tokens;
            public Statement Body;
            public List<Statement> Block;
        }

        private class Batch
        {
            public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public List<DataTable> Results = new List<DataTable>();
        }

        private static SqliteConnection connection;
        private static readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static readonly string[] StatementStarts = { "select", "insert", "update", "delete", "declare", "set", "while", "begin", "drop", "create", "with" };

        private static void Open()
        {
            // All data lives in one in-memory SQLite connection shared by the whole process. It is
            // built from ReportManager.sql on first use and is lost when the process exits, unlike
            // a SQL Server database.
            if (connection != null) return;
            Functions.Register();
            connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportManager.sql"));
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match proc = Regex.Match(batch, @"^\s*(--.*\s*)*CREATE\s+PROC(EDURE)?\s+(dbo\.)?\[?(\w+)\]?", RegexOptions.IgnoreCase);
                if (proc.Success)
                {
                    procedures[proc.Groups[4].Value] = batch.Substring(proc.Length);
                }
                else
                {
                    Execute(batch, null);
                }
            }
        }

        /// <summary>
        /// 执行一批 T-SQL，返回各结果集
        /// </summary>
        public static List<DataTable> Execute(string sql, IDictionary<string, object> parameters)
        {
            Open();
            Batch batch = new Batch();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> p in parameters) batch.Vars[p.Key] = Functions.Canon(p.Value);
            }
            List<Token> tokens = TSql.Tokenize(sql);
            int i = 0;
            List<Statement> statements = ParseBlock(tokens, ref i, false);
            try
            {
                foreach (Statement s in statements) Run(s, batch);
            }
            finally
            {
                // #临时表、表变量只活在这一批里
                foreach (string table in Query("select name from sqlite_temp_master where type='table'", null).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList())
                {
                    Query("drop table temp.\"" + table + "\"", null);
                }
            }
            return batch.Results;
        }

        /// <summary>
        /// 执行存储过程：参数取 parameters 中同名的值，没有的取过程的默认值或 NULL
        /// </summary>
        public static List<DataTable> RunProc(string name, IDictionary<string, object> parameters)
        {
            name = Regex.Replace(name, @"^(dbo\.)?\[?|\]$", "");
            Open();
            if (!procedures.ContainsKey(name)) throw new ArgumentException("Could not find stored procedure '" + name + "'.");
            string body = procedures[name];
            Match header = Regex.Match(body, @"^(.*?)\bAS\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            string declare = "";
            foreach (Match p in Regex.Matches(header.Groups[1].Value, @"(@\w+)\s+[\w]+(\([\d,\s]+\))?(\s*=\s*([^,]+))?"))
            {
                if (!parameters.Keys.Any(k => k.Equals(p.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                {
                    // A parameter that has no default and is not supplied is set to NULL here. SQL
                    // Server instead raises an error saying the procedure expects that parameter.
                    declare += "set " + p.Groups[1].Value + " = " + (p.Groups[4].Success ? p.Groups[4].Value.Trim() : "NULL") + "\n";
                }
            }
            return Execute(declare + body.Substring(header.Length), parameters);
        }

        private static List<Statement> ParseBlock(List<Token> t, ref int i, bool untilEnd)
        {
            List<Statement> list = new List<Statement>();
            while (true)
            {
                while (i < t.Count && (t[i].Kind == Kind.Space || t[i].IsPunct(";"))) i++;
                if (i >= t.Count) break;
                if (untilEnd && t[i].Is("end"))
                {
                    i++;
                    break;
                }
                list.Add(ParseStatement(t, ref i));
            }
            return list;
        }

        private static Statement ParseStatement(List<Token> t, ref int i)
        {
            while (i < t.Count && (t[i].Kind == Kind.Space || t[i].IsPunct(";"))) i++;
            Statement s = new Statement { Kind = t[i].Text.ToLowerInvariant() };
            if (t[i].Is("begin"))
            {
                i++;
                s.Block = ParseBlock(t, ref i, true);
            }
            else if (t[i].Is("while"))
            {
                i++;
                s.Tokens = ReadStatement(t, ref i, true);
                s.Body = ParseStatement(t, ref i);
            }
            else
            {
                s.Tokens = ReadStatement(t, ref i, false);
            }
            return s;
        }

        /// <summary>
        /// 读到下一句开头为止 (T-SQL 的句子之间可以没有分号)；condition 为 WHILE 的条件
        /// </summary>
        private static List<Token> ReadStatement(List<Token> t, ref int i, bool condition)
        {
            int start = i, depth = 0, cases = 0;
            string first = condition ? "" : t[i].Text.ToLowerInvariant();
            bool select = false, set = false;
            bool whole = first == "create" && Regex.IsMatch(t[TSql.Next(t, i)].Text, "^view$", RegexOptions.IgnoreCase);
            for (i = condition ? i : i + 1; i < t.Count && !whole; i++)
            {
                Token x = t[i];
                depth += x.IsPunct("(") ? 1 : x.IsPunct(")") ? -1 : 0;
                if (x.Is("case")) cases++;
                if (x.Is("end") && cases > 0)
                {
                    cases--;
                    continue;
                }
                if (depth != 0 || x.Kind != Kind.Word) continue;
                if (x.Is("end")) break;
                if (!StatementStarts.Any(x.Is)) continue;
                string prev = TSql.Prev(t, i) >= 0 ? t[TSql.Prev(t, i)].Text.ToLowerInvariant() : "";
                if (x.Is("with") && TSql.At(t, TSql.Next(t, i), "(")) continue;
                if (x.Is("select") && (prev == "union" || prev == "all" || prev == "except" || prev == "intersect" || ((first == "insert" || first == "with") && !select)))
                {
                    select = true;
                    continue;
                }
                if (x.Is("set") && first == "update" && !set)
                {
                    set = true;
                    continue;
                }
                break;
            }
            if (whole) i = t.Count;
            return t.GetRange(start, i - start);
        }

        private static void Run(Statement s, Batch b)
        {
            if (s.Block != null)
            {
                foreach (Statement x in s.Block) Run(x, b);
                return;
            }
            List<Token> t = s.Tokens;
            int n = TSql.Next(t, 0);
            switch (s.Kind)
            {
                case "while":
                    List<Token> test = TSql.Tokenize("select case when ");
                    test.AddRange(t);
                    test.AddRange(TSql.Tokenize(" then 1 else 0 end"));
                    while (Convert.ToInt32(Exec(test, b, null).Rows[0][0]) == 1) Run(s.Body, b);
                    return;
                case "declare":
                    if (TSql.At(t, TSql.Next(t, n), "table"))
                    {
                        // 表变量：建成临时表
                        b.Tables.Add(t[n].Text);
                        Exec(TSql.Tokenize("create temp table " + t[n].Text + " " + TSql.Join(t.Skip(TSql.Next(t, TSql.Next(t, n))))), b, null);
                    }
                    for (int i = 0; i < t.Count; i++)
                    {
                        if (t[i].Kind == Kind.Var && (i == n || TSql.At(t, TSql.Prev(t, i), ","))) b.Vars[t[i].Text] = null;
                    }
                    return;
                case "set":
                    // Only SET @variable = expression is carried out. Other SET statements, such
                    // as session options like SET NOCOUNT ON, are passed over without effect,
                    // whereas SQL Server applies them.
                    if (n < t.Count && t[n].Kind == Kind.Var)
                    {
                        List<Token> value = TSql.Tokenize("select ");
                        value.AddRange(t.Skip(TSql.Next(t, TSql.Next(t, n))));
                        DataTable dt = Exec(value, b, null);
                        b.Vars[t[n].Text] = dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
                    }
                    return;
                case "select":
                    int into = t.FindIndex(x => x.Is("into"));
                    if (into > 0 && Depth(t, into) == 0)
                    {
                        // select ... into #临时表 from ...
                        int name = TSql.Next(t, into);
                        List<Token> create = TSql.Tokenize("create temp table " + t[name].Text + " as ");
                        create.AddRange(t.Take(into));
                        create.AddRange(t.Skip(name + 1));
                        Exec(create, b, null);
                        return;
                    }
                    break;
            }
            List<string> assigned = new List<string>();
            DataTable result = Exec(t, b, assigned);
            if (assigned.Count > 0)
            {
                // select @变量 = ...：取最后一行，没有行时变量不变
                if (result.Rows.Count > 0)
                {
                    for (int i = 0; i < assigned.Count; i++) b.Vars[assigned[i]] = result.Rows[result.Rows.Count - 1][i];
                }
            }
            else if (result.Columns.Count > 0)
            {
                // Only statements that return columns add a result set. Row counts from INSERT,
                // UPDATE or DELETE are not reported, unlike SQL Server.
                b.Results.Add(result);
            }
        }

        private static int Depth(List<Token> t, int at)
        {
            return t.Take(at).Count(x => x.IsPunct("(")) - t.Take(at).Count(x => x.IsPunct(")"));
        }

        private static DataTable Exec(List<Token> t, Batch b, List<string> assigned)
        {
            string sql = TSql.Translate(t, b.Tables, assigned ?? new List<string>(), IsTextColumn);
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (Token x in t.Where(x => x.Kind == Kind.Var && !b.Tables.Contains(x.Text)))
            {
                object value;
                values[x.Text] = b.Vars.TryGetValue(x.Text, out value) ? value : null;
            }
            return Query(sql, values);
        }

        private static DataTable Query(string sql, Dictionary<string, object> values)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, connection))
            {
                if (values != null)
                {
                    foreach (KeyValuePair<string, object> v in values) cmd.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    DataTable dt = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i), unique = name;
                        for (int k = 1; dt.Columns.Contains(unique); k++) unique = name + k;
                        // A result column with no declared SQLite type becomes typeof(object), and
                        // values keep SQLite's types. As a result, a column's .NET type can differ
                        // from the one SQL Server would return for the same query.
                        dt.Columns.Add(unique, reader.GetDataTypeName(i) == "" ? typeof(object) : reader.GetFieldType(i));
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        dt.Rows.Add(row);
                    }
                    return dt;
                }
            }
        }

        // 字符类型的列 (用于判断 + 是否为字符串连接)
        private static bool IsTextColumn(string column)
        {
            DataTable dt = Query("select 1 from sqlite_master m, pragma_table_info(m.name) p where m.type='table' and p.name=@c collate nocase "
                + "and (p.type like '%char%' or p.type like '%text%')", new Dictionary<string, object> { { "@c", column } });
            return dt.Rows.Count > 0;
        }
    }
}
