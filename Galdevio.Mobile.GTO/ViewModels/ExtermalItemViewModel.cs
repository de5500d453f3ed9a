/*
 * Shows an external job record, held as a dynamic object, as a list of labelled rows, and on the
 * Create command turns it into local customer, location and job records. The constructor copies
 * fields from the dynamic item into KVP rows and builds a multi-line site address. Create looks up
 * each record by its code and reuses it or makes a new one. It links the location to the customer
 * and the job to the location through their local GUIDs, then saves all three and asks for a
 * background sync. Finally it opens the job page and takes the external list and item pages off
 * the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.Locale;

using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class ExtermalItemViewModel : BaseViewModel, IBaseViewModel
    {
        /// <summary>
        /// One display row: a caption, its value text, and the kind of control the row is meant
        /// for.
        /// </summary>
        public class KVP
        {
            public enum ControlType { Label, EntryCellView, Editor }
            public String Label { get; set; }
            public String Text { get; set; }
            public ControlType Type { get; set; }

        }

        #region Services
        IGTO GTO;
        IExternalCommsAccess _externalCommsAccess;
        IEquipmentCore _equipmentCore;
        #endregion

        #region Properties
        List<KVP> items;
        public List<KVP> Items { get => items; set => SetProperty(ref items, value); }
        /// <summary>
        /// Members of this dynamic object are bound at run time, so a member the item lacks fails
        /// only when the constructor or Create reads it.
        /// </summary>
        public dynamic Data { get; set; }
        #endregion

        public ExtermalItemViewModel(dynamic item, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            GTO = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore = equipmentCore;

            Data = item;
            // Joins seven site fields with Environment.NewLine, from location name down to post
            // code; a null field gives an empty line, because interpolation formats null as empty.
            String a = $"{item.LocationName}{Environment.NewLine}{item.SiteStreet1}{Environment.NewLine}{item.SiteStreet2}{Environment.NewLine}{item.SiteTown}{Environment.NewLine}{item.SiteCounty}{Environment.NewLine}{item.SiteCountry}{Environment.NewLine}{item.SitePostCode}";

            Items = new List<KVP>();
            Items.Add(new KVP { Label = AppResources.Pages_FGas_CreateJobWorkRefLabel, Text = item.JobNumber, Type = KVP.ControlType.EntryCellView });
            Items.Add(new KVP { Label = AppResources.Pages_FGas_CreateJobCustomerLabel, Text = item.CustomerName, Type = KVP.ControlType.EntryCellView });
            // Job description and address are each added twice, once as a Label row and once as an
            // Editor row, with the same text.
            Items.Add(new KVP { Label = AppResources.Pages_FGas_JobJobDescriptionLabel, Text = item.JobDescription, Type = KVP.ControlType.Label });
            Items.Add(new KVP { Label = AppResources.Pages_FGas_JobJobDescriptionLabel, Text = item.JobDescription, Type = KVP.ControlType.Editor });
            Items.Add(new KVP { Label = AppResources.Pages_Customer_LocationContectAddressSection, Text = $"{a}", Type = KVP.ControlType.Label });
            Items.Add(new KVP { Label = AppResources.Pages_Customer_LocationContectAddressSection, Text = $"{a}", Type = KVP.ControlType.Editor });

            // Calling ToString through dynamic binding throws if JobNumber is null.
            Title = item.JobNumber.ToString();
        }

        #region Methods

        public async Task InitModels()
        {
        }

        public void Unsubscribe()
        {
        }
        #endregion

        #region Commands
        ICommand _create;
        public ICommand Create
        {
            // Built on first read and cached in _create, so every later read returns the same
            // Command.
            get => _create ?? (_create = new Command(async () =>
            {
                try
                {
                    IsBusy = true;

                    var engineer = GTO.Database.Get<EngineerData>(x => !x.Deleted);

                    // The value is cast to a string local because a lambda turned into an
                    // expression tree may not contain a dynamic operation.
                    var accountCode = (string)Data.CustomerAccount;
                    var customers = GTO.Database.GetList<EndCustomer>(x => !x.Deleted && x.AccountCode == accountCode);



                    // Only the first matching customer is used. An existing customer has only its
                    // name refreshed; its account code and type are left as they are.
                    var customer = customers.FirstOrDefault();
                    if (customer == null)
                    {
                        customer = new EndCustomer
                        {
                            CustomerName = Data.CustomerName,
                            AccountCode = Data.CustomerAccount,
                            AccountType = Convert.ToInt32(Data.CustomerAccountType),
                            LocalGuid = Guid.NewGuid(),
                            ClientCustomerKey = engineer.ClientCustomerKey
                        };
                    }
                    else
                    {
                        customer.CustomerName = Data.CustomerName;
                    }


                    var locationCode = (string)Data.LocationCode;
                    // The location is matched by store code and owning customer GUID together. For
                    // a customer just created here the GUID is new, so no location matches and a
                    // fresh one is built.
                    var location = GTO.Database.GetList<Location>(x => !x.Deleted && x.StoreCode == locationCode && x.EndCustomer_Guid.Equals(customer.LocalGuid)).FirstOrDefault();
                    if (location == null)
                    {
                        location = new Location
                        {
                            LocationName = Data.LocationName,
                            StoreCode = Data.LocationCode,
                            Street1 = Data.SiteStreet1,
                            Street2 = Data.SiteStreet2,
                            Town = Data.SiteTown,
                            County = Data.SiteCounty,
                            Country = Data.SiteCountry,
                            PostCode = Data.SitePostCode,
                            LocalGuid = Guid.NewGuid(),
                            EndCustomer_Guid = customer.LocalGuid
                        };
                    }
                    else
                    {
                        location.LocationName = Data.LocationName;
                        location.StoreCode = Data.LocationCode;
                        location.Street1 = Data.SiteStreet1;
                        location.Street2 = Data.SiteStreet2;
                        location.Town = Data.SiteTown;
                        location.County = Data.SiteCounty;
                        location.Country = Data.SiteCountry;
                        location.PostCode = Data.SitePostCode;
                    }


                    var jobCode = (string)Data.JobNumber;
                    // The job is matched by work order number alone. A job that already exists is
                    // reused unchanged, so its description and Location_Guid are not updated from
                    // Data.
                    var job = GTO.Database.GetList<ClientRefrigerantJob>(x => !x.Deleted && x.ClientWorkOrderNumber == jobCode).FirstOrDefault();
                    if (job == null)
                    {
                        job = new ClientRefrigerantJob
                        {
                            ClientWorkOrderNumber = Data.JobNumber,
                            JobTypeKey = Convert.ToInt32(Data.JobTypeKey),
                            JobDescription = Data.JobDescription,
                            LocalGuid = Guid.NewGuid(),
                            Location_Guid = location.LocalGuid
                        };
                    }

                    // Every GUID is assigned before these calls, so the links between the three
                    // records are already set whatever order they are saved in.
                    GTO.Database.Save(customer);
                    GTO.Database.Save(location);
                    GTO.Database.Save(job);

                    GTO.Sync.Background.InvokeSyncIfAutoSyncEnabled();

                    // The tab page gets the job and location GUIDs so it can load the records just
                    // saved.
                    JobViewTabbed view = new JobViewTabbed($"{AppResources.Pages_FGas_JobTitle} : { job.ClientWorkOrderNumber}", job.LocalGuid, job.Location_Guid, GTO, _externalCommsAccess, _equipmentCore);
                    await Navigation.PushAsync(view);
                    // Only the first ExternalListView and first ExternalItemView in the stack are
                    // removed, after the push. Back then skips them and returns to the page before
                    // the list.
                    var pListView = Navigation.NavigationStack.FirstOrDefault(p => p is ExternalListView);
                    if (pListView != null)
                        Navigation.RemovePage(pListView);

                    var pExteranView = Navigation.NavigationStack.FirstOrDefault(p => p is ExternalItemView);
                    if (pExteranView != null)
                        Navigation.RemovePage(pExteranView);

                    IsBusy = false;
                }
                catch (Exception)
                {
                    // Rethrows the caught exception unchanged, keeping its original stack trace.
                    throw;
                }
            }));
        }
        #endregion
    }
}
