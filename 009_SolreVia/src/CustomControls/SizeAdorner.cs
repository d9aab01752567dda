/*
 * Hosts a single SizeChrome over a ContentControl. The chrome gets the item as its DataContext and
 * sits in a VisualCollection, which VisualChildrenCount and GetVisualChild expose. ArrangeOverride
 * lays the chrome out from the origin across the adorned area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolreVia.CustomControls
{
    public class SizeAdorner : Adorner
    {
        private SizeChrome chrome;
        private VisualCollection visuals;
        private ContentControl designerItem;

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        public SizeAdorner(ContentControl designerItem)
          : base(designerItem)
        {
            this.SnapsToDevicePixels = true;
            this.designerItem = designerItem;
            chrome = new SizeChrome();
            // The chrome's template reads the item's size through this DataContext.
            chrome.DataContext = designerItem;
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override System.Windows.Size ArrangeOverride(Size arrangeBounds)
        {
            chrome.Arrange(new Rect(new Point(0, 0), arrangeBounds));

            return arrangeBounds;
        }
    }
}
