/*
 * A Thumb that drags the ContentControlEx found in its DataContext across a Canvas. Drag start
 * caches the item and its RotateTransform. Each drag delta rotates the offset into canvas space
 * and adds it to Canvas.Left and Canvas.Top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SolreVia.CustomControls
{
    public class MoveUserControlThumb : Thumb
    {
        private RotateTransform rotateTransform;
        private ContentControlEx designerItem;

        public MoveUserControlThumb()
        {
            this.DragStarted += new DragStartedEventHandler(this.MoveThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
        }

        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = this.DataContext as ContentControlEx;
            if (designerItem != null)
            {
                // Only a plain RotateTransform is used; any other RenderTransform gives null here
                // and the offset is applied unrotated.
                this.rotateTransform = designerItem.RenderTransform as RotateTransform;
            }
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (designerItem != null)
            {
                Point absoluteMousePoint = new Point(e.HorizontalChange, e.VerticalChange);

                if (rotateTransform != null)
                {
                    // The Thumb reports changes along the rotated item's own axes; with a 90
                    // degree rotation, a drag of (10, 0) becomes (0, 10), so the item follows the
                    // pointer on the Canvas.
                    absoluteMousePoint = this.rotateTransform.Transform(absoluteMousePoint);
                }

                // Canvas.GetLeft returns NaN when Left was never set, and NaN plus any offset
                // stays NaN, so the item needs explicit Left and Top before it can move.
                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + absoluteMousePoint.X);
                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + absoluteMousePoint.Y);
            }
        }
    }
}
