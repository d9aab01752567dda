using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel.ClassRoomAttendance
{
    /// <summary>
    /// 课堂考勤
    /// </summary>
    public class AttendanceBasePanelModel : AbstractPanelModel
    {
        /// <summary>
        /// 面板类型
        /// </summary>
        public override PanelType PanelType => PanelType.ClassRoomAttendance;

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Content = "课堂考勤";
            ToolTip = Content;
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="param"></param>
        public override void Open(object param)
        {
        }
    }
}
