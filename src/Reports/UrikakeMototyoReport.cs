/*
 * Lays out the accounts receivable ledger. The group header breaks on clientNO, starts a new page
 * and prints the client number, short name and cutoff day. Detail lines list the rows, and the
 * group footer totals sale amount, receipt and carried-forward balance per client; there is no
 * report footer total. SetDataSource binds the table and shows the from and to months.
 */
using System;
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 売掛元帳（請求先ごとに改ページし、前月繰越・売上・入金を並べて計を出す）
    /// </summary>
    public class UrikakeMototyoReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 対象期間
        /// </summary>
        private readonly Label _period;

        public UrikakeMototyoReport()
        {
            _companyName = AReportCommon.AddTitle(this, "売掛元帳");
            _period = AReportCommon.AddLabel(AReportCommon.GetSection<PageHeader>(this), string.Empty, 0, AReportCommon.LineHeight, 3);

            GroupHeader header = AReportCommon.GetSection<GroupHeader>(this);
            header.DataField = "clientNO";
            // Rows must be sorted by clientNO; a client whose rows are split starts a fresh page
            // each time its number comes back.
            header.NewPage = NewPage.Before;
            AReportCommon.AddLabel(header, "請求先", 0, 0, 0.6f);
            AReportCommon.AddField(this, header, "clientNO", 0.6f, 0, 0.6f, "");
            AReportCommon.AddField(this, header, "clientshortname", 1.2f, 0, 3, "");
            AReportCommon.AddLabel(header, "締日", 4.2f, 0, 0.5f);
            AReportCommon.AddField(this, header, "cutoffdate", 4.7f, 0, 0.4f, "");

            (string caption, string dataField, float width, string outputFormat)[] columns =
            {
                ("年月日", "procdate", 0.9f, "yyyy/MM/dd"),
                ("伝票番号", "denpyoNO_p", 0.9f, ""),
                ("品名", "itemname", 2.5f, ""),
                ("数量", "saleamout", 0.7f, "#,##0.##"),
                ("単価", "saleprice", 0.8f, "#,##0.##"),
                ("売上金額", "saletotal", 1.0f, "#,##0"),
                ("入金金額", "receiptPrice", 1.0f, "#,##0"),
                ("前月繰越", "fbalance", 1.0f, "#,##0"),
            };
            // #,##0.## drops trailing zeros, so 1234.5 prints as 1,234.5 and 12 as 12. fbalance is
            // summed over the client's rows like the other amounts, so a balance repeated on
            // several rows is counted that many times.
            AReportCommon.AddColumns(this, columns);

            // 金額の列ごとに請求先の計を置く
            AReportCommon.AddTotals(this, AReportCommon.GetSection<GroupFooter>(this), "計", SummaryType.SubTotal, "saletotal", "receiptPrice", "fbalance");
        }

        /// <summary>
        /// データと対象期間（年月）を設定する
        /// </summary>
        public void SetDataSource(DataTable dt, DateTime from, DateTime to)
        {
            DataSource = dt;
            _period.Text = string.Format("{0:yyyy/MM} ～ {1:yyyy/MM}", from, to);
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
