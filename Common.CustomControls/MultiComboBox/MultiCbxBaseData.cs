/*
 * One item of a multi-select dropdown: an id, display text, checked state and any attached object.
 */
namespace Common.CustomControls.MultiComboBox
{
    /// <summary>
    /// 多选下拉框的一项
    /// </summary>
    public class MultiCbxBaseData
    {
        public string ID { get; set; }

        public string ViewName { get; set; }

        public bool IsCheck { get; set; }

        public object Tag { get; set; }
    }
}
