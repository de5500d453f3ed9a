/*
 * Shows the cylinder groups handed to the constructor grouped by location, and lets the user
 * collapse or expand groups, filter them by a search term, and attach up to three photos per
 * group, either captured or picked. Photos are kept as base64 strings in ProjectImages, keyed by
 * the group's GroupIdentifier, until SaveCommand writes each one as a ProjectImageData record and
 * leaves the page. InitModels must run after construction: it builds the grouped list and
 * subscribes to a refresh message, and Unsubscribe removes that subscription using the same stored
 * name. The shared currentSearchTerm decides whether ResetStockList passes groups through the
 * collapse helper or shows them as they are.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Stock;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// Stock list view model.
    /// </summary>
    public class IndirectReturnListViewModel : BaseViewModel, IBaseViewModel
    {
        private EngineerData edat;

        /// <summary>
        /// Source data for every grouping, search and header tap; it is set only in the constructor
        /// and is never modified here.
        /// </summary>
        private List<CylinderGroup> CylinderGroupList { get; set; }
        public EngineerData EngineerData
        {
            get { return edat; }
            set { SetProperty(ref edat, value); }
        }


        #region  Properties

        /// <summary>
        /// Gets or sets the stock list.
        /// </summary>
        /// <value>The stock list.</value>
        public ObservableCollection<Grouping<string, CylinderGroup>> StockList
        {
            get { return _stockList; }
            set { SetProperty(ref _stockList, value); }
        }

        /// <summary>
        /// Grouping of the whole source list, rebuilt by RebindStock and shown again when the
        /// search text is cleared.
        /// </summary>
        List<Grouping<string, CylinderGroup>> _unfiltstockList
            = new List<Grouping<string, CylinderGroup>>();

        /// <summary>
        /// Grouping of the result of the last non-blank search.
        /// </summary>
        List<Grouping<string, CylinderGroup>> _filtstockList
            = new List<Grouping<string, CylinderGroup>>();

        ObservableCollection<Grouping<string, CylinderGroup>> _stockList
            = new ObservableCollection<Grouping<string, CylinderGroup>>();
        #endregion 
        /// <summary>
        /// Subscribe builds the message name from the navigation stack, so when Navigation is null
        /// the name falls back to plain "Refresh".
        /// </summary>
        public async Task InitModels()
        {
            IsBusy = true;
            RebindStock();
            Subscribe();
            IsBusy = false;
        }
        private void RebindStock()
        {
            _unfiltstockList = Group(CylinderGroupList);
            ResetStockList(_unfiltstockList);
        }
        /// <summary>
        /// With no search term, the groups go through Utility.CollapseUnCollapseHeader using the
        /// current ListGroupCollapseMode; with a term set, every given group is shown directly,
        /// without passing through the collapse helper.
        /// </summary>
        private async void ResetStockList(List<Grouping<string, CylinderGroup>> stockList)
        {
            if (string.IsNullOrWhiteSpace(currentSearchTerm))
            {
                StockList = await Utility.CollapseUnCollapseHeader<string, CylinderGroup>(stockList.ToList(), this.ListGroupCollapseMode);
            }
            else
            {
                StockList = new ObservableCollection<Grouping<string, CylinderGroup>>(stockList);
            }
        }
        private List<Grouping<string, CylinderGroup>> Group(IEnumerable<CylinderGroup> data)
        {
            // Sort keys, in order: items whose EngineerKey equals the engineer's ServerID come
            // first, then items with IsEngineer set, then items whose Location is not the
            // localized stock title (false sorts before true), then GroupName compared
            // case-insensitively. GroupBy keeps the order in which each location first appears, so
            // for A (matching key, "Van"), B (IsEngineer, stock title) and C ("Van"), the result
            // is Van[A, C] followed by Stock[B]. Each Grouping takes the first item's
            // CustomerOrder, or "" when that is null.
            var res = data
              .OrderByDescending(x => x.EngineerKey == EngineerData.ServerID)
              .ThenByDescending(x => x.IsEngineer)
              .ThenBy(x => x.Location.Equals(Locale.AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase))
              .ThenBy(x => x.GroupName.ToUpperInvariant())
              .GroupBy(x => x.Location)
              .Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count(), x.First()?.CustomerOrder ?? ""))
              .ToList();
            return res;
        }

        /// <summary>
        /// Base64 images per group identifier. The camera command keeps each list at
        /// MaxAllowedImages or fewer, and SaveCommand uses each key as the CustomerOrder.
        /// </summary>
        Dictionary<string, List<string>> ProjectImages = new Dictionary<string, List<string>>();
        /// <summary>
        /// Matches the "up to 3 images" text in the action sheet.
        /// </summary>
        int MaxAllowedImages = 3;
        string RefreshMessage;
        #region  Methods

        /// <summary>
        /// Subscribe to messages.   
        /// </summary>
        /// <returns>Nothing.</returns>
        private void Subscribe()
        {
            // The name is "Refresh" followed by the type name of the top page, so a top page of
            // type XPage gives "RefreshXPage". It is stored so that Unsubscribe can remove the
            // same subscription.
            RefreshMessage = "Refresh" + (Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name);
            MessagingCenter.Subscribe<object>(this, RefreshMessage, item =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;
                    // Regroups from CylinderGroupList. If a search term is still set,
                    // ResetStockList then shows the full unfiltered groups without collapsing
                    // them.
                    RebindStock();
                    IsBusy = false;
                });

            });
        }

        private ICommand _groupHeaderTapped;
        /// <summary>
        /// Empty means no filter. Search sets it, and ResetStockList and GroupHeaderTapped read it.
        /// </summary>
        private string currentSearchTerm = string.Empty;

        /// <summary>
        /// Gets or sets the group header tapped.
        /// </summary>
        /// <value>The group header tapped.</value>
        public ICommand GroupHeaderTapped
        {
            // Regroups the source list, filtered by the same test Search uses when a term is set.
            // It then hands the tapped group and the current StockList to the collapse helper,
            // which returns the new collection. The match is case-insensitive on CylinderNumber,
            // Product or Location; the non-short-circuit | evaluates all three.
            get { return _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async comandObj =>
            {
                IsBusy = true;
                var cylinderGroups = CylinderGroupList;
                if (!string.IsNullOrWhiteSpace(currentSearchTerm))
                {
                    var filtGrps = cylinderGroups.Where(n => n.CylinderNumber.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) | n.Product.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) | n.Location.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase)).ToList(); ;
                    StockList = await Utility.CollapseUnCollapseHeader<string, CylinderGroup>(Group(filtGrps).ToList(), this.ListGroupCollapseMode, comandObj, StockList);
                }
                else
                {

                    StockList = await Utility.CollapseUnCollapseHeader<string, CylinderGroup>(Group(cylinderGroups).ToList(), this.ListGroupCollapseMode, comandObj, StockList);
                }
                IsBusy = false;
            }));
            }
        }

        private ICommand _groupHeaderCameraTapped;

        /// <summary>
        /// Gets or sets the group header camera tapped.
        /// </summary>
        /// <value>The group header camera tapped.</value>
        public ICommand GroupHeaderCameraTapped
        {
            get
            {
                return _groupHeaderCameraTapped ?? (_groupHeaderCameraTapped = new Command<Grouping<string, CylinderGroup>>(async commandObj =>
                {
                    // A group that already holds three images gets a warning, and the picker is
                    // not shown.
                    if (ProjectImages.ContainsKey(commandObj.GroupIdentifier) && ProjectImages[commandObj.GroupIdentifier].Count >= MaxAllowedImages)
                    {
                        await Application.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to capture/upload.", Locale.AppResources.App_Alert_OK);
                        return;
                    }

                    // Initialize runs before the capability checks and the capture or pick calls
                    // below.
                    await CrossMedia.Current.Initialize();

                    var imgPath = string.Empty;

                    var options = new List<string> { "Capture", "Choose from Gallery" };
                    // Cancel or dismissal returns something that is neither option, so neither
                    // branch runs and ProjectImages is unchanged.
                    var action = await Application.Current.MainPage.DisplayActionSheet("Select (up to 3 images)", Locale.AppResources.App_ActionSheet_Cancel, null, options.ToArray());

                    if (action == options[0])
                    {
                        try
                        {
                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await Application.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", Locale.AppResources.App_Alert_OK);
                                return;
                            }

                            // Each captured image is appended to the group's list, and a null
                            // result (the user cancelled) ends the loop. After each add, the user
                            // is asked whether to continue while the group is under three images;
                            // otherwise a warning ends the loop. For example, a group holding one
                            // image reaches 2 after a capture, the user answers Yes, reaches 3
                            // after the next capture, and then gets the limit warning.
                            var takeAnother = true;
                            while (takeAnother)
                            {
                                imgPath = await Capture();
                                if (imgPath == null)
                                    break;

                                if (ProjectImages.ContainsKey(commandObj.GroupIdentifier))
                                {
                                    ProjectImages[commandObj.GroupIdentifier].Add(imgPath);
                                }
                                else
                                {
                                    ProjectImages.Add(commandObj.GroupIdentifier, new List<string> { imgPath });
                                }

                                if (ProjectImages[commandObj.GroupIdentifier].Count < MaxAllowedImages)
                                {
                                    takeAnother = await Application.Current.MainPage.DisplayAlert("Capture", "Do you want to capture another image?", "Yes", "No");
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to capture.", Locale.AppResources.App_Alert_OK);
                                    takeAnother = false;
                                }
                            }
                        }
                        catch (FeatureNotSupportedException fnsEx)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", Locale.AppResources.App_Alert_OK);
                        }
                        catch (PermissionException pEx)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Please grant camera permission.", Locale.AppResources.App_Alert_OK);
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Something went wrong.", Locale.AppResources.App_Alert_OK);
                        }
                    }
                    else if (action == options[1])
                    {
                        try
                        {
                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                await Application.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", Locale.AppResources.App_Alert_OK);
                                return;
                            }

                            var takeAnother = true;
                            // Same add-and-ask loop as the capture branch, with images picked from
                            // the gallery.
                            while (takeAnother)
                            {
                                imgPath = await ChooseFromGallery();
                                if (imgPath == null)
                                    break;

                                if (ProjectImages.ContainsKey(commandObj.GroupIdentifier))
                                {
                                    ProjectImages[commandObj.GroupIdentifier].Add(imgPath);
                                }
                                else
                                {
                                    ProjectImages.Add(commandObj.GroupIdentifier, new List<string> { imgPath });
                                }

                                if (ProjectImages[commandObj.GroupIdentifier].Count < MaxAllowedImages)
                                {
                                    takeAnother = await Application.Current.MainPage.DisplayAlert("Upload", "Do you want to upload another image?", "Yes", "No");
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to upload.", Locale.AppResources.App_Alert_OK);
                                    takeAnother = false;
                                }
                            }
                        }
                        catch (FeatureNotSupportedException fnsEx)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", Locale.AppResources.App_Alert_OK);
                        }
                        catch (PermissionException pEx)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Please grant camera permission.", Locale.AppResources.App_Alert_OK);
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Warning", "Something went wrong.", Locale.AppResources.App_Alert_OK);
                        }
                    }
                }));
            }
        }
        private ICommand _searchCommand;

        /// <summary>
        /// Gets the search command.
        /// </summary>
        /// <value>The search command.</value>
        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new Command<string>(async (text) =>
                {
                    IsBusy = true;
                    await Search(text);
                    IsBusy = false;
                }));
            }
        }
        /// <summary>
        /// Search within the list.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <returns>The search.</returns>
        private async Task Search(string text)
        {
            // Blank or whitespace text clears the term and restores the unfiltered grouping
            // instead of filtering.
            if (!string.IsNullOrWhiteSpace(text))
            {
                currentSearchTerm = text;
                var cylinderGroups = CylinderGroupList;
                IEnumerable<CylinderGroup> filtGrps = cylinderGroups.Where(n => n.CylinderNumber.Contains(text, StringComparison.OrdinalIgnoreCase) | n.Product.Contains(text, StringComparison.OrdinalIgnoreCase) | n.Location.Contains(text, StringComparison.OrdinalIgnoreCase));

                // The filtered grouping is kept in _filtstockList, while _unfiltstockList stays
                // untouched so that clearing the search can restore it.
                _filtstockList = Group(filtGrps);

                ResetStockList(_filtstockList);
            }
            else
            {
                currentSearchTerm = string.Empty;
                ResetStockList(_unfiltstockList);
            }
        }
        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>The save command.</value>
        private ICommand _saveCommand;
        /// <summary>
        /// On Yes, every image of every group becomes one ProjectImageData whose CustomerOrder is
        /// the dictionary key and whose ImagePayload is the base64 string; each is saved, then a
        /// success alert shows and the page is popped. On No, nothing is saved and the page stays
        /// open. ProjectImages is not cleared here.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command(async () =>
        {
            IsBusy = true;            
            var confirmAction = await Application.Current.MainPage.DisplayAlert("Proceed", "Are you sure you want to perform this Action?", "Yes", "No");
            if (confirmAction)
            {                
                foreach (KeyValuePair<string, List<string>> projImg in ProjectImages)
                {
                    foreach (var img in projImg.Value)
                    {
                        var transferImageData = new ProjectImageData
                        {
                            CustomerOrder = projImg.Key,
                            ImagePayload = img
                        };
                        _gto.Database.Save(transferImageData, false);
                    }
                }
                await Application.Current.MainPage.DisplayAlert("Success", "Photo(s) Uploaded Successfully", "Ok");
                await Navigation.PopAsync();
            }
            IsBusy = false;
        }));
        /// <summary>
        /// Relies on the RefreshMessage set in Subscribe, so it belongs after InitModels has run.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }
        #endregion

        Interfaces.IGTO _gto;
        /// <summary>
        /// Loads the EngineerData matching !Deleted, which Group uses to rank the engineer's own
        /// items first. Grouping waits until InitModels.
        /// </summary>
        public IndirectReturnListViewModel(Interfaces.IGTO gTO, List<CylinderGroup> cylinderGroups)
        {
            _gto = gTO;
            EngineerData = _gto.Database.Get<EngineerData>(x => !x.Deleted);
            CylinderGroupList = cylinderGroups;
        }


        /// <summary>
        /// Takes a small photo that is also saved to the album. It returns null when no file comes
        /// back; otherwise it returns the photo as a base64 string.
        /// </summary>
        private async Task<string> Capture()
        {
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                PhotoSize = PhotoSize.Small
            });
            if (file == null)
                return null;
            return await file.GetStream().ToBase64StringAsync();
        }


        /// <summary>
        /// Same as Capture, but picks an existing photo from the gallery.
        /// </summary>
        private async Task<string> ChooseFromGallery()
        {
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Small });
            if (file == null)
                return null;
            return await file.GetStream().ToBase64StringAsync();
        }
    }
}
