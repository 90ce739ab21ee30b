/*
 * Lets date text boxes and panels be called with instance syntax, such as tb.GetValue() or
 * panel.Validate(). Each method forwards its argument unchanged to the matching static method of
 * ICValidateDateText or ICValidatorBase and returns that method's result, so the behaviour lives
 * entirely in those classes.
 */
using System;
using System.Windows.Controls;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 日付テキストとパネル検証をコントロールのメソッドとして呼ぶための拡張
    /// </summary>
    public static class ICValidatorExtensions
    {
        /// <summary>
        /// 日付を年月、年月日へ変更する（ICValidateDateText.SetValue）
        /// </summary>
        public static void SetValue(this ICTextBox tb, DateTime? dt)
        {
            // A null date is passed through as is, and ICValidateDateText decides how the box
            // shows it.
            ICValidateDateText.SetValue(tb, dt);
        }

        /// <summary>
        /// 年月日・年月入力した値を日付へ変更する（ICValidateDateText.GetValue）
        /// </summary>
        public static DateTime? GetValue(this ICTextBox tb)
        {
            return ICValidateDateText.GetValue(tb);
        }

        /// <summary>
        /// パネル上のコントロールを検証する（ICValidatorBase.Validate）
        /// </summary>
        public static bool Validate(this Panel p)
        {
            return ICValidatorBase.Validate(p);
        }
    }
}
