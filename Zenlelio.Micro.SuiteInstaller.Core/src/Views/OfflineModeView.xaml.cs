using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Screen for OfflineModeViewModel; MainWindowView shows it when NavigationService makes that view model current.
    /// </summary>
    public partial class OfflineModeView : UserControl
    {
        public OfflineModeView()
        {
            InitializeComponent();
        }
    }
}
