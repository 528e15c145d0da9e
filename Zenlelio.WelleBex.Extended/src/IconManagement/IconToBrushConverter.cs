/*
 * Turns icon values of several kinds into brushes. ConvertIconInstanceToBrush passes a Brush
 * through unchanged. A Visual, a Geometry drawn as a black uniform Path, or a ControlTemplate
 * hosted in a UserControl is wrapped in a centred, uniformly stretched VisualBrush. Any other
 * value is shown as red text. ConvertSvgStringToBrush parses SVG markup with ClipArtViewer and
 * renders it to a DrawingGroup. It returns a frozen DrawingBrush, or a red brush when parsing
 * yields null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes; 

namespace Zenlelio.WelleBex.Extended.IconManagement
{
    public static class IconToBrushConverter
    {
        public static Brush ConvertIconInstanceToBrush(object icon)
        {
            Brush resultBrush = null;
            Visual iconVisual = null; // temporaryVisual for icons that need to be inside one
            
            // If Icon is already a usable Brush
            if (icon is Brush directBrush)
            {
                resultBrush = directBrush;
            }
            else if (icon is Visual visual)
            {
                iconVisual = visual;
            }
            else if (icon is Geometry geometry)
            {
                // The geometry supplies only the shape: the fill is always black, and uniform
                // stretch keeps its aspect ratio.
                var path = new Path
                {
                    // A Path inside a brush should be Uniform or contained,
                    // not be affected by fill direction.
                    Stretch = Stretch.Uniform, 
                    Data = geometry,
                    Fill = Brushes.Black 
                };
                iconVisual = path;
            }
            else if (icon is ControlTemplate template)
            {
                var userControl = new UserControl { Template = template };
                iconVisual = userControl;
            }
            // Any unrecognised value, such as a plain string, becomes a red TextBox showing its
            // ToString text, so an unsupported icon stays visible.
            if (iconVisual == null && resultBrush == null)
            {
                var fallbackText = new TextBox
                {
                    Foreground = Brushes.Red,
                    Text = icon.ToString(),
                    FontSize = 14
                };
                iconVisual = fallbackText;
            }
            
            // Set a default Viewbox if possible to guarantee contained scaling
            if (resultBrush is VisualBrush vb && vb.Visual is Control layoutControl)
            {
                if (!double.IsNaN(layoutControl.Width) && !double.IsNaN(layoutControl.Height))
                {
                    vb.Viewbox = new Rect(0, 0, layoutControl.Width, layoutControl.Height);
                }
                else
                {
                    // Default size 32 to guarantee visibility
                    vb.Viewbox = new Rect(0, 0, 32, 32);
                }
                vb.ViewboxUnits = BrushMappingMode.Absolute;
            }
            
            
            // Wrap in VisualBrush and enforce uniform scaling
            if (resultBrush == null && iconVisual != null)
            {
                // With AutoLayoutContent false, the brush does not run layout on the visual
                // itself.
                var visualBrush = new VisualBrush(iconVisual)
                {
                    Stretch = Stretch.Uniform, 
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center,
                    AutoLayoutContent = false
                };
                resultBrush = visualBrush;
                // Only a Control with explicit Width and Height gets an absolute viewbox.
                // Otherwise the brush keeps its default relative viewbox over the visual's content
                // bounds.
                if (iconVisual is Control control && !double.IsNaN(control.Width) && !double.IsNaN(control.Height))
                {
                    visualBrush.Viewbox = new Rect(0, 0, control.Width, control.Height);
                    visualBrush.ViewboxUnits = BrushMappingMode.Absolute;
                }
            }

            return resultBrush;
        }
        
        
        /// <summary>
        /// Converts an SVG string to a DrawingBrush for rendering icons.
        /// </summary>
        public static Brush ConvertSvgStringToBrush(string svgString)
        {
            var svg = ClipArtViewer.SVG.CreateFromXml(svgString);
            if (svg == null)
                return Brushes.Red; // Return a red brush to indicate error

            var render = new ClipArtViewer.SVGRender();
            DrawingGroup svgDrawing = render.CreateDrawing(svg);

            var drawingBrush = new DrawingBrush(svgDrawing);

#pragma warning disable MA0110
            // A viewBox width below 0.01 is treated as absent, and the rendered drawing's bounds
            // are used instead.
            if (svg.ViewBox.Width < 0.01)
            {
                drawingBrush.Viewbox = svgDrawing.Bounds;
            }
            else
            {
                drawingBrush.Viewbox = svg.ViewBox;
            }
#pragma warning restore MA0110

            drawingBrush.ViewboxUnits = BrushMappingMode.Absolute;
            
            // Freezing makes the brush immutable and usable from other threads; any later attempt
            // to change it throws.
            drawingBrush.Freeze();
            return drawingBrush;
        }
    }
}
