/*
 * Handles a WPF purchase-entry page that records one slip of up to six detail rows in t_buy,
 * either as a new slip or as an edit of an existing one. Seven parallel arrays of text boxes,
 * built in ToSinkiModo, hold the row fields, and index i in each array is screen row i+1. Saving
 * runs Touroku (checks, monthly-close test, confirmation), then either Sinki→Ins_data or
 * Henko→Upd_data. Each of those sends all its row commands in one transaction. An empty
 * slip-number box means new mode, and FillData fills that box when a slip is loaded. Value-changed
 * handlers recompute row amounts and the grand total. The lookup dialogs fill rows through
 * FillData or Hanei.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.KoubaiKanri
{
    /// <summary>
    /// ShiireNyuryoku.xaml の相互作用ロジック
    /// </summary>
    public partial class ShiireNyuryoku : ICPage
    {

        #region メンバ変数
        /// <summary>
        /// Decimal rate that Tax_serch overwrites each time Calc_Total produces a non-empty grand
        /// total; it keeps its last value between calls.
        /// </summary>
        private decimal de_tax;

        /// <summary>
        /// The seven arrays below are rebuilt together in ToSinkiModo from the same six controls
        /// per column, so _icd[i], _iname[i], _amo[i] and the rest always refer to screen row i+1.
        /// Any method that indexes them needs ToSinkiModo to have run first, which Initialize
        /// ensures.
        /// </summary>
        private ICTextBox[] _icd;   /// <summary>コードコントロールへのアクセッサ</summary>
        private ICTextBox[] _iname; /// <summary>名称コントロールへのアクセッサ</summary>
        private ICTextBox[] _amo;   /// <summary>数量コントロールへのアクセッサ</summary>
        private ICTextBox[] _price; /// <summary>単価コントロールへのアクセッサ</summary>
        private ICTextBox[] _biko;  /// <summary>備考コントロールへのアクセッサ</summary>
        private ICTextBox[] _total; /// <summary>金額コントロールへのアクセッサ</summary>
        private ICTextBox[] _ord;   /// <summary>受注番号コントロールへのアクセッサ</summary>
        /// <summary>
        /// The three supplier tax fields are set only by Search_Shiire() when the supplier row is
        /// found. A failed lookup clears the displayed name but leaves these three with the
        /// previous supplier's values.
        /// </summary>
        private string s_szkbn;     /// <summary>仕入先の消費税区分</summary>
        private string s_zgkkbn;     /// <summary>仕入先の税計算区分</summary>
        private string s_shskbn;     /// <summary>仕入先の税計算端数処理区分</summary>
        /// <summary>
        /// While true, Search_ShiireShohin returns at once, so item numbers written by Hanei do not
        /// clear the row's order number or replace the copied name. Hanei sets it to true, and both
        /// Hanei and FillData reset it in finally.
        /// </summary>
        private bool _nowDataFilling = false;
        #endregion

        #region それぞれの登録処理
        /// <summary>
        /// Computes the next slip number as MAX(buyNO)+1 over every t_buy row, soft-deleted ones
        /// included, so deleted numbers are not reused. On an empty table ISNULL gives 0+1, so the
        /// result is "1"; with a largest number of 105 it is "106". Ins_data checks the number
        /// again with IsDuplicateKey and also handles a duplicate-key SqlException during the
        /// insert.
        /// </summary>
        public string Search_buyno()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" ISNULL(MAX(buyNO),0) + 1 as next_no");
            sb.Append(" From t_buy");
            cmd.AppendQuery(sb.ToString());


            // Every query in this page opens its own connection, closes it in finally, and lets
            // the using block dispose of it. None of these reads shares a connection or a
            // transaction with the writes.
            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    return ICCommons.ObjectToString(cmd.ExecuteScalar(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// 仕入原票番号の検索
        /// </summary>
        /// <returns>検索結果</returns>
        public DataTable Search_Shiire(string as_sno)
        {
            // Loads the live detail rows of one slip (ddate IS NULL), sorted by detailsNO, with
            // buydate formatted by CONVERT style 111. The joins are left outer, so a row whose
            // item or supplier is missing from the masters still comes back with NULL itemNO or
            // supplierNO. An unknown number gives an empty table, which FillData reports as no
            // data.
            var dt = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();

            const string query = @"SELECT
     tbuy.buyNO --仕入番号
    ,tbuy.detailsNO --明細番号
    ,CONVERT(VARCHAR,buydate,111) AS buydate --仕入日
    ,supplier.supplierNO --仕入番号
    ,supplier.suppliershortname --仕入先

    ,item.itemNO --商品番号
    ,tbuy.itemname --商品
    ,tbuy.orderNO --受注番号

    ,tbuy.buyamout --売上数
    ,tbuy.buyprice --売上単価
    ,tbuy.buytotal --売上金額
    ,tbuy.biko --売上備考

 FROM t_buy AS tbuy
 LEFT OUTER JOIN m_item      AS item        ON tbuy.itemcd     = item.itemcd
 LEFT OUTER JOIN m_supplier  AS supplier    ON tbuy.suppliercd = supplier.suppliercd
WHERE tbuy.ddate IS NULL
  AND tbuy.buyNO = @sno
ORDER BY detailsNO;
";
            cmd.AppendQuery(query);
            // The slip number is sent as a parameter and is never spliced into the SQL text.
            cmd.AddParameter("@sno", as_sno);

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

            return dt;
        }

        /// <summary>
        /// Returns true when the number is still free and false, after showing the duplicate
        /// message, when any t_buy row has it, soft-deleted rows included. Callers continue only on
        /// true.
        /// </summary>
        private bool IsDuplicateKey(string s_no)
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            cmd.AppendQuery(" SELECT COUNT(1) FROM t_buy WHERE buyNO = @s_no;");
            cmd.AddParameter("@s_no", s_no);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    // COUNT(1) always returns one row. Its text is parsed with TryParse, and a
                    // failed parse leaves i_cnt at 0, which counts as free.
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
                    {
                        //既に登録されている仕入番号の場合、登録処理を停止
                        ICCommons.ShowDupeNoMessageBox();
                        return false;
                    }
                }
                finally
                {
                    cn.Close();
                }
            }

            return true;
        }
        /// <summary>
        /// 新規登録データの登録
        /// </summary>
        private bool Ins_data()
        {
            //仕入登録
            var s_no = Search_buyno();
            // The number is fixed here, before any row is built, and every inserted row gets the
            // same buyNO. A false return stops the save before anything is written.
            if (!IsDuplicateKey(s_no)) return false;

            // The statement text is the same for every row. sdate and csdate both receive the slip
            // date, cdate and udate take the server time, and ddate is NULL, which marks the row
            // as live for every query that filters on ddate IS NULL.
            StringBuilder sb = new StringBuilder();
            sb.Append(" INSERT INTO t_buy");
            sb.Append("(buyNO, detailsNO, buydate, supplierCD, itemCD, itemname, buyamout, buyprice, buytotal, biko, orderNO, sdate ,csdate,cdate,    udate,    ddate)VALUES(");
            sb.Append("@buyNO,@detailsNO,@buydate,@supplierCD,@itemCD,@itemname,@buyamout,@buyprice,@buytotal,@biko,@orderNO,@sdate,@sdate, GETDATE(),GETDATE(),NULL);");

            // Each entry pairs a command with a flag that says whether its row count is checked.
            // Here every flag is true.
            List<Tuple<ICSqlCommand, bool>> execCmdList = new List<Tuple<ICSqlCommand, bool>>();
            int i_execRow = 0;
            int i_resultRow = 0;

            // Blank screen rows are skipped, but detailsNO stays loop+1, so gaps are kept. If rows
            // 1 and 3 are filled, detailsNO 1 and 3 are stored and nothing is stored for 2.
            // FillData later puts each detail back in the same screen row.
            for (int loop = 0; loop < 6; loop++)
            {
                if (Chk_Rowdata(loop))
                {
                    ICSqlCommand cmd = ICSqlClient.CreateBuilder();
                    cmd.AppendQuery(sb.ToString());

                    cmd.AddParameter("@buyNO", s_no);
                    cmd.AddParameter("@detailsNO", loop + 1);
                    cmd.AddParameter("@buydate", tbNengappi.Text);
                    // The supplier code is looked up from the supplier-number box once for every
                    // filled row, so all rows of the slip carry the same supplierCD.
                    cmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(tbShiireNO));

                    cmd.AddParameter("@sdate", tbNengappi.Text);

                    // Get_Rowdata returns a 13-slot array. Only slots 0 (item code), 1 (name), 2
                    // (price), 8 (quantity), 9 (note), 10 (amount) and 11 (order number) are
                    // filled, and those are the indices used below.
                    string[] values = Get_Rowdata(loop);
                    cmd.AddParameter("@itemCD",     values[0]);
                    cmd.AddParameter("@itemname",   values[1]);
                    cmd.AddParameter("@buyamout",   values[8]);
                    cmd.AddParameter("@buyprice",   values[2]);
                    cmd.AddParameter("@buytotal",   values[10]);
                    cmd.AddParameter("@biko",       values[9]);
                    cmd.AddParameter("@orderNO",    values[11]);

                    //更新コマンドをSQLリストに累積して、後で実行する
                    execCmdList.Add(Tuple.Create(cmd, true));
                }
            }

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    // One transaction covers every detail row of the slip, so either all rows
                    // commit or none do.
                    using (SqlTransaction ts = cn.BeginTransaction())
                    {
                        try
                        {
                            #region 明細の数だけ、登録処理を行う
                            foreach (var sqls in execCmdList)
                            {
                                ICSqlCommand cmd = sqls.Item1;
                                bool b_check = sqls.Item2;
                                i_execRow++;    //実行すべき行数加算

                                // An insert that stores one row returns 1, which passes the check
                                // below.
                                int i_result = cmd.ExecuteNonQuery(ts);

                                // Only a negative count counts as failure here. For example, with
                                // three commands where the second returns -1, i_execRow ends at 2
                                // and i_resultRow at 1, so the comparison below rolls back.
                                if ((b_check && 0 > i_result))
                                {
                                    break;
                                }
                                i_resultRow++;  //実際に影響を受けた行を、カウント
                            }
                            // The counts match only when the loop ran to the end without breaking,
                            // so every command passed its check.
                            if (i_execRow == i_resultRow)
                            {
                                ts.Commit();  //ロールバックしていなければ、コミット
                            }
                            else
                            {
                                ts.Rollback();
                            }
                            #endregion
                        }
                        catch (SqlException SQLEx)
                        {
                            // A duplicate key on insert means the slip number was already taken
                            // when the insert ran. After the rollback that case returns false with
                            // a message, and any other SQL error is reported and rethrown.
                            ts.Rollback();
                            if (ICSqlClient.IsErrorDuplicateKey(SQLEx))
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
                        catch (Exception)
                        {
                            // Any other exception also undoes every row written so far before it
                            // is reported and rethrown to the click handler.
                            ts.Rollback();  //異常発生時は処理をすべて戻す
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

        /// <summary>
        /// 修正時の明細行ごとの登録処理。
        /// </summary>
        /// <remarks>
        /// カラム数が多く、種類も混在しているので、独立したメソッドに抽出しました
        /// </remarks>
        private void Upd_data()
        {
            // Saves an edited slip row by row. Each of the six screen rows ends in one of four
            // cases: stored and filled gives UPDATE; stored but blank gives a soft delete; not
            // stored but filled gives INSERT; neither gives no command. "Stored" includes
            // soft-deleted rows, so refilling a deleted row revives it through UPDATE.
            List<Tuple<ICSqlCommand, bool>> execCmdList = new List<Tuple<ICSqlCommand, bool>>();
            int i_execRow = 0;
            int i_resultRow = 0;

            for (int loop = 0; loop < 6; loop++)
            {
                #region 存在判定
                // The existence check runs on its own connection before the transaction opens, one
                // round trip per row, six in all.
                bool b_exist = false;
                // The check has no ddate filter, so a detail row deleted earlier still counts as
                // existing.
                ICSqlCommand cmdCheck = ICSqlClient.CreateBuilder();
                cmdCheck.AppendQuery(" SELECT COUNT(1) FROM t_buy WHERE buyNO = @s_no AND detailsNO = @s_deno;");
                cmdCheck.AddParameter("@s_no", tbDenpyoNo.Text);
                cmdCheck.AddParameter("@s_deno", loop + 1);

                using (SqlConnection cn = ICSqlClient.CreateConnection())
                {
                    cn.Open();
                    try
                    {
                        SqlDataReader reader = cmdCheck.ExecuteReader(cn);
                        reader.Read();
                        int i_cnt;
                        int.TryParse(reader[0].ToString(), out i_cnt);
                        if (i_cnt > 0)
                        {
                            b_exist = true;
                        }
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
                #endregion
                // True when any of the row's seven boxes holds text, note and order number
                // included.
                bool b_key = Chk_Rowdata(loop);

                ICSqlCommand cmd = ICSqlClient.CreateBuilder();
                StringBuilder sb = new StringBuilder();

                // The three branches below can't overlap, so at most one of them appends SQL to sb
                // and cmd.
                if (b_exist)
                {   //既存行の場合
                    if (b_key)
                    {
                        #region キー入力あり
                        sb.Append("UPDATE t_buy SET ");
                        sb.Append(" supplierCD = @supplierCD");
                        sb.Append(",buydate = @buydate");
                        sb.Append(",itemCD = @itemCD");
                        sb.Append(",itemname = @itemname");
                        sb.Append(",buyamout = @buyamout");
                        sb.Append(",buyprice = @buyprice");
                        sb.Append(",buytotal = @buytotal");
                        sb.Append(",biko = @biko");
                        sb.Append(",sdate = @sdate");
                        sb.Append(",udate = GETDATE()");
                        // Setting ddate back to NULL makes a previously deleted detail live again
                        // when the user refills that row.
                        sb.Append(",ddate = null");
                        sb.Append(",orderNO = @ord");
                        sb.Append(" WHERE buyNO = @s_cd");
                        sb.Append(" AND detailsNO = @s_deno;");

                        cmd.AppendQuery(sb.ToString());
                        cmd.AddParameter("@s_cd", tbDenpyoNo.Text);
                        cmd.AddParameter("@s_deno", loop + 1);
                        cmd.AddParameter("@buydate", tbNengappi.Text);
                        cmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(tbShiireNO));

                        cmd.AddParameter("@buydate", tbNengappi.Text);

                        cmd.AddParameter("@sdate", tbNengappi.Text);

                        string[] tmp = Get_Rowdata(loop);
                        cmd.AddParameter("@itemCD", tmp[0]);
                        cmd.AddParameter("@itemname", tmp[1]);
                        cmd.AddParameter("@buyamout", tmp[8]);
                        cmd.AddParameter("@buyprice", tmp[2]);
                        cmd.AddParameter("@buytotal", tmp[10]);
                        cmd.AddParameter("@biko", tmp[9]);
                        cmd.AddParameter("@ord", tmp[11]);
                        #endregion
                    }
                }
                // A stored row that is now blank on screen is soft-deleted by stamping ddate. Its
                // detailsNO is kept, so refilling that row later takes the UPDATE path.
                if (b_exist && !b_key)
                {   //消える行
                    sb.Append(" UPDATE t_buy ");
                    sb.Append("SET ddate = GETDATE()");

                    sb.Append(", sdate = @sdate");
                    sb.Append(", udate = GETDATE()");
                    sb.Append(" WHERE buyNO = @buyNO");
                    sb.Append(" AND detailsNO = @detailsNO;");
                    cmd.AppendQuery(sb.ToString());

                    cmd.AddParameter("@buyNO", tbDenpyoNo.Text);
                    cmd.AddParameter("@detailsNO", loop + 1);

                    cmd.AddParameter("@sdate", tbNengappi.Text);
                }

                // New rows of an existing slip reuse the number in tbDenpyoNo instead of asking
                // Search_buyno for a new one.
                if (!b_exist)
                {   //新規行
                    if (b_key)
                    {
                        #region キー入力あり
                        sb.Append(" INSERT INTO t_buy");
                        sb.Append("(buyNO, detailsNO, buydate, supplierCD, itemCD, itemname, buyamout, buyprice, buytotal, biko, orderNO, sdate ,csdate,cdate,    udate,    ddate)VALUES(");
                        sb.Append("@buyNO,@detailsNO,@buydate,@supplierCD,@itemCD,@itemname,@buyamout,@buyprice,@buytotal,@biko,@orderNO,@sdate,@sdate, GETDATE(),GETDATE(),NULL);");
                        cmd.AppendQuery(sb.ToString());

                        // detailsNO is again the screen position, so a row added in slot 4 is
                        // stored as detail 4 even when details 2 and 3 don't exist.
                        cmd.AddParameter("@buyNO", tbDenpyoNo.Text);
                        cmd.AddParameter("@detailsNO", loop + 1);
                        cmd.AddParameter("@buydate", tbNengappi.Text);
                        cmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(tbShiireNO));

                        cmd.AddParameter("@sdate", tbNengappi.Text);

                        string[] tmp = Get_Rowdata(loop);
                        cmd.AddParameter("@itemCD", tmp[0]);
                        cmd.AddParameter("@itemname", tmp[1]);
                        cmd.AddParameter("@buyamout", tmp[8]);
                        cmd.AddParameter("@buyprice", tmp[2]);
                        cmd.AddParameter("@buytotal", tmp[10]);
                        cmd.AddParameter("@biko", tmp[9]);
                        cmd.AddParameter("@orderNO", tmp[11]);
                        #endregion
                    }
                }

                // The query text stays empty only when the row is blank both on screen and in the
                // table, and then no command is queued.
                if (!string.IsNullOrEmpty(cmd.Query))
                {
                    //更新コマンドをSQLリストに累積して、後で実行する
                    execCmdList.Add(Tuple.Create(cmd, true));
                }
            }

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    // As in Ins_data, one transaction covers every queued command.
                    using (SqlTransaction ts = cn.BeginTransaction())
                    {
                        try
                        {
                            #region 明細の数だけ、登録処理を行う
                            foreach (var sqls in execCmdList)
                            {
                                ICSqlCommand cmd = sqls.Item1;
                                bool b_check = sqls.Item2;
                                i_execRow++;    //実行すべき行数加算

                                // For an UPDATE of one detail row the count is normally 1. A count
                                // of 0 or less fails the check below.
                                int i_result = cmd.ExecuteNonQuery(ts);

                                //1行も影響がなければロールバックする
                                if (b_check && 0 >= i_result)
                                {
                                    break;
                                }
                                i_resultRow++;  //実際に影響を受けた行を、カウント
                            }
                            if (i_execRow == i_resultRow)
                            {
                                ts.Commit();  //ロールバックしていなければ、コミット
                            }
                            else
                            {
                                ts.Rollback();
                            }
                            #endregion
                        }
                        catch (Exception)
                        {
                            // Any exception rolls back every queued row, shows the insert-error
                            // message and rethrows. Unlike Ins_data, there is no separate
                            // duplicate-key branch.
                            ts.Rollback();  //異常発生時は処理をすべて戻す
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
        /// Deletes a whole slip by stamping ddate and sdate on every detail row with its number, in
        /// one statement and one transaction. The WHERE has no ddate filter, so rows that are
        /// already soft-deleted get a new ddate too. Zero matched rows means the slip number
        /// matched nothing: the transaction rolls back and the delete-error message is shown.
        /// </summary>
        private void Dlt_data()
        {
            //仕入テーブルから削除
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = null;

            //削除処理 UPDATEに変更
            sb = new StringBuilder();
            sb.Append(" UPDATE t_buy ");
            // sdate takes the slip date from the screen. The monitor query in GetUriageMonitorList
            // selects its rows by the sdate column.
            sb.Append(" SET ddate = GETDATE(), sdate=@sdate ");
            sb.Append(" WHERE buyNO = @buyNO;");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@buyNO", tbDenpyoNo.Text);
            cmd.AddParameter("@sdate", tbNengappi.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    int i_result;
                    using (SqlTransaction ts = cn.BeginTransaction())
                    {
                        try
                        {
                            //行削除
                            i_result = cmd.ExecuteNonQuery(ts);
                            // The count covers every detail row of the slip, so a three-row slip
                            // gives 3. Any positive count commits.
                            if (0 < i_result)
                            {
                                ts.Commit();
                            }
                            else
                            {
                                ts.Rollback();
                                ICCommons.ShowDeleteErrorMessageBox();
                                return;
                            }
                        }
                        catch
                        {
                            ts.Rollback();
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

        #endregion

        #region 仕入先の入力により、データを表示
        /// <summary>
        /// Fills the supplier name and note and the three tax fields from m_supplier for the code
        /// behind tbShiireNO. tbShiireNO_ICValueChanged calls it. When no live supplier matches,
        /// only the name is cleared. The finally block empties the name whenever the number box is
        /// blank, even after an early return or an exception.
        /// </summary>
        public void Search_Shiire()
        {
            try
            {
                ICSqlCommand cmd = ICSqlClient.CreateBuilder();
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT");
                sb.Append(" suppliershortname ");
                sb.Append(", biko ");
                sb.Append(", consumptiontaxdiv ");
                sb.Append(", taxcalcdiv ");
                sb.Append(", taxcalcrounddiv ");
                sb.Append(" From m_supplier");
                // ddate IS NULL treats a deleted supplier as not found.
                sb.Append(" Where supplierCD = @scd AND ddate IS NULL ");
                cmd.AppendQuery(sb.ToString());

                // The screen holds a supplier number, and ICCommonQuery turns it into the
                // supplierCD key used by this query.
                string s_scd = ICCommonQuery.GetSupplierCD(tbShiireNO);
                cmd.AddParameter("@scd", s_scd);

                using (SqlConnection cn = ICSqlClient.CreateConnection())
                {
                    cn.Open();
                    try
                    {
                        SqlDataReader reader = cmd.ExecuteReader(cn);

                        // HasRows is tested before Read, so an empty result returns without
                        // touching the note or the tax fields.
                        if (!reader.HasRows)
                        {
                            tbShiireName.ICSetValue(string.Empty);
                            return;
                        }

                        reader.Read();
                        tbShiireName.ICSetValue(reader["suppliershortname"]);
                        tbShiireBiko.ICSetValue(reader["biko"]);
                        // The tax fields are stored as strings with ToString, so a NULL column
                        // becomes an empty string, not null.
                        s_szkbn = reader["consumptiontaxdiv"].ToString();
                        s_zgkkbn = reader["taxcalcdiv"].ToString();
                        s_shskbn = reader["taxcalcrounddiv"].ToString();
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            finally
            {
                // This runs in finally, so it also covers the early return above and any exception
                // from the query.
                if (string.IsNullOrEmpty(tbShiireNO.Text))
                {
                    tbShiireName.Text = string.Empty;
                }
            }
        }
        #endregion

        #region 商品の入力により、データを表示
        /// <summary>
        /// Looks up the display name for an item number typed in screen row ai_row, which runs from
        /// 1 to 6. The handlers tbItemNO1..6_ICValueChanged call it. While Hanei is filling rows it
        /// does nothing. Otherwise it first clears the row's order number, then writes the built
        /// name, or an empty string when no live item matches.
        /// </summary>
        public void Search_ShiireShohin(ICTextBox tbItemNO, int ai_row)
        {
            if (_nowDataFilling)
            {
                return;
            }

            // ai_row-1 turns the 1-based screen row into an array index. Clearing the order number
            // here means any change of item number drops the row's order link.
            _ord[ai_row - 1].Text = "";

            var itemCD = ICCommonQuery.GetItemCD(tbItemNO);
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            // Each part after the item name is joined as ISNULL(' '+part,''), and a NULL part
            // makes ' '+NULL NULL, so a missing material or division adds nothing. For example,
            // name Box, no division, material PET, width 300 and stream 200 give "Box PET
            // 300X200".
            string query = @"
SELECT
    ISNULL(I.itemname , '')
    +ISNULL(' '+D6.divname ,'')
    +ISNULL(' '+M.materialname ,'')
    +ISNULL(' '+convert(varchar,sheetwidth) ,'')
    +ISNULL('X'+convert(varchar,sheetstream)  ,'') AS itemname
FROM 
    m_item I
    LEFT OUTER JOIN m_materials M  ON I.materialCD = M.materialCD
    LEFT OUTER JOIN m_div       D6 ON 6 = D6.divNO AND D6.divCD = M.materialdiv
WHERE I.ddate IS NULL
AND   I.ItemCD = @itemcd
";
            cmd.AppendQuery(query);
            cmd.AddParameter("@itemcd", itemCD);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);

                    // An unknown or deleted item blanks the name and leaves focus where it is.
                    if (!reader.HasRows)
                    {
                        _iname[ai_row - 1].ICSetValue(string.Empty);
                        return;
                    }

                    reader.Read();
                    _iname[ai_row - 1].ICSetValue(reader["itemname"].ToString());
                    // Focus moves to the quantity box through the dispatcher, so the move happens
                    // after the current value-changed handling has finished.
                    Dispatcher.BeginInvoke(new Action(() => _amo[ai_row - 1].Focus()));
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        #endregion
        #region 締めマスタチェック

        /// <summary>
        /// Returns true when the slip date falls inside a closing window for the code typed in the
        /// supplier box. The first test is c_Bundle with edate &lt;= date &lt;= pdate. The second
        /// is c_Monthly with pdate &lt; date &lt;= edate. Both tests skip deleted rows. The second
        /// query runs only when the first finds nothing. Both are sent as COUNT(1), so casting the
        /// scalar to int holds.
        /// </summary>
        private bool Shimari_chk(string as_dno)
        {
            //判定１
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" Count(1) ");
            sb.Append(" From c_Bundle ");
            // Both bounds are inclusive here: a date equal to edate or to pdate matches.
            sb.Append(" Where @uri >= edate ");
            sb.Append(" AND @uri <= pdate ");
            sb.Append(" AND c_Bundle.clientCD = @tcd");
            sb.Append(" AND c_Bundle.ddate IS NULL ");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@tcd", tbShiireNO.Text);
            cmd.AddParameter("@uri", tbNengappi.Text);

            //判定２
            ICSqlCommand cmd2 = ICSqlClient.CreateBuilder();
            StringBuilder sb2 = new StringBuilder();
            sb2.Append("SELECT");
            sb2.Append(" Count(1) ");
            sb2.Append(" From c_Monthly ");
            // The lower bound is strict here, so a date equal to pdate doesn't match this table,
            // while a date equal to edate does.
            sb2.Append(" Where @uri <= edate ");
            sb2.Append(" AND @uri > pdate ");
            sb2.Append(" AND c_Monthly.clientCD = @tcd");
            sb2.Append(" AND c_Monthly.ddate IS NULL ");
            cmd2.AppendQuery(sb2.ToString());

            cmd2.AddParameter("@tcd", tbShiireNO.Text);
            cmd2.AddParameter("@uri", tbNengappi.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    //判定１
                    int i_cnt = (int)cmd.ExecuteScalar(cn);
                    if (i_cnt > 0)
                    {
                        return true;
                    }
                    //判定２
                    int i_cnt2 = (int)cmd2.ExecuteScalar(cn);
                    if (i_cnt2 > 0)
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
        #endregion

        #region 税率検索
        /// <summary>
        /// Reads the tax rate for the logged-in user into de_tax. A missing row or a value that
        /// does not parse leaves de_tax at 0.
        /// </summary>
        public void Tax_serch()
        {
            // The rate is taken from the m_control row of the current login ID.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" staxrate ");
            sb.Append(" From m_control");
            sb.Append(" Where loginID = @id");
            cmd.AppendQuery(sb.ToString());
            cmd.AddParameter("@id", ICAppConfigs.LoginID);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {

                cn.Open();
                try
                {
                    // Read is checked before the column is used, so a login with no row leaves
                    // de_tax unchanged.
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    if (reader.Read())
                        decimal.TryParse(reader[0].ToString(), out de_tax);
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        /// <summary>
        /// Returns biko1 and biko2 joined from the first m_control row the reader returns, with no
        /// filter on login, or null when the table is empty. With the SQL Server default, + with a
        /// NULL operand gives NULL, and DBNull.ToString() gives an empty string, so one missing
        /// part yields "".
        /// </summary>
        private string Get_biko()
        {
            string s_biko = null;

            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" biko1 + biko2 as biko ");
            sb.Append(" From m_control");
            cmd.AppendQuery(sb.ToString());

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();

                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    if (!reader.HasRows)
                    {
                        return s_biko;
                    }

                    reader.Read();
                    s_biko = reader["biko"].ToString();
                }
                finally
                {
                    cn.Close();
                }
            }
            return s_biko;
        }
        #endregion

        #region 各種チェック
        //仕入先マスタ存在チェック
        private bool Exist_shiiresaki()
        {
            // A blank supplier number passes this check. The match is on supplierNO, the number
            // shown on screen, and ignores deleted suppliers. Vali_All relies on the true/false
            // result to flag the supplier box.
            if (string.IsNullOrEmpty(tbShiireNO.Text))
            {
                return true;
            }
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" COUNT(1) ");
            sb.Append(" From m_supplier");
            sb.Append(" Where supplierNO = @tcd AND ddate IS NULL ");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@tcd", tbShiireNO.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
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

        //材料マスタ存在チェック
        private bool Exist_zai(string as_cd)
        {
            // Matches materialCD among live materials, and a blank code passes the same way as in
            // the other existence checks.
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" COUNT(1) ");
            sb.Append(" From m_materials");
            sb.Append(" Where materialCD = @mcd  AND ddate IS NULL ");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@mcd", as_cd);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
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

        //商品マスタ存在チェック
        private bool ExistItem(string as_cd)
        {
            // Matches itemNO, the number typed on screen, among live items. A blank number returns
            // true, so empty item boxes pass ExistItemAndMessageShow.
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" COUNT(1) ");
            sb.Append(" From m_item");
            sb.Append(" Where itemNO = @icd  AND ddate IS NULL ");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@icd", as_cd);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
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

        //売上マスタ存在チェック
        private bool Exist_sale()
        {
            // Counts t_sale rows whose saleNO equals the slip number on screen, deleted rows
            // included. A blank slip number returns true without querying.
            if (string.IsNullOrEmpty(tbDenpyoNo.Text))
            {
                return true;
            }
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" COUNT(1) ");
            sb.Append(" From t_sale");
            sb.Append(" Where saleNO = @no");
            cmd.AppendQuery(sb.ToString());

            cmd.AddParameter("@no", tbDenpyoNo.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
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

        //商品売上マスタ存在チェック
        private bool ExistItemSale(string as_cd, string as_tcd)
        {
            // True when m_item_sale has any row for this item and client pair. There is no ddate
            // filter, and a blank item code passes.
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            // Both values are bound as parameters, and the COUNT always yields exactly one row for
            // the reader below.
            cmd.AppendQuery("SELECT COUNT(1) from m_item_sale Where itemCD = @icd AND saleclientCD = @tcd");

            cmd.AddParameter("@icd", as_cd);
            cmd.AddParameter("@tcd", as_tcd);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    SqlDataReader reader = cmd.ExecuteReader(cn);
                    reader.Read();
                    int i_cnt;
                    int.TryParse(reader[0].ToString(), out i_cnt);
                    if (i_cnt > 0)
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


        #endregion

        #region 納品複写のソース
        /// <summary>
        /// Builds the one-row data source for the delivery-note report. The inner query pivots the
        /// live t_sale rows of the slip number on screen into detail columns 1–6. R1..R6 then rank
        /// the live details, and the outer CASE chains move detail k to slot R(k), which closes
        /// gaps. For example, live details 2 and 5 give R2=1 and R5=2, so slot 1 holds detail 2,
        /// slot 2 holds detail 5, and slots 3–6 are NULL.
        /// </summary>
        public DataTable Src_Nouhin()
        {
            var dt = new DataTable();
            var cmd = ICSqlClient.CreateBuilder();
            var sb = new StringBuilder();

            sb.Append(" SELECT ");
            sb.Append("  sa.clientCD");
            sb.Append(" , m1.clientname  as clientname");
            sb.Append(" ,m2.clientname as seikyuname");
            sb.Append(" ,m1.post as seikyupost");
            sb.Append(" ,m1.adr1 as seikyuuadr1");
            sb.Append(" ,m1.adr2 as seikyuadr2");
            // The phone number is prefixed with 'TEL ' only when it still has characters after
            // trimming. Otherwise the column is an empty string.
            sb.Append(" ,CASE WHEN LEN(RTRIM(LTRIM(m1.tel))) > 0 THEN 'TEL ' + m1.tel ELSE '' END as seikyutel ");
            sb.Append(" ,m1.FAX as seikyufax");
            sb.Append(" ,sa.saledate"); 
            sb.Append(" ,sa.saleNo");
            sb.Append(" ,m1.saleinputbiko as biko");
            sb.Append(" ,mc.companyName as kaishaName");
            sb.Append(" ,mc.post as kaisyapost");
            sb.Append(" ,mc.adr1 as kaisyaadr1");
            sb.Append(" ,mc.adr2 as kaisyaadr2");
            sb.Append(" ,mc.tel as kaisyatel");
            sb.Append(" ,mc.FAX as kaisyafax");
            sb.Append(" , CONVERT(nvarchar(10),mc.sdate,111)  as syoribi");

            // In this chain and the ones below, column Xk takes the Xn of the detail whose rank Rn
            // equals k. When no Rn equals k, every WHEN fails and the column is NULL, so unused
            // slots on the report stay blank.
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.item1 ELSE CASE WHEN sa.R2=1 THEN sa.item2 ELSE CASE WHEN sa.R3=1 THEN sa.item3 ELSE CASE WHEN sa.R4=1 THEN sa.item4 ELSE CASE WHEN sa.R5=1 THEN sa.item5 ELSE CASE WHEN sa.R6 = 1 THEN sa.item6 ELSE NULL END END END END END END as item1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.mate1 ELSE CASE WHEN sa.R2=1 THEN sa.mate2 ELSE CASE WHEN sa.R3=1 THEN sa.mate3 ELSE CASE WHEN sa.R4=1 THEN sa.mate4 ELSE CASE WHEN sa.R5=1 THEN sa.mate5 ELSE CASE WHEN sa.R6 = 1 THEN sa.mate6 ELSE NULL END  END END END END END as mate1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=1 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=1 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=1 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=1 THEN sa.sunpo5 ELSE CASE WHEN sa.R6 = 1 THEN sa.sunpo6 ELSE NULL END  END END END END END as sunpo1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.suryo1 ELSE CASE WHEN sa.R2=1 THEN sa.suryo2 ELSE CASE WHEN sa.R3=1 THEN sa.suryo3 ELSE CASE WHEN sa.R4=1 THEN sa.suryo4 ELSE CASE WHEN sa.R5=1 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 1 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.price1 ELSE CASE WHEN sa.R2=1 THEN sa.price2 ELSE CASE WHEN sa.R3=1 THEN sa.price3 ELSE CASE WHEN sa.R4=1 THEN sa.price4 ELSE CASE WHEN sa.R5=1 THEN sa.price5 ELSE CASE WHEN sa.R6 = 1 THEN sa.price6 ELSE NULL END  END END END END END as price1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.total1 ELSE CASE WHEN sa.R2=1 THEN sa.total2 ELSE CASE WHEN sa.R3=1 THEN sa.total3 ELSE CASE WHEN sa.R4=1 THEN sa.total4 ELSE CASE WHEN sa.R5=1 THEN sa.total5 ELSE CASE WHEN sa.R6 = 1 THEN sa.total6 ELSE NULL END  END END END END END as total1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.biko1 ELSE CASE WHEN sa.R2=1 THEN sa.biko2 ELSE CASE WHEN sa.R3=1 THEN sa.biko3 ELSE CASE WHEN sa.R4=1 THEN sa.biko4 ELSE CASE WHEN sa.R5=1 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 1 THEN sa.biko6 ELSE NULL END  END END END END END as biko1 ");

            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.syosu1 ELSE CASE WHEN sa.R2=1 THEN sa.syosu2 ELSE CASE WHEN sa.R3=1 THEN sa.syosu3 ELSE CASE WHEN sa.R4=1 THEN sa.syosu4 ELSE CASE WHEN sa.R5=1 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 1 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu1 ");


            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.item1 ELSE CASE WHEN sa.R2=2 THEN sa.item2 ELSE CASE WHEN sa.R3=2 THEN sa.item3 ELSE CASE WHEN sa.R4=2 THEN sa.item4 ELSE CASE WHEN sa.R5=2 THEN sa.item5 ELSE CASE WHEN sa.R6 = 2 THEN sa.item6 ELSE NULL END  END END END END END as item2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.mate1 ELSE CASE WHEN sa.R2=2 THEN sa.mate2 ELSE CASE WHEN sa.R3=2 THEN sa.mate3 ELSE CASE WHEN sa.R4=2 THEN sa.mate4 ELSE CASE WHEN sa.R5=2 THEN sa.mate5 ELSE CASE WHEN sa.R6 = 2 THEN sa.mate6 ELSE NULL END  END END END END END as mate2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=2 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=2 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=2 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=2 THEN sa.sunpo5 ELSE CASE WHEN sa.R6 = 2 THEN sa.sunpo6 ELSE NULL END  END END END END END as sunpo2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.suryo1 ELSE CASE WHEN sa.R2=2 THEN sa.suryo2 ELSE CASE WHEN sa.R3=2 THEN sa.suryo3 ELSE CASE WHEN sa.R4=2 THEN sa.suryo4 ELSE CASE WHEN sa.R5=2 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 2 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.price1 ELSE CASE WHEN sa.R2=2 THEN sa.price2 ELSE CASE WHEN sa.R3=2 THEN sa.price3 ELSE CASE WHEN sa.R4=2 THEN sa.price4 ELSE CASE WHEN sa.R5=2 THEN sa.price5 ELSE CASE WHEN sa.R6 = 2 THEN sa.price6 ELSE NULL END  END END END END END as price2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.total1 ELSE CASE WHEN sa.R2=2 THEN sa.total2 ELSE CASE WHEN sa.R3=2 THEN sa.total3 ELSE CASE WHEN sa.R4=2 THEN sa.total4 ELSE CASE WHEN sa.R5=2 THEN sa.total5 ELSE CASE WHEN sa.R6 = 2 THEN sa.total6 ELSE NULL END  END END END END END as total2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.biko1 ELSE CASE WHEN sa.R2=2 THEN sa.biko2 ELSE CASE WHEN sa.R3=2 THEN sa.biko3 ELSE CASE WHEN sa.R4=2 THEN sa.biko4 ELSE CASE WHEN sa.R5=2 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 2 THEN sa.biko6 ELSE NULL END  END END END END END as biko2 ");

            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.syosu1 ELSE CASE WHEN sa.R2=2 THEN sa.syosu2 ELSE CASE WHEN sa.R3=2 THEN sa.syosu3 ELSE CASE WHEN sa.R4=2 THEN sa.syosu4 ELSE CASE WHEN sa.R5=2 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 2 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu2 ");



            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.item1 ELSE CASE WHEN sa.R2=3 THEN sa.item2 ELSE CASE WHEN sa.R3=3 THEN sa.item3 ELSE CASE WHEN sa.R4=3 THEN sa.item4 ELSE CASE WHEN sa.R5=3 THEN sa.item5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.item6 ELSE NULL END  END END END END END as item3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.mate1 ELSE CASE WHEN sa.R2=3 THEN sa.mate2 ELSE CASE WHEN sa.R3=3 THEN sa.mate3 ELSE CASE WHEN sa.R4=3 THEN sa.mate4 ELSE CASE WHEN sa.R5=3 THEN sa.mate5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.mate6 ELSE NULL END  END END END END END as mate3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=3 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=3 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=3 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=3 THEN sa.sunpo5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.sunpo6 ELSE NULL END  END END END END END as sunpo3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.suryo1 ELSE CASE WHEN sa.R2=3 THEN sa.suryo2 ELSE CASE WHEN sa.R3=3 THEN sa.suryo3 ELSE CASE WHEN sa.R4=3 THEN sa.suryo4 ELSE CASE WHEN sa.R5=3 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.suryo6 ELSE NULL END  END END END END END as suryo3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.price1 ELSE CASE WHEN sa.R2=3 THEN sa.price2 ELSE CASE WHEN sa.R3=3 THEN sa.price3 ELSE CASE WHEN sa.R4=3 THEN sa.price4 ELSE CASE WHEN sa.R5=3 THEN sa.price5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.price6 ELSE NULL END  END END END END END as price3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.total1 ELSE CASE WHEN sa.R2=3 THEN sa.total2 ELSE CASE WHEN sa.R3=3 THEN sa.total3 ELSE CASE WHEN sa.R4=3 THEN sa.total4 ELSE CASE WHEN sa.R5=3 THEN sa.total5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.total6 ELSE NULL END  END END END END END as total3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.biko1 ELSE CASE WHEN sa.R2=3 THEN sa.biko2 ELSE CASE WHEN sa.R3=3 THEN sa.biko3 ELSE CASE WHEN sa.R4=3 THEN sa.biko4 ELSE CASE WHEN sa.R5=3 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.biko6 ELSE NULL END  END END END END END as biko3 ");

            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.syosu1 ELSE CASE WHEN sa.R2=3 THEN sa.syosu2 ELSE CASE WHEN sa.R3=3 THEN sa.syosu3 ELSE CASE WHEN sa.R4=3 THEN sa.syosu4 ELSE CASE WHEN sa.R5=3 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.syosu6 ELSE NULL END  END END END END END as syosu3 ");



            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.item1 ELSE CASE WHEN sa.R2=4 THEN sa.item2 ELSE CASE WHEN sa.R3=4 THEN sa.item3 ELSE CASE WHEN sa.R4=4 THEN sa.item4 ELSE CASE WHEN sa.R5=4 THEN sa.item5 ELSE CASE WHEN sa.R6 = 4 THEN sa.item6 ELSE NULL END  END END END END END as item4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.mate1 ELSE CASE WHEN sa.R2=4 THEN sa.mate2 ELSE CASE WHEN sa.R3=4 THEN sa.mate3 ELSE CASE WHEN sa.R4=4 THEN sa.mate4 ELSE CASE WHEN sa.R5=4 THEN sa.mate5 ELSE CASE WHEN sa.R6 = 4 THEN sa.mate6 ELSE NULL END  END END END END END as mate4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=4 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=4 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=4 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=4 THEN sa.sunpo5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.sunpo6 ELSE NULL END  END END END END END as sunpo4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.suryo1 ELSE CASE WHEN sa.R2=4 THEN sa.suryo2 ELSE CASE WHEN sa.R3=4 THEN sa.suryo3 ELSE CASE WHEN sa.R4=4 THEN sa.suryo4 ELSE CASE WHEN sa.R5=4 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.price1 ELSE CASE WHEN sa.R2=4 THEN sa.price2 ELSE CASE WHEN sa.R3=4 THEN sa.price3 ELSE CASE WHEN sa.R4=4 THEN sa.price4 ELSE CASE WHEN sa.R5=4 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.price6 ELSE NULL END  END END END END END as price4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.total1 ELSE CASE WHEN sa.R2=4 THEN sa.total2 ELSE CASE WHEN sa.R3=4 THEN sa.total3 ELSE CASE WHEN sa.R4=4 THEN sa.total4 ELSE CASE WHEN sa.R5=4 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.total6 ELSE NULL END  END END END END END as total4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.biko1 ELSE CASE WHEN sa.R2=4 THEN sa.biko2 ELSE CASE WHEN sa.R3=4 THEN sa.biko3 ELSE CASE WHEN sa.R4=4 THEN sa.biko4 ELSE CASE WHEN sa.R5=4 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.biko6 ELSE NULL END  END END END END END as biko4 ");

            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.syosu1 ELSE CASE WHEN sa.R2=4 THEN sa.syosu2 ELSE CASE WHEN sa.R3=4 THEN sa.syosu3 ELSE CASE WHEN sa.R4=4 THEN sa.syosu4 ELSE CASE WHEN sa.R5=4 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu4 ");



            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.item1 ELSE CASE WHEN sa.R2=5 THEN sa.item2 ELSE CASE WHEN sa.R3=5 THEN sa.item3 ELSE CASE WHEN sa.R4=5 THEN sa.item4 ELSE CASE WHEN sa.R5=5 THEN sa.item5 ELSE CASE WHEN sa.R6 = 5 THEN sa.item6 ELSE NULL END  END END END END END as item5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.mate1 ELSE CASE WHEN sa.R2=5 THEN sa.mate2 ELSE CASE WHEN sa.R3=5 THEN sa.mate3 ELSE CASE WHEN sa.R4=5 THEN sa.mate4 ELSE CASE WHEN sa.R5=5 THEN sa.mate5 ELSE CASE WHEN sa.R6 = 5 THEN sa.mate6 ELSE NULL END  END END END END END as mate5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=5 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=5 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=5 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=5 THEN sa.sunpo5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.sunpo6 ELSE NULL END  END END END END END as sunpo5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.suryo1 ELSE CASE WHEN sa.R2=5 THEN sa.suryo2 ELSE CASE WHEN sa.R3=5 THEN sa.suryo3 ELSE CASE WHEN sa.R4=5 THEN sa.suryo4 ELSE CASE WHEN sa.R5=5 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.price1 ELSE CASE WHEN sa.R2=5 THEN sa.price2 ELSE CASE WHEN sa.R3=5 THEN sa.price3 ELSE CASE WHEN sa.R4=5 THEN sa.price4 ELSE CASE WHEN sa.R5=5 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.price6 ELSE NULL END  END END END END END as price5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.total1 ELSE CASE WHEN sa.R2=5 THEN sa.total2 ELSE CASE WHEN sa.R3=5 THEN sa.total3 ELSE CASE WHEN sa.R4=5 THEN sa.total4 ELSE CASE WHEN sa.R5=5 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.total6 ELSE NULL END  END END END END END as total5 ");

            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.biko1 ELSE CASE WHEN sa.R2=5 THEN sa.biko2 ELSE CASE WHEN sa.R3=5 THEN sa.biko3 ELSE CASE WHEN sa.R4=5 THEN sa.biko4 ELSE CASE WHEN sa.R5=5 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.biko6 ELSE NULL END  END END END END END as biko5 ");



            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.syosu1 ELSE CASE WHEN sa.R2=5 THEN sa.syosu2 ELSE CASE WHEN sa.R3=5 THEN sa.syosu3 ELSE CASE WHEN sa.R4=5 THEN sa.syosu4 ELSE CASE WHEN sa.R5=5 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu5 ");


            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.item1 ELSE CASE WHEN sa.R2=6 THEN sa.item2 ELSE CASE WHEN sa.R3=6 THEN sa.item3 ELSE CASE WHEN sa.R4=6 THEN sa.item4 ELSE CASE WHEN sa.R5=6 THEN sa.item5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.item6 ELSE NULL END  END END END END END as item6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.mate1 ELSE CASE WHEN sa.R2=6 THEN sa.mate2 ELSE CASE WHEN sa.R3=6 THEN sa.mate3 ELSE CASE WHEN sa.R4=6 THEN sa.mate4 ELSE CASE WHEN sa.R5=6 THEN sa.mate5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.mate6 ELSE NULL END  END END END END END as mate6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.sunpo1 ELSE CASE WHEN sa.R2=6 THEN sa.sunpo2 ELSE CASE WHEN sa.R3=6 THEN sa.sunpo3 ELSE CASE WHEN sa.R4=6 THEN sa.sunpo4 ELSE CASE WHEN sa.R5=6 THEN sa.sunpo5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.sunpo6 ELSE NULL END  END END END END END as sunpo6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.suryo1 ELSE CASE WHEN sa.R2=6 THEN sa.suryo2 ELSE CASE WHEN sa.R3=6 THEN sa.suryo3 ELSE CASE WHEN sa.R4=6 THEN sa.suryo4 ELSE CASE WHEN sa.R5=6 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.price1 ELSE CASE WHEN sa.R2=6 THEN sa.price2 ELSE CASE WHEN sa.R3=6 THEN sa.price3 ELSE CASE WHEN sa.R4=6 THEN sa.price4 ELSE CASE WHEN sa.R5=6 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.price6 ELSE NULL END  END END END END END as price6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.total1 ELSE CASE WHEN sa.R2=6 THEN sa.total2 ELSE CASE WHEN sa.R3=6 THEN sa.total3 ELSE CASE WHEN sa.R4=6 THEN sa.total4 ELSE CASE WHEN sa.R5=6 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.total6 ELSE NULL END  END END END END END as total6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.biko1 ELSE CASE WHEN sa.R2=6 THEN sa.biko2 ELSE CASE WHEN sa.R3=6 THEN sa.biko3 ELSE CASE WHEN sa.R4=6 THEN sa.biko4 ELSE CASE WHEN sa.R5=6 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.biko6 ELSE NULL END  END END END END END as biko6 ");

            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.syosu1 ELSE CASE WHEN sa.R2=6 THEN sa.syosu2 ELSE CASE WHEN sa.R3=6 THEN sa.syosu3 ELSE CASE WHEN sa.R4=6 THEN sa.syosu4 ELSE CASE WHEN sa.R5=6 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu6 ");

            // The sum uses the uncompacted totals, and ISNULL turns each missing detail into 0, so
            // slots moved by ranking don't change it.
            sb.Append(" ,(ISNULL(sa.total1,0) + ISNULL(sa.total2,0) + ISNULL(sa.total3,0) + ISNULL(sa.total4,0) + ISNULL(sa.total5,0) + ISNULL(sa.total6,0) ) as sum");


            sb.Append(" from");
            // The derived table sa collapses the slip to one row. Every column uses MAX(CASE
            // detailsNO WHEN n ...), which keeps the only non-NULL value for detail n.
            sb.Append(" (select ");
            sb.Append(" MAX(s.clientCD) as clientCD");
            sb.Append(" ,CONVERT(VARCHAR,MAX(s.saledate),111) as saledate");
            sb.Append(" ,MAX(s.saleNo) as saleNo");
            sb.Append(" ,MAX(s.biko) as biko");

            // The item text is the name plus a space, followed by bikoz. The space sits inside
            // ISNULL(itemname + ' ', ''), so a NULL name adds neither the name nor the space.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN ISNULL(s.itemname + ' ','') + ISNULL(s.bikoz,'')  ELSE null END) as item1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.materialtext ELSE null END) as mate1");
            // Each dimension is right-aligned to four characters with RIGHT('    '+value,4), which
            // keeps only the last four characters of longer values. For example, length 120, width
            // 35 and no height give " 120 X   35    ", because ' X '+NULL is NULL and ISNULL puts
            // blanks in its place.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.saleamout ELSE null END) as suryo1");
            // The price is split in two for printing: FLOOR gives the whole part here, and the
            // syosu column below supplies the decimals. The total is cast to decimal(20,0), which
            // has no fractional digits.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN FLOOR(s.saleprice) ELSE null END) as price1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.biko ELSE null END) as biko1");

            // syosu takes the last two characters of the price converted to text. "00" gives NULL,
            // and anything else becomes '.' plus those two characters, so a price text ending in
            // .25 yields ".25". Together with FLOOR above, the report prints whole part and
            // decimals separately.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CASE " +
                " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
                " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
                " ELSE null END) as syosu1");


            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN ISNULL(s.itemname + ' ','' )+ ISNULL(s.bikoz,'') ELSE null END) as item2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.materialtext ELSE null END) as mate2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.saleamout ELSE null END) as suryo2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN FLOOR(s.saleprice) ELSE null END) as price2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.biko ELSE null END) as biko2");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CASE " +
            " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
            " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
            " ELSE null END) as syosu2");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN ISNULL(s.itemname + ' ','') + ISNULL(s.bikoz,'') ELSE null END) as item3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.materialtext ELSE null END) as mate3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.saleamout ELSE null END) as suryo3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN FLOOR(s.saleprice) ELSE null END) as price3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.biko ELSE null END) as biko3");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CASE " +
              " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
              " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
              " ELSE null END) as syosu3");



            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN ISNULL(s.itemname +' ','')+ ISNULL(s.bikoz,'') ELSE null END) as item4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.materialtext ELSE null END) as mate4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.saleamout ELSE null END) as suryo4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN FLOOR(s.saleprice) ELSE null END) as price4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.biko ELSE null END) as biko4");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CASE " +
            " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
            " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
            " ELSE null END) as syosu4");



            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN ISNULL(s.itemname + ' ' ,'')+ ISNULL(s.bikoz,'') ELSE null END) as item5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.materialtext ELSE null END) as mate5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.saleamout ELSE null END) as suryo5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN FLOOR(s.saleprice) ELSE null END) as price5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.biko ELSE null END) as biko5");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CASE " +
             " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
             " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
             " ELSE null END) as syosu5");


            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN ISNULL(s.itemname + ' ','') + ISNULL(s.bikoz,'') ELSE null END) as item6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.materialtext ELSE null END) as mate6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN ISNULL(RIGHT('    ' + CONVERT(VARCHAR, s.length), 4),'    ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR, s.width), 4),'     ')+ ISNULL(' X '+RIGHT('    ' + CONVERT(VARCHAR,s.height), 4),'    ') ELSE null END) as sunpo6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.saleamout ELSE null END) as suryo6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN FLOOR(s.saleprice) ELSE null END) as price6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.biko ELSE null END) as biko6");

            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CASE " +
             " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+" +
             " SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END "+
             " ELSE null END) as syosu6");


            // Each Rn is the RANK of detail n among the live detail rows of the slip, ordered by
            // detailsno, and is NULL when detail n is missing or deleted. The outer CASE chains
            // read these ranks to compact the slots.
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 1 ) AS R1 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 2 ) AS R2 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 3 ) AS R3 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 4 ) AS R4 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 5 ) AS R5 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 6 ) AS R6 ");

            sb.Append(" From");
            sb.Append(" t_sale as s");
            sb.Append(" where saleno = @saleno");          
            sb.Append(" AND   ddate is null");
            // Grouping by saleno, with the WHERE fixing one saleno, gives at most one row. A slip
            // with no live rows gives none, and the caller then reports no data.
            sb.Append(" group by saleno");
            sb.Append(" ) as sa");
            // The comma joins act as inner joins. No row comes back if the client, its claim
            // client or the m_control row for this login is missing, and NohinSyo then shows the
            // no-data message.
            sb.Append(" ,m_client as m1");
            sb.Append(" ,m_client as m2");
            sb.Append(" ,m_control as mc");
            sb.Append(" WHERE sa.clientCD = m1.clientCD");
            sb.Append(" AND  m1.claimclientCD = m2.clientCD");
            // m1 supplies the client's own address block, m2 only the name of the client that
            // m1.claimclientCD points to, and mc the company block for the current login.
            sb.Append(" AND mc.loginID = @id");
            
            cmd.AppendQuery(sb.ToString());

            // The slip number on screen is used as the sale number for the report.
            cmd.AddParameter("@saleno", tbDenpyoNo.Text);
            cmd.AddParameter("@id", ICAppConfigs.LoginID);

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

            return dt;
        }
        #endregion

        #region 売上モニタ
        /// <summary>
        /// 納品モニターのデータ取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetUriageMonitorList()
        {
            // Returns every t_sale row whose sdate falls on the date in tbNengappi, including
            // soft-deleted rows. Each row carries flags that tell deleted, new and fully deleted
            // slips apart. Rows are ordered by slip, then by detail.
            DataTable dtbl = new DataTable();
            var cmd = ICSqlClient.CreateBuilder();
            StringBuilder sb = new StringBuilder();
            sb.Append(" SELECT ");
            sb.Append("   ts.saleNO ");
            sb.Append(" , ts.detailsNO ");
            sb.Append(" , CONVERT(VARCHAR, ts.saledate, 111) saledate ");
            sb.Append(" , ts.clientCD ");
            sb.Append(" , ts.itemCD ");
            sb.Append(" , ts.itemname ");
            sb.Append(" , ts.length ");
            sb.Append(" , ts.width ");
            sb.Append(" , ts.height,ts.saleamout ");
            // Missing dimensions become four blanks, unlike Src_Nouhin, so the " X " separators
            // always appear. For example, 120, NULL and 40 give " 120 X      X   40".
            sb.Append(" , ((CASE WHEN ts.length IS NOT NULL THEN RIGHT( '    ' + CAST( ts.length AS VARCHAR ), 4 )ELSE '    ' END) + ' X ' + (CASE WHEN ts.width IS NOT NULL THEN (RIGHT( '    ' + CAST( ts.width AS VARCHAR ), 4 ))ELSE '    ' END) +' X ' + (CASE WHEN ts.height IS NOT NULL THEN  (RIGHT( '    ' + CAST( ts.height AS VARCHAR ), 4 )) ELSE '    ' END)) as sunpou ");
            sb.Append(" , ts.saleprice AS saleprice ");
            // Style 1 formats the total with separators, and REPLACE removes a trailing ".00", so
            // a total of 1,234.00 shows as "1,234".
            sb.Append(" , REPLACE(CONVERT(VARCHAR,ts.total,1),'.00','') AS subtotal ");
            sb.Append(" , ts.biko ");
            sb.Append(" , CONVERT(VARCHAR, ts.udate, 111) udate ");
            sb.Append(" , mc.clientname ");
            // is_delete is 1 for a row that carries a ddate stamp, meaning it was soft-deleted.
            sb.Append(" , (CASE WHEN ts.ddate IS NULL THEN 0 ELSE 1 END) AS is_delete ");
            // is_new is 1 when sdate still equals csdate, the date the row was created with. It
            // becomes 0 once a later save gives it a different sdate.
            sb.Append(" , (CASE WHEN ts.sdate <> ts.csdate THEN 0 ELSE 1 END) AS is_new ");
            // is_den_delete is 1 when no live row remains on the whole slip, so every row of a
            // slip deleted with Dlt_data shows 1.
            sb.Append(" , (CASE WHEN EXISTS(SELECT ts2.saleNO FROM t_sale ts2 WHERE ts.saleNO = ts2.saleNO AND ts2.ddate IS NULL) THEN 0 ELSE 1 END) AS is_den_delete ");
            sb.Append(" FROM t_sale ts ");
            sb.Append("      LEFT OUTER JOIN m_client mc ON ts.clientCD = mc.clientCD ");
            // The range is half-open, from midnight of the date up to but not including midnight
            // of the next day, so any time on that day matches.
            sb.Append(" WHERE (ts.sdate >= @udate AND ts.sdate < @udate_e)  ");
            sb.Append(" ORDER BY ts.saleNO,ts.detailsNO ");
            cmd.AppendQuery(sb.ToString());
            cmd.AddParameter("@udate", ICValidateDateText.GetValue(tbNengappi));
            // .Value on the date from ICValidateDateText.GetValue requires the date box to hold a
            // valid date. With an empty nullable it throws.
            cmd.AddParameter("@udate_e", ICValidateDateText.GetValue(tbNengappi).Value.AddDays(1));

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    dtbl.Load(cmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dtbl;
        }
        #endregion
        #region 締チェック
        /// <summary>
        /// Returns true when any t_buy_Monthly row has an edate in the same year and month as the
        /// picker's date. Both sides are compared as "yyyy/MM" text, so the day of the month
        /// doesn't matter. The picker must have a selected date, or .Value throws.
        /// </summary>
        private bool CheckShime(ICDatePicker icdp)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            // The format string yields year and month only, matching Format(edate,'yyyy/MM') in
            // the query below.
            string s_date = icdp.SelectedDate.Value.ToString("yyyy/MM");

            Smart.NorlaRo.ICSqlCommand cmd = Smart.NorlaRo.ICSqlClient.CreateBuilder();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // DISTINCT months come first, so the result has at most one row per month. The caller
            // only tests whether any row came back.
            sb.Append(@"
SELECT
	--count(*) AS count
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
");

            cmd.AppendQuery(sb.ToString());
            cmd.AddParameter("@sDate", s_date);

            using (System.Data.SqlClient.SqlConnection cn = Smart.NorlaRo.ICSqlClient.CreateConnection())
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

            // 取得件数が0以上の場合は月次集計済みだからtrueを返す
            if (dt.Rows.Count == 0)
            {
                // No monthly row for that month means the month is still open, and saving and
                // deleting are allowed.
                return false;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ShiireNyuryoku()
        {
            // InitializeComponent creates the named controls. The row arrays stay null until
            // Initialize runs ToSinkiModo.
            InitializeComponent();
        }

        /// <summary>
        /// 初期化処理。
        /// </summary>
        /// <param name="obj">遷移元から受け取ったパラメータ</param>
        /// <returns>遷移元へ渡すパラメータ</returns>
        public override object Initialize(object obj = null)
        {
            // ToSinkiModo runs before the base call, so the row arrays exist and the screen is
            // cleared before anything else uses them. Sinki, Henko and Sakujo call Initialize
            // again after a save to return to new mode.
            ToSinkiModo();
            return base.Initialize(obj);
        }

        #region 戻る
        /// <summary>
        /// 戻るボタンのクリックイベントを処理
        /// イベントは共通処理を呼ぶだけなので、ここでF7キーダブったらリターン
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // The same guard pattern is used by every button handler below. A set _btnFlg drops a
            // second click while a handler runs, IsFKeyDupe stops a repeated function-key press,
            // and finally clears the flag even after an early return or an exception.
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // The return inside try still runs finally, so the flag is reset on this path as
                // well.
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }
        #endregion
        #region 検索
        /// <summary>
        /// F6 検索
        /// DB接続を行う。
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            // Search handler: opens the slip search, loads the chosen slip, switches the page to
            // edit mode and locks saving and deleting when the slip date lies in a month that is
            // already closed.
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // The wait cursor is set before any work, and finally always sets the arrow back.
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;


                _btnFlg = true;

                // The dialog returns the selected row, or null when nothing was chosen.
                DataRow row = ShiireKensaku.ShowDialog(null);

                // Cancelling, or a row without buyNO, leaves the screen as it was.
                if (row == null || row["buyNO"] == DBNull.Value)
                {
                    return;
                }

                // Search_Shiire with a number returns the detail table, and FillData puts its
                // header into the top fields and each detail into its row.
                FillData(Search_Shiire(row["buyNO"].ToString()));

                // Mode "3" sets the edit title and enables both Save and Delete. The closed-month
                // check below can disable them again.
                AllenableChg("3");

                Dispatcher.BeginInvoke(new Action(() => tbAmout1.Focus()));

                // The check uses the date just loaded from the slip, not the date on screen before
                // the search.
                bool bShimeri = CheckShime(this.tbNengappi);
                if (bShimeri)
                {
                    MessageBox.Show("月次集計済みのデータです\n変更・削除は出来ません");
                    // The buttons stay disabled until a mode change enables them again, such as
                    // the Clear button going through ToSinkiModo to AllenableChg("1").
                    this.btnSakujo.IsEnabled = false;
                    this.btnTouroku.IsEnabled = false;
                }
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region 削除
        /// <summary>
        /// F7 削除
        /// </summary>
        private void btnSakujo_Click(object sender, RoutedEventArgs e)
        {
            // Delete handler: same guard as the other buttons, then Sakujo, which asks for
            // confirmation and soft-deletes the slip.
            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                Sakujo();
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region 登録処理
        /// <summary>
        /// F8 登録処理
        /// </summary>
        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the button before the guard, so focus leaves the text box being
            // edited before the save logic runs.
            btnTouroku.Focus();
            //Disposeされているので、この参照を初回に保持する
            Key accKey = Key.F1;

            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                // false means no printing on this path, so accKey is passed along but NohinSyo is
                // not reached from this button.
                Touroku(false,accKey);
            }
            finally
            {
                //初回のフォーカスがボタンなので、フォーカスが正常に動くように遅延させる
                Dispatcher.BeginInvoke(new Action(() => 
                _btnFlg = false ));
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 履歴検索
        /// <summary>
        /// F9 履歴検索
        /// </summary>
        private void btnRireki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                // The history dialog gets the supplier number and the count of empty screen rows
                // from LinCount. It returns the selected rows in pr_rtn, which is null when
                // nothing was chosen.
                ShiireRireki wndShiireRireki = new ShiireRireki();
                wndShiireRireki.ps_tcd = this.tbShiireNO.Text;
                wndShiireRireki.linCount = LinCount();
                wndShiireRireki.ShowDialog();

                // A null result means the dialog closed without a choice, and the screen is left
                // unchanged.
                if (wndShiireRireki.pr_rtn == null)
                {
                    return;
                }

                // Hanei places the returned rows into the empty screen rows in order. The number
                // of rows it needs matches what LinCount reported.
                Hanei(wndShiireRireki.pr_rtn);
                
                Dispatcher.BeginInvoke(new Action(() => this.tbShiireNO.Focus()));
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 受注参照
        /// <summary>
        /// F10 受注参照
        /// </summary>
        private void btnJuchu_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;

                _btnFlg = true;
                // Order-reference dialog, handled the same way as history: supplier number and
                // empty-row count go in, and chosen rows come back for Hanei.
                ShiireJuchu wndShiireJuchu = new ShiireJuchu();
                wndShiireJuchu.ps_tcd = this.tbShiireNO.Text;
                wndShiireJuchu.linCount = LinCount();
                wndShiireJuchu.ShowDialog();
                if (wndShiireJuchu.pr_rtn == null)
                {
                    return;
                }
                // Rows copied from orders carry an order number. Hanei writes it while
                // _nowDataFilling blocks the item lookup, so the number is not cleared.
                Hanei(wndShiireJuchu.pr_rtn);
                Dispatcher.BeginInvoke(new Action(() => this.tbShiireNO.Focus()));
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region クリア
        /// <summary>
        /// F11 クリア
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                // Clearing asks for no confirmation. ToSinkiModo wipes the screen, empties the
                // slip number, which switches the page to new mode, and sets the processing date
                // again.
                ToSinkiModo();
            }
            finally
            {
                _btnFlg = false;
            }
        }
        #endregion

        #region 仕入先
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                // The dialog writes the chosen supplier into tbShiireNO. The change then runs
                // tbShiireNO_ICValueChanged, which looks up the name and recomputes the total.
                ICCommons.ShowDialogShiiresakiKensaku(this.tbShiireNO);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void tbShiiresakiNo_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing up or down in a supplier box opens the same search dialog for the box that
            // raised the event.
            if (ICCommons.IsKeyDown_Up(e))
            {
                //上下キーで検索を実行する
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }
        }
        #endregion

        #region 商品
        /// <summary>
        /// Each item-number box passes itself and its 1-based row to Search_ShiireShohin, which
        /// turns the row into an array index.
        /// </summary>
        private void tbItemNO1_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 1);
        }
        private void tbItemNO2_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 2);
        }
        private void tbItemNO3_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 3);
        }
        private void tbItemNO4_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 4);
        }
        private void tbItemNO5_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 5);
        }
        private void tbItemNO6_ICValueChanged(object sender, EventArgs e)
        {
            Search_ShiireShohin((ICTextBox)sender, 6);
        }
        /// <summary>
        /// Each item button opens the item search for its own row's number box. A chosen item then
        /// starts the name lookup through that box's value-changed handler.
        /// </summary>
        private void btnShohin1_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                // Row 1's button targets tbItemNO1 directly. The five handlers below differ only
                // in the box they pass.
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO1);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnShohin2_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO2);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnShohin3_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO3);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnShohin4_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO4);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnShohin5_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO5);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnShohin6_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }

            try
            {
                if (IsFKeyDupe()) return;


                _btnFlg = true;
                ICCommons.ShowDialogSyohinKensaku(this.tbItemNO6);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                //上下キーで検索を実行する
                ICCommons.ShowDialogSyohinKensaku((ICTextBox)sender);
            }
        }

        #endregion

        /// <summary>
        /// The header back button runs the same guarded handler as the footer button.
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // The help address from configuration is handed to Process.Start, which opens it
                // with the shell's default handler.
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        #region "選択した行を消すボタン"
        /// <summary>
        /// 選択した行を消すボタンである。
        /// </summary>
        private void btnGyoSakujo1_Click(object sender, RoutedEventArgs e)
        {
            // Each row-delete button clears only its screen row. In edit mode, the next save turns
            // a stored row that is now blank into a soft delete through Upd_data.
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
        /// 1行を消す
        /// </summary>
        /// <param name="row">行</param>
        private void ClearOneGyo(int row)
        {
            // Rows 1–6 map to indexes 0–5, and a value below 1 is ignored.
            if (row < 1)
            {
                return;
            }

            // Passing null makes SetDbdata2Screen blank all seven fields of the row.
            this.SetDbdata2Screen(row - 1, null);
        }
        #endregion

        #region 全項目のGotFocus IsMouseCapturedChangedイベント
        /// <summary>
        /// 画面上の入力型項目が選択されたときのイベント
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            //テキストボックスが入力された時点で選択されている状態をキープし、ユーザビリティを改善
            if ((sender as System.Windows.Controls.TextBox) != null)
            {
                (sender as System.Windows.Controls.TextBox).SelectAll();
            }
        }

        /// <summary>
        /// 全項目のIsMouseCapturedChangedイベント
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //テキストボックスが入力された時点で選択されている状態をキープし、ユーザビリティを改善
            if ((sender as System.Windows.Controls.TextBox) != null)
            {
                (sender as System.Windows.Controls.TextBox).SelectAll();
            }
        }
        #endregion

        /// <summary>
        /// 表示したい項目を、コントロールに当てはめる。
        /// </summary>
        /// <param name="dt_list">検索で呼んだデータ</param>
        private void FillData(DataTable dt_list)
        {
            // Shows a loaded slip on screen. An empty table marks the slip-number box invalid,
            // shows the no-data message and puts focus back in that box. Otherwise all six rows
            // are blanked, the header comes from the first row, and each detail goes to the row
            // given by its detailsNO.
            try
            {
                //表示項目の初期化
                if (1 > dt_list.Rows.Count)
                {
                    // Marking the box invalid and returning leaves the current screen rows
                    // untouched.
                    tbDenpyoNo.IsValid = false;
                    ICCommons.ShowNoDataMessageBox();
                    Dispatcher.BeginInvoke(new Action(() => tbDenpyoNo.Focus()));

                    return;
                }
                else
                {
                    tbDenpyoNo.IsValid = true;
                }

                // All rows are blanked first, so screen rows with no matching detail, such as gaps
                // in detailsNO, end up empty and not left over from an earlier slip.
                this.SetDbdata2Screen(0, null);
                this.SetDbdata2Screen(1, null);
                this.SetDbdata2Screen(2, null);
                this.SetDbdata2Screen(3, null);
                this.SetDbdata2Screen(4, null);
                this.SetDbdata2Screen(5, null);

                DataRow row;
                //値をセット　共通項目
                if (0 < dt_list.Rows.Count)
                {
                    // All rows of one slip share the same number, supplier and date, so the first
                    // row is enough for the header fields.
                    row = dt_list.Rows[0];
                    tbDenpyoNo.ICSetValue(row["buyNO"]);
                    tbShiireNO.ICSetValue(row["supplierNO"]);
                    tbNengappi.ICSetValue(row["buydate"]);
                }
                //値をセット　明細項目
                foreach (DataRow rw in dt_list.Rows)
                {
                    // detailsNO is matched as text. A value outside 1–6 matches no case and is
                    // left off the screen.
                    switch (rw["detailsNO"].ToString())
                    {
                        case "1":
                            SetDbdata2Screen(0, rw);
                            break;
                        case "2":
                            SetDbdata2Screen(1, rw);
                            break;
                        case "3":
                            SetDbdata2Screen(2, rw);
                            break;
                        case "4":
                            SetDbdata2Screen(3, rw);
                            break;
                        case "5":
                            SetDbdata2Screen(4, rw);
                            break;
                        case "6":
                            SetDbdata2Screen(5, rw);
                            break;
                    }
                }
            }
            finally
            {
                _nowDataFilling = false;
            }
        }

        /// <summary>
        /// DBの情報を画面に設定する。
        /// </summary>
        /// <param name="idx">行(添え字)</param>
        /// <param name="row">行データ</param>
        private void SetDbdata2Screen(int idx, DataRow row)
        {
            //空セットは処理を分ける
            if (row == null)
            {
                // Blanking writes empty strings through ICSetValue to all seven fields of the row,
                // amount and order number included.
                _icd[idx].ICSetValue(string.Empty);
                _iname[idx].ICSetValue(string.Empty);
                _amo[idx].ICSetValue(string.Empty);
                _price[idx].ICSetValue(string.Empty);
                _biko[idx].ICSetValue(string.Empty);
                _total[idx].ICSetValue(string.Empty);
                _ord[idx].ICSetValue(string.Empty);

                return;
            }

            // The row shows itemNO, the number the user types, not the stored itemCD. A DBNull
            // column becomes an empty string through ToString.
            _icd[idx].ICSetValue(row["itemNO"].ToString());
            _iname[idx].ICSetValue(row["itemname"].ToString());
            _amo[idx].ICSetValue(row["buyamout"].ToString());
            _price[idx].ICSetValue(row["buyprice"].ToString());
            _biko[idx].ICSetValue(row["biko"].ToString());
            _total[idx].ICSetValue(row["buytotal"].ToString());
            _ord[idx].ICSetValue(row["orderNO"].ToString());
        }

        /// <summary>
        /// 画面のモードによる項目制御
        /// </summary>
        /// <param name="as_mode">新規・なし(a)・変更(編集)・削除・照会</param>
        private void AllenableChg(string as_mode)
        {
            //新規モード
            if (as_mode=="1")
            {
                //画面の初期化
                ICCommons.ClearRecur(gdContrntsRegion1);
                // Mode "1" clears both content regions, sets the new-entry title, enables Save and
                // disables Delete. Mode "2" only sets the title and enables Save. Modes "3" and
                // "4" set the edit title with both buttons enabled. A mode string matching none of
                // these changes nothing.
                ICCommons.ClearRecur(gdContrntsRegion2);
                lbPageTitleControl.Content = " 仕 入 入 力 (新規登録) ";
                this.btnTouroku.IsEnabled = true;
                btnSakujo.IsEnabled = false;
            }
            //新規入力
            if (as_mode=="2")
            {
                lbPageTitleControl.Content = " 仕 入 入 力 (新規登録) ";
                this.btnTouroku.IsEnabled = true;
            }
            //変更モード
            if ("3".Equals(as_mode))
            {
                lbPageTitleControl.Content = " 仕 入 入 力 (変更・削除) ";
                this.btnTouroku.IsEnabled = true;
                btnSakujo.IsEnabled = true;
            }
            //変更入力
            if ("4".Equals(as_mode))
            {
                lbPageTitleControl.Content = " 仕 入 入 力 (変更・削除) ";
                this.btnTouroku.IsEnabled = true;
                this.btnSakujo.IsEnabled = true;
            }
            //削除入力
            if ("5".Equals(as_mode))
            {
                // Mode "5" keeps the edit title but disables both Save and Delete, so the screen
                // can only be viewed.
                lbPageTitleControl.Content = " 仕 入 入 力 (変更・削除) ";
                this.btnTouroku.IsEnabled = false;
                btnSakujo.IsEnabled = false;
            }

        }

        /// <summary>
        /// A supplier change first refreshes the supplier fields, then recomputes the grand total.
        /// </summary>
        private void tbShiireNO_ICValueChanged(object sender, EventArgs e)
        {
            Search_Shiire();
            Calc_Total();
        }

        /// <summary>
        /// The handlers below all recompute the grand total from the six row amounts whenever one
        /// of the amount boxes changes.
        /// </summary>
        private void tbTotal_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        private void tbTotal1_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        private void tbTotal2_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        private void tbTotal3_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        private void tbTotal4_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        private void tbTotal5_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        private void tbTotal6_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }
        /// <summary>
        /// 登録
        /// </summary>
        private void Touroku(bool isInsatsu,Key accKey)
        {
            //画面の入力チェック
            if (!Validate())
            {
                // The save order is: field checks, closed-month check on the slip date,
                // confirmation, then insert or update. Any failed step returns before the database
                // is touched.
                return;
            }
            //締チェック
            bool bShimeri = CheckShime(this.tbNengappi);
            // A slip date in a month that already has a t_buy_Monthly entry blocks both new and
            // edited slips.
            if (bShimeri)
            {
                // Focus goes to the date first, so after the message the user is already on the
                // field to change.
                tbNengappi.Focus();
                MessageBox.Show("月次集計済みの仕入日です\n登録は出来ません");
                return;
            }
            //確認メッセージボックス
            var isSinki = this.IsSinkiMode();
            // The two flags tell the shared confirmation box whether this is a new registration or
            // a change.
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(isSinki, !isSinki))
            {
                return;
            }

            //データ登録処理
            //新規モード時
            #region 新規モード時の登録
            if (isSinki)
            {
                // New mode is chosen by an empty slip-number box, so a loaded slip always goes
                // down the update path.
                Sinki(isInsatsu,accKey);
            }
            //修正モード時
            else
            {
                // Edit mode writes under the number on screen through Upd_data's per-row update,
                // delete or insert.
                Henko(isInsatsu,accKey);
            }
            #endregion
        }

        /// <summary>
        /// 新規登録時の処理
        /// </summary>
        private void Sinki(bool isInsatsu, Key accKey)
        {
            // Ins_data returns false for a slip number that is taken. In that case the screen
            // keeps its input, so the user can save again.
            if (Ins_data())
            {
                //納品書
                if (isInsatsu)
                {
                    NohinSyo(accKey);
                }

                //初期化処理を呼び出す
                this.Initialize();

                ICCommons.ShowCompleteMessageBox();
            }
            else
            {
                // This message is shown whenever Ins_data returns false.
                ICCommons.ShowDupeNoMessageBox();
            }
        }

        /// <summary>
        /// 修正時の処理
        /// </summary>
        private void Henko(bool isInsatsu, Key accKey)
        {
            // An exception from Upd_data propagates out of Henko before Initialize, so the screen
            // keeps its values and the completion message is not shown.
            this.Upd_data();
            // Printing runs before Initialize, while tbDenpyoNo still holds the slip number that
            // Src_Nouhin queries.
            if (isInsatsu) 
            {
                NohinSyo(accKey);
            }

            //初期化処理を呼び出す
            this.Initialize();

            // The completion message comes after Initialize, so it appears over the cleared
            // new-entry screen.
            ICCommons.ShowCompleteMessageBox();
        }
        /// <summary>
        /// データの削除
        /// </summary>
        private void Sakujo()
        {
            // Asks for confirmation, soft-deletes the whole slip with Dlt_data, then resets the
            // page to new mode.
            if (!ICCommons.ShowConfirmDeleteMessageBox())
            {
                return;
            }


            // Dlt_data reads the slip number and date from the screen, so it has to run before
            // Initialize clears them.
            this.Dlt_data();

            //初期化処理を呼び出す
            this.Initialize();

            ICCommons.ShowCompleteMessageBox();
        }
        /// <summary>
        /// 参照画面から取得したデータを画面に反映する
        /// </summary>
        /// <param name="dataRows">読み込み済みのデータ行集合</param>
        private void Hanei(DataRow[] dataRows)
        {
            // Copies rows picked in the history or order dialogs into screen rows whose item
            // number and name are both blank, taking source rows in order. For example, with row 2
            // already filled and source rows A, B, C: A goes to row 1, row 2 is skipped without
            // using a source row, B goes to row 3, C to row 4. The array needs one element for
            // each empty screen row.
            try
            {
                // The flag blocks Search_ShiireShohin while item numbers are written, so the
                // copied name and order number are not cleared or replaced.
                _nowDataFilling = true;

                // i_insRow records the last screen row filled and is passed to tab_unstop_row.
                int i_insRow = 0;   //登録する行を移動するために数えておく
                // i is the position in the source array. It advances once per empty screen row,
                // whether or not that source row had any values.
                int i = 0;
                DataRow[] rows = dataRows;

                #region 行1
                //画面上、商品入力欄1が空白であれば反映
                if (this.tbItemNO1.Text.Equals(string.Empty) && this.tbItemname1.Text.Equals(string.Empty))
                {
                    // Each value starts empty and is taken only when RowColumnValue gives
                    // non-empty text. A null source row therefore leaves all six empty and the
                    // screen row untouched.
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        // The amount column is not copied. Calc_Row works it out from price and
                        // quantity after all rows are placed.
                        this.tbItemNO1.ICSetValue(s_Icd);
                        this.tbItemname1.ICSetValue(s_Inm);
                        this.tbPrice1.ICSetValue(s_price);
                        this.tbAmout1.ICSetValue(s_amo);
                        this.tbOrderNo1.ICSetValue(s_ord);
                        this.tbBiko1.ICSetValue(s_biko);

                        // Row 2 onward repeat this block for their own controls; only the target
                        // boxes and the row number differ.
                        i_insRow = 1;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    // The source index moves on even when the source row was empty, so each empty
                    // screen row takes exactly one source element.
                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                #region 行2
                // Row 2 is used only if both its item number and name are blank, the same test
                // that LinCount counts.
                if (this.tbItemNO2.Text.Equals(string.Empty) && this.tbItemname2.Text.Equals(string.Empty))
                {
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        this.tbItemNO2.ICSetValue(s_Icd);
                        this.tbItemname2.ICSetValue(s_Inm);
                        this.tbPrice2.ICSetValue(s_price);
                        this.tbAmout2.ICSetValue(s_amo);
                        this.tbOrderNo2.ICSetValue(s_ord);
                        this.tbBiko2.ICSetValue(s_biko);

                        i_insRow = 2;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                #region 行3
                if (this.tbItemNO3.Text.Equals(string.Empty) && this.tbItemname3.Text.Equals(string.Empty))
                {
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        this.tbItemNO3.ICSetValue(s_Icd);
                        this.tbItemname3.ICSetValue(s_Inm);
                        this.tbAmout3.ICSetValue(s_amo);
                        this.tbPrice3.ICSetValue(s_price);
                        this.tbOrderNo3.ICSetValue(s_ord);
                        this.tbBiko3.ICSetValue(s_biko);

                        i_insRow = 3;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                #region 行4
                if (this.tbItemNO4.Text.Equals(string.Empty) && this.tbItemname4.Text.Equals(string.Empty))
                {
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        this.tbItemNO4.ICSetValue(s_Icd);
                        this.tbItemname4.ICSetValue(s_Inm);
                        this.tbAmout4.ICSetValue(s_amo);
                        this.tbPrice4.ICSetValue(s_price);
                        this.tbOrderNo4.ICSetValue(s_ord);
                        this.tbBiko4.ICSetValue(s_biko);

                        i_insRow = 4;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                #region 行5
                if (this.tbItemNO5.Text.Equals(string.Empty) && this.tbItemname5.Text.Equals(string.Empty))
                {
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        this.tbItemNO5.ICSetValue(s_Icd);
                        this.tbItemname5.ICSetValue(s_Inm);
                        this.tbAmout5.ICSetValue(s_amo);
                        this.tbPrice5.ICSetValue(s_price);
                        this.tbOrderNo5.ICSetValue(s_ord);
                        this.tbBiko5.ICSetValue(s_biko);

                        i_insRow = 5;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                #region 行6
                if (this.tbItemNO6.Text.Equals(string.Empty) && this.tbItemname6.Text.Equals(string.Empty))
                {
                    string s_Icd = string.Empty;
                    string s_Inm = string.Empty;
                    string s_amo = string.Empty;
                    string s_price = string.Empty;
                    string s_ord = string.Empty;
                    string s_biko = string.Empty;
                    //データを取り出す
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemno").ToString()))
                    { s_Icd = rows[i]["itemno"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "itemname").ToString()))
                    { s_Inm = rows[i]["itemname"].ToString(); }

                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "suuryou").ToString()))
                    { s_amo = rows[i]["suuryou"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "tanka").ToString()))
                    { s_price = rows[i]["tanka"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "orderno").ToString()))
                    { s_ord = rows[i]["orderno"].ToString(); }
                    if (!string.IsNullOrEmpty(RowColumnValue(rows[i], "biko").ToString()))
                    { s_biko = rows[i]["biko"].ToString(); }

                    //１つでも入っていれば登録
                    if (!string.IsNullOrEmpty(s_Icd) || !string.IsNullOrEmpty(s_Inm) || !string.IsNullOrEmpty(s_amo) ||
                        !string.IsNullOrEmpty(s_price) || !string.IsNullOrEmpty(s_ord) || !string.IsNullOrEmpty(s_biko))
                    {
                        this.tbItemNO6.ICSetValue(s_Icd);
                        this.tbItemname6.ICSetValue(s_Inm);
                        this.tbAmout6.ICSetValue(s_amo);
                        this.tbPrice6.ICSetValue(s_price);
                        this.tbOrderNo6.ICSetValue(s_ord);
                        this.tbBiko6.ICSetValue(s_biko);

                        i_insRow = 6;   //次はこの行以降に検索取得データを→

                        //登録した行を初期化対象に設定
                        tab_unstop_row(i_insRow);
                    }

                    i++;    //検索結果のカウンタを進める（読んだので５－のカウンタへ）
                }
                #endregion

                //小計を計算
                Calc_Row(1);
                // Every row's amount is recomputed because prices and quantities were set while
                // the flag was on, then the grand total follows.
                Calc_Row(2);
                Calc_Row(3);
                Calc_Row(4);
                Calc_Row(5);
                Calc_Row(6);
                Calc_Total();
            }
            finally
            {
                // The flag is reset in finally, so a failure part way through doesn't leave later
                // item lookups disabled.
                _nowDataFilling = false;
            }
        }

        #region 入力チェック
        /// <summary>
        /// 入力内容チェック
        /// </summary>
        /// <returns>true:正常　false:入力不足あり</returns>
        private bool Validate()
        {
            // 不正な値が入力されたときは共通のメッセージボックスを出して、falseを返す
            if (!ICValidatorBase.Validate(grMainContents))
            {
                // Checks run in order and stop at the first failure: the shared field validators
                // on grMainContents, then Vali_All's master checks, then the 60-character limit on
                // each item name, rows 1 to 6.
                return false;
            }

            // 項目ごとにチェックのIf文を書いていって、falseを返す
            if (!Vali_All()) { return false; }
            // Enumerable.Count counts UTF-16 characters, so a 61-character name fails and focus
            // goes to that row's name box.
            if (System.Linq.Enumerable.Count(this.tbItemname1.Text) > 60)
            {
                this.tbItemname1.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }
            if (System.Linq.Enumerable.Count(this.tbItemname2.Text) > 60)
            {
                this.tbItemname2.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }
            if (System.Linq.Enumerable.Count(this.tbItemname3.Text) > 60)
            {
                this.tbItemname3.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }
            if (System.Linq.Enumerable.Count(this.tbItemname4.Text) > 60)
            {
                this.tbItemname4.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }
            if (System.Linq.Enumerable.Count(this.tbItemname5.Text) > 60)
            {
                this.tbItemname5.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }
            if (System.Linq.Enumerable.Count(this.tbItemname6.Text) > 60)
            {
                this.tbItemname6.Focus();
                MessageBox.Show("商品名は60文字以下にしてください");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 全体チェック
        /// </summary>
        /// <returns>true:正常　false:入力不足あり</returns>
        private bool Vali_All()
        {
            // Existence checks and the one-row requirement are kept out of Validate, so the first
            // problem found sets the focus and the message.
            ICTextBox tb;

            //仕入先存在チェック
            if (!Exist_shiiresaki())
            {
                // Only the supplier box is marked invalid; an empty supplier passes Exist_shiiresaki.
                tb = tbShiireNO;
                // The supplier box is flagged invalid here and keeps that state until something
                // resets it.
                tb.IsValid = false;
                ICCommons.ShowIncorrectMessageBox("仕入先コード");
                tb.Focus();
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO1))
            {
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO2))
            {
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO3))
            {
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO4))
            {
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO5))
            {
                return false;
            }

            //商品存在チェック
            if (!this.ExistItemAndMessageShow(this.tbItemNO6))
            {
                return false;
            }

            //入力チェック
            List<ICTextBox> chkTextBoxes = new List<ICTextBox>();
            // Only item number, name, quantity, price and amount count as input here. A row
            // holding just a note or an order number doesn't meet the one-row rule, though
            // Chk_Rowdata would still save it alongside other rows.
            chkTextBoxes.AddRange(_icd);
            chkTextBoxes.AddRange(_iname);
            chkTextBoxes.AddRange(_amo);
            chkTextBoxes.AddRange(_price);
            chkTextBoxes.AddRange(_total);

            bool isExist = false;

            // The loop stops at the first box that has any text, whitespace included.
            foreach (ICTextBox itemTextBox in chkTextBoxes)
            {
                if (!string.IsNullOrEmpty(itemTextBox.Text))
                {
                    isExist = true;
                    break;
                }

            }
            // With every counted box empty, focus goes to row 1's item number before the
            // required-field message.
            if (!isExist)
            {
                //入力は1行必須
                tbItemNO1.Focus();

                ICCommons.ShowRequireMessageBox("仕入データ");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 商品存在チェックＯＫですか？
        /// </summary>
        /// <param name="tb">チェック対象の行</param>
        /// <returns>ＯＫ：true／登録なし：false</returns>
        private bool ExistItemAndMessageShow(ICTextBox tb)
        {
            // ExistItem treats a blank number as existing, so only an unknown non-blank number
            // reaches the error below.
            if (ExistItem(tb.Text))
            {
                return true;
            }

            ShowValidateError(tb, "商品コード");

            return false;
        }

        /// <summary>
        /// バリデーションエラー対応
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="name"></param>
        private void ShowValidateError(ICTextBox tb, string name)
        {
            // Marks the box invalid, shows the shared incorrect-value message naming the field,
            // then moves focus to the box.
            tb.IsValid = false;
            ICCommons.ShowIncorrectMessageBox(name);
            tb.Focus();
        }

        #endregion

        #region 更新と取得
        /// <summary>
        /// 明細の取得状況をチェック
        /// </summary>
        /// <param name="row">行</param>
        /// <returns></returns>
        private bool Chk_Rowdata(int row)
        {
            // A row counts as filled when any of its seven boxes has text, including only a note,
            // an order number or whitespace. Ins_data and Upd_data use this to choose which rows
            // to write.
            if (
                string.Empty != _icd[row].Text ||
                string.Empty != _iname[row].Text ||
                string.Empty != _price[row].Text ||
                string.Empty != _amo[row].Text ||
                string.Empty != _biko[row].Text ||
                string.Empty != _total[row].Text ||
                string.Empty != _ord[row].Text
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 明細の値を取得
        /// </summary>
        /// <param name="row">行</param>
        /// <returns></returns>
        private string[] Get_Rowdata(int row)
        {
            // Slots 3–7 and 12 are never set and stay null. The callers read only indexes 0, 1, 2,
            // 8, 9, 10 and 11.
            string[] ls_data = new string[13];

            //DBに登録する値を配列に入れる
            //商品CD
            ls_data[0] = ICCommonQuery.GetItemCD(_icd[row]);
            //商品名
            ls_data[1] = _iname[row].Text;
            //単価
            ls_data[2] = _price[row].Text;
            //数量
            ls_data[8] = string.IsNullOrEmpty(_amo[row].Text) ? string.Empty : _amo[row].IntValue().ToString();
            //備考
            ls_data[9] = _biko[row].Text;
            //金額
            ls_data[10] = _total[row].Text;
            //受注番号
            ls_data[11] = _ord[row].Text;

            // The item code comes from the item number through ICCommonQuery. Quantity goes
            // through IntValue when present, while price, note, amount and order number are sent
            // as typed.
            return ls_data;
        }
        #endregion
        #region 金額計算
        /// <summary>
        /// 合計金額の計算
        /// </summary>
        private void Calc_Total()
        {
            //明細の金額がすべて未入力なら合計は計算しない
            bool b_bl = true;

            // Each amount that doesn't parse counts as 0. b_bl stays true only when none of the
            // six parse, which also covers all-empty boxes.
            decimal d1 = 0;
            if (decimal.TryParse(tbTotal1.Text, out d1)) { b_bl = false; }
            decimal d2 = 0;
            if (decimal.TryParse(tbTotal2.Text, out d2)) { b_bl = false; }
            decimal d3 = 0;
            if (decimal.TryParse(tbTotal3.Text, out d3)) { b_bl = false; }
            decimal d4 = 0;
            if (decimal.TryParse(tbTotal4.Text, out d4)) { b_bl = false; }
            decimal d5 = 0;
            if (decimal.TryParse(tbTotal5.Text, out d5)) { b_bl = false; }
            decimal d6 = 0;
            if (decimal.TryParse(tbTotal6.Text, out d6)) { b_bl = false; }

            // When no row has a numeric amount, the total box is blanked instead of showing 0, and
            // the tax lookup is skipped.
            if (b_bl)
            {
                this.tbTotal.ICSetValue(string.Empty);
                return;
            }
            // For example, amounts 1200, blank, 350 and three blanks give 1550.
            this.tbTotal.ICSetValue(d1 + d2 + d3 + d4 + d5 + d6);

            // The rate is read again from m_control every time a total is produced.
            Tax_serch();
        }


        /// <summary>
        /// Quantity changes in rows 1–6 recompute that row's amount.
        /// </summary>
        private void tbAmout1_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(1);
        }
        private void tbAmout2_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(2);
        }
        private void tbAmout3_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(3);
        }
        private void tbAmout4_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(4);
        }
        private void tbAmout5_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(5);
        }
        private void tbAmout6_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(6);
        }
        private void Calc_Row(int ai_row)
        {
            // Multiplies price by quantity and rounds away from zero to a whole number. For
            // example, 12.5 × 3 = 37.5 becomes 38, and -37.5 becomes -38. A product of 0 stays 0.
            int li_row = ai_row - 1;
            decimal ld_tnk=0, de_qty=0;

            // Both boxes must parse as decimals. Otherwise the else branch decides whether to
            // clear the amount.
            if (decimal.TryParse(_price[li_row].Text,out ld_tnk) && decimal.TryParse(_amo[li_row].Text,out de_qty))
            {
                decimal total = ld_tnk * de_qty;

                // Ceiling rounds positive products up, and Floor below rounds negative ones down,
                // so the size always goes up for a fractional product.
                if (0 < total)
                {
                    total = Math.Ceiling(total);
                }

                if (0 > total)
                {
                    total = Math.Floor(total);
                }


                // The rounded value is a whole decimal, so Convert.ToInt64 receives no fraction.
                _total[li_row].ICSetValue(Convert.ToInt64(total));
            }
            else
            {
                // The amount is cleared only when price or quantity is empty. Text that is present
                // but not numeric leaves the previous amount.
                if((_price[li_row].Text.Equals("")) || (_amo[li_row].Text.Equals("")))
                {
                    this. _total[li_row].ICSetValue("");
                }
            }
        }
        #endregion

        #region 行データがnullの時の対応
        /// <summary>
        /// rowから指定のcolumnnameのデータを取り出す
        ///仕入の複写元検索の使用でnullが入る可能性が0ではないので、nullを加味する
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnname"></param>
        /// <returns></returns>
        private object RowColumnValue(DataRow row, string columnname)
        {
            // A null row gives an empty string, so callers can call ToString on the result without
            // a null check.
            if (row==null)
            {
                return string.Empty;
            }
            return row[columnname];

        }
        #endregion

        #region 印刷
        private void NohinSyo(Key accKey)
        {
            // Builds the delivery-note data for the slip number still on screen. An empty result
            // shows the no-data message and no report.
            DataTable dt = Src_Nouhin();

            if (dt.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
            }
            else
            {
                // The report gets the one-row table as its data source, with top and bottom page
                // margins set to 0.
                NohinsyoReport rpt = new NohinsyoReport();
                rpt.DataSource = dt;
                rpt.PageSettings.Margins.Top = 0;
                rpt.PageSettings.Margins.Bottom = 0;
    			
                //キー押下状態を保持
                StoreKeyStateFkeyDupeDown(accKey);
                // Rendering runs between the two key-state calls, so the pressed key recorded from
                // accKey is stored for the whole run and then released.
                rpt.Run(false);//Ｆキー重複しないように 
                StoreKeyStateFkeyDupeUp();
                ICCommons.ShowReportViewer("納品書", rpt);
            }
        }


        #endregion

        #region 全行空の時でも、ロックを解除
        private void tab_unstop()
        {
        }
        private void tab_unstop_row(int ai_row)
        {
        }


        #endregion
        #region モード判定
        /// <summary>
        /// New mode means the slip-number box is empty. FillData fills it when a slip is loaded,
        /// and the clears in ToSinkiModo empty it.
        /// </summary>
        private bool IsSinkiMode()
        {
            return string.IsNullOrEmpty(this.tbDenpyoNo.Text);
        }
        private bool IsHenkoMode()
        {
            return !IsSinkiMode();
        }
        #endregion

        #region 画面初期化処理

        /// <summary>
        /// 新規モードへの遷移処理
        /// </summary>
        private void ToSinkiModo()
        {
            // Resets the page to new entry. The main grid is cleared, then AllenableChg("1")
            // clears the content regions and sets the buttons, the row arrays are rebuilt, and
            // finally the date gets the processing date. The date is written last because the
            // earlier clears would wipe it.
            ICCommons.ClearRecur(grMainContents);

            this.tbShiireNO.Focus();

            // Mode "1" also disables Delete and re-enables Save, which undoes a lock set by the
            // closed-month check after a search.
            AllenableChg("1");

            // The arrays are built in screen order, so index 0 is row 1. All seven must keep this
            // order for the row methods to line up.
            this._icd = new ICTextBox[] { tbItemNO1, tbItemNO2, tbItemNO3, tbItemNO4, tbItemNO5, tbItemNO6 };
            this._iname = new ICTextBox[] { tbItemname1, tbItemname2, tbItemname3, tbItemname4, tbItemname5, tbItemname6 };
            this._amo = new ICTextBox[] { tbAmout1, tbAmout2, tbAmout3, tbAmout4, tbAmout5, tbAmout6 };
            this._price = new ICTextBox[] { tbPrice1, tbPrice2, tbPrice3, tbPrice4, tbPrice5, tbPrice6 };
            this._biko = new ICTextBox[] { tbBiko1, tbBiko2, tbBiko3, tbBiko4, tbBiko5, tbBiko6 };
            this._total = new ICTextBox[] { tbTotal1, tbTotal2, tbTotal3, tbTotal4, tbTotal5, tbTotal6 };
            this._ord = new ICTextBox[] { tbOrderNo1, tbOrderNo2, tbOrderNo3, tbOrderNo4, tbOrderNo5, tbOrderNo6 };

            // 新規登録時は、処理日を登録日時に入れる
            this.tbNengappi.ICSetValue(Smart.NorlaRo.ICContext.ShoriBi);

        }
        #endregion

        #region 受注入力する明細数
        private int LinCount()
        {
            // Counts rows whose item number and name are both blank, the same test Hanei uses to
            // pick target rows. For example, with rows 2 and 5 filled the result is 4, the number
            // of rows a dialog can still fill.
            int ai_cnt = 0;

            // A row with only quantity, price or note filled still counts as empty here, because
            // only item number and name are tested.
            if (this.tbItemNO1.Text.Equals(string.Empty) && this.tbItemname1.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            if (this.tbItemNO2.Text.Equals(string.Empty) && this.tbItemname2.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            if (this.tbItemNO3.Text.Equals(string.Empty) && this.tbItemname3.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            if (this.tbItemNO4.Text.Equals(string.Empty) && this.tbItemname4.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            if (this.tbItemNO5.Text.Equals(string.Empty) && this.tbItemname5.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            if (this.tbItemNO6.Text.Equals(string.Empty) && this.tbItemname6.Text.Equals(string.Empty))
            {
                ai_cnt = ai_cnt + 1;
            }
            return ai_cnt;
        }
        #endregion

        
    }
}
