namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

/// <summary>
///     Memory information.
/// </summary>
internal record MemoryInfo
{
    /// <summary>
    /// Not used by the shown members.
    /// </summary>
    private static readonly decimal K = 1024m;

    /// <summary>
    /// 1024^3 bytes; a 17179869184-byte module gives CapacityInGb = 16.
    /// </summary>
    private static readonly decimal G = 1024m * 1024m * 1024m;

    #region Public Properties

    /// <summary>
    ///     Memory capacity in Byte.
    /// </summary>
    public ulong Capacity { get; set; }

    /// <summary>
    ///     Full Memory capacity in GB.
    /// </summary>
    public decimal CapacityInGb => Capacity / G;

    /// <summary>
    ///     Device Locator.
    /// </summary>
    public string DeviceLocator { get; set; }

    /// <summary>
    ///     Speed in MHz.
    /// </summary>
    public uint Speed { get; set; }

    /// <summary>
    ///     Manufacturer.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    ///     Part number.
    /// </summary>
    public string PartNumber { get; set; }

    /// <summary>
    ///     Serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    #endregion Public Properties
}
