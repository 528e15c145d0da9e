// Stand-in for Hasp of the Sentinel HASP API (Aladdin.HASP, not served here). The dongle is a
// device and is not rebuilt: no key is ever attached, so every login and query answers
// HaspNotFound and hands back no data.
namespace Aladdin.HASP;

public class Hasp
{
    public Hasp(HaspFeature feature)
    {
    }

    /// <summary>Queries the attached keys; none is attached, so info is left empty.</summary>
    public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
    {
        info = string.Empty;
        return HaspStatus.HaspNotFound;
    }

    /// <summary>Logs in to a key in the scope; none is attached.</summary>
    public HaspStatus Login(string vendorCode, string scope)
    {
        return HaspStatus.HaspNotFound;
    }

    public HaspStatus Logout()
    {
        return HaspStatus.HaspNotFound;
    }
}
