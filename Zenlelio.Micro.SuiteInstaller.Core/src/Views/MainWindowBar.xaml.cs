/*
 * Code-behind for a UserControl view whose constructor only builds the element tree declared in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for MainWindowBar.xaml
    /// </summary>
    public partial class MainWindowBar : UserControl
    {
        public MainWindowBar()
        {
            InitializeComponent();
        }
    }
}
