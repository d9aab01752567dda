/*
 * Turns user ids into small avatar bitmaps read from per-user files in one directory, and
 * downloads the files that are absent. DownloadUserHeads saves each face to the path that
 * HeaderFile builds from the id, and GetUserImageSource decodes that same path. If there is no
 * file or it fails to decode, a gray square is used instead, and the result is grayed for offline
 * users. The directory is shared state of the single Instance, so SetFileUrl has to run before
 * both methods, or the temp folder is used.
 */
using Common.IM.TIMEntity.UserProfile;
using IMControl.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IMControl.Helper
{
    /// <summary>
    /// 用户头像：下载到头像目录（文件名为用户ID），按在线状态（离线为灰度）和尺寸取图
    /// </summary>
    public class HeaderHelper : IDisposable
    {
        public static HeaderHelper Instance { get; } = new HeaderHelper();

        string headerDir = Path.GetTempPath();

        public void SetFileUrl(string dir)
        {
            headerDir = dir;
        }

        string HeaderFile(string id) => Path.Combine(headerDir, id + ".img");

        public BitmapSource GetUserImageSource(UserProfile user, UserIconInfo.UserState state, UserIconInfo.ImageSize size, bool reload)
        {
            return GetUserImageSource(user?.Identifier, state, size, reload);
        }

        /// <summary>reload：不用已解码的缓存，重新读头像文件</summary>
        public BitmapSource GetUserImageSource(string id, UserIconInfo.UserState state, UserIconInfo.ImageSize size, bool reload)
        {
            // Only Size24x24 gives 24; every other value, UId included, gives 48. The number is
            // used both as the decode width and as the placeholder size.
            int pixels = size == UserIconInfo.ImageSize.Size24x24 ? 24 : 48;
            BitmapSource image = null;
            var file = id == null ? null : HeaderFile(id);
            if (file != null && File.Exists(file))
            {
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not held open and
                    // a later download can replace it.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.CreateOptions = reload ? BitmapCreateOptions.IgnoreImageCache : BitmapCreateOptions.None;
                    bitmap.DecodePixelWidth = pixels;
                    bitmap.UriSource = new Uri(file);
                    bitmap.EndInit();
                    image = bitmap;
                }
                catch (Exception)
                {
                    image = null;
                }
            }
            if (image == null)
            {
                // Decode failures also end here: a square Gray8 bitmap with one byte per pixel,
                // every byte set to the same value.
                image = BitmapSource.Create(pixels, pixels, 96, 96, PixelFormats.Gray8, null, Enumerable.Repeat((byte)0xC0, pixels * pixels).ToArray(), pixels);
            }
            if (state == UserIconInfo.UserState.Offline)
            {
                image = new FormatConvertedBitmap(image, PixelFormats.Gray8, null, 0);
            }
            image.Freeze();
            return image;
        }

        /// <summary>下载还没有的头像</summary>
        public async Task DownloadUserHeads(IEnumerable<UserProfile> users)
        {
            foreach (var user in users.Where(u => u?.Identifier != null && Uri.IsWellFormedUriString(u.FaceUrl, UriKind.Absolute)))
            {
                var file = HeaderFile(user.Identifier);
                // Existing files are never refreshed, so a changed FaceUrl has no effect while the
                // old file remains.
                if (File.Exists(file)) continue;
                try
                {
                    Directory.CreateDirectory(headerDir);
                    using (var client = new WebClient())
                    {
                        await client.DownloadFileTaskAsync(user.FaceUrl, file);
                    }
                }
                catch (Exception)
                {
                    // Removes a partial file so that the next call retries this user instead of
                    // skipping it.
                    File.Delete(file);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
