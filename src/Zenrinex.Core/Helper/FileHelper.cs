/*
 * Helpers for file paths and timestamp strings.
 */
namespace Zenrinex.Core.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// 文件后缀(含 .)
        /// </summary>
        public static string GetPostfixStr(string fileName)
        {
            // Keeps the dot, so 'a.xlsx' gives '.xlsx'; a name with no extension gives an empty
            // string.
            return Path.GetExtension(fileName);
        }

        /// <summary>
        /// 导出、导入与模板文件的根目录: 当前目录下的 wwwroot
        /// </summary>
        public static string GetPhysicsPath()
        {
            // Built from the process working directory, not from the application base directory.
            return Environment.CurrentDirectory + Path.DirectorySeparatorChar + "wwwroot";
        }
    }

    public static class DateTimeHelper
    {
        public static string ConvertToSecondString1(DateTime dateTime)
        {
            // Fourteen digits with no separators and a 24-hour clock, so 14:05:09 ends in 140509.
            return dateTime.ToString("yyyyMMddHHmmss");
        }
    }
}
