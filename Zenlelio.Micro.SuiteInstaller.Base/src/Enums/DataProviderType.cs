/*
 * Names where data comes from: a local file, a remote file, or unknown.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum DataProviderType
{
    Unknown,
    LocalFile,
    RemoteFile
}
