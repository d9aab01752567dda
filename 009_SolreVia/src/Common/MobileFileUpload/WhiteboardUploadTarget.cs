/*
 * Routes files received from the phone into the design panel of Constant.DragWindow. Like the
 * course test target, it uses AddFileProgressHelper to show and hide a loading indicator, here on
 * the panel itself. Whether the panel is visible decides both validity and whether a finished file
 * is added. Images and videos both go to DealUserSources. While an upload is running, the panel
 * becoming hidden raises ReceiveClosed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using SolreVia.UserControls;
using Common.CommonLibrary.Extensions;
using Common.Model.PluginsModel.MobileControl;
using SolreVia.Views;

namespace SolreVia.Common.MobileFileUpload
{
    public class WhiteboardUploadTarget : IUploadTarget
    {
        public event Action<IUploadTarget> ReceiveClosed;

        /// <summary>
        /// Re-read on every call; null when there is no DragWindow or it has no panel.
        /// </summary>
        private readonly Func<DesigenPanelControl> _getDesignPanel = () => Constant.DragWindow?.DesignPanel;
        private readonly Lazy<AddFileProgressHelper> _progressHelper;

        public WhiteboardUploadTarget()
        {
            _progressHelper = new Lazy<AddFileProgressHelper>(CreateHelper);
        }

        private AddFileProgressHelper CreateHelper()
        {
            var helper = new AddFileProgressHelper();
            helper.AddStart += HelperOnAddStart;
            helper.AddEnd += HelperOnAddEnd;
            return helper;
        }

        /// <summary>
        /// Acts on whatever panel exists when the event fires, which may differ from the one at
        /// start.
        /// </summary>
        private void HelperOnAddEnd()
        {
            _getDesignPanel()?.HideDownloadLoading();
        }

        private void HelperOnAddStart()
        {
            _getDesignPanel()?.ShowDownloadLoading();
        }

        public object GetTargetKey()
        {
            return _getDesignPanel();
        }

        /// <summary>
        /// The target is invalid when the panel is missing or hidden. The caller's isActive counts
        /// only when the status comes from Whiteboard; otherwise the host window's IsActive is
        /// read. A valid panel is always reported ready, with no hint.
        /// </summary>
        public async ValueTask<(bool isActive, bool appIsReady, string hintMessage, bool isReceiveError)> GetIsValid(bool isActive, MobileControlStatusFrom from)
        {
            if (!GetCurIsValid(out Window window))
            {
                return (false, false, null, false);
            }

            isActive = isActive && from == MobileControlStatusFrom.Whiteboard;
            if (!isActive)
            {
                isActive = window.Dispatcher.Invoke(() => window.IsActive);
            }



            return (isActive, true, null, true);
        }

        /// <summary>
        /// The window is found before the visibility check, but GetIsValid discards it when the
        /// panel is hidden. Each value comes from its own dispatcher call.
        /// </summary>
        private bool GetCurIsValid(out Window window)
        {
            window = null;
            DesigenPanelControl control = _getDesignPanel();
            if (control is null)
            {
                return false;
            }
            window = control.Dispatcher.Invoke(() => Window.GetWindow(control));

            return control.Dispatcher.Invoke(() => control.IsVisible);
        }

        /// <summary>
        /// Every type is accepted, null included.
        /// </summary>
        public bool GetCanUpload(FileUploadType? uploadType, out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        private void AddImage(string path)
        {
            // Image and video differ only in the second argument passed to DealUserSources.
            AddFile(control => control.DealUserSources(path, 1));
        }

        private void AddVideo(string path)
        {
            AddFile(control => control.DealUserSources(path, 2));
        }

        public void AddFileStart(string filePath, FileUploadType fileType)
        {
            _progressHelper.Value.Start();
        }

        public void AddFileProgress(string filePath, int progress)
        {
        }

        /// <summary>
        /// End always runs, to balance Start. Only successful Image and Video files are added; any
        /// other type is ignored.
        /// </summary>
        public void AddFileCompleted(string filePath, bool isSuccess, FileUploadType fileType)
        {
            _progressHelper.Value.End();

            if (isSuccess)
            {
                switch (fileType)
                {
                    case FileUploadType.Image:
                        this.AddImage(filePath);
                        break;
                    case FileUploadType.Video:
                        this.AddVideo(filePath);
                        break;
                }
            }

        }


        /// <summary>
        /// Visibility is checked again on the UI thread, so a file that finishes after the panel is
        /// hidden is dropped.
        /// </summary>
        private void AddFile(Action<DesigenPanelControl> action)
        {
            var control = _getDesignPanel();
            control?.Dispatcher.Invoke(() =>
            {
                if (!control.IsVisible)
                {
                    return;
                }

                action(control);
            });
        }

        public void EndUpload()
        {
            var control = _getDesignPanel();
            if (control is null)
            {
                return;
            }

            control.IsVisibleChanged -= ControlOnIsVisibleChanged;
        }

        public void StartUpload()
        {
            var control = _getDesignPanel();
            if (control is null)
            {
                return;
            }

            // Removing before adding keeps one handler across repeated StartUpload calls.
            control.IsVisibleChanged -= ControlOnIsVisibleChanged;
            control.IsVisibleChanged += ControlOnIsVisibleChanged;
        }

        /// <summary>
        /// Only a change to hidden raises ReceiveClosed; becoming visible again is ignored.
        /// </summary>
        private void ControlOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((DesigenPanelControl)sender)?.IsVisible == false)
            {
                ReceiveClosed?.Invoke(this);
            }
        }
    }
}
