/*
 * Searches orders whose ddate is null, joined with their sales rows whose ddate is null and with
 * master data, and shows them in a grid. From there the user can pick one row to hand back to the
 * caller, or export the same search as CSV or as a printed report. Every output path goes through
 * Select, which builds the SQL from the form's current inputs on each call, so the grid, CSV and
 * report reflect the conditions at the moment of the click. The three display-condition combo
 * boxes feed both the computed sort and group key columns in the SELECT list and the choice of
 * ORDER BY. Closing by row selection stores the row in _selected and, like the return button,
 * writes the customer and product numbers into JuchuNyuryoku.kensakuData before the dialog ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;
using System.Data.SqlClient;
using GrapeCity.ActiveReports;
using Smart.RalvaLio;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// JuchuKensaku.xaml の相互作用ロジック
    /// </summary>
    public partial class JuchuKensaku : ICPopupWindow
    {

        /// <summary>
        /// Holds the row picked in the grid. Only SaveRowAndClose sets it and the static ShowDialog
        /// returns it, so it stays null when the dialog closes through the return button.
        /// </summary>
        DataRow _selected = null;

        #region Select/検索

        /// <summary>
        /// 検索
        /// </summary>
        private DataTable Select()
        {
            // Filled from the reader at the end; when nothing matches it comes back with the
            // query's columns but no rows.
            DataTable dt = new DataTable();
            // The builder collects SQL text in the order it is appended, so the base query goes in
            // first, then every WHERE condition, and ORDER BY last.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            /*
                材質と段種のDivマスタのNOが決め打ちで条件文に埋め込まれています。
                メジャーチェンジのため例外的（致し方ない）と思われます。
            */
            string query = @"SELECT
     torder.deliverydate --納期
    ,torder.orderdate --受注日
    ,client.clientNO --得意先番号
    ,client.clientshortname --得意先
    ,item.itemNO --商品番号
    ,torder.itemname --商品
    ,torder.orderNO --受注番号
    ,torder.orderamout --受注数
    ,torder.price --受注単価
    ,torder.kingaku --受注金額
    ,materialdiv.divname AS materialdiv --段種
    ,materials.materialname --材質
    ,patterndiv.divname AS pattern --型式
    ,iodiv.divname AS sunpo --寸法（区分）
    ,torder.length --寸法（長）
    ,torder.width --寸法（巾）
    ,torder.height --寸法（深）
    ,torder.biko --受注備考
    ,torder.sheetm2 --㎡
    ,supplier.supplierNO --仕入先番号
    ,supplier.suppliershortname --仕入先
    ,torder.sheetwidth --シート寸法（長）
    ,torder.sheetstream --シート寸法（巾）
    ,tsale.saledate --売上日
    ,tsale.saleamout --売上数
    ,tsale.saleprice --売上単価
    ,tsale.total --売上金額
-- 以降はレポート向け項目
    --,ISNULL(RIGHT('    ' + CONVERT(varchar, torder.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(varchar, torder.width), 4),'    ') + ISNULL(' X '+RIGHT('    ' + CONVERT(varchar, torder.height), 4),'    ') AS sunpo_lwh --寸法（長X巾X深）
    ,ISNULL(RIGHT('    ' + CONVERT(varchar, torder.length), 4),'    ') + ' X ' + ISNULL(RIGHT('    ' + CONVERT(varchar, torder.width), 4),'    ') + ' X ' + ISNULL(RIGHT('    ' + CONVERT(varchar, torder.height), 4),'    ') AS sunpo_lwh --寸法（長X巾X深）
    ,{0} AS orderby_key1 --並び順キー1
    ,{1} AS orderby_key2 --並び順キー2
    ,{2} AS groupby_key --集計条件キー
FROM t_order AS torder  
--LEFT OUTER JOIN t_sale      AS tsale       ON torder.orderNO     = tsale.orderNO
LEFT OUTER JOIN t_sale      AS tsale       ON torder.orderNO     = tsale.orderNO AND tsale.ddate IS NULL
LEFT OUTER JOIN m_item      AS item        ON torder.itemcd     = item.itemcd
LEFT OUTER JOIN m_client    AS client      ON torder.clientcd   = client.clientcd
LEFT OUTER JOIN m_supplier  AS supplier    ON torder.suppliercd = supplier.suppliercd
LEFT OUTER JOIN m_materials AS materials   ON torder.materialCD = materials.materialcd
LEFT OUTER JOIN m_div       AS materialdiv ON 6 = materialdiv.divNO AND materials.materialdiv = materialdiv.divCD
LEFT OUTER JOIN m_div       AS iodiv       ON 5 = iodiv.divNO       AND torder.IOdiv = iodiv.divCD
LEFT OUTER JOIN m_div       AS patterndiv  ON 4 = patterndiv.divNO  AND torder.patternCD = patterndiv.divCD
WHERE torder.ddate IS NULL
";

            // Placeholders {0} to {2} take column expressions from the display-condition combos,
            // so each row carries orderby_key1, orderby_key2 and groupby_key for sorting; a combo
            // set to "5" contributes the literal '', which is the same for every row. The
            // sunpo_lwh expression right-aligns each dimension in four characters and uses four
            // spaces for a null one, so a length whose text is "300" appears as " 300".
            string qry = string.Format(query
                                       , GetStrOrderby(1)
                                       , GetStrOrderby(2)
                                       , GetStrGroupby()
                                      );
            cmd.AppendQuery(qry);

            // The all option adds no condition, so orders are listed whether or not a sale row is
            // linked.
            if (rbAll.IsChecked.Value)
            {
                // なし
            }
            if (rbNotUriage.IsChecked.Value)
            {
                // Because t_sale is joined only on rows whose ddate is null, an order without such
                // a sale gets null tsale columns and meets the first half of this test. The clause
                // is appended as fixed text because it takes no user input.
                cmd.AppendQuery(" AND ((tsale.orderNO = '' OR tsale.orderNO IS NULL) OR  (tsale.ddate is not null)) ");
            }

            // Each AddIsNotNullOrEmpty call adds its clause only when the box holds a value, so an
            // empty box leaves that column unfiltered.
            cmd.AddIsNotNullOrEmpty(" AND client.clientNO = {0} ", "@clientNO", tbTokuisakiNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND item.itemNO = {0} ", "@shohinNo", tbShohinNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND supplier.supplierNO = {0} ", "@shiiresakiNo", tbShiiresakiNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND materials.materialNO = {0} ", "@zaishitsuNo", tbZaishitsuNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND materials.materialdiv = {0} ", "@dansyuNO", tbDansyuNO.Text);
            cmd.AddIsNotNullOrEmpty(" AND torder.patternCD = {0} ", "@kataNO", tbKataNO.Text);

            // tbShohinName is both a search box and the box handed to SetItemName when a product
            // number is entered, so whatever that call leaves in it also becomes an item-name
            // condition here.
            cmd.AddLikeIsNotNullOrEmpty(" AND torder.itemname LIKE {0} ", "@itemname", tbShohinName.Text, true, true);
            cmd.AddLikeIsNotNullOrEmpty(" AND torder.biko LIKE {0} ", "@biko", tbBiko.Text, true, true);

            // Range pairs are inclusive at both ends, and either end may be blank for an open
            // range; a from value alone lists everything from that value upward.
            cmd.AddIsNotNullOrEmpty(" AND torder.orderNO >= {0} ", "@orderNOFrom", tbJuchuNo_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND torder.orderNO <= {0} ", "@orderNOTo", tbJuchuNo_t.Text);

            cmd.AddIsNotNullOrEmpty(" AND torder.orderdate    >= {0} ", "@juchuDateFrom", tbJuchuDate_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND torder.orderdate    <= {0} ", "@juchuDateTo", tbJuchuDate_t.Text);
            cmd.AddIsNotNullOrEmpty(" AND torder.deliverydate >= {0} ", "@noukiFrom", tbNouki_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND torder.deliverydate <= {0} ", "@noukiTo", tbNouki_t.Text);

            // The length and width boxes serve two sets of columns. With Hachu selected they
            // filter the sheet size columns and the depth boxes are ignored, which matches
            // cbbSunpoKubun_SelectionChanged making the depth boxes read-only.
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
            {
                // シート寸法（長, 巾）
                cmd.AddIsNotNullOrEmpty(" AND torder.sheetwidth >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.sheetwidth <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.sheetstream  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.sheetstream  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
            }
            else
            {
                // 寸法, オリコン
                cmd.AddIsNotNullOrEmpty(" AND torder.length >= {0} ", "@sunpoNagasaFrom", tbNaga_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.length <= {0} ", "@sunpoNagasaTo", tbNaga_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.width  >= {0} ", "@sunpoHabaFrom", tbHaba_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.width  <= {0} ", "@sunpoHabaTo", tbHaba_t.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.height >= {0} ", "@sunpoHukasaFrom", tbFuka_f.Text);
                cmd.AddIsNotNullOrEmpty(" AND torder.height <= {0} ", "@sunpoHukasaTo", tbFuka_t.Text);

                // 内寸（IOdiv "0"）外寸（IOdiv "1"）指定されているときに限り検索対象とする
                // 外寸入力かつ内寸未入力、またはその反対にならない
                if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Uchiwa && !IsNullOrEmptyAllSunpo())
                {
                    // The selected category's integer value is compared with IOdiv. Uchiwa and
                    // Sotowa orders are told apart only when at least one dimension box holds a
                    // value; with all six empty, orders of any IOdiv are listed.
                    cmd.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Uchiwa);
                }
                else if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Sotowa && !IsNullOrEmptyAllSunpo())
                {
                    cmd.AddIsNotNullOrEmpty(" AND torder.IOdiv = {0}", "@IOdiv", (int)EnumSunpoKubun.Sotowa);
                }
            }

            //並び順
            if (cbbHyojiJoken1.SelectedValue.Equals("5"))
            {
                // When the first display condition is "5", its key is constant, so order number
                // moves ahead of the other keys. For example, rows within one group key are then
                // ranked by order number first.
                cmd.AppendQuery(" ORDER BY groupby_key, orderNO, orderby_key1, orderby_key2, clientNO, itemNO");
            }
            else if (cbbHyojiJoken2.SelectedValue.Equals("5"))
            {
                // With "5" only in the second condition, order number follows the first key, so
                // orders are sorted within each first-key value.
                cmd.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, orderNO, clientNO, itemNO ");
            }
            else
            {
                // By default order number comes last, as a tiebreaker after customer and product
                // numbers. groupby_key leads in every branch, so rows sharing a group key stay
                // together.
                cmd.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, clientNO, itemNO, orderNO ");
            }
            // The connection is opened only for the read. Load consumes the whole reader before
            // the finally closes the connection, so the returned table is used after the
            // connection is gone.
            using (SqlConnection conn = ICSqlClient.CreateConnection())
            {
                conn.Open();
                try
                {
                    dt.Load(cmd.ExecuteReader(conn));
                }
                finally
                {
                    conn.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns true only when all six dimension boxes are empty, depth included. Select uses it
        /// to skip the IOdiv condition when no dimension was entered.
        /// </summary>
        private bool IsNullOrEmptyAllSunpo()
        {
            return
                string.IsNullOrEmpty(tbNaga_f.Text) &&
                string.IsNullOrEmpty(tbNaga_t.Text) &&
                 string.IsNullOrEmpty(tbHaba_f.Text) &&
                 string.IsNullOrEmpty(tbHaba_t.Text) &&
                 string.IsNullOrEmpty(tbFuka_f.Text) &&
                 string.IsNullOrEmpty(tbFuka_t.Text);
        }
        #endregion

        #region ICPopupWindowのイベント

        /// <summary>
        /// Sizes the popup to the main window and copies its scale factors, so the dialog is laid
        /// out at the same zoom. The cast requires the application's main window to be a
        /// MainWindow.
        /// </summary>
        public JuchuKensaku()
        {
            InitializeComponent();

            // ダイアログサイズを拡縮率に応じたサイズに変更
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// Puts the cursor in the customer number box when the popup opens, the same box
        /// btnClear_Click returns focus to.
        /// </summary>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            tbTokuisakiNo.Focus();
        }

        /// <summary>
        /// Popup画面のCtrl＋Tabの方向追加
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Tabの有効化
            switch (e.Key)
            {
                // Tab from the second display-condition combo goes straight to the search button.
                // It is marked handled so the default tab order does not also move focus; other
                // keys are left alone.
                case Key.Tab:
                    if (cbbHyojiJoken2.IsFocused)//高度な指定の「条件値２」を明示的に指定?
                    {
                        btnKensaku.Focus();
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region 参照
        /// <summary>
        /// 選択された受注情報を参照
        /// </summary>
        public static DataRow ShowDialog(string tokuisakiNo, string syohinNo, bool isInsatu, string[] kensakuData)
        {

            // The dialog opens with the unsold-only option set, and the CSV and print buttons are
            // hidden when isInsatu is true.
            var dialog = new JuchuKensaku();
            dialog.rbNotUriage.IsChecked = true;
            dialog.btnDownload.Visibility = isInsatu == true ? Visibility.Hidden : Visibility.Visible;
            dialog.btnInsatu.Visibility = isInsatu == true ? Visibility.Hidden : Visibility.Visible;
            bool? result = dialog.ShowDialog();

            // The return button sets DialogResult to true, so that path yields null.
            // SaveRowAndClose closes without setting it, so the non-true result returns the stored
            // row.
            if (result == true)
            {
                return null;
            }
            else
            {
                return dialog._selected;
            }
        }

        #endregion

        #region ファンクションボタンイベント処理

        /// <summary>
        /// ヘッダー部（モドル）ボタンをClickすると呼び出されます。
        /// ダイアログのキャンセルボタンをクリックされた操作に相当する処理を行います。
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // Shares the return button's handling, so the header button also closes with
            // DialogResult true and records the search data.
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘッダー部（Help）ボタンをClickすると呼び出されます。
        /// ヘルプページを表示する処理を行います。
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is reset in finally even if starting the help address throws.
                this.Cursor = Cursors.Wait;

                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// （検索）ボタンをClickすると呼び出されます。
        /// 入力されている検索条件で検索を行って結果を一覧に表示する処理を行います。
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                GetStrGroupby();
                // Select reads every condition at click time, and its table replaces the grid's
                // DataContext; a failure still restores the arrow cursor.
                selectgrid.DataContext = Select(); // 指定した検索条件で検索を実行
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// （クリア）ボタンをClickすると呼び出されます。
        /// すべての検索条件の入力値をクリアして抽出結果を非表示にします。
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // After ClearRecur on the content region, the unsold-only radio button is set again so
            // the next search starts from the same default as a fresh dialog.
            ICCommons.ClearRecur(gdContrntsRegion);
            selectgrid.DataContext = null;
            rbNotUriage.IsChecked = true; // 未売上の確認の初期化用
            tbTokuisakiNo.Focus();
        }

        /// <summary>
        /// （戻る）ボタンをClickすると呼び出されます。
        /// ダイアログのキャンセルボタンをクリックされた操作に相当する処理を行います。
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends the modal dialog, but SetKensakuData still runs after the
            // assignment, so the caller's static search data is updated on this path too.
            DialogResult = true;
            SetKensakuData();
        }

        /// <summary>
        /// （反映）ボタンをClickすると呼び出されます。
        /// 選択された行の伝票内容を呼出し元の画面に設定してダイアログを閉じる処理を行います。
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no grid row is selected.
            SaveRowAndClose();
        }

        /// <summary>
        /// （CSV）ボタンをClickすると呼び出されます。
        /// 一覧に表示されている結果行全てをCSVファイルに出力する処理を行います。
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Runs the search anew from the current conditions rather than reading the grid,
                // so the CSV follows the inputs even if they changed since the last search.
                DataTable dt = Select();

                if (dt.Rows.Count == 0)
                {
                    // An empty result shows the no-data message and writes no file.
                    ICCommons.ShowNoDataMessageBox();
                }
                else
                {
                    // Columns.Add with only a name creates string columns, so the copy can take
                    // the empty strings and trimmed date text below even where the loaded table's
                    // columns are dates or numbers.
                    DataTable dtDest = CopyDataTable(dt);

                    //不要な項目
                    foreach (DataRow dr in dtDest.Rows)
                    {
                        // The four report-only columns are blanked rather than removed, so they
                        // stay in the table as empty trailing columns.
                        dr["sunpo_lwh"] = string.Empty;
                        dr["orderby_key1"] = string.Empty;
                        dr["orderby_key2"] = string.Empty;
                        dr["groupby_key"] = string.Empty;
                        // Remove(10) keeps the first ten characters of the date text; an empty
                        // date (null) stays empty.
                        dr["deliverydate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["deliverydate"])) ? "" : ICCommons.ObjectToString(dr["deliverydate"]).Remove(10);
                        dr["orderdate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["orderdate"])) ? "" : ICCommons.ObjectToString(dr["orderdate"]).Remove(10);
                    }
                    // Headers follow the query's column order once sheetm2 is dropped. "金額"
                    // appears twice: once for the order amount and once for the sales total.
                    string[] colNm = { "\"納期\"", "\"受注日\"", "\"得番\"", "\"得意先\"", "\"商番\"", "\"商品\"", "\"受注番号\""
                                        , "\"受注数\"", "\"受注単価\"", "\"金額\"", "\"段種\"", "\"材質\"", "\"型式\""
                                        , "\"寸法\"", "\"長\"", "\"巾\"", "\"深\"", "\"受注備考\"" ,"\"仕番\""
                                        , "\"仕入先\"", "\"ｼｰﾄ寸法(長)\"", "\"ｼｰﾄ寸法(巾)\"", "\"売上日\"", "\"売上数\"", "\"売上単価\"", "\"金額\"" };

                    // Column 18 of the copy is sheetm2, which has no header; dropping it lines biko
                    // and the later columns up with colNm's 26 headers.
                    int[] colNo = { 18 };
                    dtDest = ICCommons.DelColum(dtDest, colNo);
                    //パス指定無し、現在の日時＋固定値でにて作成
                    string dlFileName = "受注一覧表" + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    ICCommons.FileWriter(dlFileName, colNm, dtDest);

                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// （印刷）ボタンをClickすると呼び出されます。
        /// 一覧に表示されている結果行全てを印刷する処理を行います。
        /// </summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Like the CSV path, printing runs the search again, and the full table, key
                // columns included, becomes the report's data source.
                DataTable dt = Select();

                if (dt.Rows.Count == 0)
                {
                    // An empty result shows the no-data message and opens no viewer.
                    ICCommons.ShowNoDataMessageBox();
                }
                else
                {
                    JuchuReport rpt = new JuchuReport();
                    rpt.DataSource = dt;
                    // The company name is looked up on each print and passed to the report before
                    // Run builds the pages.
                    string companyName = ICCommonQuery.GetCompanyName();
                    rpt.SetCompanyName(companyName);
                    rpt.Run(false);

                    // The viewer is shown modally, so the wait cursor stays until the preview is
                    // closed.
                    Viewer viewer = new Viewer();
                    viewer.viewer1.Document = rpt.Document;
                    viewer.Text = "受注一覧表";
                    viewer.ShowDialog();
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// （得意先検索）ボタンをClickすると呼び出されます。
        /// 得意先検索画面をポップアップで表示して選択処理を行います。
        /// </summary>
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            // The lookup popup is given the number box itself rather than a value.
            ICCommons.ShowDialogTokuisakiKensaku(tbTokuisakiNo);
        }

        /// <summary>
        /// 得意先番号入力中にキー押下で呼び出されます。
        /// Fn2キーで検索ポップアップ、ポップアップ側で自動検索を行います。
        /// </summary>
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            // IsKeyDown_Up decides whether this key opens the lookup. The sender is cast to
            // ICTextBox, so this handler fits only that control type.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogTokuisakiKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// （商品検索）ボタンをClickすると呼び出されます。
        /// 商品検索画面をポップアップで表示して選択処理を行います。
        /// </summary>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogSyohinKensaku(tbShohinNo);
        }

        /// <summary>
        /// 商品入力中にキー押下で呼び出されます。
        /// Fn2キーで検索ポップアップ、ポップアップ側で自動検索を行います。
        /// </summary>
        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            // Same key pattern as the customer box, opening the product lookup for the box that
            // raised the event.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogSyohinKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// （材質検索）ボタンをClickすると呼び出されます。
        /// 材質検索画面をポップアップで表示して選択処理を行います。
        /// </summary>
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogZaishitsuKensaku(tbZaishitsuNo);
        }

        /// <summary>
        /// 材質入力中にキー押下で呼び出されます。
        /// Fn2キーで検索ポップアップ、ポップアップ側で自動検索を行います。
        /// </summary>
        private void tbZaishitsuNo_KeyUp(object sender, KeyEventArgs e)
        {
            // Same key pattern, opening the material lookup.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogZaishitsuKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// （仕入先検索）ボタンをClickすると呼び出されます。
        /// 仕入先検索画面をポップアップで表示して選択処理を行います。
        /// </summary>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo);
        }

        /// <summary>
        /// 仕入先入力中にキー押下で呼び出されます。
        /// Fn2キーで検索ポップアップ、ポップアップ側で自動検索を行います。
        /// </summary>
        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            // Same key pattern, opening the supplier lookup.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }
        }

        #endregion

        #region 繋ぎ込み

        /// <summary>
        /// 得意先テキスト変更値変更 <- 固有項目
        /// </summary>
        private void tbTokuisakiNo_ICValueChanged(object sender, EventArgs e)
        {
            // Refreshes the customer name display from the number on every value change, including
            // when the number is cleared.
            ICCommonQuery.SetClientRName(tbTokuisakiNo, tbTokuisakiName);
        }

        /// <summary>
        /// 商品テキスト変更値変更 <- 固有項目
        /// </summary>
        private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
        {
            // An empty product number returns early, so the name box keeps its text and still acts
            // as a LIKE filter in Select.
            if (tbShohinNo.Text.Equals(string.Empty))
            {
                return;
            }
            ICCommonQuery.SetItemName(tbShohinNo, tbShohinName);
        }

        /// <summary>
        /// 仕入先テキスト変更値変更 <- 固有項目
        /// </summary>
        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(tbShiiresakiNo, tbShiiresakiName);
        }

        /// <summary>
        /// 材質テキスト変更値変更（材質マスタ段種DIVNO登録されているケースが無い） <- 固有項目
        /// </summary>
        private void tbZaishitsuNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetMaterialsName(tbZaishitsuNo, tbZaishitsuName, null);
        }

        /// <summary>
        /// 段種テキスト変更値変更 <- 固有項目
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            // The Dansyu number typed here is also the raw value Select compares with
            // materials.materialdiv.
            ICCommonQuery.SetDansyuName(tbDansyuNO, tbDansyuName);
        }

        /// <summary>
        /// 型式テキスト変更値変更 <- 固有項目
        /// </summary>
        private void tbKataNO_ICValueChanged(object sender, EventArgs e)
        {
            // The Kata number typed here is also the raw value Select compares with
            // torder.patternCD.
            ICCommonQuery.SetKataName(tbKataNO, tbKataName);
        }

        #endregion

        #region 旧「粒度高い？」

        /// <summary>
        /// 各テキストボックスへのフォーカス取得時に発生チェック
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets a typed value replace the old one; senders that are
            // not TextBox are ignored.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 各フォーカスあり状態でマウスクリックによる反転ほか発生
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Repeats the select-all when mouse capture changes, so a click into the box also ends
            // with all text selected.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 寸法区分の変更によってコントロールの有効/無効
        /// </summary>
        /// <param name="e"></param>
        private void cbbSunpoKubun_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Depth is locked for Hachu because that search uses only sheet length and width;
            // Select ignores the depth boxes in that mode.
            if (cbbSunpoKubun.SelectedIndex == (int)EnumSunpoKubun.Hachu)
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

        #endregion

        #region リストのイベント

        /// <summary>
        /// 一覧をダブルクリックすると呼び出されます。
        /// 選択された行の要素を、検索条件なども含めて呼出元の画面に連携する処理を行ってダイアログを閉じます。
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Uses the current grid selection; if there is none, nothing happens.
            SaveRowAndClose();
        }

        /// <summary>
        ///  一覧でキー操作時発生チェック
        /// （一覧ダブルクリック処理と同じ動作）
        /// </summary>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports the key as System and puts the real key in
                // SystemKey, which is why V is read from there. Alt+V acts like the apply button
                // only when a row is selected.
                Key sysKey = e.SystemKey;
                ModifierKeys modifierKeys = Keyboard.Modifiers;
                if ((modifierKeys & ModifierKeys.Alt) != 0 && sysKey == Key.V)
                {
                    SaveRowAndClose();
                }
            }
        }

        /// <summary>
        /// 一覧選択したレコードを保持して、画面を閉じます。
        /// </summary>
        private void SaveRowAndClose()
        {
            // With no selected row, nothing is stored and the dialog stays open. Otherwise the row
            // is kept, the search data is recorded and the window closes without setting
            // DialogResult.
            DataRow selRow = ICCommons.GetSelectedDataRow(selectgrid);
            if (selRow == null)
            {
                return;
            }
            _selected = selRow;

            SetKensakuData();

            Close();
        }

        #endregion

        #region 依存関係注入

        /// <summary>
        /// 表示条件コンボボックスの選択値取得
        /// 並び読みキー1「0：並び指定無し」
        /// </summary>
        private string GetStrOrderby(int i)
        {
            // Any value other than 1 reads the second combo, so callers pass 1 or 2 for the two
            // sort keys.
            StringBuilder strOrderby = new StringBuilder("");

            if (i == 1)
            {
                strOrderby.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken1));
            }
            else
            {
                strOrderby.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken2));
            }

            return strOrderby.ToString();
        }

        /// <summary>
        /// 集計条件コンボボックスの選択値取得
        /// </summary>
        private string GetStrGroupby()
        {
            StringBuilder strGroupby = new StringBuilder("");
            // The group key comes from the third display-condition combo and uses the same mapping
            // as the sort keys.
            strGroupby.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken3));
            return strGroupby.ToString();
        }

        /// <summary>
        /// 引き渡しのIcComboBox値からSELECT構文に該当するキーを取得
        /// </summary>
        private string CbbHyojiJokenSelectedValue(ICComboBox cbb)
        {
            // Maps combo values to SQL column expressions that are formatted straight into the
            // SELECT list. "5" gives the string literal '', so that key is constant, and an
            // unmatched or null value gives an empty string.
            switch (ICCommons.ObjectToString(cbb.SelectedValue))
            {
                case "1":   // 納期
                    return "torder.deliverydate";

                case "2":   // 受注日
                    return "torder.orderdate";

                case "3":   // 得意先
                    return "client.clientNO";

                case "4":   // 商品
                    return "item.itemNO";

                case "5":   //明細番目
                    return "''";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 引数fromDtの先頭行からコピーして、新しいDataTableを作成して返します。
        /// </summary>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            // Builds a detached copy with the same column set and row count, copying each cell by
            // column name. An empty source gives a table with columns and no rows.
            DataTable toDt = new DataTable();

            foreach (DataColumn col in fromDt.Columns)
            {
                string nm = col.ColumnName;

                if (!toDt.Columns.Contains(nm))
                {
                    toDt.Columns.Add(nm);
                }
            }
            foreach (DataRow row in fromDt.Rows)
            {
                DataRow newRow = toDt.NewRow();
                foreach (DataColumn col in fromDt.Columns)
                {
                    newRow[col.ColumnName] = row[col.ColumnName];
                }
                toDt.Rows.Add(newRow);
            }
            return toDt;
        }

        /// <summary>
        /// 呼出元に渡すデータを作成する
        /// </summary>
        private void SetKensakuData()
        {
            // Writes the customer and product number boxes into the static
            // JuchuNyuryoku.kensakuData, replacing the previous value whenever this dialog closes
            // through return or selection.
            string[] kensakuData = { tbTokuisakiNo.Text, tbShohinNo.Text };
            JuchuNyuryoku.kensakuData = kensakuData;
        }
        #endregion
    }
}
