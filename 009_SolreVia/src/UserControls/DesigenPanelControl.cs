/*
 * Handles saving the whiteboard: it renders the ink canvas into a PNG for the current page, then
 * hands the page-image folder `_path` and `_totalPage` to `designPanelServer`, which builds a
 * .pptx. The server's progress callbacks are passed through the Dispatcher so they update the
 * busy, tooltip and progress controls on the UI thread. Shared state lives in static `Constant`
 * fields (`backgroundColor`, `savePPtFilePath`, `IsUpload`, `iniFile`) and in instance fields such
 * as `_path`, `_curPage`, `_gridBrush`, `audioDevices` and `volumeMonitor1`. Background colour
 * changes are written to the ini file and can be mirrored to a second-screen window. The audio
 * dialog must run `AudioVolumeMonitor` and `LoadAudioDevices` before `BeginMonitor`, which relies
 * on the monitor object and the 1-based device keys they set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Autofac;
using Common.ServiceLocator;
using RalneNix;
using SolreVia.Common;
using SolreVia.Common.MobileFileUpload;
using SolreVia.Enum;
using SolreVia.Server;

namespace SolreVia.UserControls
{
    /// <summary>
    /// DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        /// <summary>
        /// Confirms the save dialog. Both text boxes are trimmed, so a whitespace-only entry counts
        /// as empty. The file name is checked first and the folder second, each with its own
        /// prompt, and `LocalSave` runs only when both are present.
        /// </summary>
        private void BtnSaveOk_Click(object sender, RoutedEventArgs e)
        {
            string defaultPath = TxtSaveFilePath.Text.Trim();
            string fileName = TxtSaveFileName.Text.Trim();
            if (string.IsNullOrEmpty(fileName))
            {
                DialogHelper.ShowDialog("请输入文件名称");
                return;
            }
            if (string.IsNullOrEmpty(defaultPath))
            {
                DialogHelper.ShowDialog("请输入文件保存路径");
                return;
            }
            LocalSave(fileName, defaultPath);
        }
        /// <summary>
        /// 本地教案保存
        /// </summary>
        private void LocalSave(string fileName, string defaultPath)
        {
            try
            {
                // The non-empty check is repeated so that a direct call with an empty argument
                // does nothing at all, including leaving the shade and dialog visible.
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(defaultPath))
                {
                    //将当前文件保存目录写入配置
                    string currentSoftSaveDir = string.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    // The ini file is built under the roaming AppData folder. `File.Create`
                    // followed by `Dispose` makes an empty file and releases its handle at once,
                    // so `WriteIniData` can open it.
                    string MicroConfigDir = Path.Combine(currentSoftSaveDir, "microconfig.ini");
                    if (!File.Exists(MicroConfigDir))
                    {
                        File.Create(MicroConfigDir).Dispose();
                    }
                    // Stores the chosen folder under section `EditCfg`, key `SetWorkPath`, before
                    // the export starts, so the folder is kept even if the export later fails.
                    OperateIniFile.WriteIniData("EditCfg", "SetWorkPath", defaultPath, MicroConfigDir);
                    // Passing `isUpload` false makes `SaveFile` export locally only; the
                    // completion branch then skips opening the lecture tool.
                    SaveFile(defaultPath, fileName, false);
                    // The shade and dialog are hidden as soon as `SaveFile` returns, while the
                    // server may still be sending progress reports through the callback.
                    DesignShade.Visibility = Visibility.Hidden;
                    DialogSaveFile.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one from the ini write, is only logged, and the
                // dialog stays open so the user can try again.
                LogHelper.Info("本地保存出现错误" + ex.Message);
            }
        }
        /// <summary>
        /// 保存白板上的内容
        /// </summary>
        private void SavePage()
        {
            // Writes the current page as `<_curPage>.png` into `_path` using the same rendering
            // steps as the first half of `SaveFile`, but builds no document; exceptions are logged
            // and the grid brush is put back.
            try
            {
                // `SaveCurrentPage` runs before the image is captured, so the stored page state
                // and the picture refer to the same content.
                SaveCurrentPage();
                LogHelper.Info("保存当前白板页内容");
                string filePath = Path.Combine(_path, (_curPage.ToString() + ".png"));
                // Swaps the grid brush for a flat colour matching `Constant.backgroundColor`, so
                // the picture shows the chosen board colour without grid lines; any other enum
                // value leaves the current background as it is.
                switch (Constant.backgroundColor)
                {
                    case BackgroundColorType.White:
                        ink.Background = new SolidColorBrush(Colors.WhiteSmoke);
                        break;
                    case BackgroundColorType.Black:
                        ink.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#333333"));
                        break;
                    case BackgroundColorType.Green:
                        ink.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#0F261E"));
                        break;
                }
                // `UpdateLayout` applies the new background before the snapshot, and `DeselectAll`
                // removes selection adorners so they are not captured.
                ink.UpdateLayout();
                ink.DeselectAll();

                //将InkCanvas面板上的内容转成png图片保存到本地 
                double width = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.05;
                // The bitmap is the working-area width and the virtual-screen height, each times
                // 1.05 and rounded. For a 1920-wide working area and a 1080-high virtual screen
                // this gives 2016 by 1134 pixels.
                double height = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.05;
                // At 100 DPI, one unit is 100/96 pixels, so the 2016-unit rectangle drawn below
                // spans about 2100 pixels. Anything past the bitmap's 2016-pixel edge is clipped.
                var rtb = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 100d, 100d, PixelFormats.Default);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    // A white rectangle is painted first so that transparent parts of the canvas
                    // come out white in the PNG.
                    Brush brush = new SolidColorBrush(Colors.White);
                    dc.DrawRectangle(brush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));

                    // A `VisualBrush` paints the live canvas, and its default Fill stretch scales
                    // the canvas to the whole rectangle.
                    VisualBrush vb = new VisualBrush(ink);
                    dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));
                }
                // `Render` rasterises the visual right away, so the background can be restored
                // straight after without changing the image.
                rtb.Render(dv);

                // Restores the grid brush that the interactive canvas normally shows.
                ink.Background = _gridBrush;
                ink.UpdateLayout();

                //保存png图片
                using (FileStream stream = File.Open(filePath, FileMode.Create))
                {
                    // A single frame is encoded. `FileMode.Create` overwrites any earlier image
                    // with the same page number, so re-saving a page replaces its file.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    LogHelper.Info("开始保存图片");
                    Thread.Sleep(100);
                    encoder.Save(stream);
                    stream.Close();
                    stream.Dispose();
                    LogHelper.Info("图片保存正常");
                }

                // After a further 200 ms pause on the UI thread, the grid background is set again
                // and layout is refreshed.
                Thread.Sleep(200);
                ink.Background = _gridBrush;
                ink.UpdateLayout();
            }
            catch (Exception ex)
            {
                // On failure the grid brush is restored, but no layout pass follows, and the PNG
                // may be missing or partly written.
                LogHelper.Info("保存当前白板页出现异常: " + ex.Message);
                ink.Background = _gridBrush;
            }
        }
        /// <summary>
        /// Saves the board into the current chapter's folder and uploads it. The path
        /// `&lt;chapter&gt;.pptx` is recorded in `Constant.savePPtFilePath`, and the server is
        /// started with the page images in `_path`.
        /// </summary>
        private void SaveAndUpload(bool isOpenCourse)
        {
            LogHelper.Info("开始保存文件");
            // The folder lookup uses the lower-cased chapter name while the file keeps the
            // original case. For example, chapter "Ch1" uses `GetChapterLocalDir("ch1")` and the
            // file "Ch1.pptx" inside it.
            string chapterDir = DesigenPanelServer.GetChapterLocalDir(RalneNixHelper.curKnowledge.chapter.ToLower());
            if (!Directory.Exists(chapterDir))
            {
                // `CreateDirectory` also creates any missing parent folders.
                Directory.CreateDirectory(chapterDir);
            }
            string chapterName = RalneNixHelper.curKnowledge.chapter;
            Constant.savePPtFilePath = Path.Combine(chapterDir, chapterName + ".pptx");
            // The server receives the target folder, the image folder, the page count and the
            // chapter name.
            designPanelServer.SaveCurrentBoardContentAndUpload(chapterDir, _path, _totalPage, chapterName);
            // The callback is assigned after the save-and-upload call has started. It receives a
            // flag and a percentage.
            designPanelServer.M_Action_SaveAndUploadProgress = new Action<int, int>((flag, progress) =>
            {
                // `Dispatcher.Invoke` runs each report on the UI thread, where these controls must
                // be changed, and the reporting thread waits until the update is done.
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Flag 0 is a progress report: the panel shows the course and chapter
                        // names. A progress of 100 swaps the bar for the success image and text;
                        // any other value shows the bar with a wait message.
                        if (flag == 0)
                        {
                            saveButton.Visibility = System.Windows.Visibility.Visible;
                            SaveBoardAndUpload.Visibility = System.Windows.Visibility.Visible;
                            CourseName.Text = RalneNixHelper.curKnowledge.courseName;
                            ChapterName.Text = RalneNixHelper.curKnowledge.chapterStr;
                            if (progress == 100)
                            {
                                SaveProgress.Visibility = System.Windows.Visibility.Hidden;
                                SaveProgress.Value = progress;
                                SaveOkImg.Visibility = System.Windows.Visibility.Visible;
                                SaveText.Text = "保存成功";
                            }
                            else
                            {
                                SaveProgress.Visibility = System.Windows.Visibility.Visible;
                                SaveProgress.Value = progress;
                                SaveOkImg.Visibility = System.Windows.Visibility.Hidden;
                                SaveText.Text = "正在保存，请稍等";
                            }
                        }
                        else if (flag == 1)
                        {
                            // Flag 1 hides the progress panel. When `isOpenCourse` is true it then
                            // raises `M_Action_OpenUserLogin` with "OpenCourseButton", but only if
                            // a handler is attached.
                            saveButton.Visibility = System.Windows.Visibility.Visible;
                            SaveBoardAndUpload.Visibility = System.Windows.Visibility.Hidden;
                            if (isOpenCourse)
                            {
                                M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                            }
                        }
                        else if (flag == 2)
                        {
                            // Flag 2 hides the panel and shows a failure dialog owned by this
                            // control's window. Any other flag value changes nothing.
                            saveButton.Visibility = System.Windows.Visibility.Visible;
                            SaveBoardAndUpload.Visibility = System.Windows.Visibility.Hidden;
                            DialogHelper.ShowDialog("保存失败", "提示", true, false, "确定", "取消", Window.GetWindow(this));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions inside the UI update are logged together with the flag value,
                        // so they do not leave the Dispatcher call.
                        SolreVia.Common.LogHelper.Info("回调出现异常，flag值:" + flag + "，错误:" + ex.Message);
                    }
                });
            });
        }
        /// <summary>
        /// 保存本地pptx文件
        /// </summary>
        public void SaveFile(string folderPath, string fileName, bool isUpload)
        {
            // Renders the current page exactly as `SavePage` does, then sets
            // `Constant.savePPtFilePath` and `IsUpload` and starts
            // `designPanelServer.SaveBoardContent`. Completion is handled in the progress callback
            // or in `SaveOK`.
            try
            {
                SaveCurrentPage();
                LogHelper.Info("保存当前白板页内容");
                string filePath = Path.Combine(_path, (_curPage.ToString() + ".png"));
                switch (Constant.backgroundColor)
                {
                    case BackgroundColorType.White:
                        ink.Background = new SolidColorBrush(Colors.WhiteSmoke);
                        break;
                    case BackgroundColorType.Black:
                        ink.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#333333"));
                        break;
                    case BackgroundColorType.Green:
                        ink.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#0F261E"));
                        break;
                }
                ink.UpdateLayout();
                ink.DeselectAll();

                //将InkCanvas面板上的内容转成png图片保存到本地 
                double width = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.05;
                double height = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.05;
                var rtb = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 100d, 100d, PixelFormats.Default);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    Brush brush = new SolidColorBrush(Colors.White);
                    dc.DrawRectangle(brush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));

                    VisualBrush vb = new VisualBrush(ink);
                    dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));
                }
                rtb.Render(dv);

                ink.Background = _gridBrush;
                ink.UpdateLayout();

                //保存png图片
                using (FileStream stream = File.Open(filePath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    LogHelper.Info("开始保存图片");
                    Thread.Sleep(100);
                    encoder.Save(stream);
                    stream.Close();
                    stream.Dispose();
                    LogHelper.Info("图片保存正常");
                }

                Thread.Sleep(200);
                ink.Background = _gridBrush;
                ink.UpdateLayout();

                LogHelper.Info("开始保存文件");
                // The stored path matches the file the server is asked to create. `SaveOK` reads
                // it again when uploading.
                Constant.savePPtFilePath = Path.Combine(folderPath, fileName + ".pptx");
                Constant.IsUpload = isUpload;
                // The callback is installed before `SaveBoardContent` runs, so early reports reach
                // it. Because the lambda is async, `Dispatcher.Invoke` returns at its first await
                // instead of waiting for the delay.
                designPanelServer.M_Action_Progress = new Action<int>((flag) =>
                {
                    this.Dispatcher.Invoke(async () =>
                    {
                        try
                        {
                            // Flag 0 shows the busy indicator and export message only for a local
                            // export. `Constant.IsUpload` is read when the report arrives, so it
                            // reflects the most recent `SaveFile` call.
                            if (flag == 0 && !Constant.IsUpload)
                            {
                                saveButton.Visibility = Visibility.Visible;
                                busyBox.Visibility = Visibility.Visible;
                                busyBox.IsActive = true;
                                saveToolTipText.Text = "正在导出板书内容文件，请稍等...";
                                saveOkToolTip.Visibility = System.Windows.Visibility.Visible;
                            }
                            // Flag 1 means the export finished. When `isUpload` is true, the .pptx
                            // path is written to `UserLogin`/`ExportBoardPath` in
                            // `Constant.iniFile`, and `MicroLecturerServer`, resolved from the
                            // Autofac container, is shown with argument 1088 before the tooltip
                            // closes.
                            if (flag == 1)
                            {
                                //打开微课视频转换程序
                                if (isUpload)
                                {
                                    string boardPath = Path.Combine(folderPath, fileName + ".pptx");
                                    MicroLecturerServer microLecturerServer = AutofacLocator.Current.Resolve<MicroLecturerServer>();
                                    OperateIniFile.WriteIniData("UserLogin", "ExportBoardPath", boardPath, Constant.iniFile);
                                    microLecturerServer.ShowMicroLecturer(1088);
                                }

                                // The half-second await yields the UI thread. The busy indicator
                                // is then stopped and hidden, and the tooltip animation starts.
                                await Task.Delay(500);
                                busyBox.IsActive = false;
                                busyBox.Visibility = Visibility.Hidden;
                                saveButton.Visibility = Visibility.Visible;
                                TranslateTransform ttf = new TranslateTransform();
                                this.saveOkToolTip.RenderTransform = ttf;
                                // The animation runs from 0 to 0 for 0.5 s, so the tooltip stays
                                // in place whatever the BackEase amplitude. Its `Completed` event
                                // triggers `anim_Completed`, which hides the tooltip 1.5 s later.
                                DoubleAnimation da = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(0.5));
                                da.Completed += new EventHandler(anim_Completed);
                                BackEase backEase = new BackEase();
                                backEase.EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut;
                                backEase.Amplitude = 0.2;
                                da.EasingFunction = backEase;
                                ttf.BeginAnimation(TranslateTransform.YProperty, da);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in the UI update is logged with its flag value and goes no
                            // further.
                            SolreVia.Common.LogHelper.Info("回调出现异常，flag值:" + flag + "，错误:" + ex.Message);
                        }
                    });
                });
                // The server assembles `fileName` in `folderPath` from `_totalPage` images in
                // `_path` and reports back through `M_Action_Progress`.
                designPanelServer.SaveBoardContent(folderPath, _path, _totalPage, fileName);
            }
            catch (Exception ex)
            {
                // An exception from rendering, from writing the PNG or from starting the server is
                // logged and shown to the user as a failure dialog.
                SolreVia.Common.LogHelper.Info("白板内容保存出现异常: " + ex.Message);
                DialogHelper.ShowDialog("保存失败", "提示", true, false, "确定", "取消", Window.GetWindow(this));
            }
        }
        /// <summary>
        /// A completion path that uses state left by `SaveFile`. When `Constant.IsUpload` is true
        /// it writes the saved .pptx path to the ini file and opens the lecture tool, returning
        /// without touching the tooltip. Otherwise it shows the success text, hides the busy
        /// indicator and runs the same closing animation. As an async void method, callers cannot
        /// await it.
        /// </summary>
        public async void SaveOK()
        {
            if (Constant.IsUpload)
            {
                OperateIniFile.WriteIniData("UserLogin", "ExportBoardPath", Constant.savePPtFilePath, Constant.iniFile);
                MicroLecturerServer microLecturerServer = AutofacLocator.Current.Resolve<MicroLecturerServer>();
                microLecturerServer.ShowMicroLecturer(1088);
                return;
            }
            await Task.Delay(500);
            saveToolTipText.Text = "板书内容文件保存成功";
            busyBox.IsActive = false;
            busyBox.Visibility = Visibility.Hidden;
            saveButton.Visibility = Visibility.Visible;
            TranslateTransform ttf = new TranslateTransform();
            this.saveOkToolTip.RenderTransform = ttf;
            DoubleAnimation da = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(0.5));
            da.Completed += new EventHandler(anim_Completed);
            BackEase backEase = new BackEase();
            backEase.EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut;
            backEase.Amplitude = 0.2;
            da.EasingFunction = backEase;
            ttf.BeginAnimation(TranslateTransform.YProperty, da);
        }
        /// <summary>
        /// Waits 1.5 s without blocking the UI thread and then hides the save tooltip, about 2 s
        /// after the animation started.
        /// </summary>
        private async void anim_Completed(object sender, EventArgs e)
        {
            await Task.Delay(1500);
            this.saveOkToolTip.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// 将InkCanvas里面的图片按照规定保存为png
        /// </summary>
        /// <param name="picPath"></param>
        /// <param name="rect"></param>
        private void SaveInkToPic(string picPath, Rect rect)
        {
            // Renders the canvas to `picPath` with the same bitmap steps as `SavePage`, but
            // without first switching to the flat background colour; afterwards it sets
            // `_gridBrush` again. Any failure is ignored without logging.
            try
            {
                ink.DeselectAll();

                //将InkCanvas面板上的内容转成png图片保存到本地 
                double width = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.05;
                double height = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.05;
                var rtb = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 100d, 100d, PixelFormats.Default);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    Brush brush = new SolidColorBrush(Colors.White);
                    dc.DrawRectangle(brush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));

                    VisualBrush vb = new VisualBrush(ink);
                    dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(width, height)));
                }
                rtb.Render(dv);

                ink.Background = _gridBrush;
                ink.UpdateLayout();

                //保存png图片
                using (FileStream stream = File.Open(picPath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(stream);
                    stream.Close();
                    stream.Dispose();
                    LogHelper.Info("图片保存正常");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 判断白板上是否有内容
        /// </summary>
        /// <returns></returns>
        public bool IsInkCanvasHasContent()
        {
            //InkCanvas不为空
            bool isHasContent = ink.Children.Count != 0 || ink.Strokes.Count != 0;
            // The board counts as non-empty when it has at least one child element or one stroke.
            // The result is also kept in `Constant.IsBoardHasContent` for code that reads it
            // later.
            Constant.IsBoardHasContent = isHasContent;
            return isHasContent;
        }
        /// <summary>
        /// Computes a padded box around all children and strokes, or `Rect.Empty` for an empty
        /// canvas. Child boxes are widened by the offset of their rotated top-left corner and
        /// clamped to the scaled screen bounds.
        /// </summary>
        private Rect getInkCanvasContentRect(InkCanvas surface)
        {
            // The bounds are 1.2 times the working-area width and virtual-screen height. Starting
            // the minimums at these bounds and the maximums at 0 lets the first element set both.
            double sw = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.2;
            double sh = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.2;
            Rect rect;
            rect = new Rect();
            if (surface.Children.Count == 0 && surface.Strokes.Count == 0)
            {
                return Rect.Empty;
            }

            double xMin = sw;
            double yMin = sh;
            double xMax = 0;
            double yMax = 0;
            foreach (UIElement ele in surface.Children)
            {
                Size elementSize = ele.DesiredSize;
                double x1 = InkCanvas.GetLeft(ele);
                double y1 = InkCanvas.GetTop(ele);
                // An element with no `Left` or `Top` set returns NaN, which is treated as 0.
                x1 = double.IsNaN(x1) ? 0 : x1;
                y1 = double.IsNaN(y1) ? 0 : y1;
                double offsetX = 0;
                double offsetY = 0;

                System.Windows.Point p1 = new System.Windows.Point(x1, y1);
                System.Windows.Point center = new System.Windows.Point(x1 + elementSize.Width / 2, y1 + elementSize.Height / 2);
                // When `ConvertObject` returns a value, its `Angle` rotates the top-left corner
                // about the element's centre. The distance the corner moves on each axis becomes
                // the extra margin on both sides.
                if (ConvertObject(ele) != null)
                {
                    System.Windows.Point p2 = PointRotate(center, p1, ConvertObject(ele).Angle);
                    offsetX = Math.Abs(p2.X - x1);
                    offsetY = Math.Abs(p2.Y - y1);
                }

                // Left and top are clamped at 0. A right or bottom edge beyond the bound is set to
                // the bound minus 1.
                var min1 = x1 - offsetX;
                if (min1 < 0)
                {
                    min1 = 0;
                }
                xMin = Math.Min(min1, xMin);
                var min2 = y1 - offsetY;
                if (min2 < 0)
                {
                    min2 = 0;
                }
                yMin = Math.Min(min2, yMin);

                var max1 = x1 + elementSize.Width + offsetX;
                if (max1 > sw)
                {
                    max1 = sw - 1;
                }
                xMax = Math.Max(xMax, max1);

                var max2 = y1 + elementSize.Height + offsetY;
                if (max2 > sh)
                {
                    max2 = sh - 1;
                }
                yMax = Math.Max(yMax, max2);

            }
            // Strokes are merged without clamping. With no strokes, `GetBounds` returns
            // `Rect.Empty`, whose `Left`/`Top` are +∞ and `Right`/`Bottom` are −∞, so `Min` and
            // `Max` leave the child values unchanged.
            Rect rect2 = surface.Strokes.GetBounds();
            xMin = Math.Min(rect2.Left, xMin);
            yMin = Math.Min(rect2.Top, yMin);
            xMax = Math.Max(xMax, rect2.Right);
            yMax = Math.Max(yMax, rect2.Bottom);
            rect.X = xMin;
            rect.Y = yMin;
            // 60 units of width and 40 of height are added as padding. For example, x from 10 to
            // 110 and y from 20 to 70 give a 160 by 90 box at (10, 20).
            rect.Width = xMax - xMin + 60;
            rect.Height = yMax - yMin + 40;
            return rect;
        }
        /// <summary>
        /// Searches the GDI+ encoders in order for an exact, case-sensitive MIME match such as
        /// "image/png", returning the first hit or null.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo getEncoderInfo(String mimeType)
        {
            System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            return null;
        }
        /// <summary>
        /// Rotates `p1` about `center` by `angle` degrees. For a 100×50 element at (0,0) turned
        /// 90°, the corner moves to about (25, 75), giving offsets of about 25 and 75. The int
        /// casts truncate, so floating error can yield 24 rather than 25.
        /// </summary>
        private System.Windows.Point PointRotate(System.Windows.Point center, System.Windows.Point p1, double angle)
        {
            System.Windows.Point p2;
            p2 = new System.Windows.Point();
            double a = angle * Math.PI / 180.0;
            double report_x = (p1.X - center.X) * Math.Cos(a) + (p1.Y - center.Y) * Math.Sin(a) + center.X;
            double report_y = -(p1.X - center.X) * Math.Sin(a) + (p1.Y - center.Y) * Math.Cos(a) + center.Y;
            p2.X = (int)report_x;
            p2.Y = (int)report_y;
            return p2;
        }

        /// <summary>
        /// Opens the popup that holds the three background choices.
        /// </summary>
        private void backgroundcolorButton_Click(object sender, RoutedEventArgs e)
        {
            PopBlackgroundStyle.IsOpen = true;
        }
        /// <summary>
        /// Each colour handler closes the popup, stores its colour, and applies it with the pen
        /// colour reset. The colour is mirrored to the second-screen window only when that window
        /// exists and `Constant.IsShowSameContent` is true.
        /// </summary>
        private void backgroundcolor1_Click(object sender, RoutedEventArgs e)
        {
            PopBlackgroundStyle.IsOpen = false;
            Constant.backgroundColor = BackgroundColorType.Black;
            BackgroundColorChange(true);
            if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
            {
                Constant.wSecondPreScreen.PageBackGroundColor = BackgroundColorType.Black;
                Constant.wSecondPreScreen.RefreshInkBackground();
            }
        }

        private void backgroundcolor2_Click(object sender, RoutedEventArgs e)
        {
            PopBlackgroundStyle.IsOpen = false;
            Constant.backgroundColor = BackgroundColorType.White;
            BackgroundColorChange(true);
            if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
            {
                Constant.wSecondPreScreen.PageBackGroundColor = BackgroundColorType.White;
                Constant.wSecondPreScreen.RefreshInkBackground();
            }
        }

        private void backgroundcolor3_Click(object sender, RoutedEventArgs e)
        {
            PopBlackgroundStyle.IsOpen = false;
            Constant.backgroundColor = BackgroundColorType.Green;
            BackgroundColorChange(true);
            if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
            {
                Constant.wSecondPreScreen.PageBackGroundColor = BackgroundColorType.Green;
                Constant.wSecondPreScreen.RefreshInkBackground();
            }
        }
        /// <summary>
        /// Applies `Constant.backgroundColor`. It marks the matching button, sets a `Tag` of 1, 0
        /// or 2, and writes black, white or green to `Setup`/`backgroundColor` in
        /// `Constant.iniFile`. It also picks a contrasting font colour and, when `isChagePenColor`
        /// is true, resets the pen to white on dark boards and black on white. An unknown value
        /// changes none of these.
        /// </summary>
        private void BackgroundColorChange(bool isChagePenColor)
        {
            // The loading indicator's foreground is updated before the switch, so this happens for
            // every value, including ones the switch ignores.
            UpdateDownloadLoadingForeground(Constant.backgroundColor);
            switch (Constant.backgroundColor)
            {
                case BackgroundColorType.Black:
                    backgroundcolor1.IsSelect = true;
                    backgroundcolor2.IsSelect = false;
                    backgroundcolor3.IsSelect = false;
                    backgroundcolorButton.Tag = 1;
                    OperateIniFile.WriteIniData("Setup", "backgroundColor", "black", Constant.iniFile);
                    Constant.fontColor = Colors.White;
                    //判断是否有新的画笔创建，如果有不改变画笔颜色。
                    if (isChagePenColor)
                    {
                        Constant.pencilColor = Colors.White;
                        Constant.pencilColorType = PencilColorType.White;
                    }
                    // The pen is applied only in Ink mode. In other modes the new colour is only
                    // stored in `Constant`.
                    if (ink.EditingMode == InkCanvasEditingMode.Ink)
                    {
                        SetPenStatus(Constant.pencilLine, Constant.pencilColor);
                    }
                    // `RefreshInkBackground` runs last, after the colour and pen settings it may
                    // depend on are in place.
                    RefreshInkBackground();
                    break;
                case BackgroundColorType.White:
                    backgroundcolor1.IsSelect = false;
                    backgroundcolor2.IsSelect = true;
                    backgroundcolor3.IsSelect = false;
                    backgroundcolorButton.Tag = 0;
                    OperateIniFile.WriteIniData("Setup", "backgroundColor", "white", Constant.iniFile);
                    Constant.fontColor = Colors.Black;
                    if (isChagePenColor)
                    {
                        Constant.pencilColor = Colors.Black;
                        Constant.pencilColorType = PencilColorType.Black;

                    }
                    if (ink.EditingMode == InkCanvasEditingMode.Ink)
                    {
                        SetPenStatus(Constant.pencilLine, Constant.pencilColor);
                    }
                    RefreshInkBackground();
                    break;
                case BackgroundColorType.Green:
                    backgroundcolor1.IsSelect = false;
                    backgroundcolor2.IsSelect = false;
                    backgroundcolor3.IsSelect = true;
                    backgroundcolorButton.Tag = 2;
                    OperateIniFile.WriteIniData("Setup", "backgroundColor", "green", Constant.iniFile);
                    if (isChagePenColor)
                    {
                        Constant.pencilColor = Colors.White;
                        Constant.pencilColorType = PencilColorType.White;
                    }
                    Constant.fontColor = Colors.White;
                    if (ink.EditingMode == InkCanvasEditingMode.Ink)
                    {
                        SetPenStatus(Constant.pencilLine, Constant.pencilColor);
                    }
                    RefreshInkBackground();
                    break;
                default:
                    break;
            }

        }

        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            // A `Tag` of "1" means the panel is in its reduced state: it then moves to (0,0),
            // fills the primary screen and sets `Tag` to 0. `Tag` holds an int, so it is compared
            // through `ToString`.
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
                // The reduced state is 96% of the control's size, centred horizontally. For
                // example, an `ActualWidth` of 1000 gives a width of 960 and a left of 20.
                grd.Width = this.ActualWidth * 0.96;
                grd.Height = this.ActualHeight * 0.96;
                double left = this.ActualWidth * 0.04 / 2;
                SetGridPosition(left, 0);
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close and minimise behave the same: they reset `Tag` to 1 so the next maximise click
            // enlarges the panel, hide the control and report false through `M_Action_Progress`.
            BtnMax.Tag = 1;
            this.Visibility = Visibility.Hidden;
            M_Action_Progress(false);
        }
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            BtnMax.Tag = 1;
            this.Visibility = Visibility.Hidden;
            M_Action_Progress(false);
        }
        private void AudioOCRButton_Click(object sender, RoutedEventArgs e)
        {
            // Recording requires a logged-in user. With an empty `Login_UserList`, the login
            // request is raised with "AudioOCRButton" and the dialog does not open.
            if (Constant.Login_UserList.Count == 0)
            {
                M_Action_OpenUserLogin(true, "AudioOCRButton");
                return;
            }
            ClickAudioOCRButton();
        }
        /// <summary>
        /// Opens the audio dialog. `audioDevices` is cleared before `LoadAudioDevices` refills it,
        /// and a new volume monitor is created, which `BeginMonitor` later depends on.
        /// </summary>
        public void ClickAudioOCRButton()
        {
            DesignShade.Visibility = Visibility.Visible;
            DialogAudioOCR.Visibility = Visibility.Visible;
            BtnAudioRecord.IsEnabled = true;
            DesignShade.Visibility = Visibility.Visible;
            audioDevices.Clear();
            AudioVolumeMonitor();
            LoadAudioDevices();
        }
        /// <summary>
        /// 加载音频设备
        /// </summary>
        private void LoadAudioDevices()
        {
            // Lists WaveIn devices by index. Each `ProductName` is replaced with the first active
            // capture endpoint's `FriendlyName` that contains it, or kept as it is when none does.
            try
            {
                combobox.Items.Clear();
                var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                List<NAudio.CoreAudioApi.MMDevice> devices = enumerator.EnumerateAudioEndPoints(
                            NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active).ToList();
                List<string> deviceFriendList = new List<string>();
                for (int i = 0; i < devices.Count; i++)
                {
                    deviceFriendList.Add(devices[i].FriendlyName);
                }
                for (int i = 0; i < NAudio.Wave.WaveIn.DeviceCount; i++)
                {
                    var cbi = new ComboBoxItem();
                    string deviceName = NAudio.Wave.WaveIn.GetCapabilities(i).ProductName;
                    // WaveIn product names can be shorter than endpoint names. If `ProductName`
                    // appears inside an endpoint's `FriendlyName`, the full `FriendlyName` is
                    // shown and stored.
                    string deviceFried = deviceFriendList.Find(delegate (string x) { return x.Contains(deviceName); }) ?? deviceName;
                    cbi.Content = deviceFried;
                    cbi.Tag = deviceFried;
                    combobox.Items.Add(cbi);
                    // The keys start at 1, so combo index i maps to key i + 1, which is the
                    // mapping `BeginMonitor` uses.
                    audioDevices.Add(i + 1, deviceFried);//key从1开始
                }
                // An item is selected only when at least one active capture endpoint exists. The
                // first item is the default, but the first whose text contains "麦克风" (microphone)
                // wins; any failure leaves the list partly filled.
                if (devices.Count > 0)
                {
                    combobox.SelectedIndex = 0;
                    foreach (ComboBoxItem item in combobox.Items)
                    {
                        if (item.Content.ToString().Contains("麦克风"))
                        {
                            combobox.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// 音频音量监测初始化
        /// </summary>
        private void AudioVolumeMonitor()
        {
            // Each call creates a new monitor with thresholds of 50 to 100 and an update interval
            // of 250, and wires `OnTick` to the level bar.
            volumeMonitor1 = new VolumeMonitor();
            volumeMonitor1.ThresholdMaximum = 100;
            volumeMonitor1.ThresholdMinimum = 50;
            volumeMonitor1.UpdateInterval = 250;
            volumeMonitor1.OnTick += new VolumeMonitor.UpdateDelegate(volumeMonitor1_OnTick);
        }
        void volumeMonitor1_OnTick(NAudio.CoreAudioApi.MMDevice device, int volume)
        {
            try
            {
                // Each tick writes the reported volume into `pb_device`. Any exception from
                // setting the bar is ignored.
                pb_device.Value = volume;
            }
            catch { }
        }
        void volumeMonitor1_OnThresholdHit(NAudio.CoreAudioApi.MMDevice device, int volume)
        {
        }
        /// <summary>
        ///  开始识别，load
        /// </summary>
        public void BeginMonitor()
        {
            // Stops `timer1` and clears the monitor's devices and `deviceVolume`. It then adds
            // every active device whose name contains the selected entry's string and restarts the
            // timer. If `volumeMonitor1` is still null, the first `Clear` throws, the empty catch
            // swallows it, and the timer stays stopped.
            try
            {
                if (timer1 != null)
                {
                    timer1.Stop();
                }
                volumeMonitor1.Devices.Clear();
                volumeMonitor1.RemoveAll();
                deviceVolume.Clear();
                deviceVolume.Keys.ToList().Clear();
                if (volumeMonitor1 != null && audioDevices.Count > 0)
                {

                    foreach (var item in volumeMonitor1.GetDevices(NAudio.CoreAudioApi.DataFlow.All, NAudio.CoreAudioApi.DeviceState.Active))
                    {
                        // A `SelectedIndex` of -1 (nothing selected) falls back to 0, so the first
                        // listed device is used. Adding 1 turns the index into the 1-based
                        // `audioDevices` key.
                        int deviceKey = combobox.SelectedIndex;
                        if (deviceKey == -1)
                        {
                            //不选择音频设备时从1开始
                            deviceKey = 0;
                        }
                        string selectKeyString = GetDeviceString(deviceKey + 1);
                        if (item.FriendlyName.Contains(selectKeyString))
                        {
                            // Every active endpoint of any data flow whose name contains the
                            // string is added, so more than one device can match. Each starts at
                            // volume 0 in `deviceVolume`.
                            volumeMonitor1.Add(item);
                            deviceVolume.Add(item, 0);
                        }
                    }
                }
                if (timer1 != null)
                {
                    timer1.Start();
                }
            }
            catch { }
        }
    }
}
