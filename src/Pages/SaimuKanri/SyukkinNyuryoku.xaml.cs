/*
 * Maintains payment slips in t_payment: a header of number, date, supplier and remarks, plus up to
 * six detail rows, each held in five parallel control arrays that Init_Sinki builds. Loading runs
 * btnKensaku_Click, then ShukinSearch, FillData and SetDbdata2Screen. Saving runs Touroku, which
 * calls Validate and then CheckShime and asks for confirmation. It then uses InsertDB when tb_no
 * is empty and UpdateDB otherwise. Deletion never removes rows; it stamps ddate, and every query
 * reads only rows whose ddate is null. The shared _btnFlg flag and the IsFKeyDupe check keep
 * button handlers from running twice at once. The row arrays stay null until Initialize or
 * Init_Sinki runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.NorlaRo;

namespace Smart.Pages.SaimuKanri
{
    /// <summary>
    /// 【出金金入力】 
    /// </summary>
    public partial class SyukkinNyuryoku : ICPage
    {
        /// <summary>
        /// Five parallel arrays, one per detail column. Index 0..5 is screen row 1..6 and is stored
        /// as detailsNO = index + 1. They stay null until Init_Sinki fills them, so every row
        /// method depends on that call coming first.
        /// </summary>
        private ICTextBox[] _torihiki = null;
        private ICTextBox[] _ginkono = null;
        private ICTextBox[] _tegatano = null;
        /// <summary>
        /// Date pickers for the due-date column. Their Text takes part in the same empty-row test
        /// as the text boxes.
        /// </summary>
        private ICDatePicker[] _manki = null;
        private ICTextBox[] _kingaku = null;

        /// <summary>
        /// Returns the next payment number as the current maximum plus one, with ISNULL making an
        /// empty table yield 1. For example, a maximum of 41 gives 42. The read happens on its own
        /// connection, before and outside InsertDB's transaction.
        /// </summary>
        public int SelectNewNO()
        {
            int iret = 0;

            DataTable dtb = new DataTable();
            ICSqlCommand ocmd =
                ICSqlClient.CreateBuilder(
                @" SELECT ISNULL(MAX(paymentNO),0) + 1 as next_no FROM t_payment ; "
                )
                ;
            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    dtb.Load(ocmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }

            // An aggregate without GROUP BY always returns exactly one row, so Rows[0] exists. If
            // the value cannot be parsed, iret keeps 0.
            int.TryParse((dtb.Rows[0]["next_no"]).ToString(), out iret);
            return iret;
        }

        /// <summary>
        /// Loads the live detail rows of one payment number, ordered by detailsNO. The left join
        /// adds the supplier number, which is DBNull when no m_supplier row matches.
        /// </summary>
        public DataTable ShukinSearch(string as_Denpyo)
        {
            DataTable dtb = new DataTable();
            ICSqlCommand ocmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT");
            sb.Append(" p.paymentNO ,");
            sb.Append(" p.detailsNO ,");
            sb.Append(" p.paydate,");
            sb.Append(" s.supplierNO,");
            sb.Append(" p.dealdiv,");
            sb.Append(" p.bankcd,");
            sb.Append(" p.billno,");
            sb.Append(" p.duedate,");
            sb.Append(" p.price as price,");
            sb.Append(" p.biko ");
            sb.Append(" From t_payment p");
            sb.Append(" LEFT OUTER JOIN m_supplier s ON p.supplierCD = s.supplierCD");
            sb.Append(" Where p.paymentNO = @bno");
            // Soft-deleted detail rows are left out, so FillData never shows them.
            sb.Append(" AND   p.ddate is null");
            sb.Append(" ORDER BY p.detailsNO;");

            ocmd.AppendQuery(sb.ToString());
            ocmd.AddParameter("@bno", as_Denpyo);

            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    dtb.Load(ocmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            return dtb;
        }

        /// <summary>
        /// 出金データ登録
        /// </summary>
        /// <returns></returns>
        private bool InsertDB()
        {
            // ■New 伝票No
            int inewno = this.SelectNewNO();
 
            // ■Insert文の作成
            StringBuilder sb = new StringBuilder();
            // One INSERT text is shared by every row. Both sdate and csdate receive @sdate, cdate
            // and udate take the server time, and ddate NULL marks the row as live.
            sb.Append(" INSERT INTO t_payment ");
            sb.Append("(paymentNO, detailsNO, paydate, supplierCD, dealdiv, bankcd, billno, duedate, price, biko, sdate, csdate,cdate,    udate,    ddate)VALUES(");
            sb.Append("@paymentNO,@detailsNO,@paydate,@supplierCD,@dealdiv,@bankcd,@billno,@duedate,@price,@biko,@sdate,@sdate, GETDATE(),GETDATE(),NULL);");

            // ■Insert Command作成
            ArrayList cmds = new ArrayList();
            // inscnt counts commands attempted and inicnt counts commands that affected a row. The
            // commit decision below compares the two.
            int inscnt = 0;
            int inicnt = 0;
            // Only rows with any input get a command, and detailsNO keeps the screen position.
            // With rows 1 and 3 filled and row 2 blank, the stored details are 1 and 3.
            for (int irow = 0; irow < 6; irow++)
            {
                if (ChkRowdata(irow))
                {
                    ICSqlCommand ocmd = ICSqlClient.CreateBuilder();
                    ocmd.AppendQuery(sb.ToString());
                    // Every detail row gets the same header values: the new number, the date, the
                    // supplier code, the remarks and the processing date.
                    ocmd.AddParameter("@paymentNO", inewno);
                    ocmd.AddParameter("@detailsNO", irow + 1);
                    ocmd.AddParameter("@paydate", tbNengappi.Text);
                    ocmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(this.shiireCd));
                    ocmd.AddParameter("@biko", tbBiko.Text);
                    ocmd.AddParameter("@sdate", ICContext.ShoriBi);

                    // GetRowdata returns dealdiv, bankcd, billno, duedate and price in that order,
                    // which the parameter names below depend on.
                    string[] row = GetRowdata(irow);
                    ocmd.AddParameter("@dealdiv", row[0]);
                    ocmd.AddParameter("@bankcd", row[1]);
                    ocmd.AddParameter("@billno", row[2]);
                    ocmd.AddParameter("@duedate", row[3]);
                    ocmd.AddParameter("@price", row[4]);

                    cmds.Add(ocmd);
                }
            }

            // ■伝票No残存チェックCommand作成
            ICSqlCommand dcmd = new ICSqlCommand();
            dcmd.AppendQuery(" SELECT COUNT(*) FROM t_payment WHERE paymentNO = @paymentNO ; ");
            dcmd.AddParameter("@paymentNO", inewno);

            // ■Insert実行
            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    // All inserts share one transaction, so a slip is committed with every entered
                    // row or with none of them.
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (ICSqlCommand orow in cmds)
                            {
                                inscnt++;
                                int ires = orow.ExecuteNonQuery(transaction);
                                // A result of zero or less stops the loop before inicnt is
                                // incremented. For example, with three commands and the second
                                // returning 0, inscnt is 2 and inicnt is 1, which leads to the
                                // rollback branch.
                                if (0 >= ires)
                                {
                                    break;
                                }
                                inicnt++;
                            }

                            int ichkcnt = (int)dcmd.ExecuteScalar(transaction);
                            
                            // Commit happens only when every attempted insert affected a row.
                            // Validate has already ensured that at least one command exists.
                            if (inscnt == inicnt)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                                ICCommons.ShowDupeNoMessageBox();
                                return false;
                            }
                        }
                        catch (SqlException e)
                        {
                            // A duplicate key means the number from SelectNewNO was already used
                            // when the rows were written. The transaction is rolled back and false
                            // goes back to Sinki. Any other SqlException is rolled back and
                            // rethrown, and the sibling catch below does not run for it.
                            if (ICSqlClient.IsErrorDuplicateKey(e))
                            {
                                transaction.Rollback();
                                return false;
                            }
                            else
                            {
                                transaction.Rollback();
                                throw;
                            }
                        }
                        catch (Exception)
                        {
                            // Non-SQL failures roll back, show the insert error message and
                            // propagate to the caller.
                            transaction.Rollback();
                            ICCommons.ShowInsertErrorMessageBox();
                            throw;
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 出金データ更新
        /// </summary>
        /// <returns></returns>
        private bool UpdateDB()
        {
            // Each of the six rows produces at most one command, chosen by whether a stored row
            // exists and whether the screen row has input. Stored with input gives UPDATE, stored
            // without input gives a soft delete, input with no stored row gives INSERT, and
            // neither gives no command.
            List<ICSqlCommand> ls_cmds = new List<ICSqlCommand>();
            int i_success_cnt = 0;
            int i_exec_cnt = 0;

            for (int irow = 0; irow < 6; irow++)
            {
                bool b_olddata = false;

                /// 修正前データチェック
                ICSqlCommand ocmd = ICSqlClient.CreateBuilder();
                // The count ignores ddate, so a detail that was soft-deleted earlier still counts
                // as existing. It then goes to the UPDATE branch rather than INSERT.
                ocmd.AppendQuery("SELECT COUNT(1) FROM t_payment WHERE paymentNO = @s_no AND detailsNO = @s_deno;");
                ocmd.AddParameter("@s_no", this.tb_no.Text);
                ocmd.AddParameter("@s_deno", irow + 1);
                // Each row's existence check opens its own connection before any change is made,
                // outside the transaction used further down.
                using (SqlConnection connection = ICSqlClient.CreateConnection())
                {
                    connection.Open();
                    try
                    {
                        SqlDataReader sdr = ocmd.ExecuteReader(connection);
                        sdr.Read();
                        int count = 0;
                        // COUNT always yields one row, so a single Read suffices. If parsing
                        // fails, count stays 0 and the row is treated as new.
                        Int32.TryParse(sdr[0].ToString(), out count);
                        if (count > 0)
                        {
                            b_olddata = true;
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }

                /// 入力値チェック
                bool b_rowData = this.ChkRowdata(irow);

                // Command作成
                ICSqlCommand ucmd = ICSqlClient.CreateBuilder();
                StringBuilder sb_insert = new StringBuilder();
                StringBuilder sb_update = new StringBuilder();

                if (b_olddata)
                {
                    // 入力あり
                    if (b_rowData)
                    {
                        //**********
                        //UPDATE文
                        //**********
                        sb_update.Append(" UPDATE t_payment SET ");
                        sb_update.Append(" paydate    = @paydate,");
                        sb_update.Append(" supplierCD = @supplierCD,");
                        sb_update.Append(" dealdiv    = @dealdiv,");
                        sb_update.Append(" bankcd     = @bankcd,");
                        sb_update.Append(" billno     = @billno,");
                        sb_update.Append(" duedate    = @duedate,");
                        sb_update.Append(" price      = @price,");
                        sb_update.Append(" biko       = @biko,");
                        sb_update.Append(" sdate      = @sdate,");
                        sb_update.Append(" udate      = GETDATE(),");
                        // Clearing ddate brings back a detail that an earlier delete had stamped.
                        sb_update.Append(" ddate      = NULL");
                        sb_update.Append(" WHERE paymentNO = @paymentNO");
                        sb_update.Append(" AND detailsNO = @detailsNO;");

                        ucmd.AppendQuery(sb_update.ToString());
                        ucmd.AddParameter("@paymentNO", this.tb_no.Text);
                        ucmd.AddParameter("@detailsNO", irow + 1);
                        ucmd.AddParameter("@paydate", tbNengappi.Text);
                        ucmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(shiireCd));
                        ucmd.AddParameter("@biko", tbBiko.Text);
                        ucmd.AddParameter("@sdate", ICContext.ShoriBi);

                        string[] row = this.GetRowdata(irow);
                        ucmd.AddParameter("@dealdiv", row[0]);
                        ucmd.AddParameter("@bankcd", row[1]);
                        ucmd.AddParameter("@billno", row[2]);
                        ucmd.AddParameter("@duedate", row[3]);
                        ucmd.AddParameter("@price", row[4]);
                    }
                }

                // Stored row with an empty screen row: the detail is soft-deleted by stamping
                // ddate and updating sdate.
                if (b_olddata && !b_rowData)
                {
                    //**********
                    //削除
                    //UPDATEで削除
                    //**********
                    sb_update.Append(" UPDATE t_payment SET ddate = GETDATE(), sdate=@sdate WHERE paymentNO = @paymentNO AND detailsNO = @detailsNO;");
                    ucmd.AppendQuery(sb_update.ToString());
                    ucmd.AddParameter("@paymentNO", this.tb_no.Text);
                    ucmd.AddParameter("@detailsNO", irow + 1);
                    ucmd.AddParameter("@sdate", ICContext.ShoriBi);
                }

                if (!b_olddata)
                {
                    // 入力あり
                    if (b_rowData)
                    {
                        //**********
                        //インサート
                        //※入力データ側からに発生し
                        //　csdateが残っている場合、
                        //　最小値を使用する
                        //**********
                        sb_insert.Append(" INSERT INTO t_payment ");
                        sb_insert.Append("(paymentNO, detailsNO, paydate, supplierCD, dealdiv, bankcd, billno, duedate, price, biko, sdate,cdate,    udate,    ddate, csdate)VALUES(");
                        // The subquery gives csdate the smallest csdate already stored under this
                        // payment number, or @sdate when all of those are null. If no row exists
                        // for the number at all, the GROUP BY subquery returns no row and csdate
                        // is stored as NULL.
                        sb_insert.Append("@paymentNO,@detailsNO,@paydate,@supplierCD,@dealdiv,@bankcd,@billno,@duedate,@price,@biko,@sdate,GETDATE(),GETDATE(),NULL, (SELECT ISNULL(MIN(csdate), @sdate) FROM t_payment WHERE paymentNO = @paymentNO GROUP BY paymentNO) );");

                        ucmd.AppendQuery(sb_insert.ToString());
                        ucmd.AddParameter("@paymentNO", this.tb_no.Text);
                        ucmd.AddParameter("@detailsNO", irow + 1);
                        ucmd.AddParameter("@paydate", tbNengappi.Text);
                        ucmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(shiireCd));
                        ucmd.AddParameter("@biko", tbBiko.Text);
                        ucmd.AddParameter("@sdate", ICContext.ShoriBi);

                        string[] row = this.GetRowdata(irow);
                        ucmd.AddParameter("@dealdiv", row[0]);
                        ucmd.AddParameter("@bankcd", row[1]);
                        ucmd.AddParameter("@billno", row[2]);
                        ucmd.AddParameter("@duedate", row[3]);
                        ucmd.AddParameter("@price", row[4]);
                    }
                }
                // A row with neither a stored record nor input leaves ucmd with no query text, so
                // it is skipped instead of executed empty.
                if (!string.IsNullOrEmpty(ucmd.Query))
                {
                     ls_cmds.Add(ucmd);
                }

            }

            // ■Update実行
            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (ICSqlCommand orow in ls_cmds)
                            {
                                i_exec_cnt++;
                                int ires = orow.ExecuteNonQuery(transaction);
                                // Same rule as the insert loop: the first command that affects no
                                // row stops execution and makes the two counts differ.
                                if (0 >= ires)
                                {
                                    break;
                                }
                                i_success_cnt++;
                            }

                            //対象件数とInsertが成功した件数が一致した場合のみCommit
                            if (i_exec_cnt == i_success_cnt)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }


                        }
                        catch (Exception)
                        {
                            // Any exception rolls back the whole batch, shows the insert error
                            // message and propagates.
                            transaction.Rollback();
                            ICCommons.ShowInsertErrorMessageBox();
                            throw;
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 出金データ削除
        /// </summary>
        /// <returns></returns>
        private bool DeleteDB()
        {
            // ■クエリ
            ICSqlCommand dcmd =
                 ICSqlClient.CreateBuilder(
                " UPDATE t_payment SET ddate = GETDATE(), sdate=@sdate WHERE paymentNO = @paymentNO;"
                )
                ;
            // The WHERE clause has only the payment number, so every detail of the slip is
            // stamped, including details that already have a ddate.
            dcmd.AddParameter("@paymentNO", this.tb_no.Text);
            dcmd.AddParameter("@sdate", ICContext.ShoriBi);

            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();

                try
                {
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            int ires = dcmd.ExecuteNonQuery(transaction);

                            // Zero affected rows means no stored detail has this number. The
                            // transaction is rolled back, the delete error message is shown and
                            // the caller skips clearing the screen.
                            if (0 >= ires)
                            {
                                transaction.Rollback();
                                ICCommons.ShowDeleteErrorMessageBox();
                                return false;
                            }

                            transaction.Commit();
                        }
                        catch (Exception)
                        {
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

            return true;
        }

        public void GetSupplierName()
        {

            try
            {
                // This is the cutoff for the payment total when the supplier has no monthly
                // summary row, so all payments dated after it are summed.
                DateTime ddtHiduke = new DateTime(1900, 1, 1);
                //パラメータ検証
                string supcd = ICCommonQuery.GetSupplierCD(shiireCd);

                //SQL文作成(１)
                ICSqlCommand oBuilder1 =
                    ICSqlClient.CreateBuilder(
                    " SELECT suppliershortname "
                    + "From m_supplier "
                    + "Where supplierCD = @supplierCD "
                    + "AND ddate IS NULL ; "
                );
                // One supplier code feeds all three queries. The third query gets its date
                // parameter only after the second query has run.
                oBuilder1.AddParameter("@supplierCD", supcd);

                //SQL文作成(２)
                ICSqlCommand oBuilder2 =
                    ICSqlClient.CreateBuilder(
                    " SELECT supplierCD, suppliername, edate, pdate, fbalance, bbalance, bnetprofit, tax "
                    + "From t_buy_Monthly "
                    + "Where supplierCD = @supplierCD "
                    + "AND ddate IS NULL "
                    + "ORDER BY edate DESC ; "
                );
                // Newest summary month first; only the first row is read below.
                oBuilder2.AddParameter("@supplierCD", supcd);

                //SQL文作成(３)
                ICSqlCommand oBuilder3 =
                    ICSqlClient.CreateBuilder(
                    " SELECT sum(ISNULL(price, 0)) as shukkin "
                    + "From t_payment "
                    + "Where supplierCD = @supplierCD "
                    + "AND paydate > @paydate "
                    + "AND ddate IS NULL ; "
                );
                oBuilder3.AddParameter("@supplierCD", supcd);


                // The three readers run one after another on a single connection, and each is
                // closed before the next one opens.
                using (SqlConnection connection = ICSqlClient.CreateConnection())
                {
                    connection.Open();
                    try
                    {
                        using (SqlDataReader dataReader = oBuilder1.ExecuteReader(connection))
                        {
                            // When the supplier is not found, dName stays DBNull and the name
                            // field is set to that empty value.
                            bool bHasRow = dataReader.HasRows;
                            if (bHasRow)
                            {
                                dataReader.Read();
                            }

                            object dName = DBNull.Value;
                            if (bHasRow)
                            {
                                dName = dataReader["suppliershortname"];
                            }

                            // ◆画面にセット
                            this.shiireName.ICSetValue(dName);

                            dataReader.Close();
                        }

                        //SQLのResult文
                        using (SqlDataReader dataReader = oBuilder2.ExecuteReader(connection))
                        {
                            bool bHasRow = dataReader.HasRows;
                            if (bHasRow)
                            {
                                dataReader.Read();
                            }

                            //BBalanceを取得
                            this.tb_zengetuzan.ICSetValue(ICCommons.DBValueToNullOrInt(dataReader, "bbalance"));
                            this.tb_junsiire.ICSetValue(ICCommons.DBValueToNullOrInt(dataReader, "bnetprofit"));
                            this.tb_tax.ICSetValue(ICCommons.DBValueToNullOrInt(dataReader, "tax"));

                            decimal dcd_junsiire;
                            decimal dcd_tax;
                            // Values are read back from the displayed text. Text that does not
                            // parse counts as 0. For example, 10000 and tax 1000 give 11000, and a
                            // previous balance of 5000 then gives 16000.
                            decimal.TryParse(this.tb_junsiire.Text, out dcd_junsiire);
                            decimal.TryParse(this.tb_tax.Text, out dcd_tax);

                            //当月純仕入(税込)＝当月純仕入金額＋消費税
                            decimal dcdgoukeil = dcd_junsiire + dcd_tax;
                            this.tb_goukeil.ICSetValue(dcdgoukeil);

                            //当月残高＝当月純仕入＋前月残高
                            decimal dcd_zen;
                            decimal.TryParse(this.tb_zengetuzan.Text, out dcd_zen);
                            this.tb_tougetuzan.ICSetValue((dcdgoukeil + dcd_zen));

                            if (bHasRow)
                            {
                                // The edate of the newest summary becomes the cutoff, so the
                                // payment total below covers only payments dated strictly after
                                // it.
                                ddtHiduke = (DateTime)dataReader["edate"];
                            }
                            dataReader.Close();
                        }

                        // ###出金集計取得###
                        oBuilder3.AddParameter("@paydate", ddtHiduke);
                        using (SqlDataReader dataReader = oBuilder3.ExecuteReader(connection))
                        {
                            bool bHasRow = dataReader.HasRows;
                            if (bHasRow)
                            {
                                dataReader.Read();
                            }

                            //shukkinを取得
                            this.tb_shukkintotal.ICSetValue(ICCommons.DBValueToNullOrInt(dataReader, "shukkin"));
                            dataReader.Close();
                        }

                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            finally
            {
                // Runs even when an exception escapes, so an empty supplier code always leaves the
                // name field blank.
                if (string.IsNullOrEmpty(this.shiireCd.Text))
                {
                    this.shiireName.Text = string.Empty;
                }
            }

        }

        /// <summary>
        /// Returns true when the picker's year and month match the year and month of any edate in
        /// t_buy_Monthly. Both sides are formatted as yyyy/MM so the strings compare equal.
        /// </summary>
        private bool CheckShime(ICDatePicker icdp)
        {
            DataTable dt = new DataTable();
            // Needs a selected date; Value on an empty picker throws InvalidOperationException.
            string imonth = icdp.SelectedDate.Value.ToString("yyyy/MM");

            ICSqlCommand ocmd = ICSqlClient.CreateBuilder();
            StringBuilder sql = new StringBuilder();
            sql.Append(
                @"
SELECT
	t1.sDate
FROM
	(
	SELECT 
		DISTINCT 
		Format(edate,'yyyy/MM') AS sDate
	FROM 
		t_buy_Monthly
	) AS t1
WHERE
	t1.sDate = @sDate
"
            );
            ocmd.AppendQuery(sql.ToString());
            ocmd.AddParameter("@sDate", imonth);

            using (SqlConnection connection = ICSqlClient.CreateConnection())
            {
                connection.Open();
                try
                {
                    dt.Load(ocmd.ExecuteReader(connection));
                }
                finally
                {
                    connection.Close();
                }
            }
            // No matching month means the date is still open, so callers allow the change.
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;
        }

        public SyukkinNyuryoku()
        {
            this.InitializeComponent();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            // Shared guard pattern: return while another handler holds _btnFlg, stop when
            // IsFKeyDupe reports a duplicate, set the flag, and clear it in finally.
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                // ＜共通＞前ページに戻る
                NavigationService.GoBack();

            }
            finally
            {
                _btnFlg = false;
            }

        }

        /// <summary>
        /// Each initialization resets the page to its empty new-entry state and rebuilds the row
        /// arrays before base initialization runs.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            this.Init_Sinki();
            return base.Initialize(obj);
        }

        /// <summary>
        /// idx is 0-based. A null row blanks all five controls of that row; otherwise the stored
        /// columns are shown.
        /// </summary>
        private void SetDbdata2Screen(int idx, DataRow row)
        {
            if (null == row)
            {
                this._torihiki[idx].ICSetValue(string.Empty);
                this._ginkono[idx].ICSetValue(string.Empty);
                this._tegatano[idx].ICSetValue(string.Empty);
                this._manki[idx].ICSetValue(string.Empty);
                this._kingaku[idx].ICSetValue(string.Empty);
            }
            else
            {
                this._torihiki[idx].ICSetValue(row["dealdiv"].ToString());
                this._ginkono[idx].ICSetValue(row["bankcd"].ToString());
                this._tegatano[idx].ICSetValue(row["billno"].ToString());
                // The raw column value, which may be DBNull, is passed to the date picker instead
                // of its string form.
                this._manki[idx].ICSetValue(row["duedate"]);
                this._kingaku[idx].ICSetValue(row["price"].ToString());
            }
        }

        /// <summary>
        /// A failed TryParse leaves the value at 0, so blank rows add nothing. The total is blanked
        /// only when no amount parses. For example, "1000", "" and "250" give 1250.
        /// </summary>
        private void CalcTotal()
        {
            bool b_null = true;
            decimal d1;
            if (decimal.TryParse(this.tb_kingaku1.Text, out d1))
            {
                b_null = false;
            }
            decimal d2;
            if (decimal.TryParse(this.tb_kingaku2.Text, out d2))
            {
                b_null = false;
            }
            decimal d3;
            if (decimal.TryParse(this.tb_kingaku3.Text, out d3))
            {
                b_null = false;
            }
            decimal d4;
            if (decimal.TryParse(this.tb_kingaku4.Text, out d4))
            {
                b_null = false;
            }
            decimal d5;
            if (decimal.TryParse(this.tb_kingaku5.Text, out d5))
            {
                b_null = false;
            }
            decimal d6;
            if (decimal.TryParse(this.tb_kingaku6.Text, out d6))
            {
                b_null = false;
            }
            if (b_null)
            {
                this.tb_total.ICSetValue(string.Empty);
            }
            else
            {
                decimal total = (d1 + d2 + d3 + d4 + d5 + d6);
                this.tb_total.ICSetValue(total);
            }
        }

        /// <summary>
        /// Every amount box recalculates the whole total whenever its value changes.
        /// </summary>
        private void tb_kingaku1_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        private void tb_kingaku2_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        private void tb_kingaku3_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        private void tb_kingaku4_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        private void tb_kingaku5_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        private void tb_kingaku6_ICValueChanged(object sender, EventArgs e)
        {
            this.CalcTotal();
        }

        /// <summary>
        /// Each code handler passes its own box and name label, then the 1-based row number.
        /// </summary>
        private void divTorihiki01_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki01, divname1);

            this.mod_rows_tab(divTorihiki01.Text, 1);
        }

        private void divTorihiki02_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki02, divname2);

            this.mod_rows_tab(divTorihiki02.Text, 2);
        }

        private void divTorihiki03_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki03, divname3);

            this.mod_rows_tab(divTorihiki03.Text, 3);
        }

        private void divTorihiki04_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki04, divname4);

            this.mod_rows_tab(divTorihiki04.Text, 4);
        }

        private void divTorihiki05_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki05, divname5);

            this.mod_rows_tab(divTorihiki05.Text, 5);
        }

        private void divTorihiki06_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSyukkinTorihikiName(divTorihiki06, divname6);

            this.mod_rows_tab(divTorihiki06.Text, 6);
        }

        private void mod_rows_tab(string s_kbn, int ai_row)
        {
        }

        /// <summary>
        /// 【出金金入力】 新規登録状態への初期化
        /// </summary>
        private void Init_Sinki()
        {
            // Clearing the content region first removes values from the previous slip, including
            // tb_no, which puts the page back in new mode.
            ICCommons.ClearRecur(this.gdContrntsRegion);

            // タイトル
            this.lbPageTitleControl.Content = " 出 金 入 力 (新規登録) ";

            //ボタン設定
            this.btnSakujo.IsEnabled = false;
            this.btnTouroku.IsEnabled = true;

            // A new slip starts dated on the context's processing date.
            tbNengappi.ICSetValue(ICContext.ShoriBi);

            //カーソルを仕入先コードへ移動
            this.shiireCd.Focus();

            // The arrays are rebuilt from the same six controls on every reset, in row order 1 to
            // 6.
            _torihiki = new ICTextBox[] {
                this.divTorihiki01,
                this.divTorihiki02,
                this.divTorihiki03,
                this.divTorihiki04,
                this.divTorihiki05,
                this.divTorihiki06
            };
            _ginkono = new ICTextBox[] {
                this.tb_ginko1,
                this.tb_ginko2,
                this.tb_ginko3,
                this.tb_ginko4,
                this.tb_ginko5,
                this.tb_ginko6
            };
            _tegatano = new ICTextBox[] {
                this.tb_tegata1,
                this.tb_tegata2,
                this.tb_tegata3,
                this.tb_tegata4,
                this.tb_tegata5,
                this.tb_tegata6
            };
            _manki = new ICDatePicker[] {
                this.tb_manki1,
                this.tb_manki2,
                this.tb_manki3,
                this.tb_manki4,
                this.tb_manki5,
                this.tb_manki6
            };
            _kingaku = new ICTextBox[] {
                this.tb_kingaku1,
                this.tb_kingaku2,
                this.tb_kingaku3,
                this.tb_kingaku4,
                this.tb_kingaku5,
                this.tb_kingaku6
            };
        }

        /// <summary>
        /// Switches the title and buttons to the change/delete state without clearing anything. It
        /// runs after FillData has filled the screen.
        /// </summary>
        private void Init_Henko()
        {
            // タイトル
            this.lbPageTitleControl.Content = " 出 金 入 力 (変更・削除) ";
            //ボタン設定
            this.btnSakujo.IsEnabled = true;
            this.btnTouroku.IsEnabled = true;
            this.tb_no.Focus();
        }

        /// <summary>
        /// 現在のカーソル位置の行をクリアする。
        /// ※行削除ボタンを押下した場合の処理
        /// </summary>
        private void Clr_row()
        {
            // Only the first row that contains the focused control is cleared. If no row control
            // has focus, nothing changes.
            for (int irow = 0; irow < 6; irow++)
            {
                if (this._torihiki[irow].IsFocused
                    || this._ginkono[irow].IsFocused
                    || this._tegatano[irow].IsFocused
                    || this._manki[irow].IsFocused
                    || this._kingaku[irow].IsFocused)
                {
                    this.SetDbdata2Screen(irow, null);
                    break;
                }
            }
        }

        private void btnF2_Click(object sender, RoutedEventArgs e)
        {
            this.Clr_row();
        }

        /// <summary>
        /// 仕入先コード　：　ICValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_scd_ICValueChanged(object sender, EventArgs e)
        {
            this.GetSupplierName();
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure stops the save with its own message:
        /// control validators, supplier number, every code box, code/amount pairing per row, then
        /// at least one filled row.
        /// </summary>
        private bool Validate()
        {
            //「未入力チェック（漏れチェック）」と「入力値検証」を同時にしない。
            //「未入力エラー」と「入力値検証エラー」を同時に画面表示しない。
            //（どちらかが表示している間は、もう一方のメッセージ表示は保留。）
            if (!RalvaLio.ICValidators.ICValidatorBase.Validate(this.inputArea))
            {
                return false;
            }

            using (SqlConnection objConn = ICSqlClient.CreateConnection())
            {
                objConn.Open();

                try
                {
                    // ------------------------------------------------------
                    // ●仕入先コード検証
                    // ------------------------------------------------------
                    if (!ICCommons.IsValidNO_Supplier(objConn, this.shiireCd, "仕入先番号"))
                    {
                        return false;
                    }

                    foreach (var objTorihiki in this._torihiki)
                    {
                        if (!ICCommons.IsValidDivCD(objConn, 17, objTorihiki, "取引区分"))
                        {
                            return false;
                        }
                    }

                    // Row i's code box is paired only with row i's amount box. The bound guards
                    // against arrays of different lengths.
                    for (int i = 0; i < this._torihiki.Length && i < this._kingaku.Length; i++)
                    {
                        //・取引区分が入力されている時だけ、金額の入力が必須チェック。
                        //・金額が入力されている時だけ、取引区分の入力が必須チェック。
                        if (!ValidateToriAndKingakuShowMessage(this._torihiki[i], this._kingaku[i]))
                        {
                            return false;
                        }
                    }

                    {
                        // At least one row must be filled, or the save stops with the
                        // required-input message.
                        bool b_hasData = false;
                        for (int irow = 0; irow < 6; irow++)
                        {
                            if (ChkRowdata(irow))
                            {
                                b_hasData = true;
                                break;
                            }
                        }
                        if (!b_hasData)
                        {
                            this.divTorihiki01.Focus();
                            ICCommons.ShowRequireMessageBox("出金データ");
                            return false;
                        }
                    }

                }
                finally
                {
                    objConn.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Passes when both boxes are filled or both are empty. Otherwise the empty box is marked
        /// invalid, the required message is shown and focus moves to that box.
        /// </summary>
        private bool ValidateToriAndKingakuShowMessage(ICTextBox tb1, ICTextBox tb2)
        {
            bool bExisteTb1 = !string.IsNullOrEmpty(tb1.Text);
            bool bExisteTb2 = !string.IsNullOrEmpty(tb2.Text);

            //---------------
            //両方未入力はOK
            //---------------
            if (!bExisteTb1 && !bExisteTb2)
            {
                return true;
            }

            //---------------
            //両方入力された場合はOK
            //---------------
            if (bExisteTb1 && bExisteTb2)
            {
                return true;
            }

            //---------------
            //金額のみ入力されている場合はエラー
            //---------------
            if (bExisteTb2)
            {
                // An amount without a code: the code box is the one flagged.
                tb1.IsValid = false;
                ICCommons.ShowRequireErrorMessageBox();
                tb1.Focus();
                return false;
            }

            //---------------
            //金額のみ未入力の場合はエラー
            //---------------
            tb2.IsValid = false;
            // A code without an amount: the amount box is the one flagged.
            ICCommons.ShowRequireErrorMessageBox();
            tb2.Focus();
            return false;
        }

        /// <summary>
        /// Always returns true, so Sakujo goes straight to the confirmation dialog.
        /// </summary>
        private bool ValidateSakujo()
        {
            return true;
        }

        /// <summary>
        /// Used for new slips. On success the screen resets for the next entry; on failure the
        /// input stays in place.
        /// </summary>
        private bool Sinki()
        {
            if (!this.Validate())
            {
                return false;
            }

            if (!InsertDB())
            {
                // A false result from InsertDB covers both the rollback and the duplicate-key
                // paths. The screen is not reset, so the user can retry.
                ICCommons.ShowDupeCodeMessageBox();
                return false;
            }

            // ＜共通＞画面クリア
            Init_Sinki();

            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>
        /// Used when tb_no holds a number. It validates, writes the per-row commands and resets the
        /// screen.
        /// </summary>
        private bool Henko()
        {
            if (!this.Validate())
            {
                return false;
            }

            if (!UpdateDB())
            {
                return false;
            }

            // ＜共通＞画面クリア
            Init_Sinki();

            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>
        /// Asks for confirmation, then soft-deletes the whole slip and resets the screen.
        /// </summary>
        private bool Sakujo()
        {
            if (!this.ValidateSakujo())
            {
                return false;
            }

            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, false, true))
            {
                return false;
            }

            if (!DeleteDB())
            {
                return false;
            }

            // ＜共通＞画面クリア
            Init_Sinki();

            ICCommons.ShowCompleteMessageBox();
            return true;
        }

        /// <summary>
        /// A row counts as entered when any of its five controls has non-empty text. Whitespace
        /// counts as input.
        /// </summary>
        private bool ChkRowdata(int irow)
        {

            if (string.Empty != this._torihiki[irow].Text
                || string.Empty != this._ginkono[irow].Text
                || string.Empty != this._tegatano[irow].Text
                || string.Empty != this._manki[irow].Text
                || string.Empty != this._kingaku[irow].Text)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Text fields are passed through as entered. The amount goes through IntValue() and then
        /// ToString, so the stored price comes from the integer reading rather than the raw text.
        /// </summary>
        private string[] GetRowdata(int irow)
        {

            string[] row = {this._torihiki[irow].Text,
                                            this._ginkono[irow].Text,
                                            this._tegatano[irow].Text,
                                            this._manki[irow].Text,
                                            this._kingaku[irow].IntValue().ToString()
                                         };
            return row;
        }

        /// <summary>
        /// Selecting all text on focus or mouse capture lets a new amount overwrite the old one.
        /// Other sender types are ignored.
        /// </summary>
        private void tb_kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        private void tb_kingaku_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// Maps row numbers 1 to 6 to their code box. Any other number passes an empty code.
        /// </summary>
        private void text_mod_rows_tab(int ai_row)
        {
            string kinkbn = "";
            switch (ai_row)
            {
                case 1:
                    kinkbn = this.divTorihiki01.Text;
                    break;
                case 2:
                    kinkbn = this.divTorihiki02.Text;
                    break;
                case 3:
                    kinkbn = this.divTorihiki03.Text;
                    break;
                case 4:
                    kinkbn = this.divTorihiki04.Text;
                    break;
                case 5:
                    kinkbn = this.divTorihiki05.Text;
                    break;
                case 6:
                    kinkbn = this.divTorihiki06.Text;
                    break;
            }
            this.mod_rows_tab(kinkbn, ai_row);
        }

        /// <summary>
        /// Acts only when the code text is exactly two characters long.
        /// </summary>
        private void divTorihiki01_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(1);
        }

        private void divTorihiki02_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(2);

        }

        private void divTorihiki03_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(3);

        }

        private void divTorihiki04_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(4);

        }

        private void divTorihiki05_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(5);

        }

        private void divTorihiki06_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.divTorihiki01.Text.Length != 2)
            {
                return;
            }
            this.text_mod_rows_tab(6);

        }

        /// <summary>
        /// Each row delete button passes its 1-based row number.
        /// </summary>
        private void btnGyoSakujo1_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(1);
        }

        private void btnGyoSakujo2_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(2);
        }

        private void btnGyoSakujo3_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(3);
        }

        private void btnGyoSakujo4_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(4);
        }

        private void btnGyoSakujo5_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(5);
        }

        private void btnGyoSakujo6_Click(object sender, RoutedEventArgs e)
        {
            this.ClearOneGyo(6);
        }

        /// <summary>
        /// Numbers below 1 are ignored; the rest are converted to the 0-based index that
        /// SetDbdata2Screen uses.
        /// </summary>
        private void ClearOneGyo(int row)
        {
            if (row < 1)
            {
                return;
            }
            this.SetDbdata2Screen(row - 1, null);
        }

        /// <summary>
        /// The header back button shares the back button's guard and navigation.
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// Opens the configured help target with Process.Start, showing a wait cursor that finally
        /// restores.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // ＜共通＞ヘルプ

            try
            {
                this.Cursor = Cursors.Wait;

                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }

        }

        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;
 
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                // The search dialog starts from the current supplier code. A null row or a DBNull
                // number means nothing was chosen, and the screen is left unchanged.
                DataRow dr = SyukkinKensaku.ShowDialog(this.shiireCd.Text);
                if (null == dr
                    || dr["paymentNO"] == DBNull.Value)
                {
                    // 未選択
                    return;
                }

                // Fills the rows, then supplier name and balances, then switches to change/delete
                // mode.
                FillData(this.ShukinSearch(dr["paymentNO"].ToString()));
                this.GetSupplierName();
                this.Init_Henko();


                //月次集計チェック
                //前月集計時　集計日以前は変更不可
                //月次集計になければ。変更可
                if (CheckShime(tbNengappi))
                {
                    // For a month that is already closed, both buttons are disabled, so the loaded
                    // slip cannot be saved or deleted until the page is reset.
                    MessageBox.Show("月次集計済みのデータです\n変更・削除は出来ません");
                    btnSakujo.IsEnabled = false;
                    btnTouroku.IsEnabled = false;
                }
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnSakujo_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                this.Sakujo();
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Focus moves to the button first, so the previously focused input loses focus before
        /// Touroku reads values.
        /// </summary>
        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            // ＜共通＞登録
            this.btnTouroku.Focus();

            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                this.Touroku();
            }
            finally
            {
                // The flag is cleared through the dispatcher queue. Clicks queued while the save
                // was running still see it set and are dropped.
                this.Dispatcher.BeginInvoke(new Action(() =>
                { _btnFlg = false; }));
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // ＜共通＞クリア

            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                // Clearing goes through the same reset as a new page.
                this.Init_Sinki();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {

            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                // ＜共通＞前ページに戻る
                NavigationService.GoBack();

            }
            finally
            {
                _btnFlg = false;
            }



        }

        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            // ＜共通＞ 仕入先検索

            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                // The supplier search dialog writes its result into shiireCd, and that change
                // refreshes the supplier name.
                ICCommons.ShowDialogShiiresakiKensaku(this.shiireCd);
            }
            finally
            {
                _btnFlg = false;
            }

        }

        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {

            // ＜共通＞
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The sender must be an ICTextBox; the search dialog writes back into that same
                // box.
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }

        }

        /// <summary>
        /// ■この画面の目的の登録処理
        /// </summary>
        private void Touroku()
        {
            // Input validation comes first, so CheckShime sees a checked date.
            if (!this.Validate())
            {
                return;
            }

            // ★★月次集計チェック★★
            //前月集計時　集計日以前は変更不可
            //月次集計になければ変更可
            if (CheckShime(tbNengappi))
            {
                // A date in a month that already has a monthly summary blocks both new and changed
                // slips.
                tbNengappi.Focus();
                MessageBox.Show("月次集計済みの出金日です\n登録は出来ません");
                return;
            }

            // ★「登録しますか？」
            bool bsinki = this.IsSinkiMode();
            // The mode decides both the wording of the confirmation and which save path runs.
            bool bHenko = this.IsHenkoMode();
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(bsinki, bHenko, false))
            {
                return;
            }

            // Only the mode is decided here; Sinki and Henko run their own validation again.
            if (bsinki)
            {
                Sinki();
            }
            else
            {
                Henko();
            }

        }

        /// <summary>
        /// ■新規かどうか
        /// </summary>
        /// <returns></returns>
        private bool IsSinkiMode()
        {
            // The mode depends only on tb_no. Empty means a new number is issued; otherwise that
            // text is the number that gets updated.
            return string.IsNullOrEmpty(this.tb_no.Text);
        }

        private bool IsHenkoMode()
        {
            return !this.IsSinkiMode();
        }

        /// <summary>
        /// ■データ取得
        /// </summary>
        /// <param name="dt_list"></param>
        private void FillData(DataTable dt_list)
        {

            {
                // 支払明細番号
                ICTextBox tb = this.tb_no;

                // An empty result marks the number invalid and shows the no-data message. Focus is
                // queued through the dispatcher so it happens after the message box. The screen
                // keeps its current contents.
                if (1 > dt_list.Rows.Count)
                {
                    tb.IsValid = false;
                    ICCommons.ShowNoDataMessageBox();
                    Dispatcher.BeginInvoke(new Action(() => { tb.Focus(); }));
                    return;
                }

                // Rows were found, so all six rows are cleared below. Detail numbers missing from
                // the result then show blank instead of values from the previous slip.
                tb.IsValid = true;
            }


            //---------------
            //画面項目クリア
            //---------------
            SetDbdata2Screen(0, null);
            SetDbdata2Screen(1, null);
            SetDbdata2Screen(2, null);
            SetDbdata2Screen(3, null);
            SetDbdata2Screen(4, null);
            SetDbdata2Screen(5, null);

            //---------------
            //明細番号設定
            //---------------
            DataRow row;
            // Header fields come from the first row, which has the lowest detailsNO because of the
            // query's ORDER BY.
            if (0 < dt_list.Rows.Count)
            {
                row = dt_list.Rows[0];
                this.shiireCd.ICSetValue(row["supplierNO"]);
                this.tbNengappi.ICSetValue(row["paydate"]);
                this.tb_no.ICSetValue(row["paymentNO"]);
                this.tbBiko.ICSetValue(row["biko"]);

            }

            //---------------
            //データ取得
            //---------------
            string detailno;
            foreach (DataRow rowdata in dt_list.Rows)
            {
                // detailsNO "1" to "6" goes to screen rows 0 to 5. Any other value is skipped and
                // never appears on screen.
                detailno = rowdata["detailsNO"].ToString();
                switch (detailno)
                {
                    case "1":
                        SetDbdata2Screen(0, rowdata);
                        break;
                    case "2":
                        SetDbdata2Screen(1, rowdata);
                        break;
                    case "3":
                        SetDbdata2Screen(2, rowdata);
                        break;
                    case "4":
                        SetDbdata2Screen(3, rowdata);
                        break;
                    case "5":
                        SetDbdata2Screen(4, rowdata);
                        break;
                    case "6":
                        SetDbdata2Screen(5, rowdata);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
