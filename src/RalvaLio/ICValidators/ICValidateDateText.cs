/*
 * Validates and converts text for date boxes that take either year-month-day or year-month input.
 * GetValue parses a box's text using the first ICValidateDateText in its validator list and
 * rewrites undelimited input into slash form. SetValue and SetInitialValue go the other way,
 * formatting a DateTime according to the same validator's ShowDay. IsValid depends on
 * InputControl, which ICTextBox sets at initialization.
 */
using System;
using System.Text.RegularExpressions;
namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// テキストボックスに使う、年月日、年月の入力の検証
    /// </summary>
    /// <remarks>年月日と年月のER項目は同じ扱いにしているので、</remarks>
    public class ICValidateDateText : ICValidatorBase
    {
        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public ICValidateDateText()
        {
            // The default is a full date; setting ShowDay to false switches the box to year-month
            // input.
            ShowDay = true;
            ValidationErrorMessage = "日付が正しくありません";
        }
        /// <summary>
        /// 日付の検査
        /// </summary>
        public override bool IsValid(object sender, string value)
        {
            //宿とかの場合、日程の日時を登録しない時、Nullでいいが、
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            // Only the emptiness check uses value; the date itself is read again from InputControl
            // through GetValue, which may also normalize that box's text.
            DateTime? dt = GetValue(InputControl);
            if (!dt.HasValue)
            {
                return false;
            }
            // Dates before this bound are rejected even when they parse.
            if (dt.Value < new DateTime(1753, 1, 1))
            {
                return false;
            }
            return true;
        }

        #region Static メソッド

        /// <summary>
        /// 年月日・年月入力した値を日付へ変更する
        /// </summary>
        public static DateTime? GetValue(ICDatePicker tb)
        {
            // Same parsing steps as the ICTextBox overload below, applied to the given
            // ICDatePicker's text and validators.
            string text = tb.Text;

            ICValidateDateText dt = null;

            //空の場合、なにもやらない
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            //元の日付を判断するため
            foreach (ICValidatorBase r in tb.ICValidators)
            {
                dt = r as ICValidateDateText;
                if (dt != null)
                {
                    break;
                }
            }

            //想定外
            if (dt == null)
            {
                return null;
            }
            if (!dt.ShowDay)
            {
                //年月は、月の1日として処理
                text += "/01";
            }


            //きちんと入力されてる場合
            //正しく入力されていないけど変換できる場合
            //スラッシュ区切りにするが、スラッシュのついていない場合は間に自動でスラッシュを挿入する

            DateTime tmp;
            if (new Regex(@"^[0-9]{4}/[0-9]{1,2}/[0-9]{1,2}$").IsMatch(text)
            && DateTime.TryParse(text, out tmp))
            {
                return tmp;
            }
            text = text.Replace("/", string.Empty);
            if (8 != text.Length)
            {
                return null;
            }
            text = string.Format("{0}/{1}/{2}", text.Substring(0, 4), text.Substring(4, 2), text.Substring(6, 2));
            if (!DateTime.TryParse(text, out tmp))
            {
                return null;
            }
            dt.InputControl.Text = dt.ShowDay ? text : text.Substring(0, 7);
            return tmp;
        }
        /// <summary>
        /// 年月日・年月入力した値を日付へ変更する
        /// </summary>
        public static DateTime? GetValue(ICTextBox tb)
        {
            string text = tb.Text;

            ICValidateDateText dt = null;

            //空の場合、なにもやらない
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            //元の日付を判断するため
            foreach (ICValidatorBase r in tb.ICValidators)
            {
                // Only the first ICValidateDateText in the list is used.
                dt = r as ICValidateDateText;
                if (dt != null)
                {
                    break;
                }
            }

            //想定外
            if (dt == null)
            {
                // Without a date validator the text can't be interpreted, so null is returned.
                return null;
            }
            // Year-month input gets "/01" appended, so both modes parse as a full date, with the
            // first of the month as the day.
            if (!dt.ShowDay)
            {
                //年月は、月の1日として処理
                text += "/01";
            }

            //きちんと入力されてる場合
            //正しく入力されていないけど変換できる場合
            //スラッシュ区切りにするが、スラッシュのついていない場合は間に自動でスラッシュを挿入する
            DateTime tmp;
            // Text already in yyyy/M(M)/d(d) form that parses is returned as is, without rewriting
            // the box.
            if (new Regex(@"^[0-9]{4}/[0-9]{1,2}/[0-9]{1,2}$").IsMatch(text)
            && DateTime.TryParse(text, out tmp))
            {
                return tmp;
            }
            // Otherwise the slashes are dropped and exactly eight characters must remain, which
            // also keeps the Substring calls below in range.
            text = text.Replace("/", string.Empty);
            if (8 != text.Length)
            {
                return null;
            }
            // Example: with ShowDay false, "YYYYMM" became "YYYYMM/01", then "YYYYMM01", and here
            // "YYYY/MM/01". The box is then set to its first seven characters, "YYYY/MM".
            text = string.Format("{0}/{1}/{2}", text.Substring(0, 4), text.Substring(4, 2), text.Substring(6, 2));
            if (!DateTime.TryParse(text, out tmp))
            {
                return null;
            }
            // Writes the normalized form back so the box shows slashes; setting Text raises the
            // box's TextChanged.
            dt.InputControl.Text = dt.ShowDay ? text : text.Substring(0, 7);
            return tmp;
        }
        /// <summary>
        /// 日付を年月、年月日へ変更する
        /// </summary>
        public static void SetValue(ICTextBox tb, DateTime? dt)
        {
            ICValidateDateText validateCtrl = null;
            //nullの場合、空にして終わり
            if (!dt.HasValue)
            {
                // A null date clears the box.
                tb.Text = string.Empty;
                return;
            }

            //元の日付を判断するため
            foreach (ICValidatorBase r in tb.ICValidators)
            {
                validateCtrl = r as ICValidateDateText;
                if (validateCtrl != null)
                {
                    break;
                }
            }

            //想定外
            if (validateCtrl == null)
            {
                // Without a date validator the box is cleared rather than formatted.
                tb.Text = string.Empty;
                return;
            }
            // The format follows ShowDay and fits the MaxLength that ICTextBox sets: 10 characters
            // or 7.
            tb.Text = validateCtrl.ShowDay ? dt.Value.ToString("yyyy/MM/dd") : dt.Value.ToString("yyyy/MM");
        }

        /// <summary>
        /// 日付を年月、年月日へ変更する
        /// </summary>
        public static void SetValue(ICDatePicker tb, DateTime? dt)
        {
            ICValidateDateText validateCtrl = null;
            //nullの場合、空にして終わり
            if (!dt.HasValue)
            {
                tb.Text = string.Empty;
                return;
            }

            //元の日付を判断するため
            foreach (ICValidatorBase r in tb.ICValidators)
            {
                validateCtrl = r as ICValidateDateText;
                if (validateCtrl != null)
                {
                    break;
                }
            }

            //想定外
            if (validateCtrl == null)
            {
                tb.Text = string.Empty;
                return;
            }
            tb.Text = validateCtrl.ShowDay ? dt.Value.ToString("yyyy/MM/dd") : dt.Value.ToString("yyyy/MM");
        }

        /// <summary>
        /// 日付を年月、年月日へ変更する（画面初期表示時用）
        /// </summary>
        public static void SetInitialValue(ICTextBox tb, DateTime? dt)
        {
            // SetValue sets Text without raising LostFocus. SetInitialText then records that text
            // as the remembered value, so the initial display raises no ICValueChanged.
            SetValue(tb, dt);
            tb.SetInitialText(tb.Text);
        }
        #endregion
        /// <summary>
        /// 「日」入力の有無
        /// </summary>
        public bool ShowDay {get;set;}

        /// <summary>
        /// 入力するコントロール
        /// </summary>
        public ICTextBox InputControl { get; set; }
    }
}
