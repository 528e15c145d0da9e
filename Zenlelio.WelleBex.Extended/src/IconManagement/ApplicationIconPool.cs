using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.IconManagement
{
    /// <summary>
    /// Caches icon brushes by name and size, so every IconHost showing the same icon shares one
    /// brush. An icon is a Brush, Visual, Geometry or ControlTemplate, or the name of an SVG file
    /// embedded in a loaded assembly (such as "Icon.Error.svg").
    /// </summary>
    public class ApplicationIconPool
    {
        /// <summary>
        /// Size of an icon whose drawing gives no size of its own.
        /// </summary>
        private const double DefaultIconSize = 32;

        private readonly Dictionary<(string Name, int Size), IconPoolItem> items = new();

        public static ApplicationIconPool DefaultPool { get; private set; }

        /// <summary>
        /// Creates the default pool once.
        /// </summary>
        public static void EnsureInitialization()
        {
            DefaultPool ??= new ApplicationIconPool();
        }

        /// <summary>
        /// Returns the pooled item for key and size, creating it from icon on first use; null when
        /// icon is null or names no embedded SVG.
        /// </summary>
        public IconPoolItem? AddOrGet(object? icon, int size, object? key)
        {
            if (icon == null)
            {
                return null;
            }

            var name = (key ?? icon).ToString();
            if (items.TryGetValue((name, size), out var item))
            {
                return item;
            }

            Brush? brush = icon is string iconName ? LoadSvgBrush(iconName) : IconToBrushConverter.ConvertIconInstanceToBrush(icon);
            if (brush == null)
            {
                return null;
            }

            // Sizes up to 1 mean the icon's own size, as in IconHost.
            Rect viewbox = size > 1
                ? new Rect(0, 0, size, size)
                : brush is TileBrush { ViewboxUnits: BrushMappingMode.Absolute } tileBrush && !tileBrush.Viewbox.IsEmpty && tileBrush.Viewbox.Width > 0
                    ? new Rect(0, 0, tileBrush.Viewbox.Width, tileBrush.Viewbox.Height)
                    : new Rect(0, 0, DefaultIconSize, DefaultIconSize);

            item = new IconPoolItem(name, brush, viewbox, brush is DrawingBrush drawingBrush && IsSingleColour(drawingBrush.Drawing));
            items[(name, size)] = item;
            return item;
        }

        /// <summary>
        /// A drawing painted in one colour only is a mask: a tint replaces all of it.
        /// </summary>
        private static bool IsSingleColour(Drawing drawing)
        {
            var colours = new HashSet<Color>();
            var pending = new Stack<Drawing>();
            pending.Push(drawing);
            while (pending.Count > 0)
            {
                switch (pending.Pop())
                {
                    case DrawingGroup group:
                        foreach (var child in group.Children)
                        {
                            pending.Push(child);
                        }
                        break;
                    case GeometryDrawing { Brush: var fill, Pen: var pen }:
                        foreach (var part in new[] { fill, pen?.Brush })
                        {
                            if (part is SolidColorBrush solid)
                            {
                                colours.Add(Color.FromRgb(solid.Color.R, solid.Color.G, solid.Color.B));
                            }
                            else if (part != null)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }
            return colours.Count == 1;
        }

        /// <summary>
        /// Finds the embedded resource whose name ends with the icon name and converts its SVG text.
        /// </summary>
        private static Brush? LoadSvgBrush(string iconName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var resourceName = assembly.GetManifestResourceNames()
                    .FirstOrDefault(n => n.Equals(iconName, StringComparison.OrdinalIgnoreCase)
                                         || n.EndsWith("." + iconName, StringComparison.OrdinalIgnoreCase));
                if (resourceName == null)
                {
                    continue;
                }

                using var stream = assembly.GetManifestResourceStream(resourceName);
                using var reader = new StreamReader(stream!);
                return IconToBrushConverter.ConvertSvgStringToBrush(reader.ReadToEnd());
            }

            return null;
        }
    }
}
