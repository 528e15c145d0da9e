/*
 * Describes one product by identifier, with its installed versions and packages in lists that
 * start empty; SchemaVersion defaults to zero.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class Product
{
    public Product(string productId)
    {
        Id = productId;
    }

    public int SchemaVersion { get; set; }

    public string Id { get; set; }

    public List<ProductVersion> Versions { get; set; } = [];

    public List<PackageVersion> Packages { get; set; } = [];
}
