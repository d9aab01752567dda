/*
 * Runs a whiteboard panel: an ink canvas that can be switched between pen, eraser and plain
 * pointer modes, and whose pages are stored as files. Each page is saved under its number in the
 * folder given to SetPath, as a stroke file "N.isf", an item file "N.xml" and a snapshot "N.png".
 * The page buttons first save the page being left, then move the index through LoadPageIndex,
 * which keeps it in range, and then reload with LoadPageData. The constructor reads the background
 * choice from the ini file into Constant and applies it. The current page, page count and panel
 * layout are also copied into Constant for other code to read. SetPath must come before any save
 * or load, because every file name is built from _path.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using SolreVia;
using SolreVia.Common;
using SolreVia.Common.Helper;
using SolreVia.Common.MobileFileUpload;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.ViewModel.PanelModel;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Timer = System.Windows.Forms.Timer;
using WindowState = System.Windows.WindowState;

namespace SolreVia.UserControls
{
    public partial class DesigenPanelControl : System.Windows.Controls.UserControl, IShowDownloadLoading
    {
        /// <summary>
        /// Folder holding the page files. It is combined with the page number, so page 3 maps to
        /// "3.isf", "3.xml" and "3.png" here.
        /// </summary>
        private string _path;
        /// <summary>
        /// Current page, counted from 1. LoadPageIndex keeps it between 1 and _totalPage.
        /// </summary>
        private int _curPage;
        /// <summary>
        /// Number of pages. The constructor sets it to 1 and AddPageButton_PreviewMouseUp raises it
        /// by one for each new page.
        /// </summary>
        private int _totalPage;
        /// <summary>
        /// Pen width and colour from the last SetPenStatus call, used to build the canvas drawing
        /// attributes.
        /// </summary>
        private double _pencilLine;
        private System.Windows.Media.Color _pencilColor;


        //定义几个事件
        public Action<bool> M_Action_StylusButtonDown;
        public Action<bool> M_Action_StylusButtonUp;
        /// <summary>
        /// Invoked with false by CollapsePannel. The null check there makes a missing subscriber
        /// harmless.
        /// </summary>
        public Action<bool> M_Action_Progress;
        public Action<bool> M_Action_SetWindowsLayer;
        public Action<double> M_Action_SizeChane;
        public Action<bool> M_Action_Eraser;
        public Action<bool> M_Action_ClosePanel;
        public Action<bool> M_Action_SetExtendScreen;
        public Action<bool, string> M_Action_OpenUserLogin;
        public Action<ActionMessage> M_Action_CropImage;

        MciroLecturerControlServer mciroLecturerControlServer = new MciroLecturerControlServer();
        /// <summary>
        /// Its DelayDeal call and M_Action_DelayDeal callback run ShowSecondScreen after each page
        /// change.
        /// </summary>
        DesigenPanelServer designPanelServer = new DesigenPanelServer();

        /// <summary>
        /// Tiled ruled background built by RefreshInkBackground and assigned to ink.Background.
        /// </summary>
        private DrawingBrush _gridBrush;
        public Cursor penCursor;

        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private ImgEditModel imgEditModel;

        /// <summary>
        /// Counts how many times the control has become visible. Only the first time does
        /// BackgroundColorChange get true.
        /// </summary>
        private int visibleTime = 0;
        private bool _isExpand = false;
        private int sameTimesOfResultData = 0;
        private string oldResultData = "";

        private Dictionary<int, string> audioDevices = new Dictionary<int, string>();
        private Dictionary<NAudio.CoreAudioApi.MMDevice, int> deviceVolume = new Dictionary<NAudio.CoreAudioApi.MMDevice, int>();

        private VolumeMonitor volumeMonitor1;
        private Timer timer1;
        private WaveIn waveSource;
        private WaveFileWriter writer;
        private bool isRecord;
        private string recordAudioFilePath = string.Empty;
        private Stroke CopyStroke;
        private DrawingAttributes drawAttr;
        private float stylusPressure;
        private bool isStylusDown;
        private bool isStylusUp;
        private Point endPoint = new Point(0, 0);
        public AbstractPanelModel _panelModel;
        #region constructor -------------------------------------------------------

        #region 音频选项卡 添加滚动条显示隐藏功能
        private Point? dragStartPoint = null;
        private Point _clickPosition;
        private bool isDoubleClick = false;
        #endregion
        /// <summary>
        /// Starts hidden with one page, sizes the canvases, hooks up resizing and applies the
        /// background colour read from the ini file.
        /// </summary>
        public DesigenPanelControl()
        {
            // Any exception during setup is caught and ignored, so the steps after the failing one
            // are skipped without notice.
            try
            {
                InitializeComponent();
                // Starts hidden. The IsVisibleChanged handler added at the end reacts when the
                // control is first shown.
                this.Visibility = Visibility.Hidden;
                _totalPage = 1;
                this.SizeChanged += DesigenPanelControl_SizeChanged;
                // Both canvases are made 5% larger than the screen: a working area 1920 wide gives
                // a width of 2016, so ink can reach past the visible edge.
                gridCanvas.Width = (System.Windows.Forms.SystemInformation.WorkingArea.Width) * 1.05;
                gridCanvas.Height = (System.Windows.Forms.SystemInformation.VirtualScreen.Height) * 1.05;
                ink.Width = (System.Windows.Forms.SystemInformation.WorkingArea.Width) * 1.05;
                ink.Height = (System.Windows.Forms.SystemInformation.VirtualScreen.Height) * 1.05;
                // The resizer attaches to grd. Its Resize events go to resizer_Resize, which moves
                // and sizes grd inside this control.
                ControlResizer resizer = new ControlResizer(grd, new Thickness(20), 60, null);
                resizer.Resize += resizer_Resize;
                InkCanvaseItemAction();


                // The second-screen button is enabled only when more than one monitor is present.
                ShowSecondNextScreenButton.IsEnable = hasSecondScreen;
                //设置背景颜色
                if (File.Exists(Constant.iniFile))
                {
                    //白板初始化信息
                    string backgroundColorStr = OperateIniFile.ReadIniData("Setup", "backgroundColor", "", Constant.iniFile);
                    // Maps the ini value to a background and a contrasting font colour. An empty
                    // or unknown value falls back to white with black text. If the ini file is
                    // absent, the Constant values are left as they were.
                    switch (backgroundColorStr)
                    {
                        case "white":
                            Constant.backgroundColor = BackgroundColorType.White;
                            Constant.fontColor = Colors.Black;
                            break;
                        case "black":
                            Constant.backgroundColor = BackgroundColorType.Black;
                            Constant.fontColor = Colors.White;
                            break;
                        case "green":
                            Constant.backgroundColor = BackgroundColorType.Green;
                            Constant.fontColor = Colors.White;
                            break;
                        default:
                            Constant.backgroundColor = BackgroundColorType.White;
                            Constant.fontColor = Colors.Black;
                            break;
                    }
                }
                // Runs whether or not the ini file existed, so the canvas always gets the current
                // Constant background.
                BackgroundColorChange(false);

                this.IsVisibleChanged += DesigenPanelControl_IsVisibleChanged;
            }
            catch
            {
                ;
            }
        }
        private void DesigenPanelControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // TishiDig is kept square, with each side equal to the control's current height, and
            // sits 400 units from the left.
            TishiDig.Width = this.ActualHeight;
            TishiDig.Height = this.ActualHeight;
            TishiDig.Margin = new Thickness(400, 0, 0, 0);
        }
        public DragWindow DragWindow { get; set; }

        public int totalPage { get => _totalPage; set => _totalPage = value; }

        public bool hasSecondScreen
        {
            get
            {
                // Screen.AllScreens lists every monitor, so two or more means an extended display
                // is available.
                if (System.Windows.Forms.Screen.AllScreens.Length <= 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }
        void DesigenPanelControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires when the control is shown and when it is hidden. Checking
            // Visibility limits the counting to the shown case.
            if (this.Visibility == Visibility.Visible)
            {

                visibleTime += 1;
                if (visibleTime == 1)
                {
                    BackgroundColorChange(true);

                }
            }
        }

        #endregion ----------------------------------------------------------------


        public void SetGridPosition(double left, double top)
        {
            // grd sits in a Canvas, so position is set through the attached Left and Top
            // properties.
            Canvas.SetLeft(grd, left);
            Canvas.SetTop(grd, top);
        }
        //重新刷新背景颜色
        private void RefreshInkBackground()
        {
            // These starting values match the White case, so a background type with no case below
            // still gets the light palette.
            Color gridColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#F7F7F7"); ;
            Color ThumbnailPen = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"); ;
            // One-unit pen whose alpha is 25 of 255, about 10% opacity. It is black on white and
            // white on the dark backgrounds, which gives faint grid lines.
            Pen ThumbnailPen1 = new System.Windows.Media.Pen((System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)25, (byte)0, (byte)0, (byte)0)), 1.0);
            switch (Constant.backgroundColor)
            {
                case BackgroundColorType.White:
                    gridColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#F7F7F7");
                    ThumbnailPen = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"); ;
                    ThumbnailPen1 = new System.Windows.Media.Pen((System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)25, (byte)0, (byte)0, (byte)0)), 1.0);
                    break;

                case BackgroundColorType.Black:
                    //命令：设置透明度和颜色
                    gridColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#191F23"); ;
                    ThumbnailPen = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"); ;
                    ThumbnailPen1 = new System.Windows.Media.Pen((System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)25, (byte)255, (byte)255, (byte)255)), 1.0);


                    break;
                case BackgroundColorType.Green:
                    gridColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#17433D"); ;
                    ThumbnailPen = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"); ;
                    ThumbnailPen1 = new System.Windows.Media.Pen((System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)25, (byte)255, (byte)255, (byte)255)), 1.0);
                    break;
            }
            // WorkingArea.Width is an int, so the division truncates before conversion: 1920 gives
            // 640, and 1366 gives 455.
            double scaleValue = System.Windows.Forms.SystemInformation.WorkingArea.Width / 3;
            // Each tile is a rectangle filled with gridColor and outlined by the faint pen. Tiled,
            // these give horizontal lines every 62 units and vertical lines every scaleValue
            // units.
            _gridBrush = new DrawingBrush(new GeometryDrawing(new SolidColorBrush(gridColor), ThumbnailPen1, new RectangleGeometry(new Rect(0, 0, scaleValue, 62))));
            _gridBrush.Stretch = Stretch.None;
            // Tile mode with an absolute viewport repeats fixed-size tiles. Without it, one tile
            // would stretch over the whole canvas.
            _gridBrush.TileMode = TileMode.Tile;
            _gridBrush.Viewport = new System.Windows.Rect(0, 0, scaleValue, 62);
            _gridBrush.ViewportUnits = BrushMappingMode.Absolute;
            ink.Background = _gridBrush;

            ink.UpdateLayout();
        }
        /// <summary>
        /// Resizes grd from the edge being dragged. A change that would take a dimension to its
        /// minimum or below is ignored.
        /// </summary>
        private void resizer_Resize(object sender, ControlResizeEventArgs e)
        {
            if (e.LeftDirection.HasValue)
            {
                double newWidth = grd.Width + e.HorizontalChange;
                if (newWidth > grd.MinWidth)
                {
                    // Dragging the left edge moves grd left by the change and widens it by the
                    // same amount, so the right edge stays put. For example, left 100, width 500
                    // and change +30 give left 70 and width 530.
                    if(e.LeftDirection == true)
                    {
                        Canvas.SetLeft(grd, Canvas.GetLeft(grd)- e.HorizontalChange);
                        grd.Width = newWidth;
                        // If the left edge passes 0 it is pinned there, and the width is capped at
                        // the control's own Width.
                        if (Canvas.GetLeft(grd) < 0)
                        {
                            Canvas.SetLeft(grd, 0);
                            if (newWidth > Width)
                                grd.Width = Width;
                        }
                    }
                    else
                    {
                        // Dragging the right edge only widens grd while its right edge stays
                        // within the control.
                        if (Canvas.GetLeft(grd) + newWidth <= Width)
                        {
                            grd.Width = newWidth;
                        }
                    }
                }
            }


            if (e.TopDirection.HasValue)
            {
                double newHeight = grd.Height + e.VerticalChange;
                Console.WriteLine("变化长度："+ newHeight);
                if (newHeight > grd.MinHeight)
                {
                    if (e.TopDirection == true)
                    {
                        Console.WriteLine("位置变化：" + (Canvas.GetTop(grd) - e.VerticalChange));
                        // Top-edge drag: the same rule as the left edge, keeping the bottom fixed
                        // and clamping the top at 0.
                        Canvas.SetTop(grd, Canvas.GetTop(grd) - e.VerticalChange);
                        grd.Height = newHeight;
                        if (Canvas.GetTop(grd) < 0)
                        {
                            Canvas.SetTop(grd, 0);
                            if (newHeight > this.Height)
                                grd.Height = this.Height;
                        }
                    }
                    else
                    {
                        // Bottom-edge drag uses a strict bound, so grd stops just short of the
                        // control's height. The right edge instead may reach the width exactly.
                        if (Canvas.GetTop(grd) + newHeight < this.Height)
                        {
                            grd.Height = newHeight;
                        }
                    }
                }
            }

            //Canvas UI布局保存到Constant 用于为滚动屏的使用的布局位置
            Constant.DesigenPanelGridWith = grd.Width;
            // The bounds are published after every resize event, even one that changed nothing.
            Constant.DesigenPanelGridHeight = grd.Height;
            Constant.DesigenPanelGridLeft = Canvas.GetLeft(grd);
            Constant.DesigenPanelGridTop = Canvas.GetTop(grd);
        }



        private void UpdateLayer(double value, MoveDirection md)
        {
            foreach (var child in ink.Children)
            {
                UIElement element = (UIElement)child;
                switch (md)
                {
                    case MoveDirection.leftToRight:

                        break;
                    case MoveDirection.rightToLeft:
                        break;
                    case MoveDirection.topToBotton:
                        break;
                    case MoveDirection.bottonToTop:
                        break;
                }
            }
        }
        /// <summary>
        /// Pointer mode: no inking or erasing, an arrow cursor and nothing selected.
        /// </summary>
        public void SetCursor()
        {
            ink.DeselectAll();
            ink.EditingMode = InkCanvasEditingMode.None;
            ink.Cursor = System.Windows.Input.Cursors.Arrow;
            ink.UseCustomCursor = false;
            ink.UpdateLayout();

        }

        /// <summary>
        /// Switches the canvas to inking with the given width and colour, keeping them in
        /// _pencilLine and _pencilColor.
        /// </summary>
        public void SetPenStatus(double pencilLine, System.Windows.Media.Color pencilColor)
        {


            ink.DeselectAll();
            ink.UseCustomCursor = false;
            ink.UpdateLayout();
            ink.Cursor = System.Windows.Input.Cursors.Pen;

            // In WPF a null background leaves empty areas of the canvas out of hit testing. A
            // white brush makes the whole surface take pen input.
            if (ink.Background == null)
            {
                ink.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            }
            ink.EditingMode = InkCanvasEditingMode.Ink;

            // The custom cursor is used when penCursor is set, otherwise the standard pen cursor.
            if (penCursor != null)
            {
                ink.UseCustomCursor = true;
                ink.Cursor = penCursor; ;
            }
            else
            {
                ink.UseCustomCursor = true;
                ink.Cursor = System.Windows.Input.Cursors.Pen;
            }
            _pencilLine = pencilLine;
            _pencilColor = pencilColor;

            // This local variable hides the drawAttr field, so the field is not changed here.
            DrawingAttributes drawAttr = new DrawingAttributes();
            drawAttr.Width = _pencilLine;
            drawAttr.Height = _pencilLine;
            // When the SDK version string matches exactly, the width comes from
            // Constant.pencilLine plus 3 instead of the argument.
            if (Constant.sdkVersionStr == "v13.15.50.181121")
            {
                drawAttr.Width = Constant.pencilLine + 3;
                drawAttr.Height = Constant.pencilLine + 3;
            }
            drawAttr.Color = _pencilColor;
            // An elliptical tip with FitToCurve set draws smooth, curve-fitted strokes.
            drawAttr.StylusTip = StylusTip.Ellipse;
            drawAttr.FitToCurve = true;
            ink.DefaultDrawingAttributes = drawAttr;



        }

        /// <summary>
        /// Erase-by-point mode removes only the parts of strokes under a 50 by 65 shape.
        /// </summary>
        public void SetEraser()
        {
            ink.UseCustomCursor = false;
            ink.UpdateLayout();
            ink.DeselectAll();

            ink.EditingMode = InkCanvasEditingMode.EraseByPoint;


            // A rectangular eraser with Constant.eraserCur as cursor when that cursor exists,
            // otherwise an elliptical eraser with the default cursor.
            if (Constant.eraserCur != null)
            {
                RectangleStylusShape rectangular = new RectangleStylusShape(50, 65, 0);
                ink.EraserShape = rectangular;

                ink.UseCustomCursor = true;
                ink.Cursor = Constant.eraserCur;

            }
            else
            {
                EllipseStylusShape eraserCircle = new EllipseStylusShape(50, 65, 0);
                ink.EraserShape = eraserCircle;
                ink.UseCustomCursor = false;
            }

        }

        /// <summary>
        /// Removes strokes only. Images, videos and text placed as children stay.
        /// </summary>
        public void ClearInk()
        {
            ink.Strokes.Clear();
        }

        /// <summary>
        /// Clears the selection and calls RemoveItem before emptying children and strokes, leaving
        /// an empty page.
        /// </summary>
        public void ClearAll()
        {
            ink.DeselectAll();
            RemoveItem();
            ink.Children.Clear();
            ink.Strokes.Clear();
        }
        /// <summary>
        /// Only selected strokes are removed. Selected child elements are left in place.
        /// </summary>
        public void ClearSelectInk()
        {
            //清除选中选中文字
            StrokeCollection strokes = ink.GetSelectedStrokes();
            if (strokes.Count > 0)
            {
                //删除墨迹
                ink.Strokes.Remove(strokes);
            }

        }
        public void SetPath(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Collapses grd to zero height and marks the panel as not expanded.
        /// </summary>
        public void SetSize(double maxHeight)
        {
            grd.Height = 0;
            _isExpand = false;
        }

        public void ExpanelPanel()
        {
            // Plays the ExpandControl storyboard from the control's resources.
            Storyboard s = Resources["ExpandControl"] as Storyboard;
            s.Begin();

        }

        private void CollapseButton_OnClick(object sender, RoutedEventArgs e)
        {
            CollapsePannel();
        }

        public void CollapsePannel()
        {
            Storyboard s = Resources["CollapseControl"] as Storyboard;
            s.Begin();
            // Tells the subscriber, if any, that the panel has closed.
            if (M_Action_Progress != null)
                M_Action_Progress(false);
        }

        /// <summary>
        /// Moves to a page number clamped to the valid range: with 3 pages, 0 becomes 1 and 5
        /// becomes 3. The label and Constant.DesigenPanelPageNum are then updated. It loads no page
        /// content; LoadPageData does.
        /// </summary>
        public void LoadPageIndex(int index)
        {
            try
            {
                if (index < 1)
                    index = 1;
                if (index > _totalPage)
                    index = _totalPage;

                _curPage = index;
                Constant.DesigenPanelPageNum = _curPage;
                PageTextBlock.Text = String.Format("白板{0}/{1}", _curPage, _totalPage);
            }
            catch (Exception ex)
            {

                // Errors are shown to the user rather than thrown to the caller.
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Writes strokes and items for the current page. The XML save goes through
        /// ExecuteOnUIThread because it reads and changes canvas children.
        /// </summary>
        public void SaveCurrentPage()
        {
            string isfFileName = Path.Combine(_path, _curPage.ToString() + ".isf");
            string xmlFileName = Path.Combine(_path, _curPage.ToString() + ".xml");
            SaveIsfFile(isfFileName);
            ExecuteOnUIThread(new Action(() =>
            {
                SaveXmlFile(xmlFileName);
            }));
        }
        /// <summary>
        /// Leaves the current page for the previous one. The snapshot, strokes and items are saved
        /// while _curPage still names the page being left, which is why saving comes before
        /// LoadPageIndex.
        /// </summary>
        private void PrivousButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string pngFileName = Path.Combine(_path, _curPage.ToString() + ".png");
                // The content bounds are taken before saving, and the snapshot covers only that
                // area.
                Rect rect = getInkCanvasContentRect(ink);

                bool hasStroke = IsInkCanvasHasContent();
                ExecuteOnUIThread(new Action(() =>
                {
                    SaveInkToPic(pngFileName, rect);
                }));
                string isfFileName = Path.Combine(_path, _curPage.ToString() + ".isf");
                string xmlFileName = Path.Combine(_path, _curPage.ToString() + ".xml");
                SaveIsfFile(isfFileName);
                SaveXmlFile(xmlFileName);
                // On page 1 the clamp keeps the index at 1, so the same page is saved and
                // reloaded.
                LoadPageIndex(_curPage - 1);
                LoadPageData(false);


                designPanelServer.DelayDeal(100);
                // The callback runs ShowSecondScreen on the UI thread through Dispatcher.Invoke.
                // Its errors are ignored.
                designPanelServer.M_Action_DelayDeal = new Action<int>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            ShowSecondScreen();
                        }
                        catch 
                        { 

                        }
                    }));
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same save-then-move order as the previous-page handler, going one page forward.
        /// </summary>
        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string pngFileName = Path.Combine(_path, _curPage.ToString() + ".png");
                Rect rect = getInkCanvasContentRect(ink);
                bool hasStroke = IsInkCanvasHasContent();


                ExecuteOnUIThread(new Action(() =>
                {
                    SaveInkToPic(pngFileName, rect);
                }));

                string isfFileName = Path.Combine(_path, _curPage.ToString() + ".isf");
                string xmlFileName = Path.Combine(_path, _curPage.ToString() + ".xml");
                SaveIsfFile(isfFileName);
                SaveXmlFile(xmlFileName);
                // On the last page the index stays put. New pages come only from the add-page
                // handler.
                LoadPageIndex(_curPage + 1);
                LoadPageData(false);


                designPanelServer.DelayDeal(100);
                designPanelServer.M_Action_DelayDeal = new Action<int>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            ShowSecondScreen();
                        }
                        catch { }
                    }));
                });
            }
            catch
            {
            }
        }


        /// <summary>
        /// Saves the current page, then appends a new empty page at the end. For example, on page 2
        /// of 3 the result is page 4 of 4, not a page inserted after 2.
        /// </summary>
        private void AddPageButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string pngFileName = Path.Combine(_path, _curPage.ToString() + ".png");
                Rect rect = getInkCanvasContentRect(ink);
                bool hasStroke = IsInkCanvasHasContent();


                ExecuteOnUIThread(new Action(() =>
                {
                    SaveInkToPic(pngFileName, rect);

                })); ;

                string isfFileName = Path.Combine(_path, _curPage.ToString() + ".isf");
                string xmlFileName = Path.Combine(_path, _curPage.ToString() + ".xml");
                SaveIsfFile(isfFileName);
                SaveXmlFile(xmlFileName);
                // The canvas is cleared before the count and index change, so the new page starts
                // empty.
                ink.Children.Clear();
                ink.Strokes.Clear();
                _totalPage++;
                // The new total is published for other code before LoadPageIndex moves to the last
                // page.
                Constant.DesigenPanelTotlePage = _totalPage;
                LoadPageIndex(_totalPage);
                string isfFileName_new = Path.Combine(_path, _curPage.ToString() + ".isf");
                // An empty stroke file is written for the new page, so later loads find a file for
                // it. No XML is written here.
                SaveIsfFile(isfFileName_new);
                designPanelServer.DelayDeal(100);
                designPanelServer.M_Action_DelayDeal = new Action<int>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            ShowSecondScreen();
                        }
                        catch { }
                    }));
                });
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Loads strokes and items for _curPage and reapplies the background. The argument is
        /// passed on to BackgroundColorChange.
        /// </summary>
        public void LoadPageData(bool isChangePenColor)
        {
            string isfFileName = Path.Combine(_path, _curPage.ToString() + ".isf");
            string xmlFileName = Path.Combine(_path, _curPage.ToString() + ".xml");
            // If the page has no .isf file, the strokes now on the canvas are written under that
            // name instead of anything being loaded.
            if (!File.Exists(isfFileName))
            {

                SaveIsfFile(isfFileName);
            }
            else
            {
                OpenIsfFile(isfFileName);
            }
            // Items are loaded only when an XML file exists. Otherwise the canvas children are
            // left as they are.
            if (File.Exists(xmlFileName))
            {
                OpenXmlFile(xmlFileName);
            }
            BackgroundColorChange(isChangePenColor);
        }
        public void SaveIsfFile(string fileName)
        {
            try
            {
                // FileMode.Create replaces any earlier file, so each save holds exactly the
                // current strokes.
                using (FileStream fs = File.Open(fileName, FileMode.Create))
                {
                    ink.Strokes.Save(fs);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so page changes continue even if a save
                // fails.
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Writes the page's items as XML: a Root element holding Background, then the designer,
        /// video and text items.
        /// </summary>
        public void SaveXmlFile(string fileName)
        {
            try
            {
                var designerItems = ink.Children.OfType<DesignerItem>();
                var designerItemList = designerItems.ToList();
                var videoItems = ink.Children.OfType<VideoItem>();
                var videoItemList = videoItems.ToList();
                var textItems = ink.Children.OfType<TextItem>();
                var textItemList = textItems.ToList();

                if (designerItemList.Count > 0)
                {

                    foreach (var designerItem in designerItemList)
                    {
                        // Each designer item's content is replaced by an Image whose source is
                        // ImgEditPath. SecurityElement.Escape turns quotes, ampersands and angle
                        // brackets in the path into XML escapes, so the path cannot break the
                        // attribute.
                        var xaml = "<Image Source=\"" + System.Security.SecurityElement.Escape(designerItem.ImgEditPath) + "\" Stretch=\"Fill\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"/>";

                        var item = XamlReader.Load(XmlReader.Create(new StringReader(xaml))) as FrameworkElement;

                        if (item != null)
                        {
                            designerItem.Content = item;
                        }
                    }
                }




                // The background is saved as the Constant.colorValues entry for the current
                // background type, so reloading a page can restore its colour.
                XElement background = new XElement("Background", Constant.colorValues[Constant.backgroundColor]);
                // OfType queries run again when enumerated, so serialization sees the designer
                // items with the Image content set above.
                var itemsElement = SerializeDesignerItems(designerItems);
                var videoElement = SerializeVideoItems(videoItems);
                var textElement = SerializeTextItems(textItems);

                XElement root = new XElement("Root");
                root.Add(background);
                root.Add(itemsElement);
                root.Add(videoElement);
                root.Add(textElement);

                // Save overwrites any existing file. Errors are logged below and not passed to the
                // caller.
                root.Save(fileName);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

        }

    }
}
