/*
 * xUnit tests for the sales-management reports and the box design calculation. Each report test
 * builds a small DataTable with the helper, attaches it through DataSource or SetDataSource, calls
 * Run(false) and checks the tab-separated text lines in Document. The calculation tests pass a
 * calculation-master row, built with one free maximum-width value, into Juchu_SekkeiCalc and check
 * each derived dimension against hand-traced numbers.
 */
using System;
using System.Data;
using System.Linq;
using Smart.Pages.HanbaiKanri;
using Smart.Reports;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// 販売管理（帳票と設計計算）
    /// </summary>
    public class HanbaiKanriTests
    {
        /// <summary>
        /// Builds an empty table whose columns follow the given name and type pairs in order, so
        /// each Rows.Add call below must list its values in that same order.
        /// </summary>
        private static DataTable Table(params (string name, Type type)[] columns)
        {
            DataTable dt = new DataTable();
            foreach (var c in columns)
            {
                dt.Columns.Add(c.name, c.type);
            }
            return dt;
        }

        [Fact]
        public void 受注一覧表は集計条件ごとに受注数と金額の小計を出し最後に合計を出す()
        {
            // JuchuKensaku.Select の列（抜粋）。集計条件は得意先番号
            DataTable dt = Table(("deliverydate", typeof(DateTime)), ("orderdate", typeof(DateTime)), ("clientNO", typeof(int)),
                ("clientshortname", typeof(string)), ("itemNO", typeof(int)), ("itemname", typeof(string)), ("orderNO", typeof(int)),
                ("orderamout", typeof(int)), ("price", typeof(decimal)), ("kingaku", typeof(decimal)), ("materialname", typeof(string)),
                ("sunpo_lwh", typeof(string)), ("saledate", typeof(DateTime)), ("groupby_key", typeof(int)));
            // The size text keeps its leading spaces, and saledate is DBNull, so this row ends
            // with an empty sale-date field.
            dt.Rows.Add(new DateTime(2024, 4, 10), new DateTime(2024, 4, 1), 1, "山田", 11, "A式箱", 101, 1000, 12.5m, 12500m, "K5", " 300 X  200 X  150", DBNull.Value, 1);
            // A null delivery date still has to count toward the subtotal of client 1.
            dt.Rows.Add(DBNull.Value, new DateTime(2024, 4, 2), 1, "山田", 12, "仕切", 102, 500, 3m, 1500m, "K5", "", DBNull.Value, 1);
            dt.Rows.Add(new DateTime(2024, 4, 20), new DateTime(2024, 4, 3), 2, "鈴木", 11, "A式箱", 103, 200, 15m, 3000m, "C5", "", new DateTime(2024, 4, 25), 2);

            // DataSource and the company name are set before Run, and the first line checked
            // carries both the title and the company name.
            JuchuReport rep = new JuchuReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("受注一覧表\tテスト株式会社", lines[0]);
            // The expected text shows the formats: dates as yyyy/MM/dd, counts and amounts with
            // thousands separators, and the unit price with two decimals (12.5 becomes 12.50).
            Assert.StartsWith("2024/04/10\t2024/04/01\t1\t山田\t11\tA式箱\t101\t1,000\t12.50\t12,500\tK5", lines.Single(l => l.Contains("\t101\t")));
            // Only order 103 has a sale date, and it is printed as the last field.
            Assert.EndsWith("\t2024/04/25", lines.Single(l => l.Contains("\t103\t")));
            // Client 1 gives 1000 + 500 = 1,500 pieces and 12500 + 1500 = 14,000. Client 2 gives
            // 200 and 3,000. The grand total is 1,700 and 17,000. The subtotals appear in group
            // order before the total.
            Assert.Equal(new[] { "小計\t1,500\t14,000", "小計\t200\t3,000", "合計\t1,700\t17,000" },
                lines.Where(l => l.StartsWith("小計") || l.StartsWith("合計")).ToArray());
        }

        [Fact]
        public void 売上一覧表は集計条件ごとに売上数と金額の小計を出し最後に合計を出す()
        {
            // UriageKensaku.Select の列（抜粋）。集計条件は商品番号
            DataTable dt = Table(("clientNO", typeof(int)), ("clientshortname", typeof(string)), ("itemNO", typeof(int)),
                ("itemname", typeof(string)), ("saledate", typeof(DateTime)), ("saleNO", typeof(int)), ("saleamout", typeof(int)),
                ("saleprice", typeof(decimal)), ("saletotal", typeof(decimal)), ("orderNO", typeof(int)), ("deliverydate", typeof(DateTime)),
                ("materialname", typeof(string)), ("sunpo_lwh", typeof(string)), ("denpyoubiko", typeof(string)), ("groupby_key", typeof(int)));
            dt.Rows.Add(1, "山田", 11, "A式箱", new DateTime(2024, 5, 1), 501, 100, 12.5m, 1250m, 101, new DateTime(2024, 4, 30), "K5", "", "至急", 11);
            // DBNull order number and delivery date stand for a sale entered without an order.
            dt.Rows.Add(2, "鈴木", 11, "A式箱", new DateTime(2024, 5, 2), 502, 300, 10m, 3000m, DBNull.Value, DBNull.Value, "", "", "", 11);
            dt.Rows.Add(1, "山田", 12, "仕切", new DateTime(2024, 5, 3), 503, 50, 2m, 100m, DBNull.Value, DBNull.Value, "", "", "", 12);

            UriageReport rep = new UriageReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("売上一覧表\tテスト株式会社", lines[0]);
            // The exact match shows that the empty size prints as an empty field between K5 and
            // the remark 至急.
            Assert.Equal("1\t山田\t11\tA式箱\t2024/05/01\t501\t100\t12.50\t1,250\t101\t2024/04/30\tK5\t\t至急", lines.Single(l => l.Contains("\t501\t")));
            // Item 11 gives 100 + 300 = 400 and 1250 + 3000 = 4,250. Item 12 gives 50 and 100. The
            // total is 450 and 4,350.
            Assert.Equal(new[] { "小計\t400\t4,250", "小計\t50\t100", "合計\t450\t4,350" },
                lines.Where(l => l.StartsWith("小計") || l.StartsWith("合計")).ToArray());
        }

        [Fact]
        public void 納品書は伝票ごとに改ページし明細と合計を印刷しデータが無ければ見出しだけの用紙になる()
        {
            // UriageNyuryoku・DenpyoHakkou の Src_Nouhin の列（抜粋）。1行が伝票1枚
            DataTable dt = Table(("saleNo", typeof(int)), ("saledate", typeof(DateTime)), ("clientname", typeof(string)),
                ("kaishaName", typeof(string)), ("item1", typeof(string)), ("itemno1", typeof(int)), ("suryo1", typeof(int)),
                ("price1", typeof(decimal)), ("syosu1", typeof(string)), ("total1", typeof(decimal)), ("item2", typeof(string)),
                ("suryo2", typeof(int)), ("total2", typeof(decimal)), ("sum", typeof(decimal)), ("zentaibiko", typeof(string)));
            dt.Rows.Add(501, new DateTime(2024, 5, 1), "山田商店", "テスト株式会社", "A式箱", 11, 1000, 12m, ".50", 12500m, "仕切", 10, 30m, 12530m, "至急");
            // Null values become DBNull, so the second detail line of this slip must be left out.
            dt.Rows.Add(502, new DateTime(2024, 5, 2), "鈴木工業", "テスト株式会社", "A式箱", 11, 2000, 10m, null, 20000m, null, null, null, 20000m, "");

            NohinsyoReport rep = new NohinsyoReport();
            rep.DataSource = dt;
            rep.Run(false);

            // One page per row, because each row is one slip.
            Assert.Equal(2, rep.Document.Pages.Count);
            string[] page1 = rep.Document.Pages[0].Lines.ToArray();
            Assert.Equal("納品書", page1[0]);
            Assert.Contains("伝票No\t501\t日付\t2024/05/01", page1);
            Assert.Contains("山田商店\t様\tテスト株式会社", page1);
            // The price prints as 12 with no decimals, and its fraction text .50 has its own
            // column. Material and size are empty because the table has no such columns.
            Assert.Contains("11\tA式箱\t\t\t1,000\t12\t.50\t12,500\t", page1);
            // The second item has no item-number column, so its line starts with an empty field.
            Assert.Contains("\t仕切\t\t\t10\t\t\t30\t", page1);
            Assert.Contains("合計\t12,530", page1);
            Assert.Contains("伝票No\t502\t日付\t2024/05/02", rep.Document.Pages[1].Lines);
            Assert.Contains("合計\t20,000", rep.Document.Pages[1].Lines);

            // A report run with no DataSource still prints its title and the header line, and
            // nothing else.
            NohinsyoReport blank = new NohinsyoReport();
            blank.Run(false);
            Assert.Equal(new[] { "納品書", "品番\t品名\t材質\t寸法\t数量\t単価\t\t金額\t備考" }, blank.Document.Lines.ToArray());
        }

        /// <summary>
        /// JuchuNyuryoku.SelectTOrderAndFile の列（抜粋）と展開図の寸法
        /// </summary>
        private static DataTable OrderTable()
        {
            // Only c01 and cx02 carry layout dimensions, so every other layout value prints empty.
            DataTable dt = Table(("orderNO", typeof(int)), ("orderdate", typeof(DateTime)), ("deliverydate", typeof(DateTime)),
                ("clientNO", typeof(int)), ("clientname", typeof(string)), ("itemNO", typeof(int)), ("itemname", typeof(string)),
                ("materialname", typeof(string)), ("length", typeof(int)), ("width", typeof(int)), ("height", typeof(int)),
                ("orderamout", typeof(int)), ("c01", typeof(string)), ("cx02", typeof(string)));
            dt.Rows.Add(101, new DateTime(2024, 4, 1), new DateTime(2024, 4, 10), 1, "山田商店", 11, "A式箱", "K5", 300, 200, 150, 1000, "303", "259");
            // A duplicate of the row above, so reports that print once per row produce two copies.
            dt.Rows.Add(101, new DateTime(2024, 4, 1), new DateTime(2024, 4, 10), 1, "山田商店", 11, "A式箱", "K5", 300, 200, 150, 1000, "303", "259");
            return dt;
        }

        [Fact]
        public void 製造仕様書は受注の内容と会社名を印刷し展開図は指定で隠せる()
        {
            SeizosasizusyoReport rep = new SeizosasizusyoReport();
            rep.SetDataSource(OrderTable());
            rep.SetCompanyName("テスト株式会社");
            // With true the layout section is printed.
            rep.BisibleTenkaizu(true);
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("製造仕様書\tテスト株式会社", lines[0]);
            Assert.Contains("受注番号\t101\t受注日\t2024/04/01\t納期\t2024/04/10", lines);
            Assert.Contains("得意先\t1\t山田商店", lines);
            // Only 面1 is filled, from c01 = 303.
            Assert.Contains("面1\t303\t面2\t\t面3\t\t面4\t\tのりしろ\t", lines);
            // The 高さ+下フラップ value comes from cx02 = 259.
            Assert.Contains("面1+2+のりしろ\t\t高さ+下フラップ\t259", lines);

            // The same instance is run again with the flag cleared. The layout lines must
            // disappear while the order header remains.
            rep.BisibleTenkaizu(false);
            rep.Run(false);
            Assert.DoesNotContain(rep.Document.Lines, l => l.Contains("展開図") || l.Contains("面1"));
            Assert.Contains("受注番号\t101\t受注日\t2024/04/01\t納期\t2024/04/10", rep.Document.Lines);
        }

        [Fact]
        public void 看板は受注ごとに得意先商品数量寸法を印刷する()
        {
            KanbanReport rep = new KanbanReport();
            rep.SetDataSource(OrderTable());
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("看板", lines[0]);
            // Two rows give two customer lines.
            Assert.Equal(2, lines.Count(l => l == "得意先\t山田商店"));
            Assert.Contains("納期\t2024/04/10", lines);
            Assert.Contains("数量\t1,000", lines);
            // The size line comes from length, width and height, separated by X.
            Assert.Contains("寸法\t300\tX\t200\tX\t150", lines);
        }

        /// <summary>
        /// 計算マスタ（m_clac）の行
        /// </summary>
        private static DataRow Calc(decimal valM)
        {
            DataTable dt = new DataTable();
            // Column order matters: the values on the Rows.Add line below map to these names by
            // position.
            string[] names = { "valA", "valB", "valC", "valD", "valE", "valF", "valG", "valH", "valI", "valJ", "valL", "valM", "valO" };
            foreach (string n in names)
            {
                dt.Columns.Add(n, typeof(decimal));
            }
            // Returns the added row. Every master value is fixed except valM, which the tests use
            // as the maximum width.
            return dt.Rows.Add(3m, 3m, 3m, 3m, 0m, 6m, 5m, 30m, 10m, 20m, 2500m, valM, 10m);
        }

        [Fact]
        public void 内寸法は各面に加算しシート巾は計算マスタの単位に切り上げる()
        {
            // Mode 0 is inner dimensions. Each face is length or width + 3 (valA–valD), so 300
            // gives 303 and 200 gives 203.
            Juchu_SekkeiCalc.SekkeiSunpo r = Juchu_SekkeiCalc.CalcSheetCal(Calc(0), 0, 300, 200, 150);

            Assert.Equal(new[] { 303, 203, 303, 203 }, new[] { r.c01_men1, r.c02_men2, r.c03_men3, r.c04_men4 });
            // フラップは (巾 + valG) / 2 = 102.5 を四捨五入
            Assert.Equal(103, r.c06_ueFlap);
            Assert.Equal(103, r.c08_sitaFlap);
            // The expected 156 is the height 150 + 6, the same as valF.
            Assert.Equal(156, r.c07_takasa);
            // 303 + 203 + 303 + 203 = 1012, plus 30 (valH) = 1042. The centre value 521 is half of
            // that.
            Assert.Equal(1042, r.c12_nagareMenGokei);
            Assert.Equal(521, r.c05_nagareMenChushin);
            // Flap + height + flap: 103 + 156 + 103 = 362.
            Assert.Equal(362, r.c13_habaMenGokei);
            // 1042 + 10 (valI) = 1052.
            Assert.Equal(1052, r.kodachiSheetSunpoNagare);
            // 362 + valJ 20 = 382 を valO 10 の倍数に切り上げ。最大巾 0 なので丁取りは 1
            Assert.Equal(390, r.kodachiSheetSunpoHaba);
            Assert.Equal(1, r.chodori);
            // The expected value equals valL, 2500.
            Assert.Equal(2500, r.nagareSaidai);
        }

        [Fact]
        public void 丁取りは最大巾に収まる数までにする()
        {
            // 1丁 390、2丁 744 → 750、3丁 1106 → 1110。最大巾 1000 に収まるのは 2丁まで
            Juchu_SekkeiCalc.SekkeiSunpo r = Juchu_SekkeiCalc.CalcSheetCal(Calc(1000), 0, 300, 200, 150);

            // With a maximum width of 1000, three pieces (1110) are too wide, so two pieces are
            // kept with a width of 750.
            Assert.Equal(2, r.chodori);
            Assert.Equal(750, r.kodachiSheetSunpoHaba);
        }

        [Fact]
        public void 外寸法は長さと巾をそのまま使い面4だけに加算しフラップはvalEで計算する()
        {
            // Mode 1 is outer dimensions. Length and width are used unchanged, and only face 4
            // gets +3 (201 to 204).
            Juchu_SekkeiCalc.SekkeiSunpo r = Juchu_SekkeiCalc.CalcSheetCal(Calc(0), 1, 300, 201, 150);

            Assert.Equal(new[] { 300, 201, 300, 204 }, new[] { r.c01_men1, r.c02_men2, r.c03_men3, r.c04_men4 });
            // (201 + valE 0) / 2 = 100.5 は 101
            Assert.Equal(101, r.c06_ueFlap);
            // The same sum as in mode 0: faces + valH 30 + valI 10.
            Assert.Equal(300 + 201 + 300 + 204 + 30 + 10, r.kodachiSheetSunpoNagare);
        }

        [Fact]
        public void シートの平米はミリの巾と流れの面積に枚数を掛ける()
        {
            // The width and flow lengths are in millimetres. 1000 × 2000 mm = 2 m², and 3 sheets
            // give 6.
            Assert.Equal(6m, Juchu_SekkeiCalc.CalcSheetM2(1000, 2000, 3));
            // 390 × 1052 = 410,280 mm² = 0.41028 m², and 10 sheets give 4.1028.
            Assert.Equal(4.1028m, Juchu_SekkeiCalc.CalcSheetM2(390, 1052, 10));
            // A sheet count of zero gives zero area.
            Assert.Equal(0m, Juchu_SekkeiCalc.CalcSheetM2(390, 1052, 0));
        }
    }
}
