/*
 * Builds the header-only import workbook for a page, saves an uploaded import file, reads a sheet
 * into a DataTable of trimmed text, and checks each row against the page's import columns. An
 * import runs in this order: GetImportFilePath, then ReadImportExcel on the returned physical
 * path, then ValidImportExcel on that table. ValidImportExcel adds an error column that the caller
 * can write back out. Template and import files go under FileHelper.GetPhysicsPath() and are named
 * by a new SnowFlake id, so repeated calls for the same menu do not overwrite each other.
 */
using System.Data;
using Microsoft.AspNetCore.Http;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SqlSugar;
using Zenrinex.Core.Model;

namespace Zenrinex.Core.Helper
{
    /// <summary>
    /// 导入模板、导入文件的读取与校验
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// This is the platform separator, so on Windows the relative paths built here contain
        /// backslashes; the tests change them to '/' before matching.
        /// </summary>
        private static readonly char Separator = Path.DirectorySeparatorChar;

        /// <summary>
        /// 生成导入模板: 工作表“导入数据”,表头为导入列的标签并带批注;返回模板路径
        /// </summary>
        public static string ImportTemplate(ISqlSugarClient db, List<QueryExportColumn> columns, DataTable dt, string menuName)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("导入数据");
            var header = sheet.CreateRow(0);
            var drawing = sheet.CreateDrawingPatriarch();
            for (int i = 0; i < columns.Count; i++)
            {
                var cell = header.CreateCell(i);
                cell.SetCellValue(columns[i].label);
                if (!string.IsNullOrEmpty(columns[i].Comment))
                {
                    // The anchor spans column i to i + 2 and row 0 to row 3, which sets the box
                    // the note shows in. Only columns with a non-empty Comment get a note, for
                    // example 必填 on a required column.
                    cell.CellComment = drawing.CreateCellComment(new XSSFClientAnchor(0, 0, 0, 0, i, 0, i + 2, 3));
                    cell.CellComment.String = new XSSFRichTextString(columns[i].Comment);
                }
            }
            // Path.GetFileName keeps only the last segment of menuName, so "../../../F_Demo" still
            // gives template\<id>\F_Demo.xlsx inside the template folder.
            string filePathRelative = $"{Separator}files{Separator}template{Separator}{SnowFlakeSingle.instance.getID()}{Separator}{Path.GetFileName(menuName)}.xlsx";
            workbook.Save(FileHelper.GetPhysicsPath() + filePathRelative);
            // The "/Advanced" prefix goes in front of the relative path. To reach the saved file,
            // remove the prefix and append the rest to FileHelper.GetPhysicsPath(), as
            // ExcelTests.Open does.
            return "/Advanced" + filePathRelative;
        }

        /// <summary>
        /// 保存上传的导入文件,返回(相对目录, 文件的物理路径)
        /// </summary>
        public static async Task<(string, string)> GetImportFilePath(IFormFile file, string menuName)
        {
            string originPath = $"{Separator}files{Separator}import{Separator}{Path.GetFileName(menuName)}{Separator}";
            // The stored name is a new SnowFlake id plus the ending that FileHelper.GetPostfixStr
            // takes from the uploaded name, so two uploads with the same name land in separate
            // files.
            string filePath = FileHelper.GetPhysicsPath() + originPath + SnowFlakeSingle.instance.getID() + FileHelper.GetPostfixStr(file.FileName);
            // Creates the menu's import folder on first use and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // The stream is disposed when the method finishes, after the copy, so the file is
            // closed by the time the caller reads it.
            using var stream = File.Create(filePath);
            await file.CopyToAsync(stream);
            return (originPath, filePath);
        }

        /// <summary>
        /// 读取工作表: 首行为列名,跳过空行
        /// </summary>
        public static DataTable ReadImportExcel(string filePath, string sheetName)
        {
            using var stream = File.OpenRead(filePath);
            var sheet = new XSSFWorkbook(stream).GetSheet(sheetName);
            var formatter = new DataFormatter();
            var dt = new DataTable();
            // The header row gives the column names and the table's width; cells after the last
            // header column are never read. Two equal header texts make DataTable.Columns.Add
            // throw DuplicateNameException.
            foreach (var cell in sheet.GetRow(0).Cells)
            {
                dt.Columns.Add(formatter.FormatCellValue(cell));
            }
            // LastRowNum is the zero-based index of the last row, so the loop includes it. Rows
            // that were never written come back null and format as empty text, like missing cells.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                var values = Enumerable.Range(0, dt.Columns.Count).Select(j => formatter.FormatCellValue(row?.GetCell(j)).Trim()).ToArray();
                // A row is kept if any trimmed value is non-empty: ["", "", ""] is dropped, while
                // ["", "abc", ""] is kept for validation.
                if (values.Any(x => x != "")) dt.Rows.Add(values);
            }
            return dt;
        }

        /// <summary>
        /// 按页面的导入列校验各行(必填;整数、小数与日期能否转换),错误写入“错误信息”列;返回(字段到值的各行, 错误行数)
        /// </summary>
        public static Task<(List<Dictionary<string, object>>, int)> ValidImportExcel(ISqlSugarClient db, List<QueryExportColumn> columns, DataTable dt)
        {
            var dictList = new List<Dictionary<string, object>>();
            int errorCount = 0;
            // The error column goes into the caller's table, so it is saved with the data when the
            // table becomes the error file. Calling this again on the same table throws
            // DuplicateNameException.
            dt.Columns.Add("错误信息");
            foreach (DataRow row in dt.Rows)
            {
                var dict = new Dictionary<string, object>();
                var errors = new List<string>();
                foreach (var column in columns)
                {
                    // A label missing from the sheet's columns reads as "", which then fails only
                    // for a required column.
                    string text = dt.Columns.Contains(column.label) ? Convert.ToString(row[column.label]) : "";
                    // The checks run in order: empty text first, then dataType, then elementType.
                    // An "int" column is therefore parsed as a number even if its element is a
                    // date picker. For example, "abc" under int fails int.TryParse, "明天" under
                    // GDatePicker fails DateTime.TryParse, and "" passes when required is not
                    // "true".
                    bool valid = text == "" ? column.required != "true"
                        : column.dataType == "int" ? int.TryParse(text, out _)
                        : column.dataType == "decimal" ? decimal.TryParse(text, out _)
                        : column.elementType is "GDatePicker" or "YearMonthPicker" ? DateTime.TryParse(text, out _)
                        : true;
                    if (!valid) errors.Add(text == "" ? $"{column.label}必填" : $"{column.label}【{text}】格式不正确");
                    // Empty text is stored as null in the row dictionary, not as "".
                    dict[column.field] = text == "" ? null : text;
                }
                row["错误信息"] = string.Join(";", errors);
                // Counts rows, not messages: a row with three failures adds 1.
                errorCount += errors.Any() ? 1 : 0;
                dictList.Add(dict);
            }
            // All the work above runs synchronously; the returned Task is already complete.
            return Task.FromResult((dictList, errorCount));
        }
    }
}
