/*
 * Lets a view model rebuild its localizable strings through one call.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ILocalizableViewModel
    {
        void InitializeLocalizableStrings();
    }
}
