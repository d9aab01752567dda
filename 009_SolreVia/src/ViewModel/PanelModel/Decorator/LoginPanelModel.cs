/*
 * Decorator that puts a web login in front of the wrapped panel. It closes the drag window's more
 * panel, starts the login, and opens the wrapped panel from the login callback.
 */
using Common.Model.Login;
using SolreVia.Common;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 需要登录后的调用的类
    /// </summary>
    public class LoginPanelModel : PanelModelDecorator
    {
        /// <summary>
        /// 拖动的窗口
        /// </summary>
        private readonly DragWindowViewModel _dragModel;

        /// <summary>
        /// 需要登录后的调用的类
        /// </summary>
        /// <param name="dragModel">拖动的窗口</param>
        /// <param name="panelModel">要装饰的model</param>
        public LoginPanelModel(DragWindowViewModel dragModel, AbstractPanelModel panelModel) : base(
            panelModel)
        {
            _dragModel = dragModel;
        }

        /// <summary>
        /// 打开
        /// </summary>
        public override void Open(object param1)
        {
            _dragModel.DragWindow.CloseMorePannel();
            // The callback's user and parameter arguments are ignored; the panel receives the
            // parameter originally passed to Open.
            _dragModel.DragWindow.WebLogin((user, param) => { PanelModel.Open(param1); });
        }
    }
}
