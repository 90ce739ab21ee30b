/*
 * Drives a six-row sales slip entry page. Each screen row i is one t_sale record with detailsNO
 * i+1 under a shared saleNO, and the page loads, inserts, updates or soft-deletes those records.
 * ToSinkiModo builds the parallel per-row textbox arrays that nearly every row method indexes, so
 * Initialize must run it before anything else touches the rows. A save goes Touroku, then
 * validation and closing-period checks, then Sinki and Ins_data when the slip-number box is empty,
 * otherwise Henko and Upd_data; both queue commands and run them in one transaction. Calc_Row and
 * Calc_Total keep the amounts and tax current, and Src_Nouhin pivots the saved rows into one
 * record for the delivery-slip report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.HanbaiKanri
{
    public partial class UriageNyuryoku : ICPage
    {
        /// <summary>
        /// Tax rate loaded by Tax_serch from m_control for the logged-in user. Calc_Total
        /// multiplies the slip sum by it directly, so the stored value acts as a fraction: a rate
        /// of 0.1 on a sum of 1250 gives a tax of 125. It starts at 0 and keeps its last value when
        /// no m_control row matches. It becomes 0 when the stored text does not parse, because
        /// decimal.TryParse writes its out argument even when it fails.
        /// </summary>
        private decimal de_tax = 0;
        //対象行のセット
        ICTextBox[] _icd;       //商品コード
        /// <summary>
        /// The seven arrays are parallel: index 0 to 5 is screen row 1 to 6 and also t_sale
        /// detailsNO 1 to 6. Chk_Rowdata, Get_Rowdata and SetDbdata2Screen take that 0-based index,
        /// while Calc_Row, Sho_serch, Shouri_serch and ClearOneGyo take a 1-based row and subtract
        /// 1. The arrays stay null until ToSinkiModo assigns them, so any member that indexes them
        /// throws if it runs before Initialize.
        /// </summary>
        ICTextBox[] _iname;     //商品名
        ICTextBox[] _amo;       //数量
        ICTextBox[] _price;     //単価
        ICTextBox[] _biko;      //備考
        ICTextBox[] _total;     //金額
        ICTextBox[] _ord;       //受注番号
        /// <summary>
        /// Client settings copied as strings by Tokui_serch from the consumptiontaxdiv, taxcalcdiv
        /// and taxcalcrounddiv columns of m_client. Calc_Total compares them with the literals "2"
        /// and "3" and uses the rounding code to choose floor, half-away rounding or ceiling. When
        /// the client lookup finds no row they keep the values of the previously shown client, and
        /// before any client is loaded they are null, which makes the tax 0.
        /// </summary>
        private string s_szkbn; //消費税区分
        private string s_zgkkbn; //税額計算区分
        private string s_shskbn; //税額計算丸区分
        /// <summary>
        /// True while Hanei copies dialog rows onto the screen. Shouri_serch returns at once while
        /// it is set, so the item-code changes caused by the copy neither clear the copied order
        /// number nor replace the copied name and price with master values. Hanei and FillData both
        /// reset it to false in a finally block, so an exception during a fill cannot leave lookups
        /// switched off.
        /// </summary>
        private bool _nowDataFilling; //データ反映中か

        /// <summary>
        /// 伝票Noの検索
        /// </summary>
        /// <returns></returns>
        public string Dno_search()
        {
            // The next slip number is one more than the highest saleNO in t_sale. There is no
            // ddate filter, so the numbers of soft-deleted slips are never handed out again: with
            // slips up to 41, even if slip 41 was deleted, the result is 42. On an empty table MAX
            // gives NULL, ISNULL turns it into 0, and the first number issued is 1.
            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" ISNULL(MAX(saleNO),0) + 1 as next_no");
            sbr.Append(" From t_sale");

            sqlCmd.AppendQuery(sbr.ToString());

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    // ExecuteScalar returns the single next_no value. It is converted to a string
                    // because Ins_data both writes it into the slip-number box and binds it as the
                    // @saleNO parameter of every detail insert.
                    return ICCommons.ObjectToString(sqlCmd.ExecuteScalar(myCn));
                }
                finally
                {
                    myCn.Close();
                }
            }
        }

        /// <summary>
        /// 売上画面に表示するデータ
        /// </summary>
        /// <param name="as_Denpyo">伝票番号</param>
        /// <returns></returns>
        public DataTable Uri_search(string as_Denpyo)
        {
            DataTable dt = new DataTable();

            var sqlCmd = ICSqlClient.CreateBuilder();
            // Returns one row per live detail of the slip (ddate IS NULL) in detailsNO order, with
            // the sale date rendered by CONVERT style 111 as year/month/day text that FillData
            // hands to the date picker through ICSetValue. The LEFT joins keep a detail whose item
            // or client code has no master row; itemNO or clientNO then comes back NULL and the
            // screen box receives an empty value. Header columns repeat on every row, and FillData
            // reads them from the first.
            string s_query = @"SELECT
     tsale.saleNO --伝票番号
    ,tsale.detailsNO --明細番号
    ,CONVERT(VARCHAR,saledate,111) AS saledate --売上日
    ,client.clientNO --得意先番号
    ,client.clientshortname --得意先
    ,tsale.zentaibiko --全体備考

    ,item.itemNO --商品番号
    ,tsale.itemname --商品
    ,tsale.orderNO --受注番号

    ,tsale.saleamout --売上数
    ,tsale.saleprice --売上単価
    ,tsale.total --売上金額
    ,tsale.biko --売上備考

 FROM t_sale AS tsale
 LEFT OUTER JOIN m_item      AS item        ON tsale.itemcd     = item.itemcd
 LEFT OUTER JOIN m_client    AS client      ON tsale.clientcd   = client.clientcd
WHERE tsale.ddate IS NULL
  AND saleNO = @sno
ORDER BY detailsNO;
";
            sqlCmd.AppendQuery(s_query);
            // The slip number is bound as the string passed in; btnKensaku_Click passes the dialog
            // row's saleNO converted with ToString.
            sqlCmd.AddParameter("@sno", as_Denpyo);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    // DataTable.Load reads the whole result before the finally block closes the
                    // connection, so the returned table no longer depends on it. A slip with no
                    // live detail gives an empty table, which FillData reports as no data.
                    dt.Load(sqlCmd.ExecuteReader(myCn));
                }
                finally
                {
                    myCn.Close();
                }
            }

            return dt;
        }

        /// <summary>
        /// 伝票NO重複チェック
        /// </summary>
        /// <param name="s_no">伝票番号</param>
        /// <returns>登録可否</returns>
        private bool IsDuplicateKey(string s_no)
        {
            // Returns true when the number is still free and false when it is taken, so callers
            // read the result as permission to register. The count has no ddate filter, so a
            // number held only by soft-deleted rows also counts as taken. On a taken number this
            // method itself shows the duplicate-number message before returning false.
            var sqlCmd = ICSqlClient.CreateBuilder();
            string s_query;

            //伝票番号がすでに存在するかどうか
            s_query = " SELECT COUNT(1) FROM t_sale WHERE saleNO = @s_no;";
            sqlCmd.AppendQuery(s_query);
            sqlCmd.AddParameter("@s_no", s_no);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();
                    var cnt = 0;
                    // COUNT(1) without GROUP BY always returns exactly one row, so the single Read
                    // reaches it. If the value text does not parse, TryParse leaves cnt at 0 and
                    // the number is treated as free. Most count checks further down read their
                    // counts in this same way.
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (cnt > 0)
                    {
                        ICCommons.ShowDupeNoMessageBox();
                        return false;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 売上の登録処理
        /// </summary>
        /// <returns></returns>
        private bool Ins_data()
        {
            // The slip number comes from Dno_search here rather than from the screen, because
            // Touroku routes to Sinki, the only caller of this method, only while IsSinkiMode sees
            // an empty slip-number box.
            var dno = Dno_search();
            // The number is shown on screen before the insert. When the registration is refused as
            // a duplicate, Sinki clears the box again.
            tbDenpyoNo.ICSetValue(dno);
            // If the freshly computed number already has rows, nothing is written and false goes
            // back to Sinki; no command has been built yet at this point, so there is nothing to
            // undo.
            if (!IsDuplicateKey(dno))
            {
                return false;
            }

            StringBuilder sbr = new StringBuilder();

            //インサート文
            sbr.Append(" INSERT INTO t_sale");
            // Column names and VALUES placeholders must stay in the same order. sdate and csdate
            // both receive @sdate, the screen sale date; cdate and udate receive the server time;
            // ddate starts NULL, and a NULL ddate is what Uri_search and Src_Nouhin require before
            // they show a detail.
            sbr.Append("(saleNO, detailsNO, saledate, clientCD, itemCD, itemname, orderNO, saleamout, saleprice, total, biko, zentaibiko, sdate ,csdate,cdate,    udate,    ddate)VALUES(");
            sbr.Append("@saleNO,@detailsNO,@saledate,@clientCD,@itemCD,@itemname,@orderNO,@saleamout,@saleprice,@total,@biko,@zentaibiko,@sdate,@sdate, GETDATE(),GETDATE(),NULL);");

            // Each entry pairs a command with a flag saying whether its affected-row count is
            // checked. Master-table updates go in with false, because their WHERE clauses may
            // legitimately match nothing; the t_sale insert goes in with true. The list runs only
            // after the loop, inside one transaction, so the slip's rows and the master updates
            // are either committed together or rolled back together.
            var cmds = new List<Tuple<ICSqlCommand, bool>>();
            // dbcnt counts commands started and cntcnt commands that passed their check. The loop
            // below increments both in step, so the two differ only when it breaks, and that
            // difference is the signal for rollback.
            var dbcnt = 0;
            var cntcnt = 0;

            // Screen rows 0 to 5 become detailsNO 1 to 6. A row whose seven fields are all empty
            // is skipped, leaving a gap in the numbering: rows 1 and 3 filled give details 1 and
            // 3, and a later reload puts them back in rows 1 and 3 because FillData places rows by
            // detailsNO.
            for (int i = 0; i < 6; i++)
            {
                if (Chk_Rowdata(i))
                {
                    //売上入力
                    ICSqlCommand sqlCmd2 = ICSqlClient.CreateBuilder();

                    // The same SQL text is reused for every row; only the parameter values differ,
                    // with @detailsNO taken from the loop index plus one.
                    sqlCmd2.AppendQuery(sbr.ToString());
                    sqlCmd2.AddParameter("@saleNO",      dno);
                    sqlCmd2.AddParameter("@detailsNO",   i + 1);
                    sqlCmd2.AddParameter("@saledate",    tbNengappi.Text);
                    sqlCmd2.AddParameter("@clientCD",    ICCommonQuery.GetClientCD(tbClientNO));
                    sqlCmd2.AddParameter("@zentaibiko",  tbBiko.Text);
                    sqlCmd2.AddParameter("@sdate",       tbNengappi.Text);
                    // Get_Rowdata fills only slots 0, 1, 2, 8, 9, 10 and 11 of its 13-slot array:
                    // item code, name, price, quantity, row note, amount and order number. The
                    // other slots are null, so the indexes used below must keep matching that
                    // layout.
                    var datItem = Get_Rowdata(i);
                    sqlCmd2.AddParameter("@itemCD",      datItem[0]);
                    sqlCmd2.AddParameter("@itemname",    datItem[1]);
                    sqlCmd2.AddParameter("@saleprice",   datItem[2]);
                    sqlCmd2.AddParameter("@saleamout",   datItem[8]);
                    sqlCmd2.AddParameter("@biko",        datItem[9]);
                    sqlCmd2.AddParameter("@total",       datItem[10]);
                    sqlCmd2.AddParameter("@orderNO",     datItem[11]);

                    //商品紐付け----
                    var icd = datItem[0];
                    var amo = datItem[8];
                    var pri = datItem[2];

                    // For a row with a known live item, the item's last sale date and this
                    // client's price for the item are updated as well. Those two commands are
                    // added before the row's insert, so inside the transaction they run first. An
                    // empty code, or one missing from live m_item rows, skips them and only the
                    // insert is queued.
                    if (!string.IsNullOrEmpty(icd) && ExistItem(icd))
                    {
                        //商品の最終売上日UPD
                        var sqlPara = UpdItem(icd);
                        cmds.Add(Tuple.Create(sqlPara, false));

                        //得意先単価UPD
                        sqlPara = UpdItemSale(icd, amo, pri, i);
                        cmds.Add(Tuple.Create(sqlPara, false));
                    }
                    //-----ここまで

                    cmds.Add(Tuple.Create(sqlCmd2, true));
                }
            }

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                // Dno_search and IsDuplicateKey each ran on their own connection before this one
                // opens, so the number check happens outside the transaction that performs the
                // inserts.
                myCn.Open();

                int result;
                using (SqlTransaction myTr = myCn.BeginTransaction())
                {
                    try
                    {
                        //作った更新系のクエリをトランザクション内で実行する
                        foreach (var cmd in cmds)
                        {
                            var sqlCmd = cmd.Item1;
                            var isChkResult = cmd.Item2;

                            dbcnt += 1;
                            // A checked command whose result fails the test stops the loop before
                            // cntcnt is incremented; unchecked commands never stop it, whatever
                            // count they return.
                            result = sqlCmd.ExecuteNonQuery(myTr);
                            if (isChkResult && 0 > result)
                            {
                                // Breaking leaves cntcnt one behind dbcnt. With three commands
                                // where the second is checked and fails, dbcnt is 2 and cntcnt is
                                // 1, so the comparison below rolls back everything, including the
                                // first command that had already run.
                                break;
                            }
                            cntcnt += 1;
                        }
                        //集計値がOKならコミット
                        if (dbcnt == cntcnt)
                        {
                            myTr.Commit();
                        }
                        else
                        {
                            myTr.Rollback();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The rollback comes first, then the error is sorted: a primary-key
                        // violation shows the duplicate-number message and returns false, so Sinki
                        // handles it like a number refused by IsDuplicateKey; every other
                        // SqlException shows the insert-error box and is rethrown to the button
                        // handler.
                        myTr.Rollback();
                        // PRIMARYKEY違反
                        if (ICSqlClient.IsErrorDuplicateKey(ex))
                        {
                            ICCommons.ShowDupeNoMessageBox();
                            return false;
                        }

                        ICCommons.ShowInsertErrorMessageBox();
                        throw;
                    }
                    catch (Exception)
                    {
                        // Non-SQL failures are also rolled back, reported and rethrown, so Sinki
                        // never reaches its success branch or its printing after an exception.
                        myTr.Rollback();
                        ICCommons.ShowInsertErrorMessageBox();
                        throw;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 売上の更新処理
        /// </summary>
        /// <returns></returns>
        private void Upd_data()
        {
            //クエリの集計処理
            var cmds = new List<Tuple<ICSqlCommand, bool>>();
            var dbcnt = 0;
            var cntcnt = 0;

            // Each of the six detail slots is compared with the database. A detail that exists and
            // a filled row give an UPDATE; an existing detail with a blank row gives a soft
            // delete; a missing detail with a filled row gives an INSERT; missing and blank give
            // nothing. For a slip saved with rows 1 and 2 and edited to rows 1 and 3, detail 1 is
            // updated, detail 2 soft-deleted and detail 3 inserted.
            for (int i = 0; i < 6; i++)
            {
                bool Exist_Det = false;//明細の有無

                //変更前明細数取得
                var sqlCmd2 = ICSqlClient.CreateBuilder();

                //データ件数取得
                string s_query = " SELECT COUNT(1) FROM t_sale WHERE saleNO = @s_no AND detailsNO = @s_deno;";
                // The count has no ddate filter, so a detail soft-deleted by an earlier save still
                // counts as existing. When that row is filled again it takes the UPDATE branch,
                // whose ddate = null revives the stored record instead of inserting a second row
                // with the same slip and detail number.
                sqlCmd2.AppendQuery(s_query);
                sqlCmd2.AddParameter("@s_no", tbDenpyoNo.Text);
                sqlCmd2.AddParameter("@s_deno", i + 1);

                // This count runs on its own connection before the transaction below is opened, so
                // each slot is classified from the table as it stood before any of this save's
                // commands ran.
                using (SqlConnection myCn = ICSqlClient.CreateConnection())
                {
                    myCn.Open();
                    try
                    {
                        SqlDataReader rdo = sqlCmd2.ExecuteReader(myCn);

                        rdo.Read();

                        var cnt = 0;
                        int.TryParse(rdo[0].ToString(), out cnt);
                        if (cnt > 0)
                        {
                            Exist_Det = true;
                        }
                    }
                    finally
                    {
                        myCn.Close();
                    }
                }
                //------ここまで

                var isRowIns = Chk_Rowdata(i);

                // These stay null unless the UPDATE or INSERT branch fills them. A soft-deleted or
                // empty slot therefore leaves cd_sub null, and the master-table updates further
                // down are skipped for it.
                string cd_sub = null;       //商品コード
                string su_sub = null;       //数量
                string pr_sub = null;       //単価


                //共通のクエリを集計する
                ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder();
                StringBuilder sbr = new StringBuilder();

                //既存明細の更新
                if (Exist_Det && isRowIns)
                {
                    // The update rewrites the header fields (client, sale date, overall note) on
                    // every surviving detail as well as the row's own fields, so a header change
                    // reaches all details of the slip. sdate takes the screen date, udate the
                    // server time, and ddate is set back to NULL.
                    sbr.Append("UPDATE t_sale SET ");
                    sbr.Append(" clientCD = @clientCD");
                    sbr.Append(",saledate = @saledate");
                    sbr.Append(",zentaibiko = @zentaibiko");
                    sbr.Append(",itemCD = @itemCD");
                    sbr.Append(",itemname = @itemname");
                    sbr.Append(",saleamout = @saleamout");
                    sbr.Append(",saleprice = @saleprice");
                    sbr.Append(",total = @total");
                    sbr.Append(",biko = @biko");
                    sbr.Append(",sdate = @sdate");
                    sbr.Append(",udate = GETDATE()");
                    sbr.Append(",ddate = null");
                    sbr.Append(",orderNO = @ord");
                    sbr.Append(" WHERE saleNO = @s_cd");
                    sbr.Append(" AND detailsNO = @s_deno;");

                    sqlCmd.AppendQuery(sbr.ToString());
                    sqlCmd.AddParameter("@s_cd",       tbDenpyoNo.Text);
                    sqlCmd.AddParameter("@s_deno",     i + 1);
                    sqlCmd.AddParameter("@saledate",   tbNengappi.Text);
                    sqlCmd.AddParameter("@clientCD",   ICCommonQuery.GetClientCD(tbClientNO));
                    sqlCmd.AddParameter("@saledate",   tbNengappi.Text);
                    sqlCmd.AddParameter("@sdate",      tbNengappi.Text);
                    sqlCmd.AddParameter("@zentaibiko", tbBiko.Text);
                    var datItem  = Get_Rowdata(i);
                    sqlCmd.AddParameter("@itemCD",     datItem[0]);
                    sqlCmd.AddParameter("@itemname",   datItem[1]);
                    sqlCmd.AddParameter("@saleamout",  datItem[8]);
                    sqlCmd.AddParameter("@saleprice",  datItem[2]);
                    sqlCmd.AddParameter("@total",      datItem[10]);
                    sqlCmd.AddParameter("@biko",       datItem[9]);
                    sqlCmd.AddParameter("@ord",        datItem[11]);

                    cd_sub = datItem[0];
                    su_sub = datItem[8];
                    pr_sub = datItem[2];
                }

                if (Exist_Det && !isRowIns)
                {
                    // A row blanked on screen is not removed: ddate and udate get the server time
                    // and sdate the screen date. Uri_search and Src_Nouhin read only rows whose
                    // ddate is NULL, so the detail drops out of the screen and the delivery slip
                    // while the record stays in t_sale.
                    sbr.Append(" UPDATE t_sale ");
                    sbr.Append("SET ddate = GETDATE()");
                    sbr.Append(", sdate = @sdate");
                    sbr.Append(", udate = GETDATE()");
                    sbr.Append(" WHERE saleNO = @saleNO");
                    sbr.Append(" AND detailsNO = @detailsNO;");

                    sqlCmd.AppendQuery(sbr.ToString());
                    sqlCmd.AddParameter("@saleNO",    tbDenpyoNo.Text);
                    sqlCmd.AddParameter("@detailsNO", i + 1);
                    sqlCmd.AddParameter("@sdate",     tbNengappi.Text);
                }

                if (!Exist_Det)
                {
                    if (isRowIns)
                    {
                        //新規明細の追加
                        sbr.Append(" INSERT INTO t_sale");
                        // New details get cdate and udate from the server and a NULL ddate as in
                        // Ins_data, but csdate is copied from the slip's existing rows: the
                        // subquery takes MIN(csdate) for this saleNO and falls back to @sdate when
                        // that minimum is NULL. A detail added later therefore keeps the slip's
                        // first creation date. If the slip had no rows at all, the grouped
                        // subquery returns no row and csdate becomes NULL.
                        sbr.Append("(saleNO, detailsNO, saledate, clientCD, zentaibiko, sdate, itemCD, itemname, saleamout, saleprice, total, biko, orderNO,cdate,    udate,    ddate, csdate )VALUES(");
                        sbr.Append("@saleNO,@detailsNO,@saledate,@clientCD,@zentaibiko,@sdate,@itemCD,@itemname,@saleamout,@saleprice,@total,@biko,@ord,    GETDATE(),GETDATE(),NULL,  (SELECT ISNULL(MIN(csdate), @sdate) FROM t_sale WHERE saleNO = @saleNO GROUP BY saleNO) );");

                        sqlCmd.AppendQuery(sbr.ToString());
                        sqlCmd.AddParameter("@saleNO",      tbDenpyoNo.Text);
                        sqlCmd.AddParameter("@detailsNO",   i + 1);
                        sqlCmd.AddParameter("@saledate",    tbNengappi.Text);
                        sqlCmd.AddParameter("@clientCD",    ICCommonQuery.GetClientCD(tbClientNO));
                        sqlCmd.AddParameter("@zentaibiko",  tbBiko.Text);
                        sqlCmd.AddParameter("@sdate",       tbNengappi.Text);
                        var datItem =Get_Rowdata(i);
                        sqlCmd.AddParameter("@itemCD",      datItem[0]);
                        sqlCmd.AddParameter("@itemname",    datItem[1]);
                        sqlCmd.AddParameter("@saleamout",   datItem[8]);
                        sqlCmd.AddParameter("@saleprice",   datItem[2]);
                        sqlCmd.AddParameter("@total",       datItem[10]);
                        sqlCmd.AddParameter("@biko",        datItem[9]);
                        sqlCmd.AddParameter("@ord",         datItem[11]);

                        cd_sub = datItem[0];
                        su_sub = datItem[8];
                        pr_sub = datItem[2];
                    }
                }

                // The same pair of master updates as in Ins_data, queued before this slot's own
                // command. Only slots that were updated or inserted reach here with a code,
                // because the soft-delete branch never sets cd_sub.
                if (!string.IsNullOrEmpty(cd_sub) && ExistItem(cd_sub))
                {
                    //商品の最終売上日UPD
                    var sqlPara = UpdItem(cd_sub);
                    cmds.Add(Tuple.Create(sqlPara, false));

                    //得意先単価UPD
                    sqlPara = UpdItemSale(cd_sub, su_sub, pr_sub, i);
                    cmds.Add(Tuple.Create(sqlPara, false));
                }

                // An empty Query means the slot was missing from the table and blank on screen, so
                // nothing runs for it.
                if (!string.IsNullOrEmpty(sqlCmd.Query))
                {
                    cmds.Add(Tuple.Create(sqlCmd, true));
                }

            }

            //集計したクエリを使ってトランザクションを実行
            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                using (SqlTransaction myTr = myCn.BeginTransaction())
                {
                    try
                    {
                        int result;
                        //作った更新系のクエリをトランザクション内で実行する
                        foreach (var cmd in cmds)
                        {
                            var sqlCmd = cmd.Item1;
                            var isChkResult = cmd.Item2;

                            dbcnt += 1;
                            result = sqlCmd.ExecuteNonQuery(myTr);
                            // In this loop a checked command that affects zero rows also stops it.
                            // An UPDATE or soft delete that matches nothing therefore makes the
                            // whole save roll back, including the slots already processed.
                            if (isChkResult && 0 >= result)
                            {
                                break;
                            }
                            cntcnt += 1;
                        }
                        //集計値がOKならコミット
                        if (dbcnt == cntcnt)
                        {
                            myTr.Commit();
                        }
                        else
                        {
                            myTr.Rollback();
                        }
                    }
                    catch (Exception)
                    {
                        // Every exception, SQL or not, is rolled back, reported with the
                        // insert-error box and rethrown; there is no separate duplicate-key branch
                        // here.
                        myTr.Rollback();
                        ICCommons.ShowInsertErrorMessageBox();
                        throw;
                    }
                }
            }     
        }

        /// <summary>
        /// 売上の削除処理
        /// </summary>
        /// <returns></returns>
        private void Dlt_data()
        {
            ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            // Deleting a slip soft-deletes all its rows at once: every row with this saleNO,
            // including details already soft-deleted, gets the server time in ddate and the screen
            // date in sdate. Nothing is physically removed, so Dno_search still counts the number
            // and never issues it again.
            sbr.Append(" UPDATE t_sale ");
            sbr.Append("SET ddate = GETDATE(), sdate=@sdate ");
            sbr.Append("WHERE saleNO = @dno;");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@dno", tbDenpyoNo.Text);
            sqlCmd.AddParameter("@sdate", tbNengappi.Text);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                using (SqlTransaction myTr = myCn.BeginTransaction())
                {
                    try
                    {
                        //delete文の実行
                        var intDel = sqlCmd.ExecuteNonQuery(myTr);
                        //売上の削除(更新で0件なら中止)
                        if (0 < intDel)
                        {
                            //コミット
                            myTr.Commit();
                        }
                        else
                        {
                            // Zero affected rows means no row carries this slip number. The
                            // transaction, which changed nothing, is rolled back and the
                            // delete-error box is shown; no exception is raised, so control
                            // returns to Sakujo normally.
                            myTr.Rollback();
                            ICCommons.ShowDeleteErrorMessageBox();

                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions are rolled back and rethrown without a message box of their
                        // own, unlike the insert and update paths.
                        myTr.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 商品の最終売上日更新
        /// </summary>
        /// <param name="as_scd">商品コード</param>
        private ICSqlCommand UpdItem(string as_scd)
        {
            var sqlCmd = ICSqlClient.CreateBuilder();

            // The WHERE clause only moves the last sale date forward: the row matches when the
            // stored date is not later than this sale's date or is NULL. Entering an older slip
            // therefore leaves a newer date in place and matches zero rows, which is why callers
            // queue this command with its check switched off.
            sqlCmd.AppendQuery(" UPDATE m_item SET lastsaledate = @saledate, udate = GETDATE() WHERE itemCD = @s_cd AND (lastsaledate <= @saledate OR lastsaledate IS NULL);");
            sqlCmd.AddParameter("@s_cd", as_scd);
            sqlCmd.AddParameter("@saledate", tbNengappi.Text);

            return sqlCmd;
        }

        /// <summary>
        /// 得意先別商品単価の更新
        /// </summary>
        /// <param name="as_scd">商品コード</param>
        /// <param name="as_amo">数量</param>
        /// <param name="as_price">単価</param>
        /// <param name="ai_row">行番号</param>
        private ICSqlCommand UpdItemSale(string as_scd, string as_amo, string as_price, int ai_row)
        {
            var sqlCmd = ICSqlClient.CreateBuilder();

            // Overwrites this client's stored quantity and price for the item with the slip's
            // values, under the same forward-only date rule as UpdItem, so the most recent sale
            // sets the price that Shouri_serch offers next time. When the client has no
            // m_item_sale row for the item the UPDATE matches nothing; no row is created.
            sqlCmd.AppendQuery(" UPDATE m_item_sale SET lastsaledate = @saledate, saleamout = @as_amo, saleprice = @as_pri, udate = GETDATE() WHERE itemCD = @s_cd AND saleclientCD = @s_tcd AND (lastsaledate <= @saledate OR lastsaledate IS NULL);");
            sqlCmd.AddParameter("@s_cd", as_scd);
            sqlCmd.AddParameter("@s_tcd", ICCommonQuery.GetClientCD(tbClientNO));
            sqlCmd.AddParameter("@saledate", tbNengappi.Text);
            sqlCmd.AddParameter("@as_amo", as_amo);
            sqlCmd.AddParameter("@as_pri", as_price);

            return sqlCmd;
        }

        /// <summary>
        /// 得意先検索
        /// </summary>
        public void Tokui_serch()
        {
            try
            {
                // Looks up the client by the code ICCommonQuery.GetClientCD returns for the
                // client-number box, among live m_client rows only. The display name and sales
                // note go to the screen; the three tax codes go to the fields Calc_Total reads.
                var sqlCmd = ICSqlClient.CreateBuilder();
                StringBuilder sbr = new StringBuilder();

                sbr.Append("SELECT");
                sbr.Append(" clientname ");
                sbr.Append(", saleinputbiko ");
                sbr.Append(", consumptiontaxdiv ");
                sbr.Append(", taxcalcdiv ");
                sbr.Append(", taxcalcrounddiv ");
                sbr.Append(" From m_client");
                sbr.Append(" Where clientCD = @tcd AND ddate IS NULL ");

                sqlCmd.AppendQuery(sbr.ToString());
                var tcd = ICCommonQuery.GetClientCD(tbClientNO);
                sqlCmd.AddParameter("@tcd", tcd);

                using (SqlConnection myCn = ICSqlClient.CreateConnection())
                {
                    myCn.Open();
                    try
                    {
                        SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);
                        // With no matching client both display boxes are blanked and the method
                        // returns, but the three tax codes keep the previous client's values, so
                        // Calc_Total goes on using them until another client is found.
                        if (!rdo.HasRows)
                        {
                            tbClientName.ICSetValue(string.Empty);
                            tb_tokubi.ICSetValue(string.Empty);
                            return;
                        }

                        rdo.Read();

                        tbClientName.ICSetValue(rdo["clientname"]);
                        tb_tokubi.ICSetValue(rdo["saleinputbiko"]);
                        s_szkbn = rdo["consumptiontaxdiv"].ToString();
                        s_zgkkbn = rdo["taxcalcdiv"].ToString();
                        s_shskbn = rdo["taxcalcrounddiv"].ToString();

                    }
                    finally
                    {
                        myCn.Close();
                    }
                }
            }
            finally
            {
                // This outer finally also runs after the early return and after an exception, so
                // an empty client number always ends with a blank client name.
                if (string.IsNullOrEmpty(tbClientNO.Text))
                {
                    tbClientName.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// 商品検索
        /// </summary>
        /// <param name="as_cd">商品コード</param>
        public void Sho_serch(string as_cd, int ai_row)
        {
            // Reads the name and master sale price of a live item by code. Shouri_serch uses it as
            // the fallback when the current client has no price of its own for the item; ai_row is
            // 1-based.
            var sqlCmd = ICSqlClient.CreateBuilder();
            sqlCmd.AppendQuery("SELECT itemname, saleprice From m_item Where itemCD = @scd AND ddate IS NULL ");
            sqlCmd.AddParameter("@scd", as_cd);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);
                    // An unknown or deleted code blanks only the name; the price, quantity and
                    // amount from before stay as they were, and focus does not move.
                    if (!rdo.HasRows)
                    {
                        _iname[ai_row - 1].ICSetValue(string.Empty);
                        return;
                    }

                    rdo.Read();

                    _iname[ai_row - 1].ICSetValue(rdo["itemname"].ToString());
                    _price[ai_row - 1].ICSetValue(rdo["saleprice"].ToString());

                    //数量へフォーカス移動
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The focus change is queued on the dispatcher, so it happens after
                            // the current value-changed handler has returned rather than in the
                            // middle of it.
                            _amo[ai_row - 1].Focus();

                        }));
                }
                finally
                {
                    myCn.Close();
                }
            }
        }

        /// <summary>
        /// 商品検索
        /// </summary>
        /// <param name="tbItemNO">商品コード</param>
        public void Shouri_serch(ICTextBox tbItemNO, int ai_row)
        {
            // While Hanei is copying rows this returns before anything else, so the copied order
            // number, name and price survive the item-code change events that the copy itself
            // causes.
            if (_nowDataFilling)
            {
                return;
            }

            var icd = ICCommonQuery.GetItemCD(tbItemNO);

            //商品コード変更した時は受注番号を消します
            _ord[ai_row -1].Text = "";

            //得意先と商品コードに単価が登録されていたら表示を変更
            if (Exist_shouri(icd))
            {
                // Takes the name from m_item and the price recorded for this client in
                // m_item_sale, so a client-specific price replaces the master price. Exist_shouri
                // answers true for an empty code, so clearing a code also comes here: the query
                // finds no row and the name is blanked. If several rows match, only the first one
                // read is used.
                var sqlCmd = ICSqlClient.CreateBuilder();
                sqlCmd.AppendQuery("SELECT distinct s.itemname, u.saleprice From m_item_sale as u ,m_item as s Where u.itemCD = @scd AND u.saleclientCD = @ccd AND u.itemCD = s.ItemCD  AND u.ddate IS NULL ;");
                sqlCmd.AddParameter("@scd", icd);
                sqlCmd.AddParameter("@ccd", ICCommonQuery.GetClientCD(tbClientNO));

                using (SqlConnection myCn = ICSqlClient.CreateConnection())
                {
                    myCn.Open();
                    try
                    {
                        SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);
                        if (!rdo.HasRows)
                        {
                            _iname[ai_row - 1].ICSetValue(string.Empty);
                            return;
                        }

                        rdo.Read();

                        _iname[ai_row - 1].ICSetValue(rdo["itemname"].ToString());
                        _price[ai_row - 1].ICSetValue(rdo["saleprice"].ToString());

                        //数量へフォーカス移動
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _amo[ai_row - 1].Focus();
                        }));
                    }
                    finally
                    {
                        myCn.Close();
                    }
                }
            }
            else
            {
                // No live client price exists for this item, so the name and price come from the
                // item master instead.
                Sho_serch(icd, ai_row);
            }
        }

        /// <summary>
        /// 締め後の得意先か
        /// </summary>
        /// <returns></returns>
        private bool Shimari_chk(string as_dno)
        {
            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" Count(1) ");
            sbr.Append(" From c_Bundle ");
            sbr.Append(" Where @uri >= edate ");
            sbr.Append(" AND @uri <= pdate ");
            sbr.Append(" AND c_Bundle.clientCD = @tcd");
            sbr.Append(" AND c_Bundle.ddate IS NULL ");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@tcd", tbClientNO.Text);
            sqlCmd.AddParameter("@uri", tbNengappi.Text);

            var sqlCmd2 = ICSqlClient.CreateBuilder();
            StringBuilder sbr2 = new StringBuilder();

            sbr2.Append("SELECT");
            sbr2.Append(" Count(1) ");
            sbr2.Append(" From c_Monthly ");
            sbr2.Append(" Where @uri <= edate ");
            sbr2.Append(" AND @uri > pdate ");
            sbr2.Append(" AND c_Monthly.clientCD = @tcd");
            sbr2.Append(" AND c_Monthly.ddate IS NULL ");

            sqlCmd2.AppendQuery(sbr2.ToString());
            sqlCmd2.AddParameter("@tcd", tbClientNO.Text);
            sqlCmd2.AddParameter("@uri", tbNengappi.Text);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    var cnt = (int)sqlCmd.ExecuteScalar(myCn);
                    if ( 0 < cnt)
                    {
                        return true;
                    }

                    var cnt2 = (int)sqlCmd2.ExecuteScalar(myCn);
                    if (0 < cnt2)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// 消費税マスタ検索
        /// </summary>
        public void Tax_serch()
        {
            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            // The rate is read again on every Calc_Total call, so a rate changed in m_control
            // takes effect on the next amount change. The row is selected by the login ID from the
            // application config, the same key Src_Nouhin uses for the company details.
            sbr.Append("SELECT");
            sbr.Append(" staxrate ");
            sbr.Append(" From m_control");
            sbr.Append(" Where loginID = @id");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@id", ICAppConfigs.LoginID);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    if (rdo.Read())
                        decimal.TryParse(rdo[0].ToString(), out de_tax);
                }
                finally
                {
                    myCn.Close();
                }
            }
        }

        /// <summary>
        /// 摘要
        /// </summary>
        private string Get_biko()
        {
            string s_biko = null;

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" tekiyo1 + tekiyo2 as biko ");
            sbr.Append(" From m_control");

            sqlCmd.AppendQuery(sbr.ToString());

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    if (!rdo.HasRows)
                    {
                        return s_biko;
                    }

                    rdo.Read();
                    s_biko = rdo["biko"].ToString();
                }
                finally
                {
                    myCn.Close();
                }
            }

            return s_biko;
        }

        /// <summary>
        /// 存在する得意先か
        /// </summary>
        /// <returns></returns>
        private bool Exist_tokui()
        {
            // An empty client number passes this check. A non-empty one must match a live m_client
            // row by clientNO, the number typed on screen, while Tokui_serch and the save queries
            // use the code returned by GetClientCD.
            if (string.IsNullOrEmpty(tbClientNO.Text))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" COUNT(1) ");
            sbr.Append(" From m_client");
            sbr.Append(" Where clientNO = @tcd AND ddate IS NULL ");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@tcd", tbClientNO.Text);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);
                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 存在する資材か
        /// </summary>
        /// <param name="as_cd"></param>
        /// <returns></returns>
        private bool Exist_zai(string as_cd)
        {
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" COUNT(1) ");
            sbr.Append(" From m_materials");
            sbr.Append(" Where materialCD = @mcd  AND ddate IS NULL ");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@mcd", as_cd);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 存在する商品か
        /// </summary>
        /// <param name="as_cd"></param>
        /// <returns></returns>
        private bool ExistItem(string as_cd)
        {
            // An empty code counts as existing, so blank item boxes pass ExistItemAndMessageShow;
            // Ins_data and Upd_data test for empty codes themselves before relying on this. A
            // non-empty code must match a live m_item row.
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" COUNT(1) ");
            sbr.Append(" From m_item");
            sbr.Append(" Where itemCD = @icd  AND ddate IS NULL ");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@icd", as_cd);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 存在する売上か
        /// </summary>
        /// <returns></returns>
        private bool Exist_sale()
        {
            if (string.IsNullOrEmpty(tbDenpyoNo.Text))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" COUNT(1) ");
            sbr.Append(" From t_sale");
            sbr.Append(" Where saleNO = @no");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@no", tbDenpyoNo.Text);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 存在する売上単価か
        /// </summary>
        /// <param name="as_cd"></param>
        /// <param name="as_tcd"></param>
        /// <returns></returns>
        private bool ExistItemSale(string as_cd, string as_tcd)
        {
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            sqlCmd.AppendQuery("SELECT COUNT(1) from m_item_sale Where itemCD = @icd AND saleclientCD = @tcd");
            sqlCmd.AddParameter("@icd", as_cd);
            sqlCmd.AddParameter("@tcd", as_tcd);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 総合単価をチェック
        /// </summary>
        /// <param name="as_cd"></param>
        /// <returns></returns>
        private bool Exist_shouri(string as_cd)
        {
            // An empty code returns true, which sends Shouri_serch into the client-price query
            // rather than the master fallback. Otherwise only live m_item_sale rows for this item
            // and the current client code count.
            if (string.IsNullOrEmpty(as_cd))
            {
                return true;
            }

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            sbr.Append("SELECT");
            sbr.Append(" COUNT(1) ");
            sbr.Append(" From m_item_sale");
            sbr.Append(" Where itemCD = @icd AND saleclientCD = @scd");
            sbr.Append(" AND ddate IS NULL; ");

            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@icd", as_cd);
            sqlCmd.AddParameter("@scd", ICCommonQuery.GetClientCD(tbClientNO));

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    SqlDataReader rdo = sqlCmd.ExecuteReader(myCn);

                    rdo.Read();

                    var cnt = 0;
                    int.TryParse(rdo[0].ToString(), out cnt);
                    if (0 < cnt)
                    {
                        return true;
                    }
                }
                finally
                {
                    myCn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 納品書作成
        /// </summary>
        public DataTable Src_Nouhin()
        {
            DataTable dt = new DataTable();

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();

            // Builds one flat record per slip for the delivery-slip report. The inner derived
            // table sa pivots up to six live details into numbered column sets, and this outer
            // select renumbers them so live details fill slots 1, 2, 3 and onward without gaps,
            // then adds the client, the billing client and the company row.
            sbr.Append(" SELECT ");
            sbr.Append("  sa.clientCD");
            sbr.Append(" ,m1.clientNo");
            sbr.Append(" ,m1.clientname  as clientname");         //請求先名１　得意先名
            sbr.Append(" ,m2.clientname as seikyuname");          //請求先名２　請求先名
            sbr.Append(" ,m1.post as seikyupost");
            sbr.Append(" ,m1.adr1 as seikyuuadr1");
            sbr.Append(" ,m1.adr2 as seikyuadr2");
            sbr.Append(" ,m1.tel as seikyutel ");
            sbr.Append(" ,m1.FAX as seikyufax");
            sbr.Append(" ,sa.saledate");
            sbr.Append(" ,sa.saleNo");
            sbr.Append(" ,sa.zentaibiko");
            sbr.Append(" ,mc.companyName as kaishaName");
            // The company address line is the postal mark, postcode and first address part joined
            // with +; if post or adr1 is NULL the whole value is NULL under SQL Server's default
            // null concatenation.
            sbr.Append(" ,'〒' + mc.post + mc.adr1 + ' ' as kaisyaadr1");
            sbr.Append(" ,mc.adr2 as kaisyaadr2");
            sbr.Append(" ,mc.tel as kaisyatel");
            sbr.Append(" ,mc.FAX as kaisyafax");
            //------
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.item1 ELSE CASE WHEN sa.R2=1 THEN sa.item2 ELSE CASE WHEN sa.R3=1 THEN sa.item3 ELSE CASE WHEN sa.R4=1 THEN sa.item4 ELSE CASE WHEN sa.R5=1 THEN sa.item5 ELSE CASE WHEN sa.R6 = 1 THEN sa.item6 ELSE NULL END END END END END END as item1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.itemno1 ELSE CASE WHEN sa.R2=1 THEN sa.itemno2 ELSE CASE WHEN sa.R3=1 THEN sa.itemno3 ELSE CASE WHEN sa.R4=1 THEN sa.itemno4 ELSE CASE WHEN sa.R5=1 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 1 THEN sa.itemno6 ELSE NULL END END END END END END as itemno1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.suryo1 ELSE CASE WHEN sa.R2=1 THEN sa.suryo2 ELSE CASE WHEN sa.R3=1 THEN sa.suryo3 ELSE CASE WHEN sa.R4=1 THEN sa.suryo4 ELSE CASE WHEN sa.R5=1 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 1 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.price1 ELSE CASE WHEN sa.R2=1 THEN sa.price2 ELSE CASE WHEN sa.R3=1 THEN sa.price3 ELSE CASE WHEN sa.R4=1 THEN sa.price4 ELSE CASE WHEN sa.R5=1 THEN sa.price5 ELSE CASE WHEN sa.R6 = 1 THEN sa.price6 ELSE NULL END  END END END END END as price1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.total1 ELSE CASE WHEN sa.R2=1 THEN sa.total2 ELSE CASE WHEN sa.R3=1 THEN sa.total3 ELSE CASE WHEN sa.R4=1 THEN sa.total4 ELSE CASE WHEN sa.R5=1 THEN sa.total5 ELSE CASE WHEN sa.R6 = 1 THEN sa.total6 ELSE NULL END  END END END END END as total1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.biko1 ELSE CASE WHEN sa.R2=1 THEN sa.biko2 ELSE CASE WHEN sa.R3=1 THEN sa.biko3 ELSE CASE WHEN sa.R4=1 THEN sa.biko4 ELSE CASE WHEN sa.R5=1 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 1 THEN sa.biko6 ELSE NULL END  END END END END END as biko1 ");
            sbr.Append(" ,CASE WHEN sa.R1=1 THEN sa.syosu1 ELSE CASE WHEN sa.R2=1 THEN sa.syosu2 ELSE CASE WHEN sa.R3=1 THEN sa.syosu3 ELSE CASE WHEN sa.R4=1 THEN sa.syosu4 ELSE CASE WHEN sa.R5=1 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 1 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu1 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.item1 ELSE CASE WHEN sa.R2=2 THEN sa.item2 ELSE CASE WHEN sa.R3=2 THEN sa.item3 ELSE CASE WHEN sa.R4=2 THEN sa.item4 ELSE CASE WHEN sa.R5=2 THEN sa.item5 ELSE CASE WHEN sa.R6 = 2 THEN sa.item6 ELSE NULL END  END END END END END as item2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.itemno1 ELSE CASE WHEN sa.R2=2 THEN sa.itemno2 ELSE CASE WHEN sa.R3=2 THEN sa.itemno3 ELSE CASE WHEN sa.R4=2 THEN sa.itemno4 ELSE CASE WHEN sa.R5=2 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 2 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.suryo1 ELSE CASE WHEN sa.R2=2 THEN sa.suryo2 ELSE CASE WHEN sa.R3=2 THEN sa.suryo3 ELSE CASE WHEN sa.R4=2 THEN sa.suryo4 ELSE CASE WHEN sa.R5=2 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 2 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.price1 ELSE CASE WHEN sa.R2=2 THEN sa.price2 ELSE CASE WHEN sa.R3=2 THEN sa.price3 ELSE CASE WHEN sa.R4=2 THEN sa.price4 ELSE CASE WHEN sa.R5=2 THEN sa.price5 ELSE CASE WHEN sa.R6 = 2 THEN sa.price6 ELSE NULL END  END END END END END as price2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.total1 ELSE CASE WHEN sa.R2=2 THEN sa.total2 ELSE CASE WHEN sa.R3=2 THEN sa.total3 ELSE CASE WHEN sa.R4=2 THEN sa.total4 ELSE CASE WHEN sa.R5=2 THEN sa.total5 ELSE CASE WHEN sa.R6 = 2 THEN sa.total6 ELSE NULL END  END END END END END as total2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.biko1 ELSE CASE WHEN sa.R2=2 THEN sa.biko2 ELSE CASE WHEN sa.R3=2 THEN sa.biko3 ELSE CASE WHEN sa.R4=2 THEN sa.biko4 ELSE CASE WHEN sa.R5=2 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 2 THEN sa.biko6 ELSE NULL END  END END END END END as biko2 ");
            sbr.Append(" ,CASE WHEN sa.R1=2 THEN sa.syosu1 ELSE CASE WHEN sa.R2=2 THEN sa.syosu2 ELSE CASE WHEN sa.R3=2 THEN sa.syosu3 ELSE CASE WHEN sa.R4=2 THEN sa.syosu4 ELSE CASE WHEN sa.R5=2 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 2 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu2 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.item1 ELSE CASE WHEN sa.R2=3 THEN sa.item2 ELSE CASE WHEN sa.R3=3 THEN sa.item3 ELSE CASE WHEN sa.R4=3 THEN sa.item4 ELSE CASE WHEN sa.R5=3 THEN sa.item5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.item6 ELSE NULL END  END END END END END as item3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.itemno1 ELSE CASE WHEN sa.R2=3 THEN sa.itemno2 ELSE CASE WHEN sa.R3=3 THEN sa.itemno3 ELSE CASE WHEN sa.R4=3 THEN sa.itemno4 ELSE CASE WHEN sa.R5=3 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.itemno6 ELSE NULL END  END END END END END as itemno3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.suryo1 ELSE CASE WHEN sa.R2=3 THEN sa.suryo2 ELSE CASE WHEN sa.R3=3 THEN sa.suryo3 ELSE CASE WHEN sa.R4=3 THEN sa.suryo4 ELSE CASE WHEN sa.R5=3 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.suryo6 ELSE NULL END  END END END END END as suryo3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.price1 ELSE CASE WHEN sa.R2=3 THEN sa.price2 ELSE CASE WHEN sa.R3=3 THEN sa.price3 ELSE CASE WHEN sa.R4=3 THEN sa.price4 ELSE CASE WHEN sa.R5=3 THEN sa.price5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.price6 ELSE NULL END  END END END END END as price3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.total1 ELSE CASE WHEN sa.R2=3 THEN sa.total2 ELSE CASE WHEN sa.R3=3 THEN sa.total3 ELSE CASE WHEN sa.R4=3 THEN sa.total4 ELSE CASE WHEN sa.R5=3 THEN sa.total5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.total6 ELSE NULL END  END END END END END as total3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.biko1 ELSE CASE WHEN sa.R2=3 THEN sa.biko2 ELSE CASE WHEN sa.R3=3 THEN sa.biko3 ELSE CASE WHEN sa.R4=3 THEN sa.biko4 ELSE CASE WHEN sa.R5=3 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.biko6 ELSE NULL END  END END END END END as biko3 ");
            sbr.Append(" ,CASE WHEN sa.R1=3 THEN sa.syosu1 ELSE CASE WHEN sa.R2=3 THEN sa.syosu2 ELSE CASE WHEN sa.R3=3 THEN sa.syosu3 ELSE CASE WHEN sa.R4=3 THEN sa.syosu4 ELSE CASE WHEN sa.R5=3 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.syosu6 ELSE NULL END  END END END END END as syosu3 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.item1 ELSE CASE WHEN sa.R2=4 THEN sa.item2 ELSE CASE WHEN sa.R3=4 THEN sa.item3 ELSE CASE WHEN sa.R4=4 THEN sa.item4 ELSE CASE WHEN sa.R5=4 THEN sa.item5 ELSE CASE WHEN sa.R6 = 4 THEN sa.item6 ELSE NULL END  END END END END END as item4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.itemno1 ELSE CASE WHEN sa.R2=4 THEN sa.itemno2 ELSE CASE WHEN sa.R3=4 THEN sa.itemno3 ELSE CASE WHEN sa.R4=4 THEN sa.itemno4 ELSE CASE WHEN sa.R5=4 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 4 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.suryo1 ELSE CASE WHEN sa.R2=4 THEN sa.suryo2 ELSE CASE WHEN sa.R3=4 THEN sa.suryo3 ELSE CASE WHEN sa.R4=4 THEN sa.suryo4 ELSE CASE WHEN sa.R5=4 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.price1 ELSE CASE WHEN sa.R2=4 THEN sa.price2 ELSE CASE WHEN sa.R3=4 THEN sa.price3 ELSE CASE WHEN sa.R4=4 THEN sa.price4 ELSE CASE WHEN sa.R5=4 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.price6 ELSE NULL END  END END END END END as price4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.total1 ELSE CASE WHEN sa.R2=4 THEN sa.total2 ELSE CASE WHEN sa.R3=4 THEN sa.total3 ELSE CASE WHEN sa.R4=4 THEN sa.total4 ELSE CASE WHEN sa.R5=4 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.total6 ELSE NULL END  END END END END END as total4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.biko1 ELSE CASE WHEN sa.R2=4 THEN sa.biko2 ELSE CASE WHEN sa.R3=4 THEN sa.biko3 ELSE CASE WHEN sa.R4=4 THEN sa.biko4 ELSE CASE WHEN sa.R5=4 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.biko6 ELSE NULL END  END END END END END as biko4 ");
            sbr.Append(" ,CASE WHEN sa.R1=4 THEN sa.syosu1 ELSE CASE WHEN sa.R2=4 THEN sa.syosu2 ELSE CASE WHEN sa.R3=4 THEN sa.syosu3 ELSE CASE WHEN sa.R4=4 THEN sa.syosu4 ELSE CASE WHEN sa.R5=4 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 4 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu4 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.item1 ELSE CASE WHEN sa.R2=5 THEN sa.item2 ELSE CASE WHEN sa.R3=5 THEN sa.item3 ELSE CASE WHEN sa.R4=5 THEN sa.item4 ELSE CASE WHEN sa.R5=5 THEN sa.item5 ELSE CASE WHEN sa.R6 = 5 THEN sa.item6 ELSE NULL END  END END END END END as item5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.itemno1 ELSE CASE WHEN sa.R2=5 THEN sa.itemno2 ELSE CASE WHEN sa.R3=5 THEN sa.itemno3 ELSE CASE WHEN sa.R4=5 THEN sa.itemno4 ELSE CASE WHEN sa.R5=5 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 5 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.suryo1 ELSE CASE WHEN sa.R2=5 THEN sa.suryo2 ELSE CASE WHEN sa.R3=5 THEN sa.suryo3 ELSE CASE WHEN sa.R4=5 THEN sa.suryo4 ELSE CASE WHEN sa.R5=5 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.price1 ELSE CASE WHEN sa.R2=5 THEN sa.price2 ELSE CASE WHEN sa.R3=5 THEN sa.price3 ELSE CASE WHEN sa.R4=5 THEN sa.price4 ELSE CASE WHEN sa.R5=5 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.price6 ELSE NULL END  END END END END END as price5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.total1 ELSE CASE WHEN sa.R2=5 THEN sa.total2 ELSE CASE WHEN sa.R3=5 THEN sa.total3 ELSE CASE WHEN sa.R4=5 THEN sa.total4 ELSE CASE WHEN sa.R5=5 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.total6 ELSE NULL END  END END END END END as total5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.biko1 ELSE CASE WHEN sa.R2=5 THEN sa.biko2 ELSE CASE WHEN sa.R3=5 THEN sa.biko3 ELSE CASE WHEN sa.R4=5 THEN sa.biko4 ELSE CASE WHEN sa.R5=5 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.biko6 ELSE NULL END  END END END END END as biko5 ");
            sbr.Append(" ,CASE WHEN sa.R1=5 THEN sa.syosu1 ELSE CASE WHEN sa.R2=5 THEN sa.syosu2 ELSE CASE WHEN sa.R3=5 THEN sa.syosu3 ELSE CASE WHEN sa.R4=5 THEN sa.syosu4 ELSE CASE WHEN sa.R5=5 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 5 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu5 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.item1 ELSE CASE WHEN sa.R2=6 THEN sa.item2 ELSE CASE WHEN sa.R3=6 THEN sa.item3 ELSE CASE WHEN sa.R4=6 THEN sa.item4 ELSE CASE WHEN sa.R5=6 THEN sa.item5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.item6 ELSE NULL END  END END END END END as item6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.itemno1 ELSE CASE WHEN sa.R2=6 THEN sa.itemno2 ELSE CASE WHEN sa.R3=6 THEN sa.itemno3 ELSE CASE WHEN sa.R4=6 THEN sa.itemno4 ELSE CASE WHEN sa.R5=6 THEN sa.itemno5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.suryo1 ELSE CASE WHEN sa.R2=6 THEN sa.suryo2 ELSE CASE WHEN sa.R3=6 THEN sa.suryo3 ELSE CASE WHEN sa.R4=6 THEN sa.suryo4 ELSE CASE WHEN sa.R5=6 THEN sa.suryo5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.price1 ELSE CASE WHEN sa.R2=6 THEN sa.price2 ELSE CASE WHEN sa.R3=6 THEN sa.price3 ELSE CASE WHEN sa.R4=6 THEN sa.price4 ELSE CASE WHEN sa.R5=6 THEN sa.price5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.price6 ELSE NULL END  END END END END END as price6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.total1 ELSE CASE WHEN sa.R2=6 THEN sa.total2 ELSE CASE WHEN sa.R3=6 THEN sa.total3 ELSE CASE WHEN sa.R4=6 THEN sa.total4 ELSE CASE WHEN sa.R5=6 THEN sa.total5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.total6 ELSE NULL END  END END END END END as total6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.biko1 ELSE CASE WHEN sa.R2=6 THEN sa.biko2 ELSE CASE WHEN sa.R3=6 THEN sa.biko3 ELSE CASE WHEN sa.R4=6 THEN sa.biko4 ELSE CASE WHEN sa.R5=6 THEN sa.biko5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.biko6 ELSE NULL END  END END END END END as biko6 ");
            sbr.Append(" ,CASE WHEN sa.R1=6 THEN sa.syosu1 ELSE CASE WHEN sa.R2=6 THEN sa.syosu2 ELSE CASE WHEN sa.R3=6 THEN sa.syosu3 ELSE CASE WHEN sa.R4=6 THEN sa.syosu4 ELSE CASE WHEN sa.R5=6 THEN sa.syosu5 ELSE " +
                " CASE WHEN sa.R6 = 6 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu6 ");
            //------
            sbr.Append(" ,(ISNULL(sa.total1,0) + ISNULL(sa.total2,0) + ISNULL(sa.total3,0) + ISNULL(sa.total4,0) + ISNULL(sa.total5,0) + ISNULL(sa.total6,0) ) as sum");


            //---------

            sbr.Append(" from");
            // The sum column built just above adds the six per-detail totals by original detail
            // number with missing details counted as 0, so totals of 1200 and 350 on details 2 and
            // 5 give 1550; it adds the already rounded totals, so it matches the printed line
            // amounts. The derived table opened here holds those totals.
            sbr.Append(" (select ");
            // Grouping by saleno leaves one row per slip, and each MAX(CASE detailsNO WHEN n ...)
            // picks detail n's single value or NULL when detail n is absent; for the header
            // columns MAX simply lifts the value shared by all details onto that row.
            sbr.Append(" MAX(s.clientCD) as clientCD");
            sbr.Append(" ,MAX(s.saledate) as saledate");
            sbr.Append(" ,MAX(s.saleNo) as saleNo");
            sbr.Append(" ,MAX(s.zentaibiko) as zentaibiko");

            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.itemname  ELSE null END) as item1");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN i.itemno  ELSE null END) as itemno1");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.saleamout ELSE null END) as suryo1");
            // Unit prices are split for printing: price takes FLOOR of the price and syosu below
            // carries the fraction as text, so 123.45 prints as 123 and .45. total is converted to
            // decimal(20,0), which rounds any fraction to a whole number.
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN FLOOR(s.saleprice) ELSE null END) as price1");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total1");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.biko ELSE null END) as biko1");
            // syosu is the last two characters of the price's text form from CONVERT style 1, or
            // NULL when they are 00: 1500.00 gives NULL and 98.50 gives .50. It yields the
            // fraction only when that text ends with exactly two decimal digits.
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu1");

            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.itemname ELSE null END) as item2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN i.itemno ELSE null END) as itemno2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.saleamout ELSE null END) as suryo2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN FLOOR(s.saleprice) ELSE null END) as price2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.biko ELSE null END) as biko2");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu2");


            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.itemname ELSE null END) as item3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN i.itemno ELSE null END) as itemno3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.saleamout ELSE null END) as suryo3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN FLOOR(s.saleprice) ELSE null END) as price3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.biko ELSE null END) as biko3");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu3");


            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.itemname ELSE null END) as item4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN i.itemno ELSE null END) as itemno4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.saleamout ELSE null END) as suryo4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN FLOOR(s.saleprice) ELSE null END) as price4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.biko ELSE null END) as biko4");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu4");

            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.itemname ELSE null END) as item5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN i.itemno ELSE null END) as itemno5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.saleamout ELSE null END) as suryo5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN FLOOR(s.saleprice) ELSE null END) as price5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.biko ELSE null END) as biko5");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu5");

            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.itemname ELSE null END) as item6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN i.itemno ELSE null END) as itemno6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.saleamout ELSE null END) as suryo6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN FLOOR(s.saleprice) ELSE null END) as price6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.biko ELSE null END) as biko6");
            sbr.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu6");
            //--------
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 1 ) AS R1 ");
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 2 ) AS R2 ");
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 3 ) AS R3 ");
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 4 ) AS R4 ");
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 5 ) AS R5 ");
            sbr.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = @saleno and ddate is null) a WHERE detailsno = 6 ) AS R6 ");
            sbr.Append(" From");
            sbr.Append(" t_sale as s");
            // The item join keeps details whose item code is blank or whose item was deleted;
            // their itemno is then NULL on the slip.
            sbr.Append(" LEFT OUTER JOIN m_item i ON s.itemcd = i.itemcd AND i.ddate IS NULL");
            sbr.Append(" where s.saleno = @saleno");
            sbr.Append(" AND   s.ddate is null");
            //--------
            sbr.Append(" group by s.saleno");
            sbr.Append(" ) as sa");
            // The comma joins act as inner joins: if the client has no billing client matching
            // claimclientCD, or m_control has no row for the login ID, the query returns no row
            // and NohinSyo shows the no-data message instead of a report.
            sbr.Append(" ,m_client as m1");
            sbr.Append(" ,m_client as m2");
            sbr.Append(" ,m_control as mc");
            sbr.Append(" WHERE sa.clientCD = m1.clientCD");
            sbr.Append(" AND  m1.claimclientCD = m2.clientCD");
            sbr.Append(" AND mc.loginID = @id");

            sqlCmd.AppendQuery(sbr.ToString());
            // @saleno is shared by the grouping filter and all six rank subqueries, so they all
            // look at the same slip, taken from the slip-number box.
            sqlCmd.AddParameter("@saleno", tbDenpyoNo.Text);
            sqlCmd.AddParameter("@id", ICAppConfigs.LoginID);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    dt.Load(sqlCmd.ExecuteReader(myCn));
                }
                finally
                {
                    myCn.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// 月次集計済みの年月か
        /// </summary>
        /// <param name="icdp">売上日</param>
        /// <returns></returns>
        private bool CheckGetuziShime(ICDatePicker icdp)
        {
            DataTable dt = new DataTable();
            // Only year and month are compared: any c_Monthly row whose edate falls in the same
            // month as the sale date marks that month as closed, whatever its client.
            // SelectedDate.Value throws when the date picker is empty, so callers need a date in
            // it.
            string sDate = icdp.SelectedDate.Value.ToString("yyyy/MM");

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();
            sbr.Append(@"
SELECT
	--count(*) AS count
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
");
            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@sDate", sDate);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    dt.Load(sqlCmd.ExecuteReader(myCn));
                }
                finally
                {
                    myCn.Close();
                }
            }

            // Any returned row means the month is closed; the row's content is not read.
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// 請求締済みの請求先と売上日か
        /// </summary>
        /// <param name="icdp">売上日</param>
        /// <param name="claimclientCD">請求先コード</param>
        /// <returns></returns>
        private bool CheckSeikyuShime(ICDatePicker icdp, string claimclientCD)
        {
            DataTable dt = new DataTable();
            // True when a live b_Bundle row for this billing client covers the sale date, with
            // edate on or before it and pdate on or after it; the date goes to SQL Server as
            // yyyy/MM/dd text. The picker must hold a date, because .Value throws otherwise.
            var sDate = icdp.SelectedDate.Value.ToString("yyyy/MM/dd");

            var sqlCmd = ICSqlClient.CreateBuilder();
            StringBuilder sbr = new StringBuilder();
            sbr.Append(@"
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
");
            sqlCmd.AppendQuery(sbr.ToString());
            sqlCmd.AddParameter("@claimclientCD", claimclientCD);
            sqlCmd.AddParameter("@date", sDate);

            using (SqlConnection myCn = ICSqlClient.CreateConnection())
            {
                myCn.Open();
                try
                {
                    dt.Load(sqlCmd.ExecuteReader(myCn));
                }
                finally
                {
                    myCn.Close();
                }
            }

            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UriageNyuryoku()
        {
            //コンポーネントの初期化
            InitializeComponent();
        }

        #region Pageイベント
        /// <summary>
        /// 起動処理
        /// </summary>
        /// <param name="obj"></param>
        public override object Initialize(object obj = null)
        {
            // Every successful save, delete and print-only run ends with Initialize, so this
            // switch to new-entry mode is also how the page returns to an empty slip after each
            // operation.
            ToSinkiModo();

            //親の起動処理
            return base.Initialize(obj);
        }
        #endregion Pageイベント

        #region コントロールのイベント

        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // _btnFlg blocks a second button action while one is running, and the finally block
            // releases it on every path, including the early return when IsFKeyDupe returns true.
            if (_btnFlg) return;

            try
            {
                if (IsFKeyDupe()) return;

                _btnFlg = true;

                NavigationService.GoBack();

            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 検索ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe()) return;

                _btnFlg = true;

                // The search dialog is opened with the current client number. A cancelled dialog,
                // or a row whose saleNO is DBNull, leaves the screen unchanged.
                var row = UriageKensaku.ShowDialog(tbClientNO.Text);

                if (row == null || DBNull.Value == row["saleNO"]) return;

                // Loading a slip fills the slip-number box, so IsSinkiMode turns false and the
                // next save goes through Henko and Upd_data.
                FillData(Uri_search(row["saleNO"].ToString()));
                AllenableChg("3");

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbAmout1.Focus();

                    }));

                // The month check uses the date just loaded. A closed month disables save and
                // delete, and that both-disabled state is what btnInsatsu_Click treats as
                // print-only.
                var isTuki = CheckGetuziShime(tbNengappi);
                if(isTuki)
                {
                    MessageBox.Show("月次集計済みのデータです\n変更・削除は出来ません");
                    btnSakujo.IsEnabled = false;
                    btnTouroku.IsEnabled = false;
                    return;
                }

                // cutoffdate comes from the search dialog's row, not from Uri_search; any
                // non-empty value locks the slip in the same way as a closed month.
                if(!row["cutoffdate"].ToString().Equals(""))
                {
                    MessageBox.Show("請求締済みのデータです\n変更・削除は出来ません");
                    btnSakujo.IsEnabled = false;
                    btnTouroku.IsEnabled = false;
                    return;
                }

            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 削除ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSakujo_Click(object sender, RoutedEventArgs e)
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
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 登録ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            btnTouroku.Focus();
            // The key passed on to printing is fixed as F1 for this button; NohinSyo hands it to
            // StoreKeyStateFkeyDupeDown around the report run.
            var key = Key.F1;

            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe()) return;

                _btnFlg = true;

                Touroku(false, key);
            }
            finally
            {
                // The flag is released through the dispatcher rather than immediately, so it stays
                // set until the current dispatcher operation has finished.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _btnFlg = false;
                    }));

                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 売上履歴button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRireki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe()) return;

                _btnFlg = true;

                //売上履歴ダイアログの起動
                UriageRireki usr = new UriageRireki();
                // The dialog gets the client number and, from LinCount, the number of rows whose
                // item code and name are empty; it returns the chosen rows in pr_rtn, or null when
                // nothing was chosen.
                usr.ps_tcd = tbClientNO.Text;
                usr.linCount = LinCount();
                usr.ShowDialog();

                if (usr.pr_rtn == null)
                {
                    return;
                }

                //売上履歴から行コピー
                Hanei(usr.pr_rtn);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tbClientNO.Focus();

                }));
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 受注参照button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnJuchu_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (IsFKeyDupe()) return;

                _btnFlg = true;

                //受注参照ダイアログの起動
                UriageJuchu usr = new UriageJuchu();
                // Same flow as the history button, but the rows come from the order-reference
                // dialog; any orderno column values are copied into the rows' order-number boxes
                // by Hanei.
                usr.ps_tcd = tbClientNO.Text;
                usr.linCount = LinCount();
                usr.ShowDialog();

                if (usr.pr_rtn == null)
                {
                    return;
                }

                //受注参照から行コピー
                Hanei(usr.pr_rtn);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tbClientNO.Focus();

                }));
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 印刷ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInsatsu_Click(object sender, RoutedEventArgs e)
        {
            btnInsatsu.Focus();
            var key = Key.F1;

            if (_btnFlg) return;

            try
            {
                this.Cursor = Cursors.Wait;

                if (_btnFlg) return;

                try
                {
                    if (IsFKeyDupe()) return;

                    _btnFlg = true;

                    //変更・削除モードに変更した後、更新も削除もおこなわず、変更・削除モードだったら、登録を行わず印刷だけ行う
                    if (!btnSakujo.IsEnabled && !btnTouroku.IsEnabled)
                    {
                        // Both buttons disabled is the locked state set by btnKensaku_Click for
                        // closed slips. Printing then skips Touroku and prints the stored rows,
                        // since Src_Nouhin reads t_sale by the slip number on screen, and the page
                        // is reset afterwards.
                        MessageBox.Show("データの変更は行いません\n登録されているデータで印刷を行います");
                        NohinSyo(key);
                        Initialize(null);
                    }
                    else
                    {
                        // Otherwise printing saves first. Sinki and Henko call NohinSyo before
                        // Initialize clears the screen, because Src_Nouhin needs the slip number
                        // still in tbDenpyoNo.
                        Touroku(true, key);
                    }
                }
                finally
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                         {
                             _btnFlg = false;
                         }));
                }
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// クリアボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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

        #region 起動ボタン押下

        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            btnModoru_Click(sender, e);
        }
        #endregion 起動ボタン押下

        /// <summary>
        /// ヘルプボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
        /// 行削除ボタンクリック1行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo1_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(1);
        }

        /// <summary>
        /// 行削除ボタンクリック2行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo2_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(2);
        }


        /// <summary>
        /// 行削除ボタンクリック3行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo3_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(3);
        }

        /// <summary>
        /// 行削除ボタンクリック4行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo4_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(4);
        }

        /// <summary>
        /// 行削除ボタンクリック5行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo5_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(5);
        }

        /// <summary>
        /// 行削除ボタンクリック6行目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGyoSakujo6_Click(object sender, RoutedEventArgs e)
        {
            ClearOneGyo(6);
        }

        /// <summary>
        /// 指定行の行削除処理
        /// </summary>
        private void ClearOneGyo(int row)
        {
            if (row < 1)
            {
                return;
            }

            // Clearing a row only blanks the screen. The stored detail is soft-deleted on the next
            // save, when Upd_data finds the detail in the table but the row empty. Only the six
            // row buttons call this, with 1 to 6.
            SetDbdata2Screen(row - 1, null);
        }

        /// <summary>
        /// 得意先検索button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg) return;

            try
            {
                if (IsFKeyDupe()) return;

                _btnFlg = true;

                ICCommons.ShowDialogTokuisakiKensaku(tbClientNO);

            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 得意先KeyUP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys that IsKeyDown_Up rejects are ignored, so normal typing in the client box does
            // not open the search dialog.
            if (!ICCommons.IsKeyDown_Up(e))
            {
                return;
            }
            ICCommons.ShowDialogTokuisakiKensaku((ICTextBox)sender);
        }

        //-----商品コード検索-----
        private void btnShohin1_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO1);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname1.Focus();
        }

        private void btnShohin2_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO2);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname2.Focus();
        }

        private void btnShohin3_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO3);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname3.Focus();
        }

        private void btnShohin4_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO4);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname4.Focus();
        }

        private void btnShohin5_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO5);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname5.Focus();
        }

        private void btnShohin6_Click(object sender, RoutedEventArgs e)
        {
            //検索
            ICCommons.ShowDialogSyohinKensakuUri(tbItemNO6);
            //-------------
            //検索後の変更文字をカレントに移動 
            tbItemname6.Focus();
        }


        /// <summary>
        /// 商品コードKeyUP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbItemNO_KeyUp(object sender, KeyEventArgs e)
        {

            //上下キー以外は反応しません
            if (!ICCommons.IsKeyDown_Up(e))
            {
                return;
            }
            ICCommons.ShowDialogSyohinKensakuUri((ICTextBox)sender);
        }


        /// <summary>
        /// GotFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text on focus lets a new value be typed over the old one; the
            // mouse-capture handler below does the same, so a click into the box also ends with
            // the text selected.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// MouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        #endregion コントロールのイベント

        /// <summary>
        /// 伝票No検索結果をコントロールにセットする
        /// </summary>
        /// <param name="dt_list">検索結果のデータ</param>
        private void FillData(DataTable dt_list)
        {
            try
            {
                //while処理用のdatarow
                DataRow row;

                // The loop body runs exactly once. An empty result marks the slip number invalid,
                // shows the no-data message, queues focus back to that box and returns without
                // touching the rows or the header.
                do
                {
                    if (1 > dt_list.Rows.Count)
                    {
                        tbDenpyoNo.IsValid = false;
                        ICCommons.ShowNoDataMessageBox();

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tbDenpyoNo.Focus();

                        }));
                        return;
                    }

                    tbDenpyoNo.IsValid = true;

                } while (false);

                //画面クリア
                SetDbdata2Screen(0, null);
                // All six rows are cleared before filling, so rows for details missing from the
                // result keep nothing from the slip shown before.
                SetDbdata2Screen(1, null);
                SetDbdata2Screen(2, null);
                SetDbdata2Screen(3, null);
                SetDbdata2Screen(4, null);
                SetDbdata2Screen(5, null);

                if (0 < dt_list.Rows.Count )
                {
                     row = dt_list.Rows[0];
                     // Header values are taken from the first detail only; Uri_search repeats them
                     // on every row of the slip.
                     tbDenpyoNo.ICSetValue(row["saleNO"]);
                     tbClientNO.ICSetValue(row["clientNO"]);
                     tbNengappi.ICSetValue(row["saledate"]);
                     tbBiko.ICSetValue(row["zentaibiko"]);
                }


                string detailsNO;

                //値のセット
                foreach (DataRow dataRow in dt_list.Rows)
                {
                    detailsNO = dataRow["detailsNO"].ToString();

                    // Rows are placed by detailsNO, not by position: a slip with details 1 and 4
                    // shows them in rows 1 and 4 with rows 2 and 3 blank. A detailsNO outside 1 to
                    // 6 is ignored.
                    switch (detailsNO)
                    {
                        case "1":
                            SetDbdata2Screen(0, dataRow);
                            break;
                        case "2":
                            SetDbdata2Screen(1, dataRow);
                            break;
                        case "3":
                            SetDbdata2Screen(2, dataRow);
                            break;
                        case "4":
                            SetDbdata2Screen(3, dataRow);
                            break;
                        case "5":
                            SetDbdata2Screen(4, dataRow);
                            break;
                        case "6":
                            SetDbdata2Screen(5, dataRow);
                            break;
                        default:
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
        /// 指定行にデータをセットする(データがnullならクリア)
        /// </summary>
        /// <param name="idx">対象行番号(０スタート)</param>
        /// <param name="row">セットするデータ</param>
        private void SetDbdata2Screen(int idx, DataRow row)
        {
            //クリア
            if ( row == null )
            {
                // A null row clears all seven boxes of the row. idx is 0-based, unlike the 1-based
                // row numbers used by Calc_Row and ClearOneGyo.
                _icd[idx].ICSetValue(string.Empty);
                _iname[idx].ICSetValue(string.Empty);
                _amo[idx].ICSetValue(string.Empty);
                _price[idx].ICSetValue(string.Empty);
                _biko[idx].ICSetValue(string.Empty);
                _total[idx].ICSetValue(string.Empty);
                _ord[idx].ICSetValue(string.Empty);

                return;
            }

            //データセット
            _icd[idx].ICSetValue(row["itemNO"].ToString());
            _iname[idx].ICSetValue(row["itemname"].ToString());
            _amo[idx].ICSetValue(row["saleamout"].ToString());
            _price[idx].ICSetValue(row["saleprice"].ToString());
            _biko[idx].ICSetValue(row["biko"].ToString());
            _total[idx].ICSetValue(row["total"].ToString());
            _ord[idx].ICSetValue(row["orderNO"].ToString());
        }

        /// <summary>
        /// モードに応じて画面表示を変える
        /// </summary>
        /// <param name="as_mode"></param>
        private void AllenableChg(string as_mode)
        {
            //新規
            if (as_mode == "1")
            {
                //全項目クリア
                ICCommons.ClearRecur(this.gdContrntsRegion1);
                // Only mode 1 clears the two content regions; mode 3, used after loading a slip,
                // changes just the title and enables both buttons.
                ICCommons.ClearRecur(this.gdContrntsRegion2);
                this.lbPageTitleControl.Content = " 売 上 入 力 (新規登録) ";

                // The overall note is prefilled with the control item tekiyo2 after the clear, so
                // a new slip starts with that text in place.
                tbBiko.Text = ICCommonQuery.GetControlItem(("tekiyo2"));
                //保存ボタン
                btnTouroku.IsEnabled = true;
                //削除ボタン
                btnSakujo.IsEnabled = false;

            }

            //履歴新規
            if (as_mode == "2")
            {
                this.lbPageTitleControl.Content = " 売 上 入 力 (新規登録) ";
                tbBiko.Text = ICCommonQuery.GetControlItem(("tekiyo2"));

                //保存ボタン
                btnTouroku.IsEnabled = true;
                //削除ボタン
                btnSakujo.IsEnabled = true;

            }

            //変更
            if ("3".Equals(as_mode))
            {
                this.lbPageTitleControl.Content = " 売 上 入 力 (変更・削除) ";

                //保存ボタン
                btnTouroku.IsEnabled = true;
                //削除ボタン
                btnSakujo.IsEnabled = true;
            }

            //履歴念のため
            if ("4".Equals(as_mode))
            {
                this.lbPageTitleControl.Content = " 売 上 入 力 (変更・削除) ";

                //保存ボタン
                btnTouroku.IsEnabled = true;
                //削除ボタン
                btnSakujo.IsEnabled = true;
            }

            //請求締後
            if ("5".Equals(as_mode))
            {
                this.lbPageTitleControl.Content = " 売 上 入 力 (変更・削除) ";

                //保存ボタン
                btnTouroku.IsEnabled = false;
                //削除ボタン
                btnSakujo.IsEnabled = false;
            }
        }

        /// <summary>
        /// 得意先ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbClientNO_ICValueChanged(object sender, EventArgs e)
        {
            //得意先検索
            Tokui_serch();
            // The totals are recomputed after the lookup because the tax codes Tokui_serch just
            // loaded decide the tax in Calc_Total.
            Calc_Total();
        }

        /// <summary>
        /// 受注番号ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbOrderNo_ICValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal_ICValueChanged(object sender, EventArgs e)
        {
            // The amount handlers all funnel into Calc_Total, so the slip sum and tax follow each
            // change of a row amount.
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal1_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal2_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal3_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal4_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal5_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }

        /// <summary>
        /// 金額ValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTotal6_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Total();
        }


        //-------------●ロジック-------------


        /// <summary>
        /// 登録処理
        /// </summary>
        private void Touroku(bool isInsatsu, Key acckey)
        {

            // The checks run in a fixed order and each stops the save with its own message: field
            // validation and existence checks, duplicate order numbers within the slip, a closed
            // month, a closed billing period for the client's billing code, then the user's
            // confirmation.
            if (!this.Validate()) return;

            //受注番号の重複チェック
            bool isTehai = CheckOrderNo();
            if (isTehai)
            {
                MessageBox.Show("受注番号が重複しています\n商品を確認してください");
                return;
            }

            //月次集計対象データチェック
            bool isTuki = CheckGetuziShime(tbNengappi);
            if (isTuki)
            {

                tbNengappi.Focus();
                MessageBox.Show("月次集計済みの売上日です\n登録は出来ません");
                return;
            }

            //請求締対象データチェック
            bool isSeikyu = CheckSeikyuShime(tbNengappi, ICCommonQuery.GetClaimClientCD(tbClientNO));
            if (isSeikyu)
            {

                tbNengappi.Focus();
                MessageBox.Show("請求締済みの得意先と売上日です\n登録は出来ません");
                return;
            }

            // The confirmation wording depends on the mode, and the same IsSinkiMode test then
            // picks Sinki for an empty slip-number box or Henko for a loaded slip.
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(IsSinkiMode(), IsHenkoMode(), false)) return;

            if (IsSinkiMode())
            {
                Sinki(isInsatsu, acckey);
                return;
            }
            Henko(isInsatsu, acckey);

        }



        /// <summary>
        /// 登録処理(新規登録)
        /// </summary>
        private void Sinki(bool isInsatsu, Key acckey)
        {

            // On success the delivery slip is printed while the number written by Ins_data is
            // still on screen, and only then does Initialize reset the page.
            var isDone = Ins_data();
            if (isDone)
            {
                if (isInsatsu)
                {
                    NohinSyo(acckey);
                }

                Initialize(null);
                ICCommons.ShowCompleteMessageBox();
            }
            else
            {
                ICCommons.ShowDupeNoMessageBox();
                tbDenpyoNo.ICSetValue(string.Empty);
            }

        }


        /// <summary>
        /// 登録処理(変更登録)
        /// </summary>
        private void Henko(bool isInsatsu, Key acckey)
        {
            Upd_data();
            if (isInsatsu)
            {
                NohinSyo(acckey);
            }
            Initialize(null);
            ICCommons.ShowCompleteMessageBox();

        }



        /// <summary>
        /// 削除処理
        /// </summary>
        private void Sakujo()
        {

            if (!ICCommons.ShowConfirmDeleteMessageBox()) return;

            Dlt_data();
            Initialize(null);
            ICCommons.ShowCompleteMessageBox();

        }


        /// <summary>
        /// 行データをセット
        /// </summary>
        /// <param name="dataRows">模写行データ</param>
        private void Hanei(DataRow[] dataRows)
        {
            try
            {
                // Set before any box is written so Shouri_serch ignores the item-code changes this
                // copy causes. Totals are rebuilt at the end by Calc_Row and Calc_Total from the
                // copied quantities and prices.
                _nowDataFilling = true;

                int i;
                // index walks the dialog rows in order while the six screen rows are visited from
                // the top; only rows whose item code and name are both empty take a dialog row.
                // With rows 1, 3 and 6 filled and three dialog rows, dialog rows 0, 1 and 2 land
                // in screen rows 2, 4 and 5. dr needs an entry for every empty row, as LinCount
                // told the dialog; null entries copy nothing.
                int index = 0;
                DataRow[] dr = dataRows;

                //1行目----
                if (tbItemNO1.Text.Equals(string.Empty) && tbItemname1.Text.Equals(string.Empty))
                {

                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    // Each value is copied only when the dialog row holds non-empty text; the
                    // dialog table must have columns named itemno, itemname, suuryou, tanka,
                    // orderno and biko, since reading a missing column throws.
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    // A dialog row with all six values empty still uses up this screen row's turn
                    // in index but leaves the row blank.
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO1.ICSetValue(icd);
                        tbItemname1.ICSetValue(iname);
                        tbPrice1.ICSetValue(price);
                        tbAmout1.ICSetValue(amo);
                        tbOrderNo1.ICSetValue(ord);
                        tbBiko1.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 1;
                        tab_unstop_row(i);
                    }

                    index += 1;
                }
                //----

                //2行目----
                if (tbItemNO2.Text.Equals(string.Empty) && tbItemname2.Text.Equals(string.Empty))
                {
                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO2.ICSetValue(icd);
                        tbItemname2.ICSetValue(iname);
                        tbPrice2.ICSetValue(price);
                        tbAmout2.ICSetValue(amo);
                        tbOrderNo2.ICSetValue(ord);
                        tbBiko2.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 2;
                        tab_unstop_row(i);

                    }

                    index += 1;
                }
                //----

                //3行目----
                if (tbItemNO3.Text.Equals(string.Empty) && tbItemname3.Text.Equals(string.Empty))
                {
                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO3.ICSetValue(icd);
                        tbItemname3.ICSetValue(iname);
                        tbAmout3.ICSetValue(amo);
                        tbPrice3.ICSetValue(price);
                        tbOrderNo3.ICSetValue(ord);
                        tbBiko3.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 3;
                        tab_unstop_row(i);
                    }

                    index += 1;
                }
                //----

                //4行目----
                if (tbItemNO4.Text.Equals(string.Empty) && tbItemname4.Text.Equals(string.Empty))
                {
                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO4.ICSetValue(icd);
                        tbItemname4.ICSetValue(iname);
                        tbAmout4.ICSetValue(amo);
                        tbPrice4.ICSetValue(price);
                        tbOrderNo4.ICSetValue(ord);
                        tbBiko4.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 4;
                        tab_unstop_row(i);
                    }

                    index += 1;
                }
                //----

                //5行目----
                if (tbItemNO5.Text.Equals(string.Empty) && tbItemname5.Text.Equals(string.Empty))
                {
                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO5.ICSetValue(icd);
                        tbItemname5.ICSetValue(iname);
                        tbAmout5.ICSetValue(amo);
                        tbPrice5.ICSetValue(price);
                        tbOrderNo5.ICSetValue(ord);
                        tbBiko5.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 5;
                        tab_unstop_row(i);
                    }

                    index += 1;
                }
                //----

                //6行目----
                if (tbItemNO6.Text.Equals(string.Empty) && tbItemname6.Text.Equals(string.Empty))
                {
                    string icd = string.Empty;
                    string iname = string.Empty;
                    string amo = string.Empty;
                    string price = string.Empty;
                    string ord = string.Empty;
                    string biko = string.Empty;

                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemno").ToString()))
                    {
                        icd = dr[index]["itemno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "itemname").ToString()))
                    {
                        iname = dr[index]["itemname"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "suuryou").ToString()))
                    {
                        amo = dr[index]["suuryou"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "tanka").ToString()))
                    {
                        price = dr[index]["tanka"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "orderno").ToString()))
                    {
                        ord = dr[index]["orderno"].ToString();
                    }
                    if (!string.IsNullOrEmpty(RowColumnValue(dr[index], "biko").ToString()))
                    {
                        biko = dr[index]["biko"].ToString();
                    }
                    if (!string.IsNullOrEmpty(icd) ||
                        !string.IsNullOrEmpty(iname) ||
                        !string.IsNullOrEmpty(amo) ||
                        !string.IsNullOrEmpty(price) ||
                        !string.IsNullOrEmpty(ord) ||
                        !string.IsNullOrEmpty(biko))
                    {
                        tbItemNO6.ICSetValue(icd);
                        tbItemname6.ICSetValue(iname);
                        tbAmout6.ICSetValue(amo);
                        tbPrice6.ICSetValue(price);
                        tbOrderNo6.ICSetValue(ord);
                        tbBiko6.ICSetValue(biko);

                        //カーソルは最後に移動
                        i = 6;
                        tab_unstop_row(i);
                    }
                    index += 1;
                }
                //----

                Calc_Row(1);
                Calc_Row(2);
                Calc_Row(3);
                Calc_Row(4);
                Calc_Row(5);
                Calc_Row(6);

                Calc_Total();

            }
            finally
            {
                _nowDataFilling = false;
            }
        }

        /// <summary>
        /// バリデーションチェックを行う
        /// </summary>
        /// <returns>バリデーション判定</returns>
        private bool Validate()
        {
            // Field-level validators over the whole main grid run first; the database checks in
            // Vali_All run only when those pass.
            bool is_result = ICValidatorBase.Validate(this.grMainContents);
            if (!is_result) return false;

            //存在チェック
            is_result = Vali_All();
            if (!is_result) return false;

            return true;
        }

        /// <summary>
        /// すべてのValidateチェック
        /// </summary>
        /// <returns>判定</returns>
        private bool Vali_All()
        {
            ICTextBox tb;

            //得意先コード
            if (!Exist_tokui())
            {
                tb = tbClientNO;
                tb.IsValid = false;
                ICCommons.ShowIncorrectMessageBox("得意先コード");
                tb.Focus();
                return false;
            }


            //行内
            if (!ExistItemAndMessageShow(tbItemNO1)) return false;
            // Item codes are checked from row 1 down; the first unknown code is flagged, focused
            // and ends the check, while blank codes pass.
            if (!ExistItemAndMessageShow(tbItemNO2)) return false;
            if (!ExistItemAndMessageShow(tbItemNO3)) return false;
            if (!ExistItemAndMessageShow(tbItemNO4)) return false;
            if (!ExistItemAndMessageShow(tbItemNO5)) return false;
            if (!ExistItemAndMessageShow(tbItemNO6)) return false;


            //売上入力する対象の行データをまとめてリストに詰める
            List<ICTextBox> targetList = new List<ICTextBox>();
            // Only code, name, quantity, price and amount count as sale data here, so a slip whose
            // rows hold nothing but notes or order numbers is refused, even though Chk_Rowdata
            // would treat such rows as content.
            targetList.AddRange(_icd);
            targetList.AddRange(_iname);
            targetList.AddRange(_amo);
            targetList.AddRange(_price);
            targetList.AddRange(_total);

            //売上入力する対象の行データに値があるか
            bool isExist = false;
            foreach (var ctrl in targetList)
            {
                if (!String.IsNullOrEmpty(ctrl.Text))
                {
                    isExist = true;
                    break;
                }
            }
            if (!isExist)
            {
                tbItemNO1.Focus();
                ICCommons.ShowRequireMessageBox("売上データ");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 存在する商品か確認、エラーの時メッセージ出力し、foucusセットする
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        private bool ExistItemAndMessageShow(ICTextBox tb)
        {
            // ExistItem is given the code returned by ICCommonQuery.GetItemCD for the box, and an
            // empty result passes because ExistItem accepts empty codes.
            if (ExistItem(ICCommonQuery.GetItemCD(tb))) return true;

            ShowValidateError(tb, "商品コード");
            return false;
        }

        /// <summary>
        /// Validateエラー表示
        /// </summary>
        /// <param name="tb">対象のテキストボックス</param>
        /// <param name="name">項目名</param>
        private void ShowValidateError(ICTextBox tb, string name)
        {
            tb.IsValid = false;
            ICCommons.ShowIncorrectMessageBox(name);
            tb.Focus();
        }

        /// <summary>
        /// データが何かあるか
        /// </summary>
        /// <param name="row">行番目</param>
        /// <returns>判定</returns>
        private bool Chk_Rowdata(int row)
        {
            // The comparison is against string.Empty, so a field holding only spaces counts as
            // content and the row is written.
            if ((string.Empty != _icd[row].Text) ||
                (string.Empty != _iname[row].Text) ||
                (string.Empty != _price[row].Text) ||
                (string.Empty != _amo[row].Text) ||
                (string.Empty != _biko[row].Text) ||
                (string.Empty != _total[row].Text) ||
                (string.Empty != _ord[row].Text))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 行のデータの取得
        /// </summary>
        /// <param name="row">行番号</param>
        /// <returns>行データ配列</returns>
        private string[] Get_Rowdata(int row)
        {
            // The quantity is bound as the text of IntValue() rather than as typed, while price
            // and amount go in as the typed text; slots 3 to 7 and 12 stay null.
            string[] get_Row = new string[13];

            get_Row[0] = ICCommonQuery.GetItemCD(_icd[row]);
            get_Row[1] = _iname[row].Text;
            get_Row[2] = _price[row].Text;
            get_Row[8] = string.IsNullOrEmpty(_amo[row].Text) ? string.Empty : _amo[row].IntValue().ToString();
            get_Row[9] = _biko[row].Text;
            get_Row[10] = _total[row].Text;
            get_Row[11] = _ord[row].Text;

            return get_Row;
        }

        /// <summary>
        /// 金額合計、消費税の計算
        /// </summary>
        private void Calc_Total()
        {
            bool bl_flg = true;
            decimal dc_total1 = 0;
            decimal dc_total2 = 0;
            decimal dc_total3 = 0;
            decimal dc_total4 = 0;
            decimal dc_total5 = 0;
            decimal dc_total6 = 0;


            // bl_flg stays true only when none of the six amounts parses, and then both the sum
            // and the tax box are blanked; otherwise any amount that does not parse counts as 0.
            if (decimal.TryParse(tbTotal1.Text, out dc_total1)) bl_flg = false;
            if (decimal.TryParse(tbTotal2.Text, out dc_total2)) bl_flg = false;
            if (decimal.TryParse(tbTotal3.Text, out dc_total3)) bl_flg = false;
            if (decimal.TryParse(tbTotal4.Text, out dc_total4)) bl_flg = false;
            if (decimal.TryParse(tbTotal5.Text, out dc_total5)) bl_flg = false;
            if (decimal.TryParse(tbTotal6.Text, out dc_total6)) bl_flg = false;

            if (bl_flg)
            {
                tbTotal.ICSetValue(string.Empty);
                tbTax.ICSetValue(string.Empty);
                return;
            }

            // With amounts 1000 and 255 and four blank rows the sum is 1255.
            decimal dt_sum = dc_total1 +
                             dc_total2 +
                             dc_total3 +
                             dc_total4 +
                             dc_total5 +
                             dc_total6;

            tbTotal.ICSetValue(dt_sum);


            //消費税計算
            Tax_serch();

            decimal dt_tax = 0;

            // Tax is computed only when s_szkbn is not "3", s_zgkkbn is "2" and s_shskbn is not
            // "3"; any other combination, including codes never loaded, leaves 0, which is still
            // written to the box. s_shskbn then picks the rounding: "0" floors, "1" rounds halves
            // away from zero, "2" ceils. With a sum of 1255 and a rate of 0.1, 125.5 becomes 125,
            // 126 and 126; any other code leaves 0.
            if (s_szkbn != "3" && s_zgkkbn == "2" && s_shskbn != "3")
            {
                if (s_shskbn == "0")
                {
                    dt_tax = Math.Floor(dt_sum * de_tax);
                }
                else if (s_shskbn == "1")
                {
                    // 四捨五入（12.5 は 13）
                    dt_tax = Math.Round(dt_sum * de_tax, 0, MidpointRounding.AwayFromZero);
                }
                else if (s_shskbn == "2")
                {
                    dt_tax = Math.Ceiling(dt_sum * de_tax);
                }
            }

            tbTax.ICSetValue(dt_tax);
        }




        /// <summary>
        /// 行1の商品コード変更
        /// </summary>
        /// <param name="sender">イベントの送信元</param>
        /// <param name="e">イベントの引数</param>
        private void tbItemNO1_ICValueChanged(object sender, EventArgs e)
        {
            //消費税チェック
            if (IsSyouhizei((ICTextBox)sender))
            {
                // An item code of "1" is refused: the box is emptied and focus is queued back to
                // it, and Shouri_serch below still runs for this event. Rows 2 to 6 repeat this
                // pattern with their own boxes.
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO1.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _icd[0].Focus();

                }));
            }

            //商品と得意先単価の検索
            Shouri_serch((ICTextBox)sender, 1);
        }

        //行2の商品コード変更
        private void tbItemNO2_ICValueChanged(object sender, EventArgs e)
        {
            //消費税チェック
            if (IsSyouhizei((ICTextBox)sender))
            {
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO2.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _icd[1].Focus();

                }));
            }

            Shouri_serch((ICTextBox)sender, 2);
        }

        //行3の商品コード変更
        private void tbItemNO3_ICValueChanged(object sender, EventArgs e)
        {
            if (IsSyouhizei((ICTextBox)sender))
            {
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO3.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _icd[2].Focus();

                }));
            }

            Shouri_serch((ICTextBox)sender, 3);
        }

        //行4の商品コード変更
        private void tbItemNO4_ICValueChanged(object sender, EventArgs e)
        {
            if (IsSyouhizei((ICTextBox)sender))
            {
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO4.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _icd[3].Focus();

                }));
            }

            Shouri_serch((ICTextBox)sender, 4);
        }

        //行5の商品コード変更
        private void tbItemNO5_ICValueChanged(object sender, EventArgs e)
        {
            if (IsSyouhizei((ICTextBox)sender))
            {
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO5.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _icd[4].Focus();

                }));
            }

            Shouri_serch((ICTextBox)sender, 5);
        }

        //行6の商品コード変更
        private void tbItemNO6_ICValueChanged(object sender, EventArgs e)
        {
            if (IsSyouhizei((ICTextBox)sender))
            {
                MessageBox.Show("売上入力で消費税は使用しません");
                tbItemNO6.ICSetValue(string.Empty);

                //エラー対策 validateError対策
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _icd[5].Focus();

                    }));
            }

            Shouri_serch((ICTextBox)sender, 6);
        }

        //amo1の計算
        private void tbAmout1_ICValueChanged(object sender, EventArgs e)
        {
            // A quantity change recomputes this row's amount from its price and quantity.
            Calc_Row(1);
        }

        //amo2の計算
        private void tbAmout2_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(2);
        }

        //amo3の計算
        private void tbAmout3_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(3);
        }

        //amo4の計算
        private void tbAmout4_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(4);
        }

        //amo5の計算
        private void tbAmout5_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(5);
        }

        //amo6の計算
        private void tbAmout6_ICValueChanged(object sender, EventArgs e)
        {
            Calc_Row(6);
        }

        //行内の金額計算
        private void Calc_Row(int ai_row)
        {
            // ai_row is 1-based; the amount is written only when both price and quantity parse.
            int li_row = ai_row - 1;

            decimal dc_Price;
            decimal dc_Amo;
            decimal dc_Tot = 0;

            if(decimal.TryParse(_price[li_row].Text, out dc_Price) && decimal.TryParse(_amo[li_row].Text, out dc_Amo))
            {
               // The product is rounded away from zero to a whole number: 3 × 33.4 = 100.2 becomes
               // 101 and -3 × 33.4 = -100.2 becomes -101. The Int64 cast below then only drops the
               // empty fraction.
               dc_Tot = dc_Price * dc_Amo;

                if(0 < dc_Tot)
                {
                    dc_Tot = Math.Ceiling(dc_Tot);
                }
                if (0 > dc_Tot)
                {
                    dc_Tot = Math.Floor(dc_Tot);
                }

               _total[li_row].ICSetValue((Int64)(dc_Tot));
            }
            else if (_price[li_row].Text.Equals("") || _amo[li_row].Text.Equals(""))
            {
                // When both boxes hold text but one does not parse, the old amount is left alone;
                // only an empty price or quantity clears it.
                _total[li_row].ICSetValue("");
            }
        }

        /// <summary>
        /// 行の列値を取得する(行がnullなら空文字)
        /// </summary>
        /// <param name="row">対象行</param>
        /// <param name="columnname">列名</param>
        private object RowColumnValue(DataRow row, string columnname)
        {
            // A null entry in the dialog result reads as an empty string, so Hanei copies nothing
            // from it; DBNull column values also become empty through ToString.
            if (row == null)
            {
                return string.Empty;
            }

            return row[columnname];
        }

        /// <summary>
        /// ビューワー起動（納品書）
        /// </summary>
        /// <param name="accKey">押下キー</param>
        private void NohinSyo(Key accKey)
        {
            // The report reads the saved rows by the slip number on screen, so this must run after
            // the save has committed and before Initialize clears the box; a slip with no live
            // rows shows the no-data message.
            DataTable rtdt = Src_Nouhin();

            if (rtdt.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return;
            }

            NohinsyoReport report = new NohinsyoReport();

            report.DataSource = rtdt;
            // The triggering key is recorded before report.Run and released after it, bracketing
            // the report build.
            StoreKeyStateFkeyDupeDown(accKey);
            report.Run(false);
            StoreKeyStateFkeyDupeUp();

            //ビューワー起動
            ICCommons.ShowReportViewer("納品書", report);
        }

        /// <summary>
        /// tabキー制御(処理なし)
        /// </summary>
        private void tab_unstop()
        {
        }

        /// <summary>
        /// tabキー制御(1行指定・処理なし)
        /// </summary>
        private void tab_unstop_row(int ai_row)
        {
        }

        /// <summary>
        /// 新規登録のモードか
        /// </summary>
        /// <returns></returns>
        private bool IsSinkiMode()
        {
            // The mode is derived only from the slip-number box. Ins_data fills that box before
            // inserting, and Sinki clears it again when the insert is refused.
            return string.IsNullOrEmpty(tbDenpyoNo.Text);
        }

        /// <summary>
        /// 変更登録のモードか
        /// </summary>
        /// <returns></returns>
        private bool IsHenkoMode()
        {
            return !IsSinkiMode();
        }

        /// <summary>
        /// 新規モードに戻す
        /// </summary>
        private void ToSinkiModo()
        {
            //全項目クリア
            ICCommons.ClearRecur(this.grMainContents);
            // The grid-wide clear comes before AllenableChg("1"), which clears the two content
            // regions again, sets the title and buttons and prefills the overall note.
            tbClientNO.Focus();

            AllenableChg("1");

            // The arrays are rebuilt on every reset with the same controls; the first call is what
            // makes them non-null, so nothing that indexes them works before Initialize.
            _icd = new ICTextBox[] { tbItemNO1, tbItemNO2, tbItemNO3, tbItemNO4, tbItemNO5, tbItemNO6 };
            _iname = new ICTextBox[] { tbItemname1, tbItemname2, tbItemname3, tbItemname4, tbItemname5, tbItemname6 };
            _amo = new ICTextBox[] { tbAmout1, tbAmout2, tbAmout3, tbAmout4, tbAmout5, tbAmout6 };
            _price = new ICTextBox[] { tbPrice1, tbPrice2, tbPrice3, tbPrice4, tbPrice5, tbPrice6 };
            _biko = new ICTextBox[] { tbBiko1, tbBiko2, tbBiko3, tbBiko4, tbBiko5, tbBiko6 };
            _total = new ICTextBox[] { tbTotal1, tbTotal2, tbTotal3, tbTotal4, tbTotal5, tbTotal6 };
            _ord = new ICTextBox[] { tbOrderNo1, tbOrderNo2, tbOrderNo3, tbOrderNo4, tbOrderNo5, tbOrderNo6 };

            // The default processing date is set after all the clears so they do not wipe it.
            tbNengappi.ICSetValue(ICContext.ShoriBi); 

        }

        /// <summary>
        /// 何も入力されていない行の数を取得する
        /// </summary>
        /// <returns></returns>
        private int LinCount()
        {
            // A row counts as empty when both item code and name are blank, the same test Hanei
            // uses to pick target rows, so the dialogs learn exactly how many rows a copy can
            // fill.
            int noCount = 0;

            if (tbItemNO1.Text.Equals(string.Empty) && tbItemname1.Text.Equals(string.Empty))
            {
                noCount += 1;
            }
            if (tbItemNO2.Text.Equals(string.Empty) && tbItemname2.Text.Equals(string.Empty))
            {
                noCount += 1;
            }
            if (tbItemNO3.Text.Equals(string.Empty) && tbItemname3.Text.Equals(string.Empty))
            {
                noCount += 1;
            }
            if (tbItemNO4.Text.Equals(string.Empty) && tbItemname4.Text.Equals(string.Empty))
            {
                noCount += 1;
            }
            if (tbItemNO5.Text.Equals(string.Empty) && tbItemname5.Text.Equals(string.Empty))
            {
                noCount += 1;
            }
            if (tbItemNO6.Text.Equals(string.Empty) && tbItemname6.Text.Equals(string.Empty))
            {
                noCount += 1;
            }

            return noCount;
        }

        /// <summary>
        /// 受注番号の重複チェック 同伝票内の受注番号の重複のみ
        /// </summary>
        private bool CheckOrderNo()
        {

            int err = 0;

            // Every pair of rows is compared once: j runs 0 to 4 and k keeps j+k at most 5, giving
            // 15 pairs. Blank order numbers are skipped, so rows 2 and 5 with the same order
            // number return true and block the save, while six blank rows return false.
            string[] order = { tbOrderNo1.Text, tbOrderNo2.Text, tbOrderNo3.Text, tbOrderNo4.Text, tbOrderNo5.Text, tbOrderNo6.Text };

            for (int j = 0; j <= 4; j++)
            {
                for (int k = 1; j+k <= 5; k++)
                {
                    if (order[j] == order[j + k] && order[j] != "")
                    {
                        err = err + 1;
                    }
                
                }
             
            }
            if (err > 0) return true;
            return false;
        }

        /// <summary>
        /// 対象コードが消費税チェック
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        private bool IsSyouhizei(ICTextBox tb)
        {
            // Only the exact code "1" returned by GetItemCD matches; the six item-code handlers
            // empty the box when it does.
            string icd = ICCommonQuery.GetItemCD(tb);

            if (icd == "1") return true;
            return false;
        }
    }

}
