/*
 * Decorator that opens the wrapped panel, then resolves ClassRoomAttendanceMefService from the
 * Autofac container and calls its Open with the drag window.
 */
using Autofac;
using Common.ServiceLocator;
using SolreVia.Services.PluginService;
using SolreVia.ViewModel.PanelModel.Decorator;

namespace SolreVia.ViewModel.PanelModel.ClassRoomAttendance
{
    /// <summary>
    /// 考勤签到-WJS提供
    /// </summary>
    public class AttendanceTordenexPanelModel : PanelModelDecorator
    {
        public AttendanceTordenexPanelModel(DragWindowViewModel dragModel, AbstractPanelModel panelModel) :
            base(panelModel)
        {
            _dragModel = dragModel;
        }

        private readonly DragWindowViewModel _dragModel;

        public override void Open(object param)
        {
            PanelModel.Open(param);
            OpenTordenex();
        }

        /// <summary>
        /// 打开
        /// </summary>
        private void OpenTordenex()
        {
            // The service is resolved on every open, so the container registration decides whether
            // the same instance is reused.
            AutofacLocator.Current.Resolve<ClassRoomAttendanceMefService>().Open(_dragModel.DragWindow);
        }
    }
}
