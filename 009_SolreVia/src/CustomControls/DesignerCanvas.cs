/*
 * An InkCanvas that adds image, text and video elements as children at given positions and tracks
 * which of them are selected. Each Create method builds an element, gives it the canvas's
 * M_ItemSelect callback, and passes it to AddItem. AddItem positions the element, adds it and
 * raises M_ItemAdd. The remaining callback fields are declared for the host but are not invoked in
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 白板画布：在墨迹之上承载图片、视频、文字元素，管理它们的选中状态，并把元素的变化通知给宿主（同步到第二屏）
    /// </summary>
    public class DesignerCanvas : InkCanvas
    {
        #region 回调
        /// <summary>
        /// These are public fields rather than events, so assigning one replaces any earlier
        /// handler. Each stays null until the host sets it.
        /// </summary>
        public Action<bool, int> M_ItemSelect;
        public Action<bool> M_ItemAdd;
        public Action<bool> M_ImgItemRotate;
        public Action<string, int> M_ItemClick;
        public Action<string, int, double, double> M_ItemMove;
        public Action<string, int, double, double> M_ItemReSize;
        public Action<string, bool> M_VideoItemPlay;
        public Action<string, double> M_VideoItemPlayUpdatePosition;
        public Action<string, string, Brush, int, FontFamily> M_TextItemUpdate;
        #endregion

        /// <summary>
        /// 是否可编辑（第二屏的只读画布为false）
        /// </summary>
        public bool isCanEdit = true;

        /// <summary>
        /// Recomputed from the current children on every enumeration.
        /// </summary>
        public IEnumerable<DesignerItem> SelectedItems => Children.OfType<DesignerItem>().Where(x => x.IsSelected);

        public IEnumerable<VideoItem> SelectedVideoItems => Children.OfType<VideoItem>().Where(x => x.IsSelected);

        public IEnumerable<TextItem> SelectedTextItems => Children.OfType<TextItem>().Where(x => x.IsSelected);

        public void DeselectAll()
        {
            // ToList captures the selected items before any of them are changed.
            foreach (DesignerItem item in SelectedItems.ToList())
            {
                item.IsSelected = false;
            }
            foreach (VideoItem item in SelectedVideoItems.ToList())
            {
                item.IsSelected = false;
            }
            foreach (TextItem item in SelectedTextItems.ToList())
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// 创建图片元素，bitmap为空时按路径加载
        /// </summary>
        public void CreateImge(string filePath, BitmapImage bitmap, int imgWidth, int imgHeight, double positionX, double positionY)
        {
            // Each image gets a new GUID string as its id, and both of its paths start as
            // filePath. Without a bitmap, filePath is loaded as a URI, so a relative path throws
            // UriFormatException.
            var item = new DesignerItem(Guid.NewGuid().ToString())
            {
                M_ItemSelect = M_ItemSelect,
                ImgSourcePath = filePath,
                ImgEditPath = filePath,
                Width = imgWidth,
                Height = imgHeight,
                Content = new Image { Source = bitmap ?? new BitmapImage(new Uri(filePath)), Stretch = Stretch.Fill, IsHitTestVisible = false }
            };
            AddItem(item, positionX, positionY);
        }

        /// <summary>
        /// 创建文字元素
        /// </summary>
        public void CreateText(string text, double positionX, double positionY)
        {
            // No size is given, and the content is a new, empty RichTextBox. The string is kept
            // only in TextContent.
            var item = new TextItem
            {
                M_ItemSelect = M_ItemSelect,
                TextContent = text,
                Content = new RichTextBox()
            };
            AddItem(item, positionX, positionY);
        }

        /// <summary>
        /// 创建视频元素
        /// </summary>
        public void CreateMedia(string filePath, int mediaWidth, int mediaHeight, double positionX, double positionY)
        {
            // MediaElement's default LoadedBehavior is Play, so the video starts as soon as the
            // element enters the tree. filePath must be absolute for the Uri.
            var item = new VideoItem
            {
                M_ItemSelect = M_ItemSelect,
                VideoSourcePath = filePath,
                Width = mediaWidth,
                Height = mediaHeight,
                Content = new MediaElement { Source = new Uri(filePath), Stretch = Stretch.Fill }
            };
            AddItem(item, positionX, positionY);
        }

        private void AddItem(UIElement item, double positionX, double positionY)
        {
            // InkCanvas attached properties that give the element's offset from the canvas's
            // top-left corner.
            SetLeft(item, positionX);
            SetTop(item, positionY);
            Children.Add(item);
            // Raised after the child is in Children, so a handler can already find it. The
            // argument is always true.
            M_ItemAdd?.Invoke(true);
        }
    }
}
