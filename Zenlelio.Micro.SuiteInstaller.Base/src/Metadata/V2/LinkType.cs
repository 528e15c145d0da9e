/*
 * How conditions are combined: And or Or; And is the default zero value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

public enum LinkType
{
    And,
    Or
}
