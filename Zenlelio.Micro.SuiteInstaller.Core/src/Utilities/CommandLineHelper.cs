/*
 * Turns the installer's current UI selection into an equivalent command line and copies it to the
 * clipboard. Each method writes the executable name and a verb, product ids and versions, and the
 * active data provider URL taken from the service locator, then appends package lists as
 * id:version pairs. The install variant can also append user-configurable install parameters with
 * their defaults. Clipboard access goes through WPF, so callers must be on an STA thread such as
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    /// <summary>
    /// Builds a MISADEX command line that reproduces the current UI selection and puts it on the
    /// clipboard for the user to paste.
    /// </summary>
    internal static class CommandLineHelper
    {
        /// <summary>
        /// For verb "install", product 12 at 3.1 and packages a:1.0 and b:2.0, the result is
        /// install --product 12:3.1 --provider "&lt;url&gt;" --package a:1.0 b:2.0. Install
        /// parameters are added only when skipInstallationParameters is false.
        /// </summary>
        public static void CreateCommandLine(string verb, ProductVersionVm productVersion, PackageGraph packageGraph, bool skipInstallationParameters = true)
        {
            var stringBuilder = new StringBuilder("MISADEX.exe ");
            stringBuilder.Append(verb);
            stringBuilder.Append($" --product {productVersion.ProductId}:{productVersion.Version}");

            IDataProviderManager dataProviderManager = ServiceLocator.GetInstance<IDataProviderManager>();
            stringBuilder.Append($" --provider \"{dataProviderManager.ActiveProvider.Url}\"");

            // The --package switch is left out entirely when the graph is empty.
            if (packageGraph.Any())
            {
                stringBuilder.Append(" --package");
                foreach (PackageDataModel package in packageGraph)
                {
                    stringBuilder.Append($" {package.Id}:{package.Version}");
                }
            }

            // Parameters are emitted only for a ProductVersionDataModel that has at least one
            // install parameter and at least one parameter the preparation service treats as
            // user-configurable.
            if (!skipInstallationParameters && productVersion.DataModel is ProductVersionDataModel productVersionDataModel)
            {
                if (productVersionDataModel.InstallParameters != null && productVersionDataModel.InstallParameters.Any())
                {
                    var installParameterPrepService = ServiceLocator.GetInstance<IInstallParameterPreparationService>();
                    var installParametersList =
                        installParameterPrepService.GetUserConfigurableParameters(packageGraph, productVersionDataModel);

                    var installParameters = new Dictionary<string, InstallParameterBase>();
                    foreach (InstallParameterBase parameter in installParametersList)
                    {
                        // TryAdd keeps the first parameter for each id and silently drops later
                        // ones, so every id appears at most once.
                        installParameters.TryAdd(parameter.InstallParameterDataModel.Id, parameter);
                    }

                    if (installParameters.Any())
                    {
                        stringBuilder.Append($" --installParameters");
                        foreach (InstallParameterBase parameter in installParameters.Values)
                        {
                            // Without a default, the upper-cased id is written as a placeholder
                            // value the user has to replace, for example PATH="PATH".
                            object value = parameter.DefaultValue ?? parameter.InstallParameterDataModel.Id.ToUpper();

                            // AppendFormat writes the value through its ToString and wraps it in
                            // double quotes without escaping.
                            stringBuilder.AppendFormat(" {0}=\"{1}\"", parameter.InstallParameterDataModel.Id, value);
                        }
                    }
                }
            }

            Clipboard.SetText(stringBuilder.ToString());
        }

        /// <summary>
        /// With product 7:2.0, two packages to download and none to remove, the output is download
        /// -p 7:2.0 --provider "&lt;url&gt;" -d "&lt;offline root&gt;" -c x:1 y:2. An empty removal
        /// list omits -r, and an empty download list omits -c.
        /// </summary>
        public static void CreateCommandLineForDownload(
            IList<ProductVersionVm> productVersions, 
            IList<PackageDataModel> packsToDownload, 
            IList<PackageDataModel> packsToRemove)
        {
            var stringBuilder = new StringBuilder("MISADEX.exe download ");

            // Several products are joined with single spaces after one -p switch.
            var p = productVersions.Select(pv => $"{pv.ProductId}:{pv.Version}");
            stringBuilder.Append($"-p {string.Join(' ', p)}");

            IDataProviderManager dataProviderManager = ServiceLocator.GetInstance<IDataProviderManager>();
            stringBuilder.Append($" --provider \"{dataProviderManager.ActiveProvider.Url}\"");

            IUserSettings userSettings = ServiceLocator.GetInstance<IUserSettings>();
            // The target folder is the user's configured offline root folder.
            stringBuilder.Append($" -d \"{userSettings.OfflineRootFolder}\"");

            if (packsToDownload.Any())
            {
                stringBuilder.Append(" -c");
                foreach (PackageDataModel package in packsToDownload)
                {
                    stringBuilder.Append($" {package.Id}:{package.Version}");
                }
            }

            if (packsToRemove.Any())
            {
                stringBuilder.Append(" -r");
                foreach (PackageDataModel package in packsToRemove)
                {
                    stringBuilder.Append($" {package.Id}:{package.Version}");
                }
            }

            Clipboard.SetText(stringBuilder.ToString());
        }
    }
}
