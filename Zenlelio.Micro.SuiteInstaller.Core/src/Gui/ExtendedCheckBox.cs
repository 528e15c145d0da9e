/*
 * A CheckBox subclass that adds a bindable CheckMarkColor brush and tells WPF to look up a default
 * style keyed to this type instead of the CheckBox one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    [ExcludeFromCodeCoverage]
    public class ExtendedCheckBox : CheckBox
    {
        /// <summary>
        /// Defaults to null, so no check-mark brush is set unless a style, binding or setter
        /// supplies one.
        /// </summary>
        public static readonly DependencyProperty CheckMarkColorProperty =
            DependencyProperty.Register("CheckMarkColor", typeof(Brush), typeof(ExtendedCheckBox), new UIPropertyMetadata(null));

        static ExtendedCheckBox()
        {
            // Without this override the control would be styled as a plain CheckBox; with it, a
            // style keyed to ExtendedCheckBox must exist in theme resources to give it a template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedCheckBox), new FrameworkPropertyMetadata(typeof(ExtendedCheckBox)));
        }

        public Brush CheckMarkColor
        {
            get { return (Brush)GetValue(CheckMarkColorProperty); }
            set { SetValue(CheckMarkColorProperty, value); }
        }
    }
}
