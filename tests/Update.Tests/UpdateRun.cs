using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CourseDesign.Common.Json;
using JaldeLia.Unzip;
using JaldeLia.Update.Common;
using JaldeLia.Update.UpdateHandel;
using Mvvm.Common;
using Mvvm.Common.WindowExtensions;
using UnzipModel;
using UpdateCenter;

namespace Update.Tests
{
    /// <summary>
    /// One installation of the updater as it runs here: the update centre on loopback, the settings pointed at it,
    /// UpdateConfig.ini beside the program, %AppData% in a temporary folder.
    /// </summary>
    public sealed class UpdateRun : IDisposable
    {
        public static readonly string UpdateDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static readonly string MainDir = Path.GetDirectoryName(UpdateDir);
        static readonly string ConfigIni = Path.Combine(UpdateDir, "UpdateConfig.ini");

        readonly string _iniBackup = File.ReadAllText(ConfigIni);
        public string Temp { get; } = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        public UpdateCenterServer Center { get; } = new UpdateCenterServer();
        public string DownloadInfoDir => Path.Combine(Temp, "ElleTia", "MicroLecturer", "Update");

        public UpdateRun(string showVersion, string startupPrograms = "")
        {
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Temp);// %AppData% under Mono
            File.WriteAllText(ConfigIni, $"[PreUpdateInfo]\r\nShowVersion={showVersion}\r\nProductCode=MelteLio\r\nRelease=true\r\n");
            SetSetting("centerAddress", Center.Address);
            SetSetting("downloadAddress", Center.Address);
            SetSetting("errorLogUplaodAddress", Center.Address);
            SetSetting("tordenexWebsite", "https://www.example");
            SetSetting("closePrograms", "");
            SetSetting("startupPrograms", startupPrograms);
        }

        public static void SetSetting(string key, string value)
        {
            // Mono's ConfigurationManager hands out appSettings afresh from the configuration it loaded once: set it there
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        public static string ReadConfigIni() => File.ReadAllText(ConfigIni);

        /// <summary>A zip of the given files (relative path → text), published as a version of the product.</summary>
        public string PublishZip(string version, bool mustUpdate, params (string path, string text)[] files)
        {
            var src = Path.Combine(Temp, "src" + version);
            foreach (var (path, text) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(src, path)));
                File.WriteAllText(Path.Combine(src, path), text);
            }
            var zip = Path.Combine(Temp, version + ".zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(src, zip);
            Center.Publish("MelteLio", version, zip, "修复若干问题", mustUpdate);
            return zip;
        }

        /// <summary>
        /// What App_OnStartup does after its single-instance check; the window the view model asks for is recorded
        /// (and loaded, as the window's Loaded event would) instead of shown.
        /// </summary>
        public (IContainer container, List<ViewModelBase> windows) Start(Dispatcher dispatcher, params string[] args)
        {
            var windows = new List<ViewModelBase>();
            var updateType = UpdateHelper.GetUpdateType(args);
            var container = BuilderExtensions.InitContainer();
            var updateHandle = container.ResolveKeyed<AbstractUpdate>(updateType);
            updateHandle.RegisterOpenChildWindow((name, viewModel) =>
            {
                windows.Add(viewModel);
                ((IModelLoaded)viewModel).Loaded();
            });
            dispatcher.Run(updateHandle.StartCheckUpdate);
            return (container, windows);
        }

        public void Dispose()
        {
            Center.Dispose();
            File.WriteAllText(ConfigIni, _iniBackup);
            Directory.Delete(Temp, true);
        }
    }

    /// <summary>
    /// The UI thread's dispatcher as the view model meets it: awaits come back here; Run pumps until every async void
    /// method started on it has ended, keeping what they threw.
    /// </summary>
    public sealed class Dispatcher : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _operations;
        public List<Exception> Errors { get; } = new List<Exception>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref _operations) == 0)
                _queue.Add((s => { }, null));
        }

        public void Run(Action start)
        {
            var old = Current;
            SetSynchronizationContext(this);
            try
            {
                start();
                while (Volatile.Read(ref _operations) > 0 || _queue.Count > 0)
                {
                    if (!_queue.TryTake(out var item, TimeSpan.FromSeconds(60)))
                        throw new TimeoutException("the update did not finish");
                    try { item.callback(item.state); }
                    catch (Exception ex) { Errors.Add(ex); }
                }
            }
            finally
            {
                SetSynchronizationContext(old);
            }
        }

        public void Run(Func<Task> start) => Run(new Action(async () => await start()));
    }

    /// <summary>
    /// The unzip helper's side of the pipe: each request the client writes is handled by UnzipServer's own handler and
    /// answered in JSON (a byte-mode pipe: Mono refuses the message mode and access rule of UnzipServer.StartServer).
    /// </summary>
    public sealed class UnzipPeer : IDisposable
    {
        readonly NamedPipeServerStream _server;
        public string Name { get; } = Guid.NewGuid().ToString("N");
        public ConcurrentQueue<UnzipSendInfo> Requests { get; } = new ConcurrentQueue<UnzipSendInfo>();

        public UnzipPeer()
        {
            _server = new NamedPipeServerStream(Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var handle = typeof(UnzipServer).GetMethod("HandInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            Task.Run(async () =>
            {
                await _server.WaitForConnectionAsync();
                var buffer = new byte[10240];
                int count;
                while ((count = await _server.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    var info = Encoding.UTF8.GetString(buffer, 0, count).JsonFromString<UnzipSendInfo>();
                    Requests.Enqueue(info);
                    var reply = Encoding.UTF8.GetBytes(((UnZipReceiveInfo)handle.Invoke(new UnzipServer(), new object[] { info })).JsonToString());
                    await _server.WriteAsync(reply, 0, reply.Length);
                    await _server.FlushAsync();
                }
            });
        }

        public void Dispose() => _server.Dispose();
    }
}
