/*
 * Sorts live user entries for a list: first by user name, ignoring case under the current culture,
 * then by ImId compared ordinally to break ties.
 */
using System;
using System.Collections.Generic;
using MicroLecturerLive.Models.Live;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    /// <summary>
    /// 默认的登录用户列表排序
    /// </summary>
    public class DefaultLiveUserComparer: IComparer<LiveUserInfo>
    {
        public static DefaultLiveUserComparer Default { get; } = new DefaultLiveUserComparer();

        public int Compare(LiveUserInfo x, LiveUserInfo y)
        {
            // A null entry or a null name counts as null here, and string.Compare sorts null
            // before any non-null value.
            var compareResult = string.Compare(x?.UserName, y?.UserName, StringComparison.CurrentCultureIgnoreCase);
            if (compareResult == 0)
            {
                compareResult = string.CompareOrdinal(x?.ImId, y?.ImId);
            }

            return compareResult;
        }
    }


}
