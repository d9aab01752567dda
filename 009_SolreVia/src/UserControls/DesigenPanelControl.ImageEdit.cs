/*
 * Handles the whiteboard panel's picture editing and save/upload flow. Cropping and text
 * recognition hand the selected picture to designPanelServer and finish in a callback that the
 * server invokes later. Both crop branches set the same M_Action_CutPic field. Brightness and
 * contrast edits always work on the first item of ink.SelectedItems; imgEditModel chooses which of
 * the two the slider edits, and every render starts again from the file at ImgEditPath. Before a
 * save reaches a course chapter, the code checks whether a note is already linked and compares
 * file hashes to see whether anything changed. The file also routes mobile uploads and handles
 * title-bar dragging and maximizing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Newtonsoft.Json;
using RalneNix;
using RalneNix.Models;
using SolreVia.Model;
using RadioButton = System.Windows.Controls.RadioButton;
using ToolTip = System.Windows.Controls.ToolTip;
using Window = System.Windows.Window;
using Common.ServiceLocator;
using Autofac;
using SolreVia.Services.IServices;
using System.Windows.Controls;
using SolreVia.Enum;
using SolreVia.Common;
using System.Xml;
using SolreVia.Server;
using System.IO.Compression;
using System.Xml.Linq;
using System.Drawing;
using SolreVia.CustomControls;
using System.Security.Cryptography;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using SolreVia.Common.MobileFileUpload;

namespace SolreVia.UserControls
{
    /// <summary>
    /// DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        #region 图片编辑
        /// <summary>
        /// Confirm handler for both the picture-crop overlay (imgCrop) and the recognition-crop
        /// overlay (imgOcrCrop). Each branch acts only when its overlay is visible and runs in its
        /// own try block. A zero-size selection in the first branch returns before the second
        /// branch is reached.
        /// </summary>
        private void Btn1_Click(object sender, RoutedEventArgs e)
        {
            #region 图片编辑

            try
            {
                if (imgCrop.Visibility == Visibility.Visible)  //图片裁剪
                {
                    LogHelper.Info("开始裁剪图片");
                    Rect curCropRect = imgCrop.GetCropRect();
                    // A selection with zero width and zero height means nothing was dragged, so it
                    // is treated as a cancel: reset the overlay, hide the mask and hint, and
                    // restore the toolbar.
                    if (curCropRect.Size.Width == 0 && curCropRect.Size.Height == 0)
                    {
                        imgCrop.ReSet();

                        imgCrop.Visibility = Visibility.Collapsed;
                        mengban.Visibility = Visibility.Collapsed;
                        tishi.Visibility = Visibility.Collapsed;

                        M_Action_CropImage.Invoke(ActionMessage.ShowToolbar);
                        return;
                    }
                    DesignerItem destItem = null;
                    // Only the first selected item is edited. Its current ImgEditPath becomes the
                    // path the cropped picture is written to. With nothing selected the save path
                    // stays empty and the callback only closes the overlay.
                    var selectItems = ink.SelectedItems.ToList<DesignerItem>();
                    string strSaveCropPath = string.Empty;
                    if (selectItems.Count > 0)
                    {
                        destItem = selectItems[0];
                        destItem.CropRect = curCropRect;
                        strSaveCropPath = destItem.ImgEditPath;
                    }
                    OptTiShi("正在裁剪，请稍候...");
                    // The crop is expressed relative to the picture as displayed in the overlay.
                    Rect curPicRect = imgCrop.GetPicRect();
                    designPanelServer.CutItemPicture(imgCrop.PicPath, curPicRect,strSaveCropPath);
                    // The recognition branch assigns this same handler field, so each confirm
                    // replaces the previous handler.
                    designPanelServer.M_Action_CutPic = (cutPicPath) =>
                    {
                        // The callback may arrive on another thread, so all UI changes are
                        // marshalled synchronously onto the dispatcher.
                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                TishiDig.Visibility = Visibility.Collapsed;
                                if (!string.IsNullOrEmpty(cutPicPath))
                                {
                                    if (destItem != null)
                                    {
                                        // The replacement content is built as loose XAML.
                                        // SecurityElement.Escape turns characters such as &, <, >
                                        // and quotes in the path into entities, so the Source
                                        // attribute stays well-formed.
                                        string strXmal = "<Image Source=\"" + System.Security.SecurityElement.Escape(cutPicPath) +
                                                         "\" Stretch=\"Fill\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"/>";

                                        // If the markup does not load as a FrameworkElement, the
                                        // item keeps its old content and is still resized below.
                                        FrameworkElement feContent = System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader.Create(new StringReader(strXmal))) as FrameworkElement;
                                        if (feContent != null)
                                        {
                                            destItem.Content = feContent;
                                        }
                                    }
                                }
                                // With no target item or an empty result path, the crop UI is
                                // closed and no item is changed.
                                if (destItem == null || string.IsNullOrEmpty(cutPicPath))
                                {
                                    imgCrop.ReSet();

                                    imgCrop.Visibility = Visibility.Collapsed;
                                    mengban.Visibility = Visibility.Collapsed;
                                    tishi.Visibility = Visibility.Collapsed;
                                    M_Action_CropImage.Invoke(ActionMessage.ShowToolbar);
                                    return;
                                }
                                destItem.ImgEditPath = cutPicPath;
                                // The item takes the crop rectangle's size, so the new picture,
                                // drawn with Stretch=Fill, keeps the cropped proportions.
                                destItem.Width = destItem.CropRect.Width;
                                destItem.Height = destItem.CropRect.Height;
                                //图片移入白板对象时，移到白板（iscanvas）的（0，0）位置
                                var left = InkCanvas.GetLeft(destItem);
                                var top = InkCanvas.GetTop(destItem);
                                // The item is moved to the canvas origin only when both
                                // coordinates are negative. An item that is negative on one axis
                                // only keeps its position.
                                if ((left < 0) && (top < 0))
                                {
                                    InkCanvas.SetLeft(destItem, 0);
                                    InkCanvas.SetTop(destItem, 0);
                                }
                                imgCrop.ReSet();

                                imgCrop.Visibility = Visibility.Collapsed;
                                mengban.Visibility = Visibility.Collapsed;
                                tishi.Visibility = Visibility.Collapsed;
                                M_Action_CropImage.Invoke(ActionMessage.ShowToolbar);
                                // The cropped file holds unadjusted pixels, so the item's stored
                                // brightness and contrast are applied again to the new content.
                                UpdateItemImg(destItem, destItem.ImgBrightNessValue, destItem.ImgContrastValue);

                                // Reselection and SetTwoInkSameXmlData run from M_Action_DelayDeal
                                // after the server's 100 ms delay, again on the dispatcher. Any
                                // error there is swallowed.
                                designPanelServer.DelayDeal(100);
                                designPanelServer.M_Action_DelayDeal = (time) =>
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            destItem.M_ItemSelect(true, 1);
                                            SetTwoInkSameXmlData();
                                        }
                                        catch { }
                                    });
                                };
                            }
                            catch{}
                        });
                    };
                }
            }
            catch {}

            #endregion 图片编辑


            #region 图片编辑OCR

            try
            {
                if (imgOcrCrop.Visibility == Visibility.Visible)
                {
                    Rect cropRect = imgOcrCrop.GetCropRect();
                    // Same rule as the crop branch: a zero-size selection closes the overlay
                    // without recognizing anything.
                    if (cropRect.Size.Width == 0 && cropRect.Size.Height == 0)
                    {
                        imgOcrCrop.ReSet();

                        imgOcrCrop.Visibility = Visibility.Collapsed;
                        mengban.Visibility = Visibility.Collapsed;
                        tishi.Visibility = Visibility.Collapsed;

                        M_Action_CropImage.Invoke(ActionMessage.ShowToolbar);
                        return;
                    }

                    string tmpImgEditPath = string.Empty;
                    // Recognition needs a network link. Offline, only the hint text changes and
                    // the overlay stays open.
                    if (Constant.isNetLink)
                    {
                        tishi.Text = "正在图片文字识别中，请稍候...";
                        // The overlay and its OK button stay disabled while recognition runs, so
                        // no second confirm is accepted. The callback enables them again first.
                        imgOcrCrop.IsEnabled = false;
                        imgOcrCrop.CroppingAdorner._btnOk.IsEnabled = false;
                        Rect curPicRect = imgOcrCrop.GetPicRect();
                        // tmpImgEditPath is still empty here, so no save path is given for the
                        // cropped region.
                        designPanelServer.CutItemPictureAndOCR(imgOcrCrop.PicPath, curPicRect, (tmpImgEditPath));
                        designPanelServer.M_Action_CutPic = (OCRText) =>
                        {
                            // BeginInvoke queues the UI work asynchronously, unlike the
                            // synchronous Invoke used in the crop branch.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    imgOcrCrop.IsEnabled = true;
                                    imgOcrCrop.CroppingAdorner._btnOk.IsEnabled = true;

                                    imgOcrCrop.ReSet();

                                    imgOcrCrop.Visibility = Visibility.Collapsed;
                                    mengban.Visibility = Visibility.Collapsed;
                                    tishi.Visibility = Visibility.Collapsed;

                                    M_Action_CropImage.Invoke(ActionMessage.ShowToolbar);

                                    // A null or empty result shows a retry hint. Any recognized
                                    // text is placed on the board as a new text element.
                                    if (string.IsNullOrEmpty(OCRText))
                                    {
                                        OptTiShi("未识别到任何文字，请重新识别或上传高清图片");
                                    }
                                    else
                                        ink.CreateText(OCRText, 200, 60);
                                }
                                catch { }
                            }));
                        };
                    }
                    else
                    {
                        tishi.Text = "没有检测到网络连接，无法识别";
                    }
                }
            }
            catch { }

            #endregion
        }

        private void BtnChangeContrast_Click(object sender, RoutedEventArgs e)
        {
            // Selects contrast as the value the slider edits, then opens the adjust panel.
            imgEditModel = ImgEditModel.changeContrast;
            ItemImgSet();
        }

        private void BtnBrightNess_Click(object sender, RoutedEventArgs e)
        {
            // Selects brightness as the value the slider edits, then opens the adjust panel.
            imgEditModel = ImgEditModel.changeBrightNess;
            ItemImgSet();
        }

        /// <summary>
        /// Prepares the slider for the mode in imgEditModel. With an item selected, the slider
        /// starts from that item's stored brightness or contrast; with none, it keeps its last
        /// value. The ink tool panel is then swapped for the adjust panel.
        /// </summary>
        private void ItemImgSet()
        {
            DesignerItem destItem = null;
            var selectItems = ink.SelectedItems.ToList<DesignerItem>();
            if (selectItems.Count > 0)
            {
                destItem = selectItems[0];

                if (imgEditModel == ImgEditModel.changeBrightNess)
                {
                    picSlider.Value = destItem.ImgBrightNessValue;
                }
                if (imgEditModel == ImgEditModel.changeContrast)
                {
                    picSlider.Value = destItem.ImgContrastValue;
                }
            }
            
            BrdInkPanel.Visibility = Visibility.Collapsed;
            if (btnLightSet.Visibility != Visibility.Visible)
            {
                btnLightSet.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Commits the slider value to the selected item's stored brightness or contrast, according
        /// to imgEditModel. The picture was already redrawn by the slider's release preview, so
        /// only the stored value changes here. Convert.ToInt32 rounds halves to even: 12.5 becomes
        /// 12.
        /// </summary>
        private void BtnImgSetOK_Click(object sender, RoutedEventArgs e)
        {
            DesignerItem destItem = null;
            var selectItems = ink.SelectedItems.ToList<DesignerItem>();
            if (selectItems.Count > 0)
            {
                destItem = selectItems[0];
            }
            if (destItem != null && imgEditModel == ImgEditModel.changeBrightNess)
            {
                destItem.ImgBrightNessValue = Convert.ToInt32(picSlider.Value);
            }
            if (destItem != null && imgEditModel == ImgEditModel.changeContrast)
            {
                destItem.ImgContrastValue = Convert.ToInt32(picSlider.Value);
            }
            
            // The adjust panel is closed and the ink tool panel returns, whether or not an item
            // was selected.
            btnLightSet.Visibility = Visibility.Collapsed;
            if (BrdInkPanel.Visibility != Visibility.Visible)
            {
                BrdInkPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Undoes a preview. The slider goes back to the stored value and the picture is redrawn
        /// from it, discarding what the last slider release showed.
        /// </summary>
        private void btnImgSetCancel_Click(object sender, RoutedEventArgs e)
        {
            DesignerItem destItem = null;
            var selectItems = ink.SelectedItems.ToList<DesignerItem>();
            if (selectItems.Count > 0)
            {
                destItem = selectItems[0];
                if (imgEditModel == ImgEditModel.changeBrightNess)
                {
                    picSlider.Value = destItem.ImgBrightNessValue;
                }
                if (imgEditModel == ImgEditModel.changeContrast)
                {
                    picSlider.Value = destItem.ImgContrastValue;
                }
            }
           
            btnLightSet.Visibility = Visibility.Collapsed;
            if (BrdInkPanel.Visibility != Visibility.Visible)
            {
                BrdInkPanel.Visibility = Visibility.Visible;
            }
            // The value is read after the slider reset above, so ChangeItemImg redraws with the
            // stored value.
            int setValue = Convert.ToInt32(picSlider.Value);
            ExecuteOnUIThread(() =>
            {
                ChangeItemImg(setValue);
            });
        }

        /// <summary>
        /// Redraws the first selected item's picture with currentValue applied to the property
        /// chosen by imgEditModel, and writes that value back to the item. The other property keeps
        /// its stored value, so brightness and contrast are always applied together.
        /// </summary>
        private void ChangeItemImg(int currentValue)
        {
            DesignerItem destItem = null;
            var selectItems = ink.SelectedItems.ToList<DesignerItem>();
            Image sourceImg = null;
            string strSource = string.Empty;
            if (selectItems.Count > 0)
            {
                destItem = selectItems[0];
                sourceImg = destItem.Content as Image;

                // The picture is reloaded from ImgEditPath and converted to an in-memory BMP on
                // every call. Adjustments therefore start from the file's own pixels and never
                // stack on an earlier preview.
                Bitmap picBitmap = new Bitmap(destItem.ImgEditPath);
                MemoryStream ms = new MemoryStream();
                picBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                picBitmap.Dispose();
                byte[] data = ms.GetBuffer();

                ms.Close();

                BitmapImage oldBitmapImage = new BitmapImage();
                oldBitmapImage.BeginInit();
                oldBitmapImage.StreamSource = new MemoryStream(data);
                oldBitmapImage.EndInit();

                BitmapSource image = oldBitmapImage;
                BitmapSource sourceImg1 = null;

                int newBrightness = destItem.ImgBrightNessValue;
                int newContrast = destItem.ImgContrastValue;
                if (imgEditModel == ImgEditModel.changeBrightNess)
                {
                    newBrightness = currentValue;
                    destItem.ImgBrightNessValue = newBrightness;
                }
                if (imgEditModel == ImgEditModel.changeContrast)
                {
                    newContrast = currentValue;
                    destItem.ImgContrastValue = newContrast;
                }

                // Opacity is passed as null, so alpha stays as it is.
                sourceImg1 = AdjustImage(image, newBrightness, newContrast, null);
                sourceImg.Source = sourceImg1;
            }
        }

        /// <summary>
        /// Same rendering as ChangeItemImg, but with explicit values and no selection lookup. After
        /// a crop it reapplies the item's stored settings. destItem.Content is expected to be an
        /// Image, as the crop callback sets it.
        /// </summary>
        private void UpdateItemImg(DesignerItem destItem, int brightnessValue, int contrastValue)
        {
            Image sourceImg = destItem.Content as Image;

            Bitmap picBitmap = new Bitmap(destItem.ImgEditPath);
            MemoryStream ms = new MemoryStream();
            picBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            picBitmap.Dispose();
            byte[] data = ms.GetBuffer();

            ms.Close();

            BitmapImage oldBitmapImage = new BitmapImage();
            oldBitmapImage.BeginInit();
            oldBitmapImage.StreamSource = new MemoryStream(data);
            oldBitmapImage.EndInit();

            BitmapSource image = oldBitmapImage;
            BitmapSource sourceImg1 = null;

            sourceImg1 = AdjustImage(image, brightnessValue, contrastValue, null);
            sourceImg.Source = sourceImg1;
        }

        /// <summary>
        /// Applies brightness, then contrast, then opacity to every pixel; a null argument skips
        /// that step. The bitmap is first converted to Bgra32 so that each pixel fits in one int.
        /// </summary>
        private BitmapSource AdjustImage(BitmapSource image, int? newBrightness, int? newContrast, int? newOpacity)
        {
            if (image.Format != PixelFormats.Bgra32)
            {
                image = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            }
            // The array holds one int per pixel, width times height entries.
            int nHeight = image.PixelWidth * image.PixelHeight;
            int[] ColorARGB = new int[nHeight];
            // Bytes per row, rounded up from bits. For Bgra32 (32 bits), a 100-pixel row gives
            // (3200 + 7) / 8 = 400.
            int strade = (image.PixelWidth * image.Format.BitsPerPixel + 7) / 8;
            image.CopyPixels(ColorARGB, strade, 0);
            for (int i = 0; i < nHeight; i++)
            {
                // Bgra32 stores the bytes B, G, R, A. Read as a little-endian int, that puts alpha
                // in the top byte and blue in the low byte.
                int A = (ColorARGB[i] >> 24) & 0xff;
                int R = (ColorARGB[i] >> 16) & 0xff;
                int G = (ColorARGB[i] >> 8) & 0xff;
                int B = (ColorARGB[i] & 0xff);
                if (newBrightness != null)
                {
                    R = ChangeColorBrightness(R, (int)newBrightness);
                    G = ChangeColorBrightness(G, (int)newBrightness);
                    B = ChangeColorBrightness(B, (int)newBrightness);
                }
                if (newContrast != null)
                {
                    R = ChangeColorContrast(R, (int)newContrast);
                    G = ChangeColorContrast(G, (int)newContrast);
                    B = ChangeColorContrast(B, (int)newContrast);
                }
                if (newOpacity != null)
                {
                    A = ChangeColorOpacity(A, (int)newOpacity);
                }
                // Channels are repacked in the same layout. Each one lies in 0..255 after
                // clamping, so the shifted bytes do not overlap.
                int nARGB = (A << 24) + (R << 16) + (G << 8) + B;
                ColorARGB[i] = nARGB;
            }
            // The new bitmap keeps the source's pixel size and DPI.
            return BitmapSource.Create(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY,
                PixelFormats.Bgra32, image.Palette, ColorARGB, strade);
        }
        /// <summary>
        /// 调整亮度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        private int ChangeColorBrightness(int color, int brightness)
        {
            // Brightness is scaled by 2.55 so that ±100 maps to about ±255. With brightness 40, a
            // channel of 200 becomes 200 + 102 = 302, which clamps to 255.
            color += (int)(brightness * 2.55);
            color = AdjustColorValue(color);
            return color;
        }
        /// <summary>
        /// 调整透明度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="opacity"></param>
        /// <returns></returns>
        private int ChangeColorOpacity(int color, int opacity)
        {
            // Alpha is lowered by 255 - opacity. With opacity 200, a fully opaque 255 becomes 200;
            // results below 0 clamp to 0.
            color -= (255 - opacity);
            color = AdjustColorValue(color);
            return color;
        }
        /// <summary>
        /// 调整对比度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="newContrast"></param>
        /// <returns></returns>
        private int ChangeColorContrast(int color, int newContrast)
        {
            // The factor is ((100 + newContrast) / 100) squared, applied around mid-grey 0.5. With
            // newContrast 20 the factor is 1.44, and a channel of 200 becomes ((200/255 - 0.5) *
            // 1.44 + 0.5) * 255 ≈ 231.9, truncated to 231. With newContrast -100 the factor is 0
            // and every channel becomes 127.
            double contrast = ((double)(100 + newContrast) / 100);
            contrast *= contrast;
            int newColor = (int)(((((double)color / 255.0) - 0.5) * contrast + 0.5) * 255.0);
            newColor = AdjustColorValue(newColor);
            return newColor;
        }

        private int AdjustColorValue(int color)
        {
            // Clamps a channel into 0..255, so out-of-range results saturate rather than wrap.
            if (color > 255)
            {
                color = 255;
            }
            else if (color < 0)
            {
                color = 0;
            }
            return color;
        }

        /// <summary>
        /// Live preview when the slider is released. The picture is drawn with the slider value for
        /// the active mode and the stored value for the other, and nothing is stored. OK commits
        /// the value and Cancel restores it.
        /// </summary>
        private void picSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int setValue = Convert.ToInt32(picSlider.Value);
            DesignerItem destItem = null;
            var selectItems = ink.SelectedItems.ToList<DesignerItem>();
            Image sourceImg = null;
            string strSource = string.Empty;
            if (selectItems.Count > 0)
            {
                destItem = selectItems[0];
                sourceImg = destItem.Content as Image;

                Bitmap picBitmap = new Bitmap(destItem.ImgEditPath);
                MemoryStream ms = new MemoryStream();
                picBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                picBitmap.Dispose();
                byte[] data = ms.GetBuffer();

                ms.Close();

                BitmapImage oldBitmapImage = new BitmapImage();
                oldBitmapImage.BeginInit();
                oldBitmapImage.StreamSource = new MemoryStream(data);
                oldBitmapImage.EndInit();

                BitmapSource image = oldBitmapImage;
                BitmapSource sourceImg1 = null;

                int newBrightness = destItem.ImgBrightNessValue;
                int newContrast = destItem.ImgContrastValue;
                if (imgEditModel == ImgEditModel.changeBrightNess)
                {
                    newBrightness = setValue;
                }
                if (imgEditModel == ImgEditModel.changeContrast)
                {
                    newContrast = setValue;
                }

                sourceImg1 = AdjustImage(image, newBrightness, newContrast, null);
                sourceImg.Source = sourceImg1;
            }
        }
        #endregion 图片编辑


        public void DealLogin(Common.WebCatUser model)
        {
            // Only hides the design shade on the UI thread. An error there is logged and not
            // rethrown.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    DesignShade.Visibility = Visibility.Collapsed;

                }
                catch (Exception ex)
                {
                    LogHelper.Info("显示头像出现问题,原因:"+ex.Message);
                }
            }));
        }

        public void DealUserSources(string filePath, int sourceType)
        {
            // Runs synchronously on the dispatcher and routes the file by sourceType. 13, 12 and
            // 16 each go to their own server handler, 14 and 15 share one, and 1 and 2 are
            // inserted as media. Any other value does nothing.
            this.Dispatcher.Invoke(() =>
            {
                #region 处理手机端上传的pdf

                if (sourceType == 13)
                {
                    designPanelServer.DealMobileUploadFlie_Type10(filePath);
                    return;
                }
                if (sourceType == 12)
                {
                    designPanelServer.DealMobileUploadFlie_Type9(filePath);
                    return;
                }
                if (sourceType == 16)
                {
                    designPanelServer.DealMobileUploadFlie_Type16(filePath);
                    return;
                }
                if (sourceType == 15 || sourceType == 14)
                {
                    designPanelServer.DealMobileUploadFilesSecond(filePath, sourceType);
                    return;
                }

                #endregion 处理手机端上传的pdf

                if (sourceType == 1 || sourceType == 2)
                {
                    new MediaInsertContext { sourceType = sourceType, filePath = filePath, panel = this }.InsertMedia();
                }
            });
        }

        /// <summary>
        /// Finds a free spot for a new item. If any DesignerItem or VideoItem has its top-left
        /// corner exactly at the point, the point moves 30 right and 30 down and is checked again
        /// recursively. So if (100,100) is taken and (130,130) is free, the result is (130,130).
        /// </summary>
        private System.Windows.Point getItemPosition(System.Windows.Point oldPoint)
        {
            System.Windows.Point newPoint = new System.Windows.Point(oldPoint.X, oldPoint.Y);
            var designerItems = ink.Children.OfType<DesignerItem>().ToList();
            var videoItems = ink.Children.OfType<VideoItem>().ToList();
            bool isSame = false;
            if (designerItems.Count > 0)
            {
                foreach (var item in designerItems)
                {
                    double left = InkCanvas.GetLeft(item);
                    double top = InkCanvas.GetTop(item);
                    if (left == oldPoint.X && top == oldPoint.Y)
                    {
                        isSame = true;
                    }
                }
            }
            if (videoItems.Count > 0 && !isSame)
            {
                foreach (var item in videoItems)
                {
                    double left = InkCanvas.GetLeft(item);
                    double top = InkCanvas.GetTop(item);
                    if (left == oldPoint.X && top == oldPoint.Y)
                    {
                        isSame = true;
                        break;
                    }
                }

            }
            if (isSame)
            {
                newPoint.X += 30;
                newPoint.Y += 30;
                newPoint = getItemPosition(newPoint);
            }
            return newPoint;
        }

        #region 窗体拖动

        /// <summary>
        /// 窗体拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move events arriving even when a fast drag leaves the
            // title bar.
            TitleBar.CaptureMouse();
            System.Windows.Point mousePos = e.GetPosition(TitleBar);
            dragStartPoint = TitleBar.PointToScreen(mousePos);
            // _clickPosition is the grab offset inside the title bar. MouseMove subtracts it so
            // that the grabbed point stays under the pointer.
            this._clickPosition = e.GetPosition(TitleBar);
            e.Handled = true;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            //鼠标已经释放
            if (e.LeftButton != MouseButtonState.Pressed) dragStartPoint = null;

            // Once the button is no longer held, dragStartPoint is cleared and the drag ends;
            // MouseUp only releases capture.
            if (dragStartPoint.HasValue)
            {
                System.Windows.Point parentPoint = e.GetPosition(this.Parent as UIElement);
                // Example: grabbed at (50,10) in the title bar with the pointer at (400,300) in
                // the parent, grd is placed at (350,290).
                double deltaX = parentPoint.X - _clickPosition.X;
                double deltaY = parentPoint.Y - _clickPosition.Y;

                Canvas.SetLeft(grd, deltaX);
                Canvas.SetTop(grd, parentPoint.Y - _clickPosition.Y);
                e.Handled = true;
            }
        }

        private void TitleBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TitleBar.ReleaseMouseCapture();
        }

        /// <summary>
        /// 窗体放大、还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click is recorded here on press and acted on at release in
            // TitleBar_MouseLeftButtonUp.
            if (e.ClickCount == 2)
            {
                isDoubleClick = true;
            }
            else
            {
                isDoubleClick = false;
            }
        }

        private void TitleBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDoubleClick)
            {
                // BtnMax.Tag holds the current state as 1 or 0. "1" makes grd cover the primary
                // screen from (0,0). Otherwise grd takes 96% of this control's size, centred
                // horizontally at the top; a width of 1000 gives 960 wide at left 20.
                if (BtnMax.Tag.ToString() == "1")
                {
                    BtnMax.Tag = 0;
                    Canvas.SetTop(grd, 0);
                    Canvas.SetLeft(grd, 0);
                    grd.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                    grd.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
                }
                else
                {
                    BtnMax.Tag = 1;
                    grd.Width = this.ActualWidth * 0.96;
                    grd.Height = this.ActualHeight * 0.96;
                    double left = this.ActualWidth * 0.04 / 2;
                    SetGridPosition(left, 0);
                }
            }


        }

        private void ink_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void ink_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
          
        }


        #endregion

        #region 保存白板时检测板书课节是否已上传

        /// <summary>
        /// 检查板书笔记上传状态
        /// </summary>
        private Task<bool> CheckChapterLink(string chapterId)
        {
            // The service is resolved from the Autofac locator on each call.
            var service = AutofacLocator.Current.Resolve<IWhiteBoardService>();
            return service.CheckChapterLink(chapterId);
        }

        private async void saveButton_Click(object sender, MouseButtonEventArgs e)
        {
            // With Constant.isOpenWB set, the board is saved straight to the current chapter.
            // Otherwise the course/local dialog opens with the content-change check off, so a
            // chapter that already has a note always asks before overwriting.
            if (Constant.isOpenWB)
            {
                //开课模式下直接保存到课节
                SaveAndUpload(true);
            }
            else
            {
                ShowUploadAndLocalSaveDialog(true, false);
            }
        }

        private async Task CheckChapterLinkAndUpload(string chatperId, bool isCheckContentChange, bool isOpenCourse)
        {
            // Upload flow once a chapter is known. A chapter with no linked note is uploaded
            // without asking. For a linked one, the upload is skipped silently when
            // isCheckContentChange is set and nothing changed; otherwise the user must confirm the
            // overwrite.
            bool containContent = await CheckChapterLink(chatperId);
            if (!containContent)
            {
                SaveAndUpload(isOpenCourse);
            }
            else
            {
                if (isCheckContentChange && !IsContenChange())
                {
                    return;
                }
                bool? result = DialogHelper.ShowDialog("课程目录已有板书笔记，您确定要上传覆盖已有板书笔记？", "提示", true, true, "覆盖上传", "取消");
                // Only an explicit true proceeds; null or false leaves the existing note in place.
                if (result != null && result == true)
                {
                    SaveAndUpload(isOpenCourse);
                }
            }
        }

        #endregion 保存白板时检测板书课节是否已上传

        //保存白板 上传至课程目录
        private async Task<bool> CheckChapterExists(SelectCourseKnowledge curKnowledge)
        {
            // With no current knowledge, the result is false and the server is not asked.
            if (curKnowledge != null)
            {
                var service = AutofacLocator.Current.Resolve<IWhiteBoardService>();
                return await service.CheckChapterExists(curKnowledge.id, curKnowledge.chapter);
            }
            return false;
        }
        /// <summary>
        /// 保存切换目录时的笔记记录
        /// </summary>
        public void SaveContentAndUploadNoTip()
        {
            try
            {
                // Runs only when the current chapter already has a whiteboard file URL. SavePage
                // runs first so that the current page is on disk before IsContenChange hashes the
                // files.
                if (!string.IsNullOrEmpty(RalneNixHelper.curKnowledge?.witeboardFileUrl))
                {
                    SavePage();
                    if (IsContenChange())
                    {
                        LogHelper.Info("开始保存文件");

                        // The local folder is keyed by the lower-cased chapter id. The .pptx file
                        // name and the server call use the chapter id as stored.
                        string designFilePath = DesigenPanelServer.GetChapterLocalDir(RalneNixHelper.curKnowledge.chapter.ToLower());
                        if (!Directory.Exists(designFilePath))
                        {
                            Directory.CreateDirectory(designFilePath);
                        }
                        string curChapterId = RalneNixHelper.curKnowledge.chapter;
                        Constant.savePPtFilePath = System.IO.Path.Combine(designFilePath, curChapterId + ".pptx");
                        designPanelServer.SaveCurrentBoardContentAndUploadNoTip(designFilePath, _path, _totalPage,curChapterId);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// 判断上传内容
        /// </summary>
        /// <returns></returns>
        private bool IsContenChange()
        {
            // Compares the board files against the last recorded hashes. Each file in
            // Constant.designInkPath whose name is not digits followed by .png is looked up by
            // full path in the md5 map. A file missing from the map, or with a different MD5,
            // marks a change and ends the scan. Files like 3.png are never compared, and an empty
            // folder gives false.
            bool isContenChange = false;
            //判断是否存在文件
            var md5Path = DesigenPanelServer.GetCurMd5FileName();
            Dictionary<string, string> dictNameMd5 = new Dictionary<string, string>();
            // Without an md5 file the map stays empty, so any file with a non-numeric name counts
            // as changed.
            if (File.Exists(md5Path))
            {
                dictNameMd5 = DeserializeFilesMd5PairsJsonFile(md5Path);
            }

            DirectoryInfo dir = new DirectoryInfo(Constant.designInkPath);
            FileInfo[] fiInfoArr = dir.GetFiles();
            foreach (FileInfo info in fiInfoArr)
            {
                //没有名为数字的文件被修改
                if (!Regex.IsMatch(info.Name, @"^\d+\.png$"))
                {
                    string md5 = string.Empty;
                    if (dictNameMd5.ContainsKey(info.FullName))
                    {
                        md5 = dictNameMd5[info.FullName];
                    }
                    else
                    {
                        isContenChange = true;
                        break;
                    }
                    if (FileHelper.GetMD5HashFromFile(info.FullName).ToString() != md5)
                    {
                        isContenChange = true;
                        break;
                    }
                }
            }

            return isContenChange;
        }

        /// <summary>
        /// 反序列化文件中包涵的全部文件md5json
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> DeserializeFilesMd5PairsJsonFile(string jsonFilePath)
        {
            // Reads the JSON file as a flat map from full file path to MD5 string. The using block
            // closes the reader once the map is built.
            using (StreamReader sw = new StreamReader(jsonFilePath))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
                serializer.NullValueHandling = NullValueHandling.Ignore;
                JsonReader reader = new JsonTextReader(sw);
                var filesMd5Pairs = serializer.Deserialize<Dictionary<string, string>>(reader);
                return filesMd5Pairs;
            }
        }

        private void ShowUploadAndLocalSaveDialog(bool isOpenCourse, bool isCheckContentChange = true)
        {
            // Opens the course/chapter picker with two callbacks. The first saves locally under
            // the chosen name and path. The second makes the picked chapter current, updates the
            // title, then runs the upload check.
            RalneNixHelper.OpenCourseClassSelectForWhiteBoardSave(this.DragWindow, (fileName, filePath) =>
            {
                //选择本地保存
                LocalSave(fileName, filePath);
            }, async (selectCourseClassInfo) =>
            {
                //设置当前课节
                if (RalneNixHelper.curKnowledge == null)
                {
                    // A missing current knowledge is created here so that the picked chapter has
                    // somewhere to be stored.
                    RalneNixHelper.curKnowledge = new SelectCourseKnowledge();
                }
                RalneNixHelper.curKnowledge.chapter = selectCourseClassInfo.ChapterId;
                RalneNixHelper.curKnowledge.chapterName = selectCourseClassInfo.CourseChapterStr;
                RalneNixHelper.curKnowledge.id = selectCourseClassInfo.CourseId;
                RalneNixHelper.curKnowledge.version = selectCourseClassInfo.CourseId;
                RalneNixHelper.curKnowledge.courseName = selectCourseClassInfo.SelectCourse.Name;
                if (selectCourseClassInfo.SelectVersion != null)
                {
                    RalneNixHelper.curKnowledge.courseName += "【" + selectCourseClassInfo.SelectVersion.Name + "】";
                }
                // Removes each occurrence of the course name followed by ">". For example,
                // "Math>Unit 1>Lesson 2" becomes "Unit 1>Lesson 2".
                RalneNixHelper.curKnowledge.chapterStr = selectCourseClassInfo.CourseChapterStr.Replace(selectCourseClassInfo.SelectCourse.Name + ">", "");
                CourseNameTitle.Visibility = Visibility.Visible;
                txtKnowledgeName.ToolTip = selectCourseClassInfo.CourseChapterStr;
                // The title shows at most 20 characters plus "...", and the full path goes in the
                // tooltip.
                if (selectCourseClassInfo.CourseChapterStr.Length > 20)
                {
                    txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr.Substring(0, 20) + "...";
                }
                else
                {
                    txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr;
                }
                await CheckChapterLinkAndUpload(RalneNixHelper.curKnowledge.chapter, isCheckContentChange, isOpenCourse);
            });
        }

        //选择本地保存文件夹及格式
        private void showLocalSaveDialog()
        {
            DesignShade.Visibility = Visibility.Visible;
            DialogSaveFile.Visibility = Visibility.Visible;
            // The default name is the prefix plus the date as yyyyMMdd and the time of day as
            // hhmmss. For a TimeSpan, hh gives hours 00 to 23.
            TxtSaveFileName.Text = "板书笔记" + DateTime.Now.Date.ToString("yyyyMMdd").ToString() + "-" + DateTime.Now.TimeOfDay.ToString("hhmmss");

            //获取本机保存地址
            string dir = string.Empty, configFilePath = string.Empty, saveDir = string.Empty;
            // The preferred folder comes from the SetWorkPath entry in section EditCfg of an ini
            // file under the roaming application data folder. If the folder, the ini file or the
            // stored path does not exist, the Documents folder is used.
            dir = string.Format(@"{0}\YNSoft\MicroLecturer\", Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
            if (Directory.Exists(dir))
            {
                configFilePath = dir + "microconfig.ini";
                if (File.Exists(configFilePath))
                {
                    saveDir = OperateIniFile.ReadIniData("EditCfg", "SetWorkPath", "", configFilePath);
                }
            }

            //如果没有，设置成我的文档的地址
            if (!Directory.Exists(saveDir))
            {
                saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            //如果本机地址为空
            if (string.IsNullOrEmpty(saveDir))
            {
                saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            TxtSaveFilePath.Text = saveDir;
        }

        //浏览按钮
        private void BtnBrower_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts from the folder currently in the text box, or from the desktop
            // when that is empty. The text is replaced only when the user confirms with OK.
            string oldFile = TxtSaveFilePath.Text;
            if (string.IsNullOrEmpty(oldFile))
            {
                oldFile = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }

            folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowser.Description = "请选择保存目录";
            if (oldFile != "")
            {
                folderBrowser.SelectedPath = oldFile;
            }
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TxtSaveFilePath.Text = folderBrowser.SelectedPath;
            }
        }

        private void BtnSaveCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel and the close button both just hide the dialog and the shade; nothing is
            // saved.
            DesignShade.Visibility = Visibility.Collapsed;
            DialogSaveFile.Visibility = Visibility.Collapsed;
        }

        private void DialogSaveFileClose_Click(object sender, RoutedEventArgs e)
        {
            DesignShade.Visibility = Visibility.Collapsed;
            DialogSaveFile.Visibility = Visibility.Collapsed;
        }
    }
}
