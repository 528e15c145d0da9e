/*
 * Implements a two-thumb slider whose selection runs from SelectionStart to SelectionEnd. The
 * selection is drawn as a start thumb, an end thumb and a center band between them.
 * OnApplyTemplate finds the template parts, binds the start and end tracks' Value to the two
 * selection properties, and hooks the drag and button handlers. Drags, wheel turns and the side
 * buttons each compute a candidate value and pass it through UpdateValue, which snaps it to a tick
 * and clamps it to Minimum..Maximum, before writing the selection. Any change to the selection,
 * the range or the render size lays out the center band again in ArrangeCenterThumb.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.WelleBex.Extended.Internal;

namespace Zenlelio.WelleBex.Extended.Controls
{
    [TemplatePart(Name = "PART_LeftButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_RightButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_StartThumbTrack", Type = typeof(Track))]
    [TemplatePart(Name = "PART_EndThumbTrack", Type = typeof(Track))]
    [TemplatePart(Name = "PART_CenterThumbTrack", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_StartThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_EndThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_CenterThumb", Type = typeof(Thumb))]
    public class RangeSlider : AdvancedSlider
    {
        #region Private fields

        /// <summary>
        /// Template parts filled in by OnApplyTemplate. Each is null when the template lacks that
        /// part or it has another type, and ArrangeCenterThumb does nothing unless centerThumb,
        /// centerThumbTrack and startThumb are all set.
        /// </summary>
        private Track startThumbTrack;
        private Grid centerThumbTrack;
        private Track endThumbTrack;
        private Thumb startThumb;
        private Thumb centerThumb;
        private Thumb endThumb;
        private RepeatButton leftButton;
        private RepeatButton rightButton;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Adds a change callback to the inherited SelectionStart and SelectionEnd properties, so
        /// the center band follows every change of the selection, whether it comes from a drag, a
        /// button, the wheel or an outside binding.
        /// </summary>
        static RangeSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(typeof(RangeSlider)));
            SelectionStartProperty.OverrideMetadata(typeof(RangeSlider),
                new FrameworkPropertyMetadata(OnSelectionPropertiesChanged));
            SelectionEndProperty.OverrideMetadata(typeof(RangeSlider),
                new FrameworkPropertyMetadata(OnSelectionPropertiesChanged));
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are read with as, so a missing or wrongly typed part becomes null instead of
            // throwing.
            this.leftButton = GetTemplateChild("PART_LeftButton") as RepeatButton;
            this.startThumbTrack = GetTemplateChild("PART_StartThumbTrack") as Track;
            this.centerThumbTrack = GetTemplateChild("PART_CenterThumbTrack") as Grid;
            this.endThumbTrack = GetTemplateChild("PART_EndThumbTrack") as Track;
            this.startThumb = GetTemplateChild("PART_StartThumb") as Thumb;
            this.centerThumb = GetTemplateChild("PART_CenterThumb") as Thumb;
            this.endThumb = GetTemplateChild("PART_EndThumb") as Thumb;
            this.rightButton = GetTemplateChild("PART_RightButton") as RepeatButton;

            // The start track's Value follows SelectionStart through this binding, which positions
            // the start thumb. The drag handlers write SelectionStart itself rather than the
            // track.
            Binding startThumbTrackValue = new Binding();
            startThumbTrackValue.Source = this;
            startThumbTrackValue.Path = new PropertyPath("SelectionStart");
            BindingOperations.SetBinding(this.startThumbTrack, Track.ValueProperty, startThumbTrackValue);

            Binding endThumbTrackValue = new Binding();
            endThumbTrackValue.Source = this;
            endThumbTrackValue.Path = new PropertyPath("SelectionEnd");
            BindingOperations.SetBinding(this.endThumbTrack, Track.ValueProperty, endThumbTrackValue);

            // Handlers are attached only to parts that exist. Each thumb gets its own DragDelta
            // handler.
            if (startThumb != null)
            {
                startThumb.DragStarted += Thumb_DragStarted;
                startThumb.DragDelta += StartThumbDragDelta;
            }

            if (centerThumb != null)
            {
                centerThumb.DragStarted += Thumb_DragStarted;
                centerThumb.DragDelta += CenterThumbDragDelta;
            }

            if (endThumb != null)
            {
                endThumb.DragStarted += Thumb_DragStarted;
                endThumb.DragDelta += EndThumbDragDelta;
            }

            if (leftButton != null)
            {
                leftButton.Click += LeftButton_Click;
            }

            if (rightButton != null)
            {
                rightButton.Click += RightButton_Click;
            }

            // Queued on the dispatcher rather than run now, so the band is arranged after
            // OnApplyTemplate returns. OnRenderSizeChanged arranges it again whenever the size
            // changes.
            this.Dispatcher.BeginInvoke(new Action(ArrangeCenterThumb));
        }

        /// <summary>
        /// Called when [render size changed].
        /// </summary>
        /// <param name="sizeInfo">The size information.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // A new size changes the track length, and with it the pixels per value unit, so the
            // band's margin and length must be recomputed.
            base.OnRenderSizeChanged(sizeInfo);
            ArrangeCenterThumb();
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseWheel" /> event occurs.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel moves the whole selection as a block and keeps its width: the new start is
            // computed first, and the end follows at the same distance.
            double value = SelectionStart;

            // With explicit ticks, or with snapping on, one wheel event steps the start to the
            // neighbouring tick: down for a negative Delta, up otherwise. Failing that, a positive
            // TickFrequency allows a step of LargeChange or SmallChange. With neither, the value
            // stays at SelectionStart.
            if ((Ticks != null && Ticks.Count > 0) ||
                IsSnapToTickEnabled)
            {
                if (e.Delta < 0)
                {
                    value = GetPreviousTickValue(SelectionStart);
                }
                else
                {
                    value = GetNextTickValue(SelectionStart);
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    // Only the sign of Delta counts. For example, with SmallChange 1 and Delta
                    // -120 the start drops by exactly 1 per event, however large Delta is.
                    value += LargeChange * Math.Sign(e.Delta);
                }
                else
                {
                    value += SmallChange * Math.Sign(e.Delta);
                }
            }

            value = UpdateValue(SelectionStart, value);
            // The end keeps the current width. For example, start 20, end 35 and a new start of 25
            // give an end of 40.
            double selectionEnd = value + (SelectionEnd - SelectionStart);

            // When the block reaches a bound, that end is pinned to the bound and the other end is
            // shifted by the same amount, so the width is kept. For example, Minimum 0, start 3,
            // end 10 and a clamped value of 0 give start 0 and end 10 + (0 - 3) = 7.
            if (value <= Minimum)
            {
                double diff = SelectionStart;
                SelectionStart = Minimum;
                SelectionEnd += (SelectionStart - diff);
            }
            else if (selectionEnd >= Maximum)
            {
                // For example, Maximum 100, start 90, end 98 and a value of 95 give a proposed end
                // of 103. The end is pinned at 100, and the start becomes 90 + 2 = 92.
                double diff = SelectionEnd;
                SelectionEnd = Maximum;
                SelectionStart += (SelectionEnd - diff);
            }
            else if (value <= Minimum && selectionEnd >= Maximum)
            {
                SelectionStart = Minimum;
                SelectionEnd = Maximum;
            }
            else
            {
                SelectionStart = value;
                SelectionEnd = selectionEnd;
            }

            // Marked handled so the wheel event stops at this slider and does not bubble on to
            // ancestors as unhandled.
            e.Handled = true;
        }

        /// <summary>
        /// Minimums the property changed.
        /// </summary>
        /// <param name="oldMinimum">The old minimum.</param>
        /// <param name="newMinimum">The new minimum.</param>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            // A new Minimum changes the pixels per value unit, so the band is laid out again.
            base.OnMinimumChanged(oldMinimum, newMinimum);
            ArrangeCenterThumb();
        }

        /// <summary>
        /// Maximums the property changed.
        /// </summary>
        /// <param name="oldMaximum">The old maximum.</param>
        /// <param name="newMaximum">The new maximum.</param>
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            // The same holds for Maximum: the scale changes, so the band is rearranged.
            base.OnMaximumChanged(oldMaximum, newMaximum);
            ArrangeCenterThumb();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Shared callback for both selection properties. It skips layout until the template has
        /// supplied the center track.
        /// </summary>
        private static void OnSelectionPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = d as RangeSlider;
            if (slider != null && slider.centerThumbTrack != null)
            {
                slider.ArrangeCenterThumb();
            }
        }

        /// <summary>
        /// Places the center thumb inside its Grid by setting its margin and its width or height,
        /// rather than through a Track. The usable length is the track length minus one thumb,
        /// because a thumb's center stops half a thumb from each end. ratio is pixels per value
        /// unit. The range is floored at 1, which avoids dividing by zero.
        /// </summary>
        private void ArrangeCenterThumb()
        {
            if (centerThumb == null ||
                centerThumbTrack == null ||
                startThumb == null)
            {
                return;
            }

            double ratio = 0;
            double margin;
            double width;

            if (Orientation == Orientation.Horizontal)
            {
                // For example, a track of 216 px, a thumb of 16 px and a range of 0..100 give a
                // ratio of 2. A selection of 20..50 then gives a margin of 20*2 + 8 = 48 and a
                // width of 60.
                ratio = (centerThumbTrack.RenderSize.Width - startThumb.RenderSize.Width)
                        / (Math.Max(Maximum - Minimum, 1));

                margin = Math.Max(((SelectionStart - Minimum) * ratio), 0) + startThumb.RenderSize.Width / 2;
                // Abs keeps the length non-negative even if the end lies below the start.
                width = Math.Max(Math.Abs(SelectionEnd - SelectionStart) * ratio, 0);

                centerThumb.Width = width;
                centerThumb.Margin = new Thickness(margin, 0, 0, 0);
            }
            else
            {
                // Vertical sliders grow upward, so the offset from the top runs from Maximum down
                // to SelectionEnd. With the same sizes and selection as above, the margin is
                // (100-50)*2 + 8 = 108 and the height is 60.
                ratio = (centerThumbTrack.RenderSize.Height - startThumb.RenderSize.Height)
                        / (Math.Max(Maximum - Minimum, 1));

                margin = Math.Max(((Maximum - SelectionEnd) * ratio), 0) + startThumb.RenderSize.Height / 2;
                width = Math.Max(Math.Abs(SelectionEnd - SelectionStart) * ratio, 0);

                centerThumb.Height = width;
                centerThumb.Margin = new Thickness(0, margin, 0, 0);
            }
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void StartThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // ValueFromDistance turns the drag's pixel change into a value change on the start
            // track's scale. That change is added to the current start, then snapped and clamped.
            double value = SelectionStart + startThumbTrack.ValueFromDistance(e.HorizontalChange, e.VerticalChange);
            value = UpdateValue(SelectionStart, value);

            // Dragging the start past the end pushes the end along with it. The end is written
            // first, so at no point is the start above the end.
            if (value >= SelectionEnd)
            {
                SelectionEnd = value;
            }
            SelectionStart = value;
        }

        private void CenterThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Moves the whole band on the start track's scale and keeps its width. At Minimum or
            // Maximum the same pinning as in the wheel handler applies.
            double value = SelectionStart + startThumbTrack.ValueFromDistance(e.HorizontalChange, e.VerticalChange);
            value = UpdateValue(SelectionStart, value);
            double selectionEnd = value + (SelectionEnd - SelectionStart);

            if (value <= Minimum)
            {
                double diff = SelectionStart;
                SelectionStart = Minimum;
                SelectionEnd += (SelectionStart - diff);
            }
            else if (selectionEnd >= Maximum)
            {
                double diff = SelectionEnd;
                SelectionEnd = Maximum;
                SelectionStart += (SelectionEnd - diff);
            }
            else if (value <= Minimum && selectionEnd >= Maximum)
            {
                SelectionStart = Minimum;
                SelectionEnd = Maximum;
            }
            else
            {
                SelectionStart = value;
                SelectionEnd = selectionEnd;
            }
        }

        private void EndThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Mirror of the start handler. Pulling the end below the start drags the start down
            // with it, and the start is lowered before the end is written.
            double value = SelectionEnd + endThumbTrack.ValueFromDistance(e.HorizontalChange, e.VerticalChange);
            value = UpdateValue(SelectionEnd, value);

            if (value <= SelectionStart)
            {
                SelectionStart = value;
            }
            SelectionEnd = value;
        }

        /// <summary>
        /// Snaps value to a tick. If the result equals defaultValue exactly, that value is returned
        /// unchanged; otherwise the result is clamped to Minimum..Maximum. For example, with range
        /// 0..10, current value 4 and candidate 12 with snapping off, 12 differs from 4, so 10 is
        /// returned.
        /// </summary>
        private double UpdateValue(double defaultValue, double value)
        {
            double newValue = SnapToTick(value);
            if (newValue != defaultValue)
            {
                return Math.Max(this.Minimum, Math.Min(this.Maximum, newValue));
            }

            return defaultValue;
        }

        /// <summary>
        /// With snapping off, the value passes through. Otherwise the method finds the nearest tick
        /// below and the nearest above, starting from Minimum and Maximum as bounds. It picks the
        /// upper one when the value is at or past their midpoint.
        /// </summary>
        private double SnapToTick(double value)
        {
            if (IsSnapToTickEnabled)
            {
                double previous = Minimum;
                double next = Maximum;

                // The ticks need not be sorted. Ticks outside Minimum..Maximum never become
                // neighbours, because the search starts from the range ends. A value close to a
                // tick is returned as it is.
                if (Ticks != null && Ticks.Count > 0)
                {
                    for (int i = 0; i < Ticks.Count; i++)
                    {
                        double tick = Ticks[i];
                        if (DoubleUtilitySlim.AreClose(tick, value))
                        {
                            return value;
                        }
                        else if (DoubleUtilitySlim.LessThan(tick, value) && DoubleUtilitySlim.GreaterThan(tick, previous))
                        {
                            previous = tick;
                        }
                        else if (DoubleUtilitySlim.GreaterThan(tick, value) && DoubleUtilitySlim.LessThan(tick, next))
                        {
                            next = tick;
                        }
                    }
                }
                else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
                {
                    // previous is the grid point nearest the value, found by rounding, so it can
                    // lie above the value. For example, with Minimum 0, frequency 5 and value 13:
                    // 2.6 rounds to 3, so previous is 15 and next is 20. The midpoint is 17.5, so
                    // 13 snaps to 15.
                    previous = Minimum + Math.Round((value - Minimum) / TickFrequency) * TickFrequency;
                    next = Math.Min(Maximum, previous + TickFrequency);
                }

                // A value at the midpoint goes to next, so ties snap upward.
                value = DoubleUtilitySlim.GreaterThanOrClose(value, (previous + next) * 0.5) ? next : previous;
            }

            return value;
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps the selection left as a block. With IsMoveToPointEnabled the start jumps to
            // the value under the pointer. With explicit ticks it moves to a tick below the
            // current start; scanning from the last tick backward finds the nearest lower one when
            // Ticks is ascending. Otherwise it moves down by one TickFrequency.
            double value = SelectionStart;

            if (IsMoveToPointEnabled)
            {
                value = GetValueFromMousePosition(startThumbTrack);
            }
            else if (Ticks != null && Ticks.Count > 0)
            {
                for (int i = Ticks.Count - 1; i >= 0; i--)
                {
                    if (DoubleUtilitySlim.LessThan(Ticks[i], SelectionStart))
                    {
                        value = Ticks[i];
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
            {
                value = SelectionStart - TickFrequency;
            }

            value = UpdateValue(SelectionStart, value);
            // The width is read before SelectionStart is written; otherwise it would already
            // reflect the new start. Only the new start is snapped and clamped, and the end is
            // placed at the old width from it.
            double distance = SelectionEnd - SelectionStart;

            SelectionStart = value;
            SelectionEnd = value + distance;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the left button. The end moves to the pointer, to the first tick above it,
            // or up by one TickFrequency, and the start follows at the old width.
            double value = SelectionEnd;

            if (IsMoveToPointEnabled)
            {
                value = GetValueFromMousePosition(endThumbTrack);
            }
            else if (Ticks != null && Ticks.Count > 0)
            {
                for (int i = 0; i < Ticks.Count; i++)
                {
                    if (DoubleUtilitySlim.GreaterThan(Ticks[i], SelectionEnd))
                    {
                        value = Ticks[i];
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
            {
                value = SelectionEnd + TickFrequency;
            }

            value = UpdateValue(SelectionEnd, value);
            double distance = SelectionEnd - SelectionStart;

            SelectionEnd = value;
            SelectionStart = value - distance;
        }

        /// <summary>
        /// Converts the pointer position into a slider value using the same thumb-excluding track
        /// length as the band layout; the result may lie outside the range.
        /// </summary>
        private double GetValueFromMousePosition(IInputElement inputElement)
        {
            double value = 0;
            Point point = Mouse.GetPosition(inputElement);

            if (Orientation == Orientation.Horizontal)
            {
                // Half a thumb is subtracted, so the first usable pixel maps to Minimum. For
                // example, a width of 216, a thumb of 16 and a range of 0..100 give a ratio of
                // 0.5, and point.X 108 gives 50.
                double ratio = (Maximum - Minimum) / Math.Max(centerThumbTrack.RenderSize.Width - startThumb.RenderSize.Width, 1);
                value = Minimum + (point.X - startThumb.RenderSize.Width / 2) * ratio;
            }
            else
            {
                double ratio = (Maximum - Minimum) / Math.Max(centerThumbTrack.RenderSize.Height - startThumb.RenderSize.Height, 1);
                // In vertical mode values are measured downward from Maximum, matching the band
                // layout.
                value = Maximum - (point.Y - startThumb.RenderSize.Height / 2) * ratio;
            }

            return value;
        }

        /// <summary>
        /// When no tick lies at or above the value, the last tick is returned; with ascending
        /// ticks the result never goes below Ticks[0].
        /// </summary>
        private double GetPreviousTickValue(double value)
        {
            // Falls back to Minimum when there are no ticks and no positive TickFrequency.
            double result = Minimum;

            if (Ticks != null && Ticks.Count > 0)
            {
                result = Ticks[Ticks.Count - 1];
                for (int i = 0; i < Ticks.Count; i++)
                {
                    if (DoubleUtilitySlim.GreaterThan(Ticks[i], value) || DoubleUtilitySlim.AreClose(Ticks[i], value))
                    {
                        // Takes the tick just before the first tick that is at or above the value.
                        // For example, with ticks 0, 10, 20 and value 10, index 1 is close, so 0
                        // is returned.
                        result = Ticks[Math.Max(0, i - 1)];
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
            {
                // Walks the grid from Minimum and keeps the last point strictly below the value.
                // For example, Minimum 0, frequency 5 and value 12 give 10. A value at or below
                // Minimum leaves the result at Minimum.
                for (double tick = Minimum; DoubleUtilitySlim.LessThan(tick, value); tick += TickFrequency)
                {
                    result = tick;
                }
            }

            return result;
        }

        private double GetNextTickValue(double value)
        {
            // Returns the first tick greater than the value. If there is none, explicit ticks give
            // the last tick; a grid, or no ticks at all, gives Maximum.
            double result = Maximum;

            if (Ticks != null && Ticks.Count > 0)
            {
                result = Ticks[Ticks.Count - 1];
                for (int i = 0; i < Ticks.Count; i++)
                {
                    if (DoubleUtilitySlim.GreaterThan(Ticks[i], value))
                    {
                        result = Ticks[i];
                        break;
                    }
                }
            }
            else if (DoubleUtilitySlim.GreaterThan(TickFrequency, 0))
            {
                // Only grid points below Maximum are tested. For example, Minimum 0, frequency 5
                // and value 12 give 15, and a value past the last point gives Maximum.
                for (double tick = Minimum; DoubleUtilitySlim.LessThan(tick, Maximum); tick += TickFrequency)
                {
                    if (DoubleUtilitySlim.GreaterThan(tick, value))
                    {
                        result = tick;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion Private methods
    }
}
