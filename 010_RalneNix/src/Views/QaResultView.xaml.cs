/*
 * Hosts an embedded web page showing a class QA task's results and keeps it current from group IM
 * system messages. Init builds the page address from the task id, gives the browser control to the
 * bound object and subscribes to the IM client; closing the window removes that subscription. Once
 * loaded, the window registers itself with the function entity manager, which can later close it
 * through CloseEntity. Incoming "classQA" commands are moved onto the UI thread and passed to the
 * bound object by task id.
 */
using Autofac;
using CommonLibrary.CefSharp.Controls;
using Common.CommonLibrary.Extensions;
using Common.CommonLibrary.FunctionControl;
using Common.IM;
using Common.IM.Enums;
using Common.ServiceLocator;
using System;
using System.Threading.Tasks;
using System.Windows;
using RalneNix.BoundObjects;
using RalneNix.Models;

namespace RalneNix.Views
{
    /// <summary>
    /// QaResultView.xaml 的交互逻辑
    /// </summary>
    public partial class QaResultView : Window, IFunctionEntity
    {
        private readonly QaResultBoundObject _boundObject;
        private readonly FunctionEntityManager _manager;
        private IMClient _imClient;
        public Action WindowClosed { get; set; }
        public QaResultView(QaResultBoundObject qaResultBoundObject, FunctionEntityManager manager)
        {
            _boundObject = qaResultBoundObject;
            _manager = manager;
            InitializeComponent();
            // Oversized windows are shrunk to fit. With a 1080 screen and a 1040 work area, a
            // 1000-high window stays 1000, but a 1200-high one becomes 1040 - 20 = 1020.
            if (this.Width > SystemParameters.PrimaryScreenWidth)
                this.Width = SystemParameters.PrimaryScreenWidth - 20;
            if (this.Height > SystemParameters.PrimaryScreenHeight)
                this.Height = SystemParameters.WorkArea.Height - 20;
            this.MaxCoverTaskbarNot();
            this.Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await _manager.AddEntity(this, true);
        }

        private void _imClient_ReceiveMessage(Common.IM.TIMEntity.Message.Message message)
        {
            // The work is queued on the application dispatcher, so the bound object is always
            // called on the UI thread, whichever thread raised the event; any exception is logged
            // by its message only.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (message.ConvType != Common.IM.TIMEnum.TIMConvType.Group) return;
                    foreach (var item in message.Elems)
                    {
                        if (item.Type == Common.IM.TIMEnum.TIMElemType.Custom)
                        {
                            var customMsg = (item as Common.IM.TIMEntity.Message.Elem.CustomElem).GetData();
                            // A null payload ends the whole handler, so later elements of the same
                            // message are not examined.
                            if (customMsg == null) return;
                            if (customMsg.Type == CustomDataType.System)
                            {
                                QaTaskStatusMsg msgBody = null;
                                var commonMsg = customMsg.GetBody<Common.IM.TIMEntity.SysMsg.IMSysCustomMsg>();
                                if (commonMsg.BizIdentifier == "classQA")
                                {
                                    switch (commonMsg.Command)
                                    {
                                        // Each command carries a JSON body whose task id tells the
                                        // bound object which task to mark as answered or fetch
                                        // results for; any other command is ignored.
                                        case "SET_ANSWER_COMPLETED":
                                            msgBody = commonMsg.CustomContent.JsonDeserializeObject<QaTaskStatusMsg>();
                                            _boundObject.SetAnswerCompleted(msgBody.ClassQATaskId);
                                            break;
                                        case "STATISTICS_COMPLETED":
                                            msgBody = commonMsg.CustomContent.JsonDeserializeObject<QaTaskStatusMsg>();
                                            _boundObject.GetResult(msgBody.ClassQATaskId);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.ComLogHelper.Error(ex.Message);
                }
            });
        }

        public void Init(string recentlyTaskId)
        {
            // For task id "42" the address is the configured base URL followed by
            // "/#/online-class-qa?classQATaskId=42".
            string cust = CommonHelper.H5Url + "/#/online-class-qa?classQATaskId=" + recentlyTaskId;
            _boundObject.Init(this.H5Control, cust);
            _boundObject.OpenWindow = this._boundObject.OpenWindow + new Action<CommonLibrary.CefSharp.Model.OpenWindowData, string>(this.OpenWindow);
            // Closed is hooked in the same call that assigns _imClient, so the unsubscribe in the
            // handler only runs after Init has set the client.
            this.Closed += QaResultView_Closed;
            _imClient = AutofacLocator.Current.Resolve<IMClient>();
            _imClient.ReceiveMessage += _imClient_ReceiveMessage;
        }

        /// <summary>
        /// Loads the address, waits 100 ms, then loads it again; an exception from either load is
        /// swallowed.
        /// </summary>
        public async void LoadUrl(string url)
        {
            try
            {
                H5Control.Browser.Load(url);
                await Task.Delay(100);
                H5Control.Browser.Load(url);
            }
            catch
            {

            }
        }

        private void QaResultView_Closed(object sender, EventArgs e)
        {
            _imClient.ReceiveMessage -= _imClient_ReceiveMessage;
        }


        private void OpenWindow(CommonLibrary.CefSharp.Model.OpenWindowData data, string url)
        {
            switch (data.Key)
            {
                default:
                    break;
            }
        }

        public void CloseEntity()
        {
            this.Close();
        }
    }
}
