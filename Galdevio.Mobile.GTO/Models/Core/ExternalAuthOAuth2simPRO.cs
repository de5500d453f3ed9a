/*
 * Same OAuth 2 flow, but request addresses are the model's endpoint plus the search text taken as
 * an absolute URI; sign-in still uses oauth2/token under BaseUrl.
 */
using System;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Models.Core
{
    /// <summary>
    /// OAuth 2 for simPRO: its endpoints are absolute addresses.
    /// </summary>
    public class ExternalAuthOAuth2simPRO : ExternalAuthOAuth2
    {
        public ExternalAuthOAuth2simPRO(ExternalCommsAuth baseAuth, IGTO gTO) : base(baseAuth, gTO)
        {
        }

        /// <summary>
        /// If the endpoint plus search text is not an absolute URI, the Uri constructor throws a
        /// UriFormatException.
        /// </summary>
        protected override Uri EndpointUri(ExternalCommsModel model, string search) => new Uri(model.Endpoint + search, UriKind.Absolute);
    }
}
