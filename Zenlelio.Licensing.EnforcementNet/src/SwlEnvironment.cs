namespace Zenlelio.Licensing.EnforcementNet
{
    /// <summary>
    /// The licence service environment a connector works with.
    /// </summary>
    public enum SwlEnvironment
    {
        Prod,
        Dev,
        HASP,
    }

    /// <summary>
    /// How an activation is locked to the machine: its fingerprint, or a value the caller gives.
    /// </summary>
    public enum LockingCriterion
    {
        MachineFingerprint,
        CustomValue,
    }
}
