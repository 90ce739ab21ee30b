/*
 * Lays out receipts, one per page, with fixed wording in the page header and the values in the
 * detail section at matching positions. The group header on "no" starts a new page for each
 * receipt. The collection-date caption (page header) and its value (detail) are kept together in
 * _kaisyubi so that UndisplayedKaisyubi can hide both. SetDataSource only binds the table.
 */
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 領収書（1枚ずつ改ページ。枠の文字はページヘッダーにあり、データなしで空の領収書になる）
    /// </summary>
    public class RyousyuSyoReport : SectionReport
    {
        /// <summary>
        /// 回収日の見出しと値
        /// </summary>
        private readonly ARControl[] _kaisyubi;

        public RyousyuSyoReport()
        {
            float h = AReportCommon.LineHeight;
            PageHeader frame = AReportCommon.GetSection<PageHeader>(this);
            AReportCommon.AddLabel(frame, "領収書", 0, 0, 4);
            AReportCommon.AddLabel(frame, "No.", 4.5f, h, 0.5f);
            AReportCommon.AddLabel(frame, "様", 3.5f, h * 2, 0.5f);
            AReportCommon.AddLabel(frame, "金額", 0, h * 3, 1);
            AReportCommon.AddLabel(frame, "税抜金額", 0, h * 4, 1);
            AReportCommon.AddLabel(frame, "消費税", 2.5f, h * 4, 0.8f);
            AReportCommon.AddLabel(frame, "但し", 0, h * 5, 1);
            AReportCommon.AddLabel(frame, "上記正に領収いたしました", 3.5f, h * 5, 2.5f);
            // The label is kept in a local so that it can be stored with the detail's date field
            // for hiding later.
            Label kaisyubi = AReportCommon.AddLabel(frame, "回収日", 0, h * 6, 1);

            // 1枚ごと（番号ごと）に改ページ
            GroupHeader page = AReportCommon.GetSection<GroupHeader>(this);
            page.DataField = "no";
            // Each distinct "no" starts a new page, so rows for one receipt must be contiguous.
            page.NewPage = NewPage.Before;

            Detail detail = AReportCommon.GetSection<Detail>(this);
            // The value sits at left 5, right after the "No." caption at 4.5, which is 0.5 wide.
            AReportCommon.AddField(this, detail, "no", 5, h, 1, "");
            AReportCommon.AddField(this, detail, "seikyuNo", 0, h * 2, 0.6f, "");
            AReportCommon.AddField(this, detail, "seikyuName", 0.6f, h * 2, 2.9f, "");
            AReportCommon.AddField(this, detail, "total", 1, h * 3, 2, @"\\#,##0-");
            // The pre-tax amount and the tax have empty formats, so they print without the digit
            // grouping that total uses.
            AReportCommon.AddField(this, detail, "unetprofit", 1, h * 4, 1.5f, "");
            AReportCommon.AddField(this, detail, "tax", 3.3f, h * 4, 1.2f, "");
            // The month is printed after the 但し caption as year and month followed by 分.
            AReportCommon.AddField(this, detail, "smonth", 1, h * 5, 2, "yyyy年MM月分");
            TextBox collectdate = AReportCommon.AddField(this, detail, "collectdate", 1, h * 6, 1.2f, "yyyy/MM/dd");
            AReportCommon.AddField(this, detail, "companyName", 4, h * 7, 3, "");
            AReportCommon.AddField(this, detail, "adr1", 4, h * 8, 3, "");
            AReportCommon.AddField(this, detail, "adr2", 4, h * 9, 3, "");
            AReportCommon.AddField(this, detail, "tel", 4, h * 10, 1.5f, "");
            AReportCommon.AddField(this, detail, "FAX", 5.5f, h * 10, 1.5f, "");
            // The array mixes a page-header Label and a detail TextBox through their shared
            // ARControl base.
            _kaisyubi = new ARControl[] { kaisyubi, collectdate };
        }

        /// <summary>
        /// データを設定する
        /// </summary>
        public void SetDataSource(DataTable dt)
        {
            DataSource = dt;
        }

        /// <summary>
        /// 回収日を印刷しない
        /// </summary>
        public void UndisplayedKaisyubi()
        {
            foreach (ARControl c in _kaisyubi)
            {
                // Setting Visible to false on both removes the caption and the date from every
                // page that this instance renders.
                c.Visible = false;
            }
        }
    }
}
