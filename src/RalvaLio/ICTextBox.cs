/*
 * Extends the WPF TextBox with input filtering, display formatting and validation, all driven by
 * the validators in ICValidators. At initialization the number and date validators in that
 * collection set private flags and a display format. TextChanged then reverts text that breaks
 * those flags to the last accepted text. GotFocus strips commas for editing. LostFocus, whether
 * real or raised by SetText, reformats numbers, normalizes dates, fills linked name boxes and
 * raises ICValueChanged when the text differs from the last remembered value. Validate runs the
 * validators through ICValidatorBase.Validate and keeps their messages in a buffer that
 * ClearIsValid empties.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Linq;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力検証付きテキストボックス
    /// </summary>
    public class ICTextBox : TextBox, IICControl
    {
        /// <summary>
        /// 定義した変更イベント
        /// </summary>
        public event EventHandler ICValueChanged;

        /// <summary>
        /// 数字入力のフラグ
        /// </summary>
        private bool _isNumber;
        /// <summary>
        /// 数字に「，」入力できるかのフラグ
        /// </summary>
        private bool _allowComma;
        /// <summary>
        /// 日付入力のフラグ
        /// </summary>
        private bool _isDate;
        /// <summary>
        /// 検証エラーメッセージを保持する
        /// </summary>
        private StringBuilder _errorMessage = new StringBuilder();
        /// <summary>
        /// 初回設定した値を保持する、値が変更され時、変更したイベントを送る
        /// </summary>
        private string _valueText = string.Empty;
        /// <summary>
        /// チェック確認を行った値を保持する。数字以外の値を入力したなら、
        /// それに変更する前の入力した値を元に戻す
        /// </summary>
        private string _validText = string.Empty;
        /// <summary>
        /// 数字に控除できるかのフラグ
        /// </summary>
        private bool _allowMinus = true;
        /// <summary>
        /// 数字の型は時、「"."」入力できないので、そのフラグ
        /// </summary>
        private bool _allowDig = true;
        /// <summary>
        /// 数字の時表示する書式、金額など使う　12345 → 12,345
        /// </summary>
        private string _numberFormat = string.Empty;
        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public ICTextBox()
        {
            // IsValid is set true here because IsValidProperty is registered with a default of
            // false, so a new box reads as valid until Validate runs.
            ICValidators = new Collection<ICValidatorBase>();
            IsValid = true;
            IsUndoEnabled = false;

            ImeFullShape = false;
            SearchButtonName = string.Empty;
            // Initialized fires once after the declared properties, including ICValidators, have
            // been set; the number and date flags used by the other handlers are derived there.
            this.Initialized += new EventHandler(ICTextBox_Initialized);
            this.TextChanged += new TextChangedEventHandler(ICTextBox_TextChanged);
            this.LostFocus += new RoutedEventHandler(ICTextBox_LostFocus);
            this.GotFocus += new RoutedEventHandler(ICTextBox_GotFocus);
            this.PreviewKeyDown += new KeyEventHandler(ICTextBox_PreviewKeyDown);

        }
        /// <summary>
        /// PreviewKeyDown イベントハンドラ処理
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        void ICTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //F1 キーで検索 PreviewKeyDown 使わないと
            if (Key.F1 == e.Key && !string.IsNullOrEmpty(SearchButtonName))
            {
                // F1 looks up the control named by SearchButtonName through ICCommons.SearchCtrl
                // and hands the result to MainWindow.RaiseButtonClick.
                Button searchButton = NorlaRo.ICCommons.SearchCtrl(this, SearchButtonName) as Button;
                MainWindow.RaiseButtonClick(searchButton);
            }

        }
        #region IICControl メンバ

        /// <summary>
        /// それは正しい？を表す
        /// </summary>

        public bool IsValid
        {
            // Stored in IsValidProperty so styles and bindings can react to the validation state.
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// 正しいステータス、エラーメッセージをクリアする
        /// </summary>
        public void ClearIsValid()
        {
            // The message buffer is emptied too, because ICValidatorBase.Validate only appends to
            // it.
            IsValid = true;
            _errorMessage.Clear();
        }

        /// <summary>
        /// 検証を行う
        /// </summary>
        public bool Validate()
        {
            // Clearing first keeps messages from an earlier run from piling up. The validators
            // check the current Text, and each failing rule adds one line to _errorMessage.
            ClearIsValid();
            return ICValidatorBase.Validate(this, Text, _errorMessage);
        }

        /// <summary>
        /// 検証を行う
        /// </summary>
        public bool ValidateAndMessageShow()
        {
            if (Validate())
            {
                return true;
            }
            // Shows all collected messages in one box, then moves focus back to this box.
            MessageBox.Show(ValidateErrorMessage());
            Focus();
            return false;
        }

        /// <summary>
        /// 検証エラーメッセージを取得する
        /// </summary>
        public string ValidateErrorMessage()
        {
            return _errorMessage.ToString();
        }

        /// <summary>
        /// エラーの対象名称を取得、設定する
        /// </summary>
        public string ValidationErrorControlName { get; set; }

        /// <summary>
        /// テキストボックスに対する詳細検証を行うルールコレクションを取得します。
        /// </summary>
        public Collection<ICValidatorBase> ICValidators { get; set; }


        #endregion

        #region IICControl メンバ

        /// <summary>
        /// EDITフォーカス与える
        /// </summary>
        public new void Focus()
        {
            // Hides TextBox.Focus so the IICControl member returns nothing; the bool result of
            // base.Focus is dropped.
            base.Focus();
        }
        #endregion

        #region IICControl メンバ

        /// <summary>
        /// When true, Initialized turns the IME on in native full-width mode; when false, it turns
        /// the IME off. The property is read only at initialization.
        /// </summary>
        public bool ImeFullShape { get; set; }
        /// <summary>
        /// カナ入力のIME設定
        /// </summary>
        public bool ImeKana { get; set; }
        #endregion

        #region IICControl メンバ

        /// <summary>
        /// 検索ボタンの名称取得する
        /// </summary>
        public string SearchButtonName { get; set; }
        /// <summary>
        /// 指定された書式でオブジェクトを文字列に変換し、Textに設定します。
        /// </summary>
        /// <param name="value"></param>
        public void ICSetValue(object value)
        {
            //Validate処理しない前提データを入力する用途で追加しました(ICValidateDateText)
            if (value is DateTime)
            {
                // The box's ICValidateDateText formats the date as yyyy/MM/dd or yyyy/MM. This
                // path sets Text directly, so LostFocus is not raised. With no date validator,
                // SetValue leaves Text empty and the value falls through to the generic conversion
                // below.
                ICValidateDateText.SetValue(this, (DateTime?)value);
                if (!string.IsNullOrEmpty(Text))
                {
                    return;
                }
            }

            // The first number validator that can parse the text decides its format; any other
            // value goes through SetText unchanged.
            string text = ICCommons.ObjectToString(value);
            foreach (ICValidatorBase r in ICValidators)
            {
                if (r is ICValidatorNumberDecimal)
                {
                    ICValidatorNumberDecimal numberR = r as ICValidatorNumberDecimal;

                    int decimalp = numberR.DecimalPlaces;

                    decimal d = 0;
                    if (!decimal.TryParse(text, out d))
                    {
                        // Text that doesn't parse skips this validator, and the loop keeps
                        // looking.
                        continue;
                    }

                    //20桁目が「.」になる。
                    string format = "0";
                    // Builds a custom format with DecimalPlaces zeros. DecimalPlaces 2 gives
                    // "0.00", so 1234.5 becomes "1234.50"; DecimalPlaces 0 gives "0".
                    if (0 < decimalp)
                    {
                        format += ".";
                        format += "".PadRight(decimalp, '0');
                    }

                    string strDec = d.ToString(format);
                    SetText(strDec);
                    return;
                }

                if (r is ICValidatorNumberInteger)
                {
                    decimal d = 0;
                    if (decimal.TryParse(text, out d))
                    {
                        // Integer boxes get the value rounded to a whole number with no
                        // separators. Comma grouping is added afterwards by the LostFocus that
                        // SetText raises.
                        string strDec = d.ToString("0");
                        SetText(strDec);
                        return;
                    }
                }
            }

            // Reached for non-numeric boxes, or for text that no number validator could parse.
            // SetText still raises LostFocus, so formatting and ICValueChanged run.
            SetText(text);
        }

        public int IntValue()
        {
            // The cast drops the fraction toward zero (12.9 gives 12) and throws OverflowException
            // outside the int range.
            decimal d = DecimalValue();
            return (int)d;
        }

        public decimal DecimalValue()
        {
            decimal d = 0;
            // decimal.TryParse with default styles accepts grouping commas, so a formatted "1,234"
            // reads as 1234. Empty or invalid text gives 0, which can't be told apart from a real
            // zero.
            if (decimal.TryParse(Text, out d))
            {
                return d;
            }
            return 0;
        }
        public object NullOrIntValue()
        {
            // Null comes back for empty or unparsable text; otherwise the boxed decimal is
            // truncated to int.
            object d = NullOrDecimalValue();
            if (d is decimal)
            {
                return (int)(decimal)d;
            }
            return null;
        }
        public object NullOrDecimalValue()
        {
            // Unlike DecimalValue, empty and invalid text give null instead of 0, so callers can
            // tell a blank field apart.
            if (string.IsNullOrEmpty(Text))
            {
                return null;
            }

            decimal d = 0;
            if (decimal.TryParse(Text, out d))
            {
                return d;
            }

            return null;
        }
        #endregion
        /// <summary>
        /// それは正しい
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(
                "IsValid",
                typeof(bool),
                typeof(ICTextBox),
                new UIPropertyMetadata(false));
        /// <summary>
        /// Allowed characters for number boxes are digits, minus, dot and comma in any order.
        /// TextChanged pairs this with double.TryParse, which rejects stray characters; the regex
        /// in turn rejects forms such as "1e3" that parse but contain other characters.
        /// </summary>
        private static readonly Regex _numberRegex = new Regex(@"^[\-0-9.,]*$");                   //数字
        /// <summary>
        /// Character pattern checked on every change of a date box; text that fails it is reverted.
        /// </summary>
        private static readonly Regex _dateRegex = new Regex(@"^[\0-9/]*$");       //日付

        /// <summary>
        /// TextChanged イベントハンドラ処理
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        void ICTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // The finally block records the resulting Text as the last accepted value on every
            // exit. After BackToValidText that is the restored text, so a rejected character never
            // becomes the fallback. Setting Text there re-enters this handler with the restored
            // text.
            try
            {
                //空の場合、なにもやらない
                if (string.IsNullOrEmpty(Text))
                {
                    // Empty text is accepted, so the user can clear the box whatever its flags.
                    return;
                }

                //日付の入力の場合
                if (_isDate && !_dateRegex.IsMatch(Text))
                {
                    BackToValidText();
                    return;
                }

                //　数字以外入力できないので、
                if (!_isNumber)
                {
                    // Boxes without a number validator accept any text here; the checks below
                    // apply only when Initialized found one.
                    return;
                }

                //控除できる場合「-」パスする
                if (_allowMinus && "-".Equals(Text))
                {
                    // A lone "-" fails double.TryParse, so it is let through to allow typing a
                    // negative number one character at a time.
                    return;
                }

                //数字の確認
                double dbl = 0;

                //数字が無くて＋幾つのpatternを使い正しいかの確認
                if (!double.TryParse(Text, out dbl))
                {
                    // Example: typing "a" after "12" gives "12a", which doesn't parse and is
                    // reverted to "12".
                    BackToValidText();
                    return;
                }
                if (!_numberRegex.IsMatch(Text))
                {
                    BackToValidText();
                    return;
                }

                //控除できない＋控除を入力した
                if (!_allowMinus && 0 > dbl)
                {
                    BackToValidText();
                    return;
                }

                //少数の場合「.」有るはずだか、
                if (!_allowDig && Text.Contains('.'))
                {
                    // Only integer validators clear _allowDig, so a dot is refused in integer
                    // boxes. In decimal boxes the number of places is left to
                    // ICValidatorNumberDecimal at validation time.
                    BackToValidText();
                    return;
                }

                //数字変更、入力した＋カンマ不可＋カンマ入力した
                if (!_allowComma && Text.Contains(','))
                {
                    // Commas are refused unless a number validator set AllowComma. This matches
                    // LostFocus, which formats with grouping only in that case.
                    BackToValidText();
                    return;
                }

            }
            finally
            {
                _validText = Text;
            }
        }

        /// <summary>
        /// パターン確認した値を元に戻す
        /// </summary>
        private void BackToValidText()
        {
            // Restores the last accepted text and places the caret. When the rejected text was
            // longer, the caret moves left one: "12a" with the caret at 3 goes back to "12" with
            // the caret at 2. Otherwise the caret keeps its position.
            int pos = this.SelectionStart;
            int newLen = Text.Length;
            int oldLen = _validText.Length;
            this.Text = _validText;
            this.SelectionStart = (newLen > oldLen) ? Math.Max(0, pos - 1) : pos;
        }

        /// <summary>
        /// ICTextBox Initializedイベントハンドラ処理
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        void ICTextBox_Initialized(object sender, EventArgs e)
        {
            // IME preferences are set once here. ImeKana is applied after ImeFullShape, so when
            // both are set, katakana mode wins.
            if (ImeFullShape)
            {
                System.Windows.Input.InputMethod.SetPreferredImeState(this, System.Windows.Input.InputMethodState.On);
                System.Windows.Input.InputMethod.SetPreferredImeConversionMode(this, System.Windows.Input.ImeConversionModeValues.Native | System.Windows.Input.ImeConversionModeValues.FullShape);
            }
            else
            {
                System.Windows.Input.InputMethod.SetPreferredImeState(this, System.Windows.Input.InputMethodState.Off);
            }
            if (ImeKana)
            {
                System.Windows.Input.InputMethod.SetPreferredImeState(this, System.Windows.Input.InputMethodState.On);
                System.Windows.Input.InputMethod.SetPreferredImeConversionMode(this, System.Windows.Input.ImeConversionModeValues.Katakana | System.Windows.Input.ImeConversionModeValues.FullShape);

            }
            // Flags accumulate across validators: any rule that disallows minus clears
            // _allowMinus, and any rule that allows commas sets _allowComma. Each number validator
            // rewrites _numberFormat, so the last one in the collection decides the display
            // format.
            foreach (ICValidatorBase r in ICValidators)
            {
                if (r is ICValidatorNumberDecimal)
                {
                    ICValidatorNumberDecimal numberR = r as ICValidatorNumberDecimal;
                    _isNumber = true;
                    if (!numberR.AllowMinus)
                    {
                        _allowMinus = false;
                    }
                    if (numberR.AllowComma)
                    {
                        _allowComma = true;
                    }
                    // Suspends the IME for number boxes so input arrives as plain keystrokes.
                    System.Windows.Input.InputMethod.SetIsInputMethodSuspended(this, true);
                    _numberFormat = "0";
                    if (_allowComma)
                    {
                        _numberFormat = "#,##0";
                    }
                    if (0 < numberR.DecimalPlaces)
                    {
                        // Example: AllowComma with DecimalPlaces 2 gives "#,##0.00", so 1234.5 is
                        // shown as "1,234.50".
                        _numberFormat = string.Format("{0}.{1}", _numberFormat, string.Empty.PadLeft(numberR.DecimalPlaces, '0'));
                    }
                }
                if (r is ICValidatorNumberInteger)
                {
                    ICValidatorNumberInteger numberR = r as ICValidatorNumberInteger;
                    _isNumber = true;
                    _allowDig = false;
                    if (!numberR.AllowMinus)
                    {
                        _allowMinus = false;
                    }
                    if (numberR.AllowComma)
                    {
                        _allowComma = true;
                    }

                    System.Windows.Input.InputMethod.SetIsInputMethodSuspended(this, true);

                    // Integer boxes get no decimal places in their format.
                    _numberFormat = "0";
                    if (_allowComma)
                    {
                        _numberFormat = "#,##0";
                    }
                }
            }


            //validatorとLostFocusとの相関設定
            foreach (ICValidatorBase r in ICValidators)
            {
                // Lets each validator hook this box's LostFocus handler; the base rule's hook does
                // nothing.
                r.SetRelationLostFocus(this, ICTextBox_LostFocus);
            }

            //日付処理
            foreach (ICValidatorBase r in ICValidators)
            {
                if (r is ICValidateDateText)
                {
                    ICValidateDateText dt = r as ICValidateDateText;
                    // The date validator reads the text through InputControl in IsValid and
                    // GetValue, so it must point at this box. MaxLength fits "yyyy/MM/dd" (10) or
                    // "yyyy/MM" (7).
                    dt.InputControl = this;
                    _isDate = true;
                    System.Windows.Input.InputMethod.SetPreferredImeState(this, System.Windows.Input.InputMethodState.Off);
                    MaxLength = dt.ShowDay ? 10 : 7;
                }
            }

        }
        /// <summary>
        /// SetNameCtrlText（テキストボックスのName属性をNameCtrlへ設定）
        /// </summary>
        public void SetNameCtrlText()
        {
            // Refreshes the name box of every code-name validator from the current text; LostFocus
            // calls this on every focus loss.
            foreach (ICValidatorBase r in ICValidators)
            {
                if (r is ICValidatorCodeNameBase)
                {
                    (r as ICValidatorCodeNameBase).SetNameCtrlText(this);
                }
            }
        }
        /// <summary>
        /// テキストを指定し、LostFocusイベントを発生させる
        /// </summary>
        /// <param name="value">テキスト</param>
        public void SetText(string value)
        {
            this.Text = value;
            // Raises LostFocusEvent without a real focus change. The LostFocus handler then
            // formats the text, refreshes name boxes and raises ICValueChanged when the value
            // differs.
            this.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
        }

        public void SetInitialText(string value)
        {
            // The remembered value gets the same text, so the next LostFocus sees no change and
            // raises no ICValueChanged for initial data.
            this.Text = _valueText = value;
        }

        /// <summary>
        /// LostFocus イベントハンドラ処理
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        public void ICTextBox_LostFocus(object sender, System.EventArgs e)
        {
            try
            {
                // Name boxes are refreshed on every focus loss, even when the text is unchanged.
                SetNameCtrlText();

                if (!string.IsNullOrEmpty(_numberFormat) && !string.IsNullOrEmpty(Text))
                {
                    // Text is tried as long first. Text with a fraction or grouping commas fails
                    // that and goes through double. Example: "1234567" with "#,##0" becomes
                    // "1,234,567".
                    long lng = 0;
                    if (long.TryParse(Text, out lng))
                    {
                        Text = lng.ToString(_numberFormat);
                    }
                    else
                    {
                        double dbl = 0;
                        if (double.TryParse(Text, out dbl))
                        {
                            Text = dbl.ToString(_numberFormat);
                        }
                    }
                }
                if (_isDate)
                {
                    // Called for its side effect: GetValue rewrites undelimited eight-character
                    // input into slash form in this box. The returned date is ignored.
                    ICValidateDateText.GetValue(this);
                }
            }
            finally
            {
                // Compares against the value remembered at the previous LostFocus or
                // SetInitialText, then stores the current text even when no handler is attached.
                // This way ICValueChanged fires once per change.
                string oldText = _valueText;
                _valueText = Text;
                if (this.ICValueChanged != null)
                {
                    if (string.Compare(oldText, Text) != 0)
                    {
                        this.ICValueChanged(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// GotFocus イベントハンドラ処理
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        public void ICTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //空の場合、なにもやらない
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            // Commas appear only when _allowComma is set, since LostFocus groups only then; they
            // are removed here so the user edits the plain number.
            if (_isNumber)
            {
                //カンマ可の場合、カンマを除く
                if (_allowComma)
                {
                    Text = Text.Replace(",", "");
                }
            }
        }
    }
}
