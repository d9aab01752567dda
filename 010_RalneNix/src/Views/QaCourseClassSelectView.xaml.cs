/*
 * Dialog for choosing where task results go. A picked save folder is written both into TxtFilePath
 * and into the SaveFilePath of the QaCourseClassSelectViewModel in DataContext. The file-name box
 * rejects text containing path, wildcard or dot characters.
 */
using Common.CustomControls.MultiComboBox;
using DialogView;
using RalneNix.Models;
using RalneNix.ViewModels;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace RalneNix.Views
{
    /// <summary>
    /// Interaction logic for QaCourseClassSelectView.xaml
    /// </summary>
    public partial class QaCourseClassSelectView
    {
        public QaCourseClassSelectView()
        {
            InitializeComponent();
            RalneNixHelper.SetFunctionEntity(this);
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is QaCourseClassSelectViewModel vm)
                {
                    vm.SelectClasses.CollectionChanged += SelectClasses_CollectionChanged;
                }
            };
        }

        /// <summary>
        /// 选中的章节交给视图模型
        /// </summary>
        private void TreeChapter_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is QaCourseClassSelectViewModel vm && e.NewValue is Chapter chapter)
            {
                vm.SelectChapter = chapter;
            }
        }

        /// <summary>
        /// 列表中选中的班级交给视图模型
        /// </summary>
        private void LbClasses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is QaCourseClassSelectViewModel vm))
            {
                return;
            }
            foreach (MultiCbxBaseData item in e.RemovedItems)
            {
                vm.SelectClasses.Remove(item);
            }
            foreach (MultiCbxBaseData item in e.AddedItems)
            {
                if (!vm.SelectClasses.Contains(item))
                {
                    vm.SelectClasses.Add(item);
                }
            }
        }

        /// <summary>
        /// 视图模型选中的班级（默认或上次的）在列表中选中
        /// </summary>
        private void SelectClasses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                LbClasses.SelectedItems.Clear();
            }
            foreach (var item in e.NewItems ?? new object[0])
            {
                if (!LbClasses.SelectedItems.Contains(item))
                {
                    LbClasses.SelectedItems.Add(item);
                }
            }
        }

        private void BtnSetPath_Click(object sender, RoutedEventArgs e)
        {
            string strPath = TxtFilePath.Text;
            // An empty path box starts the folder browser at the desktop; otherwise the typed text
            // is used as the starting folder.
            if (string.IsNullOrEmpty(strPath))
            {
                strPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择保存目录"
            };
            if (strPath != "")
            {
                folderBrowserDialog.SelectedPath = strPath;
            }
            //剔除取消按钮。
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling leaves both the text box and the view model unchanged; the text box
                // is updated even when no view model is present.
                TxtFilePath.Text = folderBrowserDialog.SelectedPath;
                QaCourseClassSelectViewModel vm = DataContext as QaCourseClassSelectViewModel;
                if (vm == null)
                {
                    return;
                }
                vm.SaveFilePath = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// 输入框内容(特殊字符输入判断弹框)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The trimmed text is checked for \ / : * ? " < > | and '.'; on the first match a
            // prompt is shown and the whole text is cleared, not only the bad character.
            TextBox txt = sender as TextBox;
            string str = txt.Text.Trim();
            if (str != "")
            {
                for (int i = 0; i < str.Length; i++)
                {
                    char[] charstr = str.ToCharArray();
                    if (charstr[i] == '\\' || charstr[i] == '/' || charstr[i] == ':' || charstr[i] == '*' || charstr[i] == '?' || charstr[i] == '\"' || charstr[i] == '<'
                       || charstr[i] == '>' || charstr[i] == '|' || charstr[i] == '.')
                    {
                        DialogHelper.ShowDialog("特殊字符不能输入！", showButtonFlag: ShowButtonFlag.BtnOk, okButtonText: "确定", cancelButtonText: "确定", owner: this, topic: "提示");
                        // Clearing raises TextChanged again, but the empty text skips the loop, so
                        // no second prompt appears.
                        txt.Text = "";
                        txt.Focus();
                        return;
                    }
                }
            }

        }
    }
}
