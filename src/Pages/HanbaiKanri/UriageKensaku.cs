/*
 * Sales search popup. The user fills filter boxes, two radio groups and three ordering/grouping
 * combos, and Select turns them into one SQL query over sales rows joined to orders, items,
 * clients, billing clients, materials, division names and cut-off bundles. The same Select result
 * feeds the grid, the CSV download and the printed report, so a column change in the query reaches
 * all three. Lookup buttons and key-up handlers gated by ICCommons.IsKeyDown_Up open sub-search
 * dialogs for the code boxes, and value-changed handlers call ICCommonQuery helpers with a code
 * box and its name box. The static ShowDialog opens the window and returns the row that
 * SaveRowAndClose stores in _selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Smart.NorlaRo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows.Documents;
using Smart.RalvaLio;
using System.Text;

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// 売上検索画面
    /// </summary>
    public partial class UriageKensaku : ICPopupWindow
    {
        /// <summary>
        /// 選択行情報
        /// </summary>
        private DataRow _selected;

        /// <summary>
        /// 画面ロード時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            //初期フォーカス設定
            tbTokuisakiNo.Focus();
        }

        /// <summary>
        /// 編集制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tabキー押下
            if (e.Key == Key.Tab)
            {
                // 並び順２にフォーカスがある場合
                if (this.cbbHyojiJoken2.IsFocused)
                {
                    // 検索ボタンにフォーカスを移動する
                    this.btnKensaku.Focus();
                    // Marking the event handled stops WPF's own Tab navigation, so focus jumps
                    // from the second ordering combo straight to the search button. No modifier is
                    // checked, so Shift+Tab also reports Key.Tab and makes the same jump.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Sizes the popup to the main window and copies its ScaleX/ScaleY, so content renders at
        /// the same zoom. The cast requires the application's main window to be a MainWindow.
        /// </summary>
        public UriageKensaku()
        {
            this.InitializeComponent();
            // ウインドウサイズ設定
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            // 倍率をメイン画面に合わせる
            this.WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            this.WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// 画面を表示します
        /// </summary>
        /// <returns>検索結果の行情報。キャンセル選択時はnull</returns>
        public static DataRow ShowDialog(string tokuisakiNo)
        {
            // The radio defaults set here are the same ones btnClear_Click restores. The ordering
            // combos start at 3 and 4, which CbbHyojiJokenSelectedValue maps to client.clientNO
            // and item.itemNO.
            UriageKensaku win = new UriageKensaku();

            // デフォルト値
            // 売上金額
            win.rbAllTanka.IsChecked = true;
            // 請求済み
            win.rbNotSeikyu.IsChecked = true;
            // 並び順1
            win.cbbHyojiJoken1.SelectedValue = "3";
            //並び順2
            win.cbbHyojiJoken2.SelectedValue = "4";

            // Only a DialogResult of true, set by btnModoru_Click, yields null here.
            // SaveRowAndClose calls Close without setting DialogResult, so ShowDialog returns
            // false and the stored row comes back. btnModoruHeader_Click sets false, which returns
            // whatever _selected holds: null if no row was chosen.
            if (win.ShowDialog() == true)
                return null;
            return win._selected;
        }

        #region 検索
        /// <summary>
        /// 検索ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {

            // Select reads every filter control at click time. The returned table becomes the
            // grid's DataContext, replacing any earlier result, and the finally block restores the
            // cursor even when the query throws.
            try
            {
                // カーソルを矢印付砂時計にする
                this.Cursor = Cursors.Wait;
                // 並び条件３の内容をクエリのGROUPBY句に使用する値に変換
                GetStrGroupby();

                // 表示
                selectgrid.DataContext = this.Select();
            }
            finally
            {
                // カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
        #region 戻る
        /// <summary>
        /// 戻るクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // True makes the static ShowDialog return null, so this button leaves without a
            // selection.
            this.DialogResult = true;
        }
        #endregion

        #region 反映
        /// <summary>
        /// 反映クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // Hands the grid's selected row to the caller. With no row selected the window stays
            // open.
            SaveRowAndClose();
        }
        #endregion

        #region ダウンロード
        /// <summary>
        /// ダウンロードクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // カーソルを矢印付砂時計にする
                this.Cursor = Cursors.Wait;

                // The export runs a fresh query with the current conditions rather than reading
                // the grid. It therefore reflects the filters as they stand now, even if the
                // search button was never pressed.
                DataTable dtOrg = this.Select();

                // An empty result shows the no-data message and writes no file.
                if (dtOrg.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // CopyDataTable builds every column as a string column. That lets the report-only
                // columns be set to empty strings and the date columns be replaced by shortened
                // text.
                DataTable dt = CopyDataTable(dtOrg);

                foreach (DataRow dr in dt.Rows)
                {
                    // The combined size text and the sort and group keys exist for the printed
                    // report, so they are emptied for the CSV.
                    dr["sunpo_lwh"] = string.Empty;
                    dr["orderby_key1"] = string.Empty;
                    dr["orderby_key2"] = string.Empty;
                    dr["groupby_key"] = string.Empty;

                    // Keeps the first ten characters of the date's text form, e.g. a value in the
                    // form yyyy/MM/dd HH:mm:ss becomes yyyy/MM/dd. Null or empty dates become an
                    // empty string.
                    dr["deliverydate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["deliverydate"])) ? "" : ICCommons.ObjectToString(dr["deliverydate"]).Remove(10);
                    dr["saledate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["saledate"])) ? "" : ICCommons.ObjectToString(dr["saledate"]).Remove(10);
                }

                // These are the CSV header names, 29 of them, paired by position with the leading
                // columns of the table after the removal below. The query's column order must stay
                // in step with this list. 金額 appears twice, once for the sales total and once for
                // the order total.
                string[] insatsuArray = new string[] { "\"得番\"", "\"得意先\""
                                                    , "\"商番\"", "\"商品\"", "\"売上日\"", "\"伝票番号\"", "\"明細\""
                                                    , "\"売上数\"", "\"売上単価\"", "\"金額\"", "\"伝票備考\""
                                                    , "\"受注番号\"", "\"納期\"", "\"受注数\""
                                                    , "\"受注単価\"", "\"金額\""
                                                    , "\"段種\"", "\"材質\"", "\"型式\"", "\"寸法\""
                                                    ,"\"長\"","\"巾\"","\"深\""
                                                    ,"\"受注備考\""
                                                    , "\"請番\"", "\"請求先\""
                                                    , "\"締日1\"", "\"締日2\"", "\"締日3\""};

                // Counting from zero, position 23 in the query's column list is torder.sheetm2. It
                // is the one column between 深 and 受注備考 that has no header above.
                int[] bubbleDelArray = new int[] { 23 };
                dt = ICCommons.DelColum(dt, bubbleDelArray);

                // CSVファイル作成
                ICCommons.FileWriter(
                    string.Format("売上一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss")),
                    insatsuArray
                    , dt);

            }
            finally
            {
                // カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 印刷
        /// <summary>
        /// 印刷クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // カーソルを矢印付砂時計にする
                this.Cursor = Cursors.Wait;

                // Like the download, printing re-queries with the current conditions instead of
                // using the grid's table.
                DataTable dt = Select();

                // データが無ければメッセージを表示する
                if (dt.Rows.Count == 0)
                {
                    // Nothing is built or previewed when no rows match.
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // The report receives the uncopied table, so it still has sunpo_lwh,
                // orderby_key1/2 and groupby_key, which the CSV path blanks.
                var report = new Reports.UriageReport();

                // データソースにデータテーブルを設定
                report.DataSource = dt;

                // 社名を設定して印刷処理
                var corporation = ICCommonQuery.GetCompanyName();

                report.SetCompanyName(corporation);
                // The report is run before its Document is handed to the viewer below.
                report.Run(false);

                // プレビュー画面表示
                var viewer = new Reports.Viewer { viewer1 = { Document = report.Document }, Text = "売上一覧表" };
                // ShowDialog blocks until the preview closes. The wait cursor stays until then
                // because finally runs after it.
                viewer.ShowDialog();
            }
            finally
            {
                // カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region クリア
        /// <summary>
        /// Clears the controls under gdContrntsRegion and the result grid, then puts back the two
        /// radio defaults that ShowDialog sets. The ordering combos are not given values again
        /// here.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // 検索条件クリア
            ICCommons.ClearRecur(gdContrntsRegion);
            // 検索結果一覧クリア
            selectgrid.DataContext = null;
            // デフォルト値
            // 売上金額
            rbAllTanka.IsChecked = true;
            // 請求済み
            rbNotSeikyu.IsChecked = true;
            // 先頭にフォーカス
            tbTokuisakiNo.Focus();
        }
        #endregion

        #region 終了
        /// <summary>
        /// ヘッダ戻るクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // False makes the static ShowDialog return _selected, which is null unless a row was
            // already stored.
            this.DialogResult = false;
        }
        #endregion

        #region ヘルプ
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // カーソルを矢印付砂時計にする
                this.Cursor = Cursors.Wait;

                // Opens the configured help address through the shell. The cursor returns to the
                // arrow in finally even if starting it throws.
                System.Diagnostics.Process.Start(
                    Smart.NorlaRo.ICAppConfigs.HelpURL);
            }
            finally
            {
                // カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 得意先検索ボタン
        /// <summary>
        /// 得意先検索ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            // 得意先一覧表示
            ICCommons.ShowDialogTokuisakiKensaku(this.tbTokuisakiNo);
        }

        /// <summary>
        /// 得意先テキストボックスキーアップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            // 得意先一覧表示
            if (ICCommons.IsKeyDown_Up(e) == true)
                ICCommons.ShowDialogTokuisakiKensaku(this.tbTokuisakiNo);
        }
        #endregion

        #region 商品検索ボタン
        /// <summary>
        /// 商品検索ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            // 商品一覧表示
            ICCommons.ShowDialogSyohinKensaku(this.tbShohinNo);
        }

        /// <summary>
        /// 商品テキストボックスキーアップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            // 商品一覧表示
            if (ICCommons.IsKeyDown_Up(e) == true)
                ICCommons.ShowDialogSyohinKensaku(this.tbShohinNo);
        }
        #endregion

        #region 材質検索ボタン
        /// <summary>
        /// 材質検索ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            // 材質一覧表示
            ICCommons.ShowDialogZaishitsuKensaku(this.tbZaishitsuNo);
        }

        /// <summary>
        /// 材質テキストボックスキーアップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZaishitsuNo_KeyUp(object sender, KeyEventArgs e)
        {
            // 材質一覧表示
            if (ICCommons.IsKeyDown_Up(e) == true)
                ICCommons.ShowDialogZaishitsuKensaku(this.tbZaishitsuNo);
        }
        #endregion

        #region 請求先検索ボタン
        /// <summary>
        /// 請求先検索ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            // 請求先一覧表示
            ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo);
        }
        /// <summary>
        /// 請求先テキストボックスキーアップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSeikyusakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            // 請求先一覧表示
            if (ICCommons.IsKeyDown_Up(e) == true)
                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo);
        }
        #endregion

        /// <summary>
        /// 得意先番号テキストボックスを抜けたら得意先名を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTokuisakiNo_ICValueChanged(object sender, EventArgs e)
        {
            // 略式（得意先の略式名１を取得）
            ICCommonQuery.SetClientRName(this.tbTokuisakiNo, this.tbTokuisakiName);
        }

        /// <summary>
        /// 商品コードコードテキストボックスを抜けたら商品名を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            //商品コードがなかったら処理を抜ける
            if (tbShohinNo.Text.Equals("")) return;

            // 商品名を取得
            ICCommonQuery.SetItemName(this.tbShohinNo, this.tbShohinName);
        }

        /// <summary>
        /// 請求先番号テキストボックスを抜けたら得意先名を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSeikyusakiNo_ICValueChanged(object sender, EventArgs e)
        {
            // 略式（請求先の略式名１を取得）
            ICCommonQuery.SetClientRNameOnly(this.tbSeikyusakiNo, this.tbSeikyusakiName);
        }

        /// <summary>
        /// 材質番号テキストボックスを抜けたら材質名を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZaishitsuNo_ICValueChanged(object sender, EventArgs e)
        {
            // 材質番号から材質名を取得
            ICCommonQuery.SetMaterialsName(this.tbZaishitsuNo, this.tbZaishitsuName, null);
        }

        /// <summary>
        /// 段種番号テキストボックスを抜けたら段種略名を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            // 段種番号から段種略式を取得
            ICCommonQuery.SetDansyuName(this.tbDansyuNO, this.tbDansyuName);
        }

        #region テキストボックスフォーカス

        /// <summary>
        /// テキストボックスにフォーカスが当たったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Selecting all text on focus lets a new value replace the old one as soon as typing
            // starts.
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// テキストボックス
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Also runs when a mouse click captures or releases the box, so clicking into it
            // selects the whole text too.
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        #endregion

        /// <summary>
        /// 寸法区分が発注の際にはFuka項目を編集不可に
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbSunpoKubun_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 発注選択時は深さ項目を入力不可にする
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
            {
                // In 発注 mode Select filters only on the sheet's two dimensions, so the depth range
                // boxes are locked. Text already in them stays but is ignored by Select in that
                // mode.
                ICCommons.SetIsReadOnlyRecur(this.tbFuka_t, true);
                ICCommons.SetIsReadOnlyRecur(this.tbFuka_f, true);
            }
            else
            {
                // The other modes filter on torder.height, so depth entry is allowed again.
                ICCommons.SetIsReadOnlyRecur(this.tbFuka_t, false);
                ICCommons.SetIsReadOnlyRecur(this.tbFuka_f, false);
            }
        }

        // 選択された行を保存して終了する
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 選択行情報を保存してウインドウを終了する
            SaveRowAndClose();
        }

        // 選択された行を保存して終了する
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The shortcut applies only while a grid row is selected.
            if (this.selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports Key.System in e.Key and the real key in
                // e.SystemKey. Alt+V is therefore detected through SystemKey together with the Alt
                // modifier.
                var systemKey = e.SystemKey;
                ModifierKeys modifiers = Keyboard.Modifiers;
                if ((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt
                    && systemKey == Key.V)
                {
                    // Alt+V does the same as the 反映 button.
                    SaveRowAndClose();
                }
            }
        }

        // 選択されている行を保存して画面を閉じる
        private void SaveRowAndClose()
        {
            DataRow selectedRow = ICCommons.GetSelectedDataRow(this.selectgrid);
            // A null row leaves the window open and _selected unchanged.
            if (selectedRow == null)
                return;

            // _selected is set before Close so the static ShowDialog can read it after the dialog
            // ends.
            _selected = selectedRow;
            this.Close();
        }

        /// <summary>
        /// 並べ替え条件プルダウンのSelectedValueからクエリのOrderBy句に使用する値を返す
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private string GetStrOrderby(int i)
        {
            // 並び条件プルダウンの値をクエリのORDERBY句に使用する値に変換して保持
            StringBuilder orderBy_Condition1 = new StringBuilder("");

            // 並び条件１
            if (i == 1)
                orderBy_Condition1.Append(CbbHyojiJokenSelectedValue(this.cbbHyojiJoken1));
            // 並び条件２
            else
                orderBy_Condition1.Append(CbbHyojiJokenSelectedValue(this.cbbHyojiJoken2));

            // Any i other than 1 reads the second combo. Select passes 1 and 2 for orderby_key1
            // and orderby_key2.
            return orderBy_Condition1.ToString();
        }

        /// <summary>
        /// 集計条件プルダウンのSelectedValueからクエリのGroupBy句に使用する値を返す
        /// </summary>
        /// <returns></returns>
        private string GetStrGroupby()
        {
            // 並び条件プルダウンの値をクエリのGROUPBY句に使用する値に変換して保持
            StringBuilder groupBy_Condition1 = new StringBuilder("");

            // 並び条件３
            groupBy_Condition1.Append(CbbHyojiJokenSelectedValue(this.cbbHyojiJoken3));

            // Select inserts this text as the groupby_key column expression.
            return groupBy_Condition1.ToString();
        }

        /// <summary>
        /// 並び順のコンボボックスのSelectedValueからクエリのOrderBy句に使用する値を返す
        /// </summary>
        /// <param name="cbb"></param>
        /// <returns></returns>
        private string CbbHyojiJokenSelectedValue(ICComboBox cbb)
        {
            // The returned text goes straight into the SQL through string.Format, so each case
            // must be a valid column or literal expression. Case 5 gives the literal '', which
            // makes that key equal on every row. Any other value, including no selection, gives an
            // empty string.
            switch (ICCommons.ObjectToString(cbb.SelectedValue))
            {
                // 1：納期
                case "1": return "torder.deliverydate";
                // 2：売上日
                case "2": return "tsale.saledate";
                // 3：得意先番号
                case "3": return "client.clientNO";
                // 4：商品番号
                case "4": return "item.itemNO";
                // 5：指定なし
                case "5": return "''";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// データテーブルのコピー
        /// </summary>
        /// <param name="fromDt"></param>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            // Columns added by name alone get the string type. The copy holds text in every column
            // and carries none of the source's types, constraints or keys.
            DataTable toDt = new DataTable();

            // カラム作成
            foreach (DataColumn dc in fromDt.Columns)
            {
                string columnName = dc.ColumnName;

                // A name already added is skipped.
                if (!toDt.Columns.Contains(columnName))
                {
                    toDt.Columns.Add(columnName);
                }
            }

            // 行追加
            foreach (DataRow fromdr in fromDt.Rows)
            {
                DataRow todr = toDt.NewRow();

                foreach (DataColumn dc in fromDt.Columns)
                {
                    // Values are copied by column name into the string columns, so non-string
                    // values are converted to text on assignment.
                    todr[dc.ColumnName] = fromdr[dc.ColumnName];
                }

                toDt.Rows.Add(todr);
            }

            return toDt;
        }

        /// <summary>
        /// データ検索
        /// </summary>
        private DataTable Select()
        {
            // Sales rows come from t_sale with ddate NULL, and every other table is LEFT joined,
            // so a sale missing its order, item or client still appears with NULLs there. The
            // c_Bundle join matches that client's bundle rows with NULL ddate whose edate-to-pdate
            // span contains the sale date. Each match yields its own result row, and a sale with
            // no match gets a NULL cutoffdate.
            DataTable dt = new DataTable();

            // The builder collects the query text and parameters. The base SELECT is appended
            // first, and every filter after it starts with AND, which relies on the base text
            // ending in its WHERE clause. tbShohinName, which the item lookup fills, is also the
            // LIKE filter on tsale.itemname.
            ICSqlCommand command = ICSqlClient.CreateBuilder();

            // クエリ本体
            //OrderBy用の処理
            //１：納期　2：売上日　3：得意先　4：商品　5:指定なし
            string query =
                @"SELECT
     client.clientNO --得意先番号
    ,client.clientshortname --得意先
    ,item.itemNO --商品番号
    ,tsale.itemname --商品
    ,tsale.saledate --売上日
    ,tsale.saleNO --伝票番号
    ,tsale.detailsNO --明細番号
    ,tsale.saleamout --売上数
    ,tsale.saleprice --売上単価
    ,tsale.total as saletotal --売上金額
    ,tsale.biko as denpyoubiko --伝票備考
    ,tsale.orderNO --受注番号
    ,torder.deliverydate --納期
    ,torder.orderamout --受注数
    ,torder.price as orderprice --受注単価
    ,torder.kingaku as ordertotal --受注金額
    ,materialdiv.divname AS materialdiv --段種
    ,materials.materialname --材質
    ,patterndiv.divname AS pattern --型式
    ,iodiv.divname AS sunpo --寸法（区分）
    ,torder.length --寸法（長）
    ,torder.width --寸法（巾）
    ,torder.height --寸法（深）
    ,torder.sheetm2 --㎡
    ,torder.biko as juchubiko --受注備考
    ,seikyu.clientNO as seikyusakiNO --請求先番号
    ,seikyu.clientshortname AS seikyusakiname --請求先
    ,client.cutoffdate1--締日
    ,client.cutoffdate2--締日
    ,client.cutoffdate3--締日
    ,bundle.cutoffdate  --締日(締め済み判定用)

-- 以降はレポート向け項目
    ,ISNULL(RIGHT('    ' + CONVERT(varchar, torder.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(varchar, torder.width), 4),'    ') + ISNULL(' X '+RIGHT('    ' + CONVERT(varchar, torder.height), 4),'    ') AS sunpo_lwh --寸法（長X巾X深）
    ,{0} AS orderby_key1 --並び順キー1
    ,{1} AS orderby_key2 --並び順キー2
    ,{2} AS groupby_key --集計条件キー

FROM t_sale AS tsale
LEFT OUTER JOIN t_order     AS torder      ON tsale.orderNO     = torder.orderNO
LEFT OUTER JOIN m_item      AS item        ON tsale.itemcd      = item.itemcd
LEFT OUTER JOIN m_client    AS client      ON tsale.clientcd    = client.clientcd
LEFT OUTER JOIN m_client    AS seikyu      ON client.claimclientCD = seikyu.clientcd
LEFT OUTER JOIN m_materials AS materials   ON torder.materialCD = materials.materialcd
LEFT OUTER JOIN m_div       AS materialdiv ON 6 = materialdiv.divNO AND materials.materialdiv = materialdiv.divCD
LEFT OUTER JOIN m_div       AS iodiv       ON 5 = iodiv.divNO       AND torder.IOdiv = iodiv.divCD
LEFT OUTER JOIN m_div       AS patterndiv  ON 4 = patterndiv.divNO  AND torder.patternCD = patterndiv.divCD
LEFT OUTER JOIN c_Bundle    AS bundle      ON tsale.clientcd = bundle.clientcd AND bundle.ddate IS NULL AND bundle.edate <= tsale.saledate AND bundle.pdate >= tsale.saledate
WHERE tsale.ddate IS NULL
";

            // string.Format fills {0}, {1} and {2} with the expressions from the two ordering
            // combos and the grouping combo. The query text must contain no other braces or Format
            // throws. With the defaults 3 and 4, orderby_key1 becomes client.clientNO and
            // orderby_key2 becomes item.itemNO.
            string addQuery = string.Format(query, GetStrOrderby(1), GetStrOrderby(2), GetStrGroupby());
            // In sunpo_lwh each dimension is right-aligned to four characters and joined with ' X
            // '; a NULL dimension becomes four spaces with no separator. Length 300, width 200 and
            // height 150 give ' 300 X  200 X  150'. A value over four digits keeps only its last
            // four, so 12345 shows as 2345.
            command.AppendQuery(addQuery);

            // 売上金額
            if (this.rbAllTanka.IsChecked.Value)
            {
                //クエリには条件を加えない
            }
            // 売上金額は0のみ
            else if (this.rbZeroTanka.IsChecked.Value)
            {
                // In this mode a sale passes only if its total is 0 or NULL.
                command.AppendQuery(" AND (tsale.total = '0' OR tsale.total IS NULL) ");
            }

            // 請求
            if (this.rbAllSeikyu.IsChecked.Value)
            {
                //クエリには条件を加えない
            }
            // 未請求のみ
            else if (this.rbNotSeikyu.IsChecked.Value)
            {
                // A sale with no matching bundle row has a NULL cutoffdate, so it passes this
                // filter just like a sale whose bundle has cutoffdate 0.
                command.AppendQuery(" AND (bundle.cutoffdate = 0 OR bundle.cutoffdate IS NULL) ");
            }

            // 得意先
            command.AddIsNotNullOrEmpty(" AND client.clientNO = {0} ", "@clientNO", this.tbTokuisakiNo.Text);

            // 商品
            command.AddIsNotNullOrEmpty(" AND item.itemNO = {0} ", "@shohinNo", this.tbShohinNo.Text);

            // 請求先
            command.AddIsNotNullOrEmpty(" AND seikyu.clientNO = {0} ", "@seikyusakiNO", this.tbSeikyusakiNo.Text);

            // 材質
            command.AddIsNotNullOrEmpty(" AND materials.materialNO = {0} ", "@zaishitsuNo", this.tbZaishitsuNo.Text);

            // 段種
            command.AddIsNotNullOrEmpty(" AND materials.materialdiv = {0} ", "@dansyuNO", this.tbDansyuNO.Text);

            // 型式
            command.AddIsNotNullOrEmpty(" AND torder.patternCD = {0} ", "@kataNO", this.tbKataNO.Text);

            // 商品名
            command.AddLikeIsNotNullOrEmpty(" AND tsale.itemname LIKE {0} ", "@itemname", this.tbShohinName.Text, true, true);

            // 備考
            command.AddLikeIsNotNullOrEmpty(" AND tsale.biko LIKE {0} ", "@biko", this.tbBiko.Text, true, true);

            // 伝番
            command.AddIsNotNullOrEmpty(" AND tsale.saleNO >= {0} ", "@saleNOFrom", this.tbDenpyoNo_f.Text);
            // Each bound is a separate clause with its own parameter, and the comparisons use >=
            // and <=, so a range includes both of its ends.
            command.AddIsNotNullOrEmpty(" AND tsale.saleNO <= {0} ", "@saleNOTo", this.tbDenpyoNo_t.Text);

            // 受注番号
            command.AddIsNotNullOrEmpty(" AND tsale.orderNO >= {0} ", "@orderNOFrom", this.tbJuchuNo_f.Text);
            command.AddIsNotNullOrEmpty(" AND tsale.orderNO <= {0} ", "@orderNOTo", this.tbJuchuNo_t.Text);

            // 売上日
            command.AddIsNotNullOrEmpty(" AND tsale.saledate >= {0} ", "@saledateFrom", this.tbUriageDate_f.Text);
            command.AddIsNotNullOrEmpty(" AND tsale.saledate <= {0} ", "@saledateTo", this.tbUriageDate_t.Text);

            // 納期
            command.AddIsNotNullOrEmpty(" AND torder.deliverydate >= {0} ", "@noukiFrom", this.tbNouki_f.Text);
            // Delivery date comes from the LEFT-joined torder. A sale without an order has NULL
            // here and fails either bound.
            command.AddIsNotNullOrEmpty(" AND torder.deliverydate <= {0} ", "@noukiTo", this.tbNouki_t.Text);

            //寸法区分に条件を加える
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
            {
                // 長さ
                command.AddIsNotNullOrEmpty(" AND torder.sheetwidth >= {0} ", "@sunpoNagasaFrom", this.tbNaga_f.Text);
                // In 発注 mode the length boxes filter torder.sheetwidth and the width boxes filter
                // torder.sheetstream. The depth boxes are not used.
                command.AddIsNotNullOrEmpty(" AND torder.sheetwidth <= {0} ", "@sunpoNagasaTo", this.tbNaga_t.Text);

                // 巾
                command.AddIsNotNullOrEmpty(" AND torder.sheetstream  >= {0} ", "@sunpoHabaFrom", this.tbHaba_f.Text);
                command.AddIsNotNullOrEmpty(" AND torder.sheetstream  <= {0} ", "@sunpoHabaTo", this.tbHaba_t.Text);
            }
            else
            {
                // 長さ
                command.AddIsNotNullOrEmpty(" AND torder.length >= {0} ", "@sunpoNagasaFrom", this.tbNaga_f.Text);
                // The other modes filter on the order's own length, width and height.
                command.AddIsNotNullOrEmpty(" AND torder.length <= {0} ", "@sunpoNagasaTo", this.tbNaga_t.Text);

                // 巾
                command.AddIsNotNullOrEmpty(" AND torder.width  >= {0} ", "@sunpoHabaFrom", this.tbHaba_f.Text);
                command.AddIsNotNullOrEmpty(" AND torder.width  <= {0} ", "@sunpoHabaTo", this.tbHaba_t.Text);

                // 深さ
                command.AddIsNotNullOrEmpty(" AND torder.height >= {0} ", "@sunpoHukasaFrom", this.tbFuka_f.Text);
                // The IOdiv filter below is added only when at least one of the six size boxes has
                // text, so picking 内寸 or 外寸 alone restricts nothing. The enum value doubles as the
                // IOdiv code, so the combo's item order and the enum numbering must stay aligned.
                command.AddIsNotNullOrEmpty(" AND torder.height <= {0} ", "@sunpoHukasaTo", this.tbFuka_t.Text);

                // 寸法区分
                if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Uchiwa && !this.IsNullOrEmptyAllSunpo())
                    command.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Uchiwa);
                else if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Sotowa && !this.IsNullOrEmptyAllSunpo())
                    command.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Sotowa);
            }

            // ORDER BY句作成
            if (this.cbbHyojiJoken1.SelectedValue.Equals("5"))
                command.AppendQuery(" ORDER BY groupby_key, saleNO, detailsNO, orderby_key1, orderby_key2, clientNO, itemNO");
            else if (this.cbbHyojiJoken2.SelectedValue.Equals("5"))
                command.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, saleNO, detailsNO, clientNO, itemNO");
            else
                command.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, clientNO, itemNO, saleNO, detailsNO");

            // The ORDER BY built above always starts with groupby_key. When the first ordering
            // combo is 5, sale and detail numbers come before the keys. When only the second is 5,
            // they follow the two keys. Otherwise client and item numbers come before them. SELECT
            // aliases are usable there because ORDER BY sees them.
            using (var conn = ICSqlClient.CreateConnection())
            {
                conn.Open();
                try
                {
                    // Load reads the whole result into dt before the connection closes. The
                    // finally block closes it even when execution throws.
                    dt.Load(command.ExecuteReader(conn));
                }
                finally
                {
                    conn.Close();
                }
            }

            // When nothing matches, a table with zero rows is returned. The download and print
            // handlers check for that case.
            return dt;
        }

        /// <summary>
        /// 寸法項目が全てNullOrEmpty判定
        /// </summary>
        /// <returns>true:すべて</returns>
        private bool IsNullOrEmptyAllSunpo()
        {
            // True only when all six range boxes are empty; a single filled box makes it false.
            return string.IsNullOrEmpty(this.tbNaga_f.Text)
                    && string.IsNullOrEmpty(this.tbNaga_t.Text)
                    && string.IsNullOrEmpty(this.tbHaba_f.Text)
                    && string.IsNullOrEmpty(this.tbHaba_t.Text)
                    && string.IsNullOrEmpty(this.tbFuka_f.Text)
                    && string.IsNullOrEmpty(this.tbFuka_t.Text);
        }
    }

    /// <summary>
    /// 寸法区分（コンボの並び。内寸・外寸は t_order.IOdiv の値）
    /// </summary>
    public enum EnumSunpoKubun
    {
        /// <summary>内寸</summary>
        Uchiwa = 0,
        /// <summary>外寸</summary>
        Sotowa = 1,
        /// <summary>発注（シート寸法）</summary>
        Hachu = 2,
    }
}
