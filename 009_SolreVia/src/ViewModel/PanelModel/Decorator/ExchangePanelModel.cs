/*
 * Decorator that chooses between two panels at open time. The condition is evaluated on every
 * Open, and when it returns true the alternate model opens instead of the wrapped one. Content,
 * ToolTip and PanelType still come from the wrapped model, whichever panel actually opens.
 */
using System;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 根据条件判断：交换
    /// </summary>
    public class ExchangePanelModel : PanelModelDecorator
    {
        private readonly Func<bool> _compare;
        private readonly AbstractPanelModel _compareModel;

        /// <summary>
        /// 根据条件判断：交换
        /// </summary>
        /// <param name="compare">值比较</param>
        /// <param name="compareModel">要交互的model</param>
        /// <param name="panelModel">要装饰的model</param>
        public ExchangePanelModel(Func<bool> compare, AbstractPanelModel compareModel,
            AbstractPanelModel panelModel) : base(panelModel)
        {
            _compare = compare;
            _compareModel = compareModel;
        }

        /// <summary>
        /// 打开
        /// </summary>
        public override void Open(object param)
        {
            if (_compare.Invoke())
            {
                _compareModel.Open(param);
                return;
            }

            PanelModel.Open(param);
        }
    }
}
