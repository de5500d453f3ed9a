/*
 * Exposes an end customer that can be read or replaced, plus an asynchronous save that yields a
 * string.
 */
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces.ICore
{
    public interface ICustomerCore
    {
        IEndCustomer Customer { get; set; }
        Task<string> SaveOrReturnErrorMessage();
    }
}
