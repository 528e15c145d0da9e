using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Create a new view.
        /// </summary>
        public MainWindowView()
        {
            InitializeComponent();
            // Starting is deferred to Loaded so that the view model begins only once the window is
            // shown.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Starts the view model when the window is loaded.
        /// </summary>
        /// <param name="sender"> The loaded window.</param>
        /// <param name="e"> Standard event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).Start();
        }
    }
}
