/*
 * Lays out a billing list grouped by closing date, with a subtotal row per date and a grand total
 * at the end. The group header on pdate prints the date and sets no page break. The fields for the
 * subtotals and the grand total come from the column table, picking the columns whose format
 * contains '#'. SetCompanyName fills the title TextBox.
 */
using System.Linq;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 請求一覧表（締日ごとに請求先を並べて小計、最後に合計）
    /// </summary>
    public class SeikyuItiranReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public SeikyuItiranReport()
        {
            _companyName = AReportCommon.AddTitle(this, "請求一覧表");

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            // A new group starts each time pdate changes between consecutive rows, so the table
            // should be sorted by pdate.
            header.DataField = "pdate";
            AReportCommon.AddLabel(header, "締日", 0, 0, 0.5f);
            AReportCommon.AddField(this, header, "pdate", 0.5f, 0, 0.9f, "yyyy/MM/dd");

            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("請番", "clientNO", 0.5f, ""),
                ("請求先", "clientname", 1.3f, ""),
                ("前回請求額", "fbalance", 0.8f, "#,##0"),
                ("現金", "ncash", 0.7f, "#,##0"),
                ("小切手", "nacheck", 0.7f, "#,##0"),
                ("振込", "nTransfer", 0.7f, "#,##0"),
                ("手形", "napromissor", 0.7f, "#,##0"),
                ("入金値引", "ndiscount", 0.7f, "#,##0"),
                ("相殺", "noffset", 0.7f, "#,##0"),
                ("手数料他", "nafee", 0.7f, "#,##0"),
                ("入金計", "ngoukei", 0.8f, "#,##0"),
                ("売上", "usales", 0.8f, "#,##0"),
                ("返品", "ureturn", 0.7f, "#,##0"),
                ("値引", "udiscount", 0.7f, "#,##0"),
                ("純売上", "unetprofit", 0.8f, "#,##0"),
                ("消費税", "tax", 0.7f, "#,##0"),
                ("今回請求額", "nbalance", 0.8f, "#,##0"),
                ("枚数", "voucheramout", 0.4f, "#,##0"),
                ("回収予定日", "collectdate", 0.8f, "yyyy/MM/dd"),
                ("回収方法", "divname", 0.8f, ""),
            };
            AReportCommon.AddColumns(this, columns);

            // 金額の列ごとに締日の小計と合計を置く
            string[] amounts = columns.Where(c => c.outputFormat.Contains("#")).Select(c => c.dataField).ToArray();
            // The '#' filter picks 16 fields, fbalance through nbalance plus the sheet count
            // voucheramout, and skips clientNO, clientname, divname and collectdate, whose date
            // format has no '#'.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "小計", SummaryType.SubTotal, amounts);
            // The same array is reused, so every subtotal column also gets a grand total in the
            // same position.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<ReportFooter>(this), "合計", SummaryType.GrandTotal, amounts);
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
