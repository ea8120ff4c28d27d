// SqlSugar 替身的三表联查(见 SqlSugarClient.cs): 在取回的三张表的行上按连接条件连接。
// 左连接没有匹配的一侧为 null,读取其成员得到该类型的默认值。
using System.Linq.Expressions;

namespace SqlSugar
{
    public class QueryableProvider<T, T2, T3>(SqlSugarClient db, Expression<Func<T, T2, T3, object[]>> joinExpression)
    {
        private readonly List<Func<T, T2, T3, bool>> _filters = new();

        public QueryableProvider<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression)
        {
            if (isWhere) _filters.Add(NullSafe(expression));
            return this;
        }

        public QueryableProvider<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression)
        {
            var select = NullSafe(expression);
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
            Func<T, T2, T3, bool> On(int i) => NullSafe(Expression.Lambda<Func<T, T2, T3, bool>>(((UnaryExpression)items[i]).Operand, joinExpression.Parameters));

            var rows = (await db.Queryable<T>().ToListAsync()).Select(x => (x, default(T2), default(T3))).ToList();
            rows = Join(rows, await db.Queryable<T2>().ToListAsync(), Type(0), On(1), (row, x) => (row.Item1, x, row.Item3));
            return Join(rows, await db.Queryable<T3>().ToListAsync(), Type(2), On(3), (row, x) => (row.Item1, row.Item2, x));
        }

        private static List<(T, T2, T3)> Join<TJoin>(List<(T, T2, T3)> rows, List<TJoin> joinRows, JoinType type, Func<T, T2, T3, bool> on, Func<(T, T2, T3), TJoin, (T, T2, T3)> combine)
        {
            return rows.SelectMany(row =>
            {
                var matched = joinRows.Select(x => combine(row, x)).Where(x => on(x.Item1, x.Item2, x.Item3)).ToList();
                return matched.Any() || type == JoinType.Inner ? matched : new List<(T, T2, T3)> { row };
            }).ToList();
        }

        private static TDelegate NullSafe<TDelegate>(Expression<TDelegate> expression)
        {
            return ((Expression<TDelegate>)new NullSafeVisitor().Visit(expression)).Compile();
        }

        private class NullSafeVisitor : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                var inner = Visit(node.Expression);
                return inner is ParameterExpression parameter && !parameter.Type.IsValueType
                    ? Expression.Condition(Expression.Equal(parameter, Expression.Constant(null, parameter.Type)), Expression.Default(node.Type), node.Update(inner))
                    : node.Update(inner);
            }
        }
    }
}
