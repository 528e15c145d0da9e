/*
 * Describes an installed package by identifier and version; SchemaVersion stays zero unless set,
 * and InstallParameters starts null, not empty.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class PackageVersion
{
    public PackageVersion(string id, Version version)
    {
        Id = id;
        Version = version;
    }

    public int SchemaVersion { get; set; }

    public string Id { get; set; }

    public Version Version { get; set; }

    public List<InstallParameter> InstallParameters { get; set; }
}
