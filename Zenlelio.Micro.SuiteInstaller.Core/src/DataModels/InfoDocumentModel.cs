/*
 * Pairs a display name with a URL. IsValid records, once at construction, whether the URL contains
 * non-whitespace text, and it is not recomputed when Url is set later.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class InfoDocumentModel
{
    public InfoDocumentModel(string displayName, string url)
    {
        DisplayName = displayName;
        Url = url;
        IsValid = !string.IsNullOrEmpty(Url) && !string.IsNullOrWhiteSpace(Url);
    }

    public string DisplayName { get; set; }
    public string Url { get; set; }
    public bool IsValid { get; set; }
}
