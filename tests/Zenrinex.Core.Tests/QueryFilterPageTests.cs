/*
 * Tests the Demo service's single-row and filtered page queries on a fresh database seeded with
 * users, data belongs and data roles. They check the creator and updater text, belong names,
 * paging, ordering, condition filters and the data-belong limit. Each test builds its own
 * database, and two of them run as user 2.
 */
using System.Security.Claims;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenrinex.Core.Model;
using Zenrinex.Core.Services.BASE;
using Zenrinex.Core.UserManager;

namespace Zenrinex.Core.Tests
{
    // 不继承实体的 DTO
    public class DemoView
    {
        public string Code { get; set; }
        public int? DataBelongID { get; set; }
        public string DataBelongName { get; set; }
    }

    public class DemoNameView
    {
        public string DataBelongName { get; set; }
    }

    public class QueryFilterPageTests
    {
        // 用户1 的数据角色只允许数据归属 100;用户2 的角色允许全部
        private const string Roles = @"
INSERT INTO Ghrs_User VALUES (1, '张三', 'Zhang San', 10), (2, '李四', 'Li Si', 20);
INSERT INTO Ghrs_DataBelong VALUES (100, '总部'), (200, '分部');
INSERT INTO Ghrs_DataRole (DataRoleID, DataRoleType, AllDataBelong, IsEnable) VALUES (1, 1, 0, 1), (2, 1, 1, 1);
INSERT INTO Ghrs_UserDataRole VALUES (1, 1, 1), (2, 2, 1);
INSERT INTO Ghrs_DataRoleDetail VALUES (1, 2, 100, 0, 1);";

        /// <summary>
        /// Adds five rows. C3 is in belong 200 and D4 is disabled, so a user limited to belong 100
        /// sees only A1, B2 and E5.
        /// </summary>
        private static async Task Seed(DemoService service)
        {
            foreach (var (code, belong, enable) in new[] { ("A1", 100, 1), ("B2", 100, 1), ("C3", 200, 1), ("D4", 100, 0), ("E5", 100, 1) })
            {
                // The day of month is the code's digit, e.g. 'E5' gives '5' - '0' = 5, so
                // newest-first order runs E5, D4, C3, B2, A1.
                await service.Add(new Demo { Code = code, Name = "名" + code, DataBelongID = belong, IsEnable = enable, CreateBy = 1, CreateTime = new DateTime(2026, 1, code[1] - '0', 8, 30, 0) });
            }
        }

        [Fact]
        public async Task QueryById_BuildsCreateAndUpdateText_ForEnabledRowsOnly()
        {
            var service = TestDb.Create(Roles);
            var id = await service.Add(new Demo { Code = "A1", CreateBy = 1, CreateTime = new DateTime(2026, 3, 4, 5, 6, 7) });
            await service.Update(new { Id = id, UpdateBy = 2L, UpdateTime = new DateTime(2026, 3, 5, 9, 0, 0) });
            var dto = await service.QueryById(id);
            // Joins the creator's name from Ghrs_User with the formatted time; the assertions fix
            // the exact spacing, which differs between the two texts.
            Assert.Equal("张三 于  2026-03-04 05:06  创建", dto.CreateDataInfo);
            Assert.Equal("李四 于 2026-03-05 09:00  最后修改", dto.UpdateDataInfo);
            // A principal carrying LangId 2 makes the text use the user's second name column.
            UserContext.Context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("LangId", "2") }));
            Assert.Equal("Li Si 于 2026-03-05 09:00  最后修改", (await service.QueryById(id)).UpdateDataInfo);
            // Once the row is disabled, QueryById returns null for it.
            await service.Update(new { Id = id, IsEnable = 0 });
            Assert.Null(await service.QueryById(id));
        }

        [Fact]
        public async Task QueryFilterPage_PagesOrdersAndFiltersByConditionAndDataBelong()
        {
            var service = TestDb.Create(Roles);
            await Seed(service);
            // User 1 sees A1, B2 and E5; ordered by Code, page 2 of size 2 holds only E5.
            var page = await service.QueryFilterPage(new QueryBody { pageNum = 2, pageSize = 2, orderBy = "Code" });
            Assert.Equal(3, page.totalCount);
            Assert.Equal(new[] { "E5" }, page.result.DT_TableDataT1.Select(x => x.Code));
            var first = page.result.DT_TableDataT1[0];
            // In page results CreateDataInfo holds just the creator's name, with no time.
            Assert.Equal(("总部", "张三"), (first.DataBelongName, first.CreateDataInfo));

            // The Unknown key names no column and is ignored; NotEqual drops A1, and with no
            // orderBy the rows come newest first.
            var filter = new QueryBody { jsonParam = JObject.Parse(@"{""Code"":{""operationKey"":""NotEqual"",""columnValue"":""A1""},""Unknown"":{""operationKey"":""Equal"",""columnValue"":""x""}}") };
            Assert.Equal(new[] { "E5", "B2" }, (await service.QueryFilterPage(filter)).result.DT_TableDataT1.Select(x => x.Code));

            var view = await new BaseServices<Demo, DemoView, Demo, DemoEdit>(service.BaseDal).QueryFilterPage(new QueryBody { orderBy = "Code" });
            Assert.Equal(("A1", "总部"), (view.result.DT_TableDataT1[0].Code, view.result.DT_TableDataT1[0].DataBelongName));
            // A view with no DataBelongID property gets a null belong name.
            Assert.Null((await new BaseServices<Demo, DemoNameView, Demo, DemoEdit>(service.BaseDal).QueryFilterPage(new QueryBody())).result.DT_TableDataT1[0].DataBelongName);
        }

        [Fact]
        public async Task QueryFilterPage_UnsafeOrder_FallsBackToNewestFirst_AndAllDataRoleSeesEveryBelong()
        {
            var service = TestDb.Create(Roles, userId: 2);
            await Seed(service);
            // This orderBy text is not a plain column list, so the default newest-first order
            // applies.
            var page = await service.QueryFilterPage(new QueryBody { orderBy = "Code; DROP TABLE Demo" });
            // User 2's role allows every belong, so C3 appears; disabled D4 is still left out.
            Assert.Equal(new[] { "E5", "C3", "B2", "A1" }, page.result.DT_TableDataT1.Select(x => x.Code));
            Assert.Equal("分部", page.result.DT_TableDataT1[1].DataBelongName);
            // With both extra arguments null, the count covers all five rows, D4 included.
            Assert.Equal(5, (await service.QueryFilterPage(new QueryBody(), null, null)).totalCount);
        }
    }
}
