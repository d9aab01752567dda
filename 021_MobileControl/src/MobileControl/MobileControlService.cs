/*
 * The plug-in entry the whiteboard loads by MEF: Start builds the IM transfer and the four
 * functions (connect, exit, PPT control, file upload) on it and starts receiving; the status view
 * shown last is the one file uploads are checked against.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Common.Log;
using Common.Model.PluginsModel.MobileControl;
using MobileControl.Common;
using MobileControl.Function;
using MobileControl.Function.FileUpload;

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
        // Kept as object, so this class loads where WPF doesn't (only the upload's status check reads the window).
        private object _statusView;
        private MobileControlStatusFrom _from;

        public void Start(Lazy<IUploadTarget>[] uploadTargets, Func<PptControlCmd, PptStatusChangeInfo> pptControl, Action exitPc)
        {
            Stop();
            _transfer = new IMMessageTransfer();
            _connect = new ConnectFunction(_transfer);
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

        public void ShowMobileControlConnectStatus(object statusView, MobileControlStatusFrom from)
        {
            _statusView = statusView;
            _from = from;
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
