/*
 * Describes a tree node with an id and two info URLs, child nodes of the same interface added
 * through AddChild, and an AllPackages sequence.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ITreeNodeDataModel
    {
        string Id { get; }
        string InfoUrl { get; }
        string InstallInfoUrl { get; }

        IEnumerable<ITreeNodeDataModel> Children { get; }
        IEnumerable<PackageDataModel> AllPackages { get; }

        void AddChild(ITreeNodeDataModel child);
    }
}
