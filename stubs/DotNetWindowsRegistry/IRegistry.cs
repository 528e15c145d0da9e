// Stand-in for IRegistry of the DotNetWindowsRegistry package (not served here): the registry as
// an interface, so callers can be given another registry than the machine's.
using Microsoft.Win32;

namespace DotNetWindowsRegistry;

public interface IRegistry
{
    IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);
}
