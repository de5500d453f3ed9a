/*
 * Shows the non-deleted vouchers from the local database, grouped by their ExpiryGrouping key,
 * with headers that the shared collapse helper opens and closes. InitModels binds the list first
 * and then subscribes to a refresh message. When that message arrives, the list is re-read and
 * regrouped. Unsubscribe removes the subscription under the same message name, and every header
 * tap also re-reads the database before regrouping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    /// <summary>
    /// The engineer's vouchers as the sync brought them (read-only), grouped Waiting payment / Expired / Valid by
    /// their expiry date.
    /// </summary>
    public class VoucherListViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly IGTO GTO;
        /// <summary>
        /// Set in Subscribe and reused by Unsubscribe, so both act on the same message name.
        /// </summary>
        private string RefreshMessage;
        private ICommand _groupHeaderTapped;
        /// <summary>
        /// Starts as an empty collection, so the binding has a non-null source before the first
        /// rebind.
        /// </summary>
        private ObservableCollection<Grouping<string, Voucher>> vouchers = new ObservableCollection<Grouping<string, Voucher>>();

        public VoucherListViewModel(IGTO gTO)
        {
            GTO = gTO;
        }

        public ObservableCollection<Grouping<string, Voucher>> Vouchers
        {
            get => vouchers;
            set => SetProperty(ref vouchers, value);
        }

        public async Task InitModels()
        {
            IsBusy = true;
            await RebindList();
            Subscribe();
            IsBusy = false;
        }

        private void Subscribe()
        {
            // The name follows the type of the top page. If that page were a VoucherListView, the
            // message would be "RefreshVoucherListView". With no navigation or an empty stack, it
            // is just "Refresh".
            RefreshMessage = "Refresh" + Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name;
            MessagingCenter.Subscribe<object>(this, RefreshMessage, sender =>
            {
                // The rebind sets a bound property, so it runs on the main thread whichever thread
                // sent the message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;
                    await RebindList();
                    IsBusy = false;
                });
            });
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<object>(this, RefreshMessage);
        }

        private async Task RebindList()
        {
            Vouchers = await Utility.CollapseUnCollapseHeader(Group(GTO.Database.GetList<Voucher>(x => !x.Deleted)), ListGroupCollapseMode);
        }

        public ICommand GroupHeaderTapped => _groupHeaderTapped ?? (_groupHeaderTapped = new Command<Grouping<string, Voucher>>(async comandObj =>
        {
            IsBusy = true;
            // Unlike RebindList, this also hands the helper the tapped group and the list now
            // shown.
            Vouchers = await Utility.CollapseUnCollapseHeader(Group(GTO.Database.GetList<Voucher>(x => !x.Deleted)), ListGroupCollapseMode, comandObj, Vouchers);
            IsBusy = false;
        }));

        /// <summary>
        /// Groups the vouchers by state, in the order Waiting payment, Expired, Valid; each group by expiry date.
        /// </summary>
        public static List<Grouping<string, Voucher>> Group(IEnumerable<Voucher> list)
        {
            // Groups are placed by their key's position in this list. A key missing from it gets
            // IndexOf -1 and so sorts ahead of all three. Within a group, vouchers run by expiry
            // date, and the voucher code breaks ties.
            var order = new List<string> { AppResources.Voucher_WaitingPayment, AppResources.App_Expired, AppResources.App_Valid };
            return list.GroupBy(x => x.ExpiryGrouping)
                       .OrderBy(x => order.IndexOf(x.Key))
                       .Select(x => new Grouping<string, Voucher>(x.Key, x.OrderBy(v => v.ExpiryDateUTC).ThenBy(v => v.VoucherCode), x.Count()))
                       .ToList();
        }
    }
}
