// Stand-in for WordParagraph of the OfficeIMO.Word package (not served here): one OpenXml paragraph
// with one run; every formatting property is written to the paragraph's and run's properties.
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using ImageSharpColor = SixLabors.ImageSharp.Color;

namespace OfficeIMO.Word;

public sealed class WordParagraph
{
    private readonly Paragraph paragraph;
    /// <summary>
    /// The getters return these fields and do not read the XML, so a paragraph that already holds
    /// bold, a colour or spacing reports the defaults; OfficeIMO reads each value back from the
    /// paragraph's and run's properties.
    /// </summary>
    private bool bold;
    private bool italic;
    private ImageSharpColor? color;
    private bool doubleStrike;
    private bool pageBreakBefore;
    private JustificationValues? paragraphAlignment;
    private string fontFamily;
    private int? fontSize;
    private int? lineSpacing;
    private int? lineSpacingAfter;
    private int? lineSpacingBefore;
    private UnderlineValues? underline;

    internal WordParagraph(Paragraph paragraph)
    {
        this.paragraph = paragraph;
    }

    public string Text
    {
        get => paragraph.InnerText;
        set
        {
            var run = Run;
            run.RemoveAllChildren<Text>();
            run.AppendChild(new Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
        }
    }

    public bool Bold { get => bold; set => Set(ref bold, value); }

    public bool Italic { get => italic; set => Set(ref italic, value); }

    /// <summary>None, the only style there is, writes no capitals property.</summary>
    public CapsStyle CapsStyle { get; set; }

    public ImageSharpColor Color { get => color ?? ImageSharpColor.Black; set => Set(ref color, value); }

    public bool DoubleStrike { get => doubleStrike; set => Set(ref doubleStrike, value); }

    public bool PageBreakBefore { get => pageBreakBefore; set => Set(ref pageBreakBefore, value); }

    public JustificationValues? ParagraphAlignment { get => paragraphAlignment; set => Set(ref paragraphAlignment, value); }

    public string FontFamily { get => fontFamily; set => Set(ref fontFamily, value); }

    /// <summary>Font size in points.</summary>
    public int? FontSize { get => fontSize; set => Set(ref fontSize, value); }

    /// <summary>Line spacing in 240ths of a line (240 is single spacing).</summary>
    public int? LineSpacing { get => lineSpacing; set => Set(ref lineSpacing, value); }

    /// <summary>Space after the paragraph in twentieths of a point.</summary>
    public int? LineSpacingAfter { get => lineSpacingAfter; set => Set(ref lineSpacingAfter, value); }

    /// <summary>Space before the paragraph in twentieths of a point.</summary>
    public int? LineSpacingBefore { get => lineSpacingBefore; set => Set(ref lineSpacingBefore, value); }

    public UnderlineValues? Underline { get => underline; set => Set(ref underline, value); }

    private Run Run => paragraph.GetFirstChild<Run>() ?? paragraph.AppendChild(new Run());

    private void Set<T>(ref T field, T value)
    {
        field = value;
        Apply();
    }

    /// <summary>
    /// Writes the properties anew each time, in the element order the schema asks for.
    /// </summary>
    private void Apply()
    {
        // Each change replaces the whole paragraph and run property elements with ones built from
        // these fields alone, so anything else they held, a style for one, is dropped; OfficeIMO
        // adds or removes only the element of the property being set.
        var paragraphProperties = new ParagraphProperties();
        if (pageBreakBefore)
        {
            paragraphProperties.AppendChild(new PageBreakBefore());
        }

        if (lineSpacing.HasValue || lineSpacingAfter.HasValue || lineSpacingBefore.HasValue)
        {
            var spacing = paragraphProperties.AppendChild(new SpacingBetweenLines());
            if (lineSpacing.HasValue)
            {
                spacing.Line = lineSpacing.Value.ToString(CultureInfo.InvariantCulture);
                spacing.LineRule = LineSpacingRuleValues.Auto;
            }

            if (lineSpacingAfter.HasValue)
            {
                spacing.After = lineSpacingAfter.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (lineSpacingBefore.HasValue)
            {
                spacing.Before = lineSpacingBefore.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        if (paragraphAlignment.HasValue)
        {
            paragraphProperties.AppendChild(new Justification { Val = paragraphAlignment.Value });
        }

        paragraph.ParagraphProperties = paragraphProperties;

        var run = Run;
        var runProperties = new RunProperties();
        if (!string.IsNullOrEmpty(fontFamily))
        {
            runProperties.AppendChild(new RunFonts { Ascii = fontFamily, HighAnsi = fontFamily, ComplexScript = fontFamily, EastAsia = fontFamily });
        }

        if (bold)
        {
            runProperties.AppendChild(new Bold());
        }

        if (italic)
        {
            runProperties.AppendChild(new Italic());
        }

        if (doubleStrike)
        {
            runProperties.AppendChild(new DoubleStrike());
        }

        if (color.HasValue)
        {
            // ToHex gives RRGGBBAA; Word takes RRGGBB.
            runProperties.AppendChild(new Color { Val = color.Value.ToHex().Substring(0, 6) });
        }

        if (fontSize.HasValue)
        {
            // Word counts font sizes in half points.
            runProperties.AppendChild(new FontSize { Val = (fontSize.Value * 2).ToString(CultureInfo.InvariantCulture) });
        }

        if (underline.HasValue)
        {
            runProperties.AppendChild(new Underline { Val = underline.Value });
        }

        run.RunProperties = runProperties;
    }
}
