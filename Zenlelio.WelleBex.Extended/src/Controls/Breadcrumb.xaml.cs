/*
 * A user control that shows a sequence of items by passing its ItemsSource to the list box named
 * listbox in its XAML whenever that property changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
    /// <summary>
    /// Interaktionslogik für Breadcrumb.xaml
    /// </summary>
    public partial class Breadcrumb : UserControl
    {
        public Breadcrumb()
        {
            InitializeComponent();
        }
        #region ItemsSource DepenendcyProperty

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                                        typeof(IEnumerable<object>),
                                        typeof(Breadcrumb),
                                        new PropertyMetadata(default(IEnumerable<object>)));

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        #endregion

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The changed property is matched by name, so every assignment, null included, is
            // copied to the list box's ItemsSource and replaces what it showed.
            if (e.Property.Name == nameof(ItemsSource))
            {
                listbox.ItemsSource = ItemsSource;
            }
        }
    }
}
