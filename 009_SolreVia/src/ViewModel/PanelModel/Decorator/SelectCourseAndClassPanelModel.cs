/*
 * Decorator that shows the course-and-class selection view on the drag window, then opens the
 * wrapped panel from that view's callback with the original Open parameter.
 */
using System.Windows;
using RalneNix;
using SolreVia.Services.PluginService;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 选择课堂的类型
    /// </summary>
    public class SelectCourseAndClassPanelModel : PanelModelDecorator
    {
        /// <summary>
        /// 拖动的窗口
        /// </summary>
        private readonly DragWindowViewModel _dragModel;

        /// <summary>
        /// 选择课堂的类型
        /// </summary>
        /// <param name="dragModel">拖动的窗口</param>
        /// <param name="panelModel">要装饰的model</param>
        public SelectCourseAndClassPanelModel(DragWindowViewModel dragModel, AbstractPanelModel panelModel) : base(
            panelModel)
        {
            _dragModel = dragModel;
        }

        /// <summary>
        /// 打开
        /// </summary>
        public override void Open(object param)
        {
            // The panel opens only if the selection view calls this callback; both of the
            // callback's arguments are discarded.
            RalneNixHelper.OpenSelectCourseAndClassView(_dragModel.DragWindow, null, false, null, (_, __) =>
            {
                PanelModel.Open(param);
            });
        }
    }
}
