// SQL Server 的替身 (stand-in for SQL Server, which can't be had here).
// T-SQL 的词法切分，以及把报表命令所用的 T-SQL 写法改写成 SQLite 的写法。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal enum Kind { Space, Word, Var, Str, Num, Punct }

    internal class Token
    {
        public Kind Kind;
        public string Text;

        public Token(Kind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public bool Is(string word)
        {
            return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsPunct(string p)
        {
            return Kind == Kind.Punct && Text == p;
        }
    }

    internal static class TSql
    {
        private static readonly string[] Operators = { "<=", ">=", "<>", "!=" };

        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    tokens.Add(new Token(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    tokens.Add(new Token(Kind.Space, " "));
                }
                else if (c == '\'')
                {
                    i++;
                    StringBuilder sb = new StringBuilder();
                    while (i < sql.Length && !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')))
                    {
                        sb.Append(sql[i]);
                        i += sql[i] == '\'' ? 2 : 1;
                    }
                    i++;
                    tokens.Add(new Token(Kind.Str, sb.ToString()));
                }
                else if (c == '[')
                {
                    i = sql.IndexOf(']', i) + 1;
                    tokens.Add(new Token(Kind.Word, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    tokens.Add(new Token(Kind.Num, sql.Substring(start, i - start)));
                }
                else if (IsWordChar(c) || c == '@')
                {
                    i++;
                    while (i < sql.Length && (IsWordChar(sql[i]) || char.IsDigit(sql[i]) || sql[i] == '@')) i++;
                    tokens.Add(new Token(c == '@' ? Kind.Var : Kind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string op = Operators.FirstOrDefault(o => string.CompareOrdinal(sql, i, o, 0, 2) == 0);
                    i += op == null ? 1 : 2;
                    tokens.Add(new Token(Kind.Punct, op ?? c.ToString()));
                }
            }
            return tokens;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetter(c) || c == '_' || c == '#' || c == '$';
        }

        /// <summary>
        /// 下一个非空白记号的位置
        /// </summary>
        public static int Next(List<Token> t, int i)
        {
            i++;
            while (i < t.Count && t[i].Kind == Kind.Space) i++;
            return i;
        }

        public static int Prev(List<Token> t, int i)
        {
            i--;
            while (i >= 0 && t[i].Kind == Kind.Space) i--;
            return i;
        }

        public static bool At(List<Token> t, int i, string word)
        {
            return i >= 0 && i < t.Count && (t[i].Is(word) || t[i].IsPunct(word));
        }

        /// <summary>
        /// 与 t[open] 的 "(" 相配的 ")"
        /// </summary>
        public static int Close(List<Token> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                if (t[i].IsPunct(")") && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        private static int Open(List<Token> t, int close)
        {
            int depth = 0;
            for (int i = close; i >= 0; i--)
            {
                if (t[i].IsPunct(")")) depth++;
                if (t[i].IsPunct("(") && --depth == 0) return i;
            }
            return 0;
        }

        public static string Join(IEnumerable<Token> tokens)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Token t in tokens)
            {
                sb.Append(t.Kind == Kind.Str ? "'" + t.Text.Replace("'", "''") + "'" : t.Text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 一条语句的 SQLite 写法。tables 为批里的表变量；select 里给变量赋值的项，其变量名放进 assigned。
        /// </summary>
        public static string Translate(List<Token> source, ICollection<string> tables, List<string> assigned, Func<string, bool> isTextColumn)
        {
            List<Token> t = source.Select(x => new Token(x.Kind, x.Text)).ToList();
            for (int i = 0; i < t.Count; i++)
            {
                int n = Next(t, i);
                // WITH(NOLOCK)
                if (t[i].Is("with") && At(t, n, "(") && At(t, Next(t, n), "nolock"))
                {
                    // The NOLOCK hint is removed entirely, so it has no effect on reads here.
                    Blank(t, i, Close(t, n));
                }
                // BPMDB..表、dbo.表
                else if (t[i].IsPunct(".") && At(t, i + 1, "."))
                {
                    Blank(t, i, i + 1);
                    if (i > 0 && t[i - 1].Kind == Kind.Word) t[i - 1].Text = "";
                }
                else if (t[i].Is("dbo") && At(t, i + 1, "."))
                {
                    Blank(t, i, i + 1);
                }
                // #临时表、表变量
                else if ((t[i].Kind == Kind.Word && t[i].Text.StartsWith("#")) || (t[i].Kind == Kind.Var && tables.Contains(t[i].Text)))
                {
                    t[i] = new Token(Kind.Word, "\"" + t[i].Text + "\"");
                }
                // 字符串之间的 + 是连接
                else if (t[i].IsPunct("+") && (IsText(t, Prev(t, i), false, isTextColumn) || IsText(t, n, true, isTextColumn)))
                {
                    // + becomes a string join only when one side is a string literal, a column
                    // whose name is declared as a char or text type in any table, or
                    // convert(varchar(n), ...). A variable or expression that holds text keeps +
                    // as addition here, whereas SQL Server joins the strings based on their data
                    // type.
                    t[i].Text = "||";
                }
            }
            SelectItems(t, assigned);
            for (int i = 0; i < t.Count; i++)
            {
                int n = Next(t, i);
                if (t[i].Kind == Kind.Word && At(t, n, "("))
                {
                    Function(t, i, n);
                }
                else if (t[i].Kind == Kind.Str)
                {
                    // Every string literal that parses as a date is rewritten in canonical form,
                    // even when it is not used as a date. For example, '2024-3-4' becomes
                    // '2024-03-04', while SQL Server would keep the literal as written.
                    t[i].Text = Convert.ToString(Functions.Canon(t[i].Text), CultureInfo.InvariantCulture);
                }
            }
            return Join(t);
        }

        private static void Blank(List<Token> t, int from, int to)
        {
            for (int i = from; i <= to; i++) t[i] = new Token(Kind.Space, " ");
        }

        /// <summary>
        /// + 一侧的操作数是否为字符串：字符串常量、字符类型的列、convert(varchar(n), ...)
        /// </summary>
        private static bool IsText(List<Token> t, int i, bool right, Func<string, bool> isTextColumn)
        {
            if (i < 0 || i >= t.Count) return false;
            if (t[i].Kind == Kind.Str) return true;
            int open = -1;
            if (!right && t[i].IsPunct(")"))
            {
                open = Open(t, i);
                i = Prev(t, open);
            }
            else if (right && t[i].Kind == Kind.Word && At(t, Next(t, i), "("))
            {
                open = Next(t, i);
            }
            else if (right)
            {
                while (At(t, Next(t, i), ".")) i = Next(t, Next(t, i));
            }
            if (i < 0 || t[i].Kind != Kind.Word) return false;
            if (open < 0) return isTextColumn(t[i].Text.Trim('[', ']'));
            return t[i].Is("convert") && t[Next(t, open)].Text.ToLowerInvariant().Contains("char");
        }

        private static readonly string[] ListEnds = { "from", "into", "where", "group", "order", "having", "union", "except", "intersect" };

        /// <summary>
        /// select 项 "别名 = 表达式" 改为 "表达式 AS 别名"；"@变量 = 表达式" 去掉赋值部分，变量名记入 assigned
        /// </summary>
        private static void SelectItems(List<Token> t, List<string> assigned)
        {
            Dictionary<int, bool> inList = new Dictionary<int, bool>();
            int depth = 0;
            string alias = null;
            Stack<string> aliases = new Stack<string>();
            for (int i = 0; i < t.Count; i++)
            {
                Token x = t[i];
                bool comma = x.IsPunct(","), open = x.IsPunct("("), close = x.IsPunct(")"), select = x.Is("select");
                bool end = inList.ContainsKey(depth) && inList[depth] && (comma || close || ListEnds.Any(x.Is));
                if (end || (i == t.Count - 1 && inList.ContainsKey(depth) && inList[depth]))
                {
                    if (alias != null)
                    {
                        if (end) x.Text = " AS " + alias + " " + x.Text; else x.Text += " AS " + alias;
                        alias = null;
                    }
                    if (!comma) inList[depth] = false;
                }
                if (open)
                {
                    aliases.Push(alias);
                    alias = null;
                    depth++;
                    inList[depth] = false;
                }
                else if (close)
                {
                    depth--;
                    alias = aliases.Count > 0 ? aliases.Pop() : null;
                }
                bool start = select || (comma && inList.ContainsKey(depth) && inList[depth]);
                if (select) inList[depth] = true;
                int n = Next(t, i);
                if (start && n < t.Count && (t[n].Kind == Kind.Word || t[n].Kind == Kind.Var) && At(t, Next(t, n), "="))
                {
                    if (t[n].Kind == Kind.Var) assigned.Add(t[n].Text); else alias = t[n].Text;
                    Blank(t, n, Next(t, n));
                }
            }
        }

        /// <summary>
        /// T-SQL 函数：isnull、left 改名；convert/datepart/datediff 的第一个参数是类型或日期部分，改为字符串；
        /// datepart 的结果带整数亲和性，好与 '2024' 这样的字符串比较
        /// </summary>
        private static void Function(List<Token> t, int i, int open)
        {
            string name = t[i].Text.ToLowerInvariant();
            if (name == "isnull") t[i].Text = "ifnull";
            if (name == "left") t[i].Text = "\"left\"";
            if (name == "convert" || name == "datepart" || name == "datediff")
            {
                int comma = open + 1, depth = 0;
                while (comma < t.Count && !(depth == 0 && t[comma].IsPunct(",")))
                {
                    depth += t[comma].IsPunct("(") ? 1 : t[comma].IsPunct(")") ? -1 : 0;
                    comma++;
                }
                string arg = Join(t.GetRange(open + 1, comma - open - 1)).Trim();
                Blank(t, open + 1, comma - 1);
                t[open + 1] = new Token(Kind.Word, "'" + arg + "'");
            }
            if (name == "datepart")
            {
                t[i].Text = "cast(datepart";
                t[Close(t, open)].Text = ") as integer)";
            }
        }
    }
}
