/*
 * Builds and prints invoices (a customer copy and a control copy) and an invoice summary list for
 * one closing month and closing day, optionally limited to a range of billing clients. The print
 * buttons first validate the search fields, then call a print method that runs one of the two SQL
 * methods and feeds the resulting DataTable to a report. Click handlers share the _btnFlg flag,
 * set only inside try and cleared in finally, so a second click while one is running returns at
 * once. The blank-form button builds a one-row table with empty header values instead of using
 * search results.
 */
#region
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;
#endregion

namespace Smart.Pages.SaikenKanri
{
    /// <summary>
    /// 請求書発行
    /// </summary>
    public partial class SeikyuSyoHakkou : ICPage
    {
        #region SQL
        /// <summary>
        /// 請求データ取得
        /// </summary>
        /// <param name="adt_nengetu">締日</param>
        /// <param name="ai_sime">締日１（５日、１０日、１５日）</param>
        /// <param name="ai_from">得意先(範囲指定)(FROM)</param>
        /// <param name="ai_to">得意先(範囲指定)(TO)</param>
        /// <returns>抽出結果</returns>
        public DataTable Src_seikyu(DateTime adt_nengetu, String ai_sime, String ai_from, String ai_to)
        {
            // The query text is built in a StringBuilder and handed to the command builder in one
            // piece, after which the optional filters, the login parameter and the ORDER BY are
            // appended to the builder in that order.
            var tbl = new DataTable();
            var cmd = ICSqlClient.CreateBuilder();
            var queryString = new StringBuilder();
            queryString.Append(" SELECT h.claimNO ");
            queryString.Append(" , h.claimclientCD ");
            queryString.Append(" , c.clientNo as claimclientNo ");
            queryString.Append(" , GETDATE() as hakkoubi ");
            queryString.Append(" , c.post ");
            queryString.Append(" , c.adr1 ");
            queryString.Append(" , c.adr2 ");
            queryString.Append(" , c.clientname AS claimname ");
            queryString.Append(" , CASE WHEN LEN(RTRIM(LTRIM(c.tel))) > 0 THEN 'TEL ' + c.tel ELSE '' END as TEL ");
            queryString.Append(" , CASE WHEN LEN(RTRIM(LTRIM(c.FAX))) > 0 THEN 'FAX ' + c.FAX ELSE '' END as FAX ");
            queryString.Append(" , h.sdate ");
            queryString.Append(" , h.bcprice ");
            queryString.Append(" , h.rprice ");
            queryString.Append(" , h.openingblance ");
            queryString.Append(" , h.saleprice ");
            queryString.Append(" , h.consumptiontax ");
            queryString.Append(" , h.cprice ");
            queryString.Append(" , d.detaildiv ");
            queryString.Append(" , d.receiptdiv ");
            queryString.Append(" , d.date as date ");
            // Turns the detail date into a yyyymm string, padding the month to two digits: month 4
            // becomes "04", so every month sorts and compares as six characters.
            queryString.Append(" , CONVERT(VARCHAR,DATEPART(yyyy,d.date)) +RIGHT('00' + CONVERT(VARCHAR,DATEPART(mm,d.date) ), 2) as syorigetu ");
            queryString.Append(" , d.checkNO ");
            // Detail lines with detaildiv 1 print their item name; any other line is printed as a
            // receipt, labelled with the division name looked up through the divNO 16 join below.
            queryString.Append(" , CASE detaildiv WHEN 1 THEN d.sname ELSE '* 御 入 金 [' + div.divname + ']' END as sname");
            // Zero quantities, prices and amounts become NULL here and in the next columns, so the
            // report shows a blank instead of 0.
            queryString.Append(" , CASE d.saleamout WHEN 0 THEN NULL ELSE  d.saleamout END as saleamout ");
            queryString.Append(" , CASE d.saleprice WHEN 0 THEN NULL ELSE FLOOR(d.saleprice) END as uriprice ");
            // Takes the last two characters of the price as text and returns NULL when they are
            // "00", otherwise a dot plus those digits: a text form ending in "50" yields ".50", so
            // a whole price prints no decimals.
            queryString.Append(" , CASE  SUBSTRING( CONVERT(VARCHAR,d.saleprice,1),LEN(CONVERT(VARCHAR,d.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,d.saleprice,1),LEN(CONVERT(VARCHAR,d.saleprice,1)) -1,2) END as syosu ");
            // The amount column takes the sale total for detaildiv 1 and the receipt amount for
            // other lines, again with zero turned into NULL.
            queryString.Append(" , CASE detaildiv WHEN 1 THEN CASE d.saletotal WHEN 0 THEN NULL ELSE d.saletotal END  ELSE CASE d.receipt WHEN 0 THEN NULL ELSE d.receipt END END as kingaku ");
            queryString.Append(" , d.receipt ");
            queryString.Append(" , d.remainder ");
            // ISNULL makes either missing tax count as 0, so a header with only one of the two
            // taxes still gets a sum rather than NULL.
            queryString.Append(" , ISNULL(h.intax,0) + ISNULL(h.consumptiontax,0) as utitax ");
            queryString.Append(" , mc.companyName as kaishaName");
            queryString.Append(" , '〒' + mc.post + mc.adr1 + ' ' as kaisyaadr1");
            queryString.Append(" , mc.adr2 as kaisyaadr2");
            queryString.Append(" , mc.tel as kaisyatel");
            queryString.Append(" , mc.FAX as kaisyafax");
            queryString.Append(" , mc.furikomi1 as kaisyafurikomi1");
            queryString.Append(" , mc.furikomi2 as kaisyafurikomi2");
            queryString.Append(" , mc.tekiyo1 as tekiyo");
            // Bundle, client, claim header and control tables are joined by the WHERE conditions
            // below; details and the receipt division name are left-joined so a header without
            // details still returns one row.
            queryString.Append(" From b_Bundle cb ");
            queryString.Append(" ,    m_client c ");
            queryString.Append(" ,    t_claim_hdr h ");
            queryString.Append("     LEFT OUTER JOIN t_claim_dtl d ON h.claimserial = d.claimserial AND h.claimNO = d.claimNO AND h.claimNO = d.claimNO AND d.ddate IS NULL ");
            queryString.Append("     LEFT OUTER JOIN ( SELECT divname, divCD FROM m_div WHERE divNO = 16) div ON div.divCD =  d.receiptdiv ");
            queryString.Append(" ,    m_control as mc");
            queryString.Append(" WHERE ");
            queryString.Append("     cb.claimserial = h.claimserial ");
            queryString.Append(" AND cb.claimclientCD = h.claimclientCD ");
            queryString.Append(" AND c.clientCD = h.claimclientCD ");
            // Only headers with a nonzero cprice or rprice are printed, and only for clients whose
            // claimprintdiv is 1.
            queryString.Append(" AND ( h.cprice <> 0 OR h.rprice <> 0) ");
            queryString.Append(" AND c.claimprintdiv = 1 ");
            queryString.Append(" AND cb.ddate IS NULL ");
            queryString.Append(" AND h .ddate IS NULL ");
            // The header's closing date must fall in the same year and month as @tuki; both sides
            // are year followed by the unpadded month number, so the comparison is string
            // equality.
            queryString.Append(" AND CONVERT(VARCHAR,DATEPART(yyyy,h.sdate)) +CONVERT(VARCHAR,DATEPART(mm,h.sdate))  = CONVERT(VARCHAR,DATEPART(yyyy,@tuki)) +CONVERT(VARCHAR,DATEPART(mm,@tuki))   ");
            // The company block (name, address, transfer accounts) comes from the m_control row
            // for the current login, which is repeated on every result row.
            queryString.Append(" AND mc.loginID = @id");
            cmd.AppendQuery(queryString.ToString());
            // Closing day, month and client range filters go through AddIsNotNullOrEmpty; @tuki is
            // the same parameter name the month comparison above uses.
            cmd.AddIsNotNullOrEmpty(" AND cb.cutoffdate = {0} ", "@sime", ai_sime);
            cmd.AddIsNotNullOrEmpty(" AND cb.smonth = {0} ", "@tuki", adt_nengetu);
            cmd.AddIsNotNullOrEmpty(" AND  h.claimclientCD >= {0} ", "@from", ai_from);
            cmd.AddIsNotNullOrEmpty(" AND  h.claimclientCD <= {0} ", "@to", ai_to);
            cmd.AddParameter("@id", ICAppConfigs.LoginID);
            // Orders rows by client number, then header date, detail date, checkNO and
            // claimdetail, which is the sequence detail lines follow within each invoice.
            cmd.AppendQuery(" ORDER BY c.clientNO, h.sdate,d.date,d.checkNO,d.claimdetail ");
            cmd.AppendQuery(" ;");
            // The reader is consumed fully by DataTable.Load before the connection is closed in
            // finally; the using block then disposes it.
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    tbl.Load(cmd.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }
            return tbl;
        }

        /// <summary>
        /// 請求一覧表データ取得
        /// </summary>
        /// <param name="adt_nengetu">締日</param>
        /// <param name="ai_sime">締日１（５日、１０日、１５日）</param>
        /// <param name="ai_from">得意先(範囲指定)(FROM)</param>
        /// <param name="ai_to">得意先(範囲指定)(TO)</param>
        /// <returns>抽出結果</returns>
        public DataTable Src_itiran(DateTime adt_nengetu, String ai_sime, String ai_from, String ai_to)
        {
            var tbl = new DataTable();
            var cmd = ICSqlClient.CreateBuilder();
            var queryString = new StringBuilder();
            queryString.Append(" SELECT ");
            queryString.Append("  c.clientNO ");
            queryString.Append(" ,c.clientshortname as clientname ");
            queryString.Append(" ,b.fbalance ");
            queryString.Append(" ,b.ncash ");
            queryString.Append(" ,b.nacheck ");
            queryString.Append(" ,b.nTransfer ");
            queryString.Append(" ,b.napromissor ");
            queryString.Append(" ,b.ndiscount ");
            queryString.Append(" ,b.noffset ");
            // Fees and other deductions are shown as one nafee column.
            queryString.Append(" ,b.nafee + b.nother as nafee ");
            // ngoukei is the sum of all eight receipt columns, the same expression used in the
            // WHERE filter below.
            queryString.Append(" ,b.ncash + b.nacheck + b.nTransfer + b.napromissor + b.ndiscount + b.noffset + b.nafee + b.nother  as ngoukei");
            queryString.Append(" ,b.usales ");
            queryString.Append(" ,b.ureturn ");
            queryString.Append(" ,b.udiscount ");
            queryString.Append(" ,b.unetprofit ");
            queryString.Append(" ,b.tax ");
            queryString.Append(" ,b.nbalance ");
            queryString.Append(" ,b.voucheramout ");
            queryString.Append(" ,b.collectdate ");
            queryString.Append(" ,d.divname ");
            queryString.Append(" ,b.pdate ");
            queryString.Append(" FROM ");
            queryString.Append(" b_Bundle b ");
            queryString.Append(" ,m_client c ");
            queryString.Append(" ,m_div d ");
            queryString.Append(" WHERE b.claimclientCD = c.clientCD ");
            // divno 12 supplies the name of the client's collection method through c.collectdiv.
            queryString.Append(" AND d.divno = 12 ");
            queryString.Append(" AND d.divCD = c.collectdiv ");
            queryString.Append(" AND b.ddate IS NULL ");
            // A client is listed only if it has a nonzero previous or current balance or any
            // receipts in the period.
            queryString.Append(" AND ( b.nbalance <> 0 OR b.fbalance <> 0 OR b.ncash + b.nacheck + b.nTransfer + b.napromissor + b.ndiscount + b.noffset + b.nafee + b.nother <>0 ) ");
            cmd.AppendQuery(queryString.ToString());
            cmd.AddIsNotNullOrEmpty(" AND b.cutoffdate = {0} ", "@sime", ai_sime);
            cmd.AddIsNotNullOrEmpty(" AND b.smonth = {0} ", "@tuki", adt_nengetu);
            cmd.AddIsNotNullOrEmpty(" AND b.claimclientCD >= {0} ", "@from", ai_from);
            cmd.AddIsNotNullOrEmpty(" AND b.claimclientCD <= {0} ", "@to", ai_to);
            // The summary list is grouped by pdate first, then by client number.
            cmd.AppendQuery(" ORDER BY  b.pdate, c.clientNO, b.clientname ");
            cmd.AppendQuery(" ;");
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    tbl.Load(cmd.ExecuteReader(con));
                }
                finally
                {
                    con.Close();
                }
            }
            return tbl;
        }
        #endregion

        #region コンストラクタ
        public SeikyuSyoHakkou()
        {
            InitializeComponent();
        }
        #endregion

        #region イベント

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Goes back directly, without the _btnFlg guard the other back button uses.
            NavigationService.GoBack();
        }

        /// <summary>
        /// Prepares the search area each time the page is shown: validation marks are cleared and
        /// the closing month is set to the processing date.
        /// </summary>
        public override object Initialize(object obj = null)
        {
            // 入力チェッククリア
            ICValidatorBase.ClearIsValid(searchArea);

            //締日
            ICValidateDateText.SetValue(tbShimeTsuki, ICContext.ShoriBi);

            // The closing day defaults to a value derived from the processing date by
            // Last5or10Day.
            tbShimeBi.ICSetValue(ICCommons.Last5or10Day(ICContext.ShoriBi));

            // カーソルセット
            tbShimeTsuki.Focus();

            // The result of the base implementation is returned unchanged.
            return base.Initialize(obj);
        }

        private void tbSeikyusakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // Fills the name box beside the "from" client number whenever the number changes; the
            // next handler does the same for the "to" number.
            ICCommonQuery.SetClientRName(tbSeikyusakiNo_f, tbSeikyusakiName_f);
        }

        private void tbSeikyusakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetClientRName(tbSeikyusakiNo_t, tbSeikyusakiName_t);
        }

        /// <summary>
        /// 入力文字列選択
        /// </summary>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets a new value overwrite the old one when typed; the
            // mouse-capture handler below does the same for clicks.
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 入力文字列選択
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }

        private void btnSeikyusaki_f_Click(object sender, RoutedEventArgs e)
        {
            // Returning while _btnFlg is set blocks a second search dialog; the flag is cleared in
            // finally, including after the IsFKeyDupe early return.
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                // The search dialog is given the number textbox so a chosen client is written
                // straight into it.
                ICCommons.ShowDialogSeikyusakiKensaku(tbSeikyusakiNo_f);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        private void btnSeikyusaki_t_Click(object sender, RoutedEventArgs e)
        {
            // Same guarded search as the previous handler, targeting the "to" client number.
            if (_btnFlg) return;
            try
            {
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                ICCommons.ShowDialogSeikyusakiKensaku(tbSeikyusakiNo_t);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 得意先入力欄キーアップイベント
        /// </summary>
        private void tbSeikyusakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            // ↑キーで検索ウィンドウを開く
            if (ICCommons.IsKeyDown_Up(e))
            {
                // 検索ウィンドウを開く
                ICCommons.ShowDialogSeikyusakiKensaku((Smart.RalvaLio.ICTextBox)sender);
            }
        }

        /// <summary>
        /// 前画面へ戻るボタン(ヘッダー下)[Click]イベント
        /// </summary>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // Delegates so both back buttons go through the same guarded path.
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプメニューボタン[Click]イベント
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is restored in finally even if Process.Start throws for the
            // configured help URL.
            try
            {
                // カーソルを砂時計に
                Cursor = Cursors.Wait;
                // Helpファイルを開く
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                // カーソルを元に戻す
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るボタン[Click]イベント
        /// </summary>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Guarded like the other buttons so repeated clicks cannot navigate back more than
            // once.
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

        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
            // F1 is passed on as the key whose state is recorded around the report run.
            const Key acckey = Key.F1;
            if (_btnFlg) return;
            try
            {
                // The wait cursor is set before the checks, so finally restores the arrow even
                // when validation fails or the key-repeat check returns early.
                Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                //入力チェック
                if (!Validate())
                    return;

                // Runs only after Validate has passed for both the form fields and the client
                // numbers.
                seikyusyoInsatsu(acckey);
            }
            finally
            {
                _btnFlg = false;
                Cursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// [空印刷]Click
        /// </summary>
        private void btnKaraInsatu_Click(object sender, RoutedEventArgs e)
        {
            // TryParse leaves dt at DateTime.MinValue when the month text does not parse.
            DateTime dt;
            DateTime.TryParse(tbShimeTsuki.Text, out dt);
            DataTable dtblKari = null;

            // Fetches invoice rows with closing day "99", then copies only their schema for the
            // blank form.
            var dtblSrc = Src_seikyu(dt, "99", ICCommonQuery.GetClientCD(tbSeikyusakiNo_f), ICCommonQuery.GetClientCD(tbSeikyusakiNo_t));
            // Column types are changed on the clone while it is still empty, since DataTable does
            // not allow changing a column's DataType once it holds rows; the five key columns
            // become strings so they can hold empty values.
            dtblKari = dtblSrc.Clone();

            // 型変換
            dtblKari.Columns["claimNO"].DataType = Type.GetType("System.String");
            dtblKari.Columns["claimclientCD"].DataType = Type.GetType("System.String");
            dtblKari.Columns["claimclientNo"].DataType = Type.GetType("System.String");
            dtblKari.Columns["hakkoubi"].DataType = Type.GetType("System.String");
            dtblKari.Columns["claimname"].DataType = Type.GetType("System.String");
            // Any fetched rows are imported into the retyped table after its schema is set.
            foreach (DataRow row in dtblSrc.Rows)
            {
                dtblKari.ImportRow(row);
            }
            // A row with empty header values is inserted at index 0 so the report always has at
            // least one record to lay out.
            var datarow = dtblKari.NewRow();
            datarow["claimNO"] = string.Empty;
            datarow["claimclientCD"] = string.Empty;
            datarow["claimclientNo"] = string.Empty;
            datarow["hakkoubi"] = string.Empty;
            datarow["claimname"] = string.Empty;
            dtblKari.Rows.InsertAt(datarow, 0);
            //印刷
            var rpt = new SeikyuSyoReport();
            rpt.DataSource = dtblKari;
            rpt.setReportTitle("請求書(控)");
            // setGoukeiZero is called on both reports, the control copy and the customer copy.
            rpt.setGoukeiZero();
            rpt.Run(false);
            StoreKeyStateFkeyDupeUp();
            ICCommons.ShowReportViewer("請求書(控)", rpt);

            // A new report instance is created for the customer copy, bound to the same table.
            rpt = new SeikyuSyoReport();
            rpt.DataSource = dtblKari;
            rpt.setReportTitle("請求書");
            rpt.setGoukeiZero();
            rpt.Run(false);
            ICCommons.ShowReportViewer("請求書", rpt);

        }

        /// <summary>
        /// 請求一覧表印刷
        /// </summary>
        private void btnInsatuItiran_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the invoice print button: guard, wait cursor, validation, then the
            // summary-list print.
            const Key acckey = Key.F1;
            if (_btnFlg) return;
            try
            {
                Cursor = Cursors.Wait;
                if (IsFKeyDupe()) return;
                _btnFlg = true;

                //入力チェック
                if (!Validate())
                    return;

                seikyuItiranhyouInsatsu(acckey);
            }
            finally
            {
                _btnFlg = false;
                Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Runs the invoice query for the entered month, closing day and client range, then builds
        /// two reports from the same table.
        /// </summary>
        private void seikyusyoInsatsu(Key acckey)
        {
            //締日
            DateTime dt;
            DateTime.TryParse(tbShimeTsuki.Text, out dt);
            DataTable dtbl = null;

            dtbl = Src_seikyu(dt, tbShimeBi.Text, ICCommonQuery.GetClientCD(tbSeikyusakiNo_f), ICCommonQuery.GetClientCD(tbSeikyusakiNo_t));

            // With no rows, a message is shown, focus returns to the month box and nothing is
            // printed.
            if (dtbl.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                tbShimeTsuki.Focus();
                return;
            }

            //印刷
            var rpt = new SeikyuSyoReport();

            rpt.DataSource = dtbl;

            // The F1 key state is recorded as down before the first report run and as up right
            // after it, before the viewer opens.
            StoreKeyStateFkeyDupeDown(acckey);

            //控え印刷
            rpt.setReportTitle("請求書(控)");
            rpt.Run(false);
            StoreKeyStateFkeyDupeUp();
            ICCommons.ShowReportViewer("請求書(控)", rpt);

            // The customer copy uses a new report object bound to the same DataTable, so the query
            // runs only once for both copies.
            rpt = new SeikyuSyoReport();
            rpt.DataSource = dtbl;
            rpt.setReportTitle("請求書");
            rpt.Run(false);
            ICCommons.ShowReportViewer("請求書", rpt);
        }

        /// <summary>
        /// Builds the summary list from Src_itiran with the same inputs as the invoice print.
        /// </summary>
        private void seikyuItiranhyouInsatsu(Key acckey)
        {
            //締日
            DateTime dt;
            DateTime.TryParse(tbShimeTsuki.Text, out dt);
            DataTable dtbl = null;

            dtbl = Src_itiran(dt, tbShimeBi.Text, ICCommonQuery.GetClientCD(tbSeikyusakiNo_f), ICCommonQuery.GetClientCD(tbSeikyusakiNo_t));

            if (dtbl.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                tbShimeTsuki.Focus();
                return;
            }

            //印刷
            var rpt = new SeikyuItiranReport();

            rpt.DataSource = dtbl;

            //会社名を取得
            string compName = ICCommonQuery.GetCompanyName();
            rpt.SetCompanyName(compName);

            StoreKeyStateFkeyDupeDown(acckey);
            rpt.Run(false);
            StoreKeyStateFkeyDupeUp();
            // The summary list is shown in a modal Reports.Viewer dialog rather than through
            // ShowReportViewer.
            var v = new Reports.Viewer();
            v.viewer1.Document = rpt.Document;
            v.Text = "請求一覧表";
            v.ShowDialog();
        }

        /// <summary>
        /// Checks field rules in gdContrntsRegion first, and only if they pass does it open a
        /// connection to check the two client numbers.
        /// </summary>
        private bool Validate()
        {
            if (!ICValidatorBase.Validate(this.gdContrntsRegion))
            {
                return false;
            }
            using (var con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    //得意先間チェック
                    if (!ICCommons.IsValidNO_ClaimClient(con, tbSeikyusakiNo_f, "請求先"))
                    {
                        return false;
                    }
                    if (!ICCommons.IsValidNO_ClaimClient(con, tbSeikyusakiNo_t, "請求先"))
                    {
                        return false;
                    }
                }
                finally
                {
                    con.Close();
                }
            }

            // Reached only when both client checks pass.
            return true;
        }

        #endregion
    }
}
