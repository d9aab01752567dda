/*
 * Decorator that records a panel's first use through a usage service. Each Open opens the wrapped
 * panel, saves a first-use record, and tells the drag window to refresh its usage state. GetIsUsed
 * loads IsUsed and FirstUsedTime from the stored record. Once both mark the panel as used, later
 * saves skip the service.
 */
using System;
using SolreVia.Model;
using SolreVia.ViewModel.PanelModel.UsedCalcService;

namespace SolreVia.ViewModel.PanelModel.Decorator
{
    /// <summary>
    /// 计算使用
    /// </summary>
    public class UsedProxyPanelModel : PanelModelDecorator
    {
        /// <summary>
        /// 拖动的窗口
        /// </summary>
        private readonly DragWindowViewModel _dragModel;

        /// <summary>
        /// 使用时间限制服务
        /// </summary>
        private readonly AbstractUsedService _usedService;

        /// <summary>
        /// 首次使用时间
        /// </summary>
        public DateTime? FirstUsedTime { get; set; }

        /// <summary>
        /// 是否使用
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set { SetProperty(ref _isUsed, value); }
        }

        /// <summary>
        /// Starts true, but while FirstUsedTime is still null that alone does not make SaveUsed
        /// skip the service.
        /// </summary>
        private bool _isUsed = true;

        /// <summary>
        /// new
        /// </summary>
        /// <param name="panelModel"></param>
        /// <param name="dragModel"></param>
        /// <param name="usedService"></param>
        public UsedProxyPanelModel(AbstractPanelModel panelModel, DragWindowViewModel dragModel,
            AbstractUsedService usedService) : base(panelModel)
        {
            _dragModel = dragModel;
            _usedService = usedService;
        }

        public override void Open(object param)
        {
            PanelModel.Open(param);
            SetUsed();
        }

        protected void SetUsed()
        {
            // The refresh runs only when the service actually wrote a record. The early return in
            // SaveUsed reports true with a null info, so opening an already-recorded panel neither
            // changes state nor refreshes the drag window.
            if (SaveUsed(out var info) && info != null)
            {
                IsUsed = true;
                FirstUsedTime = info.FirstUsedTime;

                _dragModel.InitUsed();
            }
        }

        /// <summary>
        /// 获取使用状态
        /// </summary>
        /// <returns></returns>
        public bool GetIsUsed()
        {
            if (!_usedService.TryReadPanelIsUsed(PanelType, out var time, out var isUsed))
            {
                return false;
            }

            FirstUsedTime = time;
            IsUsed = isUsed;

            return true;
        }

        /// <summary>
        /// 保存-保存已使用状态
        /// </summary>
        /// <returns></returns>
        public bool SaveUsed(out PanelUsedInfo info)
        {
            if (IsUsed && FirstUsedTime != null)
            {
                info = null;
                return true;
            }

            return _usedService.SavePanelUsed(PanelType, out info);
        }
    }
}
