/*
 * Backs the landing screen: it reads the engineer and permission records from the local database,
 * chooses which feature tiles are visible, mirrors the sync indicator and turns each tile tap into
 * a page push. The constructor starts InitModels without awaiting it, so bindings first see the
 * field defaults and then update as each property is set. Tiles follow a fixed, stock-driven
 * layout for the Drarario customer and permissions and keys for everyone else. InitModels ends by
 * subscribing to sync messages, which Unsubscribe releases, and every command is created once and
 * then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Pages.Web;
using Galdevio.Mobile.GTO.Views;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.GTO.Views.FGas;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.GTO.Views.Customer;
using Galdevio.Mobile.GTO.Views.Logon;
using Galdevio.Mobile.GTO.Views.Settings;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Essentials;
using Launcher = Xamarin.Essentials.Launcher;


namespace Galdevio.Mobile.GTO.ViewModels
{
  public class LandingViewModel : BaseViewModel, ILandingViewModel
  {
    #region private properties

    private EngineerData engineerData;
    private EngineerPermission engineerPermission;
    private IExternalCommsAccess externalComms;
    /// <summary>
    /// These defaults matter because each InitModels branch leaves some flags unset:
    /// ShowFleetManager stays true and ShowReturnView stays false for non-Drarario engineers, and
    /// ShowHelpView stays true for Drarario ones.
    /// </summary>
    private bool showProductInfo = true;
    private bool showJobs;
    private bool showCustomers = true;
    private bool showExternal;
    private bool showConsolidation;
    private bool showRFP;
    private bool showFleetManager = true;
    private bool _isSyncEnabled = true;
    private bool voucherVisible;
    /// <summary>
    /// Black until InitModels copies the colour from the sync status.
    /// </summary>
    private string _SyncColor = "#000000";
    private string _syncCounter = "0";
    private bool _autoSyncOff;
    private bool showFleetView;
    private bool showReturnView;
    private bool showHelpView = true;
    private bool showIndirectPhotoUploadView;
    private bool showGalleryView;
    private bool syncenabled;
    
    /// <summary>
    /// Service hub supplying the database, the sync engine and the logon store; it is also passed
    /// on to most of the pages the commands open.
    /// </summary>
    private readonly IGTO GTO;
    private readonly IExternalCommsAccess _externalCommsAccess;
    private readonly IEquipmentCore _equipmentCore;
    #endregion

    #region public properties

    public EngineerData EngineerData
    {
      get => engineerData;
      set => SetProperty(ref engineerData, value);
    }

    public EngineerPermission EngineerPermission
    {
      get => engineerPermission;
      set => SetProperty(ref engineerPermission, value);
    }

    public IExternalCommsAccess ExternalComms
    {
      get => externalComms;
      set => SetProperty(ref externalComms, value);
    }

    public bool ShowProductInfo
    {
      get => showProductInfo;
      set => SetProperty(ref showProductInfo, value);
    }

    public bool ShowJobs
    {
      get => showJobs;
      set => SetProperty(ref showJobs, value);
    }

    public bool ShowCustomers
    {
      get => showCustomers;
      set => SetProperty(ref showCustomers, value);
    }

    public bool ShowExternal
    {
      get => showExternal;
      set => SetProperty(ref showExternal, value);
    }

    public bool ShowConsolidation
    {
      get => showConsolidation;
      set => SetProperty(ref showConsolidation, value);
    }

    public bool ShowRFP
    {
      get => showRFP;
      set => SetProperty(ref showRFP, value);
    }

    public bool ShowFleetManager
    {
      get => showFleetManager;
      set => SetProperty(ref showFleetManager, value);
    }

    public bool IsSyncEnabled
    {
      get => _isSyncEnabled;
      set => SetProperty(ref _isSyncEnabled, value);
    }

    public bool VoucherVisible
    {
      get => voucherVisible;
      set => SetProperty(ref voucherVisible, value);
    }

    public string SyncColor
    {
      get => _SyncColor;
      set => SetProperty(ref _SyncColor, value);
    }

    public string SyncCounter
    {
      get => _syncCounter;
      set => SetProperty(ref _syncCounter, value);
    }

    public bool AutoSyncOff
    {
      get => _autoSyncOff;
      set => SetProperty(ref _autoSyncOff, value);
    }

    public bool ShowFleetView
    {
      get => showFleetView;
      set => SetProperty(ref showFleetView, value);
    }

    public bool ShowReturnView
    {
      get => showReturnView;
      set => SetProperty(ref showReturnView, value);
    }

    public bool ShowHelpView
    {
      get => showHelpView;
      set => SetProperty(ref showHelpView, value);
    }

    public bool ShowIndirectPhotoUploadView
    {
      get => showIndirectPhotoUploadView;
      set => SetProperty(ref showIndirectPhotoUploadView, value);
    }

    public bool ShowGalleryView
    {
      get => showGalleryView;
      set => SetProperty(ref showGalleryView, value);
    }

    public bool SyncEnabled
    {
      get => syncenabled;
      set => SetProperty(ref syncenabled, value);
    }

    public INavigation NavigationService { get; set; }

    #endregion
    
    /// <summary>
    /// The init task is not awaited, so the view model can be used straight away and its flags
    /// change later as InitModels proceeds.
    /// </summary>
    public LandingViewModel(IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
    {
      GTO = gTO;
      _externalCommsAccess = externalCommsAccess;
      _equipmentCore = equipmentCore;
      InitModels().SafeFireAndForget(false);
      
    }
    
    /// <summary>
    /// Removes both subscriptions made at the end of InitModels. The keys and the SyncStatus/string
    /// type pair must match the ones used there, or the handlers stay registered.
    /// </summary>
    public void Unsubscribe()
    {
      MessagingCenter.Unsubscribe<SyncStatus, string>(this, "SyncEvent");
      MessagingCenter.Unsubscribe<SyncStatus, string>(this, "ItemCount");
    }

    /// <summary>
    /// Loads in a fixed order: engineer and permission records, then external comms, then
    /// visibility flags, sync state, list-group mode and finally the sync subscriptions. The
    /// visibility logic reads EngineerData, EngineerPermission and ExternalComms, so those have to
    /// be loaded first.
    /// </summary>
    public async Task InitModels()
    {
      // Reads the non-deleted record of each type from the local database.
      EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
      EngineerPermission = GTO.Database.Get<EngineerPermission>(x => !x.Deleted);

      // Awaited before the flags are set because the non-Drarario branch asks it whether external
      // comms data is available.
      ExternalComms = await _externalCommsAccess.InitAsync(GTO);

      if (EngineerData.GaldeVioCustomerKey == (int)CustomerType.Drarario)
      {
        // Drarario tiles depend on stock purchase types. For example, DIRECT rows with no INDIRECT
        // rows show the return view and hide indirect photo upload.
        var hasDirectItems =
          GTO.Database
            .GetList<VesselStockExtra>(x => x.PurchaseType == "DIRECT").Any();
        var hasIndirectItems =
          GTO.Database
            .GetList<VesselStockExtra>(x => x.PurchaseType == "INDIRECT").Any();

        // Fleet and gallery are shown and every other engineering tile is hidden for this
        // customer; ShowHelpView is not touched and keeps its current value.
        ShowFleetView = true;
        ShowReturnView = hasDirectItems;
        ShowProductInfo = false;
        ShowJobs = false;
        ShowCustomers = false;
        ShowExternal = false;
        ShowConsolidation = false;
        ShowRFP = false;
        VoucherVisible = false;
        ShowFleetManager = false;
        ShowIndirectPhotoUploadView = hasIndirectItems;
        ShowGalleryView = true;
      }
      else
      {
        // Other customers get tiles from their permissions. Customer key 27 alone enables
        // consolidation and RFP. Vouchers need region key 2 plus the voucher permission, so region
        // 1 with the permission still hides them.
        ShowProductInfo = EngineerPermission.ShowGWP;
        ShowJobs = EngineerPermission.ShowJob;
        ShowCustomers = EngineerPermission.ShowCustomer;
        ShowExternal = ExternalComms.IsCommsDataAvailable();
        ShowConsolidation = EngineerData.GaldeVioCustomerKey == 27;
        ShowRFP = EngineerData.GaldeVioCustomerKey == 27;
        VoucherVisible = EngineerData.GaldevioRegionKey == 2 && EngineerPermission.ShowVoucher;
        ShowHelpView = true;
        // ShowFleetManager and ShowReturnView are not set on this branch, so they keep their
        // existing values (true and false by default).
        ShowFleetView = false;
        ShowIndirectPhotoUploadView = false;
        ShowGalleryView = false;
      }
      
      // Seeds the indicator from the current status so the screen is right before any sync message
      // arrives. SyncEnabled becomes true only once a sync has recorded a status.
      SyncColor = GTO.Sync.Status.SyncColorHex;
      SyncCounter = GTO.Sync.Status.ItemCountRounded;
      SyncEnabled = GTO.Sync.Status.LastSyncStatus.HasValue;


      // Without an active logon record, the app-wide list group collapse mode is left unchanged.
      var logininfo = await GTO.LogonDatabase.GetActiveItemAsync();
      if (logininfo != null)
      {
          App.CurrentListGroupCollapseMode = logininfo.ListGroupMode;
      }

      // Each handler posts its updates to the main thread, so bound properties change there
      // whatever thread sends the message.
      MessagingCenter.Subscribe<SyncStatus, string>(this, "SyncEvent", (item, colorString) =>
      {
        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
        {
          SyncEnabled = item.LastSyncStatus.HasValue;
          SyncColor = colorString;
        });
      });

      // Only the counter text is updated; the SyncStatus sender is ignored here.
      MessagingCenter.Subscribe<SyncStatus, string>(this, "ItemCount", (item, count) =>
      {
        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
        {
          SyncCounter = count;
        });
      });
    }

    #region commands
    /// <summary>
    /// Each command is built on first access and cached in its backing field, so bindings always
    /// get the same instance.
    /// </summary>
    public ICommand OpenConsolidation =>
      _openConsolidation ?? (_openConsolidation = new Command(async () =>
      {
        // global:: is needed because the GTO field hides the GTO class name inside this type. When
        // the device is offline, the tap only shows an alert and pushes nothing.
        if (global::Galdevio.Mobile.GTO.GTO.IsConnected())
          await Navigation.PushAsync(new ConsolidationView(GTO, _externalCommsAccess, _equipmentCore));
        else
        {
          await Application.Current.MainPage.DisplayAlert("Alert",
            "This features is available in online mode. Please try to connect your device to internet.",
            AppResources.App_Alert_OK);
        }
      }));

    public ICommand SettingsItem =>
      _settingsItem ?? (_settingsItem = new Command(async () =>
      {
          await Navigation.PushAsync(new SettingsView());
      }));

    public ICommand OpenProductInfo =>
      _openProductInfo ?? (_openProductInfo = new Command(async () => { await Navigation.PushAsync(new ProductView(GTO)); }));

    public ICommand OpenJobs =>
      _openJobs ?? (_openJobs = new Command(async () =>
      {
        await Navigation.PushAsync(new JobListView(AppResources.Pages_FGas_JobListTitle, GTO, _externalCommsAccess, _equipmentCore));
      }));

    public ICommand OpenVoucher =>
      _openVoucher ?? (_openVoucher = new Command(async () =>
      {
        await Navigation.PushAsync(new VoucherListView("Voucher List", GTO));
      }));

    public ICommand OpenHelp => _openHelp ?? (_openHelp = new Command(async () =>
    {
      // Drarario engineers get the manual link opened by the system's launcher; everyone else gets
      // the in-app web page at the root URL.
      if (EngineerData.GaldeVioCustomerKey == (int)CustomerType.Drarario)
      {
        await Launcher.TryOpenAsync(new Uri(global::Galdevio.Mobile.GTO.GTO.DrararioMobileManualGuideUri));
      }
      else
      {
        await Navigation.PushAsync(new Web(WebUrl.Root, GTO));
      }
    }));


    public ICommand OpenCustomers =>
      _openCustomers ?? (_openCustomers = new Command(async () =>
      {
          await Navigation.PushAsync(new CustomerListView(AppResources.Pages_Customer_Customer_CustomerListTitle, GTO, _externalCommsAccess, _equipmentCore, false, null, false));
      }));

    public ICommand OpenExternal =>
      _openExternal ?? (_openExternal = new Command(async () =>
      {
        // The page title is the custom name of the first matching external comms model, falling
        // back to "Custom" when there is no match or its name is null.
        var title = GTO.Database.GetList<ExternalCommsModel>(m => m.ModelTypeKey == 5 && m.ActionType == 1)?.FirstOrDefault()?.CustomName ?? "Custom";
        // Because of the null-conditional access, a missing ExternalComms, Auth or Base leads to
        // the plain external list rather than the OAuth2 job list.
        if (ExternalComms?.Auth?.Base?.OAuthTypeKey == (int)OAuthTypeDefinition.OAuth2)
        {
          await Navigation.PushAsync(new ExternalJobListView(title, GTO, _externalCommsAccess, _equipmentCore));
        }
        else
        {
          await Navigation.PushAsync(new ExternalListView(title, GTO, _externalCommsAccess, _equipmentCore));
        }
        
      }));

    public ICommand OpenFleetManager =>
      _openFleetManager ?? (_openFleetManager = new Command(async () =>
      {
        await Navigation.PushAsync(new CFMView2(AppResources.Pages_Stock_CFMTitle, GTO, _externalCommsAccess, _equipmentCore));
      }));

    public ICommand TriggerSync => _triggerSync ?? (_triggerSync = new Command(async () =>
    {
      try
      {
        // Does nothing until a previous sync has recorded a status. IsSyncEnabled is cleared for
        // the duration of the full load and set again when it finishes.
        if (GTO.Sync.Status.LastSyncStatus.HasValue)
        {
          IsSyncEnabled = false;
          await GTO.Sync.FullLoad(false);
          IsSyncEnabled = true;
        }
      }
      catch (Exception)
      {
        // Re-enables the trigger and reports a generic error through the OnError message; the
        // original exception is not passed on.
        IsSyncEnabled = true;
        MessagingCenter.Send<object, Exception>(this, "OnError", new Exception("Failed updating static data"));
      }
    }));

    public ICommand LogoutItem =>
      _logoutItem ?? (_logoutItem = new Command(async () =>
      {
        // Logs out only after the user confirms the prompt.
        if (await Application.Current.MainPage.DisplayAlert(AppResources.App_Logout,
          AppResources.Pages_FGas_CreateJobPromptTitle, AppResources.App_Alert_OK, AppResources.App_Alert_Cancel))
        {
          // Stops the background service with resetToken set to true before the screen changes.
          GTO.Sync.Background.Stop(true);
          // Inserting Logon below the first page and then popping to root leaves Logon alone:
          // [Landing, Jobs] becomes [Logon, Landing, Jobs], then [Logon]. With an empty stack,
          // Logon is pushed instead.
          if (Navigation.NavigationStack.LastOrDefault() != null)
          {
            Navigation.InsertPageBefore(new Logon(), Navigation.NavigationStack.First());
          }
          else
          {
            await Navigation.PushAsync(new Logon());
          }

          await Navigation.PopToRootAsync();
        }
      }));

    public ICommand ShowRfpStock =>
      _showRfpStock ?? (_showRfpStock = new Command(async () =>
      {
        await Navigation.PushAsync(new SnapshotListView(GTO, _externalCommsAccess, _equipmentCore));
      }));

    public ICommand OpenFleetView =>
      _openFleetView ?? (_openFleetView = new Command(async () =>
      {
        await Navigation.PushAsync(new FleetView(GTO));
      }));

    public ICommand OpenReturnView =>
      _openReturnView ?? (_openReturnView = new Command(async () =>
      {
        await Navigation.PushAsync(new ReturnView(GTO));
      }));

    public ICommand OpenIndirectPhotoUploadView =>
      _openIndirectPhotoUploadView ?? (_openIndirectPhotoUploadView = new Command(async () =>
      {
        await Navigation.PushAsync(new IndirectReturnView(GTO));
      }));

    public ICommand OpenGalleryView =>
      _openGalleryView ?? (_openGalleryView = new Command(async () =>
      {
        await Navigation.PushAsync(new GalleryListView(GTO));
      }));

    /// <summary>
    /// Backing fields for the lazily created commands; each stays null until its command is first
    /// read.
    /// </summary>
    private ICommand _openConsolidation;
    private ICommand _settingsItem;
    private ICommand _openProductInfo;
    private ICommand _openJobs;
    private ICommand _openVoucher;
    private ICommand _openHelp;
    private ICommand _openCustomers;
    private ICommand _openExternal;
    private ICommand _openFleetManager;
    private ICommand _triggerSync;
    private ICommand _logoutItem;
    private ICommand _showRfpStock;
    private ICommand _openFleetView;
    private ICommand _openReturnView;
    private ICommand _openIndirectPhotoUploadView;
    private ICommand _openGalleryView;
    #endregion

  }


}
