namespace Smart.NorlaRo
{
    /// <summary>
    /// 区分マスタ（m_div）の区分NO
    /// </summary>
    public enum const_DivID
    {
        /// <summary>消費税区分</summary>
        DIV_SHOHIZEI = 1,
        /// <summary>税額計算区分（計算方法）</summary>
        DIV_ZEIGAKU_KEISAN = 2,
        /// <summary>税端数処理区分</summary>
        DIV_SHOHIZEI_HASU_SHORI = 3,
        /// <summary>請求書発行区分</summary>
        DIV_SEIKYUU_SHO_HAKKO = 10,
        /// <summary>回収方法</summary>
        DIV_KAISHU = 12,
        /// <summary>回収月（回収サイト）</summary>
        DIV_KAISHU_SITE = 13,
        /// <summary>領収書発行区分</summary>
        DIV_RYOSHU_SHO_HAKKO = 14,
    }
}
