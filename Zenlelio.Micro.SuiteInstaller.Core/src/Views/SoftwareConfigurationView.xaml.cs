using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Screen for SoftwareConfigurationViewModel, the update, install and uninstall tabs; MainWindowView shows it when NavigationService makes that view model current.
    /// </summary>
    public partial class SoftwareConfigurationView : UserControl
    {
        public SoftwareConfigurationView()
        {
            InitializeComponent();
        }
    }
}
