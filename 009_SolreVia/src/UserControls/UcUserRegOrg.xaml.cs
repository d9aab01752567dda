using System.Windows.Controls;

namespace SolreVia.UserControls
{
    /// <summary>
    /// 主界面上居中显示的用户机构面板
    /// </summary>
    public partial class UcUserRegOrg : UserControl
    {
        public UcUserRegOrg()
        {
            InitializeComponent();
        }

        public void SetGridPosition(double left, double top)
        {
            Canvas.SetLeft(grd, left);
            Canvas.SetTop(grd, top);
        }
    }
}
