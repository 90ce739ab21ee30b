/*
 * Tests the receivables and sales-analysis reports and two date helpers of ICCommons. Each report
 * test builds a table with the columns of the screen's query and hands it over by DataSource or
 * SetDataSource. It sets a company name or title, then runs the report through Run, which returns
 * the lines of each page. The asserts compare whole tab-separated lines, so they fix column order,
 * number and date formats, subtotals, totals and page breaks; Single() on the result also requires
 * exactly one page.
 */
using System;
using System.Data;
using System.Linq;
using GrapeCity.ActiveReports;
using Smart.NorlaRo;
using Smart.Reports;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// 債権管理・売上分析
    /// </summary>
    public class SaikenBunsekiTests
    {
        /// <summary>
        /// 画面のクエリと同じ列の表
        /// </summary>
        private static DataTable Table(string columns)
        {
            // Names are split on commas only, so the lists must contain no spaces. Every column is
            // object, and the report decides how to print whatever it receives.
            DataTable dt = new DataTable();
            foreach (string c in columns.Split(','))
            {
                dt.Columns.Add(c, typeof(object));
            }
            return dt;
        }

        /// <summary>
        /// 帳票を作り、ページごとの行を返す
        /// </summary>
        private static string[][] Run(SectionReport rep)
        {
            // Pages and their lines are copied into arrays, so a test can count the pages and
            // index into each one.
            rep.Run(false);
            return rep.Document.Pages.Select(p => p.Lines.ToArray()).ToArray();
        }

        [Fact]
        public void 入金一覧表は集計条件キーごとに入金金額の小計を出し最後に合計する()
        {
            DataTable dt = Table("seikyuNO,seikyuName,deal,pdate,nbalance,receiptdate,price,zankin,receiptNO,detailsNO,billno,duedate,biko,dealdiv,claimserial,orderby_key1,orderby_key2,groupby_key,kaisyaname");
            // groupby_key is 1, 1, 2, so the first two rows form one group. The subtotal sums
            // price, 50,000 + 60,000 = 110,000, not nbalance, which would give 220,000. The next
            // subtotal is 30,000, and the total is 140,000.
            dt.Rows.Add(1, "山田商店", "現金", new DateTime(2024, 3, 31), 110000m, new DateTime(2024, 4, 10), 50000m, 60000m, 7, 1, DBNull.Value, DBNull.Value, "一部", 1, 3, 1, 1, 1, "テスト");
            dt.Rows.Add(1, "山田商店", "手形", new DateTime(2024, 3, 31), 110000m, new DateTime(2024, 4, 10), 60000m, 0m, 7, 2, "A-1", new DateTime(2024, 6, 30), DBNull.Value, 4, 3, 1, 4, 1, "テスト");
            // This row's pdate, nbalance and zankin are DBNull and print empty, while the zankin
            // of 0m in the row above prints as 0.
            dt.Rows.Add(2, "鈴木工業", "振込", DBNull.Value, DBNull.Value, new DateTime(2024, 4, 12), 30000m, DBNull.Value, 8, 1, DBNull.Value, DBNull.Value, DBNull.Value, 3, DBNull.Value, 2, 3, 2, "テスト");

            NyukinReport rep = new NyukinReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            Assert.Equal(new[]
            {
                "入金一覧表\tテスト株式会社",
                "請番\t請求先\t取引区分\t請求日\t請求金額\t入金日\t入金金額\t残金額\t入金番号\t明細\t手形番号\t満期日\t備考",
                "1\t山田商店\t現金\t2024/03/31\t110,000\t2024/04/10\t50,000\t60,000\t7\t1\t\t\t一部",
                "1\t山田商店\t手形\t2024/03/31\t110,000\t2024/04/10\t60,000\t0\t7\t2\tA-1\t2024/06/30\t",
                "小計\t110,000",
                "2\t鈴木工業\t振込\t\t\t2024/04/12\t30,000\t\t8\t1\t\t\t",
                "小計\t30,000",
                "合計\t140,000",
            }, lines);
        }

        /// <summary>
        /// 請求書発行（Src_seikyu）の列の表
        /// </summary>
        private static DataTable SeikyuTable()
        {
            // The detail columns, from detaildiv to remainder, sit between the claim header
            // columns and the company columns that close the row.
            return Table("claimNO,claimclientCD,claimclientNo,hakkoubi,post,adr1,adr2,claimname,TEL,FAX,sdate,bcprice,rprice,openingblance,saleprice,consumptiontax,cprice,"
                + "detaildiv,receiptdiv,date,syorigetu,checkNO,sname,saleamout,uriprice,syosu,kingaku,receipt,remainder,utitax,"
                + "kaishaName,kaisyaadr1,kaisyaadr2,kaisyatel,kaisyafax,kaisyafurikomi1,kaisyafurikomi2,tekiyo");
        }

        [Fact]
        public void 請求書は請求書ごとに改ページし帳票名と請求額の内訳と明細を印刷する()
        {
            DataTable dt = SeikyuTable();
            // yamada fills the 17 claim columns from claimNO to cprice, and company fills the last
            // nine, from utitax to tekiyo. Each row adds the twelve detail columns in between.
            object[] yamada = { 1, 11, 1, new DateTime(2024, 4, 1, 9, 0, 0), "100-0001", "東京都", "1-1", "山田商店", "TEL 03-1111", "FAX 03-1112", new DateTime(2024, 3, 31),
                100000m, 100000m, 0m, 50000m, 5000m, 55000m };
            object[] company = { 5000m, "テスト株式会社", "〒100-0002東京都 ", "2-2", "03-9999", "03-9998", "○○銀行", "普通 1234567", "毎度ありがとうございます" };
            // detaildiv 1 marks a sale line. The next row, with detaildiv 2 and receiptdiv 1,
            // carries a receipt whose kingaku and receipt are both 100,000.
            dt.Rows.Add(yamada.Concat(new object[] { 1, DBNull.Value, new DateTime(2024, 3, 10), "202403", 101, "段ボール箱", 100m, 500m, ".50", 50050m, DBNull.Value, DBNull.Value }).Concat(company).ToArray());
            dt.Rows.Add(yamada.Concat(new object[] { 2, 1, new DateTime(2024, 3, 20), "202403", DBNull.Value, "* 御 入 金 [現金]", DBNull.Value, DBNull.Value, DBNull.Value, 100000m, 100000m, DBNull.Value }).Concat(company).ToArray());
            // A second claimNO starts the second invoice page, and its TEL and FAX are empty
            // strings.
            dt.Rows.Add(new object[] { 2, 12, 2, new DateTime(2024, 4, 1, 9, 0, 0), "530-0001", "大阪府", "3-3", "鈴木工業", "", "", new DateTime(2024, 3, 31), 0m, 0m, 0m, 20000m, 2000m, 22000m,
                1, DBNull.Value, new DateTime(2024, 3, 15), "202403", 102, "仕切り", 10m, 2000m, DBNull.Value, 20000m, DBNull.Value, DBNull.Value }.Concat(company).ToArray());

            SeikyuSyoReport rep = new SeikyuSyoReport();
            rep.DataSource = dt;
            // The title set here prints as the first line of every page. The company name comes
            // from kaishaName in the data, since no SetCompanyName is called.
            rep.setReportTitle("請求書(控)");
            string[][] pages = Run(rep);

            Assert.Equal(2, pages.Length);
            Assert.All(pages, p => Assert.Equal("請求書(控)", p[0]));
            Assert.Equal(new[]
            {
                "100-0001\t東京都\t発行日\t2024/04/01",
                "1-1\t締日\t2024/03/31",
                "山田商店\t様\tテスト株式会社",
            }, pages[0].Skip(1).Take(3));
            // The breakdown prints bcprice, rprice, openingblance, saleprice, consumptiontax and
            // cprice, in that order.
            Assert.Contains("100,000\t100,000\t0\t50,000\t5,000\t55,000", pages[0]);
            // The sale line holds the date, checkNO, sname, saleamout 100, uriprice 500 and syosu,
            // which is a string printed as .50, then kingaku 50,050.
            Assert.Contains("2024/03/10\t101\t段ボール箱\t100\t500\t.50\t50,050", pages[0]);
            // In the receipt line every DBNull field is empty and only kingaku shows.
            Assert.Contains("2024/03/20\t\t* 御 入 金 [現金]\t\t\t\t100,000", pages[0]);
            Assert.Contains("振込先\t○○銀行", pages[0]);
            Assert.Contains("鈴木工業\t様\tテスト株式会社", pages[1]);
            Assert.Contains("0\t0\t0\t20,000\t2,000\t22,000", pages[1]);
            // No line on the second page may carry the first claim's name.
            Assert.DoesNotContain(pages[1], l => l.Contains("山田"));
        }

        [Fact]
        public void 空印刷の請求書は空の行だけの1枚で請求額の内訳を0で印刷する()
        {
            // 空印刷（btnKaraInsatu_Click）と同じく、文字列にした列の空の行を先頭に入れる
            DataTable dt = SeikyuTable();
            // A column's DataType can be changed only while it holds no data, so the types are
            // switched before the blank row is added.
            foreach (string c in new[] { "claimNO", "claimclientCD", "claimclientNo", "hakkoubi", "claimname" })
            {
                dt.Columns[c].DataType = typeof(string);
            }
            DataRow blank = dt.NewRow();
            foreach (string c in new[] { "claimNO", "claimclientCD", "claimclientNo", "hakkoubi", "claimname" })
            {
                blank[c] = string.Empty;
            }
            // The blank row goes first, and every column except these five stays DBNull.
            dt.Rows.InsertAt(blank, 0);

            SeikyuSyoReport rep = new SeikyuSyoReport();
            rep.DataSource = dt;
            rep.setReportTitle("請求書");
            // setGoukeiZero makes the six breakdown amounts print as 0, although their columns are
            // DBNull.
            rep.setGoukeiZero();
            string[] lines = Run(rep).Single();

            Assert.Equal("請求書", lines[0]);
            // The empty post and adr1 leave two empty fields before 発行日, and the empty hakkoubi
            // leaves a trailing one.
            Assert.Contains("\t\t発行日\t", lines);
            Assert.Contains("0\t0\t0\t0\t0\t0", lines);
        }

        [Fact]
        public void 請求一覧表は締日ごとに小計を出し最後に合計する()
        {
            DataTable dt = Table("clientNO,clientname,fbalance,ncash,nacheck,nTransfer,napromissor,ndiscount,noffset,nafee,ngoukei,usales,ureturn,udiscount,unetprofit,tax,nbalance,voucheramout,collectdate,divname,pdate");
            // Rows are grouped by pdate: the first row alone on the 15th, and the other two on the
            // 31st.
            dt.Rows.Add(1, "山田", 100000m, 100000m, 0m, 0m, 0m, 0m, 0m, 0m, 100000m, 52000m, 2000m, 0m, 50000m, 5000m, 55000m, 3, new DateTime(2024, 4, 30), "現金", new DateTime(2024, 3, 15));
            dt.Rows.Add(2, "鈴木", 0m, 0m, 0m, 10000m, 0m, 0m, 0m, 0m, 10000m, 20000m, 0m, 0m, 20000m, 2000m, 22000m, 1, new DateTime(2024, 5, 10), "振込", new DateTime(2024, 3, 31));
            dt.Rows.Add(3, "佐藤", 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 10000m, 0m, 0m, 10000m, 1000m, 11000m, 1, new DateTime(2024, 5, 10), "振込", new DateTime(2024, 3, 31));

            SeikyuItiranReport rep = new SeikyuItiranReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            Assert.Equal("請求一覧表\tテスト株式会社", lines[0]);
            // Skip(2) passes the title and the column headings. Each group opens with a 締日 line. A
            // detail row ends with voucheramout, collectdate and divname, but a subtotal stops at
            // voucheramout.
            Assert.Equal(new[]
            {
                "締日\t2024/03/15",
                "1\t山田\t100,000\t100,000\t0\t0\t0\t0\t0\t0\t100,000\t52,000\t2,000\t0\t50,000\t5,000\t55,000\t3\t2024/04/30\t現金",
                "小計\t100,000\t100,000\t0\t0\t0\t0\t0\t0\t100,000\t52,000\t2,000\t0\t50,000\t5,000\t55,000\t3",
                "締日\t2024/03/31",
            }, lines.Skip(2).Take(4));
            // Second group sums: nTransfer 10,000, usales 20,000 + 10,000 = 30,000, tax 3,000,
            // nbalance 33,000 and voucheramout 1 + 1 = 2.
            Assert.Equal("小計\t0\t0\t0\t10,000\t0\t0\t0\t0\t10,000\t30,000\t0\t0\t30,000\t3,000\t33,000\t2", lines[lines.Length - 2]);
            // The grand total adds all three rows, for example ngoukei 100,000 + 10,000 + 0 =
            // 110,000, nbalance 88,000 and voucheramout 3 + 1 + 1 = 5.
            Assert.Equal("合計\t100,000\t100,000\t0\t10,000\t0\t0\t0\t0\t110,000\t82,000\t2,000\t0\t80,000\t8,000\t88,000\t5", lines.Last());
        }

        [Fact]
        public void 領収書は1枚ずつ改ページし番号と宛名と金額と回収日を印刷する()
        {
            DataTable dt = Table("no,seikyuName,seikyuNo,unetprofit,tax,total,smonth,collectdate,companyName,adr1,adr2,tel,FAX");
            // unetprofit and tax are strings that are already formatted, and each \\ in these
            // literals is one backslash. total is a decimal that the test expects the report to
            // render as \110,000-.
            dt.Rows.Add("000121", "山田商店", 1, "\\100,000-", "\\10,000-", 110000m, new DateTime(2024, 3, 1), new DateTime(2024, 4, 30), "テスト株式会社", "〒100-0002東京都 ", "2-2", "03-9999", "03-9998");
            dt.Rows.Add("000122", "鈴木工業", 2, "\\5,000-", "\\500-", 5500m, new DateTime(2024, 3, 1), new DateTime(2024, 4, 10), "テスト株式会社", "〒100-0002東京都 ", "2-2", "03-9999", "03-9998");

            RyousyuSyoReport rep = new RyousyuSyoReport();
            // The data goes in through SetDataSource, not DataSource, and each row then gets its
            // own page.
            rep.SetDataSource(dt);
            string[][] pages = Run(rep);

            Assert.Equal(2, pages.Length);
            Assert.All(pages, p => Assert.Contains("回収日", p));
            // Starting from the number, the lines are: the number, seikyuNo with seikyuName, total
            // 110000m shown as \110,000-, the given unetprofit and tax strings, smonth as a 年月分
            // line, collectdate and companyName.
            Assert.Equal(new[] { "000121", "1\t山田商店", "\\110,000-", "\\100,000-\t\\10,000-", "2024年03月分", "2024/04/30", "テスト株式会社" },
                pages[0].SkipWhile(l => "000121" != l).Take(7));
            Assert.Contains("2\t鈴木工業", pages[1]);
            Assert.Contains("\\5,500-", pages[1]);
        }

        [Fact]
        public void 回収日を印刷しない領収書は見出しも日付も出ずデータなしの空印刷は枠だけの1枚になる()
        {
            DataTable dt = Table("no,seikyuName,seikyuNo,unetprofit,tax,total,smonth,collectdate,companyName,adr1,adr2,tel,FAX");
            dt.Rows.Add("000121", "山田商店", 1, "\\100,000-", "\\10,000-", 110000m, new DateTime(2024, 3, 1), new DateTime(2024, 4, 30), "テスト株式会社", "", "", "", "");
            RyousyuSyoReport rep = new RyousyuSyoReport();
            rep.SetDataSource(dt);
            // UndisplayedKaisyubi removes both the 回収日 label and the date, while smonth still
            // prints.
            rep.UndisplayedKaisyubi();
            string[] lines = Run(rep).Single();
            Assert.DoesNotContain("回収日", lines);
            Assert.DoesNotContain("2024/04/30", lines);
            Assert.Contains("2024年03月分", lines);

            RyousyuSyoReport kara = new RyousyuSyoReport();
            // A report that never received data still makes one page holding only its fixed
            // labels, exactly these seven lines in this order.
            string[] frame = Run(kara).Single();
            Assert.Equal(new[] { "領収書", "No.", "様", "金額", "税抜金額\t消費税", "但し\t上記正に領収いたしました", "回収日" }, frame);
        }

        [Fact]
        public void 売掛元帳は請求先ごとに改ページし期間と前月繰越と売上と入金と請求先の計を印刷する()
        {
            DataTable dt = Table("claimclientCD,clientNO,clientshortname,type,sdate,denpyoNO,detailsNO,denpyoNO_p,procdate,dealdiv,itemname,sunpo,saleamout,saleprice,saletotal,receiptPrice,fbalance,cutoffdate");
            // claimclientCD 11 and 12 give one page each. cutoffdate is a string, so 05 keeps its
            // leading zero in the 請求先 line.
            dt.Rows.Add(11, 1, "山田", "0", new DateTime(2024, 2, 29), DBNull.Value, 0, "", DBNull.Value, DBNull.Value, "＊＊＊　前月繰越　＊＊＊", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, 30000m, "30");
            // saleprice 500.5m prints as 500.5 and saletotal 50050m as 50,050, while sunpo and
            // dealdiv are not printed.
            dt.Rows.Add(11, 1, "山田", "1", new DateTime(2024, 3, 10), 101, 1, "101-1", "2024/03/10", "21", "段ボール箱", DBNull.Value, 100m, 500.5m, 50050m, DBNull.Value, DBNull.Value, "30");
            dt.Rows.Add(11, 1, "山田", "2", new DateTime(2024, 3, 20), 7, 1, "7-1", "2024/03/20", 1, "現金", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, 30000m, DBNull.Value, "30");
            dt.Rows.Add(12, 2, "鈴木", "1", new DateTime(2024, 4, 5), 102, 1, "102-1", "2024/04/05", "21", "仕切り", DBNull.Value, 10m, 2000m, 20000m, DBNull.Value, DBNull.Value, "05");

            UrikakeMototyoReport rep = new UrikakeMototyoReport();
            rep.SetDataSource(dt, new DateTime(2024, 3, 1), new DateTime(2024, 4, 1));
            rep.SetCompanyName("テスト株式会社");
            string[][] pages = Run(rep);

            Assert.Equal(2, pages.Length);
            // Page 1 in full: title, period from the passed dates, headings, the client line with
            // 締日, then the carry-over, sale and receipt rows. The last line is the total of sales
            // 50,050, receipts 30,000 and carry-over 30,000.
            Assert.Equal(new[]
            {
                "売掛元帳\tテスト株式会社",
                "2024/03 ～ 2024/04",
                "年月日\t伝票番号\t品名\t数量\t単価\t売上金額\t入金金額\t前月繰越",
                "請求先\t1\t山田\t締日\t30",
                "\t\t＊＊＊　前月繰越　＊＊＊\t\t\t\t\t30,000",
                "2024/03/10\t101-1\t段ボール箱\t100\t500.5\t50,050\t\t",
                "2024/03/20\t7-1\t現金\t\t\t\t30,000\t",
                "計\t50,050\t30,000\t30,000",
            }, pages[0]);
            Assert.Equal("請求先\t2\t鈴木\t締日\t05", pages[1][3]);
            // A client with no receipt or carry-over rows gets 0 in those sums.
            Assert.Equal("計\t20,000\t0\t0", pages[1].Last());
        }

        [Fact]
        public void 売掛残高一覧表は月ごとに小計を出し最後に合計する()
        {
            DataTable dt = Table("edate,clientNO,clientname,clientshortname,fbalance,unetprofit,tax,cash,nacheck,nTransfer,napromissor,ndiscount,noffset,nafee,nbalance,cutoffdate,ntotal,nsales,ureturn,udiscount");
            // The months become groups with subtotals on a single page rather than separate pages.
            dt.Rows.Add(new DateTime(2024, 3, 31), 1, "山田商店", "山田", 30000m, 50000m, 5000m, 30000m, 0m, 0m, 0m, 0m, 0m, 0m, 55000m, "30", 30000m, 52000m, 2000m, 0m);
            // nafee is DBNull here. The row shows an empty field for it, yet the subtotal shows 0
            // in that column.
            dt.Rows.Add(new DateTime(2024, 3, 31), 2, "鈴木工業", "鈴木", 0m, 20000m, 2000m, 0m, 0m, 0m, 0m, 0m, 0m, DBNull.Value, 22000m, "05", 0m, 20000m, 0m, 0m);
            dt.Rows.Add(new DateTime(2024, 4, 30), 1, "山田商店", "山田", 55000m, 0m, 0m, 55000m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, "30", 55000m, 0m, 0m, 0m);

            UrikakeZandakaItiranReport rep = new UrikakeZandakaItiranReport();
            rep.SetDataSource(dt);
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            // A row prints clientNO, clientshortname, cutoffdate, fbalance, nsales, ureturn,
            // udiscount, unetprofit and tax, then the seven payment columns, ntotal and nbalance.
            // The first subtotal has nsales 52,000 + 20,000 = 72,000 and nbalance 55,000 + 22,000
            // = 77,000, and the grand total fbalance is 30,000 + 0 + 55,000 = 85,000.
            Assert.Equal(new[]
            {
                "売掛残高一覧表\tテスト株式会社",
                "請番\t請求先\t締日\t前月残高\t売上\t返品\t値引\t純売上\t消費税\t現金\t小切手\t振込\t手形\t入金値引\t相殺\t手数料他\t入金計\t当月残高",
                "年月\t2024/03",
                "1\t山田\t30\t30,000\t52,000\t2,000\t0\t50,000\t5,000\t30,000\t0\t0\t0\t0\t0\t0\t30,000\t55,000",
                "2\t鈴木\t05\t0\t20,000\t0\t0\t20,000\t2,000\t0\t0\t0\t0\t0\t0\t\t0\t22,000",
                "小計\t30,000\t72,000\t2,000\t0\t70,000\t7,000\t30,000\t0\t0\t0\t0\t0\t0\t30,000\t77,000",
                "年月\t2024/04",
                "1\t山田\t30\t55,000\t0\t0\t0\t0\t0\t55,000\t0\t0\t0\t0\t0\t0\t55,000\t0",
                "小計\t55,000\t0\t0\t0\t0\t0\t55,000\t0\t0\t0\t0\t0\t0\t55,000\t0",
                "合計\t85,000\t72,000\t2,000\t0\t70,000\t7,000\t85,000\t0\t0\t0\t0\t0\t0\t85,000\t77,000",
            }, lines);
        }

        [Fact]
        public void 得意先別順位表は期間と売上の多い順の順位と合計を印刷する()
        {
            DataTable dt = Table("edate,clientCD,clientNo,clientname,unetprofit,enddate");
            // The rows come largest first, and the rank follows that order: 1 for 900,000 and 2
            // for 120,000. With no dates passed, the period line is built from edate and enddate
            // as months.
            dt.Rows.Add(new DateTime(2024, 1, 1), 12, 2, "鈴木", 900000m, new DateTime(2024, 3, 1));
            dt.Rows.Add(new DateTime(2024, 1, 1), 11, 1, "山田", 120000m, new DateTime(2024, 3, 1));

            UriageBunsekiJuniReport rep = new UriageBunsekiJuniReport();
            rep.SetDataSource(dt);
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            Assert.Equal(new[]
            {
                "得意先別順位表\tテスト株式会社",
                "2024/01 ～ 2024/03",
                "順位\t得番\t得意先\t売上金額",
                "1\t2\t鈴木\t900,000",
                "2\t1\t山田\t120,000",
                "合計\t1,020,000",
            }, lines);
        }

        [Fact]
        public void 得意先別年間実績表は開始月から12か月の見出しで前年と当年と前年比を3行に印刷する()
        {
            // UriageBunseki.SelectJiseki と同じく、月の列は decimal、比率のない月は DBNull
            DataTable dt = Table("clientCD,clientNo,clientname,clientshortname");
            // Builds z01 to z12, t01 to t12 and r01 to r12, then zsum, tsum and rsum. The printed
            // output puts z on the 前年 line, t on the 当年 line and r on the 前年比 line.
            foreach (string c in new[] { "z", "t", "r" }.SelectMany(p => Enumerable.Range(1, 12).Select(m => p + m.ToString("00"))).Concat(new[] { "zsum", "tsum", "rsum" }))
            {
                dt.Columns.Add(c, typeof(decimal));
            }
            DataRow yamada = dt.NewRow();
            yamada["clientNo"] = 1;
            yamada["clientshortname"] = "山田";
            DataRow total = dt.NewRow();
            total["clientshortname"] = "総合計";
            for (int m = 1; m <= 12; m++)
            {
                // Month m gets 10m prior and 12m current, so the sums are 10 × 78 = 780 and 12 ×
                // 78 = 936, and the ratio is 120 in every month.
                yamada["z" + m.ToString("00")] = m * 10m;
                yamada["t" + m.ToString("00")] = m * 12m;
                yamada["r" + m.ToString("00")] = 120m;
                total["z" + m.ToString("00")] = 0m;
                total["t" + m.ToString("00")] = m * 12m;
                // The total row's ratios, its rsum and its clientNo stay DBNull, and all of them
                // print as empty fields.
                total["r" + m.ToString("00")] = DBNull.Value;
            }
            yamada["zsum"] = 780m;
            yamada["tsum"] = 936m;
            yamada["rsum"] = 120m;
            total["zsum"] = 0m;
            total["tsum"] = 936m;
            dt.Rows.Add(yamada);
            dt.Rows.Add(total);

            UriageBunsekiJissekiReport rep = new UriageBunsekiJissekiReport();
            // With an April start, column 01 prints under 4月 and column 12 under 3月. The headings
            // follow the start month, while the data keeps its column order.
            rep.SetDataSource(dt, new DateTime(2024, 4, 1), new DateTime(2025, 3, 1));
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            // Values print as stored, so 10m prints as 10. Each client takes three lines, and only
            // the first carries the number and name. Ratios print with one decimal place.
            Assert.Equal(new[]
            {
                "得意先別年間実績表\tテスト株式会社",
                "2024/04 ～ 2025/03",
                "得番\t得意先（単位：千円）\t4月\t5月\t6月\t7月\t8月\t9月\t10月\t11月\t12月\t1月\t2月\t3月\t合計",
                "1\t山田\t前年\t10\t20\t30\t40\t50\t60\t70\t80\t90\t100\t110\t120\t780",
                "当年\t12\t24\t36\t48\t60\t72\t84\t96\t108\t120\t132\t144\t936",
                "前年比\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0\t120.0",
                "\t総合計\t前年\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0",
                "当年\t12\t24\t36\t48\t60\t72\t84\t96\t108\t120\t132\t144\t936",
                "前年比\t\t\t\t\t\t\t\t\t\t\t\t\t",
            }, lines);
        }

        [Fact]
        public void 回収予定表は回収方法ごとに小計を出し回収日の範囲と回収済を含むかどうかを印刷する()
        {
            DataTable dt = Table("collectdiv,collectDivName,clientNO,clientname,pdate,collectdate,unetprofit,tax,total,receiptdate,price,zan");
            // Rows are grouped by collectdiv: the first two rows under 現金 and the third under 振込.
            dt.Rows.Add(1, "現金", 1, "山田", new DateTime(2024, 3, 31), new DateTime(2024, 4, 30), 50000m, 5000m, 55000m, new DateTime(2024, 4, 20), 30000m, 25000m);
            dt.Rows.Add(1, "現金", 2, "鈴木", new DateTime(2024, 3, 31), new DateTime(2024, 4, 30), 20000m, 2000m, 22000m, DBNull.Value, 0m, 22000m);
            dt.Rows.Add(3, "振込", 3, "佐藤", new DateTime(2024, 3, 20), new DateTime(2024, 4, 25), 10000m, 1000m, 11000m, DBNull.Value, 0m, 11000m);

            KaisyuYoteiReport rep = new KaisyuYoteiReport();
            // 回収日（終了）が未入力の画面は DateTime.MinValue を渡す
            rep.SetDataSource(dt, new DateTime(2024, 4, 1), DateTime.MinValue, true);
            rep.SetCompanyName("テスト株式会社");
            string[] lines = Run(rep).Single();

            // Subtotals sum unetprofit, tax, total, price and zan. For the first group that is
            // 70,000, 7,000, 77,000, 30,000 and 25,000 + 22,000 = 47,000. The grand total adds the
            // third row, giving zan 58,000.
            Assert.Equal(new[]
            {
                "回収予定表\tテスト株式会社",
                "回収日 2024/04/01 ～ （回収済を含む）",
                "得番\t得意先\t請求日\t回収予定日\t売上額\t消費税\t請求額\t入金日\t入金額\t残高",
                "回収方法\t現金",
                "1\t山田\t2024/03/31\t2024/04/30\t50,000\t5,000\t55,000\t2024/04/20\t30,000\t25,000",
                "2\t鈴木\t2024/03/31\t2024/04/30\t20,000\t2,000\t22,000\t\t0\t22,000",
                "小計\t70,000\t7,000\t77,000\t30,000\t47,000",
                "回収方法\t振込",
                "3\t佐藤\t2024/03/20\t2024/04/25\t10,000\t1,000\t11,000\t\t0\t11,000",
                "小計\t10,000\t1,000\t11,000\t0\t11,000",
                "合計\t80,000\t8,000\t88,000\t30,000\t58,000",
            }, lines);

            KaisyuYoteiReport mikaisyu = new KaisyuYoteiReport();
            mikaisyu.SetDataSource(dt, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), false);
            // With a real end date and false, the line shows both dates and no suffix.
            Assert.Equal("回収日 2024/04/01 ～ 2024/04/30", Run(mikaisyu).Single()[1]);
        }

        [Fact]
        public void 締日の初期値は処理日以前で直近の5日刻みの締日で5日より前は月末締めの30になる()
        {
            // The result is the latest day in steps of 5, up to 25, that is not after the date. It
            // is 30 when the date falls before the 5th, on the 30th or later, or on the month's
            // last day. For example, the 4th gives 30, the 14th gives 10 and the 29th of a 31-day
            // month gives 25.
            Assert.Equal(30, ICCommons.Last5or10Day(new DateTime(2024, 3, 4)));
            Assert.Equal(5, ICCommons.Last5or10Day(new DateTime(2024, 3, 5)));
            Assert.Equal(10, ICCommons.Last5or10Day(new DateTime(2024, 3, 14)));
            Assert.Equal(25, ICCommons.Last5or10Day(new DateTime(2024, 3, 29)));
            Assert.Equal(30, ICCommons.Last5or10Day(new DateTime(2024, 3, 30)));
            Assert.Equal(30, ICCommons.Last5or10Day(new DateTime(2024, 3, 31)));
            // 2月の末日も月末締め
            Assert.Equal(30, ICCommons.Last5or10Day(new DateTime(2024, 2, 29)));
            Assert.Equal(30, ICCommons.Last5or10Day(new DateTime(2023, 2, 28)));
            // In a leap year the 28th of February is not the month's end, so it falls back to 25.
            Assert.Equal(25, ICCommons.Last5or10Day(new DateTime(2024, 2, 28)));
        }

        [Fact]
        public void 月末締めの日はその月の末日でうるう年の2月は29日になる()
        {
            // 回収検索（KaisyuKensaku.CalGetsumatsu）は締日・回収日の30をこの日に置き換える
            Assert.Equal(new DateTime(2024, 2, 29), (DateTime)ICCommons.CalGetsumatsu(2024, 2));
            // The result is the last day of the given month: the 29th for a leap-year February and
            // the 28th otherwise.
            Assert.Equal(new DateTime(2023, 2, 28), (DateTime)ICCommons.CalGetsumatsu(2023, 2));
            Assert.Equal(new DateTime(2024, 4, 30), (DateTime)ICCommons.CalGetsumatsu(2024, 4));
            Assert.Equal(new DateTime(2024, 12, 31), (DateTime)ICCommons.CalGetsumatsu(2024, 12));
        }
    }
}
