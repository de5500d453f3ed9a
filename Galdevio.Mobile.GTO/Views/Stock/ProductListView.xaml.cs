/*
 * A stock product list page that builds its view model from the given title, model and property
 * targets and IGTO. It reloads models each time it appears, unsubscribes the view model on
 * cleanup, and pops itself from the navigation stack when going back.
 */
using System;
using Galdevio.Mobile.GTO.Behaviors;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.Stock {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class ProductListView : IPageLifetime {
    #region IPageLifetime

    public ProductListView (string title, string modelTarget, string propertyTarget, IGTO gTO) {
      this.InitializeComponent ();
      // The view model receives this page's Navigation so it can move between pages on the same
      // stack.
      this.BindingContext = new ProductListViewModel (modelTarget, propertyTarget, gTO) { Title = title, Navigation = this.Navigation };
    }

    public void CleanupPage () {
      // Cleanup is skipped if the binding context is not an IBaseViewModel.
      if (this.BindingContext is IBaseViewModel vm) {
        vm.Unsubscribe ();
      }
    }

    /// <summary>
    /// This runs on every appearance, so models reload each time the page is shown again.
    /// </summary>
    protected override async void OnAppearing () {
      base.OnAppearing ();
      if (this.BindingContext is IBaseViewModel vm) {
        await vm.InitModels ();
      }
    }

    #endregion

    private async void NavigateBack (object sender, EventArgs e) {
      // This pops whichever page is on top of the stack.
      await this.Navigation.PopAsync ();
    }
  }
}
