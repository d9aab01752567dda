/*
 * Overlays a ResizeUserControlChrome on a ContentControlEx item. The constructor creates the
 * chrome, gives it the item as DataContext and registers it as the adorner's only visual child.
 * GetVisualChild and VisualChildrenCount expose that collection to the visual tree, and
 * ArrangeOverride stretches the chrome over the adorned bounds.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 可缩放控件显示Adorner
    /// </summary>
    public class ResizeUserControlAdorner : Adorner
    {
        /// <summary>
        /// The visuals
        /// </summary>
        private VisualCollection visuals;

        /// <summary>
        /// The chrome
        /// </summary>
        private ResizeUserControlChrome chrome;
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeUserControlAdorner"/> class.
        /// </summary>
        /// <param name="designerItem">The designer item.</param>
        public ResizeUserControlAdorner(ContentControlEx designerItem)
          : base(designerItem)
        {
            // Keeps the chrome's thin lines on whole device pixels so they don't blur.
            this.SnapsToDevicePixels = true;
            chrome = new ResizeUserControlChrome();
            // Lets the chrome's template bind straight to the adorned item's properties.
            chrome.DataContext = designerItem;
            // Creating the collection with this adorner as parent makes every visual added to it a
            // visual child of the adorner.
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }
        /// <summary>
        /// When overridden in a derived class, returns the <see cref="T:System.Windows.Media.Visual"/> child at the specified index.
        /// </summary>
        /// <returns>
        /// The child <see cref="T:System.Windows.Media.Visual"/> at the specified index.
        /// </returns>
        /// <param name="index">The 0-based index of the child <see cref="T:System.Windows.Media.Visual"/> to return.</param>
        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 is valid, because the collection holds the chrome alone.
            return visuals[index];
        }

        /// <summary>
        /// When overridden in a derived class, gets the number of visual child elements within this element.
        /// </summary>
        /// <returns>
        /// The number of visual child elements for this element.
        /// </returns>
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        /// <param name="arrangeBounds">The final area within the parent that this object should use to arrange itself and its children.</param>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // A Rect built from a Size starts at 0,0, so the chrome covers the whole adorned area.
            chrome.Arrange(new Rect(arrangeBounds));

            return arrangeBounds;
        }
    }
}
