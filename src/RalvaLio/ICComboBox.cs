/*
 * ComboBox with validation and two optional helper objects that fill its items. Validate resets
 * state and then runs ICValidatorBase.Validate over the selected value, collecting messages in a
 * StringBuilder that ValidateErrorMessage returns. When the combo is initialized it hands itself
 * to whichever helpers were set in XAML. ICCascadingComboBox finds a parent control by name and
 * refills this combo from ICCascadingComboBoxQuery.ExecuteQuery whenever the parent loses focus
 * with a changed value. ICKbComboBox loads the list once from ICCascadingComboBoxQuery.KB.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力チェックのアダプタを持ったComboBoxクラスを定義します。
    /// </summary>
    public class ICComboBox : ComboBox, IICControl
    {
        /// <summary>
        /// IsValidプロパティの依存プロパティを生成します。
        /// これは変更できません。
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ICComboBox), new UIPropertyMetadata(false));

        /// <summary>
        /// バリデートエラーメッセージの置き場を用意。
        /// </summary>
        private StringBuilder _errorMessage = new StringBuilder();

        /// <summary>
        /// ICComboBox クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICComboBox()
        {
            ICValidators = new Collection<ICValidatorBase>();
            IsValid = true;
            // Helpers are read in the Initialized handler, not here, because properties set in
            // XAML have not been assigned yet while the constructor runs.
            Initialized += ICComboBox_Initialized;
        }

        /// <summary>
        /// ComboBox上IsValidプロパティへのバインドを行います。
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (bool)GetValue(IsValidProperty);
            }

            set
            {
                SetValue(IsValidProperty, value);
            }
        }

        /// <summary>
        /// ComboBoxIsValidプロパティをクリアします。
        /// </summary>
        public void ClearIsValid()
        {
            IsValid = true;
            // Clearing the builder keeps messages from an earlier Validate call from being
            // reported again.
            _errorMessage.Clear();
        }

        /// <summary>
        /// 入力チェックのアダプタを持ったComboBoxの入力チェックを行います。
        /// </summary>
        /// <returns>検証結果を返します。</returns>
        public bool Validate()
        {
            // Reset first so IsValid and the message reflect only this run.
            // ICValidatorBase.Validate receives this control and the shared builder, so whatever
            // it writes there is what ValidateErrorMessage later returns.
            ClearIsValid();
            // SelectedValue is converted with ICCommons.ObjectToString, so validators get text
            // rather than the raw value of the SelectedValuePath column.
            bool isValid = ICValidatorBase.Validate(this, ICCommons.ObjectToString(SelectedValue), _errorMessage);
            return isValid;
        }

        /// <summary>
        /// バリデートエラーの際のエラーメッセージのを取得します。
        /// </summary>
        /// <returns>バリデートエラーメッセージを返却</returns>
        public string ValidateErrorMessage()
        {
            return _errorMessage.ToString();
        }

        /// <summary>
        /// バリデートエラー時のエラーメッセージ表示先のコントロールを設定・取得する
        /// </summary>
        public string ValidationErrorControlName { get; set; }

        /// <summary>
        /// ICComboBoxのバリデータを保持するフィールドです。
        /// </summary>
        public Collection<ICValidatorBase> ICValidators { get; set; }

        /// <summary>
        /// このビューが論理画面のフォーカスを受け取ります。 
        /// </summary>
        public new void Focus()
        {
            base.Focus();
        }

        /// <summary>
        /// ComboBox上で連動処理するコントロールを取得します。
        /// </summary>
        public ICCascadingComboBox ICCascadingComboBox { get; set; }

        /// <summary>
        /// ComboBoxに連動処理テーブル区分情報を格納する
        /// </summary>
        public ICKbComboBox ICKbComboBox { get; set; }

        /// <summary>
        /// ComboBoxの値を設定する。
        /// 基本的にバインドを使ってください。
        /// このメソッドはComboBoxバインドし、流し込む値のアセンブル時に用意したメソッドです。
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(string value)
        {
            // The items are refilled from the parent's current value before selecting. Otherwise a
            // value that exists only after cascading would match no item when SelectedValue is
            // set.
            if (ICCascadingComboBox != null)
            {
                //連動元の値からアイテムソースを作り出す
                ICCascadingComboBox.FillItems();
            }
            //連動元ありきの連動先なので
            this.SelectedValue = value;
            // Raising LostFocus by hand lets anything hooked to this combo's LostFocus refill its
            // own items as if the user had left the field. That includes an ICCascadingComboBox
            // that names this combo as its parent.
            this.RaiseEvent(new RoutedEventArgs(ComboBox.LostFocusEvent));

        }


        /// <summary>
        /// 初期化の時です
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICComboBox_Initialized(object sender, EventArgs e)
        {
            //代入があるということは、最初は空にせよ項目を作っておく必要がある
            if (ICCascadingComboBox != null)
            {
                // 本コンボの初期化時に自分が関連づけられている連動用設定クラスを初期化する
                ICCascadingComboBox.Initialized(this);
            }

            //代入があるということは、最初は空にせよ項目を作っておく必要がある
            if (ICKbComboBox != null)
            {
                // When both helpers are set, the cascading one runs first; this one then replaces
                // the item source and overwrites DisplayMemberPath and SelectedValuePath.
                ICKbComboBox.Initialized(this);
            }
        }
    }

    /// <summary>
    /// 連動しているコンボボックスの場合の情報を定義します。
    /// </summary>
    public class ICCascadingComboBox
    {
        /// <summary>
        /// ラベルコードを取得/設定する
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// 連動し ComboBox より上位 (依存元) にある コントロールの名前を取得/設定する
        /// </summary>
        public string ParentCtrlName { get; set; }

        //アイテムの基礎になる、CmbBoxの項目が0のときの説明
        /// <summary>
        /// ICComboBox に連動対象がなかった場合の説明を取得/設定する
        /// </summary>
        public string EmptyText { get; set; }

        // 連動先のコンボ本体
        private ICComboBox TargetCtrl { get; set; }

        //コンボより上位にある入力項目
        private Control ParentCtrl { get; set; }

        /// <summary>
        /// 本オブジェクトが連動する ComboBox の初期化時に呼び出される Init メソッドです
        /// </summary>
        /// <param name="target">初期化時のCmbBox(連動の元になる方)を取得</param>
        // ICComboBoxのINITIALIZED時に起動するメソッド
        public void Initialized(ICComboBox target)
        {
            // 初期化されるコンボボックスを取得する
            TargetCtrl = target;
            // 連動元の入力項目を取得する
            ParentCtrl = ICCommons.SearchCtrl(TargetCtrl, ParentCtrlName); // 設定したコントロール名で検索
            // 入力項目がフォーカスを失ったときの処理を構成
            if (ParentCtrl != null)
            {
                // The handler is attached only when the named control was found. With no parent,
                // FillItems reads an empty value equal to the initial _parentValue and returns at
                // once, so the placeholder row stays.
                ParentCtrl.LostFocus += new RoutedEventHandler(ParentLostFocus);
            }
            // 表示列と値列が指定されている場合、説明だけの行で初期化する
            if (!string.IsNullOrEmpty(TargetCtrl.DisplayMemberPath) && !string.IsNullOrEmpty(TargetCtrl.SelectedValuePath))
            {
                // 新規データテーブルをこしらえる
                DataTable dt = new DataTable();
                // そこに表示文字列と値の列を加える
                dt.Columns.Add(TargetCtrl.DisplayMemberPath);
                // The columns are named after the combo's own paths, so the placeholder row binds
                // the same way query results will. With DisplayMemberPath "name" and
                // SelectedValuePath "code", the table gets columns name and code.
                dt.Columns.Add(TargetCtrl.SelectedValuePath);

                // 説明が記述された行を作る
                DataRow dr = dt.NewRow();
                // Only the display column gets EmptyText; the value column is left unset, so the
                // placeholder row carries no value.
                dr[TargetCtrl.DisplayMemberPath] = EmptyText;
                // 作った行をテーブルに追加する
                dt.Rows.Add(dr);
                // ComboBox に値を設定する
                ICCommons.SetItemSourceAndSelectFirst(TargetCtrl, dt);
            }
        }

        /// <summary>
        /// 連動元のコントロールがフォーカスを失った時に、連動コンボのアイテムを刺しなおすメソッドを実行
        /// </summary>
        /// <param name="sender">イベントの発生コントロールのインスタンス</param>
        /// <param name="e">イベントの引数</param>
        public void ParentLostFocus(object sender, EventArgs e)
        {
            FillItems();
        }

        // 前回連動元から取得した値
        private string _parentValue = string.Empty;
        /// <summary>
        /// ComboBoxにアイテムを埋める
        /// </summary>
        public void FillItems()
        {
            // 連動元の値
            string value = string.Empty;

            // Only TextBox and ComboBox parents are read; any other control type, or a missing
            // parent, leaves value as the empty string.
            if (ParentCtrl is TextBox)
            {
                value = ((TextBox)ParentCtrl).Text;
            }
            if (ParentCtrl is ComboBox)
            {
                //ComboBoxの場合、値が格納されているのは、テキストプロパティではないので取得方法が違う
                //値がNullでも動くようにしておく
                value = ICCommons.ObjectToString(((ComboBox)ParentCtrl).SelectedValue);
            }

            // This is a case-sensitive comparison with the last value acted on. LostFocus fires
            // every time the user leaves the parent, so an unchanged value does not re-query or
            // reset the selection. Since _parentValue starts empty, a parent that is still blank
            // triggers no query either.
            if (String.Compare(_parentValue, value, false) == 0)
            {
                //フォーカスはずれたけど、値に差異なし
                return;
            }

            // The value is stored before the query runs, so if ExecuteQuery fails, the same parent
            // value counts as already handled on the next call.
            _parentValue = value;

            // The query receives the Label, the parent control, its value and this combo, and the
            // table it returns becomes the new item source.
            DataTable dt = ICCascadingComboBoxQuery.ExecuteQuery(Label, ParentCtrl, value, TargetCtrl);

            // A non-empty EmptyText goes to SetItemSourceAndEmptyItem together with null;
            // otherwise the table is set with SetItemSourceAndSelectFirst.
            if (!string.IsNullOrEmpty(EmptyText))
            {
                ICCommons.SetItemSourceAndEmptyItem(TargetCtrl, dt, null, EmptyText);
            }
            else
            {
                ICCommons.SetItemSourceAndSelectFirst(TargetCtrl, dt);
            }
        }
    }

    /// <summary>
    /// 相手が共通区分情報の場合の情報を定義します。
    /// </summary>
    public class ICKbComboBox
    {
        /// <summary>
        /// KS名をxamlから設定・取得する
        /// </summary>
        public string Kscode { get; set; }

        /// <summary>
        /// ICComboBox に連動対象がなかった場合の説明を取得/設定する
        /// </summary>
        public string EmptyText { get; set; }

        public ICKbComboBox()
        {
            // This is the default placeholder text. Setting EmptyText to an empty string in XAML
            // switches Initialized to the SetItemSourceAndSelectFirst branch.
            EmptyText = "選択してください。";
        }

        /// <summary>
        /// 本オブジェクトが連動する ComboBox の初期化時に呼び出される Init メソッドです
        /// </summary>
        /// <param name="target">初期化時のCmbBox(ここに入れたい値が表示される)を取得</param>
        public void Initialized(ICComboBox target)
        {
            // 値：表示の関係性をここで指定する
            target.DisplayMemberPath = "kbname";
            // These paths are fixed and override any set in XAML, so the table from KB must supply
            // columns named kbname and kbcode.
            target.SelectedValuePath = "kbcode";

            // 共通区分情報を取得する
            DataTable dt = ICCascadingComboBoxQuery.KB(Kscode);

            if (!string.IsNullOrEmpty(EmptyText))
            {
                ICCommons.SetItemSourceAndEmptyItem(target, dt, null, EmptyText);
            }
            else
            {
                ICCommons.SetItemSourceAndSelectFirst(target, dt);
            }
        }
    }
   
}
