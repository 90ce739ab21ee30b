/*
 * Builds receipt printouts for billing bundles filtered by billing month, cutoff date and an
 * optional client-number range. On print, the handler passes the shared _btnFlg re-entry flag, the
 * duplicate F-key check and the content-grid validation, then Insatsu fetches rows through
 * Src_Ryosyusyo and shows the report in the viewer. Src_Ryosyusyo runs the bundle query and
 * reserves a block of receipt numbers in one transaction, then numbers each row. The blank-print
 * button runs the same report with no data and without touching the receipt counter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;
using Smart.Reports;
using Smart.RalvaLio;
using ICValidators = Smart.RalvaLio.ICValidators;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// RyousyuSyoHakkou.xaml の相互作用ロジック
    /// </summary>
    public partial class RyousyuSyoHakkou : ICPage
    {


        public RyousyuSyoHakkou()
        {
            InitializeComponent();
        }

        #region 初期化

        /// <summary>
        /// ページの初期処理
        /// </summary>
        public override object Initialize(object obj = null)
        {
            // The billing month starts as the first day of the processing date's month, so day 17
            // of a month becomes day 1 of that month.
            DateTime date = ICContext.ShoriBi;
            date = new DateTime(date.Year, date.Month, 1);
            this.tbSeikyuNengetsu.ICSetValue(date);

            // The default cutoff date is derived from the processing date by
            // ICCommons.Last5or10Day.
            this.tbShimeBi.ICSetValue(ICCommons.Last5or10Day(ICContext.ShoriBi));

            // Checked by default; when unchecked, both print paths call UndisplayedKaisyubi on the
            // report before running it.
            this.ckKaisyubi.IsChecked = true;////// 20150728 追加

            this.tbSeikyuNengetsu.Focus();
            return base.Initialize(obj);
        }

        #endregion 初期化

        #region　請求先コード

        /// <summary>
        /// 請求先コード change
        /// </summary>
        private void tbSeikyusakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // Each edit of the start code refreshes the matching name box through
            // SetClientRNameOnly.
            ICCommonQuery.SetClientRNameOnly(tbSeikyusakiNo_f, tbSeikyusakiName_f);
        }

        /// <summary>
        /// 請求先コード change
        /// </summary>
        private void tbSeikyusakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetClientRNameOnly(tbSeikyusakiNo_t, tbSeikyusakiName_t);
        }

        #endregion　請求先コード

        #region 汎用コンストラクタ(TextBox)

        /// <summary>
        /// IsFocusedChanged
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text on focus lets new input replace the old value instead of
            // being inserted into it.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// IsFocusedChanged
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Repeats the select-all when mouse capture changes, so a box entered by clicking also
            // ends up fully selected.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        #endregion 汎用コンストラクタ(TextBox)

        #region 汎用コンストラクタ(ボタン)

        /// <summary>
        /// Button 開始請求 表示
        /// </summary>
        private void btnSeikyusaki_f_Click(object sender, RoutedEventArgs e)
        {
            // _btnFlg is shared by every guarded button handler, so a click is dropped while
            // another handler is still running.
            if (this._btnFlg)
            {
                return;
            }

            try
            {
                // This runs before the flag is set; an early return still passes through finally,
                // which only clears the flag.
                if (this.IsFKeyDupe())
                {
                    return;
                }
                this._btnFlg = true;

                //請求先コードを検索します
                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_f);////// 20150810 変更
            }
            finally
            {
                // Clearing the flag in finally keeps the buttons usable even if the search dialog
                // throws.
                this._btnFlg = false;
            }

        }

        /// <summary>
        /// Button 終了請求 表示
        /// </summary>
        private void btnSeikyusaki_t_Click(object sender, RoutedEventArgs e)
        {
            if (this._btnFlg)
            {
                return;
            }

            try
            {
                if (this.IsFKeyDupe())
                {
                    return;
                }
                this._btnFlg = true;

                //請求先コードを検索します
                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_t);////// 20150810 変更
            }
            finally
            {
                this._btnFlg = false;
            }

        }

        /// <summary>
        /// KeyUp
        /// </summary>
        private void tbSeikyusakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            //請求先コードを検索します
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The Up key opens the client search for whichever box raised the event; the cast
                // requires the sender to be an ICTextBox.
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);////// 20150810 変更
            }
        }

        #endregion 汎用コンストラクタ(ボタン)

        #region F1セットアップ

        /// <summary>
        /// Button 戻る
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // Delegating to btnModoru_Click puts the header button behind the same re-entry and
            // duplicate-key guards.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// Button ヘルプ 表示
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // The help address is handed to the shell, and the finally block restores the
                // cursor even if Process.Start throws.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Button 戻る
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            if (this._btnFlg)
            {
                return;
            }

            try
            {
                if (this.IsFKeyDupe())
                {
                    return;
                }
                this._btnFlg = true;

                this.NavigationService.GoBack();
            }
            finally
            {
                this._btnFlg = false;
            }
        }

        #endregion F1セットアップ

        #region F9_印刷プレビュー

        /// <summary>
        /// 印刷処理
        /// </summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            // The fixed key is passed to Insatsu, which records it as held down while the report
            // runs.
            Key accKey = Key.F1;

            if (this._btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe())
                {
                    return;
                }

                this._btnFlg = true;

                // Validation happens after the flag is set, so a failed check still returns
                // through finally and resets the flag and cursor.
                if (!this.Validate())
                {
                    return;
                }

                this.Insatsu(accKey);
            }
            finally
            {
                this._btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Validate処理
        /// </summary>
        private bool Validate()
        {
            // Runs every validator under the content grid; any failure stops the print.
            if (!ICValidators.ICValidatorBase.Validate(this.gdContrntsRegion))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 印刷処理
        /// </summary>
        private void Insatsu(Key accKey)
        {
            //------データ取得
            DataTable dtResult = this.Src_Ryosyusyo();

            // By this point Src_Ryosyusyo has already committed the counter update; with zero rows
            // it writes back the same value (no + 0).
            if (dtResult.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return;
            }

            // The report is bound to the table whose no column already holds six-digit receipt
            // numbers.
            RyousyuSyoReport report = new RyousyuSyoReport();

            report.SetDataSource(dtResult);

            // The checkbox state decides whether the collection date is shown on the receipt.
            if (!ckKaisyubi.IsChecked.Value)
            {
                report.UndisplayedKaisyubi();
            }

            //キー状態格納(キーダウン中)
            this.StoreKeyStateFkeyDupeDown(accKey);
            //ページ印刷する時
            report.Run(false);
            //キー状態格納を解除(キー解放後)
            this.StoreKeyStateFkeyDupeUp();

            //------印刷
            ICCommons.ShowReportViewer("領収書", report);
        }

        /// <summary>
        /// Button 空印刷処理
        /// </summary>
        private void btnKaraInsatu_Click(object sender, RoutedEventArgs e)
        {
            // A blank receipt uses no query and no data source, so it consumes no receipt numbers.
            RyousyuSyoReport report = new RyousyuSyoReport();

            if (!ckKaisyubi.IsChecked.Value)
            {
                report.UndisplayedKaisyubi();
            }

            report.Run(false);
            // Clears the stored F-key state after the run, as Insatsu does.
            this.StoreKeyStateFkeyDupeUp();

            //------印刷
            ICCommons.ShowReportViewer("領収書", report);
        }
        #endregion F9_印刷プレビュー
        #region 検索用Sql

        /// <summary>
        /// データソースセットUCC
        /// </summary>
        private DataTable Src_Ryosyusyo()
        {
            // Holds the counter read from t_receiptno; the numbering loop at the end of this
            // method increments it once per result row.
            long no = 0;
            DataTable dtresult = new DataTable();

            // One connection and one transaction cover the bundle query, the locked counter read
            // and the counter update.
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();

                try
                {
                    using (SqlTransaction tran = cn.BeginTransaction())
                    {
                        try
                        {
                            var cmd = ICSqlClient.CreateBuilder();

                            StringBuilder sql = new StringBuilder();
                            sql.Append(" SELECT ");
                            // A varchar placeholder gives the no column a string type, so the
                            // zero-padded numbers assigned later can be stored as text.
                            sql.Append("  CONVERT(VARCHAR, 0) as no ");////// 20150701 追加
                            sql.Append(" , mc.clientname as seikyuName ");
                            sql.Append(" , mc.clientNO as seikyuNo ");

                            // Amount and tax are turned into display text: CONVERT style 1, with
                            // '.00' removed, a leading backslash and a trailing '-'.
                            sql.Append(" , '\\' + REPLACE(CONVERT(varchar,bb.unetprofit ,1),'.00','') + '-' as unetprofit ");////// 20150623 変更
                            sql.Append(" , '\\' + REPLACE(CONVERT(varchar,bb.tax ,1),'.00','') + '-' as  tax ");////// 20150623 変更
                            // Only the total stays numeric; it is the sum of the two raw columns,
                            // not of the formatted text.
                            sql.Append(" , bb.unetprofit + bb.tax  AS total ");

                            sql.Append(" , bb.smonth as smonth ");
                            sql.Append(" , bb.collectdate ");

                            sql.Append(" , ctrl.companyName as companyName ");
                            // The postal mark and postcode are prefixed to the first address line.
                            sql.Append(" , '〒' + ctrl.post + ctrl.adr1 + ' ' as adr1 ");////// 20150623 変更
                            sql.Append(" , ctrl.adr2 as adr2 ");
                            sql.Append(" , ctrl.tel as tel ");
                            sql.Append(" , ctrl.FAX as FAX ");

                            // Comma-style joins: the WHERE clause links bundles to clients, and
                            // m_control is matched on loginID, so every row carries the same
                            // issuer details.
                            sql.Append(" FROM  b_Bundle bb, m_client mc , m_control ctrl ");

                            sql.Append(" WHERE bb.claimclientCD = mc.clientCD ");
                            // Bundle or client rows whose ddate is set are left out.
                            sql.Append(" AND   bb.ddate IS NULL AND mc.ddate IS NULL ");
                            // Only clients whose recieptdiv equals the parameter value 1, set
                            // further down, are included.
                            sql.Append(" AND   mc.recieptdiv = @recieptdiv ");
                            // Bundles whose amount plus tax is null or zero produce no receipt.
                            sql.Append(" AND   (bb.unetprofit + bb.tax is not null and bb.unetprofit + bb.tax <> 0) ");////// 20150624 追加
                            sql.Append(" AND   ctrl.loginID = @loginID ");

                            cmd.AppendQuery(sql.ToString());

                            //締日
                            cmd.AddIsNotNullOrEmpty(" AND bb.cutoffdate = {0} ", "@cutoffdate", this.tbShimeBi.Text);

                            //請求年月
                            cmd.AddIsNotNullOrEmpty(" AND bb.smonth = {0} ", "@smonth", ICValidators.ICValidateDateText.GetValue(this.tbSeikyuNengetsu));

                            //請求先
                            cmd.AddIsNotNullOrEmpty(" AND  mc.clientNO >= {0} ", "@from", this.tbSeikyusakiNo_f.Text);
                            // Each range bound is added only when its box has text, so a blank
                            // start or end leaves that side of the range open.
                            cmd.AddIsNotNullOrEmpty(" AND  mc.clientNO <= {0} ", "@to", this.tbSeikyusakiNo_t.Text);


                            // ログインID
                            cmd.AddParameter("@loginID", ICAppConfigs.LoginID);
                            // Both fixed parameters are added after the optional filters and are
                            // used by the base WHERE clause.
                            cmd.AddParameter("@recieptdiv", 1);

                            // Order By
                            cmd.AppendQuery(" ORDER BY mc.clientNO ");////// 20150727 変更
                            // Ordering by client number keeps receipt numbers ascending in the
                            // same order.
                            cmd.AppendQuery(" ;");

                            // Rows are read inside the transaction, before the counter is locked
                            // and advanced.
                            dtresult.Load(cmd.ExecuteReader(tran));

                            // 領収書No
                            var cmdReceiptNo = ICSqlClient.CreateBuilder();
                            // UPDLOCK and ROWLOCK hold the counter row until commit, so another
                            // session cannot read the same value before this update.
                            cmdReceiptNo.AppendQuery("SELECT receiptNO AS no FROM t_receiptno WITH(UPDLOCK, ROWLOCK) ; ");
                            // A null or non-numeric counter value falls back to 0, so numbering
                            // starts at 1.
                            if (!long.TryParse(ICCommons.ObjectToString(cmdReceiptNo.ExecuteScalar(tran)), out no))
                            {
                                no = 0;
                            }

                            // ---領収書No更新 20150707 追加
                            var cmdUpdate = ICSqlClient.CreateBuilder();
                            cmdUpdate.AppendQuery("UPDATE t_receiptno SET receiptNO = @no ; ");
                            // The counter moves ahead by the row count: a stored 120 with 3 rows
                            // becomes 123, and the rows get 121, 122 and 123.
                            cmdUpdate.AddParameter("@no", (no + dtresult.Rows.Count));
                            cmdUpdate.ExecuteNonQuery(tran);

                            // The commit makes the reserved block permanent even if the report
                            // later fails.
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Rolling back undoes the counter update, and the rethrow passes the
                            // error to the caller.
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    cn.Close();
                }
            }

            // 領収書No 設定
            dtresult.Columns["no"].ReadOnly = false;
            // Numbering happens after the connection is closed, using the value read inside the
            // transaction.
            foreach (DataRow r in dtresult.Rows)
            {
                // Pre-increment gives the first row no + 1, matching the block reserved above.
                r["no"] = ++no;

                // Padding with six zeros and keeping the last six characters turns 121 into
                // "000121"; only the last six digits of larger numbers are kept.
                string strno = "000000" + r["no"].ToString();
                r["no"] = strno.Substring(strno.Length - 6, 6);
            }

            // The caller receives the numbered rows, or an empty table when nothing matched.
            return dtresult;
        }
        #endregion 検索用Sql
    }
}
