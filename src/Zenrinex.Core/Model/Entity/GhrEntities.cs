/*
 * Plain SqlSugar entity classes for user, parameter detail, data-belong, department, staff,
 * data-role detail and message tables. None carries a SugarTable attribute, so GetEntityTableName
 * maps each one to its class name. Only Ghrs_ParaDetail has an identity key, which decides which
 * branch BaseRepository.Add takes for each class.
 */
using SqlSugar;

namespace Zenrinex.Core.Model.Entity
{
    public class Ghrs_User
    {
        /// <summary>
        /// The key is set by the caller and is not an identity, so BaseRepository.Add takes its
        /// snowflake branch for this type.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string UserEname { get; set; }
        public int? UserStaffID { get; set; }
    }

    public class Ghrs_ParaDetail
    {
        /// <summary>
        /// The only identity key in these classes, so BaseRepository.Add returns the
        /// database-generated value for this type.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int? ParaDetailId { get; set; }
        public string ParaDetailNo { get; set; }
        public string ParaDetailName { get; set; }
    }

    public class Ghrs_DataBelong
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int? DataBelongId { get; set; }
        public string DataBelongName { get; set; }
    }

    public class Ghro_Dept
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int? DeptID { get; set; }
        public int? ParentDeptID { get; set; }
        public int? DeptAssID { get; set; }
        public int? DeptManagerID { get; set; }
    }

    public class Ghra_Staff
    {
        /// <summary>
        /// A non-nullable int key, unlike the nullable keys of Ghro_Dept and Ghrs_DataBelong.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public int StaffID { get; set; }
        public int? DeptID { get; set; }
        public int? TitleID { get; set; }
        public int? GradeID { get; set; }
        public int? ZoneID { get; set; }
        public int? DataBelongID { get; set; }
        public int? PeriodMasterID { get; set; }
        public int? StaffType1 { get; set; }
    }

    /// <summary>
    /// Like both message classes, this declares no primary key column.
    /// </summary>
    public class Ghrs_DataRoleDetail
    {
        public int DataRoleId { get; set; }
        public int DataTypeID { get; set; }
        public int? DataID { get; set; }
        /// <summary>
        /// An int flag, in the same form as the IsEnable = 1 condition that DbSelect adds by
        /// default.
        /// </summary>
        public int IsEnable { get; set; }
    }

    public class Ghrm_MessageText
    {
        public string GroupType { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string WEBUrl { get; set; }
        public string Tag { get; set; }
        public string JumpType { get; set; }
        public int SortNo { get; set; }
        public int IsDefault { get; set; }
        public int IsEnable { get; set; }
    }

    public class Ghrm_MessageUser
    {
        public int MessageTextID { get; set; }
        public int ReadStatus { get; set; }
        public int SenderStaffID { get; set; }
        public int ReceiveStaffID { get; set; }
        public int SortNo { get; set; }
        public int IsDefault { get; set; }
        public int IsEnable { get; set; }
    }
}
