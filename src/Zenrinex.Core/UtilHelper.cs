/*
 * Null-tolerant helpers that treat null, DBNull and blank text as empty, and turn any object into
 * trimmed text or an int.
 */
namespace Zenrinex.Core
{
    public static class UtilHelper
    {
        public static bool IsNullOrEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        public static bool IsNull(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string ObjToString(object value)
        {
            return value == null ? "" : value.ToString().Trim();
        }

        public static int ObjToInt(object value)
        {
            // Unparsable text gives 0: " 42 " gives 42, while "4.5" or null gives 0.
            return int.TryParse(ObjToString(value), out int result) ? result : 0;
        }
    }
}
