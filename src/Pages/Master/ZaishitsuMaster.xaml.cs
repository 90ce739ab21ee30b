/*
 * Maintains rows of the m_materials table from a WPF page: it fills the input controls from one
 * row, inserts a new row, updates the loaded one, or soft-deletes it by stamping ddate. No mode
 * flag is stored; the mode is read from tbZaishitsuCD, where an empty box means a new record and a
 * code means an existing one. Each button handler checks _btnFlg and IsFKeyDupe, then runs the
 * steps for its mode: validation, a confirmation dialog, and a write on its own connection and
 * transaction. After a successful write it calls Initialize, which runs ToSinkiModo to reset the
 * page.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Smart.RalvaLio;
using ICValidators = Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.Pages.Master
{
    /// <summary>
    /// ZaishitsuMaster.xaml の相互作用ロジック
    /// </summary>
    public partial class ZaishitsuMaster : ICPage
    {
        /// <summary>新しいIDを検索して返却する。</summary>
        /// <returns>新しいID</returns>
        private string SelectNewCD()
        {
            // The next code is one more than the highest materialCD in the whole table, deleted
            // rows included, so a code is not handed out again after deletion; an empty table
            // yields NULL, which ISNULL turns into 0, giving 1. Example: max 41 gives 42.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(
                  " SELECT ISNULL(MAX(materialcd), 0) + 1 as next_no FROM m_materials ; ");

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // The scalar is turned into a string so that InsertDB can pass it straight on
                    // as the @materialCD parameter.
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>新しいIDを検索して返却する。</summary>
        /// <returns>新しいID</returns>
        private string SelectNewNO()
        {
            // The suggested number counts only live rows (ddate IS NULL) and wraps around: a max
            // of 998 gives 999, a max of 999 or more gives 1, and no live rows gives 1. The value
            // is only a suggestion; Validate checks the entered number before anything is saved.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(
                  " SELECT CASE WHEN MAX(materialNO) >= 999 THEN 1 ELSE ISNULL(MAX(materialNO),0) + 1 END FROM m_materials WHERE ddate IS NULL ; ");

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>指定の条件のマスタを検索して返却する。</summary>
        /// <param name="cd">材質コード</param>
        /// <returns>マスタデータの行</returns>
        private DataRow SelectDB(object cd)
        {
            // Returns the first live row with the given code. If none matches, it returns a blank
            // row from the same table instead of null, so callers can still index its columns,
            // which then hold DBNull.
            DataTable dt = new DataTable();
            string s_cd = ICCommons.ObjectToString(cd);

            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(" SELECT * FROM m_materials WHERE ddate IS NULL AND materialCD = @materialCD;");
            cmd.AppendQuery(sbSQL.ToString());
            // The code travels as a parameter and is not concatenated into the SQL text.
            cmd.AddParameter("@materialCD", s_cd);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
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

            // dt.Load keeps the result's columns even when no rows come back, so NewRow still has
            // materialCD, materialNO and the other columns.
            if (dt.Rows.Count <= 0)
            {
                return dt.NewRow();
            }
            return dt.Rows[0];
        }

        /// <summary>データを新規登録する。</summary>
        /// <returns>成否フラグ</returns>
        private bool InsertDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            //SQL文
            cmd.AppendQuery(" INSERT INTO m_materials( ");
            // cdate and udate both take the server time from GETDATE(), so a new row starts with
            // equal creation and update stamps.
            cmd.AppendQuery("  materialCD,  materialNO,  materialname,  materialdiv,  cdate    , udate     )VALUES( ");
            cmd.AppendQuery(" @materialCD, @materialNO, @materialname, @materialdiv,  GETDATE(), GETDATE() );");

            // The code is fetched on its own connection just before the insert. materialNO comes
            // from whatever the number box holds, either the suggested value or the user's entry.
            string s_cd = SelectNewCD();
            //パラメタ
            cmd.AddParameter("@materialCD", s_cd);
            cmd.AddParameter("@materialNO", this.tbZaishitsuNo.Text);
            cmd.AddParameter("@materialname", this.z_name.Text);
            cmd.AddParameter("@materialdiv", this.divZaishitsu.Text);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            cmd.ExecuteNonQuery(tran);
                            tran.Commit();
                        }
                        catch (SqlException ex)
                        {
                            // A duplicate-key error becomes a false return, which Sinki reports as
                            // a duplicate code. Any other SQL error, and any other exception in
                            // the next catch, is rolled back and rethrown to the caller.
                            if (ICSqlClient.IsErrorDuplicateKey(ex))
                            {
                                tran.Rollback();
                                return false;
                            }
                            tran.Rollback();
                            throw;
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    con.Close();
                }
            }
            // True is reached only after the commit succeeds.
            return true;
        }

        /// <summary>データを更新する。</summary>
        /// <returns>成否フラグ</returns>
        private bool UpdateDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            //SQL文
            cmd.AppendQuery(" UPDATE m_materials SET ");
            cmd.AppendQuery("   materialNO       = @materialNO ");
            cmd.AppendQuery(" , materialname     = @materialname ");
            cmd.AppendQuery(" , materialdiv      = @materialdiv ");
            cmd.AppendQuery(" , udate            = GETDATE() ");
            // Rows marked deleted are left out, so a record deleted since it was loaded is not
            // updated.
            cmd.AppendQuery(" WHERE materialCD = @materialCD AND ddate IS NULL;");

            //パラメタ
            cmd.AddParameter("@materialCD", this.tbZaishitsuCD.Text);
            // All three values are read from the controls at the time of the save, not from the
            // row that FillData loaded.
            cmd.AddParameter("@materialNO", this.tbZaishitsuNo.Text);
            cmd.AddParameter("@materialname", this.z_name.Text);
            cmd.AddParameter("@materialdiv", this.divZaishitsu.Text);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            int cnt = cmd.ExecuteNonQuery(tran);
                            // No affected rows means the code no longer matches a live row. The
                            // update is rolled back and the error box is shown here, so Henko just
                            // stops on false without showing its own message.
                            if (0 >= cnt)
                            {
                                //更新失敗メッセージのみ表示し、処理を終了する。
                                tran.Rollback();
                                ICCommons.ShowUpdateErrorMessageBox();
                                return false;
                            }
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    con.Close();
                }
            }
            return true;
        }

        /// <summary>データを削除する。</summary>
        /// <returns>成否フラグ</returns>
        private bool DeleteDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sbSQL = new StringBuilder();
            // Deletion is logical: only ddate is set. SelectDB, UpdateDB and SelectNewNO all
            // filter on ddate IS NULL, so the row drops out of them, while SelectNewCD still
            // counts its code.
            sbSQL.Append(" UPDATE m_materials ");
            sbSQL.Append(" SET ddate = GETDATE() ");
            sbSQL.Append(" WHERE materialCD = @s_cd ; ");

            cmd.AppendQuery(sbSQL.ToString());
            cmd.AddParameter("@s_cd", this.tbZaishitsuCD.Text);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            int cnt = cmd.ExecuteNonQuery(tran);
                            // No affected rows means no row has this code. The delete is rolled
                            // back and the delete-error box is shown here, so Sakujo returns false
                            // without a further message.
                            if (0 >= cnt)
                            {
                                //削除失敗メッセージのみ表示し、処理を終了する。
                                tran.Rollback();
                                ICCommons.ShowDeleteErrorMessageBox();
                                return false;
                            }
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    con.Close();
                }
            }
            return true;
        }

        /// <summary>Componentの初期化後の処理を行います。</summary>
        public ZaishitsuMaster()
        {
            InitializeComponent();
        }

        /// <summary>ページの初期化後、生成後に処理を行います。</summary>
        /// <param name="obj">引数オブジェクト</param>
        /// <returns>ページクラスのインスタンス</returns>
        public override object Initialize(object obj = null)
        {
            // Puts the page into new-record state before base initialization. Sinki, Henko and
            // Sakujo call this again after a successful write to reset the page.
            ToSinkiModo();
            return base.Initialize(obj);
        }

        /// <summary>
        /// Runs when divZaishitsu's value changes and lets ICCommonQuery put the matching name into
        /// tbDansyuName.
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            //段種の名称を取得
            ICCommonQuery.SetDansyuName(this.divZaishitsu, this.tbDansyuName);
        }

        /// <summary>フォーカス取得時にテキストを全選択する</summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベント代名詞</param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // The type check avoids an invalid cast if the handler is attached to a control that
            // is not a TextBox.
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        /// <summary>フォーカス取得時にテキストを全選択する</summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベント代名詞</param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // _btnFlg makes this click do nothing while another handler of this page still holds
            // the flag. It is set only after IsFKeyDupe passes and is cleared in finally, even
            // when GoBack throws.
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe()) return;
                _btnFlg = true;
                this.NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header back button shares the footer button's handler, so both go through the
            // same guard.
            btnModoru_Click(sender, e);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Opens ICAppConfigs.HelpURL through the shell. The finally block restores the
                // arrow cursor even if the start fails.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe()) return;
                _btnFlg = true;
                this.NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        //検索モード
        private void btnZaishitsuKensaku_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                // Nothing changes when the dialog returns null or a row without a materialCD.
                // Otherwise the row is read again through SelectDB, so the page shows what is
                // currently in the database, not the dialog's copy.
                DataRow zdata = ZaishitsuKensaku.ShowDialog(string.Empty, string.Empty, true);
                if (null == zdata || DBNull.Value == zdata["materialCD"]) return;
                FillData(SelectDB(zdata["materialCD"]));
                // FillData has already filled tbZaishitsuCD, which makes IsHenkoMode true; this
                // call only updates the title, the delete button and the focus.
                ToHenkoMode();
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnZaishitsuSakujyo_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                Sakujo();
            }
            finally
            {
                // Unlike the back and clear handlers, this one does not clear _btnFlg at once; the
                // reset is queued on the dispatcher and runs after this handler returns.
                this.Dispatcher.BeginInvoke(
                    new Action(
                        delegate
                        {
                            _btnFlg = false;
                        }
                    )
                );
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                ToSinkiModo();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnZaishitsuTouroku_Click(object sender, RoutedEventArgs e)
        {
            // Taking focus first makes the text box being edited lose focus, so its lost-focus
            // handling runs before the values are read.
            btnZaishitsuTouroku.Focus();
            if (_btnFlg) return;
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                // Whether to insert or update depends only on whether tbZaishitsuCD holds a code
                // when the click is handled.
                if (IsSinkiMode())
                {
                    Sinki();
                }
                if (IsHenkoMode())
                {
                    Henko();
                }
            }
            finally
            {
                this.Dispatcher.BeginInvoke(
                  new Action(
                      delegate
                      {
                          _btnFlg = false;
                      }
                  )
              );
                this.Cursor = Cursors.Arrow;
            }
        }

        private bool IsSinkiMode()
        {
            // An empty code box means no existing row is loaded.
            return string.IsNullOrEmpty(this.tbZaishitsuCD.Text);
        }

        private bool IsHenkoMode()
        {
            return !IsSinkiMode();
        }

        private void ToSinkiModo()
        {
            // Clears the inputs and re-enables the content area, then asks the database for a
            // suggested number. Delete is disabled because no row is loaded.
            ICCommons.ClearRecur(inputArea);
            ICCommons.SetIsEnabledRecur(gdContrntsRegion, true);
            this.tbZaishitsuNo.ICSetValue(SelectNewNO());
            tbZaishitsuNo.Focus();
            this.btnSakujo.IsEnabled = false;
            this.lbPageTitleControl.Content = " 材 質 マ ス タ (新規登録) ";
        }

        private void ToHenkoMode()
        {
            // The focus change is queued so that it runs after the current handler, including the
            // closed search dialog, has finished.
            this.Dispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        tbZaishitsuNo.Focus();
                    }
                )
            );
            this.btnSakujo.IsEnabled = true;
            this.lbPageTitleControl.Content = " 材 質 マ ス タ (変更・削除) ";
        }

        private void ToInsatsu()
        {
            ICCommons.ClearRecur(inputArea);
            ICCommons.SetIsEnabledRecur(inputArea, false);
        }

        private void ToInput()
        {
            ICCommons.SetIsEnabledRecur(inputArea, true);
            // The number box stays disabled while the rest of inputArea is enabled, and focus
            // moves to the name.
            tbZaishitsuNo.IsEnabled = false;
            this.z_name.Focus();
        }

        private bool Validate()
        {
            // The control-level validators run first; the database is only queried if they all
            // pass.
            if (!ICValidators.ICValidatorBase.Validate(inputArea))
            {
                return false;
            }
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // A true result from IsExistNO_Materials blocks the save; it is given the code
                    // box along with the number box. The division code is then checked with
                    // IsValidDivCD. Both checks share one connection.
                    if (ICCommons.IsExistNO_Materials(con, tbZaishitsuNo, tbZaishitsuCD, "材質番号"))
                        return false;
                    //段種区分の存在チェック
                    if (!(ICCommons.IsValidDivCD(con, 6, divZaishitsu, "段種")))
                        return false;
                }
                finally
                {
                    con.Close();
                }
            }
            return true;
        }

        /// <summary>削除時の入力チェック</summary>
        /// <returns>チェック結果を返します</returns>
        private bool ValidateSakujo()
        {
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // Deletion checks only the number through IsValidNO_Materials; the input-field
                    // validators are not run.
                    if (!ICCommons.IsValidNO_Materials(con, tbZaishitsuNo, "材質番号"))
                        return false;
                }
                finally
                {
                    con.Close();
                }
            }
            return true;
        }

        /// <summary>新規登録処理</summary>
        /// <returns>処理の成功可否を返します</returns>
        private bool Sinki()
        {
            if (!Validate())
            {
                return false;
            }
            // The three flags choose between the add, change and delete confirmation. When the
            // user declines, the method returns false and nothing is written.
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(true, false, false))
            {
                return false;
            }
            if (!InsertDB())
            {
                // InsertDB returns false only on a duplicate key, so the duplicate-code message
                // always fits here.
                ICCommons.ShowDupeCodeMessageBox();
                return false;
            }

            // The page is reset before the completion message appears, so the dialog opens over an
            // empty new-record form.
            Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>変更処理</summary>
        /// <returns>処理の成功可否を返します</returns>
        private bool Henko()
        {
            if (!Validate())
            {
                return false;
            }
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, true, false))
            {
                return false;
            }
            // UpdateDB has already shown the update error, so this only stops.
            if (!UpdateDB())
            {
                return false;
            }

            Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>削除処理</summary>
        /// <returns>処理の成功可否を返します</returns>
        private bool Sakujo()
        {
            if (!ValidateSakujo())
            {
                return false;
            }
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, false, true))
            {
                return false;
            }
            // DeleteDB has already shown the delete error, so this only stops.
            if (!DeleteDB())
            {
                return false;
            }

            Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>該当の行を画面にセットする</summary>
        /// <param name="r">該当の行</param>
        private void FillData(DataRow r)
        {
            // Writing materialCD into tbZaishitsuCD is what switches IsSinkiMode to false. With
            // the blank row from SelectDB, every control receives DBNull.
            this.tbZaishitsuCD.ICSetValue(r["materialCD"]);
            this.tbZaishitsuNo.ICSetValue(r["materialNO"]);
            this.z_name.ICSetValue(r["materialname"]);
            this.divZaishitsu.ICSetValue(r["materialdiv"]);
        }

    }
}
