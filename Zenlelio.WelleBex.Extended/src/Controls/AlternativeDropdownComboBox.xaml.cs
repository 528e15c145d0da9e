/*
 * A combo box that adds a label, an icon, a string parameter and a parameter width for its XAML
 * template to show. The width setter uses the same 40 to 120 inclusive check as
 * AlternativeDropdown, so both controls accept the same widths.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public partial class AlternativeDropdownComboBox : ComboBox
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(AlternativeDropdownComboBox), new PropertyMetadata("Label"));

        /// <summary>
        /// Registered as an attached property owned by GhostLabel rather than by this class; the
        /// Icon wrapper below reads and writes that attached property on this combo box.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(object), typeof(GhostLabel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(string), typeof(AlternativeDropdownComboBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ParameterWidthProperty =
            DependencyProperty.Register("ParameterWidth", typeof(double), typeof(AlternativeDropdownComboBox), new PropertyMetadata(70.0));

        public AlternativeDropdownComboBox()
        {
            InitializeComponent();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Parameter
        {
            get { return (string)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        public double ParameterWidth
        {
            get { return (double)GetValue(ParameterWidthProperty); }
            set
            {
                // Out-of-range widths such as 150 are dropped and the current value stays.
                if (AlternativeDropdown.IsParameterInRange(value))
                {
                    SetValue(ParameterWidthProperty, value);
                }
            }
        }
    }
}
