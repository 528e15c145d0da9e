/*
 * Extension helpers: a recursive tree merge, and a download check delegated to a service that is
 * resolved once, when the class is first used.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public static class DataModelHelper
{
    static DataModelHelper()
    {
        packageDownloadService = ServiceLocator.GetInstance<IPackagePreparationService>();
    }

    /// <summary>
    /// Walks the incoming nodes. A node equal to an existing child is merged into that child
    /// recursively; any other node is attached whole, with its subtree. For example, merging
    /// product A holding version 2 into a tree where A holds version 1 adds version 2 under the
    /// existing A. A null sequence does nothing.
    /// </summary>
    public static void MergeTreeNodes(this ITreeNodeDataModel mergeTarget, IEnumerable<ITreeNodeDataModel> nodesToMerge)
    {
        if(nodesToMerge != null)
        {
            foreach(var installedNode in nodesToMerge)
            {
                var existingNode = mergeTarget.Children.FirstOrDefault(product => product.Equals(installedNode));

                if(existingNode != null)
                {
                    existingNode.MergeTreeNodes(installedNode.Children);
                }
                else
                {
                    mergeTarget.AddChild(installedNode);
                }
            }
        }
    }

    public static bool IsDownloaded(this PackageDataModel package, string downloadDirectory = null) => packageDownloadService.IsDownloaded(package, downloadDirectory);

    private static readonly IPackagePreparationService packageDownloadService;
}
