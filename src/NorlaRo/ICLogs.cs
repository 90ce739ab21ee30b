/*
 * Writes timestamped lines to daily log files in a logs folder under the process's current
 * directory, and removes files older than the configured retention. Each public write builds a
 * file name from today's date and a kind suffix (error, trace or sql), opens that file in append
 * mode as Shift_JIS, writes one line and closes it, so no writer is kept between calls. Only the
 * error writers catch failures, and they report them with a message box instead of throwing; trace
 * and SQL writes let exceptions reach the caller. DeleteOutdatedLog relies on the same suffixes
 * and on file names starting with the yyyyMMdd date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;

namespace Smart.NorlaRo
{
    /// <summary>
    /// ログファイルライブラリ
    /// </summary>
    public class ICLogs
    {
        private ICLogs()
        {
        }


        /// <summary>
        /// ログパス取得
        /// </summary>
        /// <returns></returns>
        private static string LogDirectoryPath()
        {
            // The path is resolved on every call, so changing the current directory at runtime
            // sends later logs, and the cleanup scan, to a different folder.
            string logFolder = System.IO.Path.Combine(Environment.CurrentDirectory, "logs");
            return logFolder;
        }

        /// <summary>
        /// アプリログファイルを生成する
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static StreamWriter CreateStream(string filename)
        {
            // ログフォルダの準備
            string folderpath = LogDirectoryPath();
            DirectoryInfo di = new System.IO.DirectoryInfo(folderpath);
            // The folder is created on the first write; DeleteOutdatedLog returns early when it
            // does not exist yet.
            if (!di.Exists)
            {
                di.Create();
            }

            // ログファイルの準備
            string filepath = Path.Combine(folderpath, filename);
            // Append is true, so each call adds to the day's existing file rather than overwriting
            // it.
            return new StreamWriter(filepath, true, Encoding.GetEncoding("Shift_JIS"));
        }

        /// <summary>
        /// ログファイル名を作り出す
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static string CreateFilename(string format)
        {
            string today = DateTime.Now.ToString("yyyyMMdd");
            // The format's {0} receives the eight-digit date, so "{0}_error.log" gives one error
            // file per calendar day; DeleteTargetByFilename compares against this date prefix.
            string filename = string.Format(format, today);
            return filename;
        }

        /// <summary>
        /// エラーログファイル名作成
        /// </summary>
        /// <returns></returns>
        private static string CreateErrorFilename()
        {
            return CreateFilename("{0}_error.log");
        }

        /// <summary>
        /// 処理ログファイル名作成
        /// </summary>
        /// <returns></returns>
        private static string CreateTraceFilename()
        {
            return CreateFilename("{0}_trace.log");
        }

        /// <summary>
        /// SQLログファイル名作成
        /// </summary>
        /// <returns></returns>
        private static string CreateSqlFilename()
        {
            return CreateFilename("{0}_sql.log");
        }

        private static void WriteLine(StreamWriter sw, string text)
        {
            string time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            // Each entry is timestamp, comma, text; text containing newlines spans several
            // physical lines, and only the first is stamped.
            sw.WriteLine(string.Format("{0},{1}", time, text));
            sw.Close();
        }

        /// <summary>
        /// Exception からログファイルに記録する文字列を生成する
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static string CreateTextFromException(Exception ex)
        {
            // Joins source, message, exception type name and stack trace with tabs, in that order;
            // a null Source or StackTrace adds nothing between the tabs.
            StringBuilder sb = new StringBuilder();
            sb.Append(ex.Source);
            sb.Append("\t");
            sb.Append(ex.Message);
            sb.Append("\t");
            sb.Append(ex.GetType().Name);
            sb.Append("\t");
            sb.Append(ex.StackTrace);
            return sb.ToString();
        }

        /// <summary>
        /// ログファイル書込みでエラーが発生したときにユーザーに通知する
        /// </summary>
        private static void LogWriteError()
        {
            MessageBox.Show("ログファイルへの記録でエラーが発生しました。\n" +
                "ログフォルダの状態を確認してください。");
        }

        /// <summary>
        /// エラーログを記録する
        /// </summary>
        /// <param name="text"></param>
        public static void WriteError(string text)
        {
            // Any failure opening or writing the file is caught and shown in a message box and is
            // not rethrown, so callers of error logging never see a logging failure.
            try
            {
                string filename = CreateErrorFilename();
                using (StreamWriter sw = CreateStream(filename))
                {
                    WriteLine(sw, text);
                }
            }
            catch (Exception ex)
            {
                LogWriteError();
                ex.ToString();
            }
        }

        /// <summary>
        /// トレースログを記録する
        /// </summary>
        /// <param name="text"></param>
        public static void WriteTrace(string text)
        {
            // There is no try here, so a file or folder error propagates to the caller.
            string filename = CreateTraceFilename();
            using (StreamWriter sw = CreateStream(filename))
            {
                WriteLine(sw, text);
            }
        }

        /// <summary>
        /// Exception のログを記録する
        /// </summary>
        /// <param name="ex"></param>
        public static void WriteError(Exception ex)
        {
            try
            {
                // A null ex throws here when Source is read, is caught below, and produces only
                // the message box.
                string text = CreateTextFromException(ex);
                WriteError(text);
            }
            catch (Exception exFlush)
            {
                LogWriteError();
                exFlush.ToString();
            }
        }

        /// <summary>
        /// Sqlのログを記録する
        /// </summary>
        public static void WriteSql(string text)
        {
            // As in WriteTrace, failures propagate; ICSqlCommand calls this inside its own try
            // before executing, so a failing SQL log stops the query from running.
            string filename = CreateSqlFilename();
            using (StreamWriter sw = CreateStream(filename))
            {
                WriteLine(sw, text);
            }
        }

        /// <summary>
        /// 古いログを削除する。
        /// 読み取り専用のファイル等では削除に失敗する可能性がある。
        /// ファイル名で削除の有無を判別する。
        /// </summary>
        public static void DeleteOutdatedLog()
        {
            DirectoryInfo di = new System.IO.DirectoryInfo(LogDirectoryPath());
            // ログフォルダが未作成（初回起動）の場合は削除対象なし
            if (!di.Exists)
            {
                return;
            }

            // エラーログの削除
            FileInfo[] fErrors = di.GetFiles("*_error.log");
            // Each suffix is scanned separately, so only files named by this class are candidates;
            // other files in the folder are left alone.
            DeleteLogFiles(fErrors);

            // 処理ログの削除
            FileInfo[] fTrace = di.GetFiles("*_trace.log");
            DeleteLogFiles(fTrace);

            // SQLログの削除
            FileInfo[] fSql = di.GetFiles("*_sql.log");
            DeleteLogFiles(fSql);
        }

        /// <summary>
        /// ログファイルを削除する
        /// </summary>
        /// <param name="files"></param>
        private static void DeleteLogFiles(IEnumerable<FileInfo> files)
        {            
            // 削除対象を抽出する
            IEnumerable<FileInfo> deleteTarget = DeleteTargetByFilename(files);

            // 削除を行う
            foreach (FileInfo f in deleteTarget)
            {
                // 読み取り専用は削除できない
                if ((f.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    // 削除に失敗したときは処理を継続する
                    try
                    {
                        // Read-only files were skipped above; any other failure is written to
                        // today's error file and the loop continues with the next file.
                        f.Delete();
                    }
                    catch (Exception ex)
                    {
                        // 自己エラーを記録する
                        ICLogs.WriteError(ex);
                        ICLogs.WriteError(string.Format("ログファイル削除失敗:{0}", f.FullName));
                    }
                }
            }
        }

        /// <summary>
        /// ファイル名から削除対象を抽出する
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private static IEnumerable<FileInfo> DeleteTargetByFilename(IEnumerable<FileInfo> files)
        {
            List<FileInfo> deleteTarget = new List<FileInfo>();

            // ログ保存期間より前のファイルを削除対象とする
            string retdate = DateTime.Now.AddDays(ICAppConfigs.LogRetentionDate*-1).ToString("yyyyMMdd");
            
            foreach (FileInfo f in files)
            {
                // This is a culture string comparison of the cutoff against the whole file name. A
                // name whose date prefix is earlier sorts before the cutoff and gives a positive
                // result. A file from the cutoff day itself is kept, because the eight-digit
                // cutoff is a prefix of its name and sorts first.
                if (0 < string.Compare(retdate, f.Name))
                {
                    deleteTarget.Add(f);
                }
            }

            return deleteTarget;
        }
    }
}
