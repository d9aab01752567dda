/*
 * Adapts a course chapter to the tree control's ITreeViewItemModel so chapters can be shown and
 * chosen as a tree. Each node links down through Children and up through Parent. The upward walk
 * gives both the interface's root-first hierarchy and a readable path name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Common.CustomControls;

namespace RalneNix.Models
{
    /// <summary>
    /// 章节
    /// </summary>
    public class Chapter : ITreeViewItemModel, INotifyPropertyChanged
    {
        private bool isExpanded;
        private bool isSelected;


        /// <summary>
        /// 章节Id
        /// </summary>
        public string ChapterId { get; set; }

        /// <summary>
        /// 实现IsExistsMain属性
        /// </summary>
        public bool IsExistsMain { get; set; }

        /// <summary>
        /// 实现IsOnlyRoot属性
        /// </summary>
        public bool IsOnlyRoot { get; set; }
        /// <summary>
        /// 实现Id属性
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 实现Name属性
        /// </summary>
        public string Name { get; set; }


        public Chapter Parent { set; get; }
        public ObservableCollection<Chapter> Children { get; set; }





        /// <summary>
        /// Both paths return the Name text itself, so selection and display use the same value.
        /// </summary>
        string ITreeViewItemModel.SelectedValuePath => Name;

        string ITreeViewItemModel.DisplayValuePath => Name;

        /// <summary>
        /// 实现IsExpanded属性
        /// </summary>
        public bool IsExpanded
        {
            // Assigning IsExpanded or IsSelected does not call RaisePropertyChanged, so bindings
            // are not notified of these changes.
            set => isExpanded = value;
            get => isExpanded;
        }
        /// <summary>
        /// 实现IsSelected属性
        /// </summary>
        public bool IsSelected
        {
            set => isSelected = value;
            get => isSelected;
        }

        IEnumerable<ITreeViewItemModel> ITreeViewItemModel.GetChildren()
        {
            return Children?.Cast<ITreeViewItemModel>();
        }

        /// <summary>
        /// 实现获取Hierarchy方法
        /// </summary>
        IEnumerable<ITreeViewItemModel> ITreeViewItemModel.GetHierarchy()
        {
            // GetAscendingHierarchy runs from leaf to root, so it is reversed to give root first.
            return GetAscendingHierarchy().Reverse();
        }

        // 根据递增顺序获取Hierarchy 
        private IEnumerable<Chapter> GetAscendingHierarchy()
        {
            var vm = this;
            yield return vm;

            // Walks Parent links until one is null; a root chapter yields only itself.
            while (vm.Parent != null)
            {
                yield return vm.Parent;
                vm = vm.Parent;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string GetFullName()
        {
            // Example: root "Unit 1" with child "Lesson 2" gives "Unit 1->Lesson 2" when called on
            // the child.
            return string.Join("->", GetAscendingHierarchy().Reverse().Select(m => m.Name));
        }


    }
}
