/*
 * Data shapes for usage logs sent to a server and for the reply it returns. UserLogJson carries
 * the session times, machine identity, user id and sign-out type, and holds systemLog as a string.
 * SystemLog groups hardware, software, slide-writing, whiteboard and course-making sections, and
 * CourseMakerInfo holds per-recording and per-edit lists. Under Newtonsoft.Json's default
 * settings, property names are the JSON keys, so renaming one changes the data format.
 */
using System.Collections.Generic;
using System.Management;
using SolreVia.Common;
using SolreVia.Services;
using SolreVia.Enum;
using System.Windows;
using System.Web;
using Newtonsoft.Json;

namespace SolreVia.Common
{
    public class UserLogJson
    {
        /// <summary>
        /// Times and duration are plain strings, and this type enforces no format on them.
        /// </summary>
        public string startTime { get; set; }
        public string closeTime { get; set; }
        public string useLongTime { get; set; }
        public string macAddress { get; set; }
        public string ipAddress { get; set; }
        public string userId { get; set; }
        public string hardwareNumber { get; set; }
        public string systemLog { get; set; }
        public string signOutType { get; set; }
        public bool isUpload { get; set; }
    }

    public class UserLogPostResult
    {
        /// <summary>
        /// Unlike the login reply, code here is a string, and result is left untyped as object.
        /// </summary>
        public string code { get; set; }
        public string msg { get; set; }
        public object result { get; set; }
        public bool ok { get; set; }
    }

    public class SystemLog
    {
        public SysHardWareInfo sysHardWareInfo { get; set; }

        public SysSoftWareInfo sysSoftWareInfo { get; set; }

        public PPTWriteInfo pPTWriteInfo { get; set; }

        public WhiteBoardUseInfo whiteBoardUseInfo { get; set; }

        public CourseMakerInfo courseMakerInfo { get; set; }
    }

    public class SysHardWareInfo
    {
    }

    public class SysSoftWareInfo
    {
        public string sysOs { get; set; }
    }

    public class PPTWriteInfo
    {
        public string pptFileName { get; set; }

        public string pptFileCount { get; set; }
    }

    public class WhiteBoardUseInfo
    {
        /// <summary>
        /// A section that is created but never filled keeps its counters at 0 and its flags at
        /// false.
        /// </summary>
        public bool isUsePhone { get; set; }

        public int phonePicCount { get; set; }

        public int phoneVideoCount { get; set; }

        public bool isUseCamera { get; set; }

        public int useOCRCount { get; set; }

        public int useASRCount { get; set; }

        public bool isUseSave { get; set; }

        public int whiteBoardPageCount { get; set; }

        public BackgroundColorType lastBackgroundColorType { get; set; }

        public PencilColorType lastPencilColorType { get; set; }

        public PencilLineType lastPencilLineType { get; set; }

    }


    public class CourseMakerInfo
    {
        /// <summary>
        /// Neither list has an initializer, so each stays null until assigned and then serializes
        /// as null.
        /// </summary>
        public List<CourseRecordInfo> listCourseRecordInfo { get; set; }

        public List<CourseEditInfo> listCourseEditInfo { get; set; }

        public bool isUseCourseOrg { get; set; }
    }

    public class CourseRecordInfo
    {
        public int recordSelect { get; set; }

        public int cameraCount { get; set; }

        public string screenPix { get; set; }

        public string startTime { get; set; }

        public string endTime { get; set; }

        public string recordTime { get; set; }

        public string courseName { get; set; }

        public string fileSize { get; set; }
    }


    public class CourseEditInfo
    {
        /// <summary>
        /// This is the only PascalCase name among these shapes, so its JSON key is CoursePath
        /// rather than camel case.
        /// </summary>
        public string CoursePath { get; set; }

        public bool isUseDelete { get; set; }

        public bool isUseAddMedia { get; set; }

        public bool isUseWaterMark { get; set; }

        public bool isUseChangeChannel { get; set; }

        public bool isPublishToLocal { get; set; }

        public bool isPublishToTordenex { get; set; }

    }
}
