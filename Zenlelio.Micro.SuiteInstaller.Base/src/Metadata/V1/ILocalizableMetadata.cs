/*
 * Exposes a localization id and the resources holding its translated strings.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;

public interface ILocalizableMetadata
{
    string LocalizationId { get; }
    List<ResourceMetadata> Resources { get; }
}
