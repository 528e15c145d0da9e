/*
 * Code-behind for a UserControl view; the constructor builds the markup-defined elements and adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for AditionalProductInfoView.xaml
    /// </summary>
    public partial class AditionalProductInfoView : UserControl
    {
        public AditionalProductInfoView()
        {
            InitializeComponent();
        }
    }
}
