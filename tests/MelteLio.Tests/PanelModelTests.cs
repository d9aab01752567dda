/*
 * Covers the panel usage limits, the panel models and two view models. The constructor points
 * XDG_CONFIG_HOME at a fresh temp folder, so on Unix ApplicationData, where the usage services
 * keep allUser.json and per-user files, resolves inside it; Dispose restores the variable and
 * deletes the folder. LogIn builds a new Autofac container and sets the login JSON for a given
 * user, which the per-user service and DrarerenClassRoomViewModel then read. Tests whose results
 * arrive later poll with a bounded loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Newtonsoft.Json;
using SolreVia;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.ViewModel;
using SolreVia.ViewModel.DoubleScreen;
using SolreVia.ViewModel.PanelModel;
using SolreVia.ViewModel.PanelModel.Decorator;
using SolreVia.ViewModel.PanelModel.UsedCalcService;
using Xunit;

namespace MelteLio.Tests
{
    public class PanelModelTests : IDisposable
    {
        readonly string _home = Path.Combine(Path.GetTempPath(), "melte-panel-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can restore it; it may be null when the variable was unset.
        /// </summary>
        readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public PanelModelTests()
        {
            Directory.CreateDirectory(_home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// A minimal panel model that records each Open argument in order, so a test can see which
        /// model received a call.
        /// </summary>
        class RecordingPanel : AbstractPanelModel
        {
            public override PanelType PanelType => PanelType.ClassRoomAttendance;
            public List<object> Opened { get; } = new List<object>();
            public override void Open(object param) => Opened.Add(param);
        }

        static LoginInfo LogIn(string userId)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<LoginInfo>().SingleInstance();
            // Any request for AbstractServiceBase gets a DefaultServiceClient over the same
            // LoginInfo singleton.
            builder.Register(c => new DefaultServiceClient(null, c.Resolve<LoginInfo>())).As<AbstractServiceBase>();
            AutofacLocator.Current = builder.Build();
            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            // The token is "t-" plus the user id, for example "t-u1", which later appears as
            // access_token in the request URL.
            loginInfo.Param = ("{\"token\":\"t-" + userId + "\",\"userInfo\":{\"id\":\"" + userId + "\"}}").JsonDeserializeObject<LoginResultParam>();
            return loginInfo;
        }

        /// <summary>
        /// Searches the whole ApplicationData tree for a file ending with the name; Single throws
        /// unless exactly one matches, which the fresh folder per test instance makes possible.
        /// </summary>
        static string UsedFile(string name) =>
            Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)), "*", SearchOption.AllDirectories)
                .Single(f => f.EndsWith(name));

        [Fact]
        public void TimeLimitCountsOnlyTheDaysSinceThePanelJoined()
        {
            var service = new TimeLimitService(30);
            // Before anything is saved, the read succeeds and reports no first-use time and not
            // used.
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAssess, out var first, out var isUsed));
            Assert.Null(first);
            Assert.False(isUsed);

            // Saving sets FirstUsedTime, but the panel still counts as not used until the limit
            // passes.
            Assert.True(service.SavePanelUsed(PanelType.ClassRoomAssess, out var info));
            Assert.NotNull(info.FirstUsedTime);
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAssess, out first, out isUsed));
            // Compared as text to the second, because the file keeps only whole seconds.
            Assert.Equal(info.FirstUsedTime?.ToString("yyyy-MM-dd HH:mm:ss"), first?.ToString("yyyy-MM-dd HH:mm:ss")); // the file keeps seconds
            Assert.False(isUsed);

            var file = UsedFile("allUser.json");
            var infos = file.JsonDeserializeObjectFromFile<List<PanelUsedInfo>>();
            // Moving JoinTime 31 days back, past the 30-day limit, makes the same service report
            // the panel as used.
            infos.Single().JoinTime = DateTime.Now.AddDays(-31);
            infos.JsonSerializeObjectToFile(file);
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAssess, out _, out isUsed));
            Assert.True(isUsed);
        }

        [Fact]
        public void UserLimitMarksTheFeatureUsedForThatUserOnly()
        {
            LogIn("u1");
            var service = new UserAndTimeLimitService(30);
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAttendance, out _, out var isUsed));
            Assert.False(isUsed);
            // Under the per-user limit, saving marks the feature used at once, unlike the
            // time-only limit.
            Assert.True(service.SavePanelUsed(PanelType.ClassRoomAttendance, out _));
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAttendance, out _, out isUsed));
            Assert.True(isUsed);
            // The record goes into a file named after the user id.
            Assert.Contains("\"panelType\"", File.ReadAllText(UsedFile("u1.json")));

            // Logging in as u2 swaps the container; the service built earlier now reports not
            // used, so it looks up the user on each call, not once at construction.
            LogIn("u2");
            Assert.True(service.TryReadPanelIsUsed(PanelType.ClassRoomAttendance, out _, out isUsed));
            Assert.False(isUsed);
        }

        [Fact]
        public void UnreadableUsedFileReportsFailureAndNotUsed()
        {
            var service = new TimeLimitService(30);
            // The first read is expected to create allUser.json, which UsedFile then finds and
            // overwrites with text that isn't JSON.
            service.TryReadPanelIsUsed(PanelType.More, out _, out _);
            File.WriteAllText(UsedFile("allUser.json"), "{not json");
            // Unreadable content makes the read return false, with a null time and not used.
            Assert.False(service.TryReadPanelIsUsed(PanelType.More, out var first, out var isUsed));
            Assert.Null(first);
            Assert.False(isUsed);
            // Saving over unreadable content also fails and gives a null info.
            Assert.False(service.SavePanelUsed(PanelType.More, out var info));
            Assert.Null(info);
        }

        [Fact]
        public void ExchangeOpensTheModelItsPredicatePicks()
        {
            var drareren = new RecordingPanel();
            var lecturer = new RecordingPanel { Content = "考勤", ToolTip = "课堂考勤" };
            bool isDrareren = true;
            // The predicate is checked on each Open. Content comes from the lecturer model even
            // while the predicate picks drareren, whose Content is unset.
            var panel = new ExchangePanelModel(() => isDrareren, drareren, lecturer);
            Assert.Equal("考勤", panel.Content);
            Assert.Equal(PanelType.ClassRoomAttendance, panel.PanelType);

            panel.OpenCommand.Execute("p1");
            // Flipping the flag between the two commands sends each argument to a different model.
            isDrareren = false;
            panel.OpenCommand.Execute("p2");

            Assert.Equal(new object[] { "p1" }, drareren.Opened);
            Assert.Equal(new object[] { "p2" }, lecturer.Opened);
        }

        [Fact]
        public void AttendanceCloseHintAnswersAndClosesItsWindow()
        {
            var model = new DrarerenClassRoomAttendanceCloseHintViewModel();
            int closed = 0;
            model.CloseModel.CloseRequest += () => closed++;
            // Both commands raise CloseRequest once each: Save leaves IsTrue true and NotSave
            // leaves it false, so closed ends at 2.
            model.SaveCommand.Execute(null);
            Assert.True(model.IsTrue);
            model.NotSaveCommand.Execute(null);
            Assert.False(model.IsTrue);
            Assert.Equal(2, closed);
        }

        [Fact]
        public async Task DrarerenClassRoomLoadsItsPageAddressWithTheUsersToken()
        {
            LogIn("u1");
            // Replies are dequeued in request order: the first request gets status 0 with a page
            // URL, the second status 1 with a message.
            var replies = new Queue<string>(new[] { "{\"status\":0,\"result\":\"http://h5.test/attendance\"}", "{\"status\":1,\"message\":\"无权限\"}" });
            using (var server = new LoopbackServer(r => (200, Encoding.UTF8.GetBytes(replies.Dequeue()), null)))
            {
                // RedirectUrl is the base that the view model's service request goes to.
                Constant.RedirectUrl = server.Address;
                var model = new DrarerenClassRoomViewModel("attendance", "课堂考勤");
                model.Loaded();
                // Polls for up to 100 × 50 ms = 5 s until Url is set.
                for (int i = 0; i < 100 && model.Url == null; i++) await Task.Delay(50);
                Assert.Equal("http://h5.test/attendance", model.Url);
                Assert.False(model.IsLoadError);
                Assert.False(model.LoadingModel.IsLoading);
                // The path is built from the type "attendance", with the token "t-u1" that LogIn
                // set.
                Assert.Equal("/comms/microLecturer/drareren/attendance?access_token=t-u1", server.Requests.Single().Url.PathAndQuery);

                var denied = new DrarerenClassRoomViewModel("excitation", "课堂激励");
                denied.Loaded();
                for (int i = 0; i < 100 && !denied.IsLoadError; i++) await Task.Delay(50);
                // A status 1 reply sets IsLoadError and leaves Url null.
                Assert.True(denied.IsLoadError);
                Assert.Null(denied.Url);
            }
        }

        [Fact]
        public void ExScreenInkToolbarShowsOnePanelAtATime()
        {
            var model = new ExScreenInkViewModel { IsShowPenType = true, IsShowClearScreen = true };
            // Choosing a color hides the clear-screen panel but leaves the pen type panel showing.
            model.ChangeColorCommand.Execute(PencilColorType.Red);
            Assert.Equal(PencilColorType.Red, model.ColorType);
            Assert.False(model.IsShowClearScreen);
            Assert.True(model.IsShowPenType);

            // Switching the cursor to ClearScreen hides the pen type panel, so only one panel
            // shows at a time.
            model.ChangeCursorStatusCommand.Execute(CursorStatus.ClearScreen);
            Assert.Equal(CursorStatus.ClearScreen, model.Status);
            Assert.False(model.IsShowPenType);
        }
    }
}
