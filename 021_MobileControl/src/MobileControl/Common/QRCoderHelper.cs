/*
 * Renders text as a QR code with an optional centre logo and returns it as a WPF BitmapFrame,
 * disposing the generator, code data and intermediate bitmap after the conversion.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using Common.CommonLibrary;
using QRCoder;
using ImageConverter = Common.CommonLibrary.ImageConverter;

namespace MobileControl.Common
{
    internal class QRCoderHelper
    {
        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="pixelsPerModule">每个码点的像素数</param>
        /// <param name="info">二维内容</param>
        /// <param name="qrColor">二维码颜色</param>
        /// <param name="qrBackgroundColor">二维码背景色</param>
        /// <param name="logo">中心图标</param>
        /// <param name="iconSizePercent">图标尺寸占比</param>
        /// <param name="iconBorderWidth">图标边框宽度</param>
        public static BitmapFrame CreateQR(
            int pixelsPerModule,
            string info,
            Color qrColor,
            Color qrBackgroundColor,
            System.Drawing.Bitmap logo = null,
            int iconSizePercent = 15,
            int iconBorderWidth = 6
        )
        {
            using (var qrGenerator = new QRCodeGenerator())
            {
                //生成数据
                using (var qrCodeData = qrGenerator.CreateQrCode(info, QRCodeGenerator.ECCLevel.L))
                {
                    //生成二维码图片
                    using var qrCode = new QRCode(qrCodeData);
                    // The final false turns off the quiet zone, so the image is just modules times
                    // pixelsPerModule wide: 21 modules at 10 pixels give 210 pixels.
                    using var qrBmp = qrCode.GetGraphic(pixelsPerModule, qrColor, qrBackgroundColor, logo, iconSizePercent, iconBorderWidth, false);

                    return ImageConverter.ConvertToBitmapFrame(qrBmp);
                }
            }
        }
    }
}
