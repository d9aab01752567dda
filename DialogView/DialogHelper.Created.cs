using System;
using System.Threading.Tasks;
using System.Windows;

namespace DialogView
{
    public static partial class DialogHelper
    {
        /// <summary>
        /// 对话框（同上，在界面线程显示，关闭时完成）；onCreated 在显示前拿到对话框的内容
        /// </summary>
        public static Task<ShowDialogResult> ShowDialogAsync(string msg, ShowButtonFlag showButtonFlag, string okButtonText,
            string cancelButtonText, Window owner, string topic, Action<DialogViewModel> onCreated)
        {
            var model = new DialogViewModel { Title = topic, Message = msg, InteractiveType = DailogInteractiveType.InterActive };
            onCreated?.Invoke(model);
            return Application.Current.Dispatcher.InvokeAsync(() => ShowDialog(msg, showButtonFlag, okButtonText, cancelButtonText, owner, topic, model)).Task;
        }
    }
}
