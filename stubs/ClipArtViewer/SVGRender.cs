// Stand-in for the renderer of the ClipArtViewer SVG library (not served here): turns the shapes
// of an icon-sized SVG (path, rect, circle, ellipse, line, polyline, polygon in nested groups, with
// fill, stroke, opacity and transform, as attributes or in style) into a WPF drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace ClipArtViewer
{
    /// <summary>
    /// Renders an <see cref="SVG"/> into a <see cref="DrawingGroup"/>.
    /// </summary>
    public class SVGRender
    {
        private static readonly BrushConverter BrushConverter = new();

        /// <summary>
        /// Draws the document's shapes; elements it cannot read are left out.
        /// </summary>
        public DrawingGroup CreateDrawing(SVG svg)
        {
            var inherited = new Dictionary<string, string> { ["fill"] = "black" };
            return DrawElement(svg.Root, inherited);
        }

        internal static double[] ParseNumbers(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return [];
            }
            return Regex.Matches(text, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?")
                .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture))
                .ToArray();
        }

        private static DrawingGroup DrawElement(XElement element, Dictionary<string, string> inherited)
        {
            var group = new DrawingGroup();
            var style = Styles(element, inherited);
            if (style.TryGetValue("opacity", out var opacity))
            {
                group.Opacity = Number(opacity, 1);
            }
            group.Transform = ParseTransform((string?)element.Attribute("transform"));

            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "g":
                    case "svg":
                        group.Children.Add(DrawElement(child, style));
                        break;
                    case "defs":
                    case "title":
                    case "desc":
                        break;
                    default:
                        var geometry = CreateGeometry(child);
                        if (geometry != null)
                        {
                            var childGroup = new DrawingGroup { Transform = ParseTransform((string?)child.Attribute("transform")) };
                            var childStyle = Styles(child, style);
                            if (childStyle.TryGetValue("opacity", out var childOpacity))
                            {
                                childGroup.Opacity = Number(childOpacity, 1);
                            }
                            childGroup.Children.Add(CreateShape(geometry, childStyle));
                            group.Children.Add(childGroup);
                        }
                        break;
                }
            }
            return group;
        }

        /// <summary>
        /// The element's presentation attributes over the inherited ones, then its style attribute
        /// over both. Opacity is not inherited: it applies to the group it is set on.
        /// </summary>
        private static Dictionary<string, string> Styles(XElement element, Dictionary<string, string> inherited)
        {
            var result = inherited.Where(p => p.Key != "opacity").ToDictionary(p => p.Key, p => p.Value);
            foreach (var name in new[] { "fill", "stroke", "stroke-width", "opacity", "fill-opacity", "stroke-opacity", "fill-rule", "color" })
            {
                if (element.Attribute(name) is { } attribute)
                {
                    result[name] = attribute.Value.Trim();
                }
            }
            foreach (var declaration in ((string?)element.Attribute("style") ?? string.Empty).Split(';'))
            {
                var parts = declaration.Split(':', 2);
                if (parts.Length == 2)
                {
                    result[parts[0].Trim()] = parts[1].Trim();
                }
            }
            return result;
        }

        private static GeometryDrawing CreateShape(Geometry geometry, Dictionary<string, string> style)
        {
            if (geometry is PathGeometry path && style.TryGetValue("fill-rule", out var rule))
            {
                path.FillRule = rule == "evenodd" ? FillRule.EvenOdd : FillRule.Nonzero;
            }
            var fill = CreateBrush(style, "fill");
            var strokeBrush = CreateBrush(style, "stroke");
            var pen = strokeBrush == null ? null : new Pen(strokeBrush, Number(style.GetValueOrDefault("stroke-width"), 1));
            return new GeometryDrawing(fill, pen, geometry);
        }

        private static Brush? CreateBrush(Dictionary<string, string> style, string name)
        {
            if (!style.TryGetValue(name, out var value) || value == "none" || value.StartsWith("url(", StringComparison.Ordinal))
            {
                return null;
            }
            if (value == "currentColor")
            {
                value = style.GetValueOrDefault("color", "black");
            }
            Brush? brush;
            try
            {
                brush = value.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase)
                    ? RgbBrush(value)
                    : (Brush?)BrushConverter.ConvertFromInvariantString(value);
            }
            catch (FormatException)
            {
                return null;
            }
            if (brush != null && style.TryGetValue(name + "-opacity", out var opacity))
            {
                brush.Opacity = Number(opacity, 1);
            }
            return brush;
        }

        private static Brush RgbBrush(string value)
        {
            var n = ParseNumbers(value);
            if (n.Length < 3)
            {
                throw new FormatException(value);
            }
            return new SolidColorBrush(Color.FromRgb((byte)Math.Clamp(n[0], 0, 255), (byte)Math.Clamp(n[1], 0, 255), (byte)Math.Clamp(n[2], 0, 255)));
        }

        private static Geometry? CreateGeometry(XElement element)
        {
            double A(string name) => Number((string?)element.Attribute(name), 0);
            try
            {
                switch (element.Name.LocalName)
                {
                    case "path":
                        var data = (string?)element.Attribute("d");
                        return string.IsNullOrWhiteSpace(data) ? null : PathGeometry.CreateFromGeometry(Geometry.Parse(data));
                    case "rect":
                        return new RectangleGeometry(new Rect(A("x"), A("y"), A("width"), A("height")), A("rx"), element.Attribute("ry") != null ? A("ry") : A("rx"));
                    case "circle":
                        return new EllipseGeometry(new Point(A("cx"), A("cy")), A("r"), A("r"));
                    case "ellipse":
                        return new EllipseGeometry(new Point(A("cx"), A("cy")), A("rx"), A("ry"));
                    case "line":
                        return new LineGeometry(new Point(A("x1"), A("y1")), new Point(A("x2"), A("y2")));
                    case "polyline":
                    case "polygon":
                        var n = ParseNumbers((string?)element.Attribute("points"));
                        if (n.Length < 4)
                        {
                            return null;
                        }
                        var points = Enumerable.Range(1, n.Length / 2 - 1).Select(i => new Point(n[2 * i], n[2 * i + 1]));
                        var figure = new PathFigure(new Point(n[0], n[1]), [new PolyLineSegment(points, true)], element.Name.LocalName == "polygon");
                        return new PathGeometry([figure]);
                    default:
                        return null;
                }
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads matrix, translate, scale and rotate, applied in the order written.
        /// </summary>
        private static Transform? ParseTransform(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var matrix = Matrix.Identity;
            foreach (Match match in Regex.Matches(text, @"(\w+)\s*\(([^)]*)\)"))
            {
                var n = ParseNumbers(match.Groups[2].Value);
                var step = Matrix.Identity;
                switch (match.Groups[1].Value)
                {
                    case "matrix" when n.Length == 6:
                        step = new Matrix(n[0], n[1], n[2], n[3], n[4], n[5]);
                        break;
                    case "translate" when n.Length >= 1:
                        step.Translate(n[0], n.Length > 1 ? n[1] : 0);
                        break;
                    case "scale" when n.Length >= 1:
                        step.Scale(n[0], n.Length > 1 ? n[1] : n[0]);
                        break;
                    case "rotate" when n.Length == 1:
                        step.Rotate(n[0]);
                        break;
                    case "rotate" when n.Length == 3:
                        step.RotateAt(n[0], n[1], n[2]);
                        break;
                }
                // SVG applies the last listed transform to the shape first.
                matrix = step * matrix;
            }
            return new MatrixTransform(matrix);
        }

        private static double Number(string? text, double fallback)
        {
            var n = ParseNumbers(text);
            if (n.Length == 0)
            {
                return fallback;
            }
            return text!.TrimEnd().EndsWith('%') ? n[0] / 100 : n[0];
        }
    }
}
