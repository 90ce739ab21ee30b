namespace Smart.NorlaRo
{
    /// <summary>
    /// 区分マスタ（m_div）の区分NO
    /// </summary>
    public static class ICCommonDivType
    {
        /// <summary>消費税区分</summary>
        public const int 消費税区分 = 1;
        /// <summary>税額計算区分</summary>
        public const int 税額計算区分 = 2;
        /// <summary>税端数処理区分（税金）</summary>
        public const int 税端数処理区分__税金_ = 3;
        /// <summary>部門区分パターン1（商品）</summary>
        public const int 部門区分パターン1 = 19;
    }
}
