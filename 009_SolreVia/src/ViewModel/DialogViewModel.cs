/*
 * Holds the title, body text, two button captions and their visibility flags for a two-choice
 * dialog, each raised through SetProperty so bindings update. Initialize creates TrueCommand and
 * FalseCommand. Each command records its outcome in CloseResult and then asks CloseModel to close.
 * CloseResult has a private setter and is set only by those two commands, so it stays null when
 * the dialog is closed any other way.
 */
using System.Windows.Input;
using Mvvm.Common;
using Mvvm.Common.Commands;

namespace SolreVia.ViewModel
{
    /// <summary>
    /// 对话框Model
    /// </summary>
    public class DialogViewModel : ViewModelBase, IModelClose
    {
        #region 字段
        private string _title;
        private string _text;
        private string _trueStr;
        private string _falseStr;
        private bool _showTrue;
        private bool _showFalse;
        /// <summary>
        /// 关闭时的结果
        /// </summary>
        public bool? CloseResult { get; private set; }
        #endregion
        #region 属性通知
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
        /// <summary>
        /// true字符串
        /// </summary>
        public string TrueStr
        {
            get => _trueStr;
            set => SetProperty(ref _trueStr, value);
        }
        /// <summary>
        /// false字符串
        /// </summary>
        public string FalseStr
        {
            get => _falseStr;
            set => SetProperty(ref _falseStr, value);
        }

        /// <summary>
        /// 显示true按钮
        /// </summary>
        public bool ShowTrue
        {
            get => _showTrue;
            set => SetProperty(ref _showTrue, value);
        }
        /// <summary>
        /// 显示false按钮
        /// </summary>
        public bool ShowFalse
        {
            get => _showFalse;
            set => SetProperty(ref _showFalse, value);
        }
        /// <summary>
        /// close接口
        /// </summary>
        public CloseModel CloseModel { get; } = new CloseModel();

        /// <summary>
        /// True命令
        /// </summary>
        public ICommand TrueCommand { get; set; }

        /// <summary>
        /// False命令
        /// </summary>
        public ICommand FalseCommand { get; set; }
        #endregion
        #region 初始化
        /// <summary>
        /// TrueCommand and FalseCommand are assigned only here, after base.Initialize, so they
        /// remain null until Initialize has run.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            TrueCommand = new DelegateCommand(TrueClose);
            FalseCommand = new DelegateCommand(FalseClose);
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Sets CloseResult before calling Close, so code that reacts to the close can already read
        /// the outcome.
        /// </summary>
        private void FalseClose()
        {
            CloseResult = false;
            CloseModel.Close();
        }
        /// <summary>
        /// Mirrors FalseClose with a true result; the same order of setting CloseResult before
        /// Close applies.
        /// </summary>
        private void TrueClose()
        {
            CloseResult = true;
            CloseModel.Close();
        }
        #endregion

    }
}
