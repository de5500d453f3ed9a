/*
 * Describes a sync server the app can target, stored as a SQLite row keyed by TargetEndpointKey.
 * It builds the service address from its secure flag and its server name.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using SQLite;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class TargetEndpoint : BaseModel, ITargetEndpoint
    {
        /// <summary>
        /// SQLite does not generate this key, so the code creating each row must supply it.
        /// </summary>
        [PrimaryKey]
        public int TargetEndpointKey { get; set; }

        private bool issecure = true;
        public bool IsSecure
        {
            get
            {
                return issecure;
            }
            set
            {
                this.SetProperty<bool>(ref issecure, value, "IsSecure");
            }
        }

        private string servername = "sync.endpoint.example";
        public string ServerName
        {
            get
            {
                return servername;
            }
            set
            {
                this.SetProperty<string>(ref servername, value, "ServerName");
            }
        }

        private string friendlyname = string.Empty;
        public string FriendlyName
        {
            get
            {
                return friendlyname;
            }
            set
            {
                this.SetProperty<string>(ref friendlyname, value, "FriendlyName");
            }
        }

        [Ignore]
        public string FullUrl => $"http{(IsSecure ? "s" : String.Empty)}://{ServerName}/VCSHost/VCSHost.svc";
    }
}
