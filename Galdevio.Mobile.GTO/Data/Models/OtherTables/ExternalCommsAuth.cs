/*
 * Holds the settings for signing in to an external system, filled from an XML element of
 * downloaded data. UnderBaseUrl joins a relative path to BaseUrl with exactly one slash between
 * them.
 */
namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Galdevio.Mobile.GTO.Models.Core;

    /// <summary>
    /// How the app signs in to the engineer's third-party job system (set up on the server, downloaded with the permission data).
    /// </summary>
    public class ExternalCommsAuth : BaseOtherTable
    {
        public int AuthTypeKey { get; set; }

        public int OAuthTypeKey { get; set; }

        public string BaseUrl { get; set; } = string.Empty;

        public string ApiKey { get; set; } = string.Empty;

        public string ApiKeyName { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;

        public override void SetDataFromXml(XElement xml)
        {
            base.SetDataFromXml(xml);
            // A missing attribute becomes 0. A non-numeric value throws FormatException.
            this.AuthTypeKey = Convert.ToInt32(xml.Attribute("AuthTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            this.OAuthTypeKey = Convert.ToInt32(xml.Attribute("OAuthTypeKey")?.Value ?? "0", CultureInfo.InvariantCulture);
            // Missing text attributes become empty strings, so none of these properties is null
            // after parsing.
            this.BaseUrl = xml.Attribute("BaseUrl")?.Value ?? string.Empty;
            this.ApiKey = xml.Attribute("ApiKey")?.Value ?? string.Empty;
            this.ApiKeyName = xml.Attribute("ApiKeyName")?.Value ?? string.Empty;
            this.UserName = xml.Attribute("UserName")?.Value ?? string.Empty;
            this.Password = xml.Attribute("Password")?.Value ?? string.Empty;
            this.ClientId = xml.Attribute("ClientId")?.Value ?? string.Empty;
            this.ClientSecret = xml.Attribute("ClientSecret")?.Value ?? string.Empty;
        }

        /// <summary>A path under the base URL, whether or not the base ends in a slash or the path starts with one.</summary>
        public Uri UnderBaseUrl(string path)
            => new Uri(new Uri(BaseUrl.TrimEnd('/') + "/", UriKind.Absolute), new Uri(path.TrimStart('/'), UriKind.Relative));

        public bool IsOAuthTypeSimPro()
        {
            // Both keys must match: the OAuth auth type and the SimPROoAuth OAuth type (2).
            return AuthTypeKey == (int)ExternalCommsAccess.AuthTypeNames.OAuth && OAuthTypeKey == (int)OAuthTypeNames.SimPROoAuth;
        }

        public override string ToString()
        {
            // Lists the ServerID, both keys and BaseUrl, and none of the credential fields.
            return $"ExternalCommsAuth {ServerID}: AuthTypeKey {AuthTypeKey}, OAuthTypeKey {OAuthTypeKey}, BaseUrl {BaseUrl}";
        }
    }

    /// <summary>
    /// Values of OAuthTypeKey. IsOAuthTypeSimPro compares against SimPROoAuth.
    /// </summary>
    public enum OAuthTypeNames
    {
        SimPROoAuth = 2
    }

    /// <summary>
    /// An enum with a single member, OAuth2 = 2. Nothing in the code shown reads it.
    /// </summary>
    public enum OAuthTypeDefinition
    {
        OAuth2 = 2
    }
}
