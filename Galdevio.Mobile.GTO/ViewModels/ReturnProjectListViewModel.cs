/*
 * Displays the cylinder groups of a return order, bucketed by location, and lets the user search
 * them, collapse headers, attach photos per group and submit the return. The constructor stores
 * the groups and the form. InitModels then builds the full grouping into _unfiltstockList,
 * publishes it as StockList and subscribes to a refresh message. Search records currentSearchTerm
 * and a filtered grouping, and ResetStockList and GroupHeaderTapped check that term to decide
 * whether collapse handling applies. Photos collect in ProjectImages until SaveCommand writes
 * location records, images and the form to the database and navigates back.
 */
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Views.Stock;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.Locale;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.ViewModels
{
	public class ReturnProjectListViewModel : BaseViewModel, Interfaces.ViewModels.IBaseViewModel
	{
		/// <summary>
		/// Holds the grouping of every cylinder group; _filtstockList below holds the grouping from
		/// the latest non-blank search.
		/// </summary>
		private List<Grouping<string, CylinderGroup>> _unfiltstockList = new List<Grouping<string, CylinderGroup>>();
		private List<Grouping<string, CylinderGroup>> _filtstockList = new List<Grouping<string, CylinderGroup>>();
		private List<CylinderGroup> CylinderGroupList { get; set; }
		private EngineerData edat;
		public EngineerData EngineerData
		{
			get => edat; set => SetProperty(ref edat, value);
		}
		public ObservableCollection<Grouping<string, CylinderGroup>> StockList { get => _stockList; set => SetProperty(ref _stockList, value); }
		ObservableCollection<Grouping<string, CylinderGroup>> _stockList = new ObservableCollection<Grouping<string, CylinderGroup>>();
		/// <summary>
		/// Base64 photo strings keyed by the tapped group's GroupIdentifier, which SaveCommand
		/// later writes out as CustomerOrder.
		/// </summary>
		private Dictionary<string, List<string>> ProjectImages = new Dictionary<string, List<string>>();
		private int MaxAllowedImages = 3;
		string RefreshMessage;
		private IGTO _gto;
		private ReturnOrderForm _returnOrderForm;
		public ReturnProjectListViewModel(IGTO gTO, List<CylinderGroup> cylinderGroups, ReturnOrderForm returnOrderForm)
		{
			this._gto = gTO;
			this._returnOrderForm = returnOrderForm;
			// Group reads EngineerData.ServerID inside its sort, so this lookup must find a
			// non-deleted record before any list is built.
			EngineerData = _gto.Database.Get<EngineerData>(x => !x.Deleted);
			CylinderGroupList = cylinderGroups;
		}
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
		/// async void, so callers cannot await it and StockList may be assigned after they have
		/// moved on, for example after InitModels has cleared IsBusy. While a search term is
		/// active, the list is shown as given, without collapse handling.
		/// </summary>
		private async void ResetStockList(List<Grouping<string, CylinderGroup>> stockList)
		{
			if (string.IsNullOrWhiteSpace(currentSearchTerm))
			{
				StockList = await Utility.CollapseUnCollapseHeader(stockList.ToList(), ListGroupCollapseMode);
			}
			else
				StockList = new ObservableCollection<Grouping<string, CylinderGroup>>(stockList);
		}
		/// <summary>
		/// Sort keys in order: groups whose EngineerKey matches this engineer come first, then
		/// IsEngineer ones. Locations not equal to the stock page title precede that title because
		/// false sorts before true. Ties then go by location and upper-cased project. GroupBy keeps
		/// first-appearance order, so the location buckets follow this sort. Each bucket carries
		/// its count and the first item's CustomerOrder, or "" when that is null.
		/// </summary>
		private List<Grouping<string, CylinderGroup>> Group(IEnumerable<CylinderGroup> data)
		{
			return data
				.OrderByDescending(x => x.EngineerKey == EngineerData.ServerID)
				.ThenByDescending(x => x.IsEngineer)
				.ThenBy(x => x.Location.Equals(AppResources.Pages_Stock_StockTitle, StringComparison.OrdinalIgnoreCase))
				
				.ThenBy(x => x.Location)
				.ThenBy(x => x.GroupByProject.ToUpperInvariant())
				.GroupBy(x => x.Location)
				.Select(x => new Grouping<string, CylinderGroup>(x.Key, x, x.Count(),
					x.First()?.CustomerOrder ?? "")).ToList();
		}
		private void Subscribe()
		{
			// The message name is "Refresh" plus the class name of the top page, so a sender must
			// use that exact name. With no navigation stack it is just "Refresh".
			RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name;
			MessagingCenter.Subscribe(this, RefreshMessage, (object item) =>
			{
				// The handler may run off the UI thread, and StockList is bound to the view, so
				// the rebuild is marshalled to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					IsBusy = true;
					RebindStock();
					IsBusy = false;
				});

			});
		}

		ICommand _groupHeaderTapped;
		ICommand _groupHeaderCameraTapped;
		public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, CylinderGroup>>(async (Grouping<string, CylinderGroup> comandObj) =>
		{
			IsBusy = true;
			// This local hides the field of the same name and holds the flat CylinderGroupList,
			// which is regrouped here rather than reused.
			List<CylinderGroup> _unfiltstockList = this.CylinderGroupList;
			if (!string.IsNullOrWhiteSpace(currentSearchTerm))
			{
				// Applies the same three-field, case-insensitive match as Search. The
				// non-short-circuit | evaluates all three Contains calls on every item.
				List<CylinderGroup> data = _unfiltstockList.Where(n =>
							n.CylinderNumber.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) |
							n.Product.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase) |
							n.Location.Contains(currentSearchTerm, StringComparison.OrdinalIgnoreCase)).ToList();

				// Passes the tapped header and the current StockList so the utility can toggle
				// that header against the existing state.
				StockList = await Utility.CollapseUnCollapseHeader(
					new List<Grouping<string, CylinderGroup>>(Group(data)).ToList(),
					ListGroupCollapseMode, (Grouping<string, CylinderGroup>)comandObj, StockList);
			}
			else
				StockList = await Utility.CollapseUnCollapseHeader(new List<Grouping<string, CylinderGroup>>(Group(_unfiltstockList)).ToList(),
					ListGroupCollapseMode, (Grouping<string, CylinderGroup>)comandObj, StockList);
			IsBusy = false;

		}));

		public ICommand GroupHeaderCameraTapped => _groupHeaderCameraTapped ?? (_groupHeaderCameraTapped = new Command<Grouping<string, CylinderGroup>>(async (Grouping<string, CylinderGroup> commandObj) =>
		{
			// Checks the cap before showing the action sheet, so a full group is refused straight
			// away.
			if (ProjectImages.ContainsKey(commandObj.GroupIdentifier) && ProjectImages[commandObj.GroupIdentifier].Count >= MaxAllowedImages)
			{
				await App.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to capture/upload.", AppResources.App_Alert_OK);
				return;
			}
			await CrossMedia.Current.Initialize();

			string base64Image = string.Empty;
			List<string> options = new List<string>() { "Capture", "Choose from Gallery" };
			var action = await App.Current.MainPage.DisplayActionSheet("Select (up to 3 images)", AppResources.App_ActionSheet_Cancel, null, options.ToArray());
			if (action == options[0])
			{
				try
				{
					if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
					{
						bool image = true;
						// Loops until the user cancels (Capture returns null), answers No, or the
						// group reaches MaxAllowedImages. Example: with one stored image, two more
						// captures bring the count to 3, the warning is shown, and the loop ends.
						while (image)
						{
							base64Image = await Capture();
							if (base64Image == null)
								break;
							// The list for a group is created on its first image.
							if (ProjectImages.ContainsKey(commandObj.GroupIdentifier))
							{
								ProjectImages[commandObj.GroupIdentifier].Add(base64Image);
							}
							else
							{
								ProjectImages.Add(commandObj.GroupIdentifier, new List<string>() { base64Image });
							}
							if (ProjectImages[commandObj.GroupIdentifier].Count < MaxAllowedImages)
							{
								image = await App.Current.MainPage.DisplayAlert("Capture", "Do you want to capture another image?", "Yes", "No");
							}
							else
							{
								await App.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to capture.", AppResources.App_Alert_OK);
								image = false;
							}
						}
					}
					else
						await App.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", AppResources.App_Alert_OK);
				}
				catch (FeatureNotSupportedException fnsEx)
				{
					// Feature is not supported on the device
					await App.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", AppResources.App_Alert_OK);
				}
				catch (PermissionException pEx)
				{
					// Permissions not granted
					await App.Current.MainPage.DisplayAlert("Warning", "Please grant camera permission.", AppResources.App_Alert_OK);
				}
				catch (Exception ex)
				{
					// Something else has gone wrong.
					await App.Current.MainPage.DisplayAlert("Warning", "Something went wrong.", AppResources.App_Alert_OK);
				}
			}
			else if (action == options[1])
			{
				try
				{
					if (CrossMedia.Current.IsPickPhotoSupported)
					{
						bool image = true;
						// Same loop as the capture branch, but it picks from the gallery and
						// shares the same per-group cap.
						while (image)
						{
							base64Image = await ChooseFromGallery();
							if (base64Image == null)
								break;
							if (ProjectImages.ContainsKey(commandObj.GroupIdentifier))
							{
								ProjectImages[commandObj.GroupIdentifier].Add(base64Image);
							}
							else
							{
								ProjectImages.Add(commandObj.GroupIdentifier, new List<string>() { base64Image });
							}
							if (ProjectImages[commandObj.GroupIdentifier].Count < MaxAllowedImages)
							{
								image = await App.Current.MainPage.DisplayAlert("Upload", "Do you want to upload another image?", "Yes", "No");
							}
							else
							{
								await App.Current.MainPage.DisplayAlert("Warning", "You have reached maximum allowed images to upload.", AppResources.App_Alert_OK);
								image = false;
							}
						}
					}
					else
						await App.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", AppResources.App_Alert_OK);

				}
				catch (FeatureNotSupportedException fnsEx)
				{
					// Feature is not supported on the device
					await App.Current.MainPage.DisplayAlert("Warning", "Not supported on your device.", AppResources.App_Alert_OK);
				}
				catch (PermissionException pEx)
				{
					// Permissions not granted
					await App.Current.MainPage.DisplayAlert("Warning", "Please grant camera permission.", AppResources.App_Alert_OK);
				}
				catch (Exception ex)
				{
					// Something else has gone wrong.
					await App.Current.MainPage.DisplayAlert("Warning", "Something went wrong.", AppResources.App_Alert_OK);
				}
			}
		}));
		private ICommand _searchCommand;
		public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new Command<string>(async (string text) =>
		{
			IsBusy = true;
			await Search(text);
			IsBusy = false;
		}));
		string currentSearchTerm = string.Empty;
		private async Task Search(string text)
		{
			// A blank or whitespace term clears the search and restores the stored full grouping
			// without filtering again.
			if (!string.IsNullOrWhiteSpace(text))
			{
				currentSearchTerm = text;
				var data = CylinderGroupList.Where(n =>
							n.CylinderNumber.Contains(text, StringComparison.OrdinalIgnoreCase) |
							n.Product.Contains(text, StringComparison.OrdinalIgnoreCase) |
							n.Location.Contains(text, StringComparison.OrdinalIgnoreCase));
				// The filtered grouping is kept in _filtstockList before being shown.
				this._filtstockList = Group(data);
				ResetStockList(_filtstockList);
			}
			else
			{
				currentSearchTerm = string.Empty;
				ResetStockList(_unfiltstockList);
			}

		}
		private ICommand _saveCommand;
		public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command(async () =>
		 {
			 // With no photos for any group, the user must confirm. Answering No returns before
			 // IsBusy is set.
			 if(!ProjectImages.Any())
			 {
				var result = await App.Current.MainPage.DisplayAlert("Warning", "Are you sure you don't want to upload any pictures?", "Yes", "No");
				if (!result)
				{ return; }
			}
			 IsBusy = true;
			 bool result2 = await App.Current.MainPage.DisplayAlert("Proceed", "Are you sure you want to perform this Action?", "Yes", "No");
			 if (result2)
			 {
				 // Writes one AwaitingReturn location per group, using only the first GUID in
				 // VesselStock_GuidList. First() throws if that list is empty.
				 CylinderGroupList.ForEach(x =>
				 {
					 VesselStockLocation vesselLocation = new VesselStockLocation
					 {
						 LocalGuid = Guid.NewGuid(),
						 VesselStock_Guid = x.VesselStock_GuidList.First(),
						 VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.AwaitingReturn)
					 };
					 _gto.Database.Save(vesselLocation, false);
				 });
				 // Writes one ProjectImageData record per stored photo, tagged with the group key
				 // it was captured under.
				 foreach (var item in ProjectImages)
				 {
					 foreach (var img in item.Value)
					 {
						 ProjectImageData projectImageData = new ProjectImageData
						 {
							 CustomerOrder = item.Key,
							 ImagePayload = img
						 };
						 _gto.Database.Save(projectImageData, false);
					 }
				 }
				 // The return form is saved only after all location and image records.
				 _gto.Database.Save(_returnOrderForm, false);
				 await App.Current.MainPage.DisplayAlert("Success", "Request Submitted Successfully", "Ok");
				 // Removing the ReturnForm page underneath lets PopAsync land past it instead of
				 // returning to the form.
				 var returnForm = Navigation.NavigationStack.FirstOrDefault(p => p is ReturnForm);
				 if (returnForm != null)
				 {
					 Navigation.RemovePage(returnForm);
				 }
				 await Navigation.PopAsync();
			 }
			 // Reached whether or not the user confirmed, so the busy flag is cleared either way.
			 IsBusy = false;
		 }));
		/// <summary>
		/// Uses the message name stored by Subscribe, so it only removes a subscription made
		/// through Subscribe.
		/// </summary>
		public void Unsubscribe()
		{
			MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
		}
		/// <summary>
		/// Returns the photo as base64, or null if the user cancels the camera. The photo is taken
		/// at small size and also saved to the device album.
		/// </summary>
		private async Task<string> Capture()
		{
			var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
			{
				PhotoSize = PhotoSize.Small,
				SaveToAlbum = true
			});
			if (mediaFile == null)
				return null;
			return await mediaFile.GetStream().ToBase64StringAsync();
		}
		/// <summary>
		/// Same as Capture, but picks an existing photo at small size and saves nothing.
		/// </summary>
		private async Task<string> ChooseFromGallery()
		{
			var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Small });
			if (mediaFile == null)
				return null;
			return await mediaFile.GetStream().ToBase64StringAsync();
		}
		/// <summary>
		/// Rebuilds the grouped list on the main thread, matching the handler registered in
		/// Subscribe.
		/// </summary>
		private void OnRefresh(object item)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				IsBusy = true;
				RebindStock();
				IsBusy = false;
			});
		}
	}
}
