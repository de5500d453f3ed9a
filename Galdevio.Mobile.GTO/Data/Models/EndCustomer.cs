/*
 * Represents a customer record that is loaded from server XML, checked before saving and posted
 * back to the server. SetDataFromXml fills the properties on top of the base fields. IsValid
 * queries the local database for non-deleted customers to catch name and account code clashes.
 * SendToServer sends the current values and returns the primary key the server assigns, and
 * UpdateValue sets any property by name and flags the record as changed locally.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class EndCustomer: BaseTableModel, ISyncTable, global::Galdevio.Mobile.GTO.Interfaces.IEndCustomer, IEquatable<EndCustomer>
    {
        private string customerName = string.Empty;
        private string accountCode = string.Empty;
        /// <summary>
        /// AccountType is not read in SetDataFromXml, so it keeps this starting value unless
        /// assigned, and SendToServer always sends it.
        /// </summary>
        private int accountType = 0x0001;
        private int clientCustomerKey;
        private bool isShared;
        private int enterpriseCompanyKey;

        public EndCustomer()
        {
        }

        /// <summary>
        /// Two customers count as equal when their LocalGuid values match; no other field is
        /// compared.
        /// </summary>
        public bool Equals(EndCustomer other)
        {
            if (!other.LocalGuid.Equals(this.LocalGuid))
            {
                return false;
            }

            return true;

        }



        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);

            this.CustomerName = xml.Attribute("CustomerName")?.Value ?? string.Empty;
            this.AccountCode = xml.Attribute("AccountCode")?.Value ?? string.Empty;
            // Missing numeric attributes fall back to "0", and parsing uses the invariant culture
            // so digits are read the same under any device locale.
            this.ClientCustomerKey = Convert.ToInt32(xml.Attribute("ClientCustomerKey")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            this.EnterpriseCompanyKey = Convert.ToInt32(xml.Attribute("EnterpriseCompanyKey")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            // The SharedCustomer attribute holds a number: "0" or a missing attribute gives false,
            // and any other integer such as "1" gives true; a non-numeric value makes
            // Convert.ToInt16 throw.
            this.IsShared = Convert.ToBoolean(Convert.ToInt16(xml.Attribute("SharedCustomer")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture));
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Returns the localized message of the first rule that fails, or an empty string when the
        /// customer passes every check.
        /// </summary>
        public async Task<string> IsValid()
        {
            // The non-deleted list is fetched once and reused for both the name check and the
            // account code check.
            var cs = this.GTO.Database.GetList<EndCustomer>(x => !x.Deleted);
            // Names are compared after ToUpper, so "north yard" clashes with "North Yard"; the
            // LocalID test keeps a saved record from clashing with itself.
            if (cs.Where(x => x.CustomerName.ToUpper() == this.CustomerName.ToUpper() && x.LocalID != this.LocalID).Count() > 0)
            {
                return AppResources.Models_Customer_CustomerCustomerInUse;
            }

            if (this.CustomerName.Length == 0)
            {
                return AppResources.Models_Customer_CustomerCustomerNameRequired;
            }

            if (this.IsShared)
            {
                return AppResources.Models_Customer_CustomerCustomerIsShared;
            }

            // Account code is optional, so its uniqueness is only checked when one is entered.
            if (!string.IsNullOrEmpty(this.AccountCode))
            {
                if (cs.Where(x => x.AccountCode.ToUpper() == this.AccountCode.ToUpper() && x.LocalID != this.LocalID).Count() > 0)
                {
                    return string.Format(AppResources.Pages_SomethingIsInUse, AppResources.Pages_Customer_AccountCode);
                }
            }

            return await Task.FromResult(string.Empty);
        }

        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            Dictionary<string, string> ps = new Dictionary<string, string>
            {
                {"ClientCustomerKey", this.ClientCustomerKey.ToString() },
                {"EnterpriseCompanyKey", this.EnterpriseCompanyKey.ToString() },
                {"CustomerName", this.CustomerName },
                {"AccountCode", this.AccountCode },
                {"AccountType", this.AccountType.ToString() },
                {"EndCustomer_Guid", this.LocalGuid.ToString() },
                {"IsDeleted", this.Deleted ? "1" : "0" }
            };

            // Posts the parameters to the GTOCustomer_V3 function with the logon's user name and
            // decrypted password, using the default save timeout.
            VCSClientParameters vcsCp = new VCSClientParameters(new VCSBaseUri(targetEndpoint.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.ExecuteFunction, "GTOCustomer_V3"), ps, new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), this.GTO.GetDefaultSaveTimeout());
            var xml = await VCSHttpClient.Instance.InvokeVCS(vcsCp).ConfigureAwait(false);

            var kontaktResponse = xml.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SaveCustomerResponse").FirstOrDefault();

            // Reads PrimaryKey from the first child of the SaveCustomerResponse element; if the
            // element, the child or the attribute is missing, the result is int.MinValue.
            return Convert.ToInt32(kontaktResponse?.Elements().FirstOrDefault()?.Attribute("PrimaryKey")?.Value ?? int.MinValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public void UpdateValue(string propertyName, object value)
        {
            // The property is looked up by name on the runtime type, so an unknown name makes
            // GetProperty return null and the call throw, and SetValue rejects a value of the
            // wrong type; in both cases the change flags below are not set.
            this.GetType().GetProperty(propertyName).SetValue(this, value);
            this.ModifiedLocally = true;
            this.ModifiedAt = DateTime.UtcNow;
        }

        public string CustomerName
        {
            get => customerName;
            set => SetProperty(ref customerName, value);
        }

        public string AccountCode
        {
            get => accountCode;
            set => SetProperty(ref accountCode, value);
        }

        public int AccountType
        {
            get => accountType;
            set => SetProperty(ref accountType, value);
        }

        public int ClientCustomerKey { get => clientCustomerKey; set => SetProperty(ref clientCustomerKey, value); }
        public bool IsShared { get => isShared; set => SetProperty(ref isShared, value); }
        public int EnterpriseCompanyKey { get => enterpriseCompanyKey; set => SetProperty(ref enterpriseCompanyKey, value); }

        /// <summary>
        /// Display text that appends the localized shared marker in brackets, e.g. "North Yard"
        /// when not shared, or "North Yard" followed by the bracketed marker when shared.
        /// </summary>
        public string NamePlusShared
        {
            get
            {
                return $"{CustomerName}" +
                    $"{(IsShared ? $" [{AppResources.Models_Customer_CustomerCustomerShared}]" : string.Empty)}";
            }
        }

    }
}
