/*
 * Wraps license activation tool metadata in a read-only model whose properties forward to that
 * metadata, and checks whether it holds enough to be used. A tool needs a non-blank name, a
 * non-blank exe file name and at least one of the upgrade code or product code.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels
{
    public class LicenseActivationToolDataModel
    {
        private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(LicenseActivationToolDataModel));

        private readonly LicenseActivationToolMetadata metadata;

        public LicenseActivationToolDataModel(LicenseActivationToolMetadata metadata)
        {
            this.metadata = metadata;
        }

        public string Name => metadata.Name;
        public string ExeFileName => metadata.ExeFileName;
        public string UpgradeCode => metadata.UpgradeCode;
        public string ProductCode => metadata.ProductCode;
        public string CommandLineParameters => metadata.CommandLineParameters;

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so each call logs at most one
        /// error. For example, name Tool, exe a.exe, a blank upgrade code and a filled product code
        /// passes, because only one of the two codes is needed.
        /// </summary>
        public bool IsValid()
        {
            // Check if the name is empty
            if (Name.IsNullOrWhiteSpace())
            {
                logger.Error($"License activation tool name '{Name}' is not valid");
                return false;
            }

            // Check if the exe file name is empty
            if (ExeFileName.IsNullOrWhiteSpace())
            {
                logger.Error($"License activation tool exe file name '{ExeFileName}' is not valid");
                return false;
            }

            // Check if both UpgradeCode and ProductCode are empty
            if (UpgradeCode.IsNullOrWhiteSpace() && ProductCode.IsNullOrWhiteSpace())
            {
                logger.Error($"License activation tool upgrade code '{UpgradeCode}' or product code '{ProductCode}' is not valid");
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return $"{Name} ({ExeFileName})";
        }
    }
}
