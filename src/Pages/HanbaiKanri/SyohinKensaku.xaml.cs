/*
 * Shows a modal product search where the user filters m_item rows by a product number range and a
 * name fragment, loads them into the grid and picks one. The static ShowDialog builds the window,
 * runs it modally and, once it closes, returns the row held in _selected. SaveRowAndClose is the
 * only place that fills _selected, and it is reached from the reflect button, a grid double-click
 * or Alt+V. Closing the window any other way leaves _selected null, which is how the caller tells
 * a cancel from a choice.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Smart.NorlaRo;

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// 商品検索
    /// </summary>
    public partial class SyohinKensaku : ICPopupWindow
    {
        /// <summary>
        /// 選択された行（選ばずに閉じたときは null）
        /// </summary>
        private DataRow _selected;

        /// <summary>
        /// 一覧取得
        /// </summary>
        public DataTable make_list()
        {
            DataTable dt = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            StringBuilder sql = new StringBuilder();
            sql.Append(@"
SELECT
	 item.itemNO                --商品番号
	,item.itemname              --商品名
	,materials.materialname     --材質
	,item.length                --長
	,item.width                 --巾
	,item.height                --深
	,item.saleprice             --売単価
	,item.lastsaledate          --最終売上日
	,item.biko                  --備考
	,item.itemCD                --商品コード
FROM
	m_item item                                                                     --商品マスタ
	LEFT OUTER JOIN m_materials materials ON item.materialCD = materials.materialCD  --材質
WHERE
    item.ddate IS NULL
");
            // The base text already ends in a WHERE clause, so every optional condition appended
            // after it starts with AND, and the ORDER BY has to be appended after all of them.
            cmd.AppendQuery(sql.ToString());
            // The range is written as two separate conditions, one per text box, each bound
            // through its own parameter name.
            cmd.AddIsNotNullOrEmpty(" AND item.itemNO >= {0} ", "@itemNO_f", tbSyohinNO_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND item.itemNO <= {0} ", "@itemNO_t", tbSyohinNO_t.Text);
            // The name fragment is matched with LIKE and passed as the @itemname parameter rather
            // than being spliced into the SQL text.
            cmd.AddLikeIsNotNullOrEmpty(" AND item.itemname LIKE {0} ", "@itemname", tbSyohinName.Text, true, true);
            cmd.AppendQuery(" ORDER BY item.itemNO ");

            // The connection is held only for the load. DataTable.Load reads the whole reader
            // before returning, so the table is complete when the finally block closes the
            // connection, and the using block then disposes it.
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

        #region 基本処理

        /// <summary>
        /// 表示
        /// </summary>
        public SyohinKensaku()
        {
            // The popup copies the main window's size and scale factors so its content lays out at
            // the same zoom as the screen behind it. The cast requires the current main window to
            // be the application's MainWindow type.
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
            // Focus starts on the first condition so the user can type without clicking.
            tbSyohinNO_f.Focus();
        }

        /// <summary>
        /// キー押した
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 商品名（最後の条件）から Tab で検索ボタンへ
            if (Key.Tab == e.Key && tbSyohinName.IsFocused)
            {
                // Marking the key handled stops WPF's own Tab navigation, which would otherwise
                // move focus somewhere else after this call.
                btnSyohinKensaku.Focus(); e.Handled = true;
            }
        }

        /// <summary>
        /// 表示
        /// </summary>
        /// <returns>選択された商品の行（選ばずに閉じたときは null）</returns>
        public static new DataRow ShowDialog()
        {
            // This static ShowDialog hides Window.ShowDialog with the same empty signature, so the
            // instance method can only be reached through the Window cast. That call blocks until
            // the window closes, and only then is _selected read.
            var frm = new SyohinKensaku();
            ((Window)frm).ShowDialog();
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
                // The cursor is reset in finally so that a failing query does not leave the wait
                // cursor showing.
                this.Cursor = Cursors.Wait;

                // Each click runs a fresh query, and rebinding replaces the previous result set
                // entirely.
                selectgrid.DataContext = make_list();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 商品番号from変更後処理
        /// </summary>
        private void tbSyohinNO_f_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetItemName(tbSyohinNO_f, tbSyohinNO_f_Name);
        }

        /// <summary>
        /// 商品番号to変更後処理
        /// </summary>
        private void tbSyohinNO_t_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetItemName(tbSyohinNO_t, tbSyohinNO_t_Name);
        }

        /// <summary>
        /// 反映 ボタンを押した
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 商品一覧ダブルクリック
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 選択行があるときに Alt+V が押されたら選択したことにする
        /// </summary>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the letter in SystemKey instead of Key, so V is
            // tested there. Nothing happens when no row is selected.
            if (selectgrid.SelectedItem != null && (Keyboard.Modifiers & ModifierKeys.Alt) != 0 && Key.V == e.SystemKey)
            {
                SaveRowAndClose();
            }
        }

        /// <summary>
        /// クリアボタン処理
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the condition controls, drops the result grid and returns focus to the first
            // field, leaving the window as it was when it opened.
            ICCommons.ClearRecur(gdContrntsRegion);
            selectgrid.DataContext = null;
            tbSyohinNO_f.Focus();
        }

        /// <summary>
        /// 戻るボタンクリックの処理
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it. _selected stays null, so
            // ShowDialog returns null to the caller.
            this.DialogResult = false;
        }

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
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region 呼び出し元を扱う系のロジック

        /// <summary>
        /// 選択行のデータ行を保存してウィンドウを閉じる。
        /// </summary>
        private void SaveRowAndClose()
        {
            // With no selected row, the method returns and the window stays open so the user can
            // still choose. The row is stored before Close because ShowDialog reads _selected only
            // after the modal loop ends.
            var sel = ICCommons.GetSelectedDataRow(selectgrid);
            if (sel == null) { return; }
            _selected = sel;
            this.Close();
        }

        #endregion
    }
}
