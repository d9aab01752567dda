/*
 * Shares one SystemEvents.SessionSwitch subscription among any number of lock and unlock
 * callbacks. The event is hooked when the first callback registers and unhooked when the last is
 * removed. A lock guards the list because the event may arrive on another thread.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Common.CommonLibrary
{
    public static class ToolClassHelper
    {
        private static readonly List<Action<bool>> SessionLockActions = new List<Action<bool>>();

        /// <summary>
        /// 监听会话锁屏（true）与解锁（false）
        /// </summary>
        public static void SessionLockMonitor(Action<bool> action)
        {
            lock (SessionLockActions)
            {
                // The same action added twice is stored twice, so it is called twice and must be
                // removed twice.
                if (SessionLockActions.Count == 0) SystemEvents.SessionSwitch += SessionSwitch;
                SessionLockActions.Add(action);
            }
        }

        public static void RemoveSessionLockMonitor(Action<bool> action)
        {
            lock (SessionLockActions)
            {
                if (SessionLockActions.Remove(action) && SessionLockActions.Count == 0) SystemEvents.SessionSwitch -= SessionSwitch;
            }
        }

        private static void SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Other reasons, such as logon, logoff or remote connect, are ignored.
            if (e.Reason != SessionSwitchReason.SessionLock && e.Reason != SessionSwitchReason.SessionUnlock) return;
            Action<bool>[] actions;
            // Callbacks run on a copy taken under the lock and are called outside it, so a
            // callback may add or remove monitors without deadlocking.
            lock (SessionLockActions) actions = SessionLockActions.ToArray();
            foreach (var action in actions) action(e.Reason == SessionSwitchReason.SessionLock);
        }
    }
}
