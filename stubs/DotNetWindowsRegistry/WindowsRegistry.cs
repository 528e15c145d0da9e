// Stand-in for WindowsRegistry of the DotNetWindowsRegistry package (not served here): hands on to
// Microsoft.Win32.RegistryKey, the real Windows registry (off Windows it throws
// PlatformNotSupportedException, as the framework does).
using Microsoft.Win32;

namespace DotNetWindowsRegistry;

public class WindowsRegistry : IRegistry
{
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        return new WindowsRegistryKey(RegistryKey.OpenBaseKey(hKey, view));
    }
}
