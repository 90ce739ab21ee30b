using System.Data.SqlClient;

namespace Smart.NorlaRo
{
    /// <summary>
    /// Sql関連の初期化を行う
    /// </summary>
    public class ICSqlClient
    {
        private ICSqlClient()
        {
        }

        /// <summary>
        /// 標準設定で接続を作る
        /// </summary>
        /// <returns></returns>
        public static SqlConnection CreateConnection()
        {
            // Returns an unopened connection, and the caller owns opening and disposing it.
            return new SqlConnection(ICAppConfigs.DBConnection);
        }

        /// <summary>
        /// 標準設定でクエリ生成クラスを作る
        /// </summary>
        /// <returns></returns>
        public static ICSqlCommand CreateBuilder()
        {
            return new ICSqlCommand();
        }

        /// <summary>
        /// 標準設定でクエリ生成クラスを作る
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static ICSqlCommand CreateBuilder(string query)
        {
            return new ICSqlCommand(query);
        }

        /// <summary>
        /// 重複キーエラーであるかどうかを判定する
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool IsErrorDuplicateKey(SqlException ex)
        {
            // 2627 is the SQL Server error number for a violation of a PRIMARY KEY or UNIQUE
            // constraint. A unique-index violation uses a different number and returns false here.
            return (2627==ex.Number);
        }
    }
}
