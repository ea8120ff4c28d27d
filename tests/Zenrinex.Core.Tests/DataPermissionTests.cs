/*
 * Checks that DemoService.GetStaffByUser returns the same staff through its list form and its
 * single-staff form for several data-role setups of user 1. Org creates the user, five departments
 * and seven staff. Role adds one data role per number in deptTypes, links it to user 1 and gives
 * it the same three detail rows.
 */
using Xunit;

namespace Zenrinex.Core.Tests
{
    public class DataPermissionTests
    {
        // 用户1 = 员工10(部门2)。部门: 1 ─ 2 ─ 3, 4 ─ 5;员工10 是部门1的主管、部门4的助理
        private const string Org = @"
INSERT INTO Ghrs_User VALUES (1, '张三', 'Zhang San', 10);
INSERT INTO Ghro_Dept VALUES (1, NULL, NULL, 10, 1), (2, 1, NULL, NULL, 1), (3, 2, NULL, NULL, 1), (4, NULL, 10, NULL, 1), (5, 4, NULL, NULL, 1);
INSERT INTO Ghra_Staff (StaffID, DeptID, DataBelongID) VALUES (10, 2, 100), (11, 1, 100), (12, 2, 100), (13, 3, 200), (14, 4, 100), (15, 5, 100), (16, NULL, 100);";

        /// <summary>
        /// The role id equals deptType, so "3,5" inserts two distinct roles, both linked to user 1.
        /// </summary>
        private static string Role(int deptType, int dataRoleType, int allDataBelong) => $@"
INSERT INTO Ghrs_DataRole VALUES ({deptType}, 'R{deptType}', {dataRoleType}, {deptType}, {allDataBelong}, 1, 1, 1, 1, 1, 1);
INSERT INTO Ghrs_UserDataRole VALUES (1, {deptType}, 1);
INSERT INTO Ghrs_DataRoleDetail VALUES ({deptType}, 2, 100, 0, 1), ({deptType}, 1, 4, 1, 1), ({deptType}, 1, 3, 0, 1);";

        /// <summary>
        /// For several roles the expected set is the union of the single-role sets: "3" gives 10,
        /// 11 and "5" gives 10, 14, so "3,5" gives 10, 11, 14. With dataRoleType 2 every staff is
        /// expected, including 16, who has no department.
        /// </summary>
        [Theory]
        [InlineData("7", 1, 1, new[] { 10, 12 })]
        [InlineData("6", 1, 1, new[] { 10, 12, 13 })]
        [InlineData("5", 1, 1, new[] { 10, 14 })]
        [InlineData("4", 1, 1, new[] { 10, 14, 15 })]
        [InlineData("3", 1, 1, new[] { 10, 11 })]
        [InlineData("2", 1, 0, new[] { 10, 11, 12 })]
        [InlineData("1", 1, 1, new[] { 10, 13, 14, 15 })]
        [InlineData("3,5", 1, 1, new[] { 10, 11, 14 })]
        [InlineData("1", 2, 1, new[] { 10, 11, 12, 13, 14, 15, 16 })]
        public async Task GetStaffByUser_ListHoldsExactlyTheStaffThatTheSingleCheckAccepts(string deptTypes, int dataRoleType, int allDataBelong, int[] expected)
        {
            var service = TestDb.Create(Org + string.Concat(deptTypes.Split(',').Select(x => Role(int.Parse(x), dataRoleType, allDataBelong))));
            Assert.Equal(expected, (await service.GetStaffByUser("1", null, null)).OrderBy(x => x));
            var accepted = new List<int>();
            // Staff 17 is not in Org and must be rejected. The ids rise through the loop, so
            // accepted comes out ascending like expected.
            for (int staffId = 10; staffId <= 17; staffId++)
            {
                var single = await service.GetStaffByUser("1", new DateTime(2026, 1, 1), staffId);
                // A single check returns either nothing or exactly the staff id it was asked
                // about.
                Assert.True(single.Count == 0 || single.SequenceEqual(new[] { staffId }));
                accepted.AddRange(single);
            }
            Assert.Equal(expected, accepted);
        }
    }
}
