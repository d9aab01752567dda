// Stand-in for MouseKeyHook's global hook: no OS mouse hook is installed, so no drag is ever reported.
using global::System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public interface IMouseEvents
    {
        event MouseEventHandler MouseDragStarted;
        event MouseEventHandler MouseDragFinished;
    }

    public static class Hook
    {
        public static IMouseEvents GlobalEvents()
        {
            return new GlobalMouseEvents();
        }

        private class GlobalMouseEvents : IMouseEvents
        {
            public event MouseEventHandler MouseDragStarted;
            public event MouseEventHandler MouseDragFinished;
        }
    }
}
