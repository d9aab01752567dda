/*
 * Keeps one tracked window topmost exactly while the whiteboard is open. When that window closes,
 * tracking returns to the most recently replaced window still open. SetWindow pushes the outgoing
 * window onto _previousWindows and WindowOnClosed pops the last entry. The static
 * WhiteboardOpenStatusChanged subscription is dropped once no tracked window remains.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RalneNix;

namespace ClassRoomAttendance.Common
{
    class WhiteboardOpenHelper
    {
        private Window _window;
        private readonly List<Window> _previousWindows = new List<Window>();

        public WhiteboardOpenHelper()
        {
           // The constructor subscribes immediately; SetWindow removes before adding, so the
           // handler stays attached only once.
           RalneNixHelper.WhiteboardOpenStatusChanged += WhiteboardOpenStatusChanged;
        }

        public void SetWindow(Window window)
        {
            if (_window == window) return;
            if (_window != null)
            {
                // Removes the incoming window from the history so it is not both current and
                // stacked, then pushes the outgoing window onto the end.
                _previousWindows.Remove(window);
                _previousWindows.Add(_window);
            }
            _window = window;

            _window.Closed -= WindowOnClosed;
            _window.Closed += WindowOnClosed;
            RalneNixHelper.WhiteboardOpenStatusChanged -= WhiteboardOpenStatusChanged;
            RalneNixHelper.WhiteboardOpenStatusChanged += WhiteboardOpenStatusChanged;
            // Applies the current whiteboard state at once instead of waiting for the next change.
            WhiteboardOpenStatusChanged(RalneNixHelper.IsWhiteBordOpen);
        }

        private void WindowOnClosed(object sender, EventArgs e)
        {
            // A closing window from the history is simply dropped; only closing the current one
            // promotes another. Example: history [A], current B; closing B makes A current and
            // applies the whiteboard state to it.
            var closed = sender as Window;
            if (closed != null) closed.Closed -= WindowOnClosed;
            _previousWindows.Remove(closed);
            if (_window == null || closed != _window) return;
            _window = null;
            if (_previousWindows.Count > 0)
            {
                var previous = _previousWindows[_previousWindows.Count - 1];
                _previousWindows.Remove(previous);
                SetWindow(previous);
                return;
            }
            RalneNixHelper.WhiteboardOpenStatusChanged -= WhiteboardOpenStatusChanged;
        }

        private void WhiteboardOpenStatusChanged(bool isOpen)
        {
            if (_window == null) return;
            _window.Topmost = isOpen;
        }
    }
}
