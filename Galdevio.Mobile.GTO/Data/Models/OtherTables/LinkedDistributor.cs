/*
 * A linked distributor row parsed from XML. Its two properties raise PropertyChanged when set, so
 * bound views update after a reload.
 */
namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Interfaces;

    /// <summary>
    /// A distributor the engineer's company is linked to; its ServerID doubles as the theme key.
    /// </summary>
    public class LinkedDistributor : BaseOtherTable, ILinkedDistributor
    {
        private string linkedDistributorName = string.Empty;

        private int linkedWholesalerKey;

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the old one.
        /// </summary>
        public string LinkedDistributorName { get => this.linkedDistributorName; set => this.SetProperty(ref this.linkedDistributorName, value); }

        public int LinkedWholesalerKey { get => this.linkedWholesalerKey; set => this.SetProperty(ref this.linkedWholesalerKey, value); }

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            this.LinkedDistributorName = xml.Attribute("LinkedDistributorName")?.Value ?? string.Empty;
            // A missing key becomes 0. Non-numeric text throws FormatException.
            this.LinkedWholesalerKey = Convert.ToInt32(xml.Attribute("LinkedWholesalerKey")?.Value ?? "0", CultureInfo.InvariantCulture);
        }
    }
}
