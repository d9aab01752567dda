/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent and adds no behaviour of its own.
 */
using Common.CommonLibrary;
using SolreVia.CustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SolreVia.UserControls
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
