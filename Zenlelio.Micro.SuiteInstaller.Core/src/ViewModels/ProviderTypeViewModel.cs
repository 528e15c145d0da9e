/*
 * Wraps a DataProviderType for display by pairing the raw value with a localized label: LocalFile
 * and RemoteFile map to their resource strings, and any other value shows "?".
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class ProviderTypeViewModel
    {
        #region constructor

        public ProviderTypeViewModel(DataProviderType type)
        {
            Type = type;
        }
        #endregion

        #region public property

        public DataProviderType Type { get; }

        public string TypeString
        {
            get
            {
                switch (Type)
                {
                    case DataProviderType.LocalFile:
                        return StringResources.LocalFileProvider;

                    case DataProviderType.RemoteFile:
                        return StringResources.RemoteFileProvider;

                    // Any enum value without its own case, including an undefined value cast to
                    // the enum, is shown as a question mark instead of throwing.
                    default:
                        return "?";
                }
            }
        }
        #endregion
    }
}
