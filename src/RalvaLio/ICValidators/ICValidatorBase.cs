/*
 * Abstract base for the validation rules attached to IC controls, plus static helpers that run
 * them. Validate(ctrl, value, msg) runs all rules of one control and collects their messages.
 * Validate(Panel) walks a panel tree, validates each IICControl it reaches and reports the first
 * failure. ClearIsValid(Panel) resets the validation state. Subclasses supply IsValid and may
 * override the message and the LostFocus hook.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Smart.NorlaRo;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 検証ルールの基本クラス
    /// </summary>
    public abstract class ICValidatorBase
    {
        #region Static メソッド

        /// <summary>
        /// 検証を行う
        /// </summary>
        /// <param name="ctrl">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        /// <param name="msg">検証エラーメッセージの文字列表現</param>
        /// <returns>検証結果</returns>
        public static bool Validate(IICControl ctrl, string value, StringBuilder msg)
        {
            // Rules keep running after one fails, so msg gets one line per failing rule. msg is
            // only appended to; the caller clears it.
            ctrl.IsValid = true;
            foreach (ICValidatorBase v in ctrl.ICValidators)
            {
                if (!v.IsValid(ctrl, value))
                {
                    ctrl.IsValid = false;
                    msg.AppendLine(v.CreateValidationErrorMessage(ctrl));
                }
            }
            return ctrl.IsValid;
        }
        #endregion

        /// <summary>
        /// 検証エラーメッセージのプロパティ Create で ValidationErrorMessage プロパティをオーバーライドした場合は使われません。
        /// </summary>
        public string ValidationErrorMessage { get; set; }

        /// <summary>
        /// 検証エラーメッセージを作成して返します
        /// </summary>
        /// <param name="ctrl">検証を行っている ICControl コントロール</param>
        /// <returns>検証エラーメッセージの文字列表現</returns>
        public virtual string CreateValidationErrorMessage(IICControl ctrl)
        {
            // {0} in the message is replaced by the control's ValidationErrorControlName;
            // subclasses with more placeholders override this method.
            string msg = string.Format(ICCommons.NullToEmpty(ValidationErrorMessage), ctrl.ValidationErrorControlName);

            return msg;
        }

        /// <summary>
        /// ICTextBox calls this hook at initialization with its LostFocus handler; the base rule
        /// ignores it.
        /// </summary>
        public virtual void SetRelationLostFocus(Object sender, RoutedEventHandler lostFocus)
        {

        }
        #region Abstract メソッド

        /// <summary>
        /// 検証を行う
        /// </summary>
        /// <param name="sender">IICControl コントロールなど検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        /// <returns>検証結果</returns>
        public abstract bool IsValid(object sender, string value);

        #endregion

        #region Static メソッド

        /// <summary>
        /// パネル上のコントロールを検証します。
        /// 未検証＆エラーとなった場合はMessageBoxでエラーメッセージ表示とポップアップされます
        /// 正常に検証できた場合はtrueが返されます。
        /// </summary>
        /// <param name="p">対象パネル</param>
        public static bool Validate(Panel p)
        {
            // Only the first failing control's messages are shown, and that control is focused,
            // although the whole tree was validated.
            IICControl firstFailedCtrl = _Validate(p);
            if (firstFailedCtrl != null)
            {
                MessageBox.Show(firstFailedCtrl.ValidateErrorMessage());
                firstFailedCtrl.Focus();
                    
                return false;
            }
            return true;
        }

        /// <summary>
        /// パネル上のコントロールを検証します。
        /// 未検証＆エラーとなった場合は最初に検証に失敗したコントロールが返されます。
        /// 正常に検証できた場合はnullが返されます。
        /// </summary>
        /// <param name="p">検証対象パネル</param>
        /// <returns>最初に検証に失敗したコントロール</returns>
        private static IICControl _Validate(Panel p)
        {
            IICControl firstFailedCtrl = null;
            // Children are walked depth-first in Children order. Decorators such as Border are
            // unwrapped to their child. A null Child matches neither case below and is skipped.
            foreach (UIElement elem in p.Children)
            {
                UIElement el = elem;
                while (el is Decorator)
                {
                    el = (el as Decorator).Child;
                }
                if (el is Panel)
                {
                    var retCtrl = _Validate(el as Panel);
                    if (retCtrl != null && firstFailedCtrl == null)
                    {
                        firstFailedCtrl = retCtrl;
                    }
                }
                if (el is IICControl)
                {
                    IICControl icCtrl = el as IICControl;
                    // Validation continues past the first failure, so the state and messages of
                    // every reached control are refreshed; only the first failing control is kept.
                    var valid = icCtrl.Validate();
                    if (!valid && firstFailedCtrl == null)
                    {
                        firstFailedCtrl = icCtrl;
                    }
                }
            }
            return firstFailedCtrl;
        }

        /// <summary>
        /// パネル上のコントロールの表示状態をクリアします。
        /// </summary>
        public static void ClearIsValid(Panel p)
        {
            foreach (UIElement elem in p.Children)
            {
                UIElement el = elem;
                while (el is Decorator)
                {
                    el = (el as Decorator).Child;
                }
                if (el is Panel)
                {
                    // Only IsValid is reset; a control's message buffer is cleared at its next
                    // Validate.
                    ClearIsValid(el as Panel);
                }
                if (el is IICControl)
                {
                    (el as IICControl).IsValid = true;
                }
            }
        }
        #endregion
    }
}
