/*
 * Base for every panel model. It holds the bindable Content, ToolTip and IsShow values and routes
 * OpenCommand to the abstract Open.
 */
using Mvvm.Common;
using Mvvm.Common.Commands;
using System.Windows.Input;
using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel
{
    public abstract class AbstractPanelModel: ViewModelBase
    {
        public abstract PanelType PanelType { get; }
        public string Content
        {
            get
            {
                return _content;
            }
            set { SetProperty(ref _content, value); }
        }

        public string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set { SetProperty(ref _toolTip, value); }
        }
        private bool _isShow;
        private string _toolTip;
        private string _content;
        private object _commandParam;
        public bool IsShow
        {
            get { return _isShow; }
            set { SetProperty(ref _isShow, value); }
        }


        public ICommand OpenCommand { get; set; }

        /// <summary>
        /// OpenCommand is created here, so a subclass that overrides Initialize has to call
        /// base.Initialize, as each panel shown does, or the command stays null.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            OpenCommand = new DelegateCommand<object>(Open);
        }
        
        public abstract void Open(object param);
    }
}
