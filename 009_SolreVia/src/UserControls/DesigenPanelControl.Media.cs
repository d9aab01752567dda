/*
 * Places a picture or video file on the ink canvas, centred on the full screen. A
 * MediaInsertContext is filled with a source kind, a file path and the owning panel, and then
 * InsertMedia is called. Kind 1 loads a bitmap and shrinks its size to the image limits; any other
 * kind gets a video thumbnail size bounded by 480 and 720. In both cases the centred screen point
 * goes through the panel's getItemPosition before the canvas creates the item. Load failures are
 * logged and not rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SolreVia.Common.MobileFileUpload;
using SolreVia.Enum;
using SolreVia.Extensions;
using Button = System.Windows.Controls.Button;
using RalneNix;

namespace SolreVia.UserControls
{
    /// <summary>
    ///     DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        /// <summary>
        /// Passes false and true to ShowUploadAndLocalSaveDialog, which decides what those two
        /// flags select.
        /// </summary>
        private void OpenUploadAndLocalSaveDialog()
        {
            ShowUploadAndLocalSaveDialog(false, true);
        }

        /// <summary>
        /// Holds the three inputs InsertMedia reads. All of them must be set before the call,
        /// because InsertMedia reads them unchecked; a null panel or path ends in the catch and is
        /// only logged.
        /// </summary>
        private sealed class MediaInsertContext
        {
            internal void InsertMedia()
            {
                try
                {
                    if (sourceType == 1)
                    {
                        int imgWidth = 0;
                        int imgHeight = 0;
                        double imgLeft = 0.0;
                        double imgTop = 0.0;
                        // The bitmap's own size is the starting point, and CalcThumbnailSize then
                        // reduces it in place through the ref arguments.
                        BitmapImage bitmapImage = SolreVia.Common.IOHelper.GetBitmapImage(filePath);
                        imgWidth = (int)bitmapImage.Width;
                        imgHeight = (int)bitmapImage.Height;
                        global::Common.CommonLibrary.ImageConverter.CalcThumbnailSize(ref imgWidth, ref imgHeight, Constant.imgMaxWidth, Constant.imgMaxHeight);
                        // Centring example: on a 1920-wide screen with a 600-wide thumbnail,
                        // imgLeft = (1920 - 600) / 2.0 = 660.
                        imgLeft = (Constant.realFullScreenWidth - imgWidth) / 2.0;
                        imgTop = (Constant.realFullScreenHeight - imgHeight) / 2.0;
                        // The centred point is computed in full-screen coordinates. The item is
                        // placed at the point getItemPosition returns, not at the raw point.
                        Point imgPosition = panel.getItemPosition(new Point(imgLeft, imgTop));
                        panel.ink.CreateImge(filePath, bitmapImage, imgWidth, imgHeight, imgPosition.X, imgPosition.Y);
                    }
                    else
                    {
                        // Any sourceType other than 1 is handled as video, and its size comes from
                        // the thumbnail calculation with the bounds 480 and 720.
                        System.Drawing.Size mediaSize = SolreVia.Common.VideoHelper.CalcVideoThumbnailSize(filePath, 480, 720);
                        double moveLeft = (Constant.realFullScreenWidth - mediaSize.Width) / 2.0;
                        double moveTop = (Constant.realFullScreenHeight - mediaSize.Height) / 2.0;
                        Point movePosition = panel.getItemPosition(new Point(moveLeft, moveTop));
                        panel.ink.CreateMedia(filePath, mediaSize.Width, mediaSize.Height, movePosition.X, movePosition.Y);
                    }
                }
                catch (Exception exp)
                {
                    SolreVia.Common.LogHelper.Error("加载图片视频信息失败", exp);
                }
            }

            public int sourceType;

            public string filePath;

            public DesigenPanelControl panel;
        }

        /// <summary>
        /// Delegate type that takes a dependency property and the value to set on it.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
    }
}
