using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.IconManagement
{
    /// <summary>
    /// One icon of the pool at one size: the brush that paints it and the box it is drawn in.
    /// </summary>
    public class IconPoolItem
    {
        public IconPoolItem(string name, Brush brush, Rect viewbox, bool isMask)
        {
            Name = name;
            Brush = brush;
            Viewbox = viewbox;
            IsMask = isMask;
        }

        /// <summary>
        /// The icon's text, as IconHost compares it with its Icon.
        /// </summary>
        public string Name { get; }

        public Brush Brush { get; }

        /// <summary>
        /// The size the icon is drawn at: IconSize by IconSize, or the icon's own size for size 0.
        /// </summary>
        public Rect Viewbox { get; }

        /// <summary>
        /// True when the icon is drawn in one colour only, so a tint replaces all of it.
        /// </summary>
        public bool IsMask { get; }
    }
}
