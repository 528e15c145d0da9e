/*
 * Outcome codes for a download attempt; None is the default zero value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum DownloadResult
{
    None,
    OK,
    Suspended,
    Cancelled,
    Interrupted,
    FileNotFound,
    NoResponse,
    AccessDenied,
    OutOfDiskSpace,
    ServerFault,
    NetworkError,
    ProxyError,
    UnspecifiedError,
    FileCorrupted
}
