/*
 * Base for panel decorators. It keeps the wrapped model and copies its Content, ToolTip and IsShow
 * once, at construction. PanelType, by contrast, is read through from the wrapped model on every
 * access.
 */
using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 装饰器模式基类
    /// </summary>
    public abstract class PanelModelDecorator : AbstractPanelModel
    {
        /// <summary>
        /// 装饰处理的对象
        /// </summary>
        protected readonly AbstractPanelModel PanelModel;

        /// <summary>
        /// 装饰器模式基类
        /// </summary>
        /// <param name="panelModel">被装饰的panel对象</param>
        protected PanelModelDecorator(AbstractPanelModel panelModel)
        {
            PanelModel = panelModel;
            Content = PanelModel.Content;
            ToolTip = PanelModel.ToolTip;
            IsShow = PanelModel.IsShow;
        }

        /// <summary>
        /// 面板类型
        /// </summary>
        public override PanelType PanelType => PanelModel.PanelType;
    }
}
