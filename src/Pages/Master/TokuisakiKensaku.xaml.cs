/*
 * Runs a WPF popup that searches the client master table (m_client) by what the user types in the
 * text boxes, shows the hits in a grid, and hands a chosen row back to the caller. make_list
 * builds a single SELECT that joins the billing client and seven m_div label lookups. It adds
 * filter fragments built from the input boxes, and its result feeds all three of search, CSV
 * download and print. The static ShowDialog stores a static flag before showing the window, and
 * the Loaded handler reads that flag to show or hide the download and print buttons.
 * SaveRowAndClose stores the picked row in _selected so ShowDialog can return it after the dialog
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.Master
{
    /// <summary>
    /// TokuisakiKensaku.xaml の相互作用ロジック
    /// </summary>
    public partial class TokuisakiKensaku : ICPopupWindow
    {
        //ダウンロードボタンと印刷ボタンの表示・非表示用
        static public bool _ps_isButtonVisibility = false;

        /// <summary>
        /// Row picked in the grid. Only SaveRowAndClose sets it, and the static ShowDialog reads it
        /// after the dialog returns, so it stays null if the window closes any other way.
        /// </summary>
        DataRow _selected = null;


        /// <summary>
        /// 得意先マスタ画面に表示する一覧を取得する
        /// </summary>
        /// <returns>得意先マスタ画面に表示する一覧</returns>
        public DataTable make_list()
        {
            // When the query matches nothing, this stays an empty table rather than null; the
            // download and print handlers test Rows.Count for that case.
            DataTable ret = new DataTable();

            // Collects the SQL text and its parameters. Fragments are appended in call order after
            // the base query, so ORDER BY has to be the last thing appended.
            ICSqlCommand icsqlbd = ICSqlClient.CreateBuilder();

            StringBuilder sql = new StringBuilder();

            // The WHERE keeps only rows whose ddate is null, so every later fragment starts with
            // AND. The self-join on claimclientCD supplies the billing client's number and short
            // name. Each m_div join pins divNO to a constant (10, 12, 13, 14, 1, 3, 2) and matches
            // divCD, so a label replaces the code. Being LEFT joins, missing matches give null
            // columns instead of dropping the client. adr_all wraps both halves in ISNULL, so adr1
            // 'A' with a null adr2 yields 'A ' instead of null.
            sql.Append(@"
SELECT
     c.clientNO --得意先番号
    ,c.clientname --得意先名
    ,c.clientshortname --得意先略称
    ,c.kanaclientname --カナ名
    ,c.saleinputbiko --売上入力備考
    ,s.clientNO AS seikyusakiNO --請求先番号
    ,s.clientshortname AS seikyusakiName --請求先名
    ,c.tel --電話番号
    ,c.FAX --FAX番号
    ,c.post --郵便番号
    ,c.adr1 --住所上段
    ,c.adr2 --住所下段
    ,c.cutoffdate1 --締日(１)
    ,c.cutoffdate2 --締日(２)
    ,c.cutoffdate3 --締日(３)
    ,c.collectdate1 --集金日(１)
    ,c.collectdate2 --集金日(２)
    ,c.collectdate3 --集金日(３)
    ,m10.divname AS claimprintdiv --請求書出力
    ,m12.divname AS collectdiv --回収区分
    ,m13.divname AS collectsightdiv --回収サイト
    ,m14.divname AS recieptdiv --領収区分
    ,m1.divname AS consumptiontaxdiv --消費税区分
    ,m3.divname AS taxcalcrounddiv --消費税端数処理区分
    ,m2.divname AS taxcalcdiv --税額計算区分
    ,c.cdate --作成日時
    ,c.udate --更新日時
    ,c.clientCD --得意先CD
    ,ISNULL(c.adr1,'') +' '+ ISNULL(c.adr2,'') AS adr_all
FROM 
	m_client c	                                            --得意先
	--LEFT OUTER JOIN m_client s ON c.clientCD = s.clientCD   --請求先
    LEFT OUTER JOIN m_client s ON c.claimclientCD = s.clientCD   --請求先
	LEFT OUTER JOIN m_div m10 ON 10 = m10.divNO AND c.claimprintdiv     = m10.divCD   --請求書発行
	LEFT OUTER JOIN m_div m12 ON 12 = m12.divNO AND c.collectdiv        = m12.divCD   --回収方法
	LEFT OUTER JOIN m_div m13 ON 13 = m13.divNO AND c.collectsightdiv   = m13.divCD   --回収月
	LEFT OUTER JOIN m_div m14 ON 14 = m14.divNO AND c.recieptdiv        = m14.divCD   --領収書発行
	LEFT OUTER JOIN m_div m1  ON 1  = m1 .divNO AND c.consumptiontaxdiv = m1 .divCD   --消費税区分
	LEFT OUTER JOIN m_div m3  ON 3  = m3 .divNO AND c.taxcalcrounddiv   = m3 .divCD   --税端数処理
	LEFT OUTER JOIN m_div m2  ON 2  = m2 .divNO AND c.taxcalcdiv        = m2 .divCD   --計算方法
WHERE  
    c.ddate IS NULL
");
            // The base query goes in first. The cutoff-day fragment below uses {0} three times, so
            // one @cutoffdate value matches any of the three cutoff columns. The address fragment
            // reuses @adr for both address lines in the same way.
            icsqlbd.AppendQuery(sql.ToString());

            //得意先番号
            icsqlbd.AddIsNotNullOrEmpty(" AND c.clientNO = {0} ", "@clientNO", tbTokuiNO.Text);
            
            //請求先番号
            icsqlbd.AddIsNotNullOrEmpty(" AND s.clientNO = {0} ", "@seikyusakiNO", tbSeikyuNO.Text);

            //締日
            icsqlbd.AddIsNotNullOrEmpty(" AND (c.cutoffdate1 = {0} OR c.cutoffdate2 = {0} OR c.cutoffdate3 = {0}) ", "@cutoffdate", tbTokuiShime.Text);

            //得意先名
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND c.clientname LIKE {0} ", "@clientname", tbTokuiName.Text, true, true);

            //得意先カナ名
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND c.kanaclientname LIKE {0} ", "@kanaclientname", tbTokuiKana.Text, true, true);

            //売上入力備考
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND c.saleinputbiko LIKE {0} ", "@saleinputbiko", tbTokuiBiko.Text, true, true);

            //住所
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND (c.adr1 LIKE {0} OR c.adr2 LIKE {0}) ", "@adr", tbTokuiAddr.Text, true, true);

            //電話番号
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND c.tel LIKE {0} ", "@tel", tbTokuiTelNo.Text, false, true);

            //FAX番号
            icsqlbd.AddLikeIsNotNullOrEmpty(" AND c.fax LIKE {0} ", "@fax", tbTokuiFaxNo.Text, false, true);

            //ソート順
            icsqlbd.AppendQuery(" ORDER BY c.clientNO ");

            // DataTable.Load reads the whole reader into ret before the connection is closed, so
            // the returned table stays usable afterwards. The using block disposes the connection
            // even if ExecuteReader throws.
            using (SqlConnection conn = ICSqlClient.CreateConnection())
            {
                conn.Open();

                try
                {
                    ret.Load(icsqlbd.ExecuteReader(conn));
                }
                finally
                {
                    conn.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// ダウンロードボタンと印刷ボタンの表示・非表示
        /// </summary>
        static public bool ps_isButtonVisibility
        {
            get { return _ps_isButtonVisibility; }
            set { _ps_isButtonVisibility = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TokuisakiKensaku()
        {
            // Size and scale are copied from the main window. The cast requires
            // Application.Current.MainWindow to be a MainWindow; any other type throws
            // InvalidCastException here.
            InitializeComponent();

            // 自身の大きさを、親ウインドウの大きさをもとに設定する
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            // Windowの比率を合わせなさい
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY; 
        }

        //=============================================================================
        // 入力イベント
        //=============================================================================

        /// <summary>
        /// 画面が表示されたときの処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            //フォーカスを得意先CDに移動
            this.tbTokuiNO.Focus();

            //ダウンロードボタンと印刷ボタンの表示・非表示設定
            btnDownload.Visibility = ps_isButtonVisibility ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Both buttons follow the static flag. ShowDialog sets the flag after constructing the
            // window but before showing it, and Loaded fires only once the window is shown, so the
            // new value is already in place. Hidden keeps the buttons' layout space, where
            // Collapsed would not.
            btnInsatu.Visibility = ps_isButtonVisibility ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 画面の各コントロールを取得した際に、
        /// キーが押されたらイベントを発動する。
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //コントロールが変更となる場合
            switch (e.Key)
            {
                // Only Tab is intercepted, and only while tbTokuiBiko has focus; every other key
                // and focus state falls through to default handling.
                case Key.Tab:
                    //フォーカスを当てているコントロールの判定
                    //[得意先備考]が選択された場合
                    if (this.tbTokuiBiko.IsFocused)
                    {
                        //[検索]ボタンにフォーカスを移動
                        btnSyohinKensaku.Focus();

                        // Marking the key handled stops WPF's normal Tab navigation from moving
                        // focus again after the jump to the search button.
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 画面を起動するメソッド
        /// </summary>
        /// <param name="isButtonVisibility">[ダウンロード][印刷]ボタンを表示 true:する false:しない</param>
        /// <returns></returns>
        public static DataRow ShowDialog(bool isButtonVisibility)
        {
            //自画面を呼び出し
            
            TokuisakiKensaku win = new TokuisakiKensaku();

            //ダウンロード、印刷ボタンの表示・非表示を判定
            ps_isButtonVisibility = isButtonVisibility;

            // 画面のダイアログを開く。
            // ダイアログOKが返ってきた場合は、Nullを返して終了
            if (win.ShowDialog() == true)
            {
                // A true dialog result returns null. Any other result returns _selected, which is
                // still null unless SaveRowAndClose ran before the window closed.
                return null;
            }

            // 得意先マスタから取得した値を返す
            return win._selected;
        }

        /// <summary>
        /// 検索ボタンを押したときの処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            // The finally block restores the arrow cursor even when make_list throws. The
            // exception itself still propagates to the caller. Each search replaces the grid's
            // DataContext with a fresh table.
            try
            {
                //検索中は砂時計を回す
                this.Cursor = Cursors.Wait;

                //selectgridに結果を表示する
                selectgrid.DataContext = make_list();
            }
            finally
            {
                //砂時計が回っていたら、通常カーソルに戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [戻る]ボタンを押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult on a modal window closes it. _selected is left unset, so
            // ShowDialog hands back null.
            DialogResult = false;
        }

        /// <summary>
        /// [得意先番号]テキストボックス　値が変わった際の処理
        /// イベントはICTextBoxにある
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void tbTokuiNO_ICValueChanged(object sender, EventArgs e)
        {
            // An empty number skips the name lookup, so clearing the box leaves whatever the name
            // box already holds. The billing-number handler below has no such guard.
            if (tbTokuiNO.Text.Equals(""))
            {
                return;
            }

            // nameのメソッドでname1にSQLで取ってきた得意先名をセットする
            ICCommonQuery.SetClientName(this.tbTokuiNO, this.tbTokuiName);
        }

        /// <summary>
        /// 「請求先番号」テキストボックス　値が変わった際の処理
        /// イベントはICTextBoxにある
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void tbSeikyuNO_ICValueChanged(object sender, EventArgs e)
        {
            // OnlyのメソッドでnameARE1にSQLで取ってきた請求先名をセットする
            ICCommonQuery.SetClientRNameOnly(this.tbSeikyuNO, this.tbSeikyuName);
        }

        /// <summary>
        /// フォーカスをあてた際に、入力エリア全体を選択状態にし
        /// 何時でも上書きできるようにする処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets the next keystroke overwrite the whole value. The
            // type check makes the handler harmless if it is attached to a non-TextBox.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// マウスのクリック押下時
        ///  フォーカスをあてた際に、入力エリア全体を選択状態にし
        ///  何時でも上書きできるようにする処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same select-all as the focus handler, triggered when mouse capture changes, so a
            // click into the box also leaves the entire text selected.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 反映ボタン(Alt+V)押下時
        /// 選択されている得意先をセットして閉じる
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // The button, grid double-click and Alt+V all route through SaveRowAndClose, so they
            // share the same null check and close behavior.
            SaveRowAndClose();
        }

        /// <summary>
        /// データグリッドをダブルクリック時
        /// 選択されている得意先をセットして閉じる
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click goes through the same null check, so a double-click that leaves no
            // selected row keeps the window open.
            SaveRowAndClose();
        }

        /// <summary>
        /// データグリッドにてキー押下時
        /// Alt + Vのショートカットキー入力があった場合に
        /// 選択されている得意先をセットして閉じる
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The shortcut is honored only while a grid row is selected. With Alt held, WPF
            // reports the letter in SystemKey rather than Key, which is why SystemKey is compared.
            if (selectgrid.SelectedItem != null)
            {
                //Alt+Vのショートカットキー
                if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && e.SystemKey == Key.V)
                {
                    SaveRowAndClose();
                    return;
                }
            }
        }

        /// <summary>
        /// [ダウンロード]ボタンを押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Runs a fresh query with the current criteria rather than reusing what the grid is
            // showing, so edits made after the last search are included.
            try
            {
                //検索中は砂時計
                this.Cursor = Cursors.Wait;

                //検索結果取得
                DataTable dt = make_list();

                //検索結果チェック
                if (dt.Rows.Count == 0)
                {
                    // An empty result shows the no-data message and returns before any file is
                    // written; the finally block still resets the cursor.
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                //検索結果のコピー（非表示項目ははずす
                DataTable dt2 = CopyDataTable(dt);

                //非表示項目の削除
                foreach (DataRow dr in dt2.Rows)
                {
                    // clientCD and adr_all are the last two columns, after the 27 header labels
                    // built below in the same column order. They are blanked rather than removed,
                    // so the column count no longer matches the labels. Empty strings fit every
                    // column because CopyDataTable creates string-typed columns.
                    dr["clientCD"] = string.Empty;
                    dr["adr_all"] = string.Empty;

                    // This cuts the created and updated timestamps to their first 10 characters
                    // for the CSV. A null value stays an empty string.
                    dr["cdate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["cdate"])) ? "" : ICCommons.ObjectToString(dr["cdate"]).Remove(10);
                    dr["udate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["udate"])) ? "" : ICCommons.ObjectToString(dr["udate"]).Remove(10);
                }

                //ファイル出力用のタイトルリテラルの取得
                String[] arr = { "\"得番\"",
                                 "\"得意先\"", 
                                 "\"略称\"", 
                                 "\"ｶﾅ名称\"", 
                                 "\"備考\"", 
                                 "\"請番\"", 
                                 "\"請求先\"", 
                                 "\"電話番号\"", 
                                 "\"FAX番号\"", 
                                 "\"郵便番号\"", 
                                 "\"住所上段\"", 
                                 "\"住所下段\"", 
                                 "\"締日(１)\"",
                                 "\"締日(２)\"",
                                 "\"締日(３)\"",
                                 "\"集金日(１)\"",
                                 "\"集金日(２)\"",
                                 "\"集金日(３)\"",
                                 "\"請求書発行\"", 
                                 "\"回収方法\"", 
                                 "\"回収月\"" ,
                                 "\"領収書発行\"", 
                                 "\"消費税区分\"",
                                 "\"税端数処理\"",
                                 "\"計算方法\"",
                                 "\"作成日付\"",
                                 "\"更新日付\""
                };

                //出力するcsv名作成
                String file_nm = String.Format("得意先マスタ一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));
                //データのダウンロード
                ICCommons.FileWriter(file_nm, arr, dt2);
            }
            finally
            {
                //砂時計が回っていたら、通常カーソルに戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [印刷]ボタンを押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            // Like download, this re-runs make_list with the current criteria instead of reading
            // from the grid.
            try
            {
                //検索中は砂時計
                this.Cursor = Cursors.Wait;

                //検索結果取得
                DataTable dt = make_list();

                //検索件数が0件の場合
                if (dt.Rows.Count == 0)
                {
                    //0件であることを通知する。
                    ICCommons.ShowNoDataMessageBox();
                    // Nothing is printed for an empty result; the finally block still resets the
                    // cursor.
                    return;
                }

                //検索結果を渡して印刷用のレポートを作成して印刷
                TokuisakiMasterReport rep = new TokuisakiMasterReport();
                // Unlike download, the report gets the original table, including clientCD and
                // adr_all, without any blanking or date trimming.
                rep.DataSource = dt;

                //会社名をセットする
                string companyname = ICCommonQuery.GetCompanyName();
                // The company name is looked up and set before Run, so it is in place when the
                // document is generated.
                rep.SetCompanyName(companyname);

                // Run has to finish before its Document is handed to the viewer below.
                rep.Run(false);

                // The viewer is shown modally, so the wait cursor stays on until the preview
                // window is closed.
                Viewer view = new Viewer();
                view.viewer1.Document = rep.Document;
                view.Text = "得意先マスタ一覧表";

                //印刷プレビュー
                view.ShowDialog();
            }
            finally
            {
                //砂時計が回っていたら、通常カーソルに戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [戻るボタン]を押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            //btnModoru_Clickメソッドと同一処理の為、呼び出ししています。
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// [ヘルプ]ボタンを押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the configured help address through the shell. The cursor is reset in finally
            // even if Process.Start throws.
            try
            {
                //検索中は砂時計を回す
                this.Cursor = Cursors.Wait;

                //通常の処理
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                //砂時計が回っていたら、通常カーソルに戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// [クリア]ボタンを押した際の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            //クリア処理
            ICCommons.ClearRecur(gdContrntsRegion);
            // Clearing the inputs and detaching the results leaves _selected untouched; it only
            // changes when a row is confirmed.
            selectgrid.DataContext = null;

            //フォーカスの設定
            tbTokuiNO.Focus();
        }

        /// <summary>
        /// クリックした時の処理
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            // Opens the billing-client search and passes tbSeikyuNO, which receives the chosen
            // number.
            ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyuNO);
        }

        /// <summary>
        /// キーアップした時に、キー判定実施
        /// </summary>
        /// <param name="sender">コントロール</param>
        /// <param name="e">イベント引数</param>
        private void tbSeikyuNO_KeyUp(object sender, KeyEventArgs e)
        {
            // The billing-client search opens only when ICCommons.IsKeyDown_Up accepts the event.
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The cast requires this handler to be attached only to an ICTextBox; any other
                // sender throws.
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
            }
        }

        //=============================================================================
        // 自作メソッド
        //=============================================================================
        /// <summary>
        /// グリッド上で選択された行をセットして閉じる
        /// </summary>
        void SaveRowAndClose()
        {
            //選択された行を取得
            DataRow dr = ICCommons.GetSelectedDataRow(selectgrid);

            //行の取得に失敗したら終了
            if (dr == null)
            {
                // Without a selected row, the window stays open and _selected is unchanged.
                return;
            }

            //得意先マスタ参照で選択された行として保存

            this._selected = dr;

            // Close is called without setting DialogResult, so ShowDialog takes its non-true
            // branch and returns the row stored just above.
            this.Close();
        }

        // CopyDataTableメソッド
        /// <summary>
        /// ダウンロードの際に非表示項目をDataSetから外した値を
        /// 別で作るメソッドに渡すためにDataTableをコピーする
        /// </summary>
        /// <param name="fromDt">元のデータ</param>
        /// <returns></returns>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            // Columns are added by name only, which makes every column a string column. That lets
            // the download handler write empty strings into the date and other columns of the
            // copy. The source table is left untouched.
            DataTable newDt = new DataTable();

            foreach (DataColumn from in fromDt.Columns)
            {
                string s = from.ColumnName;
                // The name check skips a repeated column name instead of letting Add throw on a
                // duplicate.
                if (!newDt.Columns.Contains(s))
                {
                    newDt.Columns.Add(s);
                }
            }

            foreach (DataRow fromRow in fromDt.Rows)
            {
                DataRow newRow = newDt.NewRow();
                foreach (DataColumn from in fromDt.Columns)
                {
                    // Values are copied by column name into the matching string column of the new
                    // row.
                    newRow[from.ColumnName] = fromRow[from.ColumnName];
                }
                newDt.Rows.Add(newRow);
            }
            // The copy has the same column order and row count as the source, so the header labels
            // still line up with its columns.
            return newDt;
        }
    }
}
