/*
 * Runs the WPF window that lists the user's cloud-disk files and the upload/download task queue,
 * acting as a UI layer over the shared Constant.myDiskServer and the cached lists
 * Constant.CurrentCloudDiskFileList and Constant.CurrentTaskList. The constructor registers
 * callbacks on the server; each one marshals onto the UI thread through the Dispatcher and then
 * rebuilds or patches the bound collections, the speed text, the task counts and the space bar.
 * LoadCloudDiskFiles is the central rebuild: it filters the cached file list by ShowFileType,
 * sorts it by fileSortType and sortStatus, rebinds the grid and resets the checkbox selection held
 * in selectId. Button, menu, drag-and-drop and double-click handlers mostly check against the
 * cached lists and then hand the work to the server.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SolreVia.Common;
using SolreVia.Enum;
using SolreVia.Model;
using Microsoft.Win32;
using System.ComponentModel.Composition;

namespace SolreVia
{
    /// <summary>
    /// MyCloudDisk.xaml 的交互逻辑
    /// </summary>
    public partial class MyCloudDisk : SolreVia.CustomControls.NormalWindow
    {
        #region 成员属性
        /// <summary>
        /// Enables the header select-all checkbox; LoadCloudDiskFiles sets it false when the
        /// filtered list is empty and true otherwise.
        /// </summary>
        public static readonly DependencyProperty IsCheckAllEnableProperty = DependencyProperty.Register("IsCheckAllEnable", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));
        /// <summary>
        /// 全选按钮状态
        /// </summary>
        public bool IsCheckAllEnable
        {
            get { return (bool)GetValue(IsCheckAllEnableProperty); }
            set { SetValue(IsCheckAllEnableProperty, value); }
        }
        /// <summary>
        /// Checked state of the select-all box, recomputed by UpdateAllCheckBoxStatus: true only
        /// when the view has at least one row and every row is checked.
        /// </summary>
        public static readonly DependencyProperty IsCheckAllProperty = DependencyProperty.Register("IsCheckAll", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));
        /// <summary>
        /// 全选按钮状态
        /// </summary>
        public bool IsCheckAll
        {
            get { return (bool)GetValue(IsCheckAllProperty); }
            set { SetValue(IsCheckAllProperty, value); }
        }
        /// <summary>
        /// The three sort flags mark which column header shows as the active sort; the constructor
        /// and Sort_Click each leave exactly one of them true. They only drive the display, because
        /// the key actually used for sorting is held in fileSortType.
        /// </summary>
        public static readonly DependencyProperty IsFileNameSortProperty = DependencyProperty.Register("IsFileNameSort", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));
        /// <summary>
        /// IsFileNameSort
        /// </summary>
        public bool IsFileNameSort
        {
            get { return (bool)GetValue(IsFileNameSortProperty); }
            set { SetValue(IsFileNameSortProperty, value); }
        }
        public static readonly DependencyProperty IsUploadTimeSortProperty = DependencyProperty.Register("IsUploadTimeSort", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));
        /// <summary>
        /// IsUploadTimeSort
        /// </summary>
        public bool IsUploadTimeSort
        {
            get { return (bool)GetValue(IsUploadTimeSortProperty); }
            set { SetValue(IsUploadTimeSortProperty, value); }
        }
        public static readonly DependencyProperty IsFileSizeSortProperty = DependencyProperty.Register("IsFileSizeSort", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));
        /// <summary>
        /// IsFileSizeSort
        /// </summary>
        public bool IsFileSizeSort
        {
            get { return (bool)GetValue(IsFileSizeSortProperty); }
            set { SetValue(IsFileSizeSortProperty, value); }
        }
        /// <summary>
        /// Sort direction shared by header clicks and list reloads: 0 means ascending and any other
        /// value descending. It is registered under the name "sortStatus", so bindings must use
        /// that spelling. It starts at 1, so the first load sorts by UploadTimeOrder in descending
        /// order.
        /// </summary>
        public static readonly DependencyProperty SortStatusProperty = DependencyProperty.Register("sortStatus", typeof(int), typeof(MyCloudDisk), new PropertyMetadata(0));
        /// <summary>
        /// sortStatus
        /// </summary>
        public int sortStatus
        {
            get { return (int)GetValue(SortStatusProperty); }
            set { SetValue(SortStatusProperty, value); }
        }
        /// <summary>
        /// Rows shown in the grid. LoadCloudDiskFiles assigns a new instance on each rebuild
        /// instead of refilling the old one, which is why the grid is re-pointed by setting
        /// NetCameraList.ItemsSource after every rebuild.
        /// </summary>
        public static readonly DependencyProperty CloudDiskFilesProperty = DependencyProperty.Register("CloudDiskFiles", typeof(SortableObservableCollection<CloudDiskFileModel>), typeof(MyCloudDisk), new PropertyMetadata(null));
        /// <summary>
        /// CloudDiskFiles
        /// </summary>
        public SortableObservableCollection<CloudDiskFileModel> CloudDiskFiles
        {
            get { return (SortableObservableCollection<CloudDiskFileModel>)GetValue(CloudDiskFilesProperty); }
            set { SetValue(CloudDiskFilesProperty, value); }
        }

        /// <summary>
        /// Task queue shown in the task dialog, seeded from Constant.CurrentTaskList and then kept
        /// in step with it by LoadTasks and by the server's add-task callback.
        /// </summary>
        public static readonly DependencyProperty TaskItemsProperty = DependencyProperty.Register("TaskItems", typeof(SortableObservableCollection<TaskItem>), typeof(MyCloudDisk), new PropertyMetadata(null));
        /// <summary>
        /// TaskItems
        /// </summary>
        public SortableObservableCollection<TaskItem> TaskItems
        {
            get { return (SortableObservableCollection<TaskItem>)GetValue(TaskItemsProperty); }
            set { SetValue(TaskItemsProperty, value); }
        }

        /// <summary>
        /// Footer text with the file count of the current view, written by SetTotalFileCountStr.
        /// </summary>
        public static readonly DependencyProperty TotleFileCountStrProperty = DependencyProperty.Register("TotleFileCountStr", typeof(string), typeof(MyCloudDisk), new PropertyMetadata(null));
        /// <summary>
        /// TotleFileCountStr
        /// </summary>
        public string TotleFileCountStr
        {
            get { return (string)GetValue(TotleFileCountStrProperty); }
            set { SetValue(TotleFileCountStrProperty, value); }
        }

        /// <summary>
        /// Upload and download task counts, written by UpdateTaskStr.
        /// </summary>
        public static readonly DependencyProperty TotleTaskCountStrProperty = DependencyProperty.Register("TotleTaskCountStr", typeof(string), typeof(MyCloudDisk), new PropertyMetadata(null));
        /// <summary>
        /// TotleTaskCountStr
        /// </summary>
        public string TotleTaskCountStr
        {
            get { return (string)GetValue(TotleTaskCountStrProperty); }
            set { SetValue(TotleTaskCountStrProperty, value); }
        }

        /// <summary>
        /// Combined upload and download speed text; UpdateSpeechStatusStr computes it from the
        /// running tasks, and several task handlers reset it to the zero text directly.
        /// </summary>
        public static readonly DependencyProperty SpeechStrProperty = DependencyProperty.Register("SpeechStr", typeof(string), typeof(MyCloudDisk), new PropertyMetadata(null));
        /// <summary>
        /// SpeechStr
        /// </summary>
        public string SpeechStr
        {
            get { return (string)GetValue(SpeechStrProperty); }
            set { SetValue(SpeechStrProperty, value); }
        }

        /// <summary>
        /// Shows the task label; UpdateTaskStr sets it false exactly when TaskItems is empty.
        /// </summary>
        public static readonly DependencyProperty IsTaskLableVisibleProperty = DependencyProperty.Register("IsTaskLableVisible", typeof(bool), typeof(MyCloudDisk), new PropertyMetadata(false));

        public bool IsTaskLableVisible
        {
            get { return (bool)GetValue(IsTaskLableVisibleProperty); }
            set { SetValue(IsTaskLableVisibleProperty, value); }
        }


        #endregion

        #region 全局变量
        /// <summary>
        /// The select-all checkbox that last raised a click, captured in CheckBoxAll_Click.
        /// </summary>
        private CheckBox allCheckbox;
        /// <summary>
        /// Current file-type filter read by LoadCloudDiskFiles: 100 shows every cached file, and 3,
        /// 4, 5 and 9 each have their own branch. Any other value, such as the 1 that btn2 sets,
        /// falls to the default branch.
        /// </summary>
        int ShowFileType = 100;
        /// <summary>
        /// Key used when LoadCloudDiskFiles re-sorts a freshly filtered list; header clicks update
        /// it so the chosen order survives later reloads.
        /// </summary>
        FileSortType fileSortType = FileSortType.UpdateTime;
        /// <summary>
        /// Ids of the checked rows, taken from each row checkbox's Tag. Batch download and batch
        /// delete read it, and a completed LoadCloudDiskFiles clears it.
        /// </summary>
        List<string> selectId = new List<string>();
        List<CheckBox> headerChecks = new List<CheckBox>();
        /// <summary>
        /// Id of the row last acted on through the grid (menu, double-click or rename). The
        /// single-file-open callback uses it to record where that file was saved locally.
        /// </summary>
        string currentOpenFileId = "";
        #endregion
        #region 构造方法
        /// <summary>
        /// Sets up the window in this order: clamp its size, seed the bound properties, then
        /// register the server callbacks. The properties come first because a callback may fire as
        /// soon as it is registered, and the callbacks write into TaskItems and CloudDiskFiles.
        /// </summary>
        public MyCloudDisk()
        {
            InitializeComponent();
            // If the designed size exceeds the screen, the window shrinks with a 20-pixel margin.
            // Height is taken from the work area, which excludes the taskbar, while width is taken
            // from the full primary screen.
            if (this.Width > SystemParameters.PrimaryScreenWidth) { this.Width = SystemParameters.PrimaryScreenWidth - 20; }
            if (this.Height > SystemParameters.PrimaryScreenHeight) { this.Height = SystemParameters.WorkArea.Height - 20; }
            // Reloads the task list each time the task dialog becomes visible.
            DialogRenWu.IsVisibleChanged += new DependencyPropertyChangedEventHandler(DialogRenWu_IsVisibleChanged);
            // Binds the XAML to this window's own dependency properties.
            this.DataContext = this;

            // Copies the cached task list in, so tasks that were already running when the window
            // opened appear at once.
            TaskItems = new SortableObservableCollection<TaskItem>(Constant.CurrentTaskList);
            CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>();
            IsFileNameSort = false;
            IsFileSizeSort = false;
            IsUploadTimeSort = true;
            IsTaskLableVisible = false;

            // Batch buttons stay disabled until a row is checked. The button's own IsEnable and
            // WPF's IsEnabled are set together here and everywhere else in this window.
            this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = false;
            PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = false;
            sortStatus = 1;
            TotleFileCountStr = "共0个文件";
            TotleTaskCountStr = "";
            SpeechStr = "上传速度：0.00Kb/s,下载速度: 0.00Kb/s";

            // Each of these assigns one callback on the shared server and does nothing when there
            // is no server. Because they assign rather than add, a window constructed later
            // replaces the callbacks of an earlier one.
            ReloadData();
            UpdateSpeechStr();
            UpdateTaskStatusStr();
            UpdateTaskItems();
            SingleDownloadOpenFile();
            UpdateDataGridItems();
        }

        /// <summary>
        /// On load, the handler asks the server to fetch the file list and then immediately
        /// rebuilds the grid from whatever is already cached. The grid is rebuilt again each time
        /// the server calls the callback registered by ReloadData.
        /// </summary>
        private void NormalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                // Without a server, only the cached list is shown.
                if (Constant.myDiskServer != null)
                {
                    Constant.myDiskServer.LoadCloadDiskFile();
                }
                LoadCloudDiskFiles();
            }
        }

        /// <summary>
        /// Registers the server's reload callback. The server may call it from any thread, so the
        /// body runs LoadCloudDiskFiles through Dispatcher.Invoke, which blocks the caller until
        /// the UI thread has finished the rebuild. The bool argument is not read.
        /// </summary>
        private void ReloadData()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_ReloadData = new Action<bool>(
                    (isok) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadCloudDiskFiles();
                        }));
                    });
            }
        }

        /// <summary>
        /// Registers the speed callback, which recomputes SpeechStr on the UI thread; its bool
        /// argument is not read.
        /// </summary>
        private void UpdateSpeechStr()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_UpdateSpeechStr = new Action<bool>(
                    (isok) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateSpeechStatusStr();
                        }));
                    });
            }
        }
        /// <summary>
        /// Registers the task-status callback. On the UI thread it first reloads TaskItems from the
        /// cache and then updates the task counts, the space bar and the file count. The reload has
        /// to run first so that UpdateTaskStr counts the refreshed list.
        /// </summary>
        private void UpdateTaskStatusStr()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_UpdateTaskStr = new Action<bool>(
                    (isok) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadTasks();
                            UpdateTaskStr();
                            UpdateSpaceStatus();
                            SetTotalFileCountStr();
                        }));
                    });
            }
        }

        /// <summary>
        /// Registers the new-task callback. It appends the task to TaskItems without a full reload
        /// and then refreshes the count text.
        /// </summary>
        private void UpdateTaskItems()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_AddTaskItems = new Action<TaskItem>(
                    (newTaskItem) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            TaskItems.Add(newTaskItem);
                            UpdateTaskStr();
                        }));
                    });
            }
        }
        /// <summary>
        /// Registers the callback that appends one file row to CloudDiskFiles on the UI thread. The
        /// row is added to the current view whatever the ShowFileType filter is; the next
        /// LoadCloudDiskFiles applies the filter again.
        /// </summary>
        private void UpdateDataGridItems()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_AddDataGridItems = new Action<CloudDiskFileModel>(
                    (newItem) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CloudDiskFiles.Add(newItem);
                        }));
                    });
            }
        }

        /// <summary>
        /// Registers the progress callback for opening a single file, which is started from the
        /// menu or by a double-click. Three cases: isok with a path means the download has finished
        /// and the file is opened; isok with an empty path is a progress report for the bar; isok
        /// false is a failure, which closes the overlay, shows an error and resets the bar.
        /// </summary>
        private void SingleDownloadOpenFile()
        {
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.M_Action_SingleFileOpen = new Action<bool, double, string>(
                    (isok, progressvalue, filePath) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                if (isok)
                                {
                                    if (!string.IsNullOrEmpty(filePath))
                                    {
                                        // Finished: the overlay and progress dialog are hidden
                                        // before the file is launched.
                                        mengban.Visibility = System.Windows.Visibility.Hidden;
                                        DialogSingleFileDownload.Visibility = System.Windows.Visibility.Hidden;
                                        // Stores the downloaded path on the row whose id is
                                        // currentOpenFileId. A later open then finds the local
                                        // copy and skips the download.
                                        if ((CloudDiskFiles.First(i => i.id == currentOpenFileId)) != null)
                                        {
                                            (CloudDiskFiles.First(i => i.id == currentOpenFileId)).FileDownLoadPath = filePath;
                                        }
                                        // This runs on the UI thread inside Dispatcher.Invoke, so
                                        // the 400 ms pause holds both the window and the server's
                                        // calling thread before the file opens with its associated
                                        // program.
                                        System.Threading.Thread.Sleep(400);
                                        Process.Start(filePath);
                                    }
                                    else
                                    {
                                        // Progress report: the value goes to the bar unchanged.
                                        progressSingleFileDownload.Value = progressvalue;
                                    }
                                }
                                else
                                {
                                    // Failure path: the overlay is removed before the message box
                                    // appears, and the bar is reset so the next open starts from
                                    // zero.
                                    mengban.Visibility = System.Windows.Visibility.Hidden;
                                    DialogSingleFileDownload.Visibility = System.Windows.Visibility.Hidden;
                                    SolreVia.Common.DialogHelper.ShowDialog("无法下载文件，文件打开失败", "提示", true, false, "确定", "取消", this);
                                    progressSingleFileDownload.Value = 0;
                                }
                            }
                            catch
                            {
                                // Any exception still removes the overlay and the dialog, so the
                                // window is not left blocked behind them.
                                mengban.Visibility = System.Windows.Visibility.Hidden;
                                DialogSingleFileDownload.Visibility = System.Windows.Visibility.Hidden;
                            }
                        }));
                    });
            }
        }
        /// <summary>
        /// Rebuilds the file list whenever the handled element's visibility changes. It tests the
        /// window's own Visibility, not the sender's.
        /// </summary>
        private void UcAbout_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                LoadCloudDiskFiles();
            }
        }
        private void DialogRenWu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible triggers the reload; hiding the dialog leaves TaskItems as it
            // is.
            if (DialogRenWu.Visibility == System.Windows.Visibility.Visible)
            {
                LoadTasks();
            }
        }
        #endregion

        #region 加载数据
        /// <summary>
        /// 加载任务
        /// </summary>
        public void LoadTasks()
        {
            try
            {
                // Refills TaskItems in place from Constant.CurrentTaskList. The collection
                // instance stays the same, so bindings to TaskItems keep working.
                TaskItems.Clear();
                if (TaskItems.Count == 0)
                {
                    if (Constant.CurrentTaskList.Count > 0)
                    {
                        foreach (TaskItem taskItem in Constant.CurrentTaskList)
                        {
                            TaskItems.Add(taskItem);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 加载云盘文件
        /// </summary>
        public void LoadCloudDiskFiles()
        {
            try
            {
                // Each branch does the same steps. It detaches the grid, builds a new collection
                // from the cached list filtered by file type, and sorts it by fileSortType (0 in
                // sortStatus means ascending, anything else descending). It then sets thumbnail
                // visibility on each row and reattaches the grid to the new instance. Example:
                // FileSize with sortStatus 1 sorts by FileLeng, largest first.
                switch (ShowFileType)
                {
                    // 100 is the unfiltered view: every cached file, with no thumbnails.
                    case 100:
                        NetCameraList.ItemsSource = null;
                        CloudDiskFiles.Clear();
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>(Constant.CurrentCloudDiskFileList);
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = false;
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                    // Type 4 rows show thumbnails. Each row loads its local thumbnail file when
                    // there is one, and otherwise gets a placeholder image from the application
                    // resources.
                    case 4:
                        NetCameraList.ItemsSource = null;
                        CloudDiskFiles.Clear();
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>(Constant.CurrentCloudDiskFileList.FindAll(i => i.FileType == 4));
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = true;
                            if (!string.IsNullOrEmpty(item.ThumbnailImagePath) && File.Exists(item.ThumbnailImagePath))
                            {
                                BitmapImage bitImg = new BitmapImage();
                                // The whole file is read into a byte array and the reader is
                                // closed before decoding. The BitmapImage therefore decodes from a
                                // MemoryStream and does not keep the thumbnail file open. The
                                // (int) cast limits this to files shorter than int.MaxValue bytes.
                                BinaryReader binReader = new BinaryReader(File.Open(item.ThumbnailImagePath, FileMode.Open));
                                FileInfo fileInfo = new FileInfo(item.ThumbnailImagePath);
                                Byte[] bytes = binReader.ReadBytes((int)fileInfo.Length);
                                binReader.Close();
                                bitImg.BeginInit();
                                bitImg.StreamSource = new MemoryStream(bytes);
                                bitImg.EndInit();
                                item.ThumbnailImage = bitImg;
                            }
                            else
                            {
                                BitmapImage bitImg = new BitmapImage();
                                bitImg.BeginInit();
                                // Relative pack URI to the packaged placeholder image in the
                                // MelteLio assembly, used when a row has no readable thumbnail
                                // path.
                                bitImg.UriSource = new Uri(@"/MelteLio;component/Images/diskfile.png", UriKind.Relative);
                                bitImg.EndInit();
                                item.ThumbnailImage = bitImg;
                            }
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                    // Type 3 gets the same thumbnail handling as type 4.
                    case 3:
                        NetCameraList.ItemsSource = null;
                        CloudDiskFiles.Clear();
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>(Constant.CurrentCloudDiskFileList.FindAll(i => i.FileType == 3));
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = true;
                            if (!string.IsNullOrEmpty(item.ThumbnailImagePath) && File.Exists(item.ThumbnailImagePath))
                            {
                                BitmapImage bitImg = new BitmapImage();
                                BinaryReader binReader = new BinaryReader(File.Open(item.ThumbnailImagePath, FileMode.Open));
                                FileInfo fileInfo = new FileInfo(item.ThumbnailImagePath);
                                Byte[] bytes = binReader.ReadBytes((int)fileInfo.Length);
                                binReader.Close();
                                bitImg.BeginInit();
                                bitImg.StreamSource = new MemoryStream(bytes);
                                bitImg.EndInit();
                                item.ThumbnailImage = bitImg;
                            }
                            else
                            {
                                BitmapImage bitImg = new BitmapImage();
                                bitImg.BeginInit();
                                bitImg.UriSource = new Uri(@"/MelteLio;component/Images/diskfile.png", UriKind.Relative);
                                bitImg.EndInit();
                                item.ThumbnailImage = bitImg;
                            }
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                    // Type 5 is filtered alone and shown without thumbnails.
                    case 5:
                        NetCameraList.ItemsSource = null;
                        CloudDiskFiles.Clear();
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>(Constant.CurrentCloudDiskFileList.FindAll(i => i.FileType == 5));
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = false;
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                    // This view merges types 9 and 8, without thumbnails.
                    case 9:
                        NetCameraList.ItemsSource = null;
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>((Constant.CurrentCloudDiskFileList.Where(i => i.FileType == 9 ||
                            i.FileType == 8)).ToList());
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = false;
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                    // Types 6 and 7, and any value without its own case (including the 1 set by
                    // btn2), show file types 0, 1, 2, 6 and 7 together.
                    case 6:
                    case 7:
                    default:
                        NetCameraList.ItemsSource = null;
                        this.CloudDiskFiles = new SortableObservableCollection<CloudDiskFileModel>((Constant.CurrentCloudDiskFileList.Where(i =>
                            i.FileType == 2
                            || i.FileType == 6
                            || i.FileType == 0
                            || i.FileType == 1 || i.FileType == 7
                            )).ToList());
                        switch (fileSortType)
                        {
                            case FileSortType.FileName:
                                this.CloudDiskFiles.Sort(x => x.FileName, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.FileSize:
                                this.CloudDiskFiles.Sort(x => x.FileLeng, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                            case FileSortType.UpdateTime:
                                this.CloudDiskFiles.Sort(x => x.UploadTimeOrder, sortStatus == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                break;
                        }
                        foreach (var item in CloudDiskFiles)
                        {
                            item.IsShowThumbnailImage = false;
                        }
                        NetCameraList.ItemsSource = CloudDiskFiles;
                        break;
                }
                // After each rebuild every visible row is unchecked and selectId is emptied. The
                // batch buttons are disabled and the select-all box is recomputed, so a selection
                // never carries across a filter change or a reload.
                foreach (var item in CloudDiskFiles)
                {
                    item.IsItemCheck = false;
                }
                if (CloudDiskFiles.Count == 0)
                {
                    IsCheckAllEnable = false;
                }
                else
                {
                    IsCheckAllEnable = true;
                }
                selectId.Clear();
                this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = false;
                PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = false;
                UpdateAllCheckBoxStatus();
                // Footer, space bar and task text are refreshed from the new state.
                SetTotalFileCountStr();
                UpdateSpaceStatus();
                UpdateTaskStr();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Counts the current filtered view, not the whole cache; 12 rows in view puts 12 into the
        /// footer text.
        /// </summary>
        private void SetTotalFileCountStr()
        {
            TotleFileCountStr = "共" + CloudDiskFiles.Count + "个文件";
        }
        /// <summary>
        /// Free space is the total minus the sum from GetHasUseSpace, while the bar's percentage
        /// comes from Constant.HasUseTotleSpace. The ratio is rounded to two decimals before
        /// scaling: 756 used of 1000 gives 0.756, rounded to 0.76, shown as 76. Negative values are
        /// clamped to 0, and BtnUploadFile treats exactly 100 as full.
        /// </summary>
        private void UpdateSpaceStatus()
        {
            try
            {
                long leaveSpace = Constant.TotleSpace - GetHasUseSpace();
                LableSpace.Text = "可用" + FileHelper.CountSize(leaveSpace) + " / 总共" + FileHelper.CountSize(Constant.TotleSpace);
                double pValue = Math.Round(((double)Constant.HasUseTotleSpace / Constant.TotleSpace), 2);
                pValue = pValue * 100;
                if (pValue < 0)
                {
                    pValue = 0;
                }
                progressSpace.Value = pValue;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 获取已经使用的空间
        /// </summary>
        /// <returns></returns>
        private long GetHasUseSpace()
        {
            // Sums FileLeng over cached files whose FileOssUrl is not empty; entries without an
            // OSS URL add nothing, and an empty cache gives 0.
            long leng = 0;
            try
            {
                foreach (CloudDiskFileModel m in Constant.CurrentCloudDiskFileList)
                {
                    if (!string.IsNullOrEmpty(m.FileOssUrl))
                    {
                        leng += m.FileLeng;
                    }
                }
            }
            catch
            {
            }
            return leng;
        }
        /// <summary>
        /// 更新全选框是否选中方法状态
        /// </summary>
        private void UpdateAllCheckBoxStatus()
        {
            try
            {
                // Walks the rows until the first unchecked one. selectCount only matters when
                // there are no rows: the loop never runs, isCheck stays true, and the count of 0
                // keeps IsCheckAll false. Three rows all checked gives true; any unchecked row
                // gives false.
                int selectCount = 0;
                bool isCheck = true;
                foreach (CloudDiskFileModel m in CloudDiskFiles)
                {
                    if (!m.IsItemCheck)
                    {
                        isCheck = false;
                        break;
                    }
                    selectCount++;
                }
                IsCheckAll = (selectCount > 0) && isCheck;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Positions the element named grd on its parent Canvas.
        /// </summary>
        public void SetGridPosition(double left, double top)
        {
            Canvas.SetLeft(grd, left);
            Canvas.SetTop(grd, top);
        }
        private void BtnDialogClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the task dialog and its overlay.
            this.mengban.Visibility = System.Windows.Visibility.Hidden;
            this.DialogRenWu.Visibility = this.mengban.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 切换显示内容
        /// </summary>
        private void btnFileType_Click(object sender, RoutedEventArgs e)
        {
            // Buttons btn1 to btn6 act as exclusive tabs. The clicked button is selected, the
            // others are cleared, ShowFileType is set and the list is rebuilt, which also drops
            // any checked rows. A sender that is not a PanelButton makes the cast yield null, and
            // the exception is swallowed.
            try
            {
                var BtnName = (sender as SolreVia.CustomControls.PanelButton).Name;
                switch (BtnName)
                {
                    case "btn1":
                        this.btn1.IsSelect = true;
                        btn2.IsSelect = btn3.IsSelect = btn4.IsSelect = btn5.IsSelect = btn6.IsSelect = false;
                        ShowFileType = 100;
                        LoadCloudDiskFiles();
                        break;
                    case "btn2":
                        this.btn2.IsSelect = true;
                        btn1.IsSelect = btn3.IsSelect = btn4.IsSelect = btn5.IsSelect = btn6.IsSelect = false;
                        // 1 has no case of its own in LoadCloudDiskFiles, so this tab shows the
                        // default mixed-type view.
                        ShowFileType = 1;
                        LoadCloudDiskFiles();
                        break;
                    case "btn3":
                        this.btn3.IsSelect = true;
                        btn1.IsSelect = btn2.IsSelect = btn4.IsSelect = btn5.IsSelect = btn6.IsSelect = false;
                        ShowFileType = 4;
                        LoadCloudDiskFiles();
                        break;
                    case "btn4":
                        this.btn4.IsSelect = true;
                        btn1.IsSelect = btn2.IsSelect = btn3.IsSelect = btn5.IsSelect = btn6.IsSelect = false;
                        ShowFileType = 5;
                        LoadCloudDiskFiles();
                        break;
                    case "btn5":
                        this.btn5.IsSelect = true;
                        btn1.IsSelect = btn2.IsSelect = btn3.IsSelect = btn4.IsSelect = btn6.IsSelect = false;
                        ShowFileType = 3;
                        LoadCloudDiskFiles();
                        break;
                    case "btn6":
                        this.btn6.IsSelect = true;
                        btn1.IsSelect = btn2.IsSelect = btn3.IsSelect = btn4.IsSelect = btn5.IsSelect = false;
                        ShowFileType = 9;
                        LoadCloudDiskFiles();
                        break;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 切换任务列表对话框
        /// </summary>
        private void BtnRenWuList_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the task dialog, and the overlay is given the same new state.
            this.DialogRenWu.Visibility = this.mengban.Visibility = DialogRenWu.Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// 数据列表头排序
        /// </summary>
        private void Sort_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border hbr = sender as Border;
                if (hbr != null)
                {
                    // The header Border's name picks the key. Each click flips sortStatus and
                    // sorts in the new direction, even when the column changes: a list sorted
                    // descending by name (1) becomes ascending by size (0) after a click on the
                    // size header. fileSortType is updated so later reloads keep this order.
                    switch (hbr.Name)
                    {
                        case "FileName":
                            IsFileNameSort = true;
                            fileSortType = FileSortType.FileName;
                            IsFileSizeSort = false;
                            IsUploadTimeSort = false;
                            // The grid is detached while the collection is re-sorted and
                            // reattached afterwards, so it renders the final order.
                            NetCameraList.ItemsSource = null;
                            if (sortStatus == 0)
                            {
                                sortStatus = 1;
                                CloudDiskFiles.Sort(x => x.FileName, ListSortDirection.Descending);
                            }
                            else if (sortStatus == 1)
                            {
                                sortStatus = 0;
                                CloudDiskFiles.Sort(x => x.FileName, ListSortDirection.Ascending);
                            }
                            NetCameraList.ItemsSource = CloudDiskFiles;
                            break;
                        case "UploadTime":
                            IsFileNameSort = false;
                            IsFileSizeSort = false;
                            IsUploadTimeSort = true;
                            fileSortType = FileSortType.UpdateTime;
                            NetCameraList.ItemsSource = null;
                            if (sortStatus == 0)
                            {
                                sortStatus = 1;
                                CloudDiskFiles.Sort(x => x.UploadTimeOrder, ListSortDirection.Descending); ;
                            }
                            else if (sortStatus == 1)
                            {
                                sortStatus = 0;
                                CloudDiskFiles.Sort(x => x.UploadTimeOrder, ListSortDirection.Ascending);
                            }
                            NetCameraList.ItemsSource = CloudDiskFiles;
                            break;
                        case "FileSize":
                            IsFileNameSort = false;
                            IsFileSizeSort = true;
                            fileSortType = FileSortType.FileSize;
                            IsUploadTimeSort = false;
                            NetCameraList.ItemsSource = null;
                            if (sortStatus == 0)
                            {
                                sortStatus = 1;
                                CloudDiskFiles.Sort(x => x.FileLeng, ListSortDirection.Descending); ;
                            }
                            else if (sortStatus == 1)
                            {
                                sortStatus = 0;
                                CloudDiskFiles.Sort(x => x.FileLeng, ListSortDirection.Ascending);
                            }
                            NetCameraList.ItemsSource = CloudDiskFiles;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Sort failures are logged, not shown to the user.
                LogHelper.Info("个人云盘排序出现异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 全选checkbox发生变化
        /// </summary>
        private void CheckBoxAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Applies the select-all state to every row and rebuilds selectId from scratch, so
                // afterwards it holds exactly the checked ids. Unchecking clears it and disables
                // the batch buttons. A sender that is not a CheckBox counts as unchecked.
                allCheckbox = sender as CheckBox;
                bool isCheck = false;
                if (allCheckbox != null)
                {
                    if (allCheckbox.IsChecked == true)
                    {
                        isCheck = true;
                    }
                    else
                    {
                        isCheck = false;
                    }
                }
                // The grid is unbound while all the row flags change and rebound once at the end.
                NetCameraList.ItemsSource = null;
                selectId.Clear();
                foreach (CloudDiskFileModel m in CloudDiskFiles)
                {
                    m.IsItemCheck = isCheck;
                    if (isCheck)
                    {
                        selectId.Add(m.id);
                    }
                }
                NetCameraList.ItemsSource = CloudDiskFiles;
                if (!isCheck)
                {
                    selectId.Clear();
                    this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = false;
                    PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = false;
                }
                else
                {
                    this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = true;
                    PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recursively collects every descendant in the visual tree whose runtime type is exactly
        /// typename and which is also a T. Subclasses of typename do not match, and the element
        /// passed in is not tested itself. The search is depth-first, so results come in
        /// visual-tree order.
        /// </summary>
        private List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T && ((T)child).GetType() == typename)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;
        }

        /// <summary>
        /// 单个item发生变化
        /// </summary>
        private void CheckBoxItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row checkbox carries its file id in Tag. Checking adds the id once and
                // enables the batch buttons. Unchecking removes the id and disables the buttons
                // only when nothing is left selected. The select-all box is then recomputed from
                // the rows' IsItemCheck flags, not from selectId.
                var item = sender as CheckBox;
                if (item != null)
                {
                    if (item.IsChecked == true)
                    {
                        if (!selectId.Contains(item.Tag.ToString()))
                        {
                            selectId.Add(item.Tag.ToString());
                        }
                        this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = true;
                        PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = true;
                    }
                    else
                    {
                        selectId.Remove(item.Tag.ToString());
                        if (selectId.Count <= 0)
                        {
                            this.PachDownloadBtn.IsEnable = this.PachDownloadBtn.IsEnabled = false;
                            PachDeleteBtn.IsEnable = PachDeleteBtn.IsEnabled = false;
                        }
                    }
                    UpdateAllCheckBoxStatus();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 上传文件到云盘
        /// </summary>
        private void BtnUploadFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A space bar at exactly 100 blocks uploading; the value is set by
                // UpdateSpaceStatus.
                if (progressSpace.Value == 100)
                {
                    DialogHelper.ShowDialog("您云盘空间已经使用完毕，云盘扩容请用积分换取", "提示", true, false, "确定", "取消", this);
                    return;
                }
                // Multi-select file picker that starts in the user's documents folder with an
                // all-files filter.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "选择文件并上传到云盘";
                dialog.Filter = "所有文件(*.*)|*.*";
                dialog.FileName = "选择一个或多个需要上传的文件";
                dialog.FilterIndex = 1;
                dialog.ValidateNames = false;
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = true;
                dialog.Multiselect = true;
                dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (dialog.ShowDialog() == true)
                {
                    string[] files = dialog.FileNames;
                    List<string> uploadFile = new List<string>();
                    List<string> bigFile = new List<string>();
                    List<string> exitFile = new List<string>();
                    // Each chosen path goes into one of three lists: already in the cloud cache
                    // (matched on UploadFilePath), larger than Constant.CanUploadFileMaxLength, or
                    // ready to upload. Picking three files, one already uploaded and one too
                    // large, shows two messages and queues the remaining one.
                    foreach (string file in files)
                    {
                        if (Constant.CurrentCloudDiskFileList.Find(i => i.UploadFilePath == file) == null)
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            if (fileInfo.Length > Constant.CanUploadFileMaxLength)
                            {
                                bigFile.Add(file);
                            }
                            else
                            {
                                uploadFile.Add(file);
                            }
                        }
                        else
                        {
                            exitFile.Add(file);
                        }
                    }
                    // Both branches show the same message, whatever the number of oversized files.
                    if (bigFile.Count > 0)
                    {
                        if (bigFile.Count == 1)
                        {
                            DialogHelper.ShowDialog("个人云盘单个文件上传不超过60M", "提示", true, false, "确定", "取消", this);
                        }
                        else
                        {
                            DialogHelper.ShowDialog("个人云盘单个文件上传不超过60M", "提示", true, false, "确定", "取消", this);
                        }
                    }
                    // The wording depends on the count: more than one duplicate includes the
                    // number, a single one gets the singular message.
                    if (exitFile.Count > 0)
                    {
                        if (exitFile.Count > 1)
                        {
                            DialogHelper.ShowDialog("有" + exitFile.Count + "个文件已经上传，无需重复上传", "提示", true, false, "确定", "取消", this);
                        }
                        else
                        {
                            DialogHelper.ShowDialog("该文件已经上传，无需重复上传", "提示", true, false, "确定", "取消", this);
                        }
                    }
                    // Only files that passed both checks are handed to the server; nothing in the
                    // local lists changes here.
                    if (uploadFile.Count > 0)
                    {
                        Constant.myDiskServer.AddFileUpload(uploadFile);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 删除云盘文件
        /// </summary>
        private void DeleteFileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Batch delete of every id in selectId; DeleteFile asks for confirmation first.
                DeleteFile("您确定从云盘删除选中文件吗？", selectId);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 任务列表删除任务
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // TagEx on the row button holds the task id. The confirmation wording depends on
                // whether the task has an upload path.
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                string taskId = btn.TagEx.ToString();
                TaskItem taskItem = Constant.CurrentTaskList.Find(i => i.TaskID == taskId);
                string delHint = "您确定取消该任务吗？";
                if (taskItem != null)
                {
                    if (string.IsNullOrEmpty(taskItem.UploadFilePath))
                    {
                        delHint = "您确定取消下载该文件吗？";
                    }
                    else
                    {
                        delHint = "您确定取消上传该文件吗？";
                    }
                }
                bool? isDel = DialogHelper.ShowDialog(delHint, "提示", true, true, "确定", "取消", this);
                if (isDel == true)
                {
                    // After confirmation the task is marked 100 and the server is told to cancel
                    // it, and then its row leaves TaskItems.
                    taskItem.Status = 100;
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.DeleteOrCannelTaskItem(taskId);
                    }
                    TaskItems.Remove(TaskItems.First(i => i.TaskID == taskId));
                    CloudDiskFileModel model = Constant.CurrentCloudDiskFileList.Find(i => i.id == taskId);
                    // The file row whose id equals the task id is removed from both the view and
                    // the cache when it has an upload path and a status other than 5 or 6. Any
                    // other row stays, with status 200 and its progress, button and local-file
                    // flags cleared.
                    if (!string.IsNullOrEmpty(model.UploadFilePath) && model.Status != 5 && model.Status != 6)
                    {
                        CloudDiskFiles.Remove(model);
                        Constant.CurrentCloudDiskFileList.Remove(model);
                    }
                    else
                    {
                        model.Status = 200;
                        model.IsProgress = false;
                        model.IsPouseBtnVisible = false;
                        model.IsCancelProgress = false;
                        model.IsContinueBtnVisible = false;
                        model.HasLocalFile = false;
                    }
                    // Counts and speed are recomputed because the task and file lists just
                    // changed.
                    SetTotalFileCountStr();
                    UpdateTaskStr();
                    UpdateSpeechStatusStr();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 任务列表暂停任务
        /// </summary>
        private void btnStopTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                // Tag holds the task id, which is passed to StopOrReDoTaskItem. A null Tag skips
                // the call, but the count text is still refreshed.
                if (btn.Tag != null)
                {
                    string taskId = "" + btn.Tag.ToString();
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.StopOrReDoTaskItem(taskId);
                    }
                }
                UpdateTaskStr();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 任务列表打开上传的文件
        /// </summary>
        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                string taskId = btn.TagEx.ToString();
                // Tag holds a task status and TagEx the task id. Status "3" opens the task's local
                // upload source. Status "7" opens the downloaded file or, when it is missing,
                // offers to have the server download it again. Any other status does nothing.
                if (btn.Tag.ToString() == "3")
                {
                    string filePath = TaskItems.First(i => i.TaskID == taskId).UploadFilePath;
                    if (File.Exists(filePath))
                    {
                        Process.Start(filePath);
                    }
                    else
                    {
                        DialogHelper.ShowDialog("文件已移动或删除，无法打开", "提示", true, false, "确定", "取消", this);
                    }

                }
                else if (btn.Tag.ToString() == "7")
                {
                    string filePath = "" + TaskItems.First(i => i.TaskID == taskId).DownloadFilePath;
                    if (File.Exists(filePath))
                    {
                        Process.Start(filePath);
                    }
                    else
                    {
                        bool? isDel = DialogHelper.ShowDialog("文件已移动或删除，是否重新下载？", "提示", true, true, "确定", "取消", this);
                        if (isDel == true)
                        {
                            if (Constant.myDiskServer != null)
                            {
                                Constant.myDiskServer.ReDownloadTaskItem(taskId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most handlers here, a failure is shown to the user with the exception
                // message.
                DialogHelper.ShowDialog("文件无法打开,原因：" + ex.Message, "提示", true, false, "确定", "取消", this);
            }
        }
        /// <summary>
        /// 任务列表取消所有任务
        /// </summary>
        private void BtnAllCannel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool? isCannel = DialogHelper.ShowDialog("您确定取消所有任务吗？", "提示", true, true, "确定", "取消", this);
                if (isCannel == true)
                {
                    // Tasks in status 3 or 7 stay in the list; every other task is marked 100 and
                    // collected. The server cancels all tasks, and then the collected ones are
                    // removed. Removing from a separate list keeps TaskItems unchanged while it is
                    // being enumerated.
                    List<TaskItem> list = new List<TaskItem>();
                    foreach (TaskItem item in TaskItems)
                    {
                        if (item.Status != 3 && item.Status != 7)
                        {
                            item.Status = 100;
                            list.Add(item);
                        }
                    }
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.CannelAllTask();
                    }
                    foreach (TaskItem item in list)
                    {
                        TaskItems.Remove(item);
                    }
                    // Speed text is reset to zero directly instead of being recomputed.
                    SpeechStr = "上传速度：0.00Kb/s,下载速度: 0.00Kb/s";
                    UpdateTaskStr();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 任务列表清除所有任务
        /// </summary>
        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The opposite selection to BtnAllCannel, and without a confirmation: only tasks
                // in status 3, 7 or 100 are collected and removed locally, after the server is
                // told to clear. Collecting first keeps TaskItems unchanged during the foreach.
                List<TaskItem> list = new List<TaskItem>();
                foreach (TaskItem item in TaskItems)
                {
                    if (item.Status == 3 || item.Status == 7 || item.Status == 100)
                    {
                        item.Status = 100;
                        list.Add(item);
                    }
                }
                if (Constant.myDiskServer != null)
                {
                    Constant.myDiskServer.ClearAllTask();
                }
                foreach (TaskItem item in list)
                {
                    TaskItems.Remove(item);
                }
                UpdateTaskStr();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 任务列表全部继续或暂停
        /// </summary>
        private void BtnAllStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                // The button's IsSelect flag holds the pause-all state. Selecting it calls
                // StopAllDoingTaskItem and deselecting it calls StopReDoingTaskItem. Either way
                // the speed text is reset to zero without being recomputed.
                if (btn.IsSelect)
                {
                    btn.IsSelect = false;
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.StopReDoingTaskItem();
                    }
                }
                else
                {
                    btn.IsSelect = true;
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.StopAllDoingTaskItem();
                    }
                }
                UpdateTaskStr();
                SpeechStr = "上传速度：0.00Kb/s,下载速度: 0.00Kb/s";
            }
            catch
            {
            }
        }
        /// <summary>
        /// 更新任务状态
        /// </summary>
        private void UpdateTaskStr()
        {
            try
            {
                // A task with a non-empty UploadFilePath counts as an upload and every other task
                // as a download. Example: 5 tasks, 2 with an upload path, gives 2 uploads and 3
                // downloads.
                List<TaskItem> uploadlist = TaskItems.Where(i => i.UploadFilePath != null && i.UploadFilePath != "").ToList();
                int uploadCount = 0;
                if (uploadlist != null)
                {
                    uploadCount = uploadlist.Count;
                }
                TotleTaskCountStr = "任务进行中：上传任务 " + uploadCount + "，下载任务 " + (TaskItems.Count - uploadCount);
                // An empty task list also hides the task dialog and the overlay, so the user is
                // not left looking at an empty dialog.
                if (TaskItems.Count == 0)
                {
                    IsTaskLableVisible = false;
                    this.DialogRenWu.Visibility = System.Windows.Visibility.Hidden;
                    this.mengban.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    IsTaskLableVisible = true;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 更新传输速度
        /// </summary>
        private void UpdateSpeechStatusStr()
        {
            try
            {
                try
                {
                    // Reads Constant.CurrentTaskList, not TaskItems, summing Speech over tasks in
                    // status 1 for upload and status 5 for download. Two status-1 tasks at 12.5
                    // and 7.5 give an upload speed of 20. The numbers use default double
                    // formatting, without fixed decimals.
                    double downloadSpeech = 0;
                    double uploadSpeech = 0;
                    (Constant.CurrentTaskList.FindAll(i => i.Status == 1)).ForEach(i => { uploadSpeech += i.Speech; });
                    (Constant.CurrentTaskList.FindAll(i => i.Status == 5)).ForEach(i => { downloadSpeech += i.Speech; });
                    SpeechStr = "上传速度：" + uploadSpeech + "Kb/s" + ",下载速度: " + downloadSpeech + "Kb/s";
                }
                catch
                {
                }

            }
            catch
            {
            }
        }

        #endregion

        #region 下载云盘文件
        /// <summary>
        /// 下载云盘文件按钮
        /// </summary>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag holds the cloud file id. A task whose UploadID equals that id means the file
                // is already queued: in status 7 the user may open its folder, otherwise the task
                // dialog opens. With no such task, the file is handed to the server for download.
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                if (btn != null)
                {
                    string cloudDiskFileId = btn.Tag.ToString();
                    TaskItem resultModel = Constant.CurrentTaskList.Find(i => i.UploadID == cloudDiskFileId);
                    if (resultModel != null)
                    {
                        if (resultModel.Status != 7)
                        {
                            DialogHelper.ShowDialog("该文件已经在任务列表中下载，请打开任务表查看", "提示", true, false, "确定", "取消", this);
                            this.mengban.Visibility = System.Windows.Visibility.Visible;
                            this.DialogRenWu.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            bool? isOpenFile = DialogHelper.ShowDialog("该文件已经下载，是否直接打开文件所在目录吗？", "提示", true, true, "确定", "取消", this);
                            if (isOpenFile == true)
                            {
                                string dir = Path.GetDirectoryName(resultModel.DownloadFilePath);
                                // Quotes the directory so that paths with spaces reach Explorer as
                                // a single argument.
                                Process.Start("explorer.exe", "\"" + dir + "\"");
                            }
                        }
                    }
                    else
                    {
                        // FindAll passes a list holding every cached file with that id.
                        Constant.myDiskServer.AddFileDownload(Constant.CurrentCloudDiskFileList.FindAll(i => i.id == cloudDiskFileId));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 下载云盘文件按钮
        /// </summary>
        private void PachDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For each selected id, a task with that UploadID means a download already exists,
                // and the file is skipped. A task with that TaskID means the file is still an
                // upload. That stops the batch with a message only when it is the sole selection;
                // otherwise it is skipped silently. Ids with neither kind of task are collected
                // for download.
                List<CloudDiskFileModel> models = new List<CloudDiskFileModel>();
                foreach (var cloudDiskFileId in selectId)
                {
                    TaskItem resultModel = Constant.CurrentTaskList.Find(i => i.UploadID == cloudDiskFileId);
                    if (resultModel == null)
                    {
                        resultModel = Constant.CurrentTaskList.Find(i => i.TaskID == cloudDiskFileId);
                        if (resultModel != null)
                        {
                            if (selectId.Count == 1)
                            {
                                DialogHelper.ShowDialog("该文件正在上传中，无法下载", "提示", true, false, "确定", "取消", this);
                                return;
                            }
                        }
                    }
                    if (resultModel == null)
                    {
                        models.Add(Constant.CurrentCloudDiskFileList.Find(i => i.id == cloudDiskFileId));
                    }
                }
                // An empty list here means every selected id was skipped.
                if (models.Count == 0)
                {
                    DialogHelper.ShowDialog("所选文件已经添加在任务列表中", "提示", true, false, "确定", "取消", this);
                }
                else
                {
                    Constant.myDiskServer.AddFileDownload(models);
                }
            }
            catch
            {
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Menu actions work on the grid's selected row. Its id goes into currentOpenFileId
                // so the single-file-open callback can record the saved path. The menu item's Name
                // selects the action.
                MenuItem item = sender as MenuItem;
                string itemId = "";
                CloudDiskFileModel model = null;
                if (NetCameraList.SelectedItem != null)
                {
                    itemId = (NetCameraList.SelectedItem as CloudDiskFileModel).id;
                    currentOpenFileId = itemId;
                    model = CloudDiskFiles.First(i => i.id == itemId);
                }
                switch (item.Name)
                {
                    case "openfile":
                        string filePath = "";
                        string fileName = "";
                        string ossUrl = "";
                        if (model != null)
                        {
                            filePath = model.FileDownLoadPath;
                            fileName = model.FileName;
                            ossUrl = model.FileOssUrl;
                        }
                        // A local copy is opened directly. Otherwise the overlay and progress
                        // dialog are shown and the server fetches the file, reporting back through
                        // the callback registered in SingleDownloadOpenFile.
                        if (File.Exists(filePath))
                        {
                            Process.Start(filePath);
                        }
                        else
                        {
                            if (Constant.myDiskServer != null)
                            {
                                progressSingleFileDownload.Value = 0;
                                mengban.Visibility = System.Windows.Visibility.Visible;
                                DialogSingleFileDownload.Visibility = System.Windows.Visibility.Visible;
                                Constant.myDiskServer.SingFileDownload(ossUrl, fileName);
                            }
                        }
                        break;
                    case "downloadfile":
                        List<CloudDiskFileModel> models = new List<CloudDiskFileModel>();
                        // Same task checks as the batch download, except that a pending upload
                        // always blocks with a message, and an existing download task produces an
                        // already-downloading message.
                        TaskItem resultModel = Constant.CurrentTaskList.Find(i => i.UploadID == itemId);
                        if (resultModel == null)
                        {
                            resultModel = Constant.CurrentTaskList.Find(i => i.TaskID == itemId);
                            if (resultModel != null)
                            {
                                DialogHelper.ShowDialog("该文件正在上传中，无法下载", "提示", true, false, "确定", "取消", this);
                                return;
                            }
                        }
                        if (resultModel == null)
                        {
                            models.Add(model);
                            Constant.myDiskServer.AddFileDownload(models);
                        }
                        else
                        {
                            DialogHelper.ShowDialog("所选文件已经在下载中", "提示", true, false, "确定", "取消", this);
                        }
                        break;
                    case "rename":
                        mengban.Visibility = Visibility.Visible;
                        DialogFileRename.Visibility = System.Windows.Visibility.Visible;
                        // The box is emptied first, so with no selected row the dialog opens
                        // blank.
                        TxtRename.Text = "";
                        if (model != null)
                        {
                            // The edit box gets the name without its extension, and the extension
                            // from FileSuffix goes to a separate label. The parts before the last
                            // dot are joined with no separator: "a.b.txt" gives "ab", and a name
                            // with no dot gives an empty box.
                            string[] items = model.FileName.Split('.');
                            string txtName = "";
                            if (items.Length > 1)
                            {
                                for (int i = 0; i < items.Length - 1; i++)
                                {
                                    txtName = txtName + items[i];
                                }
                            }
                            TxtRename.Text = txtName;
                            TxtFileEx.Text = "." + model.FileSuffix;
                        }
                        // Selecting the whole text lets the user's typing replace the proposed
                        // name at once.
                        TxtRename.SelectAll();
                        TxtRename.Focus();
                        break;
                    case "delete":
                        // Single delete reuses the batch path with a one-element list.
                        DeleteFile("您确定从云盘删除该文件吗？", new List<string>() { itemId });
                        break;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Asks for confirmation, removes any tasks whose TaskID is among the ids, and then asks
        /// the server to delete the files. The loop runs backwards so RemoveAt does not shift the
        /// indexes still to be visited. The file rows themselves are not removed here.
        /// </summary>
        private void DeleteFile(string deleteHint, List<string> ids)
        {
            bool? isDel = DialogHelper.ShowDialog(deleteHint, "提示", true, true, "确定", "取消", this);
            if (isDel != true)
            {
                return;
            }
            for (int i = TaskItems.Count - 1; i >= 0; i--)
            {
                var taskItem = TaskItems[i];
                if (ids.Contains(taskItem.TaskID))
                {
                    TaskItems.RemoveAt(i);
                }
            }
            if (Constant.myDiskServer != null)
            {
                Constant.myDiskServer.DeleteCloadDiskFile(ids);
            }
        }
        /// <summary>
        /// 文件重命名保存按钮
        /// </summary>
        private void BtnSaveOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank or whitespace-only input is refused before anything else is read.
                if (TxtRename.Text.Trim() == "")
                {
                    DialogHelper.ShowDialog("请输入文件名称！", "提示", true, false, "确定", "取消", this);
                    return;
                }
                string itemId = "";
                CloudDiskFileModel model = null;
                if (NetCameraList.SelectedItem != null)
                {
                    itemId = (NetCameraList.SelectedItem as CloudDiskFileModel).id;
                    currentOpenFileId = itemId;
                    model = CloudDiskFiles.First(i => i.id == itemId);
                }
                // New name is the trimmed text plus the extension label, which already begins with
                // a dot.
                string fileName = TxtRename.Text.Trim() + TxtFileEx.Text;
                CloudDiskFile request = new CloudDiskFile();
                if (model != null)
                {
                    request.id = model.id;
                    request.fileName = fileName;
                    request.filePath = model.FileOssUrl;
                    request.fileSuffix = model.FileSuffix;
                    request.fileSize = model.FileLeng;
                    // The uploader id comes from the first logged-in user; an empty list throws,
                    // and the catch just closes the dialog.
                    request.uploadUserId = Constant.Login_UserList[0].UserId;
                    request.uploadTime = model.UploadTime;
                    request.coverImage = model.ThumbnailImageOssUrl;
                    // FileType maps to resourceType as follows: 3 to 1, 4 to 2, 5 to 4, 9 to 5,
                    // and anything else to 3.
                    if (model.FileType == 3)
                    {
                        request.resourceType = 1;
                    }
                    else if (model.FileType == 4)
                    {
                        request.resourceType = 2;
                    }
                    else if (model.FileType == 5)
                    {
                        request.resourceType = 4;
                    }
                    else if (model.FileType == 9)
                    {
                        request.resourceType = 5;
                    }
                    else
                    {
                        request.resourceType = 3;
                    }
                    if (Constant.myDiskServer != null)
                    {
                        Constant.myDiskServer.SingFileReName(request);
                    }
                }
                // The dialog closes once the request has been handed to the server; the grid row
                // itself is not changed here.
                this.mengban.Visibility = System.Windows.Visibility.Hidden;
                DialogFileRename.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
                this.mengban.Visibility = System.Windows.Visibility.Hidden;
                DialogFileRename.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void TxtRename_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checks each edit. The first forbidden character found, '.' included, shows a
            // message, empties the whole box and returns. Clearing the text raises this handler
            // again with an empty string, which exits at once. Blocking '.' means the typed part
            // never adds a dot of its own to the saved name.
            var str = TxtRename.Text.Trim();
            if (str != "")
            {
                for (var i = 0; i < str.Length; i++)
                {
                    var arr = str.ToCharArray();
                    switch (arr[i])
                    {
                        case '\\': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '/': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case ':': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '*': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '?': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '"': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '<': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '>': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '|': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                        case '.': MessageBox.Show("特殊字符不能输入！"); TxtRename.Text = ""; TxtRename.Focus(); return;
                    }
                }
            }
        }
        private void BtnSaveCannel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only hides the dialog; the next rename resets the text box.
            this.mengban.Visibility = System.Windows.Visibility.Hidden;
            DialogFileRename.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared Constant.winMyCloudDisk reference before closing.
            // NormalWindow_Closing clears it as well, which covers closes that do not go through
            // this button. The explicit garbage collection runs after the window has closed.
            Constant.winMyCloudDisk = null;
            this.Close();
            GC.Collect();
        }

        private void PART_MaxButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal.
            this.WindowState = WindowState.Maximized == this.WindowState ?
                WindowState.Normal : WindowState.Maximized;
        }

        private void PART_MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void NormalWindow_Closing(object sender, CancelEventArgs e)
        {
            // Every close path clears the shared window reference.
            Constant.winMyCloudDisk = null;
        }

        private void NetCameraList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element and acts only when a
                // DataGridRow is found, so double-clicks on headers or empty space do nothing. The
                // file is then taken from the grid's SelectedItem.
                Point hitPoint = e.GetPosition(this.NetCameraList);//鼠标点击位置
                DependencyObject hitObjet = NetCameraList.InputHitTest(hitPoint) as DependencyObject;
                while (hitObjet != null)
                {
                    if (hitObjet is System.Windows.Controls.DataGridRow)
                    {
                        string itemId = "";
                        CloudDiskFileModel model = null;
                        if (NetCameraList.SelectedItem != null)
                        {
                            itemId = (NetCameraList.SelectedItem as CloudDiskFileModel).id;
                            currentOpenFileId = itemId;
                            model = CloudDiskFiles.First(i => i.id == itemId);
                        }
                        string filePath = "";
                        string fileName = "";
                        string ossUrl = "";
                        if (model != null)
                        {
                            filePath = model.FileDownLoadPath;
                            fileName = model.FileName;
                            ossUrl = model.FileOssUrl;
                        }
                        // Same open-or-download logic as the openfile menu action; each branch
                        // breaks out of the tree walk.
                        if (File.Exists(filePath))
                        {
                            Process.Start(filePath);
                            break;
                        }
                        else
                        {
                            if (Constant.myDiskServer != null)
                            {
                                progressSingleFileDownload.Value = 0;
                                mengban.Visibility = System.Windows.Visibility.Visible;
                                DialogSingleFileDownload.Visibility = System.Windows.Visibility.Visible;
                                Constant.myDiskServer.SingFileDownload(ossUrl, fileName);
                            }
                            break;
                        }
                    }
                    hitObjet = VisualTreeHelper.GetParent(hitObjet);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drops on the window itself are ignored; file drops are handled on the grid.
        /// </summary>
        private void NormalWindow_Drop(object sender, DragEventArgs e)
        {

        }

        private void NetCameraList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Dropped files go through the same three-way split as the upload button, with one
                // difference: duplicates are found among the upload paths in the task list, not in
                // the cached file list. GetData gives null when no file list is present, and the
                // GetDataPresent check guards the loop.
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    List<string> uploadFile = new List<string>();
                    List<string> bigFile = new List<string>();
                    List<string> exitFile = new List<string>();
                    foreach (string file in files)
                    {
                        if (Constant.CurrentTaskList.Find(i => i.UploadFilePath == file) == null)
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            if (fileInfo.Length > Constant.CanUploadFileMaxLength)
                            {
                                bigFile.Add(file);
                            }
                            else
                            {
                                uploadFile.Add(file);
                            }
                        }
                        else
                        {
                            exitFile.Add(file);
                        }
                    }
                    if (bigFile.Count > 0)
                    {
                        // One message covers any number of oversized files.
                        DialogHelper.ShowDialog("个人云盘单个文件上传不超过60M", "提示", true, false, "确定", "取消", this);
                    }
                    if (exitFile.Count > 0)
                    {
                        DialogHelper.ShowDialog("有" + exitFile.Count + "个文件大小已经在任务列表中上传，无需重复上传", "提示", true, false, "确定", "取消", this);
                    }
                    if (uploadFile.Count > 0)
                    {
                        Constant.myDiskServer.AddFileUpload(uploadFile);
                    }
                }
            }
            catch
            {
            }
        }

        private void NetCameraList_DragEnter(object sender, DragEventArgs e)
        {
            // Offers a link effect only for file drops, so other drag data shows as not accepted.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag holds the file id. Explorer opens with the downloaded file selected, or with
                // the partial file with the ".tmp" suffix when only that exists. When neither
                // exists, the row is set to status 200 without a local file, and the user is told
                // to download again.
                SolreVia.CustomControls.PanelButton btn = sender as SolreVia.CustomControls.PanelButton;
                string Id = btn.Tag.ToString();
                CloudDiskFileModel model = CloudDiskFiles.First(i => i.id == Id);
                string filePath = "";
                if (model != null)
                {
                    string dir = Path.GetDirectoryName(model.FileDownLoadPath);
                    if (File.Exists(model.FileDownLoadPath))
                    {
                        filePath = model.FileDownLoadPath;
                    }
                    else
                    {
                        filePath = model.FileDownLoadPath + ".tmp";
                        if (!File.Exists(filePath))
                        {
                            filePath = "";
                        }
                    }
                    if (filePath != "")
                    {
                        // /select makes Explorer open the containing folder with the file
                        // highlighted; the path is quoted for spaces.
                        System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + filePath + "\"");
                    }
                    else
                    {
                        DialogHelper.ShowDialog("文件已经移除，请重新下载", "提示", true, false, "确定", "取消", this);
                        model.Status = 200;
                        model.HasLocalFile = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty handler, so the context menu opens with its default behaviour.
        /// </summary>
        private void NetCameraList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void NetCameraList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NetCameraList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
