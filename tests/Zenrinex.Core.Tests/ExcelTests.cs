/*
 * Runs DemoService's template download, import and export end to end on the F_Demo page from Page,
 * and reads the produced .xlsx files back with NPOI. The three edit columns shape the template and
 * the import checks: 编码 is required, 归属 is int and 日期 is GDatePicker. The query settings shape the
 * export. Fill turns a downloaded template into an uploaded IFormFile, so each import carries the
 * header that ImportTemplate wrote.
 */
using Microsoft.AspNetCore.Http;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using Zenrinex.Core.Helper;
using Zenrinex.Core.Model;

namespace Zenrinex.Core.Tests
{
    public class ExcelTests
    {
        private const string Page = @"
INSERT INTO Ghrs_Menu VALUES ('F_Demo', '示例页', NULL, NULL, 1);
INSERT INTO Ghrs_DataRole (DataRoleID, DataRoleType, AllDataBelong, IsEnable) VALUES (1, 1, 1, 1);
INSERT INTO Ghrs_UserDataRole VALUES (1, 1, 1);
INSERT INTO Ghrs_PageSettingEdit (pageNo, field, label, required, rowNum, colNum, dataType, elementType, defaultHidden, IsEnable) VALUES
 ('F_Demo', 'Code', '编码', 'true', '1', '1', 'string', 'Input', 'false', 1),
 ('F_Demo', 'DataBelongID', '归属', 'false', '1', '2', 'int', 'Input', 'false', 1),
 ('F_Demo', 'CreateTime', '日期', 'false', '2', '1', 'date', 'GDatePicker', 'false', 1);
INSERT INTO Ghrs_PageSettingQuery VALUES ('F_Demo', 'Code', '编码', 'false', 1, 1), ('F_Demo', 'DataBelongID', '归属', NULL, 2, 1), ('F_Demo', 'Name', '名称', 'true', 3, 1);";

        private static ISheet Open(string path, string sheetName = "导入数据")
        {
            // Returned paths carry a "/Advanced" prefix in front of a path relative to
            // FileHelper.GetPhysicsPath(), so the prefix is removed to reach the file.
            using var stream = File.OpenRead(FileHelper.GetPhysicsPath() + path.Replace("/Advanced", ""));
            return new XSSFWorkbook(stream).GetSheet(sheetName);
        }

        private static IFormFile Fill(string templatePath, params string[][] rows)
        {
            var sheet = Open(templatePath);
            for (int i = 0; i < rows.Length; i++)
            {
                // Data rows start at row 1, below the header in row 0, and every value is written
                // as text.
                var row = sheet.CreateRow(i + 1);
                for (int j = 0; j < rows[i].Length; j++) row.CreateCell(j).SetCellValue(rows[i][j]);
            }
            var stream = new MemoryStream();
            // Passing true leaves the MemoryStream open; FormFile reads from it afterwards, which
            // a closed stream would not allow.
            sheet.Workbook.Write(stream, true);
            return new FormFile(stream, 0, stream.Length, "file", "导入.xlsx");
        }

        [Fact]
        public async Task TemplateImportAndExport()
        {
            var service = TestDb.Create(Page);
            var template = await service.DownloadExcel("F_Demo");
            Assert.Matches(@"^示例页_\d{14}\.xlsx$", template.Message);
            var header = Open(template.Data).GetRow(0);
            Assert.Equal(new[] { "编码", "归属", "日期" }, header.Cells.Select(x => x.StringCellValue));
            // Only commented cells carry notes: 必填 on the required 编码 and 输入日期 on the GDatePicker
            // column.
            Assert.Equal(("必填", "输入日期"), (header.GetCell(0).CellComment.String.String, header.GetCell(2).CellComment.String.String));
            // The directory parts of the menu name are dropped, so the file still lands under
            // files/template/<id>/.
            Assert.Matches(@"^/Advanced/files/template/\d+/F_Demo\.xlsx$", (await service.DownloadExcel("../../../F_Demo")).Data.Replace('\\', '/'));

            var imported = await service.ImportExcel(Fill(template.Data, new[] { "A1", "7", "2026-05-01" }, new[] { "B2", "", "" }), "F_Demo");
            // Both rows pass, since B2 leaves only the optional 归属 and 日期 empty, so no error file
            // path comes back.
            Assert.Equal((2, 0, null), (imported.Data.SuccessCount, imported.Data.ErrorCount, imported.Data.filePath));

            var export = await service.ExportExcel(new QueryExport { menuName = "F_Demo", exportSet = new ExportSet { TitleName = "示例" } });
            Assert.Equal("示例.xlsx", export.Data.fileName);
            var sheet = Open(export.Data.filePath, "sheet1");
            Assert.Equal("示例", sheet.GetRow(0).GetCell(0).StringCellValue);
            // Row 0 holds the title and row 1 the headers from the query settings; Name gets no
            // header here.
            Assert.Equal(new[] { "编码", "归属" }, sheet.GetRow(1).Cells.Select(x => x.StringCellValue));
            // The data rows have no fixed order, so the codes are sorted. The 7 is taken from
            // whichever row has a cell in column 1, because B2's empty 归属 leaves no cell.
            Assert.Equal(new[] { "A1", "B2" }, new[] { sheet.GetRow(2), sheet.GetRow(3) }.Select(x => x.GetCell(0).StringCellValue).Order());
            Assert.Equal(7, sheet.GetRow(2).GetCell(1)?.NumericCellValue ?? sheet.GetRow(3).GetCell(1).NumericCellValue);

            var id = (await service.Query(x => x.Code == "B2")).Single().Id;
            // Exporting only B2's id with ExFields DataBelongID and Name gives a single header,
            // 归属, and three rows: title, header and the selected record.
            export = await service.ExportExcel(new QueryExport { menuName = "F_Demo", exportSet = new ExportSet { TitleName = "选中", SelectRowKeys = new() { id }, ExFields = new() { "DataBelongID", "Name" } } });
            sheet = Open(export.Data.filePath, "sheet1");
            Assert.Equal(("归属", 3), (sheet.GetRow(1).Cells.Single().StringCellValue, sheet.LastRowNum + 1));

            export = await service.ExportExcel(new QueryExport { menuName = "F_Demo", exportSet = new ExportSet { TitleName = "../../上级" } });
            // The title's directory parts are dropped from the file name, while the title cell
            // keeps the full text.
            Assert.Matches(@"^/Advanced/files/export/\d+/上级\.xlsx$", export.Data.filePath.Replace('\\', '/'));
            Assert.Equal("../../上级", Open(export.Data.filePath, "sheet1").GetRow(0).GetCell(0).StringCellValue);
        }

        [Fact]
        public async Task Import_InvalidRows_GiveTheErrorFileAndInsertNothing()
        {
            var service = TestDb.Create(Page);
            var template = await service.DownloadExcel("F_Demo");
            var imported = await service.ImportExcel(Fill(template.Data, new[] { "A1", "7", "2026-05-01" }, new[] { "", "abc", "明天" }), "F_Demo");
            // One failing row blocks the whole import: SuccessCount is 0 and the table stays
            // empty, even though A1 is valid.
            Assert.Equal((0, 1), (imported.Data.SuccessCount, imported.Data.ErrorCount));
            Assert.Empty(await service.Query());
            var errors = Open(imported.Data.filePath);
            // The error file keeps the template columns and adds 错误信息 at index 3; the valid row
            // gets an empty message.
            Assert.Equal("错误信息", errors.GetRow(0).GetCell(3).StringCellValue);
            Assert.Equal("", errors.GetRow(1).GetCell(3).StringCellValue);
            // A row's messages are joined with ';' in column order: required 编码 is empty, "abc"
            // fails the int check and "明天" fails the date parse.
            Assert.Equal("编码必填;归属【abc】格式不正确;日期【明天】格式不正确", errors.GetRow(2).GetCell(3).StringCellValue);
        }
    }
}
