/*
 * Static reference row that names a kind of equipment.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface IEquipmentType : IBaseStaticTable
    {
        string EquipmentTypeName { get; set; }
    }
}
