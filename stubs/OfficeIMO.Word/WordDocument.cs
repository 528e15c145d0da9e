// Stand-in for WordDocument of the OfficeIMO.Word package (not served here): creates a .docx
// through DocumentFormat.OpenXml with paragraphs, tables, document properties, page settings and
// compatibility mode.
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlDocument = DocumentFormat.OpenXml.Wordprocessing.Document;
using WordprocessingDocumentType = DocumentFormat.OpenXml.WordprocessingDocumentType;

namespace OfficeIMO.Word;

public sealed class WordDocument : IDisposable
{
    private readonly WordprocessingDocument package;
    private readonly Body body;

    private WordDocument(WordprocessingDocument package)
    {
        this.package = package;
        var mainPart = package.AddMainDocumentPart();
        body = new Body();
        mainPart.Document = new OpenXmlDocument(body);
        var sectionProperties = body.AppendChild(new SectionProperties());
        BuiltinDocumentProperties = new BuiltinDocumentProperties(package);
        PageSettings = new WordPageSettings(sectionProperties);
        CompatibilitySettings = new WordCompatibilitySettings(mainPart.AddNewPart<DocumentSettingsPart>());
    }

    public BuiltinDocumentProperties BuiltinDocumentProperties { get; }

    public WordPageSettings PageSettings { get; }

    public WordCompatibilitySettings CompatibilitySettings { get; }

    /// <summary>
    /// Creates the file at filePath (an existing file is overwritten); with autoSave the package is
    /// saved again when disposed.
    /// </summary>
    public static WordDocument Create(string filePath, bool autoSave = false)
    {
        return new WordDocument(WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document, autoSave));
    }

    /// <summary>Adds a paragraph at the end of the body; null text gives an empty paragraph.</summary>
    public WordParagraph AddParagraph(string text = null)
    {
        var paragraph = new WordParagraph(InsertBeforeSection(new Paragraph()));
        if (text != null)
        {
            paragraph.Text = text;
        }

        return paragraph;
    }

    /// <summary>Adds a table of rows by columns, each cell holding one empty paragraph.</summary>
    public WordTable AddTable(int rows, int columns, WordTableStyle tableStyle = WordTableStyle.TableGrid)
    {
        var table = WordTable.Create(rows, columns, tableStyle);
        InsertBeforeSection(table.Table);
        // Word needs a paragraph between a table and the section end or a following table.
        InsertBeforeSection(new Paragraph());
        return table;
    }

    public void Save()
    {
        package.MainDocumentPart!.Document!.Save();
        package.Save();
    }

    public void Dispose()
    {
        package.Dispose();
    }

    /// <summary>The section properties must stay the body's last child.</summary>
    private T InsertBeforeSection<T>(T element) where T : DocumentFormat.OpenXml.OpenXmlElement
    {
        return body.InsertBefore(element, body.GetFirstChild<SectionProperties>());
    }
}

/// <summary>Title, subject, creator and keywords, written to the package's core properties.</summary>
public sealed class BuiltinDocumentProperties
{
    private readonly WordprocessingDocument package;

    internal BuiltinDocumentProperties(WordprocessingDocument package)
    {
        this.package = package;
    }

    public string Title
    {
        get => package.PackageProperties.Title;
        set => package.PackageProperties.Title = value;
    }

    public string Subject
    {
        get => package.PackageProperties.Subject;
        set => package.PackageProperties.Subject = value;
    }

    public string Creator
    {
        get => package.PackageProperties.Creator;
        set => package.PackageProperties.Creator = value;
    }

    public string Keywords
    {
        get => package.PackageProperties.Keywords;
        set => package.PackageProperties.Keywords = value;
    }
}

/// <summary>Page size and orientation of the document's one section.</summary>
public sealed class WordPageSettings
{
    // A4 in twentieths of a point (210 x 297 mm).
    private const uint A4Width = 11906;
    private const uint A4Height = 16838;

    private readonly SectionProperties sectionProperties;
    private WordPageSize pageSize = WordPageSize.A4;
    private PageOrientationValues orientation = PageOrientationValues.Portrait;

    internal WordPageSettings(SectionProperties sectionProperties)
    {
        this.sectionProperties = sectionProperties;
    }

    public WordPageSize PageSize
    {
        get => pageSize;
        set
        {
            pageSize = value;
            Apply();
        }
    }

    public PageOrientationValues Orientation
    {
        get => orientation;
        set
        {
            orientation = value;
            Apply();
        }
    }

    private void Apply()
    {
        var landscape = orientation == PageOrientationValues.Landscape;
        var size = sectionProperties.GetFirstChild<PageSize>() ?? sectionProperties.PrependChild(new PageSize());
        size.Width = landscape ? A4Height : A4Width;
        size.Height = landscape ? A4Width : A4Height;
        size.Orient = orientation;
    }
}

/// <summary>The compatibility mode written to the document settings part.</summary>
public sealed class WordCompatibilitySettings
{
    private readonly DocumentSettingsPart settingsPart;
    private CompatibilityMode compatibilityMode;

    internal WordCompatibilitySettings(DocumentSettingsPart settingsPart)
    {
        this.settingsPart = settingsPart;
        settingsPart.Settings = new Settings();
    }

    public CompatibilityMode CompatibilityMode
    {
        get => compatibilityMode;
        set
        {
            compatibilityMode = value;
            var compatibility = settingsPart.Settings!.GetFirstChild<Compatibility>() ?? settingsPart.Settings.AppendChild(new Compatibility());
            compatibility.RemoveAllChildren<CompatibilitySetting>();
            compatibility.AppendChild(new CompatibilitySetting
            {
                Name = CompatSettingNameValues.CompatibilityMode,
                Uri = "http://schemas.microsoft.com/office/word",
                Val = ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
            settingsPart.Settings.Save();
        }
    }
}
