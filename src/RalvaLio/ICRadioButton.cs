/*
 * RadioButton that satisfies the IICControl validation contract without validating anything:
 * Validate is always true, the error message is always empty and ClearIsValid does nothing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力チェックのアダプタを持ったRadioButtonクラスを定義します。
    /// </summary>
    public class ICRadioButton : RadioButton, IICControl
    {
        /// <summary>
        /// IsValidプロパティの依存プロパティを生成します。
        /// これは変更できません。
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ICRadioButton), new UIPropertyMetadata(false));

        /// <summary>
        /// ICRadioButton クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICRadioButton()
        {
            ICValidators = new Collection<ICValidatorBase>();
            // The dependency property defaults to false. This makes each new radio button start
            // out valid, and no method in this class changes it afterwards.
            IsValid = true;
        }

        /// <summary>
        /// IsValidプロパティをクリアするメソッドです。
        /// </summary>
        public void ClearIsValid()
        {

        }

        /// <summary>
        /// RadioButtonをアクティブにします。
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
            // Validators added to ICValidators are never run, and the result does not depend on
            // whether the button is checked.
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
        /// RadioButton上IsValidプロパティへのバインドを行います。
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The value is read from the dependency property rather than a field, so bindings
                // and styles that target IsValid see the same value.
                return (bool)GetValue(IsValidProperty);
            }

            set
            {
                SetValue(IsValidProperty, value);
            }
        }
    }
}
