/*
 * Plain data holder naming a company, a job and an asset along with job group keys, plus a flag
 * for attaching the asset to the job.
 */
namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    public class ExternalCommsEquipmentLinkToJob
    {
        public int CompanyID { get; set; }
        public int JobID { get; set; }
        public int AssetID { get; set; }
        public int JobGroupKey { get; set; }
        public int JobSubGroupKey { get; set; }
        public bool AttachToJob { get; set; }
    }
}
