/*
 * Exports a course catalog tree as a zip that holds the catalog content file and a usage template
 * document, and imports such a content file back into a CatalogTreeInfo. Export stages the files
 * in a unique temporary folder, zips that folder to the target path, and removes the folder
 * afterwards. Both operations log errors and report failure through a false return instead of
 * throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using CourseDesign.IService;
using CourseDesign.Model;
using Log.Common;

namespace CourseDesign.Service
{
    public class CourseCatalogTreeService : ICourseCatalogTreeService
    {
        private readonly ILog _log;

        public CourseCatalogTreeService(ILog log)
        {
            _log = log;
        }

        public bool Export(CatalogTreeInfo info)
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each export its own staging
            // folder.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // ZipFile.CreateFromDirectory fails when the destination exists, so any previous
                // archive is removed first.
                if (File.Exists(info.ZipFileName))
                    File.Delete(info.ZipFileName);
                Directory.CreateDirectory(tempDir);
                var courseDir = Path.Combine(tempDir, info.FileName);
                WriteCourseInfo(courseDir, info.Content);

                var templateFileName = "使用说明.docx";
                var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", templateFileName);
                var filePath = Path.Combine(tempDir, templateFileName);
                // The template must exist under Template in the application base directory; if it
                // is missing, this throws and Export returns false.
                File.Copy(templatePath, filePath, true);

                // Only the folder's contents are zipped, so the archive root holds the content
                // file and the template without the staging folder name.
                ZipFile.CreateFromDirectory(tempDir, info.ZipFileName);
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
            finally
            {
                try
                {
                    // Cleanup failures are swallowed so they cannot replace the true or false
                    // result.
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, true);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void WriteCourseInfo(string filePath, string content)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                // Content is written as raw UTF-8 bytes with no byte order mark; the writer's
                // encoding only matters for string writes.
                var writer = new BinaryWriter(fileStream, Encoding.UTF8);
                var buffer = Encoding.UTF8.GetBytes(content);
                writer.Write(buffer, 0, buffer.Length);
                writer.Flush();
            }
        }

        public bool Import(string fileName, out CatalogTreeInfo info)
        {
            try
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open))
                {
                    var reader = new BinaryReader(fileStream, Encoding.UTF8);
                    var buffer = new byte[reader.BaseStream.Length];
                    var size = reader.Read(buffer, 0, buffer.Length);
                    var content = Encoding.UTF8.GetString(buffer, 0, size);
                    info = new CatalogTreeInfo
                    {
                        FileName = Path.GetFileName(fileName),
                        Content = content
                    };
                    return true;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                info = null;
                return false;
            }
        }
    }
}
