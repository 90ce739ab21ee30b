/*
 * Maintains rows of the m_supplier table from one WPF page. A blank form inserts a new supplier,
 * and a supplier picked through the search dialog is loaded for update or logical delete. The
 * page's mode is not kept in a field; it is read from whether the shiireCd box is empty, which
 * FillData fills from a loaded row. Button handlers guard against repeated clicks with the shared
 * _btnFlg flag and run the IsFKeyDupe check, then hand off to Sinki, Henko or Sakujo. Each of
 * these validates, asks for confirmation, writes through InsertDB, UpdateDB or DeleteDB inside a
 * transaction, and then resets the page through Initialize. Every database helper opens its own
 * connection and closes it in a finally block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Smart.RalvaLio;
using Smart.NorlaRo;
using Smart.RalvaLio.ICValidators;
using System.Windows.Threading;

namespace Smart.Pages.Master
{
    /// <summary>
    /// 仕入先マスタ
    /// </summary>
    public partial class ShiiresakiMaster : ICPage
    {

        // ============================================================
        // ShiiresakiMaster (private methods)
        // ============================================================

        /// <summary>
        /// 次回の仕入先CD取得:全ての仕入先の中で最大の取引先NO.
        /// </summary>
        private String SelectNewCD()
        {
            // The new code is one more than the highest supplierCD across all rows, logically
            // deleted ones included, so this query does not hand out a deleted code again. An
            // empty table gives ISNULL(NULL,0) + 1 = 1. For example, if codes 1 to 41 exist and 41
            // is deleted, the result is still 42.
            var sql = ICSqlClient.CreateBuilder(" SELECT ISNULL(MAX(supplierCD),0) + 1 FROM m_supplier ; ");
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // The scalar comes back as an object and is turned into a string, which
                    // InsertDB binds directly as the @supplierCD parameter.
                    return ICCommons.ObjectToString(sql.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 次回仕入先番号取得:全てのデータ対象から枝番取得後最大値取得
        /// </summary>
        private String SelectNewNO()
        {
            // Only undeleted rows count toward the next number. Once the highest number reaches
            // 999999 or more, the result wraps back to 1; otherwise it is the maximum plus one,
            // and 1 when no live rows exist. For example, a maximum of 123 gives 124, and a
            // maximum of 999999 gives 1. The value only pre-fills shiireNo, and Validate still
            // runs IsExistNO_Supplier on whatever number is finally entered.
            var sql = ICSqlClient.CreateBuilder("SELECT CASE WHEN MAX(supplierNO) >= 999999 THEN 1 ELSE ISNULL(MAX(supplierNO),0) + 1 END FROM m_supplier WHERE ddate IS NULL ; ");
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(sql.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Returns the undeleted supplier row with the given code. When none matches, it returns a
        /// fresh detached row built on the same loaded schema, so FillData can still index every
        /// column by name.
        /// </summary>
        private DataRow SelectDB(object shiireCd)
        {
            var dt = new DataTable();

            var sql = ICSqlClient.CreateBuilder(" SELECT * FROM m_supplier WHERE ddate IS NULL AND supplierCD = @supplierCD ; ");
            sql.AddParameter("@supplierCD", shiireCd);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // DataTable.Load reads the reader to the end and builds its columns from the
                    // result schema. It has to run before the finally closes the connection,
                    // because the reader needs that connection to be open.
                    dt.Load(sql.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }

            if (0 != dt.Rows.Count)
            {
                return dt.Rows[0];
            }

            return dt.NewRow();
        }

        /// <summary>
        /// Returns false only when the insert fails with a duplicate-key SqlException, which Sinki
        /// then reports as a duplicate code. Any other error is rolled back and rethrown to the
        /// click handler. The furidiv column is always written as null, and cdate and udate both
        /// take the server time.
        /// </summary>
        private Boolean InsertDB()
        {
            var sql = ICSqlClient.CreateBuilder();

            sql.AppendQuery(" INSERT INTO m_supplier( ");
            sql.AppendQuery("  supplierCD,  supplierNO,  suppliername,  suppliershortname,  post,  adr1,  adr2,  kanasuppliername,  tel,  FAX,  biko,  consumptiontaxdiv,  taxcalcdiv,  taxcalcrounddiv,  bukacd,  furidiv, cdate    , udate     ) VALUES ( ");
            sql.AppendQuery(" @supplierCD, @supplierNO, @suppliername, @suppliershortname, @post, @adr1, @adr2, @kanasuppliername, @tel, @FAX, @biko, @consumptiontaxdiv, @taxcalcdiv, @taxcalcrounddiv, @bukacd, null, GETDATE(), GETDATE() ) ; ");

            // The supplierCD comes from SelectNewCD on a separate connection rather than from the
            // screen, because shiireCd is empty in insert mode. A code clash at insert time
            // surfaces through the duplicate-key branch below.
            var codeShiiresakiCd = SelectNewCD();

            sql.AddParameter("@supplierCD", codeShiiresakiCd);
            sql.AddParameter("@supplierNO", shiireNo.Text);
            sql.AddParameter("@suppliername", shiireName.Text);
            sql.AddParameter("@suppliershortname", shiireRyakuName.Text);
            sql.AddParameter("@post", postalCd.Text);
            sql.AddParameter("@adr1", addr1.Text);
            sql.AddParameter("@adr2", addr2.Text);
            sql.AddParameter("@kanasuppliername", searchName.Text);
            sql.AddParameter("@tel", telNo.Text);
            sql.AddParameter("@FAX", faxNo.Text);
            sql.AddParameter("@biko", shiireBiko.Text);
            sql.AddParameter("@consumptiontaxdiv", divShohizei.Text);
            // The tax calculation value is derived from the two radio buttons by
            // ICContext.ZeigakuKeisanDiv, the same call Validate checks against the
            // ICCommonDivType.税額計算区分 codes. FillData maps a stored "1" back to rbZeigakuKomi and a
            // stored "2" to rbZeigakuNuki.
            sql.AddParameter("@taxcalcdiv", ICContext.ZeigakuKeisanDiv(rbZeigakuKomi, rbZeigakuNuki));
            sql.AddParameter("@taxcalcrounddiv", divShohizeiHasuShori.Text);
            sql.AddParameter("@bukacd", bukaCd.Text);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (var tran = con.BeginTransaction())
                    {
                        try
                        {
                            sql.ExecuteNonQuery(tran);
                            tran.Commit();
                        }
                        catch (SqlException ex)
                        {
                            // On a duplicate key the transaction is rolled back and the method
                            // returns false instead of throwing, so Sinki can show the
                            // duplicate-code message. The using block still disposes the
                            // transaction, and the finally still closes the connection.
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
            return true;
        }

        /// <summary>
        /// Updates the live row whose code is in shiireCd. supplierCD and cdate are left as they
        /// are, and udate is reset to the server time. A row that has been logically deleted in the
        /// meantime matches nothing, which leads to the zero-row branch.
        /// </summary>
        private Boolean UpdateDB()
        {
            var sql = ICSqlClient.CreateBuilder();

            sql.AppendQuery(" UPDATE m_supplier SET ");
            sql.AppendQuery("   supplierNO        = @supplierNO ");
            sql.AppendQuery(" , suppliername      = @suppliername ");
            sql.AppendQuery(" , suppliershortname = @suppliershortname ");
            sql.AppendQuery(" , post              = @post ");
            sql.AppendQuery(" , adr1              = @adr1 ");
            sql.AppendQuery(" , adr2              = @adr2 ");
            sql.AppendQuery(" , kanasuppliername  = @kanasuppliername ");
            sql.AppendQuery(" , tel               = @tel ");
            sql.AppendQuery(" , FAX               = @FAX ");
            sql.AppendQuery(" , biko              = @biko ");
            sql.AppendQuery(" , consumptiontaxdiv = @consumptiontaxdiv ");
            sql.AppendQuery(" , taxcalcdiv        = @taxcalcdiv ");
            sql.AppendQuery(" , taxcalcrounddiv   = @taxcalcrounddiv ");
            sql.AppendQuery(" , bukacd            = @bukacd ");
            sql.AppendQuery(" , udate             = GETDATE() ");
            sql.AppendQuery(" WHERE supplierCD = @supplierCD AND ddate IS NULL ; ");

            sql.AddParameter("@supplierCD", shiireCd.Text);
            sql.AddParameter("@supplierNO", shiireNo.Text);
            sql.AddParameter("@suppliername", shiireName.Text);
            sql.AddParameter("@suppliershortname", shiireRyakuName.Text);
            sql.AddParameter("@post", postalCd.Text);
            sql.AddParameter("@adr1", addr1.Text);
            sql.AddParameter("@adr2", addr2.Text);
            sql.AddParameter("@kanasuppliername", searchName.Text);
            sql.AddParameter("@tel", telNo.Text);
            sql.AddParameter("@FAX", faxNo.Text);
            sql.AddParameter("@biko", shiireBiko.Text);
            sql.AddParameter("@consumptiontaxdiv", divShohizei.Text);
            sql.AddParameter("@taxcalcdiv", ICContext.ZeigakuKeisanDiv(rbZeigakuKomi, rbZeigakuNuki));
            sql.AddParameter("@taxcalcrounddiv", divShohizeiHasuShori.Text);
            sql.AddParameter("@bukacd", bukaCd.Text);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (var tran = con.BeginTransaction())
                    {
                        try
                        {
                            // ExecuteNonQuery returns the number of rows affected; that count is
                            // the only signal of whether the keyed row still exists.
                            var ret = sql.ExecuteNonQuery(tran);
                            // Zero rows means the supplierCD on screen no longer matches an
                            // undeleted row, so nothing is committed and the update error message
                            // is shown here; the caller only returns.
                            if (0 >= ret)
                            {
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

        /// <summary>
        /// Deletes logically by stamping ddate, matching by supplierCD alone. Once stamped, the row
        /// is skipped by SelectDB, UpdateDB and SelectNewNO, which all filter on ddate IS NULL,
        /// while SelectNewCD still counts it. When zero rows match, nothing is committed, the
        /// delete error message is shown here, and false is returned.
        /// </summary>
        private Boolean DeleteDB()
        {
            var sql = ICSqlClient.CreateBuilder(" UPDATE m_supplier SET ddate=GETDATE() WHERE supplierCD = @supplierCD ; ");
            sql.AddParameter("@supplierCD", shiireCd.Text);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (var tran = con.BeginTransaction())
                    {
                        try
                        {
                            var ret = sql.ExecuteNonQuery(tran);
                            if (0 >= ret)
                            {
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

        public ShiiresakiMaster()
        {
            InitializeComponent();
        }

        // --------------------------------
        // 前画面へ戻る
        // --------------------------------
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            // ボタン連打対策
            if (_btnFlg)
                return;

            // The finally resets _btnFlg even when IsFKeyDupe returns early, so the flag cannot
            // stay set after this handler.
            try
            {
                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                // Goes back to the previous page in the navigation journal; btnModoru_Click does
                // the same steps.
                NavigationService.GoBack();

            }
            finally
            {
                // ボタン連打対策
                _btnFlg = false;
            }

        }

        /// <summary>
        /// Puts the form into insert mode before base initialization. Sinki, Henko and Sakujo call
        /// this after a successful write, so the page is blank and ready for the next entry.
        /// </summary>
        public override object Initialize(object obj = null)
        {

            ToSinkiModo();

            return base.Initialize(obj);

        }

        // ============================================================
        // ShiiresakiMaster (event handler)
        // ============================================================

        // --------------------------------
        // Validate
        // --------------------------------

        private void bukaCd_ICValueChanged(object sender, EventArgs e)
        {
            // Each code box refreshes its paired name box through ICCommonQuery.SetDivName
            // whenever its value changes. Here bukaCd is paired with bukaName under
            // ICCommonDivType.部門区分パターン1.
            ICCommonQuery.SetDivName(ICCommonDivType.部門区分パターン1,
                                     bukaCd, bukaName);
        }
        private void divShohizei_ICValueChanged(object sender, EventArgs e)
        {
            // divShohizei is paired with tbShohizei under the ICCommonDivType.消費税区分 type.
            ICCommonQuery.SetDivName(ICCommonDivType.消費税区分,
                                     divShohizei, tbShohizei);
        }
        private void divShohizeiHasuShori_ICValueChanged(object sender, EventArgs e)
        {
            // divShohizeiHasuShori is paired with tbShohizeiHasuShori under the
            // ICCommonDivType.税端数処理区分__税金_ type.
            ICCommonQuery.SetDivName(ICCommonDivType.税端数処理区分__税金_,
                                     divShohizeiHasuShori, tbShohizeiHasuShori);
        }
        /// <summary>
        /// Selects all text when a TextBox gains focus, so typing replaces the whole value. Senders
        /// that are not a TextBox are ignored.
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }
        /// <summary>
        /// Repeats the select-all when mouse capture changes, so a click into the box also leaves
        /// the text selected.
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
        }

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header button delegates to btnModoru_Click, so both buttons share the click
            // guard and the function-key check.
            btnModoru_Click(sender, e);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is shown while the help URL is launched through Process.Start.
                // The finally restores the arrow even if the launch throws.
                Cursor = Cursors.Wait;
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }

        }

        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {

            // ボタン連打対策
            if (_btnFlg)
                return;

            try
            {
                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                NavigationService.GoBack();
            }
            finally
            {
                // ボタン連打対策
                _btnFlg = false;
            }
        }
        private void rbSeikyuuHakkoShinai_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void rbSeikyuuHakkoSuru_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void rbRyoshuHakkoShinai_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void rbRyoshuHakkoSuru_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void rbZeigakuKomi_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void rbZeigakuNuki_Checked(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Opens the supplier search dialog. When a row with a supplierCD comes back, the supplier
        /// is reloaded from the database rather than taken from the dialog row, and the page then
        /// switches to update mode.
        /// </summary>
        private void btnShiireKensaku_Click(object sender, RoutedEventArgs e)
        {

            // ボタン連打対策
            if (_btnFlg)
                return;

            try
            {

                // 待機カーソル表示
                Cursor = Cursors.Wait;

                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                // 仕入先検索画面(ダイアログ)呼出し
                var dtrows = ShiiresakiKensaku.ShowDialog(string.Empty, true);
                // A cancelled dialog, or a row whose supplierCD is DBNull, leaves the form
                // untouched. Returning inside the try still runs the finally, which clears the
                // flag and the cursor.
                if ((null == dtrows) || (System.DBNull.Value == dtrows["supplierCD"]))
                    return;

                // データベースから仕入先を取得して、画面に設定
                FillData(SelectDB(dtrows["supplierCD"]));
                // ToHenkoMode must follow FillData, because the mode depends on shiireCd having
                // been filled.
                ToHenkoMode();

            }
            finally
            {
                // ボタン連打対策
                _btnFlg = false;

                // 待機カーソル非表示
                Cursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// Unlike the back and clear buttons, this handler releases _btnFlg through
        /// Dispatcher.BeginInvoke. The flag therefore stays true until the handler has returned and
        /// the dispatcher reaches the queued action, rather than being cleared inline.
        /// </summary>
        private void btnShiireSakujyo_Click(object sender, RoutedEventArgs e)
        {

            // ボタン連打対策
            if (_btnFlg)
                return;

            // Dispatcher(Before)
            var _beforeAction = new Action(() =>
            {
                // ボタン連打対策
                _btnFlg = false;
            });

            // The boolean returned by Sakujo is ignored here, because Sakujo and DeleteDB show
            // their own messages.
            try
            {

                // 待機カーソル表示
                Cursor = Cursors.Wait;

                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                // 削除処理
                Sakujo();

            }
            finally
            {

                // ボタン連打対策
                Dispatcher.BeginInvoke(_beforeAction);

                // 待機カーソル非表示
                Cursor = Cursors.Arrow;

            }

        }

        private void btnShiireTouroku_Click(object sender, RoutedEventArgs e)
        {

            // Focus moves to the button before anything else. The input control that had focus
            // therefore loses it before Validate reads the form.
            btnShiireTouroku.Focus();

            // ボタン連打対策
            if (_btnFlg)
                return;

            // Dispatcher(Before)
            var _beforeAction = new Action(() =>
            {
                // ボタン連打対策
                _btnFlg = false;
            });

            // Both mode checks run one after the other, but only one branch can act. After a
            // successful Sinki, Initialize empties the form, so IsHenkoMode is false. After a
            // failed Sinki, shiireCd is still empty. Either way Henko does not run.
            try
            {

                // 待機カーソル表示
                Cursor = Cursors.Wait;

                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                // 新規登録モードの場合
                if (IsSinkiMode())
                {
                    // 新規登録
                    Sinki();
                }

                // 変更モードの場合
                if (IsHenkoMode())
                {
                    // 変更
                    Henko();
                }

            }
            finally
            {

                // ボタン連打対策
                Dispatcher.BeginInvoke(_beforeAction);

                // 待機カーソル非表示
                Cursor = Cursors.Arrow;

            }

        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {

            // ボタン連打対策
            if (_btnFlg)
                return;

            // Returns to insert mode and discards a loaded supplier without saving it.
            try
            {
                // 機能キーコード重複チェック
                if (IsFKeyDupe())
                    return;

                // ボタン連打対策
                _btnFlg = true;

                ToSinkiModo();

            }
            finally
            {
                // ボタン連打対策
                _btnFlg = false;
            }

        }

        // ============================================================
        // ShiiresakiMaster (private methods)
        // ============================================================

        /// <summary>
        /// 新規登録モードか
        /// </summary>
        private Boolean IsSinkiMode()
        {
            // The mode is derived entirely from shiireCd: null or empty means insert mode.
            // FillData sets it from a loaded row, and ToSinkiModo clears inputArea.
            return string.IsNullOrEmpty(shiireCd.Text);
        }

        /// <summary>
        /// 変更モードか
        /// </summary>
        private Boolean IsHenkoMode()
        {
            // Update mode is defined as the exact complement of insert mode, so exactly one of the
            // two is true at any time.
            return !IsSinkiMode();
        }

        /// <summary>
        /// 新規登録
        /// </summary>
        private Boolean Sinki()
        {

            // The steps run in a fixed order: validate, confirm, insert, reset the page, then show
            // the completion message. Returning false at any step leaves the entered values on
            // screen for correction.
            if (!Validate())
            {
                // 検証エラー
                return false;
            }

            // The three flags select the wording of the confirmation dialog. Each of Sinki, Henko
            // and Sakujo sets only the flag matching its own operation.
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(true, false, false))
            {
                // 確認ダイアログ Yes以外
                return false;
            }

            // InsertDB returns false only on a duplicate key, so this message covers just that
            // case. Other database failures are rolled back and propagate out of the click
            // handler.
            if (!InsertDB())
            {
                // 入力データのユニークインデックス（主キー含む）にすでに存在するデータがあった場合
                ICCommons.ShowDupeCodeMessageBox();
                return false;
            }

            // 画面初期化
            Initialize(null);

            ICCommons.ShowCompleteMessageBox();

            return true;

        }

        /// <summary>
        /// 変更
        /// </summary>
        private Boolean Henko()
        {

            if (!Validate())
            {
                // 検証エラー
                return false;
            }

            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, true, false))
            {
                // 確認ダイアログ Yes以外
                return false;
            }

            // UpdateDB has already shown the update error message on its zero-row path, so only
            // the return is needed here.
            if (!UpdateDB())
            {
                // エラーメッセージは更新処理関数で判定
                return false;
            }

            // 画面初期化
            Initialize(null);

            ICCommons.ShowCompleteMessageBox();

            return true;

        }

        /// <summary>
        /// 削除
        /// </summary>
        private Boolean Sakujo()
        {

            // Deletion checks only the supplier number through IsValidNO_Supplier, not the whole
            // form that Validate covers.
            if (!ValidateSakujo())
            {
                // 検証エラー
                return false;
            }

            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, false, true))
            {
                // 削除確認
                return false;
            }

            // DeleteDB has already shown the delete error message on its zero-row path.
            if (!DeleteDB())
            {
                // エラーメッセージは更新処理関数で判定
                return false;
            }

            // 画面初期化
            Initialize(null);

            ICCommons.ShowCompleteMessageBox();

            return true;

        }

        /// <summary>
        /// 登録モードに変更
        /// </summary>
        private void ToSinkiModo()
        {

            // Clearing comes first so that the next supplier number set afterwards through
            // SelectNewNO is not wiped out. The content region is then re-enabled and
            // rbZeigakuNuki is checked as the default. Focus goes to shiireNo, the delete button
            // is disabled because no stored row is loaded, and the title is switched.
            ICCommons.ClearRecur(inputArea);

            // 編集を可能にする
            ICCommons.SetIsEnabledRecur(gdContrntsRegion, true);

            // 新規登録なので、次回の仕入先NOをセットする。
            shiireNo.ICSetValue(SelectNewNO());

            // 外税にチェック
            rbZeigakuNuki.IsChecked = true;

            // フォーカスを仕入先№へ
            shiireNo.Focus();

            // 削除ボタンを使用不可にする
            btnSakujo.IsEnabled = false;

            // ﾍｯﾀﾞのタイトル変更
            this.lbPageTitleControl.Content = " 仕 入 先 マ ス タ (新規登録) ";

        }

        /// <summary>
        /// 変更モードに変更
        /// </summary>
        private void ToHenkoMode()
        {

            // Focus is deferred through the dispatcher, so it runs after the current handler has
            // returned. ToSinkiModo, by contrast, focuses shiireNo directly.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // フォーカスを仕入先№へ
                shiireNo.Focus();

            }));

            // 削除ボタンを使用可能にする
            btnSakujo.IsEnabled = true;

            // ﾍｯﾀﾞのタイトル変更
            this.lbPageTitleControl.Content = " 仕 入 先 マ ス タ (変更・削除) ";

        }

        /// <summary>
        /// 新規登録/変更チェック
        /// </summary>
        private Boolean Validate()
        {

            // 入力チェック
            if (!ICValidatorBase.Validate(inputArea))
            {
                // The control-level input check runs first, without a database connection. The
                // database lookups below are reached only when it passes.
                return false;
            }

            // コネクションオープン
            using (var con = ICSqlClient.CreateConnection())
            {
                // The number check makes the same call in either mode. shiireCd is passed along
                // with shiireNo, and it is empty in insert mode and holds the loaded code in
                // update mode.
                con.Open();
                try
                {
                    // 仕入先番号の存在チェック
                    if (IsSinkiMode())
                    {
                        // 新規
                        if (ICCommons.IsExistNO_Supplier(con, shiireNo, shiireCd, "仕入先番号"))
                        {
                            return false;
                        }
                    }
                    else if (IsHenkoMode())
                    {
                        // 変更
                        if (ICCommons.IsExistNO_Supplier(con, shiireNo, shiireCd, "仕入先番号"))
                        {
                            return false;
                        }
                    }

                    // 部門CDの存在チェック
                    if (!ICCommons.IsValidDivCD(con, ICCommonDivType.部門区分パターン1, bukaCd, "商品"))
                    {
                        // Each check returns on its first failure, so later checks are skipped.
                        // The finally still closes the connection on every return.
                        return false;
                    }

                    // 消費税区分
                    if (!ICCommons.IsValidDivCD(con, ICCommonDivType.消費税区分, divShohizei, "消費税区分"))
                    {
                        return false;
                    }

                    // 計算方法
                    if (!ICCommons.IsValidDivCD(con, ICCommonDivType.税額計算区分, ICContext.ZeigakuKeisanDiv(rbZeigakuKomi, rbZeigakuNuki),
                        new List<ICRadioButton>() { rbZeigakuKomi, rbZeigakuNuki }, "計算方法"))
                    {
                        // The tax calculation check is given the value computed from the radio
                        // buttons plus the list of those buttons, rather than a text box as the
                        // other checks are.
                        return false;
                    }

                    // 税端数処理区分
                    if (!ICCommons.IsValidDivCD(con, ICCommonDivType.税端数処理区分__税金_, divShohizeiHasuShori, "税端数処理区分"))
                    {
                        return false;
                    }

                    // ｶﾅ検索名
                    if (!ICCommons.IsValidateKana(searchName, "ｶﾅ名"))
                    {
                        // The kana check applies to searchName, which InsertDB and UpdateDB store
                        // as kanasuppliername.
                        return false;
                    }

                }
                finally
                {
                    con.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 削除チェック
        /// </summary>
        private Boolean ValidateSakujo()
        {

            // コネクションオープン
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // 仕入先番号の存在チェック
                    if (!ICCommons.IsValidNO_Supplier(con, shiireNo, "仕入先番号"))
                    {
                        // A failed number check returns false through the finally, so the
                        // connection is closed before Sakujo stops.
                        return false;
                    }
                }
                finally
                {
                    con.Close();
                }

            }

            return true;

        }

        /// <summary>
        /// Copies every stored column into its control, including the cdate and udate stamps shown
        /// in createStamp and updateStamp. Filling shiireCd is what puts the page into update mode.
        /// </summary>
        private void FillData(DataRow r)
        {
            shiireCd.ICSetValue(r["supplierCD"]);
            shiireNo.ICSetValue(r["supplierNO"]);
            shiireName.ICSetValue(r["suppliername"]);
            shiireRyakuName.ICSetValue(r["suppliershortname"]);
            postalCd.ICSetValue(r["post"]);
            addr1.ICSetValue(r["adr1"]);
            addr2.ICSetValue(r["adr2"]);
            searchName.ICSetValue(r["kanasuppliername"]);
            telNo.ICSetValue(r["tel"]);
            faxNo.ICSetValue(r["FAX"]);
            shiireBiko.ICSetValue(r["biko"]);
            divShohizei.ICSetValue(r["consumptiontaxdiv"]);
            // taxcalcdiv is compared as a string, so "1" checks rbZeigakuKomi and "2" checks
            // rbZeigakuNuki. Any other value, including DBNull (whose ToString is empty), leaves
            // both buttons unchecked.
            var r_taxcalcdiv = r["taxcalcdiv"].ToString();
            rbZeigakuKomi.IsChecked = "1".Equals(r_taxcalcdiv);
            rbZeigakuNuki.IsChecked = "2".Equals(r_taxcalcdiv);
            divShohizeiHasuShori.ICSetValue(r["taxcalcrounddiv"]);
            bukaCd.ICSetValue(r["bukacd"]);
            createStamp.ICSetValue(r["cdate"]);
            updateStamp.ICSetValue(r["udate"]);
        }

    }

}
