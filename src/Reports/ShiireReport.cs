/*
 * Lays out a purchase list with a subtotal of the purchase amount per grouping key and a grand
 * total at the end. The constructor sets 25 columns, points the group header at groupby_key, and
 * puts buytotal totals in the group footer and the report footer. Only buytotal is totalled,
 * although the quantities and prices have numeric formats too. SetCompanyName fills the title
 * TextBox returned by AddTitle.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 仕入一覧表（集計条件キーごとに小計、最後に合計）
    /// </summary>
    public class ShiireReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public ShiireReport()
        {
            _companyName = AReportCommon.AddTitle(this, "仕入一覧表");
            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("仕番", "supplierNO", 0.5f, ""),
                ("仕入先", "suppliershortname", 1.2f, ""),
                ("商番", "itemNO", 0.5f, ""),
                ("商品", "itemname", 2.0f, ""),
                ("仕入日", "buydate", 0.8f, "yyyy/MM/dd"),
                ("納期", "deliverydate", 0.8f, "yyyy/MM/dd"),
                ("仕入番号", "buyNO", 0.6f, ""),
                ("明細", "detailsNO", 0.4f, ""),
                ("仕入数", "buyamout", 0.6f, "#,##0.##"),
                ("仕入単価", "buyprice", 0.7f, "#,##0.##"),
                ("金額", "buytotal", 0.9f, "#,##0"),
                ("仕入備考", "buybiko", 1.2f, ""),
                ("受注番号", "orderNO", 0.6f, ""),
                ("仕入数(受注)", "sheetamount", 0.6f, "#,##0.##"),
                ("仕入単価(受注)", "orderprice", 0.7f, "#,##0.##"),
                ("段種", "materialdiv", 0.6f, ""),
                ("材質", "materialname", 1.0f, ""),
                ("ｼｰﾄ寸法(長)", "sheetwidth", 0.6f, ""),
                ("ｼｰﾄ寸法(巾)", "sheetstream", 0.6f, ""),
                ("型式", "pattern", 0.6f, ""),
                ("寸法", "sunpo", 0.5f, ""),
                ("長", "length", 0.5f, ""),
                ("巾", "width", 0.5f, ""),
                ("深", "height", 0.5f, ""),
                ("受注備考", "juchubiko", 1.2f, ""),
            };
            // The quantity and unit-price columns use "#,##0.##" to keep up to two decimals, while
            // the amount uses "#,##0".
            AReportCommon.AddColumns(this, columns);

            // 金額の列の位置に小計と合計を置く
            AReportCommon.GetSection<GroupHeader>(this).DataField = "groupby_key";
            // The subtotal breaks on groupby_key, set on the group header just before, with no
            // page break, so rows with one key must be contiguous.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, "buytotal");
            // GrandTotal sums buytotal over all records rather than resetting per group.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, "buytotal");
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
