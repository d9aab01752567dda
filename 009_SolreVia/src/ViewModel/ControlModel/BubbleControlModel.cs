/*
 * View model behind the bubble hint. Show records a cursor status and derives the matching hint
 * text: Pen and Eraser each get their own message, and every other status, ClearScreen included,
 * falls back to the mouse message.
 */
using SolreVia.Enum;

namespace SolreVia.ViewModel.ControlModel
{
    public class BubbleControlModel : Mvvm.Common.ViewModelBase
    {
        private CursorStatus _status = CursorStatus.Cursor;

        public CursorStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private string _bubbleText;

        public string BubbleText
        {
            get { return _bubbleText; }
            set { SetProperty(ref _bubbleText, value); }
        }

        public void Show(CursorStatus status)
        {
            // Status is set before BubbleText, so anything bound to the status sees the change
            // before the text updates.
            Status = status;
            BubbleText = GetBubbleTest(status);
        }

        private string GetBubbleTest(CursorStatus status)
        {
            switch (status)
            {
                case CursorStatus.Pen:
                    return "已切换为书写笔";
                case CursorStatus.Eraser:
                    return "已切换为橡皮擦";
                default:
                    return "已切换为鼠标";
            }
        }
    }
}
