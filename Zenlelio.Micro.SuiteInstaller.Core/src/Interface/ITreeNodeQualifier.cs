/*
 * Sets properties on a TreeNodeVm, using an initNode flag, and decides for each data model whether
 * a view model is created.
 */
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ITreeNodeQualifier
    {
        void SetNodeProperties(TreeNodeVm treeNode, bool initNode);

        bool CreateVm(ITreeNodeDataModel dataModel);
    }
}
