/*
 * Builds the payment list. AddColumns lays out eleven columns and the group header breaks on
 * groupby_key. price is then summed twice: per group in the group footer, and over all rows in the
 * report footer. Callers assign DataSource and call SetCompanyName before the report runs.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 出金一覧表（集計条件キーごとに小計、最後に合計）
    /// </summary>
    public class SyukkinReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public SyukkinReport()
        {
            _companyName = AReportCommon.AddTitle(this, "出金一覧表");
            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("仕番", "supplierNO", 0.5f, ""),
                ("仕入先", "supplierName", 1.5f, ""),
                ("取引区分", "deal", 0.9f, ""),
                ("出金日", "paydate", 0.8f, "yyyy/MM/dd"),
                ("出金金額", "price", 0.9f, "#,##0"),
                ("出金番号", "paymentNO", 0.6f, ""),
                ("明細", "detailsNO", 0.4f, ""),
                ("銀行ｺｰﾄﾞ", "bankcd", 0.7f, ""),
                ("手形番号", "billno", 0.8f, ""),
                ("満期日", "duedate", 0.8f, "yyyy/MM/dd"),
                ("備考", "biko", 1.5f, ""),
            };
            // price uses #,##0, so 1234567 prints as 1,234,567.
            AReportCommon.AddColumns(this, columns);

            // 出金金額の列の位置に小計と合計を置く
            AReportCommon.GetSection<GroupHeader>(this).DataField = "groupby_key";
            // The subtotal restarts each time groupby_key, set just above, differs from the
            // previous row, so rows must be sorted by that key; otherwise one key yields several
            // subtotals.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, "price");
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, "price");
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
