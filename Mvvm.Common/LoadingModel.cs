/*
 * Loading state that views bind to. ShowLoading sets Text before IsLoading, so the message is
 * already in place when the indicator appears. HideLoading clears only IsLoading and leaves the
 * last Text in place.
 */
namespace Mvvm.Common
{
    /// <summary>
    /// 视图模型的加载中状态，视图绑定 IsLoading 与 Text
    /// </summary>
    public class LoadingModel : ViewModelBase
    {
        private bool _isLoading;
        private string _text;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        public void ShowLoading(string text)
        {
            Text = text;
            IsLoading = true;
        }

        public void HideLoading()
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// 带加载中状态的视图模型
    /// </summary>
    public interface IModelLoading
    {
        LoadingModel LoadingModel { get; }
    }
}
