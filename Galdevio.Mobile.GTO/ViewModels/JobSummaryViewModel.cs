/*
 * Builds a read-only summary of one job. InitModels picks the weight unit from the engineer data,
 * loads the job through JobCore, then builds the gas rows per product and direction followed by
 * the cylinder rows. SummaryHtml turns the same Items into HTML tables grouped by section.
 * SendEmail asks for an address, checks it, sends that HTML through the sync service and shows the
 * text it returns. SummaryHtml needs InitModels to have set Job first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The job summary tab of JobViewTabbed: the job's details, the gas recovered and charged per product, the cylinders
    /// left on site and those collected from it; e-mailed through the back-end (SyncService.SendEmailFromServer, GTOJobSummary).
    /// </summary>
    public class JobSummaryViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>A summary row; its Type picks the row template (PayloadItemTemplateSelector).</summary>
        public class KVP
        {
            /// <summary>
            /// SummaryHtml groups the rows into sections by this type, in a fixed order.
            /// </summary>
            public enum ControlType
            {
                /// <summary>Gas recovered from or charged into the job's equipment, per product.</summary>
                RECOVERY_SUMMARY,
                /// <summary>A cylinder left on site (sold, transferred, given in exchange).</summary>
                CYLINDER_DEPOSITS,
                /// <summary>A cylinder collected from site (collect or pickup on site).</summary>
                BUYBACK
            }

            public string Label { get; set; }
            public string Text { get; set; }
            public ControlType Type { get; set; }
        }

        /// <summary>
        /// Cylinder rows whose stock location type key is in this set count as collected and are
        /// listed after the other cylinder rows.
        /// </summary>
        private static readonly int[] CollectedLocationTypeKeys = { 12, 13 };

        private readonly Guid _jobGuid;
        private readonly Guid _locationGuid;
        private readonly IGTO GTO;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IEquipmentCore _equipmentCore;

        private JobCore job;
        private List<KVP> items = new List<KVP>();
        /// <summary>
        /// Empty until InitModels picks the unit; the gas row text uses it, so it must be set
        /// before those rows are built.
        /// </summary>
        private string unit = string.Empty;
        private ICommand _sendEmail;

        public JobSummaryViewModel(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            _jobGuid = jobGuid;
            _locationGuid = locationGuid;
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;
        }

        public JobCore Job { get => job; set => SetProperty(ref job, value); }

        /// <summary>
        /// HasItems is computed from Items, so its change is raised together with it.
        /// </summary>
        public List<KVP> Items { get => items; set { SetProperty(ref items, value); OnPropertyChanged(nameof(HasItems)); } }

        public bool HasItems => Items?.Count > 0;

        public string Unit { get => unit; set => SetProperty(ref unit, value); }

        /// <summary>
        /// Empty when the job or its date is missing.
        /// </summary>
        public string DateOnSite => FormatDate(Job?.Job.DateOnSiteUTC);

        /// <summary>
        /// The completion date is shown only when the job is flagged completed.
        /// </summary>
        public string DateCompleted => Job?.Job.Completed == true ? FormatDate(Job.Job.DateCompletedUTC) : string.Empty;

        public async Task InitModels()
        {
            IsBusy = true;

            var engineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
            // A region key of 4 shows pounds; any other key, or no engineer data at all, shows
            // kilos.
            Unit = engineerData?.GaldevioRegionKey == 4 ? AppResources.Unit_Pound : AppResources.Unit_Kilo;

            Job = await JobCore.InitAsync(_jobGuid, _locationGuid, GTO, _externalCommsAccess, _equipmentCore, true);
            // DateOnSite and DateCompleted read Job, so their changes are raised once Job is
            // loaded.
            OnPropertyChanged(nameof(DateOnSite));
            OnPropertyChanged(nameof(DateCompleted));

            // Gas rows come first, then cylinder rows; Unit is already set at this point, as the
            // gas row text needs.
            Items = GasUsageRows().Concat(CylinderRows()).ToList();

            IsBusy = false;
        }

        public void Unsubscribe()
        {
        }

        private IEnumerable<KVP> GasUsageRows()
        {
            var products = GTO.Database.GetList<Product>();
            var directions = GTO.Database.GetList<InOut>();

            // Only usage tied to an equipment counts. Amounts are summed per product and
            // direction, rounded to two decimals, and ordered by product name and then by
            // direction key. For example, amounts of 1.234 and 2.5 for the same pair give one row
            // reading 3.73 followed by the unit.
            return GTO.Database.GetList<VesselUsage>(x => !x.Deleted && x.ClientRefrigerantJob_Guid.Equals(_jobGuid))
                .Where(x => !Guid.Empty.Equals(x.Equipment_Guid))
                .GroupBy(x => new { x.ProductKey, x.InOutKey })
                .OrderBy(x => products.FirstOrDefault(p => p.ServerID == x.Key.ProductKey)?.ProductName)
                .ThenBy(x => x.Key.InOutKey)
                .Select(x => new KVP
                {
                    Label = $"{products.FirstOrDefault(p => p.ServerID == x.Key.ProductKey)?.ProductName} ({directions.FirstOrDefault(d => d.ServerID == x.Key.InOutKey)?.InOutName})",
                    Text = $"{Math.Round(x.Sum(u => u.Amount), 2)} {Unit}",
                    Type = KVP.ControlType.RECOVERY_SUMMARY
                })
                .ToList();
        }

        private IEnumerable<KVP> CylinderRows()
        {
            var locationTypes = GTO.Database.GetList<VesselStockLocationType>();

            // Each live job-cylinder link is followed to its stock location and then to its stock;
            // a link whose location or stock is missing or deleted is dropped.
            return GTO.Database.GetList<JobLinkVessel>(x => !x.Deleted && x.ClientRefrigerantJob_Guid.Equals(_jobGuid))
                .Select(link => GTO.Database.Get<VesselStockLocation>(x => !x.Deleted && x.LocalGuid.Equals(link.VesselStockLocation_Guid)))
                .Where(stockLocation => stockLocation != null)
                .Select(stockLocation => new
                {
                    Location = stockLocation,
                    Stock = GTO.Database.Get<VesselStock>(x => x.LocalGuid.Equals(stockLocation.VesselStock_Guid))
                })
                .Where(x => x.Stock != null && !x.Stock.Deleted)
                .OrderBy(x => CollectedLocationTypeKeys.Contains(x.Location.VesselStockLocationTypeKey))
                .ThenBy(x => x.Stock.CylinderNumber)
                .Select(x => new KVP
                {
                    Label = x.Stock.CylinderNumber,
                    Text = locationTypes.FirstOrDefault(t => t.ServerID == x.Location.VesselStockLocationTypeKey)?.VesselStockLocationTypeName ?? string.Empty,
                    Type = CollectedLocationTypeKeys.Contains(x.Location.VesselStockLocationTypeKey) ? KVP.ControlType.BUYBACK : KVP.ControlType.CYLINDER_DEPOSITS
                })
                .ToList();
        }

        private static string FormatDate(DateTime? utc)
        {
            // No date, or a year of 1900 or earlier, shows nothing.
            if (utc == null || utc.Value.Year <= 1900)
            {
                return string.Empty;
            }

            // The stored value is taken as UTC whatever its Kind, then shown in the device's local
            // time.
            return DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc).ToLocalTime().ToString("dd-MMM-yyyy HH:mm");
        }

        public static bool IsEmailAddress(string text) =>
            !string.IsNullOrWhiteSpace(text) && Regex.IsMatch(text.Trim(), @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");

        /// <summary>The summary as the HTML body of the e-mail.</summary>
        public string SummaryHtml()
        {
            // Every label and value is HTML-encoded, and null becomes empty.
            string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
            string Row(string label, string text) => $"<tr><td>{Encode(label)}</td><td>{Encode(text)}</td></tr>";

            var html = new StringBuilder();
            html.Append($"<h2>{Encode(AppResources.Pages_JobSummary)}: {Encode(Job.Job.ClientWorkOrderNumber)}</h2>");
            html.Append("<table>");
            html.Append(Row(AppResources.Pages_FGas_JobWorkNoLabel, Job.Job.ClientWorkOrderNumber));
            html.Append(Row(AppResources.Pages_FGas_CreateJobCustomerLabel, Job.Location?.Customer?.Customer?.CustomerName));
            html.Append(Row(AppResources.Pages_FGas_CreateJobSiteLabel, Job.Location?.Location?.LocationName));
            html.Append(Row(AppResources.Pages_FGas_CreateJobJobTypeLabel, Job.JobTypeAndDescription));
            html.Append(Row(AppResources.Pages_StartDate, DateOnSite));
            html.Append(Row(AppResources.Pages_EndDate, DateCompleted));
            html.Append(Row(AppResources.Pages_FGas_JobCommentsLabel, Job.Job.Comments));
            html.Append("</table>");

            // The sections appear in this fixed order, and a section with no rows is left out
            // entirely.
            var sections = new[]
            {
                (Type: KVP.ControlType.RECOVERY_SUMMARY, Title: AppResources.Pages_FGas_GasUsageGasUsageSection),
                (Type: KVP.ControlType.CYLINDER_DEPOSITS, Title: AppResources.Pages_Job_StockMovement),
                (Type: KVP.ControlType.BUYBACK, Title: AppResources.App_ActionSheet_Collect)
            };
            foreach (var section in sections)
            {
                var rows = Items.Where(x => x.Type == section.Type).ToList();
                if (rows.Count == 0)
                {
                    continue;
                }

                html.Append($"<h3>{Encode(section.Title)}</h3><table>");
                rows.ForEach(x => html.Append(Row(x.Label, x.Text)));
                html.Append("</table>");
            }

            return html.ToString();
        }

        public ICommand SendEmail => _sendEmail ?? (_sendEmail = new Command(async () =>
        {
            if (Job == null)
            {
                return;
            }

            // Null means the prompt was cancelled; an empty entry instead fails the address check
            // below.
            var to = await Application.Current.MainPage.DisplayPromptAsync(AppResources.Pages_JobSummary, "E-mail", AppResources.App_Send, AppResources.App_Alert_Cancel, keyboard: Keyboard.Email);
            if (to == null)
            {
                return;
            }

            if (!IsEmailAddress(to))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Pages_JobSummary, AppResources.App_InvalidEmail, AppResources.App_Alert_OK);
                return;
            }

            IsBusy = true;
            // The body is the HTML built from the current Items, and the sync service's returned
            // text is shown to the person whatever it says.
            var result = await GTO.Sync.SendEmailFromServer(to.Trim(), $"{AppResources.Pages_JobSummary} : {Job.Job.ClientWorkOrderNumber}", SummaryHtml());
            IsBusy = false;

            await Application.Current.MainPage.DisplayAlert(AppResources.Pages_JobSummary, result, AppResources.App_Alert_OK);
        }));
    }
}
