using System.Collections.Generic;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>
/// List of acquired Sessions on the local machine
/// </summary>
public interface ISession
{
    /// <summary>The index of this session in the session list.</summary>
    /// <returns>The index of the entry. This index / sequence may change between list updates!</returns>
    public int Index { get; }

    /// <summary>User that acquired the feature.</summary>
    /// <returns>The user.</returns>
    public string User { get; }

    /// <summary>Host that acquired the feature.</summary>
    /// <remarks>1.8.0</remarks>
    /// <returns>The host.</returns>
    public string Host { get; }

    /// <summary>Display ID of the host that acquired the feature.</summary>
    /// <remarks>1.8.0</remarks>
    /// <returns>The display id.</returns>
    public string XDisp { get; }

    /// <summary>Get the Product.</summary>
    /// <remarks>4.0.0</remarks>
    /// <returns>The Product.</returns>
    public string Product { get; }

    /// <summary>Get the Product version.</summary>
    /// <remarks>4.0.0</remarks>
    /// <returns>The Product version.</returns>
    public string ProductVersion { get; }

    /// <summary>The feature name.</summary>
    /// <returns>The feature.</returns>
    public string Feature { get; }

    /// <summary>The feature version.</summary>
    /// <returns>The feature version.</returns>
    public string FeatureVersion { get; }

    /// <summary>Terminate the session. This will make a session disappear from the statistics (LEMA / LUMS).</summary>
    public void Close();
}

/// <summary>
/// A managed view of one native session; its fields are refreshed by Update while Index stays
/// fixed.
/// </summary>
internal class Session : ISession, IUpdateableNativeElement<LicenseEnforcementPINVOKE.LeClientSession>
{
    private readonly ClientSessionList _SessionList;

    /// <summary>
    /// The list reference is kept so Close can ask the owning list to end this session.
    /// </summary>
    internal Session(ClientSessionList clientSessionList, int index)
    {
        _SessionList = clientSessionList;
        Index = index;
    }

    /// <summary>The index of this session in the session list.</summary>
    /// <returns>The index of the entry. This index / sequence may change between list updates!</returns>
    public int Index { get; }

    /// <summary>User that acquired the feature.</summary>
    /// <returns>The user.</returns>
    public string User { get; private set; }

    /// <summary>Host that acquired the feature.</summary>
    /// <remarks>1.8.0</remarks>
    /// <returns>The host.</returns>
    public string Host { get; private set; }

    /// <summary>Display ID of the host that acquired the feature.</summary>
    /// <remarks>1.8.0</remarks>
    /// <returns>The display id.</returns>
    public string XDisp { get; private set; }

    /// <summary>Get the Product.</summary>
    /// <remarks>4.0.0</remarks>
    /// <returns>The Product.</returns>
    public string Product { get; private set; }

    /// <summary>Get the Product version.</summary>
    /// <remarks>4.0.0</remarks>
    /// <returns>The Product version.</returns>
    public string ProductVersion { get; private set; }

    /// <summary>The feature name.</summary>
    /// <returns>The feature.</returns>
    public string Feature { get; private set; }

    /// <summary>The feature version.</summary>
    /// <returns>The feature version.</returns>
    public string FeatureVersion { get; private set; }

    /// <summary>Terminate the session. This will make a session disappear from the statistics (LEMA / LUMS).</summary>
    public void Close() => _SessionList.Close(this);

    /// <summary>
    /// Every field is overwritten from the native record, so a value read before an update may
    /// belong to another session afterwards.
    /// </summary>
    public void Update(LicenseEnforcementPINVOKE.LeClientSession session)
    {
        Host = session.host;
        User = session.user;
        XDisp = session.xDisplay;
        Product = session.product;
        ProductVersion = session.productVersion;
        Feature = session.feature;
        FeatureVersion = session.featureVersion;
    }
}

/// <summary>
/// Sessions are exposed through the common native list contract, which supplies enumeration and
/// updating.
/// </summary>
public interface ISessionList : INativeBaseList<ISession>;
