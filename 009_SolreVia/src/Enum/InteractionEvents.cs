namespace SolreVia.Enum
{
    /// <summary>
    /// 发给微课宝窗口的命令（WM_MICMSGREF 的 wParam）。显示为1、关闭为4见 MicroLecturerServer 的注释与 CloseMicroLecturer；
    /// 微课宝不在源码里，其余的值是读法：从 10 起依次排，避开源码发出的 0–6（5 查询状态、6 拍照窗口）、8（讲师申请后）、9（做题拍照）、1066–1068、1088、1123–1125
    /// </summary>
    public enum InteractionEvents
    {
        WINDOWAPI_SHOW = 1,
        WINDOWAPI_EDIT = 10,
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
