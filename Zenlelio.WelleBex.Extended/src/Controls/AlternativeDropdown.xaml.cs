/*
 * A toggle button that presents a label, two formatted parameter values with adjustable widths and
 * a flyout control, all exposed as dependency properties for its XAML template to bind. Applying
 * the template looks up the part named PART_Popup and subscribes to its Closed event, so closing
 * the popup unchecks the button and keeps the checked state in step with the popup. Both width
 * setters go through the same 40 to 120 range check that the combo-box variant also uses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public partial class AlternativeDropdown : ToggleButton
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(AlternativeDropdown), new PropertyMetadata("Label"));

        public static readonly DependencyProperty Parameter1Property =
            DependencyProperty.Register("Parameter1", typeof(object), typeof(AlternativeDropdown), new PropertyMetadata(null));

        public static readonly DependencyProperty Parameter1WidthProperty =
            DependencyProperty.Register("Parameter1Width", typeof(double), typeof(AlternativeDropdown), new PropertyMetadata(70.0));

        public static readonly DependencyProperty Parameter1StringFormatProperty =
            DependencyProperty.Register("Parameter1StringFormat", typeof(string), typeof(AlternativeDropdown), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty Parameter2Property =
            DependencyProperty.Register("Parameter2", typeof(object), typeof(AlternativeDropdown), new PropertyMetadata(null));

        public static readonly DependencyProperty Parameter2WidthProperty =
            DependencyProperty.Register("Parameter2Width", typeof(double), typeof(AlternativeDropdown), new PropertyMetadata(70.0));

        public static readonly DependencyProperty Parameter2StringFormatProperty =
            DependencyProperty.Register("Parameter2StringFormat", typeof(string), typeof(AlternativeDropdown), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ContentFlyoutProperty =
            DependencyProperty.Register("ContentFlyout", typeof(Control), typeof(AlternativeDropdown), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AlternativeDropdown), new PropertyMetadata(false));

        /// <summary>
        /// Holds the popup found in the current template so its Closed handler can be removed again
        /// when the template is replaced.
        /// </summary>
        private Popup popup;

        public AlternativeDropdown()
        {
            InitializeComponent();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public object Parameter1
        {
            get { return GetValue(Parameter1Property); }
            set { SetValue(Parameter1Property, value); }
        }

        public double Parameter1Width
        {
            get { return (double)GetValue(Parameter1WidthProperty); }
            set
            {
                // Values outside 40 to 120 are ignored without error and the previous width stays;
                // for example assigning 30 leaves the default 70, while 40 and 120 themselves are
                // accepted.
                if (IsParameterInRange(value))
                {
                    SetValue(Parameter1WidthProperty, value);
                }
            }
        }

        public string Parameter1StringFormat
        {
            get { return (string)GetValue(Parameter1StringFormatProperty); }
            set { SetValue(Parameter1StringFormatProperty, value); }
        }

        public object Parameter2
        {
            get { return GetValue(Parameter2Property); }
            set { SetValue(Parameter2Property, value); }
        }

        public double Parameter2Width
        {
            get { return (double)GetValue(Parameter2WidthProperty); }
            set
            {
                // Same range rule as Parameter1Width.
                if (IsParameterInRange(value))
                {
                    SetValue(Parameter2WidthProperty, value);
                }
            }
        }

        public string Parameter2StringFormat
        {
            get { return (string)GetValue(Parameter2StringFormatProperty); }
            set { SetValue(Parameter2StringFormatProperty, value); }
        }

        public Control ContentFlyout
        {
            get { return (Control)GetValue(ContentFlyoutProperty); }
            set { SetValue(ContentFlyoutProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching from the previous popup first keeps a re-applied template from leaving a
            // handler on the old popup, which would otherwise still uncheck this button when that
            // popup closes.
            if (popup is not null)
            {
                popup.Closed -= PopupOnClosed;
            }

            // The as cast leaves popup null when the template has no Popup of that name, so the
            // button still works, just without unchecking on close.
            popup = GetTemplateChild("PART_Popup") as Popup;

            if (popup is not null)
            {
                popup.Closed += PopupOnClosed;
            }
        }

        /// <summary>
        /// Inclusive bounds shared with AlternativeDropdownComboBox.ParameterWidth: 40 and 120
        /// pass, 39.9 and 120.1 fail.
        /// </summary>
        internal static bool IsParameterInRange(double numericValue)
        {
            return numericValue >= 40.0 && numericValue <= 120.0;
        }

        private void PopupOnClosed(object sender, System.EventArgs e)
        {
            // Only an IsChecked of true is reset; false and the null third state are left
            // unchanged.
            if (IsChecked == true)
            {
                IsChecked = false;
            }
        }
    }
}
