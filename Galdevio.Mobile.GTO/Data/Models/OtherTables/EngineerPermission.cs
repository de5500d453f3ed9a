namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// The engineer's permission flags, downloaded with the permission data; they show or hide the app's features.
    /// Not equal by ServerID: a page re-reading them after "Refresh permissions" must take the new flags.
    /// </summary>
    public class EngineerPermission : BaseOtherTable
    {
        public bool ShowGWP { get; set; }

        public bool ShowJob { get; set; }

        public bool ShowCustomer { get; set; }

        public bool ShowVoucher { get; set; }

        public bool ShowTrackCylinder { get; set; }

        public bool UseGlobalStockLocation { get; set; }

        public bool CFMOnly { get; set; }

        public bool AllowCustomerAdd { get; set; }

        public bool AllowCustomerEdit { get; set; }

        public bool AllowLocationAdd { get; set; }

        public bool AllowLocationEdit { get; set; }

        public bool AllowEquipmentAdd { get; set; }

        public bool AllowEquipmentEdit { get; set; }

        public bool AllowCreateJob { get; set; }

        public bool AllowSignature { get; set; }

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            foreach (var property in GetType().GetProperties())
            {
                if (property.PropertyType == typeof(bool) && property.Name != nameof(Deleted))
                {
                    property.SetValue(this, Convert.ToBoolean(Convert.ToInt16(xml.Attribute(property.Name)?.Value ?? "0", CultureInfo.InvariantCulture)));
                }
            }
        }
    }
}
