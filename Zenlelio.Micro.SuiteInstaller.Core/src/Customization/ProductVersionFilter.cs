using System;
using System.Collections.Generic;
using System.Linq;


namespace Zenlelio.Micro.SuiteInstaller.Core.Customization;

/// <summary>
/// Filters for product versions. This can be enything like latest, all or an array of versions.
/// </summary>
public class ProductVersionFilter
{
    public ProductVersionFilter()
    {
    }

    /// <summary>
    /// Versions is copied so later changes to the caller's list do not affect the filter.
    /// </summary>
    private ProductVersionFilter(bool showAll, bool showLatest, List<Version> versions)
    {
        ShowAll = showAll;
        ShowLatest = showLatest;
        Versions = versions.ToList();
    }

    /// <summary>
    /// true, if all versions provided by the connected package repositories should be shown
    /// </summary>
    public bool ShowAll { get; set; }
    /// <summary>
    /// true, if only latest version of an product should be shown
    /// </summary>
    public bool ShowLatest { get; set; }
    /// <summary>
    /// Gets the allowed versions.
    /// </summary>
    public IEnumerable<Version> Versions { get; set; }

    /// <summary>
    /// Accepts "all", "latest" (any case) or a list of versions split by spaces or commas, e.g.
    /// "1.2, 3.0.1" gives two versions.
    /// </summary>
    public static ProductVersionFilter ToProductVersionFilter(string versionFilterString)
    {
        if (string.IsNullOrEmpty(versionFilterString) || versionFilterString.ToLowerInvariant() == "all")
        {
            return GetAllProductVersionFilter();
        }
        if (versionFilterString.ToLowerInvariant() == "latest")
        {
            return new ProductVersionFilter(showAll: false, showLatest: true, new List<Version>());
        }

        var versions = new List<Version>();
        char[] separators = new char[] { ' ', ',' };
        string[] chunks = versionFilterString.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        foreach (string chunk in chunks)
        {
            // Unparsable chunks are dropped silently; if none parse, the filter has no versions
            // and neither flag set.
            if (Version.TryParse(chunk, out Version version))
            {
                versions.Add(version);
            }
        }
        return new ProductVersionFilter(showAll: false, showLatest: false, versions);
    }

    public static ProductVersionFilter GetAllProductVersionFilter()
    {
        return new ProductVersionFilter(showAll: true, showLatest: false, new List<Version>());
    }
}
