/*
 * A picture element on a DesignerCanvas that holds its source and edited image paths, brightness,
 * contrast and crop region. IsSelected shows or hides the template's ResizeRotateDecorator. A
 * press on an editable canvas either toggles selection or makes this the sole, front-most selected
 * item and reports it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolreVia.Controls;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 白板上的图片元素：保存原图、编辑图路径、亮度、对比度与裁剪区域；选中时显示旋转拉伸框
    /// </summary>
    public class DesignerItem : ContentControl
    {
        /// <summary>
        /// 选中回调（是否选中，元素类型）
        /// </summary>
        public Action<bool, int> M_ItemSelect;

        public string ID { get; set; }
        public string ImgSourcePath { get; set; }
        public string ImgEditPath { get; set; }
        public int ImgBrightNessValue { get; set; }
        public int ImgContrastValue { get; set; }
        public Rect CropRect { get; set; }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem),
            new FrameworkPropertyMetadata(false, IsSelectedProperty_Changed));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        static DesignerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        public DesignerItem(string id)
        {
            ID = id;
            CropRect = Rect.Empty;
        }

        private static void IsSelectedProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignerItem item = (DesignerItem)d;
            // Before the template is applied no decorator is found, so only the property value
            // changes.
            if (item.Template?.FindName("PART_DesignerItemDecorator", item) is ResizeRotateDecorator decorator)
            {
                decorator.ShowDecorator = (bool)e.NewValue;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            DesignerCanvas designer = Parent as DesignerCanvas;
            if (designer != null && designer.isCanEdit)
            {
                // Ctrl or Shift toggles this item in a multi-selection without clearing others or
                // raising either callback.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                {
                    IsSelected = !IsSelected;
                }
                else if (!IsSelected)
                {
                    designer.DeselectAll();
                    // Removing and re-adding moves it to the end of Children, so it draws above
                    // siblings with an equal ZIndex.
                    designer.Children.Remove(this);
                    designer.Children.Add(this);
                    IsSelected = true;
                    // Both callbacks report type 1, Annexed. A plain press on an already selected
                    // item does nothing here.
                    M_ItemSelect?.Invoke(true, (int)ElementTypeInfo.Annexed);
                    designer.M_ItemClick?.Invoke(ID, (int)ElementTypeInfo.Annexed);
                }
            }
            // The press is left unhandled so other handlers for it still run.
            e.Handled = false;
        }
    }
}
