// SQL Server 的替身(本机无法运行 SQL Server): 在 SQLite 数据库文件上运行。
// 命令执行前把 T-SQL 写法改写为 SQLite 写法(见 TSql),打开连接时注册数据库函数(dbo.*)。
using System.Data;
using System.Data.Common;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// 以 "Microsoft.Data.SqlClient" 注册的提供程序工厂
    /// </summary>
    public class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        /// <summary>
        /// Returns a connection on a SQLite file, where SqlClientFactory returns a SqlConnection to
        /// SQL Server.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }
    }

    public class SqlServerConnection : SqliteConnection
    {
        public override SqliteCommand CreateCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        /// <summary>
        /// SqlConnection.Open only opens the connection, but each Open here also defines the SQL
        /// functions the queries call, and those functions run their lookups through Scalar on this
        /// same connection.
        /// </summary>
        public override void Open()
        {
            base.Open();
            CreateFunction("FLangKeyToValue", (string key, long? langId, string defaultValue) =>
                langId is >= 1 and <= 10
                    ? Scalar($"SELECT IFNULL(Value{langId:00}, LangValue) FROM Ghrs_LangKey WHERE LangKey = @p0 AND IsEnable = 1", key)?.ToString() ?? defaultValue
                    : defaultValue);
            CreateFunction("FUserDataBelongPriv", (long? userId, long? dataBelongId, object _) => Convert.ToInt32(Scalar(
                @"SELECT COUNT(1) FROM Ghrs_UserDataRole a JOIN Ghrs_DataRole b ON b.DataRoleID = a.DataRoleID
                  WHERE a.UserID = @p0 AND a.IsEnable = 1 AND b.IsEnable = 1
                    AND (b.DataRoleType = 2 OR b.AllDataBelong = 1
                         OR EXISTS (SELECT 1 FROM Ghrs_DataRoleDetail d WHERE d.DataRoleID = b.DataRoleID AND d.IsEnable = 1 AND d.DataTypeID = 2 AND d.DataID = @p1))",
                userId, dataBelongId)) > 0 ? 1 : 0);
            CreateFunction("FDeptAisBChild", (long? deptA, long? deptB, object date, object _) =>
            {
                for (var id = deptA; id != null; id = Scalar("SELECT ParentDeptID FROM Ghro_Dept WHERE DeptID = @p0", id) as long?)
                {
                    if (id == deptB) return 1;
                }
                return 0;
            });
            CreateFunction("FS_ParameterValue", (string parameterNo) =>
                Scalar("SELECT ParameterValue FROM Ghrs_Parameter WHERE ParameterNo = @p0", parameterNo));
            CreateFunction("FS_GetdataSourceBySet", (object dataSource, object type, object id) => dataSource);
        }

        internal object Scalar(string sql, params object[] values)
        {
            using var command = CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            var result = command.ExecuteScalar();
            return result == DBNull.Value ? null : result;
        }
    }

    public class SqlServerCommand : SqliteCommand
    {
        /// <summary>
        /// SqlCommand leaves its text as set, but executing here overwrites this command's own
        /// CommandText with the SQLite form. For a FOR JSON PATH batch it also adds the JSON
        /// parameter to Parameters, so both read back changed afterwards.
        /// </summary>
        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            // DECLARE @v ...; SET @v = (SELECT ... FOR JSON PATH) EXEC proc args: 结果行变为 JSON 数组后调用存储过程
            var batch = Regex.Match(CommandText, @"^\s*DECLARE\s+(@\w+).*?\bSET\s+\1\s*=\s*\((.*)\bFOR\s+JSON\s+PATH\s*\).*?\bEXEC\s+(\S+)\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (batch.Success)
            {
                var rows = new List<Dictionary<string, object>>();
                using (var select = Connection.CreateCommand())
                {
                    select.CommandText = batch.Groups[2].Value;
                    foreach (SqliteParameter p in Parameters)
                    {
                        select.Parameters.AddWithValue(p.ParameterName, p.Value);
                    }
                    using var reader = select.ExecuteReader();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (!reader.IsDBNull(i)) row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
                Parameters.AddWithValue(batch.Groups[1].Value, JsonSerializer.Serialize(rows, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                CommandText = ExecProcedure(Regex.Replace(batch.Groups[3].Value, @"\[|\]|dbo\.", ""), batch.Groups[4].Value);
            }
            CommandText = TSql.Rewrite(CommandText);
            return base.ExecuteReader(behavior);
        }

        /// <summary>
        /// 存储过程: PS_CreateWorkwxMsg(json, module) 排入企业微信消息;企业微信在本机取不到,调用记在同名表中
        /// </summary>
        private static string ExecProcedure(string name, string args)
        {
            return $"CREATE TABLE IF NOT EXISTS {name} (Json TEXT, Module TEXT); INSERT INTO {name} (Json, Module) VALUES ({args})";
        }
    }
}
