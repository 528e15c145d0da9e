/*
 * Code-behind for a UserControl view whose constructor only builds the element tree declared in
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    public partial class AcceptLicenseDialog : UserControl
    {
        /// <summary>
        /// Create a new view.
        /// </summary>
        public AcceptLicenseDialog()
        {
            InitializeComponent();
        }

    }
}
