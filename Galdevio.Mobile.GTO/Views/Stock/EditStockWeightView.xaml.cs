using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    /// <summary>
    /// Gas put into or taken out of one of the engineer's cylinders by hand (the amount, or gross less tare), outside a job.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditStockWeightView : ContentPage, IPageLifetime
    {
        public EditStockWeightView(string title, VesselStockCore cylinder, IGTO gTO, IEquipmentCore equipmentCore)
        {
            InitializeComponent();

            // This page has no OnAppearing override, so InitModels is never called from here.
            BindingContext = new EditStockWeightViewModel(cylinder, gTO, equipmentCore)
            {
                Title = title,
                Navigation = Navigation
            };
        }

        /// <summary>
        /// This fires on every keystroke, and the text may be empty mid-edit. Parsing is left to
        /// AmountChanged.
        /// </summary>
        private void Amount_TextChanged(object sender, TextChangedEventArgs e)
        {
            (BindingContext as EditStockWeightViewModel)?.AmountChanged.Execute(e.NewTextValue);
        }

        public void CleanupPage()
        {
            (BindingContext as IBaseViewModel)?.Unsubscribe();
        }
    }
}
