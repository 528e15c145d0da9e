/*
 * Identifiers for install parameters the code knows by name; numeric values follow declaration
 * order.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum InstallParameterKnownParameterId
{
    IsSimInstall,

    EmptyTempDir,

    LocalizedLocalAdminSecurityGroup,

    ZENcoreEMprofile,

    ZENlicenseFilepath,

    ScanGen,

    INSTALL_PASSIVE,

    INSTALL_QUIET,
}
