/*
 * Groups parameter view models under one category with a localized caption. Parameters are kept in
 * a private list, and each append or clear rebuilds ParamCollection as a new ObservableCollection
 * copied from that list.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

/// <summary>
///     ViewModel to support Parameter Selection on GUI
/// </summary>
public class InstallParameterGroup
{
    private List<InstallParameterBase> paramCollection = new List<InstallParameterBase>();

    public InstallParameterGroup(InstallParameterCategory category)
    {
        Category = category;
        // Only InstallationTarget and Database get a caption; other categories leave Caption null.
        SetLocalizableStrings();
        ClearParameters();
    }

    public string Caption { get; private set; }

    public InstallParameterCategory Category { get; }

    public ObservableCollection<InstallParameterBase> ParamCollection { get; private set; }

    public void AppendParameter(InstallParameterBase p)
    {
        paramCollection.Add(p);
        // A new collection object is built on every call, and this class raises no change
        // notification, so a view sees added items only when it reads ParamCollection again.
        ParamCollection = new ObservableCollection<InstallParameterBase>(paramCollection);
    }

    public void ClearParameters()
    {
        // Replaces the list rather than clearing it; collections handed out earlier are copies and
        // keep their items.
        paramCollection = new List<InstallParameterBase>();
        ParamCollection = new ObservableCollection<InstallParameterBase>(paramCollection);
    }

    private void SetLocalizableStrings()
    {
        if (Category == InstallParameterCategory.InstallationTarget)
        {
            Caption = StringResources.InstallParamCategoryInstallationTarget;
        }
        else if (Category == InstallParameterCategory.Database)
        {
            Caption = StringResources.InstallParamCategoryDatabase;
        }
    }
}
