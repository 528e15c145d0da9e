/*
 * Code-behind for a UserControl view whose constructor only builds its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for CommonMenuControl.xaml
    /// </summary>
    public partial class CommonMenuControl : UserControl
    {
        public CommonMenuControl()
        {
            // Without this call none of the children or named fields declared in the markup would
            // exist.
            InitializeComponent();
        }
    }
}
