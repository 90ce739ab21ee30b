/*
 * Lays out a delivery slip in which one data row is one slip with up to six lines spread across
 * numbered columns. The page header holds the title and the column captions, the group header on
 * saleNo starts a new page and prints slip, client and company details, and the detail section
 * expands each of six lines into nine fields whose names end in the line number. The same widths
 * array drives both the captions and the detail fields, so the captions sit over their values. The
 * group footer prints the total and notes.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 納品書（1行が伝票1枚。明細は item1～6 などの列で6行まで）。
    /// データソースが無いときは、見出しだけの空の用紙を印刷する。
    /// </summary>
    public class NohinsyoReport : SectionReport
    {
        /// <summary>
        /// 明細の行数
        /// </summary>
        private const int MeisaiCount = 6;

        public NohinsyoReport()
        {
            float h = AReportCommon.LineHeight;

            // 用紙の見出し（空印刷でも印刷する）
            PageHeader header = AReportCommon.GetSection<PageHeader>(this);
            AReportCommon.AddLabel(header, "納品書", 3, 0, 2);
            // The captions, widths, fields and formats arrays are matched by index, and the
            // seventh caption is empty over a 0.3-wide column that holds syosu.
            string[] captions = { "品番", "品名", "材質", "寸法", "数量", "単価", "", "金額", "備考" };
            float[] widths = { 0.6f, 2.4f, 1.0f, 1.2f, 0.7f, 0.8f, 0.3f, 0.9f, 1.5f };
            float left = 0;
            for (int i = 0; i < captions.Length; i++)
            {
                AReportCommon.AddLabel(header, captions[i], left, h * 2, widths[i]);
                // The running left gives starts of 0, 0.6, 3.0, 4.0, 5.2, 5.9, 6.7, 7.0 and 7.9,
                // and the row ends at 9.4.
                left += widths[i];
            }

            // 伝票ごとに改ページし、伝票番号・日付・得意先・会社を印刷する
            GroupHeader group = AReportCommon.GetSection<GroupHeader>(this);
            group.DataField = "saleNo";
            // Each saleNo starts a new page, so each slip prints on its own sheet under the
            // page-header captions.
            group.NewPage = NewPage.Before;
            AReportCommon.AddLabel(group, "伝票No", 6.5f, 0, 0.6f);
            AReportCommon.AddField(this, group, "saleNo", 7.1f, 0, 0.8f, "");
            AReportCommon.AddLabel(group, "日付", 8, 0, 0.5f);
            AReportCommon.AddField(this, group, "saledate", 8.5f, 0, 1, "yyyy/MM/dd");
            AReportCommon.AddField(this, group, "clientname", 0, h, 3, "");
            AReportCommon.AddLabel(group, "様", 3, h, 0.3f);
            AReportCommon.AddField(this, group, "kaishaName", 6.5f, h, 3, "");
            AReportCommon.AddField(this, group, "seikyuname", 0, h * 2, 3, "");
            AReportCommon.AddField(this, group, "kaisyapost", 6.5f, h * 2, 0.8f, "");
            AReportCommon.AddField(this, group, "kaisyaadr1", 7.3f, h * 2, 2.2f, "");
            AReportCommon.AddField(this, group, "seikyupost", 0, h * 3, 0.8f, "");
            AReportCommon.AddField(this, group, "seikyuuadr1", 0.8f, h * 3, 2.2f, "");
            AReportCommon.AddField(this, group, "kaisyaadr2", 6.5f, h * 3, 3, "");
            AReportCommon.AddField(this, group, "seikyuadr2", 0, h * 4, 3, "");
            AReportCommon.AddField(this, group, "kaisyatel", 6.5f, h * 4, 1.5f, "");
            AReportCommon.AddField(this, group, "kaisyafax", 8, h * 4, 1.5f, "");
            AReportCommon.AddField(this, group, "seikyutel", 0, h * 5, 1.5f, "");
            AReportCommon.AddField(this, group, "seikyufax", 1.5f, h * 5, 1.5f, "");

            // 明細（6行）
            Detail detail = AReportCommon.GetSection<Detail>(this);
            string[] fields = { "itemno", "item", "mate", "sunpo", "suryo", "price", "syosu", "total", "biko" };
            string[] formats = { "", "", "", "", "#,##0", "#,##0", "", "#,##0", "" };
            for (int n = 1; n <= MeisaiCount; n++)
            {
                // The left position is reset for every line, so each of the six lines repeats the
                // same column positions as the captions.
                left = 0;
                for (int i = 0; i < fields.Length; i++)
                {
                    // The field name is the base name plus the line number, so n=3 with i=7 binds
                    // "total3" at left 7.0, top h*2, and line n sits at h*(n-1), filling rows 0 to
                    // h*5 of one detail record.
                    AReportCommon.AddField(this, detail, fields[i] + n, left, h * (n - 1), widths[i], formats[i]);
                    left += widths[i];
                }
            }

            // 合計と備考
            GroupFooter footer = AReportCommon.GetSection<GroupFooter>(this);
            AReportCommon.AddLabel(footer, "合計", 6.0f, 0, 1.0f);
            // The total comes from the data's sum column as it is, not from a summary over the
            // line fields.
            AReportCommon.AddField(this, footer, "sum", 7.0f, 0, 0.9f, "#,##0");
            AReportCommon.AddLabel(footer, "備考", 0, h, 0.6f);
            AReportCommon.AddField(this, footer, "zentaibiko", 0.6f, h, 4, "");
            // The footer's biko has no line suffix, unlike biko1 to biko6 in the detail.
            AReportCommon.AddField(this, footer, "biko", 4.6f, h, 4, "");
        }
    }
}
