/*
 * Decorator that opens the wrapped panel only for a lecturer. When the drag window confirms that
 * the logged-in user is a lecturer, the panel opens at once. Otherwise the apply-lecturer window
 * is shown, with a callback that opens the panel later.
 */
using SolreVia.Common;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 判断为讲师后，调用指定的类型，否则先申请讲师
    /// </summary>
    public class ApplyLecturerPanelModel : PanelModelDecorator
    {
        /// <summary>
        /// 拖动的窗口
        /// </summary>
        private readonly DragWindowViewModel _dragModel;

        /// <summary>
        /// 判断为讲师后，调用指定的类型，否则先申请讲师
        /// </summary>
        /// <param name="dragModel">拖动的窗口</param>
        /// <param name="panelModel">要装饰的model</param>
        public ApplyLecturerPanelModel(DragWindowViewModel dragModel, AbstractPanelModel panelModel) : base(
            panelModel)
        {
            _dragModel = dragModel;
        }

        /// <summary>
        /// 判断为讲师后，调用指定的类型，否则先申请讲师
        /// </summary>
        public override void Open(object param1)
        {
            var param = Constant.LoginParam;
            // With no login parameter, param?.UserInfo passes null to the check rather than
            // throwing here.
            if (_dragModel.DragWindow.CheckIsLecturer(param?.UserInfo))
            {
                PanelModel.Open(param1);
                Constant.ClickBtnName = "moreClick";
            }
            else
            {
                // The callback repeats the direct branch, including the ClickBtnName update; the
                // panel opens only if the apply window invokes it.
                _dragModel.DragWindow.OpenApplyLecturerWindow(param, () =>
                {
                    PanelModel.Open(param1);
                    Constant.ClickBtnName = "moreClick";
                });
            }
        }
    }
}
