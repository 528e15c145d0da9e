/*
 * Describes the formatting for a piece of Word text as an immutable record with init-only
 * properties. The defaults are left alignment, black, Arial at size 12, no underline, and unset
 * line spacing.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using OfficeIMO.Word;
using SixLabors.ImageSharp;
// ReSharper disable RedundantNameQualifier

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

internal record WordStyle
{
    public WordStyle()
    { }
    /// <summary>
    /// Because this constructor takes the record's own type, it replaces the synthesized copy
    /// constructor, and with-expressions go through it. It copies all 13 properties, so any new
    /// property must be added here or it will fall back to its default in copies.
    /// </summary>
    public WordStyle(WordStyle src)
    {
        Alignment = src.Alignment;
        Bold = src.Bold;
        CapsStyle = src.CapsStyle;
        Color = src.Color;
        DoubleStrike = src.DoubleStrike;
        FontFamily = src.FontFamily;
        FontSize = src.FontSize;
        Italic = src.Italic;
        LineSpacing = src.LineSpacing;
        LineSpacingAfter = src.LineSpacingAfter;
        LineSpacingBefore = src.LineSpacingBefore;
        PageBreakBefore = src.PageBreakBefore;
        Underline = src.Underline;
    }

    public JustificationValues? Alignment { get; init; } = JustificationValues.Left;
    public bool Bold { get; init; }
    public SixLabors.ImageSharp.Color Color { get; init; } = SixLabors.ImageSharp.Color.Black;
    public CapsStyle CapsStyle { get; init; }
    public bool DoubleStrike { get; init; }
    public string FontFamily { get; init; } = "Arial";
    public int? FontSize { get; init; } = 12;
    public bool Italic { get; init; }
    public int? LineSpacing { get; init; }
    public int? LineSpacingAfter { get; init; }
    public int? LineSpacingBefore { get; init; }
    public bool PageBreakBefore { get; init; }
    public UnderlineValues? Underline { get; init; } = UnderlineValues.None;
}
