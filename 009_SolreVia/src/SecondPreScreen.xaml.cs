/*
 * Shows one courseware page on the extended (non-primary) monitor, in a window sized from that
 * monitor's bounds. Ink strokes come from "{page}.isf" and image, video and text items from
 * "{page}.xml" under Constant.designInkPath, drawn over a tiled grid brush whose colours follow
 * the page's background type. The public methods mirror edits made elsewhere: each finds children
 * of the ink canvas by type and ID string, then raises, moves, resizes, updates, plays or removes
 * them. Dragging the edges of grd resizes it inside the window, and the resulting geometry is
 * written back to the shared Constant fields. Closing the window invokes M_Action_CloseWin, stops
 * and removes every child, and clears Constant.wSecondPreScreen.
 */
using System;
using System.Linq;
using System.Windows.Ink;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using SolreVia.CustomControls;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Common.Helper;
using System.Windows.Input;
using SolreVia.Enum;
using System.IO;

namespace SolreVia
{
    /// <summary>
    /// SecondPreScreen.xaml 的交互逻辑
    /// </summary>
    public partial class SecondPreScreen : Window
    {
        /// <summary>
        /// Called from OnClosed with true, before the children are removed; it is invoked without a
        /// null check, so it has to be assigned before the window can close.
        /// </summary>
        public Action<bool> M_Action_CloseWin;
        #region 变量
        /// <summary>
        /// Starts at 1. LoadPageData and LoadPageXmlData build file names from this value and do
        /// nothing for 0 or negative pages.
        /// </summary>
        private int _curPage = 1;//课件当前页
        /// <summary>
        /// Rebuilt on every RefreshInkBackground call and assigned to ink.Background.
        /// </summary>
        private DrawingBrush _gridBrush;//网格背景
        #endregion

        /// <summary>
        /// 背景色类型
        /// </summary>
        private BackgroundColorType pageBackGroundColor;

        #region 属性
        /// <summary>
        /// Setting this only stores the value; the grid is repainted only when RefreshInkBackground
        /// runs.
        /// </summary>
        public BackgroundColorType PageBackGroundColor
        {
            get
            {
                return pageBackGroundColor;
            }
            set
            {
                pageBackGroundColor = value;
            }
        }
        #endregion 

        public SecondPreScreen()
        {
            InitializeComponent();

            // The composition target exists only once the HWND has been created, so the render
            // mode is switched here instead of in the constructor body.
            this.SourceInitialized += (s, ev) =>
            {
                var a = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                if (a != null)
                {
                    System.Windows.Interop.HwndTarget target = a.CompositionTarget;
                    if (target != null)
                        target.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;//软件渲染模式
                }
            };

            double newPreScreenWidth = 0;
            double newPsreScreenHeight = 0;

            double primaryMonitorWidth = SystemParameters.PrimaryScreenWidth;
            double PrimaryMonitorHeight = SystemParameters.PrimaryScreenHeight;

            double leftMonitorLeft = SystemParameters.VirtualScreenLeft;//扩展屏幕左边标记原点
            double leftMonitorTop = SystemParameters.VirtualScreenTop;//扩展屏幕上边标记原点

            double wholeScreenWidth = SystemParameters.VirtualScreenWidth;//全部屏幕的宽度
            double wholeScreenHeight = SystemParameters.VirtualScreenHeight;//全部屏幕的高度

            // Needs at least two monitors, because index 1 is read when index 0 is primary.
            // Whichever of the first two screens is not primary supplies the pixel size used
            // below.
            if (System.Windows.Forms.Screen.AllScreens[0].Primary)
            {
                newPreScreenWidth = System.Windows.Forms.Screen.AllScreens[1].Bounds.Width;
                newPsreScreenHeight = System.Windows.Forms.Screen.AllScreens[1].Bounds.Height;
            }
            else
            {
                newPreScreenWidth = System.Windows.Forms.Screen.AllScreens[0].Bounds.Width;
                newPsreScreenHeight = System.Windows.Forms.Screen.AllScreens[0].Bounds.Height;
            }


            // The virtual screen width minus the primary width, both in WPF units, gives the
            // extended screen's width in the same units.
            var extendMonitorWidth = wholeScreenWidth - primaryMonitorWidth;

            //计算扩展屏幕缩放比例
            Constant.ExtendScreenDpi = (float)(extendMonitorWidth / newPreScreenWidth);

            // Scales the pixel height by the same ratio. In the example, 1440 * 0.5 = 720, so the
            // window becomes 1280x720.
            var height = newPsreScreenHeight * Constant.ExtendScreenDpi;

            newPreScreenWidth = extendMonitorWidth;
            newPsreScreenHeight = height;

            this.Width = newPreScreenWidth;
            this.Height = newPsreScreenHeight;
            this.grd.Width = this.Width;
            this.grd.Height = this.Height;

            // Gives grd explicit Canvas coordinates, so that Canvas.GetLeft and GetTop in
            // resizer_Resize return numbers rather than NaN.
            SetGridPosition(0, 0);

            // The grid canvas and the ink canvas are made 5% larger than the window in both
            // directions, e.g. 1280 * 1.05 = 1344 wide.
            gridCanvas.Width = newPreScreenWidth * 1.05;
            gridCanvas.Height = newPsreScreenHeight * 1.05;

            this.ink.Width = newPreScreenWidth * 1.05;
            this.ink.Height = newPsreScreenHeight * 1.05;

            //打开时禁止默认手写编辑模式
            ink.EditingMode = InkCanvasEditingMode.None;
            ink.isCanEdit = false;

            // Edge drags on grd are reported through the Resize event to resizer_Resize, which
            // clamps the new size and position.
            ControlResizer resizer = new ControlResizer(this.grd, new Thickness(20), 60, null);
            resizer.Resize += new EventHandler<ControlResizeEventArgs>(resizer_Resize);

            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Closed += OnClosed;

        }
        /// <summary>
        /// 窗体加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ExScreenMessageTransfer.GetInstance().SendNotSupportMoveWindow(this, false);
        }
        /// <summary>
        /// 禁止Win+Shift+左右方向键移动窗口
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keyboard.Modifiers gives the live modifier state, so the check works no matter which
            // modifier was pressed first.
            ModifierKeys modifiers = Keyboard.Modifiers;
            if (modifiers.HasFlag(ModifierKeys.Windows) && modifiers.HasFlag(ModifierKeys.Shift) && (e.Key == Key.Right || e.Key == Key.Left))
            {
                // Marking the event handled skips base.OnKeyDown, so that key combination stops at
                // the window.
                e.Handled = true;
            }
            else
            {
                //窗体层不截获，子控件始终可以获得消息事件
                base.OnKeyDown(e);
            }
        }
        /// <summary>
        /// 窗体窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosed(object sender, EventArgs e)
        {
            // Order matters here: the callback runs first, then RemoveItem stops and removes the
            // videos, and last the global reference is cleared so other code no longer reaches
            // this closed window.
            this.M_Action_CloseWin(true);
            this.RemoveItem();
            Constant.wSecondPreScreen = null;
        }
        /// <summary>
        /// 窗体加载时事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the application-wide background type as the starting value, before any page
            // file has been loaded.
            pageBackGroundColor = Constant.backgroundColor;
            RefreshInkBackground();
        }



        /// <summary>
        /// 刷新窗口背景颜色
        /// </summary>
        public void RefreshInkBackground()
        {
            // These defaults match the White case, so any enum value not listed in the switch is
            // drawn as white.
            Color fillColor = (Color)ColorConverter.ConvertFromString("#F7F7F7");
            Color borderColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
            // An alpha of 25 gives a faint cell outline: black on the light fill, white on the
            // dark fills.
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(25, 0, 0, 0)), 1.0);
            switch (pageBackGroundColor)
            {
                case BackgroundColorType.White:
                    fillColor = (Color)ColorConverter.ConvertFromString("#F7F7F7");
                    borderColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
                    pen = new Pen(new SolidColorBrush(Color.FromArgb(25, 0, 0, 0)), 1.0);
                    break;
                case BackgroundColorType.Black:
                    fillColor = (Color)ColorConverter.ConvertFromString("#191F23");
                    borderColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
                    pen = new Pen(new SolidColorBrush(Color.FromArgb(25, 255, 255, 255)), 1.0);
                    break;
                case BackgroundColorType.Green:
                    fillColor = (Color)ColorConverter.ConvertFromString("#17433D");
                    borderColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
                    pen = new Pen(new SolidColorBrush(Color.FromArgb(25, 255, 255, 255)), 1.0);
                    break;
                default:
                    break;
            }

            // Integer division of the primary screen's working-area width. Example: 1920 / 3 =
            // 640, so each tile is 640x62 with a 1-unit outline.
            double width = System.Windows.Forms.SystemInformation.WorkingArea.Width / 3;
            _gridBrush = new DrawingBrush(new GeometryDrawing(
                                new SolidColorBrush(fillColor),
                                pen,
                                new RectangleGeometry(new Rect(0, 0, width, 62))));
            // With Stretch.None and an Absolute viewport, the tile keeps the size of 640x62 units
            // however large the ink canvas is, and it repeats across the canvas.
            _gridBrush.Stretch = Stretch.None;
            _gridBrush.TileMode = TileMode.Tile;
            _gridBrush.Viewport = new Rect(0, 0, width, 62);
            _gridBrush.ViewportUnits = BrushMappingMode.Absolute;
            ink.Background = _gridBrush;
            // Forces a layout pass so the new brush appears at once.
            ink.UpdateLayout();
        }




        /// <summary>
        /// 窗口缩放移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resizer_Resize(object sender, ControlResizeEventArgs e)
        {
            // A null LeftDirection means no horizontal edge is being dragged. True means the left
            // edge and false means the right edge; the same scheme holds for TopDirection.
            if (e.LeftDirection.HasValue)
            {
                // The change is added to the width in both cases. Sizes at or below MinWidth are
                // ignored entirely, with no clamping.
                var width = grd.Width + e.HorizontalChange;
                if (width > grd.MinWidth)
                {
                    if (e.LeftDirection.Value)//左边缩放 则实际上宽度减小 宽度=原有宽度 - 移动的距离  而均增加 即：left = Left  + e.HorizontalChange !
                    {
                        var oldLeft = Canvas.GetLeft(grd);
                        // The left edge moves by the opposite amount, so the right edge stays put.
                        // Example: left 100, width 500, change 30 gives left 70 and width 530.
                        Canvas.SetLeft(grd, oldLeft - e.HorizontalChange);
                        grd.Width = width;

                        // Once the left edge is past 0 it is pinned at 0, and only a width larger
                        // than the whole window is cut back to the window width.
                        if (Canvas.GetLeft(grd) < 0)//左边界不允许超出屏幕。
                        {
                            Canvas.SetLeft(grd, 0);
                            if (width > this.Width)
                            {
                                grd.Width = this.Width;//新宽度不能超过屏幕的实际宽度
                            }
                        }
                    }
                    else//右边缩放 则 left不改变 上 = 左坐标 + 变化的宽度
                    {
                        //右边界允许放超出屏幕吗。允许不大于的时候。
                        if (Canvas.GetLeft(grd) + width <= this.Width)
                            grd.Width = width;
                    }
                }
            }
            // Vertical handling mirrors the horizontal case, including the MinHeight gate and the
            // top clamp at 0.
            if (e.TopDirection.HasValue)
            {
                var height = grd.Height + e.VerticalChange;
                Console.WriteLine("变化长度：" + height.ToString());
                if (height > grd.MinHeight)
                {
                    if (e.TopDirection.Value)//上边缩放
                    {
                        Console.WriteLine("位置变化：" + (Canvas.GetTop(grd) - e.VerticalChange).ToString());
                        Canvas.SetTop(grd, Canvas.GetTop(grd) - e.VerticalChange);
                        grd.Height = height;

                        if (Canvas.GetTop(grd) < 0)//上边界不允许超出屏幕。
                        {
                            Canvas.SetTop(grd, 0);


                            if (height > this.Height)
                            {
                                grd.Height = this.Height;//新高度不能超过屏幕的实际高度
                            }
                        }
                    }
                    else//下边缩放 则 top不改变
                    {
                        // Uses a strict < here, whereas the right edge uses <=, so the bottom edge
                        // can never sit exactly on the window's bottom.
                        if (Canvas.GetTop(grd) + height < this.Height)
                            grd.Height = height;
                    }
                }
            }
            // Runs after every Resize event, even when the change was rejected, so the Constant
            // values always reflect grd's current geometry.
            Constant.DesigenPanelGridWith = grd.Width;
            Constant.DesigenPanelGridHeight = grd.Height;
            Constant.DesigenPanelGridLeft = Canvas.GetLeft(grd);
            Constant.DesigenPanelGridTop = Canvas.GetTop(grd);

        }

        #region 设置区域公共方法


        /// <summary>
        /// 设置展台区域位置
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        public void SetGridPosition(double left, double top)
        {
            // Sets the Canvas attached properties, which take effect only while grd sits inside a
            // Canvas.
            Canvas.SetLeft(grd, left);
            Canvas.SetTop(grd, top);
        }

        #endregion

        /// <summary>
        /// 获取或写入课件当前页
        /// </summary>
        public int CurrentPageNum
        {
            // Plain storage with no range check; callers set it before calling LoadPageData.
            get { return this._curPage; }
            set { this._curPage = value; }
        }

        /// <summary>
        ///  加载课件页面数据
        /// </summary>
        public void LoadPageData()
        {
            try
            {
                // For page 3 the files are "3.isf" and "3.xml" in Constant.designInkPath. If
                // either file is missing, that part is skipped and what is already shown for it is
                // kept.
                if (this._curPage > 0)
                {
                    string fileName = System.IO.Path.Combine(Constant.designInkPath, this._curPage.ToString() + ".isf");
                    string xmlFileName = System.IO.Path.Combine(Constant.designInkPath, this._curPage.ToString() + ".xml");
                    if (System.IO.File.Exists(fileName))
                    {
                        this.OpenIsfFile(fileName);
                    }
                    if (System.IO.File.Exists(xmlFileName))
                    {
                        this.OpenXmlFile(xmlFileName);
                    }
                    // Runs after OpenXmlFile, which may have set pageBackGroundColor from the
                    // page, so the grid shows that page's colours.
                    RefreshInkBackground();
                }

            }
            catch (Exception ex)
            {
                // Any failure from the XML parsing is logged here. The background is still
                // repainted with whatever colour was stored last.
                LogHelper.Error(ex);
                RefreshInkBackground();
            }

        }


        /// <summary>
        ///  加载课件页面数据
        /// </summary>
        public void LoadPageXmlData()
        {
            // Same as LoadPageData but leaves the ink strokes alone. Errors here are swallowed
            // without logging.
            try
            {
                if (this._curPage > 0)
                {
                    string xmlFileName = System.IO.Path.Combine(Constant.designInkPath, this._curPage.ToString() + ".xml");
                    if (System.IO.File.Exists(xmlFileName))
                    {
                        this.OpenXmlFile(xmlFileName);
                    }
                    RefreshInkBackground();
                }

            }
            catch
            {
                RefreshInkBackground();
            }

        }



        private void OpenIsfFile(string fileName)
        {
            System.IO.FileStream fs = null;
            try
            {
                // Strokes are cleared before the file is opened, so a file that cannot be read
                // leaves the canvas with no strokes instead of the previous page's strokes.
                this.ink.Strokes.Clear();
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                // Replaces the whole collection with strokes decoded from the ISF stream.
                this.ink.Strokes = new StrokeCollection(fs);
            }
            catch
            {
            }
            finally
            {
                // The stream is closed in finally whether or not decoding succeeded; errors
                // themselves are swallowed by the empty catch.
                if (fs != null) fs.Close();
            }
        }

        private void OpenXmlFile(string fileName)
        {
            XElement doc = XElement.Load(fileName);
            if (doc == null) return;
            // RemoveItem stops and releases videos before Children.Clear drops whatever is left.
            this.RemoveItem();
            this.ink.Children.Clear();
            // Items are added in this order: images, then videos, then text. Later children are
            // drawn on top, so text is above video and video is above images.
            foreach (XElement i in doc.Elements("DesignerItems").Elements("DesignerItem"))
            {
                Guid id = new Guid(i.Element("ID").Value);
                DesignerItem item = DeserializeDesignerItem(i, id, 0, 0);
                ink.Children.Add(item);

                // The angle is parsed with the invariant culture, e.g. "12.5", and set as a
                // rotation on the item.
                var angle = double.Parse(i.Element("Angle").Value, CultureInfo.InvariantCulture);
                item.RenderTransform = new RotateTransform(0);
                (item.RenderTransform as RotateTransform).Angle = angle;


            }
            foreach (XElement i in doc.Elements("VideoItems").Elements("VideoItem"))
            {
                Guid id = new Guid(i.Element("ID").Value);
                VideoItem item = DeserializeVideoItem(i, id, 0, 0);
                ink.Children.Add(item);
            }
            // A missing ID, Width or other child element makes .Value throw. That exception
            // reaches the catch in LoadPageData or LoadPageXmlData and ends the load at that
            // point.
            foreach (XElement i in doc.Elements("TextItems").Elements("TextItem"))
            {
                Guid id = new Guid(i.Element("ID").Value);
                TextItem item = DeserializeTextItem(i, id, 0, 0);
                this.ink.Children.Add(item);
            }

            // Finds the enum key whose string in Constant.colorValues equals the first Background
            // element's text. If nothing matches, FirstOrDefault yields a default pair and its Key
            // is the enum's default value.
            this.pageBackGroundColor = Constant.colorValues.FirstOrDefault(p => p.Value == doc.Elements("Background").FirstOrDefault().Value).Key;
            this.ink.InvalidateVisual();
        }


        /// <summary>
        /// 反序列化图片对象
        /// </summary>
        /// <param name="itemXML"></param>
        /// <param name="id"></param>
        /// <param name="OffsetX"></param>
        /// <param name="OffsetY"></param>
        /// <returns></returns>
        private DesignerItem DeserializeDesignerItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            // OffsetX and OffsetY are added to the stored Left and Top; OpenXmlFile always passes
            // 0, so items appear at their saved positions.
            DesignerItem item = new DesignerItem(id.ToString());

            item.Width = Double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture);
            item.Height = Double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture);
            InkCanvas.SetLeft(item, Double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, Double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);


            item.ImgSourcePath = itemXML.Element("ImgSourcePath").Value;
            item.ImgEditPath = itemXML.Element("ImgEditPath").Value;
            item.ImgBrightNessValue = Convert.ToInt32(itemXML.Element("ImgBrightNessValue").Value, CultureInfo.InvariantCulture);//亮度值
            item.ImgContrastValue = Convert.ToInt32(itemXML.Element("ImgContrastValue").Value, CultureInfo.InvariantCulture);//图片对比度值
            // CropRect is stored as "x,y,width,height" in invariant culture. "10,20,300,200"
            // becomes Rect(10, 20, 300, 200), and an empty string becomes Rect.Empty.
            if (itemXML.Element("CropRect").Value == "")
            {
                item.CropRect = Rect.Empty;
            }
            else
            {
                var valueArry = itemXML.Element("CropRect").Value.Split(',');
                var x = Convert.ToDouble(valueArry[0], CultureInfo.InvariantCulture);
                var y = Convert.ToDouble(valueArry[1], CultureInfo.InvariantCulture);
                var width = Convert.ToDouble(valueArry[2], CultureInfo.InvariantCulture);
                var height = Convert.ToDouble(valueArry[3], CultureInfo.InvariantCulture);

                var rec = new System.Windows.Rect(x, y, width, height);
                item.CropRect = rec;
            }

            // The edited image path, not ImgSourcePath, is what is shown. Stretch.Fill makes it
            // fill the item, and IsHitTestVisible = false lets clicks reach the item rather than
            // the image.
            var content = new Image { Source = (ImageSource)new ImageSourceConverter().ConvertFromString(item.ImgEditPath), Stretch = Stretch.Fill, IsHitTestVisible = false };
            item.Content = content;
            return item;
        }


        /// <summary>
        /// 反序列化视频对象
        /// </summary>
        /// <param name="itemXML"></param>
        /// <param name="id"></param>
        /// <param name="OffsetX"></param>
        /// <param name="OffsetY"></param>
        /// <returns></returns>
        private VideoItem DeserializeVideoItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            VideoItem item = new VideoItem()
            {
                ID = id,
                Width = Double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture),
                Height = Double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture),
            };
            InkCanvas.SetLeft(item, Double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, Double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);

            item.VideoSourcePath = itemXML.Element("VideoSourcePath").Value;
            // new Uri(string) needs an absolute URI or file path; a relative value throws, and the
            // load is then ended by the caller's catch.
            var content = new MediaElement { Source = new Uri(item.VideoSourcePath), Stretch = Stretch.Fill };
            item.Content = content;
            return item;
        }

        /// <summary>
        /// 反序列化文本对象
        /// </summary>
        /// <param name="itemXML"></param>
        /// <param name="id"></param>
        /// <param name="OffsetX"></param>
        /// <param name="OffsetY"></param>
        /// <returns></returns>
        private TextItem DeserializeTextItem(XElement itemXML, Guid id, double OffsetX, double OffsetY)
        {
            TextItem item = new TextItem()
            {
                ID = id,
                Width = Double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture),
                Height = Double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture),

            };
            InkCanvas.SetLeft(item, Double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + OffsetX);
            InkCanvas.SetTop(item, Double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + OffsetY);


            item.TextContent = itemXML.Element("TextContent").Value;
            item.ItemFontFamily = new FontFamily(itemXML.Element("ItemFontFamily").Value);
            // The font size must be a whole number; a value such as "14.5" fails int.Parse.
            item.ItemFontSize = int.Parse(itemXML.Element("ItemFontSize").Value);

            BrushConverter b = new BrushConverter();
            // BrushConverter accepts strings such as "#FF000000" or named colours like "Red".
            item.ItemForeground = (Brush)b.ConvertFromString(itemXML.Element("ItemForeground").Value);
            // The text is kept in TextContent and the other Item properties, while the RichTextBox
            // placed as content starts empty.
            var content = new RichTextBox();
            item.Content = content;
            return item;
        }

        /// <summary>
        /// 选取某个文件 提升z_index
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="type">0 文本，1图片，2视频</param>
        public void SelectItem(string itemId, int type)
        {
            // Text and video items are matched by their Guid ID's ToString(), which uses the
            // lowercase hyphenated form; image items are matched by their ID string as stored.
            switch (type)
            {
                case 0://文字
                    for (int i = 0; i < ink.Children.Count; i++)
                    {
                        UIElement element = ink.Children[i];
                        if (element is TextItem)
                        {
                            TextItem colorObject = (TextItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                // Removing an element and adding it again moves it to the end of
                                // Children, which draws it above every other child. After the move
                                // the loop continues over the shifted indices.
                                ink.Children.Remove(colorObject);
                                ink.Children.Add(colorObject);
                            }
                        }
                    }
                    break;
                case 1://图片
                    for (int i = 0; i < ink.Children.Count; i++)
                    {
                        UIElement element = ink.Children[i];
                        if (element is DesignerItem)
                        {
                            DesignerItem colorObject = (DesignerItem)element;
                            if (colorObject.ID == itemId)
                            {
                                ink.Children.Remove(colorObject);
                                ink.Children.Add(colorObject);
                            }
                        }
                    }
                    break;
                case 2://视频
                    for (int i = 0; i < ink.Children.Count; i++)
                    {
                        UIElement element = ink.Children[i];
                        if (element is VideoItem)
                        {
                            VideoItem colorObject = (VideoItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                ink.Children.Remove(colorObject);
                                ink.Children.Add(colorObject);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 选取某个文件 修改坐标
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="type">0 文本，1图片，2视频</param>
        /// <param name="left">左坐标</param>
        /// <param name="top">上坐标</param>
        public void UpdateItemPosition(string itemId, int type, double left, double top)
        {
            switch (type)
            {
                case 0://文字
                    // Every element with a matching ID is moved, since the loop does not stop at
                    // the first match.
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is TextItem)
                        {
                            TextItem colorObject = (TextItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                InkCanvas.SetLeft(colorObject, left);
                                InkCanvas.SetTop(colorObject, top);
                            }
                        }
                    }
                    break;
                case 1://图片
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is DesignerItem)
                        {
                            DesignerItem colorObject = (DesignerItem)element;
                            if (colorObject.ID == itemId)
                            {
                                InkCanvas.SetLeft(colorObject, left);
                                InkCanvas.SetTop(colorObject, top);
                            }
                        }
                    }
                    break;
                case 2://视频
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is VideoItem)
                        {
                            VideoItem colorObject = (VideoItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                InkCanvas.SetLeft(colorObject, left);
                                InkCanvas.SetTop(colorObject, top);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 选取某个文件 修改宽高
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="type">0 文本，1图片，2视频</param>
        public void UpdateItemSize(string itemId, int type, double width, double height)
        {
            switch (type)
            {
                case 0://文字
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is TextItem)
                        {
                            TextItem colorObject = (TextItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                // For text only one dimension changes per call: width 0 means set
                                // the height, and height 0 means set the width. Example: (0, 40)
                                // sets Height to 40. If both are nonzero nothing changes; if both
                                // are 0 both become 0.
                                if (width == 0)
                                {
                                    colorObject.Height = height;
                                }
                                if (height == 0)
                                {
                                    colorObject.Width = width;
                                }
                            }
                        }
                    }
                    break;
                case 1://图片
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is DesignerItem)
                        {
                            DesignerItem colorObject = (DesignerItem)element;
                            if (colorObject.ID == itemId)
                            {
                                colorObject.Width = width;
                                colorObject.Height = height;
                            }
                        }
                    }
                    break;
                case 2://视频
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is VideoItem)
                        {
                            VideoItem colorObject = (VideoItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                colorObject.Width = width;
                                colorObject.Height = height;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 视频播放的记录
        /// </summary>
        /// <param name="itemId">视频ID</param>
        /// <param name="isPlay">是否播放</param> 
        public void VideoItemPlay(string itemId, bool isPlay)
        {
            // A null or empty ID does nothing; otherwise the play state is passed to each video
            // whose ID matches.
            if (!String.IsNullOrEmpty(itemId))
            {
                foreach (UIElement element in ink.Children)
                {
                    if (element is VideoItem)
                    {
                        VideoItem colorObject = (VideoItem)element;
                        if (colorObject.ID.ToString() == itemId)
                        {
                            colorObject.Play(isPlay);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 调整视频播放的进度
        /// </summary>
        /// <param name="itemId">视频ID</param>
        /// <param name="position">播放的位置</param> 
        public void VideoItemPlayUpdatePosition(string itemId, double position)
        {
            // Position is handed unchanged to VideoItem.UpdatePlayPosition for each matching
            // video.
            if (!String.IsNullOrEmpty(itemId))
            {
                foreach (UIElement element in ink.Children)
                {
                    if (element is VideoItem)
                    {
                        VideoItem colorObject = (VideoItem)element;
                        if (colorObject.ID.ToString() == itemId)
                        {
                            colorObject.UpdatePlayPosition(position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新文字内容
        /// </summary>
        /// <param name="itemId">文本ID</param>
        /// <param name="textContent">文本内容</param>
        /// <param name="foreground">文本颜色</param>
        /// <param name="fontSize">文本字体大小</param>
        /// <param name="fontFamily">文字字体</param>
        public void TextItemUpdate(string itemId, string textContent, Brush foreground, int fontSize, FontFamily fontFamily)
        {
            try
            {
                foreach (UIElement element in ink.Children)
                {
                    if (element is TextItem)
                    {
                        TextItem colorObject = (TextItem)element;
                        if (colorObject.ID.ToString() == itemId)
                        {
                            colorObject.TextContent = textContent;
                            colorObject.ItemForeground = foreground;
                            colorObject.ItemFontSize = fontSize;
                            colorObject.ItemFontFamily = fontFamily;
                            // UpdateItem runs after all four properties are set, so the item
                            // refreshes once with the complete new values.
                            colorObject.UpdateItem();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while updating are logged and do not propagate to the caller.
                LogHelper.Error(ex);
            }
        }


        /// <summary>
        /// 选取某个文件 删除文件
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="type">0 文本，1图片，2视频</param>
        public void ItemRmove(string itemId, int type)
        {
            switch (type)
            {
                case 0://文字
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is TextItem)
                        {
                            TextItem colorObject = (TextItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                ink.Children.Remove(colorObject);
                                // Only the first match is removed; the break ends the foreach
                                // right after the collection it was iterating has changed.
                                break;
                            }
                        }
                    }
                    break;
                case 1://图片
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is DesignerItem)
                        {
                            DesignerItem colorObject = (DesignerItem)element;
                            if (colorObject.ID == itemId)
                            {
                                ink.Children.Remove(colorObject);
                                break;
                            }
                        }
                    }
                    break;
                case 2://视频
                    foreach (UIElement element in ink.Children)
                    {
                        if (element is VideoItem)
                        {
                            VideoItem colorObject = (VideoItem)element;
                            if (colorObject.ID.ToString() == itemId)
                            {
                                // Videos are removed through VideoItem.Remove rather than by
                                // taking them out of Children directly.
                                colorObject.Remove();
                                break;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void btnMenbanClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closed, so OnClosed runs the callback and the cleanup.
            this.Close();
        }

        /// <summary>
        /// 移除课件中的全部子对象
        /// </summary>
        public void RemoveItem()
        {
            // Walking from the end means each removal shifts only indices that have already been
            // visited.
            for (int i = ink.Children.Count - 1; i >= 0; i--)
            {
                // Skips an index that is no longer valid when an earlier step removed more than
                // one child.
                if (i >= ink.Children.Count) continue;
                var element = ink.Children[i];
                if (element is VideoItem)
                {
                    VideoItem colorObject = (VideoItem)element;
                    
                    // The content was set to a MediaElement in DeserializeVideoItem. Playback is
                    // stopped and the source and media are released before the item removes
                    // itself.
                    MediaElement media = colorObject.Content as MediaElement;
                    media.Stop();
                    media.Source = null;
                    media.Close();
                    colorObject.Remove();

                }
                else      
                {
                    ink.Children.Remove(element);
                }
            }

        }

    }
}
