using Zenlelio.Micro.SuiteInstaller.Core.Managers;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
///   Identifies a product version.
/// </summary>
public class ProductInfo
{
    #region Constructors

    /// <summary>
    /// Pairs a product id with its full version; both values can be replaced later through the
    /// setters.
    /// </summary>
    public ProductInfo(string id, ProductVersion productVersion)
    {
        this.Id = id;
        this.Version = productVersion;
    }

    #endregion

    #region Public properties

    /// <summary>
    ///   Gets or sets the id as in PMTI.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    ///   Gets or sets the full product version that this product is coming with.
    /// </summary>
    public ProductVersion? Version { get; set; }

    #endregion
}
