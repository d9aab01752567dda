/*
 * The plug-in entry the whiteboard loads by MEF: Start builds the IM transfer and the four
 * functions (connect, exit, PPT control, file upload) on it and starts receiving; the status view
 * shown last is the one file uploads are checked against.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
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
        private (Window statusView, MobileControlStatusFrom from) _statusView;

        public void Start(Lazy<IUploadTarget>[] uploadTargets, Func<PptControlCmd, PptStatusChangeInfo> pptControl, Action exitPc)
        {
            Stop();
            _transfer = new IMMessageTransfer();
            _connect = new ConnectFunction(_transfer);
            _pptControl = new PptControlFunction(_transfer) { PptControl = pptControl };
            _exitPc = new ExitPcFunction(_transfer);
            _exitPc.ExitPc += exitPc;
            _fileUpload = new FileUploadFunction(_transfer) { GetStatusView = () => _statusView };
            _fileUpload.SetUploadTargets(uploadTargets);
            _transfer.StartCheck();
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

        public void ShowMobileControlConnectStatus(Window statusView, MobileControlStatusFrom from)
        {
            _statusView = (statusView, from);
            _connect?.StartConnect(true, Environment.MachineName);
        }

        public void ReportPptStatus(PptStatusChangeInfo info)
        {
            _pptControl?.ReportStatus(info);
        }
    }
}
