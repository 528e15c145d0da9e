/*
 * Presents install parameter metadata with a localized caption, description and option labels.
 * Resource dictionaries from the metadata are loaded once in the constructor, while each lookup
 * uses the current thread culture at the moment of reading, so a culture change shows on the next
 * access.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class InstallParameterDataModel
{
    private readonly InstallParameterMetadata metadata;

    public ResourceDataModel Resources { get; } = new ResourceDataModel();

    public InstallParameterDataModel(InstallParameterMetadata metadata)
    {
        this.metadata = metadata;

        ReadResources();
    }


    public InstallParameterMetadata InstallParameterMetadata { get { return metadata; } }

    public string Id { get { return metadata.Id; } }

    public string Caption
    {
        get { return GetLocalizedResource(metadata.CaptionResourceId); }
    }

    public string Description
    {
        get { return GetLocalizedResource(metadata.DescriptionResourceId); }
    }

    public InstallParameterCategory Category { get { return metadata.Category; } }

    public bool IsHidden { get { return metadata.IsHidden; } }

    public object DefaultValue { get { return metadata.DefaultValue; } }

    public Dictionary<string, string> Values
    {
        get { return GetLocalizedResourcesForMultiOptionValues(metadata.Values); }
    }

    public string OpenFileDialogFilter { get { return metadata.OpenFileDialogFilter; } }

    public string StringValue { get { return metadata.StringValue; } }

    public InstallParameterType Type { get { return metadata.Type; } }

    /// <summary>
    /// For example, an Id of InstallDir gives $(InstallDir)$, the token that is searched for and
    /// replaced in command lines.
    /// </summary>
    public string IdAsVariable { get { return string.Format("$({0})$", Id); } }

    private void ReadResources()
    {
        foreach(var res in metadata.Resources)
        {
            Resources.AddResourceDictionary(res);
        }
    }

    /// <summary>
    /// Returns the raw id only when there is no resource model; what happens for an unknown id
    /// depends on ResourceDataModel.
    /// </summary>
    private string GetLocalizedResource(string stringId)
    {
        if(Resources == null)
        {
            return stringId;
        }

        return Resources.GetLocalizedString(Thread.CurrentThread.CurrentCulture, stringId);
    }

    /// <summary>
    /// Keys stay as stored; only the values are treated as resource ids and localized, and a new
    /// dictionary is built on every read.
    /// </summary>
    private Dictionary<string, string> GetLocalizedResourcesForMultiOptionValues(Dictionary<string, string> values)
    {
        return values.ToDictionary(kvp => kvp.Key, kvp => GetLocalizedResource(kvp.Value));
    }
}
