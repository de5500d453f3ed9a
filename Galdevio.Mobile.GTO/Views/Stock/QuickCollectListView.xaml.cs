/*
 * Builds a QuickCollectListViewModel from the cylinder groups, drop reference, job and services,
 * then asks it to load its models each time the page appears.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickCollectListView : ContentPage
    {
        public QuickCollectListView (List<CylinderGroup> cylinderGroups, string dropReference, IGTO gTO, IEquipmentCore  equipmentCore,JobCore job)
        {
            InitializeComponent ();
            // The view model gets the page's Navigation so it can move between pages.
            BindingContext = new QuickCollectListViewModel(cylinderGroups, dropReference,job, gTO, equipmentCore) { Navigation = Navigation };
        }

        void Template_CollapseUncollasped(object sender, EventArgs e)
        {
            // Turning uneven rows off and on again makes the list re-measure its row heights after
            // a template collapses or expands.
            collectList.HasUnevenRows = false;
            collectList.HasUnevenRows = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including returns to this page, so the models reload
            // each time.
            await (this.BindingContext as QuickCollectListViewModel).InitModels();
        }
    }
}
