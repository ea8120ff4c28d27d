// SqlSugar(SqlSugarCore)的替身(本机 NuGet 没有该包): 只含本项目调用的成员。
// SQL 经 Dapper 在 "Microsoft.Data.SqlClient" 提供程序的连接上执行;表达式条件、排序与投影在取回的行上执行。
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;

namespace SqlSugar
{
    public enum DbType
    {
        SqlServer
    }

    public enum JoinType
    {
        Inner,
        Left
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
    }

    public interface ISqlSugarClient
    {
        AdoProvider Ado { get; }
        EntityMaintenance EntityMaintenance { get; }
        QueryableProvider<T> Queryable<T>();
        QueryableProvider<T, T2, T3> Queryable<T, T2, T3>(Expression<Func<T, T2, T3, object[]>> joinExpression);
        InsertableProvider<T> Insertable<T>(T insertObj);
        InsertableProvider<T> Insertable<T>(List<T> insertObjs);
        UpdateableProvider<T> Updateable<T>(T updateObj) where T : class, new();
        UpdateableProvider<T> Updateable<T>(List<T> updateObjs) where T : class, new();
        UpdateableProvider<T> Updateable<T>(object updateDynamicObject) where T : class, new();
        DeleteableProvider<T> Deleteable<T>() where T : class, new();
        DeleteableProvider<T> Deleteable<T>(T deleteObj) where T : class, new();
        SplitTableContext<T> SplitHelper<T>();
    }

    public class SqlSugarClient(ConnectionConfig config) : ISqlSugarClient
    {
        internal readonly Dictionary<string, object> DataCache = new();
        public AdoProvider Ado { get; } = new AdoProvider(config);
        public EntityMaintenance EntityMaintenance { get; } = new EntityMaintenance();

        public QueryableProvider<T> Queryable<T>()
        {
            return new QueryableProvider<T>(this, where => Ado.SqlQueryAsync<T>($"SELECT * FROM [{EntityMaintenance.GetEntityInfo(typeof(T)).DbTableName}]" + where));
        }

        public QueryableProvider<T, T2, T3> Queryable<T, T2, T3>(Expression<Func<T, T2, T3, object[]>> joinExpression)
        {
            return new QueryableProvider<T, T2, T3>(this, joinExpression);
        }

        public InsertableProvider<T> Insertable<T>(T insertObj)
        {
            return new InsertableProvider<T>(this, new List<T> { insertObj });
        }

        public InsertableProvider<T> Insertable<T>(List<T> insertObjs)
        {
            return new InsertableProvider<T>(this, insertObjs);
        }

        public UpdateableProvider<T> Updateable<T>(T updateObj) where T : class, new()
        {
            return new UpdateableProvider<T>(this, new List<object> { updateObj });
        }

        public UpdateableProvider<T> Updateable<T>(List<T> updateObjs) where T : class, new()
        {
            return new UpdateableProvider<T>(this, updateObjs.Cast<object>().ToList());
        }

        public UpdateableProvider<T> Updateable<T>(object updateDynamicObject) where T : class, new()
        {
            return new UpdateableProvider<T>(this, new List<object> { updateDynamicObject });
        }

        public DeleteableProvider<T> Deleteable<T>() where T : class, new()
        {
            return new DeleteableProvider<T>(this);
        }

        public DeleteableProvider<T> Deleteable<T>(T deleteObj) where T : class, new()
        {
            return new DeleteableProvider<T>(this).In(EntityMaintenance.GetEntityInfo(typeof(T)).PrimaryKey.PropertyInfo.GetValue(deleteObj));
        }

        public SplitTableContext<T> SplitHelper<T>()
        {
            return new SplitTableContext<T>(this);
        }
    }

    public class AdoProvider(ConnectionConfig config)
    {
        private DbConnection Connection()
        {
            // DbType.SqlServer
            var connection = DbProviderFactories.GetFactory("Microsoft.Data.SqlClient").CreateConnection();
            connection.ConnectionString = config.ConnectionString;
            return connection;
        }

        /// <summary>
        /// 参数: 一个匿名对象(或字典),或若干 SugarParameter
        /// </summary>
        private static object Param(object[] parameters)
        {
            if (parameters == null || parameters.Length == 0) return null;
            if (parameters[0] is not SugarParameter) return parameters[0];
            var dynamicParameters = new DynamicParameters();
            foreach (SugarParameter parameter in parameters)
            {
                dynamicParameters.Add(parameter.ParameterName, parameter.Value);
            }
            return dynamicParameters;
        }

        public async Task<List<T>> SqlQueryAsync<T>(string sql, params object[] parameters)
        {
            using var connection = Connection();
            return (await connection.QueryAsync<T>(sql, Param(parameters))).ToList();
        }

        public List<T> SqlQuery<T>(string sql, params object[] parameters)
        {
            using var connection = Connection();
            return connection.Query<T>(sql, Param(parameters)).ToList();
        }

        public async Task<T> SqlQuerySingleAsync<T>(string sql, params object[] parameters)
        {
            return (await SqlQueryAsync<T>(sql, parameters)).FirstOrDefault();
        }

        public async Task<object> GetScalarAsync(string sql, params object[] parameters)
        {
            using var connection = Connection();
            return await connection.ExecuteScalarAsync<object>(sql, Param(parameters));
        }

        public async Task<int> GetIntAsync(string sql, params object[] parameters)
        {
            return Convert.ToInt32(await GetScalarAsync(sql, parameters) ?? 0);
        }

        public async Task<string> GetStringAsync(string sql, params object[] parameters)
        {
            return Convert.ToString(await GetScalarAsync(sql, parameters));
        }

        public async Task<int> ExecuteCommandAsync(string sql, params object[] parameters)
        {
            using var connection = Connection();
            return await connection.ExecuteAsync(sql, Param(parameters));
        }

        public async Task<DataTable> GetDataTableAsync(string sql, params object[] parameters)
        {
            using var connection = Connection();
            using var reader = await connection.ExecuteReaderAsync(sql, Param(parameters));
            var table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                table.Columns.Add(reader.GetName(i), typeof(object));
            }
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }
    }

    public class SugarParameter(string name, object value)
    {
        public string ParameterName { get; } = name;
        public object Value { get; } = value;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable(string tableName) : Attribute
    {
        public string TableName { get; } = tableName;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class EntityInfo
    {
        public string DbTableName { get; set; }
        public List<EntityColumnInfo> Columns { get; set; }
        internal EntityColumnInfo PrimaryKey => Columns.First(x => x.IsPrimarykey);
    }

    public class EntityColumnInfo
    {
        public PropertyInfo PropertyInfo { get; set; }
        public string DbColumnName { get; set; }
        public bool IsPrimarykey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class EntityMaintenance
    {
        public EntityInfo GetEntityInfo(Type type)
        {
            // Every public property becomes a column, and its column name is always the property
            // name. SqlSugar also maps a column to the name given on its SugarColumn attribute;
            // this stub's SugarColumn has no such setting.
            return new EntityInfo
            {
                DbTableName = type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name,
                Columns = type.GetProperties().Select(x => new EntityColumnInfo
                {
                    PropertyInfo = x,
                    DbColumnName = x.Name,
                    IsPrimarykey = x.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true,
                    IsIdentity = x.GetCustomAttribute<SugarColumn>()?.IsIdentity == true
                }).ToList()
            };
        }
    }

    public class SnowFlakeSingle
    {
        public static readonly SnowFlakeSingle instance = new SnowFlakeSingle();
        private long _lastId;

        /// <summary>
        /// 雪花 id: 毫秒时间戳左移 22 位,同一毫秒内递增
        /// </summary>
        public long getID()
        {
            lock (this)
            {
                // SqlSugar's snowflake ids also carry worker and datacenter bits below the
                // timestamp. Here those bits are never set: the id is the shifted millisecond
                // timestamp, or the last id plus one when that is larger. Several calls within one
                // millisecond therefore just count upward from that millisecond's value.
                return _lastId = Math.Max(_lastId + 1, (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1288834974657L) << 22);
            }
        }
    }

    public class RefAsync<T>
    {
        public T Value { get; set; }

        public static implicit operator RefAsync<T>(T value)
        {
            return new RefAsync<T> { Value = value };
        }

        public static implicit operator T(RefAsync<T> value)
        {
            return value.Value;
        }
    }
}

namespace SqlSugar.Extensions
{
    public static class UtilExtensions
    {
        public static string ObjToString(this object thisValue)
        {
            return thisValue == null ? "" : thisValue.ToString().Trim();
        }
    }
}
