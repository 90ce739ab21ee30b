/*
 * Tests the supplier and material master list reports by feeding them tables shaped like the
 * search screens' lists and looking for whole tab-separated lines in the document. It also checks
 * that the division ID enum and the common division type constants give the same numbers.
 */
using System;
using System.Data;
using System.Linq;
using Smart.NorlaRo;
using Smart.Reports;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// マスタ
    /// </summary>
    public class MasterTests
    {
        /// <summary>
        /// 検索画面の一覧（make_list）と同じ列の表。日付の列は作成日時・更新日時。
        /// </summary>
        private static DataTable Table(string columns)
        {
            DataTable dt = new DataTable();
            foreach (string c in columns.Split(','))
            {
                // Only names ending in date get DateTime, so cdate and udate hold full timestamps
                // whose time part the report has to drop; every other column takes any value.
                dt.Columns.Add(c, c.EndsWith("date") ? typeof(DateTime) : typeof(object));
            }
            return dt;
        }

        [Fact]
        public void 仕入先マスタ一覧表は会社名と各仕入先の行を印刷する()
        {
            DataTable dt = Table("supplierNO,suppliername,suppliershortname,kanasuppliername,biko,tel,FAX,post,adr1,adr2,bukadiv,consumptiontaxdiv,taxcalcrounddiv,taxcalcdiv,cdate,udate,supplierCD,adr_all");
            dt.Rows.Add(1, "山田資材", "山田", "ﾔﾏﾀﾞ", "月末", "03-1111", "03-1112", "100-0001", "東京都", "1-1", "段ボール", "外税", "切捨て", "税抜",
                new DateTime(2024, 3, 5, 10, 20, 0), new DateTime(2024, 4, 1, 9, 0, 0), 11, "東京都 1-1");
            dt.Rows.Add(2, "鈴木紙業", "鈴木", "ｽｽﾞｷ", DBNull.Value, "06-2222", DBNull.Value, DBNull.Value, "大阪府", DBNull.Value, DBNull.Value, "内税", "四捨五入", "税込",
                new DateTime(2024, 5, 6), new DateTime(2024, 5, 7), 12, "大阪府 ");

            SiiresakiMasterReport rep = new SiiresakiMasterReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("仕入先マスタ一覧表\tテスト株式会社", lines[0]);
            // Contains needs an exact whole line. The printed order differs from the table's:
            // adr_all stands in for adr1 and adr2, biko moves after taxcalcdiv, post and
            // supplierCD are not printed, and a 10:20 timestamp prints as its date only.
            Assert.Contains("1\t山田資材\t山田\tﾔﾏﾀﾞ\t03-1111\t03-1112\t東京都 1-1\t段ボール\t外税\t切捨て\t税抜\t月末\t2024/03/05\t2024/04/01", lines);
            // The DBNull FAX, bukadiv and biko give empty fields, and adr_all keeps its trailing
            // space.
            Assert.Contains("2\t鈴木紙業\t鈴木\tｽｽﾞｷ\t06-2222\t\t大阪府 \t\t内税\t四捨五入\t税込\t\t2024/05/06\t2024/05/07", lines);
        }

        [Fact]
        public void 材質マスタ一覧表は会社名と各材質の行を印刷する()
        {
            DataTable dt = Table("materialNO,materialname,materialdiv,materialdivname,cdate,udate,materialCD");
            dt.Rows.Add(1, "K5", 1, "Aフルート", new DateTime(2024, 3, 5, 10, 20, 0), new DateTime(2024, 4, 1), 7);
            dt.Rows.Add(2, "C5", DBNull.Value, DBNull.Value, new DateTime(2024, 5, 6), new DateTime(2024, 5, 7), 8);

            ZaishitsuMasterReport rep = new ZaishitsuMasterReport();
            rep.DataSource = dt;
            rep.SetCompanyName("テスト株式会社");
            rep.Run(false);

            string[] lines = rep.Document.Lines.ToArray();
            Assert.Equal("材質マスタ一覧表\tテスト株式会社", lines[0]);
            Assert.Contains("1\tK5\t1\tAフルート\t2024/03/05\t2024/04/01", lines);
            // The DBNull materialdiv and materialdivname leave two empty fields in a row.
            Assert.Contains("2\tC5\t\t\t2024/05/06\t2024/05/07", lines);
        }

        [Fact]
        public void 区分NOは区分マスタの分類の番号で両方の呼び方が一致する()
        {
            // const_DivID values cast to int must give these seven numbers in this order. The
            // asserts after it tie three of them to ICCommonDivType constants and check that
            // 部門区分パターン1 is 19.
            Assert.Equal(new[] { 1, 2, 3, 10, 12, 13, 14 }, new[] {
                const_DivID.DIV_SHOHIZEI, const_DivID.DIV_ZEIGAKU_KEISAN, const_DivID.DIV_SHOHIZEI_HASU_SHORI,
                const_DivID.DIV_SEIKYUU_SHO_HAKKO, const_DivID.DIV_KAISHU, const_DivID.DIV_KAISHU_SITE,
                const_DivID.DIV_RYOSHU_SHO_HAKKO }.Select(d => (int)d));
            Assert.Equal((int)const_DivID.DIV_SHOHIZEI, ICCommonDivType.消費税区分);
            Assert.Equal((int)const_DivID.DIV_ZEIGAKU_KEISAN, ICCommonDivType.税額計算区分);
            Assert.Equal((int)const_DivID.DIV_SHOHIZEI_HASU_SHORI, ICCommonDivType.税端数処理区分__税金_);
            Assert.Equal(19, ICCommonDivType.部門区分パターン1);
        }
    }
}
