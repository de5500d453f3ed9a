/*
 * Holds an engineer key and exception stack text as a syncable row and posts them as form fields
 * to the "GTOException" call of the target endpoint. Changes made through UpdateValue mark the row
 * as modified locally, so the sync code sees that it needs sending.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.DataAccess.VCS;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class AppError : BaseTableModel, ISyncTable
    {
        public int EngineerKey { get; set; }
        public string ExceptionStack { get; set; }

        public AppError()
        { }

        public async Task<string> IsValid()
        {
            return string.Empty;
        }

        public object ReturnInstanceData()
        {
            return this;
        }

        /// <summary>
        /// Builds a two-entry string dictionary from the row and posts it with the logon
        /// credentials and the default save timeout. The reply is not read, so the result is always
        /// 0, not a server key.
        /// </summary>
        public async Task<int> SendToServer(ILogonData logonData, TargetEndpoint targetEndpoint)
        {
            var dict = new Dictionary<string, string>
            {
                { "EngineerKey", EngineerKey.ToString() },
                { "ExceptionStack", ExceptionStack }
            };
            await VCSHttpClient.Instance.InvokeVCS(
                new VCSClientParameters(
                    new VCSBaseUri(
                        targetEndpoint.FullUrl,
                        VCSBaseUri.VCSHttpVerbType.POST,
                        VCSBaseUri.VCSRequestType.None,
                        "GTOException"),
                    dict,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    GTO.GetDefaultSaveTimeout(),
                    false));
            return 0;
        }

        /// <summary>
        /// Sets any public property by name through reflection, then marks the row as modified with
        /// the current UTC time. An unknown name makes GetProperty return null, so SetValue throws
        /// a NullReferenceException.
        /// </summary>
        public void UpdateValue(string propertyName, object value)
        {
            GetType().GetProperty(propertyName).SetValue(this, value);
            ModifiedLocally = true;
            ModifiedAt = System.DateTime.UtcNow;
        }
    }
}
