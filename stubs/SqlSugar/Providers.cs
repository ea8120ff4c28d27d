// SqlSugar 替身的查询、插入、更新、删除(见 SqlSugarClient.cs)。
using System.Linq.Expressions;

namespace SqlSugar
{
    /// <summary>
    /// 查询: 字符串条件与排序拼入 SQL,表达式条件、排序、分页与投影在取回的行上执行
    /// </summary>
    public class QueryableProvider<T>(SqlSugarClient db, Func<string, Task<List<T>>> source)
    {
        private readonly List<Func<T, bool>> _filters = new();
        private string _where = "", _orderBy = "", _in = "";
        private Func<IEnumerable<T>, IEnumerable<T>> _sort = x => x;
        private int _take = int.MaxValue;
        private bool _useCache;

        public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            _filters.Add(SqlExpression.Compile(expression));
            return this;
        }

        public QueryableProvider<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            return isWhere ? Where(expression) : this;
        }

        public QueryableProvider<T> Where(string whereString)
        {
            if (!string.IsNullOrWhiteSpace(whereString)) _where += $" AND ({whereString})";
            return this;
        }

        public QueryableProvider<T> In(params object[] pkValues)
        {
            var key = db.EntityMaintenance.GetEntityInfo(typeof(T)).PrimaryKey.PropertyInfo;
            _filters.Add(x => pkValues.Any(id => Convert.ToString(id) == Convert.ToString(key.GetValue(x))));
            _in += " IN " + string.Join(",", pkValues);
            return this;
        }

        public QueryableProvider<T> OrderBy(string orderFileds)
        {
            if (!string.IsNullOrWhiteSpace(orderFileds)) _orderBy = " ORDER BY " + orderFileds;
            return this;
        }

        public QueryableProvider<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            var key = expression.Compile();
            // A second expression OrderBy replaces the first instead of adding a further key as in
            // SqlSugar. This in-memory sort also runs after the string ORDER BY, so it becomes the
            // main order whatever the call order, and the string order only breaks ties.
            _sort = type == OrderByType.Asc ? x => x.OrderBy(key) : x => x.OrderByDescending(key);
            return this;
        }

        public QueryableProvider<T> Take(int num)
        {
            _take = num;
            return this;
        }

        /// <summary>
        /// 查周期在两个日期之间的各分表中,分表日期在两个日期之间的行
        /// </summary>
        public QueryableProvider<T> SplitTable(DateTime beginTime, DateTime endTime)
        {
            var splitHelper = db.SplitHelper<T>();
            _filters.Add(x => splitHelper.GetSplitTime(x) is var time && time >= beginTime && time <= endTime);
            source = async where =>
            {
                var tables = await splitHelper.GetTablesAsync(beginTime, endTime);
                return tables.Count == 0 ? new List<T>()
                    : await db.Ado.SqlQueryAsync<T>($"SELECT * FROM ({string.Join(" UNION ALL ", tables.Select(x => $"SELECT * FROM [{x}]"))}) t" + where);
            };
            return this;
        }

        public QueryableProvider<T> WithCacheIF(bool isCache)
        {
            _useCache = isCache;
            return this;
        }

        public QueryableProvider<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            var select = expression.Compile();
            return new QueryableProvider<TResult>(db, async _ => (await ToListAsync()).Select(select).ToList());
        }

        public async Task<List<T>> ToListAsync()
        {
            var sql = " WHERE 1=1" + _where + _orderBy;
            var cacheKey = typeof(T) + sql + _in;
            var rows = _useCache && db.DataCache.TryGetValue(cacheKey, out var cached) ? (List<T>)cached : await source(sql);
            if (_useCache) db.DataCache[cacheKey] = rows;
            return _sort(rows.Where(x => _filters.All(filter => filter(x)))).Take(_take).ToList();
        }

        public async Task<List<T>> ToPageListAsync(int pageIndex, int pageSize, RefAsync<int> totalNumber = null)
        {
            var rows = await ToListAsync();
            if (totalNumber != null) totalNumber.Value = rows.Count;
            return rows.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        public async Task<T> FirstAsync()
        {
            return (await ToListAsync()).FirstOrDefault();
        }

        public async Task<bool> AnyAsync()
        {
            return (await ToListAsync()).Any();
        }
    }

    public class InsertableProvider<T>(SqlSugarClient db, List<T> insertObjs)
    {
        private string _tableName;
        private bool _splitTable;

        public InsertableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public InsertableProvider<T> SplitTable()
        {
            _splitTable = true;
            return this;
        }

        /// <summary>
        /// 一行的 INSERT 语句与参数(行为实体,或列名到值的字典);自增列不插入
        /// </summary>
        private string InsertSql(T insertObj, out Dictionary<string, object> row)
        {
            var entityInfo = db.EntityMaintenance.GetEntityInfo(typeof(T));
            row = insertObj as Dictionary<string, object>
                ?? entityInfo.Columns.Where(x => !x.IsIdentity).ToDictionary(x => x.DbColumnName, x => x.PropertyInfo.GetValue(insertObj));
            return $"INSERT INTO [{_tableName ?? entityInfo.DbTableName}] ({string.Join(", ", row.Keys.Select(x => $"[{x}]"))}) VALUES ({string.Join(", ", row.Keys.Select(x => "@" + x))})";
        }

        public async Task<int> ExecuteCommandAsync()
        {
            int count = 0;
            foreach (var insertObj in insertObjs)
            {
                count += await db.Ado.ExecuteCommandAsync(InsertSql(insertObj, out var row), row);
            }
            return count;
        }

        public async Task<long> ExecuteReturnBigIdentityAsync()
        {
            return Convert.ToInt64(await db.Ado.GetScalarAsync(InsertSql(insertObjs[0], out var row) + "; SELECT SCOPE_IDENTITY();", row));
        }

        public async Task<int> ExecuteReturnIdentityAsync()
        {
            return (int)await ExecuteReturnBigIdentityAsync();
        }

        /// <summary>
        /// 主键(long)为 0 时设为雪花 id 后插入,返回主键
        /// </summary>
        public async Task<long> ExecuteReturnSnowflakeIdAsync()
        {
            var key = db.EntityMaintenance.GetEntityInfo(typeof(T)).PrimaryKey.PropertyInfo;
            if (Convert.ToInt64(key.GetValue(insertObjs[0])) == 0)
            {
                key.SetValue(insertObjs[0], SnowFlakeSingle.instance.getID());
            }
            await ExecuteCommandAsync();
            return Convert.ToInt64(key.GetValue(insertObjs[0]));
        }

        /// <summary>
        /// 逐行插入(分表时插入行日期所在的表),返回各行的雪花 id
        /// </summary>
        public async Task<List<long>> ExecuteReturnSnowflakeIdListAsync()
        {
            var ids = new List<long>();
            foreach (var insertObj in insertObjs)
            {
                var tableName = _splitTable ? await db.SplitHelper<T>().CreateTableAsync(insertObj) : _tableName;
                ids.Add(await new InsertableProvider<T>(db, new List<T> { insertObj }).AS(tableName).ExecuteReturnSnowflakeIdAsync());
            }
            return ids;
        }
    }

    /// <summary>
    /// 更新: 按主键更新实体,或匿名对象中的主键与列
    /// </summary>
    public class UpdateableProvider<T>(SqlSugarClient db, List<object> updateObjs)
    {
        private string[] _updateColumns, _ignoreColumns;
        private string _where, _tableName;

        public UpdateableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public UpdateableProvider<T> UpdateColumns(params string[] columns)
        {
            _updateColumns = columns;
            return this;
        }

        public UpdateableProvider<T> IgnoreColumns(params string[] columns)
        {
            _ignoreColumns = columns;
            return this;
        }

        public UpdateableProvider<T> Where(string whereSql)
        {
            _where = whereSql;
            return this;
        }

        public async Task<int> ExecuteCommandAsync()
        {
            var entityInfo = db.EntityMaintenance.GetEntityInfo(typeof(T));
            var keys = entityInfo.Columns.Where(x => x.IsPrimarykey).Select(x => x.DbColumnName).ToList();
            int count = 0;
            foreach (var updateObj in updateObjs)
            {
                var row = entityInfo.Columns.Where(x => updateObj.GetType().GetProperty(x.PropertyInfo.Name) != null)
                    .ToDictionary(x => x.DbColumnName, x => updateObj.GetType().GetProperty(x.PropertyInfo.Name).GetValue(updateObj));
                var columns = row.Keys.Where(x => !keys.Contains(x)
                    && (_updateColumns == null || _updateColumns.Contains(x, StringComparer.OrdinalIgnoreCase))
                    && (_ignoreColumns == null || !_ignoreColumns.Contains(x, StringComparer.OrdinalIgnoreCase)));
                var sql = $"UPDATE [{_tableName ?? entityInfo.DbTableName}] SET {string.Join(", ", columns.Select(x => $"[{x}] = @{x}"))} WHERE {string.Join(" AND ", keys.Select(x => $"[{x}] = @{x}"))}";
                count += await db.Ado.ExecuteCommandAsync(string.IsNullOrWhiteSpace(_where) ? sql : $"{sql} AND ({_where})", row);
            }
            return count;
        }

        public async Task<bool> ExecuteCommandHasChangeAsync()
        {
            return await ExecuteCommandAsync() > 0;
        }
    }

    public class DeleteableProvider<T>(SqlSugarClient db) where T : class, new()
    {
        private readonly List<object> _pkValues = new();
        private Expression<Func<T, bool>> _where;
        private string _tableName;

        public DeleteableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public DeleteableProvider<T> In(params object[] pkValues)
        {
            _pkValues.AddRange(pkValues);
            return this;
        }

        public DeleteableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            _where = expression;
            return this;
        }

        public async Task<bool> ExecuteCommandHasChangeAsync()
        {
            var entityInfo = db.EntityMaintenance.GetEntityInfo(typeof(T));
            if (_where != null)
            {
                // SqlSugar puts the expression into the DELETE's WHERE clause, but this reads rows
                // through db.Queryable<T>() without the AS table name. It then filters them in
                // memory and deletes the matches by primary key.
                _pkValues.AddRange((await db.Queryable<T>().Where(_where).ToListAsync()).Select(entityInfo.PrimaryKey.PropertyInfo.GetValue));
            }
            return await db.Ado.ExecuteCommandAsync($"DELETE FROM [{_tableName ?? entityInfo.DbTableName}] WHERE [{entityInfo.PrimaryKey.DbColumnName}] IN @pkValues", new { pkValues = _pkValues }) > 0;
        }
    }
}
