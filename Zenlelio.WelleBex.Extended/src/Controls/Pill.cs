/*
 * A button styled as a pill that can hide itself. When IsCloseable is true, the template's close
 * button collapses the pill and raises a bubbling Closed event; when it is false, that close
 * button is collapsed instead. The close button is looked up and wired once each time the template
 * is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
  /// <summary>
  /// Declares the named close button the template may supply; a template without it still works,
  /// only without closing.
  /// </summary>
  [TemplatePart( Name = "PART_CloseButton", Type = typeof(Button) )]
  public class Pill : Button
  {
    /// <summary>
    /// Bubbles, so a parent container can handle Closed from any pill inside it with one handler.
    /// </summary>
    public static readonly RoutedEvent ClosedRoutedEvent = EventManager.RegisterRoutedEvent(
        nameof(Closed),
        RoutingStrategy.Bubble,
        typeof(EventHandler<EventArgs>),
        typeof(Pill));

    /// <summary>
    /// Defaults to true, so pills are closeable unless told otherwise.
    /// </summary>
    public static readonly DependencyProperty IsCloseableProperty = DependencyProperty.Register(
        nameof(IsCloseable),
        typeof(bool),
        typeof(Pill),
        new PropertyMetadata(true));

    private Button closeButton;

    static Pill()
    {
      // Makes WPF look up the default style keyed to Pill instead of the Button style.
      DefaultStyleKeyProperty.OverrideMetadata( typeof(Pill), new FrameworkPropertyMetadata( typeof(Pill) ) );
    }

    public event RoutedEventHandler Closed
    {
      add => AddHandler( ClosedRoutedEvent, value );
      remove => RemoveHandler( ClosedRoutedEvent, value );
    }

    public bool IsCloseable
    {
      get => (bool)GetValue( IsCloseableProperty );
      set => SetValue( IsCloseableProperty, value );
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      closeButton = GetTemplateChild( "PART_CloseButton" ) as Button;

      if (closeButton == null)
      {
        return;
      }

      // Read only here, so changing IsCloseable after the template is applied does not show, hide
      // or rewire the close button.
      if (!IsCloseable)
      {
        closeButton.Visibility = Visibility.Collapsed;
      }
      else
      {
        closeButton.Click += CloseButton_Click;
      }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      // The pill collapses before Closed is raised, so handlers already see it hidden.
      Visibility = Visibility.Collapsed;
      RaiseEvent( new RoutedEventArgs( ClosedRoutedEvent ) );
    }
  }
}
