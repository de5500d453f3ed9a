/*
 * A stock exchange page that builds an ExchangeStockViewModel from the job and services and uses
 * it as its binding context. Each time the page appears, it moves focus to the first field the
 * view model still needs. Focus events from the cylinder, weight and capacity entries are passed
 * to the view model. CleanupPage unsubscribes the view model.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Galdevio.Mobile.GTO.Helpers;

using Galdevio.Mobile.Locale;
using Newtonsoft.Json;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.UserControls.AutoComplete;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using static Galdevio.Mobile.GTO.UserControls.SearchableDropDown;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeStock : ContentPage, IPageLifetime
    {
        public ExchangeStock(JobCore _job, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            // The page's Navigation is copied onto the view model, so the view model can reach the
            // navigation stack without a reference to the page.
            BindingContext = new ExchangeStockViewModel(_job, gTO, externalCommsAccess, equipmentCore) { Navigation = Navigation };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The checks run in order and only the first match gets focus. A blank or null
            // cylinder number, or a binding context that is not this view model, focuses the
            // give-cylinder entry.
            try
            {
                // Focus shoud be based on which field is not populated. 
                if (string.IsNullOrWhiteSpace((BindingContext as ExchangeStockViewModel)?.GiveCylinderNumber ?? string.Empty))
                {
                    giveCylinderEntry.Focus();
                }
                else if ((BindingContext as ExchangeStockViewModel)?.SelectedProduct != null)
                {
                    productWeightEntry.Focus();
                }
                else if ((BindingContext as ExchangeStockViewModel)?.GiveCylinder != null)
                {
                    collectCylinderEntry.Focus();
                }
                else if((BindingContext as ExchangeStockViewModel)?.HaveNotFoundCylinder ?? false)
                {
                    giveCapacityEntry.Focus();
                }
            }
            catch
            {

            }
        }

        private void CylinderNumberCell_Unfocuessed(object sender, AutoCompleteEntryFocusEventArgs e)
        {
            // CylinderChanged runs only when the autocomplete left the field without finding a
            // match.
            if (!e.IsItemFound)
            {
                (BindingContext as ExchangeStockViewModel)?.CylinderChanged();
            }
        }

        private void WeightNumericEntry_Focused(object sender, FocusEventArgs e)
        {
            // Only the exact text "0" is cleared, so "0.5" stays. The cast throws if the sender is
            // not a DismissableEntry.
            if (((DismissableEntry)sender).Text == "0")
            {
                ((DismissableEntry)sender).Text = string.Empty;
            }
        }

        private void GiveCapacity_Unfocussed(object sender, FocusEventArgs e)
        {
            (BindingContext as ExchangeStockViewModel)?.CreateGiveCylinderWithCapacity();
        }

        public void CleanupPage()
        {
            // Nothing is unsubscribed unless the binding context implements IBaseViewModel.
            if (BindingContext is IBaseViewModel baseViewModelBindingCtx)
            {
                baseViewModelBindingCtx.Unsubscribe();
            }
        }

    }
}
