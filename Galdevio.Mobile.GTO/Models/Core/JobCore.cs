/*
 * Builds an in-memory aggregate of one refrigerant job from the local database: the job row, its
 * location, its equipment links, its vessel links, its newest payload and its job type. InitAsync
 * runs the queries and hands the pieces to the constructor. Later edits go through the properties
 * and are saved by SaveOrReturnErrorMessage. Saving a completed job also builds an outbound
 * payload through the external comms access and stores it as a new PayloadData row. The two static
 * query builders return flat rows for job lists and per-job equipment lists without loading the
 * full aggregate.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class JobCore : BaseModel
    {
        private IGTO GTO;
        private IExternalCommsAccess _externalCommsAccess;
        private IEquipmentCore _equipmentCore;

        private ClientRefrigerantJob job;
        private JobType jobtype;
        private LocationCore location;
        private List<JobEquipmentLinkCore> joblinks;
        private List<JobLinkVessel> jlvs;
        private PayloadData payload;

        /// <summary>
        /// True when the job, any equipment link, any vessel link or the current payload carries
        /// the ModifiedLocally flag; a missing payload counts as unmodified.
        /// </summary>
        public bool ModifiedLocally
        {
            get
            {
                return Job.ModifiedLocally ||
                        JobEquipmentLinks.Any(x => x.ModifiedLocally) ||
                        JobLinkVessels.Any(x => x.ModifiedLocally) ||
                        (Payload?.ModifiedLocally ?? false);
            }
        }

        /// <summary>
        /// Loads every part in sequence and initialises one equipment link core per stored link,
        /// passing includeDecommissionedEquipments down so deleted equipment can still be loaded
        /// for those links.
        /// </summary>
        public static async Task<JobCore> InitAsync(Guid job_Guid, Guid location_Guid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, bool includeDecommissionedEquipments = false)
        {
            var location = gTO.Database.Get<Location>($" SELECT * FROM Location WHERE LocalGuid = '{location_Guid}' ");
            var locationCore = await LocationCore.InitAsync(location_Guid, location.EndCustomer_Guid, gTO);
            // If no job row exists, a new unsaved job is created with the given guid and location,
            // so a job that has not been stored yet can still be edited.
            var job = gTO.Database.Get<ClientRefrigerantJob>($" SELECT * FROM ClientRefrigerantJob WHERE LocalGuid = '{job_Guid}' ") 
                ?? new ClientRefrigerantJob() { 
                    LocalGuid = job_Guid, 
                    Location_Guid = location_Guid 
                };
            var payloads = gTO.Database.GetList<PayloadData>($" SELECT * FROM PayloadData WHERE ClientRefrigerantJob_Guid = '{job_Guid}' AND Deleted = False ");
            // Rows with a nonzero LocalID sort first, then by LocalID descending, so for LocalIDs
            // 0, 3 and 7 the payload with 7 is chosen. A zero-ID row is picked only when no other
            // row exists, and no rows give null.
            var payload = payloads?.OrderBy(x => x.LocalID.Equals(0)).ThenByDescending(x => x.LocalID).FirstOrDefault();
            var jobEquipmentLinks = (await gTO.Database.GetList<JobEquipmentLink>(
                $" SELECT * FROM JobEquipmentLink WHERE ClientRefrigerantJob_Guid = '{job_Guid}' AND Deleted = False ")
                .SelectAsync(async x =>
                {
                    return await JobEquipmentLinkCore.InitAsync(x.LocalGuid, x.ClientRefrigerantJob_Guid, x.Equipment_Guid, gTO, equipmentCore, includeDecommissionedEquipments);
                }
                ));
            // Drops links whose equipment could not be loaded: an empty equipment guid, a missing
            // row, or a deleted row when decommissioned equipment is excluded.
            jobEquipmentLinks = jobEquipmentLinks.Where(x => x.Equipment != null);
            var jlvs = gTO.Database.GetList<JobLinkVessel>(string.Format(" SELECT * FROM JobLinkVessel WHERE ClientRefrigerantJob_Guid = '{0}' AND Deleted = False ", job_Guid));
            // Matched on ServerID against the job's JobTypeKey; SetJob repeats this lookup when
            // the job is replaced.
            var jobType = gTO.Database.Get<JobType>(string.Format(" SELECT * FROM JobType WHERE ServerID = {0} ", job.JobTypeKey));
            return new JobCore(job, locationCore, jobEquipmentLinks.ToList(), payload, jlvs, jobType, gTO, externalCommsAccess, equipmentCore);
        }

        /// <summary>
        /// Performs no database access, so any set of pre-loaded parts can be combined; InitAsync
        /// is the usual source of them.
        /// </summary>
        public JobCore(ClientRefrigerantJob job, LocationCore location, List<JobEquipmentLinkCore> jobEquipmentLinks, PayloadData payload, List<JobLinkVessel> joblinkVessels, JobType jobType, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            this.GTO = gTO;
            _externalCommsAccess = externalCommsAccess;

            this.Job = job;
            this.Location = location;
            this.JobEquipmentLinks = jobEquipmentLinks;
            this.Payload = payload;
            this.JobLinkVessels = joblinkVessels;
            this.JobType = jobType;
            _equipmentCore = equipmentCore;
        }

        /// <summary>
        /// Will try to save changes, else will return the is valid message
        /// </summary>
        /// <returns></returns>
        public async Task<string> SaveOrReturnErrorMessage()
        {
            // An empty or whitespace message from IsValid means the job passed validation; any
            // other text is returned unchanged and nothing is saved.
            string message = await this.Job.IsValid();

            if (string.IsNullOrWhiteSpace(message))
            {
                GTO.Database.Save(Job);

                //create payload data if saved is successful
                if (Job.Completed)
                {
                    var extComsAccess = await _externalCommsAccess.InitAsync(GTO);

                    // The payload is built only when the comms access has authentication data and
                    // reports enough data for the custom job-to-external action; otherwise the
                    // save still succeeds without a payload.
                    if (extComsAccess.Auth != null && extComsAccess.IsCommsDataSufficient(
                        ExternalCommsAccess.ModelTypeNames.Custom,
                        ExternalCommsAccess.CustomActionTypes.JobToExternal))
                    {
                        // Takes the first comms model matching these fixed key values; its
                        // ServerID is stored on the new payload record.
                        var model = extComsAccess.Models.Where(m => m.ModelTypeKey == 5 && m.ActionType == 2).FirstOrDefault();
                        var payload = await model.Payload.JobPayload(this, extComsAccess.Auth, _equipmentCore, GTO, extComsAccess);

                        // Each completed save adds a fresh PayloadData with a new guid instead of
                        // updating an earlier one; the Payload property keeps the row loaded by
                        // InitAsync.
                        PayloadData payloadData = new PayloadData
                        {
                            LocalGuid = Guid.NewGuid(),
                            ClientRefrigerantJob_Guid = Job.LocalGuid,
                            ExternalCommsModelKey = model.ServerID,
                            Payload = payload
                        };

                        GTO.Database.Save(payloadData);
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Replacing the job also reloads JobType, so JobTypeAndDescription follows the new job's
        /// JobTypeKey.
        /// </summary>
        public void SetJob(ClientRefrigerantJob job)
        {
            this.Job = job;

            this.JobType = GTO.Database.Get<JobType>(x => x.ServerID.Equals(job.JobTypeKey));
        }

        /// <summary>
        /// Joins the type name and description with " - ": type "Repair" with description
        /// "Compressor" gives "Repair - Compressor", and a blank description gives just "Repair".
        /// </summary>
        public string JobTypeAndDescription
        {
            get { return $"{JobType.JobTypeName}{(string.IsNullOrWhiteSpace(Job.JobDescription) ? string.Empty : " - " + Job.JobDescription)}"; }
        }

        public string ParentCustomerAndLocation
        {
            get { return $"{Location.Customer.Customer.CustomerName ?? string.Empty} - {Location.Location.LocationName ?? string.Empty}"; }
        }

        /// <summary>
        /// Each aggregate property is stored through SetProperty from BaseModel.
        /// </summary>
        public ClientRefrigerantJob Job
        {
            get
            {
                return job;
            }

            set
            {
                SetProperty(ref job, value);
            }
        }

        public JobType JobType
        {
            get
            {
                return jobtype;
            }

            set
            {
                SetProperty(ref jobtype, value);
            }
        }

        public LocationCore Location
        {
            get
            {
                return location;
            }

            set
            {
                SetProperty(ref location, value);
            }
        }

        public List<JobEquipmentLinkCore> JobEquipmentLinks
        {
            get
            {
                return joblinks;
            }

            set
            {
                SetProperty(ref joblinks, value);
            }
        }

        public List<JobLinkVessel> JobLinkVessels
        {
            get
            {
                return jlvs;
            }

            set
            {
                SetProperty(ref jlvs, value);
            }
        }

        public PayloadData Payload
        {
            get
            {
                return payload;
            }

            set
            {
                SetProperty(ref payload, value);
            }
        }

        /// <summary>
        /// Empty when there is no payload or the payload has no result message.
        /// </summary>
        public string PayloadErrorMessage
        {
            get { return Payload?.ResultMessage ?? string.Empty; }
        }

        /// <summary>
        /// Returns one row per non-deleted job whose location and end customer are not deleted and
        /// whose customer belongs to the given enterprise company; a null company key matches 0.
        /// The inner joins leave out jobs with no matching type, location or customer.
        /// ModifiedLocally is 1 if the job, its links, its vessel links or its latest payload is
        /// flagged. ModifiedAt uses SQLite's multi-argument MAX over the three timestamps, with
        /// missing ones counted as 0. SQLite takes Result from the payload row holding
        /// max(LocalID).
        /// </summary>
        public static string ListOfJobsQuery(int enterpriseCompanyKey)
        {
            return $@"
                SELECT 	CRJ.ClientWorkOrderNumber,
		                CRJ.JobDescription,
		                JT.JobTypeName,
		                L.LocationName,
		                L.StoreCode,
		                EC.CustomerName,
		                PLD.Result AS 'PayloadErrorMessage',
		                CRJ.DateCompletedUTC,
		                CRJ.Completed,
		                CRJ.LocalGuid AS Job_Guid,
		                L.LocalGuid AS Location_Guid,
		                CASE WHEN CRJ.ModifiedLocally = 1 OR ifnull(JEL.ModifiedLocally, 0) = 1 OR ifnull(PLD.ModifiedLocally, 0) = 1 OR ifnull(JLV.ModifiedLocally, 0) = 1 THEN 1 ELSE 0 END AS 'ModifiedLocally',
						MAX(coalesce(CRJ.ModifiedAt,0), coalesce(JEL.ModifiedAt,0), coalesce(JLV.ModifiedAt, 0)) AS ModifiedAt
                FROM [ClientRefrigerantJob] AS CRJ  
                INNER JOIN [JobType] AS JT ON JT.ServerID = CRJ.JobTypeKey  
                INNER JOIN [Location] AS L ON L.LocalGuid = CRJ.Location_Guid  
                INNER JOIN [EndCustomer] EC ON EC.LocalGuid = L.EndCustomer_Guid  
                LEFT JOIN (
					SELECT ClientRefrigerantJob_Guid, max(LocalID), Result, ModifiedLocally
					FROM PayloadData
					GROUP BY ClientRefrigerantJob_Guid
				) PLD ON PLD.ClientRefrigerantJob_Guid = CRJ.LocalGuid
                LEFT JOIN (
	                SELECT max(ModifiedLocally) AS 'ModifiedLocally', ClientRefrigerantJob_Guid, MAX(ModifiedAt) AS 'ModifiedAt'
	                FROM JobEquipmentLink
	                GROUP BY ClientRefrigerantJob_Guid
                ) JEL ON JEL.ClientRefrigerantJob_Guid = CRJ.LocalGuid
                LEFT JOIN (
	                SELECT max(ModifiedLocally) AS 'ModifiedLocally', ClientRefrigerantJob_Guid, MAX(ModifiedAt) AS 'ModifiedAt'
	                FROM JobLinkVessel
	                GROUP BY ClientRefrigerantJob_Guid
                ) JLV ON JLV.ClientRefrigerantJob_Guid = CRJ.LocalGuid
                WHERE CRJ.Deleted = False
	                   AND L.Deleted = False  
	                   AND EC.Deleted = False
                       AND ifnull(EC.EnterpriseCompanyKey, 0) = {enterpriseCompanyKey}
            ";
        }

        /// <summary>
        /// Returns one row per non-deleted equipment link of the job, with equipment details, type
        /// name and the first engineer's region key. SQLite takes the leak columns from the
        /// highest-LocalID leak row per equipment and job. LeakDetectedVisible is 1 only when that
        /// row exists and is not deleted. Vessel figures count and sum this equipment's non-deleted
        /// usages on the job and default to 0 when there are none.
        /// </summary>
        public static string ListOfJobEquipmentsQuery(Guid job_guid)
        {
            return $@"
                SELECT	E.EquipmentName, 
		                ET.EquipmentTypeName, 
		                E.Make, 
		                E.DecommissionId, 
		                E.SerialNumber, 
		                CASE WHEN ifnull(ELD.Deleted, 1) = 1 THEN 0 ELSE 1 END AS 'LeakDetectedVisible', 
		                JEL.Equipment_Guid, 
		                ifnull(VU.VesselUsageCount, 0) AS VesselUsageCount, 
		                ifnull(VU.UsageAmount, 0) AS UsageAmount, 
		                CASE WHEN JEL.ModifiedLocally = 1 OR E.ModifiedLocally = 1 OR ifnull(ELD.ModifiedLocally, 0) = 1 OR ifnull(VU.ModifiedLocally, 0) = 1 THEN 1 ELSE 0 END AS 'ModifiedLocally', 
		                (SELECT GaldevioRegionKey FROM EngineerData LIMIT 1) AS 'RegionKey', 
		                JEL.LocalGuid AS 'JobEquipmentLink_Guid' 
                FROM [JobEquipmentLink] JEL 
                INNER JOIN [Equipment] E ON E.LocalGuid = JEL.Equipment_Guid 
                INNER JOIN [ClientRefrigerantJob] CRJ ON CRJ.LocalGuid = JEL.ClientRefrigerantJob_Guid 
                LEFT JOIN [EquipmentType] ET ON ET.ServerID = E.EquipmentTypeKey 
                LEFT JOIN (
	                SELECT ModifiedLocally, max(LocalID), ClientRefrigerantJob_Guid, Deleted, Equipment_Guid
	                FROM EquipmentLeakDetected 
	                GROUP BY Equipment_Guid, ClientRefrigerantJob_Guid
                ) ELD ON ELD.ClientRefrigerantJob_Guid = JEL.ClientRefrigerantJob_Guid AND ELD.Equipment_Guid = JEL.Equipment_Guid
                LEFT JOIN ( 
                   SELECT count(*) AS VesselUsageCount, sum(Amount) AS UsageAmount, Equipment_Guid, max(ModifiedLocally) AS 'ModifiedLocally', ClientRefrigerantJob_Guid
                   FROM [VesselUsage] IVU 
                   WHERE IVU.Deleted = False 
                   GROUP BY Equipment_Guid, ClientRefrigerantJob_Guid 
                ) VU ON VU.Equipment_Guid = JEL.Equipment_Guid AND VU.ClientRefrigerantJob_Guid = JEL.ClientRefrigerantJob_Guid 
                WHERE	JEL.Deleted = False
		                AND JEL.ClientRefrigerantJob_Guid = '{job_guid}'
            ";
        }

    }
}
