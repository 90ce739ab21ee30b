/*
 * The page takes a month range and a billing-client number range, queries SQL Server, and sends
 * the rows to one of two reports shown in a viewer. The print handler (F1) runs
 * SelectUrikakeMototyo for the ledger report, and the list handler (F2) runs SelectItiran for the
 * balance list. Both handlers follow the same order: validate the search area and both ranges,
 * check the _btnFlg guard, query, stop with a message if no rows came back, then build, run and
 * show the report. The client-number boxes fill their name labels on change, and the search
 * buttons or an arrow key open a client search dialog for one box.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Diagnostics;
using Smart.NorlaRo;
using Smart.RalvaLio.ICValidators;
using Smart.RalvaLio;
using System.Data.SqlClient;
using System.Data;
using Smart.Reports;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// UrikakeHakkou.xaml の相互作用ロジック
    /// </summary>
    public partial class UrikakeHakkou : ICPage
    {
        /// <summary>
        /// Raw text of the four search boxes. Only SelectUrikakeMototyo sets and reads these
        /// fields, and it overwrites them on each run.
        /// </summary>
        private String edate_f;
        private String edate_t;
        private String code_f;
        private String code_t;

        public UrikakeHakkou()
        {
            InitializeComponent();
        }

        #region ICPage メンバ
        /// <summary>
        /// Both month boxes start at ICContext.ShoriBi, so the default search covers that one
        /// month. The argument is returned unchanged.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            this.tbNengetsu_f.SetValue(ICContext.ShoriBi);
            this.tbNengetsu_t.SetValue(ICContext.ShoriBi);

            //　初期フォーカスセット
            this.tbNengetsu_f.Focus();

            return obj;
        }
        #endregion ICPage メンバ

        /// <summary>
        /// 売掛発行一覧表のDataTableを設定する
        /// </summary>
        /// <returns>DataTable</returns>
        private DataTable SelectItiran()
        {
            DataTable ret = new DataTable();

            String edateFrom;
            String edateTo;
            String codeFrom;
            String codeTo;

            edateFrom = tbNengetsu_f.GetValue().Value.ToString();
            edateTo = tbNengetsu_t.GetValue().Value.AddMonths(1).ToString();
            // The client numbers are the boxes' text as typed. Each AddIsNotNullOrEmpty call below
            // pairs a condition fragment with a parameter name and the value captured here.
            codeFrom = tbSeikyusakiNo_f.Text;
            codeTo = tbSeikyusakiNo_t.Text;

            // 売掛発行一覧表のDataTableを設定する
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            // メインのSQL文を設定する
            StringBuilder summarySql = new StringBuilder();
            // The FROM list at 93-96 joins b_Monthly to m_client on claimclientCD = clientCD, so
            // each row is one monthly record for a billing client. Only rows whose ddate is NULL
            // are kept.
            summarySql.Append(" SELECT ");
            summarySql.Append("   bm.edate ");
            summarySql.Append(" , mc.clientNO ");
            summarySql.Append(" , mc.clientname ");
            summarySql.Append(" , mc.clientshortname ");
            summarySql.Append(" , bm.fbalance ");
            summarySql.Append(" , bm.unetprofit ");
            summarySql.Append(" , bm.tax ");
            summarySql.Append(" , bm.cash ");
            summarySql.Append(" , bm.nacheck ");
            summarySql.Append(" , bm.nTransfer ");
            summarySql.Append(" , bm.napromissor ");
            summarySql.Append(" , bm.ndiscount ");
            summarySql.Append(" , bm.noffset ");
            // Fee and other amounts are merged into a single nafee column, with NULL read as 0. A
            // NULL fee with an other amount of 300 gives 300. The columns around it are returned
            // as stored and can still be NULL.
            summarySql.Append(" , ISNULL(bm.nafee ,0) + ISNULL(bm.nother ,0) as nafee");
            summarySql.Append(" , bm.nbalance ");
            // The cutoff day is padded to two characters. 5 becomes '005' and RIGHT keeps '05'; 20
            // becomes '0020' and RIGHT keeps '20'.
            summarySql.Append(" , RIGHT('00' + CONVERT(VARCHAR,mc.cutoffdate1),2 ) as cutoffdate");
            // Each part is wrapped in ISNULL, so a missing amount counts as 0 and ntotal is never
            // NULL, as in the nafee column above.
            summarySql.Append(" , ISNULL(bm.cash ,0) + ISNULL(bm.nacheck ,0) + ISNULL(bm.nTransfer ,0) + ISNULL(bm.napromissor ,0) + ISNULL(bm.noffset ,0) + ISNULL(bm.ndiscount ,0) + ISNULL(bm.nafee ,0) + ISNULL(bm.nother ,0) AS ntotal ");
            summarySql.Append(" , bm.nsales ");
            summarySql.Append(" , bm.ureturn ");
            summarySql.Append(" , bm.udiscount ");
            summarySql.Append(" FROM b_Monthly bm ");
            summarySql.Append("    , m_client    mc ");
            summarySql.Append(" WHERE bm.ddate IS NULL ");
            summarySql.Append("   AND bm.claimclientCD = mc.clientCD ");
            cmd.AppendQuery(summarySql.ToString());

            cmd.AddIsNotNullOrEmpty(" AND bm.edate >= {0} ", "@datefrom", edateFrom);

              cmd.AddIsNotNullOrEmpty(" AND bm.edate < {0} ", "@dateto", edateTo);

              cmd.AddIsNotNullOrEmpty(" AND mc.clientNO >= {0} ", "@codefrom", codeFrom);
            
              cmd.AddIsNotNullOrEmpty(" AND mc.clientNO <= {0} ", "@codeto", codeTo);
            // 残高・売上のいずれかがある請求先に絞り込む
            cmd.AppendQuery("   AND ( bm.nbalance <> 0 ");
            cmd.AppendQuery("   OR bm.fbalance <> 0 ");
            cmd.AppendQuery("   OR bm.unetprofit <> 0 )");
            // Rows reach the report grouped by month and then client number. The name columns and
            // claimclientCD only break ties.
            cmd.AppendQuery(" ORDER BY bm.edate, mc.clientNO, mc.kanaclientname, mc.clientname, mc.clientshortname, bm.claimclientCD ;");
            // 使用するコネクションを渡しSqlCommandを実行。
            // returnでDataTableが返される。
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                // DataTable.Load reads every row before the finally closes the connection, so the
                // returned table needs no open connection. The using block also disposes the
                // connection on any exit.
                cn.Open();
                try
                {
                    ret.Load(cmd.ExecuteReader(cn));

                }
                finally
                {
                    cn.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// 売掛元帳のDataTableを設定する
        /// </summary>
        /// <returns>DataTable</returns>
        private DataTable SelectUrikakeMototyo()
        {
            DataTable ret = new DataTable();

            #region ★SQL作成
            // 売掛元帳のDataTableを設定する

            edate_f = tbNengetsu_f.Text;
            // The month text is used as typed, and '/01' is appended when the parameters are added
            // at 162-163. The text must therefore become a date SQL Server can convert once '/01'
            // is added.
            edate_t = tbNengetsu_t.Text;
            code_f = tbSeikyusakiNo_f.Text;
            code_t = tbSeikyusakiNo_t.Text;

            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            StringBuilder mainSql = new StringBuilder();
            // Three branches are unioned and tagged by type. '0' is one carry-forward row per
            // billing client, taken from the b_Monthly row whose pdate lies between one month
            // before @fromDate and the day before it; only this row carries fbalance. '1' holds
            // t_sale lines and '2' holds t_receipt lines, each dated from @fromDate to
            // dateadd(mm,1,@toDate)-1, the last day of the To month. Receipt rows take their item
            // name from m_div entries with divNO 16 through a left join, so a missing entry gives
            // a NULL name rather than dropping the receipt.
            mainSql.Append("\r\nSELECT \r\n\tp.claimclientCD,\t--得意先CD\r\n    p.clientNO,         --得意先番号\r\n\tp.clientshortname,\t--得意先名\r\n\tp.type,\r\n\tp.sdate,\t\t--処理日\r\n\tp.denpyoNO,\t\t--伝票番号\r\n\tp.detailsNO,\t--明細番号\r\n\tp.denpyoNO_p,\t--伝票番号レポート用\r\n\t\r\n\tp.procdate,\t\t--年月日\r\n\tp.dealdiv,\r\n\tp.itemname,\t\t--商品名\r\n\tp.sunpo,\r\n\t\r\n\tp.saleamout,\t--数量\r\n\tp.saleprice,\t--単価\r\n\tp.saletotal,\t--金額\r\n\tp.receiptPrice,\t--入金金額\r\n\tp.fbalance,\t\t--前月末残高\r\n\tp.cutoffdate\t--締日\r\nfrom \r\n\t( \r\n\t\t( \r\n\t\t\tselect \r\n\t\t\t\tbm.claimclientCD,\r\n                mc.clientNO,\r\n\t\t\t\tmc.clientshortname,\r\n\t\t\t\t'0' type,\r\n\t\t\t\tbmg.sdate,\r\n\t\t\t\tNULL denpyoNO,\r\n\t\t\t\t0 detailsNO,\r\n\t\t\t\t'' as denpyoNO_p,\r\n\t\t\t\t\r\n\t\t\t\tNULL procdate,\r\n\t\t\t\tNULL dealdiv,\r\n\t\t\t\t'＊＊＊　前月繰越　＊＊＊' itemname,\r\n\t\t\t\tNULL sunpo,\r\n\t\t\t\t\r\n\t\t\t\tNULL saleamout,\r\n\t\t\t\tNULL saleprice,\r\n\t\t\t\tNULL saletotal,\r\n\t\t\t\tNULL receiptPrice,\r\n\t\t\t\tbm.fbalance,\r\n\t\t\t\tRIGHT('00' + CONVERT(VARCHAR,mc.cutoffdate1),2 ) as cutoffdate\r\n\t\t\tfrom \r\n\t\t\t\tb_Monthly bm,\r\n\t\t\t\t( select claimclientCD, pdate sdate from b_Monthly where ddate IS NULL AND pdate BETWEEN dateadd(mm, -1, @fromDate) and CAST(@fromDate AS datetime)-1 ) bmg,\r\n\t\t\t\t( select clientCD, clientNO, clientshortname, cutoffdate1 from m_client ) mc \r\n\t\t\twhere \r\n\t\t\t\tbm.ddate IS NULL \r\n\t\t\t\tAND bm.claimclientCD = bmg.claimclientCD \r\n\t\t\t\tAND bm.claimclientCD = mc.clientCD \r\n\t\t\t\tAND bm.pdate = bmg.sdate \r\n\t\t) \r\n\t\tUNION \r\n\t\t\t( \r\n\t\t\t\tselect \r\n\t\t\t\t\tmc.claimclientCD,\r\n                    mc2.clientNO,\r\n\t\t\t\t\tmc.clientshortname,\r\n\t\t\t\t\t'1' type,\r\n\t\t\t\t\tts.saledate as sdate,\r\n\t\t\t\t\tts.saleNO as denpyoNO,\r\n\t\t\t\t\tts.detailsNO,\r\n\t\t\t\t\tCONVERT(varchar, ts.saleNO)+'-'+CONVERT(varchar, ts.detailsNO) as denpyoNO_p,\r\n\t\t\t\t\t\t\r\n\t\t\t\t\tCONVERT(VARCHAR,ts.saledate,111) procdate,\r\n\t\t\t\t\t'21' dealdiv,\r\n\t\t\t\t\tts.itemname,\r\n\t\t\t\t\tNULL sunpo,\r\n\t\t\t\t\t\r\n\t\t\t\t\tts.saleamout,\r\n\t\t\t\t\tts.saleprice,\r\n\t\t\t\t\tts.total as saletotal,\r\n\t\t\t\t\tNULL receiptPrice,\r\n\t\t\t\t\tNULL fbalance, \r\n\t\t\t\t\tRIGHT('00' + CONVERT(VARCHAR,mc.cutoffdate1),2 ) as cutoffdate\r\n\t\t\t\tfrom \r\n\t\t\t\t\tt_sale ts,\r\n\t\t\t\t\t(select claimclientCD, clientCD, clientNO, clientshortname, cutoffdate1 from m_client) mc,\r\n                    (select clientCD, clientNO from m_client) mc2\r\n\t\t\t\tWHERE \r\n\t\t\t\t\tts.ddate IS NULL \r\n\t\t\t\t\tAND ts.clientCD = mc.clientCD \r\n                    AND mc.claimclientCD = mc2.clientCD\r\n\t\t\t\t\tAND saledate BETWEEN @fromDate and dateadd(mm, 1, @toDate)-1 \r\n\t\t\t)\r\n\t\tUNION \r\n\t\t\t( \r\n\t\t\t\tselect \r\n\t\t\t\t\tmc.claimclientCD,\r\n                    mc2.clientNO,\r\n\t\t\t\t\tmc.clientshortname as suppliername,\r\n\t\t\t\t\t'2' type,\r\n\t\t\t\t\treceiptdate as sdate,\r\n\t\t\t\t\ttr.receiptNO as denpyoNO,\r\n\t\t\t\t\ttr.detailsNO,\r\n\t\t\t\t\tCONVERT(varchar, tr.receiptNO)+'-'+CONVERT(varchar, tr.detailsNO) denpyoNO_p,\r\n\t\t\t\t\t\r\n\t\t\t\t\tCONVERT(VARCHAR,tr.receiptdate,111) procdate,\r\n\t\t\t\t\ttr.dealdiv,\r\n\t\t\t\t\td16.divname as itemname,\r\n\t\t\t\t\tNULL sunpo,\r\n\t\t\t\t\t\r\n\t\t\t\t\tNULL saleamout,\r\n\t\t\t\t\tNULL saleprice,\r\n\t\t\t\t\tNULL saletotal,\r\n\t\t\t\t\ttr.price receiptPrice,\r\n\t\t\t\t\tNULL fbalance,\r\n\t\t\t\t\tRIGHT('00' + CONVERT(VARCHAR,mc.cutoffdate1),2 ) as cutoffdate \r\n\t\t\t\tfrom \r\n\t\t\t\t\tt_receipt tr\r\n\t\t\t\t\tLEFT OUTER JOIN m_div d16 ON d16.divNO = 16 AND d16.divCD = tr.dealdiv , \t\t\t\t\t\r\n\t\t\t\t\t(select claimclientCD, clientCD, clientNO, clientshortname, cutoffdate1 from m_client) mc,\r\n                    (select clientCD, clientNO from m_client) mc2\r\n\t\t\t\tWHERE \r\n\t\t\t\t\ttr.ddate IS NULL \r\n\t\t\t\t\tAND tr.claimCD = mc.clientCD \r\n                    AND mc.claimclientCD = mc2.clientCD\r\n\t\t\t\t\tAND receiptdate BETWEEN @fromDate and dateadd(mm, 1, @toDate)-1 \r\n\t\t\t)\r\n\t)p \r\n");

            // In the sales and receipt branches, mc matches the client on the transaction and mc2
            // looks up the number of that client's billing client. p.clientNO is therefore always
            // a billing-client number, while clientshortname is the transacting client's name.
            // UNION takes column names from its first branch, so the receipt branch's suppliername
            // alias still appears as p.clientshortname. Plain UNION also merges rows that are
            // identical in every column.
            cmd.AppendQuery(mainSql.ToString());

            // The always-true condition lets each optional AND be appended without checking
            // whether an earlier condition exists.
            cmd.AppendQuery("WHERE 1=1");

            // The range filters the billing-client number produced by mc2, so a sale to a client
            // falls under its billing client's number.
            cmd.AddIsNotNullOrEmpty(" AND p.clientNO >= {0} ", "@codefrom", code_f);

            cmd.AddIsNotNullOrEmpty(" AND p.clientNO <= {0} ", "@codeto", code_t);

            // Lines whose amount is NULL or zero are dropped. A carry-forward row with a zero
            // balance or a sale totalling 0 does not appear.
            cmd.AppendQuery(" AND( (p.saletotal IS not NULL AND p.saletotal <> 0) OR (p.receiptPrice IS not NULL AND p.receiptPrice <> 0) OR (p.fbalance IS not NULL AND p.fbalance <> 0) )");

            // Ordering by client and then date puts the carry-forward row before the period's
            // lines, because its sdate lies in the previous month. Voucher and detail numbers
            // order lines that share a date.
            cmd.AppendQuery(" order by clientNO, sdate, denpyoNO, detailsNO ");
            // With a From text of year/month Y, @fromDate becomes the string Y + '/01', and the
            // SQL converts it to a date wherever it is used.
            cmd.AddParameter("@fromDate", edate_f + "/01");
            cmd.AddParameter("@toDate", edate_t + "/01");
            cmd.AddParameter("@fromCD", code_f);
            cmd.AddParameter("@toCD", code_t);
            #endregion

            // 使用するコネクションを渡しSqlCommandを実行。
            // returnでDataTableが返される。
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                // Same open, load and close pattern as in SelectItiran.
                cn.Open();
                try
                {
                    ret.Load(cmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// 「開始請求先番号」変更後イベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void tbSeikyusakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // 該当する請求先名がある場合は名称を設定する
            ICCommonQuery.SetClientRNameOnly(this.tbSeikyusakiNo_f, this.tbSeikyusakiName_f);
        }

        /// <summary>
        /// 「終了請求先番号」変更後イベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void tbSeikyusakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            // 該当する請求先名がある場合は名称を設定する
            ICCommonQuery.SetClientRNameOnly(this.tbSeikyusakiNo_t, this.tbSeikyusakiName_t);
        }

        /// <summary>
        /// 入力欄にフォーカスが移ったとき、入力値を全選択する
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text on focus lets a new value replace the old one without
            // clearing it first.
            if (sender is TextBox)
            {
                TextBox tbwk = (TextBox)sender;
                tbwk.SelectAll();
            }
        }

        /// <summary>
        /// IsMouseCaptured プロパティが変わったときに発生するイベント。
        /// マウスクリック対応
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Selecting again when mouse capture changes keeps the text selected after a click,
            // which would otherwise move the caret.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        #region ボタンイベント
        /// <summary>
        /// 開始請求先ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnSeikyusaki_f_Click(object sender, RoutedEventArgs e)
        {
            // ボタン連打チェック
            if (this._btnFlg) return;

            // The finally clears _btnFlg on every exit, including an early return from IsFKeyDupe
            // or an exception from the dialog.
            try
            {
                #region F1,F2,F3キー重複チェック
                if (this.IsFKeyDupe()) return;
                #endregion

                // ボタンの二度押し禁止
                this._btnFlg = true;


                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_f);
            }
            finally
            {
                // ボタンの二度押し禁止
                this._btnFlg = false;
            }
        }

        /// <summary>
        /// 終了請求先ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnSeikyusaki_t_Click(object sender, RoutedEventArgs e)
        {
            // ボタン連打チェック
            if (this._btnFlg) return;

            // Same guard as the From button, applied to the To number box.
            try
            {
                #region F1,F2,F3キー重複チェック
                if (this.IsFKeyDupe()) return;
                #endregion

                // ボタンの二度押し禁止
                this._btnFlg = true;


                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_t);
            }
            finally
            {
                // ボタンの二度押し禁止
                this._btnFlg = false;
            }
        }
        #endregion ボタンイベント

        /// <summary>
        /// 得意先番号にカーソルがある状態で矢印下キー押下時のイベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void tbSeikyusakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            // The dialog targets whichever number box raised the event, so one handler serves both
            // boxes. The cast requires the sender to be an ICTextBox.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// ヘッダの戻るボタン押下
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // Delegating keeps the header button under the same _btnFlg and function-key checks as
            // F8.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタン押下
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // The finally restores the cursor even if starting the help URL throws.
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [F8]戻るボタン押下
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // ボタン連打チェック
            if (this._btnFlg) return;

            try
            {
                #region F1,F2,F3キー重複チェック
                if (this.IsFKeyDupe()) return;
                #endregion

                // ボタンの二度押し禁止
                this._btnFlg = true;

                // 前画面に戻る
                this.NavigationService.GoBack();
            }
            finally
            {
                // ボタンの二度押し禁止
                this._btnFlg = false;
            }
        }

        /// <summary>
        /// [F1]印刷ボタン押下
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            #region F1,F2,F3キー重複チェック対応
            // This key is passed to StoreKeyStateFkeyDupeDown around rpt.Run.
            Key FKeyDown = Key.F1;
            #endregion

            // 入力チェック
            bool isValid = this.searchArea.Validate(); // 検索範囲に入力規則違反がないか検証する

            // Each later check runs only when the earlier ones pass. On any failure the handler
            // returns before touching _btnFlg or the cursor.
            if (isValid)
            {
                // 日付範囲入力チェック
                isValid &= CommonValidate.IsValidFromTo(tbNengetsu_f, tbNengetsu_t, "日付の範囲が正しくありません");
            }
            if (isValid)
            {
                // 請求先範囲入力チェック
                isValid &= CommonValidate.IsValidFromTo(tbSeikyusakiNo_f, tbSeikyusakiNo_t, "請求先の範囲が正しくありません");
            }
            //　エラー状態の場合は、処理停止
            if (!isValid) return;

            // ボタン連打チェック
            if (this._btnFlg) return;

            try
            {
                // カーソルを「砂時計」にする
                this.Cursor = Cursors.Wait;

                #region F1,F2,F3キー重複チェック
                // Returning here still runs the finally, which restores the cursor and queues the
                // flag reset.
                if (this.IsFKeyDupe()) return;
                #endregion

                // ボタンの二度押し禁止
                this._btnFlg = true;

                // This call also refreshes the edate_f, edate_t, code_f and code_t fields from the
                // boxes.
                DataTable dtUrikakeHakkou = SelectUrikakeMototyo();

                //　0件エラー
                if (dtUrikakeHakkou.Rows.Count == 0)
                {
                    // The return still passes through the finally, so the cursor and _btnFlg are
                    // reset after the no-data message.
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // レポートをインスタンス化
                UrikakeMototyoReport rpt = new UrikakeMototyoReport();
                // レポートにDataTableをセットする
                rpt.SetDataSource(dtUrikakeHakkou, tbNengetsu_f.GetValue().Value, tbNengetsu_t.GetValue().Value);

                //会社名取得
                string kaishaNM = ICCommonQuery.GetCompanyName();
                // Report setup, company name, then Run, with the F1 key state stored before Run
                // and restored after it.
                rpt.SetCompanyName(kaishaNM);
                // F1キーのみ退避
                StoreKeyStateFkeyDupeDown(FKeyDown);

                // レポートを実行する
                rpt.Run(false);

                // F1キーのみ退避を戻す
                StoreKeyStateFkeyDupeUp();

                // レポートを表示
                ICCommons.ShowReportViewer("売掛元帳", rpt);

                // 最初の入力欄にフォーカスする
                tbNengetsu_f.Focus();
            }
            finally
            {
                // The flag is cleared through Dispatcher.BeginInvoke, so the reset waits behind
                // work already queued on the dispatcher. Clicks or keys queued while the report
                // ran still see the flag set and are ignored. The cursor is restored at once.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // ボタンの二度押し禁止
                    this._btnFlg = false;
                }));

                // カーソルを「矢印」に戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [F2]一覧ボタン押下
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnInsatuItiran_Click(object sender, RoutedEventArgs e)
        {
            #region F1,F2,F3キー重複チェック対応
            // The list handler passes F1 as well, around its own rpt.Run.
            Key FKeyDown = Key.F1;
            #endregion

            // 入力チェック
            bool isValid = this.searchArea.Validate(); // 検索範囲に入力規則違反がないか検証する

            if (isValid)
            {
                // 日付範囲入力チェック
                isValid &= CommonValidate.IsValidFromTo(this.tbNengetsu_f, this.tbNengetsu_t, "日付の範囲が正しくありません");
            }
            if (isValid)
            {
                // 請求先範囲入力チェック
                isValid &= CommonValidate.IsValidFromTo(this.tbSeikyusakiNo_f, this.tbSeikyusakiNo_t, "請求先の範囲が正しくありません");
            }

            //　エラー状態の場合は、処理停止
            if (!isValid) return;

            // ボタン連打チェック
            if (this._btnFlg) return;

            try
            {
                // カーソルを「砂時計」にする
                this.Cursor = Cursors.Wait;

                #region F1,F2,F3キー重複チェック
                if (this.IsFKeyDupe()) return;
                #endregion

                // ボタンの二度押し禁止
                this._btnFlg = true;


                // SelectItiran reads the boxes through GetValue and Text directly and does not
                // touch the edate_f and code_f fields.
                DataTable dtSaikenShimeSeikyuIchiran = SelectItiran();

                //　0件エラー
                if (dtSaikenShimeSeikyuIchiran.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // レポートをインスタンス化
                UrikakeZandakaItiranReport rpt = new UrikakeZandakaItiranReport();
                // レポートにDataTableをセットする
                rpt.SetDataSource(dtSaikenShimeSeikyuIchiran);

                //会社名取得
                string kaishaNM = ICCommonQuery.GetCompanyName();
                rpt.SetCompanyName(kaishaNM);

                // F1キーのみ退避
                StoreKeyStateFkeyDupeDown(FKeyDown);

                // レポートを実行する
                rpt.Run(false);

                // F1キーのみ退避を戻す
                StoreKeyStateFkeyDupeUp();

                // レポートを表示
                ICCommons.ShowReportViewer("売掛残高一覧表", rpt);

                // 最初の入力欄にフォーカスする
                tbNengetsu_f.Focus();
            }
            finally
            {
                // Same deferred flag reset as in the print handler, so input queued during the
                // report is ignored.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // ボタンの二度押し禁止
                    this._btnFlg = false;
                }));

                // カーソルを「矢印」に戻す
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
