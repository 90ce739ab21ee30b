/*
 * Lets the user correct one supplier's monthly purchase and payment row in t_buy_Monthly. Once a
 * supplier code and a month are valid, SelectDB loads the row for that month's end date into the
 * text boxes. Pressing Enter in the month box or changing the prior balance recomputes the totals
 * through total_mod. The register button runs F1Henko, which validates, asks for confirmation,
 * writes the row with UpdateDB in a transaction and then clears the form. The decimal fields are
 * shared scratch values: get_kingaku fills them from the boxes, and both total_mod and UpdateDB
 * read them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smart.NorlaRo;
using Smart.RalvaLio;
using Smart.RalvaLio.ICValidators;

namespace Smart.Pages.SaimuKanri
{
	public partial class SiiresakiGetsuziTeisei : ICPage
	{

		#region フィールド
		/// <summary>
		/// Amounts parsed from the text boxes by get_kingaku, with 0 where a box is empty or not
		/// numeric; SelectDB also sets de_nebiki from the bdiscount column and de_tesuu from pafee.
		/// </summary>
		decimal de_nebiki;//値引き
        decimal de_zan; //前月残
        decimal de_siire;  //純仕入
        decimal de_zei;//消費税
        decimal de_matuzan;//当月残
        decimal de_genkin;//現金
        decimal de_kogitte;//小切手
        decimal de_furikomi;//振込み
        decimal de_tegata;//手形決済
        decimal de_sousai;//相殺
        decimal de_sonota;//その他
        decimal de_tesuu;//支払い手数料
        /// <summary>
        /// Sum of the eight payment amounts, set by total_mod.
        /// </summary>
        decimal de_totalSyukkin; //支払い金計
        /// <summary>
        /// Prior balance plus net purchase plus tax, set by total_mod.
        /// </summary>
        decimal de_totalSiire;  //請求金額の計
		#endregion

		#region Constructors

		public SiiresakiGetsuziTeisei()
		{
			this.InitializeComponent();

		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Blanks every amount box and the supplier fields, sets the month to today and puts focus
		/// on the month box; callers use it both on page entry and to reset after a failed lookup
		/// or a successful update.
		/// </summary>
		public override object Initialize(object obj = null)//object①型はobjectクラス ②引数はobj
		{		

			tb_siirecd_teisei.ICSetValue(string.Empty);
			tb_siirename.ICSetValue(string.Empty);
			tb_zenzan.ICSetValue(string.Empty);
			tb_nengetu.ICSetValue(DateTime.Today);
			tb_junsiire.ICSetValue(string.Empty);
			tb_syouhizei.ICSetValue(string.Empty);
			tb_genkin.ICSetValue(string.Empty);
			tb_kogitte.ICSetValue(string.Empty);
			tb_furikomi.ICSetValue(string.Empty);
			tb_tegata.ICSetValue(string.Empty);
			tb_nebiki.ICSetValue(string.Empty);
			tb_tesuu.ICSetValue(string.Empty);
			tb_sousai.ICSetValue(string.Empty);
			tb_sonota.ICSetValue(string.Empty);
			tb_syukkinGoukei.ICSetValue(string.Empty);
			tb_syukkinGoukei2.ICSetValue(string.Empty);
			tb_touzan.ICSetValue(string.Empty);
			tb_nengetu.Focus();			
			return base.Initialize(obj);
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// データベース参照
		/// </summary>
		/// <returns></returns>
		private bool SelectDB()
		{
			DataTable dt = new DataTable();
           
			DateTime ym, day;
			DateTime.TryParse(tb_nengetu.Text, out day);
			// The row key is one month after the parsed date, less one day; when the text parses
			// to the first of a month, this is that month's last day, which is how edate is
			// matched. If parsing fails, day stays DateTime.MinValue.
			ym = day.AddMonths(1).AddDays(-1);


			#region SQL
			// Amounts are cast to bigint, and total adds the eight payment columns with nulls
			// counted as 0; rows with a non-null ddate are not returned.
			string SQL = @"
SELECT  
	supplierCD  
	,suppliername  
	,edate  
	,pdate  
	,CAST(fbalance as bigint) as fbalance  
	,CAST(pcash as bigint) as pcash 
	,CAST( pacheck as bigint) as pacheck  
	,CAST(pTransfer as bigint) as pTransfer 
	,CAST(papromissor as bigint) as papromissor   
	,CAST(pdiscount as bigint) as pdiscount  
	,CAST(poffset as bigint) as poffset  
	,CAST(pafee as bigint) as  pafee 
	,CAST(pother as bigint) as pother  
	,CAST(bsales as bigint) as bsales  
	,CAST(breturn as bigint) as breturn 
	,CAST(bdiscount as bigint)  as bdiscount  
	,CAST(bnetprofit as bigint) as bnetprofit  
	,CAST(bbalance as bigint) as bbalance 
	,CAST(tax as bigint) as tax  
	,CAST(nbalance as bigint) as nbalance ,cdate  ,udate  ,ddate 
	, CAST(ISNULL(pcash ,0) + ISNULL(pacheck ,0) + ISNULL(pTransfer ,0) + ISNULL(papromissor ,0) + ISNULL(pdiscount ,0) + ISNULL(poffset ,0) + ISNULL(pafee ,0) + ISNULL(pother ,0) as bigint) AS total  
From  
	t_buy_Monthly  
WHERE   
	supplierCD = @scd  
	AND edate = @edate  
	AND ddate IS NULL ; 
";
			#endregion

			ICSqlCommand sqlSelect = ICSqlClient.CreateBuilder(SQL);
			sqlSelect.AddParameter("@scd", ICCommonQuery.GetSupplierCD(tb_siirecd_teisei));
			sqlSelect.AddParameter("@edate", ym);
			using (SqlConnection sqlConn = ICSqlClient.CreateConnection())
			{
				sqlConn.Open();
				try
				{
					// Every matching row is loaded, but only the first is used below.
					dt.Load(sqlSelect.ExecuteReader(sqlConn)); //データをLoad(テーブルに入れる)
				}
				finally
				{
					sqlConn.Close();
				}
			}
			
			//処理
            if (dt.Rows.Count == 0) //データがあるかどうか、0行の場合入力はできない
			{
				return false;
			}
			DataRow datarow = dt.Rows[0];
			//読み出し
			tb_zenzan.ICSetValue(datarow["fbalance"]);//前月残高	
			tb_junsiire.ICSetValue(datarow["bnetprofit"]);//純仕入	
			tb_syouhizei.ICSetValue(datarow["tax"]);//消費税	
			tb_zenzan.ICSetValue(datarow["fbalance"]);//前月残高			
			tb_genkin.ICSetValue(datarow["pcash"]);//現金	
			tb_kogitte.ICSetValue(datarow["pacheck"]);//小切手	
			tb_furikomi.ICSetValue(datarow["pTransfer"]);//振込み	
			tb_tegata.ICSetValue(datarow["papromissor"]);//手形
			tb_sousai.ICSetValue(datarow["poffset"]);//相殺
			tb_sonota.ICSetValue(datarow["pother"]);//その他	
			tb_nebiki.ICSetValue(datarow["pdiscount"]);//初回値引き			
			tb_tesuu.ICSetValue(datarow["pafee"]);//初回手数料	
			// The same payment total feeds both total boxes, mirroring total_mod.
			tb_syukkinGoukei.ICSetValue(datarow["total"]);//出金計
			tb_syukkinGoukei2.ICSetValue(datarow["total"]);//出金計				
			tb_touzan.ICSetValue(datarow["nbalance"]);//当月残高
			
			//文字変換用、nullがあるのでdecimalに変換できない
			String str;
			
			// A null column gives DBNull, whose ToString is empty, so TryParse leaves the field at
			// 0 instead of throwing.
			str = datarow["bdiscount"].ToString();
			decimal.TryParse(str, out de_nebiki);//データベース値引き
												
			str = datarow["pafee"].ToString();
			decimal.TryParse(str, out de_tesuu);//データベース手数料


			return true;
		}

		/// <summary>
		/// データベース編集
		/// </summary>
		/// <returns></returns>
		private bool UpdateDB()
		{
			DateTime ym, day;
			DateTime.TryParse(tb_nengetu.Text, out day);
			// Same month-end derivation as SelectDB, so the update targets the row that was
			// loaded.
			ym = day.AddMonths(1).AddDays(-1);				
			ICSqlCommand cmd = ICSqlClient.CreateBuilder();

			// bsales is rebuilt as the new net purchase plus the stored returns and discounts,
			// with null treated as 0; the WHERE matches on supplier and month only.
			cmd.AppendQuery(" UPDATE t_buy_Monthly SET " +
								"fbalance = @zenzan " +
								",pcash       = @genkin " +
								",pacheck     = @kogitte " +
								",pTransfer   = @furikomi " +
								",papromissor = @tegata " +
								",pdiscount   = @nebiki " +
								",poffset     = @sousai " +
								",pafee       = @tesuu " +
								",pother      = @sonota " +

								",bsales      = @siire + ISNULL(breturn, 0) + ISNULL(bdiscount, 0) " +
								",bnetprofit  = @siire " +
								",tax         = @zei " +
								",nbalance    = @matuzan " +
								
								",udate = GETDATE() " +
								" WHERE " +
							  "  supplierCD = @scd " +
							  "  AND edate = @edate ; ");
			// Must run before the parameters are added, because AddParameter takes the field
			// values as they are now; @matuzan comes from whatever tb_touzan shows, so the stored
			// month-end balance is only current if total_mod ran after the last edit.
			get_kingaku();	
			cmd.AddParameter("@scd", ICCommonQuery.GetSupplierCD(tb_siirecd_teisei));
			cmd.AddParameter("@edate", ym);
			cmd.AddParameter("@zenzan", de_zan) ;//前月残
			cmd.AddParameter("@genkin", de_genkin);//現金
			cmd.AddParameter("@kogitte", de_kogitte);//小切手
			cmd.AddParameter("@furikomi", de_furikomi);//振込み
			cmd.AddParameter("@tegata", de_tegata);//手形決済
			cmd.AddParameter("@nebiki", de_nebiki);//値引き
			cmd.AddParameter("@sousai", de_sousai);//相殺
			cmd.AddParameter("@tesuu", de_tesuu);//支払い手数料
			cmd.AddParameter("@sonota", de_sonota);//その他
			cmd.AddParameter("@siire", de_siire);//純仕入、請求書の純仕入
			cmd.AddParameter("@zei", de_zei);//請求書の消費税
			cmd.AddParameter("@matuzan", de_matuzan);//当月残高
			

			using (SqlConnection sqlConn = ICSqlClient.CreateConnection())
			{
				sqlConn.Open();//SQL接続
				try
				{
					using (SqlTransaction sqltran = sqlConn.BeginTransaction()) //SQLのトランザクション
					{
						try
						{
							int count = cmd.ExecuteNonQuery(sqltran);
							// Zero affected rows means no row matched; the transaction is rolled
							// back and the caller gets false, so the form keeps its input.
							if (0 >= count)//行数が0が下回ったらエラーメッセージ
							{
								sqltran.Rollback();
								ICCommons.ShowUpdateErrorMessageBox();
								return false;
							}
							sqltran.Commit(); //コミット、すべてうまくいったら、確定
						}
						catch (Exception)
						{
							// Any database error also rolls back and is rethrown to the caller.
							sqltran.Rollback();
							throw;
						}
					}
				}
				finally
				{
					sqlConn.Close();
				}
			}
			return true;
		
		}

		/// <summary>
		/// 入力チェック
		/// </summary>
		/// <returns></returns>
		private bool Validate()
		{
            #region 入力欄のバリデート

            // Client-side validators over inputArea run first, so the server is only contacted for
            // input that is already well formed.
            if (!ICValidatorBase.Validate(inputArea))
			{
				return false;
			}

			#endregion

			//サーバー側でしか確認できないバリデーション
			#region サーバーバリデーション
			using (SqlConnection sqlConn = ICSqlClient.CreateConnection())
			{
				sqlConn.Open();
				try
				{
					//仕入先
					if (!ICCommons.IsValidNO_Supplier(sqlConn, tb_siirecd_teisei, "仕入先コード"))
					{
						return false;
					}

				}
				finally
				{
					sqlConn.Close();
				}
			}

			#endregion

			return true;
		}

		#endregion

		/// <summary>
		/// Refreshes the supplier name, then reloads only when both the code and the month validate
		/// and are non-empty.
		/// </summary>
		private void tokuiCd_ICValueChanged(object sender, EventArgs e)
		{
            ICCommonQuery.SetSupplierName(tb_siirecd_teisei, tb_siirename);

            if (!tb_siirecd_teisei.Validate())
			{
				return;
			}
			if (!tb_nengetu.Validate())
			{
				return;
			}

			// A lookup needs both keys. With no supplier or no month entered, nothing is loaded yet.
			if (!string.IsNullOrEmpty(tb_siirecd_teisei.Text) && !string.IsNullOrEmpty(tb_nengetu.Text) && !SelectDB())
			{
				ICCommons.ShowNoDataMessageBox();
				this.Initialize();
			}
			
		}
		/// <summary>
		/// Same flow as the supplier handler, without the name refresh.
		/// </summary>
		private void tb_nengetu_ICValueChanged(object sender, EventArgs e)
		{
			
			if (!tb_siirecd_teisei.Validate())
			{
				return;
			}
			if (!tb_nengetu.Validate())
			{
				return;
			}
			if (!string.IsNullOrEmpty(tb_siirecd_teisei.Text) && !string.IsNullOrEmpty(tb_nengetu.Text))
			{
				if (!SelectDB())
				{
					ICCommons.ShowNoDataMessageBox();
					this.Initialize();
				}
			}
			
			
		}

		/// <summary>
		/// Any change to the prior balance recomputes all derived totals.
		/// </summary>
		private void tb_zenzan_ICValueChanged(object sender, EventArgs e)
		{

			total_mod();
		}
				

		private void tb_nengetu_KeyUp(object sender, KeyEventArgs e)
		{
			if (Key.Return == e.Key)
			{
				total_mod();
			}
		}

		/// <summary>
		/// 金計算
		/// </summary>
		private void total_mod()
		{
			// 支払金：インプット用

			get_kingaku();

			//支払い金計算
			de_totalSyukkin = de_genkin + de_kogitte + de_nebiki + de_furikomi + de_tegata + 
							  de_sonota + de_sousai + de_tesuu;
			tb_syukkinGoukei.ICSetValue(de_totalSyukkin);
			tb_syukkinGoukei2.ICSetValue(de_totalSyukkin);

			//請求金計算 
			de_totalSiire = de_zan + de_siire + de_zei;
			tb_goukei.ICSetValue(de_totalSiire);

			//当月残
			tb_touzan.ICSetValue( de_totalSiire - de_totalSyukkin);
		}

		/// <summary>
		/// TryParse sets each field to 0 when its box is empty or not numeric, so the totals never
		/// fail on blank input.
		/// </summary>
		public void get_kingaku()
		{

			decimal.TryParse(tb_zenzan.Text, out de_zan); //前月残	
			decimal.TryParse(tb_junsiire.Text, out de_siire); //純仕入		
			decimal.TryParse(tb_syouhizei.Text, out de_zei);//消費税			
			decimal.TryParse(tb_touzan.Text, out de_matuzan);//当月残高			
			decimal.TryParse(tb_genkin.Text, out de_genkin);//現金			
			decimal.TryParse(tb_kogitte.Text, out de_kogitte);//小切手	
			decimal.TryParse(tb_furikomi.Text, out de_furikomi);//振込み		
			decimal.TryParse(tb_tegata.Text, out de_tegata);//手形		
			decimal.TryParse(tb_nebiki.Text, out de_nebiki);//値引き	
			decimal.TryParse(tb_tesuu.Text, out de_tesuu);//手数料				
			decimal.TryParse(tb_sousai.Text, out de_sousai);//相殺		
			decimal.TryParse(tb_sonota.Text, out de_sonota);//その他

		}

		#region *** ファンクション ***

		/// <summary>
		/// 変更処理
		/// </summary>
		/// <returns></returns>
		private bool F1Henko()
		{
			// Steps run in order: local and server validation, confirmation, update. A false at
			// any step returns early without clearing the form.
			if (!Validate()) { return false; }

			if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false,true,false))
			{
				return false;
			}

			//更新
			if (!UpdateDB())
			{
				return false;
			}

			//完了メッセージ
			this.Initialize();
			ICCommons.ShowCompleteMessageBox();
			return true;
		}

		#endregion

		#region ファンクションマウス

		/// <summary>
		/// 仕入先ボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnShiiresaki_Click(object sender, RoutedEventArgs e)
		{
			// _btnFlg guards against re-entry while a dialog or navigation is in progress; the
			// finally block resets it even on an early return.
			if (_btnFlg)
			{
				return;
			}

			try
			{
				if (IsFKeyDupe())
				{
					return;
				}
				_btnFlg = true;

				// The search dialog writes the chosen code into tb_siirecd_teisei, and focus is
				// then passed through the month box back to the code box.
				ICCommons.ShowDialogShiiresakiKensaku(tb_siirecd_teisei);
				tb_nengetu.Focus();
				tb_siirecd_teisei.Focus();
			}
			finally
			{
				_btnFlg = false;
			}
		}

		#endregion

		#region ファンクションキー

		/// <summary>
		/// 仕入先コード
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tb_siirecd_teisei_KeyUp(object sender, KeyEventArgs e)
		{
			//ACTION I/F共通
			if (ICCommons.IsKeyDown_Up(e))
			{
				// The key combination detected by IsKeyDown_Up opens the same supplier search for
				// the box that raised the event.
				ICCommons.ShowDialogShiiresakiKensaku((RalvaLio.ICTextBox)sender);
				tb_nengetu.Focus();
				tb_siirecd_teisei.Focus();
			}
		}

		#endregion

		#region 画面内ボタン抑制コード
		private void btnTouroku_Click(object sender, RoutedEventArgs e)
		{
			btnTouroku.Focus();
			if (_btnFlg)
				return;
			try
			{
				this.Cursor = Cursors.Wait;
				F1Henko();
			}
			finally
			{
				// The flag reset is queued on the dispatcher instead of running at once, and the
				// cursor is restored even if F1Henko throws.
				this.Dispatcher.BeginInvoke((Action)(() => { _btnFlg = false; }));
				this.Cursor = Cursors.Arrow;
			}
		}

        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Opens the configured help address with the system's default handler.
                System.Diagnostics.Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
		private void btnModoru_Click(object sender, RoutedEventArgs e)
		{
			if (_btnFlg)
				return;
			try
			{
				if (IsFKeyDupe())
				{
					return;
				}
				_btnFlg = true;
				// Returns to the previous page in the navigation history.
				this.NavigationService.GoBack();
			}
			finally
			{
				_btnFlg = false;
			}
		}
		#endregion

		#region 画面外からフォーカスを当てた際に値を全選択状態にする

		/// <summary>
		/// Selects the whole value when a text box gets focus, so typing replaces it.
		/// </summary>
		private void tokuiCd_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is TextBox)
			{
				((TextBox)sender).SelectAll();
			}
		}

		/// <summary>
		/// Also selects everything when mouse capture changes, so a click does not leave a partial
		/// selection.
		/// </summary>
		private void tokuiCd_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is TextBox)
			{
				((TextBox)sender).SelectAll();
			}
		}
		#endregion


	}
}
