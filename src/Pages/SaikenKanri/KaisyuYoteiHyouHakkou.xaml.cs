/*
 * A print page for a collection-schedule report. Initialize sets both period fields to
 * ICContext.ShoriBi and clears the "include collected" checkbox. The print button validates the
 * content region, then Insatsu calls Select. Select builds one grouped query over b_Bundle with
 * its receipts, division name and client name, filtered by the period fields and the checkbox.
 * Insatsu passes the rows, the parsed period bounds and the checkbox state to KaisyuYoteiReport
 * and shows a preview. The shared _btnFlg, together with IsFKeyDupe, stops a button handler from
 * running again while another is still in progress.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;
using System.Data.SqlClient;
using System.Data;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// 回収予定表発行画面クラス
    /// </summary>
    public partial class KaisyuYoteiHyouHakkou : ICPage
    {
        #region コンストラクタ

        /// <summary>
        /// 回収予定表発行画面クラス
        /// </summary>
        public KaisyuYoteiHyouHakkou()
        {
            InitializeComponent();
        }

        #endregion

        #region 画面初期化メソッド

        /// <summary>
        /// [F1]初期化
        /// </summary>
        public override object Initialize(object obj = null)
        {
            // Both bounds start at the same processing date, so by default the range covers a
            // single value.
            tbKaisyuTukiFrom.ICSetValue(ICContext.ShoriBi);
            tbKaisyuTukiTo.ICSetValue(ICContext.ShoriBi);
            ckZumi.IsChecked = false;
            tbKaisyuTukiFrom.Focus();
            return base.Initialize(obj);
        }

        #endregion

        //◆データ取得
        private DataTable Select()
        {
            // データテーブル
            DataTable dt = new DataTable();

            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            // SQL組立
            StringBuilder sb = new StringBuilder();
            sb.Append(" SELECT ");
            sb.Append("   bb.collectdiv, dv.divName AS collectDivName ");
            sb.Append(" , mc.clientNO, mc.clientshortname AS clientname ");
            sb.Append(" , bb.pdate ");
            sb.Append(" , bb.collectdate ");
            sb.Append(" , bb.unetprofit ");
            sb.Append(" , bb.tax ");
            // The billed total is computed in SQL rather than stored. For example, unetprofit
            // 10000 and tax 1000 give a total of 11000.
            sb.Append(" , (bb.unetprofit + bb.tax) AS total ");
            sb.Append(" , MAX(tr.receiptdate) AS receiptdate ");
            // A bundle with no matching receipts has a NULL SUM from the outer join, and ISNULL
            // turns it into 0. This keeps zan equal to the total instead of becoming NULL.
            sb.Append(" , ISNULL(SUM(tr.price), 0) AS price ");
            // 請求額-入金額の算出
            sb.Append(" , ((bb.unetprofit + bb.tax) - ISNULL(SUM(tr.price), 0)) AS zan ");
            sb.Append(" FROM  b_Bundle bb ");
            // 入金
            sb.Append("      LEFT OUTER JOIN t_receipt tr ");
            sb.Append("              ON  bb.claimserial   = tr.claimserial ");
            sb.Append("              AND bb.claimclientCD = tr.claimCD ");
            // Only receipt rows whose ddate is NULL are joined, so no other receipt reduces the
            // balance. For example, a total of 11000 with joined receipts of 4000 gives zan 7000.
            sb.Append("              AND tr.ddate IS NULL ");
            // 部門
            sb.Append("      LEFT OUTER JOIN m_div dv ");
            // The division name comes only from m_div rows with divNO 12. A collectdiv with no
            // such row still returns the bundle, with collectDivName NULL.
            sb.Append("              ON  12=dv.divNO ");
            sb.Append("              AND bb.collectdiv = dv.divCD ");
            // 得意先
            sb.Append("      LEFT OUTER JOIN m_client mc ");
            sb.Append("              ON  bb.claimclientCD = mc.clientCD ");
            sb.Append(" WHERE bb.ddate IS NULL ");
            // Bundles whose billed total is exactly zero are left out of the schedule.
            sb.Append(" AND bb.unetprofit + bb.tax　<> 0 ");
            cmd.AppendQuery(sb.ToString());

            // 検索条件
            cmd.AddIsNotNullOrEmpty(" AND  bb.collectdate >= {0} ", "@from", tbKaisyuTukiFrom.Text);
            cmd.AddIsNotNullOrEmpty(" AND  bb.collectdate <= {0} ", "@to", tbKaisyuTukiTo.Text);
            // 回収済みを除く
            if (!ckZumi.IsChecked.Value)
            {
                // When the checkbox is unchecked, only bundles with collectzumif = 0 are listed.
                // When it is checked, this filter is not added and collected bundles appear too.
                cmd.AppendQuery(" AND bb.collectzumif = 0 ");
            }

            // GROUP BY is needed because receipts are aggregated per bundle with SUM and MAX.
            // Every non-aggregated select column is listed, plus kanaclientname and bbalance,
            // which ORDER BY uses. Two bundles that agree on every listed column are merged into
            // one row, and their receipts are summed together.
            cmd.AppendQuery(" GROUP BY bb.collectdiv, dv.divName, mc.clientNO, mc.clientshortname, bb.edate, bb.pdate, bb.collectdate, bb.unetprofit, bb.tax, mc.kanaclientname,bb.fbalance,bb.bbalance ");
            cmd.AppendQuery(" ORDER BY  bb.collectdiv, mc.clientNO, mc.kanaclientname, bb.collectdate, mc.clientshortname, bb.bbalance ");
            cmd.AppendQuery(" ;");

            // コネクション生成し、開く
            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();
                // DataTable.Load reads the whole result before the finally block closes the
                // connection, so the returned table does not depend on the connection staying
                // open.
                try
                {
                    // データ取得
                    dt.Load(cmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            return dt;
        }

        #region [F1]ヘッダーボタン

        /// <summary>
        /// ヘッダー部「戻る」ボタン
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            //「戻る」ボタンをクリックするメソッドに渡す
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘッダー部「ﾍﾙﾌﾟ」ボタン
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block restores the arrow cursor even when Process.Start throws.
                this.Cursor = Cursors.Wait;
                //外部ブラウザ起動
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region [F1]ボタンイベント

        /// <summary>
        /// 「戻る」ボタンイベント
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // ボタンダウン中は処理終了
            if (this._btnFlg) return;
            // The finally block clears _btnFlg on every exit from the try, including the early
            // return when IsFKeyDupe reports a held function key.
            try
            {
                // FKeyダウン中は処理終了
                if (this.IsFKeyDupe()) return;
                // ボタンフラグON
                this._btnFlg = true;

                // [F1]に戻る
                this.NavigationService.GoBack();
            }
            finally
            {
                //ボタンダウンフラグOFF
                this._btnFlg = false;
            }
        }

        #endregion

        #region [F5]ボタン

        /// <summary>
        /// 印刷ボタンイベント
        /// </summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            // アクセスキー取得
            Key accKey = Key.F1;
            // ボタンダウン中は処理終了
            if (this._btnFlg) return;
            try
            {
                // The wait cursor is set inside the try so that the finally block restores it even
                // when validation fails or printing throws.
                this.Cursor = Cursors.Wait;
                // FKeyダウン中は処理終了
                if (this.IsFKeyDupe()) return;
                // ボタンフラグON
                this._btnFlg = true;

                // 入力チェック
                if (!this.Validate()) return;

                // 印刷
                this.Insatsu(accKey);
            }
            finally
            {
                // ボタンダウンフラグOFF
                this._btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        private bool Validate()
        {
            //コンテンツ部の必須チェックを行う
            if (!ICValidatorBase.Validate(this.gdContrntsRegion)) return false;

            // The only check is the required-field validation of gdContrntsRegion. No comparison
            // between the From and To values is made here.
            return true;
        }

        #endregion

        #region [F5]印刷処理

        /// <summary>
        /// 印刷処理
        /// </summary>
        private void Insatsu(Key accKey)
        {
            //データ取得
            DataTable dt = this.Select();

            // An empty result shows the no-data message and returns before any report object is
            // created.
            if (dt.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return;
            }

            DateTime ckFrom = new DateTime();
            // If the text does not parse, TryParse sets ckFrom to default(DateTime), 0001-01-01,
            // and that value is still passed to the report. The same applies to ckTo.
            DateTime.TryParse(tbKaisyuTukiFrom.Text, out ckFrom);
            DateTime ckTo = new DateTime();
            DateTime.TryParse(tbKaisyuTukiTo.Text, out ckTo);

            // 帳票
            KaisyuYoteiReport report = new KaisyuYoteiReport();
            // 帳票にデータを詰める
            report.SetDataSource(dt, ckFrom, ckTo, ckZumi.IsChecked.Value);

            //会社名取得
            string companynm = ICCommonQuery.GetCompanyName();
            //会社名
            report.SetCompanyName(companynm);

            //Fキーの同時押しが出来ない様にする
            this.StoreKeyStateFkeyDupeDown(accKey);
            //印刷ダイアログを開かない
            report.Run(false);
            //Fキーの同時押しが出来ない様にする
            this.StoreKeyStateFkeyDupeUp();
            //帳票プレビュー
            ICCommons.ShowReportViewer("回収予定表", report);
        }

        #endregion
    }
}
