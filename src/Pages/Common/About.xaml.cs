using System;
using System.Windows;
using System.Windows.Controls;
using Smart.NorlaRo;
using Smart.RalvaLio;
using System.Reflection;
using System.Windows.Navigation;

namespace Smart.Pages.Common
{
    /// <summary>
    /// バージョン情報
    /// </summary>
    public partial class About : ICPopupWindow
    {
        public About()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ページロード処理_バージョン情報を表示
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ICPopupWindow_Loaded_1(object sender, RoutedEventArgs e)
        {
            // アセンブリ情報を取得
            Assembly Asm = Assembly.GetExecutingAssembly();

            // アセンブリ情報のバージョン情報取得
            Version Ver = Asm.GetName().Version;

            // バージョンが返ったかどうか
            if (!string.IsNullOrEmpty(Ver.ToString()))
            {
                // 返値を連結
                this.tbVersion.Text = "バージョン    " + Ver.ToString();
            }


            // アセンブリ情報の著作権情報取得
            AssemblyCopyrightAttribute Copy = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Asm, typeof(AssemblyCopyrightAttribute));

            // 著作権情報が返ったかどうか
            if (!string.IsNullOrEmpty(Copy.Copyright))
            {
                this.tbCopyright.Text = Copy.Copyright;
            }


            // アセンブリ情報の会社情報取得
            AssemblyCompanyAttribute Comp = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Asm, typeof(AssemblyCompanyAttribute));

            // 会社情報が返ったかどうか
            if (!string.IsNullOrEmpty(Comp.Company))
            {
                // The company text follows the same rule, so an empty company attribute leaves the
                // control as defined in markup.
                this.tbCompany.Text = Comp.Company;
            }

            if (!string.IsNullOrEmpty(ICAppConfigs.ModeID))
            {
                // A non-empty mode ID is shown as the license; an empty or null one shows the
                // trial label.
                tbLicence.Text = "ライセンス    " + ICAppConfigs.ModeID;
            }
            else
            {
                tbLicence.Text = "ライセンス    試用版";
            }
        }

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and returns false to the caller.
            this.DialogResult = false;
        }

        /// <summary>
        /// ハイパーリンクイベント
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI outside the application, and marking the event handled
            // keeps the dialog from navigating to it.
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
