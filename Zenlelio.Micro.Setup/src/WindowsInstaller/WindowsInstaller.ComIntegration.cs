/*
 * Declares COM interop interfaces for the Windows Installer automation object: Installer opens a
 * package as a Database, Database opens a SQL View, and View executes and fetches Records, whose
 * fields are read through a 1-based string indexer. The DispId values bind each member to its
 * automation dispatch id, and TypeIdentifier lets these local declarations stand in for the
 * matching COM types by GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace WindowsInstaller
{
    /// <summary>
    /// Windows Installer 4.5
    /// https://learn.microsoft.com/de-de/windows/win32/msi/windows-installer-reference
    /// </summary>
    [ComImport]
    [Guid("000C1090-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface Installer
    {
        /// <summary>
        /// OpenMode is marshalled as a VARIANT, so callers can pass an MsiOpenDatabaseMode value,
        /// which arrives as its integer.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Database OpenDatabase([In, MarshalAs(UnmanagedType.BStr)] string DatabasePath, [In, MarshalAs(UnmanagedType.Struct)] object OpenMode);
    }

    [ComImport]
    [Guid("000C109D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface Database
    {
        /// <summary>
        /// Takes the query as SQL text against the package tables, e.g. "SELECT Value FROM Property
        /// WHERE Property='ProductVersion'".
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        View OpenView([In, MarshalAs(UnmanagedType.BStr)] string Sql);

    }

    [ComImport]
    [Guid("000C1093-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface Record
    {
        /// <summary>
        /// Callers read column 1 as the first selected column and column 2 as the second.
        /// </summary>
        [DispId(1)]
        [IndexerName("StringData")]
        string this[[In] int Field]
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0)]
        int FieldCount
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0)]
            get;
        }
    }

    /// <summary>
    /// The unnumbered members take 0 to 4 in declaration order, so ReadOnly is 0 and CreateDirect
    /// is 4.
    /// </summary>
    public enum MsiOpenDatabaseMode
    {
        msiOpenDatabaseModeReadOnly,
        msiOpenDatabaseModeTransact,
        msiOpenDatabaseModeDirect,
        msiOpenDatabaseModeCreate,
        msiOpenDatabaseModeCreateDirect,
        /// <summary>
        /// Set explicitly to 32, so it does not continue the 0 to 4 sequence.
        /// </summary>
        msiOpenDatabaseModePatchFile = 32
    }


    [ComImport]
    [Guid("000C109C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface View
    {
        /// <summary>
        /// Params defaults to null, so a query without parameter markers can be executed with no
        /// argument.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Execute([In, MarshalAs(UnmanagedType.Interface)] Record Params = null);

        /// <summary>
        /// Fetch returning null marks the end of the result rows, which is what the helper loops in
        /// MsiPackageHelper test for.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Record Fetch();
    }
}
