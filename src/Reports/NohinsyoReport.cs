using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 納品書（伝票1件を1行として受け取り、伝票ごとに改ページして明細6行と合計を印刷する）
    /// </summary>
    /// <remarks>
    /// 売上入力・伝票発行・仕入入力で共用する。呼び出し元の問い合わせによって無い列は空欄になる。
    /// データを設定しないときは、見出しだけの用紙を印刷する。
    /// </remarks>
    public class NohinsyoReport : SectionReport
    {
        /// <summary>
        /// 明細の列：見出し、フィールド名（末尾に行番号1～6を付ける）、幅（インチ）、書式
        /// </summary>
        private static readonly (string caption, string dataField, float width, string outputFormat)[] Columns =
        {
            ("商番", "itemno", 0.6f, ""),
            ("品名", "item", 2.4f, ""),
            ("材質", "mate", 1.0f, ""),
            ("寸法", "sunpo", 1.4f, ""),
            ("数量", "suryo", 0.7f, "#,##0.##"),
            ("単価", "price", 0.7f, "#,##0"),
            ("", "syosu", 0.3f, ""),
            ("金額", "total", 0.9f, "#,##0"),
            ("備考", "biko", 1.5f, ""),
        };

        public NohinsyoReport()
        {
            const float lh = AReportCommon.LineHeight;

            PageHeader page = AReportCommon.GetSection<PageHeader>(this);
            AReportCommon.AddLabel(page, "納品書", 0, 0, 4);

            // 伝票ごとの宛先・発行元・日付・番号
            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            header.DataField = "saleNo";
            header.NewPage = NewPage.Before;
            AReportCommon.AddField(this, header, "seikyupost", 0, 0, 1, "");
            AReportCommon.AddLabel(header, "日付", 5, 0, 0.5f);
            AReportCommon.AddField(this, header, "saledate", 5.5f, 0, 1, "yyyy/MM/dd");
            AReportCommon.AddLabel(header, "No.", 6.5f, 0, 0.4f);
            AReportCommon.AddField(this, header, "saleNo", 6.9f, 0, 1, "");
            AReportCommon.AddField(this, header, "seikyuuadr1", 0, lh, 3, "");
            AReportCommon.AddField(this, header, "kaishaName", 5, lh, 3, "");
            AReportCommon.AddField(this, header, "seikyuadr2", 0, lh * 2, 3, "");
            AReportCommon.AddField(this, header, "kaisyapost", 5, lh * 2, 1, "");
            AReportCommon.AddField(this, header, "kaisyaadr1", 6, lh * 2, 3, "");
            AReportCommon.AddField(this, header, "clientname", 0, lh * 3, 3, "");
            AReportCommon.AddLabel(header, "様", 3, lh * 3, 0.3f);
            AReportCommon.AddField(this, header, "kaisyaadr2", 5, lh * 3, 3, "");
            AReportCommon.AddField(this, header, "seikyutel", 0, lh * 4, 1.5f, "");
            AReportCommon.AddField(this, header, "seikyufax", 1.5f, lh * 4, 1.5f, "");
            AReportCommon.AddField(this, header, "kaisyatel", 5, lh * 4, 1.5f, "");
            AReportCommon.AddField(this, header, "kaisyafax", 6.5f, lh * 4, 1.5f, "");

            // 明細6行と合計
            Detail detail = AReportCommon.GetSection<Detail>(this);
            float left = 0;
            foreach (var c in Columns)
            {
                AReportCommon.AddLabel(detail, c.caption, left, 0, c.width);
                for (int i = 1; i <= 6; i++)
                {
                    AReportCommon.AddField(this, detail, c.dataField + i, left, lh * i, c.width, c.outputFormat);
                }
                left += c.width;
            }
            AReportCommon.AddLabel(detail, "備考", 0, lh * 7, 0.6f);
            AReportCommon.AddField(this, detail, "zentaibiko", 0.6f, lh * 7, 3, "");
            AReportCommon.AddField(this, detail, "biko", 3.6f, lh * 7, 3, "");
            // 合計は金額の列（備考の前）に置く
            float totalLeft = left - 1.5f - 0.9f;
            AReportCommon.AddLabel(detail, "合計", totalLeft - 0.6f, lh * 8, 0.6f);
            AReportCommon.AddField(this, detail, "sum", totalLeft, lh * 8, 0.9f, "#,##0");
        }
    }
}
