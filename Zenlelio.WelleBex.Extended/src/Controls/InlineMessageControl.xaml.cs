/*
 * Holds the settable values of an inline message block: a header, body text, a message type, a
 * size and two safety flags. Each value is a WPF dependency property, so the XAML markup can bind,
 * style and trigger on it. The class adds no behaviour of its own: the constructor only loads the
 * markup, and every CLR property is a thin wrapper over GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WelleBex.Extended.Contracts;

namespace Zenlelio.WelleBex.Extended.Controls
{
  /// <summary>
  ///   Interaction logic for InlineMessageControl.xaml
  /// </summary>
  public partial class InlineMessageControl : UserControl
  {
    /// <summary>
    /// Registered under the name Size, matching the wrapper property below, so XAML and bindings
    /// refer to Size even though the field is named ControlsSizeProperty; when nothing is set the
    /// size is Medium.
    /// </summary>
    public static readonly DependencyProperty ControlsSizeProperty = DependencyProperty.Register(
        nameof(Size),
        typeof( ControlSize ),
        typeof(InlineMessageControl),
        new PropertyMetadata(ControlSize.Medium));

    /// <summary>
    /// No metadata is given, so Header, like Text, stays null until a caller sets it.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register( nameof(Header), typeof( string ), typeof( InlineMessageControl ) );

    /// <summary>
    /// Defaults to Info when the consumer never sets a type.
    /// </summary>
    public static readonly DependencyProperty MessageTypeProperty =
        DependencyProperty.Register( nameof(MessageType),
            typeof( MessageType ),
            typeof( InlineMessageControl ),
            new PropertyMetadata( MessageType.Info ) );

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register( nameof(Text), typeof( string ), typeof( InlineMessageControl ) );


    /// <summary>
    /// The two safety flags are independent and both default to false; nothing here stops both
    /// being true at once.
    /// </summary>
    public static readonly DependencyProperty IsSafetyWarningProperty =
        DependencyProperty.Register( nameof( IsSafetyWarning ),
                                     typeof( bool ),
                                     typeof( InlineMessageControl ),
                                     new PropertyMetadata( false ) );

    public static readonly DependencyProperty IsSafetyCautionProperty =
        DependencyProperty.Register( nameof( IsSafetyCaution ),
                                     typeof( bool ),
                                     typeof( InlineMessageControl ),
                                     new PropertyMetadata( false ) );

    public InlineMessageControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Bindings, styles and animations write the dependency property directly and skip this
    /// wrapper, so any logic placed in these accessors would not run for them.
    /// </summary>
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
    ///   Gets or sets the size of the control.
    /// </summary>
    /// <value>
    ///   The size of the control.
    /// </value>
    public ControlSize Size
    {
      get => (ControlSize)GetValue( ControlsSizeProperty );
      set => SetValue( ControlsSizeProperty, value );
    }

    /// <summary>
    ///   Gets or Sets the <see cref="T:System.String" /> MessageContent property.
    /// </summary>
    public string Text
    {
      get => (string)GetValue( TextProperty );
      set => SetValue( TextProperty, value );
    }
  }
}
