using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Common.CommonLibrary
{
    public static class ImageConverter
    {
        /// <summary>
        /// 等比例缩放到最大宽高之内，尽量充满区域
        /// </summary>
        public static void CalcThumbnailSize(ref int width, ref int height, int maxWidth, int maxHeight)
        {
            if (width <= 0 || height <= 0)
            {
                width = maxWidth;
                height = maxHeight;
                return;
            }
            double scale = System.Math.Min((double)maxWidth / width, (double)maxHeight / height);
            width = (int)(width * scale);
            height = (int)(height * scale);
        }

        /// <summary>
        /// GDI位图转WPF图像（经png流）
        /// </summary>
        public static BitmapFrame ConvertToBitmapFrame(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
