/*
 * Holds an equipment item together with its equipment type and product. It is initialised
 * asynchronously from an equipment GUID, a location GUID and an IGTO. It then takes values for
 * charge, product key and type key from the UI.
 */
using System;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces.ICore
{
    public interface IEquipmentCore
    {
        IEquipment Equipment { get; set; }
        IEquipmentType EquipmentType { get; set; }
        IProduct Product { get; set; }
        /// <summary>
        /// Returns the interface itself, so construction and initialisation can be chained in one
        /// awaited expression.
        /// </summary>
        Task<IEquipmentCore> InitAsync(Guid equipment_Guid, Guid location_Guid, IGTO gTO);
        void SetUiValues(double charge, int productKey, int equipmentTypeKey);
        /// <summary>
        /// Charge arrives here as a string, while SetUiValues takes it as a double.
        /// </summary>
        Task<string> SaveOrReturnErrorMessage(string charge, int productKey, int equipmentTypeKey);
        void CleanEquipment();
        bool IsNewItem();
        Task GiveSequentialName(IEquipmentType item);
        Task CreateSequentialEquipmentItem();
    }
}
