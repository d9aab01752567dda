/*
 * Loads the native live SDK and FFmpeg on demand and opens the live and replay windows.
 * InitResolver serves ManageLiteAV from the LiveSdk folder that matches the process bitness. Both
 * window openers configure FFmpeg first, then take their view model from the Autofac container.
 * The static IsOpenLive flag, shared by every caller, limits the client to one live window at a
 * time.
 */
using Autofac;
using Common.CommonLibrary;
using Common.CommonLibrary.FunctionControl;
using Common.Log;
using Common.Mvvm.Extensions;
using Common.ServiceLocator;
using DialogView;
using MicroLecturer.Player;
using MicroLecturer.Player.ViewModel;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Unosquare.FFME;

namespace MicroLecturerLive.View
{
    public static class LiveSdkHelper
    {
        public static bool IsOpenLive { get; set; }

        public static void InitResolver()
        {
            // Must run before any ManageLiteAV type is first used, since AssemblyResolve fires
            // only after normal probing has failed.
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;
        }

        static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            // Only ManageLiteAV requests are handled; returning null for the rest lets the runtime
            // report its usual load failure.
            if (args.Name.StartsWith("ManageLiteAV"))
            {
                LoadVc2015Helper.Load();
                // The first comma-separated part of the display name is the simple name, so a
                // request starting "ManageLiteAV," maps to ManageLiteAV.dll under
                // LiveSdk/Win64/lib in a 64-bit process and LiveSdk/Win32/lib otherwise.
                var path = args.Name.Split(',')[0] + ".dll";
                var path1 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveSdk",
                    Environment.Is64BitProcess ? "Win64" : "Win32",
                    "lib", path);
                if (!File.Exists(path1))
                {
                    return null;
                }
                return Assembly.LoadFile(path1);
            }
            return null;
        }

        /// <summary>
        /// 打开直播窗口
        /// </summary>
        public static bool OpenLiveView(LiveInfo liveInfo, bool isLive, Action liveClosed, Window owner,Action<bool> setIsOpenLive, string trainId = null,
            string liveId = null, string courseId = null, string chapterId = null)
        {
            // Shows a notice owned by the given window and returns false, so callers keep their
            // own window open.
            if (IsOpenLive)
            {
                DialogHelper.ShowDialog("您已经打开了一个直播", ShowButtonFlag.OnlyRight, "确定", "确定", owner);
                return false;
            }
            
            //直播初始化文件路径
            InitFfmpegPlayerParam();

            var liveView = new Views.LiveView(isLive);
            liveView.Loaded += (sender, args) =>
            {
                IsOpenLive = true;
                setIsOpenLive?.Invoke(IsOpenLive);
            };
            var liveViewModel = AutofacLocator.ResolveScope<LiveViewModel>(AutofacLocator.Current);
            liveViewModel.LoadLiveId(liveInfo, isLive, trainId, liveId, courseId, chapterId);
            liveView.RegisterDataContext(liveViewModel);
            liveViewModel.CustomEvent = liveView.ReceiveLiveEventInfo;
            // Closing clears the flag before liveClosed runs, so that callback can open another
            // live window.
            liveView.Closed += (sender, args) =>
            {
                IsOpenLive = false;
                setIsOpenLive?.Invoke(IsOpenLive);
                liveClosed?.Invoke();
            };
            liveView.Show();
            liveView.Activate();
            return true;
        }

        public static void SetFunctionEntity(Window window)
        {
            AutofacLocator.Current.Resolve<WindowFunctionEntity>().SetWindow(window);
        }

        public static void OpenVideoPlayer(string url, string title, LiveInfo liveInfo)
        {
            // Marshalled to the UI thread because the player window must be created there; the
            // call returns without waiting for it.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                //直播初始化文件路径
                InitFfmpegPlayerParam();
                var player = new PlayerWindow();
                SetFunctionEntity(player);
                var vm = AutofacLocator.Current.Resolve<PlayerViewModel>();
                vm.SetParms(title, url, liveInfo);
                player.DataContext = vm;
                player.Show();
            });
        }
        private static void InitFfmpegPlayerParam()
        {
            try
            {
                var configService = AutofacLocator.Current.Resolve<IConfigService>();
                var path = configService.GetFFmpegDir();
                ComLogHelper.Debug(path);
                // Skips reloading when FFmpeg already points at the configured folder, so repeated
                // window openings load it only once.
                if (Library.FFmpegDirectory == path)
                {
                    return;
                }
                Unosquare.FFME.Library.FFmpegDirectory = path;
                // An empty configured folder stops here without calling LoadFFmpeg, leaving only
                // the logged error.
                if (string.IsNullOrEmpty(Library.FFmpegDirectory))
                {
                    ComLogHelper.Error("FFmpegDll未能找到");
                    return;
                }
                Library.FFmpegLoadModeFlags = FFmpegLoadMode.MinimumFeatures;
                Library.EnableWpfMultiThreadedVideo = false;
                Library.LoadFFmpeg();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the calling window still opens even
                // without video decoding.
                ComLogHelper.Error(string.Format("loadFFmeDll报错！{0}", ex));
            }
        }
    }
}
