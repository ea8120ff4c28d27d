/*
 * Reflection helpers that resolve a SqlSugar table name and collect the properties marked with
 * OnlyAttribute.
 */
using System.Reflection;
using SqlSugar;

namespace Zenrinex.Core.DB.Dapper.Extensions
{
    /// <summary>
    /// 标记值不能重复的属性,PromptName 为重复时的提示名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OnlyAttribute(string promptName) : Attribute
    {
        public string PromptName { get; } = promptName;
    }

    public static class EntityProperties
    {
        public static string GetEntityTableName(this Type type)
        {
            // Uses the SugarTable name when the attribute is present and the class name otherwise,
            // so Product maps to 'Product'.
            return type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;
        }

        /// <summary>
        /// 取实体中标记为不能重复([Only])的列、值与提示名称
        /// </summary>
        public static void GetOnlyList<TEntity>(TEntity entity, ref List<string> columns, ref List<object> val, ref List<string> pName)
        {
            // The three lists grow in step, so index i in each refers to the same property.
            // Existing items are kept, and new ones follow GetProperties order.
            foreach (var property in typeof(TEntity).GetProperties())
            {
                var only = property.GetCustomAttribute<OnlyAttribute>();
                if (only != null)
                {
                    columns.Add(property.Name);
                    // Reads the value from the given entity, so an unset reference property adds
                    // null.
                    val.Add(property.GetValue(entity));
                    pName.Add(only.PromptName);
                }
            }
        }
    }
}
