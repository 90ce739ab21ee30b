/*
 * Searches order records (t_order) using the criteria typed into the input area and lists them in
 * selectgrid with a checkbox on each row. A second grid, dg_selected, shows only the checked
 * orders. Checking or unchecking a row adds or removes its order number in the shared sel list,
 * then re-runs selected_search to rebuild dg_selected from the database. linCount caps how many
 * orders can be checked at once. The reflect button copies dg_selected's rows into pr_rtn and
 * closes the window; the back buttons set DialogResult to false instead.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGridRow = System.Windows.Controls.DataGridRow;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

#endregion

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// 売上受注選択画面
    /// </summary>
    public partial class UriageJuchu : ICPopupWindow
    {
        /// <summary>
        /// Order numbers of the checked rows, kept as the strings ObjectToString returns.
        /// CheckBox_Click_1's Contains check keeps duplicates out. selected_search parses every
        /// entry as a long, so each entry has to be integer text.
        /// </summary>
        private ArrayList sel;

        private string _ps_tcd;
        /// <summary>
        /// Rows handed back to the caller, filled by Get_Rowsdata in dg_selected's order. The
        /// property setter lets the caller read or preset it; it is left as it was if reflect runs
        /// with nothing checked.
        /// </summary>
        private DataRow[] _pr_rtn;
        /// <summary>
        /// Upper bound on how many orders may be checked. For example, with linCount 3 and three
        /// orders in sel, a fourth click sees 3 &lt;= 3 and clears the box again. With linCount 0,
        /// every check is undone at once.
        /// </summary>
        private int _linCount;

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
        public int linCount { get { return _linCount; } set { _linCount = value; } }

        /// <summary>
        /// 一覧表示のための検索結果
        /// </summary>
        /// <returns></returns>
        public DataTable list_search()
        {
            //新規登録時、受注番号６桁の受注に重ねて同じ番号で登録したのち、
            //該当する売上プレに重ねて保存が出来ないように
            //売上処理済＝削除されているデータも取得する

            var dt = new DataTable();
            // Builds the list query in three stages: the fixed SELECT and joins first, then the
            // optional filter clauses, and ORDER BY last. Any new filter must be appended before
            // the ORDER BY append, or the SQL breaks.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            var sb = new StringBuilder();
            sb.Append(" SELECT ");
            // bango numbers the rows with the same keys as the final ORDER BY, so the grid shows
            // them as 1, 2, 3 from top to bottom.
            sb.Append("  row_number() OVER (ORDER BY o.deliverydate, c.clientno, o.itemname, o.orderNO) as bango ");
            sb.Append(" ,i.itemNo as itemno");
            sb.Append(" ,o.itemname as itemname");
            sb.Append(" ,o.orderamout as suuryou");
            sb.Append(" ,o.price as tanka");
            sb.Append(" ,o.kingaku as kingaku");
            sb.Append(" ,o.orderdate as nengappi");
            sb.Append(" ,o.deliverydate as noki");
            sb.Append(" ,o.uritekiyou as biko ");
            sb.Append(" ,o.orderNO as orderno ");
            sb.Append(" ,c.clientNo as clientno ");
            sb.Append(" ,c.clientName as clientname ");
            sb.Append(" ,s.saledate as saledate ");
            sb.Append(" ,s.saleamout as saleamout ");
            sb.Append(" ,d4.divname as keisiki ");
            sb.Append(" ,d6.divname as danshu ");
            sb.Append(" ,m.materialname as materialname ");
            sb.Append(" ,d5.divname AS sunpo ");
            sb.Append(" ,o.length as length ");
            sb.Append(" ,o.width as width ");
            sb.Append(" ,o.height as height ");
            sb.Append(" ,o.sheetm2 as sheetm2 ");
            // Non-null only when a live sale row matched this order. CheckBox_Click_1 treats a
            // non-empty value as already sold and warns the user.
            sb.Append(" ,s.orderNO  as saleOrderno "); // 売上番号 のみ
            sb.Append(" FROM t_order o");
            sb.Append("   LEFT OUTER JOIN m_item       i ON o.itemCD = i.itemCD ");
            sb.Append("   LEFT OUTER JOIN m_client     c ON o.clientCD = c.clientCD ");
            // The ddate IS NULL test sits in the join rather than the WHERE. An order with no live
            // sale still appears, with every s column null, instead of dropping out of the list.
            sb.Append("   LEFT OUTER JOIN t_sale       s ON o.orderNO = s.orderNO AND s.ddate IS NULL ");
            sb.Append("   LEFT OUTER JOIN m_materials  m ON o.materialCD = m.materialCD ");
            // m_div is joined three times under different aliases, each keyed by its own divNO, so
            // that three separate category names can be looked up for one order.
            sb.Append("   LEFT OUTER JOIN m_div       d6 ON 6 = d6.divNO AND m.materialdiv = d6.divCD ");
            sb.Append("   LEFT OUTER JOIN m_div       d5 ON 5 = d5.divNO AND o.IOdiv = d5.divCD ");
            sb.Append("   LEFT OUTER JOIN m_div       d4 ON 4 = d4.divNO AND o.patternCD = d4.divCD ");
            // Only orders whose own ddate is null are listed; the later filters are all appended
            // as AND clauses after this.
            sb.Append(" WHERE o.ddate IS NULL ");

            cmd.AppendQuery(sb.ToString());

            // With the unposted radio button on (the default from Set_init and Clear), the list
            // keeps only orders for which the sale join found no live sale row.
            if (rbMikeijyo.IsChecked.Value)
            {
                cmd.AppendQuery(" AND ( s.orderNO IS NULL OR (s.ddate is not null) ) ");
            }
            // Each filter takes its value from one input box. The From/To pairs become inclusive
            // bounds through >= and <=, so an order number From of 100 and To of 200 keeps orders
            // 100 through 200.
            cmd.AddIsNotNullOrEmpty(" AND c.clientNO = {0} ", "@clientNO", tb_tcd.Text);
            cmd.AddIsNotNullOrEmpty(" AND i.itemNO = {0} ", "@shohinNo", tb_sNO.Text);
            // The supplier filter compares against a supplier code looked up from the supplier
            // number box, not against the box text itself.
            cmd.AddIsNotNullOrEmpty(" AND o.supplierCD = {0} ", "@supplierCD", ICCommonQuery.GetSupplierCD(tbShiiresakiNo));
            cmd.AddIsNotNullOrEmpty(" AND m.materialNO = {0} ", "@zaishitsuNo", tbZaishitsuNO.Text); // 材質区分 
            cmd.AddIsNotNullOrEmpty(" AND m.materialdiv = {0} ", "@dansyuNO", tbDansyuNO.Text);  // 断裁 
            cmd.AddIsNotNullOrEmpty(" AND o.patternCD = {0} ", "@kataNO", tbKataNO.Text);  // 型 
            // Product name and note are matched with LIKE rather than equality, unlike the number
            // filters above.
            cmd.AddLikeIsNotNullOrEmpty(" AND o.itemname LIKE {0} ", "@shohinNm", tb_sname.Text, true, true); // 商品名 
            cmd.AddLikeIsNotNullOrEmpty(" AND o.uritekiyou LIKE {0} ", "@biko", tbBiko.Text, true, true);  // 備考 
            cmd.AddIsNotNullOrEmpty(" AND o.deliverydate >= {0} ", "@noukiFrom", tb_nokifrom.Text);  // 納期 
            cmd.AddIsNotNullOrEmpty(" AND o.deliverydate <= {0} ", "@noukiTo", tb_nokito.Text);  // 納期 
            cmd.AddIsNotNullOrEmpty(" AND o.orderNO >= {0} ", "@ordernoFrom", tbOrderNo_f.Text); // 受注番号 
            cmd.AddIsNotNullOrEmpty(" AND o.orderNO <= {0} ", "@ordernoTo", tbOrderNo_t.Text); // 受注番号 
            // The dimension mode decides which columns the length and width ranges test. In the
            // Hachu mode they test sheetwidth and sheetstream, and the depth range is not applied
            // at all; in the other modes they test length, width and height.
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
            {
                cmd.AddIsNotNullOrEmpty(" AND o.sheetwidth >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text); // 長さ 
                cmd.AddIsNotNullOrEmpty(" AND o.sheetwidth <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);  // 長さ 
                cmd.AddIsNotNullOrEmpty(" AND o.sheetstream >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);  // 巾 
                cmd.AddIsNotNullOrEmpty(" AND o.sheetstream <= {0} ", "@sunpoHabaTo", tbHaba_t.Text); // 巾 
            }
            else
            {
                cmd.AddIsNotNullOrEmpty(" AND o.length >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text); // 長さ 
                cmd.AddIsNotNullOrEmpty(" AND o.length <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);  // 長さ 
                cmd.AddIsNotNullOrEmpty(" AND o.width  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);  // 巾 
                cmd.AddIsNotNullOrEmpty(" AND o.width  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text); // 巾 
                cmd.AddIsNotNullOrEmpty(" AND o.height >= {0} ", "@sunpoHukasaFrom", tbFuka_f.Text);  // 高さ 
                cmd.AddIsNotNullOrEmpty(" AND o.height <= {0} ", "@sunpoHukasaTo", tbFuka_t.Text); // 高さ 

                // The IOdiv filter is added only when the inside or outside mode is chosen and at
                // least one dimension box has text. With all six boxes blank, the mode alone does
                // not narrow the list.
                if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Uchiwa && !IsNullOrEmptyAllSunpo())
                {
                    cmd.AddIsNotNullOrEmpty(" AND o.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Uchiwa);
                }
                else if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Sotowa && !IsNullOrEmptyAllSunpo())
                {
                    cmd.AddIsNotNullOrEmpty(" AND o.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Sotowa);
                }
            }

            cmd.AppendQuery(" ORDER BY o.deliverydate, c.clientno, o.itemname, o.orderNO;");

            // A new connection is opened for each search. The finally block closes it even if the
            // reader throws, before the using block disposes it.
            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    // DataTable.Load reads the whole result set, so the table is complete before
                    // the connection closes.
                    dt.Load(cmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// 選択された受注を表示するための検索結果
        /// </summary>
        /// <returns></returns>
        public DataTable selected_search()
        {
            var dt = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            // Returns null when nothing is checked. make_selected then sets dg_selected's
            // DataContext to null, which empties the lower grid after the last box is unchecked.
            if (sel.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.Append(" SELECT  ");
            // Same columns as list_search except saleOrderno. No search filters or ddate condition
            // apply here, so the checked orders stay listed whatever criteria the top search
            // currently holds.
            sb.Append(" row_number() OVER (ORDER BY o.deliverydate, c.clientno, o.itemname, o.orderNO) as bango");
            sb.Append(" ,i.itemNo as itemno");
            sb.Append(" ,o.itemname as itemname");
            sb.Append(" ,o.orderamout as suuryou");
            sb.Append(" ,o.price as tanka");
            sb.Append(" ,o.kingaku as kingaku");
            sb.Append(" ,o.orderdate as nengappi");
            sb.Append(" ,o.deliverydate as noki");
            sb.Append(", o.uritekiyou as biko ");
            sb.Append(", o.orderNO as orderno ");
            sb.Append(", c.clientNo as clientno ");
            sb.Append(", c.clientName as clientname ");
            sb.Append(" ,s.saledate as saledate ");
            sb.Append(" ,s.saleamout as saleamout ");
            sb.Append(" ,d4.divname as keisiki ");
            sb.Append(" ,d6.divname as danshu ");
            sb.Append(" ,m.materialname as materialname ");
            sb.Append(" ,d5.divname AS sunpo ");
            sb.Append(" ,o.length as length ");
            sb.Append(" ,o.width as width ");
            sb.Append(" ,o.height as height ");
            sb.Append(" ,o.sheetm2 as sheetm2 ");
            sb.Append(" FROM t_order o");
            sb.Append("   LEFT OUTER JOIN m_item i ON o.itemCD = i.itemCD ");
            sb.Append("   LEFT OUTER JOIN m_client c ON o.clientCD = c.clientCD ");
            sb.Append("   LEFT OUTER JOIN t_sale       s ON o.orderNO = s.orderNO AND s.ddate IS NULL ");
            sb.Append("   LEFT OUTER JOIN m_materials  m ON o.materialCD = m.materialCD ");
            sb.Append("   LEFT OUTER JOIN m_div       d6 ON 6 = d6.divNO AND m.materialdiv = d6.divCD ");
            sb.Append("   LEFT OUTER JOIN m_div       d5 ON 5 = d5.divNO AND o.IOdiv = d5.divCD ");
            sb.Append("   LEFT OUTER JOIN m_div       d4 ON 4 = d4.divNO AND o.patternCD = d4.divCD ");
            // Order numbers are written directly into the IN list. Each one is first parsed as a
            // long and reprinted with invariant culture, so only integer text reaches the SQL; a
            // non-numeric entry throws FormatException at the parse.
            sb.Append(" WHERE o.orderno IN ( ");

            int i = 0;
            foreach (string s in sel)
            {
                sb.Append(long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                // The counter puts a comma between entries and none after the last. For sel
                // holding 101 and 205, the list becomes "101, 205".
                if (sel.Count == ++i) { break; }
                sb.Append(", ");
            }
            sb.Append(" )");

            sb.Append(" ORDER BY o.deliverydate, c.clientno, o.itemname, o.orderNO");

            cmd.AppendQuery(sb.ToString());

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    dt.Load(cmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            return dt;
        }

        private bool IsNullOrEmptyAllSunpo()
        {
            // True only when all six dimension boxes are empty. list_search uses this to decide
            // whether the inside/outside mode adds an IOdiv filter.
            return string.IsNullOrEmpty(tbNaga_f.Text) &&
                   string.IsNullOrEmpty(tbNaga_t.Text) &&
                   string.IsNullOrEmpty(tbHaba_f.Text) &&
                   string.IsNullOrEmpty(tbHaba_t.Text) &&
                   string.IsNullOrEmpty(tbFuka_f.Text) &&
                   string.IsNullOrEmpty(tbFuka_t.Text);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UriageJuchu()
        {
            // The window copies the main window's size and scale. Application.Current.MainWindow
            // must therefore be the app's MainWindow type, or the casts below throw
            // InvalidCastException.
            InitializeComponent();
            // 子ウインドウのサイズを親ウインドウに合わせる
            Width = Application.Current.MainWindow.Width;
            Height = Application.Current.MainWindow.Height;
            // ウインドウをメインウインドウの大きさに合わせて拡大縮小
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
            // sel is created here, before any search or checkbox handler can touch it.
            sel = new ArrayList();

        }

        /// <summary>
        /// 画面の初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The default filter is set before focus moves to the client number box, so the first
            // search runs with the unposted option on.
            this.Set_init();

            this.tb_tcd.Focus();

        }

        /// <summary>
        /// フォーカス移動時イベントのオーバーライド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab from the last depth box jumps straight to the search button. Marking the event
            // handled stops WPF from also moving focus along its normal tab order.
            switch (e.Key)
            {
                case Key.Tab:
                    if (this.tbFuka_t.IsFocused)
                    {
                        this.btnKensaku.Focus();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 初期処理
        /// </summary>
        private void Set_init()
        {
            // Turns on the unposted filter; btnClear_Click sets the same value again after it
            // clears the input area.
            this.rbMikeijyo.IsChecked = true;
        }

        /// <summary>
        ///  「戻る」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            //親画面に戻る
            this.DialogResult = false;
        }

        /// <summary>
        /// 【ヘルプボタン】押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is restored in the finally block even if starting the help
                // process throws.
                this.Cursor = Cursors.Wait;

                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 【検索】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                this.make_list();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// 【クリア】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clear resets the inputs, both grids and sel together, so later checks count from
            // zero against linCount.
            ICCommons.ClearRecur(this.inputArea);
            this.rbMikeijyo.IsChecked = true;
            this.selectgrid.DataContext = null;
            this.dg_selected.DataContext = null;
            sel.Clear();
            tbShiiresakiNo.Focus();
        }

        /// <summary>
        /// 【反映】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, a message is shown and the window stays open for another
            // try.
            if (this.dg_selected.ItemsSource == null)
            {
                //受注を選択していない場合取込できないダイアログを表示
                ICCommons.ShowNoSelectMessageBox("受注");
                return;
            }

            // Rows are copied into pr_rtn before Close. Close is called without setting
            // DialogResult, unlike the back buttons.
            this.Get_Rowsdata();

            this.Close();
        }

        /// <summary>
        /// 【戻る】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            //親画面に戻る
            this.DialogResult = false;
        }

        /// <summary>
        /// 【商品】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            // The product lookup dialog writes its choice into tb_sNO, which raises the
            // value-changed handler that fills the product name.
            ICCommons.ShowDialogSyohinKensaku(this.tb_sNO);
        }

        /// <summary>
        /// 商品テキストボックスKeyReleseイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            // Opens the same lookup dialog as the button whenever IsKeyDown_Up accepts the
            // released key.
            if (ICCommons.IsKeyDown_Up(e))
            {
                //検索ポップアップ画面の表示
                ICCommons.ShowDialogSyohinKensaku(this.tb_sNO);
            }
        }

        /// <summary>
        /// 【材質】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogZaishitsuKensaku(this.tbZaishitsuNO);
        }

        /// <summary>
        /// 材質テキストボックスKeyReleseイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZaishitsuNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                //検索ポップアップ画面の表示
                ICCommons.ShowDialogZaishitsuKensaku(this.tbZaishitsuNO);
            }
        }

        /// <summary>
        /// 【仕入先】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(this.tbShiiresakiNo);
        }

        /// <summary>
        /// 仕入先KeyReleseイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                //検索ポップアップ画面の表示
                ICCommons.ShowDialogShiiresakiKensaku(this.tbShiiresakiNo);
            }
        }

        /// <summary>
        /// 【得意先】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogTokuisakiKensaku(this.tb_tcd);
        }

        /// <summary>
        /// 得意先KeyReleseイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                //検索ポップアップ画面の表示
                ICCommons.ShowDialogTokuisakiKensaku(this.tb_tcd);
            }
        }

        /// <summary>
        /// 得意先テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTokuisakiNo_ICValueChanged(object sender, EventArgs e)
        {
            // Fills the client name box from the client number after every change.
            ICCommonQuery.SetClientRName(this.tb_tcd, this.tb_tokuinm);
        }

        /// <summary>
        /// 商品テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            //商品名を設定する
            if (this.tb_sNO.Text.Equals(""))
            {
                // An empty product number returns early and leaves tb_sname untouched, so a name
                // typed for the LIKE filter stays in place.
                return;
            }
            ICCommonQuery.SetItemName(this.tb_sNO, this.tb_sname);
        }

        /// <summary>
        /// 仕入先テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(this.tbShiiresakiNo, this.tbShiiresakiName);
        }

        /// <summary>
        /// 材質テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZaishitsuNO_ICValueChanged(object sender, EventArgs e)
        {
            // Fills the material name from the material number; the third argument is passed as
            // null.
            ICCommonQuery.SetMaterialsName(this.tbZaishitsuNO, this.tbZaishitsuName, null);
        }

        /// <summary>
        /// 断裁テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(this.tbDansyuNO, this.tbDansyuName);
        }

        /// <summary>
        /// 型テキストボックス値変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbKataNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetKataName(this.tbKataNO, this.tbKataName);
        }

        /// <summary>
        /// テキストボックスフォーカス時のイベント
        /// フォーカスが当たったテキストが全選択される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only TextBox senders are handled; any other control is ignored.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// テキストボックスフォーカス時のイベント
        /// フォーカスが当たったテキストが全選択される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// チェックボックスチェック変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            // The row is taken from the clicked checkbox's own data item, so the box acts on the
            // order shown on its row.
            DataRowView drv = ((CheckBox)sender).DataContext as DataRowView;
            // The row comes from the data item of the clicked checkbox itself, so the box always
            // acts on the order shown on its own row.
            DataRow row = drv == null ? null : drv.Row;
            if (row == null)
            {
                //Dtatableが空だった場合は処理を抜ける
                return;
            }

            CheckBox cb = sender as CheckBox;
            // The selected column is written before the limit check, so it records the state the
            // click produced.
            row["selected"] = cb.IsChecked.Value;
            if (cb.IsChecked == true)
            {
                // Once sel is full, the box is cleared and the handler returns before any change
                // to sel or the lower grid.
                if (_linCount <= sel.Count)
                {
                    cb.IsChecked = false;
                    return;
                }
                // An order that is already sold only raises a warning; it is still added to sel.
                if (!row["saleOrderno"].ToString().Equals(""))// 売上済み
                {
                    MessageBox.Show("選択された受注は売上済みです");
                }
                // The Contains check keeps an order from entering sel twice, for example when a
                // row is toggled by double-click after a click.
                if (!sel.Contains(ICCommons.ObjectToString(row["orderno"])))
                    sel.Add(ICCommons.ObjectToString(row["orderno"]));
            }

            // IsChecked is read again here, so an order is removed only when its box actually
            // ended up unchecked.
            if (cb.IsChecked == false)
            {
                sel.Remove(ICCommons.ObjectToString(row["orderno"]));
            }

            // Every accepted click rebuilds dg_selected from the database, so the lower grid
            // always matches sel.
            make_selected();
        }

        /// <summary>
        /// DataGridダブルクリック時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Finds the row container of the selected item and toggles a CheckBox found inside it.
            // It then calls the click handler directly, because setting IsChecked in code raises
            // no Click event. The handler never reads its event argument, so passing null is fine.
            var row = selectgrid.ItemContainerGenerator.ContainerFromItem(this.selectgrid.SelectedItem) as DataGridRow;
            if (row != null)
            {
                var checkBox = ICCommons.FindVisualChild<CheckBox>(row);
                if (checkBox != null)
                {
                    checkBox.IsChecked = !checkBox.IsChecked;
                    CheckBox_Click_1(checkBox, null);
                }
            }
        }

        /// <summary>
        /// 【検索】ボタン押下時の処理
        /// </summary>
        private void make_list()
        {

            // If validation of the input area fails, the method returns before querying, and the
            // previous list stays on screen.
            if (!ICValidatorBase.Validate(this.inputArea))
            {
                return;
            }

            DataTable selecttable = list_search();
            // The selected column exists only in this in-memory table and is added after the
            // query; the loop sets it false on every row. A new search resets these flags but
            // leaves sel and the lower grid as they were.
            selecttable.Columns.Add("selected", typeof(Boolean));      //判定用列を追加
            //一覧をすべて未選択にする
            foreach (DataRow row1 in selecttable.Rows)
            {
                row1["selected"] = false;
            }

            selectgrid.DataContext = selecttable;

        }

        /// <summary>
        /// 選択された受注の表示処理
        /// </summary>
        private void make_selected()
        {
            // A null result from selected_search clears the lower grid.
            DataTable selecttable = selected_search();

            dg_selected.DataContext = selecttable;

        }


        /// <summary>
        /// 【反映】ボタン押下時のデータ処理
        /// </summary>
        private void Get_Rowsdata()
        {

            // With nothing checked, pr_rtn is left exactly as it was before.
            if (0 >= sel.Count)
            {
                return;
            }
            var dt = this.dg_selected.DataContext as DataTable;

            // pr_rtn always gets length six. CopyTo fills it from index 0 in dg_selected's order,
            // and any slots past the row count stay null; two checked orders give two rows
            // followed by four nulls.
            this.pr_rtn = new DataRow[6];
            dt.Rows.CopyTo(pr_rtn, 0);
        }


        /// <summary>
        /// 寸法区分変更時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbSunpoKubun_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ｉ特の場合二つ目の巾と高さ入力不可にする
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
            {
                // In the Hachu mode the depth boxes become read-only, because list_search ignores
                // the depth range in that mode. Every other mode makes them editable again.
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, true);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, true);
            }
            else
            {
                ICCommons.SetIsReadOnlyRecur(tbFuka_t, false);
                ICCommons.SetIsReadOnlyRecur(tbFuka_f, false);
            }
        }
    }
}
