using System.Windows;
using Smart.NorlaRo;

namespace Smart
{
    /// <summary>
    /// アプリケーション
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 起動時の処理：処理日を当日にし、保存期間を過ぎたログを削除する
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ICContext.FillShoriBi();
            ICLogs.DeleteOutdatedLog();
        }
    }
}
