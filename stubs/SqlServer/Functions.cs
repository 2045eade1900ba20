// SQL Server 的替身 (stand-in for SQL Server, which can't be had here).
// 报表命令所用而 SQLite 没有的 T-SQL 函数。
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal static class Functions
    {
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{1,2}-\d{1,2}( \d{1,2}:\d{1,2}(:\d{1,2}(\.\d+)?)?)?$");

        public static void Register()
        {
            foreach (Type type in typeof(Functions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
            {
                SqliteFunction.RegisterFunction(type);
            }
        }

        /// <summary>
        /// 日期统一写成 yyyy-MM-dd [HH:mm:ss]，SQLite 按文本比较时次序与 SQL Server 的 datetime 相同
        /// </summary>
        public static object Canon(object value)
        {
            DateTime d;
            if ((value is DateTime || (value is string && DateText.IsMatch((string)value))) && ToDate(value, out d))
            {
                return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static bool ToDate(object value, out DateTime d)
        {
            if (value is DateTime)
            {
                d = (DateTime)value;
                return true;
            }
            return DateTime.TryParse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        private static string Str(object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "charindex", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (Str(args[0]) == null || Str(args[1]) == null) return null;
                // The search always ignores case here. SQL Server instead follows the collation of
                // the values being compared.
                return Str(args[1]).IndexOf(Str(args[0]), StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        [SqliteFunction(Name = "stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
        private class Stuff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                int start = Convert.ToInt32(args[1]), length = Convert.ToInt32(args[2]);
                if (s == null || start < 1 || start > s.Length) return null;
                return s.Remove(start - 1, Math.Min(length, s.Length - start + 1)).Insert(start - 1, Str(args[3]) ?? "");
            }
        }

        [SqliteFunction(Name = "left", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                return s == null ? null : s.Substring(0, Math.Min(Math.Max(Convert.ToInt32(args[1]), 0), s.Length));
            }
        }

        [SqliteFunction(Name = "isdate", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class IsDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime d;
                return ToDate(Str(args[0]), out d) ? 1 : 0;
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime d;
                if (!ToDate(Str(args[1]), out d)) return null;
                switch (Str(args[0]).ToLowerInvariant())
                {
                    // Only the yy and mm date parts are handled. Any other part, such as dd,
                    // throws here, while SQL Server supports them.
                    case "yy": return d.Year;
                    case "mm": return d.Month;
                }
                throw new NotSupportedException("datepart " + Str(args[0]));
            }
        }

        // 只有按天的 datediff
        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime a, b;
                if (!ToDate(Str(args[1]), out a) || !ToDate(Str(args[2]), out b)) return null;
                // Any unit other than day throws here, while SQL Server's datediff also counts
                // years, months, hours and other units.
                if (!Regex.IsMatch(Str(args[0]), "^day$", RegexOptions.IgnoreCase)) throw new NotSupportedException("datediff " + Str(args[0]));
                return (b.Date - a.Date).Days;
            }
        }

        // convert(varchar(n) 或 float, 值[, 样式])：样式 20/120 为 yyyy-mm-dd hh:mi:ss，102 为 yyyy.mm.dd
        [SqliteFunction(Name = "convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string type = Str(args[0]).ToLowerInvariant(), s = Str(args[1]);
                if (s == null) return null;
                if (!type.Contains("char")) return Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                DateTime d;
                if (args.Length > 2 && ToDate(s, out d))
                {
                    int style = Convert.ToInt32(args[2]);
                    // Style 102 gives yyyy.MM.dd, and every other style gives yyyy-MM-dd HH:mm:ss.
                    // SQL Server formats each style in its own way.
                    s = d.ToString(style == 102 ? "yyyy.MM.dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                Match size = Regex.Match(type, @"\((\d+)\)");
                return size.Success && s.Length > int.Parse(size.Groups[1].Value) ? s.Substring(0, int.Parse(size.Groups[1].Value)) : s;
            }
        }
    }
}
