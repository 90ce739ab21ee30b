using System.Globalization;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 数字の検査
    /// </summary>
    public class ICValidatorNumberInteger : ICValidatorBase
    {
        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public ICValidatorNumberInteger()
        {
            AllowMinus = true;
            AllowComma = false;
            ValidationErrorMessage = "{0} は 数値（整数） を入力してください。";
        }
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
        /// IsValid
        /// </summary>
        public override bool IsValid(object sender, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            long lng = 0;
            // NumberStyles.Number allows signs and a decimal point with only zeros after it, so
            // "5.0" passes but "5.5" fails. Commas such as "12,345" pass only with AllowComma.
            NumberStyles styles = AllowComma ? NumberStyles.Number : NumberStyles.Number & ~NumberStyles.AllowThousands;
            if (!long.TryParse(value, styles, NumberFormatInfo.CurrentInfo, out lng))
            {
                return false;
            }
            if (!AllowMinus && lng < 0)
            {
                return false;
            }
            return true;
        }
    }
}
