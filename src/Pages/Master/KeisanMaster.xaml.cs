/*
 * Drives an editing page for rows of the m_clac table, keyed by calcCD, with a new-entry mode and
 * a change/delete mode. The mode is not stored anywhere: it is read from whether keisanCD is
 * empty, while ToSinkiModo and ToHenkoMode only set read-only state, focus, title and the delete
 * button. Button handlers guard on the shared _btnFlg flag and IsFKeyDupe, then run Sinki, Henko
 * or Sakujo, each of which validates, asks for confirmation, writes through its own connection and
 * transaction, and calls Initialize to return to new-entry mode. Deleting stamps ddate instead of
 * removing the row, and the select, count and update statements other than the delete filter on
 * ddate IS NULL.
 */
using Smart.RalvaLio;
using Smart.NorlaRo;
using ICValidators = Smart.RalvaLio.ICValidators;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GrapeCity.ActiveReports;

namespace Smart.Pages.Master
{
	/// <summary>
	/// KeisanMaster.xaml の相互作用ロジック
	/// </summary>
	public partial class KeisanMaster : ICPage
	{
		private string _prevYosiki = string.Empty;
		private string _prevNaisunGaisun = string.Empty;
		private string _prevZaishitsu = string.Empty;

		public KeisanMaster()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Same steps as btnModoru_Click: ignored while _btnFlg is set or IsFKeyDupe reports true,
		/// otherwise navigates back; the finally clears the flag even if GoBack throws.
		/// </summary>
		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			if (this._btnFlg) return;
			try
			{
				if (this.IsFKeyDupe()) return;
				this._btnFlg = true;

				this.NavigationService.GoBack();
			}
			finally
			{
				this._btnFlg = false;
			}
		}

		/// <summary>
		/// Sinki, Henko and Sakujo each call this after success, so each save or delete ends with
		/// the form switched to new-entry mode before base.Initialize runs.
		/// </summary>
		public override object Initialize(object obj = null)
		{
			ToSinkiModo();
			return base.Initialize(obj);
		}

        #region ●●●●処理●●●●

        /// <summary>
		/// 登録欄全てをクリアする
		/// </summary>
		private void ClearAll()
		{
			// Clears the whole inputArea, a wider call than ToSinkiModo, which clears only
			// gdContrntsRegion, and also empties the three _prev fields.
			ICCommons.ClearRecur(this.inputArea);
			this._prevYosiki = string.Empty;
			this._prevNaisunGaisun = string.Empty;
			this._prevZaishitsu = string.Empty;
		}

		/// <summary>
		/// 新規登録モードに遷移する
		/// </summary>
		private void ToSinkiModo()
		{
			// Unlocks the key controls (type, dimension radio buttons, board type) that
			// ToHenkoMode locks, so a new key combination can be entered.
			this.divYoshiki.IsReadOnly = false;
			this.rbNaisunpo.IsEnabled = true;
			this.rbGaisunpo.IsEnabled = true;
			this.divZaishitsu.IsReadOnly = false;

			ICCommons.ClearRecur(this.gdContrntsRegion);
			ICCommons.SetIsEnabledRecur(this.gdContrntsRegion, true);

            // Set after the clear so a fresh form starts with rbNaisunpo chosen and SunpoDiv has a
            // checked button to read.
            this.rbNaisunpo.IsChecked = true;

            this.divYoshiki.Focus();
			// Delete is offered only in change mode; ToHenkoMode enables it again.
			this.btnSakujo.IsEnabled = false;
			this.lbPageTitleControl.Content = " 計 算 マ ス タ (新規登録) ";
		}

		/// <summary>
		/// 変更・削除モードに遷移する
		/// </summary>
		private void ToHenkoMode()
		{
            // The key columns are locked while an existing row is edited, which is why Validate
            // runs its duplicate-key check only in new-entry mode.
            this.divYoshiki.IsReadOnly = true;
            this.rbNaisunpo.IsEnabled = false;
            this.rbGaisunpo.IsEnabled = false;
            this.divZaishitsu.IsReadOnly = true;

            // Focus is queued on the dispatcher instead of set directly, so it is applied after
            // the current handler, such as the lookup click, has finished.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.tbA.Focus();
            }));

            this.btnSakujo.IsEnabled = true;
			this.lbPageTitleControl.Content = " 計 算 マ ス タ (変更・削除) ";
		}
		#endregion

		#region ●●●●入力チェック●●●●

		/// <summary>
		/// 登録・変更時の入力チェックと存在チェック。
		/// 問題がある場合、フォーカスを設定し、falseを返却する。
		/// </summary>
		/// <returns>
		/// false：問題あり
		/// true：問題なし
		/// </returns>
		private bool Validate()
		{
			// 必須入力チェック、数値チェック、範囲チェック。
			if (!ICValidators.ICValidatorBase.Validate(this.inputArea)) return false;

			// Opened only after the field-level checks pass; the three code checks share it, while
			// ValidKeyCD opens a separate connection of its own.
			using (var cn = ICSqlClient.CreateConnection())
			{
				cn.Open();
				// 区分ＣＤの存在チェックと削除データチェック。型式、寸法、段種
				if (!ICCommons.IsValidDivCD(cn, ICContext.DIV_TYPE.PATTERN, this.divYoshiki, "型式")) return false;
				if (!ICCommons.IsValidDivCD(cn, ICContext.DIV_TYPE.IO, ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo), new List<ICRadioButton>() { this.rbNaisunpo, this.rbGaisunpo }, "寸法")) return false;
				if (!ICCommons.IsValidDivCD(cn, 6, this.divZaishitsu, "段種")) return false;

                // ●●独自ロジック●●
                // 以下の重複項目に関するチェック。新規モードの場合のみ
                if (this.IsSinkiMode())
                {
                    // チェック（一連のキー重複チェック）
                    if (this.ValidKeyCD())
                    {
                        // A duplicate is a live row with the same patternCD, IOdiv and zaidiv, so
                        // all four controls that supply those values are flagged invalid together
                        // before focus returns to the first.
                        this.divYoshiki.IsValid = this.rbNaisunpo.IsValid = this.rbGaisunpo.IsValid = this.divZaishitsu.IsValid = false;
                        ICCommons.ShowDupeCodeMessageBox();
                        this.divYoshiki.Focus();
                        return false;
                    }
                }
            }
            // Reached in change mode without any duplicate query, since the key controls are
            // read-only there.
            return true;
		}

		/// <summary>
		/// 削除時の入力チェックと存在チェック。
		/// 問題がある場合、フォーカスを設定し、falseを返却する。
		/// </summary>
		/// <returns>
		/// false：問題あり
		/// true：問題なし
		/// </returns>
		private bool ValidateSakujo()
		{
			return true;
		}
		#endregion

		#region ●●●●各モードの処理●●●●

		/// <summary>
		/// Returns false at the first failed step: validation, a declined confirmation, or an
		/// insert rejected for a duplicate key; InsertDB rethrows other database errors, so they
		/// leave this method as exceptions.
		/// </summary>
		private bool Sinki()
		{
			// 入力チェック
			if (!this.Validate()) return false;
			// 追加確認ダイアログ
			if (!ICCommons.ShowConfirmAddModDeleteMessageBox(true, false, false)) return false;
			// 登録。登録失敗はキー重複に起因すると思われる
			if (!this.InsertDB())
			{
				// InsertDB returns false only for a duplicate-key SqlException, so this message
				// matches that case.
				ICCommons.ShowDupeCodeMessageBox();
				return false;
			}

			// 新規登録モードで初期化する
			this.Initialize();
			// Shown after Initialize, so the completion message appears over a form already reset
			// to new-entry mode.
			ICCommons.ShowCompleteMessageBox();

			return true;
		}

		/// <summary>
		/// Like Sinki, but a false from UpdateDB needs no message here because UpdateDB has already
		/// shown the update error before returning.
		/// </summary>
		private bool Henko()
		{
			// 入力チェック
			if (!this.Validate()) return false;
			// 変更確認ダイアログ
			if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, true, false)) return false;
			// 変更処理。排他エラー時falseが返されてくるので、更新エラーを表示する
			if (!this.UpdateDB()) return false;

			// 新規登録モードで初期化する
			this.Initialize();
			ICCommons.ShowCompleteMessageBox();

			return true;
		}

		/// <summary>
		/// Uses ValidateSakujo instead of Validate, so the field, code and duplicate checks are not
		/// run before deletion; a zero-row delete is reported inside DeleteDB.
		/// </summary>
		private bool Sakujo()
		{
			// 入力チェック
			if (!this.ValidateSakujo()) return false;
			// 削除確認ダイアログ
			if (!ICCommons.ShowConfirmAddModDeleteMessageBox(false, false, true)) return false;
			// 削除処理。
			if (!this.DeleteDB()) return false;

			// 新規登録モードで初期化する
			this.Initialize();
			ICCommons.ShowCompleteMessageBox();

			return true;
		}
		#endregion

		#region ●●●●chk_changedイベントハンドラ●●●●
		/// <summary>
		/// 型式ChangedEvent。名称を設定する。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tbKataNO_ICValueChanged(object sender, EventArgs e)
		{
			// Fills tbKataName from the code now in divYoshiki each time that value changes.
			ICCommonQuery.SetKataName(this.divYoshiki, this.tbKataName);
		}

		/// <summary>
		/// 段種ChangedEvent。名称を設定する。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void divZaishitsu_ICValueChanged(object sender, EventArgs e)
		{
			ICCommonQuery.SetDansyuName(this.divZaishitsu, this.tbZaishitsuName);
		}
		#endregion

		#region ●●●●フォーカス制御系●●●●

		/// <summary>
		/// テキストボックスフォーカス取得時の範囲を選択処理
		/// </summary>
		private void hanten_GotFocus(object sender, RoutedEventArgs e)
		{
			// The type test makes the handler do nothing for any control that is not a TextBox.
			if (sender is TextBox)
			{
				((TextBox)sender).SelectAll();
			}
		}

		/// <summary>
		/// テキストボックスフォーカス取得時の範囲を選択処理
		/// タブキーではなくマウスクリックによるフォーカス取得時
		/// </summary>
		private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Covers focus taken by a mouse click, where the capture change follows the click, so
			// the whole text is still selected.
			if (sender is TextBox)
			{
				((TextBox)sender).SelectAll();
			}
		}
        #endregion

     
		private void rbNaisunpo_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void rbGaisunpo_Checked(object sender, RoutedEventArgs e)
		{
		}

		#region ●●●●データ処理系共通クラス・ボタン押下クラス呼出し部分●●●●
		/// <summary>
		/// ヘッダの「戻る」ボタンを押下したときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
		{
			// Delegates so the header button and the function-key button share one guard and
			// navigation path.
			btnModoru_Click(sender, e);
		}

		/// <summary>
		/// ヘルプ画面を表示する。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.Wait;
				// Opens ICAppConfigs.HelpURL through Process.Start; the finally restores the arrow
				// cursor even if Start throws.
				Process.Start(ICAppConfigs.HelpURL);
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
        }

        /// <summary>
        /// ファンクションキー「戻る」ボタンを押下したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // _btnFlg blocks re-entry while another button handler is running; it is set only
            // after IsFKeyDupe passes and is cleared in finally.
            if (this._btnFlg) return;
            try
            {
                if (this.IsFKeyDupe()) return;
                this._btnFlg = true;

                this.NavigationService.GoBack();
            }
            finally
            {
                this._btnFlg = false;
            }
        }

        /// <summary>
        /// ファンクションキー「照会」ボタンを押下したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnKeisanKensaku_Click(object sender, RoutedEventArgs e)
		{
			if (this._btnFlg) return;

			try
			{
				this.Cursor = Cursors.Wait;

				if (this.IsFKeyDupe()) return;
				this._btnFlg = true;

				// 照会処理
				DataRow dr = KeisanKensaku.ShowDialog(string.Empty, string.Empty);
				// A cancelled dialog (null) or a row without calcCD leaves the form and mode
				// unchanged; the finally still restores the cursor and clears the flag.
				if (dr == null || DBNull.Value == dr["calcCD"]) return;

				// SelectDB re-reads the row by code with the ddate filter; if no live row matches,
				// it returns a detached empty row, which FillData loads into the form before the
				// switch to change mode.
				this.FillData(this.SelectDB(dr["calcCD"]));
				this.ToHenkoMode();
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
				this._btnFlg = false;
			}
		}

		/// <summary>
		/// FキーF11「削除」ボタンを押下したときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnKeisanSakujyo_Click(object sender, RoutedEventArgs e)
		{
			if (this._btnFlg) return;

			try
			{
				this.Cursor = Cursors.Wait;

				if (this.IsFKeyDupe()) return;
				this._btnFlg = true;

				this.Sakujo();
			}
			finally
			{
				// The flag is cleared through the dispatcher queue instead of directly, so it
				// stays set until the dispatcher runs this delegate after the handler has
				// returned.
				this.Dispatcher.BeginInvoke(new System.Action(() => { this._btnFlg = false; }));
				this.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// クリアボタンを押下したときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			if (this._btnFlg) return;
			try
			{
				if (this.IsFKeyDupe()) return;
				this._btnFlg = true;

				// Clear switches to new-entry mode through ToSinkiModo only; it does not call
				// ClearAll or Initialize.
				this.ToSinkiModo();
			}
			finally
			{
				this._btnFlg = false;
			}
		}

		/// <summary>
		/// 登録ボタンを押下したときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnKeisanTouroku_Click(object sender, RoutedEventArgs e)
		{
			// ●●独自ロジック●●登録ボタン押下。ボタンにフォーカスを持たせるとのこと
			this.btnKeisanTouroku.Focus();
			// The focus move above happens before this guard, so even a click that is then ignored
			// takes focus to the button.
			if (this._btnFlg) return;

			try
			{
				this.Cursor = Cursors.Wait;

				if (this.IsFKeyDupe()) return;
				// The mode is read from keisanCD separately before each of the two branches below.
				this._btnFlg = true;

				// 新規登録モード時実行
				if (this.IsSinkiMode()) this.Sinki();
				// 変更削除モード時実行
				if (this.IsHenkoMode()) this.Henko();
			}
			finally
			{
				// Same deferred reset of the flag as in the delete handler.
				this.Dispatcher.BeginInvoke(new System.Action(() => { this._btnFlg = false; }));
				this.Cursor = Cursors.Arrow;
			}
		}
		#endregion

		#region ●●●●関数群●●●●

		/// <summary>
		/// 新規登録モードか判定する。
		/// </summary>
		/// <returns>
		/// false：変更削除
		/// true：新規登録
		/// </returns>
		private bool IsSinkiMode()
		{
			// An empty keisanCD means new entry; in this page FillData is the code that puts a
			// value there, e.g. choosing calcCD 42 in the lookup makes the text non-empty and the
			// page then runs Henko on save.
			return string.IsNullOrEmpty(this.keisanCD.Text);
		}

		/// <summary>
		/// 変更削除モードか判定する。
		/// </summary>
		/// <returns>
		/// false：新規登録
		/// true：変更削除
		/// </returns>
		private bool IsHenkoMode()
		{
			return !this.IsSinkiMode();
		}
		#endregion

		#region ●●●●独自クエリ●●●●

		/// <summary>
		/// 計算マスタから計算CDのレコードを取得する。
		/// </summary>
		/// <param name="cd"></param>
		/// <returns>
		/// 該当レコード。存在しない場合は空のレコード
		/// </returns>
		private DataRow SelectDB(Object cd)
		{
            DataTable dt = new DataTable();
            // The code is turned into a string for the parameter whatever type the dialog's column
            // held.
            string str_cd = ICCommons.ObjectToString(cd);
            ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder(" SELECT * FROM m_clac WHERE ddate IS NULL AND calcCD = @calcCD ; ");
            sqlCmd.AddParameter("@calcCD", str_cd);


            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    // DataTable.Load reads all returned rows and builds the table's columns from
                    // the result, which NewRow below relies on.
                    dt.Load(sqlCmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }

            if (dt.Rows.Count <= 0)
            {
                // With no live row, a new detached row of the same table is returned instead of
                // null, so callers can index its columns without a null check; its values are the
                // column defaults.
                return dt.NewRow();
            }
            else
            {
                // Only the first match is used if more than one row has this calcCD.
                return dt.Rows[0];

            }
            
		}

        /// <summary>
		/// 登録
		/// </summary>
		/// <returns></returns>
		private bool InsertDB()
		{
			ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder();
			sqlCmd.AppendQuery(" INSERT INTO m_clac( ");
            sqlCmd.AppendQuery("  calcCD,  patternCD,  IOdiv,  zaidiv,  valA,  valB,  valC,  valD,  valE,  valF,  valG,  valH,  valI,  valJ, valM,  valN,  valO,  cdate    , udate    ) VALUES ( ");
            // The new calcCD is computed inside the INSERT as one more than the highest code in
            // the table, deleted rows included: e.g. max 41 gives 42, and an empty table gives
            // ISNULL(NULL, 0) + 1 = 1. A duplicate-key error from this statement is handled below.
            sqlCmd.AppendQuery(" (SELECT ISNULL(MAX(calcCD), 0) + 1 FROM m_clac) ");
			sqlCmd.AppendQuery("        , @patternCD, @IOdiv, @zaidiv, @valA, @valB, @valC, @valD, @valE, @valF, @valG, @valH, @valI, @valJ, @valM, @valN, @valO,  GETDATE(), GETDATE() ) ; ");

            // Each value is bound as the control's Text string, in the same order as the column
            // list above.
            sqlCmd.AddParameter("@patternCD", this.divYoshiki.Text);
            sqlCmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo,this.rbGaisunpo));
            sqlCmd.AddParameter("@zaidiv", this.divZaishitsu.Text);
            sqlCmd.AddParameter("@valA", this.tbA.Text);
            sqlCmd.AddParameter("@valB", this.tbB.Text);
            sqlCmd.AddParameter("@valC", this.tbC.Text);
            sqlCmd.AddParameter("@valD", this.tbD.Text);
            sqlCmd.AddParameter("@valE", this.tbE.Text);
            sqlCmd.AddParameter("@valF", this.tbF.Text);
            sqlCmd.AddParameter("@valG", this.tbG.Text);
            sqlCmd.AddParameter("@valH", this.tbH.Text);
            sqlCmd.AddParameter("@valI", this.tbI.Text);
            sqlCmd.AddParameter("@valJ", this.tbJ.Text);
            sqlCmd.AddParameter("@valM", this.tbM.Text);
            sqlCmd.AddParameter("@valN", this.tbN.Text);
            sqlCmd.AddParameter("@valO", this.tbO.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
			{
				cn.Open();
				try
				{
					using (SqlTransaction tr = cn.BeginTransaction())
					{
						try
						{
							// 登録処理
							sqlCmd.ExecuteNonQuery(tr);

							// コミット
							tr.Commit();
						}
						catch (SqlException sqlEx)
						{
							// Only a duplicate-key error becomes a false return, which Sinki
							// reports as a duplicate; any other SQL error is rolled back and
							// rethrown.
							if (ICSqlClient.IsErrorDuplicateKey(sqlEx))
							{
								// 一意制約違反。連続で登録処理された可能性がある。
								tr.Rollback();
								return false;
							}
							else
							{
								tr.Rollback();
								// システムエラーをスロー
								throw;
							}
						}
						catch (Exception)
						{
							// 例外発生。ロールバックしてシステムエラーをスロー。
							tr.Rollback();
							throw;
						}
					}
				}
				finally
				{
					// Close in finally runs on the early return and on a rethrow alike; the using
					// blocks then dispose the transaction and connection.
					cn.Close();
				}
			}
			return true;
		}

		/// <summary>
		/// 変更。
		/// </summary>
		/// <returns>
		/// true：更新成功
		/// false：排他エラー
		/// </returns>
		private bool UpdateDB()
		{
			ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder();
			sqlCmd.AppendQuery(" UPDATE m_clac SET ");
			sqlCmd.AppendQuery("   patternCD = @patternCD ");
            sqlCmd.AppendQuery(" , IOdiv     = @IOdiv ");
            sqlCmd.AppendQuery(" , zaidiv    = @zaidiv ");
            sqlCmd.AppendQuery(" , valA = @valA ");
            sqlCmd.AppendQuery(" , valB = @valB ");
            sqlCmd.AppendQuery(" , valC = @valC ");
            sqlCmd.AppendQuery(" , valD = @valD ");
            sqlCmd.AppendQuery(" , valE = @valE ");
            sqlCmd.AppendQuery(" , valF = @valF ");
            sqlCmd.AppendQuery(" , valG = @valG ");
            sqlCmd.AppendQuery(" , valH = @valH ");
            sqlCmd.AppendQuery(" , valI = @valI ");
            sqlCmd.AppendQuery(" , valJ = @valJ ");
            sqlCmd.AppendQuery(" , valM = @valM ");
            sqlCmd.AppendQuery(" , valN = @valN ");
            sqlCmd.AppendQuery(" , valO = @valO ");
            sqlCmd.AppendQuery(" , udate = GETDATE() ");
            // The ddate filter means a row soft-deleted after it was loaded is not updated, which
            // gives the zero-row result handled below.
            sqlCmd.AppendQuery(" WHERE calcCD = @calcCD AND ddate IS NULL ; ");

            // The row is found by the code FillData placed in keisanCD, not by the key columns,
            // which cannot be edited in this mode.
            sqlCmd.AddParameter("@calcCD", this.keisanCD.Text);
            sqlCmd.AddParameter("@patternCD", this.divYoshiki.Text);
            sqlCmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            sqlCmd.AddParameter("@zaidiv", this.divZaishitsu.Text);
            sqlCmd.AddParameter("@valA", this.tbA.Text);
            sqlCmd.AddParameter("@valB", this.tbB.Text);
            sqlCmd.AddParameter("@valC", this.tbC.Text);
            sqlCmd.AddParameter("@valD", this.tbD.Text);
            sqlCmd.AddParameter("@valE", this.tbE.Text);
            sqlCmd.AddParameter("@valF", this.tbF.Text);
            sqlCmd.AddParameter("@valG", this.tbG.Text);
            sqlCmd.AddParameter("@valH", this.tbH.Text);
            sqlCmd.AddParameter("@valI", this.tbI.Text);
            sqlCmd.AddParameter("@valJ", this.tbJ.Text);
            sqlCmd.AddParameter("@valM", this.tbM.Text);
            sqlCmd.AddParameter("@valN", this.tbN.Text);
            sqlCmd.AddParameter("@valO", this.tbO.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
			{
				cn.Open();
				try
				{
					using (SqlTransaction tr = cn.BeginTransaction())
					{
						try
						{
							// 登録
							int cnt = sqlCmd.ExecuteNonQuery(tr);
							// Zero affected rows means the calcCD no longer matches any undeleted
							// row, so the change is rolled back and reported instead of committed.
							if (cnt <= 0)
							{
								// 更新件数0の場合、排他エラー
								tr.Rollback();
								ICCommons.ShowUpdateErrorMessageBox();
								return false;
							}
							else
							{
								tr.Commit();
							}
						}
						catch (Exception)
						{
							tr.Rollback();
							// システムエラーをスロー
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

		private bool DeleteDB()
		{
			// Deletion only stamps ddate; after that the ddate IS NULL filters in SelectDB,
			// UpdateDB, ValidKeyCD and ValidKeyID stop seeing the row, so the same key combination
			// can be registered again.
			ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder(
				" UPDATE m_clac SET ddate=GETDATE() WHERE calcCD = @calcCD ; ");

            sqlCmd.AddParameter("@calcCD", this.keisanCD.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
			{
				cn.Open();
				try
				{
					using (SqlTransaction tr = cn.BeginTransaction())
					{
						try
						{
							// 登録
							int cnt = sqlCmd.ExecuteNonQuery(tr);
							// This statement has no ddate filter, so zero affected rows means no
							// row has this calcCD at all; the error is shown here, and Sakujo only
							// returns false.
							if (cnt <= 0)
							{
								// 更新件数0の場合、排他エラー
								tr.Rollback();
								ICCommons.ShowDeleteErrorMessageBox();
								return false;
							}
							else
							{
								tr.Commit();
							}
						}
						catch (Exception)
						{
							tr.Rollback();
							// システムエラーをスロー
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
		/// 登録時重複チェック。一連の重複キー判定
		/// </summary>
		/// <returns></returns>
		private bool ValidKeyCD()
		{
			ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder(
				" SELECT COUNT(1) FROM m_clac WHERE ddate IS NULL AND patternCD = @patternCD AND IOdiv = @IOdiv AND zaidiv = @zaidiv ; ");

            sqlCmd.AddParameter("@patternCD", this.divYoshiki.Text);
            sqlCmd.AddParameter("@IOdiv", ICContext.SunpoDiv(this.rbNaisunpo, this.rbGaisunpo));
            sqlCmd.AddParameter("@zaidiv", this.divZaishitsu.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
			{
				cn.Open();
				try
				{
					// COUNT(1) yields an int, matching the cast; the result is true when at least
					// one live row already uses this patternCD, IOdiv and zaidiv combination.
					Int32 cnt = (Int32)sqlCmd.ExecuteScalar(cn);
					return (0 < cnt);
				}
				finally
				{
					cn.Close();
				}
			}
		}

        /// <summary>
		/// IDコード存在チェック
		/// </summary>
		private bool ValidKeyID()
        {
            // Same pattern as ValidKeyCD, counting live rows with the calcCD in keisanCD; true
            // when at least one exists.
            ICSqlCommand sqlCmd = ICSqlClient.CreateBuilder(
                " SELECT COUNT(1) FROM m_clac WHERE ddate IS NULL AND calcCD = @calcCD ; ");

            sqlCmd.AddParameter("@calcCD", this.keisanCD.Text);

            using (SqlConnection cn = ICSqlClient.CreateConnection())
            {
                cn.Open();
                try
                {
                    Int32 cnt = (Int32)sqlCmd.ExecuteScalar(cn);
                    return (0 < cnt);
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        #endregion
        #region ●●●●画面設定●●●●
  
		/// <summary>
		/// 取得したレコードを登録欄に設定する
		/// </summary>
		/// <param name="dr"></param>
		private void FillData(DataRow dr)
		{
            // A non-empty code here makes IsSinkiMode false, so the next save goes through Henko
            // and UpdateDB.
            this.keisanCD.ICSetValue(dr["calcCD"]);
			this.divYoshiki.ICSetValue(dr["patternCD"]);

			// IOdiv "0" checks rbNaisunpo and "1" checks rbGaisunpo; any other value, including
			// DBNull from an empty row, whose ToString gives an empty string, leaves both
			// unchecked.
			String naisunGaisun = dr["IOdiv"].ToString();
			rbNaisunpo.IsChecked = "0".Equals(naisunGaisun);
			rbGaisunpo.IsChecked = "1".Equals(naisunGaisun);

			this.divZaishitsu.ICSetValue(dr["zaidiv"]);

			this.tbA.ICSetValue(dr["valA"]);
			this.tbB.ICSetValue(dr["valB"]);
			this.tbC.ICSetValue(dr["valC"]);
			this.tbD.ICSetValue(dr["valD"]);
			this.tbE.ICSetValue(dr["valE"]);
			this.tbF.ICSetValue(dr["valF"]);
			this.tbG.ICSetValue(dr["valG"]);
			this.tbH.ICSetValue(dr["valH"]);
            this.tbI.ICSetValue(dr["valI"]);
			this.tbJ.ICSetValue(dr["valJ"]);
			this.tbM.ICSetValue(dr["valM"]);
			this.tbN.ICSetValue(dr["valN"]);
            this.tbO.ICSetValue(dr["valO"]);
        }
		#endregion
	}
}
