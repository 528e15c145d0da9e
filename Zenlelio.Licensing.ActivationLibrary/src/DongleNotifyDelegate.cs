namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Callback to be notified about attached dongles
    /// </summary>
    /// <param name="csvlist">Comma separated list of attached dongles</param>
    /// <param name="count">Number of attached dongles</param>
    public delegate void DongleNotifyDelegate(string csvlist, int count);
}
