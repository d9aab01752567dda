/*
 * Routes files received from the phone into the course test window. AddFileProgressHelper counts
 * additions that overlap: it raises AddStart when the first one begins and AddEnd when the last
 * one ends, and keeps at least about 1000 ms between the two. CourseTestUploadTarget implements
 * IUploadTarget. GetIsValid finds the current window and decides where the loading indicator goes.
 * AddFileStart and AddFileCompleted drive the helper and pass successful images to
 * SetFileFromPhone. StartUpload and EndUpload manage a Closed subscription that raises
 * ReceiveClosed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Common.Model.PluginsModel.MobileControl;

namespace SolreVia.Common.MobileFileUpload
{
    internal sealed class AddFileProgressHelper
    {
        public event Action AddStart;
        public event Action AddEnd;

        /// <summary>
        /// Number of additions in progress: Start increments it and End decrements it.
        /// </summary>
        private int _addCount;
        private int _isStart; //防止多次触发开始
        /// <summary>
        /// TickCount taken when AddStart is raised; End measures from it.
        /// </summary>
        private int _addStartTime;

        public void Start()
        {
            // Only the change from 0 to 1 starts the indicator, so three overlapping Starts raise
            // a single AddStart.
            if (Interlocked.Increment(ref _addCount) == 1)
            {
                OnStart();
            }
        }

        private void OnStart()
        {
            // The atomic change from 0 to 1 means AddStart cannot fire again while an earlier
            // AddEnd is still pending, for example during End's delay.
            if (Interlocked.CompareExchange(ref _isStart, 1, 0) != 0)
            {
                return;
            }

            _addStartTime = Environment.TickCount;
            AddStart?.Invoke();
        }


        /// <summary>
        /// async void: the caller returns at once and never waits for the delay below.
        /// </summary>
        public async void End()
        {
            if (Interlocked.Decrement(ref _addCount) != 0)
            {
                return;
            }

            var time = Environment.TickCount;
            // Example: AddStart at tick 10000 and the last End at 10300 gives 700, so AddEnd waits
            // 700 ms. An End at 11200 gives -200, so AddEnd fires at once.
            var calcTime = 1000 - (time - _addStartTime);
            if (calcTime <= 0)
            {
                OnEnd();
            }
            else
            {
                await Task.Delay(calcTime).ConfigureAwait(false);
                // If another Start arrived during the delay, the count is not zero, so the later
                // End handles AddEnd. In that case _addStartTime keeps its old value, because
                // OnStart returns early while _isStart is still 1.
                if (_addCount == 0)
                {
                    OnEnd();
                }
            }

        }

        private void OnEnd()
        {
            // The change from 1 to 0 pairs each AddEnd with exactly one AddStart.
            if (Interlocked.CompareExchange(ref _isStart, 0, 1) != 1)
            {
                return;
            }

            AddEnd?.Invoke();
        }
    }
    public class CourseTestUploadTarget : IUploadTarget
    {
        public event Action<IUploadTarget> ReceiveClosed;

        /// <summary>
        /// These read Constant on every call, so the window current at that time is used.
        /// </summary>
        private readonly Func<CourseTest> _getCourseTest = () => Constant.winCourseTest;
        private readonly Func<OCRWin> _getOcr = () => Constant.oCRWin;
        /// <summary>
        /// Created on the first AddFileStart, with its events wired to the loading handlers.
        /// </summary>
        private readonly Lazy<AddFileProgressHelper> _progressHelper;

        /// <summary>
        /// Set by GetIsValid to the course test window or the OCR window. It stays null until
        /// GetIsValid finds a window.
        /// </summary>
        private IShowDownloadLoading _loading;

        public CourseTestUploadTarget()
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

        private void HelperOnAddEnd()
        {
            _loading?.HideDownloadLoading();
        }

        private void HelperOnAddStart()
        {
            _loading?.ShowDownloadLoading();
        }

        /// <summary>
        /// With no course test window, everything is false. The caller's isActive counts only when
        /// the status comes from NewCourseTest; otherwise the window's own IsActive is read. If
        /// only the OCR window is active, the indicator moves there and the result is ready without
        /// checking GetCanUploadImage.
        /// </summary>
        public async ValueTask<(bool isActive, bool appIsReady, string hintMessage, bool isReceiveError)> GetIsValid(bool isActive, MobileControlStatusFrom from)
        {
            CourseTest window = _getCourseTest.Invoke();
            if (window is null)
            {
                return (false, false, null, false);
            }

            _loading = window;
            isActive = isActive && from == MobileControlStatusFrom.NewCourseTest;
            if (!isActive)
            {
                isActive = window.Dispatcher.Invoke(() => window.IsActive);
                if (!isActive)
                {
                    OCRWin ocrWindow = _getOcr.Invoke();
                    isActive = ocrWindow?.Dispatcher.Invoke(() => ocrWindow.IsActive) == true;
                    if (isActive)
                    {
                        _loading = ocrWindow;
                        return (true, true, null, true);
                    }
                }
            }
            // The dispatcher returns the async lambda's Task<bool>, which is awaited here.
            // Readiness ignores isActive: an inactive window that can upload yields (false, true,
            // null, true).
            return await window.Dispatcher.Invoke(async () => await window.GetCanUploadImage().ConfigureAwait(false)) ? (isActive, true, null, true) : (isActive, false, "请进入作业/测验的试题录入页面", true);
        }


        /// <summary>
        /// The key is the current CourseTest instance, or null when there is none.
        /// </summary>
        public object GetTargetKey()
        {
            return _getCourseTest();
        }

        /// <summary>
        /// Only Image passes; null and every other type get the message and false.
        /// </summary>
        public bool GetCanUpload(FileUploadType? uploadType, out string errorMessage)
        {
            if (uploadType is FileUploadType.Image)
            {
                errorMessage = null;
                return true;
            }
            errorMessage = "测验/作业中不支持上传视频";
            return false;
        }

        private void AddImage(string path)
        {
            AddFile(courseTest => courseTest.SetFileFromPhone(new List<string> { path }));
        }

        public void AddFileStart(string filePath, FileUploadType fileType)
        {
            _progressHelper.Value.Start();
        }

        public void AddFileProgress(string filePath, int progress)
        {
        }

        /// <summary>
        /// End runs whether or not the upload succeeded, so the counter stays balanced with
        /// AddFileStart. fileType is not checked here, and the path is always added as an image.
        /// </summary>
        public void AddFileCompleted(string filePath, bool isSuccess, FileUploadType fileType)
        {
            _progressHelper.Value.End();
            if (isSuccess)
            {
                AddImage(filePath);
            }
        }


        /// <summary>
        /// Does nothing when no window exists; otherwise the action runs on the window's thread.
        /// </summary>
        private void AddFile(Action<CourseTest> action)
        {
            var window = _getCourseTest();
            window?.Dispatcher.Invoke(() => action(window));
        }

        public void EndUpload()
        {
            var window = _getCourseTest();
            if (window is null)
            {
                return;
            }

            // Undoes the subscription made in StartUpload.
            window.Closed -= WindowOnClosed;
        }

        public void StartUpload()
        {
            var window = _getCourseTest();
            if (window is null)
            {
                return;
            }

            // Removing before adding keeps one subscription even when StartUpload is called more
            // than once.
            window.Closed -= WindowOnClosed;
            window.Closed += WindowOnClosed;
        }

        private void WindowOnClosed(object sender, EventArgs e)
        {
            ReceiveClosed?.Invoke(this);
        }
    }
}
