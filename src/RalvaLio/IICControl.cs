using System.Collections.ObjectModel;
using Smart.RalvaLio.ICValidators;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 入力検証を行うコントロールの共通インターフェース
    /// </summary>
    public interface IICControl
    {
        /// <summary>
        /// 検証結果が正しいかどうかを取得、設定する
        /// </summary>
        bool IsValid { get; set; }

        /// <summary>
        /// 検証ルールのコレクションを取得する
        /// </summary>
        Collection<ICValidatorBase> ICValidators { get; }

        /// <summary>
        /// エラーの対象名称を取得する
        /// </summary>
        string ValidationErrorControlName { get; }

        /// <summary>
        /// 検証を行う
        /// </summary>
        bool Validate();

        /// <summary>
        /// 検証エラーメッセージを取得する
        /// </summary>
        string ValidateErrorMessage();

        /// <summary>
        /// フォーカスを与える
        /// </summary>
        void Focus();
    }
}
