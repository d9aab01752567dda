/*
 * A course list whose code-behind keeps track of which ListView was last clicked with the left
 * mouse button.
 */
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.ViewModel.UserControlViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MicroLecturer.Views.UserControls
{
    /// <summary>
    /// CourseListControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseListControl : UserControl
    {
        public CourseListControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Holds the last ListView that was clicked; it stays null until the first click.
        /// </summary>
        object currentClickList = null;
        private void listGroupStudy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listGroupTeach_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("#sender list#"+ sender);
            // A sender that is not a ListView leaves the previously stored list unchanged.
            if (sender is ListView lv) {
                this.currentClickList = lv;
            }
        }
    }
}
