/*
 * Lets the user search past sales lines, tick some of them, and hand the ticked rows back to the
 * caller. The search button validates the input area and runs list_search, whose table gets an
 * added Boolean selected column before it is bound to selectgrid. Each tick or double-click
 * updates the sel key list, capped by linCount, and then make_selected re-queries those keys
 * through selected_search into dg_selected. The reflect button copies dg_selected's rows into
 * pr_rtn and closes the window, while both back buttons set DialogResult to false. The sel list is
 * created in the constructor and is shared by the checkbox, clear, copy and query code.
 */
namespace Smart.Pages.HanbaiKanri
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using Smart.NorlaRo;
   using Smart.RalvaLio;
   using System.Collections;
   using System.Data;
   using System.Data.SqlClient;
   using Smart.RalvaLio.ICValidators;

   /// <summary>
   /// 売上履歴.xaml の相互作用ロジック
   /// </summary>
   public partial class UriageRireki : ICPopupWindow
   {
      #region メンバ変数
      /// <summary>
      /// Keys of the ticked sales lines, each stored as a quoted string such as '1001_2' for saleno
      /// 1001 and detailsno 2; the strings are pasted into an SQL IN list as they are, and Contains
      /// checks keep them from repeating.
      /// </summary>
      private ArrayList sel;

      //親から渡される値
      private string _ps_tcd;
      public string ps_tcd
      {
         get { return this._ps_tcd; }
         set { this._ps_tcd = value; } 
      }
      private DataRow[] _pr_rtn;
      /// <summary>
      /// Rows handed back to the caller by Get_Rowsdata; it stays unassigned if the window closes
      /// through a back button or with nothing ticked.
      /// </summary>
      public DataRow[] pr_rtn
      {
         get { return this._pr_rtn; }
         set { this._pr_rtn = value; } 
      }
      private int _linCount;
      /// <summary>
      /// Upper bound on how many keys sel may hold; once sel.Count reaches it, a newly ticked box
      /// is unchecked again.
      /// </summary>
      public int linCount
      {
         get { return this._linCount; }
         set { this._linCount = value; } 
      }

      #endregion メンバ変数



      #region コントロールイベント

      #region 検索

      /// <summary>
      /// 検索ボタンのハンドラ
      /// </summary>
      #region btnKensaku_Click検索ボタンのハンドラ・btnKensaku_Click
      private void btnKensaku_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The wait cursor covers the validation and the database query, and the finally block
            // restores the arrow even if the query throws.
            this.Cursor = Cursors.Wait;
            make_list();
         }
         finally
         {
            this.Cursor = Cursors.Arrow;
         }
      }
      #endregion

      /// <summary>
      /// クリアボタンのハンドラ
      /// </summary>
      #region btnClear_Clickクリアボタンのハンドラ・btnClear_Click
      private void btnClear_Click(object sender, RoutedEventArgs e)
      {
          ICCommons.ClearRecur(this.inputArea);
          this.selectgrid.DataContext = null;
          this.dg_selected.DataContext = null;
          // Emptying sel as well as both grids keeps later ticks and the selected-rows query from
          // picking up keys that belong to the cleared search.
          this.sel.Clear();
          this.tb_tcd.Focus();
      }
      #endregion

      /// <summary>
      /// 反映ボタンのハンドラ
      /// </summary>
      #region btnHanei_Click反映ボタンのハンドラ・btnHanei_Click
      private void btnHanei_Click(object sender, RoutedEventArgs e)
      {
         // With nothing bound to the selected grid, a no-selection message is shown and the window
         // stays open.
         if (dg_selected.ItemsSource == null)
         {
            ICCommons.ShowNoSelectMessageBox("売上履歴");
            return;
         }
         Get_Rowsdata();
         // Close is called without setting DialogResult, so the caller reads the outcome from
         // pr_rtn.
         this.Close();
      }
      #endregion

      /// <summary>
      /// 戻るボタンのハンドラ
      /// </summary>
      #region btnModoru_Click戻るボタンのハンドラ・btnModoru_Click
      private void btnModoru_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = false;
      }
      #endregion

      #region 商品検索ボタンのハンドラ
      /// <summary>
      /// 商品検索ボタンのハンドラ
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnShohin_Click(object sender, RoutedEventArgs e)
      {
         ICCommons.ShowDialogSyohinKensaku(this.tb_sNO);
      }

      #region コード番号のKeyUp(F1)
      private void tbShohinNo_KeyUp(object sender, KeyEventArgs e)
      {
         // The shared key check decides whether this key-up opens the product search dialog for
         // the box that raised it.
         if (ICCommons.IsKeyDown_Up(e))
         {
            ICCommons.ShowDialogSyohinKensaku((ICTextBox)sender);
         }
      }
      #endregion
      #endregion

      #region 請求先検索ボタンのハンドラ
      /// <summary>
      /// 請求先検索ボタンのハンドラ
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnSeikyu_Click(object sender, RoutedEventArgs e)
      {
         //【共通関数】請求先検索で検索する
         ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyuNo);
      }

      #region コード番号のKeyUp(F1)
      private void tbSeikyusakiNo_KeyUp(object sender, KeyEventArgs e)
      {
         if (ICCommons.IsKeyDown_Up(e))
         {
            ICCommons.ShowDialogSeikyusakiKensaku((ICTextBox)sender);
         }
      }
      #endregion
      #endregion

      #region 得意先検索ボタンのハンドラ
      /// <summary>
      /// 得意先検索ボタンのハンドラ
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnTokui_Click(object sender, RoutedEventArgs e)
      {
         //【共通関数】得意先検索で検索する
         ICCommons.ShowDialogTokuisakiKensaku(this.tb_tcd);
      }

      #region コード番号のKeyUp(F1)
      private void tbClientNO_KeyUp(object sender, KeyEventArgs e)
      {
         if (ICCommons.IsKeyDown_Up(e))
         {
            ICCommons.ShowDialogTokuisakiKensaku((ICTextBox)sender);
         }
      }
      #endregion

      #region コード番号変更ICValueChangedイベント
      /// <summary>
      /// コード番号変更ICValueChangedイベント
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void tbTokuisakiNo_ICValueChanged(object sender, EventArgs e)
      {
         ICCommonQuery.SetClientRName(this.tb_tcd, this.tb_tokuinm);
      }
      private void tbSeikyuNo_ICValueChanged(object sender, EventArgs e)
      {
         ICCommonQuery.SetClientRNameOnly(this.tbSeikyuNo, this.tbSeikyuName);
      }
      private void tbShohinNo_ICValueChanged(object sender, EventArgs e)
      {
         // An empty product number skips the name lookup, so the name box keeps whatever text it
         // already holds.
         if (this.tb_sNO.Text.Equals(""))
         {
            return;
         }
         ICCommonQuery.SetItemName(this.tb_sNO, this.tb_sname);
      }
      #endregion
      #endregion
      #endregion

      #region テキストボックス
      private void hanten_GotFocus(object sender, RoutedEventArgs e)
      {
            // Selecting all the text on focus lets typing replace the old value; the type check
            // skips senders that are not TextBox controls.
            if(sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// The same select-all runs when mouse capture changes, so a click into the box also
        /// selects its whole text.
        /// </summary>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
      }
      #endregion

      #region チェックボックス
      /// <summary>
       /// チェックボックス
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
       private void CheckBox_Click_1(object sender, RoutedEventArgs e)
       {
           DataRowView drv = ((CheckBox)sender).DataContext as DataRowView;
           DataRow dr = drv == null ? null : drv.Row;
           // Checkboxes whose data context is not a DataRowView are ignored.
           if (dr == null)
               return;
           // The row's selected column is written before the limit check, so it already holds true
           // when the limit unchecks the box.
           dr["selected"] = ((System.Windows.Controls.CheckBox)sender).IsChecked.Value;

           if (((System.Windows.Controls.CheckBox)sender).IsChecked == true)
           {
               // Example: with linCount 6 and six keys in sel, a seventh tick is reverted and
               // neither sel nor the selected grid changes.
               if (linCount <= this.sel.Count)
               {
                   ((System.Windows.Controls.CheckBox)sender).IsChecked = false;
                   return;
               }
               // The key format must match the SQL expression in selected_search,
               // CONVERT(VARCHAR,saleno) + '_' + CONVERT(VARCHAR,detailsno), quotes included.
               if (!sel.Contains("'" + dr["saleno"].ToString() + "_" + dr["detailsno"].ToString() + "'"))
               {
                   sel.Add("'" + dr["saleno"].ToString() + "_" + dr["detailsno"].ToString() + "'");
               }
           }

           // Unchecking removes the key; ArrayList.Remove does nothing when the key is absent.
           if (((System.Windows.Controls.CheckBox)sender).IsChecked == false)
           {
               sel.Remove("'" + dr["saleno"].ToString() + "_" + dr["detailsno"].ToString() + "'");
           }
           // The selected grid is rebuilt from the database after every change, and it becomes
           // null once sel is empty.
           make_selected();
       }
       #endregion

      #endregion

      #region メソッド

      #region リストの作成・make_list
      /// <summary>
      /// リストの作成のハンドラ
      /// </summary>
      #region make_list リストの作成
      private void make_list()
      {
         // Failed validation returns before the query, so the grid keeps its previous results.
         if (!ICValidatorBase.Validate(this.inputArea))
         {
            return;
         }
         DataTable result = list_search();
         // The added column feeds the grid's checkboxes; every new row starts false, even when its
         // key is already in sel.
         result.Columns.Add("selected", typeof(System.Boolean));
         foreach (DataRow dr in result.Rows)
         {
             dr["selected"] = false;
         }
         this.selectgrid.DataContext = result;
      }
      #endregion      
      private void make_selected()
      {
          // selected_search returns null for an empty sel, which leaves the selected grid with no
          // data.
          DataTable result = selected_search();
          this.dg_selected.DataContext = result;
      }
      #endregion

      #region リストのデータ取得・Get_Rowsdata)
      /// <summary>
      /// リストのデータ取得
      /// </summary>
      #region Get_Rowsdataリストのデータ取得
      private void Get_Rowsdata()
      {
         // With no keys in sel, pr_rtn is left as it was.
         if (0 >= this.sel.Count)
         {
            return;
         }
         DataTable dt = this.dg_selected.DataContext as DataTable;
         // The rows are copied into a fresh six-slot array from index 0; slots past the last row
         // stay null.
         this.pr_rtn = new DataRow[6];
         dt.Rows.CopyTo(this.pr_rtn, 0);
      }
      #endregion      
      #endregion

      #region dg折り返し_MouseDoubleClick
      /// <summary>
      /// dg折り返し_MouseDoubleClick
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void selectgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // The row container is looked up for the selected item; it is null when that row has no
         // generated container.
         DataGridRow row = this.selectgrid.ItemContainerGenerator.ContainerFromItem(this.selectgrid.SelectedItem) as DataGridRow;
         if (row != null)
         {
            CheckBox checkbox = ICCommons.FindVisualChild<CheckBox>(row);

            if (checkbox != null)
            {
               // Setting IsChecked from code does not raise the checkbox's Click event, so the
               // handler is called directly to update sel and the selected grid; it never reads
               // its event argument, so null is passed.
               checkbox.IsChecked = !checkbox.IsChecked;
               this.CheckBox_Click_1(checkbox, null);
            }
         }
      }      
      #endregion   

      #endregion

      #region 表示処理

      #region Set_init
      /// <summary>
      /// 初期化処理
      /// </summary>
      private void Set_init()
      {
      }

      /// <summary>
      /// The window copies the main window's size and its scale factors so that it lays out like
      /// the main screen.
      /// </summary>
      public UriageRireki()
      {
         InitializeComponent();
         //小ウインドウの Width　Height
         this.Width = Application.Current.MainWindow.Width;
         this.Height = Application.Current.MainWindow.Height;
         WinSize.ScaleX = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleX;
         WinSize.ScaleY = ((MainWindow)Application.Current.MainWindow).WinSize.ScaleY;

         // sel must exist before any checkbox, clear or query code runs, because all of them use
         // it without a null check.
         this.sel = new ArrayList();
      }
      #endregion

      #region  ICPopupWindow_Loaded_1()
      private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
      {
         //初期化
         this.Set_init();
         this.tb_tcd.Focus();
      }
      #endregion
      #region  OnPreviewKeyDown()
      public override void OnPreviewKeyDown(object sender, KeyEventArgs e)
      {
         switch (e.Key)
         {
            case Key.Tab:
                  // A Tab from the back button wraps focus to the customer code box, and Handled
                  // stops the default Tab move.
                  if (btnModoru.IsFocused)
                  {
                     this.tb_tcd.Focus();
                     e.Handled = true;
                  }
               break;
         }
      }
      #endregion OnPreviewKeyDown()

      #endregion

      #region ICPopupWindow 基本的なコントロールイベント（排除不可）

      /// <summary>
      /// 戻るボタン(ヘッダ)のハンドラ
      /// </summary>
      #region btnModoruHeader_Click戻るボタン(ヘッダ)のハンドラ・btnModoruHeader_Click
      private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = false;
      }
      #endregion
      /// <summary>
      /// ヘルプボタンのハンドラ
      /// </summary>
      #region btnHelp_Clickヘルプボタンのハンドラ・btnHelp_Click
      private void btnHelp_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            this.Cursor = Cursors.Wait;
            // The help address from the app configuration is opened through the shell; the finally
            // block restores the cursor even if that fails.
            System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
         }
         finally
         {
            this.Cursor = Cursors.Arrow;
         }
      }
      #endregion

      #endregion

      #region SQL文
      #region list_search
      //検索処理
      public DataTable list_search()
      {
         DataTable dt = new DataTable();
         ICSqlCommand sql = ICSqlClient.CreateBuilder();

         StringBuilder tsql = new StringBuilder();
         tsql.Append(" SELECT ");
         // bango uses the same ordering as the final ORDER BY, so the numbers run 1, 2, 3 down the
         // result list.
         tsql.Append("  row_number() OVER (ORDER BY o.saledate, c.clientno, o.itemname, o.saleno, o.detailsno DESC) as bango ");
         tsql.Append(" ,i.itemNo as itemno");
         tsql.Append(" ,o.itemname as itemname");
         tsql.Append(" ,o.saleamout as suuryou");
         tsql.Append(" ,o.saleprice as tanka");
         tsql.Append(" ,o.total as kingaku");
         tsql.Append(" ,o.saledate as nengappi");

         //要
         tsql.Append(", o.biko as biko ");
         tsql.Append(", o.orderNO as orderno ");
         tsql.Append(", o.saleno ");
         tsql.Append(", o.detailsno ");

         tsql.Append(", c.clientNo as clientno ");
         tsql.Append(", c.clientshortname as clientname ");

         tsql.Append(", s.clientNo as seikyuno ");
         tsql.Append(", s.clientshortname as seikyuname ");

         tsql.Append(" FROM t_sale o");
         tsql.Append("   LEFT OUTER JOIN m_item i ON o.itemCD = i.itemCD ");
         tsql.Append("   LEFT OUTER JOIN m_client c ON o.clientCD = c.clientCD ");
         tsql.Append("   LEFT OUTER JOIN m_client s ON c.claimclientCD = s.clientCD ");

         // Only sales rows whose ddate is NULL are listed.
         tsql.Append(" WHERE o.ddate IS NULL ");

         sql.AppendQuery(tsql.ToString());

         // Each filter gets its box's text and its own parameter name, and the column prefixes
         // follow the joins: c is the customer, s is that customer's billing client and i is the
         // item.
         sql.AddIsNotNullOrEmpty(" AND c.clientNO = {0} ", "@clientNO", this.tb_tcd.Text);
         sql.AddIsNotNullOrEmpty(" AND s.clientNo = {0} ", "@claimClientNO", this.tbSeikyuNo.Text);
         sql.AddIsNotNullOrEmpty(" AND i.itemNO = {0} ", "@shohinNo", this.tb_sNO.Text);
         sql.AddLikeIsNotNullOrEmpty(" AND o.itemname LIKE {0} ", "@shohinNm", this.tb_sname.Text, true, true);
         sql.AddIsNotNullOrEmpty(" AND o.saledate >= {0} ", "@nokiFrom", this.tb_nokifrom.Text);
         sql.AddIsNotNullOrEmpty(" AND o.saledate <= {0} ", "@nokiTo", this.tb_nokito.Text);
         sql.AddIsNotNullOrEmpty(" AND o.saleNO >= {0} ", "@denpyoNoFrom", this.tbDenpyoNo_f.Text);
         sql.AddIsNotNullOrEmpty(" AND o.saleNO <= {0} ", "@denpyoNoTo", this.tbDenpyoNo_t.Text);
         sql.AddIsNotNullOrEmpty(" AND o.orderNO >= {0} ", "@orderNoFrom", this.tbOrderNo_f.Text);
         sql.AddIsNotNullOrEmpty(" AND o.orderNO <= {0} ", "@orderNoTo", this.tbOrderNo_t.Text);
         // The ORDER BY is appended after every filter, so filter conditions always land inside
         // the WHERE clause.
         sql.AppendQuery(" ORDER BY o.saledate, c.clientno, o.itemname, o.saleno, o.detailsno DESC;");

         // The using block disposes the connection, and the finally block closes it even when the
         // load throws.
         using (SqlConnection cn = ICSqlClient.CreateConnection())
         {
            cn.Open();
            try
            {
               dt.Load(sql.ExecuteReader(cn));
            }
            finally
            {
               cn.Close();
            }
         }
         return dt;
      }
      #endregion

      #region 反映リスト
      public DataTable selected_search()
      {
         DataTable dt = new DataTable();
         ICSqlCommand sql = ICSqlClient.CreateBuilder();

         // Returning null before any SQL is built keeps an empty IN list out of the query.
         if (this.sel.Count == 0)
         {
            return null;
         }

         StringBuilder tsql = new StringBuilder();

         tsql.Append(" SELECT ");
         tsql.Append("  row_number() OVER (ORDER BY o.saledate, c.clientno, o.itemname, o.saleno, o.detailsno DESC) as bango ");
         tsql.Append(" ,i.itemNo as itemno");
         tsql.Append(" ,o.itemname as itemname");
         tsql.Append(" ,o.saleamout as suuryou");
         tsql.Append(" ,o.saleprice as tanka");
         tsql.Append(" ,o.total as kingaku");
         tsql.Append(" ,o.saledate as nengappi");

         //要
         tsql.Append(", o.biko as biko ");
         tsql.Append(", o.orderNO as orderno ");
         tsql.Append(", o.saleno ");
         tsql.Append(", o.detailsno ");

         tsql.Append(", c.clientNo as clientno ");
         tsql.Append(", c.clientshortname as clientname ");

         tsql.Append(", s.clientNo as seikyuno ");
         tsql.Append(", s.clientshortname as seikyuname ");

         tsql.Append(" FROM t_sale o");
         tsql.Append("   LEFT OUTER JOIN m_item i ON o.itemCD = i.itemCD ");
         tsql.Append("   LEFT OUTER JOIN m_client c ON o.clientCD = c.clientCD ");
         tsql.Append("   LEFT OUTER JOIN m_client s ON c.claimclientCD = s.clientCD ");

         tsql.Append(" WHERE o.ddate IS NULL ");

         // The same saleno and detailsno key form that CheckBox_Click_1 builds is used here; for
         // example, saleno 1001 and detailsno 2 give 1001_2.
         tsql.Append(" AND CONVERT(VARCHAR,o.saleno) + '_' + CONVERT(VARCHAR,o.detailsno) IN ( ");

         //選択リストに入れた売上番号_明細番号を選択
         int cnt = 0;
         foreach (String s in this.sel)
         {
            tsql.Append(s);
            // The loop breaks after the last key so that no trailing comma is written; two keys
            // give '1001_2', '1002_1'.
            if (sel.Count == ++cnt)
            {
               break;
            }
            tsql.Append(", ");
         }
         tsql.Append(" )");

         // This ORDER BY, newest sale date first, differs from the ascending ordering inside
         // row_number, so bango values in the selected grid need not run in display order.
         tsql.Append(" ORDER BY o.saledate DESC, saleno");

         sql.AppendQuery(tsql.ToString());

         using (SqlConnection cn = ICSqlClient.CreateConnection())
         {
            cn.Open();
            try
            {
               dt.Load(sql.ExecuteReader(cn));
            }
            finally
            {
               cn.Close();
            }
         }
         return dt;
      }
      #endregion

      #endregion

   }
}
