/*
 * Serves as the abstract base for nodes in a package tree. Each node keeps an id, its parent and a
 * reference to the package database that it shares with its parent. Name and the URLs are stored
 * raw and localized on every read, using the database's resources and the current thread's
 * culture, so a culture change shows on the next get. Subclasses supply children, packages and
 * AddChild. The protected helpers build install parameters and resolve strings.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;


namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public abstract class TreeNodeDataModel : ITreeNodeDataModel
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly string name;
    private readonly string infoUrl;
    private readonly string installInfoUrl;

    // id of root node is an empty string.
    // Other internal node Ids are combined in their parent by token identifying the node type and the node's name to
    // identify them uniquely.
    // For package Ids see PackageDataModel
    public string Id { get; protected init; }
    /// <summary>
    /// A child copies this from its parent, so a whole tree shares one database and one set of
    /// resources.
    /// </summary>
    public PackageDbDataModel PackageDb { get; init; }
    public TreeNodeDataModel Parent { get; protected init; } // parent is null for the root node

    public abstract IEnumerable<ITreeNodeDataModel> Children { get; }
    public abstract IEnumerable<PackageDataModel> AllPackages { get; }
    public string Name
    {
        get => GetLocalizedString(name);
        protected init => name = value;
    }
    public string InfoUrl
    {
        get => GetLocalizedString(infoUrl);
        protected init => infoUrl = value;
    }
    public string InstallInfoUrl
    {
        get => GetLocalizedString(installInfoUrl);
        protected init => installInfoUrl = value;
    }

    /// <summary>
    /// This is set only by the provider-metadata constructor. The other two constructors leave it
    /// null.
    /// </summary>
    public DataProviderMetadata DataProvider { get; }

    protected TreeNodeDataModel(DataProviderMetadata providerMetadata = null)
    {
        DataProvider = providerMetadata;
    }

    /// <summary>
    /// The copy reads the source's properties, so it stores already-localized text rather than the
    /// raw resource ids. DataProvider is not copied.
    /// </summary>
    protected TreeNodeDataModel(TreeNodeDataModel src)
    {
        Id = src.Id;
        name = src.Name;
        infoUrl = src.InfoUrl;
        installInfoUrl = src.InstallInfoUrl;
        Parent = src.Parent;
        PackageDb = src.PackageDb;
    }

    /// <summary>
    /// A null parent throws here, because the parent's PackageDb is read to inherit it.
    /// </summary>
    protected TreeNodeDataModel(string id, string name, string infoUrl, string installInfoUrl, TreeNodeDataModel parent)
    {
        Id = id;
        this.name = name;
        this.infoUrl = infoUrl;
        this.installInfoUrl = installInfoUrl;
        Parent = parent;
        PackageDb = parent.PackageDb;
    }

    /// <summary>
    /// Adds a child item.
    /// </summary>
    /// <param name="child">The child.</param>
    public abstract void AddChild(ITreeNodeDataModel child);

    /// <summary>
    /// A parameter that fails to build is logged and skipped, so the result can be shorter than the
    /// input list.
    /// </summary>
    protected List<InstallParameterBase> GetInstallParameters(List<InstallParameterDataModel> installParameterDataModels)
    {
        var installParameters = new List<InstallParameterBase>();
        foreach (InstallParameterDataModel parameter in installParameterDataModels)
        {
            try
            {
                installParameters.Add(InstallParameterFactory.CreateInstallParameter(parameter));
            }
            catch (Exception ex)
            {
                logger.Error($"Error occurred when getting install parameter {parameter.Id}:'{ex.Message}'");
            }
        }
        return installParameters;
    }

    protected string GetLocalizedString(string stringId)
    {
        if (PackageDb == null)
        {
            return stringId;
        }

        return PackageDb.Resources.GetLocalizedString(Thread.CurrentThread.CurrentCulture, stringId);
    }
}
