/*
 * Window that shows a help text handed to its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for CommandLineHelpWindow.xaml
    /// </summary>
    public partial class CommandLineHelpWindow : Window
    {
        public CommandLineHelpWindow(string helpText)
        {
            InitializeComponent();
            // InitializeComponent has to run first, because it creates the helpText element that
            // receives the text here.
            this.helpText.Text = helpText;
        }
    }
}
