/*
 * Holds a key and an alternate text, both settable only through the constructors. The two-argument
 * constructor chains to the parameterless one first, so Alt starts as an empty string.
 */
using System;
using Galdevio.Mobile.GTO.Helpers;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Models
{
    public class WebDetail
    {
        public int RegisterOrManageAccountVappKey { get; private set; }
        public string Alt { get; private set; }

        public WebDetail()
        {
            Alt = string.Empty;
        }
        public WebDetail(int registerOrManageAccountVappKey, string alt) : this()
        {
            try
            {
                RegisterOrManageAccountVappKey = registerOrManageAccountVappKey;
                Alt = alt;
            }
            catch (Exception ex)
            {
                // Any exception during assignment is wrapped and sent as an "OnError" message
                // instead of being thrown, so construction still completes.
                MessagingCenter.Send<object, Exception>(
                    this,
                        "OnError",
                        new ModelConstructorException("Failed WebDetails model.", ex));
            }
        }
    }
}
