/*
 * Hosts the H5 participant page: Init builds the page URL from the configured base and hands it,
 * with the H5 control, to the bound object.
 */
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.View.BoundObjects;
using MicroLecturerLive.ViewModel.LiveUser;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// LiveJoinUserView.xaml 的交互逻辑
    /// </summary>
    public partial class LiveJoinUserView : Window
    {
        private readonly LiveJoinUserBoundObject _boundObject;
        private readonly IConfigService _configService;
        public LiveJoinUserView(LiveJoinUserBoundObject boundObject,IConfigService configService)
        {
            _boundObject = boundObject;
            _configService = configService;
            InitializeComponent();
        }

        public void Init(bool isLive,string liveId)
        {
            // For a class, the id is appended as the classId query value, so liveId "42" gives
            // base + "/#/class/audit?classId=42"; when isLive is true the id is ignored.
            var url = _configService.GetConfig().H5Url + (isLive ? "/#/live" : "/#/class/audit?classId="+liveId);
            Title = isLive ? "直播教学" : "参与人管理";
            _boundObject.Init(H5Control, url);
        }
    }
}
