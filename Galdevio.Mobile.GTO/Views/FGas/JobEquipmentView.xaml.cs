/*
 * Builds a JobEquipmentViewModel from the job and location ids and services passed in, loads its
 * data each time the page appears, and unsubscribes it when the page disappears.
 */
using System;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;

using Galdevio.Mobile.GTO.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobEquipmentView : ContentPage, IPageLifetime
    {
        public JobEquipmentView(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess,
            IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // The page's own Navigation is handed to the view model.
            BindingContext = new JobEquipmentViewModel(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore)
            { Navigation = Navigation };
        }

        public void CleanupPage()
        {
            // run cleanup on viewmodel if there is one
            if (BindingContext is IBaseViewModel model)
            {
                model.Unsubscribe();
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel model)
            {
                // Because the method is async void, the page finishes appearing without waiting
                // for InitModels.
                await model.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs on every disappearance, so the view model is unsubscribed whenever the
            // page is hidden, not only when it is removed.
            CleanupPage();
        }
    }
}
