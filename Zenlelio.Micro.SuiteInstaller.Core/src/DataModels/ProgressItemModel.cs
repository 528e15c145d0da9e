using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

/// <summary>
/// A flat copy of a progress item's identifying fields. The value-based record equality covers
/// stage, action, file name and package id/version.
/// </summary>
public record ProgressItemModel
{
    /// <summary>
    /// Initializes a ProgressItemModel
    /// </summary>
    public ProgressItemModel() { }

    /// <summary>
    /// Constructor with instantiation with progress item view model 
    /// </summary>
    /// <param name="itemVm"></param>
    public ProgressItemModel(ProgressItemVm itemVm)
    {
        Stage = itemVm.Stage;
        Action = itemVm.Action;
        FileName = itemVm.FileName;
        // Requires itemVm.Package to be non-null. Only the package id and version are kept, not
        // the package object.
        PackageId = itemVm.Package.Id;
        PackageVersion = itemVm.Package.Version;
    }

    /// <summary>
    /// Get or set the name of the executable file
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Get or set the package identifier
    /// </summary>
    public string PackageId { get; set; }

    /// <summary>
    /// Get or set the version of the package
    /// </summary>
    public System.Version PackageVersion { get; set; }

    /// <summary>
    /// Gets or sets the package installation stage
    /// </summary>
    public Stage Stage { get; set; }

    /// <summary>
    /// Gets or sets the process action
    /// </summary>
    public ActionType Action { get; set; }

    public override string ToString()
    {
        // Shows only the package id and version; stage, action and file name are not included.
        return $"{PackageId} {PackageVersion}";
    }
}
