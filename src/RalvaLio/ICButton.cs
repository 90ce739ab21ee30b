/*
 * Extends the WPF Button so a page can mark an instance with boolean flags instead of setting its
 * content by hand. The constructor clears every flag and subscribes two handlers. When the
 * Initialized event fires, property values given in XAML have already been applied; at that point
 * each flag that is true swaps the content for an image packed in the Smart assembly and takes the
 * button out of the tab order. Buttons flagged IsPopupSearchButton or IsHaneiButton also respond
 * to F1 by passing themselves to MainWindow.RaiseButtonClick. The flags are plain properties read
 * once at initialization, so changing one later does not change the picture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 独自のボタンクラスを定義します。
    /// </summary>
    public class ICButton : Button
    {

        /// <summary>
        /// ICButton クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICButton()
        {
            //検索ボタンの設定
            this.IsPopupSearchButton = false;
            //反映ボタンの設定
            this.IsHaneiButton = false;
            //設定ボタン画像の設定
            this.IsSetteiButton = false;
            //アバウトボタン画像の設定
            this.IsAboutButton = false;
            //ヘルプボタン画像の設定
            this.IsHelpButton = false;
            //Lサイズボタン画像の設定
            this.IsSize_L_Button = false;
            //Mサイズボタン画像の設定
            this.IsSize_M_Button = false;
            //Sサイズボタン画像の設定
            this.IsSize_S_Button = false;
            //戻るボタン画像の設定
            this.IsModoruHeader = false;
            //ホームボタン画像の設定
            this.IsHomeButton = false;

            //キーイベントの追加
            PreviewKeyDown += ICButton_PreviewKeyDown;
            //Buttonの初期化イベントの追加
            Initialized += ICButton_Initialized;
        }


        /// <summary>
        /// ICButton の初期化時のイベントを定義します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICButton_Initialized(object sender, System.EventArgs e)
        {
            //検索ボタンの場合、コンテンツをImage化
            if (IsPopupSearchButton == true)
            {
                // Each block builds its own Image. The checks are separate ifs, not else-if, so
                // when several flags are true every matching block runs and only the last one's
                // content remains.
                Image img = new Image();
                // The pack URI names a resource compiled into the Smart assembly under
                // Resource/Images, so renaming or moving that file breaks the lookup when this
                // handler runs.
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/search.PNG"));
                // Assigning Content discards any content given in XAML. The IsTabStop change that
                // follows keeps Tab navigation from stopping on these icon buttons, though they
                // can still be clicked.
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //反映
            if (IsHaneiButton == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/hanei.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //設定ボタンの場合、コンテンツをImage化
            if (IsSetteiButton == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/settei.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //Aboutボタンの場合、コンテンツをImage化
            if (IsAboutButton == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/about.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //ヘルプボタンの場合、コンテンツをImage化
            if (IsHelpButton == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/help.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //Lサイズボタンの場合、コンテンツをImage化
            if (IsSize_L_Button == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/size_L.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //Mサイズボタンの場合、コンテンツをImage化
            if (IsSize_M_Button == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/size_M.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //Sサイズボタンの場合、コンテンツをImage化
            if (IsSize_S_Button == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/size_S.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //戻るボタンの場合、コンテンツをImage化
            if (IsModoruHeader == true)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/modoru.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
            //ホームボタンの場合、コンテンツをImage化
            if (IsHomeButton == true)
            {
                // IsHomeButton is checked last, so its image wins over any other flag that is also
                // true.
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/home.png"));
                this.Content = img;
                //フォーカス不要
                this.IsTabStop = false;
            }
        }

        /// <summary>
        /// ICButton のキー入力時のイベントを定義します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels toward the element with keyboard focus, so this runs only
            // while focus is on the button or inside it. Keys other than F1 are ignored, and
            // e.Handled is not set here, so F1 still reaches later handlers.
            if (Key.F1 == e.Key)
            {
                // The two flags are checked independently; with both set, RaiseButtonClick is
                // called once per matching flag.
                if (IsPopupSearchButton == true)
                {
                    // Passes this button to MainWindow.RaiseButtonClick as the response to F1.
                    MainWindow.RaiseButtonClick(this);
                }
                if (IsHaneiButton == true)
                {
                    MainWindow.RaiseButtonClick(this);

                }
            }
        }

        /// <summary>
        /// ボタンを検索ボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsPopupSearchButton { get; set; }

        /// <summary>
        /// ボタンを反映とするか判定する値を取得・設定します。
        /// </summary>
        public bool IsHaneiButton { get; set; }

        /// <summary>
        /// ボタンを設定ボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsSetteiButton { get; set; }

        /// <summary>
        /// ボタンをアバウトボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsAboutButton { get; set; }

        /// <summary>
        /// ボタンをヘルプボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsHelpButton { get; set; }

        /// <summary>
        /// ボタンをLサイズボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsSize_L_Button { get; set; }

        /// <summary>
        /// ボタンをMサイズボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsSize_M_Button { get; set; }

        /// <summary>
        /// ボタンをSサイズボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsSize_S_Button { get; set; }

        /// <summary>
        /// ボタンを戻るボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsModoruHeader { get; set; }

        /// <summary>
        /// ボタンをホームボタンとするか判定する値を取得・設定します。
        /// </summary>
        public bool IsHomeButton { get; set; }
    }
}
