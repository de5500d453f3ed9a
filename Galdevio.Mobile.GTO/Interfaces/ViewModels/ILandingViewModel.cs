/*
 * Bindable contract for the landing screen: engineer and permission records, the external comms
 * handle, one visibility flag per feature tile, the sync indicator state, and one navigation or
 * action command per tile.
 */
using System.Windows.Input;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Interfaces.ViewModels
{
  public partial interface ILandingViewModel : IBaseViewModel
  {
    /// <summary>
    /// Redeclared with new to hide the base view model's member of the same name, giving this
    /// interface its own settable property.
    /// </summary>
    new EngineerData EngineerData { get; set; }
    new EngineerPermission EngineerPermission { get; set; }
    IExternalCommsAccess ExternalComms { get; set; }
    
    //Visibility of views
    bool ShowProductInfo { get; set; }
    bool ShowJobs { get; set; }
    bool ShowCustomers { get; set; }
    bool ShowExternal { get; set; }
    bool ShowConsolidation { get; set; }
    bool ShowRFP { get; set; }
    bool ShowFleetManager { get; set; }
    /// <summary>
    /// IsSyncEnabled and SyncEnabled are separate flags, and the implementation sets them from
    /// different places.
    /// </summary>
    bool IsSyncEnabled { get; set; }
    bool VoucherVisible { get; set; }
    string SyncColor { get; set; }
    string SyncCounter { get; set; }
    bool AutoSyncOff { get; set; }
    bool ShowFleetView { get; set; }
    bool ShowReturnView { get; set; }
    bool ShowHelpView { get; set; }
    bool ShowIndirectPhotoUploadView { get; set; }
    bool ShowGalleryView { get; set; }
    bool SyncEnabled { get; set; }

    ICommand OpenConsolidation { get; }
    ICommand SettingsItem { get; }
    ICommand OpenProductInfo { get; }
    ICommand OpenJobs { get; }
    ICommand OpenVoucher { get; }
    ICommand OpenHelp { get; }
    ICommand OpenCustomers { get; }
    ICommand OpenExternal { get; }
    ICommand OpenFleetManager { get; }
    ICommand TriggerSync { get; }
    ICommand LogoutItem { get; }
    ICommand ShowRfpStock { get; }
    ICommand OpenFleetView { get; }
    ICommand OpenReturnView { get; }
    ICommand OpenIndirectPhotoUploadView { get; }
    ICommand OpenGalleryView { get; }
    /// <summary>
    /// Releases the sync message subscriptions that the implementation registers while it
    /// initialises.
    /// </summary>
    void Unsubscribe();
  }
}
