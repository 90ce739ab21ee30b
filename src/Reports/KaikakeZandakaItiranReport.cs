/*
 * Lays out a payables balance list that is grouped by closing month, with one page per month and a
 * subtotal row per month. The group header on edate forces a new page and shows the month as
 * yyyy/MM. The group footer subtotals are built from the column table itself, so every numeric
 * column gets a total with no separate list to maintain. There is no grand total section, and
 * SetDataSource only binds the table; SetCompanyName fills the title TextBox.
 */
using System.Data;
using System.Linq;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 買掛残高一覧表（締年月ごとに改ページし、金額の計を出す）
    /// </summary>
    public class KaikakeZandakaItiranReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        public KaikakeZandakaItiranReport()
        {
            _companyName = AReportCommon.AddTitle(this, "買掛残高一覧表");

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            // Rows need to be ordered by edate, because a group ends each time the value differs
            // from the previous row.
            header.DataField = "edate";
            header.NewPage = NewPage.Before;
            AReportCommon.AddLabel(header, "年月", 0, 0, 0.6f);
            // The yyyy/MM format shows only the month of edate, so rows whose edate values differ
            // only in the day still start separate groups and pages.
            AReportCommon.AddField(this, header, "edate", 0.6f, 0, 1, "yyyy/MM");

            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("振", "mark", 0.2f, ""),
                ("仕番", "supplierNO", 0.5f, ""),
                ("仕入先", "suppliershortname", 1.2f, ""),
                ("部課", "bukaname", 0.8f, ""),
                ("前月残高", "fbalance", 0.9f, "#,##0"),
                ("仕入高", "bsales", 0.9f, "#,##0"),
                ("返品", "breturn", 0.7f, "#,##0"),
                ("値引", "bdiscount", 0.7f, "#,##0"),
                ("純仕入", "bnetprofit", 0.9f, "#,##0"),
                ("消費税", "tax", 0.7f, "#,##0"),
                ("現金", "pcash", 0.8f, "#,##0"),
                ("小切手", "pacheck", 0.8f, "#,##0"),
                ("振込", "pTransfer", 0.8f, "#,##0"),
                ("手形", "papromissor", 0.8f, "#,##0"),
                ("支払値引", "pdiscount", 0.7f, "#,##0"),
                ("相殺", "poffset", 0.7f, "#,##0"),
                ("その他", "pother", 0.7f, "#,##0"),
                ("出金計", "ptotal", 0.9f, "#,##0"),
                ("当月残高", "nbalance", 0.9f, "#,##0"),
            };
            AReportCommon.AddColumns(this, columns);

            // 金額の列ごとに年月の計を置く
            string[] amounts = columns.Where(c => c.outputFormat.Contains("#")).Select(c => c.dataField).ToArray();
            // The amount fields are every column whose format contains '#': the 15 fields from
            // fbalance through nbalance. The fields mark, supplierNO, suppliershortname and
            // bukaname have empty formats and get no total, and any column added later with a '#'
            // format is subtotalled automatically.
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "計", SummaryType.SubTotal, amounts);
        }

        /// <summary>
        /// データを設定する
        /// </summary>
        public void SetDataSource(DataTable dt)
        {
            // Only the binding is set, because this report has no period label to fill.
            DataSource = dt;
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
