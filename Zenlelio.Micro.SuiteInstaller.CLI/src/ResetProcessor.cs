/*
 * Handles the reset use case and returns Success. It resets the in-memory user settings first,
 * then the settings file the persistence manager names for the installer.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  internal class ResetProcessor : Processor
  {
    public ResultCode ResetSettings()
    {
      UserSettings.ResetToFactoryDefault();
      // The file reset goes through a freshly resolved IUserSettings rather than the instance
      // stored by the constructor.
      IUserSettings userSettings = ServiceLocator.GetInstance<IUserSettings>();
      string userSettingsFile = ServiceLocator.GetInstance<IPersistenceManager>().GetUserSettingsFileName("ZenlelioMicroscopyInstaller");
      userSettings.ResetUserSettingsToFactoryDefault(userSettingsFile);
      WriteSuccess("User settings of Zenlelio Microscopy Installer set to factory defaults");
      return ResultCode.Success;
    }

    public override string UseCase => "Reset";
  }
}
