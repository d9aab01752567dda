/*
 * Places one ResizeChrome over an adorned ContentControl. The chrome gets the item as its
 * DataContext, so its template can bind to the item. The adorner exposes the chrome as its only
 * visual child and arranges it over the item's full bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolreVia.CustomControls {
    public class ResizeAdorner : Adorner {
        VisualCollection visuals;
        ResizeChrome chrome;

        protected override int VisualChildrenCount {
            get { return visuals.Count; }
        }

        public ResizeAdorner(ContentControl designerItem) : base(designerItem) {

            this.SnapsToDevicePixels = true;
            chrome = new ResizeChrome();
            chrome.DataContext = designerItem;
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        protected override Size ArrangeOverride(Size arrangeBounds) {


            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index) {
            return visuals[index];
        }
    }
}
