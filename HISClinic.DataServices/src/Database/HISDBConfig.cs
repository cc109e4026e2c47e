/*
 * Builds SQL Server connections from the ConnectionString entry in appSettings.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace HISClinic.DataServices.Database
{
    /// <summary>
    /// 数据库连接：连接字符串取自程序配置文件 appSettings 的 ConnectionString
    /// </summary>
    public class HISDBConfig
    {
        private const string KEY_ConnectionString = "ConnectionString";

        /// <summary>
        /// Same as GetNewConnection: each call returns a fresh, unopened connection, which the
        /// caller opens and disposes.
        /// </summary>
        public static SqlConnection GetConnection()
        {
            return GetNewConnection();
        }

        public static SqlConnection GetNewConnection()
        {
            return new SqlConnection(ConfigurationManager.AppSettings[KEY_ConnectionString]);
        }
    }
}
