/*
 * An Expander that only adds a Hierarchy dependency property of type ExpanderToolboxHierarchy; it
 * changes no Expander behaviour itself.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.WelleBex.Extended.Contracts;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class ExpanderToolbox : Expander
    {
        /// <summary>
        /// Each instance starts at H1 until another level is assigned.
        /// </summary>
        public static readonly DependencyProperty HierarchyProperty =
            DependencyProperty.Register("Hierarchy", typeof(ExpanderToolboxHierarchy), typeof(ExpanderToolbox), new PropertyMetadata(ExpanderToolboxHierarchy.H1));

        public ExpanderToolboxHierarchy Hierarchy
        {
            get { return (ExpanderToolboxHierarchy)GetValue(HierarchyProperty); }
            set { SetValue(HierarchyProperty, value); }
        }
    }
}
