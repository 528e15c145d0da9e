/*
 * Shows a circular progress indicator whose XAML binds to this control's properties through the
 * data context of MainGrid. Those properties are a completion percentage, an indeterminate mode, a
 * flag for showing the percentage, and three brushes for the ring and text. A change to
 * PercentComplete also drives IsPercentCompleteVisible: a number turns the readout on, and NaN
 * turns it off unless the control is indeterminate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.Controls
{
  /// <summary>
  ///   Interaction logic for RadialProgressControl.xaml
  /// </summary>
  public partial class RadialProgressControl : UserControl
  {
    /// <summary>
    /// Defaults to false; when true it keeps the percentage readout from being hidden as
    /// PercentComplete becomes NaN.
    /// </summary>
    public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
        nameof(IsIndeterminate), typeof(bool), typeof(RadialProgressControl), new PropertyMetadata(default(bool)));


    public static readonly DependencyProperty IsPercentCompleteVisibleProperty =
        DependencyProperty.Register( nameof(IsPercentCompleteVisible),
                                     typeof( bool ),
                                     typeof( RadialProgressControl ),
                                     new PropertyMetadata( false ) );

    /// <summary>
    /// The default 0.0 is not NaN, but default values raise no change notification, so the readout
    /// stays hidden until PercentComplete is first set.
    /// </summary>
    public static readonly DependencyProperty PercentCompleteProperty =
        DependencyProperty.Register( nameof(PercentComplete),
                                     typeof( double ),
                                     typeof( RadialProgressControl ),
                                     new PropertyMetadata( 0.0 ) );

    /// <summary>
    ///   Color2 Dependency Property  - border color of the circle
    /// </summary>
    public static readonly DependencyProperty Stroke2Property = DependencyProperty.Register(
        nameof(Stroke2),
        typeof(Brush),
        typeof(RadialProgressControl),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(221, 227, 237))));

    /// <summary>
    ///   Color Dependency Property - border color of the circle
    /// </summary>
    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
        nameof(Stroke),
        typeof(Brush),
        typeof(RadialProgressControl),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(85, 94, 107))));

    /// <summary>
    /// Each brush default is a single instance created at registration and shared by every control
    /// that does not set its own brush.
    /// </summary>
    public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register(
        nameof(TextBrush),
        typeof(Brush),
        typeof(RadialProgressControl),
        new PropertyMetadata( new SolidColorBrush(Color.FromRgb(209, 217, 229))));

    public RadialProgressControl()
    {
      // Must run first, since it creates MainGrid; the data context is set on the grid rather than
      // the control, so a DataContext the consumer gives the control itself still applies to the
      // control's own bindings.
      InitializeComponent();

      // connect the control XAML content to the control properties with a data context.
      MainGrid.DataContext = this;
    }

    public bool IsIndeterminate
    {
      get => (bool)GetValue( IsIndeterminateProperty );
      set => SetValue( IsIndeterminateProperty, value );
    }

    public bool IsPercentCompleteVisible
    {
      get => (bool)GetValue( IsPercentCompleteVisibleProperty );
      set => SetValue( IsPercentCompleteVisibleProperty, value );
    }

    public double PercentComplete
    {
      get => (double)GetValue( PercentCompleteProperty );
      set => SetValue( PercentCompleteProperty, value );
    }

    public Brush Stroke
    {
      get => (Brush)GetValue( StrokeProperty );
      set => SetValue( StrokeProperty, value );
    }

    public Brush Stroke2
    {
      get => (Brush)GetValue( Stroke2Property );
      set => SetValue( Stroke2Property, value );
    }

    public Brush TextBrush
    {
      get => (Brush)GetValue( TextBrushProperty );
      set => SetValue( TextBrushProperty, value );
    }

    /// <inheritdoc />
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged( e );

      // Matches by property name; setting IsPercentCompleteVisible below raises another change for
      // that property, which fails this test, so there is no recursion.
      if (e.Property.Name == nameof(PercentComplete))
      {
        // For example, setting 42 makes the readout visible, while setting NaN hides it when
        // IsIndeterminate is false and leaves it unchanged when IsIndeterminate is true.
        if (!double.IsNaN( PercentComplete ))
        {
          // Checked first so that a readout that is already visible is not set again.
          if (!IsPercentCompleteVisible)
            IsPercentCompleteVisible = true;
        }
        else if (!IsIndeterminate)
          IsPercentCompleteVisible = false;
      }
    }
  }
}
