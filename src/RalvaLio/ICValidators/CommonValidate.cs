/*
 * Static cross-field checks for a pair of ICTextBox controls, a from box and a to box. Each check
 * compares the parsed values. On failure, its finally block marks both boxes invalid, shows the
 * given message and focuses the from box. Empty or unparsable input is reported as valid, leaving
 * it to the boxes' own validators.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// コントロール毎に呼んでいる共通チェック
    /// </summary>
    public class CommonValidate
    {
        #region コンストラクタ
        /// <summary>
        /// The private constructor leaves only the static methods usable.
        /// </summary>
        private CommonValidate() { }
        #endregion

        #region Static メソッド

        /// <summary>
        /// 範囲指定を行う（数字コード）
        /// </summary>
        public static bool IsValidFromTo(ICTextBox tbFrom, ICTextBox tbTo, string errMsg)
        {
            bool isValid = true;
            try
            {
                bool isNumber = false;
                // The comparison type comes from tbFrom's validators alone, and a number validator
                // takes precedence over a date validator.
                foreach (ICValidatorBase vb in tbFrom.ICValidators)
                {
                    if (vb is ICValidatorNumberInteger)
                    {
                        isNumber = true;
                        break;
                    }
                    if (vb is ICValidatorNumberDecimal)
                    {
                        isNumber = true;
                        break;
                    }
                }
                if (isNumber)
                {
                    decimal f = 0;
                    decimal t = 0;

                    // A side that doesn't parse counts as valid. Equal values pass; only from
                    // greater than to fails.
                    if (!decimal.TryParse(tbFrom.Text, out f))
                    {
                        return true;
                    }

                    if (!decimal.TryParse(tbTo.Text, out t))
                    {
                        return isValid = true;
                    }

                    if (f > t)
                    {
                        return isValid = false;
                    }
                    return isValid = true;
                }

                bool isDateTime = false;
                foreach (ICValidatorBase vb in tbFrom.ICValidators)
                {
                    if (vb is ICValidateDateText)
                    {
                        isDateTime = true;
                        break;
                    }
                }
                if (isDateTime)
                {
                    DateTime f;
                    DateTime t;
                    // Raw Text is parsed with DateTime.TryParse rather than
                    // ICValidateDateText.GetValue, so the text is not normalized here.
                    if (!DateTime.TryParse(tbFrom.Text, out f))
                    {
                        return isValid = true;
                    }

                    if (!DateTime.TryParse(tbTo.Text, out t))
                    {
                        return isValid = true;
                    }

                    if (f > t)
                    {
                        return isValid = false;
                    }
                    return true;
                }
                // Boxes with neither a number nor a date validator are not compared.
                return isValid = true;
            }
            finally
            {
                // Each return assigns isValid before leaving, which is how this block knows
                // whether to report a failure.
                if (!isValid)
                {
                    tbFrom.IsValid = tbTo.IsValid = false;
                    MessageBox.Show(errMsg);
                    tbFrom.Focus();
                }
            }
        }

        /// <summary>
        /// 入力日付の幅を指定します
        /// </summary>
        public static bool IsValidSpan(ICTextBox tbFrom, ICTextBox tbTo, int spanY, int spanM, int spanD, string errMsg)
        {
            bool isValid = true;
            try
            {
                // GetValue may rewrite undelimited input in either box into slash form as a side
                // effect.
                DateTime? f = ICValidateDateText.GetValue(tbFrom);
                DateTime? t = ICValidateDateText.GetValue(tbTo);

                //どちらかのコントロールが未入力の場合はチェックしない→あらかじめ必須チェックしておく
                if (!f.HasValue || !t.HasValue)
                {
                    return true;
                }

                DateTime fromDt = f.Value;
                DateTime toDt = t.Value;

                // The span is added to the from date, and the to date must fall strictly before
                // the result. With spanM 1, a to date exactly one month after the from date fails,
                // because equality counts as exceeding the span.
                fromDt = fromDt.AddYears(spanY).AddMonths(spanM).AddDays(spanD);
                if (0 >= DateTime.Compare(fromDt, toDt))
                {
                    return isValid = false;
                }

                return isValid = true;
            }
            finally
            {
                if (!isValid)
                {
                    tbFrom.IsValid = tbTo.IsValid = false;
                    MessageBox.Show(errMsg);
                    tbFrom.Focus();
                }
            }

        }
        #endregion
    }
}
