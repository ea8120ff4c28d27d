/*
 * Turns a text filter into an expression tree. CreateLambda splits on || and then on &&, builds
 * each term with CreateTerm, and folds the terms with AndAlso inside and OrElse outside.
 * CreateTerm parses a term with a regex, finds the property by reflection, and converts the value
 * to the property's type; like terms become a call to Like.
 */
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Zenrinex.Core.Helper
{
    /// <summary>
    /// 把条件字符串转为 Lambda 条件。
    /// 格式: 若干 "字段 运算符 值" 以 &amp;&amp; 或 || 连接(&amp;&amp; 先于 ||);
    /// 运算符 =、!=、&gt;、&gt;=、&lt;、&lt;=、like(字段文本包含该值);值可加单引号或双引号,null 表示空值,按字段类型转换。
    /// 条件为空时匹配所有行;实体没有的字段报错。例: Code like 'A' &amp;&amp; IsEnable = 1 || Name = 张三
    /// </summary>
    public static class DynamicLinqFactory
    {
        public static Expression<Func<T, bool>> CreateLambda<T>(string conditions)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            // For 'A = 1 && B = 2 || C = 3' the result is (A == 1 AndAlso B == 2) OrElse C == 3.
            Expression body = string.IsNullOrWhiteSpace(conditions)
                ? Expression.Constant(true)
                : conditions.Split("||").Select(x => x.Split("&&").Select(term => CreateTerm(parameter, term)).Aggregate(Expression.AndAlso)).Aggregate(Expression.OrElse);
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        private static Expression CreateTerm(ParameterExpression parameter, string term)
        {
            // '>=', '<=' and '!=' are tried before '=', '>' and '<', so '>=' is never read as '>'
            // followed by '=value'. The lazy value group with trailing \s* drops trailing spaces,
            // and IgnoreCase accepts LIKE.
            var match = Regex.Match(term, @"^\s*(\w+)\s*(>=|<=|!=|=|>|<|like\b)\s*(.*?)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException($"无法解析条件【{term.Trim()}】");
            }
            // The property lookup is case-sensitive and takes only public properties.
            var property = parameter.Type.GetProperty(match.Groups[1].Value) ?? throw new ArgumentException($"{parameter.Type.Name} 没有字段【{match.Groups[1].Value}】");
            Expression member = Expression.Property(parameter, property);
            // Removes one matching pair of outer quotes, so 'abc' and "abc" both become abc, while
            // a value with mismatched quotes keeps them.
            string text = Regex.Replace(match.Groups[3].Value, @"^(['""])(.*)\1$", "$2");
            if (match.Groups[2].Value.Equals("like", StringComparison.OrdinalIgnoreCase))
            {
                // Boxing the member to object lets Like accept any property type. The test is
                // ordinal, case-sensitive Contains on the ToString text.
                return Expression.Call(typeof(DynamicLinqFactory).GetMethod(nameof(Like)), Expression.Convert(member, typeof(object)), Expression.Constant(text));
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // Quotes are already stripped, so both null and 'null' give a null constant. Other
            // text goes through Convert.ChangeType to the underlying type, e.g. '5' on an int?
            // property becomes 5 typed as int?, and text that does not convert throws.
            Expression value = Expression.Constant(text == "null" ? null : Convert.ChangeType(text, type), property.PropertyType);
            if (type == typeof(string) && match.Groups[2].Value is not ("=" or "!="))
            {
                // Expression trees define no < or > for strings, so ordered string terms compare
                // CompareOrdinal(member, value) with 0; Code > 'B' becomes CompareOrdinal(x.Code,
                // "B") > 0.
                member = Expression.Call(typeof(string).GetMethod(nameof(string.CompareOrdinal), new[] { typeof(string), typeof(string) }), member, value);
                value = Expression.Constant(0);
            }
            // After the regex and the like branch, <= is the only operator left, so it is the
            // default arm.
            return match.Groups[2].Value switch
            {
                "=" => Expression.Equal(member, value),
                "!=" => Expression.NotEqual(member, value),
                ">" => Expression.GreaterThan(member, value),
                ">=" => Expression.GreaterThanOrEqual(member, value),
                "<" => Expression.LessThan(member, value),
                _ => Expression.LessThanOrEqual(member, value)
            };
        }

        /// <summary>
        /// Public, because GetMethod(nameof(Like)) finds only public methods. A null value never
        /// matches.
        /// </summary>
        public static bool Like(object value, string text)
        {
            return value != null && value.ToString().Contains(text);
        }
    }
}
