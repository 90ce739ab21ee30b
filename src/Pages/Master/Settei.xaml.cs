/*
 * Edits the company settings kept in m_control for the current login ID, and also an upload folder
 * path that is stored outside the database in ULpath.config in the working directory. InitData
 * fills the text boxes from Select and from that file, then records the loaded path in
 * tbFolderPath_old. The Register button validates the input and picks a confirmation by comparing
 * the new path with that snapshot. It then saves through Update, which inserts or updates in one
 * transaction, writes the file, and reloads everything through the clear handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using System.Text;

namespace Smart.Pages.Master
{
    /// <summary>
    /// 会社マスタ登録のページ表示処理を行うクラスです。
    /// 
    /// フォームのメイン処理を記述しています。<br/>
    /// </summary>
    public partial class Settei : ICPage
    {
        /// <summary>
        /// Path as last loaded by InitData. Register compares the current box text with it to pick
        /// the warning message.
        /// </summary>
        private System.String tbFolderPath_old;
        /// <summary>
        /// 会社データを取得する
        /// </summary>
        /// <returns>会社データ行</returns>
        private DataRow Select()
        {

            var selectedDt = new DataTable();
            ICSqlCommand command = ICSqlClient.CreateBuilder();
            string sql;
            // ログインID
            var user = ICAppConfigs.LoginID;

            // ---関数内の共通変数の宣言---
            sql = @" SELECT * FROM m_control WHERE loginID = @loginID ; ";
            command.AppendQuery(sql);
            command.AddParameter("@loginID", user);

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    selectedDt.Load(command.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            // With no row for this login, a detached new row is returned so every field reads as
            // DBNull and the screen shows empty boxes. Registering then inserts the row.
            if (0 >= selectedDt.Rows.Count)
            {
                // NewRow gives a row that has the table's columns but is not added to the table,
                // so the column lookups in InitData still work on it.
                var newRow = selectedDt.NewRow();
                return newRow;
            }
            return selectedDt.Rows[0];
        }
        private void Update()
        {

            ICSqlCommand command = ICSqlClient.CreateBuilder();
            var sql = new StringBuilder();
            // ログインID
            var user = ICAppConfigs.LoginID;

            // A single batch decides between UPDATE and INSERT on the server, so the caller does
            // not need to know whether Select found a row. udate is always set from the server
            // clock.
            sql.Append(" IF EXISTS (SELECT 1 FROM m_control WHERE loginID = @loginID)");
            sql.Append(" UPDATE m_control SET ");
            sql.Append(" companyName = @companyName, post = @post, adr1 = @adr1, adr2 = @adr2, tel = @tel, FAX = @FAX");
            sql.Append(" , staxrate = @staxrate, tekiyo1 = @tekiyo1, tekiyo2 = @tekiyo2, udate = GETDATE()");
            sql.Append(" , furikomi1 = @furikomi1, furikomi2 = @furikomi2");
            sql.Append(" WHERE loginID = @loginID");
            sql.Append(" ELSE INSERT INTO m_control (loginID, companyName, post, adr1, adr2, tel, FAX, staxrate, tekiyo1, tekiyo2, udate, furikomi1, furikomi2)");
            sql.Append(" VALUES (@loginID, @companyName, @post, @adr1, @adr2, @tel, @FAX, @staxrate, @tekiyo1, @tekiyo2, GETDATE(), @furikomi1, @furikomi2) ; ");
            command.AppendQuery(sql.ToString());

            // ---関数内の共通変数の宣言---
            command.AddParameter("@loginID", user);

            // 入力値を格納する
            command.AddParameter("@companyName", this.tbKaishaName.Text);
            command.AddParameter("@post", this.tbPost.Text);
            command.AddParameter("@adr1", this.tbAdr1.Text);
            command.AddParameter("@adr2", this.tbAdr2.Text);
            command.AddParameter("@tel", this.tbTel.Text);
            command.AddParameter("@FAX", this.tbFax.Text);
            // The tax rate is passed as raw text like every other field, so any conversion happens
            // in SQL Server when the value is assigned to the column.
            command.AddParameter("@staxrate", this.tbStaxRate.Text);
            command.AddParameter("@tekiyo1", this.tbTekiyo1.Text);
            command.AddParameter("@tekiyo2", this.tbTekiyo2.Text);
            command.AddParameter("@furikomi1", this.tbFurikomisaki1.Text);
            command.AddParameter("@furikomi2", this.tbFurikomisaki2.Text);

            using (var connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            command.ExecuteNonQuery(transaction);

                            // コミット
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // Rolls back and rethrows, so a failed save leaves the row unchanged
                            // and Register stops before writing the path file.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        public Settei()
        {
            InitializeComponent();

            // InitData runs from this Loaded handler, so the boxes are filled each time the page
            // is loaded.
            this.Loaded += ControlMaster_Loaded_Role;
        }

        #region イベント処理

        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// 戻るボタンのクリック時処理
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            //ページを戻る
            this.NavigationService.GoBack();
        }
        /// <summary>
        /// 画面読み込み時の処理
        /// </summary>
        private void ControlMaster_Loaded_Role(object sender, RoutedEventArgs e)
        {

            //会社名へカーソルセット
            this.tbKaishaName.Focus();

            //登録初期表示処理
            this.InitData();
        }

        /// <summary>
        /// 画面読込時処理
        /// </summary>
        private void ICPage_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 登録初期表示処理
        /// </summary>
        private void InitData()
        {
            // 会社データ取得
            var selectData = this.Select();

            this.tbKaishaName.ICSetValue(selectData["companyName"]);
            this.tbPost.ICSetValue(selectData["post"]);
            this.tbAdr1.ICSetValue(selectData["adr1"]);
            this.tbAdr2.ICSetValue(selectData["adr2"]);
            this.tbTel.ICSetValue(selectData["tel"]);
            this.tbFax.ICSetValue(selectData["FAX"]);
            this.tbFurikomisaki1.ICSetValue(selectData["furikomi1"]);
            this.tbFurikomisaki2.ICSetValue(selectData["furikomi2"]);
            this.tbStaxRate.ICSetValue(selectData["staxrate"]);
            this.tbTekiyo1.ICSetValue(selectData["tekiyo1"]);
            this.tbTekiyo2.ICSetValue(selectData["tekiyo2"]);

            //会社名へカーソルセット
            this.tbKaishaName.Focus();


            // Cleared first so that, when the config file does not exist, the box stays empty and
            // the snapshot below becomes empty too.
            this.tbFolderPath.ICSetValue(string.Empty);
            string configPath = System.IO.Path.Combine(Environment.CurrentDirectory, "ULpath.config");
            if (System.IO.File.Exists(configPath))
            {
                StreamReader sr = new StreamReader(configPath, Encoding.GetEncoding("Shift_JIS"));
                // The whole file is used as the path, including any trailing line break it
                // contains.
                string readToEnd = sr.ReadToEnd();
                sr.Close();
                tbFolderPath.ICSetValue(readToEnd);
            }

            // Taken after the file has been read, so the snapshot always matches what is shown on
            // screen.
            this.tbFolderPath_old = this.tbFolderPath.Text;
        }

        /// <summary>
        /// クリアボタンのクリック時処理
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.InitData();
        }


        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            // All required field must be input
            if (!ICValidatorBase.Validate(this.grMainContents))
            {
                return;
            }

            #region pathのみ変更していた場合
            // Three cases follow. A path that was set and is now empty gets a warning that
            // registered documents will no longer show. An unchanged path, an empty path on both
            // sides, or a path newly set from empty gets the standard confirmation. Changing one
            // non-empty path to another, such as X to Y, gets the warning to copy the old folder's
            // files. Cancel in any case returns without saving.
            if (!string.IsNullOrEmpty(tbFolderPath_old) && string.IsNullOrEmpty(tbFolderPath.Text))
            {
                if (MessageBoxResult.Cancel == System.Windows.MessageBox.Show("データを変更しますか？"
                                      + "\r\r\n" + "注意：指図書アップロードフォルダの設定が消されています"
                                      + "\r\n" + "         登録している指図書が表示できなくなります"
                                      , ""
                                      , MessageBoxButton.OKCancel))
                {
                    return; 
                }
            }
            else if (tbFolderPath.Text.Equals(tbFolderPath_old)
                || (string.IsNullOrEmpty(tbFolderPath_old) && string.IsNullOrEmpty(tbFolderPath.Text))
                || (string.IsNullOrEmpty(tbFolderPath_old) && !string.IsNullOrEmpty(tbFolderPath.Text)))
            {
                if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, true, false))
                {
                    return;
                }
            }
            else if (MessageBoxResult.Cancel == System.Windows.MessageBox.Show("データを変更しますか？"
                                    + "\r\r\n" + "注意：指図書アップロードフォルダが変更されています"
                                    + "\r\n" + "         「はい」を押下した場合、以下の作業を行ってください"
                                    + "\r\n" + "         変更前のフォルダ内のファイル群を"
                                    + "\r\n" + "         変更後のフォルダ内にコピーしてください"
                                    + "\r\n" + "         登録している指図書が表示できなくなります"
                                    , ""
                                    , MessageBoxButton.OKCancel))
            {
                return;
            }

            #endregion

            //登録処理
            this.Update();

            // The database is saved before the file is written, so a failed Update throws before
            // this point and the file keeps its old path.
            string configPath = System.IO.Path.Combine(Environment.CurrentDirectory, "ULpath.config");
            if (!System.IO.File.Exists(configPath))
            {
                System.IO.StreamWriter ws;
                ws = new System.IO.StreamWriter(configPath, false, Encoding.GetEncoding("Shift_JIS"));
                ws.Write("");
                ws.Close();
            }
            // Overwrites the whole file with the box text, which InitData reads back on the next
            // load.
            System.IO.File.WriteAllText(configPath, tbFolderPath.Text, System.Text.Encoding.GetEncoding("shift_jis"));

            //登録完了表示
            ICCommons.ShowCompleteMessageBox();

            //会社名へカーソルセット
            if (this.tbKaishaName.IsEnabled && !this.tbKaishaName.IsReadOnly)
            {
                this.tbKaishaName.Focus();
            }

            // Reloads from the database and the file, which also resets tbFolderPath_old to the
            // saved path for the next comparison.
            this.btnClear_Click(null, null);
        }

        /// <summary>
        /// テキストボックス選択
        /// </summary>
        private void tbPost_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// テキストボックス選択
        /// </summary>
        private void tbPost_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 戻るボタンのクリック時処理
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }
        /// <summary>
        /// ヘルプボタンを押下時の動作
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // マウスポインタを[待ち状態]へ
                this.Cursor = Cursors.Wait;

                // ヘルプURLを実行
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                // マウスポインタを[通常状態]に戻す
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 参照ボタンを押下時の動作
        /// </summary>
        private void btnPathTouroku_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.ShowNewFolderButton = false;
            // Only OK changes the box, so cancelling keeps the current path.
            System.Windows.Forms.DialogResult r = dlg.ShowDialog();

            if (r == System.Windows.Forms.DialogResult.OK)
            {
                this.tbFolderPath.ICSetValue(dlg.SelectedPath);
            }
        }

        /// <summary>
        /// 表示ボタンを押下時の動作
        /// </summary>
        private void btnPathHyouji_Click(object sender, RoutedEventArgs e)
        {
            string path = this.tbFolderPath.Text;
            // An empty box also fails this test and shows the not-found message.
            if (!Directory.Exists(path))
            {
                System.Windows.MessageBox.Show("指定したフォルダが見つかりません");
                return;
            }
            // Process.Start on a directory path opens it in the shell's file browser.
            System.Diagnostics.Process.Start(path);
        }
        #endregion
    }
}
