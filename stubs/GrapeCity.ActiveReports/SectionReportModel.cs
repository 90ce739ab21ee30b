// 帳票ライブラリの代替（スタンドイン）：セクションと、その上に置く部品。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
using System;
using System.Collections.ObjectModel;

namespace GrapeCity.ActiveReports.SectionReportModel
{
    /// <summary>
    /// 集計の種類
    /// </summary>
    public enum SummaryType
    {
        /// <summary>集計しない（データフィールドの値を表示）</summary>
        None,
        /// <summary>グループごとの合計</summary>
        SubTotal,
        /// <summary>帳票全体の合計</summary>
        GrandTotal,
    }

    /// <summary>
    /// 改ページの指定
    /// </summary>
    public enum NewPage
    {
        None,
        /// <summary>
        /// Only None and Before exist here, while the library's NewPage also has After and
        /// BeforeAfter.
        /// </summary>
        Before,
    }

    /// <summary>
    /// セクションに置く部品の基本クラス。位置はインチ。
    /// </summary>
    public abstract class ARControl
    {
        protected ARControl()
        {
            Visible = true;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; }

        /// <summary>印刷される文字列</summary>
        internal abstract string PrintText { get; }
    }

    /// <summary>
    /// 文字列を表示する部品。DataFieldを指定すると各行の値が入る。
    /// </summary>
    public class TextBox : ARControl
    {
        public TextBox()
        {
            Text = string.Empty;
            OutputFormat = string.Empty;
        }

        /// <summary>表示するフィールド名</summary>
        public string DataField { get; set; }

        /// <summary>値の書式（日付・数値）</summary>
        public string OutputFormat { get; set; }

        /// <summary>表示する文字列</summary>
        public string Text { get; set; }

        /// <summary>集計の種類（合計はDataFieldの値を足し上げる）</summary>
        public SummaryType SummaryType { get; set; }

        internal override string PrintText
        {
            get { return Text; }
        }
    }

    /// <summary>
    /// 固定の文字列（見出しなど）
    /// </summary>
    public class Label : ARControl
    {
        public Label()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        internal override string PrintText
        {
            get { return Text; }
        }
    }

    /// <summary>
    /// 画像
    /// </summary>
    public class Picture : ARControl
    {
        public System.Drawing.Image Image { get; set; }

        /// <summary>
        /// This stub reduces controls to text and a picture to a fixed placeholder, whereas the
        /// library draws them.
        /// </summary>
        internal override string PrintText
        {
            get { return null == Image ? string.Empty : "[画像]"; }
        }
    }

    /// <summary>
    /// 部品の集まり
    /// </summary>
    public class ControlCollection : Collection<ARControl>
    {
    }

    /// <summary>
    /// セクションの基本クラス。印刷の直前にFormatが発生する。
    /// </summary>
    public abstract class Section
    {
        protected Section()
        {
            Controls = new ControlCollection();
        }

        public ControlCollection Controls { get; private set; }

        /// <summary>セクションを印刷する直前に発生する</summary>
        public event EventHandler Format;

        internal void OnFormat()
        {
            if (null != Format)
            {
                Format(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>各ページの先頭</summary>
    public class PageHeader : Section { }

    /// <summary>グループの先頭（DataFieldの値が変わるごと）</summary>
    public class GroupHeader : Section
    {
        public string DataField { get; set; }
        public NewPage NewPage { get; set; }
    }

    /// <summary>各行</summary>
    public class Detail : Section { }

    /// <summary>グループの末尾</summary>
    public class GroupFooter : Section { }

    /// <summary>帳票の末尾に1回</summary>
    public class ReportFooter : Section { }

    /// <summary>
    /// セクションの集まり（印刷の順に並べる）
    /// </summary>
    public class SectionCollection : Collection<Section>
    {
    }
}
