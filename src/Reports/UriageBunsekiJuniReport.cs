/*
 * Lists clients in table order with a rank and a grand total of unetprofit. The rank is a count of
 * printed rows, set in the detail Format handler rather than read from the data.
 */
using System.Data;
using System.Linq;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 得意先別順位表（売上の多い順に順位を付け、最後に合計）
    /// </summary>
    public class UriageBunsekiJuniReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 対象期間
        /// </summary>
        private readonly Label _period;

        /// <summary>
        /// 印刷した行の数（＝順位）
        /// </summary>
        private int _juni;

        public UriageBunsekiJuniReport()
        {
            _companyName = AReportCommon.AddTitle(this, "得意先別順位表");
            _period = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), string.Empty, 0, AReportCommon.LineHeight, 3);
            AReportCommon.AddColumns(this,
                ("順位", "juni", 0.5f, ""),
                ("得番", "clientNo", 0.6f, ""),
                ("得意先", "clientname", 2.0f, ""),
                ("売上金額", "unetprofit", 1.2f, "#,##0"));

            // 順位は印刷順（データは売上の降順）
            Detail detail = AReportCommon.GetSection<Detail>(this);
            // Single throws unless AddColumns put exactly one text box bound to juni in the
            // detail.
            TextBox juni = detail.Controls.OfType<TextBox>().Single(t => "juni" == t.DataField);
            // Each printed row adds one, so two equal sales after rank 2 print as 3 and 4.
            detail.Format += (sender, e) => juni.Text = (++_juni).ToString();

            ReportFooter total = AReportCommon.GetSection<ReportFooter>(this);
            AReportCommon.AddLabel(total, "合計", 1.1f, 0, 2.0f);
            // 3.1 is the sum of the widths before 売上金額 (0.5 + 0.6 + 2.0); keep it in step with the
            // columns.
            AReportCommon.AddField(this, total, "unetprofit", 3.1f, 0, 1.2f, "#,##0").SummaryType = SummaryType.GrandTotal;
        }

        /// <summary>
        /// データを設定し、対象期間（開始年月 edate ～ 終了年月 enddate）を表示する
        /// </summary>
        public void SetDataSource(DataTable dt)
        {
            DataSource = dt;
            // With no rows, Rows[0] throws; only the first row's edate and enddate are read.
            _period.Text = string.Format("{0:yyyy/MM} ～ {1:yyyy/MM}", dt.Rows[0]["edate"], dt.Rows[0]["enddate"]);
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
