/*
 * Runs Dapper queries on connections made by the provider factory registered under
 * Microsoft.Data.SqlClient, using the static ConnectionString. Each call gets its own connection
 * from GetConnection and disposes it on return, so the factory must be registered and
 * ConnectionString set before the first call.
 */
using System.Data.Common;
using Dapper;

namespace Zenrinex.Core.DB.Dapper
{
    /// <summary>
    /// Dapper 数据访问(连接取自 "Microsoft.Data.SqlClient" 提供程序)
    /// </summary>
    public static class DbAccess
    {
        /// <summary>
        /// 连接字符串,程序启动时设置
        /// </summary>
        public static string ConnectionString { get; set; }

        private static DbConnection GetConnection()
        {
            // GetFactory throws if nothing is registered under this invariant name.
            var connection = DbProviderFactories.GetFactory("Microsoft.Data.SqlClient").CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        public static List<T> QueryList<T>(string sql, object param = null)
        {
            using var connection = GetConnection();
            // ToList fills the list before the using block disposes the connection.
            return connection.Query<T>(sql, param).ToList();
        }

        public static object ExecuteScalar(string sql, object param = null)
        {
            using var connection = GetConnection();
            return connection.ExecuteScalar(sql, param);
        }
    }
}
