/*
 * Window with no logic of its own beyond registering itself through
 * RalneNixHelper.SetFunctionEntity.
 */
namespace RalneNix.Views
{
    /// <summary>
    /// QaEndTaskTip.xaml 的交互逻辑
    /// </summary>
    public partial class QaEndTaskTip
    {
        public QaEndTaskTip()
        {
            InitializeComponent();
            RalneNixHelper.SetFunctionEntity(this);
        }
    }
}
