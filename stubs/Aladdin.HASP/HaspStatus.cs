// Stand-in for HaspStatus of the Sentinel HASP API (Aladdin.HASP, not served here): the statuses
// Core reads. This stand-in only ever answers HaspNotFound.
namespace Aladdin.HASP;

public enum HaspStatus
{
    StatusOk,
    HaspNotFound
}
