/*
 * Contract for nodes of a tree control: the names of the value and display members, expand and
 * select state, child listing, and the path from the root down to the node.
 */
using System.Collections.Generic;

namespace Common.CustomControls
{
    /// <summary>
    /// 树控件的节点
    /// </summary>
    public interface ITreeViewItemModel
    {
        string SelectedValuePath { get; }

        string DisplayValuePath { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }

        IEnumerable<ITreeViewItemModel> GetChildren();

        /// <summary>
        /// 从根到本节点
        /// </summary>
        IEnumerable<ITreeViewItemModel> GetHierarchy();
    }
}
