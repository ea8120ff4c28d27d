// SqlSugar 替身的三表联查(见 SqlSugarClient.cs): 在取回的三张表的行上按连接条件连接。
// 左连接没有匹配的一侧为 null,读取其成员得到该类型的默认值。
// 连接条件与查询条件按 SQL 的 NULL 规则比较(见 SqlExpression)。
using System.Linq.Expressions;

namespace SqlSugar
{
    public class QueryableProvider<T, T2, T3>(SqlSugarClient db, Expression<Func<T, T2, T3, object[]>> joinExpression)
    {
        private readonly List<Func<T, T2, T3, bool>> _filters = new();

        public QueryableProvider<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression)
        {
            if (isWhere) _filters.Add(SqlExpression.Compile(expression));
            return this;
        }

        public QueryableProvider<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression)
        {
            var select = SqlExpression.Compile(expression);
            return new QueryableProvider<TResult>(db, async _ => (await JoinAsync())
                .Where(x => _filters.All(filter => filter(x.Item1, x.Item2, x.Item3)))
                .Select(x => select(x.Item1, x.Item2, x.Item3)).ToList());
        }

        /// <summary>
        /// joinExpression: (a, b, c) => new object[] { JoinType.Left, a.X == b.Y, JoinType.Inner, ... }
        /// </summary>
        private async Task<List<(T, T2, T3)>> JoinAsync()
        {
            var items = ((NewArrayExpression)joinExpression.Body).Expressions;
            JoinType Type(int i) => (JoinType)Expression.Lambda(items[i]).Compile().DynamicInvoke();
            Func<T, T2, T3, bool> On(int i) => SqlExpression.Compile(Expression.Lambda<Func<T, T2, T3, bool>>(((UnaryExpression)items[i]).Operand, joinExpression.Parameters));

            // SqlSugar sends a single SQL JOIN to the database, but this reads every row of all
            // three tables and joins them in memory, so the WhereIF filters only run afterwards on
            // the joined tuples.
            var rows = (await db.Queryable<T>().ToListAsync()).Select(x => (x, default(T2), default(T3))).ToList();
            rows = Join(rows, await db.Queryable<T2>().ToListAsync(), Type(0), On(1), (row, x) => (row.Item1, x, row.Item3));
            return Join(rows, await db.Queryable<T3>().ToListAsync(), Type(2), On(3), (row, x) => (row.Item1, row.Item2, x));
        }

        private static List<(T, T2, T3)> Join<TJoin>(List<(T, T2, T3)> rows, List<TJoin> joinRows, JoinType type, Func<T, T2, T3, bool> on, Func<(T, T2, T3), TJoin, (T, T2, T3)> combine)
        {
            return rows.SelectMany(row =>
            {
                var matched = joinRows.Select(x => combine(row, x)).Where(x => on(x.Item1, x.Item2, x.Item3)).ToList();
                // Any join type other than Inner keeps an unmatched row with a default partner,
                // acting as a left join. Joins run in order, with T2 joined onto T and then T3
                // onto that result.
                return matched.Any() || type == JoinType.Inner ? matched : new List<(T, T2, T3)> { row };
            }).ToList();
        }
    }

    /// <summary>
    /// 把条件表达式按 SQL 的规则编译: 列与列或列与非 null 的值比较时,列为 NULL 则条件不成立;
    /// 与值 null 比较仍为 IS NULL / IS NOT NULL
    /// </summary>
    internal static class SqlExpression
    {
        public static TDelegate Compile<TDelegate>(Expression<TDelegate> expression)
        {
            return ((Expression<TDelegate>)new SqlVisitor().Visit(expression)).Compile();
        }

        private static bool CanBeNull(Type type)
        {
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        }

        private static bool UsesParameter(Expression expression)
        {
            var finder = new ParameterFinder();
            finder.Visit(expression);
            return finder.Found;
        }

        /// <summary>
        /// 参与比较的可为 NULL 的列(string.CompareOrdinal 等方法取其参数)
        /// </summary>
        private static IEnumerable<Expression> Columns(Expression expression)
        {
            IEnumerable<Expression> operands = expression is MethodCallExpression call ? call.Arguments : new[] { expression };
            return operands.Where(x => CanBeNull(x.Type) && UsesParameter(x));
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        private class SqlVisitor : ExpressionVisitor
        {
            /// <summary>
            /// 左连接没有匹配的一侧(null)的成员取默认值
            /// </summary>
            protected override Expression VisitMember(MemberExpression node)
            {
                var inner = Visit(node.Expression);
                return inner is ParameterExpression parameter && !parameter.Type.IsValueType
                    ? Expression.Condition(Expression.Equal(parameter, Expression.Constant(null, parameter.Type)), Expression.Default(node.Type), node.Update(inner))
                    : node.Update(inner);
            }

            protected override Expression VisitBinary(BinaryExpression node)
            {
                var result = base.VisitBinary(node);
                if (node.NodeType is not (ExpressionType.Equal or ExpressionType.NotEqual or ExpressionType.LessThan or ExpressionType.LessThanOrEqual
                    or ExpressionType.GreaterThan or ExpressionType.GreaterThanOrEqual)) return result;
                var binary = (BinaryExpression)result;
                foreach (var (column, other) in new[] { (binary.Left, binary.Right), (binary.Right, binary.Left) })
                {
                    foreach (var x in Columns(column))
                    {
                        // 列不为 NULL;另一侧为值且值为 null 时不要求
                        Expression notNull = Expression.NotEqual(x, Expression.Constant(null, x.Type));
                        if (!UsesParameter(other) && CanBeNull(other.Type)) notNull = Expression.OrElse(Expression.Equal(other, Expression.Constant(null, other.Type)), notNull);
                        result = Expression.AndAlso(notNull, result);
                    }
                }
                return result;
            }
        }
    }
}
