/*
 * Resizes pictures, videos or text boxes on a DesignerCanvas from the edge or corner the thumb
 * sits on, read from the thumb's own VerticalAlignment and HorizontalAlignment. DragStarted finds
 * the item through the DataContext, tells its M_ItemSelect listener it is deselected, caches the
 * canvas, the render transform origin and the rotation angle in radians, and adds a SizeAdorner to
 * the canvas's adorner layer. DragDelta uses those fields on each step. A picture is resized
 * alone, following its rotation and keeping its image's aspect ratio. Videos and text boxes resize
 * every selected item of their kind together. DragCompleted reports the selection again and
 * removes the adorner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using SolreVia.Controls;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 支持缩放元素的Thumb
    /// </summary>
    public class ResizeThumb : Thumb
    {
        #region 私有变量
        /// <summary>
        /// The item being resized, by kind. Only the field matching the DataContext is assigned at
        /// drag start and none is ever reset, so each keeps the item from the last drag that set
        /// it.
        /// </summary>
        private DesignerItem designerItem;
        private VideoItem videoItem;
        private TextItem textItem;
        private DesignerCanvas designerCanvas;
        /// <summary>
        /// The item's rotation and its angle in radians. The angle is 0 when the RenderTransform is
        /// not a RotateTransform. Only the picture path uses the angle.
        /// </summary>
        private RotateTransform rotateTransform;
        private double angle;
        /// <summary>
        /// The SizeAdorner added at drag start and removed at completion; null between drags.
        /// </summary>
        private Adorner adorner;
        /// <summary>
        /// RenderTransformOrigin as fractions of the item's size, where (0.5, 0.5) is the centre.
        /// The picture path uses it to correct the position, because the rotation pivot moves when
        /// the size changes.
        /// </summary>
        private Point transformOrigin;
        #endregion

        /// <summary>
        /// 构造函数，声明事件处理程序
        /// </summary>
        public ResizeThumb()
        {
            DragStarted += new DragStartedEventHandler(ResizeThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(ResizeThumb_DragCompleted);
        }
        /// <summary>
        /// 拖拽完成
        /// </summary>
        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Sends true to M_ItemSelect for every item field that is set, answering the false
            // sent at drag start. Any exception ends the handler in the empty catch.
            try
            {
                if (designerItem != null && designerItem.M_ItemSelect != null)
                {
                    designerItem.M_ItemSelect(true, (int)ElementTypeInfo.Annexed);
                }
                if (videoItem != null && videoItem.M_ItemSelect != null)
                {
                    videoItem.M_ItemSelect(true, (int)ElementTypeInfo.Video);
                }
                if (textItem != null && textItem.M_ItemSelect != null)
                {
                    textItem.M_ItemSelect(true, (int)ElementTypeInfo.Text);
                }

                if (adorner != null)
                {
                    // The adorner was added to this canvas's layer, so it is looked up from the
                    // same canvas. Setting it to null lets the next DragStarted add a fresh one.
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
                    if (layer != null)
                    {
                        layer.Remove(adorner);
                    }
                    adorner = null;
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// 拖拽开始
        /// </summary>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // The DataContext must be the item being resized. Other types leave all item
                // fields as they were.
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
                    if (designerItem.M_ItemSelect != null)
                    {
                        designerItem.M_ItemSelect(false, (int)ElementTypeInfo.Annexed);
                    }

                    // If the parent is not a DesignerCanvas, nothing else is cached and DragDelta
                    // skips the item because designerCanvas is null.
                    designerCanvas = designerItem.Parent as DesignerCanvas;
                    if (designerCanvas != null)
                    {
                        transformOrigin = designerItem.RenderTransformOrigin;
                        rotateTransform = designerItem.RenderTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            // Converts degrees to radians for Math.Sin and Math.Cos; 30 degrees
                            // gives about 0.5236.
                            angle = rotateTransform.Angle * Math.PI / 180.0;
                        }
                        else
                        {
                            angle = 0.0d;
                        }

                        // GetAdornerLayer returns null when no AdornerDecorator is above the
                        // canvas. No adorner is then shown and DragCompleted has nothing to
                        // remove.
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
                        if (layer != null)
                        {
                            adorner = new SizeAdorner(designerItem);
                            layer.Add(adorner);
                        }
                    }
                }
                if (videoItem != null)
                {
                    if (videoItem.M_ItemSelect != null)
                    {
                        videoItem.M_ItemSelect(false, (int)ElementTypeInfo.Video);
                    }

                    designerCanvas = videoItem.Parent as DesignerCanvas;
                    if (designerCanvas != null)
                    {
                        transformOrigin = videoItem.RenderTransformOrigin;
                        rotateTransform = videoItem.RenderTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            angle = rotateTransform.Angle * Math.PI / 180.0;
                        }
                        else
                        {
                            angle = 0.0d;
                        }

                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
                        if (layer != null)
                        {
                            adorner = new SizeAdorner(videoItem);
                            layer.Add(adorner);
                        }
                    }
                }
                if (textItem != null)
                {
                    if (textItem.M_ItemSelect != null)
                    {
                        textItem.M_ItemSelect(false, (int)ElementTypeInfo.Text);
                    }

                    designerCanvas = textItem.Parent as DesignerCanvas;
                    if (designerCanvas != null)
                    {
                        transformOrigin = textItem.RenderTransformOrigin;
                        rotateTransform = textItem.RenderTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            angle = rotateTransform.Angle * Math.PI / 180.0;
                        }
                        else
                        {
                            angle = 0.0d;
                        }

                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
                        if (layer != null)
                        {
                            adorner = new SizeAdorner(textItem);
                            layer.Add(adorner);
                        }
                    }
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// 拖拽过程
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                #region 附加图片类型的处理
                if (designerItem != null && designerCanvas != null && designerItem.IsSelected)
                {
                    // Only the dragged picture is resized, not the rest of the selection. The
                    // ratio comes from the Image's source size. If the content is not an Image
                    // with a Source, the exception ends the step before anything changes.
                    Image img = designerItem.Content as Image;
                    double originalWidth = img.Source.Width;
                    double originalHeight = img.Source.Height;

                    //y轴方向缩放
                    switch (VerticalAlignment)//获取附加控件位置的垂直方位
                    {
                        case VerticalAlignment.Top:
                            {
                                // The top thumb moves the top edge, and a downward change shrinks
                                // the item. The change is capped at ActualHeight minus MinHeight:
                                // with 200 and 50, a drag of 180 becomes 150 and leaves a height
                                // of 50.
                                double deltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                                // Top and Left move so the opposite edge stays put in the rotated
                                // frame. At angle 0 the cosine is 1 and the sine 0, so Top grows
                                // by exactly deltaVertical and Left stays. Under rotation the
                                // shift is split between both axes and corrected by
                                // transformOrigin.Y.
                                InkCanvas.SetTop(designerItem, InkCanvas.GetTop(designerItem) + deltaVertical * Math.Cos(-angle) + transformOrigin.Y * deltaVertical * (1 - Math.Cos(-angle)));
                                InkCanvas.SetLeft(designerItem, InkCanvas.GetLeft(designerItem) + deltaVertical * Math.Sin(-angle) - transformOrigin.Y * deltaVertical * Math.Sin(-angle));
                                designerItem.Height = designerItem.ActualHeight - deltaVertical;
                                // Width follows the new height by the source ratio; a 400 x 300
                                // image at height 150 gets width 200.
                                designerItem.Width = designerItem.Height * originalWidth / originalHeight;
                                break;
                            }
                        case VerticalAlignment.Bottom:
                            {
                                // For the bottom edge the change is negated. Dragging down
                                // (positive VerticalChange) gives a negative delta, so the height
                                // grows; the MinHeight cap applies only when shrinking.
                                double deltaVertical = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                                // At angle 0 both position terms are zero and only the height
                                // changes. Under rotation they make up for the pivot moving with
                                // the new height.
                                InkCanvas.SetTop(designerItem, InkCanvas.GetTop(designerItem) + transformOrigin.Y * deltaVertical * (1 - Math.Cos(-angle)));
                                InkCanvas.SetLeft(designerItem, InkCanvas.GetLeft(designerItem) - deltaVertical * transformOrigin.Y * Math.Sin(-angle));
                                designerItem.Height = designerItem.ActualHeight - deltaVertical;
                                designerItem.Width = designerItem.Height * originalWidth / originalHeight;
                                break;
                            }


                        // Center and Stretch alignments leave this axis alone, so an edge thumb
                        // changes one axis and a corner thumb changes both.
                        default:
                            break;
                    }

                    //x轴方向缩放
                    switch (HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            {
                                // The left edge mirrors the top edge, with the angle's sign
                                // flipped and transformOrigin.X in place of Y. At angle 0 Left
                                // moves by deltaHorizontal and Top stays.
                                double deltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                                InkCanvas.SetTop(designerItem, InkCanvas.GetTop(designerItem) + deltaHorizontal * Math.Sin(angle) - transformOrigin.X * deltaHorizontal * Math.Sin(angle));
                                InkCanvas.SetLeft(designerItem, InkCanvas.GetLeft(designerItem) + deltaHorizontal * Math.Cos(angle) + transformOrigin.X * deltaHorizontal * (1 - Math.Cos(angle)));
                                designerItem.Width = designerItem.ActualWidth - deltaHorizontal;
                                // For a corner thumb this runs after the vertical pass, so the
                                // final Height is the one derived from the new Width.
                                designerItem.Height = designerItem.Width * originalHeight / originalWidth;
                                break;
                            }
                        case HorizontalAlignment.Right:
                            {
                                // For the right edge the change is negated, so dragging right
                                // enlarges the item. The position shifts only under rotation.
                                double deltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                                InkCanvas.SetTop(designerItem, InkCanvas.GetTop(designerItem) - transformOrigin.X * deltaHorizontal * Math.Sin(angle));
                                InkCanvas.SetLeft(designerItem, InkCanvas.GetLeft(designerItem) + deltaHorizontal * transformOrigin.X * (1 - Math.Cos(angle)));
                                designerItem.Width = designerItem.ActualWidth - deltaHorizontal;
                                designerItem.Height = designerItem.Width * originalHeight / originalWidth;
                                break;
                            }
                        default:
                            break;
                    }
                    // Listeners get the new size and then the new position, because resizing from
                    // the top or left, or under rotation, also moves the item.
                    if (designerCanvas.M_ItemReSize != null)
                    {
                        designerCanvas.M_ItemReSize(designerItem.ID, (int)ElementTypeInfo.Annexed, designerItem.Width, designerItem.Height);
                    }
                    if (designerCanvas.M_ItemMove != null)
                    {
                        designerCanvas.M_ItemMove(designerItem.ID, (int)ElementTypeInfo.Annexed, InkCanvas.GetLeft(designerItem), InkCanvas.GetTop(designerItem));
                    }

                    e.Handled = true;
                }
                #endregion

                #region 视频类型的处理

                if (videoItem != null && designerCanvas != null && videoItem.IsSelected)
                {
                    // These limits are shared by the whole video selection: the smallest Left, the
                    // smallest Top, and the least room any item has above its MinHeight and
                    // MinWidth. They start at Double.MaxValue, so an empty selection leaves them
                    // unbounded and the next loop does nothing.
                    double wdItemHeightMax = Double.MaxValue;
                    double wdItemTopMin = Double.MaxValue;
                    double wdItemTopLeftMin = Double.MaxValue;
                    double wdItemWidthMax = Double.MaxValue;
                    foreach (VideoItem item in designerCanvas.SelectedVideoItems)
                    {
                        wdItemTopLeftMin = Math.Min(InkCanvas.GetLeft(item), wdItemTopLeftMin);
                        wdItemTopMin = Math.Min(InkCanvas.GetTop(item), wdItemTopMin);
                        wdItemHeightMax = Math.Min(wdItemHeightMax, item.ActualHeight - item.MinHeight);
                        wdItemWidthMax = Math.Min(wdItemWidthMax, item.ActualWidth - item.MinWidth);
                    }
                    foreach (VideoItem media in designerCanvas.SelectedVideoItems)
                    {
                        MediaElement mediaElement = media.Content as MediaElement;
                        // The aspect ratio comes from the video's natural size as reported by its
                        // MediaElement.
                        double originalWidth = mediaElement.NaturalVideoWidth;
                        double originalHeight = mediaElement.NaturalVideoHeight;

                        //y轴方向缩放
                        switch (VerticalAlignment)//获取附加控件位置的垂直方位
                        {
                            case VerticalAlignment.Top:
                                {
                                    // Every video gets the same change, clamped so no item's top
                                    // goes above 0 and none shrinks below its minimum. Tops of 30
                                    // and 80 with a drag of -50 give max(-30, -50) = -30, so the
                                    // higher item stops at 0. Rooms of 150 and 80 give 80, so a
                                    // drag of 100 down becomes 80.
                                    double deltaVertical = Math.Min(Math.Max(-wdItemTopMin, e.VerticalChange), wdItemHeightMax);
                                    InkCanvas.SetTop(media, InkCanvas.GetTop(media) + deltaVertical);
                                    media.Height = (media.ActualHeight - deltaVertical);
                                    media.Width = media.Height * originalWidth / originalHeight;
                                    break;
                                }
                            case VerticalAlignment.Bottom:
                                {
                                    // The bottom edge changes only the height; Top stays. Only
                                    // shrinking is capped, by the shared room.
                                    double deltaVertical = Math.Min(-e.VerticalChange, wdItemHeightMax);
                                    media.Height = (media.ActualHeight - deltaVertical);
                                    media.Width = media.Height * originalWidth / originalHeight;
                                    break;
                                }
                            default:
                                break;

                        }

                        //x轴方向缩放
                        switch (HorizontalAlignment)
                        {
                            case HorizontalAlignment.Left:
                                {
                                    // The left edge uses the smallest Left in the same way that
                                    // the top edge uses the smallest Top.
                                    double deltaHorizontal = Math.Min(Math.Max(-wdItemTopLeftMin, e.HorizontalChange), wdItemWidthMax);
                                    InkCanvas.SetLeft(media, InkCanvas.GetLeft(media) + deltaHorizontal);
                                    media.Width = (media.ActualWidth - deltaHorizontal);
                                    media.Height = (media.Width * originalHeight / originalWidth);
                                    break;
                                }
                            case HorizontalAlignment.Right:
                                {
                                    double deltaHorizontal = Math.Min(-e.HorizontalChange, wdItemWidthMax);
                                    media.Width = (media.ActualWidth - deltaHorizontal);
                                    media.Height = (media.Width * originalHeight / originalWidth);
                                    break;
                                }
                            default:
                                break;
                        }
                        // Each video reports its own size and position right after it is changed.
                        if (designerCanvas.M_ItemReSize != null)
                        {
                            designerCanvas.M_ItemReSize(media.ID.ToString(), (int)ElementTypeInfo.Video, media.Width, media.Height);
                        }
                        if (designerCanvas.M_ItemMove != null)
                        {
                            designerCanvas.M_ItemMove(media.ID.ToString(), (int)ElementTypeInfo.Video, InkCanvas.GetLeft(media), InkCanvas.GetTop(media));
                        }
                    }
                    e.Handled = true;
                }
                #endregion
                #region 文本类型的处理
                if (textItem != null && designerCanvas != null && textItem.IsSelected)
                {
                    double wdItemHeightMax = Double.MaxValue;
                    double wdItemTopMin = Double.MaxValue;
                    double wdItemTopLeftMin = Double.MaxValue;
                    double wdItemWidthMax = Double.MaxValue;
                    foreach (TextItem item in designerCanvas.SelectedTextItems)
                    {
                        wdItemTopLeftMin = Math.Min(InkCanvas.GetLeft(item), wdItemTopLeftMin);
                        wdItemTopMin = Math.Min(InkCanvas.GetTop(item), wdItemTopMin);
                        wdItemHeightMax = Math.Min(wdItemHeightMax, item.ActualHeight - item.MinHeight);
                        wdItemWidthMax = Math.Min(wdItemWidthMax, item.ActualWidth - item.MinWidth);
                    }
                    // Text boxes use the same shared limits as videos but keep no aspect ratio, so
                    // each axis changes on its own.
                    foreach (TextItem text in designerCanvas.SelectedTextItems)
                    {
                        //y轴方向缩放
                        switch (VerticalAlignment)//获取附加控件位置的垂直方位
                        {
                            case VerticalAlignment.Top:
                                {
                                    double deltaVertical = Math.Min(Math.Max(-wdItemTopMin, e.VerticalChange), wdItemHeightMax);
                                    InkCanvas.SetTop(text, InkCanvas.GetTop(text) + deltaVertical);
                                    text.Height = (text.ActualHeight - deltaVertical);
                                    // The dimension this axis does not change is passed as 0:
                                    // width here, height in the horizontal cases.
                                    designerCanvas.M_ItemReSize(text.ID.ToString(), (int)ElementTypeInfo.Text, 0d, text.Height);
                                    break;
                                }
                            case VerticalAlignment.Bottom:
                                {
                                    double deltaVertical = Math.Min(-e.VerticalChange, wdItemHeightMax);
                                    text.Height = (text.ActualHeight - deltaVertical);
                                    designerCanvas.M_ItemReSize(text.ID.ToString(), (int)ElementTypeInfo.Text, 0d, text.Height);
                                    break;
                                }
                            default:
                                break;

                        }

                        //x轴方向缩放
                        switch (HorizontalAlignment)
                        {
                            case HorizontalAlignment.Left:
                                {
                                    double deltaHorizontal = Math.Min(Math.Max(-wdItemTopLeftMin, e.HorizontalChange), wdItemWidthMax);
                                    InkCanvas.SetLeft(text, InkCanvas.GetLeft(text) + deltaHorizontal);
                                    text.Width = (text.ActualWidth - deltaHorizontal);
                                    designerCanvas.M_ItemReSize(text.ID.ToString(), (int)ElementTypeInfo.Text, text.Width, 0d);
                                    break;
                                }
                            case HorizontalAlignment.Right:
                                {
                                    double deltaHorizontal = Math.Min(-e.HorizontalChange, wdItemWidthMax);
                                    text.Width = (text.ActualWidth - deltaHorizontal);
                                    designerCanvas.M_ItemReSize(text.ID.ToString(), (int)ElementTypeInfo.Text, text.Width, 0d);
                                    break;
                                }
                            default:
                                break;
                        }

                    }
                    // Handled is set after the whole text selection is resized, so the event does
                    // not bubble further.
                    e.Handled = true;
                }
                #endregion
            }
            catch
            {

            }
        }


    }
}
