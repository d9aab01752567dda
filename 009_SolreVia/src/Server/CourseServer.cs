/*
 * Fetches a course chapter's slide file and whiteboard package from object storage, unpacks the
 * package and prepares it for the whiteboard. DowndLoadPPTAndBoardContent asks IWhiteBoardService
 * for chapter metadata and copies its URLs and MD5s onto the caller's SelectCourseKnowledge.
 * DownloadFile then compares each local file's MD5 with the server's and, when needed, calls
 * SingFileDownload, which fetches the object part by part over ranged requests and checks a
 * combined CRC64. A usable package goes to OpenBoardContentPackage, which extracts it through
 * Decompression into a time-named folder, rewrites relative media paths in its XML to absolute
 * ones and records per-file MD5s in a JSON file. Results are published through shared Constant
 * fields such as designInkPath and DesigenPanelTotlePage, and the slide file is opened with its
 * associated program.
 */
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.ServiceWeb;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using SolreVia.Model;
using System.Xml.Linq;
using SolreVia.Common;
using Microsoft.Win32;
using System.Diagnostics;
using SolreVia.Services.IServices;
using Autofac;
using Common.ServiceLocator;
using Aliyun.OSS;
using Aliyun.OSS.Common.Internal;
using Aliyun.OSS.Util;
using System.Windows;
using RalneNix.Models;
using RalneNix;

namespace SolreVia.Server
{
    public class CourseServer
    {
        public Action<UserOrgInfo[], int> M_Action_GetUserOrg;

        /// <summary>
        /// Invoked by the obsolete download path: true when a whiteboard package path was found and
        /// opened, false otherwise.
        /// </summary>
        public Action<bool> M_Action_LoadWhiteBoard;

        Thread t1;

        /// <summary>
        /// Older path that runs the lookup and downloads on a background Task, then in a
        /// continuation opens the whiteboard package, reports through M_Action_LoadWhiteBoard and
        /// opens the slide file. Both lambdas capture the two path variables, so the continuation
        /// sees whatever the task assigned. The task swallows every exception, so the continuation
        /// still runs and uses any path that was set before a failure.
        /// </summary>
        [Obsolete("不用")]
        public void DowndLoadPPTAndBoardContentOld()
        {
            string boardContentFilePath = string.Empty;
            string pptFilePath = string.Empty;

            Task task = new Task(new Action(() =>
            {
                try
                {
                    // 课程知识点存放目录
                    string courseFileDirectory = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\SolreVia\Knowledge";
                    // Each chapter gets its own subfolder, named by the lowercased chapter id.
                    courseFileDirectory = Path.Combine(courseFileDirectory, RalneNixHelper.curKnowledge.chapter.ToLower());
                    if (!Directory.Exists(courseFileDirectory))
                    {
                        Directory.CreateDirectory(courseFileDirectory);
                    }

                    // 获取之前存储的课程文件MD5信息文件
                    string filesMd5JsonfilePath = Path.Combine(courseFileDirectory, "filesMd5.json");
                    Dictionary<string, string> filesMd5Pairs = new Dictionary<string, string>();

                    if (File.Exists(filesMd5JsonfilePath))
                    {
                        filesMd5Pairs = DeserializeFilesMd5PairsJsonFile(filesMd5JsonfilePath);
                    }

                    // 判断本地存储中是否有对应课程知识点的文件
                    DirectoryInfo TheFolder = new DirectoryInfo(courseFileDirectory);
                    // Any existing file whose name without extension equals the chapter id is
                    // classified by FileHelper.GetFileType: a ppt becomes the slide candidate and
                    // a rar becomes the board candidate, and a later match replaces an earlier
                    // one.
                    foreach (FileInfo NextFile in TheFolder.GetFiles())
                    {
                        if (Path.GetFileNameWithoutExtension(NextFile.FullName).ToLower() == RalneNixHelper.curKnowledge.chapter.ToLower())
                        {
                            switch (FileHelper.GetFileType(NextFile.FullName))
                            {
                                case Enum.FileType.ppt:
                                    pptFilePath = NextFile.FullName;
                                    break;
                                case Enum.FileType.rar:
                                    boardContentFilePath = NextFile.FullName;
                                    break;
                            }
                        }
                    }

                    string baseUrl = Constant.RedirectUrl;
                    // Chapter document metadata is requested with the current access token
                    // appended as a query parameter.
                    string method = $"/comms/tordenex/zbktHardware/{ RalneNixHelper.curKnowledge.chapter}/document?access_token={ServiceHelper.GetToken()}";
                    var result = ServiceHelper.GetjsonModel<CourseChapterInfoResultJson>(ServiceHelper.GetJson(baseUrl + method));
                    if (result != null && result.result != null)
                    {
                        var res = result.result;
                        // ppt和白板内容页的相关数据
                        RalneNixHelper.curKnowledge.pptUrl = res.courseWarePptPath;
                        RalneNixHelper.curKnowledge.witeboardFileUrl = res.zipOrRarPath;
                        RalneNixHelper.curKnowledge.pptFileMd5 = res.courseWarePptMd5;
                        RalneNixHelper.curKnowledge.witeboardFileMd5 = res.zipMd5;

                        // 如果课程中有PPT
                        if (!string.IsNullOrEmpty(RalneNixHelper.curKnowledge.pptUrl))
                        {
                            // The slide file is named after the course name plus the URL's
                            // extension and is downloaded on every call, with no MD5 comparison;
                            // GetLocalFileMd5 here only records its hash.
                            pptFilePath = Path.Combine(courseFileDirectory, RalneNixHelper.curKnowledge.courseName + Path.GetExtension(RalneNixHelper.curKnowledge.pptUrl));
                            SingFileDownload(RalneNixHelper.curKnowledge.pptUrl, pptFilePath);
                            GetLocalFileMd5(pptFilePath);
                        }

                        // 如果课程中有白板内容页
                        if (!string.IsNullOrEmpty(RalneNixHelper.curKnowledge.witeboardFileUrl))
                        {
                            // 如果本地之前没有白板内容页文件
                            if (string.IsNullOrEmpty(boardContentFilePath))
                            {
                                boardContentFilePath = Path.Combine(courseFileDirectory, RalneNixHelper.curKnowledge.chapter.ToLower().ToLower() + Path.GetExtension(RalneNixHelper.curKnowledge.witeboardFileUrl));
                                SingFileDownload(RalneNixHelper.curKnowledge.witeboardFileUrl, boardContentFilePath);
                                GetLocalFileMd5(boardContentFilePath);
                            }
                            // 如果本地之前有白板内容页文件
                            else
                            {
                                var localBoardContentFileMd5 = GetLocalFileMd5(boardContentFilePath);
                                // A hash that differs from the server's zipMd5 causes the local
                                // package to be deleted and fetched again under the chapter-id
                                // name.
                                if (localBoardContentFileMd5 != RalneNixHelper.curKnowledge.witeboardFileMd5)
                                {
                                    File.Delete(boardContentFilePath);
                                    boardContentFilePath = Path.Combine(courseFileDirectory, RalneNixHelper.curKnowledge.chapter.ToLower() + Path.GetExtension(RalneNixHelper.curKnowledge.witeboardFileUrl));
                                    SingFileDownload(RalneNixHelper.curKnowledge.witeboardFileUrl, boardContentFilePath);
                                    GetLocalFileMd5(boardContentFilePath);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
            task.Start();

            // ContinueWith is attached after Start; it still runs if the task has already
            // finished.
            task.ContinueWith(new Action<Task>((Task t) =>
            {
                if (!string.IsNullOrEmpty(boardContentFilePath))
                {
                    OpenBoardContentPackage(boardContentFilePath);
                    M_Action_LoadWhiteBoard?.Invoke(true);
                }
                else
                {
                    M_Action_LoadWhiteBoard?.Invoke(false);
                }

                if (!string.IsNullOrEmpty(pptFilePath))
                {
                    Process.Start(pptFilePath);
                }
            }));
        }

        /// <summary>
        /// Returns true only when the whiteboard package matched the server or was downloaded; the
        /// slide outcome does not affect the return value, and the slide is opened whenever its
        /// file exists afterwards. Any exception is logged and reported as false.
        /// </summary>
        public async Task<bool> DowndLoadPPTAndBoardContent(SelectCourseKnowledge curKnowledge)
        {
            try
            {
                string chapterId = curKnowledge.chapter.ToLower();
                string knowledgeDir = DesigenPanelServer.GetChapterLocalDir(chapterId);

                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(knowledgeDir);

                var chapterInfo = await GetChapterInfo(chapterId);
                if (chapterInfo == null)
                {
                    return false;
                }

                // Overwrites the URL, MD5 and file name fields on the caller's curKnowledge, which
                // the following path and download steps read.
                CopyData(chapterInfo, curKnowledge);

                var pptFilePath = Path.Combine(knowledgeDir, GetPptFileName(curKnowledge));
                await DownloadFile(pptFilePath, curKnowledge.pptUrl, curKnowledge.pptFileMd5);

                // The board package is named by chapter id plus its URL's extension, e.g. chapter
                // "c1" with a URL ending in ".zip" gives "c1.zip".
                var boardFilePath = Path.Combine(knowledgeDir, chapterId + Path.GetExtension(curKnowledge.witeboardFileUrl));
                var downloadBoardSuccess = await DownloadFile(boardFilePath, curKnowledge.witeboardFileUrl, curKnowledge.witeboardFileMd5);
                if (downloadBoardSuccess)
                {
                    // The package is opened only after a successful download or an MD5 match; a
                    // false result leaves the board unopened.
                    OpenBoardContentPackage(boardFilePath);
                }

                if (File.Exists(pptFilePath))
                {
                    Process.Start(pptFilePath);
                }

                return downloadBoardSuccess;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Prefers the server-supplied file name and otherwise uses the course name plus the URL's
        /// extension, e.g. course "Intro" with a URL ending in ".pptx" gives "Intro.pptx".
        /// </summary>
        private string GetPptFileName(SelectCourseKnowledge curKnowledge)
        {
            if (!string.IsNullOrEmpty(curKnowledge.PptFileName))
            {
                return curKnowledge.PptFileName;
            }
            else
            {
                return curKnowledge.courseName + Path.GetExtension(curKnowledge.pptUrl);
            }
        }

        /// <summary>
        /// Decides on two facts, whether the local file exists and whether the URL is non-empty.
        /// Absent with a URL: download. Present without a URL: delete the local file, ignoring
        /// delete errors, and return false. Present with a URL: re-download only when the local MD5
        /// differs from fileServerMd5, else return true. Absent without a URL: return false.
        /// Downloads run through Task.Run because SingFileDownload blocks.
        /// </summary>
        async Task<bool> DownloadFile(string fileName, string fileDownloadUrl, string fileServerMd5)
        {
            var downloadFileExist = File.Exists(fileName);
            var pptExist = !string.IsNullOrEmpty(fileDownloadUrl);
            if (!downloadFileExist && pptExist)
            {
                // 如果第一次下载PPT
                return await Task.Run(() => SingFileDownload(fileDownloadUrl, fileName));
            }

            if (downloadFileExist && !pptExist)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception)
                {

                }

                return false;
            }

            if (downloadFileExist && pptExist)
            {
                var localPptFileMd5 = FileHelper.GetMD5HashFromFile(fileName);
                if (localPptFileMd5 != fileServerMd5)
                {
                    return await Task.Run(() => SingFileDownload(fileDownloadUrl, fileName));
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies server metadata into the knowledge object; DowndLoadPPTAndBoardContent builds its
        /// file paths and download calls from these fields, so this must run first.
        /// </summary>
        void CopyData(ChapterInfo chapterInfo, SelectCourseKnowledge curKnowledge)
        {
            // ppt和白板内容页的相关数据
            curKnowledge.pptUrl = chapterInfo.courseWarePptPath;
            curKnowledge.witeboardFileUrl = chapterInfo.zipOrRarPath;
            curKnowledge.pptFileMd5 = chapterInfo.courseWarePptMd5;
            curKnowledge.witeboardFileMd5 = chapterInfo.zipMd5;
            curKnowledge.PptFileName = chapterInfo.fileName;
        }

        /// <summary>
        /// Resolves IWhiteBoardService from the Autofac locator on each call; the caller treats a
        /// null result as failure.
        /// </summary>
        Task<ChapterInfo> GetChapterInfo(string chapterId)
        {
            var whiteBoardService = AutofacLocator.Current.Resolve<IWhiteBoardService>();
            return whiteBoardService.GetChapterInfo(chapterId);
        }

        /// <summary>
        /// Looks up a file's MD5 in a JSON cache keyed by full path. On a miss it hashes the file,
        /// adds the entry and rewrites the whole cache file; on a hit it returns the stored value
        /// without rehashing, so the value reflects the file as it was when first recorded.
        /// </summary>
        [Obsolete("不用")]
        string GetLocalFileMd5(string localfile)
        {
            string fileMd5 = string.Empty;

            // 获取之前存储的课程文件MD5信息文件
            string filesMd5JsonfilePath = Path.Combine($@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\cElleTia\MicroLecturer\SolreVia\Knowledge", "filesMd5.json");
            Dictionary<string, string> filesMd5Pairs = new Dictionary<string, string>();

            if (File.Exists(filesMd5JsonfilePath))
            {
                filesMd5Pairs = DeserializeFilesMd5PairsJsonFile(filesMd5JsonfilePath);
            }

            if (filesMd5Pairs.ContainsKey(localfile))
            {
                fileMd5 = filesMd5Pairs[localfile];
            }
            else
            {
                string MD5CodeValue = FileHelper.GetMD5HashFromFile(localfile).ToString();
                fileMd5 = MD5CodeValue;
                filesMd5Pairs.Add(localfile , MD5CodeValue);
                SerializeFilesMd5PairsJsonFile(filesMd5JsonfilePath, filesMd5Pairs);
            }

            return fileMd5;
        }

        /// <summary>
        /// Downloads one storage object to downloadFile and returns true on success. It refuses
        /// when ApplicationHelper.IsBeijingTime reports false, deletes any existing local file,
        /// reads the object's metadata and builds a part list. Each part is then fetched with a
        /// ranged GET into its offset of the file, with a CRC64 recorded per part and the
        /// checkpoint dumped after each one. Any exception is logged and returns false.
        /// </summary>
        bool SingFileDownload(string ossurl, string downloadFile)
        {
            try
            {
                if(!ApplicationHelper.IsBeijingTime())
                {
                    SolreVia.Common.LogHelper.Info("本地时间和服务器时间不一致，无法下载");
                    return false;
                }

                // 如果存在该文件就删除重新下载同名文件
                if (File.Exists(downloadFile))
                {
                    File.Delete(downloadFile);
                }

                // The object key is the URL with the bucket-host prefix removed; see
                // GetObjectNameFromOSSUrl.
                var objectName = GetObjectNameFromOSSUrl(ossurl);

                OssClient mClient = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);

                // The metadata supplies the length, ETag, content MD5 and CRC64 that are used both
                // to match a saved checkpoint and to verify the finished file.
                var metadata = mClient.GetObjectMetadata(OSSConfigure.BucketName, objectName);
                long fileSize = metadata.ContentLength;

                // 加载断点
                var downloadContext = LoadResumableDownloadContext(OSSConfigure.BucketName, objectName, metadata,
                Path.GetDirectoryName(downloadFile), Constant.DowndloadPartSize);

                // 本地文件已在上面删除，所有分片需重新下载
                foreach (var p in downloadContext.PartContextList)
                {
                    p.IsCompleted = false;
                }

                int partsNum = downloadContext.PartContextList.Count;
                int partCounter = 0;

                // Used only as a template: ToGetObjectRequest turns it into a per-part GET
                // carrying the bucket, key and ETag constraint, with one thread and the configured
                // part size.
                var downloadRequest = new DownloadObjectRequest(OSSConfigure.BucketName, objectName, downloadFile)
                {
                    PartSize = Constant.DowndloadPartSize,
                    ParallelThreadCount = 1,
                    CheckpointDir = Constant.TORDENEXDiskFolder
                };
                // Each part request is conditioned on the ETag from the metadata, so if the object
                // changes between parts the request fails, surfacing as an exception and a false
                // result.
                if (!downloadRequest.MatchingETagConstraints.Contains(downloadContext.ETag))
                {
                    downloadRequest.MatchingETagConstraints.Add(downloadContext.ETag);
                }

                foreach (var part in downloadContext.PartContextList)
                {
                    if (part.IsCompleted && part.Crc64 != 0)
                    {
                        continue;
                    }

                    // OpenOrCreate keeps bytes written by earlier parts; each part seeks to its
                    // own Position and writes only its range.
                    using (var fs = File.Open(downloadFile, FileMode.OpenOrCreate))
                    {
                        fs.Seek(part.Position, SeekOrigin.Begin);
                        Stream writeToFileStream = fs;
                        // Wrapping the file stream in Crc64Stream computes the CRC64 of exactly
                        // the bytes written for this part.
                        writeToFileStream = new Crc64Stream(writeToFileStream, null, part.Length);
                        // 下载对象的指定部分
                        var partRequest = downloadRequest.ToGetObjectRequest();
                        // SetRange is inclusive at both ends: a part at Position 8 with Length 2
                        // requests bytes 8 to 9.
                        partRequest.SetRange(part.Position, part.Position + part.Length - 1);
                        using (var obj = mClient.GetObject(partRequest))
                        {
                            // Copies the response in 32 KB chunks until Read returns 0.
                            var buffer = new byte[32 * 1024];
                            var size = 0;
                            while ((size = obj.Content.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writeToFileStream.Write(buffer, 0, size);
                            }
                        }

                        writeToFileStream.Flush();

                        // 对分片的整体crc64赋值，以便后续检查
                        if (writeToFileStream is Crc64Stream)
                        {
                            Crc64Stream crc64Stream = writeToFileStream as Crc64Stream;
                            if (crc64Stream.CalculatedHash == null)
                            {
                                crc64Stream.CalculateHash();
                            }
                            // The hash bytes are read as a ulong so they can be combined with the
                            // other parts' values afterwards.
                            part.Crc64 = BitConverter.ToUInt64(crc64Stream.CalculatedHash, 0);
                        }
                    }
                    // 更新断点
                    part.IsCompleted = true;
                    // Dump persists the part list, so the checkpoint records each finished part.
                    downloadContext.Dump();

                    partCounter++;
                    var percentComplete = Math.Round(partCounter * 1.0 / partsNum, 2) * 100 - 1;
                }

                //计算合并所有段的crc64
                if (!string.IsNullOrEmpty(downloadContext.Crc64))
                {
                    ulong hash = 0;
                    foreach (var part in downloadContext.PartContextList)
                    {
                        hash = Crc64.Combine(hash, part.Crc64, part.Length);
                    }
                    if (hash.ToString() != downloadContext.Crc64)
                    {
                        SolreVia.Common.LogHelper.Info("文件CRC64校验不一致，下载失败");
                        return false;
                    }
                }

                System.Threading.Thread.Sleep(400);

                // 下载成功之后删除断点信息文件
                File.Delete(downloadContext.CheckpointFile);

                return true;
            }
            catch (Exception fail)
            {
                SolreVia.Common.LogHelper.Error(fail);
                return false;
            }
        }

        string GetObjectNameFromOSSUrl(string ossUrl)
        {
            string objectName = string.Empty;

            string httpType = "http";
            if (ossUrl.Contains("https"))
            {
                httpType = "https";
            }
            else
            {
                httpType = "http";
            }

            if (!string.IsNullOrEmpty(ossUrl))
            {
                objectName = ossUrl.Replace($@"{httpType}://{OSSConfigure.BucketName}.{OSSConfigure.Endpoint}/", "");
            }

            return objectName;
        }

        /// <summary>
        /// Reuses a checkpoint saved in checkpointDir only when its ETag, content MD5 and CRC64 all
        /// equal the current metadata. Otherwise, or when nothing loads, it builds a fresh part
        /// list and stamps it with the metadata values.
        /// </summary>
        private ResumableDownloadContext LoadResumableDownloadContext(string bucketName, string key, ObjectMetadata metadata,
            string checkpointDir, long partSize)
        {
            var downloadContext = new ResumableDownloadContext(bucketName, key, checkpointDir);
            if (downloadContext.Load())
            {
                if (downloadContext.ETag == metadata.ETag && downloadContext.ContentMd5 == metadata.ContentMd5 && 
                    downloadContext.Crc64 == metadata.Crc64)
                {
                    return downloadContext;
                }
            }

            NewResumableContext(metadata.ContentLength, partSize, downloadContext);
            downloadContext.ContentMd5 = metadata.ContentMd5;
            downloadContext.ETag = metadata.ETag;
            downloadContext.Crc64 = metadata.Crc64;
            return downloadContext;
        }

        /// <summary>
        /// Splits contentLength into consecutive parts of partSize bytes, rounding the count up: 10
        /// bytes with partSize 4 give three parts at positions 0, 4 and 8 with lengths 4, 4 and 2.
        /// PartIds start at 1. A count of 10000 or more is capped at 10000 with a larger part size,
        /// and a zero length gives an empty list.
        /// </summary>
        private static ResumableContext NewResumableContext(long contentLength, long partSize, ResumableContext resumableContext)
        {
            long size = contentLength;
            long calculatedPartCount = size / partSize;
            if (size % partSize != 0)
            {
                calculatedPartCount++;
            }
            long partCount = calculatedPartCount;

            // OSS要求段个数不能超过maxNumber
            long maxNumber = 10000;
            if (partCount >= maxNumber)
            {
                partCount = maxNumber;
                partSize = size / partCount + 1;
            }

            //构建上下问，生成段相关信息
            List<ResumablePartContext> partContexts = new List<ResumablePartContext>();
            for (int i = 0; i < partCount; i++)
            {
                // 段开始位置（bytes）
                long position = partSize * i;
                // 此段长度
                long length = partSize < size - position ? partSize : size - position;

                ResumablePartContext partContext = new ResumablePartContext()
                {
                    PartId = i + 1,
                    Position = position,
                    Length = length,
                    IsCompleted = false,
                    PartETag = null
                };
                partContexts.Add(partContext);
            }

            resumableContext.PartContextList = partContexts;
            return resumableContext;
        }

        /// <summary>
        /// Writes the dictionary as a JSON object, replacing any existing file content.
        /// </summary>
        private void SerializeFilesMd5PairsJsonFile(string jsonFile, Dictionary<string, string> filesMd5Pairs)
        {
            var output = new StreamWriter(jsonFile);
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;
            JsonWriter writer = new JsonTextWriter(output);
            serializer.Serialize(writer, filesMd5Pairs);
            writer.Close();
            output.Close();
            output.Dispose();
        }

        /// <summary>
        /// Reads the JSON object written by SerializeFilesMd5PairsJsonFile back into a path-to-MD5
        /// dictionary; malformed JSON throws.
        /// </summary>
        private Dictionary<string, string> DeserializeFilesMd5PairsJsonFile(string jsonFilePath)
        {
            using (var input = new StreamReader(jsonFilePath))
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(new JavaScriptDateTimeConverter());
                serializer.NullValueHandling = NullValueHandling.Ignore;
                JsonReader reader = new JsonTextReader(input);
                var value = serializer.Deserialize<Dictionary<string, string>>(reader);
                return value;
            }
        }

        /// <summary>
        /// Extracts a board package into a new folder under the application-data ink directory,
        /// named by today's date and then the current time of day as six digits, and stores that
        /// folder in the shared Constant.designInkPath. Every media path in the extracted XML is
        /// made absolute, .isf files are counted as pages, and the MD5 of every top-level file is
        /// written to a JSON file beside the folder.
        /// </summary>
        private void OpenBoardContentPackage(string packageFilePath)
        {
            // 解压白板内容页
            string packageDirectory = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\WhitePanelInk\{DateTime.Now.Date.ToString("yyyy-MM-dd").ToString()}";

            // Two packages opened within the same second share this folder; Decompression then
            // deletes and recreates it before extracting.
            Constant.designInkPath = System.IO.Path.Combine(packageDirectory, DateTime.Now.TimeOfDay.ToString("hhmmss"));
            Directory.CreateDirectory(Constant.designInkPath);

            // 解压文件
            this.Decompression(packageFilePath, Constant.designInkPath);

            // 部分文件没有对应的MD5值得存储,当关机的时候会导致那些没有MD5值得文件路径被删除,所以生成MD5时机要放在开始解析白板文件之前

            Dictionary<string, string> filesMd5Pairs = new Dictionary<string, string>();
            DirectoryInfo theFolder = new DirectoryInfo(Constant.designInkPath);
            int totlePage = 0;
            // GetFiles lists only the top level, so files in subfolders are not rewritten, counted
            // or hashed.
            foreach (FileInfo nextFile in theFolder.GetFiles())
            {
                #region MD5码储存
                if (nextFile.Extension.ToLower() == ".xml")
                {
                    #region 解析画板上的xml文件 更改里面图片的路径
                    var doc = XElement.Load(nextFile.FullName);
                    foreach (XElement designerItemElement in doc.Elements("DesignerItems")
                        .Elements("DesignerItem"))
                    {
                        //编辑前图片路径
                        string imgSourcePath = designerItemElement.Element("ImgSourcePath").Value;
                        // Stored paths are relative to the package root and become absolute here,
                        // e.g. "img\1.png" becomes designInkPath\img\1.png.
                        imgSourcePath = Path.Combine(Constant.designInkPath, imgSourcePath);
                        designerItemElement.Element("ImgSourcePath").Value = imgSourcePath;

                        //编辑后图片路径
                        var imgEditPath = designerItemElement.Element("ImgEditPath").Value;
                        imgEditPath = Path.Combine(Constant.designInkPath, imgEditPath);
                        string relativeImgEditPath = "file:///" + imgEditPath.Replace("\\", "/");

                        //预览图片路径
                        var contentImg = designerItemElement.Element("Content").Value.Replace(Path.GetFileName(imgEditPath), relativeImgEditPath);

                        designerItemElement.Element("ImgEditPath").Value = imgEditPath;
                        designerItemElement.Element("Content").Value = contentImg;
                    }

                    foreach (XElement designerItemElement in doc.Elements("VideoItems")
                        .Elements("VideoItem"))
                    {
                        //当前视频路径
                        string imgSourcePath = designerItemElement.Element("VideoSourcePath").Value;
                        imgSourcePath = Path.Combine(Constant.designInkPath, imgSourcePath);
                        // For videos, the bare file name in Content is replaced by the absolute
                        // Windows path, with no URI prefix.
                        var contentImg = designerItemElement.Element("Content").Value.Replace(Path.GetFileName(imgSourcePath), imgSourcePath);

                        designerItemElement.Element("VideoSourcePath").Value = imgSourcePath;
                        designerItemElement.Element("Content").Value = contentImg;
                    }

                    // Saving before hashing means the MD5 recorded below reflects the rewritten
                    // XML.
                    doc.Save(nextFile.FullName);
                    #endregion
                }
                else if (nextFile.Extension.ToLower() == ".isf")
                {
                    totlePage++;
                }

                string MD5CodeValue = FileHelper.GetMD5HashFromFile(nextFile.FullName).ToString();
                // Keys are full paths, so no duplicate can occur within one folder.
                filesMd5Pairs.Add(nextFile.FullName, MD5CodeValue);
                #endregion
            }

            // The number of .isf files, published as the whiteboard's page count.
            Constant.DesigenPanelTotlePage = totlePage;

            string jsonFilePath = Path.GetDirectoryName(Constant.designInkPath);
            string filefolder = Path.GetFileName(Constant.designInkPath);
            // The JSON sits beside the extraction folder: a folder ...\<day>\<time> yields
            // ...\<day>\<time>.json.
            string jsonFile = Path.Combine(jsonFilePath, filefolder + ".json");
            SerializeFilesMd5PairsJsonFile(jsonFile, filesMd5Pairs);
        }

        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="path"></param>
        /// <param name="decomPath"></param>
        public void Decompression(string path, string decomPath = null)
        {
            string destinationDirectoryPath = string.Empty;
            if (decomPath != null)//存在解压路径
            {
                if (SolreVia.Common.IOHelper.IsExistDirectory(decomPath))//存在删除
                {
                    SolreVia.Common.IOHelper.DeleteDirectory(decomPath);
                }
                SolreVia.Common.IOHelper.CreateDirectory(decomPath);
                destinationDirectoryPath = decomPath;
            }
            else//否则解压到当前目录
            {
                destinationDirectoryPath = path.Substring(0, path.LastIndexOf("."));
            }
            string destinationRoot = Path.GetFullPath(destinationDirectoryPath);
            // The trailing separator stops the prefix test in IsEntryInsideDirectory from
            // accepting a sibling such as C:\a\bc when the root is C:\a\b.
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }
            using (var archive = SharpCompress.Archives.ArchiveFactory.Open(path))
            {
                foreach (var entry in archive.Entries)
                {
                    // Directory entries are skipped, and so is any entry whose resolved path falls
                    // outside the destination root.
                    if (!entry.IsDirectory && IsEntryInsideDirectory(destinationRoot, entry.Key))
                    {
                        entry.WriteToDirectory(destinationDirectoryPath,new ExtractionOptions()
                        {
                            ExtractFullPath = true,
                            Overwrite = true
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the entry key against the root and accepts it only if the full path still
        /// starts with the root, ignoring case: "..\x.txt" under C:\a\b\ resolves to C:\a\x.txt and
        /// is rejected. A null or empty key is rejected.
        /// </summary>
        private static bool IsEntryInsideDirectory(string destinationRoot, string entryKey)
        {
            if (string.IsNullOrEmpty(entryKey))
            {
                return false;
            }
            string entryFullPath = Path.GetFullPath(Path.Combine(destinationRoot, entryKey));
            return entryFullPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase);
        }
    }
}
