/*
 * Creates an offline database, returning a long, and copies a customization config from one path
 * to another.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IOfflineDbService
    {
        long CreateOfflineDatabase();

        bool CopyCustomizationConfig(string sourceFilePath, string targetFilePath);
    }
}
