/*
 * Runs background work for a whiteboard feature: cropping image regions (optionally passing the
 * crop to an OCR helper), adjusting an image's brightness, contrast and alpha pixel by pixel,
 * exporting numbered PNG pages to a PDF, packing a board folder and the media it references into a
 * zip, and uploading files to Aliyun OSS as resumable multipart uploads. Many public methods start
 * a thread or task and hand results back only through the public delegate fields, so those
 * delegates run off the caller's thread. The plain M_Action_ delegates are invoked without a null
 * check, so they must be assigned before the matching method is called. The save-and-upload path
 * chains SavePdfFile, PackageBoardContent and SingFileUpload, then a chapter-resource update, a
 * rewrite of the JSON map of ink-file MD5s, and an update of the shared current-knowledge record.
 */
using Aliyun.OSS;
using Aliyun.OSS.Model;
using Aliyun.OSS.Util;
using Autofac;
using Common.ServiceLocator;
using ImageResizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Writers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Common;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.Services.IServices;
using RalneNix;

namespace SolreVia.Server
{
    /// <summary>
    /// Holds no state between calls except the callback delegates and the most recently started
    /// thread.
    /// </summary>
    public class DesigenPanelServer
    {
        /// <summary>
        /// SaveBoardContent sends 0 when it starts and 1 only when one of its steps throws; no
        /// separate success value is sent.
        /// </summary>
        public Action<int> M_Action_Progress;
        /// <summary>
        /// Receives the saved crop path from CutItemPicture or the recognised text from
        /// CutItemPictureAndOCR; an empty string signals failure.
        /// </summary>
        public Action<string> M_Action_CutPic;
        /// <summary>
        /// Receives the adjusted frame from ChangeItemImgBrightness, or null when loading or
        /// adjusting the image threw.
        /// </summary>
        public Action<BitmapFrame> M_Action_EditPic;
        /// <summary>
        /// DelayDeal calls this with the same millisecond value it slept for, so a listener can
        /// tell several delays apart.
        /// </summary>
        public Action<int> M_Action_DelayDeal;
        /// <summary>
        /// Every threaded method overwrites this with its newest thread, so earlier threads keep
        /// running but are no longer referenced here.
        /// </summary>
        private Thread t1;

        /// <summary>
        /// 过程进度回调  0 保存进度 1 上传进度  2 上传失败或 保存失败
        /// </summary>
        public Action<int, int> M_Action_SaveAndUploadProgress;

        /// <summary>
        /// 延时执行
        /// </summary>
        /// <param name="value">延时时长 单位 毫秒</param>
        public void DelayDeal(int value)
        {
            // Sleeping on a new thread lets the caller return at once; the callback then runs on
            // that worker thread, and any exception it throws is swallowed by the empty catch.
            t1 = new Thread(() =>
            {
                try
                {
                    Thread.Sleep(value);
                    M_Action_DelayDeal(value);
                }
                catch
                {

                }
            });
            t1.Start();
        }

        /// <summary>
        /// 对截取的图片进行裁剪
        /// 截取的窗口比 原始img 小 就比如说 原始img 600*400  窗口 500*300 。
        /// 那么就 全 初始化 900 600
        /// </summary>
        /// <param name="picPath"></param>
        /// <param name="rect"></param>
        public void CutItemPicture(string picPath, Rect rect, string itemImgPath)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    LogHelper.Info("保存图片");
                    // Builds an ImageResizer crop from the rect's corners rather than its size,
                    // e.g. Rect(10,20,100,50) has Right 110 and Bottom 70 and gives
                    // crop=10,20,110,70.
                    string param = string.Format("crop={0},{1},{2},{3}", rect.Left, rect.Top,
                              rect.Right, rect.Bottom
                              );
                    ResizeSettings r = new ResizeSettings(param);
                    //保存图片名称
                    string newFileName = Guid.NewGuid().ToString();
                    // A fresh GUID name stops one crop from overwriting another in designInkPath;
                    // the source file's extension is kept for the output.
                    string newFileExtension = Path.GetExtension(picPath);
                    string picSavePath = Path.Combine(Constant.designInkPath, newFileName + newFileExtension);
                    ImageBuilder.Current.Build(picPath, picSavePath, r);
                    M_Action_CutPic(picSavePath);
                    LogHelper.Info("保存图片完成");
                }
                catch
                {
                    // An empty path tells the listener the crop failed.
                    M_Action_CutPic("");
                }
            });
            t1.Start();
        }
        /// <summary>
        /// 对截取的图片进行裁剪
        /// 截取的窗口比 原始img 小 就比如说 原始img 600*400  窗口 500*300 。
        /// 那么就 全 初始化 900 600
        /// </summary>
        /// <param name="picPath"></param>
        /// <param name="rect"></param>
        public void CutItemPictureAndOCR(string picPath, Rect rect, string itemImgPath)
        {
            t1 = new Thread(() =>
            {
                // Set once text has been passed to the listener, so a later failure in the points
                // request does not send a second, empty result.
                bool isRecognized = false;
                try
                {
                    string param = string.Format("crop={0},{1},{2},{3}", rect.Left, rect.Top,
                             rect.Right, rect.Bottom
                             );
                    ResizeSettings r = new ResizeSettings(param);
                    // This crop only feeds the OCR step, so it goes to the temp folder instead of
                    // designInkPath.
                    string tempPath = Path.GetTempPath();
                    //保存图片名称
                    string newFileName = Guid.NewGuid().ToString();
                    string newFileExtension = Path.GetExtension(picPath);
                    string picSavePath = Path.Combine(tempPath, newFileName + newFileExtension);
                    ImageBuilder.Current.Build(picPath, picSavePath, r);
                    // Waits 100 ms before checking that the crop file exists and handing it to the
                    // OCR helper in "file" mode.
                    Thread.Sleep(100);
                    if (File.Exists(picSavePath))
                    {
                        BaiduOCR baiduOCR = new BaiduOCR();
                        string text = baiduOCR.GeneralBasicDemo("file", picSavePath);
                        M_Action_CutPic(text);
                        isRecognized = true;
                    }
                    string domain = Constant.RedirectUrl;
                    string api = "comms/microLecturer/updateUserIntegral";
                    // Sends a GET with type 1, the first logged-in user's id, a hardware flag of
                    // "1" or "0" and the access token; an empty user list or a failed request only
                    // reaches the catch, which stays silent once text has already been delivered.
                    UserLogPostResult result = ServiceHelper.GetjsonModel<UserLogPostResult>(ServiceHelper.GetJson(domain + "/" + api + "?type=" + 1 + "&userId=" + Constant.Login_UserList[0].UserId + "&hasHardware=" + (Constant.IsHardware? "1":"0") + "&access_token=" + ServiceHelper.GetToken()));
                }
                catch
                {
                    // Reports failure only when no text has gone out yet, so each call sends at
                    // most one callback.
                    if (!isRecognized)
                        M_Action_CutPic("");
                }
            });
            t1.Start();
        }

        /// <summary>
        /// 调整图片的对比度大小
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="newBrightness"></param>
        public void ChangeItemImgBrightness(string imgPath, int? newBrightness, int? newContrast, int? newOpacity)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    // Loading through System.Drawing, re-encoding to BMP in memory and disposing
                    // the bitmap means the source file is not held open while WPF decodes the
                    // in-memory copy.
                    Bitmap bitmap = new Bitmap(imgPath);
                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    bitmap.Dispose();
                    byte[] buffer = ms.GetBuffer();
                    ms.Close();
                    BitmapImage bimg = new BitmapImage();
                    bimg.BeginInit();
                    bimg.StreamSource = new MemoryStream(buffer);
                    bimg.EndInit();

                    // AdjustImage applies only the adjustments whose argument is non-null;
                    // BitmapFrame.Create wraps the result for the callback.
                    BitmapFrame result = BitmapFrame.Create(AdjustImage(bimg, newBrightness, newContrast, newOpacity));

                    M_Action_EditPic(result);
                }
                catch
                {
                    // Null tells the listener that loading or adjusting failed.
                    M_Action_EditPic(null);
                }
            });
            t1.Start();
        }

        /// <summary>
        /// 调整不透明度 亮度 对比度
        /// </summary>
        /// <param name="image"></param>
        /// <param name="newBrightness"></param>
        /// <returns></returns>
        private BitmapSource AdjustImage(BitmapSource image, int? newBrightness, int? newContrast, int? newOpacity)
        {
            // Converting to Bgra32 gives exactly 4 bytes per pixel, so each int in the array holds
            // one pixel with A in the top byte, then R, G and B.
            image = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            int count = image.PixelWidth * image.PixelHeight;
            int[] pixels = new int[count];

            // Bytes per row, rounded up to whole bytes; for Bgra32 this is width times 4, e.g. 500
            // px gives (500*32+7)/8 = 2000.
            var stride = (image.PixelWidth * image.Format.BitsPerPixel + 7) / 8;

            image.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < count; i++)
            {
                // Unpacks the channels from the packed int by shifting and masking one byte at a
                // time.
                int A = (pixels[i] >> 24) & 0xff;
                int R = (pixels[i] >> 16) & 0xff;
                int G = (pixels[i] >> 8) & 0xff; ;
                int B = pixels[i] & 0xff;

                // Brightness is applied before contrast, so contrast stretches the already shifted
                // values; opacity only ever touches alpha.
                if (newBrightness != null)
                {
                    R = ChangeColorBrightness(R, (int)newBrightness);
                    G = ChangeColorBrightness(G, (int)newBrightness);
                    B = ChangeColorBrightness(B, (int)newBrightness);
                }

                if (newContrast != null)
                {
                    R = ChangeColorContrast(R, (int)newContrast);
                    G = ChangeColorContrast(G, (int)newContrast);
                    B = ChangeColorContrast(B, (int)newContrast);
                }
                if (newOpacity != null)
                {
                    A = ChangeColorOpacity(A, (int)newOpacity);
                }
                // Every value is 0..255, either original or clamped by AdjustColorValue, so the
                // shifts cannot spill into a neighbouring channel; A<<24 may set the sign bit,
                // which is harmless in the default unchecked context.
                int output = (A << 24) + (R << 16) + (G << 8) + B;
                pixels[i] = output;
            }
            // Rebuilds the image with the converted source's size and DPI and the same stride used
            // for CopyPixels.
            return BitmapSource.Create(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Bgra32, image.Palette, pixels, stride);
        }

        /// <summary>
        /// 调整亮度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        private int ChangeColorBrightness(int color, int brightness)
        {
            // Treats brightness as a percentage of the 0..255 range, 2.55 per point: colour 100
            // with brightness 20 becomes 100+51 = 151, with brightness -50 becomes 100-127 = -27
            // and is clamped to 0.
            color = color + (int)(brightness * 2.55);
            return AdjustColorValue(color);
        }

        /// <summary>
        /// 调整不透明度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="opacity"></param>
        /// <returns></returns>
        private int ChangeColorOpacity(int color, int opacity)
        {

            // Lowers alpha by the gap between 255 and the target: alpha 255 with opacity 128
            // becomes 128, alpha 100 with opacity 128 becomes -27 and is clamped to 0; values
            // above 255 raise alpha up to the clamp.
            color = color - (255 - opacity);
            return AdjustColorValue(color);
        }

        /// <summary>
        /// 调整对比度
        /// </summary>
        /// <param name="color"></param>
        /// <param name="newContrast"></param>
        /// <returns></returns>
        private int ChangeColorContrast(int color, int newContrast)
        {

            // The factor is ((100+c)/100) squared and stretches the colour around mid-grey: c=20
            // gives 1.44, and colour 200 becomes ((200/255-0.5)*1.44+0.5)*255 ≈ 231.9, so 231;
            // c=-100 gives 0 and every colour becomes 127.
            var p = ((100 + newContrast) / 100d);
            p *= p;
            var colordataBidao = (((color / 255d) - 0.5) * p + 0.5) * 255;

            // The cast truncates toward zero before clamping, e.g. 231.9 becomes 231.
            return AdjustColorValue((int)colordataBidao);
        }

        /// <summary>
        /// Clamps a channel value into 0..255; values already in range pass through unchanged.
        /// </summary>
        private int AdjustColorValue(int color)
        {
            if (color > 255)
            {
                color = 255;
            }
            else if (color < 0)
            {
                color = 0;
            }
            return color;
        }

        public void SaveMeida(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            t1 = new Thread(() =>
            {
            });
            t1.Start();
        }

        /// <summary>
        /// Writes the PDF and then asks an external PPT control program to build a PPT from the
        /// same folder, count and name; SavePdfFile catches its own errors, so a failed PDF still
        /// lets the PPT message go out.
        /// </summary>
        public void SaveBoardContent(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    M_Action_Progress(0);
                    //先保存pdf
                    LogHelper.Info("保存PDF文件");
                    SavePdfFile(saveFolder, pictureFolder, Count, fileName);
                    LogHelper.Info("保存PPT文件");
                    SendMsgSavePPTFileBySdk(saveFolder, pictureFolder, Count, fileName);

                }
                catch
                {
                    M_Action_Progress(1);
                }
            });
            t1.Start();
        }

        /// <summary>
        /// 保存当前白板内容时更新json 时新记录 且 刷新白板文件md5
        /// </summary>
        public void SaveCurrentBoardContentAndUpload(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            // The async lambda is started and not awaited, so the method returns at once; progress
            // arrives as (0, percent), success as (1, 0) and failure as (2, 0).
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    //更新进度
                    M_Action_SaveAndUploadProgress?.Invoke(0, 0);

                    // On export failure this is an empty string; SingFileUpload builds a FileInfo
                    // from that path before its own try block, so the outer catch reports (2, 0).
                    string strPDF = SavePdfFile(saveFolder, pictureFolder, Count, fileName);

                    M_Action_SaveAndUploadProgress?.Invoke(0, 1);

                    // Returns the zip path, or an empty string if any packaging step threw.
                    string filePath = PackageBoardContent(saveFolder, pictureFolder, fileName);

                    //更新进度
                    M_Action_SaveAndUploadProgress?.Invoke(0, 10);
                    // The zip goes first and, being a .zip, reports per-part progress; the PDF
                    // upload reports none.
                    string strSegPath = SingFileUpload(filePath);

                    string srtPdfPath = SingFileUpload(strPDF);
                    // Either upload returning an empty URL counts as failure, and nothing is sent
                    // to the server.
                    if (string.IsNullOrEmpty(strSegPath) || string.IsNullOrEmpty(srtPdfPath))
                    {
                        M_Action_SaveAndUploadProgress?.Invoke(2, 0);
                        return;
                    }
                    //更新进度
                    M_Action_SaveAndUploadProgress?.Invoke(0, 90);

                    // 更新 课程辅导资料
                    CourseChapterSourceInfo postModel = new CourseChapterSourceInfo();
                    postModel.fileName =  "板书笔记.pdf";
                    // fileSize is the local PDF's length in bytes as a string; chapterId is filled
                    // from the fileName argument.
                    postModel.fileSize = new FileInfo(strPDF).Length.ToString();
                    postModel.chapterId = fileName;
                    postModel.zipOrRarPath = strSegPath;
                    postModel.pdfPath = srtPdfPath;
                    // The MD5 comes from the local zip that was just uploaded.
                    postModel.zipMd5 = FileHelper.GetMD5HashFromFile(filePath).ToString();

                    // The chapter record is updated through the resolved service; a false result
                    // stops before any local state changes.
                    if (!await UpdateChapterLinkSourceAsync(postModel))
                    {
                        M_Action_SaveAndUploadProgress?.Invoke(2, 0);
                        return;
                    }
                    // Only after the server accepts does the local MD5 map get rewritten and the
                    // shared knowledge record point at the new zip URL and MD5.
                    UpdateFileMd5();
                    UpdateCurKnowledge(postModel.zipOrRarPath, postModel.zipMd5);

                    //更新进度
                    M_Action_SaveAndUploadProgress?.Invoke(0, 100);

                    // (1, 0) follows (0, 100) to tell the listener the whole chain finished.
                    M_Action_SaveAndUploadProgress?.Invoke(1, 0);
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the awaited service call, ends as (2, 0)
                    // and is logged.
                    M_Action_SaveAndUploadProgress?.Invoke(2, 0);
                    LogHelper.Error("保存白板内容失败", ex);
                }
            });
        }

        private void UpdateCurKnowledge(string boardFilePath,string boardFileMd5)
        {
            // Writes into the record held by RalneNixHelper.curKnowledge, so other readers of that
            // object see the new URL and MD5 immediately.
            RalneNixHelper.curKnowledge.witeboardFileUrl = boardFilePath;
            RalneNixHelper.curKnowledge.witeboardFileMd5 = boardFileMd5;
        }

        /// <summary>
        /// 保存当前板书内容时更新 白板文件md5.json
        /// </summary>
        private void UpdateFileMd5()
        {
            try
            {
                // The map file sits beside the ink folder, named after it with ".json" appended.
                string curFile = GetCurMd5FileName();
                DirectoryInfo strFolder = new DirectoryInfo(Constant.designInkPath);
                if (!strFolder.Exists)
                {
                    return;
                }
                // Keys are full paths and the map is rebuilt from scratch, so files gone from the
                // folder drop out of the JSON; GetFiles lists only the top level, not subfolders.
                Dictionary<string, string> filesMd5Pairs = new Dictionary<string, string>();
                FileInfo[] files = strFolder.GetFiles();
                foreach (FileInfo fileInfo in files)
                {
                    string md5 = FileHelper.GetMD5HashFromFile(fileInfo.FullName).ToString();
                    filesMd5Pairs[fileInfo.FullName] = md5;
                }
                SerializeFilesMd5PairsJsonFile(curFile, filesMd5Pairs);
            }
            catch(Exception ex)
            {
                // Failures are only logged so a finished upload is still reported as a success.
                LogHelper.Error("保存白板内容时更新文件md5失败",ex);
            }
        }

        /// <summary>
        /// 获得目前json键值对文件的完整名称
        /// </summary>
        /// <returns></returns>
        public static string GetCurMd5FileName()
        {
            string strPath = Path.GetDirectoryName(Constant.designInkPath);
            string strFileName = Path.GetFileName(Constant.designInkPath);

            string newCurFile = Path.Combine(strPath, strFileName + ".json");
            // Appends ".json" to designInkPath as written, e.g. C:\data\ink gives
            // C:\data\ink.json.
            return Constant.designInkPath + ".json";
        }

        /// <summary>
        /// 结束上课课程时保存最终的板书内容时更新json，不提示
        /// </summary>
        public void SaveCurrentBoardContentAndUploadNoTip(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            // Same steps as SaveCurrentBoardContentAndUpload but with no progress callbacks:
            // SingFileUploadNotip sends none and SingFileUpload reports only for .zip files, and
            // every exception is swallowed.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string strPDF = SavePdfFile(saveFolder, pictureFolder, Count, fileName);

                    string filePath = PackageBoardContent(saveFolder, pictureFolder, fileName);
                    string strSegPath = SingFileUploadNotip(filePath);
                    string srtPdfPath = SingFileUpload(strPDF);
                    // A failed upload ends the task silently, leaving the chapter record
                    // untouched.
                    if (string.IsNullOrEmpty(strSegPath) || string.IsNullOrEmpty(srtPdfPath))
                    {
                        return;
                    }
                    //更新课程辅导资料
                    CourseChapterSourceInfo postModel = new CourseChapterSourceInfo();
                    postModel.fileName =  "板书笔记.pdf";
                    postModel.fileSize = new FileInfo(strPDF).Length.ToString();
                    postModel.chapterId = fileName;
                    postModel.zipOrRarPath = strSegPath;
                    postModel.pdfPath = srtPdfPath;
                    postModel.zipMd5 = FileHelper.GetMD5HashFromFile(filePath).ToString();

                    // Uses the synchronous HTTP PUT path instead of the service, and its result is
                    // not checked.
                    UpdateChapterLinkSource(postModel);
                }
                catch (Exception)
                {

                }
            });
        }

        #region 打包白板内容
        /// <summary>
        /// Copies the board folder to temp, adds non-XML files to a zip as they are, rewrites each
        /// XML's image and video references to GUID entry names and adds the referenced media under
        /// those names, then writes saveFolder\packageFileName.zip; any exception yields an empty
        /// string.
        /// </summary>
        private string PackageBoardContent(string saveFolder, string packageFolder, string packageFileName)
        {
            var path = "";

            try
            {
                //先复制出一份锁定目标文件目录
                string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetFileName(packageFolder));

                if (Directory.Exists(tempFolder))
                {
                    Directory.Delete(tempFolder, true);
                }

                ApplicationHelper.CopyFolder(packageFolder, Path.GetTempPath());
                // From here on packageFolder means the copy, which assumes CopyFolder placed it
                // under the source folder's own name inside the temp path.
                packageFolder = tempFolder;

                #region 使用Zip.AddEntry()添加单个文件
                using (var archive = ZipArchive.Create())
                {
                    var folder = new DirectoryInfo(packageFolder);
                    string tarPath = String.Empty; //压缩后的文件名

                    //记录需要替换的文件名
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    foreach (var file in folder.GetFiles())
                    {
                        if (file.Extension.ToLower() != ".xml")
                        {
                            // The true flag has the archive close the read stream when it is done
                            // with it.
                            archive.AddEntry(file.Name, file.OpenRead(), true);
                            continue;
                        }
                        XElement xe = XElement.Load(file.FullName);
                        // Each DesignerItem needs ImgSourcePath, ImgEditPath and Content elements;
                        // a missing one throws and the whole package comes back empty.
                        foreach (XElement designerItmes in xe.Elements("DesignerItems").Elements("DesignerItem"))
                        {
                            string strimgsourcePath = designerItmes.Element("ImgSourcePath").Value;
                            if (dictionary.ContainsKey(strimgsourcePath))
                                tarPath = dictionary[strimgsourcePath];
                            else
                            {
                                // A new entry name is a GUID plus the original extension, so equal
                                // file names from different folders cannot collide.
                                tarPath = Guid.NewGuid().ToString() + Path.GetExtension(strimgsourcePath);
                                FileInfo tellfile = new FileInfo(strimgsourcePath);
                                archive.AddEntry(tarPath, tellfile.OpenRead(), true);
                                dictionary.Add(strimgsourcePath, tarPath);
                            }

                            designerItmes.Element("ImgSourcePath").Value = tarPath;

                            string strimgEditsourcePath = designerItmes.Element("ImgEditPath").Value;
                            if (dictionary.ContainsKey(strimgEditsourcePath))
                                tarPath = dictionary[strimgEditsourcePath];
                            else
                            {
                                tarPath = Guid.NewGuid().ToString() + Path.GetExtension(strimgEditsourcePath);
                                FileInfo imgfile = new FileInfo(strimgEditsourcePath);
                                archive.AddEntry(tarPath, imgfile.OpenRead(), true);
                                dictionary.Add(strimgEditsourcePath, tarPath);
                            }

                            var imgEditPath = "file:///" + strimgEditsourcePath.Replace("\\", "/");
                            var tem = designerItmes.Element("Content").Value.Replace(imgEditPath, tarPath);

                            designerItmes.Element("ImgEditPath").Value = tarPath;
                            designerItmes.Element("Content").Value = tem;
                        }
                        foreach (XElement designerItmes in xe.Elements("VideoItems").Elements("VideoItem"))
                        {
                            string strVideoSourcePath = designerItmes.Element("VideoSourcePath").Value;
                            if (dictionary.ContainsKey(strVideoSourcePath))
                                tarPath = dictionary[strVideoSourcePath];
                            else
                            {
                                tarPath = Guid.NewGuid().ToString() + Path.GetExtension(strVideoSourcePath);
                                FileInfo tellfile = new FileInfo(strVideoSourcePath);
                                archive.AddEntry(tarPath, tellfile.OpenRead(), true);
                                dictionary.Add(strVideoSourcePath, tarPath);
                            }

                            string imgEditPath = strVideoSourcePath;
                            // Video content is matched on the raw path, with no file URI form.
                            var tem = designerItmes.Element("Content").Value.Replace(imgEditPath, tarPath);

                            designerItmes.Element("VideoSourcePath").Value = tarPath;
                            designerItmes.Element("Content").Value = tem;
                        }
                        // The rewritten XML replaces the temp copy before being added, so the
                        // archive holds the renamed references while the live folder keeps the
                        // originals.
                        xe.Save(file.FullName);
                        archive.AddEntry(file.Name, file.OpenRead(), true);
                    }

                    path = Path.Combine(saveFolder, packageFileName + ".zip");

                    // Deleting first matters because OpenOrCreate on an existing longer file would
                    // leave its old trailing bytes after the new zip.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        // All entries are written with Deflate compression in one pass when the
                        // archive is saved.
                        archive.SaveTo(stream, CompressionType.Deflate);
                    };
                }
                #endregion

            }
            catch
            {
            }

            return path;
        }
        #endregion

        /// <summary>
        /// 调用三方程序保存PPT文件
        /// </summary>
        /// <param name="saveFolder"></param>
        /// <param name="pictureFolder"></param>
        /// <param name="Count"></param>
        /// <param name="fileName"></param>
        void SendMsgSavePPTFileBySdk(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            //通知三方程序保存文件
            SendMsgToPPTControlServer pptControlServer = new SendMsgToPPTControlServer();
            // Fields are joined with '|' in the order savePPT, saveFolder, pictureFolder, Count,
            // fileName, which the receiving program has to split in the same order.
            string sendMsgStr = "savePPT" + "|" + saveFolder + "|" + pictureFolder + "|" + Count.ToString() + "|" + fileName;
            pptControlServer.SendMsgToPPTControl(sendMsgStr);
        }

        /// <summary>
        /// 保存白板内容pdf文件
        /// </summary>
        public string SavePdfFile(string saveFolder, string pictureFolder, int Count, string fileName)
        {
            // One page per existing image named 1.png to Count.png in pictureFolder; missing
            // numbers are skipped, and any exception is logged and gives an empty string.
            string savePath = Path.Combine(saveFolder, fileName + ".pdf");
            try
            {
                PdfDocument document = new PdfDocument();
                document.PageLayout = PdfPageLayout.SinglePage;
                for (int i = 1; i <= Count; i++)
                {
                    string imagePath = Path.Combine(pictureFolder, i.ToString() + ".png");
                    if (File.Exists(imagePath))
                    {
                        document.Pages.Add(new PdfPage());
                        XImage image = null;
                        Image img = Image.FromFile(imagePath);
                        #region 考虑手机拍摄的图片角度问题

                        int[] ids = img.PropertyIdList;
                        // 0x0112 is the EXIF Orientation tag; only its first value byte is read.
                        if (Array.IndexOf(ids, 0x0112) > -1)
                        {
                            int orientation = img.GetPropertyItem(0x0112).Value[0];
                            // Each orientation value maps to the RotateFlip that makes the picture
                            // upright; value 1, and any value outside 1..8, leaves it as is.
                            switch (orientation)
                            {
                                case 1:
                                    // No rotation required.
                                    break;
                                case 2:
                                    img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                    break;
                                case 3:
                                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                    break;
                                case 4:
                                    img.RotateFlip(RotateFlipType.Rotate180FlipX);
                                    break;
                                case 5:
                                    img.RotateFlip(RotateFlipType.Rotate90FlipX);
                                    break;
                                case 6:
                                    img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                    break;
                                case 7:
                                    img.RotateFlip(RotateFlipType.Rotate270FlipX);
                                    break;
                                case 8:
                                    img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                    break;
                            }
                            // This EXIF data is now invalid and should be removed.
                            img.RemovePropertyItem(0x0112);
                        }
                        #endregion

                        // Re-encodes the corrected image as PNG in memory and rewinds the stream
                        // so XImage reads the upright pixels from the start.
                        var imageStream = new MemoryStream(); img.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png); imageStream.Position = 0; image = XImage.FromStream(imageStream);
                        // Sizing the page to the image's size in points lets DrawImage at 0,0 fill
                        // the page exactly.
                        document.Pages[document.Pages.Count - 1].Width = image.PointWidth;
                        document.Pages[document.Pages.Count - 1].Height = image.PointHeight;
                        XGraphics xgraphics = XGraphics.FromPdfPage(document.Pages[document.Pages.Count - 1]);
                        xgraphics.DrawImage(image, 0, 0);
                        xgraphics.Dispose();
                        image.Dispose();
                        img.Dispose();
                    }
                }
                document.Save(savePath);
                document.Close();
                document.Dispose();
                return savePath;
            }
            catch (Exception ex)
            {
                LogHelper.Info("导出pdf出现错误:" + ex.Message);
                return "";
            }
        }

        #region 大文件分段复制
        /// <summary>
        /// 文件分段复制，适用于对大文件进行分段复制操作
        /// </summary>
        /// <param name="fromPath">源文件路径</param>
        /// <param name="toPath">目标文件路径</param>
        /// <param name="eachReadLength">每次复制文件段落大小</param>
        /// <returns>true ：复制成功；false：复制失败</returns>
        private bool CopyFile(string fromPath, string toPath, int eachReadLength)
        {
            // Appends fromPath to the end of toPath in chunks of eachReadLength: a 25-byte file
            // with chunk 10 copies 10 bytes at 0 and at 10, stops when the position 20 exceeds
            // 25-10, then copies the last 5.
            FileStream fs = new FileStream(fromPath, FileMode.Open, FileAccess.Read);
            FileStream fsWrite = new FileStream(toPath, FileMode.Append, FileAccess.Write);

            //设置一个步长值
            int readLength = 0;

            //判断要复制的文件大小是否大于每次读取的大小
            if (eachReadLength < fs.Length)
            {
                byte[] buffur = new byte[eachReadLength];
                long recordPosition = 0;
                while (recordPosition <= fs.Length - eachReadLength)
                {
                    readLength = fs.Read(buffur, 0, eachReadLength);
                    fs.Flush();
                    fsWrite.Write(buffur, 0, eachReadLength);
                    fsWrite.Flush();
                    fsWrite.Position = fs.Position;
                    recordPosition += readLength;
                }

                //读取剩余部分
                int lastPosition = (int)(fs.Length - recordPosition);
                readLength = fs.Read(buffur, 0, lastPosition);
                fs.Flush();
                fsWrite.Write(buffur, 0, lastPosition);
                fsWrite.Flush();
            }
            else //说明要复制的文件小于每次读取大小，只执行一次复制操作
            {
                // A file no larger than one chunk is read and written in a single step.
                byte[] buffur = new byte[fs.Length];
                fs.Read(buffur, 0, buffur.Length);
                fs.Flush();
                fsWrite.Write(buffur, 0, buffur.Length);
                fsWrite.Flush();
            }
            //释放资源
            fs.Close();
            fsWrite.Close();
            return true;
        }
        #endregion

        /// <summary>
        /// 序列化 文件名称-md5键值对 json文件
        /// </summary>
        /// <param name="jsonFilePath"></param>
        /// <returns></returns>
        private void SerializeFilesMd5PairsJsonFile(string jsonFile, Dictionary<string, string> filesMd5Pairs)
        {
            // Writes the map as one JSON object of full path to MD5 string, replacing any earlier
            // content of the file.
            StreamWriter wjsonWriter = new StreamWriter(jsonFile); //创造一个StreamWriter实例来写Json数据  
            JsonSerializer jsonSerialize = new JsonSerializer();
            jsonSerialize.Converters.Add(new JavaScriptDateTimeConverter());
            jsonSerialize.NullValueHandling = NullValueHandling.Ignore;
            JsonWriter jsonWriterser = new JsonTextWriter(wjsonWriter);
            jsonSerialize.Serialize(jsonWriterser, filesMd5Pairs);
            jsonWriterser.Close();
            wjsonWriter.Close();
            wjsonWriter.Dispose();
        }

        /// <summary>
        /// 反序列化 文件名称-md5键值对 json文件
        /// </summary>
        /// <param name="jsonFilePath"></param>
        /// <returns></returns>
        private Dictionary<string,string> DeserializeFilesMd5PairsJsonFile(string jsonFilePath)
        {
            // Reads back the object written by SerializeFilesMd5PairsJsonFile as a path-to-MD5
            // dictionary.
            StreamReader rFileMd5ListJsonWriter = new StreamReader(jsonFilePath); //创造一个StreamReader实例来读Json数据  
            JsonSerializer wFileMd5ListJson = new JsonSerializer();
            wFileMd5ListJson.Converters.Add(new JavaScriptDateTimeConverter());
            wFileMd5ListJson.NullValueHandling = NullValueHandling.Ignore;
            JsonReader jsonReaderser = new JsonTextReader(rFileMd5ListJsonWriter);
            Dictionary<string, string> dictAddJson = wFileMd5ListJson.Deserialize<Dictionary<string, string>>(jsonReaderser);
            rFileMd5ListJsonWriter.Close();
            rFileMd5ListJsonWriter.Dispose();
            return dictAddJson;
        }

        #region 白板内容阿里云上传
        /// <summary>
        /// 阿里云上传
        /// </summary>
        private string SingFileUpload(string filePath)
        {
            // Uploads the file to OSS under zip/ plus its file name in parts, and returns the
            // object's location as https or an empty string on any failure; the checkpoint lives
            // in the file's own folder, so an interrupted upload can resume.
            var strPath = String.Empty;

            FileInfo fileInfo = new FileInfo(filePath);
            var key = "zip/" + Path.GetFileName(filePath);
            // Rounds up, e.g. a 25 MB file with 10 MB parts gives 3; this count only feeds the
            // progress figure, while the real part list comes from NewResumableContext.
            var partCount = fileInfo.Length / Constant.UploadPartSize;

            if (fileInfo.Length % Constant.UploadPartSize != 0)
            {
                partCount++;
            }
            long offset = 0;
            var objectKey = key;
            var bucketName = OSSConfigure.BucketName;

            var client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
            var metadata = new ObjectMetadata();

            // Sets the content type from the key's extension, since the fresh metadata has none.
            SetContentTypeIfNull(objectKey, null, ref metadata);

            Stream content = null;

            try
            {
                // FileShare.Read still lets other readers open the file; if opening fails, content
                // stays null and the else branch logs and returns an empty string.
                content = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            }
            catch
            {

            }
            if (content != null)
            using (content)
            {
                // Reuses a saved checkpoint only when its content MD5 matches this file; otherwise
                // a new part list is built.
                ResumableContext resumableContext = LoadResumableUploadContext(OSSConfigure.BucketName, objectKey,
                                                                            content, Path.GetDirectoryName(filePath), Constant.UploadPartSize);

                var uploadId = "";

                try
                {
                    // A new upload id is requested only when the checkpoint holds none, so resumed
                    // uploads keep adding parts to the same upload.
                    if (resumableContext.UploadId == null)
                    {
                        var request = new InitiateMultipartUploadRequest(OSSConfigure.BucketName, objectKey, metadata);
                        var result = client.InitiateMultipartUpload(request);
                        resumableContext.UploadId = uploadId = result.UploadId;
                    }

                    // Completed parts from an earlier attempt are skipped, which is what makes the
                    // upload resumable.
                    foreach (var partCtx in resumableContext.PartContextList)
                    {
                        if (partCtx.IsCompleted)
                        {
                            continue;
                        }

                        // All parts share one stream, so it is positioned at the part's start and
                        // the request reads PartSize bytes from there.
                        content.Seek(partCtx.Position, SeekOrigin.Begin);

                        Stream partContent = content;

                        var uploadPartRequest = new UploadPartRequest(bucketName, objectKey, resumableContext.UploadId)
                        {
                            InputStream = partContent,
                            PartSize = partCtx.Length,
                            PartNumber = partCtx.PartId
                        };

                        var uploadPartResult = client.UploadPart(uploadPartRequest);
                        partCtx.PartETag = uploadPartResult.PartETag;
                        partCtx.IsCompleted = true;

                        if (uploadPartResult.ResponseMetadata.ContainsKey("x-oss-hash-crc64ecma"))
                        {
                            partCtx.Crc64 = ulong.Parse(uploadPartResult.ResponseMetadata["x-oss-hash-crc64ecma"]);
                        }
                        // Saving the checkpoint after every part means a crash resumes after the
                        // last part that finished.
                        resumableContext.Dump();

                        var currPartNum = partCtx.PartETag.PartNumber;
                        offset += partCtx.PartETag.Length;
                        // Scales to a percentage minus 20, with 10 as the floor: with 10 parts,
                        // part 1 gives 10, part 5 gives 30 and part 10 gives 80, staying between
                        // the earlier 10 and the later 90.
                        var progress = Math.Round((double)currPartNum / (double)partCount * 100, 0) - 20;
                        if (progress < 0)
                            progress = 10;

                        // Only zip uploads report, so the PDF upload in the same chain leaves the
                        // bar alone.
                        if (fileInfo.Extension.ToLower() == ".zip")//白板内容文件
                        {
                            M_Action_SaveAndUploadProgress?.Invoke(0, (int)progress); ;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("白板内容分片上传过程报错:" + ex.Message);
                    return "";
                }

                try
                {
                    var completeRequest = new CompleteMultipartUploadRequest(bucketName, objectKey, resumableContext.UploadId);

                    if (metadata.HttpMetadata.ContainsKey("x-oss-callback"))
                    {
                        var md = new ObjectMetadata();
                        md.AddHeader("x-oss-callback", metadata.HttpMetadata["x-oss-callback"]);
                        completeRequest.Metadata = md;
                    }

                    // Every part must be completed and have a tag; any gap returns an empty string
                    // without completing the upload.
                    foreach (var partCtx in resumableContext.PartContextList)
                    {
                        if (partCtx == null || !partCtx.IsCompleted)
                        {
                            return "";
                        }

                        completeRequest.PartETags.Add(partCtx.PartETag);
                    }
                    var result = client.CompleteMultipartUpload(completeRequest);
                    // The checkpoint is cleared only after the server has merged the parts.
                    resumableContext.Clear();

                    strPath = result.Location;
                    // A location without "https" has "http" replaced, so callers always receive an
                    // https form.
                    if (!result.Location.Contains("https"))
                    {
                        strPath = result.Location.Replace("http", "https");
                    }
                    return strPath;
                }
                catch (Exception ex)
                {
                    LogHelper.Info("白板内容上传合并分片过程出现错误:" + ex.Message);
                    return "";
                }
            }
            else
            {
                LogHelper.Info("白板内容上传过程出现错误:文件被占用，无法打开");
                return "";
            }
        }
        /// <summary>
        /// 阿里云上传 不提示
        /// </summary>
        private string SingFileUploadNotip(string filePath)
        {
            // Same multipart upload as SingFileUpload, but sends no progress callbacks.
            var strPath = String.Empty;

            FileInfo fileInfo = new FileInfo(filePath);
            var key = "zip/" + Path.GetFileName(filePath);
            var partCount = fileInfo.Length / Constant.UploadPartSize;

            if (fileInfo.Length % Constant.UploadPartSize != 0)
            {
                partCount++;
            }
            long offset = 0;
            var objectKey = key;
            var bucketName = OSSConfigure.BucketName;

            var client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
            var metadata = new ObjectMetadata();

            SetContentTypeIfNull(objectKey, null, ref metadata);


            Stream content = null;
            try
            {
                content = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            }
            catch
            {

            }
            if (content != null)
            using (content)
            {
                ResumableContext resumableContext = LoadResumableUploadContext(OSSConfigure.BucketName, objectKey,
                                                                            content, Path.GetDirectoryName(filePath), Constant.UploadPartSize);

                var uploadId = "";

                try
                {
                    if (resumableContext.UploadId == null)
                    {
                        var request = new InitiateMultipartUploadRequest(OSSConfigure.BucketName, objectKey, metadata);
                        var result = client.InitiateMultipartUpload(request);
                        resumableContext.UploadId = uploadId = result.UploadId;
                    }

                    foreach (var partCtx in resumableContext.PartContextList)
                    {
                        if (partCtx.IsCompleted)
                        {
                            continue;
                        }

                        content.Seek(partCtx.Position, SeekOrigin.Begin);

                        Stream partContent = content;

                        var uploadPartRequest = new UploadPartRequest(bucketName, objectKey, resumableContext.UploadId)
                        {
                            InputStream = partContent,
                            PartSize = partCtx.Length,
                            PartNumber = partCtx.PartId
                        };

                        var uploadPartResult = client.UploadPart(uploadPartRequest);
                        partCtx.PartETag = uploadPartResult.PartETag;
                        partCtx.IsCompleted = true;

                        if (uploadPartResult.ResponseMetadata.ContainsKey("x-oss-hash-crc64ecma"))
                        {
                            partCtx.Crc64 = ulong.Parse(uploadPartResult.ResponseMetadata["x-oss-hash-crc64ecma"]);
                        }
                        resumableContext.Dump();

                        var currPartNum = partCtx.PartETag.PartNumber;
                        offset += partCtx.PartETag.Length;
                        var progress = (Math.Round((double)currPartNum / (double)partCount, 0) * 100) - 20;

                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("白板内容分片上传过程报错:" + ex.Message);
                    return "";
                }

                try
                {
                    var completeRequest = new CompleteMultipartUploadRequest(bucketName, objectKey, resumableContext.UploadId);

                    if (metadata.HttpMetadata.ContainsKey("x-oss-callback"))
                    {
                        var md = new ObjectMetadata();
                        md.AddHeader("x-oss-callback", metadata.HttpMetadata["x-oss-callback"]);
                        completeRequest.Metadata = md;
                    }

                    foreach (var partCtx in resumableContext.PartContextList)
                    {
                        if (partCtx == null || !partCtx.IsCompleted)
                        {
                            return "";
                        }

                        completeRequest.PartETags.Add(partCtx.PartETag);
                    }
                    var result = client.CompleteMultipartUpload(completeRequest);
                    resumableContext.Clear();

                    strPath = result.Location;
                    if (!result.Location.Contains("https"))
                    {
                        strPath = result.Location.Replace("http", "https");
                    }
                    return strPath;
                }
                catch (Exception ex)
                {
                    LogHelper.Info("白板内容上传合并分片过程出现错误:" + ex.Message);
                    return "";
                }
            }
            else
            {
                LogHelper.Info("白板内容上传过程出现错误:文件被占用，无法打开");
                return "";
            }
        }
        /// <summary>
        /// 为key设置respons header的ContentType
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <param name="metadata"></param>
        private void SetContentTypeIfNull(string key, string fileName, ref ObjectMetadata metadata)
        {
            // Leaves an existing content type alone and only fills in a missing one from the key
            // or file name.
            if (metadata.ContentType == null)
            {
                metadata.ContentType = HttpUtils.GetContentType(key, fileName);
            }
        }
        /// <summary>
        /// 加载上传的上下文
        /// 如果断点文件存在，则加载它；否则重新构建一个。
        /// </summary>
        /// <param name="bucketName">Bucket名称</param>
        /// <param name="key">Object名称</param>
        /// <param name="content">上传文件流</param>
        /// <param name="checkpointDir">断点文件目录 </param>
        /// <param name="partSize">分片大小</param>
        /// <returns>加载上下文</returns>
        private ResumableContext LoadResumableUploadContext(string bucketName, string key, Stream content,
                                                            string checkpointDir, long partSize)
        {
            // The context is created from bucket, key and checkpoint folder; the whole stream's
            // MD5 decides whether a saved checkpoint still describes this content.
            ResumableContext ctx = new ResumableContext(bucketName, key, checkpointDir);
            string contentMd5 = ComputeStreamMd5(content);

            if (ctx.Load())
            {
                if (ctx.ContentMd5 == contentMd5)
                {
                    return ctx;
                }
                // A checkpoint for different content is deleted and replaced, so stale parts are
                // never combined with new data.
                ctx.Clear();
                ctx = new ResumableContext(bucketName, key, checkpointDir);
            }

            ctx = NewResumableContext(content.Length, partSize, ctx);
            ctx.ContentMd5 = contentMd5;
            return ctx;
        }

        /// <summary>
        /// Returns the Base64 MD5 of the whole stream and rewinds before and after, so the stream
        /// is left at position 0 for the part seeks.
        /// </summary>
        private static string ComputeStreamMd5(Stream stream)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                stream.Seek(0, SeekOrigin.Begin);
                string hash = Convert.ToBase64String(md5.ComputeHash(stream));
                stream.Seek(0, SeekOrigin.Begin);
                return hash;
            }
        }

        /// <summary>
        /// Splits the content into part descriptors: the count rounds up and is capped at 10000; at
        /// the cap partSize becomes fileSize/10000 + 1, e.g. 2,000,000 bytes with parts of 100 give
        /// 20000 parts, so partSize becomes 201.
        /// </summary>
        private static ResumableContext NewResumableContext(long contentLength, long partSize, ResumableContext resumableContext)
        {
            long fileSize = contentLength;
            long partCnt = fileSize / partSize;

            if (fileSize % partSize != 0)
            {
                partCnt++;
            }

            if (partCnt >= 10000)
            {
                partCnt = 10000;
                partSize = fileSize / partCnt + 1;
            }

            List<ResumablePartContext> partCtxList = new List<ResumablePartContext>();

            for (int i = 0; i < partCnt; i++)
            {
                // index from 1
                var skip = partSize * i;
                // Every part is partSize long except a shorter last one: 25 bytes with size 10
                // give parts (1, 0, 10), (2, 10, 10) and (3, 20, 5), numbered from 1.
                var size = (partSize < fileSize - skip) ? partSize : (fileSize - skip);

                ResumablePartContext partCtx = new ResumablePartContext()
                {
                    PartId = i + 1,
                    Position = skip,
                    Length = size,
                    IsCompleted = false,
                    PartETag = null
                };

                partCtxList.Add(partCtx);
            }

            resumableContext.PartContextList = partCtxList;

            return resumableContext;
        }
        #endregion
        private Task<bool> UpdateChapterLinkSourceAsync(CourseChapterSourceInfo postModel)
        {
            // Resolves IWhiteBoardService from the Autofac locator on every call and returns its
            // task unawaited.
            return AutofacLocator.Current.Resolve<IWhiteBoardService>().UpdateChapterLink(postModel);
        }

        private void UpdateChapterLinkSource(CourseChapterSourceInfo postModel)
        {
            try
            {
                string strUp = SerializeHelper.JsonSerialize<CourseChapterSourceInfo>(postModel);
                // Sends the model as JSON with a PUT and the login token; any exception is
                // swallowed.
                WebRequestHelper.HttpRequest(Constant.RedirectUrl + "/client/course/other?access_token=" + Constant.LoginParam.Token, strUp, "PUT", "application/json");
            }
            catch
            {

            }
        }

        /// <summary>
        /// 获得 教材 的 本地文件夹路径
        /// </summary>
        /// <returns></returns>
        public static string GetChapterLocalDir(string chapterId)
        {
            // Chapter folders sit directly under the knowledge folder, named by chapter id.
            return Path.Combine(GetKnowledgeLocalDir(),chapterId);
        }

        /// <summary>
        /// 获得 教辅 的本地 课程文件 工作路径
        /// </summary>
        /// <returns></returns>
        public static string GetKnowledgeLocalDir()
        {
            // Builds the path under the user's roaming application data folder, so it differs per
            // Windows user.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"ElleTia\\MicroLecturer\\SolreVia\\Knowledge");
        }
    

        #region 手机端上传的文件（类型12–16）
        // 手机遥控插件只发图片、视频（类型1、2，见 WhiteboardUploadTarget），没有调用处发这几种类型；
        // 源码里也没有它们的处理方式，收到时只记日志
        public void DealMobileUploadFlie_Type9(string filePath) => LogUnhandledMobileFile(filePath, 12);

        /// <summary>
        /// Logged as type 13, the number this method passes.
        /// </summary>
        public void DealMobileUploadFlie_Type10(string filePath) => LogUnhandledMobileFile(filePath, 13);

        public void DealMobileUploadFlie_Type16(string filePath) => LogUnhandledMobileFile(filePath, 16);

        public void DealMobileUploadFilesSecond(string filePath, int sourceType) => LogUnhandledMobileFile(filePath, sourceType);

        /// <summary>
        /// Writes one info line with the type number and the file path, and does nothing with the
        /// file itself.
        /// </summary>
        private static void LogUnhandledMobileFile(string filePath, int sourceType)
        {
            LogHelper.Info($"手机端上传的文件没有处理：类型{sourceType}，{filePath}");
        }
        #endregion
    }
}
