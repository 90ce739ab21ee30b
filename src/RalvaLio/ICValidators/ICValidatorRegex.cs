/*
 * Checks non-empty text against the pattern held in the Regex property.
 */
using System.Text.RegularExpressions;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 正規表現の検査
    /// </summary>
    public class ICValidatorRegex : ICValidatorBase
    {
        /// <summary>
        /// 正規表現検査クラスのコンストラクタ
        /// </summary>
        public ICValidatorRegex()
        {
            Regex = "";
            ValidationErrorMessage = "{0} は 正しくありません。";
        }

        /// <summary>
        /// 正規表現検査を行います。
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        public override bool IsValid(object sender, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            // The pattern is compiled on every call. IsMatch succeeds on a match anywhere in the
            // text, so an unanchored "[0-9]" accepts "a1", and the default empty pattern accepts
            // everything.
            Regex regex = new Regex(Regex);
            if (!regex.IsMatch(value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 検査を行う正規表現の文字列
        /// </summary>
        public string Regex { get; set; }
    }
}
