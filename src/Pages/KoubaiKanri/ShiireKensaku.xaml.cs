/*
 * Implements a popup window for searching purchase records. The filter controls feed Select, which
 * builds one parameterised SQL query joining purchases to orders, items, suppliers, materials and
 * division names. Three display-condition combo boxes put sort and grouping expressions into the
 * select list. The resulting table is bound to the grid, written to a file by
 * ICCommons.FileWriter, or printed through ShiireReport. The static ShowDialog opens the window
 * with default sort choices. It returns the row the user confirms by button, double click or
 * Alt+V, and SaveRowAndClose stores that row in _selected just before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;
using System.Text;
using System.Diagnostics;
using Smart.Reports;
using System.Data;


namespace Smart.Pages.KoubaiKanri
{
    /// <summary>
    /// ShiireKensaku.xaml の相互作用ロジック
    /// </summary>
    public partial class ShiireKensaku : ICPopupWindow
    {
        /// <summary>
        /// Row chosen in SaveRowAndClose. It stays null unless a row was confirmed, and the static
        /// ShowDialog hands it to the caller after the window closes.
        /// </summary>
        private DataRow _selected = null;

        /// <summary>
        /// DataTableの戻り値
        /// </summary>
        /// <returns>DataTableの戻り値</returns>
        private DataTable Select()
        {
            // 返却用
            DataTable dt = new DataTable();


            // クエリを実行  
            var comm = ICSqlClient.CreateBuilder();

            // The select list ends with three placeholders that string.Format fills with column
            // expressions picked in the display-condition combo boxes, so the report's sort and
            // group keys come back as ordinary columns. Every join is a left outer join, so a
            // purchase with no matching order, item or supplier still appears, with nulls in those
            // columns. m_div is joined three times, each limited by a fixed divNO, so one table
            // supplies three separate name lists. Rows whose ddate is set are excluded.
            string strSQL = @"SELECT
     supplier.supplierNO --仕入先番号
    ,supplier.suppliershortname --仕入先
    ,item.itemNO --商品番号
    ,tbuy.itemname --商品

    ,tbuy.buydate --仕入日
    ,torder.deliverydate --納期
    ,tbuy.buyNO --仕入番号
    ,tbuy.detailsNO --明細番号

    ,tbuy.buyamout --仕入数
    ,tbuy.buyprice --仕入単価
    ,tbuy.buytotal --仕入金額
    ,tbuy.biko as buybiko --仕入備考

    ,tbuy.orderNO --受注番号

    ,torder.sheetamount --受注数
    ,torder.buyprice AS orderprice --受注単価

    ,materialdiv.divname AS materialdiv --段種
    ,materials.materialname --材質
    ,torder.sheetwidth --シート寸法（巾）
    ,torder.sheetstream --シート寸法（流）
    ,patterndiv.divname AS pattern --型式
    ,iodiv.divname AS sunpo --寸法（区分）
    ,torder.length --寸法（長）
    ,torder.width --寸法（巾）
    ,torder.height --寸法（深）
    ,torder.sheetm2 --㎡

    ,torder.biko as juchubiko --受注備考
-- 以降はレポート向け項目
    ,{0} AS orderby_key1 --並び順キー1
    ,{1} AS orderby_key2 --並び順キー2
    ,{2} AS groupby_key --集計条件キー

FROM t_buy AS tbuy
LEFT OUTER JOIN t_order     AS torder      ON tbuy.orderNO     = torder.orderNO
LEFT OUTER JOIN m_item      AS item        ON tbuy.itemcd      = item.itemcd
LEFT OUTER JOIN m_supplier  AS supplier    ON tbuy.suppliercd  = supplier.suppliercd

LEFT OUTER JOIN m_materials AS materials   ON torder.materialCD = materials.materialcd
LEFT OUTER JOIN m_div       AS materialdiv ON 6 = materialdiv.divNO AND materials.materialdiv = materialdiv.divCD
LEFT OUTER JOIN m_div       AS iodiv       ON 5 = iodiv.divNO       AND torder.IOdiv = iodiv.divCD
LEFT OUTER JOIN m_div       AS patterndiv  ON 4 = patterndiv.divNO  AND torder.patternCD = patterndiv.divCD
WHERE tbuy.ddate IS NULL
";

            // Only the combo-box expressions are formatted into the text; typed filter values are
            // passed as parameters below. Example: with the defaults "3" and "4" the query selects
            // supplier.supplierNO AS orderby_key1 and item.itemNO AS orderby_key2.
            string strSQLDay = string.Format(strSQL, GetStrOrderby(1), GetStrOrderby(2), GetStrGroupby());
            comm.AppendQuery(strSQLDay);

            // 0円のみを表示する場合
            if (rbZeroTanka.IsChecked.Value)
            {
                // Zero-price mode keeps rows whose total is 0 or null. With the all-price radio
                // button checked, no amount condition is added.
                comm.AppendQuery(" AND (tbuy.buytotal = '0' OR tbuy.buytotal IS NULL) ");
            }

            // Each condition goes to the builder with its own parameter name and the text box
            // value. Conditions on torder or materials columns test left-joined values, so a
            // purchase with no matching order cannot satisfy them.
            comm.AddIsNotNullOrEmpty(" AND supplier.supplierNO = {0} ", "@supplierNO", tbShiiresakiNo.Text);
            comm.AddIsNotNullOrEmpty(" AND item.itemNO = {0} ", "@shohinNo", tbShohinNo.Text);
            comm.AddIsNotNullOrEmpty(" AND materials.materialNO = {0} ", "@zaishitsuNo", tbZaishitsuNo.Text);
            comm.AddIsNotNullOrEmpty(" AND materials.materialdiv = {0} ", "@dansyuNO", tbDansyuNO.Text);
            comm.AddIsNotNullOrEmpty(" AND torder.patternCD = {0} ", "@kataNO", tbKataNO.Text);
            comm.AddLikeIsNotNullOrEmpty(" AND tbuy.itemname LIKE {0} ", "@itemname", tbShohinName.Text, true, true);
            comm.AddLikeIsNotNullOrEmpty(" AND tbuy.biko LIKE {0} ", "@biko", tbBiko.Text, true, true);

            // From and to bounds are separate calls with separate parameters, so one bound can be
            // given alone to form an open range.
            comm.AddIsNotNullOrEmpty(" AND tbuy.buyNO >= {0} ", "@buyNOFrom", tbShiireNo_f.Text);
            comm.AddIsNotNullOrEmpty(" AND tbuy.buyNO <= {0} ", "@buyNOTo", tbShiireNo_t.Text);

            comm.AddIsNotNullOrEmpty(" AND tbuy.orderNO >= {0} ", "@orderNOFrom", tbJuchuNo_f.Text);
            comm.AddIsNotNullOrEmpty(" AND tbuy.orderNO <= {0} ", "@orderNOTo", tbJuchuNo_t.Text);

            comm.AddIsNotNullOrEmpty(" AND tbuy.buydate >= {0} ", "@buydateFrom", tbShiireDate_f.Text);
            comm.AddIsNotNullOrEmpty(" AND tbuy.buydate <= {0} ", "@buydateTo", tbShiireDate_t.Text);

            comm.AddIsNotNullOrEmpty(" AND torder.deliverydate >= {0} ", "@noukiFrom", tbNouki_f.Text);
            comm.AddIsNotNullOrEmpty(" AND torder.deliverydate <= {0} ", "@noukiTo", tbNouki_t.Text);

            // Index 2 makes the length and width boxes act on sheet dimensions: tbNaga is compared
            // with sheetwidth and tbHaba with sheetstream. The depth boxes are not used, which
            // matches cbbSunpoKubun_SelectionChanged making them read-only.
            if (cbbSunpoKubun.SelectedIndex == 2)
            {
                comm.AddIsNotNullOrEmpty(" AND torder.sheetwidth >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.sheetwidth <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.sheetstream  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.sheetstream  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
            }
            else
            {
                comm.AddIsNotNullOrEmpty(" AND torder.length >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.length <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.width  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.width  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.height >= {0} ", "@sunpoHukasaFrom", tbFuka_f.Text);
                comm.AddIsNotNullOrEmpty(" AND torder.height <= {0} ", "@sunpoHukasaTo", tbFuka_t.Text);


                // The IOdiv condition is added only when at least one dimension box has text, so
                // choosing index 0 or 1 without any sizes does not narrow the results. Index 0
                // filters on IOdiv 0 and index 1 on IOdiv 1.
                if (cbbSunpoKubun.SelectedIndex == 0 && !IsNullOrEmptyAllSunpo())
                {
                    comm.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", 0);
                }else if(cbbSunpoKubun.SelectedIndex == 1 && !IsNullOrEmptyAllSunpo())
                {
                    comm.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", 1);
                }
            }

            // Value "5" maps to the constant '' key, which sorts nothing, so the purchase and
            // detail numbers move forward. They come right after groupby_key when key 1 is "5",
            // and after both keys when key 2 is "5". Otherwise rows sort by the keys, then
            // supplier, item, purchase number and detail number.
            if (cbbHyojiJoken1.SelectedValue.Equals("5"))
            {
                comm.AppendQuery(" ORDER BY groupby_key, buyNO, detailsNO, orderby_key1, orderby_key2, supplierNO, itemNO ");
            }
            else if (cbbHyojiJoken2.SelectedValue.Equals("5"))
            {
                comm.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2 ,buyNO, detailsNO, supplierNO, itemNO ");
            }
            else
            {
                comm.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, supplierNO, itemNO, buyNO, detailsNO ");
            }


            // The reader is loaded completely into dt before the finally block closes the
            // connection. The using block disposes the connection even if Load throws.
            using (var conn = ICSqlClient.CreateConnection())
            {
                conn.Open();
                try
                {
                    dt.Load(comm.ExecuteReader(conn));
                }
                finally
                {
                    conn.Close();
                }
            }

            return dt;
        }

        /// <summary>
        /// サイズがなにも入力されていないかどうかチェックするメソッド
        /// </summary>
        private bool IsNullOrEmptyAllSunpo()
        {
            // True only when all six from/to dimension boxes are empty. Select uses this to decide
            // whether the dimension-kind combo box adds an IOdiv condition.
            return String.IsNullOrEmpty(tbNaga_f.Text) && String.IsNullOrEmpty(tbNaga_t.Text) && String.IsNullOrEmpty(tbHaba_f.Text) && String.IsNullOrEmpty(tbHaba_t.Text) && String.IsNullOrEmpty(tbFuka_f.Text) && String.IsNullOrEmpty(tbFuka_t.Text);
        }


        public ShiireKensaku()
        {
            InitializeComponent();

            // Sizes the popup to the main window and copies its scale factors so the layout
            // matches. The cast requires the main window to be Smart.MainWindow.
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            this.WinSize.ScaleX = ((Smart.MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            this.WinSize.ScaleY = ((Smart.MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// 得意先情報のみ値を返却    
        /// </summary>
        /// <param name="tokuisakiNo">得意先番号</param>
        /// <returns></returns>
        public static DataRow ShowDialog(string tokuisakiNo)
        {
            ShiireKensaku window = new ShiireKensaku();

            // Defaults on each open: all prices, sort key 1 by supplier number ("3") and sort key
            // 2 by item number ("4"). cbbHyojiJoken3 keeps whatever value the window starts with.
            window.rbAllTanka.IsChecked = true;
            window.cbbHyojiJoken1.SelectedValue = "3";
            window.cbbHyojiJoken2.SelectedValue = "4";

            // ダイアログを表示する。    
            bool? result = window.ShowDialog();

            // True comes only from btnModoru setting DialogResult, which yields null.
            // SaveRowAndClose closes without setting DialogResult, so the result is false and the
            // stored row is returned. btnModoruHeader also gives false, but _selected is still
            // null then.
            if (result != null && (bool)result)
            {
                // 閉じるボタン押下時    
                return null;
            }
            else
            {
                // 行の操作がある場合    
                return window._selected;
            }
        }


        #region イベント

        void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Starts input in the supplier number box once the window is loaded.
            tbShiiresakiNo.Focus();
        }

        /// <summary>
        /// TabでWindowのボタンにフォーカスが当たらないように
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    // Tab from the second sort combo box jumps to the extract button instead of
                    // the window buttons. Every other key, and Tab from any other control, is left
                    // unhandled.
                    if (cbbHyojiJoken2.IsFocused)
                    {
                        btnKensaku.Focus();
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>抽出ボタン</summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows a wait cursor while the query runs; the finally block restores it even if
                // Select throws. The grid is bound through its DataContext to the new table.
                this.Cursor = Cursors.Wait;
                selectgrid.DataContext = Select();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>[戻る]ボタン押下時の処理</summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>[反映]ボタン押下時の処理</summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // Confirms the selected grid row; this is the same path as a double click and Alt+V.
            SaveRowAndClose();
        }

        /// <summary>[ダウンロード]ボタン押下時の処理</summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                DataTable dataTable = Select();

                if (dataTable.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // Works on a copy with string-typed columns, so dates can be replaced by trimmed
                // text and the key columns by empty strings.
                DataTable eigyoudt = CopyDataTable(dataTable);
                foreach (DataRow dr in eigyoudt.Rows)
                {
                    // The sort and group keys only serve the report, so they are blanked in the
                    // written file.
                    dr["orderby_key1"] = string.Empty;
                    dr["orderby_key2"] = string.Empty;
                    dr["groupby_key"] = string.Empty;
                    // Keeps the first ten characters of the date text, which drops a trailing time
                    // part. A null or empty value becomes "".
                    dr["deliverydate"] = (string.IsNullOrEmpty(ICCommons.ObjectToString(dr["deliverydate"]))) ? "" : ICCommons.ObjectToString(dr["deliverydate"]).Remove(10);
                    dr["buydate"] = (string.IsNullOrEmpty(ICCommons.ObjectToString(dr["buydate"]))) ? "" : ICCommons.ObjectToString(dr["buydate"]).Remove(10);
                }


                // The 25 quoted headers follow the selected columns in order, except sheetm2. The
                // three key columns after juchubiko get no header.
                string[] header ={"\"仕番\"",
                "\"仕入先\"",
                "\"商番\"",
                "\"商品\"",
                "\"仕入日\"",
                "\"納期\"",
                "\"仕入番号\"",
                "\"明細\"",
                "\"仕入数\"",
                "\"仕入単価\"",
                "\"金額\"",
                "\"仕入備考\"",
                "\"受注番号\"",
                "\"仕入数(受注)\"",
                "\"仕入単価(受注)\"",
                "\"段種\"",
                "\"材質\"",
                "\"ｼｰﾄ寸法(長)\"",
                "\"ｼｰﾄ寸法(巾)\"",
                "\"型式\"",
                "\"寸法\"",
                "\"長\"",
                "\"巾\"",
                "\"深\"",
                "\"受注備考\""};

                // Counting from zero, position 24 in the selected column order is sheetm2.
                // Removing it lines the data columns up with the header list.
                int[] delColum = { 24 };
                eigyoudt = ICCommons.DelColum(eigyoudt, delColum);

                // The file name carries a timestamp down to the second, so two downloads in
                // different seconds get different names.
                ICCommons.FileWriter(string.Format("仕入一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss")), header, eigyoudt);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>[印刷]ボタン押下時の処理</summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                DataTable dt = Select();

                if (dt.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // The report receives the full table, including the sort and group key columns
                // that the download blanks.
                ShiireReport report = new ShiireReport();
                report.DataSource = dt;

                string companyName = ICCommonQuery.GetCompanyName();

                report.SetCompanyName(companyName);
                // Run must finish before the viewer reads report.Document.
                report.Run(false);

                Viewer viewer = new Viewer
                {
                    viewer1 = { Document = report.Document },
                    Text = "仕入一覧表"
                };
                viewer.ShowDialog();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>[クリア]ボタン押下時の処理</summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the inputs inside gdContrntsRegion and unbinds the grid. It then checks the
            // all-price radio button again, so Select adds no zero-price condition.
            ICCommons.ClearRecur(gdContrntsRegion);
            selectgrid.DataContext = null;
            rbAllTanka.IsChecked = true;

            tbShiiresakiNo.Focus();
        }

        /// <summary>[戻る]ボタン押下時の処理</summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // False makes ShowDialog return _selected, which is still null here because it is set
            // only just before Close in SaveRowAndClose.
            DialogResult = false;
        }

        /// <summary>
        /// ヘルプボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Opens the configured help URL through the shell, with a wait cursor until the
                // call returns.
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }

        }


        /// <summary>仕入先検索ボタン押下時の処理</summary>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            //仕入先検索画面出力メソッド
            ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo);

        }

        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                // When ICCommons.IsKeyDown_Up accepts the key event, opens the supplier lookup for
                // the sender. The cast requires the sender to be a RalvaLio.ICTextBox.
                ICCommons.ShowDialogShiiresakiKensaku((RalvaLio.ICTextBox)sender);
            }
        }

        /// <summary>商品検索ボタン押下時の処理</summary>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            //商品検索画面出力メソッド
            ICCommons.ShowDialogSyohinKensaku(tbShohinNo);

        }

        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                // Same key-triggered lookup as the supplier box, opening the item search for the
                // sender.
                ICCommons.ShowDialogSyohinKensaku((RalvaLio.ICTextBox)sender);
            }
        }

        /// <summary>材質検索ボタン押下時の処理</summary>
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            //材質検索画面出力メソッド
            ICCommons.ShowDialogZaishitsuKensaku(tbZaishitsuNo);

        }

        private void tbZaishitsuNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                // Same key-triggered lookup, opening the material search for the sender.
                ICCommons.ShowDialogZaishitsuKensaku((RalvaLio.ICTextBox)sender);
            }
        }


        /// <summary>仕入先コード変更時の処理</summary>
        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            // Refreshes the supplier name display whenever the supplier code changes.
            ICCommonQuery.SetSupplierRName(tbShiiresakiNo, tbShiiresakiName);
        }

        /// <summary>商品コード変更時の処理</summary>
        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            // Skips the lookup for an empty code, so tbShohinName keeps its text. Select also uses
            // that box as a LIKE filter on the item name.
            if (tbShohinNo.Text.Equals("")) return;
            ICCommonQuery.SetItemName(tbShohinNo, tbShohinName);
        }

        /// <summary>材質コード値変更時の処理</summary>
        private void tbZaishitsuNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetMaterialsName(tbZaishitsuNo, tbZaishitsuName, null);
        }

        /// <summary>段種コード値変更時の処理</summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(tbDansyuNO, tbDansyuName);
        }

        /// <summary>型式コード値変更時の処理</summary>
        private void tbKataNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetKataName(tbKataNO, tbKataName);
        }

        #region 半角カタカナテキストボックス全選択処理
        /// <summary>
        /// 全選択処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text when a TextBox gets focus; any other sender is ignored.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 全選択処理（マウスキャプチャ変更時）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Repeats the select-all when mouse capture changes, so clicking into the box still
            // leaves all text selected.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        #endregion

        /// <summary>
        /// 寸法区分のSelection変更イベント
        ///  "その他"選択時、"深"の入力不可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbSunpoKubun_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 2 is the sheet-dimension mode, in which Select ignores depth, so both depth
            // boxes become read-only. Any other index makes them editable again.
            if (cbbSunpoKubun.SelectedIndex == 2)
            {
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, true);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, true);
            }
            else
            {
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, false);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, false);
            }

        }

        /// <summary>
        /// データグリッド ダブルクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click confirms like the reflect button; if no row is selected, the window
            // stays open.
            SaveRowAndClose();
        }

        /// <summary>
        /// データグリッド Altキー + v押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectgrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports the letter in SystemKey and sets Key to
                // Key.System, so SystemKey is the value compared with V.
                Key key = e.SystemKey;
                ModifierKeys modifier = Keyboard.Modifiers;
                if ((modifier & ModifierKeys.Alt) != 0 && key == Key.V)
                {
                    SaveRowAndClose();
                }
            }
        }
        #endregion

        /// <summary>データ行を保存してウィンドウを閉じる。</summary>
        private void SaveRowAndClose()
        {
            // With no selected row the method returns early, leaving the window open and _selected
            // unchanged.
            DataRow dr = ICCommons.GetSelectedDataRow(selectgrid);
            if (dr == null)
            {
                return;
            }

            _selected = dr;
            Close();
        }


        /// <summary>
        /// 表示条件（並び順）のSQLを返す
        /// </summary>
        /// <param name="i">1:並び順キー1, それ以外:並び順キー2</param>
        private string GetStrOrderby(int i)
        {
            StringBuilder sb = new StringBuilder("");
            // 1 returns the expression for sort key 1 from cbbHyojiJoken1; any other value uses
            // cbbHyojiJoken2.
            if (i == 1)
            {
                sb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken1));
            }
            else
            {
                sb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken2));
            }

            return sb.ToString();
        }

        private string GetStrGroupby()
        {
            StringBuilder sb = new StringBuilder("");
            // The group key always comes from cbbHyojiJoken3.
            sb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken3));
            return sb.ToString();
        }

        private string CbbHyojiJokenSelectedValue(RalvaLio.ICComboBox cbb)
        {
            // Maps a combo value to a SQL expression: "1" delivery date, "2" purchase date, "3"
            // supplier number, "4" item number, "5" the constant ''. Null or any other value gives
            // an empty string.
            switch (ICCommons.ObjectToString(cbb.SelectedValue))
            {
                case "1":
                    return "torder.deliverydate";
                case "2":
                    return "tbuy.buydate";
                case "3":
                    return "supplier.supplierNO";
                case "4":
                    return "item.itemNO";
                case "5":
                    return "''";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Copies column names and values only. Columns added by name get the default string type,
        /// and a repeated column name is added once.
        /// </summary>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            DataTable toDt = new DataTable();

            #region 新規データテーブルにカラムを追加
            string strColumnName;
            foreach (DataColumn dc in fromDt.Columns)
            {
                strColumnName = dc.ColumnName;
                if (!toDt.Columns.Contains(strColumnName))
                {
                    toDt.Columns.Add(strColumnName);
                }
            }
            #endregion

            #region 新規データテーブルに行をセット
            foreach (DataRow dr in fromDt.Rows)
            {
                DataRow row = toDt.NewRow();
                foreach (DataColumn dc in fromDt.Columns)
                {
                    // Values are copied by column name, so each source column fills the copy's
                    // column of the same name.
                    row[dc.ColumnName] = dr[dc.ColumnName];
                }

                toDt.Rows.Add(row);
            }
            #endregion

            return toDt;
        }
    }
}
