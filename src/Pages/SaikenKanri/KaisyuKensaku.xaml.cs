/*
 * Runs a WPF popup that lists one billing customer's bundled invoices from b_Bundle with their
 * collection status, lets the user flip an invoice's collected flag, and hands the chosen grid row
 * back to the caller. A search runs max_serch, dates_serch and zan_serch in that order. Those
 * calls fill the shared fields with the latest bundle dates, the customer's cut-off and collection
 * days, the site offset and the unbilled balance. btnKensaku_Click then works out the next cut-off
 * date and collection date from those fields. list_search reloads the cut-off table through
 * simekai_serch and builds one SQL query whose rows are bound to the grid. When the balance is
 * non-zero, the query also appends provisional rows made from sales and receipts that are not yet
 * bundled, grouped by their computed cut-off date.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using Smart.NorlaRo;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// KaisyuKensaku.xaml の相互作用ロジック
    /// </summary>
    public partial class KaisyuKensaku : ICPopupWindow
    {
        /// <summary>
        /// Filled by simekai_serch, sorted by the query's ascending cut-off order. Slot i pairs
        /// with s_kk[i], and an unset database slot arrives as "00".
        /// </summary>
        string[] s_ks;          // 締日
        /// <summary>
        /// Collection days taken from the same rows as s_ks, so index i here belongs to the cut-off
        /// at s_ks[i].
        /// </summary>
        string[] s_kk;          // 回収日
        /// <summary>
        /// Holds the ind column (1, 2 or 3), which tells which of the client's three slots each
        /// sorted row came from.
        /// </summary>
        string[] s_km;          // 閾値
        /// <summary>
        /// Set only by SaveRowAndClose. ShowDialog and the Row property both return it, and it
        /// stays null when nothing was chosen.
        /// </summary>
        DataRow _selected;      // 選択された行

        //画面処理に必要な変数
        DateTime dt_maxp;
        /// <summary>
        /// dt_maxp and dt_maxc start as the latest pdate and collectdate from max_serch.
        /// btnKensaku_Click then overwrites them with the derived next cut-off date and collection
        /// date.
        /// </summary>
        DateTime dt_maxc;
        /// <summary>
        /// Raw cut-off days from dates_serch; empty text means the column was NULL. A value of "30"
        /// is replaced by the real last day of dt_maxp's month before any date is built.
        /// </summary>
        string s_sime1;
        string s_sime2;
        string s_sime3;
        /// <summary>
        /// Raw collection days from dates_serch. A value of "30" is likewise turned into the last
        /// day of dt_maxc's month.
        /// </summary>
        string s_kai1;
        string s_kai2;
        string s_kai3;
        int i_site;
        /// <summary>
        /// Balance text from zan_serch. It is null until a row has been read, and list_search skips
        /// the provisional union when it is null, empty or exactly "0.0000".
        /// </summary>
        string s_zan;

        //検索SQL
        public DataTable list_search()
        {
            // Receives every row of the built query; the caller binds it to
            // selectgrid.DataContext.
            DataTable dt_grid = new DataTable();

            // ■ここから変数宣言
            string s_all = string.Empty;

            // Must run before the lines below, because it reallocates s_ks and s_kk, which feed
            // s_sime4, s_kai4 and the @sime/@kai parameters.
            simekai_serch();


            // @sime4 is the day used when a date falls after every cut-off and rolls into the next
            // month. It takes the first entry that is not "0" or "00", starting from the smallest
            // cut-off day.
            string s_sime4 = s_ks[0];
            // Example: with s_ks = {"00","15","20"}, the "00" slot sorts first and is skipped, so
            // s_sime4 becomes "15". If all three slots are zero, s_sime4 keeps the zero text from
            // slot 3.
            if (s_sime4 == "0" || s_sime4 == "00") { s_sime4 = s_ks[1]; };
            if (s_sime4 == "0" || s_sime4 == "00") { s_sime4 = s_ks[2]; };

            // Applies the same skip-the-zero rule to collection days, but checks s_kk on its own,
            // so it picks the first non-zero collection entry.
            string s_kai4 = s_kk[0];
            if (s_kai4 == "0" || s_kai4 == "00") { s_kai4 = s_kk[1]; };
            if (s_kai4 == "0" || s_kai4 == "00") { s_kai4 = s_kk[2]; };


            // ■回収済のみ/すべて
            if (rbAll.IsChecked == true)
            {
                // "1" adds no status filter. "0" (the 未回収 option) later adds collectzumif = 0, so
                // only uncollected bundles are listed.
                s_all = "1";                            // すべて
            }
            else
            {
                s_all = "0";                            // 未回収
            }


            #region SQL文字列

            // The builder collects the query text now; parameters are attached after the text is
            // complete.
            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            sql.Append(" SELECT");
            // The row number follows ascending collectdate, pdate and serial, while the final
            // ORDER BY lists the newest collectdate first. So the top row of the grid carries the
            // highest number, not 1.
            sql.Append(" row_number() OVER (ORDER BY b.collectdate, b.pdate, b.claimserial) as bango");            // No
            // Style 111 turns a date into yyyy/mm/dd text, so the grid shows strings and later
            // text comparisons keep chronological order.
            sql.Append(" ,CONVERT(VARCHAR, b.pdate,111) as seikyu");                                                // 請求日
            sql.Append(" ,CONVERT(VARCHAR, b.collectdate,111) as kaisyu");                                          // 回収日
            // Money style 1 adds thousands separators and two decimals, and the REPLACE strips a
            // trailing ".00". Example: 1234567 becomes "1,234,567", but 12.50 stays "12.50".
            sql.Append(" , REPLACE(CONVERT(varchar,CONVERT(money,b.unetprofit),1),'.00','') as uriage");            // 売上
            sql.Append(" ,REPLACE(CONVERT(varchar,CONVERT(money,b.tax),1),'.00','') as tax");                       // 消費税
            sql.Append(" ,REPLACE(CONVERT(varchar,CONVERT(money,b.unetprofit + tax),1),'.00','') as total");        // 合計
            sql.Append(" ,b.colleced as nyukin");                                                                   // 入金額
            // The balance treats a NULL collected amount as 0; the nyukin column above still shows
            // the raw value, NULL included.
            sql.Append(" ,REPLACE(CONVERT(varchar,CONVERT(money,b.unetprofit + b.tax -  ISNULL(b.colleced,0)),1),'.00','') as zandaka");  // 残高            
            // selectgrid_SelectedCellsChanged compares this '済' text to decide which flag button
            // to enable.
            sql.Append(" , CASE b.collectzumif WHEN 1 THEN '済' ELSE ' ' END as sumi");                             // 済
            // serial and claimCD are the key mod_kaisyu uses in its UPDATE. Provisional union rows
            // carry a null serial, so their flag buttons stay disabled.
            sql.Append(" ,b.claimserial as serial");                                                                // 経理シリアル
            sql.Append(" ,b.claimclientCD as claimCD");                                                             // 顧客コード
            // Duplicates of seikyu and kaisyu under names the closing ORDER BY can resolve when
            // the UNION part is present.
            sql.Append(" ,CONVERT(VARCHAR, b.collectdate,111) as collectdate ");                                    // 回収日
            sql.Append(" ,CONVERT(VARCHAR, b.pdate,111) as pdate ");                                                // 経理締日
            // When colleced is 0 the column is NULL. Otherwise it shows the joined latest receipt
            // date, which is itself NULL when no receipt matches.
            sql.Append(" ,CASE b.colleced WHEN 0 THEN NULL ELSE CONVERT(VARCHAR, r.rdate,111)  END as rdate ");    // 回収締日

            sql.Append(" From b_Bundle b");
            // The derived table gives the latest receipt date of non-deleted receipts per customer
            // and serial. The left join keeps bundles that have no receipt at all.
            sql.Append(" LEFT OUTER JOIN (SELECT CONVERT(VARCHAR,  MAX(receiptdate) ,111) as rdate,claimCD , claimserial from t_receipt Where claimCD = @scd AND ddate IS NULL group by claimCD , claimserial) r ON b.claimserial = r.claimserial and b.claimclientCD = r.claimCD");

            // Rows whose ddate is set are left out, both here and in the joined receipts.
            sql.Append(" WHERE b.claimclientCD = @scd AND b.ddate IS NULL ");                                       // 顧客コード

            // Despite the 回収済のみ label, this branch keeps only rows whose collected flag is 0.
            if (s_all == "0")                                                                                       // 回収済のみ
            {
                sql.Append(" AND b.collectzumif = 0");
            }


            // 回収日正規検索
            if (!string.IsNullOrEmpty(dpKaisyuDate_f.Text))                                                         // 日付範囲From
            {
                // Each bound is added only when its picker has text. The text is sent as a string
                // parameter and the server compares it with collectdate.
                sql.Append(" AND b.collectdate >= @kaisyu_f");
            }

            if (!string.IsNullOrEmpty(dpKaisyuDate_t.Text))                                                         // 日付範囲To
            {
                sql.Append(" AND b.collectdate <= @kaisyu_t");
            }

            // Adds provisional rows for sales and receipts dated after the customer's latest
            // bundle pdate, only when zan_serch found a non-zero balance.
            if (s_zan != "0.0000" && !string.IsNullOrEmpty(s_zan))
            {

                // 回収締日検索結合
                sql.Append(" UNION( SELECT null as bango,sime as seikyu,max(kaisyu)  as kaisyu,REPLACE(CONVERT(varchar,CONVERT(money,ISNULL(sum(sale),0)),1),'.00','') as uriage,'0' as tax,REPLACE(CONVERT(varchar,CONVERT(money,ISNULL(sum(sale),0)),1),'.00','') as total,ISNULL(sum(nyukin),0) as nyukin,REPLACE(CONVERT(varchar,CONVERT(money,ISNULL(sum(sale),0) - ISNULL(sum(nyukin),0)),1),'.00','') as zandaka,null as sumi , null as serial, max(claimCD) as claimCD, max(kaisyu) as collectdate, sime as pdate ,max(rdate) as rdate ");

                sql.Append(" FROM  ( ");

                // First branch: the sum of t_sale.total per sale day, with nyukin set to 0.
                sql.Append("  (SELECT    0 as nyukin,     ISNULL(SUM(ISNULL(r.total, 0)),     0) as sale,     MAX(m.claimclientCD) as claimCD,     CONVERT(VARCHAR, saledate, 111) as idate, ");

                // Takes the last two characters of the yyyy/mm/dd text (the day) and compares them
                // as text with @sime1, @sime2 and @sime3 in order; the first cut-off on or after
                // the day wins. Example: day "18" with cut-offs "10", "20", "30" gives yyyy/mm/20.
                // A cut-off of '30' becomes the month's real last day (first of month, plus one
                // month, minus one day).
                sql.Append("    CASE WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime1 THEN  CASE WHEN @sime1 = '30' THEN CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111) ELSE SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + @sime1 END ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime2 THEN  CASE WHEN @sime2 = '30' THEN CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111) ELSE SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + @sime2 END ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime3 THEN  CASE WHEN @sime3 = '30' THEN CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111) ELSE SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + @sime3 END ");
                // A day beyond all three cut-offs rolls into the next month with @sime4. For '30',
                // adding two months to the first of the month and subtracting a day gives the last
                // day of the next month.
                sql.Append("    ELSE CASE WHEN @sime4 = '30' THEN CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,2,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111) ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,1,saledate), 111),1,8) + @sime4 END END as sime    , ");

                // The collection date uses the same branch choice, but shifts the month by @site
                // and takes the day from @kai1, @kai2 or @kai3. Example: site 1, sale day matched
                // to slot 2, @kai2 "10" gives the 10th of the next month.
                sql.Append("    CASE WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime1 THEN CASE WHEN @kai1 = '30' THEN  CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,@site + 1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111)  ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,saledate), 111),1,8) + @kai1 END ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime2 THEN CASE WHEN @kai2 = '30' THEN  CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,@site + 1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111)  ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,saledate), 111),1,8) + @kai2 END ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, saledate, 111),len(CONVERT(VARCHAR, saledate, 111)) -1,2) <= @sime3 THEN CASE WHEN @kai3 = '30' THEN  CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,@site + 1,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111)  ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,saledate), 111),1,8) + @kai3 END ");
                // The rolled-over case shifts by @site + 1 months, or @site + 2 to the first of
                // the month minus a day for '30', because its cut-off already lies in the next
                // month.
                sql.Append("    ELSE CASE WHEN @kai4 = '30' THEN  CONVERT(VARCHAR,DATEADD(day,-1,DATEADD(month,@site + 2,CONVERT(DATE,SUBSTRING( CONVERT(VARCHAR, saledate, 111),1,8) + '01') )),111)  ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site + 1,saledate), 111),1,8) + @kai4 END END as kaisyu    , null as rdate ");

                sql.Append("  FROM    t_sale r ");

                sql.Append("  LEFT JOIN    m_client m on r.clientCD = m.clientCD ");

                // The join through m_client collects sales from every client whose claimclientCD
                // is @scd. Only sales after the latest bundle pdate are counted, which excludes
                // days already bundled.
                sql.Append("  WHERE    r.saledate >    (    SELECT      MAX(pdate)    FROM      b_bundle    WHERE      claimclientCD = @scd    )  AND    m.claimclientCD = @scd  AND    r.ddate IS NULL ");

                // Grouping by saledate yields one summed row per sale day before the outer
                // grouping by cut-off.
                sql.Append("  GROUP BY    saledate) ");


                // UNION ALL keeps a receipt row even when it matches a sales row exactly.
                sql.Append("  UNION    ALL ");


                // Second branch: the sum of t_receipt.price per receipt day into nyukin, with sale
                // set to 0.
                sql.Append("  (SELECT    ISNULL(SUM(ISNULL(r.price, 0)),     0) as nyukin,     0 as sale,     MAX(claimCD) as claimCD,     CONVERT(VARCHAR, receiptdate, 111) as idate, ");

                // This branch appends the parameter's day text directly and has no '30' month-end
                // case, unlike the sales branch.
                sql.Append("    CASE WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime1 THEN SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),1,8) + @sime1 ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime2 THEN SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),1,8) + @sime2 ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime3 THEN SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),1,8) + @sime3 ");
                sql.Append("    ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,1,receiptdate), 111),1,8) + @sime4 END as sime    , ");

                sql.Append("    CASE WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime1 THEN SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,receiptdate), 111),1,8) + @kai1 ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime2 THEN SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,receiptdate), 111),1,8) + @kai2 ");
                sql.Append("         WHEN   SUBSTRING( CONVERT(VARCHAR, receiptdate, 111),len(CONVERT(VARCHAR, receiptdate, 111)) -1,2) <= @sime3 THEN SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site,receiptdate), 111),1,8) + @kai3 ");
                // Keeps the latest receipt date so the outer max(rdate) can show it.
                sql.Append("    ELSE SUBSTRING( CONVERT(VARCHAR, DATEADD(month,@site + 1,receiptdate), 111),1,8) +  @kai4 END as kaisyu    ,CONVERT(VARCHAR,  MAX(receiptdate) ,111) as rdate ");

                sql.Append("  FROM    t_receipt r  WHERE    r.receiptdate >    (    SELECT      MAX(pdate)    FROM      b_bundle    WHERE      claimclientCD = @scd    ) ");

                // Only receipts with no claimserial count here, i.e. receipts not yet tied to a
                // bundle.
                sql.Append("  AND    r.claimCD = @scd  AND    r.ddate IS NULL  AND    r.claimserial IS NULL ");

                // WHERE 1=1 lets every following condition start with AND.
                sql.Append("  GROUP BY    receiptdate)    ) tbl WHERE 1=1 ");

                //抽出条件
                sql.Append(" AND tbl.kaisyu >= @kaisyu_f");
                // The To bound on the computed collection date is added only when its picker has
                // text.
                if (!string.IsNullOrEmpty(dpKaisyuDate_t.Text))
                {
                    sql.Append(" AND tbl.kaisyu <= @kaisyu_t");
                }

                // Groups the provisional rows by cut-off date and closes the parenthesis opened by
                // UNION(.
                sql.Append(" Group by sime)");

            }

            // 回収日順(降順)
            sql.Append(" order by collectdate desc, pdate, b.claimserial ; ");

            #endregion


            cmd.AppendQuery(sql.ToString());
            // GetClientCD reads the customer code from tb_scd; every @scd in the text receives
            // this one value.
            cmd.AddParameter("@scd", ICCommonQuery.GetClientCD(tb_scd));
            cmd.AddParameter("@sime1", s_ks[0]);
            cmd.AddParameter("@sime2", s_ks[1]);
            cmd.AddParameter("@sime3", s_ks[2]);
            // s_sime4 and s_kai4 come from the skip-the-zero rule at the top of this method, not
            // straight from the arrays.
            cmd.AddParameter("@sime4", s_sime4);
            cmd.AddParameter("@kai1", s_kk[0]);
            cmd.AddParameter("@kai2", s_kk[1]);
            cmd.AddParameter("@kai3", s_kk[2]);
            cmd.AddParameter("@kai4", s_kai4);
            // Passed as an int because the SQL adds it to months in DATEADD.
            cmd.AddParameter("@site", i_site);
            // A null Text is replaced by an empty string so the parameter always has a value.
            cmd.AddParameter("@kaisyu_f", dpKaisyuDate_f.Text ?? string.Empty);
            cmd.AddParameter("@kaisyu_t", dpKaisyuDate_t.Text ?? string.Empty);

            // Each query opens its own connection; the finally block closes it and using disposes
            // it, even when the load throws.
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // Load consumes the whole reader. Column names come from the select aliases,
                    // which the grid and the other handlers address by name.
                    dt_grid.Load(cmd.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }

            return dt_grid;
        }
        // 対象請求の最大締日検索
        public void max_serch()
        {
            // An empty code only clears the name box; the query below still runs.
            if (string.IsNullOrEmpty(tb_scd.Text))
            {
                tb_seinm.Text = string.Empty;
            }

            #region SQL文

            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            sql.Append("SELECT");
            // Reads the latest invoice date and latest collection date over all of this customer's
            // bundles.
            sql.Append(" max(pdate) as maxp ");
            sql.Append(" ,max(collectdate) as maxc ");
            sql.Append(" From b_Bundle");
            sql.Append(" Where claimclientCD = @scd");

            string s_scd = ICCommonQuery.GetClientCD(tb_scd); // 顧客コード

            #endregion

            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@scd", s_scd);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    var sdr = cmd.ExecuteReader(con);

                    // An aggregate without GROUP BY returns one row even with no match. With no
                    // bundles, both values are NULL, ToString gives empty text, and TryParse sets
                    // DateTime.MinValue.
                    if (!sdr.HasRows)
                    {
                        // Falls back to the processing date so later date arithmetic has a
                        // starting point.
                        dt_maxp = ICContext.ShoriBi;
                        dt_maxc = ICContext.ShoriBi;
                        return;
                    }
                    sdr.Read();

                    DateTime.TryParse(sdr[0].ToString(), out dt_maxp);    // 締め日
                    DateTime.TryParse(sdr[1].ToString(), out dt_maxc);    // 回収予定日
                }
                finally
                {
                    con.Close();
                }
            }
        }
        // 締日回収日取得
        public void dates_serch() 
        {
            #region SQL文

            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            sql.Append("SELECT");
            sql.Append(" cutoffdate1 ");
            sql.Append(" ,cutoffdate2 ");
            sql.Append(" ,cutoffdate3 ");
            sql.Append(" ,collectdate1 ");
            sql.Append(" ,collectdate2 ");
            sql.Append(" ,collectdate3 ");
            sql.Append(" ,collectsightdiv ");
            sql.Append(" From m_client");
            // Looks up m_client by clientCD, using the billing code taken from tb_scd.
            sql.Append(" Where clientCD = @scd");

            string s_scd = ICCommonQuery.GetClientCD(tb_scd); // 顧客コード

            #endregion

            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@scd", s_scd);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    var sdr = cmd.ExecuteReader(con);

                    // With no client row, the return leaves the fields holding whatever an earlier
                    // search put there.
                    if (!sdr.HasRows)
                    {
                        return;
                    }
                    sdr.Read();

                    // A NULL column turns into empty text, which btnKensaku_Click reads as an
                    // unset slot.
                    s_sime1 = sdr[0].ToString();                    // 締日１
                    s_sime2 = sdr[1].ToString();                    // 締日２
                    s_sime3 = sdr[2].ToString();                    // 締日３
                    s_kai1 = sdr[3].ToString();                     // 回収日１
                    s_kai2 = sdr[4].ToString();                     // 回収日２
                    s_kai3 = sdr[5].ToString();                     // 回収日３
                    // A NULL or non-numeric site leaves i_site at 0.
                    int.TryParse(sdr[6].ToString(), out i_site);    // 回収SITE
                }
                finally
                {
                    con.Close();
                }
            }

        }
        // 残高取得
        public void zan_serch()
        {
            #region SQL文

            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            // The balance is sales minus receipts dated after the latest bundle pdate. Each side
            // is a one-row aggregate with NULLs counted as 0. With no bundle, MAX(pdate) is NULL,
            // the date comparisons are never true, and both sums are 0.
            sql.Append("SELECT ISNULL(SG.sale, 0) - ISNULL(RG.nyukin, 0) as zandaka FROM "
                + "( SELECT ISNULL(SUM(ISNULL(r.total, 0)), 0) as sale, "
                + "MAX(m.claimclientCD) as claimclientCD "
                + "FROM t_sale r "
                + "LEFT JOIN m_client m on r.clientCD = m.clientCD "
                + "WHERE r.saledate > ( SELECT MAX(pdate) FROM b_bundle WHERE claimclientCD = @scd ) "
                + "AND m.claimclientCD = @scd "
                + ") SG "
                + "LEFT JOIN "
                + "( SELECT ISNULL(SUM(ISNULL(r.price, 0)), 0) as nyukin, "
                + "MAX(claimCD) as claimCD "
                + "FROM t_receipt r "
                + "WHERE r.receiptdate > ( SELECT MAX(pdate) FROM b_bundle WHERE claimclientCD = @scd ) "
                + "AND r.claimCD = @scd "
                + ") RG "
                + "ON SG.claimclientCD = RG.claimCD");

            string s_scd = ICCommonQuery.GetClientCD(tb_scd); // 顧客コード

            #endregion

            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@scd", s_scd);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    var sdr = cmd.ExecuteReader(con);

                    // Without a row, s_zan keeps its earlier value, which is null on the first
                    // search.
                    if (!sdr.HasRows)
                    {
                        return;
                    }
                    sdr.Read();

                    // Stored as text; list_search compares it with "0.0000" to decide whether the
                    // provisional rows are added.
                    s_zan = sdr[0].ToString();                       // 残高
                }
                finally
                {
                    con.Close();
                }
            }
        }

        // 締日・回収日一覧取得
        public void simekai_serch()
        {
            #region SQL文

            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            // 締日と回収日
            sql.Append(" select isnull(cutoffdate1,'00') as cutoffdate,isnull(collectdate1,'00') as collectdate ,1 as ind ");              // 締日１と回収日１
            sql.Append(" from m_client ");
            sql.Append(" where clientCD = @scd ");
            sql.Append(" union all ");
            sql.Append(" select isnull(cutoffdate2,'00') as cutoffdate,isnull(collectdate2,'00') as collectdate ,2 as ind ");              // 締日２と回収日２
            sql.Append(" from m_client ");
            sql.Append(" where clientCD = @scd ");
            sql.Append(" union all ");
            sql.Append(" select isnull(cutoffdate3,'00') as cutoffdate,isnull(collectdate3,'00') as collectdate ,3 as ind ");              // 締日３と回収日３
            sql.Append(" from m_client ");
            sql.Append(" where clientCD = @scd ");
            // Sorting puts the smallest cut-off first, so '00' placeholders land at the front,
            // where list_search skips them.
            sql.Append(" order by cutoffdate asc ");

            string s_scd = ICCommonQuery.GetClientCD(tb_scd); // 顧客コード

            #endregion

            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@scd", s_scd);

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // The arrays are reset before the query, so an unknown client leaves all three
                    // slots "0".
                    s_ks = new string[3] { "0", "0", "0" };        //締日
                    s_kk = new string[3] { "0", "0", "0" };        //回収日
                    s_km = new string[3] { "0", "0", "0" };        //閾値

                    var sdr = cmd.ExecuteReader(con);

                    if (!sdr.HasRows)
                    {
                        return;
                    }

                    // One client row yields exactly three rows, which this loop reads in sorted
                    // order; the return value of Read is not checked.
                    for (int i = 0; i < 3; ++i)
                    {
                        sdr.Read();

                        s_ks[i] = sdr[0].ToString();            // 締日
                        s_kk[i] = sdr[1].ToString();            // 回収日
                        // Keeps the ind slot number beside the sorted day values.
                        s_km[i] = sdr[2].ToString();            // 回収日を月を跨いで設定ためのindex
                    }
                }
                finally
                {
                    con.Close();
                }
            }
        }

        // 回収完了
        private void mod_kaisyu()
        {
            // Acts on the row currently selected in the grid and does nothing when none is
            // selected.
            DataRow selected = ICCommons.GetSelectedDataRow(selectgrid);

            if (selected == null)
            {
                return;
            }

            string s_ser;                           // シリアル
            string s_cd;                            // 顧客コード

            s_ser = ICCommons.ObjectToString(selected["serial"]);      // シリアル
            s_cd = ICCommons.ObjectToString(selected["claimCD"]);      // 顧客コード

            #region SQL

            var cmd = ICSqlClient.CreateBuilder();

            // SQL文字列
            var sql = new StringBuilder();

            sql.Append(" UPDATE b_Bundle ");
            // udate receives the server time of the change.
            sql.Append(" SET udate = GETDATE()");
            // Flips the flag: '0' becomes '1' and anything else becomes '0'. Both the ON and the
            // OFF button call this same method.
            sql.Append(" , collectzumif = CASE collectzumif WHEN '0' THEN '1' ELSE '0' END ");
            sql.Append(" WHERE claimserial = @serial");
            sql.Append(" AND claimclientCD = @cd;");

            #endregion


            cmd.AppendQuery(sql.ToString());
            cmd.AddParameter("@serial", s_ser);        // シリアル
            cmd.AddParameter("@cd", s_cd);          // 顧客コード

            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // The update runs in a transaction and is committed only when at least one row
                    // matched the serial and customer code.
                    using (var tran = con.BeginTransaction())
                    {
                        try
                        {
                            int count = cmd.ExecuteNonQuery(tran);
                            if (0 < count)
                            {
                                tran.Commit();
                            }
                            else
                            {
                                // When no row matched, the transaction is rolled back and the
                                // update error message is shown.
                                tran.Rollback();
                                ICCommons.ShowUpdateErrorMessageBox();
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception rolls the transaction back before it is rethrown to
                            // the caller.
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
        }
        public KaisyuKensaku()
        {
            InitializeComponent();

            // Matches the main window's size and scale. Application.Current.MainWindow must be a
            // MainWindow, or the cast gives null and the access throws.
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            this.WinSize.ScaleX = (Application.Current.MainWindow as MainWindow).WinSize.ScaleX;
            this.WinSize.ScaleY = (Application.Current.MainWindow as MainWindow).WinSize.ScaleY;
        }
        /// <summary>
        /// 回収検索画面を表示します。
        /// </summary>
        /// <param name="seikyuNo">請求先コード</param>
        /// <returns>選択された場合はDataRow、キャンセル操作は未選択時はnull</returns>
        public static DataRow ShowDialog(string seikyuNo)
        {
            // SaveRowAndClose closes without setting DialogResult, so ShowDialog returns false and
            // _selected is returned. Cancel sets false without selecting, which returns null.
            var f = new KaisyuKensaku();

            f.tb_scd.ICSetValue(seikyuNo);
            // Each dialog opens in uncollected-only mode.
            f.rbMikaisyu.IsChecked = true;
            var result = f.ShowDialog();
            if (result ?? false)
            {
                return null;
            }

            return f._selected;
        }


        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.tb_scd.Focus();

            // 処理ボタン
            this.btnFlagON.IsEnabled = false;
            // Both flag buttons stay disabled until a grid selection enables one of them.
            this.btnFlagOFF.IsEnabled = false;
        }

        public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab from the cancel button wraps focus back to rbAll. Every other key returns
                // unhandled.
                case Key.Tab:
                    if (this.btnModoru.IsFocused)
                    {
                        this.rbAll.Focus();
                        e.Handled = true;
                    }
                    break;
                default:
                    return;
            }

        }

        #region プロパティ

        /// <summary>
        /// 入力を完了したデータを含むDataRowを返します。
        /// 戻り値がDataRowオブジェクトであり内容にnullが含まれる場合があるためキャストしてください。
        /// </summary>
        public DataRow Row
        {
            get { return _selected; }
        }

        #endregion

        #region 各イベント

        // 請求先の変更で請求先名を表示
        private void tb_scd_ICValueChanged(object sender, EventArgs e)
        {
            // Fills tb_seinm from the code. btnKensaku_Click treats an empty name as an unresolved
            // code.
            ICCommonQuery.SetClientRNameOnly(this.tb_scd, this.tb_seinm);
        }

        // テキストボックス全選択
        private void tb_kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole text when the box gains focus, so typing replaces it.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        // テキストボックス全選択
        private void tb_kingaku_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }


        // 選択
        private void btnHanei_Click(object sender, RoutedEventArgs e)
        {
            SaveRowAndClose();
        }
        private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SaveRowAndClose();
        }

        private void selectgrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Runs on every selection change and sets the two flag buttons to match the row.
            DataRow selected = ICCommons.GetSelectedDataRow(selectgrid);

            if (selected == null)
            {
                return;
            }

            string serial;                          // シリアル
            serial = ICCommons.ObjectToString(selected["serial"]);      // シリアル

            // Rows without a serial are the provisional sums, which have no bundle to update, so
            // both buttons are disabled.
            if (!string.IsNullOrEmpty(serial)  )
            {
                // An already collected row ('済') can only be switched off, and an open row can
                // only be switched on.
                if (ICCommons.ObjectToString(selected["sumi"]).Equals("済"))
                {
                    this.btnFlagON.IsEnabled = false;
                    this.btnFlagOFF.IsEnabled = true;
                }
                else
                {
                    this.btnFlagON.IsEnabled = true;
                    this.btnFlagOFF.IsEnabled = false;
                }
                
            }
            else
            {
                this.btnFlagON.IsEnabled = false;
                this.btnFlagOFF.IsEnabled = false;
            }
        }

        private void selectgrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the pressed key in SystemKey rather than Key, so
            // Alt+V is detected here as a shortcut for choosing the row.
            if (selectgrid.SelectedItem != null)
            {
                // Altキーが押された
                var key = e.SystemKey;
                // 現在押されているModifierKeyを取得
                var modifier = Keyboard.Modifiers;

                if ((modifier & ModifierKeys.Alt) != 0)
                {
                    if (key == Key.V)
                    {
                        SaveRowAndClose();
                    }
                }
            }
        }

        // 取消
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog without touching _selected.
            this.DialogResult = false;
        }

        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {

            //カーソルを砂時計にする
            this.Cursor = Cursors.Wait;

            try
            {
                btnKensaku.Focus();

                // Stops when any validator inside gdContrntsRegion fails.
                if (ICValidatorBase.Validate(gdContrntsRegion) == false)
                {
                    return;
                }

                // An empty name means the entered code did not resolve to a customer.
                if (string.IsNullOrEmpty(tb_seinm.Text))
                {
                    tb_scd.Focus();
                    ICCommons.ShowIncorrectMessageBox("請求先");
                    return;
                }

                //処理ボタンの使用可否
                btnFlagON.IsEnabled = false;
                // The three lookups below must run in this order, because the date logic that
                // follows reads dt_maxp, the s_sime/s_kai strings and i_site from them.
                btnFlagOFF.IsEnabled = false;

                //最大締日取得
                max_serch();

                //当該顧客の締日と回収日を取得
                dates_serch();

                //残高にて処理分岐
                zan_serch();

                //末日==30へ変換
                if (s_sime1 == "30")
                {
                    // Example: in a 28-day month, "30" becomes "28", so the date text built below
                    // is valid.
                    s_sime1 = CalGetsumatsu(dt_maxp).Day.ToString();
                }
                if (s_sime2 == "30")
                {
                    s_sime2 = CalGetsumatsu(dt_maxp).Day.ToString();
                }
                if (s_sime3 == "30")
                {
                    s_sime3 = CalGetsumatsu(dt_maxp).Day.ToString();
                }

                DateTime g_dt_my, g_dt_my2, g_dt_my3;
                bool fg_sime2, fg_sime3;
                int i_simeBi1, i_simeBi2, i_simeBi3;

                // g_dt_my is cut-off slot 1 inside dt_maxp's month. CalDateTime then clamps a day
                // past the month end to the month's last day.
                DateTime.TryParse(dt_maxp.ToString("yyyy/MM/") + s_sime1, out g_dt_my);
                // Placeholder dates keep the comparisons and AddMonths below valid when slot 2 or
                // 3 is unset.
                DateTime.TryParse("1900/01/01", out g_dt_my2);                                       //エラー回避
                DateTime.TryParse("1900/01/01", out g_dt_my3);                                       //エラー回避
                int.TryParse(s_sime1, out i_simeBi1);
                // A day of 0 would make CalDateTime build an invalid date and throw, so slot 1
                // falls back to 1.
                if (i_simeBi1 == 0) { i_simeBi1 = 1; }                                               //エラー回避
                g_dt_my = CalDateTime(g_dt_my, i_simeBi1);
                // The same fallback of 1 for slots 2 and 3 while they are unset.
                i_simeBi2 = 1;                                                                       //エラー回避
                i_simeBi3 = 1;                                                                       //エラー回避

                // Empty text means the slot was NULL in m_client, and the flag keeps it out of the
                // choice below.
                if (string.IsNullOrEmpty(s_sime2))
                {
                    fg_sime2 = false;
                }
                else
                {
                    DateTime.TryParse(dt_maxp.Year.ToString() + "/" + dt_maxp.Month.ToString() + "/" + s_sime2, out g_dt_my2);
                    int.TryParse(s_sime2, out i_simeBi2);
                    g_dt_my2 = CalDateTime(g_dt_my2, i_simeBi2);
                    fg_sime2 = true;
                }

                if (string.IsNullOrEmpty(s_sime3))
                {
                    fg_sime3 = false;
                }
                else
                {

                    DateTime.TryParse(dt_maxp.Year.ToString() + "/" + dt_maxp.Month.ToString() + "/" + s_sime3, out g_dt_my3);
                    int.TryParse(s_sime3, out i_simeBi3);
                    g_dt_my3 = CalDateTime(g_dt_my3, i_simeBi3);
                    fg_sime3 = true;

                }

                //次の締日にセット
                DateTime n_dt_my = CalDateTime(g_dt_my.AddMonths(1), i_simeBi1);
                DateTime n_dt_my2 = CalDateTime(g_dt_my2.AddMonths(1), i_simeBi2);
                DateTime n_dt_my3 = CalDateTime(g_dt_my3.AddMonths(1), i_simeBi3);


                // With only slot 1 set, the next cut-off is always slot 1 of the following month.
                if ((fg_sime2 == false) && (fg_sime3 == false))
                {
                    dt_maxp = n_dt_my;
                }
                else if ((fg_sime2 == true) && (fg_sime3 == false))
                {
                    // Example: cut-offs 10 and 25 with the last bundle on the 10th give the 25th
                    // of the same month. A last bundle on the 25th falls to the else branch and
                    // gives the 10th of the next month.
                    if (dt_maxp == g_dt_my)
                    {
                        if (g_dt_my < g_dt_my2)
                        {
                            //請求締日<締日２
                            dt_maxp = g_dt_my2;
                        }
                        else
                        {
                            //請求締日>締日２
                            dt_maxp = n_dt_my2;
                        }
                    }
                    else
                    {
                        if (g_dt_my2 < g_dt_my)
                        {
                            dt_maxp = g_dt_my;
                        }
                        else
                        {
                            dt_maxp = n_dt_my;
                        }
                    }
                }
                else if ((fg_sime2 == false) && (fg_sime3 != false))
                {
                    // Same rule as the two-slot branch above, applied to slot 3 instead of slot 2.
                    if (dt_maxp == g_dt_my)
                    {
                        if (g_dt_my < g_dt_my3)
                        {
                            //請求締日<締日3
                            dt_maxp = g_dt_my3;
                        }
                        else
                        {
                            //請求締日>締日3
                            dt_maxp = n_dt_my3;
                        }
                    }
                    else
                    {
                        if (g_dt_my3 < g_dt_my)
                        {
                            dt_maxp = g_dt_my;
                        }
                        else
                        {
                            dt_maxp = n_dt_my;
                        }

                    }
                }
                else
                {
                    // With all three slots set, the code finds which slot dt_maxp equals and moves
                    // to the nearest later slot in the same month. If dt_maxp equals none of them,
                    // it is left unchanged.
                    if (fg_sime3 == true)
                    {

                        //すべての締日が設定されている場合

                        if (dt_maxp == g_dt_my)
                        {
                            // Example: cut-offs 5, 15 and 25 with the last bundle on the 5th; both
                            // others are later, so the smaller one, the 15th, is chosen.
                            if (g_dt_my < g_dt_my2 && g_dt_my < g_dt_my3)
                            {
                                if (g_dt_my2 < g_dt_my3)
                                {
                                    dt_maxp = g_dt_my2;
                                }
                                else
                                {
                                    dt_maxp = g_dt_my3;
                                }
                            }
                            else if (g_dt_my > g_dt_my2 && g_dt_my < g_dt_my3)
                            {
                                dt_maxp = g_dt_my3;
                            }
                            else if (g_dt_my < g_dt_my2 && g_dt_my > g_dt_my3)
                            {
                                dt_maxp = g_dt_my2;
                            }
                            else
                            {   //すべて小さかったら小さい順に。
                                // When neither other slot is later this month, the earlier of the
                                // two is taken in the next month.
                                if (g_dt_my2 < g_dt_my3)
                                {
                                    dt_maxp = n_dt_my2;
                                }
                                else
                                {
                                    dt_maxp = n_dt_my3;
                                }
                            }

                        }
                        else if (dt_maxp == g_dt_my2)
                        {
                            // Example: cut-offs 5, 15 and 25 with the last bundle on the 15th;
                            // slot 1 is earlier and slot 3 later, so the branch after this one
                            // picks the 25th.
                            if (g_dt_my2 < g_dt_my && g_dt_my2 < g_dt_my3)
                            {
                                if (g_dt_my < g_dt_my3)
                                {
                                    dt_maxp = g_dt_my;
                                }
                                else
                                {
                                    dt_maxp = g_dt_my3;
                                }
                            }
                            else if (g_dt_my2 > g_dt_my && g_dt_my2 < g_dt_my3)
                            {
                                dt_maxp = g_dt_my3;
                            }
                            else if (g_dt_my2 < g_dt_my && g_dt_my2 > g_dt_my3)
                            {
                                dt_maxp = g_dt_my;
                            }
                            else
                            {   //すべて小さかったら小さい順に。
                                if (g_dt_my < g_dt_my3)
                                {
                                    dt_maxp = n_dt_my;
                                }
                                else
                                {
                                   dt_maxp = n_dt_my3;
                                }
                            }


                        }
                        else if (dt_maxp == g_dt_my3)
                        {
                            // Same pattern as the two blocks above, starting from slot 3.
                            if (g_dt_my3 < g_dt_my2 && g_dt_my3 < g_dt_my)
                            {
                                if (g_dt_my2 < g_dt_my)
                                {
                                    dt_maxp = g_dt_my2;
                                }
                                else
                                {
                                    dt_maxp = g_dt_my;
                                }
                            }
                            else if (g_dt_my3 > g_dt_my2 && g_dt_my3 < g_dt_my)
                            {
                                dt_maxp = g_dt_my;
                            }
                            else if (g_dt_my3 < g_dt_my2 && g_dt_my3 > g_dt_my)
                            {
                                dt_maxp = g_dt_my2;
                            }
                            else
                            {   //すべて小さかったら小さい順に。
                                if (g_dt_my2 < g_dt_my)
                                {
                                    dt_maxp = n_dt_my2;
                                }
                                else
                                {
                                    dt_maxp = n_dt_my;
                                }
                            }


                        }
                    }

                }


                //回収日取得
                dt_maxc = dt_maxp.AddMonths(i_site);

                //末日==30へ変換
                if (s_kai1 == "30")
                {
                    // dt_maxc was just set to dt_maxp shifted by i_site months, so "30" becomes
                    // that month's last day.
                    s_kai1 = CalGetsumatsu(dt_maxc).Day.ToString();
                }

                if (s_kai2 == "30")
                {
                    s_kai2 = CalGetsumatsu(dt_maxc).Day.ToString();
                }

                if (s_kai3 == "30")
                {
                    s_kai3 = CalGetsumatsu(dt_maxc).Day.ToString();
                }

 
                //回収日
                string g_kai = s_kai1;
                // The collection day follows the slot whose cut-off dt_maxp landed on, falling
                // back to slot 1 when that slot's collection day is empty. A match on g_dt_my, or
                // no match at all, keeps the initial slot-1 value.
                if (dt_maxp == n_dt_my)
                {
                    g_kai = s_kai1;
                }
                else if ((dt_maxp == g_dt_my2) || (dt_maxp == n_dt_my2))
                {
                    if (string.IsNullOrEmpty(s_kai2))
                    {
                        g_kai = s_kai1;
                    }
                    else
                    {
                        g_kai = s_kai2;
                    }
                }
                else if ((dt_maxp == g_dt_my3) || (dt_maxp == n_dt_my3))
                {
                    if (string.IsNullOrEmpty(s_kai3))
                    {
                        g_kai = s_kai1;
                    }
                    else
                    {
                        g_kai = s_kai3;
                    }
                }

                // Rebuilds dt_maxc with the chosen day. Text that does not form a valid date makes
                // TryParse set DateTime.MinValue.
                DateTime.TryParse(dt_maxc.Year.ToString() + "/" + dt_maxc.Month.ToString() + "/" + g_kai, out dt_maxc);


                // list_search reloads the cut-off table on its own, and its result replaces the
                // grid contents.
                this.selectgrid.DataContext = list_search();
            }
            finally
            {
                //カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }


        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears every input under gdContrntsRegion and unbinds the grid, then restores the
            // uncollected-only default.
            ICCommons.ClearRecur(gdContrntsRegion);
            this.selectgrid.DataContext = null;

            rbMikaisyu.IsChecked = true;

            btnFlagON.IsEnabled = false;
            btnFlagOFF.IsEnabled = false;

            tb_scd.Focus();
        }

        private void btnFlagON_Click(object sender, RoutedEventArgs e)
        {
            //カーソルを砂時計にする
            this.Cursor = Cursors.Wait;


            try
            {

                // Nothing happens without a selected row, but the finally block still restores the
                // cursor.
                DataRow selected = ICCommons.GetSelectedDataRow(selectgrid);

                if (selected == null)
                {
                    return;
                }

                // 回収ｵﾝ
                if (MessageBoxResult.OK == ICCommons.ShowConfirmModKaisyuOnMessageBox())
                {
                    // The confirmation text is the ON version, but mod_kaisyu simply flips the
                    // selected row's flag. The grid is then reloaded to show the new status.
                    mod_kaisyu();

                    //更新したら完了したメッセージを出す
                    ICCommons.ShowCompleteMessageBox();
                    this.selectgrid.DataContext = list_search();

                    btnFlagON.IsEnabled = false;
                    // Rebinding clears the selection, so both buttons are disabled until the user
                    // selects again.
                    btnFlagOFF.IsEnabled = false;
                }

            }
            finally
            {
                //カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }


        }

        private void btnFlagOFF_Click(object sender, RoutedEventArgs e)
        {
            //カーソルを砂時計にする
            this.Cursor = Cursors.Wait;


            try
            {

                DataRow selected = ICCommons.GetSelectedDataRow(selectgrid);

                if (selected == null)
                {
                    return;
                }

                // 回収オフ
                if (MessageBoxResult.OK == ICCommons.ShowConfirmModKaisyuOffMessageBox())
                {
                    // The same flip as the ON button; the confirmation shown is the only
                    // difference.
                    mod_kaisyu();

                    //更新したら完了したメッセージを出す
                    ICCommons.ShowCompleteMessageBox();
                    this.selectgrid.DataContext = list_search();

                    btnFlagON.IsEnabled = false;
                    btnFlagOFF.IsEnabled = false;

                }

            }
            finally
            {
                //カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }

        }

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            btnModoru_Click(sender, e);

        }

        //サポートサイトへ飛ぶボタン
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            //カーソルを砂時計にする
            this.Cursor = Cursors.Wait;

            try
            {

                // Hands the configured help address to the operating system shell, with the wait
                // cursor shown while it starts.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                //カーソルを元に戻す
                this.Cursor = Cursors.Arrow;
            }

        }

        private void btnSeikyusaki_Click(object sender, RoutedEventArgs e)
        {
            // Opens the billing customer search and writes the result into tb_scd.
            ICCommons.ShowDialogSeikyusakiKensaku(this.tb_scd);

        }

        private void tbSeikyuNO_KeyUp(object sender, KeyEventArgs e)
        {
            //EnterKeyとDownkeyのフック
            if (ICCommons.IsKeyDown_Up(e))
            {
                //ウインドウ起動
                ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
            }

        }

        #endregion

        #region メソッド

        // 選択を返す
        private void SaveRowAndClose()
        {
            DataRow selected = ICCommons.GetSelectedDataRow(selectgrid);

            if (selected == null)
            {
                return;
            }

            // Stores the row before closing without a DialogResult; the static ShowDialog then
            // returns it.
            this._selected = selected;
            Close();
        }

        // テーブルデータのコピー
        private DataTable CopyDataTable(DataTable fromDt)
        {
            // Columns are copied by name only, so every column in the copy has the default string
            // type. A repeated name is added once.
            var toDt = new DataTable();
            foreach (DataColumn c in fromDt.Columns)
            {
                var name = c.ColumnName;
                if (!toDt.Columns.Contains(name))
                {
                    toDt.Columns.Add(name);
                }
            }

            foreach (DataRow r1 in fromDt.Rows)
            {

                var r2 = toDt.NewRow();

                foreach (DataColumn c in fromDt.Columns)
                {
                    r2[c.ColumnName] = r1[c.ColumnName];
                }

                toDt.Rows.Add(r2);
            }

            return toDt;
        }

        // 締日計算
        private System.DateTime CalDateTime(System.DateTime dt_nengetu, int shimeBi)
        {
            // The first of the month, plus one month, minus one day, is the month's last day; for
            // a 30-day month that is the 30th.
            DateTime getsumatsu = new DateTime(dt_nengetu.Year, dt_nengetu.Month, 1).AddMonths(1).AddDays(-1);
            // 月末締め
            if (30 == shimeBi)
            {
                return getsumatsu;
            }

            int gmatsuBi = getsumatsu.Day;
            // 指定された日が月末を超える場合
            if (shimeBi > gmatsuBi)
            {
                return getsumatsu;
            }

            // 指定月の締日を返す
            return new DateTime(dt_nengetu.Year, dt_nengetu.Month, shimeBi);
        }

        // 月末日取得
        private DateTime CalGetsumatsu(DateTime d)
        {
            return (DateTime)ICCommons.CalGetsumatsu(d.Year, d.Month);
        }
        #endregion
    }
}
