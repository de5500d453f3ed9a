/*
 * Lets the user pick a UI theme from the non-deleted linked distributors and stores the choice on
 * the active logon record. The constructor starts InitAsync without awaiting it. InitAsync loads
 * the themes sorted by name, reads the logon record and preselects the stored theme. SetNewTheme
 * and ResetTheme rely on that load having finished, because they use MyLogonData, SelectedTheme
 * and AvailableThemes.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Views.PopUps;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class SelectThemeViewModel : BaseViewModel
    {
        private ITheming _theming;
        private IGTO GTO;


        private ILogonData myLogonData;
        public ILogonData MyLogonData
        {
            get { return myLogonData; }
            set
            {
                SetProperty(ref myLogonData, value);
            }
        }

        List<LinkedDistributor> _availableThemes;
        LinkedDistributor _selectedTheme;

        public SelectThemeViewModel(ITheming theming, IGTO gTO)
        {
            GTO = gTO;
            _theming = theming;

            InitAsync().SafeFireAndForget(false);
        }

        private async Task InitAsync()
        {
            AvailableThemes = GTO?.Database?.GetList<LinkedDistributor>(x => x.Deleted == false).OrderBy(x => x.LinkedDistributorName).ToList();
            MyLogonData = await GTO.LogonDatabase?.GetActiveItemAsync();

            // This finds the theme whose ServerID equals the stored ThemeKey. When none matches,
            // it falls back to the first theme in name order.
            SelectedTheme = AvailableThemes?.Where(x => x.ServerID == MyLogonData.ThemeKey)?.FirstOrDefault() ?? AvailableThemes?[0];
        }

        public async Task SetNewTheme()
        {
            // The theme is applied first, and then its key is written to the logon record and
            // saved, so it is reused at the next start.
            _theming.SetTheme(SelectedTheme.ServerID);
            MyLogonData.ThemeKey = SelectedTheme.ServerID;
            await GTO.LogonDatabase.SaveItemAsync(MyLogonData);
        }

        public async Task ResetTheme()
        {
            var availableTheme = await GTO.LogonDatabase.GetActiveItemAsync();
            // This re-reads the saved logon record instead of using MyLogonData, so any selection
            // that was not saved is dropped. The stored theme, or the first theme if none matches,
            // is applied and saved again.
            SelectedTheme = AvailableThemes.Where(x => x.ServerID == availableTheme.ThemeKey).FirstOrDefault() ?? AvailableThemes[0];

            await SetNewTheme();
        }

        public List<LinkedDistributor> AvailableThemes
        {
            set => SetProperty(ref _availableThemes, value);
            get => _availableThemes;
        }

        public LinkedDistributor SelectedTheme
        {
            set => SetProperty(ref _selectedTheme, value);
            get => _selectedTheme;
        }
    }
}
