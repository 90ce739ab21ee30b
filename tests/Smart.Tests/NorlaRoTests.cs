/*
 * Tests the SQL builder, which appends a condition only when its value is present and writes the
 * query and its parameters to a dated Shift_JIS log. It also tests the cleanup that removes old
 * log files. Each test works inside a fresh temporary current directory and starts with no logs
 * folder, and the class joins the CurrentDirectory collection so these tests never run alongside
 * others that change that directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Smart.NorlaRo;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// SQL部品とログ
    /// </summary>
    [Collection("CurrentDirectory")]
    public class NorlaRoTests
    {
        private static string ReadSqlLog(TempCurrentDirectory dir)
        {
            // The test reads today's file, named yyyyMMdd_sql.log, under logs and decodes it as
            // Shift_JIS.
            string path = Path.Combine(dir.LogsPath, DateTime.Now.ToString("yyyyMMdd") + "_sql.log");
            return File.ReadAllText(path, Encoding.GetEncoding("Shift_JIS"));
        }

        [Fact]
        public void 条件は値のあるものだけがSQLに加わり当日のSQLログにShift_JISで記録される()
        {
            using (TempCurrentDirectory dir = new TempCurrentDirectory())
            {
                ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT * FROM m_client WHERE ddate IS NULL ");
                // The {0} in the fragment becomes the parameter name, giving " AND clientNO =
                // @clientNO ".
                sc.Add(" AND clientNO = {0} ", "@clientNO", 12);
                // A null string, an empty string and an empty int? each return false and add
                // neither text nor a parameter. A DateTime? with a value returns true.
                Assert.False(sc.AddIsNotNullOrEmpty(" AND biko = {0} ", "@biko", null));
                Assert.False(sc.AddIsNotNullOrEmpty(" AND post = {0} ", "@post", string.Empty));
                Assert.False(sc.AddIsNotNullOrEmpty(" AND cutoffdate1 = {0} ", "@cut", (int?)null));
                Assert.True(sc.AddIsNotNullOrEmpty(" AND udate >= {0} ", "@udate", (DateTime?)new DateTime(2024, 3, 5)));
                // The two flags put % before and after the value. With true, true the value
                // becomes %得意%, and with false, true it becomes 03%, as the log asserts below
                // show.
                Assert.True(sc.AddLikeIsNotNullOrEmpty(" AND clientname LIKE {0} ", "@name", "得意", true, true));
                Assert.True(sc.AddLikeIsNotNullOrEmpty(" AND tel LIKE {0} ", "@tel", "03", false, true));
                Assert.False(sc.AddLikeIsNotNullOrEmpty(" AND FAX LIKE {0} ", "@fax", null, true, true));

                // Only the five added fragments follow the base query, and each keeps its own
                // leading and trailing spaces, which is why the spaces are doubled.
                Assert.Equal(" SELECT * FROM m_client WHERE ddate IS NULL  AND clientNO = @clientNO  AND udate >= @udate "
                    + " AND clientname LIKE @name  AND tel LIKE @tel ", sc.Query);

                sc.LogWriteSql();
                string log = ReadSqlLog(dir);
                Assert.Contains(sc.Query, log);
                Assert.Contains("@name = %得意%", log);
                Assert.Contains("@tel = 03%", log);
                Assert.Contains("@clientNO = 12", log);
                // Skipped conditions leave no trace of their parameters in the log.
                Assert.DoesNotContain("@biko", log);
                Assert.DoesNotContain("@post", log);
                Assert.DoesNotContain("@cut", log);
            }
        }

        [Fact]
        public void 同じ名前のパラメータは後の値で一度だけ記録される()
        {
            using (TempCurrentDirectory dir = new TempCurrentDirectory())
            {
                ICSqlCommand sc = ICSqlClient.CreateBuilder(" UPDATE m_client SET clientname = @name WHERE clientCD = @cd ");
                sc.AddParameter("@name", "旧");
                sc.AddParameter("@cd", 1);
                // Adding @name again replaces its value, so the log ends up with one line starting
                // with @name, holding 新.
                sc.AddParameter("@name", "新");

                sc.LogWriteSql();
                string log = ReadSqlLog(dir);
                Assert.Contains("@name = 新", log);
                Assert.DoesNotContain("@name = 旧", log);
                Assert.Single(log.Split('\n'), l => l.StartsWith("@name"));
            }
        }

        [Fact]
        public void 保存期間より古いログだけが削除される()
        {
            using (TempCurrentDirectory dir = new TempCurrentDirectory())
            {
                Directory.CreateDirectory(dir.LogsPath);
                // 保存期間は設定の既定値（30日）
                string old = DateTime.Now.AddDays(-31).ToString("yyyyMMdd");
                // A file 31 days old is past the 30-day default and is deleted. A file exactly 30
                // days old stays, so the limit day itself counts as kept.
                string cutoff = DateTime.Now.AddDays(-30).ToString("yyyyMMdd");
                string recent = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
                string[] names =
                {
                    old + "_error.log", old + "_trace.log", old + "_sql.log",
                    cutoff + "_sql.log", recent + "_error.log", old + "_other.txt",
                };
                foreach (string name in names)
                {
                    File.WriteAllText(Path.Combine(dir.LogsPath, name), "x");
                }

                ICLogs.DeleteOutdatedLog();

                string[] left = Directory.GetFiles(dir.LogsPath).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                // Both sides are sorted, so the order GetFiles returns does not matter. The old
                // error, trace and sql logs are gone, while the old .txt stays, so files are
                // chosen by their log suffix as well as their date.
                Assert.Equal(new[] { cutoff + "_sql.log", old + "_other.txt", recent + "_error.log" }.OrderBy(n => n), left);
            }
        }

        [Fact]
        public void ログフォルダのない初回起動でも古いログの削除は失敗しない()
        {
            using (TempCurrentDirectory dir = new TempCurrentDirectory())
            {
                // With no logs folder, the call must not throw and must not create the folder.
                ICLogs.DeleteOutdatedLog();
                Assert.False(Directory.Exists(dir.LogsPath));
            }
        }
    }
}
