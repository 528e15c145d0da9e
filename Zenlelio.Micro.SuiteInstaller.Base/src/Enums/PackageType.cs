/*
 * Classifies packages; Optional is the zero value, so an unset PackageType reads as Optional.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum PackageType
{
    Optional,
    Mandatory,
    Base,
    Prerequisite
}
