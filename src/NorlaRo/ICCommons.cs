/*
 * Shared helpers for the entry pages: standard message boxes, checks of input against master
 * tables, conversion of database values, date arithmetic for closing days, CSV export, recursive
 * operations over a panel's logical tree, report preview and master search dialogs. Every failing
 * validation goes through Invalid, which flags the control, names the item in an error message and
 * puts focus back, so callers only test the returned bool. Database checks run COUNT queries
 * through ICSqlCommand on a connection the caller has already opened. The search dialog wrappers
 * copy the number column of the chosen row into the target text box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.ActiveReports;
using Smart.RalvaLio;
using Smart.Reports;

namespace Smart.NorlaRo
{
    /// <summary>
    /// 画面共通の処理（メッセージ、入力チェック、変換、コントロール操作）
    /// </summary>
    public static class ICCommons
    {
        #region メッセージ

        /// <summary>
        /// 処理完了メッセージを表示する
        /// </summary>
        public static void ShowCompleteMessageBox()
        {
            MessageBox.Show("処理が完了しました。", "完了", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 該当データなしメッセージを表示する
        /// </summary>
        public static void ShowNoDataMessageBox()
        {
            MessageBox.Show("該当するデータがありません。", "確認", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 登録エラーメッセージを表示する
        /// </summary>
        public static void ShowInsertErrorMessageBox()
        {
            MessageBox.Show("登録に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 更新エラーメッセージを表示する
        /// </summary>
        public static void ShowUpdateErrorMessageBox()
        {
            MessageBox.Show("更新に失敗しました。\n他の端末で変更または削除された可能性があります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 削除エラーメッセージを表示する
        /// </summary>
        public static void ShowDeleteErrorMessageBox()
        {
            MessageBox.Show("削除に失敗しました。\n他の端末で変更または削除された可能性があります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 番号重複メッセージを表示する
        /// </summary>
        public static void ShowDupeNoMessageBox()
        {
            MessageBox.Show("番号が重複しています。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// コード重複メッセージを表示する
        /// </summary>
        public static void ShowDupeCodeMessageBox()
        {
            MessageBox.Show("コードが重複しています。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 必須入力エラーメッセージを表示する
        /// </summary>
        public static void ShowRequireErrorMessageBox()
        {
            MessageBox.Show("必須項目が入力されていません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 必須入力メッセージを表示する
        /// </summary>
        /// <param name="itemName">項目名</param>
        public static void ShowRequireMessageBox(string itemName)
        {
            MessageBox.Show(string.Format("{0}を入力してください。", itemName), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 入力値不正メッセージを表示する
        /// </summary>
        /// <param name="itemName">項目名</param>
        public static void ShowIncorrectMessageBox(string itemName)
        {
            MessageBox.Show(string.Format("{0}が正しくありません。", itemName), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 未選択メッセージを表示する
        /// </summary>
        /// <param name="itemName">項目名</param>
        public static void ShowNoSelectMessageBox(string itemName)
        {
            MessageBox.Show(string.Format("{0}が選択されていません。", itemName), "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// 登録件数上限メッセージを表示する
        /// </summary>
        /// <param name="itemName">項目名</param>
        public static void ShowExceedsLimitCountMessageBox(string itemName)
        {
            MessageBox.Show(string.Format("試用版で登録できる{0}の件数を超えています。", itemName), "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// 計算不可メッセージを表示する
        /// </summary>
        /// <param name="reason">理由</param>
        /// <param name="itemName">項目名</param>
        public static void ShowNoCalcMessageBox(string reason, string itemName)
        {
            MessageBox.Show(string.Format("{0}のため、{1}は計算できません。", reason, itemName), "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// 登録・変更・削除の確認メッセージを表示する
        /// </summary>
        /// <param name="isAdd">新規登録</param>
        /// <param name="isMod">変更</param>
        /// <param name="isDelete">削除</param>
        /// <returns>OKならtrue</returns>
        public static bool ShowConfirmAddModDeleteMessageBox(bool isAdd, bool isMod, bool isDelete = false)
        {
            // The word is chosen by priority: delete first, then modify, otherwise register. For
            // example, isMod and isDelete both true still asks about deletion.
            string action = isDelete ? "削除" : isMod ? "変更" : "登録";
            // Only the OK button yields true; Cancel or closing the box yields false.
            return MessageBoxResult.OK == MessageBox.Show(string.Format("{0}します。よろしいですか？", action), "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// 削除の確認メッセージを表示する
        /// </summary>
        /// <returns>OKならtrue</returns>
        public static bool ShowConfirmDeleteMessageBox()
        {
            return ShowConfirmAddModDeleteMessageBox(false, false, true);
        }

        /// <summary>
        /// 変更して印刷する確認メッセージを表示する
        /// </summary>
        public static MessageBoxResult ShowConfirmModPrintMessageBox()
        {
            return MessageBox.Show("変更して印刷します。よろしいですか？", "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// 回収済みにする確認メッセージを表示する
        /// </summary>
        public static MessageBoxResult ShowConfirmModKaisyuOnMessageBox()
        {
            return MessageBox.Show("回収済みにします。よろしいですか？", "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// 未回収に戻す確認メッセージを表示する
        /// </summary>
        public static MessageBoxResult ShowConfirmModKaisyuOffMessageBox()
        {
            return MessageBox.Show("未回収に戻します。よろしいですか？", "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        #endregion

        #region 入力チェック

        /// <summary>
        /// 検索画面を開くキー（↑または↓）が離されたかどうか
        /// </summary>
        public static bool IsKeyDown_Up(KeyEventArgs e)
        {
            // Either arrow key returns true. Whether the key was pressed or released depends on
            // which event the caller passes in as e.
            return Key.Down == e.Key || Key.Up == e.Key;
        }

        /// <summary>
        /// 入力エラーを表示し、コントロールにフォーカスを戻す
        /// </summary>
        private static bool Invalid(IICControl c, string itemName)
        {
            // Marks the control invalid, shows the message naming the item, then puts focus back
            // on the control. The constant false lets a check end with return Invalid(...).
            c.IsValid = false;
            ShowIncorrectMessageBox(itemName);
            c.Focus();
            return false;
        }

        /// <summary>
        /// 区分マスタに存在するかどうか（テキスト入力）
        /// </summary>
        /// <param name="con">接続（オープン済み）</param>
        /// <param name="divNO">区分NO</param>
        /// <param name="cd">区分CDのテキストボックス</param>
        /// <param name="itemName">項目名</param>
        public static bool IsValidDivCD(SqlConnection con, int divNO, ICTextBox cd, string itemName)
        {
            // The text is passed exactly as typed; ICCommonQuery decides whether a code is valid.
            if (ICCommonQuery.IsValidDivCD(con, divNO, cd.Text))
            {
                return true;
            }
            return Invalid(cd, itemName);
        }

        /// <summary>
        /// 区分マスタに存在するかどうか（ラジオボタン選択）
        /// </summary>
        /// <param name="con">接続（オープン済み）</param>
        /// <param name="divNO">区分NO</param>
        /// <param name="cd">選択から求めた区分CD</param>
        /// <param name="radios">区分のラジオボタン</param>
        /// <param name="itemName">項目名</param>
        public static bool IsValidDivCD(SqlConnection con, int divNO, string cd, List<ICRadioButton> radios, string itemName)
        {
            if (ICCommonQuery.IsValidDivCD(con, divNO, cd))
            {
                return true;
            }
            // The error is marked on the first radio button of the group, and that button also
            // takes focus, so the list needs at least one element.
            return Invalid(radios[0], itemName);
        }

        /// <summary>
        /// 件数を数えるクエリ（@NO を含む）で番号が存在するかどうか
        /// </summary>
        /// <param name="con">接続（オープン済み）</param>
        /// <param name="countQuery">COUNTクエリ</param>
        /// <param name="no">番号</param>
        public static bool IsValidNO(SqlConnection con, string countQuery, string no)
        {
            // The query text must contain the @NO parameter. Any count above zero means the number
            // exists.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(countQuery);
            sc.AddParameter("@NO", no);
            return 0 < Convert.ToInt32(sc.ExecuteScalar(con));
        }

        /// <summary>
        /// マスタに有効な番号として存在するかどうか。未入力は存在チェックしない。
        /// </summary>
        private static bool IsValidMasterNO(SqlConnection con, string countQuery, ICTextBox no, string itemName)
        {
            // Empty input passes without running a query, so an optional master number is only
            // checked once something is entered.
            if (string.IsNullOrEmpty(no.Text))
            {
                return true;
            }
            // The value goes through IntValue before it is sent, so the query receives the text
            // box's integer form rather than its raw text.
            if (IsValidNO(con, countQuery, no.IntValue().ToString()))
            {
                return true;
            }
            return Invalid(no, itemName);
        }

        /// <summary>
        /// 得意先番号が存在するかどうか
        /// </summary>
        public static bool IsValidNO_Client(SqlConnection con, ICTextBox no, string itemName)
        {
            // Only rows whose ddate is NULL are counted. A number found only on rows with a ddate
            // fails the check.
            return IsValidMasterNO(con, " SELECT COUNT(*) FROM m_client WHERE ddate IS NULL AND clientNO = @NO ", no, itemName);
        }

        /// <summary>
        /// 請求先（自身が請求先の得意先）番号が存在するかどうか
        /// </summary>
        public static bool IsValidNO_ClaimClient(SqlConnection con, ICTextBox no, string itemName)
        {
            // The extra condition clientCD = claimclientCD admits only clients that are their own
            // claim client.
            return IsValidMasterNO(con, " SELECT COUNT(*) FROM m_client WHERE ddate IS NULL AND clientCD = claimclientCD AND clientNO = @NO ", no, itemName);
        }

        /// <summary>
        /// 商品番号が存在するかどうか
        /// </summary>
        public static bool IsValidNO_Item(SqlConnection con, ICTextBox no, string itemName)
        {
            return IsValidMasterNO(con, " SELECT COUNT(*) FROM m_item WHERE ddate IS NULL AND itemNO = @NO ", no, itemName);
        }

        /// <summary>
        /// 材質番号が存在するかどうか
        /// </summary>
        public static bool IsValidNO_Materials(SqlConnection con, ICTextBox no, string itemName)
        {
            return IsValidMasterNO(con, " SELECT COUNT(*) FROM m_materials WHERE ddate IS NULL AND materialNO = @NO ", no, itemName);
        }

        /// <summary>
        /// 仕入先番号が存在するかどうか
        /// </summary>
        public static bool IsValidNO_Supplier(SqlConnection con, ICTextBox no, string itemName)
        {
            return IsValidMasterNO(con, " SELECT COUNT(*) FROM m_supplier WHERE ddate IS NULL AND supplierNO = @NO ", no, itemName);
        }

        /// <summary>
        /// 番号が他のコードで既に使われているかどうか。使われていればメッセージを表示する。
        /// </summary>
        private static bool IsExistMasterNO(SqlConnection con, string table, string noName, string cdName, ICTextBox no, ICTextBox cd, string itemName)
        {
            // Table and column names are concatenated into the SQL because parameters cannot stand
            // for identifiers. They come only from the fixed strings in the three wrappers below,
            // while the entered values go through @NO and @CD.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT COUNT(*) FROM " + table +
                " WHERE ddate IS NULL AND " + noName + " = @NO AND (@CD IS NULL OR " + cdName + " <> @CD) ");
            sc.AddParameter("@NO", no.IntValue());
            // An empty code box sends NULL for @CD, so any live row with that number counts as a
            // duplicate. Otherwise the record's own code is excluded. For example, editing code 12
            // with number 5 finds a clash only if some other code already uses 5.
            sc.AddParameter("@CD", string.IsNullOrEmpty(cd.Text) ? (object)DBNull.Value : cd.IntValue());
            // Zero matches means the number is free; false is returned and no message is shown.
            if (0 == Convert.ToInt32(sc.ExecuteScalar(con)))
            {
                return false;
            }
            // Unlike the IsValid checks, this returns true in the error case, so callers stop when
            // it returns true.
            no.IsValid = false;
            MessageBox.Show(string.Format("{0}は既に登録されています。", itemName), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            no.Focus();
            return true;
        }

        /// <summary>
        /// 得意先番号が他の得意先で使われているかどうか
        /// </summary>
        public static bool IsExistNO_Client(SqlConnection con, ICTextBox no, ICTextBox cd, string itemName)
        {
            return IsExistMasterNO(con, "m_client", "clientNO", "clientCD", no, cd, itemName);
        }

        /// <summary>
        /// 材質番号が他の材質で使われているかどうか
        /// </summary>
        public static bool IsExistNO_Materials(SqlConnection con, ICTextBox no, ICTextBox cd, string itemName)
        {
            return IsExistMasterNO(con, "m_materials", "materialNO", "materialCD", no, cd, itemName);
        }

        /// <summary>
        /// 仕入先番号が他の仕入先で使われているかどうか
        /// </summary>
        public static bool IsExistNO_Supplier(SqlConnection con, ICTextBox no, ICTextBox cd, string itemName)
        {
            return IsExistMasterNO(con, "m_supplier", "supplierNO", "supplierCD", no, cd, itemName);
        }

        /// <summary>
        /// 半角（ｶﾅ・英数記号）のみかどうか。未入力は正しいとする。
        /// </summary>
        public static bool IsValidateKana(ICTextBox tb, string itemName)
        {
            // Accepts only printable ASCII, from space through tilde, and the half-width katakana
            // block U+FF61 to U+FF9F. The * quantifier lets an empty string match.
            if (Regex.IsMatch(tb.Text, @"^[\u0020-\u007E\uFF61-\uFF9F]*$"))
            {
                return true;
            }
            return Invalid(tb, itemName);
        }

        /// <summary>
        /// 締日・集金日（1～31、30は月末）として正しいかどうか。未入力は正しいとする。
        /// </summary>
        public static bool IsValidateShimeBi(ICTextBox tb, string itemName)
        {
            int day;
            // Any whole number from 1 to 31 passes, and 30 gets no special handling here. Text
            // such as 0, 32 or ab fails.
            if (string.IsNullOrEmpty(tb.Text) || (int.TryParse(tb.Text, out day) && 1 <= day && day <= 31))
            {
                return true;
            }
            return Invalid(tb, itemName);
        }

        #endregion

        #region 変換

        /// <summary>
        /// オブジェクトを文字列にする。null、DBNullは空文字
        /// </summary>
        public static string ObjectToString(object value)
        {
            // Both a C# null and DBNull.Value from a data row become the empty string, so callers
            // need no separate DBNull test.
            if (null == value || DBNull.Value == value)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// nullを空文字にする
        /// </summary>
        public static string NullToEmpty(string s)
        {
            return s ?? string.Empty;
        }

        /// <summary>
        /// オブジェクトを数値にする。null、DBNull、数値でない値は0
        /// </summary>
        public static decimal ObjectToDecimal(object value)
        {
            decimal d;
            // Parsing works on the string form, so null, DBNull and non-numeric text such as abc
            // all end up as 0. decimal.TryParse uses the current culture.
            if (decimal.TryParse(ObjectToString(value), out d))
            {
                return d;
            }
            return 0;
        }

        /// <summary>
        /// 行の列の値を数値にする。行がない（null）場合は0
        /// </summary>
        public static decimal ToDecimal(DataRow row, string column)
        {
            // A missing row gives 0 instead of throwing, which suits lookups that may find
            // nothing.
            return null == row ? 0 : ObjectToDecimal(row[column]);
        }

        /// <summary>
        /// 読み込んだ行の列の値を整数にする。行がない場合、DBNullの場合はnull
        /// </summary>
        public static object DBValueToNullOrInt(SqlDataReader reader, string column)
        {
            // An empty result yields null through HasRows. For a non-empty result, the caller must
            // already have called Read so the reader is on a row.
            if (!reader.HasRows || reader.IsDBNull(reader.GetOrdinal(column)))
            {
                return null;
            }
            return Convert.ToInt32(reader[column]);
        }

        /// <summary>
        /// 指定した位置の列を削除する
        /// </summary>
        public static DataTable DelColum(DataTable dt, int[] columnIndexes)
        {
            // Indexes are removed from highest to lowest, so earlier removals do not shift later
            // ones. For {1, 3}, column 3 goes first and then column 1. The table passed in is
            // changed and is also returned.
            foreach (int index in columnIndexes.OrderByDescending(i => i))
            {
                dt.Columns.RemoveAt(index);
            }
            return dt;
        }

        #endregion

        #region 日付

        /// <summary>
        /// 月初日
        /// </summary>
        public static DateTime CalGessyo(int year, int month)
        {
            // An out-of-range year or month makes the DateTime constructor throw.
            return new DateTime(year, month, 1);
        }

        /// <summary>
        /// 月末日
        /// </summary>
        public static DateTime? CalGetsumatsu(int year, int month)
        {
            // The result is the first day of the next month minus one day. For February of a leap
            // year, the first of March minus one day gives the 29th.
            return CalGessyo(year, month).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// 指定日以前で直近の締日（5日、10日、15日、20日、25日、30日＝月末）
        /// </summary>
        public static int Last5or10Day(DateTime d)
        {
            // 月末日（2月28日など）は月末締め
            int day = 1 == d.AddDays(1).Day ? 30 : Math.Min(30, d.Day / 5 * 5);
            // 5日より前は前月末締め
            return 0 == day ? 30 : day;
        }

        #endregion

        #region ファイル出力

        /// <summary>
        /// データをCSVで出力フォルダへ書き出す
        /// </summary>
        /// <param name="fileName">ファイル名（拡張子なし）</param>
        /// <param name="header">見出し（先頭からこの数の列を出力する）</param>
        /// <param name="data">データ</param>
        public static void FileWriter(string fileName, string[] header, DataTable data)
        {
            // A configured format replaces the default {0}.csv, and fileName is substituted for
            // {0}.
            string format = string.IsNullOrEmpty(ICAppConfigs.FileOutputFormat) ? "{0}.csv" : ICAppConfigs.FileOutputFormat;
            // The folder is relative to the current directory. CreateDirectory does nothing when
            // the folder already exists.
            string folder = Path.Combine(Environment.CurrentDirectory, ICAppConfigs.FileOutputFolder);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, string.Format(format, fileName));

            // Only as many columns as both the header and the table have are written. Five
            // headings over three columns give three, and so do three headings over five columns.
            int count = Math.Min(header.Length, data.Columns.Count);
            // Passing false overwrites any existing file with the same name. The text is written
            // in Shift_JIS.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding("Shift_JIS")))
            {
                // Headings are written as they are, without quotes.
                sw.WriteLine(string.Join(",", header.Take(count)));
                foreach (DataRow row in data.Rows)
                {
                    // Each value is wrapped in double quotes and any quotes inside it are doubled,
                    // so a value containing a comma or a quote stays one field. For example, a"b
                    // is written as "a""b".
                    sw.WriteLine(string.Join(",", Enumerable.Range(0, count)
                        .Select(i => "\"" + ObjectToString(row[i]).Replace("\"", "\"\"") + "\"")));
                }
            }
            // The message shows the full path after the writer has been closed.
            MessageBox.Show(string.Format("{0}\nに出力しました。", path), "完了", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region コントロール操作

        /// <summary>
        /// 名前でコントロールを探す
        /// </summary>
        /// <param name="from">探し始めるコントロール</param>
        /// <param name="name">コントロール名</param>
        public static Control SearchCtrl(FrameworkElement from, string name)
        {
            // A null starting element or an empty name returns null without searching.
            if (null == from || string.IsNullOrEmpty(name))
            {
                return null;
            }
            // FindName looks only in the name scope of the starting element.
            Control ctrl = from.FindName(name) as Control;
            if (null != ctrl)
            {
                return ctrl;
            }
            // 名前スコープにない場合は論理ツリーの最上位から探す
            DependencyObject root = from;
            // The loop climbs logical parents to the top so that FindLogicalNode can search the
            // whole tree the element belongs to.
            while (null != LogicalTreeHelper.GetParent(root))
            {
                root = LogicalTreeHelper.GetParent(root);
            }
            return LogicalTreeHelper.FindLogicalNode(root, name) as Control;
        }

        /// <summary>
        /// アイテムソースを設定して先頭を選択する
        /// </summary>
        public static void SetItemSourceAndSelectFirst(ICComboBox cb, DataTable dt)
        {
            // A null table clears the list. An empty table leaves nothing selected (index -1).
            cb.ItemsSource = null == dt ? null : dt.DefaultView;
            cb.SelectedIndex = (null != dt && 0 < dt.Rows.Count) ? 0 : -1;
        }

        /// <summary>
        /// 先頭に空の項目を加えてアイテムソースを設定し、空の項目を選択する
        /// </summary>
        /// <param name="cb">コンボボックス</param>
        /// <param name="dt">項目</param>
        /// <param name="emptyValue">空の項目の値</param>
        /// <param name="emptyText">空の項目の表示</param>
        public static void SetItemSourceAndEmptyItem(ICComboBox cb, DataTable dt, object emptyValue, string emptyText)
        {
            // The table is copied so the blank row is not added to the caller's table. A null
            // table starts from a new empty one.
            DataTable items = null == dt ? new DataTable() : dt.Copy();
            // Missing display or value columns are added so the blank row has somewhere to hold
            // its text and value, which matters when dt is null.
            foreach (string column in new[] { cb.DisplayMemberPath, cb.SelectedValuePath })
            {
                if (!string.IsNullOrEmpty(column) && !items.Columns.Contains(column))
                {
                    items.Columns.Add(column);
                }
            }
            DataRow dr = items.NewRow();
            if (!string.IsNullOrEmpty(cb.DisplayMemberPath))
            {
                dr[cb.DisplayMemberPath] = emptyText;
            }
            if (!string.IsNullOrEmpty(cb.SelectedValuePath))
            {
                // A null emptyValue is stored as DBNull.
                dr[cb.SelectedValuePath] = emptyValue ?? DBNull.Value;
            }
            // Inserting at index 0 puts the blank row first, and SetItemSourceAndSelectFirst then
            // selects it.
            items.Rows.InsertAt(dr, 0);
            SetItemSourceAndSelectFirst(cb, items);
        }

        /// <summary>
        /// 論理ツリーの子要素
        /// </summary>
        private static IEnumerable<DependencyObject> LogicalChildren(DependencyObject parent)
        {
            // OfType drops logical children that are not DependencyObjects, such as plain strings
            // used as content.
            return LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>();
        }

        /// <summary>
        /// パネル内の入力をすべてクリアする
        /// </summary>
        public static void ClearRecur(Panel panel)
        {
            // The cast chooses the private DependencyObject overload, so the recursion can cover
            // elements of any type.
            ClearRecur((DependencyObject)panel);
        }

        private static void ClearRecur(DependencyObject parent)
        {
            foreach (DependencyObject child in LogicalChildren(parent))
            {
                // A control that gets cleared is not searched further. Only elements matching none
                // of the listed types are walked into, and a DataGrid is neither cleared nor
                // entered. ICTextBox is tested first so that it is reset through SetInitialText
                // rather than by assigning Text.
                if (child is ICTextBox)
                {
                    ((ICTextBox)child).SetInitialText(string.Empty);
                }
                else if (child is TextBox)
                {
                    ((TextBox)child).Text = string.Empty;
                }
                else if (child is ComboBox)
                {
                    ComboBox cb = (ComboBox)child;
                    // A combo box goes back to its first item. For lists built by
                    // SetItemSourceAndEmptyItem, that is the blank entry.
                    cb.SelectedIndex = 0 < cb.Items.Count ? 0 : -1;
                }
                else if (child is CheckBox)
                {
                    ((CheckBox)child).IsChecked = false;
                }
                else if (child is DatePicker)
                {
                    ((DatePicker)child).SelectedDate = null;
                }
                else if (!(child is DataGrid))
                {
                    ClearRecur(child);
                }
            }
        }

        /// <summary>
        /// パネル内のコントロールの使用可否をすべて設定する
        /// </summary>
        public static void SetIsEnabledRecur(Panel panel, bool isEnabled)
        {
            SetIsEnabledRecur((DependencyObject)panel, isEnabled);
        }

        private static void SetIsEnabledRecur(DependencyObject parent, bool isEnabled)
        {
            foreach (DependencyObject child in LogicalChildren(parent))
            {
                // Labels keep their current state; every other Control is switched.
                if (child is Control && !(child is Label))
                {
                    ((Control)child).IsEnabled = isEnabled;
                }
                // The recursion also goes into controls, so nested children are reached. It stops
                // at a DataGrid, whose contents are left as they are.
                if (!(child is DataGrid))
                {
                    SetIsEnabledRecur(child, isEnabled);
                }
            }
        }

        /// <summary>
        /// テキストボックス（と配下のテキストボックス）の読み取り専用を設定する
        /// </summary>
        public static void SetIsReadOnlyRecur(DependencyObject target, bool isReadOnly)
        {
            // XAML の初期化中（SelectedIndex の設定で SelectionChanged が発生した時点）は対象がまだ無い
            if (null == target)
            {
                return;
            }
            if (target is TextBox)
            {
                ((TextBox)target).IsReadOnly = isReadOnly;
            }
            // The walk covers all logical children, including those of text boxes, with no type
            // excluded.
            foreach (DependencyObject child in LogicalChildren(target))
            {
                SetIsReadOnlyRecur(child, isReadOnly);
            }
        }

        /// <summary>
        /// グリッドで選択している行
        /// </summary>
        /// <returns>未選択ならnull</returns>
        public static DataRow GetSelectedDataRow(DataGrid grid)
        {
            // Only items bound through a DataView are recognized. No selection, or an item of
            // another type, gives null.
            DataRowView view = grid.SelectedItem as DataRowView;
            return null == view ? null : view.Row;
        }

        /// <summary>
        /// ビジュアルツリーから指定した型の最初の子要素を探す
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // The search is depth-first: each child is tested before its descendants, and the
            // first match in child order wins.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (null != found)
                {
                    return found;
                }
            }
            return null;
        }

        #endregion

        #region 帳票

        /// <summary>
        /// 作成済みの帳票をプレビュー画面に表示する
        /// </summary>
        /// <param name="title">画面タイトル</param>
        /// <param name="report">Run済みの帳票</param>
        public static void ShowReportViewer(string title, SectionReport report)
        {
            // ShowDialog makes the viewer modal. The report must already have been run so that its
            // Document holds the pages.
            Viewer viewer = new Viewer();
            viewer.viewer1.Document = report.Document;
            viewer.Text = title;
            viewer.ShowDialog();
        }

        #endregion

        #region 検索画面

        // マスタの検索画面

        /// <summary>
        /// 検索画面で選ばれた行の番号をテキストボックスに入れ、フォーカスを移す
        /// </summary>
        /// <param name="target">番号を入れるテキストボックス</param>
        /// <param name="row">選ばれた行（未選択ならnull）</param>
        /// <param name="column">番号の列名</param>
        private static void SetKensakuResult(ICTextBox target, DataRow row, string column)
        {
            // Closing the search without choosing a row leaves the text box and the focus
            // unchanged.
            if (null == row)
            {
                return;
            }
            // The raw cell value is passed to ICSetValue, and then focus moves to the box.
            target.ICSetValue(row[column]);
            target.Focus();
        }

        /// <summary>
        /// 得意先検索画面を開き、選ばれた得意先番号を入れる
        /// </summary>
        public static void ShowDialogTokuisakiKensaku(ICTextBox target)
        {
            SetKensakuResult(target, Pages.Master.TokuisakiKensaku.ShowDialog(false), "clientNO");
        }

        /// <summary>
        /// 請求先検索画面を開き、選ばれた請求先番号を入れる
        /// </summary>
        public static void ShowDialogSeikyusakiKensaku(ICTextBox target)
        {
            SetKensakuResult(target, Pages.Master.SeikyusakiKensaku.ShowDialog(false), "clientNO");
        }

        /// <summary>
        /// 仕入先検索画面を開き、選ばれた仕入先番号を入れる
        /// </summary>
        public static void ShowDialogShiiresakiKensaku(ICTextBox target)
        {
            SetKensakuResult(target, Pages.Master.ShiiresakiKensaku.ShowDialog(string.Empty, false), "supplierNO");
        }

        /// <summary>
        /// 材質検索画面を開き、選ばれた材質番号を入れる
        /// </summary>
        public static void ShowDialogZaishitsuKensaku(ICTextBox target)
        {
            SetKensakuResult(target, Pages.Master.ZaishitsuKensaku.ShowDialog(string.Empty, string.Empty, false), "materialNO");
        }

        // 商品の検索画面

        /// <summary>
        /// 商品検索画面を開き、選ばれた商品番号を入れる
        /// </summary>
        public static void ShowDialogSyohinKensaku(ICTextBox target)
        {
            SetKensakuResult(target, Pages.HanbaiKanri.SyohinKensaku.ShowDialog(), "itemNO");
        }

        /// <summary>
        /// 売上入力用：商品検索画面を開き、選ばれた商品番号を入れる（フォーカスは呼び出し元が品名へ移す）
        /// </summary>
        public static void ShowDialogSyohinKensakuUri(ICTextBox target)
        {
            // Unlike ShowDialogSyohinKensaku, this does not focus the box; the caller moves focus
            // itself.
            DataRow row = Pages.HanbaiKanri.SyohinKensaku.ShowDialog();
            if (null != row)
            {
                target.ICSetValue(row["itemNO"]);
            }
        }

        #endregion
    }
}
