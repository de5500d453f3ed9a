/*
 * Holds the sync indicator state shown in the UI: a colour hex, the last sync result and a pending
 * item count. The Set methods update this state and broadcast it through Xamarin.Forms
 * MessagingCenter. They send "SyncEvent" with the colour and "ItemCount" with the capped count
 * text.
 */
using System.Linq;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Data
{
    public class SyncStatus : BaseModel, ISyncStatus
    {
        private string synccolorhex = "#000000";
        /// <summary>
        /// null means a sync is running; true or false is the result of the last finished sync.
        /// </summary>
        private bool? lastsyncstatus = false;
        public string SyncColorHex { get => synccolorhex; set => SetProperty(ref synccolorhex, value); }
        public bool? LastSyncStatus { get => lastsyncstatus; set => SetProperty(ref lastsyncstatus, value); }

        private int itemcount = 0;
        public int ItemCount { get => itemcount; set => SetProperty(ref itemcount, value); }

        /// <summary>
        /// Caps the shown count at two digits: 42 gives "42", and 150 gives "99+".
        /// </summary>
        public string ItemCountRounded
        {
            get
            {
                if (itemcount <= 99)
                    return itemcount.ToString();
                return "99+";
            }
        }

        public void SetSyncing()
        {
            LastSyncStatus = null;
            // Colours are read by key from the first merged resource dictionary. That dictionary
            // must define the key as a Color, or the lookup or cast throws.
            SyncColorHex = ((Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColor"]).GetHexString();
            MessagingCenter.Send<SyncStatus, string>(this, "SyncEvent", synccolorhex);
        }

        public void SetSyncFinished(bool ok)
        {
            LastSyncStatus = ok;
            // A successful sync uses PrimaryColor and a failed one uses ForthColor.
            SyncColorHex = ok ? ((Color)Application.Current.Resources.MergedDictionaries.First()["PrimaryColor"]).GetHexString() : ((Color)Application.Current.Resources.MergedDictionaries.First()["ForthColor"]).GetHexString();
            MessagingCenter.Send<SyncStatus, string>(this, "SyncEvent", synccolorhex);
        }

        public void SetItemCount(int count)
        {
            ItemCount = count;
            // Applies the same 99 cap as ItemCountRounded to the broadcast text.
            MessagingCenter.Send<SyncStatus, string>(this, "ItemCount", itemcount > 99 ? "99+" : itemcount.ToString());
        }
    }
}
