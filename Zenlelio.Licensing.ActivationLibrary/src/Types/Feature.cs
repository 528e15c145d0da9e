/*
 * Holds one license entry's fields and raw text; ToString returns the text unchanged, while
 * toString rebuilds it with each backslash continuation as an indented new line.
 */
using System.Text;

namespace Zenlelio.Licensing.ActivationLibrary.Types
{
    public class Feature
    {
        public string Name { set; get; }
        public string Version { set; get; }
        public string Count { set; get; }
        public string Expiration { set; get; }

        public string Notice { set; get; }
        public string FeatureText { set; get; }

        public override string ToString()
        {
            return this.FeatureText;
        }

        public string toString()
        {
            StringBuilder builder = new StringBuilder(this.FeatureText);
            // Existing breaks and tabs go first, so the layout comes only from backslashes and
            // INCREMENT.
            builder.Replace("\r", "");
            builder.Replace("\n", "");
            builder.Replace("\t", "");
            builder.Replace("\\", "\r\n\t");
            builder.Replace("INCREMENT", "\r\nINCREMENT");
            return builder.ToString();
        }
    }
}
