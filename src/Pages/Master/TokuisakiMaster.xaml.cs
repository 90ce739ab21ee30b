/*
 * Drives a WPF page that maintains rows of the m_client table, creating, editing and soft-deleting
 * one client record at a time through the ICSqlClient helpers. The page has two modes, decided
 * only by whether the hidden tokuiCd box is empty: empty means new entry (Sinki), and filled means
 * change or delete (Henko, Sakujo). btnTokuiKensaku loads a row by key with SelectDB and FillData
 * and switches to change mode, while Initialize and btnClear call ToSinkiModo to return to new
 * entry. Each save or delete runs validation, then a confirmation box, then one database write in
 * its own transaction, then Initialize. Most button handlers share the _btnFlg flag, so a click is
 * ignored while another handler is still running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Diagnostics;

namespace Smart.Pages.Master
{
    public partial class TokuisakiMaster : ICPage
    {
        /// <summary>
        /// Cap on undeleted clients checked by Sinki, kept as text and parsed there with
        /// int.TryParse; once 10 undeleted rows exist, adding another is refused.
        /// </summary>
        private const string MAX_CLIENT_COUNT = "10";

        /// <summary>
        /// Returns the next internal key as text: the highest clientCD over every row, deleted ones
        /// included, plus one. With a largest key of 17 it returns 18, and on an empty table ISNULL
        /// gives 0 + 1 = 1. It opens its own connection, so InsertDB calls it before its
        /// transaction starts.
        /// </summary>
        private string SelectNewCD()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" SELECT ISNULL(MAX(clientCD),0) + 1 FROM m_client ; ");
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(con));
                }
                finally { con.Close(); }
            }
        }
        /// <summary>
        /// Proposes the next visible client number from undeleted rows only. With a largest number
        /// of 41 it returns 42, and once the largest reaches 999999 it wraps to 1. With no
        /// undeleted rows MAX is NULL, the comparison is not true, and ISNULL yields 0 + 1 = 1.
        /// ToSinkiModo puts the result into tokuiNo, and Validate later checks it for duplicates.
        /// </summary>
        private string SelectNewNO()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" SELECT CASE WHEN MAX(clientNO) >= 999999 THEN 1 ELSE ISNULL(MAX(clientNO),0) + 1 END FROM m_client WHERE ddate IS NULL ; ");
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(con));
                }
                finally { con.Close(); }
            }
        }
        /// <summary>
        /// Loads one undeleted client by key, self-joining m_client so the row also carries the
        /// billing client's number as seikyusakiNO. That column is DBNull when claimclientCD
        /// matches no row, because the join is a left outer join.
        /// </summary>
        private DataRow SelectDB(object cd)
        {
            DataTable dt = new DataTable();
            string clientCD = ICCommons.ObjectToString(cd);
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" SELECT tokuisaki.*, seikyusaki.clientNO AS seikyusakiNO FROM m_client tokuisaki LEFT OUTER JOIN m_client seikyusaki ON tokuisaki.claimclientCD = seikyusaki.clientCD WHERE tokuisaki.ddate IS NULL AND tokuisaki.clientCD = @clientCD ; ");
            cmd.AddParameter("@clientCD", clientCD);
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    dt.Load(cmd.ExecuteReader(con));
                }
                finally { con.Close(); }
            }
            // When no row matches, a new row of the loaded table is returned instead of null, so
            // FillData can still index its columns; every field of that row holds DBNull.
            if (dt.Rows.Count <= 0) return dt.NewRow();
            return dt.Rows[0];
        }
        /// <summary>
        /// Inserts the form as a new row with a freshly computed clientCD and GETDATE() for both
        /// stamps. Returns false only when SQL Server reports a duplicate key, which Sinki turns
        /// into a duplicate-code message; any other failure rolls back and rethrows.
        /// </summary>
        private Boolean InsertDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            cmd.AppendQuery(" INSERT INTO m_client( ");
            cmd.AppendQuery("  clientCD,  clientNO,   clientname,  clientshortname,  post,  adr1,  adr2,  kanaclientname,  tel,  FAX,  claimclientCD,  cutoffdate1,  cutoffdate2,  cutoffdate3,  collectdate1,  collectdate2,  collectdate3,  claimprintdiv,  collectdiv,  collectsightdiv,  recieptdiv,  consumptiontaxdiv,  taxcalcdiv,  taxcalcrounddiv,  saleinputbiko, cdate    , udate     ) VALUES ( ");
            cmd.AppendQuery(" @clientCD, @clientNO,  @clientname, @clientshortname, @post, @adr1, @adr2, @kanaclientname, @tel, @FAX, @claimclientCD, @cutoffdate1, @cutoffdate2, @cutoffdate3, @collectdate1, @collectdate2, @collectdate3, @claimprintdiv, @collectdiv, @collectsightdiv, @recieptdiv, @consumptiontaxdiv, @taxcalcdiv, @taxcalcrounddiv, @saleinputbiko, GETDATE(), GETDATE() ) ; ");

            // The key comes from a separate query on its own connection before the insert runs; if
            // another insert takes the same value in between, the duplicate-key branch below
            // reports it as false.
            string clientCD = SelectNewCD();
            cmd.AddParameter("@clientCD", clientCD);
            cmd.AddParameter("@clientNO", tokuiNo.Text);
            cmd.AddParameter("@clientname", tokuiName.Text);
            cmd.AddParameter("@clientshortname", tokuiRyakuName.Text);
            cmd.AddParameter("@post", postalCd.Text);
            cmd.AddParameter("@adr1", addr1.Text);
            cmd.AddParameter("@adr2", addr2.Text);
            cmd.AddParameter("@kanaclientname", searchName.Text);
            cmd.AddParameter("@tel", telNo.Text);
            cmd.AddParameter("@FAX", faxNo.Text);
            cmd.AddParameter("@saleinputbiko", saleInputBiko.Text);
            // A client whose billing number equals its own number bills itself, so the new key is
            // used directly. The row does not exist yet, so a lookup by number through
            // ICCommonQuery.GetClientCD could not find it.
            if (string.Equals(tokuiNo.Text, seikyuuNo.Text))
            {
                cmd.AddParameter("@claimclientCD", clientCD);
            }
            else
            {
                cmd.AddParameter("@claimclientCD", ICCommonQuery.GetClientCD(seikyuuNo));
            }
            cmd.AddParameter("@cutoffdate1", shimeDate1.Text);
            cmd.AddParameter("@cutoffdate2", shimeDate2.Text);
            cmd.AddParameter("@cutoffdate3", shimeDate3.Text);
            cmd.AddParameter("@collectdate1", shuukinDate1.Text);
            cmd.AddParameter("@collectdate2", shuukinDate2.Text);
            cmd.AddParameter("@collectdate3", shuukinDate3.Text);
            // The three radio-pair columns are derived by ICContext helpers from which button is
            // checked, while the other division columns are taken straight from their text boxes.
            cmd.AddParameter("@claimprintdiv", ICContext.SeikyuuHakkoDiv(this.rbSeikyuuHakkoShinai, this.rbSeikyuuHakkoSuru));
            cmd.AddParameter("@collectdiv", divKaishu.Text);
            cmd.AddParameter("@collectsightdiv", divKaishuSite.Text);
            cmd.AddParameter("@recieptdiv", ICContext.RyoshuHakkoDiv(this.rbRyoshuHakkoShinai, this.rbRyoshuHakkoSuru));
            cmd.AddParameter("@consumptiontaxdiv", divShohizei.Text);
            cmd.AddParameter("@taxcalcdiv", ICContext.ZeigakuKeisanDiv(this.rbZeigakuKomi, this.rbZeigakuNuki));
            cmd.AddParameter("@taxcalcrounddiv", divShohizeiHasuShori.Text);
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // Every exit from the inner try either commits or rolls back before the false
                    // result or the exception leaves the block.
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            cmd.ExecuteNonQuery(tran);
                            tran.Commit();
                        }
                        catch (SqlException sqlEx)
                        {
                            // Only the duplicate-key case is caught and mapped to false; the
                            // caller then keeps the form as typed so the user can retry.
                            if (ICSqlClient.IsErrorDuplicateKey(sqlEx))
                            {
                                tran.Rollback();
                                return false;
                            }
                            tran.Rollback();
                            throw;
                        }
                        catch (Exception) { tran.Rollback(); throw; }
                    }
                }
                finally { con.Close(); }
            }
            return true;
        }
        /// <summary>
        /// Rewrites every editable column of the undeleted row whose key is in tokuiCd, refreshing
        /// udate but leaving cdate alone. Returns false after showing the update error when no row
        /// changed; exceptions roll back and are rethrown.
        /// </summary>
        private bool UpdateDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            cmd.AppendQuery(" UPDATE m_client SET ");
            cmd.AppendQuery("   clientNO   = @clientNO ");
            cmd.AppendQuery(" , clientname = @clientname ");
            cmd.AppendQuery(" , clientshortname = @clientshortname ");
            cmd.AppendQuery(" , post       = @post ");
            cmd.AppendQuery(" , adr1       = @adr1 ");
            cmd.AppendQuery(" , adr2       = @adr2 ");
            cmd.AppendQuery(" , kanaclientname = @kanaclientname ");
            cmd.AppendQuery(" , tel        = @tel ");
            cmd.AppendQuery(" , FAX        = @FAX ");
            cmd.AppendQuery(" , saleinputbiko = @saleinputbiko ");
            cmd.AppendQuery(" , claimclientCD = @claimclientCD ");
            cmd.AppendQuery(" , cutoffdate1  = @cutoffdate1 ");
            cmd.AppendQuery(" , cutoffdate2  = @cutoffdate2 ");
            cmd.AppendQuery(" , cutoffdate3  = @cutoffdate3 ");
            cmd.AppendQuery(" , collectdate1 = @collectdate1 ");
            cmd.AppendQuery(" , collectdate2 = @collectdate2 ");
            cmd.AppendQuery(" , collectdate3 = @collectdate3");
            cmd.AppendQuery(" , claimprintdiv   = @claimprintdiv ");
            cmd.AppendQuery(" , collectdiv      = @collectdiv ");
            cmd.AppendQuery(" , collectsightdiv = @collectsightdiv ");
            cmd.AppendQuery(" , recieptdiv      = @recieptdiv ");
            cmd.AppendQuery(" , consumptiontaxdiv = @consumptiontaxdiv ");
            cmd.AppendQuery(" , taxcalcdiv        = @taxcalcdiv ");
            cmd.AppendQuery(" , taxcalcrounddiv   = @taxcalcrounddiv ");
            cmd.AppendQuery(" , udate = GETDATE() ");
            cmd.AppendQuery(" WHERE clientCD = @clientCD AND ddate IS NULL ; ");
            // The key comes from the hidden tokuiCd box filled by FillData, while the visible
            // number may itself be changed by this update.
            cmd.AddParameter("@clientCD", tokuiCd.Text);
            cmd.AddParameter("@clientNO", tokuiNo.Text);
            cmd.AddParameter("@clientname", tokuiName.Text);
            cmd.AddParameter("@clientshortname", tokuiRyakuName.Text);
            cmd.AddParameter("@post", postalCd.Text);
            cmd.AddParameter("@adr1", addr1.Text);
            cmd.AddParameter("@adr2", addr2.Text);
            cmd.AddParameter("@kanaclientname", searchName.Text);
            cmd.AddParameter("@tel", telNo.Text);
            cmd.AddParameter("@FAX", faxNo.Text);
            cmd.AddParameter("@saleinputbiko", saleInputBiko.Text);
            // As in the insert, a self-billing customer points at its own key: its row still holds
            // the old number until this update, so a changed number could not be looked up.
            cmd.AddParameter("@claimclientCD", string.Equals(tokuiNo.Text, seikyuuNo.Text) ? tokuiCd.Text : ICCommonQuery.GetClientCD(seikyuuNo));
            cmd.AddParameter("@cutoffdate1", shimeDate1.Text);
            cmd.AddParameter("@cutoffdate2", shimeDate2.Text);
            cmd.AddParameter("@cutoffdate3", shimeDate3.Text);
            cmd.AddParameter("@collectdate1", shuukinDate1.Text);
            cmd.AddParameter("@collectdate2", shuukinDate2.Text);
            cmd.AddParameter("@collectdate3", shuukinDate3.Text);
            cmd.AddParameter("@claimprintdiv", ICContext.SeikyuuHakkoDiv(this.rbSeikyuuHakkoShinai, this.rbSeikyuuHakkoSuru));
            cmd.AddParameter("@collectdiv", divKaishu.Text);
            cmd.AddParameter("@collectsightdiv", divKaishuSite.Text);
            cmd.AddParameter("@recieptdiv", ICContext.RyoshuHakkoDiv(this.rbRyoshuHakkoShinai, this.rbRyoshuHakkoSuru));
            cmd.AddParameter("@consumptiontaxdiv", divShohizei.Text);
            cmd.AddParameter("@taxcalcdiv", ICContext.ZeigakuKeisanDiv(this.rbZeigakuKomi, this.rbZeigakuNuki));
            cmd.AddParameter("@taxcalcrounddiv", divShohizeiHasuShori.Text);
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            Int32 cnt = cmd.ExecuteNonQuery(tran);
                            // Zero rows means the key in the hidden field no longer matches any
                            // undeleted row, so the error is shown and nothing is committed.
                            if (0 >= cnt)
                            {
                                tran.Rollback();
                                ICCommons.ShowUpdateErrorMessageBox();
                                return false;
                            }
                            tran.Commit();
                        }
                        catch (Exception) { tran.Rollback(); throw; }
                    }
                }
                finally { con.Close(); }
            }
            return true;
        }
        /// <summary>
        /// Deletes logically by stamping ddate, so the row stays in m_client but SelectDB,
        /// SelectNewNO, CountClient and UpdateDB all skip it. SelectNewCD still takes it into its
        /// MAX, so its key is not handed out again. A zero row count rolls back and shows the
        /// delete error instead of committing.
        /// </summary>
        private bool DeleteDB()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" UPDATE m_client SET ddate=GETDATE() WHERE clientCD = @clientCD ; ");
            cmd.AddParameter("@clientCD", tokuiCd.Text);
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            Int32 cnt = cmd.ExecuteNonQuery(tran);
                            if (0 >= cnt)
                            {
                                tran.Rollback();
                                ICCommons.ShowDeleteErrorMessageBox();
                                return false;
                            }
                            tran.Commit();
                        }
                        catch (Exception) { tran.Rollback(); throw; }
                    }
                }
                finally { con.Close(); }
            }
            return true;
        }

        /// <summary>
        /// Reads the billing and tax terms of the client whose number is in seikyuuNo, first
        /// turning that number into a key with ICCommonQuery.GetClientCD. The result may have no
        /// rows, which the caller checks; the column list matches the fields copied in
        /// seikyuuCd_ICValueChanged.
        /// </summary>
        public DataTable GetSeikyuData()
        {
            DataTable dtRtn;
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sql = new StringBuilder();

            sql.Append(@"
SELECT 
	cutoffdate1 --締日(１)
	,cutoffdate2 --締日(２)
    ,cutoffdate3 --締日(３)
    ,collectdate1 --集金日(１)
    ,collectdate2 --集金日(２)
    ,collectdate3 --集金日(３)
	,claimprintdiv --請求書出力
	
	,collectdiv --回収方法
	,collectsightdiv --回収月
	,recieptdiv --領収区分
	
	,consumptiontaxdiv --消費税区分
	,taxcalcrounddiv --税額計算区分
	,taxcalcdiv --消費税端数処理区分
FROM 
	m_client 
WHERE 
	clientCD = @clientCD
");

            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@clientCD", ICCommonQuery.GetClientCD(this.seikyuuNo));
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    dtRtn = new DataTable();
                    dtRtn.Load(cmd.ExecuteReader(con));
                }
                finally { con.Close(); }
            }

            return dtRtn;
        }

        /// <summary>
        /// Counts undeleted clients and returns the count as text, which Sinki parses and compares
        /// with MAX_CLIENT_COUNT.
        /// </summary>
        private string CountClient()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" SELECT COUNT(*) as count_client FROM m_client WHERE ddate is null; ");
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(con));
                }
                finally { con.Close(); }
            }
        }

        public TokuisakiMaster()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Resets the page to new-entry mode before the base initialization runs; Sinki, Henko and
        /// Sakujo call it after a successful write to clear the form.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            this.ToSinkiModo();
            return base.Initialize(obj);
        }
        /// <summary>
        /// Defaults the billing number to the client's own number only while the billing box is
        /// still empty, so a number chosen by hand is not overwritten.
        /// </summary>
        private void tokuiCd_ICValueChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.seikyuuNo.Text))
                this.seikyuuNo.ICSetValue(this.tokuiNo.Text);
        }
        /// <summary>
        /// Copies the billing client's closing and collection days, radio choices and division
        /// codes into this form whenever the billing number changes. The day fields are cleared
        /// first, so an unknown billing number leaves them blank instead of keeping the previous
        /// client's values. Here any claimprintdiv or recieptdiv other than "0" checks the issue
        /// button, and any taxcalcdiv other than "1" checks rbZeigakuNuki. FillData differs: it
        /// checks a button only on an exact code.
        /// </summary>
        private void seikyuuCd_ICValueChanged(object sender, EventArgs e)
        {
            //請求先番号から名称取得
            ICCommonQuery.SetClientRName(this.seikyuuNo, this.tbSeikyuuName);

            //請求先取得
            this.shimeDate1.ICSetValue(string.Empty);
            this.shimeDate2.ICSetValue(string.Empty);
            this.shimeDate3.ICSetValue(string.Empty);
            this.shuukinDate1.ICSetValue(string.Empty);
            this.shuukinDate2.ICSetValue(string.Empty);
            this.shuukinDate3.ICSetValue(string.Empty);

            DataTable dtSeikyuu = this.GetSeikyuData();
            if (dtSeikyuu.Rows.Count > 0)
            {
                //締日、集金日
                this.shimeDate1.ICSetValue(dtSeikyuu.Rows[0]["cutoffdate1"]);
                this.shimeDate2.ICSetValue(dtSeikyuu.Rows[0]["cutoffdate2"]);
                this.shimeDate3.ICSetValue(dtSeikyuu.Rows[0]["cutoffdate3"]);
                this.shuukinDate1.ICSetValue(dtSeikyuu.Rows[0]["collectdate1"]);
                this.shuukinDate2.ICSetValue(dtSeikyuu.Rows[0]["collectdate2"]);
                this.shuukinDate3.ICSetValue(dtSeikyuu.Rows[0]["collectdate3"]);

                //請求書出力有無
                if (dtSeikyuu.Rows[0]["claimprintdiv"].ToString().Equals("0"))
                    this.rbSeikyuuHakkoShinai.IsChecked = true;
                else
                    this.rbSeikyuuHakkoSuru.IsChecked = true;

                //回収方法、回収月
                this.divKaishu.ICSetValue(dtSeikyuu.Rows[0]["collectdiv"]);
                this.divKaishuSite.ICSetValue(dtSeikyuu.Rows[0]["collectsightdiv"]);

                //領収有無
                if (dtSeikyuu.Rows[0]["recieptdiv"].ToString().Equals("0"))
                    this.rbRyoshuHakkoShinai.IsChecked = true;
                else
                    this.rbRyoshuHakkoSuru.IsChecked = true;

                //消費税区分、端数処理区分
                this.divShohizei.ICSetValue(dtSeikyuu.Rows[0]["consumptiontaxdiv"]);
                this.divShohizeiHasuShori.ICSetValue(dtSeikyuu.Rows[0]["taxcalcrounddiv"]);


                //計算区分
                if (dtSeikyuu.Rows[0]["taxcalcdiv"].ToString().Equals("1"))
                    this.rbZeigakuKomi.IsChecked = true;
                else
                    this.rbZeigakuNuki.IsChecked = true;
            }
        }
        /// <summary>
        /// Each division box refreshes its name label through ICCommonQuery.SetDivName, keyed by
        /// its const_DivID group, whenever its code changes.
        /// </summary>
        private void divKaishu_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDivName((int)const_DivID.DIV_KAISHU, this.divKaishu, this.tbKaishuName);
        }
        private void divKaishuSite_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDivName((int)const_DivID.DIV_KAISHU_SITE, this.divKaishuSite, this.tbKaishuSiteName);
        }
        private void divShohizei_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDivName((int)const_DivID.DIV_SHOHIZEI, this.divShohizei, this.tbShohizei);
        }
        private void divShohizeiHasuShori_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDivName((int)const_DivID.DIV_SHOHIZEI_HASU_SHORI, this.divShohizeiHasuShori, this.tbShohizeiHasuShori);
        }
        /// <summary>
        /// Selecting all text on focus and on mouse capture lets typing replace the old value
        /// instead of appending to it.
        /// </summary>
        private void tokuiCd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox) ((TextBox)sender).SelectAll();
        }
        private void tokuiCd_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox) ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// The header back button reuses btnModoru_Click, so it goes through the same _btnFlg and
        /// IsFKeyDupe guards.
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// Opens the configured help URL with Process.Start; the wait cursor is restored in finally
        /// even if starting it throws.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;

                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }
        #region ボタン
        /// <summary>
        /// _btnFlg makes this handler return at once while another handler is still running.
        /// IsFKeyDupe is checked before the flag is set, and finally clears the flag immediately.
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;

                NavigationService.GoBack();
            }
            finally { _btnFlg = false; }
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
        /// Opens the client search dialog; when a row with a key comes back, it reloads that client
        /// by key and switches to change mode. A cancelled dialog or a row without clientCD leaves
        /// the form as it is.
        /// </summary>
        private void btnTokuiKensaku_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                Cursor = Cursors.Wait;
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;

                DataRow dr = TokuisakiKensaku.ShowDialog(true);
                if (dr == null) return;
                if (DBNull.Value == dr["clientCD"]) return;
                // The row is read again through SelectDB instead of being used as returned, so the
                // form gets every column plus seikyusakiNO from the join.
                this.FillData(this.SelectDB(dr["clientCD"]));
                this.ToHenkoMode();
            }
            finally
            {
                _btnFlg = false;
                Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Runs the delete flow. Unlike the back and clear buttons, the flag is released through
        /// Dispatcher.BeginInvoke, so it stays set until the dispatcher runs that queued delegate
        /// after this handler returns.
        /// </summary>
        private void btnSakujo_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                Cursor = Cursors.Wait;
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;
                this.Sakujo();
            }
            finally
            {
                this.Dispatcher.BeginInvoke((Action)(() => { _btnFlg = false; }));
                Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Saves the form: an empty tokuiCd means an insert through Sinki, otherwise an update
        /// through Henko. The two tests are separate ifs, so the mode is read again after Sinki
        /// returns, and Henko runs only if tokuiCd is non-empty at that moment.
        /// </summary>
        private void btnTokuiTouroku_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the button first, so the field being edited loses focus before values
            // are validated and read.
            this.btnTokuiTouroku.Focus();
            if (_btnFlg) return;
            try
            {
                Cursor = Cursors.Wait;
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;

                //登録
                if (IsSinkiMode()) this.Sinki();
                //変更
                if (IsHenkoMode()) this.Henko();
            }
            finally
            {
                this.Dispatcher.BeginInvoke((Action)(() => { _btnFlg = false; }));
                Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Discards the current input and returns to new-entry mode with a freshly proposed number.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;
                this.ToSinkiModo();
            }
            finally { _btnFlg = false; }
        }
        /// <summary>
        /// Opens the billing-client search for the seikyuuNo box; the flag release is deferred
        /// through the dispatcher, as in the save and delete handlers.
        /// </summary>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;
            try
            {
                if (this.IsFKeyDupe()) return;
                _btnFlg = true;
                ICCommons.ShowDialogSeikyusakiKensaku(this.seikyuuNo);
            }
            finally { this.Dispatcher.BeginInvoke((Action)(() => { _btnFlg = false; })); }
        }
        /// <summary>
        /// Opens the same billing search from the keyboard when ICCommons.IsKeyDown_Up accepts the
        /// key event. The sender is cast to ICTextBox, so the handler must be attached to one.
        /// </summary>
        private void tbSeikyuNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
            }
        }
        #endregion
        #region ユーティリティー
        /// <summary>
        /// The mode is not stored anywhere: it follows from whether the hidden key box tokuiCd is
        /// empty, and FillData fills that box from a loaded row.
        /// </summary>
        private Boolean IsSinkiMode()
        {
            return string.IsNullOrEmpty(this.tokuiCd.Text);
        }
        private Boolean IsHenkoMode()
        {
            return !this.IsSinkiMode();
        }
        /// <summary>
        /// Copies a row from SelectDB into every field, including the join column seikyusakiNO and
        /// both timestamps. Each radio pair is set from an exact code: claimprintdiv "0" checks
        /// rbSeikyuuHakkoShinai and "1" checks rbSeikyuuHakkoSuru. Any other value, such as DBNull
        /// from an empty row, leaves both buttons unchecked.
        /// </summary>
        private void FillData(DataRow r)
        {
            this.tokuiCd.ICSetValue(r["clientCD"]);
            this.tokuiNo.ICSetValue(r["clientNO"]);
            this.tokuiName.ICSetValue(r["clientname"]);
            this.tokuiRyakuName.ICSetValue(r["clientshortname"]);
            this.postalCd.ICSetValue(r["post"]);
            this.addr1.ICSetValue(r["adr1"]);
            this.addr2.ICSetValue(r["adr2"]);
            this.searchName.ICSetValue(r["kanaclientname"]);
            this.telNo.ICSetValue(r["tel"]);
            this.faxNo.ICSetValue(r["FAX"]);
            this.saleInputBiko.ICSetValue(r["saleinputbiko"]);
            this.seikyuuNo.ICSetValue(r["seikyusakiNO"]);

            this.shimeDate1.ICSetValue(r["cutoffdate1"]);
            this.shimeDate2.ICSetValue(r["cutoffdate2"]);
            this.shimeDate3.ICSetValue(r["cutoffdate3"]);
            this.shuukinDate1.ICSetValue(r["collectdate1"]);
            this.shuukinDate2.ICSetValue(r["collectdate2"]);
            this.shuukinDate3.ICSetValue(r["collectdate3"]);

            string claimprintdiv = r["claimprintdiv"].ToString();
            this.rbSeikyuuHakkoShinai.IsChecked = "0".Equals(claimprintdiv);
            this.rbSeikyuuHakkoSuru.IsChecked = "1".Equals(claimprintdiv);

            this.divKaishu.ICSetValue(r["collectdiv"]);
            this.divKaishuSite.ICSetValue(r["collectsightdiv"]);
            string recieptdiv = r["recieptdiv"].ToString();
            this.rbRyoshuHakkoShinai.IsChecked = "0".Equals(recieptdiv);
            this.rbRyoshuHakkoSuru.IsChecked = "1".Equals(recieptdiv);
            this.divShohizei.ICSetValue(r["consumptiontaxdiv"]);

            // For the tax calculation pair, "1" checks rbZeigakuKomi and "2" checks rbZeigakuNuki;
            // any other code leaves both unchecked.
            string taxcalcdiv = r["taxcalcdiv"].ToString();
            this.rbZeigakuKomi.IsChecked = "1".Equals(taxcalcdiv);
            this.rbZeigakuNuki.IsChecked = "2".Equals(taxcalcdiv);
            this.divShohizeiHasuShori.ICSetValue(r["taxcalcrounddiv"]);
            this.createStamp.ICSetValue(r["cdate"]);
            this.updateStamp.ICSetValue(r["udate"]);
        }
        /// <summary>
        /// Puts the page into new-entry mode: clears and enables every control under
        /// gdContrntsRegion, proposes the next number from SelectNewNO, presets the three radio
        /// pairs, disables delete and sets the title. The clear runs first so the defaults set
        /// after it are not wiped.
        /// </summary>
        private void ToSinkiModo()
        {
            ICCommons.ClearRecur(this.gdContrntsRegion);
            ICCommons.SetIsEnabledRecur(this.gdContrntsRegion, true);
            this.tokuiNo.ICSetValue(this.SelectNewNO());
            this.rbSeikyuuHakkoSuru.IsChecked = true;
            this.rbRyoshuHakkoSuru.IsChecked = true;
            this.rbZeigakuNuki.IsChecked = true;
            tokuiNo.Focus();
            btnSakujo.IsEnabled = false;
            this.lbPageTitleControl.Content = " 得 意 先 マ ス タ (新規登録) ";
        }
        /// <summary>
        /// Switches the page to change-and-delete mode after a row has been loaded. The focus move
        /// is queued on the dispatcher, so it runs after the current handler has finished.
        /// </summary>
        private void ToHenkoMode()
        {
            //Focus移動
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.tokuiName.Focus();
            }));

            btnSakujo.IsEnabled = true;
            this.lbPageTitleControl.Content = " 得 意 先 マ ス タ (変更・削除) ";
        }
        /// <summary>
        /// Runs the control validators under gdContrntsRegion, then database checks on one shared
        /// connection, returning false at the first failure. The number check receives tokuiCd
        /// along with tokuiNo, so in change mode the row's own key is passed to it. The billing
        /// number is checked only when it differs from the client's own number, because a
        /// self-billing new client has no row to find yet.
        /// </summary>
        private Boolean Validate()
        {
            if (!ICValidatorBase.Validate(this.gdContrntsRegion)) return false;
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    //新規の時は既存と重複していないか
                    if (this.IsSinkiMode())
                    {
                        if (ICCommons.IsExistNO_Client(con, this.tokuiNo, this.tokuiCd, "得意先番号")) return false;
                    }
                    //変更の時は新を除き既存と重複していないか
                    else if (this.IsHenkoMode())
                    {
                        if (ICCommons.IsExistNO_Client(con, this.tokuiNo, this.tokuiCd, "得意先番号")) return false;
                    }
                    //請求番号のチェック
                    if (string.Compare(this.tokuiNo.Text, this.seikyuuNo.Text) != 0)
                    {
                        if (!ICCommons.IsValidNO_Client(con, this.seikyuuNo, "請求先番号")) return false;
                    }
                    // Radio-pair divisions are checked by their derived code with both buttons
                    // passed along, while text-box divisions are checked through the box itself.
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_SEIKYUU_SHO_HAKKO, ICContext.SeikyuuHakkoDiv(this.rbSeikyuuHakkoShinai, this.rbSeikyuuHakkoSuru), new List<ICRadioButton> { this.rbSeikyuuHakkoShinai, this.rbSeikyuuHakkoSuru }, "請求書発行")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_KAISHU, this.divKaishu, "回収方法")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_KAISHU_SITE, this.divKaishuSite, "回収月")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_RYOSHU_SHO_HAKKO, ICContext.RyoshuHakkoDiv(this.rbRyoshuHakkoShinai, this.rbRyoshuHakkoSuru), new List<ICRadioButton> { this.rbRyoshuHakkoShinai, this.rbRyoshuHakkoSuru }, "領収書発行")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_SHOHIZEI, this.divShohizei, "消費税区分")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_ZEIGAKU_KEISAN, ICContext.ZeigakuKeisanDiv(this.rbZeigakuKomi, this.rbZeigakuNuki), new List<ICRadioButton> { this.rbZeigakuKomi, this.rbZeigakuNuki }, "計算方法")) return false;
                    if (!ICCommons.IsValidDivCD(con, (int)const_DivID.DIV_SHOHIZEI_HASU_SHORI, this.divShohizeiHasuShori, "税端数処理")) return false;
                    if (!ICCommons.IsValidateKana(this.searchName, "ｶﾅ名")) return false;
                    // All six day fields go through IsValidateShimeBi, the closing days and the
                    // collection days alike.
                    if (!ICCommons.IsValidateShimeBi(this.shimeDate1, "締日")) return false;
                    if (!ICCommons.IsValidateShimeBi(this.shimeDate2, "締日")) return false;
                    if (!ICCommons.IsValidateShimeBi(this.shimeDate3, "締日")) return false;
                    if (!ICCommons.IsValidateShimeBi(this.shuukinDate1, "集金日")) return false;
                    if (!ICCommons.IsValidateShimeBi(this.shuukinDate2, "集金日")) return false;
                    if (!ICCommons.IsValidateShimeBi(this.shuukinDate3, "集金日")) return false;
                }
                finally { con.Close(); }
            }
            return true;
        }
        /// <summary>
        /// Before deleting, confirms through ICCommons.IsValidNO_Client that the number in tokuiNo
        /// is valid.
        /// </summary>
        private Boolean ValidateSakujo()
        {
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    if (!ICCommons.IsValidNO_Client(con, this.tokuiNo, "得意先番号")) return false;
                }
                finally { con.Close(); }
            }
            return true;
        }
        #endregion
        #region 処理=登録
        /// <summary>
        /// Insert flow: validate, confirm, enforce the client limit, insert, then reset the page
        /// and report completion. Any false return leaves the form untouched, so the user can
        /// correct it and retry.
        /// </summary>
        private Boolean Sinki()
        {
            if (!this.Validate()) return false;
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(true, false, false)) return false;
            // The limit applies only when ModeID is empty. When the limit is reached, a message is
            // shown and the configured site URL is opened instead of inserting.
            string modeID = ICAppConfigs.ModeID;
            if (string.IsNullOrEmpty(modeID))
            {
                // CountClient returns text; if it does not parse, nowcnt stays 0 and the insert is
                // allowed. With 10 undeleted rows, 10 >= 10 refuses the next insert.
                string cntmax = this.CountClient();
                int nowcnt = 0;
                int.TryParse(cntmax, out nowcnt);
                int nmax = 0;
                int.TryParse(MAX_CLIENT_COUNT, out nmax);
                if (nowcnt >= nmax)
                {
                    ICCommons.ShowExceedsLimitCountMessageBox("得意先");
                    Process.Start(ICAppConfigs.SeltenixHpURL);
                    return false;
                }
            }
            
            // InsertDB returns false only for a duplicate key; other database errors propagate out
            // of this method.
            if (!this.InsertDB())
            {
                ICCommons.ShowDupeCodeMessageBox();
                return false;
            }
            this.Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }
        #endregion
        #region 処理=変更
        /// <summary>
        /// Update flow in the same order as Sinki, without the count limit. UpdateDB shows its own
        /// error when no row matched, so nothing more is shown here on false.
        /// </summary>
        private Boolean Henko()
        {
            if (!this.Validate()) return false;
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, true, false)) return false;
            if (!this.UpdateDB()) return false;
            this.Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }
        #endregion
        #region 処理=削除
        /// <summary>
        /// Delete flow: checks the number, asks for delete confirmation, stamps ddate through
        /// DeleteDB, then resets the page to new-entry mode.
        /// </summary>
        private Boolean Sakujo()
        {
            if (!this.ValidateSakujo()) return false;
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, false, true)) return false;
            if (!this.DeleteDB()) return false;
            this.Initialize();
            ICCommons.ShowCompleteMessageBox();
            return true;
        }
        #endregion
    }
}
