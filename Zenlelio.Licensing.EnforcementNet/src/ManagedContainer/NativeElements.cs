using System.Collections.Generic;

namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    /// <summary>
    /// An element of a NativeList, filled from its native struct.
    /// </summary>
    internal interface IUpdateableNativeElement<TNative>
    {
        void Update(TNative data);
    }

    /// <summary>
    /// A read-only list over native elements (features, sessions).
    /// </summary>
    public interface INativeBaseList<T> : IReadOnlyList<T>
    {
    }
}
