/*
 * Code-behind for a busy-indicator user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui;

[ExcludeFromCodeCoverage]
public partial class BusyIndicator : UserControl
{
    public BusyIndicator()
    {
        this.InitializeComponent();
    }
}
