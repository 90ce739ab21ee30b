// 帳票ライブラリの代替（スタンドイン）：用紙の余白。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
namespace GrapeCity.ActiveReports
{
    /// <summary>余白（インチ）</summary>
    public class Margins
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
    }

    /// <summary>用紙の設定</summary>
    public class PageSettings
    {
        public PageSettings()
        {
            Margins = new Margins { Top = 1, Bottom = 1 };
        }

        public Margins Margins { get; private set; }
    }
}
