/*
 * Converts a V1 product tree into the V2 model by walking product, categories, packages and
 * decision points and copying fields one by one. ConvertProduct is the only public entry: it
 * builds the V2 product and its categories, and each category in turn builds its packages.
 * Localized resources do not go into the product. They are converted and added straight to the
 * PackageDbMetadata passed in, so that database must be the one that will hold the product.
 * Licenses are not carried over.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata;
#nullable enable

public static class ConverterV1ToV2
{
    /// <summary>
    /// Returns the new product and, as a side effect, adds each converted V1 resource to packageDb.
    /// Categories keep their V1 order.
    /// </summary>
    public static V2.ProductMetadata ConvertProduct(V1.ProductMetadata oldProduct, V2.PackageDbMetadata packageDb)
    {
        var product = new V2.ProductMetadata(oldProduct.Id, oldProduct.BusinessUnit, oldProduct.Product, oldProduct.ProductVersion, oldProduct.ProductInfoUrl, null, null, null)
        {
            ProductInfoUrl = oldProduct.ProductInfoUrl, 
            Licenses = null // ignore licenses
        };
        foreach (var oldCategory in oldProduct.Categories)
        {
            var category = ConvertCategory(oldCategory);
            product.Categories.Add(category);
        }
        // Resources may be absent in V1 data; in that case nothing is added to packageDb.
        if (oldProduct.Resources != null)
        {
            foreach (var resource in oldProduct.Resources)
            {
                var newResource = ConvertResource(resource);
                packageDb.AddResourceMetadata(newResource);
            }
        }
        return product;
    }

    /// <summary>
    /// Copies ID, name and info URL, then converts each package in order and appends it to the
    /// category.
    /// </summary>
    private static V2.CategoryMetadata ConvertCategory(V1.CategoryMetadata oldCategory)
    {
        var category = new V2.CategoryMetadata(oldCategory.Id, oldCategory.Name)
        {
            InfoUrl = oldCategory.InfoUrl,
        };
        foreach (var oldPackage in oldCategory.Packages)
        {
            var package = ConvertPackage(oldPackage);
            category.AddPackage(package);
        }
        return category;
    }

    /// <summary>
    /// Maps one V1 package onto V2: the V1 Description becomes the V2 Name, a missing FileSize
    /// becomes 0 and InstallSizeRatio is left null. The flat Install* and Uninstall* fields become
    /// two ExecutionMetadata objects, and only install data receives SuppressParameterLogging and
    /// ProgressLogFile. The ! operators only silence nullable warnings, so a missing V1 command
    /// reaches the V2 object as null.
    /// </summary>
    private static V2.PackageMetadata ConvertPackage(V1.PackageMetadata oldPackage)
    {
        var package = new V2.PackageMetadata(oldPackage.Id, oldPackage.Version)
        {
            DefaultSelectionState = oldPackage.DefaultSelectionState,
            Name = oldPackage.Description,
            InfoUrl = oldPackage.InfoUrl,
            PackageInstallInfoUrl = oldPackage.PackageInstallInfoUrl,
            DownloadUrl = oldPackage.DownloadUrl,
            FileDate = oldPackage.FileDate,
            FileSize = oldPackage.FileSize ?? 0,
            InstallSizeRatio = null,
            IsDeprecated = oldPackage.IsDeprecated,
            Language = oldPackage.Language,
            PackageType = oldPackage.PackageType,
            PublishDate = oldPackage.PublishDate,
            Publisher = oldPackage.Publisher,
            InstallData = new V2.ExecutionMetadata(oldPackage.InstallCommand!, oldPackage.InstallCommandLineParameters!, oldPackage.InstallWorkingDirectory!)
            {
                RebootCode = oldPackage.InstallRebootCode,
                SuccessExitCodes = oldPackage.InstallSuccessExitCodes,
                SuppressParameterLogging = oldPackage.InstallSuppressParameterLogging,
                ProgressLogFile = oldPackage.ProgressLogFile
            },
            UninstallData = new V2.ExecutionMetadata(oldPackage.UninstallCommand!, oldPackage.UninstallCommandLineParameters!, oldPackage.UninstallWorkingDirectory!)
            {
                RebootCode = oldPackage.UninstallRebootCode,
                SuccessExitCodes = oldPackage.UninstallSuccessExitCodes
            },
        };
        package.RunningApplicationDetections.AddRange(oldPackage.RunningApplicationDetections);
        // Prerequisites keep only the package ID and version.
        foreach (var prereq in oldPackage.Prerequisites)
        {
            package.Prerequisites.Add(new V2.PrerequisiteMetadata(prereq.PackageId, prereq.PackageVersion));
        }
        // And points become direct children of the package's root decision collection.
        foreach (var dpm in oldPackage.AndInstallationDecisionPoints)
        {
            var decisionPoint = ConvertDecisionPoint(dpm);
            package.InstallationDecisionPoint.Children.Add(decisionPoint);
        }
        // Or points are not added directly. AddOrNode puts them all under one Or collection inside
        // the root, so two Or points end up as siblings in that single child.
        foreach (var dpm in oldPackage.OrInstallationDecisionPoints)
        {
            var decisionPoint = ConvertDecisionPoint(dpm);
            package.InstallationDecisionPoint.AddOrNode(decisionPoint);
        }
        return package;
    }

    /// <summary>
    /// Starts from the V1 name, key, operation and criteria, then lets each key/value pair override
    /// them in list order, so a later pair wins. Example: the pairs RegistryKey=K then IsEqual=5
    /// first give Key K with Exists, then Operation Equal with Criteria 5. Keys not listed in the
    /// switch are ignored.
    /// </summary>
    private static V2.DecisionPointMetadataBase ConvertDecisionPoint(V1.DecisionPointMetadata oldDp)
    {
        var dp = new V2.DecisionPointMetadata(oldDp.Name, oldDp.Key, oldDp.Operation, oldDp.Criteria);

        if (oldDp.KeyValuePairs != null)
        {
            foreach (var keyValuePair in oldDp.KeyValuePairs)
            {
                switch (keyValuePair.Key)
                {
                    // Both keys set Key and turn the point into an existence test.
                    case "RegistryKey":
                    case "FilePath":
                        dp.Key = keyValuePair.Value;
                        dp.Operation = Enums.Operation.Exists;
                        break;
                    // UpgradeCode and RegistryKeyValue both set Key with an Equal test; Criteria
                    // stays as it was set earlier.
                    case "UpgradeCode":
                        dp.Operation = Enums.Operation.Equal;
                        dp.Key = keyValuePair.Value;
                        break;
                    case "RegistryKeyValue":
                        dp.Key = keyValuePair.Value;
                        dp.Operation = Enums.Operation.Equal;
                        break;
                    // Comparison keys set only Operation and Criteria, leaving Key as it came from
                    // the V1 fields or an earlier pair.
                    case "IsEqual":
                        dp.Operation = Enums.Operation.Equal;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "IsNotEqual":
                        dp.Operation = Enums.Operation.NotEqual;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "IsGreater":
                        dp.Operation = Enums.Operation.Greater;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "IsGreaterEqual":
                        dp.Operation = Enums.Operation.GreaterEqual;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "IsLower":
                        dp.Operation = Enums.Operation.Lower;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "IsLowerEqual":
                        dp.Operation = Enums.Operation.LowerEqual;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    // PropertyName is mapped to StartsWith.
                    case "StartsWith":
                        dp.Operation = Enums.Operation.StartsWith;
                        dp.Criteria = keyValuePair.Value;
                        break;
                    case "PropertyName":
                        dp.Operation = Enums.Operation.StartsWith;
                        dp.Criteria = keyValuePair.Value;
                        break;
                }
            }
        }

        return dp;
    }

    /// <summary>
    /// Creates one V2 resource for the locale and copies every string by its ID.
    /// </summary>
    private static V2.ResourceMetadata ConvertResource(V1.ResourceMetadata oldResource)
    {
        var resource = new V2.ResourceMetadata(oldResource.Locale);

        foreach (var stringRes in oldResource.Strings)
        {
            resource.AddString(stringRes.Id, stringRes.Value);
        }
        
        return resource;
    }
}
