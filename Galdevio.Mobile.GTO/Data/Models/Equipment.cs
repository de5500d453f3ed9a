/*
 * Represents an equipment item tied to a location through Location_Guid, loaded from server XML,
 * validated against other local records and posted back to the server. The constructor registers
 * the Location_Guid dependency, and SetDataFromXml fills every field, using defaults for missing
 * attributes. IsValid returns the first localized error or an empty string. SendToServer returns
 * the primary key the server assigns, and UpdateValue changes a property by name and marks the
 * record as modified locally.
 */
using Galdevio.Mobile.GTO.Interfaces;
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class Equipment : BaseTableModel, ISyncTable, global::Galdevio.Mobile.GTO.Interfaces.IEquipment
    {
        private string equipmentName = string.Empty;
        private string serialNumber = string.Empty;
        private string make = string.Empty;
        private string model = string.Empty;
        private string area = string.Empty;
        private string decommissionId = string.Empty;
        private int equipmentTypeKey;
        private int productKey;
        private double charge;
        private string equipmentCode = string.Empty;
        private Guid location_Guid = Guid.Empty;

        public Equipment()
        {
            // Records that Location_Guid refers to a Location, keyed by the field name and the
            // type's full name.
            this.Dependancies.Add(new DependancyClass("Location_Guid", typeof(Location).ToString()));
        }

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            this.EquipmentName = xml.Attribute("EquipmentName")?.Value ?? string.Empty;
            this.SerialNumber = xml.Attribute("SerialNumber")?.Value ?? string.Empty;
            this.Make = xml.Attribute("Make")?.Value ?? string.Empty;
            this.Model = xml.Attribute("Model")?.Value ?? string.Empty;
            this.Area = xml.Attribute("Area")?.Value ?? string.Empty;
            this.EquipmentCode = xml.Attribute("EquipmentCode")?.Value ?? string.Empty;
            this.DecommissionId = xml.Attribute("DecommissionId")?.Value ?? string.Empty;

            this.EquipmentTypeKey = Convert.ToInt32(xml.Attribute("EquipmentTypeKey")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            this.ProductKey = Convert.ToInt32(xml.Attribute("ProductKey")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            // Charge is read with the invariant culture, so "12.5" becomes 12.5 regardless of the
            // device locale.
            this.Charge = Convert.ToDouble(xml.Attribute("Charge")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            // A missing Location_Guid yields Guid.Empty, while a value that is present but
            // malformed makes Guid.Parse throw.
            this.Location_Guid = Guid.Parse(xml.Attribute("Location_Guid")?.Value ?? Guid.Empty.ToString());

        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            // DecommissionId is sent under the shorter key DecomId, and Charge is formatted with
            // the invariant culture so its decimal separator is always a point.
            var ps = new Dictionary<string, string>
            {
                {"EquipmentName", this.EquipmentName },
                {"SerialNumber", this.SerialNumber },
                {"EquipmentTypeKey", this.EquipmentTypeKey.ToString() },
                {"Make", this.Make },
                {"Model", this.Model },
                { "Area", this.Area},
                {"EquipmentCode", this.EquipmentCode ?? string.Empty},
                { "ProductKey", this.ProductKey.ToString()},
                {"Charge", this.Charge.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {"DecomId", this.DecommissionId},
                {"Equipment_Guid", this.LocalGuid.ToString() },
                {"Location_Guid", this.Location_Guid.ToString() },

                {"IsDeleted", this.Deleted ? "1" : "0" }
            };

            // Uses the same request pattern as EndCustomer, here calling the GTOEquipment_V4
            // function with the default save timeout.
            var vcsCp = new VCSClientParameters(new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.ExecuteFunction, "GTOEquipment_V4"), ps, new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), this.GTO.GetDefaultSaveTimeout());
            var xml = await VCSHttpClient.Instance.InvokeVCS(vcsCp).ConfigureAwait(false);

            XElement temp = xml.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveEquipmentResponse").FirstOrDefault();
            // Returns the PrimaryKey of the first child of SaveEquipmentResponse, or int.MinValue
            // when any part of that path is missing.
            return Convert.ToInt32(temp?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public void UpdateValue(string propertyName, object value)
        {
            // Reflection lookup by name: an unknown property name makes GetProperty return null,
            // and the call throws before ModifiedLocally and ModifiedAt are touched.
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Checks run in order and the first failure wins: duplicate name, blank name, non-numeric
        /// decommission id, then missing equipment type.
        /// </summary>
        public async Task<string> IsValid()
        {
            //Check for unique EquipmentName
            if (this.GTO.Database.GetList<Equipment>(x => !x.Deleted && x.Location_Guid.Equals(this.Location_Guid)).Any(x => x.EquipmentName.ToUpper() == this.EquipmentName.ToUpper() && x.LocalID != this.LocalID))
            {
                // Name uniqueness is checked only among non-deleted equipment at the same location
                // and ignores case, so the same name may exist at another location.
                return AppResources.Models_Customer_EquipmentReferenceInUse;
            }

            if (string.IsNullOrWhiteSpace(this.EquipmentName))
            {
                return AppResources.Models_Customer_EquipmentReferenceRequired;
            }

            // DecommissionId is optional, but when filled it must parse as an int: "42" passes,
            // "A42" fails.
            if (!string.IsNullOrWhiteSpace(this.DecommissionId) && !int.TryParse(this.DecommissionId, out _))
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid, $"{AppResources.Pages_Equipment_Decommission} {AppResources.Pages_Customer_Equipment_EquipmentNameLabel}");
            }

            // Zero is the value SetDataFromXml gives when EquipmentTypeKey is absent, and here it
            // is treated as no type chosen.
            if (this.EquipmentTypeKey == 0)
            {
                return $"{AppResources.Pages_FGas_CreateJobEquipmentTypeText} {AppResources.Models_Customer_EquipmentReferenceRequired}";
            }

            // Task.FromResult only satisfies the async signature; an empty string means the
            // equipment is valid.
            return await Task.FromResult(string.Empty);
        }
        public string EquipmentName { get => equipmentName; set => SetProperty(ref equipmentName, value); }
        public string SerialNumber { get => serialNumber; set => SetProperty(ref serialNumber, value); }
        public string Make { get => make; set => SetProperty(ref make, value); }
        public string Model { get => model; set => SetProperty(ref model, value); }
        public string Area { get => area; set => SetProperty(ref area, value); }
        public string DecommissionId { get => decommissionId; set => SetProperty(ref decommissionId, value); }

        public int EquipmentTypeKey { get => equipmentTypeKey; set => SetProperty(ref equipmentTypeKey, value); }
        public int ProductKey { get => productKey; set => SetProperty(ref productKey, value); }
        public double Charge { get => charge; set => SetProperty(ref charge, value); }
        public string EquipmentCode { get => equipmentCode; set => SetProperty(ref equipmentCode, value); }
        public Guid Location_Guid { get => location_Guid; set => SetProperty(ref location_Guid, value); }
        /// <summary>
        /// Ignore keeps this computed text out of the SQLite table; empty parts still leave their
        /// separating spaces, so Make "X", Model "Y" and serial "9" give "X Y 9", and an empty
        /// Model gives "X  9".
        /// </summary>
        [Ignore]
        public string EquipmentDescription => Make + " " + Model + " " + SerialNumber;
    }
}
