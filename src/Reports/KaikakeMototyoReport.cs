/*
 * Lays out an accounts-payable ledger report in code and gives callers two setters for its data
 * and page text. The constructor puts a title and an empty period label in the page header, adds a
 * group header keyed on supplierNO that starts a new page, adds the detail columns, and adds a
 * group footer with subtotals for three amount fields. SetDataSource binds the table and writes
 * the period, and SetCompanyName fills the TextBox that AddTitle returned. A group breaks whenever
 * supplierNO changes between consecutive rows, so the table should arrive ordered by supplier.
 */
using System;
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 買掛元帳（仕入先ごとに改ページし、前月繰越・仕入・出金を並べて計を出す）
    /// </summary>
    public class KaikakeMototyoReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 対象期間
        /// </summary>
        private readonly Label _period;

        public KaikakeMototyoReport()
        {
            _companyName = AReportCommon.AddTitle(this, "買掛元帳");
            // The label starts empty and sits one LineHeight below the top of the page header,
            // under the title row, and SetDataSource fills it.
            _period = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), string.Empty, 0, AReportCommon.LineHeight, 3);

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            header.DataField = "supplierNO";
            // NewPage.Before puts each supplier on a fresh page, so the footer subtotal always
            // ends that supplier's page run.
            header.NewPage = NewPage.Before;
            AReportCommon.AddLabel(header, "仕入先", 0, 0, 0.6f);
            AReportCommon.AddField(this, header, "supplierNO", 0.6f, 0, 0.6f, "");
            AReportCommon.AddField(this, header, "suppliername", 1.2f, 0, 3, "");

            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("日付", "procdate", 0.9f, "yyyy/MM/dd"),
                ("伝票番号", "denpyoNO_p", 0.9f, ""),
                ("取引", "dealdiv", 0.4f, ""),
                ("品名", "itemname", 2.5f, ""),
                ("数量", "buyamount", 0.7f, "#,##0.##"),
                ("単価", "buyprice", 0.8f, "#,##0.##"),
                ("仕入金額", "buytotal", 1.0f, "#,##0"),
                ("出金金額", "payprice", 1.0f, "#,##0"),
                ("前月繰越", "fbalance", 1.0f, "#,##0"),
            };
            AReportCommon.AddColumns(this, columns);

            // 金額の列ごとに仕入先の計を置く
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "計", SummaryType.SubTotal, "buytotal", "payprice", "fbalance");
        }

        /// <summary>
        /// データと対象期間（年月）を設定する
        /// </summary>
        public void SetDataSource(DataTable dt, DateTime from, DateTime to)
        {
            DataSource = dt;
            // Only year and month are printed, so any day in the from or to date is dropped, and a
            // range inside one month shows the same yyyy/MM on both sides.
            _period.Text = string.Format("{0:yyyy/MM} ～ {1:yyyy/MM}", from, to);
        }

        /// <summary>
        /// 会社名を設定する
        /// </summary>
        public void SetCompanyName(string name)
        {
            _companyName.Text = name;
        }
    }
}
