/*
 * Holds the annotation tool state for the extended screen: the cursor status, pen colour, line
 * width and which popup (pen types or clear screen) is open. Toolbar commands and
 * PenShotKeyHelper's StatusChanged event both end in SetStatus. SetStatus records the status and
 * sends TouchDown to the extended screen for pen and eraser, or TouchUp for the cursor. The event
 * subscription lasts from Loaded to CloseCompleted, and closing also sends a final TouchUp.
 */
using System.Windows.Input;
using DoubleScreenTransferModel;
using Mvvm.Common;
using Mvvm.Common.Commands;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Enum;
using SolreVia.ViewModel.ControlModel;

namespace SolreVia.ViewModel.DoubleScreen
{
    /// <summary>
    /// 扩展显示屏 标注 模拟器 相关的功能 模型
    /// </summary>
    public class ExScreenInkViewModel : ViewModelBase, IViewModel, IModelLoaded, IModelCloseCompleted
    {
        private PencilColorType _colorType;

        public bool IsShowClearScreen
        {
            get { return _isShowClearScreen; }
            set { SetProperty(ref _isShowClearScreen, value); }
        }

        private bool _isShowPenType;
        private bool _isShowClearScreen;

        public bool IsShowPenType
        {
            get { return _isShowPenType; }
            set { SetProperty(ref _isShowPenType, value); }
        }

        public CursorStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public CursorStatus PreviousStatus { get; set; } //用于记录橡皮擦之前的状态

        public PencilColorType ColorType
        {
            get { return _colorType; }
            set { SetProperty(ref _colorType, value); }
        }

        public PencilLineType LineType
        {
            get { return _lineType; }
            set { SetProperty(ref _lineType, value); }
        }

        public BubbleControlModel BubbleModel { get; } = new BubbleControlModel();
        private PencilLineType _lineType = PencilLineType.Medium;
        private CursorStatus _status = CursorStatus.Cursor;

        public ICommand ChangeLineCommand { get; set; }
        public ICommand ChangeColorCommand { get; set; }
        public ICommand ChangeCursorStatusCommand { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            ChangeLineCommand = new DelegateCommand<PencilLineType>(ChangeLine);
            ChangeColorCommand = new DelegateCommand<PencilColorType>(ChangeColor);
            ChangeCursorStatusCommand = new DelegateCommand<CursorStatus>(ChangeCursorStatus);
        }

        /// <summary>
        /// Handles PenShotKeyHelper.StatusChanged. It goes straight to SetStatus and skips the
        /// popup toggling that ChangeCursorStatus performs for toolbar clicks.
        /// </summary>
        private void InstanceOnStatusChanged(CursorStatus status)
        {
            SetStatus(status);
        }


        private void ChangeCursorStatus(CursorStatus status)
        {
            // Clicking Pen or Eraser toggles its own popup and closes the other; ClearScreen
            // closes both; any other status leaves both as they are.
            switch (status)
            {
                case CursorStatus.Pen:
                    IsShowPenType = !IsShowPenType;
                    IsShowClearScreen = false; //隐藏清空
                    break;
                case CursorStatus.Eraser:
                    IsShowClearScreen = !IsShowClearScreen;
                    IsShowPenType = false; //隐藏类型
                    break;
                case CursorStatus.ClearScreen:
                    IsShowClearScreen = false;
                    IsShowPenType = false;
                    break;
            }

            SetStatus(status);
        }

        public void SetStatus(CursorStatus status)
        {
            // The old status is saved before it is overwritten, so PreviousStatus holds the tool
            // in use just before the eraser. Choosing Eraser twice in a row stores Eraser itself.
            if (status == CursorStatus.Eraser)
            {
                PreviousStatus = Status;
            }

            Status = status;
            // ClearScreen, and any status not listed, sends no message, so the extended screen
            // keeps its last touch state.
            switch (status)
            {
                case CursorStatus.Pen:
                case CursorStatus.Eraser:
                    ExScreenMessageTransfer.GetInstance().SendMessage(new MessageInfo
                        { Type = MessageType.TouchDown });
                    break;
                case CursorStatus.Cursor:
                    ExScreenMessageTransfer.GetInstance().SendMessage(new MessageInfo
                        { Type = MessageType.TouchUp });
                    break;
            }
        }

        private void ChangeColor(PencilColorType colorType)
        {
            // Choosing a colour here, or a width in ChangeLine, closes the clear-screen popup but
            // leaves the pen-type popup open.
            IsShowClearScreen = false;
            ColorType = colorType;
        }

        private void ChangeLine(PencilLineType lineType)
        {
            IsShowClearScreen = false;
            LineType = lineType;
        }

        public void Loaded()
        {
            PenShotKeyHelper.Instance.StatusChanged += InstanceOnStatusChanged;
        }

        public void CloseCompleted()
        {
            PenShotKeyHelper.Instance.StatusChanged -= InstanceOnStatusChanged;
            // Sent on close so the extended screen is not left in a touch-down state after this
            // view goes away.
            ExScreenMessageTransfer.GetInstance().SendMessage(new MessageInfo { Type = MessageType.TouchUp });
        }
    }
}
