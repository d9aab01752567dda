/*
 * WPF Image that shows a GIF given by path or pack URI and animates it when it has several frames.
 * Setting GifSource loads the bitmap: absolute URIs are read from file, and relative ones from
 * application content or resources. For animated images, the System.Drawing ImageAnimator raises
 * frame events on another thread. Each event is queued to the dispatcher, where the current frame
 * is converted to a BitmapSource through a GDI handle that is then deleted. Unloading or loading a
 * new image disposes the previous bitmap and stops its animation.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     动画(用GIF格式))特效展示控件
    ///     使用 GIF图片可以有多帧，且可以动画
    /// </summary>
    public class ImageExtendControl : System.Windows.Controls.Image, IDisposable
    {
        /// <summary>
        /// The callback reloads the image on every non-null change; a null value leaves the current
        /// image in place.
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register(@"GifSource",
            typeof(string), typeof(ImageExtendControl), new UIPropertyMetadata(null, (s, e) =>
            {
                var ctl = s as ImageExtendControl;
                if (ctl.GifSource == null)
                {
                    return;
                }

                string path = ctl.GifSource.ToString();
                ctl.CreateFromSourceString(path);
            }));

        private bool _isAnimate; //是否是动画  

        /// <summary>
        /// Guards StartAnimate and StopAnimate against registering or unregistering the frame
        /// callback twice.
        /// </summary>
        private bool _isAnimating; //是否正在播放动画

        /// <summary>
        /// Kept only for animated images, because ImageAnimator updates frames on it; static
        /// bitmaps are disposed right after conversion.
        /// </summary>
        private Bitmap m_Bitmap;

        //进行动画的图片  
        private BitmapSource bitmapSource;
        private int errorCount;

        /// <summary>
        ///     构造函数
        /// </summary>
        public ImageExtendControl()
        {
        }

        /// <summary>
        ///     表情编码
        /// </summary>
        public string FaceCode { get; set; }

        /// <summary>
        ///     表情
        /// </summary>
        /// <param name="path">文件路径</param>
        private void AnimatedImageControl(string path)
        {
            // Each load subscribes the unload handler, which unsubscribes itself and disposes the
            // bitmap.
            Unloaded += UnloadHandler;
            // A bitmap loaded with Image.FromFile keeps its file open until the bitmap is
            // disposed.
            CreateGifAnimation((Bitmap) System.Drawing.Image.FromFile(path));
        }
        private void UnloadHandler(object sender, object e)
        {
            Unloaded -= UnloadHandler;
            Dispose();
        }


        private void AnimatedImageControl(StreamResourceInfo imageStream)
        {
            Unloaded += UnloadHandler;
            // The bitmap is built on the resource stream, which GDI+ reads from for as long as the
            // bitmap lives.
            CreateGifAnimation(new Bitmap(imageStream.Stream));
        }

        private bool CreateGifAnimation(Bitmap bitmap)
        {
            // Releases any previous bitmap and its animation before the new one is shown.
            Dispose();
            if (ImageAnimator.CanAnimate(bitmap))
            {
                _isAnimate = true;
            }

            // The first frame is shown at once, for both static and animated images.
            bitmapSource = GetBitmapSource(bitmap);

            Source = bitmapSource;

            if (_isAnimate)
            {
                m_Bitmap = bitmap;
                StartAnimate();
            }
            else
            {
                bitmap.Dispose();
                bitmap = null;
            }

            return _isAnimate;
        }

        private void CreateFromSourceString(string source)
        {
            Uri uriResource;
            try
            {
                // An absolute URI such as a full file path goes to the file loader, and a relative
                // one is looked up as pack content or resource. A malformed string, or any error
                // while loading the absolute path, surfaces as FileNotFoundException.
                uriResource = new Uri(source, UriKind.RelativeOrAbsolute);
                if (uriResource.IsAbsoluteUri)
                {
                    AnimatedImageControl(source);
                    return;
                }
            }
            catch
            {
                throw new FileNotFoundException(@"Resource not found.", source);
            }

            AnimatedImageControl(GetGifStreamFromPack(uriResource));
        }

        private StreamResourceInfo GetGifStreamFromPack(Uri uri)
        {
            StreamResourceInfo info;

            try
            {
                // Content files are tried before embedded resources; any failure, including a
                // missing entry, is rethrown as FileNotFoundException with the original error text
                // appended to the name.
                info = Application.GetContentStream(uri);
                if (null == info)
                {
                    info = Application.GetResourceStream(uri);
                }

                if (null == info)
                {
                    throw new FileNotFoundException(@"Resource not found.", uri.ToString());
                }
            }
            catch (Exception exception)
            {
                throw new FileNotFoundException(@"Resource not found.", uri + exception.ToString());
            }

            return info;
        }

        /// <summary>
        ///     开启动画
        /// </summary>
        /// <returns>成功则返回true，失败则返回false（原因可能是动画已经开启）</returns>
        public bool StartAnimate()
        {
            if (!_isAnimate)
            {
                return false;
            }

            if (_isAnimating) //如果正在播放动画  
            {
                return false;
            }

            // ImageAnimator calls OnFrameChanged from its own thread whenever a new frame is due.
            ImageAnimator.Animate(m_Bitmap, OnFrameChanged);
            _isAnimating = true;
            return true;
        }

        /// <summary>
        ///     关闭动画
        /// </summary>
        /// <returns>成功则返回true，失败则返回false（原因可能是动画已经关闭）</returns>
        public bool StopAnimate()
        {
            if (!_isAnimate)
            {
                return false;
            }

            if (!_isAnimating) //如果已经停止动画  
            {
                return false;
            }

            if (null == m_Bitmap)
            {
                return false;
            }

            ImageAnimator.StopAnimate(m_Bitmap, OnFrameChanged);
            _isAnimating = false;
            return true;
        }

        public void Dispose()
        {
            if (m_Bitmap != null)
            {
                // The frame callback is unregistered before the bitmap is disposed.
                StopAnimate();
                m_Bitmap.Dispose();
            }

            m_Bitmap = null;
            bitmapSource = null;
        }

        public string GifSource
        {
            get { return (string) GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public string Location { get; set; }

        /// <summary>
        ///     头像Id
        /// </summary>
        public string ImageId { get; set; }

        [DllImport(@"gdi32")]
        private static extern int DeleteObject(IntPtr o);

        private void OnFrameChanged(object sender, EventArgs e)
        {
            if (null == m_Bitmap)
            {
                return;
            }

            // Frame events arrive off the UI thread, so the update is queued to the dispatcher;
            // the null check is repeated there because Dispose may run in between.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OnFrameChangedDelegate(OnFrameChangedInMainThread));
        }

        private void OnFrameChangedInMainThread()
        {
            if (null == m_Bitmap)
            {
                return;
            }

            try
            {
                // UpdateFrames moves the bitmap to the current frame; the old BitmapSource is
                // frozen and replaced by a new one built from that frame.
                ImageAnimator.UpdateFrames(m_Bitmap);
                if (null != bitmapSource)
                {
                    bitmapSource.Freeze();
                }

                bitmapSource = GetBitmapSource(m_Bitmap);
                Source = bitmapSource;
                InvalidateVisual();
            }
            catch (Exception)
            {
                // Exceptions during a frame update are swallowed, and errorCount only records that
                // one occurred.
                if (errorCount > 0)
                {
                    return;
                }

                errorCount++;
            }
        }

        private BitmapSource GetBitmapSource(Bitmap img)
        {
            if (null == img)
            {
                return null;
            }

            // GetHbitmap creates a GDI bitmap that the managed side does not free, so it is
            // deleted in finally through gdi32 DeleteObject after WPF has copied the pixels.
            IntPtr bitmap = img.GetHbitmap();

            try
            {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(bitmap);
            }

            return bitmapSource;
        }

        private delegate void OnFrameChangedDelegate();
    }
}
