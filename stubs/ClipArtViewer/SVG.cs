// Stand-in for the SVG document class of the ClipArtViewer SVG library (not served here): reads
// SVG markup for SVGRender, with the members 007's IconToBrushConverter calls.
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace ClipArtViewer
{
    /// <summary>
    /// A parsed SVG document.
    /// </summary>
    public class SVG
    {
        private SVG(XElement root, Rect viewBox)
        {
            Root = root;
            ViewBox = viewBox;
        }

        /// <summary>
        /// The viewBox attribute, or an empty Rect when the document has none.
        /// </summary>
        public Rect ViewBox { get; }

        internal XElement Root { get; }

        /// <summary>
        /// Parses SVG markup; null when it is not well-formed XML with an svg root.
        /// </summary>
        public static SVG? CreateFromXml(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return null;
            }
            if (root.Name.LocalName != "svg")
            {
                return null;
            }

            // WPF reads the four numbers, separated by spaces or commas, as SVG writes them.
            var viewBox = Rect.Empty;
            try
            {
                viewBox = Rect.Parse((string?)root.Attribute("viewBox") ?? "Empty");
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or InvalidOperationException)
            {
            }
            return new SVG(root, viewBox);
        }
    }
}
