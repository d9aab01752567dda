/*
 * Loader state on VModelBase. ShowLoader sets the text before the flag, so a bound view already
 * has the text when the loader appears.
 */
namespace Common.Mvvm
{
    /// <summary>加载提示：视图绑定 IsShowLoader 与 LoaderText</summary>
    public abstract partial class VModelBase
    {
        bool isShowLoader;
        string loaderText;

        /// <summary>
        /// Set raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsShowLoader { get => isShowLoader; set => Set(ref isShowLoader, value); }

        public string LoaderText { get => loaderText; set => Set(ref loaderText, value); }

        public void ShowLoader(string text)
        {
            LoaderText = text;
            IsShowLoader = true;
        }

        public void HideLoader()
        {
            IsShowLoader = false;
        }
    }
}
