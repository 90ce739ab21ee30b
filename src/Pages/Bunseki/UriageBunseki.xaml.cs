/*
 * Page that prints one of two customer sales reports over the From–To month range: a ranking of
 * customers by summed net profit, or a per-customer table of monthly figures set against the same
 * months a year earlier, with percentage ratios. The print handler validates the inputs and, based
 * on the checked radio button, calls BtnF1Juni or BtnF1Jiseki. Each of these runs SelectJuni or
 * SelectJiseki, shows a no-data message when the table is empty, and otherwise fills a report with
 * the table and company name and opens it in a viewer. The back and print handlers share the
 * _btnFlg field to ignore a second press while one is running.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.Bunseki
{
    /// <summary>
    /// 売上分析クラス
    /// </summary>
    public partial class UriageBunseki : ICPage
    {
        /// <summary>
        /// Print type passed to the constructor: 0 checks the ranking radio button, and any other
        /// value checks the annual results button.
        /// </summary>
        private int InsatuKubun = 0; // 印刷区分

        #region 帳票作成

        /// <summary>
        /// 得意先別順位の取得
        /// </summary>
        /// <returns>得意先別順位Table</returns>
        private DataTable SelectJuni()
        {
            DateTime datefrom;
            DateTime dateto;
            DateTime enddate;

            datefrom = ICValidateDateText.GetValue(tbNengetsuFrom).Value;

            dateto = ICValidateDateText.GetValue(tbNengetsuTo).Value;
            enddate = dateto;
            // The query compares with "<", so the upper bound is the month after the To date,
            // which keeps every closing date of the To month inside the range.
            dateto = dateto.AddMonths(1);  // 月緒末以前のデータを加算するように制御

            StringBuilder sb = new StringBuilder();
            
            // The From date and the unshifted To date are returned as constant columns edate and
            // enddate, so the report can print the selected range from the data itself.
            sb.Append(" SELECT @datefrom AS edate "
                + " , mc.clientCD , mc.clientNo, mc.clientshortname as clientname, SUM(ISNULL(cm.unetprofit, 0)) AS unetprofit, @sdateto as enddate ");
            sb.Append(" FROM m_client mc ");
            sb.Append("   LEFT JOIN c_Monthly cm ON cm.ddate IS NULL AND mc.clientCD = cm.clientCD AND cm.edate >= @datefrom AND cm.edate < @dateto ");
            // Customers whose rows are all null or zero net profit in the range produce no output
            // row.
            sb.Append("   WHERE cm.unetprofit IS NOT NULL AND cm.unetprofit <> 0 ");
            sb.Append("   Group by mc.clientCD ,mc.clientNo, mc.clientname, mc.clientshortname");
            // 得意先毎の合計額がゼロの場合、表示対象外
            sb.Append("   HAVING  SUM(ISNULL(cm.unetprofit, 0)) IS not null and  SUM(ISNULL(cm.unetprofit, 0)) <> 0");
            // Ranking is by total net profit, highest first; ties are broken by customer name and
            // then customer number.
            sb.Append(" ORDER BY unetprofit DESC, max(mc.clientname), max(mc.clientNo) ; ");


            ICSqlCommand cmd = ICSqlClient.CreateBuilder(sb.ToString());
            using (SqlConnection conn = ICSqlClient.CreateConnection())
            {
                conn.Open();
                try
                {
                    cmd.AddParameter("@datefrom", datefrom);
                    cmd.AddParameter("@dateto", dateto);
                    cmd.AddParameter("@sdateto", enddate);

                    DataTable dt = new DataTable();
                    // Only the From date, exclusive end date and printable end date are passed;
                    // the SQL text holds no user input.
                    dt.Load(cmd.ExecuteReader(conn));

                    return dt;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 得意先別実績のSQL
        /// </summary>
        /// <returns>得意先別実績Table</returns>
        private DataTable SelectJiseki()
        {
            // Builds the annual results table: one row per customer, with monthly net profit in
            // thousands for the prior-year months (z01–z12) and current-year months (t01–t12),
            // yearly totals, and current-to-prior ratios in percent (r01–r12, rsum), plus a grand
            // total row at the end.
            DataTable clientDt = new DataTable();
            DataTable UriageDt = new DataTable();
            StringBuilder sb = new StringBuilder();

            // Lists customers that are not deleted, and also deleted customers that still have
            // monthly data in either the current or the prior-year range.
            sb.Append(" SELECT clientCD, clientNo, clientname, clientshortname FROM m_client WHERE ddate IS NULL ");
            sb.Append(" OR EXISTS( ");
            sb.Append("      SELECT cm.clientCD FROM c_Monthly cm WHERE cm.ddate IS NULL AND m_client.clientCD = cm.clientCD ");
            sb.Append("        AND ( (cm.edate >= @datefrom AND cm.edate < @dateto) OR (cm.edate >= @datefrom_z AND cm.edate < @dateto_z) ) ");
            sb.Append("    ) ");
            sb.Append(" ORDER BY clientNo, kanaclientname, clientname, clientshortname ; ");

            ICSqlCommand cmd_c = ICSqlClient.CreateBuilder(sb.ToString());

            StringBuilder sbu = new StringBuilder();
            // Profit is turned into whole thousands with FLOOR, e.g. 12,345,678 becomes 12,345.
            sbu.Append(" SELECT cm.edate , cm.clientCD, mc.clientNo, ISNULL(Floor(cm.unetprofit/1000), 0) AS unetprofit ");
            sbu.Append(" FROM c_Monthly cm");
            sbu.Append(" LEFT OUTER JOIN m_client mc ON cm.clientCD = mc.clientCD");
            sbu.Append(" WHERE cm.ddate IS NULL ");
            sbu.Append("     AND ( (cm.edate >= @datefrom AND cm.edate < @dateto) OR (cm.edate >= @datefrom_z AND cm.edate < @dateto_z) ) ");
            // Rows come out grouped by customer, so the loop below can reuse one lookup per run of
            // the same customer.
            sbu.Append(" ORDER BY mc.clientNo, mc.kanaclientname, cm.edate ; ");

            ICSqlCommand cmdu = ICSqlClient.CreateBuilder(sbu.ToString());

            DateTime datefrom = ICValidateDateText.GetValue(tbNengetsuFrom).Value;
            DateTime dateto = ICValidateDateText.GetValue(tbNengetsuTo).Value.AddMonths(1);

            cmd_c.AddParameter("@datefrom", datefrom);
            cmd_c.AddParameter("@dateto", dateto);
            // The prior-year range is the same window moved back one year, so the query reads both
            // years at once.
            cmd_c.AddParameter("@datefrom_z", datefrom.AddYears(-1));
            cmd_c.AddParameter("@dateto_z", dateto.AddYears(-1));

            cmdu.AddParameter("@datefrom", datefrom);
            cmdu.AddParameter("@dateto", dateto);
            cmdu.AddParameter("@datefrom_z", datefrom.AddYears(-1));
            cmdu.AddParameter("@dateto_z", dateto.AddYears(-1));


            // 接続
            using (SqlConnection conn = ICSqlClient.CreateConnection())
            {
                conn.Open();
                try
                {
                    // SQLの実行
                    clientDt.Load(cmd_c.ExecuteReader(conn));

                    // SQLの実行
                    UriageDt.Load(cmdu.ExecuteReader(conn));
                }
                finally
                {
                    conn.Close();
                }
            }

            // Column index maps straight onto the layout: 0–11 prior year, 12–23 current year,
            // 24–35 ratios, and 36–38 the two year totals and their ratio.
            string[] m_unetprofit = new string[]{"z01","z02","z03","z04","z05","z06","z07","z08","z09","z10","z11","z12",
                                                 "t01","t02","t03","t04","t05","t06","t07","t08","t09","t10","t11","t12",
                                                 "r01","r02","r03","r04","r05","r06","r07","r08","r09","r10","r11","r12",
                                                 "zsum","tsum","rsum"};
            foreach (string col in m_unetprofit)
            {
                DataColumn dc = new System.Data.DataColumn(col, typeof(decimal));
                // Defaulting to 0 lets the grand total loop cast every monthly cell to decimal
                // even for months without data.
                dc.DefaultValue = new decimal(0);
                clientDt.Columns.Add(dc);
            }

            string clientCD;
            clientCD = string.Empty;
            DataRow[] clientRows = new DataRow[0];

            // 開始月の通算月数
            long _dtfrom;
            DateTime dtf = ICValidateDateText.GetValue(tbNengetsuFrom).Value;
            // The start month is counted with Year - 1, so it points one year before the From
            // month: prior-year months map to offsets 0–11 and current-year months to 12–23.
            _dtfrom = ((dtf.Year - 1) * 12) + dtf.Month;


            foreach (DataRow dr in UriageDt.Rows)
            {
                string strClientCD;

                strClientCD = dr["clientCD"].ToString();
                // A new customer lookup is done only when the customer code changes from the
                // previous row.
                if (string.Compare(clientCD, strClientCD) != 0)
                {
                    clientCD = strClientCD;
                    clientRows = clientDt.Select(string.Format("clientCD = {0}", clientCD));
                }
                // Skips monthly rows whose customer is not in the customer list.
                if (clientRows.Length == 0)
                {
                    continue;
                }

                DateTime d = (DateTime)dr["edate"];

                int _month;
                // Month number of the closing date, found by adding a day and stepping back a
                // month, so a month-end date counts in its own month. Example: From 2023-04 gives
                // a start of 2022*12+4; edate 2023-04-30 gives 2023*12+4, an offset of 12, so it
                // lands in t01, while 2022-04-30 lands in z01.
                _month = (d.AddDays(1).AddMonths(-1).Year * 12) + d.AddDays(1).AddMonths(-1).Month;

                // Offsets outside 0–23 fall outside the 24 monthly columns and are ignored.
                if (_month - _dtfrom < 0 || _month - _dtfrom >= 24)
                    continue;

                string colName;
                colName = m_unetprofit[_month - _dtfrom];

                clientRows[0][colName] = dr["unetprofit"];
            }

            foreach (DataColumn dc in clientDt.Columns)
            {
                // Allows the total row to leave the customer columns empty and the ratio cells to
                // hold DBNull.
                dc.AllowDBNull = true;
            }


            // 合計行の作成
            DataRow drSum;
            drSum = clientDt.NewRow();
            drSum["clientname"] = "総合計";
            drSum["clientshortname"] = "総合計";

            decimal[] sum = new decimal[24];

            // The total row has not been added yet, so only customer rows are summed here.
            foreach (DataRow dr in clientDt.Rows)
            {
                for (int i = 0; i < 24; i++)
                {
                    sum[i] += (decimal)dr[m_unetprofit[i]];
                }
            }
            for (int i = 0; i < 24; i++)
            {
                drSum[m_unetprofit[i]] = sum[i];
            }
            // The total row is added before the loop below, so it gets its own year totals and
            // ratios from its summed months.
            clientDt.Rows.Add(drSum);

            // 合計
            foreach (DataRow dr in clientDt.Rows)
            {
                decimal zsum = new decimal(0);
                for (int i = 0; i < 12; i++)
                {
                    zsum += ICCommons.ObjectToDecimal(dr[m_unetprofit[i]]);
                }
                dr[m_unetprofit[36]] = zsum;

                decimal tsum = new decimal(0);
                for (int i = 12; i < 24; i++)
                {
                    tsum += ICCommons.ObjectToDecimal(dr[m_unetprofit[i]]);
                }
                dr[m_unetprofit[37]] = tsum;

                // 前年比
                for (int i = 0; i < 12; i++)
                {
                    decimal zpre = ICCommons.ObjectToDecimal(dr[m_unetprofit[i]]);
                    decimal tpre = ICCommons.ObjectToDecimal(dr[m_unetprofit[i + 12]]);
                    // A ratio is left empty when either month is zero, which also avoids dividing
                    // by zero.
                    if (new decimal(0) == zpre || new decimal(0) == tpre)
                    {
                        dr[m_unetprofit[i + 24]] = DBNull.Value;
                    }
                    else
                    {
                        // Current month as a percentage of the prior-year month, e.g. 250 against
                        // 200 gives 125.
                        dr[m_unetprofit[i + 24]] = tpre / zpre * 100;
                    }
                }

                // Index 36 is zsum, 37 tsum and 38 rsum.
                int n = 36;

                decimal zrsum = ICCommons.ObjectToDecimal(dr[m_unetprofit[n]]);
                decimal trsum = ICCommons.ObjectToDecimal(dr[m_unetprofit[n + 1]]);
                if (new decimal(0) == zrsum || new decimal(0) == trsum)
                {
                    dr[m_unetprofit[n + 2]] = DBNull.Value;
                }
                else
                {
                    dr[m_unetprofit[n + 2]] = trsum / zrsum * 100;
                }
                
            }

            return clientDt;
        }


        #endregion 帳票作成

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UriageBunseki(int InsatuKubun)
        {
            InitializeComponent();
            this.InsatuKubun = InsatuKubun;

            // Print type 0 starts with the ranking report selected; every other value selects
            // annual results.
            if (InsatuKubun == 0)
            {
                this.rbJuni.IsChecked = true;
            }
            else
            {
                this.rbJiseki.IsChecked = true;
            }
        }

        /// <summary>
        /// 初期表示処理
        /// </summary>
        /// <param name="obj">対象の前画面のオブジェクト</param>
        /// <returns>対象の前画面のオブジェクト</returns>
        public override object Initialize(object obj = null)
        {
            // 処理日を表示する
            ICValidateDateText.SetValue(this.tbNengetsuFrom, ICContext.ShoriBi);
            // Both range ends start at the processing date, which gives a one-month range.
            ICValidateDateText.SetValue(this.tbNengetsuTo, ICContext.ShoriBi);

            this.tbNengetsuFrom.Focus();

            return obj;
        }

        #region イベント

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header back button shares the same guarded back logic.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンイベント
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // The wait cursor is shown while the help target is launched and restored in
                // finally even if the launch throws.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the press while another guarded action is already running.
            if (this._btnFlg)
            {
                return;
            }

            try
            {
                // Returns when IsFKeyDupe reports a duplicate key press, before the flag is set.
                if (this.IsFKeyDupe())
                {
                    return;
                }

                this._btnFlg = true;

                NavigationService.GoBack();
            }
            finally
            {
                this._btnFlg = false;
            }
        }

        /// <summary>
        /// 印刷ボタンイベント
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            // The print action is tied to the F1 key; this key is passed to the report methods for
            // the key-state calls around rendering.
            Key accKey = Key.F1;

            if (this._btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;

                if (this.IsFKeyDupe())
                {
                    return;
                }

                this._btnFlg = true;

                // 入力チェック
                if (!ICValidatorBase.Validate(this.searchArea))
                {
                    return;
                }

                if (!CommonValidate.IsValidFromTo(this.tbNengetsuFrom, this.tbNengetsuTo, "日付の範囲が正しくありません"))
                {
                    return;
                }

                if (this.rbJiseki.IsChecked.Value
                    && !CommonValidate.IsValidSpan(this.tbNengetsuFrom, this.tbNengetsuTo, 0, 12, 0, "得意先年間実績表の範囲は12か月までです"))
                {
                    return;
                }

                // 帳票の出力
                if (this.rbJuni.IsChecked.Value && !this.BtnF1Juni(accKey))
                {
                    return;
                }

                if (this.rbJiseki.IsChecked.Value && !this.BtnF1Jiseki(accKey))
                {
                    return;
                }

                this.rbJuni.Focus();
            }
            finally
            {
                // The flag is cleared through the dispatcher after the handler returns, not in
                // place, and this also happens on every early return above.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._btnFlg = false;
                }));
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region 帳票

        /// <summary>
        /// 得意先別順位表の出力
        /// </summary>
        /// <param name="accKey">押下されたキー</param>
        /// <returns>出力した場合true</returns>
        private bool BtnF1Juni(Key accKey)
        {
            // Returns false with no report when the query finds nothing, so the print handler
            // stops before moving focus.
            DataTable dt = this.SelectJuni();
            if (dt.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return false;
            }

            UriageBunsekiJuniReport report = new UriageBunsekiJuniReport();
            report.SetDataSource(dt);

            string companyName = ICCommonQuery.GetCompanyName();
            report.SetCompanyName(companyName);

            // Report rendering is bracketed by storing the F1 key state down and then up.
            this.StoreKeyStateFkeyDupeDown(accKey);
            report.Run(false);
            this.StoreKeyStateFkeyDupeUp();

            ICCommons.ShowReportViewer("得意先別順位表", report);
            return true;
        }

        /// <summary>
        /// 得意先別年間実績表の出力
        /// </summary>
        /// <param name="accKey">押下されたキー</param>
        /// <returns>出力した場合true</returns>
        private bool BtnF1Jiseki(Key accKey)
        {
            DataTable dt = this.SelectJiseki();
            if (dt.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return false;
            }

            UriageBunsekiJissekiReport report = new UriageBunsekiJissekiReport();
            // The annual report also gets the raw From and To dates along with the table.
            report.SetDataSource(dt,
                ICValidateDateText.GetValue(tbNengetsuFrom).Value,
                ICValidateDateText.GetValue(tbNengetsuTo).Value);

            string companyName = ICCommonQuery.GetCompanyName();
            report.SetCompanyName(companyName);

            this.StoreKeyStateFkeyDupeDown(accKey);
            report.Run(false);
            this.StoreKeyStateFkeyDupeUp();

            ICCommons.ShowReportViewer("得意先別年間実績表", report);
            return true;
        }

        #endregion

        #region input制御

        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text when a text box gets focus, so typing replaces the whole value.
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Selects all text again when mouse capture changes, so a click into the box does not
            // leave only part of the text selected.
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }
        #endregion
    }
}
