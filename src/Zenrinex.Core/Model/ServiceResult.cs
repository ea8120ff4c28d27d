/*
 * Response wrappers. ServiceResult carries a flag, a message and data; ServicePageResult puts the
 * rows under result.DT_TableDataT1 next to the paging numbers; ServiceFormResult puts the form
 * parts under result.
 */
namespace Zenrinex.Core.Model
{
    public class ServiceResult<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }

        /// <summary>
        /// The only factory here, and it always sets Success to true; a result made with new starts
        /// with Success false.
        /// </summary>
        public static ServiceResult<T> OprateSuccess(string message, T data)
        {
            return new ServiceResult<T> { Success = true, Message = message, Data = data };
        }
    }

    /// <summary>
    /// Arguments follow PageModel's constructor order, so page maps to pageNum and dataCount to
    /// totalCount.
    /// </summary>
    public class ServicePageResult<T>(int pageNum, int totalCount, int pageSize, List<T> list)
    {
        public int pageNum { get; set; } = pageNum;
        public int pageSize { get; set; } = pageSize;
        public int totalCount { get; set; } = totalCount;
        public TableData<T> result { get; set; } = new TableData<T> { DT_TableDataT1 = list };
    }

    public class TableData<T>
    {
        public List<T> DT_TableDataT1 { get; set; }
    }

    public class ServiceFormResult<T>
    {
        /// <summary>
        /// Created eagerly, so result is never null on a new instance.
        /// </summary>
        public FormData<T> result { get; set; } = new FormData<T>();
    }

    /// <summary>
    /// Inherits DT_TableDataT1, so a form result also carries table rows beside the JM_ parts.
    /// </summary>
    public class FormData<T> : TableData<T>
    {
        public object JM_PageFormActionsT1 { get; set; }
        public object JM_TableColumnT1 { get; set; }
        public object JM_PageFormT1 { get; set; }
        public List<DT_PageMutiMsg> DT_PageMutiMsg { get; set; }
    }

    public class ExcelData
    {
        public string filePath { get; set; }
        public string fileName { get; set; }
        public int SuccessCount { get; set; }
        public int ErrorCount { get; set; }
    }
}
