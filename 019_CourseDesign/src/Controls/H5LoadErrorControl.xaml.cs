/*
 * Code-behind for a user control defined entirely in XAML; it adds no logic.
 */
using System.Windows.Controls;

namespace CourseDesign.Controls
{
    /// <summary>
    /// H5LoadErrorControl.xaml 的交互逻辑
    /// </summary>
    public partial class H5LoadErrorControl : UserControl
    {
        public H5LoadErrorControl()
        {
            InitializeComponent();
        }
    }
    
}
