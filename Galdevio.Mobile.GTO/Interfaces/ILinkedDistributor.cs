/*
 * Pairs a distributor display name with an integer wholesaler key.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILinkedDistributor
    {
        string LinkedDistributorName { get; set; }
        int LinkedWholesalerKey { get; set; }
    }
}
