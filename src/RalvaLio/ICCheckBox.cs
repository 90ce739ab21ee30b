/*
 * Extends the WPF CheckBox to fit the IICControl validation contract without taking part in it:
 * Validate always succeeds, the error message is always empty and ClearIsValid does nothing. Its
 * own logic is ICSetValue, which turns an arbitrary value into a checked or unchecked state.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力チェックのアダプタを持ったCheckBoxクラスを定義します。
    /// </summary>
    public class ICCheckBox : CheckBox, IICControl
    {
        /// <summary>
        /// IsValidプロパティの依存プロパティを生成します。
        /// これは変更できません。
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ICCheckBox), new UIPropertyMetadata(false));

        /// <summary>
        /// ICCheckBox クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICCheckBox()
        {
            ICValidators = new Collection<ICValidatorBase>();
            // The dependency property defaults to false, so this assignment is what makes a new
            // check box start out valid.
            IsValid = true;
        }

        /// <summary>
        /// IsValidプロパティをクリアするメソッドです。
        /// </summary>
        public void ClearIsValid()
        {
        }

        /// <summary>
        /// CheckBoxをアクティブにします。
        /// </summary>
        public new void Focus()
        {
            base.Focus();
        }

        /// <summary>
        /// バリデータを設定または、取得します。このコントロールでは使用しません。
        /// </summary>
        public Collection<ICValidatorBase> ICValidators { get; set; }

        /// <summary>
        /// バリデートを実施します。このコントロールでは使用しません。
        /// </summary>
        /// <returns>常にTrue</returns>
        public bool Validate()
        {
            // Returns true whatever ICValidators holds; validators added to it are never run by
            // this class.
            return true;
        }

        /// <summary>
        /// バリデートエラーの際のエラーメッセージのを取得します。このコントロールでは使用しません。
        /// </summary>
        /// <returns>常に空文字</returns>
        public string ValidateErrorMessage()
        {
            return string.Empty;
        }

        /// <summary>
        /// バリデートエラー時のエラーメッセージ表示先のコントロールを設定・取得する
        /// </summary>
        public string ValidationErrorControlName { get; set; }

        /// <summary>
        /// CheckBox上IsValidプロパティへのバインドを行います。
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
        /// CheckBoxの入力したオブジェクトの値から、チェックするかどうかを推測します。
        /// ※0より大きい数だった場合、空でなかった場合、true文字の場合、true型の場合、IsChecked=true
        /// になります。
        /// それ以外の場合、IsChecked＝false
        /// になります。
        /// </summary>
        /// <param name="value">検査するオブジェクトです。</param>
        public void ICSetValue(object value)
        {
            // Everything is compared as text from here on. The box ends up unchecked for empty or
            // whitespace-only text, "false" in any letter case, or a number that parses to zero or
            // less; any other text checks it. For example "0" and "-2.5" uncheck, while "3",
            // "True" and "abc" check.
            string strValue = ICCommons.ObjectToString(value);

            if (string.IsNullOrEmpty(strValue))
            {
                IsChecked = false;
                return;
            }

            if (string.IsNullOrEmpty(strValue.Trim()))
            {
                IsChecked = false;
                return;
            }

            // false.ToString() gives "False", so lower-casing both sides makes the test
            // case-insensitive: "FALSE" and "false" both match.
            if (false.ToString().ToLower().Equals(strValue.ToLower()))
            {
                IsChecked = false;
                return;
            }

            decimal decValue = 0;

            // decimal.TryParse follows the current culture's number format; text that does not
            // parse as a number skips this test and falls through to checked.
            if (decimal.TryParse(strValue, out decValue))
            {
                if (0 >= decValue)
                {
                    IsChecked = false;
                    return;
                }
            }

            IsChecked = true;
            return;
        }

    }
}
