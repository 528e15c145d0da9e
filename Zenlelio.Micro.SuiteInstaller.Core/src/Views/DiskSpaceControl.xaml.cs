/*
 * UserControl with a bindable DiskSpaceInfo dependency property holding a DiskSpaceVm, null by
 * default, so a parent view can pass disk space data into the control.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for DiskSpaceControl.xaml
    /// </summary>
    public partial class DiskSpaceControl : UserControl
    {
        /// <summary>
        /// The registered name must match the CLR wrapper below so XAML bindings resolve to it.
        /// </summary>
        public static readonly DependencyProperty DiskSpaceInfoProperty =
            DependencyProperty.Register("DiskSpaceInfo", typeof(DiskSpaceVm),
                typeof(DiskSpaceControl), new PropertyMetadata(null));

        public DiskSpaceControl()
        {
            InitializeComponent();
        }
        public DiskSpaceVm DiskSpaceInfo
        {
            get { return (DiskSpaceVm)GetValue(DiskSpaceInfoProperty); }
            set { SetValue(DiskSpaceInfoProperty, value); }
        }
    }
}
