/*
 * Form whose only content is viewer1, a report preview control filling the maximized window.
 */
using System.Windows.Forms;

namespace Smart.Reports
{
    /// <summary>
    /// 帳票プレビュー画面
    /// </summary>
    public partial class Viewer : Form
    {
        public Viewer()
        {
            InitializeComponent();
        }
    }
}
