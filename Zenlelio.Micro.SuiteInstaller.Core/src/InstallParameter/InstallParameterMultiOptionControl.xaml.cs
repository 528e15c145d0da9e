/*
 * Code-behind for the multi-option parameter's user control; the constructor only loads its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

/// <summary>
///     Interaction logic for InstallParameterMultiOptionControl.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class InstallParameterMultiOptionControl : UserControl
{
    public InstallParameterMultiOptionControl()
    {
        InitializeComponent();
    }
}
