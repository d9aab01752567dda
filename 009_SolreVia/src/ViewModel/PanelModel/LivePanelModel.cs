/*
 * Live teaching panel whose Open shows the live list window through a helper created on first use.
 * The helper keeps at most one LiveListView. When none is open it resolves one from the Autofac
 * container and initialises it with its flag. It forgets the view when the window closes, so the
 * next Open resolves a new one.
 */
using Autofac;
using Common.ServiceLocator;
using MicroLecturerLive.View.Views;
using SolreVia.Model;
using SolreVia.Views;

namespace SolreVia.ViewModel.PanelModel
{
    /// <summary>
    /// 直播
    /// </summary>
    public class LivePanelModel : AbstractPanelModel
    {
        /// <summary>
        /// 直播列表打开帮助类
        /// </summary>
        private OpenLiveListViewHelper _helper;

        /// <summary>
        /// 面板类型
        /// </summary>
        public override PanelType PanelType => PanelType.Live;

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Content = "直播教学";
            ToolTip = "直播教学";
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="param"></param>
        public override void Open(object param)
        {
            if (_helper == null)
            {
                // The helper is created once per panel and kept; true is the flag it later hands
                // to the view's Init.
                _helper = new OpenLiveListViewHelper(true);
            }

            _helper.Open();
        }
    }

    /// <summary>
    /// 直播列表打开帮助类
    /// </summary>
    public class OpenLiveListViewHelper
    {
        public OpenLiveListViewHelper(bool isLive)
        {
            _isLive = isLive;
        }

        private readonly bool _isLive;

        /// <summary>
        /// 直播列表
        /// </summary>
        private LiveListView _view;

        /// <summary>
        /// 打开
        /// </summary>
        public void Open()
        {
            if (_view == null)
            {
                _view = AutofacLocator.Current.Resolve<LiveListView>();
                _view.Closed += (sender, args) => { _view = null; };
                _view.Init(_isLive);
            }

            // Show and Activate run for both new and existing windows, so a second Open brings an
            // already open list to the front.
            _view.Show();
            _view.Activate();
        }
    }
}
