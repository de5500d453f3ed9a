/*
 * The summary tab page builds its JobSummaryViewModel from the job and location guids. It loads
 * the models on each appearance and unsubscribes on each disappearance. JobViewTabbed.CleanupPage
 * also calls this page's CleanupPage, so Unsubscribe can be reached from both places.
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
    /// <summary>
    /// The job summary tab of JobViewTabbed (JobSummaryViewModel); its e-mail is sent from the tabbed page's title bar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSummaryView : ContentPage, IPageLifetime
    {
        public JobSummaryView(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // No Title is set here, unlike the customer pages; only Navigation is passed on.
            BindingContext = new JobSummaryViewModel(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// The awaited load finishes after OnAppearing has already returned to Xamarin.Forms.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleanup follows base.OnDisappearing and runs every time the page disappears.
            CleanupPage();
        }
    }
}
