/*
 * Tests the split-table methods on a log kept in one table per month. The creation time chooses
 * the table, so update and delete calls must pass a time from the row's own month.
 */
using SqlSugar;
using Xunit;
using Zenrinex.Core.Repository.Base;
using Zenrinex.Core.Services.BASE;

namespace Zenrinex.Core.Tests
{
    [SplitTable(SplitType.Month)]
    [SugarTable("DemoLog_{year}{month}{day}")]
    public class DemoLog
    {
        [SugarColumn(IsPrimaryKey = true)]
        public long Id { get; set; }
        public string Name { get; set; }
        [SplitField]
        public DateTime CreateTime { get; set; }
    }

    public class SplitTableTests
    {
        [Fact]
        public async Task SplitJobs_PickTheTableOfTheDatesPeriod()
        {
            var db = TestDb.Create().Db;
            var service = new BaseServices<DemoLog, DemoLog, DemoLog, DemoLog>(new BaseRepository<DemoLog>(db));
            var jan = new DemoLog { Name = "一月末", CreateTime = new DateTime(2026, 1, 31, 23, 59, 59) };
            var feb = new DemoLog { Name = "二月初", CreateTime = new DateTime(2026, 2, 1) };
            var mar = new DemoLog { Name = "三月", CreateTime = new DateTime(2026, 3, 15) };
            foreach (var log in new[] { jan, feb, mar, new DemoLog { Name = "二月末", CreateTime = new DateTime(2026, 2, 20) } })
            {
                // AddSplit also sets Id on the object passed in.
                var ids = await service.AddSplit(log);
                Assert.Equal(log.Id, ids.Single());
            }
            // The two second-month rows share one table, so four rows make three tables.
            Assert.Equal(new[] { "DemoLog_20260101", "DemoLog_20260201", "DemoLog_20260301" }, await db.Ado.SqlQueryAsync<string>("SELECT name FROM sqlite_master WHERE name LIKE 'DemoLog%' ORDER BY name"));

            Assert.Equal("二月初", (await service.QueryByIdSplit(feb.Id)).Name);
            Assert.Null(await service.QueryByIdSplit(-1L));

            // The end bound equals feb's time and feb is counted, so the count is 2; descending
            // order puts feb first.
            var page = await service.QueryPageSplit(x => x.Name != "无", new DateTime(2026, 1, 15), new DateTime(2026, 2, 1), 1, 1, "CreateTime DESC");
            Assert.Equal((2, "二月初"), (page.dataCount, page.data.Single().Name));
            Assert.Equal("一月末", (await service.QueryPageSplit(null, new DateTime(2026, 1, 1), new DateTime(2026, 1, 31, 23, 59, 59))).data.Single().Name);

            feb.Name = "改";
            // jan's time points to the wrong month's table, so nothing is updated and the result
            // is false.
            Assert.False(await service.UpdateSplit(feb, jan.CreateTime));
            Assert.True(await service.UpdateSplit(feb, feb.CreateTime));
            Assert.Equal("改", (await service.QueryByIdSplit(feb.Id)).Name);

            Assert.False(await service.DeleteSplit(mar, feb.CreateTime));
            Assert.True(await service.DeleteSplit(mar, mar.CreateTime));
            Assert.Null(await service.QueryByIdSplit(mar.Id));
        }
    }
}
