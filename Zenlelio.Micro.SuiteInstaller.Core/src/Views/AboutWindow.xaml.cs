using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : UserControl
    {
        /// <summary>
        /// Initializes a new view.
        /// </summary>
        public AboutWindow()
        {
            // Layout and bindings come from the XAML; no logic lives here.
            InitializeComponent();
        }
    }
}
