/*
 * Help dialog that copies the main window's size and scale factors and points its browser control
 * at the help file, resolved against the current working directory. The back button closes it with
 * a false result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Smart.NorlaRo;
using System.IO;

namespace Smart.Pages.Common
{
    /// <summary>
    /// ヘルプ
    /// </summary>
    public partial class Help : ICPopupWindow
    {
        public Help()
        {
            InitializeComponent();

            this.Width = App.Current.MainWindow.Width;
            this.Height = App.Current.MainWindow.Height;

            // Copying the scale values makes the dialog's content scaled like the main window's.
            this.WinSize.ScaleX = ((MainWindow)App.Current.MainWindow).WinSize.ScaleX;
            this.WinSize.ScaleY = ((MainWindow)App.Current.MainWindow).WinSize.ScaleY;

            // The configured help path is combined with the working directory to form an absolute
            // URI; if the path were relative and the working directory changed, a different file
            // would load.
            var sourcepath = new Uri(Path.Combine(Environment.CurrentDirectory, ICAppConfigs.HelpURL));

            helpUrl.Source = sourcepath;
        }

        /// <summary>
        /// ページロード
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
