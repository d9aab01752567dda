/*
 * The plug-in entry the whiteboard loads by MEF: Start builds the IM transfer and the four
 * functions (connect, exit, PPT control, file upload) on it and starts receiving; each change of
 * the connected phones goes out as PhoneLinkChanged. The connection status window, while it is
 * shown, is the one file uploads are checked against.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Common.IM.Enums;
using Common.Log;
using Common.Model.PluginsModel.MobileControl;
using MobileControl.Common;
using MobileControl.Function;
using MobileControl.Function.FileUpload;
using MobileControl.View;

namespace MobileControl
{
    [Export(typeof(IMobileControlService))]
    public class MobileControlService : IMobileControlService
    {
        private IMMessageTransfer _transfer;
        private ConnectFunction _connect;
        private PptControlFunction _pptControl;
        private ExitPcFunction _exitPc;
        private FileUploadFunction _fileUpload;
        // The shown status window, kept as object, so this class loads where WPF doesn't.
        private object _statusView;
        private MobileControlStatusFrom _from;

        public event Action<string[]> PhoneLinkChanged;

        public void Start(Lazy<IUploadTarget>[] uploadTargets, Func<PptControlCmd, PptStatusChangeInfo> pptControl, Action exitPc)
        {
            Stop();
            _transfer = new IMMessageTransfer();
            _connect = new ConnectFunction(_transfer);
            _connect.AddPlatform += ConnectOnPlatformChanged;
            _connect.RemovePlatform += ConnectOnPlatformChanged;
            _pptControl = new PptControlFunction(_transfer) { PptControl = pptControl };
            _exitPc = new ExitPcFunction(_transfer);
            _exitPc.ExitPc += exitPc;
            try
            {
                StartFileUpload(uploadTargets);
            }
            catch (TypeLoadException ex)
            {
                // The upload's status check holds a WPF window; where WPF is missing (Mono) uploads stay off.
                ComLogHelper.Error("手机上传文件不可用", ex);
            }
            _transfer.StartCheck();
        }

        private void StartFileUpload(Lazy<IUploadTarget>[] uploadTargets)
        {
            _fileUpload = new FileUploadFunction(_transfer) { GetStatusView = GetStatusView };
            _fileUpload.SetUploadTargets(uploadTargets);
        }

        public void Stop()
        {
            _transfer?.StopCheck();
            _connect?.StopConnect();
            _connect?.Dispose();
            _pptControl?.Dispose();
            _exitPc?.Dispose();
            _fileUpload?.Dispose();
            _transfer = null;
        }

        private void ConnectOnPlatformChanged(PlatformType platformType)
        {
            PhoneLinkChanged?.Invoke(GetPhones());
        }

        private string[] GetPhones()
        {
            return _connect?.GetPlatformTypes().Select(m => m.ToString()).ToArray() ?? new string[0];
        }

        public void ShowMobileControlConnectStatus(object statusView, MobileControlStatusFrom from)
        {
            _from = from;
            ((Window)_statusView)?.Close();
            var window = new ConnectStatusView(this, GetPhones()) { Owner = statusView as Window };
            window.Closed += (sender, args) =>
            {
                if (_statusView == sender)
                {
                    _statusView = null;
                }
            };
            _statusView = window;
            window.Show();
            _connect?.StartConnect(true, Environment.MachineName);
        }

        private (Window statusView, MobileControlStatusFrom from) GetStatusView()
        {
            return ((Window)_statusView, _from);
        }

        public void ReportPptStatus(PptStatusChangeInfo info)
        {
            _pptControl?.ReportStatus(info);
        }
    }
}
