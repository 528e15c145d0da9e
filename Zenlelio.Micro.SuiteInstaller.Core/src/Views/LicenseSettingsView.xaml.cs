using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for LicenseSettingsView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class LicenseSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new view.
        /// </summary>
        public LicenseSettingsView()
        {
            // Only loads the XAML; settings come from the bound view model.
            InitializeComponent();
        }
    }
}
