/*
 * Hidden touch window. While registered it is the desktop's target for all touch input
 * (RegisterPointerInputTarget, which needs a UIAccess program installed under Program Files): each pointer
 * frame goes to MultiTouchHelper for the gestures and is injected again, its points in the whiteboard's
 * picture of the extended screen moved there by ChangePointHelper. Nothing is injected while MultiTouchHelper
 * holds three fingers down (IsStopTouchInject).
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CommonServiceLocator;
using DoubleScreenHookCore.Hooks;

namespace DoubleScreenHookCore
{
    public class TouchForm : Form
    {
        /// <summary>
        /// Passed to InitializeTouchInjection as the most contacts injected at once; incoming
        /// PointerIDs are taken modulo this so injected ids stay below it.
        /// </summary>
        private const int MaxTouchCount = 256;
        /// <summary>
        /// Only these state flags are copied to injected contacts; any other flag of the incoming
        /// pointer is dropped.
        /// </summary>
        private const PointerFlags InjectFlags = PointerFlags.Down | PointerFlags.Update | PointerFlags.Up |
                                                 PointerFlags.InRange | PointerFlags.InContact;
        private readonly MoveHook _moveHook;
        private readonly MultiTouchHelper _multiTouchHelper;

        public TouchForm(MoveHook moveHook)
        {
            _moveHook = moveHook;
            _multiTouchHelper = ServiceLocator.Current.GetInstance<MultiTouchHelper>();
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // A 1×1 window at the origin with zero opacity: it needs a handle to receive pointer
            // messages but is never seen.
            Bounds = new System.Drawing.Rectangle(0, 0, 1, 1);
            Opacity = 0;
            // Touch injection is set up in the constructor, before any frame can be injected.
            NativeMethods.InitializeTouchInjection(MaxTouchCount, TouchFeedback.Default);
        }

        public void Register()
        {
            // BeginInvoke posts the call to the form's UI thread, so Register can be called from
            // other threads, but the handle must already exist.
            BeginInvoke(new Action(() => NativeMethods.RegisterPointerInputTarget(Handle, PointerInputType.Touch)));
        }

        public void UnRegister()
        {
            BeginInvoke(new Action(() => NativeMethods.UnregisterPointerInputTarget(Handle, PointerInputType.Touch)));
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_POINTERDOWN || m.Msg == NativeMethods.WM_POINTERUPDATE ||
                m.Msg == NativeMethods.WM_POINTERUP)
            {
                // The pointer id is the low 16 bits of wParam.
                var pointerId = (int)(m.WParam.ToInt64() & 0xFFFF);
                var count = 0;
                // The first call with a null buffer only reads how many contacts the frame has;
                // the second fills an array of that size.
                NativeMethods.GetPointerFrameTouchInfo(pointerId, ref count, null);
                var frame = new PointerTouchInfo[count];
                if (count > 0 && NativeMethods.GetPointerFrameTouchInfo(pointerId, ref count, frame))
                {
                    // Marks the frame's other pending messages as handled, so one frame is
                    // processed once, not once per contact.
                    NativeMethods.SkipPointerFrameMessages(pointerId);
                    _multiTouchHelper.Add(frame);
                    // Frames still reach the gesture helper while injection is stopped.
                    if (!_moveHook.IsStopTouchInject)
                        NativeMethods.InjectTouchInput(frame.Length, frame.Select(GetInjectTouch).ToArray());
                }
                // Returning without base.WndProc keeps these messages from default handling.
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Builds a fresh contact with only type, id, filtered flags and location; touch flags and
        /// mask are empty, so no contact area, orientation or pressure is sent.
        /// </summary>
        private PointerTouchInfo GetInjectTouch(PointerTouchInfo touch)
        {
            var point = touch.PointerInfo.PtPixelLocation;
            // The location changes only while MoveHook reports change-point mode;
            // ChangePointHelper then rewrites X and Y in place by reference.
            if (_moveHook.IsChangePoint)
                ChangePointHelper.GetIsNeedChangeTouchPoint(_moveHook.ChangePointMessageInfo, ref point.X, ref point.Y);
            return new PointerTouchInfo
            {
                PointerInfo = new PointerInfo
                {
                    PointerType = PointerInputType.Touch,
                    PointerID = touch.PointerInfo.PointerID % MaxTouchCount,
                    PointerFlags = touch.PointerInfo.PointerFlags & InjectFlags,
                    PtPixelLocation = point
                },
                TouchFlags = TouchFlags.NONE,
                TouchMask = TouchMask.None
            };
        }
    }
}
