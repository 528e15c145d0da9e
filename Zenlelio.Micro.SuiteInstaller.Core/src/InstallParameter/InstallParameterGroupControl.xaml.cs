/*
 * Code-behind for the parameter group's user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

/// <summary>
///     Interaction logic for InstallParameterGroupControl.xaml
/// </summary>
public partial class InstallParameterGroupControl : UserControl
{
    public InstallParameterGroupControl()
    {
        InitializeComponent();
    }
}
