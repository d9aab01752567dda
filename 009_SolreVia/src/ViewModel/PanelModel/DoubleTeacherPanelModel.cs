/*
 * Panel model for the dual-teacher class. It creates one OpenLiveListViewHelper, with false as its
 * argument, on the first Open and reuses it for every later Open.
 */
using Mvvm.Common;
using SolreVia.Common;
using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel
{
    /// <summary>
    /// 双师直播课堂对应的模型
    /// </summary>
    public class DoubleTeacherPanelModel : AbstractPanelModel
    {
        private OpenLiveListViewHelper _helper;

        public override PanelType PanelType => PanelType.DoubleTeacher;

        protected override void Initialize()
        {
            base.Initialize();
            Content = "双师课堂";
            ToolTip = "双师课堂";
        }

        public override void Open(object param)
        {
            if (_helper == null)
            {
                _helper = new OpenLiveListViewHelper(false);
            }
            _helper.Open();

        }
    }
}
