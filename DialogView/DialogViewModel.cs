namespace DialogView
{
    /// <summary>对话框是否需要用户操作</summary>
    public enum DailogInteractiveType
    {
        NoInterActive,
        InterActive,
    }

    /// <summary>
    /// 对话框（提示）的内容，提示窗口绑定 Title、Message
    /// </summary>
    public class DialogViewModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DailogInteractiveType InteractiveType { get; set; }

        internal System.Action CloseAction { get; set; }

        /// <summary>由代码关闭还开着的对话框（结果为 None）</summary>
        public void Close() => CloseAction?.Invoke();
    }
}
