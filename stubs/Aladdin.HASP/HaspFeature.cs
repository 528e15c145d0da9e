// Stand-in for HaspFeature of the Sentinel HASP API (Aladdin.HASP, not served here): the feature
// id a login asks for.
namespace Aladdin.HASP;

public readonly struct HaspFeature
{
    public HaspFeature(int feature)
    {
    }
}
