/*
 * Places a ResizeRotateChrome over an adorned ContentControl. The chrome's DataContext is the
 * item, so its template can bind to it. The adorner exposes the chrome as its only visual child
 * and arranges it over the full size the layer gives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolreVia.CustomControls {
    public class ResizeRotateAdorner : Adorner {
        VisualCollection visuals;
        ResizeRotateChrome chrome;

        protected override int VisualChildrenCount {
            get { return visuals.Count; }
        }

        public ResizeRotateAdorner(ContentControl designerItem) : base(designerItem) {

            this.SnapsToDevicePixels = true;

            chrome = new ResizeRotateChrome();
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
