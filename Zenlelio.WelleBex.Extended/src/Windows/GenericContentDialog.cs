/*
 * Shows an object as modal dialog content with OK and cancel buttons and returns whether OK was
 * chosen. Each ShowDialog call copies the dialog's properties into a new GenericDialogWindow that
 * wraps a ContentDialogContentHost. The host's button callback writes the outcome into a local
 * variable, which ShowDialog returns after the window closes.
 */
using System.Windows;

namespace Zenlelio.WelleBex.Extended.Windows
{

    public class GenericContentDialog : DependencyObject
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty
        .Register(nameof(Content), typeof(object), typeof(GenericContentDialog));

        public static readonly DependencyProperty TitleProperty = DependencyProperty
             .Register(nameof(Title), typeof(string), typeof(GenericContentDialog));

        public static readonly DependencyProperty OkButtonTextProperty = DependencyProperty
            .Register(nameof(OkButtonText), typeof(string), typeof(GenericContentDialog));

        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty
           .Register(nameof(CancelButtonText), typeof(string), typeof(GenericContentDialog));

        /// <summary>
        /// When true, the second (cancel) button becomes the Enter default instead of the first.
        /// </summary>
        public static readonly DependencyProperty DefaultIsCancelProperty = DependencyProperty.
           Register(nameof(DefaultIsCancel), typeof(bool), typeof(GenericContentDialog), new PropertyMetadata(false));

        public bool DefaultIsCancel
        {
            get { return (bool)GetValue(DefaultIsCancelProperty); }
            set { SetValue(DefaultIsCancelProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string OkButtonText
        {
            get { return (string)GetValue(OkButtonTextProperty); }
            set { SetValue(OkButtonTextProperty, value); }
        }
        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Blocks until the window closes. The window is owned by and centered on the application's
        /// main window, and it sizes itself to its content with a minimum width of 400 pixels.
        /// </summary>
        public bool ShowDialog()
        {
            bool result = false;
            var window = new GenericDialogWindow
            {
                Owner = Application.Current.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MinWidth = 400,
                Title = this.Title
            };
            var contentHost = new ContentDialogContentHost
            {
                TheContent = this.Content,
                DefaultButtonIndex = this.DefaultIsCancel ? 1 : 0,
                ButtonAction = (i) =>
                {
                    // close window now, only set result to true if button1 was pressed
                    result = (i == 0);
                    window.DialogResult = result;
                    window.Close();
                },
                ButtonTexts = new string[] { this.OkButtonText, this.CancelButtonText }
            };
            window.Content = contentHost;
            var dialogResult = window.ShowDialog();
            // A null dialog result maps to false. Otherwise the captured result is returned, which
            // stays false if the window closes without a button click.
            return dialogResult == null ? false : result;
        }
    }
}
