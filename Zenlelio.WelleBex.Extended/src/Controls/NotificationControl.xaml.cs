/*
 * Backs a notification block with the same header, text, message-type and safety-flag properties
 * as the inline message, plus a ButtonPanelContent slot for content the caller supplies. All
 * values are WPF dependency properties that the XAML binds to, and the constructor only loads the
 * markup. The property-change override forwards every change to the base class without extra
 * handling, so the control keeps no state beyond these properties.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WelleBex.Extended.Contracts;

namespace Zenlelio.WelleBex.Extended.Controls
{
  /// <summary>
  ///   Interaction logic for NotificationControl.xaml
  /// </summary>
  public partial class NotificationControl : UserControl
  {
    /// <summary>
    /// Typed as object with no default, so it is null until a caller supplies content; any element,
    /// string or other object is accepted.
    /// </summary>
    public static readonly DependencyProperty ButtonPanelContentProperty = DependencyProperty.Register(
        nameof(ButtonPanelContent), typeof(object), typeof(NotificationControl));

    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register( nameof(Header), typeof( string ), typeof( NotificationControl ) );

    /// <summary>
    /// Defaults to Info, as in the inline message control.
    /// </summary>
    public static readonly DependencyProperty MessageTypeProperty =
        DependencyProperty.Register( nameof(MessageType),
                                     typeof( MessageType ),
                                     typeof( NotificationControl ),
                                     new PropertyMetadata( MessageType.Info ) );

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register( nameof(Text), typeof( string ), typeof( NotificationControl ) );

    /// <summary>
    /// Both safety flags default to false and are not checked against each other, so a caller may
    /// set both.
    /// </summary>
    public static readonly DependencyProperty IsSafetyWarningProperty =
        DependencyProperty.Register( nameof(IsSafetyWarning),
                                     typeof( bool ),
                                     typeof( NotificationControl ),
                                     new PropertyMetadata( false ) );

    public static readonly DependencyProperty IsSafetyCautionProperty =
        DependencyProperty.Register( nameof(IsSafetyCaution),
                                     typeof( bool ),
                                     typeof( NotificationControl ),
                                     new PropertyMetadata( false ) );

    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationControl"/> class.
    /// </summary>
    public NotificationControl()
    {
      // Must run before any named element from the markup is used, since this call creates those
      // elements.
      this.InitializeComponent();
    }


    public bool IsSafetyWarning
    {
      get => (bool)GetValue( IsSafetyWarningProperty );
      set => SetValue( IsSafetyWarningProperty, value );
    }

    public bool IsSafetyCaution
    {
      get => (bool)GetValue( IsSafetyCautionProperty );
      set => SetValue( IsSafetyCautionProperty, value );
    }

    /// <summary>
    ///   Gets or sets the <see cref="T:System.Object" /> content of the button panel.
    /// </summary>
    public object ButtonPanelContent
    {
      // No cast is needed, because the property is typed as object.
      get => GetValue( ButtonPanelContentProperty );
      set => SetValue( ButtonPanelContentProperty, value );
    }

    /// <summary>
    ///   Gets or Sets the <see cref="T:System.String" /> MessageContent property.
    /// </summary>
    public string Header
    {
      get => (string)GetValue( HeaderProperty );
      set => SetValue( HeaderProperty, value );
    }

    /// <summary>
    ///   Gets or sets the <see cref="T:System.Type" /> type of the message.
    /// </summary>
    public MessageType MessageType
    {
      get => (MessageType)GetValue( MessageTypeProperty );
      set => SetValue( MessageTypeProperty, value );
    }

    /// <summary>
    ///   Gets or Sets the <see cref="T:System.String" /> MessageContent property.
    /// </summary>
    public string Text
    {
      get => (string)GetValue( TextProperty );
      set => SetValue( TextProperty, value );
    }

    /// <inheritdoc />
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // The base call must stay: FrameworkElement uses it to update layout, inherited values and
      // triggers when a dependency property changes.
      base.OnPropertyChanged( e );
    }
  }
}
