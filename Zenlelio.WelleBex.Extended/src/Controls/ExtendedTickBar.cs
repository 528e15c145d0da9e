using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.Controls;

/// <summary>
/// Slider tick strip that draws ticks on any side and can label chosen ticks, the selection ends,
/// or the minimum and maximum, using TickValueFormat.
/// </summary>
public class ExtendedTickBar : TickBar
  {
    static ExtendedTickBar()
    {
      // A smaller default font of 9 keeps the labels compact beside the ticks. Local or style
      // values still win.
      TextElement.FontSizeProperty.OverrideMetadata(typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) 9.0));
      TextElement.FontWeightProperty.OverrideMetadata(typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) FontWeights.Regular));
      // Makes the control look up a default style keyed on its own type rather than the TickBar
      // style.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (ExtendedTickBar)));
    }

    /// <summary>
    /// ShowTickValues has no AffectsRender flag, so its change callback requests the redraw.
    /// </summary>
    public static readonly DependencyProperty ShowTickValuesProperty = DependencyProperty.Register(nameof (ShowTickValues), typeof (bool), typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) false, new PropertyChangedCallback(ShowTickValuesChanged)));
    public static readonly DependencyProperty TickIndentProperty = DependencyProperty.Register(nameof (TickIndent), typeof (double), typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) 13.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
    public static readonly DependencyProperty TickLengthProperty = DependencyProperty.Register(nameof (TickLength), typeof (double), typeof (ExtendedTickBar), new PropertyMetadata((object) 3.0));
    public static readonly DependencyProperty TickValueFormatProperty = DependencyProperty.Register(nameof (TickValueFormat), typeof (string), typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) "{0:0}"));
    public static readonly DependencyProperty TicksWithLabelsProperty = DependencyProperty.Register(nameof (TicksWithLabels), typeof (DoubleCollection), typeof (ExtendedTickBar), (PropertyMetadata) new FrameworkPropertyMetadata((object) null, FrameworkPropertyMetadataOptions.AffectsRender));

    public bool ShowTickValues
    {
      get => (bool) this.GetValue(ExtendedTickBar.ShowTickValuesProperty);
      set => this.SetValue(ExtendedTickBar.ShowTickValuesProperty, (object) value);
    }

    public double TickIndent
    {
      get => (double) this.GetValue(ExtendedTickBar.TickIndentProperty);
      set => this.SetValue(ExtendedTickBar.TickIndentProperty, (object) value);
    }

    public double TickLength
    {
      get => (double) this.GetValue(ExtendedTickBar.TickLengthProperty);
      set => this.SetValue(ExtendedTickBar.TickLengthProperty, (object) value);
    }

    public string TickValueFormat
    {
      get => (string) this.GetValue(ExtendedTickBar.TickValueFormatProperty);
      set => this.SetValue(ExtendedTickBar.TickValueFormatProperty, (object) value);
    }

    public DoubleCollection TicksWithLabels
    {
      get => (DoubleCollection) this.GetValue(ExtendedTickBar.TicksWithLabelsProperty);
      set => this.SetValue(ExtendedTickBar.TicksWithLabelsProperty, (object) value);
    }

    /// <summary>
    /// Draws ticks along the track between point1 (the Minimum end) and point2 (the Maximum end),
    /// then the labels, and finally publishes snapping guidelines. Ranges of zero or less draw
    /// nothing, which also keeps the later divisions defined.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
      Size size = new Size(this.ActualWidth, this.ActualHeight);
      Point point1 = new Point(0.0, 0.0);
      Point point2 = new Point(0.0, 0.0);
      // The tick pen is 1 dip wide, which is why the snapping guidelines below are offset by half
      // a pixel.
      Pen pen = new Pen(this.Fill, 1.0);
      double num1 = this.TickLength;
      double num2 = 0.0;
      double num3 = this.Maximum - this.Minimum;
      double num4 = 1.0;
      double tickIndent = this.TickIndent;
      // Half the indent is left free at each end of the track. With a height of 113 and an indent
      // of 13, the track is 100 long and starts 6.5 from the edge.
      double num5 = tickIndent / 2.0;
      if (num3 <= 0.0)
        return;
      bool snapsToDevicePixels = this.SnapsToDevicePixels;
      DoubleCollection snappingGuidelineCollection1 = snapsToDevicePixels ? new DoubleCollection() : (DoubleCollection) null;
      DoubleCollection snappingGuidelineCollection2 = snapsToDevicePixels ? new DoubleCollection() : (DoubleCollection) null;
      Typeface typeface = new Typeface(TextElement.GetFontFamily((DependencyObject) this), TextElement.GetFontStyle((DependencyObject) this), TextElement.GetFontWeight((DependencyObject) this), TextElement.GetFontStretch((DependencyObject) this));
      FlowDirection defaultValue = FlowDirection.LeftToRight;
      Brush foreground = TextElement.GetForeground((DependencyObject) this);
      double fontSize = TextElement.GetFontSize((DependencyObject) this);
      switch (this.Placement)
      {
        case TickBarPlacement.Left:
          // If the indent fills the whole length, the track would be empty or negative, so nothing
          // is drawn.
          if (tickIndent >= size.Height)
            return;
          size.Height -= tickIndent;
          num2 = -size.Width;
          point1 = new Point(size.Width, size.Height + num5);
          point2 = new Point(size.Width, num5);
          // The scale is negative because vertical sliders grow upward from point1 at the bottom.
          // A track of 100 over a range of 10 gives -10 per unit.
          num4 = size.Height / num3 * -1.0;
          break;
        case TickBarPlacement.Top:
          if (tickIndent >= size.Width)
            return;
          size.Width -= tickIndent;
          num2 = -size.Height;
          point1 = new Point(num5, size.Height);
          point2 = new Point(num5 + size.Width, size.Height);
          num4 = size.Width / num3;
          break;
        case TickBarPlacement.Right:
          if (tickIndent >= size.Height)
            return;
          size.Height -= tickIndent;
          num2 = size.Width;
          point1 = new Point(0.0, size.Height + num5);
          point2 = new Point(0.0, num5);
          num4 = size.Height / num3 * -1.0;
          break;
        case TickBarPlacement.Bottom:
          if (tickIndent >= size.Width)
            return;
          size.Width -= tickIndent;
          num2 = size.Height;
          point1 = new Point(num5, 0.0);
          point2 = new Point(num5 + size.Width, 0.0);
          num4 = size.Width / num3;
          break;
      }
      // Reversing swaps the two ends and flips the sign of the scale, so every position is still
      // measured from point1.
      if (this.IsDirectionReversed)
      {
        num4 *= -1.0;
        Point point3 = point1;
        point1 = point2;
        point2 = point3;
      }
      if (this.Placement == TickBarPlacement.Left || this.Placement == TickBarPlacement.Right)
      {
        double tickFrequency = this.TickFrequency;
        if (tickFrequency > 0.0)
        {
          // Caps the tick density at one tick per pixel. A range of 1000 on a 100-pixel track
          // raises the frequency to at least 10.
          double num6 = num3 / size.Height;
          if (tickFrequency < num6)
            tickFrequency = num6;
        }
        if (snapsToDevicePixels)
        {
          snappingGuidelineCollection1.Add(point1.X);
          // The -0.5 puts the guideline on the centre of the 1-dip line so it snaps to a single
          // pixel row.
          snappingGuidelineCollection2.Add(point1.Y - 0.5);
          snappingGuidelineCollection1.Add(point1.X + num2);
          snappingGuidelineCollection2.Add(point2.Y - 0.5);
          snappingGuidelineCollection1.Add(point1.X + num1);
        }
        DoubleCollection ticks = this.Ticks;
        if (ticks != null && ticks.Count > 0)
        {
          for (int index = 0; index < ticks.Count; ++index)
          {
            // Explicit ticks outside Minimum..Maximum are skipped rather than drawn beyond the
            // track.
            if (ticks[index] >= this.Minimum && ticks[index] <= this.Maximum)
            {
              double y = (ticks[index] - this.Minimum) * num4 + point1.Y;
              dc.DrawLine(pen, new Point(point1.X, y), new Point(point1.X + num1, y));
              if (snapsToDevicePixels)
                snappingGuidelineCollection2.Add(y - 0.5);
            }
          }
        }
        else if (tickFrequency > 0.0)
        {
          // Both end ticks are always drawn. The loop below supplies only the ticks in between.
          dc.DrawLine(pen, new Point(point1.X, point1.Y), new Point(point1.X + num1, point1.Y));
          for (double d = tickFrequency; d <= num3; d += tickFrequency)
          {
            double y = d * num4 + point1.Y;
            // This skips a step tick that lands within 1 pixel of the far end. Otherwise it would
            // double the end tick drawn after the loop.
            if (Math.Abs(y - point2.Y) >= 1.0)
            {
              dc.DrawLine(pen, new Point(point1.X, y), new Point(point1.X + num1, y));
              if (snapsToDevicePixels)
                snappingGuidelineCollection2.Add(y - 0.5);
            }
          }
          dc.DrawLine(pen, new Point(point2.X, point2.Y), new Point(point2.X + num1, point2.Y));
        }
        // The DPI scale lets FormattedText measure and render glyphs at the current monitor's
        // pixel density.
        double pixelsPerDip = VisualTreeHelper.GetDpi((Visual) this).PixelsPerDip;
        if (this.ShowTickValues)
        {
          // Labels have a fixed priority: TicksWithLabels first, then the selection ends, then
          // Minimum and Maximum.
          if (this.TicksWithLabels != null && this.TicksWithLabels.Count > 0)
            this.DrawVerticalTickLabels(dc, point1, num4, typeface, defaultValue, fontSize, foreground, pixelsPerDip);
          else if (this.IsSelectionRangeEnabled)
          {
            // TickValueFormat is used as a composite format string with the current culture. A
            // malformed string throws a FormatException during rendering.
            string str1 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.SelectionStart);
            string str2 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.SelectionEnd);
            FormattedText formattedText1 = new FormattedText(str1, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText formattedText2 = new FormattedText(str2, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            double y = (this.SelectionStart - this.Minimum) * num4 + point1.Y;
            // The start label's top edge sits 1 pixel past its position and the end label's bottom
            // edge 1 pixel before its position, so each label stays clear of its tick line.
            Point origin = new Point(point1.X + 5.0, y + 1.0);
            dc.DrawText(formattedText1, origin);
            y = (this.SelectionEnd - this.Minimum) * num4 + point1.Y;
            origin = new Point(point1.X + 5.0, y - formattedText2.Height - 1.0);
            dc.DrawText(formattedText2, origin);
          }
          else
          {
            string str3 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.Minimum);
            string str4 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.Maximum);
            FormattedText formattedText3 = new FormattedText(str3, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText formattedText4 = new FormattedText(str4, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            // The Minimum and Maximum labels are centred vertically on the track ends, 6 pixels to
            // the right of the tick origin.
            Point origin1 = new Point(point1.X + 6.0, point1.Y - formattedText3.Height / 2.0);
            Point origin2 = new Point(point2.X + 6.0, point2.Y - formattedText4.Height / 2.0);
            dc.DrawText(formattedText3, origin1);
            dc.DrawText(formattedText4, origin2);
          }
        }
      }
      if (this.Placement == TickBarPlacement.Top || this.Placement == TickBarPlacement.Bottom)
      {
        double tickFrequency = this.TickFrequency;
        if (tickFrequency > 0.0)
        {
          double num7 = (this.Maximum - this.Minimum) / size.Width;
          if (tickFrequency < num7)
            tickFrequency = num7;
        }
        if (snapsToDevicePixels)
        {
          snappingGuidelineCollection1.Add(point1.X - 0.5);
          snappingGuidelineCollection2.Add(point1.Y);
          snappingGuidelineCollection1.Add(point1.X - 0.5);
          snappingGuidelineCollection2.Add(point2.Y + num2);
          snappingGuidelineCollection2.Add(point2.Y + num1);
        }
        DoubleCollection ticks = this.Ticks;
        if (ticks != null && ticks.Count > 0)
        {
          for (int index = 0; index < ticks.Count; ++index)
          {
            if (ticks[index] >= this.Minimum && ticks[index] <= this.Maximum)
            {
              double x = (ticks[index] - this.Minimum) * num4 + point1.X;
              dc.DrawLine(pen, new Point(x, point1.Y), new Point(x, point1.Y + num1));
              if (snapsToDevicePixels)
                snappingGuidelineCollection1.Add(x - 0.5);
            }
          }
        }
        else if (tickFrequency > 0.0)
        {
          dc.DrawLine(pen, new Point(point1.X, point1.Y), new Point(point1.X, point1.Y + num1));
          for (double d = tickFrequency; d <= num3; d += tickFrequency)
          {
            double x = d * num4 + point1.X;
            if (Math.Abs(x - point2.X) >= 1.0)
            {
              dc.DrawLine(pen, new Point(x, point1.Y), new Point(x, point1.Y + num1));
              if (snapsToDevicePixels)
                snappingGuidelineCollection1.Add(x - 0.5);
            }
          }
          dc.DrawLine(pen, new Point(point2.X, point2.Y), new Point(point2.X, point2.Y + num1));
        }
        double pixelsPerDip = VisualTreeHelper.GetDpi((Visual) this).PixelsPerDip;
        if (this.ShowTickValues)
        {
          if (this.TicksWithLabels != null && this.TicksWithLabels.Count > 0)
            this.DrawHorizontalTickLabels(dc, point1, num4, typeface, defaultValue, fontSize, foreground, pixelsPerDip);
          else if (this.IsSelectionRangeEnabled)
          {
            string str5 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.SelectionStart);
            string str6 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.SelectionEnd);
            FormattedText formattedText5 = new FormattedText(str5, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText formattedText6 = new FormattedText(str6, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            double x = (this.SelectionStart - this.Minimum) * num4 + point1.X;
            // The start label ends 3 pixels left of its position and the end label begins 3 pixels
            // right of its position.
            Point origin = new Point(x - formattedText5.Width - 3.0, point1.Y + 3.0);
            dc.DrawText(formattedText5, origin);
            x = (this.SelectionEnd - this.Minimum) * num4 + point1.X;
            origin = new Point(x + 3.0, point1.Y + 3.0);
            dc.DrawText(formattedText6, origin);
          }
          else
          {
            string str7 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.Minimum);
            string str8 = string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) this.Maximum);
            FormattedText formattedText7 = new FormattedText(str7, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            FormattedText formattedText8 = new FormattedText(str8, CultureInfo.CurrentCulture, defaultValue, typeface, fontSize, foreground, pixelsPerDip);
            Point origin1 = new Point(point1.X - formattedText7.Width / 2.0, point1.Y + 4.0);
            // This keeps the Minimum label from starting left of half of point1.X. With an indent
            // of 13, point1.X is 6.5, so the label starts no further left than 3.25.
            origin1.X = origin1.X <= point1.X / 2.0 ? point1.X / 2.0 : origin1.X;
            Point origin2 = new Point(point2.X - formattedText8.Width / 2.0, point2.Y + 4.0);
            dc.DrawText(formattedText7, origin1);
            dc.DrawText(formattedText8, origin2);
          }
        }
      }
      // Guidelines are published only when snapping. The far edges are added last so the whole
      // control is covered.
      if (!snapsToDevicePixels)
        return;
      snappingGuidelineCollection1.Add(this.ActualWidth);
      snappingGuidelineCollection2.Add(this.ActualHeight);
      this.VisualXSnappingGuidelines = snappingGuidelineCollection1;
      this.VisualYSnappingGuidelines = snappingGuidelineCollection2;
    }

    /// <summary>
    /// Centres a label under each in-range, finite value of TicksWithLabels and clamps it
    /// horizontally. NaN, infinities and out-of-range values are skipped.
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
      if (this.TicksWithLabels == null || this.TicksWithLabels.Count == 0)
        return;
      // The left limit is half the X of the track's left end, matching the clamp used for the
      // Minimum label in OnRender.
      double num = Math.Min(startPoint.X, this.ActualWidth - startPoint.X) / 2.0;
      foreach (double tick in (IEnumerable<double>) this.TicksWithLabels)
      {
        if (!double.IsNaN(tick) && !double.IsInfinity(tick) && (tick >= this.Minimum && tick <= this.Maximum))
        {
          FormattedText formattedText = new FormattedText(string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) tick), CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, fontColor, pixelsPerDip);
          double x = (tick - this.Minimum) * pixelPerRangeValue + startPoint.X - formattedText.Width / 2.0;
          if (x < num)
            x = num;
          // Labels near the far end are pulled left so they end at the control's right edge.
          if (x + formattedText.Width > this.ActualWidth)
            x = this.ActualWidth - formattedText.Width;
          dc.DrawText(formattedText, new Point(x, startPoint.Y + 4.0));
        }
      }
    }

    /// <summary>
    /// Places each in-range, finite value of TicksWithLabels 6 pixels right of the track, centred
    /// on its tick and clamped to the control's height.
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
      foreach (double tick in (IEnumerable<double>) this.TicksWithLabels)
      {
        if (!double.IsNaN(tick) && !double.IsInfinity(tick) && (tick >= this.Minimum && tick <= this.Maximum))
        {
          FormattedText formattedText = new FormattedText(string.Format((IFormatProvider) CultureInfo.CurrentCulture, this.TickValueFormat, (object) tick), CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, fontColor, pixelsPerDip);
          double y = (tick - this.Minimum) * pixelPerRangeValue + startPoint.Y - formattedText.Height / 2.0;
          // A label centred on a tick near either end would spill past the bounds, so it is
          // clamped to between 0 and ActualHeight.
          if (y < 0.0)
            y = 0.0;
          if (y + formattedText.Height > this.ActualHeight)
            y = this.ActualHeight - formattedText.Height;
          dc.DrawText(formattedText, new Point(startPoint.X + 6.0, y));
        }
      }
    }

    private static void ShowTickValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The callback can be reached with any DependencyObject, so other types are ignored.
      if (!(d is ExtendedTickBar extendedTickBar))
        return;
      extendedTickBar.InvalidateVisual();
    }
  }
