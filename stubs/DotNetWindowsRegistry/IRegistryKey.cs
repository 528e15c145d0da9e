// Stand-in for IRegistryKey of the DotNetWindowsRegistry package (not served here): the members
// of Microsoft.Win32.RegistryKey that Core calls.
using Microsoft.Win32;

namespace DotNetWindowsRegistry;

public interface IRegistryKey : IDisposable
{
    IRegistryKey? OpenSubKey(string name);

    IRegistryKey? CreateSubKey(string subkey);

    IRegistryKey? CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck);

    object? GetValue(string? name);

    string[] GetValueNames();

    void SetValue(string? name, object value);

    void SetValue(string? name, object value, RegistryValueKind valueKind);
}
