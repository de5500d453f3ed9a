using Galdevio.Mobile.GTO.ViewModels;

namespace Galdevio.Mobile.GTO.Views.Stock
{
    public partial class DisposableSelectView
    {
        /// <summary>
        /// The page's view model, typed: its openers read BindingContext.ItemChosen when it goes.
        /// </summary>
        public new DisposableSelectViewModel BindingContext
        {
            // This is null whenever the context is unset or of another type, so openers must check
            // for null.
            get => base.BindingContext as DisposableSelectViewModel;
            set => base.BindingContext = value;
        }
    }
}
