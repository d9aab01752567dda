/*
 * Backs a two-button close prompt. Each command records the choice in IsTrue and then closes the
 * window through CloseModel, so the answer can be read once the window has gone.
 */
using Mvvm.Common;
using System.Windows.Input;
using Mvvm.Common.Commands;

namespace SolreVia.ViewModel
{
    /// <summary>
    /// 平台环境中关闭窗口的提示
    /// </summary>
    public class DrarerenClassRoomAttendanceCloseHintViewModel : ViewModelBase, IModelClose
    {
        public ICommand SaveCommand { get; set; }
        public ICommand NotSaveCommand { get; set; }

        /// <summary>
        /// Stays null if the window closes without either button, which keeps that case apart from
        /// an explicit yes or no.
        /// </summary>
        public bool? IsTrue { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            SaveCommand = new DelegateCommand(Save);
            NotSaveCommand = new DelegateCommand(NotSave);
        }

        /// <summary>
        /// 不保存
        /// </summary>
        private void NotSave()
        {
            IsTrue = false;
            CloseModel.Close();
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void Save()
        {
            IsTrue = true;
            CloseModel.Close();
        }

        public CloseModel CloseModel { get; } = new CloseModel();
    }
}
