/*
 * Recording sources: screen only, camera only, or both mixed.
 */
using System;

namespace SolreVia.Enum
{
    /// <summary>
    /// 录制类型
    /// </summary>
    public enum RecordType
    {
        ScreenRecord,
        CameraRecord,
        MixRecord
    }
}
