/*
 * Builds one environment for upload tests out of a local business server, a shared folder holding
 * OSS objects, a temp folder of its own and an Autofac container whose config points at that
 * server. Notices from the transfer factory collect in a queue that WaitFor polls. Tests read the
 * server's completed records and the stored objects through OssObject. Dispose takes it all down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aliyun.OSS;
using Autofac;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using CourseDesign.Service;
using CourseDesign.Service.Transfer;

namespace LikeLiveFileUpload.Tests
{
    /// <summary>
    /// The upload helper's container (BuilderHelper) with the download, record path and outline services that the course
    /// design registers as well, pointed at the business server stand-in; one user per host, so records don't meet.
    /// </summary>
    internal sealed class TransferHost : IDisposable
    {
        public const int MB = 1024 * 1024;
        /// <summary>
        /// Fixed, and shared by every host, so objects written during a run stay where OssObject
        /// and later hosts look for them.
        /// </summary>
        public static readonly string OssDir = Path.Combine(Path.GetTempPath(), "likelive-tests-oss");
        /// <summary>
        /// Unique per host, so files made by different tests never collide; Dispose deletes it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "likelive-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Notices arrive from transfer work, hence the concurrent queue. Nothing is ever dequeued,
        /// so WaitFor also sees notices raised before it was called.
        /// </summary>
        private readonly ConcurrentQueue<NotifyFileInfo> _notices = new ConcurrentQueue<NotifyFileInfo>();

        public CourseDesignServer.CourseDesignServer Server { get; } = new CourseDesignServer.CourseDesignServer(0, OssDir);
        public IContainer Container { get; }
        public TransferFactory Factory { get; }
        public IRecordService Records => Container.Resolve<IRecordService>();

        public TransferHost()
        {
            // Set on the OSS client class before any upload starts, so the objects it stores end
            // up under OssDir where OssObject looks.
            OssClient.LocalDir = OssDir;
            Directory.CreateDirectory(_dir);
            Container = BuilderHelper.InitContainer(builder =>
            {
                builder.RegisterType<DownloadService>().As<ITransferService>();
                builder.RegisterType<DownloadTransfer>().As<AbstractTransfer>();
                builder.RegisterType<RecordPathService>().As<IRecordPathService>();
                builder.RegisterType<CourseCatalogTreeService>().As<ICourseCatalogTreeService>();
            });
            // Changed after the container is built but before the factory is resolved and logged
            // in, so business requests go to this host's server.
            Container.Resolve<IConfigService>().GetConfig().ServiceUrl = Server.Address;
            Factory = Container.Resolve<TransferFactory>();
            Factory.Notify += (factory, args) => _notices.Enqueue(args.FileInfo);
            Factory.SetLoginInfo(new LoginInfo
            {
                Param = new LoginResultParam { Token = "tk", UserInfo = new UserInfo { Id = Guid.NewGuid().ToString("N") } }
            });
        }

        /// <summary>
        /// First throws if no registered transfer service has the type; with several, it takes the
        /// first in registration order.
        /// </summary>
        public ITransferService Service(TransferType type) =>
            Container.Resolve<IEnumerable<ITransferService>>().First(service => service.Type == type);

        public string NewFile(string name, int size)
        {
            var data = new byte[size];
            // Seeded by the size, so two files of the same size hold the same bytes on every run;
            // big.png and fake.MP4 in UploadTests both get the 2000-byte pattern.
            new Random(size).NextBytes(data);
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        public string LocalPath(string name) => Path.Combine(_dir, name);

        /// <summary> The stand-in's copy of an object named by its OSS url (https://bucket.endpoint/key). </summary>
        public static string OssObject(string url)
        {
            var uri = new Uri(url);
            return Path.Combine(OssDir, uri.Host.Split('.')[0], uri.AbsolutePath.TrimStart('/'));
        }

        public async Task<NotifyFileInfo> WaitFor(Func<NotifyFileInfo, bool> match)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, and returns the first queued
            // notice the predicate accepts.
            for (var i = 0; i < 300; i++)
            {
                var found = _notices.FirstOrDefault(match);
                if (found != null)
                    return found;
                await Task.Delay(100);
            }
            // The message lists every status seen so far, which shows where a transfer stopped.
            throw new TimeoutException("no such notice: " + string.Join(", ", _notices.Select(n => n.Status)));
        }

        public void Dispose()
        {
            // The factory is disposed first, while the server and container it used still exist;
            // the temp folder is deleted last.
            Factory.Dispose();
            Server.Dispose();
            Container.Dispose();
            Directory.Delete(_dir, true);
        }
    }
}
