using System.Windows;

namespace Zenlelio.WelleBex.Extended.Windows
{
    /// <summary>
    /// Interaction logic for GenericDialogWindow.xaml
    /// </summary>
    public partial class GenericDialogWindow : Window
    {
        /// <summary>
        /// An empty window whose content is set by GenericContentDialog.
        /// </summary>
        public GenericDialogWindow()
        {
            InitializeComponent();
        }
    }
}
