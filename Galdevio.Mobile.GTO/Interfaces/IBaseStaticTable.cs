/*
 * Server-keyed reference-table row that the user can mark as a favourite.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IBaseStaticTable
    {
        int ServerID { get; set; }
        bool IsFavourite { get; set; }
    }
}
