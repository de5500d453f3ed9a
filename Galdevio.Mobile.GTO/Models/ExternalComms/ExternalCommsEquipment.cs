/*
 * Plain data holder describing one piece of equipment exchanged with an external system: company,
 * site and job group keys, identifying text such as make, model and serial number, an IsNew flag,
 * and a list of name and value pairs.
 */
using System.Collections.Generic;
namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    public class ExternalCommsEquipment
    {
        public int CompanyID { get; set; }
        public int SiteID { get; set; }
        public int EquipmentName { get; set; }
        public int EquipmentCode { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string Area { get; set; }
        public string EquipmentType { get; set; }
        public string Product { get; set; }
        public int JobGroupKey { get; set; }
        public int JobSubGroupKey { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// Has no initializer, so this stays null until it is assigned.
        /// </summary>
        public List<CustomField> CustomFields { get; set; }
    }

    public class CustomField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
