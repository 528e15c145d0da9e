using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.IconManagement
{
    /// <summary>
    /// Tints icons drawn in the design tool's foreground colour. Such icons paint their foreground
    /// parts black (the SVG default); those parts take the given foreground brush, the other colours
    /// stay. A mask icon is tinted whole.
    /// </summary>
    public static class FigmaIconHelper
    {
        /// <summary>
        /// Returns a tinted copy of a drawing brush; other brushes, which hold no separate
        /// drawing parts, are returned as they are.
        /// </summary>
        public static Brush ReplaceFigmaForegroundBrush(Brush brush, Brush foregroundBrush, bool isMask)
        {
            if (brush is not DrawingBrush drawingBrush)
            {
                return brush;
            }

            var copy = drawingBrush.Clone();
            ReplaceForeground(copy.Drawing, foregroundBrush, isMask);
            return copy;
        }

        private static void ReplaceForeground(Drawing drawing, Brush foregroundBrush, bool isMask)
        {
            switch (drawing)
            {
                case DrawingGroup group:
                    foreach (var child in group.Children)
                    {
                        ReplaceForeground(child, foregroundBrush, isMask);
                    }
                    break;
                case GeometryDrawing geometryDrawing:
                    if (IsForeground(geometryDrawing.Brush, isMask))
                    {
                        geometryDrawing.Brush = foregroundBrush;
                    }
                    if (geometryDrawing.Pen != null && IsForeground(geometryDrawing.Pen.Brush, isMask))
                    {
                        geometryDrawing.Pen.Brush = foregroundBrush;
                    }
                    break;
            }
        }

        private static bool IsForeground(Brush? brush, bool isMask)
        {
            if (brush == null)
            {
                return false;
            }
            return isMask || (brush is SolidColorBrush solid && solid.Color.R == 0 && solid.Color.G == 0 && solid.Color.B == 0);
        }
    }
}
