using System.Data;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using SqlSugar;
using Zenrinex.Core.Model;

namespace Zenrinex.Core.Helper
{
    public static class NPOIHelper { public static void ExportExcel(DataTable dt, string title, string sheetName, string path) => throw new NotImplementedException(); }
    public static class ReportHelper
    {
        public static Task<(string, string)> GetImportFilePath(IFormFile file, string menuName) => throw new NotImplementedException();
        public static DataTable ReadImportExcel(string path, string sheetName) => throw new NotImplementedException();
        public static Task<(List<Dictionary<string, object>>, int)> ValidImportExcel(ISqlSugarClient db, List<QueryExportColumn> columns, DataTable dt) => throw new NotImplementedException();
        public static string ImportTemplate(ISqlSugarClient db, List<QueryExportColumn> columns, DataTable dt, string menuName) => throw new NotImplementedException();
    }
    public static class FileHelper { public static string GetPostfixStr(string p) => throw new NotImplementedException(); public static string GetPhysicsPath() => throw new NotImplementedException(); }
    public static class DateTimeHelper { public static string ConvertToSecondString1(DateTime d) => throw new NotImplementedException(); }
}
