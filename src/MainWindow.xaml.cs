/*
 * Hosts the application's single frame and the shell around it. CreateMenu fills the menu panels
 * with buttons whose Tag holds a page factory, Menu_Click builds an ICPage from that factory and
 * navigates frmMain to it, and frmMain_Navigated either initializes the page that arrived or, when
 * the menu page returns, clears the back stack. The window's preview key handlers see each key
 * before any page does: they move focus on Enter and forward the remaining keys to the page
 * currently in the frame. Header buttons send the frame to the menu or settings, open modal
 * dialogs, or rescale the window from its base size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using Smart.NorlaRo;
using Smart.Pages;
using Smart.Pages.Common;
using Smart.Pages.HanbaiKanri;
using Smart.Pages.KoubaiKanri;
using Smart.Pages.Master;
using Smart.Pages.SaikenKanri;
using Smart.Pages.SaimuKanri;
using Smart.RalvaLio;

namespace Smart
{
    /// <summary>
    /// メイン画面：ヘッダーとメニュー、各画面を表示するフレーム
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 定数

        /// <summary>
        /// 表示倍率1のときの画面の大きさ
        /// </summary>
        private const double BaseWidth = 1280;
        private const double BaseHeight = 768;

        #endregion

        #region コンストラクタ

        public MainWindow()
        {
            InitializeComponent();
            // A null or empty ModeID adds the trial suffix to the title set in XAML; any other
            // value leaves the title unchanged.
            Title += String.IsNullOrEmpty(ICAppConfigs.ModeID) ? " 試用版" : "";
            // The menu is built after InitializeComponent because the buttons are added to panels
            // that the XAML creates.
            CreateMenu();
        }

        #endregion

        #region メニュー

        /// <summary>
        /// メニューの項目を作る
        /// </summary>
        private void CreateMenu()
        {
            // 販売管理
            AddMenu(spHanbaiKanri, "受注入力", () => new JuchuNyuryoku(false));
            // The same page type opens in print mode here, and the bool passed to JuchuNyuryoku is
            // the only difference from the entry above. Because each entry is a lambda, every menu
            // click constructs a new page instead of reusing one instance.
            AddMenu(spHanbaiKanri, "受注伝票印刷", () => new JuchuNyuryoku(true));
            AddMenu(spHanbaiKanri, "売上入力", () => new UriageNyuryoku());
            AddMenu(spHanbaiKanri, "伝票発行", () => new DenpyoHakkou());

            // 購買管理
            AddMenu(spKoubaiKanri, "仕入入力", () => new ShiireNyuryoku());

            // 債権管理
            AddMenu(spSaikenKanri, "入金入力", () => new NyukinNyuryoku());
            AddMenu(spSaikenKanri, "請求書発行", () => new SeikyuSyoHakkou());
            AddMenu(spSaikenKanri, "領収書発行", () => new RyousyuSyoHakkou());
            AddMenu(spSaikenKanri, "売掛金発行", () => new UrikakeHakkou());
            AddMenu(spSaikenKanri, "回収予定表", () => new KaisyuYoteiHyouHakkou());

            // 債務管理
            AddMenu(spSaimuKanri, "出金入力", () => new SyukkinNyuryoku());
            AddMenu(spSaimuKanri, "買掛金発行", () => new KaikakeHakkou());
            AddMenu(spSaimuKanri, "仕入先月次訂正", () => new SiiresakiGetsuziTeisei());

            // 売上分析
            AddMenu(spBunseki, "得意先別順位表", () => new Pages.Bunseki.UriageBunseki(0));
            // Both analysis entries share UriageBunseki and differ only in the integer passed in:
            // 0 for the ranking and 1 for the yearly results, as their titles show.
            AddMenu(spBunseki, "得意先別年間実績表", () => new Pages.Bunseki.UriageBunseki(1));

            // マスタ
            AddMenu(spMaster, "得意先マスタ", () => new TokuisakiMaster());
            AddMenu(spMaster, "仕入先マスタ", () => new ShiiresakiMaster());
            AddMenu(spMaster, "材質マスタ", () => new ZaishitsuMaster());
            AddMenu(spMaster, "計算マスタ", () => new KeisanMaster());

        }

        /// <summary>
        /// メニューに画面を加える
        /// </summary>
        /// <param name="group">メニューのグループ</param>
        /// <param name="title">表示名</param>
        /// <param name="create">画面を作る処理</param>
        private void AddMenu(Panel group, string title, Func<ICPage> create)
        {
            // Storing the factory in Tag lets one Menu_Click handler serve every menu button. Each
            // button gets a margin of 4 on all sides.
            group.Children.Add(new ICButton { Content = title, Margin = new Thickness(4), Tag = create });
        }

        /// <summary>
        /// メニューの項目のクリック：画面を作って表示する
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource gives the element that was actually clicked, even when the handler is
            // attached above it. A click that did not come from a Button, or from a Button with no
            // factory in its Tag, does nothing.
            Button btn = e.OriginalSource as Button;
            Func<ICPage> create = null == btn ? null : btn.Tag as Func<ICPage>;
            if (null != create)
            {
                // The factory runs on every click, so each visit starts with a new page and does
                // not reuse state from a previous visit.
                frmMain.Navigate(create());
            }
        }

        /// <summary>
        /// 画面が表示されたら初期化する。メニューに戻ったら履歴を消す。
        /// </summary>
        private void frmMain_Navigated(object sender, NavigationEventArgs e)
        {
            // When the menu page is shown again, the frame's back stack is emptied, so back
            // navigation cannot return to earlier pages. The early return also keeps the menu page
            // from going through the ICPage initialization below.
            if (e.Content == pgMenu)
            {
                // RemoveBackEntry returns null once the journal is empty, which ends the loop.
                while (null != frmMain.RemoveBackEntry())
                {
                }
                return;
            }
            ICPage page = e.Content as ICPage;
            if (null != page)
            {
                // Initialize runs with a null argument each time the frame arrives at an ICPage.
                page.Initialize(null);
            }
        }

        #endregion

        #region ヘッダー

        /// <summary>
        /// ホーム：メニューに戻る
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            frmMain.Navigate(pgMenu);
        }

        /// <summary>
        /// 設定画面を開く
        /// </summary>
        private void btnSettei_Click(object sender, RoutedEventArgs e)
        {
            frmMain.Navigate(new Settei());
        }

        /// <summary>
        /// バージョン情報を開く
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            new About { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// ヘルプを開く
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            new Help { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 表示倍率（L・M・S）を変える
        /// </summary>
        private void btnSize_Click(object sender, RoutedEventArgs e)
        {
            // The sender picks the scale: L gives 1.25, S gives 0.8, and any other button gives
            // 1.0. For L the window becomes 1280 × 1.25 = 1600 by 768 × 1.25 = 960; for S it
            // becomes 1024 by 614.4.
            double scale = sender == btnSize_L ? 1.25 : sender == btnSize_S ? 0.8 : 1.0;
            WinSize.ScaleX = scale;
            WinSize.ScaleY = scale;
            // The window size is set together with the content transform, so the window keeps the
            // base proportions of the scaled content.
            Width = BaseWidth * scale;
            Height = BaseHeight * scale;
        }

        #endregion

        #region キー操作

        /// <summary>
        /// Enter でフォーカスを移し、表示中の画面へキー押下を渡す（F5 はフレームの再読み込みをさせない）
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is handled first. When it moves focus it marks the key as handled, and the
            // page never receives that Enter.
            ProcessEnterFocusMove(this, sender, e);
            if (e.Handled)
            {
                return;
            }
            ICPage page = frmMain.Content as ICPage;
            if (null != page)
            {
                // Every other key, including an Enter that did not move focus, reaches the page in
                // the frame before the focused control, because this is a preview event.
                page.OnPreviewKeyDownP(sender, e);
            }
            if (Key.F5 == e.Key)
            {
                // F5 is marked handled only after the page has seen it. The page can therefore act
                // on F5 while the key goes no further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 表示中の画面へキーを離したことを渡す
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            ICPage page = frmMain.Content as ICPage;
            if (null != page)
            {
                page.OnPreviewKeyUpP(sender, e);
            }
        }

        /// <summary>
        /// ボタンのクリックを発生させる（無い、または使用不可のボタンは何もしない）
        /// </summary>
        /// <param name="btn">ボタン</param>
        public static void RaiseButtonClick(Button btn)
        {
            // Missing or disabled buttons are skipped, so a key shortcut cannot run an action that
            // the screen has switched off.
            if (null == btn || !btn.IsEnabled)
            {
                return;
            }
            // Raising ClickEvent on the button runs its Click handlers as if the user had clicked
            // it.
            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Enterで次のコントロールへフォーカスを移す。ボタン、複数行入力、グリッドはEnterを自身で処理する。
        /// </summary>
        /// <param name="owner">画面</param>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        public static void ProcessEnterFocusMove(Window owner, object sender, KeyEventArgs e)
        {
            if (Key.Enter != e.Key)
            {
                return;
            }
            // The focused element comes from the window's focus scope, with keyboard focus as the
            // fallback. Anything that is not a UIElement becomes null and is left alone.
            UIElement focused = (FocusManager.GetFocusedElement(owner) ?? Keyboard.FocusedElement) as UIElement;
            TextBox tb = focused as TextBox;
            // Buttons, multi-line text boxes and data grids keep Enter for their own use, so focus
            // is not moved away from them.
            if (null == focused || focused is ButtonBase || (null != tb && tb.AcceptsReturn)
                || focused is DataGridCell || focused is DataGrid)
            {
                return;
            }
            // Handled is set to the result of MoveFocus. When there is no next element, Enter is
            // not handled and goes on to the page and the focused control.
            e.Handled = focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        #endregion
    }
}
