/*
 * A small user control whose code-behind only loads its XAML layout.
 */
using Common.CustomControls;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace MicroLecturer.Views.UserControls
{
    public partial class ConvSysMsgTypeIcon : UserControl
    {
        public ConvSysMsgTypeIcon()
        {
            InitializeComponent();
        }
    }
}
