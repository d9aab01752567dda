/*
 * Fits a video's frame size into a thumbnail box. GetVideoSize reads the width and height of the
 * first video stream with MediaInfoDotNet. CalcVideoThumbnailSize passes those to a shared
 * thumbnail calculator, or uses the whole box when no size is found.
 */
using System.Drawing;
using MediaInfoDotNet;

namespace SolreVia.Common
{
    static class VideoHelper
    {
        /// <summary>
        /// 计算视频缩略图大小，等比例缩放，尽量充满区域
        /// </summary>
        ///	<param name="path">视频文件路径</param> 
        /// <param name="maxWidth">最大宽度</param>
        /// <param name="maxHeight">最大高度</param>
        /// <returns></returns>
        public static Size CalcVideoThumbnailSize(string path, int maxWidth, int maxHeight)
        {
            Size size = GetVideoSize(path);
            //获取图片尺寸失败
            if (size == Size.Empty) return new Size(maxWidth, maxHeight);
            int width = size.Width;
            int height = size.Height;
            //计算缩率图尺寸
            global::Common.CommonLibrary.ImageConverter.CalcThumbnailSize(ref width, ref height, maxWidth, maxHeight);
            return new Size(width, height);
        }

        /// <summary>
        /// 获取视频尺寸
        /// </summary>
        ///	<param name="path">视频文件路径</param> 
        /// <returns></returns>
        public static Size GetVideoSize(string path)
        {
            MediaFile Media = new MediaFile(path);
            if (Media.Video.Count > 0)
            {
                var Video = Media.Video[0];
                return new Size(Video.width, Video.height);
            }

            return new Size();
        }
    }
}
