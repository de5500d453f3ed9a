/*
 * Hosts the job list. The view model is created once, with this page's Navigation. InitModels is
 * awaited each time the page appears, and Unsubscribe runs each time it disappears. A page that is
 * returned to therefore gets InitModels again after the previous Unsubscribe.
 */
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
    /// The engineer's jobs, grouped Active / Pending / Completed: search, open, add, edit and delete (JobListViewModel).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListView : ContentPage, IPageLifetime
    {
        public JobListView(string title, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            // Title comes from the caller rather than a resource string.
            BindingContext = new JobListViewModel(gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = Navigation,
                Title = title
            };
        }

        #region CleanLifeCycle
        /// <summary>
        /// Does nothing when the binding context is not an IBaseViewModel.
        /// </summary>
        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
        #endregion

        /// <summary>
        /// base.OnAppearing runs before the await. Control returns to Xamarin.Forms at the first
        /// await, so the page is shown before the models finish loading.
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
            // Runs on every disappearance, including when a job page is pushed over the list.
            CleanupPage();
        }
    }
}
