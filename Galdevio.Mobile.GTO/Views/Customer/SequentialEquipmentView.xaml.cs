using System;
using System.Linq;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Customer
{
    /// <summary>
    /// Adds a quantity of alike equipment at a site at once, with sequential names and, if chosen, sequential
    /// decommission ids; opened from a job it links each to the job.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SequentialEquipmentView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// job is left as Guid.Empty when the page is not opened from a job, so no links are made.
        /// </summary>
        public SequentialEquipmentView(Guid location_Guid, IGTO gTO, IEquipmentCore equipmentCore, Guid job = default)
        {
            InitializeComponent();
            BindingContext = new SequentialEquipmentViewModel(location_Guid, gTO, equipmentCore, job)
            {
                Navigation = Navigation,
                Title = $"{AppResources.Pages_Customer_EquipmentListAddEquipmentTitle} ({AppResources.App_Bulk})"
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// The stack still contains this page when a page is pushed over it, and no longer does
        /// once it is popped.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Kept while the type or product list it opened is on top: their choice comes back by message.
            if (!Navigation.NavigationStack.Contains(this))
                CleanupPage();
        }
    }
}
