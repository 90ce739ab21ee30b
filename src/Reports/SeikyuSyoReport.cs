/*
 * Lays out invoices with one page run per claimNO. The group header holds the addressee, the issue
 * and closing dates, the company block, a six-part breakdown of the amount due and the detail
 * captions, and the detail section and group footer hold the line items, tax and transfer details.
 * The breakdown TextBoxes are collected in _goukei, and a Format handler on the group header
 * replaces them with "0" when _goukeiZero is set. setReportTitle and setGoukeiZero change state
 * that is read while the report runs, so they take effect only if called before that, and nothing
 * here resets the flag.
 */
using System.Collections.Generic;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 請求書（請求書ごとに改ページし、宛先・自社・請求額の内訳と明細を並べる）
    /// </summary>
    public class SeikyuSyoReport : SectionReport
    {
        /// <summary>
        /// 帳票名（請求書(控)、請求書）
        /// </summary>
        private readonly Label _title;

        /// <summary>
        /// 請求額の内訳（前回請求額～今回請求額）
        /// </summary>
        private readonly List<TextBox> _goukei = new List<TextBox>();

        /// <summary>
        /// 内訳を0で印刷する（空印刷）
        /// </summary>
        private bool _goukeiZero;

        public SeikyuSyoReport()
        {
            float h = AReportCommon.LineHeight;
            // The title Label is kept so that setReportTitle can switch the heading, for example
            // to the copy's title.
            _title = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), "請求書", 0, 0, 4);

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            header.DataField = "claimNO";
            // Each claimNO starts a new page, so the table should keep each invoice's rows
            // together.
            header.NewPage = NewPage.Before;
            // 宛先（左）と発行日・締日・自社（右）
            AReportCommon.AddField(this, header, "post", 0, 0, 0.8f, "");
            AReportCommon.AddField(this, header, "adr1", 0.8f, 0, 3.2f, "");
            AReportCommon.AddField(this, header, "adr2", 0.8f, h, 3.2f, "");
            AReportCommon.AddField(this, header, "claimname", 0, h * 2, 3.5f, "");
            AReportCommon.AddLabel(header, "様", 3.5f, h * 2, 0.5f);
            AReportCommon.AddField(this, header, "claimclientNo", 0, h * 3, 0.8f, "");
            AReportCommon.AddField(this, header, "TEL", 0.8f, h * 3, 1.6f, "");
            AReportCommon.AddField(this, header, "FAX", 2.4f, h * 3, 1.6f, "");
            AReportCommon.AddLabel(header, "発行日", 5, 0, 0.8f);
            AReportCommon.AddField(this, header, "hakkoubi", 5.8f, 0, 1.2f, "yyyy/MM/dd");
            AReportCommon.AddLabel(header, "締日", 5, h, 0.8f);
            AReportCommon.AddField(this, header, "sdate", 5.8f, h, 1.2f, "yyyy/MM/dd");
            AReportCommon.AddField(this, header, "kaishaName", 5, h * 2, 3, "");
            AReportCommon.AddField(this, header, "kaisyaadr1", 5, h * 3, 3, "");
            AReportCommon.AddField(this, header, "kaisyaadr2", 5, h * 4, 3, "");
            AReportCommon.AddField(this, header, "kaisyatel", 5, h * 5, 1.5f, "");
            AReportCommon.AddField(this, header, "kaisyafax", 6.5f, h * 5, 1.5f, "");

            // 請求額の内訳
            string[,] goukei =
            {
                { "前回御請求額", "bcprice" }, { "御入金額", "rprice" }, { "繰越金額", "openingblance" },
                { "御買上額", "saleprice" }, { "消費税額", "consumptiontax" }, { "今回御請求額", "cprice" },
            };
            for (int i = 0; i < goukei.GetLength(0); i++)
            {
                // Item i sits at left 1.2*i, so the six 1.2-wide boxes span 0 to 7.2, with
                // captions at h*6 and values at h*7.
                AReportCommon.AddLabel(header, goukei[i, 0], 1.2f * i, h * 6, 1.2f);
                // The value boxes are stored in _goukei in the same order for the Format handler.
                _goukei.Add(AReportCommon.AddField(this, header, goukei[i, 1], 1.2f * i, h * 7, 1.2f, "#,##0"));
            }
            // Format runs once per group header after its fields take their bound values, so
            // setting Text here replaces the data for every invoice.
            header.Format += (sender, e) =>
            {
                if (_goukeiZero)
                {
                    // All six boxes, including the amount due this time (cprice), are overwritten,
                    // not just the carried balances.
                    _goukei.ForEach(tb => tb.Text = "0");
                }
            };

            // 明細（見出しはグループヘッダーの末尾）
            (string caption, string dataField, float left, float width, string outputFormat)[] columns =
            {
                ("日付", "date", 0, 0.9f, "yyyy/MM/dd"),
                ("伝票番号", "checkNO", 0.9f, 0.8f, ""),
                ("品名", "sname", 1.7f, 3.0f, ""),
                ("数量", "saleamout", 4.7f, 0.7f, "#,##0.##"),
                ("単価", "uriprice", 5.4f, 0.8f, "#,##0"),
                ("", "syosu", 6.2f, 0.3f, ""),
                ("金額", "kingaku", 6.5f, 1.0f, "#,##0"),
            };
            Detail detail = AReportCommon.GetSection<Detail>(this);
            foreach (var c in columns)
            {
                // The captions go into the group header at h*8, so they print once per invoice
                // under the breakdown, not once per page.
                AReportCommon.AddLabel(header, c.caption, c.left, h * 8, c.width);
                // Each left equals the previous left plus width (0, 0.9, 1.7, 4.7, 5.4, 6.2, 6.5),
                // so the row ends at 7.5, which is the width of tekiyo.
                AReportCommon.AddField(this, detail, c.dataField, c.left, 0, c.width, c.outputFormat);
            }

            // 振込先と摘要
            GroupFooter footer = AReportCommon.GetSection<GroupFooter>(this);
            AReportCommon.AddLabel(footer, "内消費税", 4.7f, 0, 1.5f);
            // The tax field is placed at 6.5 and is 1.0 wide, the same as the 金額 column, so it
            // lines up under the amounts.
            AReportCommon.AddField(this, footer, "utitax", 6.5f, 0, 1.0f, "#,##0");
            AReportCommon.AddLabel(footer, "振込先", 0, h, 0.8f);
            AReportCommon.AddField(this, footer, "kaisyafurikomi1", 0.8f, h, 3, "");
            AReportCommon.AddField(this, footer, "kaisyafurikomi2", 0.8f, h * 2, 3, "");
            AReportCommon.AddField(this, footer, "tekiyo", 0, h * 3, 7.5f, "");
        }

        /// <summary>
        /// 帳票名を設定する
        /// </summary>
        public void setReportTitle(string title)
        {
            // This only changes the text of the page-header Label.
            _title.Text = title;
        }

        /// <summary>
        /// 請求額の内訳を0で印刷する（空印刷）
        /// </summary>
        public void setGoukeiZero()
        {
            // The flag is read in the group-header Format handler.
            _goukeiZero = true;
        }
    }
}
