/*
 * Builds a single-table SELECT string: Select and Where collect text parts in call order, and
 * GetSql joins them.
 */
namespace Zenrinex.Core.DB.Dapper
{
    /// <summary>
    /// 拼接单表 SELECT 语句
    /// </summary>
    public class DbSelect(string tableName, string alias)
    {
        private readonly List<string> _selects = new();
        private readonly List<string> _wheres = new();

        /// <summary>
        /// 是否加入默认条件 {alias}.IsEnable = 1
        /// </summary>
        public bool IsInitDefaultValue { get; set; } = true;

        public void Select(string field)
        {
            _selects.Add(field);
        }

        public void Where(string field, string operate, object value)
        {
            // Strings are quoted with embedded single quotes doubled, e.g. O'Neil becomes
            // 'O''Neil'; other values use Convert.ToString.
            var text = value is string ? $"'{value.ToString().Replace("'", "''")}'" : Convert.ToString(value);
            _wheres.Add($"{field} {operate.Trim()} {text}");
        }

        public string GetSql()
        {
            var wheres = IsInitDefaultValue ? _wheres.Prepend($"{alias}.IsEnable = 1") : _wheres;
            // WHERE 1=1 lets every condition be appended as ' AND ...', e.g. WHERE 1=1 AND
            // p.IsEnable = 1 AND p.Code = 'A'. tableName has to carry the alias itself, such as
            // 'Product p', for the alias condition to resolve.
            return $"SELECT {string.Join(", ", _selects)} FROM {tableName} WHERE 1=1{string.Concat(wheres.Select(x => " AND " + x))}";
        }
    }
}
