// SqlSugar 替身的按日期分表(见 SqlSugarClient.cs): 实体标 [SplitTable(SplitType.X)],表名模板含 {year}{month}{day},
// 标 [SplitField] 的日期属性决定行所在的表;表在第一次插入时建立。
using System.Reflection;
using System.Text.RegularExpressions;

namespace SqlSugar
{
    /// <summary>
    /// Only day, month and year periods exist here, while SqlSugar's SplitType also offers week and
    /// season periods.
    /// </summary>
    public enum SplitType
    {
        Day,
        Month,
        Year
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplitTableAttribute(SplitType splitType) : Attribute
    {
        public SplitType SplitType { get; } = splitType;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SplitFieldAttribute : Attribute
    {
    }

    public class SplitTableContext<T>(SqlSugarClient db)
    {
        private readonly SplitType _splitType = typeof(T).GetCustomAttribute<SplitTableAttribute>().SplitType;
        private readonly EntityInfo _entityInfo = db.EntityMaintenance.GetEntityInfo(typeof(T));
        private readonly PropertyInfo _splitField = typeof(T).GetProperties().FirstOrDefault(x => x.GetCustomAttribute<SplitFieldAttribute>() != null);

        /// <summary>
        /// 日期所在周期的表名(按年为当年 01 月 01 日,按月为当月 01 日)
        /// </summary>
        public string GetTableName(DateTime dateTime)
        {
            return _entityInfo.DbTableName.Replace("{year}", dateTime.ToString("yyyy"))
                .Replace("{month}", _splitType == SplitType.Year ? "01" : dateTime.ToString("MM"))
                .Replace("{day}", _splitType == SplitType.Day ? dateTime.ToString("dd") : "01");
        }

        /// <summary>
        /// 周期在两个日期之间的已有的表
        /// </summary>
        internal async Task<List<string>> GetTablesAsync(DateTime beginTime, DateTime endTime)
        {
            string first = GetTableName(beginTime), last = GetTableName(endTime);
            var pattern = "^" + Regex.Escape(_entityInfo.DbTableName).Replace(@"\{year}", @"\d{4}").Replace(@"\{month}", @"\d{2}").Replace(@"\{day}", @"\d{2}") + "$";
            return (await db.Ado.SqlQueryAsync<string>("SELECT name FROM sys.tables"))
                .Where(x => Regex.IsMatch(x, pattern) && string.CompareOrdinal(x, first) >= 0 && string.CompareOrdinal(x, last) <= 0)
                .OrderBy(x => x).ToList();
        }

        /// <summary>
        /// 实体的分表日期([SplitField] 属性的值)
        /// </summary>
        internal DateTime GetSplitTime(T entity)
        {
            return (DateTime)_splitField.GetValue(entity);
        }

        /// <summary>
        /// 实体所在的表,不存在时按实体建表
        /// </summary>
        internal async Task<string> CreateTableAsync(T entity)
        {
            var tableName = GetTableName(GetSplitTime(entity));
            if (await db.Ado.GetIntAsync("SELECT COUNT(1) FROM sys.tables WHERE name = @name", new { name = tableName }) == 0)
            {
                var columns = _entityInfo.Columns.Select(x => $"[{x.DbColumnName}] {ColumnType(x.PropertyInfo.PropertyType)}{(x.IsPrimarykey ? " PRIMARY KEY" : "")}");
                await db.Ado.ExecuteCommandAsync($"CREATE TABLE [{tableName}] ({string.Join(", ", columns)})");
            }
            return tableName;
        }

        private static string ColumnType(Type type)
        {
            return (Nullable.GetUnderlyingType(type) ?? type).Name switch
            {
                "Int64" => "BIGINT",
                "Int32" => "INT",
                "DateTime" => "DATETIME",
                "Decimal" => "DECIMAL(18, 2)",
                "Boolean" => "BIT",
                _ => "NVARCHAR(max)"
            };
        }
    }
}
