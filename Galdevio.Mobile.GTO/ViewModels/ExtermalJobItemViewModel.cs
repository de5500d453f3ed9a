/*
 * Shows a job received from an external source as label and text rows, and its Create command
 * turns that job into local records. The constructor flattens the job into Items and sets the page
 * title. Create finds or builds, in turn, the end customer, the location, the refrigerant job, and
 * one equipment record and job link per asset, matching each by its external keys. It then saves
 * them, requests a sync and opens the job screen. InitModels must have finished before Create runs
 * for a customer not yet stored, because that path reads MyLogonData.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Views.FGas;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ExtermalJobItemViewModel: BaseViewModel, IBaseViewModel
    {
        private readonly IGTO GTO;
        private readonly IExternalCommsAccess _externalCommsAccess;
        private readonly IEquipmentCore _equipmentCore;
        /// <summary>
        /// One display row: a caption, its value and the kind of control meant to show it.
        /// </summary>
        public class KVP
        {
            public string Label { get; set; }
            public string Text { get; set; }
            public ControlType Type { get; set; }

            public enum ControlType
            {
                Label,
                EntryCellView,
                Editor
            }
        }

        ILogonData myLogonData;
        public ILogonData MyLogonData { get { return myLogonData; } set { SetProperty(ref myLogonData, value); } }

        /// <summary>
        /// Loads the active logon record that Create reads for the company key of a newly built
        /// customer.
        /// </summary>
        public async Task InitModels()
        {
            MyLogonData = await GTO.LogonDatabase.GetActiveItemAsync();
        }

        List<KVP> items;
        public List<KVP> Items
        {
            get { return items; }
            set { SetProperty(ref items, value); }
        }

        public ExternalCommsJob ExternalJob { get; set; }

        public void Unsubscribe()
        {
            
        }

        public ExtermalJobItemViewModel(ExternalCommsJob item, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            try
            {
                ExternalJob = item;
                GTO = gTO;
                _externalCommsAccess = externalCommsAccess;
                _equipmentCore = equipmentCore;

                // Joins the seven address fields with one newline between each. A null field
                // becomes an empty line, since string.Format writes null arguments as empty text.
                // For example, SiteName "Depot", Street1 "1 High St" and Street2 null give
                // "Depot", "1 High St" and then a blank line.
                string address = string.Format("{1}{0}" +
                                               "{2}{0}" +
                                               "{3}{0}" +
                                               "{4}{0}" +
                                               "{5}{0}" +
                                               "{6}{0}" +
                                               "{7}",
                                               Environment.NewLine,
                                               ExternalJob.SiteName,
                                               ExternalJob.Street1,
                                               ExternalJob.Street2,
                                               ExternalJob.Town,
                                               ExternalJob.County,
                                               ExternalJob.Country,
                                               ExternalJob.PostCode);

                // Six fixed rows come before any asset rows. Description and address each appear
                // twice with the same caption, once as Label and once as Editor.
                Items = new List<KVP>
                {
                    new KVP { Label = "Job", Text = ExternalJob.ID, Type = KVP.ControlType.EntryCellView },
                    new KVP { Label = AppResources.Pages_FGas_CreateJobCustomerLabel, Text = ExternalJob.CustomerName, Type = KVP.ControlType.EntryCellView },
                    new KVP { Label = AppResources.Pages_FGas_JobJobDescriptionLabel, Text = ExternalJob.Description, Type = KVP.ControlType.Label },
                    new KVP { Label = AppResources.Pages_FGas_JobJobDescriptionLabel, Text = ExternalJob.Description, Type = KVP.ControlType.Editor },
                    new KVP { Label = AppResources.Pages_Customer_LocationContectAddressSection, Text = address, Type = KVP.ControlType.Label },
                    new KVP { Label = AppResources.Pages_Customer_LocationContectAddressSection, Text = address, Type = KVP.ControlType.Editor }
                };

                // Treats null Assets like an empty list, so no asset rows are added.
                if ((ExternalJob.Assets?.Count() ?? 0) > 0)
                {
                    foreach (var asset in ExternalJob.Assets)
                    {
                        Items.Add(new KVP { Label = "Asset", Text = asset.EquipmentName.ToString(), Type = KVP.ControlType.EntryCellView });
                    }
                }

                // The page title is the external job ID, which also appears in the first row.
                Title = ExternalJob.ID;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        ICommand _create;
        /// <summary>
        /// The command is built on first access and cached in _create, so every read returns the
        /// same instance.
        /// </summary>
        public ICommand Create => 
            _create ?? (_create = new Command(async () =>
        {
            try
            {
                IsBusy = true;
                // The first non-deleted engineer record supplies ClientCustomerKey when a new
                // customer has to be built.
                var engineerData = GTO.Database.Get<EngineerData>(x => x.Deleted == false);
                var accountCode = ExternalJob.CustomerID.ToString();
                // Customers are matched by account code, which is the external CustomerID as text.
                // When several match, only the first is used.
                var customers = GTO.Database.GetList<EndCustomer>(x => x.Deleted == false && x.AccountCode == accountCode);
                var customer = customers.FirstOrDefault();
            
                // A new customer gets a fresh LocalGuid, which the location filter below and any
                // new location's EndCustomer_Guid rely on. An existing customer only has its name
                // refreshed.
                if(customer == null)
                {
                    customer = new EndCustomer
                    {
                        CustomerName = ExternalJob.CustomerName,
                        AccountCode = ExternalJob.CustomerID.ToString(),
                        AccountType = ExternalJob.AccountType,
                        LocalGuid = Guid.NewGuid(),
                        ClientCustomerKey = engineerData.ClientCustomerKey,
                        EnterpriseCompanyKey = MyLogonData.ExternalCompanyKey
                    };
                }
                else
                {
                    customer.CustomerName = ExternalJob.CustomerName;
                }

                var locationCode = ExternalJob.SiteID.ToString();
                // The location is matched by store code within this customer only. The same SiteID
                // under another customer therefore yields a separate location.
                var locations = GTO.Database.GetList<Location>(x => x.Deleted == false && x.StoreCode == locationCode && x.EndCustomer_Guid.Equals(customer.LocalGuid));
                var location = locations.FirstOrDefault();
                if(location == null)
                {
                    // Null address and contact fields are stored as empty strings. LocationName is
                    // copied as it is.
                    location = new Location
                    {
                        LocationName = ExternalJob.SiteName,
                        ContactName = ExternalJob.ContactName ?? "",
                        StoreCode = ExternalJob.SiteID.ToString(),
                        Street1 = ExternalJob.Street1 ?? "",
                        Street2 = ExternalJob.Street2 ?? "",
                        Town = ExternalJob.Town ?? "",
                        County = ExternalJob.County ?? "",
                        Country = ExternalJob.Country ?? "",
                        PostCode = ExternalJob.PostCode ?? "",
                        Telephone = ExternalJob.Telephone ?? "",
                        LocalGuid = Guid.NewGuid(),
                        EndCustomer_Guid = customer.LocalGuid
                    };
                }
                else
                {
                    location.LocationName = ExternalJob.SiteName;
                    location.ContactName = ExternalJob.ContactName ?? "";
                    location.Street1 = ExternalJob.Street1 ?? "";
                    location.Street2 = ExternalJob.Street2 ?? "";
                    location.Town = ExternalJob.Town ?? "";
                    location.County = ExternalJob.County ?? "";
                    location.Country = ExternalJob.Country ?? "";
                    location.PostCode = ExternalJob.PostCode ?? "";
                    location.Telephone = ExternalJob.Telephone ?? "";
                }

                // Jobs are matched by work order number alone. A job that already exists is reused
                // as it stands, and its description and type are not updated.
                var jobs = GTO.Database.GetList<ClientRefrigerantJob>(x => x.Deleted == false && x.ClientWorkOrderNumber == ExternalJob.ID);
                var job = jobs.FirstOrDefault();
                if(job == null)
                {
                    // The job type is found by name, ignoring case, and an empty external type is
                    // looked up as "other". When no type matches, the key falls back to 7.
                    var jobtype = GTO.Database.GetList<JobType>().FirstOrDefault(x => x.JobTypeName.Equals(string.IsNullOrEmpty(ExternalJob.JobType) ? "other" : ExternalJob.JobType, StringComparison.OrdinalIgnoreCase));
                    job = new ClientRefrigerantJob
                    {
                        ClientWorkOrderNumber = ExternalJob.ID,
                        JobTypeKey = jobtype?.ServerID ?? 7,
                        JobDescription = ExternalJob.Description,
                        LocalGuid = Guid.NewGuid(),
                        Location_Guid = location.LocalGuid
                    };
                }
            
                // All three records are saved only after they are resolved, so the guids linking
                // job to location and location to customer are already set.
                GTO.Database.Save(customer, isExistingObject: false);
                GTO.Database.Save(location, isExistingObject: false);
                GTO.Database.Save(job, isExistingObject: false);

                if((ExternalJob.Assets?.Count() ?? 0) > 0)
                {
                    foreach (var asset in ExternalJob.Assets)
                    {
                        // Equipment is matched by name within this location, so running Create
                        // again for the same job updates the records instead of duplicating them.
                        var equipmentName = asset.EquipmentName.ToString();
                        var equipment = GTO.Database.Get<Equipment>(x => x.EquipmentName == equipmentName && x.Location_Guid.Equals(location.LocalGuid));
                        if(equipment == null)
                        { 
                            equipment = new Equipment { LocalGuid = Guid.NewGuid() };
                        }
                        // These fields are written whether the equipment is new or found, so the
                        // external data always wins.
                        equipment.EquipmentName = asset.EquipmentName.ToString();
                        equipment.EquipmentCode = asset.EquipmentCode.ToString();
                        equipment.Location_Guid = location.LocalGuid;
                        // Each custom field is the first one whose name matches, ignoring case. A
                        // missing entry or a null CustomFields list gives an empty string.
                        equipment.Make = asset.CustomFields?.Where(x => x.Name.Equals("Make", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value ?? "";
                        equipment.Model = asset.CustomFields?.Where(x => x.Name.Equals("Model", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value ?? "";
                        equipment.Area = asset.CustomFields?.Where(x => x.Name.Equals("Area", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value ?? "";
                        equipment.SerialNumber = asset.CustomFields?.Where(x => x.Name.Equals("Serial Number", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value ?? "";
                    
                        var equipmenttype = GTO.Database.GetList<EquipmentType>().FirstOrDefault(x => x.EquipmentTypeName.Equals(asset.EquipmentType, StringComparison.OrdinalIgnoreCase));
                        var product = GTO.Database.GetList<Product>().FirstOrDefault(x => x.ProductName.Equals(asset.Product, StringComparison.OrdinalIgnoreCase));

                        // An unmatched product gives key 0 and an unmatched equipment type gives
                        // key 43.
                        equipment.ProductKey = product == null ? 0 : product.ServerID;
                        equipment.EquipmentTypeKey = equipmenttype == null ? 43 : equipmenttype.ServerID;

                        // The equipment is saved before the link lookup, and the link uses its
                        // LocalGuid.
                        GTO.Database.Save(equipment, isExistingObject: false);
                        // Looking up the existing equipment and job pair keeps one link per pair
                        // when the same job is created again.
                        var link = GTO.Database.Get<JobEquipmentLink>(x => x.Equipment_Guid.Equals(equipment.LocalGuid) && x.ClientRefrigerantJob_Guid.Equals(job.LocalGuid));
                        if(link == null)
                        {
                            link = new JobEquipmentLink();
                        }
                        link.Equipment_Guid = equipment.LocalGuid;
                        link.ClientRefrigerantJob_Guid = job.LocalGuid;
                        GTO.Database.Save(link, isExistingObject: false);
                    }
                }
            
                // Asks for a background sync once all records are saved. Whether it runs depends
                // on the auto-sync setting.
                GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();

                var jobView = new JobViewTabbed($"{AppResources.Pages_FGas_JobTitle} : {job.ClientWorkOrderNumber}" , job.LocalGuid, job.Location_Guid, GTO, _externalCommsAccess, _equipmentCore);
                // The list and item pages are removed only after the job view is pushed, when
                // neither is the top page any more. Going back from the job view then skips them.
                await Navigation.PushAsync(jobView);
                var extListPage = Navigation.NavigationStack.FirstOrDefault(p => p is Views.Custom.ExternalJobListView);
                if (extListPage != null)
                    Navigation.RemovePage(extListPage);

                // The variable is reused to find and remove the item page in the same way as the
                // list page.
                extListPage = Navigation.NavigationStack.FirstOrDefault(p => p is Views.Custom.ExternalJobItemView);
                if (extListPage != null)
                    Navigation.RemovePage(extListPage);

                IsBusy = false;
            }
            catch(Exception)
            {
                throw;
            }
        }));

    }
}
