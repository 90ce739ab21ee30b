/*
 * Lets the user search past purchase detail lines (t_buy), tick several of them and hand the
 * ticked rows back to the caller. Each tick or untick updates sel, a list of "buyNO_detailsNO"
 * keys, and then re-queries those keys into the second grid, dg_selected, so that grid shows what
 * will be returned. The number of keys is capped at linCount, which the caller sets before showing
 * the window. On reflect, Get_Rowsdata copies dg_selected's rows into pr_rtn and the window
 * closes, and the caller then reads pr_rtn. Both grids use the same column list, SelectColumns,
 * and the same Load helper.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;

namespace Smart.Pages.KoubaiKanri
{
    /// <summary>
    /// 仕入履歴（過去の仕入明細を選んで仕入入力の空き行へ反映する）
    /// </summary>
    public partial class ShiireRireki : ICPopupWindow
    {
        #region メンバ変数
        /// <summary>
        /// 選んだ明細の "仕入番号_明細番号" の並び。selected_search の IN 句のパラメータにする。
        /// </summary>
        private ArrayList sel;

        //親から渡される値
        private string _ps_tcd;
        public string ps_tcd
        {
            get { return this._ps_tcd; }
            set { this._ps_tcd = value; }
        }
        /// <summary>
        /// pr_rtn is written only when reflect runs with at least one key in sel; otherwise it
        /// keeps whatever the caller left in it.
        /// </summary>
        private DataRow[] _pr_rtn;
        public DataRow[] pr_rtn
        {
            get { return this._pr_rtn; }
            set { this._pr_rtn = value; }
        }
        /// <summary>
        /// 選べる明細の上限（呼び出し元の空き行の数）
        /// </summary>
        private int _linCount;
        /// <summary>
        /// sel can never hold more than linCount keys, so with linCount 0 no row can be ticked at
        /// all.
        /// </summary>
        public int linCount
        {
            get { return this._linCount; }
            set { this._linCount = value; }
        }
        #endregion

        #region 表示処理
        public ShiireRireki()
        {
            InitializeComponent();
            //小ウインドウの Width　Height
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;

            // sel is created once here and emptied only by Clear. A new search therefore does not
            // drop earlier ticks, even though the new list shows every row unticked.
            this.sel = new ArrayList();
        }

        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.tbShiiresakiNo.Focus();
        }

        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 最後のボタンからのTabは最初の検索条件へ戻す
            if (Key.Tab == e.Key && btnModoru.IsFocused)
            {
                this.tbShiiresakiNo.Focus();
                // Marking the key handled stops WPF from moving focus past the last button, so Tab
                // cycles back to the first condition.
                e.Handled = true;
            }
        }
        #endregion

        #region コントロールイベント
        /// <summary>
        /// 検索ボタンのハンドラ
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                make_list();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタンのハンドラ
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The conditions, both grids and sel are reset together so the key list and the
            // selection grid never disagree.
            ICCommons.ClearRecur(this.inputArea);
            this.selectgrid.DataContext = null;
            this.dg_selected.DataContext = null;
            this.sel.Clear();
            this.tbShiiresakiNo.Focus();
        }

        /// <summary>
        /// 反映ボタンのハンドラ
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // When no selection list is shown, a no-selection message appears and the window stays
            // open.
            if (dg_selected.ItemsSource == null)
            {
                ICCommons.ShowNoSelectMessageBox("仕入履歴");
                return;
            }
            Get_Rowsdata();
            // The window closes without setting DialogResult, so the caller gets the result only
            // through pr_rtn.
            this.Close();
        }

        /// <summary>
        /// 戻るボタンのハンドラ
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window without touching pr_rtn.
            this.DialogResult = false;
        }

        /// <summary>
        /// 戻るボタン(ヘッダ)のハンドラ
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ヘルプボタンのハンドラ
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 仕入先検索ボタンのハンドラ
        /// </summary>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(this.tbShiiresakiNo);
        }

        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            // The supplier search opens for the box that raised the event, but only when
            // ICCommons.IsKeyDown_Up accepts the key.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// 商品検索ボタンのハンドラ
        /// </summary>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogSyohinKensaku(this.tb_sNO);
        }

        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogSyohinKensaku((ICTextBox)sender);
            }
        }

        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(this.tbShiiresakiNo, this.tbShiiresakiName);
        }

        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            // 番号が空なら手入力の品名（LIKE検索に使う）を残す
            if (this.tb_sNO.Text.Equals(""))
            {
                return;
            }
            ICCommonQuery.SetItemName(this.tb_sNO, this.tb_sname);
        }

        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // The text is selected both on focus and on a change of mouse capture, so clicking
            // into a box also selects its whole content instead of leaving only a caret.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// チェックボックス：選んだ明細を選択リストに加える・外す
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            // The checkbox lives in a grid row, so its DataContext is that row's DataRowView. Any
            // other context is ignored.
            DataRowView drv = ((CheckBox)sender).DataContext as DataRowView;
            DataRow dr = drv == null ? null : drv.Row;
            if (dr == null)
            {
                return;
            }
            CheckBox cb = (CheckBox)sender;
            // The row's selected column is written first so the grid data follows the box.
            dr["selected"] = cb.IsChecked.Value;
            // The key joins purchase number and detail number, so buyno 120 with detailsno 3 gives
            // "120_3".
            string key = dr["buyno"].ToString() + "_" + dr["detailsno"].ToString();

            // The Contains check keeps sel free of duplicate keys.
            if (cb.IsChecked == true && !sel.Contains(key))
            {
                // 上限に達していれば選ばせない
                if (linCount <= this.sel.Count)
                {
                    // For example, with linCount 3 and three keys already in sel, a fourth tick is
                    // undone here and dg_selected is not re-queried.
                    cb.IsChecked = false;
                    return;
                }
                sel.Add(key);
            }
            if (cb.IsChecked == false)
            {
                // Remove does nothing when the key is not in sel.
                sel.Remove(key);
            }
            // The selection grid is rebuilt from the database after every change instead of being
            // edited in place.
            make_selected();
        }

        /// <summary>
        /// 行のダブルクリックでチェックを切り替える
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The row container is looked up from the selected item. It is null when nothing is
            // selected or the row has no generated container, and in that case nothing happens.
            DataGridRow row = this.selectgrid.ItemContainerGenerator.ContainerFromItem(this.selectgrid.SelectedItem) as DataGridRow;
            if (row != null)
            {
                CheckBox checkbox = ICCommons.FindVisualChild<CheckBox>(row);
                if (checkbox != null)
                {
                    checkbox.IsChecked = !checkbox.IsChecked;
                    // Setting IsChecked from code raises no Click event, so the click handler is
                    // called directly to keep sel and dg_selected in step. That handler reads only
                    // the sender, so null event arguments are acceptable.
                    this.CheckBox_Click_1(checkbox, null);
                }
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 検索結果の一覧を作る
        /// </summary>
        private void make_list()
        {
            // When validation fails, no query runs and the grid keeps its previous contents.
            if (!ICValidatorBase.Validate(this.inputArea))
            {
                return;
            }
            DataTable result = list_search();
            // The selected column is added after loading, and every row is set to false, so the
            // checkbox binding starts from false rather than DBNull.
            result.Columns.Add("selected", typeof(System.Boolean));
            foreach (DataRow dr in result.Rows)
            {
                dr["selected"] = false;
            }
            this.selectgrid.DataContext = result;
        }

        /// <summary>
        /// 選択リストを作る（何も選んでいなければ空）
        /// </summary>
        private void make_selected()
        {
            this.dg_selected.DataContext = selected_search();
        }

        /// <summary>
        /// 選んだ明細を戻り値の行配列にする
        /// </summary>
        private void Get_Rowsdata()
        {
            // With no ticked rows, the method returns at once and pr_rtn is left unchanged.
            if (0 >= this.sel.Count)
            {
                return;
            }
            DataTable dt = this.dg_selected.DataContext as DataTable;
            this.pr_rtn = new DataRow[6];
            // Rows are copied from index 0 in dg_selected's order into a six-slot array, and
            // unused slots stay null. For example, two ticked rows fill slots 0 and 1.
            dt.Rows.CopyTo(this.pr_rtn, 0);
        }
        #endregion

        #region SQL文
        /// <summary>
        /// 仕入明細の選択列（一覧と選択リストで共通）
        /// </summary>
        private const string SelectColumns =
            " SELECT "
            + "  row_number() OVER (ORDER BY o.buydate, s.supplierNO, o.itemname, o.buyNO, o.detailsNO DESC) as bango "
            + " ,i.itemNO as itemno"
            + " ,o.itemname as itemname"
            + " ,o.buyamout as suuryou"
            + " ,o.buyprice as tanka"
            + " ,o.buytotal as kingaku"
            + " ,o.buydate as nengappi"
            + " ,o.biko as biko "
            + " ,o.orderNO as orderno "
            + " ,o.buyNO as buyno "
            + " ,o.detailsNO as detailsno "
            + " ,s.supplierNO as supplierno "
            + " ,s.suppliershortname as suppliername "
            + " FROM t_buy o"
            + "   LEFT OUTER JOIN m_item i ON o.itemCD = i.itemCD "
            + "   LEFT OUTER JOIN m_supplier s ON o.supplierCD = s.supplierCD "
            + " WHERE o.ddate IS NULL ";

        /// <summary>
        /// 検索処理
        /// </summary>
        public DataTable list_search()
        {
            // The query starts from SelectColumns, whose WHERE clause already excludes rows with a
            // ddate, so each filter below begins with AND.
            ICSqlCommand sql = ICSqlClient.CreateBuilder(SelectColumns);
            sql.AddIsNotNullOrEmpty(" AND s.supplierNO = {0} ", "@supplierNO", this.tbShiiresakiNo.Text);
            sql.AddIsNotNullOrEmpty(" AND i.itemNO = {0} ", "@shohinNo", this.tb_sNO.Text);
            sql.AddLikeIsNotNullOrEmpty(" AND o.itemname LIKE {0} ", "@shohinNm", this.tb_sname.Text, true, true);
            sql.AddIsNotNullOrEmpty(" AND o.buydate >= {0} ", "@buydateFrom", this.tb_nokifrom.Text);
            sql.AddIsNotNullOrEmpty(" AND o.buydate <= {0} ", "@buydateTo", this.tb_nokito.Text);
            sql.AddIsNotNullOrEmpty(" AND o.buyNO >= {0} ", "@denpyoNoFrom", this.tbDenpyoNo_f.Text);
            sql.AddIsNotNullOrEmpty(" AND o.buyNO <= {0} ", "@denpyoNoTo", this.tbDenpyoNo_t.Text);
            sql.AddIsNotNullOrEmpty(" AND o.orderNO >= {0} ", "@orderNoFrom", this.tbOrderNo_f.Text);
            sql.AddIsNotNullOrEmpty(" AND o.orderNO <= {0} ", "@orderNoTo", this.tbOrderNo_t.Text);
            // This ORDER BY repeats the one inside row_number, so bango runs 1, 2, 3 down the
            // displayed list.
            sql.AppendQuery(" ORDER BY o.buydate, s.supplierNO, o.itemname, o.buyNO, o.detailsNO DESC;");
            return Load(sql);
        }

        /// <summary>
        /// 選択リストの検索（選んだ明細がなければnull）
        /// </summary>
        public DataTable selected_search()
        {
            // An empty sel yields null, and make_selected then clears dg_selected's DataContext.
            if (this.sel.Count == 0)
            {
                return null;
            }
            ICSqlCommand sql = ICSqlClient.CreateBuilder(SelectColumns);
            StringBuilder names = new StringBuilder();
            for (int i = 0; i < this.sel.Count; i++)
            {
                // The parameter names are built in step with the values. For example, three keys
                // give "@sel0, @sel1, @sel2", each bound to the matching entry of sel.
                names.Append(0 == i ? "@sel0" : ", @sel" + i);
                sql.AddParameter("@sel" + i, this.sel[i]);
            }
            // Rows are matched by building the same buyNO_detailsNO text on the SQL side, so this
            // format must stay identical to the key made in CheckBox_Click_1.
            sql.AppendQuery(" AND CONVERT(VARCHAR,o.buyNO) + '_' + CONVERT(VARCHAR,o.detailsNO) IN ( " + names + " )");
            // The selection list is shown newest first. bango is still numbered by the OVER clause
            // order, counting only the selected rows.
            sql.AppendQuery(" ORDER BY o.buydate DESC, buyno");
            return Load(sql);
        }

        /// <summary>
        /// 問い合わせを実行して表にする
        /// </summary>
        private static DataTable Load(ICSqlCommand sql)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    // DataTable.Load reads the whole reader while the connection is open. The
                    // finally block closes the connection even when the query fails, and the using
                    // block then disposes it.
                    dt.Load(sql.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dt;
        }
        #endregion
    }
}
