using System.Collections.Generic;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;
using System;
using System.Runtime.InteropServices;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet
{
    /// <summary>
    /// Wraps a native client session list; the native memory is owned here and freed only by the
    /// finalizer.
    /// </summary>
    internal class ClientSessionList : Zenlelio.Licensing.EnforcementNet.ManagedContainer.NativeList<Session, LicenseEnforcementPINVOKE.LeClientSession, ISession>, ISessionList
    {
        private HandleRef _NativeHandleRef;

        internal ClientSessionList(IntPtr clientSessionHandle, int numberOfSessions)
            : base(numberOfSessions)
        {
            _NativeHandleRef = new HandleRef(null, clientSessionHandle);
        }

        /// <summary>
        /// Zeroing the handle after freeing keeps a second run from freeing the same native list
        /// twice.
        /// </summary>
        ~ClientSessionList()
        {
            if (_NativeHandleRef.Handle != IntPtr.Zero)
            {
                LicenseEnforcementPINVOKE.LeFreeClientSessionList_C(_NativeHandleRef.Handle);

                _NativeHandleRef = new HandleRef(null, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Closes the session at its index in the native list held by this wrapper.
        /// </summary>
        public void Close(Session session)
        {
            LicenseEnforcementLibrary.CloseClientSessionList(_NativeHandleRef.Handle, session.Index);
        }

        protected override void RequestElementData(Session session, IntPtr buffer)
        {
            LicenseEnforcementLibrary.GetClientSession(_NativeHandleRef.Handle, (uint) session.Index, buffer);
        }

        protected override Session CreateElementAt(int index)
        {
            return new Session(this, index);
        }
    }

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
}
