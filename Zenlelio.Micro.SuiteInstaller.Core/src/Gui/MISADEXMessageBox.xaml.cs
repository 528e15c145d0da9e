/*
 * Shows a modal WPF dialog with up to three buttons, whose texts, header, message and type are
 * dependency properties bound on the window itself. The static ShowDialog overloads build an
 * instance and take button texts either from the caller or from a MessageBoxButton choice. They
 * then show it modally and map the chosen button index to a MessageBoxResult. The buttons, icon
 * and frame brush are built once, from the texts present at that moment, either just before
 * showing or when the window becomes visible. A click, or a key matching a button text's first
 * letter, stores the index in SelectedIndex and closes the window, and mouse drags move the
 * window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    /// <summary>
    /// Modal message box window with up to three buttons.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class MISADEXMessageBox : Window
    {
        /// <summary>
        /// Dependency properties back every display setting, so the XAML can bind to them through
        /// MainGrid's DataContext. Defaults are null except where given below.
        /// </summary>
        public static readonly DependencyProperty CustomContentProperty =
            DependencyProperty.Register("CustomContent", typeof(object), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// The blue default is replaced by the type's brush when the button grid is built.
        /// </summary>
        public static readonly DependencyProperty FrameBrushProperty =
            DependencyProperty.Register("FrameBrush", typeof(Brush), typeof(MISADEXMessageBox), new PropertyMetadata(Brushes.Blue));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageBoxTypeProperty =
            DependencyProperty.Register("MessageBoxType", typeof(MessageBoxType), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(MessageBoxType.Info));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty MoreInfoProperty =
            DependencyProperty.Register("MoreInfo", typeof(string), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Default 0 makes the first button the Enter button. It is also the value read as the
        /// result when no button sets it.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(0));

        /// <summary>
        /// Default -1 matches no button index, so no button is marked as cancel unless a caller
        /// sets this.
        /// </summary>
        public static readonly DependencyProperty CancelIndexProperty =
            DependencyProperty.Register("CancelIndex", typeof(int), typeof(MISADEXMessageBox),
                                        new PropertyMetadata(-1));

        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register("Symbol", typeof(object), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text1InfoProperty =
            DependencyProperty.Register("Text1Info", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text1Property =
            DependencyProperty.Register("Text1", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text2InfoProperty =
            DependencyProperty.Register("Text2Info", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text2Property =
            DependencyProperty.Register("Text2", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text3InfoProperty =
            DependencyProperty.Register("Text3Info", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty Text3Property =
            DependencyProperty.Register("Text3", typeof(string), typeof(MISADEXMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// Set once the buttons exist, so the second trigger (private ShowDialog or the visibility
        /// change) does not rebuild them.
        /// </summary>
        private bool buttonGridUpdated;
        /// <summary>
        /// Pointer position inside the window at mouse-down. Each move shifts the window by the
        /// pointer's offset from this point.
        /// </summary>
        private Point dragStart;
        private bool isDragging;

        public MISADEXMessageBox()
        {
            InitializeComponent();
            // One command serves all generated buttons; each button passes its own index as the
            // parameter.
            ChooseCommand = new RelayCommand(Choose, CanChoose);
            // Bindings in the XAML resolve against this window only under MainGrid.
            MainGrid.DataContext = this;
        }

        /// <summary>
        /// A new command is created on every read; OnLoaded reads it once to bind F1.
        /// </summary>
        public ICommand OpenUserGuide => new RelayCommand(parameter => ExternalCommands.OpenUserGuide(null, null), null);

        /// <summary>
        /// If set, overrides the Symbol. Use with care.
        /// </summary>
        public object CustomContent
        {
            get => GetValue(CustomContentProperty);
            set => SetValue(CustomContentProperty, value);
        }

        /// <summary>
        /// Frame Brush. Automatically set by MessageBoxType
        /// </summary>
        public Brush FrameBrush { get => (Brush)GetValue(FrameBrushProperty); set => SetValue(FrameBrushProperty, value); }

        /// <summary>
        /// Header of the Message Box.
        /// </summary>
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        /// <summary>
        /// Info to be displayed below the Message.
        /// </summary>
        public string Info { get => (string)GetValue(InfoProperty); set => SetValue(InfoProperty, value); }

        /// <summary>
        ///     Message.
        /// </summary>
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

        /// <summary>
        /// Dialog Type.
        /// </summary>
        public MessageBoxType MessageBoxType { get => (MessageBoxType)GetValue(MessageBoxTypeProperty); set => SetValue(MessageBoxTypeProperty, value); }

        /// <summary>
        /// More Info Text. Displayed in a Text Box when set.
        /// </summary>
        public string MoreInfo { get => (string)GetValue(MoreInfoProperty); set => SetValue(MoreInfoProperty, value); }

        /// <summary>
        /// Shows, which button was clicked or which index is the default.
        /// Can be set to "0" to "2".
        /// </summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        /// <summary>
        /// Index of the button, that should react on the Escape key. Use "-1" to disable Escape.
        /// </summary>
        public int CancelIndex { get => (int)GetValue(CancelIndexProperty); set => SetValue(CancelIndexProperty, value); }

        /// <summary>
        /// Symbol to display left of the message.
        /// </summary>
        public object Symbol { get => GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }

        /// <summary>
        /// Optional, Info Text of the first button.
        /// </summary>
        public string Text1Info { get => (string)GetValue(Text1InfoProperty); set => SetValue(Text1InfoProperty, value); }

        /// <summary>
        /// First Button Text.
        /// </summary>
        public string Text1 { get => (string)GetValue(Text1Property); set => SetValue(Text1Property, value); }

        /// <summary>
        /// Optional, Info Text of the second button.
        /// </summary>
        public string Text2Info { get => (string)GetValue(Text2InfoProperty); set => SetValue(Text2InfoProperty, value); }

        /// <summary>
        /// Second Button Text.
        /// </summary>
        public string Text2 { get => (string)GetValue(Text2Property); set => SetValue(Text2Property, value); }

        /// <summary>
        /// Optional, Info Text of the third button.
        /// </summary>
        public string Text3Info { get => (string)GetValue(Text3InfoProperty); set => SetValue(Text3InfoProperty, value); }

        /// <summary>
        /// Third Button Text.
        /// </summary>
        public string Text3 { get => (string)GetValue(Text3Property); set => SetValue(Text3Property, value); }

        private ICommand ChooseCommand { get; }

        /// <summary>
        /// Shows a modal dialog with given message.
        /// </summary>
        public static MessageBoxResult ShowDialog(string message, MessageBoxType type, MessageBoxButton buttons, string text1, string text2 = null, string text3 = null)
        {
            // The header comes from the application's display name. The button enum is used only
            // to interpret the clicked index, and the texts are taken as given.
            string header = ApplicationEnvironment.GetDisplayName();
            return ShowDialog(header, message, type, buttons, text1, text2, text3);
        }

        /// <summary>
        /// Creates the message box as error block with a single cancel button. Message box is shown modal.
        /// </summary>
        public static void ShowErrorMessageBox(string message, string header)
        {
            // The Error type selects the error icon and brush. The single button is labelled
            // Cancel and is the default.
            MISADEXMessageBox messageBox = new()
            {
                MessageBoxType = MessageBoxType.Error,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Header = header,
                Message = message,
                SelectedIndex = 0,
                Text1 = StringResources.Cancel
            };
            // Resolves to the private ShowDialog below, which builds the buttons before the base
            // method shows the window.
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Shows a modal dialog with given message.
        /// </summary>
        public static MessageBoxResult ShowDialog(string header, string message, MessageBoxType type, MessageBoxButton buttons, string text1, string text2 = null, string text3 = null, string infoMessage = null)
        {
            // Button texts are used as passed, so a null text2 gives a single button.
            MISADEXMessageBox messageBox = new()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MessageBoxType = type,
                Header = header,
                Message = message,
                Text1 = text1,
                Text2 = text2,
                Text3 = text3,
                Info = infoMessage
            };

            messageBox.ShowDialog();
            // The index is mapped by the enum whatever the texts say: YesNoCancel with index 2
            // gives Cancel.
            return GetResult(buttons, messageBox.SelectedIndex);
        }

        public static MessageBoxResult ShowDialog(string message, MessageBoxType type, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            // Uses the main window as owner and the application's display name as the header.
            return ShowDialog(Application.Current.MainWindow, ApplicationEnvironment.GetDisplayName(), message, type, buttons);
        }

        public static MessageBoxResult ShowDialog(string header, string message, MessageBoxType type, MessageBoxButton buttons = MessageBoxButton.OK, string info = null)
        {
            return ShowDialog(Application.Current.MainWindow, header, message, type, buttons, info);
        }

        public static MessageBoxResult ShowDialog(Window parentWindow, string header, string message, MessageBoxType messageBoxType, MessageBoxButton messageBoxButton, string info = null)
        {
            MISADEXMessageBox box = new()
            {
                Owner = parentWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MessageBoxType = messageBoxType,
                Header = header,
                Message = message,
                Info = info
            };

            // Fills the texts in the order GetResult expects: OK or Yes at index 0, No or Cancel
            // at index 1, and Cancel at index 2.
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    box.Text1 = StringResources.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    box.Text1 = StringResources.OK;
                    box.Text2 = StringResources.Cancel;
                    break;
                case MessageBoxButton.YesNoCancel:
                    box.Text1 = StringResources.Yes;
                    box.Text2 = StringResources.No;
                    box.Text3 = StringResources.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    box.Text1 = StringResources.Yes;
                    box.Text2 = StringResources.No;
                    break;
            }

            box.ShowDialog();
            return GetResult(messageBoxButton, box.SelectedIndex);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Covers windows shown through the inherited Window.ShowDialog or Show, which skip the
            // private ShowDialog. The flag in UpdateButtonGrid keeps the build to one run.
            if (e.Property.Name == nameof(IsVisible) && IsVisible)
            {
                UpdateButtonGrid();
            }
        }

        private static Key GetKeyFromString(string s)
        {
            Key key = Key.None;

            if (string.IsNullOrEmpty(s))
            {
                return key;
            }

            // Parses only the first character as a Key name, ignoring case: "OK" gives Key.O and
            // "Cancel" gives Key.C.
            return !Enum.TryParse(s[..1], true, out key) ? Key.None : key;
        }

        /// <summary>
        /// OK always maps to OK whatever the index. For the other layouts, index 0 is the positive
        /// answer and any other index, including -1, a negative one.
        /// </summary>
        private static MessageBoxResult GetResult(MessageBoxButton messageBoxButton, int selectedIndex)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    return selectedIndex == 0 ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                case MessageBoxButton.YesNoCancel:
                    // Index 1 means No; 2 and any other value mean Cancel.
                    switch (selectedIndex)
                    {
                        case 0:
                            return MessageBoxResult.Yes;
                        case 1:
                            return MessageBoxResult.No;

                        default:
                            return MessageBoxResult.Cancel;
                    }
                case MessageBoxButton.YesNo:
                    return selectedIndex == 0 ? MessageBoxResult.Yes : MessageBoxResult.No;

                default:
                    // Only the four button layouts handled above are accepted.
                    throw new ArgumentOutOfRangeException(nameof(messageBoxButton));
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog inside this class so the static helpers build the buttons first.
        /// Callers outside the class, where this member is private, still reach the inherited
        /// method.
        /// </summary>
        private new void ShowDialog()
        {
            UpdateButtonGrid();
            base.ShowDialog();
        }

        private bool CanChoose(object obj)
        {
            return true;
        }

        private void Choose(object obj)
        {
            // The parameter is a boxed int, from either a button's CommandParameter or OnKeyDown's
            // loop index.
            SelectedIndex = Convert.ToInt32(obj);
            // SelectedIndex is set first, so the static helpers read the chosen index once the
            // modal loop returns.
            DialogResult = true;
            Close();
        }

        private Brush GetFrameBrush()
        {
            // Looks brushes up in the window's own resources. A missing key or a brush that is not
            // a SolidColorBrush gives null.
            return MessageBoxType switch
            {
                MessageBoxType.Success => Resources["SuccessBrush"] as SolidColorBrush,
                MessageBoxType.Warning => Resources["WarningBrush"] as SolidColorBrush,
                MessageBoxType.Error => Resources["ErrorBrush"] as SolidColorBrush,
                _ => Resources["InfoBrush"] as SolidColorBrush
            };
        }

        private string GetSymbolId()
        {
            // Success, and any type not listed, gets the info icon.
            return MessageBoxType switch
            {
                MessageBoxType.Error => "Icon.Error.svg",
                MessageBoxType.Warning => "Icon.Warning.svg",
                MessageBoxType.Question => "Icon.Question.svg",
                _ => "Icon.Info.svg"
            };
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Each button answers to the first letter of its text. If two texts start with the
            // same letter, only the earlier index is chosen.
            string[] ts = [Text1, Text2, Text3];
            // Texts are matched whether or not a button was built for them.
            for (int intI = 0; intI < ts.Length; intI++)
            {
                if (GetKeyFromString(ts[intI]) == e.Key)
                {
                    Choose(intI);
                    return;
                }
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            IInputElement relativeTo = this;
            // The position is relative to the window, so it stays valid as the window moves.
            dragStart = e.GetPosition(relativeTo);
            isDragging = true;
            // Capture keeps move and up events arriving when a fast drag takes the pointer outside
            // the window.
            CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                IInputElement relativeTo = this;
                double deltaX = e.GetPosition(relativeTo).X - dragStart.X;
                double deltaY = e.GetPosition(relativeTo).Y - dragStart.Y;

                // Moving by the offset puts the pointer back at its grab point relative to the
                // window, so later deltas stay small.
                Left += deltaX;
                Top += deltaY;
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Because the mouse is captured, this also ends the drag when the button is released
            // outside the window.
            ReleaseMouseCapture();
            isDragging = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // F1 opens the user guide while the dialog has focus.
            InputBindings.Add(new KeyBinding(OpenUserGuide, new KeyGesture(Key.F1)));
        }

        private void UpdateButtonGrid()
        {
            if (buttonGridUpdated)
            {
                return;
            }

            buttonGridUpdated = true;

            Grid g = ButtonGrid;
            // Removes any buttons the grid already holds.
            g.Children.Clear();
            // The icon and brush are set only here, so MessageBoxType must be set before the
            // dialog is shown; later changes do not update them.
            Symbol = GetSymbolId();
            FrameBrush = GetFrameBrush();

            string[] ts = [Text1, Text2, Text3];
            string[] infos = [Text1Info, Text2Info, Text3Info];
            // Gives 3 buttons by default, 2 when Text3 is empty, and 1 when Text2 is empty,
            // whatever Text3 holds. With Text2 empty and Text3 set, one button is built in the
            // stacked layout.
            int intTCount = 3;
            // Two or fewer texts put the buttons side by side in equal-width columns; three texts
            // stack them in auto-height rows.
            bool isRowMode = string.IsNullOrEmpty(Text3);
            if (string.IsNullOrEmpty(Text3))
            {
                intTCount = 2;
            }

            if (string.IsNullOrEmpty(Text2))
            {
                intTCount = 1;
            }

            for (int j = 0; j < intTCount; j++)
            {
                Button button = new()
                { Command = ChooseCommand, CommandParameter = j, MinHeight = 64, Name = "Button" + j };
                // Only the button matching SelectedIndex responds to Enter. An index beyond the
                // built buttons leaves no default button.
                if (j == SelectedIndex)
                {
                    button.IsDefault = true;
                }

                // Escape triggers this button only when CancelIndex names it, and the default -1
                // matches none.
                if (j == CancelIndex)
                {
                    button.IsCancel = true;
                }

                StackPanel panel = new() { Orientation = Orientation.Vertical };
                TextBlock t = new() { Text = ts[j], FontSize = 14, HorizontalAlignment = HorizontalAlignment.Center };
                _ = panel.Children.Add(t);
                // A second, smaller line appears only when the matching info text is non-empty.
                if (!string.IsNullOrEmpty(infos[j]))
                {
                    TextBlock info = new() { Text = infos[j], FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center };
                    _ = panel.Children.Add(info);
                }

                panel.VerticalAlignment = VerticalAlignment.Center;
                button.Content = panel;
                // Gives UI automation a stable id for each index.
                AutomationProperties.SetAutomationId(button, $"MISADEXMessageBox_Button_{j}");
                _ = g.Children.Add(button);
                if (isRowMode)
                {
                    // Every side-by-side button gets a top line separating it from the content
                    // above; buttons after the first also get a left line as a divider.
                    button.BorderThickness = new Thickness(0, 1d, 0, 0);
                    if (j > 0)
                    {
                        button.BorderThickness = new Thickness(1, 1, 0, 0);
                    }

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.SetColumn(button, j);
                }
                else
                {
                    button.BorderThickness = new Thickness(0, 1, 0, 0);
                    // Auto height lets each row grow when its button carries an info line.
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    Grid.SetRow(button, j);
                }
            }
        }
    }
}
