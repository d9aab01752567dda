/*
 * Hosts the H5 list of live lessons or dual-teacher classes and opens the windows the page asks
 * for. Init picks the page route and title, gives the H5 control to the bound object and
 * subscribes to its OpenWindow event. OpenWindow routes each request key to an H5 child window,
 * the participant view, or a live lookup that opens the live window or replay player by status.
 * Child windows that report a completed close make the list reload.
 */
using CommonLibrary.CefSharp.Model;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.ServiceLocator;
using DialogView;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.View.BoundObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using MicroLecturer.Player;
using MicroLecturer.Player.ViewModel;
using MicroLecturerLive.Models.Enums;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// LiveListView.xaml 的交互逻辑
    /// </summary>
    public partial class LiveListView : Window
    {
        /// <summary>
        /// Handed to LiveSdkHelper.OpenLiveView and run when the live window closes.
        /// </summary>
        public Action LiveClosed { get; set; }
        private readonly LiveListBoundObject _boundObject;
        private readonly IConfigService _configService;
        private bool _isLive;
        public LiveListView(LiveListBoundObject boundObject, IConfigService configService)
        {
            LiveSdkHelper.SetFunctionEntity(this);
            _boundObject = boundObject;
            _configService = configService;
            InitializeComponent();
        }

        public void Init(bool isLive)
        {
            _isLive = isLive;
            // The route is appended to the configured H5 base URL: isLive true gives base +
            // "/#/live", false gives base + "/#/class".
            var url = _configService.GetConfig().H5Url + (isLive ? "/#/live" : "/#/class");
            Title = isLive ? "直播教学" : "双师课堂";
            _boundObject.Init(H5Control, url);
            _boundObject.SetIsLive(isLive);
            _boundObject.OpenWindow += OpenWindow;
        }

        /// <summary>
        /// Routes a page request by key; url is relative to the H5 base, and keys not matched below
        /// are ignored.
        /// </summary>
        private void OpenWindow(OpenWindowData data, string url)
        {
            switch (data.Key)
            {
                case OpenWindowDataKey.AddLive:
                case OpenWindowDataKey.AddClass:
                case OpenWindowDataKey.EditClass:

                    // Window titles come from the TitleAttribute on the enum value, so every key
                    // routed here needs one.
                    OpenCreateLiveWindow(url, data.Key.GetAttribute<TitleAttribute>().Title);
                    break;
                case OpenWindowDataKey.LiveH5BlankPage:
                case OpenWindowDataKey.LiveH5EditCourse:
                case OpenWindowDataKey.LiveH5LiveHistory:
                    OpenLiveH5Window(url, data.Key.GetAttribute<TitleAttribute>().Title);
                    break;
                case OpenWindowDataKey.LiveFlvView:
                case OpenWindowDataKey.NewLiveView:
                case OpenWindowDataKey.ClassNewLiveView:
                case OpenWindowDataKey.ClassEnterLive:
                    OpenLiveView(data.LiveId);
                    break;
                case OpenWindowDataKey.ClassAuditView:
                    OpenClassAuditView(data.LiveId);
                    break;
            }
        }

        private void OpenClassAuditView(string classId)
        {
            // Invoke runs the async lambda on the UI thread but returns at its first await, so
            // OpenWindow does not wait for the child window.
            Dispatcher?.Invoke(async () =>
            {
                var window = AutofacLocator.Current.Resolve<LiveJoinUserView>();
                LiveSdkHelper.SetFunctionEntity(window);
                window.Init(false, classId);
                await window.ShowWindow(this);
            });
        }

        private void OpenLiveView(string liveId)
        {
            Dispatcher?.Invoke(async () =>
            {
                var liveService = AutofacLocator.Current.Resolve<ILiveService>();
                var liveInfo = await liveService.GetLiveInfo(liveId);
                if (liveInfo != null)
                {
                    // Start and Wait open the live window; Finish and Review go to the replay
                    // check; any other status does nothing.
                    switch (liveInfo.LiveStatus)
                    {
                        case LiveStatusEnum.Start://直播
                        case LiveStatusEnum.Wait://等待
                            OpenLiveWindow(liveInfo);
                            break;
                        case LiveStatusEnum.Finish:
                        // Finish always shows the ended dialog; Review plays the replay only when
                        // VideoUrl is set, and otherwise shows that dialog too.
                        case LiveStatusEnum.Review://回放
                            //如果回放地址为空,则是正在合成
                            if (liveInfo.LiveStatus == LiveStatusEnum.Finish || string.IsNullOrEmpty(liveInfo.VideoUrl))
                            {
                                //提醒直播已结束
                                await DialogHelper.ShowDialogAsync("该直播已结束，无法进入", ShowButtonFlag.OnlyRight, "关闭",
                                    "确定", this);
                            }
                            else
                            {
                                //播放视频
                                if (!string.IsNullOrEmpty(liveInfo.VideoUrl))
                                    OpenVideoPlayer(liveInfo.VideoUrl, liveInfo.Name, liveInfo);
                            }
                            break;
                    }
                }
                else
                {
                    // Null info means the lookup failed; the user is told and the failure is
                    // logged.
                    await DialogHelper.ShowDialogAsync("获取直播间信息失败,请重新进入!",
                        ShowButtonFlag.OnlyRight, "关闭",
                        "确定", this);

                    ComLogHelper.Error("进入直播间获取信息失败");
                }
            });
        }

        private void OpenVideoPlayer(string url, string title, LiveInfo liveInfo)
        {
            LiveSdkHelper.OpenVideoPlayer(url, title, liveInfo);
        }

        private void OpenCreateLiveWindow(string url, string title)
        {
            Dispatcher?.Invoke(async () =>
            {
                // The page sends a relative path, so it is joined to the base with one slash.
                url = _configService.GetConfig().H5Url + "/" + url;
                var boundObject = AutofacLocator.Current.Resolve<CreateLiveBoundObject>();
                // The child window's close result decides whether this list reloads.
                boundObject.CloseWindowCompleted += CloseWindowCompleted;
                var window = new LiveNormalH5View(boundObject, url)
                {
                    Title = title
                };
                LiveSdkHelper.SetFunctionEntity(window);
                await window.ShowWindow(this);
            });
        }

        private void OpenLiveH5Window(string url, string title)
        {
            Dispatcher?.Invoke(async () =>
            {
                url = _configService.GetConfig().H5Url + "/" + url;
                var boundObject = AutofacLocator.Current.Resolve<LiveBoundObject>();
                boundObject.CloseWindowCompleted += CloseWindowCompleted;
                var window = new LiveNormalH5View(boundObject, url);
                LiveSdkHelper.SetFunctionEntity(window);
                window.Title = title;
                await window.ShowWindow(this);
            });
        }

        private void CloseWindowCompleted(bool isTrue)
        {
            // Only a true result reloads the H5 list, so cancelled child windows leave the page as
            // it is.
            if(!isTrue)
                return;
            _boundObject.Reload();
        }

        private void OpenLiveWindow(LiveInfo liveInfo)
        {
            this.Dispatcher?.Invoke(() =>
            {
                // setIsOpenLive is null here; the list closes itself only when OpenLiveView
                // actually opened a window, and stays open if one was already open.
                if (LiveSdkHelper.OpenLiveView(liveInfo, _isLive, LiveClosed, this, null))
                    Close();
            });
        }
    }
}
