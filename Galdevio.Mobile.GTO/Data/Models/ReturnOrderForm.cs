/*
 * Holds a return pickup request (date, address, tailgate flag, site contact, cage count, comments)
 * as a bindable model whose stored properties set their values through SetProperty, and submits it
 * to a server endpoint. SendToServer flattens the fields into a string dictionary, sends a GET
 * request through the shared VCSHttpClient with the user's credentials, and reads back the key of
 * the created record. UpdateValue lets callers set any public property by name and then stamps the
 * record as locally modified.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class ReturnOrderForm : BaseTableModel, ISyncTable
    {
        #region Properties
        public DateTime PickupDate
        {
            get { return this.pickupDate; }
            set { SetProperty(ref this.pickupDate, value); }
        }

        public string PickupAddress
        {
            get { return this.pickupAddress; }
            set { SetProperty(ref this.pickupAddress, value); }
        }

        public int TailgateRequired
        {
            get { return this.tailgateRequired; }
            set { SetProperty(ref this.tailgateRequired, value); }
        }

        public string SiteContactName
        {
            get { return this.siteContactName; }
            set { SetProperty(ref this.siteContactName, value); }
        }

        public string ContactNumber
        {
            get { return this.contactNumber; }
            set { SetProperty(ref this.contactNumber, value); }
        }

        public string ContactEmailAddress
        {
            get { return this.contactEmailAddress; }
            set { SetProperty(ref this.contactEmailAddress, value); }
        }

        public int NoOfCages
        {
            get { return this.noOfCages; }
            set { SetProperty(ref this.noOfCages, value); }
        }

        public string Comments
        {
            get { return this.comments; }
            set { SetProperty(ref this.comments, value); }
        }
        #endregion

        #region Useful Lists
        /// <summary>
        /// A new list is built on every get; position 0 is "No" and position 1 is "Yes", matching
        /// the 0/1 values of the int TailgateRequired.
        /// </summary>
        public List<string> TailGateRequiredOptions
        {
            get { return new List<string> { "No", "Yes" }; }
        }
        #endregion

        #region Unstored Properties
        /// <summary>
        /// A plain auto-property that does not go through SetProperty like the stored properties
        /// above; SendToServer sends an empty string when it is null.
        /// </summary>
        public string CustomerOrder { get; set; }
        #endregion

        #region Constructors
        public ReturnOrderForm() : base() { }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the PrimaryKey of the first child of the XmlData element whose ParameterName is
        /// SaveProjectReturnFormResponse. If that element, child or attribute is absent, the result
        /// is int.MinValue, and a non-numeric key throws FormatException. Network and parsing
        /// exceptions reach the caller.
        /// </summary>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            int ReturnKey = 0;
            try
            {
                //optional values
                Dictionary<string, string> Parameters = new Dictionary<string, string>();
                Parameters.Add("CustomerOrder", this.CustomerOrder ?? string.Empty);
                // A PickupDate left at DateTime.MinValue is replaced by the current UTC time; the
                // "s" format gives a culture-independent yyyy-MM-ddTHH:mm:ss string with no
                // offset.
                Parameters.Add("ReturnDate", this.PickupDate == DateTime.MinValue ? DateTime.UtcNow.ToString("s") : this.PickupDate.ToString("s"));
                Parameters.Add("ReturnAddress", this.PickupAddress ?? string.Empty);
                // TailgateRequired and NoOfCages are sent as plain integer text, such as 1 and 3;
                // null strings become empty, so every key is always present.
                Parameters.Add("ReturnTailgateRequired", this.TailgateRequired.ToString());
                Parameters.Add("ReturnSiteContactName", this.SiteContactName ?? string.Empty);
                Parameters.Add("ReturnSiteContactNumber", this.ContactNumber ?? string.Empty);
                Parameters.Add("ReturnSiteContactEmail", this.ContactEmailAddress ?? string.Empty);
                Parameters.Add("ReturnNoOfCages", this.NoOfCages.ToString());
                Parameters.Add("ReturnComments", this.Comments ?? string.Empty);

                VCSClientParameters TestWS = new VCSClientParameters(
                    new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.ApiRequest, "SaveProjectReturnForm"),
                    Parameters,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    GTO.GetDefaultSaveTimeout());

                XDocument saveReturnFormResponse = await VCSHttpClient.Instance.InvokeVCS(TestWS);

                XElement xmlData = (from p in saveReturnFormResponse.Descendants("XmlData")
                                    where p.Attribute("ParameterName").Value == "SaveProjectReturnFormResponse"
                                    select p).FirstOrDefault();

                ReturnKey = Convert.ToInt32(xmlData?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), CultureInfo.InvariantCulture);

            }
            catch (Exception saveReturnFormException)
            {

                throw saveReturnFormException;
            }

            return ReturnKey;
        }

        /// <summary>
        /// Sets a public property by reflection, so the value still passes through that property's
        /// setter. An unknown name makes GetProperty return null and throws NullReferenceException,
        /// and a value of the wrong type makes SetValue throw; either way the modification stamp is
        /// not written.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            this.GetType()
                .GetProperty(propertyName)
                .SetValue(this, value);

            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// The cast is to the object's own type, so the instance itself is returned.
        /// </summary>
        public object ReturnInstanceData()
        {
            return this as ReturnOrderForm;
        }

        /// <summary>
        /// Performs no checks and always returns an empty string, which is also what
        /// VesselStock.IsValid returns when nothing fails.
        /// </summary>
        public async Task<string> IsValid()
        {
            return string.Empty;
        }
        #endregion

        #region private variables
        /// <summary>
        /// Starts at the construction time in UTC, so SendToServer's MinValue substitution applies
        /// only when a caller sets MinValue explicitly.
        /// </summary>
        DateTime pickupDate = DateTime.UtcNow;
        string pickupAddress;
        int tailgateRequired;
        string siteContactName;
        string contactNumber;
        string contactEmailAddress;
        int noOfCages;
        string comments;
        #endregion
    }
}
