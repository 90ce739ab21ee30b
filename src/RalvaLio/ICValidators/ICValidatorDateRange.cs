/*
 * Checks that a date string parses and lies between MinDate and MaxDate, both inclusive; empty
 * text passes.
 */
using System;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 日付の検査
    /// </summary>
    public class ICValidatorDateRange : ICValidatorBase
    {
        /// <summary>
        /// 日付の検査クラスのコンストラクタ
        /// </summary>
        public ICValidatorDateRange()
        {
            // The default bounds are parsed from strings using the current culture.
            MinDate = DateTime.Parse("1900/01/01");
            MaxDate = DateTime.Parse("2079/06/06");
            ValidationErrorMessage = "{0} は {1:yyyy/MM/dd} ～ {2:yyyy/MM/dd} を入力してください。";
        }

        /// <summary>
        /// バリデーションエラーメッセージを生成します。
        /// </summary>
        /// <param name="ctrl">バリデーションを行っているコントロール</param>
        /// <returns>バリデーションエラーメッセージ</returns>
        public override string CreateValidationErrorMessage(IICControl ctrl)
        {
            // {0} receives the control name, and {1} and {2} the bounds formatted as yyyy/MM/dd.
            string msg = string.Format(ValidationErrorMessage, ctrl.ValidationErrorControlName, MinDate, MaxDate);

            return msg;
        }

        /// <summary>
        /// 日付で入力できる最小値
        /// </summary>
        public DateTime MinDate { get; set; }

        /// <summary>
        /// 日付で入力できる最大値
        /// </summary>
        public DateTime MaxDate { get; set; }

        /// <summary>
        /// 日付かどうか判定します。
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        /// <returns>正しい場合true</returns>
        public override bool IsValid(object sender, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            DateTime dt = DateTime.Now;
            // The raw value goes through DateTime.TryParse; a value that carries a time of day is
            // compared including that time.
            if (!DateTime.TryParse(value, out dt))
            {
                return false;
            }

            if (dt < MinDate)
            {
                return false;
            }
            if (dt > MaxDate)
            {
                return false;
            }
            return true;
        }
    }
}
