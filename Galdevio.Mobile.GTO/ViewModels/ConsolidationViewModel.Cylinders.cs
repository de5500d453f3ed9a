/*
 * Fills the source and target sides of a consolidation from a chosen cylinder. SetSource and
 * SetTarget both pass the cylinder through Choose, which can re-read it by number and refuses a
 * cylinder of the same vessel as the other side. They then derive the number, its colour,
 * location, weight, contents and minimum purity through the helpers and raise change
 * notifications. Only the source also sets MaxPoint, and both call WeightChanged last, after every
 * field is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Choosing the source and the target cylinder of a consolidation and showing what each holds.
    /// </summary>
    public partial class ConsolidationViewModel
    {
        private const string NotFoundColor = "#FF0000";
        private const string FoundColor = "#000000";

        /// <summary>
        /// Makes the cylinder the source (null clears it). With reload the cylinder is read again from the store,
        /// as its weight may have changed, and a cleared source clears the typed number too.
        /// </summary>
        public async Task SetSource(CylinderGroup cylinder, bool reload = true)
        {
            cylinder = await Choose(cylinder, reload, Target);

            Source = cylinder;
            // Without reload, a null cylinder keeps what was typed, so an unmatched number stays
            // in the box. With reload, a null clears it, including after Choose rejects a
            // same-vessel cylinder.
            if (cylinder != null || reload)
            {
                SourceCylinderNumber = cylinder?.CylinderNumber ?? string.Empty;
            }
            // The not-found colour is used only when there is no cylinder but a number is present.
            // Typing "X1" with no match and reload false keeps "X1" in that colour, while a blank
            // number stays in the found colour.
            SourceColor = cylinder == null && !string.IsNullOrWhiteSpace(SourceCylinderNumber) ? NotFoundColor : FoundColor;
            SourceLocation = await LocationOf(cylinder);
            SourceCurrentWeight = WeightOf(cylinder);
            SourceMixListInline = ContentsOf(cylinder);
            SourceMinPurityInline = MinPurityOf(cylinder);
            // Falls back to 1 with no source or a weight of 0 or less; a source weighing 12.5
            // gives 12.5. Only the source side sets this.
            MaxPoint = cylinder != null && cylinder.CurrentWeight > 0 ? cylinder.CurrentWeight : 1;

            OnPropertyChanged(nameof(Source));
            OnPropertyChanged(nameof(SourceCylinderNumber));
            OnPropertyChanged(nameof(SourceLocation));
            OnPropertyChanged(nameof(SourceCurrentWeight));
            OnPropertyChanged(nameof(SourceMixListInline));
            OnPropertyChanged(nameof(SourceMinPurityInline));

            WeightChanged();
        }

        /// <summary>
        /// Makes the cylinder the target (null clears it); reload as for SetSource.
        /// </summary>
        public async Task SetTarget(CylinderGroup cylinder, bool reload = true)
        {
            cylinder = await Choose(cylinder, reload, Source);

            Target = cylinder;
            if (cylinder != null || reload)
            {
                TargetCylinderNumber = cylinder?.CylinderNumber ?? string.Empty;
            }
            TargetColor = cylinder == null && !string.IsNullOrWhiteSpace(TargetCylinderNumber) ? NotFoundColor : FoundColor;
            TargetLocation = await LocationOf(cylinder);
            TargetCurrentWeight = WeightOf(cylinder);
            TargetMixListInline = ContentsOf(cylinder);
            TargetMinPurityInline = MinPurityOf(cylinder);

            OnPropertyChanged(nameof(Target));
            OnPropertyChanged(nameof(TargetCylinderNumber));
            OnPropertyChanged(nameof(TargetLocation));
            OnPropertyChanged(nameof(TargetCurrentWeight));
            OnPropertyChanged(nameof(TargetMixListInline));
            OnPropertyChanged(nameof(TargetMinPurityInline));

            WeightChanged();
        }

        /// <summary>
        /// The cylinder as it stands in the store now (when asked to reload); a cylinder can't be both source and target.
        /// </summary>
        private async Task<CylinderGroup> Choose(CylinderGroup cylinder, bool reload, CylinderGroup other)
        {
            if (cylinder != null && reload)
            {
                // Re-read by its cylinder number, so the fields set afterwards come from the
                // stored cylinder rather than the object passed in.
                cylinder = UpdateCylinderModelBasedOnName(cylinder.CylinderNumber);
            }

            // Two cylinders count as the same vessel when the first vessel-stock GUID of each
            // matches; the user is warned and nothing is chosen for this side.
            if (cylinder != null && other != null && cylinder.VesselStock_GuidList.FirstOrDefault() == other.VesselStock_GuidList.FirstOrDefault())
            {
                await Application.Current.MainPage.DisplayAlert("Warning", "Source and Target must be different vessels.", "OK");
                return null;
            }

            return cylinder;
        }

        private async Task<string> LocationOf(CylinderGroup cylinder)
        {
            if (cylinder == null)
            {
                return string.Empty;
            }
            // With no latest location recorded the cylinder is shown as being in stock.
            if (string.IsNullOrEmpty(cylinder.CSV_LatestVesselStockLocation_Guid))
            {
                return AppResources.Pages_Stock_StockTitle;
            }

            var location = await VesselStockLocationCore.InitAsync(cylinder.LatestVesselStockLocation_GuidList.First(), cylinder.VesselStock_GuidList.First(), GTO);
            if (IsStoreStock(location))
            {
                return AppResources.Pages_Stock_StockTitle;
            }

            // Shows the engineer's name when the location has one, otherwise the location's name.
            return string.IsNullOrEmpty(location.VesselStockLocation.EngineerName) ? location.Location.LocationName : location.VesselStockLocation.EngineerName;
        }

        private static string ContentsOf(CylinderGroup cylinder)
        {
            // Commas in the mix list get a following space, so "A,B" becomes "A, B".
            return cylinder == null ? string.Empty
                : $"{AppResources.Gas_Contains}: {VesselContentsHelper.MixListInline(cylinder.VesselStock_GuidList.FirstOrDefault()).Replace(",", ", ")}";
        }

        private static string MinPurityOf(CylinderGroup cylinder)
        {
            return cylinder == null ? string.Empty
                : $"{AppResources.Pages_FGas_Purity} ({AppResources.Gas_Min}): {VesselContentsHelper.MinPurityInline(cylinder.VesselStock_GuidList.FirstOrDefault())} %";
        }

        /// <summary>
        /// Weight/capacity; UpdateLabels adds the change the consolidation makes as a second span.
        /// </summary>
        private static FormattedString WeightOf(CylinderGroup cylinder)
        {
            var weight = new FormattedString();
            // A null cylinder gives an empty FormattedString, not null, so a bound label just goes
            // blank.
            if (cylinder != null)
            {
                weight.Spans.Add(new Span { Text = cylinder.WeightOverview });
            }
            return weight;
        }
    }
}
