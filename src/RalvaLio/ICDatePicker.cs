/*
 * DatePicker that implements the IICControl validation contract and adds a bindable background for
 * its inner text box. Validate formats the selected date as text and runs
 * ICValidatorBase.Validate, collecting messages in a StringBuilder. ICSetValue and SetText push
 * values in from code and then raise LostFocus, so listeners react as if the user had typed the
 * value.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力チェックのアダプタを持ったDatePickerクラスを定義します。
    /// </summary>
    public class ICDatePicker : DatePicker, IICControl
    {

        /// <summary>
        /// IsValidプロパティの依存プロパティを生成します。
        /// これは変更できません。
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ICDatePicker), new UIPropertyMetadata(false));

        /// <summary>
        /// TextBoxBackgroundプロパティの依存プロパティを生成します。
        /// </summary>
        public static readonly DependencyProperty TextBoxBackgroundProperty =
            DependencyProperty.Register("TextBoxBackground", typeof(Brush), typeof(ICDatePicker), new PropertyMetadata(TextBoxBackgroundeChanged));

        /// <summary>
        /// バリデートエラーメッセージの置き場を用意。
        /// </summary>
        private StringBuilder _errorMessage = new StringBuilder();

        /// <summary>
        /// ICDatePicker クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICDatePicker()
        {
            this.ICValidators = new Collection<ICValidatorBase>();
            // The dependency property defaults to false, so this is what makes a new picker start
            // out valid.
            IsValid = true;
        }

        /// <summary>
        /// DatePicker上IsValidプロパティへのバインドを行います。
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (bool)this.GetValue(IsValidProperty);
            }

            set
            {
                this.SetValue(IsValidProperty, value);
            }
        }

        /// <summary>
        /// DatePickerIsValidプロパティをクリアします。
        /// </summary>
        public void ClearIsValid()
        {
            this.IsValid = true;
            _errorMessage.Clear();
        }

        /// <summary>
        /// DatePickerのTextBoxの背景を設定・取得します。
        /// </summary>
        public Brush TextBoxBackground
        {
            get
            {
                return (Brush)this.GetValue(TextBoxBackgroundProperty);
            }

            set
            {
                this.SetValue(TextBoxBackgroundProperty, value);
            }
        }

        /// <summary>
        /// ICDatePicker上のDatePickerTextBoxの背景を書き換えます。
        /// </summary>
        /// <param name="sender">イベントの送信元</param>
        /// <param name="e">イベントの引数</param>
        private static void TextBoxBackgroundeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on ICDatePicker, so the sender is always an instance of
            // it.
            ICDatePicker icDatePicker = sender as ICDatePicker;
            Brush brush = e.NewValue as Brush;

            // The brush reaches the inner text box only when the template exists and contains a
            // DatePickerTextBox named PART_TextBox; otherwise the change has no visible effect.
            if (icDatePicker.Template != null)
            {
                var datePickerTextBox = icDatePicker.Template.FindName("PART_TextBox", icDatePicker) as DatePickerTextBox;

                if (datePickerTextBox != null)
                {
                    datePickerTextBox.Background = brush;
                }
            }
        }

        /// <summary>
        /// 入力チェックのアダプタを持ったDatePickerの入力チェックを行います。
        /// </summary>
        /// <returns>検証結果を返します。</returns>
        public bool Validate()
        {
            // Reset first so IsValid and the message reflect only this run.
            ClearIsValid();
            // The custom format gives a four-digit year and two-digit month and day. The "/" is
            // replaced by the current culture's date separator. With no date selected, validators
            // receive an empty string.
            string value = SelectedDate.HasValue ? SelectedDate.Value.ToString("yyyy/MM/dd") : string.Empty;
            bool isValid = ICValidatorBase.Validate(this, value, _errorMessage);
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
        /// ICDatePickerのバリデータを保持するフィールドです。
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
        /// DatePickerの入力値を設定する
        /// 基本的にバインドを使ってください
        /// このメソッドはDatepickerにバインドし、流し込む値のアセンブル時に
        /// 用意したメソッドです。
        /// </summary>
        /// <param name="value"></param>
        public void ICSetValue(object value)
        {
            // A DateTime goes through ICValidateDateText.SetValue. Only if Text is still empty
            // afterwards does the value fall through to be written as plain text.
            if (value is DateTime)
            {
                ICValidateDateText.SetValue(this, (DateTime)value);
                if (!string.IsNullOrEmpty(Text))
                {
                    return;
                }
            }
            // Any other value, null included, is passed to ICCommons.ObjectToString, and the
            // result is written as typed text.
            string val = ICCommons.ObjectToString(value);

            SetText(val);
        }
        /// <summary>
        /// テキストを設定し、LostFocusイベントを発生させます。
        /// </summary>
        /// <param name="value"></param>
        public void SetText(string value)
        {
            Text = value;
            // TextBox.LostFocusEvent is the routed event UIElement defines. Raising it on the
            // picker runs LostFocus handlers on the picker and its ancestors as if the user had
            // left the field, without focus actually moving.
            this.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
        }
    }
}
