/*
 * Page for editing one stock cylinder. The constructor builds an AdjustStockViewModel from the
 * cylinder and services and makes it the binding context, and the focus-loss handlers pass edits
 * on to it. Each handler uses a null-tolerant cast, so it does nothing if the context is not that
 * view model.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdjustStockItem : ContentPage, Models.Core.IPageLifetime
    {
        public AdjustStockItem(VesselStockCore cylinder, IGTO gTO, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            // The title is the localized edit label, a space, then the localized cylinder-number
            // label.
            BindingContext = new AdjustStockViewModel(cylinder, gTO, equipmentCore)
            {
                Title = $"{AppResources.App_ToolbarItem_Edit} {AppResources.Pages_FGas_GasUsageCylinderNumberLabel}",
                Navigation = Navigation,
            };
        }

        private void Capacity_UnFocussed(object sender, FocusEventArgs e)
        {
            // A blank or whitespace-only capacity is set to "0" before CapacityChanged runs, so
            // the command never sees empty text.
            if (string.IsNullOrWhiteSpace(((DismissableEntry)sender).Text))
            {
                ((DismissableEntry)sender).Text = "0";
            }
            (BindingContext as AdjustStockViewModel)?.CapacityChanged.Execute(null);
        }

        private void Slider_UnFocus(object sender, EventArgs e)
        {
            (BindingContext as AdjustStockViewModel)?.WeightChangedLeak();
        }

        private void OnWeightUnfocussed(object sender, FocusEventArgs e)
        {
            (BindingContext as AdjustStockViewModel)?.WeightValueChanged.Execute(num?.Text ?? string.Empty);
        }

        /// <summary>
        /// Does nothing when the binding context is not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
    }
}
