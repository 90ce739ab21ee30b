/*
 * Lays out a one-page tag for a single order. The page header carries the title, and the detail
 * section stacks six caption and value rows from the items table, followed by a dimension row
 * reading length X width X height. Each row's top is its index times LineHeight. SetDataSource
 * only binds the table.
 */
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 看板（受注1件の現品票）
    /// </summary>
    public class KanbanReport : SectionReport
    {
        public KanbanReport()
        {
            float h = AReportCommon.LineHeight;
            AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), "看板", 0, 0, 4);

            Detail detail = AReportCommon.GetSection<Detail>(this);
            // Each row holds a caption, a field name and an output format, and an empty format
            // leaves the value unformatted.
            string[,] items =
            {
                { "得意先", "clientname", "" },
                { "商品", "itemname", "" },
                { "受注番号", "orderNO", "" },
                { "納期", "deliverydate", "yyyy/MM/dd" },
                { "数量", "orderamout", "#,##0" },
                { "材質", "materialname", "" },
            };
            for (int i = 0; i < items.GetLength(0); i++)
            {
                // Row i sits at h*i, with a caption 1 wide at left 0 and a value 5 wide at left 1.
                AReportCommon.AddLabel(detail, items[i, 0], 0, h * i, 1);
                AReportCommon.AddField(this, detail, items[i, 1], 1, h * i, 5, items[i, 2]);
            }
            // With six item rows n is 6, so the dimension row lands at h*6 right under the last
            // item, and adding a row to items moves it down automatically.
            int n = items.GetLength(0);
            AReportCommon.AddLabel(detail, "寸法", 0, h * n, 1);
            AReportCommon.AddField(this, detail, "length", 1, h * n, 0.6f, "");
            // The three 0.6-wide fields and two 0.2-wide "X" labels are laid end to end at lefts
            // 1, 1.6, 1.8, 2.4 and 2.6, so changing one width means shifting every later left.
            AReportCommon.AddLabel(detail, "X", 1.6f, h * n, 0.2f);
            AReportCommon.AddField(this, detail, "width", 1.8f, h * n, 0.6f, "");
            AReportCommon.AddLabel(detail, "X", 2.4f, h * n, 0.2f);
            AReportCommon.AddField(this, detail, "height", 2.6f, h * n, 0.6f, "");
        }

        /// <summary>
        /// データソースを設定する
        /// </summary>
        public void SetDataSource(DataTable dt)
        {
            DataSource = dt;
        }
    }
}
