/*
 * A WPF Image that plays animated GIFs through System.Drawing's ImageAnimator. Setting GifSource
 * loads a Bitmap from an absolute file path or from an application content or resource URI.
 * CreateGifAnimation shows the first frame and, when the image has several frames, keeps the
 * Bitmap and starts animating while the control is visible. ImageAnimator signals frame changes on
 * its own thread. OnFrameChanged queues work on the dispatcher, which advances the frame and
 * converts it into a new BitmapSource for Source. Visibility changes start and stop the animation,
 * unloading disposes the bitmap, and _isAnimate and _isAnimating keep Start and Stop from
 * registering or removing the handler twice.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;

namespace CourseDesign.Controls
{
    /// <summary>
    /// 支持胶卷动画的Image控件
    /// </summary>
    public class ImageExtendControl : Image, IDisposable
    {
        /// <summary>
        /// 是否为胶卷动画
        /// </summary>
        private bool _isAnimate = false;

        /// <summary>
        /// 是否胶卷动画正在运行
        /// </summary>
        private bool _isAnimating = false;

        /// <summary>
        /// 媒体流图标对象
        /// </summary>
        private Bitmap m_Bitmap = null;

        /// <summary>
        /// Holds the BitmapSource currently shown. GetBitmapSource assigns this field as well as
        /// returning it.
        /// </summary>
        private BitmapSource bitmapSource = null;

        private int errorCount = 0;

        #region DllImport
        /// <summary>
        /// Frees the GDI bitmap handle created by Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32")]
        static extern int DeleteObject(IntPtr o);
        #endregion
        #region 更新界面线程委托
        /// <summary>
        /// 更新界面线程委托
        /// </summary>
        private delegate void OnFrameChangedDelegate();
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ImageExtendControl()
        {
            //控件卸载时的处理
            Unloaded += new RoutedEventHandler(UnloadHandler);

            //控件可见性改变时的处理
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ImageIsVisibleChanged);
        }
        #endregion

        public string FaceCode { set; get; }
        #region 方法
        #region AnimatedImageControl
        /// <summary>
        /// 胶卷动画源路径赋值
        /// </summary>
        /// <param name="path">动画图像的完整路径</param>
        private void AnimatedImageControl(String path)
        {
            // Loads the whole file into a Bitmap. Errors reach CreateFromSourceString's catch
            // block and become FileNotFoundException there.
            CreateGifAnimation((Bitmap)System.Drawing.Image.FromFile(path));
        }

        private void ImageIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control stops frame updates. Showing it again resumes them only if the
            // current image is animated.
            if (IsVisible)
            {
                StartAnimate();
            }
            else
            {
                StopAnimate();
            }
        }

        private void UnloadHandler(Object sender, Object e)
        {
            // The handler removes itself, so Dispose runs on the first unload only.
            Unloaded -= new RoutedEventHandler(UnloadHandler);
            Dispose();
        }

        /// <summary>
        /// 胶卷动画源流赋值
        /// </summary>
        /// <param name="imageStream">动画图像的流</param>
        private void AnimatedImageControl(StreamResourceInfo imageStream)
        {
            CreateGifAnimation(new Bitmap(imageStream.Stream));
        }
        #endregion
        #region CreateGifAnimation
        /// <summary>
        /// 生成动画
        /// </summary>
        /// <param name="bitmap"></param>
        bool CreateGifAnimation(Bitmap bitmap)
        {
            // Releases any previous animated bitmap and stops its animation before the new image
            // replaces it.
            Dispose();
            _isAnimate = false;
            // CanAnimate is true for images with several time-based frames, such as a multi-frame
            // GIF. A single-frame image stays static.
            if (ImageAnimator.CanAnimate(bitmap))
            {
                _isAnimate = true;
            }
            // The first frame is shown whether or not the image animates.
            bitmapSource = GetBitmapSource(bitmap);
            Source = bitmapSource;

            if (_isAnimate)
            {
                m_Bitmap = bitmap;
                if (IsVisible)
                {
                    StartAnimate();
                }
            }
            else
            {
                // A static image's pixels have already been copied into bitmapSource, so the
                // Bitmap is not needed after this.
                bitmap.Dispose();
                bitmap = null;
            }
            return this._isAnimate;
        }
        #endregion
        #region CreateFromSourceString
        private void CreateFromSourceString(String source)
        {
            Uri souerceUri;
            try
            {
                souerceUri = new Uri(source, UriKind.RelativeOrAbsolute);
                // An absolute file URI such as "C:\img\a.gif" loads straight from disk. Relative
                // or pack URIs such as "Images/a.gif" go through GetGifStreamFromPack.
                if (souerceUri.IsAbsoluteUri && souerceUri.IsFile)
                {
                    AnimatedImageControl(source);
                    return;
                }
            }
            catch
            {
                // Errors from building the URI or loading the file are both rethrown as
                // FileNotFoundException naming the source string.
                throw new System.IO.FileNotFoundException("Resource not found.", source);
            }

            AnimatedImageControl(GetGifStreamFromPack(souerceUri));
        }

        private StreamResourceInfo GetGifStreamFromPack(Uri uri)
        {
            StreamResourceInfo streamInfo;
            try
            {
                // Content files are tried first, then embedded resources. When both give null, or
                // either throws, a FileNotFoundException is raised, and the message carries the
                // URI plus any inner exception text.
                streamInfo = Application.GetContentStream(uri);
                if (streamInfo == null)
                {
                    streamInfo = Application.GetResourceStream(uri);
                }
                if (streamInfo == null)
                {
                    throw new System.IO.FileNotFoundException("Resource not found.", uri.ToString());
                }
            }
            catch (Exception e)
            {
                throw new System.IO.FileNotFoundException("Resource not found.", uri.ToString() + e.ToString());
            }
            return streamInfo;
        }
        #endregion
        #region StartAnimate, StopAnimate
        /// <summary>
        /// 开始动画
        /// </summary>
        public bool StartAnimate()
        {
            // Returns true only when this call registered the handler. A static image or an
            // animation that is already running returns false.
            if (!_isAnimate)
            {
                return false;
            }
            if (_isAnimating)
            {
                return false;
            }

            // From here on, ImageAnimator calls OnFrameChanged on a background thread until
            // StopAnimate is called with the same bitmap and handler.
            System.Drawing.ImageAnimator.Animate(m_Bitmap, OnFrameChanged);
            this._isAnimating = true;

            return true;
        }

        /// <summary>
        /// 停止动画
        /// 
        /// </summary>
        public bool StopAnimate()
        {
            if (!_isAnimate)
            {
                return false;
            }
            if (!_isAnimating)
            {
                return false;
            }

            if (m_Bitmap == null)
            {
                return false;
            }

            // The same bitmap and handler that were passed to Animate must be given here for the
            // registration to be removed.
            System.Drawing.ImageAnimator.StopAnimate(m_Bitmap, OnFrameChanged);
            this._isAnimating = false;

            return true;
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Can be called more than once. After the first call m_Bitmap is null, so later calls only
        /// clear the fields again.
        /// </summary>
        public void Dispose()
        {
            if (m_Bitmap != null)
            {
                // Stops the animator before disposing, so it no longer holds the bitmap.
                StopAnimate();
                m_Bitmap.Dispose();
            }
            m_Bitmap = null;
            bitmapSource = null;
        }
        #endregion
        #endregion

        #region GifSource
        /// <summary>
        /// 媒体流图片路径属性
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(String), typeof(ImageExtendControl),
                                         new UIPropertyMetadata(null, (s, e) =>
                                                                            {
                                                                                ImageExtendControl thisControl = s as ImageExtendControl;
                                                                                // Any change to a non-null value reloads the image.
                                                                                // Setting null returns early and leaves the current
                                                                                // image and animation as they are.
                                                                                if (thisControl == null || thisControl.GifSource == null)
                                                                                {
                                                                                    return;
                                                                                }
                                                                                var source = thisControl.GifSource.ToString();
                                                                                thisControl.CreateFromSourceString(source);
                                                                            }
                ));

        /// <summary>
        /// 媒体流图片路径
        /// </summary>
        public String GifSource
        {
            get { return (String)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }
        #endregion


        #region 扩展属性
        #region Location
        public string Location { get; set; }
        #endregion
        #region ImageId
        public string ImageId { get; set; }
        #endregion
        #endregion


        #region Event
        #region OnFrameChanged
        private void OnFrameChanged(object sender, EventArgs e)
        {
            // Runs on the animator's thread. It does no drawing itself and only queues the update
            // for the UI thread.
            if (m_Bitmap == null)
            {
                return;
            }
            // BeginInvoke queues the update without making the animator thread wait.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OnFrameChangedDelegate(OnFrameChangedInMainThread));
        }
        #endregion
        #region OnFrameChanged
        private void OnFrameChangedInMainThread()
        {
            // Checked again because Dispose may have run between queuing and execution.
            if (m_Bitmap == null)
            {
                return;
            }
            try
            {
                // UpdateFrames moves the bitmap's active frame forward according to the time that
                // has passed.
                ImageAnimator.UpdateFrames(m_Bitmap);
                if (bitmapSource != null)
                {
                    bitmapSource.Freeze();
                }
                // Every frame produces a new BitmapSource from the bitmap's current frame.
                bitmapSource = GetBitmapSource(m_Bitmap);
                Source = bitmapSource;
                InvalidateVisual();
            }
            catch (Exception)
            {
                // Exceptions during a frame update are swallowed, and the frame is skipped.
                // errorCount only records that a failure has happened and never goes above 1.
                if (errorCount <= 0)
                {
                    errorCount++;
                }
                else
                {
                    return;
                }
            }
        }
        #endregion

        private BitmapSource GetBitmapSource(Bitmap img)
        {
            if (img == null)
            {
                return null;
            }
            // GetHbitmap creates a GDI handle. The finally block frees it even when the conversion
            // throws.
            var hbitmap = img.GetHbitmap();
            try
            {
                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hbitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hbitmap);
            }
            return bitmapSource;
        }
        #endregion
    }
}
