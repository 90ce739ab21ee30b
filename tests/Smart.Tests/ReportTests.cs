/*
 * Tests the client master list report on a table whose date columns mix a DateTime, a date string,
 * DBNull and a non-date string, and checks the title line and each client's formatted row.
 */
using System;
using System.Data;
using System.Linq;
using Smart.Reports;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// 帳票
    /// </summary>
    public class ReportTests
    {
        [Fact]
        public void 得意先マスタ一覧表は会社名と各得意先の行を印刷し日付を書式化する()
        {
            // Columns added without a type are strings, while cdate and udate are object so each
            // row can store a different kind of value in them.
            DataTable dt = new DataTable();
            foreach (string c in new[] { "clientNO", "clientname", "seikyusakiNO", "seikyusakiName" })
            {
                dt.Columns.Add(c);
            }
            dt.Columns.Add("cdate", typeof(object));
            dt.Columns.Add("udate", typeof(object));
            dt.Rows.Add("1", "山田商店", "1", "山田商店", new DateTime(2024, 3, 5, 10, 20, 0), "2024-04-01 09:00:00");
            dt.Rows.Add("2", "鈴木工業", "1", "山田商店", DBNull.Value, "不明");

            TokuisakiMasterReport rep = new TokuisakiMasterReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("得意先マスタ一覧表\tテスト株式会社", lines[0]);
            // Single also requires that each client appears on exactly one line.
            string row1 = lines.Single(l => l.StartsWith("1\t山田商店"));
            string row2 = lines.Single(l => l.StartsWith("2\t鈴木工業"));
            // DateTime、日付の文字列は書式どおり。DBNullは空、日付でない文字列はそのまま
            Assert.EndsWith("\t2024/03/05\t2024/04/01", row1);
            Assert.EndsWith("\t\t不明", row2);
        }
    }
}
