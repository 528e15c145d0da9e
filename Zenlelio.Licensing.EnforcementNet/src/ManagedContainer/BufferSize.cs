namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    /// <summary>
    /// Sizes in bytes of the native string buffers, smallest first; Increase steps to the next.
    /// A StringBufferShort reports its size as ushort, so VeryLarge fits in one.
    /// </summary>
    internal enum BufferSize
    {
        Small = 64,
        Medium = 256,
        Large = 1024,
        VeryLarge = 16384,
        Huge = 131072,
        Extreme = 1048576,
    }
}
