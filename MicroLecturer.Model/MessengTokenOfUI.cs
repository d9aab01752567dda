/*
 * Defines the string tokens that messenger senders and receivers use to match UI messages, plus
 * the window-state enum those messages carry. Each alias is a constant equal to a primary token,
 * so a message sent under one name reaches a handler registered under another. The payload type
 * each token expects is noted on its primary. The aliases in WindowsStatus work the same way for
 * enum values.
 */
namespace MicroLecturer.Model
{
    /// <summary>
    /// 界面消息令牌。发送方与接收方用了不同名字的同一消息共用一个值。
    /// </summary>
    public static class MessengTokenOfUI
    {
        /// <summary>主窗口状态（WindowsStatus）</summary>
        public const string TokenOfUI_Windows_Status = "TokenOfUI_Windows_Status";
        /// <summary>
        /// Because these aliases are constants, they compile to the same string, so changing the
        /// primary's value changes all of them together.
        /// </summary>
        public const string SetMainWindowsStatus = TokenOfUI_Windows_Status;
        public const string ChangeWindowStatus = TokenOfUI_Windows_Status;

        /// <summary>未读消息数（int）</summary>
        public const string TokenOfUI_Windows_UnReadCount = "TokenOfUI_Windows_UnReadCount";
        public const string NotifyUnReadMsgCount = TokenOfUI_Windows_UnReadCount;

        /// <summary>进入直播间（OpenLiveViewParam）</summary>
        public const string TokenOfUI_Windows_LiveView = "TokenOfUI_Windows_LiveView";
        public const string ChangeToLiveDetails = TokenOfUI_Windows_LiveView;

        /// <summary>打开会话并置顶主窗口（会话ID）</summary>
        public const string TokenOfUI_Windows_CovToTop = "TokenOfUI_Windows_CovToTop";
        public const string OpenConv = TokenOfUI_Windows_CovToTop;
        public const string NotifyConvSelected = TokenOfUI_Windows_CovToTop;

        /// <summary>注销登出（object）</summary>
        public const string TokenOfUI_Logout = "TokenOfUI_Logout";
        public const string LoginOut = TokenOfUI_Logout;
        public const string ExitMain = TokenOfUI_Logout;

        /// <summary>切换应用模块（AppModel）</summary>
        public const string TokenOfUI_Switch_AppModel = "TokenOfUI_Switch_AppModel";
        public const string OpenAppModel = TokenOfUI_Switch_AppModel;

        /// <summary>
        /// These tokens have no aliases, and each value equals its own name.
        /// </summary>
        public const string SetUserNetStatus = "SetUserNetStatus";
        public const string ReLoadData = "ReLoadData";
        public const string AppModelBar_Close_SetUserNetStatus = "AppModelBar_Close_SetUserNetStatus";
        public const string TokenOfUI_AddHint_DialogView = "TokenOfUI_AddHint_DialogView";
        public const string TokenOfUI_OpenTips = "TokenOfUI_OpenTips";
        public const string TokenOfUI_KillMeAndRestart = "TokenOfUI_KillMeAndRestart";
        public const string AllApplicationCloseEnabled = "AllApplicationCloseEnabled";
    }

    /// <summary>
    /// 主窗口状态。发送方的名字（Active、Max、Min、Default）与窗口处理的名字同值。
    /// </summary>
    public enum WindowsStatus
    {
        Activated,
        Maximize,
        Mini,
        Hide,
        Normal,
        Show,
        /// <summary>
        /// Each alias shares its target's underlying value; for example, Active and Activated are
        /// both 0, and Min and Mini are both 2. ToString on such a value may therefore give either
        /// name.
        /// </summary>
        Active = Activated,
        Max = Maximize,
        Min = Mini,
        Default = Normal,
    }
}

namespace MicroLecturer.Model.Base
{
    public static class TIMMessengerToken
    {
        /// <summary>选中的会话改变（ConversationItemVo）</summary>
        public const string ConversationSelectChanged = "ConversationSelectChanged";
    }
}
