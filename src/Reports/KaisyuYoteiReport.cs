/*
 * Lays out a collection schedule that groups rows by collection method and prints a subtotal per
 * method and a grand total at the end. The group header breaks on collectdiv but shows
 * collectDivName, and it sets no NewPage, so groups follow each other on the same page. The same
 * five amount fields are totalled in the group footer and the report footer. SetDataSource binds
 * the table and builds the page-header text from the date range and the zumi flag, using DayText
 * to blank dates that were not entered.
 */
using System;
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 回収予定表（回収方法ごとに小計、最後に合計）
    /// </summary>
    public class KaisyuYoteiReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 回収日の範囲と回収済を含むかどうか
        /// </summary>
        private readonly Label _period;

        public KaisyuYoteiReport()
        {
            _companyName = AReportCommon.AddTitle(this, "回収予定表");
            // The label is 4 wide and one LineHeight down in the page header, and it stays empty
            // until SetDataSource writes the range.
            _period = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), string.Empty, 0, AReportCommon.LineHeight, 4);

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            // The grouping key is the code while the printed name comes from collectDivName, so
            // rows with one code must be contiguous and should carry the same name.
            header.DataField = "collectdiv";
            AReportCommon.AddLabel(header, "回収方法", 0, 0, 0.8f);
            AReportCommon.AddField(this, header, "collectDivName", 0.8f, 0, 1.5f, "");

            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("得番", "clientNO", 0.5f, ""),
                ("得意先", "clientname", 1.5f, ""),
                ("請求日", "pdate", 0.8f, "yyyy/MM/dd"),
                ("回収予定日", "collectdate", 0.8f, "yyyy/MM/dd"),
                ("売上額", "unetprofit", 0.9f, "#,##0"),
                ("消費税", "tax", 0.8f, "#,##0"),
                ("請求額", "total", 0.9f, "#,##0"),
                ("入金日", "receiptdate", 0.8f, "yyyy/MM/dd"),
                ("入金額", "price", 0.9f, "#,##0"),
                ("残高", "zan", 0.9f, "#,##0"),
            };
            AReportCommon.AddColumns(this, columns);

            // 金額の列ごとに回収方法の小計と合計を置く
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, "unetprofit", "tax", "total", "price", "zan");
            // GrandTotal in the report footer sums over all records rather than resetting per
            // group, and its field list must stay in step with the subtotal line above so the two
            // rows line up.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, "unetprofit", "tax", "total", "price", "zan");
        }

        /// <summary>
        /// データと回収日の範囲、回収済を含むかどうかを設定する
        /// </summary>
        /// <param name="dt">データ</param>
        /// <param name="from">回収日（開始）。未入力はDateTime.MinValue</param>
        /// <param name="to">回収日（終了）。未入力はDateTime.MinValue</param>
        /// <param name="zumi">回収済を含む</param>
        public void SetDataSource(DataTable dt, DateTime from, DateTime to, bool zumi)
        {
            DataSource = dt;
            // With from entered, to left as MinValue and zumi true, the text is "回収日 " plus from
            // as yyyy/MM/dd, then " ～ " with nothing after it, then the 回収済 note.
            _period.Text = string.Format("回収日 {0} ～ {1}{2}", DayText(from), DayText(to), zumi ? "（回収済を含む）" : string.Empty);
        }

        /// <summary>
        /// 日付の表示（未入力は空）
        /// </summary>
        private static string DayText(DateTime d)
        {
            // Only DateTime.MinValue counts as not entered, and any other value is printed as
            // yyyy/MM/dd.
            return DateTime.MinValue == d ? string.Empty : d.ToString("yyyy/MM/dd");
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
