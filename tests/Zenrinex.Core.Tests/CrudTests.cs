/*
 * Exercises DemoService's add, query, cached-read, update and delete overloads, each test on a
 * fresh database from TestDb.Create. Seed adds A1/甲 and B2/乙 through the list overload and C3/丙
 * through the single overload with IsEnable 0. The expected values below follow from those three
 * rows sorted by Code or Id.
 */
using Xunit;

namespace Zenrinex.Core.Tests
{
    public class CrudTests
    {
        /// <summary>
        /// ids[0], ids[1] and ids[2] belong to A1, B2 and C3. Later asserts count two rows with
        /// IsEnable = 1, so only C3 is disabled.
        /// </summary>
        private static async Task<(DemoService, List<long>)> Seed(DemoService service)
        {
            var ids = await service.Add(new List<Demo> { new() { Code = "A1", Name = "甲" }, new() { Code = "B2", Name = "乙" } });
            ids.Add(await service.Add(new Demo { Code = "C3", Name = "丙", IsEnable = 0 }));
            return (service, ids);
        }

        [Fact]
        public async Task Add_SetsSnowflakeIds_AndReadsBack()
        {
            var (service, ids) = await Seed(TestDb.Create());
            Assert.Equal(3, ids.Distinct().Count(x => x > 0));
            // Ordering by Id must give insertion order, so the ids are expected to grow with each
            // Add.
            Assert.Equal(new[] { "A1", "B2", "C3" }, (await service.Query()).OrderBy(x => x.Id).Select(x => x.Code));
            Assert.Equal("乙", (await service.QuerySingle(ids[1])).Name);
            Assert.Equal("丙", (await service.QuerySingleDto(x => x.Code == "C3")).Name);
            Assert.Equal(2, (await service.QueryByIDs(new object[] { ids[0], ids[2] })).Count);
            Assert.Single(await service.QueryDto(x => x.IsEnable == 0));
            Assert.True(await service.AnyAsync(ids[0]));
            Assert.False(await service.AnyAsync(x => x.Code == "D4"));
        }

        [Fact]
        public async Task Query_ByWhereOrderTopPageAndSql()
        {
            var (service, ids) = await Seed(TestDb.Create());
            Assert.Equal(new[] { "C3", "B2", "A1" }, (await service.Query(x => x.Id > 0, "Code DESC")).Select(x => x.Code));
            Assert.Equal(new[] { "C3", "B2" }, (await service.Query("IsEnable >= 0", "Code DESC")).Select(x => x.Code).Take(2));
            Assert.Equal("B2", (await service.Query(x => x.Id > 0, x => x.Code, false))[1].Code);
            Assert.Equal("C3", (await service.Query("Code <> 'A1'", 1, "Code DESC")).Single().Code);
            Assert.Equal("B2", (await service.Query(x => x.Code != "A1", 1, "Code")).Single().Code);
            // Page 2 with size 1 over A1, B2, C3 sorted by Code is B2; on the next call, page 2
            // with size 2 holds only C3.
            Assert.Equal("B2", (await service.Query(x => true, 2, 1, "Code")).Single().Code);
            Assert.Equal("C3", (await service.Query("1=1", 2, 2, "Code")).Single().Code);
            // The filter keeps the two enabled rows, A1 and B2. dataCount counts both, while page
            // 2 of size 1 holds only B2.
            var page = await service.QueryPage(x => x.IsEnable == 1, 2, 1, "Code");
            Assert.Equal((2, "B2"), (page.dataCount, page.data.Single().Code));
            Assert.Equal(new[] { "甲" }, await service.Query(x => x.Name, x => x.Code == "A1", null));
            // This overload projects the Id column, one value per row.
            Assert.Equal(3, (await service.Query(x => x.Id)).Count);
            Assert.Equal("丙", (await service.QuerySql("SELECT * FROM Demo WHERE Code = @Code", new[] { new SqlSugar.SugarParameter("@Code", "C3") })).Single().Name);
            Assert.Equal(3, (await service.QueryTable("SELECT Code FROM Demo")).Rows.Count);
            Assert.Equal(2, (await service.Query("IsEnable = 1")).Count);
        }

        [Fact]
        public async Task QueryById_UseCache_KeepsTheFirstRead()
        {
            var (service, ids) = await Seed(TestDb.Create());
            // Passing true caches the first read of ids[0]. After both rows are renamed, the
            // cached read of ids[0] still gives 甲. ids[1], never read before, gives the new name,
            // and a read with false sees 改.
            Assert.Equal("甲", (await service.QueryById(ids[0], true)).Name);
            await service.Update(ids[0], new DemoEdit { Name = "改" });
            await service.Update(ids[1], new DemoEdit { Name = "改" });
            Assert.Equal("甲", (await service.QueryById(ids[0], true)).Name);
            Assert.Equal("改", (await service.QueryById(ids[1], true)).Name);
            Assert.Equal("改", (await service.QueryById(ids[0], false)).Name);
        }

        [Fact]
        public async Task Update_EveryForm()
        {
            var (service, ids) = await Seed(TestDb.Create());
            Assert.True(await service.Update(ids[0], new DemoEdit { Name = "甲1" }));
            // No row has Id -1, so the update reports false.
            Assert.False(await service.Update(-1, new DemoEdit { Name = "无" }));
            Assert.True(await service.Update(new Dictionary<long, DemoEdit> { [ids[1]] = new() { Name = "乙1" } }));
            Assert.True(await service.Update(new { Id = ids[2], Name = "丙1" }));
            var rows = (await service.Query()).OrderBy(x => x.Id).ToList();
            Assert.Equal(new[] { "甲1", "乙1", "丙1" }, rows.Select(x => x.Name));
            // Code is unchanged after the three edit forms above, so they are expected to write
            // Name only.
            Assert.Equal(new[] { "A1", "B2", "C3" }, rows.Select(x => x.Code));

            // Both columns change in memory; the updates with the column list ["Name"] write only
            // Name.
            rows.ForEach(x => { x.Name += "2"; x.Code += "x"; });
            Assert.True(await service.Update(rows, new List<string> { "Name" }));
            Assert.True(await service.Update(rows[0], null, new List<string> { "Name" }));
            // rows[1] is B2, which is enabled, so "IsEnable = 0" matches nothing and the update
            // gives false.
            Assert.False(await service.Update(rows[1], "IsEnable = 0"));
            // "IsEnable = 1" matches B2, so Name becomes 乙3. The full update of rows that follows
            // writes every column from memory and sets it to 乙12.
            Assert.True(await service.Update(ids[1], new DemoEdit { Name = "乙3" }, new List<string> { "Name" }, null, "IsEnable = 1"));
            Assert.True(await service.Update(rows));
            rows = (await service.Query()).OrderBy(x => x.Id).ToList();
            // Each name is its edit plus the appended 2 (甲1 + 2 = 甲12), and each code ends in x,
            // because the last full update wrote both columns.
            Assert.Equal(new[] { "甲12", "乙12", "丙12" }, rows.Select(x => x.Name));
            Assert.Equal(new[] { "A1x", "B2x", "C3x" }, rows.Select(x => x.Code));
        }

        [Fact]
        public async Task Delete_EveryForm()
        {
            var (service, ids) = await Seed(TestDb.Create());
            // Adds three more rows so that each delete overload removes a different row and none
            // are left at the end.
            var more = await service.Add(new List<Demo> { new() { Code = "D4" }, new() { Code = "E5" }, new() { Code = "F6" } });
            Assert.True(await service.Delete(await service.QuerySingle(ids[0])));
            Assert.True(await service.DeleteById(ids[1]));
            Assert.True(await service.DeleteByIds(new object[] { ids[2] }));
            Assert.True(await service.DeleteById1(more[0]));
            // Passing E5's id as a string is expected to delete nothing and return false;
            // DeleteByIds1 then removes E5.
            Assert.False(await service.DeleteById1(more[1].ToString()));
            Assert.True(await service.DeleteByIds1(new[] { more[1] }));
            // A1 was already deleted by entity, so this expression matches nothing.
            Assert.False(await service.Delete(x => x.Code == "A1"));
            Assert.True(await service.Delete(x => x.Code == "F6"));
            Assert.Empty(await service.Query());
        }
    }
}
