/*
 * Saves and restores board page content and handles item-level actions on the board. OpenXmlFile
 * empties the ink canvas and rebuilds picture, video and text items from XML whose element names
 * match what the three Serialize methods write, so a field added on one side must be added on the
 * other. OpenIsfFile replaces the strokes from an ink stream file. The remaining handlers delete
 * selected items, copy a picture into the working folder before placing it, and open the camera
 * capture window. They also build the crop overlay (mask, centred crop control, confirm and cancel
 * buttons), which btn4_Click takes down again.
 */
using SolreVia.Common;
using SolreVia.Common.MobileFileUpload;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Autofac;
using Common.ServiceLocator;
using SolreVia.Enum;
using SolreVia.Server;
using SolreVia.CustomControls;
using SolreVia.Model;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Interop;

namespace SolreVia.UserControls
{
    /// <summary>
    /// DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        private void OpenXmlFile(string fileName)
        {
            var xDocument = XElement.Load(fileName);
            if (xDocument == null)
            {
                return;
            }

            // Deselects first, then calls RemoveItem, then empties the children collection, so the
            // loaded page starts from a bare canvas.
            ink.DeselectAll();

            RemoveItem();

            ink.Children.Clear();


            // Items are added in the order pictures, videos, text, and ink.Children keeps that
            // order.
            foreach (var itemXML in xDocument.Elements("DesignerItems").Elements("DesignerItem"))
            {
                // Each element must carry an ID holding a Guid string. A missing ID or a malformed
                // Guid throws and aborts the rest of the load, which leaves the canvas partly
                // filled.
                var id = new Guid(itemXML.Element("ID").Value);

                // Offsets of 0 put each item exactly at its saved Left and Top.
                var item = DeserializeDesignerItem(itemXML, id, 0, 0);
                ink.Children.Add(item);
                // The saved rotation in degrees goes into a fresh RotateTransform; for example, an
                // Angle of 90 turns the picture a quarter turn clockwise.
                var transform = double.Parse(itemXML.Element("Angle").Value, CultureInfo.InvariantCulture);
                item.RenderTransform = new RotateTransform(0);
                ((item.RenderTransform as RotateTransform)).Angle = transform;
            }


            foreach (var itemXML in xDocument.Elements("VideoItems").Elements("VideoItem"))
            {
                var id = new Guid(itemXML.Element("ID").Value);

                var item = DeserializeVideoItem(itemXML, id, 0, 0);
                ink.Children.Add(item);
            }

            foreach (var itemXML in xDocument.Elements("TextItems").Elements("TextItem"))
            {
                var id = new Guid(itemXML.Element("ID").Value);

                var item = DeserializeTextItem(itemXML, id, 0, 0);
                ink.Children.Add(item);
            }
            // The saved Background value is looked up among the values of Constant.colorValues,
            // and the matching key is stored. With no match, FirstOrDefault returns a default
            // pair, so the key's default value is stored. A missing Background element throws,
            // because .Value is read on null.
            Constant.backgroundColor = Constant.colorValues.FirstOrDefault(p => p.Value == xDocument.Elements("Background").FirstOrDefault().Value).Key;

            // Forces a redraw after the children and the background setting changed.
            ink.InvalidateVisual();
        }

        /// <summary>
        /// Turns each picture item into one DesignerItem element holding position, size, crop,
        /// rotation, both paths, brightness, contrast, z-index and the content as XAML text.
        /// </summary>
        private XElement SerializeDesignerItems(IEnumerable<DesignerItem> designerItems)
        {
            // An empty crop is stored as an empty string. Any other crop is stored as
            // Left,Top,Width,Height in invariant culture, e.g. "10,20,300,200", which
            // DeserializeDesignerItem splits on the commas.
            return new XElement("DesignerItems",
              from item in designerItems
              let contentXaml = XamlWriter.Save(item.Content)
              select
              new XElement("DesignerItem",
              new XElement("Left", InkCanvas.GetLeft(item)),
              new XElement("Top", InkCanvas.GetTop(item)),
              new XElement("Width", item.Width),
              new XElement("Height", item.Height),
              new XElement("CropRect", item.CropRect == Rect.Empty ? "" : item.CropRect.Left.ToString(CultureInfo.InvariantCulture) + "," + item.CropRect.Top.ToString(CultureInfo.InvariantCulture) + "," + item.CropRect.Width.ToString(CultureInfo.InvariantCulture) + "," + item.CropRect.Height.ToString(CultureInfo.InvariantCulture)),
              //很重要
              new XElement("Angle", ConvertObject(item)==null? 0 : ConvertObject(item).Angle),
              new XElement("ID", item.ID),
              new XElement("ImgSourcePath", item.ImgSourcePath),
              new XElement("ImgEditPath", item.ImgEditPath),
              new XElement("ImgBrightNessValue", item.ImgBrightNessValue),
              new XElement("ImgContrastValue", item.ImgContrastValue),
              new XElement("zIndex", Panel.GetZIndex(item)),
              new XElement("Content", contentXaml)
            ));
        }
        /// <summary>
        /// Writes only position, size, ID, source path, z-index and content. DeserializeVideoItem
        /// rebuilds playback from VideoSourcePath alone, so that path must be an absolute path that
        /// new Uri accepts.
        /// </summary>
        private XElement SerializeVideoItems(IEnumerable<VideoItem> videoItems)
        {
            return new XElement("VideoItems",
              from item in videoItems
              let contentXaml = XamlWriter.Save(item.Content)
              select
              new XElement("VideoItem",
              new XElement("Left", InkCanvas.GetLeft(item)),
              new XElement("Top", InkCanvas.GetTop(item)),
              new XElement("Width", item.Width),
              new XElement("Height", item.Height),

              new XElement("ID", item.ID),
              new XElement("VideoSourcePath", item.VideoSourcePath),
              new XElement("zIndex", Panel.GetZIndex(item)),
              new XElement("Content", contentXaml)
            ));
        }

        /// <summary>
        /// Font size is written with ToString and read back with int.Parse, so it has to be a whole
        /// number. A solid brush's ToString gives a colour string such as "#FF000000", which
        /// BrushConverter parses back.
        /// </summary>
        private XElement SerializeTextItems(IEnumerable<TextItem> textItems)
        {
            return new XElement("TextItems",
              from item in textItems
              let contentXaml = XamlWriter.Save(item.Content)
              select
              new XElement("TextItem",
              new XElement("Left", InkCanvas.GetLeft(item)),
              new XElement("Top", InkCanvas.GetTop(item)),
              new XElement("Width", item.Width),
              new XElement("Height", item.Height),

              new XElement("ID", item.ID),
              new XElement("TextContent", item.TextContent.ToString()),
              new XElement("ItemFontFamily", item.ItemFontFamily.ToString()),
              new XElement("ItemFontSize", item.ItemFontSize.ToString()),
              new XElement("ItemForeground", item.ItemForeground.ToString()),

              new XElement("zIndex", Panel.GetZIndex(item)),
              new XElement("Content", contentXaml)
            ));
        }

        /// <summary>
        /// 根据item得到转动角度
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private RotateTransform ConvertObject(UIElement item)
        {
            // Returns null both when the render transform is not a RotateTransform (for example a
            // TransformGroup that holds a rotation) and on any exception. Callers treat null as an
            // angle of 0.
            try
            {
                return item.RenderTransform as RotateTransform;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// OffsetX and OffsetY are added to the stored position; for example, Left 100 with OffsetX
        /// 20 places the item at 120.
        /// </summary>
        private DesignerItem DeserializeDesignerItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            var item = new DesignerItem(id.ToString());
            // The new item takes the canvas's selection callback, the same one other callers have
            // to set on items they create.
            item.M_ItemSelect = ink.M_ItemSelect;
            item.Width = double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture);
            item.Height = double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture);
            InkCanvas.SetLeft(item, double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);
            item.ImgSourcePath = itemXML.Element("ImgSourcePath").Value;
            item.ImgEditPath = itemXML.Element("ImgEditPath").Value;
            item.ImgBrightNessValue = Convert.ToInt32(itemXML.Element("ImgBrightNessValue").Value, CultureInfo.InvariantCulture);
            item.ImgContrastValue = Convert.ToInt32(itemXML.Element("ImgContrastValue").Value, CultureInfo.InvariantCulture);

            // An empty string means no crop. Otherwise exactly four comma-separated invariant
            // numbers are expected; fewer than four makes the indexing below throw.
            if (itemXML.Element("CropRect").Value == "")
            {
                item.CropRect = Rect.Empty;
            }
            else
            {
                var rectlist = itemXML.Element("CropRect").Value.Split(',');

                double Left = Convert.ToDouble(rectlist[0], CultureInfo.InvariantCulture);
                double Top = Convert.ToDouble(rectlist[1], CultureInfo.InvariantCulture);
                double Width = Convert.ToDouble(rectlist[2], CultureInfo.InvariantCulture);
                double Height = Convert.ToDouble(rectlist[3], CultureInfo.InvariantCulture);


                Rect rect = new Rect(Left, Top, Width, Height);

                item.CropRect = rect;
            }


            // The shown image is loaded from ImgEditPath, not ImgSourcePath, so the edited version
            // appears on the board. Turning hit testing off lets mouse input go to the item
            // instead of the image.
            var content = new Image { Source = (ImageSource)new ImageSourceConverter().ConvertFromString(item.ImgEditPath), Stretch = Stretch.Fill, IsHitTestVisible = false };
            item.Content = content;

            return item;
        }

        private VideoItem DeserializeVideoItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            var item = new VideoItem
            {
                M_ItemSelect = ink.M_ItemSelect,
                ID = id,
                Width = double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture),
                Height = double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture)
            };
            InkCanvas.SetLeft(item, double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);
            item.VideoSourcePath = itemXML.Element("VideoSourcePath").Value;

            // new Uri throws for a relative path. The MediaElement stretches to fill the item's
            // saved size.
            var content = new MediaElement { Source = new Uri(item.VideoSourcePath), Stretch = Stretch.Fill };
            item.Content = content;

            return item;
        }

        private TextItem DeserializeTextItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            var item = new TextItem
            {
                M_ItemSelect = ink.M_ItemSelect,
                ID = id,
                Width = double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture),
                Height = double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture)
            };
            InkCanvas.SetLeft(item, double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);
            // At this point the text exists only in TextContent; the RichTextBox assigned as
            // content is created empty.
            item.TextContent = itemXML.Element("TextContent").Value;
            item.ItemFontFamily = new FontFamily(itemXML.Element("ItemFontFamily").Value);
            item.ItemFontSize = int.Parse(itemXML.Element("ItemFontSize").Value);
            var converter = new BrushConverter();
            item.ItemForeground = (Brush)converter.ConvertFromString(itemXML.Element("ItemForeground").Value);
            var content = new RichTextBox();
            item.Content = content;

            return item;
        }

        /// <summary>
        /// Strokes are cleared before the file is opened, so if the file cannot be opened the
        /// canvas ends up with no strokes. The finally block closes the stream whether or not the
        /// ink data could be read.
        /// </summary>
        private void OpenIsfFile(string fileName)
        {
            FileStream fs = null;
            ink.Strokes.Clear();
            fs = new FileStream(fileName, FileMode.Open);
            try
            {
                ink.Strokes = new StrokeCollection(fs);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Runs the action synchronously on the application dispatcher, or inline when there is no
        /// dispatcher. Any exception from the action is logged and swallowed, so the caller
        /// receives no failure signal.
        /// </summary>
        private void ExecuteOnUIThread(Action action)
        {
            try
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                if (dispatcher != null) { dispatcher.Invoke(action); }
                else { action(); }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #region Events

        /// <summary>
        /// 跳出摄像头点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cameraChaptureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resets the camera-image flag and calls M_Action_SetWindowsLayer(false) before
                // the capture window is opened.
                Constant.IsGetCameraImage = false;
                M_Action_SetWindowsLayer(false);
                // The stored position is the button's top-left corner in designCanvas coordinates
                // with 20 added to Y; a button at (300, 40) gives "300,60".
                System.Windows.Point pPanel = this.cameraChaptureButton.TransformToAncestor(designCanvas).Transform(new System.Windows.Point(0, 0));
                string strPosition = string.Empty;
                strPosition = string.Format("{0},{1}", pPanel.X, pPanel.Y + 20);

                string userDataPath = string.Empty;
                string iniFilePath = string.Empty;

                // The position is written only when both the per-user folder and microconfig.ini
                // already exist. When the folder is missing it is created, but nothing is written
                // on this click.
                userDataPath = string.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                if (Directory.Exists(userDataPath))
                {
                    iniFilePath = Path.Combine(userDataPath, "microconfig.ini");
                    if (File.Exists(iniFilePath))
                    {
                        OperateIniFile.WriteIniData("BlackBoardCfg", "CameraPosition", strPosition, iniFilePath);
                    }
                }
                else
                {
                    Directory.CreateDirectory(userDataPath);
                }
                // Any failure from here or the steps above is shown in a message box with the
                // exception text.
                AutofacLocator.Current.Resolve<MicroLecturerServer>().Show(6, "cameraCapture");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// 关闭摄像头采集窗口
        /// </summary>
        private void HideCameraCaptureForm()
        {
            // Replaces the progress callback with one that makes only an empty dispatcher call,
            // then asks the server to hide the camera form.
            mciroLecturerControlServer.M_Action_Progress = isOk =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                }));
            };
            mciroLecturerControlServer.HideCameraForm();
        }

        /// <summary>
        /// 黑板中创建一个新的图片控件，后台程序调用到时要在调用程序中进行设置M_ItemSelect
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="positionX"></param>
        /// <param name="positionY"></param>
        public void CreateImge(string filePath, int imgWidth, int imgHeight, double positionX, double positionY)
        {
            // Copies the file into _path before placing it, so the board uses its own copy. If a
            // file with that name already exists there, a 32-hex-digit Guid is appended, so
            // photo.png becomes photo_<32 hex digits>.png.
            string tempFilePath = Path.Combine(_path, Path.GetFileName(filePath)) ;
            if (File.Exists(tempFilePath))
            {
                tempFilePath = Path.Combine(_path, Path.GetFileNameWithoutExtension(filePath) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(filePath));
            }
            File.Copy(filePath, tempFilePath);
            ink.CreateImge(tempFilePath, null, imgWidth, imgHeight, positionX, positionY);
        }

        /// <summary>
        /// 黑板中创建一个新的文字控件
        /// </summary>
        /// <param name="text"></param>
        /// <param name="positionX"></param>
        /// <param name="positionY"></param>
        public void CreateText(string text, double positionX, double positionY)
        {
            ink.CreateText(text, 200, 60);

        }
        #endregion
        /// <summary>
        /// 删除控件，
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot of the selection so that removing children does not change
            // the sequence being looped over. SetTwoInkSameXmlData runs after each removal.
            foreach (DesignerItem item in ink.SelectedItems.ToList())
            {
                ink.Children.Remove(item);
                SetTwoInkSameXmlData();
            }
            BrdInkPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the crop overlay for the first selected picture and does nothing when none is
        /// selected. It hides the toolbar, then covers the screen with a mask 50 units taller than
        /// the screen, so the mask also reaches below the screen height.
        /// </summary>
        private void BtnSizeMin_Click(object sender, RoutedEventArgs e)
        {
            DesignerItem item = null;
            var itemlist = ink.SelectedItems.ToList();
            if (itemlist.Count > 0)
            {
                item = itemlist[0];
            }
            if (item != null)
            {
                M_Action_CropImage(ActionMessage.HidenToolbar);
                BrdInkPanel.Visibility = Visibility.Collapsed;
                mengban.Visibility = Visibility.Visible;
                mengban.Width = Constant.realFullScreenWidth;
                mengban.Height = Constant.realFullScreenHeight + 50;
                Canvas.SetLeft(mengban, 0);
                Canvas.SetTop(mengban, 0);
                int imgWidth;
                int imgHeight;
                // Only the pixel size is read here. The using block releases the file before the
                // crop control loads the same file.
                using (var img = System.Drawing.Image.FromFile(item.ImgSourcePath))
                {
                    imgWidth = img.Width;
                    imgHeight = img.Height;
                }

                double left = 0;
                double top = 0;
                //长等比例缩小，短做等比例拉伸
                // 得到绘制的区域大小
                if (imgHeight > Constant.imgMaxHeight)
                {
                    // Height is clamped first and width second, in integer arithmetic. With limits
                    // of 800 wide and 600 high, a 1200x900 image becomes 600*1200/900 = 800 by
                    // 600; the width check then sees 800, which is not above the limit, so the
                    // result stays 800x600.
                    imgWidth = Constant.imgMaxHeight * imgWidth / imgHeight;
                    imgHeight = Constant.imgMaxHeight;
                }
                if (imgWidth > Constant.imgMaxWidth)
                {
                    imgHeight = Constant.imgMaxWidth * imgHeight / imgWidth;
                    imgWidth = Constant.imgMaxWidth;
                }
                // Centres the crop control on the screen the same way InsertMedia centres new
                // items.
                left = (Constant.realFullScreenWidth - imgWidth) / 2;
                top = (Constant.realFullScreenHeight - imgHeight) / 2;
                imgCrop.Visibility = Visibility.Visible;
                imgCrop.Width = imgWidth;
                imgCrop.Height = imgHeight;
                Canvas.SetLeft(imgCrop, left);
                Canvas.SetTop(imgCrop, top);
                tishi.Visibility = Visibility.Visible;
                tishi.Text = "请在图片上框选裁剪保留区域";
                //之前保存是旋转角度 再次打开会出现图片的缩放 解决
                var transform =ConvertObject(item)==null?0: ConvertObject(item).Angle;
                // The crop control turns by the item's saved angle about its centre, so the
                // picture looks as it does on the board. A non-rotate transform counts as 0.
                TransformGroup transformGroup = new TransformGroup();
                RotateTransform rotateTransform = new RotateTransform(transform);
                transformGroup.Children.Add(rotateTransform);
                imgCrop.RenderTransformOrigin = new Point(0.5, 0.5);
                imgCrop.RenderTransform = transformGroup;
                imgCrop.SetImage(item.ImgSourcePath);
              
                //添加可以确定取消了裁剪控件
                if (imgCrop.CroppingAdorner != null)
                {
                    // Confirm is wired to Btn1_Click and cancel to btn4_Click, the same pair the
                    // OCR crop uses. Both buttons are added to the adorner collapsed.
                    var ok = new PanelButton();
                    ok.Click += Btn1_Click;
                    ok.Name = "btnOk";
                    ok.Style = Resources["CropOkButtonStyle"] as Style;
                    var cannle = new PanelButton();
                    cannle.Click += btn4_Click;
                    cannle.Name = "btnCannel";
                    cannle.Style = Resources["OcrCannelButtonStyle"] as Style;
                    ok.Visibility = Visibility.Collapsed;
                    cannle.Visibility = Visibility.Collapsed;
                    imgCrop.CroppingAdorner.AddControl(ok);
                    imgCrop.CroppingAdorner.AddControl(cannle);

                }
                // Passing the item's CropRect preselects the earlier crop area; an uncropped item
                // passes Rect.Empty.
                imgCrop.UpdateRectangle(item.CropRect);
            }
        }

        /// <summary>
        /// Returns a local path only for BitmapImage sources and null for any other source. A
        /// BitmapImage with no UriSource makes the LocalPath read throw.
        /// </summary>
        private string GetPath(Image image)
        {
            var bitmap = image.Source as BitmapImage;
            if (bitmap == null)
            {
                return null;
            }
            return bitmap.UriSource.LocalPath;
        }

        private void RootGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as BtnDelete_Click: snapshot the selection, remove each item, and resync
            // after each removal.
            foreach (DesignerItem item in ink.SelectedItems.ToList())
            {
                ink.Children.Remove(item);
                SetTwoInkSameXmlData();
            }



            BrdInkPanel.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Cancel handler shared by the picture crop and OCR crop overlays. Each visible overlay is
        /// reset and hidden together with the mask and hint, and the toolbar is shown again.
        /// </summary>
        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            //裁剪图片复原
            if (imgCrop.Visibility == Visibility.Visible)
            {
                DesignerItem item = null;
                var itemlist = ink.SelectedItems.ToList();
                if (itemlist.Count > 0)
                {
                    item = itemlist[0];
                }
                imgCrop.ReSet();
                imgCrop.Visibility = Visibility.Collapsed;
                mengban.Visibility = Visibility.Collapsed;
                tishi.Visibility = Visibility.Collapsed;
                M_Action_CropImage(ActionMessage.ShowToolbar);
                // Reselects the first selected picture through its callback with (true, 1). If
                // nothing is selected, item is null and this call throws.
                item.M_ItemSelect(true, 1);
            }
            // OCR裁剪图片的复原
            if (imgOcrCrop.Visibility == Visibility.Visible)
            {
                // The OCR crop control and its adorner's confirm button are enabled again before
                // the reset, so the next OCR crop starts usable.
                imgOcrCrop.IsEnabled=true;
                imgOcrCrop.CroppingAdorner._btnOk.IsEnabled =true;
             
                imgOcrCrop.ReSet();
                imgOcrCrop.Visibility = Visibility.Collapsed;
                mengban.Visibility = Visibility.Collapsed;
                tishi.Visibility = Visibility.Collapsed;
                M_Action_CropImage(ActionMessage.ShowToolbar);
            }
        }
    }
}
