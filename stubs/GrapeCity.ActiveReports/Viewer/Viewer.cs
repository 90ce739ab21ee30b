// 帳票ライブラリの代替（スタンドイン）：帳票のプレビュー部品（WinForms）。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
// 描画はせず、帳票に記録された文字列を読み取り専用のテキストで表示する。
using System.Drawing;
using System.Windows.Forms;
using GrapeCity.ActiveReports.Document;

namespace GrapeCity.ActiveReports.Viewer.Win
{
    /// <summary>
    /// 帳票のプレビュー部品
    /// </summary>
    public class Viewer : UserControl
    {
        private readonly TextBox _text = new TextBox();
        private SectionDocument _document;

        public Viewer()
        {
            _text.Multiline = true;
            _text.ReadOnly = true;
            _text.WordWrap = false;
            _text.ScrollBars = ScrollBars.Both;
            _text.Dock = DockStyle.Fill;
            _text.Font = new Font(FontFamily.GenericMonospace, 10);
            Controls.Add(_text);
        }

        /// <summary>表示する帳票</summary>
        public SectionDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                // The box shows the document's ToString text, whereas the library's viewer draws
                // the pages.
                _text.Text = null == value ? string.Empty : value.ToString();
            }
        }
    }
}
