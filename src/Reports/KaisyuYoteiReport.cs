using System;
using System.Data;
using System.Linq;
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
            _period = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), string.Empty, 0, AReportCommon.LineHeight, 4);

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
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
            GroupFooter footer = AReportCommon.GetSection<GroupFooter>(this);
            ReportFooter total = AReportCommon.GetSection<ReportFooter>(this);
            AReportCommon.AddLabel(footer, "小計", 0, 0, 1);
            AReportCommon.AddLabel(total, "合計", 0, 0, 1);
            foreach (string field in new[] { "unetprofit", "tax", "total", "price", "zan" })
            {
                var column = columns.Single(c => field == c.dataField);
                float left = columns.TakeWhile(c => field != c.dataField).Sum(c => c.width);
                AReportCommon.AddField(this, footer, field, left, 0, column.width, "#,##0").SummaryType = SummaryType.SubTotal;
                AReportCommon.AddField(this, total, field, left, 0, column.width, "#,##0").SummaryType = SummaryType.GrandTotal;
            }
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
            _period.Text = string.Format("回収日 {0} ～ {1}{2}", DayText(from), DayText(to), zumi ? "（回収済を含む）" : string.Empty);
        }

        /// <summary>
        /// 日付の表示（未入力は空）
        /// </summary>
        private static string DayText(DateTime d)
        {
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
