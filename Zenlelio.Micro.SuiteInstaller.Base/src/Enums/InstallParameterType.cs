/*
 * Value kinds an install parameter can take, numbered 0 to 2.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;
public enum InstallParameterType
{
    MultiOptionType = 0,
    StringType = 1,
    BoolType = 2
}
