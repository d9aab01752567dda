/*
 * Records one upload window together with the platforms currently sending files to it, so the
 * window is released only when the last of them leaves. The platform list changes only under the
 * record's own lock.
 */
using System.Collections.Generic;
using Common.IM.Enums;
using Common.Model.PluginsModel.MobileControl;

namespace MobileControl.Function.FileUpload
{
    internal class UploadingTarget
    {
        private readonly IUploadTarget _target;

        private object _lock = new object();

        private readonly List<PlatformType> _platformTypes = new List<PlatformType>();

        public UploadingTarget(IUploadTarget target)
        {
            _target = target;
        }

        /// <summary>
        /// 上传目标
        /// </summary>
        public IUploadTarget Target => _target;

        /// <summary>
        /// 绑定的终端
        /// </summary>
        public IReadOnlyCollection<PlatformType> PlatformTypes
        {
            get
            {
                // Returns an array copy, so callers may loop over it while RemovePlatform changes
                // the list.
                lock (_lock)
                {
                    return _platformTypes.ToArray();
                }
            }
        }

        /// <summary>
        /// 添加绑定的终端
        /// </summary>
        /// <param name="platformType"></param>
        public void AddPlatform(PlatformType platformType)
        {
            lock (_lock)
            {
                _platformTypes.Add(platformType);
            }
        }

        /// <summary>
        /// 移除指定的终端，若返回0，则说明没有终端绑定该上传了
        /// </summary>
        /// <param name="platformType"></param>
        /// <returns>当前绑定的终端数量</returns>
        public int RemovePlatform(PlatformType platformType)
        {
            lock (_lock)
            {
                // Removes one occurrence; removing an absent platform leaves the list unchanged
                // and just reports the count.
                _platformTypes.Remove(platformType);
                return _platformTypes.Count;
            }
        }
    }
}
