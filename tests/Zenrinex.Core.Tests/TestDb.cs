/*
 * Provides the Demo entity, its result and edit types, its service, and a factory that gives each
 * test a new database file, a signed-in user and a cache. The connection string, file counter and
 * HTTP context are shared statics, which is why test parallelization is turned off.
 */
using System.Data.Common;
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using SqlSugar;
using Stubs.SqlServer;
using Xunit;
using Zenrinex.Core.Caches;
using Zenrinex.Core.DB.Dapper;
using Zenrinex.Core.DB.Dapper.Extensions;
using Zenrinex.Core.IRepository.Base;
using Zenrinex.Core.Repository.Base;
using Zenrinex.Core.Services.BASE;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenrinex.Core.Tests
{
    public class Demo
    {
        [SugarColumn(IsPrimaryKey = true)]
        public long Id { get; set; }
        [Only("编码")]
        public string Code { get; set; }
        public string Name { get; set; }
        public int? DataBelongID { get; set; }
        public decimal? Hours { get; set; }
        public long? CreateBy { get; set; }
        public DateTime? CreateTime { get; set; }
        public long? UpdateBy { get; set; }
        public DateTime? UpdateTime { get; set; }
        /// <summary>
        /// New rows are enabled unless set to 0.
        /// </summary>
        public int IsEnable { get; set; } = 1;
    }

    public class DemoDto : Demo
    {
        public string CreateDataInfo { get; set; }
        public string UpdateDataInfo { get; set; }
        public string DataBelongName { get; set; }
    }

    public class DemoEdit
    {
        public string Name { get; set; }
    }

    public class DemoService(IBaseRepository<Demo> dal, ICaching caching) : BaseServices<Demo, DemoDto, Demo, DemoEdit>(dal, caching);

    public static class TestDb
    {
        /// <summary>
        /// Raised on each Create, so the third call uses test3.db.
        /// </summary>
        private static int _count;

        public const string DemoTable = "CREATE TABLE Demo (Id INTEGER PRIMARY KEY, Code NVARCHAR(50), Name NVARCHAR(100), DataBelongID INT, Hours DECIMAL(18, 2), CreateBy BIGINT, CreateTime DATETIME, UpdateBy BIGINT, UpdateTime DATETIME, IsEnable INT DEFAULT 1);";

        /// <summary>
        /// 新库(GHR 表与 Demo 表,再执行 sql),用户 userId 登录,返回 Demo 的服务
        /// </summary>
        public static DemoService Create(string sql = "", long userId = 1, ICaching caching = null)
        {
            DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", SqlServerFactory.Instance);
            var file = Path.Combine(AppContext.BaseDirectory, $"test{++_count}.db");
            // Removes a file left by an earlier run; File.Delete does nothing when the file is
            // absent.
            File.Delete(file);
            DbAccess.ConnectionString = "Data Source=" + file;
            var db = new SqlSugarClient(new ConnectionConfig { ConnectionString = DbAccess.ConnectionString, DbType = DbType.SqlServer });
            // Blocks because Create is synchronous; the caller's SQL runs after the schema, so its
            // inserts can use those tables.
            db.Ado.ExecuteCommandAsync(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DB", "Schema.sql")) + DemoTable + sql).GetAwaiter().GetResult();
            var context = new DefaultHttpContext();
            context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId.ToString()), new Claim("LangId", "1") }));
            context.Connection.RemoteIpAddress = IPAddress.Parse("10.1.2.3");
            context.Request.Path = "/api/Demo/Update/";
            // HttpContextAccessor keeps the context in a static async-local slot, so setting it
            // through a new instance reaches every accessor in this flow.
            new HttpContextAccessor().HttpContext = context;
            // With no cache passed in, each service gets its own empty memory cache, so cached
            // data does not carry across tests.
            return new DemoService(new BaseRepository<Demo>(db), caching ?? new Caching(new MemoryCache(new MemoryCacheOptions())));
        }
    }
}
