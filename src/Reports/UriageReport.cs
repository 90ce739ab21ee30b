/*
 * Lays out the sales list in fourteen columns grouped by groupby_key. Quantity (saleamout) and
 * amount (saletotal) are subtotalled in the group footer and totalled in the report footer; unit
 * price is not summed. Callers assign DataSource and call SetCompanyName before the report runs.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 売上一覧表（集計条件ごとに売上数・金額の小計、最後に合計）
    /// </summary>
    public class UriageReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public UriageReport()
        {
            _companyName = AReportCommon.AddTitle(this, "売上一覧表");
            GroupHeader group = AReportCommon.GetSection<GroupHeader>(this);
            // A group closes whenever this key differs from the previous row, so rows with the
            // same key must be adjacent, or they split into several subtotals.
            group.DataField = "groupby_key";
            // saleprice keeps two decimals, so 12.5 prints as 12.50.
            AReportCommon.AddColumns(this,
                ("得番", "clientNO", 0.5f, ""),
                ("得意先", "clientshortname", 1.0f, ""),
                ("商番", "itemNO", 0.5f, ""),
                ("商品", "itemname", 1.2f, ""),
                ("売上日", "saledate", 0.8f, "yyyy/MM/dd"),
                ("伝票番号", "saleNO", 0.6f, ""),
                ("売上数", "saleamout", 0.6f, "#,##0"),
                ("売上単価", "saleprice", 0.7f, "#,##0.00"),
                ("金額", "saletotal", 0.8f, "#,##0"),
                ("受注番号", "orderNO", 0.6f, ""),
                ("納期", "deliverydate", 0.8f, "yyyy/MM/dd"),
                ("材質", "materialname", 0.7f, ""),
                ("寸法（長X巾X深）", "sunpo_lwh", 1.1f, ""),
                ("伝票備考", "denpyoubiko", 0.8f, ""));
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, "saleamout", "saletotal");
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, "saleamout", "saletotal");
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
