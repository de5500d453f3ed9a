/*
 * Runs the app's automatic background sync. InitAsync resolves the IGTO service, reads the active
 * logon's AutoSync flag and subscribes to "AutoSyncChanged" messages, which attach or detach Sync
 * on GTO.SyncOnFrequency. Sync runs GTO.Sync.SyncRoutine on a worker task, wrapped in SetSyncing
 * and SetSyncFinished. It only does so when the database is open, no transaction is active and a
 * last sync status exists. Stop detaches the frequency handler and can cancel the latest run.
 * InitAsync must run first, since Sync and Stop dereference GTO.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Data
{
    public sealed class BackgroundSync : IBackgroundSync
    {
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        public bool AutoSync { get; set; }
        public bool IsBackgroundSyncInitialized { get; set; }
        private IGTO GTO { get; set; }
        public async Task InitAsync()
        {
            IsBackgroundSyncInitialized = true;
            this.GTO = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGTO>();

            // A null MyLogonData counts as AutoSync off. The handler is attached only when
            // SyncOnFrequency is empty, so repeated enable messages do not stack duplicate
            // handlers.
            Xamarin.Forms.MessagingCenter.Subscribe<SettingsCore>(this, "AutoSyncChanged", (item) =>
            {
                AutoSync = item.MyLogonData != null ? item.MyLogonData.AutoSync : false;
                if (AutoSync)
                {
                    if (GTO.SyncOnFrequency == null)
                        GTO.SyncOnFrequency += () => Sync();

                    Sync();
                }
                else
                {
                    GTO.SyncOnFrequency = null;
                    Stop();
                }


            }, null);


            // The stored logon sets the starting AutoSync value; with no active logon the value
            // stays as it was.
            var logon = await this.GTO.LogonDatabase.GetActiveItemAsync();
            if (logon != null)
            {
                AutoSync = logon.AutoSync;
            }
            if (AutoSync)
            {
                GTO.SyncOnFrequency += () => Sync();

            }
        }

        public async void Sync()
        {
            if (GTO.Database.IsClosed())
                return;

            if (!GTO.Sync.Status.LastSyncStatus.HasValue)
                return;



            if (GTO.Database.IsInTrans())
                return;


            if (GTO.Sync.Status.LastSyncStatus.HasValue)
            {
                GTO.Sync.Status.SetSyncing();

                // Each run gets a new token source that replaces the previous one, so Stop cancels
                // only the latest run; the token is handed to Task.Run.
                cancellationTokenSource = new CancellationTokenSource();

                cancellationToken = cancellationTokenSource.Token;

                var result = await Task.Run(async () =>
                {
                    return await GTO.Sync.SyncRoutine(false );

                }, cancellationToken);
                GTO.Sync.Status.SetSyncFinished(result);

            }
        }

        public void Stop(bool alsoStopRunningTask = true)
        {
            GTO.SyncOnFrequency = null;

            if (alsoStopRunningTask && cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        public void InvokeSyncIfAutoSyncEnabled()
        {
            if (AutoSync)
            {
                Sync();
            }
        }
    }
}
