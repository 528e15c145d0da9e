using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Dialog content for PackageSourceEditVm, which SettingsViewModel shows through DialogService.
    /// </summary>
    public partial class PackageSourceEditView : UserControl
    {
        public PackageSourceEditView()
        {
            InitializeComponent();
        }
    }
}
