/*
 * Moves the selected pictures, videos or text boxes on a DesignerCanvas while the thumb is
 * dragged. DragStarted reads the item from the thumb's DataContext, caches its canvas and
 * RotateTransform in fields, and tells the item's M_ItemSelect listener it is deselected.
 * DragDelta then uses those cached fields on every mouse step: it hides the item's decorator,
 * shifts positions through the InkCanvas attached properties and reports each new position through
 * the canvas's M_ItemMove. DragCompleted shows the decorator again and reports the selection
 * again. The handlers depend on this order, because DragDelta and DragCompleted use only what
 * DragStarted stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SolreVia.Controls;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 支持移动元素的Thumb
    /// </summary>
    public class MoveThumb : Thumb
    {
        #region 私有变量
        /// <summary>
        /// The item being dragged, by kind. DragStarted assigns only the field that matches the
        /// DataContext's type and never resets any of them to null, so each field keeps the item
        /// from the last drag that set it.
        /// </summary>
        private DesignerItem designerItem;
        private VideoItem videoItem;
        private TextItem textItem;
        /// <summary>
        /// The canvas that holds the item, cached at drag start. DragDelta does nothing while it is
        /// null or while its isCanEdit is false.
        /// </summary>
        private DesignerCanvas designerCanvas;
        /// <summary>
        /// Null when the item's RenderTransform is not a RotateTransform, for example a
        /// TransformGroup; drag changes are then applied without rotation.
        /// </summary>
        private RotateTransform rotateTransform;
        #endregion

        /// <summary>
        /// 构造函数，声明事件处理程序
        /// </summary>
        public MoveThumb()
        {
            // Handlers are attached once per instance. For one drag, a Thumb raises DragStarted,
            // then any number of DragDelta events, then DragCompleted.
            DragStarted += new DragStartedEventHandler(MoveThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);
        }
        /// <summary>
        /// 开始拖拽
        /// </summary>
        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Any exception in a handler is caught and dropped, so the remaining steps of that
            // handler are skipped without notice.
            try
            {
                // The DataContext is expected to be the item this thumb moves. For any other type
                // no field is assigned here.
                ContentControl con = this.DataContext as ContentControl;
                if (con is DesignerItem)
                {
                    designerItem = con as DesignerItem;
                }
                if (con is VideoItem)
                {
                    videoItem = con as VideoItem;
                }
                if (con is TextItem)
                {
                    textItem = con as TextItem;
                }
                if (designerItem != null)
                {
                    // Listeners are told the item is deselected (false) while it is dragged;
                    // DragCompleted sends true again. The int is the ElementTypeInfo code for the
                    // item's kind.
                    if (designerItem.M_ItemSelect != null)
                    {
                        designerItem.M_ItemSelect(false, (int)ElementTypeInfo.Annexed);
                    }
                    // Parent is the logical parent, so the item must be a direct child of a
                    // DesignerCanvas. Otherwise designerCanvas becomes null and DragDelta does
                    // nothing.
                    designerCanvas = designerItem.Parent as DesignerCanvas;
                    rotateTransform = designerItem.RenderTransform as RotateTransform;
                }
                if (videoItem != null)
                {
                    designerCanvas = videoItem.Parent as DesignerCanvas;
                    if (videoItem.M_ItemSelect != null)
                    {
                        videoItem.M_ItemSelect(false, (int)ElementTypeInfo.Video);
                    }
                    rotateTransform = videoItem.RenderTransform as RotateTransform;
                }
                if (textItem != null)
                {
                    designerCanvas = textItem.Parent as DesignerCanvas;
                    if (textItem.M_ItemSelect != null)
                    {
                        textItem.M_ItemSelect(false, (int)ElementTypeInfo.Text);
                    }
                    rotateTransform = textItem.RenderTransform as RotateTransform;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 拖拽过程
        /// </summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                #region 附加图片类型的处理
                // isCanEdit gates every move. On a canvas that cannot be edited the drag is
                // ignored and the event stays unhandled.
                if (designerCanvas != null && designerCanvas.isCanEdit)
                {
                    if (designerItem != null && designerItem.IsSelected)
                    {
                        //防止移动过程中出现画布白闪现象。
                        ResizeRotateDecorator resizeRotateDecorator = designerItem.Template.FindName("PART_DesignerItemDecorator", designerItem) as ResizeRotateDecorator;
                        // The decorator is hidden on every delta and shown again only in
                        // DragCompleted.
                        resizeRotateDecorator.ShowDecorator = false;
                        // The right and bottom limits are 1.2 times screen sizes read through
                        // Windows Forms; for example, a working area 1920 pixels wide gives 2304.
                        double designerCanvasWidthMax = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.2;
                        double designerCanvasHeightMax = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.2;
                        foreach (DesignerItem designer in designerCanvas.SelectedItems)
                        {
                            // The Thumb reports the change in its own rotated coordinates, and the
                            // item's RotateTransform turns it into canvas axes. With a 90-degree
                            // rotation centred at the origin, a change of (10, 0) becomes (0, 10),
                            // so the item moves down.
                            Point wdPoint = new Point(e.HorizontalChange, e.VerticalChange);
                            if (rotateTransform != null)
                            {
                                wdPoint = rotateTransform.Transform(wdPoint);
                            }
                            // The new left is the current InkCanvas.Left plus the rotated change,
                            // e.g. 100 + 10 = 110. This value and the matching top are what
                            // M_ItemMove reports.
                            double newMoveLeft = InkCanvas.GetLeft(designer) + wdPoint.X;
                            double newMoveLeftRight = newMoveLeft + designer.Width;
                            bool bResult = false;
                            if (newMoveLeft >= 0 && newMoveLeftRight <= designerCanvasWidthMax || bResult == false)
                            {
                                InkCanvas.SetLeft(designer, newMoveLeft);
                            }
                            double newMoveTop = InkCanvas.GetTop(designer) + wdPoint.Y;
                            double newMoveTopBottom = newMoveTop + designer.Height;
                            bool bV = false;
                            if (newMoveTop >= 0 && newMoveTopBottom <= designerCanvasHeightMax || bV == false)
                            {
                                InkCanvas.SetTop(designer, newMoveTop);
                            }
                            if (designerCanvas.M_ItemMove != null)
                            {
                                // Listeners receive the ID, the type code and the new left and
                                // top.
                                designerCanvas.M_ItemMove(designer.ID, (int)ElementTypeInfo.Annexed, newMoveLeft, newMoveTop);
                            }
                        }
                        // The canvas is re-measured so its extent follows the moved item. Setting
                        // Handled stops DragDelta from bubbling further up.
                        designerCanvas.InvalidateMeasure();
                        e.Handled = true;
                    }
                    #endregion

                    #region 视频类型的处理

                    // Videos go through the same steps as pictures, but with a ResizeDecorator,
                    // SelectedVideoItems, the Video type code and the ID passed as text.
                    if (videoItem != null && videoItem.IsSelected)
                    {
                        //防止移动过程中出现画布白闪现象。
                        ResizeDecorator resizeDecorator = videoItem.Template.FindName("PART_DesignerItemDecorator", videoItem) as ResizeDecorator;
                        resizeDecorator.ShowDecorator = false;
                        double designerCanvasWidthMax = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.2;
                        double designerCanvasHeightMax = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.2;
                        foreach (VideoItem videoMove in designerCanvas.SelectedVideoItems)
                        {
                            Point wdPoints = new Point(e.HorizontalChange, e.VerticalChange);
                            if (rotateTransform != null)
                            {
                                wdPoints = rotateTransform.Transform(wdPoints);
                            }

                            #region 横向偏移

                            double newMoveLefts = InkCanvas.GetLeft(videoMove) + wdPoints.X;
                            double newMoveLeftRight = newMoveLefts + videoMove.Width;
                            bool bResult = false;
                            if (newMoveLefts >= 0 && newMoveLeftRight <= designerCanvasWidthMax || bResult == false)
                            {
                                InkCanvas.SetLeft(videoMove, newMoveLefts);
                            }

                            #endregion

                            #region 纵向偏移

                            double newMoveTops = InkCanvas.GetTop(videoMove) + wdPoints.Y;
                            double newMoveTopBottom = newMoveTops + videoMove.Height;
                            bool bV = false;
                            if (newMoveTops >= 0 && newMoveTopBottom <= designerCanvasHeightMax || bV == false)
                            {
                                InkCanvas.SetTop(videoMove, newMoveTops);
                            }

                            #endregion

                            if (designerCanvas.M_ItemMove != null)
                            {
                                designerCanvas.M_ItemMove(videoMove.ID.ToString(), (int)ElementTypeInfo.Video, newMoveLefts, newMoveTops);
                            }
                        }
                        designerCanvas.InvalidateMeasure();
                        e.Handled = true;
                    }
                    #endregion

                    #region 文本类型的处理

                    // Text boxes follow the video path, using SelectedTextItems and the Text type
                    // code.
                    if (textItem != null && textItem.IsSelected)
                    {
                        //防止移动过程中出现画布白闪现象。
                        ResizeDecorator resizeDecorator = textItem.Template.FindName("PART_DesignerItemDecorator", textItem) as ResizeDecorator;
                        resizeDecorator.ShowDecorator = false;
                        double designerCanvasWidthMax = System.Windows.Forms.SystemInformation.WorkingArea.Width * 1.2;
                        double designerCanvasHeightMax = System.Windows.Forms.SystemInformation.VirtualScreen.Height * 1.2;
                        foreach (TextItem textMove in designerCanvas.SelectedTextItems)
                        {
                            Point wpPoints = new Point(e.HorizontalChange, e.VerticalChange);
                            if (rotateTransform != null)
                            {
                                wpPoints = rotateTransform.Transform(wpPoints);
                            }

                            #region 横向偏移

                            double newMoveLeftss = InkCanvas.GetLeft(textMove) + wpPoints.X;
                            double newMoveLeftRight = newMoveLeftss + textMove.Width;
                            bool bResult = false;
                            if (newMoveLeftss >= 0 && newMoveLeftRight <= designerCanvasWidthMax || bResult == false)
                            {
                                InkCanvas.SetLeft(textMove, newMoveLeftss);
                            }

                            #endregion

                            #region 纵向偏移

                            double newMoveTopsy = InkCanvas.GetTop(textMove) + wpPoints.Y;
                            double newMoveTopBottom = newMoveTopsy + textMove.Height;
                            bool bV = false;
                            if (newMoveTopsy >= 0 && newMoveTopBottom <= designerCanvasHeightMax || bV == false)
                            {
                                InkCanvas.SetTop(textMove, newMoveTopsy);
                            }

                            #endregion

                            if (designerCanvas.M_ItemMove != null)
                            {
                                designerCanvas.M_ItemMove(textMove.ID.ToString(), (int)ElementTypeInfo.Text, newMoveLeftss, newMoveTopsy);
                            }
                        }
                        designerCanvas.InvalidateMeasure();
                        e.Handled = true;
                    }
                    #endregion
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// 拖拽完成
        /// </summary>
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // The canvas must still be editable for this step to run. Each branch sends true
                // to M_ItemSelect and shows the decorator that DragDelta hid.
                if (designerCanvas != null && designerCanvas.isCanEdit)
                {
                    if (designerItem != null)
                    {
                        if (designerItem.M_ItemSelect != null)
                        {
                            designerItem.M_ItemSelect(true, (int)ElementTypeInfo.Annexed);
                        }

                        // FindName searches the item's applied template. If the part is missing or
                        // is another decorator type, the cast gives null, the next line throws,
                        // and the catch ends the handler.
                        ResizeRotateDecorator resizeRotateDecorator = designerItem.Template.FindName("PART_DesignerItemDecorator", designerItem) as ResizeRotateDecorator;
                        resizeRotateDecorator.ShowDecorator = true;
                    }
                    if (videoItem != null)
                    {
                        if (videoItem.M_ItemSelect != null)
                        {
                            videoItem.M_ItemSelect(true, (int)ElementTypeInfo.Video);
                        }

                        ResizeDecorator resizeDecorator = videoItem.Template.FindName("PART_DesignerItemDecorator", videoItem) as ResizeDecorator;
                        resizeDecorator.ShowDecorator = true;
                    }
                    if (textItem != null)
                    {
                        if (textItem.M_ItemSelect != null)
                        {
                            textItem.M_ItemSelect(true, (int)ElementTypeInfo.Text);
                        }

                        ResizeDecorator resizeDecorator = textItem.Template.FindName("PART_DesignerItemDecorator", textItem) as ResizeDecorator;
                        resizeDecorator.ShowDecorator = true;
                    }
                }
            }
            catch
            {

            }

        }


    }
}
