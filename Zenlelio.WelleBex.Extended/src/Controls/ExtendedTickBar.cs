/*
 * Draws the ticks of a slider-style scale, plus optional text labels for its values, as a WPF
 * TickBar subclass. OnRender maps each value to a position by measuring from startPoint with a
 * signed pixels-per-unit scale, which Placement, TickIndent and IsDirectionReversed set. It draws
 * tick lines from either the explicit Ticks list or TickFrequency. It then chooses one label set:
 * per-value labels through DrawHorizontalTickLabels or DrawVerticalTickLabels, selection-range
 * labels, or Minimum and Maximum labels. When SnapsToDevicePixels is on, the positions of the
 * track ends and of drawn ticks are collected into guideline lists and published at the end of the
 * render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.Controls;

public class ExtendedTickBar : TickBar
  {
    /// <summary>
    /// These defaults apply to this type only. Labels use size 9 and Regular weight unless a value
    /// is set on the element or inherited by it. DefaultStyleKey points at this class, so a theme
    /// style keyed by ExtendedTickBar is looked up rather than TickBar's.
    /// </summary>
    static ExtendedTickBar()
    {
      TextElement.FontSizeProperty.OverrideMetadata(typeof (ExtendedTickBar), new FrameworkPropertyMetadata(9.0));
      TextElement.FontWeightProperty.OverrideMetadata(typeof (ExtendedTickBar), new FrameworkPropertyMetadata(FontWeights.Regular));
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (ExtendedTickBar), new FrameworkPropertyMetadata(typeof (ExtendedTickBar)));
    }

    /// <summary>
    /// The metadata has no AffectsRender option, so the change callback does the invalidation. When
    /// true, OnRender draws one of its three label sets.
    /// </summary>
    public static readonly DependencyProperty ShowTickValuesProperty = DependencyProperty.Register(nameof (ShowTickValues), typeof (bool), typeof (ExtendedTickBar), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowTickValuesChanged)));
    /// <summary>
    /// This is the total length taken off the track, split evenly between its two ends. With the
    /// default of 13, each end is inset by 6.5.
    /// </summary>
    public static readonly DependencyProperty TickIndentProperty = DependencyProperty.Register(nameof (TickIndent), typeof (double), typeof (ExtendedTickBar), new FrameworkPropertyMetadata(13.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
    /// <summary>
    /// OnRender flips the sign for Left and Top placements. The plain PropertyMetadata has no
    /// Affects flags, so setting this value does not by itself request a new render.
    /// </summary>
    public static readonly DependencyProperty TickLengthProperty = DependencyProperty.Register(nameof (TickLength), typeof (double), typeof (ExtendedTickBar), new PropertyMetadata(3.0));
    /// <summary>
    /// This is a composite format for string.Format, with the value as argument 0. The default
    /// "{0:0}" shows a whole number, so 12.7 appears as 13. A format that string.Format rejects
    /// throws while rendering.
    /// </summary>
    public static readonly DependencyProperty TickValueFormatProperty = DependencyProperty.Register(nameof (TickValueFormat), typeof (string), typeof (ExtendedTickBar), new FrameworkPropertyMetadata("{0:0}"));
    /// <summary>
    /// A non-empty collection takes priority over the selection and Minimum/Maximum labels. It only
    /// adds labels, never tick lines.
    /// </summary>
    public static readonly DependencyProperty TicksWithLabelsProperty = DependencyProperty.Register(nameof (TicksWithLabels), typeof (DoubleCollection), typeof (ExtendedTickBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public bool ShowTickValues
    {
      get => (bool) this.GetValue(ExtendedTickBar.ShowTickValuesProperty);
      set => this.SetValue(ExtendedTickBar.ShowTickValuesProperty, value);
    }

    public double TickIndent
    {
      get => (double) this.GetValue(ExtendedTickBar.TickIndentProperty);
      set => this.SetValue(ExtendedTickBar.TickIndentProperty, value);
    }

    public double TickLength
    {
      get => (double) this.GetValue(ExtendedTickBar.TickLengthProperty);
      set => this.SetValue(ExtendedTickBar.TickLengthProperty, value);
    }

    public string TickValueFormat
    {
      get => (string) this.GetValue(ExtendedTickBar.TickValueFormatProperty);
      set => this.SetValue(ExtendedTickBar.TickValueFormatProperty, value);
    }

    public DoubleCollection TicksWithLabels
    {
      get => (DoubleCollection) this.GetValue(ExtendedTickBar.TicksWithLabelsProperty);
      set => this.SetValue(ExtendedTickBar.TicksWithLabelsProperty, value);
    }

    /// <summary>
    /// Draws ticks along the track between startPoint (the Minimum end) and endPoint (the Maximum end),
    /// then the labels, and finally publishes snapping guidelines. Ranges of zero or less draw
    /// nothing, which also keeps the later divisions defined.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
      // This is a working copy. The switch shrinks the track's dimension by TickIndent, while
      // ActualWidth and ActualHeight are still read directly for clamping labels and for
      // guidelines.
      Size size = new Size(this.ActualWidth, this.ActualHeight);
      Point startPoint = new Point(0.0, 0.0);
      Point endPoint = new Point(0.0, 0.0);
      // Ticks are stroked with TickBar's Fill brush at one device-independent pixel.
      Pen pen = new Pen(this.Fill, 1.0);
      double tickLength = this.TickLength;
      // This is the signed distance from the tick origin to the control's far edge, used only for
      // a snapping guideline. For Left it is -Width, so startPoint.X plus the offset lands at 0;
      // for Right it lands at Width.
      double oppositeEdgeOffset = 0.0;
      double range = this.Maximum - this.Minimum;
      double pixelsPerUnit = 1.0;
      double tickIndent = this.TickIndent;
      double halfIndent = tickIndent / 2.0;
      if (range <= 0.0)
        return;
      bool snapsToDevicePixels = this.SnapsToDevicePixels;
      // These lists exist only when snapping is on, and every later Add is guarded by the same
      // flag.
      DoubleCollection xGuidelines = snapsToDevicePixels ? new DoubleCollection() : null;
      DoubleCollection yGuidelines = snapsToDevicePixels ? new DoubleCollection() : null;
      // Font family, style, weight, stretch, size and brush come from the inherited TextElement
      // values on this element.
      Typeface typeface = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
      // Labels are always laid out left to right, whatever the element's own FlowDirection.
      FlowDirection flowDirection = FlowDirection.LeftToRight;
      Brush foreground = TextElement.GetForeground(this);
      double fontSize = TextElement.GetFontSize(this);
      switch (this.Placement)
      {
        case TickBarPlacement.Left:
          // An indent as large as the track leaves no length, so nothing is drawn. This also keeps
          // the units-per-pixel division below away from a zero or negative height.
          if (tickIndent >= size.Height)
            return;
          size.Height -= tickIndent;
          oppositeEdgeOffset = -size.Width;
          // Ticks and labels point left, into the control, from its right edge.
          tickLength = -tickLength;
          // With ActualHeight 113 and indent 13, the track is 100 tall. It runs from Y 106.5 at
          // the bottom (Minimum) to Y 6.5 at the top, half the indent in from each edge.
          startPoint = new Point(size.Width, size.Height + halfIndent);
          endPoint = new Point(size.Width, halfIndent);
          // The scale is negative because vertical sliders grow upward from startPoint at the bottom.
          // A track of 100 over a range of 10 gives -10 per unit.
          pixelsPerUnit = size.Height / range * -1.0;
          break;
        case TickBarPlacement.Top:
          if (tickIndent >= size.Width)
            return;
          size.Width -= tickIndent;
          oppositeEdgeOffset = -size.Height;
          // Ticks and labels point up, into the control, from its bottom edge.
          tickLength = -tickLength;
          // The tick origin is the bottom edge, and the track runs rightward from halfIndent,
          // matching the Bottom case.
          startPoint = new Point(halfIndent, size.Height);
          endPoint = new Point(halfIndent + size.Width, size.Height);
          pixelsPerUnit = size.Width / range;
          break;
        case TickBarPlacement.Right:
          if (tickIndent >= size.Height)
            return;
          size.Height -= tickIndent;
          oppositeEdgeOffset = size.Width;
          // This is the same vertical track as Left, but anchored at X 0 with a positive tick
          // length, so ticks grow rightward.
          startPoint = new Point(0.0, size.Height + halfIndent);
          endPoint = new Point(0.0, halfIndent);
          pixelsPerUnit = size.Height / range * -1.0;
          break;
        case TickBarPlacement.Bottom:
          if (tickIndent >= size.Width)
            return;
          size.Width -= tickIndent;
          oppositeEdgeOffset = size.Height;
          // The tick origin is the top edge, and ticks grow downward.
          startPoint = new Point(halfIndent, 0.0);
          endPoint = new Point(halfIndent + size.Width, 0.0);
          pixelsPerUnit = size.Width / range;
          break;
      }
      // Reversing swaps the two ends and flips the sign of the scale, so every position is still
      // measured from startPoint.
      if (this.IsDirectionReversed)
      {
        // For a Bottom placement 200 wide over a range of 10, the scale becomes -20 and
        // startPoint.X becomes 206.5. Minimum then maps to the right end and Maximum to 6.5.
        pixelsPerUnit *= -1.0;
        Point oldStartPoint = startPoint;
        startPoint = endPoint;
        endPoint = oldStartPoint;
      }
      // In the vertical branch, positions are Y values, and each tick is a horizontal stroke of
      // tickLength from startPoint.X.
      if (this.Placement == TickBarPlacement.Left || this.Placement == TickBarPlacement.Right)
      {
        double tickFrequency = this.TickFrequency;
        if (tickFrequency > 0.0)
        {
          // Raising the frequency to one pixel's worth of range keeps the tick count near the
          // track's pixel length. A range of 1000 on a 100-pixel track gives 10 units per pixel,
          // so a frequency of 1 becomes 10 and about 100 ticks are drawn instead of 1000.
          double unitsPerPixel = range / size.Height;
          if (tickFrequency < unitsPerPixel)
            tickFrequency = unitsPerPixel;
        }
        if (snapsToDevicePixels)
        {
          // A one-pixel line centred on a coordinate covers half a pixel either side of it, so the
          // Y guidelines sit at the line's edge. The X guidelines mark the tick origin, the far
          // control edge and the tick tips.
          xGuidelines.Add(startPoint.X);
          yGuidelines.Add(startPoint.Y - 0.5);
          xGuidelines.Add(startPoint.X + oppositeEdgeOffset);
          yGuidelines.Add(endPoint.Y - 0.5);
          xGuidelines.Add(startPoint.X + tickLength);
        }
        DoubleCollection ticks = this.Ticks;
        // A non-empty Ticks collection overrides TickFrequency. Values outside Minimum..Maximum
        // are skipped, and so is NaN, because its comparisons are false.
        if (ticks != null && ticks.Count > 0)
        {
          for (int index = 0; index < ticks.Count; ++index)
          {
            if (ticks[index] >= this.Minimum && ticks[index] <= this.Maximum)
            {
              // With Minimum 0, a scale of -10 and startPoint.Y 106.5, the value 4 lands at Y
              // 66.5.
              double y = (ticks[index] - this.Minimum) * pixelsPerUnit + startPoint.Y;
              dc.DrawLine(pen, new Point(startPoint.X, y), new Point(startPoint.X + tickLength, y));
              if (snapsToDevicePixels)
                yGuidelines.Add(y - 0.5);
            }
          }
        }
        else if (tickFrequency > 0.0)
        {
          // The Minimum tick is drawn here and the Maximum tick after the loop, so neither depends
          // on the frequency dividing the range evenly.
          dc.DrawLine(pen, new Point(startPoint.X, startPoint.Y), new Point(startPoint.X + tickLength, startPoint.Y));
          // On a 100-pixel track with range 10, a frequency of 3 visits 3, 6 and 9. A frequency of
          // 5 visits 5 and 10, and 10 falls at endPoint.
          for (double d = tickFrequency; d <= range; d += tickFrequency)
          {
            double y = d * pixelsPerUnit + startPoint.Y;
            // A tick within one pixel of the Maximum end is dropped, so the end tick drawn after
            // the loop is not doubled.
            if (Math.Abs(y - endPoint.Y) >= 1.0)
            {
              dc.DrawLine(pen, new Point(startPoint.X, y), new Point(startPoint.X + tickLength, y));
              if (snapsToDevicePixels)
                yGuidelines.Add(y - 0.5);
            }
          }
          dc.DrawLine(pen, new Point(endPoint.X, endPoint.Y), new Point(endPoint.X + tickLength, endPoint.Y));
        }
        // FormattedText needs the display's pixels per DIP to measure and render glyphs at the
        // current DPI.
        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        if (this.ShowTickValues)
        {
          // The label sets are tried in order: per-value labels, then selection endpoints, then
          // Minimum and Maximum.
          if (this.TicksWithLabels != null && this.TicksWithLabels.Count > 0)
            this.DrawVerticalTickLabels(dc, startPoint, pixelsPerUnit, typeface, flowDirection, fontSize, foreground, pixelsPerDip);
          else if (this.IsSelectionRangeEnabled)
          {
            string selectionStartText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.SelectionStart);
            string selectionEndText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.SelectionEnd);
            FormattedText selectionStartLabel = new FormattedText(selectionStartText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText selectionEndLabel = new FormattedText(selectionEndText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            // The start label's top sits one pixel below the SelectionStart position, and the end
            // label's bottom one pixel above SelectionEnd. Both are 5 pixels beside the track, so
            // on an unreversed track both fall outside the selection.
            double y = (this.SelectionStart - this.Minimum) * pixelsPerUnit + startPoint.Y;
            Point origin = new Point(this.Placement == TickBarPlacement.Left ? startPoint.X - 5.0 - selectionStartLabel.Width : startPoint.X + 5.0, y + 1.0);
            dc.DrawText(selectionStartLabel, origin);
            y = (this.SelectionEnd - this.Minimum) * pixelsPerUnit + startPoint.Y;
            origin = new Point(this.Placement == TickBarPlacement.Left ? startPoint.X - 5.0 - selectionEndLabel.Width : startPoint.X + 5.0, y - selectionEndLabel.Height - 1.0);
            dc.DrawText(selectionEndLabel, origin);
          }
          else
          {
            string minimumText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.Minimum);
            string maximumText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.Maximum);
            FormattedText minimumLabel = new FormattedText(minimumText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText maximumLabel = new FormattedText(maximumText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            // The Minimum and Maximum labels are centred vertically on the track ends, 6 pixels
            // right of the tick origin (left of it for Left).
            Point minimumOrigin = new Point(this.Placement == TickBarPlacement.Left ? startPoint.X - 6.0 - minimumLabel.Width : startPoint.X + 6.0, startPoint.Y - minimumLabel.Height / 2.0);
            Point maximumOrigin = new Point(this.Placement == TickBarPlacement.Left ? endPoint.X - 6.0 - maximumLabel.Width : endPoint.X + 6.0, endPoint.Y - maximumLabel.Height / 2.0);
            dc.DrawText(minimumLabel, minimumOrigin);
            dc.DrawText(maximumLabel, maximumOrigin);
          }
        }
      }
      // The horizontal branch mirrors the vertical one, with X positions and vertical tick
      // strokes.
      if (this.Placement == TickBarPlacement.Top || this.Placement == TickBarPlacement.Bottom)
      {
        double tickFrequency = this.TickFrequency;
        if (tickFrequency > 0.0)
        {
          // This is the same range value as above, divided by the indented track width.
          double unitsPerPixel = (this.Maximum - this.Minimum) / size.Width;
          if (tickFrequency < unitsPerPixel)
            tickFrequency = unitsPerPixel;
        }
        if (snapsToDevicePixels)
        {
          // X guidelines sit half a pixel before the track start, for the same centring reason. Y
          // guidelines mark the tick origin, the far edge and the tick tips.
          xGuidelines.Add(startPoint.X - 0.5);
          yGuidelines.Add(startPoint.Y);
          xGuidelines.Add(startPoint.X - 0.5);
          yGuidelines.Add(endPoint.Y + oppositeEdgeOffset);
          yGuidelines.Add(endPoint.Y + tickLength);
        }
        DoubleCollection ticks = this.Ticks;
        if (ticks != null && ticks.Count > 0)
        {
          for (int index = 0; index < ticks.Count; ++index)
          {
            if (ticks[index] >= this.Minimum && ticks[index] <= this.Maximum)
            {
              // With Minimum 0, a scale of 20 and startPoint.X 6.5, the value 5 lands at X 106.5.
              double x = (ticks[index] - this.Minimum) * pixelsPerUnit + startPoint.X;
              dc.DrawLine(pen, new Point(x, startPoint.Y), new Point(x, startPoint.Y + tickLength));
              if (snapsToDevicePixels)
                xGuidelines.Add(x - 0.5);
            }
          }
        }
        else if (tickFrequency > 0.0)
        {
          dc.DrawLine(pen, new Point(startPoint.X, startPoint.Y), new Point(startPoint.X, startPoint.Y + tickLength));
          for (double d = tickFrequency; d <= range; d += tickFrequency)
          {
            double x = d * pixelsPerUnit + startPoint.X;
            if (Math.Abs(x - endPoint.X) >= 1.0)
            {
              dc.DrawLine(pen, new Point(x, startPoint.Y), new Point(x, startPoint.Y + tickLength));
              if (snapsToDevicePixels)
                xGuidelines.Add(x - 0.5);
            }
          }
          dc.DrawLine(pen, new Point(endPoint.X, endPoint.Y), new Point(endPoint.X, endPoint.Y + tickLength));
        }
        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        if (this.ShowTickValues)
        {
          if (this.TicksWithLabels != null && this.TicksWithLabels.Count > 0)
            this.DrawHorizontalTickLabels(dc, startPoint, pixelsPerUnit, typeface, flowDirection, fontSize, foreground, pixelsPerDip);
          else if (this.IsSelectionRangeEnabled)
          {
            string selectionStartText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.SelectionStart);
            string selectionEndText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.SelectionEnd);
            FormattedText selectionStartLabel = new FormattedText(selectionStartText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText selectionEndLabel = new FormattedText(selectionEndText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            // The SelectionStart label sits wholly left of its position and the SelectionEnd label
            // wholly right, each 3 pixels off. Both are 3 pixels beyond the tick origin edge,
            // above it for Top.
            double x = (this.SelectionStart - this.Minimum) * pixelsPerUnit + startPoint.X;
            Point origin = new Point(x - selectionStartLabel.Width - 3.0, this.Placement == TickBarPlacement.Top ? startPoint.Y - 3.0 - selectionStartLabel.Height : startPoint.Y + 3.0);
            dc.DrawText(selectionStartLabel, origin);
            x = (this.SelectionEnd - this.Minimum) * pixelsPerUnit + startPoint.X;
            origin = new Point(x + 3.0, this.Placement == TickBarPlacement.Top ? startPoint.Y - 3.0 - selectionEndLabel.Height : startPoint.Y + 3.0);
            dc.DrawText(selectionEndLabel, origin);
          }
          else
          {
            // Both labels are centred on their track ends, 4 pixels from the tick origin edge,
            // above it for Top.
            string minimumText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.Minimum);
            string maximumText = string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, this.Maximum);
            FormattedText minimumLabel = new FormattedText(minimumText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText maximumLabel = new FormattedText(maximumText, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, foreground, pixelsPerDip);
            Point minimumOrigin = new Point(startPoint.X - minimumLabel.Width / 2.0, this.Placement == TickBarPlacement.Top ? startPoint.Y - 4.0 - minimumLabel.Height : startPoint.Y + 4.0);
            // This keeps the Minimum label from starting left of half of startPoint.X. With an indent
            // of 13, startPoint.X is 6.5, so the label starts no further left than 3.25.
            minimumOrigin.X = minimumOrigin.X <= startPoint.X / 2.0 ? startPoint.X / 2.0 : minimumOrigin.X;
            Point maximumOrigin = new Point(endPoint.X - maximumLabel.Width / 2.0, this.Placement == TickBarPlacement.Top ? endPoint.Y - 4.0 - maximumLabel.Height : endPoint.Y + 4.0);
            dc.DrawText(minimumLabel, minimumOrigin);
            dc.DrawText(maximumLabel, maximumOrigin);
          }
        }
      }
      // Both lists also get the control's full width and height, so its outer edges snap as well.
      if (!snapsToDevicePixels)
        return;
      xGuidelines.Add(this.ActualWidth);
      yGuidelines.Add(this.ActualHeight);
      // These Visual properties tell the renderer which coordinates to align to device pixels.
      // They are replaced on every render while snapping is on.
      this.VisualXSnappingGuidelines = xGuidelines;
      this.VisualYSnappingGuidelines = yGuidelines;
    }

    /// <summary>
    /// Centres a label under (for Top, above) each in-range, finite value of TicksWithLabels and
    /// clamps it horizontally. NaN, infinities and out-of-range values are skipped.
    /// </summary>
    private void DrawHorizontalTickLabels(
      DrawingContext dc,
      Point startPoint,
      double pixelPerRangeValue,
      Typeface typeface,
      FlowDirection flowDirection,
      double fontSize,
      Brush fontColor,
      double pixelsPerDip)
    {
      // This repeats the caller's check, so the method draws nothing for an empty or null
      // collection.
      if (this.TicksWithLabels == null || this.TicksWithLabels.Count == 0)
        return;
      // The left limit is half the X of the track's left end, matching the clamp used for the
      // Minimum label in OnRender.
      double leftLimit = Math.Min(startPoint.X, this.ActualWidth - startPoint.X) / 2.0;
      foreach (double tick in this.TicksWithLabels)
      {
        // Only finite values within Minimum..Maximum get a label.
        if (!double.IsNaN(tick) && !double.IsInfinity(tick) && (tick >= this.Minimum && tick <= this.Maximum))
        {
          FormattedText formattedText = new FormattedText(string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, tick), CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, fontColor, pixelsPerDip);
          // The label is centred on its tick. The value 5, with Minimum 0, scale 20 and
          // startPoint.X 6.5, maps to 106.5, so a label 20 wide starts at 96.5.
          double x = (tick - this.Minimum) * pixelPerRangeValue + startPoint.X - formattedText.Width / 2.0;
          if (x < leftLimit)
            x = leftLimit;
          // The right-edge clamp runs second. A label wider than the space between leftLimit and
          // ActualWidth therefore ends flush with the right edge and can start left of leftLimit.
          if (x + formattedText.Width > this.ActualWidth)
            x = this.ActualWidth - formattedText.Width;
          // The vertical offset matches the Minimum and Maximum labels in OnRender: 4 pixels from
          // the tick origin edge.
          dc.DrawText(formattedText, new Point(x, this.Placement == TickBarPlacement.Top ? startPoint.Y - 4.0 - formattedText.Height : startPoint.Y + 4.0));
        }
      }
    }

    /// <summary>
    /// Places each in-range, finite value of TicksWithLabels 6 pixels right (for Left, left) of the
    /// track, centred on its tick and clamped to the control's height.
    /// </summary>
    private void DrawVerticalTickLabels(
      DrawingContext dc,
      Point startPoint,
      double pixelPerRangeValue,
      Typeface typeface,
      FlowDirection flowDirection,
      double fontSize,
      Brush fontColor,
      double pixelsPerDip)
    {
      if (this.TicksWithLabels == null || this.TicksWithLabels.Count == 0)
        return;
      foreach (double tick in this.TicksWithLabels)
      {
        if (!double.IsNaN(tick) && !double.IsInfinity(tick) && (tick >= this.Minimum && tick <= this.Maximum))
        {
          FormattedText formattedText = new FormattedText(string.Format(CultureInfo.CurrentCulture, this.TickValueFormat, tick), CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, fontColor, pixelsPerDip);
          // The label is centred on its tick. With a scale of -10, startPoint.Y 106.5 and Minimum
          // 0, the value 4 maps to 66.5, so a label 12 tall starts at 60.5.
          double y = (tick - this.Minimum) * pixelPerRangeValue + startPoint.Y - formattedText.Height / 2.0;
          if (y < 0.0)
            y = 0.0;
          // The bottom clamp runs last, so a label taller than the control starts above 0.
          if (y + formattedText.Height > this.ActualHeight)
            y = this.ActualHeight - formattedText.Height;
          // The horizontal placement matches the vertical Minimum and Maximum labels in OnRender.
          dc.DrawText(formattedText, new Point(this.Placement == TickBarPlacement.Left ? startPoint.X - 6.0 - formattedText.Width : startPoint.X + 6.0, y));
        }
      }
    }

    /// <summary>
    /// ShowTickValues has no AffectsRender metadata, so InvalidateVisual here queues a new
    /// OnRender. The type test binds d to the tick bar before that call.
    /// </summary>
    private static void ShowTickValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is ExtendedTickBar extendedTickBar))
        return;
      extendedTickBar.InvalidateVisual();
    }
  }
