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
    /// Creates a job (a new job guid, or Guid.Empty for one) or edits one; an equipment guid links that equipment to the job.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatJobView : ContentPage, IPageLifetime
    {
        /// <summary>
        /// The view model takes equipmentGuid third, ahead of gTO, unlike this constructor where it
        /// comes last.
        /// </summary>
        public CreatJobView(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore, Guid equipmentGuid = default)
        {
            InitializeComponent();
            BindingContext = new CreateJobViewModel(jobGuid, locationGuid, equipmentGuid, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation
            };
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }

        /// <summary>
        /// Runs on each appearing, including the return from the customer or site picker.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IBaseViewModel viewModel)
            {
                await viewModel.InitModels();
            }
        }

        // The customer and site pickers answer while this page is hidden: clean up once it leaves the navigation stack.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent becomes null only when the page is removed. Being covered by a picker leaves
            // it set.
            if (Parent == null)
            {
                CleanupPage();
            }
        }
    }
}
