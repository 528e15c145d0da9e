// Stand-in for HaspFile and HaspFileId of the Sentinel HASP API (Aladdin.HASP, not served here):
// a memory file on the key. With no key attached, a read answers HaspNotFound and leaves the
// buffer as it was.
namespace Aladdin.HASP;

public enum HaspFileId
{
    ReadOnly
}

public class HaspFile
{
    public HaspFile(HaspFileId fileId, Hasp hasp)
    {
    }

    public HaspStatus Read(byte[] buffer, int offset, int length)
    {
        return HaspStatus.HaspNotFound;
    }
}
