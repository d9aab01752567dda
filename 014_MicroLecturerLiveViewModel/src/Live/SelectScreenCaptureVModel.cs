using Common.Mvvm;
using Common.Mvvm.Model;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 选择屏幕分享源的窗口
    /// </summary>
    public class SelectScreenCaptureVModel : VModelBase, IViewClose
    {
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
    }
}
