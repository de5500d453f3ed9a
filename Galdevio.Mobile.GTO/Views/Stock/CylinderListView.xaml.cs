/*
 * Wraps the given title and cylinder groups in a view model that also receives this page's
 * navigation, then re-initialises that view model's models every time the page appears.
 */
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.ViewModels;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderListView 
    {
        public CylinderListView(string title, IEnumerable<CylinderGroup> cylinderGroups)
        {
            InitializeComponent();

            BindingContext = new CylinderListViewModel(cylinderGroups)
            {
                Title = title,
                Navigation = Navigation
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the binding context was replaced by another type or cleared, initialisation is
            // skipped.
            if (this.BindingContext is CylinderListViewModel vm)
                vm.InitModels();
        }
    }
}
