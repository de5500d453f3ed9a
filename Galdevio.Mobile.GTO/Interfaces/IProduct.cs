/*
 * Product entry from a static table, with name, description, category and integer GWP.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IProduct : IBaseStaticTable
    {
        string ProductName { get; set; }
        string ProductDescription { get; set; }
        int GWP { get; set; }
        string Category { get; set; }
    }
}
