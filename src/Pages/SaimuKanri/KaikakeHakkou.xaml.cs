/*
 * Code-behind for a page that prints two supplier-payables reports: a per-line ledger (買掛元帳) and a
 * monthly balance list (買掛残高一覧表). Both are filtered by a from/to month and a from/to supplier
 * number. Each print handler validates the search area and both ranges, then takes the shared
 * `_btnFlg` guard. It calls one of the two query builders, which record the current filter in the
 * four string fields and return a filled `DataTable`. That table feeds a report object that is run
 * and then shown in a preview window. The supplier lookup buttons, the back button and the print
 * buttons all check the same `_btnFlg` guard and `IsFKeyDupe()` before acting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Pages.SaimuKanri;
using Smart.Reports;
using Keys = System.Windows.Input.Key;

namespace Smart.Pages.SaimuKanri
{
    public partial class KaikakeHakkou : ICPage
    {
        /// <summary>
        /// Filter values captured by whichever query method ran last and overwritten on every
        /// query. The list query stores DateTime strings here, while the ledger query stores the
        /// raw text of the month boxes.
        /// </summary>
        private string edate_f;
        private string edate_t;
        private string code_f;
        private string code_t;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KaikakeHakkou()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Seeds both month boxes with `ICContext.ShoriBi` so the default range is a single month,
        /// puts focus on the from-month box, and returns the argument unchanged.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            tbNengetsu_f.SetValue(ICContext.ShoriBi);
            tbNengetsu_t.SetValue(ICContext.ShoriBi);
            tbNengetsu_f.Focus();
            return obj;
        }

        /// <summary>
        /// 仕入先NO(from)
        /// </summary>
        private void tbShiiresakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // Refreshes the from-side supplier name label whenever the number changes, including
            // after a selection from the search dialog.
            ICCommonQuery.SetSupplierName(this.tbShiiresakiNo_f, this.tbShiiresakiName_f);
        }

        /// <summary>
        /// 仕入先NO(to)
        /// </summary>
        private void tbShiiresakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierName(this.tbShiiresakiNo_t, this.tbShiiresakiName_t);
        }

        /// <summary>
        /// Selecting all text on focus lets typed input replace the whole value instead of
        /// inserting into it.
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 仕入先(from)選択ボタン
        /// </summary>
        private void btnShiiresaki_f_Click(object sender, RoutedEventArgs e)
        {
            // Returns before the `try` when the flag is already set, so this click's `finally`
            // cannot clear a flag another handler still holds.
            if (_btnFlg)
            {
                return;
            }
            try
            {
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;
                ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo_f);
            }
            finally
            {
                // Cleared synchronously here, because the dialog call blocks until the search
                // window closes.
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 仕入先(to)選択ボタン
        /// </summary>
        private void btnShiiresaki_t_Click(object sender, RoutedEventArgs e)
        {
            // Same guard pattern as the from-side button, applied to the to-side supplier box.
            if (_btnFlg)
            {
                return;
            }
            try
            {
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;
                ICCommons.ShowDialogShiiresakiKensaku(tbShiiresakiNo_t);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 仕入先No Enter/Up/Down時処理(全ボタン)
        /// </summary>
        /// <param name="sender">イベント発行オブジェクト</param>
        /// <param name="e">イベント</param>
        private void tbSeikyusakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The up-key lookup opens the supplier search for the box that raised the event.
                ICCommons.ShowDialogShiiresakiKensaku((ICTextBox)sender);
            }
        }

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the main back handler so the header button goes through the same
            // `_btnFlg` and `IsFKeyDupe` checks.
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンイベント
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor covers the process launch, and the `finally` restores the arrow
                // even if `Process.Start` throws.
                this.Cursor = Cursors.Wait;

                //ヘルプ（ URL ）
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            if (_btnFlg)
            {
                return;
            }
            try
            {
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;
                // `GoBack` runs while the flag is set, which blocks any re-entry from a second
                // click during navigation.
                NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }
        /// <summary>
        /// 買掛残高一覧データ取得
        /// </summary>
        private DataTable SelectKaikakeItiran()
        {
            // Builds the balance-list query: one row per monthly summary row of `t_buy_Monthly`
            // whose `ddate` is null, joined to its supplier.
            DataTable dt = new DataTable();
            edate_f = tbNengetsu_f.GetValue().Value.ToString();
            // The upper bound is the to-month plus one month, compared with `<` further down. A
            // from month of May and a to month of July therefore keep `edate` values from May up
            // to, but not including, August.
            edate_t = tbNengetsu_t.GetValue().Value.AddMonths(1).ToString();
            code_f = tbShiiresakiNo_f.Text;
            code_t = tbShiiresakiNo_t.Text;
            ICSqlCommand icSqlCommand = ICSqlClient.CreateBuilder();
            StringBuilder sql = new StringBuilder();
            sql.Append(" SELECT ");
            sql.Append("   tb.edate ");
            sql.Append(" , ms.bukacd ");
            sql.Append(" , dbuka.divname AS bukaname ");
            sql.Append(" , ms.supplierNO ");
            sql.Append(" , ms.suppliername ");
            sql.Append(" , ms.suppliershortname ");
            sql.Append(" , tb.fbalance ");
            sql.Append(" , tb.bnetprofit ");
            sql.Append(" , tb.tax ");
            sql.Append(" , tb.pcash ");
            sql.Append(" , tb.pacheck ");
            sql.Append(" , tb.pTransfer ");
            sql.Append(" , tb.papromissor ");
            sql.Append(" , tb.pdiscount ");
            sql.Append(" , tb.poffset ");
            // Combines `pother` and `pafee` into one column; `ISNULL` makes a missing part count
            // as 0 instead of nulling the sum.
            sql.Append(" , ISNULL(tb.pother ,0) + ISNULL(tb.pafee ,0) as pother");
            sql.Append(" , tb.nbalance ");
            sql.Append(" , ms.furidiv ");
            sql.Append(" , dhuri.divname AS huriname ");
            sql.Append(" , tb.bsales ");
            sql.Append(" , tb.breturn ");
            sql.Append(" , tb.bdiscount ");
            sql.Append(" , tb.bnetprofit ");
            // A `CASE` with no `ELSE` yields NULL, so only suppliers whose `furidiv` is `'1'` get
            // the `'*'` mark.
            sql.Append(" , CASE ms.furidiv WHEN '1' THEN '*' END AS mark ");
            // `ptotal` adds all eight payment columns with each NULL treated as 0. A row with only
            // `pcash` = 100 and `poffset` = 20 therefore gives 120.
            sql.Append(" , ISNULL(tb.pcash ,0) + ISNULL(tb.pacheck ,0) + ISNULL(tb.pTransfer ,0) + ISNULL(tb.papromissor ,0) + ISNULL(tb.pdiscount ,0) + ISNULL(tb.poffset ,0) + ISNULL(tb.pafee ,0) + ISNULL(tb.pother ,0) AS ptotal ");
            sql.Append(" FROM t_buy_Monthly tb ");                                        
            sql.Append("    , m_supplier    ms ");                                      
            // The outer joins keep suppliers that have no matching `m_div` row; their `bukaname`
            // or `huriname` then comes back NULL. Each lookup is pinned to one `divNO`.
            sql.Append("    LEFT OUTER JOIN m_div dbuka ON 19 = dbuka.divNO AND ms.bukacd  = dbuka.divCD ");  //部課
            sql.Append("    LEFT OUTER JOIN m_div dhuri ON 15 = dhuri.divNO AND ms.furidiv = dhuri.divCD ");  //振り込みコード  
            sql.Append(" WHERE tb.ddate IS NULL ");
            // Links the comma-joined summary and supplier tables; without this line every summary
            // row would pair with every supplier.
            sql.Append("   AND tb.supplierCD = ms.supplierCD ");
            icSqlCommand.AppendQuery(sql.ToString());
            // Each filter is added with its own named parameter, so the user's input is passed as
            // a value rather than spliced into the SQL text.
            icSqlCommand.AddIsNotNullOrEmpty(" AND tb.edate >= {0} ", "@datefrom", edate_f);
            icSqlCommand.AddIsNotNullOrEmpty(" AND tb.edate < {0} ", "@dateto", edate_t);
            icSqlCommand.AddIsNotNullOrEmpty(" AND ms.supplierNO >= {0} ", "@codefrom", code_f);
            icSqlCommand.AddIsNotNullOrEmpty(" AND ms.supplierNO <= {0} ", "@codeto", code_t);
            // Drops rows where opening balance, net purchases and closing balance are all zero. A
            // row that is zero in two of them and non-zero in the third is still kept.
            icSqlCommand.AppendQuery("   AND (tb.fbalance <> 0 OR tb.bnetprofit <> 0 OR tb.nbalance <> 0) ");
            icSqlCommand.AppendQuery(" ORDER BY tb.edate, ms.bukacd, ms.supplierNO, ms.kanasuppliername, ms.suppliername ;");
            // `dt.Load` consumes the whole reader while the connection is open. The explicit
            // `Close` in `finally` runs before `using` disposes the connection.
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    dt.Load(icSqlCommand.ExecuteReader(con));

                }
                finally
                {
                    con.Close();
                }
            }
            return dt;
        }
        
      



        /// <summary>
        /// 買掛元帳データ取得
        /// </summary>
        private DataTable SelectKaikakeMototyo()
        {
            // Builds the ledger as a UNION of three row kinds per supplier: type `'0'`
            // carry-forward balance, type `'1'` purchase lines and type `'2'` payment lines.
            DataTable dt = new DataTable();
            // Uses the boxes' text rather than `GetValue`, because `'/01'` is appended further
            // down to form the first-day date strings for `@fromDate` and `@toDate`.
            edate_f = tbNengetsu_f.Text;
            edate_t = tbNengetsu_t.Text;
            code_f = tbShiiresakiNo_f.Text;
            code_t = tbShiiresakiNo_t.Text;
            ICSqlCommand icSqlCommand = ICSqlClient.CreateBuilder();
            StringBuilder sql = new StringBuilder();
            sql.Append(
@"
SELECT 
	p.supplierCD,	--仕入先CD
    p.supplierNO,   --仕入先番号
	p.suppliershortname as suppliername,--仕入先名
	p.type,
	p.sdate,		--年月日
	p.denpyoNO,		--伝票番号
	p.detailsNO,	--明細番号
	p.denpyoNO_p,
	p.procdate,		--仕入日
	p.dealdiv,		--取引
	p.itemname,		--商品名
	p.buyamount,	--数量
	p.buyprice,		--単価
	p.buytotal,		--金額
	p.payprice,		--出金金額
	p.fbalance		--買掛金額
from 
	( 
		( 
			select 
				tbm.supplierCD,
                ms.supplierNO,
				ms.suppliershortname,
				'0' type,
				tbmg.sdate,
				NULL denpyoNO,
				0 detailsNO,
				'' as denpyoNO_p,
				NULL procdate,
				NULL dealdiv,
				'＊＊＊　前月繰越　＊＊＊' itemname,
                NULL buyamount,
				NULL buyprice,NULL buytotal,
				NULL payprice,
				tbm.fbalance
			from 
				t_buy_Monthly tbm,
				( select supplierCD,pdate sdate from t_buy_Monthly where ddate IS NULL AND pdate BETWEEN dateadd(mm, -1, @fromDate) and CAST(@fromDate AS datetime)-1 ) tbmg,
				(select supplierCD,supplierNO,suppliershortname from m_supplier) ms 
			where 
				tbm.ddate IS NULL AND tbm.supplierCD = tbmg.supplierCD 
				AND tbm.supplierCD = ms.supplierCD 
				AND tbm.pdate = tbmg.sdate 
		) 
		UNION 
			( 
				select 
					tb.supplierCD,
                    ms.supplierNO,
					ms.suppliershortname,
					'1' type,
					tb.buydate sdate,
					tb.buyNO denpyoNO,
					tb.detailsNO,
					CONVERT(varchar, tb.buyNO)+'-'+CONVERT(varchar, tb.detailsNO) denpyoNO_p,
					CONVERT(VARCHAR,tb.buydate,111) procdate,
					'21' dealdiv,
					tb.itemname,
					tb.buyamout buyamount,
					tb.buyprice,
					tb.buytotal,
					NULL payprice,
					NULL fbalance 
				from 
					t_buy tb,
					(select supplierCD,supplierNO,suppliershortname from m_supplier) ms
				WHERE 
					tb.ddate IS NULL 
					AND tb.supplierCD = ms.supplierCD 
					AND buydate BETWEEN @fromDate and dateadd(mm, 1, @toDate)-1 
			)
		UNION 
			( 
				select 
					tp.supplierCD,
                    ms.supplierNO,
					ms.suppliershortname as suppliername,
					'2' type,
					paydate sdate,
					tp.paymentNO denpyoNO,
					tp.detailsNO,
					CONVERT(varchar, tp.paymentNO)+'-'+CONVERT(varchar, tp.detailsNO) denpyoNO_p,
					CONVERT(VARCHAR,tp.paydate,111) procdate,
					tp.dealdiv,
					d17.divname itemname,
					NULL buyamount,
					NULL buyprice,
					NULL buytotal,
					tp.price payprice,
					NULL fbalance 
				from 
					t_payment tp 
					LEFT OUTER JOIN m_div d17 ON d17.divNO=17 AND d17.divCD=tp.dealdiv , 
					(select supplierCD,supplierNO,suppliershortname from m_supplier) ms
				WHERE 
					tp.ddate IS NULL 
					AND tp.supplierCD = ms.supplierCD 
					AND paydate BETWEEN @fromDate and dateadd(mm, 1, @toDate)-1 
			)
	)p
");
            // The carry-forward branch reads the previous month's `t_buy_Monthly` row. With
            // `@fromDate` at May 1, `pdate` must fall between April 1 and April 30. The purchase
            // and payment branches take dates from `@fromDate` to one month past `@toDate` minus a
            // day, so a to month of July ends on July 31. UNION also collapses identical rows.
            icSqlCommand.AppendQuery(sql.ToString());
            // The constant true condition lets every following clause start with `AND`, whether or
            // not the supplier filters are added.
            icSqlCommand.AppendQuery(@"WHERE 1=1");
            icSqlCommand.AddIsNotNullOrEmpty(" AND p.supplierNO >= {0} ", "@codefrom", code_f);
            icSqlCommand.AddIsNotNullOrEmpty(" AND p.supplierNO <= {0} ", "@codeto", code_t);
            // Removes rows whose amount fields are all NULL or zero, for example a carry-forward
            // row with a zero balance.
            icSqlCommand.AppendQuery(" AND( (p.buytotal IS not NULL AND p.buytotal <> 0) OR (p.payprice IS not NULL AND p.payprice <> 0) OR (p.fbalance IS not NULL AND p.fbalance <> 0) )");
            // Within a supplier, the carry-forward row sorts first: its `sdate` lies in the month
            // before the range, and its `denpyoNO` is NULL.
            icSqlCommand.AppendQuery(" order by supplierNO, sdate, denpyoNO, detailsNO ");
            // `@fromDate` and `@toDate` are the only date parameters the query text references;
            // both carry a day of `/01`.
            icSqlCommand.AddParameter("@fromDate", edate_f+"/01");
            icSqlCommand.AddParameter("@toDate", edate_t + "/01");
            icSqlCommand.AddParameter("@fromCD", code_f);
            icSqlCommand.AddParameter("@toCD", code_t);
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    dt.Load(icSqlCommand.ExecuteReader(con));

                }
                finally
                {
                    con.Close();
                }
            }
            return dt;

        }


        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            Keys keyDown = Keys.F1;
            // Validation runs first, then the month range, then the supplier range. Each
            // `IsValidFromTo` check is reached only if everything before it passed, and each
            // carries its own message.
            bool isValid = ICValidatorBase.Validate(this.searchArea);
            if (isValid)
            {
                isValid = CommonValidate.IsValidFromTo(this.tbNengetsu_f, this.tbNengetsu_t, "日付の範囲が正しくありません");
            }
            if (isValid)
            {
                isValid = CommonValidate.IsValidFromTo(this.tbShiiresakiNo_f, this.tbShiiresakiNo_t, "仕入先の範囲が正しくありません");
            }
            if (!isValid) { return; }
            // The flag check comes after validation, so an invalid click returns before touching
            // the cursor or the flag.
            if (_btnFlg)
            {
                return;
            }
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;

                #region 第一帳票出力処理
                // An empty result shows the no-data message and returns, and the `finally` still
                // restores the cursor and schedules the flag reset.
                DataTable dt = SelectKaikakeMototyo();
                if (dt.Rows.Count == 0)
                {
                    // 該当データが存在しない時のメッセージ
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }
                

                KaikakeMototyoReport report = new KaikakeMototyoReport();
                // Besides the rows, the ledger report receives both month values from the date
                // boxes.
                report.SetDataSource(dt, tbNengetsu_f.GetValue().Value, tbNengetsu_t.GetValue().Value);
                String kaisyaname = ICCommonQuery.GetCompanyName();
                report.SetCompanyName(kaisyaname);

                // The two key-state calls bracket `report.Run(false)` with the F1 key captured
                // above, so the report runs between them.
                StoreKeyStateFkeyDupeDown(keyDown);
                report.Run(false);
                StoreKeyStateFkeyDupeUp();

                // プレビュー
                ICCommons.ShowReportViewer("買掛元帳", report);
                tbNengetsu_f.Focus();
                #endregion 

            }
            finally
            {
                // Unlike the lookup and back buttons, the flag reset is queued on the `Dispatcher`
                // instead of being cleared immediately. It therefore stays set until the
                // dispatcher processes the queued action.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _btnFlg = false;
                }));
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnInsatuItiran_Click(object sender, RoutedEventArgs e)
        {
            Keys keyDown = Keys.F1;
            bool isValid = ICValidatorBase.Validate(this.searchArea);
            if (isValid)
            {
                isValid = CommonValidate.IsValidFromTo(this.tbNengetsu_f, this.tbNengetsu_t, "日付の範囲が正しくありません");
            }
            if (isValid)
            {
                isValid = CommonValidate.IsValidFromTo(this.tbShiiresakiNo_f, this.tbShiiresakiNo_t, "仕入先の範囲が正しくありません");
            }
            if (!isValid) { return; }
            if (_btnFlg)
            {
                return;
            }
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;

                #region 第一帳票出力処理
                // Follows the same validation, guard, no-data and preview sequence as the ledger
                // handler, but with the balance-list query.
                DataTable dt = SelectKaikakeItiran();
                if (dt.Rows.Count == 0)
                {
                    // 該当データが存在しない時のメッセージ
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }


                KaikakeZandakaItiranReport report = new KaikakeZandakaItiranReport();
                // The balance-list report takes only the table; the month range is already part of
                // the rows through `edate`.
                report.SetDataSource(dt);
                String kaisyaname = ICCommonQuery.GetCompanyName();
                report.SetCompanyName(kaisyaname);

                StoreKeyStateFkeyDupeDown(keyDown);
                report.Run(false);
                StoreKeyStateFkeyDupeUp();

                // プレビュー
                ICCommons.ShowReportViewer("買掛残高一覧表", report);
                tbNengetsu_f.Focus();

                #endregion 

            }
            finally
            {
                // Same deferred flag reset as the ledger print, and the cursor is restored right
                // away in either case.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _btnFlg = false;
                }));
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
