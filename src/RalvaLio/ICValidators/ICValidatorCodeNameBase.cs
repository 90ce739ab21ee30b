/*
 * Base for rules that check a code by looking it up and showing its name in a separate TextBox.
 * Subclasses implement Search, returning a DataTable whose first cell in the first row is the
 * name. SetNameCtrlText finds the box named by NameCtrl and fills it, and IsValid uses that
 * result.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Smart.RalvaLio.ICValidators
{
    /// <summary>
    /// コード名の検査とコードNo（Name）の検査クラスの基底クラス
    /// </summary>
    public abstract class ICValidatorCodeNameBase : ICValidatorBase
    {
        /// <summary>
        /// 検査
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        public override bool IsValid(object sender, string value)
        {
            // The lookup runs before the empty check so the name box is cleared or refreshed for
            // every value. A non-empty code passes only when the name box is found and the search
            // returns a row.
            bool hasName = SetNameCtrlText(sender as TextBox);
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            return hasName;
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="sender">検証を行うコントロール</param>
        /// <param name="value">検証を行う値</param>
        protected abstract DataTable Search(object sender, string value);

        /// <summary>
        /// 名称を表示するテキストボックスを検索する
        /// </summary>
        protected TextBox SearchNameCtrl(DependencyObject o, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (!(o is FrameworkElement))
            {
                return null;
            }

            FrameworkElement fw = o as FrameworkElement;

            // FindName searches the element's name scope. With no hit, the search moves up the
            // logical Parent chain until a parent that isn't a FrameworkElement ends it.
            object attachTextCtrl = fw.FindName(name);
            if (attachTextCtrl != null)
            {
                if (attachTextCtrl is TextBox)
                {
                    return attachTextCtrl as TextBox;
                }
                else
                {
                    // A hit that isn't a TextBox ends the search without looking further up.
                    return null;
                }
            }

            return SearchNameCtrl(fw.Parent, name);
        }
        /// <summary>
        /// NameCtrl指定されたもの、設定する
        /// </summary>
        /// <param name="tb">対象テキストボックス</param>
        public bool SetNameCtrlText(TextBox tb)
        {
            TextBox nameCtrl = SearchNameCtrl(tb, NameCtrl);

            if(nameCtrl == null) return false;

            // Cleared before searching, so a code with no match leaves the name box empty instead
            // of showing a stale name.
            nameCtrl.Text = string.Empty;
            DataTable dt = Search(tb, tb.Text);

            if (0 < dt.Rows.Count)
            {
            nameCtrl.Text = dt.Rows[0][0].ToString();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Name戻すコントロール名
        /// </summary>
        public string NameCtrl { get; set; }
    }
}
