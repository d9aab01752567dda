/*
 * Implements a text element for a DesignerCanvas: a ContentControl whose template supplies a
 * RichTextBox, a resize decorator, move thumbs and a delete button. The text and style live in
 * plain fields. They reach the RichTextBox only when the Loaded handler calls InitText, or when
 * UpdateItem or UpdateText is called. A mouse press selects the item on its parent canvas, brings
 * it to the front and fills the shared font toolbar from the item's fields, and a double click on
 * the front thumb enters edit mode. Each text change copies the document's plain text back into
 * the item and reports it, with the style, through the canvas's M_TextItemUpdate callback.
 */
namespace SolreVia.CustomControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using SolreVia.Enum;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.Windows.Input;

    /// <summary>
    /// 文本控件
    /// </summary>
    public class TextItem : ContentControl
    {
        /// <summary>
        /// 控件是否被选中
        /// </summary>
        public Action<bool, int> M_ItemSelect;
        //IsSelected为控件被选中时的依赖属性（鼠标）
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected",
                                        typeof(bool),
                                        typeof(TextItem),
                                        new FrameworkPropertyMetadata(false,
                                        new PropertyChangedCallback(IsSelectedProperty_Changed)));

        #region 文本样式属性
        /// <summary>
        /// These are the default style values. The setters below only store into these fields, so a
        /// change shows in the RichTextBox only after UpdateText, UpdateItem or the Loaded
        /// handler's InitText copies the fields across.
        /// </summary>
        private Brush _TextboxCaretBrush = Brushes.CadetBlue;//文本光标颜色*
        private FontFamily _ItemFontFamily = new FontFamily("微软雅黑");//文本字体*
        /// <summary>
        /// Kept as an int because it also serves as the selected value of the toolbar's size list,
        /// which initFontData fills with ints.
        /// </summary>
        private int _ItemFontSize = 20;//文本字号*
        private Brush _ItemForeground = Brushes.Black;//文本颜色*

        #endregion

        /// <summary>
        /// Set once by the constructor, with a new Guid for the parameterless one. Its string form
        /// identifies this item in the canvas callbacks M_ItemClick and M_TextItemUpdate.
        /// </summary>
        private Guid id;
        
        #region 公开属性
        /// <summary>
        /// Item唯一标示
        /// </summary>
        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }

        private MediaType _mediaType;

        /// <summary>
        /// 媒体类型
        /// </summary>
        public MediaType MediaType
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }

        /// <summary>
        /// Set to true by a double click on the front thumb, and reset to false whenever IsSelected
        /// turns false.
        /// </summary>
        private bool _isEdit;

        /// <summary>
        /// 是否正在编辑
        /// </summary>
        public bool IsEdit
        {
            get { return _isEdit; }
            set { _isEdit = value; }
        }

        /// <summary>
        /// textBoxItem_TextChanged keeps this in step with the editor, and InitText and UpdateItem
        /// write it back into the editor as one paragraph.
        /// </summary>
        private string _TextContent;

        /// <summary>
        /// 文本内容
        /// </summary>
        public string TextContent
        {
            get { return _TextContent; }
            set { _TextContent = value; }
        }

        /// <summary>
        /// 文本光标颜色*
        /// </summary>
        public Brush TextboxCaretBrush
        {
            get { return _TextboxCaretBrush; }
            set { _TextboxCaretBrush = value; }
        }

        /// <summary>
        /// 文本字体*
        /// </summary>
        public FontFamily ItemFontFamily
        {
            get
            {
                return _ItemFontFamily;
            }

            set
            {
                _ItemFontFamily = value;
            }
        }

        /// <summary>
        /// 文本字号*
        /// </summary>
        public int ItemFontSize
        {
            get
            {
                return _ItemFontSize;
            }

            set
            {
                _ItemFontSize = value;
            }
        }

        /// <summary>
        /// 文本颜色*
        /// </summary>
        public Brush ItemForeground
        {
            get
            {
                return _ItemForeground;
            }

            set
            {
                _ItemForeground = value;
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 是否选中【鼠标事件】
        /// </summary>
        public bool IsSelected
        {
            // Backed by a dependency property, so each change runs IsSelectedProperty_Changed,
            // which shows or hides the template's editing chrome.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        #endregion

        /// <summary>
        /// 控件是否被选中（事件）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void IsSelectedProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Parts are looked up by name in the applied template. When a part is missing, the
            // as-cast yields null and that step is skipped.
            TextItem item = (TextItem)d;
            if ((bool)e.NewValue)
            {
                //显示编辑框
                ResizeDecorator decorator = item.Template.FindName("PART_DesignerItemDecorator", item) as ResizeDecorator;
                if (decorator != null)
                {
                    decorator.ShowDecorator = true;
                }
                Grid btnClose = item.Template.FindName("ButtonClose", item) as Grid;
                if (btnClose != null)
                    btnClose.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                //隐藏编辑框
                ResizeDecorator decorator = item.Template.FindName("PART_DesignerItemDecorator", item) as ResizeDecorator;
                if (decorator != null)
                {
                    decorator.ShowDecorator = false;
                }
                Grid btnClose = item.Template.FindName("ButtonClose", item) as Grid;
                if (btnClose != null)
                    btnClose.Visibility = System.Windows.Visibility.Hidden;
                // Deselection also leaves edit mode and shows the front move thumb again, undoing
                // what frontthumb_MouseDoubleClick hid.
                item.IsEdit = false;
                MoveThumb moveThumb = item.Template.FindName("PART_FrontMoveThumb", item) as MoveThumb;
                if (moveThumb != null)
                {
                    moveThumb.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 获取文本样式
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ControlTemplate GetMoveThumbTemplate(UIElement element)
        {
            // Reads the attached MoveThumbTemplate. The Loaded handler reads it from the content
            // visual and applies it to both move thumbs.
            return (ControlTemplate)element.GetValue(MoveThumbTemplateProperty);
        }

        /// <summary>
        /// 设置文本样式
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMoveThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(MoveThumbTemplateProperty, value);
        }

        public static readonly DependencyProperty MoveThumbTemplateProperty = DependencyProperty.RegisterAttached("MoveThumbTemplate", typeof(ControlTemplate), typeof(TextItem));

        MoveThumb frontthumb;

        /// <summary>
        /// 静态构造
        /// </summary>
        static TextItem()
        {
            // Points the default style key at TextItem, so the theme style for this type supplies
            // the template that holds the parts looked up by name here.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextItem), new FrameworkPropertyMetadata(typeof(TextItem)));
        }

        /// <summary>
        /// Delegates to the Guid overload with a fresh id.
        /// </summary>
        public TextItem() : this(Guid.NewGuid())
        {
        }

        public TextItem(Guid id)
        {
            this.id = id;
            // Template parts can only be found once the template is applied, so part lookup and
            // event wiring wait for Loaded.
            this.Loaded += new RoutedEventHandler(DesignerItem_Loaded);
        }

        /// <summary>
        /// 鼠标单击事件处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            try
            {

                base.OnPreviewMouseDown(e);
                // When Parent is not a DesignerCanvas, designer is null and the next line throws
                // into the empty catch, so the press is ignored.
                DesignerCanvas designer = this.Parent as DesignerCanvas;
                // Clicks change the selection only while the canvas allows editing.
                if (designer.isCanEdit)
                {
                    // With Ctrl or Shift held, this item's selection toggles without touching
                    // other items, which gives multi-selection.
                    if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                    {
                        this.IsSelected = !this.IsSelected;
                    }
                    else
                    {
                        // A plain click on an item that is already selected leaves the current
                        // selection unchanged.
                        if (!this.IsSelected)
                        {
                            // Clears every other selection first. Removing and re-adding this
                            // child then moves it to the end of Children, so it is drawn above
                            // siblings of equal ZIndex. The re-add can raise Loaded again, which
                            // is why the Loaded handler unsubscribes before it subscribes.
                            designer.DeselectAll();
                            designer.Children.Remove(this);
                            designer.Children.Add(this);
                            // IsSelected is set to true here only when M_ItemSelect has a
                            // subscriber, and that subscriber is then called with (true, 0).
                            if (M_ItemSelect != null)
                            {
                                IsSelected = true;
                            }
                            if (M_ItemSelect != null)
                                M_ItemSelect(true, 0);
                            // The canvas is told which item was clicked through the string form of
                            // its id.
                            if (designer.M_ItemClick != null)
                            {
                                designer.M_ItemClick(id.ToString(), 0);
                            }
                        }
                    }
                    // Runs for toggles and plain clicks alike, so the toolbar reflects the last
                    // item pressed.
                    ShowToolbar();
                }
                // Leaving the event unhandled lets the press continue on to the template's thumbs
                // and text box.
                e.Handled = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// 显示工具栏
        /// </summary>
        private void ShowToolbar()
        {
            try
            {
                // Walks up a fixed chain (DesignerCanvas inside a Canvas inside a Grid) to find
                // the named toolbar. Any break in that chain throws into the empty catch, and the
                // toolbar is left as it was.
                Canvas myCanvas = (this.Parent as DesignerCanvas).Parent as Canvas;
                Grid myGrid = myCanvas.Parent as Grid;

                Grid ToolBar = myGrid.FindName("FontStyleTool") as Grid;
                ComboBox comboboxFontFamily = ToolBar.FindName("comboboxFontFamily") as ComboBox;
                ComboBox comboboxFontSize = ToolBar.FindName("comboboxFontSize") as ComboBox;

                // The lists must hold their items before a selection can be set on them.
                initFontData(comboboxFontFamily, comboboxFontSize);

                // The font list holds family names from System.Drawing, so a match needs the WPF
                // family's string form to equal one of those names. Otherwise no item is selected.
                comboboxFontFamily.SelectedItem = this._ItemFontFamily.ToString();
                // The size is boxed as an int, matching the int items that initFontData adds. A
                // size outside that list leaves no selection.
                comboboxFontSize.SelectedItem = this._ItemFontSize;

                PanelButton black = ToolBar.FindName("black") as PanelButton;
                PanelButton white = ToolBar.FindName("white") as PanelButton;
                PanelButton red = ToolBar.FindName("red") as PanelButton;
                PanelButton blue = ToolBar.FindName("blue") as PanelButton;
                PanelButton green = ToolBar.FindName("green") as PanelButton;
                // The Brushes properties return shared instances, so these reference comparisons
                // match only a brush taken from those same properties. Any other brush, even one
                // of the same colour, leaves every button's state untouched.
                if (this.ItemForeground == Brushes.Black)
                {
                    black.IsSelect = true;
                    white.IsSelect = false;
                    red.IsSelect = false;
                    green.IsSelect = false;
                    blue.IsSelect = false;
                }

                if (this.ItemForeground == Brushes.White)
                {
                    black.IsSelect = false;
                    white.IsSelect = true;
                    red.IsSelect = false;
                    green.IsSelect = false;
                    blue.IsSelect = false;
                }
                if (this.ItemForeground == Brushes.Red)
                {
                    black.IsSelect = false;
                    white.IsSelect = false;
                    red.IsSelect = true;
                    green.IsSelect = false;
                    blue.IsSelect = false;
                }
                if (this.ItemForeground == Brushes.Green)
                {
                    black.IsSelect = false;
                    white.IsSelect = false;
                    red.IsSelect = false;
                    green.IsSelect = true;
                    blue.IsSelect = false;
                }
                if (this.ItemForeground == Brushes.Blue)
                {
                    black.IsSelect = false;
                    white.IsSelect = false;
                    red.IsSelect = false;
                    green.IsSelect = false;
                    blue.IsSelect = true;
                }
                // Shows the toolbar if it is hidden. Nothing in this method hides it again.
                if (ToolBar.Visibility != System.Windows.Visibility.Visible)
                {
                    ToolBar.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 初始化字体与字号
        /// </summary>
        /// <param name="comboboxFontFamily"></param>
        /// <param name="comboboxFontSize"></param>
        private void initFontData(ComboBox comboboxFontFamily, ComboBox comboboxFontSize)
        {
            try
            {

                // Gets the installed font families through System.Drawing; they are used only when
                // the list is empty.
                System.Drawing.FontFamily[] fontFamilies = System.Drawing.FontFamily.Families;

                // Each list is filled only while it is empty, so the toolbar lists are populated
                // once and reused by every item that shows the toolbar.
                if (comboboxFontFamily.Items.Count == 0)
                {
                    foreach (System.Drawing.FontFamily font in fontFamilies)
                    {
                        comboboxFontFamily.Items.Add(font.Name);
                    }
                }

                if (comboboxFontSize.Items.Count == 0)
                {
                    // Stepping by 2 with three jumps gives 8 to 24 in steps of 2, then 34, 48 and
                    // 72. After adding 24, i becomes 32 and then 34. After 34 it becomes 46 and
                    // then 48. After 48 it becomes 70 and then 72. After 72, the step to 74 ends
                    // the loop.
                    for (int i = 8; i <= 72; i = i + 2)
                    {
                        comboboxFontSize.Items.Add(i);
                        if (i == 24)
                        {
                            i = 32;
                        }
                        else if (i == 34)
                        {
                            i = 46;
                        }
                        else if (i == 48)
                        {
                            i = 70;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 控件初始化时执行（模版初始化）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                //获取文本框
                ContentPresenter contentPresenter = Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                // The front thumb is used without a null check here; its double click is what
                // enters edit mode.
                frontthumb = Template.FindName("PART_FrontMoveThumb", this) as MoveThumb;
                // Removing before adding keeps exactly one subscription when Loaded fires more
                // than once, as it can after the item is re-added to the canvas.
                frontthumb.MouseDoubleClick -= frontthumb_MouseDoubleClick;
                frontthumb.MouseDoubleClick += frontthumb_MouseDoubleClick;
                MoveThumb backThumb = Template.FindName("PART_BackGroundMoveThumb", this) as MoveThumb;

                #region 设置文本样式
                // 初始化文本内容与样式*
                if (contentPresenter != null && frontthumb != null)
                {
                    // The presenter's first visual child is the content itself, and InitText
                    // expects it to be a RichTextBox.
                    UIElement contentVisual = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                    InitText(contentVisual);

                    if (contentVisual != null)
                    {
                        // When the content carries an attached MoveThumbTemplate, both the front
                        // and background thumbs use it in place of their own template.
                        ControlTemplate moveTemplate = GetMoveThumbTemplate(contentVisual);
                        if (moveTemplate != null)
                        {
                            frontthumb.Template = moveTemplate;
                            backThumb.Template = moveTemplate;
                        }
                    }
                }
                #endregion

                // Uses the same remove-then-add pattern as the thumb, so repeated Loaded events do
                // not stack delete handlers.
                btnDelete = Template.FindName("btnDelete", this) as Button;
                if (btnDelete != null)
                {
                    btnDelete.Click -= new RoutedEventHandler(btnDelete_Click);
                    btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
                }
            }
        }

        /// <summary>
        /// 双击控件，显示文本输入框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frontthumb_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (frontthumb != null)
                {
                    // Hiding the front thumb marks editing; IsSelectedProperty_Changed shows it
                    // again when the item is deselected.
                    frontthumb.Visibility = System.Windows.Visibility.Hidden;
                    this.IsEdit = true;
                    if (textBoxItem != null)
                    {
                        // The caret brush is reapplied and focus moved, so typing goes straight
                        // into the editor.
                        textBoxItem.CaretBrush = this._TextboxCaretBrush;
                        textBoxItem.Focus();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 删除文本对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DesignerCanvas designer = this.Parent as DesignerCanvas;
            if (designer != null)
            {
                // Only detaches the item from the canvas; no canvas callback is raised for the
                // removal.
                designer.Children.Remove(this);
            }
        }

        /// <summary>
        /// Both are found in the template during Loaded. textBoxItem stays null until InitText
        /// assigns it, and until then the update methods do nothing.
        /// </summary>
        Button btnDelete;
        RichTextBox textBoxItem;

        #region 文本内容与样式方法


        #region 初始化文本内容与样式

        /// <summary>
        /// 初始化文本内容
        /// </summary>
        /// <param name="contentVisual"></param>
        private void InitText(UIElement contentVisual)
        {
            try
            {
                // Keeps the editor for later updates. If the content is not a RichTextBox, the
                // cast gives null, the next line throws, and the empty catch ends initialisation.
                textBoxItem = contentVisual as RichTextBox;
                // Unsubscribing first keeps a second Loaded from attaching the handler twice.
                textBoxItem.TextChanged -= new TextChangedEventHandler(textBoxItem_TextChanged);
                textBoxItem.TextChanged += new TextChangedEventHandler(textBoxItem_TextChanged);
                if (textBoxItem != null)
                {
                    #region 初始化绑定内容（解决回车问题）*
                    // Accepting Return lets Enter insert line breaks into the text.
                    textBoxItem.AcceptsReturn = true;
                    // Replaces the whole document with the stored text before the style fields are
                    // applied.
                    RichtxtboxInput(this._TextContent, textBoxItem);
                    #endregion
                    #region 初始化样式*
                    textBoxItem.FontFamily = _ItemFontFamily;
                    textBoxItem.FontSize = _ItemFontSize;
                    textBoxItem.Foreground = _ItemForeground;
                    textBoxItem.CaretBrush = _TextboxCaretBrush;
                    #endregion
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 文本框值更改后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxItem_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (textBoxItem != null)
                {
                    #region 特殊标签初始化
                    // A range from ContentStart to ContentEnd covers the whole document, and its
                    // Text is the plain text with all formatting dropped.
                    TextRange documentTextRange = new TextRange(textBoxItem.Document.ContentStart, textBoxItem.Document.ContentEnd);
                    this._TextContent = documentTextRange.Text;
                    DesignerCanvas designer = this.Parent as DesignerCanvas;
                    // The canvas learns the new text together with the current style. Without a
                    // DesignerCanvas parent, nothing is reported.
                    if (designer != null && designer.M_TextItemUpdate != null)
                    {
                        designer.M_TextItemUpdate(this.id.ToString(), this._TextContent, this._ItemForeground, this._ItemFontSize, this._ItemFontFamily);
                    }

                    #endregion
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// RichTextbox输入赋值
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="richtxtbox"></param>
        private void RichtxtboxInput(string txt, RichTextBox richtxtbox)
        {
            try
            {
                // The entire string goes into a single Run inside one Paragraph, and every
                // existing block is removed first, so any earlier formatting inside the document
                // is lost.
                Run run = new Run(txt);
                Paragraph p1 = new Paragraph();
                p1.Inlines.Add(run);
                richtxtbox.Document.Blocks.Clear();
                richtxtbox.Document.Blocks.Add(p1);
            }
            catch
            {

            }
        }

        #endregion


        /// <summary>
        /// 更新文本样式
        /// </summary>
        public void UpdateText()
        {
            try
            {
                if (textBoxItem != null)
                {
                    #region 文本内容获取及样式修改CRM内容获取及样式修改
                    // Reapplies only the style fields; unlike UpdateItem, it leaves the document
                    // text as typed.
                    textBoxItem.Foreground = _ItemForeground;
                    textBoxItem.FontFamily = _ItemFontFamily;
                    textBoxItem.FontSize = _ItemFontSize;
                    textBoxItem.CaretBrush = _TextboxCaretBrush;
                    // Then reports the text and the new style to the canvas, in the same way the
                    // text-changed handler does.
                    DesignerCanvas designer = this.Parent as DesignerCanvas;
                    if (designer != null && designer.M_TextItemUpdate != null)
                    {
                        designer.M_TextItemUpdate(this.id.ToString(), this._TextContent, this._ItemForeground, this._ItemFontSize, this._ItemFontFamily);
                    }
                    #endregion
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// 初始化文本内容与样式
        /// </summary>
        public void UpdateItem()
        {
            try
            {
                if (textBoxItem != null)
                {
                    #region 初始化绑定内容（解决回车问题）*
                    // Rewrites the document from _TextContent and reapplies the style, the same
                    // steps InitText runs at load. It makes no direct M_TextItemUpdate call.
                    textBoxItem.AcceptsReturn = true;
                    RichtxtboxInput(this._TextContent, textBoxItem);
                    #endregion
                    #region 初始化样式*
                    textBoxItem.Foreground = _ItemForeground;
                    textBoxItem.FontFamily = _ItemFontFamily;
                    textBoxItem.FontSize = _ItemFontSize;
                    textBoxItem.CaretBrush = _TextboxCaretBrush;
                    #endregion

                }
            }
            catch
            {

            }
        }
        #endregion
    }
}
