/*
 * Collects the parameters for a live-stream mix transcode and sends them to the service as JSON.
 * SetRoomId and BuilderPresetLayout store delegates that run only when a request is sent, so each
 * post carries the values current at that moment. The three Builder*Params methods apply the
 * caller's action to parameter objects that the builder owns. UpdateMixTranCode posts the room,
 * output, encode and layout parameters and the preset layout to live/mix-transcode, while
 * StopMixTranCode posts just the room id to live/mix-transcode/stop. Both report success through
 * Post.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Common.Model.JsonBase;
using Common.ServiceWeb;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models;

namespace MicroLecturerLive.Services
{
    /// <summary>
    /// 直播混流（live/mix-transcode）：记下房间、输出、编码、布局与画面，更新时整体提交；停止时只提交房间
    /// </summary>
    public class MixTranCodeBuilder : IMixTranCodeBuilder
    {
        private readonly AbstractServiceBase _serviceClient;
        /// <summary>
        /// UpdateMixTranCode calls this without a null check, so SetRoomId must run before it or
        /// the call throws NullReferenceException; StopMixTranCode checks for null first.
        /// </summary>
        private Func<int> _roomId;
        private readonly MixOutputParams _output = new MixOutputParams();
        private readonly MixEncodeParams _encode = new MixEncodeParams();
        private readonly MixLayoutParams _layout = new MixLayoutParams();
        private Func<List<PresetLayoutConfigModel>> _presetLayout;

        public MixTranCodeBuilder(AbstractServiceBase serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public IMixTranCodeBuilder SetRoomId(Func<int> roomId)
        {
            _roomId = roomId;
            return this;
        }

        /// <summary>
        /// Each call edits the same instance, so settings from earlier calls stay unless the new
        /// action overwrites them; the encode and layout builders work the same way.
        /// </summary>
        public IMixTranCodeBuilder BuilderOutputParams(Action<MixOutputParams> build)
        {
            build(_output);
            return this;
        }

        public IMixTranCodeBuilder BuilderEncodeParams(Action<MixEncodeParams> build)
        {
            build(_encode);
            return this;
        }

        public IMixTranCodeBuilder BuilderLayoutParams(Action<MixLayoutParams> build)
        {
            build(_layout);
            return this;
        }

        public IMixTranCodeBuilder BuilderPresetLayout(Func<List<PresetLayoutConfigModel>> presetLayout)
        {
            _presetLayout = presetLayout;
            return this;
        }

        public Task<bool> UpdateMixTranCode()
        {
            // presetLayoutConfig is serialized as null when BuilderPresetLayout was never called.
            return Post("live/mix-transcode", new
            {
                roomId = _roomId(),
                outputParams = _output,
                encodeParams = _encode,
                layoutParams = _layout,
                presetLayoutConfig = _presetLayout?.Invoke()
            });
        }

        public Task<bool> StopMixTranCode()
        {
            // 没有房间（观众不混流）：没有要停止的
            if (_roomId == null) return Task.FromResult(false);
            return Post("live/mix-transcode/stop", new { roomId = _roomId() });
        }

        private async Task<bool> Post(string method, object body)
        {
            var response = await _serviceClient.PostJson<JsonResponseBase>(method, body.JsonSerializeObject());
            // A null response or any status other than 200 gives false.
            return response != null && (int)response.Status == 200;
        }
    }
}
