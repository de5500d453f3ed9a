/*
 * Location record extending IBaseTableModel with contact and address fields. It also has a GUID
 * link to its end customer, a map address getter and an asynchronous validity check.
 */
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ILocation : IBaseTableModel
    {
        string LocationName { get; set; }
        string StoreCode { get; set; }
        string ContactName { get; set; }
        string Telephone { get; set; }
        string Street1 { get; set; }
        string Street2 { get; set; }
        string Town { get; set; }
        string County { get; set; }
        string Country { get; set; }
        string PostCode { get; set; }
        /// <summary>
        /// Links the location to its end customer by GUID rather than by integer key.
        /// </summary>
        Guid EndCustomer_Guid { get; set; }
        /// <summary>
        /// Has no setter, so callers cannot assign it directly.
        /// </summary>
        string LocationNamePlusStoreCode { get; }
        string GetMapAddress();
        /// <summary>
        /// Returns a string rather than a bool, so the result can carry text.
        /// </summary>
        Task<string> IsValid();
    }
}
