// 帳票ライブラリの代替（スタンドイン）：Runで作られた帳票の中身。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
// 描画はせず、印刷された各セクションの文字列をページごとに行として持つ。
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.ActiveReports.Document
{
    /// <summary>
    /// 1ページ分の印刷内容
    /// </summary>
    public class Page
    {
        public Page()
        {
            Lines = new List<string>();
        }

        /// <summary>印刷された行（部品の文字列をタブ区切り）</summary>
        public List<string> Lines { get; private set; }
    }

    /// <summary>
    /// 帳票の印刷内容
    /// </summary>
    public class SectionDocument
    {
        public SectionDocument()
        {
            Pages = new List<Page>();
        }

        public List<Page> Pages { get; private set; }

        /// <summary>全ページの行</summary>
        public IEnumerable<string> Lines
        {
            get { return Pages.SelectMany(p => p.Lines); }
        }

        /// <summary>全ページの文字列（ページ間は改ページ記号）</summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine + "\f" + Environment.NewLine,
                Pages.Select(p => string.Join(Environment.NewLine, p.Lines)));
        }
    }
}
