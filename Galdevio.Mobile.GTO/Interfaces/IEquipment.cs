/*
 * A customer's equipment row: identity, make and model, type and product keys, a charge amount and
 * its location GUID, plus an asynchronous IsValid that returns a message.
 */
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IEquipment : IBaseTableModel
    {
        string EquipmentName { get; set; }
        string SerialNumber { get; set; }
        string Make { get; set; }
        string Model { get; set; }
        string Area { get; set; }
        string DecommissionId { get; set; }
        int EquipmentTypeKey { get; set; }
        int ProductKey { get; set; }
        double Charge { get; set; }
        Guid Location_Guid { get; set; }
        Task<string> IsValid();
    }
}
