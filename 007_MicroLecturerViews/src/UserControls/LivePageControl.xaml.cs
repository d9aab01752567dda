/*
 * Hosts the web pages for live classes in the CefSharp browser H5Control. The constructor resolves
 * a LiveBoundObject, binds it to the browser and subscribes to its OpenNativeWindow event. Init
 * then picks the page from the app mode, and room requests from the page are forwarded through
 * Messenger to open the live details view.
 */
namespace MicroLecturer.Views.UserControls
{
    using Autofac;
    using CefSharp;
    using CommonLibrary.CefSharp.Model;
    using GalaSoft.MvvmLight.Messaging;
    using MicroLecturer.Model;
    using MicroLecturer.Model.Base;
    using MicroLecturer.Model.Enums;
    using MicroLecturer.Views.BoundObjects;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    public partial class LivePageControl : UserControl
    {
        private LiveBoundObject _boundObject;

        public LivePageControl()
        {
            InitializeComponent();
            // Resolved from the shared Autofac container once per control instance, before Init
            // can load any page.
            this._boundObject = Common.ServiceLocator.AutofacLocator.Current.Resolve<LiveBoundObject>();
            this._boundObject.Init(this.H5Control, null);
            this._boundObject.OpenNativeWindow += new Action<OpenWindowData, string>(this.OpenWindow);
        }

        public void Init(AppModel md)
        {
            // Every "/index.html" in H5Url is removed, then "/student/index.html#/live" is
            // appended for Live and "#/learn" for any other mode (Project), so only the hash route
            // differs.
            string str = CommonDataHelper.H5Url.Replace("/index.html", "") + ((md == AppModel.Live) ? "/student/index.html#/live" : "/student/index.html#/learn");
            this.H5Control.Browser.Address = str;
        }

        private void OpenWindow(OpenWindowData data, string url)
        {
            switch (data.Key)
            {
                case OpenWindowDataKey.RoomClass:
                case OpenWindowDataKey.RoomVote:
                case OpenWindowDataKey.RoomQuestion:
                case OpenWindowDataKey.RoomBrainStorm:
                    // The send is queued on this control's dispatcher, so receivers run on the UI
                    // thread; the lambda captures data to pass its LiveId. Keys not listed fall
                    // through and are ignored.
                    base.Dispatcher.InvokeAsync((Action) (() => Messenger.Default.Send<OpenLiveViewParam>(new OpenLiveViewParam { LiveId = data.LiveId }, MessengTokenOfUI.ChangeToLiveDetails)));
                    break;
            }
        }

        public static bool IsOpenLive { get; set; }
    }
}
