/*
 * Two-value enum that separates saving from updating.
 */
namespace Zenrinex.Core.Common.Enums
{
    public enum ModifyType
    {
        SAVE,
        UPDATE
    }
}
