// Stand-in for the SVG document class of the ClipArtViewer SVG library (not served here): reads
// SVG markup for SVGRender, with the members 007's IconToBrushConverter calls.
using System.Globalization;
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

            var numbers = SVGRender.ParseNumbers((string?)root.Attribute("viewBox"));
            var viewBox = numbers.Length == 4 && numbers[2] >= 0 && numbers[3] >= 0
                ? new Rect(numbers[0], numbers[1], numbers[2], numbers[3])
                : Rect.Empty;
            return new SVG(root, viewBox);
        }
    }
}
