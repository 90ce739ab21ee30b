/*
 * Lays out the supplier master list as one detail line per data row across fourteen columns, each
 * given as caption, bound data field, width and output format, with no grouping or totals. The
 * class has no data method, so callers assign the inherited DataSource themselves. SetCompanyName
 * writes into the text box that AddTitle returns, and it must be called before the report runs for
 * the name to appear.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 仕入先マスタ一覧表
    /// </summary>
    public class SiiresakiMasterReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public SiiresakiMasterReport()
        {
            _companyName = AReportCommon.AddTitle(this, "仕入先マスタ一覧表");
            // An empty format prints the field as it comes.
            AReportCommon.AddColumns(this,
                ("仕番", "supplierNO", 0.6f, ""),
                ("仕入先", "suppliername", 2.0f, ""),
                ("略称", "suppliershortname", 1.2f, ""),
                ("ｶﾅ名称", "kanasuppliername", 1.2f, ""),
                ("電話番号", "tel", 1.0f, ""),
                ("FAX番号", "FAX", 1.0f, ""),
                ("住所", "adr_all", 2.5f, ""),
                ("商品", "bukadiv", 0.8f, ""),
                ("消費税区分", "consumptiontaxdiv", 0.8f, ""),
                ("税端数処理", "taxcalcrounddiv", 0.8f, ""),
                ("消費税計算", "taxcalcdiv", 0.8f, ""),
                ("備考", "biko", 1.5f, ""),
                ("作成日付", "cdate", 0.9f, "yyyy/MM/dd"),
                ("更新日付", "udate", 0.9f, "yyyy/MM/dd"));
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
