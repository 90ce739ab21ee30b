/*
 * Lays out an order list report in code. The constructor adds a title, groups rows on the
 * groupby_key field and defines thirteen columns, each given as header, data field, width and
 * format string. It then puts subtotals of order quantity and amount in the group footer and grand
 * totals in the report footer. The company name box is created blank and is kept so SetCompanyName
 * can fill it before the report runs.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 受注一覧表（集計条件ごとに受注数・金額の小計、最後に合計）
    /// </summary>
    public class JuchuReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public JuchuReport()
        {
            _companyName = AReportCommon.AddTitle(this, "受注一覧表");
            GroupHeader group = AReportCommon.GetSection<GroupHeader>(this);
            // The data source must supply a groupby_key field. Each change of its value starts a
            // new group, which closes with its own subtotal.
            group.DataField = "groupby_key";
            AReportCommon.AddColumns(this,
                ("納期", "deliverydate", 0.8f, "yyyy/MM/dd"),
                ("受注日", "orderdate", 0.8f, "yyyy/MM/dd"),
                ("得番", "clientNO", 0.5f, ""),
                ("得意先", "clientshortname", 1.0f, ""),
                ("商番", "itemNO", 0.5f, ""),
                ("商品", "itemname", 1.4f, ""),
                ("受注番号", "orderNO", 0.6f, ""),
                ("受注数", "orderamout", 0.6f, "#,##0"),
                ("受注単価", "price", 0.7f, "#,##0.00"),
                ("金額", "kingaku", 0.8f, "#,##0"),
                ("材質", "materialname", 0.8f, ""),
                ("寸法（長X巾X深）", "sunpo_lwh", 1.1f, ""),
                ("売上日", "saledate", 0.8f, "yyyy/MM/dd"));
            // Only orderamout and kingaku are summed. SubTotal resets at each group, while
            // GrandTotal in the report footer spans the whole report.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, "orderamout", "kingaku");
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, "orderamout", "kingaku");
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
