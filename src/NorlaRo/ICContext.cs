using System;
using System.Windows.Controls;

namespace Smart.NorlaRo
{
    /// <summary>
    /// システム権限を扱うためのコンテキスト
    /// </summary>
    internal class ICContext
    {
        #region 初期化処理

        /// <summary>
        /// Starts as the full current time, but FillShoriBi resets it to midnight of the current
        /// day, so callers must not depend on a time-of-day part.
        /// </summary>
        private static DateTime _shoriBi = DateTime.Now;

        private ICContext()
        {
        }

        #endregion 初期化処理


        #region 区分

        /// <summary>
        /// 区分マスタ（m_div）の区分番号
        /// </summary>
        public static class DIV_TYPE
        {
            /// <summary>型式区分</summary>
            public const int PATTERN = 4;
            /// <summary>寸法区分</summary>
            public const int IO = 5;
        }

        #endregion 区分


        #region プロパティ

        /// <summary>
        /// 処理日を取得する
        /// </summary>
        public static DateTime ShoriBi
        {
            get
            {
                return _shoriBi;
            }
        }

        #endregion プロパティ


        #region メソッド一覧

        /// <summary>
        /// 処理日を再度当日日付に更新する
        /// </summary>
        public static void FillShoriBi()
        {
            // Uses Today rather than Now, so after this call ShoriBi always has a time of
            // 00:00:00.
            _shoriBi = DateTime.Today;
        }

        /// <summary>
        /// 寸法の区分を文字列で返す
        /// </summary>
        /// <param name="rbNaisunpo">内寸法RadioButton</param>
        /// <param name="rbGaisunpo">外寸法RadioButton</param>
        /// <returns>0 = 内寸法、1 = 外寸法、9 = 指定なし</returns>
        public static string SunpoDiv(RadioButton rbNaisunpo, RadioButton rbGaisunpo)
        {
            // IsChecked is bool?, so .Value throws InvalidOperationException if a button is in the
            // indeterminate (null) state. The first button wins if both are checked.
            if (rbNaisunpo.IsChecked.Value)
            {
                // 内寸法
                return "0";
            }
            else if (!rbGaisunpo.IsChecked.Value)
            {
                // Returned when neither button is checked, even though the XML doc lists only 0
                // and 1.
                return "9";     // 指定なし
            }
            else
            {
                // 外寸法
                return "1";
            }
        }
        /// <summary>
        /// 寸法の区分を数値で返す
        /// </summary>
        /// <param name="rbNaisunpo">内寸法RadioButton</param>
        /// <param name="rbGaisunpo">外寸法RadioButton</param>
        /// <returns>0 = 内寸法、1 = 外寸法、9 = 指定なし</returns>
        public static Int32 ISunpoDiv(RadioButton rbNaisunpo, RadioButton rbGaisunpo)
        {
            // Parse always succeeds here, because SunpoDiv only returns "0", "1" or "9".
            return int.Parse(SunpoDiv(rbNaisunpo, rbGaisunpo));
        }

        /// <summary>
        /// 請求書発行の区分を文字列で返す
        /// </summary>
        /// <param name="rbShinai">発行しないRadioButton</param>
        /// <param name="rbSuru">発行するRadioButton</param>
        /// <returns>0 = しない、1 = する</returns>
        public static string SeikyuuHakkoDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            // The "do not issue" button is checked first, so it wins if both buttons are checked.
            // A null IsChecked throws.
            if (rbShinai.IsChecked.Value)
            {
                // しない
                return "0";
            }
            else if (!rbSuru.IsChecked.Value)
            {
                // Returned when neither button is checked. The XML doc lists only 0 and 1.
                return "9";     // 指定なし
            }
            else
            {
                // する
                return "1";
            }
        }
        /// <summary>
        /// 請求書発行の区分を数値で返す
        /// </summary>
        /// <param name="rbShinai">発行しないRadioButton</param>
        /// <param name="rbSuru">発行するRadioButton</param>
        /// <returns>0 = しない、1 = する</returns>
        public static Int32 ISeikyuuHakkoDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            return int.Parse(SeikyuuHakkoDiv(rbShinai, rbSuru));
        }

        /// <summary>
        /// 領収書発行の区分を文字列で返す
        /// </summary>
        /// <param name="rbShinai">発行しないRadioButton</param>
        /// <param name="rbSuru">発行するRadioButton</param>
        /// <returns>0 = しない、1 = する</returns>
        public static string RyoshuHakkoDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            // Same precedence as SeikyuuHakkoDiv: "do not issue" is checked first, and a null
            // IsChecked throws.
            if (rbShinai.IsChecked.Value)
            {
                // しない
                return "0";
            }
            else if (!rbSuru.IsChecked.Value)
            {
                // Returned when neither button is checked. The XML doc lists only 0 and 1.
                return "9";     // 指定なし
            }
            else
            {
                // する
                return "1";
            }
        }
        /// <summary>
        /// 領収書発行の区分を数値で返す
        /// </summary>
        /// <param name="rbShinai">発行しないRadioButton</param>
        /// <param name="rbSuru">発行するRadioButton</param>
        /// <returns>0 = しない、1 = する</returns>
        public static Int32 IRyoshuHakkoDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            return int.Parse(RyoshuHakkoDiv(rbShinai, rbSuru));
        }

        /// <summary>
        /// 税額計算の区分を文字列で返す
        /// </summary>
        /// <param name="rbShinai">しないRadioButton</param>
        /// <param name="rbSuru">するRadioButton</param>
        /// <returns>1 = しない、2 = する 自動</returns>
        public static string ZeigakuKeisanDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            // Unlike the other pairs, the codes here are 1 and 2, not 0 and 1, so they cannot be
            // swapped with the issue codes.
            if (rbShinai.IsChecked.Value)
            {
                // しない
                return "1";
            }
            else if (!rbSuru.IsChecked.Value)
            {
                // Returned when neither button is checked, alongside the 1 and 2 codes.
                return "9";     // 指定なし
            }
            else
            {
                // する 自動
                return "2";
            }
        }
        /// <summary>
        /// 税額計算の区分を数値で返す
        /// </summary>
        /// <param name="rbShinai">しないRadioButton</param>
        /// <param name="rbSuru">するRadioButton</param>
        /// <returns>1 = しない、2 = する 自動</returns>
        public static Int32 IZeigakuKeisanDiv(RadioButton rbShinai, RadioButton rbSuru)
        {
            // Parse always succeeds, because the only values are "1", "2" and "9".
            return int.Parse(ZeigakuKeisanDiv(rbShinai, rbSuru));
        }

        #endregion メソッド一覧

    }
}
