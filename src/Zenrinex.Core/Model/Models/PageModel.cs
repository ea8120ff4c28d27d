/*
 * Holds one page of results with its counters, and the inputs for requesting a page.
 */
namespace Zenrinex.Core.Model.Models
{
    /// <summary>
    /// 分页结果
    /// </summary>
    public class PageModel<T>(int page, int dataCount, int pageSize, List<T> data)
    {
        public int page { get; set; } = page;
        /// <summary>
        /// QueryPage fills this with the total across all pages, not with the length of data.
        /// </summary>
        public int dataCount { get; set; } = dataCount;
        public int PageSize { get; set; } = pageSize;
        public List<T> data { get; set; } = data;
    }

    /// <summary>
    /// 分页条件
    /// </summary>
    public class PaginationModel
    {
        /// <summary>
        /// The defaults ask for the first page of 20 rows, matching QueryPage's own defaults.
        /// </summary>
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public string OrderByFileds { get; set; }
        /// <summary>
        /// 查询条件,格式见 DynamicLinqFactory
        /// </summary>
        public string Conditions { get; set; }
    }
}
