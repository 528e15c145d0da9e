/*
 * Modal message box window that shows a header, message and extra text above up to three choice
 * buttons built at runtime. ShowExtended copies its arguments into dependency properties and shows
 * the window. Before the window appears, UpdateButtonGrid builds the buttons once, along with the
 * symbol and frame color. Clicking a button through ChooseCommand, or pressing the key that
 * matches the first letter of a button text, stores that button's index in SelectedIndex and
 * accepts the dialog. ShowExtended then returns SelectedIndex if the dialog was accepted and
 * CancelIndex otherwise. Pressing the mouse anywhere on the window and moving it drags the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WelleBex.Extended.Contracts;
using Zenlelio.WelleBex.Extended.Internal;

namespace Zenlelio.WelleBex.Extended.Windows
{
    public partial class MessageBoxWindow : Window, IExtendedMessageBox
    {
        /// <summary>
        /// The default of -1 marks no button as the cancel button. This value is also what
        /// ShowExtended returns when the dialog is not accepted.
        /// </summary>
        public static readonly DependencyProperty CancelIndexProperty = DependencyProperty.Register(nameof(CancelIndex), typeof(int), typeof(MessageBoxWindow), new PropertyMetadata(-1));

        public static readonly DependencyProperty CustomContentProperty = DependencyProperty.Register(nameof(CustomContent), typeof(object), typeof(MessageBoxWindow), new PropertyMetadata(null));

        /// <summary>
        /// Blue is only the initial value; UpdateButtonGrid replaces it with a color chosen from
        /// MessageBoxType.
        /// </summary>
        public static readonly DependencyProperty FrameBrushProperty = DependencyProperty.Register(nameof(FrameBrush), typeof(Brush), typeof(MessageBoxWindow), new PropertyMetadata(Brushes.Blue));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register(nameof(Info), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty MessageBoxTypeProperty = DependencyProperty.Register(nameof(MessageBoxType), typeof(MessageBoxType), typeof(MessageBoxWindow), new PropertyMetadata(MessageBoxType.Info));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty MoreInfoProperty = DependencyProperty.Register(nameof(MoreInfo), typeof(string), typeof(MessageBoxWindow));

        /// <summary>
        /// The default of 0 makes the first button the default and focused one.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(MessageBoxWindow), new PropertyMetadata(0));

        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(nameof(Symbol), typeof(object), typeof(MessageBoxWindow));

        public static readonly DependencyProperty Text1InfoProperty = DependencyProperty.Register(nameof(Text1Info), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty Text1Property = DependencyProperty.Register(nameof(Text1), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty Text2InfoProperty = DependencyProperty.Register(nameof(Text2Info), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty Text2Property = DependencyProperty.Register(nameof(Text2), typeof(string), typeof(MessageBoxWindow));

        public static readonly DependencyProperty Text3InfoProperty = DependencyProperty.Register(nameof(Text3Info), typeof(string), typeof(MessageBoxWindow));
        
        public static readonly DependencyProperty Text3Property = DependencyProperty.Register(nameof(Text3), typeof(string), typeof(MessageBoxWindow));

        /// <summary>
        /// Set on the first UpdateButtonGrid call so the buttons are built only once, even though
        /// both ShowDialog and the IsVisible change reach that method.
        /// </summary>
        private bool buttonGridUpdated = false;

        /// <summary>
        /// Pointer position relative to the window at mouse-down; used as the reference point while
        /// dragging.
        /// </summary>
        private Point dragStart;

        private bool isDragging = false;

        public MessageBoxWindow()
        {
            InitializeComponent();
            // The command must exist before UpdateButtonGrid assigns it to the generated buttons.
            // MainGrid binds against this window's properties.
            ChooseCommand = new ToolRelayCommand(Choose, CanChoose);
            MainGrid.DataContext = this;
        }

        public int CancelIndex
        {
            get { return (int)GetValue(CancelIndexProperty); }
            set { SetValue(CancelIndexProperty, value); }
        }

        public object CustomContent
        {
            get { return GetValue(CustomContentProperty); }
            set { SetValue(CustomContentProperty, value); }
        }

        public Brush FrameBrush
        {
            get { return (Brush)GetValue(FrameBrushProperty); }
            set { SetValue(FrameBrushProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public MessageBoxType MessageBoxType
        {
            get { return (MessageBoxType)GetValue(MessageBoxTypeProperty); }
            set { SetValue(MessageBoxTypeProperty, value); }
        }

        public string MoreInfo
        {
            get { return (string)GetValue(MoreInfoProperty); }
            set { SetValue(MoreInfoProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object Symbol
        {
            get { return GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set { SetValue(Text1Property, value); }
        }

        public string Text1Info
        {
            get { return (string)GetValue(Text1InfoProperty); }
            set { SetValue(Text1InfoProperty, value); }
        }

        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        public string Text2Info
        {
            get { return (string)GetValue(Text2InfoProperty); }
            set { SetValue(Text2InfoProperty, value); }
        }

        public string Text3
        {
            get { return (string)GetValue(Text3Property); }
            set { SetValue(Text3Property, value); }
        }

        public string Text3Info
        {
            get { return (string)GetValue(Text3InfoProperty); }
            set { SetValue(Text3InfoProperty, value); }
        }

        private ICommand ChooseCommand { get; }

        /// <summary>
        /// Hides Window.ShowDialog so the buttons exist before the window is shown. A call through
        /// a Window reference skips this method, but the IsVisible handler still builds the grid.
        /// </summary>
        public new bool? ShowDialog()
        {
            this.UpdateButtonGrid();
            return base.ShowDialog();
        }

        /// <summary>
        /// Assigns every argument to its property before showing the window, because
        /// UpdateButtonGrid reads them when it runs. A null owner falls back to the application's
        /// main window.
        /// </summary>
        public int ShowExtended(Window owner, MessageBoxType messageBoxType, int selectedIndex, string header, string message, string info, string text1, string text1Info, string text2, string text2Info, string text3, string text3Info, string moreInfo, int cancelIndex = -1, object customContent = null, Point leftTop = default)
        {
            this.Owner = owner ?? Application.Current.MainWindow;
            this.MessageBoxType = messageBoxType;
            this.Header = header;
            this.Message = message;
            this.Info = info;
            this.Text1 = text1;
            this.Text1Info = text1Info;
            this.Text2 = text2;
            this.Text2Info = text2Info;
            this.Text3 = text3;
            this.Text3Info = text3Info;
            this.SelectedIndex = selectedIndex;
            this.CancelIndex = cancelIndex;
            this.MoreInfo = moreInfo;
            this.CustomContent = customContent;
            // A leftTop of (0,0) keeps the normal startup location. Otherwise the window is placed
            // relative to the owner: with the owner at (100,50) and leftTop (20,30), it opens at
            // (120,80).
            if (leftTop != default && this.Owner != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = this.Owner.Left + leftTop.X;
                this.Top = this.Owner.Top + leftTop.Y;
            }
            var dialogResult = this.ShowDialog();
            // A null or false result, such as closing without choosing, yields CancelIndex. Only
            // an accepted dialog yields the chosen SelectedIndex.
            return dialogResult.GetValueOrDefault() ? this.SelectedIndex : this.CancelIndex;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Covers windows shown through the base ShowDialog or Show, which bypass the method
            // above.
            if (e.Property.Name == nameof(IsVisible) && IsVisible)
            {
                UpdateButtonGrid();
            }
        }

        /// <summary>
        /// Maps the first character of a button text to a Key, ignoring case; for example, "save"
        /// gives "s" and then Key.S. Null or empty text, or a character that does not parse, gives
        /// Key.None.
        /// </summary>
        private static Key GetKeyFromString(string text)
        {
            Key key = Key.None;
            if (string.IsNullOrEmpty(text))
            {
                return key;
            }
            if (Enum.TryParse(text[..1], true, out key))
            {
                return key;
            }
            else
            {
                return Key.None;
            }
        }

        private bool CanChoose(object parameter)
        {
            return true;
        }

        /// <summary>
        /// CommandParameter holds the button's index as an int. Setting DialogResult to true makes
        /// ShowExtended return this index.
        /// </summary>
        private void Choose(object parameter)
        {
            SelectedIndex = Convert.ToInt32(parameter);
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Warning, Error and Question each get their own color; any other type, including Info,
        /// gets the default color. A new brush is created on each call.
        /// </summary>
        private Brush GetFrameBrush()
        {
            Color color;
            switch (this.MessageBoxType)
            {
                case MessageBoxType.Warning:
                    color = Color.FromRgb(239, 185, 43);
                    break;
                case MessageBoxType.Error:
                    color = Color.FromRgb(224, 71, 71);
                    break;
                case MessageBoxType.Question:
                    color = Color.FromRgb(130, 141, 158);
                    break;
                default:
                    color = Color.FromRgb(0, 80, 242);
                    break;
            }
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Returns a resource name for the symbol, using the same type grouping as GetFrameBrush.
        /// </summary>
        private string GetSymbolId()
        {
            switch (this.MessageBoxType)
            {
                case MessageBoxType.Error:
                    return "Icon.Error.svg";
                case MessageBoxType.Warning:
                    return "Icon.Warning.svg";
                case MessageBoxType.Question:
                    return "Icon.Ewi.Question.svg";
                default:
                    return "Icon.Info.svg";
            }
        }

        /// <summary>
        /// Checks the texts in button order, so when two texts share a first letter the earlier
        /// button wins.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var buttonTexts = new[] { this.Text1, this.Text2, this.Text3 };
            for (var i = 0; i < buttonTexts.Length; i++)
            {
                if (GetKeyFromString(buttonTexts[i]) == e.Key)
                {
                    this.Choose(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events arriving here even when the pointer leaves
        /// the window.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            isDragging = true;
            CaptureMouse();
        }

        /// <summary>
        /// The position is measured relative to the window, which moves with the pointer, so
        /// shifting Left and Top by the delta keeps the grab point under the cursor.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                var deltaX = e.GetPosition(this).X - dragStart.X;
                var deltaY = e.GetPosition(this).Y - dragStart.Y;
                Left += deltaX;
                Top += deltaY;
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            isDragging = false;
        }

        /// <summary>
        /// Symbol and FrameBrush are computed here once, so changing MessageBoxType after the first
        /// call has no visible effect.
        /// </summary>
        private void UpdateButtonGrid()
        {
            if (buttonGridUpdated)
            {
                return;
            }
            buttonGridUpdated = true;
            var grid = ButtonGrid;
            grid.Children.Clear();
            Symbol = GetSymbolId();
            FrameBrush = GetFrameBrush();
            var buttonTexts = new[] { this.Text1, this.Text2, this.Text3 };
            var buttonInfos = new[] { this.Text1Info, this.Text2Info, this.Text3Info };
            // An empty Text2 limits the box to one button even if Text3 is set. Layout is
            // horizontal only when Text3 is empty, so Text2 empty with Text3 set gives one button
            // in a vertical layout.
            var buttonCount = 3;
            var isHorizontal = string.IsNullOrEmpty(this.Text3);
            if (string.IsNullOrEmpty(this.Text3))
            {
                buttonCount = 2;
            }
            if (string.IsNullOrEmpty(this.Text2))
            {
                buttonCount = 1;
            }
            // The first button receives focus unless the button at SelectedIndex replaces it. A
            // SelectedIndex outside the button range therefore focuses the first button without
            // making it the Enter default.
            Button defaultButton = null;
            for (var i = 0; i < buttonCount; i++)
            {
                var button = new Button();
                button.Command = ChooseCommand;
                button.CommandParameter = i;
                button.MinHeight = 64;
                button.Style = Application.Current.TryFindResource("DialogButtonStyle") as Style;
                var buttonUid = (i + 1).ToString(CultureInfo.InvariantCulture);
                if (i == 0)
                {
                    defaultButton = button;
                }
                if ( i == SelectedIndex)
                {
                    button.IsDefault = true;
                    defaultButton = button;
                }
                // The cancel button answers to Escape and gets the automation id
                // MessageBox_Cancel_ButtonUid; other buttons are numbered from 1, as in
                // MessageBox_2_ButtonUid.
                if ( i == CancelIndex)
                {
                    button.IsCancel = true;
                    buttonUid = "Cancel";
                }

                button.SetValue(AutomationProperties.AutomationIdProperty, $"MessageBox_{buttonUid}_ButtonUid");
                var stackPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                var label = new TextBlock { Text = buttonTexts[i], FontSize = 14, HorizontalAlignment = HorizontalAlignment.Center };
                stackPanel.Children.Add(label);
                if (!string.IsNullOrEmpty(buttonInfos[i]))
                {
                    label = new TextBlock { Text = buttonInfos[i], FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center };
                    stackPanel.Children.Add(label);
                }
                // Vertical Alignment for upper and lower button
                stackPanel.VerticalAlignment = VerticalAlignment.Center;
                button.Content = stackPanel;
                grid.Children.Add(button);
                // In a horizontal layout, each button gets an equal star column, and buttons after
                // the first add a left border as a separator. In a vertical layout, the buttons
                // stack in auto-height rows with only a top border.
                if (isHorizontal)
                {
                    button.BorderThickness = new Thickness(0, 1, 0, 0);
                    if (i > 0)
                    {
                        button.BorderThickness = new Thickness(1, 1, 0, 0);
                    }
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.SetColumn(button, i);
                }
                else
                {
                    button.BorderThickness = new Thickness(0, 1, 0, 0);
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    Grid.SetRow(button, i);
                }
            }
            // Focus moves to the selected button, or to the first button when none matched.
            defaultButton?.Focus();
        }
        /// <summary>
        /// Explicit interface implementation that forwards to Window.Close.
        /// </summary>
        void IExtendedMessageBox.Close()
        {
            base.Close();
        }
    }
}
