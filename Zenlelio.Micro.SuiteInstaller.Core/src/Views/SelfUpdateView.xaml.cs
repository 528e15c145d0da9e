using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Screen for SelfUpdateViewModel; MainWindowView shows it when NavigationService makes that view model current.
    /// </summary>
    public partial class SelfUpdateView : UserControl
    {
        public SelfUpdateView()
        {
            InitializeComponent();
        }
    }
}
