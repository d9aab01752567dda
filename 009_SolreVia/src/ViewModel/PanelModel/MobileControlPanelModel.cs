/*
 * Shows the mobile-control connection status through MobileControlMefService, which is resolved
 * again on each Open.
 */
using Autofac;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Mvvm.Common;
using Mvvm.Common.Commands;
using System.Linq;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.Services.PluginService;

namespace SolreVia.ViewModel.PanelModel
{
    public class MobileControlPanelModel : AbstractPanelModel
    {
        private readonly DragWindowViewModel _dragModel;
        public override PanelType PanelType => PanelType.MobileControl;
        public MobileControlPanelModel(DragWindowViewModel dragModel)
        {
            _dragModel = dragModel;
        }

        public override void Open(object param)
        {
            MobileControlMefService mobileControlMef = AutofacLocator.Current.Resolve<MobileControlMefService>();

            // The drag window is passed only while Constant.IsDesignPanelOpen is true; otherwise
            // the service gets null.
            DragWindow window = Constant.IsDesignPanelOpen ? _dragModel.DragWindow : null;

            // A command parameter of any other type, or null, falls back to the default
            // MobileControlStatusFrom value.
            MobileControlStatusFrom from = param is MobileControlStatusFrom
                ? (MobileControlStatusFrom)param
                : default(MobileControlStatusFrom);

            mobileControlMef.ShowMobileControlConnectStatus(window, from);


        }
    }
}
