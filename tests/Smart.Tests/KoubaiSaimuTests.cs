/*
 * Tests the purchase and payables reports 仕入一覧表, 出金一覧表, 買掛元帳 and 買掛残高一覧表. Each test fills a table
 * with the columns of the screen's query and passes it to a report, through DataSource or through
 * SetDataSource with the period. It then sets the company name, calls Run(false) and reads the
 * document's text lines, either in one list or page by page. The asserts expect tab-separated
 * fields, so they fix column order, date and number formats, subtotals per grouping key, totals
 * and where pages break.
 */
using System;
using System.Data;
using System.Linq;
using Smart.Reports;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// 購買管理・債務管理の帳票
    /// </summary>
    public class KoubaiSaimuTests
    {
        /// <summary>
        /// 列名から表を作る（値の型は object）
        /// </summary>
        private static DataTable Table(params string[] columns)
        {
            // Every column is typed object, so a cell holds the DateTime, decimal, string or
            // DBNull.Value exactly as given, and the report under test decides how each kind is
            // printed.
            DataTable dt = new DataTable();
            foreach (string c in columns)
            {
                dt.Columns.Add(c, typeof(object));
            }
            return dt;
        }

        [Fact]
        public void 仕入一覧表は集計条件キーごとに金額の小計を出し最後に合計を出す()
        {
            // 仕入検索の問い合わせの列（集計は仕入先番号）
            DataTable dt = Table("supplierNO", "suppliershortname", "itemNO", "itemname", "buydate", "deliverydate",
                "buyNO", "detailsNO", "buyamout", "buyprice", "buytotal", "buybiko", "orderNO", "sheetamount",
                "orderprice", "materialdiv", "materialname", "sheetwidth", "sheetstream", "pattern", "sunpo",
                "length", "width", "height", "sheetm2", "juchubiko", "orderby_key1", "orderby_key2", "groupby_key");
            // The first two rows share groupby_key 1 and the third has 2, which makes two groups:
            // 1,250 + 3,000 = 4,250 and then 500, with 4,750 over all.
            dt.Rows.Add(1, "山田紙器", 10, "外箱", new DateTime(2024, 3, 5), DBNull.Value, 7, 1, 100m, 12.5m, 1250m,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 1, 10, 1);
            dt.Rows.Add(1, "山田紙器", 11, "中箱", new DateTime(2024, 3, 6), DBNull.Value, 8, 1, 10m, 300m, 3000m,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 1, 11, 1);
            dt.Rows.Add(2, "鈴木段ボール", 10, "外箱", new DateTime(2024, 3, 7), new DateTime(2024, 3, 20), 9, 2, 1m, 500m, 500m,
                "至急", 30, 1m, 480m, "AF", "K5", null, null, "A式", "内寸", 300, 200, 100, 0.5m, "受注備考", 2, 10, 2);

            ShiireReport rep = new ShiireReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            // The expected order is: title with company at index 0, column headings at 1, the two
            // group-1 rows at 2 and 3, their subtotal at 4, the group-2 row at 5, its subtotal and
            // then the grand total. The group heading itself adds no text line.
            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("仕入一覧表\tテスト株式会社", lines[0]);
            Assert.StartsWith("仕番\t仕入先\t商番\t商品\t仕入日\t納期\t仕入番号\t明細\t仕入数\t仕入単価\t金額", lines[1]);
            // The DBNull deliverydate leaves an empty field between two tabs. 1250m prints as
            // 1,250, 12.5m keeps its decimal, and the date prints as yyyy/MM/dd. StartsWith leaves
            // the trailing columns unchecked.
            Assert.StartsWith("1\t山田紙器\t10\t外箱\t2024/03/05\t\t7\t1\t100\t12.5\t1,250\t", lines[2]);
            // In this row the order fields are filled, so biko and orderNO follow the amount, and
            // deliverydate prints as a date.
            Assert.StartsWith("2\t鈴木段ボール\t10\t外箱\t2024/03/07\t2024/03/20\t9\t2\t1\t500\t500\t至急\t30", lines[5]);
            // Filtering on the leading word checks both the number and the order of the sums: two
            // subtotals, then the grand total.
            Assert.Equal(new[] { "小計\t4,250", "小計\t500", "合計\t4,750" },
                lines.Where(l => l.StartsWith("小計") || l.StartsWith("合計")).ToArray());
        }

        [Fact]
        public void 出金一覧表は集計条件キーごとに出金金額の小計を出し最後に合計を出す()
        {
            // 出金検索の問い合わせの列（集計は取引区分）
            DataTable dt = Table("supplierNO", "supplierName", "deal", "paydate", "price", "paymentNO", "detailsNO",
                "bankcd", "billno", "duedate", "biko", "dealdiv", "orderby_key1", "orderby_key2", "groupby_key", "kaisyaname");
            // groupby_key is 11 for the first row and 14 for the next two, which sit side by side.
            // The subtotals are therefore 10,000 and 20,000 + 5,000 = 25,000, and the total is
            // 35,000.
            dt.Rows.Add(1, "山田紙器", "現金", new DateTime(2024, 4, 10), 10000m, 3, 1, null, null, DBNull.Value, "4月分", "11", "11", 1, "11", "テスト株式会社");
            dt.Rows.Add(2, "鈴木段ボール", "手形", new DateTime(2024, 4, 15), 20000m, 4, 1, "0001", "A-1", new DateTime(2024, 7, 31), null, "14", "14", 2, "14", "テスト株式会社");
            dt.Rows.Add(1, "山田紙器", "手形", new DateTime(2024, 4, 20), 5000m, 5, 2, "0001", "A-2", new DateTime(2024, 8, 31), null, "14", "14", 1, "14", "テスト株式会社");

            SyukkinReport rep = new SyukkinReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("出金一覧表\tテスト株式会社", lines[0]);
            Assert.Equal("仕番\t仕入先\t取引区分\t出金日\t出金金額\t出金番号\t明細\t銀行ｺｰﾄﾞ\t手形番号\t満期日\t備考", lines[1]);
            // A null bankcd and billno and a DBNull duedate each leave an empty field.
            Assert.Equal("1\t山田紙器\t現金\t2024/04/10\t10,000\t3\t1\t\t\t\t4月分", lines[2]);
            Assert.Equal("小計\t10,000", lines[3]);
            // A null biko still keeps its tab, so this line ends in a tab.
            Assert.Equal("2\t鈴木段ボール\t手形\t2024/04/15\t20,000\t4\t1\t0001\tA-1\t2024/07/31\t", lines[4]);
            // Index 5 holds the third row, so Skip(6) leaves just the second subtotal and the
            // grand total.
            Assert.Equal(new[] { "小計\t25,000", "合計\t35,000" }, lines.Skip(6).ToArray());
        }

        [Fact]
        public void 買掛元帳は仕入先ごとに改ページし期間と仕入先の計を印刷する()
        {
            // 買掛元帳の問い合わせの列：前月繰越(type 0)、仕入(1)、出金(2)
            DataTable dt = Table("supplierCD", "supplierNO", "suppliername", "type", "sdate", "denpyoNO", "detailsNO",
                "denpyoNO_p", "procdate", "dealdiv", "itemname", "buyamount", "buyprice", "buytotal", "payprice", "fbalance");
            // The carry-over row sets only itemname and fbalance, and every other printed field of
            // it comes out empty.
            dt.Rows.Add("S01", 1, "山田紙器", "0", new DateTime(2024, 2, 29), DBNull.Value, 0, "", DBNull.Value, DBNull.Value,
                "＊＊＊　前月繰越　＊＊＊", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, 50000m);
            dt.Rows.Add("S01", 1, "山田紙器", "1", new DateTime(2024, 3, 5), 7, 1, "7-1", "2024/03/05", "21",
                "外箱", 100m, 12.5m, 1250m, DBNull.Value, DBNull.Value);
            dt.Rows.Add("S01", 1, "山田紙器", "2", new DateTime(2024, 3, 10), 3, 1, "3-1", "2024/03/10", "11",
                "現金", DBNull.Value, DBNull.Value, DBNull.Value, 30000m, DBNull.Value);
            dt.Rows.Add("S02", 2, "鈴木段ボール", "1", new DateTime(2024, 4, 2), 9, 1, "9-1", "2024/04/02", "21",
                "中箱", 10m, 300m, 3000m, DBNull.Value, DBNull.Value);

            KaikakeMototyoReport rep = new KaikakeMototyoReport();
            // The period is passed here rather than in the table, and only its year and month are
            // printed.
            rep.SetDataSource(dt, new DateTime(2024, 3, 1), new DateTime(2024, 4, 1));
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            // Two suppliers give two pages, because each new supplier group starts a page.
            Assert.Equal(2, rep.Document.Pages.Count);
            string[] page1 = rep.Document.Pages[0].Lines.ToArray();
            Assert.Equal("買掛元帳\tテスト株式会社", page1[0]);
            Assert.Equal("2024/03 ～ 2024/04", page1[1]);
            Assert.Equal("仕入先\t1\t山田紙器", page1[3]);
            Assert.Equal("\t\t\t＊＊＊　前月繰越　＊＊＊\t\t\t\t\t50,000", page1[4]);
            // Purchase row fields, in order: procdate, denpyoNO_p, dealdiv, itemname, buyamount,
            // buyprice and buytotal, then the empty payprice and fbalance.
            Assert.Equal("2024/03/05\t7-1\t21\t外箱\t100\t12.5\t1,250\t\t", page1[5]);
            // The supplier total sums buytotal 1,250, payprice 30,000 and fbalance 50,000 over
            // that supplier's rows only.
            Assert.Equal("計\t1,250\t30,000\t50,000", page1.Last());
            string[] page2 = rep.Document.Pages[1].Lines.ToArray();
            Assert.Equal("仕入先\t2\t鈴木段ボール", page2[3]);
            // A supplier with no payment or carry-over rows still gets 0 in those sums, not an
            // empty field.
            Assert.Equal("計\t3,000\t0\t0", page2.Last());
        }

        [Fact]
        public void 買掛残高一覧表は締年月ごとに改ページし金額の列ごとに計を出す()
        {
            // 買掛残高一覧の問い合わせの列（bnetprofit は2度選ぶので2つ目は bnetprofit1 になる）
            DataTable dt = Table("edate", "bukacd", "bukaname", "supplierNO", "suppliername", "suppliershortname",
                "fbalance", "bnetprofit", "tax", "pcash", "pacheck", "pTransfer", "papromissor", "pdiscount", "poffset",
                "pother", "nbalance", "furidiv", "huriname", "bsales", "breturn", "bdiscount", "bnetprofit1", "mark", "ptotal");
            // The two rows of the first closing month fill page 1 and the third row fills page 2.
            // The totals on page 1 take only the first month's rows.
            dt.Rows.Add(new DateTime(2024, 3, 31), "1", "営業部", 1, "山田紙器株式会社", "山田紙器", 50000m, 10000m, 1000m,
                30000m, 0m, 0m, 0m, 0m, 0m, 0m, 31000m, "1", "振込", 12000m, 1000m, 1000m, 10000m, "*", 30000m);
            dt.Rows.Add(new DateTime(2024, 3, 31), "1", "営業部", 2, "鈴木段ボール有限会社", "鈴木段ボール", 0m, 3000m, 300m,
                0m, 0m, 3300m, 0m, 0m, 0m, 0m, 0m, "0", "現金", 3000m, 0m, 0m, 3000m, DBNull.Value, 3300m);
            dt.Rows.Add(new DateTime(2024, 4, 30), "1", "営業部", 1, "山田紙器株式会社", "山田紙器", 31000m, 0m, 0m,
                0m, 0m, 31000m, 0m, 0m, 0m, 0m, 0m, "1", "振込", 0m, 0m, 0m, 0m, "*", 31000m);

            KaikakeZandakaItiranReport rep = new KaikakeZandakaItiranReport();
            rep.SetDataSource(dt);
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            Assert.Equal(2, rep.Document.Pages.Count);
            string[] page1 = rep.Document.Pages[0].Lines.ToArray();
            Assert.Equal("買掛残高一覧表\tテスト株式会社", page1[0]);
            Assert.Equal("年月\t2024/03", page1[2]);
            // The row starts with mark, supplierNO, suppliershortname and bukaname. Then come
            // fbalance 50,000, bsales 12,000, breturn 1,000, bdiscount 1,000, a net of 10,000, tax
            // 1,000, pcash 30,000, six zero payment columns, ptotal 30,000 and nbalance 31,000.
            Assert.Equal("*\t1\t山田紙器\t営業部\t50,000\t12,000\t1,000\t1,000\t10,000\t1,000\t30,000\t0\t0\t0\t0\t0\t0\t30,000\t31,000", page1[3]);
            // These are the first month's column sums. bsales is 12,000 + 3,000 = 15,000, the net
            // is 10,000 + 3,000 = 13,000, pTransfer is 3,300 and ptotal is 30,000 + 3,300 =
            // 33,300. The third row's fbalance of 31,000 is not part of the 50,000.
            Assert.Equal("計\t50,000\t15,000\t1,000\t1,000\t13,000\t1,300\t30,000\t0\t3,300\t0\t0\t0\t0\t33,300\t31,000", page1.Last());
            // The second page shows its month heading at the same index as the first page.
            Assert.Equal("年月\t2024/04", rep.Document.Pages[1].Lines[2]);
        }
    }
}
