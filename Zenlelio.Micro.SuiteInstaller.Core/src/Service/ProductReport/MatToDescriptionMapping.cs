/*
 * Maps a Windows description to a material number through the wildcard patterns in the second CSV
 * column. Each new pattern becomes a case-insensitive, fully anchored regex kept in file order. A
 * lookup tests every regex, takes the first match's position and reads the MappedItems entry at
 * that position. The input is returned unchanged when nothing matches or nothing was parsed.
 */
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

internal class MatToDescriptionMapping : MappingBase
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly List<Regex> wildCards = new();

    public MatToDescriptionMapping(string matToDescriptionFile)
    {
        this.Parse(matToDescriptionFile);
    }

    protected override string HeaderFirst => "Material Number";

    protected override string HeaderSecond => "Windows Description";

    public string GetMaterialNumberWildcard(string description)
    {
        if (string.IsNullOrEmpty(description) || !IsParseSuccessful)
        {
            return description;
        }

        var matchedWildcards = wildCards.Where(w => w.IsMatch(description)).ToList();
        if (!matchedWildcards.Any())
        {
            return description;
        }

        // When several patterns match, the earliest one in the file wins.
        if (matchedWildcards.Count > 1)
        {
            logger.Warn("multiple matches found in MatToDescription mapping for '" + description + "'. First match would used.", null);
        }

        var index = wildCards.IndexOf(matchedWildcards.First());

        // Indexing by position relies on wildCards and MappedItems receiving one item per new key
        // in the same sequence.
        return MappedItems.ElementAt(index).Value;
    }

    protected override void UpdateWildCards(string description)
    {
        var matcher = GetRegexFromWildcard(description);
        this.wildCards.Add(matcher);
    }

    private static Regex GetRegexFromWildcard(string wildcardPattern)
    {
        // Example: "Intel*Core?" becomes ^[I][n][t][e][l].*[C][o][r][e].$; wrapping other
        // characters in brackets makes '.' or '+' match literally.
        var regex = wildcardPattern.Aggregate("^", (current, c) => current + c switch
                                                                          {
                                                                              '*' => ".*",
                                                                              '?' => ".",
                                                                              _ => "[" + c + "]"
                                                                          });

        regex += "$";

        return new Regex(regex, RegexOptions.IgnoreCase);
    }
}
