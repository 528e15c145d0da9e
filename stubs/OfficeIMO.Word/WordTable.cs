// Stand-in for WordTable, WordTableRow and WordTableCell of the OfficeIMO.Word package (not served
// here): an OpenXml table whose cells each hold paragraphs.
using DocumentFormat.OpenXml.Wordprocessing;

namespace OfficeIMO.Word;

public sealed class WordTable
{
    private readonly WordTableStyle tableStyle;
    private TableLayoutValues? layoutType;

    private WordTable(Table table, WordTableStyle tableStyle, List<WordTableRow> rows)
    {
        Table = table;
        this.tableStyle = tableStyle;
        Rows = rows;
        Apply();
    }

    public List<WordTableRow> Rows { get; }

    public TableLayoutValues? LayoutType
    {
        get => layoutType;
        set
        {
            layoutType = value;
            Apply();
        }
    }

    internal Table Table { get; }

    internal static WordTable Create(int rows, int columns, WordTableStyle tableStyle)
    {
        var table = new Table();
        var grid = table.AppendChild(new TableGrid());
        for (var column = 0; column < columns; column++)
        {
            grid.AppendChild(new GridColumn());
        }

        var wordRows = new List<WordTableRow>();
        for (var row = 0; row < rows; row++)
        {
            var tableRow = table.AppendChild(new TableRow());
            var cells = new List<WordTableCell>();
            for (var column = 0; column < columns; column++)
            {
                var paragraph = new Paragraph();
                tableRow.AppendChild(new TableCell(paragraph));
                cells.Add(new WordTableCell([new WordParagraph(paragraph)]));
            }

            wordRows.Add(new WordTableRow(cells));
        }

        return new WordTable(table, tableStyle, wordRows);
    }

    /// <summary>Writes the table properties anew, in the element order the schema asks for.</summary>
    private void Apply()
    {
        var properties = new TableProperties(
            new TableStyle { Val = tableStyle.ToString() },
            new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" });
        if (tableStyle == WordTableStyle.TableGrid)
        {
            // Borders are written too, so the grid shows even where the style is not defined.
            properties.AppendChild(new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4 },
                new LeftBorder { Val = BorderValues.Single, Size = 4 },
                new BottomBorder { Val = BorderValues.Single, Size = 4 },
                new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 }));
        }

        if (layoutType.HasValue)
        {
            properties.AppendChild(new TableLayout { Type = layoutType.Value });
        }

        Table.GetFirstChild<TableProperties>()?.Remove();
        Table.PrependChild(properties);
    }
}

public sealed class WordTableRow
{
    internal WordTableRow(List<WordTableCell> cells)
    {
        Cells = cells;
    }

    public List<WordTableCell> Cells { get; }
}

public sealed class WordTableCell
{
    internal WordTableCell(List<WordParagraph> paragraphs)
    {
        Paragraphs = paragraphs;
    }

    public List<WordParagraph> Paragraphs { get; }
}
