using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for InstallParameterView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class InstallParameterView : UserControl
    {
        /// <summary>
        /// Initializes a new view.
        /// </summary>
        public InstallParameterView()
        {
            // Only loads the XAML; the parameters come from the bound view model.
            InitializeComponent();
        }
    }
}
