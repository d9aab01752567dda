/*
 * Runs the extended-screen window handling that starts and stops on incoming messages. While it is
 * active, a thread-pool loop checks the foreground window every 100 ms. When a window other than
 * the tracked one lies in the main screen area and no mouse drag is under way, the loop ends the
 * handling and raises MoveMouseToMainScreen. Drag state comes from the MouseKeyHook drag events.
 * MoveEvent(true/false) tells listeners to register or unregister, and flags shared with the loop
 * thread are volatile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using DoubleScreenHookCore;
using DoubleScreenTransferModel;

namespace DoubleScreenHookCore.Hooks {
    public class MoveHook : AbstractHook {
        private readonly Gma.System.MouseKeyHook.IMouseEvents _mouseEvents;
        /// <summary>
        /// Written by the hook's drag callbacks and read by the polling thread. While it is true
        /// the poll skips every check.
        /// </summary>
        private volatile bool _isDraging;
        public volatile bool IsPaint;
        public bool IsStopTouchInject;
        /// <summary>
        /// Handles are only ever added here, never removed or de-duplicated, so a repeated message
        /// adds the same handle again.
        /// </summary>
        public List<long> NotSupportMoveWindows {
            get;
        } = new List<long>();
        public List<long> NotSupportMoveWindowsV2 {
            get;
        } = new List<long>();
        public bool IsAllowThreeFinger {
            get;
            private set;
        } = true;
        public MoveHook(Gma.System.MouseKeyHook.IMouseEvents mouseEvents, IMessageTransfer transfer) : base(transfer) {
            _mouseEvents = mouseEvents;
            _mouseEvents.MouseDragStarted += MouseEventsOnMouseDragStarted;
            _mouseEvents.MouseDragFinished += MouseEventsOnMouseDragFinished;
        }

        private void MouseEventsOnMouseDragFinished(object sender, MouseEventArgs e) {
            _isDraging = false;
        }

        private void MouseEventsOnMouseDragStarted(object sender, MouseEventArgs e) {
            _isDraging = true;
        }
        public event Action<bool> MoveEvent;
        public event Action MoveMouseToMainScreen;
        /// <summary>
        /// Holds the last StartChangePoint message, whose WindowHwnd and MainScreenArea the poll
        /// reads. Stopping never clears it, so a later ResumeChangePoint
        /// can restart the handling with the same info.
        /// </summary>
        public MessageInfo ChangePointMessageInfo { get; private set; }
        public override void NoticeMessage(MessageInfo info)
        {
            switch (info.Type) {
                case MessageType.StartChangePoint:
                    StartupChangePoint(info);
                    break;
                case MessageType.StopChangePoint:
                    StopChangePoint(info);
                    break;
                case MessageType.PptChangeControlVisible:
                    // A control-area notice that arrives before any start message is dropped.
                    if (ChangePointMessageInfo == null)
                        break;
                    ChangePointMessageInfo.PptControlArea = info.PptControlArea;
                    break;
                case MessageType.ResumeChangePoint:
                    // A restart is only possible after at least one start message has stored
                    // ChangePointMessageInfo.
                    if (ChangePointMessageInfo == null)
                        break;
                    StartupChangePointOnly();
                    break;
                case MessageType.TouchDown:
                    IsPaint = true;
                    break;
                case MessageType.TouchUp:
                    IsPaint = false;
                    break;
                case MessageType.IsNotSupportForwardMoveEvent:
                    NotSupportMoveWindows.Add(info.NotSupportMoveHWnd);
                    break;
                case MessageType.IsNotSupportForwardMoveEventV2:
                    NotSupportMoveWindowsV2.Add(info.NotSupportMoveHWnd);
                    break;
                case MessageType.AllowThreeFinger:
                    IsAllowThreeFinger = info.AllowThreeFinger;
                    break;
            }
        }

        private void StartupChangePoint(MessageInfo info) {
            ChangePointMessageInfo = info;
            StartupChangePointOnly();
        }

        /// <summary>
        /// Registering first means listeners get MoveEvent(true) before the first poll can call
        /// StopChangePoint.
        /// </summary>
        private void StartupChangePointOnly() {
            RegisterMoveEventBase();
            StartCheckChangePoint();
        }

        /// <summary>
        /// Also called from the polling thread with null. Clearing both flags makes the loop exit
        /// on its next pass and lets the next start raise MoveEvent(true) again.
        /// </summary>
        private void StopChangePoint(MessageInfo info) {
            UnRegisterMoveEventBase();
            StopCheckChangePoint();
        }

        public bool IsChangePoint => _isChangePoint;

        private volatile bool _isRegisterMoveEvent;
        private volatile bool _isChangePoint;

        /// <summary>
        /// _isChangePoint is set on every start, but MoveEvent(true) fires only once until an
        /// unregister resets _isRegisterMoveEvent.
        /// </summary>
        private void RegisterMoveEventBase()
        {
            _isChangePoint = true;
            if (_isRegisterMoveEvent) {
                return;
            }
            _isRegisterMoveEvent = true;
            RegisterMoveEvent();
        }
        
        /// <summary>
        /// Runs without a guard, so MoveEvent(false) is raised even when nothing was registered.
        /// </summary>
        private void UnRegisterMoveEventBase()
        {
            _isChangePoint = false;
            _isRegisterMoveEvent = false;
            UnRegisterMoveEvent();
        }

        protected void RegisterMoveEvent() {
            MoveEvent?.Invoke(true);
        }

        protected void UnRegisterMoveEvent() {
            MoveEvent?.Invoke(false);
        }
        public bool IsMovingExScreenWindowToMainScreen { get; set; }

        private bool _isCheckPoint;
        /// <summary>
        /// Counts the starts; a loop whose start is no longer the latest returns, so a stop and a new
        /// start within its sleep leave one loop running.
        /// </summary>
        private volatile int _checkPointStart;
        /// <summary>
        /// The flag keeps repeated starts from launching a second polling task while one is already
        /// running.
        /// </summary>
        private void StartCheckChangePoint() {
            if (_isCheckPoint) {
                return;
            }
            _isCheckPoint = true;
            var start = ++_checkPointStart;
            Task.Run(() => CheckChangePoint(start));
        }

        private void StopCheckChangePoint() {
            _isCheckPoint = false;
        }

        private void CheckChangePoint(int start) {
            // Reused across iterations as the out buffer for GetWindowRect.
            Rect r = default;
            try {
                while (true) {
                    // The sleep comes before the flag check, so a stop takes effect up to 100 ms
                    // later.
                    Thread.Sleep(100);
                    if (_isCheckPoint == false || start != _checkPointStart) {
                        return;
                    }
                    if (_isDraging == true) {
                        continue;
                    }
                    if (IsMovingExScreenWindowToMainScreen) {
                        continue;
                    }
                    // Read once into a local so that the handle and area used below come from the
                    // same message.
                    var messageInfo = ChangePointMessageInfo;
                    if (messageInfo == null) {
                        continue;
                    }
                    IntPtr topIntPtr = NativeMethods.GetForegroundWindow();
                    if (topIntPtr == IntPtr.Zero) {
                       continue;
                    }
                    var hWnd = topIntPtr.ToInt64();
                    // The tracked window itself being in front never ends the handling.
                    if (hWnd == messageInfo.WindowHwnd) {
                        continue;
                    }
                    if (NativeMethods.GetWindowRect(topIntPtr, ref r) == false) {
                        continue;
                    }
                    // The second wait, with the drag re-check after it, keeps a window the user is
                    // still dragging into the main area from ending the handling too early.
                    if (ChangePointHelper.RectInArea(r, messageInfo.MainScreenArea)) {
                        Thread.Sleep(1000);
                        // A loop whose start was replaced during this wait returns at the top
                        // instead of ending the new handling.
                        if (_isDraging || start != _checkPointStart) {
                            continue;
                        }
                        // This clears _isCheckPoint, so the loop returns on its next pass after
                        // raising the event below.
                        StopChangePoint(null);
                        MoveMouseToMainScreen?.Invoke();
                    }
                }
            } catch (Exception) {
                // Any exception restarts the loop by a recursive call after a short pause, with a
                // fresh rectangle.
                Thread.Sleep(100);
                CheckChangePoint(start);
            }           
        }
    }
}
