/*
 * Builds a per-user temporary directory path under the roaming application data folder, keyed by
 * the login's id and key.
 */
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Service.Extensions;
using System;
using System.IO;

namespace CourseDesign.Service
{
    public class RecordPathService : IRecordPathService
    {
        private static readonly string CourseDesignDir = Path.Combine(Environment
            .GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElleTia", "MicroLecturer", "CourseDesign");

        private readonly LoginInfo _loginInfo;

        public RecordPathService(LoginInfo loginInfo)
        {
            _loginInfo = loginInfo;
        }

        public string GetConfigDir()
        {
            // Only the path is built; the directory is not created here.
            return Path.Combine(CourseDesignDir, "Temp", _loginInfo.GetId(), _loginInfo.GetKey());
        }
    }
}
