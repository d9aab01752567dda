/*
 * Keeps at most one classroom-assess web window. Open creates it on first use, restores it if it
 * is minimized and brings it forward. Closing the window clears the reference, so the next Open
 * creates a new one.
 */
using Mvvm.Common.WindowExtensions;
using SolreVia.Common;
using SolreVia.ViewModel.ControlModel;
using SolreVia.Views;
using System.Windows;
using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel
{
    public class ClassRoomAssessPanelModel : AbstractPanelModel
    {
        private readonly DragWindowViewModel _dragModel;
        private DrarerenClassRoomView _view;

        protected override void Initialize()
        {
            base.Initialize();
            Content = "课堂激励";
            ToolTip = Content;
        }

        public override PanelType PanelType => PanelType.ClassRoomAssess;

        public ClassRoomAssessPanelModel(DragWindowViewModel dragModel)
        {
            _dragModel = dragModel;

        }

        /// <summary>
        /// 打开课堂小助手
        /// </summary>
        public override void Open(object param)
        {
            if (_view == null)
            {
                // The type text equals DrarerenClassRoomViewModel.ExcitationKey, which that model
                // puts into the request path.
                DrarerenClassRoomViewModel model = new DrarerenClassRoomViewModel("excitation", Content);
                _view = model.CreateWindow<DrarerenClassRoomView>()
                    .RegisterTitle("BrTitle", true, true).RegisterCloseButton("BtnClose")
                    .RegisterMaxButton("BtnMax")
                    .RegisterMinButton("BtnMin");
                _view.InitDragModel(_dragModel,false);
                _view.Closed += (sender, args) =>
                {
                    _view = null;
                };
            }
            else if (_view.WindowState == WindowState.Minimized)
            {
                _view.WindowState = WindowState.Normal;
            }
            // Setting Topmost and then clearing it lifts the window above others once without
            // keeping it pinned on top.
            _view.Topmost = true;
            _view.Show();
            _view.Activate();
            _view.Topmost = false;
        }
    }
}
