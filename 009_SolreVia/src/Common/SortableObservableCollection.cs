using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SolreVia.Common
{
    /// <summary>
    /// 可按键排序的 ObservableCollection（排序时逐项移动，绑定的列表随之更新）
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public SortableObservableCollection()
        {
        }

        public SortableObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            // OrderBy is stable, so items with equal keys keep their current relative order.
            var sorted = direction == ListSortDirection.Ascending ? this.OrderBy(keySelector).ToList() : this.OrderByDescending(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                // Each step moves the i-th sorted item to index i. For example, [c,a,b] sorted
                // ascending first moves a from 1 to 0, giving [a,c,b], then b from 2 to 1, giving
                // [a,b,c].
                Move(IndexOf(sorted[i]), i);
            }
        }
    }
}
