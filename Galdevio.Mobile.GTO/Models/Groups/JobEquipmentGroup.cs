/*
 * Holds one equipment row of a job and derives its display values. EquipmentDetails builds a
 * two-span text from the make and the decommission number. UsageSummary writes the amount with its
 * unit, and UsageSummaryColor picks a hex colour from the amount's sign. All colours are read from
 * the first merged resource dictionary of the running Application, so these getters need
 * Application.Current with its theme dictionary merged first.
 */
using System;
using System.Linq;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Groups
{
    /// <summary>
    /// An equipment row of a job (JobCore.ListOfJobEquipmentsQuery).
    /// </summary>
    public class JobEquipmentGroup : BaseModel
    {
        public string EquipmentName { get; set; } = string.Empty;

        public string EquipmentTypeName { get; set; } = string.Empty;

        public string Make { get; set; }

        public string DecommissionId { get; set; }

        public string SerialNumber { get; set; } = string.Empty;

        public bool LeakDetectedVisible { get; set; }

        public Guid Equipment_Guid { get; set; }

        public int VesselUsageCount { get; set; }

        public double UsageAmount { get; set; }

        public bool ModifiedLocally { get; set; }

        public int RegionKey { get; set; }

        public Guid JobEquipmentLink_Guid { get; set; }

        public FormattedString EquipmentDetails
        {
            get
            {
                var formString = new FormattedString();
                // When Make is blank, the localized make label stands in; either way the text is
                // upper-cased.
                var make = (string.IsNullOrWhiteSpace(Make) ? AppResources.Pages_Customer_Equipment_MakeLabel : Make).ToUpper();
                // DecommissionId "ab12" gives " - #AB12". A blank id gives an empty string, so two
                // spans are still added.
                var decomId = string.IsNullOrWhiteSpace(DecommissionId) ? string.Empty : " - #" + DecommissionId.ToUpper();
                // The colour is looked up on every get, so a theme swapped into the first merged
                // dictionary shows on the next read.
                var color = (Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"];

                formString.Spans.Add(new Span { Text = make, TextColor = color });
                formString.Spans.Add(new Span { Text = decomId, TextColor = color, FontAttributes = FontAttributes.Bold });
                return formString;
            }
        }

        /// <summary>
        /// UsageAmount 12.5 with RegionKey 4 gives "12.5, (" plus the pound unit plus ")"; any
        /// other key uses the kilo unit. The number is formatted with the current culture.
        /// </summary>
        public string UsageSummary => $"{UsageAmount}, ({(RegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo)})";

        /// <summary>
        /// Positive amounts give PrimaryColorLight, negative TertiaryColor, and zero
        /// SecondaryColor. The result is a hex string rather than a Color.
        /// </summary>
        public string UsageSummaryColor => ((Color)Application.Current.Resources.MergedDictionaries.First()[UsageAmount > 0 ? "PrimaryColorLight" : UsageAmount < 0 ? "TertiaryColor" : "SecondaryColor"]).GetHexString();
    }
}
