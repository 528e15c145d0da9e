namespace Zenlelio.Licensing.Data.TransferObjects.V2
{
    /// <summary>
    /// Reply of the licence service listing the items that can be activated.
    /// </summary>
    public class GetActivatableItemsResponse
    {
    }
}
