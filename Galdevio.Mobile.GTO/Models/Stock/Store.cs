/*
 * A bindable store entry holding a name and a number, with both setters going through SetProperty.
 */
using Galdevio.Mobile.GTO.Data.Models;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    public class Store : BaseModel
    {
        private string storeName;
        private int storeNumber;

        public string StoreName { get => storeName; set => SetProperty(ref storeName, value); }
        public int StoreNumber { get => storeNumber; set => SetProperty(ref storeNumber, value); }
    }
}
