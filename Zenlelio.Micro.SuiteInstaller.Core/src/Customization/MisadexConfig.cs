/*
 * Describes the JSON shape that the customization manager deserializes. Arrays missing from the
 * file stay null here.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;


namespace Zenlelio.Micro.SuiteInstaller.Core.Customization;

public class MisadexConfig
{
    public int SchemaVersion { get; set; }
    public DataProviderMetadata[] DataProviders { get; set; }
    public ProductFilter[] ProductFilters { get; set; }
}
