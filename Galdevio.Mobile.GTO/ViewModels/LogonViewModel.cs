/*
 * Runs the logon screen. Construction starts loading logon state from the logon core and applies
 * its theme. The Logon command then runs the full logon tasks, re-initialises external comms and
 * replaces the logon page with either a company list or the landing page. For SimPro OAuth, that
 * choice depends on build details fetched through a custom POST. A seven-tap gesture on the logo
 * toggles alternate target visibility, and the forgot-password flow posts an email to the selected
 * endpoint and shows the XML reply; the view must set NavigationService and
 * SwitchNavigationBarOnOff first.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Views.Custom;
using Galdevio.Mobile.GTO.Views.Logon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class LogonViewModel : BaseViewModel, ILogonViewModel
    {
        /// <summary>
        /// Backing fields for the public LogonProcess and ExternalCommsAccess properties; the
        /// underscored fields hold the injected services, and the Logon command overwrites
        /// ExternalCommsAccess with the result of _externalCommsAccess.InitAsync.
        /// </summary>
        private ILogonCore logonprocess;
        private IExternalCommsAccess externalCommsAccess;
        private ILogonCore                   _logonCore;
        private ITheming                     _theming;
        private IGTO                         _gto;
        private IExternalCommsAccess         _externalCommsAccess;
        private IEquipmentCore               _equipmentCore;

        /// <summary>
        /// Set by the view and invoked without a null check, at the start of OpenNextPage and again
        /// before the error alert when the navigation stack is empty.
        /// </summary>
        public Func<Task> SwitchNavigationBarOnOff { get; set; }

        #region Models  

        public ILogonCore LogonProcess
        {
            get { return this.logonprocess; }
            set { SetProperty(ref this.logonprocess, value); }
        }

        public IExternalCommsAccess ExternalCommsAccess
        {
            get { return this.externalCommsAccess; }
            set { SetProperty(ref this.externalCommsAccess, value); }
        }

        #endregion

        #region Constructor

        public LogonViewModel(ILogonCore logonCore, ITheming theming, IGTO                  gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore               equipmentCore)
        {
            _logonCore           = logonCore;
            _theming             = theming;
            _gto                 = gTO;
            _externalCommsAccess = externalCommsAccess;
            _equipmentCore       = equipmentCore;
            // Not awaited, so LogonProcess stays null until InitAsync returns.
            InitModels().SafeFireAndForget(false);
        }

        #endregion

        public async Task InitModels()
        {
            LogonProcess = await _logonCore?.InitAsync();
            // Theme key 0 is used when the logon data or its ThemeKey is not available.
            _theming.SetTheme(LogonProcess?.MyLogonData?.ThemeKey ?? 0);
        }

        private async Task<bool> OpenNextPage()
        {
            await SwitchNavigationBarOnOff.Invoke();
            // The top page is taken to be the logon page itself: the next page is inserted beneath
            // it and the final PopAsync removes it, leaving no logon page to go back to.
            Page nav = NavigationService.NavigationStack.LastOrDefault();
            if (nav != null)
            {
                var openCompanySelectionPage = false;
                // Comparing with true treats a null anywhere in the Auth chain as not SimPro, so
                // the build details request is skipped.
                if(ExternalCommsAccess?.Auth?.Base?.IsOAuthTypeSimPro() == true)
                {
                    await GetClientBuildDetails();
                    if(!string.IsNullOrEmpty(LogonProcess.MyLogonData.IsMultiCompanyBuild))
                    {
                        var isMultiCompany = false;
                        // A value that does not parse as a boolean, such as "yes", leaves
                        // isMultiCompany false and leads to the landing page.
                        bool.TryParse(LogonProcess.MyLogonData.IsMultiCompanyBuild, out isMultiCompany);
                        // The company list opens only for a multi-company build with no external
                        // company key stored yet (0).
                        if(isMultiCompany && LogonProcess.MyLogonData.ExternalCompanyKey == 0)
                        {
                            openCompanySelectionPage = true;
                        }
                    }
                }
                if(openCompanySelectionPage)
                {
                    //OPEN UP LIST OF COMPANIES INSTEAD OF LANDING PAGE
                    NavigationService.InsertPageBefore(new ExternalCompanyListView(_gto, _externalCommsAccess, _equipmentCore, false), nav);
                }
                else
                {
                    NavigationService.InsertPageBefore(new LandingView(_gto, _externalCommsAccess, _equipmentCore), nav);
                    
                }
                // Pops the logon page, which now sits above the inserted page.
                await NavigationService.PopAsync();
                return true;
            }

            await SwitchNavigationBarOnOff.Invoke();
            //should NEVER get here
            await Application.Current.MainPage.DisplayAlert(Locale.AppResources.App_Error, Locale.AppResources.App_Error, Locale.AppResources.App_Alert_OK);
            // The Logon command does not inspect this result.
            return false;
        }

        /// <summary>
        /// Posts "{}" as the custom GetClientBuildDetails action; a null or unsuccessful response
        /// leaves logon data untouched. For example, a body of
        /// {"Data":{"MultiCompany":"true","Companies":[...]}} sets IsMultiCompanyBuild to "true"
        /// and stores the Companies JSON text on _gto.CompanyListResponse.
        /// </summary>
        private async Task GetClientBuildDetails()
        {
            var httpResult = await ExternalCommsAccess.PostRequest(Models.Core.ExternalCommsAccess.ModelTypeNames.Custom, "{}", Models.Core.ExternalCommsAccess.CustomActionTypes.GetClientBuildDetails);
            if (httpResult != null && httpResult.IsSuccessStatusCode)
            {
                var result = await httpResult.Content.ReadAsStringAsync();
                var parentOb = JObject.Parse((string)result);
                // A non-JSON body or a missing Data property throws here, and the exception
                // reaches the catch in the Logon command.
                var dynamicObject = parentOb["Data"].ToObject<JObject>();

                // Do something with data carrying json
                var multiCompany = dynamicObject.Properties().Where(x => x.Name == "MultiCompany")?.FirstOrDefault();
                // Empty values are skipped, so a value set earlier is kept.
                if(!string.IsNullOrEmpty(multiCompany?.Value.ToString()))
                {
                    LogonProcess.MyLogonData.IsMultiCompanyBuild = multiCompany.Value.ToString();
                }

                var companies = dynamicObject.Properties().Where(x => x.Name == "Companies")?.FirstOrDefault();
                if (!string.IsNullOrEmpty(companies?.Value.ToString()))
                {
                    _gto.CompanyListResponse = companies.Value.ToString();
                }
            }
        }

        public void Unsubscribe()
        {
        }

        #region Commands
        
        private ICommand _logon;        // as property is public
        /// <summary>
        /// Built once and cached. Nothing happens unless ReadyToProceed is true and FullLogonTasks
        /// returns true. Any exception is sent as an OnError message instead of escaping, and
        /// IsBusy is cleared in finally whatever the outcome.
        /// </summary>
        public ICommand Logon => _logon
            ?? (_logon = new Command(async () =>
            {
                IsBusy = true;
                try
                {
                    if (LogonProcess.ReadyToProceed)
                    {
                        { 
                            if (await LogonProcess.FullLogonTasks())
                            {
                                // Must come before OpenNextPage, because the SimPro check and the
                                // build request there both read ExternalCommsAccess.
                                ExternalCommsAccess = await _externalCommsAccess.InitAsync(_gto);
                                await OpenNextPage();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }));

        #region Alternate Links

        /// <summary>
        /// Hidden gesture state: taps less than ToleranceInMs apart count toward
        /// NumberOfTapsRequired, and a longer gap restarts the count.
        /// </summary>
        private DateTime? LastTap = null;
        private byte NumberOfTaps;
        private const int NumberOfTapsRequired = 7;
        private const int ToleranceInMs = 1000;

        private ICommand _tappedLogo;   // as property is public
        public ICommand TappedLogo => _tappedLogo
            ?? (_tappedLogo = new Command(async () =>
            {
                // With LastTap null (the first tap, or the tap after a toggle) the tap always
                // counts. Taps 1 to 6 take NumberOfTaps from 0 to 6, and the seventh finds 6 == 7
                // - 1, toggles and resets. A tap after more than a second sets the count to 1, so
                // it counts as the first of a new run.
                if (!LastTap.HasValue || (DateTime.Now - LastTap.Value).TotalMilliseconds < ToleranceInMs)
                {                     
                    if (NumberOfTaps == NumberOfTapsRequired -1)
                    {
                        LogonProcess.AlternateTargetVisibility();
                        NumberOfTaps = 0;
                        LastTap = null;
                    }
                    else
                    {
                        NumberOfTaps++;
                        LastTap = DateTime.Now;
                    }
                }
                else
                {
                    NumberOfTaps = 1;
                    LastTap      = DateTime.Now;
                }
            }));

        #endregion
        #region Navigation

        public INavigation NavigationService { get; set; }

        private ICommand _forgotPassword;        // as property is public
        /// <summary>
        /// Cancel or blank input sends nothing. A status of "1" picks the success title and any
        /// other status, including none, picks the error title; the returned message is shown as
        /// the body.
        /// </summary>
        public ICommand ForgotPassword => _forgotPassword
            ?? (_forgotPassword = new Command(async () =>
            {
                IsBusy = true;

                string enteredEmail = await Application.Current.MainPage.DisplayPromptAsync("Forgot Password", "Please enter email address", "Submit", "Cancel");
                if (!string.IsNullOrWhiteSpace(enteredEmail))
                {
                    var result = await SendForgotPasswordEmail(enteredEmail);
                    if (result != null)
                        await Application.Current.MainPage.DisplayAlert(result.Item1 == "1" ? Locale.AppResources.App_Success : Locale.AppResources.App_Error,
                                                                        result.Item2, Locale.AppResources.App_Alert_OK);
                }

                IsBusy = false;
            }));

        /// <summary>
        /// Returns (FPStatus, FPMessage) from the EngineerForgotPassword VCS call to the selected
        /// endpoint. It returns (null, null) when the reply is not valid or lacks either attribute.
        /// Any exception also gives (null, null) and is reported as an OnError message instead of
        /// being thrown.
        /// </summary>
        public async Task<Tuple<string,string>> SendForgotPasswordEmail(string email)
        {
            Tuple<string, string> result = new Tuple<string, string>(null, null);

            try
            {
                var targetEndpoints = await _gto.LogonDatabase.GetTargetsAsync();
                // When the selected key is not among the stored targets, a new TargetEndpoint is
                // used, and its FullUrl becomes the request base.
                var selectedTargetEndpoint = targetEndpoints.Where(x => x.TargetEndpointKey == LogonProcess.SelectedEndpoint.TargetEndpointKey).FirstOrDefault() ?? new TargetEndpoint();

                try
                {
                    // Form fields for the request: the entered email and the platform locale key
                    // as text.
                    var fields = new Dictionary<string, string>
                    {
                        {"Email", email},
                        {"LocaleKey", _gto.Platform.LocaleKey.ToString() }
                    };

                    // Sent with constant service credentials rather than the user's, and with the
                    // default ping timeout.
                    var xml  = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(new VCSBaseUri(selectedTargetEndpoint.FullUrl,
                                                                                                             VCSBaseUri.VCSHttpVerbType.POST,
                                                                                                             VCSBaseUri.VCSRequestType.Engineer,
                                                                                                             "EngineerForgotPassword"),
                                                                               fields,
                                                                               new VCSClientCredentials("YOUR_SERVICE_USER", "YOUR_SERVICE_PASSWORD"),
                                                                               _gto.GetDefaultPingTimeout(),
                                                                               false));

                    if (XmlIsValid(ref xml))
                    {
                        // Takes the first child of the XmlData element whose ParameterName is
                        // ForgotPasswordResponse. If no such element exists, or an XmlData has no
                        // ParameterName, this throws and ends in the outer catch.
                        var element = xml.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "ForgotPasswordResponse").First().Elements().FirstOrDefault();

                        if (element != null)
                        {
                            var attributes    = element.Attributes().ToList();
                            var statusProp   = attributes.Where(x => x.Name.LocalName == "FPStatus").FirstOrDefault();
                            var messageProp = attributes.Where(x => x.Name.LocalName == "FPMessage").FirstOrDefault();
                            // Both attributes, matched by local name, must be present; otherwise
                            // the (null, null) result stands.
                            if (messageProp != null && statusProp != null)
                                result = new Tuple<string, string>(statusProp.Value, messageProp.Value);
                        }
                    }
                    else
                    {
                        string message = xml.Descendants().Where(x => x.Name.LocalName == "FPMessage").FirstOrDefault()?.Value;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
            }

            return result;
        }

        /// <summary>
        /// Case-insensitive check on the first element whose local name is VALIDITY:
        /// &lt;Validity&gt;Success&lt;/Validity&gt; passes, &lt;Validity&gt;Failed&lt;/Validity&gt;
        /// fails, and a missing element counts as FAIL.
        /// </summary>
        private bool XmlIsValid(ref XDocument xml)
        {
            var XmlResult = (xml.Descendants().Where(x => x.Name.LocalName.ToUpper() == "VALIDITY".ToUpper()).FirstOrDefault()?.Value.ToUpper() ?? "Fail".ToUpper()) == "SUCCESS".ToUpper();

            return XmlResult;
        }

        #endregion
        #endregion
    }
}
