/*
 * Supplies as the config directory a fixed path, LikeLiveUploadTemp under nested folders in the
 * current user's roaming application data folder.
 */
using System;
using System.IO;

using CourseDesign.IService;

namespace LikeLiveFileUpload.Service;

public class LikeLiveRecordPathService : IRecordPathService
{
    private static readonly string LikeLiveTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElleTia", "MicroLecturer", "LikeLiveUploadTemp");

    public string GetConfigDir()
    {
        return LikeLiveTempDir;
    }
}
