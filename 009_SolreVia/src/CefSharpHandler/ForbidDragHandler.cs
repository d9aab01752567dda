/*
 * Cancels drags that carry files into the browser and lets other drags proceed.
 */
using CefSharp;
using CefSharp.Enums;
using System.Collections.Generic;

namespace SolreVia.CefSharpHandler
{
    public class ForbidDragHandler : IDragHandler
    {
        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
        {
            // Returning true cancels the drag. A null FileNames list yields null here, which
            // compares false, so the drag is allowed.
            if(dragData.FileNames?.Count > 0)
            {
                return true;
            }
            return false;
        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {
        }
    }
}
