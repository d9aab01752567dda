/*
 * Panel model for classroom questions whose Open passes the drag window to
 * RalneNixHelper.OpenQaUnLine; DragWindowViewModel wraps it in course selection, lecturer and
 * login layers.
 */
using RalneNix;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.Views;

namespace SolreVia.ViewModel.PanelModel
{
    public class ClassRoomQuestionPanelModel : AbstractPanelModel
    {
        private readonly DragWindowViewModel _dragModel;

        public override PanelType PanelType => PanelType.ClassRoomQuestion;

        public ClassRoomQuestionPanelModel(DragWindowViewModel dragModel)
        {
            _dragModel = dragModel;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Content = "课堂问答";
            ToolTip = "课堂问答";
        }

        public override void Open(object param)
        {
            RalneNixHelper.OpenQaUnLine(_dragModel.DragWindow);
        }

       
    }
}
