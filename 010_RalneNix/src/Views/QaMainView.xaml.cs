/*
 * Main window that hosts the question web page in an H5Control. Init must be called after
 * construction to hand the control and page URL to the bound object and to listen for its
 * PageChange notifications. A "Reload" message on the default Messenger, registered once the
 * window has loaded, reloads the page. PageChange switches the window between full size and a
 * small bottom-right size while a question runs.
 */
using GalaSoft.MvvmLight.Messaging;
using Common.CommonLibrary;
using Common.CommonLibrary.Extensions;
using System.Threading.Tasks;
using System.Windows;
using RalneNix.BoundObjects;
using RalneNix.ViewModels;

namespace RalneNix.Views
{
    /// <summary>
    /// QaMainView.xaml 的交互逻辑
    /// </summary>
    public partial class QaMainView
    {
        private readonly QaMainBoundObject _boundObject;
        public QaMainView(QaMainBoundObject qaMainBoundObject)
        {
            _boundObject = qaMainBoundObject;
            InitializeComponent();

            // Keeps the 1260 by 780 design size within the primary screen with a 20-pixel margin;
            // the height is cut to the work area height, not the screen height.
            if (Width > SystemParameters.PrimaryScreenWidth)
            {
                Width = SystemParameters.PrimaryScreenWidth - 20;
            }
            if (Height > SystemParameters.PrimaryScreenHeight)
            {
                Height = SystemParameters.WorkArea.Height - 20;
            }
            this.MaxCoverTaskbarNot();
            RalneNixHelper.SetFunctionEntity(this);
        }

        public void Init()
        {
            string url = CommonHelper.H5Url+"/class-qa/index.html#/index";
            _boundObject.Init(H5Control, url);

            _boundObject.PageChange += PageChange;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           Messenger.Default.Register<bool>(this, "Reload", (M) =>
            {
                string url = CommonHelper.H5Url + "/class-qa/index.html#/index";
                LoadUrl(url);
            });
        }

        /// <summary>
        /// Loads the URL twice, 100 ms apart; any exception from either load is swallowed.
        /// </summary>
        private async void LoadUrl(string url)
        {
            try
            {
                H5Control.Browser.Load(url);
                await Task.Delay(100);
                H5Control.Browser.Load(url);
            }
            catch
            { }

        }

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="info"></param>
        public void ReceiveQaEventInfo(QaEventInfo info)
        {
            if (info.Key == "GetWindow")
            {
                info.GetWindow(this);
            }
        }

        private void PageChange(int flag)
        {
            // Marshals onto the window's thread before touching controls. Flag 0 restores the
            // normal layout and shows the class-selection strip, flag 1 hides it and shrinks the
            // window, and other values are ignored.
            this.Dispatcher.Invoke(() =>
            {
                switch (flag)
                {
                    //默认页面
                    case 0:
                        txtSelectClassStr.Visibility = Visibility.Visible;
                        SetWindowNomal();
                        break;
                    //进行中页面
                    case 1:
                        txtSelectClassStr.Visibility = Visibility.Hidden;
                        SetWindowMini();
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Set only by SetWindowMini, so SetWindowNomal restores size and position only after a
        /// shrink actually happened.
        /// </summary>
        bool isMiniStyle = false;
        /// <summary>
        /// 设置窗口大小
        /// </summary>
        private void SetWindowNomal()
        {
            if (isMiniStyle)
            {
                isMiniStyle = false;
                Width = 1260;
                Height = 780;
                Left = (SystemParameters.PrimaryScreenWidth - Width)/2;
                Top = (SystemParameters.WorkArea.Height - Height)/2;
            }
        }
        /// <summary>
        /// 设置窗口大小
        /// </summary>
        private void SetWindowMini()
        {
            // Shrinking happens only when RalneNixHelper.IsWhiteBordOpen is true, and the window
            // is then docked bottom-right: on a 1920-wide screen with Width 603, Left = 1920
            // - 603 = 1317.
            if (RalneNixHelper.IsWhiteBordOpen)
            {
                isMiniStyle = true;

                Width = 603;
                Height = 629;
                Left = SystemParameters.PrimaryScreenWidth - Width - 0;
                Top = SystemParameters.WorkArea.Height - Height - 0;
            }
        }
    }
}
