using System;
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
    /// Adds equipment at a site (a new Guid) or edits it; opened from a job it also links the new equipment to the job.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// job and jobEquipmentLink stay Guid.Empty when the page is not opened from a job. The
        /// view model takes them before gTO, in a different order from this constructor.
        /// </summary>
        public EquipmentView(Guid equipment_Guid, Guid location_Guid, IGTO gTO, IEquipmentCore equipmentCore, IExternalCommsAccess externalCommsAccess, Guid job = default, Guid jobEquipmentLink = default)
        {
            InitializeComponent();
            BindingContext = new EquipmentViewModel(equipment_Guid, location_Guid, job, jobEquipmentLink, gTO, equipmentCore, externalCommsAccess)
            {
                Navigation = Navigation,
                Title = AppResources.Pages_Customer_EquipmentListTitle
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// Unsubscribe also runs when another page is pushed on top of this one.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CleanupPage();
        }
    }
}
