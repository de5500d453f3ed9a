/*
 * Settings state holding logon data, engineer data, external comms access and a selectable list of
 * themes typed as LinkedDistributor.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Models.Core;

namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ISettingsCore
    {
        ILogonData MyLogonData { get; set; }
        EngineerData MyEngineerData { get; set; }
        IExternalCommsAccess ExternalComms { get; set; }
        ObservableCollection<LinkedDistributor> AvailableThemes { get; set; }
        LinkedDistributor SelectedTheme { get; set; }
        /// <summary>
        /// Receives theming, IGTO and external comms as arguments and returns the concrete
        /// SettingsCore.
        /// </summary>
        Task<SettingsCore> InitAsync(ITheming theming, IGTO gTO, IExternalCommsAccess externalCommsAccess);
        void Unsubscribe();
    }
}
