/*
 * Result codes the CLI returns: negatives for command-line handling problems, zero for success,
 * and positives from one for failed stages or checks.
 */
namespace Zenlelio.Micro.SuiteInstaller.CLI;

public enum ResultCode
{
    CommandLineParseError = -3,
    
    UnhandledVerb = -2,

    NoCommandline = -1,

    Success = 0,

    FilePreparationStageFailed,
    ExecutionStageFailed,
    PackageNotFound,
    ProductVersionNotFound,
    NoPackageDatabase,
    OfflineDbFailed,
    NotAuthenticated,
    WrongInstallParameters,
    CopyCustomizationConfigFailed
}
