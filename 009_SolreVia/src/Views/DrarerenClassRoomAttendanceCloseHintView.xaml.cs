using System.Windows;

namespace SolreVia.Views
{
    /// <summary>
    /// 平台环境中关闭考勤窗口的提示（保存 / 不保存）
    /// </summary>
    public partial class DrarerenClassRoomAttendanceCloseHintView : Window
    {
        public DrarerenClassRoomAttendanceCloseHintView()
        {
            InitializeComponent();
        }
    }
}
