/*
 * Builds a DrawingBrush exactly the size of the bound width and height. It draws a fixed dark
 * rectangle and then the bound brush over the same area. Five bound values are required: a Brush,
 * a bool and three doubles. Of these, only the Brush, the width at index 2 and the height at index
 * 3 affect the drawing. Invalid input returns null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using MC = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace Zenlelio.WelleBex.Extended.Converters;

/// <summary>
/// Binding converter that returns a brush to render the extended progress bar.
/// </summary>
public class ExtendedProgressBarBrushConverter : IMultiValueConverter
{
    /// <inheritdoc />
    [MC("Globalization", "CA1305:Specify IFormatProvider", Justification = "Brushes do not have dedicated globalization.")]
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Standard converter signature")]
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var doubleType = typeof(double);
        // Every one of the five values must be non-null and of its expected type (Brush, bool,
        // double, double, double); otherwise no brush is produced.
        if ((values == null) || values.Length != 5 || values[0] == null || values[1] == null || values[2] == null || values[3] == null || values[4] == null || !typeof(Brush).IsAssignableFrom(values[0].GetType()) || !typeof(bool).IsAssignableFrom(values[1].GetType()) || !doubleType.IsAssignableFrom(values[2].GetType()) || !doubleType.IsAssignableFrom(values[3].GetType()) || !doubleType.IsAssignableFrom(values[4].GetType()))
        {
            return null;
        }

        var trackFill = new SolidColorBrush(Color.FromRgb(22, 26, 35));

        var backgroundBrush = values[0] as Brush;
        var width = (double)values[2];
        var height = (double)values[3];

        // Zero, negative, NaN or infinite sizes are rejected, since a negative size would make the
        // Rect constructor throw and the others give an unusable viewbox.
        if (width <= 0 || double.IsInfinity(width) || double.IsNaN(width) ||
            height <= 0 || double.IsInfinity(height) || double.IsNaN(height))
        {
            return null;
        }

        var brush = new DrawingBrush();
        // Viewbox and Viewport are equal and absolute, with no stretch or tiling, so drawing
        // coordinates map one to one onto the target. Example: width 150 and height 8 give a 150x8
        // brush covered by both rectangles.
        var viewRect = new Rect(0, 0, width, height);
        brush.Viewbox = viewRect;
        brush.Viewport = viewRect;
        brush.ViewportUnits =
            brush.ViewboxUnits = BrushMappingMode.Absolute;
        brush.TileMode = TileMode.None;
        brush.Stretch = Stretch.None;

        double offsetX;

        var group = new DrawingGroup();

        // Drawing commands are recorded into the group until Close is called, so Close must come
        // before the group is assigned to the brush.
        var dc = group.Open();

        offsetX = 0;

        dc.DrawRectangle(trackFill, null, new Rect(offsetX, 0, width, height));

        // Drawn second, so it covers the dark fill; only transparent parts of the bound brush let
        // the fill show through.
        dc.DrawRectangle(backgroundBrush, null, new Rect(offsetX, 0, Math.Max(0, width), Math.Max(0, height)));

        dc.Close();

        brush.Drawing = group;

        return brush;
    }

    #region NotUsed

    /// <inheritdoc />
    [MC("Globalization", "CA1305:Specify IFormatProvider", Justification = "Brushes do not have dedicated globalization.")]
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Standard converter signature")]
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;

    #endregion NotUsed
}
