/*
 * Thin reflection wrappers that read public properties by type or by name.
 */
using System.Reflection;

namespace Zenrinex.Core.Extensions
{
    public static class GenericTypeExtensions
    {
        public static IEnumerable<PropertyInfo> GetGenericProperties(this Type type)
        {
            return type.GetProperties();
        }

        public static bool HasField(this object obj, string fieldName)
        {
            // GetProperty matches the exact, case-sensitive name on the runtime type.
            return obj.GetType().GetProperty(fieldName) != null;
        }

        public static void SetValueForField(this object obj, string fieldName, object value)
        {
            // GetProperty returns null for an unknown name, so this throws NullReferenceException;
            // HasField checks first.
            obj.GetType().GetProperty(fieldName).SetValue(obj, value);
        }
    }
}
