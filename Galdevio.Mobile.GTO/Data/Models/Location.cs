/*
 * Models a customer site address stored locally and synchronised with the server, tied to one end
 * customer by EndCustomer_Guid. Server rows are applied through SetDataFromXml, and local edits go
 * through UpdateValue, which flags the row as modified. SendToServer posts the current values and
 * returns the primary key the server assigns. IsValid checks the site name against the end
 * customer's other live locations, and two read-only helpers build a display name and a one-line
 * address for maps.
 */
using System;
using System.Data;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;
using SQLite;
using static Galdevio.Mobile.DataAccess.VCS.VCSBaseUri;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Globalization;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class Location : BaseTableModel, ILocation, ISyncTable
    {

        #region Default Model Properties

        /// <summary>
        /// Every text field starts as an empty string, and SetDataFromXml maps missing attributes
        /// to empty strings, so loading from XML never passes null to these setters.
        /// </summary>
        private string locationName = string.Empty;
        public string LocationName
        {
            get
            {
                return this.locationName;
            }
            set
            {
                this.SetProperty<string>(ref locationName, value, "LocationName");
            }
        }

        private string storeCode = string.Empty;
        public string StoreCode
        {
            get
            {
                return this.storeCode;
            }
            set
            {
                this.SetProperty<string>(ref storeCode, value, "StoreCode");
            }
        }

        private string contactName = string.Empty;
        public string ContactName
        {
            get
            {
                return this.contactName;
            }
            set
            {
                this.SetProperty<string>(ref contactName, value, "ContactName");
            }
        }

        private string telephone = string.Empty;
        public string Telephone
        {
            get
            {
                return this.telephone;
            }
            set
            {
                this.SetProperty<string>(ref telephone, value, "Telephone");
            }
        }

        private string street1 = string.Empty;
        public string Street1
        {
            get
            {
                return this.street1;
            }
            set
            {
                this.SetProperty<string>(ref street1, value, "Street1");
            }
        }

        private string street2 = string.Empty;
        public string Street2
        {
            get
            {
                return this.street2;
            }
            set
            {
                this.SetProperty<string>(ref street2, value, "Street2");
            }
        }

        private string town = string.Empty;
        public string Town
        {
            get
            {
                return this.town;
            }
            set
            {
                this.SetProperty<string>(ref town, value, "Town");
            }
        }

        private string county = string.Empty;
        public string County
        {
            get
            {
                return this.county;
            }
            set
            {
                this.SetProperty<string>(ref county, value, "County");
            }
        }

        private string country = string.Empty;
        public string Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.SetProperty<string>(ref country, value, "Country");
            }
        }

        private string postCode = string.Empty;
        public string PostCode
        {
            get
            {
                return this.postCode;
            }
            set
            {
                this.SetProperty<string>(ref postCode, value, "PostCode");
            }
        }

        /// <summary>
        /// Guid.Empty means no end customer. IsValid uses this value to find the sibling locations
        /// whose names must not clash.
        /// </summary>
        private Guid endCustomer_Guid = Guid.Empty;
        public Guid EndCustomer_Guid
        {
            get
            {
                return this.endCustomer_Guid;
            }
            set
            {
                this.SetProperty<Guid>(ref endCustomer_Guid, value, "EndCustomer_Guid");
            }
        }

        #endregion

        #region Non Model Properties
        /// <summary>
        /// Not stored as a column. It is computed from the name and store code: the name Depot with
        /// the code A1 gives Depot [A1], while a blank or whitespace code gives just Depot.
        /// </summary>
        [Ignore]
        public string LocationNamePlusStoreCode
        {
            get
            {
                return this.LocationName + (!string.IsNullOrWhiteSpace(this.StoreCode) ? " [" + this.StoreCode + "]" : string.Empty);
            }
        }
        #endregion

        public Location()
        {
            // Records that EndCustomer_Guid refers to a row of the EndCustomer model, for the base
            // table model's dependency list.
            Dependancies.Add(new DependancyClass("EndCustomer_Guid", typeof(EndCustomer).ToString()));
        }

        #region ISyncTable Implementation
        public override void SetDataFromXml(XElement xml)
        {
            // Base fields come first. Each attribute below is matched by its exact name and falls
            // back to an empty string when absent.
            base.SetDataFromXml(xml);
            LocationName = xml.Attribute("LocationName")?.Value ?? string.Empty;
            StoreCode = xml.Attribute("StoreCode")?.Value ?? string.Empty;
            ContactName = xml.Attribute("ContactName")?.Value ?? string.Empty;
            Telephone = xml.Attribute("Telephone")?.Value ?? string.Empty;
            Street1 = xml.Attribute("Street1")?.Value ?? string.Empty;
            Street2 = xml.Attribute("Street2")?.Value ?? string.Empty;
            Town = xml.Attribute("Town")?.Value ?? string.Empty;
            County = xml.Attribute("County")?.Value ?? string.Empty;
            Country = xml.Attribute("Country")?.Value ?? string.Empty;
            PostCode = xml.Attribute("PostCode")?.Value ?? string.Empty;
            // A missing end customer attribute becomes Guid.Empty. A malformed value makes
            // Guid.Parse throw, and by then the text fields above have already been set.
            EndCustomer_Guid = Guid.Parse(xml.Attribute("EndCustomer_Guid")?.Value ?? Guid.Empty.ToString());
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            var vcsParameters = new Dictionary<string, string>();

            // Text fields are sent as they stand, empty strings included. The postcode goes under
            // the key Postcode rather than the property's PostCode spelling.
            vcsParameters.Add("LocationName", LocationName);
            vcsParameters.Add("ContactName", ContactName);
            vcsParameters.Add("Telephone", Telephone);
            vcsParameters.Add("Street1", Street1);
            vcsParameters.Add("Street2", Street2);
            vcsParameters.Add("Town", Town);
            vcsParameters.Add("County", County);
            vcsParameters.Add("Postcode", PostCode);
            vcsParameters.Add("StoreCode", StoreCode);
            vcsParameters.Add("Country", Country);

            // The local Guid identifies the location to the server. Deletion is sent as a 1 or 0
            // flag, so deleted rows are posted too.
            vcsParameters.Add("Location_Guid", LocalGuid.ToString());
            vcsParameters.Add("EndCustomer_Guid", EndCustomer_Guid.ToString());
            vcsParameters.Add("IsDeleted", (Deleted ? "1" : "0"));

            // Posts to the GTOLocation_V2 method with the user's credentials and the default save
            // timeout.
            var data = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                                                                vcsUri: new VCSBaseUri(
                                                                                        RootAddress: targetEndpoint.FullUrl,
                                                                                        VSCHttpVerb: VCSHttpVerbType.POST,
                                                                                        vcsRequestType: VCSBaseUri.VCSRequestType.NONE,
                                                                                        vcsMethodName: "GTOLocation_V2"),
                                                                                parameters: vcsParameters,
                                                                                vcsClientCredentials: new VCSClientCredentials(
                                                                                                                        UserName: logonData.UserName,
                                                                                                                        Password: logonData.DecryptedPassword),
                                                                             TimeoutMilliseconds: GTO.GetDefaultSaveTimeout()));

            // Reads the PrimaryKey attribute of the first child of the XmlData element named
            // SaveLocationResponse. If the element, the child or the attribute is missing,
            // int.MinValue is returned in place of a key.
            var pXmlResult = data.Descendants("XmlData")
                                    .Where(p => p.Attribute("ParameterName").Value == "SaveLocationResponse")
                                    .FirstOrDefault()
                                    ?.Elements()
                                    .FirstOrDefault()
                                    ?.Attribute("PrimaryKey")
                                    ?.Value ?? int.MinValue.ToString();
            return Convert.ToInt32(pXmlResult, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a property by name through reflection, then marks the row as changed locally with
        /// the current UTC time. An unknown name makes GetProperty return null, and the call throws
        /// before the row is marked.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            return this;
        }
        #endregion

        #region IModelIsValid
        public async Task<string> IsValid()
        {
            // Loads this end customer's non-deleted locations and looks for another row, told
            // apart by LocalID, whose name matches when case is ignored, so Depot and DEPOT clash.
            // Because this check runs before the required-name check, a blank name that matches
            // another blank name reports the name as in use rather than as required.
            if (this.GTO.Database.GetList<Location>(x => !x.Deleted && x.EndCustomer_Guid == this.EndCustomer_Guid).Where(x => x.LocationName.ToUpper() == this.LocationName.ToUpper() && x.LocalID != this.LocalID).Count() > 0)
                return AppResources.Models_Customer_LocationSiteNameIsUse;
            else if (String.IsNullOrWhiteSpace(this.LocationName))
                return AppResources.Models_Customer_LocationSiteNameRequired;
            // An empty string means the location is valid.
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Joins the non-blank street, town, county and postcode parts in that order, each followed
        /// by a comma and a space. Country is not included.
        /// </summary>
        public string GetMapAddress()
        {
            StringBuilder strMapAddress = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(Street1))
            {
                strMapAddress.AppendFormat("{0}, ", Street1);
            }
            if (!string.IsNullOrWhiteSpace(Street2))
            {
                strMapAddress.AppendFormat("{0}, ", Street2);
            }
            if (!string.IsNullOrWhiteSpace(Town))
            {
                strMapAddress.AppendFormat("{0}, ", Town);
            }
            if (!string.IsNullOrWhiteSpace(County))
            {
                strMapAddress.AppendFormat("{0}, ", County);
            }
            if (!string.IsNullOrWhiteSpace(PostCode))
            {
                strMapAddress.AppendFormat("{0}, ", PostCode);
            }

            // Trim drops the final space and leaves a trailing comma, which is cut next. For
            // example, Street1 A and Town B give A, B, which becomes A, B. With every part blank,
            // the result is an empty string.
            var address = strMapAddress.ToString().Trim();
            if (address.EndsWith(","))
            {
                address = address.Substring(0, address.Length - 1);
            };
            return address;

        }
    }
}
