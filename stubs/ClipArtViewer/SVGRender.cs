// Stand-in for the renderer of the ClipArtViewer SVG library (not served here). A renderer is not
// rebuilt: this plain stand-in draws only the path elements of an SVG, filled with their fill
// colour (black when it is missing or unreadable), through WPF's own path-markup parser.
using System;
using System.Linq;
using System.Windows.Media;

namespace ClipArtViewer
{
    /// <summary>
    /// Renders an <see cref="SVG"/> into a <see cref="DrawingGroup"/>.
    /// </summary>
    public class SVGRender
    {
        /// <summary>
        /// Draws the document's paths; everything else, and a path WPF cannot read, is left out.
        /// </summary>
        public DrawingGroup CreateDrawing(SVG svg)
        {
            var group = new DrawingGroup();
            foreach (var path in svg.Root.Descendants().Where(e => e.Name.LocalName == "path"))
            {
                try
                {
                    var geometry = Geometry.Parse((string?)path.Attribute("d") ?? string.Empty);
                    group.Children.Add(new GeometryDrawing(Fill((string?)path.Attribute("fill")), null, geometry));
                }
                catch (Exception ex) when (ex is FormatException or InvalidOperationException)
                {
                }
            }
            return group;
        }

        private static Brush? Fill(string? value)
        {
            if (value == "none")
            {
                return null;
            }
            try
            {
                return (Brush?)new BrushConverter().ConvertFromInvariantString(value ?? "black") ?? Brushes.Black;
            }
            catch (FormatException)
            {
                return Brushes.Black;
            }
        }
    }
}
