/*
 * Extended-screen view model that hands its lifecycle to the control model: on load it waits 100
 * ms and calls Show, and on close it calls Close to stop the window poll.
 */
using System.Threading.Tasks;
using Mvvm.Common;

namespace SolreVia.ViewModel.DoubleScreen
{
    /// <summary>
    /// 扩展显示屏界面
    /// </summary>
    public class DoubleScreenExViewModel : ViewModelBase, IViewModel, IModelLoaded, IModelCloseCompleted
    {
        /// <summary>
        /// 扩展显示屏 视频议课 控制子类
        /// </summary>
        public DoubleScreenExControlModel ExControlModel { get; set; } = new DoubleScreenExControlModel();

        public async void Loaded()
        {
            await Task.Delay(100);
            ExControlModel.Show();
        }

        public void CloseCompleted()
        {
            ExControlModel.Close();
        }
    }
}
