// SQL Server 替身的一部分: 把本项目发出的 T-SQL 写法改写为 SQLite 能执行的写法。
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    public static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase;

        public static string Rewrite(string sql)
        {
            // DECLARE @v TYPE = expr[, ...]; 把值代入 @v
            var declare = Regex.Match(sql, @"\bDECLARE\s+(@\w+\s+\w+\s*=[^;]*);", Options);
            // Only the first DECLARE is inlined. Each variable becomes its initializer text in
            // parentheses, so the expression is evaluated at every use rather than once as in SQL
            // Server.
            if (declare.Success)
            {
                sql = sql.Remove(declare.Index, declare.Length);
                foreach (Match v in Regex.Matches(declare.Groups[1].Value, @"(@\w+)\s+\w+\s*=\s*([^,]+)"))
                {
                    sql = Regex.Replace(sql, v.Groups[1].Value + @"\b", _ => "(" + v.Groups[2].Value.Trim() + ")", Options);
                }
            }
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            sql = Regex.Replace(sql, @"(?:\[dbo\]|\bdbo)\.\[?(\w+)\]?\s*\(", "$1(", Options);
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", Options);
            sql = Regex.Replace(sql, @"\bOPENJSON\s*\(", "json_each(", Options);
            sql = Regex.Replace(sql, @"!\s+=", "!=");
            // DECIMAL/NUMERIC 列存为 REAL: SQL Server 一列一种数值类型,SQLite 的 NUMERIC 亲和性却把整数值存为整数
            sql = Regex.Replace(sql, @"\b(?:DECIMAL|NUMERIC)\b(\s*\(\s*\d+\s*(,\s*\d+\s*)?\))?", m => sql.Take(m.Index).Count(x => x == '\'') % 2 == 0 ? "REAL" : m.Value, Options);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", Options);
            sql = Regex.Replace(sql, @"\bsys\.tables\b", "(SELECT name FROM sqlite_master WHERE type = 'table')", Options);

            // CONVERT(type[(n)], x[, style]): 字符类型截取前 n 位(style 121 即 SQLite 存放日期的格式)
            for (var m = Regex.Match(sql, @"\bCONVERT\s*\(", Options); m.Success; m = Regex.Match(sql, @"\bCONVERT\s*\(", Options))
            {
                int start = m.Index + m.Length, end = FindClose(sql, start);
                var args = SplitArgs(sql.Substring(start, end - start));
                var length = Regex.Match(args[0], @"CHAR\s*\(\s*(\d+)\s*\)", Options);
                var type = Regex.IsMatch(args[0], @"^\s*INT\s*$", Options) ? "INTEGER" : args[0];
                var text = length.Success ? $"SUBSTR(CAST({args[1]} AS TEXT), 1, {length.Groups[1].Value})" : $"CAST({args[1]} AS {type})";
                sql = sql.Substring(0, m.Index) + text + sql.Substring(end + 1);
            }

            // TOP n: 去掉并在本层查询末尾加 LIMIT n
            for (var m = Regex.Match(sql, @"\bTOP\s+(\d+)\s", Options); m.Success; m = Regex.Match(sql, @"\bTOP\s+(\d+)\s", Options))
            {
                sql = sql.Remove(m.Index, m.Length);
                sql = sql.Insert(FindClose(sql, m.Index), " LIMIT " + m.Groups[1].Value + " ");
            }

            // + 连接字符串(本项目的 SQL 只用 + 连接字符串)
            var result = new StringBuilder();
            // Outside string literals every + becomes ||, so numeric addition would concatenate
            // text here, while SQL Server adds the numbers.
            Scan(sql, (i, depth) => result.Append(sql[i] == '+' && depth != int.MaxValue ? "||" : sql[i].ToString()));
            return result.ToString();
        }

        /// <summary>
        /// 从 start 起找到本层的右括号(没有则为末尾),跳过字符串常量
        /// </summary>
        private static int FindClose(string sql, int start)
        {
            int end = sql.Length;
            Scan(sql.Substring(start), (i, depth) =>
            {
                if (depth < 0 && end == sql.Length) end = start + i;
            });
            return end;
        }

        private static List<string> SplitArgs(string args)
        {
            var list = new List<string> { "" };
            Scan(args, (i, depth) =>
            {
                if (args[i] == ',' && depth == 0) list.Add("");
                else list[^1] += args[i];
            });
            return list;
        }

        /// <summary>
        /// 逐字符扫描,字符串常量内的字符原样交出(depth 为 int.MaxValue),其余交出所在的括号层数
        /// </summary>
        private static void Scan(string sql, Action<int, int> visit)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'') quoted = !quoted;
                if (quoted || sql[i] == '\'')
                {
                    visit(i, int.MaxValue);
                    continue;
                }
                if (sql[i] == '(') depth++;
                if (sql[i] == ')') depth--;
                visit(i, depth);
            }
        }
    }
}
