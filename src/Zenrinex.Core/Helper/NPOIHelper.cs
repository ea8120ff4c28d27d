/*
 * Writes a DataTable to an .xlsx file with NPOI. ExportExcel lays out the rows in a new XSSF
 * workbook, and the Save extension creates the target folder and writes the file.
 */
using System.Data;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Zenrinex.Core.Helper
{
    public static class NPOIHelper
    {
        /// <summary>
        /// DataTable 写入 xlsx: 有标题时首行为标题,然后是列名与各行
        /// </summary>
        public static void ExportExcel(DataTable dt, string title, string sheetName, string filePath)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet(sheetName);
            int rowIndex = 0;
            if (title != null)
            {
                // The title fills row 0 and is merged across all data columns; a single-column
                // table needs no merge.
                sheet.CreateRow(rowIndex++).CreateCell(0).SetCellValue(title);
                if (dt.Columns.Count > 1) sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, dt.Columns.Count - 1));
            }
            // rowIndex is 1 after a title and 0 without one, so the header row sits directly under
            // the title when there is one.
            var header = sheet.CreateRow(rowIndex++);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                header.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            }
            foreach (DataRow dataRow in dt.Rows)
            {
                var row = sheet.CreateRow(rowIndex++);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var value = dataRow[i];
                    // int, long, decimal and double become numeric cells through double. Dates
                    // become yyyy-MM-dd HH:mm:ss text. Any other type, including short, float and
                    // DBNull, goes through Convert.ToString, which gives empty text for DBNull.
                    if (value is int or long or decimal or double) row.CreateCell(i).SetCellValue(Convert.ToDouble(value));
                    else row.CreateCell(i).SetCellValue(value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value));
                }
            }
            workbook.Save(filePath);
        }

        public static void Save(this IWorkbook workbook, string filePath)
        {
            // Creates any missing folders; File.Create then overwrites an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using var stream = File.Create(filePath);
            workbook.Write(stream);
        }
    }
}
