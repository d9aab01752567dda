/*
 * A fluent interface for a mixed-stream transcode. Each setter takes a delegate or a configuration
 * action and returns the builder, so calls chain; the two Task methods then apply or stop the mix
 * and report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MicroLecturerLive.Models;

namespace MicroLecturerLive.IServices
{
    /// <summary>
    /// 直播混流：逐步设定参数，再更新或停止混流
    /// </summary>
    public interface IMixTranCodeBuilder
    {
        IMixTranCodeBuilder SetRoomId(Func<int> roomId);
        IMixTranCodeBuilder BuilderOutputParams(Action<MixOutputParams> build);
        IMixTranCodeBuilder BuilderEncodeParams(Action<MixEncodeParams> build);
        IMixTranCodeBuilder BuilderLayoutParams(Action<MixLayoutParams> build);
        IMixTranCodeBuilder BuilderPresetLayout(Func<List<PresetLayoutConfigModel>> presetLayout);
        Task<bool> UpdateMixTranCode();
        Task<bool> StopMixTranCode();
    }
}
