/*
 * Reads a two-column CSV mapping file into a dictionary keyed by the normalized second column,
 * with the first column as its value. Subclasses supply the expected header names, call Parse,
 * usually from their constructor, and can react to each newly added key through UpdateWildCards.
 * GetValue returns null until parsing has produced at least one entry.
 */
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

public abstract class MappingBase
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Rows are split only on CRLF, so a file with LF-only line endings becomes a single row, which
    /// is treated as the header and yields no entries.
    /// </summary>
    private static readonly Regex csvRowSeparator = new(@"\r\n");

    /// <summary>
    /// A cell containing a comma, semicolon or tab splits into extra columns, and the row is then
    /// skipped.
    /// </summary>
    private static readonly Regex csvColumnSeparator = new(@"[,;" + "\t" + "]");

    /// <summary>
    /// Removes at most one quote or whitespace character at each end; for example, ""ABC becomes
    /// "ABC.
    /// </summary>
    private static readonly Regex cellNormalizer = new(@"^[\""\'\s]|[\""\'\s]$");

    public Dictionary<string, string> MappedItems { get; } = new();

    public bool IsParseSuccessful { get; private set; }

    protected abstract string HeaderFirst { get; }

    protected abstract string HeaderSecond { get; }


    public string GetValue(string key)
    {
        if (string.IsNullOrEmpty(key) || !IsParseSuccessful || !MappedItems.ContainsKey(key))
        {
            return null;
        }

        return MappedItems[key];
    }

    protected virtual void UpdateWildCards(string value)
    {
    }

    protected void Parse(string mappingFile)
    {
        if (string.IsNullOrEmpty(mappingFile))
        {
            return;
        }

        if (!System.IO.File.Exists(mappingFile))
        {
            logger.Error("File for system report does not exist: '" + mappingFile + "' ", null);

            return;
        }

        var csvContent = System.IO.File.ReadAllText(mappingFile);
        var rows = csvRowSeparator.Split(csvContent);

        for (var rowIndex = 0; rowIndex < rows.Length; rowIndex++)
        {
            var columns = csvColumnSeparator.Split(rows[rowIndex]);

            // check header
            if (rowIndex == 0)
            {
                // The header result is only logged: a mismatch does not stop parsing, and row 0
                // never becomes an entry.
                CheckHeader(mappingFile, columns);
            }
            else if (columns.Length == 2)
            {
                var wildCard = NormalizeCell(columns[1]);
                var matnr = NormalizeCell(columns[0]);

                // For a duplicate key, the first row is kept and later ones are only logged.
                if (MappedItems.ContainsKey(wildCard))
                {
                    logger.Warn($"Non unique value '{wildCard}' in '{mappingFile}'.", null);
                }
                else
                {
                    MappedItems.Add(wildCard, matnr);
                    // Called only for newly added keys, so a subclass list stays in step with the
                    // order of MappedItems.
                    UpdateWildCards(wildCard);
                }
            }
        }

        // Success depends only on having at least one entry, not on the header check.
        IsParseSuccessful = MappedItems.Any();
    }

    protected void CheckHeader(string mappingFile, string[] cells)
    {
        if (cells.Length != 2)
        {
            logger.Warn($"Invalid header in '{mappingFile}'. Excepted: '\"{HeaderFirst}\",\"{HeaderSecond}\"'", null);
            return;
        }

        if (cells[0] != HeaderFirst || cells[1] != HeaderSecond)
        {
            logger.Warn($"Invalid header in '{mappingFile}'. Excepted: '\"{HeaderFirst}\",\"{HeaderSecond}\"' Actual: '{cells[0]},{cells[1]}' ", null);
        }
    }

    protected string NormalizeCell(string cell)
    {
        return cellNormalizer.Replace(cell, string.Empty);
    }
}
