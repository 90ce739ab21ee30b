namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// カスタムテキストの検査
    /// </summary>
    public class ICValidatorCustom : ICValidatorBase
    {
        /// <summary>
        /// 定義したイベント
        /// </summary>
        public event ICValidatorCustomEvent OnCustomValitdate;

        /// <summary>
        /// 検査
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        /// <returns>正しい場合はtrue</returns>
        public override bool IsValid(object sender, string value)
        {
            ICValidateEventArgs args = new ICValidateEventArgs(sender, value);
            // A handler must be attached; the result is valid unless a handler sets IsValid to
            // false.
            this.OnCustomValitdate(sender, args);
            return args.IsValid;
        }

        /// <summary>
        /// ICValidatorCustom イベント引数クラス
        /// </summary>
        public class ICValidateEventArgs
        {
            /// <summary>
            /// ICValidatorCustom イベント引数クラスのコンストラクタ
            /// </summary>
            /// <param name="validateControl">検証を行っているコントロール</param>
            /// <param name="value">検証を行っているコントロールの値</param>
            public ICValidateEventArgs(object validateControl, string value)
            {
                this.ValidateControl = validateControl;
                this.Value = value;
                // Default true, so handlers need only set IsValid when the value is wrong.
                this.IsValid = true;
            }

            /// <summary>
            /// 検証を行っているコントロール
            /// </summary>
            public object ValidateControl{ get; set;}
            /// <summary>
            /// 検証を行っているコントロールの値
            /// </summary>
            public string Value{ get; set;}
            /// <summary>
            /// 検証結果
            /// </summary>
            public bool IsValid{ get; set;}
        }

        /// <summary>
        /// ICValidatorCustom イベントデリゲート
        /// </summary>
        /// <param name="sender">検証を行っているコントロール</param>
        /// <param name="e">ICValidatorCustom イベント引数</param>
        public delegate void ICValidatorCustomEvent(object sender, ICValidateEventArgs e);
    }
}
