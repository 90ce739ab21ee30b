/*
 * Fails when the text is null, empty or only whitespace.
 */
using System.Windows;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// 必須検査
    /// </summary>
    public class ICValidatorRequire : ICValidatorBase
    {

        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public ICValidatorRequire()
        {
            ValidationErrorMessage = "{0} は必ず入力してください。";
            ValidationErrorMessage = "未入力の項目があります{0}";
            // The last assignment is the one in effect. It has no {0}, so the control name is not
            // inserted into the message.
            ValidationErrorMessage = "未入力の項目があります";
        }

        /// <summary>
        /// 入力したかどうか確認する
        /// </summary>
        /// <param name="sender">検査を行うコントロール</param>
        /// <param name="value">検査を行う値</param>
        public override bool IsValid(object sender, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Trim catches whitespace-only input such as "   ".
            if (string.IsNullOrEmpty(value.Trim()))
            {
                return false;
            }
            return true;
        }

    }
}
