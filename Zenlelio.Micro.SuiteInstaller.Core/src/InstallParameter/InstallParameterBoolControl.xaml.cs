/*
 * Code-behind for the boolean parameter's user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

/// <summary>
///     Interaction logic for InstallParameterBoolControl.xaml
/// </summary>
public partial class InstallParameterBoolControl : UserControl
{
    public InstallParameterBoolControl()
    {
        InitializeComponent();
    }

}
