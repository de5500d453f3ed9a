/*
 * Builds a page that shows either a help or account web page in an embedded browser, or the text
 * of an exception with a close button. The URL constructor fills a format string with the
 * platform's language, locale, device platform and a fresh session key. For the register-or-manage
 * case it uses the registration address instead, and it sends matching links to the system
 * browser.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

using Debug = System.Diagnostics.Debug;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.Pages.Web
{
    public class Web : ContentPage
    {
        private WebView _webView;

        internal Web (WebUrl webUrl, Interfaces.IGTO GTO)
        {
            
            WebDetail appId = new Models.WebDetail(370, "00000000-0000-0000-0000-000000000000");

            // A new GUID is made for each page instance, so every page load sends a different
            // session key.
            var sessionKey = System.Guid.NewGuid().ToString();

            var localeKey = GTO.Platform.LocaleKey;

            var lang = GTO.Platform.LanguageTag;


            // The argument order must match the placeholders in the format string: language, page,
            // platform, locale, then session key.
            var source = string.Format(Galdevio.Mobile.GTO.GTO.WebViewUri, lang, webUrl, GTO.Platform.DevicePlatform, localeKey, sessionKey);

            Title = AppResources.Pages_Web_Web_TitleHelp;

            // For registration, both the URL and the title set above are replaced.
            if (webUrl == WebUrl.Logon_RegisterManageAccount)
            {
                source = string.Format(Galdevio.Mobile.GTO.GTO.WebRegistrationUri, appId.RegisterOrManageAccountVappKey,
                    appId.Alt, localeKey, sessionKey);

                Title = AppResources.Pages_Web_Web_TitleRegisterManageAccount;
            }

            _webView = new WebView
            {
                AutomationId = "AutoID_LabelHelpPage",
                VerticalOptions = LayoutOptions.FillAndExpand,

                Source = new UrlWebViewSource {  Url = source}
            };

            _webView.Navigating += mywebview_Navigating;
            
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(_webView); 
            this.Content = stackLayout;

        }

        private async void mywebview_Navigating(object sender,WebNavigatingEventArgs e)
        {
            // The URL is lowercased, so the match ignores case. Cancelling stops the embedded view
            // from loading the link, which opens in the system browser instead.
            if (e.Url.ToLower().Contains("www.galdevio"))
            {
                e.Cancel = true;
                await Launcher.TryOpenAsync(new Uri(e.Url));
            }
        }

        internal Web(Exception ex)
        {
            var stackLayout = new StackLayout();

            // The exception's full ToString output, including its stack trace, is rendered as
            // HTML.
            var webView = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new HtmlWebViewSource
                {
                   Html = ex.ToString()
                }
            };


            // The close button pops this page off the navigation stack.
            var button = new Button
            {
                Text = AppResources.Pages_Web_Web_CloseButtonText,
                Command = new Command(()=>Navigation.PopAsync())
            };


            stackLayout.Children.Add(webView);
            stackLayout.Children.Add(button);
            this.Content = stackLayout;            

        }
    }
}
