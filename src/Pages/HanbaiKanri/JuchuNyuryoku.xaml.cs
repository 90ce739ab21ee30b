/*
 * Drives an order entry page that creates, changes, logically deletes and prints orders kept in
 * t_order, switching between a new mode and a change mode according to whether tbOrderNo is empty.
 * An order reaches the form through the JuchuKensaku dialog, SelectTOrder and FillData, while
 * typing an item number in new mode fills the form from SelectItemMaster instead; value-changed
 * handlers keep the sheet count, sheet area and both amounts in step with the user's edits. Saving
 * runs Validate, a confirmation box and then Insert or Update in a transaction, may print the
 * manufacturing sheet and kanban reports built from SelectTOrderAndFile, and ends with Initialize,
 * which clears the form and replaces the shared search-condition array. The button handlers share
 * the inherited _btnFlg flag and IsFKeyDupe to drop repeated clicks and function keys while an
 * action is still running.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;

using Smart.RalvaLio.ICValidators;
using Smart.RalvaLio;
using Smart.Reports;
using GrapeCity.ActiveReports;
using System;



namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// JuchuNyuryoku.xaml の相互作用ロジック
    /// </summary>
    public partial class JuchuNyuryoku : ICPage
    {
        /// <summary>
        /// Print-start flag set by the constructor: while it is true, the page opens the order
        /// search as soon as it loads and passes the flag to that dialog, and btnKensaku_Click
        /// clears it after the first search so later searches run normally.
        /// </summary>
        private bool isInsatu;
        /// <summary>
        /// Order number taken by Insert for a new order; SeizoSiyoSyo reads it only when printing
        /// in new mode, because tbOrderNo is still empty then, and resets it to an empty string
        /// once the report data has been loaded.
        /// </summary>
        private string shinkiOrderNo; //受注入力(新規登録)の場合の受注CD

        /// <summary>
        /// Static, so every instance of this page shares one array; it is handed to
        /// JuchuKensaku.ShowDialog on each search, and Initialize replaces it with a fresh
        /// ten-element array, which drops the previous search values after every save, delete or
        /// page initialisation.
        /// </summary>
        public static string[] kensakuData { get; set; } //受注検索入力された値を保持

        /// <summary>
        /// Names of the three print-flag columns produced by SelectTOrderAndFile; PrintBlob walks
        /// them in this order, and PrintNameToPath and PrintNameToItemCd map each one to its
        /// matching file path and item code columns.
        /// </summary>
        private string[] colPrintF = new string[] { "printF1", "printF2", "printF3" };


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isInsatu"></param>
        public JuchuNyuryoku(bool isInsatu)
        {
            InitializeComponent();
            // Only stored here; the value takes effect when the Loaded handler runs and the first
            // search is made.
            this.isInsatu = isInsatu;
        }


        /// <summary>
        ///  画面の初期化処理を行います。
        /// </summary>
        /// <param name="obj">
        /// 画面遷移時にパラメータが必要な場合は、通常はこちらを使用します。
        /// 但し、値が１つだけの場合は上記の引数のprmを使用しても良いです。
        /// </param>
        public override object Initialize(object obj = null)
        {
            // Putting the page into new mode first clears every field and resets the order date,
            // so a reinitialisation after a save or delete leaves an empty form ready for the next
            // order.
            this.ToSinkiModo();

            // Ten empty slots for the search dialog to fill; earlier search values are lost at
            // this point.
            kensakuData = new string[10];

            return base.Initialize(obj);
        }

        /// <summary>
        ///　画面ロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // With the print-start flag set, the search dialog opens at once, using the same path
            // as a click on the search button, so the user chooses an order before doing anything
            // else.
            if (isInsatu)
            {
                btnKensaku_Click(null, null);
            }
        }


        /// <summary>
        ///「戻る」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="e"></param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // FKey連打（画面遷移）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                // The flag is raised only for the navigation itself and cleared in the finally
                // block straight away, since leaving the page needs no protection against queued
                // clicks.
                this.NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        ///「削除」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSakujo_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // ★ここから独自部分（ボタン処理）
                // ウェイトカーソル表示
                this.Cursor = Cursors.Wait;
                // FKey連打（更新系処理）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                Sakujo();
                // ★ここまで
            }
            finally
            {
                // The reset is queued on the dispatcher rather than done at once, so clicks
                // already waiting in the queue still see the flag set and are dropped instead of
                // starting a second delete.
                this.Dispatcher.BeginInvoke(new Action(() => _btnFlg = false));
                this.Cursor = Cursors.Arrow; // ウェイトカーソル非表示
            }
        }
        /// <summary>
        ///「登録」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTouroku_Click(object sender, RoutedEventArgs e)
        {
            //F1印刷消去に備えてFilter起動時の処理をBtnスコープで起動する
            this.btnTouroku.Focus();
            // F1 is passed down to SeizoSiyoSyo, which hands it to StoreKeyStateFkeyDupeDown while
            // the reports run; the save-only path never prints, so the key is not used there.
            Key acckey = Key.F1;
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // ★ここから独自部分（ボタン処理）
                // ウェイトカーソル表示
                this.Cursor = Cursors.Wait;
                // FKey連打（更新系処理）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                // false selects the save-only path: Touroku validates, confirms and writes, but
                // skips the report printing.
                Touroku(false, acckey);
                // ★ここまで
            }
            finally
            {
                // Queued for the same reason as in the delete handler: a click that arrived while
                // the save was running is handled while the flag is still set.
                this.Dispatcher.BeginInvoke(new Action(() => _btnFlg = false));
                this.Cursor = Cursors.Arrow; // ウェイトカーソル非表示
            }
        }
        /// <summary>
        /// 新規or変更登録処理
        /// </summary>
        private void Touroku(bool isInsatsu, Key acckey)
        {
            // The mode is read before validation and the confirmation box, so the choice between
            // Sinki and Henko depends only on whether tbOrderNo was empty when the button was
            // pressed.
            bool isSinki = this.IsSinkiMode(); //true:新規 false:変更
            if (!this.Validate())
            {
                return;
            }
            // The two flags select the add-or-change wording of the confirmation; the third
            // argument is false because this path never deletes.
            if (!ICCommons.ShowConfirmAddModDeleteMessageBox(isSinki, !isSinki, false))
            {
                return;
            }

            // New mode inserts a row with a freshly numbered order; change mode rewrites the row
            // whose number is shown in tbOrderNo.
            if (isSinki)
            {
                Sinki(isInsatsu, acckey);
            }
            else
            {
                Henko(isInsatsu, acckey);
            }
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        private bool Validate()
        {
            // Field-level validators on the content region run first, so the database checks below
            // are only reached when every field passes its own format rules.
            if (!ICValidatorBase.Validate(this.gdContrntsRegion))
            {
                return false;
            }

            // One connection serves all database checks, which run in a fixed order and stop at
            // the first failure: client, supplier, order number, item, material, pattern division
            // and then size division.
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    if (!ICCommons.IsValidNO_Client(con, this.tbClientNO, "得意先番号")) { return false; }
                    if (!ICCommons.IsValidNO_Supplier(con, this.tbSupplierNO, "仕入先番号")) { return false; }
                    // The order check returns true for an empty order number, so in new mode it
                    // only fails when a number was typed that has no live order behind it; failure
                    // marks tbOrderNo, shows the incorrect-value message and focuses it.
                    if (!IsValidCD_Order(con)) { this.Invalid(this.tbOrderNo, "受注番号"); return false; }

                    if (!ICCommons.IsValidNO_Item(con, this.tbItemNO, "商品番号")) { return false; }
                    if (!ICCommons.IsValidNO_Materials(con, this.tbMaterialNO, "材質番号")) { return false; }

                    if (!ICCommons.IsValidDivCD(con, ICContext.DIV_TYPE.PATTERN, this.tbPatternCD, "型式区分")) { return false; }
                    // The size division is derived from whichever of the two radio buttons is
                    // checked and is checked against the IO division list, with both buttons
                    // passed so the pair can be reported together.
                    if (!ICCommons.IsValidDivCD(con, ICContext.DIV_TYPE.IO, ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo)
                        , new List<ICRadioButton>() { this.rbNaisunpo, this.rbGaisunpo }, "寸法区分"))
                    {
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
        /// 入力チェック
        /// </summary>
        private bool ValidateSakujo()
        {
            // Used only before a delete: only the order number is checked, so an order that was
            // logically deleted in the meantime stops the delete here.
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    if (!IsValidCD_Order(con)){ this.Invalid(this.tbOrderNo, "受注番号"); return false; }
                }
                finally
                {
                    con.Close();
                }
            }

            return true;
        }
        /// <summary>
        /// 入力チェック
        /// </summary>
        private void Invalid(IICControl c, string name)
        {
            // Marks the control invalid, shows the message that names the field and moves focus
            // there, so the user lands on the field to correct.
            c.IsValid = false;
            ICCommons.ShowIncorrectMessageBox(name);
            c.Focus();
        }

        /// <summary>
        /// 新規処理
        /// </summary>
        private void Sinki(bool isInsatsu, Key acckey)
        {
            // Insert returns false only when the order number collides with an existing key; any
            // other database error is rethrown and leaves the form as it was.
            if (Insert())
            {
                if (isInsatsu)
                {
                    // Printing happens before Initialize, because SeizoSiyoSyo still needs the
                    // form values and reads the stored new order number while btnSakujo is
                    // disabled.
                    SeizoSiyoSyo(acckey);
                }
                // Reinitialising clears the form and returns it to new mode before the completion
                // message appears.
                Initialize(null);
                ICCommons.ShowCompleteMessageBox();
            } else
            {
                // Shown when another save took the same MAX+1 order number first; the form keeps
                // its input so the user can save again and get the next number.
                ICCommons.ShowDupeNoMessageBox();
            }
        }

        /// <summary>
        /// 変更処理
        /// </summary>
        private void Henko(bool isInsatsu, Key acckey)
        {
            // Unlike an insert there is no duplicate case here; any database error propagates
            // after Update rolls back, and the form is not cleared.
            this.Update();
            if (isInsatsu)
            {
                SeizoSiyoSyo(acckey);
            }
            Initialize(null);
            ICCommons.ShowCompleteMessageBox();
        }

        private void HenkoAndInsatsu(Key acckey)
        {
            // Nothing is done for a new order.
            bool isHenko = this.IsHenkoMode(); //true:変更 false:新規

            if (!this.Validate())
            {
                return;
            }
            if (MessageBoxResult.OK != ICCommons.ShowConfirmModPrintMessageBox())
            {
                return;
            }

            if (isHenko)
            {
                this.Update();
                SeizoSiyoSyo(acckey);
                Initialize(null);
                ICCommons.ShowCompleteMessageBox();
            }
        }

        /// <summary>
        /// 削除処理
        /// </summary>
        private void Sakujo()
        {
            // Checks run from cheapest to most final: the order must still exist, the user must
            // confirm, and the order must have no sales or purchase records before the logical
            // delete is written.
            if (!this.ValidateSakujo())
            {
                return;
            }
            if (!ICCommons.ShowConfirmDeleteMessageBox())
            {
                return;
            }
            // Both checks use the number in tbOrderNo and block the delete with a fixed message,
            // so an order that has moved on to sales or purchasing is never marked deleted from
            // this page.
            if (ICCommonQuery.CheckUriageZumi(tbOrderNo.Text))
            {
                MessageBox.Show("売上済みの受注です、削除できません");
                return;
            }
            if (ICCommonQuery.CheckShiireZumi(tbOrderNo.Text))
            {
                MessageBox.Show("仕入済みの受注です、削除できません");
                return;
            }

            // Sets ddate on the order row; every query in this page filters on ddate IS NULL, so
            // the order disappears from searches and validation once this commits.
            this.Delete();

            this.Initialize(null);

            ICCommons.ShowCompleteMessageBox();
        }

        /// <summary>
        ///「受注検索」ボタン押下時の処理
        /// </summary>
        private void btnKensaku_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // ★ここから独自部分（ボタン処理）
                // ウェイトカーソル表示
                this.Cursor = Cursors.Wait;
                // FKey連打（更新系処理）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;

                // The current client and item numbers are passed as starting conditions, along
                // with the print-start flag and the shared search array, and the chosen order
                // comes back as a row, or null when nothing is chosen.
                DataRow r = JuchuKensaku.ShowDialog(tbClientNO.Text, tbItemNO.Text, isInsatu, kensakuData);
                // Cleared after the first search so the dialog opens in its normal form from then
                // on.
                this.isInsatu = false;
                if (r == null)
                {
                    return;
                }
                // A returned row without an order number counts as no selection, and the form is
                // left untouched.
                if (DBNull.Value == r["orderNO"])
                {
                    return;
                }

                // Old invalid marks are cleared before loading so fields flagged by an earlier
                // failed save do not stay red on the loaded order.
                ICValidatorBase.ClearIsValid(this.gdContrntsRegion);
                // The order is read again from t_order rather than taken from the search row, so
                // the form shows the stored values joined with their master numbers; filling
                // tbOrderNo switches the page into change mode.
                this.FillData(false, false, this.SelectTOrder(r["orderNO"]));
                this.tbOrderamout.Focus();

                // ★ここまで
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow; // ウェイトカーソル非表示
            }
        }
        /// <summary>
        /// Loads a live order by number together with the display numbers of its item, client,
        /// supplier and material.
        /// </summary>
        private DataRow SelectTOrder(object objOrderNo)
        {
            string orderNo = ICCommons.ObjectToString(objOrderNo);

            DataTable tOrder = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            string query;
            // Left outer joins keep the order row even when a master row is missing, in which case
            // that number column is NULL; ddate IS NULL hides logically deleted orders.
            query = @"SELECT
	 o.* 
	,i.itemNO
	,c.clientNO
	,s.supplierNO
	,m.materialNO
FROM t_order o 
	LEFT OUTER JOIN m_item      i ON o.itemCD     = i.itemCD
	LEFT OUTER JOIN m_client    c ON o.clientCD   = c.clientCD
	LEFT OUTER JOIN m_supplier  s ON o.supplierCD = s.supplierCD
	LEFT OUTER JOIN m_materials m ON o.materialCD = m.materialCD
WHERE o.ddate IS NULL AND o.orderNo = @orderNo ; ";

            cmd.AppendQuery(query);
            cmd.AddParameter("@orderNo", orderNo);
            using (SqlConnection sqlcon = ICSqlClient.CreateConnection())
            {
                sqlcon.Open();
                try
                {
                    tOrder.Load(cmd.ExecuteReader(sqlcon));
                }
                finally
                {
                    sqlcon.Close();
                }
            }
            // No match yields a detached new row whose columns all hold DBNull, so FillData
            // empties the fields instead of failing on a missing row.
            if (0 >= tOrder.Rows.Count)
            {
                return tOrder.NewRow();
            }

            return tOrder.Rows[0];
        }

        #region データベース関連の処理

        /// <summary>
        /// 商品マスタ（得意先別販売情報を含む）の取得
        /// </summary>
        private DataRow SelectItemMaster(object objItemCD, object objClientCD)
        {
            // The codes used in the query come from the text boxes through ICCommonQuery, which
            // turns the entered item and client numbers into their internal codes.
            string itemCD = ICCommonQuery.GetItemCD(this.tbItemNO);
            string clientCD = ICCommonQuery.GetClientCD(this.tbClientNO);

            DataTable mItem = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            string query;
            // The sale row is joined only for the entered client and only while live, so an item
            // without a client-specific price still returns one row; ssaleprice prefers the client
            // price, for example a sale price of 120 over a master price of 100, and falls back to
            // 100 when no sale row exists.
            query = @"
SELECT
	 item.*
    ,isale.*
	,ISNULL(isale.saleprice, item.saleprice) AS ssaleprice
	,null AS dummy
	,client.clientNO
	,supplier.supplierNO
	,materials.materialNO
    ,item.biko AS ibiko
    ,0 AS dummy
FROM m_item item
	LEFT OUTER JOIN m_item_sale isale     ON item.itemCD        = isale.itemCD AND isale.saleclientcd = @clientCD AND isale.ddate IS NULL
	LEFT OUTER JOIN m_client    client    ON isale.saleclientCD = client.clientCD
	LEFT OUTER JOIN m_supplier  supplier  ON item.supplierCD    = supplier.supplierCD
	LEFT OUTER JOIN m_materials materials ON item.materialCD    = materials.materialCD
WHERE item.ddate IS NULL
AND   item.itemCD = @itemCD ";

            cmd.AppendQuery(query);
            cmd.AddParameter("@itemCD", itemCD);
            cmd.AddParameter("@clientCD", clientCD);
            using (SqlConnection sqlcon = ICSqlClient.CreateConnection())
            {
                sqlcon.Open();
                try
                {
                    mItem.Load(cmd.ExecuteReader(sqlcon));
                }
                finally
                {
                    sqlcon.Close();
                }
            }
            if (0 >= mItem.Rows.Count)
            {
                return mItem.NewRow();
            }

            return mItem.Rows[0];
        }

        /// <summary>
        /// 受注と商品の添付ファイル情報の取得（帳票用）
        /// </summary>
        private DataTable SelectTOrderAndFile(string orderNo)
        {
            DataTable tOrder = new DataTable();
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            string query;
            // The three file joins pick distinct live attachments of the item: f1 takes the lowest
            // fileCD, f3 the highest one different from f1, and f2 a remaining one; with files 3,
            // 5 and 9, f1 is 3, f2 is 5 and f3 is 9, with two files f2 stays NULL, and with one
            // only f1 is filled.
            query = @"SELECT
	 o.* 
	,i.itemNO
	,i.sbiko
	,c.clientNO
	,c.clientname as clientname
	,c.clientshortname as clientrname
	,s.supplierNO
	,s.suppliershortname as supplierrname
	,m.materialNO
    ,m.materialname
	,d4.divname as patternname
	,d5.divname as ioname
	,f1.itemCD as itemCd1
	,f2.itemCD as itemCd2
	,f3.itemCD as itemCd3
	,f1.filename + f1.filetype as filepath1
	,f2.filename + f2.filetype as filepath2
	,f3.filename + f3.filetype as filepath3
	,f1.printF as printF1
	,f2.printF as printF2
	,f3.printF as printF3
FROM t_order o 
	LEFT OUTER JOIN m_item      i  ON o.itemCD     = i.itemCD
	LEFT OUTER JOIN m_client    c  ON o.clientCD   = c.clientCD
	LEFT OUTER JOIN m_supplier  s  ON o.supplierCD = s.supplierCD
	LEFT OUTER JOIN m_materials m  ON o.materialCD = m.materialCD
	LEFT OUTER JOIN m_div d4 ON d4.divNO = 4 AND d4.ddate IS NULL AND d4.divCD = o.patternCD
	LEFT OUTER JOIN m_div d5 ON d5.divNO = 5 AND d5.ddate IS NULL AND d5.divCD = o.IOdiv
	LEFT OUTER JOIN m_item_file f1 ON o.itemCD = f1.itemCD AND f1.ddate IS NULL AND f1.fileCD = (SELECT MIN(fileCD) FROM m_item_file WHERE o.itemCD = itemCD AND ddate IS NULL)
	LEFT OUTER JOIN m_item_file f3 ON o.itemCD = f3.itemCD AND f3.ddate IS NULL AND f3.fileCD <> f1.fileCD AND f3.fileCD = (SELECT MAX(fileCD) FROM m_item_file WHERE o.itemCD = itemCD AND ddate IS NULL)
	LEFT OUTER JOIN m_item_file f2 ON o.itemCD = f2.itemCD AND f2.ddate IS NULL AND f1.fileCD <> f2.fileCD AND f3.fileCD <> f2.fileCD AND f2.fileCD IN (SELECT fileCD FROM m_item_file WHERE o.itemCD = itemCD AND ddate IS NULL)
WHERE o.ddate IS NULL AND o.orderNo = @orderNo ; ";

            cmd.AppendQuery(query);
            cmd.AddParameter("@orderNo", orderNo);
            using (SqlConnection sqlcon = ICSqlClient.CreateConnection())
            {
                sqlcon.Open();
                try
                {
                    tOrder.Load(cmd.ExecuteReader(sqlcon));
                }
                finally
                {
                    sqlcon.Close();
                }
            }

            return tOrder;
        }

        /// <summary>
        /// 新しい受注番号の採番
        /// </summary>
        private string NewOrderNo()
        {
            // The next number is the highest existing order number plus one, for example 1024
            // gives 1025, and an empty table gives 1 through ISNULL; deleted orders still count
            // toward the maximum.
            ICSqlCommand cmd = ICSqlClient.CreateBuilder(" SELECT ISNULL(MAX(orderNO),0) + 1 FROM t_order ; ");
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

        /// <summary>
        /// 受注の新規登録
        /// </summary>
        /// <returns>false:受注番号が重複した場合</returns>
        private bool Insert()
        {
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            // The number is also kept in shinkiOrderNo so a print requested with
                            // the save can find the new row after the form is cleared.
                            string orderNo = NewOrderNo();
                            this.shinkiOrderNo = orderNo;
                            try
                            {
                                InsertOrder(tran, orderNo);
                            }
                            catch (SqlException ex)
                            {
                                // A duplicate key means another save took the same number first;
                                // the transaction is rolled back and false tells Sinki to show the
                                // duplicate-number message instead of throwing.
                                if (ICSqlClient.IsErrorDuplicateKey(ex))
                                {
                                    tran.Rollback();
                                    return false;
                                }
                                tran.Rollback();
                                throw;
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
        /// 受注テーブルへの登録
        /// </summary>
        private void InsertOrder(SqlTransaction tran, string orderno)
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder query = new StringBuilder();
            // Creation and update times come from the database server's clock, while sdate takes
            // the application's processing date.
            query.Append(" INSERT INTO t_order( orderNO,  clientCD,  itemCD,  itemname,  materialCD,  patternCD,  IOdiv,  length,  width,  height,  sheetwidth,  sheetstream,  sheetcut,  buyprice,  supplierCD,  orderamout,  sheetamount,  price,  sheetm2,  sdate,  biko,  uritekiyou,  orderdate,  deliverydate,  kingaku,  buykingaku, cdate    ,  udate ) ");
            query.Append(" VALUES             (@orderNO, @clientCD, @itemCD, @itemname, @materialCD, @patternCD, @IOdiv, @length, @width, @height, @sheetwidth, @sheetstream, @sheetcut, @buyprice, @supplierCD, @orderamout, @sheetamount, @price, @sheetm2, @sdate, @biko, @uritekiyou, @orderdate, @deliverydate, @kingaku, @buykingaku, GETDATE(), GETDATE()) ; ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@orderNO", orderno);
            // Client, item, material and supplier are stored as internal codes looked up from the
            // entered numbers, while the pattern code and amounts are stored as typed.
            cmd.AddParameter("@clientCD", ICCommonQuery.GetClientCD(this.tbClientNO));
            cmd.AddParameter("@itemCD", ICCommonQuery.GetItemCD(this.tbItemNO));
            cmd.AddParameter("@itemname", this.tbItemname.Text);
            cmd.AddParameter("@materialCD", ICCommonQuery.GetMaterialsCD(this.tbMaterialNO));
            cmd.AddParameter("@patternCD", this.tbPatternCD.Text);
            cmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            cmd.AddParameter("@length", this.tbLength.NullOrIntValue());
            cmd.AddParameter("@width", this.tbWidth.NullOrIntValue());
            cmd.AddParameter("@height", this.tbHeight.NullOrIntValue());
            cmd.AddParameter("@sheetwidth", this.tbSheetwidth.NullOrIntValue());
            cmd.AddParameter("@sheetstream", this.tbSheetstream.NullOrIntValue());
            cmd.AddParameter("@sheetcut", this.tbSheetcut.NullOrIntValue());
            cmd.AddParameter("@buyprice", this.tbBuyprice.NullOrDecimalValue());
            cmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(this.tbSupplierNO));
            cmd.AddParameter("@orderamout", this.tbOrderamout.NullOrIntValue());
            cmd.AddParameter("@sheetamount", this.tbSheetamount.NullOrIntValue());
            cmd.AddParameter("@price", this.tbPrice.NullOrDecimalValue());
            cmd.AddParameter("@sheetm2", this.tbSheetm2.NullOrDecimalValue());
            // ShoriBi is the application's processing date and is written only on insert;
            // UpdateOrder leaves sdate unchanged.
            cmd.AddParameter("@sdate", ICContext.ShoriBi);
            cmd.AddParameter("@biko", this.tbBiko.Text);
            cmd.AddParameter("@uritekiyou", this.tbUritekiyou.Text);
            cmd.AddParameter("@orderdate", this.tbOrderdate.Text);
            cmd.AddParameter("@deliverydate", this.tbDeliveryDate.Text);
            cmd.AddParameter("@kingaku", this.tbKingaku.Text);
            cmd.AddParameter("@buykingaku", this.tbBuyKingaku.Text);
            cmd.ExecuteNonQuery(tran);
        }

        /// <summary>
        /// 受注の変更登録
        /// </summary>
        private void Update()
        {
            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    using (SqlTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            // Runs a single statement inside a transaction, so a failure leaves
                            // the stored order unchanged and the exception reaches the caller.
                            UpdateOrder(tran);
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
        }

        /// <summary>
        /// 受注テーブルの更新
        /// </summary>
        private void UpdateOrder(SqlTransaction tran)
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder query = new StringBuilder();
            query.Append(" UPDATE t_order SET ");
            query.Append(" clientCD = @clientCD, itemCD = @itemCD, itemname = @itemname, materialCD = @materialCD,  patternCD = @patternCD");
            query.Append(" , IOdiv = @IOdiv, length = @length, width = @width, height = @height, sheetwidth = @sheetwidth, sheetstream = @sheetstream, sheetcut = @sheetcut");
            query.Append(" , buyprice = @buyprice, supplierCD = @supplierCD, orderamout = @orderamout, sheetamount = @sheetamount");
            query.Append(" , price = @price, sheetm2 = @sheetm2, biko = @biko, uritekiyou = @uritekiyou, orderdate = @orderdate,  deliverydate = @deliverydate,  kingaku = @kingaku, buykingaku = @buykingaku ");
            // ddate is set back to NULL along with the new values, so the update also leaves the
            // row undeleted.
            query.Append(" , udate = GETDATE(), ddate = null ");
            query.Append(" WHERE orderNO = @orderNO ; ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@orderNO", this.tbOrderNo.Text);
            cmd.AddParameter("@clientCD", ICCommonQuery.GetClientCD(this.tbClientNO));
            cmd.AddParameter("@itemCD", ICCommonQuery.GetItemCD(this.tbItemNO));
            cmd.AddParameter("@itemname", this.tbItemname.Text);
            cmd.AddParameter("@materialCD", ICCommonQuery.GetMaterialsCD(this.tbMaterialNO));
            cmd.AddParameter("@patternCD", this.tbPatternCD.Text);
            cmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            cmd.AddParameter("@length", this.tbLength.NullOrIntValue());
            cmd.AddParameter("@width", this.tbWidth.NullOrIntValue());
            cmd.AddParameter("@height", this.tbHeight.NullOrIntValue());
            cmd.AddParameter("@sheetwidth", this.tbSheetwidth.NullOrIntValue());
            cmd.AddParameter("@sheetstream", this.tbSheetstream.NullOrIntValue());
            cmd.AddParameter("@sheetcut", this.tbSheetcut.NullOrIntValue());
            cmd.AddParameter("@buyprice", this.tbBuyprice.NullOrDecimalValue());
            cmd.AddParameter("@supplierCD", ICCommonQuery.GetSupplierCD(this.tbSupplierNO));
            cmd.AddParameter("@orderamout", this.tbOrderamout.NullOrIntValue());
            cmd.AddParameter("@sheetamount", this.tbSheetamount.NullOrIntValue());
            cmd.AddParameter("@price", this.tbPrice.NullOrDecimalValue());
            cmd.AddParameter("@sheetm2", this.tbSheetm2.NullOrDecimalValue());
            cmd.AddParameter("@biko", this.tbBiko.Text);
            cmd.AddParameter("@uritekiyou", this.tbUritekiyou.Text);
            cmd.AddParameter("@orderdate", this.tbOrderdate.Text);
            cmd.AddParameter("@deliverydate", this.tbDeliveryDate.Text);
            cmd.AddParameter("@kingaku", this.tbKingaku.Text);
            cmd.AddParameter("@buykingaku", this.tbBuyKingaku.Text);
            cmd.ExecuteNonQuery(tran);
        }

        /// <summary>
        /// 受注の削除（論理削除）
        /// </summary>
        private void Delete()
        {
            ICSqlCommand cmd = ICSqlClient.CreateBuilder();
            StringBuilder query = new StringBuilder();
            query.Append(" UPDATE t_order SET ");
            // A logical delete: the row stays in t_order and only gains a deletion time, keeping
            // order numbers unique for NewOrderNo's MAX+1.
            query.Append("   udate = GETDATE(), ddate = GETDATE() ");
            query.Append(" WHERE orderNO = @orderNO ; ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("orderNO", this.tbOrderNo.Text);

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
        }

        /// <summary>
        /// 商品マスタの登録または更新
        /// </summary>
        private string InsertOrUpdateItem(SqlTransaction tran, bool isMitsumori)
        {
            string itemCD = this.tbItemNO.Text;
            string clientCD = this.tbClientNO.Text;

            // With the quotation flag set, the item number is returned unchanged and no master
            // tables are written.
            if (isMitsumori)
            {
                return itemCD;
            }

            // Both master tables are locked for the rest of the transaction before any number is
            // read, so the MAX+1 item code in InsertItem cannot be taken by another transaction
            // that uses the same lock.
            ItemLock(tran);

            // An empty item number means a new item: a code is numbered and a sale row is added
            // for the client; otherwise the existing item and its client sale row are rewritten.
            if (string.IsNullOrEmpty(itemCD))
            {
                itemCD = InsertItem(tran);
                InsertItemSale(tran, itemCD, clientCD);
                return itemCD;
            }

            UpdateItem(tran, itemCD);
            UpdateItemSale(tran, itemCD, clientCD);
            return itemCD;
        }

        /// <summary>
        /// 商品マスタのテーブルロック
        /// </summary>
        private void ItemLock(SqlTransaction tran)
        {
            // The rows are loaded into throwaway tables only so the locking reads run to
            // completion; TABLOCK with UPDLOCK and SERIALIZABLE holds the whole table until commit
            // or rollback.
            new DataTable().Load(new ICSqlCommand(" SELECT itemCD FROM m_item WITH(SERIALIZABLE, UPDLOCK, TABLOCK) ; ").ExecuteReader(tran));
            new DataTable().Load(new ICSqlCommand(" SELECT itemCD FROM m_item_sale WITH(SERIALIZABLE, UPDLOCK, TABLOCK) ; ").ExecuteReader(tran));
        }

        /// <summary>
        /// 商品マスタへの登録
        /// </summary>
        private string InsertItem(SqlTransaction tran)
        {
            // Numbered inside the locked transaction: a highest code of 57 gives 58, and an empty
            // table gives 1.
            string itemCD = ICCommons.ObjectToString(new ICSqlCommand(" SELECT ISNULL(MAX(itemCD), 0) + 1 FROM m_item ; ").ExecuteScalar(tran));

            ICSqlCommand cmd = new ICSqlCommand();
            StringBuilder query = new StringBuilder();
            query.Append(" INSERT INTO m_item( itemCD,  itemname,  saleprice,  materialCD,  patternCD,  IOdiv,  length,  width,  height,  sheetwidth,  sheetstream,  sheetcut,  buyprice,  supplierCD,  buyamout,  lastsaledate,  lastorderdate,  cdate ) ");
            query.Append("             values(@itemCD, @itemname, @saleprice, @materialCD, @patternCD, @IOdiv, @length, @width, @height, @sheetwidth, @sheetstream, @sheetcut, @buyprice, @supplierCD, @buyamout, @lastsaledate, @lastorderdate, GETDATE() ) ; ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@itemCD", itemCD);
            cmd.AddParameter("@itemname", this.tbItemname.Text);
            cmd.AddParameter("@saleprice", this.tbPrice.DecimalValue());
            cmd.AddParameter("@materialCD", this.tbMaterialNO.Text);
            cmd.AddParameter("@patternCD", this.tbPatternCD.Text);
            cmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            cmd.AddParameter("@length", this.tbLength.NullOrIntValue());
            cmd.AddParameter("@width", this.tbWidth.NullOrIntValue());
            cmd.AddParameter("@height", this.tbHeight.NullOrIntValue());
            cmd.AddParameter("@sheetwidth", this.tbSheetwidth.NullOrIntValue());
            cmd.AddParameter("@sheetstream", this.tbSheetstream.NullOrIntValue());
            cmd.AddParameter("@sheetcut", this.tbSheetcut.NullOrIntValue());
            cmd.AddParameter("@buyprice", this.tbBuyprice.NullOrDecimalValue());
            cmd.AddParameter("@supplierCD", this.tbSupplierNO.Text);
            cmd.AddParameter("@buyamout", this.tbSheetamount.NullOrIntValue());
            cmd.AddParameter("@lastsaledate", null);
            cmd.AddParameter("@lastorderdate", null);
            cmd.ExecuteNonQuery(tran);

            return itemCD;
        }

        /// <summary>
        /// 商品販売マスタへの登録
        /// </summary>
        private void InsertItemSale(SqlTransaction tran, string itemCD, string clientCD)
        {
            ICSqlCommand cmd = new ICSqlCommand();
            StringBuilder query = new StringBuilder();
            query.Append(" INSERT INTO m_item_sale( itemCD,  saleclientCD,  saleamout,  saleprice,  pricechangedate,  lastsaledate,  cdate ) ");
            query.Append("                 VALUES (@itemCD, @saleclientCD, @saleamout, @saleprice, @pricechangedate, @lastsaledate, GETDATE() ) ; ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@itemCD", itemCD);
            cmd.AddParameter("@saleclientCD", clientCD);
            cmd.AddParameter("@saleamout", this.tbOrderamout.NullOrIntValue());
            cmd.AddParameter("@saleprice", this.tbPrice.NullOrDecimalValue());
            cmd.AddParameter("@pricechangedate", null);
            cmd.AddParameter("@lastsaledate", null);
            cmd.ExecuteNonQuery(tran);
        }

        /// <summary>
        /// 商品マスタの更新
        /// </summary>
        private void UpdateItem(SqlTransaction tran, string itemCD)
        {
            ICSqlCommand cmd = new ICSqlCommand();
            StringBuilder query = new StringBuilder();
            query.Append(" UPDATE m_item SET ");
            query.Append("   itemname  = @itemname ");
            query.Append(" , materialCD = @materialCD ");
            query.Append(" , patternCD  = @patternCD ");
            query.Append(" , IOdiv      = @IOdiv ");
            query.Append(" , length     = @length ");
            query.Append(" , width      = @width ");
            query.Append(" , height     = @height ");
            query.Append(" , sheetwidth  = @sheetwidth ");
            query.Append(" , sheetstream = @sheetstream ");
            query.Append(" , sheetcut   = @sheetcut ");
            query.Append(" , buyprice   = @buyprice ");
            query.Append(" , supplierCD = @supplierCD ");
            query.Append(" , buyamout   = @buyamout ");
            query.Append(" , udate     = GETDATE() ");
            query.Append(" , ddate     = null ");
            query.Append(" WHERE itemCD = @itemCD ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@itemCD", itemCD);
            cmd.AddParameter("@itemname", this.tbItemname.Text);
            cmd.AddParameter("@materialCD", this.tbMaterialNO.Text);
            cmd.AddParameter("@patternCD", this.tbPatternCD.Text);
            cmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            cmd.AddParameter("@length", this.tbLength.NullOrIntValue());
            cmd.AddParameter("@width", this.tbWidth.NullOrIntValue());
            cmd.AddParameter("@height", this.tbHeight.NullOrIntValue());
            cmd.AddParameter("@sheetwidth", this.tbSheetwidth.NullOrIntValue());
            cmd.AddParameter("@sheetstream", this.tbSheetstream.NullOrIntValue());
            cmd.AddParameter("@sheetcut", this.tbSheetcut.NullOrIntValue());
            cmd.AddParameter("@buyprice", this.tbBuyprice.NullOrDecimalValue());
            cmd.AddParameter("@supplierCD", this.tbSupplierNO.Text);
            cmd.AddParameter("@buyamout", this.tbSheetamount.NullOrIntValue());
            cmd.ExecuteNonQuery(tran);
        }

        /// <summary>
        /// 商品販売マスタの更新（未登録なら登録）
        /// </summary>
        private void UpdateItemSale(SqlTransaction tran, string itemCD, string clientCD)
        {
            ICSqlCommand countCmd = new ICSqlCommand(" SELECT count(*) FROM m_item_sale WHERE itemCD = @itemCD AND saleclientCD = @saleclientCD ");
            countCmd.AddParameter("@itemCD", itemCD);
            countCmd.AddParameter("@saleclientCD", clientCD);
            // COUNT(*) returns an int, so a result of 0 means no sale row exists for this item and
            // client yet, and one is inserted instead of updated.
            if (1 > (int)countCmd.ExecuteScalar(tran))
            {
                InsertItemSale(tran, itemCD, clientCD);
                return;
            }

            ICSqlCommand cmd = new ICSqlCommand();
            StringBuilder query = new StringBuilder();
            query.Append(" UPDATE m_item_sale SET ");
            query.Append("   saleamout = @saleamout ");
            query.Append(" , saleprice = @saleprice ");
            query.Append(" , udate     = GETDATE() ");
            query.Append(" , ddate     = null ");
            query.Append(" WHERE ");
            query.Append("     itemCD       = @itemCD ");
            query.Append(" AND saleclientCD = @saleclientCD ");
            cmd.AppendQuery(query.ToString());
            cmd.AddParameter("@itemCD", itemCD);
            cmd.AddParameter("@saleclientCD", clientCD);
            cmd.AddParameter("@saleamout", this.tbOrderamout.NullOrIntValue());
            cmd.AddParameter("@saleprice", this.tbPrice.NullOrDecimalValue());
            cmd.ExecuteNonQuery(tran);
        }

        #endregion

        /// <summary>
        ///「クリア」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // ★ここから独自部分（ボタン処理）
                // FKey連打（更新系処理）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;
                // Returning to new mode clears every field, so the order on screen is dropped
                // without being saved.
                this.ToSinkiModo();   //　新規モードに遷移
                this.tbClientNO.Focus();
                // ★ここまで
            }
            finally
            {
                _btnFlg = false;
            }
        }
        /// <summary>
        ///「印刷」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInsatsu_Click(object sender, RoutedEventArgs e)
        {
            //F1印刷消去に備えてFilter起動時の処理をBtnスコープで起動する
            this.btnInsatsu.Focus();
            // Same F1 code as the save button, here used when the reports run after the save.
            Key acckey = Key.F1;
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // ★ここから独自部分（ボタン処理）
                // ウェイトカーソル表示
                this.Cursor = Cursors.Wait;

                if (_btnFlg)
                {
                    return;
                }

                try
                {
                    // FKey連打（更新系処理）防止機能
                    if (this.IsFKeyDupe())
                    {
                        return;
                    }

                    _btnFlg = true;

                    // true selects save-and-print: after a successful insert or update,
                    // SeizoSiyoSyo builds and shows the reports before the form is cleared.
                    Touroku(true, acckey);
                    // ★ここまで
                }
                finally
                {
                    this.Dispatcher.BeginInvoke(new Action(() => _btnFlg = false));
                }
            }
            finally
            {
                _btnFlg = false;
                this.Cursor = Cursors.Arrow; // ウェイトカーソル非表示
            }
        }

        /// <summary>
        ///「計算」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btKeisan_Click(object sender, RoutedEventArgs e)
        {
            // Stops before any calculation when the material, size, size division or pattern
            // inputs fail the checks the calculation needs.
            if (!this.CalcValidation())
            {
                return;
            }

            // The pattern, size division, three dimensions and material division determine the
            // blank sheet width, the sheet length in the flow direction and how many pieces are
            // cut from one sheet.
            var r = Juchu_SekkeiCalc.CalcSheetCal(
                this.tbPatternCD.IntValue(), ICContext.ISunpoDiv(this.rbNaisunpo, this.rbGaisunpo),
                this.tbLength.IntValue(), this.tbWidth.IntValue(), this.tbHeight.IntValue(),
                this.tbMaterialDiv.IntValue()
                );

            this.tbSheetwidth.ICSetValue(r.kodachiSheetSunpoHaba);
            this.tbSheetstream.ICSetValue(r.kodachiSheetSunpoNagare);
            this.tbSheetcut.ICSetValue(string.Empty);
            // Emptying the box before writing the new cut count makes the value change twice, even
            // when the new count equals the one already shown.
            this.tbSheetcut.ICSetValue(r.chodori);

            // 原紙M2
            decimal sheetM2 = Juchu_SekkeiCalc.CalcSheetM2(this.tbSheetwidth.IntValue(), this.tbSheetstream.IntValue()
                , this.tbSheetamount.IntValue());
            // Area in square metres from width, stream and sheet count in millimetres: 1200 by 800
            // with 334 sheets gives 320.64.
            this.tbSheetm2.ICSetValue(sheetM2);

            this.tbBuyprice.Focus();
        }

        /// <summary>
        /// 取引先検索ボタン
        /// </summary>
        private void btnTokuisaki_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // FKey連打（画面遷移）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;

                ICCommons.ShowDialogTokuisakiKensaku(tbClientNO);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 上キーダウン押下時の処理
        /// </summary>
        private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
        {
            // In change mode the client search button is disabled, so the up key does not open the
            // dialog and the loaded order's client cannot be swapped.
            if (ICCommons.IsKeyDown_Up(e))
            {
                if (this.btnTokuisaki.IsEnabled)
                {
                    ICCommons.ShowDialogTokuisakiKensaku(tbClientNO);
                }
            }

        }

        /// <summary>
        /// 商品検索ボタン
        /// </summary>
        private void btnShohin_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // FKey連打（画面遷移）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;

                ICCommons.ShowDialogSyohinKensaku(tbItemNO);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 上キーダウン押下時の処理
        /// </summary>
        private void tbItemNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                if (this.btnShohin.IsEnabled)
                {
                    ICCommons.ShowDialogSyohinKensaku(tbItemNO);
                }
            }
        }

        /// <summary>
        /// 材質検索ボタン
        /// </summary>
        private void btnZaishitsu_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // FKey連打（画面遷移）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;

                ICCommons.ShowDialogZaishitsuKensaku(tbMaterialNO);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 上キーダウン押下時の処理
        /// </summary>
        private void tbMaterialNO_KeyUp(object sender, KeyEventArgs e)
        {
            // Material and supplier stay editable in both modes, so their up-key searches run
            // without checking a button state.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogZaishitsuKensaku(tbMaterialNO);
            }


        }

        /// <summary>
        /// 仕入先検索ボタン
        /// </summary>
        private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
        {
            // 連続クリック防止機能によるすり抜け対策
            if (_btnFlg)
            {
                return;
            }

            try
            {
                // FKey連打（画面遷移）防止機能
                if (this.IsFKeyDupe())
                {
                    return;
                }

                _btnFlg = true;

                ICCommons.ShowDialogShiiresakiKensaku(tbSupplierNO);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 上キーダウン押下時の処理
        /// </summary>
        private void tbSupplierNO_KeyUp(object sender, KeyEventArgs e)
        {
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogShiiresakiKensaku(tbSupplierNO);
            }
        }



        /// <summary>
        /// ヘッダーの「戻る」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        ///「ヘルプ」ボタン押下時の処理
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // The help location comes from application configuration and is opened through the
                // shell with its default handler.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        #region テキスト関連の処理

        /// <summary>
        ///「得意先番号」押下時の処理
        /// </summary>
        private void tbClientCD_ICValueChanged(object sender, EventArgs e)
        {
            // Fills the client short name beside the number each time the number changes.
            ICCommonQuery.SetClientRName(tbClientNO, tbClientName);
        }

        /// <summary>
        ///　「商品番号」押下時の変更処理
        /// </summary>
        private void tbItemCD_ICValueChanged(object sender, EventArgs e)
        {
            // A disabled delete button marks new mode, so only a new order is prefilled from the
            // item master; in change mode the item box is read-only and the stored order values
            // are kept.
            if (!this.btnSakujo.IsEnabled)
            {
                FillData(true, true, this.SelectItemMaster(tbItemNO.Text, tbClientNO.Text));
            }
        }

        /// <summary>
        ///「仕入先番号」押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSupplierCD_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetSupplierRName(tbSupplierNO, tbSupplierName);
        }


        /// <summary>
        ///「材質番号」押下時の処理
        /// </summary>
        private void tbMaterialCD_ICValueChanged(object sender, EventArgs e)
        {
            // Writes the material name and the material division from the material master.
            ICCommonQuery.SetMaterialsName(tbMaterialNO, tbMaterialCDName, tbMaterialDiv);
            // Writes the division back through ICSetValue, the setter used for every other field
            // on this page, after SetMaterialsName has filled its text.
            tbMaterialDiv.ICSetValue(tbMaterialDiv.Text);
        }

        /// <summary>
        ///「断裁番号」押下時の処理
        /// </summary>
        private void tbDansyuNO_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDansyuName(tbMaterialDiv, tbDansyuName);
        }

        /// <summary>
        /// 「型式」押下時の処理
        /// </summary>
        private void tbPatternCD_ICValueChanged(object sender, EventArgs e)
        {
            ICCommonQuery.SetDivName(ICContext.DIV_TYPE.PATTERN, tbPatternCD, tbPatternCDName);
        }

        #endregion

        /// <summary>
        /// 画面への値の設定
        /// </summary>
        /// <param name="isRireki"></param>
        /// <param name="fromMaster"></param>
        /// <param name="r"></param>
        private void FillData(bool isRireki, bool fromMaster, System.Data.DataRow r)
        {
            // isRireki is true when the row comes from the item master; the order date and
            // delivery date are then kept as the user entered them.
            if (!isRireki)
            {
                this.tbOrderdate.ICSetValue(r[fromMaster ? "orderdate" : "orderdate"]);
            }
            // From the item master this maps to a dummy column, so the order number is filled with
            // a placeholder instead of item data and the page stays in new mode.
            this.tbOrderNo.ICSetValue(r[fromMaster ? "dummy" : "orderNO"]);
            // A loaded order always shows its own client. From the item master, a client already
            // entered is kept and the client from the item's sale row is only used when the box
            // is empty.
            if (!fromMaster || string.IsNullOrEmpty(tbClientNO.Text))
            { //得意先に値がなければ商品マスタの得意先登録値を採用する。
                this.tbClientNO.ICSetValue(r[fromMaster ? "clientNO" : "clientNO"]);
            }
            this.tbItemNO.ICSetValue(r[fromMaster ? "itemNO" : "itemNO"]);
            this.tbItemname.ICSetValue(r[fromMaster ? "itemname" : "itemname"]);
            this.tbPatternCD.ICSetValue(r[fromMaster ? "patternCD" : "patternCD"]);
            // "0" checks the inside-size button and "1" the outside-size button; any other value,
            // including an empty one, leaves both unchecked.
            string sunpoDiv = r[fromMaster ? "IOdiv" : "IOdiv"].ToString();
            this.rbNaisunpo.IsChecked = "0".Equals(sunpoDiv);
            this.rbGaisunpo.IsChecked = "1".Equals(sunpoDiv);
            this.tbLength.ICSetValue(r[fromMaster ? "length" : "length"]);
            this.tbWidth.ICSetValue(r[fromMaster ? "width" : "width"]);
            this.tbHeight.ICSetValue(r[fromMaster ? "height" : "height"]);
            this.tbMaterialNO.ICSetValue(r[fromMaster ? "materialNO" : "materialNO"]);
            // Set through Text instead of ICSetValue; DBNull and NULL become an empty string
            // through ToString.
            this.tbOrderamout.Text = r[fromMaster ? "dummy" : "orderamout"].ToString();
            if (!isRireki)
            {
                this.tbDeliveryDate.ICSetValue(r[fromMaster ? "dummy" : "deliverydate"]);
            }
            // From the item master the client price from the sale row is used when present, and
            // the item's own price otherwise.
            this.tbPrice.ICSetValue(r[fromMaster ? "ssaleprice" : "price"]);
            this.tbBiko.ICSetValue(r[fromMaster ? "dummy" : "biko"]);
            this.tbUritekiyou.ICSetValue(r[fromMaster ? "dummy" : "uritekiyou"]);
            this.tbSupplierNO.ICSetValue(r[fromMaster ? "supplierNO" : "supplierNO"]);
            this.tbSheetwidth.ICSetValue(r[fromMaster ? "sheetwidth" : "sheetwidth"]);
            this.tbSheetstream.ICSetValue(r[fromMaster ? "sheetstream" : "sheetstream"]);
            this.tbSheetcut.Text = r[fromMaster ? "sheetcut" : "sheetcut"].ToString();
            // An order stores its own sheet count, while the item master supplies its purchase
            // amount, which the master branch below replaces with a recalculated count.
            this.tbSheetamount.ICSetValue(r[fromMaster ? "buyamout" : "sheetamount"]);
            this.tbBuyprice.ICSetValue(r[fromMaster ? "buyprice" : "buyprice"]);
            this.tbSheetm2.ICSetValue(r[fromMaster ? "dummy" : "sheetm2"]);
            this.tbKingaku.ICSetValue(r[fromMaster ? "dummy" : "kingaku"]);
            this.tbBuyKingaku.ICSetValue(r[fromMaster ? "dummy" : "buykingaku"]);
            // Master data carries no order quantity, so the sheet count, area and both amounts are
            // recalculated here; a quantity of 1000 with 3 pieces per sheet gives 1000/3 = 333.33,
            // rounded up to 334, and a cut count below 1 is treated as 1.
            if (fromMaster)
            {
                //マスター値のみを算出
                this.tbSheetamount.ICSetValue(Math.Ceiling(this.tbOrderamout.DecimalValue() / Math.Max(this.tbSheetcut.DecimalValue(), 1)));
                // Width times stream times sheet count, divided by 1,000,000 to turn square
                // millimetres into square metres.
                this.tbSheetm2.ICSetValue(this.tbSheetwidth.DecimalValue() * this.tbSheetstream.DecimalValue() * this.tbSheetamount.DecimalValue() / 1000000);
                KeisanJuchuKingaku();
                KeisanShiireKingaku();
            }
        }

        /// <summary>
        /// 受注Noの変更処理
        /// 　受注Noの値によって、
        /// 　「削除」と「商品番号」のボタンのIsEnableDをセットする。
        /// </summary>
        private void tbOrderNo_ICValueChanged(object sender, EventArgs e)
        {
            // Any change of the order number decides the mode: an empty box means new mode, which
            // also clears the form, and a filled box enables deletion and locks client and item.
            if (this.IsSinkiMode())
            {
                this.ToSinkiModo();
            }
            else
            {
                this.ToHenkoMode();
            }
        }

        /// <summary>仕入予定数量セットする。
        /// 仕入予定数量[受注数量/カット枚数を小数点切り上げ]
        /// </summary>
        private void tbSheetcut_ICValueChanged(object sender, EventArgs e)
        {
            //受注数量
            if ("".Equals(this.tbOrderamout.Text))
            {
                this.tbSheetamount.ICSetValue(null);
                return;
            }
            //カット数量
            if ("".Equals(this.tbSheetcut.Text))
            {
                this.tbSheetamount.ICSetValue(null);
                return;
            }

            decimal orderAmount = this.tbOrderamout.DecimalValue();
            decimal sheetCut = this.tbSheetcut.DecimalValue();
            // Quantities or cut counts below 1 leave the sheet count empty rather than dividing by
            // zero or producing a negative count.
            if (1 > orderAmount || 1 > sheetCut)
            {
                this.tbSheetamount.ICSetValue(null);
                return;
            }

            // Rounded up so partial sheets count as whole ones: 1000 ordered at 6 per sheet gives
            // 166.67, shown as 167.
            this.tbSheetamount.ICSetValue(Math.Ceiling(orderAmount / sheetCut));
        }

        /// <summary>
        /// 「受注数」のtextChanged時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbOrderamout_ICValueChanged(object sender, EventArgs e)
        {
            // Order matters: the sheet count is recalculated first because the purchase amount
            // multiplies it, and the order amount comes last because KeisanShiireSu empties
            // tbKingaku before returning.
            this.KeisanShiireSu(); //仕入可能数を計算
            this.KeisanShiireKingaku();
            this.KeisanJuchuKingaku();
        }

        /// <summary>
        /// The purchase amount depends on the unit buy price and the sheet count, so a change to
        /// either one recalculates it.
        /// </summary>
        private void tbBuyprice_ICValueChanged(object sender, EventArgs e)
        {
            this.KeisanShiireKingaku();
        }

        private void tbSheetamount_ICValueChanged(object sender, EventArgs e)
        {
            this.KeisanShiireKingaku();
        }

        /// <summary>
        /// 「受注数」ゴットフォーカスでの選択処理
        /// </summary>
        private void tb_amo_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text on focus lets the next keystroke replace the quantity
            // instead of being appended to it.
            if(sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }


        /// <summary>
        /// 「受注額」変更での選択処理
        /// </summary>
        private void tbOrderamout_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 計算での入力チェック
        /// </summary>
        private bool CalcValidation()
        {
            // Earlier invalid marks are cleared first so only the calculation inputs that fail now
            // are shown as invalid.
            ICValidatorBase.ClearIsValid(this.gdContrntsRegion);

            return Juchu_SekkeiCalc.InputValidate(this.tbMaterialNO, this.tbHeight, this.tbWidth, this.tbLength
                 , this.rbNaisunpo, this.rbGaisunpo, this.tbPatternCD);
        }

        /// <summary>
        /// 各画面遷移ボタン押下時の受注番号存在チェック処理（F1～F12）
        /// </summary>
        private bool IsValidCD_Order(SqlConnection con)
        {
            // An empty number passes because new mode has no order yet; a filled number must match
            // exactly one live row, with logically deleted orders not counting.
            if (string.IsNullOrEmpty(this.tbOrderNo.Text))
            {
                // 空（課題追加NOでチェック不要の場合）
                return true;
            }
            else
            {
                return ICCommons.IsValidNO(con
                    , " SELECT COUNT(*) FROM t_order WHERE ddate IS NULL AND orderNO=@NO ; ", this.tbOrderNo.Text);
            }
        }

        /// <summary>
        /// 新規処理か
        /// </summary>
        private bool IsSinkiMode()
        {
            // The only test of the mode anywhere in this page is whether tbOrderNo is empty;
            // nothing else is stored.
            return string.IsNullOrEmpty(this.tbOrderNo.Text);
        }

        /// <summary>
        /// 変更処理か
        /// </summary>
        private bool IsHenkoMode()
        {
            return !this.IsSinkiMode();
        }

        /// <summary>
        /// 新規モードへ
        /// </summary>
        private void ToSinkiModo()
        {
            // Clearing the content region also empties tbOrderNo, so after this call IsSinkiMode
            // returns true.
            ICCommons.ClearRecur(this.gdContrntsRegion);
            this.tbOrderdate.ICSetValue(ICContext.ShoriBi); //新規なら日付の初期値
            this.rbNaisunpo.IsChecked = true;

            ICCommons.SetIsEnabledRecur(this.gdContrntsRegion, true);
            this.tbClientNO.Focus();
            // New mode disables delete and unlocks client and item so they can be picked, typed or
            // searched.
            this.btnSakujo.IsEnabled = false;
            this.btnShohin.IsEnabled = true;
            this.tbItemNO.IsReadOnly = false;
            this.btnTokuisaki.IsEnabled = true;
            this.tbClientNO.IsReadOnly = false;

            this.lbPageTitleControl.Content = " 受 注 入 力 (新規登録) ";
        }

        /// <summary>
        /// 変更＆削除モードへ
        /// </summary>
        private void ToHenkoMode()
        {
            ICCommons.SetIsEnabledRecur(this.gdContrntsRegion, true);
            // Focus is queued on the dispatcher so it is applied after the current event, such as
            // loading an order, has finished changing the fields.
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.tbClientNO.Focus();
            }));
            this.btnSakujo.IsEnabled = true;
            // A loaded order keeps its client and item: both boxes become read-only and both
            // search buttons are disabled, which also stops tbItemCD_ICValueChanged from refilling
            // the form from the item master.
            this.btnShohin.IsEnabled = false;
            this.tbItemNO.IsReadOnly = true;
            this.btnTokuisaki.IsEnabled = false;
            this.tbClientNO.IsReadOnly = true;

            this.lbPageTitleControl.Content = " 受 注 入 力 (変更・削除) ";
        }

        /// <summary>
        /// 製造仕様書・看板の印刷処理
        /// </summary>
        private void SeizoSiyoSyo(Key acckey)
        {
            DataTable dataSource;

            // An enabled delete button means change mode, where tbOrderNo still holds the number;
            // in new mode the number saved by Insert is used.
            if (this.btnSakujo.IsEnabled)
            {
                dataSource = SelectTOrderAndFile(this.tbOrderNo.Text);
            }
            else
            { //新規登録時
                dataSource = SelectTOrderAndFile(this.shinkiOrderNo);
                this.shinkiOrderNo = "";
            }

            // An order deleted or missing by the time of printing shows the no-data message and no
            // report is built.
            if (dataSource.Rows.Count == 0)
            {
                ICCommons.ShowNoDataMessageBox();
                return;
            }
            // Columns c01 to c13 take the design dimensions for each face, flap, glue margin and
            // total; cx01 and cx02 take two sums the reports use.
            dataSource.Columns.Add("c01");
            dataSource.Columns.Add("c02");
            dataSource.Columns.Add("c03");
            dataSource.Columns.Add("c04");
            dataSource.Columns.Add("c05");
            dataSource.Columns.Add("c06");
            dataSource.Columns.Add("c07");
            dataSource.Columns.Add("c08");
            dataSource.Columns.Add("c09");
            dataSource.Columns.Add("c10");
            dataSource.Columns.Add("c11");
            dataSource.Columns.Add("c12");
            dataSource.Columns.Add("c13");

            dataSource.Columns.Add("cx01");
            dataSource.Columns.Add("cx02");



            CopyDataTable(dataSource);

            Juchu_SekkeiCalc.SekkeiSunpo sekSun;
            {
                // The dimensions are calculated from the values still on the form, not from the
                // stored row, so each row of the result gets the same figures.
                foreach (DataRow dr in dataSource.Rows)
                {
                    sekSun = Juchu_SekkeiCalc.CalcSheetCal(
                        this.tbPatternCD.IntValue(), ICContext.ISunpoDiv(this.rbNaisunpo, this.rbGaisunpo),
                        this.tbLength.IntValue(), this.tbWidth.IntValue(), this.tbHeight.IntValue(),
                        this.tbMaterialDiv.IntValue()
                        );

                    dr["c01"] = sekSun.c01_men1;
                    dr["c02"] = sekSun.c02_men2;
                    dr["c03"] = sekSun.c03_men3;
                    dr["c04"] = sekSun.c04_men4;
                    dr["c05"] = sekSun.c05_nagareMenChushin;
                    dr["c06"] = sekSun.c06_ueFlap;
                    dr["c07"] = sekSun.c07_takasa;
                    dr["c08"] = sekSun.c08_sitaFlap;
                    dr["c09"] = sekSun.c09_norishiro;
                    dr["c10"] = sekSun.c10_men1and2;
                    dr["c11"] = sekSun.c11_men3and4;
                    dr["c12"] = sekSun.c12_nagareMenGokei;
                    dr["c13"] = sekSun.c13_habaMenGokei;

                    // Faces one and two plus the glue margin, and height plus bottom flap: for
                    // example 300 + 35 = 335 and 200 + 120 = 320.
                    dr["cx01"] = sekSun.c10_men1and2 + sekSun.c09_norishiro;
                    dr["cx02"] = sekSun.c07_takasa + sekSun.c08_sitaFlap;
                }
            }


            // Both reports read the same data table; only the manufacturing sheet also receives
            // the company name and the attached picture.
            SeizosasizusyoReport sysReport = new SeizosasizusyoReport();
            KanbanReport knReport = new KanbanReport();

            sysReport.SetDataSource(dataSource);
            knReport.SetDataSource(dataSource);

            string companyName = ICCommonQuery.GetCompanyName();
            sysReport.SetCompanyName(companyName);

            // File flags and paths are read from the first row only.
            DataRow dr_01 = dataSource.Rows[0];

            bool isFile = false;
            System.IO.FileStream stream;
            string getUlPath = this.GetUlPath();

            //printF1の値が"1"（該当商品の｢帳票設計｣使用可、開き使用不可）の商品のみ処理を行う  
            List<string> lstULPath = this.PrintBlob(dr_01, colPrintF, 1);
            // The attachment is placed in the report picture only when exactly one of the three
            // files has print flag 1 and it exists on disk; with none, several or a missing file,
            // the report falls back to its drawn layout.
            string fullName = ""; //ファイル名補正
            if (lstULPath.Count == 1)
            {
                fullName = getUlPath + lstULPath[0];
                if (!System.IO.File.Exists(fullName))
                {
                    //パスが存在するか(）
                    MessageBox.Show(fullName + "が存在しません。");
                }
                else
                {
                    isFile = true;
                }
            }

            if (isFile)
            {
                //「帳票設計」Picture1
                stream = new System.IO.FileStream(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // With an attached drawing, the built-in development drawing is hidden whatever
                // the pattern code is.
                sysReport.picture1.Image = System.Drawing.Image.FromStream(stream);
                sysReport.BisibleTenkaizu(false);

                // The F-key state is stored around both report runs and released once they finish.
                StoreKeyStateFkeyDupeDown(acckey);
                sysReport.Run(false);
                knReport.Run(false);
                StoreKeyStateFkeyDupeUp();

                stream.Close();
            }
            else
            {
                // Without an attachment, only pattern code 0 shows the built-in development
                // drawing.
                if (tbPatternCD.Text.Equals("0"))
                {
                    sysReport.BisibleTenkaizu(true);
                }
                else
                {
                    sysReport.BisibleTenkaizu(false);
                }

                StoreKeyStateFkeyDupeDown(acckey);
                sysReport.Run(false);
                knReport.Run(false);
                StoreKeyStateFkeyDupeUp();
            }

            //帳票ビューワ
            ICCommons.ShowReportViewer("製造仕様書", sysReport);
            // The manufacturing sheet viewer is shown first, then the kanban viewer.
            ICCommons.ShowReportViewer("看板", knReport);

            //「参照：開く」画像ファイルの表示
            List<string> lstAbPath = this.PrintBlob(dr_01, colPrintF, 0);

            // Files flagged 0 are not put in the report but opened one by one with their default
            // application after the viewers are shown.
            foreach (string abPath in lstAbPath)
            {
                this.File_Hyouji(getUlPath + abPath);
            }
        }

        /// <summary>
        /// printF1を含む項目を取得
        /// </summary>
        private List<string> PrintBlob(DataRow row, string[] colPrintF, int flag)
        {
            // Returns paths of the form item code, backslash, file name: itemCd1 of 120 with
            // filepath1 "zu.pdf" gives "120\zu.pdf", later prefixed with the folder from
            // GetUlPath.
            var lstPath = new List<string>();
            foreach (var item in colPrintF)
            {
                // A NULL flag means no attachment in that slot, so it is skipped.
                if (DBNull.Value != row[item])
                {
                    // The flag is parsed as an integer, so any value that is not an integer makes
                    // int.Parse throw.
                    if (int.Parse(row[item].ToString()) == flag)
                    {
                        string packPath = "";
                        //ファイル名
                        packPath += row[PrintNameToItemCd(item)];
                        // The item code names a subfolder under the upload folder, so each item's
                        // files sit in their own directory.
                        packPath += @"\";
                        //ファイルパス
                        packPath += row[(PrintNameToPath(item))].ToString();

                        lstPath.Add(packPath);
                    }
                }
            }
            return lstPath;
        }

        /// <summary>
        /// Maps a print-flag column to the path column from the same file join; names other than
        /// the three known ones give an empty string.
        /// </summary>
        private string PrintNameToPath(string colName)
        {
            var path = "";
            switch (colName)
            {
                case "printF1":
                    return path = "filepath1";
                case "printF2":
                    return path = "filepath2";
                case "printF3":
                    return path = "filepath3";
            }
            return path;
        }
        /// <summary>
        /// Same mapping as PrintNameToPath but to the item code columns itemCd1 to itemCd3.
        /// </summary>
        private string PrintNameToItemCd(string colName)
        {
            var path = "";
            switch (colName)
            {
                case "printF1":
                    return path = "itemCd1";
                case "printF2":
                    return path = "itemCd2";
                case "printF3":
                    return path = "itemCd3";
            }
            return path;
        }

        //受注入力で画像ファイルを指定した時に使用するメソッド
        #region 受注入力で画像ファイルを指定した時に使用するメソッド

        /// <summary>
        /// 受注入力で画像ファイルを指定時に取得するULPathに関するメソッド
        /// </summary>
        private string GetUlPath()
        {
            //④ULpath.configに保存されたPathを取得して、fileNameに付加する。

            StringBuilder sb = new StringBuilder("");
            //実行フォルダのULpath.configのPathを取得
            string configPath = System.IO.Path.Combine(System.Environment.CurrentDirectory,
                "ULpath.config");
            //①config自体が存在するか
            if (!System.IO.File.Exists(configPath))
            {
                // Without ULpath.config, null is returned; string concatenation treats null as
                // empty, so the built paths become relative to the current directory.
                return null;
            }

            //②configの中身を取得
            System.IO.StreamReader fs = new System.IO.StreamReader(configPath,
                                               System.Text.Encoding.GetEncoding("Shift_JIS"));
            // The file is read as Shift_JIS, and its content, without trailing line breaks,
            // becomes the folder path.
            var strTxt = fs.ReadToEnd().TrimEnd('\r', '\n');
            // Closing right after reading releases the config file before the path is used.
            fs.Close();

            //③中身からPath情報を取得
            sb.Append(strTxt);
            sb.Append(@"\");

            // The result is a folder path ending in a backslash, or null as shown above.
            return sb.ToString();
        }

        /// <summary>
        /// Downloadした画像をオープン処理
        /// </summary>
        private void File_Hyouji(string fileName)
        {
            // Errors from the shell start, such as a file type with no associated application, are
            // caught and shown as the no-data message instead of ending the print flow.
            try
            {
                // An empty name is skipped silently, without the missing-file message.
                if (string.IsNullOrEmpty(fileName))
                    return;

                //②　パスが存在するか(）  
                if (!System.IO.File.Exists(fileName))
                {
                    // A missing file is reported by its full path and skipped, and the loop in
                    // SeizoSiyoSyo goes on to the next file.
                    MessageBox.Show(fileName + "が存在しません。");
                    return;
                }

                //添付ファイルをデフォルトのアプリケーションで起動
                System.Diagnostics.Process.Start(fileName);
            }
            catch
            {
                // The catch takes any exception, so the caller never sees an error from opening an
                // attachment.
                ICCommons.ShowNoDataMessageBox();
            }
        }
        #endregion
        /// <summary>
        /// 新規にdataTableを作る(既存のものとは紐づかない)
        /// </summary>
        /// <param name="fromDt"></param>
        /// <returns></returns>
        private System.Data.DataTable CopyDataTable(System.Data.DataTable fromDt)
        {
            //②横の行
            var cloneDt = new System.Data.DataTable();
            // Builds a table detached from the source: Columns.Add with a name only creates string
            // columns, and each value is copied one column at a time.
            string colName;
            foreach (DataColumn column in fromDt.Columns)
            {
                colName = column.ColumnName;
                // A name already present is added only once, so the copy keeps one column per
                // distinct name.
                if (!cloneDt.Columns.Contains(colName))
                {
                    cloneDt.Columns.Add(colName);
                }
            }

            //③縦の行
            foreach (DataRow dr in fromDt.Rows)
            {
                var val = cloneDt.NewRow();
                foreach (DataColumn column in fromDt.Columns)
                {
                    val[column.ColumnName] = dr[column.ColumnName];
                }
                cloneDt.Rows.Add(val);
            }

            return cloneDt; //値そのものなので、削除可能
        }

        /// <summary>
        /// 計算のイベント
        /// </summary>
        private void tbPrice_ICValueChanged(object sender, EventArgs e)
        {
            // The order amount depends only on quantity and unit price, so a price change
            // recalculates it alone.
            KeisanJuchuKingaku();
        }

        /// <summary>
        /// 仕入可能数
        /// </summary>
        private void KeisanShiireSu()
        {
            // The order amount is emptied here and refilled by KeisanJuchuKingaku, which
            // tbOrderamout_ICValueChanged calls afterwards.
            this.tbKingaku.ICSetValue(string.Empty);

            if (string.IsNullOrEmpty(this.tbOrderamout.Text))
            {
                return;
            }

            // A cut count of 0 or less is replaced by 1, so 500 ordered with no cut count gives
            // 500 sheets.
            this.tbSheetamount.ICSetValue(Math.Ceiling(this.tbOrderamout.DecimalValue() / Math.Max(this.tbSheetcut.DecimalValue(), 1)));
        }

        /// <summary>
        /// Calculates the order amount as quantity times unit price, rounded up to a whole number,
        /// and leaves it empty when either input is empty.
        /// </summary>
        private void KeisanJuchuKingaku()
        {
            this.tbKingaku.ICSetValue(string.Empty);

            if (string.IsNullOrEmpty(this.tbOrderamout.Text))
            {
                return;
            }

            if (string.IsNullOrEmpty(this.tbPrice.Text))
            {
                return;
            }

            // Rounded up: 1000 at 12.3456 gives 12345.6, shown as 12346.
            this.tbKingaku.ICSetValue(Math.Ceiling(this.tbOrderamout.DecimalValue() * this.tbPrice.DecimalValue()));
        }

        /// <summary>
        /// Calculates the purchase amount as sheet count times unit buy price, rounded up, and
        /// leaves it empty when either input is empty.
        /// </summary>
        private void KeisanShiireKingaku()
        {
            this.tbBuyKingaku.ICSetValue(string.Empty);

            if (string.IsNullOrEmpty(this.tbSheetamount.Text))
            {
                return;
            }

            if (string.IsNullOrEmpty(this.tbBuyprice.Text))
            {
                return;
            }

            // 334 sheets at 45.25 gives 15113.5, rounded up to 15114.
            this.tbBuyKingaku.ICSetValue(Math.Ceiling(this.tbSheetamount.DecimalValue() * this.tbBuyprice.DecimalValue()));
        }
    }
}
