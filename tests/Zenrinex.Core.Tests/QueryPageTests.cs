/*
 * Checks how QueryPage parses text conditions, orders and pages, and how QueryMuch joins three
 * tables with mixed inner and left joins. Results are turned into joined strings, so one assertion
 * checks both which rows come back and their order.
 */
using System.Linq.Expressions;
using SqlSugar;
using Xunit;
using Zenrinex.Core.Model.Entity;
using Zenrinex.Core.Model.Models;

namespace Zenrinex.Core.Tests
{
    public class QueryPageTests
    {
        [Fact]
        public async Task QueryPage_ParsesConditionsForEachOperator()
        {
            var service = TestDb.Create();
            await service.Add(new List<Demo> { new() { Code = "A1", Name = "甲", DataBelongID = 1, Hours = 8 }, new() { Code = "B2", Name = "乙", DataBelongID = 2, Hours = 6.5m }, new() { Code = "C3", DataBelongID = 3, IsEnable = 0 } });
            // Orders by Code for a fixed order; an empty condition returns all three rows,
            // disabled C3 included.
            async Task<string> Codes(string conditions) => string.Join(",", (await service.QueryPage(new PaginationModel { Conditions = conditions, OrderByFileds = "Code" })).data.Select(x => x.Code));
            Assert.Equal("A1,B2,C3", await Codes(""));
            Assert.Equal("B2", await Codes("DataBelongID = 2"));
            Assert.Equal("A1,C3", await Codes("DataBelongID != 2"));
            // C3 has no Hours, and a null never satisfies !=, so only B2 is left.
            Assert.Equal("B2", await Codes("Hours != 8"));
            Assert.Equal("C3", await Codes("DataBelongID > 2"));
            Assert.Equal("B2,C3", await Codes("DataBelongID >= 2"));
            Assert.Equal("A1", await Codes("DataBelongID < 2"));
            Assert.Equal("A1,B2", await Codes("Code <= 'B2'"));
            // like matches a substring, so '2' finds B2.
            Assert.Equal("B2", await Codes("Code like '2'"));
            // The word null becomes a null test, matching C3, which has no Name.
            Assert.Equal("C3", await Codes("Name = null"));
            // The result A1,C3 shows that && binds tighter than ||; grouping the other way would
            // give A1 alone.
            Assert.Equal("A1,C3", await Codes("IsEnable = 0 || Name = 甲 && DataBelongID = 1"));
            // Enabled rows in descending order are B2 then A1, so page 2 of size 1 holds A1 and
            // the count is 2.
            var page = await service.QueryPage(new PaginationModel { Conditions = "IsEnable = 1", PageIndex = 2, PageSize = 1, OrderByFileds = "Code DESC" });
            Assert.Equal((2, "A1"), (page.dataCount, page.data.Single().Code));

            // An unknown column and an unknown operator both throw ArgumentException; for the
            // column, the message names it.
            var error = await Assert.ThrowsAsync<ArgumentException>(() => Codes("Colour = red"));
            Assert.Contains("Colour", error.Message);
            await Assert.ThrowsAsync<ArgumentException>(() => Codes("Code ~ 1"));
        }

        [Fact]
        public async Task QueryMuch_InnerAndLeftJoins()
        {
            var service = TestDb.Create(@"
INSERT INTO Ghra_Staff (StaffID, DeptID, DataBelongID) VALUES (1, 1, 100), (2, 9, 100), (3, 1, 300), (4, 9, 300);
INSERT INTO Ghro_Dept (DeptID, ParentDeptID) VALUES (1, 5);
INSERT INTO Ghrs_DataBelong VALUES (100, '总部');");
            async Task<string> Join(JoinType first, JoinType second, Expression<Func<Ghra_Staff, Ghro_Dept, Ghrs_DataBelong, bool>> where = null) => string.Join(";", (await service.QueryMuch(
                (Ghra_Staff a, Ghro_Dept b, Ghrs_DataBelong c) => new object[] { first, a.DeptID == b.DeptID, second, a.DataBelongID == c.DataBelongId },
                (a, b, c) => new { a.StaffID, b.ParentDeptID, c.DataBelongName }, where)).Select(x => $"{x.StaffID},{x.ParentDeptID},{x.DataBelongName}"));
            // The left join to dept keeps staff 2 with an empty parent; the inner join to belong
            // drops staff 3 and 4.
            Assert.Equal("1,5,总部;2,,总部", await Join(JoinType.Left, JoinType.Inner));
            Assert.Equal("1,5,总部;3,5,", await Join(JoinType.Inner, JoinType.Left));
            Assert.Equal("1,5,总部", await Join(JoinType.Inner, JoinType.Inner));
            Assert.Equal("2,,总部;3,5,;4,,", await Join(JoinType.Left, JoinType.Left, (a, b, c) => a.StaffID >= 2));
            // 两侧都为 NULL 时比较不成立
            Assert.Equal("", await Join(JoinType.Left, JoinType.Left, (a, b, c) => b.ParentDeptID == c.DataBelongId));
        }
    }
}
