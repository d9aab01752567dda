/*
 * Manages a user's cloud-disk uploads and downloads between local files, an OSS bucket and a web
 * service. It keeps the shared task list and file list in Constant in step with one JSON file per
 * task on disk. The Add and Load methods build TaskItem and CloudDiskFileModel entries that share
 * an id, persist each task under TaskItemDir, and raise the M_Action callbacks so the UI can
 * refresh. GetTaskAndDeal polls and promotes waiting tasks to running ones, up to the configured
 * thread counts, and TaskBeginThread runs each multipart upload or part-by-part download on its
 * own thread. Pause, resume and cancel work by changing a task's Status through SetTaskStatus, and
 * the transfer loops re-check Status between parts and chunks and return once it differs. Most
 * entry points start a background thread and swallow exceptions, reporting results only through
 * callbacks, status fields and log lines.
 */
using Aliyun.OSS;
using Common.ServiceWeb;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolreVia.Common;
using SolreVia.Enum;
using SolreVia.Model;

namespace SolreVia.Server
{
    /// <summary>
    /// Besides its callbacks and one stop flag, the class keeps no state of its own. The task list,
    /// file list, working folders and used-space total are all static members of Constant, so every
    /// instance, and any other code using Constant, reads and changes the same lists from many
    /// background threads.
    /// </summary>
    public class MyDiskServer
    {
        /// <summary>
        /// Raised once for each new task created by AddFileUpload or AddFileDownload, after that
        /// task's JSON file has been written and it has been added to CurrentTaskList.
        /// </summary>
        public Action<TaskItem> M_Action_AddTaskItems;
        /// <summary>
        /// Raised only by AddFileUpload, once for each new grid row. This happens right after the
        /// row joins CurrentCloudDiskFileList and before the matching task exists in
        /// CurrentTaskList.
        /// </summary>
        public Action<CloudDiskFileModel> M_Action_AddDataGridItems;

        /// <summary>
        /// Raised with true after a batch change to the shared lists: the end of AddFileUpload and
        /// AddFileDownload, the merge in LoadCloadDiskFile, DeleteCloadDiskFile, and a successful
        /// rename.
        /// </summary>
        public Action<bool> M_Action_ReloadData;
        /// <summary>
        /// Raised on every SetTaskStatus call, after LoadTask finishes, and after a finished task
        /// has been cleaned up and removed from CurrentTaskList in TaskBeginThread.
        /// </summary>
        public Action<bool> M_Action_UpdateTaskStr;
        /// <summary>
        /// Raised by every SetTaskStatus call. GetTaskAndDeal also raises it on each polling cycle
        /// in which at least one task is uploading or downloading, so speed text keeps refreshing
        /// while transfers run.
        /// </summary>
        public Action<bool> M_Action_UpdateSpeechStr;
        /// <summary>
        /// Progress channel for SingFileDownload. Any failure sends (false, 0, ""). Each finished
        /// part sends (true, percent, ""). The last call sends (true, 100, path) once the
        /// downloaded file has been renamed to its final path.
        /// </summary>
        public Action<bool, double, string> M_Action_SingleFileOpen;

        /// <summary>
        /// Read by the GetTaskAndDeal loop before each cycle. Setting it to true ends the loop at
        /// the next check, which comes after the current 1.8 s sleep, so one more cycle may still
        /// finish.
        /// </summary>
        public bool isBreakTaskDealThread;
        public MyDiskServer()
        {
        }

        /// <summary>
        /// 添加上传文件
        /// </summary>
        /// <param name="files"></param>
        public void AddFileUpload(List<string> files)
        {
            // All work runs on a background thread, so the method returns at once and tasks appear
            // later through the callbacks. Nothing is queued when no user is logged in, and
            // exceptions outside the per-file try are swallowed.
            new Thread(() =>
            {
                try
                {
                    if (Constant.Login_UserList.Count > 0)
                    {
                        // Both working folders are rebuilt from the first logged-in user's id on
                        // each call and written to shared Constant fields. Later code that reads
                        // UploadPEFilesDir or TaskItemDir uses whichever value was written last.
                        Constant.UploadPEFilesDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "UploadFilePE");
                        Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                        if (!Directory.Exists(Constant.UploadPEFilesDir))
                        {
                            Directory.CreateDirectory(Constant.UploadPEFilesDir);
                        }
                        if (!Directory.Exists(Constant.TaskItemDir))
                        {
                            Directory.CreateDirectory(Constant.TaskItemDir);
                        }
                    }
                    else
                        return;
                    // Each path has its own try, so a file that cannot be hashed or measured is
                    // logged and skipped while the rest of the batch is still queued.
                    foreach (string file in files)
                    {
                        try
                        {
                        TaskItem item = new TaskItem();
                        // A new GUID serves as the task id, the grid row id and the task's JSON
                        // file name. Every later lookup between CurrentTaskList and
                        // CurrentCloudDiskFileList matches on this shared id.
                        item.TaskID = Guid.NewGuid().ToString();
                        // The hash travels with the task into the grid row, and PostSaveUploadInfo
                        // sends it to the server once the upload has finished.
                        item.fileMd5 = FileHelper.GetMD5HashFromFile(file);
                        item.FileName = Path.GetFileName(file);
                        item.FileSize = FileHelper.GetFileSize(file);
                        item.FileType = (int)FileHelper.GetFileType(file);
                        item.UploadFilePath = file;

                        FileInfo fif = new FileInfo(file);
                        // This timestamp goes only into the object key. CreateTime is read again
                        // from the same helper a few lines below.
                        string timeStr = ApplicationHelper.GetBeijingTime().ToString("yyyyMMddHHmmss");
                        string fEx = fif.Extension.ToLower();

                        // The OSS key is built as clouddisk/ + byte length + timestamp + task id +
                        // lower-cased extension. For example, length 2048, time string T, id G and
                        // extension .PNG give clouddisk/2048TG.png. The GUID makes keys differ
                        // even when two identical files are queued in the same second.
                        item.FileKey = "clouddisk/" + fif.Length.ToString() + timeStr + item.TaskID + fEx;
                        item.ProgressValue = 0;
                        // The part size is stored with the task. MultiPartUploadFile falls back to
                        // Constant.UploadPartSize only when a task's PartSize is 0.
                        item.PartSize = Constant.UploadPartSize;
                        item.PencentStr = "0%";
                        // No grid row with this id exists yet, so SetTaskStatus only sets the
                        // task's fields, writes a first JSON file and raises the update callbacks.
                        // The row receives its own status from SetCloudFileStatus further down.
                        SetTaskStatus(item, TaskType.UploadWaiting);


                        // CreateTime and IsTaskCannel are set after the first JSON write in
                        // SetTaskStatus. The second SerializeTaskItemJsonFile call below is the
                        // write that stores them.
                        item.CreateTime = ApplicationHelper.GetBeijingTime();
                        item.IsTaskCannel = false;

                        CloudDiskFileModel loadItem = new CloudDiskFileModel();
                        loadItem.id = item.TaskID;
                        loadItem.IsItemCheck = false;
                        loadItem.IsItemCheckEnable = true;
                        loadItem.IsShowThumbnailImage = false;
                        loadItem.FileMd5 = item.fileMd5;
                        loadItem.FileName = item.FileName;
                        // These upload and thumbnail URLs are copied before any upload has run, so
                        // they hold whatever a new TaskItem starts with. TaskBeginThread fills
                        // FileOssUrl once the multipart upload has completed.
                        loadItem.FileOssUrl = item.FileUploadUrl;
                        loadItem.ThumbnailImageOssUrl = item.thumbnailImagePathUrl;
                        loadItem.UploadTime = item.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        loadItem.UploadTimeOrder = item.CreateTime;
                        loadItem.UploadFilePath = item.UploadFilePath;
                        loadItem.FileLeng = FileHelper.GetFileLongSize(file);
                        loadItem.FileSize = item.FileSize;
                        // The suffix keeps the original case and drops the dot, so Photo.JPG gives
                        // JPG. FileType then adds the dot back and lower-cases it for the lookup,
                        // giving .jpg.
                        loadItem.FileSuffix = Path.GetExtension(item.UploadFilePath).Replace(".", "");
                        loadItem.FileType = (int)FileHelper.GetFileTypeByEx("." + loadItem.FileSuffix.ToLower());
                        loadItem.ThumbnailImagePath = item.thumbnailImagePath;
                        loadItem.ThumbnailImageOssUrl = item.thumbnailImagePathUrl;
                        loadItem.FileDownLoadPath = item.UploadFilePath;
                        loadItem.DataGridProgressValue = 0;
                        // The source file is on this machine, so the row counts as having a local
                        // copy. FileDownLoadPath points at the upload source for the same reason.
                        loadItem.HasLocalFile = true;
                        SetCloudFileStatus(loadItem, item.Status);
                        // The row joins the shared list before its task does. Any SetTaskStatus
                        // call made on this task afterwards finds the row and keeps it in step.
                        Constant.CurrentCloudDiskFileList.Add(loadItem);
                        if (M_Action_AddDataGridItems != null)
                        {
                            M_Action_AddDataGridItems(loadItem);
                        }

                        Constant.CurrentTaskList.Add(item);
                        // One JSON file per task, named after TaskID, is what LoadTask and
                        // LoadCloadDiskFile rebuild the task list from after a restart.
                        // DealDeleteTaskItem deletes this file.
                        SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, item.TaskID + ".json"), item);

                        if (M_Action_AddTaskItems != null)
                        {
                            M_Action_AddTaskItems(item);
                        }
                        // A preview image is made for the grid row on another thread.
                        // ThumbnailImagePath is set later, possibly after the UI has already shown
                        // the row.
                        CreateFileThumbnailFile(loadItem);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Info("添加上传文件" + file + "出现错误：" + ex.Message);
                        }
                    }
                    // ReloadData is raised once per batch, even when every file in the batch
                    // failed and nothing was added.
                    if (M_Action_ReloadData != null)
                    {
                        M_Action_ReloadData(true);
                    }
                }
                catch (Exception ex)
                {
                }
            })
            { IsBackground = true }.Start();
        }

       /// <summary>
       /// Makes a local preview for a newly queued upload row on a background thread. It acts only
       /// for image or video rows whose extension is in the configured lists and that have no
       /// thumbnail URL yet. Images go straight to MakeThumbnail with 140, 80 and "Cut". For
       /// videos, GetVideoPic first writes a frame to big_&lt;id&gt;.jpg, and that frame is passed
       /// to MakeThumbnail. ThumbnailImagePath is assigned before the image is made, so after a
       /// swallowed failure it can name a file that does not exist.
       /// </summary>
       private void CreateFileThumbnailFile(CloudDiskFileModel loadItem)
        {
            new Thread(() =>
              {

                  try
                  {
                      if (loadItem.FileType == (int)SolreVia.Enum.FileType.img && Constant.ThumbnailIImgExtensions.Contains(Path.GetExtension(loadItem.FileDownLoadPath).ToLower()) && String.IsNullOrEmpty(loadItem.ThumbnailImageOssUrl))
                      {
                          //生成缩略图
                          loadItem.ThumbnailImagePath = Path.Combine(Constant.UploadPEFilesDir, "small_" + loadItem.id + ".jpg");
                          ApplicationHelper.MakeThumbnail(loadItem.FileDownLoadPath, loadItem.ThumbnailImagePath, 140, 80, "Cut");
                      }
                      if (loadItem.FileType == (int)SolreVia.Enum.FileType.video && Constant.ThumbnailVideoExtensions.Contains(Path.GetExtension(loadItem.FileDownLoadPath).ToLower()) && String.IsNullOrEmpty(loadItem.ThumbnailImageOssUrl))
                      {
                          //生成缩略图
                          loadItem.ThumbnailImagePath = Path.Combine(Constant.UploadPEFilesDir, "small_" + loadItem.id + ".jpg");

                          // Only the small_<id>.jpg file is linked to the row. The extracted
                          // big_<id>.jpg frame stays in UploadPEFilesDir as an intermediate file.
                          string bigThumbnailFile = Path.Combine(Constant.UploadPEFilesDir, "big_" + loadItem.id + ".jpg");
                          SolreVia.Common.ApplicationHelper.GetVideoPic(loadItem.FileDownLoadPath, bigThumbnailFile);
                          SolreVia.Common.ApplicationHelper.MakeThumbnail(bigThumbnailFile, loadItem.ThumbnailImagePath, 140, 80, "Cut");
                      }
                  }
                  catch
                  {

                  }

              })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 添加下载文件
        /// </summary>
        /// <param name="listCloudDiskFile"></param>
        public void AddFileDownload(List<CloudDiskFileModel> listCloudDiskFile)
        {
            // Queues downloads on a background thread. Nothing is queued when no user is logged
            // in, and exceptions are swallowed.
            new Thread(() =>
            {
                try
                {
                    if (Constant.Login_UserList.Count > 0)
                    {
                        // FilterChar is applied to the user name for this folder path. The
                        // fallback folder in the catch below and the folder paths in the download
                        // methods use the raw UserName.
                        string uName = SolreVia.Common.ApplicationHelper.FilterChar(Constant.Login_UserList[0].UserName);
                        // Downloads target a fixed folder on drive D: named after the user. If
                        // that folder cannot be created, the catch switches to the same folder
                        // names under the user's Personal (Documents) folder.
                        Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", "D:", "微讲师云盘", uName + "的个人云盘");

                        Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                        if (!Directory.Exists(Constant.TORDENEXDiskFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                            }
                            catch
                            {
                                Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");
                                Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                            }

                        }
                        if (!Directory.Exists(Constant.TaskItemDir))
                        {
                            Directory.CreateDirectory(Constant.TaskItemDir);
                        }
                    }
                    else
                        return;
                    // There is no per-file try in this loop. An exception in any item stops the
                    // rest of the batch and skips the ReloadData call at the end.
                    foreach (CloudDiskFileModel fileItem in listCloudDiskFile)
                    {
                        TaskItem item = new TaskItem();

                        // A download task reuses the cloud file id as both TaskID and UploadID.
                        // The task and its grid row therefore share an id, and the task's JSON
                        // file is named after the cloud file.
                        item.TaskID = fileItem.id;
                        item.UploadID = fileItem.id;
                        item.FileSize = FileHelper.CountSize(fileItem.FileLeng);
                        item.FileType = (int)FileHelper.GetFileTypeByEx("." + fileItem.FileSuffix.ToLower());
                        item.DownloadFileOSSUrl = fileItem.FileOssUrl;
                        item.FileName = fileItem.FileName;
                        item.DownLoadPartSize = Constant.DowndloadPartSize;

                        // GetDownloadPath returns null when the file name is empty or would
                        // resolve outside the download folder. Such files are skipped with no
                        // callback or log line.
                        string downloadPath = GetDownloadPath(Constant.TORDENEXDiskFolder, fileItem.FileName);
                        if (downloadPath == null)
                        {
                            continue;
                        }
                        item.DownloadFilePath = downloadPath;
                        // Finds a free name when the target file already exists. For example, if
                        // report.pdf exists, the loop tries report(1).pdf, then report(2).pdf, and
                        // so on, until a name is used neither on disk nor as another task's
                        // DownloadFilePath. When the original path is not on disk, no rename
                        // happens, even if another task already targets it.
                        if (File.Exists(item.DownloadFilePath))
                        {
                            string ds = Path.GetDirectoryName(item.DownloadFilePath);
                            string fName = Path.GetFileNameWithoutExtension(item.DownloadFilePath);
                            string fEx = Path.GetExtension(item.DownloadFilePath);
                            int count = 1;
                            string newName = $"{fName}{fEx}";
                            string newFullPath = Path.Combine(ds, newName);
                            while (File.Exists(newFullPath) || Constant.CurrentTaskList.Find(i => i.DownloadFilePath == newFullPath) != null)
                            {
                                newName = $"{fName}({count}){fEx}";
                                newFullPath = Path.Combine(ds, newName);
                                count++;
                            }
                            item.DownloadFilePath = newFullPath;
                        }
                        // The task's FileName takes the possibly renamed local file name, so the
                        // task list shows report(1).pdf rather than the cloud name.
                        item.FileName = Path.GetFileName(item.DownloadFilePath);
                        item.ProgressValue = 0;
                        item.PencentStr = "0%";
                        // The grid row already exists here, so SetTaskStatus updates it and writes
                        // the task JSON. The task itself is not yet in CurrentTaskList, which
                        // keeps the poller from starting it early.
                        SetTaskStatus(item, TaskType.DowndLoadWaiting);


                        item.CreateTime = ApplicationHelper.GetBeijingTime();
                        item.IsTaskCannel = false;


                        // The row is given its final local path. After the download completes,
                        // db.json stores this path, and that lets LoadCloadDiskFile recognise the
                        // local copy later.
                        fileItem.IsItemCheckEnable = true;
                        fileItem.DataGridProgressValue = 0;
                        fileItem.FileDownLoadPath = item.DownloadFilePath;


                        // The task JSON is written again after CreateTime and the final path have
                        // been set. Only after that is the task added to CurrentTaskList, where
                        // GetTaskAndDeal can pick it up.
                        SetCloudFileStatus(fileItem, (int)TaskType.DowndLoadWaiting);
                        SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, item.TaskID + ".json"), item);
                        Constant.CurrentTaskList.Add(item);

                        //通知UI界面更新数据
                        if (M_Action_AddTaskItems != null)
                        {
                            M_Action_AddTaskItems(item);
                        }

                    }
                    if (M_Action_ReloadData != null)
                    {
                        M_Action_ReloadData(true);
                    }
                }
                catch (Exception ex)
                {
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 加载未完成的任务
        /// </summary>
        public void LoadTask()
        {
            // Rebuilds CurrentTaskList from the first logged-in user's task JSON files on a
            // background thread. There is no login check here, so with an empty Login_UserList the
            // index throws inside the try and nothing is loaded.
            new Thread(() =>
            {
                try
                {
                    Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                    if (!Directory.Exists(Constant.TaskItemDir))
                    {
                        Directory.CreateDirectory(Constant.TaskItemDir);
                    }

                    // Files without a .json extension are ignored. Files that fail to parse come
                    // back as null from DeserializeTaskItemJsonFile and are skipped. Tasks are
                    // appended without checking for ids already in the list.
                    string[] jsonFiles = Directory.GetFiles(Constant.TaskItemDir);
                    foreach (string file in jsonFiles)
                    {
                        if (Path.GetExtension(file) == ".json")
                        {
                            TaskItem item = DeserializeTaskItemJsonFile(file);
                            if (item != null)
                            {
                                // A task with an UploadFilePath is an upload and goes back to
                                // UploadWaiting, unless it is UploadComplete or UploadTimeError.
                                // Any other task is a download and goes back to DowndLoadWaiting
                                // unless it is DowndLoadComplete. Paused, running and failed tasks
                                // saved on disk therefore restart once the poller runs.
                                if (!string.IsNullOrEmpty(item.UploadFilePath) && item.Status != (int)SolreVia.Enum.TaskType.UploadComplete && item.Status != (int)SolreVia.Enum.TaskType.UploadTimeError)
                                    SetTaskStatus(item, TaskType.UploadWaiting);
                                if (string.IsNullOrEmpty(item.UploadFilePath) && item.Status != (int)TaskType.DowndLoadComplete)
                                    SetTaskStatus(item, TaskType.DowndLoadWaiting);
                                // SetTaskStatus above has already rewritten the JSON file, so the
                                // reset status is on disk before the task rejoins the list.
                                Constant.CurrentTaskList.Add(item);
                            }
                        }
                    }
                    if (M_Action_UpdateTaskStr != null)
                    {
                        M_Action_UpdateTaskStr?.Invoke(true);
                    }
                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 加载云盘文件
        /// </summary>
        public void LoadCloadDiskFile()
        {
            // Works in three phases, each in its own try: load task files, merge the server
            // listing with the local cache and tasks, then wait one second and requeue unfinished
            // tasks. A failure in one phase does not stop the next.
            new Thread(() =>
            {
                try
                {
                    Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                    if (!Directory.Exists(Constant.TaskItemDir))
                    {
                        Directory.CreateDirectory(Constant.TaskItemDir);
                    }

                    string[] jsonFiles = Directory.GetFiles(Constant.TaskItemDir);
                    foreach (string file in jsonFiles)
                    {
                        if (Path.GetExtension(file) == ".json")
                        {
                            TaskItem item = DeserializeTaskItemJsonFile(file);
                            if (item != null)
                            {
                                // Tasks are added here without any status reset. The third phase
                                // applies the reset after the UI has reloaded.
                                Constant.CurrentTaskList.Add(item);
                            }
                        }
                    }

                }
                catch { }

                try
                {
                    //加载云盘文件列表
                    Constant.HasUseTotleSpace = 0;
                    // The used-space total and the file list are cleared before the reload. The
                    // total is then rebuilt only from server-reported sizes in the loop below.
                    Constant.CurrentCloudDiskFileList.Clear();

                    List<CloudDiskFileModel> cloudDiskFileList = new List<CloudDiskFileModel>();
                    Constant.CloudDiskLocalDataDir = string.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudDiskData", Constant.Login_UserList[0].UserId);
                    if (!Directory.Exists(Constant.CloudDiskLocalDataDir))
                    {
                        Directory.CreateDirectory(Constant.CloudDiskLocalDataDir);
                    }
                    // db.json holds the file list as last written by
                    // SerializeCloudDiskFileModelListJsonFile after downloads, deletions and
                    // renames. It is used only to reuse thumbnails and local download paths, never
                    // as the source of which files exist.
                    string jsonFile = Path.Combine(Constant.CloudDiskLocalDataDir, "db.json");
                    if (System.IO.File.Exists(jsonFile))
                    {
                        cloudDiskFileList = DeserializeCloudDiskFileModelListJsonFile(jsonFile);
                    }

                    // GetUserCloudDiskFiles returns an empty list on any error. A failed request
                    // therefore shows no server files, and the second pass below then treats
                    // download tasks as orphans.
                    foreach (CloudDiskFile item in GetUserCloudDiskFiles())
                    {
                        string fileId = item.id;
                        CloudDiskFileModel loadItem = new CloudDiskFileModel();
                        loadItem.id = item.id;
                        loadItem.IsItemCheck = false;
                        loadItem.IsItemCheckEnable = true;
                        // Server files start with the raw status 200. In SetCloudFileStatus that
                        // value clears every progress and button flag. A matching task found below
                        // overrides it.
                        SetCloudFileStatus(loadItem, 200);
                        loadItem.IsShowThumbnailImage = false;
                        loadItem.HasLocalFile = false;
                        loadItem.FileName = item.fileName;
                        loadItem.FileMd5 = item.fileMd5;
                        loadItem.FileOssUrl = item.filePath;
                        loadItem.ThumbnailImageOssUrl = item.coverImage;
                        loadItem.UploadTime = item.uploadTime;
                        try
                        {
                            // If the server time string does not parse, UploadTimeOrder keeps its
                            // default value and the row sorts as if it had no time.
                            loadItem.UploadTimeOrder = DateTime.Parse(loadItem.UploadTime);
                        }
                        catch { }

                        loadItem.FileLeng = item.fileSize;
                        // Used space is the sum of server-reported sizes. DeleteCloadDiskFile
                        // later subtracts from this total, and TaskBeginThread adds to it.
                        Constant.HasUseTotleSpace = Constant.HasUseTotleSpace + loadItem.FileLeng;
                        loadItem.FileSize = FileHelper.CountSize(loadItem.FileLeng);
                        loadItem.FileSuffix = item.fileSuffix;
                        loadItem.FileType = (int)FileHelper.GetFileTypeByEx("." + loadItem.FileSuffix.ToLower());
                        CloudDiskFileModel fileCache = null;
                        if (cloudDiskFileList != null)
                        {
                            fileCache = cloudDiskFileList.Find(i => i.id == fileId);
                        }
                        if (!string.IsNullOrEmpty(loadItem.ThumbnailImageOssUrl))
                        {
                            bool needDownload = true;
                            // A cached thumbnail is reused only when its path is set, the file
                            // still exists, and the thumbnail URL has not changed. Otherwise the
                            // image is downloaded again.
                            if (fileCache != null && !string.IsNullOrEmpty(fileCache.ThumbnailImagePath) && File.Exists(fileCache.ThumbnailImagePath) && fileCache.ThumbnailImageOssUrl == loadItem.ThumbnailImageOssUrl)
                            {
                                loadItem.ThumbnailImagePath = fileCache.ThumbnailImagePath;
                                needDownload = false;
                            }
                            if (needDownload)
                            {
                                loadItem.ThumbnailImagePath = Path.Combine(Constant.CloudDiskLocalDataDir, loadItem.id + ".jpg");
                                // The download writes to <id>.jpg in CloudDiskLocalDataDir on its
                                // own thread. The path is assigned before the file exists, so the
                                // first reload may show a row whose image is not there yet.
                                DownloadThumbnailFileThread(loadItem.ThumbnailImageOssUrl, loadItem.ThumbnailImagePath);
                            }
                        }
                        // A local copy is recognised only when the cache has a path, the OSS URL
                        // and byte length both match the server, and the file is still on disk.
                        // Any mismatch leaves HasLocalFile false.
                        if (fileCache != null && !string.IsNullOrEmpty(fileCache.FileDownLoadPath) && fileCache.FileOssUrl == loadItem.FileOssUrl && fileCache.FileLeng == loadItem.FileLeng && File.Exists(fileCache.FileDownLoadPath))
                        {
                            loadItem.FileDownLoadPath = fileCache.FileDownLoadPath;
                            loadItem.HasLocalFile = true;
                        }
                        // An existing task with the same id overrides the row's progress and
                        // status, so queued, running or paused downloads keep their state across
                        // reloads.
                        TaskItem task = Constant.CurrentTaskList.Find(i => i.TaskID == loadItem.id);
                        if (task != null)
                        {
                            loadItem.DataGridProgressValue = task.ProgressValue;
                            SetCloudFileStatus(loadItem, task.Status);
                        }
                        Constant.CurrentCloudDiskFileList.Add(loadItem);
                    }
                    // Second pass over tasks. An upload task with no server row gets a row built
                    // from the task, because its file is still on its way up. A task is cancelled
                    // when it is an upload whose file already has a server row, or a download
                    // whose file is no longer on the server. Download tasks whose file is still
                    // listed are kept.
                    List<TaskItem> cannelTaskList = new List<TaskItem>();
                    foreach (TaskItem task in Constant.CurrentTaskList)
                    {
                        if (Constant.CurrentCloudDiskFileList.Find(i => i.id == task.TaskID) == null && !string.IsNullOrEmpty(task.UploadFilePath))
                        {
                            CloudDiskFileModel loadItem = new CloudDiskFileModel();
                            loadItem.id = task.TaskID;
                            loadItem.IsItemCheck = false;
                            loadItem.IsItemCheckEnable = true;
                            loadItem.IsShowThumbnailImage = false;
                            loadItem.FileMd5 = task.fileMd5;
                            loadItem.FileName = task.FileName;
                            loadItem.FileOssUrl = task.FileUploadUrl;
                            loadItem.ThumbnailImageOssUrl = task.thumbnailImagePathUrl;
                            // This time format has no seconds, unlike the yyyy-MM-dd HH:mm:ss
                            // format AddFileUpload uses for new rows.
                            loadItem.UploadTime = task.CreateTime.ToString("yyyy-MM-dd HH:mm");
                            loadItem.UploadTimeOrder = task.CreateTime;
                            loadItem.FileLeng = task.FileSizeLong;
                            loadItem.FileSize = task.FileSize;
                            loadItem.FileSuffix = Path.GetExtension(task.UploadFilePath).Replace(".", "");
                            loadItem.FileType = (int)FileHelper.GetFileTypeByEx("." + loadItem.FileSuffix.ToLower());
                            loadItem.ThumbnailImagePath = task.thumbnailImagePath;
                            loadItem.ThumbnailImageOssUrl = task.thumbnailImagePathUrl;
                            loadItem.UploadFilePath = task.UploadFilePath;
                            loadItem.FileDownLoadPath = task.UploadFilePath;
                            loadItem.DataGridProgressValue = task.ProgressValue;
                            loadItem.HasLocalFile = true;
                            SetCloudFileStatus(loadItem, task.Status);
                            Constant.CurrentCloudDiskFileList.Add(loadItem);
                        }
                        else if (!string.IsNullOrEmpty(task.UploadFilePath) || Constant.CurrentCloudDiskFileList.Find(i => i.id == task.TaskID) == null)
                        {
                            //取消已删除
                            cannelTaskList.Add(task);
                        }
                    }

                    //不存在的任务处理
                    if (cannelTaskList.Count > 0)
                    {
                        foreach (TaskItem item in cannelTaskList)
                        {
                            // DealDeleteTaskItem removes the task's JSON and checkpoint files and
                            // aborts an unfinished multipart upload. The task is then removed from
                            // the list, which is safe because this loop enumerates the separate
                            // cannelTaskList.
                            DealDeleteTaskItem(item);
                            Constant.CurrentTaskList.Remove(item);
                        }
                    }
                    if (M_Action_ReloadData != null)
                    {
                        M_Action_ReloadData(true);
                    }
                }
                catch { }

                try
                {
                    // After a one-second delay, the same reset rules as LoadTask are applied to
                    // every task. SetTaskStatus is called only after the reload, so the
                    // already-built rows receive the reset status too.
                    Thread.Sleep(1000);
                    //延迟一秒处理等待任务
                    foreach (TaskItem item in Constant.CurrentTaskList)
                    {
                        if (!string.IsNullOrEmpty(item.UploadFilePath) && item.Status != (int)SolreVia.Enum.TaskType.UploadComplete && item.Status != (int)SolreVia.Enum.TaskType.UploadTimeError)
                            SetTaskStatus(item, TaskType.UploadWaiting);
                        if (string.IsNullOrEmpty(item.UploadFilePath) && item.Status != (int)TaskType.DowndLoadComplete)
                            SetTaskStatus(item, TaskType.DowndLoadWaiting);
                    }
                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 反序列化云盘文件列表json文件
        /// </summary>
        /// <param name="jsonFilePath"></param>
        private List<CloudDiskFileModel> DeserializeCloudDiskFileModelListJsonFile(string jsonFilePath)
        {
            // Returns null when the file is missing or cannot be parsed, and logs the error.
            // LoadCloadDiskFile checks for null and then works without a cache.
            List<CloudDiskFileModel> item = null;
            try
            {
                using (StreamReader sr = new StreamReader(jsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // JavaScriptDateTimeConverter writes dates as new Date(milliseconds)
                    // constructors. The writer in SerializeCloudDiskFileModelListJsonFile adds the
                    // same converter, so files written there read back here.
                    serializer.Converters.Add(new JavaScriptDateTimeConverter());
                    serializer.NullValueHandling = NullValueHandling.Ignore;
                    JsonReader reader = new JsonTextReader(sr);
                    item = serializer.Deserialize<List<CloudDiskFileModel>>(reader);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("读取云盘文件列表" + jsonFilePath + "出现错误：" + ex.Message);
            }
            return item;
        }

        /// <summary>
        /// 序列化任务刘表json文件
        /// </summary>
        /// <param name="jsonFile"></param>
        /// <param name="peModelList"></param>
        private void SerializeCloudDiskFileModelListJsonFile(string jsonFile, List<CloudDiskFileModel> peModelList)
        {
            // The list passed in is the live Constant.CurrentCloudDiskFileList at every call in
            // this class. Clearing ThumbnailImage therefore also clears it on the in-memory rows,
            // not only in the file.
            foreach (var item in peModelList)
            {
                item.ThumbnailImage = null;
            }
            // StreamWriter overwrites db.json completely, so the file always reflects the current
            // list at write time. Exceptions propagate to the caller.
            StreamWriter sw = new StreamWriter(jsonFile);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;
            JsonWriter writer = new JsonTextWriter(sw);
            serializer.Serialize(writer, peModelList);
            writer.Close();
            sw.Close();
            sw.Dispose();
            // Each write ends with a 100 ms sleep, which every caller pays on top of the write
            // itself.
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// 获取用户的云盘文件
        /// </summary>
        /// <returns></returns>
        public List<CloudDiskFile> GetUserCloudDiskFiles()
        {
            // Any exception, including an empty Login_UserList, is logged and leaves the list
            // empty. Callers cannot tell a failed request from a user with no files.
            List<CloudDiskFile> list = new List<CloudDiskFile>();
            try
            {
                // Queries the cloudDisk/find endpoint for the first user with resourceType=0 and a
                // fresh token. GetjsonModel maps the JSON reply, and the array in its result
                // becomes the list.
                CloudDiskFileResultJson fileResult = ServiceHelper.GetjsonModel<CloudDiskFileResultJson>(ServiceHelper.GetJson(Constant.RedirectUrl + "/third/cloudDisk/find/?userId=" + Constant.Login_UserList[0].UserId + "&resourceType=0&access_token=" + ServiceHelper.GetToken()));
                if (fileResult != null && fileResult.result != null)
                {
                    list = fileResult.result.ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 删除云盘文件
        /// </summary>
        /// <param name="selectIds"></param>
        public void DeleteCloadDiskFile(List<string> selectIds)
        {
            // Deletes on the server, then updates the local state on a background thread. The
            // server reply is written only to the console. The local rows are removed whatever the
            // reply says.
            new Thread(() =>
            {

                try
                {
                    Constant.CloudDiskLocalDataDir = string.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudDiskData", Constant.Login_UserList[0].UserId);
                    if (!Directory.Exists(Constant.CloudDiskLocalDataDir))
                    {
                        Directory.CreateDirectory(Constant.CloudDiskLocalDataDir);
                    }
                    string jsonFile = Path.Combine(Constant.CloudDiskLocalDataDir, "db.json");

                    // Joins the ids with commas. For example, ["a","b","c"] gives a,b,c and a
                    // single id gives just that id. An empty list gives an empty idStr, which is
                    // still sent.
                    string idStr = "";
                    for (int i = 0; i < selectIds.Count; i++)
                    {
                        if (i == 0)
                        {
                            idStr = selectIds[i];
                        }
                        else
                        {
                            idStr = idStr + "," + selectIds[i];
                        }
                    }
                    Console.WriteLine(ServiceHelper.GetJson(Constant.RedirectUrl + "/third/cloudDisk/del/?idStr=" + idStr + "&access_token=" + ServiceHelper.GetToken()));
                    foreach (string dataId in selectIds)
                    {
                        // Find returns null for an id that is not in the list. The next line then
                        // throws, the rest of the ids are skipped, and db.json is not rewritten.
                        // The catch only logs this.
                        CloudDiskFileModel file = Constant.CurrentCloudDiskFileList.Find(i => i.id == dataId);
                        Console.WriteLine("文件大小："+file.FileLeng.ToString());
                        // The removed file's size comes off the used-space total that
                        // LoadCloadDiskFile built.
                        Constant.HasUseTotleSpace =Constant.HasUseTotleSpace- file.FileLeng;
                        Constant.CurrentCloudDiskFileList.Remove(file);
                        // Only rows with an UploadFilePath, meaning uploads queued on this
                        // machine, have their task cancelled. DeleteOrCannelTaskItem does that on
                        // its own thread after a two-second wait.
                        if (!string.IsNullOrEmpty(file.UploadFilePath))
                        {
                            DeleteOrCannelTaskItem(dataId);
                        }
                    }
                    if (M_Action_ReloadData != null)
                    {
                        M_Action_ReloadData?.Invoke(true);
                    }
                    // db.json is rewritten after the UI reload. Note that this write also clears
                    // ThumbnailImage on the live rows.
                    SerializeCloudDiskFileModelListJsonFile(jsonFile, Constant.CurrentCloudDiskFileList);
                }
                catch (Exception ex)
                {

                    LogHelper.Info("删除云盘文件出现错误：" + ex.Message);
                }

            })
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// 获取任务并且处理任务
        /// </summary>
        public void GetTaskAndDeal()
        {
            // Runs the scheduler as a long-running task, so the endless loop gets its own thread
            // instead of holding a pool thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Each cycle runs only while the network flag is set and a user is logged in,
                    // then sleeps 1.8 s. With the flag off or no user logged in, the loop keeps
                    // waking up but starts nothing.
                    while (isBreakTaskDealThread == false)
                    {
                        if (Constant.isNetLink && Constant.Login_UserList.Count > 0)
                        {
                            try
                            {
                                AutoStartUploadTask();
                                AutoStartDownloadTask();

                                // UpdateSpeechStr is raised only while at least one task is
                                // uploading or downloading.
                                if (Constant.CurrentTaskList.Where(i => i.Status == (int)SolreVia.Enum.TaskType.Uploading || i.Status == (int)SolreVia.Enum.TaskType.DowndLoading).Count() > 0)
                                    M_Action_UpdateSpeechStr?.Invoke(true);
                            }
                            catch { }
                        }
                        Thread.Sleep(1800);
                    }
                }
                catch (Exception ex)
                {
                }
            }, TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// 自动启动上传任务
        /// </summary>
        private void AutoStartUploadTask()
        {
            // Computes free upload slots and the waiting count. For example, with
            // CanUploadThreadCount 3, one task uploading and five waiting, canStartCount is 2, so
            // the first two waiting tasks in list order start. Both branches start
            // min(canStartCount, waitingCount) tasks. A canStartCount of 0 or less starts none.
            int canStartCount = Constant.CanUploadThreadCount - Constant.CurrentTaskList.FindAll(i => i.Status == (int)TaskType.Uploading).Count;
            int waitingCount = Constant.CurrentTaskList.FindAll(i => i.Status == (int)TaskType.UploadWaiting).Count;
            if (canStartCount > 0 && waitingCount > 0)
            {
                if (canStartCount >= waitingCount)
                {
                    int startCount = 0;
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.UploadWaiting)
                        {
                            // The status becomes Uploading before the thread starts. The next poll
                            // then counts this task as running, and TaskBeginThread only transfers
                            // a task that is still Uploading when its thread looks it up.
                            SetTaskStatus(taskItem, TaskType.Uploading);
                            TaskBeginThread(taskItem.TaskID);
                            startCount++;
                        }
                        if (startCount >= waitingCount)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    int startCount = 0;
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.UploadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.Uploading);
                            TaskBeginThread(taskItem.TaskID);
                            startCount++;
                        }
                        if (startCount >= canStartCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 自动启动下载任务
        /// </summary>
        private void AutoStartDownloadTask()
        {
            // Same slot logic as AutoStartUploadTask, with CanDowndloadThreadCount and the
            // download statuses. For example, 2 slots, none running and one waiting starts that
            // one task.
            int canStartCount = Constant.CanDowndloadThreadCount - Constant.CurrentTaskList.FindAll(i => i.Status == (int)TaskType.DowndLoading).Count;
            int waitingCount = Constant.CurrentTaskList.FindAll(i => i.Status == (int)TaskType.DowndLoadWaiting).Count;
            if (canStartCount > 0 && waitingCount > 0)
            {
                if (canStartCount >= waitingCount)
                {
                    int startCount = 0;
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.DowndLoadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.DowndLoading);
                            TaskBeginThread(taskItem.TaskID);
                            startCount++;
                        }
                        if (startCount >= waitingCount)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    int startCount = 0;
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.DowndLoadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.DowndLoading);
                            TaskBeginThread(taskItem.TaskID);
                            startCount++;
                        }
                        if (startCount >= canStartCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取消所有任务
        /// </summary>
        public void CannelAllTask()
        {
            // Cleans up and removes every task that is not UploadComplete or DowndLoadComplete,
            // after a 4 s wait on a background thread. The tasks' Status is not changed.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    Thread.Sleep(4000);
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status != (int)TaskType.UploadComplete && taskItem.Status != (int)TaskType.DowndLoadComplete)
                        {
                            DealDeleteTaskItem(taskItem);
                        }
                    }
                    //移除任务
                    foreach (SolreVia.Model.TaskItem item in Constant.CurrentTaskList.Where(i => i.Status != (int)TaskType.UploadComplete && i.Status != (int)TaskType.DowndLoadComplete).ToList())
                    {
                        Constant.CurrentTaskList.Remove(item);
                    }
                }
                catch { }

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 清理所有任务
        /// </summary>
        public void ClearAllTask()
        {
            // Same pattern as CannelAllTask, but after a 2 s wait. It targets finished tasks, plus
            // tasks with the raw status 100.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    Thread.Sleep(2000);
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.UploadComplete || taskItem.Status == (int)TaskType.DowndLoadComplete || taskItem.Status == 100)
                        {
                            DealDeleteTaskItem(taskItem);
                        }
                    }
                    //移除任务
                    foreach (SolreVia.Model.TaskItem item in Constant.CurrentTaskList.Where(i => i.Status == (int)TaskType.UploadComplete || i.Status == (int)TaskType.DowndLoadComplete || i.Status == 100).ToList())
                    {
                        Constant.CurrentTaskList.Remove(item);
                    }
                }
                catch { }

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 暂停所有正在执行的任务
        /// </summary>
        public void StopAllDoingTaskItem()
        {
            // Pauses every waiting or running task. Workers notice the changed Status at their
            // next check between parts or read chunks and return, and SetTaskStatus mirrors the
            // pause onto the grid rows.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.Uploading || taskItem.Status == (int)TaskType.UploadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.UploadPouse);
                        }
                        else if (taskItem.Status == (int)TaskType.DowndLoading || taskItem.Status == (int)TaskType.DowndLoadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.DowndLoadPouse);
                        }
                    }
                }
                catch { }

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 暂停所有正在执行的任务
        /// </summary>
        public void StopAllDoingTaskItemAndClose()
        {
            // Pauses like StopAllDoingTaskItem, waits 1.8 s, then empties both shared lists. The
            // paused statuses are already saved in each task's JSON file by SetTaskStatus, so
            // LoadTask can rebuild the list later.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (taskItem.Status == (int)TaskType.Uploading || taskItem.Status == (int)TaskType.UploadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.UploadPouse);
                        }
                        else if (taskItem.Status == (int)TaskType.DowndLoading || taskItem.Status == (int)TaskType.DowndLoadWaiting)
                        {
                            SetTaskStatus(taskItem, TaskType.DowndLoadPouse);
                        }
                    }
                    Thread.Sleep(1800);
                    Constant.CurrentTaskList.Clear();
                    Constant.CurrentCloudDiskFileList.Clear();
                }
                catch { }

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 重新所有暂停的任务
        /// </summary>
        public void StopReDoingTaskItem()
        {
            // Applies the same reset rules as LoadTask to every task, not only paused ones. A task
            // that is currently uploading or downloading also goes back to waiting. Its worker
            // then returns at its next status check, and the poller starts it again.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    foreach (SolreVia.Model.TaskItem taskItem in Constant.CurrentTaskList)
                    {
                        if (!string.IsNullOrEmpty(taskItem.UploadFilePath) && taskItem.Status != (int)TaskType.UploadComplete && taskItem.Status != (int)TaskType.UploadTimeError)
                            SetTaskStatus(taskItem, TaskType.UploadWaiting);
                        if (string.IsNullOrEmpty(taskItem.UploadFilePath) && taskItem.Status != (int)TaskType.DowndLoadComplete)
                            SetTaskStatus(taskItem, TaskType.DowndLoadWaiting);

                    }
                }
                catch { }

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 删除或取消一个任务
        /// </summary>
        /// <param name="TaskId"></param>
        public void DeleteOrCannelTaskItem(string TaskId)
        {
            // Waits 2 s, then cleans up and removes the task. An unknown id does nothing. The
            // task's Status is not changed.
            new Thread(() =>
            {
                try
                {
                    // CurrentTaskList is searched only after the delay, so a task that finishes
                    // and removes itself in the meantime is not found and nothing happens.
                    System.Threading.Thread.Sleep(2000);
                    SolreVia.Model.TaskItem taskItem = Constant.CurrentTaskList.Find(i => i.TaskID == TaskId);
                    if (taskItem == null)
                        return;
                    DealDeleteTaskItem(taskItem);
                    Constant.CurrentTaskList.Remove(taskItem);
                }
                catch { }

            })
            { IsBackground = true }.Start();
        }
        #region 任务处理
        /// <summary>
        /// Deletes what a task leaves on disk and on OSS. That covers the task JSON, the upload
        /// checkpoint, the download .tmp file and the download checkpoint, and it aborts the
        /// multipart upload unless the task is UploadComplete or lacks an upload id or key. Each
        /// step has its own try and all errors are swallowed. The task stays in CurrentTaskList;
        /// callers remove it.
        /// </summary>
        private void DealDeleteTaskItem(TaskItem item)
        {
            try
            {
                //删除任务列表文件
                String jsonFile = Path.Combine(Constant.TaskItemDir, item.TaskID + ".json");
                try
                {
                    if (File.Exists(jsonFile))
                    {
                        File.Delete(jsonFile);
                    }
                }
                catch
                {

                }

                try
                {
                    //取消上传，删除
                    if (File.Exists(item.UploadFilePEJsonFile))
                    {
                        // UploadFilePEJsonFile is the checkpoint path recorded by
                        // MultiPartUploadFile. Removing it means a later upload of the same key
                        // starts from a fresh part list.
                        File.Delete(item.UploadFilePEJsonFile);
                    }
                    //取消下载，删除
                    if (File.Exists(item.DownloadFilePath + ".tmp"))
                    {
                        File.Delete(item.DownloadFilePath + ".tmp");
                    }
                    if (File.Exists(item.DownloadCheckFile))
                    {
                        File.Delete(item.DownloadCheckFile);
                    }

                }
                catch { }


                //取消任务删除
                String UploadReturnFileID = item.UploadReturnFileID;
                // The status is read once here. Any status other than UploadComplete allows an
                // abort, including download tasks, but a download task's FileKey is normally
                // empty, so the key check skips them.
                int itemStatus = item.Status;
                string FileKey = item.FileKey;
                if (itemStatus != (int)TaskType.UploadComplete && !string.IsNullOrEmpty(UploadReturnFileID) && !string.IsNullOrEmpty(FileKey))
                {
                    // Aborting the multipart upload on OSS discards parts that have already been
                    // uploaded under this upload id.
                    OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
                    AbortMultipartUploadRequest request = new AbortMultipartUploadRequest(OSSConfigure.BucketName, FileKey, UploadReturnFileID);
                    client.AbortMultipartUpload(request);
                }

            }
            catch { }
        }

        /// <summary>
        /// 暂停或重新开始执行任务
        /// </summary>
        /// <param name="TaskId"></param>
        public void StopOrReDoTaskItem(string TaskId)
        {
            // Toggles a task. Paused goes to waiting and running goes to paused. Any other status,
            // such as waiting, an error or complete, goes to the waiting status of its kind,
            // decided by whether UploadFilePath is set. An unknown id makes item null, and the
            // exception is swallowed.
            new Thread(() =>
            {
                try
                {
                    SolreVia.Model.TaskItem item = Constant.CurrentTaskList.Find(i => i.TaskID == TaskId);
                    //开始任务
                    if (item.Status == (int)TaskType.UploadPouse)
                    {
                        SetTaskStatus(item, TaskType.UploadWaiting);
                    }
                    else if (item.Status == (int)TaskType.DowndLoadPouse)
                    {
                        SetTaskStatus(item, TaskType.DowndLoadWaiting);
                    }
                    else if (item.Status == (int)TaskType.Uploading)
                    {
                        SetTaskStatus(item, TaskType.UploadPouse);
                    }
                    else if (item.Status == (int)TaskType.DowndLoading)
                    {
                        SetTaskStatus(item, TaskType.DowndLoadPouse);
                    }
                    else if (string.IsNullOrEmpty(item.UploadFilePath))
                    {
                        // A task without an UploadFilePath is a download, so error and other
                        // states restart as DowndLoadWaiting.
                        SetTaskStatus(item, TaskType.DowndLoadWaiting);
                    }
                    else
                        SetTaskStatus(item, TaskType.UploadWaiting);

                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 重新下载任务
        /// </summary>
        /// <param name="TaskId"></param>
        public void ReDownloadTaskItem(string TaskId)
        {
            // Sets DowndLoadWaiting without checking the task's kind or current status. The poller
            // then starts it as a download.
            new Thread(() =>
            {
                try
                {
                    SolreVia.Model.TaskItem item = Constant.CurrentTaskList.Find(i => i.TaskID == TaskId);
                    SetTaskStatus(item, TaskType.DowndLoadWaiting);
                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 任务开始线程
        /// </summary>
        public void TaskBeginThread(string taskId)
        {
            // Runs one task to the end on its own thread. An upload goes through the multipart
            // transfer, thumbnail, server save and then cleanup. A download goes through the
            // resumable transfer, the db.json save and then cleanup. Every step reports failure or
            // a pause only through Status, so Status is re-checked after each step that can change
            // it.
            new Thread(() =>
            {
                SolreVia.Model.TaskItem taskItem = Constant.CurrentTaskList.Find(i => i.TaskID == taskId);
                // The lambda checks taskItem for null itself, so this lookup does not throw even
                // when the task has already been removed.
                CloudDiskFileModel dataItem = Constant.CurrentCloudDiskFileList.Find(i => taskItem != null && i.id == taskItem.TaskID);
                if (taskItem != null)
                {
                    //mark 任务执行入口（上传）
                    if (taskItem.Status == (int)TaskType.Uploading)
                    {
                        // A saved FileUploadUrl means the multipart step finished on an earlier
                        // run. The thread then goes straight to the thumbnail and server-save
                        // steps.
                        if (string.IsNullOrEmpty(taskItem.FileUploadUrl))
                        {
                            MultiPartUploadFile(taskItem);
                        }
                        // A pause, missing file, open error or part error ends the thread here.
                        // The task keeps its status for the user or the poller.
                        if (taskItem.Status != (int)TaskType.Uploading)
                            return;
                        //缩略图
                        CreateThumbnailFile(taskItem);
                        // Upload failures are swallowed inside UploadThumbnailFile. The file is
                        // then saved with an empty cover image.
                        UploadThumbnailFile(taskItem);
                        // Progress ends at 100 in steps. MultiPartUploadFile reaches 97 (all parts
                        // minus 3) and adds 1 on completion to reach 98. This adds 1 for 99, and
                        // the step after the server save adds 1 for 100.
                        taskItem.ProgressValue = taskItem.ProgressValue + 1;
                        taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                        if (dataItem != null)
                        {
                            dataItem.DataGridProgressValue = taskItem.ProgressValue;
                            dataItem.PencentStr = "正在上传 " + dataItem.DataGridProgressValue.ToString() + "%";
                        }
                        // PostSaveUploadInfo sets UploadInitServerError on any failure, and the
                        // next check stops the thread there.
                        PostSaveUploadInfo(taskItem);
                        if (taskItem.Status != (int)TaskType.Uploading)
                            return;
                        taskItem.ProgressValue = taskItem.ProgressValue + 1;
                        taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                        if (dataItem != null)
                        {
                            dataItem.FileOssUrl = taskItem.FileUploadUrl;
                            dataItem.DataGridProgressValue = taskItem.ProgressValue;
                            dataItem.PencentStr = "正在上传 " + dataItem.DataGridProgressValue.ToString() + "%";
                        }

                        // The status must be UploadComplete before DealDeleteTaskItem runs.
                        // Otherwise the cleanup would abort the finished multipart upload, and the
                        // later SetTaskStatus JSON write would recreate the deleted task file. The
                        // used-space total then grows by the local file's byte length.
                        SetTaskStatus(taskItem, TaskType.UploadComplete);

                        //记录已经先用空间
                        Constant.HasUseTotleSpace = Constant.HasUseTotleSpace + taskItem.FileSizeLong;
                        // After cleanup, the task is dropped from the list. The grid row stays in
                        // CurrentCloudDiskFileList with status UploadComplete.
                        DealDeleteTaskItem(taskItem);
                        Constant.CurrentTaskList.Remove(taskItem);
                        if (M_Action_UpdateTaskStr != null)
                        {
                            M_Action_UpdateTaskStr(true);
                        }
                    }
                    // Status is read again here. The upload branch has either returned or set
                    // UploadComplete, so only download tasks enter this branch.
                    if (taskItem.Status == (int)TaskType.DowndLoading)
                    {
                        // ResumableDownloadFile reports a pause or an error only through Status,
                        // and the check below ends the thread on either.
                        ResumableDownloadFile(taskItem);//开始下载任务
                        if (taskItem.Status != (int)SolreVia.Enum.TaskType.DowndLoading)
                            return;
                        //下载成功
                        SetTaskStatus(taskItem, TaskType.DowndLoadComplete);
                        //保存json
                        string jsonFile = Path.Combine(Constant.CloudDiskLocalDataDir, "db.json");
                        // Rewriting db.json stores the row's FileDownLoadPath, so the next
                        // LoadCloadDiskFile marks the file as present locally. The path comes from
                        // CloudDiskLocalDataDir, which only LoadCloadDiskFile and
                        // DeleteCloadDiskFile set.
                        SerializeCloudDiskFileModelListJsonFile(jsonFile, Constant.CurrentCloudDiskFileList);

                        DealDeleteTaskItem(taskItem);
                        Constant.CurrentTaskList.Remove(taskItem);
                        if (M_Action_UpdateTaskStr != null)
                        {
                            M_Action_UpdateTaskStr(true);
                        }

                    }

                }
            })
            { IsBackground = true }.Start();
        }
        #region  生成并上传缩略图



        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="taskItem"></param>
        private void CreateThumbnailFile(TaskItem taskItem)
        {
            // Task-side version of CreateFileThumbnailFile, named after TaskID. It writes into
            // UploadPEFilesDir, which MultiPartUploadFile has just set to the UploadWorkDir root
            // without the user id. A task whose thumbnailImagePathUrl is already set is skipped,
            // so a resumed task does not regenerate its image.
            try
            {
                if (taskItem.FileType == (int)SolreVia.Enum.FileType.img && Constant.ThumbnailIImgExtensions.Contains(Path.GetExtension(taskItem.UploadFilePath).ToLower()) && String.IsNullOrEmpty(taskItem.thumbnailImagePathUrl))
                {
                    //生成缩略图
                    taskItem.thumbnailImagePath = Path.Combine(Constant.UploadPEFilesDir, "small_" + taskItem.TaskID + ".jpg");
                    ApplicationHelper.MakeThumbnail(taskItem.UploadFilePath, taskItem.thumbnailImagePath, 140, 80, "Cut");
                }
                if (taskItem.FileType == (int)SolreVia.Enum.FileType.video && Constant.ThumbnailVideoExtensions.Contains(Path.GetExtension(taskItem.UploadFilePath).ToLower()) && String.IsNullOrEmpty(taskItem.thumbnailImagePathUrl))
                {
                    //生成缩略图
                    taskItem.thumbnailImagePath = Path.Combine(Constant.UploadPEFilesDir, "small_" + taskItem.TaskID + ".jpg");

                    // For videos, a frame is extracted to big_<id>.jpg first, and MakeThumbnail
                    // turns it into small_<id>.jpg.
                    string bigThumbnailFile = Path.Combine(Constant.UploadPEFilesDir, "big_" + taskItem.TaskID + ".jpg");
                    SolreVia.Common.ApplicationHelper.GetVideoPic(taskItem.UploadFilePath, bigThumbnailFile);
                    SolreVia.Common.ApplicationHelper.MakeThumbnail(bigThumbnailFile, taskItem.thumbnailImagePath, 140, 80, "Cut");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 上传封面图
        /// </summary>
        private void UploadThumbnailFile(TaskItem taskItem)
        {
            try
            {
                // Runs only when a thumbnail file exists. Images, videos with unlisted extensions,
                // and failed generations all skip the upload and leave the cover image URL empty.
                if (File.Exists(taskItem.thumbnailImagePath))
                {
                    FileInfo fif = new FileInfo(taskItem.thumbnailImagePath);
                    string timeStr = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    string fEx = fif.Extension.ToLower();

                    // The key is clouddisk/thumbnail/ + byte length + local time + task id +
                    // extension. Unlike the upload key, it uses DateTime.Now.
                    string objectName = "clouddisk/thumbnail/" + fif.Length.ToString() + timeStr + taskItem.TaskID + fEx;
                    OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
                    string localFilename = taskItem.thumbnailImagePath;
                    client.PutObject(OSSConfigure.BucketName, objectName, localFilename);
                    //获取地址
                    taskItem.thumbnailImagePathUrl = GetFileUrlFromOss(objectName);
                    // The URL is built by GetFileUrlFromOss, not taken from the PutObject result.
                    // Saving the task JSON makes a restarted task skip CreateThumbnailFile.
                    SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                }
            }
            catch { }
        }
        /// <summary>
        /// 下载缩略图
        /// </summary>
        /// <param name="ThumbnailFileOssUrl"></param>
        /// <param name="downloadFilename"></param>
        private void DownloadThumbnailFileThread(string ThumbnailFileOssUrl, string downloadFilename)
        {
            // Fire-and-forget wrapper. LoadCloadDiskFile starts one such thread per thumbnail that
            // needs downloading.
            new Thread(() =>
              {
                  try
                  {
                      DownloadThumbnailFile(ThumbnailFileOssUrl, downloadFilename);
                  }
                  catch { }
              })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Downloads a thumbnail and overwrites the target with FileMode.Create. If an error
        /// happens mid-copy, a partial file can remain, and the catch ignores it.
        /// </summary>
        private void DownloadThumbnailFile(string ThumbnailFileOssUrl, string downloadFilename)
        {
            try
            {
                OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
                string objectName = GetObjectNameFromOSSUrl(ThumbnailFileOssUrl);

                using (var content = client.GetObject(OSSConfigure.BucketName, objectName).Content)
                {
                    // The data is copied in 1 KB chunks until Read returns 0.
                    var buf = new byte[1024];
                    using (var fs = File.Open(downloadFilename, FileMode.Create))
                    {
                        var len = 0;
                        while ((len = content.Read(buf, 0, 1024)) != 0)
                        {
                            fs.Write(buf, 0, len);
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region  任务上传
        /// <summary>
        /// 多分片上传
        /// </summary>
        /// <param name="taskItem"></param>
        private void MultiPartUploadFile(TaskItem taskItem)
        {
            // Uploads one task's file in parts with a checkpoint, so a paused or restarted upload
            // continues where it stopped. Progress is written into the task and its grid row after
            // each part, and a finished upload stores its OSS Location in FileUploadUrl. The
            // method reports results only through Status and fields, never by throwing. The row
            // lookup happens once, and a null row only skips the row updates.
            CloudDiskFileModel dataItem = Constant.CurrentCloudDiskFileList.Find(i => i.id == taskItem.TaskID);

            if (Constant.Login_UserList.Count > 0)
            {
                // UploadPEFilesDir is reset to the UploadWorkDir root without the user id. Upload
                // checkpoints and the thumbnails made afterwards go into that shared folder.
                Constant.UploadPEFilesDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir");
                Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                if (!Directory.Exists(Constant.UploadPEFilesDir))
                {
                    Directory.CreateDirectory(Constant.UploadPEFilesDir);
                }
                if (!Directory.Exists(Constant.TaskItemDir))
                {
                    Directory.CreateDirectory(Constant.TaskItemDir);
                }

            }
            else
            {
                // With no user logged in, the task is saved with IsProgress false and the method
                // returns. Status is left unchanged here.
                LogHelper.Info("任务" + taskItem.TaskID + "无法上传，用户已经退出");
                taskItem.IsProgress = false;
                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                return;
            }
            // A missing source file gets UploadFileNoExist. TaskBeginThread sees the changed
            // status and stops.
            if (!File.Exists(taskItem.UploadFilePath))
            {
                //文件不存在
                SetTaskStatus(taskItem, TaskType.UploadFileNoExist);
                LogHelper.Info("任务" + taskItem.TaskID + "待上传文件不存在");
                return;
            }
            FileInfo src = new FileInfo(taskItem.UploadFilePath);

            // On a resume, the current file length is compared with the length saved on the last
            // run. For example, a file that grew from 10 MB to 12 MB resets progress to 0, drops
            // the upload id and deletes the checkpoint, so the upload starts over.
            if (taskItem.HasUploadPartNum > 0)
            {
                bool fileChanged = false;
                if (src.Length != taskItem.FileSizeLong)
                {
                    fileChanged = true;
                }
                if (fileChanged)
                {
                    //有变动，需要重置上传状态
                    LogHelper.Info("任务" + taskItem.TaskID + "上传的文件" + taskItem.UploadFilePath + "出现更新，需要重新上传");
                    taskItem.HasUploadPartNum = 0;
                    taskItem.UploadReturnFileID = "";
                    //删除断点续传文件
                    if (File.Exists(taskItem.UploadFilePEJsonFile))
                    {
                        File.Delete(taskItem.UploadFilePEJsonFile);
                    }
                }
            }
            else
            {
                taskItem.HasUploadPartNum = 0;
            }

            // The current length is stored for the next resume check. partCount rounds up; for
            // example, a 25 MB file with 10 MB parts gives 2 full parts plus a remainder, so 3
            // parts.
            taskItem.FileSizeLong = src.Length;
            //任务分片数
            long partCount = taskItem.FileSizeLong / Constant.UploadPartSize;
            if (taskItem.FileSizeLong % Constant.UploadPartSize != 0)
            {
                partCount++;
            }
            taskItem.PartCount = partCount;

            // Progress is capped below 100 by subtracting 3. For example, 1 of 4 parts gives 0.25
            // × 100 − 3 = 22. With no parts done, the value is −3 and is clamped to 0.
            double res = Math.Round((double)taskItem.HasUploadPartNum / taskItem.PartCount, 2) * 100 - 3;
            if (res < 0)
            {
                res = 0;
            }
            taskItem.ProgressValue = (int)res;
            taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
            taskItem.StartTime = System.DateTime.Now;
            // currentSize counts only bytes sent in this run, so the speed below ignores parts
            // finished before a resume.
            long currentSize = 0;

            String key = taskItem.FileKey;
            string bucket = OSSConfigure.BucketName;
            OssClient ossClient = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);

            ObjectMetadata meta = new ObjectMetadata();
            // The content type is taken from the key's extension through the OSS helper, and only
            // when it is still unset.
            SetContentTypeIfNull(key, null, ref meta);

            Stream content = null;

            try
            {
                // The file is opened read-only and shared for reading. If it is locked or
                // unreadable, content stays null and the else branch reports UploadFileOpenError.
                content = new FileStream(taskItem.UploadFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch { }
            if (content != null)
            using (content)
            {
                // Tasks saved with PartSize 0 fall back to the current configured size. That size
                // is then used to build a new part list.
                if (taskItem.PartSize == 0)
                {
                    taskItem.PartSize = Constant.UploadPartSize;
                }

                // Loads the checkpoint for this bucket and key from UploadPEFilesDir, or builds a
                // new part list. The checkpoint path is recorded on the task so DealDeleteTaskItem
                // can delete it.
                ResumableContext resumableCtx = LoadResumableUploadContext(OSSConfigure.BucketName, key, content, Constant.UploadPEFilesDir, taskItem.PartSize);
                taskItem.UploadFilePEJsonFile = resumableCtx.CheckpointFile;
                try
                {
                    // With no upload id in the checkpoint, a new multipart upload is started. The
                    // task stores its id so a later cancel can abort it on OSS.
                    if (resumableCtx.UploadId == null)
                    {
                        InitiateMultipartUploadRequest initiateRequest = new InitiateMultipartUploadRequest(OSSConfigure.BucketName, key, meta);
                        InitiateMultipartUploadResult initiateResult = ossClient.InitiateMultipartUpload(initiateRequest);
                        resumableCtx.UploadId = initiateResult.UploadId;
                        taskItem.UploadReturnFileID = resumableCtx.UploadId;
                    }

                    foreach (ResumablePartContext partCtx in resumableCtx.PartContextList)
                    {
                        // Status is checked before each part. Pausing leaves the finished parts
                        // recorded in the checkpoint for the next run.
                        if (taskItem.Status != (int)TaskType.Uploading)
                            return;
                        if (!partCtx.IsCompleted)
                        {
                            // The shared stream is moved to the part's offset. UploadPart then
                            // reads PartSize bytes from that position.
                            content.Seek(partCtx.Position, SeekOrigin.Begin);
                            Stream partialContent = content;

                            UploadPartRequest uploadPartRequest = new UploadPartRequest(bucket, key, resumableCtx.UploadId)
                            {
                                InputStream = partialContent,
                                PartSize = partCtx.Length,
                                PartNumber = partCtx.PartId
                            };

                            // A failure in any part goes to the catch and sets
                            // UploadUploadPartError. Parts already finished stay in the
                            // checkpoint.
                            UploadPartResult uploadPartResult = ossClient.UploadPart(uploadPartRequest);
                            partCtx.PartETag = uploadPartResult.PartETag;

                            partCtx.IsCompleted = true;

                            // The part's CRC64 is stored only when OSS returns the header.
                            // Otherwise it keeps its previous value.
                            if (uploadPartResult.ResponseMetadata.ContainsKey("x-oss-hash-crc64ecma"))
                            {
                                partCtx.Crc64 = UInt64.Parse(uploadPartResult.ResponseMetadata["x-oss-hash-crc64ecma"]);
                            }
                            // The checkpoint is written after each part, so a crash or pause loses
                            // at most the part in flight.
                            resumableCtx.Dump();

                            // The progress counter is set to the number of the part just finished,
                            // not incremented. With parts finishing in order, this equals the
                            // count done.
                            taskItem.HasUploadPartNum = partCtx.PartETag.PartNumber;
                            SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                            currentSize = currentSize + partCtx.PartETag.Length;
                            TimeSpan ts = System.DateTime.Now - taskItem.StartTime;
                            // Speed is bytes sent this run, divided by elapsed seconds, divided by
                            // 1024. For example, 3,145,728 bytes in 12 s gives 256.
                            double speech = Math.Round(currentSize / ts.TotalSeconds / 1024, 1);
                            taskItem.Speech = speech;
                            if (taskItem.Status == (int)TaskType.Uploading)
                            {
                                taskItem.SpeechStr = "上传中" + speech.ToString() + "Kb/s";
                            }
                            double progressRes = Math.Round((double)taskItem.HasUploadPartNum / taskItem.PartCount, 2) * 100 - 3;
                            if (progressRes < 0)
                            {
                                progressRes = 0;
                            }
                            taskItem.ProgressValue = (int)progressRes;
                            taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                            // The row text follows the row's own status, so a row paused mid-part
                            // shows the paused wording with the new percentage.
                            if (dataItem != null)
                            {
                                dataItem.DataGridProgressValue = (int)progressRes;
                                if (dataItem.Status == (int)SolreVia.Enum.TaskType.Uploading)
                                {
                                    dataItem.PencentStr = "正在上传 " + dataItem.DataGridProgressValue.ToString() + "%";
                                }
                                if (dataItem.Status == (int)SolreVia.Enum.TaskType.UploadPouse)
                                {
                                    dataItem.PencentStr = "暂停上传 " + dataItem.DataGridProgressValue.ToString() + "%";
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The status set here stops TaskBeginThread at its next check. The checkpoint
                    // keeps the finished parts for a retry.
                    LogHelper.Info("任务" + taskItem.TaskID + "分片上传过程报错:" + ex.Message);
                    //分片上传过程出错返回第三方文件地址错误
                    SetTaskStatus(taskItem, TaskType.UploadUploadPartError);
                    return;
                }

                // On a resumed checkpoint, no new upload was started, so this id is the one saved
                // in the task JSON on an earlier run.
                string uploadId = taskItem.UploadReturnFileID;
                try
                {
                    var completeMultipartUploadRequest = new CompleteMultipartUploadRequest(bucket, key, uploadId);
                    // The callback header is copied only if meta has one. In this method,
                    // SetContentTypeIfNull sets only ContentType.
                    if (meta.HttpMetadata.ContainsKey("x-oss-callback"))
                    {
                        var objectMeta = new ObjectMetadata();
                        objectMeta.AddHeader("x-oss-callback", meta.HttpMetadata["x-oss-callback"]);
                        completeMultipartUploadRequest.Metadata = objectMeta;
                    }
                    // If any part is null or not completed, the method returns without completing
                    // the upload and without changing the status.
                    foreach (var p in resumableCtx.PartContextList)
                    {
                        if (p == null || !p.IsCompleted)
                            return;
                        completeMultipartUploadRequest.PartETags.Add(p.PartETag);
                    }
                    // After completion, Clear removes the checkpoint and the returned Location
                    // becomes FileUploadUrl. Saving the JSON lets a restarted TaskBeginThread skip
                    // this whole method.
                    CompleteMultipartUploadResult completeMultipartUploadResult = ossClient.CompleteMultipartUpload(completeMultipartUploadRequest);
                    resumableCtx.Clear();
                    taskItem.FileUploadUrl = completeMultipartUploadResult.Location;
                    taskItem.ProgressValue = taskItem.ProgressValue + 1;
                    taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                    if (dataItem != null)
                    {
                        dataItem.DataGridProgressValue = taskItem.ProgressValue;
                        dataItem.PencentStr = "正在上传 " + dataItem.DataGridProgressValue.ToString() + "%";
                    }
                    SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);

                }
                catch (Exception ex)
                {
                    LogHelper.Info("任务" + taskItem.TaskID + "上传合并分片过程出现错误:" + ex.Message);
                    // A failure to merge the parts gets its own status. The checkpoint is not
                    // cleared here, so a retry reloads the finished parts.
                    SetTaskStatus(taskItem, TaskType.UploadCompleteMultipartError);
                }
            }
            else
            {
                LogHelper.Info("任务" + taskItem.TaskID + "上传过程出现错误:文件被占用，无法打开");
                SetTaskStatus(taskItem, TaskType.UploadFileOpenError);
                return;
            }
        }

        /// <summary>
        /// Sets ContentType from the key's extension or file name, but only when it is still null,
        /// so a type already set by a caller is kept.
        /// </summary>
        private void SetContentTypeIfNull(string key, string fileName, ref ObjectMetadata metadata)
        {
            if (metadata.ContentType == null)
            {
                metadata.ContentType = Aliyun.OSS.Util.HttpUtils.GetContentType(key, fileName);
            }
        }

        /// <summary>
        /// Returns the stored checkpoint as it is when one loads. Only the length check in
        /// MultiPartUploadFile clears a stale checkpoint. A new context gets its part list from the
        /// stream's length and a constant ContentMd5 string.
        /// </summary>
        private ResumableContext LoadResumableUploadContext(string bucketName, string key, Stream content, string checkpointDir, long partSize)
        {
            ResumableContext ctx = new ResumableContext(bucketName, key, checkpointDir);
            if (ctx.Load())
            {
                return ctx;
            }
            ctx = NewResumableContext(content.Length, partSize, ctx);
            ctx.ContentMd5 = "fakeMD5";
            return ctx;
        }

        /// <summary>
        /// Splits a length into numbered parts with offsets and sizes. The part count rounds up and
        /// is capped at 10000, in which case the part size becomes fileSize/10000 + 1. For example,
        /// 100,000,000 bytes with 1000-byte parts would need 100,000 parts, so parts become 10,001
        /// bytes and the last one is 1 byte. A zero length gives an empty part list.
        /// </summary>
        private static ResumableContext NewResumableContext(long contentLength, long partSize, ResumableContext resumableContext)
        {
            long fileSize = contentLength;
            long partCount = fileSize / partSize;
            if (fileSize % partSize != 0)
            {
                partCount++;
            }

            if (partCount >= 10000)
            {
                partCount = 10000;
                partSize = fileSize / partCount + 1;
            }

            List<ResumablePartContext> list = new List<ResumablePartContext>();
            for (int i = 0; i < partCount; i++)
            {
                long position = partSize * i;
                // Every part is partSize long except possibly the last. For example, 25 MB with 10
                // MB parts ends with a 5 MB part at offset 20 MB.
                long size = partSize < fileSize - position ? partSize : fileSize - position;

                ResumablePartContext partCtx = new ResumablePartContext()
                {
                    PartId = i + 1,
                    Position = position,
                    Length = size,
                    IsCompleted = false,
                    PartETag = null
                };
                list.Add(partCtx);

            }
            resumableContext.PartContextList = list;
            return resumableContext;
        }

        /// <summary>
        /// 上传成功返回callback
        /// </summary>
        /// <param name="item"></param>
        public void PostSaveUploadInfo(TaskItem item)
        {
            // Posts the finished file's record to cloudDisk/save. The response body is ignored.
            // Any exception, including the WebException that GetResponse throws for an error
            // status, sets UploadInitServerError.
            try
            {
                // The task id becomes the server record id. LoadCloadDiskFile later matches server
                // files to tasks and cached rows by this id.
                CloudDiskFile fileModel = new CloudDiskFile();
                fileModel.id = item.TaskID;
                fileModel.fileMd5 = item.fileMd5;
                fileModel.fileName = item.FileName;
                fileModel.filePath = item.FileUploadUrl;
                fileModel.fileSize = item.FileSizeLong;

                fileModel.fileSuffix = Path.GetExtension(item.UploadFilePath).Replace(".", "");
                fileModel.coverImage = item.thumbnailImagePathUrl;
                // Maps the local file type to the server resource type. Video, image, ppt and
                // weikexunfei have their own values, and every other type is sent as audio.
                if (item.FileType == (int)FileType.video)
                {

                    fileModel.resourceType = (int)ResourceType.video;
                }
                else if (item.FileType == (int)FileType.img)
                {

                    fileModel.resourceType = (int)ResourceType.picture;
                }
                else if (item.FileType == (int)FileType.ppt)
                {

                    fileModel.resourceType = (int)ResourceType.courseware;
                }
                else if (item.FileType == (int)FileType.weikexunfei)
                {

                    fileModel.resourceType = (int)ResourceType.courseAndVideo;
                }
                else
                {
                    fileModel.resourceType = (int)ResourceType.audio;
                }
                // An empty Login_UserList throws here and ends in UploadInitServerError.
                fileModel.uploadUserId = Constant.Login_UserList[0].UserId;
                fileModel.uploadTime = ApplicationHelper.GetBeijingTime().ToString("yyyy-MM-dd HH:mm:ss");
                // The body is the serialized record, sent as UTF-8 JSON with ContentLength set to
                // its byte count.
                string postJson = SerializeHelper.JsonSerialize<CloudDiskFile>(fileModel);
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(Constant.RedirectUrl + "/third/cloudDisk/save");
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 30000;
                httpWebRequest.ContentType = "application/json;charset=UTF-8";
                byte[] buffer = Encoding.UTF8.GetBytes(postJson);
                httpWebRequest.ContentLength = buffer.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                }

            }
            catch (Exception ex)
            {
                LogHelper.Info(ex.Message);
                SetTaskStatus(item, TaskType.UploadInitServerError);
            }
        }

        #endregion

        #region  任务下载
        /// <summary>
        /// 多分片下载（不支持多线程下载）
        /// </summary>
        /// <param name="taskItem"></param>
        private void MultiPartDownloadFile(TaskItem taskItem)
        {
            //防止时间不对导致任务无法下载
            if (!ApplicationHelper.IsBeijingTime())
            {
                // Downloads straight into the target file with range requests, continuing from
                // DownloadEndPos. If ApplicationHelper.IsBeijingTime returns false, Status is set
                // directly rather than through SetTaskStatus, so no row update or callback
                // happens.
                taskItem.Status = (int)TaskType.DownloadTimeError;
                LogHelper.Info("任务" + taskItem.TaskID + "下载失败，电脑时间不对");
                taskItem.IsProgress = false;
                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                return;
            }
            //下载文件夹是否存在

            if (Constant.Login_UserList.Count > 0)
            {
                // This folder path uses the raw UserName with the D: location and falls back to
                // Documents on failure, the same pattern used in AddFileDownload.
                Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", "D:", "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");

                Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                if (!Directory.Exists(Constant.TORDENEXDiskFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                    }
                    catch
                    {
                        Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");
                        Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                    }
                }
                if (!Directory.Exists(Constant.TaskItemDir))
                {
                    Directory.CreateDirectory(Constant.TaskItemDir);
                }

            }
            else
            {
                LogHelper.Info("任务" + taskItem.TaskID + "无法下载，用户已经退出");
                taskItem.IsProgress = false;
                taskItem.IsBtnVisible2 = false;
                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                return;
            }
            // When the target file is missing, progress and DownloadEndPos reset, so the download
            // starts from byte 0.
            if (!System.IO.File.Exists(taskItem.DownloadFilePath))
            {
                taskItem.PencentStr = "0.00%";
                taskItem.ProgressValue = 0;
                taskItem.DownloadEndPos = 0;
            }

            //文件名
            string objectName = GetObjectNameFromOSSUrl(taskItem.DownloadFileOSSUrl);

            // currentSize and StartTime measure only this run, so the speed ignores bytes written
            // before a resume.
            OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
            taskItem.StartTime = System.DateTime.Now;
            long currentSize = 0;
            try
            {
                // OpenOrCreate keeps the bytes already present, which lets a resume write after
                // DownloadEndPos.
                using (FileStream fs = new FileStream(taskItem.DownloadFilePath, FileMode.OpenOrCreate))
                {
                    BufferedStream bufferedstream = new BufferedStream(fs);
                    // The object size from metadata overwrites FileSizeLong before the remaining
                    // bytes are measured.
                    ObjectMetadata meta = client.GetObjectMetadata(OSSConfigure.BucketName, objectName);

                    taskItem.FileSizeLong = meta.ContentLength;
                    //已下载部分
                    long surplusfileSize = meta.ContentLength - taskItem.DownloadEndPos;
                    // The remaining bytes are split into parts, rounding up. For example, a 25 MB
                    // object with 10 MB already written and 10 MB parts gives 15 MB left, so 2
                    // parts.
                    long partCount = surplusfileSize / Constant.DowndloadPartSize;
                    if (surplusfileSize % Constant.DowndloadPartSize != 0)
                    {
                        partCount++;
                    }
                    for (int i = 0; i < partCount; i++)
                    {
                        if (taskItem.Status != (int)TaskType.DowndLoading)
                            return;
                        // end is start plus the smaller of the part size and the bytes remaining.
                        // Each range begins at the current DownloadEndPos.
                        long start = taskItem.DownloadEndPos, end = taskItem.DownloadEndPos + (Constant.DowndloadPartSize < taskItem.FileSizeLong - taskItem.DownloadEndPos ? Constant.DowndloadPartSize : taskItem.FileSizeLong - taskItem.DownloadEndPos);
                        System.IO.Stream st = null;
                        try
                        {
                            GetObjectRequest req = new GetObjectRequest(OSSConfigure.BucketName, objectName);
                            req.SetRange(start, end);
                            OssObject osso = client.GetObject(req);
                            byte[] buf = new byte[512000];
                            int read = 0;
                            // Each chunk is written at the range's start offset, which equals the
                            // position already reached.
                            bufferedstream.Seek(start, SeekOrigin.Begin);
                            st = osso.Content;
                            while ((read = st.Read(buf, 0, buf.Length)) > 0)
                            {
                                if (taskItem.Status != (int)TaskType.DowndLoading)
                                    return;
                                bufferedstream.Write(buf, 0, read);
                                // The position advances per chunk read, up to 512000 bytes each.
                                // The task JSON is saved, with a 100 ms sleep, after every chunk.
                                taskItem.DownloadEndPos += read;
                                currentSize = currentSize + read;
                                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                                TimeSpan ts = System.DateTime.Now - taskItem.StartTime;
                                // Speed is bytes this run, divided by seconds, divided by 1024,
                                // rounded to whole numbers.
                                double speech = Math.Round(currentSize / ts.TotalSeconds / 1024, 0);
                                if (taskItem.Status == (int)TaskType.DowndLoading)
                                {
                                    taskItem.SpeechStr = "下载中" + speech.ToString() + "Kb/s";
                                }
                                // For example, 25% of the object written gives 0.25 × 100 = 25.
                                // Values above 100 are capped.
                                double res = Math.Round((double)taskItem.DownloadEndPos / taskItem.FileSizeLong, 2) * 100;
                                if (res > 100)
                                {
                                    res = 100;
                                }
                                taskItem.ProgressValue = (int)res;
                                taskItem.PencentStr = res.ToString() + "%";
                            }
                        }
                        finally
                        {
                            if (st != null)
                                st.Dispose();
                        }
                    }
                    // BufferedStream is flushed only after the last part, so writes still buffered
                    // when the method returns early on a status change are not flushed here.
                    bufferedstream.Flush();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("任务" + taskItem.TaskID + "分片下载过程报错:" + ex.Message);

                // Status is set directly, without SetTaskStatus, so the grid row and callbacks are
                // not updated.
                taskItem.Status = (int)SolreVia.Enum.TaskType.DownloadPartError;
                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                taskItem.IsProgress = false;
            }
        }

        /// <summary>
        /// Downloads a task part by part into &lt;path&gt;.tmp, with a checkpoint and a CRC64
        /// check, then renames the file to the final path. This is the download path
        /// TaskBeginThread uses. Errors and CRC mismatches end in DownloadPartError. A pause
        /// returns silently, leaving the .tmp file and checkpoint for a resume.
        /// </summary>
        private void ResumableDownloadFile(TaskItem taskItem)
        {
            // The row lookup happens once, and a null row only skips the row updates.
            CloudDiskFileModel cloudDiskItem = Constant.CurrentCloudDiskFileList.Find(i => i.id == taskItem.TaskID);
            if (Constant.Login_UserList.Count > 0)
            {
                // DownloadFilePath was fixed when the task was queued. Rebuilding the folder here
                // only makes sure it exists; it does not change where the file goes.
                Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", "D:", "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");

                Constant.TaskItemDir = String.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UploadWorkDir", Constant.Login_UserList[0].UserId, "TaskItem");

                if (!Directory.Exists(Constant.TORDENEXDiskFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                    }
                    catch
                    {
                        Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");
                        Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                    }

                }
                if (!Directory.Exists(Constant.TaskItemDir))
                {
                    Directory.CreateDirectory(Constant.TaskItemDir);
                }

            }
            else
            {
                LogHelper.Info("任务" + taskItem.TaskID + "无法下载，用户已经退出");
                taskItem.IsProgress = false;
                taskItem.IsBtnVisible2 = false;
                SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);
                return;
            }

            // Data is written to a .tmp file beside the target, and the target name appears only
            // after the CRC check passes.
            String downloadFilename = taskItem.DownloadFilePath + ".tmp";
            // If progress was recorded but the .tmp file is gone, the counter resets and the
            // checkpoint is deleted. The part list is then rebuilt and every part downloaded
            // again.
            if (taskItem.HasDownloadPartNum > 0)
            {
                if (!File.Exists(downloadFilename))
                {
                    //下载的分片文件被删除，需要重置下载断点
                    LogHelper.Info("任务" + taskItem.TaskID + "下载到一半的文件" + downloadFilename + "已经删除，需要重新下载");
                    taskItem.HasDownloadPartNum = 0;
                    if (File.Exists(taskItem.DownloadCheckFile))
                    {
                        File.Delete(taskItem.DownloadCheckFile);
                    }
                }
            }
            else
            {
                taskItem.HasDownloadPartNum = 0;
            }

            //文件名
            string objectName = GetObjectNameFromOSSUrl(taskItem.DownloadFileOSSUrl);

            // The OSS client is created per call from OSSConfigure, just as in every other
            // transfer method here.
            OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);

            taskItem.StartTime = System.DateTime.Now;
            long currentSize = 0;
            try
            {

                // Fresh metadata supplies the size, ETag, MD5 and CRC64 that decide whether the
                // saved checkpoint is still valid.
                ObjectMetadata meta = client.GetObjectMetadata(OSSConfigure.BucketName, objectName);
                long objectSize = meta.ContentLength;
                // Checkpoints go into the parent of CloudDiskLocalDataDir. A checkpoint is reused
                // only when its ETag, MD5 and CRC64 match the object as it is now.
                ResumableDownloadContext downloadCtx = LoadResumableDownloadContext(OSSConfigure.BucketName, objectName, meta, Path.GetDirectoryName(Constant.CloudDiskLocalDataDir), taskItem.DownLoadPartSize);
                taskItem.PartCount = downloadCtx.PartContextList.Count;
                taskItem.DownloadCheckFile = downloadCtx.CheckpointFile;
                // The starting progress comes from parts finished on earlier runs. For example, 2
                // of 8 gives 25. Unlike the per-part update below, nothing is subtracted here.
                double res = Math.Round((double)taskItem.HasDownloadPartNum / taskItem.PartCount, 2) * 100;
                if (res < 0)
                {
                    res = 0;
                }
                taskItem.ProgressValue = (int)res;
                taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                // The row text follows the row's own status, so a paused row keeps the paused
                // wording.
                if (cloudDiskItem != null)
                {
                    cloudDiskItem.DataGridProgressValue = taskItem.ProgressValue;
                    if (cloudDiskItem.Status == (int)SolreVia.Enum.TaskType.DowndLoading)
                    {
                        cloudDiskItem.PencentStr = "正在下载 " + cloudDiskItem.DataGridProgressValue.ToString() + "%";
                    }
                    if (cloudDiskItem.Status == (int)SolreVia.Enum.TaskType.DowndLoadPouse)
                    {
                        cloudDiskItem.PencentStr = "暂停下载 " + cloudDiskItem.DataGridProgressValue.ToString() + "%";
                    }
                }
                // This request is built only to produce GetObjectRequests that carry the
                // checkpoint's ETag. The part loop below does the actual transfer itself, one part
                // at a time.
                DownloadObjectRequest request = new DownloadObjectRequest(OSSConfigure.BucketName, objectName, taskItem.DownloadFilePath)
                {
                    PartSize = taskItem.DownLoadPartSize,
                    ParallelThreadCount = 1,
                    CheckpointDir = Constant.CloudDiskLocalDataDir
                };

                // With the ETag as an If-Match constraint, a file changed on OSS since the
                // checkpoint makes GetObject fail. The task then ends in DownloadPartError.
                if (!request.MatchingETagConstraints.Contains(downloadCtx.ETag))
                {
                    request.MatchingETagConstraints.Add(downloadCtx.ETag);
                }

                foreach (ResumablePartContext part in downloadCtx.PartContextList)
                {
                    // Status is checked before each part. A paused task returns here and resumes
                    // from the checkpoint later.
                    if (taskItem.Status != (int)TaskType.DowndLoading)
                        return;
                    // A part is downloaded again when it is not completed or has no CRC recorded,
                    // since the final check needs every part's CRC.
                    if (!part.IsCompleted || part.Crc64 == 0)
                    {
                        // OpenOrCreate keeps bytes from earlier parts. Seeking to the part's
                        // offset lets parts fill the .tmp file in any order.
                        using (Stream fileStream = System.IO.File.Open(downloadFilename, FileMode.OpenOrCreate))
                        {
                            fileStream.Seek(part.Position, SeekOrigin.Begin);
                            Stream stream = fileStream;

                            // Crc64Stream computes the CRC64 of the bytes written through it for
                            // this part.
                            stream = new Aliyun.OSS.Common.Internal.Crc64Stream(stream, null, part.Length);

                            GetObjectRequest req = request.ToGetObjectRequest();
                            // The range end is inclusive. For example, position 0 and length
                            // 1,048,576 request bytes 0 to 1,048,575.
                            req.SetRange(part.Position, part.Length + part.Position - 1);
                            OssObject osso = client.GetObject(req);

                            // The data is copied in 32 KB chunks.
                            byte[] buf = new byte[32 * 1024];
                            int read = 0;
                            using (Stream ossContent = osso.Content)
                            {
                                while ((read = ossContent.Read(buf, 0, buf.Length)) > 0)
                                {
                                    // A pause in the middle of a part returns before the part is
                                    // marked complete, so that part is downloaded again next time.
                                    if (taskItem.Status != (int)TaskType.DowndLoading)
                                        return;
                                    stream.Write(buf, 0, read);
                                }
                            }
                            stream.Flush();

                            if (stream is Aliyun.OSS.Common.Internal.Crc64Stream)
                            {
                                Aliyun.OSS.Common.Internal.Crc64Stream crc64 = stream as Aliyun.OSS.Common.Internal.Crc64Stream;
                                if (crc64.CalculatedHash == null)
                                {
                                    crc64.CalculateHash();
                                }
                                part.Crc64 = BitConverter.ToUInt64(crc64.CalculatedHash, 0);
                            }
                        }
                        // A part is marked complete and the checkpoint saved only after its bytes
                        // are flushed and its CRC stored.
                        part.IsCompleted = true;
                        downloadCtx.Dump();

                        // The counter adds one per part finished in this run, on top of the value
                        // saved in the task JSON.
                        taskItem.HasDownloadPartNum = taskItem.HasDownloadPartNum + 1;
                        SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, taskItem.TaskID + ".json"), taskItem);

                        // currentSize counts whole parts finished this run. For example, two 1 MB
                        // parts in 4 s give a speed of 512.
                        currentSize = currentSize + part.Length;
                        TimeSpan ts = System.DateTime.Now - taskItem.StartTime;
                        double speech = Math.Round(currentSize / ts.TotalSeconds / 1024, 1);
                        taskItem.Speech = speech;
                        if (taskItem.Status == (int)TaskType.DowndLoading)
                        {
                            taskItem.SpeechStr = "下载中" + speech.ToString() + "Kb/s";
                        }

                        // Part progress stops at 99. For example, 4 of 4 parts gives 100 − 1 = 99.
                        // No later step in the download path raises the task's ProgressValue to
                        // 100.
                        double progressRes = Math.Round((double)taskItem.HasDownloadPartNum / taskItem.PartCount, 2) * 100 - 1;
                        if (progressRes < 0)
                        {
                            progressRes = 0;
                        }
                        taskItem.ProgressValue = (int)progressRes;
                        taskItem.PencentStr = taskItem.ProgressValue.ToString() + "%";
                        if (cloudDiskItem != null)
                        {
                            cloudDiskItem.DataGridProgressValue = taskItem.ProgressValue;
                            cloudDiskItem.PencentStr = "正在下载 " + cloudDiskItem.DataGridProgressValue.ToString() + "%";
                        }
                    }
                }

                //校验完整性
                if (!string.IsNullOrEmpty(downloadCtx.Crc64))
                {
                    // The part CRCs are combined in list order into a CRC64 for the whole object.
                    // It is compared as a decimal string with the value saved from the OSS
                    // metadata. When OSS gave no CRC64, the check is skipped.
                    ulong crc64 = 0;

                    foreach (var partCtx in downloadCtx.PartContextList)
                    {
                        crc64 = Aliyun.OSS.Util.Crc64.Combine(crc64, partCtx.Crc64, partCtx.Length);
                    }

                    // On a mismatch, the .tmp file and checkpoint are deleted before the exception
                    // is thrown, so a retry downloads everything again.
                    if (crc64.ToString() != downloadCtx.Crc64)
                    {
                        File.Delete(downloadFilename);
                        File.Delete(taskItem.DownloadCheckFile);
                        throw new Exception("下载文件校验失败");
                    }
                }

                // File.Move throws if a file now exists at the target path, and the task then ends
                // in DownloadPartError.
                File.Move(downloadFilename, taskItem.DownloadFilePath);
                // The checkpoint is removed only after the .tmp file has become the final file.
                File.Delete(taskItem.DownloadCheckFile);
            }
            catch (Exception ex)
            {
                LogHelper.Info("任务" + taskItem.TaskID + "文件分片下载过程报错:" + ex.Message);
                SetTaskStatus(taskItem, TaskType.DownloadPartError);
            }
        }
        /// <summary>
        /// Returns a saved download checkpoint only when it loads and matches the object's current
        /// ETag, MD5 and CRC64. Otherwise it builds a new part list on the same context and records
        /// the current values, so a changed object is downloaded from the start.
        /// </summary>
        private ResumableDownloadContext LoadResumableDownloadContext(string bucketName, string key, ObjectMetadata metadata, string checkpointDir, long partSize)
        {
            ResumableDownloadContext ctx = new ResumableDownloadContext(bucketName, key, checkpointDir);
            if (ctx.Load() && ctx.ETag == metadata.ETag && ctx.ContentMd5 == metadata.ContentMd5 && ctx.Crc64 == metadata.Crc64)
            {
                return ctx;
            }
            // NewResumableContext fills this same context object, so ctx keeps its bucket, key and
            // checkpoint path.
            NewResumableContext(metadata.ContentLength, partSize, ctx);
            ctx.ContentMd5 = metadata.ContentMd5;
            ctx.ETag = metadata.ETag;
            ctx.Crc64 = metadata.Crc64;
            return ctx;
        }
        #endregion

        /// <summary>
        /// 序列化任务刘表json文件
        /// </summary>
        /// <param name="jsonFile"></param>
        /// <param name="taskItem"></param>
        private void SerializeTaskItemJsonFile(string jsonFile, TaskItem taskItem)
        {
            // Overwrites the task's JSON file in full on every call, whether from a status change,
            // a finished part or a downloaded chunk. Exceptions reach the caller, and each call
            // ends with a 100 ms sleep.
            StreamWriter sw = new StreamWriter(jsonFile);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;
            JsonWriter writer = new JsonTextWriter(sw);
            serializer.Serialize(writer, taskItem);
            writer.Close();
            sw.Close();
            sw.Dispose();
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// 反序列化任务列表json文件
        /// </summary>
        /// <param name="jsonFilePath"></param>
        private TaskItem DeserializeTaskItemJsonFile(string jsonFilePath)
        {
            // Returns null on a missing or malformed file and logs the error. Both callers skip
            // null results.
            TaskItem item = null;
            try
            {
                using (StreamReader sr = new StreamReader(jsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Converters.Add(new JavaScriptDateTimeConverter());
                    serializer.NullValueHandling = NullValueHandling.Ignore;
                    JsonReader reader = new JsonTextReader(sr);
                    item = serializer.Deserialize<TaskItem>(reader);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("读取任务文件" + jsonFilePath + "出现错误：" + ex.Message);
            }
            return item;
        }
        #endregion

        /// <summary>
        /// Returns folder + name for a name that stays directly inside folder, or null otherwise.
        /// </summary>
        private static string GetDownloadPath(string folder, string fileName)
        {
            try
            {
                // Only the last path segment is used. For example, sub\\a.txt gives a.txt, and a
                // name ending in a separator gives an empty name and a null result.
                string name = Path.GetFileName(fileName);
                if (string.IsNullOrEmpty(name))
                    return null;
                // The folder is normalised to end with exactly one separator. That way D:\\A does
                // not count as a prefix of D:\\AB\\x.
                string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(folder, name));
                // The comparison ignores case, as Windows paths do. A resolved path outside the
                // folder returns null.
                if (!fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase))
                    return null;
                // The combined path is returned in its unresolved form, and any exception returns
                // null.
                return Path.Combine(folder, name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region  oss辅助

        /// <summary>
        /// 根据oss文件构建访问地址
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        private string GetFileUrlFromOss(string objectName)
        {
            string fileUrl = string.Empty;
            fileUrl = string.Format("http://{0}.{1}/{2}", OSSConfigure.BucketName, OSSConfigure.Endpoint, objectName);
            return fileUrl;
        }
        private string GetObjectNameFromOSSUrl(string ossUrl)
        {
            string objectName = string.Empty;
            if (!String.IsNullOrEmpty(ossUrl))
            {
                objectName = ossUrl.Replace(string.Format("http://{0}.{1}/", OSSConfigure.BucketName, OSSConfigure.Endpoint), "");

            }
            return objectName;
        }
        #endregion

        #region  设置任务状态
        /// <summary>
        /// 设置任务状态
        /// </summary>
        /// <param name="item"></param>
        /// <param name="status"></param>
        private void SetTaskStatus(TaskItem item, SolreVia.Enum.TaskType status)
        {
            // Sets the task's display fields for the new status, mirrors the same integer onto the
            // grid row with the same id, saves the task JSON, and raises both update callbacks.
            // For a status with no case, Status itself stays unchanged, but the row update, file
            // write and callbacks still happen.
            switch (status)
            {
                // The waiting states show the waiting text and reset speed to 0. Only
                // IsBtnVisible3 is shown.
                case SolreVia.Enum.TaskType.UploadWaiting:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "等待上传";
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = false;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DowndLoadWaiting:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "等待下载";
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = false;
                    item.IsBtnVisible3 = true;
                    break;
                // The paused states show IsBtnVisible2 and IsBtnVisible3, keep IsProgress true,
                // and reset speed to 0.
                case SolreVia.Enum.TaskType.UploadPouse:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "暂停上传";
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DowndLoadPouse:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "暂停下载";
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                // The running states set the starting speed text but leave Speech as it was. The
                // transfer loops update both after each part or chunk.
                case SolreVia.Enum.TaskType.Uploading:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "上传中0.00kb/s";
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DowndLoading:
                    item.Status = (int)status;
                    item.IsProgress = true;
                    item.SpeechStr = "下载中0.00kb/s";
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                // Only the complete states set IsBtnVisible1 to true. IsProgress turns off.
                case SolreVia.Enum.TaskType.UploadComplete:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = true;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DowndLoadComplete:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = true;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                // Every error state turns IsProgress off, resets speed, and shows IsBtnVisible2
                // and IsBtnVisible3. SpeechStr keeps its last text.
                case SolreVia.Enum.TaskType.UploadFileNoExist:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadFileUpdate:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadTimeError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadInitServerError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadUploadPartError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadCompleteMultipartError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.UploadFileOpenError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DownloadTimeError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                case SolreVia.Enum.TaskType.DownloadPartError:
                    item.Status = (int)status;
                    item.IsProgress = false;
                    item.Speech = 0;
                    item.IsBtnVisible1 = false;
                    item.IsBtnVisible2 = true;
                    item.IsBtnVisible3 = true;
                    break;
                default:
                    break;
            }
            // The row is updated only if it already exists. Callers that create the row later,
            // like AddFileUpload, set its status themselves.
            CloudDiskFileModel cloudFileModel = Constant.CurrentCloudDiskFileList.Find(i => i.id == item.TaskID);
            if (cloudFileModel != null)
            {
                SetCloudFileStatus(cloudFileModel, (int)status);
            }
            // Every status change is saved to disk at once. That is why cleanup must run after the
            // final status is set: a later call would write the deleted JSON file back.
            SerializeTaskItemJsonFile(Path.Combine(Constant.TaskItemDir, item.TaskID + ".json"), item);
            if (M_Action_UpdateTaskStr != null)
            {
                M_Action_UpdateTaskStr(true);
            }
            if (M_Action_UpdateSpeechStr != null)
            {
                M_Action_UpdateSpeechStr(true);
            }
        }

        /// <summary>
        /// 设置文件状态
        /// </summary>
        /// <param name="item"></param>
        /// <param name="status"></param>
        private void SetCloudFileStatus(CloudDiskFileModel item, int status)
        {
            switch (status)
            {
                // Status 200 is the value LoadCloadDiskFile gives every server-listed file. It
                // clears the progress and button flags and leaves HasLocalFile and PencentStr
                // untouched.
                case 200:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = false;
                    break;
                // The transfer states set HasLocalFile to true and write PencentStr from the row's
                // current DataGridProgressValue. For example, a paused row at 40 shows the paused
                // wording with 40%.
                case (int)SolreVia.Enum.TaskType.UploadWaiting:
                    item.Status = status;
                    item.PencentStr = "等待上传";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DowndLoadWaiting:
                    item.Status = status;
                    item.PencentStr = "等待下载";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadPouse:
                    item.Status = status;
                    item.PencentStr = "暂停上传 " + item.DataGridProgressValue.ToString() + "%";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DowndLoadPouse:
                    item.Status = status;
                    item.PencentStr = "暂停下载 " + item.DataGridProgressValue.ToString() + "%";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.Uploading:
                    item.Status = status;
                    item.PencentStr = "正在上传 " + item.DataGridProgressValue.ToString() + "%";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = true;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DowndLoading:
                    item.Status = status;
                    item.PencentStr = "正在下载 " + item.DataGridProgressValue.ToString() + "%";
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = true;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                // The complete and error states leave PencentStr with its last text. The error
                // states show the continue button so the user can restart.
                case (int)SolreVia.Enum.TaskType.UploadComplete:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = false;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DowndLoadComplete:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = false;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadFileNoExist:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = false;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadFileUpdate:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                // Unlike the other error states, UploadTimeError keeps IsProgress true on the row.
                case (int)SolreVia.Enum.TaskType.UploadTimeError:
                    item.Status = status;
                    item.IsProgress = true;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadInitServerError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadUploadPartError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadCompleteMultipartError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.UploadFileOpenError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DownloadTimeError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                case (int)SolreVia.Enum.TaskType.DownloadPartError:
                    item.Status = status;
                    item.IsProgress = false;
                    item.IsPouseBtnVisible = false;
                    item.IsContinueBtnVisible = true;
                    item.IsCancelProgress = true;
                    item.HasLocalFile = true;
                    break;
                // A status with no case leaves the row completely unchanged, including its Status
                // field.
                default:
                    break;
            }
        }
        #endregion

        #region 公共

        /// <summary>
        /// 下载单个文件
        /// </summary>
        /// <param name="ossurl"></param>
        /// <param name="filename"></param>
        public void SingFileDownload(string ossurl, string filename)
        {
            // Downloads one file to the user's download folder on a background thread, with part
            // checkpoints and a CRC64 check. It has no task, no pause check and no task JSON, and
            // it reports only through M_Action_SingleFileOpen. Every failure path sends (false, 0,
            // "").
            new Thread(() =>
            {
                try
                {
                    // If ApplicationHelper.IsBeijingTime returns false, the download fails before
                    // any request is made.
                    if (!ApplicationHelper.IsBeijingTime())
                    {
                        if (M_Action_SingleFileOpen != null)
                        {
                            M_Action_SingleFileOpen(false, 0, "");
                        }
                        return;
                    }

                    //下载文件夹是否存在
                    if (Constant.Login_UserList.Count > 0)
                    {
                        // Same D:-with-Documents-fallback folder logic as the task downloads,
                        // using the raw UserName.
                        Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", "D:", "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");

                        if (!Directory.Exists(Constant.TORDENEXDiskFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                            }
                            catch
                            {
                                Constant.TORDENEXDiskFolder = String.Format("{0}\\{1}\\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "微讲师云盘", Constant.Login_UserList[0].UserName + "的个人云盘");
                                Directory.CreateDirectory(Constant.TORDENEXDiskFolder);
                            }

                        }

                    }
                    else
                    {
                        if (M_Action_SingleFileOpen != null)
                        {
                            M_Action_SingleFileOpen(false, 0, "");
                        }
                        return;
                    }
                    // A name that is empty or resolves outside the folder fails at once through
                    // the callback.
                    string downloadFilePath = GetDownloadPath(Constant.TORDENEXDiskFolder, filename);
                    if (downloadFilePath == null)
                    {
                        if (M_Action_SingleFileOpen != null)
                        {
                            M_Action_SingleFileOpen(false, 0, "");
                        }
                        return;
                    }
                    // If report.pdf exists, the loop tries report(1).pdf, then report(2).pdf, and
                    // so on. Unlike AddFileDownload, it checks only the disk, not queued task
                    // paths.
                    if (File.Exists(downloadFilePath))
                    {
                        string ds = Path.GetDirectoryName(downloadFilePath);
                        string fName = Path.GetFileNameWithoutExtension(downloadFilePath);
                        string fEx = Path.GetExtension(downloadFilePath);
                        int count = 1;
                        string newName = $"{fName}{fEx}";
                        string newFullPath = Path.Combine(ds, newName);
                        // The loop keeps counting until a free name is found, so it ends as soon
                        // as one number is unused.
                        while (File.Exists(newFullPath))
                        {
                            newName = $"{fName}({count}){fEx}";
                            newFullPath = Path.Combine(ds, newName);
                            count++;
                        }
                        downloadFilePath = newFullPath;
                    }
                    // The data goes to <name>.tmp beside the target and is renamed after the CRC
                    // check.
                    String downloadFilename = downloadFilePath + ".tmp";
                    string objectName = GetObjectNameFromOSSUrl(ossurl);
                    OssClient client = new OssClient(OSSConfigure.Endpoint, OSSConfigure.AccessID, OSSConfigure.AccessKey);
                    try
                    {
                        ObjectMetadata meta = client.GetObjectMetadata(OSSConfigure.BucketName, objectName);
                        long objectSize = meta.ContentLength;
                        // This checkpoint lives in the download folder itself, keyed by bucket and
                        // object. It is reused only when the object's ETag, MD5 and CRC64 are
                        // unchanged.
                        ResumableDownloadContext downloadCtx = LoadResumableDownloadContext(OSSConfigure.BucketName, objectName, meta, Constant.TORDENEXDiskFolder, Constant.DowndloadPartSize);
                        int partCount = downloadCtx.PartContextList.Count;
                        // This counter starts at 0 on each call and counts only parts downloaded
                        // now. When a reused checkpoint already holds finished parts, the reported
                        // progress never reaches the full part count.
                        int hasDownloadPartNum = 0;
                        DownloadObjectRequest request = new DownloadObjectRequest(OSSConfigure.BucketName, objectName, downloadFilePath)
                        {
                            PartSize = Constant.DowndloadPartSize,
                            ParallelThreadCount = 1,
                            CheckpointDir = Constant.TORDENEXDiskFolder
                        };
                        // The ETag constraint makes GetObject fail if the object changed since the
                        // checkpoint was saved.
                        if (!request.MatchingETagConstraints.Contains(downloadCtx.ETag))
                        {
                            request.MatchingETagConstraints.Add(downloadCtx.ETag);
                        }
                        foreach (ResumablePartContext part in downloadCtx.PartContextList)
                        {
                            // Parts that are not completed or have no CRC are downloaded again,
                            // written at their offset in the .tmp file.
                            if (!part.IsCompleted || part.Crc64 == 0)
                            {
                                using (Stream fileStream = System.IO.File.Open(downloadFilename, FileMode.OpenOrCreate))
                                {
                                    fileStream.Seek(part.Position, SeekOrigin.Begin);
                                    Stream stream = fileStream;
                                    stream = new Aliyun.OSS.Common.Internal.Crc64Stream(stream, null, part.Length);

                                    GetObjectRequest req = request.ToGetObjectRequest();
                                    // The range end is inclusive. For example, position 0 and
                                    // length 32,768 request bytes 0 to 32,767.
                                    req.SetRange(part.Position, part.Length + part.Position - 1);
                                    OssObject osso = client.GetObject(req);

                                    byte[] buf = new byte[32 * 1024];
                                    int read = 0;
                                    using (Stream ossContent = osso.Content)
                                    {
                                        while ((read = ossContent.Read(buf, 0, buf.Length)) > 0)
                                        {
                                            stream.Write(buf, 0, read);
                                        }
                                    }
                                    stream.Flush();

                                    if (stream is Aliyun.OSS.Common.Internal.Crc64Stream)
                                    {
                                        Aliyun.OSS.Common.Internal.Crc64Stream crc64 = stream as Aliyun.OSS.Common.Internal.Crc64Stream;
                                        if (crc64.CalculatedHash == null)
                                        {
                                            crc64.CalculateHash();
                                        }
                                        part.Crc64 = BitConverter.ToUInt64(crc64.CalculatedHash, 0);
                                    }
                                }
                                part.IsCompleted = true;
                                downloadCtx.Dump();

                                hasDownloadPartNum = hasDownloadPartNum + 1;
                                // Progress is parts done out of the total, minus 1. For example, 3
                                // of 4 gives 0.75 × 100 − 1 = 74. The final 100 is sent only after
                                // the file has been renamed.
                                double progressRes = Math.Round((double)hasDownloadPartNum / partCount, 2) * 100 - 1;
                                if (progressRes < 0)
                                {
                                    progressRes = 0;
                                }
                                if (M_Action_SingleFileOpen != null)
                                {
                                    M_Action_SingleFileOpen(true, progressRes, "");
                                }


                            }
                        }

                        //校验完整性
                        if (!string.IsNullOrEmpty(downloadCtx.Crc64))
                        {
                            // Combines the part CRCs in order and compares the result as a decimal
                            // string with the object's CRC64. On a mismatch, the .tmp file and
                            // checkpoint are deleted and the exception ends in the failure
                            // callback.
                            ulong crc64 = 0;

                            foreach (var partCtx in downloadCtx.PartContextList)
                            {
                                crc64 = Aliyun.OSS.Util.Crc64.Combine(crc64, partCtx.Crc64, partCtx.Length);
                            }

                            if (crc64.ToString() != downloadCtx.Crc64)
                            {
                                File.Delete(downloadFilename);
                                File.Delete(downloadCtx.CheckpointFile);
                                throw new Exception("下载文件校验失败");
                            }
                        }

                        // File.Move throws if the target appeared meanwhile, which also ends in
                        // the failure callback.
                        File.Move(downloadFilename, downloadFilePath);
                        //实现下载文件滚动条
                        Thread.Sleep(400);
                        // The 100 callback carries the final path only after the 400 ms sleep
                        // above.
                        if (M_Action_SingleFileOpen != null)
                        {
                            M_Action_SingleFileOpen(true, 100, downloadFilePath);
                        }

                        // The checkpoint is deleted after the success callback. If that delete
                        // throws, the catch also sends the failure callback.
                        File.Delete(downloadCtx.CheckpointFile);
                    }
                    catch
                    {
                        // Any failure inside the transfer, including a CRC mismatch, sends (false,
                        // 0, "").
                        if (M_Action_SingleFileOpen != null)
                        {
                            M_Action_SingleFileOpen(false, 0, "");
                        }
                        return;
                    }
                }
                catch
                {
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Renames a file on a background thread by posting the whole CloudDiskFile to the same
        /// save endpoint used after uploads. Any exception leaves the local list unchanged and is
        /// swallowed.
        /// </summary>
        public void SingFileReName(CloudDiskFile model)
        {
            new Thread(() =>
              {
                  try
                  {
                      // The model is posted exactly as given, so its other fields overwrite the
                      // server record too.
                      string postJson = SerializeHelper.JsonSerialize<CloudDiskFile>(model);
                      HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(Constant.RedirectUrl + "/third/cloudDisk/save");
                      httpWebRequest.Method = "POST";
                      httpWebRequest.Timeout = 30000;
                      httpWebRequest.ContentType = "application/json;charset=UTF-8";
                      byte[] buffer = Encoding.UTF8.GetBytes(postJson);
                      httpWebRequest.ContentLength = buffer.Length;
                      using (Stream stream = httpWebRequest.GetRequestStream())
                      {
                          stream.Write(buffer, 0, buffer.Length);
                      }
                      // GetResponse throws for an error status, so the local rename below happens
                      // only after the server accepted the request.
                      using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                      {
                      }
                      // Only a row already in CurrentCloudDiskFileList is renamed locally. After
                      // that, the UI reloads and db.json is rewritten with the new name.
                      if (Constant.CurrentCloudDiskFileList.Find(i => i.id == model.id) != null)
                      {
                          Constant.CurrentCloudDiskFileList.Find(i => i.id == model.id).FileName = model.fileName;
                          M_Action_ReloadData(true);
                          string jsonFile = Path.Combine(Constant.CloudDiskLocalDataDir, "db.json");
                          // CloudDiskLocalDataDir must already have been set by LoadCloadDiskFile
                          // or DeleteCloadDiskFile for this db.json path to point at the user's
                          // folder.
                          SerializeCloudDiskFileModelListJsonFile(jsonFile, Constant.CurrentCloudDiskFileList);
                      }

                  }
                  catch
                  {

                  }

              })
            { IsBackground = true }.Start();
        }
        #endregion
    }
}
