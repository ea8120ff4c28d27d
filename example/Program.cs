// 示例: 在 SQL Server 替身上新增几行 Product,再按一个条件调用 QueryFilterPage
using System.Data.Common;
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlSugar;
using Stubs.SqlServer;
using Zenrinex.Core.Caches;
using Zenrinex.Core.DB.Dapper;
using Zenrinex.Core.IRepository.Base;
using Zenrinex.Core.Model;
using Zenrinex.Core.Repository.Base;
using Zenrinex.Core.Services.BASE;

// 程序启动: 注册提供程序(生产环境注册 SqlClient 的),新的数据库文件
DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", SqlServerFactory.Instance);
File.Delete("example.db");
// Must be set before any DbAccess call, because GetConnection reads it on every call.
DbAccess.ConnectionString = "Data Source=example.db";
// SqlSugar gets the same connection string, so both data paths use one file.
var db = new SqlSugarClient(new ConnectionConfig { ConnectionString = DbAccess.ConnectionString, DbType = DbType.SqlServer });
// Runs the shared schema script, then adds the Product table and seed rows: user 1, data belong 1,
// a data role with AllDataBelong = 1, and the link from user 1 to that role.
await db.Ado.ExecuteCommandAsync(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DB", "Schema.sql")) + @"
CREATE TABLE Product (Id BIGINT PRIMARY KEY, Code NVARCHAR(50), Name NVARCHAR(100), DataBelongID INT, CreateBy BIGINT, CreateTime DATETIME, UpdateBy BIGINT, UpdateTime DATETIME, IsEnable INT);
INSERT INTO Ghrs_User VALUES (1, '管理员', 'Admin', NULL);
INSERT INTO Ghrs_DataBelong VALUES (1, '总部');
INSERT INTO Ghrs_DataRole (DataRoleID, DataRoleType, AllDataBelong, IsEnable) VALUES (1, 1, 1, 1);
INSERT INTO Ghrs_UserDataRole VALUES (1, 1, 1);");

// 一个请求: 用户 1 登录
var context = new DefaultHttpContext();
// NameIdentifier 1 and LangId 1 match the seeded user; AspNetUser.ID and GetLangId read these
// claims.
context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "1"), new Claim("LangId", "1") }));
context.Connection.RemoteIpAddress = IPAddress.Loopback;
// HttpContextAccessor stores the context in a static async-local, so setting it through a new
// instance makes it visible to other accessors in this async flow.
new HttpContextAccessor().HttpContext = context;

var service = new ProductService(new BaseRepository<Product>(db), new Caching(new MemoryCache(new MemoryCacheOptions())));
foreach (var (code, name) in new[] { ("P001", "键盘"), ("P002", "鼠标"), ("P003", "显示器") })
{
    await service.Add(new Product { Code = code, Name = name, DataBelongID = 1, CreateBy = 1, CreateTime = DateTime.Now, IsEnable = 1 });
}
// pageNum and langId keep their default of 1, and the filter key Name is a Product column.
var page = await service.QueryFilterPage(new QueryBody
{
    pageSize = 10,
    orderBy = "Code",
    jsonParam = JObject.Parse(@"{""Name"":{""operationKey"":""NotEqual"",""columnValue"":""鼠标""}}")
});
Console.WriteLine(JsonConvert.SerializeObject(page, Formatting.Indented));

public class Product
{
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int? DataBelongID { get; set; }
    public long? CreateBy { get; set; }
    public DateTime? CreateTime { get; set; }
    public long? UpdateBy { get; set; }
    public DateTime? UpdateTime { get; set; }
    public int IsEnable { get; set; }
}

public class ProductDto : Product
{
    public string CreateDataInfo { get; set; }
    public string UpdateDataInfo { get; set; }
    public string DataBelongName { get; set; }
}

public class ProductService(IBaseRepository<Product> dal, ICaching caching) : BaseServices<Product, ProductDto, Product, Product>(dal, caching);
