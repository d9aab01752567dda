/*
 * Loads an image from a local file, a camera capture or a phone link and fits it into GridImaOcr.
 * The user then selects a region with the imgOcrCrop cropping control and sends it for text
 * recognition, and the returned text is appended to richTxt. Every image source ends in
 * InitPicOCR, which records currentImgPath. The resize and maximize handlers reread that file to
 * refit the display. Recognition goes through one DesigenPanelServer whose M_Action_CutPic
 * callback is reassigned per request. Each close path calls M_Action_ReturnValue and then
 * CloseWin, which clears the shared Constant state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Media.Animation;
using System;
using Autofac;
using Common.ServiceLocator;
using SolreVia.Common.MobileFileUpload;
using SolreVia.CustomControls;
using Newtonsoft.Json.Linq;
using SolreVia.Server;

namespace SolreVia
{
    public partial class OCRWin : Window, IShowDownloadLoading
    {
        /// <summary>
        /// Receives the result when the window closes: an empty string on close or cancel, the rich
        /// text contents on OK. It is called without a null check, so it must be assigned before
        /// any of those buttons is used.
        /// </summary>
        public System.Action<string> M_Action_ReturnValue;
        public OCRWin()
        {
            InitializeComponent();
            // If a phone link is already active when the window opens, the phone button starts
            // selected and the shared capture flag is set.
            if (Constant.phoneLinkStatus?.status == true)
            {
                this.ButtonGetPhonePic.IsSelect = true;
                Constant.IsGetCameraImage = true;
            }
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.M_Action_ReturnValue("");
            this.CloseWin();
        }

        private void PART_MaxButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = (this.WindowState == System.Windows.WindowState.Maximized) ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
            // Tag flips between 1 and 0 on each click, and ToString is called on it, so it needs
            // an initial value.
            this.PART_MaxButton.Tag = (this.PART_MaxButton.Tag.ToString() == "1" ? 0 : 1);

            // Refits the shown image to the grid after the window state change, using the same
            // computation as InitPicOCR.
            if (this.imgOcrCrop.Visibility == Visibility.Visible)
            {
                // The image is opened only to read its pixel size and is disposed at once.
                System.Drawing.Image dockImg = System.Drawing.Image.FromFile(currentImgPath);
                double showImgW = dockImg.Width;
                double showImgH = dockImg.Height;
                dockImg.Dispose();

                // Height is clamped first, then width, keeping the aspect ratio. For example,
                // 1600x1200 in an 800x500 grid becomes 666.7x500, and the width step is skipped.
                // Images smaller than the grid are never enlarged.
                if (showImgH > this.GridImaOcr.ActualHeight)
                {
                    showImgW = this.GridImaOcr.ActualHeight * showImgW / showImgH;
                    showImgH = this.GridImaOcr.ActualHeight;
                }

                if (showImgW > this.GridImaOcr.ActualWidth)
                {
                    showImgH = this.GridImaOcr.ActualWidth * showImgH / showImgW;
                    showImgW = this.GridImaOcr.ActualWidth;
                }

                this.imgOcrCrop.Visibility = Visibility.Visible;
                this.imgOcrCrop.Width = showImgW;
                this.imgOcrCrop.Height = showImgH;
                // Resets the selection rectangle to cover the whole displayed image.
                this.imgOcrCrop.UpdateRectangle(0, 0, showImgW, showImgH);
            }
        }

        private void PART_MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Runs on every resize and rereads the image file from disk each time while an image is
        /// shown.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (this.imgOcrCrop.Visibility == Visibility.Visible)
            {
                System.Drawing.Image dockImg = System.Drawing.Image.FromFile(currentImgPath);
                double showImgW = dockImg.Width;
                double showImgH = dockImg.Height;
                dockImg.Dispose();

                if (showImgH > this.GridImaOcr.ActualHeight)
                {
                    showImgW = this.GridImaOcr.ActualHeight * showImgW / showImgH;
                    showImgH = this.GridImaOcr.ActualHeight;
                }

                if (showImgW > this.GridImaOcr.ActualWidth)
                {
                    showImgH = this.GridImaOcr.ActualWidth * showImgH / showImgW;
                    showImgW = this.GridImaOcr.ActualWidth;
                }

                this.imgOcrCrop.Visibility = Visibility.Visible;
                this.imgOcrCrop.Width = showImgW;
                this.imgOcrCrop.Height = showImgH;
                this.imgOcrCrop.UpdateRectangle(0, 0, showImgW, showImgH);
            }
        }

        private void CloseWin()
        {
            // Resets the shared capture flag and the static window reference before closing.
            Constant.IsGetCameraImage = false;
            Constant.oCRWin = null;
            this.Close();
            System.GC.Collect();
        }

        private void BtnSaveCancel_Click(object sender, RoutedEventArgs e)
        {
            this.M_Action_ReturnValue("");
            this.CloseWin();
        }

        private void BtnSaveOk_Click(object sender, RoutedEventArgs e)
        {
            // A TextRange spanning the whole document yields its plain text, including paragraph
            // breaks.
            var txtRange = new TextRange(richTxt.Document.ContentStart, richTxt.Document.ContentEnd);
            string content = txtRange.Text;
            this.M_Action_ReturnValue(content);
            richTxt.Document.Blocks.Clear();
            this.CloseWin();
        }
        /// <summary>
        /// 从本地获取图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonGetLocalPic_Click(object sender, RoutedEventArgs e)
        {
            // Only existing files and paths are accepted, and the filter offers common raster
            // formats.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "添加图片",
                Filter = "Images (*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.tiff)|*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.tiff;",
                FilterIndex = 1,
                ValidateNames = false,
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (openFileDialog.ShowDialog(this) == true)
            {
                string filePath = openFileDialog.FileName;
                InitPicOCR(filePath);
            }
        }

        /// <summary>
        /// 通过摄像获取图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonGetCameraPic_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is turned off so the camera window shown next is not held behind this one.
            // InitPicOCR sets it back to true when the captured image arrives.
            this.Topmost = false;
            Constant.IsGetCameraImage = true;
            var microlectuer = AutofacLocator.Current.Resolve<MicroLecturerServer>();
            microlectuer.Show(9, "CoursrTestCamera");
        }

        string currentImgPath = null;
        /// <summary>
        /// 设置拍照获取到的图片
        /// </summary>
        public string CameraImagePath
        {
            // Write-only: assigning a captured image path loads it the same way as a file chosen
            // locally.
            set
            {
                this.InitPicOCR(value);
            }
        }


        /// <summary>
        /// 手机图片采集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonGetPhonePic_Click(object sender, RoutedEventArgs e)
        {
            // Marks this window as wanting captured images and shows the phone connection status
            // with OCR as the source.
            Constant.IsGetCameraImage = true;
            var mobileControlMefService = AutofacLocator.Current.Resolve<SolreVia.Services.PluginService.MobileControlMefService>(); ;
            mobileControlMefService.ShowMobileControlConnectStatus(this, global::Common.Model.PluginsModel.MobileControl.MobileControlStatusFrom.OCR);
        }


        /// <summary>
        /// 初始化pic图片
        /// </summary>
        /// <param name="filePath"></param>
        private void InitPicOCR(string filePath)
        {
            // Brings the window back to the front and hides OcrToop once an image is available.
            this.Topmost = true;
            this.OcrToop.Visibility = Visibility.Hidden;
            currentImgPath = filePath;
            System.Drawing.Image dockImg = System.Drawing.Image.FromFile(filePath);
            double showImgW = dockImg.Width;
            double showImgH = dockImg.Height;
            dockImg.Dispose();

            if (showImgH > this.GridImaOcr.ActualHeight)
            {
                showImgW = this.GridImaOcr.ActualHeight * showImgW / showImgH;
                showImgH = this.GridImaOcr.ActualHeight;
            }

            if (showImgW > this.GridImaOcr.ActualWidth)
            {
                showImgH = this.GridImaOcr.ActualWidth * showImgH / showImgW;
                showImgW = this.GridImaOcr.ActualWidth;
            }

            this.imgOcrCrop.Visibility = Visibility.Visible;
            this.imgOcrCrop.Width = showImgW;
            this.imgOcrCrop.Height = showImgH;
            // The width and height are set before SetImage so the control is sized to the fitted
            // image.
            this.imgOcrCrop.SetImage(filePath);
            // When the cropper has an adorner, OK and cancel buttons are added to it, hidden, and
            // wired to Btn1_Click and btn4_Click.
            if (this.imgOcrCrop.CroppingAdorner != null)
            {
                PanelButton btn = new PanelButton();
                btn.Click += Btn1_Click;
                btn.Name = "btnOk";
                btn.Style = this.Resources["OcrOkButtonStyle"] as Style;

                PanelButton btn4 = new PanelButton();
                btn4.Click += btn4_Click;
                btn4.Name = "btnCannel";
                btn4.Style = this.Resources["OcrCannelButtonStyle"] as Style;
                btn.Visibility = Visibility.Hidden;
                btn4.Visibility = Visibility.Hidden;
                this.imgOcrCrop.CroppingAdorner.AddControl(btn);
                this.imgOcrCrop.CroppingAdorner.AddControl(btn4);
            }
            // Starts with the selection covering the full displayed image.
            this.imgOcrCrop.UpdateRectangle(0, 0, showImgW, showImgH);

        }

        /// <summary>
        /// Handles OK on the selection. An empty selection only clears the rectangle. When online,
        /// the cropper is disabled, a wait message is shown and the region is sent for recognition.
        /// Offline, only a message is shown.
        /// </summary>
        private void Btn1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.imgOcrCrop.Visibility == Visibility.Visible)
                {
                    var b = imgOcrCrop.GetCropRect();
                    // A selection counts as empty only when both width and height are zero. A
                    // zero-width but nonzero-height selection goes on to recognition.
                    if (b.Size.Width == 0 && b.Size.Height == 0) {
                        this.imgOcrCrop.UpdateRectangle(Rect.Empty);
                        return;
                    }           
                    string text = string.Empty;
                    if (Constant.isNetLink)
                    {
                        this.tishi.Text = "正在图片文字识别中，请稍候...";
                        this.tishi.Visibility = Visibility.Visible;
                        this.imgOcrCrop.IsEnabled = false;
                        this.imgOcrCrop.CroppingAdorner._btnOk.IsEnabled = false;
                        // The rectangle sent to the server comes from GetPicRect, not from the
                        // GetCropRect value checked above.
                        var cropRect = this.imgOcrCrop.GetPicRect();
                        // The callback is replaced on each request on the shared server instance.
                        // Dispatcher.Invoke lets it run from any thread while it re-enables the
                        // cropper, hides the message and appends the recognized text. Any
                        // exception inside is swallowed.
                        designPanelServer.M_Action_CutPic = (OCRText) => {
                           
                            this.Dispatcher.Invoke(() => {
                                try
                                {
                                    this.imgOcrCrop.IsEnabled = true;
                                    this.imgOcrCrop.CroppingAdorner._btnOk.IsEnabled = true;
                                    this.tishi.Visibility = Visibility.Hidden;
                                    this.richTxt.AppendText(OCRText);
                                }
                                catch
                                { 
                                }
                            });
                        }; 
                        // The text argument is passed as an empty string.
                        designPanelServer.CutItemPictureAndOCR(imgOcrCrop.PicPath, cropRect, text);
                    }
                    else
                    {
                        this.tishi.Text = "没有检测到网络连接，无法识别";
                        this.tishi.Visibility = Visibility.Visible;
                    }
                }
            }
            catch
            {
                // On any failure, the cropper is re-enabled and the message hidden. _btnOk is
                // null-checked here because the adorner itself may be what failed.
                this.imgOcrCrop.IsEnabled = true;
                if (this.imgOcrCrop.CroppingAdorner?._btnOk != null)
                {
                    this.imgOcrCrop.CroppingAdorner._btnOk.IsEnabled = true;
                }
                this.tishi.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// One server instance for the window's lifetime, shared by all recognition requests.
        /// </summary>
        SolreVia.Server.DesigenPanelServer designPanelServer = new Server.DesigenPanelServer();
        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgOcrCrop.Visibility == Visibility.Visible)
            {
                // Cancel hides both adorner buttons and collapses the selection to zero size.
                this.imgOcrCrop.CroppingAdorner._btnOk.Visibility = Visibility.Hidden;
                this.imgOcrCrop.CroppingAdorner._btnCannel.Visibility = Visibility.Hidden;
                this.imgOcrCrop.UpdateRectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Called from outside with the current phone link state; a null state or a false status
        /// deselects the phone button.
        /// </summary>
        public void SetPhoneLinkStatus(Model.PhoneLinkStatus phoneLinkStatus)
        {
            if (phoneLinkStatus?.status == true)
            {
                this.ButtonGetPhonePic.IsSelect = true;
            }
            else
            {
                this.ButtonGetPhonePic.IsSelect = false;
            }
        }

        public void ShowDownloadLoading()
        {
            // InvokeAsync queues the change on the control's dispatcher, so this can be called
            // from any thread and returns without waiting.
            this.DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                this.DownloadLoading.Visibility = Visibility.Visible;
            });
        }

        public void HideDownloadLoading()
        {
            this.DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                // Collapsed rather than Hidden, so the indicator also gives up its layout space.
                this.DownloadLoading.Visibility = Visibility.Collapsed;
            });
        }
    }
}
