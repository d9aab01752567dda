using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Common.CommonLibrary
{
    public static class ImageConverter
    {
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
