/*
 * Wraps one job-to-equipment link with its leak record, its equipment core and the vessel usages
 * of that equipment on the job, and derives display values from them. InitAsync loads the parts
 * from the local database and passes them to the constructor, and InitCopy builds one from parts
 * already in hand. The constructor sets the unit label from the engineer's region key. It also
 * computes the usage count, total, summary text and summary colour. SaveOrReturnErrorMessage
 * stores only the link row.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Helpers;
using System.Linq;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class JobEquipmentLinkCore : BaseModel
    {
        private Guid job_Guid;
        private IGTO GTO;
        private JobEquipmentLink joblink;
        private IEquipmentCore equipment;
        private EquipmentLeakDetected leak;
        private List<VesselUsage> vesselUsageList;
        public bool leakdetectedvisible;
        private int vesselUsageCount;
        private double usageamount;


        /// <summary>
        /// A missing link row yields a new unsaved link built from the given guids. Equipment is
        /// read only for a non-empty equipment guid, and deleted equipment is read only when
        /// includeDecommissionedEquipments is set. equipmentCoreObj initialises the equipment core,
        /// which stays null when no equipment row is found.
        /// </summary>
        public static async Task<JobEquipmentLinkCore> InitAsync(Guid jobEquipmentLink_Guid, Guid job_Guid, Guid equipment_Guid, IGTO gTO, IEquipmentCore equipmentCoreObj, bool includeDecommissionedEquipments = false)
        {
            var jobequipmentlink = gTO.Database.Get<JobEquipmentLink>($" SELECT * FROM JobEquipmentLink WHERE LocalGuid = '{jobEquipmentLink_Guid}' AND Deleted = False ") ?? new JobEquipmentLink() { LocalGuid = jobEquipmentLink_Guid, ClientRefrigerantJob_Guid = job_Guid, Equipment_Guid = equipment_Guid };
            // The leak record is matched on the equipment_Guid argument, while the vessel usages
            // below are matched on the loaded equipment's guid.
            var leakDetected = gTO.Database.Get<EquipmentLeakDetected>($" SELECT * FROM EquipmentLeakDetected WHERE ClientRefrigerantJob_Guid = '{job_Guid}' AND Equipment_Guid = '{equipment_Guid}' AND Deleted = False ");
            Equipment equipment = null;
            IEquipmentCore equipmentCore = null;
            if (!Guid.Empty.Equals(jobequipmentlink.Equipment_Guid))
            {
                var equipment_query = string.Empty;
                if (includeDecommissionedEquipments)
                {
                    equipment_query = $" SELECT * FROM Equipment WHERE LocalGuid = '{jobequipmentlink.Equipment_Guid}'";
                }
                else
                {
                    equipment_query = $" SELECT * FROM Equipment WHERE LocalGuid = '{jobequipmentlink.Equipment_Guid}' AND Deleted = False";
                }

                equipment = gTO.Database.Get<Equipment>(equipment_query);
                equipmentCore = equipment != null ? (await equipmentCoreObj.InitAsync(equipment.LocalGuid, equipment.Location_Guid, gTO)) : null;
            }    
            // When no equipment was loaded, Guid.Empty is used for the usage lookup.
            var equipment_Guids = equipment?.LocalGuid ?? Guid.Empty;
            var usagesList = gTO.Database.GetList<VesselUsage>(string.Format(" SELECT * FROM VesselUsage WHERE ClientRefrigerantJob_Guid = '{0}' AND Equipment_Guid = '{1}' AND Deleted = False ", job_Guid, equipment_Guids));
            // This row supplies the region key that selects the unit label in the constructor.
            var engineerData = gTO.Database.Get<EngineerData>(" SELECT * FROM EngineerData WHERE Deleted = False ");

            return new JobEquipmentLinkCore(job_Guid, jobequipmentlink, leakDetected, equipmentCore, usagesList, engineerData, gTO);
        }

        /// <summary>
        /// Builds a link core from parts already loaded, without any database reads.
        /// </summary>
        public static JobEquipmentLinkCore InitCopy(Guid job_Guid, JobEquipmentLink jobEquipmentLink, EquipmentLeakDetected leakDetected, IEquipmentCore equipmentCore, List<VesselUsage> usagesList, EngineerData engineerData, IGTO gTO)
        {
            return new JobEquipmentLinkCore(job_Guid, jobEquipmentLink, leakDetected, equipmentCore, usagesList, engineerData, gTO);
        }

        private string unit = string.Empty;

        /// <summary>
        /// engineerData and usages are dereferenced here, so both must be non-null; leakDetected
        /// and equipment may be null.
        /// </summary>
        public JobEquipmentLinkCore(Guid job_Guid, JobEquipmentLink jobEquipmentLink, EquipmentLeakDetected leakDetected, IEquipmentCore equipment, List<VesselUsage> usages, EngineerData engineerData, IGTO gTO)
        {
            this.GTO = gTO;
            this.job_Guid = job_Guid;
            // Region key 4 selects the pound unit label; any other value selects kilo.
            unit = engineerData.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo;

            this.JobEquipmentLink = jobEquipmentLink;
            this.LeakDetected = leakDetected;
            this.Equipment = equipment;
            this.VesselUsages = usages;
            // True only when a leak record exists and is not deleted; a null record gives false.
            this.LeakDetectedVisible = LeakDetected?.Deleted == false;
            this.VesselUsageCount = VesselUsages.Count;
            // Totals ActualAmount over all usages, so usages of 2.5 and -1 give 1.5.
            UsageAmount = VesselUsages.Sum(x => x.ActualAmount);
            // A colour is chosen only when the app has merged resource dictionaries, and the first
            // one must hold these keys as Color values. A positive total uses PrimaryColorLight, a
            // negative one TertiaryColor and zero SecondaryColor. Without dictionaries the grey
            // default stays.
            if(Xamarin.Forms.Application.Current.Resources.MergedDictionaries.Count > 0)
                UsageSummaryColor = UsageAmount > 0 ? ((Color)Application.Current.Resources.MergedDictionaries.First()["PrimaryColorLight"]).GetHexString() : UsageAmount < 0 ? ((Color)Application.Current.Resources.MergedDictionaries.First()["TertiaryColor"]).GetHexString() : ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"]).GetHexString();
            
            // A total of 1.5 gives "1.5, (" followed by the unit label and ")".
            UsageSummary = $"{UsageAmount}, ({unit})";

        }

        public JobEquipmentLink JobEquipmentLink
        {
            get
            {
                return joblink;
            }

            set
            {
                SetProperty(ref joblink, value);
            }
        }

        public IEquipmentCore Equipment
        {
            get
            {
                return equipment;
            }

            set
            {
                SetProperty(ref equipment, value);
            }
        }

        public EquipmentLeakDetected LeakDetected
        {
            get
            {
                return leak;
            }

            set
            {
                SetProperty(ref leak, value);
            }
        }

        public List<VesselUsage> VesselUsages
        {
            get
            {
                return vesselUsageList;
            }

            set
            {
                SetProperty(ref vesselUsageList, value);
            }
        }

        /// <summary>
        /// Will try to save changes, else will return the is valid message
        /// </summary>
        /// <returns></returns>
        public async Task<string> SaveOrReturnErrorMessage()
        {
            // Only the link row is validated and saved; the leak record and vessel usages are left
            // as they are. An empty message means the save happened.
            string message = await this.JobEquipmentLink.IsValid();

            if (string.IsNullOrWhiteSpace(message))
            {
                GTO.Database.Save(JobEquipmentLink);
            }

            return message;
        }

        public bool LeakDetectedVisible
        {
            get { 
                return leakdetectedvisible; 
            }
            set { 
                SetProperty(ref leakdetectedvisible, value); 
            }
        }

        public int VesselUsageCount
        {
            get { 
                return vesselUsageCount; 
            }
            set { 
                SetProperty(ref vesselUsageCount, value); 
            }
        }

        string _gasSummary = string.Empty;
        public string UsageSummary
        {
            get
            {
                return _gasSummary;
            }

            set
            {
                SetProperty(ref _gasSummary, value);
            }
        }

        /// <summary>
        /// Kept when no merged resource dictionary is available.
        /// </summary>
        string _gasSummaryColor = "#A8A8A8";
        public string UsageSummaryColor
        {
            get
            {
                return _gasSummaryColor;
            }

            set
            {
                SetProperty(ref _gasSummaryColor, value);
            }
        }

        public double UsageAmount
        {
            get
            { 
                return usageamount; 
            }
            set 
            { 
                SetProperty(ref usageamount, value); 
            }
        }

        /// <summary>
        /// True when the equipment record, the leak record or any vessel usage is flagged; the link
        /// row's own flag is not part of this check.
        /// </summary>
        public bool ModifiedLocally
        {
            get
            {
                return (Equipment?.Equipment?.ModifiedLocally ?? false) ||
                        (LeakDetected?.ModifiedLocally ?? false) ||
                        VesselUsages.Any(x => x.ModifiedLocally);
            }
        }
    }
}
