namespace SolreVia.Enum
{
    /// <summary>
    /// 发给微课宝窗口的命令（WM_MICMSGREF 的 wParam）。显示为1、关闭为4见 MicroLecturerServer 的注释与 CloseMicroLecturer；
    /// 微课宝不在源码里，其余的值是按白板用到的顺序排在已知命令之后的读法
    /// </summary>
    public enum InteractionEvents
    {
        WINDOWAPI_SHOW = 1,
        WINDOWAPI_EDIT = 5,
        WINDOWAPI_CAMERA,
        WINDOWAPI_RECORD,
        WINDOWAPI_RECORDSCR,
        WINDOWAPI_RECORD_CAM
    }

    /// <summary>
    /// 微课宝的显示状态命令；FinishLogo：关闭（同 CloseMicroLecturer 的4）
    /// </summary>
    public enum ViewStatus
    {
        FinishLogo = 4
    }
}
