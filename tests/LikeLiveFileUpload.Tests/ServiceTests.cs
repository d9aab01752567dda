/*
 * Checks three services of the upload helper. The config service and the outline service come from
 * a TransferHost container, and the file extension service is built directly. The outline service
 * exports a zip and then imports the JSON back from the unpacked folder. Each container test opens
 * its own host, so its settings and files stay in that host's temp folder and go away when the
 * host is disposed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autofac;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Service;
using Xunit;

namespace LikeLiveFileUpload.Tests
{
    /// <summary>
    /// Settings, file types and the course outline archive, from the services the programs register.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void Config_is_read_from_appSettings_by_description()
        {
            using (var host = new TransferHost())
            {
                var config = host.Container.Resolve<IConfigService>();
                Assert.Equal(9222, config.GetConfig().CefsharpDebugPort);
                var ffmpeg = config.GetFFmpegPath();
                // The expected path depends on the test process: a 64-bit run looks under
                // FFmpeg/x64 and a 32-bit one under FFmpeg/x86, both below the application base
                // folder.
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFmpeg", Environment.Is64BitProcess ? "x64" : "x86", "ffmpeg.exe"), ffmpeg);
            }
        }

        [Fact]
        public void Extensions_get_their_category_and_dialog_filter()
        {
            var service = new FileExtensionService();
            Assert.Equal("ppt", service.GetExtensionsName(".pptx"));
            // An extension with no known category, like .xyz, falls back to "other".
            Assert.Equal("other", service.GetExtensionsName(".xyz"));
            // The first filter entry joins every group's label with commas and every pattern with
            // semicolons. Each group then follows on its own: .doc and .docx share one word entry,
            // and the unknown .xyz gets its own label.
            Assert.Equal("word文件,pdf文件,xyz文件(*.doc;*.docx;*.pdf;*.xyz)|*.doc;*.docx;*.pdf;*.xyz" +
                         "|word文件(*.doc;*.docx)|*.doc;*.docx|pdf文件(*.pdf)|*.pdf|xyz文件(*.xyz)|*.xyz",
                service.GetFilter("doc", "docx", "pdf", "xyz"));
        }

        [Fact]
        public void Outline_is_exported_with_its_instructions_and_imported_back()
        {
            using (var host = new TransferHost())
            {
                var service = host.Container.Resolve<ICourseCatalogTreeService>();
                var zip = host.LocalPath("第一章.zip");
                Assert.True(service.Export(new CatalogTreeInfo { FileName = "第一章.json", Content = "{\"nodes\":[\"导入\"]}", ZipFileName = zip }));

                var dir = host.LocalPath("unzipped");
                ZipFile.ExtractToDirectory(zip, dir);
                // The zip must hold exactly the JSON and the instructions document. Names are
                // sorted ordinally so the comparison depends neither on the order GetFiles returns
                // nor on culture rules for these names.
                Assert.Equal(new[] { "使用说明.docx", "第一章.json" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                // Import reads the unpacked JSON file and hands back its name and the exact text
                // that was exported.
                Assert.True(service.Import(Path.Combine(dir, "第一章.json"), out var info));
                Assert.Equal("第一章.json", info.FileName);
                Assert.Equal("{\"nodes\":[\"导入\"]}", info.Content);
            }
        }
    }
}
