using System;
using System.IO;
using System.Windows;
using Autofac;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceLocator;
using SolreVia.Common.MobileFileUpload;
using SolreVia.Common.Plugin;
using SolreVia.Common.PptControl;
using SolreVia.Enum;
using SolreVia.Server;

namespace SolreVia.Services.PluginService
{
    /// <summary>
    /// 手机遥控插件：从程序目录的 MobileControl.dll 导入；手机上传的文件交给白板、随堂测试，
    /// PPT命令发给PPT控制器，PPT插件的翻页状态推送给手机，手机端退出时关闭程序
    /// </summary>
    public class MobileControlMefService
    {
        private readonly Lazy<IMobileControlService> _service =
            MefImporter.Import<IMobileControlService>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileControl.dll"));

        private readonly SendMsgToPPTControlServer _pptControlServer = new SendMsgToPPTControlServer();

        private PptStatusChangeInfo _pptStatus;

        public IMobileControlService Service => _service.Value;

        public void Start()
        {
            AutofacLocator.Current.Resolve<PptControlHelper>().ReceivePluginMsg += helper =>
            {
                _pptStatus = new PptStatusChangeInfo { IsOpen = true, IsPlay = true, CurPage = helper.CurrentPage, TotalPage = helper.TotalPage };
                Service.ReportPptStatus(_pptStatus);
            };
            Service.Start(new[]
            {
                new Lazy<IUploadTarget>(() => new WhiteboardUploadTarget()),
                new Lazy<IUploadTarget>(() => new CourseTestUploadTarget())
            }, PptControl, () => Constant.DragWindow?.Dispatcher.Invoke(() => Constant.DragWindow.CloseWindow()));
        }

        public void ShowMobileControlConnectStatus(Window statusView, MobileControlStatusFrom from)
        {
            Service.ShowMobileControlConnectStatus(statusView, from);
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
                    _pptStatus.IsPlay = false;
                    break;
                case PptControlCmd.Pre:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.up);
                    break;
                case PptControlCmd.Next:
                    _pptControlServer.SendMsgToPPTControl(PPTControlAction.down);
                    break;
            }
            return _pptStatus;
        }
    }
}
