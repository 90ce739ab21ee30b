/*
 * Modal supplier search window: the filter text boxes feed make_list, which builds a SELECT over
 * m_supplier with code-list names joined in and returns a DataTable. The search button binds that
 * table to selectgrid, and the download and print buttons rerun the same query and send the result
 * to a file writer or a report viewer. The static ShowDialog sets the shared button-visibility
 * flag and the initial supplier number before showing the window. It returns the row that
 * SaveRowAndClose stored in _selected when double-click, the reflect button or Alt+V picks one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Smart.Reports;
using System.Data;
using System.Diagnostics;
using ActiveReportsViewer = Smart.Reports.Viewer;
using System.Text;
using System.Data.SqlClient;
using WinForms = System.Windows.Forms;
using Smart.NorlaRo;
using System.Windows.Controls;

namespace Smart.Pages.Master
{
    /// <summary>
    /// 仕入先検索.xaml の相互作用ロジック
    /// </summary>
    public partial class ShiiresakiKensaku : ICPopupWindow
    {
        /// <summary>
        /// 画面内の選択している行
        /// </summary>
        private DataRow _selected;

        #region 一覧作成SQL取得
        /// <summary>
        /// Runs a fresh query on each call, so the grid, the download file and the printed report
        /// each follow the filter boxes as they are when their button is pressed. Rows with a
        /// non-null ddate are never returned.
        /// </summary>
        public System.Data.DataTable make_list()
        {
            // DBに接続
            System.Data.DataTable dt = new System.Data.DataTable();
            ICSqlCommand cmm = ICSqlClient.CreateBuilder();

            StringBuilder sb = new StringBuilder();
            // Column order matters to the download: the first 16 columns line up with the header
            // array in btnDownload_Click, and supplierCD and adr_all come last so they can be
            // blanked there. Each m_div join picks a code list by its fixed divNO, and LEFT OUTER
            // keeps suppliers whose code has no match, giving a null name.
            sb.Append(@"
SELECT
     s.supplierNO --仕入先番号
    ,s.suppliername --仕入先名
    ,s.suppliershortname --仕入先略称
    ,s.kanasuppliername --カナ名
    ,s.biko --備考
    ,s.tel --電話番号
    ,s.FAX --FAX番号
    ,s.post --郵便番号
    ,s.adr1 --住所上段
    ,s.adr2 --住所下段
    ,m19.divname AS bukadiv --商品
    --,m15.divname AS furidiv --振込
    ,m1.divname AS consumptiontaxdiv --消費税区分
    ,m3.divname AS taxcalcrounddiv --消費税端数処理区分
    ,m2.divname AS taxcalcdiv --税額計算区分
    ,s.cdate --作成日時
    ,s.udate --更新日時
    ,s.supplierCD --仕入先CD
    ,ISNULL(s.adr1,'') +' '+ ISNULL(s.adr2,'') AS adr_all
FROM 
	m_supplier s --仕入先
	LEFT OUTER JOIN m_div m19 ON 19 = m19.divNO AND s.bukacd            = m19.divCD   --商品
	LEFT OUTER JOIN m_div m15 ON 15 = m15.divNO AND s.furidiv           = m15.divCD   --振込
	LEFT OUTER JOIN m_div m1  ON 1  = m1 .divNO AND s.consumptiontaxdiv = m1 .divCD   --消費税区分
	LEFT OUTER JOIN m_div m3  ON 3  = m3 .divNO AND s.taxcalcrounddiv   = m3 .divCD   --税端数処理
	LEFT OUTER JOIN m_div m2  ON 2  = m2 .divNO AND s.taxcalcdiv        = m2 .divCD   --計算方法
WHERE  
    s.ddate IS NULL
");
            cmm.AppendQuery(sb.ToString());

            // WHERE句
            cmm.AddIsNotNullOrEmpty(" AND s.supplierNO = {0} ", "@supplierNO", tbShiireNO.Text);
            // Every filter clause starts with AND because it is appended after the base WHERE
            // s.ddate IS NULL. All filters must be added before the ORDER BY below, since SQL
            // requires ORDER BY after WHERE.
            cmm.AddLikeIsNotNullOrEmpty(" AND s.suppliername LIKE {0} ", "@suppliername", tbShiireName.Text, true, true);
            cmm.AddLikeIsNotNullOrEmpty(" AND s.kanasuppliername LIKE {0} ", "@kanasuppliername", tbShiireKana.Text, true, true);
            cmm.AddLikeIsNotNullOrEmpty(" AND s.biko LIKE {0} ", "@biko", tbShiireBiko.Text, true, true);
            // One parameter fills both {0} places, so a single address term matches either address
            // line.
            cmm.AddLikeIsNotNullOrEmpty(" AND (s.adr1 LIKE {0} OR s.adr2 LIKE {0}) ", "@adr", tbShiireAddr.Text, true, true);
            cmm.AddLikeIsNotNullOrEmpty(" AND s.tel LIKE {0} ", "@tel", tbShiireTelNo.Text, false, true);
            cmm.AddLikeIsNotNullOrEmpty(" AND s.fax LIKE {0} ", "@fax", tbShiireFaxNo.Text, false, true);

            // ORDER BY
            cmm.AppendQuery(" ORDER BY supplierNO ");

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // DataTable.Load reads the whole result set here, so the table is complete
                    // before the connection is closed in finally.
                    dt.Load(cmm.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }
            return dt;
        }
        #endregion

        #region アクティブレポート出力
        /// <summary>
        /// ダウンロードボタン有効/無効フラグ
        /// </summary>
        public static bool _ps_isButtonVisibility;
        /// <summary>
        /// Static, so the value is shared by every instance of this window. ShowDialog writes it,
        /// and the Loaded handler reads it.
        /// </summary>
        public static bool ps_isButtonVisibility
        {
            get { return _ps_isButtonVisibility; }
            set { _ps_isButtonVisibility = value; }
        }
        #endregion

        public ShiiresakiKensaku()
        {
            InitializeComponent();

            // サイズを合わせる
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            // Copies the main window's size and WinSize scale factors so the popup matches the
            // main screen's layout.
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;

        }

        #region ウィンドウを開いたとき
        /// <summary>
        /// ウィンドウを開いたとき
        /// </summary>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            tbShiireNO.Focus();

            // Uses Hidden rather than Collapsed, so when the flag is false the two buttons still
            // keep their space in the layout.
            btnDownload.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
            btnInsatu.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region プレビューキーを押したとき
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    // Tab from the fax box, the last filter, goes straight to the search button.
                    // Setting Handled stops WPF's normal tab navigation from moving focus
                    // elsewhere.
                    if (tbShiireFaxNo.IsFocused)
                    {
                        btnSyohinKensaku.Focus();
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region 画面を開く
        /// <summary>
        /// Returns null when the window's ShowDialog reports true; otherwise it returns _selected.
        /// That field stays null unless SaveRowAndClose stored a row, for example when the back
        /// button sets DialogResult to false.
        /// </summary>
        public static DataRow ShowDialog( string shiiresakiNo ,bool isButtonVisibility)
        {

            // The visibility flag must be set before win.ShowDialog, because Loaded fires during
            // that call and reads the flag.
            ShiiresakiKensaku win = new ShiiresakiKensaku();

            // ダウンロードボタン有効/無効フラグ
            ps_isButtonVisibility = isButtonVisibility;

            // 初期値入れる
            win.tbShiireNO.ICSetValue(shiiresakiNo);

            // 引き当て画面ではなく、検索画面なら指定
            if (win.ShowDialog() == true)
            {
                return null;
            }

            // 閉じたときの結果返す
            return win._selected;
        }
        #endregion

        #region 仕番検索ボタンを押したとき
        private void btnSyohinKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cursor is reset in finally, so it returns to the arrow even if the query
                // throws.
                this.Cursor = Cursors.Wait;

                // データグリッドにバインド
                selectgrid.DataContext = make_list();

            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 戻るボタンを押したとき
        /// <summary>
        /// 戻るボタンを押したとき
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window without touching _selected, so the
            // caller gets null unless a row had been stored.
            DialogResult = false;
        }
        #endregion

        #region 画面外にフォーカスが移動したとき
        /// <summary>
        /// 画面外にフォーカスが移動したとき
        /// </summary>
        private void tbShiireNO_ICValueChanged(object sender, EventArgs e)
        {
            // An empty number skips the lookup and leaves the name box as typed.
            if (tbShiireNO.Text.Equals("")) return;

            // Fills tbShiireName from the supplier number. That name then also acts as a LIKE
            // filter on the next make_list call.
            ICCommonQuery.SetSupplierName(tbShiireNO, tbShiireName);
        }
        #endregion

        #region 反映ボタンを押したとき
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            SaveRowAndClose();
        }
        #endregion

        #region ダブルクリック
        /// <summary>
        /// ダブルクリック
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SaveRowAndClose();

        }
        #endregion

        #region 一覧でキーを押したとき
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+V does nothing until a grid row is selected.
            if (selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports Key.System in e.Key and the real key in
                // SystemKey, which is why SystemKey is compared with V.
                Key key = e.SystemKey;
                ModifierKeys modifiers = Keyboard.Modifiers;

                // Alt + V : 反映ボタン
                if ((ModifierKeys.Alt == (modifiers & ModifierKeys.Alt))
                    && (Key.V == key))
                {
                    SaveRowAndClose();
                }
            }
        }

        #endregion

        #region ﾀﾞｳﾝﾛｰﾄﾞﾎﾞﾀﾝを押したとき
        /// <summary>
        /// ﾀﾞｳﾝﾛｰﾄﾞﾎﾞﾀﾝを押したとき
        /// </summary>
        private void btnDownload_Click(Object sender, RoutedEventArgs e)
        {

            try
            {
                this.Cursor = Cursors.Wait;

                // 一覧作成
                DataTable dt = this.make_list();

                // 一覧存在チェック
                if (dt.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }
                // The copy has only string columns. This lets the date columns below hold
                // truncated text and the code columns hold empty strings, which the typed query
                // table could not.
                DataTable outPut_dt = this.CopyDataTable(dt);
                foreach (DataRow row in outPut_dt.Rows)
                {
                    // supplierCD and adr_all have no entry in cname, so they are emptied rather
                    // than written out.
                    row["supplierCD"] = string.Empty;
                    row["adr_all"] = string.Empty;
                    // Remove(10) keeps the first 10 characters of the date string; a null column
                    // stays an empty string.
                    row["cdate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(row["cdate"])) ? "" : ICCommons.ObjectToString(row["cdate"]).Remove(10);
                    // Same ten-character cut as cdate: a string in the form yyyy/MM/dd HH:mm:ss
                    // keeps only yyyy/MM/dd.
                    row["udate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(row["udate"])) ? "" : ICCommons.ObjectToString(row["udate"]).Remove(10);
                }

                // Sixteen quoted headers, in the same order as the first sixteen SELECT columns,
                // supplierNO through udate.
                string[] cname = {  "\"仕番\"",         "\"仕入先\"",       "\"略称\"",         
                                    "\"ｶﾅ名称\"",         "\"備考\"",         "\"電話番号\"",       
                                    "\"FAX番号\"",       "\"郵便番号\"",      "\"住所上段\"",       
                                    "\"住所下段\"",       "\"商品\"",         "\"消費税区分\"",     
                                    "\"税端数処理\"",     "\"消費税計算\"",     "\"作成日付\"",       
                                    "\"更新日付\"" };

                // The file name ends in the current time as a 14-digit yyyyMMddHHmmss stamp, so
                // repeated downloads get distinct names down to the second.
                ICCommons.FileWriter(string.Format("仕入先マスタ一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss")), cname, outPut_dt);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
                #endregion

        #region 印刷ﾎﾞﾀﾝを押したとき
        /// <summary>
        /// 印刷ﾎﾞﾀﾝを押したとき
        /// </summary>
        private void btnInsatu_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Unlike the download, the report gets the typed table directly, with no copy or
                // date truncation.
                DataTable dt = make_list();

                // 一覧存在チェック
                if (dt.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // 帳票クラスのインスタンス生成
                SiiresakiMasterReport rpt = new SiiresakiMasterReport();

                // 帳票出力処理 
                rpt.DataSource = dt;

                // 会社名の抽出のSQL
                string companyname = ICCommonQuery.GetCompanyName();
                rpt.SetCompanyName(companyname);

                // Run builds the report pages from DataSource, and it must finish before
                // rpt.Document is handed to the viewer.
                rpt.Run(false);

                // アクティブレポート表示
                ActiveReportsViewer viewer = new ActiveReportsViewer();
                viewer.viewer1.Document = rpt.Document;
                viewer.Text = "仕入先マスタ一覧表";
                // The viewer is modal, so the finally block, and with it the arrow cursor, only
                // runs after the viewer is closed.
                viewer.ShowDialog();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 戻るボタンを押したとき
        /// <summary>
        /// 戻るボタンを押したとき
        /// </summary>
        private void btnModoruHeader_Click(Object sender, RoutedEventArgs e)
        {
            // The header back button reuses the same handler, so both close the window with
            // DialogResult false.
            this.btnModoru_Click(sender, e);
        }
        #endregion

        #region ヘルプボタンを押したとき
        /// <summary>
        /// ヘルプボタンを押したとき
        /// </summary>
        private void btnHelp_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Hands the configured help location to the operating system's default handler.
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region クリアボタンを押したとき
        /// <summary>
        /// クリアボタンを押したとき
        /// </summary>
        private void btnClear_Click(Object sender, RoutedEventArgs e)
        {
            ICCommons.ClearRecur(this.gdContrntsRegion);     // クリア処理
            // Clearing DataContext empties the grid, so no old row can be picked after the filters
            // are reset.
            this.selectgrid.DataContext = null;
            tbShiireNO.Focus();
        }
        #endregion

        #region フォーカスされたら全選択状態にする
        /// <summary>
        /// フォーカスされたら全選択状態にする
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // The type check lets this handler be attached to any element, but only a TextBox gets
            // its text selected.
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
        }
        #endregion

        #region フォーカスが外れていた場合に、フォーカス処理の後で全選択状態にする
        /// <summary>
        /// フォーカスが外れていた場合に、フォーカス処理の後で全選択状態にする
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
        }
        #endregion

        /// <summary>
        /// 閉じる
        /// </summary>
        private void SaveRowAndClose()
        {
            // Returns without closing when no row is selected, so double-clicking empty grid space
            // or pressing the reflect button leaves the window open.
            DataRow row = ICCommons.GetSelectedDataRow(selectgrid);
            if (row == null) return;
            _selected = row;
            // Close leaves DialogResult unset, so the static ShowDialog sees false and returns
            // this row.
            this.Close();
        }

        /// <summary>
        /// 呼び出しデータテーブルの新規データテーブルをコピーする
        /// </summary>
        /// <param name="fromDt"></param>
        /// <returns></returns>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            DataTable outPut_dt = new DataTable();
            string colName;

            foreach (DataColumn col in fromDt.Columns)
            {
                colName = col.ColumnName;

                if (!outPut_dt.Columns.Contains(colName))
                {
                    // Columns.Add with only a name creates a string column, so each value copied
                    // below is converted to its string form; DBNull stays DBNull.
                    outPut_dt.Columns.Add(colName);
                }
            }
            foreach (DataRow fromRow in fromDt.Rows)
            {
                DataRow outPutRow = outPut_dt.NewRow();
                foreach (DataColumn fromCol in fromDt.Columns)
                {
                    // Copies by column name. Rows keep the source order, which is supplierNO order
                    // from the query.
                    outPutRow[fromCol.ColumnName] = fromRow[fromCol.ColumnName];
                }
                outPut_dt.Rows.Add(outPutRow);
            }

            return outPut_dt;
        }
    }
}
