/*
 * Loads an end-customer record from the local database, or creates one, and holds it as a bindable
 * property. InitAsync is the entry point. It looks the customer up by local GUID. When none is
 * found, it builds a new one with that GUID and the client customer key of the engineer row whose
 * Deleted flag is false. Saving goes through the customer's own validation.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class CustomerCore : BaseModel, ICustomerCore
    {
        private IGTO GTO;

        private IEndCustomer customer;

        public static async Task<CustomerCore> InitAsync(Guid endCustomer_Guid, IGTO gTO)
        {

            var en = gTO.Database.Get<EngineerData>(" SELECT * FROM EngineerData WHERE Deleted = False ");
            var endCustomer = gTO.Database.Get<EndCustomer>($" SELECT * FROM EndCustomer WHERE LocalGuid = '{endCustomer_Guid}' ");

            if (endCustomer == null)
            {
                endCustomer = new EndCustomer();
                endCustomer.LocalGuid = endCustomer_Guid;
                endCustomer.ClientCustomerKey = en.ClientCustomerKey;
            }

            return new CustomerCore(endCustomer, gTO);
        }

        public CustomerCore(IEndCustomer endcustomer, IGTO gTO)
        {
            GTO = gTO;
            Customer = endcustomer;
        }

        public IEndCustomer Customer { get => customer; set => SetProperty(ref customer, value); }

        public async Task<string> SaveOrReturnErrorMessage()
        {
            // An empty or whitespace message from IsValid counts as valid and triggers the save.
            // The same message is returned either way, so callers treat empty as success and show
            // anything else.
            string errorMessage = await Customer.IsValid();

            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                GTO.Database.Save(Customer);
            }

            return errorMessage;
        }
    }
}
