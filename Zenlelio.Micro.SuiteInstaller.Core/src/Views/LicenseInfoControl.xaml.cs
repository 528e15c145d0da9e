/*
 * UserControl with a bindable ProductVersion dependency property holding the ProductVersionVm
 * whose license information the control presents.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for LicenseInfoControl.xaml
    /// </summary>
    public partial class LicenseInfoControl : UserControl
    {
        /// <summary>
        /// Null by default; registering it with typeof(ProductVersionVm) makes WPF reject values of
        /// any other type, so the getter's cast holds.
        /// </summary>
        public static readonly DependencyProperty ProductVersionProperty =
          DependencyProperty.Register("ProductVersion", typeof(ProductVersionVm),
                                      typeof(LicenseInfoControl), new PropertyMetadata(null));

        /// <summary>
        /// License info content for the selected product version.
        /// </summary>
        public ProductVersionVm ProductVersion
        {
            get
            {
                return (ProductVersionVm)this.GetValue(ProductVersionProperty);
            }

            set
            {
                this.SetValue(ProductVersionProperty, value);
            }
        }

        public LicenseInfoControl()
        {
            InitializeComponent();
        }
    }
}
