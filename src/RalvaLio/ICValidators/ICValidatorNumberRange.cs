/*
 * Checks that text parses as a double between MinNumber and MaxNumber, both inclusive; empty text
 * passes.
 */
namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 範囲の検査
    /// </summary>
    public class ICValidatorNumberRange : ICValidatorBase
    {
        /// <summary>
        /// 数字の範囲検査クラスのコンストラクタ
        /// </summary>
        public ICValidatorNumberRange()
        {
            // The defaults span the whole double range, so with no bounds set only the parse can
            // fail.
            MinNumber = double.MinValue;
            MaxNumber = double.MaxValue;
            ValidationErrorMessage = "{0} は {1} ～ {2} を入力してください。";
        }

        /// <summary>
        /// バリデーションエラーメッセージを生成します。
        /// </summary>
        /// <param name="ctrl">バリデーションを行っているコントロール</param>
        /// <returns>バリデーションエラーメッセージ</returns>
        public override string CreateValidationErrorMessage(IICControl ctrl)
        {
            // {1} and {2} receive the bounds in default double formatting.
            string msg = string.Format(ValidationErrorMessage, ctrl.ValidationErrorControlName, MinNumber, MaxNumber);

            return msg;
        }

        /// <summary>
        /// 数字の入力できる項目の最小値
        /// </summary>
        public double MinNumber { get; set; }
        /// <summary>
        /// 数字の入力できる項目の最大値
        /// </summary>
        public double MaxNumber { get; set; }

        /// <summary>
        /// 数字かどうかか判定します。
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        /// <returns>正しい場合はtrue</returns>
        public override bool IsValid(object sender, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            double dbl = 0;
            // double.TryParse with default styles accepts grouping, so "1,000" is compared as
            // 1000.
            if (!double.TryParse(value, out dbl))
            {
                return false;
            }

            if (dbl < MinNumber)
            {
                return false;
            }

            if (dbl > MaxNumber)
            {
                return false;
            }
            return true;
        }
    }
}
