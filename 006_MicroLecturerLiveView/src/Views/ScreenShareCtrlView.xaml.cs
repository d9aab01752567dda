/*
 * Keeps the screen-sharing control window pinned to the top edge of the work area and switches it
 * between a Normal and a Simple layout, driven by status events from its LiveClassDealVModel and
 * by where the mouse cursor is. The model's LiveDealStatus is subscribed whenever the DataContext
 * is set and unsubscribed on close. win_SourceInitialized installs a window-message hook and
 * triggers an initial ResetCtrlSimple. LiveDealStatusChange handles every event: some only update
 * buttons or close the window, while layout events wait a delay, pick the mode from the cursor
 * position and move the window. The hook pulls the window back to the top after each drag and
 * marks the next move to remember where the user left it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MicroLecturerLive.ViewModel;
using MicroLecturerLive.Models.Enums;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Diagnostics;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// ScreenShareCtrlView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenShareCtrlView : Window
    {
        /// <summary>
        /// Win32 messages sent when a move or resize loop starts and ends; DragMove on the bar
        /// triggers them, and WndProc reacts to both.
        /// </summary>
        private const int WmEnterSizeMove = 0x0231;
        private const int WmExitSizeMove = 0x0232;

        public ScreenShareCtrlView()
        {
            InitializeComponent();
            this.DataContextChanged += ScreenShareCtrl_DataContextChanged;
            // Pressing the left button on the bar starts a system move loop, which raises the
            // size-move messages handled in WndProc.
            scrsharebar.MouseLeftButtonDown += (o, e) => { DragMove(); };
            this.Closed += ScreenShareCtrlView_Closed;

            double width = SystemParameters.WorkArea.Width;
            double height = SystemParameters.WorkArea.Height;

            double ws = SystemParameters.PrimaryScreenWidth;
            double hs = SystemParameters.PrimaryScreenHeight;
            // Initial placement is centered horizontally in the work area and flush with its top.
            // The declared Width is used because ActualWidth is not measured yet. Example: a work
            // area from 0 that is 1920 wide, with Width 600, gives Left 660.
            Left = SystemParameters.WorkArea.Left + (width - this.Width) / 2.0;
            Top = SystemParameters.WorkArea.Top;

            SourceInitialized += new EventHandler(win_SourceInitialized);
        }

        /// <summary>
        /// Detaches the status handler so the model stops calling into this closed window.
        /// </summary>
        private void ScreenShareCtrlView_Closed(object sender, EventArgs e)
        {
            LiveClassDealVModel dc = this.DataContext as LiveClassDealVModel;
            if (dc != null)
            {
                dc.LiveDealStatus -= LiveDealStatusChange;
            }
        }

        /// <summary>
        /// Subscribes to status events from the new context; a DataContext of any other type is
        /// ignored.
        /// </summary>
        private void ScreenShareCtrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LiveClassDealVModel dc = this.DataContext as LiveClassDealVModel;
            if (dc != null)
            {
                dc.LiveDealStatus += LiveDealStatusChange;
            }
        }

        /// <summary>
        /// The hook needs the native window, so it is installed only once the window source exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource source = HwndSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }

            // Forces an initial layout pass through the ResetCtrlSimple path. That path centers
            // the window, then picks the mode from the cursor after its delay.
            LiveClassDealVModel dc = this.DataContext as LiveClassDealVModel;
            if (dc != null)
            {
                LiveDealStatusChange(dc, LiveDealType.ResetCtrlSimple);
            }
        }

        /// <summary>
        /// Handles all model status events. It is async void and runs on the UI thread, so newer
        /// events can arrive while an older call waits in Task.Delay. isChangePos lets a newer
        /// layout event cancel an older one that is still waiting.
        /// </summary>
        private async void LiveDealStatusChange(LiveClassDealVModel obj, Models.Enums.LiveDealType type)
        {
            int sleepvalue = -1;
            switch (type)
            {
                case LiveDealType.StopShareScreen:
                    {
                        // Closes only when the model reports that sharing is off; the Closed
                        // handler then unsubscribes.
                        if (!obj.Scrshare)
                        {
                            this.Close();
                        }
                    }
                    return;
                case LiveDealType.StopShareMic:
                    {
                        // The icon shows the current mic state while the title offers the opposite
                        // action. With the mic on, the window shows MicShare and a "turn off
                        // microphone" title. With the mic off, it shows UnMicShare and "turn on
                        // microphone".
                        if (obj.Micshare)
                        {
                            btnmicshare.Tag = this.FindResource("SVG.Live.MicShare") as Geometry;
                            obj.Titlemicbtn = "关闭麦克风";
                        }
                        else
                        {
                            btnmicshare.Tag = this.FindResource("SVG.Live.UnMicShare") as Geometry;
                            obj.Titlemicbtn = "开启麦克风";
                        }
                    }
                    return;
                case LiveDealType.RefreshRelay:
                    {
                        if (obj.LiveViewModel != null)
                        {
                            switch (obj.LiveViewModel.Liveshowtype)
                            {
                                case LiveShowType.LiveScreenVideo:
                                {
                                    break;
                                }
                                case LiveShowType.LiveScreenScreen:
                                {
                                    break;
                                }                                    
                                case LiveShowType.LiveScreenPPT:
                                {
                                    break;
                                }                                    
                                case LiveShowType.LiveScreenImage:
                                {
                                    break;
                                }
                            }
                        }                  
                    }
                    return;
                case LiveDealType.EndShareScreen:
                case LiveDealType.EndAllChatRoomMessage:
                case LiveDealType.OpenAllChatRoomMessage:
                case LiveDealType.ResetCtrlSimple:
                    // Cleared at the start of every layout event. Any event that gets past its
                    // delay sets it true again, which tells older events still waiting that they
                    // were overtaken.
                    isChangePos = false;
                    int layoutTicket = ++changePosTicket;

                    // Mode to apply after the delay. OpenAllChatRoomMessage and EndShareScreen
                    // reapply the mode read here, even if it changed during the wait.
                    LiveScrCtrlType typenew = obj.Livescrctrltype;
                    switch (type)
                    {
                        case LiveDealType.OpenAllChatRoomMessage:
                        sleepvalue = 50;
                        break;
                        case LiveDealType.EndAllChatRoomMessage:
                        {
                            typenew = LiveScrCtrlType.Simple;
                            sleepvalue = 1500;
                        }
                        break;
                        // Reset switches to Normal and recenters at once, before the delay. It
                        // then applies Normal again after 2000 ms unless it has been overtaken.
                        case LiveDealType.ResetCtrlSimple:
                        {
                            sleepvalue = 2000;
                        }
                       
                        typenew = LiveScrCtrlType.Normal;
                        obj.Livescrctrltype = typenew;

                        Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - this.ActualWidth) / 2.0;
                        break;
                        case LiveDealType.EndShareScreen:
                        {
                            sleepvalue = 100;
                        }                        
                        break;
                    }

                    // Every case in this branch sets a delay, so this block always runs here.
                    // Example: a ResetCtrlSimple waiting 2000 ms is followed 500 ms later by
                    // EndShareScreen. The later event finishes its 100 ms first and sets
                    // isChangePos, so at 2000 ms the reset returns without applying its mode.
                    if (sleepvalue != -1)
                    {
                        await Task.Delay(sleepvalue);
                        if (isChangePos || layoutTicket != changePosTicket)
                        {
                            return;
                        }
                        else
                        {
                            obj.Livescrctrltype = typenew;
                        }
                    }
                    isChangePos = true;

                    bool isrefresh = false, isExpandbtn = false;
                    // An expanded window with the cursor outside collapses to Simple, and a
                    // collapsed window with the cursor inside expands to Normal. isExpandbtn marks
                    // the collapse and selects the expand position slots below.
                    switch (obj.Livescrctrltype)
                    {
                        case LiveScrCtrlType.Normal:
                            {
                                POINT pt = new POINT();
                                GetCursorPos(out pt);

                                // Strict comparisons, so a cursor exactly on an edge counts as
                                // outside.
                                Point p = TransformCursor(pt);
                                bool isinl = Left < p.X && Left + this.Width > p.X && Top < p.Y && Top + this.Height > p.Y;

                                if (!isinl)
                                {
                                    obj.Livescrctrltype = LiveScrCtrlType.Simple;

                                    isrefresh = true;
                                    isExpandbtn = true;
                                }
                            }
                            break;
                        case LiveScrCtrlType.Simple:
                            {
                                POINT pt = new POINT();
                                GetCursorPos(out pt);

                                Point p = TransformCursor(pt);
                                bool isinl = Left < p.X && Left + this.Width > p.X && Top < p.Y && Top + this.Height > p.Y;
                                if (isinl)
                                {
                                    obj.Livescrctrltype = LiveScrCtrlType.Normal;
                                    isrefresh = true;
                                }
                            }
                            break;
                    }

                    // These three events always reposition the window, even when the mode did not
                    // change.
                    if (type == LiveDealType.OpenAllChatRoomMessage ||
                        type == LiveDealType.EndAllChatRoomMessage ||
                        type == LiveDealType.ResetCtrlSimple)
                    {
                        isrefresh = true;
                    }

                    if (isrefresh)
                    {                        
                        // Default target is centered horizontally at the top of the work area,
                        // using the measured ActualWidth.
                        double width = SystemParameters.WorkArea.Width;
                        double l = SystemParameters.WorkArea.Left + (width - this.ActualWidth) / 2.0;
                        double t = SystemParameters.WorkArea.Top;

                        double m_wVScreen = SystemParameters.VirtualScreenLeft;
                        double m_wVScreenWidth = SystemParameters.VirtualScreenWidth;

                        // After a drag, the position the user chose becomes the remembered spot
                        // for both modes.
                        if (islbtnclick)
                        {
                            expandleft = Left;
                            expandtop = Top;
                            colapleft = Left;
                            colaptop = Top;

                            islbtnclick = false;
                        }
                        else
                        {

                            // Otherwise, the slot for this direction is filled with the centered
                            // left and the current Top the first time it is needed; -1 marks an
                            // unset slot.
                            if (expandleft == -1 && isExpandbtn)
                            {
                                expandleft = l;
                                expandtop = Top;
                            }

                            if (colapleft == -1 && !isExpandbtn)
                            {
                                colapleft = l;
                                colaptop = Top;
                            }
                        }                       

                        // OpenAllChatRoomMessage keeps the centered default instead of a
                        // remembered position.
                        if (type != LiveDealType.OpenAllChatRoomMessage)
                        {
                            if (isExpandbtn)
                            {
                                if (expandleft != -1)
                                {
                                    l = expandleft;
                                }

                                if (expandtop != -1)
                                {
                                    t = expandtop;
                                }
                            }
                            else
                            {
                                if (colapleft != -1)
                                {
                                    l = colapleft;
                                }

                                if (colaptop != -1)
                                {
                                    t = colaptop;
                                }
                            }
                        }

                        // Once both slots are set, the current Left replaces any remembered or
                        // centered value, so the window keeps its horizontal position.
                        if (expandleft != -1 && colapleft != -1)
                        {
                            l = Left;
                        }

                        // Keeps the window inside the horizontal span of the virtual screen.
                        // Example: with VirtualScreenLeft 0, VirtualScreenWidth 3840, ActualWidth
                        // 400 and l at 3600, the right edge is 4000 > 3840, so l becomes 3440.
                        if (l + this.ActualWidth > m_wVScreen + m_wVScreenWidth)
                        {
                            l = (m_wVScreen + m_wVScreenWidth) - this.ActualWidth;
                        }
                        else if (l < m_wVScreen)
                        {
                            l = m_wVScreen;
                        }

                        // Reset always ends centered horizontally, whatever the remembered slots
                        // hold.
                        if (type == LiveDealType.ResetCtrlSimple)
                        {
                            l = SystemParameters.WorkArea.Left + (width - this.ActualWidth) / 2.0;
                        }

                        Left = l;
                        Top = t;

                        Trace.WriteLine($"Left:{Left} Top:{Top} Width:{this.Width} Height:{this.Height} Desk({SystemParameters.WorkArea.Left} + {SystemParameters.WorkArea.Width}, {SystemParameters.WorkArea.Top} + {SystemParameters.WorkArea.Height})");
                    }                    
                    break;
                case LiveDealType.ControlDeviceList:
                    bool isaudio = false;
                    // The mic button is enabled if any audio entry's Value differs from the "无麦克风"
                    // (no microphone) entry; with an empty list it stays disabled.
                    foreach (var item in obj.LiveViewModel.Audios)
                    {
                        if (item.Value != "无麦克风")
                        {
                            isaudio = true;
                        }
                    }
                    btnmicshare.IsEnabled = isaudio;
                    break;
            }
        }

        /// <summary>
        /// Remembered positions for the two layouts, each -1 until set. The expand pair is used
        /// when isExpandbtn is true, the colap pair otherwise.
        /// </summary>
        double colapleft { get; set; } = -1;
        double colaptop { get; set; } = -1;
        double expandleft { get; set; } = -1;
        double expandtop { get; set; } = -1;

        /// <summary>
        /// Set by WndProc when a drag starts or ends; the next layout event that repositions the
        /// window consumes it.
        /// </summary>
        bool islbtnclick { get; set; }

        /// <summary>
        /// Fills pt with the cursor position in screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT pt);

        [DllImport("User32", EntryPoint = "SetCursorPos")]
        public static extern void SetCursorPos(int x, int y);
        /// <summary>
        /// Two sequential ints, matching the Win32 POINT layout that GetCursorPos fills.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Shared by overlapping LiveDealStatusChange calls so that layout events overtaken during
        /// their delay are dropped.
        /// </summary>
        bool isChangePos { get; set; }

        /// <summary>
        /// Incremented by each layout event; only the newest one may apply its mode after its delay.
        /// </summary>
        int changePosTicket { get; set; }

        /// <summary>
        /// Converts a cursor position from device pixels to device-independent units.
        /// </summary>
        private Point TransformCursor(POINT pt)
        {
            Point p = new Point(pt.X, pt.Y);
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                p = source.CompositionTarget.TransformFromDevice.Transform(p);
            }
            return p;
        }

        /// <summary>
        /// Leaves handled false and returns zero, so the default window procedure still processes
        /// every message.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WmEnterSizeMove:
                case WmExitSizeMove:
                // At both the start and end of a drag the window is pulled back to the work-area
                // top, so only horizontal dragging lasts.
                Top = SystemParameters.WorkArea.Top;
                islbtnclick = true;

                break;
            }
            return IntPtr.Zero;
        }

    }
}
