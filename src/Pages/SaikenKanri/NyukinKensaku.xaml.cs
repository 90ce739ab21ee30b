/*
 * Shows a popup that searches receipt records, shows them in a grid and returns the row the user
 * picks to the caller of the static ShowDialog. Select builds a single SQL query from the filter
 * controls and the three display-condition combo boxes, and its result feeds three paths: the
 * search grid, a CSV download and a printed report. The combo values pass through
 * CbbHyojiJokenSelectedValue to become the sort and group key columns of the query, and one value
 * also changes the ORDER BY chosen in Select. Picking a row stores it in _selected before the
 * window closes, and the static ShowDialog reads that field afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using Smart.NorlaRo;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// 入金検索画面を表します。
    /// </summary>
    public partial class NyukinKensaku : ICPopupWindow
    {
        /// <summary>選択行データ</summary>
        private DataRow _selected = null;

        /// <summary>
        /// 検索処理を行います。
        /// </summary>
        /// <returns>売掛金情報テーブル</returns>
        private DataTable Select()
        {
            // The whole result is loaded into this table and returned; an empty search gives a
            // table with columns and no rows.
            DataTable result = new DataTable();
            ICSqlCommand com = ICSqlClient.CreateBuilder();

            // The placeholders {0}, {1} and {2} take column expressions from the combo boxes, so
            // every result row carries its own sort and group keys. zankin is the billed amount
            // minus the collected amount, with NULL collected counted as 0; for example nbalance
            // 10000 with colleced NULL gives 10000. Because b is a LEFT JOIN, a receipt with no
            // bundle row has NULL pdate, nbalance and zankin. ctrl is joined only on the login ID,
            // so each row gets the same company name. Only receipts whose ddate is NULL are
            // returned.
            string strQuery
                = "SELECT\r\n     "
                + "     s.clientNO as seikyuNO\t--請求先番号\r\n    "
                + "    ,s.clientshortname as seikyuName\t--請求先\r\n    "
                + "    ,d16.divname as deal\t--取引区分\r\n    "
                + "    ,b.pdate    --請求日\r\n    "
                + "    ,b.nbalance    --請求金額\r\n    "
                + "    ,r.receiptdate\t--入金日\r\n    "
                + "    ,r.price\t--金額\r\n    "
                + "    ,b.nbalance-ISNULL(b.colleced,0) as zankin\t--残金額\r\n    "
                + "    ,r.receiptNO\t--入金番号\r\n    "
                + "    ,r.detailsNO\t--明細番号\r\n    "
                + "    ,r.billno --手形番号\r\n    "
                + "    ,r.duedate --満期日\r\n    "
                + "    ,r.biko \t--備考\r\n" 
                + "    ,r.dealdiv\r\n"
                + "-- 以降はレポート向け項目\r\n    "
                + "    ,r.claimserial \t--請求処理通番\r\n    "
                + "    ,{0} AS orderby_key1 --並び順キー1\r\n    "
                + "    ,{1} AS orderby_key2 --並び順キー2\r\n    "
                + "    ,{2} AS groupby_key --集計条件キー\r\n    "
                + "    ,ctrl.companyName AS kaisyaname --会社名\r\n"
                + "FROM t_receipt r\r\n"
                + "LEFT OUTER JOIN m_client  s    ON r.claimCD = s.clientCD\r\n"
                + "LEFT OUTER JOIN b_bundle  b    ON r.claimserial = b.claimserial AND r.claimCD = b.claimclientCD\r\n"
                + "LEFT OUTER JOIN m_div     d16  ON 16 = d16.divNO AND r.dealdiv = d16.divCD\r\n"
                + "LEFT OUTER JOIN m_control ctrl ON ctrl.loginID=@loginID\r\n"
                + "WHERE r.ddate IS NULL\r\n";
            // The inserted texts come only from the fixed strings in CbbHyojiJokenSelectedValue,
            // never from typed input. For example, combo 1 = "2", combo 2 = "3" and combo 3 = "2"
            // give s.clientNO, r.dealdiv and s.clientNO.
            string query = string.Format(strQuery, GetStrOrderby(1), GetStrOrderby(2), GetStrGroupby());
            com.AppendQuery(query);

            // With the unclaimed radio button checked, only receipts that have no claimserial, and
            // so no link to a bundle, are kept.
            if (rbMikaisyu.IsChecked.Value)
            {
                com.AppendQuery(" AND r.claimserial IS NULL ");
            }
            // Each optional filter is handed its clause, a parameter name and the control's text.
            // The clauses are appended after the WHERE, so they must all start with AND.
            com.AddIsNotNullOrEmpty(" AND s.clientNO = {0} ", "@seikyuNO", tb_scd.Text);
            com.AddIsNotNullOrEmpty(" AND r.receiptNO = {0} ", "@receiptNO", tbNyukinNo.Text);
            com.AddIsNotNullOrEmpty(" AND r.dealdiv = {0} ", "@zaishitsuNo", tbTorihikiNo.Text);
            // The two true arguments go with the LIKE clause on the remarks text.
            com.AddLikeIsNotNullOrEmpty(" AND r.biko LIKE {0} ", "@biko", tbBiko.Text, true, true);
            // The date range is compared on the text of the two date pickers, so either bound
            // alone also narrows the result.
            com.AddIsNotNullOrEmpty(" AND r.receiptdate >= {0} ", "@receiptdateFrom", dpNyukinDate_f.Text);
            com.AddIsNotNullOrEmpty(" AND r.receiptdate <= {0} ", "@receiptdateTo", dpNyukinDate_t.Text);
            // Feeds the m_control join that supplies the company name column.
            com.AddParameter("@loginID", ICAppConfigs.LoginID);

            // 表示条件1が入金番号明細順の場合
            if (cbbHyojiJoken1.SelectedValue.Equals("4"))
            {
                // Value "4" makes the key column a constant '', so that key does not sort
                // anything. The receipt and detail numbers are therefore moved into the position
                // of the first key.
                com.AppendQuery(" ORDER BY groupby_key, receiptNO, detailsNO, orderby_key1, orderby_key2, seikyuNO, dealdiv ");
            }
            else if (cbbHyojiJoken2.SelectedValue.Equals("4"))
            {
                // 表示条件2が入金番号明細順の場合
                com.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2 ,receiptNO, detailsNO, seikyuNO, dealdiv ");
            }
            else
            {
                // groupby_key always comes first, so rows stay together by the grouping condition
                // before the two sort keys apply.
                com.AppendQuery(" ORDER BY groupby_key, orderby_key1, orderby_key2, seikyuNO, dealdiv, receiptNO, detailsNO ");
            }

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    // The reader is read to the end here, inside the try, so the table is complete
                    // before the finally closes the connection.
                    result.Load(com.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NyukinKensaku()
        {
            InitializeComponent();

            // The popup takes the main window's current size and copies its scale values. This
            // requires Application.Current.MainWindow to be of type MainWindow, or the cast fails.
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
            WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;
        }

        /// <summary>
        /// ローデット時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーテットイべント引数</param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.tb_scd.Focus();
        }


        /// <summary>
        /// ダイアログで入金選択画面を表示する。
        /// </summary>
        /// <param name="seikyuNo">請求先</param>
        /// <returns>選択行データ</returns>
        public static DataRow ShowDialog(string seikyuNo)
        {
            // Presets the billing client, the unclaimed-only filter and the combos. Combo 1 = "2"
            // and combo 2 = "3" sort by client number and then deal division, and combo 3 = "2"
            // groups by client number.
            var dialog = new NyukinKensaku();
            dialog.tb_scd.ICSetValue(seikyuNo);
            dialog.rbMikaisyu.IsChecked = true;
            dialog.cbbHyojiJoken1.SelectedValue = "2";
            dialog.cbbHyojiJoken2.SelectedValue = "3";
            dialog.cbbHyojiJoken3.SelectedValue = "2";

            // SaveRowAndClose closes the window without setting DialogResult, so ShowDialog
            // returns false and the stored _selected row is returned. If DialogResult were ever
            // set to true, the caller would get null.
            if (dialog.ShowDialog() == true)
            {
                return null;
            }
            return dialog._selected;
        }

        /// <summary>
        /// 請求先CD ICValueChanged
        /// 請求先CD変更時に請求先名を取得する。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーテットイべント引数</param>
        private void tb_scd_ICValueChanged(object sender, System.EventArgs e)
        {
            // Runs on every value change of the client code, so the name box follows the code
            // typed or picked.
            ICCommonQuery.SetClientRName(tb_scd, tb_seinm);
        }
        /// <summary>
        /// 取引区分 ICValueChanged
        /// 取引区分変更時に取引区分名を取得する。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーテットイべント引数</param>
        private void tbTorihikiNo_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(tbTorihikiNo, tbTorihikiName);
        }

        /// <summary>
        /// 請求先検索ボタンクリック
        /// 請求先検索画面を表示し、選択された行に請求先番号を設定する。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            ICCommons.ShowDialogSeikyusakiKensaku(this.tb_scd);
        }
        /// <summary>
        /// 請求先番号 KeyUp
        /// F5または ctrl+[+]を押下された場合、請求先検索ダイアログを表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSeikyuNO_KeyUp(object sender, KeyEventArgs e)
        {
            // 請求先検索キー押下
            if (ICCommons.IsKeyDown_Up(e)) // F5または ctrl+[+]押下
            {
                // The sender is cast to ICTextBox, so this handler may only be attached to that
                // control type.
                ICCommons.ShowDialogSeikyusakiKensaku((RalvaLio.ICTextBox)sender);
            }
        }

        /// <summary>
        /// フォーカスが当たった際、選択状態にします
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void tb_kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            // The type check lets the handler be shared by any control; a non-TextBox sender is
            // ignored.
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// マウスキャプチャが変わった際、選択状態にします
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">依存関係プロパティ変更イベント引数</param>
        private void tb_kingaku_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Selecting again when mouse capture changes keeps the whole text selected after a
            // mouse click, which would otherwise place the caret instead.
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 確定ボタン クリック
        /// 選択行で画面を閉じます
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// グリッド ダブルクリック
        /// 選択行で画面を閉じます
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.SaveRowAndClose();
        }

        /// <summary>
        /// グリッド キーダウン
        /// ALT+Vキー押下の場合、選択行で画面を閉じます
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Without a selected row the shortcut does nothing.
            if (this.selectgrid.SelectedItem != null)
            {
                // While Alt is held, WPF reports the key as Key.System and puts the real key in
                // SystemKey, which is why SystemKey is compared with V.
                Key k = e.SystemKey;
                ModifierKeys m = Keyboard.Modifiers;
                if ((m & ModifierKeys.Alt) != 0 && k == Key.V)
                {
                    this.SaveRowAndClose();
                }
            }
        }

        /// <summary>
        /// 戻るボタンクリック
        /// 画面を閉じます
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modal window; _selected is left unchanged.
            this.DialogResult = false;
        }

        /// <summary>
        /// 検索ボタン クリック
        /// 入力された条件でデータベースから情報を取得する
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Each search replaces the grid's DataContext with a fresh table. The finally
                // restores the cursor even when the query throws.
                this.selectgrid.DataContext = this.Select();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタン クリック
        /// 入力内容をクリアします
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the input controls under the content region. The radio button is then set
            // back to "all" explicitly.
            ICCommons.ClearRecur(this.gdContrntsRegion);
            this.selectgrid.DataContext = null;
            this.rbAll.IsChecked = true;
            this.tb_scd.Focus();
        }


        /// <summary>
        /// ダウンロードボタンクリック
        /// 検索しCsvファイルとしてダウンロードします
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Runs the same query as the grid search, so the file follows the current filters
                // and sort order, not the rows on screen.
                DataTable ds = Select();

                // The copy is needed because CopyDataTable creates plain string columns. Only in
                // such columns can string.Empty be written over the date, number and key values
                // below.
                DataTable dst = CopyDataTable(ds);

                foreach (DataRow r in dst.Rows)
                {
                    // 非表示の内部キー列を除外
                    r["claimserial"] = string.Empty;
                    // The cleared columns stay in the table as empty fields. They come after the
                    // 13 displayed columns in the query's order.
                    r["orderby_key1"] = string.Empty;
                    r["orderby_key2"] = string.Empty; 
                    r["groupby_key"] = string.Empty;
                    r["dealdiv"] = string.Empty;
                    r["kaisyaname"] = string.Empty;

                    // 不要な日付フォーマット(Csv出力時の時間のズレ)を除去
                    r["receiptdate"] = (string.IsNullOrEmpty(ICCommons.ObjectToString(r["receiptdate"])) ?
                        "" : ICCommons.ObjectToString(r["receiptdate"]).Remove(10));

                    // Keeps only the first ten characters of the text form, which is the date part
                    // when the text starts with a ten-character date such as yyyy/MM/dd followed
                    // by a time. A NULL date becomes an empty string first.
                    r["pdate"] = (string.IsNullOrEmpty(ICCommons.ObjectToString(r["pdate"])) ?
                        "" : ICCommons.ObjectToString(r["pdate"]).Remove(10));

                    r["duedate"] = (string.IsNullOrEmpty(ICCommons.ObjectToString(r["duedate"])) ?
                        "" : ICCommons.ObjectToString(r["duedate"]).Remove(10));
                }


                // The 13 headers match, in order, the first 13 query columns, from seikyuNO
                // through biko.
                string[] tableHeader = {
                                          "\"請番\""
                                        , "\"請求先\""
                                        , "\"取引区分\""
                                        , "\"請求日\""
                                        , "\"請求金額\""
                                        , "\"入金日\""
                                        , "\"入金金額\""
                                        , "\"残金額\""
                                        , "\"入金番号\""
                                        , "\"明細\""
                                        , "\"手形番号\""
                                        , "\"満期日\""
                                        , "\"備考\""
                                     };
                // A timestamp of 14 digits (yyyyMMddHHmmss) is added to the file name so that
                // repeated downloads get distinct names.
                string filename = string.Format("入金一覧表_{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // Receives the quoted headers and the cleaned copy of the table.
                ICCommons.FileWriter(filename, tableHeader, dst);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 印刷ボタンクリック
        /// 検索し入金一覧表を表示します
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                DataTable dtSrc = this.Select();
                // With no rows, a message is shown and no report is built; the finally still
                // restores the cursor.
                if (dtSrc.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // The report receives the original table, so its date columns and key columns keep
                // their values.
                Smart.Reports.NyukinReport rpt = new Smart.Reports.NyukinReport();

                // データソースを渡す
                rpt.DataSource = dtSrc;

                // 会社名取得
                string companyName = ICCommonQuery.GetCompanyName();

                // 帳票に会社名を設定
                rpt.SetCompanyName(companyName);

                // レポートを出力する
                rpt.Run(false);

                // レポート表示フォームに渡して表示
                var vw = new Reports.Viewer();
                // The report must be run before its Document is handed to the viewer.
                vw.viewer1.Document = rpt.Document;
                vw.Text = "入金一覧表";
                vw.ShowDialog();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// ヘッダー戻るボタンクリック
        /// 戻るボタンのクリックイベントを処理します。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>"
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header button reuses the back-button handler, so both close the window the same
            // way.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンクリック
        /// ヘルプを表示する。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // The help address comes from the app config and is opened through the shell.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 保存して画面を閉じます
        /// </summary>
        private void SaveRowAndClose()
        {
            // Returns early when nothing is selected, so the window stays open and _selected keeps
            // its previous value.
            DataRow dataRow = ICCommons.GetSelectedDataRow(this.selectgrid);
            if (dataRow == null)
            {
                return;
            }
            this._selected = dataRow;
            this.Close();
        }

        /// <summary>
        /// パラメータigrに対し、Selectのorder by 句を返します
        /// </summary>
        /// <param name="i">パラメータ　1 or 2</param>
        /// <returns>string</returns>
        private string GetStrOrderby(int i)
        {
            StringBuilder strOrderby = new System.Text.StringBuilder("");

            // Any value other than 1 reads combo 2.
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
        /// Selectのgroupby 句を返します
        /// </summary>

        /// <returns>string</returns>
        private string GetStrGroupby()
        {
            StringBuilder strGroupby = new System.Text.StringBuilder("");

            // Combo 3 supplies the groupby_key column, which heads every ORDER BY in Select.
            strGroupby.Append(CbbHyojiJokenSelectedValue(cbbHyojiJoken3));

            return strGroupby.ToString();
        }

        /// <summary>
        /// 表示条件値に応じたSQL並び順の文字
        /// </summary>
        /// <param name="cbb">表示条件 ICコンボコントロール</param>
        /// <returns>string</returns>
        private string CbbHyojiJokenSelectedValue(Smart.RalvaLio.ICComboBox cbb)
        {
            // Maps the combo value to a SQL column expression. "1" gives the receipt date, "2" the
            // client number, "3" the deal division and "4" a constant. Any other value or a null
            // selection gives an empty string.
            switch (ICCommons.ObjectToString(cbb.SelectedValue))
            {
                case "1":
                    return "r.receiptdate";
                case "2":
                    return "s.clientNO";
                case "3":
                    return "r.dealdiv";
                case "4":
                    // The constant '' gives every row the same key value, so the key neither sorts
                    // nor splits rows. For this reason Select checks for "4" to place the receipt
                    // number order.
                    return "''";  // 集計条件の場合、定数で設定、集計は無し
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// dataTableをコピーする
        /// </summary>
        /// <remarks>コピー元と先でカラム数が違ってもエラーは起こりません</remarks>
        /// <param name="fromDt">コピー元</param>
        /// <returns>コピー先</returns>
        private DataTable CopyDataTable(DataTable fromDt)
        {
            // Copies column names only. Columns added by name are string typed, so the copy can
            // hold text where the source held dates or numbers.
            DataTable toDt = new DataTable();

            //コピー先（toDt）のカラムを作成
            foreach (DataColumn col in fromDt.Columns)

            {

                string columnName = col.ColumnName;

                // Skips a name that is already present, so duplicate column names in the source
                // give one column in the copy.
                if (!toDt.Columns.Contains(columnName))

                {
                    toDt.Columns.Add(columnName);
                }

            }
            foreach (DataRow item in fromDt.Rows)
            {

                DataRow newRow = toDt.NewRow();

                //from（fromDt)のデータをcolumnNameをキーにしてtoDtへ代入

                foreach (DataColumn col in fromDt.Columns)

                {
                    // Values are copied by column name, with each value stored in the string
                    // column of the copy.
                    newRow[col.ColumnName] = item[col.ColumnName];
                }

                toDt.Rows.Add(newRow);
            }
            return toDt;
        }
    }
}
