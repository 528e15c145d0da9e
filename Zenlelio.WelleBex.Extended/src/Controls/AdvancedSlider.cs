using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WelleBex.Extended.Internal;

namespace Zenlelio.WelleBex.Extended.Controls
{
    /// <summary>
    /// Slider that derives TickFrequency from TickCount, reformats the drag tooltip, steps by ticks
    /// on the mouse wheel and pulls the value onto the nearest StickyValues entry.
    /// </summary>
    public class AdvancedSlider : Slider
    {
        /// <summary>
        /// Points the value sticks to. Entries that are NaN, infinite or outside Minimum..Maximum
        /// are ignored; null or empty turns sticking off.
        /// </summary>
        public DoubleCollection StickyValues
        {
            get { return (DoubleCollection)GetValue(StickyValuesProperty); }
            set { SetValue(StickyValuesProperty, value); }
        }

        /// <summary>
        /// How close the value must come to a sticky point before it is captured. Negative values
        /// count as 0.
        /// </summary>
        public double StickyCaptureDistance
        {
            get { return (double)GetValue(StickyCaptureDistanceProperty); }
            set { SetValue(StickyCaptureDistanceProperty, value); }
        }

        /// <summary>
        /// How far the value must move away from a captured point before it is released. It is
        /// raised to at least the capture distance, which gives hysteresis: with capture 2 and
        /// release 5, a value of 48 snaps to 50 and stays there until the raw value passes 45 or
        /// 55.
        /// </summary>
        public double StickyReleaseDistance
        {
            get { return (double)GetValue(StickyReleaseDistanceProperty); }
            set { SetValue(StickyReleaseDistanceProperty, value); }
        }

        #region Declaration DependencyProperty

        /// <summary>
        /// Dependency property for indicating whether the slider is in a read-only state.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for indicating whether the slider is currently being dragged.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(AdvancedSlider), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Dependency property to define the brush used for the selection between track and thumb.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(AdvancedSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(133, 140, 157)), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependency property for the brush used to paint the track.
        /// </summary>
        public static readonly DependencyProperty TrackBrushProperty = DependencyProperty.Register("TrackBrush", typeof(Brush), typeof(AdvancedSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0)), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependency property for toggling the visibility of tick values.
        /// </summary>
        public static readonly DependencyProperty ShowTickValuesProperty = DependencyProperty.Register("ShowTickValues", typeof(bool), typeof(AdvancedSlider), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Dependency property for the number of displayed ticks.<para/>
        /// Read and write via <see cref="TickCount"/>.
        /// </summary>
        public static readonly DependencyProperty TickCountProperty = DependencyProperty.Register(nameof(TickCount), typeof(int), typeof(AdvancedSlider), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, OnTickCountPropertyChanged));

        /// <summary>
        /// Dependency property for formatting the tick values.
        /// </summary>
        public static readonly DependencyProperty TickValueFormatProperty = DependencyProperty.Register("TickValueFormat", typeof(string), typeof(AdvancedSlider), new FrameworkPropertyMetadata("{0}"));

        /// <summary>
        /// Dependency property for formatting the auto tooltip content.
        /// </summary>
        public static readonly DependencyProperty AutoToolTipFormatProperty = DependencyProperty.Register(nameof(AutoToolTipFormat), typeof(string), typeof(AdvancedSlider), new FrameworkPropertyMetadata("{0}", OnAutoToolTipformatChanged));

        /// <summary>
        /// Dependency property for attaching the enabling of mouse wheel scrolling behavior.
        /// </summary>
        public static readonly DependencyProperty EnableMouseWheelProperty = DependencyProperty.RegisterAttached("EnableMouseWheel", typeof(bool), typeof(AdvancedSlider), new FrameworkPropertyMetadata(false, OnEnableMouseWheelChanged));

        /// <summary>
        /// Dependency property for tick marks with optional labels.
        /// </summary>
        public static readonly DependencyProperty TicksWithLabelsProperty = DependencyProperty.Register(nameof(TicksWithLabels), typeof(DoubleCollection), typeof(AdvancedSlider), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Shares the attached property with ExtendedTickBar, so a template can bind the tick bar's
        /// indent to the slider's indent.
        /// </summary>
        public static readonly DependencyProperty TickIndentProperty = ExtendedTickBar.TickIndentProperty.AddOwner(typeof(AdvancedSlider));

        /// <summary>
        /// Dependency property for custom values of main ticks for sticky mode.
        /// </summary>
        public static readonly DependencyProperty StickyValuesProperty = DependencyProperty.Register(nameof(StickyValues), typeof(DoubleCollection), typeof(AdvancedSlider), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Dependency property for sticky activation distance.
        /// </summary>
        public static readonly DependencyProperty StickyCaptureDistanceProperty = DependencyProperty.Register(nameof(StickyCaptureDistance), typeof(double), typeof(AdvancedSlider), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Dependency property for sticky release distance.
        /// </summary>
        public static readonly DependencyProperty StickyReleaseDistanceProperty = DependencyProperty.Register(nameof(StickyReleaseDistance), typeof(double), typeof(AdvancedSlider), new FrameworkPropertyMetadata(0.0));
        #endregion

        static AdvancedSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvancedSlider), new FrameworkPropertyMetadata(typeof(AdvancedSlider)));
        }

        #region Declaration Properties

        /// <summary>
        /// Gets or sets a value indicating whether the slider is in a read-only state.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the slider is currently being dragged.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to paint the area between the track and the thumb.
        /// </summary>
        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to paint the track.
        /// </summary>
        public Brush TrackBrush
        {
            get { return (Brush)GetValue(TrackBrushProperty); }
            set { SetValue(TrackBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether tick values should be displayed.
        /// </summary>
        public bool ShowTickValues
        {
            get { return (bool)GetValue(ShowTickValuesProperty); }
            set { SetValue(ShowTickValuesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of main ticks.
        /// </summary>
        /// <remarks>Default value is -1.<br/>
        /// In relation to the value, <see cref="Slider.TickFrequency"/> is automatically adjusted.<para/>
        /// A minimum of 2 main ticks is enforced.<para/>
        /// This property is not evaluated if ticks were configured explicitly.</remarks>
        public int TickCount
        {
            get { return (int)GetValue(TickCountProperty); }
            set { SetValue(TickCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the format for the tick values.
        /// </summary>
        public string TickValueFormat
        {
            get { return (string)GetValue(TickValueFormatProperty); }
            set { SetValue(TickValueFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether mouse wheel navigation should be enabled.
        /// </summary>
        public bool EnableMouseWheel
        {
            get { return (bool)GetValue(EnableMouseWheelProperty); }
            set { SetValue(EnableMouseWheelProperty, value); }
        }

        /// <summary>
        /// Gets or sets ticks with labels.
        /// </summary>
        public DoubleCollection TicksWithLabels
        {
            get { return (DoubleCollection)GetValue(TicksWithLabelsProperty); }
            set { SetValue(TicksWithLabelsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the distance between the bottom of the thumb and the top of the ticks.
        /// </summary>
        public double TickIndent
        {
            get { return (double)GetValue(TickIndentProperty); }
            set { SetValue(TickIndentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a custom format string for formatting the auto tooltip content.
        /// </summary>
        public string AutoToolTipFormat
        {
            get { return (string)GetValue(AutoToolTipFormatProperty); }
            set { SetValue(AutoToolTipFormatProperty, value); }
        }

        /// <summary>
        /// Cached on first use; it is null until the base Slider has created its auto tooltip.
        /// </summary>
        private ToolTip autoToolTip;
        /// <summary>
        /// Re-entrancy guard: setting Value inside OnValueChanged raises OnValueChanged again, and
        /// this flag stops that nested call from re-running the sticky logic.
        /// </summary>
        private bool isApplyingStickyValue;
        /// <summary>
        /// Point currently holding the value. It is kept across value changes so the release
        /// distance applies, and it is cleared when a drag ends.
        /// </summary>
        private double? activeStickyTarget;
        private ToolTip AutoToolTip
        {
            get
            {
                // Stays null and is retried on the next access until the base class has created
                // the tooltip, so the content is only reformatted once it exists.
                if (autoToolTip is null)
                {
                    // Access to private field inside Slider via Reflection
                    FieldInfo autoToolTipField = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Depends on the non-public field name inside Slider. If the lookup returns
                    // null, GetValue throws.
                    autoToolTip = autoToolTipField.GetValue(this) as ToolTip;
                }

                return autoToolTip;
            }
        }
        #endregion

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Skips the nested call raised by the assignment below.
            if (isApplyingStickyValue)
            {
                return;
            }

            // Sticking is bypassed when snapping to ticks is enabled, when there are no sticky
            // values, or while Control is held. The captured point is dropped, so releasing
            // Control does not pull the value back to it.
            if (IsSnapToTickEnabled
                || StickyValues is null
                || StickyValues.Count == 0
                || Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                activeStickyTarget = null;
                return;
            }

            // Negative distances are clamped, and release is never smaller than capture, so a
            // captured value cannot fall out of capture and back in on the same step.
            double capture = Math.Max(0, StickyCaptureDistance);
            double release = Math.Max(capture, StickyReleaseDistance);
            double? target = GetStickyTarget(newValue, capture, release);

            // No assignment when there is no target or the value is already on it, which also ends
            // the nested call chain.
            if (target is null || DoubleUtilitySlim.AreClose(newValue, target.Value))
            {
                return;
            }

            isApplyingStickyValue = true;
            try
            {
                Value = target.Value;
            }
            finally
            {
                isApplyingStickyValue = false;
            }
        }

        /// <summary>
        /// IsDragging is set before the base call so that bindings see the drag before any value
        /// change from the base handler.
        /// </summary>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsDragging = true;

            // The base drag handlers rewrite the tooltip content with the raw value, so the format
            // has to be re-applied after each of them.
            base.OnThumbDragStarted(e);

            // format the Tooltip content
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);

            // format the Tooltip content
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            // Ending a drag releases the captured point, so the next move starts by searching for
            // a fresh capture.
            activeStickyTarget = null;
            IsDragging = false;

            base.OnThumbDragCompleted(e);
        }

        /// <summary>
        /// TickFrequency depends on the range, so it is recomputed whenever either end of the range
        /// changes.
        /// </summary>
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);

            SetTickFrequencyFromTickCount();
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);

            SetTickFrequencyFromTickCount();
        }

        #region Event Handler

        /// <summary>
        /// Applies the <see cref="AutoToolTipFormat"/> to the auto tooltip content.
        /// </summary>
        private static void OnAutoToolTipformatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AdvancedSlider).FormatAutoToolTipContent();
        }

        private static void OnTickCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AdvancedSlider sender)
            {
                sender.SetTickFrequencyFromTickCount();
            }
        }

        private static void OnEnableMouseWheelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Slider slider)
            {
                if ((bool)e.NewValue)
                {
                    // Static handler: adding it again without removing it would step the value
                    // twice per wheel notch. Changing the property between true and false keeps
                    // the subscription balanced.
                    slider.MouseWheel += OnMouseWheel;
                }
                else
                {
                    slider.MouseWheel -= OnMouseWheel;
                }
            }
        }

        private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not Slider slider)
            {
                return;
            }

            // only if the slider has the focus
            if (!slider.IsFocused)
            {
                return;
            }

            double newValue = slider.Value;

            // Explicit ticks or snap-to-tick mode move the value one tick per wheel notch,
            // whatever the size of Delta.
            if (slider.Ticks is { Count: > 0 } || slider.IsSnapToTickEnabled)
            {
                if (e.Delta < 0)
                {
                    newValue = GetPreviousTickValue(slider, slider.Value);
                }
                else
                {
                    newValue = GetNextTickValue(slider, slider.Value);
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(slider.TickFrequency, 0))
            {
                // LargeChange
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    newValue += slider.LargeChange * Math.Sign(e.Delta);
                }
                // SmallChange
                else
                {
                    newValue += slider.SmallChange * Math.Sign(e.Delta);
                }
            }

            // The result is clamped to the range, because tick stepping can return values outside
            // it.
            newValue = Math.Min(slider.Maximum, newValue);
            newValue = Math.Max(slider.Minimum, newValue);
            slider.Value = newValue;
            // Marked handled even when the value did not change, so a parent does not scroll while
            // the slider has focus.
            e.Handled = true;
        }

        private static double GetPreviousTickValue(Slider slider, double value)
        {
            // Ticks are assumed to be in ascending order. When none is at or above the value, the
            // result is the last tick.
            double previousTickValue = slider.Minimum;

            if (slider.Ticks is { Count: > 0 })
            {
                previousTickValue = slider.Ticks[slider.Ticks.Count - 1];

                for (int i = 0; i < slider.Ticks.Count; i++)
                {
                    if (DoubleUtilitySlim.GreaterThan(slider.Ticks[i], value)
                        || DoubleUtilitySlim.AreClose(slider.Ticks[i], value))
                    {
                        previousTickValue = slider.Ticks[Math.Max(0, i - 1)];               // Math.Max(0, ...) to avoid Index-Out-of-Range
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(slider.TickFrequency, 0))
            {
                // Walks Minimum + k*TickFrequency and keeps the last one strictly below the value.
                // For example, Minimum 0, frequency 10 and value 25 give 20; a value of 20 gives
                // 10; a value at or below Minimum gives Minimum.
                for (double tickValue = slider.Minimum; DoubleUtilitySlim.LessThan(tickValue, value); tickValue += slider.TickFrequency)
                {
                    previousTickValue = tickValue;
                }
            }

            return previousTickValue;
        }

        private static double GetNextTickValue(Slider slider, double value)
        {
            double nextTickValue = slider.Maximum;

            if (slider.Ticks is { Count: > 0 })
            {
                // When no tick lies above the value, the last tick is returned.
                nextTickValue = slider.Ticks[slider.Ticks.Count - 1];

                for (int i = 0; i < slider.Ticks.Count; i++)
                {
                    if (DoubleUtilitySlim.GreaterThan(slider.Ticks[i], value))
                    {
                        nextTickValue = slider.Ticks[i];
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(slider.TickFrequency, 0))
            {
                // The walk stops before Maximum, so when no generated tick lies above the value,
                // the Maximum set as the default is used.
                for (double tickValue = slider.Minimum; DoubleUtilitySlim.LessThan(tickValue, slider.Maximum); tickValue += slider.TickFrequency)
                {
                    if (DoubleUtilitySlim.GreaterThan(tickValue, value))
                    {
                        nextTickValue = tickValue;
                        break;
                    }
                }
            }

            return nextTickValue;
        }
        #endregion

        private void SetTickFrequencyFromTickCount()
        {
            // Ignored when Ticks are set explicitly or TickCount is not positive; the default of
            // -1 leaves TickFrequency untouched.
            if (Ticks is not { Count: > 0 } && TickCount > 0)
            {
                // N ticks span N-1 intervals, and at least 2 ticks are enforced. For example,
                // range 0..100 with TickCount 5 gives 25; TickCount 1 is treated as 2, which gives
                // 100.
                double tickFrequency = (Maximum - Minimum) / (Math.Max(TickCount, 2) - 1);

                // Only assigns when the frequency changed, which avoids needless property-change
                // notifications.
                if (!Equals(tickFrequency, TickFrequency))
                {
                    TickFrequency = tickFrequency;
                }
            }
        }

        private void FormatAutoToolTipContent()
        {
            // OnAutoToolTipformatChanged calls this without a null check, and that check relies on
            // d always being an AdvancedSlider.
            if (!string.IsNullOrEmpty(AutoToolTipFormat) && AutoToolTip is not null)
            {
                object autoToolTipContent;
                string tooltipText = AutoToolTip.Content as string;

                // Parsed back to a double so that numeric format strings such as "{0:F2}" apply.
                // Parsing uses the current culture. Text that does not parse is passed to the
                // format as-is.
                if (double.TryParse(tooltipText, out double doubleValue))
                {
                    autoToolTipContent = doubleValue;
                }
                else
                {
                    autoToolTipContent = tooltipText;
                }

                AutoToolTip.Content = string.Format(CultureInfo.CurrentCulture, AutoToolTipFormat, autoToolTipContent);
            }
        }

        /// <summary>
        /// Keeps the current capture while the value stays within release distance of it. Otherwise
        /// it picks the closest valid sticky value within capture distance and records it as the
        /// new capture. On a tie in distance, the earlier entry in StickyValues wins.
        /// </summary>
        private double? GetStickyTarget(double newValue, double capture, double release)
        {
            if (activeStickyTarget is not null)
            {
                double active = activeStickyTarget.Value;

                if (Math.Abs(newValue - active) <= release)
                {
                    return active;
                }

                activeStickyTarget = null;
            }

            double? nearestTarget = null;
            double nearestDistance = double.MaxValue;

            foreach (double candidate in StickyValues)
            {
                if (double.IsNaN(candidate) || double.IsInfinity(candidate) || candidate < Minimum || candidate > Maximum)
                {
                    continue;
                }

                double distance = Math.Abs(newValue - candidate);

                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestTarget = candidate;
                }
            }

            if (nearestTarget is not null && nearestDistance <= capture)
            {
                activeStickyTarget = nearestTarget.Value;
                return nearestTarget;
            }

            return null;
        }
    }
}
