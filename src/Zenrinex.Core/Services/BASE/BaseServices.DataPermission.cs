/*
 * Works out which staff IDs a user may see through the user's enabled data roles. With no staff ID
 * it turns each role into a staff list and joins the lists, adding the user's own staff ID. A role
 * with DataRoleType 2 returns every staff ID in Ghra_Staff instead. With a staff ID it tests the
 * roles in query order and returns that one ID as soon as a role admits the staff member, or an
 * empty list if none does. In list mode, department scopes walk an in-memory department list
 * through GetDeptList; single-staff checks ask the database function FDeptAisBChild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using Zenrinex.Core.Base.IServices;
using Zenrinex.Core.Common;
using Zenrinex.Core.Model.Entity;
using Zenrinex.Core.Model.Models;
using Zenrinex.Core.Repository.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Zenrinex.Core.Model.ViewModels.Extend;

namespace Zenrinex.Core.Services.BASE
{
    public partial class BaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> : IBaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> where TEntity : class, new()
    {
        #region 数据权限

        /// <summary>
        /// 根据数据权取当前人员
        /// </summary>
        public async Task<List<int>> GetStaffByUser(string userId, DateTime? date, int? staffId)
        {
            // UserStaffID is the staff record linked to the user, and UserDeptID is that staff
            // record's department. The DeptType scopes below compare against both.
            var userInfo = new
            {
                UserStaffID = await Db.Ado.GetIntAsync("SELECT UserStaffID FROM Ghrs_User WHERE UserId=@UserId", new { UserId = userId }),
                UserDeptID = await Db.Ado.GetIntAsync("SELECT DeptID FROM Ghra_Staff WHERE StaffID = (SELECT UserStaffID FROM Ghrs_User WHERE UserId=@UserId)", new { UserId = userId })
            };

            // The date only reaches FDeptAisBChild in the single-staff branch.
            if (date == null)
            {
                date = DateTime.Now;
            }
            // -1 marks list mode. Any staffId that UtilHelper.IsNullOrEmpty accepts as empty goes
            // down the list branch.
            var staffSelfId = UtilHelper.IsNullOrEmpty(staffId) ? -1 : staffId.Value;

            string sql1 = $"SELECT CompanySpecCode\r\n                        FROM ghro_company\r\n                        WHERE IsEnable = 1";
            await Db.Ado.GetStringAsync(sql1);


            // Holds the user's department, loaded on first need by DeptType 7 or 6 in the
            // single-staff loop and shared across roles. The value 0 means not loaded yet.
            var _userDeptId = 0;

            // The ORDER BY matters for the single-staff loop, which stops at the first role that
            // admits the staff member.
            string sql = @"SELECT b.DataRoleID,
                DataRoleType,
                DeptType,
                AllDataBelong,
                AllGrade,
                AllTitle,
                AllZone,
                AllPeriodMaster,
                ALLDL_IDL,
                DataRoleNo
         FROM Ghrs_UserDataRole a, Ghrs_DataRole b
         WHERE     UserID = @UserID
               AND a.IsEnable = 1
               AND b.IsEnable = 1
               AND b.DataRoleId = a.DataRoleId
         ORDER BY DataRoleType, DeptType DESC";

            // For each All* flag, 0 means the role is limited to the IDs in its
            // Ghrs_DataRoleDetail rows; any other value means no limit on that attribute.
            var dataRoles = await Db.Ado.SqlQueryAsync<Ghrs_UserDataRoleExtend>(sql, new { UserID = userId });

            var staffQuery = Db.Queryable<Ghra_Staff>();

            List<int> staffIds = new List<int>();

            if (staffSelfId == -1)
            {
                // One role of type 2 is enough to grant every staff ID, so the per-role expansion
                // is skipped.
                if (dataRoles.Any(x => x.DataRoleType == 2))
                {
                    return await staffQuery.Select(x => x.StaffID).ToListAsync();
                }
                else
                {
                    var depts = new List<Ghro_Dept>();

                    // The department list is loaded once and reused for every role and every
                    // GetDeptList walk below.
                    depts = await GetDeptList(depts);
                    foreach (var dataRole in dataRoles)
                    {
                        // These lists are fresh for each role. A list stays empty when its All
                        // flag is not 0, and WhereIF then leaves its filter out.
                        List<int> deptIds = new List<int>();
                        List<int> dataBelongIds = new List<int>();
                        List<int> gradeIds = new List<int>();
                        List<int> titleIds = new List<int>();
                        List<int> zoneIds = new List<int>();
                        List<int> periodMasterIds = new List<int>();
                        List<int> DL_IDLIds = new List<int>();
                        if (dataRole.AllDataBelong == 0)
                        {
                            // Detail DataTypeID codes as used here: 2 data belong, 3 grade, 4
                            // title, 5 zone, 6 period master, 7 matched against StaffType1. Rows
                            // with a null DataID are dropped so .Value cannot throw.
                            dataBelongIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 2 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        if (dataRole.AllGrade == 0)
                        {
                            gradeIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 3 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        if (dataRole.AllTitle == 0)
                        {
                            titleIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 4 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        if (dataRole.AllZone == 0)
                        {
                            zoneIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 5 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        if (dataRole.AllPeriodMaster == 0)
                        {
                            periodMasterIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 6 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        if (dataRole.ALLDL_IDL == 0)
                        {
                            DL_IDLIds = await Db.Queryable<Ghrs_DataRoleDetail>().Where(x => x.IsEnable == 1 && x.DataTypeID == 7 && x.DataID != null && x.DataRoleId == dataRole.DataRoleID).Select(x => x.DataID.Value).ToListAsync();
                        }
                        // DeptType picks the department scope. 7 is the user's own department
                        // only, and 6 adds what GetDeptList returns for it. 5 and 4 use
                        // departments where the user is DeptAssID, with 4 also adding their
                        // GetDeptList results. 3 and 2 do the same for DeptManagerID. Any value
                        // outside 1–7 leaves deptIds empty, so the role yields no staff.
                        if (dataRole.DeptType == 7)
                        {
                            deptIds.Add(userInfo.UserDeptID);
                        }
                        if (dataRole.DeptType == 6)
                        {
                            var dept = depts.Where(x => x.DeptID == userInfo.UserDeptID).FirstOrDefault();
                            // If the user's department is not in the loaded list, scope 6 adds
                            // nothing.
                            if (dept != null)
                            {
                                deptIds.AddRange((await GetDeptList(depts, dept.DeptID)).Select(x => x.DeptID.Value).ToList());
                            }
                        }
                        if (dataRole.DeptType == 5)
                        {
                            var _depts = depts.Where(x => x.DeptAssID == userInfo.UserStaffID).ToList();
                            deptIds.AddRange(_depts.Select(x => x.DeptID.Value).ToList());
                        }
                        if (dataRole.DeptType == 4)
                        {
                            var _depts = depts.Where(x => x.DeptAssID == userInfo.UserStaffID).ToList();
                            foreach (var _dept in _depts)
                            {
                                var childDepts = await GetDeptList(depts, _dept.DeptID);
                                deptIds.AddRange(childDepts.Select(x => x.DeptID.Value).ToList());
                            }
                        }
                        if (dataRole.DeptType == 3)
                        {
                            var _depts = depts.Where(x => x.DeptManagerID == userInfo.UserStaffID).ToList();
                            deptIds.AddRange(_depts.Select(x => x.DeptID.Value).ToList());
                        }
                        if (dataRole.DeptType == 2)
                        {
                            var _depts = depts.Where(x => x.DeptManagerID == userInfo.UserStaffID).ToList();
                            foreach (var _dept in _depts)
                            {
                                var childDepts = await GetDeptList(depts, _dept.DeptID);
                                deptIds.AddRange(childDepts.Select(x => x.DeptID.Value).ToList());
                            }
                        }
                        if (dataRole.DeptType == 1)
                        {
                            // DeptType 1 takes the departments listed in the role's type-1 detail
                            // rows. Rows with IncludeSub 0 are added as they are.
                            var _deptIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
                            FROM Ghrs_DataRoleDetail
                            WHERE     IsEnable = 1
                                  AND DataRoleID = @DataRoleID
                                  AND DataTypeID = 1
                                  AND IncludeSub = 0", new { DataRoleID = dataRole.DataRoleID });
                            deptIds.AddRange(_deptIds);
                                // Rows with IncludeSub 1 are expanded through GetDeptList, one
                                // walk per listed department.
                                _deptIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
                  FROM Ghrs_DataRoleDetail
                  WHERE     IsEnable = 1
                        AND DataRoleID = @DataRoleID
                        AND DataTypeID = 1
                        AND IncludeSub = 1", new { DataRoleID = dataRole.DataRoleID });
                                foreach (var _deptId in _deptIds)
                                {
                                    var childDepts = await GetDeptList(depts, _deptId);
                                    deptIds.AddRange(childDepts.Select(x => x.DeptID.Value).ToList());
                                }

                        }
                        // Duplicates are removed before the list becomes the IN filter, since the
                        // scopes above can overlap.
                        deptIds = deptIds.Distinct().ToList();
                        // A restricted attribute with an empty ID list matches nobody, and staff
                        // with a null value in a restricted attribute are excluded. The department
                        // filter is always applied, so every role needs some department scope to
                        // return anyone.
                        var responce = await Db.Queryable<Ghra_Staff>().WhereIF(dataRole.AllDataBelong == 0, x => x.DataBelongID != null && dataBelongIds.Contains(x.DataBelongID.Value))
                            .WhereIF(dataRole.AllGrade == 0, x => x.GradeID != null && gradeIds.Contains(x.GradeID.Value))
                            .WhereIF(dataRole.AllTitle == 0, x => x.TitleID != null && titleIds.Contains(x.TitleID.Value))
                            .WhereIF(dataRole.AllZone == 0, x => x.ZoneID != null && zoneIds.Contains(x.ZoneID.Value))
                            .WhereIF(dataRole.AllPeriodMaster == 0, x => x.PeriodMasterID != null && periodMasterIds.Contains(x.PeriodMasterID.Value))
                            .WhereIF(dataRole.ALLDL_IDL == 0, x => x.StaffType1 != null && DL_IDLIds.Contains(x.StaffType1.Value))
                            .Where(x => x.DeptID != null && deptIds.Contains(x.DeptID.Value))
                            .Select(x => x.StaffID)
                            .ToListAsync();
                        // Lists are joined across roles, so a staff member admitted by any one
                        // role is included.
                        staffIds.AddRange(responce);

                    }
                    // The user's own staff ID is always added, even when no role matches anyone.
                    // Example: roles yield {5, 9, 5} and the user is staff 7, giving {5, 9, 7}
                    // after Distinct.
                    staffIds.Add(userInfo.UserStaffID);
                    staffIds = staffIds.Distinct().ToList();
                    return staffIds;
                }
            }
            else
            {
                // Asking about the user's own staff record returns it without checking any role.
                if (staffId == userInfo.UserStaffID)
                {
                    return new List<int> { staffSelfId };
                }

                // Only the attribute columns the role checks compare against are loaded.
                string sql_staffInfo = @"SELECT DeptID,
                       TitleID,
                       GradeID,
                       ZoneID,
                       DataBelongID,
                       PeriodMasterID,
                       StaffType1
                FROM ghra_Staff
                WHERE StaffID = @StaffID";

                var staffInfo = await Db.Ado.SqlQuerySingleAsync<Ghra_Staff>(sql_staffInfo, new { StaffID = staffId });

                // An unknown staff ID yields an empty list.
                if (UtilHelper.IsNullOrEmpty(staffInfo))
                {
                    return new List<int>();
                }

                var _staffDeptId = staffInfo.DeptID;
                var _titleId = staffInfo.TitleID;
                var _gradeId = staffInfo.GradeID;
                var _zoneId = staffInfo.ZoneID;
                var _dataBelongId = staffInfo.DataBelongID;
                var _periodMasterId = staffInfo.PeriodMasterID;
                var _staffType1 = staffInfo.StaffType1;


                await Db.Ado.GetIntAsync(@"SELECT dbo.FS_ParameterValue('IsOneDeptTowManager')");


                // Each restricted check below uses continue to move to the next role when it
                // fails. Reaching the return at the end of the body means every check of this role
                // passed.
                for (int i = 0; i < dataRoles.Count; i++)
                {
                    var dataRole = dataRoles[i];

                    // A type 2 role admits any staff member.
                    if (dataRole.DataRoleType == 2)
                    {
                        return new List<int> { staffSelfId };

                    }
                    else if (dataRole.DataRoleType == 1)
                    {
                        if (userInfo.UserStaffID == staffSelfId)
                        {
                            return new List<int> { staffSelfId };
                        }
                    }

                    if (dataRole.AllDataBelong == 0)
                    {
                        // A row comes back only if the staff member's value is listed for this
                        // role. A null staff value never equals DataID in SQL, so that role fails.
                        var dataBelongIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
            FROM Ghrs_DataRoleDetail
            WHERE     IsEnable = 1
                  AND DataRoleID = @DataRoleID
                  AND @DataID = DataID
                  AND DataTypeID = 2", new { DataRoleID = dataRole.DataRoleID, DataID = _dataBelongId });
                        if (!dataBelongIds.Any()) continue;
                    }
                    if (dataRole.AllGrade == 0)
                    {
                        var gradeIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
            FROM Ghrs_DataRoleDetail
            WHERE     IsEnable = 1
                  AND DataRoleID = @DataRoleID
                  AND @DataID = DataID
                  AND DataTypeID = 3", new { DataRoleID = dataRole.DataRoleID, DataID = _gradeId });
                        if (!gradeIds.Any()) continue;
                    }
                    if (dataRole.AllTitle == 0)
                    {
                        var titleIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
            FROM Ghrs_DataRoleDetail
            WHERE     IsEnable = 1
                  AND DataRoleID = @DataRoleID
                  AND @DataID = DataID
                  AND DataTypeID = 4", new { DataRoleID = dataRole.DataRoleID, DataID = _titleId });
                        if (!titleIds.Any()) continue;
                    }
                    if (dataRole.AllZone == 0)
                    {
                        var zoneIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
            FROM Ghrs_DataRoleDetail
            WHERE     IsEnable = 1
                  AND DataRoleID = @DataRoleID
                  AND @DataID = DataID
                  AND DataTypeID = 5", new { DataRoleID = dataRole.DataRoleID, DataID = _zoneId });
                        if (!zoneIds.Any()) continue;
                    }
                    if (dataRole.AllPeriodMaster == 0)
                    {
                        var periodMasterIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID
            FROM Ghrs_DataRoleDetail
            WHERE     IsEnable = 1
                  AND DataRoleID = @DataRoleID
                  AND @DataID = DataID
                  AND DataTypeID = 6", new { DataRoleID = dataRole.DataRoleID, DataID = _periodMasterId });
                        if (!periodMasterIds.Any()) continue;
                    }
                    if (dataRole.ALLDL_IDL == 0)
                    {
                        var dL_IDLIds = await Db.Ado.SqlQueryAsync<int>(@"SELECT DataID 
                        FROM Ghrs_DataRoleDetail
                        WHERE     IsEnable = 1
                                AND DataRoleID = @DataRoleID
                                AND @DataID = DataID
                                AND DataTypeID = 7", new { DataRoleID = dataRole.DataRoleID, DataID = _staffType1 });
                        if (!dL_IDLIds.Any()) continue;
                    }
                    // The DeptType checks mirror the list branch, but each tests the one staff
                    // department in SQL instead of building lists.
                    if (dataRole.DeptType == 7)
                    {
                        if (_userDeptId == 0)
                        {
                            _userDeptId = await Db.Ado.GetIntAsync(@"SELECT DeptID 
                                FROM Ghra_staff
                                WHERE StaffID = @StaffID", new { StaffID = userInfo.UserStaffID });
                        }
                        if (_staffDeptId != _userDeptId) continue;
                    }
                    if (dataRole.DeptType == 6)
                    {
                        if (_userDeptId == 0)
                        {
                            _userDeptId = await Db.Ado.GetIntAsync(@"SELECT DeptID 
                                FROM Ghra_staff
                                WHERE StaffID = @StaffID", new { StaffID = userInfo.UserStaffID });
                        }
                        // sql_staffInfo is reused as scratch text for each check. A result of 0
                        // from FDeptAisBChild is treated as not admitted.
                        sql_staffInfo = @"SELECT [dbo].[FDeptAisBChild] (@DeptID,
                                             @UserDeptID,
                                             @Date,
                                             1)";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { DeptID = _staffDeptId, UserDeptID = _userDeptId, Date = date }) == 0) continue;

                    }
                    if (dataRole.DeptType == 5)
                    {
                        // This counts enabled departments where the user is DeptAssID and that are
                        // the staff member's own department; 0 rejects the role.
                        sql_staffInfo = @"SELECT count (1)
                        FROM Ghro_Dept
                        WHERE     IsEnable = 1
                              AND DeptAssID = @UserStaffID
                              AND DeptID = @DeptID";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { UserStaffID = userInfo.UserStaffID, DeptID = _staffDeptId }) == 0) continue;
                    }
                    if (dataRole.DeptType == 4)
                    {
                        // This is like type 5 but passes when the staff department relates through
                        // FDeptAisBChild to any department the user is DeptAssID of.
                        sql_staffInfo = @"SELECT COUNT (1)
                        FROM Ghro_Dept
                        WHERE     IsEnable = 1
                              AND DeptAssID = @UserStaffID
                              AND [dbo].[FDeptAisBChild] (@DeptID,
                                                          DeptID,
                                                          @Date,
                                                          1) = 1";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { UserStaffID = userInfo.UserStaffID, DeptID = _staffDeptId, Date = date }) == 0) continue;
                    }
                    if (dataRole.DeptType == 3)
                    {
                        // The same count as type 5, but using DeptManagerID.
                        sql_staffInfo = @"SELECT count (1)
                FROM Ghro_Dept
                WHERE     IsEnable = 1
                      AND DeptManagerID = @UserStaffID
                      AND DeptID = @DeptID";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { UserStaffID = userInfo.UserStaffID, DeptID = _staffDeptId }) == 0) continue;
                    }
                    if (dataRole.DeptType == 2)
                    {
                        // The same subtree test as type 4, but using DeptManagerID.
                        sql_staffInfo = @"SELECT count (1)
                FROM Ghro_Dept
                WHERE     IsEnable = 1
                      AND DeptManagerID = @UserStaffID
                      AND [dbo].[FDeptAisBChild] (@DeptID,
                                                  DeptID,
                                                  @Date,
                                                  1) = 1";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { UserStaffID = userInfo.UserStaffID, DeptID = _staffDeptId, Date = date }) == 0) continue;
                    }
                    if (dataRole.DeptType == 1)
                    {
                        sql_staffInfo = @"SELECT count (1)
                            FROM Ghrs_DataRoleDetail
                            WHERE     IsEnable = 1
                                  AND DataRoleID = @DataRoleID
                                  AND @DeptID = DataID
                                  AND DataTypeID = 1
                                  AND IncludeSub = 0";
                        // An exact match on an IncludeSub 0 row passes at once. Only when there is
                        // none does the IncludeSub 1 subtree test run, and only a 0 from that
                        // second test rejects the role.
                        if(await Db.Ado.GetIntAsync(sql_staffInfo, new { DataRoleID = dataRole.DataRoleID, DeptID = _staffDeptId }) == 0)
                        {
                            sql_staffInfo = @"SELECT count (1)
                  FROM Ghrs_DataRoleDetail
                  WHERE     IsEnable = 1
                        AND DataRoleID = @DataRoleID
                        AND [dbo].[FDeptAisBChild] (@DeptID,
                                                    DataID,
                                                    @Date,
                                                    1) = 1
                        AND DataTypeID = 1
                        AND IncludeSub = 1";
                        if (await Db.Ado.GetIntAsync(sql_staffInfo, new { DataRoleID = dataRole.DataRoleID, DeptID = _staffDeptId, Date = date }) == 0) continue;
                        }
                        
                    }


                    // This is the first role that passed every check, so the staff member is
                    // visible.
                    return new List<int> { staffSelfId };
                }




            }
            // Reached when no role admits the requested staff member, including when the user has
            // no roles.
            return new List<int>();
        }

        #endregion

    }







}
