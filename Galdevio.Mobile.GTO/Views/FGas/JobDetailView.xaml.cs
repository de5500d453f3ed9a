/*
 * Creates a job detail view model for the page and gives it two delegates that read the page's
 * signature pad: one returns the drawn signature as a Base64 PNG string, the other reports whether
 * any points were drawn. InitModels runs on each appearance, and Unsubscribe runs when the page
 * disappears or CleanupPage is called. Turning the toggle on scrolls the page.
 */
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailView : ContentPage, IPageLifetime
    {
        public JobDetailView(Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            this.BindingContext = new JobDetailViewModel(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore)
            {
                Navigation = this.Navigation
            };
            // This must run after BindingContext is set, because it reads the view model back from
            // BindingContext.
            AssignSigniturePadFunctions();
        }

        void AssignSigniturePadFunctions()
        {
            var vm = (JobDetailViewModel)BindingContext;
            if (vm != null)
            {
                // Delegates already set on the view model are kept; only missing ones are filled
                // in from this page's pad.
                if (vm.SignatureFromStream is null)
                {
                    vm.SignatureFromStream = async () =>
                    {
                        // The using block disposes the image stream once it has been read into the
                        // Base64 string.
                        using (var stream = await signaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true))
                        {
                            return await stream.ToBase64StringAsync();
                        }
                    };
                }
                if (vm.SignatureHasStrokes is null)
                {
                    vm.SignatureHasStrokes = async () =>
                    {
                        return  await Task.Run(() =>
                        {
                            // Any recorded point counts as a signature, so a single tap makes this
                            // true.
                            return this.signaturePad.Points.Count() > 0;           
                        });
                    };
                }
            }
        }

        public void CleanupPage()
        {
            var model = (this.BindingContext as Galdevio.Mobile.GTO.Interfaces.ViewModels.IBaseViewModel);

            if (model != null)
            {
                model.Unsubscribe();
            }
        }

        private async void FrameTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // Fades to 10% opacity and back, 100 ms each way, as a visual response to the tap.
            await frame.FadeTo(0.1, 100);
            await frame.FadeTo(1, 100);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var model = (this.BindingContext as Galdevio.Mobile.GTO.Interfaces.ViewModels.IBaseViewModel);
            if (model != null)
            {
                // This runs on every appearance, so models are reloaded after each return to the
                // page.
                await model.InitModels();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.CleanupPage();
        }

        private async void Completed_Toggled(object sender, ToggledEventArgs e)
        {
            // Only switching on scrolls; switching off leaves the scroll position unchanged.
            if (e.Value)
            {
                await Task.Delay(20);
                await sv.ScrollToAsync(sl, ScrollToPosition.End, true);
            }
        }

    }
}
