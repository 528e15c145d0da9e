/*
 * Names two package database versions; Version1 is the default value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public enum PackageDbVersion
    {
        Version1,
        Version2
    }
}
