/*
 * A draggable Thumb with an IsSelect dependency property, defaulting to false, that styles can use
 * to change its look.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 主界面可拖动的悬浮球（登录后选中显示头像）
    /// </summary>
    public class SelectThumb : Thumb
    {
        public static readonly DependencyProperty IsSelectProperty = DependencyProperty.Register("IsSelect", typeof(bool), typeof(SelectThumb), new PropertyMetadata(false));

        public bool IsSelect
        {
            get { return (bool)GetValue(IsSelectProperty); }
            set { SetValue(IsSelectProperty, value); }
        }
    }
}
