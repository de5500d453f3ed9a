/*
 * Drives an introduction carousel of new-feature images. InitModels logs on through ILogonCore and
 * applies the user's theme key, using 0 when there is no logon data. It then builds an
 * embedded-resource prefix from the platform's assembly name and an image folder, with a separate
 * folder for theme key 5. It adds five image-and-caption pairs to NewFeatures only while that
 * collection is empty, so calling it again does not duplicate them. SkipCommand swaps the current
 * page for the Logon page, and LastItemReachedCommand changes the button caption from "Skip" to
 * "Done".
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using CommonServiceLocator;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class IntroductionPageViewModel : BaseViewModel, IBaseViewModel
    {
        private ObservableCollection<NewFeature> _newFeatures = new ObservableCollection<NewFeature>();
        private bool _doNotShowAgain;
        private string _buttonText;
        private string _folderPath;
        private string _imagePath;
        private ICommand _skipCommand;
        private ICommand _lastItemReachedCommand;

        public ObservableCollection<NewFeature> NewFeatures
        {
            get { return _newFeatures; }
            set { SetProperty(ref _newFeatures, value); }
        }

        public bool DonNotShowAgain
        {
            get { return _doNotShowAgain; }
            set { SetProperty(ref _doNotShowAgain, value); }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set { SetProperty(ref _buttonText, value); }
        }

        public IntroductionPageViewModel() : base()
        { }

        public async Task InitModels()
        {
            var gto = await ServiceLocator.Current.GetInstance<ILogonCore>().InitAsync();
            ServiceLocator.Current.GetInstance<ITheming>().SetTheme(gto?.MyLogonData?.ThemeKey ?? 0);

            _folderPath = "Views.Introduction.Images.";
            if (gto != null && gto?.MyLogonData?.ThemeKey == 5)
            {
                _folderPath = "Views.Introduction.Images.Cynoto.";
            }

            // Any platform other than "Android" gets the iOS assembly prefix. For example, Android
            // with theme 5 loads
            // "Galdevio.Mobile.GTO.Droid.Views.Introduction.Images.Cynoto.swipeActions.jpg".
            _imagePath = Device.RuntimePlatform == "Android"
                ? "Galdevio.Mobile.GTO.Droid." + _folderPath
                : "Galdevio.Mobile.GTO.iOS." + _folderPath;

            // The caption is reset before the early return, so a repeated initialisation shows
            // "Skip" again even when the features are already loaded.
            ButtonText = "Skip";
            if (_newFeatures.Any())
            { return; }
            
            _newFeatures.Add(new NewFeature
            {
                FeatureName = ImageSource.FromResource(_imagePath + "swipeActions.jpg"),
                Description = "\"" + "Perform actions with a swipe" + "\""
            });
            _newFeatures.Add(new NewFeature
            {
                FeatureName = ImageSource.FromResource(_imagePath + "searchable.jpg"),
                Description = "\"" + "Swipe to mark as favorite" + "\""
            });
            _newFeatures.Add(new NewFeature
            {
                FeatureName = ImageSource.FromResource(_imagePath + "GroupModeSetting.jpg"),
                Description = "\"" + "Choose your default list view" + "\""
            });
            _newFeatures.Add(new NewFeature
            {
                FeatureName = ImageSource.FromResource(_imagePath + "collapsibleView.jpg"),
                Description = "\"" + "Lists can be expanded or collapsed" + "\""
            }); _newFeatures.Add(new NewFeature
            {
                FeatureName = ImageSource.FromResource(_imagePath + "autoComplete.jpg"),
                Description = "\"" + "Start typing to search" + "\""
            });
        }

        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public ICommand SkipCommand => _skipCommand ?? (_skipCommand = new Command(async () =>
        {
            IsBusy = true;

            // Inserting Logon beneath the top page and then popping leaves Logon in its place, so
            // the back button cannot return to the introduction. With an empty stack, only an
            // error alert is shown.
            var lastPageInHistory = Navigation.NavigationStack.LastOrDefault();
            if (lastPageInHistory != null)
            {
                Navigation.InsertPageBefore(new Views.Logon.Logon(), lastPageInHistory);
                await Navigation.PopAsync();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.App_Error, AppResources.App_Error, AppResources.App_Alert_OK);
            }
            IsBusy = false;
        }));

        /// <summary>
        /// This is meant to fire when the carousel reaches its last item. It changes only the
        /// caption, and SkipCommand still performs the navigation.
        /// </summary>
        public ICommand LastItemReachedCommand => _lastItemReachedCommand ?? (_lastItemReachedCommand = new Command(() =>
        {
            ButtonText = "Done";
        }));

        public void Unsubscribe()
        {
        }
    }
}
