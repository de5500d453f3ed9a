/*
 * Builds its own ReturnViewModel from the given IGTO, loads that view model's models each time the
 * page appears, and unsubscribes it in CleanupPage, with both steps running only when the binding
 * context implements IBaseViewModel.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnView : ContentPage, IPageLifetime
    {
        #region CTOR
        public ReturnView(IGTO gTO)
        {
            InitializeComponent();
            // The page's Navigation is passed so the view model can navigate from this page's
            // stack.
            BindingContext = new ReturnViewModel(gTO) { Title = "Return View", Navigation = Navigation };
        }
        #endregion

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is Interfaces.ViewModels.IBaseViewModel vm)
            {
                // This runs on every appearance, so models are loaded again after returning from
                // another page.
                await vm.InitModels();
            }
        }

        public void CleanupPage()
        {
            if (BindingContext is Interfaces.ViewModels.IBaseViewModel vm)
            {
                vm.Unsubscribe();
            }
        }
    }
}
