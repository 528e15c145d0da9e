/*
 * Builds a tree of view-model nodes over tree data models for the installer's product tree. A node
 * is created with Parent and DataModel set, and then Init runs: it stores the qualifier, builds
 * the children recursively through the generic subclass's InitChildren, lets the qualifier set
 * this node's properties, and finally checks asynchronously whether an info link is reachable.
 * Checkbox changes are published as events, and UpdateNodeProperties later reapplies the
 * qualifier's settings from the leaves upward. Nodes compare by their data model, and parent links
 * let any node find its root, its enclosing product version and that version's base package.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Base;
using Base.Utilities;
using Core.DataModels;
using Core.Gui;
using Core.Interface;
using Core.Resources;
using Core.Utilities;

public abstract class TreeNodeVm : PropertyChangedBase
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    /// <summary>
    /// Resolved once and shared by all nodes; Init reads its active provider to decide whether
    /// remote info can be offered.
    /// </summary>
    private static readonly IDataModelService dataModelService = ServiceLocator.GetInstance<IDataModelService>();
    private readonly ITreeNodeDataModel dataModel;

    /// <summary>
    /// Filled by InitChildren; AllPackages and UpdateNodeProperties recurse through this
    /// collection.
    /// </summary>
    protected ObservableCollection<TreeNodeVm> Children { get; } = new ObservableCollection<TreeNodeVm>();

    protected TreeNodeVm()
    {
        // The info and configuration commands can execute only while HasInfo or IsConfigurable is
        // true; CopyIdCommand has no guard and checks the Ctrl key itself.
        ShowInfoCommand = new RelayCommand(_ => ShowAdditionalInfo(), _ => HasInfo);
        OpenConfigurationCommand = new RelayCommand(_ => OpenConfiguration(), _ => IsConfigurable);
        CopyIdCommand = new RelayCommand(CopyId);
        // Goes through the setter, which publishes TreeNodeCheckedEvent whenever SetProperty
        // returns true.
        IsChecked = false;
    }

    public string Id { get; init; }

    public TreeNodeVm Parent { get; init; }

    public ITreeNodeQualifier ParentVm { get; private set; }

    public ITreeNodeDataModel DataModel
    {
        get => dataModel;

        // DataModel must be non-null here, because its Id overwrites any Id assigned earlier in
        // the same object initializer.
        init
        {
            dataModel = value;
            Id = dataModel.Id;
        }
    }

    public ICommand ShowInfoCommand { get; }

    public ICommand OpenConfigurationCommand { get; }

    public ICommand CopyIdCommand { get; }

    public string InfoButtonAutomationId => "AutomationId_" + Id;

    public bool IsEnabled
    {
        get => GetProperty(() => IsEnabled);
        set => SetProperty(() => IsEnabled, value);
    }

    /// <summary>
    /// Nullable, so a node can be checked, unchecked or indeterminate.
    /// </summary>
    public bool? IsChecked
    {
        get => GetProperty(() => IsChecked);
        set
        {
            if (SetProperty(() => IsChecked, value))
            {
                GetEvent<TreeNodeCheckedEvent>().Publish(this);
            }
        }
    }

    public bool IsVisible
    {
        get => GetProperty(() => IsVisible);
        set => SetProperty(() => IsVisible, value);
    }

    public bool IsSharedComponent
    {
        get => GetProperty(() => IsSharedComponent);
        set => SetProperty(() => IsSharedComponent, value);
    }

    public bool IsConfigurable
    {
        get => GetProperty(() => IsConfigurable);
        set => SetProperty(() => IsConfigurable, value);
    }

    public virtual string InfoUrl => DataModel?.InfoUrl;

    public bool HasInfo
    {
        get => GetProperty(() => HasInfo);

        set => SetProperty(() => HasInfo, value);
    }

    public bool IsInfoPopupOpen
    {
        get => GetProperty(() => IsInfoPopupOpen);
        set => SetProperty(() => IsInfoPopupOpen, value);
    }

    public AditionalProductInfoViewModel AditionalProductInfoViewModel
    {
        get => GetProperty(() => AditionalProductInfoViewModel);
        set => SetProperty(() => AditionalProductInfoViewModel, value);
    }

    public bool InstalledMarkVisible
    {
        get => GetProperty(() => InstalledMarkVisible);
        set => SetProperty(() => InstalledMarkVisible, value);
    }

    public bool RequiredMarkVisible
    {
        get => GetProperty(() => RequiredMarkVisible);
        set => SetProperty(() => RequiredMarkVisible, value);
    }

    public bool DownloadMarkVisible
    {
        get => GetProperty(() => DownloadMarkVisible);
        set => SetProperty(() => DownloadMarkVisible, value);
    }

    public bool DeleteMarkVisible
    {
        get => GetProperty(() => DeleteMarkVisible);
        set => SetProperty(() => DeleteMarkVisible, value);
    }

    public bool WarningMarkVisible
    {
        get => GetProperty(() => WarningMarkVisible);
        set => SetProperty(() => WarningMarkVisible, value);
    }

    public bool CheckBoxVisible
    {
        get => GetProperty(() => CheckBoxVisible);
        set => SetProperty(() => CheckBoxVisible, value);
    }

    /// <summary>
    /// Flattens the packages of all descendants; a node with no children yields an empty sequence.
    /// </summary>
    public virtual IEnumerable<PackageVm> AllPackages => Children.SelectMany(c => c.AllPackages);

    /// <summary>
    /// Both services are looked up again on every access rather than cached.
    /// </summary>
    private IConfigurationService ConfigurationService => ServiceLocator.GetInstance<IConfigurationService>();
    private IHttpClientFactory HttpClientFactory => ServiceLocator.GetInstance<IHttpClientFactory>();

    /// <summary>
    /// The order matters: ParentVm must be set before InitChildren, because the generic
    /// InitChildren asks it which child models get view models and passes it on. The qualifier then
    /// sets this node's properties after its subtree exists, with initNode true. HasInfo is set
    /// last, after the URL check is awaited, and only when an active provider exists and is not
    /// local; callers continue before that value arrives.
    /// </summary>
    public virtual async void Init(ITreeNodeQualifier treeNodeQualifier = null)
    {
        ParentVm = treeNodeQualifier;
        InitChildren();
        treeNodeQualifier?.SetNodeProperties(this, true);
        HasInfo = dataModelService?.ActiveProvider?.IsLocal == false && await WebUtils.UrlIsValid(HttpClientFactory, InfoUrl);
    }

    /// <summary>
    /// Children are processed first, so every descendant is updated before this node, and initNode
    /// is false here. A null qualifier still recurses but changes nothing.
    /// </summary>
    public void UpdateNodeProperties(ITreeNodeQualifier treeNodeQualifier)
    {
        foreach (TreeNodeVm childVm in Children)
        {
            childVm.UpdateNodeProperties(treeNodeQualifier);
        }

        treeNodeQualifier?.SetNodeProperties(this, false);
    }

    /// <summary>
    /// Equality and hashing use only the data model, so two view models over equal models compare
    /// equal; DataModel must be non-null.
    /// </summary>
    public bool Equals(ITreeNodeDataModel otherDataModel) => DataModel.Equals(otherDataModel);

    public override bool Equals(object obj) => obj is TreeNodeVm treeNodeVm && DataModel.Equals(treeNodeVm.DataModel);

    public override int GetHashCode() => HashCode.Combine(DataModel);

    /// <summary>
    /// Follows Parent links upward; a node with no parent is its own root.
    /// </summary>
    public TreeNodeVm GetRootNode() => Parent?.GetRootNode() ?? this;

    /// <summary>
    /// Returns the nearest ProductVersionVm among this node and its ancestors, or null if there is
    /// none.
    /// </summary>
    public ProductVersionVm GetProductVersion() => this as ProductVersionVm ?? Parent?.GetProductVersion();

    public PackageVm GetBasePackage()
    {
        ProductVersionVm productVersion = GetProductVersion();

        // Null when there is no enclosing version or when no package in it is flagged as the base
        // package.
        return productVersion?.AllPackages.FirstOrDefault(p => p.PackageDataModel.IsBasePackage);
    }

    protected virtual void InitChildren()
    {
    }

    private void ShowAdditionalInfo()
    {
        AditionalProductInfoViewModel = new AditionalProductInfoViewModel(GetInfoDocuments());

        // When both the release note and the installation guide are valid, the popup is toggled;
        // with one document or none, InfoUrl is opened directly in the browser.
        if (AditionalProductInfoViewModel.InfoDocuments?.Count() > 1)
        {
            IsInfoPopupOpen = !IsInfoPopupOpen;
        }
        else
        {
            WebUtils.OpenUrlInBrowser(InfoUrl);
        }
    }

    private IEnumerable<InfoDocumentModel> GetInfoDocuments()
    {
        string infoUrl = dataModel.InfoUrl;
        string installUrl = dataModel.InstallInfoUrl;

        // If this node has no installation guide of its own, a product node borrows both URLs from
        // the child whose version equals its DefaultVersion. For any other node type the lambda's
        // condition is false, so no child is found.
        if (string.IsNullOrEmpty(installUrl) && Children != null && Children.Any())
        {
            TreeNodeVm defaultVersionVm = Children
                                          .OfType<TreeNodeVm>()
                                          .FirstOrDefault(c => this is ProductVm productVm
                                                               && productVm.DefaultVersion.Equals(c.GetProductVersion().Version));

            // The child's URLs replace this node's URLs only when they are non-null.
            infoUrl = defaultVersionVm?.dataModel.InfoUrl ?? infoUrl;
            installUrl = defaultVersionVm?.dataModel.InstallInfoUrl ?? installUrl;
        }

        // Documents whose IsValid is false are dropped, so the result holds zero to two entries.
        return new List<InfoDocumentModel>
               {
                   new InfoDocumentModel(StringResources.ReleaseNote, infoUrl),
                   new InfoDocumentModel(StringResources.InstallationGuide, installUrl)
               }
        .Where(doc => doc.IsValid);
    }

    private void OpenConfiguration()
    {
        // Only package data models carry a post-installation configuration path, and other nodes
        // do nothing. Any exception is logged and shown in an error dialog instead of propagating.
        if (DataModel is PackageDataModel packageDataModel)
        {
            try
            {
                ConfigurationService.OpenConfiguration(packageDataModel.PostInstallationConfigurationPath);
            }
            catch (Exception ex)
            {
                logger.Error("Configuration path error", ex);
                MISADEXMessageBox.ShowDialog(StringResources.ConfigurationError, ex.Message, MessageBoxType.Error);
            }
        }
    }

    private void CopyId(object sender)
    {
        // Acts only when Ctrl is held. A package gets a colon and its version appended, so an id
        // Foo with version 2.1 copies Foo:2.1.
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            string id = DataModel.Id;

            if (DataModel is PackageDataModel package)
                id = $"{id}:{package.Version}";

            Clipboard.SetText(id);
            ToolTipHelper.ShowToolTip(sender, StringResources.IdCopiedToClipboard);
        }
    }
}

/// <summary>
/// Builds its children as TChild nodes; the new() constraint lets it construct them.
/// </summary>
public abstract class TreeNodeVm<TChild> : TreeNodeVm where TChild : TreeNodeVm, new()
{
    protected override void InitChildren()
    {
        // Cleared first, so calling Init again does not duplicate children.
        Children.Clear();

        if (DataModel.Children != null)
        {
            foreach (ITreeNodeDataModel childModel in DataModel.Children)
            {
                // Without a qualifier, or when the qualifier rejects a model, no child is created.
                if (ParentVm?.CreateVm(childModel) ?? false)
                {
                    TChild childVm = new TChild
                    {
                        Parent = this,
                        DataModel = childModel
                    };

                    // Init runs before Add, so the child's subtree is already built when it
                    // appears in Children; its asynchronous info check may still finish later.
                    childVm.Init(ParentVm);
                    Children.Add(childVm);
                }
            }
        }
    }
}
