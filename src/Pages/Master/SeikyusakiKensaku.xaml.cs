/*
 * Lets the user search billing clients, choose one and hand it back to the caller, or export or
 * print the same results. The static ShowDialog sets the shared button-visibility flag before the
 * window shows, and the Loaded handler reads it. The search button, download and print all run
 * make_list, which builds one parameterized query from the search boxes. Choosing a row by the
 * Apply button, a double-click or Alt+V goes through SaveRowAndClose, which stores the row in
 * _selected for ShowDialog to return.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.Master
{
    /// <summary>
    /// 得意先の検索を行うクラスです
    /// 
    /// フォームのメイン処理を記述しています。<br/>
    /// </summary>
    public partial class SeikyusakiKensaku : ICPopupWindow
    {
        /// <summary>出力ボタンの表示フラグ</summary>
        public static bool _ps_isButtonVisibility = false;

        /// <summary>
        /// Null until SaveRowAndClose stores the chosen grid row; ShowDialog reads it after the
        /// window closes.
        /// </summary>
        private DataRow _selected;

        /// <summary>
        /// 検索処理
        /// </summary>
        /// <returns>データテーブル</returns>
        public DataTable make_list()
        {
            // Returns an empty table when no client matches; download and print test for zero
            // rows.
            DataTable _dt = new DataTable();

            ICSqlCommand command = ICSqlClient.CreateBuilder();

            StringBuilder sb = new StringBuilder();
            // The WHERE keeps rows that are not logically deleted and whose claimclientCD equals
            // their own clientCD, so only clients that bill themselves are listed. The self-join
            // then gives each row's billing number and short name, and each m_div join turns a
            // code into its label through a fixed divNO. adr_all joins the two address lines with
            // a space, with NULL read as empty: adr1 "A" and a NULL adr2 give "A ".
            sb.Append(@"
SELECT
     c.clientNO --得意先番号(請求先番号)
    ,c.clientname --得意先名(請求先名)
    ,c.clientshortname --得意先略称
    ,c.kanaclientname --カナ名
    ,c.post --郵便番号
    ,c.adr1 --住所上段
    ,c.adr2 --住所下段
    ,c.tel --電話番号
    ,c.FAX --FAX番号
    ,c.saleinputbiko --売上入力備考

    ,s.clientNO AS seikyusakiNO --請求先番号
    ,s.clientshortname AS seikyusakiName --請求先名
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
    AND c.claimclientCD = c.clientCD 
");

            command.AppendQuery(sb.ToString());

            // Every optional filter clause starts with AND because the base WHERE is already open.
            // Each call gets the clause, a parameter name and the text of one search box.
            command.AddIsNotNullOrEmpty(" AND c.clientNO = {0} ", "@clientNO", this.tbTokuiNO.Text);

            // One parameter is matched against all three cutoff-day columns, so a value of 20
            // finds a client whose second cutoff is 20.
            command.AddIsNotNullOrEmpty(" AND (c.cutoffdate1 = {0} OR c.cutoffdate2 = {0} OR c.cutoffdate3 = {0}) ", "@cutoffdate", this.tbTokuiShime.Text);

            command.AddLikeIsNotNullOrEmpty(" AND c.clientname LIKE {0} ", "@clientname", this.tbTokuiName.Text, true, true);

            command.AddLikeIsNotNullOrEmpty(" AND c.kanaclientname LIKE {0} ", "@kanaclientname", this.tbTokuiKana.Text, true, true);

            command.AddLikeIsNotNullOrEmpty(" AND c.saleinputbiko LIKE {0} ", "@saleinputbiko", this.tbTokuiBiko.Text, true, true);

            command.AddLikeIsNotNullOrEmpty(" AND (c.adr1 LIKE {0} OR c.adr2 LIKE {0}) ", "@adr", this.tbTokuiAddr.Text, true, true);

            command.AddLikeIsNotNullOrEmpty(" AND c.tel LIKE {0} ", "@tel", this.tbTokuiTelNo.Text, false, true);

            command.AddLikeIsNotNullOrEmpty(" AND c.fax LIKE {0} ", "@fax", this.tbTokuiFaxNo.Text, false, true);

            // ORDER BY must be appended after every filter clause or the SQL would be invalid.
            command.AppendQuery(" ORDER BY c.clientNO ");

                using (var connection = ICSqlClient.CreateConnection())
                {
                    connection.Open();

                try
                {
                    // The reader is loaded fully into the DataTable before the finally block
                    // closes the connection, so the table is still usable afterwards.
                    _dt.Load(command.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }

            return _dt;
        }

        //-----Constructor-------
        public SeikyusakiKensaku()
        {
            InitializeComponent();

            //起動枠に合わせて画面サイズを設定
            //呼び出し画面情報を取得し規定化する。再度取りなおしのため文字がぼやけることがない
            this.Width = Application.Current.MainWindow.Width;
            // Copying the main window's size and scale makes the popup fill the same frame as the
            // window that opened it.
            this.Height = Application.Current.MainWindow.Height;
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        //----イベント----

        /// <summary>
        /// 画面を読込時の処理
        /// </summary>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.tbTokuiNO.Focus();
            // Reads the static flag, which ShowDialog has already set for this opening. Hidden
            // keeps the buttons' layout space.
            this.btnDownload.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
            this.btnInsatu.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
        }
        public static bool ps_isButtonVisibility
        {
            get { return _ps_isButtonVisibility; }
            set { _ps_isButtonVisibility = value; }
        }
        /// <summary>
        /// キー入力時の処理
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                case Key.Tab:
                    // Marking the key handled stops normal Tab navigation, so focus lands on the
                    // search button and not on the next control in tab order. Any other key, or
                    // Tab in another box, is left unhandled.
                    if (this.tbTokuiBiko.IsFocused)
                {
                    // 備考でTabキー押下時は検索ボタンへ移動する。
                    this.btnSyohinKensaku.Focus();
                    e.Handled = true;
                    return;
                }
                break;
            }
        }

        /// <summary>
        /// ダイアログを表示します。
        /// </summary>
        /// <returns>選択された得意先の行</returns>
        public static DataRow ShowDialog(Boolean isButtonVisibility)
        {
            SeikyusakiKensaku dialog = new SeikyusakiKensaku();
            // Set after construction but before dialog.ShowDialog() so that the Loaded handler,
            // which runs during the showing, sees the new value. Being static, it is shared with
            // every instance.
            ps_isButtonVisibility = isButtonVisibility;
            // The stored row is returned only when this test fails. Back sets DialogResult to
            // false and leaves _selected null, so null comes back in that case.
            if (dialog.ShowDialog() == true && dialog.DialogResult == true)
            {
                return null;
            }
            else
            {
                return dialog._selected;
            }
        }

        /// <summary>
        /// 検索ボタンのクリック時処理
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // マウスポインタを[待ち状態]へ
                this.Cursor = Cursors.Wait;

                // The grid binds to the new table through DataContext. Because the cursor is reset
                // in finally, it returns to the arrow even if the query throws.
                this.selectgrid.DataContext = make_list();
            }
            finally
            {
                // マウスポインタを[通常状態]に戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るボタンのクリック時処理
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 得意先番号の変更時
        /// </summary>
        private void tbTokuiNO_ICValueChanged(object sender, EventArgs e)
        {
            // An empty number skips the lookup, so clearing the number leaves any name already
            // typed in place.
            if (tbTokuiNO.Text.Equals(""))
            {
                return;
            }
            ICCommonQuery.SetClaimClientName(tbTokuiNO, tbTokuiName);
        }

        /// <summary>
        /// テキストボックス選択
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets a new value replace the old one in one keystroke.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// テキストボックス選択
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 反映ボタンのクリック時処理
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// 得意先選択グリッドのダブルクリック時処理
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// キー入力時の動作を制御
        /// </summary>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (selectgrid.SelectedItem != null)
            {
                // 【alt + V】キー押下時
                var systemKey = e.SystemKey;
                var modifierKeys = Keyboard.Modifiers;
                // While Alt is held, WPF reports the letter in SystemKey and not in Key, which is
                // why SystemKey is tested together with the Alt modifier.
                if ((modifierKeys & ModifierKeys.Alt) != 0 && systemKey == Key.V)
                {
                    this.SaveRowAndClose();
                }
            }
        }

        /// <summary>
        /// ダウンロードボタンのクリック時処理
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            DataTable _dt = this.make_list();

            if (_dt.Rows.Count == 0)
            {
                // データが０件の場合終了
                ICCommons.ShowNoDataMessageBox();
                return;
            }


            // The copy is needed because Columns.Add(name) creates string columns. The loop below
            // can then put empty strings and cut text into cdate and udate, which would not fit
            // the original typed columns.
            DataTable _downloadDt = CopyDataTable(_dt);

            foreach (DataRow dr in _downloadDt.Rows)
            {
                dr["clientCD"] = string.Empty;
                dr["adr_all"] = string.Empty;
                // Only the first ten characters of each timestamp are kept; a null one stays empty.
                dr["cdate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["cdate"])) ? "" : ICCommons.ObjectToString(dr["cdate"]).Remove(10);
                dr["udate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["udate"])) ? "" : ICCommons.ObjectToString(dr["udate"]).Remove(10);
            }
            // The 27 labels line up with the first 27 query columns in order. clientCD and adr_all
            // come last in the query and are emptied, not removed.
            string[] _header = { "\"番号\"", "\"得意先\"", "\"略称\"", "\"カナ名\"", "\"郵便番号\"", "\"住所上段\"", "\"住所下段\"", "\"電話番号\"", "\"FAX番号\"", "\"備考\"", "\"番号\"", "\"請求先\"",
                        "\"締日(１)\"", "\"締日(２)\"", "\"締日(３)\"",
                        "\"集金日(１)\"", "\"集金日(２)\"", "\"集金日(３)\"",
                        "\"請求書発行\"", "\"回収方法\"", "\"回収月\"", "\"領収書発行\"", "\"消費税区分\"", "\"税端数処理\"", "\"計算方法\"", "\"作成日付\"", "\"更新日付\"" };

            // The file name ends with a 14-digit timestamp from the local clock, so exports taken
            // at different seconds do not share a name.
            ICCommons.FileWriter(string.Format("得意先マスタ一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss")), _header, _downloadDt);
        }

        /// <summary>
        /// 印刷ボタンのクリック時処理
        /// </summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            //検索結果の取得
            DataTable _dt = this.make_list();

            if (_dt.Rows.Count == 0)
            {
                // データが０件の場合終了
                ICCommons.ShowNoDataMessageBox();
                return;
            }

            // レポートを作成する
            var reportClass = new TokuisakiMasterReport();
            // The report gets the original table, so its date columns keep their full values,
            // unlike the download copy.
            reportClass.DataSource = _dt;
            String companyName = ICCommonQuery.GetCompanyName();
            reportClass.SetCompanyName(companyName);
            reportClass.Run(false);

            // プレビュー画面表示
            var view = new Viewer();
            view.viewer1.Document = reportClass.Document;
            view.Text = "得意先マスタ一覧表";
            // Shown modally, so the search dialog waits until the preview is closed.
            view.ShowDialog();
        }

        //戻るボタンのクリック時処理
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンを押下時の動作
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // マウスポインタを[待ち状態]へ
                this.Cursor = Cursors.Wait;

                // ヘルプURLを実行
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                // マウスポインタを[通常状態]に戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタンのクリック時処理
        /// 検索条件部の項目をクリアする。
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ClearRecur(this.gdContrntsRegion);

            //データグリッドクリア
            this.selectgrid.DataContext = null;

            //顧客コードへカーソルセット
            this.tbTokuiNO.Focus();
        }

        //---プライベート処理-----
        /// <summary>
        /// 選択行をクラスフィールドに保存しダイアログを閉じる。
        /// </summary>
        private void SaveRowAndClose()
        {
            // With no row selected the method returns and the dialog stays open. Double-clicking
            // empty grid space therefore does nothing.
            DataRow _selectedRow = ICCommons.GetSelectedDataRow(this.selectgrid);

            if ((_selectedRow) == null)
            {
                return;
            }

            // Stored before Close so that ShowDialog can read it after the window closes.
            _selected = _selectedRow;

            this.Close();
        }

        /// <summary>
        /// DataTableの内容をコピーする
        /// </summary>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            DataTable retDt = new DataTable();

            //列を作成する
            foreach (DataColumn dc in fromDt.Columns)
            {
                // A repeated column name is added only once, and the value loop below then writes
                // to that single column.
                string colName = dc.ColumnName;

                //列名をコレクションに追加する
                if (!retDt.Columns.Contains(colName))
                {
                    retDt.Columns.Add(colName);
                }
            }

            //行（データ）を作成する
            foreach (DataRow fromDr in fromDt.Rows)
            {
                //DataRowを作成する
                DataRow retDr = retDt.NewRow();
                //値を設定する
                foreach (DataColumn dc in fromDt.Columns)
                {
                    // The value is converted to the string column's type on assignment, and DBNull
                    // stays DBNull.
                    retDr[dc.ColumnName] = fromDr[dc.ColumnName];
                }
                //行を追加する
                retDt.Rows.Add(retDr);
            }

            return retDt;
        }
    }
}
