/*
 * Provides base classes for the app's pages and popup windows, applying the configured font and
 * routing buttons and keys through MainWindow. ICPage tracks a small key state:
 * StoreKeyStateFkeyDupeDown arms it while a key is held. Later preview key events, routed through
 * the P wrappers, move it to KeyUp before subclass hooks run. IsFKeyDupe reads and clears it.
 * ICPopupWindow gives popups a fixed size, a title and an Enter-driven focus step before its own
 * key hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Smart.NorlaRo;

namespace Smart.Pages
{
    public class ICPage : Page
    {
        private enum FKeyState
        {
            None = 0,
            KeyDown,
            KeyUp,
        }

        /// <summary>
        /// Moves None to KeyDown (armed) to KeyUp (another key event seen), and back to None when
        /// read.
        /// </summary>
        private FKeyState _fKeyState;

        public ICPage()
        {
            FontFamily = ICAppConfigs.FontFamily;
            // Backspace is marked handled here, so it goes no further up the tree from the page.
            KeyDown += (sender, e) =>
            {
                if (Key.Back == e.Key)
                {
                    e.Handled = true;
                }
            };
            Loaded += (sender, e) =>
            {
            };
        }

        protected void RaiseButtonClick(Button btn)
        {
            MainWindow.RaiseButtonClick(btn);
        }

        public virtual object Initialize(object obj = null)
        {
            return null;
        }

        /// <summary>
        /// Answers once, then clears. Armed, then any preview key event, gives true, and a second
        /// call gives false because the finally block has set None.
        /// </summary>
        protected bool IsFKeyDupe()
        {
            try
            {
                return FKeyState.KeyUp == _fKeyState;
            }
            finally
            {
                _fKeyState = FKeyState.None;
            }
        }

        protected void StoreKeyStateFkeyDupeDown(Key key)
        {
            // Only the given key being held arms the tracking.
            _fKeyState = Keyboard.IsKeyDown(key) ? FKeyState.KeyDown : FKeyState.None;
        }

        /// <summary>
        /// Keeps a KeyUp already recorded but drops an armed KeyDown to None, cancelling tracking
        /// that has seen no event yet.
        /// </summary>
        protected void StoreKeyStateFkeyDupeUp()
        {
            _fKeyState = FKeyState.KeyUp == _fKeyState ? FKeyState.KeyUp : FKeyState.None;
        }

        protected bool _btnFlg;

        public virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// The state moves before the subclass hook runs, so a hook calling IsFKeyDupe already sees
        /// the event.
        /// </summary>
        public void OnPreviewKeyDownP(object sender, KeyEventArgs e)
        {
            if (FKeyState.KeyDown == _fKeyState) {
                _fKeyState = FKeyState.KeyUp;
            }

            OnPreviewKeyDown(sender, e);
        }

        public virtual void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        public void OnPreviewKeyUpP(object sender, KeyEventArgs e)
        {
            if (FKeyState.KeyDown == _fKeyState) {
                _fKeyState = FKeyState.KeyUp;
            }

            OnPreviewKeyUp(sender, e);
        }
    }


    public class ICPopupWindow : Window
    {
        public ICPopupWindow()
        {
            Background = Application.Current.MainWindow.Background;
            FontFamily = ICAppConfigs.FontFamily;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Popups are a fixed 1280 by 768, centred and not resizable.
            Height = 768;
            Width = 1280;
            PreviewKeyDown += new KeyEventHandler(Window_PreviewKeyDown_1);
            Initialized += new EventHandler(ICPopupWindow_Initialized);

            Title = "i-case Smart" + (String.IsNullOrEmpty(ICAppConfigs.ModeID) ? " 試用版" : "");
            Icon = new BitmapImage(new Uri("pack://application:,,,/Smart;component/Resource/Images/bg_body.png"));
        }

        void ICPopupWindow_Initialized(object sender, EventArgs e)
        {
            // Sets again the title set in the constructor, with the same mode check.
            Title = "i-case Smart" + (String.IsNullOrEmpty(ICAppConfigs.ModeID) ? " 試用版" : "");
        }

        public void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            // For a window with this exact title, the whole handler is skipped, including the
            // focus move and the hook.
            if(Title == "カナ検索")
                return;

            MainWindow.ProcessEnterFocusMove(this, sender, e);

            // If the focus move handled the key, the subclass hook never sees it.
            if (e.Handled)
            {
                return;
            }

            OnPreviewKeyDown(sender, e);

            // F5 reaches the hook first and is then marked handled.
            if (Key.F5 == e.Key)
            {
                e.Handled = true;
            }
        }

        public virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        protected void RaiseButtonClick(Button btn)
        {
            MainWindow.RaiseButtonClick(btn);
        }

    }


}
