/*
 * Root container for installed products; unlike the nested types, its constructor stamps
 * SchemaVersion with CurrentSchemaVersion, and Products starts empty.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class InstalledProductWithParameters
{
    public const int CurrentSchemaVersion = 1;

    public InstalledProductWithParameters()
    {
        SchemaVersion = CurrentSchemaVersion;
    }

    public int SchemaVersion { get; set; }

    public List<Product> Products { get; set; } = [];
}
