/*
 * Builds the gas usage list page by loading its XAML layout and binding it to a view model
 * resolved from the app's Autofac container.
 */
using System;
using Galdevio.Mobile.GTO.Models;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.ViewModels;
using Autofac;
using Autofac.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GasUsageListView : ContentPage, IPageLifetime
	{
		public string JobId { get; set; }
		public string GasUsageId { get; set; }

		public GasUsageListView ()
		{
			try
			{
				InitializeComponent();
				// One instance serves both as the binding source and as the _viewModel field, so
				// the bindings and the page's code act on the same object.
				BindingContext = _viewModel = App.Container.Resolve<GasUsageListViewModel>();
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
