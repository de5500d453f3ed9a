/*
 * Fetches the photos of one customer order from the remote VCS service and exposes them as
 * ImageList. The constructor stores the group row, and InitModels fetches by that row's
 * CustomerOrder, then either binds the result or shows a warning alert. FetchImages reads the
 * active logon, picks the matching target endpoint, sends a GET request with the order and the
 * user's credentials, and checks the response's Validity element. Each child of the response's
 * XmlData element becomes a ProjectImage decoded from JSON-wrapped base64. Exceptions are
 * published through MessagingCenter, and whatever list was built so far is returned.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Galdevio.Mobile.GTO.ViewModels
{
    public class GalleryViewModel : BaseViewModel, IBaseViewModel
    {
        #region Public members

        #region Get Set for XAML binding

        /// <summary>
        /// Assigned only when a fetch returns images; otherwise it keeps its previous value, which
        /// is null on the first load.
        /// </summary>
        private ObservableCollection<ProjectImage> imageList;
        public ObservableCollection<ProjectImage> ImageList
        {
            get
            {
                return imageList;
            }
            set
            {
                SetProperty(ref imageList, value);
            }
        }

        #endregion

        #endregion

        #region Private members

        private Interfaces.IGTO _gto;

        /// <summary>
        /// Set once in the constructor; its CustomerOrder decides which images are fetched.
        /// </summary>
        CylinderGroup cylinderGroup;

        #endregion

        #region Constructor

        public GalleryViewModel(IGTO gTO, CylinderGroup cylinder)
        {
            _gto =  gTO;
            cylinderGroup = cylinder;
        }

        #endregion


        #region Fetching the active RequestModel + initializing all lists


        /// <summary>
        /// Retrieves the images of the selected order from the server.
        /// </summary>
        /// <returns></returns>
        public async Task InitModels()
        {
            IsBusy = true;

            // FetchImages clears IsBusy in its finally block, so the busy indicator is already off
            // while any alert is shown.
            var result = await FetchImages(cylinderGroup.CustomerOrder);

            // FetchImages returns an empty list when it fails, so failures and orders without
            // images both lead to the alert.
            if (result != null && result.Count() > 0)
            {
                ImageList = new ObservableCollection<ProjectImage>(result);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Warning", "No images forund for the selected order.", "Ok");
            }

            IsBusy = false;
        }

        #endregion

        #region Subscribe

        void Subscribe()
        {
        }

        #endregion


        #region Unsubscribe

        public void Unsubscribe()
        {
        }

        #endregion



        public async Task<List<ProjectImage>> FetchImages(string customerOrder)
        {
            // Created up front so the method never returns null; if an exception stops the loop
            // partway, the images added so far are returned.
            List<ProjectImage> result = new List<ProjectImage>();

            try
            {
                IsBusy = true;

                // Get Active Logon Data
                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();

                // -- Handle the setting of the TargetEndpoint -- //
                var targetEndpoints = await _gto.LogonDatabase.GetTargetsAsync();
                // When no endpoint key matches the logon, a new TargetEndpoint is used instead of
                // null, so target.FullUrl can still be read.
                var target = targetEndpoints.FirstOrDefault(x => x.TargetEndpointKey == logonData.TargetEndpoint) ?? new TargetEndpoint();

                // Execute VCS Call(s)
                try
                {
                    // The order number is the request's only query parameter.
                    var paramDict = new Dictionary<string, string>() { { "CustomerOrder", customerOrder } };
                    XDocument tempResult;
                    string message;

                    tempResult = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(new VCSBaseUri(target.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.Quote, "FetchOrderImages"), paramDict, new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword), _gto.GetDefaultPingTimeout(), false));

                    // Validate the Response...
                    if (XmlIsValid(ref tempResult))
                    {
                        // Selects the XmlData element whose ParameterName attribute is
                        // FetchOrderImagesResponse; each of its child elements describes one
                        // image.
                        foreach (var item in tempResult.Root.Descendants("XmlData")
                       .FirstOrDefault(x => x.Attribute("ParameterName")?.Value == "FetchOrderImagesResponse").Elements())
                        {
                            // The attribute holds a JSON object whose Image property is base64
                            // data; a missing attribute gives an empty string.
                            string imageJson = item.Attribute("ProjectImage")?.Value ?? string.Empty;

                            var engineerName = item.Attribute("FullName")?.Value ?? string.Empty;

                            // ImageSource.FromStream stores the lambda, so the JSON parse and
                            // base64 decode run later, when the image is loaded, outside these try
                            // blocks.
                            result.Add(new ProjectImage()
                            {
                                Image = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(JsonConvert.DeserializeObject<ImageWrapper>(imageJson).Image))),
                                EngineerName = $"Uploaded by: {engineerName}"
                            });
                        }
                    }
                    else
                    {
                        // Failed
                        message = tempResult.Descendants().Where(x => x.Name.LocalName == "Message").FirstOrDefault()?.Value;
                    }
                }
                catch (Exception)
                {
                    // Bubble exception up
                    throw;
                }

            }
            catch (Exception ex)
            {
                // Exceptions from any step, including the inner rethrow, are published under
                // "OnError" with this view model as sender.
                Xamarin.Forms.MessagingCenter.Send<object, Exception>(this, "OnError", ex);

            }
            finally
            {
                // Runs on both success and failure, so the busy flag is always cleared before the
                // list is returned.
                IsBusy = false;
            }

            return result;
        }

        private bool XmlIsValid(ref XDocument xml)
        {
            // Matches an element named VALIDITY in any case and any namespace and uses the first
            // one found; when it is absent, the value defaults to FAIL.
            var isValid = xml.Descendants().Where(x => x.Name.LocalName.ToUpper() == "VALIDITY".ToUpper()).FirstOrDefault()?.Value.ToUpper() ?? "Fail".ToUpper();

            // Only SUCCESS in any casing passes; for example, "Success" becomes "SUCCESS" and is
            // valid.
            return isValid == "SUCCESS".ToUpper();
        }
    }

    /// <summary>
    /// One bound gallery entry; EngineerName already carries the "Uploaded by: " prefix.
    /// </summary>
    public class ProjectImage
    {
        public ImageSource Image { get; set; }
        public string EngineerName { get; set; }
    }

    /// <summary>
    /// Shape of the JSON stored in a response element's ProjectImage attribute; Image holds base64
    /// bytes.
    /// </summary>
    public class ImageWrapper
    {
        public string Image { get; set; }
    }
}
