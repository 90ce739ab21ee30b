/*
 * Lays out each client as three detail lines (previous year, current year and year-on-year ratio),
 * each with twelve month fields and a sum. SetDataSource binds the table, shows the period and
 * labels the month headings from the from month onward, using the _months labels the constructor
 * creates. The report does no scaling, so the thousand-yen unit depends on the data.
 */
using System;
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 得意先別年間実績表（得意先ごとに前年・当年の月別売上（千円）と前年比を3行で並べる）
    /// </summary>
    public class UriageBunsekiJissekiReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 対象期間
        /// </summary>
        private readonly Label _period;

        /// <summary>
        /// 月の見出し（開始月から12か月）
        /// </summary>
        private readonly Label[] _months = new Label[12];

        public UriageBunsekiJissekiReport()
        {
            _companyName = AReportCommon.AddTitle(this, "得意先別年間実績表");
            PageHeader header = AReportCommon.GetSection<PageHeader>(this);
            Detail detail = AReportCommon.GetSection<Detail>(this);
            float h = AReportCommon.LineHeight;
            // _period sits on the second line (top h) and the column headings on the third (top
            // 2h).
            _period = AReportCommon.AddLabel(header, string.Empty, 0, h, 4);

            AReportCommon.AddLabel(header, "得番", 0, h * 2, 0.5f);
            AReportCommon.AddLabel(header, "得意先（単位：千円）", 0.5f, h * 2, 2.0f);
            AReportCommon.AddField(this, detail, "clientNo", 0, 0, 0.5f, "");
            AReportCommon.AddField(this, detail, "clientshortname", 0.5f, 0, 1.5f, "");

            // 前年・当年・前年比の3行（列名の頭文字 z・t・r）
            string[] prefixes = { "z", "t", "r" };
            string[] captions = { "前年", "当年", "前年比" };
            for (int line = 0; line < 3; line++)
            {
                string format = 2 == line ? "0.0" : "#,##0";
                AReportCommon.AddLabel(detail, captions[line], 2.0f, h * line, 0.5f);
                for (int m = 0; m < 12; m++)
                {
                    AReportCommon.AddField(this, detail, string.Format("{0}{1:00}", prefixes[line], m + 1), 2.5f + 0.6f * m, h * line, 0.6f, format);
                }
                AReportCommon.AddField(this, detail, prefixes[line] + "sum", 9.7f, h * line, 0.8f, format);
            }
            for (int m = 0; m < 12; m++)
            {
                _months[m] = AReportCommon.AddLabel(header, string.Empty, 2.5f + 0.6f * m, h * 2, 0.6f);
            }
            AReportCommon.AddLabel(header, "合計", 9.7f, h * 2, 0.8f);
        }

        /// <summary>
        /// データと対象期間（年月）を設定し、開始月から12か月の見出しを付ける
        /// </summary>
        public void SetDataSource(DataTable dt, DateTime from, DateTime to)
        {
            DataSource = dt;
            _period.Text = string.Format("{0:yyyy/MM} ～ {1:yyyy/MM}", from, to);
            for (int m = 0; m < 12; m++)
            {
                // Headings are positional: a from month of April gives 4月 … 12月, 1月 … 3月 over
                // fields 01 … 12, and to appears only in the period text.
                _months[m].Text = from.AddMonths(m).Month + "月";
            }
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
