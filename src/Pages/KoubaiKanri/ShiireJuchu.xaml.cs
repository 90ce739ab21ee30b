/*
 * Runs a popup that searches non-deleted purchase-order rows by supplier, client, material,
 * pattern, item, order-number, delivery-date and size filters, and lets the user tick rows to pick
 * them. The search results go to selectgrid with an added "selected" column. Each tick or untick
 * updates the order-number list in sel, up to the _linCount limit. After each change the picked
 * orders are read back from the database into dg_selected. The confirm button copies those picked
 * rows into pr_rtn and closes the window, and the caller reads them from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using Smart.NorlaRo;
using System.Diagnostics;
using System.Data;
using Smart.RalvaLio.ICValidators;
using System.Collections;

namespace Smart.Pages.KoubaiKanri
{
    /// <summary>
    /// ShiireJuchu.xaml の相互作用ロジック
    /// </summary>
    public partial class ShiireJuchu : ICPopupWindow
    {
        /// <summary>
        /// Order numbers (as strings) the user has ticked, in the order ticked; it is the only
        /// input of selected_search and survives new searches until cleared.
        /// </summary>
        private ArrayList sel;
        private string _ps_tcd;
        private DataRow[] _pr_rtn;
        /// <summary>
        /// Upper bound on how many orders may be ticked; while it is left at its default of 0,
        /// every tick is reverted at once.
        /// </summary>
        private int _linCount;
        ///<summary>
        ///受注を検索する
        ///</summary>
        public DataTable list_search()
        {
            DataTable jtable = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            // bango is numbered by delivery date, item no, item name, order no, while the final
            // ORDER BY sorts by delivery date, supplier no, item no, order no, so the displayed
            // numbers need not run in sequence.
            string sql = @"SELECT
  row_number() OVER (ORDER BY o.deliverydate, i.itemNO, o.itemname, o.orderNO) as bango
 ,i.itemNo as itemno
 ,o.itemname as itemnm

,ISNULL(' '+ o.itemname , '')
+ISNULL(' '+ d6.divname , '')
+ISNULL(' '+ m.materialname , '')
+ISNULL(' '+ convert(varchar,o.sheetwidth) , '')
+ISNULL('X'+ convert(varchar,o.sheetstream) , '') AS itemname

 --,o.orderamout as suuryou
 ,o.sheetamount as suuryou --仕入数(シート枚数)
 --,o.price as tanka
 ,o.buyprice as tanka --仕入単価
 ,o.buykingaku as kingaku
 ,o.orderdate as nengappi
 ,o.deliverydate as noki
, o.biko as biko
, o.orderNO as orderno
, o.sheetwidth AS sheetwidth
, o.sheetstream AS sheetstream
,d6.divname AS danshu
, m.materialname
,d4.divname AS keisiki
, s.supplierNO as supplierno
, s.suppliername as suppliername
 FROM t_order o
   LEFT OUTER JOIN m_item      i ON o.itemCD = i.itemCD
   LEFT OUTER JOIN m_client    c ON o.clientCD = c.clientCD
   LEFT OUTER JOIN m_supplier  s ON o.supplierCD = s.supplierCD
   LEFT OUTER JOIN m_materials m ON o.materialCD = m.materialCD
   LEFT OUTER JOIN m_div      d6 ON 6 = d6.divNO AND m.materialdiv = d6.divCD
   LEFT OUTER JOIN m_div      d4 ON 4 = d4.divNO AND o.patternCD = d4.divCD
   --LEFT OUTER JOIN t_buy       b ON o.orderNO = b.orderNO AND b.ddate IS NULL
 WHERE o.ddate IS NULL ";

            // Later conditions are appended after the base WHERE, so each one must begin with "
            // AND".
            cmd.AppendQuery(sql);

            //全件・未回答区分
            if (rbAllShiire.IsChecked.Value == true)
            {
            }
            else if (rbMikeijyoShiire.IsChecked.Value == true)
            {
                // The unposted filter keeps an order only when it has no non-deleted t_buy row;
                // the "all" button adds nothing, and with neither button checked no filter is
                // added either.
                cmd.AppendQuery(@" AND (select count(*) from t_buy where orderNO = o.orderNO AND t_buy.ddate IS NULL) < 1");
            }

            // Each filter passes its clause, parameter name and textbox text to the builder in
            // call order, so the SQL grows in exactly this sequence.
            cmd.AddIsNotNullOrEmpty(" AND s.supplierNO = {0} ", "@supplierNO", tbShiiresakiNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND c.clientNO = {0} ", "@clientNO", tb_tcd.Text);
            cmd.AddIsNotNullOrEmpty(" AND m.materialdiv = {0} ", "@materialdiv", tbDansyuNO.Text);
            cmd.AddIsNotNullOrEmpty(" AND m.materialNO = {0} ", "@materialNO", tbZaishitsuNO.Text);
            cmd.AddIsNotNullOrEmpty(" AND o.patternCD = {0} ", "@patternCD", tbKataNO.Text);
            cmd.AddLikeIsNotNullOrEmpty(" AND o.biko LIKE {0} ", "@biko", tbBiko.Text, true, true);
            cmd.AddIsNotNullOrEmpty(" AND i.itemNO = {0} ", "@shohinNo", tb_sNO.Text);
            cmd.AddLikeIsNotNullOrEmpty(" AND o.itemname LIKE {0} ", "@shohinNm", tb_sname.Text, true, true);
            cmd.AddIsNotNullOrEmpty(" AND o.orderNO >= {0} ", "@ordernoFrom", tbOrderNo_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND o.orderNO <= {0} ", "@ordernoTo", tbOrderNo_t.Text);
            cmd.AddIsNotNullOrEmpty(" AND o.deliverydate >= {0} ", "@noukiFrom", tb_nokifrom.Text);
            cmd.AddIsNotNullOrEmpty(" AND o.deliverydate <= {0} ", "@noukiTo", tb_nokito.Text);

            // Index 2 is the sheet mode: length and width bounds apply to sheetwidth and
            // sheetstream, and the depth boxes are left out of the query.
            if (cbbSunpoKubun.SelectedIndex == 2)
            {
                // シート
                cmd.AddIsNotNullOrEmpty(" AND o.sheetwidth >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.sheetwidth <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.sheetstream  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.sheetstream  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
            }
            else
            {
                // 規格
                cmd.AddIsNotNullOrEmpty(" AND o.length >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.length <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.width  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.width  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.height >= {0} ", "@sunpoHukasaFrom", tbFuka_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND o.height <= {0} ", "@sunpoHukasaTo", tbFuka_t.Text);

                // The IOdiv condition (0 for index 0, 1 for index 1) is added only when at least
                // one size box is filled; for example index 0 with tbNaga_f = "100" yields length
                // >= 100 AND IOdiv = 0, while all boxes blank gives no IOdiv condition.
                if (cbbSunpoKubun.SelectedIndex == 0 && !IsNullOrEmptyAllSunpo())
                    cmd.AddIsNotNullOrEmpty(" AND o.IOdiv = {0}", "@IOdiv", 0);
                else if (cbbSunpoKubun.SelectedIndex == 1 && !IsNullOrEmptyAllSunpo())
                    cmd.AddIsNotNullOrEmpty(" AND o.IOdiv = {0}", "@IOdiv", 1);
            }

            // This ORDER BY must stay last because every condition has already been appended
            // before it.
            cmd.AppendQuery(" ORDER BY o.deliverydate, s.supplierno, i.itemNO, o.orderNO;");
            using (SqlConnection objConnection = ICSqlClient.CreateConnection())
            {
                objConnection.Open();
                try
                {
                    // Load reads the whole reader into the table before the finally closes the
                    // connection.
                    jtable.Load(cmd.ExecuteReader(objConnection));
                }
                finally
                {
                    objConnection.Close();
                }
            }
            return jtable;
        }

        /// <summary>
        ///choice
        /// </summary>
        public DataTable selected_search()
        {
            DataTable jtable = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            // With nothing ticked the method returns null rather than an empty table, and
            // make_selected then clears dg_selected.
            if (sel.Count == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder("");
            string sql = @"SELECT
  row_number() OVER (ORDER BY o.deliverydate, s.supplierno, o.itemname, o.orderNO) as bango
 ,i.itemNo as itemno
 ,o.itemname as itemnm

,ISNULL(' '+ o.itemname , '')
+ISNULL(' '+ d6.divname , '')
+ISNULL(' '+ m.materialname , '')
+ISNULL(' '+ convert(varchar,o.sheetwidth) , '')
+ISNULL('X'+ convert(varchar,o.sheetstream) , '') AS itemname

 --,o.orderamout as suuryou
 ,o.sheetamount as suuryou --仕入数(シート枚数)
 --,o.price as tanka
 ,o.buyprice as tanka --仕入単価
 ,o.buykingaku as kingaku
 ,o.orderdate as nengappi
 ,o.deliverydate as noki
, o.biko as biko
, o.orderNO as orderno
, o.sheetwidth AS sheetwidth
, o.sheetstream AS sheetstream
,d6.divname AS danshu
, m.materialname
,d4.divname AS keisiki
, s.supplierNO as supplierno
, s.suppliername as suppliername
 FROM t_order o
   LEFT OUTER JOIN m_item      i ON o.itemCD = i.itemCD
   LEFT OUTER JOIN m_client    c ON o.clientCD = c.clientCD
   LEFT OUTER JOIN m_supplier  s ON o.supplierCD = s.supplierCD
   LEFT OUTER JOIN m_materials m ON o.materialCD = m.materialCD
   LEFT OUTER JOIN m_div      d6 ON 6 = d6.divNO AND m.materialdiv = d6.divCD
   LEFT OUTER JOIN m_div      d4 ON 4 = d4.divNO AND o.patternCD = d4.divCD
   --LEFT OUTER JOIN t_buy       b ON o.orderNO = b.orderNO
 WHERE o.ddate IS NULL ";
            sb.Append(sql);
            // The IN list is built from sel; each order number is wrapped in single quotes with
            // any embedded quote doubled, e.g. ab'c becomes 'ab''c'.
            sb.Append(" AND o.orderno IN ( ");

            int i = 0;
            foreach (object s in sel)
            {
                sb.Append("'" + s.ToString().Replace("'", "''") + "'");
                // i counts the items written so far; after the last item the loop breaks, so no
                // comma follows the final value.
                if (sel.Count == ++i) { break; }
                sb.Append(", ");
            }
            sb.Append(" )");
            sb.Append(" ORDER BY o.deliverydate, s.supplierno, o.itemname, o.orderNO");
            cmd.AppendQuery(sb.ToString());

            using (SqlConnection objConnection = ICSqlClient.CreateConnection())
            {
                objConnection.Open();
                try
                {
                    jtable.Load(cmd.ExecuteReader(objConnection));
                }
                finally
                {
                    objConnection.Close();
                }
            }
            return jtable;
        }
        ///<summary>
        ///注文引当一覧のコンストラクタ
        ///</summary>
        public ShiireJuchu()
        {
            InitializeComponent();

            // The popup takes the main window's current size and scale factors; the cast throws if
            // the main window is not a MainWindow.
            this.Width = System.Windows.Application.Current.MainWindow.Width;
            this.Height = System.Windows.Application.Current.MainWindow.Height;

            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;

            sel = new ArrayList();
        }
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Loaded runs after InitializeComponent, so the radio default and initial focus are
            // set on live controls.
            Set_init();
        }

        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.Tab)
            {
                // Tab leaving the last size box jumps straight to the search button; modifiers are
                // not checked, so Shift+Tab from that box goes there too.
                if (tbFuka_t.IsFocused)
                {
                    btnKensaku.Focus();
                    // Marking the event handled stops WPF's normal Tab traversal from moving focus
                    // again.
                    e.Handled = true;
                }
            }
        }
        public string ps_tcd
        {
            get { return _ps_tcd; }
            set { _ps_tcd = value; }
        }
        public DataRow[] pr_rtn
        {
            get { return _pr_rtn; }
            set { _pr_rtn = value; }
        }
        public int linCount
        {
            get { return _linCount; }
            set { _linCount = value; }
        }
        private void Set_init()
        {
            rbMikeijyoShiire.IsChecked = true;
            this.tbShiiresakiNo.Focus();
        }

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //ヘルプボタン押下
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is reset in finally, so it is restored even if starting the help
                // target throws.
                Cursor = Cursors.Wait;
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // make_list runs the query on the UI thread, so the wait cursor shows for the
                // whole search.
                Cursor = Cursors.Wait;
                make_list();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            //クリアボタン押下
            ICCommons.ClearRecur(inputArea);
            rbMikeijyoShiire.IsChecked = true;
            selectgrid.DataContext = null;
            dg_selected.DataContext = null;
            sel.Clear();
            this.tbShiiresakiNo.Focus();
        }

        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            //反映ボタン押下
            if (dg_selected.ItemsSource == null)
            {
                ICCommons.ShowNoSelectMessageBox("受注");
                return;
            }
            // Get_Rowsdata fills pr_rtn before Close, so the caller can read the picked rows after
            // the dialog returns.
            Get_Rowsdata();
            this.Close();
        }

        //閉じるボタン押下
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //商品検索ボタン押下D
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogSyohinKensaku(tb_sNO);
        }

        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The textbox raising the key event is passed on, so the item lookup writes back
                // into that same box.
                ICCommons.ShowDialogSyohinKensaku(sender as RalvaLio.ICTextBox);
            }
        }

        //材質検索ボタン押下D
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogZaishitsuKensaku(tbZaishitsuNO);
        }

        private void tbZaishitsuNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogZaishitsuKensaku(sender as RalvaLio.ICTextBox);
            }
        }

        //仕入先検索ボタン押下
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo);
        }
        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogShiiresakiKensaku(sender as RalvaLio.ICTextBox);
            }
        }

        //得意先検索ボタン押下
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogTokuisakiKensaku(tb_tcd);
        }
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogTokuisakiKensaku(sender as RalvaLio.ICTextBox);
            }
        }
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            //全選択(ゴットフォーカス)
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        private void hanten_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            //全選択(フォーカス)
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            DataRow selectedRow;
            DataRowView drv = ((CheckBox)sender).DataContext as DataRowView;
            // A checkbox without a DataRowView context, such as one outside a data row, is
            // ignored.
            selectedRow = drv == null ? null : drv.Row;
            if (selectedRow == null)
            {
                return;
            }
            CheckBox cb = sender as CheckBox;
            // The tick state is stored in the row's "selected" column as well as in sel.
            selectedRow["selected"] = cb.IsChecked.Value;
            if (cb.IsChecked == true && !sel.Contains(ICCommons.ObjectToString(selectedRow["orderno"])))
            {
                // The limit check runs only for a newly ticked order; for example with _linCount =
                // 3 and three orders already in sel, a fourth tick is undone and nothing else
                // changes.
                if (_linCount <= sel.Count)
                {
                    cb.IsChecked = false;
                    return;
                }
                sel.Add(ICCommons.ObjectToString(selectedRow["orderno"]));
            }
            // Unticking removes the order number; Remove on a number that is not in the list does
            // nothing.
            if (cb.IsChecked == false)
            {
                sel.Remove(ICCommons.ObjectToString(selectedRow["orderno"]));
            }
            // Every change reruns selected_search, so dg_selected always reflects sel as read from
            // the database.
            make_selected();
        }

        //行ダブルクリック
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The row container is looked up for the selected item and is null when that row is
            // not generated, for example when it is scrolled out of view under virtualization.
            DataGridRow row = selectgrid.ItemContainerGenerator.ContainerFromItem(selectgrid.SelectedItem) as DataGridRow;
            if (row != null)
            {
                CheckBox rowCheckBox = ICCommons.FindVisualChild<CheckBox>(row);
                if (rowCheckBox != null)
                {
                    // Setting IsChecked in code does not raise Click, so the handler is called
                    // directly to keep sel and dg_selected in step; e is passed as null because
                    // the handler never uses it.
                    rowCheckBox.IsChecked = !rowCheckBox.IsChecked;
                    CheckBox_Click_1(rowCheckBox, null);
                }
            }
        }

        // 検索(受注)
        private void make_list()
        {
            // If validation of the input area fails, the grid keeps its previous results.
            if (!ICValidatorBase.Validate(inputArea))
                return;

            DataTable dt = list_search();

            // The "selected" column is added on the client side and set false for every row, so a
            // new search shows all rows unticked even when their order numbers are still in sel.
            dt.Columns.Add("selected", typeof(System.Boolean));
            foreach (DataRow row in dt.Rows)
            {
                row["selected"] = false;
            }
            selectgrid.DataContext = dt;
        }

        // 選択行
        private void make_selected()
        {
            DataTable dt = selected_search();
            dg_selected.DataContext = dt;
        }

        // 選択された行を行配列にセット
        private void Get_Rowsdata()
        {
            // With nothing ticked pr_rtn is left untouched, so it keeps whatever value it already
            // had.
            if (0 >= sel.Count)
            {
                return;
            }
            DataTable dt = dg_selected.DataContext as DataTable;
            // Rows are copied from index 0 into a fixed six-slot array; with two picked orders,
            // slots 0 and 1 hold rows and slots 2 to 5 stay null.
            pr_rtn = new DataRow[6];
            dt.Rows.CopyTo(pr_rtn, 0);
        }

        private void tbTokuisakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetClientRName(tb_tcd, tb_tokuinm);
        }

        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            // An empty item number skips the name lookup, so the item name box keeps its text.
            if (tb_sNO.Text.Equals(""))
            {
                return;
            }
            ICCommonQuery.SetItemName(tb_sNO, tb_sname);
        }

        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(tbShiiresakiNo, tbShiiresakiName);
        }

        /// <summary>
        /// 材質を検索します
        /// </summary>
        private void tbZaishitsuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetMaterialsName(tbZaishitsuNO, tbZaishitsuName, null);
        }

        /// <summary>
        /// 段種を検索します
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(tbDansyuNO, tbDansyuName);
        }

        /// <summary>
        /// 型式を検索します
        /// </summary>
        private void tbKataNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetKataName(tbKataNO, tbKataName);
        }

        /// <summary>
        /// 選択したものが「全て」では無い場合、深さは検索不可になる
        /// </summary>
        private void cbbSunpoKubun_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 2 (sheet) makes both depth boxes read-only, since the sheet query has no depth
            // column; any other index makes them editable again.
            if (cbbSunpoKubun.SelectedIndex == 2)
            {
                // 深さをNoEntryに設定
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, true);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, true);
            }
            else
            {
                // 深さの入力OKに設定
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, false);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, false);
            }
        }

        ///<summary>
        ///規格処分の寸法関連のTextBox(長さ・幅・深さ)がすべて空白かの判定を行う
        ///</summary>
        private Boolean IsNullOrEmptyAllSunpo()
        {
            // Returns true only when all six size boxes are empty, depth included even while those
            // boxes are read-only; list_search uses it to decide whether to add the IOdiv
            // condition.
            return 
                string.IsNullOrEmpty(tbNaga_f.Text) &&
                string.IsNullOrEmpty(tbNaga_t.Text) &&
                string.IsNullOrEmpty(tbHaba_f.Text) &&
                string.IsNullOrEmpty(tbHaba_t.Text) &&
                string.IsNullOrEmpty(tbFuka_f.Text) &&
                string.IsNullOrEmpty(tbFuka_t.Text);
        }
    }
}
