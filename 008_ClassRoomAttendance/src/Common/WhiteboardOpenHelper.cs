using System;
using System.Windows;
using RalneNix;

namespace ClassRoomAttendance.Common
{
    class WhiteboardOpenHelper
    {
        private Window _window;

        public WhiteboardOpenHelper()
        {
           RalneNixHelper.WhiteboardOpenStatusChanged += WhiteboardOpenStatusChanged;
        }

        public void SetWindow(Window window)
        {
            if (_window == window) return;
            if (_window != null)
            {
                _window.Closed -= WindowOnClosed;
            }
            _window = window;

            _window.Closed += WindowOnClosed;
            WhiteboardOpenStatusChanged(RalneNixHelper.IsWhiteBordOpen);
        }

        private void WindowOnClosed(object sender, EventArgs e)
        {
            RalneNixHelper.WhiteboardOpenStatusChanged -= WhiteboardOpenStatusChanged;
            if (_window == null) return;
            _window.Closed -= WindowOnClosed;
            _window = null;
        }

        private void WhiteboardOpenStatusChanged(bool isOpen)
        {
            if (_window == null) return;
            _window.Topmost = isOpen;
        }
    }
}
