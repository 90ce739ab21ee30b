/*
 * Builds a parameterized SQL statement piece by piece and runs it against SQL Server through a
 * connection or a transaction. Callers append query text and register named values; Add and its
 * conditional variants put the parameter name into a query fragment, so fragments and parameters
 * stay paired. Each Execute method first writes the query and parameters to the SQL log, then
 * copies the parameter map onto a new SqlCommand and runs it; on any exception it writes the error
 * log and rethrows. Executing leaves the query and parameters unchanged, so the same instance can
 * be run again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Windows;

namespace Smart.NorlaRo
{
    /// <summary>
    /// SQLステートメント部品
    /// </summary>
    public class ICSqlCommand 
    {
        #region プロパティ

        /// <summary>
        /// Returns the text accumulated by the constructor, AppendQuery and the Add methods; it is
        /// empty for a builder created without a query.
        /// </summary>
        public string Query
        {
            get
            {
                return _query;
            }
        }
        

        #endregion

        #region フィールド
        private string _query = string.Empty;
        /// <summary>
        /// Maps parameter name to value; names are passed to SqlCommand unchanged, so they must
        /// match the placeholders in _query exactly, including any @ prefix.
        /// </summary>
        private Dictionary<string, object> _params = new Dictionary<string, object>();
        #endregion

        #region コンストラクタ

        public ICSqlCommand()
        {            
        }

        public ICSqlCommand(string query)
        {
            _query = query;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// パラメータをSQLビルダに追加する。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddParameter(string name, object value)
        {
            // A repeated name overwrites the earlier value, so the last value applies to every
            // occurrence of that name in the query.
            if (_params.ContainsKey(name))
            {
                _params[name] = value;
            }
            else
            {
                _params.Add(name, value);
            }
        }

        /// <summary>
        /// クエリを追加する
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string AppendQuery(string query)
        {
            // Text is appended with no separator, so each fragment must carry its own leading
            // space; the whole accumulated text is returned.
            _query += query;
            return _query;
        }

        /// <summary>
        /// Where句とパラメータを追加する
        /// </summary>
        /// <param name="query"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Add(string query, string name, object value)
        {
            
            // The query is a format string whose {0} becomes the parameter name: Add(" AND code =
            // {0}", "@code", 5) appends " AND code = @code" and maps @code to 5; any other braces
            // in the fragment must be doubled.
            _query += string.Format(query, name);
            AddParameter(name, value);
            
            // The result is always true; only the conditional variants return false, meaning
            // nothing was added.
            return true;
        }

        /// <summary>
        /// nullチェックを行った後で値があればWhere句を追加する
        /// </summary>
        /// <param name="query"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddIsNotNullOrEmpty(string query, string name, object value)
        {
            // 型でreturnをさばく
            if (value == null)
            {
                // Null and empty strings add neither text nor a parameter, so blank search
                // criteria are skipped; 0, false and whitespace-only strings are still added.
                return false;
            }
            if (value is Nullable<int>)
            {
                if (!((Nullable<int>)(value)).HasValue)
                {
                    return false;
                }
            }
            if (value is Nullable<bool>)
            {
                if (!((Nullable<bool>)(value)).HasValue)
                {
                    return false;
                }
            }
            if (value is Nullable<DateTime>)
            {
                if (!((Nullable<DateTime>)(value)).HasValue)
                {
                    return false;
                }
            }
            if (value is string)
            {
                if (string.IsNullOrEmpty(value as string))
                {
                    return false;
                }
            }
            return Add(query, name, value);
        }

        /// <summary>
        /// 前方後方一致でWhere句を追加する
        /// </summary>
        /// <param name="query"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddLikeIsNotNullOrEmpty(string query, string name, string value, bool head, bool tail)
        {
            // A null or empty value leaves the query unchanged and returns false.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // With head and tail both true, "abc" becomes "%abc%"; tail alone gives "abc%". The
            // stored parameter, and so the SQL log, holds the wildcard form.
            if (head)
            {
                value = string.Format("%{0}", value);
            }
            if (tail)
            {
                value = string.Format("{0}%", value);
            }
            return Add(query, name, value);
        }

        /// <summary>
        /// クエリ実行
        /// </summary>
        /// <param name="tran"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(SqlTransaction tran)
        {
            // Logging runs before the command is built and inside the try, so the SQL log records
            // statements that later fail, and a failure to write that log is logged as an error
            // and rethrown without running the query.
            try
            {
                // ログ出力
                LogWriteSql();
                // クエリ実行
                using (SqlCommand command = new SqlCommand(_query, tran.Connection, tran))
                {
                    // パラメータをセットする。
                    foreach (string name in _params.Keys)
                    {
                        object value = _params[name];
                        // Here both null and empty strings become DBNull, so an empty input stores
                        // NULL; the reader and scalar methods convert only null and send empty
                        // strings unchanged.
                        if (value == null) value = DBNull.Value;
                        // 空文字はnullで処理する方針にする
                        if ((value is string) && string.IsNullOrEmpty((string)value))
                        {
                            value = DBNull.Value;
                        }

                        // AddWithValue infers each parameter's SQL type from the .NET value.
                        command.Parameters.AddWithValue(name, value);
                    }
                    // Returns the affected row count reported by SQL Server.
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The error log receives the message plus the query and parameters; throw; keeps
                // the original stack trace for the caller.
                LogWriteError(ex);
                // 呼び出し元に投げる
                throw;
            }
        }
        /// <summary>
        /// パターン 2
        /// クエリ実行
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        public SqlDataReader ExecuteReader(SqlConnection con)
        {
            try
            {
                // ログ出力
                LogWriteSql();
                // クエリ実行
                using (SqlCommand command = new SqlCommand(_query, con))
                {
                    // パラメータをセットする。
                    foreach (string name in _params.Keys)
                    {
                        // Only null becomes DBNull in this method.
                        command.Parameters.AddWithValue(name, _params[name] ?? DBNull.Value);
                    }
                    // The caller owns the returned reader and must close it.
                    return command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LogWriteError(ex);
                // 呼び出し元に投げる
                throw;
            }
        }

        /// <summary>
        /// クエリ実行
        /// </summary>
        /// <param name="tran"></param>
        /// <returns></returns>
        public SqlDataReader ExecuteReader(SqlTransaction tran)
        {
            try
            {
                // ログ出力
                LogWriteSql();
                // クエリ実行
                using (SqlCommand command = new SqlCommand(_query, tran.Connection, tran))
                {
                    // パラメータをセットする。
                    foreach (string name in _params.Keys)
                    {
                        command.Parameters.AddWithValue(name, _params[name] ?? DBNull.Value);
                    }
                    // The read runs inside the given transaction, so it sees that transaction's
                    // uncommitted changes.
                    return command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LogWriteError(ex);
                // 呼び出し元に投げる
                throw;
            }
        }

        /// <summary>
        /// パターン 2
        /// Scalarクエリ実行
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        public object ExecuteScalar(SqlConnection con)
        {
            try
            {
                // ログ出力
                LogWriteSql();
                // クエリ実行
                using (SqlCommand command = new SqlCommand(_query, con))
                {
                    // パラメータをセットする。
                    foreach (string name in _params.Keys)
                    {
                        command.Parameters.AddWithValue(name, _params[name] ?? DBNull.Value);
                    }
                    // Returns the first column of the first row, or null when there are no rows; a
                    // database NULL comes back as DBNull.Value.
                    return command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                LogWriteError(ex);
                // 呼び出し元に投げる
                throw;
            }
        }

        /// <summary>
        /// Scalarクエリ実行
        /// </summary>
        /// <param name="tran"></param>
        /// <returns></returns>
        public object ExecuteScalar(SqlTransaction tran)
        {
            try
            {
                // ログ出力
                LogWriteSql();
                // クエリ実行
                using (SqlCommand command = new SqlCommand(_query, tran.Connection, tran))
                {
                    // パラメータをセットする。
                    foreach (string name in _params.Keys)
                    {
                        command.Parameters.AddWithValue(name, _params[name] ?? DBNull.Value);
                    }
                    return command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                LogWriteError(ex);
                // 呼び出し元に投げる
                throw;
            }
        }

        /// <summary>
        /// ログに記録するためのテキストを作る
        /// </summary>
        /// <returns></returns>
        private string CreateLogText()
        {
            StringBuilder sb = new StringBuilder();
            // The leading blank line puts the query on its own line after ICLogs' timestamp
            // prefix.
            sb.AppendLine(""); // 改行を入れてExcelっぽく見られるように。
            sb.AppendLine(_query);
            // A lone colon separates the query from the parameter lines, one "name = value" per
            // entry; a null value prints as nothing after the equals sign.
            sb.AppendLine(":");
            foreach (string name in _params.Keys)
            {
                sb.AppendLine(string.Format("{0} = {1}", name, _params[name]));
            }
            return sb.ToString();
        }



        /// <summary>
        /// エラーログを記録する。
        /// </summary>
        public void LogWriteError(Exception ex)
        {
            string msg = ex.Message;
            string sql = CreateLogText();
            // ICLogs.WriteError(string) swallows its own failures, so this call adds no new
            // exception inside the catch blocks that rethrow.
            ICLogs.WriteError(string.Format("{0}\n{1}", msg, sql));
        }

        /// <summary>
        /// SQLログを記録する。
        /// </summary>
        public void LogWriteSql()
        {
            string sql = CreateLogText();
            // Unlike the error path, a failure here throws out of this method.
            ICLogs.WriteSql(sql);
        }
        #endregion メソッド

    }
}
