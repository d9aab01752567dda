/*
 * Extends the shared PanelButton with four dependency properties for styles and bindings: a
 * selected flag, an integer selection value, an enabled flag and a second free-form tag. The
 * properties only store values, and no callback in this class reacts when they change.
 */
using System.Windows;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 白板面板按钮：共用面板按钮加上选中状态、选中值与可用标记
    /// </summary>
    public class PanelButton : global::Common.CustomControls.PanelButton
    {
        public static readonly DependencyProperty IsSelectProperty = DependencyProperty.Register("IsSelect", typeof(bool), typeof(PanelButton), new PropertyMetadata(false));
        public static readonly DependencyProperty SelectValueProperty = DependencyProperty.Register("SelectValue", typeof(int), typeof(PanelButton), new PropertyMetadata(0));
        /// <summary>
        /// Defaults to true. It is separate from the inherited IsEnabled, so this class does not
        /// disable input when it is set.
        /// </summary>
        public static readonly DependencyProperty IsEnableProperty = DependencyProperty.Register("IsEnable", typeof(bool), typeof(PanelButton), new PropertyMetadata(true));
        public static readonly DependencyProperty TagExProperty = DependencyProperty.Register("TagEx", typeof(object), typeof(PanelButton), new PropertyMetadata(null));

        public bool IsSelect
        {
            get { return (bool)GetValue(IsSelectProperty); }
            set { SetValue(IsSelectProperty, value); }
        }

        public int SelectValue
        {
            get { return (int)GetValue(SelectValueProperty); }
            set { SetValue(SelectValueProperty, value); }
        }

        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        /// <summary>
        /// 第二个附带值（如任务ID），与 Tag 并用
        /// </summary>
        public object TagEx
        {
            get { return GetValue(TagExProperty); }
            set { SetValue(TagExProperty, value); }
        }
    }
}
