/*
 * Produces string payloads asynchronously: one from a JobCore with equipment data, one from a
 * VesselStockCore, each given auth and IGTO.
 */
using Galdevio.Mobile.GTO.Interfaces;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    public interface IExternalPayload
    {
        Task<string> JobPayload(Core.JobCore data, IExternalAuth auth, Interfaces.ICore.IEquipmentCore equipmentCore, IGTO gTO, IExternalCommsAccess externalCommsAccess);
        Task<string> CylinderPayload(Core.VesselStockCore data, IExternalAuth auth, IGTO gTO);
    }
}
