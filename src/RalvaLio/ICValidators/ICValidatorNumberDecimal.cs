/*
 * Checks that text is a number with at most DecimalPlaces digits after the point and, when
 * AllowMinus is false, not negative. ICTextBox also reads DecimalPlaces, AllowMinus and AllowComma
 * to filter keystrokes and to build its display format.
 */
namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 数字的検査
    /// </summary>
    public class ICValidatorNumberDecimal : ICValidatorBase
    {
        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public ICValidatorNumberDecimal()
        {
            DecimalPlaces = 0;
            AllowMinus = true;
            AllowComma = false;
            ValidationErrorMessage = "{0} は 数値（小数部 {1} 桁） を入力してください。";
        }

        /// <summary>
        /// 検証エラーメッセージを作成して返します
        /// </summary>
        /// <param name="ctrl">検証を行っている ICControl コントロール</param>
        /// <returns>検証エラーメッセージの文字列表現</returns>
        public override string CreateValidationErrorMessage(IICControl ctrl)
        {
            // {1} receives DecimalPlaces.
            string msg = string.Format(ValidationErrorMessage, ctrl.ValidationErrorControlName, DecimalPlaces );
            return msg;
        }

        /// <summary>
        /// 小数部桁数
        /// </summary>
        public int DecimalPlaces { get; set; }
        /// <summary>
        /// 数字－の控除をサポートするのか。
        /// 数字の項目使われたもの、改める必要。
        /// </summary>
        public bool AllowMinus { get; set; }
        /// <summary>
        /// 数字に「，」入力する権限
        /// </summary>
        public bool AllowComma { get; set; }

        /// <summary>
        /// 検査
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

            //数字に入力するか、確認
            double dbl = 0;
            // double.TryParse with default styles accepts grouping commas, so "1,234.5" passes
            // here.
            if (!double.TryParse(value, out dbl))
            {
                return false;
            }

            //数字に－権限がありませんが人力した確認
            if (!AllowMinus && 0 > dbl)
            {
                return false;
            }

            //小数部の桁で入力したかどうか
            int idx = value.IndexOf('.');
            if (-1 < idx)
            {
                // Counts the characters after the first dot. In "12.345" the dot is at 2, giving 6
                // - 2 - 1 = 3 places, which fails when DecimalPlaces is 2. The integer part's
                // length is not limited.
                int len = value.Length - idx - 1;
                if (DecimalPlaces < len)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
