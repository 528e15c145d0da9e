/*
 * Pairs an uninstall metadata entry with the package it removes. It exposes whether a reboot is
 * needed afterwards, which is read from the metadata on each access.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;


namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class UninstallPackageDataModel
{
    private readonly UninstallPackageMetadata metadata;
    public PackageDataModel Package { get; }

    public UninstallPackageDataModel(UninstallPackageMetadata metadata, PackageDataModel package)
    {
        this.metadata = metadata;
        Package = package;
    }

    public bool RebootRequiredAfterUninstallation
    {
        get => metadata.RebootRequired;
    }
}
