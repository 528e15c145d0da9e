/*
 * UserControl that shows a message of a given MessageBoxType, with up to two text lines and an
 * optional button. Each setting is a dependency property, so a parent view can bind it, and the
 * CLR wrappers only forward to GetValue and SetValue. HideMessageCommand collapses the control
 * itself, and it stays hidden until something makes it visible again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for ErrorMessageControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ErrorMessageControl : UserControl
    {
        /// <summary>
        /// Defaults to MessageBoxType.Info when the user of the control sets no type.
        /// </summary>
        public static readonly DependencyProperty MessageBoxTypeProperty =
      DependencyProperty.Register("MessageBoxType", typeof(MessageBoxType), typeof(ErrorMessageControl),
                                  new PropertyMetadata(MessageBoxType.Info));

        /// <summary>
        /// Message type.
        /// </summary>
        public MessageBoxType MessageBoxType
        {
            // XAML bindings call GetValue and SetValue directly rather than these accessors, so
            // logic added to a wrapper would not run for bound values.
            get
            {
                return (MessageBoxType)this.GetValue(MessageBoxTypeProperty);
            }

            set
            {
                this.SetValue(MessageBoxTypeProperty, value);
            }
        }

        /// <summary>
        /// Null by default; the text comes only from what the parent sets or binds.
        /// </summary>
        public static readonly DependencyProperty Line1Property =
        DependencyProperty.Register("Line1", typeof(string), typeof(ErrorMessageControl),
                                    new PropertyMetadata(null));

        /// <summary>
        /// Error message line 1.
        /// </summary>
        public string Line1
        {
            get
            {
                return (string)this.GetValue(Line1Property);
            }

            set
            {
                this.SetValue(Line1Property, value);
            }
        }

        /// <summary>
        /// Null by default and independent of Line1, so either line can be left empty on its own.
        /// </summary>
        public static readonly DependencyProperty Line2Property =
      DependencyProperty.Register("Line2", typeof(string), typeof(ErrorMessageControl),
                                  new PropertyMetadata(null));

        /// <summary>
        /// Error message line 2.
        /// </summary>
        public string Line2
        {
            get
            {
                return (string)this.GetValue(Line2Property);
            }

            set
            {
                this.SetValue(Line2Property, value);
            }
        }

        /// <summary>
        /// Null by default, so the button has no caption unless one is supplied.
        /// </summary>
        public static readonly DependencyProperty ButtonTitleProperty =
      DependencyProperty.Register("ButtonTitle", typeof(string), typeof(ErrorMessageControl),
                                  new PropertyMetadata(null));

        /// <summary>
        /// Title of the button. Optional.
        /// </summary>
        public string ButtonTitle
        {
            get
            {
                return (string)this.GetValue(ButtonTitleProperty);
            }

            set
            {
                this.SetValue(ButtonTitleProperty, value);
            }
        }

        /// <summary>
        /// Null by default, so a click runs nothing until a command is bound.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty =
DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(ErrorMessageControl),
                            new PropertyMetadata(null));

        /// <summary>
        /// Command to excute when the button is clicked.
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                return (ICommand)this.GetValue(ButtonCommandProperty);
            }

            set
            {
                this.SetValue(ButtonCommandProperty, value);
            }
        }

        /// <summary>
        /// A plain bool defaulting to false, so a parent that never sets it gets the false state.
        /// </summary>
        public static readonly DependencyProperty ShowHideMessageButtonProperty =
DependencyProperty.Register("ShowHideMessageButton", typeof(bool), typeof(ErrorMessageControl),
                            new PropertyMetadata(false));

        /// <summary>
        /// Indicator wether the message button should be displayed or not.
        /// </summary>
        public bool ShowHideMessageButton
        {
            get
            {
                return (bool)this.GetValue(ShowHideMessageButtonProperty);
            }

            set
            {
                this.SetValue(ShowHideMessageButtonProperty, value);
            }
        }

        /// <summary>
        /// Close the message control.
        /// </summary>
        public ICommand HideMessageCommand
        {
            get
            {
                // Each read returns a new RelayCommand. SetCurrentValue changes Visibility without
                // replacing a binding or local value a parent placed on it, so that binding
                // survives and can make the control visible again later.
                return new RelayCommand(_ => this.SetCurrentValue(VisibilityProperty, Visibility.Collapsed));
            }
        }

        /// <summary>
        /// Initializes a new view.
        /// </summary>
        public ErrorMessageControl()
        {
            this.InitializeComponent();
        }
    }
}
