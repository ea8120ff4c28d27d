/*
 * Plain row shape for one user data role: role id and type plus one non-nullable int flag per data
 * dimension.
 */
namespace Zenrinex.Core.Model.ViewModels.Extend
{
    /// <summary>
    /// 用户的数据角色
    /// </summary>
    public class Ghrs_UserDataRoleExtend
    {
        public int DataRoleID { get; set; }
        public int DataRoleType { get; set; }
        public int DeptType { get; set; }
        /// <summary>
        /// The example seeds this as 1 for role 1.
        /// </summary>
        public int AllDataBelong { get; set; }
        public int AllGrade { get; set; }
        public int AllTitle { get; set; }
        public int AllZone { get; set; }
        public int AllPeriodMaster { get; set; }
        public int ALLDL_IDL { get; set; }
    }
}
