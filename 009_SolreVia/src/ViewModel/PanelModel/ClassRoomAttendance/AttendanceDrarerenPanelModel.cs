/*
 * Decorator that opens the wrapped panel and then shows a single attendance window for it. The
 * window is built on the first open and reused until it closes. Its Closing handler may ask the
 * user to confirm before the window is allowed to close.
 */
using System.Windows;
using Mvvm.Common.WindowExtensions;
using SolreVia.ViewModel.PanelModel.Decorator;
using SolreVia.Views;
using SolreVia.Common;

namespace SolreVia.ViewModel.PanelModel.ClassRoomAttendance
{
    /// <summary>
    /// 考勤签到
    /// </summary>
    public class AttendanceDrarerenPanelModel : PanelModelDecorator
    {
        public AttendanceDrarerenPanelModel(DragWindowViewModel dragModel, AbstractPanelModel panelModel) :
            base(panelModel)
        {
            _dragModel = dragModel;
        }

        private readonly DragWindowViewModel _dragModel;
        /// <summary>
        /// Holds the one live window. The Closed handler resets it to null, so the next Open builds
        /// a fresh window with new handlers.
        /// </summary>
        private DrarerenClassRoomView _view;

        public override void Open(object param)
        {
            PanelModel.Open(param);
            OpenDrareren();
        }

        private void OpenDrareren()
        {
            if (_view == null)
            {
                // Content here is the wrapped panel's Content, copied by the decorator base when
                // this object was constructed.
                var model = new DrarerenClassRoomViewModel("attendance", Content);

                _view = Mvvm.Common.WindowExtensions.WindowExtensions.CreateWindow<DrarerenClassRoomView>(model)
                    .RegisterTitle("BrTitle", true, true)
                    .RegisterCloseButton("BtnClose")
                    .RegisterMaxButton("BtnMax")
                    .RegisterMinButton("BtnMin");
                _view.InitDragModel(_dragModel, true);
                _view.Closed += (sender, args) => { _view = null; };
                _view.Closing += (sender, e) =>
                {
                    // Closing goes ahead without a prompt when the page failed to load or when the
                    // view reports the newer page version.
                    if (model.IsLoadError)
                    {
                        return;
                    }

                    // 新版页面支持直接关闭
                    if (_view.IsH5SupportNewVersion())
                    {
                        return;
                    }

                    // Otherwise a modal hint owned by the attendance window asks for confirmation.
                    // Closing is cancelled unless IsTrue is exactly true, so both false and null
                    // keep the window open.
                    var viewModel = new DrarerenClassRoomAttendanceCloseHintViewModel();
                    var view = Mvvm.Common.WindowExtensions.WindowExtensions
                        .CreateWindow<DrarerenClassRoomAttendanceCloseHintView>(viewModel)
                        .RegisterTitle("BrTitle", true, false)
                        .RegisterCloseButton("BtnClose");
                    view.Owner = _view;
                    view.ShowDialog();

                    e.Cancel = !(viewModel.IsTrue == true);
                };
            }
            else if (_view.WindowState == WindowState.Minimized)
            {
                _view.WindowState = WindowState.Normal;
            }

            // Setting Topmost and then clearing it brings the window in front of the others
            // without leaving it pinned there.
            _view.Topmost = true;
            _view.Show();
            _view.Activate();
            _view.Topmost = false;
        }
    }
}
