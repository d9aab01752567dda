/*
 * Cancels drags that carry files into the browser by returning true from OnDragEnter; drags
 * without files, such as text, proceed.
 */
using CefSharp;
using System.Collections.Generic;
using CefSharp.Enums;

namespace CourseDesign.Handler
{
    /// <summary>
    /// 禁止拖拽文件操作,容易导致cefsharp崩溃
    /// </summary>
    public class ForbidDragHandler : IDragHandler
    {
        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser,  IDragData  dragData, DragOperationsMask mask)
        {
            // A null or empty FileNames list counts as no files.
            if(dragData.FileNames?.Count>0){//这里面是文件拖拽，如果不需要文件拖拽就直接返回true,如果需求文件拖拽，请返回false
                return true;
            }
            return false;
        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {

        }
    }
}
