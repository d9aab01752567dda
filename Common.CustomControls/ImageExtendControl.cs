/*
 * Plays animated GIFs in a WPF Image by letting System.Drawing's ImageAnimator drive frame changes
 * and copying each frame into a new BitmapSource. Setting GifSource loads the file or pack
 * resource and shows the first frame at once. If the image has several frames, the GDI+ bitmap is
 * kept in m_Bitmap and animates while the control is visible. Frame events arrive off the UI
 * thread and are posted to the Dispatcher, where the frame is advanced and converted; unloading
 * disposes the bitmap.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Resources;
using Image = System.Windows.Controls.Image;

namespace Common.CustomControls
{
    /// <summary>
    /// 用来解决gif闪烁问题
    /// </summary>
    public class ImageExtendControl : Image, IDisposable
    {
        #region Fields
        /// <summary>
        /// _isAnimate means the loaded bitmap has several frames; _isAnimating means OnFrameChanged
        /// is registered with ImageAnimator, which guards against registering it twice.
        /// </summary>
        private bool _isAnimate, _isAnimating;
        /// <summary>
        /// The GDI+ bitmap that ImageAnimator advances; it is kept only for animated images and set
        /// to null by Dispose, which the frame handlers check.
        /// </summary>
        private System.Drawing.Bitmap m_Bitmap;
        private BitmapSource bitmapSource;
        /// <summary>
        /// Counts caught frame errors, but it never passes 1 because later errors return before
        /// incrementing.
        /// </summary>
        private int errorCount;
        #endregion
        #region Constructors

        public ImageExtendControl()
        {
            this.Unloaded += UnloadHandler;
            this.IsVisibleChanged += ImageIsVisibleChanged;
        }
        #endregion
        #region override Method
        public string FaceCode { get; set; }
        #endregion
        #region  公有方法

        /// <summary>
        /// 路径加载GIF
        /// </summary>
        /// <param name="path"></param>
        private void AnimatedImageControl(string path)
        {
            // Image.FromFile keeps the file open for as long as the bitmap lives, so an animated
            // GIF stays locked until Dispose; a static one is released at once in
            // CreateGifAnimation.
            CreateGifAnimation((Bitmap)System.Drawing.Image.FromFile(path));
        }

        /// <summary>
        /// 是否可见设置动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden images stop getting frame events, so no Dispatcher work is queued for them;
            // StartAnimate and StopAnimate ignore calls that would not change state.
            if (this.IsVisible)
                StartAnimate();
            else
                StopAnimate();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnloadHandler(object sender, object e)
        {
            // Unsubscribed first so this runs once even if the control is unloaded again.
            this.Unloaded -= UnloadHandler;
            Dispose();
        }
        
        /// <summary>
        /// GIF流创建动画
        /// </summary>
        /// <param name="imageStream"></param>
        private void AnimatedImageControl(StreamResourceInfo imageStream)
        {
            // The resource stream is handed to the Bitmap, which reads frames from it later, so it
            // is not closed here.
            this.CreateGifAnimation(new System.Drawing.Bitmap(imageStream.Stream));
        }

        /// <summary>
        /// GIF动画类
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private bool CreateGifAnimation(Bitmap bitmap)
        {
            if (System.Drawing.ImageAnimator.CanAnimate(bitmap))
            {
                _isAnimate = true;
            }
            // The first frame is shown straight away, before any frame event, so the control is
            // not blank while waiting for the animation.
            bitmapSource = GetBitmapSource(bitmap);
            this.Source = bitmapSource;
            if (_isAnimate == true)
            {
                // Only animated bitmaps are kept, since later frames are read from them; if the
                // control is not yet visible, the animation starts on the next visibility change.
                m_Bitmap = bitmap;
                if (this.IsVisible == true)
                    StartAnimate();
            }
            else
            {
                // A static image needs nothing more once its frame is copied into bitmapSource, so
                // the GDI+ bitmap is disposed here.
                bitmap.Dispose();
                bitmap = null;
            }
            return _isAnimate;
        }

        /// <summary>
        /// 来源字符串
        /// </summary>
        /// <param name="source"></param>
        private void CreateFromSourceString(string source)
        {
            try
            {
                // RelativeOrAbsolute lets one string take either form: an absolute one such as a
                // drive path is opened as a file, and a relative one is looked up as a pack
                // resource.
                Uri uri = new Uri(source, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    this.AnimatedImageControl(source);
                    return;
                }
                this.AnimatedImageControl(GetGifStreamFromPack(uri));
            }
            catch
            {
                // Every failure, including a bad image format, surfaces as FileNotFoundException
                // carrying the source string, which the GifSource callback catches.
                throw new FileNotFoundException("Resource not found.", source);
            }
        }

        /// <summary>
        /// 获得封包的GIF流
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private StreamResourceInfo GetGifStreamFromPack(Uri uri)
        {
            StreamResourceInfo imageStream;
            try
            {
                imageStream = System.Windows.Application.GetContentStream(uri);

                if (imageStream == null)
                {
                    imageStream = System.Windows.Application.GetResourceStream(uri);
                }
                if (imageStream == null)
                {
                    throw new FileNotFoundException("Resource not found.", uri.ToString());
                }
            }
            catch (Exception ee)
            {
                // Both the null case above and any lookup error end up here, wrapped again with
                // the original error text appended to the file name.
                throw new FileNotFoundException("Resource not found.", uri.ToString() + ee.ToString());
            }
            return imageStream;
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        /// <returns></returns>
        public bool StartAnimate()
        {
            // Returns false and does nothing when the image is static or already animating, so
            // repeated visibility changes never register OnFrameChanged twice.
            if (_isAnimate == false)
            {
                return false;
            }
            if (_isAnimating == true)
            {
                return false;
            }
            System.Drawing.ImageAnimator.Animate(m_Bitmap, OnFrameChanged);
            _isAnimating = true;
            return true;
        }

        /// <summary>
        /// 停止动画
        /// </summary>
        /// <returns></returns>
        public bool StopAnimate()
        {
            if (_isAnimate == false)
            {
                return false;
            }

            // Same guards as StartAnimate plus a null check, so calling it after Dispose or before
            // any GIF has loaded does nothing.
            if (_isAnimating == false)
            {
                return false;
            }
            if (m_Bitmap == null)
            {
                return false;
            }
            System.Drawing.ImageAnimator.StopAnimate(m_Bitmap, OnFrameChanged);
            _isAnimating = false;
            return true;
        }

        

        /// <summary>
        /// 释放动画持有的资源
        /// </summary>
        public void Dispose()
        {
            if (m_Bitmap != null)
            {
                // Stopped before disposing so ImageAnimator no longer reads the bitmap; both
                // references are cleared afterwards, and the frame handlers return early on the
                // null bitmap.
                this.StopAnimate();
                m_Bitmap.Dispose();
            }
            m_Bitmap = null;
            bitmapSource = null;
        }


        /// <summary>
        /// 使用设置GIF文件属性的方式 使用绝对路径 相对路径 资源文件
        /// </summary>
        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        /// <summary>
        /// 资料显示位置：1：云盘文件；2：课程资料
        /// </summary>
        public String Location { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public String ImageId { get; set; }
        #endregion


        #region 私有方法

        /// <summary>
        /// 帧叠加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator calls this from its own thread, so the Image is not touched here; the
            // work is queued on the Dispatcher instead.
            if (m_Bitmap == null)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OnFrameChangedDelegate(OnFrameChangedInMainThread));
        }

        /// <summary>
        /// 次线程创建帧的实例
        /// </summary>
        private void OnFrameChangedInMainThread()
        {
            // Checked again because Dispose may run between queueing and running.
            if (m_Bitmap == null)
            {
                return;
            }
            try
            {
                // Advances m_Bitmap to the frame now due; GetBitmapSource then copies that frame,
                // so the two must run in this order.
                System.Drawing.ImageAnimator.UpdateFrames(m_Bitmap);
                if (bitmapSource != null)
                {
                    bitmapSource.Freeze();
                }
                bitmapSource = GetBitmapSource(m_Bitmap);
                this.Source = bitmapSource;
                this.InvalidateVisual();
            }
            catch (System.Exception)
            {
                // Frame errors are swallowed: the first one increments errorCount, later ones
                // return at once, and in both cases the previous frame stays on screen.
                if (errorCount > 0)
                {
                    return;
                }
                errorCount++;
            }
        }

        /// <summary>
        /// 获得帧的位图资源
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapSource GetBitmapSource(System.Drawing.Bitmap img)
        {
            if (img == null)
            {
                return null;
            }
            // GetHbitmap creates a GDI handle the garbage collector does not track, so it is
            // deleted in finally even if the conversion throws; otherwise each frame would leak a
            // handle.
            IntPtr hBitmap = img.GetHbitmap();
            try
            {
                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
            return bitmapSource;
        }
        #endregion
        #region Native methods

        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        static extern int DeleteObject(IntPtr o);
        #endregion
        #region 静态变量

        /// <summary>
        /// 使用绝对路径 相对路径 资源文件 设置gif
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register(
            "GifSource",
            typeof(string),
            typeof(ImageExtendControl),
            new UIPropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                ImageExtendControl gift = s as ImageExtendControl;
                // Setting GifSource to null does nothing, so the last image and any running
                // animation stay as they are.
                if (gift == null || gift.GifSource == null)
                {
                    return;
                }

                string stringSource = gift.GifSource.ToString();
                try
                {
                    // A missing or unreadable source is caught and ignored, so a wrong path leaves
                    // the control showing whatever it had.
                    gift.CreateFromSourceString(stringSource);
                }
                catch (System.IO.FileNotFoundException)
                {
                }

            }));
        #endregion


        #region 私有委托
        delegate void OnFrameChangedDelegate();
        #endregion

    }

}
