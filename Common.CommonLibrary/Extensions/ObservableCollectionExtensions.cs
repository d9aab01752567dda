/*
 * Sorts an ObservableCollection in place with Move, so bound views see moves instead of a reset.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Common.CommonLibrary.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>按 CompareTo 原地排序（只移动位置不对的项）</summary>
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
        {
            // Example: [3,1,2] sorts to [1,2,3]. At i=0, 1 moves from 1 to 0, giving [1,3,2]; at
            // i=1, 2 moves from 2 to 1; at i=2, 3 is already in place.
            var sorted = collection.OrderBy(x => x).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int from = collection.IndexOf(sorted[i]);
                if (from != i) collection.Move(from, i);
            }
        }
    }
}
