using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Model.Login;
using SolreVia.Common;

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
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// 显示时列出用户的机构，没有机构时显示提示
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;
            OrgList.ItemsSource = Constant.ListUserOrg.ToList();
            TxtNoOrg.Visibility = Constant.ListUserOrg.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 打开所选机构的报名网站
        /// </summary>
        private void OrgButton_Click(object sender, RoutedEventArgs e)
        {
            var org = (UserOrgInfo)((FrameworkElement)sender).DataContext;
            (Window.GetWindow(this) as DragWindow)?.openWebbrower($"{Constant.RedirectUrl}/comms/thirdLogin?userId={Constant.Login_UserList[0].UserId}&orgId={org.Id}&access_token={ServiceHelper.GetToken()}");
        }

        public void SetGridPosition(double left, double top)
        {
            Canvas.SetLeft(grd, left);
            Canvas.SetTop(grd, top);
        }
    }
}
