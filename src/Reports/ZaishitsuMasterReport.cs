/*
 * Lays out the material master list as one detail line per row in six columns: material number and
 * name, type number and name, and created and updated dates, with no grouping or totals. Callers
 * assign DataSource and call SetCompanyName before the report runs.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 材質マスタ一覧表
    /// </summary>
    public class ZaishitsuMasterReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public ZaishitsuMasterReport()
        {
            _companyName = AReportCommon.AddTitle(this, "材質マスタ一覧表");
            AReportCommon.AddColumns(this,
                ("材質番号", "materialNO", 0.8f, ""),
                ("材質", "materialname", 2.5f, ""),
                ("段種番号", "materialdiv", 0.8f, ""),
                ("段種", "materialdivname", 2.0f, ""),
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
