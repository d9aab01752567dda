/*
 * Main browser window. The constructor clamps the XAML size to the primary screen, hands itself
 * and the browser to the bound object, and attaches a load handler that switches the loading and
 * error overlays. A state-change hook brings the window to the front when it leaves the minimized
 * state.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using CourseDesign.BoundObject;
using CourseDesign.Common.Window;
using CourseDesign.Handler;
using CommonLibrary.CefSharp.Handler;

namespace CourseDesign
{
    /// <summary>
    /// CouserDesignView.xaml 的交互逻辑
    /// </summary>
    public partial class CourseDesignView : Window
    {
        /// <summary>
        /// Previous WindowState; null until the first change, and then treated as Normal.
        /// </summary>
        private WindowState? state = null;
        public CourseDesignView(CourseDesignBoundObject boundObject)
        {
            InitializeComponent();
            if (Width > SystemParameters.PrimaryScreenWidth)
            {
                Width = SystemParameters.PrimaryScreenWidth - 20;
            }
            if (Height > SystemParameters.PrimaryScreenHeight)
            {
                // Height is reduced to the work area, the screen minus the taskbar, while width
                // uses the full screen width.
                Height = SystemParameters.WorkArea.Height - 20;
            }
            this.MaxCoverTaskbarNot();
            boundObject.InitBrowser(this,Browser);
            Browser.LoadHandler =new CefWpfLoadHandler(Browser, LoadingControl, LoadErrorControl);
            this.StateChanged += OnStateChanged;

        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // Tests the previous state, so the Topmost toggle fires when the window leaves
            // Minimized.
            if ((state ?? WindowState.Normal) == WindowState.Minimized)
            {
                Topmost = true;
                Topmost = false;
            }
            state = this.WindowState;
        }
    }
}
