/*
 * Wraps a VesselUsage row together with the VesselStock, Product, InOut and equipment core it
 * refers to, for editing a gas usage. InitAsync loads or creates the row and resolves each related
 * record. SetDirection and SetProduct keep the row's keys in step with the chosen objects, and
 * CheckOrReturnErrorMessage writes the typed amount and purity, then validates.
 * CheckOverFillAndReturnMessage warns when inbound gas exceeds the cylinder's capacity, Save
 * writes the row, and ListOfGasUsageQuery supplies the list rows for a job's equipment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// A gas movement in or out of a cylinder (a gas usage on a job's equipment, a collection, an adjustment),
    /// with the cylinder, product, direction and equipment it refers to.
    /// </summary>
    public class VesselUsageCore : BaseModel
    {
        private VesselUsage vesselUsage;
        private VesselStock vesselStock;
        private Product product;
        private InOut direction;
        private IEquipmentCore equipmentCore;
        /// <summary>
        /// Database access used by the over-fill check and by Save.
        /// </summary>
        private readonly IGTO GTO;

        /// <summary>
        /// Private: instances are created only by InitAsync.
        /// </summary>
        private VesselUsageCore(VesselUsage vesselUsage, VesselStock vesselStock, Product product, InOut direction, IEquipmentCore equipmentCore, IGTO gTO)
        {
            GTO = gTO;
            VesselUsage = vesselUsage;
            VesselStock = vesselStock;
            Product = product;
            Direction = direction;
            EquipmentCore = equipmentCore;
        }

        public VesselUsage VesselUsage { get => vesselUsage; set => SetProperty(ref vesselUsage, value); }

        public VesselStock VesselStock { get => vesselStock; set => SetProperty(ref vesselStock, value); }

        public Product Product { get => product; set => SetProperty(ref product, value); }

        public InOut Direction { get => direction; set => SetProperty(ref direction, value); }

        public IEquipmentCore EquipmentCore { get => equipmentCore; set => SetProperty(ref equipmentCore, value); }

        public static async Task<VesselUsageCore> InitAsync(Guid vesselUsage_Guid, string cylinderNumber, IGTO gTO, IEquipmentCore equipmentCore,
            Guid job_Guid = default, Guid equipment_Guid = default, Guid stockGuid = default, int usageType = 1)
        {
            // An unknown GUID yields a new, unsaved row built from the arguments: a null cylinder
            // number becomes empty, and the usage type defaults to 1.
            var usage = gTO.Database.Get<VesselUsage>($" SELECT * FROM VesselUsage WHERE LocalGuid = '{vesselUsage_Guid}' ")
                ?? new VesselUsage
                {
                    LocalGuid = vesselUsage_Guid,
                    CylinderNumber = cylinderNumber ?? string.Empty,
                    ClientRefrigerantJob_Guid = job_Guid,
                    Equipment_Guid = equipment_Guid,
                    VesselStock_Guid = stockGuid,
                    VesselUsageTypeKey = usageType
                };

            // With no stock GUID there is no VesselStock; this skips the over-fill check, and
            // validation leaves VesselStock_Guid unchanged.
            var stock = usage.VesselStock_Guid != Guid.Empty
                ? gTO.Database.Get<VesselStock>($" SELECT * FROM VesselStock WHERE LocalGuid = '{usage.VesselStock_Guid}' ")
                : null;
            // Product and direction are found by matching ServerID against the row's keys.
            var product = gTO.Database.Get<Product>(x => x.ServerID == usage.ProductKey);
            var direction = gTO.Database.Get<InOut>(x => x.ServerID == usage.InOutKey);
            // The equipment is resolved against the job's location; when there is no job row, the
            // location GUID is empty.
            var location_Guid = gTO.Database.Get<ClientRefrigerantJob>(x => x.LocalGuid == usage.ClientRefrigerantJob_Guid)?.Location_Guid ?? Guid.Empty;
            // equipmentCore serves as a factory: the core returned by its InitAsync is the one
            // kept here. Passing null skips the equipment.
            var equipment = equipmentCore == null ? null : await equipmentCore.InitAsync(usage.Equipment_Guid, location_Guid, gTO);

            return new VesselUsageCore(usage, stock, product, direction, equipment, gTO);
        }

        public async Task SetDirection(InOut inOut)
        {
            // A null direction clears Direction and sets InOutKey to 0.
            Direction = inOut;
            VesselUsage.InOutKey = inOut?.ServerID ?? 0;
            await Task.CompletedTask;
        }

        public async Task SetProduct(Product selectedProduct)
        {
            // A null product clears Product and sets ProductKey to 0.
            Product = selectedProduct;
            VesselUsage.ProductKey = selectedProduct?.ServerID ?? 0;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Takes the amount and purity as typed; returns why the usage can't be saved, or empty.
        /// </summary>
        public async Task<string> CheckOrReturnErrorMessage(string amount, string purity)
        {
            // Blank input counts as 0. Parsing uses App.CultureInfo with NumberStyles.Any, so
            // "2.5" reads as 2.5 under a culture whose decimal separator is ".".
            if (!double.TryParse(string.IsNullOrWhiteSpace(amount) ? "0" : amount, NumberStyles.Any, App.CultureInfo, out var parsedAmount))
            {
                return AppResources.Pages_FGas_GasUsageInvalidAmountWarningText;
            }

            // Nothing is written to the row unless both values parse.
            if (!double.TryParse(string.IsNullOrWhiteSpace(purity) ? "0" : purity, NumberStyles.Any, App.CultureInfo, out var parsedPurity))
            {
                return string.Format(AppResources.Pages_SomethingIsInvalid, AppResources.Pages_FGas_Purity);
            }

            // Values are stored before validation, so a usage that fails IsValid still holds the
            // typed numbers.
            VesselUsage.Amount = parsedAmount;
            VesselUsage.Purity = parsedPurity;
            if (VesselStock != null)
            {
                VesselUsage.VesselStock_Guid = VesselStock.LocalGuid;
            }

            // The final message comes from the row's own IsValid.
            return await VesselUsage.IsValid();
        }

        /// <summary>
        /// Gas into a cylinder that would take it over its capacity: the warning to show, else no spans.
        /// </summary>
        public async Task<FormattedString> CheckOverFillAndReturnMessage()
        {
            var message = new FormattedString();
            // Only inbound usages (InOutKey 1) on a cylinder with a known, positive capacity are
            // checked; in every other case no spans are returned.
            if (VesselStock == null || VesselStock.Capacity <= 0 || VesselUsage.InOutKey != 1)
            {
                return message;
            }

            // Takes the other non-deleted usages of the same cylinder. This usage is excluded by
            // GUID and added below, so an edited row is not counted twice.
            var contents = GTO.Database.GetList<VesselUsage>(x => x.VesselStock_Guid == VesselStock.LocalGuid && !x.Deleted && x.LocalGuid != VesselUsage.LocalGuid);
            // For example, other usages summing to 7.25 plus this usage's 3 give 10.25; with a
            // capacity of 10, the warning shows the cylinder number and then 10.25/10.
            var after = Math.Round(contents.Sum(x => x.ActualAmount) + VesselUsage.ActualAmount, 2);
            if (after > VesselStock.Capacity)
            {
                message.Spans.Add(new Span { Text = $"{AppResources.Gas_Overfill}: ", FontAttributes = FontAttributes.Bold });
                message.Spans.Add(new Span { Text = $"{VesselStock.CylinderNumber} {after}/{Math.Round(VesselStock.Capacity, 2)}" });
            }

            return await Task.FromResult(message);
        }

        /// <summary>
        /// Writes only the VesselUsage row; the stock, product and equipment records are not saved
        /// here.
        /// </summary>
        public void Save()
        {
            GTO.Database.Save(VesselUsage);
        }

        /// <summary>
        /// Column aliases match GasUsageGroup's properties. The LEFT JOIN with IFNULL gives an
        /// empty product name when no product matches, and only non-deleted rows of that job and
        /// equipment are returned, in LocalID order.
        /// </summary>
        public static string ListOfGasUsageQuery(Guid jobGuid, Guid equipmentGuid) =>
            $@"
                SELECT  VU.LocalGuid AS VesselUsage_Guid,
                        VU.LocalID,
                        VU.ModifiedLocally,
                        IFNULL(P.ProductName, '') AS ProductName,
                        VU.CylinderNumber,
                        VU.InOutKey,
                        VU.Amount,
                        VU.Purity
                FROM VesselUsage VU
                LEFT JOIN Product P ON P.ServerID = VU.ProductKey
                WHERE VU.Deleted = False
                        AND VU.ClientRefrigerantJob_Guid = '{jobGuid}'
                        AND VU.Equipment_Guid = '{equipmentGuid}'
                ORDER BY VU.LocalID
            ";
    }
}
