namespace Mvvm.Common
{
    /// <summary>
    /// 视图模型标记
    /// </summary>
    public interface IViewModel
    {
    }

    /// <summary>
    /// 打开子窗口的请求
    /// </summary>
    public delegate void OpenWindowRequest(string targetName, ViewModelBase viewModel);

    public interface IOpenWindow
    {
        OpenWindowRequest OpenWindow { get; set; }
    }

    /// <summary>
    /// 窗口加载完成
    /// </summary>
    public interface IModelLoaded
    {
        void Loaded();
    }

    /// <summary>
    /// 窗口关闭前，返回false则取消关闭
    /// </summary>
    public interface IModelClosing
    {
        bool Closing();
    }

    /// <summary>
    /// 窗口关闭后
    /// </summary>
    public interface IModelCloseCompleted
    {
        void CloseCompleted();
    }

    /// <summary>
    /// 视图模型请求关闭窗口
    /// </summary>
    public interface IModelClose
    {
        CloseModel CloseModel { get; }
    }
}
