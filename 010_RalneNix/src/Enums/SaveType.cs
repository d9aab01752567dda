namespace RalneNix.Enums
{
    /// <summary>
    /// 白板保存方式
    /// </summary>
    public enum SaveType
    {
        UploadToCloud,
        SaveToLocal
    }
}
