namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

/// <summary>
///     Hardware information.
/// </summary>
internal record HardwareInfo
{
    #region Private Consts

    #region Memory

    /// <summary>
    /// Unused by the shown members; only G feeds the GB conversions.
    /// </summary>
    private static readonly decimal K = 1024m;

    /// <summary>
    /// Binary gigabyte (1073741824 bytes), so 8589934592 bytes gives PhysicalMemoryInGb = 8.
    /// </summary>
    private static readonly decimal G = 1024m * 1024m * 1024m;

    #endregion Memory

    #endregion Private Consts

    #region Public Properties

    #region Common

    /// <summary>
    ///     Gets or sets the memory.
    /// </summary>
    /// <value>The memory in Byte.</value>
    public ulong PhysicalMemory { get; set; }

    /// <summary>
    ///     Gets the memory in GB.
    /// </summary>
    /// <value>The memory in GB.</value>
    public decimal PhysicalMemoryInGb => PhysicalMemory / G;

    /// <summary>
    ///     Gets or sets the CPU.
    /// </summary>
    public string Cpu { get; set; }

    /// <summary>
    ///     Gets or sets the CPU cores.
    /// </summary>
    /// <value>The CPU cores.</value>
    public uint CpuCores { get; set; }

    /// <summary>
    ///     Gets the disk models.
    /// </summary>
    /// <value>
    ///     The disk models.
    /// </value>
    public List<string> DiskModels { get; } = new();

    /// <summary>
    ///     Gets the display adapter names.
    /// </summary>
    public List<string> DisplayAdapterNames { get; } = new();

    /// <summary>
    ///     Gets the memory information of the installed memory modules.
    /// </summary>
    public List<MemoryInfo> MemoryInfos { get; } = new();

    /// <summary>
    ///     Memory Count
    /// </summary>
    public int MemoryCount => MemoryInfos.Count;

    /// <summary>
    ///     Memory Capacity Sum in Byte
    /// </summary>
    public ulong MemoryCapacitySum => MemoryInfos.Aggregate(0UL, (current, item) => current + item.Capacity);

    /// <summary>
    ///     Memory Capacity Sum in GB
    /// </summary>
    public decimal MemoryCapacitySumInGb => MemoryCapacitySum / G;

    /// <summary>
    ///     Model of the computer.
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    ///     The network adapter names.
    /// </summary>
    public List<string> NetworkAdapterNames { get; } = new();

    /// <summary>
    ///     Name of the computer.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     The computer serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    ///     Gets the USB controller names.
    /// </summary>
    public List<string> UsbControllerNames { get; } = new();

    /// <summary>
    ///     Gets or sets the vendor.
    /// </summary>
    /// <value>The vendor.</value>
    public string Vendor { get; set; }

    #endregion Common

    #endregion Public Properties
}
