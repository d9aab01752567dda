/*
 * Loads a web address for one classroom function. Loaded shows a loading indicator and requests a
 * URL built from the constructor's type and the current access token. It then either sets Url for
 * the view or sets IsLoadError. GetUrl turns every failure, whether a non-success status or an
 * exception, into null, so Loaded only has to test for an empty result.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Model.JsonBase;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Mvvm.Common;
using Newtonsoft.Json;
using SolreVia.Common;

namespace SolreVia.ViewModel
{
    public class DrarerenClassRoomViewModel : ViewModelBase, IModelLoaded,IModelLoading
    {
        /// <summary>
        /// Values for the type argument; ClassRoomAssessPanelModel passes the same text as
        /// ExcitationKey.
        /// </summary>
        public const string AttendanceKey = "attendance";
        public const string ExcitationKey = "excitation";
        private string _url;
        private readonly string _type;
        private bool _isLoadError;
        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public bool IsLoadError
        {
            get { return _isLoadError; }
            set { SetProperty(ref _isLoadError, value); }
        }

        public LoadingModel LoadingModel { get; } = new LoadingModel();

        public DrarerenClassRoomViewModel(string type,string title)
        {
            _type = type;
            Title = title;
        }

        public async void Loaded()
        {
            LoadingModel.ShowLoading("加载中......");
            string result = await GetUrl();
            // GetUrl catches its own exceptions, so HideLoading is reached on every path.
            LoadingModel.HideLoading();
            if (string.IsNullOrEmpty(result))
            {
                IsLoadError = true;
                return;
            }
            this.Url = result;
        }

        private async Task<string> GetUrl()
        {
            try
            {
                AbstractServiceBase service = AutofacLocator.Current.Resolve<AbstractServiceBase>();

                string json = await SolreVia.Common.WebRequestHelper.GetWebService(Constant.RedirectUrl +
                                                                   $"/comms/microLecturer/drareren/{_type}?access_token={service.GetToken()}");

                // If deserializing yields null, reading Status throws and the catch below also
                // returns null.
                JsonResponseResultBase<string> result = json.JsonDeserializeObject<JsonResponseResultBase<string>>();
                if (result.Status == CourseDesign.Model.JsonBase.ResponseStatus.Success)
                {
                    return result.Result;
                }
                LogHelper.Info(json);
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return null;
            }
        }
    }
}
