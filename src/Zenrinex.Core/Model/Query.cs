/*
 * Request shapes for paged queries, exports and form lookups, plus the column, toolbar and message
 * descriptors that go with them. jsonParam stays a raw JObject whose keys are field names and
 * whose values have the shape of JsonParam.
 */
using Newtonsoft.Json.Linq;

namespace Zenrinex.Core.Model
{
    /// <summary>
    /// 分页查询
    /// </summary>
    public class QueryBody
    {
        /// <summary>
        /// pageNum starts at 1, but pageSize has no default, so an unset size is 0.
        /// </summary>
        public int pageNum { get; set; } = 1;
        public int pageSize { get; set; }
        public string orderBy { get; set; }
        /// <summary>
        /// Defaults to 1, as langId does in QueryExport and QueryForm.
        /// </summary>
        public int langId { get; set; } = 1;
        /// <summary>
        /// 字段名 → {"operationKey":..,"columnValue":..}
        /// </summary>
        public JObject jsonParam { get; set; }
    }

    public class JsonParam
    {
        public string operationKey { get; set; }
        /// <summary>
        /// Typed as object, so Json.NET leaves a number as long or double and an array as a JArray.
        /// </summary>
        public object columnValue { get; set; }
    }

    public class QueryExport
    {
        public string menuName { get; set; }
        public int langId { get; set; } = 1;
        public JObject jsonParam { get; set; }
        /// <summary>
        /// Created up front, so exportSet is not null unless a request sets it to null.
        /// </summary>
        public ExportSet exportSet { get; set; } = new ExportSet();
    }

    public class ExportSet
    {
        public string TitleName { get; set; }
        public List<long> SelectRowKeys { get; set; }
        /// <summary>
        /// ExFields starts as an empty list, while SelectRowKeys stays null until it is sent.
        /// </summary>
        public List<string> ExFields { get; set; } = new List<string>();
    }

    public class QueryForm
    {
        /// <summary>
        /// Nullable, so a request with no id carries null.
        /// </summary>
        public long? id { get; set; }
        public string menuName { get; set; }
        public int langId { get; set; } = 1;
    }

    public class QueryExportColumn
    {
        public long sortNum { get; set; }
        public string field { get; set; }
        public string label { get; set; }
        public string dataSource { get; set; }
        public string dataSourceType { get; set; }
        public string required { get; set; }
        public string dataType { get; set; }
        public string commentText { get; set; }
        public string elementType { get; set; }
        public int? dataSourceId { get; set; }
        public string Comment { get; set; }
    }

    public class FormToolbar
    {
        public string fnKey { get; set; }
        public string fnTitle { get; set; }
        public string icon { get; set; }
    }

    public class DT_PageMutiMsg
    {
        public string field { get; set; }
        public string label { get; set; }
    }
}
