/*
 * Maps a parameter data model's Type to the matching view model: multi-option, string or bool. Any
 * other type throws InvalidEnumArgumentException; a null data model fails at the switch itself.
 */
using System.ComponentModel;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public static class InstallParameterFactory
{
    public static InstallParameterBase CreateInstallParameter(InstallParameterDataModel installParameterDataModel)
    {
        switch (installParameterDataModel.Type)
        {
            case InstallParameterType.MultiOptionType:
                return new InstallParameterMultiOption(installParameterDataModel);
            case InstallParameterType.StringType:
                return new InstallParameterString(installParameterDataModel);
            case InstallParameterType.BoolType:
                return new InstallParameterBool(installParameterDataModel);
            default:
                // The message reports the data model's runtime class, not the unmatched Type
                // value.
                throw new InvalidEnumArgumentException($"Invalid metadata type {installParameterDataModel?.GetType()}");
        }
    }
}
