/*
 * A plain window that hosts one H5 page, handing its H5 control and URL to the given bound object.
 */
using System.Windows;
using MicroLecturerLive.View.BoundObjects;
using Common.ServiceLocator;
using MicroLecturerLive.IServices;
using Common.Log;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel;
using Common.Mvvm.Extensions;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// LiveNormalH5View.xaml 的交互逻辑
    /// </summary>
    public partial class LiveNormalH5View : Window
    {
        private readonly LiveBoundObject _boundObject;

        public LiveNormalH5View(LiveBoundObject boundObject,string url)
        {
            _boundObject = boundObject;
            InitializeComponent();
            // Runs after InitializeComponent, which creates the H5Control it needs.
            boundObject.Init(H5Control, url);
        }
    }
}
