/*
 * Code-behind for a XAML user control. It exposes Header text, arbitrary Body content and an
 * IsChecked flag as dependency properties, so markup, styles and bindings can set them. The
 * constructor's InitializeComponent loads the XAML part.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
    /// <summary>
    /// Interaction logic for SwitchBoxControl.xaml
    /// </summary>
    public partial class SwitchBoxControl : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(SwitchBoxControl));
        public static readonly DependencyProperty BodyProperty = DependencyProperty.Register("Body", typeof(object), typeof(SwitchBoxControl));
        /// <summary>
        /// Registered without metadata, so IsChecked defaults to false and Header and Body to null.
        /// There are no change callbacks, and bindings default to one-way.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(SwitchBoxControl));
        public SwitchBoxControl()
        {
            InitializeComponent();
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object Body
        {
            get => GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }
}
