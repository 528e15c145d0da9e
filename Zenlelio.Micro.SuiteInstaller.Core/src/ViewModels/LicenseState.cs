namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

/// <summary>
/// Licence state of a product version or package as judged by the licence manager.
/// </summary>
public enum LicenseState
{
    Unknown,
    Free,
    Unactivated,
    Activated
}
