/*
 * Connects the phone remote-control plugin to the whiteboard. Start subscribes to PPT plugin page
 * reports and starts the plugin with two upload targets, a PPT command handler and an exit
 * callback. ShowMobileControlConnectStatus registers this object with FunctionEntityManager and
 * restarts the plugin when AddEntity returns true; CloseEntity stops the plugin and unregisters.
 * The page-report handler and PptControl share the last PPT status through one field.
 */
using System;
using System.IO;
using System.Windows;
using Autofac;
using Common.CommonLibrary.FunctionControl;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceLocator;
using SolreVia.Common.MobileFileUpload;
using SolreVia.Common.Plugin;
using SolreVia.Common.PptControl;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;

namespace SolreVia.Services.PluginService
{
    /// <summary>
    /// 手机遥控插件：从程序目录的 MobileControl.dll 导入；手机上传的文件交给白板、随堂测试，
    /// PPT命令发给PPT控制器，PPT插件的翻页状态推送给手机，手机端退出时关闭程序，已连接的手机记入 Constant.phoneLinkStatus。
    /// 手机遥控经当前用户的IM群收发：打开连接时作为需要IM的功能加入（IM随之登录），并按当前用户重新开始接收
    /// </summary>
    public class MobileControlMefService : IFunctionEntity
    {
        private readonly Lazy<IMobileControlService> _service =
            MefImporter.Import<IMobileControlService>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileControl.dll"));

        private readonly SendMsgToPPTControlServer _pptControlServer = new SendMsgToPPTControlServer();

        /// <summary>
        /// Stays null until the PPT plugin first reports a page.
        /// </summary>
        private PptStatusChangeInfo _pptStatus;

        public IMobileControlService Service => _service.Value;

        public void Start()
        {
            // Each report builds a new status that assumes an open, playing show, so a Stop set
            // earlier is replaced on the next page change.
            AutofacLocator.Current.Resolve<PptControlHelper>().ReceivePluginMsg += helper =>
            {
                _pptStatus = new PptStatusChangeInfo { IsOpen = true, IsPlay = true, CurPage = helper.CurrentPage, TotalPage = helper.TotalPage };
                Service.ReportPptStatus(_pptStatus);
            };
            StartService();
        }

        private void StartService()
        {
            // Removing the handler first means repeated StartService calls never attach it twice.
            Service.PhoneLinkChanged -= SetPhoneLinkStatus;
            Service.PhoneLinkChanged += SetPhoneLinkStatus;
            // Each upload target is created only when the plugin first uses it; the exit callback
            // closes DragWindow on its UI thread and does nothing if DragWindow is null.
            Service.Start(new[]
            {
                new Lazy<IUploadTarget>(() => new WhiteboardUploadTarget()),
                new Lazy<IUploadTarget>(() => new CourseTestUploadTarget())
            }, PptControl, () => Constant.DragWindow?.Dispatcher.Invoke(() => Constant.DragWindow.CloseWindow()));
        }

        /// <summary>
        /// 手机连接变化：记下是否连接与已连接的手机，打开的OCR窗口随之更新
        /// </summary>
        private void SetPhoneLinkStatus(string[] phones)
        {
            // For example, phones {"p1","p2"} gives status true and name "p1,p2"; an empty array
            // gives false and an empty name.
            Constant.phoneLinkStatus = new PhoneLinkStatus { status = phones.Length > 0, name = string.Join(",", phones) };
            Constant.ShowPhoneLinkStatus();
        }

        public async void ShowMobileControlConnectStatus(Window statusView, MobileControlStatusFrom from)
        {
            // The plugin is restarted only when AddEntity returns true, but the status view is
            // shown either way.
            if (await AutofacLocator.Current.Resolve<FunctionEntityManager>().AddEntity(this, true))
            {
                StartService();
            }
            Service.ShowMobileControlConnectStatus(statusView, from);
        }

        /// <summary>
        /// 退出登录、关闭程序时停止接收（最后一个需要IM的功能移除后IM退出）
        /// </summary>
        public void CloseEntity()
        {
            Service.Stop();
            AutofacLocator.Current.Resolve<FunctionEntityManager>().RemoveEntity(this);
        }

        private PptStatusChangeInfo PptControl(PptControlCmd cmd)
        {
            switch (cmd)
            {
                case PptControlCmd.Play:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.play);
                    break;
                case PptControlCmd.Stop:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.stop);
                    // Only Stop changes the stored state; Play and page moves wait for the next
                    // plugin report to update it.
                    _pptStatus.IsPlay = false;
                    break;
                case PptControlCmd.Pre:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.up);
                    break;
                case PptControlCmd.Next:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.down);
                    break;
            }
            // Commands not matched above send nothing and only return the current status.
            return _pptStatus;
        }
    }
}
