/*
 * A trigger action that flips a named boolean property on the combo box that visually contains its
 * target; for example a PropertyName of IsDropDownOpen opens a closed drop-down or closes an open
 * one.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Zenlelio.WelleBex.Basic.Internal;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class AlternativeDropdownComboBoxTogglePropertyAction : TriggerAction<DependencyObject>
    {
        public string PropertyName { get; set; }

        public object TargetObject { get; set; }

        protected override void Invoke(object parameter)
        {
            // A TargetObject that is not a DependencyObject falls back to the element the action
            // is attached to.
            var target = this.TargetObject as DependencyObject ?? this.AssociatedObject;

            if (target == null || string.IsNullOrEmpty(this.PropertyName)) return;

            var parentCombobox = ExtendedVisualTreeHelper.FindVisualParent(target, typeof(ComboBox), false);
            var propertyInfo = parentCombobox.GetType().GetProperty(this.PropertyName, BindingFlags.Public | BindingFlags.Instance);
            // Properties that are missing, non-public or not exactly bool are skipped without
            // error.
            if (propertyInfo != null && propertyInfo.PropertyType == typeof(bool))
            {
                var currentValue = (bool)propertyInfo.GetValue(parentCombobox);
                propertyInfo.SetValue(parentCombobox, !currentValue);
            }
        }
    }
}
