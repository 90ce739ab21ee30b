/*
 * Lays out the client master list as one detail line per row across fourteen columns, including
 * the billing client's number and name and three cutoff days, with no grouping or totals. Callers
 * assign the inherited DataSource and call SetCompanyName, which fills the text box from AddTitle,
 * before the report runs.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 得意先マスタ一覧表
    /// </summary>
    public class TokuisakiMasterReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public TokuisakiMasterReport()
        {
            _companyName = AReportCommon.AddTitle(this, "得意先マスタ一覧表");
            // Columns with an empty format, such as the cutoff days, print the value unformatted.
            AReportCommon.AddColumns(this,
                ("得番", "clientNO", 0.6f, ""),
                ("得意先", "clientname", 2.0f, ""),
                ("略称", "clientshortname", 1.2f, ""),
                ("ｶﾅ名称", "kanaclientname", 1.2f, ""),
                ("請番", "seikyusakiNO", 0.6f, ""),
                ("請求先", "seikyusakiName", 1.2f, ""),
                ("電話番号", "tel", 1.0f, ""),
                ("FAX番号", "FAX", 1.0f, ""),
                ("住所", "adr_all", 2.5f, ""),
                ("締日1", "cutoffdate1", 0.4f, ""),
                ("締日2", "cutoffdate2", 0.4f, ""),
                ("締日3", "cutoffdate3", 0.4f, ""),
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
