/*
 * Shows a page whose binding context is a DisposableSelectViewModel built from the given cylinder
 * groups and gTO, with the page's title and Navigation handed over. Cleanup unsubscribes that view
 * model, and a back handler pops the page off the navigation stack.
 */
using System;

using Xamarin.Forms;
using Galdevio.Mobile.GTO.ViewModels;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    public partial class DisposableSelectView : ContentPage, IPageLifetime
    {
        public DisposableSelectView(string title, List<CylinderGroup> cylinders, Interfaces.IGTO gTO)
        {
            InitializeComponent();
            // The view model gets the page's own Navigation so it can push or pop pages itself.
            BindingContext = new DisposableSelectViewModel(cylinders, gTO)
            {
                Title = title,
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            // If the binding context is null or not an IBaseViewModel, this does nothing.
            if (BindingContext is IBaseViewModel vm) vm.Unsubscribe();
        }

        private async void NavigateBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
