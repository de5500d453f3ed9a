/*
 * Describes one call to an external system, filled from an XML element. It covers the action and
 * data types, the endpoint, the field names used to show each result row, and the action mapping
 * JSON. PayloadClass picks which IExternalPayload implementation builds the request body.
 */
namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Models.ExternalComms;
    using SQLite;

    /// <summary>
    /// One call to the engineer's third-party system: what it is for, where it goes, how its reply is read, and which payload it sends.
    /// </summary>
    public class ExternalCommsModel : BaseOtherTable
    {
        public int ModelTypeKey { get; set; }

        public int ActionType { get; set; }

        public string DataType { get; set; } = string.Empty;

        public string Endpoint { get; set; } = string.Empty;

        public string CustomName { get; set; } = string.Empty;

        public string ItemMainText { get; set; } = string.Empty;

        public string ItemDetailText { get; set; } = string.Empty;

        public string ItemHighlightText { get; set; } = string.Empty;

        public string ItemGroupByText { get; set; } = string.Empty;

        public string ActionMappingJson { get; set; } = string.Empty;

        public string PayloadClass { get; set; } = string.Empty;

        /// <summary>
        /// A new payload object is created on every read. "SolmeTec" matches in any letter case.
        /// Any other value, including an empty one, gives the default payload. [Ignore] keeps the
        /// property out of the SQLite table.
        /// </summary>
        [Ignore]
        public IExternalPayload Payload => PayloadClass.Equals("SolmeTec", StringComparison.OrdinalIgnoreCase)
            ? (IExternalPayload)new ExternalCommsSolmeTecPayload()
            : new ExternalCommsDefaultPayload();

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // Missing numeric attributes become 0, and non-numeric ones throw FormatException.
            // Missing text attributes become empty strings.
            this.ModelTypeKey = Convert.ToInt32(xml.Attribute("ModelTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.ActionType = Convert.ToInt32(xml.Attribute("ActionType")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.DataType = xml.Attribute("DataType")?.Value ?? string.Empty;
            this.Endpoint = xml.Attribute("Endpoint")?.Value ?? string.Empty;
            this.CustomName = xml.Attribute("CustomName")?.Value ?? string.Empty;
            this.ItemMainText = xml.Attribute("ItemMainText")?.Value ?? string.Empty;
            this.ItemDetailText = xml.Attribute("ItemDetailText")?.Value ?? string.Empty;
            this.ItemHighlightText = xml.Attribute("ItemHighlightText")?.Value ?? string.Empty;
            this.ItemGroupByText = xml.Attribute("ItemGroupByText")?.Value ?? string.Empty;
            this.ActionMappingJson = xml.Attribute("ActionMappingJson")?.Value ?? string.Empty;
            this.PayloadClass = xml.Attribute("PayloadClass")?.Value ?? string.Empty;
        }
    }
}
