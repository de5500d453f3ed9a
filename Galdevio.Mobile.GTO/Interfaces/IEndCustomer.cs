/*
 * Customer row with a name and an account code; IsValid returns a validation message
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IEndCustomer : IBaseTableModel
    {
        string CustomerName { get; set; }
        string AccountCode { get; set; }
        Task<string> IsValid();
    }
}
