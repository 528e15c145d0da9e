/*
 * The example's main window; InitializeComponent builds its content from the matching XAML.
 */
using System.Windows;

namespace WelleBexExtendedExample;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
