/*
 * Implements a modal material search window: the user enters a type number, a material-number
 * range and a name fragment, and make_list builds one parameterised query from these and loads the
 * results into a DataTable. The search button binds that table to the grid, while the download and
 * print buttons rerun the same query for a file export or a report preview. Choosing a row by
 * button, double-click or Alt+V stores it in _selected and closes the window, and the static
 * ShowDialog hands that row to the caller. The static visibility flag is set by ShowDialog before
 * the window opens and read when it loads.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Smart.NorlaRo;

namespace Smart.Pages.Master
{
    public partial class ZaishitsuKensaku : ICPopupWindow
    {
        /// <summary>
        /// The row chosen in the grid; only SaveRowAndClose assigns it, so it stays null when the
        /// window is closed any other way.
        /// </summary>
        private DataRow _selected;
        /// <summary>
        /// Static, so the value is shared by every instance and keeps whatever the last ShowDialog
        /// call set.
        /// </summary>
        public static bool _ps_isButtonVisibility = false;

        /// <summary>
        /// 一覧取得
        /// </summary>
        public DataTable make_list()
        {
            DataTable dt = new DataTable();
            NorlaRo.ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            StringBuilder sql = new StringBuilder();
            sql.Append(@"
SELECT
	 m.materialNO				    --材質番号
	,m.materialname                 --材質名
	,m.materialdiv                  --段種番号
	,m6.divname AS materialdivname  --段種
	,m.cdate			            --作成日
	,m.udate			            --更新日
	,m.materialCD				    --材質コード
FROM 
	m_materials m	                                                      --材質マスタ
	LEFT OUTER JOIN m_div m6 ON 6 = m6.divNO AND m.materialdiv = m6.divCD --段種
WHERE  
    m.ddate IS NULL
");
            // Filters are appended after the base WHERE, so each one begins with AND and the
            // deleted-row test always stays in force.
            cmd.AppendQuery(sql.ToString());
            cmd.AddIsNotNullOrEmpty(" AND m.materialdiv = {0} ", "@materialdiv", tbDansyuNO.Text);
            // The from and to bounds are inclusive: from 10 and to 20 keep material numbers 10
            // through 20.
            cmd.AddIsNotNullOrEmpty(" AND m.materialNO >= {0} ", "@materialNO_f", tbZaishitsuNO_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND m.materialNO <= {0} ", "@materialNO_t", tbZaishitsuNO_t.Text);
            cmd.AddLikeIsNotNullOrEmpty(" AND m.materialname LIKE {0} ", "@materialname", tbZaishitsuName.Text, true, true);
            // ORDER BY is appended last so that it follows whichever filters were added before it.
            cmd.AppendQuery(" ORDER BY m.materialNO ");

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();
                try
                {
                    // The grid and both output buttons depend on the column names of this select
                    // list.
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
        /// 印刷/ダウンロード ボタン表示フラグ
        /// </summary>
        public static bool ps_isButtonVisibility
        {
            get { return _ps_isButtonVisibility; }
            set { _ps_isButtonVisibility = value; }
        }

        #region 基本処理

        /// <summary>
        /// 表示
        /// </summary>
        public ZaishitsuKensaku()
        {
            InitializeComponent();

            //テレワークWindowsを画面サイズへ調整
            Width = Application.Current.MainWindow.Width;
            Height = Application.Current.MainWindow.Height;
            //テレワークWindows画面サイズを変更対応
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// ウィンドウ初期化
        /// </summary>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            tbDansyuNO.Focus();

            // Runs on load, after ShowDialog has set the static flag, so these buttons follow the
            // current caller's choice.
            btnDownload.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
            btnInsatu.Visibility = ps_isButtonVisibility ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// キー押した
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Any Tab press counts, Shift+Tab included, since modifiers are not checked.
                case Key.Tab:
                    if (tbZaishitsuName.IsFocused)
                    {
                        // Handled stops the default Tab move, so focus goes from the name box
                        // straight to the search button.
                        btnSyohinKensaku.Focus(); e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 表示
        /// </summary>
        public static DataRow ShowDialog(string zaishitsuNo, string dansyuNO, bool isButtonVisibility)
        {
            var frm = new ZaishitsuKensaku();

            // Set before frm.ShowDialog because the Loaded handler reads the flag while the dialog
            // opens.
            ps_isButtonVisibility = isButtonVisibility;

            // フォーム表示
            bool? res = frm.ShowDialog();

            //フォームから値取得
            if (res == true)
            {
                // SaveRowAndClose closes without setting DialogResult, so ShowDialog returns false
                // and the stored row is returned below. The back button sets false, which also
                // returns _selected, null when nothing was chosen.
                return null;
            }
            return frm._selected;
        }
        #endregion

        #region イベント

        /// <summary>
        /// 検索
        /// </summary>
        private void btnSyohinKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Each search builds a new table, which replaces the grid's previous results.
                selectgrid.DataContext = make_list();
            }
            finally
            {
                // The cursor is reset in finally, so an error from the query does not leave the
                // wait cursor showing.
                Cursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// 戻るボタンクリックの処理
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region テキストボックス/コンボボックス
        /// <summary>
        /// 段種番号変更後処理
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(tbDansyuNO, tbDansyuName);
        }

        /// <summary>
        /// 材質番号from変更後処理
        /// </summary>
        private void tbZaishitsuNO_f_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetMaterialsName(tbZaishitsuNO_f, tbZaishitsuNO_f_Name, null);
        }

        /// <summary>
        /// 材質番号to変更後処理
        /// </summary>
        private void tbZaishitsuNO_t_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetMaterialsName(tbZaishitsuNO_t, tbZaishitsuNO_t_Name, null);
        }

        /// <summary>
        /// フォーカス取得時、テキスト全選択
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Together with the mouse-capture handler below, this selects all of a box's text
            // whether it is reached by keyboard or by clicking, so typing replaces the old value.
            if (sender is TextBox) { ((TextBox)sender).SelectAll(); }

        }

        /// <summary>
        /// マウスキャプチャ変更時、テキスト全選択
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox) { ((TextBox)sender).SelectAll(); }
        }

        #endregion

        #region ダブルクリック 選択時処理

        /// <summary>
        /// 反映 ボタンを押した
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 材質一覧ダブルクリック
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 選択行があるときにAlt+Vが押されたら選択したことにする。
        /// PreviewKeyDown は一覧の行で ↑↓ を押したときも行が変わるの　このとき　Alt+V が押されたかどうかの情報はないので。
        /// </summary>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports the key as Key.System and puts the real key in
                // SystemKey, so the Alt+V check must read SystemKey and not Key.
                var key = e.SystemKey;
                var modifier = Keyboard.Modifiers;
                if ((modifier & ModifierKeys.Alt) != 0)
                {
                    switch (key)
                    {
                        case Key.V: SaveRowAndClose(); break;
                    }
                }
            }
        }

        #endregion

        #region 印刷/ダウンロード

        /// <summary>
        /// 「ダウンロード」ボタンクリック
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // 検索結果取得
                var tbl = make_list();

                // データテーブルの件数確認
                if (tbl.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // ヘッダー取得
                var headerList = new string[]
                {
                    "\"材質番号\"",
                    "\"材質\"",
                    "\"段種番号\"",
                    "\"段種\"",
                    "\"作成日付\"",
                    "\"更新日付\""
                };

                // The copy's columns come from Columns.Add(name), which gives each one the default
                // string type, so empty strings and trimmed date text can be stored in the date
                // columns.
                var newtbl = CopyDataTable(tbl);
                foreach (DataRow dr in newtbl.Rows)
                {
                    // 材質コード
                    dr["materialCD"] = string.Empty;

                    // 作成日
                    dr["cdate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["cdate"])) ? "" : ICCommons.ObjectToString(dr["cdate"]).Remove(10);

                    // 更新日
                    dr["udate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["udate"])) ? "" : ICCommons.ObjectToString(dr["udate"]).Remove(10);
                }

                // The timestamp in the file name goes down to the second, so two exports in
                // different seconds get different names.
                ICCommons.FileWriter(string.Format("材質マスタ一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss")), headerList, newtbl);

            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 「印刷」ボタンクリック
        /// </summary>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;

                // 検索結果取得
                var tbl = make_list();

                // データテーブルの件数確認
                if (tbl.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // Uses the unmodified query table, so unlike the download the report receives the
                // full date values and the material code.
                var reprt = new Reports.ZaishitsuMasterReport();
                reprt.DataSource = tbl;
                // 会社名
                var comp = ICCommonQuery.GetCompanyName();
                reprt.SetCompanyName(comp);
                reprt.Run(false);

                var view = new Reports.Viewer();
                view.viewer1.Document = reprt.Document;
                view.Text = "材質マスタ一覧表";
                // The viewer is modal and the finally block runs only after it closes, so the wait
                // cursor stays until then.
                view.ShowDialog();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }
        #endregion


        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンクリック
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // The cursor is reset in finally even if starting the help target throws.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタン処理
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ClearRecur(gdContrntsRegion);
            // Clearing the DataContext empties the grid as well as the input boxes.
            selectgrid.DataContext = null;
            tbDansyuNO.Focus();
        }

        #region 呼び出し元を扱う系のロジック

        /// <summary>
        /// 選択行のデータ行を保存してウィンドウを閉じる。
        /// </summary>
        private void SaveRowAndClose()
        {
            // Returns quietly when no row is selected, so the button and double-click do nothing
            // on an empty grid.
            var sel = ICCommons.GetSelectedDataRow(selectgrid);
            if (sel == null) { return; }
            _selected = sel;

            // Close is called without setting DialogResult; ShowDialog relies on the resulting
            // non-true result to return _selected.
            this.Close();
            return;
        }

        /// <summary>
        /// データテーブルのコピー処理
        /// </summary>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            var toDt = new DataTable();

            // テーブルの列すべて作成
            foreach (DataColumn col in fromDt.Columns)
            {
                var columnName = col.ColumnName;
                // The Contains check stops a repeated column name from throwing on Add.
                if (!toDt.Columns.Contains(columnName))
                {
                    toDt.Columns.Add(columnName);
                }
            }

            // コピー先にデータコピー
            foreach (DataRow sdr in fromDt.Rows)
            {
                var addRow = toDt.NewRow();

                // 列の値をコピー
                foreach (DataColumn col in fromDt.Columns)
                {
                    var columnName = col.ColumnName;
                    // Values are copied by column name, so each lands in the same-named string
                    // column of the copy.
                    addRow[columnName] = sdr[columnName];
                }

                // 行を追加
                toDt.Rows.Add(addRow);
            }

            return toDt;
        }

        #endregion

        #endregion

    }
}
