/*
 * Holds one client refrigerant job record, fills it from a server XML element, validates it and
 * posts it back to the server as a save request. SetDataFromXml reads attributes and gives
 * defaults for missing ones. The property setters go through SetProperty so changes are reported,
 * and UpdateValue sets a property by name while flagging the record as changed locally.
 * SendToServer turns the fields into named string parameters, posts them with the user's
 * credentials and reads back the returned primary key. The signature field doubles as a sent
 * marker: a save sets it to "1", and "1" is then sent as empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class ClientRefrigerantJob : BaseTableModel, ISyncTable
    {
        public ClientRefrigerantJob()
        {
            // Registers Location_Guid as a reference to a Location record, pairing the property
            // name with the Location type's full name.
            Dependancies.Add(new DependancyClass(nameof(Location_Guid), typeof(Location).ToString()));
        }

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            // Missing string attributes become empty strings rather than null.
            ClientWorkOrderNumber = xml.Attribute("ClientWorkOrderNumber")?.Value ?? string.Empty;
            JobDescription = xml.Attribute("JobDescription")?.Value ?? string.Empty;
            Comments = xml.Attribute("Comments")?.Value ?? string.Empty;
            SignatureBase64 = xml.Attribute("Signature")?.Value ?? string.Empty;
            // A missing JobTypeKey gives 0, which IsValid rejects.
            JobTypeKey = Convert.ToInt32(xml.Attribute("JobTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // Completed arrives as a number: "1" gives true, while "0" or a missing attribute
            // gives false.
            Completed = Convert.ToBoolean(Convert.ToInt16(xml.Attribute("Completed")?.Value ?? "0",
                CultureInfo.InvariantCulture));
            // A missing date falls back to DateTime.MinValue, which SendToServer treats as unset.
            DateOnSiteUTC = Convert.ToDateTime(xml.Attribute("DateOnSite")?.Value ?? DateTime.MinValue.ToString("s"));
            DateCompletedUTC =
                Convert.ToDateTime(xml.Attribute("DateCompleted")?.Value ?? DateTime.MinValue.ToString("s"));
            // A missing Location_Guid becomes Guid.Empty, which IsValid rejects.
            Location_Guid = Guid.Parse(xml.Attribute("Location_Guid")?.Value ?? Guid.Empty.ToString());
        }

        private int jobTypeKey;
        public int JobTypeKey
        {
            get => jobTypeKey;
            set => SetProperty(ref jobTypeKey, value);
        }

        private bool completed;
        public bool Completed
        {
            get => completed;
            set => SetProperty(ref completed, value);
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            var parameters = new Dictionary<string, string>();

            parameters.Add("ClientWorkOrderNumber", this.ClientWorkOrderNumber);
            parameters.Add("JobDescription", this.JobDescription);
            parameters.Add("JobTypeKey", this.JobTypeKey.ToString());
            parameters.Add("Comments", this.Comments);
            parameters.Add("Completed", Completed ? "1" : "0");
            // A signature of "1" marks one already accepted by a save, so it is sent as empty
            // instead of the image data.
            parameters.Add("SignatureBase64", this.SignatureBase64 == "1" ? string.Empty : this.SignatureBase64);
            // An unset on-site date is sent as the current UTC time, so a job read without
            // DateOnSite is posted with the moment of sending.
            parameters.Add("DateOnSiteUTC",
                DateOnSiteUTC != DateTime.MinValue ? DateOnSiteUTC.ToString("s") : DateTime.UtcNow.ToString("s"));
            // An unset completion date is sent as the fixed value 1900-01-01T00:00:00.
            parameters.Add("DateCompletedUTC",
                DateCompletedUTC != DateTime.MinValue ? DateCompletedUTC.ToString("s") : "1900-01-01T00:00:00");
            parameters.Add("IsDeleted", Deleted ? "1" : "0");
            parameters.Add("ClientRefrigerantJob_Guid", LocalGuid.ToString());
            parameters.Add("Location_Guid", Location_Guid.ToString());

            VCSBaseUri baseUri = new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.Post,
                VCSBaseUri.VCSRequestType.GTO,
                "GTOJob_V2");

            var vcsClientParameters = new VCSClientParameters(baseUri, parameters,
                new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                GTO.GetDefaultSaveTimeout());

            var result = await VCSHttpClient.Instance.InvokeVCS(vcsClientParameters);

            // Takes the first child of the XmlData element whose ParameterName is SaveJobResponse;
            // when there is no such element, newData is null.
            var newData = result.Descendants("XmlData")
                .Where(p => p.Attribute("ParameterName").Value == "SaveJobResponse").FirstOrDefault()?.Elements()
                .FirstOrDefault();

            // The signature is replaced with the marker "1" only when the key is nonzero and a
            // signature is present.
            if ((newData?.Attribute("PrimaryKey")?.Value ?? "0") != "0" && !string.IsNullOrEmpty(SignatureBase64))
            {
                SignatureBase64 = "1";
            }

            // A missing key returns int.MinValue and a returned "0" returns 0, so callers can tell
            // a missing response from a zero key.
            var newId = Convert.ToInt32((newData?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString()),
                CultureInfo.InvariantCulture);
            return newId;
        }

        /// <summary>
        /// propertyName must match a public property of this type and value must fit that
        /// property's type; after the set, the record is flagged as locally modified with the
        /// current UTC time.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            GetType().GetProperty(propertyName).SetValue(this, value);
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
            return;
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Returns the localized message of the first failing check, in the order work order
        /// number, job type, site, or an empty string when all checks pass.
        /// </summary>
        public async Task<string> IsValid()
        {
            if (string.IsNullOrWhiteSpace(ClientWorkOrderNumber))
            {
                return AppResources.Models_FGas_JobClientWorkRefRequired;
            }

            if (JobTypeKey == 0)
            {
                return $"{AppResources.Pages_FGas_JobJobTypeText} {AppResources.Models_Customer_EquipmentReferenceRequired}";
            }

            if (Guid.Empty.Equals(Location_Guid))
            {
                return $"{AppResources.Pages_FGas_JobSiteText} {AppResources.Models_Customer_EquipmentReferenceRequired}";
            }

            return string.Empty;
        }

        private string clientWorkOrderNumber = string.Empty;
        public string ClientWorkOrderNumber
        {
            get => clientWorkOrderNumber;
            set => SetProperty(ref clientWorkOrderNumber, value);
        }

        private string jobDescription = string.Empty;
        public string JobDescription
        {
            get => jobDescription;
            set => SetProperty(ref jobDescription, value);
        }

        private string comments = string.Empty;
        public string Comments
        {
            get => comments;
            set => SetProperty(ref comments, value);
        }

        private string signatureBase64 = string.Empty;
        public string SignatureBase64
        {
            get => signatureBase64;
            set => SetProperty(ref signatureBase64, value);
        }

        /// <summary>
        /// A new job defaults its on-site time to the moment the object is created.
        /// </summary>
        private DateTime dateOnSiteUTC = DateTime.UtcNow;
        public DateTime DateOnSiteUTC
        {
            get => dateOnSiteUTC;
            set => SetProperty(ref dateOnSiteUTC, value);
        }

        /// <summary>
        /// Stays at DateTime.MinValue until set, which SendToServer treats as no completion date.
        /// </summary>
        private DateTime dateCompletedUTC;
        public DateTime DateCompletedUTC
        {
            get => dateCompletedUTC;
            set => SetProperty(ref dateCompletedUTC, value);
        }

        private Guid location_Guid = Guid.Empty;
        public Guid Location_Guid
        {
            get => location_Guid;
            set => SetProperty(ref location_Guid, value);
        }
    }
}
