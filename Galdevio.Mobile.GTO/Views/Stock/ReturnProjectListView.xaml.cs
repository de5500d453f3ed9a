/*
 * Page that builds a ReturnProjectListViewModel from the given service, cylinder groups and return
 * order form, shares its own Navigation with it, and has the view model load its models whenever
 * the page appears. CleanupPage is empty.
 */
using Galdevio.Mobile.GTO.Data.Models;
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
    public partial class ReturnProjectListView : ContentPage, IPageLifetime
    {
        public ReturnProjectListView(Interfaces.IGTO gTO, List<CylinderGroup> cylinderGroups, ReturnOrderForm returnOrderForm)
        {
            InitializeComponent();

            BindingContext = new ReturnProjectListViewModel(gTO, cylinderGroups, returnOrderForm)
            {
                Navigation = this.Navigation
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is Interfaces.ViewModels.IBaseViewModel vm)
            {
                // OnAppearing also fires when returning from a pushed page, so the models load
                // again on every return.
                await vm.InitModels();
            }
        }

        public void CleanupPage()
        {
        }
    }
}
