/*
 * Hosts arbitrary dialog content above a row of up to two buttons and reports clicks by index.
 * Setting ButtonTexts fills or collapses the two buttons and gives each visible one a 320-pixel
 * column. Later width changes shrink those columns while the control is narrower than 800 pixels.
 * DefaultButtonIndex chooses which button Enter activates, and both click handlers forward to
 * ButtonAction with 0 or 1, so the caller decides what a click means.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Windows
{

    /// <summary>
    /// Interaction logic for ContentDialogContentHost.xaml
    /// </summary>
    public partial class ContentDialogContentHost : UserControl
    {
        public static readonly DependencyProperty TheContentProperty = DependencyProperty
            .Register(nameof(TheContent), typeof(object), typeof(ContentDialogContentHost));

        public static readonly DependencyProperty ButtonTextsProperty = DependencyProperty
            .Register(nameof(ButtonTexts), typeof(string[]), typeof(ContentDialogContentHost));

        public static readonly DependencyProperty ButtonActionProperty = DependencyProperty.
           Register(nameof(ButtonAction), typeof(Action<int>), typeof(ContentDialogContentHost));

        /// <summary>
        /// The default of -1 selects neither button. OnPropertyChanged only runs when the value
        /// changes, so -1 never reaches the switch below.
        /// </summary>
        public static readonly DependencyProperty DefaultButtonIndexProperty = DependencyProperty.
          Register(nameof(DefaultButtonIndex), typeof(int), typeof(ContentDialogContentHost), new PropertyMetadata(-1));

        public ContentDialogContentHost()
        {
            InitializeComponent();
        }

        public int DefaultButtonIndex
        {
            get { return (int)GetValue(DefaultButtonIndexProperty); }
            set { SetValue(DefaultButtonIndexProperty, value); }
        }

        public Action<int> ButtonAction
        {
            get { return (Action<int>)GetValue(ButtonActionProperty); }
            set { SetValue(ButtonActionProperty, value); }
        }

        public string[] ButtonTexts
        {
            get { return (string[])GetValue(ButtonTextsProperty); }
            set { SetValue(ButtonTextsProperty, value); }
        }

        public object TheContent
        {
            get { return GetValue(TheContentProperty); }
            set { SetValue(TheContentProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Entries 0 and 1 are both read, so the array must hold at least two elements. A null
            // or empty text collapses that button instead of showing an empty one.
            if (e.Property.Name == nameof(ButtonTexts))
            {
                var buttonTexts = ButtonTexts;
                var grid = this.theGrid;
                if (!string.IsNullOrEmpty(buttonTexts[0]))
                {
                    this.button1.Content = buttonTexts[0];
                }
                else
                {
                    this.button1.Visibility = Visibility.Collapsed;
                }
                if (!string.IsNullOrEmpty(buttonTexts[1]))
                {
                    this.button2.Content = buttonTexts[1];
                }
                else
                {
                    this.button2.Visibility = Visibility.Collapsed;
                }
                // Widths are only set for visible buttons, so a collapsed button's column keeps
                // its existing width.
                if (this.button1.Visibility == Visibility.Visible)
                {
                    grid.ColumnDefinitions[0].Width = new GridLength(320, GridUnitType.Pixel);
                }
                if (this.button2.Visibility == Visibility.Visible)
                {
                    grid.ColumnDefinitions[1].Width = new GridLength(320, GridUnitType.Pixel);
                }
            }
            // ActualWidth is a dependency property, so layout changes arrive here too. Below 800
            // pixels the columns are fitted to the control. With both buttons visible and an
            // ActualWidth of 600, each column becomes 300; with one button visible, its column
            // takes all 600. At 800 or more, the widths are left as they are.
            if (e.Property.Name == "ActualWidth")
            {
                var grid = this.theGrid;
                if (ActualWidth < 800d)
                {

                    if (this.button1.Visibility == Visibility.Visible && this.button2.Visibility == Visibility.Visible)
                    {
                        grid.ColumnDefinitions[0].Width = new GridLength(ActualWidth / 2d, GridUnitType.Pixel);
                        grid.ColumnDefinitions[1].Width = new GridLength(ActualWidth / 2d, GridUnitType.Pixel);
                    }
                    else
                    {
                        if (this.button1.Visibility == Visibility.Visible)
                        {
                            grid.ColumnDefinitions[0].Width = new GridLength(ActualWidth, GridUnitType.Pixel);
                        }
                        if (this.button2.Visibility == Visibility.Visible)
                        {
                            grid.ColumnDefinitions[1].Width = new GridLength(ActualWidth, GridUnitType.Pixel);
                        }

                    }

                }
            }
            // Only indexes 0 and 1 have a button; any other value leaves IsDefault untouched.
            if (e.Property.Name == nameof(DefaultButtonIndex))
            {
                switch (DefaultButtonIndex)
                {
                    case 0: this.button1.IsDefault = true; break;
                    case 1: this.button2.IsDefault = true; break;
                    default:
                        break;
                }
            }
        }

        private void OnClick1(object sender, RoutedEventArgs e)
        {
            // The first button reports index 0 and the second reports 1. With no ButtonAction set,
            // a click does nothing.
            this.ButtonAction?.Invoke(0);
        }

        private void OnClick2(object sender, RoutedEventArgs e)
        {
            this.ButtonAction?.Invoke(1);
        }
    }
}
