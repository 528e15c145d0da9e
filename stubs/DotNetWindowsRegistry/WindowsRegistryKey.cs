// Stand-in for WindowsRegistryKey of the DotNetWindowsRegistry package (not served here): wraps one
// Microsoft.Win32.RegistryKey and hands every call on to it.
using Microsoft.Win32;

namespace DotNetWindowsRegistry;

public class WindowsRegistryKey : IRegistryKey
{
    private readonly RegistryKey key;

    public WindowsRegistryKey(RegistryKey key)
    {
        this.key = key;
    }

    public IRegistryKey? OpenSubKey(string name) => Wrap(key.OpenSubKey(name));

    public IRegistryKey? CreateSubKey(string subkey) => Wrap(key.CreateSubKey(subkey));

    public IRegistryKey? CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck) =>
        Wrap(key.CreateSubKey(subkey, permissionCheck));

    public object? GetValue(string? name) => key.GetValue(name);

    public string[] GetValueNames() => key.GetValueNames();

    public void SetValue(string? name, object value) => key.SetValue(name, value);

    public void SetValue(string? name, object value, RegistryValueKind valueKind) => key.SetValue(name, value, valueKind);

    public void Dispose() => key.Dispose();

    private static WindowsRegistryKey? Wrap(RegistryKey? subKey) => subKey == null ? null : new WindowsRegistryKey(subKey);
}
