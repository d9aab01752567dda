/*
 * Calls the live endpoints through an injected AbstractServiceBase. Queries GET a
 * JsonResponseResultBase<T> and return its Result, and commands POST their body as JSON. Each
 * reply passes through the same check: non-null with Status 200. A failed reply comes back as null
 * for queries and as false for commands and GetIsAudit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Common.IM.Enums;
using Common.Model.JsonBase;
using Common.ServiceWeb;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.LikeLiveUpload;
using MicroLecturerLive.Models.Live;

namespace MicroLecturerLive.Services
{
    /// <summary>
    /// 直播业务接口（live/...），返回 status 200 为成功
    /// </summary>
    public class LiveService : ILiveService
    {
        private readonly AbstractServiceBase _serviceClient;

        public LiveService(AbstractServiceBase serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public async Task<LiveInfo> GetLiveInfo(string liveId)
        {
            var response = await _serviceClient.Get<JsonResponseResultBase<LiveInfo>>("live/" + liveId);
            // A null or non-200 reply yields null, so callers can't tell a missing live from a
            // failed request.
            return IsSuccess(response) ? response.Result : null;
        }

        public Task<bool> StartLive(string liveId)
        {
            return Post("live/start", new { id = liveId });
        }

        public Task<bool> StopLive(string liveId)
        {
            return Post("live/stop", new { id = liveId });
        }

        public async Task<List<LiveUserInfo>> GetLiveUserList(string liveId, string imId = null)
        {
            var table = new Hashtable { { "liveId", liveId } };
            // imId is added to the parameter table only when non-empty, so null or "" fetches
            // every participant.
            if (!imId.IsNullOrEmpty())
                table["imId"] = imId;
            var response = await _serviceClient.Get<JsonResponseResultBase<List<LiveUserInfo>>>("live/users", table);
            return IsSuccess(response) ? response.Result : null;
        }

        public async Task<PlatformType?> GetUserPlatformType(string groupId, string imId)
        {
            var response = await _serviceClient.Get<JsonResponseResultBase<PlatformType?>>("live/platform",
                new Hashtable { { "groupId", groupId }, { "imId", imId } });
            // Null covers both a failed call and a server result that is itself null.
            return IsSuccess(response) ? response.Result : null;
        }

        public async Task<bool> GetIsAudit(string liveId)
        {
            var response = await _serviceClient.Get<JsonResponseResultBase<bool>>("live/audit", new Hashtable { { "liveId", liveId } });
            // False both when no sign-up awaits audit and when the call fails.
            return IsSuccess(response) && response.Result;
        }

        public Task<bool> UpdateStudyRecord(StudentStudyRecord record)
        {
            return Post("live/study-record", record);
        }

        public Task<bool> UploadLiveVideo(LiveVideoUploadInfo info)
        {
            return Post("live/video", info);
        }

        private async Task<bool> Post(string method, object body)
        {
            // The body is serialized to a JSON string first, and the reply is read only for its
            // status; any data it carries is ignored.
            return IsSuccess(await _serviceClient.PostJson<JsonResponseBase>(method, body.JsonSerializeObject()));
        }

        private static bool IsSuccess(JsonResponseBase response)
        {
            // Status is cast to int and compared with 200, so any other code, including 201,
            // counts as unsuccessful.
            return response != null && (int)response.Status == 200;
        }
    }
}
