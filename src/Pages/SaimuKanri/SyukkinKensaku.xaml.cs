/*
 * Searches payment records and lets the user pick one, print them as a report or save them as a
 * CSV file, all from one popup. Select builds a single query whose filters come from the input
 * fields and whose sort and grouping columns come from the three display-condition combo boxes,
 * through GetStrOrderby, GetStrGroupby and CbbHyojiJokenSelectedValue. The search, download and
 * print buttons each run Select again against the current inputs. Picking a row stores it in
 * _selected through SaveRowAndClose, and the static ShowDialog hands that row back to the caller.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;
using Smart.NorlaRo;
using Smart.RalvaLio;
using System.Text;
using Smart.Reports;
using System;
using System.Windows.Controls;
using System.Diagnostics;
using System.Data.SqlClient;

namespace Smart.Pages.SaimuKanri
{
    /// <summary>
    /// 出金データ検索
    /// </summary>
    public partial class SyukkinKensaku : ICPopupWindow
    {
        /// <summary>
        /// 選択データ行
        /// </summary>
        private DataRow _selected;

        /// <summary>
        /// 出金一覧表データ取得
        /// </summary>
        /// <returns>DataTable</returns>
        private DataTable Select()
        {
            #region [ SQL取得 ]
            // The query has two stages: the base SELECT with sort and group expressions formatted
            // in, then optional WHERE fragments and a closing ORDER BY appended through the
            // builder.
            var dt = new DataTable();

            var cmd = ICSqlClient.CreateBuilder();
            // Only payments whose ddate is NULL are listed. The m_div join with divNO 17 supplies
            // the deal category name from dealdiv. The m_control join on @loginID puts the company
            // name on every row for the report; if no control row matches, kaisyaname is NULL, and
            // if several match, each payment row repeats once per match.
            string sql = @"SELECT
     s.supplierNO	--仕入先番号
    ,s.suppliershortname as supplierName	--仕入先
    ,d17.divname as deal	--取引区分
    ,p.paydate	--出金日
    ,p.price	--金額
    ,p.paymentNO	--出金番号
    ,p.detailsNO	--明細番号
    ,p.bankcd --銀行ｺｰﾄﾞ
    ,p.billno --手形番号
    ,p.duedate --満期日
    ,p.biko 	--備考
    ,p.dealdiv
-- 以降はレポート向け項目
    ,{0} AS orderby_key1 --並び順キー1
    ,{1} AS orderby_key2 --並び順キー2
    ,{2} AS groupby_key --集計条件キー
    ,ctrl.companyName AS kaisyaname --会社名
FROM t_payment p
LEFT OUTER JOIN m_supplier s    ON p.supplierCD = s.supplierCD
LEFT OUTER JOIN m_div      d17  ON 17 = d17.divNO AND p.dealdiv = d17.divCD
LEFT OUTER JOIN m_control  ctrl ON ctrl.loginID=@loginID
WHERE p.ddate IS NULL
";
            // The three slots take column expressions, not values, so they are formatted into the
            // text rather than bound as parameters. CbbHyojiJokenSelectedValue only returns fixed
            // strings, such as p.paydate or a literal ''.
            string sqlok = string.Format(sql
                , GetStrOrderby( 1 ) //orderby_key1
                , GetStrOrderby( 2 ) //orderby_key2
                , GetStrGroupby()  //groupby_key
                );
            cmd.AppendQuery(sqlok); 

            // Each call passes a WHERE fragment with a {0} slot, a parameter name and the raw text
            // of one input field to the builder. The two paydate bounds are both inclusive.
            cmd.AddIsNotNullOrEmpty(" AND s.supplierNO = {0} ", "@supplierNO", tbShiiresakiNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND p.paymentNO = {0} ", "@paymentNO", tbSyukkinNo.Text);
            cmd.AddIsNotNullOrEmpty(" AND p.dealdiv = {0} ", "@dealdiv", tbTorihikiNo.Text);
            cmd.AddLikeIsNotNullOrEmpty(" AND p.biko LIKE {0} ", "@biko", tbBiko.Text, true, true);

            cmd.AddIsNotNullOrEmpty(" AND p.paydate >= {0} ", "@paydateFrom", dpSyukkinDate_f.Text);
            cmd.AddIsNotNullOrEmpty(" AND p.paydate <= {0} ", "@paydateTo", dpSyukkinDate_t.Text);

            // The base query always refers to @loginID in the m_control join, so this parameter is
            // added unconditionally.
            cmd.AddParameter("@loginID", ICAppConfigs.LoginID);

            // A combo value of "4" yields the constant '' as its key, so it cannot sort anything;
            // paymentNO and detailsNO are moved into that key's position instead. For example,
            // with the first combo at "4", rows sort by groupby_key and then paymentNO, detailsNO.
            // With the defaults from ShowDialog (2, 3, 2), the final else applies:
            // groupby_key=s.supplierNO, then orderby_key1=s.supplierNO, orderby_key2=p.dealdiv.
            if (cbbHyojiJoken1.SelectedValue.Equals("4")) //orderby_key1が出金番号
            {
                cmd.AppendQuery(" ORDER BY groupby_key, paymentNO, detailsNO, orderby_key1, orderby_key2, supplierNO, dealdiv ");
            }
            else if (cbbHyojiJoken2.SelectedValue.Equals("4")) //orderby_key2が出金番号
            {
                cmd.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, paymentNO, detailsNO, supplierNO, dealdiv ");
            }
            else
            {
                cmd.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, supplierNO, dealdiv, paymentNO, detailsNO ");
            }

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                // dt.Load reads the whole reader while the connection is open, so the returned
                // table no longer depends on the connection.
                con.Open();
                try
                {
                    dt.Load(cmd.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }
            #endregion
            return dt;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SyukkinKensaku()
        {
            InitializeComponent();
            // The popup copies the main window's size and scale factors so it fills the same area.
            // This requires Application.Current.MainWindow to be a MainWindow instance, or the
            // cast throws.
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            this.WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            this.WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// 画面初期表示
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            tbShiiresakiNo.Focus();
        }

        /// <summary>
        /// プレビューキーイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab from the second display-condition combo goes straight to the search button,
                // and marking the event handled stops the default tab move. The modifiers are not
                // checked, so Shift+Tab from that combo also lands on the search button.
                case Key.Tab:
                    if (cbbHyojiJoken2.IsFocused)
                    {
                        btnKensaku.Focus();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 画面表示
        /// </summary>
        /// <param name="shiiresakiNo">仕入先NO</param>
        /// <returns>検索データ</returns>
        public static DataRow ShowDialog(string shiiresakiNo)
        {
            var win = new SyukkinKensaku();
            // Default display conditions: the first combo sorts by supplier number ("2"), the
            // second by deal category ("3") and the third groups by supplier number ("2").
            win.cbbHyojiJoken1.SelectedValue = "2";
            win.cbbHyojiJoken2.SelectedValue = "3";
            win.cbbHyojiJoken3.SelectedValue = "2";

            // Only a true dialog result discards the selection. Any other result returns whatever
            // SaveRowAndClose stored, which is null when no row was chosen.
            if (win.ShowDialog() == true)
            {
                // 検索画面『'取消'』ボタン押下時
                return null;
            }

            return win._selected;
        }

        /// <summary>
        /// 仕入先番号の入力欄で値変更時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void tbShiiresakiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(tbShiiresakiNo, tbShiiresakiName);
        }

        /// <summary>
        /// 取引区分の入力欄で値変更時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void tbTorihikiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(this.tbTorihikiNo, this.tbTorihikiName);
        }

        /// <summary>
        /// 仕入先検索画面呼出ボタン[仕入先]押下時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo);
        }

        /// <summary>
        /// テキストボックス フォーカス取得時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void tb_kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text on focus and on mouse capture lets a typed value replace the
            // old one instead of being inserted into it.
            if (sender is TextBox == true)
            {
                ((TextBox)sender).SelectAll();  // 文字列をフォーカス取得時に選択状態に変更
            }
        }

        /// <summary>
        /// テキストボックス マウスキャプチャ値変更時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void tb_kingaku_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox == true)
            {
                ((TextBox)sender).SelectAll();  // 文字列をクリック時に選択状態に変更
            }
        }

        /// <summary>
        /// 『反映』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// データグリッドをダブルクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// データグリッドの選択行でPreviewKeyDownイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports Key.System in e.Key and the real key in
                // SystemKey, so Alt+V is detected from SystemKey. Nothing happens unless a grid
                // row is selected.
                Key key = e.SystemKey;
                ModifierKeys modifier = Keyboard.Modifiers;

                if ((modifier & ModifierKeys.Alt) != 0 && key == Key.V)
                {
                    SaveRowAndClose();
                }
            }
        }

        /// <summary>
        /// 検索画面「戻る」ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 『検索』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Each search binds a freshly queried table, replacing any earlier result set.
                selectgrid.DataContext = Select();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 『クリア』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears every input under the content region, drops the bound results and returns
            // focus to the first field, ready for a new search.
            ICCommons.ClearRecur(this.gdContrntsRegion); //項目クリア
            selectgrid.DataContext = null; //検索結果クリア
            tbShiiresakiNo.Focus();
        }

        /// <summary>
        /// 『ダウンロード』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // The export queries the database again rather than reusing the grid, so its rows
                // follow the current inputs even if they were changed after the last search.
                DataTable dt = Select();
                //CSVダウンロード用にデータ加工
                DataTable dt2 = CopyDataTable(dt);
                foreach (DataRow dr in dt2.Rows)
                {
                    dr["orderby_key1"] = string.Empty;
                    dr["orderby_key2"] = string.Empty;
                    dr["groupby_key"] = string.Empty;
                    dr["kaisyaname"] = string.Empty;
                    dr["dealdiv"] = string.Empty;
                    // Remove(10) keeps only the first ten characters of the date's text form. A
                    // non-empty value shorter than ten characters would make String.Remove throw
                    // ArgumentOutOfRangeException.
                    dr["paydate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["paydate"])) ? "" : ICCommons.ObjectToString(dr["paydate"]).Remove(10);
                    dr["duedate"] = string.IsNullOrEmpty(ICCommons.ObjectToString(dr["duedate"])) ? "" : ICCommons.ObjectToString(dr["duedate"]).Remove(10);
                }
                string date = DateTime.Now.ToString("yyyyMMddHHmmss");
                // These eleven headings line up in order with the first eleven query columns,
                // supplierNO through biko. The file name carries a timestamp down to the second.
                string[] tableHeader = { "\"仕番\"", "\"仕入先\"", "\"取引区分\"", "\"出金日\"", "\"出金金額\"", "\"出金番号\"", "\"明細\"", "\"銀行ｺｰﾄﾞ\"", "\"手形番号\"", "\"満期日\"", "\"備考\"" };
                ICCommons.FileWriter(string.Format("出金一覧表_{0}", date), tableHeader, dt2);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 『印刷』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                DataTable dt = Select();

                // With no rows, a message is shown and the method returns before any report is
                // built; the finally block still restores the cursor.
                if (dt.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // The report is bound to the same untrimmed table, including the sort, group and
                // company-name columns that the CSV export blanks.
                var rep = new SyukkinReport();
                rep.DataSource = dt;
                string companyName = ICCommonQuery.GetCompanyName();
                rep.SetCompanyName(companyName);
                rep.Run(false);

                var viewer = new Viewer();
                viewer.viewer1.Document = rep.Document;
                viewer.Text = "出金一覧表";
                viewer.ShowDialog();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 『戻る』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header back button reuses the footer handler, so both close the dialog with a
            // false result.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// 『ヘルプ』ボタンクリック時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // ヘルプファイルを起動
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 仕入先検索『仕入先』ボタンクリック
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo);
        }

        /// <summary>
        /// 仕入先入力欄でキーアップ発生時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            // When ICCommons.IsKeyDown_Up accepts the key event, the supplier search opens for the
            // box that raised it. The cast assumes this handler is attached only to an ICTextBox.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }
        }

        /// <summary>
        /// 指定した行を戻り値にセットし画面を閉じる
        /// </summary>
        private void SaveRowAndClose()
        {
            // If no grid row is selected, the window stays open and _selected keeps its previous
            // value. Close is called without setting DialogResult.
            DataRow row = ICCommons.GetSelectedDataRow(this.selectgrid);
            if (row == null)
            {
                return;
            }
            this._selected = row;
            Close();
        }

        /// <summary>
        /// 表示条件の表示順取得メソッド
        /// </summary>
        /// <param name="i">引数1</param>
        /// <returns>文字列</returns>
        private string GetStrOrderby(int i)
        {
            //並び順キー
            StringBuilder strOb = new StringBuilder("");
            // Any value of i other than 1 reads the second combo, so only 1 and 2 are meaningful
            // here.
            if (i == 1) //1番目の表示条件
            {
                strOb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken1));
            }
            else //2番目の表示条件
            {
                strOb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken2));
            }
            return strOb.ToString();
        }

        /// <summary>
        /// 表示条件のグループ化取得メソッド
        /// </summary>
        /// <returns>文字列</returns>
        private string GetStrGroupby()
        {
            //集計条件キー
            StringBuilder strGb = new StringBuilder("");
            strGb.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken3));

            return strGb.ToString();
        }

        /// <summary>
        /// CbbSelectedValueをSQLに埋め込むための値に変換する
        /// </summary>
        /// <param name="cbb">コンボボックス</param>
        /// <returns>SQL文字列</returns>
        private string CbbHyojiJokenSelectedValue(ICComboBox cbb)
        {
            // Maps a combo value to a SQL expression: "1" gives the payment date, "2" the supplier
            // number, "3" the deal category and "4" a constant empty string. Any other value,
            // including a null selection, yields an empty string.
            switch (ICCommons.ObjectToString(cbb.SelectedValue))
            {
                case "1":
                    return "p.paydate";
                case "2":
                    return "s.supplierNO";
                case "3":
                    return "p.dealdiv";
                case "4":
                    return "''";
            }

            return string.Empty;
        }

        /// <summary>
        /// CSVデータをコピーのメソッド
        /// </summary>
        /// <param name="fromDt">元データテーブル</param>
        /// <returns>コピーしたデータテーブル</returns>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            DataTable toDt = new DataTable();

            //列情報をコピー
            foreach (DataColumn columnFrom in fromDt.Columns)
            {
                string columnName = columnFrom.ColumnName;
                // Duplicate column names in the source are added once. In the row loop, later
                // duplicates then overwrite earlier values in that single column.
                if (!toDt.Columns.Contains(columnName))
                {
                    toDt.Columns.Add(columnName);
                }
            }

            //行の情報をコピー
            foreach (DataRow rowFrom in fromDt.Rows)
            {
                DataRow rowTo = toDt.NewRow();

                foreach (DataColumn column in fromDt.Columns)
                {
                    // Values are copied by column name, so each row keeps the column order of the
                    // source table.
                    rowTo[column.ColumnName] = rowFrom[column.ColumnName];
                }

                toDt.Rows.Add(rowTo);
            }

            return toDt;
        }
    }
}
