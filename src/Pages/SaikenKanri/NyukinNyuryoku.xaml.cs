/*
 * Records a customer payment of up to six lines against one claim client and claim serial, and
 * keeps the collected total in b_Bundle in step with those lines. A new payment gets
 * MAX(receiptNO)+1 from t_receipt, and each filled line is inserted as detailsNO 1 to 6 in one
 * transaction. An existing payment is loaded through NyukinKensaku, Detail_serch and FillData. On
 * save, each line is updated, soft-deleted by stamping ddate, or inserted. After a save or delete,
 * Keshikomi re-sums the active receipt prices into b_Bundle.colleced, and takes the old total off
 * the earlier bundle when client or serial changed. Mode follows tb_no (empty means new entry),
 * and saving is refused when the date falls in a c_Monthly month or inside a b_Bundle claim
 * period.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;

using System.Data.SqlClient;
using System.Data;

using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Smart.RalvaLio.ICValidators;
using Smart.Reports;
using Smart.RalvaLio;
using Smart.NorlaRo;
using System.Diagnostics;

using GrapeCity.ActiveReports;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// NyukinNyuryoku.xaml の相互作用ロジック
    /// </summary>
    public partial class NyukinNyuryoku : ICPage
    {
        /// <summary>
        /// Line controls in screen order: index i-1 belongs to detailsNO i. The four arrays are
        /// only built in Init_Sinki, so they stay null until Initialize has run. SetDbdata2Screen,
        /// Ins_data and Upd_data index them directly.
        /// </summary>
        private ICTextBox[] _torihiki;
        private ICTextBox[] _tegatano;
        private ICDatePicker[] _manki;
        private ICTextBox[] _kingaku;
        /// <summary>
        /// Set from tb_total just after an existing payment or a claim is loaded. btnKensaku_Click
        /// copies it into tb_total_old, which is the value Upd_sime subtracts from the previous
        /// bundle.
        /// </summary>
        private decimal _oldTotalPrice;
        /// <summary>
        /// Works out the receipt number for a new payment as the highest receiptNO plus one.
        /// Soft-deleted rows count too, because the query has no ddate filter. ISNULL turns an
        /// empty table into 0, so the first number is 1; a stored maximum of 41 gives 42.
        /// </summary>
        private int Next_No()
        {
            int key;
            var dt_list = new DataTable();
            var cmdexcel = ICSqlClient.CreateBuilder();
            var sb = new System.Text.StringBuilder();
            sb.Append("SELECT");
            sb.Append(" ISNULL(MAX(receiptNO),0) + 1 as next_no");
            sb.Append(" From t_receipt ;");
            cmdexcel.AppendQuery(sb.ToString());
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    // An aggregate without GROUP BY always returns exactly one row, so Rows[0]
                    // below exists even when t_receipt is empty.
                    dt_list.Load(cmdexcel.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
            // If the value does not parse as an int, TryParse leaves key at 0 and 0 is returned.
            int.TryParse(dt_list.Rows[0]["next_no"].ToString(), out key);
            return key;
        }
        /// <summary>
        /// Loads the active (ddate NULL) lines of one receipt number in detailsNO order, with dates
        /// as yyyy/mm/dd text through CONVERT style 111. The aliases torihiki, tegatano, manki and
        /// kingaku are the column names SetDbdata2Screen reads. claimNO carries the client number
        /// that FillData puts back into tb_scd. When nothing matches, the table is empty and
        /// FillData shows its no-data path.
        /// </summary>
        public DataTable Detail_serch(string receiptNO)
        {
            var dt_list = new DataTable();
            var cmdexcel = ICSqlClient.CreateBuilder();
            var sb = new System.Text.StringBuilder();
            sb.Append(" SELECT");
            sb.Append("  r.receiptNO");
            sb.Append(" ,r.detailsNO");
            sb.Append(" ,CONVERT(VARCHAR ,r.receiptdate ,111) AS receiptdate");
            sb.Append(" ,r.claimCD");
            sb.Append(" ,s.clientNO AS claimNO");
            sb.Append(" ,r.dealdiv AS torihiki");
            sb.Append(" ,r.billno AS tegatano");
            sb.Append(" ,CONVERT(VARCHAR ,r.duedate ,111) AS manki");
            sb.Append(" ,r.price AS kingaku");
            sb.Append(" ,r.claimserial");
            sb.Append(" ,r.biko");
            sb.Append(" FROM t_receipt r");
            // A LEFT join keeps lines whose claimCD has no m_client row; for those, claimNO comes
            // back as DBNull.
            sb.Append(" LEFT OUTER JOIN m_client s ON r.claimCD = s.clientCD");
            sb.Append(" WHERE receiptNO = @receiptNO");
            sb.Append(" AND r.ddate IS NULL");
            sb.Append(" ORDER BY r.detailsNO;");


            cmdexcel.AppendQuery(sb.ToString());
            cmdexcel.AddParameter("@receiptNO", receiptNO);
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    dt_list.Load(cmdexcel.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
                return dt_list;
            }
        }
        /// <summary>
        /// Fills the claim summary boxes from the b_Bundle row for the client in seikyuNO and the
        /// serial in seikyuSerial. Only the first row read is used. uriage is unetprofit+tax
        /// formatted as money with separators (style 1) and '.00' removed, so 12345.00 becomes
        /// "12,345". zandaka is the same minus colleced, with a NULL colleced counted as 0. Returns
        /// false and leaves the boxes as they were when no row matches.
        /// </summary>
        public bool Seikyu_search(ICTextBox seikyuNO, ICTextBox seikyuSerial)
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            var query = "SELECT \r\n b.claimserial\r\n,CONVERT(VARCHAR, b.pdate,111) as seikyu\r\n,CONVERT(VARCHAR, b.collectdate,111) as kaisyu\r\n,REPLACE(CONVERT(varchar,CONVERT(money,b.unetprofit + b.tax),1),'.00','') as uriage\r\n,b.colleced as nyukin\r\n,REPLACE(CONVERT(varchar,CONVERT(money,b.unetprofit + b.tax - ISNULL(b.colleced,0)),1),'.00','') as zandaka\r\n\r\nFROM b_Bundle b\r\nWHERE b.ddate IS NULL\r\nAND b.claimserial = @seikyuSerial\r\nAND b.claimclientCD = @seikyuCD\r\n;";
            cmd.AppendQuery(query);
            // The box holds a client number, so it is turned into the code stored in
            // b_Bundle.claimclientCD before the lookup.
            cmd.AddParameter("@seikyuCD", ICCommonQuery.GetClientCD(seikyuNO));
            cmd.AddParameter("@seikyuSerial", seikyuSerial.Text);
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    var reader = cmd.ExecuteReader(cn);
                    if (!reader.HasRows)
                    {
                        return false;
                    }
                    reader.Read();
                    // nyukin is passed as the raw colleced value, while uriage and zandaka arrive
                    // already formatted with thousands separators.
                    SetKaisyu(reader["seikyu"].ToString(), reader["kaisyu"].ToString(), reader["uriage"].ToString(), reader["nyukin"].ToString(), reader["zandaka"].ToString());
                    return true;
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        private bool Ins_data()
        {
            int key = Next_No();
            //　対象ＮＯチェック
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            var sb2 = new System.Text.StringBuilder();
            sb2.Append(" SELECT COUNT(1) FROM t_receipt");
            sb2.Append(" WHERE receiptNO = @s_no;");
            cmd.AppendQuery(sb2.ToString());
            cmd.AddParameter("@s_no", key);
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader dr = cmd.ExecuteReader(cn);
                    dr.Read();
                    int count;
                    int.TryParse(dr[0].ToString(), out count);

                    // Any existing row with this number, deleted or not, stops the save before
                    // anything is written.
                    if (0 < count)
                    {
                        ICCommons.ShowDupeNoMessageBox();
                        return false;
                    }
                }
                finally
                {
                    cn.Close();
                }
            }
            var sb = new System.Text.StringBuilder();
            sb.Append(" INSERT INTO t_receipt");
            sb.Append(" ( receiptNO, detailsNO, receiptdate, claimCD, dealdiv, billno, duedate, price, biko, sdate, csdate,claimserial,cdate,    udate,    ddate) VALUES ");
            // @sdate fills both sdate and csdate. cdate and udate take server time, and ddate NULL
            // marks the row as active for every query that filters on it.
            sb.Append(" (@receiptNO,@detailsNO,@receiptdate,@claimCD,@dealdiv,@billno,@duedate,@price,@biko,@sdate,@sdate,@claimserial,GETDATE(),GETDATE(),NULL);");


            var field = new System.Collections.ArrayList();
            int AllCnt = 0;
            int OkCnt = 0;

            // Lines are numbered 1 to 6 to match detailsNO, while the control arrays are 0-based,
            // hence the i - 1 indexes.
            for (int i = 1; i <= 6; i++)
            {
                if (Chk_Rowdata(i))
                {
                    ICSqlCommand cmdExcu = ICSqlClient.CreateBuilder();
                    cmdExcu.AppendQuery(sb.ToString());
                    cmdExcu.AddParameter("@receiptNO", key);
                    cmdExcu.AddParameter("@detailsNO", i);
                    cmdExcu.AddParameter("@receiptdate", tbNengappi.Text);
                    // tb_scd holds the client number (FillData puts m_client.clientNO there), so
                    // the code stored in claimCD is looked up from it.
                    cmdExcu.AddParameter("@claimCD", ICCommonQuery.GetClientCD(tb_scd));

                    cmdExcu.AddParameter("@biko", tbBiko.Text);
                    cmdExcu.AddParameter("@sdate", ICContext.ShoriBi);
                    cmdExcu.AddParameter("@claimserial", tbSerial.Text);

                    cmdExcu.AddParameter("@dealdiv", _torihiki[i - 1].Text);
                    cmdExcu.AddParameter("@billno", _tegatano[i - 1].Text);
                    cmdExcu.AddParameter("@duedate", _manki[i - 1].Text);
                    cmdExcu.AddParameter("@price", _kingaku[i - 1].Text);
                    field.Add(cmdExcu);
                }
            }
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    using (SqlTransaction st = cn.BeginTransaction())
                    {
                        try
                        {
                            // Each INSERT must report at least one affected row. The first one
                            // that reports none ends the loop, and the resulting gap between
                            // AllCnt and OkCnt sends the transaction to Rollback instead of
                            // Commit.
                            foreach (ICSqlCommand cmdExcu in field)
                            {
                                AllCnt++;
                                int ret = cmdExcu.ExecuteNonQuery(st);
                                if (0 >= ret)
                                {
                                    break;
                                }
                                OkCnt++;
                            }
                            // The two counters match only when every queued command affected a
                            // row. Validate has already required at least one complete line before
                            // Touroku gets here.
                            if (AllCnt == OkCnt)
                            {
                                st.Commit();
                            }
                            else
                            {
                                st.Rollback();
                            }
                        }
                        catch (SqlException ex)
                        {
                            st.Rollback();
                            if (ICSqlClient.IsErrorDuplicateKey(ex))
                            {
                                ICCommons.ShowDupeNoMessageBox();
                                return false;
                            }
                            else
                            {
                                ICCommons.ShowInsertErrorMessageBox();
                                throw;
                            }
                        }
                        catch
                        {
                            st.Rollback();
                            ICCommons.ShowInsertErrorMessageBox();
                            throw;
                        }
                    }
                }
                finally
                {
                    cn.Close();
                }
            }
            return true;
        }
        private void Upd_data()
        {
            var cmdArr = new System.Collections.ArrayList();
            int AllCnt = 0;
            int OkCnt = 0;
            for (int i = 1; i <= 6; i++)
            {
                bool hit = false;
                #region 主キーチェック
                ICSqlCommand syukinchk = ICSqlClient.CreateBuilder();
                var sb2 = new System.Text.StringBuilder();
                sb2.Append(" SELECT COUNT(1) FROM t_receipt");
                sb2.Append(" WHERE receiptNO = @s_no AND detailsNO = @s_deno;");
                syukinchk.AppendQuery(sb2.ToString());
                syukinchk.AddParameter("@s_no", tb_no.Text);
                syukinchk.AddParameter("@s_deno", i);
                // The existence check opens its own connection for each line, so up to six reads
                // happen before the write transaction starts.
                using (SqlConnection syukincn = ICSqlClient.CreateConnection())
                {
                    syukincn.Open();
                    try
                    {
                        SqlDataReader syukindr = syukinchk.ExecuteReader(syukincn);
                        syukindr.Read();
                        int count;
                        int.TryParse(syukindr[0].ToString(), out count);
                        if (count > 0)
                        {
                            hit = true;
                        }
                    }
                    finally
                    {
                        syukincn.Close();
                    }
                }
                #endregion

                // True when the line holds both a type and an amount.
                bool hasData = Chk_Rowdata(i);
                {
                    #region SQLコマンド登録処理
                    ICSqlCommand syukincmdExce = ICSqlClient.CreateBuilder();
                    var sb = new System.Text.StringBuilder();
                    //項目更新
                    if (hit)
                    {
                        if (hasData)
                        {
                            sb.Append(" UPDATE t_receipt ");
                            sb.Append("SET receiptdate = @rdate");
                            sb.Append(", claimCD = @ccd");
                            sb.Append(", dealdiv = @div");
                            sb.Append(", biko = @biko");
                            sb.Append(", billno = @bill");
                            sb.Append(", duedate = @duedate");
                            sb.Append(", price = @price");
                            sb.Append(", sdate = @sdate");
                            sb.Append(", claimserial = @serial");
                            sb.Append(", udate = GETDATE()");
                            // Clearing ddate brings back a line deleted in an earlier save, which
                            // is why the existence check does not filter on ddate.
                            sb.Append(", ddate = null");
                            sb.Append(" WHERE receiptNO = @s_cd");
                            sb.Append(" AND detailsNO = @s_deno;");

                            syukincmdExce.AppendQuery(sb.ToString());
                            syukincmdExce.AddParameter("@s_cd", tb_no.Text);
                            syukincmdExce.AddParameter("@s_deno", i);

                            syukincmdExce.AddParameter("@rdate", tbNengappi.Text);
                            syukincmdExce.AddParameter("@ccd", ICCommonQuery.GetClientCD(tb_scd));
                            syukincmdExce.AddParameter("@biko", tbBiko.Text);
                            syukincmdExce.AddParameter("@sdate", ICContext.ShoriBi);
                            syukincmdExce.AddParameter("@serial", tbSerial.Text);

                            syukincmdExce.AddParameter("@div", _torihiki[i - 1].Text);
                            syukincmdExce.AddParameter("@bill", _tegatano[i - 1].Text);
                            syukincmdExce.AddParameter("@duedate", _manki[i - 1].Text);
                            syukincmdExce.AddParameter("@price", _kingaku[i - 1].Text);

                        }
                    }
                    //項目削除
                    if (hit && !hasData)
                    {
                        // A soft delete keeps the row and its price. Upd_sime sums only rows with
                        // ddate NULL, so the amount drops out of the collected total.
                        sb.Append(" UPDATE t_receipt ");
                        sb.Append("SET ddate = GETDATE()");
                        sb.Append(", sdate = @sdate");
                        sb.Append(", udate = GETDATE()");
                        sb.Append(" WHERE receiptNO = @saleNO");
                        sb.Append(" AND detailsNO = @detailsNO;");

                        syukincmdExce.AppendQuery(sb.ToString());
                        syukincmdExce.AddParameter("@saleNO", tb_no.Text);
                        syukincmdExce.AddParameter("@detailsNO", i);
                        syukincmdExce.AddParameter("@sdate", ICContext.ShoriBi);

                    }

                    //項目再登録
                    if (!hit)
                    {
                        if (hasData)
                        {
                            sb.Append(" INSERT INTO t_receipt");
                            sb.Append(" ( receiptNO, detailsNO, receiptdate, claimCD, dealdiv, billno, duedate, price, biko, sdate, csdate,claimserial,cdate,    udate,    ddate) VALUES ");
                            sb.Append(" (@receiptNO,@detailsNO,@receiptdate,@claimCD,@dealdiv,@billno,@duedate,@price,@biko,@sdate,@sdate,@claimserial,GETDATE(),GETDATE(),NULL);");

                            syukincmdExce.AppendQuery(sb.ToString());
                            syukincmdExce.AddParameter("@receiptNO", tb_no.Text);
                            syukincmdExce.AddParameter("@detailsNO", i);
                            syukincmdExce.AddParameter("@receiptdate", tbNengappi.Text);
                            syukincmdExce.AddParameter("@claimCD", ICCommonQuery.GetClientCD(tb_scd));
                            syukincmdExce.AddParameter("@biko", tbBiko.Text);
                            syukincmdExce.AddParameter("@sdate", ICContext.ShoriBi);
                            syukincmdExce.AddParameter("@claimserial", tbSerial.Text);
                            syukincmdExce.AddParameter("@dealdiv", _torihiki[i - 1].Text);
                            syukincmdExce.AddParameter("@billno", _tegatano[i - 1].Text);
                            syukincmdExce.AddParameter("@duedate", _manki[i - 1].Text);
                            syukincmdExce.AddParameter("@price", _kingaku[i - 1].Text);
                        }
                    }

                    #endregion
                    // Only the three branches above put SQL into the command. For a line that is
                    // neither stored nor filled it stays empty, and this test keeps it out of the
                    // batch.
                    if (hit || hasData)
                    {
                        cmdArr.Add(syukincmdExce);
                    }
                }
            }
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    using (SqlTransaction st = cn.BeginTransaction())
                    {
                        try
                        {
                            foreach (ICSqlCommand cmdExcu in cmdArr)
                            {
                                AllCnt++;
                                // As in Ins_data, a statement that affects no row ends the loop
                                // and rolls everything back. Unlike Ins_data, any exception,
                                // duplicate key included, shows the insert error and is rethrown.
                                int ret = cmdExcu.ExecuteNonQuery(st);
                                if (0 >= ret)
                                {
                                    break;
                                }
                                OkCnt++;
                            }
                            if (AllCnt == OkCnt)
                            {
                                st.Commit();
                            }
                            else
                            {
                                st.Rollback();
                            }
                        }
                        catch
                        {
                            st.Rollback();
                            ICCommons.ShowInsertErrorMessageBox();
                            throw;
                        }
                    }
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        /// <summary>
        /// Deletes the whole payment tb_no by stamping ddate and the processing date on every
        /// detail row in one transaction. Already-deleted rows are stamped again, since the WHERE
        /// clause has no ddate filter. When no row matches, the transaction is rolled back and the
        /// delete error is shown; exceptions are rethrown after rollback.
        /// </summary>
        private void Dlt_data()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            var sb = new System.Text.StringBuilder();
            sb.Append(" UPDATE t_receipt ");
            sb.Append("SET ddate = GETDATE(), sdate=@sdate ");
            sb.Append("WHERE receiptNO = @dno;");
            cmd.AppendQuery(sb.ToString());
            cmd.AddParameter("@dno", tb_no.Text);
            cmd.AddParameter("@sdate", ICContext.ShoriBi);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    int ret;
                    using (SqlTransaction st = cn.BeginTransaction())
                    {
                        try
                        {
                            ret = cmd.ExecuteNonQuery(st);
                            if (0 < ret)
                            {
                                st.Commit();
                            }
                            else
                            {
                                st.Rollback();
                                ICCommons.ShowDeleteErrorMessageBox();
                            }
                        }
                        catch
                        {
                            st.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        /// <summary>
        /// Adds the summed active receipt prices for the current client and serial to the deposit
        /// box and takes them off the balance box. For example, deposit 1000, balance 5000 and a
        /// sum of 300 give 1300 and 4700. When the SUM is NULL, its text is empty, TryParse leaves
        /// d2 at 0, and both boxes keep their values.
        /// </summary>
        public void Nyuzan_serch()
        {
            if (string.IsNullOrEmpty(tb_scd.Text) || string.IsNullOrEmpty(tbSerial.Text))
            {
                tb_seinm.Text = string.Empty;
            }
            ICSqlCommand cmdexcel = ICSqlClient.CreateBuilder();
            var sb = new System.Text.StringBuilder();
            sb.Append("SELECT");
            sb.Append(" SUM(price) as price");
            sb.Append(" From t_receipt");
            sb.Append(" Where ddate is null");
            sb.Append(" And   claimCD = @scd");
            sb.Append(" And   claimserial = @serial");
            cmdexcel.AppendQuery(sb.ToString());
            cmdexcel.AddParameter("@scd", ICCommonQuery.GetClientCD(tb_scd));
            cmdexcel.AddParameter("@serial", tbSerial.Text);
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    var dr = cmdexcel.ExecuteReader(cn);
                    if (!dr.HasRows)
                    {
                        // ない場合は条件クリア
                        tb_scd.ICSetValue(string.Empty);
                        return;
                    }
                    dr.Read();
                    string s2 = dr[0].ToString();
                    decimal d2;
                    decimal.TryParse(s2, out d2);

                    string a = tb_nyukingaku.Text;
                    decimal d3;
                    decimal.TryParse(a, out d3);

                    string s3 = tb_zankin.Text;
                    decimal d4;
                    decimal.TryParse(s3, out d4);

                    d3 += d2;
                    d4 -= d2;

                    tb_nyukingaku.ICSetValue(d3);
                    tb_zankin.ICSetValue(d4);
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        /// <summary>
        /// Writes the collected amount for the current client and serial into b_Bundle. The amount
        /// is the sum of active receipt prices (0 when there are none). It also sets collectzumif
        /// to 1 when unetprofit+tax minus colleced is exactly 0, and to 0 otherwise. In edit mode
        /// with a changed client or serial, it also subtracts the old total from the previous
        /// bundle and recomputes that bundle's flag. It must run after the receipt rows are written
        /// so the SUM includes them. For example, 10000+1000 against receipts 5000 and 6000 gives
        /// colleced 11000 and flag 1.
        /// </summary>
        public void Upd_sime()
        {
            decimal a = 0;
            using (var cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    #region "入金額算出
                    ICSqlCommand cmdexcel = ICSqlClient.CreateBuilder();
                    var sb = new System.Text.StringBuilder();
                    sb.Append("SELECT");
                    // ISNULL makes a client and serial with no active receipts write 0 rather than
                    // NULL into colleced.
                    sb.Append(" ISNULL(SUM(price), 0) as price");
                    sb.Append(" From t_receipt");
                    sb.Append(" Where claimCD = @scd");
                    sb.Append(" AND   claimserial = @serial");
                    sb.Append(" AND   ddate IS NULL ");
                    cmdexcel.AppendQuery(sb.ToString());
                    cmdexcel.AddParameter("@scd", ICCommonQuery.GetClientCD(tb_scd));
                    cmdexcel.AddParameter("@serial", tbSerial.Text);
                    using (SqlDataReader dr = cmdexcel.ExecuteReader(cn))
                    {
                        if (!dr.HasRows)
                        {
                            // ない場合は条件クリア
                            tb_scd.ICSetValue(string.Empty);
                            return;
                        }
                        dr.Read();
                        string s2 = dr[0].ToString();
                        decimal.TryParse(s2, out a);
                        dr.Close();
                    }
                    #endregion
                    #region "入金集計内データ更新
                    {
                        Smart.NorlaRo.ICSqlCommand cmd = Smart.NorlaRo.ICSqlClient.CreateBuilder();
                        var sbUpd = new System.Text.StringBuilder();
                        sbUpd.Append("UPDATE b_Bundle");
                        sbUpd.Append(" SET colleced = @nyukin");
                        sbUpd.Append(" Where claimclientCD = @scd");
                        sbUpd.Append(" AND   claimserial = @serial;");
                        sbUpd.Append(" UPDATE b_Bundle");
                        // This second statement runs after the first one in the same batch, so the
                        // flag is computed from the colleced value just written.
                        sbUpd.Append(" SET collectzumif = CASE  WHEN unetprofit + tax - colleced = 0 THEN 1 ELSE 0 END ");
                        sbUpd.Append(" Where claimclientCD = @scd");
                        sbUpd.Append(" AND   claimserial = @serial;");
                        // The old boxes hold the client and serial as loaded by FillData, so a
                        // difference means the payment was moved to another claim. New entries
                        // skip this because no earlier total was ever added to a bundle. The same
                        // test is repeated below so the @..._old parameters are added exactly when
                        // this SQL uses them.
                        if (!tb_scd.Text.Equals(tb_scd_old.Text) || !tbSerial.Text.Equals(tbSerial_old.Text))
                        {
                            if (!IsSinkiMode())
                            {
                                sbUpd.Append("UPDATE b_Bundle");
                                // The previous bundle is corrected by taking away the whole old
                                // total rather than by re-summing, so any other receipts against
                                // it stay counted.
                                sbUpd.Append(" SET colleced = colleced - @nyukin_old");
                                sbUpd.Append(" Where claimclientCD = @scd_old");
                                sbUpd.Append(" AND   claimserial = @serial_old;");
                                sbUpd.Append(" UPDATE b_Bundle");
                                sbUpd.Append(" SET collectzumif = CASE  WHEN unetprofit + tax - colleced = 0 THEN 1 ELSE 0 END ");
                                sbUpd.Append(" Where claimclientCD = @scd_old");
                                sbUpd.Append(" AND   claimserial = @serial_old;");
                            }
                        }
                        cmd.AppendQuery(sbUpd.ToString());
                        cmd.AddParameter("@scd", ICCommonQuery.GetClientCD(tb_scd));
                        cmd.AddParameter("@serial", tbSerial.Text);
                        cmd.AddParameter("@nyukin", a);
                        if (!tb_scd.Text.Equals(tb_scd_old.Text) || !tbSerial.Text.Equals(tbSerial_old.Text))
                        {
                            if (!IsSinkiMode())
                            {
                                cmd.AddParameter("@scd_old", ICCommonQuery.GetClientCD(tb_scd_old));
                                cmd.AddParameter("@serial_old", tbSerial_old.Text);
                                // tb_total_old is filled in btnKensaku_Click from the total shown
                                // when the payment was loaded, and is passed as text.
                                cmd.AddParameter("@nyukin_old", tb_total_old.Text);
                            }

                        }
                        using (SqlTransaction st = cn.BeginTransaction())
                        {
                            try
                            {
                                cmd.ExecuteNonQuery(st);
                                st.Commit();
                            }
                            catch
                            {
                                st.Rollback();
                                ICCommons.ShowUpdateErrorMessageBox();
                                throw;
                            }
                        }
                    }
                    #endregion
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Returns true when an active b_Bundle row for the client has an edate-to-pdate range
        /// containing the entered payment date, both ends inclusive. It counts the matches and
        /// returns true for any count above 0.
        /// </summary>
        private bool Shimari_chk()
        {
            ICSqlCommand cmdexcel = ICSqlClient.CreateBuilder();
            var sb = new System.Text.StringBuilder();
            sb.Append("SELECT");
            sb.Append(" Count(1) ");
            sb.Append(" From b_Bundle ");
            sb.Append(" Where @uri >= edate ");
            sb.Append(" AND @uri <= pdate ");
            sb.Append(" AND b_Bundle.claimclientCD = @tcd");
            sb.Append(" AND ddate IS NULL ");
            cmdexcel.AppendQuery(sb.ToString());
            cmdexcel.AddParameter("@tcd", ICCommonQuery.GetClientCD(tb_scd));
            cmdexcel.AddParameter("@uri", tbNengappi.Text);
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader cmddr = cmdexcel.ExecuteReader(cn);
                    cmddr.Read();
                    string s = cmddr[0].ToString();
                    int d2;
                    int.TryParse(s, out d2);

                    if (0 < d2)
                    {
                        return true;
                    }
                }
                finally
                {
                    cn.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the selected date's year and month, as "yyyy/MM" text, match the month
        /// of any c_Monthly edate; the day is ignored. A date must be selected, because .Value on
        /// an empty nullable DateTime throws InvalidOperationException.
        /// </summary>
        private bool CheckGetuziShime(ICDatePicker icdp)
        {
            DataTable dt = new DataTable();
            // Both sides are compared as "yyyy/MM" text, built here in .NET and in the query with
            // FORMAT, so the match is exact string equality of year and month.
            string date = icdp.SelectedDate.Value.ToString("yyyy/MM");
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            var query = @"
SELECT
	t1.sDate
FROM
	(
	SELECT 
		DISTINCT 
		Format(edate,'yyyy/MM') AS sDate
	FROM 
		c_Monthly
	) AS t1
WHERE
	t1.sDate = @sDate
";
            cmd.AppendQuery(query);
            cmd.AddParameter("@sDate", date);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    dt.Load(cmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns true when an active b_Bundle row for claimclientCD has edate on or before the
        /// selected day and pdate on or after it, meaning the day lies inside a claim period. Like
        /// CheckGetuziShime, it needs a selected date.
        /// </summary>
        private bool CheckSeikyuShime(ICDatePicker icdp , string claimclientCD)
        {
            DataTable dt = new DataTable();
            string date = icdp.SelectedDate.Value.ToString("yyyy/MM/dd");
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            var query = @"
SELECT
	claimclientCD
	,edate
	,pdate
FROM
	b_Bundle
WHERE
	ddate is null
	AND claimclientCD = @claimclientCD
	AND edate <= @date
	AND pdate >= @date
";
            cmd.AppendQuery(query);
            cmd.AddParameter("@claimclientCD", claimclientCD);
            cmd.AddParameter("@date", date);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    dt.Load(cmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Only builds the XAML tree. The line arrays and new-entry state come later from
        /// Initialize, which calls Init_Sinki.
        /// </summary>
        public NyukinNyuryoku()
        {
            this.InitializeComponent();
        }

        #region" イベント



        #region"キャンセルボタン
        /// <summary>
        /// Cancel goes back to the previous page. _btnFlg is lowered in finally, including when the
        /// duplicate-key check returns early.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;

                NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }


        }
        #endregion

        #region "初期化処理

        /// <summary>
        /// Puts the page into new-entry mode: it clears the content region, disables delete and
        /// sets the date to the processing date. It also rebuilds the four line arrays, which every
        /// row-indexed method relies on. IsSinkiMode reads tb_no, so this mode holds only while
        /// tb_no is empty.
        /// </summary>
        private void Init_Sinki()
        {
            ICCommons.ClearRecur(this.gdContrntsRegion);

            this.lbPageTitleControl.Content = " 入 金 入 力 (新規登録) ";

            this.btnSakujo.IsEnabled = false;
            this.btnKaisyu.IsEnabled = true;
            this.btnTouroku.IsEnabled = true;

            this.tbNengappi.ICSetValue(ICContext.ShoriBi);
            this.tb_scd.Focus();
            _torihiki = new ICTextBox[] { this.divTorihiki01, this.divTorihiki02, this.divTorihiki03, this.divTorihiki04, this.divTorihiki05, this.divTorihiki06 };
            _tegatano = new ICTextBox[] { this.tb_tegata1, this.tb_tegata2, this.tb_tegata3, this.tb_tegata4, this.tb_tegata5, this.tb_tegata6 };
            _manki = new ICDatePicker[] { this.tb_manki1, this.tb_manki2, this.tb_manki3, this.tb_manki4, this.tb_manki5, this.tb_manki6 };
            _kingaku = new ICTextBox[] { this.tb_kingaku1, this.tb_kingaku2, this.tb_kingaku3, this.tb_kingaku4, this.tb_kingaku5, this.tb_kingaku6 };

        }

        /// <summary>
        /// Switches to edit mode after FillData has filled tb_no. Nothing is cleared, and delete is
        /// enabled along with the claim picker and save buttons.
        /// </summary>
        private void Init_Henko()
        {
            this.lbPageTitleControl.Content = " 入 金 入 力 (変更・削除) ";

            this.btnSakujo.IsEnabled = true;
            this.btnKaisyu.IsEnabled = true;
            this.btnTouroku.IsEnabled = true;
            this.tb_scd.Focus();
        }

        #endregion
        /// <summary>
        /// Refreshes the client name and clears the claim summary and serial when the client
        /// changes. ClearKaisyu also empties tbSerial_old, so its value is saved and put back.
        /// Upd_sime can then still find the previously saved bundle; for example, after loading
        /// serial 5, changing the client leaves tbSerial_old at 5.
        /// </summary>
        private void tb_scd_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetClientRNameOnly(this.tb_scd, this.tb_seinm);
            var tmp = tbSerial_old.Text;
            ClearKaisyu();
            tbSerial_old.Text = tmp;
        }
        /// <summary>
        /// Every call, including the ones after a completed save or delete in Sinki, Henko and
        /// Sakujo, resets the page to new-entry mode before the base initialization runs.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            Init_Sinki();
            return base.Initialize(obj);
        }

        /// <summary>
        /// Each division box shows the name for its code in the matching divname box on the same
        /// line.
        /// </summary>
        private void divTorihiki01_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki01, this.divname1);
        }

        private void divTorihiki02_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki02, this.divname2);
        }

        private void divTorihiki03_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki03, this.divname3);
        }

        private void divTorihiki04_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki04, this.divname4);
        }

        private void divTorihiki05_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki05, this.divname5);
        }

        private void divTorihiki06_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetNyukinTorihikiName(this.divTorihiki06, this.divname6);
        }

        /// <summary>
        /// Any change to one of the six amounts recalculates tb_total through Calc_Total.
        /// </summary>
        private void tb_kingaku1_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        private void tb_kingaku2_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();

        }

        private void tb_kingaku3_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();

        }

        private void tb_kingaku4_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        private void tb_kingaku5_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        private void tb_kingaku6_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// Three gates in order: the control validators on inputArea, the database checks in
        /// Vali_All, and at least one complete line. The first failure returns false. Touroku stops
        /// at false before any date-lock check or confirmation.
        /// </summary>
        private bool Validate()
        {
            if (!ICValidatorBase.Validate(this.inputArea))
            {
                return false;
            }
            if (!Vali_All())
            {
                return false;
            }
            if (!Chk_Rowdata(1) && !Chk_Rowdata(2) && !Chk_Rowdata(3) && !Chk_Rowdata(4) && !Chk_Rowdata(5) && !Chk_Rowdata(6))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs every database-backed check on one shared connection and stops at the first
        /// failure. The checks are: the claim client, all six divisions against division kind 16,
        /// each line's division and amount being both filled or both empty, and at least one
        /// division filled.
        /// </summary>
        private bool Vali_All()
        {
            using (var cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    if (!ICCommons.IsValidNO_ClaimClient(cn, tb_scd, "請求先")) { return false; }

                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki01, "取引区分")) { return false; }
                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki02, "取引区分")) { return false; }
                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki03, "取引区分")) { return false; }
                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki04, "取引区分")) { return false; }
                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki05, "取引区分")) { return false; }
                    if (!ICCommons.IsValidDivCD(cn, 16, divTorihiki06, "取引区分")) { return false; }

                    //1
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki01, tb_kingaku1))
                    {
                        return false;
                    }
                    // 2
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki02, tb_kingaku2))
                    {
                        return false;
                    }

                    //3
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki03, tb_kingaku3))
                    {
                        return false;
                    }

                    //4
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki04, tb_kingaku4))
                    {
                        return false;
                    }
                    //5
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki05, tb_kingaku5))
                    {
                        return false;
                    }
                    //6
                    if (!ValidateToriAndKingakuShowMessage(divTorihiki06, tb_kingaku6))
                    {
                        return false;
                    }
                    //入力有無チェック
                    bool clearFlg = false;
                    //1
                    clearFlg = string.IsNullOrEmpty(divTorihiki01.Text) ? false : true;
                    //2
                    if (!clearFlg)
                    {
                        clearFlg = string.IsNullOrEmpty(divTorihiki02.Text) ? false : true;
                    }

                    //3
                    if (!clearFlg)
                    {
                        clearFlg = string.IsNullOrEmpty(divTorihiki03.Text) ? false : true;
                    }

                    //4
                    if (!clearFlg)
                    {
                        clearFlg = string.IsNullOrEmpty(divTorihiki04.Text) ? false : true;
                    }
                    //5
                    if (!clearFlg)
                    {
                        clearFlg = string.IsNullOrEmpty(divTorihiki05.Text) ? false : true;
                    }
                    //6
                    if (!clearFlg)
                    {
                        clearFlg = string.IsNullOrEmpty(divTorihiki06.Text) ? false : true;
                    }
                    if (!clearFlg)
                    {
                        divTorihiki01.Focus();
                        ICCommons.ShowRequireMessageBox("入金データ");
                        return false;
                    }
                    return true;
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        //どちらかが空白でエラー時メッセージを出力
        private bool ValidateToriAndKingakuShowMessage(ICTextBox tb1, ICTextBox tb2)
        {
            bool div = string.IsNullOrEmpty(tb1.Text) ? false : true;
            bool kin = string.IsNullOrEmpty(tb2.Text) ? false : true;
            if (div)
            {
                if (kin)
                {
                    return true;
                }
            }
            if (!div && !kin)
            {
                return true;
            }
            if (!div)
            {
                ICTextBox icBox;
                icBox = tb1;
                icBox.IsValid = false;
                ICCommons.ShowRequireErrorMessageBox();
                icBox.Focus();
                return false;
            }
            ICTextBox icBox2 = tb2;
            icBox2.IsValid = false;
            ICCommons.ShowRequireErrorMessageBox();
            icBox2.Focus();
            return false;
        }


        /// <summary>
        /// 行単位の入力確認
        /// </summary>
        /// <param name="ai_row">行番号</param>
        /// <returns></returns>
        private bool Chk_Rowdata(int ai_row)
        {
            // A line counts as complete only when its division and amount are both non-empty; bill
            // number and due date are ignored. A row number outside 1 to 6 matches no branch and
            // returns false. Ins_data, Upd_data and Validate all use this to decide which lines
            // exist.
            if (1 == ai_row)
            {
                if (string.Empty != divTorihiki01.Text && string.Empty != tb_kingaku1.Text)
                {
                    return true;
                }
            }
            if (2 == ai_row)
            {
                if (string.Empty != divTorihiki02.Text && string.Empty != tb_kingaku2.Text)
                {
                    return true;
                }
            }
            if (3 == ai_row)
            {
                if (string.Empty != divTorihiki03.Text && string.Empty != tb_kingaku3.Text)
                {
                    return true;
                }
            }
            if (4 == ai_row)
            {
                if (string.Empty != divTorihiki04.Text && string.Empty != tb_kingaku4.Text)
                {
                    return true;
                }
            }
            if (5 == ai_row)
            {
                if (string.Empty != divTorihiki05.Text && string.Empty != tb_kingaku5.Text)
                {
                    return true;
                }
            }
            if (6 == ai_row)
            {
                if (string.Empty != divTorihiki06.Text && string.Empty != tb_kingaku6.Text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The F2 key clears whichever detail line holds focus, guarded by the same duplicate-press
        /// check as the other buttons.
        /// </summary>
        private void btnF2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                Clr_row();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void Clr_row()
        {
            // A line is cleared when any of its four inputs has focus. Its division name is
            // cleared too, and focus passes through the amount box and ends on the division box.
            if (divTorihiki01.IsFocused || tb_tegata1.IsFocused || tb_manki1.IsFocused || tb_kingaku1.IsFocused)
            {
                divTorihiki01.ICSetValue(string.Empty);
                tb_tegata1.ICSetValue(string.Empty);
                tb_manki1.ICSetValue(string.Empty);
                tb_kingaku1.ICSetValue(string.Empty);
                divname1.ICSetValue(string.Empty);
                tb_kingaku1.Focus();
                divTorihiki01.Focus();
            }
            if (divTorihiki02.IsFocused || tb_tegata2.IsFocused || tb_manki2.IsFocused || tb_kingaku2.IsFocused)
            {
                divTorihiki02.ICSetValue(string.Empty);
                tb_tegata2.ICSetValue(string.Empty);
                tb_manki2.ICSetValue(string.Empty);
                tb_kingaku2.ICSetValue(string.Empty);
                divname2.ICSetValue(string.Empty);
                tb_kingaku2.Focus();
                divTorihiki02.Focus();
            }
            if (divTorihiki03.IsFocused || tb_tegata3.IsFocused || tb_manki3.IsFocused || tb_kingaku3.IsFocused)
            {
                divTorihiki03.ICSetValue(string.Empty);
                tb_tegata3.ICSetValue(string.Empty);
                tb_manki3.ICSetValue(string.Empty);
                tb_kingaku3.ICSetValue(string.Empty);
                divname3.ICSetValue(string.Empty);
                tb_kingaku3.Focus();
                divTorihiki03.Focus();
            }
            if (divTorihiki04.IsFocused || tb_tegata4.IsFocused || tb_manki4.IsFocused || tb_kingaku4.IsFocused)
            {
                divTorihiki04.ICSetValue(string.Empty);
                tb_tegata4.ICSetValue(string.Empty);
                tb_manki4.ICSetValue(string.Empty);
                tb_kingaku4.ICSetValue(string.Empty);
                divname4.ICSetValue(string.Empty);
                tb_kingaku4.Focus();
                divTorihiki04.Focus();
            }
            if (divTorihiki05.IsFocused || tb_tegata5.IsFocused || tb_manki5.IsFocused || tb_kingaku5.IsFocused)
            {
                divTorihiki05.ICSetValue(string.Empty);
                tb_tegata5.ICSetValue(string.Empty);
                tb_manki5.ICSetValue(string.Empty);
                tb_kingaku5.ICSetValue(string.Empty);
                divname5.ICSetValue(string.Empty);
                tb_kingaku5.Focus();
                divTorihiki05.Focus();
            }
            if (divTorihiki06.IsFocused || tb_tegata6.IsFocused || tb_manki6.IsFocused || tb_kingaku6.IsFocused)
            {
                divTorihiki06.ICSetValue(string.Empty);
                tb_tegata6.ICSetValue(string.Empty);
                tb_manki6.ICSetValue(string.Empty);
                tb_kingaku6.ICSetValue(string.Empty);
                divname6.ICSetValue(string.Empty);
                tb_kingaku6.Focus();
                divTorihiki06.Focus();
            }
        }
        #region"請求先検索ボタン
        /// <summary>
        /// Opens the claim-client search dialog for tb_scd, unless another button handler already
        /// holds _btnFlg.
        /// </summary>
        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }
            try
            {
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;
                ICCommons.ShowDialogSeikyusakiKensaku(this.tb_scd);
            }
            finally
            {
                _btnFlg = false;
            }

        }
        #endregion



        #region"請求先　上ボタン押下時処理
        private void tbSeikyuNO_KeyUp(object sender, KeyEventArgs e)
        {

            // Pressing Up in the client box opens the same search dialog for that box.
            if (ICCommons.IsKeyDown_Up(e))
            {
                //請求先検索画面へ遷移
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
            }

        }
        #endregion





        #region"日付チェンジイベント
        private void tbNengappi_ICValueChanged(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// 入金チェック
        /// </summary>
        /// <returns></returns>
        private bool chk_nyuzan()
        {
            //合計額算出
            Calc_Total();
            decimal zandaka;
            decimal.TryParse(tb_zankin.Text, out zandaka);

            decimal nyukin;
            decimal.TryParse(tb_nyukingaku.Text, out nyukin);

            decimal even;
            decimal.TryParse(tb_total.Text, out even);

            return false;
        }
        private void divTorihiki_TextChanged(TextBox divTorihiki, TextBox tb_tegata, TextBox tb_manki)
        {
        }

        private void divTorihiki01_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }


        private void divTorihiki02_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void divTorihiki03_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void divTorihiki04_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void divTorihiki05_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void divTorihiki06_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }
        #region"フォーカス取得・マウスダブルクリックイベント
        /// <summary>
        /// Selecting all text on focus means typing replaces the whole amount instead of adding to
        /// it.
        /// </summary>
        private void tb_kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        //フォーカス取得・マウスダブルクリックイベント
        private void tb_kingaku_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        #endregion
        /// <summary>
        /// Each line's delete button clears that line's four inputs through ClearOneGyo.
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
        /// Turns a 1-based line number into an array index; numbers below 1 are ignored. Callers
        /// pass 1 to 6, because a larger number would index past the four arrays.
        /// </summary>
        private void ClearOneGyo(int row)
        {
            if (row < 1)
            {
                return;
            }
            SetDbdata2Screen(row - 1, null);
        }

        #endregion

        #region" ボタン

        /// <summary>
        /// The header back button runs the same guarded handler as the footer back button.
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// Opens the configured help location with Process.Start. The wait cursor is restored in
        /// finally even if the start throws.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Loads an existing payment picked in NyukinKensaku, which gets the current client text.
        /// The summary is cleared first, then FillData fills the header and lines. Seikyu_search
        /// refreshes the claim summary, and Init_Henko switches to edit mode. A cancelled dialog or
        /// a row without receiptNO leaves the screen untouched.
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;

                #region "検索
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;
                var dr = NyukinKensaku.ShowDialog(this.tb_scd.Text);

                if (dr == null || DBNull.Value == dr["receiptNO"])
                {
                    return;
                }
                this.ClearKaisyu();
                this.FillData(this.Detail_serch(dr["receiptNO"].ToString()));
                this.Seikyu_search(this.tb_scd, this.tbSerial);
                this.Init_Henko();
                // The total as it stands after the lines were filled becomes the old total.
                // Upd_sime takes it off the previous bundle if the client or serial is changed
                // before saving.
                this._oldTotalPrice = this.tb_total.DecimalValue();
                this.tb_total_old.Text = this._oldTotalPrice.ToString();

                //月次集計ロック前データの場合
                if (this.CheckGetuziShime(this.tbNengappi))
                {
                    MessageBox.Show("月次集計済みのデータです" + "\n" + "変更・削除は出来ません");
                    this.btnSakujo.IsEnabled = false;
                    this.btnKaisyu.IsEnabled = false;
                    this.btnTouroku.IsEnabled = false;
                    return;
                }
                //締めデータチェック
                bool shimeFlg = CheckSeikyuShime(this.tbNengappi, ICCommonQuery.GetClaimClientCD(tb_scd));
                if (shimeFlg)
                {
                    MessageBox.Show("請求締済みのデータです" + "\n" + "変更・削除は出来ません");
                    this.btnSakujo.IsEnabled = false;
                    this.btnKaisyu.IsEnabled = false;
                    this.btnTouroku.IsEnabled = false;
                    return;
                }
                #endregion
            }
            finally
            {
                this._btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Fills the client and serial from a claim picked in KaisyuKensaku, then loads its
        /// summary.
        /// </summary>
        private void btnKaisyu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                #region "検索
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;
                var dr = KaisyuKensaku.ShowDialog(this.tb_scd.Text);

                if (dr == null || DBNull.Value == dr["serial"])
                {
                    return;
                }
                // Setting tb_scd raises its change handler, which clears the serial and the old
                // serial. tbSerial_old is saved here and put back so the previously loaded serial
                // survives both sets.
                var tmp = this.tbSerial_old.Text;
                // The first set stores the client code from the claim row. The second replaces it
                // with the client number that GetClientNO looks up from the box, which is the form
                // tb_scd normally holds.
                this.tb_scd.ICSetValue(dr["claimCD"]);
                this.tb_scd.ICSetValue(ICCommonQuery.GetClientNO(this.tb_scd));
                this.tbSerial_old.Text = tmp;
                this.tbSerial.ICSetValue(dr["serial"]);
                this.Seikyu_search(this.tb_scd, this.tbSerial);
                this._oldTotalPrice = this.tb_total.DecimalValue();
                this.tbNengappi.Focus();
                #endregion
            }
            finally
            {
                this._btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The delete button runs Sakujo under the duplicate-press guard and wait cursor.
        /// </summary>
        private void btnSakujo_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;

                #region "削除
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;
                this.Sakujo();
                #endregion
            }
            finally
            {
                this._btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first makes the previously focused input lose focus
            // before its value is read.
            btnTouroku.Focus();

            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;

                #region "登録

                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }
                _btnFlg = true;
                this.Touroku();
                #endregion
            }
            finally
            {
                // Clearing _btnFlg is queued on the dispatcher instead of done at once, so the
                // flag stays set until this handler and anything it ran synchronously have
                // finished.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this._btnFlg = false;
                }));
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The clear button resets the screen to new-entry mode through Init_Sinki.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                this.Init_Sinki();
            }
            finally
            {
                this._btnFlg = false;
            }
        }

        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // 二重処理防止
                if (IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// Save path in order: validation, the month lock, the claim-period lock, and the
        /// add/modify confirmation. The mode flags passed to the confirmation come from
        /// IsSinkiMode. A new entry then goes to Sinki, and an existing one to Henko.
        /// </summary>
        private void Touroku()
        {
            if (!Validate())
            {
                return;
            }

            if (this.CheckGetuziShime(this.tbNengappi))
            {
                this.tbNengappi.Focus();
                MessageBox.Show("月次集計済みの入金日です" + "\n" + "登録は出来ません");
                return ;
            }

            bool shimeFlg = CheckSeikyuShime(this.tbNengappi, ICCommonQuery.GetClaimClientCD(tb_scd));
            if (shimeFlg)
            {
                this.tbNengappi.Focus();
                MessageBox.Show("請求締済みの請求先と入金日です" + "\n" + "登録は出来ません");
                return;
            }

            bool isSinki = IsSinkiMode();
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(isSinki, !isSinki, false))
            {
                return;
            }

            if (isSinki)
            {
                Sinki();
                return;
            }
            Henko();
        }

        /// <summary>
        /// The bundle update and the reset happen only when the insert returned true. After a
        /// duplicate number, the entered data stays on screen.
        /// </summary>
        private void Sinki()
        {
            bool result = this.Ins_data();
            if (result)
            {
                this.Keshikomi();
                this.Initialize();
                ICCommons.ShowCompleteMessageBox();
            }
        }
        /// <summary>
        /// Upd_data rethrows database errors, so Keshikomi, the reset and the completion message
        /// are skipped when it throws.
        /// </summary>
        private void Henko()
        {

            this.Upd_data();
            this.Keshikomi();
            this.Initialize();
            ICCommons.ShowCompleteMessageBox();
        }
        /// <summary>
        /// After confirmation, every line of the payment is soft-deleted. Keshikomi then re-sums
        /// the bundle, and the deleted prices drop out because their ddate is now set.
        /// </summary>
        private void Sakujo()
        {
            if (!ICCommons.ShowConfirmDeleteMessageBox())
            {
                return;
            }
            this.Dlt_data();
            this.Keshikomi();
            this.Initialize();
            ICCommons.ShowCompleteMessageBox();
        }

        private void Keshikomi()
        {
            // The bundle is touched only when the current or the previous serial is known. A new
            // entry without a serial writes nothing to b_Bundle.
            if (!string.IsNullOrEmpty(tbSerial.Text) || !string.IsNullOrEmpty(tbSerial_old.Text))
            {
                this.Upd_sime();

            }
        }

        #endregion

        #region "共通メソッド

        private bool IsSinkiMode()
        {
            // tb_no is filled only by FillData when a stored payment is loaded, so an empty box
            // means new entry.
            return string.IsNullOrEmpty(tb_no.Text);
        }
        private bool IsHenkoMode()
        {
            return !IsSinkiMode();
        }

        /// <summary>
        /// Fills the five claim summary boxes in the order Seikyu_search reads them: claim date,
        /// collection date, sales, collected and balance.
        /// </summary>
        private void SetKaisyu(string seikyu, string kaisyu, string total, string nyukin, string zandaka)
        {
            this.tb_seikyu.ICSetValue(seikyu);
            this.tb_kaisyu.ICSetValue(kaisyu);
            this.tb_uriage.ICSetValue(total);
            this.tb_nyukingaku.ICSetValue(nyukin);
            this.tb_zankin.ICSetValue(zandaka);
        }
        /// <summary>
        /// Clears the summary and both serial boxes. Callers that need tbSerial_old kept save and
        /// restore it themselves.
        /// </summary>
        private void ClearKaisyu()
        {
            this.SetKaisyu(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            this.tbSerial.ICSetValue(string.Empty);
            this.tbSerial_old.ICSetValue(string.Empty);
        }
        /// <summary>
        /// idx is 0-based. A null row empties that line's four inputs; otherwise the values come
        /// from the column aliases set in Detail_serch. Division names are not set here directly.
        /// </summary>
        private void SetDbdata2Screen(int idx, DataRow row)
        {
            if (row == null)
            {
                this._torihiki[idx].ICSetValue(string.Empty);
                this._tegatano[idx].ICSetValue(string.Empty);
                this._manki[idx].ICSetValue(string.Empty);
                this._kingaku[idx].ICSetValue(string.Empty);
                return;
            }
            this._torihiki[idx].ICSetValue(row["torihiki"].ToString());
            this._tegatano[idx].ICSetValue(row["tegatano"].ToString());
            this._manki[idx].ICSetValue(row["manki"].ToString());
            this._kingaku[idx].ICSetValue(row["kingaku"].ToString());
        }
        #endregion



        //合計額算出
        private void Calc_Total()
        {
            // A box that fails to parse counts as 0, because TryParse sets its out value to 0 on
            // failure. isEmpty keeps the total blank only when none of the six parse. For example,
            // 1000, blank and 250 give 1250, and six blanks leave tb_total empty.
            bool isEmpty = true;
            decimal kin1;
            if (decimal.TryParse(this.tb_kingaku1.Text, out kin1))
            {
                isEmpty = false;
            }

            decimal kin2;
            if (decimal.TryParse(this.tb_kingaku2.Text, out kin2))
            {
                isEmpty = false;
            }

            decimal kin3;
            if (decimal.TryParse(this.tb_kingaku3.Text, out kin3))
            {
                isEmpty = false;
            }

            decimal kin4;
            if (decimal.TryParse(this.tb_kingaku4.Text, out kin4))
            {
                isEmpty = false;
            }

            decimal kin5;
            if (decimal.TryParse(this.tb_kingaku5.Text, out kin5))
            {
                isEmpty = false;
            }

            decimal kin6;
            if (decimal.TryParse(this.tb_kingaku6.Text, out kin6))
            {
                isEmpty = false;
            }
            if (isEmpty)
            {
                this.tb_total.ICSetValue(string.Empty);
                return;
            }

            decimal goukei = kin1 + kin2 + kin3 + kin4 + kin5 + kin6;
            this.tb_total.ICSetValue(goukei);

        }

        //画面データセット
        private void FillData(System.Data.DataTable dt_list)
        {
            #region"データ検索

            //検索データが見つからなかった場合は空の画面で返す

            if (1 > dt_list.Rows.Count)
            {
                // With no rows, the client box is marked invalid and the no-data message is shown.
                // Focus is queued on the dispatcher so it runs after this handler returns. The
                // lines on screen are left unchanged.
                this.tb_scd.IsValid = false;
                ICCommons.ShowNoDataMessageBox();
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.tb_scd.Focus();
                }));
                return;
            }
            tb_scd.IsValid = true;
            #endregion

            #region"画面セット
            // All six lines are emptied first, so lines missing from the result, whether deleted
            // or never saved, do not keep values from an earlier load.
            this.SetDbdata2Screen(0, null);
            this.SetDbdata2Screen(1, null);
            this.SetDbdata2Screen(2, null);
            this.SetDbdata2Screen(3, null);
            this.SetDbdata2Screen(4, null);
            this.SetDbdata2Screen(5, null);
            //１回目だけテーブル情報使用
            if (0 < dt_list.Rows.Count)
            {
                // The header comes from the first row only. Ins_data and Upd_data write the same
                // header values on every line of a payment, so any row would give the same result.
                var dr_list = dt_list.Rows[0];
                this.tb_scd.ICSetValue(dr_list["claimNO"]);
                this.tb_scd_old.ICSetValue(dr_list["claimNO"]);
                this.tb_no.ICSetValue(dr_list["receiptNO"]);
                this.tbNengappi.ICSetValue(dr_list["receiptdate"]);
                this.tbSerial.ICSetValue(dr_list["claimserial"]);
                this.tbSerial_old.ICSetValue(dr_list["claimserial"]);
                this.tbBiko.ICSetValue(dr_list["biko"]);
            }


            // detailsNO 1 to 6 selects array index 0 to 5. Any other value matches no case and is
            // ignored.
            foreach (DataRow dr_list in dt_list.Rows)
            {
                string rowNum = dr_list["detailsNO"].ToString();
                switch (rowNum)
                {
                    case "1":
                        this.SetDbdata2Screen(0, dr_list);
                        break;

                    case "2":
                        this.SetDbdata2Screen(1, dr_list);
                        break;

                    case "3":
                        this.SetDbdata2Screen(2, dr_list);
                        break;

                    case "4":
                        this.SetDbdata2Screen(3, dr_list);
                        break;

                    case "5":
                        this.SetDbdata2Screen(4, dr_list);
                        break;

                    case "6":
                        this.SetDbdata2Screen(5, dr_list);
                        break;
                }
            }
            #endregion        
        }

    }

}
