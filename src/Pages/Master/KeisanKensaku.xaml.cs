/*
 * Shows a modal lookup over the calculation master (m_clac), filtered by type and stage codes, and
 * returns one chosen row. The static ShowDialog presets the two condition boxes, runs the window
 * modally and, after it closes, returns _selected. Only SaveRowAndClose fills _selected, and it is
 * reached from the reflect button, a grid double-click or Alt+V. The back buttons close the window
 * with _selected still null, which tells the caller nothing was chosen.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;

namespace Smart.Pages.Master
{
    /// <summary>
    /// 計算検索
    /// </summary>
    public partial class KeisanKensaku : ICPopupWindow
    {
        /// <summary>
        /// 選ばれた行。行を選ばずに閉じたときはnull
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
            // m_div is joined three times, each join with its own divNO constant, so one master
            // supplies all three display names. Because the joins are LEFT OUTER, a code with no
            // matching entry still returns its row, with a null name.
            sql.Append(@"
SELECT
	 c.calcCD                       --計算CD
	,c.patternCD                    --型式
	,m4.divname AS patternname      --型式名
	,c.IOdiv                        --寸法
	,m5.divname AS IOdivname        --寸法名
	,c.zaidiv                       --段種
	,m6.divname AS zaidivname       --段種名
	,c.valA, c.valB, c.valC, c.valD, c.valE, c.valF, c.valG
	,c.valH, c.valI, c.valJ, c.valM, c.valN, c.valO
FROM 
	m_clac c                                                         --計算マスタ
	LEFT OUTER JOIN m_div m4 ON 4 = m4.divNO AND c.patternCD = m4.divCD --型式
	LEFT OUTER JOIN m_div m5 ON 5 = m5.divNO AND c.IOdiv     = m5.divCD --寸法
	LEFT OUTER JOIN m_div m6 ON 6 = m6.divNO AND c.zaidiv    = m6.divCD --段種
WHERE  
    c.ddate IS NULL
");
            // The base text ends in a WHERE clause, so the conditions below start with AND and the
            // ORDER BY is appended last.
            cmd.AppendQuery(sql.ToString());
            // Only the type and stage codes can filter the rows. The dimension code appears in the
            // output and the sort order but is never a condition.
            cmd.AddIsNotNullOrEmpty(" AND c.patternCD = {0} ", "@patternCD", tbKataNO.Text);
            cmd.AddIsNotNullOrEmpty(" AND c.zaidiv = {0} ", "@zaidiv", tbDansyuNO.Text);
            cmd.AppendQuery(" ORDER BY c.patternCD, c.IOdiv, c.zaidiv ");

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();
                try
                {
                    // The whole result is read into the table before the finally block closes the
                    // connection.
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
        public KeisanKensaku()
        {
            InitializeComponent();

            // 親ウインドウの大きさと倍率に合わせる
            Width = Application.Current.MainWindow.Width;
            Height = Application.Current.MainWindow.Height;
            // The popup copies the main window's size and scale so its content matches the screen
            // behind it. The cast requires the main window to be the application's MainWindow
            // type.
            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// ウィンドウ初期化
        /// </summary>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Focus starts on the type code, the first condition.
            tbKataNO.Focus();
        }

        /// <summary>
        /// 表示
        /// </summary>
        /// <param name="kataNO">型式の初期値</param>
        /// <param name="dansyuNO">段種の初期値</param>
        /// <returns>選ばれた行（選ばずに閉じたときはnull）</returns>
        public static DataRow ShowDialog(string kataNO, string dansyuNO)
        {
            var frm = new KeisanKensaku();
            // The initial values are placed in the boxes before the modal loop starts. No search
            // runs until the search button is pressed.
            frm.tbKataNO.ICSetValue(kataNO);
            frm.tbDansyuNO.ICSetValue(dansyuNO);
            // Because this static method takes two arguments, the call resolves to Window's
            // instance ShowDialog, which blocks until the window closes.
            frm.ShowDialog();
            return frm._selected;
        }

        #endregion

        #region イベント

        /// <summary>
        /// 検索
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                // Each search replaces the grid's data with a fresh query result. The cursor is
                // reset in finally even when the query fails.
                selectgrid.DataContext = make_list();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るボタンクリックの処理
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and leaves _selected null.
            DialogResult = false;
        }

        /// <summary>
        /// 戻るボタン（ヘッダー）クリック
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンクリック
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタン処理
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ClearRecur(gdContrntsRegion);
            selectgrid.DataContext = null;
            tbKataNO.Focus();
        }

        /// <summary>
        /// 型式変更後処理
        /// </summary>
        private void tbKataNO_ICValueChanged(object sender, EventArgs e)
        {
            // Shows the name for the entered type code next to the box.
            ICCommonQuery.SetKataName(tbKataNO, tbKataName);
        }

        /// <summary>
        /// 段種変更後処理
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(tbDansyuNO, tbDansyuName);
        }

        /// <summary>
        /// フォーカス取得時、テキスト全選択
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus, and again on a change of mouse capture, lets a click into
            // the box replace its whole text.
            if (sender is TextBox) { ((TextBox)sender).SelectAll(); }
        }

        /// <summary>
        /// マウスキャプチャ変更時、テキスト全選択
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox) { ((TextBox)sender).SelectAll(); }
        }

        /// <summary>
        /// 反映 ボタンを押した
        /// </summary>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 一覧ダブルクリック
        /// </summary>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SaveRowAndClose();
        }

        /// <summary>
        /// 選択行があるときにAlt+Vが押されたら選択したことにする
        /// </summary>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, the letter arrives in SystemKey rather than Key, and nothing
            // happens without a selected row.
            if (selectgrid.SelectedItem != null
                && (Keyboard.Modifiers & ModifierKeys.Alt) != 0 && Key.V == e.SystemKey)
            {
                SaveRowAndClose();
            }
        }

        #endregion

        /// <summary>
        /// 選択行を保存してウィンドウを閉じる。未選択なら閉じない。
        /// </summary>
        private void SaveRowAndClose()
        {
            // With no selected row, the window stays open. The row is stored before Close because
            // ShowDialog reads _selected only after the modal loop ends.
            var sel = ICCommons.GetSelectedDataRow(selectgrid);
            if (sel == null) { return; }
            _selected = sel;
            Close();
        }
    }
}
