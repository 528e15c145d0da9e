/*
 * Records one installed version of a product with its install parameters, which start as an empty
 * list.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class ProductVersion
{
    public ProductVersion(Version version)
    {
        Version = version;
    }

    public int SchemaVersion { get; set; }

    public Version Version { get; set; }

    public List<InstallParameter> InstallParameters { get; set; } = [];
}
