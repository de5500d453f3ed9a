/*
 * Looks up a cylinder number on the remote VCS service and turns the reply into a
 * CylinderLookupResult. Lookup takes the URL from the engineer record that is not marked deleted,
 * posts the number, and then reads six attributes from the first child of the matching XmlData
 * element. The result is flagged true only when the returned cylinder number matches the one asked
 * for. Every other path, including any exception, gives a result flagged false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class CylinderLookup: ICylinderLookup
    {

        private IGTO GTO;
        
        public CylinderLookup(IGTO gTO)
        {
            GTO = gTO;
        }

        public async Task<CylinderLookupResult> Lookup(string cylNo)
        {
            try
            {
                var urlData = new Dictionary<string, string>
                {
                    {"CylNo", cylNo}
                };

                // The first engineer record not marked deleted supplies the service URL.
                var engData = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                var vcsUrl = engData.VCSUrl;
                // An empty URL ends the lookup with a false result before any network call is
                // made.
                if (vcsUrl.Length > 0)
                {
                    // Removing "EntitySubmit/" from the stored URL leaves the base address used
                    // for the GTOCylinderLookup request.
                    var vcsBaseUri = new VCSBaseUri(vcsUrl.Replace("EntitySubmit/", string.Empty), VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.VCS, "GTOCylinderLookup");

                    var VCSCredentials = new VCSClientCredentials("VCS_USERNAME_PLACEHOLDER", "VCS_PASSWORD_PLACEHOLDER");

                    var vcsClientParams = new VCSClientParameters(vcsBaseUri, urlData, VCSCredentials, GTO.GetDefaultPingTimeout(), false);

                    var genericVCSResonse = await VCSHttpClient.Instance.InvokeVCS(vcsClientParams);
                    var xmlResponseData = genericVCSResonse.Descendants("XmlData")
                        .Where(p => p.Attribute("ParameterName").Value == "GTOCylinderLookup_Fetch").First();

                    var xmlCylinderInfoBlock = xmlResponseData.Elements().First();

                    var rentalDispatchId = Convert.ToInt32(xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "RentalDispatchId").FirstOrDefault().Value);
                    var cylNum = xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "CylinderNumber").FirstOrDefault().Value;
                    var product = xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "Product").FirstOrDefault().Value;
                    // Size is parsed with en-GB formatting, so "47.5" reads as 47.5 whatever the
                    // device culture.
                    var size = Convert.ToDouble(xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "Size").FirstOrDefault().Value, new CultureInfo("en-GB"));
                    var cust = xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "CustomerNumber").FirstOrDefault().Value;
                    var cylType = Convert.ToInt32(xmlCylinderInfoBlock.Attributes().Where(x => x.Name.LocalName == "CylinderType").FirstOrDefault().Value);

                    // The comparison ignores case, so a request for "ab123" accepts a reply of
                    // "AB123".
                    if (cylNum.ToUpper() == cylNo.ToUpper())
                    {
                        return new CylinderLookupResult(true) { SyncId = rentalDispatchId, CylinderNumber = cylNum, Product = product, Weight = size, CustomerNumber = cust, CylinderType = cylType };
                    }
                    else
                        return new CylinderLookupResult(false);

                }
                else
                    return new CylinderLookupResult(false);
            }
            catch (Exception)
            {
                // Missing elements or attributes, parse errors and network failures all end here
                // as a false result.
                return new CylinderLookupResult(false);
            }
        }
    }
}
