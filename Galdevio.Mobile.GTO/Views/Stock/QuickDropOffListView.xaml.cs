/*
 * Code-behind for a drop-off list page: the constructor builds its view model, each appearance
 * reloads that model's data, and a template collapse event makes the list remeasure its rows.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickDropOffListView : ContentPage
    {
        public QuickDropOffListView(IGTO gTO, IEquipmentCore equipmentCore, JobCore job)
        {
            InitializeComponent();
            // The page's Navigation is handed to the view model so it navigates from this page.
            base.BindingContext = new QuickDropOffListViewModel(gTO, equipmentCore, job, null) { Navigation = base.Navigation };
        }
        private void Template_CollapseUncollasped(object sender, EventArgs e)
        {
            // Switching uneven rows off and on again forces the list to recompute row heights
            // after a template expands or collapses.
            dropOffList.HasUnevenRows = false;
            dropOffList.HasUnevenRows = true;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, and expects BindingContext to still be the constructor's
            // view model.
            await (base.BindingContext as QuickDropOffListViewModel).InitModels();
        }
    }
}
