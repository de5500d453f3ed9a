/*
 * Holds one piece of equipment with its equipment type and product for a page to bind to, and
 * saves it after parsing the entered charge and running the equipment's own validation. Loading
 * fetches the equipment by local GUID, or starts a new one at a location, then looks up type and
 * product by their server keys. Sequential naming joins the type name without spaces and dots, an
 * underscore, and one more than the trailing number on the highest-sorting name of that type at
 * the same location. Two static helpers return SQL text for equipment lists and for one job-linked
 * item.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    public class EquipmentCore : BaseModel, IEquipmentCore
    {
        private IGTO GTO;

        private IEquipment equipment;

        private IEquipmentType eqt;

        private IProduct pro;
        /// <summary>
        /// Sets Equipment, EquipmentType and Product on this instance, then returns a new
        /// EquipmentCore built from those same values. The type and product queries read the keys
        /// of the equipment just assigned, so a new item uses whatever keys a freshly constructed
        /// Equipment carries.
        /// </summary>
        public async Task<IEquipmentCore> InitAsync(Guid equipment_Guid, Guid location_Guid, IGTO gTO)
        {
            var local_equipment = gTO.Database.Get<Equipment>($" SELECT * FROM Equipment WHERE LocalGuid = '{equipment_Guid}' ");

            if (local_equipment == null)
            {
                local_equipment = new Equipment();
                local_equipment.LocalGuid = equipment_Guid;
                local_equipment.Location_Guid = location_Guid;
            }

            Equipment = local_equipment;
            EquipmentType = gTO.Database.Get<EquipmentType>($" SELECT * FROM EquipmentType WHERE ServerID = {equipment.EquipmentTypeKey} ");
            Product = gTO.Database.Get<Product>($" SELECT * FROM Product WHERE ServerID = {equipment.ProductKey} ");

            return new EquipmentCore(Equipment, null, EquipmentType, Product, gTO);
        }

        public EquipmentCore(IEquipment equipment, ILocationCore location, IEquipmentType equipmentType, IProduct prodcut, IGTO gTO)
        {
            GTO = gTO;
            Equipment = equipment;
            EquipmentType = equipmentType;
            Product = prodcut;
        }

        public IEquipment Equipment { get => equipment; set => SetProperty(ref equipment, value); }

        public IEquipmentType EquipmentType { get => eqt; set => SetProperty(ref eqt, value); }

        public IProduct Product { get => pro; set => SetProperty(ref pro, value); }

        /// <summary>
        /// Copies the page values onto the equipment and reloads Product and EquipmentType, so the
        /// bound objects match the chosen keys.
        /// </summary>
        public void SetUiValues(double charge, int productKey, int equipmentTypeKey)
        {
            Equipment.Charge = charge;
            Equipment.ProductKey = productKey;
            Equipment.EquipmentTypeKey = equipmentTypeKey;
            Product = GTO.Database.Get<Product>(x => x.ServerID == productKey);
            EquipmentType = GTO.Database.Get<EquipmentType>(x => x.ServerID == equipmentTypeKey);
        }

        public async Task<string> SaveOrReturnErrorMessage(string charge, int productKey, int equipmentTypeKey)
        {
            string error;
            // A blank charge is treated as "0". Text that does not parse as a double in the
            // current culture skips validation and saving, and returns the localized invalid-value
            // message instead.
            if (double.TryParse(string.IsNullOrWhiteSpace(charge) ? "0" : charge, out double new_charge))
            {

                SetUiValues(new_charge, productKey, equipmentTypeKey);

                error = await Equipment.IsValid();
                if (string.IsNullOrWhiteSpace(error)) { GTO.Database.Save(Equipment); }
            }
            else
            {
                error = string.Format(AppResources.Pages_SomethingIsInvalid, $"{AppResources.App_Capacity}/{AppResources.Pages_Customer_Equipment_ContentEquipmentChargeLabel}");
            }
            return error;
        }

        /// <summary>
        /// Starts a blank item under a fresh GUID that keeps only the location and product key of
        /// the current one.
        /// </summary>
        public void CleanEquipment()
        {
            var location_guid = Equipment.Location_Guid;
            var productKey = Equipment.ProductKey;
            Equipment = new Equipment { LocalGuid = Guid.NewGuid(), Location_Guid = location_guid, ProductKey = productKey };
        }

        public bool IsNewItem()
        {
            return Equipment.LocalID == 0;
        }

        /// <summary>
        /// Does nothing for a null type. As an example, type "Split A.C" with an existing
        /// "SplitAC_3" at the location gives "SplitAC_4".
        /// </summary>
        public async Task GiveSequentialName(IEquipmentType item)
        {
            if (item != null)
            {
                Equipment.EquipmentName = item.EquipmentTypeName.Replace(" ", "").Replace(".", "") + "_" + await ParentTypeIncrementor(item.ServerID, item.EquipmentTypeName);
            }
        }

        /// <summary>
        /// With no matching names, or a last name without trailing digits, the result is "1".
        /// </summary>
        private async Task<string> ParentTypeIncrementor(int typeKey, string typeName)
        {
            List<Equipment> types_list;
            var lastNumber = string.Empty;
            var number = string.Empty;

            int num;

            try
            {
                // Single quotes in the prefix are doubled so it fits inside the LIKE literal. Each
                // stage rethrows with a label naming the step that failed.
                types_list = GTO.Database.GetList<Equipment>($" SELECT * FROM Equipment WHERE EquipmentTypeKey = {typeKey} AND Location_Guid = '{Equipment.Location_Guid}' AND EquipmentName LIKE '{typeName.Replace(" ", "").Replace(".", "").Replace("'", "''")}%' ");
            }
            catch (Exception ex)
            {
                throw new Exception($"Equipment List of Type ParentTypeIncrementor", ex);
            }

            try
            {
                // PadNumbers, given the longest matching name length, supplies the sort key. The
                // first name in descending order provides the last number.
                lastNumber = types_list?.OrderByDescending(x => x.EquipmentName.PadNumbers(types_list.Max(m => m.EquipmentName.Length)))?.FirstOrDefault()?.EquipmentName ?? string.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception($"Last Equipment Number ParentTypeIncrementor", ex);
            }

            try
            {
                // \d+$ takes only the digits at the very end, so "SplitAC_12" gives "12".
                number = Regex.Match(lastNumber, @"\d+$").Value;
            }
            catch (Exception ex)
            {
                throw new Exception($"Regex ParentTypeIncrementor", ex);
            }

            // If parsing fails, num stays 0, so the result is "1".
            int.TryParse(number, out num);
            return (num + 1).ToString();
        }

        public async Task CreateSequentialEquipmentItem()
        {
            var type = GTO.Database.Get<EquipmentType>(Equipment.EquipmentTypeKey);

            var oldItem = Equipment;
            // The copy gets a new GUID and the next sequential name. A set DecommissionId is
            // raised by one and zero-padded to its trimmed length, so "007" becomes "008" and
            // "099" becomes "100". A blank one stays empty.
            Equipment = new Equipment()
            {
                Make = oldItem.Make,
                Model = oldItem.Model,
                Charge = oldItem.Charge,
                ProductKey = oldItem.ProductKey,
                EquipmentTypeKey = oldItem.EquipmentTypeKey,
                SerialNumber = oldItem.SerialNumber,
                EquipmentName = type.EquipmentTypeName.Replace(" ", "").Replace(".", "") + "_" + await ParentTypeIncrementor(type.ServerID, type.EquipmentTypeName),
                DecommissionId = string.IsNullOrWhiteSpace(oldItem.DecommissionId) ? string.Empty : (Convert.ToInt32(oldItem.DecommissionId) + 1).ToString().PadLeft(oldItem.DecommissionId.Trim().Length, '0'),
                Area = oldItem.Area,
                Location_Guid = oldItem.Location_Guid,
                LocalGuid = Guid.NewGuid(),
            };
        }

        /// <summary>
        /// Shows the make in upper case, or the localized Make label when the make is blank. When a
        /// decommission ID is set, " - #" and that ID follow in bold. Both spans use SecondaryColor
        /// from the first merged resource dictionary.
        /// </summary>
        public FormattedString EquipmentDetails
        {
            get
            {
                var formString = new FormattedString();
                var makeTitle = string.IsNullOrWhiteSpace(Equipment?.Make ?? string.Empty) ? AppResources.Pages_Customer_Equipment_MakeLabel : Equipment?.Make ?? AppResources.Pages_Customer_Equipment_MakeLabel;

                var make = makeTitle.ToUpper();
                var decomId = string.IsNullOrWhiteSpace(Equipment?.DecommissionId ?? string.Empty) ? string.Empty : " - #" + Equipment?.DecommissionId.ToUpper();

                formString.Spans.Add(new Span { Text = $"{make}", TextColor = (Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"] });
                formString.Spans.Add(new Span { Text = $"{decomId}", TextColor = (Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"], FontAttributes = FontAttributes.Bold });

                return formString;
            }
        }

        /// <summary>
        /// Passing a job GUID adds a filter that drops equipment already linked to that job by a
        /// non-deleted JobEquipmentLink row. The default empty GUID leaves the list unfiltered.
        /// </summary>
        public static string ListOfEquipmentQuery(Guid location_guid, Guid exclude_equipment_for_job_guid = default)
        {
            var query = new StringBuilder();
            query.AppendFormat(@"
                    SELECT	EquipmentName,
		                    Make,
		                    Model,
		                    SerialNumber,
		                    LocalGuid,
		                    ModifiedLocally
                    FROM [Equipment]
                    WHERE 	Location_Guid = '{0}' 
		                    AND Deleted = False 
                ", location_guid);

            if (exclude_equipment_for_job_guid != Guid.Empty)
            {
                query.AppendFormat(" AND LocalGuid NOT IN ( SELECT Equipment_Guid FROM JobEquipmentLink WHERE ClientRefrigerantJob_Guid = '{0}' AND Deleted = False ) ", exclude_equipment_for_job_guid);
            }

            return query.ToString();
        }

        /// <summary>
        /// LeakDetectedVisible is 1 only when a leak row for that equipment and job exists with
        /// Deleted not 1. Equipment without a matching type yields no row, while a missing product
        /// gives a null name.
        /// </summary>
        public static string SingleEquipmentForGasUsageQuery(Guid job_guid, Guid job_equipment_link_guid)
        {
            return string.Format(@"
                SELECT	E.EquipmentName,
		                ET.EquipmentTypeName,
		                E.Make,
		                E.Model,
		                E.SerialNumber,
                        E.Charge,
		                P.ProductName,
		                E.Area,
		                E.DecommissionId,
		                CASE WHEN ifnull(ELD.Deleted, 1) = 1 THEN 0 ELSE 1 END AS 'LeakDetectedVisible'
                FROM [JobEquipmentLink] JEL
                INNER JOIN [Equipment] E ON E.LocalGuid = JEL.Equipment_Guid
                INNER JOIN [EquipmentType] ET ON ET.ServerID = E.EquipmentTypeKey
                LEFT JOIN [Product] P ON P.ServerID = E.ProductKey
                LEFT JOIN [EquipmentLeakDetected] ELD ON ELD.Equipment_Guid = E.LocalGuid AND ELD.ClientRefrigerantJob_Guid = JEL.ClientRefrigerantJob_Guid
                WHERE   JEL.LocalGuid = '{0}'
		                AND JEL.ClientRefrigerantJob_Guid = '{1}'
            ", job_equipment_link_guid, job_guid);
        }
    }
}
