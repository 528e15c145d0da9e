/*
 * Uninstall comparisons; numbers differ from Operation's, where Lower is 5, not 3.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum UninstallOperation
{
    Unknown,
    Equal,
    NotEqual,
    Lower,
    LowerEqual,
}
