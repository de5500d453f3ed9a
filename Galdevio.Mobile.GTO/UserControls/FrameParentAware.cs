using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A Frame inside a row template that also knows its page's view model (ParentContext), so the row can run the page's commands.
    /// </summary>
    public class FrameParentAware : Frame
    {
        /// <summary>
        /// Bound from the row template to the page's view model, because the row's own
        /// BindingContext is the item.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(nameof(ParentContext), typeof(object), typeof(FrameParentAware), null);

        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }
    }
}
